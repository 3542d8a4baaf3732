/*
 * Runs a five-slide casting guide window. Each slide is an image view that slides sideways, with
 * five page-dot buttons, left and right arrows, and a title with an optional prompt line.
 * AwakeFromNib styles the window and fills three parallel lists of slides, dots and localized
 * texts. It then loads the slide images while a background thread fetches a QR code for the cast
 * link and paints it onto the first slide, and finally wires the buttons. Every way of changing
 * slides goes through the currGuidIndex setter, which checks bounds, lays out the text, animates
 * all slide frames, swaps the dot images and hides the arrows at the ends.
 */
using System;
using System.Collections.Generic;
using SeldeVia;

using AppKit;
using CoreAnimation;
using CoreGraphics;
using Foundation;
using Newtonsoft.Json;

namespace GarroVik
{
    public partial class CastGuideController : NSWindowController, ICWindow
    {
        /// <summary>
        /// Backing value for currGuidIndex, the position of the visible slide; the setter keeps it
        /// within 0 to _lstGuidImages.Count - 1.
        /// </summary>
        int _guidIndex = 0;
        /// <summary>
        /// Filled in parallel in initControls, so index i in all three lists refers to the same
        /// slide. The setter checks bounds against _lstGuidImages only and indexes the other two
        /// with the same value, so all three must keep the same length.
        /// </summary>
        List<NSImageView> _lstGuidImages = new List<NSImageView>();
        List<NSButton> _lstGuidButtons = new List<NSButton>();
        List<string> _lstPrompts = new List<string>();

		public CastGuideController (IntPtr handle) : base (handle)
		{
		}

		[Export ("initWithCoder:")]
		public CastGuideController (NSCoder coder) : base (coder)
		{
		}

        /// <summary>
        /// Loads the window from the nib named CastGuide.
        /// </summary>
        public CastGuideController () : base ("CastGuide")
        {
        }

        /// <summary>
        /// Going back to slide 0 on every show re-runs the setter, which snaps the slides, dots,
        /// arrows and text back to the start even if the window was left on a later slide.
        /// </summary>
        public override void ShowWindow (NSObject sender)
        {
            base.ShowWindow(sender);
            currGuidIndex = 0;
        }

        public override void AwakeFromNib ()
        {
            base.AwakeFromNib ();

            // initControls must run first because it fills the lists the setter needs. Any
            // exception is only logged, so a failure in one step skips every step after it.
            try
            {
                initControls();
                initControlImages ();
                initControlTitles ();
                initControlActions();
            }
            catch (Exception ex)
            {
                Serilog.Log.Warning (ex, "CastGuideController.AwakeFromNib");
            }
		}

        public new CastGuide Window 
        { 
            get { return (CastGuide)base.Window; } 
        }

        void initControls()
        {
            var frame = Window.Frame;
            var window = Window;
            var titleheight = window.TitleHeight();
            window.AcceptsMouseMovedEvents = true;
            window.HasShadow = true;
            window.IsOpaque = false;
            window.MovableByWindowBackground = true;
            window.Delegate = new TBWindowDelegate(0);
            window.Title = "";
            Window.Identifier = "castguid";
            window.ReleasedWhenClosed = true;


            // Subtracting the title bar height makes the whole window, title bar included, 620 by
            // 400 points.
            Window.SetContentSize(new CGSize(620, 400-titleheight));
            ShouldCascadeWindows = false;

            window.StandWindowButtonHide(NSWindowButton.MiniaturizeButton);
            window.StandWindowButtonHide(NSWindowButton.ZoomButton);
            window.StandWindowButtonHide(NSWindowButton.CloseButton, btnClose_Activated);
            

            // Adding the title bar height back lets viewMain reach under the title bar, so it
            // covers the full window from the origin.
            viewMain.SetFrameSize(new CGSize(window.ContentView.Frame.Size.Width, window.ContentView.Frame.Size.Height + titleheight));
            viewMain.SetFrameOrigin(CGPoint.Empty);

            var titleview = viewMain.ToObject<TBTitleView>();
            titleview.BackgroundColor = ThemeColor.WhiteColor;
            titleview.CornerRadius = 4;
            titleview.DrawLeftBar = false;
            titleview.DrawGarroVikLogo = false;
            titleview.DrawTitleBar = false;
            titleview.StandWindowButtons = StandWindowButtonEnum.Close;


            Window.SetTitleView(titleview, true);

            lblTitle.TextColor = ThemeColor.WhiteColor;
            lblTitle.Font = ThemeFont.SystemFontOfSizeThin(18);

            lblPrompt.TextColor = ThemeColor.WhiteColor;
            lblPrompt.AlphaValue = 0.8f;
            lblPrompt.Font = ThemeFont.SystemFontRegularThin;

            viewTitle.ToObject<WhiteView>().BackgroundColor = ThemeColor.CastGuidTitleColor;


            // The add order sets the slide order: imgGuid1, btnGuid1 and the first prompt make
            // slide 0, and so on.
            _lstGuidImages.Add(imgGuid1);
            _lstGuidImages.Add(imgGuid2);
            _lstGuidImages.Add(imgGuid3);
            _lstGuidImages.Add(imgGuid4);
			_lstGuidImages.Add(imgGuid5);
			_lstGuidButtons.Add(btnGuid1);
            _lstGuidButtons.Add(btnGuid2);
            _lstGuidButtons.Add(btnGuid3);
            _lstGuidButtons.Add(btnGuid4);
			_lstGuidButtons.Add(btnGuid5);

			_lstPrompts.Add(Localization.Cast_Guide_v2_1.LocalString());
            _lstPrompts.Add(Localization.Cast_Guide_v2_2.LocalString());
            _lstPrompts.Add(Localization.Cast_Guide_v2_3.LocalString());
            _lstPrompts.Add(Localization.Cast_Guide_v2_4.LocalString());
			_lstPrompts.Add(Localization.Cast_Guide_v2_5.LocalString());
			// Must stay after the prompts are added, because the setter reads _lstPrompts[value];
			// it also gives the slides their starting positions.
			currGuidIndex = 0;
        }

