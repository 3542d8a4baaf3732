/*
 * Handles remote control of a mirrored phone from the cast window: checking whether control is
 * allowed, starting it over USB play, an Android add-on request or iOS Bluetooth, forwarding mouse
 * gestures, and a few toolbar handlers. A click on the control button runs through canUseControl,
 * then branches by platform. On iOS, connectBlueTooth scans on a worker thread; on failure it
 * shows a guide and a device menu whose items call connectBlueTooth again with a chosen name and
 * address. Bluetooth connect and disconnect events arrive in myBluetooth_ConnectChanged, which
 * rechecks with canUseBluetooth, connects on a worker thread and picks a setup guide. Shared state
 * includes _device, its MirrorObject flags, Origin_Name, _showCtrlGuid and lastAlert.
 */
using System;
using System.Linq;
using SeldeVia;
using AppKit;
using CoreGraphics;
using Foundation;

namespace GarroVik
{
    public partial class CastMainController : NSWindowController,ICWindow
    {
        /// <summary>
        /// Runs its checks in a fixed order and stops at the first that fails: iOS against old
        /// macOS, iOS against specific macOS versions, device app version, Android system version,
        /// then account tier. Each failure records telemetry and sends its own numeric code with
        /// ControlStatusEnum.Fail before returning false. It returns true only when every check
        /// passes.
        /// </summary>
        private bool canUseControl()
        {
            // An iOS device on a macOS older than the IsLessMacOS10x12 threshold is refused, with
            // a tip anchored over viewScreenshot.
            if (_device.IsiOS() && Common.IsLessMacOS10x12())
            {
                TD.Shares.Collect(_device,AirModelKey.MainWindow,AirModelKey.ControlOSVerLower,"");
                showGuidTip("", viewScreenshot, "Cast_SupportMacOS11Over_Text".LocalString(),3);
                _device?.MirrorObject.SendControlLog(ControlStatusEnum.Fail, 1105);
                return false;
            }
            
            if (_device.IsiOS())
            {
                // On these particular macOS versions iOS control is refused after a Bluetooth
                // prompt. The inner chain repeats the same three tests only to pick which failure
                // code is sent.
                if (Common.IsMacOS10x153() || Common.IsMacOS10x136() || Common.IsMacos12())
                {
                    showOSBluetoothPrompt();
                    if (Common.IsMacOS10x153())
                    {
                        _device?.MirrorObject.SendControlLog(ControlStatusEnum.Fail, 1104);
                    }
                    else if (Common.IsMacOS10x136())
                    {
                        _device?.MirrorObject.SendControlLog(ControlStatusEnum.Fail, 1103);
                    }
                    else if (Common.IsMacos12())
                    {
                        _device?.MirrorObject.SendControlLog(ControlStatusEnum.Fail,1110);
                    }
                        
                    return false;
                }
            }
            
            // The app on the device must be strictly newer than _ignoreAppVersion: CompareTo has
            // to return exactly 1. So an equal version (CompareTo 0) fails just like an older one.
            if (_device?.AppVersion.CompareTo(_ignoreAppVersion) != 1)
            {
                // The extra telemetry value is "1" for Android devices and "0" for the rest.
                TD.Shares.Collect(_device,AirModelKey.MainWindow,AirModelKey.ControlAppVerLower,_device.IsAndroid()?"1":"0");
                showGuidTip("", viewScreenshot, "Cast_DeviceVersionLow_Tip".LocalString(),3);
                _device?.MirrorObject.SendControlLog(ControlStatusEnum.Fail,1106);
                return false;
            }
            
            // USB play skips this check. Only Android over a network link with VersionNumber below
            // 700 is refused.
            if (_device.IsAndroid() && !_device.IsUsbPlay && _device.VersionNumber < 700)
            {
                TD.Shares.Collect(_device,AirModelKey.MainWindow,AirModelKey.ControlAndroidVerLower,"");
                showGuidInfo("Cast_OnlySupportAndroid7Over_Text".LocalString(), 3, false, "");
                _device?.MirrorObject.SendControlLog(ControlStatusEnum.Fail,1107);
                return false;
            }
            //remote-登录情况:不提示
            if ((airSocket.User?.FeatureType ?? CastFeatureTypeEnum.None) < CastFeatureTypeEnum.Remote)
            {
                // A valid socket session separates logged-in users from anonymous ones, both for
                // telemetry here and for the message text below.
                if (airSocket.IsValid())
                {
                    TD.Shares.Collect(_device,AirModelKey.MainWindow,AirModelKey.ShowControlAlertForFree);
                }
                else
                {
                    TD.Shares.Collect(_device,AirModelKey.MainWindow,AirModelKey.ShowControlAlertForNotLogin);
                }
                
                _device?.MirrorObject.SendControlLog(ControlStatusEnum.Fail, 1108);
                var msg = airSocket.IsValid() ? "Cast_FeatureOnlyAirPlay_Text".LocalString() : "Cast_FeatureForFree_Text2".LocalString();
                var showGetTrial = AppDelegate.Shares.AllowsGetTrial;
                // The sheet's Action receives the button code. Only upgrade, login and getTrial
                // are handled, so any other code, such as a plain close, does nothing.
                var requestTipController = new CastRequestTipController(new CastRequestTipEventArgs()
                {
                    Device = _device,
                    ShowTipType = ShowCastTipEnum.NeedUpgrade,
                    Message = msg,
                    ShowTrialButton = showGetTrial,
                    IsSheet = true,
                    Action = (closeBySelf, code, accept) =>
                    {
                        // The premium page gets a source that matches the platform. A device that
                        // is neither Android nor iOS opens nothing.
                        if (code == ResponseCodeEnum.upgrade)
                        {
                            TD.Shares.Collect(null,AirModelKey.RequstWindow,AirModelKey.ClickUpgradForControl);
                            
                            if (_device.IsAndroid())
                            {
                                AirHelper.GoGarroVikPremium(AirPayFromType.UpgradeControlForAndroid);
                            }
                            else if (_device.IsiOS())
                            {
                                AirHelper.GoGarroVikPremium(AirPayFromType.UpgradeControlForiOS);
                            }
                        }
                        else if (code == ResponseCodeEnum.login)
                        {
                            TD.Shares.Collect(_device,AirModelKey.MainWindow,AirModelKey.ClickLoginForControlNotLogin);
                            AppDelegate.Shares.ShowMainWindow(false);
                        }
                        else if (code == ResponseCodeEnum.getTrial)
                        {
                            // The trial source depends on the login state and is passed as an int,
                            // together with the generic Applytrial type.
                            var trialFrom = airSocket.IsValid() ? AirPayFromType.ApplyTrialForControlLogin : AirPayFromType.ApplyTrialForControlNotLogin;
                            AirHelper.GoWebGetTrial(AirPayFromType.Applytrial, ((int)trialFrom));
                            
                            if (airSocket.IsValid())
                            {
                                TD.Shares.Collect(_device,AirModelKey.MainWindow,AirModelKey.ClickTrialForControlLogin);
                            }
                            else
                            {
                                TD.Shares.Collect(_device,AirModelKey.MainWindow,AirModelKey.ClickTrialForControlNotLogin);
                            }
                        }
                    }
                });
                requestTipController.Identifier = "canUseControl";
                // The window is cast to tbNSWindow so its alert mode can be set to Normal before
                // ShowAlert presents it.
                var tbWindow = requestTipController.Window.ToObject<tbNSWindow>(); 
                tbWindow.ShowAlertMode = ShowAlertModeEnum.Normal;
                ShowAlert(requestTipController);
                // The result is false as soon as the sheet is shown. Whatever the user picks in
                // the sheet does not retry the control request.
                return false;
            }
            return true;
        }

