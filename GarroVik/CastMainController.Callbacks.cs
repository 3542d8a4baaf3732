/*
 * Handles socket events for a casting session and keeps the AppKit window in step with them. Each
 * callback that is called off the main thread re-posts itself to the main thread and returns. Some
 * use BeginInvokeOnMainThread, which does not wait; others use InvokeOnMainThread, which blocks
 * the caller. The callbacks share _connectStatus, _device, startScreensharing and _isFirstScreen,
 * so the order of events decides which branch runs. rtcIceConnectedCallback moves the status from
 * None or SwitchDevice to OK, rtcIceDisconnectedCallback turns OK into Abnormal, and most other
 * callbacks drop their event unless the status is OK. Desktop-sharing events go through
 * showShareDesktopView, which swaps the first page and the status page, and through openDocker,
 * which opens the dock window and in most branches sets _device to null.
 */
using System;
using System.Diagnostics;
using System.Web;
using SeldeVia;
using AppKit;
using CoreGraphics;
using Foundation;

namespace GarroVik
{
    public partial class CastMainController : NSWindowController, ICWindow
    {
        #region CallBacks

        /// <summary>
        /// e.Msg names the source. "fromWindow" copies the mirror object's current AllowsMicrophone
        /// onto both microphone buttons. "fromServer" carries a status in e.Value, where 1 turns
        /// the microphone on and 0 turns it off, but only if checkMicrophoneIsOk(true) passes;
        /// otherwise both buttons are forced off and the mirror is left unchanged.
        /// </summary>
        void setMicrophoneCallback(AirEventArgs e, string fromModule)
        {
            // Re-entering the same method through the main-thread queue means every line below
            // runs on the UI thread. AppKit controls must only be touched from that thread.
            if (!NSThread.IsMain)
            {
                BeginInvokeOnMainThread(() =>
                {
                    setMicrophoneCallback(e, fromModule);
                });
                return;
            }

            // Events that arrive before the connection is OK, or after it has dropped, are only
            // logged and then ignored.
            if (_connectStatus != StatusEnum.OK)
            {
                Log.Information("ice connected is stoped, {0}", _device?.Info ?? "");
                return;
            }

            var module = e.Msg.ToString();
            if (module.Compare("fromWindow"))
            {
                setbtnMicrophone(_device.MirrorObject.AllowsMicrophone);
                setbtnFullMicrophone(_device.MirrorObject.AllowsMicrophone);
            }
            else if (module.Compare("fromServer"))
            {
                var status = e.Value.ToObject<int>();
                var isOk = checkMicrophoneIsOk(true);
                if (isOk)
                {
                    // With a status of 2, say, neither SetMicrophone call runs, yet both buttons
                    // still show off, because status == 1 is false.
                    if (status == 1)
                    {
                        _device.MirrorObject.SetMicrophone(true);
                    }
                    else if (status == 0)
                    {
                        _device.MirrorObject.SetMicrophone(false);
                    }
                    setbtnMicrophone(status == 1);
                    setbtnFullMicrophone(status == 1);
                }
                else
                {
                    setbtnMicrophone(false);
                    setbtnFullMicrophone(false);
                }
            }
        }

        /// <summary>
        /// Mirrors setMicrophoneCallback for the speaker, but with a single button and no
        /// microphone-permission check. It also returns early when _device is null.
        /// </summary>
        void setSpeakerCallback(AirEventArgs e, string fromModule)
        {
            if (!NSThread.IsMain)
            {
                BeginInvokeOnMainThread(() =>
                {
                    setSpeakerCallback(e, fromModule);
                });
                return;
            }

            if (_connectStatus != StatusEnum.OK || _device == null)
            {
                Log.Information("ice connected is stoped, {0}", _device?.Info ?? "");
                return;
            }

            if (e.Msg.ToString().Compare("fromWindow"))
            {
                setbtnVoice(_device.MirrorObject.AllowsSpeaker);
            }
            else if (e.Msg.ToString().Compare("fromServer"))
            {
                // Only 1 and 0 change the mirror's speaker setting; any other value just shows the
                // button as off.
                var status = e.Value.ToObject<int>();
                if (status == 1)
                {
                    _device?.MirrorObject.SetSpeaker(true);
                }
                else if (status == 0)
                {
                    _device?.MirrorObject.SetSpeaker(false);
                }
                setbtnVoice(status == 1);
            }
        }

