/*
 * Handles the cast window's button clicks and config changes. It builds an overflow popup of USB
 * devices and switches between play modes. It routes remote-control keys to the phone, either
 * through `_device.BluetoothDevice` or, for Android devices not on USB, through
 * `airSocket.CastClient.PipeWebSocket` with the device's `RS_Key`. It steps the user through a
 * chain of control guides and toggles whether the window floats. It also copies mouse settings
 * from `AirConfig.Shares` onto the Bluetooth device object. The handlers share `_device`,
 * `isUseControl`, `_isFullScreen` and `_currCtrlGuid`, and the iOS and USB-Android paths expect
 * `initBThDevice` to have set `_device.BluetoothDevice` first.
 */
using System;
using System.Collections.Generic;
using Foundation;
using AppKit;
using CoreAnimation;

using CoreGraphics;
using Serilog;
using Newtonsoft.Json;
using WebSocket4Net;
using SeldeVia;

namespace GarroVik
{
    public partial class CastMainController
    {
        /// <summary>
        /// Builds and shows a menu of the USB devices past the first `_cntMaxDevices` in
        /// `AppDelegate.Shares.UsbDevices`. For example, with `_cntMaxDevices` at 3 and five
        /// devices, items are made for indices 3 and 4. When the count is not greater than the
        /// limit, the field is cleared and nothing is shown. Any exception is logged as a warning
        /// and not rethrown.
        /// </summary>
        void btnMoreUsbDevices_Activated(object sender, EventArgs e)
        {
            TD.Shares.Collect(null, AirModelKey.MainWindow, AirModelKey.ClickMoreDevices);
            try
            {
                // The sender must be an `NSButton`; its frame, superview and window are used later
                // to place the popup.
                var tmpbtn = (sender).ToObject<NSButton>();
                var usbdevices = AppDelegate.Shares.UsbDevices;
                var more = usbdevices.Count > _cntMaxDevices;
                if (more)
                {
                    _popupMoreDevices = new tbNSMenu();
                    // The same list instance is given to every item view and filled as the loop
                    // runs, so by the time the menu shows it holds all views.
                    List <tbDeviceMenuItemView> itemViews = new List<tbDeviceMenuItemView>();
                    // Tags count from zero within the overflow slice, not by index into
                    // `usbdevices`: tag 0 is `usbdevices[_cntMaxDevices]`.
                    int tag = 0;
                    nfloat maxLength = 0;
                    for (int i = _cntMaxDevices; i < usbdevices.Count; i++)
                    {
                        var device = usbdevices[i];
                        var item = new NSMenuItem();
                        var itemView = new tbDeviceMenuItemView(device, item)
                        {
                            MenuItemViews = itemViews ,
                            HoverImage = device.IsiOS()? NSImage_Extension.LocalImage("cast_apple_menuon.png") : NSImage_Extension.LocalImage("cast_android_menuon.png"),
                            Image = device.IsiOS() ? NSImage_Extension.LocalImage("cast_apple_menu.png"): NSImage_Extension.LocalImage("cast_android_menu.png"),
                            TextFont = ThemeFont.SystemFontOfSizeThin(12f),
                            HoverBackgroundColor = ThemeColor.WhiteColor,
                            HoverTextColor = ThemeColor.GreenColor,
                            TextColor = ThemeColor.BlackColor,
                            ToolTip = device.Name,
                        };
                        // The handler reads the device back from the sender view instead of
                        // capturing the loop variable, and connects only when that view carries a
                        // non-null device.
                        itemView.StateChanged += delegate (object s1, EventArgs e1)
                        {
                            tbDeviceMenuItemView mv = s1 as tbDeviceMenuItemView;
                            if (mv.Device != null)
                            {
                                connectUsbDevice( mv.Device);
                            }
                        };
                        // The widest text is tracked so that, after the loop, every item can be
                        // given one common width.
                        if (maxLength < itemView.TextLength)
                        {
                            maxLength = itemView.TextLength;
                        }
                        itemViews.Add(itemView);
                        // The 160-point width is provisional; the loop after this one overwrites
                        // it with the capped maximum text length.
                        itemView.SetFrameSize(new CGSize(160f, CommonSetting.CustomizedMenuItemHeight));
                        item.View = itemView;

                        item.Tag = tag;
                        _popupMoreDevices.AddItem(item);
                        ++tag;
                    }

                    // Caps the common width at 200. Text lengths 120 and 240 give 200, while 90
                    // and 130 give 130. The result can be narrower than the provisional 160, since
                    // no lower bound is applied.
                    maxLength =  maxLength > 200f ? 200f : maxLength;

                    foreach (var item in _popupMoreDevices.Items)
                    {
                        item.View.SetFrameSize(new CGSize(maxLength, CommonSetting.CustomizedMenuItemHeight));
                    }

                    // Converts the button's origin from its superview into window coordinates; a
                    // null target view means the window's base coordinates.
                    var location = tmpbtn.Superview.ConvertPointToView(tmpbtn.Frame.Location, null);
                    // A synthetic application-defined event carries the popup position, 8 points
                    // below the button origin, in the button's own window; `PopUpContextMenu`
                    // places the menu at the event's location.
                    NSEvent dnEvent = NSEvent.OtherEvent(NSEventType.ApplicationDefined, new CGPoint(location.X, location.Y - 8f), (NSEventModifierMask)0, 0, tmpbtn.Window.WindowNumber, tmpbtn.Window.GraphicsContext, (short)0, 0, 0);
                    NSMenu.PopUpContextMenu(_popupMoreDevices, dnEvent, tmpbtn);
                }
                else
                {
                    // Drops the reference to any earlier popup when there is no overflow to show.
                    _popupMoreDevices = null;
                }
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "btnMoreUsbDevices_Activated");
            }
        }