        /// <summary>
        /// Formats the localized prompt with the current macOS version and shows a one-button
        /// alert. The stored ShowOSBluetoothPrompt setting becomes true only when the callback's
        /// showAgain is 0. Any exception is logged, not rethrown, so canUseControl still goes on
        /// and returns false.
        /// </summary>
        private void showOSBluetoothPrompt()
        {
            try
            {
                var msg = string.Format("Cast_OSBluetooth_Prompt".LocalString(), Common.GetMacOSVersion());
                var alert = new AirAlert(Common.GetApplicationName(), "Common_gotit_tip".LocalString(), msg)
                {
                    Action = (code, showAgain) =>
                    {
                        AirConfig.Shares.ShowOSBluetoothPrompt = showAgain==0;
                    }
                };
                ShowAlert(alert);
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "showOS10153Prompt");
            }
        }
        
        /// <summary>
        /// Toggles control. targetValue is the inverse of the current IsAccessibilityOn, so true
        /// means the user is turning control on. The telemetry value is inverted: "0" when turning
        /// on and "1" when turning off.
        /// </summary>
        private void btnControl_Activated (object sender, EventArgs e)
        {
            if (_device == null)
            {
                hideNormalGuid("btnControl_Activated");
                return;
            }
            var targetValue = !_device.MirrorObject.IsAccessibilityOn;

            if (_isFullScreen)
            {
                TD.Shares.Collect(_device,AirModelKey.MainWindow,_device.IsAndroid()?AirModelKey.AndroidControlInFullScreen:AirModelKey.IOSControlInFullScreen,targetValue?"0":"1");
            }
            else
            {
                TD.Shares.Collect(_device,AirModelKey.MainWindow,_device.IsAndroid()?AirModelKey.AndroidControlInSmallWindow:AirModelKey.IOSControlInSmallWindow,targetValue?"0":"1");
            }
            
            hideNormalGuid("btnControl_Activated");
            
            if (_device == null)
            {
                return;
            }
            //打开辅助功能--开始授权
            if (targetValue)
            {
                // The attempt is recorded before the gate, so a refused request still counts as
                // tried.
                _device.MirrorObject.HasTriedControl = true;//有操作
                if (!canUseControl())
                {
                    return;
                }
                
                // The button state is set to false while setup starts. Every path that turns
                // control on sets it back to true further down.
                setControlButtonState(false);

                //安卓通知操作服务启动
                if (_device.IsAndroid())
                {
                    if (_device.IsUsbPlay)
                    {
                        // USB play has no real Bluetooth link, so an empty BluetoothDevice stands
                        // in and control is marked active right away.
                        initBThDevice(new BluetoothDevice());

                        setControlStatus(true, true, true, false);
                        setControlButtonState(true);
                        showGuidInfo("ad_biz_permission_remotecontrol_normal_title".LocalString(),3, false, "");
                    }
                    else
                    {
                        // Android over a network link shows the not-installed-plugin guide and
                        // sends the add-on request. Its callback sets the button state back to
                        // true.
                        showCtrlGuid(_cntNotInstalledplugins);
                        sendAddOnrequest(true,()=>
                        {
                            setControlButtonState(true);
                        });
                    }
               
                }
                else if (_device.IsiOS())
                {
                    // iOS starts a Bluetooth scan for the device's Origin_Name with no address.
                    // The result arrives later on a worker thread.
                    connectBlueTooth(_device.Origin_Name, "");
                }

                // This runs at once for all three platform paths, so on Android the button is
                // restored before the add-on callback fires.
                setControlButtonState(true);
                
                return;
            }

            // Turning off: hide the guide, close the controller, then set the control status off.
            hideCtrlGuid();
            closeController(true);
            setControlStatus(false, true,true, true);

        }