        /// <summary>
        /// Clears startScreensharing before setControlButtonsState, so the buttons are redrawn for
        /// a stopped share. The localized error toast is shown last.
        /// </summary>
        void startupPluginFailCallback(AirEventArgs e, string fromModule)
        {
            if (!NSThread.IsMain)
            {
                BeginInvokeOnMainThread(() =>
                {
                    startupPluginFailCallback(e, fromModule);
                });
                return;
            }

            if (_connectStatus != StatusEnum.OK)
            {
                Log.Information("ice connected is stoped, {0}", _device?.Info ?? "");
                return;
            }

            startScreensharing = false;
            hideGuidOptimize(fromModule);
            setControlButtonsState(isUseControl);
            showGuidError("Cast_StartupPluginFail_Tip".LocalString(), "pic_toast_error.png");
        }

        /// <summary>
        /// Uses InvokeOnMainThread, so a background caller waits until the buttons and guide are
        /// updated. startScreensharing is set first, because setControlButtonsState reads the
        /// current sharing state.
        /// </summary>
        void resumeScreensharingCallback(AirEventArgs e, string fromModule)
        {
            if (!NSThread.IsMain)
            {
                InvokeOnMainThread(() =>
                {
                    resumeScreensharingCallback(e, fromModule);
                });
                return;
            }

            if (_connectStatus != StatusEnum.OK)
            {
                Log.Information("ice connected is stoped, {0}", _device?.Info ?? "");
                return;
            }

            startScreensharing = true;
            setControlButtonsState(isUseControl);
            hideSpecialGuid(fromModule);
        }

        /// <summary>
        /// Unlike the other callbacks, this one has no early return on the connection status; the
        /// teardown below always runs.
        /// </summary>
        void closeScreenshotCallback(AirEventArgs e, string fromModule)
        {
            if (!NSThread.IsMain)
            {
                InvokeOnMainThread(() =>
                {
                    closeScreenshotCallback(e, fromModule);
                });
                return;
            }

            // Cleared before the status check, so the flag is false even when the connection is
            // already gone.
            startScreensharing = false;
            // The stop message is shown only while still connected and after at least one image
            // has arrived (recvImage). PC devices get their own toast and image. The empty lambda
            // is passed as the completion action.
            if (_connectStatus == StatusEnum.OK && recvImage)
            {
                if (_device.IsPC())
                {
                    showPCGuidError("Cast_Message_Stop".LocalString(), "cast_ptop_sharing_stop.png", 0, false, () =>
                    {
                    });
                }
                else
                {
                    showGuidError("Cast_Message_Stop".LocalString(), "pic_toast_error.png", 0, false, () =>
                    {
                    });
                }
            }
            hideCtrlGuid();
            // Android devices also lose remote control: the controller is closed and the control
            // status is reset. Other platforms only hide the guide and refresh the buttons.
            if (_device.IsAndroid())
            {
                closeController(false);
                setControlStatus(false, true, true, true);
            }
            else
            {
                hideGuidOptimize(fromModule);
                setControlButtonsState(isUseControl);
            }
        }

        /// <summary>
        /// The pause toast uses a PC-specific image for PC devices. startScreensharing is cleared
        /// so later button updates show sharing as stopped.
        /// </summary>
        void pauseScreensharingCallback(AirEventArgs e, string fromModule)
        {
            if (!NSThread.IsMain)
            {
                InvokeOnMainThread(() =>
                {
                    pauseScreensharingCallback(e, fromModule);
                });
                return;
            }

            if (_connectStatus != StatusEnum.OK)
            {
                Log.Information("ice connected is stoped, {0}", _device?.Info ?? "");
                return;
            }

            hideGuidOptimize(fromModule);
            startScreensharing = false;
            if (_device.IsPC())
            {
                showPCGuidError("rs_chat_broadcast_pause".LocalString(), "cast_ptop_sharing_push.png");
            }
            else
            {
                showGuidError("rs_chat_broadcast_pause".LocalString(), "pic_toast_pause.png");
            }
        }

