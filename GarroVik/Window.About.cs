/*
 * Defines the About window and its controller for an AppKit app. GarroVikAbout is an empty window
 * subclass, and GarroVikAboutController loads it from the "GarroVikAbout" nib. When the nib
 * awakes, the controller fills the localized texts and lays out the three link buttons, wires
 * their selectors, then styles and centers the window. The buttons open the website or the privacy
 * page for the current language, or show feedback. Most ICWindow members are empty or return fixed
 * values.
 */
using System;
using System.Linq;
using Foundation;
using AppKit;
using SeldeVia;
using Serilog;

namespace GarroVik
{
    #region GarroVikAbout
    /// <summary>
    /// Register exposes the class to the Objective-C runtime under this name, so the nib can
    /// instantiate it.
    /// </summary>
    [Register("GarroVikAbout")]
    public class GarroVikAbout : tbNSWindow
    {
        #region Constructors

        public GarroVikAbout()
        {
            Initialize();
        }

        // Called when created from unmanaged code
        public GarroVikAbout(IntPtr handle) : base(handle)
        {
            Initialize();
        }
        // Called when created directly from a XIB file
        [Export("initWithCoder:")]
        public GarroVikAbout(NSCoder coder) : base(coder)
        {
            Initialize();
        }

        // Shared initialization code
        void Initialize()
        {
        }


        void ReleaseDesignerOutlets()
        {
        }

        #endregion
    }
    #endregion

    #region GarroVikAboutController
    /// <summary>
    /// Registered under the name the nib uses to create the controller.
    /// </summary>
    [Register("GarroVikAboutController")]
    public class GarroVikAboutController : NSWindowController, ICWindow
    {
        #region Properties

        /// <summary>
        /// The nib loader sets these outlets. InitControlTitles and initControls dereference them
        /// without null checks, so each must be connected in the nib.
        /// </summary>
        [Outlet]
        NSButton btnGarroVik { get; set; }

        [Outlet]
        NSButton btnFeedback { get; set; }

        [Outlet]
        NSButton btnPrivacy { get; set; }

        [Outlet]
        NSImageView imgIcon { get; set; }

        [Outlet]
        NSTextField lblCompany { get; set; }

        [Outlet]
        NSTextField lblIntroduce { get; set; }

        [Outlet]
        NSTextField lblTitle { get; set; }

        [Outlet]
        NSTextField lblVersion { get; set; }


        /// <summary>
        /// Disposes each outlet's managed wrapper and clears the property. Each step checks for
        /// null, so a second call does nothing.
        /// </summary>
        void ReleaseDesignerOutlets()
        {
            if (btnFeedback != null)
            {
                btnFeedback.Dispose();
                btnFeedback = null;
            }

            if (btnGarroVik != null)
            {
                btnGarroVik.Dispose();
                btnGarroVik = null;
            }
            
            if (btnPrivacy != null)
            {
                btnPrivacy.Dispose();
                btnPrivacy = null;
            }

            if (imgIcon != null)
            {
                imgIcon.Dispose();
                imgIcon = null;
            }

            if (lblCompany != null)
            {
                lblCompany.Dispose();
                lblCompany = null;
            }

            if (lblIntroduce != null)
            {
                lblIntroduce.Dispose();
                lblIntroduce = null;
            }

            if (lblTitle != null)
            {
                lblTitle.Dispose();
                lblTitle = null;
            }

            if (lblVersion != null)
            {
                lblVersion.Dispose();
                lblVersion = null;
            }
        }

        #endregion