        /// <summary>
        /// Scans for a Bluetooth device by name and optional address on a worker thread. When the
        /// scan does not succeed, it picks a guide title, a detail text, a DisconnectReason and a
        /// telemetry key for the result, then shows the guide and the device menu.
        /// </summary>
        void connectBlueTooth(string deviceName, string address)
        {
            // A non-empty name that differs from Origin_Name replaces it. This keeps the
            // name-matching in myBluetooth_ConnectChanged aimed at the device chosen from the
            // menu.
            if (deviceName.IsNotEmpty() && !_device.Origin_Name.Compare(deviceName))
            {
                _device.Origin_Name = deviceName;
            }

            ThreadManager.Shares.Start("startBluetooth", () =>
            {
                var scanResult = MyBluetooth.Shares.Scan(true,deviceName,address);

                string msg;
                string guidMsg;
                var reason = DisconnectReason.None;
                // On success nothing is shown or logged here.
                if (scanResult == BthAdapterResult.Success)
                {
                    return;
                }

                // Both pairing results share one branch. If the device app version matches
                // _ignoreAppVersion under Compare, the reason is NeedPair; otherwise it is
                // HasPaired.
                if (scanResult == BthAdapterResult.AutoPaired || scanResult == BthAdapterResult.ManualPair)
                {
                    if (_device.AppVersion.Compare(_ignoreAppVersion))
                    {
                        guidMsg = "ad_Zorro_pairedPrompt_title".LocalString();
                        msg = "ad_Zorro_pairedPrompt_detail".LocalString();
                        reason = DisconnectReason.ScanFail_NeedPair;
                        TD.Shares.Collect(_device, AirModelKey.MainWindow,AirModelKey.ScanFailByPaired);
                    }
                    else
                    {
                        guidMsg = guidMsg = "ad_Zorro_Displayed_title".LocalString();
                        msg = "ad_Zorro_Displayed_detail".LocalString();
                        reason = DisconnectReason.ScanFail_HasPaired;
                        TD.Shares.Collect(_device, AirModelKey.MainWindow, AirModelKey.ScanFailByDisplayed);
                    }
                }
                else if (scanResult == BthAdapterResult.Scanning)
                {
                    guidMsg = "ad_Zorro_occupy_title".LocalString();
                    msg = "ad_Zorro_occupy_detail".LocalString();
                    reason = DisconnectReason.ScanFail_Scanning;
                    TD.Shares.Collect(_device, AirModelKey.MainWindow, AirModelKey.ScanFailByScanning);
                }
                else  //目标未找到
                {
                    guidMsg = "ad_Zorro_connectfail_title".LocalString();
                    msg = "ad_Zorro_connectfail_detail".LocalString();
                    reason = DisconnectReason.ScanFail_NotFound;
                    TD.Shares.Collect(_device, AirModelKey.MainWindow, AirModelKey.ScanFailByNotFound);

                    if (_device.IsAndroidSupportControlModels())
                    {
                        sendAddOnrequest(false);
                    }
                }

                // Only the title is shown to the user; the detail text goes to the log below.
                showGuidInfo(guidMsg ,3,false, "");
                // After any failure the device menu pops up under the control button, so the user
                // can pick another device.
                showBlueToothMenu(btnControl);

                _device?.MirrorObject?.SendControlLog(reason);

                Log.Information("scan->Device:{0},Msg:{1}",_device?.Name,msg);
                

                
            });
        }

