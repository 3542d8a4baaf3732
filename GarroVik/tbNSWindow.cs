/*
 * Extends NSWindow so that key presses go to public handlers, a custom title view can sit under
 * the window's content, and focus changes update every open window. SetTitleView stores the view
 * in a cache field and adds it to the frame view, behind the existing subviews. It also hides each
 * standard title-bar button that the view's own buttons stand in for. When this window becomes
 * key, setWindowState walks all application windows. It marks only this window's title view and
 * controller as active, and every other one as inactive. CloseWindow notifies OnWindowClose before
 * closing.
 */
using System;
using AppKit;
using CoreFoundation;
using CoreGraphics;
using CoreServices;
using Foundation;
using ObjCRuntime;

namespace GarroVik
{
    public class tbNSWindow : NSWindow
    {
        public EventHandler<NSEvent> WindowKeyDown;
        public EventHandler<NSEvent> WindowKeyUp;
        public EventHandler OnWindowClose;

        public ShowAlertModeEnum ShowAlertMode { get; set; } = ShowAlertModeEnum.Sheet;

        //cache
        NSView _titleView;

        public tbNSWindow() : base()
        {
            Initialize();
        }

        public tbNSWindow(CGRect contentRect, NSWindowStyle aStyle, NSBackingStore bufferingType, bool deferCreation, NSScreen screen) : base(contentRect, aStyle, bufferingType, deferCreation, screen)
        {
        }

        public tbNSWindow(IntPtr handle) : base(handle)
        {
            Initialize();
        }

        [Export("initWithCoder:")]
        public tbNSWindow(NSCoder coder) : base(coder)
        {
            Initialize();
        }
        private void Initialize()
        {
            this.UseAquaAppearnce();
        }

        /// <summary>
        /// Read-only; it is null until SetTitleView runs, and setWindowState of every tbNSWindow
        /// reads it to update activation state.
        /// </summary>
        public NSView TitleView
        {
            get
            {
                return _titleView;
            }
        }

        public void SetTitleView(NSView titleView, bool hiddenTitleView = true)
        {
            _titleView = titleView;
            // Lets the title view stretch with the frame view when the window is resized.
            _titleView.AutoresizingMask = NSViewResizingMask.WidthSizable | NSViewResizingMask.HeightSizable;
            this.HideTitleBar();
            var ContentView = base.ContentView;
            // The content view's superview is the window's frame view. Inserting below Subviews[0]
            // puts the title view behind the content, so this line expects the frame view to have
            // at least one subview.
            NSView MaskView = ContentView.Superview;
            MaskView.AddSubview(_titleView, NSWindowOrderingMode.Below, MaskView.Subviews[0]);
            if (titleView.IsEqualOrSubclassOf<TBTitleView>())
            {
                // Each custom button hides its system counterpart. FullScreen hides both the
                // full-screen and zoom buttons, and TrafficLightButtons hides nothing.
                foreach (var item in titleView.ToObject<TBTitleView>().Buttons)
                {
                    switch (item.ButtonStyle)
                    {
                        case StandWindowButtonEnum.Close:
                            this.StandWindowButtonHide(NSWindowButton.CloseButton);
                            break;
                        case StandWindowButtonEnum.FullScreen:
                            this.StandWindowButtonHide(NSWindowButton.FullScreenButton);
                            this.StandWindowButtonHide(NSWindowButton.ZoomButton);
                            break;
                        case StandWindowButtonEnum.Minimize:
                            this.StandWindowButtonHide(NSWindowButton.MiniaturizeButton);
                            break;
                        case StandWindowButtonEnum.Zoom:
                            this.StandWindowButtonHide(NSWindowButton.ZoomButton);
                            break;
                        case StandWindowButtonEnum.TrafficLightButtons:
                            break;
                    }
                }
            }
        }

        #region  标题状态设置
        public override void BecomeKeyWindow()
        {
            // Activation state is pushed to all windows before AppKit completes the key-window
            // change.
            setWindowState();
            base.BecomeKeyWindow();
        }

        private void onBecomeKeyWindow()
        {
            
        }

        private void setWindowState()
        {
            try
            {
                // Clears any hover state left over from before the window lost focus.
                if (this.TitleView != null && this.TitleView.IsEqualOrSubclassOf<tbStandWindowButtonView>())
                {
                    this.TitleView.ToObject<tbStandWindowButtonView>().IsMouseEntered = false;
                }

                // isActivate is true only for this window, so exactly one title view and
                // controller receive the active state.
                foreach (NSWindow window in NSApplication.SharedApplication.Windows)
                {
                    tbNSWindow tbwindow = null;
                    bool isActivate = false;
                    isActivate = window.IsEqual(this);
                    if (window.IsEqualOrSubclassOf<tbNSWindow>())
                    {
                        tbwindow = window.ToObject<tbNSWindow>();
                    }

                    if (tbwindow != null && tbwindow.TitleView != null && tbwindow.TitleView.IsEqualOrSubclassOf<tbStandWindowButtonView>())
                    {
                        tbwindow.TitleView.ToObject<tbStandWindowButtonView>().IsActivated = isActivate;
                    }

                    // Only window controllers that implement ICWindow get Active or Deactivate
                    // calls; other windows are updated through their title view alone.
                    var SController = window.WindowController as ICWindow;
                    if (SController != null)
                    {
                        if (isActivate)
                        {
                            SController.Active(ICWindowEventArgs.Empty);
                        }
                        else
                        {
                            SController.Deactivate(ICWindowEventArgs.Empty);
                        }
                    }
                }
            }
            catch (Exception ee)
            {
                // Failures are logged and not rethrown, so becoming key still continues in
                // base.BecomeKeyWindow.
                Log.Warning(ee, "setWindowState");
            }
        }

        public void CloseWindow()
        {
            try
            {
                // The handlers run before Close, so they still see an open window.
                ReleasedWhenClosed = true;
                OnWindowClose?.Invoke(this, EventArgs.Empty);
                this.Close();
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "tbNSWindow.CloseWindow");
            }
        }
        #endregion

        public override void KeyDown(NSEvent theEvent)
        {
            // The base is not called, so a key press with no handler attached is dropped here.
            WindowKeyDown?.Invoke(this, theEvent);
        }

        public override void KeyUp(NSEvent theEvent)
        {
            WindowKeyUp?.Invoke(this, theEvent);
        }

    }
}