        #region ICWindow
        /// <summary>
        /// Sets all texts first, because the layout below sizes buttons and the window from the
        /// text. The version text fills the "About_Version" format with the version description. It
        /// appends " (Beta)" for beta builds, then the bundle version in parentheses for develop
        /// builds.
        /// </summary>
        public void InitControlTitles(ICWindowEventArgs e)
        {
            using (new NSAutoreleasePool())
            {
                //title
                lblTitle.StringValue = ResourcesHelper.GetString("Cast_About_Title");

                //version
                lblVersion.StringValue = string.Format(ResourcesHelper.GetString("About_Version"), Common.GetSoftVersionDescription() + (Common.IsBeta ? " (Beta)" : "") + (tbCommon.IsDevelop ? $" ({Common.GetBundleVersion()})" : ""));

                //company
                lblCompany.StringValue = ResourcesHelper.GetString("Common_copyright_info");

                //navigation buttons
                btnGarroVik.Title = ResourcesHelper.GetString("About_Website_Button");
                btnPrivacy.Title = ResourcesHelper.GetString("About_Privacy_Button");
                btnFeedback.Title = LocalizationExtensions.LocalString("Feedback_Title");

                //text
                lblIntroduce.SetAttribute(new System.nfloat(4), LocalizationExtensions.LocalString("home.about_cast_des"), ThemeColor.SmokeBlackColor, NSTextAlignment.Left, ThemeFont.SystemFontOfSize(12), -1, NSLineBreakMode.ByWordWrapping, -1);

                // Each button is fitted to its title, then held to a minimum width: 80 for the
                // website button and 90 for the other two. A title that fits in 64 points still
                // gets 80.
                btnGarroVik.SizeToFit();
                if (btnGarroVik.Frame.Width < 80)
                {
                    btnGarroVik.SetFrameSize(new CoreGraphics.CGSize(80, btnGarroVik.Frame.Height));
                }

                btnPrivacy.SizeToFit();
                if (btnPrivacy.Frame.Width < 90)
                {
                    btnPrivacy.SetFrameSize(new CoreGraphics.CGSize(90, btnPrivacy.Frame.Height));
                }

                // Buttons are chained left to right, each starting 2 points left of the previous
                // button's right edge, so their borders overlap. A website button ending at x=180
                // puts the privacy button at x=178, and its y stays as in the nib.
                btnPrivacy.SetFrameOrigin(new CoreGraphics.CGPoint(btnGarroVik.Frame.Right - 2, btnPrivacy.Frame.Top).ToInt());

                btnFeedback.SizeToFit();
                if (btnFeedback.Frame.Width < 90)
                {
                    btnFeedback.SetFrameSize(new CoreGraphics.CGSize(90, btnFeedback.Frame.Height));
                }

                btnFeedback.SetFrameOrigin(new CoreGraphics.CGPoint(btnPrivacy.Frame.Right - 2, btnFeedback.Frame.Top).ToInt());
                // Keeps a 60-point margin right of the feedback button. If its right edge is 400,
                // the content grows to 460 unless it is already wider, and the window never
                // shrinks here.
                nfloat width = btnFeedback.Frame.Right + 60;
                if (width > Window.ContentView.Frame.Width)
                {
                    this.Window.SetContentSize(new CoreGraphics.CGSize(width, Window.ContentView.Frame.Height));
                }

                lblVersion.SizeToFit();

                //when set text, If text height is more than label height, you need to modify window height.
                var textSize = lblIntroduce.TextBounds(280, 200);

                // Grows only the content height, by the overflow plus 17 points. Text needing 90
                // points in a 60-point label adds 47, and nothing changes when the text fits.
                if (textSize.Height > lblIntroduce.Frame.Height)
                {
                    var offsetHeight = textSize.Height - lblIntroduce.Frame.Height;
                    offsetHeight += 17;
                    var originSize = Window.ContentView.Frame.Size;
                    this.Window.SetContentSize(new CoreGraphics.CGSize(originSize.Width, originSize.Height + offsetHeight));
                }
            }
            #endregion
        }

        #region Constructors

        // Called when created from unmanaged code
        public GarroVikAboutController(IntPtr handle) : base(handle)
        {
            Initialize();
        }
        // Called when created directly from a XIB file
        [Export("initWithCoder:")]
        public GarroVikAboutController(NSCoder coder) : base(coder)
        {
            Initialize();
        }
        // Call to load from the XIB/NIB file
        public GarroVikAboutController() : base("GarroVikAbout")
        {
            Initialize();
        }
        // Shared initialization code
        void Initialize()
        {
        }

        #endregion

        /// <summary>
        /// Hides the base property with a cast. A null window stays null, but a window of another
        /// class throws InvalidCastException.
        /// </summary>
        new public GarroVikAbout Window
        {
            get { return (GarroVikAbout)base.Window; }
        }

