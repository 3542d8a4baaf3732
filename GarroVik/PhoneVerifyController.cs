/*
 * Drives a window that asks the user to verify a phone number, lays it out in code, and closes it
 * with an outcome the caller can read back. AwakeFromNib runs the setup steps in a fixed order:
 * window chrome, button styles, titles and layout, then event hookups. The already-verified button
 * runs a server check on a worker thread and reports the result through a tip overlay. Every close
 * goes through closeWindow, whose closeType picks the side effect. Helpers that touch controls
 * re-post themselves to the main thread, and IsClosedWindow lets a late worker result be dropped
 * once the window is gone.
 */
using System;

using Foundation;
using AppKit;
using CoreGraphics;

using SeldeVia;

namespace GarroVik
{
    public partial class PhoneVerifyController : NSWindowController,IAlertWindow
    {        
        /// <summary>
        /// Stored alongside IsRunModal; showGuid passes this copy to the tip controller as its
        /// modal flag.
        /// </summary>
        bool _isRunModal = false;
        /// <summary>
        /// Created lazily by the guidTip property on the first tip and reused for every later one.
        /// </summary>
        GuidTipController _guidTip = null;
        /// <summary>
        /// Set by closeWindow before the window closes. The verification worker checks it, and
        /// ConfirmShow refuses to show once it is true.
        /// </summary>
        public bool IsClosedWindow { get; set; }
        /// <summary>
        /// True only after a close with type 0, which the close and switch-account buttons use.
        /// </summary>
        public bool CancelPhoneVerify { get; private set; }
        /// <summary>
        /// Last server result: 1 means verified, -30001 gets its own tip, and any other value is
        /// shown as a load failure. Stays 0 until a check completes.
        /// </summary>
        public int CheckValue { get; private set; }
        #region Constructors

        // Called when created from unmanaged code
        public PhoneVerifyController (IntPtr handle) : base (handle)
        {            
        }
        
        // Called when created directly from a XIB file
        [Export ("initWithCoder:")]
        public PhoneVerifyController (NSCoder coder) : base (coder)
        {            
        }

        /// <summary>
        /// Loads the window from the nib named PhoneVerify. The flag is stored twice: once in the
        /// private field used for tips and once in the IAlertWindow property.
        /// </summary>
        public PhoneVerifyController (bool isRunModal) : base ("PhoneVerify")
        {
            _isRunModal = isRunModal;
            IsRunModal = isRunModal;
        }
              
        public override void AwakeFromNib ()
        {
            base.AwakeFromNib ();
            // The pool drains native objects created during setup when the block ends. Order
            // matters: initWindows adds viewMain to the content view, initControlTitles lays
            // controls out from the window frame, and initControlActions wires the handlers last.
            using (var pool = new NSAutoreleasePool ()) {
                initWindows ();
                initControls ();
                initControlTitles ();
                initControlActions ();
            }
        }
        #endregion

        #region IAlertWindow
        /// <summary>
        /// Hides the base Window property to return the typed PhoneVerify window; the cast relies
        /// on the nib's window being of that type.
        /// </summary>
        public new PhoneVerify Window {
            get { return (PhoneVerify)base.Window; }
        }

        public NSWindow DocWindow { get; set; }

        /// <summary>
        /// Read by ConfirmShow, which does not show a window that is already loaded.
        /// </summary>
        public bool IsLoaded { get; set; }

        public string Title { get; set; }

        public string MessageText { get; set; }

        public bool IsRunModal { get; set; }

        public bool AddChild { get; set; }
        #endregion

        #region control action
        private void initControlActions()
        {
            this.btnGotoValid.Activated += btnGotoValid_Activated;
            this.btnHadValid.Activated += btnHadValid_Activated;
            this.btnClose.Activated += btnClose_Activated;
            this.btnSwitchAccount.Activated += btnSwitchAccount_Activated;
        }

        void btnSwitchAccount_Activated(object sender, EventArgs e)
        {
           // Type 0 marks the verification as cancelled, the same outcome as the close button.
           closeWindow(0);
        }

