/*
 * Shows a three-page guide window with sliding images, page-dot buttons, left and right arrows,
 * and a title and prompt text. On the first page it also shows a link that opens an online FAQ
 * page. AwakeFromNib configures the window, fills three parallel lists (images, dot buttons,
 * prompt strings) that share one page index, wires the handlers and selects page 0. Every page
 * change, whether from arrows, dots or ShowWindow, goes through the currGuidIndex setter. The
 * setter rejects out-of-range values, re-centres the texts through setlblTitle and animates all
 * images into place.
 */
using System;
using System.Collections.Generic;
using AppKit;
using CoreAnimation;
using CoreGraphics;
using Foundation;

namespace GarroVik
{
    /// <summary>
    /// Registered under the Objective-C name AndroidUSBGuid so the nib can create this window
    /// class; it adds nothing beyond the tbNSWindow base.
    /// </summary>
    [Register("AndroidUSBGuid")]
    public class AndroidUSBGuid : tbNSWindow
    {
        /// <summary>
        /// Used by the runtime when it wraps an existing native window object.
        /// </summary>
        public AndroidUSBGuid(IntPtr handle) : base(handle)
        {
        }

        /// <summary>
        /// Called when the window is decoded from the nib.
        /// </summary>
        [Export("initWithCoder:")]
        public AndroidUSBGuid(NSCoder coder) : base(coder)
        {
        }

        public override void AwakeFromNib()
        {
            base.AwakeFromNib();
        }
    }

    /// <summary>
    /// Registered so the nib can bind this controller; it also implements ICWindow, mostly with
    /// empty members.
    /// </summary>
    [Register("AndroidUSBGuidController")]
    public class AndroidUSBGuidController : NSWindowController, ICWindow
    {
        /// <summary>
        /// Backing field for currGuidIndex; only the setter writes it, after range checking, so it
        /// stays between 0 and the image count minus one.
        /// </summary>
        int _guidIndex;
        /// <summary>
        /// The three lists are parallel: entry i of images, dot buttons and prompts all belong to
        /// page i. The setter indexes prompts and buttons using the bound taken from the image
        /// list, so all three must stay the same length.
        /// </summary>
        List<NSImageView> _lstGuidImages = new List<NSImageView>();
        List<NSButton> _lstGuidButtons = new List<NSButton>();
        /// <summary>
        /// Each entry packs a page title and its prompt as title^prompt, which setlblTitle splits
        /// apart.
        /// </summary>
        List<string> _lstPrompts = new List<string>();

        public AndroidUSBGuidController(IntPtr handle) : base(handle)
        {
        }

        [Export("initWithCoder:")]
        public AndroidUSBGuidController(NSCoder coder) : base(coder)
        {
        }

        /// <summary>
        /// Loads the nib named AndroidUSBGuid. NSWindowController loads it lazily, when Window is
        /// first used or the window is shown, and that load triggers AwakeFromNib.
        /// </summary>
        public AndroidUSBGuidController() : base("AndroidUSBGuid")
        {
        }

        public override void ShowWindow(NSObject sender)
        {
            base.ShowWindow(sender);
            // Resets to the first page on each show. The setter has no equal-value check, so even
            // when already on page 0 it re-runs the text layout and the animation.
            currGuidIndex = 0;
        }

        public override void AwakeFromNib()
        {
            base.AwakeFromNib();
            // The order matters. The setter reads the lists filled by initControls, and it needs
            // btnLink already sized by InitControlTitles. Any exception is logged and the
            // remaining steps are skipped, leaving the window partly set up.
            try
            {
                initControls();
                initControlImages();
                InitControlTitles(ICWindowEventArgs.Empty);
                initControlActions();
                currGuidIndex = 0;
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "CastGuideController.AwakeFromNib");
            }
        }