        /// <summary>
        /// Builds the cast link from the channel ID, with "0" treated as no channel, then gets a
        /// 296 by 296 QR image. When IsLessMacOS10x11 is true it asks a web service for it, passing
        /// edge 296 and version 6; otherwise AirHelper draws it locally. Errors are logged and the
        /// callback still runs once, possibly with null. It runs on the background thread started
        /// by getguid1.
        /// </summary>
        void getCastLinkQRCodeImage(Action<NSImage> action)
        {
            NSImage image = null;
            try
            {
                var strChannelID = SeldeVia.Common.GetChannelID();
                if (strChannelID == "0") { strChannelID = ""; }
                var url = string.Format(AirSetting.UrlCastLink, strChannelID);
                if (SeldeVia.Common.IsLessMacOS10x11())
                {
                    var edgeLength = 296;
                    var version = 6;
                    var strUrl = string.Format(AirSetting.UrlGetQRCode, edgeLength, version, url);
                    var executeResult = WebHelper.Shares.GetString(strUrl, 15, false);
                    // A null result leaves image null, and the callback receives null.
                    if (executeResult != null)
                    {
                        image = new NSImage(executeResult.Value.ToObject<NSData>());
                    }

                }
                else
                {
                    image = AirHelper.GetQRCodeImage(url, new CGSize(296, 296));
                }

            }
            catch (Exception ex)
            {
                Serilog.Log.Warning(ex, "getCastLinkQRCodeImage");
            }

            action?.Invoke(image);

        }

        void btnClose_Activated(object sender, EventArgs e)
        {
            // Reports the close through TD.Shares.Collect before closing; initControls set the
            // window to be released when closed.
            TD.Shares.Collect(null, AirModelKey.GuidWindow, AirModelKey.CloseGuidWindow, "", FunctionSucceed.None);
            Window.Close();
        }



        void initControlTitles()
        {

        }

        /// <summary>
        /// The QR lookup can go over the network, so it runs off the main thread; AwakeFromNib
        /// carries on while slide 1 shows its plain image.
        /// </summary>
        void getguid1()
        {
            ThreadManager.Shares.Start("getCastLinkQRCodeImage", () =>
            {
                getCastLinkQRCodeImage(setimgGuid1);
            });

        }

        void setimgGuid1(NSImage image)
        {
            // The callback arrives on the background thread, while AppKit drawing and view updates
            // belong on the main thread, so the method re-queues itself there and returns.
            if (!NSThread.IsMain)
            {
                base.BeginInvokeOnMainThread(() => setimgGuid1(image));
                return;
            }

            var qrcode = image;
            var picguide1 = NSImage_Extension.LocalImage("pic_guid_01.png");
            if (qrcode.IsValid())
            {
                // The whole QR image, e.g. 296 by 296, is scaled into a 148 by 148 square at (137,
                // 28) in the slide image's own coordinates while focus is locked on it. If the
                // code isn't valid, the slide shows without one.
                var point = new CGPoint(138 - 1, 27 + 1);
                var size = new CGSize(148, 148);

                picguide1.LockFocus();
                qrcode.DrawInRect(new CGRect(point, size), new CGRect(CGPoint.Empty, qrcode.Size), NSCompositingOperation.SourceOver, 1f);
                picguide1.UnlockFocus();

            }

            imgGuid1.Image = picguide1;
            imgGuid1.NeedsDisplay = true;
        }