        /// <summary>
        /// Builds a pop-up menu of known Bluetooth devices. Nothing is shown when the device map is
        /// null. An empty map still shows a menu with just the header item. Devices are sorted with
        /// SortForBlueTooth.
        /// </summary>
        void showBlueToothMenu(NSButton btn)
        {
            var models = MyBluetooth.Devices;
            if (models == null)
            {
                return;
            }

            var menu = new NSMenu();
            menu.AddItem(new NSMenuItem("Menubar_Tab_Device".LocalString()));

            if (models.Count > 0)
            {
                var sortedDevices = models.Values.ToList();
                sortedDevices.Sort(AirSort.Instance.SortForBlueTooth);

                var tag = 0;
                foreach (var model in sortedDevices)
                {
                    var title = model.DeviceName;
                    var addr = model.MacAddress;
                    // Entries with an empty name or the literal "(null)" are skipped. The tag
                    // counts only the items actually added, so tags run 0, 1, 2 without gaps.
                    if (title.IsNotEmpty() && !title.Compare("(null)"))
                    {
                        // Each item keeps the MAC address as its MenuKey. A click calls
                        // connectBlueTooth with the item title as the name and that key as the
                        // address.
                        menu.AddItem(new tbNSMenuItem(title, (sender, e) => {   var menuItem = sender.ToObject<tbNSMenuItem>();
                            connectBlueTooth(menuItem.Title, menuItem.MenuKey); }
                            , tag, addr));
                        tag++;
                    }
                }
            }

            //Center frame 
            var btnFrame = btn.Frame;
            // The X expression simplifies to btn.Frame.X, because the width is subtracted and then
            // added back. For example, X=100 and width 30 gives 100-30+30=100. The Y value is 6
            // points off the button's origin. Passing null converts the point to window
            // coordinates.
            var location = btn.Superview.ConvertPointToView(new CGPoint(btn.Frame.X - btnFrame.Width + btn.Frame.Width,
                btn.Frame.Y - 6), null);
            
            // The synthetic application-defined event carries the window number and location,
            // which PopUpContextMenu uses to place the menu.
            var evt = NSEvent.OtherEvent(NSEventType.ApplicationDefined, location, 0, 0, (int)btn.Window.WindowNumber,
                btn.Window.GraphicsContext, 15, 0, 0);

            NSMenu.PopUpContextMenu(menu, evt, btn);
        }
        
        
        /// <summary>
        /// Forwards a mouse gesture on the screenshot to the device. It does nothing while closing,
        /// without a device, while control is off, or when the device reports IsSupportGesture.
        /// Both points are converted to device screen coordinates first.
        /// </summary>
        void imgScreenShot_MousePressEvent (object sender, GestureEventArgs e)
        {
            if (_isWillClose || _device == null)
            {
                return;
            }
            
            //看不到cursor
            if (!_device.MirrorObject.IsAccessibilityOn || _device.MirrorObject.IsSupportGesture)
            {
                return;
            }
            
            //转化点
            var startPoint = converttoDeviceScreenPoint(e.StartPoint);
            var endPoint = converttoDeviceScreenPoint(e.EndPoint);

            // USB play sends nothing from this handler.
            if (!_device.IsUsbPlay)
            {
                // This range test depends on the scroll members sitting next to each other from
                // LeftScroll to RightScroll. For the three listed rotations, the scroll direction
                // is remapped to match the device orientation. Any rotation not listed keeps the
                // original direction.
                if (e.GestureType >= GestureTypeEnum.LeftScroll && e.GestureType <= GestureTypeEnum.RightScroll)
                {
                    switch (RealRotation)
                    {
                        // verticalAntiHome: Left becomes Up, Down becomes Left, Right becomes
                        // Down, and the remaining value in the range becomes Right.
                        case ScreenRotationEnum.verticalAntiHome:
                            switch (e.GestureType)
                            {
                                case GestureTypeEnum.LeftScroll:
                                    e.GestureType = GestureTypeEnum.UpScroll;
                                    break;
                                case GestureTypeEnum.DownScroll:
                                    e.GestureType = GestureTypeEnum.LeftScroll;
                                    break;
                                case GestureTypeEnum.RightScroll:
                                    e.GestureType = GestureTypeEnum.DownScroll;
                                    break;
                                default:
                                    e.GestureType = GestureTypeEnum.RightScroll;
                                    break;
                            }
                            break;
                        // horizontalAntiHome reverses each direction: Left and Right swap, Down
                        // becomes Up, and the remaining value becomes Down.
                        case ScreenRotationEnum.horizontalAntiHome:
                            switch (e.GestureType)
                            {
                                case GestureTypeEnum.LeftScroll:
                                    e.GestureType = GestureTypeEnum.RightScroll;
                                    break;
                                case GestureTypeEnum.DownScroll:
                                    e.GestureType = GestureTypeEnum.UpScroll;
                                    break;
                                case GestureTypeEnum.RightScroll:
                                    e.GestureType = GestureTypeEnum.LeftScroll;
                                    break;
                                default:
                                    e.GestureType = GestureTypeEnum.DownScroll;
                                    break;
                            }
                            break;
                        // verticalHome: Left becomes Down, Down becomes Right, Right becomes Up,
                        // and the remaining value becomes Left.
                        case ScreenRotationEnum.verticalHome:
                            switch (e.GestureType)
                            {
                                case GestureTypeEnum.LeftScroll:
                                    e.GestureType = GestureTypeEnum.DownScroll;
                                    break;
                                case GestureTypeEnum.DownScroll:
                                    e.GestureType = GestureTypeEnum.RightScroll;
                                    break;
                                case GestureTypeEnum.RightScroll:
                                    e.GestureType = GestureTypeEnum.UpScroll;
                                    break;
                                default:
                                    e.GestureType = GestureTypeEnum.LeftScroll;
                                    break;
                            }
                            break;
                    }
                }

                // The remapped type is written back into e before sending, so anything else
                // reading e afterwards sees the rotated direction. Coordinates are truncated to
                // int, and the count is always 1.
                airSocket.CastClient.PipeWebSocket.SendRemoteSupportAddonGesture(e.GestureType,
                    (int) startPoint.X, (int) startPoint.Y,
                    (int) endPoint.X, (int) endPoint.Y, 1, e.Duration, _device.RS_Key);
            }
        }

        
        
        
        /// <summary>
        /// Rechecks tier, then macOS version, then app version (strictly newer than
        /// _ignoreAppVersion) when a Bluetooth connection event arrives. The first failure records
        /// telemetry, sends its failure code and disconnects btDevice. Unlike canUseControl, a low
        /// tier shows no upgrade sheet here.
        /// </summary>
        bool canUseBluetooth(BluetoothDevice btDevice)
        {
            if ((airSocket.User?.FeatureType ?? CastFeatureTypeEnum.None) < CastFeatureTypeEnum.Remote)
            {
                TD.Shares.Collect(_device,AirModelKey.MainWindow,AirModelKey.ControlFeatureLower);
                _device?.MirrorObject.SendControlLog(ControlStatusEnum.Fail, 1108);
            }
            else if (Common.IsLessMacOS10x12())
            {
                TD.Shares.Collect(_device,AirModelKey.MainWindow,AirModelKey.ControlOSVerLower);
                showGuidTip("", viewScreenshot, "Cast_SupportMacOS11Over_Text".LocalString(),3);
                _device?.MirrorObject.SendControlLog(ControlStatusEnum.Fail, 1105);
            }
            else if(_device.AppVersion.CompareTo(_ignoreAppVersion) != 1)
            {
                TD.Shares.Collect(_device,AirModelKey.MainWindow,AirModelKey.ControlAppVerLower);
                showGuidTip("", viewScreenshot, "Cast_DeviceVersionLow_Tip".LocalString(),3);
                _device?.MirrorObject.SendControlLog(ControlStatusEnum.Fail, 1106);
            }
            else
            {
                return true;
            }
            
            btDevice?.DisConnect();
            return false;
        }
        