        void initControls()
        {
            var rc = Window.Frame;
            var window = Window;
            var titleHeight = window.TitleHeight();
            // The window is made non-opaque, shadowed and draggable from anywhere in its
            // background.
            window.AcceptsMouseMovedEvents = true;
            window.HasShadow = true;
            window.IsOpaque = false;
            window.MovableByWindowBackground = true;
            window.Delegate = new TBWindowDelegate(0);

            window.Title = "";
            Window.Identifier = "castguid";
            // With ReleasedWhenClosed set, AppKit releases the window when it closes instead of
            // only hiding it.
            window.ReleasedWhenClosed = true;
            // The content height is 400 minus titleHeight, and viewMain is then sized to that
            // content height plus the same titleHeight. viewMain therefore ends up 620 by 400 and
            // reaches into the title bar region.
            Window.SetContentSize(new CGSize(620, 400 - titleHeight));

            // Stops AppKit from offsetting this window from earlier windows when it is shown.
            ShouldCascadeWindows = false;

            // Miniaturize and zoom get no handler; only the close button is given
            // btnClose_Activated.
            window.StandWindowButtonHide(NSWindowButton.MiniaturizeButton, null);
            window.StandWindowButtonHide(NSWindowButton.ZoomButton, null);
            window.StandWindowButtonHide(NSWindowButton.CloseButton, btnClose_Activated);

            viewMain.SetFrameSize(new CGSize(window.ContentView.Frame.Size.Width, window.ContentView.Frame.Size.Height + titleHeight));

            viewMain.SetFrameOrigin(CGPoint.Empty);
            // viewMain is used as a TBTitleView, styled as a white rounded panel offering only a
            // close button, and then installed as the window's title view.
            var titleView = viewMain.ToObject<TBTitleView>();
            titleView.BackgroundColor = ThemeColor.WhiteColor;
            titleView.CornerRadius = 4;
            titleView.DrawLeftBar = false;
            titleView.DrawGarroVikLogo = false;
            titleView.DrawTitleBar = false;
            titleView.StandWindowButtons = StandWindowButtonEnum.Close;
            Window.SetTitleView(titleView, true);

            lblTitle.TextColor = ThemeColor.WhiteColor;
            lblTitle.Font = ThemeFont.SystemFontOfSize(15);

            lblPrompt.TextColor = ThemeColor.WhiteColor;
            lblPrompt.AlphaValue = 0.8f;
            lblPrompt.Font = ThemeFont.SystemFontOfSize(13);

            viewTitle.ToObject<WhiteView>().BackgroundColor = ThemeColor.CastGuidTitleColor;

            // The adding order fixes the page mapping: imgGuid1, btnGuid1 and the first prompt are
            // page 0, and so on up to page 2.
            _lstGuidImages.Add(imgGuid1);
            _lstGuidImages.Add(imgGuid2);
            _lstGuidImages.Add(imgGuid3);

            _lstGuidButtons.Add(btnGuid1);
            _lstGuidButtons.Add(btnGuid2);
            _lstGuidButtons.Add(btnGuid3);

            // Localized texts must not contain '^', because setlblTitle splits on it and takes the
            // text before it as the title and the text after it as the prompt.
            _lstPrompts.Add($"{"Cast_Android_Guide_1".LocalString()}^{"Cast_Android_Guide_1_Prompt".LocalString()}");
            _lstPrompts.Add($"{"Cast_Android_Guide_2".LocalString()}^{"Cast_Android_Guide_2_Prompt".LocalString()}");
            _lstPrompts.Add($"{"Cast_Android_Guide_2".LocalString()}^{"Cast_Android_Guide_3_Prompt".LocalString()}");
        }

        /// <summary>
        /// Handler given to the close button in initControls, so the TD.Shares.Collect call is made
        /// on each close through that button.
        /// </summary>
        void btnClose_Activated(object sender, EventArgs e)
        {
            TD.Shares.Collect(null, AirModelKey.GuidWindow, AirModelKey.CloseGuidWindow);
            Window.Close();
        }