        void initControlImages()
        {
            // Slide 1 gets its plain image at once so it isn't empty while the QR fetch runs;
            // setimgGuid1 replaces it later.
            imgGuid1.Image = NSImage_Extension.LocalImage("pic_guid_01.png");
            getguid1();
            imgGuid2.Image = NSImage_Extension.LocalImage("pic_guid_02.png");
            imgGuid3.Image = NSImage_Extension.LocalImage("pic_guid_03.png");
            imgGuid4.Image = NSImage_Extension.LocalImage("pic_guid_04.png");
            imgGuid5.Image = NSImage_Extension.LocalImage("pic_guid_05.png");

            // The arrow outlets must be tbSpecialButton instances in the nib. Otherwise the cast
            // gives null, and the resulting exception ends AwakeFromNib's setup before
            // initControlActions runs.
            var left = btnGuidLeft as tbSpecialButton;
            left.AllowMouseDownBackground = false;
            left.AllowMouseHoverBackground = false;
            left.MouseHoverImage = ResourcesHelper.GetImage("ic_back_hover.png");
            left.MouseExitImage = ResourcesHelper.GetImage("ic_back.png");
            left.DisabledImage = NSImage_Extension.LocalImage("ic_back_disable.png");

            var right = btnGuidRight as tbSpecialButton;
            right.AllowMouseDownBackground = false;
            right.AllowMouseHoverBackground = false;
            right.MouseHoverImage = ResourcesHelper.GetImage("ic_next_hover.png");
            right.MouseExitImage = ResourcesHelper.GetImage("ic_next.png");
            right.DisabledImage = NSImage_Extension.LocalImage("ic_next_disable.png");

        }

        void initControlActions()
        {
            // All five dot buttons share one handler, which works out the slide from the sender.
            btnGuidLeft.Activated += btnGuidLeft_Activated;
            btnGuidRight.Activated += btnGuidRight_Activated;
            btnGuid1.Activated += btnGuid1_Activated;
            btnGuid2.Activated += btnGuid1_Activated;
            btnGuid3.Activated += btnGuid1_Activated;
            btnGuid4.Activated += btnGuid1_Activated;
			btnGuid5.Activated += btnGuid1_Activated;
		}

        void btnGuid1_Activated(object sender, EventArgs e)
        {
            // Compares the sender with each dot outlet; e.g. btnGuid4 gives 3, so the fourth slide
            // shows. A sender matching none falls back to 0.
            var index = 0;
            if (sender == btnGuid2) { index = 1; }
            else if (sender == btnGuid3) 
            { 
                index = 2;
            }
            else if (sender == btnGuid4) { index = 3; }
			else if (sender == btnGuid5) { index = 4; }
			currGuidIndex = index;
        }

        void btnGuidRight_Activated(object sender, EventArgs e)
        {
            // There is no end check here: on the last slide this asks for 5, which the setter
            // ignores, so nothing moves.
            currGuidIndex += 1;
        }

        void btnGuidLeft_Activated(object sender, EventArgs e)
        {
            // On the first slide this asks for -1, which the setter ignores.
            currGuidIndex -= 1;
        }

        int currGuidIndex 
        {
            get { return _guidIndex; }
            // Setting any value, even the current one, redoes the layout and animation; an
            // out-of-range value returns before anything changes.
            set
            {
                if (value < 0 || value >= _lstGuidImages.Count) { return; }
                _guidIndex = value;

                setlblTitle(_lstPrompts[value]);

                // Frame changes made through the views' animators inside this transaction animate
                // together over 0.6 seconds with ease-in-ease-out timing.
                CATransaction.Begin();
                CATransaction.AnimationDuration = 0.6f;
                CATransaction.AnimationTimingFunction = CAMediaTimingFunction.FromName(CAMediaTimingFunction.EaseInEaseOut);

                // Each slide i is placed at x = (i - value) times its own width, keeping its y.
                // For value 2 and width 620, slides 0 to 4 go to -1240, -620, 0, 620 and 1240, so
                // the chosen slide sits at 0 with the others lined up on either side.
                for (int i = 0; i < _lstGuidImages.Count; i++)
                {
                    var currY = _lstGuidImages[i].Frame.Y;
                    NSImageView imgView = _lstGuidImages[i];
                    var point = new CGPoint(0, currY);

                    if (i < value)
                    {
                        point = new CGPoint((-1) * (value - i) * imgView.Frame.Width, currY);
                    }
                    else if (i > value)
                    {
                        point = new CGPoint(imgView.Frame.Width * (i - value), currY);
                    }
                    (imgView.Animator as NSView).SetFrameOrigin(point);

                    if (i == value)
                    {
                        _lstGuidButtons[i].Image = NSImage_Extension.LocalImage("img_guid_sel.png");
                    }
                    else
                    {
                        _lstGuidButtons[i].Image = NSImage_Extension.LocalImage("img_guid_nor.png");
                    }

                }

                CATransaction.Commit();
                // Arrows are hidden at the ends: value 0 hides the left one and value 4, the last
                // of five, hides the right one.
                btnGuidLeft.Hidden = value == 0;
                btnGuidRight.Hidden = value == _lstGuidImages.Count - 1;
            }
        }

