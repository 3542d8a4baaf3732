/*
 * Shows live thumbnails, one per attached display, and lets the user pick which display the given
 * device casts. AwakeFromNib sizes and styles the window first, then builds the tiles, titles and
 * button handlers. The tiles sit side by side in a scroll view, and a repeating timer recaptures
 * them every 1.5 seconds until the window closes. Clicking a tile deselects the others. The share
 * button forwards the selected display to the dock window and to either the live or the daemon
 * casting service, then closes the window.
 */
using SeldeVia;
using AppKit;
using Foundation;
using System;
using System.CodeDom.Compiler;

namespace GarroVik
{
    [Register("SwitchDesktopController")]
    public class SwitchDesktopController : NSWindowController
    {
        /// <summary>
        /// Supplies MirrorObject.CurrentScreen for the initial selection and the ids for the switch
        /// call. Only the constructor taking a device sets it, and initScreens reads it.
        /// </summary>
        private AirDevice _device;
        /// <summary>
        /// Non-null while thumbnails are being refreshed; stopCaptureTimer invalidates and clears
        /// it.
        /// </summary>
        private NSTimer _tmrCapture;
        private int _appPid;
        private DockWindowController _dockWindow;

        [Export("initWithCoder:")]
        public SwitchDesktopController(NSCoder coder)
          : base(coder)
        {
        }

        public SwitchDesktopController(IntPtr handle)
          : base(handle)
        {
        }

        public SwitchDesktopController(DockWindowController dockWindow, AirDevice device)
          : base("SwitchDesktop")
        {
            _dockWindow = dockWindow;
            _device = device;
        }

        public AirDevice CurrentDevice
        {
            get
            {
                return _device;
            }
        }

        /// <summary>
        /// Order matters: initWindow sizes viewMain, and initScreens later reads viewMain's frame
        /// to size the scroll view.
        /// </summary>
        public override void AwakeFromNib()
        {
            base.AwakeFromNib();
            using (new NSAutoreleasePool())
            {
                initWindow();
                initControls();
                initControlTitles();
                initControlActions();
            }
        }

        public SwitchDesktop Window
        {
            get
            {
                return (SwitchDesktop)base.Window;
            }
        }

        private void initWindow()
        {
            var frame = this.Window.Frame;
            var nwindow = this.Window;
            // The title bar height is taken off the content size and added back to viewMain, so
            // the view covers the title area too. With a 22-point title bar, the content is
            // 920×535 and viewMain is 920×557.
            float titleHeight = (float)NSView_Extension.TitleHeight(nwindow);
            nwindow.AcceptsMouseMovedEvents = true;
            nwindow.HasShadow = true;
            nwindow.IsOpaque = false;
            nwindow.MovableByWindowBackground = true;
            nwindow.Delegate = new TBWindowDelegate(0.0f);
            nwindow.Title = "";
            this.Window.Identifier = "switchdesktop";
            nwindow.ReleasedWhenClosed = true;
            this.Window.SetContentSize(new CoreGraphics.CGSize(920f, 557f - titleHeight));
            this.ShouldCascadeWindows = false;
            NSView_Extension.StandWindowButtonHide(nwindow, NSWindowButton.MiniaturizeButton, null);
            NSView_Extension.StandWindowButtonHide(nwindow, NSWindowButton.ZoomButton, null);
            // Only the close button gets a handler; it goes to closeWindow so the capture timer
            // stops along with the window.
            NSView_Extension.StandWindowButtonHide(nwindow, NSWindowButton.CloseButton, new EventHandler(this.btnClose_Activated));
            this.viewMain.SetFrameSize(new CoreGraphics.CGSize(nwindow.ContentView.Frame.Size.Width, nwindow.ContentView.Frame.Size.Height + titleHeight));
            this.viewMain.SetFrameOrigin(CoreGraphics.CGPoint.Empty);
            TBTitleView titleView = this.viewMain.ToObject<TBTitleView>();
            titleView.BackgroundColor = ThemeColor.FromRgba(239, 239, 239, 1f);
            titleView.CornerRadius = 4f;
            titleView.DrawLeftBar = false;
            titleView.DrawGarroVikLogo = false;
            titleView.DrawTitleBar = false;
            titleView.StandWindowButtons = StandWindowButtonEnum.All;
            this.Window.SetTitleView(titleView, true);
        }

        private void btnClose_Activated(object sender, EventArgs e)
        {
            this.closeWindow();
        }

        /// <summary>
        /// Stops the timer before closing so no tick touches the thumbnails after the window goes
        /// away.
        /// </summary>
        private void closeWindow()
        {
            this.stopCaptureTimer();
            this.Window.CloseWindow();
        }

        private void initControls()
        {
            var frame = this.Window.Frame;
            this.btnShareDesktop.ToObject<tbButton>().ToGreenStyle("Cast_PCcast_Switch_Cast_Btn".LocalString(), frame.Width, 18f, 28f, 20f, 0, 100f, 0.0f);
            this.initScreens();
        }