        /// <summary>
        /// The guide images come from NSImage_Extension.LocalImage. The arrow hover and exit images
        /// go through ResourcesHelper.GetImage, which finds the bundle image by name without its
        /// extension.
        /// </summary>
        void initControlImages()
        {
            imgGuid1.Image = NSImage_Extension.LocalImage("cast_android_guibe1.tiff");
            imgGuid2.Image = NSImage_Extension.LocalImage("cast_android_guibe2.tiff");
            imgGuid3.Image = NSImage_Extension.LocalImage("cast_android_guibe3.tiff");
            // The 'as' cast yields null if the outlet is not a tbSpecialButton; the next line then
            // throws, and AwakeFromNib logs it. Hover and exit share one image with background
            // highlighting off, so the arrow looks the same whether or not the pointer is over it.
            var btnLeft = btnGuidLeft as tbSpecialButton;
            btnLeft.AllowMouseDownBackground = false;
            btnLeft.AllowMouseHoverBackground = false;
            btnLeft.MouseHoverImage = ResourcesHelper.GetImage("cast_guid_left.tiff");
            btnLeft.MouseExitImage = ResourcesHelper.GetImage("cast_guid_left.tiff");
            btnLeft.DisabledImage = NSImage_Extension.LocalImage("cast_guid_left.tiff");

            var btnRight = btnGuidRight as tbSpecialButton;
            btnRight.AllowMouseDownBackground = false;
            btnRight.AllowMouseHoverBackground = false;
            btnRight.MouseHoverImage = ResourcesHelper.GetImage("cast_guid_right.png");
            btnRight.MouseExitImage = ResourcesHelper.GetImage("cast_guid_right.png");
            btnRight.DisabledImage = NSImage_Extension.LocalImage("cast_guid_right.png");


        }

        /// <summary>
        /// Called once from AwakeFromNib; calling it again would subscribe each handler a second
        /// time, so it would run twice per click. All three dot buttons share btnGuid1_Activated,
        /// which tells them apart by sender.
        /// </summary>
        void initControlActions()
        {
            btnLink.Activated += btnLink_Activated;
            btnGuidLeft.Activated += btnGuidLeft_Activated;
            btnGuidRight.Activated += btnGuidRight_Activated;
            btnGuid1.Activated += btnGuid1_Activated;
            btnGuid2.Activated += btnGuid1_Activated;
            btnGuid3.Activated += btnGuid1_Activated;
        }

        void btnLink_Activated(object sender, EventArgs e)
        {
            TD.Shares.Collect(null, AirModelKey.GuidWindow, AirModelKey.OpenAndroidUSBDebugGuid);
            // UrlAndroidUSBDebugFAQ is used as a format string, with the filtered language name
            // filling its {0} placeholder.
            AirHelper.OpenUrl(string.Format(AirSetting.UrlAndroidUSBDebugFAQ, AirConfig.Shares.FilterLanguageName));
        }

        void btnGuid1_Activated(object sender, EventArgs e)
        {
            // Any sender other than btnGuid2 or btnGuid3, including btnGuid1, maps to page 0.
            int index = 0;
            if (sender == btnGuid2)
                index = 1;
            else if (sender == btnGuid3)
                index = 2;

            currGuidIndex = index;
        }

        void btnGuidRight_Activated(object sender, EventArgs e)
        {
            // Goes through the setter, which ignores out-of-range values: on page 2 this passes 3,
            // the setter returns, and the index stays 2. The right arrow is also hidden on the
            // last page.
            currGuidIndex++;
        }

        void btnGuidLeft_Activated(object sender, EventArgs e)
        {
            // Likewise, on page 0 this passes -1 and nothing changes.
            currGuidIndex--;
        }