        /// <summary>
        /// Each mode selector records the click, then assigns `currentSelecter` only when a
        /// different view is selected, so clicking the active mode assigns nothing.
        /// </summary>
        void btnSelectLivePlay_Activated(object sender, EventArgs e)
        {
            TD.Shares.Collect(_device, AirModelKey.MainWindow, AirModelKey.ClickSelecLivePlay);
            if (currentSelecter != viewLivePlay)
            {
                currentSelecter = viewLivePlay;
            }
        }

        void btnSelectUsbPlay_Activated(object sender, EventArgs e)
        {
            TD.Shares.Collect(_device, AirModelKey.MainWindow, AirModelKey.ClickSelectUsbPlay);
            if (currentSelecter != viewUsbPlay)
            {
                currentSelecter = viewUsbPlay;
            }
        }
        void btnSelectAirPlay_Activated(object sender, EventArgs e)
        {
            TD.Shares.Collect(_device, AirModelKey.MainWindow, AirModelKey.ClickSelectAirPlay);
            if (currentSelecter != viewAirPlay)
            {
                currentSelecter = viewAirPlay;
            }
        }

        void btnSelectCastPlay_Activated(object sender, EventArgs e)
        {
            TD.Shares.Collect(_device, AirModelKey.MainWindow, AirModelKey.ClickSelectCastPlay);
            if (currentSelecter != viewCastPlay)
            {
                currentSelecter = viewCastPlay;
            }
        }

        /// <summary>
        /// Does nothing unless a device is present and control is active. On iOS it sends Control
        /// down, Space down, Space up, Control up, so Space is pressed while Control is held.
        /// Devices matching `IsEGGarroVikCast1030` open the add-on input method instead. Any other
        /// device gets a localized low-version tip on `viewScreenshot`.
        /// </summary>
        void btnAssist_Activated(object sender, EventArgs e)
        {
            TD.Shares.Collect(_device, AirModelKey.MainWindow, _isFullScreen ? AirModelKey.memberclick_Full_Mode_Window_btn_ScreenHelp : AirModelKey.memberclick_scr_window_btn_ScreenHelp);
            if (_device == null || !isUseControl)
            {
                return;
            }
            if (isUseControl)
            {
                if (_device.IsiOS())
                {
                    _device.BluetoothDevice.SendKeyboard(SeldeVia.EventKeyboard.KeyDown, SeldeVia.kVK.Control, "btnAssist_Activated");
                    _device.BluetoothDevice.SendKeyboard(SeldeVia.EventKeyboard.KeyDown, SeldeVia.kVK.Space, "btnAssist_Activated");
                    _device.BluetoothDevice.SendKeyboard(SeldeVia.EventKeyboard.KeyUp, SeldeVia.kVK.Space, "btnAssist_Activated");
                    _device.BluetoothDevice.SendKeyboard(SeldeVia.EventKeyboard.KeyUp, SeldeVia.kVK.Control, "btnAssist_Activated");
                }
                else if (_device.IsEGGarroVikCast1030())
                {
                    openAddonIme("btnAssist_Activated");
                }
                else
                {
                    showGuidTip("btnAssist_Activated", viewScreenshot, "Cast_DeviceVersionLow_Tip".LocalString(), 3);
                }
            }
        }

