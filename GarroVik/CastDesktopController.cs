/*
 * Drives a window that starts a desktop cast to another device from a nine-digit share code, or
 * starts a one-to-many live session, and moves the user through input, connecting, failure and
 * hand-off pages. Each attempt stamps a millisecond run timestamp and publishes its device as the
 * shared AirSocket client. The controller then reacts to the shared AirSocket callback and drops
 * any event whose device or timestamp does not match the current attempt. Status, response and
 * failure events route into showConnectStatus, showResponseStatus or showConnectFail; a failure
 * tears down the device's pipe and rebuilds the failure page with its buttons. When screen capture
 * starts, openDocker shows a dock window and closes this one without closing the pipe, while the
 * code field's formatter keeps only digits and inserts dashes after the third and sixth digit.
 */
using System;
using Foundation;
using AppKit;
using SeldeVia;
using CoreGraphics;
using ObjCRuntime;
namespace GarroVik
{
    [Register("CastDesktopController")]
    public class CastDesktopController : NSWindowController,ICWindow
    {
        #region private fields

        /// <summary>
        /// Bit flags for the failure-page buttons. showFail ORs them into a mask, 3 by default for
        /// Back plus Retry, and also passes each flag to its button as the ActionCode that
        /// btnBack_Activated switches on. They must stay distinct powers of two, or the mask tests
        /// in showFail would match the wrong buttons.
        /// </summary>
        const int _cntBack = 1;
        const int _cntRetry = 2;
        const int _cntGotIt = 4;

        /// <summary>
        /// Backing field of currentView: the one page view attached to viewMain at a time, null
        /// until initControls shows viewInit.
        /// </summary>
        private NSView _currView;
        /// <summary>
        /// The shared socket taken in the parameterless constructor; its CallBack handler is
        /// removed both in window_OnWindowClose and in closeWindow.
        /// </summary>
        private AirSocket _airSocket;
        /// <summary>
        /// Built on the first history click and reused afterwards, so its single item's view and
        /// controller live as long as this window.
        /// </summary>
        private NSMenu _showHistoryMenu;
        /// <summary>
        /// One-way flag set by closeWindow; once true, socket events and timer callbacks are
        /// ignored and further close calls return at once.
        /// </summary>
        private bool _isCloseWindow;
        /// <summary>
        /// Millisecond Unix time stamped by each startShareDesktop or startLiving. Socket events
        /// and the timeout callback compare the device's RunTimestamp with it, so anything left
        /// over from an earlier attempt is dropped.
        /// </summary>
        private long _runTimestamp;
        /// <summary>
        /// True for a live session, false for a share-code cast. It selects which RTC service Back
        /// and Retry stop, which status and failure texts appear, and which images are shown.
        /// </summary>
        private bool _isLiving = false;
        /// <summary>
        /// One-shot 60 second timeout started when the status turns active; null when none is
        /// pending, which rf also checks before acting.
        /// </summary>
        private NSTimer _tmrConnect;

        #region Enums

        /// <summary>
        /// Failure kinds passed to showFail. A ShareDesktop_Fail event value is cast straight from
        /// a 16-bit number, so -3 becomes connectcode_error, while a number with no member here
        /// falls through to showFail's default invalid-code message.
        /// </summary>
        private enum ShareDesktopErrorEnum
        {
            network_fail = 0,
            offline = -1,
            params_error = -2,
            connectcode_error = -3,

            /// <summary>
            /// Members in this group are chosen by this controller itself when it maps socket
            /// events, response codes and the connect timeout.
            /// </summary>
            localOnly = -1000,
            refuse = -1001,
            maxConcurrent = -1002,
            timerout = -1003,
            userCancel = -1004,
            userNetworkFail = -1005,
            /// <summary>
            /// These codes are not assigned anywhere in this class; they reach showFail only
            /// through the numeric cast of a ShareDesktop_Fail value.
            /// </summary>
            unknow = 20001,
            tokenIdInvalid = 20002,
            createRoomFail = 20004,
        }

        #endregion

        #endregion
        /// <summary>
        /// Used by the runtime to wrap an existing native object; unlike the parameterless
        /// constructor, it does not subscribe to AirSocket events.
        /// </summary>
        public CastDesktopController(IntPtr handle) : base(handle)
        {
        }

        /// <summary>
        /// Used when the controller is unarchived from a coder; this path also leaves AirSocket
        /// events unsubscribed.
        /// </summary>
        [Export("initWithCoder:")]
        public CastDesktopController(NSCoder coder) : base(coder)
        {

        }

        /// <summary>
        /// Loads the CastDesktop nib. The handler is subscribed before any attempt starts, so it is
        /// only removed when the window closes or closeWindow runs.
        /// </summary>
        public CastDesktopController() : base("CastDesktop")
        {
            this._airSocket = AirSocket.Shares;

            this._airSocket.CallBack += airSocket_CallBack;
        }
        /// <summary>
        /// Each socket event passes four gates before any action: the window is still open, both
        /// the current device and the event device exist, Equals(e.Device, false) matches them, and
        /// the event device's RunTimestamp equals _runTimestamp. Any exception, such as a failed
        /// numeric conversion of e.Value, is logged here and not rethrown to the socket.
        /// </summary>
        private void airSocket_CallBack(object sender, AirEventArgs e)
        {
            Log.Debug("airSocket_CallBack->{0}", e.Type);
            if (_isCloseWindow)
                return;
            if (CurrentDevice == null || e.Device == null)
                return;
            if (CurrentDevice.Equals(e.Device, false) == false)
                return;
            if (e.Device.MirrorObject.RunTimestamp != _runTimestamp)
                return;
            try
            {
                switch (e.Type)
                {
                    // RtcIceConnectFail and RSHeartbeartDelay both count as a user network
                    // failure, and both send a cancel command before the pipe closes.
                    case AirMsgType.RtcIceConnectFail:
                    case AirMsgType.RSHeartbeartDelay:
                        this.showConnectFail(ShareDesktopErrorEnum.userNetworkFail, sendCancelCmd: true);
                        break;
                    // Marks the device as awaiting screen capture and records connect mode 1. A
                    // live cast opens the dock at once with value 1; a share-code cast waits for
                    // OnScreenCapture instead.
                    case AirMsgType.RtcIceConnected:
                        CurrentDevice.MirrorObject.Status = StatusEnum.screenCaptureRequest;
                        AirConfig.Shares.LastConnectMode = 1;
                        if (CurrentDevice.IsLiveCast)
                            openDocker(1);
                        break;
                    case AirMsgType.OnScreenCapture:
                        openDocker(e.Value);
                        break;
                    // A message equal to "remote" shows the localOnly text; any other or missing
                    // message shows userCancel. Neither case sends a cancel command to the device.
                    case AirMsgType.RtcUserDisconnected:
                        if (e.Msg != null && e.Msg.ToString().Compare("remote"))
                        {
                            this.showConnectFail(ShareDesktopErrorEnum.localOnly, sendCancelCmd: false);
                        }
                        else
                        {
                            this.showConnectFail(ShareDesktopErrorEnum.userCancel, sendCancelCmd: false);
                        }
                        break;
                    case AirMsgType.RtcIceDisconnected:
                        this.showConnectFail(ShareDesktopErrorEnum.network_fail, sendCancelCmd: true);
                        break;
                    case AirMsgType.RtcDisconnectedByNetwork:
                        this.showConnectFail(ShareDesktopErrorEnum.userNetworkFail, sendCancelCmd: true);
                        break;
                    case AirMsgType.RtcUserCancelConnect:
                        this.showConnectFail(ShareDesktopErrorEnum.userCancel, sendCancelCmd: true);
                        break;
                    // The value is converted to a 16-bit number and cast to ResponseCodeEnum. A
                    // null value is ignored, and a non-numeric value throws into the catch below.
                    case AirMsgType.ShareDesktopResponseStatus:
                        if (e.Value != null)
                        {
                            ResponseCodeEnum code = (ResponseCodeEnum)Convert.ToInt16(e.Value);
                            this.showResponseStatus(code);
                        }
                        break;
                    // The number is cast directly, so for example a value of 20002 shows the
                    // no-permission page with only a Back button.
                    case AirMsgType.ShareDesktop_Fail:
                        if (e.Value != null)
                        {
                            var c = Convert.ToInt16(e.Value);
                            this.showConnectFail((ShareDesktopErrorEnum)c, sendCancelCmd: true);
                        }
                        break;
                    // The status is read from the event device's mirror object, not from e.Value.
                    case AirMsgType.ShareDesktopConnectStatus:
                        this.showConnectStatus(e.Device.MirrorObject.Status);
                        break;
                    #region undo
                    // These events pass the filters above but take no action here.
                    case AirMsgType.RtcDisconnected:
                    case AirMsgType.RtcCantRecvImage:
                    case AirMsgType.RtcGetConfigFail:
                    case AirMsgType.RtcSetConfigFail:


                    case AirMsgType.ShareDesktop_Start:
                    case AirMsgType.ShareDesktop_Stop:
                    case AirMsgType.SourceLogout:
                        break;
                        #endregion
                }
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "CastDesktopController.airSocket_CallBack");
            }
        }


