/*
 * Runs one casting window that shows a remote device's screen, sizes the window around it, and
 * takes the device connection down when the window closes. AwakeFromNib builds the window and its
 * controls, and the constructor subscribes to the socket callback. Screenshot arguments placed in
 * a queue are handled one at a time by the doAirMirrorScreenshot loop, which waits on an
 * AutoResetEvent when it cannot proceed. setWindowFrame and getWinFitinSize fit the screen image
 * inside the monitor. CloseWindow sets the closing flags, wakes and interrupts that loop, calls
 * disConnectDevice for cast devices, and then releases timers, popovers and guide tips.
 */
using SeldeVia;
using AppKit;
using CoreGraphics;
using Foundation;
using System;
using System.Collections.Generic;
using System.Threading;

namespace GarroVik
{
    [Register("CastMainController")]
    public partial class CastMainController : NSWindowController, ICWindow
    {
        #region 優化常數
        /// <summary>監聽鍵盤組合鍵</summary>
        private NSObject _keyUpObject = null, _keyDownObject = null;
        /// <summary>
        /// Timers kept as fields so CloseWindow can invalidate them; this class invalidates only
        /// the exit-tip and receive-image timers.
        /// </summary>
        private Foundation.NSTimer _tmrHideTools = null;
        private Foundation.NSTimer _tmrExitControlTip = null;
        private Foundation.NSTimer _tmrReceiveImage = null;

        private const float _cntPageTitleFontSize = 14f;
        private const float _cntSelectedFontSize = 16f;
        private const float _cntNormalFontSize = 13f;
        private const float _cntParagraphSpacing = 4f;
        private const int _cntTitleHeight = 28;
        private const int _cntToolbarWidth = 46;
        private const float _cntGuidTextSplitWidth = 60f;

        /// <summary>
        /// Index constants for account actions, from login through opening the web site.
        /// </summary>
        private const int _cntLogin = 0,
            _cntPay = 1,
            _cntUpgrade = 2,
            _cntCancelRecurring = 3,
            _cntGotoWeb = 4;

        /// <summary>
        /// Identifiers for control guide tips; _currCtrlGuid starts at _cntNone (-1), which matches
        /// no tip.
        /// </summary>
        private const int _cntNone = -1,
            _cntNotInstalledplugins = 0,
            _cntAuxiliaryTouch = 1,
            _cntNoAuthorizeAuxiliary = 2,
            _cntBluetoothGuid = 3,
            _cntLandscapeLock = 4,
            _cntAuxiliaryTouchHelp = 5,
            _cntLandscapeLockHelp = 6,
            _cntTurnoffPointer = 7,
            _cntTurnoffPointerHelp = 8;

        private const string _cntEmptyShareCode = "---   ---   ---";
        private const string _ignoreAppVersion = "1000";
        private const int _cntMaxDevices = 3;

        /// <summary>
        /// Counter that doAirMirrorScreenshot checks before it handles a frame; it is only read
        /// through the processingCount property.
        /// </summary>
        private long _runTimestamp = 0;
        private int _exitFullMode = 0;
        private int _processingCount = 0;

        /// <summary>
        /// _isWillClose and _isClosedWindow are both set first in CloseWindow, and IsClosed reports
        /// either one. _isDisconnect makes disConnectDevice do its work at most once.
        /// </summary>
        private bool _isLiving = false,
            _isWillClose = false,
            _isClosedWindow = false,
            _isDisconnect = false,
            _isFullScreen = false,
            _isSetWindowContentSize = false;

        private int _currCtrlGuid = _cntNone;
        private bool _isShowFullTools = true;

        private bool _isShowFullToolTip = false,
            _isAutoHideTools = false;

        /// <summary>
        /// _startScreensharing must be true for the screenshot loop to keep running, and _recvImage
        /// gates resize handling and orientation changes.
        /// </summary>
        private bool _isConnected = false,
            _startScreensharing = false,
            _recvImage = false;

        private bool _isFitSize = true,
                    _isFirstScreen = true;

        private bool _hasRefreshUserInfo = false, _doGetTrial = false;

        private bool _refreshQrCode = true;

        private bool _isActivated = false;

        SeldeVia.StatusEnum _connectStatus = StatusEnum.Disconnected;

        CGRect _currentScreenFrame = CGRect.Empty;

        AirDisplaySelecter _displaySelecter;

        bool _isTransScreenshot = false;
        bool _doToggleFullScreen = false;

        /// <summary>
        /// _screenZoomScale starts at 1 and _imageZoomScale at 0.
        /// </summary>
        nfloat _screenZoomScale = 1, _imageZoomScale = 0;
        bool _showCtrlGuid = true;

        CGRect _rtDisplay = CGRect.Empty,
            _rtScreenDisplay = CGRect.Empty;

