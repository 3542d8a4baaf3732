/*
 * Routes events from airSocket to the matching UI handlers in two passes. The first pass handles
 * app-wide events such as desktop sharing, device lists, network, QR code and account events. The
 * second pass handles session events, and only for the current _device with a matching RS_Key. The
 * class also shows the alerts and the control-guide overlay, marshalling to the main thread where
 * a method can be called from another thread. showCtrlGuid first fills the overlay's content and
 * then lays it out from top to bottom. hideCtrlGuid tears the overlay down, and both share
 * _currCtrlGuid and the full-screen toolbar state.
 */
using System;
using System.Threading;
using AppKit;
using SeldeVia;
using Foundation;
using Serilog;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using CoreAnimation;
using CoreGraphics;

namespace GarroVik
{
    public partial class CastMainController
    {
        /// <summary>
        /// Event handler for airSocket. Each event goes through the first switch. If it then passes
        /// the device and RS_Key checks, it also goes through the second switch. Any exception from
        /// either pass is logged and swallowed here, so it never reaches the code that raised the
        /// event.
        /// </summary>
        private void airSocket_CallBack(object sender, AirEventArgs e)
        {
            // Once _isWillClose is set, every event is dropped before it is logged or dispatched.
            if (_isWillClose)
            {
                return;
            }

            // The tag names the event type, for example "CM.airSocket_CallBack.NetworkConnected".
            // It is handed to most handlers and reused as the message of the warning in the catch
            // block.
            string funcName = $"CM.airSocket_CallBack.{e.Type.ToString()}";
            try
            {
                // Null device info, value and error are logged as empty strings, so this debug
                // line works for events without a device.
                Log.Debug("CM.airSocket_CallBack->{0},Type:{1},Value:{2},Err:{3},Timestamp:{4}", e.Device?.Info ?? "", e.Type, e.Value ?? "", e.Error ?? "", _runTimestamp);
                // First pass: these cases run whichever device the event names, including none.
                switch (e.Type)
                {
                    // OnScreenCapture is listed in both switches. Here it updates the
                    // desktop-share status, and if it comes from the current device the second
                    // pass also sends it to onScreenCaptureCallback.
                    case AirMsgType.ShareDesktop_Start:
                    case AirMsgType.ShareDesktop_Fail:
                    case AirMsgType.ShareDesktop_Stop:
                    case AirMsgType.OnScreenCapture:
                        shareDesktopStatusCallback(e);
                        break;
                    case AirMsgType.ScreenCaptureTimeChanged:
                        screenCaptureTimeCallback(e);
                        break;
                    case AirMsgType.DeviceNameChanged:
                        // A device name change rebuilds the AirPlay view rather than patching one
                        // label.
                        initviewAirPlay();
                        break;
                    case AirMsgType.AddDevice:
                    case AirMsgType.RemoveDevice:
                    case AirMsgType.RefreshDevices:
                        // The device list is reloaded only while no device is selected, so add,
                        // remove and refresh events change nothing during a session.
                        if (_device == null)
                        {
                            loadUsbDevices ();
                        }
                        break;
                    case AirMsgType.AirPlayStatus:
                        // Reads the status from iOSAirPlay.Status, not from the event payload.
                        settxtAirPlayService(iOSAirPlay.Status);
                        break;
                    case AirMsgType.UpdateScreenshot:
                        updatetbvDevice (e.Device);
                        break;
                    case AirMsgType.NetworkDisconnected:
                        networkDisconnected ();
                        break;
                    case AirMsgType.NetworkConnected:
                        networkConnected(funcName);
                        break;
                    case AirMsgType.SetFitSize:
                        // Fit size and full tools are applied only when the event names a device
                        // other than _device. The Msg payload is read as a bool.
                        if (!e.Device.Equals(_device))
                        {
                            SetFitSize(e.Msg.ToObject<bool>());
                        }
                        break;
                    case AirMsgType.ShowFullTools:
                        if (!e.Device.Equals(_device))
                        {
                            // Keeps the current _isFullScreen value and passes "ShowFullTools" as
                            // the caller tag.
                            showFullTools(e.Msg.ToObject<bool>(), _isFullScreen, false, true, null, "ShowFullTools");
                        }
                        break;
                    case AirMsgType.RefreshQrCodeFail:
                        // Both QR-code failures do the same thing: show the failure text and reset
                        // the QR image through setimgQrCode.
                        setlblRefreshQrCodeFail(false, "Cast_Refresh_Code_Failed".LocalString());
                        setimgQrCode();
                        break;
                    case AirMsgType.GetQrCodeFail:
                        setlblRefreshQrCodeFail(false, "Cast_Refresh_Code_Failed".LocalString());
                        setimgQrCode();
                        break;
                    case AirMsgType.RefreshUserInfo:
                    case AirMsgType.Knockout:
                    case AirMsgType.Logout:
                    case AirMsgType.WebSocketListenSuccess:
                        // Knockout, logout, user refresh and listen-success events all go to
                        // refreshUserInfo, which receives the whole event to tell them apart.
                        refreshUserInfo(e);
                        break;
                }

                // Second-pass gate: the method stops when either device is null or the event's
                // device does not equal _device.
                if (e.Device == null || _device == null || !e.Device.Equals(_device))
                {
                    return;
                }

                // A device that passes Equals must also carry the same RS_Key. On a mismatch both
                // keys are logged and the event is dropped.
                if (!e.Device.RS_Key.Compare(_device.RS_Key))
                {
                    Log.Debug("_device:{0},e.Device.RS_Key:{1},_device.RS_Key:{2}", _device.Info, e.Device.RS_Key, _device.RS_Key);
                    return;
                }

                // Second pass: IME, RTC connection, screensharing, audio, addon and logout events
                // of the current session.
                switch (e.Type)
                {
                    case AirMsgType.OnScreenCapture:
                        onScreenCaptureCallback(e, funcName);
                        break;
                    case AirMsgType.ImeStatus:
                        imeStatusCallback(e);
                        break;
                    case AirMsgType.ImeSelected:
                        imeSelectedCallback(e);
                        break;
                    case AirMsgType.ImeMessage:
                        imeMessageCallback(e);
                        break;
                    case AirMsgType.RtcIceConnected:
                        rtcIceConnectedCallback(e, funcName);
                        break;
                    case AirMsgType.RtcIceDisconnected:
                        rtcIceDisconnectedCallback(e, funcName);
                        break;
                    case AirMsgType.RtcInvalidMqtt:
                    // Setup and configuration failures go to rtcConnectFailCallback. Drops after a
                    // session has started, including heartbeat delay and user cancel, go to
                    // rtcDisconnectCallback below.
                    case AirMsgType.RtcIceConnectFail:
                    case AirMsgType.RtcGetConfigFail:
                    case AirMsgType.RtcSetConfigFail:
                        rtcConnectFailCallback(e, funcName);
                        break;
                    case AirMsgType.RtcDisconnected:
                    case AirMsgType.RtcDisconnectedByNetwork:
                    case AirMsgType.RtcCantRecvImage:
                    case AirMsgType.RtcUserDisconnected:
                    case AirMsgType.RtcUserCancelConnect:
                    case AirMsgType.RSHeartbeartDelay:
                    case AirMsgType.RtcConnectFail:
                        rtcDisconnectCallback(e, funcName);
                        break;        
                    case AirMsgType.StartScreensharing:
                        startScreensharingCallback(e, funcName);
                        break;
                    case AirMsgType.PauseScreensharing:
                        pauseScreensharingCallback(e, funcName);
                        break;
                    case AirMsgType.CloseScreenshot:
                        closeScreenshotCallback(e, funcName);
                        break;
                    case AirMsgType.ResumeScreensharing:
                        resumeScreensharingCallback(e, funcName);
                        break;
                    case AirMsgType.StartupPluginFail:
                        startupPluginFailCallback(e, funcName);
                        break;
                    case AirMsgType.SetSpeaker:
                        setSpeakerCallback(e, funcName);
                        break;
                    case AirMsgType.SetMicrophone:
                        setMicrophoneCallback(e, funcName);
                        break;
                    case AirMsgType.SetSpeakerEnableStatus:
                    case AirMsgType.SetSpeakerDisableStatus:
                        setSpeakerStatusCallback(e, funcName);
                        break;
                    case AirMsgType.SetMicrophoneEnableStatus:
                    case AirMsgType.SetMicrophoneDisableStatus:
                        setMicrophoneStatusCallback(e, funcName);
                        break;
                    case AirMsgType.AddonError:
                        addonErrorCallback(e, funcName);
                        break;
                    case AirMsgType.AddonStatus:
                        addonStatusCallback(e, funcName);
                        break;
                    case AirMsgType.SourceLogout:
                        sourceLogoutCallback(e, funcName);
                        break;
                }
            }
            catch (Exception ex)
            {
                // Logs with the event-type tag and swallows the exception, so one failing handler
                // does not stop later events.
                Log.Warning(ex, funcName);
            }
        }
        /// <summary>
        /// 打开附加服务之輸入法
        /// </summary>
        private void openAddonIme(string fromModule)
        {
            // The remote call runs on a background thread named "switchIme", so the caller does
            // not wait for it. fromModule only labels the log line.
            Log.Debug("openAddonIme->{0}", fromModule); 
            ThreadManager.Shares.Start("switchIme", () => {
                // _device is read when the thread runs, not when openAddonIme is called. The value
                // returned for its RS_Key is stored as ImeIsSwitch on that device's MirrorObject.
                _device.MirrorObject.ImeIsSwitch = airSocket.CastClient.PipeWebSocket.SetRemoteSupportIme(_device.RS_Key);
            }, null, ThreadPriority.Normal);
        }
        /// <summary>
        /// 远程蓝牙失败进行提示
        /// </summary>
        private void showBluetoothDisconnect(Action defaultAction = null, Action alternateAction = null)
        {
            // Callers off the main thread are re-queued onto it with the same actions, because the
            // alert is UI work.
            if (!NSThread.IsMain)
            {
                BeginInvokeOnMainThread(() =>
                {
                    showBluetoothDisconnect(defaultAction, alternateAction);
                });
                return;
            }

            // Identifier is set to this method's name. The Action maps code 1000 to defaultAction
            // and code 1001 to alternateAction. Any other code, or a null action, does nothing.
            AirAlert alert = new AirAlert("Cast_RemoteControl_BT_Invalid_Title".LocalString(), "Common_gotit_tip".LocalString(), "Cast_RemoteControl_BT_Invalid_Description".LocalString()) { // 远程设备蓝牙无效
                    Identifier = nameof(showBluetoothDisconnect),
                    Action = (code, showAgain) =>
                    {
                        if (code == 1000)
                        {
                            defaultAction?.Invoke();
                        }
                        else if (code == 1001)
                        {
                            alternateAction?.Invoke();
                        }
                    },
                };
            ShowAlert(alert);

        }
        /// <summary>
        /// 提示插件未安装玩
        /// </summary>
        private void showNotInstallPlugins()
        {
            // Unlike showBluetoothDisconnect, this method has no main-thread check, so it must be
            // called on the main thread. DocWindow ties the alert to this controller's Window, and
            // no Action is set.
            AirAlert alert = new AirAlert("Cast_RemoteControl_BT_Invalid_Title".LocalString(), "Common_gotit_tip".LocalString(), "rs_biz_gestureplugin_wating_download".LocalString()) {
                    DocWindow = Window
                };

            ShowAlert(alert);
            
        }
        private void showNoAuthorizeAuxiliary()
        {
            // Same shape as showNotInstallPlugins. Only the message key, about authorization,
            // differs.
            AirAlert alert = new AirAlert("Cast_RemoteControl_BT_Invalid_Title".LocalString(), "Common_gotit_tip".LocalString(), "rs_biz_gestureplugin_wating_authorization".LocalString()) {
                    DocWindow = Window
                };
            

            ShowAlert(alert);

        }
        private void showAddonRefuse()
        {
            // A warning alert titled with the application name and carrying two button texts. Code
            // 1000 clicks btnControl again programmatically, so the control request is repeated.
            // Other codes do nothing.
            AirAlert alert = new AirAlert(SeldeVia.Common.GetApplicationName(), "Common_Retry".LocalString(), "Common_gotit_tip".LocalString(),"Cast_RefuseControl_Text".LocalString()) {
                    IsWarn = true,
                    DocWindow = Window,
                    Action = (code, showAgain) =>
                    {
                        if (code == 1000)
                        {
                            btnControl.PerformClick(btnControl);
                        }
                    },
                };
            ShowAlert(alert);
        }
        #region  新手引导处理
        /// <summary>
        /// Runs on the main thread. It clears _currCtrlGuid to _cntNone, stops the guide animation
        /// and detaches the overlay.
        /// </summary>
        private void hideCtrlGuid()
        {
            if (!NSThread.IsMain)
            {
                BeginInvokeOnMainThread(hideCtrlGuid);
                return;
            }

            _currCtrlGuid = _cntNone;
            imgCtrlGuid.Animates = false;
            viewCtrlGuid.RemoveFromSuperview();
            if (_isFullScreen)
            {
                // In full screen the toolbar is shown again with the saved _isShowFullTools value,
                // because the guide may have changed what was visible.
                showFullTools(_isShowFullTools, _isFullScreen, false, true, null, "hideCtrlGuid");
            }
        }
        private void showGuidInfo(string msg,int timer = 3,bool fillSuperView = false,string title = "")
        {
            // Info tip on viewScreenshot with the info image and _infoTipImageSize. The timer
            // defaults to 3.
            showGuidTip(viewScreenshot, "", msg, "pic_toast_info.png", _guidTipSize, _infoTipImageSize, timer,"",false,null,false,fillSuperView);
        }
        private void showGuidError(string msg, string guidImage,int showTimer = 0, bool showDisplayTimer = false, Action action = null, bool allowClose = false , bool fillSuperView = false)
        {
            // Error tip whose image the caller chooses, sized with _errTipImageSize. Timer,
            // action, close button and fill are passed through unchanged.
            showGuidTip(viewScreenshot, "", msg, guidImage, _guidTipSize, _errTipImageSize, showTimer, "", showDisplayTimer, action, allowClose, fillSuperView);
        }
        private void showPCGuidError(string msg, string guidImage, int showTimer = 0, bool showDisplayTimer = false, Action action = null, bool allowClose = false)
        {
            // The PC variant uses the _guidPcTipSize and _errPCTipImageSize sizes and always fills
            // the super view. In full screen, the returned tip view is handed to showFullTools.
            var view = showGuidTip(viewScreenshot, "", msg, guidImage, _guidPcTipSize, _errPCTipImageSize, showTimer, "", showDisplayTimer, action, allowClose,true);
            if (_isFullScreen)
            {
                showFullTools(_isShowFullTools, _isFullScreen,false,true,view, "showPCGuidError");
            }

        }
        /// <summary>
        /// 鼠标控制新手引导提示
        /// </summary>
        private void showCtrlGuid(int status, bool fromResizeWin = false,bool showAgain = true, bool showNextStep = false)
        {
            // Callers off the main thread re-enter here on the main thread with the same four
            // arguments.
            if (!NSThread.IsMain)
            {
                BeginInvokeOnMainThread(() =>
                {
                    showCtrlGuid(status, fromResizeWin, showAgain, showNextStep);
                });
                return;
            }

            // Two phases. When fromResizeWin is false, the content is rebuilt: subviews are
            // removed and re-added, and texts and images are set. The layout phase always runs, so
            // a resize call only refits the existing subviews to the new frame.
            try
            {
                // Records the shown status first. hideCtrlGuid resets it to _cntNone.
                _currCtrlGuid = status; 
                // 设置内容
                string title = "";
                string description = "";
                string img = "";
                string btnOk = "";
                string chkNotShow = "";
                string btnNoBluetooth = "";
                string descriptLink = "";
                bool isGif = true;
                bool hadGuidNotShow = false; // 是否具有“不在提示”选框
                bool hadBtnOk = false; // 是否在确定按钮
                bool hadBtnNoBluetooth = false; // 是否具有无蓝牙操作按钮
                bool hadDescriptLink = false;
                bool isShowDescriptLink = false;
                // Both pointer statuses use the three-step layout with three images and extra
                // labels instead of one large image.
                bool isMacPointerStyle = status == _cntTurnoffPointer || status == _cntTurnoffPointerHelp;

                // The "don't show again" box appears only for the three non-Help statuses, and
                // only when showAgain is true. The Help variants show the same content without it.
                // The OK button is always present. Only the Bluetooth guide gets the no-Bluetooth
                // button and the description link.
                hadGuidNotShow = (status == _cntAuxiliaryTouch || status == _cntLandscapeLock || status == _cntTurnoffPointer) && showAgain;
                hadBtnOk = true;
                hadBtnNoBluetooth = status == _cntBluetoothGuid;
                isShowDescriptLink = status == _cntBluetoothGuid;
                if (!fromResizeWin)
                {
                    // 重置按钮位置
                    btnCtrlOk.RemoveFromSuperview();
                    chkCtrlNotShow.RemoveFromSuperview();
                    btnCtrlGuid.RemoveFromSuperview();
                    btnCtrlGuidDescriptLink.RemoveFromSuperview();
                    lblCtrlGuidDescript2.RemoveFromSuperview();
                    lblCtrlGuidDescript3.RemoveFromSuperview();
                    imgCtrlGuid1.RemoveFromSuperview();
                    imgCtrlGuid2.RemoveFromSuperview();
                    imgCtrlGuid3.RemoveFromSuperview();
                    imgCtrlGuid.RemoveFromSuperview();
                    viewScreenshot.AddSubview(viewCtrlGuid);
                }

                // The overlay takes viewScreenshot's frame on every call, which is what lets a
                // resize call refit it.
                viewCtrlGuid.Frame = viewScreenshot.Frame;
                if (!fromResizeWin)
                {
                    chkNotShow = "Cast_CloseCtrlGuid_Text".LocalString();
                    // A status not listed here leaves title, description and img empty, so no main
                    // image is added.
                    switch (status)
                    {
                        case _cntNotInstalledplugins:
                            title = "Cast_InstallPlugin_Title".LocalString();
                            description = "Cast_InstallPlugin_Description".LocalString();
                            img = "cast_addon";
                            btnOk = "Common_gotit_tip".LocalString();
                            // The plugin guide uses a static image: isGif false selects LocalImage
                            // and turns animation off.
                            isGif = false;
                            break;
                        case _cntAuxiliaryTouch:
                        case _cntAuxiliaryTouchHelp:
                            title = "Cast_AuxiliaryTouch_Title".LocalString();
                            description = "Cast_AuxiliaryTouch_Description".LocalString();
                            img = "gif_touch";
                            btnOk = "Common_Complete".LocalString();
                            break;
                        case _cntNoAuthorizeAuxiliary:
                            title = "Cast_PluginAuthorize_Title".LocalString();
                            description = "Cast_PluginAuthorize_Description".LocalString();
                            img = "gif_bluetooth";
                            btnOk = "Common_gotit_tip".LocalString();
                            break;
                        case _cntBluetoothGuid:
                            title = "Cast_BluetoothGuid_Title".LocalString();
                            // The Bluetooth description is a format string that is filled with
                            // this computer's name.
                            description = string.Format("Cast_BluetoothGuid_Description".LocalString(),SeldeVia.Common.GetComputerName());
                            img = "gif_bluetooth";
                            btnNoBluetooth = "Cast_BluetoothConnectFail_Guid".LocalString();
                            btnOk = "Cast_Bluetooth_disalbed_control_button".LocalString();
                            descriptLink = "iOS16_Bluetooth_list".LocalString();
                            break;
                        case _cntLandscapeLock:
                        case _cntLandscapeLockHelp:
                            title = "Cast_LandscapeLock_Title".LocalString();
                            description = "Cast_LandscapeLock_Description".LocalString();
                            img = "gif_lock";
                            btnOk = "Common_Complete".LocalString();
                            break;
                        case _cntTurnoffPointer:
                        case _cntTurnoffPointerHelp:
                            title = "Cast_TurnoffPointerAnimations_Title".LocalString();
                            description = "Cast_Accessibility_Guid".LocalString();
                            btnOk = "Common_Complete".LocalString();
                            // The pointer guide sets three step images and two extra labels, each
                            // sized to its own image or text. img stays empty, so imgCtrlGuid is
                            // not added.
                            imgCtrlGuid1.Image = NSImage_Extension.LocalImage("cast_ctrlguid_accessibility.tiff");
                            imgCtrlGuid1.SetFrameSize(imgCtrlGuid1.Image.Size);
                            imgCtrlGuid2.Image = NSImage_Extension.LocalImage("cast_ctrlguid_control.tiff");
                            imgCtrlGuid2.SetFrameSize(imgCtrlGuid2.Image.Size);
                            imgCtrlGuid3.Image = NSImage_Extension.LocalImage("cast_ctrlguid_animations.tiff");
                            imgCtrlGuid3.SetFrameSize(imgCtrlGuid3.Image.Size);
                            lblCtrlGuidDescript2.StringValue = "Cast_PointerControl_Guid".LocalString();
                            lblCtrlGuidDescript2.SizeToFit();
                            lblCtrlGuidDescript3.StringValue = "Cast_PointerAnimations_Guid".LocalString();
                            lblCtrlGuidDescript3.SizeToFit();
                            viewCtrlGuid.AddSubview(imgCtrlGuid1);
                            viewCtrlGuid.AddSubview(imgCtrlGuid2);
                            viewCtrlGuid.AddSubview(imgCtrlGuid3);
                            viewCtrlGuid.AddSubview(lblCtrlGuidDescript2);
                            viewCtrlGuid.AddSubview(lblCtrlGuidDescript3);
                            break;
                    }

                    // The main image is added only when img is set. Animates follows isGif, so
                    // static images are not animated.
                    if (img.IsNotEmpty())
                    {
                        viewCtrlGuid.AddSubview(imgCtrlGuid);
                        imgCtrlGuid.Image = isGif ? NSImage_Extension.LocalGifImage(img) : NSImage_Extension.LocalImage(img);
                        imgCtrlGuid.Animates = isGif;
                    }
                    if (hadBtnOk)
                    {
                        // showNextStep replaces whatever button text the status chose with the
                        // "next" text.
                        if (showNextStep)
                        {
                            btnOk = "Common_account_verification_next".LocalString();
                        }
                        viewCtrlGuid.AddSubview(btnCtrlOk);
                        btnCtrlOk.Title = btnOk;
                        // Button width is the title width plus 20, with a minimum of 280. A
                        // 150-point title gives 280, and a 300-point title gives 320. The height
                        // is fixed at 38.
                        nfloat okButtonWidth = btnCtrlOk.AttributedTitle.Size.Width + 20;
                        if (okButtonWidth < 280)
                        {
                            okButtonWidth = 280;
                        }
                        btnCtrlOk.SetFrameSize(new CGSize(okButtonWidth, 38).ToInt());
                        setbtnCtrlOk(okButtonWidth);
                        btnCtrlOk.SetTextColor(ThemeColor.WhiteColor);
                    }

                    // The checkbox title is set for every status, but the checkbox is attached
                    // only when hadGuidNotShow is true.
                    if (hadGuidNotShow)
                    {
                        viewCtrlGuid.AddSubview(chkCtrlNotShow);
                        chkCtrlNotShow.Title = chkNotShow;
                        chkCtrlNotShow.SetTextColor(ThemeColor.WhiteColor, true);
                    }
                    if (hadBtnNoBluetooth)
                    {
                        viewCtrlGuid.AddSubview(btnCtrlGuid);
                        btnCtrlGuid.Title = btnNoBluetooth;
                    }
                    if (isShowDescriptLink)
                    {
                        viewCtrlGuid.AddSubview(btnCtrlGuidDescriptLink);
                        setbtnCtrlGuidDescriptLink(descriptLink,status);
                    }

                    lblCtrlGuidTitle.StringValue = title;
                    float height = -1;
                    lblCtrlGuidDescript.SetAttribute(2, description, ThemeColor.WhiteColor, NSTextAlignment.Left, ThemeFont.SystemFontRegularThin, 10, NSLineBreakMode.ByWordWrapping, height);
                }

                // 设置界面位置
                nfloat cntTextHeight = 0;
                nfloat cntTextX = 0;
                nfloat cntTextY = 0;
                // Layout constants. 378 is the nominal image height and 24 the padding between
                // blocks. 50 and 18 are reserved for the OK button and for each option row.
                nfloat cntImgHeight = 378f;
                nfloat cntTextPanddingHeight = 24f;
                nfloat cnyTextSplitHeight = _cntSelectedFontSize;
                nfloat okButtonHeight = 50f;
                nfloat optionHeight = 18f;
                // Content width is the overlay width minus 100, capped at 380. An overlay 400 wide
                // gives 300, and one 800 wide gives 380. Title and description are measured at
                // this width with up to 1000 of height.
                nfloat imgWidth = viewCtrlGuid.Frame.Width - 100;
                if (imgWidth > 380)
                {
                    imgWidth = 380;
                }
                CGRect textBounds = lblCtrlGuidTitle.TextBounds(imgWidth, 1000, 0f);
                lblCtrlGuidTitle.SetFrameSize(new CGSize(imgWidth, textBounds.Height).ToInt());
                textBounds = lblCtrlGuidDescript.TextBounds(imgWidth, 1000, 0f);
                lblCtrlGuidDescript.SetFrameSize(new CGSize(imgWidth, textBounds.Height).ToInt());

                // Text rows share one left edge that centers the title horizontally.
                cntTextX = (viewCtrlGuid.Frame.Width - lblCtrlGuidTitle.Frame.Width) / 2;
                if (isMacPointerStyle)
                {
                    // The pointer layout's total height adds the title, the description and three
                    // image-and-label pairs with their gaps. The button area is then added, and
                    // the total is clamped to the overlay height minus _cntGuidTextSplitWidth.
                    cntTextHeight = lblCtrlGuidTitle.Frame.Height + cntTextPanddingHeight + lblCtrlGuidDescript.Frame.Height + cnyTextSplitHeight +
                                     imgCtrlGuid1.Frame.Height + cntTextPanddingHeight + lblCtrlGuidDescript2.Frame.Height + cnyTextSplitHeight +
                                     imgCtrlGuid2.Frame.Height + cntTextPanddingHeight + lblCtrlGuidDescript3.Frame.Height + cnyTextSplitHeight +
                                     imgCtrlGuid3.Frame.Height;

                    nfloat offset = (hadBtnOk ? okButtonHeight : 0) + (hadGuidNotShow ? optionHeight : 0) + (hadBtnNoBluetooth ? optionHeight : 0);
                    cntTextHeight += offset;

                    if (cntTextHeight > (viewCtrlGuid.Frame.Height - _cntGuidTextSplitWidth))
                    {
                        cntTextHeight = (viewCtrlGuid.Frame.Height - _cntGuidTextSplitWidth);
                    }

                    // Centers the block vertically. With an overlay 800 high and a total of 600,
                    // startY is 100 and the title's top edge sits at 700. Each later row is placed
                    // below the previous one by subtracting from Y.
                    nfloat cntTextStartY = (viewCtrlGuid.Frame.Height - cntTextHeight) / 2;

                    lblCtrlGuidTitle.SetFrameOrigin(new CGPoint(cntTextX, viewCtrlGuid.Frame.Height - cntTextStartY - lblCtrlGuidTitle.Frame.Height).ToInt());

                    lblCtrlGuidDescript.SetFrameOrigin(new CGPoint(cntTextX, lblCtrlGuidTitle.Frame.Y - cntTextPanddingHeight - lblCtrlGuidDescript.Frame.Height).ToInt());
                    imgCtrlGuid1.SetFrameOrigin(new CGPoint((viewCtrlGuid.Frame.Width - imgCtrlGuid1.Frame.Width) / 2, lblCtrlGuidDescript.Frame.Y - cnyTextSplitHeight - imgCtrlGuid1.Frame.Height).ToInt());
                    
                    lblCtrlGuidDescript2.SetFrameOrigin(new CGPoint(cntTextX, imgCtrlGuid1.Frame.Y - cntTextPanddingHeight - lblCtrlGuidDescript2.Frame.Height).ToInt());
                    imgCtrlGuid2.SetFrameOrigin(new CGPoint((viewCtrlGuid.Frame.Width - imgCtrlGuid2.Frame.Width) / 2, lblCtrlGuidDescript2.Frame.Y - cnyTextSplitHeight - imgCtrlGuid2.Frame.Height).ToInt());

                    lblCtrlGuidDescript3.SetFrameOrigin(new CGPoint(cntTextX, imgCtrlGuid2.Frame.Y - cntTextPanddingHeight - lblCtrlGuidDescript3.Frame.Height).ToInt());
                    imgCtrlGuid3.SetFrameOrigin(new CGPoint((viewCtrlGuid.Frame.Width - imgCtrlGuid3.Frame.Width) / 2, lblCtrlGuidDescript3.Frame.Y - cnyTextSplitHeight - imgCtrlGuid3.Frame.Height).ToInt());

                    // Equals (Y3 + offset) / 2, the midpoint between the third image's bottom and
                    // the button area height. With Y3 = 200 and offset = 68, the buttons start at
                    // 134.
                    cntTextY = imgCtrlGuid3.Frame.Y - (imgCtrlGuid3.Frame.Y - offset) / 2; // 主要是计算鼠标居中
                }
                else
                {
                    // Text height is title plus gap plus description plus padding. When the link
                    // is shown, its height plus half a padding is added. The image slot is
                    // nominally 378 plus padding, and the buttons get their reserved area.
                    nfloat titleHeightbase = lblCtrlGuidTitle.Frame.Height + cnyTextSplitHeight + lblCtrlGuidDescript.Frame.Height + cntTextPanddingHeight;
                    nfloat DescriptLinkHeight = isShowDescriptLink ? btnCtrlGuidDescriptLink.Frame.Height + cntTextPanddingHeight / 2 : 0; 
                    nfloat textHeight = titleHeightbase + DescriptLinkHeight;
                    nfloat cntTextBetweenHeight = cntImgHeight + cntTextPanddingHeight;
                    nfloat buttonHeight = (hadBtnOk ? okButtonHeight : 0) + (hadGuidNotShow ? optionHeight : 0) + (hadBtnNoBluetooth ? optionHeight : 0);
                    cntTextHeight = textHeight + cntTextBetweenHeight + buttonHeight;
                    if (cntTextHeight > (viewCtrlGuid.Frame.Height - _cntGuidTextSplitWidth))
                    {
                        cntTextHeight = (viewCtrlGuid.Frame.Height - _cntGuidTextSplitWidth) ;
                    }

                    nfloat cntTextStartY = (viewCtrlGuid.Frame.Height - cntTextHeight) / 2;

                    lblCtrlGuidTitle.SetFrameOrigin(new CGPoint(cntTextX, viewCtrlGuid.Frame.Height - cntTextStartY - lblCtrlGuidTitle.Frame.Height).ToInt());
                    // The description is placed one split height below the title.
                    cntTextY = lblCtrlGuidTitle.Frame.Y - cnyTextSplitHeight - lblCtrlGuidDescript.Frame.Height;
                    lblCtrlGuidDescript.SetFrameOrigin(new CGPoint(cntTextX, cntTextY).ToInt());

                    if (isShowDescriptLink)
                    {
                        // The link sits half a padding below the description and 2 to the right of
                        // the text edge. The next element is then measured from the link's bottom.
                        cntTextY = lblCtrlGuidDescript.Frame.Y - cntTextPanddingHeight/2 - btnCtrlGuidDescriptLink.Frame.Height;
                        btnCtrlGuidDescriptLink.SetFrameOrigin(new CGPoint(cntTextX+2, cntTextY).ToInt());
                        cntTextY = btnCtrlGuidDescriptLink.Frame.Y;
                    }
                    else
                    {
                        cntTextY = lblCtrlGuidDescript.Frame.Y;
                    }

                    // The image height is whatever the possibly clamped total leaves. Unclamped,
                    // this works back to exactly 378. If a total of 700 is clamped to 600, the
                    // image shrinks to 278, and the text and buttons keep their size.
                    cntTextBetweenHeight = cntTextHeight - textHeight - buttonHeight - cntTextPanddingHeight;
                    imgCtrlGuid.SetFrameSize(new CGSize(imgWidth, cntTextBetweenHeight).ToInt());
                    // The image is centered at imgWidth and placed one padding below the last text
                    // row. cntTextY then moves one padding below the image.
                    imgCtrlGuid.SetFrameOrigin(new CGPoint((viewCtrlGuid.Frame.Width - imgWidth) / 2, cntTextY - cntTextBetweenHeight - cntTextPanddingHeight).ToInt());

                    cntTextY = imgCtrlGuid.Frame.Y - cntTextPanddingHeight;
                }

                // 按钮都与图片居中
                if (hadBtnOk)
                {
                    // The OK button is centered, with its top at cntTextY. cntTextY then becomes
                    // its bottom edge, so the next control stacks below it.
                    btnCtrlOk.SetFrameOrigin(new CGPoint((viewCtrlGuid.Frame.Width - btnCtrlOk.Frame.Width) / 2, cntTextY - btnCtrlOk.Frame.Height).ToInt());
                    cntTextY = btnCtrlOk.Frame.Y;
                }
                if (hadGuidNotShow)
                {
                    // The checkbox goes 12 below the OK button, or below the image if there is no
                    // OK button. It is reset to unchecked each time, so an earlier choice does not
                    // carry over.
                    nfloat fy = hadBtnOk ? btnCtrlOk.Frame.Y : imgCtrlGuid.Frame.Y;
                    chkCtrlNotShow.SizeToFit();
                    chkCtrlNotShow.SetFrameOrigin(new CGPoint((viewCtrlGuid.Frame.Width - chkCtrlNotShow.Frame.Width) / 2, fy - 12 - chkCtrlNotShow.Frame.Height).ToInt());
                    chkCtrlNotShow.State = NSCellStateValue.Off;
                    cntTextY = chkCtrlNotShow.Frame.Y;
                }
                if (hadBtnNoBluetooth)
                {
                    btnCtrlGuid.SizeToFit();
                    // The no-Bluetooth button goes 22 below the lowest control placed so far. For
                    // the Bluetooth guide, which has no checkbox, that is the OK button.
                    btnCtrlGuid.SetFrameOrigin(new CGPoint((viewCtrlGuid.Frame.Width - btnCtrlGuid.Frame.Width) / 2, cntTextY - 22 - btnCtrlGuid.Frame.Height).ToInt());
                    btnCtrlGuid.SetTextColor(ThemeColor.WhiteColor,true);
                }
            }
            catch (Exception ex)
            {
                // A layout failure is only logged. The full-screen step below is outside the try,
                // so it still runs.
                Log.Warning(ex, nameof(showCtrlGuid));
            }

            if (_isFullScreen)
            {
                // In full screen the toolbar is refreshed with guidSpecialView passed along.
                showFullTools(_isShowFullTools, true, false, true, guidSpecialView, nameof(showCtrlGuid));
            }
        }
        #endregion
        /// <summary>
        /// The setter acts only when the value changes. Switching screensharing off also sets
        /// IsHideCursor to false if it was true.
        /// </summary>
        bool startScreensharing
        {
            get
            {
                return _startScreensharing;
            }
            set
            {
                if (_startScreensharing != value)
                {
                    _startScreensharing = value;

                    if (!value && IsHideCursor)
                    {
                        IsHideCursor = false;
                    }
                }
            }
        }
        private void setbtnAddForm(bool state)
        {
            btnAddForm.Enabled = state;
        }