        /// <summary>
        /// Starts or restores the mirrored screen. The first start after a connection does one-time
        /// setup; later starts after a pause only redraw the last image.
        /// </summary>
        void startScreensharingCallback(AirEventArgs e, string fromModule)
        {
            if (!NSThread.IsMain)
            {
                InvokeOnMainThread(() =>
                {
                    startScreensharingCallback(e, fromModule);
                });
                return;
            }

            Log.Debug("CM.airSocket_CallBack->StartScreensharing->{0}", _connectStatus);

            // None is accepted as well as OK, so a start event that arrives before
            // rtcIceConnectedCallback still proceeds. The status is then forced to OK.
            if (_connectStatus != StatusEnum.OK && _connectStatus != StatusEnum.None)
            {
                Log.Information("ice connected is stoped, {0},{1}", _device?.Info ?? "", _connectStatus);
                return;
            }

            _connectStatus = StatusEnum.OK;

            // rtcIceConnectedCallback starts this timer for AirPlay and USB devices; it is stopped
            // here because sharing has actually begun.
            stopReceiveImageTimer();
            hideSpecialGuid(fromModule);
            hideNormalGuid(fromModule);
            startScreensharing = true;

            setDisplayButtonState(true);

            // One-time setup, guarded by _isFirstScreen, which this branch clears. Later start
            // events take the else branch.
            if (_isFirstScreen)
            {
                IOKit.DisableScreenSleep("Unkonwn reason");
                _isFirstScreen = false;

                replaceButtonTip(_device.IsUsbPlay, _device.IsCastPlay, _device.IsAirPlay);

                // A null user counts as FeatureType None. The >= test relies on the enum's
                // ordering, so only feature levels from Bluetooth upward reach the Bluetooth
                // setup.
                if ((airSocket.User?.FeatureType ?? CastFeatureTypeEnum.None) >= CastFeatureTypeEnum.Bluetooth)
                {
                    // iOS devices start a Bluetooth connection unless their AppVersion matches
                    // _ignoreAppVersion.
                    if (_device.IsiOS() && !_device.AppVersion.Compare(_ignoreAppVersion))
                    {
                        startBluetoothConnect();
                    }
                    else if (_device.IsAndroid() && _device.IsUsbPlay) //Android usb 下默认都需要启动蓝牙管理键盘
                    {
                        initBThDevice(new BluetoothDevice());   //初始化蓝牙状态,使初始将蓝牙开关打成开 ,切换投屏设备时需先关闭蓝牙开关.
                        setControlStatus(true, true, true, false, true);
                        setControlButtonState(true);
                    }
                }

                // For cast-play devices, the mirror object starts timing the wait for the first
                // image.
                if (_device.IsCastPlay)
                {
                    _device.MirrorObject.StartRecvFirstImageTimer();
                }
                AirDataCollector.Shares.SendUseLog(_device, 1, 0, 0);
            }
            else
            {
                // On later starts, the window is resized only if an image was already received. It
                // is fitted to currScreenDisplay, the screenshot is redrawn with RealRotation, and
                // then the buttons are refreshed.
                if (recvImage)
                { 
                    var imgsize = currScreenDisplay;
                    setWindowFrame(imgsize, Window.ContentView.Frame.Size, false, fromModule);
                    showviewScreenshot(imgsize, RealRotation, fromModule);
                    setControlButtonsState(isUseControl);
                }
            }
        }