        /// <summary>
        /// Reacts to Bluetooth connect and disconnect events. It is skipped only when the window is
        /// closing and IsRunning is false. It acts only for the device whose DeviceName matches
        /// _device.Origin_Name.
        /// </summary>
        private void myBluetooth_ConnectChanged(object sender, BluetoothConnectEventArgs e)
        {
            if (_isWillClose && !IsRunning)
            {
                return;
            }
            try
            {
                var btDevice = sender.ToObject<BluetoothDevice>();

                Log.Information("myBluetooth_ConnectChanged->{0},isConnected:{1},eventSource:{2}", btDevice?.Info,
                    e.Connected, e.EventSource);

                if (_device != null && btDevice != null && btDevice.DeviceName.Compare(_device.Origin_Name))
                {
                    // IsAccessibilityOn is captured before any change. It decides whether a
                    // connect is acted on and whether a disconnect shows an alert.
                    var isGestureOnly = _device.MirrorObject.IsAccessibilityOn;

                    if (!canUseBluetooth(btDevice))
                    {
                        return;
                    }

                    TD.Shares.Collect(_device,AirModelKey.MainWindow,AirModelKey.BlueToothConnectState,e.Connected?"1":"0");
                    
                    // A stored alert identified as showBluetoothDisconnect is dropped from
                    // lastAlert on any state change.
                    if (lastAlert != null && lastAlert is AirAlert  && lastAlert.ToObject<AirAlert>().Identifier.Compare("showBluetoothDisconnect"))
                    {
                        lastAlert = null;
                    }

                    if (e.Connected)
                    {
                        // A connect event starts control only when it is not already on. Connect,
                        // init, heartbeat and Reset all run on a worker thread in that order.
                        if (!isGestureOnly)
                        {
                            //异步启动蓝牙设备
                            ThreadManager.Shares.Start("connectThread", () =>
                            {
                                var isConn = btDevice.Connect();

                                initBThDevice(btDevice);

                                //设置心跳
                                btDevice.StartHeartbeat();
                                //开始接受数据
                                btDevice.Reset();

                                hideCtrlGuid();
                                // Control shows as on only if the Bluetooth connect succeeded and
                                // the mirror device is still connected.
                                setControlStatus(isConn && _device.IsConnected, true, true, false);
                                
                                // The setup guide appears once: _showCtrlGuid is cleared on the
                                // first successful connect. The three settings are read per MAC
                                // address.
                                if (isConn && _showCtrlGuid)
                                {
                                    _showCtrlGuid = false;
                                    
                                    var realTurnoffULControl = AirConfig.Shares.GetTurnoffPointerState(btDevice.MacAddress);
                                    var auxiliaryTouch = AirConfig.Shares.GetAuxiliaryTouchState(btDevice.MacAddress);
                                    var landscapeLock = AirConfig.Shares.GetLandscapeLockState(btDevice.MacAddress);

                                    // Guide priority on IsOver1340 devices: auxiliary touch first,
                                    // then the iPad pointer setting, then landscape lock, else the
                                    // normal-control info. For auxiliary touch, the last flag on
                                    // an iPad is pointer or lock; on other devices it is lock
                                    // only.
                                    if (btDevice.IsOver1340)
                                    {
                                        if (auxiliaryTouch)
                                        {
                                            showCtrlGuid(_cntAuxiliaryTouch, false, true,
                                                btDevice.IsiPad ? realTurnoffULControl || landscapeLock : landscapeLock);
                                        }
                                        else if (btDevice.IsiPad && realTurnoffULControl)
                                        {
                                            showCtrlGuid(_cntTurnoffPointer, false, true, landscapeLock);
                                        }
                                        else if (landscapeLock)
                                        {
                                            showCtrlGuid(_cntLandscapeLock, false, true);
                                        }
                                        else
                                        {
                                            showGuidInfo("ad_biz_permission_remotecontrol_normal_title".LocalString(),
                                                3, false, "");
                                        }
                                    }
                                    else
                                    {
                                        // Devices that are not IsOver1340 consider only the
                                        // landscape lock setting.
                                        if (landscapeLock)
                                        {
                                            showCtrlGuid(_cntLandscapeLock, false, true);
                                        }
                                        else
                                            showGuidInfo("ad_biz_permission_remotecontrol_normal_title".LocalString(),
                                                3, false, "");
                                    }
                                }
                            }, null);
                        }
                    }
                    else
                    {
                        // Disconnect: hide tips and mark control off. If the stored device was
                        // still connected while control was on, show the disconnect alert and
                        // disconnect btDevice. The stored reference is then cleared whenever it
                        // was set.
                        hideExitControlTip();
                        hideCtrlGuid();
                        setControlStatus(false, true,true,false);
                        
                        if (_device.BluetoothDevice != null)
                        {
                            if (_device.BluetoothDevice.IsConnected && isGestureOnly)
                            {
                                showBluetoothDisconnect();
                                btDevice.DisConnect();
                            }
                            _device.BluetoothDevice = null;

                        }

                    }
                }


            }
            catch (Exception ex)
            {
                // Exceptions are logged and swallowed, so one bad event does not stop later ones.
                Log.Warning(ex, "myBluetooth_ConnectChanged");
            }
        }
        