        #region override methods

        /// <summary>
        /// Sets up the window and its pages first, then the localized titles and the images, and
        /// attaches the button handlers last, after every control they touch has been configured.
        /// The autorelease pool releases temporary native objects created during setup.
        /// </summary>
        public override void AwakeFromNib()
        {
            base.AwakeFromNib();
            using (new NSAutoreleasePool())
            {
                initControls();
                InitControlTitles(ICWindowEventArgs.Empty);
                initControlImages();
                initControlActions();
            }
        }
        #endregion
        /// <summary>
        /// Hides the base Window property behind the nib's CastDesktop type; the cast throws if the
        /// nib's window is of another class.
        /// </summary>
        public new CastDesktop Window
        {
            get { return (CastDesktop)base.Window; }
        }

        /// <summary>
        /// Always reads the global AirSocket.Shares.ShareClicent. The start methods overwrite it,
        /// possibly with null, so every handler here sees whatever device was last published there.
        /// </summary>
        public AirDevice CurrentDevice
        {
            get
            {
                return AirSocket.Shares.ShareClicent;
            }
        }
        #region Not Use

        /// <summary>
        /// Members required by ICWindow. This window returns null or false for all of them except
        /// Url, which is only stored.
        /// </summary>
        public string Url { get; set; }
        public string Identify => null;

        public NSView View => null;

        public bool ShowPushFailedView => false;

        public NSWindowController WindowController => null;

        public NSViewController ViewController => null;

        #endregion
        #region private methods

        #region Init controls

        /// <summary>
        /// Back, Retry and Got it share a single handler, which dispatches on the ActionCode that
        /// showFail gives each button when it lays them out.
        /// </summary>
        private void initControlActions()
        {
            this.btnClearCode.Activated += btnClearCode_Activated;
            this.btnShowHistory.Activated += btnShowHistory_Activated;

            this.btnBack.Activated += btnBack_Activated;
            this.btnRetry.Activated += btnBack_Activated;
            this.btnKnow.Activated += btnBack_Activated;

            this.btnLiving.Activated += btnLiving_Activated;
            this.btnBackMain.Activated += btnBackMain_Activated;
            this.btnStartLive.Activated += btnStartLive_Activated;
        }

        /// <summary>
        /// A live session requires a logged-in user. With an empty user, a sheet explains this and
        /// nothing starts.
        /// </summary>
        private void btnStartLive_Activated(object sender, EventArgs e)
        {
            if (_airSocket.User.IsEmpty)
            {
                AirAlert alert = new AirAlert("", "Common_OK".LocalString(), "Main_UseNeedLogin_Tip".LocalString());
                alert.Alert.BeginSheetForResponse(this.Window, null);
                return;
            }
            this.startLiving();
        }

        private void btnBackMain_Activated(object sender, EventArgs e)
        {
            // Returns from the live page to the share-code page; the view switch refocuses the
            // field and refreshes the history buttons.
            this.currentView = this.viewInit;
        }

        private void btnLiving_Activated(object sender, EventArgs e)
        {
            this.currentView = this.viewLive;
        }

        /// <summary>
        /// Dispatches on the button's ActionCode. Back stops whichever RTC service the current mode
        /// started and returns to the live or init page. Retry stops that service and starts again.
        /// Got it closes the window together with its pipe.
        /// </summary>
        private void btnBack_Activated(object sender, EventArgs e)
        {
            var code = sender.ToObject<tbButton>().ActionCode;
            switch (code)
            {
                case _cntBack:
                    {
                        // Stop is called only while the service reports IsStarted. Living mode
                        // stops with an empty code; sharing mode stops with the code currently in
                        // the field.
                        if (_isLiving)
                        {
                            if (AirRTCLiving.Shares.IsStarted)
                                AirRTCLiving.Shares.Stop("");
                        }
                        else
                        {
                            if (AirRTCDaemon.Shares.IsStarted)
                                AirRTCDaemon.Shares.Stop(this.getShareCode);
                        }
                        TD.Shares.Collect(null, AirModelKey.ShareDesktop, AirModelKey.ClickShareBack);
                        if (_isLiving)
                            this.currentView = this.viewLive;
                        else
                            this.currentView = this.viewInit;
                    }
                    break;
                case _cntRetry:
                    {
                        if (_isLiving)
                        {
                            if (AirRTCLiving.Shares.IsStarted)
                                AirRTCLiving.Shares.Stop("");
                            // Retrying a live session restamps the run and goes back to the
                            // connecting page through startLiving.
                            this.startLiving();
                        }
                        else
                        {
                            if (AirRTCDaemon.Shares.IsStarted)
                                AirRTCDaemon.Shares.Stop(this.getShareCode);
                            // Retries a cast only when the field still holds exactly nine digits
                            // after spaces and dashes are stripped; otherwise the failure page
                            // stays up.
                            if (this.getShareCode.Length == 9)
                                this.startShareDesktop(this.getShareCode);
                        }
                        TD.Shares.Collect(null, AirModelKey.ShareDesktop, AirModelKey.ClickShareTry);

                    }
                    break;
                case _cntGotIt:
                    this.closeWindow(true);
                    break;

            }
        }

        /// <summary>
        /// Shows the saved share codes in a popup menu under the history button. The menu, its
        /// delegate and a CastShareHistoryController are built only once, and every click reloads
        /// the codes from AirConfig before the menu pops up.
        /// </summary>
        private void btnShowHistory_Activated(object sender, EventArgs e)
        {
            TD.Shares.Collect(null, AirModelKey.ShareDesktop, AirModelKey.ClickShareHistory);
            var btn = sender.ToObject<NSButton>();
            if (_showHistoryMenu == null)
            {
                var menudelegate = new tbNSMenuDelegate();
                // When the menu closes, the history view is recovered from the first item's view
                // and its controller receives UpdateMark(true).
                menudelegate.DidClose += (menu, args) =>
                {
                    if ((menu as NSMenu).Items.Length > 0)
                    {
                        var ls = (_showHistoryMenu.Items[0].View).ToObject<CastShareHistory>();
                        ls?.Controller.UpdateMark(true);
                    }
                };
                _showHistoryMenu = new NSMenu()
                {
                    Delegate = menudelegate
                };

                var item = new NSMenuItem();

                // The controller reports code 1 to clear every saved code, which also reruns the
                // history-button check with length 0. It reports code 0 with an entry to fill the
                // field in dashed form and cast that code. In both cases the menu closes
                // afterwards.
                var vc = new CastShareHistoryController((obj, code) =>
                {
                    if (code == 1)
                    {
                        AirConfig.Shares.ClearShareCode();
                        this.setShareCodeHistoryState(0);
                    }
                    else if (code == 0)
                    {
                        if(obj != null && obj.ShareCode.IsNotEmpty())
                        {
                            this.txtShareCode.StringValue = AirHelper.FormatShareCode(obj.ShareCode, "-");
                            this.startShareDesktop(obj.ShareCode);
                        }
                    }
                    if (_showHistoryMenu != null)
                        _showHistoryMenu.Close();
                });
                item.View = vc.View;

                _showHistoryMenu.AddItem(item);
            }
            // The list is reloaded on every popup, so codes saved by showResponseStatus since the
            // last popup appear.
            var itemview = _showHistoryMenu.Items[0].View;
            itemview.ToObject<CastShareHistory>().Controller.ReloadData(AirConfig.Shares.GetShareCodes());
            var viewframe = itemview.Frame;
            // Aligns the menu view's right edge with the button's right edge, 30 points lower,
            // then converts the point to window coordinates. For a button at x 400 with width 24
            // and a 300-wide view, x is 400 - 300 + 24 = 124, so the view spans 124 to 424.
            var toparent = btn.Superview.ConvertPointToView(new CGPoint(btn.Frame.X - viewframe.Width + btn.Frame.Width, (btn.Frame.Y - 30)), null);
            // PopUpContextMenu takes its location from an event, so a synthetic
            // application-defined event carries the computed point, the button's window number and
            // its graphics context.
            var popupEvent = NSEvent.OtherEvent(NSEventType.ApplicationDefined, toparent, 0, 0, btn.Window.WindowNumber, btn.Window.GraphicsContext, 15, 0, 0);
            NSMenu.PopUpContextMenu(_showHistoryMenu, popupEvent, this.btnShowHistory);
        }