        void btnHadValid_Activated(object sender, EventArgs e)
        {
            // Shows the spinner and disables both action buttons, so the check cannot be started
            // again while it runs.
            setprgDone(true);
            // The first delegate runs the check off the main thread; the second delegate also
            // resets the spinner and buttons.
            ThreadManager.Shares.Start("checkPhoneVerify", () =>
            {
                var result = AirSocket.Shares.CheckPhoneVerify(AirSocket.Shares.CastClient.TargetID, false);
                // If the window was closed while the request was in flight, the result is dropped
                // and no tip or close is attempted.
                if (IsClosedWindow) return;
                CheckValue = result;
                // On result 1 the success tip uses a timer value of 1 instead of 3, and its
                // callback closes the window with type 1.
                if (result == 1)
                {
                    showGuid(LocalizationExtensions.LocalString("phone_valid_success_tip_desktop"), 1, () =>
                    {
                        closeWindow(1);
                    });
                }else if(result == -30001)
                {                    
                    showGuid(LocalizationExtensions.LocalString("phone_valid_toast"), 3, null);
                }else
                {
                    showGuid(LocalizationExtensions.LocalString("load_fail_description"), 3, null);
                }
                // Re-enables the buttons as soon as the tip is requested, without waiting for the
                // tip's callback.
                setprgDone(false);
            }, () =>
            {
                setprgDone(false);
            });
        }

        GuidTipController guidTip
        {
            get
            {
                if (_guidTip == null)
                {
                    _guidTip = new GuidTipController();
                }
                return _guidTip;
            }
        }
        /// <summary>
        /// Re-posts itself to the main thread when called from a worker, because the tip is placed
        /// in viewMain. The timer and action are passed through unchanged.
        /// </summary>
        private void showGuid(string tip, int timer = 3, Action action = null)
        {
            if (!NSThread.IsMain)
            {
                BeginInvokeOnMainThread(() =>
                {
                    showGuid(tip, timer, action);
                });
                return;
            }
            guidTip.ShowTip("showGuid", viewMain, tip, timer, action, 0f, _isRunModal, true);
        }
        

        /// <summary>
        /// Builds the verification URL from the template, the filtered language name and the
        /// current token, then hands it to AirHelper.OpenUrl on a worker thread.
        /// </summary>
        void btnGotoValid_Activated(object sender, EventArgs e)
        {
            btnGotoValid.Enabled = false;
            ThreadManager.Shares.Start("openUrl", () =>
            {
                var url = AirSetting.UrlPhoneVerify;
                var token = AirSocket.Shares.GetToken();
                AirHelper.OpenUrl(string.Format(url, AirConfig.Shares.FilterLanguageName, token));
            });
            btnGotoValid.Enabled = true;
        }
        /// <summary>
        /// Public close for callers outside the window. It uses type 1, which neither sets
        /// CancelPhoneVerify nor sends the callback.
        /// </summary>
        public void CloseWindow() {
            closeWindow(1);
        }
        /// <summary>
        /// closeType picks the side effect before the window goes away: 0 sets CancelPhoneVerify, 2
        /// sends AlreadyPhoneVerify through AirSocket's callback, and 1 or any other value does
        /// neither.
        /// </summary>
        private void closeWindow(int closeType)
        {
            // Hops to the main thread because window APIs must run there, and this method can be
            // reached from worker code.
            if (!NSThread.IsMain)
            {
                BeginInvokeOnMainThread(() =>
                {
                    closeWindow(closeType);
                });
                return;
            }
            if (closeType !=1)
            {
                if (closeType == 2)
                {
                    AirSocket.Shares.OnCallBack(AirMsgType.AlreadyPhoneVerify);
                }else if(closeType == 0)
                {
                    CancelPhoneVerify = true;
                }
            }
            
            //手动IAlertWindow.NSWindowShouldClose会被双重调用
            this.IsClosedWindow = true;

            // The sheet is ended through the app delegate first, and only then is the window
            // closed.
            AppDelegate.ShareDelegate.EndSheet(this.Window);
            this.Window.Close();
        }
        private void btnClose_Activated(object sender, EventArgs e)
        {
            closeWindow(0);
        }      
        #endregion