        /// <summary>
        /// Sends a downward slide. `slow` is true only when the modifier flags equal exactly
        /// `ControlKeyMask`, so Control held with Shift does not count. Only the `Size` of the
        /// converted rect is used, and the third argument is true only for Android over USB.
        /// Android without USB goes through the pipe socket with `RS_Key`. Devices that are neither
        /// iOS nor Android get nothing.
        /// </summary>
        void btnDownArrow_Activated(object sender, EventArgs e)
        {
            TD.Shares.Collect(_device, AirModelKey.MainWindow, _isFullScreen ?
                                AirModelKey.memberclick_Full_Mode_Window_btn_Down : AirModelKey.memberclick_scr_window_btn_Down);
            if (_device != null && isUseControl)
            {
                var slow = NSEvent.CurrentModifierFlags == NSEventModifierMask.ControlKeyMask;
                var point = converttoDeviceScreenRect(CGPoint.Empty, true, _device.IsUsbPlay && _device.IsAndroid());
                if (_device.IsiOS())
                {
                    _device.BluetoothDevice.SendSlideDown(point.Size, slow);
                }
                else if (_device.IsAndroid())
                {
                    if (_device.IsUsbPlay)
                    {
                        _device.BluetoothDevice.SendSlideDown(point.Size, slow);
                    }
                    else
                    {
                        airSocket.CastClient.PipeWebSocket.SendRemoteSupportAddonAction(AddonFuncKeysEnum.DownArrow, _device.RS_Key);
                    }
                }
            }
        }

        /// <summary>
        /// Mirror of `btnDownArrow_Activated` with upward slides and `AddonFuncKeysEnum.UpArrow`;
        /// the `slow` and routing rules are the same.
        /// </summary>
        void btnUpArrow_Activated(object sender, EventArgs e)
        {
            TD.Shares.Collect(_device, AirModelKey.MainWindow, _isFullScreen ?
                                AirModelKey.memberclick_Full_Mode_Window_btn_UP : AirModelKey.memberclick_scr_window_btn_UP);
            if (_device != null && isUseControl)
            {
                var slow = NSEvent.CurrentModifierFlags == NSEventModifierMask.ControlKeyMask;
                var point = converttoDeviceScreenRect(CGPoint.Empty, true, _device.IsUsbPlay && _device.IsAndroid());
                if (_device.IsiOS())
                {
                    _device.BluetoothDevice.SendSlideUp(point.Size, slow);
                }
                else if (_device.IsAndroid())
                {
                    if (_device.IsUsbPlay)
                    {
                        _device.BluetoothDevice.SendSlideUp(point.Size, slow);
                    }
                    else
                    {
                        airSocket.CastClient.PipeWebSocket.SendRemoteSupportAddonAction(AddonFuncKeysEnum.UpArrow, _device.RS_Key);
                    }
                }
            }
        }

        /// <summary>
        /// Only hides the exit-control tip; no click is recorded here, unlike the other handlers.
        /// </summary>
        void btnExitControlTip_Activated(object sender, EventArgs e)
        {
            hideExitControlTip();
        }

        /// <summary>
        /// Opens the Bluetooth FAQ only while the Bluetooth guide is the current one. The URL is
        /// built by substituting the filtered language name into `AirSetting.UrlBluetoothFAQ`.
        /// </summary>
        void btnCtrlGuid_Activated(object sender, EventArgs e)
        {
            TD.Shares.Collect(_device, AirModelKey.MainWindow, AirModelKey.ClickBluetoothGuid);
            if (_currCtrlGuid == _cntBluetoothGuid)
            {
                AirHelper.OpenUrl(string.Format(AirSetting.UrlBluetoothFAQ, AirConfig.Shares.FilterLanguageName));
            }
        }

