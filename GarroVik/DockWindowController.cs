/*
 * Drives the floating dock toolbar window shown while the desktop is shared with, or streamed live
 * to, an AirDevice. The constructor subscribes to the shared AirSocket callback, and AwakeFromNib
 * builds the window and toolbar, sizes it for the device's current screen and docks it at the top.
 * Toolbar clicks are dispatched by ButtonKey to actions that talk to the device's PipeWebSocket
 * and to AirRTCDaemon for screen shares or AirRTCLiving for live casts, then rebuild the matching
 * toolbar item on the main thread. Socket events for this device and run can end sharing through
 * StopShareDesktop, closePipeWebsocket and closeWindow, each guarded by a flag so it runs once.
 * Alerts pass through a queue and are shown one sheet at a time.
 */
using SeldeVia;
using AppKit;
using AVFoundation;
using CoreGraphics;
using Foundation;
using System;
using System.Collections.Generic;
using WebSocket4Net;

namespace GarroVik
{
    /// <summary>
    /// Registers the class with the Objective-C runtime under this name so a nib can create it; the
    /// handle and coder constructors serve that path, while the AirDevice constructor loads the
    /// DockWindow nib directly.
    /// </summary>
    [Register("DockWindowController")]
    public class DockWindowController : NSWindowController, ICWindow
    {

        /// <summary>
        /// The device this dock was opened for, fixed at construction; currentDevice reads it first
        /// and falls back to the socket's shared client only when it is null.
        /// </summary>
        private AirDevice _device;
        /// <summary>
        /// Shared socket whose CallBack event the constructor subscribes to and closeWindow
        /// unsubscribes from.
        /// </summary>
        private AirSocket _airSocket;
        /// <summary>
        /// Repeating timer that pulses the sharing status icon; startAnimatedStatus invalidates any
        /// previous timer before creating a new one, and closeAnimatedStatus clears it on close.
        /// </summary>
        private NSTimer _tmrAnimatedStatus = null;
        /// <summary>
        /// Pending alerts, created lazily through queueAlert; entries are AirAlert or
        /// NSWindowController objects and are taken off one at a time by the parameterless
        /// showAlert.
        /// </summary>
        private Queue<object> _qAlert = null;
        /// <summary>
        /// The alert currently on screen; assigning through lastAlert dismisses the stored one
        /// first.
        /// </summary>
        private object _lastAlert = null;

        /// <summary>
        /// Set once by closeWindow; it stops a second close, ends the chain that shows queued
        /// alerts, and makes replies that arrive after a blocking remote send be dropped.
        /// </summary>
        private bool _isClosedWindow = false;
        /// <summary>
        /// Set by showUserDisconnected so the disconnect alert appears once and airSocket_CallBack
        /// drops all later events while it is up.
        /// </summary>
        private bool _isWillCloseWindow = false;
        /// <summary>
        /// Nesting counter for frame changes made by this code. While it is above zero
        /// windowDelegate_WindowDidMove ignores move notifications, so the code's own SetFrame
        /// calls do not re-run docking. Each increment is paired with a decrement, in a finally
        /// block or right after the wrapped call.
        /// </summary>
        private int _isSetDockerFrame = 0;
        /// <summary>
        /// Display id the dock was last placed on, -1 until set; SetCurrentScreen returns early
        /// when asked for this same id.
        /// </summary>
        private int _screenId = -1;
        /// <summary>
        /// Makes StopShareDesktop run only once and, once set, makes airSocket_CallBack ignore
        /// every event.
        /// </summary>
        private bool _isStoped = false;
        /// <summary>
        /// RunTimestamp of the device at construction; socket events whose device carries a
        /// different RunTimestamp belong to another run and are ignored.
        /// </summary>
        private long _runTimestamp = 0;

        /// <summary>
        /// Button keys: every toolbar item carries one as ButtonKey, and both the click dispatcher
        /// and the FindIndex lookups match on them, so a value changed here changes both sides at
        /// once. They must stay const for the switch in initToolItemActions.
        /// </summary>
        const string _continueKey = "continue";
        const string _pauseKey = "pause";
        const string _stopKey = "stop";
        /// <summary>
        /// Key of the status item, which cannot be clicked, and whose title, colour and pulse show
        /// the sharing state and the live countdown.
        /// </summary>
        const string _shareStatus = "shareStatus";
        const string _micStateKey = "micstate";
        const string _voiceStateKey = "voicestate";
        const string _shareAudioKey = "shareVoice";
        const string _shrinkKey = "shrink";
        const string _expandKey = "expand";
        const string _switchKey = "switch";
        const string _showLiveKey = "showLive";
        CGRect _currentWindowFrame = CGRect.Empty;

        /// <summary>
        /// Set in WindowDidLoad; screen-change notifications that arrive before it are ignored.
        /// </summary>
        bool _isWindowDidLoad = false;
        /// <summary>
        /// Becomes true after the first handled screen-change notification, so only that first
        /// change can trigger resizeWindow.
        /// </summary>
        bool _isWindowDidChangeScreen = false;
        /// <summary>
        /// Live share window, created on demand by showLiveAction and closed by closeWindow.
        /// </summary>
        private CastLiveController _castLive = null;

        /// <summary>
        /// Runtime constructor for an existing native object; no setup is done here.
        /// </summary>
        public DockWindowController(IntPtr handle) : base(handle)
        {
        }

        /// <summary>
        /// Used when the controller is decoded from a nib; setup happens later in AwakeFromNib.
        /// </summary>
        [Export("initWithCoder:")]
        public DockWindowController(NSCoder coder) : base(coder)
        {
        }

        /// <summary>
        /// Reads clamp a negative count back to zero, so an unbalanced decrement cannot leave the
        /// counter below zero where a later increment would fail to reach one. Example: at -1 a
        /// read returns 0, and the following ++ stores 1, which is enough to suppress moves.
        /// </summary>
        private int isSetDockerFrame
        {
            get
            {
                if (_isSetDockerFrame < 0)
                {
                    _isSetDockerFrame = 0;
                }
                return _isSetDockerFrame;
            }
            set
            {
                _isSetDockerFrame = value;
            }
        }
        /// <summary>
        /// Marks the window as loaded so windowDelegate_WindowDidChangeScreen starts reacting.
        /// </summary>
        public override void WindowDidLoad()
        {
            base.WindowDidLoad();

            _isWindowDidLoad = true;
        }

        /// <summary>
        /// Moves the dock to another display and records that display on the device's MirrorObject.
        /// It is public and is also called by switchDesktopAction; exceptions are logged and not
        /// rethrown.
        /// </summary>
        public void SetCurrentScreen(int screenId, string fromModule)
        {
            Log.Information("SetCurrentScreen->{0} from {1}", screenId, fromModule);
            // Same display as last placed, so there is nothing to move and the mirror object is
            // not touched.
            if (_screenId == screenId)
            {
                return;
            }
            try
            {
                // The mirror object is updated before any positioning, so a failure in setDockView
                // still leaves the device pointing at the new screen.
                _device.MirrorObject.CurrentScreen = screenId;
                // If the window already sits on the requested display, the id is recorded and
                // screenId becomes -1, so setDockView keeps the current left edge instead of
                // recentring on that screen.
                if (Window.Screen.GetDisplayID() == screenId)
                {
                    _screenId = screenId;
                    screenId = -1;
                }

                using (new NSAutoreleasePool())
                {
                    // The current dock mode is kept; only the screen changes.
                    DockViewTool dockViewTool = viewDock.ToObject<DockViewTool>();
                    setDockView(dockViewTool.DockMode, screenId, "SetCurrentScreen");
                }
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "SetCurrentScreen");
            }
        }