        /// <summary>
        /// The content starts at 430x672, the same as its minimum. The collapsed tool size takes
        /// its width from the title height minus 4, which is 24.
        /// </summary>
        CGSize _contentSize = new CGSize(_minWidth, _minHeight),
              _contentMinSize = new CGSize(_minWidth, _minHeight),
              _maxToolsSize = new CGSize(252, 42),
              _minToolsSize = new CGSize(_cntTitleHeight - 4, 42),
              _guidTipSize = new CGSize(200, 130),
              _guidPcTipSize = new CGSize(280, 240),
              _infoTipImageSize = new CGSize(32, 32),
              _errTipImageSize = new CGSize(56, 56),
              _errPCTipImageSize = new CGSize(224, 162),
              _toolButtonSize = new CGSize(36, 36);

        nfloat _titleHeight = 0;

        /// <summary>
        /// Screenshot arguments wait here until the worker loop takes them. CloseWindow disposes
        /// and discards them, and the queueOfScreenshot property recreates the queue when it is
        /// needed again.
        /// </summary>
        Queue<object> _qAlert = new Queue<object>();
        Queue<AirMirrorScreenshotArgs> _queueOfScreenshot = new Queue<AirMirrorScreenshotArgs>();

        NSMenu _showHistoryMenu;
        tbNSMenu _popupMoreDevices;
        NSImage _displayImage;

        Dictionary<int, CGSize> _winSizeHistory = new Dictionary<int, CGSize>();
        /// <summary>
        /// Set by window_WillResize to record whether only the width or only the height is
        /// changing; window_DidResize does nothing while either one is null.
        /// </summary>
        bool? _resizeByWidth = false, _resizeByHeight = false;
        const float _minWidth = 430f, _minHeight = 672f;

        /// <summary>
        /// Starts unsignaled, so the screenshot loop blocks on WaitOne until something calls Set,
        /// as CloseWindow does.
        /// </summary>
        AutoResetEvent _autoResetEvent = new AutoResetEvent(false);

        /// <summary>
        /// The manual and device rotations are combined by RealRotation. _beforeFullScreenRotation
        /// also starts at None.
        /// </summary>
        SeldeVia.ScreenRotationEnum _manualRotation = SeldeVia.ScreenRotationEnum.None,
                                          _currentRotation = SeldeVia.ScreenRotationEnum.None,
                                          _beforeFullScreenRotation = SeldeVia.ScreenRotationEnum.None;

        NSView _currView;
        tbScreenshotImageView _screenshotImageView;
        AirDevice _device;
        TBTableViewDataSourceFoCastDevice _dsCastDevices;
        AirSocket _socket;
        tbNSPopover _popoverUser, _popoverNetworkStatus, _popoverHelper, _popoverAirPlayHelper, _popoverAssist,
            _popoverTrial = null;

        object _lastAlert = null;
        tbCaptureSession _captureSession;
        AndroidUsbPlay _androidUsbPlay;

        AppKit.NSWindowLevel _windowLevel;
        nfloat _changedRate = 1;
        CGPoint _ptLastMouseDown = CGPoint.Empty;

        bool _moveScreenCursor = false, _hideCursor = false;

        NSView _currSelecter;
        NSMutableDictionary _infoAttr;
        #endregion 優化常數

        /// <summary>
        /// Guide tip controllers; CloseWindow disposes all three and sets them to null.
        /// </summary>
        private GuidTipController _guidSpecial = null,
            _guidNormal = null,
            _guidOptimize = null;

        private ShareConnectTipController _shareConnectTip = null;

        #region 函式
        /// <summary>
        /// Constructors used when the window is loaded from native code or from a coder; they only
        /// pass the handle or coder to the base class.
        /// </summary>
        public CastMainController(IntPtr handle) : base(handle) {
        }

        [Foundation.Export("initWithCoder:")]
        public CastMainController(Foundation.NSCoder coder) : base(coder) {
        }

        /// <summary>
        /// Loads the "CastMain" window, stores the requested window level and QR refresh flag, and
        /// subscribes airSocket_CallBack to the socket's CallBack event before the nib is awakened.
        /// </summary>
        public CastMainController(AppKit.NSWindowLevel windowLevel = NSWindowLevel.Normal, bool refreshQrCode = true) : base("CastMain") {
            _windowLevel = windowLevel;
            _refreshQrCode = refreshQrCode;

            this.airSocket.CallBack += new EventHandler<AirEventArgs>(airSocket_CallBack);
        }

        /// <summary>
        /// Toggles the other full-screen windows through the app delegate before this window is
        /// shown.
        /// </summary>
        public override void ShowWindow(NSObject sender)
        {
            AppDelegate.Shares.ToggleOtherFullScreenWindow();
            base.ShowWindow(sender);
        }

        /// <summary>
        /// The init calls run in order: the window first, then controls, titles, actions and
        /// images, and finally the user info refresh. If any step throws, the remaining steps are
        /// skipped and the exception is only logged.
        /// </summary>
        public override void AwakeFromNib() {
            base.AwakeFromNib();
            try {
                using (new NSAutoreleasePool()) {
                    this.initWindow();
                    this.initControls();
                    this.InitControlTitles(ICWindowEventArgs.Empty);
                    this.initControlActions();
                    this.initControlsImage();

                    this.refreshUserInfo(true);
                }
            } catch (Exception ex) {
                Log.Warning(ex, "CastMainController.AwakeFromNib");
            }
        }