        /// <summary>
        /// Starts the help guide chain only when no guide is showing.
        /// </summary>
        void btnHelp_Activated(object sender, EventArgs e)
        {
            TD.Shares.Collect(_device, AirModelKey.MainWindow, _isFullScreen ? AirModelKey.memberclick_Full_Mode_Window_btn_Tips : AirModelKey.memberclick_scr_window_btn_Help);
            if (_currCtrlGuid == _cntNone)
            {
                // `IsOver1340` is read through `?.`, giving three cases. True starts at the
                // auxiliary-touch help, false starts at the landscape-lock help, and null (no
                // Bluetooth device) matches neither branch, so nothing is shown.
                if (_device.BluetoothDevice?.IsOver1340 ?? false)
                {
                    showCtrlGuid(_cntAuxiliaryTouchHelp, false, false ,true);
                }
                else if(_device.BluetoothDevice?.IsOver1340 == false)
                {
                    showCtrlGuid(_cntLandscapeLockHelp, false, false ,false);
                }
            }
        }

        /// <summary>
        /// Reacts to a changed config item by key. Hotkey keys refresh the tooltip on both the
        /// windowed and full-screen button, passing the localized label and the enum member's name.
        /// `"UnlockMouse"` is an explicit no-op, and unknown keys fall through unhandled.
        /// </summary>
        void airConfig_PropertyChanged(object sender, AirEventArgs e)
        {
            switch (e.ItemKey)
            {
                case ("Back"):
                    setControlButtonTip(btnBack, "Common_Back".LocalString(), nameof(AddonFuncKeysEnum.Back));
                    setControlButtonTip(btnFullBack, "Common_Back".LocalString(), nameof(AddonFuncKeysEnum.Back));
                    break;
                case ("Home"):
                    setControlButtonTip(btnHome, "home".LocalString(), nameof(AddonFuncKeysEnum.Home));
                    setControlButtonTip(btnFullHome, "home".LocalString(), nameof(AddonFuncKeysEnum.Home));
                    break;
                case ("Recent"):
                    setControlButtonTip(btnRecent, "Setting_RecentHotKey_Text".LocalString(), nameof(AddonFuncKeysEnum.Recent));
                    setControlButtonTip(btnFullRecent, "Setting_RecentHotKey_Text".LocalString(), nameof(AddonFuncKeysEnum.Recent));
                    break;
                case ("Notice"):
                    setControlButtonTip(btnNotify, "Common_notifycenter_tips".LocalString(), nameof(AddonFuncKeysEnum.Notice));
                    setControlButtonTip(btnFullNotify, "Common_notifycenter_tips".LocalString(), nameof(AddonFuncKeysEnum.Notice));
                    break;
                case ("ControlCenter"):
                    setControlButtonTip(btnPhoneSetting, "Setting_ControlCenterHotKey_Text".LocalString(), nameof(AddonFuncKeysEnum.ControlCenter));
                    setControlButtonTip(btnFullPhoneSetting, "Setting_ControlCenterHotKey_Text".LocalString(), nameof(AddonFuncKeysEnum.ControlCenter));
                    break;
                case ("ScrollUp"):
                    setControlButtonTip(btnUpArrow, "Cast_UpArrow_Text".LocalString(), nameof(AddonFuncKeysEnum.ScrollUp));
                    setControlButtonTip(btnFullUpArrow, "Cast_UpArrow_Text".LocalString(), nameof(AddonFuncKeysEnum.ScrollUp));
                    break;
                case ("ScrollDown"):
                    setControlButtonTip(btnDownArrow, "Cast_DownArrow_Text".LocalString(), nameof(AddonFuncKeysEnum.ScrollDown));
                    setControlButtonTip(btnFullDownArrow, "Cast_DownArrow_Text".LocalString(), nameof(AddonFuncKeysEnum.ScrollDown));
                    break;
                // The four mouse keys share one body that re-pushes every mouse setting onto the
                // live Bluetooth device, and only when both the device and its Bluetooth object
                // exist.
                case ("UnlockMouse"):
                    break;
                case ("MouseModeClick"):
                case ("NormalMouseDirection"):
                case ("MouseSensity"):
                case ("MouseWheelSensity"):
                    if (_device != null && _device.BluetoothDevice != null)
                    {
                        setBThDeviceConfig(_device.BluetoothDevice);
                        // Only a change of click mode also resets the device's cache; the other
                        // three keys just update the settings.
                        if (e.ItemKey.Compare("MouseModeClick"))
                        {
                            _device.BluetoothDevice.ResetCache();
                        }
                    }
                    break;
            }
        }