        /// <summary>
        /// After the field is cleared, the history button shows again if any codes are saved.
        /// </summary>
        private void btnClearCode_Activated(object sender, EventArgs e)
        {
            TD.Shares.Collect(null, AirModelKey.ShareDesktop, AirModelKey.ClickClearShareCode);
            this.clearShareCode();
            this.setShareCodeHistoryState(0);
        }

        private void clearShareCode()
        {
            this.txtShareCode.StringValue = "";
        }
        /// <summary>
        /// Sets up the code field. A command hook flags deletes and handles Return, a
        /// key-equivalent hook flags paste, and a CustomTextFieldFormatter built with 11 sends
        /// every edit through txtShareCode_IsPartialStringValidEvent.
        /// </summary>
        private void inittxtShareCode()
        {
            this.clearShareCode();
            this.txtShareCode.TextColor = ThemeColor.BlackTextColor;
            // Runs for each editing command before the field performs it, and sets the flags that
            // the formatter callback reads for the edit that follows. Returning false leaves every
            // command, deletes and Return included, to normal handling.
            this.txtShareCode.DoCommandBySelector = (control, textView, commandSelector) =>
            {
                try
                {
                    var textfield = this.txtShareCode.ToObject<ActionTextField>();
                    textfield.Clear();
                    switch (commandSelector.Name)
                    {
                        case "deleteBackward:":
                        case "deleteForward:":
                            {
                                // Forward delete records the current selection; backward delete
                                // records the position one to the left, so a caret at 5 is
                                // recorded as 4.
                                if (commandSelector.Name == "deleteForward:")
                                {
                                    textfield.IsDeleteForward = true;
                                    textfield.CurrentRange = textfield.CurrentEditor.SelectedRange;
                                }
                                else
                                {
                                    textfield.IsDeleteBackward = true;
                                    textfield.CurrentRange = new NSRange(textfield.CurrentEditor.SelectedRange.Location - 1, 0);
                                }
                            }
                            break;
                        case "insertNewline:":
                            {
                                // Return starts a cast once at least nine digits remain after
                                // spaces and dashes are stripped, whereas the Enter path in
                                // txtShareCode_Activated requires exactly nine.
                                var code = textfield.StringValue.Replace(" ", "").Replace("-", "");
                                if (code.Length >= 9)
                                    this.startShareDesktop(code);
                            }
                            break;
                    }
                }

                catch (Exception ex)
                {
                    Log.Warning(ex, "txtSharingCode.DoCommandBySelector");
                }
                return false;
            };
            var fieldedite = this.txtShareCode.ToObject<ActionTextField>();
            // Paste is detected through key equivalents and Enter through the Activated event,
            // both raised by the ActionTextField behind this field.
            fieldedite.KeyEquivalentEvent += txtShareCode_KeyEquivalent;
            fieldedite.Activated += txtShareCode_Activated;
            // 11 matches the length of a nine-digit code with its two dashes, such as 123-456-789.
            var fmr = new CustomTextFieldFormatter(this.txtShareCode, 11);
            fmr.IsPartialStringValidEvent += txtShareCode_IsPartialStringValidEvent;
            this.txtShareCode.Formatter = fmr;
        }



        /// <summary>
        /// On Enter, starts a cast only with exactly nine digits, then updates the clear and
        /// history buttons for the stripped code's length, so an empty field still offers history.
        /// </summary>
        private void txtShareCode_Activated(object sender, tbNSEventArgs e)
        {
            if (e.EventType == EventTypeEnum.Enter)
            {
                var code = (sender as NSTextField).StringValue.Replace(" ", "").Replace("-", "");
                if (code.Length == 9)
                    this.startShareDesktop(code);
                this.setShareCodeHistoryState(code.Length);
            }
        }

        /// <summary>
        /// 通过共享码，建立webrtc连接
        /// </summary>
        /// <param name="shareCode"></param>
        private void startShareDesktop(string shareCode)
        {
            // Switches to sharing mode before the code is checked, so Back and Retry on any later
            // failure act on the daemon service.
            this._isLiving = false;
            // A code equal to the TargetID of _airSocket.CastClient is rejected with a wrong-code
            // sheet before any timestamp or view changes.
            if (shareCode.Compare(this._airSocket.CastClient.TargetID))
            {
                var alert = new AirAlert(SeldeVia.Common.App_Name, "Common_OK".LocalString(), "Cast_PCcast_WrongCode".LocalString());
                alert.Alert.BeginSheetForResponse(this.Window, null);

                return;
            }

            // The new timestamp is set before the view switch and the connect call, so events from
            // any earlier attempt already fail the filter in airSocket_CallBack.
            this._runTimestamp = DateTimeHelper.CurrentUnixMilliseconds;
            Log.Information("startShareDesktop->shareCode={0},runTimestamp={1}", shareCode, this._runTimestamp);

            // Switching views here already shows the connecting text through
            // showConnectStatus(connected).
            this.currentView = this.viewConnect;

            AirWatch watch = new AirWatch();
            watch.Start();
            // ShareDesktop runs synchronously on this thread, and its duration is logged. Its
            // result may be null, and a null result is still published as ShareClicent.
            var device = AirSocket.Shares.ShareDesktop(shareCode, _runTimestamp);
            watch.Finish();
            Log.Information("startShareDesktop connect use time = {0}", watch.TotalSeconds);
            if (device != null)
                device.Remark = AirConfig.Shares.GetShareCode(shareCode)?.Remark ?? "";
            AirSocket.Shares.ShareClicent = device;
            if (device != null)
            {
                // The microphone state is set on the mirror object before OnStart receives the
                // pcCast feature type and the run timestamp.
                device.MirrorObject.MicrophoneStatusIsOk = AirHelper.CheckMicrophoneState();
                device.MirrorObject.OnStart(AirFeatureTypeEnum.pcCast, _runTimestamp);
            }
        }

        /// <summary>
        /// Follows the same flow as startShareDesktop without a code: it sets living mode, stamps a
        /// new run, shows the connecting page, publishes the device returned by StartLiving and
        /// starts it with the same pcCast feature type. There is no TargetID check or history
        /// remark.
        /// </summary>
        private void startLiving()
        {
            this._isLiving = true;
            this._runTimestamp = DateTimeHelper.CurrentUnixMilliseconds;

            Log.Information("startLiving->runTimestamp={0}", this._runTimestamp);
            this.currentView = this.viewConnect;
            var device = AirSocket.Shares.StartLiving(_runTimestamp);
            AirSocket.Shares.ShareClicent = device;
            if (device != null)
            {
                device.MirrorObject.MicrophoneStatusIsOk = AirHelper.CheckMicrophoneState();
                device.MirrorObject.OnStart(AirFeatureTypeEnum.pcCast, _runTimestamp);
            }
        }