        /// <summary>
        /// Hides the base Window property and returns it cast to CastMain.
        /// </summary>
        public new CastMain Window {
            get { return (CastMain)base.Window; }
        }


        /// <summary>
        /// True as soon as closing has begun, not only after the window has actually closed.
        /// </summary>
        public bool IsClosed {
            get {
                return this._isClosedWindow || this._isWillClose;
            }
        }

        /// <summary>
        /// Tears down the window's connection and resources. When called from another thread it
        /// reposts itself to the main thread with the same arguments. A second call returns at once
        /// because _isClosedWindow is already set.
        /// </summary>
        public void CloseWindow(bool createNewWindow = false, bool closeAirService = false, bool allowsSurvey = false, bool closeBySourceLogout = false) {
            if (!NSThread.IsMain) {
                this.BeginInvokeOnMainThread(() => {
                    this.CloseWindow(createNewWindow, closeAirService, allowsSurvey, closeBySourceLogout);
                });
                return;
            }

            if (this._isClosedWindow) return;

            // Both flags are raised before any teardown, so the screenshot loop, orientation
            // handler and setRecvImage callers see that the window is closing.
            this._isClosedWindow = true;
            this._isWillClose = true;
            try {
                using (new NSAutoreleasePool()) {
                    if (_keyUpObject != null) {
                        NSEvent.RemoveMonitor(_keyUpObject);
                        _keyUpObject = null;
                    }
                    if (_keyDownObject != null) {
                        NSEvent.RemoveMonitor(_keyDownObject);
                        _keyDownObject = null;
                    }

                    if (this._device != null) {
                        // The thread key is built from _device.DeviceID, so the interrupt must
                        // happen while _device is still set. The interrupt lands in the loop's
                        // ThreadInterruptedException handler, after which the loop rechecks
                        // _isWillClose.
                        ThreadManager.Shares.Interrupt(doAirMirrorScreenshotThreadKey);

                        setAirMirrorCallback(this._device, false);
                        closeController(false);
                        setControlStatus(false, true, true, false, false);

                        // For cast devices, closing while Playing counts as an error with the
                        // CancelByAdmin code; in any other state the error code is 0.
                        if (this._device?.IsCastDevice ?? false) {
                            var isError = (this._connectStatus == StatusEnum.Playing);
                            var errCode = (this._connectStatus == StatusEnum.Playing) ? (int)RemoteSupportStreamErrorCode.CancelByAdmin : 0;
                            disConnectDevice(isError, errCode, closeAirService, closeBySourceLogout, true);
                        }
                    }

                    displayImageObject = null;
                    this.recvImage = false;
                    this.lastAlert = null;

                    // Wakes the screenshot loop if it is blocked in WaitOne, so it sees
                    // _isWillClose, clears the queue and exits.
                    _autoResetEvent?.Set();
                    // Each queued frame is dequeued and disposed before the queue reference is set
                    // to null.
                    if (this._queueOfScreenshot != null && this._queueOfScreenshot.Count > 0) {
                        while (this._queueOfScreenshot.Count > 0) {
                            AirMirrorScreenshotArgs screenshot = null;
                            if (this._queueOfScreenshot.TryDequeue(out screenshot)) {
                                screenshot?.Dispose();
                            }
                        }
                    }
                    this._queueOfScreenshot = null;

                    if (this._qAlert != null && this._qAlert.Count > 0) {
                        this._qAlert.Clear();
                    }
                    this._qAlert = null;

                    if (this._winSizeHistory != null) {
                        this._winSizeHistory.Clear();
                    }
                    this._winSizeHistory = null;

                    if (this._guidSpecial != null) {
                        this._guidSpecial.Dispose();
                    }
                    this._guidSpecial = null;

                    if (this._guidNormal != null) {
                        this._guidNormal.Dispose();
                    }
                    this._guidNormal = null;

                    if (this._tmrExitControlTip != null) {
                        this._tmrExitControlTip.Invalidate();
                    }
                    this._tmrExitControlTip = null;

                    if (this._tmrReceiveImage != null) {
                        this._tmrReceiveImage.Invalidate();
                    }
                    this._tmrReceiveImage = null;

                    if (this._popoverUser != null) {
                        this._popoverUser.Dispose();
                    }
                    this._popoverUser = null;

                    if (this._popoverNetworkStatus != null) {
                        this._popoverNetworkStatus.Dispose();
                    }
                    this._popoverNetworkStatus = null;

                    if (this._popoverHelper != null) {
                        this._popoverHelper.Dispose();
                    }
                    this._popoverHelper = null;

                    if (this._popoverAirPlayHelper != null) {
                        this._popoverAirPlayHelper.Dispose();
                    }
                    this._popoverAirPlayHelper = null;

                    if (this._popoverAssist != null) {
                        this._popoverAssist.Dispose();
                    }
                    this._popoverAssist = null;

                    if (this._screenshotImageView != null) {
                        this._screenshotImageView.Dispose();
                    }
                    this._screenshotImageView = null;

                    if (this._guidSpecial != null) {
                        this._guidSpecial.Dispose();
                    }
                    this._guidSpecial = null;

                    if (this._guidNormal != null) {
                        this._guidNormal.Dispose();
                    }
                    this._guidNormal = null;

                    if (this._guidOptimize != null) {
                        this._guidOptimize.Dispose();
                    }
                    this._guidOptimize = null;

                    hideCtrlGuid();

                    // A new main window is opened only when requested and no cast devices remain.
                    if (createNewWindow) {
                        if (this.airSocket.CastDevices.Count == 0) {
                            AppDelegate.Shares.ShowCastMainWindow(false);
                        }
                    }
                }
            } catch (Exception ex) {
                Log.Warning(ex, "AirCastController.CloseWindow");
            } finally {
                // The finally block runs even if teardown throws. It allows screen sleep again
                // only when no cast devices remain, then closes the window and optionally runs the
                // survey.
                if (airSocket.CastDevices.Count == 0) {
                    IOKit.EnableScreenSleep();
                }

                this.Window?.CloseWindow();

                if (allowsSurvey) {
                    this.doUserSurvey();
                }
            }
        }