        /// <summary>
        /// Entering the tools button shows the full toolbar only if it is hidden. guidSpecialView
        /// is passed so a visible guide can be taken into account.
        /// </summary>
        private void btnShowTools_MouseEnter(object sender, bool mouseEnter)
        {
            if (mouseEnter && !_isShowFullTools)
            {
                showFullTools(true,_isFullScreen,false,true,guidSpecialView,"btnShowTools_MouseEnter");
            }
        }

        /// <summary>
        /// Returns viewCtrlGuid whenever it is in a view hierarchy. Otherwise it returns
        /// guidSpecial's view only when that view is shown, the window is full screen and the
        /// device is a PC cast. In every other case it returns null.
        /// </summary>
        private NSView guidSpecialView
        {
            get
            {
                if (viewCtrlGuid.Superview != null)
                {
                    return viewCtrlGuid;
                }
                
                var viewGuid = guidSpecial?.View;
                if (viewGuid?.Superview == null)
                {
                    return null;
                }
                
                if (!_isFullScreen)
                {
                    return null;
                }

                if (!deviceIsPcCast)
                {
                    return null;
                }

                return viewGuid;
            }
        }

        private bool deviceIsPcCast
        {
            get
            {
                // _device is read once into a local, so the null check and IsPC use the same
                // object.
                var device = _device;
                if (device == null)
                {
                    return false;
                }
            
                return device.IsPC();
            }
        }