        /// <summary>
        /// There is no connection-status guard here: a disconnect is handled in any state.
        /// </summary>
        void rtcDisconnectCallback(AirEventArgs e, string fromModule)
        {
            if (!NSThread.IsMain)
            {
                InvokeOnMainThread(() =>
                {
                    rtcDisconnectCallback(e, fromModule);
                });
                return;
            }
            // When the event concerns the shared client, the share-code input is enabled again.
            if (e.Device != null && e.Device.Equals(airSocket.ShareClicent))
            {
                settxtInputShareCodeStatus(true);
            }
            // Prefers _device and falls back to e.Device only when _device is null. For example,
            // if e.Device is set and _device is set, _device is used; if e.Device is set and
            // _device is null, e.Device is used; if e.Device is null, _device is used.
            var device = (e.Device == null) ? _device : ((_device == null) ? e.Device : _device);
            var castType = (device?.CastType ?? CastTypeEnum.Unknown);
            // The suffix is carried into the hide and SetFail calls below, recording where those
            // calls came from.
            fromModule += "->rtcDisconnectCallback";
            hideGuidOptimize(fromModule);

            startScreensharing = false;

            setToolButtonsState(false);
            hideSpecialGuid(fromModule);
            hideNormalGuid(fromModule);

            // User disconnects and cancels tear down control and the device connection before any
            // alert is shown. Only RtcUserDisconnected is logged with SendUseLog, and only it
            // passes true to disConnectDevice.
            if (e.Type == AirMsgType.RtcUserDisconnected || e.Type == AirMsgType.RtcUserCancelConnect)
            {
                closeController(false);
                setControlStatus(false, true, true, true);

                if (e.Type == AirMsgType.RtcUserDisconnected)
                {
                    AirDataCollector.Shares.SendUseLog(device, 3);
                }
                disConnectDevice(false, 0, false, false, e.Type == AirMsgType.RtcUserDisconnected, device);

                // A missing e.Value counts as success; otherwise only 1 means success.
                var isSucceed = e.Value == null ? true : (Convert.ToInt32(e.Value) == 1);
                // Cast devices always get the alert. Non-cast devices that disconnect get it only
                // when e.Msg is "remote". A non-cast cancel always gets it.
                if (device != null && device.IsCastDevice)
                {
                    showUserDisconnectedAlter(device.IsCastDevice, e.Type, false, false, isSucceed);
                }
                else if (e.Type == AirMsgType.RtcUserDisconnected)
                {
                    if (e.Msg != null && e.Msg.ToString().Compare("remote"))
                    {
                        showUserDisconnectedAlter(device?.IsCastDevice ?? false, e.Type, false, false, isSucceed);
                    }
                }
                else
                {
                    showUserDisconnectedAlter(device?.IsCastDevice ?? false, e.Type, false, false, isSucceed);
                }
            }
            else
            {
                // A share-cast device that is still OK ignores other disconnect types. Every other
                // case is reported through SetFail.
                if (device?.IsShareCast == true && _connectStatus == StatusEnum.OK)
                {
                    return;
                }
                SetFail(AirConnectError.fail, e.Type, true, true, fromModule);
            }
        }

        /// <summary>
        /// Re-enables the share-code input for the shared client, clears the guides and the
        /// add-form button, and reports the failure through SetFail.
        /// </summary>
        void rtcConnectFailCallback(AirEventArgs e, string fromModule)
        {
            if (!NSThread.IsMain)
            {
                BeginInvokeOnMainThread(() =>
                {
                    rtcConnectFailCallback(e, fromModule);
                });
                return;
            }

            if (e.Device != null && e.Device.Equals(airSocket.ShareClicent))
            {
                settxtInputShareCodeStatus(true);
            }

            fromModule += "->rtcConnectFailCallback";

            hideSpecialGuid(fromModule);
            hideNormalGuid(fromModule);
            setbtnAddForm(false);

            SetFail(AirConnectError.fail, e.Type, true, true, fromModule);
        }

        /// <summary>
        /// Acts only while the status is OK. Setting it to Abnormal makes the status-guarded
        /// callbacks ignore later events until the status is set back to OK.
        /// </summary>
        void rtcIceDisconnectedCallback(AirEventArgs e, string fromModule)
        {
            if (!NSThread.IsMain)
            {
                InvokeOnMainThread(() =>
                {
                    rtcIceDisconnectedCallback(e, fromModule);
                });
                return;
            }
            if (e.Device != null && e.Device.Equals(airSocket.ShareClicent))
            {
                settxtInputShareCodeStatus(true);
            }
            if (_connectStatus == StatusEnum.OK)
            {
                hideGuidOptimize(fromModule);
                _connectStatus = StatusEnum.Abnormal;
                setToolButtonsState(false);
                setControlButtonsState(false);
                // The last argument is true only when _device exists and is a PC; a null _device
                // gives false.
                showGuidInfo("Cast_Disconnected_Tip".LocalString(), 0, _device?.IsPC() == true);
            }
        }