        /// <summary>
        /// Shows each survey round at most once. SurveyRounds is raised to the current round before
        /// any URL is opened, so later closes in the same round do nothing. Embedded surveys open
        /// nothing here.
        /// </summary>
        private void doUserSurvey() {
            try {
                if (AirConfig.Shares.SurveyRounds < AirConfig.Shares.UserSurvey.Rounds) {
                    AirConfig.Shares.SurveyRounds = AirConfig.Shares.UserSurvey.Rounds;
                    if (!AirConfig.Shares.UserSurvey.Embed) {
                        var url = "";
                        // The URL is looked up by the lower-cased UI language, then by the
                        // lower-cased default language. If neither key is present the URL stays
                        // empty and nothing opens.
                        if (AirConfig.Shares.UserSurvey.Urls.ContainsKey(AirConfig.Shares.CurrentUILanguage.ToLower())) {
                            url = AirConfig.Shares.UserSurvey.Urls[AirConfig.Shares.CurrentUILanguage.ToLower()];
                        } else if (AirConfig.Shares.UserSurvey.Urls.ContainsKey(AirConfig.Shares.DefaultLanguage.ToLower())) {
                            url = AirConfig.Shares.UserSurvey.Urls[AirConfig.Shares.DefaultLanguage.ToLower()];
                        }
                        if (url.IsNotEmpty()) {
                            AirHelper.OpenUrl(url);
                        }
                    }
                }
            } catch (Exception ex) {
                Log.Warning(ex, "CastMainController.doSurvey");
            }
        }

        /// <summary>
        /// Acts only when the device has both an AirPlay handle and a device ID.
        /// </summary>
        private void closeAirPlayService(bool closeBySelf) {
            try {
                if ((this._device != null) && (this._device.AirPlayHandle.IsNotEmpty())
                     && (this._device.DeviceID.IsNotEmpty())) {
                    // The service is stopped only when no other device is using the handle; in
                    // both cases the device is marked Stopped and its handle is cleared.
                    var isHandleUsedByOther = iOSAirPlay.Exists(this._device.AirPlayHandle, this._device.DeviceID);
                    if (isHandleUsedByOther) {
                        Log.Write("CloseWindow-> Exists AirPlayHandle: {0}", this._device.AirPlayHandle);
                    }
                    if (isHandleUsedByOther == false) {
                        iOSAirPlay.StopService(this._device.AirPlayHandle, this._device.DeviceID);
                    }

                    this._device.CastPlayState = CastPlayStateEnum.Stopped;
                    this._device.AirPlayHandle = "";
                }
            } catch (Exception ex) {
                Log.Warning(ex, "closeAirPlayService");
            }
        }

        /// <summary>
        /// Shows the optimizing tip over the screenshot view, moving to the main thread first
        /// because it touches views.
        /// </summary>
        private void showOptimizePrompt() {
            if (!NSThread.IsMain) {
                this.BeginInvokeOnMainThread(() => {
                    this.showOptimizePrompt();
                });
                return;
            }
            guidOptimize.ShowTip("", this.viewScreenshot, "Cast_Optimizingscreen_Text".LocalString());
        }

        /// <summary>
        /// Only an Android device with accessibility on gets keyboard focus moved to txtContent,
        /// and only when txtContent is not already the first responder.
        /// </summary>
        public void BecomeResponder() {
            if (!NSThread.IsMain) {
                this.BeginInvokeOnMainThread(() => {
                    this.BecomeResponder();
                });
                return;
            }
            if (_device != null && _device.IsAndroid() && _device.MirrorObject.IsAccessibilityOn) {
                if (this.Window?.FirstResponder != txtContent) {
                    txtContent.Window?.MakeFirstResponder(txtContent);
                }
            }
        }
        #endregion Control functions