        /// <summary>
        /// "Don't show again" for the current guide. It returns when no guide is up. Otherwise it
        /// turns off the stored flag for that guide and opens the next guide in the chain that is
        /// still enabled.
        /// </summary>
        void chkCtrlNotShow_Activated(object sender, EventArgs e)
        {
            if (_currCtrlGuid == _cntNone)
            {
                return;
            }
            TD.Shares.Collect(_device, AirModelKey.MainWindow, AirModelKey.ClickNotShowAgain, _currCtrlGuid.ToString());
            // The guide is copied before `hideCtrlGuid` runs, so the switch acts on the guide that
            // was visible no matter what hiding does to `_currCtrlGuid`.
            var guid = _currCtrlGuid;
            // The per-device settings key is the Bluetooth MAC address when a Bluetooth device
            // exists, otherwise the `DeviceID`. `btnCtrlOk_Activated` builds the same key the same
            // way.
            var key = _device.BluetoothDevice?.MacAddress ?? _device.DeviceID;
            this.hideCtrlGuid();
            switch (guid)
            {
                // Chain order is auxiliary touch, then turn-off pointer, then landscape lock.
                // Turn-off pointer is only offered on an iPad whose `IsOver1340` is set and whose
                // stored flag is still on. Its last argument carries whether landscape lock will
                // follow.
                case _cntAuxiliaryTouch:
                    AirConfig.Shares.SetAuxiliaryTouchState(key, false);
                    if (_device.BluetoothDevice.IsiPad && _device.BluetoothDevice.IsOver1340 && AirConfig.Shares.GetTurnoffPointerState(key))
                    {
                        showCtrlGuid(_cntTurnoffPointer, false, true ,AirConfig.Shares.GetLandscapeLockState(key));
                    }
                    else if (AirConfig.Shares.GetLandscapeLockState(key))
                    {
                        showCtrlGuid(_cntLandscapeLock, false, true);
                    }
                    break;

                // Turning off the pointer guide can still lead on to landscape lock if that flag
                // is on.
                case _cntTurnoffPointer:
                    AirConfig.Shares.SetTurnoffPointerState(key, false);
                    if (AirConfig.Shares.GetLandscapeLockState(key))
                    {
                        showCtrlGuid(_cntLandscapeLock, false, true);
                    }
                    break;
                // Landscape lock ends the chain, so only its flag is cleared.
                case _cntLandscapeLock:
                    AirConfig.Shares.SetLandscapeLockState(key, false);
                    break;
            }
        }
        /// <summary>
        /// "Next" for the current guide. It walks the same chains as `chkCtrlNotShow_Activated` but
        /// leaves the stored flags unchanged. Reaching the end of the normal chain shows an info
        /// message and sets `exitTip`. The help chain runs auxiliary-touch help, then
        /// turn-off-pointer help (iPad with `IsOver1340` set only), then landscape-lock help, and
        /// never sets `exitTip`.
        /// </summary>
        void btnCtrlOk_Activated(object sender, EventArgs e)
        {
            TD.Shares.Collect(_device, AirModelKey.MainWindow, AirModelKey.ClickNextGuid, _currCtrlGuid.ToString());
            try
            {

                var guid = _currCtrlGuid;
                var exitTip = false;
                var key = _device.BluetoothDevice?.MacAddress ?? _device.DeviceID;
                this.hideCtrlGuid();
                if (guid == _cntAuxiliaryTouch)
                {
                    if (_device.BluetoothDevice.IsiPad && _device.BluetoothDevice.IsOver1340 && AirConfig.Shares.GetTurnoffPointerState(key))
                    {
                        showCtrlGuid(_cntTurnoffPointer, false, true, AirConfig.Shares.GetLandscapeLockState(key));
                    }
                    else if (AirConfig.Shares.GetLandscapeLockState(key))
                    {
                        showCtrlGuid(_cntLandscapeLock, false, true);
                    }
                }
                else if (guid == _cntAuxiliaryTouchHelp)
                {
                    if (_device.BluetoothDevice.IsiPad && _device.BluetoothDevice.IsOver1340)
                    {
                        showCtrlGuid(_cntTurnoffPointerHelp, false, false, true);
                    }
                    else
                    {
                        showCtrlGuid(_cntLandscapeLockHelp, false, false, false);
                    }
                }
                else if (guid == _cntTurnoffPointer)
                {
                    if (AirConfig.Shares.GetLandscapeLockState(key))
                    {
                        showCtrlGuid(_cntLandscapeLock, false, true);
                    }
                    else
                    {
                        showGuidInfo("ad_biz_permission_remotecontrol_normal_title".LocalString(), 3);
                        exitTip = true;
                    }
                }
                else if (guid == _cntTurnoffPointerHelp)
                {
                    showCtrlGuid(_cntLandscapeLockHelp, false, false, false);
                }
                else if (guid == _cntLandscapeLock)
                {
                    showGuidInfo("ad_biz_permission_remotecontrol_normal_title".LocalString(), 3);
                    exitTip = true;
                }

                // After the normal chain ends on iOS while `ShowControlTip` is on, the tip flag is
                // cleared first, so this path runs only once per stored setting.
                if (_device.IsiOS() && AirConfig.Shares.ShowControlTip && _device.BluetoothDevice != null)
                {
                    if (exitTip)
                    {
                        AirConfig.Shares.ShowControlTip = false;
                        // `_popoverHelper` is checked both before scheduling and inside the
                        // 3-second timer. A popover opened during the wait is therefore not
                        // duplicated. The anchor button and edge follow the full-screen state at
                        // the moment the timer fires.
                        if (_popoverHelper == null)
                        {
                            NSTimer.CreateScheduledTimer(3d, (obj) => 
                            {
                                if (_popoverHelper == null)
                                {
                                    showHelpPopover(_isFullScreen ? btnFullHelp : btnHelp, _isFullScreen ? NSRectEdge.MinYEdge : NSRectEdge.MaxXEdge, "Cast_Hepler_Tip".LocalString());
                                }
                            });
                        }
                    }
                }
            }
            catch(Exception ex)
            {
                Log.Warning(ex, "btnCtrlOk_Activated");
            }
        }