        /// <summary>
        /// Opens the dock window for the capturing device and then switches the share panel to its
        /// status page.
        /// </summary>
        void onScreenCaptureCallback(AirEventArgs e, string fromModule)
        {
            if (!NSThread.IsMain)
            {
                BeginInvokeOnMainThread(() =>
                {
                    onScreenCaptureCallback(e, fromModule);
                });
                return;
            }

            openDocker(e.Device, e.Value);
            showShareDesktopView(false, e.Device);
        }

        void onShowPhoneVerifyCallback(AirEventArgs e)
        {
            if (!NSThread.IsMain)
            {
                InvokeOnMainThread(() =>
                {
                    onShowPhoneVerifyCallback(e);
                });
                return;
            }
            var phoneVerifyCtrl = new PhoneVerifyController(true);
            AppDelegate.ShareDelegate.RunModal(phoneVerifyCtrl.Window);
        }

        #endregion

        /// <summary>
        /// viewLivePlay holds one of two pages at a time. The other page is removed, and the chosen
        /// one is added and stretched to fill the container.
        /// </summary>
        void showShareDesktopView(bool firstPage, AirDevice device)
        {
            NSView currView;
            if (firstPage)
            {
                viewLivePlayStatus.RemoveFromSuperview();
                currView = viewLivePlayFirst;
                // Going back to the first page resets the share-code history button.
                btnShowShareCodeHistory.ToObject<tbSpecialButton>().Reset();
            }
            else
            {
                // With a null device, the status falls back to StatusEnum's default value.
                var status = device?.MirrorObject.Status ?? default(StatusEnum);
                viewLivePlayFirst.RemoveFromSuperview();
                currView = viewLivePlayStatus;
                // The success image, the stop button and the time label are shown only when the
                // mirror status is OK.
                if (status == StatusEnum.OK)
                {
                    imgShareStatus.Image = NSImage_Extension.LocalImage("pic_cast_to_success");
                }
                else
                {
                    imgShareStatus.Image = NSImage_Extension.LocalImage("pic_cast_to");
                }

                btnStopShareDesktop.Hidden = (status != StatusEnum.OK);
                lblShareTime.Hidden = (status != StatusEnum.OK);
                setlblShareDesktopTitle(device?.DisplayName);
            }
            viewLivePlay.AddSubview(currView);
            var frame = viewLivePlay.Frame;
            // The frame is set after AddSubview, so the page always fills the container's current
            // size whatever its earlier layout was.
            currView.Frame = new CGRect(0, 0, frame.Width, frame.Height);
        }

        /// <summary>
        /// Sets the title text, wraps it if it is too wide, centers it, then stacks the time label
        /// and the stop button beneath it.
        /// </summary>
        void setlblShareDesktopTitle(string deviceName)
        {
            lblShareDesktopTitle.Alignment = NSTextAlignment.Center;
            lblShareDesktopTitle.TextColor = ThemeColor.BlackTextColor;
            // A null or empty name gives the generic casting text; otherwise the name is formatted
            // into the localized "cast to" string.
            lblShareDesktopTitle.StringValue = deviceName.IsEmpty() ? "Cast_PCcast_Statu_Casting".LocalString()
                                                    : string.Format("Cast_PCcast_CastTo".LocalString(), deviceName);
            lblShareDesktopTitle.SizeToFit();
            var lblSize = lblShareDesktopTitle.Frame;
            var superSize = lblShareDesktopTitle.Superview.Frame;
            // Usable width is the superview width minus _cntGuidTextSplitWidth. For example, a
            // width of 400 and a split of 60 leave 340, so a title measuring 380 is wrapped to
            // 340.
            var enableSize = superSize.Width - _cntGuidTextSplitWidth;
            if (lblSize.Width > enableSize)
            {
                var textSize = lblShareDesktopTitle.TextBounds(enableSize);
                // The wrapped title is placed at x = 30, with its top 30 points under
                // imgShareStatus's Y. ToInt snaps the rectangle to integer values.
                lblShareDesktopTitle.Frame = new CGRect(30, imgShareStatus.Frame.Y - 30 - textSize.Height, superSize.Width - _cntGuidTextSplitWidth, textSize.Height).ToInt();
                lblSize = lblShareDesktopTitle.Frame;
            }
            // Centers the title horizontally while keeping the Y it just received.
            lblShareDesktopTitle.ToCenter(0, (float)lblSize.Y);
            lblSize = lblShareTime.Frame;
            // The time label's Y is the title's Y minus the label's own height minus
            // _cntPageTitleFontSize, so the font-size constant also serves as the gap.
            lblShareTime.Frame = new CGRect(lblSize.Left, lblShareDesktopTitle.Frame.Y - lblSize.Height - _cntPageTitleFontSize, lblSize.Width, lblSize.Height).ToInt();
            lblSize = btnStopShareDesktop.Frame;
            // The stop button goes 36 points under the time label in the same way.
            btnStopShareDesktop.Frame = new CGRect(lblSize.Left, lblShareTime.Frame.Y - btnStopShareDesktop.Frame.Height - 36, lblSize.Width, lblSize.Height).ToInt();
        }