        #region private propery
        /// <summary>
        /// Updates the display button state only when the value actually changes.
        /// </summary>
        bool recvImage {
            get {
                return this._recvImage;
            }
            set {
                if (this._recvImage != value) {
                    this._recvImage = value;
                    this.setDisplayButtonState(value);
                }
            }
        }

        /// <summary>
        /// Runs its body only when the value changes, so repeated frames with the same state do
        /// nothing. Exceptions, including a null device or arguments, are logged.
        /// </summary>
        void setRecvImage(bool value, AirMirrorScreenshotArgs e) {
            try {
                if (this._recvImage != value) {
                    recvImage = value;

                    // The first received image promotes a Connecting status to Connected.
                    if (_connectStatus == StatusEnum.Connecting) {
                        _connectStatus = StatusEnum.Connected;
                    }

                    if (!e.IsFirst) {
                        e.IsFirst = true;
                    }

                    this.setToolButtonsState(true, "setRecvImage");
                    // For cast play, iOS devices get the optimize prompt, and a ReceivedImage
                    // broadcast is sent with the device key.
                    if (this._device.IsCastPlay) {

                        if (_device.IsiOS())
                        {
                            showOptimizePrompt();
                        } 
                        
                        airSocket.CastClient.PipeWebSocket.SendRemoteSupportBroadcast(BroadcastEnum.ReceivedImage, _device.RS_Key, "setRecvImage");

                        // AllowsSpeaker is three-state: false disables the speaker, true enables
                        // it, and null falls back to true only for WithDesktopSharing devices with
                        // EnableWanSetSpeaker set. When the availability flag checked here is
                        // false, the result stays false.
                        var speakEnabled = false;
                        if ((_device.Microphone_Available) && (AirConfig.Shares.AllowsSpeaker ?? true) == false) {
                            speakEnabled = false;
                        } else if ((_device.Microphone_Available) && AirConfig.Shares.AllowsSpeaker == true) {
                            speakEnabled = true;
                        } else if (_device.Microphone_Available) {
                            speakEnabled = _device.Status == AirDeviceStatus.WithDesktopSharing && AirConfig.Shares.EnableWanSetSpeaker;
                        }
                        this.setbtnVoiceState(!speakEnabled);

                        // setSpeaker runs on a named background thread, and the second delegate
                        // passed to Start calls setbtnVoiceState(true).
                        ThreadManager.Shares.Start("setSpeaker", new ThreadStart(() => {
                            setSpeaker(speakEnabled);
                        }), () => {
                            setbtnVoiceState(true);
                        }, ThreadPriority.Normal);


                        // Same three-state rule for the microphone, but it also requires
                        // checkMicrophoneIsOk(true). When that check fails, setMicrophone is not
                        // called.
                        var micEnabled = false;
                        var isOpenMic = checkMicrophoneIsOk(true);
                        if ((_device.Speaker_Available) && isOpenMic && (AirConfig.Shares.AllowsMicrophone ?? true) == false) {
                            micEnabled = false;
                        } else if ((_device.Speaker_Available) && isOpenMic && AirConfig.Shares.AllowsMicrophone == true) {
                            micEnabled = true;
                        } else if ((_device.Speaker_Available) && isOpenMic) {
                            micEnabled = _device.Status == AirDeviceStatus.WithDesktopSharing && AirConfig.Shares.EnableWanSetMicrophone;
                        }
                        if (isOpenMic) {
                            this.setbtnMicrophoneState(false);
                            setMicrophone(micEnabled);
                        } else {
                            this.setbtnMicrophoneState(true);
                        }
                    } else if (_device.IsUsbPlay && _device.IsAndroid()) {
                        this.setTitleView(_device, "");
                    }



                }
            } catch (Exception ex) {
                Log.Warning(ex, "setRecvImage");
            }
        }


        /// <summary>
        /// Passes an empty original size, so setWindowFrame derives the size from the new rectangle
        /// and does not recenter.
        /// </summary>
        private void airMirror_DisplayResolutionChanged(object sender, CGRect rect) {
            this.setWindowFrame(rect, CGSize.Empty, false, "DisplayResolutionChanged");
        }