        /// <summary>
        /// Toggles whether this window floats. `IsSelected` is read before the toggle: selected
        /// gives `Normal`, unselected gives `Floating`. `setbtnAnchor(!selected)` then flips the
        /// button.
        /// </summary>
        void btnAnchor_Activated(object sender, EventArgs e)
        {
            var tmpbtn = (btnAnchor).ToObject<tbSpecialButton>();
            var selected = tmpbtn.IsSelected;
            _windowLevel = selected ? NSWindowLevel.Normal : NSWindowLevel.Floating;
            this.Window.Level = _windowLevel;

            setbtnAnchor(!selected);

            // Other windows float only while some cast window is floating; otherwise they are set
            // back to `Normal`.
            if (AppDelegate.Shares.ExistsCastWindowLevelIsFloating)
            {
                AppDelegate.Shares.SetOtherWindowLevel(NSWindowLevel.Floating);
            }
            else
            {
                AppDelegate.Shares.SetOtherWindowLevel(NSWindowLevel.Normal);
            }

            // The click is recorded with "1" when the window is now floating and "0" otherwise.
            TD.Shares.Collect(_device, AirModelKey.MainWindow, AirModelKey.ClickAnchor , _windowLevel == NSWindowLevel.Floating? "1" : "0");
        }

        /// <summary>
        /// Opens the phone's control center, and only for iOS. A `VersionNumber` below 1340 shows a
        /// localized support message for 3 and returns without sending. Android devices get nothing
        /// from this button.
        /// </summary>
        void btnPhoneSetting_Activated(object sender, EventArgs e)
        {
            TD.Shares.Collect(_device, AirModelKey.MainWindow, _isFullScreen ? AirModelKey.memberclick_Full_Mode_Window_btn_PhonSettings : AirModelKey.memberclick_scr_window_btn_PhoneSetting);
            if (_device != null && isUseControl)
            {
                if (_device.IsiOS())
                {
                    if (_device.VersionNumber < 1340)
                    {
                        showGuidInfo("Setting_iOSSupport1340_Text".LocalString(), 3);
                        return;
                    }
                    var point = converttoDeviceScreenRect(CGPoint.Empty, true);
                    _device.BluetoothDevice.SendCenterControl(point.Size);
                }
            }
        }