        #region switch
        /// <summary>
        /// Windowed coordinate-switch button: background effects are off, and the selected state
        /// reuses the hover image. Only this button, not its full-screen twin, subscribes to
        /// MouseEnter.
        /// </summary>
        private void setbtnSwitchCoordinates()
        {
            var btn = btnSwitchCoordinates as tbSpecialButton;
            btn.AllowMouseDownBackground = false;
            btn.AllowMouseHoverBackground = false;
            btn.ImageSize = _toolButtonSize;
            btn.MouseHoverImage = ResourcesHelper.GetImage("cast_coordinate_hover.png");
            btn.MouseExitImage = ResourcesHelper.GetImage("cast_coordinate.png");
            btn.DisabledImage = NSImage_Extension.LocalImage("cast_coordinate_disable.png");
            btn.SelectedImage = ResourcesHelper.GetImage("cast_coordinate_hover.png");
            btn.MouseEnter += btnSwitchCoordinates_MouseEnter;
            btn.NeedsDisplay = true;
        }
        private void setbtnFullSwitchCoordinates()
        {
            // Same setup as the windowed button but with the full-screen image set and no
            // MouseEnter handler.
            var btn = btnFullSwitchCoordinates as tbSpecialButton;
            btn.AllowMouseDownBackground = false;
            btn.AllowMouseHoverBackground = false;
            btn.ImageSize = _toolButtonSize;
            btn.MouseHoverImage = ResourcesHelper.GetImage("cast_coordinate_hover_fullscreen.png");
            btn.MouseExitImage = ResourcesHelper.GetImage("cast_coordinate_fullscreen.png");
            btn.DisabledImage = NSImage_Extension.LocalImage("cast_coordinate_disable_fullscreen.png");
            btn.SelectedImage = ResourcesHelper.GetImage("cast_coordinate_hover_fullscreen.png");
            btn.NeedsDisplay = true;
        }
        private void setbtnVip()
        {
            // The VIP button's disabled image is the same as its normal image, and no selected
            // image is set.
            var btn = btnVip as tbSpecialButton;
            btn.AllowMouseDownBackground = false;
            btn.AllowMouseHoverBackground = false;
            btn.ImageSize = _toolButtonSize;
            btn.MouseHoverImage = ResourcesHelper.GetImage("cast_vip_hover.png");
            btn.MouseExitImage = ResourcesHelper.GetImage("cast_vip.png");
            btn.DisabledImage = NSImage_Extension.LocalImage("cast_vip.png");
            btn.NeedsDisplay = true;
        }
        #endregion

    }
}