        /// <summary>
        /// Resizes the window around a display rectangle. In full screen it returns before moving
        /// to the main thread. A non-empty originalSize is used as the size unchanged.
        /// </summary>
        private void setWindowFrame(CGRect rect, CGSize originalSize, bool toCenter = false, string fromModule = "", float windowLeft = 0, float windowTop = 0, bool isFirst = false) {
            if (_isFullScreen) return;
            if (!NSThread.IsMain) {
                this.BeginInvokeOnMainThread(() => {
                    this.setWindowFrame(rect, originalSize, toCenter, fromModule, windowLeft, windowTop, isFirst);
                });
                return;
            }

            try {
                Log.Debug("setWindowFrame->{0},{1}", rect, fromModule);

                // Raising processingCount makes doAirMirrorScreenshot hold queued frames while the
                // window is resized. The finally block lowers it again, even when resizing throws.
                this.processingCount += 1;
                var size = CGSize.Empty;

                var toPoint = Window.Frame.ToHalf();
                if (!originalSize.IsEmpty) {
                    size = originalSize;
                } else {
                    // An empty rectangle falls back to the screen display size. The fitted size is
                    // then widened by the 46-point toolbar and heightened by 28 minus
                    // _titleHeight. For example, a fitted 476x847 with _titleHeight 28 becomes
                    // 522x847.
                    size = rect.Size.IsEmpty ? new CGSize(this._rtScreenDisplay.Width, this._rtScreenDisplay.Height) : rect.Size;
                    size = this.getWinFitinSize(size, true);
                    size = new CGSize(size.Width + _cntToolbarWidth, size.Height + (_cntTitleHeight - _titleHeight));
                }

                this.setContentSize(new CGSize(size.Width, size.Height).ToInt());

                var frame = this.Window.Frame;
                var screen = this.Window.Screen;

                // When centering, a zero windowLeft or windowTop is replaced by toPoint minus half
                // of the new size on that axis. Values passed in explicitly, as window_DidResize
                // does for the left edge, are kept.
                if (toCenter) {
                    if (windowLeft == 0) {
                        windowLeft = (float)(toPoint.X - (size.Width / 2));
                    }
                    if (windowTop == 0) {
                        windowTop = (float)(toPoint.Y - (size.Height / 2));
                    }
                    this.ToCenter(this._currentScreenFrame, windowLeft, windowTop);
                }
            } catch (Exception ex) {
                Log.Warning(ex, "setWindowFrame");
            } finally {
                this.processingCount -= 1;
            }
        }

        /// <summary>
        /// Finds the subview with the lowest Y and adds the viewTools height, that subview's height
        /// and 20, minus that Y. For example, a height of 600 with the lowest subview at Y=10 and
        /// 36 high gives 646, which is raised to the content height (672 at start).
        /// </summary>
        nfloat getMinToolHeight() {
            nfloat outValue = 0;
            var minY = viewTools.Frame.Height;
            foreach (var item in viewTools.Subviews) {
                if (item.Frame.Y < minY) {
                    minY = item.Frame.Y;
                    outValue = item.Frame.Height;
                }
            }

            // With no subviews below the top, outValue stays 0 and the sum is 20, so the content
            // height always wins.
            outValue = viewTools.Frame.Height + outValue + 20 - minY;
            if (outValue < _contentSize.Height) {
                outValue = _contentSize.Height;
            }
            return outValue;
        }

        #endregion

        #region override window
        /// <summary>
        /// Records whether the pending resize changes only the width or only the height. If both
        /// change, both flags become false.
        /// </summary>
        private void window_WillResize(object sender, WindowResizeEventArgs e) {
            var currSize = this.Window.Frame;

            this._resizeByWidth = currSize.Height == e.ToFrameSize.Height && currSize.Width != e.ToFrameSize.Width;
            this._resizeByHeight = currSize.Height != e.ToFrameSize.Height && currSize.Width == e.ToFrameSize.Width;
        }

        /// <summary>
        /// Ignores resizes before any image has arrived, while the window may close, and while the
        /// content size is being set by code, so a resize made by setWindowFrame does not trigger
        /// itself again.
        /// </summary>
        private void window_DidResize(object sender, NSNotification notification) {
            if (!this._recvImage) return;
            if (this.AllowCloseWindow) return;
            if (this._isSetWindowContentSize) return;

            if (this._resizeByWidth == null || this._resizeByHeight == null) {
                return;
            }

            var currDisplayRect = this.currScreenDisplay;
            var currFrame = Window.Frame;
            // Re-lays out the screenshot for the new window size. The callback then resizes the
            // window to the resulting rectangle, keeping the current left edge, and shows the
            // screenshot again.
            showviewScreenshot(currDisplayRect, this.RealRotation, "window_DidResize", false, (rect) => {
                setWindowFrame(rect, CGSize.Empty, true, "window_DidResize.2", (float)currFrame.Left);
                showviewScreenshot(rect, this.RealRotation, "window_DidResize.2");
            }, _resizeByWidth, _resizeByHeight);
        }
        #endregion override window