        int currGuidIndex
        {
            get { return _guidIndex; }
            set
            {
                // Out-of-range values are dropped silently, leaving text, images and buttons as
                // they were. Before initControls fills the lists, every value is out of range.
                if (value < 0 || value >= _lstGuidImages.Count)
                    return;
                _guidIndex = value;
                // The text is replaced immediately; only the image frames below are animated.
                setlblTitle(_lstPrompts[value], value);

                // All frame changes made through the Animator proxies inside this transaction run
                // together over 0.6 seconds with ease-in-ease-out timing.
                CATransaction.Begin();
                CATransaction.AnimationDuration = 0.6f;
                CATransaction.AnimationTimingFunction = CAMediaTimingFunction.FromName(CAMediaTimingFunction.EaseInEaseOut);
                for (int i = 0; i < _lstGuidImages.Count; i++)
                {
                    // Each image keeps its own y and is placed by its distance from the current
                    // page, one image width per page. With width W and value 1, image 0 goes to x
                    // = -W, image 1 to 0 and image 2 to W. With value 0 they sit at 0, W and 2W.
                    var y = _lstGuidImages[i].Frame.Y;
                    var img = _lstGuidImages[i];
                    var location = new CGPoint(0, y);
                    if (i < value)
                    {
                        location = new CGPoint(-1 * (value - i) * img.Frame.Width, y);
                    }
                    else if (i > value)
                    {
                        location = new CGPoint(img.Frame.Width * (i - value), y);
                    }
                    (img.Animator as NSView).SetFrameOrigin(location);
                    // Only the current page's dot button gets the selected image; the others get
                    // the normal one.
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

                // The left arrow is hidden on the first page and the right arrow on the last
                // (index 2 with three images).
                btnGuidLeft.Hidden = value == 0;
                btnGuidRight.Hidden = value == _lstGuidImages.Count - 1;
            }
        }

        /// <summary>
        /// Lays out the texts inside viewTitle for one page. Without a '^' in the title, lblPrompt
        /// is hidden (the flag is named hideLink) and lblTitle is centred alone. Otherwise link,
        /// prompt and title are stacked as one block that is centred vertically.
        /// </summary>
        void setlblTitle(string title, int index)
        {
            var parts = title.Split('^');
            var hideLink = parts.Length == 1;
            lblPrompt.Hidden = hideLink;
            if (!hideLink)
                lblPrompt.StringValue = parts[1];
            lblTitle.StringValue = parts[0];
            // Both labels are measured within 580 by 50 and given the full 580 width, so the
            // horizontal centring below uses 580 rather than the text width.
            var constraintSize = new CoreGraphics.CGSize(580, 50);

            const float margin = 12;
            var rcVi = viewTitle.Frame;
            var rcTitle = lblTitle.TextBounds(constraintSize.Width, constraintSize.Height);
            var rcPrompt = lblPrompt.TextBounds(constraintSize.Width, constraintSize.Height);
            var rcLink = btnLink.Frame;
            lblTitle.SetFrameSize(new CoreGraphics.CGSize(constraintSize.Width, rcTitle.Height));
            lblPrompt.SetFrameSize(new CoreGraphics.CGSize(constraintSize.Width, rcPrompt.Height));
            // On pages other than 0 the link takes no height; on page 0 its height includes the
            // 12-point margin.
            if (index != 0)
                rcLink = new CGRect(0, 0, 0, 0);
            else
                rcLink = new CGRect(0, 0, rcLink.Width, rcLink.Height + margin);

            if (hideLink)
            {
                lblTitle.SetFrameOrigin((new CGPoint((rcVi.Width - constraintSize.Width) / 2, (rcVi.Height - rcTitle.Height) / 2)).ToInt());

            }
            else
            {
                // Example for page 0, with viewTitle height 120, title 20, prompt 36 and link 20
                // (+12 = 32): the total is 100, so startY = 10, giving link at 10, prompt at 42
                // and title at 90. On page 1 the link counts as 0, so startY = 26, prompt at 26
                // and title at 74.
                var startY = (rcVi.Height - (rcTitle.Height + rcPrompt.Height + margin + rcLink.Height)) / 2;
                var x = (rcVi.Width - constraintSize.Width) / 2;
                btnLink.SetFrameOrigin(new CGPoint((rcVi.Width - rcLink.Width) / 2, startY).ToInt());
                lblPrompt.SetFrameOrigin(new CGPoint(x, startY + rcLink.Height).ToInt());
                lblTitle.SetFrameOrigin(new CGPoint(x, startY + rcPrompt.Height + margin + rcLink.Height).ToInt());

            }
            // Link visibility follows the page index alone, not the '^' check; in the title-only
            // branch the link is not repositioned.
            btnLink.Hidden = index != 0;

        }

        /// <summary>
        /// Part of ICWindow and also called from AwakeFromNib. SizeToFit makes btnLink's frame fit
        /// its localized title, and setlblTitle reads that frame for its width and height.
        /// </summary>
        public void InitControlTitles(ICWindowEventArgs e)
        {
            var rc = Window.Frame;
            lblCaption.StringValue = "Cast_Android_Guid_Title".LocalString();
            btnLink.Title = "Cast_Android_Guid_Link".LocalString();

            btnLink.Font = ThemeFont.SystemFontOfSizeThin(12);
            btnLink.SetTextColor(ThemeColor.WhiteColor);
            btnLink.SizeToFit();

        }

        /// <summary>
        /// The remaining ICWindow members are empty here. The get-only properties below are never
        /// assigned, so they read as null or false.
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

        public void SendAction(string actionName, params object[] args)
        {
        }

        /// <summary>
        /// Hides the base Window property with a cast, which throws InvalidCastException if the
        /// nib's window is not an AndroidUSBGuid.
        /// </summary>
        public new AndroidUSBGuid Window
        {
            get { return (AndroidUSBGuid)base.Window; }
        }

        public AirDevice CurrentDevice { get; }
        public string Url { get; set; }
        public string Identify { get; }
        public NSView View { get; }
        public bool ShowPushFailedView { get; }
        public NSWindowController WindowController { get; }
        public NSViewController ViewController { get; }

        /// <summary>
        /// Outlets are bound by name from the nib when it loads.
        /// </summary>
        [Outlet]
        NSButton btnGuid1 { get; set; }

        [Outlet]
        NSButton btnGuid2 { get; set; }

        [Outlet]
        NSButton btnGuid3 { get; set; }

        [Outlet]
        NSButton btnGuidLeft { get; set; }

        [Outlet]
        NSButton btnGuidRight { get; set; }

        [Outlet]
        NSButton btnLink { get; set; }

        [Outlet]
        NSImageView imgGuid1 { get; set; }

        [Outlet]
        NSImageView imgGuid2 { get; set; }

        [Outlet]
        NSImageView imgGuid3 { get; set; }

        [Outlet]
        NSTextField lblCaption { get; set; }

        [Outlet]
        NSTextField lblPrompt { get; set; }

        [Outlet]
        NSTextField lblTitle { get; set; }

        [Outlet]
        NSView viewMain { get; set; }

        [Outlet]
        NSView viewTitle { get; set; }

        /// <summary>
        /// Disposes each outlet that is still set and clears it, so any later use of an outlet
        /// finds null.
        /// </summary>
        void ReleaseDesignerOutlets()
        {
            if (viewMain != null)
            {
                viewMain.Dispose();
                viewMain = null;
            }

            if (btnGuid1 != null)
            {
                btnGuid1.Dispose();
                btnGuid1 = null;
            }

            if (btnGuid2 != null)
            {
                btnGuid2.Dispose();
                btnGuid2 = null;
            }

            if (btnGuid3 != null)
            {
                btnGuid3.Dispose();
                btnGuid3 = null;
            }

            if (btnGuidLeft != null)
            {
                btnGuidLeft.Dispose();
                btnGuidLeft = null;
            }

            if (btnGuidRight != null)
            {
                btnGuidRight.Dispose();
                btnGuidRight = null;
            }

            if (btnLink != null)
            {
                btnLink.Dispose();
                btnLink = null;
            }

            if (imgGuid1 != null)
            {
                imgGuid1.Dispose();
                imgGuid1 = null;
            }

            if (imgGuid2 != null)
            {
                imgGuid2.Dispose();
                imgGuid2 = null;
            }

            if (imgGuid3 != null)
            {
                imgGuid3.Dispose();
                imgGuid3 = null;
            }

            if (lblCaption != null)
            {
                lblCaption.Dispose();
                lblCaption = null;
            }

            if (lblPrompt != null)
            {
                lblPrompt.Dispose();
                lblPrompt = null;
            }

            if (lblTitle != null)
            {
                lblTitle.Dispose();
                lblTitle = null;
            }

            if (viewTitle != null)
            {
                viewTitle.Dispose();
                viewTitle = null;
            }
        }
    }
}