        #region ICWindow implements

        public AirDevice CurrentDevice
        {
            get
            {
                return null;
            }
        }

        public string Url
        {
            get
            {
                return null;
            }

            set
            {
            }
        }

        public string Identify
        {
            get
            {
                return null;
            }
        }

        public NSView View
        {
            get
            {
                return null;
            }
        }

        public bool ShowPushFailedView
        {
            get
            {
                return false;
            }
        }

        public NSWindowController WindowController
        {
            get
            {
                return null;
            }
        }

        public NSViewController ViewController
        {
            get
            {
                return null;
            }
        }

        void setlblTitle(string title)
        {
            // The text holds the title before a '^' and the prompt after it. With no '^' the
            // prompt is hidden and only the title is used, and parts after a second '^' are
            // dropped. Both labels get width 580 and the height their text needs within 120.
            var arrTitle = title.Split('^');
            var hiddenPrompt = arrTitle.Length == 1;
            lblPrompt.Hidden = hiddenPrompt;
            if (!hiddenPrompt)
            {
                lblPrompt.StringValue = arrTitle[1];
            }

            lblTitle.SetAttribute(arrTitle[0], ThemeColor.WhiteColor, ThemeFont.SystemFontOfSizeThin(16), NSLineBreakMode.ByWordWrapping, 6, NSTextAlignment.Center, -1, 0);
            var titleSize = new CGSize(580, 120);
            float setpY = 6;
            var viewRect = viewTitle.Frame;
            var titleBounds = lblTitle.TextBounds(titleSize.Width, titleSize.Height);
            var promptBounds = lblPrompt.TextBounds(titleSize.Width, titleSize.Height);
            lblTitle.SetFrameSize(new CGSize(titleSize.Width, titleBounds.Height));
            lblPrompt.SetFrameSize(new CGSize(titleSize.Width, promptBounds.Height));

            if (hiddenPrompt)
            {
                // Alone, the title is centered both ways in viewTitle.
                lblTitle.SetFrameOrigin(
                    new CGPoint(
                        (viewRect.Width - titleSize.Width) / 2,
                        (viewRect.Height - titleBounds.Height) / 2
                        ).ToInt());
            }
            else
            {
                // Title and prompt are centered as one block with 6 points between them, the
                // prompt at y and the title at the larger y. E.g. viewTitle height 100, title 40
                // and prompt 20 give y = (100 - 66) / 2 = 17, so the prompt is at 17 and the title
                // at 43.
                nfloat y = (viewRect.Height - (titleBounds.Height + promptBounds.Height + setpY)) / 2;
                nfloat x = (viewRect.Width - titleSize.Width) / 2;
                lblPrompt.SetFrameOrigin(
                    new CGPoint(x, y).ToInt());
                lblTitle.SetFrameOrigin(
                    new CGPoint(x, y + promptBounds.Height + setpY).ToInt());
            }
        }

        public void InitControlTitles (ICWindowEventArgs e)
        {
        }

        public void Resize (ICWindowEventArgs e)
        {
        }

        public void Reload (ICWindowEventArgs e)
        {
        }

        bool _isActivated = false;

        public void WhenClose (ICWindowEventArgs e)
        {
        }

        public void Active (ICWindowEventArgs e)
        {
            _isActivated = true;
        }

        public void Deactivate (ICWindowEventArgs e)
        {
            _isActivated = false;
        }

        public void Load (ICWindowEventArgs e)
        {
        }

        public void SendAction (string actionName, params object[] args)
        {
            
        }

        #endregion
    }
}