        /// <summary>
        /// Places the window against the top or bottom of a screen, or leaves it floating, and
        /// moves the dock view inside the window to match. With screenId -1 the window's own screen
        /// and left edge are kept; with a real id the window is centred horizontally on that
        /// screen.
        /// </summary>
        private void setDockView(DockModeEnum dockMode, int screenId = -1, string fromModule = "")
        {
            try
            {
                using (new NSAutoreleasePool())
                {
                    // Only positive ids are remembered; -1 leaves _screenId as it was.
                    if (screenId > 0)
                    {
                        _screenId = screenId;
                    }
                    // Suppresses windowDidMove for the SetFrame calls below; the finally block
                    // undoes it even when positioning throws.
                    isSetDockerFrame++;
                    // A null result, from the window having no screen or from an id with no
                    // matching display, falls back to the first entry of NSScreen.Screens.
                    var winScreen = screenId == -1 ? Window.Screen : screenId.GetScreen();
                    if (winScreen == null)
                    {
                        winScreen = NSScreen.Screens[0];
                    }
                    // VisibleFrame leaves out the menu bar and the Dock while Frame is the whole
                    // display; bottom docking uses the former and top docking the latter.
                    var winScreenFrame = winScreen.VisibleFrame;
                    var screenFrame = winScreen.Frame;

                    var windowFrame = Window.Frame;
                    var viewFrame = viewDock.Frame;
                    // Centring on the target screen. Example: screen Left 0 and Width 1440 with a
                    // window 600 wide gives left = 0 + (1440 - 600) / 2 = 420.
                    var left = screenId == -1 ? windowFrame.Left : (screenFrame.Left) + (screenFrame.Width - windowFrame.Width) / 2;
                    var dockViewTool = viewDock.ToObject<DockViewTool>();

                    // AppKit puts the origin at the bottom-left, so Bottom sets the window's Y to
                    // the visible frame's Y, just above the Dock, and pins the dock view to the
                    // bottom of the window.
                    if (dockMode == DockModeEnum.Bottom)
                    {
                        var newWindow = new CGRect(left, winScreenFrame.Y, windowFrame.Width, windowFrame.Height);
                        Window.SetFrame(newWindow, false, false);
                        viewDock.SetFrameOrigin(new CGPoint(viewFrame.Left, 0));

                    }
                    else if (dockMode == DockModeEnum.Top)
                    {
                        // Top lines the window's upper edge up with the screen's upper edge.
                        // Example: screen Y 0, Height 900 and a window 82 high give Y = 818. The
                        // dock view moves to the top of the window.
                        var newWindow = new CGRect(left, screenFrame.Y + (screenFrame.Height - windowFrame.Height), windowFrame.Width, windowFrame.Height);
                        Window.SetFrame(newWindow, false, false);
                        viewDock.SetFrameOrigin(new CGPoint(viewFrame.Left, windowFrame.Height - viewFrame.Height));

                    }
                    else
                    {
                        // Floating mode first lifts the window to at least the visible bottom, for
                        // example Y 40 with visible Y 70 becomes 70, then pulls it down to the
                        // top-aligned position if it would pass the screen height.
                        var top = windowFrame.Y < winScreenFrame.Y ? winScreenFrame.Y : windowFrame.Y;
                        if (top > screenFrame.Height - windowFrame.Height || top > screenFrame.Height)
                        {
                            top = screenFrame.Y + (screenFrame.Height - windowFrame.Height);
                        }

                        var newWindow = new CGRect(left, top, windowFrame.Width, windowFrame.Height);
                        Window.SetFrame(newWindow, false, false);
                        // In floating mode the dock view is centred in the window.
                        viewDock.ToCenter();

                    }
                    // The view is redrawn only when the mode really changes.
                    if (dockViewTool.DockMode != dockMode)
                    {
                        dockViewTool.DockMode = dockMode;
                        dockViewTool.NeedsDisplay = true;
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "setDockView");
            }
            finally
            {
                isSetDockerFrame--;
            }
        }
        /// <summary>
        /// Main constructor: loads the DockWindow nib, captures the device and its run timestamp,
        /// and subscribes to the shared socket's CallBack. The subscription lasts until
        /// closeWindow.
        /// </summary>
        public DockWindowController(AirDevice device) : base("DockWindow")
        {
            // Captured before the subscription so every event can be matched against this run.
            _runTimestamp = device.MirrorObject.RunTimestamp;
            this._device = device;
            _airSocket = AirSocket.Shares;
            _airSocket.CallBack += airSocket_CallBack;
        }

        /// <summary>
        /// Handles the source logging out: closes the pipe, tells the user, and when the alert is
        /// confirmed stops sharing and closes the window. It must run on the main thread; called
        /// from elsewhere it queues itself there and returns.
        /// </summary>
        private void showUserDisconnected(bool closeBySourceLogout = false)
        {
            if (!NSThread.IsMain)
            {
                BeginInvokeOnMainThread(() =>
                {
                    showUserDisconnected(closeBySourceLogout);
                });
                return;
            }
            // A close is already under way; a second alert would only queue behind the first.
            if (_isWillCloseWindow)
            {
                return;
            }
            // Set before any work so airSocket_CallBack drops events from this point on.
            _isWillCloseWindow = true;
            // Sends the disconnect command with the source-logout flag, so a share-cast device
            // receives stop code 0 rather than 1.
            closePipeWebsocket(true, closeBySourceLogout);
            var msg = string.Format(LocalizationExtensions.LocalString("Cast_Message_Exit_Content"), _device?.DisplayName ?? "");
            var alert = new AirAlert(Common.App_Name, LocalizationExtensions.LocalString("Common_OK"), msg)
            {
                Action = ((code, showAgain) =>
                {
                    // Only return code 1000, the first button in AppKit, finishes the share;
                    // StopShareDesktop then runs closeWindow. The stop command is not sent again
                    // because sendDisconnectCmd is false in the final argument pair.
                    if (code == 1000)
                    {
                        StopShareDesktop(closeWindow, StreamingLogStatusEnum.Finish, closeBySourceLogout, true, false, "showUserDisconnected");
                    }
                })
            };
            showAlert(alert);
            // The alert closes itself after the interval configured in AirConfig.
            alert.StartAutoClose(AirConfig.Shares.AutoCloseTimes);
        }


        /// <summary>
        /// Redraws the toolbar, resizes the window to the new dock size and redocks it, in that
        /// order: setDockView reads Window.Frame, so the resize must come first or docking would
        /// use the old size. Callers on other threads are moved to the main thread.
        /// </summary>
        private void refreshDockView(DockViewTool dockView, string fromModule, bool limitEdge = false, bool toCenter = false)
        {
            if (!NSThread.IsMain)
            {
                BeginInvokeOnMainThread(() =>
                {
                    refreshDockView(dockView, fromModule, limitEdge, toCenter);
                });
                return;
            }

            dockView.Refresh(fromModule);
            // Keeps the current place, with changeLocation false and screen -1; limitEdge and
            // toCenter go on to getFrameLeft.
            resizeWindow(false, -1, limitEdge, toCenter);
            setDockView(dockView.DockMode, -1, fromModule);
        }
        /// <summary>
        /// Starts a one-second countdown for a live cast that decrements LivingStream.RemainTime
        /// and shows it in the status item. The remainTime argument is only carried across the hop
        /// to the main thread; the count itself lives on the device.
        /// </summary>
        private void startLiveRemainTime(int remainTime)
        {
            if (!NSThread.IsMain)
            {
                BeginInvokeOnMainThread(() =>
                {
                    startLiveRemainTime(remainTime);
                });
                return;
            }
            DockViewTool dockView = viewDock.ToObject<DockViewTool>();
            // Looked up once; every tick of the timer updates this same item.
            DockToolbarItem statusItem = dockView.MainToolbars.Find(aa => aa.ButtonKey.Compare(_shareStatus));

            NSTimer.CreateRepeatingScheduledTimer(1, (obj) =>
            {
                // With no device the tick does nothing, but the timer stays scheduled.
                if (currentDevice == null || obj == null)
                {
                    return;
                }
                // Example: RemainTime 600 reaches 0 after 600 ticks, about ten minutes; on that
                // tick the timer invalidates itself and the title is not updated.
                currentDevice.LivingStream.RemainTime--;
                if (currentDevice.LivingStream.RemainTime <= 0)
                {
                    obj.Invalidate();
                    return;
                }

                // While paused the status item is not animated, so the title keeps the pause text
                // even though the count keeps running.
                if (statusItem != null && statusItem.IsAnimated)
                {
                    var title = string.Format("{0} {1}", LocalizationExtensions.LocalString("Cast_PClive_Statu_Countdown"), DateTimeHelper.FormatDuration(currentDevice.LivingStream.RemainTime, false));
                    dockView.Refresh(_shareStatus, title, ThemeColor.FromRgba(249, 181, 4, 1));
                }
            });
        }

        /// <summary>
        /// Handles every shared socket event in two passes. The first switch reacts to connection
        /// and logout events whatever their device; the second runs only for events about this
        /// device and this run, and can stop the share, mark it running or apply microphone and
        /// speaker changes. Exceptions are logged and never reach the socket.
        /// </summary>
        private void airSocket_CallBack(object sender, AirEventArgs e)
        {
            try
            {
                // After a stop, a close or the disconnect alert, all events are ignored.
                if (_isStoped || _isClosedWindow || _isWillCloseWindow)
                {
                    return;
                }
                var callFrame = "DockWindowController.airSocket_CallBack->" + e.Type;
                Log.Debug("airSocket_CallBack->{0},{1}", currentDevice?.Info, callFrame);
                switch (e.Type)
                {
                    case AirMsgType.NetworkConnected:
                        {
                            // When the network returns during a share cast whose pipe is down, the
                            // pipe is recreated after 2 seconds and its heartbeat restarted only
                            // if that succeeds.
                            if (AirSocket.Shares.ShareClicent != null && AirSocket.Shares.ShareClicent.IsShareCast)
                            {
                                if (AirSocket.Shares.ShareClicent?.PipeWebSocket.IsAlive == false)
                                {
                                    NSTimer.CreateScheduledTimer(2d, (obj) =>
                                    {
                                        if (AirSocket.Shares.ShareClicent.PipeWebSocket.CreateDevicePipe(callFrame, AirDeviceStatus.Remote))
                                        {
                                            AirSocket.Shares.ShareClicent.PipeWebSocket.StartRSHeartbeat();
                                        }
                                    });
                                }
                            }
                        }
                        break;
                    case AirMsgType.NetworkDisconnected:
                        {
                        }
                        break;
                    case AirMsgType.SourceLogout:
                        {
                            // A logout ends the session here only for a WAN device with a free
                            // user; other logouts fall through.
                            if (_device != null && _device.IsWAN() && _airSocket.User.IsFree)
                            {
                                showUserDisconnected(true);
                            }
                        }
                        break;
                    default:
                        {
                        }
                        break;
                }
                // Events with no device cannot concern this dock.
                if (currentDevice == null || e.Device == null)
                {
                    return;
                }
                // Equals with false compares the devices; the timestamp check drops stale events
                // from an earlier run of the same device.
                if (!currentDevice.Equals(e.Device, false) || e.Device.MirrorObject.RunTimestamp != _runTimestamp)
                {
                    return;
                }
                using (new NSAutoreleasePool())
                {
                    switch (e.Type)
                    {
                        case AirMsgType.LiveRemainTime:
                            {
                                // Starts the countdown timer and shows a plain OK alert.
                                startLiveRemainTime(currentDevice.LivingStream.RemainTime);
                                showOkAlert(LocalizationExtensions.LocalString("Cast_PClive_Tips_10m"));
                            }
                            break;
                        case AirMsgType.RtcIceConnectFail:
                        case AirMsgType.RtcDisconnectedByNetwork:
                        case AirMsgType.RtcIceDisconnected:
                        case AirMsgType.RtcUserDisconnected:
                        case AirMsgType.RSHeartbeartDelay:
                        case AirMsgType.LiveTimeRunOut:
                        case AirMsgType.LiveStopCommunication:
                            {
                                // Each of these ends the share as an interruption without sending
                                // the disconnect command. The lambda runs inside StopShareDesktop
                                // after the pipe is closed and picks the message; each branch
                                // either calls closeWindow or shows an auto-closing alert whose OK
                                // calls it.
                                StopShareDesktop(() =>
                                {
                                    switch (e.Type)
                                    {
                                        case AirMsgType.RtcIceConnectFail:
                                        case AirMsgType.RtcDisconnectedByNetwork:
                                        case AirMsgType.RSHeartbeartDelay:
                                            // Reachability decides between the receiver-lost text
                                            // and the generic connection failure; both use the
                                            // no-network icon and the cast-failure title.
                                            if (SCNetworkReachability.Shares.NetworkIsConnected)
                                                showOkAlert(LocalizationExtensions.LocalString("cast_receiver_lost_connect"), false, closeWindow, "", true, "pic_popups_nonetwork.png", LocalizationExtensions.LocalString("Cast_PCcast_fail_title"));
                                            else
                                                showOkAlert(LocalizationExtensions.LocalString("common_connection_failed_content"), false, closeWindow, "", true, "pic_popups_nonetwork.png", LocalizationExtensions.LocalString("Cast_PCcast_fail_title"));
                                            break;
                                        case AirMsgType.RtcIceDisconnected:
                                            showOkAlert(LocalizationExtensions.LocalString("Cast_Disconnected_Tip"), false, closeWindow, "", true);
                                            break;
                                        case AirMsgType.RtcUserDisconnected:
                                            // A missing value or 1 shows that the other side ended
                                            // the cast; any other number closes the window without
                                            // an alert.
                                            if (e.Value == null || Convert.ToInt32(e.Value) == 1)
                                                showOkAlert(LocalizationExtensions.LocalString("common_other_close_cast"), false, closeWindow, "", true);
                                            else
                                                closeWindow();
                                            break;
                                        case AirMsgType.LiveTimeRunOut:
                                        case AirMsgType.LiveStopCommunication:
                                            showOkAlert(LocalizationExtensions.LocalString("Cast_PClive_Tips_TimeOut"), false, closeWindow, "", true);
                                            break;
                                    }
                                }, StreamingLogStatusEnum.Interrupt, false, false, false, callFrame);
                            }
                            break;
                        case AirMsgType.RtcIceConnected:
                            {
                                // This is the only place here that sets Running, which IsRunning
                                // reports.
                                currentDevice.MirrorObject.Status = StatusEnum.Running;
                            }
                            break;
                        case AirMsgType.SetMicrophone:

                            // Only messages tagged fromServer are applied; the boxed value must be
                            // an int, where 1 means on and 0 off.
                            if (e.Value != null && e.Msg.ToString().Compare("fromServer"))
                            {
                                int status = (int)e.Value;
                                setMicrophone(status);
                            }
                            break;
                        case AirMsgType.SetSpeaker:
                            if (e.Value != null && e.Msg.ToString().Compare("fromServer"))
                            {
                                int status = (int)e.Value;
                                setSpeaker(status);
                            }
                            break;
                        default:
                            break;
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "DockWindowController.airSocket_CallBack");
            }
        }

        /// <summary>
        /// Applies a microphone state pushed by the server: routes it to the live or daemon RTC
        /// engine, then redraws the button. Nothing happens unless the device reports a usable
        /// microphone and access is Allowed. A status other than 0 or 1 leaves the engine alone but
        /// shows the button as closed.
        /// </summary>
        private void setMicrophone(int status)
        {
            if (!NSThread.IsMain)
            {
                BeginInvokeOnMainThread(() =>
                {
                    setMicrophone(status);
                });
                return;
            }
            try
            {
                if (checkMicrophoneIsOk())
                {
                    if (status == 1)
                    {
                        if (_device.IsLiveCast)
                        {
                            AirRTCLiving.Shares.SetMicrophone(true);
                        }
                        else
                        {
                            AirRTCDaemon.Shares.SetMicrophone(true);
                        }
                    }
                    else if (status == 0)
                    {
                        if (_device.IsLiveCast)
                        {
                            AirRTCLiving.Shares.SetMicrophone(false);
                        }
                        else
                        {
                            AirRTCDaemon.Shares.SetMicrophone(false);
                        }
                    }
                    setbtnMicrophone(status == 1);
                }
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "setMicrophone");
            }
        }
        /// <summary>
        /// Speaker counterpart of the server-driven microphone update, without the permission
        /// check. It reaches the main thread with the blocking InvokeOnMainThread, so the calling
        /// thread waits until the toolbar is updated.
        /// </summary>
        private void setSpeaker(int status)
        {
            if (!NSThread.IsMain)
            {
                InvokeOnMainThread(() =>
                {
                    setSpeaker(status);
                });
                return;
            }
            try
            {
                if (status == 1)
                {
                    if (_device.IsLiveCast)
                    {
                        AirRTCLiving.Shares.SetSpeaker(true);
                    }
                    else
                    {
                        AirRTCDaemon.Shares.SetSpeaker(true);
                    }
                }
                else if (status == 0)
                {
                    if (_device.IsLiveCast)
                    {
                        AirRTCLiving.Shares.SetSpeaker(false);
                    }
                    else
                    {
                        AirRTCDaemon.Shares.SetSpeaker(false);
                    }
                }
                using (new NSAutoreleasePool())
                {
                    var dockView = viewDock.ToObject<DockViewTool>();
                    // The voice item is overwritten in place with a fresh open or closed template,
                    // so its position in MainToolbars stays the same.
                    var index = dockView.MainToolbars.FindIndex(aa => aa.ButtonKey.Compare(_voiceStateKey));

                    if (index != -1)
                    {
                        var resultItem = status == 1 ? openVoiceToolbarItem : closeVoiceToolbarItem;
                        dockView.MainToolbars[index].Copy(resultItem);
                        // If the last click was on this button, CurrentClickItem is moved to the
                        // new template so it refers to an item with the current state.
                        if (dockView.CurrentClickItem != null && dockView.CurrentClickItem.ButtonKey.Compare(_voiceStateKey))
                        {
                            dockView.CurrentClickItem = resultItem;
                        }
                    }

                    dockView.Refresh("setSpeaker");
                }
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "setSpeaker");
            }
        }