        /// <summary>
        /// Opens notifications. Android over USB and iOS use the Bluetooth device, while Android
        /// without USB sends `SlidDown` through the pipe socket.
        /// </summary>
        void btnNotify_Activated(object sender, EventArgs e)
        {
            TD.Shares.Collect(_device, AirModelKey.MainWindow, _isFullScreen ? AirModelKey.memberclick_Full_Mode_Window_btn_Notifications : AirModelKey.memberclick_scr_window_btn_Notify);
            if (_device != null && isUseControl)
            {
                // The screen size is computed before the iOS version check, so it is also computed
                // when that check then returns early.
                var point = converttoDeviceScreenRect(CGPoint.Empty, true, _device.IsUsbPlay && _device.IsAndroid());
                if (_device.IsAndroid())
                {
                    if (_device.IsUsbPlay)
                    {
                        _device.BluetoothDevice.SendCenterNotify(point.Size);
                    }
                    else
                    {
                        airSocket.CastClient.PipeWebSocket.SendRemoteSupportAddonAction(AddonFuncKeysEnum.SlidDown, _device.RS_Key);
                    }
                }
                else if (_device.IsiOS())
                {
                    if (_device.VersionNumber < 1340)
                    {
                        showGuidInfo("Setting_iOSSupport1340_Text".LocalString(), 3);
                        return;
                    }
                    _device.BluetoothDevice.SendCenterNotify(point.Size);
                }
            }
        }

        /// <summary>
        /// On iOS and on Android over USB, "recent apps" is sent as a double home press. Android
        /// without USB sends the `Recent` action over the socket instead.
        /// </summary>
        void btnRecent_Activated(object sender, EventArgs e)
        {
            TD.Shares.Collect(_device, AirModelKey.MainWindow, _isFullScreen ? AirModelKey.memberclick_Full_Mode_Window_btn_RecentApps : AirModelKey.memberclick_scr_window_btn_Recent);
            if (_device != null && isUseControl)
            {
                if (_device.IsAndroid())
                {
                    if (_device.IsUsbPlay)
                    {
                        _device.BluetoothDevice.SendHomeDouble();
                    }
                    else
                    {
                        airSocket.CastClient.PipeWebSocket.SendRemoteSupportAddonAction(AddonFuncKeysEnum.Recent, _device.RS_Key);
                    }
                }
                else if (_device.IsiOS())
                {
                    _device.BluetoothDevice.SendHomeDouble();
                }
            }
        }

        /// <summary>
        /// Same routing as Recent, with a single home press or the `Home` action.
        /// </summary>
        void btnHome_Activated(object sender, EventArgs e)
        {
            TD.Shares.Collect(_device, AirModelKey.MainWindow, _isFullScreen ? AirModelKey.memberclick_Full_Mode_Window_btn_Home : AirModelKey.memberclick_scr_window_btn_Home);
            if (_device != null && isUseControl)
            {
                if (_device.IsAndroid())
                {
                    if (_device.IsUsbPlay)
                    {
                        _device.BluetoothDevice.SendHome();
                    }
                    else
                    {
                        airSocket.CastClient.PipeWebSocket.SendRemoteSupportAddonAction(AddonFuncKeysEnum.Home, _device.RS_Key);
                    }
                }
                else if (_device.IsiOS())
                {
                    _device.BluetoothDevice.SendHome();
                }
            }
        }