        #region SubViews
        /// <summary>
        /// Scales a size to fit the visible screen, keeping its aspect ratio and never scaling up.
        /// A zero width or height is returned unchanged. On a 1440x875 visible frame the limits are
        /// 1394 wide and 875 high.
        /// </summary>
        CGSize getWinFitinSize(CGSize size, bool isDisplay = false) {
            var visibleFrame = Window.Screen.VisibleFrame;

            var windSize = size;
            var outValueWidth = windSize.Width;
            var outValueHeight = windSize.Height;
            nfloat maxWidth = windSize.Width,
                maxHeight = windSize.Height;
            var fitMaxWidth = visibleFrame.Width - _cntToolbarWidth;
            var fitMaxHeight = visibleFrame.Height;

            if (maxHeight == 0 || maxWidth == 0) {
                return size;
            }

            // A size wider in ratio than the screen is limited by width. For example, 1920x1080
            // becomes 1394 wide and 1080/1920*1394 = 784.125 high.
            if ((maxWidth / maxHeight) > (fitMaxWidth / fitMaxHeight)) {
                outValueWidth = fitMaxWidth;
                if (outValueWidth > maxWidth) {
                    outValueWidth = maxWidth;
                }
                outValueHeight = (maxHeight / maxWidth) * outValueWidth;
            } else {
                // Otherwise height limits it, less the title height. For example, 1080x1920
                // becomes 847 high and 0.5625*847 = 476.4375 wide.
                outValueHeight = fitMaxHeight - _cntTitleHeight;
                if (outValueHeight > maxHeight) {
                    outValueHeight = maxHeight;
                }
                outValueWidth = (maxWidth / maxHeight) * outValueHeight;
            }

            var minToolHeight = getMinToolHeight();
            // A result shorter than the tool column is scaled up to getMinToolHeight, keeping the
            // same aspect ratio.
            if (outValueHeight < minToolHeight) {
                var times = outValueWidth / outValueHeight;
                outValueHeight = minToolHeight;
                outValueWidth = times * outValueHeight;
            }
            return new CGSize(outValueWidth, outValueHeight).ToInt();
        }
        #endregion

        /// <summary>
        /// Uses _device, or targetDevice when _device is null. _isDisconnect makes the teardown run
        /// once per controller. The device status is saved and then set to Stopped before any
        /// command is sent, and errors are only logged.
        /// </summary>
        private void disConnectDevice(bool isError, int errorCode = 0, bool closeBySelf = true, bool closeBySourceLogout = false, bool sendCancelCmd = true, AirDevice targetDevice = null) {
            try {
                stopReceiveImageTimer();

                closeShareConnectTip();

                var device = _device ?? targetDevice;
                if ((device != null) && (!this._isDisconnect)) {
                    this._isDisconnect = true;

                    var originStatus = device.MirrorObject.Status;
                    device.MirrorObject.Status = StatusEnum.Stopped;
                    device.PipeWebSocket.ClsoeAllHearbeat();

                    Log.Write("disConnectDevice->{0},isError={1},errorCode={2},closeBySelf={3},closeBySourceLogout={4}",
                        this._device?.Info ?? "", isError, errorCode, closeBySelf, closeBySourceLogout);

                    // The device goes into the temporary list before it is removed from the cast
                    // devices.
                    this.airSocket.AddTempDevice(device);

                    this.airSocket.RemoveCastDevice(device, true);

                    var castType = device.CastType;
                    if (castType == CastTypeEnum.EquipmentMonitoring) {
                        if (this._connectStatus != StatusEnum.Disconnected) {
                            // Equipment monitoring sends a cancel while Connecting and a stop
                            // while Connected, and only when the window closes itself. The stop
                            // option is 0 after a source logout and StopByTech otherwise.
                            if (closeBySelf) {
                                if (_connectStatus == StatusEnum.Connecting) {
                                    airSocket.CastClient.PipeWebSocket.SendCancelConnectCmd(device?.RS_Key);
                                } else if (_connectStatus == StatusEnum.Connected) {
                                    airSocket.CastClient.PipeWebSocket.SendStopRemoteSupportCmd(device?.RS_Key, closeBySourceLogout? 0 : RCC_StopOption.StopByTech);
                                }
                            }
                        }

                        airSocket.IsDisposeDevices[device.DeviceID] = device;
                        airSocket.CastClient.PipeWebSocket.StopDeviceHeartbeat(device);
                        airSocket.CastClient.PipeWebSocket.RemoveRemoteSupportKey(device?.RS_Key);
                    } else if (castType == CastTypeEnum.AirPlayStreaming) {
                        this.closeAirPlayService(closeBySelf);
                    } else if (castType == CastTypeEnum.MobileDevicesCast) {
                        device.HasUsbPlay = false;
                        if (device.IsiOS()) {
                            this._captureSession?.Stop();
                        } else if (device.IsAndroid()) {
                            _androidUsbPlay?.Stop();
                        }
                    } else if (castType == CastTypeEnum.Sharing || castType == CastTypeEnum.ClassroomSharing) {
                        if (device.PipeWebSocket.IsOpened) {
                            if (sendCancelCmd) {
                                // A cancel is sent only if the saved status was a pre-streaming
                                // state (Preparing through WaitingPCVerifyCode) and the pipe is
                                // still open.
                                if (originStatus == StatusEnum.Preparing || originStatus == StatusEnum.Connecting || originStatus == StatusEnum.Connected || originStatus == StatusEnum.Authenticating || originStatus == StatusEnum.WaitingPCVerifyCode) {
                                    device.PipeWebSocket.SendStreamStatus(RemoteSupportStreamStatus.CancelConnect, "");
                                }
                            }
                            device.PipeWebSocket.Close("disConnectDevice", true, false);
                        }
                    }

                    this._connectStatus = StatusEnum.Disconnected;

                    // Sharing stops the RTC daemon by TargetID, and classroom sharing stops the
                    // live session by DeviceID. Every other type closes the mirror object, whose
                    // last flag is true only when the saved status was Connected.
                    if (device.CastType == CastTypeEnum.Sharing) {
                        if (AirRTCDaemon.Shares.IsStarted) {
                            AirRTCDaemon.Shares.Stop(device?.TargetID ?? "");
                        }
                    } else if (device.CastType == CastTypeEnum.ClassroomSharing) {
                        if (AirRTCLiving.Shares.IsStarted) {
                            AirRTCLiving.Shares.Stop(device?.DeviceID ?? "");
                        }
                    } else {
                        device.MirrorObject.Close("stopAirMirror", true, isError, errorCode, closeBySelf, true, originStatus == StatusEnum.Connected);
                    }
                }
            } catch (Exception ex) {
                Log.Warning(ex, "disConnectDevice");
            }
        }