        /// <summary>
        /// Marks the field as pasting when a key equivalent arrives with the upper modifier bits
        /// equal to the checked value and the character "v". Any additional modifier within those
        /// bits makes the test fail. Returning false lets the key equivalent proceed normally.
        /// </summary>
        private bool txtShareCode_KeyEquivalent(Object sender, NSEvent theEvent)
        {
            try
            {
                if(((long)theEvent.ModifierFlags & 0xFFFF0000) == 1048576)
                {
                    var str = theEvent.CharactersIgnoringModifiers;
                    if(str == "v")
                    {
                        this.txtShareCode.ToObject<ActionTextField>().IsPaste = true;
                    }
                }
            }catch(Exception ex)
            {
                Log.Warning(ex, "txtSharingCode_KeyEquivalent");
            }
            return false;
        }
        /// <summary>
        /// Rewrites each proposed edit into digits with a dash after the third and the sixth digit,
        /// and records where the caret should go. It first adjusts deletes at a dash position (3 or
        /// 7), then strips separators, drops non-digits, reinserts the dashes and clips to
        /// MaxLength. Returning true accepts partialString as proposed; returning false hands back
        /// the corrected text in newString.
        /// </summary>
        private bool txtShareCode_IsPartialStringValidEvent(CustomTextFieldFormatter formatter, string partialString, out string newString)
        {
            var textField = this.txtShareCode.ToObject<ActionTextField>();
            var currentstring = this.txtShareCode.StringValue;
            var currentRange = this.txtShareCode.CurrentEditor.SelectedRange;
            var hascorrection = false;
            newString = "";
            try
            {
                if (textField.IsDeleteForward)
                {
                    // A forward delete at a dash position has already removed the dash from
                    // partialString, so the character now at that index, the next digit, is
                    // removed as well. With 123-456-789 and the caret at 3, the proposal
                    // 123456-789 becomes 12356-789, which reformats to 123-567-89.
                    if(currentRange.Location == 3 || currentRange.Location == 7)
                    {
                        partialString = partialString.Substring(0, (int)currentRange.Location) + (partialString.Length > (int)currentRange.Location ? partialString.Substring((int)currentRange.Location + 1) : "");
                        hascorrection = true;
                    }
                }else if (textField.IsDeleteBackward)
                {
                    // A backward delete at a dash position rebuilds the same text from its two
                    // halves and only marks it as corrected, so the reformatted string is returned
                    // through newString.
                    if (currentRange.Location == 3 || currentRange.Location == 7)
                    {
                        partialString = partialString.Substring(0, (int)currentRange.Location) + (partialString.Length > (int)currentRange.Location ? partialString.Substring((int)currentRange.Location) : "");
                        hascorrection = true;
                    }
                }
                
            }
            catch(Exception ex)
            {
                // Substring throws when the proposal is shorter than the caret location; the
                // exception is logged and formatting continues with the unadjusted text.
                Log.Warning(ex, "txtSharingCode_IsPartialStringValidEvent");
            }
            // Stripping separators first means already formatted text reformats to itself: feeding
            // 123-456-789 back in yields 123-456-789.
            partialString = partialString.Replace(" ", "").Replace("-", "");
            foreach (Char c in partialString)
            {
                // Any non-digit, such as a letter, is dropped and forces the corrected path.
                if ("0123456789".IndexOf(c) >= 0)
                    newString += c;
                else
                    hascorrection = true;
            }
            partialString = newString;
            newString = "";
            // After stripping, index 3 can never hold a space, so any text longer than three
            // digits gets a dash there and counts as corrected; 1234 becomes 123-4.
            if (partialString.Length > 3 && partialString[3] != ' ')
            {
                partialString = partialString.Substring(0, 3) + "-" + (partialString.Length > 3 ? partialString.Substring(3) : "");
                hascorrection = true;
            }
            // Once the first dash is in place, index 7 sits after the sixth digit; 1234567 becomes
            // 123-4567 and then 123-456-7.
            if (partialString.Length > 7 && partialString[7] != ' ')
            {
                partialString = partialString.Substring(0, 7) + "-" + partialString.Substring(7).Replace(" ", "").Replace("-", "");
                hascorrection = true;
            }

            // Caret bookkeeping for the edit. At a dash position, a forward delete records one
            // step right, a backward delete one step left, and typing two steps right to pass the
            // inserted dash. Paste and plain typing elsewhere are handled in the branches below.
            if(currentRange.Location == 3 || currentRange.Location == 7)
            {
                if (textField.IsDeleteForward)
                {
                    textField.CurrentRange = new NSRange(currentRange.Location + 1, 0);
                }
                else if (textField.IsDeleteBackward)
                {
                    textField.CurrentRange = new NSRange(currentRange.Location - 1, 0);
                }
                else
                {
                    textField.CurrentRange = new NSRange(currentRange.Location + 2, 0);
                }
            }else if(textField.IsPaste)
            {
                //复制
                if(currentstring.IsEmpty() || currentRange.Length == formatter.MaxLength)
                {
                    // A paste into an empty field, or over a selection as long as MaxLength,
                    // records MaxLength. A paste over a partial selection records the selection's
                    // end. Any other paste records MaxLength as well.
                    textField.CurrentRange = new NSRange(formatter.MaxLength, 0);
                }else if(currentstring.IsNotEmpty() && currentRange.Length > 0)
                {
                    textField.CurrentRange = new NSRange(currentRange.Location + currentRange.Length, 0);
                }
                else
                {
                    textField.CurrentRange = new NSRange(formatter.MaxLength, 0);
                }
            }else if(textField.IsDeleteForward == false && textField.IsDeleteBackward == false)
            {
                //用户输入
                textField.CurrentRange = new NSRange(currentRange.Location + 1, 0);
            }

            // Corrected text is clipped to MaxLength. A pasted 1234567890 formats to 123-456-7890
            // and, with a MaxLength of 11, is clipped to 123-456-789.
            if (hascorrection)
            {
                if (partialString.Length > formatter.MaxLength)
                {
                    newString = partialString.Substring(0, formatter.MaxLength);
                }
                else
                {
                    newString = partialString;
                }
                return false;
            }
            else if (partialString.Length > formatter.MaxLength)
            {
                newString = partialString.Substring(0, formatter.MaxLength);
                return false;
            }

            // Reaching here means no correction was needed, which after dash insertion leaves at
            // most three plain digits, accepted as typed.
            return true;
        }
        /// <summary>
        /// Assigns the static page images and removes the illustration view from its superview.
        /// </summary>
        private void initControlImages()
        {
            this.imgInit.Image = "cast_ptop_share_screen.tiff".LocalImage();
            this.imgConnect.Image = "cast_ptop_compurter_link.png".LocalImage();
            this.imgConnectLink.Image = "gif_connect".LocalGifImage();
            this.imgLiving.Image = "cast_live_one_to_many.tiff".LocalImage();
            this.imgillustration.RemoveFromSuperview();
        }


        /// <summary>
        /// Makes the clear button image-only, with hover, normal and disabled images, and gives it
        /// the history button's frame. The two buttons share one spot, and setShareCodeHistoryState
        /// never shows both at once.
        /// </summary>
        private void setbtnClearCode()
        {
            var btn = this.btnClearCode as tbSpecialButton;
            btn.AllowMouseDownBackground = false;
            btn.AllowMouseHoverBackground = false;
            btn.MouseHoverImage = ResourcesHelper.GetImage("cast_ptop_close_hover.png");
            btn.MouseExitImage = ResourcesHelper.GetImage("cast_ptop_close_nor.png");
            btn.DisabledImage = "cast_ptop_close_dis.png".LocalImage();
            btn.NeedsDisplay = true;
            btn.Frame = this.btnShowHistory.Frame;
        }

        /// <summary>
        /// Maps the device's reply to a share request. Open saves the code to history under the
        /// device's TargetID, name and DeviceID, then shows the connecting text with the device's
        /// display name. None, timedout and occupied all show refuse. Response codes not listed are
        /// ignored, and none of these failures sends a cancel command.
        /// </summary>
        private void showResponseStatus(ResponseCodeEnum status)
        {
            switch (status)
            {
                case ResponseCodeEnum.open:
                    {
                        AirConfig.Shares.WriteShareCode(this.CurrentDevice.TargetID, this.CurrentDevice.Name, this.CurrentDevice.DeviceID);
                        this.setlblConnect("Cast_Message_Connecting".LocalString(), this.CurrentDevice.DisplayName);
                    }
                    break;
                case ResponseCodeEnum.none:
                case ResponseCodeEnum.timedout:
                    this.showConnectFail(ShareDesktopErrorEnum.refuse, sendCancelCmd: false);
                    break;
                case ResponseCodeEnum.localOnly:
                    this.showConnectFail(ShareDesktopErrorEnum.localOnly, sendCancelCmd: false);
                    break;
                case ResponseCodeEnum.maxConcurrent:
                    this.showConnectFail(ShareDesktopErrorEnum.maxConcurrent, sendCancelCmd: false);
                    break;
                case ResponseCodeEnum.occupied:
                    this.showConnectFail(ShareDesktopErrorEnum.refuse, sendCancelCmd: false);
                    break;
            }
        }

        /// <summary>
        /// Updates the connecting page for a mirror status. Fail and offline end on the failure
        /// page, and offline returns before the image update. Connected shows a creating or server
        /// text depending on the mode. Active shows the waiting text and starts the 60 second
        /// timeout. ConnectAccept asks AirRTCDaemon to link WebRTC for the current device.
        /// </summary>
        private void showConnectStatus(StatusEnum status)
        {
            string msg = "";
            Log.Debug("showConnectStatus->{0}", status);
            switch (status)
            {
                case StatusEnum.fail:
                    this.showConnectFail(ShareDesktopErrorEnum.network_fail, sendCancelCmd: true);
                    break;
                case StatusEnum.initial:
                    break;
                case StatusEnum.connected:
                    {
                        if (this._isLiving)
                            msg = "Cast_PClive_Creating".LocalString();
                        else
                            msg = "Common_connect_to_server".LocalString();
                    }
                    break;
                case StatusEnum.screenCaptureRequest:
                    break;
                case StatusEnum.active:
                    msg = "Cast_PCcast_Waiting".LocalString();
                    // Only the active status arms the timeout; rf fails the attempt if the status
                    // is still active when it fires.
                    this.startConnectTimer();
                    break;
                case StatusEnum.disconnected:
                    break;
                case StatusEnum.offline:
                    this.showConnectFail(ShareDesktopErrorEnum.offline, sendCancelCmd: true);
                    return;
                case StatusEnum.connectAccept:
                    AirRTCDaemon.Shares.LinkWebRTC(this.CurrentDevice);
                    break;

            }
            // When no message applies, the label keeps its previous text; the connect image is
            // still reset for the current mode.
            if (msg.IsNotEmpty())
                this.setlblConnect(msg, "");
            if (this._isLiving)
                this.imgConnect.Image = "cast_live_create_live.png".LocalImage();
            else
                this.imgConnect.Image = "cast_ptop_compurter_link.png".LocalImage();
        }