        /// <summary>
        /// Back needs the screen size on the Bluetooth paths, which is computed as in the arrow
        /// handlers. Android without USB sends the `Back` action over the socket.
        /// </summary>
        void btnBack_Activated(object sender, EventArgs e)
        {
            TD.Shares.Collect(_device, AirModelKey.MainWindow, _isFullScreen ? AirModelKey.memberclick_Full_Mode_Window_btn_Back : AirModelKey.memberclick_scr_window_btn_Back);
            if (_device != null && isUseControl)
            {
                var point = converttoDeviceScreenRect(CGPoint.Empty, true, _device.IsUsbPlay && _device.IsAndroid());
                if (_device.IsAndroid())
                {
                    if (_device.IsUsbPlay)
                    {
                        _device.BluetoothDevice.SendBack(point.Size);
                    }
                    else
                    {
                        airSocket.CastClient.PipeWebSocket.SendRemoteSupportAddonAction(AddonFuncKeysEnum.Back, _device.RS_Key);
                    }
                }
                else if (_device.IsiOS())
                {
                    _device.BluetoothDevice.SendBack(point.Size);
                }
            }
        }

        /// <summary>
        /// Enables both control buttons only when `state` is true and the device is iOS or Android.
        /// </summary>
        void setControlButtonState(bool state)
        {
            // Calls from other threads re-post this same method to the main thread and return at
            // once, so the button update itself always runs on the main thread.
            if (!NSThread.IsMain)
            {
                BeginInvokeOnMainThread(() =>
                {
                    setControlButtonState(state);
                });
                return;
            }

            btnControl.Enabled = state && (_device.IsiOS() || _device.IsAndroid());
            btnFullControl.Enabled = state && (_device.IsiOS() || _device.IsAndroid());
        }

        /// <summary>
        /// Prepares a Bluetooth device object and assigns it to `_device`. If anything throws
        /// before the last step, `_device.BluetoothDevice` is left as it was and a warning is
        /// logged.
        /// </summary>
        void initBThDevice(SeldeVia.BluetoothDevice btDevice)
        {
            try
            {
                if (_device.IsiOS())
                {
                    // For iOS, the version string is turned into a number by `ToVersion`. That
                    // number sets both `IsOver1340` (true at 1340 or above) and `VersionNumber`.
                    var ios_version = LocalizationExtensions.ToVersion(_device.OS_Version);
                    setBThDeviceConfig(btDevice);
                    btDevice.FormatProduct(_device.Origin_Model, AirConfig.Shares.iOSDeviceProducts);
                    btDevice.IsOver1340 = ios_version >= 1340;
                    btDevice.VersionNumber = ios_version;
                    btDevice.IsUsePlusCoordinatesOnIOS16 = AirConfig.Shares.GetUsePlusCoordinatesOnIOS16(_device.DeviceID);
                    // The cache is reset only after all settings and version fields are set.
                    btDevice.ResetCache();
                }
                else
                {
                    // Android gets fixed flags with no version parsing. `IsOver1340` is forced
                    // true, so checks on that flag pass for Android.
                    btDevice.IsAndroid = true;
                    btDevice.IsConnected = true;
                    btDevice.IsOver1340 = true;
                }
                // Assigned last, so other handlers only see a fully configured device object.
                _device.BluetoothDevice = btDevice;
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "initBThDevice");
            }
        }

        /// <summary>
        /// Copies nine mouse, timing and portrait-lock settings from `AirConfig.Shares` onto the
        /// device. It runs at iOS init and again when a mouse setting changes, so the device
        /// follows the current config.
        /// </summary>
        void setBThDeviceConfig(SeldeVia.BluetoothDevice btDevice)
        {
            btDevice.TimerMoveInterval = AirConfig.Shares.MouseMoveInterval;
            btDevice.MouseModeClick = AirConfig.Shares.MouseModeClick;
            btDevice.MouseMaxClearCount = AirConfig.Shares.MouseMaxClearCount;
            btDevice.PortraitLock = AirConfig.Shares.PortraitLock;
            btDevice.MouseSensity = AirConfig.Shares.MouseSensity;
            btDevice.MouseMoveLimitMin = AirConfig.Shares.MouseMoveLimitMin;
            btDevice.MouseMoveLimitMax = AirConfig.Shares.MouseMoveLimitMax;
            btDevice.MouseWheelSensity = AirConfig.Shares.MouseWheelSensity;
            btDevice.NormalMouseDirection = AirConfig.Shares.NormalMouseDirection;
        }
    }
}