        /// <summary>
        /// Handles the ICE link coming up. A first connection (status None or SwitchDevice) sets up
        /// the session for its cast type; an already-OK status only refreshes the control buttons.
        /// </summary>
        void rtcIceConnectedCallback(AirEventArgs e, string fromModule)
        {
            if (!NSThread.IsMain)
            {
                InvokeOnMainThread(() =>
                {
                    rtcIceConnectedCallback(e, fromModule);
                });
                return;
            }
            hideSpecialGuid(fromModule);

            // A null _device gives a null status, which matches neither branch, so only the
            // special guide is hidden.
            var status = _device?.MirrorObject.Status;
            Log.Debug("CM.airSocket_CallBack->RtcIceConnected->{0},{1}", status, _device?.Info);

            if (status == StatusEnum.None || status == StatusEnum.SwitchDevice)
            {
                _connectStatus = StatusEnum.OK;
                // Both the controller status and the mirror status become OK, so a repeated
                // connect event takes the OK branch.
                _device.MirrorObject.Status = StatusEnum.OK;

                if (_device.IsCastDevice)
                {
                    setbtnAddForm(true);   
                }

                if (_device.IsCastPlay)
                {
                    // Cast-play waits for confirmation on the other side. AirPlay and USB start
                    // the image timer that startScreensharingCallback later stops.
                    setlblLink("Common_cast_waiting_confirm".LocalString(), "");
                }
                else if (_device.IsAirPlay || _device.IsUsbPlay)
                {
                    startReceiveImageTimer();
                }
                else if (_device.IsLiveCast)
                {
                    openDocker(_device, 1); //如果是直播，连接之后就需要进入 Docker 进行播放
                }

                // Stores a distinct value per cast type in LastConnectMode: AirPlay 2, Live 4, Usb
                // 1, anything else 8.
                switch (_device.CastType)
                {
                    case CastTypeEnum.AirPlay:
                        AirConfig.Shares.LastConnectMode = 2;
                        break;
                    case CastTypeEnum.Live:
                        AirConfig.Shares.LastConnectMode = 4;
                        break;
                    case CastTypeEnum.Usb:
                        AirConfig.Shares.LastConnectMode = 1;
                        break;
                    default:
                        AirConfig.Shares.LastConnectMode = 8;
                        break;
                }

            }
            else if (status == StatusEnum.OK)
            {
                setControlButtonsState(isUseControl);
            }
        }

