/*
 * Shows a small dialog that offers a trial of the given number of days, in one of three layouts
 * chosen by a show type. Loading the nib triggers AwakeFromNib, which styles the window, picks the
 * image, sizes and stacks the controls from the bottom up, and wires the buttons. The receive
 * button opens the web trial page, and the other buttons record a click and close the dialog.
 * DoGetApplyTrial instead requests the trial in the background: it disables the buttons, shows a
 * spinner, then reports the outcome in a tip. Each helper that changes the UI re-posts itself to
 * the main thread when called from another thread.
 */
using AppKit;
using CoreGraphics;
using SeldeVia;
using System;
using Foundation;


namespace GarroVik
{
    public partial class CastReceviceTipController : NSWindowController, ICWindow
    {
        /// <summary>
        /// Show types passed to the constructor. Types 0 and 1 share the large member image, only
        /// type 1 keeps the continue and don't-show buttons, and type 2 uses the compact 358-wide
        /// layout.
        /// </summary>
        public const int FirstRun_ShowType = 0;
        public const int OnceAgain_ShowType = 1;
        public const int NotLogin_ShowType = 2;
        #region .ctor


        public CastReceviceTipController(IntPtr handle) : base(handle)
        {
        }

        [Export("initWithCoder:")]
        public CastReceviceTipController(NSCoder coder) : base(coder)
        {
        }

        int _trialDays = 0;
        int _showType = 0;
        /// <summary>
        /// AwakeFromNib reads _showType and _trialDays, so both must be set before the
        /// CastReceviceTip nib is first loaded through Window.
        /// </summary>
        public CastReceviceTipController(int days, int showType):base("CastReceviceTip")
        {
            _trialDays = days;
            _showType = showType;
        }
        #endregion