        /// <summary>
        /// Builds the purchase URL with basic info on a worker thread. If the session is valid, it
        /// appends the token and type=quick before opening it. The button's look is reset at once,
        /// without waiting for the URL.
        /// </summary>
        private void btnVip_Activated (object sender, EventArgs e)
        {
            TD.Shares.Collect(_device,AirModelKey.MainWindow,AirModelKey.GoVip);
            
            ThreadManager.Shares.Start("gotoVip", () =>
            {
                var url = WebHelper.Shares.AppendBasicInfoToUrl(AirSetting.UrlGetCast);
                if (airSocket.IsValid())
                {
                    url += $"&token={AirSocket.Shares.GetToken()}&type=quick";
                }

                AirHelper.OpenUrl(url, false);
            });

            btnVip.ToObject<tbSpecialButton>().Reset();
        }
        
        
        private void btnLogout_Activated (object sender, EventArgs e)
        {
            TD.Shares.Collect(_device,AirModelKey.MainWindow,AirModelKey.ClickPopupLogout);
            
            // Null entries are skipped. A device counts only if its Status is Connected, and this
            // changes the alert title and message.
            var hasAnyConnectedDevice = airSocket.CastDevices.Any(aa => aa != null && aa.Status == SeldeVia.AirDeviceStatus.Connected);
            var alert = new AirAlert(hasAnyConnectedDevice? "Login.Label.Logout".LocalString() : Common.GetApplicationName(), "Common_Cancel".LocalString(), "Common_OK2".LocalString(),
                hasAnyConnectedDevice?"Logout_Tips".LocalString():"Login.Label.Logout".LocalString(), AirAlertButtonEnum.Alternate)
            {
                IsWarn = true, Action = (code, showAgain) =>
                {
                    // Only the Alternate button, which is labelled OK, triggers the logout
                    // callback. Cancel does nothing.
                    if (code == (int) AirAlertButtonEnum.Alternate)
                    {
                        airSocket.OnCallBack(AirMsgType.Logout);
                    }
                }
            };
            ShowAlert(alert);
        }

        private void btnHowto_Activated(object sender, EventArgs e)
        {
            TD.Shares.Collect(_device,AirModelKey.MainWindow,AirModelKey.ClickHowto);
            AppDelegate.Shares.ShowCastGuid(Window);
        }
        
        
        /// <summary>
        /// Entering shows the tools and cancels any pending _tmrHideTools. Leaving schedules a
        /// one-second check unless auto-hide is on. This timer is not stored in _tmrHideTools; it
        /// hides the tools only if the pointer is outside viewFullTools when it fires.
        /// </summary>
        private void viewFullTools_MouseEnterOperate(object sender, bool mouseEnter)
        {
            if (mouseEnter)
            {
                if (!_isShowFullTools)
                {
                    showFullTools(true,_isFullScreen,false,true,guidSpecialView,"viewFullTools_MouseEnterOperate");
                }
                if (_tmrHideTools != null)
                {
                    _tmrHideTools.Invalidate();
                    _tmrHideTools = null;
                }
            }
            else if (!_isAutoHideTools)
            {
                NSTimer.CreateScheduledTimer(1, (obj) =>
                {
                    CGPoint point;
                    if (!mouseInviewFullTools(out point))
                    {
                        showFullTools(false, _isFullScreen, true, true, guidSpecialView, "viewFullTools_MouseEnterOperate");
                    }
                });
            }
        }