        #region ICWindow

        public string Url { get; set; }

        public string Identify { get { return ""; } }

        /// <summary>
        /// After showing the window, lists it in the application's Windows menu under the localized
        /// About title.
        /// </summary>
        public override void ShowWindow(NSObject sender)
        {
            base.ShowWindow(sender);
            if (this.Window != null)
            {
                AppKit.NSApplication.SharedApplication.ChangeWindowsItem(this.Window, ResourcesHelper.GetString("Cast_MainMenu_About"), false);
            }
        }

        /// <summary>
        /// Centers the window via ToCenter once the nib is loaded; initControls centers it again.
        /// </summary>
        public override void WindowDidLoad()
        {
            base.WindowDidLoad();
            this.ToCenter();
        }

        public void Resize(ICWindowEventArgs e)
        {
        }

        public AirDevice CurrentDevice { get; set; }

        public NSView View { get { return Window.ContentView; } }

        public bool ShowPushFailedView { get { return false; } }

        public NSWindowController WindowController { get { return this; } }

        public NSViewController ViewController { get { return null; } }

        public void Reload(ICWindowEventArgs e)
        {
        }

        public void WhenClose(ICWindowEventArgs e)
        {
        }

        public void Load(ICWindowEventArgs e)
        {
        }

        /// <summary>
        /// Set by Active and cleared by Deactivate.
        /// </summary>
        bool _isActivated;
        public void Active(ICWindowEventArgs e)
        {
            _isActivated = true;
        }

        public void Deactivate(ICWindowEventArgs e)
        {
            _isActivated = false;
        }

        public void SendAction(string actionName, params object[] args)
        {

        }
        #endregion

        #region NSWindow

        /// <summary>
        /// Runs after the nib has connected every outlet, the first point where the controls can be
        /// touched. Titles and layout come first, then button actions, then window styling.
        /// </summary>
        public override void AwakeFromNib()
        {
            base.AwakeFromNib();

            using (new NSAutoreleasePool())
            {
                this.InitControlTitles(ICWindowEventArgs.Empty);
                initControlActions();
                initControls();
            }
        }

        void initControls()
        {
            using (new NSAutoreleasePool())
            {
                // Makes the title bar transparent, lets the window be dragged by its background,
                // and hides the minimize and zoom buttons.
                Window.TitlebarAppearsTransparent = true;
                Window.MovableByWindowBackground = true;
                Window.StandWindowButtonHide(NSWindowButton.MiniaturizeButton);
                Window.StandWindowButtonHide(NSWindowButton.ZoomButton);
                lblVersion.TextColor = ThemeColor.SmokeBlackColor;
                lblCompany.TextColor = ThemeColor.GrayColor;
            }
            Window.Center();
        }

        /// <summary>
        /// These selector strings must match the Export names on the handlers below. Renaming one
        /// side without the other disconnects the button.
        /// </summary>
        void initControlActions()
        {
            btnGarroVik.Action = new ObjCRuntime.Selector("btnGarroVik_Action:");
            btnPrivacy.Action = new ObjCRuntime.Selector("btnPrivacy_Action:");
            btnFeedback.Action = new ObjCRuntime.Selector("btnFeedback_Action:");
        }

        [Export("btnFeedback_Action:")]
        void btnFeedback_Action(NSButton sender)
        {
            // Shows the feedback window through the shared app delegate.
            AppDelegate.Shares.ShowFeedback();
        }
        [Export("btnPrivacy_Action:")]
        void btnPrivacy_Action(NSButton sender)
        {
            // Fills the privacy URL format with the current filtered language name and opens it.
            AirHelper.OpenUrl(string.Format(AirSetting.UrlPrivacyPolicy, AirConfig.Shares.FilterLanguageName));
        }
        #endregion
        [Export("btnGarroVik_Action:")]
        void btnGarroVik_Action(NSButton sender)
        {
            // Fills the home page URL format with the current filtered language name and opens it.
            AirHelper.OpenUrl(string.Format(AirSetting.UrlGarroVikCastHome, AirConfig.Shares.FilterLanguageName));
        }
    }
    #endregion
}