        /// <summary>
        /// Hands the session over to a dock window and closes this one, re-posting itself to the
        /// main thread when called from another thread. Value 1 comes from RtcIceConnected for live
        /// casts; OnScreenCapture passes its own event value through.
        /// </summary>
        private void openDocker(object value)
        {
            if (!NSThread.IsMain)
            {
                this.BeginInvokeOnMainThread(() =>
                {
                    this.openDocker(value);
                }); ;
                return;
            }
            try
            {
                // The dock window is created for the current device. For a live cast, the stream
                // also starts, and its callback raises LiveTimeChanged through the socket.
                CurrentDevice?.MirrorObject.OnScreenshotCapture();
                // 新建悬浮按钮 
                var wc = new DockWindowController(this.CurrentDevice);
                wc.ShowWindow(null);
                if (CurrentDevice.IsLiveCast)
                {
                    CurrentDevice.LivingStream.StartLive(() =>
                    {
                        this._airSocket.OnCallBack(AirMsgType.LiveTimeChanged, CurrentDevice, "openDocker", null);
                    });
                }
            }catch(Exception ex)
            {
                Log.Warning(ex, "openDocker");
            }
            // For value 1 on a live cast, a one-shot timer sends the start broadcast after a
            // delay: 6 seconds for a PC whose AppVersion converts to below 1130, and 1 second
            // otherwise. A PC at 1129 waits 6 seconds; one at 1130 waits 1.
            if (value != null && Convert.ToInt16(value) == 1)
            {
                if (CurrentDevice.IsLiveCast)
                {
                    var av = (AirDevice_Extensions.IsPC(CurrentDevice) ? ((CurrentDevice.AppVersion.ToInt32() < 1130) ? 6 : 1) : 1);
                    NSTimer.CreateScheduledTimer(av, (obj) =>
                    {
                        this.CurrentDevice?.PipeWebSocket.SendRemoteSupportBroadcast(BroadcastEnum.Start, "", "openDocker");                       
                    });
                }
            }

            // closePipe is false here, so the device's pipe stays open for the delayed broadcast
            // and the dock window.
            closeWindow(false);
        }

        /// <summary>
        /// The timer is created on the main thread, so it is scheduled on the main run loop; rf
        /// checks the status when it fires after 60 seconds.
        /// </summary>
        private void startConnectTimer()
        {
            Log.Information("startConnectTimer->{0}", this.CurrentDevice?.Info ?? "");
            this.BeginInvokeOnMainThread(() =>
            {
                this._tmrConnect = NSTimer.CreateScheduledTimer(60, rf);
            });
        }

        /// <summary>
        /// Invalidates and forgets the pending timer; with no timer pending it does nothing.
        /// </summary>
        private void stopConnectTimer()
        {
            if (this._tmrConnect != null)
            {
                this._tmrConnect?.Invalidate();
                this._tmrConnect = null;
            }

        }
        /// <summary>
        /// Acts only from the connecting page, or from the failure page when refresh is true, so a
        /// failure that arrives after the user has left, or while a failure is already shown, does
        /// nothing. Otherwise it raises ShareDesktop_Fail, closes the pipe (sending a cancel only
        /// when asked), stops the timeout and builds the failure page.
        /// </summary>
        private void showConnectFail(ShareDesktopErrorEnum code,bool refresh = false,bool sendCancelCmd = true)
        {

            if (this.currentView == this.viewConnect || (this.currentView == this.viewFail && refresh))
            {
                try
                {
                    // The code is sent by its member name, for example "timerout", not by its
                    // number.
                    AirSocket.Shares.OnCallBack(AirMsgType.ShareDesktop_Fail, code.ToString());
                    this.closePipeWebsocket(sendCancelCmd);

                    this.stopConnectTimer();
                    this.showFail(code);
                }catch(Exception ex)
                {
                    Log.Warning(ex, "showConnectFail");
                }
            }
        }

        /// <summary>
        /// Builds the failure page on the main thread. It picks the message, the button titles, the
        /// image and the image's top offset, then lays out the image, the text and the buttons.
        /// Titles are split on "|" and consumed in the order Retry, Back, Got it, so "Retry|Back"
        /// gives the first title to Retry.
        /// </summary>
        private void showFail(ShareDesktopErrorEnum code)
        {
            if (!NSThread.IsMain)
            {
                this.BeginInvokeOnMainThread(() =>
                {
                    this.showFail(code);
                });
            }
            else
            {
                var message = "";
                var buttons = "";
                var imgname = "cast_ptop_compurter_link_dis.tiff";
                // The default mask is Back plus Retry, 3. Cases narrow it: network_fail keeps
                // Retry alone, tokenIdInvalid keeps Back alone, and localOnly, userCancel and
                // maxConcurrent use Got it.
                var cntButton = _cntBack | _cntRetry;
                // Distance of the image's top edge from the top of the failure page: 84 by
                // default, 49 for the broken-network image.
                nfloat imgoffsety = (nfloat)84;
                switch (code)
                {
                    case ShareDesktopErrorEnum.unknow:
                        //未知错误
                        message = "@未知错误";
                        buttons = "Common_Retry".LocalString() + "|" + "Common_Back".LocalString();
                        break;
                    case ShareDesktopErrorEnum.tokenIdInvalid:
                        //用户权限有问题
                        message = "@无直播权限";
                        buttons = "Common_Back".LocalString();
                        cntButton = _cntBack;
                        break;
                    case ShareDesktopErrorEnum.createRoomFail:
                        message = "@创建房间异常";
                        buttons = "Common_Retry".LocalString() + "|" + "Common_Back".LocalString();
                        break;
                    case ShareDesktopErrorEnum.network_fail:
                        imgoffsety = 49;
                        imgname = "cast_ptop_brokennet.tiff";
                        if (this._isLiving)
                            message = "Cast_PClive_Fail".LocalString();
                        else
                            message = "Cast_PCcast_Fail".LocalString();
                        buttons = "Common_reconnect".LocalString();
                        cntButton = _cntRetry;
                        break;
                    case ShareDesktopErrorEnum.offline:
                        if (this._isLiving)
                        {
                            imgoffsety = 49;
                            imgname = "cast_ptop_brokennet.tiff";
                            message = "Cast_PClive_Fail".LocalString();
                        }
                        else
                        {
                            message = "Cast_PCcast_Error".LocalString();
                        }
                        buttons = "Common_Retry".LocalString() + "|" + "Common_Back".LocalString();
                        break;
                    case ShareDesktopErrorEnum.params_error:
                        message = "SOS_Connect_MissCode_Text".LocalString();
                        buttons = "Common_Retry".LocalString() + "|" + "Common_Back".LocalString();
                        break;
                    case ShareDesktopErrorEnum.connectcode_error:
                        message = "Cast_PCcast_Error".LocalString();
                        buttons = "Common_Retry".LocalString() + "|" + "Common_Back".LocalString();
                        break;
                    case ShareDesktopErrorEnum.localOnly:
                        buttons = "Common_gotit_tip".LocalString();
                        cntButton = _cntGotIt;
                        message = "Remote_Connect_Support_Cancel".LocalString();
                        break;
                    case ShareDesktopErrorEnum.userCancel:
                        buttons = "Common_gotit_tip".LocalString();
                        cntButton = _cntGotIt;
                        message = "rs_connect_support_cancel".LocalString();
                        break;
                    case ShareDesktopErrorEnum.userNetworkFail:
                        buttons = "Common_Retry".LocalString() + "|" + "Common_Back".LocalString();
                        message = "rs_common_rsnetworkissue_tips".LocalString();
                        break;
                    case ShareDesktopErrorEnum.maxConcurrent:
                        message = "common_client_connection_limit".LocalString();
                        cntButton = _cntGotIt;
                        buttons = "Common_gotit_tip".LocalString();
                        break;
                    case ShareDesktopErrorEnum.timerout:
                        message = "Cast_PCcast_Error".LocalString();
                        buttons = "Common_Retry".LocalString() + "|" + "Common_Back".LocalString();
                        break;
                    case ShareDesktopErrorEnum.refuse:
                        message = "Cast_PCcast_Rejected".LocalString();
                        buttons = "Common_Retry".LocalString() + "|" + "Common_Back".LocalString();
                        break;
                    default:
                        message = "SOS_Connect_InvalidCode".LocalString();
                        buttons = "Common_Retry".LocalString() + "|" + "Common_Back".LocalString();
                        break;

                }
                // Only connectcode_error and offline pass their numeric code, -3 or -1, to
                // TD.Shares.Collect.
                if(code == ShareDesktopErrorEnum.connectcode_error || code == ShareDesktopErrorEnum.offline)
                {
                    TD.Shares.Collect(null, AirModelKey.ShareDesktop, AirModelKey.ShareCondition, ((int)code).ToString());
                }
                // Buttons from an earlier failure are detached before the page is rebuilt, so only
                // the buttons in this mask remain.
                this.clearButtons();
                this.currentView = this.viewFail;

                var fr = this.viewFail.Frame;

                var img = imgname.LocalImage();
                this.imgFail.Image = img;
                var imgsize = img.Size;
                // Centres the image horizontally and places its top edge imgoffsety below the top
                // of the page. A 100-high image on a 350-high page with offset 84 sits at y 350 -
                // 100 - 84 = 166.
                this.imgFail.Frame = new CGRect((fr.Width - imgsize.Width) / 2, fr.Height - imgsize.Height - imgoffsety, imgsize.Width, imgsize.Height).ToInt();
                this.lblFail.SetAttribute(message, ThemeColor.GrayTextColor, ThemeFont.SystemFontOfSize(14), NSLineBreakMode.ByWordWrapping, 4, NSTextAlignment.Center);

                // The message wraps to the page width less 108, centred, and sits 30 points below
                // the image.
                var w = fr.Width - 108;
                var xt = this.lblFail.TextBounds(w);
                this.lblFail.Frame = new CGRect((fr.Width - w) / 2, this.imgFail.Frame.Y - xt.Height - 30, w, xt.Height).ToInt();

                //btn前面显示的位置
                nfloat buttonX = fr.Width;


                // cntitem indexes both the title array and the spacing argument: the first button
                // placed gets 20 and later ones get 14. buttonX moves to each placed button's left
                // edge, so the next button is placed from there.
                int cntitem = 0;
                var menuHeight = (nfloat)28;
                var menuTop = (nfloat)18;
                var cnames = buttons.Split('|');
                if ((cntButton & _cntRetry) == _cntRetry)
                {
                    this.viewFail.AddSubview(this.btnRetry);
                    this.btnRetry.ToObject<tbButton>().ToGreenStyle(cnames[cntitem], buttonX, menuTop, menuHeight, cntitem > 0 ? 14 : 20, _cntRetry, 76f, 0f);
                    buttonX = this.btnRetry.Frame.Left;

                    cntitem++;
                }
                if ((cntButton & _cntBack) == _cntBack)
                {
                    this.viewFail.AddSubview(this.btnBack);
                    this.btnBack.ToObject<tbButton>().ToGrayStyle(cnames[cntitem], buttonX, menuTop, menuHeight, cntitem > 0 ? 14 : 20, _cntBack, 76f, 0f);
                    buttonX = this.btnBack.Frame.Left;

                    cntitem++;
                }
                if ((cntButton & _cntGotIt) == _cntGotIt)
                {
                    this.viewFail.AddSubview(this.btnKnow);
                    this.btnKnow.ToObject<tbButton>().ToGreenStyle(cnames[cntitem], buttonX, menuTop, menuHeight, cntitem > 0 ? 14 : 20, _cntGotIt, 76f, 0f);
                    buttonX = this.btnKnow.Frame.Left;

                    cntitem++;
                }
            }
        }