        /// <summary>
        /// True when access is Allowed and, unless checkMicrophone is false, the device also
        /// reports a usable microphone. Every other access state, Authorizing included, counts as
        /// not OK.
        /// </summary>
        private bool checkMicrophoneIsOk(bool checkMicrophone = true)
        {
            if (checkMicrophone)
            {
                return currentDevice.MirrorObject.MicrophoneStatusIsOk && AirConfig.Shares.MicrophoneAccessGranted == TCC_AccessGrantedEnum.Allowed;
            }
            return AirConfig.Shares.MicrophoneAccessGranted == TCC_AccessGrantedEnum.Allowed;
        }
        /// <summary>
        /// Ends the share once; later calls return at once. Order: close the pipe, optionally
        /// sending the stop command, run the caller's action, then stop the live stream and the RTC
        /// engine. stopByNetwork skips stopping the engine, and closeBySourceLogout only changes
        /// the stop code sent through the pipe.
        /// </summary>
        public void StopShareDesktop(Action action, StreamingLogStatusEnum status, bool closeBySourceLogout, bool sendDisconnectCmd, bool stopByNetwork, string fromModule)
        {
            if (_isStoped)
            {
                return;
            }
            _isStoped = true;
            Log.Information("StopShareDesktop->status={0},closeBySourceLogout={1},sendDisconnectCmd={2},fromModule={3}", status, closeBySourceLogout, sendDisconnectCmd, fromModule);
            closePipeWebsocket(sendDisconnectCmd, closeBySourceLogout);
            // Callers here pass closeWindow or a lambda that shows the closing alert; it runs
            // while the RTC engine is still started.
            if (action != null)
            {
                action.Invoke();
            }
            // Live casts stop the stream object and then AirRTCLiving; screen shares stop
            // AirRTCDaemon. A null TargetID is sent as an empty string.
            if (currentDevice.IsLiveCast)
            {
                currentDevice.LivingStream.StopLive();

                if (AirRTCLiving.Shares.IsStarted && !stopByNetwork)
                {
                    AirRTCLiving.Shares.Stop(currentDevice.TargetID ?? "");
                }
            }
            else
            {
                if (AirRTCDaemon.Shares.IsStarted && !stopByNetwork)
                {
                    AirRTCDaemon.Shares.Stop(currentDevice.TargetID ?? "", false);
                }
            }
        }