        /// <summary>
        /// Resets the look of every small-window toolbar button. A new toolbar button has to be
        /// added here to be reset too.
        /// </summary>
        private void resetTools()
        {
            btnAddForm.ToObject<tbSpecialButton>().Reset();
            btnSetting.ToObject<tbSpecialButton>().Reset();
            btnVoice.ToObject<tbSpecialButton>().Reset();
            btnMicrophone.ToObject<tbSpecialButton>().Reset();
            btnTurnLeft.ToObject<tbSpecialButton>().Reset();
            btnControl.ToObject<tbSpecialButton>().Reset();
            btnBack.ToObject<tbSpecialButton>().Reset();
            btnHome.ToObject<tbSpecialButton>().Reset();
            btnRecent.ToObject<tbSpecialButton>().Reset();
            btnNotify.ToObject<tbSpecialButton>().Reset();
            btnHelp.ToObject<tbSpecialButton>().Reset();
            btnPhoneSetting.ToObject<tbSpecialButton>().Reset();
            btnUpArrow.ToObject<tbSpecialButton>().Reset();
            btnDownArrow.ToObject<tbSpecialButton>().Reset();
            btnAssist.ToObject<tbSpecialButton>().Reset();
            btnAndroidScrOff.ToObject<tbSpecialButton>().Reset();
            btnSwitchCoordinates.ToObject<tbSpecialButton>().Reset();
        }

        /// <summary>
        /// Same as resetTools, for the full-screen toolbar buttons.
        /// </summary>
        private void resetFullTools()
        {
            btnShowTools.ToObject<tbSpecialButton>().Reset();
            btnFullVoice.ToObject<tbSpecialButton>().Reset();
            btnFullMicrophone.ToObject<tbSpecialButton>().Reset();
            btnFullTurnLeft.ToObject<tbSpecialButton>().Reset();
            btnFullFixScreen.ToObject<tbSpecialButton>().Reset();
            btnFullClose.ToObject<tbSpecialButton>().Reset();
            btnFullControl.ToObject<tbSpecialButton>().Reset();
            btnFullBack.ToObject<tbSpecialButton>().Reset();
            btnFullHome.ToObject<tbSpecialButton>().Reset();
            btnFullNotify.ToObject<tbSpecialButton>().Reset();
            btnFullRecent.ToObject<tbSpecialButton>().Reset();
            btnFullPhoneSetting.ToObject<tbSpecialButton>().Reset();
            btnFullHelp.ToObject<tbSpecialButton>().Reset();
            btnFullAndroidScrOff.ToObject<tbSpecialButton>().Reset();
            btnFullSwitchCoordinates.ToObject<tbSpecialButton>().Reset();
        }

        private void btnFullMicrophoneMore_Activated(object sender, EventArgs e)
        {
            TD.Shares.Collect(_device, AirModelKey.MainWindow, AirModelKey.ClickGotoWebCast);

            NSMenu menu = null;
            var btn = sender as NSButton;
            if (menu == null)
            {
                // Titles and keys are parallel '|'-separated lists. The "-" title lines up with an
                // empty key between the two items. The first item toggles this device's microphone
                // ("disable" or "enable"); the second toggles the global setting ("enable_all"
                // when it is false, otherwise "disable_all").
                var titles = _device.MirrorObject.AllowsMicrophone ? "Microphone_Mute".LocalString() : "Microphone_Recevie_Sound".LocalString();
                var keys = _device.MirrorObject.AllowsMicrophone ? "disable" : "enable";
                titles = titles + "|-|" + ((AirConfig.Shares.AllowsMicrophone == false) ? "Microphone_Recevie_All".LocalString() : "Microphone_Disable_Mute_All".LocalString());
                keys = keys + "||" + ((AirConfig.Shares.AllowsMicrophone == false) ? "enable_all" : "disable_all");
                menu = WinHelper.CreatePopupMenu("btnPopup.menuitem", titles, btnMicrophoneMoreMenuItem_Activated, -1, keys);
            }
            // The menu is anchored at the microphone button's left edge inside viewFullTools, at
            // the top of the toolbar.
            var evt = NSEvent.OtherEvent(NSEventType.ApplicationDefined,
                new CGPoint(viewFullTools.Frame.Left + btnFullMicrophone.Frame.Left, viewFullTools.Frame.Top),
                0, 0, (int)btn.Window.WindowNumber, btn.Window.GraphicsContext, 15, 0, 0);
            NSMenu.PopUpContextMenu(menu, evt, btn);
        }
    }
}