        /// <summary>
        /// Detaches all three failure buttons; showFail re-adds only the ones its mask selects.
        /// </summary>
        private void clearButtons()
        {
            this.btnKnow.RemoveFromSuperview();
            this.btnBack.RemoveFromSuperview();
            this.btnRetry.RemoveFromSuperview();
        }
        /// <summary>
        /// Gives the history button the same image-only styling as the clear button, using the
        /// history images.
        /// </summary>
        private void setbtnShowHistory()
        {
            var btn = this.btnShowHistory as tbSpecialButton;
            btn.AllowMouseDownBackground = false;
            btn.AllowMouseHoverBackground = false;
            btn.MouseHoverImage = ResourcesHelper.GetImage("cast_ptop_history_hover.png");
            btn.MouseExitImage = ResourcesHelper.GetImage("cast_ptop_history_nor.png");
            btn.DisabledImage = "cast_ptop_history_dis.png".LocalImage();
            btn.NeedsDisplay = true;
        }
        /// <summary>
        /// Configures the window, sets its content to 560 by 350, hides the minimize and zoom
        /// buttons, routes the close button to btnClose_Activated and installs viewMain as the
        /// title view. It then shows the init page and lays out the code field and description.
        /// </summary>
        private void initControls()
        {
            var screenRect = this.Window.Frame;

            var window = this.Window;

            nfloat titleHeight = window.TitleHeight();

            window.AcceptsMouseMovedEvents = true;
            window.HasShadow = true;
            window.IsOpaque = false;
            window.MovableByWindowBackground = true;
            window.Delegate = new TBWindowDelegate(0) { };
            window.Title = "";
            this.Window.Identifier = "shareDesktop";
            window.ReleasedWhenClosed = true;

            this.Window.SetContentSize(new CGSize((nfloat)560, (nfloat)350));

            this.ShouldCascadeWindows = false;

            //新版最小化以及最大化是禁用
            window.StandWindowButtonHide(NSWindowButton.MiniaturizeButton);
            window.StandWindowButtonHide(NSWindowButton.ZoomButton);

            window.StandWindowButtonHide(NSWindowButton.CloseButton, btnClose_Activated);

            //新建view
            this.viewMain.SetFrameSize(new CGSize(window.ContentView.Frame.Size.Width, window.ContentView.Frame.Size.Height + titleHeight));
            // viewMain is sized to the content area plus the title height and placed at the
            // origin, so pages added to it cover the title bar area as well.
            this.viewMain.SetFrameOrigin(CGPoint.Empty);
            var view = this.viewMain.ToObject<TBTitleView>();
            view.BackgroundColor = ThemeColor.WhiteColor;
            view.CornerRadius = 4;
            view.DrawLeftBar = false;
            view.DrawGarroVikLogo = false;
            view.DrawTitleBar = false;
            view.StandWindowButtons = StandWindowButtonEnum.Close;
            this.Window.SetTitleView(view, true);

            // Removes the socket subscription however the window is closed.
            this.Window.OnWindowClose += window_OnWindowClose;

            setbtnClearCode();
            setbtnShowHistory();
            setbtnLiving();
            //设置颜色
            this.lblConnect.TextColor = ThemeColor.BlackTextColor;
            this.lblInitTitle.TextColor = ThemeColor.BlackTextColor;

            // Showing viewInit here focuses the code field before inittxtShareCode configures it.
            currentView = this.viewInit;

            this.setShareCodeHistoryState(0);
            inittxtInitDescript(titleHeight);
            inittxtShareCode();
            this.lblLiveDescription.TextColor = ThemeColor.BlackTextColor;
        }