        /// <summary>
        /// The constructor's device, or the socket's shared client when it is null; most methods
        /// use this, while the public CurrentDevice returns only _device.
        /// </summary>
        private AirDevice currentDevice
        {
            get
            {
                return _device ?? AirSocket.Shares.ShareClicent;
            }
        }
        /// <summary>
        /// Closes the dock once, on the main thread: stops the status pulse, closes any
        /// switch-desktop window, detaches from the socket and window delegate, closes the live
        /// window, then closes the dock. A failure is logged and _isClosedWindow stays set, so the
        /// close is not retried.
        /// </summary>
        private void closeWindow()
        {
            if (!NSThread.IsMain)
            {
                BeginInvokeOnMainThread(closeWindow);
                return;
            }
            if (_isClosedWindow)
            {
                return;
            }
            _isClosedWindow = true;
            try
            {
                closeAnimatedStatus();
                // Only windows identified as switchdesktop and owned by a SwitchDesktopController
                // are closed.
                foreach (var window in AppDelegate.Shares.Windows)
                {
                    if (window.Identifier.Compare("switchdesktop") && window.WindowController is SwitchDesktopController)
                    {
                        window.ToObject<tbNSWindow>().CloseWindow();
                    }
                }
                if (_airSocket != null)
                {
                    _airSocket.CallBack -= airSocket_CallBack;
                }

                if (_castLive != null)
                {
                    _castLive?.Close();
                }

                // The handlers are removed before closing so late move or screen notifications no
                // longer reach this controller.
                if (Window.Delegate is TBWindowDelegate windowDelegate)
                {
                    windowDelegate.WindowDidMove -= windowDelegate_WindowDidMove;
                    windowDelegate.WindowDidChangeScreen -= windowDelegate_WindowDidChangeScreen;
                }
                Window.CloseWindow();
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "closeWindow");
            }
        }

        /// <summary>
        /// Detaches the current device from sharing: stops screenshot capture, raises
        /// ShareDesktop_Stop on the socket, optionally sends the stop command, closes the pipe,
        /// marks the device Free and removes it from the cast list. The shared client is also
        /// marked Free, even when currentDevice is null.
        /// </summary>
        private void closePipeWebsocket(bool sendDisconnectCmd, bool stopBySourceLogout)
        {
            var airSocket = AirSocket.Shares;
            if (currentDevice != null)
            {
                currentDevice.MirrorObject.StopScreenshotCapture();
                // Both callers set a stop or closing flag first, so if this event reaches
                // airSocket_CallBack here it is ignored.
                airSocket.OnCallBack(AirMsgType.ShareDesktop_Stop, currentDevice, "closePipeWebsocket");
                if (currentDevice.PipeWebSocket.IsOpened)
                {
                    if (sendDisconnectCmd)
                    {
                        // Share casts send the stop with the RS key and code 0 after a source
                        // logout, 1 otherwise; live casts send the living stop command; any other
                        // device kind just closes the pipe.
                        if (currentDevice.IsShareCast)
                        {
                            currentDevice.PipeWebSocket.SendStopRemoteSupportCmd(currentDevice.RS_Key, stopBySourceLogout ? 0 : 1);
                        }
                        else if (currentDevice.IsLiveCast)
                        {
                            currentDevice.PipeWebSocket.SendStopLivingCmd();
                        }
                    }
                    currentDevice.PipeWebSocket.Close("DockWindowController.closePipeWebsocket", true, false);
                }
                currentDevice.MirrorObject.Status = StatusEnum.Free;
                airSocket.RemoveCastDevice(currentDevice, true);
            }
            if (airSocket.ShareClicent != null)
            {
                airSocket.ShareClicent.MirrorObject.Status = StatusEnum.Free;
            }
        }
        /// <summary>
        /// True only while the current device's mirror status is Running, which RtcIceConnected
        /// sets and closePipeWebsocket resets to Free; with no device it is false.
        /// </summary>
        public bool IsRunning
        {
            get
            {
                var device = currentDevice;
                return device?.MirrorObject.Status == StatusEnum.Running;
            }

        }
        /// <summary>
        /// Toolbar item templates: each getter builds a new DockToolbarItem on every read, so
        /// callers either add the result to MainToolbars or Copy it into an existing entry, and two
        /// reads never give the same instance. AllowHidden false keeps this one visible while the
        /// dock is collapsed.
        /// </summary>
        private DockToolbarItem shrinkToolbarItem
        {
            get
            {
                var item = new DockToolbarItem()
                {
                    DrawTitle = false,
                    MouseExitImage = NSImage_Extension.LocalImage("btn_ic_nav_expand_nor.tiff"),
                    MouseHoverImage = NSImage_Extension.LocalImage("btn_ic_nav_expand_hover.tiff"),
                    DisableImage = NSImage_Extension.LocalImage("btn_ic_nav_expand_disable.tiff"),
                    ButtonKey = _shrinkKey,
                    State = 1,
                    Margin = new SplitHelper(8, 0, 8, 0),
                    AllowHidden = false,
                    ContainsMargin = true,
                };
                return item;
            }
        }
        /// <summary>
        /// Takes the shrink button's place while collapsed; AllowHidden false keeps it visible so
        /// the dock can be expanded again.
        /// </summary>
        private DockToolbarItem expandToolbarItem
        {
            get
            {
                var item = new DockToolbarItem()
                {
                    DrawTitle = false,
                    MouseExitImage = NSImage_Extension.LocalImage("btn_ic_nav_putaway_nor.tiff"),
                    MouseHoverImage = NSImage_Extension.LocalImage("btn_ic_nav_putaway_hover.tiff"),
                    DisableImage = NSImage_Extension.LocalImage("btn_ic_nav_putaway_disable.tiff"),
                    ButtonKey = _expandKey,
                    State = 1,
                    Margin = new SplitHelper(8, 0, 8, 0),
                    AllowHidden = false,
                    ContainsMargin = true,
                };
                return item;
            }
        }
        /// <summary>
        /// Carries the continue key with State 1; refreshShareStatusToolbarItem swaps it in after a
        /// pause.
        /// </summary>
        private DockToolbarItem startToolbarItem
        {
            get
            {
                var item = new DockToolbarItem()
                {
                    Title = new NSString(LocalizationExtensions.LocalString("Cast_PCcast_Continue_Btn")),
                    DisableImage = NSImage_Extension.LocalImage("cast_ptop_continue_disable.tiff"),
                    MouseHoverImage = NSImage_Extension.LocalImage("cast_ptop_continue_hover.tiff"),
                    MouseExitImage = NSImage_Extension.LocalImage("cast_ptop_continue.tiff"),
                    ImagePosition = NSCellImagePosition.ImageAbove,
                    TextColor = ThemeColor.WhiteColor,
                    ButtonKey = _continueKey,
                    DrawTitle = false,
                    State = 1,
                    Margin = new SplitHelper(24, 0, 0, 0)
                };
                return item;
            }
        }

        /// <summary>
        /// Placed in the initial toolbar because sharing starts running; pressing it makes
        /// refreshShareStatusToolbarItem swap in startToolbarItem.
        /// </summary>
        private DockToolbarItem pauseToolbarItem
        {
            get
            {
                var item = new DockToolbarItem()
                {
                    Title = new NSString(LocalizationExtensions.LocalString("Cast_PCcast_Pause_Btn")),
                    DisableImage = NSImage_Extension.LocalImage("cast_ptop_pause_disable.tiff"),
                    MouseHoverImage = NSImage_Extension.LocalImage("cast_ptop_pause_hover.tiff"),
                    MouseExitImage = NSImage_Extension.LocalImage("cast_ptop_pause.tiff"),
                    ImagePosition = NSCellImagePosition.ImageAbove,
                    TextColor = ThemeColor.WhiteColor,
                    ButtonKey = _pauseKey,
                    State = 0,
                    DrawTitle = false,
                    Margin = new SplitHelper(24, 0, 0, 0)
                };
                return item;
            }
        }


        /// <summary>
        /// Added only when more than one screen exists when the toolbar is built.
        /// </summary>
        private DockToolbarItem switchToolbarItem
        {
            get
            {
                var item = new DockToolbarItem()
                {
                    Title = new NSString(LocalizationExtensions.LocalString("Cast_PCcast_Switch_Btn")),
                    DisableImage = NSImage_Extension.LocalImage("cast_ptop_switchscreen_disable.tiff"),
                    MouseHoverImage = NSImage_Extension.LocalImage("cast_ptop_switchscreen_hover.tiff"),
                    MouseExitImage = NSImage_Extension.LocalImage("cast_ptop_switchscreen.tiff"),
                    ImagePosition = NSCellImagePosition.ImageAbove,
                    TextColor = ThemeColor.WhiteColor,
                    ButtonKey = _switchKey,
                    DrawTitle = false,
                    Margin = new SplitHelper(20, 0, 0, 0)
                };
                return item;
            }
        }
        /// <summary>
        /// Has a SelectedImage because shareAudioAction toggles IsSelected rather than swapping in
        /// another item.
        /// </summary>
        private DockToolbarItem shareAudioToolbarItem
        {
            get
            {
                var item = new DockToolbarItem()
                {
                    Title = new NSString(LocalizationExtensions.LocalString("Cast_PCcast_ShareAudio_Btn")),
                    DisableImage = NSImage_Extension.LocalImage("cast_ptop_audio_disable.tiff"),
                    MouseHoverImage = NSImage_Extension.LocalImage("cast_ptop_audio_hover.tiff"),
                    MouseExitImage = NSImage_Extension.LocalImage("cast_ptop_audio.tiff"),
                    SelectedImage = NSImage_Extension.LocalImage("cast_ptop_audio_hover.png"),
                    ImagePosition = NSCellImagePosition.ImageAbove,
                    TextColor = ThemeColor.WhiteColor,
                    ButtonKey = _shareAudioKey
                };
                return item;
            }
        }

        /// <summary>
        /// The microphone button always starts in this closed state; setbtnMicrophone later copies
        /// the open or closed template over it.
        /// </summary>
        private DockToolbarItem closeMicToolbarItem
        {
            get
            {
                var item = new DockToolbarItem()
                {
                    Title = new NSString(LocalizationExtensions.LocalString("Cast_PCcast_Microphone_Btn")),
                    DisableImage = NSImage_Extension.LocalImage("cast_ptop_microphone_close_disable.tiff"),
                    MouseHoverImage = NSImage_Extension.LocalImage("cast_ptop_microphone_colse_hover.tiff"),
                    MouseExitImage = NSImage_Extension.LocalImage("cast_ptop_microphone_close.tiff"),
                    ImagePosition = NSCellImagePosition.ImageAbove,
                    TextColor = ThemeColor.WhiteColor,
                    ButtonKey = _micStateKey,
                    State = 0,
                    DrawTitle = false,
                    Margin = new SplitHelper(20, 0, 0, 0)
                };
                return item;
            }
        }
        /// <summary>
        /// State 1 marks the open look; microphoneStateAction reads State to choose between opening
        /// and closing.
        /// </summary>
        private DockToolbarItem openMicToolbarItem
        {
            get
            {
                var item = new DockToolbarItem()
                {
                    Title = new NSString(LocalizationExtensions.LocalString("Cast_PCcast_Microphone_Btn")),
                    DisableImage = NSImage_Extension.LocalImage("cast_ptop_microphone_open_disable.tiff"),
                    MouseHoverImage = NSImage_Extension.LocalImage("cast_ptop_microphone_open_hover.tiff"),
                    MouseExitImage = NSImage_Extension.LocalImage("cast_ptop_microphone_open.tiff"),
                    ImagePosition = NSCellImagePosition.ImageAbove,
                    TextColor = ThemeColor.WhiteColor,
                    ButtonKey = _micStateKey,
                    State = 1,
                    DrawTitle = false,
                    Margin = new SplitHelper(20, 0, 0, 0)
                };
                return item;
            }
        }
        /// <summary>
        /// Voice buttons are added only for share casts; State 0 is off, and voiceStateAction reads
        /// State to decide whether to open or close.
        /// </summary>
        private DockToolbarItem closeVoiceToolbarItem
        {
            get
            {
                var item = new DockToolbarItem()
                {
                    Title = new NSString(LocalizationExtensions.LocalString("Cast_PCcast_Sound_Btn")),
                    DisableImage = NSImage_Extension.LocalImage("cast_ptop_sound_close_disable.tiff"),
                    MouseHoverImage = NSImage_Extension.LocalImage("cast_ptop_sound_close_hover.tiff"),
                    MouseExitImage = NSImage_Extension.LocalImage("cast_ptop_sound_close.tiff"),
                    ImagePosition = NSCellImagePosition.ImageAbove,
                    TextColor = ThemeColor.WhiteColor,
                    ButtonKey = _voiceStateKey,
                    State = 0,
                    DrawTitle = false,
                    Margin = new SplitHelper(20, 0, 24, 0)
                };
                return item;
            }
        }
        /// <summary>
        /// Added only for live casts; a click opens CastLiveController.
        /// </summary>
        private DockToolbarItem showLiveToolbarItem
        {
            get
            {
                var item = new DockToolbarItem()
                {
                    Title = new NSString(LocalizationExtensions.LocalString("common_share")),
                    DisableImage = NSImage_Extension.LocalImage("cast_live_share_disable.tiff"),
                    MouseHoverImage = NSImage_Extension.LocalImage("cast_live_share_hover.tiff"),
                    MouseExitImage = NSImage_Extension.LocalImage("cast_live_share.tiff"),
                    ImagePosition = NSCellImagePosition.ImageAbove,
                    TextColor = ThemeColor.WhiteColor,
                    ButtonKey = _showLiveKey,
                    State = 0,
                    DrawTitle = false,
                    Margin = new SplitHelper(20, 0, 24, 0)
                };
                return item;
            }
        }
        /// <summary>
        /// State 1 open template that setSpeaker and setbtnVoice copy over the voice button.
        /// </summary>
        private DockToolbarItem openVoiceToolbarItem
        {
            get
            {
                var item = new DockToolbarItem()
                {
                    Title = new NSString(LocalizationExtensions.LocalString("Cast_PCcast_Sound_Btn")),
                    DisableImage = NSImage_Extension.LocalImage("cast_ptop_sound_open_disable.tiff"),
                    MouseHoverImage = NSImage_Extension.LocalImage("cast_ptop_sound_open_hover.tiff"),
                    MouseExitImage = NSImage_Extension.LocalImage("cast_ptop_sound_open.tiff"),
                    ImagePosition = NSCellImagePosition.ImageAbove,
                    TextColor = ThemeColor.WhiteColor,
                    ButtonKey = _voiceStateKey,
                    State = 1,
                    DrawTitle = false,
                    Margin = new SplitHelper(20, 0, 24, 0)
                };
                return item;
            }
        }
        /// <summary>
        /// Reads currentDevice, so a device must be available before initDockerView runs; the title
        /// differs for live and share casts. The item cannot be clicked or hidden.
        /// </summary>
        private DockToolbarItem sharingStatusToolbarItem
        {
            get
            {
                var item = new DockToolbarItem()
                {
                    BackgroundColor = ThemeColor.FromRgba(0, 212, 139, 1),
                    ButtonKey = _shareStatus,
                    Title = new NSString(currentDevice.IsLiveCast ? LocalizationExtensions.LocalString("Cast_PClive_Statu_Casting") : LocalizationExtensions.LocalString("Cast_PCcast_Statu_Casting")),
                    DisableImage = NSImage_Extension.LocalImage("cast_ptop_screen_sharing.tiff"),
                    MouseHoverImage = NSImage_Extension.LocalImage("cast_ptop_screen_sharing.tiff"),
                    MouseExitImage = NSImage_Extension.LocalImage("cast_ptop_screen_sharing.tiff"),
                    ImagePosition = NSCellImagePosition.ImageLeft,
                    TextColor = ThemeColor.BlackTextColor,
                    CanMouseDown = false,
                    AllowHidden = false,
                    Margin = new SplitHelper(24, 8, 24, 8),
                    State = 0
                };
                return item;
            }
        }
        /// <summary>
        /// Divider with vertical margins; the full divider below has none and is not hidden when
        /// the dock collapses.
        /// </summary>
        private DockToolbarItem dividerToolbarItem
        {
            get
            {
                var item = new DockToolbarItem()
                {
                    BackgroundColor = ThemeColor.FromRgba(63, 70, 67, 1),
                    IsDivider = true,
                    CanMouseDown = false,
                    Margin = new SplitHelper(0, 8, 0, 8),
                    DrawTitle = false
                };
                return item;
            }
        }
        private DockToolbarItem fullDividerToolbarItem
        {
            get
            {
                var item = new DockToolbarItem()
                {
                    BackgroundColor = ThemeColor.FromRgba(63, 70, 67, 1),
                    IsDivider = true,
                    CanMouseDown = false,
                    Margin = new SplitHelper(0, 0, 0, 0),
                    DrawTitle = false,
                    AllowHidden = false
                };
                return item;
            }
        }
        /// <summary>
        /// Reads _device directly, unlike the status item, so it needs the device passed to the
        /// constructor.
        /// </summary>
        private DockToolbarItem stopToolbarItem
        {
            get
            {
                var item = new DockToolbarItem()
                {
                    ButtonKey = _stopKey,
                    Title = new NSString(_device.IsLiveCast ? LocalizationExtensions.LocalString("@停止直播") : LocalizationExtensions.LocalString("Cast_PCcast_Stop_Btn")),
                    DisableImage = NSImage_Extension.LocalImage("cast_stop_sharing_dis.tiff"),
                    MouseHoverImage = NSImage_Extension.LocalImage("cast_stop_sharing_hover.tiff"),
                    MouseExitImage = NSImage_Extension.LocalImage("cast_stop_sharing_nor.tiff"),
                    ImagePosition = NSCellImagePosition.ImageLeft,
                    TextColor = ThemeColor.WhiteColor,
                    Margin = new SplitHelper(24, 0, 24, 0),
                    DrawTitle = false
                };
                return item;
            }
        }
        /// <summary>
        /// Builds the toolbar in display order, wires the clicks, then sizes the window for the
        /// dock on the device's current screen, docks it at the top and starts the status pulse.
        /// Resizing must come before docking because setDockView uses the new window size.
        /// </summary>
        private void initDockerView()
        {
            var dockView = viewDock.ToObject<DockViewTool>();
            dockView.MainToolbars.Add(sharingStatusToolbarItem);
            dockView.MainToolbars.Add(dividerToolbarItem);
            dockView.MainToolbars.Add(pauseToolbarItem);
            // Screens are counted once here; a display added later does not add the switch button.
            if (NSScreen.Screens.Length > 1)
            {
                dockView.MainToolbars.Add(switchToolbarItem);
            }
            dockView.MainToolbars.Add(closeMicToolbarItem);
            if (currentDevice.IsShareCast)
            {
                dockView.MainToolbars.Add(closeVoiceToolbarItem);
            }
            if (currentDevice.IsLiveCast)
            {
                dockView.MainToolbars.Add(showLiveToolbarItem);
            }
            dockView.MainToolbars.Add(dividerToolbarItem);
            dockView.MainToolbars.Add(stopToolbarItem);
            dockView.MainToolbars.Add(fullDividerToolbarItem);
            dockView.MainToolbars.Add(shrinkToolbarItem);


            initToolItemActions(dockView);
            dockView.Refresh("initDockerView");
            dockView.Shadow = new NSShadow()
            {
                ShadowColor = ThemeColor.ScreenBackgroundColor.ToAlpha(0.8f),
                ShadowBlurRadius = 6,
                ShadowOffset = new CGSize(4, -4)
            };


            resizeWindow(true, _device.MirrorObject.CurrentScreen);
            setDockView(DockModeEnum.Top, _device.MirrorObject.CurrentScreen, "initDockerView");
            startAnimatedStatus(dockView, dockView.MainToolbars.Find(aa => aa.ButtonKey.Compare(_shareStatus)));
        }

        /// <summary>
        /// Dispatches each click by ButtonKey to its handler; keys without a case, such as the
        /// status item's, do nothing.
        /// </summary>
        private void initToolItemActions(DockViewTool dockView)
        {
            dockView.ButtonClick += (sender, e) =>
            {
                var clickItem = sender.ToObject<DockToolbarItem>();
                var buttonKey = clickItem.ButtonKey;

                switch (clickItem.ButtonKey)
                {
                    case _continueKey:
                    case _pauseKey:
                        castStateAction(clickItem);
                        break;
                    case _shareAudioKey:
                        shareAudioAction(clickItem);
                        break;
                    case _voiceStateKey:
                        voiceStateAction(clickItem);
                        break;
                    case _micStateKey:
                        microphoneStateAction(clickItem);
                        break;
                    case _switchKey:
                        switchDesktopAction(clickItem);
                        break;
                    case _stopKey:
                        stopAction(clickItem);
                        break;
                    case _shrinkKey:
                        shrinkAction(clickItem);
                        break;
                    case _expandKey:
                        expandAction(clickItem);
                        break;
                    case _showLiveKey:
                        showLiveAction(clickItem);
                        break;
                }
            };
        }

        /// <summary>
        /// Reuses the live window unless none exists or it reports that it is closing; only a newly
        /// created window is centred.
        /// </summary>
        private void showLiveAction(DockToolbarItem clickItem)
        {
            bool isCenter = false;
            if (_castLive == null || _castLive.WhenCloseWindow)
            {
                _castLive = new CastLiveController(_device);
                isCenter = true;
            }

            _castLive.ShowWindow(null);
            if (isCenter)
            {
                _castLive.ToCenter();
            }
        }

        /// <summary>
        /// Collapses the dock: the shrink entry becomes expand, every hideable item is hidden, and
        /// the window is resized with edge limits and centring so it narrows around its middle and
        /// stays on screen.
        /// </summary>
        private void shrinkAction(DockToolbarItem clickItem)
        {
            using (new NSAutoreleasePool())
            {
                var dockView = viewDock.ToObject<DockViewTool>();
                var index = dockView.MainToolbars.FindIndex(aa => aa.ButtonKey.Compare(clickItem.ButtonKey));

                if (index != -1)
                {
                    dockView.MainToolbars[index].Copy(expandToolbarItem);
                    dockView.CurrentClickItem = expandToolbarItem;
                    foreach (var item in dockView.MainToolbars)
                    {
                        if (item.AllowHidden)
                        {
                            item.Hidden = true;
                        }
                    }
                    refreshDockView(dockView, "shrinkAction", true, true);
                }
            }
        }

        /// <summary>
        /// Reverses shrinkAction: expand becomes shrink, hidden items come back, and the wider
        /// window is kept centred and within the screen by the same edge limits.
        /// </summary>
        private void expandAction(DockToolbarItem clickItem)
        {
            using (new NSAutoreleasePool())
            {
                var dockView = viewDock.ToObject<DockViewTool>();
                var index = dockView.MainToolbars.FindIndex(aa => aa.ButtonKey.Compare(clickItem.ButtonKey));

                if (index != -1)
                {
                    dockView.MainToolbars[index].Copy(shrinkToolbarItem);
                    dockView.CurrentClickItem = shrinkToolbarItem;
                    foreach (var item in dockView.MainToolbars)
                    {
                        if (item.AllowHidden)
                        {
                            item.Hidden = false;
                        }
                    }
                    refreshDockView(dockView, "expandAction", true, true);
                }
            }
        }

        /// <summary>
        /// Only flips the selected look and redraws; no audio setting is sent anywhere.
        /// </summary>
        private void shareAudioAction(DockToolbarItem clickItem)
        {
            using (new NSAutoreleasePool())
            {
                var dockView = viewDock.ToObject<DockViewTool>();
                var item = dockView.MainToolbars.Find(aa => aa.ButtonKey.Compare(_shareAudioKey));
                if (item != null)
                {
                    item.IsSelected = !item.IsSelected;
                    dockView.NeedsDisplay = true;
                }
            }
        }

        /// <summary>
        /// Pauses or resumes the cast. Share casts send the broadcast and update RTC and the
        /// toolbar on the main thread; live casts disable the button and send on a worker thread,
        /// changing state only when the send succeeds. The index found here is later used to
        /// replace the button in place.
        /// </summary>
        private void castStateAction(DockToolbarItem clickItem)
        {
            using (new NSAutoreleasePool())
            {
                var dockView = viewDock.ToObject<DockViewTool>();
                var buttonKey = clickItem.ButtonKey;

                var index = dockView.MainToolbars.FindIndex(aa => aa.ButtonKey.Compare(buttonKey));
                if (index != -1)
                {
                    var isShareDevice = currentDevice?.IsShareCast ?? false;
                    var operate = buttonKey.Compare(_continueKey) ? BroadcastEnum.Continue : BroadcastEnum.Pause;
                    TD.Shares.Collect(null, AirModelKey.ShareDesktop, buttonKey.Compare(_continueKey) ? AirModelKey.ClickDesktopContinue : AirModelKey.ClickDesktopPause);
                    if (isShareDevice)
                    {
                        currentDevice?.PipeWebSocket.SendRemoteSupportBroadcast(operate, "", "castStateAction");
                        // The second argument is true for pause and false for continue.
                        AirRTCDaemon.Shares.BroadCast(currentDevice.TargetID, buttonKey.Compare(_pauseKey));
                        refreshShareStatusToolbarItem(dockView, isShareDevice, buttonKey, index);
                        refreshDockView(dockView, "castStateAction", false, false);
                    }
                    else
                    {
                        // Disabled for the length of the blocking send so it cannot be pressed
                        // twice; it is enabled again whatever the result.
                        dockView.SetEnabled(clickItem, false);
                        ThreadManager.Shares.Start("broadcastThd", () =>
                        {
                            var ret = currentDevice.PipeWebSocket.SendLivingBroadcast(operate, 0);
                            dockView.SetEnabled(clickItem, true);
                            if (ret)
                            {
                                AirRTCLiving.Shares.BroadCast(currentDevice.TargetID, buttonKey.Compare(_pauseKey));
                                refreshShareStatusToolbarItem(dockView, isShareDevice, buttonKey, index);
                            }
                            // Runs even after a failed send so the re-enabled button is redrawn;
                            // refreshDockView moves itself to the main thread.
                            refreshDockView(dockView, "castStateAction", false, false);
                        }, null);
                    }

                }
            }
        }
        /// <summary>
        /// After a pause or continue, replaces the pressed button with its opposite and updates the
        /// status title, colour and pulse. Example: after continue the button becomes pause, and
        /// the title shows the countdown when RemainTime is above 0, otherwise the casting text on
        /// the casting background; the pulse restarts.
        /// </summary>
        private void refreshShareStatusToolbarItem(DockViewTool dockView, bool isShareDevices, string buttonKey, int index)
        {
            if (!NSThread.IsMain)
            {
                BeginInvokeOnMainThread(() =>
                {
                    refreshShareStatusToolbarItem(dockView, isShareDevices, buttonKey, index);
                });
                return;
            }
            var item = buttonKey.Compare(_continueKey) ? pauseToolbarItem : startToolbarItem;

            // Assigned rather than copied, so the list holds the fresh template and
            // CurrentClickItem points at that same object.
            dockView.MainToolbars[index] = item;
            dockView.CurrentClickItem = dockView.MainToolbars[index];
            var statusItem = dockView.MainToolbars.Find(aa => aa.ButtonKey.Compare(_shareStatus));
            if (statusItem != null)
            {

                string title = "";
                if (buttonKey.Compare(_continueKey))
                {
                    // A live countdown still running takes priority over the plain casting text;
                    // the background colour is left as it was in that case.
                    if (currentDevice.LivingStream.RemainTime > 0)
                    {
                        title = string.Format("{0} {1}", LocalizationExtensions.LocalString("Cast_PClive_Statu_Countdown"), DateTimeHelper.FormatDuration(currentDevice.LivingStream.RemainTime, false));
                    }
                    else
                    {
                        if (isShareDevices)
                        {
                            title = LocalizationExtensions.LocalString("Cast_PCcast_Statu_Casting");
                        }
                        else
                        {
                            title = LocalizationExtensions.LocalString("Cast_PClive_Statu_Casting");
                        }
                        statusItem.BackgroundColor = ThemeColor.FromRgba(0, 212, 139, 1);
                    }
                }
                else
                {
                    if (isShareDevices)
                    {
                        title = LocalizationExtensions.LocalString("Cast_PCcast_Statu_Pause");
                    }
                    else
                    {
                        title = LocalizationExtensions.LocalString("Cast_PClive_Statu_Pause");
                    }
                    // The paused state uses the same colour value as the countdown title.
                    statusItem.BackgroundColor = ThemeColor.FromRgba(249, 181, 4, 1);
                }
                statusItem.SetTitle(title);
                // The pulse runs only after continue; after pause it stops and the icon is reset.
                startAnimatedStatus(dockView, statusItem, buttonKey.Compare(_continueKey));
            }
        }
        /// <summary>
        /// Stops the pulse timer and forgets it; safe to call when none is running.
        /// </summary>
        private void closeAnimatedStatus()
        {
            if (_tmrAnimatedStatus != null)
            {
                _tmrAnimatedStatus.Invalidate();
            }
            _tmrAnimatedStatus = null;
        }

        /// <summary>
        /// Every 0.15 s a tick moves ImageDelta by 0.1 between 0.1 and 1.0, with State as the
        /// direction: 0 fades down, 1 fades up. Example: from 1.0 down to 0.1 takes about nine
        /// ticks, about 1.35 s, so a full pulse lasts roughly 2.7 s. With started false the icon is
        /// reset to full with State 0.
        /// </summary>
        private void startAnimatedStatus(DockViewTool dockView, DockToolbarItem statusItem, bool started = true)
        {
            if (_tmrAnimatedStatus != null)
            {
                _tmrAnimatedStatus.Invalidate();
            }
            if (statusItem != null)
            {
                // IsAnimated also decides whether the live countdown timer writes its title.
                statusItem.IsAnimated = started;
                if (started)
                {

                    _tmrAnimatedStatus = NSTimer.CreateRepeatingScheduledTimer(0.15, (timer) =>
                    {
                        var delta = statusItem.ImageDelta;
                        if (statusItem.State == 0)
                        {
                            delta -= 0.1f;
                            if (delta <= 0.1)
                            {
                                delta = 0.1f;
                                statusItem.State = 1;
                            }
                        }
                        else
                        {
                            delta += 0.1f;
                            if (delta >= 1.0)
                            {
                                delta = 1.0f;
                                statusItem.State = 0;

                            }
                        }


                        statusItem.ImageDelta = delta;
                        dockView.Refresh(statusItem);
                    });
                }
                else
                {
                    statusItem.ImageDelta = 1.0f;
                    statusItem.State = 0;
                }
            }
        }
        /// <summary>
        /// State 0 means the button shows the microphone closed, so the click opens it; any other
        /// state closes it.
        /// </summary>
        private void microphoneStateAction(DockToolbarItem clickItem)
        {
            TD.Shares.Collect(null, AirModelKey.ShareDesktop, clickItem.State == 0 ? AirModelKey.ClickTurnOnMicrophone : AirModelKey.ClickTurnOffMicrophone);
            if (clickItem.State == 0)
            {
                openMicrophone(clickItem);
            }
            else
            {
                closeMicrophone(clickItem);
            }
        }

        /// <summary>
        /// Checks the device microphone, disables the button, then toggles at once when access is
        /// OK, asks for access when Unauthorized, does nothing while a request is Authorizing, and
        /// otherwise offers the privacy settings.
        /// </summary>
        private void openMicrophone(DockToolbarItem clickItem)
        {
            if (!currentDevice.MirrorObject.MicrophoneStatusIsOk)
            {
                showOkAlert(LocalizationExtensions.LocalString("Cast_Microphone_Permissions_Not_Open"), true);
                return;
            }

            setbtnMicrophoneState(false);
            if (AirConfig.Shares.MicrophoneAccessIsOk)
            {
                // Passes the opposite of AllowsMicrophone, so the toggle follows the device's
                // recorded state, not the button's look.
                setMicrophone(!currentDevice.MirrorObject.AllowsMicrophone);
            }
            else
            {
                switch (AirConfig.Shares.MicrophoneAccessGranted)
                {
                    case TCC_AccessGrantedEnum.Unauthorized:
                        {
                            authorizeMicroPhoneUse(allowed =>
                            {
                                if (allowed)
                                {
                                    setMicrophone(!currentDevice.MirrorObject.AllowsMicrophone);
                                }
                                else
                                {
                                    showOpenPrivacy_Microphone(LocalizationExtensions.LocalString("Microphone_Refused_Tips"));
                                }
                            }, true);
                        }
                        break;
                    case TCC_AccessGrantedEnum.Authorizing:
                        {
                            //do nothing
                        }
                        break;
                    default:
                        {
                            showOpenPrivacy_Microphone(LocalizationExtensions.LocalString("Microphone_Refused_Tips"));
                            return;
                        }
                }
            }
        }

        /// <summary>
        /// Enables or disables the microphone button; the flag is set on the calling thread and
        /// only the redraw is sent to the main thread.
        /// </summary>
        private void setbtnMicrophoneState(bool state)
        {
            var dockView = viewDock.ToObject<DockViewTool>();

            var item = dockView.MainToolbars.Find(aa => aa.ButtonKey.Compare(_micStateKey));
            if (item != null)
            {
                item.Enabled = state;
                viewDock.InvokeOnMainThread(() =>
                {
                    viewDock.NeedsDisplay = true;
                });
            }
        }

        /// <summary>
        /// Runs the change on a worker thread because the remote send can block waiting for a
        /// reply; the second delegate re-enables the button.
        /// </summary>
        private void setMicrophone(bool isOpen, bool showPrompt = true)
        {
            ThreadManager.Shares.Start("setSpeaker", () =>
            {
                setMicrophoneThread(isOpen, showPrompt);
            }, () =>
            {
                setbtnMicrophoneState(true);
            });
        }
        /// <summary>
        /// Checks AVFoundation audio authorization on a worker thread and asks for it when needed,
        /// storing the result in AirConfig and passing true to the action only when Allowed. While
        /// the system prompt is up the stored state is Authorizing.
        /// </summary>
        private void authorizeMicroPhoneUse(Action<bool> action, bool isVoip = false)
        {
            long pid = 0;
            ThreadManager.Shares.Start("authorizeMicroPhoneUse", () =>
            {
                var audioAuth = AVCaptureDevice.GetAuthorizationStatus(AVMediaType.Audio);
                if (audioAuth != AVAuthorizationStatus.Authorized)
                {
                    AirConfig.Shares.MicrophoneAccessGranted = TCC_AccessGrantedEnum.Authorizing;
                    // The completion runs on a thread chosen by AVFoundation, so the action may
                    // run off the main thread; the methods it calls either start their own worker
                    // or move to the main thread.
                    AVCaptureDevice.RequestAccessForMediaType(AVMediaType.Audio, (accessGranted) =>
                    {
                        if (accessGranted)
                        {
                            AirConfig.Shares.MicrophoneAccessGranted = TCC_AccessGrantedEnum.Allowed;
                        }
                        else
                        {
                            AirConfig.Shares.MicrophoneAccessGranted = TCC_AccessGrantedEnum.Not_Allowed;
                        }
                        action?.Invoke(AirConfig.Shares.MicrophoneAccessGranted == TCC_AccessGrantedEnum.Allowed);
                    });
                }
                else
                {
                    AirConfig.Shares.MicrophoneAccessGranted = TCC_AccessGrantedEnum.Allowed;
                    action?.Invoke(true);
                }
            }, () =>
            {
                afterAuthorize(pid);
            });
        }

        private void afterAuthorize(long pid)
        {
            setbtnMicrophoneState(true);
        }
        /// <summary>
        /// Offers to open the microphone privacy settings; runs on the main thread and re-enables
        /// the microphone button whatever the choice.
        /// </summary>
        private void showOpenPrivacy_Microphone(string msg)
        {
            if (!NSThread.IsMain)
            {
                BeginInvokeOnMainThread(() =>
                {
                    showOpenPrivacy_Microphone(msg);
                });
                return;
            }
            var alert = new AirAlert(SeldeVia.Common.GetApplicationName(), LocalizationExtensions.LocalString("Common_OK"), LocalizationExtensions.LocalString("Common_Cancel"), msg, AirAlertButtonEnum.Alternate)
            {
                Action = ((code, showAgain) =>
                {
                    // Only return code 1000 opens the settings; Cancel just closes the alert.
                    if (code == 1000)
                    {
                        openPrivacy_Microphone();
                    }
                })
            };
            setbtnMicrophoneState(true);
            showAlert(alert);
        }
        private void openPrivacy_Microphone()
        {
            AirHelper.OpenUrl("x-apple.systempreferences:com.apple.preference.security?Privacy_Microphone", false, false);
        }

        /// <summary>
        /// Live casts switch the local microphone directly with no reply; share casts send the
        /// state to the remote end first and act only on its reply.
        /// </summary>
        private void setMicrophoneThread(bool isOpen, bool showPrompt = true)
        {
            if (_device.IsLiveCast)
            {
                AirRTCLiving.Shares.SetMicrophone(isOpen);
                setbtnMicrophone(isOpen);
            }
            else
            {
                var rep = currentDevice.PipeWebSocket.SendRemoteSupportSpeakerStatus(isOpen ? 1 : 0, currentDevice.RS_Key);
                // The send blocks; if the window closed meanwhile the reply is dropped.
                if (_isClosedWindow)
                {
                    return;
                }
                // Only reply 1 applies the change locally; any other reply leaves the engine and
                // button unchanged and, with showPrompt, shows the sync failure.
                if (rep == 1)
                {
                    AirRTCDaemon.Shares.SetMicrophone(isOpen);
                    setbtnMicrophone(isOpen);
                }
                else if (showPrompt)
                {
                    showOkAlert(LocalizationExtensions.LocalString("Cast_Sync_Fail"));
                }
            }
        }
        /// <summary>
        /// Copies the open or closed microphone template over the button in place; it uses the
        /// blocking InvokeOnMainThread, so a worker thread waits for the redraw.
        /// </summary>
        private void setbtnMicrophone(bool isOpen)
        {
            if (!NSThread.IsMain)
            {
                InvokeOnMainThread(() =>
                {
                    setbtnMicrophone(isOpen);
                });
                return;
            }
            using (new NSAutoreleasePool())
            {
                var dockView = viewDock.ToObject<DockViewTool>();
                var index = dockView.MainToolbars.FindIndex(aa => aa.ButtonKey.Compare(_micStateKey));
                if (index != -1)
                {
                    var resultItem = isOpen ? openMicToolbarItem : closeMicToolbarItem;
                    dockView.MainToolbars[index].Copy(resultItem);
                    if (dockView.CurrentClickItem != null && dockView.CurrentClickItem.ButtonKey.Compare(_micStateKey))
                    {
                        dockView.CurrentClickItem = resultItem;
                    }
                }

                dockView.Refresh("setbtnMicrophone");
            }
        }
        private void closeMicrophone(DockToolbarItem clickItem)
        {
            setMicrophone(false);
        }

        /// <summary>
        /// Disables the voice button before the request; the worker started by openVoice or
        /// closeVoice enables it again when done.
        /// </summary>
        private void voiceStateAction(DockToolbarItem clickItem)
        {
            TD.Shares.Collect(null, AirModelKey.ShareDesktop, clickItem.State == 0 ? AirModelKey.ClickAudioOn : AirModelKey.ClickAudioOff);
            setbtnVoiceState(false);
            if (clickItem.State == 0)
            {
                openVoice(clickItem);
            }
            else
            {
                closeVoice(clickItem);
            }
        }
        /// <summary>
        /// Enables or disables the voice button; only the redraw is sent to the main thread.
        /// </summary>
        private void setbtnVoiceState(bool state)
        {
            using (new NSAutoreleasePool())
            {
                var dockView = viewDock.ToObject<DockViewTool>();

                var item = dockView.MainToolbars.Find(aa => aa.ButtonKey.Compare(_voiceStateKey));
                if (item != null)
                {
                    item.Enabled = state;
                    viewDock.InvokeOnMainThread(() =>
                    {
                        viewDock.NeedsDisplay = true;
                    });

                }
            }
        }
        /// <summary>
        /// Runs the remote speaker request on a worker thread; the second delegate re-enables the
        /// voice button.
        /// </summary>
        private void openVoice(DockToolbarItem clickItem)
        {
            ThreadManager.Shares.Start("setSpeaker", () =>
            {
                setSpeaker(true);
            }, () =>
            {
                setbtnVoiceState(true);
            });
        }
        private void closeVoice(DockToolbarItem clickItem)
        {
            ThreadManager.Shares.Start("setSpeaker", () =>
            {
                setSpeaker(false);
            }, () =>
            {
                setbtnVoiceState(true);
            });
        }
        /// <summary>
        /// Live casts switch the local speaker directly with no reply and no button change; share
        /// casts ask the remote end, and reply 1 applies and redraws. Replies -1, -2 and -3 each
        /// show their own message, and any other failure shows the generic sync failure.
        /// </summary>
        private void setSpeaker(bool isOpen, bool showPrompt = true)
        {
            if (_device.IsLiveCast)
            {
                AirRTCLiving.Shares.SetSpeaker(isOpen);
            }
            else
            {
                var rep = currentDevice.PipeWebSocket.SendRemoteSupportMicStatus(isOpen ? 1 : 0, currentDevice.RS_Key, true);
                if (_isClosedWindow)
                {
                    return;
                }
                if (rep == 1)
                {
                    AirRTCDaemon.Shares.SetSpeaker(isOpen);
                    setbtnVoice(isOpen);
                }
                else if (showPrompt)
                {
                    if (rep == -1)
                    {
                        showOkAlert(LocalizationExtensions.LocalString("Microphone_Other_Device_Disabled"));
                    }
                    else if (rep == -2)
                    {
                        showOkAlert(LocalizationExtensions.LocalString("common_microphone_sync_without_hardware"));
                    }
                    else if (rep == -3)
                    {
                        showOkAlert(LocalizationExtensions.LocalString("common_microphone_sync_unsupport"));
                    }
                    else
                    {
                        showOkAlert(LocalizationExtensions.LocalString("Cast_Sync_Fail"));
                    }
                }
            }
        }
        /// <summary>
        /// Copies the open or closed voice template over the button in place, blocking a worker
        /// caller until the main thread has redrawn it.
        /// </summary>
        private void setbtnVoice(bool isOpen)
        {
            if (!NSThread.IsMain)
            {
                InvokeOnMainThread(() =>
                {
                    setbtnVoice(isOpen);
                });
                return;
            }
            using (new NSAutoreleasePool())
            {
                var dockView = viewDock.ToObject<DockViewTool>();
                var index = dockView.MainToolbars.FindIndex(aa => aa.ButtonKey.Compare(_voiceStateKey));
                if (index != -1)
                {
                    var resultItem = isOpen ? openVoiceToolbarItem : closeVoiceToolbarItem;
                    dockView.MainToolbars[index].Copy(resultItem);
                    if (dockView.CurrentClickItem != null && dockView.CurrentClickItem.ButtonKey.Compare(_voiceStateKey))
                    {
                        dockView.CurrentClickItem = resultItem;
                    }
                }

                dockView.Refresh("setbtnVoice");
            }
        }
        /// <summary>
        /// With more than two screens the user picks a target in a switch-desktop window, reusing
        /// one already open. With one or two the dock jumps to the first other display. Example:
        /// displays 1 and 2 with current 1 give i = 1 and id 2, and the RTC engine gets both. A
        /// single display equal to the current one changes nothing.
        /// </summary>
        private void switchDesktopAction(DockToolbarItem clickItem)
        {
            TD.Shares.Collect(null, AirModelKey.ShareDesktop, AirModelKey.ClickSwitchDesktop);
            var hasSwitchWindow = false;
            var screenCount = NSScreen.Screens.Length;
            if (screenCount > 2)
            {
                foreach (var window in AppDelegate.Shares.Windows)
                {
                    if (window.Identifier.Compare("switchdesktop"))
                    {
                        AppDelegate.Shares.BrightWindowFront(window, false);
                        hasSwitchWindow = true;
                        break;
                    }
                }
                if (!hasSwitchWindow)
                {
                    new SwitchDesktopController(this, currentDevice).ShowWindow(null);
                }
            }
            else
            {
                for (int i = 0; i < screenCount; i++)
                {
                    var displayId = NSScreen.Screens[i].GetDisplayID();
                    if (displayId != _device.MirrorObject.CurrentScreen)
                    {
                        SetCurrentScreen(displayId, "switchDesktopAction");
                        if (_device.IsLiveCast)
                        {
                            AirRTCLiving.Shares.SetCurrentScreen(_device.TargetID, i, displayId);
                        }
                        else
                        {
                            AirRTCDaemon.Shares.SetCurrentScreen(_device.TargetID, i, displayId);
                        }
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// Lets other windows ask for the stop confirmation, with its sheet attached to docWindow.
        /// </summary>
        public void StopAction(NSWindow docWindow)
        {
            stopAction(null, docWindow);
        }

        /// <summary>
        /// Asks for confirmation and stops with the disconnect command only on return code 1001;
        /// any other code leaves the share running. With no docWindow the sheet attaches to the
        /// dock.
        /// </summary>
        private void stopAction(DockToolbarItem clickItem, NSWindow docWindow = null)
        {

            if (clickItem != null)
            {
                TD.Shares.Collect(null, AirModelKey.ShareDesktop, AirModelKey.ClickStopShare);
            }
            var alert = new AlertController(SeldeVia.Common.App_Name, LocalizationExtensions.LocalString("Common_Cancel"), LocalizationExtensions.LocalString("Common_OK"), _device.IsLiveCast ? LocalizationExtensions.LocalString("Cast_PClive_End") : LocalizationExtensions.LocalString("Cast_PCcast_Stop_Popup"))
            {
                Action = new Action<nint>((code) =>
                {
                    if (code == 1001)
                    {

                        StopShareDesktop(closeWindow, StreamingLogStatusEnum.Finish, false, true, false, "stopAction");
                    }
                }),
                Icon = NSImage_Extension.LocalImage("pic_popups_logo.png"),
                DocWindow = docWindow ?? (NSWindow)Window
            };
            showAlert(alert);
        }

        /// <summary>
        /// True once closeWindow has started.
        /// </summary>
        public bool WindowIsClosed
        {
            get
            {
                return _isClosedWindow;
            }
        }
        /// <summary>
        /// Queues a single-button alert on the main thread. Empty buttonText and title fall back to
        /// the OK text and the app name; the action runs only on return code 1000; autoClose starts
        /// the AirConfig timer after the alert is queued.
        /// </summary>
        private void showOkAlert(string msg, bool isTip = false, Action action = null, string buttonText = "", bool autoClose = false, string iconName = "", string title = "")
        {
            if (!NSThread.IsMain)
            {
                BeginInvokeOnMainThread(() =>
                {
                    showOkAlert(msg, isTip, action, buttonText, autoClose, iconName, title);
                });
                return;
            }
            Log.Debug("showOkAlert->{0},autoClose={1}", msg, autoClose);
            if (buttonText.IsEmpty())
            {
                buttonText = LocalizationExtensions.LocalString("Common_OK");
            }
            var alert = new AirAlert(title.IsEmpty() ? Common.App_Name : title, buttonText, msg)
            {
                Action = ((code, showAgain) =>
                {
                    if (code == 1000)
                    {
                        action?.Invoke();
                    }
                }),
                Icon = iconName.IsNotEmpty() ? NSImage_Extension.LocalImage(iconName) : null
            };
            showAlert(alert);
            if (autoClose)
            {
                alert.StartAutoClose(AirConfig.Shares.AutoCloseTimes);
            }
        }
        /// <summary>
        /// Creates the queue on first use.
        /// </summary>
        private Queue<object> queueAlert
        {
            get
            {
                if (_qAlert == null)
                {
                    _qAlert = new Queue<object>();
                }
                return _qAlert;
            }
        }
        /// <summary>
        /// Public entry that adds an AirAlert to the same queue.
        /// </summary>
        public void ShowAlert(AirAlert alert)
        {
            showAlert(alert);
        }
        /// <summary>
        /// Enqueues, then tries to show; if a sheet is already attached the item waits until that
        /// sheet's completion runs the parameterless showAlert.
        /// </summary>
        private void showAlert(object alert)
        {
            if (!NSThread.IsMain)
            {
                BeginInvokeOnMainThread(() =>
                {
                    showAlert(alert);
                });
                return;
            }
            queueAlert.Enqueue(alert);
            showAlert();
        }

        /// <summary>
        /// Setting dismisses the stored alert according to its type: an AirAlert is cancelled
        /// through its default cancel button or by closing its window, a CastRequestTipController
        /// is closed, and any other window controller has its sheet ended. Errors are logged and
        /// the old reference is dropped regardless.
        /// </summary>
        private object lastAlert
        {
            get
            {
                return _lastAlert;
            }
            set
            {
                if (_lastAlert != null)
                {
                    try
                    {
                        // Types are checked in the order written and the first match wins.
                        if (_lastAlert.GetType().IsEqualOrSubclassOf<AirAlert>())
                        {
                            var alert = _lastAlert.ToObject<AirAlert>();
                            if (alert != null)
                            {
                                if (alert.DefaultCancelButton != null)
                                {
                                    alert.DefaultCancelButton.PerformClick(alert.DefaultCancelButton);
                                }
                                else
                                {
                                    alert.Alert.Window.Close();
                                }
                            }
                        }
                        else if (_lastAlert.GetType().IsEqualOrSubclassOf<CastRequestTipController>())
                        {
                            var castTip = _lastAlert.ToObject<CastRequestTipController>();
                            if (castTip != null)
                            {
                                castTip.CloseWindow(false);
                            }
                        }
                        else if (_lastAlert.GetType().IsEqualOrSubclassOf<NSWindowController>())
                        {
                            var sheet = _lastAlert.ToObject<NSWindowController>();
                            if (sheet != null)
                            {
                                NSApplication.SharedApplication.EndSheet(sheet.Window);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        Log.Warning(ex, "lastAlert");
                    }
                    _lastAlert = null;
                }
                _lastAlert = value;
            }
        }
        /// <summary>
        /// Shows at most one queued alert as a sheet on the dock or on the alert's own window.
        /// While a sheet is up the window level drops to Normal, and with the queue empty it
        /// returns to Floating. Each sheet's completion runs this method again, a chain that
        /// empties the queue one alert at a time and stops once the window is closed.
        /// </summary>
        private void showAlert()
        {
            try
            {
                // A sheet still on screen is kept; otherwise the previous alert is dismissed
                // before any new one is shown.
                if (Window?.AttachedSheet != null)
                {
                    return;
                }
                // Runs the lastAlert setter with null, dismissing whatever alert was stored
                // before.
                lastAlert = null;
                if (_qAlert != null && _qAlert.Count > 0 && Window != null && Window?.AttachedSheet == null)
                {
                    var alertObj = queueAlert.Dequeue();
                    lastAlert = alertObj;
                    // Lowered from Floating while the sheet is shown.
                    Window.Level = NSWindowLevel.Normal;
                    if (alertObj.GetType().IsEqualOrSubclassOf<AirAlert>())
                    {
                        var alert = alertObj.ToObject<AirAlert>();
                        alert.Alert.BeginSheetForResponse(alert.DocWindow ?? Window, code =>
                        {
                            try
                            {
                                // showAgain becomes 1 only when the alert shows a suppression
                                // checkbox and it is ticked.
                                nint showAgain = 0;
                                if (alert.Alert.ShowsSuppressionButton)
                                {
                                    showAgain = (alert.Alert.SuppressionButton.State == NSCellStateValue.On ? 1 : 0);
                                }
                                // The alert's own handler runs before its window is ordered out.
                                alert.OnAction(code, showAgain);

                                if (alert.Alert.Window != null || alert.Alert.Window != null)
                                {
                                    alert.Alert.Window?.OrderOut(null);
                                }
                            }
                            catch (Exception ex)
                            {
                                Log.Warning(ex, "showAlert");
                            }
                            finally
                            {
                                // The sheet ends only after this handler returns, so the next
                                // alert is shown on a later turn.
                                if (!_isClosedWindow)
                                {
                                    BeginInvokeOnMainThread(showAlert);
                                }
                            }
                        });
                    }
                    else if (alertObj.GetType().IsEqualOrSubclassOf<NSWindowController>())
                    {
                        // Window controllers run as sheets through NSApplication; an
                        // AlertController's DocWindow picks the parent, and any other controller
                        // uses the dock window.
                        var sheet = alertObj as NSWindowController;
                        var window = alertObj.ToObject<AlertController>()?.DocWindow ?? Window;
                        NSApplication.SharedApplication.BeginSheet(sheet.Window, window, () =>
                        {
                            sheet?.Window?.OrderOut(null);
                            if (!_isClosedWindow)
                            {
                                // Unlike the AirAlert path, this goes on to the next alert
                                // straight away rather than on a later turn.
                                showAlert();
                            }
                        });
                    }
                }
                else
                {
                    // Nothing left to show, so the dock goes back to floating above other windows.
                    if (Window?.Level == NSWindowLevel.Normal)
                    {
                        Window.Level = NSWindowLevel.Floating;
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "showAlert");
            }
        }

        /// <summary>
        /// Builds the window and toolbar with the move counter raised, so frame changes made during
        /// setup are not taken for user drags.
        /// </summary>
        public override void AwakeFromNib()
        {
            base.AwakeFromNib();
            using (new NSAutoreleasePool())
            {
                try
                {
                    isSetDockerFrame++;
                    initWindow();
                    initDockerView();
                }
                catch (Exception ex)
                {
                    Log.Warning(ex, "DockWindowController.AwakeFromNib");
                }
                finally
                {
                    isSetDockerFrame--;
                }
            }
        }

        /// <summary>
        /// Raises the move counter around showing, so a move caused by showing the window does not
        /// redock it.
        /// </summary>
        public override void ShowWindow(NSObject sender)
        {
            isSetDockerFrame++;
            base.ShowWindow(sender);

            isSetDockerFrame--;
        }
        /// <summary>
        /// Makes the window a clear, floating panel that can be dragged by its background and
        /// installs a new TBWindowDelegate whose move and screen-change events drive docking.
        /// closeWindow later detaches the handlers through Window.Delegate.
        /// </summary>
        private void initWindow()
        {
            Window.BackgroundColor = NSColor.Clear;
            Window.Level = NSWindowLevel.Floating;
            Window.Identifier = "dock";
            Window.MovableByWindowBackground = true;
            Window.IsOpaque = false;
            Window.AcceptsMouseMovedEvents = true;
            var winDelegate = new TBWindowDelegate(0);
            winDelegate.WindowDidMove += windowDelegate_WindowDidMove;
            winDelegate.WindowDidChangeScreen += windowDelegate_WindowDidChangeScreen;
            Window.Delegate = winDelegate;
            Window.ContentView.AddSubview(viewDock);
        }

        /// <summary>
        /// Reacts to the window moving to another display, once the window has loaded.
        /// </summary>
        private void windowDelegate_WindowDidChangeScreen(object sender, NSNotification notification)
        {
            try
            {
                if (notification.Object == Window && Window.Screen != null)
                {
                    var winScreenId = Window.Screen.GetDisplayID();
                    Log.Debug("DockWindowController.windowDidChangeScreen->Window.Screen={0},_isWindowDidLoad={1}", winScreenId, _isWindowDidLoad);
                    if (!_isWindowDidLoad)
                    {
                        return;
                    }

                    // Only the first change, and only to a display other than the device's current
                    // one, resizes the window in place; later changes just log.
                    if (!_isWindowDidChangeScreen && winScreenId != _device.MirrorObject.CurrentScreen)
                    {
                        resizeWindow(false, -1, false, false);
                    }
                    _isWindowDidChangeScreen = true;
                }
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "windowDelegate_WindowDidChangeScreen");
            }
        }

        /// <summary>
        /// After a user drag, picks a dock mode from the window's height on screen, pulls it
        /// horizontally back onto the visible frame, then docks. It is skipped while
        /// isSetDockerFrame is above zero.
        /// </summary>
        private void windowDelegate_WindowDidMove(object sender, NSNotification notification)
        {
            if (notification.Object == Window && Window.Screen != null)
            {
                if (isSetDockerFrame > 0)
                {
                    return;
                }
                var winScreenFrame = Window.Screen.VisibleFrame;
                var winScreenFullFrame = Window.Screen.Frame;
                var windowFrame = Window.Frame;
                Log.Debug("DockWindowController.windowDidMove->Window.Screen={0},_isWindowDidChangeScreen={1},_screenId={2}", Window.Screen.GetDisplayID(), _isWindowDidChangeScreen, _screenId);
                var dockMode = DockModeEnum.None;
                // CGRect.Top is the frame's Y here, its lower edge in AppKit coordinates. Example:
                // visible Y 70 and window Y 80 give 60 < 70, so Bottom. Top is chosen when the
                // upper edge comes within 20 points of the visible top; otherwise None leaves it
                // floating in setDockView.
                if ((windowFrame.Top - 20) < winScreenFrame.Y)
                {
                    dockMode = DockModeEnum.Bottom;
                }
                else if ((windowFrame.Y + windowFrame.Height - winScreenFrame.Y + 20) > winScreenFrame.Height)
                {
                    dockMode = DockModeEnum.Top;
                }

                var newLeft = getFrameLeft(windowFrame.Left, windowFrame.Width, winScreenFrame, windowFrame.Width);
                if (newLeft != windowFrame.Left)
                {
                    var newFrame = new CGRect(newLeft, windowFrame.Top, windowFrame.Width, windowFrame.Height);
                    // This SetFrame is not covered by the counter, so it can raise another move
                    // notification; that second pass finds the left edge already clamped and moves
                    // nothing.
                    Window.SetFrame(newFrame, true);
                }
                setDockView(dockMode, -1, "windowDidMove");
            }
        }

        /// <summary>
        /// Clamps a left edge to the screen, checking cases in order. Example: screen Left 0 and
        /// Width 1440 with width 600 and left 900 gives 900 + 600 &gt; 1440, so left = 840. For a
        /// screen with negative Left, a frame whose right edge passes 0 gets left = -width. With
        /// toCenter, original width 800, new width 400 and left 100 give 300.
        /// </summary>
        private nfloat getFrameLeft(nfloat left, nfloat width, CoreGraphics.CGRect screenFrame, nfloat originalWidth, bool toCenter = false)
        {
            if (left < screenFrame.Left)
            {
                left = screenFrame.Left;
            }
            else if (screenFrame.Left < 0 && width + left > 0)
            {
                left = -width;
            }
            else if (screenFrame.Left >= 0 && width + left > screenFrame.Left + screenFrame.Width)
            {
                left = screenFrame.Left + screenFrame.Width - width;
            }
            else if (toCenter)
            {
                var newLeft = left + (originalWidth - width) / 2;
                if (newLeft < screenFrame.Left)
                {
                    newLeft = screenFrame.Left;
                }
                left = newLeft;
            }
            return left;
        }
        /// <summary>
        /// Sizes the window to the dock plus a 13-point shadow margin on every side, either in
        /// place or, with changeLocation, centred at the top of the chosen screen. limitEdge keeps
        /// it on the screen through getFrameLeft. The move counter is raised so windowDidMove
        /// ignores the change.
        /// </summary>
        private void resizeWindow(bool changeLocation, int screenId, bool limitEdge = false, bool toCenter = false)
        {
            try
            {
                using (new NSAutoreleasePool())
                {
                    isSetDockerFrame++;
                    nfloat shadowOffset = 13;
                    var dockView = viewDock.ToObject<DockViewTool>();
                    var windowFrame = Window.Frame;
                    var winScreen = screenId == -1 ? Window.Screen : screenId.GetScreen();
                    if (winScreen == null)
                    {
                        winScreen = NSScreen.Screens[0];
                    }

                    var winScreenFullFrame = winScreen.Frame;
                    var winScreenFrame = winScreen.VisibleFrame;

                    // Example: DockWidth 560 and DockHeight 56 give a 586 by 82 window; with
                    // changeLocation on a 900-high screen its Y becomes 818.
                    nfloat newWidth = dockView.DockWidth + shadowOffset * 2;
                    nfloat newHeight = dockView.DockHeight + shadowOffset * 2;
                    nfloat newTop = changeLocation ? winScreenFullFrame.Height - newHeight : windowFrame.Top;
                    nfloat newLeft = changeLocation ? winScreenFullFrame.Left + (winScreenFullFrame.Width - newWidth) / 2 : windowFrame.Left;
                    if (limitEdge)
                    {
                        newLeft = getFrameLeft(newLeft, newWidth, winScreenFullFrame, windowFrame.Width, toCenter);
                    }
                    var newFrame = new CGRect(newLeft, newTop, newWidth, newHeight).ToInt();
                    Window.SetFrame(newFrame, false, false);

                    // The dock view sits 13 points in from the window's left and bottom, leaving
                    // room for its shadow.
                    dockView.Frame = new CGRect(shadowOffset, shadowOffset, dockView.DockWidth, dockView.DockHeight);
                }
                return;
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "resizeWindow");
                return;
            }
            finally
            {
                isSetDockerFrame--;
            }
        }
        #region ICWindow Implementation

        /// <summary>
        /// Casts base.Window, so the nib's window must be a DockWindow or every use throws
        /// InvalidCastException.
        /// </summary>
        public DockWindow Window
        {
            get { return (DockWindow)base.Window; }
        }
        /// <summary>
        /// Returns only the constructor's device, without the shared-client fallback used by
        /// currentDevice.
        /// </summary>
        public AirDevice CurrentDevice
        {
            get
            {
                return _device;
            }
        }

        /// <summary>
        /// The ICWindow lifecycle hooks have empty bodies for this window.
        /// </summary>
        public void InitControlTitles(ICWindowEventArgs e)
        {
        }

        public void Resize(ICWindowEventArgs e)
        {
        }

        public void Reload(ICWindowEventArgs e)
        {
        }
        public void WhenClose(ICWindowEventArgs e)
        {
        }

        public void Active(ICWindowEventArgs e)
        {
        }
        public void Deactivate(ICWindowEventArgs e)
        {
        }
        public void Load(ICWindowEventArgs e)
        {
        }

        /// <summary>
        /// The URL, identity and view members throw NotSupportedException, so ICWindow callers must
        /// not read them for this controller.
        /// </summary>
        public string Url
        {
            get
            {
                throw new NotSupportedException();
            }

            set
            {
                throw new NotSupportedException();
            }
        }

        public string Identify
        {
            get
            {
                throw new NotSupportedException();
            }
        }

        public NSView View
        {
            get
            {
                throw new NotSupportedException();
            }
        }

        public bool ShowPushFailedView
        {
            get
            {
                throw new NotSupportedException();
            }
        }

        /// <summary>
        /// Returns this controller.
        /// </summary>
        public NSWindowController WindowController
        {
            get
            {
                return this;
            }
        }

        public NSViewController ViewController
        {
            get
            {
                throw new NotSupportedException();
            }
        }

        /// <summary>
        /// Actions sent through ICWindow are ignored here.
        /// </summary>
        public void SendAction(string actionName, params object[] args)
        {
        }
        #endregion

        [Outlet]
        private NSView viewDock { get; set; }

        /// <summary>
        /// Disposes the dock view outlet and clears the reference.
        /// </summary>
        private void ReleaseDesignerOutlets()
        {
            if (viewDock != null)
            {
                viewDock.Dispose();
                viewDock = null;
            }
        }
    }
}