        #region ui show
        /// <summary>
        /// Sets the title, lets initButtons and inittxtPrompt size their controls, then derives the
        /// window height from the stacked pieces.
        /// </summary>
        private void initControlTitles()
        {
            lblTitle.StringValue = LocalizationExtensions.LocalString("phone_valid_title_v1");
            lblTitle.Font = ThemeFont.BoldSystemFontOfSize(14);
            initButtons();
            inittxtPrompt();

            // The text view sits in a clip view inside a scroll view, hence the two Superview
            // steps. The scroll view's height after FitHeight drives the layout.
            var parent = txtPrompt.Superview.Superview as NSScrollView;
            var viewRect = viewMain.Frame;
            var scrollH = parent.Frame.Height;
           
            //设置窗口尺寸
            float dy = 40;
            float x = 20;
            var w = viewRect.Width - 40;
            var btnH = 24;
            var bPadding = 14;
            var tPadding = 18;
            // The height stacks the top margin, title, gap, prompt, gap and button row. With a
            // 17-point title and a 100-point prompt this gives 40 + 17 + 18 + 100 + 14 + 24 = 213.
            dy = dy + (float)lblTitle.Frame.Height + tPadding + (float)scrollH + bPadding + btnH;

            // The width is fixed at 500, independent of the viewMain width used for w.
            this.Window.SetContentSize(new CGSize(500, dy));

            //设置各子控件尺寸
            viewRect = viewMain.Superview.Frame;
            // viewMain is stretched to fill its superview after the resize.
            viewMain.Frame = new CGRect(CGPoint.Empty, viewRect.Size);
            // The scroll view is inset 20 points on each side. Its y is the title's origin minus
            // the 18-point gap minus the prompt height.
            parent.Frame = new CGRect(x, lblTitle.Frame.Y - tPadding - scrollH, w,scrollH).ToInt();
        }
        /// <summary>
        /// Installs a link delegate, styles the text, fills it with the localized prompt formatted
        /// with the app name, and fits its height. It returns the enclosing scroll view's height;
        /// initControlTitles ignores the return value and reads the frame itself.
        /// </summary>
        private nfloat inittxtPrompt()
        {
            var tbDelegate = new TBTextViewDelegate(this.txtPrompt, false);
            tbDelegate.CustomLinkAction += (sender, e) =>
            {
                var cellNode = e.CellNode;
                if (cellNode != null)
                {
                    // Links keyed link or skip close the window with type 1; links with any other
                    // key are ignored.
                    if (cellNode.Key.Compare("link") || cellNode.Key.Compare("skip"))
                    {
                        closeWindow(1);
                    }
                }
            };
            this.txtPrompt.SetLinkTextForeColor(ThemeColor.LinkUrlColor);

            var tbText = txtPrompt.ToObject<tbTextView>();
            tbText.AllowsDrawInsertionPoint = false;
            tbText.ClearAttributes();
            tbText.TextColor = ThemeColor.BlackTextColor;
            tbText.SetParagraphStyle(4.0f, NSTextAlignment.Left, null, null, 13.0f, true, 10.0f);

            var tipMsg = string.Format(LocalizationExtensions.LocalString("personal_phone_check_tip_content"), Common.App_Name);
            this.txtPrompt.CreateAttributes(tipMsg, 13);
            var scroll = tbText.Superview.Superview as NSScrollView;

            // Fitting must come after CreateAttributes, so the height reflects the final text.
            tbText.FitHeight();
            return scroll.Frame.Height;
        }
        /// <summary>
        /// Sizes both buttons to their titles, then right-aligns them in a row at y = 20, with the
        /// spinner to their left.
        /// </summary>
        private void initButtons()
        {
            btnGotoValid.Title = LocalizationExtensions.LocalString("phone_valid_to_valid_v1");
            btnHadValid.Title = LocalizationExtensions.LocalString("phone_valid_have_valid_v1");
            btnHadValid.SizeToFit();
            btnGotoValid.SizeToFit();
            var mainRect = Window.Frame;

            viewMain.AddSubview(btnGotoValid);
            viewMain.AddSubview(btnHadValid);

            viewMain.AddSubview(prgDone);
            var y = 20;
            var btnH = 24;
            nfloat dx;
            //设置按钮X轴尺寸--右对齐

            dx = btnGotoValid.Frame.Width + 20;
            // Each button gets 20 points of padding on top of its fitted width. For example, a
            // fitted width of 80 in a 500-wide window gives width 100 at x = 500 - 100 - 20 = 380.
            btnGotoValid.Frame = new CGRect(mainRect.Width - dx - 20, y, dx, btnH).ToInt();

            dx = btnHadValid.Frame.Width + 20;
            // Placed 10 points left of the first button. With a fitted width of 60 it becomes 80
            // wide at x = 380 - 80 - 10 = 290.
            btnHadValid.Frame = new CGRect(btnGotoValid.Frame.Left - dx - 10, y, dx, btnH).ToInt();

            // The spinner sits 10 points left of the second button, centred vertically in the
            // 24-point row.
            prgDone.Frame = new CGRect(btnHadValid.Frame.Left - prgDone.Frame.Width - 10, y + (btnH - prgDone.Frame.Height) / 2, prgDone.Frame.Width, prgDone.Frame.Height).ToInt();

            // The window starts with the spinner hidden and both buttons enabled.
            setprgDone(false);
        }
        /// <summary>
        /// Single switch for the busy state: true shows and animates the spinner and disables both
        /// action buttons, and false reverses all three. It re-posts itself to the main thread when
        /// needed.
        /// </summary>
        private void setprgDone(bool state)
        {
            if (!NSThread.IsMain)
            {
                BeginInvokeOnMainThread(() =>
                {
                    setprgDone(state);
                });
                return;
            }
            prgDone.Hidden=!state;
            btnHadValid.Enabled = !state;
            btnGotoValid.Enabled = !state;
            if (state)
            {
                prgDone.StartAnimation(null);
            }
            else
            {
                prgDone.StopAnimation(null);
            }
        }
        /// <summary>
        /// The primary action gets a green background and the secondary a white one. Each disabled
        /// image matches its enabled image, so only the text colour changes when a button is
        /// disabled.
        /// </summary>
        private void initControls()
        {
            btnGotoValid.ToObject<tbButton>().SetStyle(true, "4,4,4,4", textColor: ThemeColor.WhiteColor, disableTextColor: ThemeColor.LightGray, isSpecialbutton: false,
                    enableBgImage: NSImage_Extension.LocalImage("Button_Normal_Green.png"),
                    enableAlternateBgImage: NSImage_Extension.LocalImage("Button_Normal_Gray.png"),
                    disableBgImage: NSImage_Extension.LocalImage("Button_Normal_Green.png"));

            btnHadValid.ToObject<tbButton>().SetStyle(true, "4,4,4,4", textColor: ThemeColor.BlackTextColor, disableTextColor: ThemeColor.LightGray, isSpecialbutton: false,
                    enableBgImage: NSImage_Extension.LocalImage("Button_Normal_White.png"),
                    enableAlternateBgImage: NSImage_Extension.LocalImage("Button_Normal_Gray.png"),
                    disableBgImage: NSImage_Extension.LocalImage("Button_Normal_White.png"));
                    
            lblTitle.TextColor = ThemeColor.BlackTextColor;            
        }
        /// <summary>
        /// Hides the standard title-bar buttons, hands btnClose_Activated along with the close
        /// button, installs a custom title view with its own close button, and adds viewMain as
        /// content. Any exception is logged and swallowed, so the later setup steps still run.
        /// </summary>
        private void initWindows()
        {
            try
            {
                var window = this.Window;
                window.AcceptsMouseMovedEvents = true;
                window.Level = NSWindowLevel.Normal;
                window.HasShadow = true;
                window.IsOpaque = false;
                window.MovableByWindowBackground = true;

                window.Title = "";
                window.Identifier = "phoneVerify";
                window.CollectionBehavior = NSWindowCollectionBehavior.FullScreenAuxiliary;

                window.UseAquaAppearnce();
                window.StandWindowButtonHide(NSWindowButton.MiniaturizeButton);
                window.StandWindowButtonHide(NSWindowButton.ZoomButton);
                window.StandWindowButtonHide(NSWindowButton.CloseButton, new EventHandler(btnClose_Activated));

                this.ShouldCascadeWindows = false;
                this.Window.BackgroundColor = ThemeColor.WhiteColor;
                var titleView = new TBTitleView(this.Window.Frame.Size, 30, StandWindowButtonEnum.None)
                {
                    DrawLeftBar = false,
                    DrawTitleBar = false,
                    TitleBackgroundImage = "top-business.png",
                    BackgroundColor = ThemeColor.WhiteColor,
                    Title = "",
                    TitleFont = ThemeFont.SystemFontOfSize(13),
                    TitleColor = ThemeColor.WhiteColor,
                    CornerRadius = 4.0f
                };
                titleView.ButtonRect = titleView.NormalButtonRect;
                window.ToObject<tbNSWindow>().SetTitleView(titleView);
                this.addCloseButton(titleView);

                this.Window.ContentView.AddSubview(viewMain);
            }
            catch (Exception e)
            {
                Log.Warning(e, "initWindow");
            }
        }
        /// <summary>
        /// Places the close button at origin (width - w - 8, height - h - 8) of the title view. For
        /// example, a 16x16 button in a 500x30 view lands at (476, 6).
        /// </summary>
        private void addCloseButton(NSView titleView)
        {
            var imageBtnClose = NSImage_Extension.LocalImage("btn_rename_delete.png");
            btnClose.Image = imageBtnClose;
            titleView.AddSubview(btnClose);

            CGRect rect = btnClose.Frame;
            var parentRect = titleView.Frame;
            btnClose.SetFrameOrigin(new CGPoint(parentRect.Width - rect.Width - 8, parentRect.Height - rect.Height - 8).ToInt());
        }
        #endregion
        /// <summary>
        /// IAlertWindow gate: it allows showing only when the window is not yet loaded, has not
        /// been closed, and the socket reports valid.
        /// </summary>
        public bool ConfirmShow()
        {            
            return !(IsLoaded || IsClosedWindow || !AirSocket.Shares.IsValid());
        }

        /// <summary>
        /// Does no work on show; all setup happens in AwakeFromNib.
        /// </summary>
        public void OnShow()
        {
        }
    }

}