        /// <summary>
        /// Tiles are 400×250 at y 20, placed 420 apart starting at x 30. The document width ends as
        /// 10 + 420 × count: for two screens that is 850, and the second tile spans 450 to 850.
        /// </summary>
        private void initScreens()
        {
            this._appPid = Common.GetCurrentApplicationPid();
            this.scrScreens.BackgroundColor = NSColor.Clear;
            float x = 30f;
            float documentWidth = 30f;
            NSView documentView = new NSView();
            NSScreen[] screens = NSScreen.Screens;
            for (int index = 0; index < screens.Length; ++index)
            {
                int displayId = screens[index].GetDisplayID();
                ScreenCaptureView screenCaptureView = new ScreenCaptureView()
                {
                    Image = ScreenCaptureHelper.ScreenCapture(this._appPid, displayId),
                    Identifier = "screen-" + index.ToString(),
                    ScreenID = displayId,
                    DisplayID = index + 1
                };
                screenCaptureView.Frame = new CoreGraphics.CGRect(x, 20f, 400f, 250f);
                // Resets IsSelected and requests a redraw on every tile except the sender, leaving
                // exactly one selected once MouseDown finishes.
                screenCaptureView.Activated += (sender, e) =>
                {
                    foreach (NSView subview in this.scrScreens.DocumentView.ToObject<NSView>().Subviews)
                    {
                        if ((object)subview != sender)
                        {
                            subview.ToObject<ScreenCaptureView>().IsSelected = false;
                            subview.NeedsDisplay = true;
                        }
                    }
                };
                // Both flags come from the same comparison, so the tile of the screen being cast
                // starts selected; if no display matches, nothing is selected.
                screenCaptureView.IsCurrentScreen = displayId == this._device.MirrorObject.CurrentScreen;
                screenCaptureView.IsSelected = displayId == this._device.MirrorObject.CurrentScreen;
                x += 420f;
                documentWidth += 420f;
                documentView.AddSubview(screenCaptureView);
                screenCaptureView.NeedsDisplay = true;
            }
            documentWidth -= 20f;
            this.scrScreens.DocumentView = documentView;
            var frame = this.viewMain.Frame;
            documentView.Frame = new CoreGraphics.CGRect(0.0f, 0.0f, documentWidth, 280f);
            this.scrScreens.Frame = new CoreGraphics.CGRect(20f, 130f, frame.Width - 40f, 300f);
            // Started only after all tiles are in the document view, which the tick reads by
            // identifier.
            this.startCaptureTimer();
        }

        private void startCaptureTimer()
        {
            // Each tick recaptures every screen by index, and the Image setter disposes the old
            // thumbnail. The bound is the current screen count, so a display added after opening
            // has no tile and the null check skips it.
            this._tmrCapture = NSTimer.CreateRepeatingScheduledTimer(1.5, (Action<NSTimer>)(obj =>
            {
                NSView nsView = this.scrScreens.DocumentView.ToObject<NSView>();
                if (nsView == null)
                    return;
                for (int index = 0; index < NSScreen.Screens.Length; ++index)
                {
                    ScreenCaptureView screenCaptureView = nsView.GetSubViewForIdentifier("screen-" + index.ToString())?.ToObject<ScreenCaptureView>();
                    if (screenCaptureView != null)
                        screenCaptureView.Image = ScreenCaptureHelper.ScreenCapture(this._appPid, screenCaptureView.ScreenID);
                }
            }));
        }

        /// <summary>
        /// A second call finds the field null and returns without effect, so both close paths can
        /// call it.
        /// </summary>
        private void stopCaptureTimer()
        {
            if (this._tmrCapture == null)
                return;
            NSTimer tmrCapture = this._tmrCapture;
            if (tmrCapture != null)
                tmrCapture.Invalidate();
            this._tmrCapture = null;
        }

        private void initControlTitles()
        {
            this.lblTitle.StringValue = "Cast_PCcast_Switch_Btn".LocalString();
            this.lblTitle.SizeToFit();
            this.lblTitle.ToCenter(0.0f, (float)this.lblTitle.Frame.Y);
        }

        private void initControlActions()
        {
            this.btnShareDesktop.Activated += new EventHandler(this.btnShareDesktop_Activated);
        }

        /// <summary>
        /// Acts on the first selected tile only. DisplayID - 1 turns the one-based badge number
        /// into a zero-based index, so the second tile passes 1. IsLiveCast chooses between the
        /// live service, keyed by DeviceID, and the daemon, keyed by TargetID.
        /// </summary>
        private void btnShareDesktop_Activated(object sender, EventArgs e)
        {
            foreach (NSView subview in this.scrScreens.DocumentView.ToObject<NSView>().Subviews)
            {
                ScreenCaptureView screenCaptureView = subview.ToObject<ScreenCaptureView>();
                if (screenCaptureView.IsSelected)
                {
                    Log.Debug("Switch Desktop -> {0}, Old Screen -> {1}", screenCaptureView.ScreenID, this._device.MirrorObject.CurrentScreen);
                    this._dockWindow?.SetCurrentScreen(screenCaptureView.ScreenID, nameof(btnShareDesktop_Activated));
                    if (this._device.IsLiveCast)
                        AirRTCLiving.Shares.SetCurrentScreen(_device.DeviceID, screenCaptureView.DisplayID - 1, screenCaptureView.ScreenID);
                    else
                        AirRTCDaemon.Shares.SetCurrentScreen(_device.TargetID, screenCaptureView.DisplayID - 1, screenCaptureView.ScreenID);
                    break;
                }
            }
            // The window closes whether or not any tile was selected.
            this.closeWindow();
        }

        [Outlet]
        private NSButton btnShareDesktop { get; set; }

        [Outlet]
        private NSTextField lblTitle { get; set; }

        [Outlet]
        private NSScrollView scrScreens { get; set; }

        [Outlet]
        private TBTitleView viewMain { get; set; }

        private void ReleaseDesignerOutlets()
        {
            if (this.btnShareDesktop != null)
            {
                this.btnShareDesktop.Dispose();
                this.btnShareDesktop = null;
            }
            if (this.lblTitle != null)
            {
                this.lblTitle.Dispose();
                this.lblTitle = null;
            }
            if (this.scrScreens != null)
            {
                this.scrScreens.Dispose();
                this.scrScreens = null;
            }
            if (this.viewMain == null)
                return;
            this.viewMain.Dispose();
            this.viewMain = (TBTitleView)null;
        }
    }
}