        /// <summary>
        /// Acts only while open, after an image has arrived, and for events from the current
        /// device.
        /// </summary>
        private void airMirror_OrientationChanged(object sender, int e) {
            if (_isWillClose) return;
            if (!this.recvImage) return;

            Log.Information("airMirror_OrientationChanged->{0}", this._device?.Info ?? "");

            var mirror = sender.ToObject<AirMirror>();
            if (mirror.Device.Equals(this.CurrentDevice, false)) {
                var orientation = (SeldeVia.ScreenRotationEnum)e;
                // A changed orientation is applied only after a display rectangle exists; the
                // first-screenshot state is then reset so the new layout is computed.
                if (this.currentRotation != orientation) {
                    if (!this._rtDisplay.IsEmpty) {
                        this.currentRotation = orientation;
                        this.setFirstScreenshotStatus(null, true);
                    }
                }
            }
        }

        /// <summary>
        /// Adds the manual and device rotation values and wraps with modulo 4; for example, 3 plus
        /// 2 gives 5, which wraps to 1.
        /// </summary>
        SeldeVia.ScreenRotationEnum RealRotation {
            get {
                return (SeldeVia.ScreenRotationEnum)(((int)_manualRotation + (int)_currentRotation) % 4);
            }
        }

        SeldeVia.ScreenRotationEnum manualRotation {
            get {
                return this._manualRotation;
            }
            set {
                if (this._manualRotation != value) {
                    this._manualRotation = value;
                }
            }
        }

        SeldeVia.ScreenRotationEnum currentRotation {
            get {
                return this._currentRotation;
            }
            set {
                if (this._currentRotation != value) {
                    this._currentRotation = value;
                }
            }
        }

        /// <summary>
        /// The thread key depends on the current device ID, so it changes if _device changes.
        /// </summary>
        string doAirMirrorScreenshotThreadKey {
            get {
                return $"airmirror.{ this._device?.DeviceID }";
            }
        }

        /// <summary>
        /// Recreates the queue on demand, because CloseWindow sets the field to null.
        /// </summary>
        Queue<AirMirrorScreenshotArgs> queueOfScreenshot {
            get {
                if (this._queueOfScreenshot == null) {
                    this._queueOfScreenshot = new Queue<AirMirrorScreenshotArgs>();
                }
                return this._queueOfScreenshot;
            }

        }

        /// <summary>
        /// Worker loop that exits and clears the queue once closing starts or screen sharing stops.
        /// It handles one frame at a time, and only when no transfer is in progress and
        /// processingCount is zero. Otherwise it blocks until the event is set.
        /// </summary>
        void doAirMirrorScreenshot() {
            if (this._isWillClose) return;
            while (true) {
                if (_isWillClose || !_startScreensharing) {
                    this.queueOfScreenshot.Clear();
                    break;
                }

                // Interrupts and aborts are swallowed so the loop goes round again and rechecks
                // the exit flags. Other exceptions are logged and the loop continues.
                try {
                    if ((this.queueOfScreenshot.Count > 0) && !this._isTransScreenshot && processingCount <= 0) {
                        AirMirrorScreenshotArgs args = null;
                        this.queueOfScreenshot.TryDequeue(out args);
                        if (args != null) {
                            using (new NSAutoreleasePool()) {
                                doTransAirMirrorScreenshot(args, true);
                            }
                        }
                    } else {
                        _autoResetEvent.WaitOne();
                    }
                } catch (ThreadInterruptedException) {
                } catch (ThreadAbortException) {
                } catch (Exception ex) {
                    Log.Warning(ex, "doAirMirrorScreenshot");
                }
            }
        }

        /// <summary>
        /// The getter reports any negative stored value as zero.
        /// </summary>
        private int processingCount {
            get { return _processingCount < 0 ? 0 : _processingCount; }
            set {
                if (value < 0) {
                    this._processingCount = 0;
                }
                this._processingCount = value;
            }
        }
    }
}