        public int ShowType => _showType;
        /// <summary>
        /// Button titles are set and fitted first because their fitted widths and heights feed the
        /// shared button width and the total window height computed below.
        /// </summary>
        public void InitControlTitles(ICWindowEventArgs e)
        {
            // Type 2 is the compact layout: smaller margins, 358 instead of 620 points wide, a 13
            // instead of 16 point label font, and a 75 by 60 image.
            var topMargin = _showType == 2? 18:50;
            var bottomMargin = _showType == 2? 20:30;
            nfloat height= 0;
            var contentW = _showType==2? 358:620;
            var imageSize = CGSize.Empty;
            var imageBottomMargin = _showType == 2? 6: 20;
            var lblMargin = _showType == 2? 20: 40;
            var btnMargin = _showType == 2? 20: 30;
            var verticalMargin = 8;
            var lblHeight = 28;
            var lblBtnHeight = 20;
            // The content size excludes the title bar, but initControls stretches viewMain over
            // it, so the title bar height is subtracted when the window is resized.
            nfloat titleBarHeight = Window.TitleHeight();
            var padding = "6,6,6,6";
            //dont show
            btnDontShow.Title = "Cast_NotShowAgainAndUseFree_Button".LocalString();
            btnDontShow.SizeToFit();
            btnDontShow.SetTextColor(ThemeColor.LightBlueColor);
            //recevice


            btnRecevice.Title = "Cast_Recevice_Button".LocalString();
            btnRecevice.SizeToFit();

            //continue
            btnContinue.Title = "Cast_ContinueUseFree_Button".LocalString();
            btnContinue.SizeToFit();

            // The receive and continue buttons share one width. The wider fitted title wins, with
            // a floor of 178 points or else 20 extra points, so 150 becomes 178 and 190 becomes
            // 210.
            var btnWidth = btnRecevice.Frame.Width > btnContinue.Frame.Width? btnRecevice.Frame.Width : btnContinue.Frame.Width;
            if (btnWidth < 178)
            {
                btnWidth = 178;
            }
            else
            {
                btnWidth += 20;
            } 

            // Each state image is built at the shared button width with the same padding string
            // that SetStyle receives below.
            var greenImage = NSImage_Extension.LocalImage("Button_Normal_Green.png").GetThreePartImage(btnWidth, padding);
            var grayImage = NSImage_Extension.LocalImage("Button_Normal_Gray.png").GetThreePartImage(btnWidth, padding);
            var whiteImage = NSImage_Extension.LocalImage("Button_Normal_White.png").GetThreePartImage(btnWidth, padding);

            btnRecevice.ToObject<tbButton>().SetStyle(false, padding, ThemeColor.WhiteColor, ThemeColor.LightGray,
                true, greenImage, grayImage, greenImage);
            btnContinue.ToObject<tbButton>().SetStyle(false, padding, ThemeColor.LightBlackColor, ThemeColor.LightGray,
                true, whiteImage, grayImage, whiteImage);

            // The description is formatted with the trial day count. It is then measured against
            // the content width minus both label margins (540 for the 620 layout, 318 for the 358
            // layout) to get the height used below.
            lblReceviceGuid.SetAttribute(4, "Cast_Recevice_Description_Text".LocalString().Format(_trialDays),
                ThemeColor.LightBlackColor, NSTextAlignment.Center, ThemeFont.SystemFontOfSize(_showType==2? 13:16, NSFontWeight.Thin));
            var lblBounds = lblReceviceGuid.TextBounds(contentW - lblMargin * 2);

            if (_showType == 0 || _showType==1)
            {
                imageSize = new CGSize { Width = 342, Height = 186 };
            }
            else
            {
                imageSize = new CGSize { Width = 75, Height = 60 };
            }
            
            // Only type 1 keeps the continue and don't-show buttons. The other types detach both
            // buttons, so they take no space and are not shown.
            if (_showType != 1)
            {
                btnContinue.RemoveFromSuperview();
                btnDontShow.RemoveFromSuperview();
            }
            // The total stacked height is the sum of the pieces. For type 0 with a 40-point label
            // and a fitted button 28 high, it is 186 + 20 + 40 + 30 + 28 = 304. The window content
            // then gets 304 + 30 + 50 minus the title bar height.
            if (_showType == 0)
            {
                height = imageSize.Height + imageBottomMargin + lblBounds.Height + btnMargin + btnRecevice.Frame.Height;

            }
            else if (_showType == 1)
            {
                // Type 1 also counts the continue and don't-show buttons, with an 8-point gap
                // above each one.
                height = imageSize.Height + imageBottomMargin + lblBounds.Height + btnMargin
                    + btnRecevice.Frame.Height + verticalMargin
                    + btnContinue.Frame.Height + verticalMargin
                    + btnDontShow.Frame.Height;
            }
            else if (_showType == 2)
            {
                height = imageSize.Height + imageBottomMargin + lblBounds.Height + btnMargin + btnRecevice.Frame.Height;

            }
            Window.SetContentSize(new CGSize(contentW, height + bottomMargin + topMargin - titleBarHeight).ToInt());

            // Frames stack from the bottom up: each element's Y is the previous frame's Bottom
            // plus a gap. Where the receive button lands therefore decides where the label and the
            // image go.
            if (_showType == 0 || _showType==2)
            {
                btnRecevice.Frame = new CGRect((contentW - btnWidth) / 2, bottomMargin, btnWidth, 28).ToInt();
            }
            else
            {
                btnDontShow.Frame = new CGRect((contentW-btnDontShow.Frame.Width) / 2, bottomMargin, btnDontShow.Frame.Width, 20).ToInt();
                btnContinue.Frame = new CGRect((contentW - btnWidth) / 2, btnDontShow.Frame.Bottom + verticalMargin, btnWidth, 28).ToInt();
                btnRecevice.Frame = new CGRect((contentW - btnWidth) / 2, btnContinue.Frame.Bottom + verticalMargin, btnWidth, 28).ToInt();
            }
            lblReceviceGuid.Frame = new CGRect(lblMargin, btnRecevice.Frame.Bottom + btnMargin, lblBounds.Width, lblBounds.Height).ToInt();
            imgReceviceGuid.Frame = new CGRect((contentW - imageSize.Width) / 2, lblReceviceGuid.Frame.Bottom + imageBottomMargin, imageSize.Width, imageSize.Height).ToInt();

            // The spinner sits 6 points to the right of the receive button and is vertically
            // centred on it.
            prgDo.SetFrameOrigin(new CGPoint(btnRecevice.Frame.Right + 6, btnRecevice.Frame.Y + (btnRecevice.Frame.Height - prgDo.Frame.Height) / 2).ToInt());
        }

        /// <summary>
        /// The lifecycle hooks required by ICWindow are empty; all setup happens once, in
        /// AwakeFromNib.
        /// </summary>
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
        /// Casts the base window, and throws if the nib's window is not a CastReceviceTip.
        /// </summary>
        public new CastReceviceTip Window => (CastReceviceTip)base.Window;