        /// <summary>
        /// Uses _device when set, otherwise targetDevice. It tells the mirror that a screenshot is
        /// being captured, opens a DockWindowController, and for live devices starts the stream.
        /// The stream's callback raises LiveTimeChanged on airSocket.
        /// </summary>
        void openDocker(AirDevice targetDevice, object value)
        {
            if (!NSThread.IsMain)
            {
                BeginInvokeOnMainThread(() => { openDocker(targetDevice, value); });
                return;
            }

            var device = _device ?? targetDevice;
            try
            {
                device?.MirrorObject.OnScreenshotCapture();
                var win = new DockWindowController(device);
                win.ShowWindow(null);
                if (device?.IsLiveCast == true)
                {
                    device.LivingStream.StartLive(() =>
                    {
                        airSocket.OnCallBack(AirMsgType.LiveTimeChanged, device, "openDocker", null);
                    });
                }
            }
            catch (Exception x)
            {
                Log.Warning(x, "openDocker");
            }

            if (value != null && Convert.ToInt16(value) == 1) //确认传屏幕快照可用后，启动本地通讯
            {
                if (device?.IsShareCast == true)
                {
                    //启动本地通信信道，这样助手启动时才会知道操作远程设备
                    var version = device.AppVersion.ToInt32();
                    // The delay is 6 seconds for a PC whose AppVersion is below 1130, and 1 second
                    // otherwise. For example, a PC at version 1120 waits 6 seconds; one at 1130 or
                    // a phone waits 1 second.
                    NSTimer.CreateScheduledTimer(device.IsPC() ? (version < 1130 ? 6 : 1) : 1, (obj) =>
                    {
                        var status = device?.MirrorObject.Status;
                        // The status is re-checked when the timer fires, and the Start broadcast
                        // goes out only if the status is still SwitchDevice, Fail or OK.
                        if (status == StatusEnum.SwitchDevice || status == StatusEnum.Fail || status == StatusEnum.OK)
                        {
                            device?.PipeWebSocket.SendRemoteSupportBroadcast(BroadcastEnum.Start);
                        }
                        // _device stays set until the timer fires, and is then cleared whether or
                        // not the broadcast was sent.
                        _device = null;
                    });
                }
                else if (device.IsLiveCast)
                {
                    // Sends Start with the whole seconds elapsed on ConnectWatch, or 0 if it is
                    // missing, and clears _device right away.
                    device?.PipeWebSocket.SendLivingBroadcast(BroadcastEnum.Start, (int)(device?.MirrorObject.ConnectWatch.TotalSeconds ?? 0));
                    _device = null;
                }
            }
            else
            {
                // If the value is missing or not 1, _device is cleared at once.
                _device = null;
            }
        }

        /// <summary>
        /// Text from the device's input method is copied to the pasteboard only while the window is
        /// activated; otherwise it is dropped.
        /// </summary>
        void imeMessageCallback(AirEventArgs e)
        {
            if (!NSThread.IsMain)
            {
                BeginInvokeOnMainThread(() =>
                {
                    imeMessageCallback(e);
                });
                return;
            }
            if (e.Value != null)
            {
                var content = e.Value.ToString();
                if (_isActivated)
                {
                    PasteboardWatcher.ShareWatcher.SaveContentToPasteboard(content);
                }
            }
        }

        /// <summary>
        /// Acts only when the mirror's ImeIsSwitch is true. The value's text must parse as an
        /// integer, as int.Parse requires, and 1 means selected.
        /// </summary>
        void imeSelectedCallback(AirEventArgs e)
        {
            if (!NSThread.IsMain)
            {
                BeginInvokeOnMainThread(() =>
                {
                    imeSelectedCallback(e);
                });
                return;
            }
            if (e.Value != null && (_device?.MirrorObject.ImeIsSwitch ?? false))
            {
                var isSelected = int.Parse(e.Value.ToString()) == 1;
                TD.Shares.Collect(_device, AirModelKey.MainWindow, AirModelKey.SelectedIME, isSelected ? "1" : "0");
                // Selection also sets ImeStatusOn to the same value, so choosing the helper turns
                // it on and clearing it turns it off.
                _device.MirrorObject.ImeIsSelected = isSelected;
                _device.MirrorObject.ImeStatusOn = isSelected;
                settxtContentState(isSelected);
                setbtnAssistStatus(isSelected);
            }
        }

        void imeStatusCallback(AirEventArgs e)
        {
            if (!NSThread.IsMain)
            {
                BeginInvokeOnMainThread(() =>
                {
                    imeStatusCallback(e);
                });
                return;
            }
            if (e.Value != null && (_device?.MirrorObject.ImeIsSelected ?? false)) //被授权才去修改小助手开启状态
            {
                var isOn = int.Parse(e.Value.ToString()) == 1;
                // Updates only the on state and the text field; unlike imeSelectedCallback, it
                // leaves the assist button alone.
                _device.MirrorObject.ImeStatusOn = isOn;

                settxtContentState(isOn);
            }
        }