        /// <summary>
        /// The clear button shows whenever the field has text. The history button and its line
        /// appear only when the field is empty and AirConfig reports saved codes.
        /// </summary>
        private void setShareCodeHistoryState(int codeLength)
        {
            this.btnClearCode.Hidden = codeLength == 0;
            if(codeLength == 0)
            {
                this.btnShowHistory.Hidden = !AirConfig.Shares.ExistsShareCode;
                this.lineHistory.Hidden = !AirConfig.Shares.ExistsShareCode;
            }
            else
            {
                this.btnShowHistory.Hidden = true;
                this.lineHistory.Hidden = true;
            }
        }
        /// <summary>
        /// Fills the description text view with localized text whose link nodes open
        /// UrlGarroVikCastHome, formatted with the filtered language name, or UrlWebCast. It then
        /// sizes the scroll view, places the inputs and the live button below it, and grows the
        /// window if too little space remains.
        /// </summary>
        private void inittxtInitDescript(nfloat titleheight)
        {
           
            this.txtInitDescript.SetLinkTextForeColor(ThemeColor.GreenColor);
            this.txtInitDescript.BackgroundColor = ThemeColor.WhiteColor;
            this.txtInitDescript.TextColor = ThemeColor.GrayTextColor;
            this.txtInitDescript.AutomaticDataDetectionEnabled = true;
            var textDelegate = new TBTextViewDelegate(this.txtInitDescript);
            textDelegate.CustomLinkAction += (sender, e) =>
            {
                try
                {
                    var node = e.CellNode;
                    // Link clicks dispatch on the node key "link" or "web_link"; any other key is
                    // ignored.
                    if (node.Key.Compare("link"))
                    {
                        TD.Shares.Collect(this.CurrentDevice, AirModelKey.ShareDesktop, AirModelKey.ClickGarroVikCast);
                        AirHelper.OpenUrl(string.Format(AirSetting.UrlGarroVikCastHome, AirConfig.Shares.FilterLanguageName));
                    }
                    else if (node.Key.Compare("web_link"))
                    {
                        TD.Shares.Collect(this.CurrentDevice, AirModelKey.ShareDesktop, AirModelKey.ClickGotoWebCast);
                        AirHelper.OpenUrl(AirSetting.UrlWebCast);
                    }
                }catch(Exception ex)
                {
                    Log.Warning(ex, "inittxtInitDescript.CustomLinkAction");
                }
            };
            this.txtInitDescript.SetParagraphStyle(4, NSTextAlignment.Left, null, null, 14, true);
            this.txtInitDescript.CreateAttributes("Cast_PCcast_Content".LocalString());


            var viewframe = this.viewInit.Frame;
            //setting scrollview
            var scrollView = this.txtInitDescript.Superview.Superview as NSScrollView;
            // The scroll view is two levels up from the text view, above its clip view. It takes
            // the page width less 106, the text is fitted to its height, and the scroll view is
            // centred 3 points left of middle, 14 points below the title.
            scrollView.SetFrameSize(new CGSize(viewframe.Width - 106, scrollView.Frame.Height));
            this.txtInitDescript.ToObject<tbTextView>().FitHeight();
            scrollView.SetFrameOrigin(new CGPoint((viewframe.Width - scrollView.Frame.Width) / 2 - 3, this.lblInitTitle.Frame.Y - scrollView.Frame.Height - 14).ToInt());
            // Keeps at least 72 points below the inputs, which sit 22 points under the text. With
            // the scroll view at y 150 and inputs 80 high, the gap is 48, so the window content
            // grows by 24.
            if (scrollView.Frame.Y - this.viewInputs.Frame.Height - 22 < 72)
            {
                var dy = 72 - (scrollView.Frame.Y - this.viewInputs.Frame.Height - 22);
                this.Window.SetContentSize(new CGSize(viewframe.Width, viewframe.Height + dy));
            }

            
            // viewframe still holds the size read before any growth, so the page height is taken
            // from the window frame less the title height.
            this.viewInit.Frame = new CGRect(0, 0, viewframe.Width, this.Window.Frame.Height - titleheight);
            this.viewInputs.SetFrameOrigin(new CGPoint(this.viewInputs.Frame.Left, scrollView.Frame.Y - this.viewInputs.Frame.Height - 22));
            // Centres the live button horizontally, and vertically in the space between the page
            // bottom and the inputs.
            this.btnLiving.Frame = new CGRect((viewframe.Width - this.btnLiving.Frame.Width) / 2, (this.viewInputs.Frame.Y - this.btnLiving.Frame.Height) / 2,this.btnLiving.Frame.Width,this.btnLiving.Frame.Height).ToInt();

        }

        /// <summary>
        /// Sizes the live button to its localized title plus 14 points and styles it green with a
        /// thin 13 point font.
        /// </summary>
        private void setbtnLiving()
        {
            var btn = this.btnLiving.ToObject<tbFlatButton>();
            btn.Title = "Cast_PClive_Btn".LocalString();
            var titleSize = btn.TitleSize;
            btn.SetFrameSize(new CGSize(titleSize.Width + 14, btn.Frame.Height).ToInt());

            var bgcolor = ThemeColor.GreenColor;
            btn.Font = ThemeFont.SystemFontOfSizeThin(13);
            btn.SetStyle(bgcolor, bgcolor, false, false, true);
        }

        /// <summary>
        /// Removing the handler here stops the shared socket from calling into a closed window.
        /// </summary>
        private void window_OnWindowClose(object sender, EventArgs e)
        {
            if (this._airSocket != null)
            {
                this._airSocket.CallBack -= airSocket_CallBack;
            }
        }

       

        /// <summary>
        /// 界面切换和重设
        /// </summary>
        private NSView currentView
        {
            get
            {
                return this._currView;
            }
            // Swaps pages: detaches the old page, attaches the new one to viewMain at the content
            // size, and updates the connect animation, which is hidden in living mode and animates
            // only on the connecting page. Entering the init page refocuses the code field and
            // refreshes the history buttons; entering the connecting page shows the connected
            // status text.
            set
            {
                if (this._currView != null)
                {
                    this._currView.RemoveFromSuperview();
                }
                this._currView = value;
                var isConnecting = value == viewConnect;
                this.imgConnectLink.Hidden = this._isLiving;
                this.imgConnectLink.Animates = isConnecting && !this._isLiving;
                this.viewMain.AddSubview(value);
                value.Frame = new CGRect(CGPoint.Empty, this.Window.ContentView.Frame.Size);
                if (value == this.viewInit)
                {
                    this.txtShareCode.BecomeFirstResponder();
                    this.setShareCodeHistoryState(this.txtShareCode.StringValue.Length);
                }else if(value == this.viewConnect)
                {
                    this.showConnectStatus(StatusEnum.connected);
                }
            }
        }

        /// <summary>
        /// Sets the connecting message on the main thread and re-lays it out centred, 106 points
        /// narrower than its parent and 30 points below the connect image. A non-empty replaceText
        /// is passed with its own colour and font.
        /// </summary>
        private void setlblConnect(string text,string replaceText)
        {
            if (!NSThread.IsMain)
            {
                this.BeginInvokeOnMainThread(() =>
                {
                    this.setlblConnect(text, replaceText);
                }); ;
                return;
            }
            if (replaceText.IsNotEmpty())
                this.lblConnect.SetAttribute(text, ThemeColor.SmokeBlackColor, ThemeFont.SystemFontOfSize(14), replaceText, ThemeColor.BlackTextColor, ThemeFont.SystemFontOfSize(14), NSLineBreakMode.ByWordWrapping, 4, NSTextAlignment.Center);
            else
                this.lblConnect.SetAttribute(text, ThemeColor.BlackTextColor, ThemeFont.SystemFontOfSize(14), NSLineBreakMode.ByWordWrapping, 4, NSTextAlignment.Center);
            var fr = this.lblConnect.Superview.Frame;
            var w = fr.Width - 106;
            var xt = this.lblConnect.TextBounds(w);
            this.lblConnect.Frame = new CGRect((fr.Width - w)/2, this.imgConnect.Frame.Y - xt.Height - 30, w, xt.Height).ToInt();
        }
        #endregion

        /// <summary>
        /// The window's close button closes the pipe and stops any running RTC service, the same as
        /// Got it.
        /// </summary>
        private void btnClose_Activated(object sender, EventArgs e)
        {
            this.closeWindow(true);
        }

        /// <summary>
        /// Closes at most once. With closePipe, it cancels and closes the device pipe, stops
        /// whichever RTC services are running and raises ShareDesktop_Stop. Without closePipe, the
        /// pipe and services stay up. In both cases the timer stops and the socket handler is
        /// removed before the window closes.
        /// </summary>
        private void closeWindow(bool closePipe)
        {

            if (_isCloseWindow)
                return;
            _isCloseWindow = true;
            this.stopConnectTimer();
            if (closePipe)
            {
                this.closePipeWebsocket(true);
                if (AirRTCDaemon.Shares.IsStarted)
                    AirRTCDaemon.Shares.Stop(getShareCode);
                if (AirRTCLiving.Shares.IsStarted)
                    AirRTCLiving.Shares.Stop("");
                this._airSocket.OnCallBack(AirMsgType.ShareDesktop_Stop, this.CurrentDevice, "CastDesktopController.closeWindow");
            }
            if (this._airSocket != null)
            {
                this._airSocket.CallBack -= airSocket_CallBack;
            }

            this.Window.CloseWindow();
        }

        /// <summary>
        /// The field text without spaces or dashes, read afresh on every access; it supplies the
        /// code for stopping AirRTCDaemon and for Retry.
        /// </summary>
        private string getShareCode
        {
            get
            {
                return this.txtShareCode.StringValue.Replace(" ", "").Replace("-","");
            }
        }

        /// <summary>
        /// 关闭websocket
        /// </summary>
        /// <param name="sendCancelCmd">是否需要发送取消连接命令</param>
        private void closePipeWebsocket(bool sendCancelCmd)
        {
            // A cancel command is sent only while the status is connected, screenCaptureRequest,
            // active or connectAccept. Afterwards the device is reset to initial and removed from
            // the socket's cast devices, even if its pipe was not open.
            if (this.CurrentDevice != null)
            {
                if (this.CurrentDevice.PipeWebSocket.IsOpened)
                {
                    if (sendCancelCmd)
                    {
                        if (this.CurrentDevice.MirrorObject.Status == StatusEnum.connected
                            || this.CurrentDevice.MirrorObject.Status == StatusEnum.screenCaptureRequest
                            || this.CurrentDevice.MirrorObject.Status == StatusEnum.active
                            || this.CurrentDevice.MirrorObject.Status == StatusEnum.connectAccept)
                        {
                            this.CurrentDevice.PipeWebSocket.SendStreamStatus(RemoteSupportStreamStatus.CancelConnect, "");
                        }
                    }
                    this.CurrentDevice.PipeWebSocket.Close("CastDesktop.closePipeWebsocket");
                }
                this.CurrentDevice.MirrorObject.Status = StatusEnum.initial;
                AirSocket.Shares.RemoveCastDevice(this.CurrentDevice);
            }
        }
        #endregion
        #region ICWindow