        /// <summary>
        /// The ICWindow members this dialog does not use return fixed null or false values. Only
        /// View (viewMain) and IsCloseWindow (set by closeWindow) carry state.
        /// </summary>
        public AirDevice CurrentDevice => null;

        public string Url { get => null; set { } }

        public string Identify => null;

        public NSView View => viewMain;

        public bool ShowPushFailedView => false;

        public NSWindowController WindowController => null;

        public NSViewController ViewController => null;

        public bool IsCloseWindow { get; set; }

        public void SendAction(string actionName, params object[] args)
        {
        }

        #region AwakeFromNib

        /// <summary>
        /// The order matters. initControls sizes the window and viewMain and hides the spinner
        /// before InitControlTitles lays out over them, and the handlers are attached last. Any
        /// exception is logged as a warning and leaves the dialog only partly set up.
        /// </summary>
        public override void AwakeFromNib()
        {
            base.AwakeFromNib();
            try
            {
                initControls();
                initControlImages();
                InitControlTitles(ICWindowEventArgs.Empty);
                initControlActions();
            }
            catch (Exception ex)
            {
                GarroVik.Log.Warning(ex, "CastGuideController.AwakeFromNib");
            }
        }

        private void initControls()
        {
            var frame = Window.Frame;
            var window = Window;
            nfloat titleBarHeight = window.TitleHeight();
            window.AcceptsMouseMovedEvents = true;
            window.HasShadow = true;
            window.IsOpaque = false;
            window.MovableByWindowBackground = true;
            window.Delegate = new TBWindowDelegate(0);
            window.Title = "";
            Window.Identifier = "castguid";
            window.ReleasedWhenClosed = true;
            // This starting size of 620 by 400 overall is replaced by the measured size in
            // InitControlTitles.
            Window.SetContentSize(new CGSize(620, 400 - titleBarHeight));
            //设置窗口属性

            ShouldCascadeWindows = false;
            //隐藏关闭以外的按钮
            window.StandWindowButtonHide(NSWindowButton.MiniaturizeButton);
            window.StandWindowButtonHide(NSWindowButton.ZoomButton);
            window.StandWindowButtonHide(NSWindowButton.CloseButton, btnClose_Activated);
            // viewMain gets the content height plus the title bar height and is placed at the
            // origin, so it spans the whole window.
            viewMain.SetFrameSize(new CGSize(window.ContentView.Frame.Size.Width, window.ContentView.Frame.Size.Height + titleBarHeight));
            viewMain.SetFrameOrigin(CGPoint.Empty);
            TBTitleView titleView = viewMain.ToObject<TBTitleView>();
            titleView.BackgroundColor = ThemeColor.WhiteColor;
            titleView.CornerRadius = 4;
            titleView.DrawLeftBar = false;
            titleView.DrawGarroVikLogo = false;
            titleView.DrawTitleBar = false;
            // Types 0 and 2 show no window buttons in the title view; type 1 shows the close
            // button.
            titleView.StandWindowButtons = _showType == FirstRun_ShowType || _showType == NotLogin_ShowType ? StandWindowButtonEnum.None : StandWindowButtonEnum.CloseButton; ;
            Window.SetTitleView(titleView);
            prgDo.Hidden = true;
        }
        private void initControlImages()
        {
            if (_showType == FirstRun_ShowType || _showType == OnceAgain_ShowType)
            {
                imgReceviceGuid.Image = NSImage_Extension.LocalImage("cast_member.tiff");
            }
            else
            {
                imgReceviceGuid.Image = NSImage_Extension.LocalImage("cast_diamond.tiff");
            }
            
        }

        private void initControlActions()
        {
            btnRecevice.Activated += btnRecevice_Activated;
            btnDontShow.Activated += btnDontShow_Activated;
            // The continue button reuses the close handler, so it logs the close click before
            // closing.
            btnContinue.Activated += btnClose_Activated;
        }
        private void btnDontShow_Activated(object sender, EventArgs e)
        {
            TD.Shares.Collect(null, AirModelKey.MainWindow, AirModelKey.ClickTrialWindowDontShow);
            // Unlike continue or close, this also turns off AlwaysShowTrialAlert in the shared
            // config.
            AirConfig.Shares.AlwaysShowTrialAlert = false;
            closeWindow();
        }
        private void btnRecevice_Activated(object sender, EventArgs e)
        {
            TD.Shares.Collect(null, AirModelKey.MainWindow, AirModelKey.ClickMainWindowGetApplyTrial);
            // The not-logged-in type passes 0 as the app type; every other type passes 1.
            var apptype = _showType == NotLogin_ShowType ? 0 : 1;
            AirHelper.GoWebGetTrial(AirPayFromType.Applytrial, apptype);
            closeWindow();
        }
        #endregion
        