        /// <summary>
        /// Marks user info as refreshed and redraws it through the bool overload, then reacts to
        /// the kind of refresh.
        /// </summary>
        void refreshUserInfo(AirEventArgs e)
        {
            if (!NSThread.IsMain)
            {
                BeginInvokeOnMainThread(() =>
                {
                    refreshUserInfo(e);
                });
                return;
            }

            _hasRefreshUserInfo = true;

            refreshUserInfo(false);

            if (airSocket.User.HasGetTrial)
            {
                closeTrialPopover();
            }

            // Only an update-type refresh fetches the share code again, using the account id or an
            // empty string if there is none.
            if (e.Type == AirMsgType.RefreshUserInfo && e.Error.Compare("UpdateUserInfo"))
            {
                getShareCode(true, airSocket.User.AccountId ?? "");
            }

            // Logging out or being knocked out while in remote control closes the controller and
            // resets the control status.
            if ((e.Type == AirMsgType.Logout || e.Type == AirMsgType.Knockout) && isUseControl)
            {
                hideCtrlGuid();
                closeController(true);
                setControlStatus(false, true, true, true);
            }
        }

        void screenCaptureTimeCallback(AirEventArgs e)
        {
            if (!NSThread.IsMain)
            {
                BeginInvokeOnMainThread(() =>
                {
                    screenCaptureTimeCallback(e);
                });
                return;
            }
            // Converts e.Value to int and formats it with the same FormatDuration used for the
            // device's UseTotalSeconds further down.
            if (e.Value != null)
            {
                var time = Convert.ToInt32(e.Value);
                setlblShareTimeValue(DateTimeHelper.FormatDuration(time));
            }
        }

        void setlblShareTimeValue(string value)
        {
            // A monospaced-digit font keeps every digit the same width, so the ticking time does
            // not shift sideways.
            lblShareTime.SetAttribute(value, ThemeColor.BlackTextColor, ThemeFont.MonospacedDigitSystemFontOfSize(23));
        }

        void shareDesktopStatusCallback(AirEventArgs e)
        {
            if (!NSThread.IsMain)
            {
                BeginInvokeOnMainThread(() =>
                {
                    shareDesktopStatusCallback(e);
                });
                return;
            }

            // The share-code input is enabled for capture, fail and stop events, and disabled for
            // any other type.
            settxtInputShareCodeStatus(e.Type == AirMsgType.OnScreenCapture || e.Type == AirMsgType.ShareDesktop_Fail || e.Type == AirMsgType.ShareDesktop_Stop);

            if (e.Type == AirMsgType.ShareDesktop_Fail)
            {
                if (e.Device != null && e.Device.Equals(_device))
                {
                    if (e.Value != null)
                    {
                        // This unboxing cast needs e.Value to hold a boxed int. It is passed to
                        // SetFail as an AirConnectError.
                        var err = (int)e.Value;
                        SetFail((AirConnectError)err, AirMsgType.Unknown);
                    }
                    // Whether or not the failure concerns _device, the panel returns to its first
                    // page; only a matching device also clears _device.
                    showShareDesktopView(true, null);
                    _device = null;
                }
                else
                {
                    showShareDesktopView(true, null);
                }
            }
            else if (e.Type == AirMsgType.ShareDesktop_Stop)
            {
                // A stop clears _device only when the event concerns it, but always returns to the
                // first page.
                if (e.Device != null && e.Device.Equals(_device))
                {
                    _device = null;
                }
                showShareDesktopView(true, null);
            }
            else
            {
                // Any other event type resets the history state. It shows the status page for the
                // shared client, not e.Device, when the device's RunTimestamp differs from
                // _runTimestamp.
                setShareCodeHistoryState(0);
                if (e.Device != null && e.Device.MirrorObject.RunTimestamp != _runTimestamp)
                {
                    showShareDesktopView(false, airSocket.ShareClicent);
                }
                if (e.Type == AirMsgType.OnScreenCapture)
                {
                    // On a capture event, the time label is set straight away from the device's
                    // accumulated use time.
                    if (e.Device != null)
                    {
                        setlblShareTimeValue(DateTimeHelper.FormatDuration((long)e.Device.MirrorObject.UseWatch.UseTotalSeconds));

                    }
                }
            }
        }
    }
}