        /// <summary>
        /// Sets the localized titles and re-centres each at its existing y. The live description
        /// wraps at 450 points, centred, 20 points below the live title, and the live start and
        /// back buttons are styled.
        /// </summary>
        public void InitControlTitles(ICWindowEventArgs e)
        {
            this.lblInitTitle.StringValue = "Cast_PCcast_Btn".LocalString();
            this.lblInitTitle.SizeToFit();
            this.lblInitTitle.ToCenter(0, (float)this.lblInitTitle.Frame.Y);
            this.lblLiveTitle.StringValue = "Cast_PClive_Title".LocalString();
            this.lblLiveTitle.SizeToFit();
            this.lblLiveTitle.ToCenter(0, (float)this.lblLiveTitle.Frame.Y);
            this.lblLiveDescription.StringValue = "Cast_PClive_Content".LocalString();
            var viewrect = this.viewLive.Frame;
            var textrect = this.lblLiveDescription.TextBounds(450, 1000);
            this.lblLiveDescription.Frame = new CGRect((viewrect.Width - 450) / 2, this.lblLiveTitle.Frame.Y - textrect.Height - 20, 450, textrect.Height).ToInt();
            this.btnStartLive.ToObject<tbButton>().ToGreenStyle("Cast_PClive_Btn".LocalString(), 0, 70, 32, 0);
            this.btnBackMain.ToObject<tbButton>().ToGrayStyle("Cast_PClive_Back".LocalString(), 0, 24, 32, 0);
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

        /// <summary>
        /// Closes the history popup when the window loses focus.
        /// </summary>
        public void Deactivate(ICWindowEventArgs e)
        {
            this._showHistoryMenu?.Close();
        }

        public void Load(ICWindowEventArgs e)
        {

        }

        public void SendAction(string actionName, params object[] args)
        {

        }
        #endregion
        #region private methods
        /// <summary>
        /// Callback of the 60 second connect timeout. It ignores a closed window, a missing device,
        /// a cleared timer or a device from another run. If the device status is still active, the
        /// attempt fails with timerout and sends a cancel command. Every call that passes the
        /// checks ends by stopping the timer.
        /// </summary>
        private void rf(NSTimer obj)
        {
            if (_isCloseWindow || CurrentDevice == null || _tmrConnect == null)
                return;
            long? runtimestamp = this.CurrentDevice?.MirrorObject.RunTimestamp;
            if (runtimestamp != this._runTimestamp || runtimestamp == null)
            {
                Log.Information("device runtimestamp = {0} , window runtimestamp = {1}", this.CurrentDevice?.MirrorObject.RunTimestamp, this._runTimestamp);
                return;
            }
            if (CurrentDevice?.MirrorObject.Status == StatusEnum.active)
            {
                showConnectFail(ShareDesktopErrorEnum.timerout, sendCancelCmd: true);
            }

            stopConnectTimer();
        }
        #endregion

        #region Outlets

        /// <summary>
        /// Outlets connected from the nib; they are null until the nib has loaded.
        /// </summary>
        [Outlet]
        private NSButton btnBack { get; set; }

        [Outlet]
        private NSButton btnBackMain { get; set; }

        [Outlet]
        private NSButton btnClearCode { get; set; }

        [Outlet]
        private NSButton btnKnow { get; set; }

        [Outlet]
        private NSButton btnLiving { get; set; }

        [Outlet]
        private NSButton btnRetry { get; set; }

        [Outlet]
        private NSButton btnShowHistory { get; set; }

        [Outlet]
        private NSButton btnStartLive { get; set; }

        [Outlet]
        private NSImageView imgConnect { get; set; }

        [Outlet]
        private NSImageView imgConnectLink { get; set; }

        [Outlet]
        private NSImageView imgFail { get; set; }

        [Outlet]
        private NSImageView imgillustration { get; set; }

        [Outlet]
        private NSImageView imgInit { get; set; }

        [Outlet]
        private NSImageView imgLiving { get; set; }

        [Outlet]
        private NSTextField lblConnect { get; set; }

        [Outlet]
        private NSTextField lblFail { get; set; }

        [Outlet]
        private NSTextField lblInitTitle { get; set; }

        [Outlet]
        private NSTextField lblLiveDescription { get; set; }

        [Outlet]
        private NSTextField lblLiveTitle { get; set; }

        [Outlet]
        private NSBox lineHistory { get; set; }

        [Outlet]
        private NSBox lineInit { get; set; }

        [Outlet]
        private NSTextView txtInitDescript { get; set; }

        [Outlet]
        private NSTextField txtShareCode { get; set; }

        [Outlet]
        private NSView viewConnect { get; set; }

        [Outlet]
        private NSView viewFail { get; set; }

        [Outlet]
        private NSView viewInit { get; set; }

        [Outlet]
        private NSView viewInputs { get; set; }

        [Outlet]
        private NSView viewLive { get; set; }

        [Outlet]
        private NSView viewMain { get; set; }

        /// <summary>
        /// Disposes each outlet's native wrapper and clears the property, skipping outlets that are
        /// already null.
        /// </summary>
        private void ReleaseDesignerOutlets()
        {
            if (imgLiving != null)
            {
                imgLiving.Dispose();
                imgLiving = null;
            }
            if (lblLiveTitle != null)
            {
                lblLiveTitle.Dispose();
                lblLiveTitle = null;
            }
            if (lblLiveDescription != null)
            {
                lblLiveDescription.Dispose();
                lblLiveDescription = null;
            }
            if (btnStartLive != null)
            {
                btnStartLive.Dispose();
                btnStartLive = null;
            }
            if (btnBackMain != null)
            {
                btnBackMain.Dispose();
                btnBackMain = null;
            }
            if (btnBack != null)
            {
                btnBack.Dispose();
                btnBack = null;
            }
            if (btnClearCode != null)
            {
                btnClearCode.Dispose();
                btnClearCode = null;
            }
            if (btnKnow != null)
            {
                btnKnow.Dispose();
                btnKnow = null;
            }
            if (btnLiving != null)
            {
                btnLiving.Dispose();
                btnLiving = null;
            }
            if (btnRetry != null)
            {
                btnRetry.Dispose();
                btnRetry = null;
            }
            if (btnShowHistory != null)
            {
                btnShowHistory.Dispose();
                btnShowHistory = null;
            }
            if (imgConnect != null)
            {
                imgConnect.Dispose();
                imgConnect = null;
            }
            if (imgConnectLink != null)
            {
                imgConnectLink.Dispose();
                imgConnectLink = null;
            }
            if (imgFail != null)
            {
                imgFail.Dispose();
                imgFail = null;
            }
            if (imgillustration != null)
            {
                imgillustration.Dispose();
                imgillustration = null;
            }
            if (imgInit != null)
            {
                imgInit.Dispose();
                imgInit = null;
            }
            if (lblConnect != null)
            {
                lblConnect.Dispose();
                lblConnect = null;
            }
            if (lblFail != null)
            {
                lblFail.Dispose();
                lblFail = null;
            }
            if (lblInitTitle != null)
            {
                lblInitTitle.Dispose();
                lblInitTitle = null;
            }
            if (lineHistory != null)
            {
                lineHistory.Dispose();
                lineHistory = null;
            }
            if (lineInit != null)
            {
                lineInit.Dispose();
                lineInit = null;
            }
            if (txtInitDescript != null)
            {
                txtInitDescript.Dispose();
                txtInitDescript = null;
            }
            if (txtShareCode != null)
            {
                txtShareCode.Dispose();
                txtShareCode = null;
            }
            if (viewConnect != null)
            {
                viewConnect.Dispose();
                viewConnect = null;
            }
            if (viewFail != null)
            {
                viewFail.Dispose();
                viewFail = null;
            }
            if (viewInit != null)
            {
                viewInit.Dispose();
                viewInit = null;
            }
            if (viewInputs != null)
            {
                viewInputs.Dispose();
                viewInputs = null;
            }
            if (viewLive != null)
            {
                viewLive.Dispose();
                viewLive = null;
            }
            if (viewMain != null)
            {
                viewMain.Dispose();
                viewMain = null;
            }
        }

        #endregion
    }
}