        /// <summary>
        /// Runs the trial request on a worker thread. UI changes reach the main thread through the
        /// helpers' own marshalling.
        /// </summary>
        private void doGetApplyTrial()
        {
            setReceviceState(true, true);

            int ret = 0;
            ThreadManager.Shares.Start("startRecevice",
                () =>
                {
                    ret = AirSocket.Shares.GetApplyTrial();
                    // A result of 1 shows the success text, and 0 and -1 show different failure
                    // texts. Any other value shows no tip.
                    switch (ret)
                    {

                        case -1:
                            setlblError("Cast_Recevice_Fail_Text".LocalString(), true);
                            break;
                        case 1:
                            setlblError("Cast_Recevice_Succ_Text".LocalString(), true);
                            break;
                        case 0:
                            setlblError("Cast_Recevice_Fail_Text2".LocalString(), true);
                            break;
                    }
                    // Unless the result was -1, the dialog closes itself after 5 seconds. The
                    // timer is created on the main thread so that it is scheduled on that thread's
                    // run loop.
                    if (ret != -1)
                    {
                        BeginInvokeOnMainThread(() =>
                        {
                            NSTimer.CreateScheduledTimer(5, (obj) =>
                            {
                                closeWindow();
                                return;
                            });
                        });
                    }
                },
                () =>
                {
                    // The completion callback re-enables the buttons and stops the spinner, and
                    // leaves any tip in place.
                    setReceviceState(false, false);
                });
        }
        public void DoGetApplyTrial()
        {
            // Delays the request by half a second through a scheduled timer, which fires on the
            // calling thread's run loop. Call this from the main thread.
            NSTimer.CreateScheduledTimer(0.5f, (NSTimer obj) =>
            {
                doGetApplyTrial();
                return;
            });
        }
        void closeWindow()
        {
            // Reached from the worker thread and from timers, so it re-posts itself to the main
            // thread before touching the window.
            if (!NSThread.IsMain)
            {
                BeginInvokeOnMainThread(() =>
                {
                    closeWindow();
                });
                return;
            }

            // Set before closing, so the flag already reads true while the window closes.
            IsCloseWindow = true;

            Window.CloseWindow();
        }

        /// <summary>
        /// 设置收取按钮 加载菊花
        /// </summary>
        /// <param name="state"></param>
        private void setReceviceState(bool state, bool setTip)
        {
            // A state of true disables all three buttons and shows a spinning indicator; false
            // reverses both. setTip also hides any tip shown by setlblError.
            if (!NSThread.IsMain)
            {
                BeginInvokeOnMainThread(() =>
                {
                    setReceviceState(state, setTip);
                });
                return;
            }

            if (setTip)
            {   
                guidTip.HideTip("setReceviceState", null, 0);
            }

            btnRecevice.ToObject<tbButton>().SetEnabled(!state);
            btnDontShow.Enabled = !state;
            btnContinue.Enabled = !state;

            prgDo.Hidden = !state;
            if (state)
            {
                prgDo.StartAnimation(null);
            }
            else
            {
                prgDo.StopAnimation(null);
            }

        }

        private void setlblError(string text, bool error)
        {
            if (!NSThread.IsMain)
            {
                BeginInvokeOnMainThread(() =>
                {
                    setlblError(text, error);
                });
                return;
            }
            NSView vi;

            vi = viewMain;

            // Despite the method name, the text is shown as a tip over viewMain for success and
            // for failure alike.
            guidTip.ShowTip("setlblError", vi, text, 3, null, 0f, false, false);
        }

        private GuidTipController _guidTip;
        /// <summary>
        /// Created on first use. It is only reached on the main thread, because both of its callers
        /// marshal there first.
        /// </summary>
        private GuidTipController guidTip
        {
            get
            {
                if (_guidTip is null)
                {
                    _guidTip = new GuidTipController();
                }
                return _guidTip;
            }
        }

        private void btnClose_Activated(object sender, EventArgs e)
        {
            // Logs the close click under the guide window key, then closes the dialog.
            TD.Shares.Collect(null, AirModelKey.GuidWindow, AirModelKey.ClickGetApplyTrialWindowClose);
            closeWindow();
        }
    }
}
