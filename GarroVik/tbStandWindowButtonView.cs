/*
 * An NSView that hosts a row of custom window buttons (close, minimize, zoom, full screen), chosen
 * through the StandWindowButtons flags. Setting the flags removes earlier button subviews,
 * rebuilds the list in a fixed order and lays the buttons out left to right near the view's top
 * edge. It also subscribes to application activate and resign notifications, so every button
 * follows the app's active state. A tracking area drives MouseMoved and MouseExited, which
 * hit-test the whole button strip and set the hover state on all buttons at once.
 */
using Foundation;
using System;
using System.Resources;
using AppKit;
using Serilog;
using System.Collections.Generic;
using System.Linq;
using CoreGraphics;

namespace GarroVik
{
    public class tbStandWindowButtonView : NSView
    {

        /// <summary>
        /// Read on each layout pass. Zero selects the compact layout; a positive value centers the
        /// buttons vertically in a band of this height at the top.
        /// </summary>
        public int TitleHeight { get; set; }
        public float CornerRadius { get; set; }
        public NSColor BackgroundColor { get; set; }

        #region Constructors
        /// <summary>
        /// Gives the button size and, when TitleHeight is nonzero, the x of the first button.
        /// Assigning ButtonRect triggers a relayout.
        /// </summary>
        private CGRect _buttonRect = new CGRect(16, 10, 12, 12);
        private CGRect _normalButtonRect = new CGRect(10, 10, 12, 12);
        private StandWindowButtonEnum _StandWindowButtons;
        private List<tbStandardWindowButton> _buttons = new List<tbStandardWindowButton>();
        /// <summary>
        /// The gap between buttons, and also the left and top margin in the TitleHeight 0 layout.
        /// </summary>
        private const float _buttonSplitWidth = 8f;

        public tbStandWindowButtonView()
        {

        }

        // Called when created from unmanaged code
        public tbStandWindowButtonView(IntPtr handle) : base(handle)
        {
            // Only this constructor gives BackgroundColor a value; the parameterless one leaves it
            // null.
            this.BackgroundColor = NSColor.Control;
        }

        #endregion

        public CGRect ButtonRect
        {
            get { return _buttonRect; }
            set
            {
                _buttonRect = value;
                this.changeButtonLocation();
            }
        }

        public CGRect NormalButtonRect
        {
            get { return _normalButtonRect; }
            set
            {
                _normalButtonRect = value;
                this.changeButtonLocation();
            }
        }

        /// <summary>
        /// set stand window button action by action type
        /// </summary>
        public void StandWindowButtonAction(StandWindowButtonEnum buttonStyle, EventHandler action)
        {
            // Does nothing until StandWindowButtons has created buttons, so call it after setting
            // the flags.
            if (_buttons == null || _buttons.Count == 0)
            {
                return;
            }
            foreach (var button in _buttons)
            {
                if (button.ButtonStyle == buttonStyle)
                {
                    // Clears the target Action and adds the handler to Activated. Only the first
                    // button of the style is changed, and repeated calls keep adding handlers.
                    button.Action = null;
                    button.Activated += action;
                    break;
                }
            }
        }

        public StandWindowButtonEnum StandWindowButtons
        {
            get
            {
                return this._StandWindowButtons;
            }
            set
            {
                try
                {
                    // Only subviews that are tbStandardWindowButton are removed; any other
                    // subviews stay.
                    foreach (var item in this.Subviews)
                    {
                        if (item.IsEqualOrSubclassOf<tbStandardWindowButton>())
                        {
                            item.RemoveFromSuperview();
                        }
                    }
                }
                catch (Exception ex)
                {

                    Log.Warning(ex, "StandWindowButtons");
                }
                this._StandWindowButtons = value;
                this.addButtons(value);
            }
        }

        private void didBecomeActiveNotification()
        {
            if (_buttons != null && _buttons.Count > 0)
            {
                _buttons.ForEach(obj => obj.IsActivated = true);
            }
        }

        private void didResignActiveNotification()
        {
            if (_buttons != null && _buttons.Count > 0)
            {
                _buttons.ForEach(obj => obj.IsActivated = false);
            }
        }

        /// <summary>
        /// Write-only; the state is fanned out to every button.
        /// </summary>
        public bool IsActivated
        {
            set
            {
                if (value)
                {
                    this.didBecomeActiveNotification();
                }
                else
                {
                    this.didResignActiveNotification();
                }
            }
        }

        public bool IsMouseEntered
        {
            set
            {
                if (value)
                {
                    this.setMouseHoverInStandWindowButton();
                }
                else
                {
                    this.setMouseLeaveStandWindowButton();
                }
            }
        }

        /// <summary>
        /// Adds the buttons.
        /// </summary>
        /// <param name="standWindowButton">Stand window button.</param>
        private void addButtons(StandWindowButtonEnum standWindowButton)
        {
            using (new NSAutoreleasePool())
            {
                _buttons = new List<tbStandardWindowButton>();
                // Flags are tested in a fixed order, so the row is always Close, Minimize, Zoom,
                // FullScreen from left to right, whatever order the flags were combined in.
                if ((standWindowButton & StandWindowButtonEnum.Close) == StandWindowButtonEnum.Close)
                {
                    _buttons.Add(new tbStandardWindowButton(StandWindowButtonEnum.Close));
                }
                if ((standWindowButton & StandWindowButtonEnum.Minimize) == StandWindowButtonEnum.Minimize)
                {
                    _buttons.Add(new tbStandardWindowButton(StandWindowButtonEnum.Minimize));
                }
                if ((standWindowButton & StandWindowButtonEnum.Zoom) == StandWindowButtonEnum.Zoom)
                {
                    _buttons.Add(new tbStandardWindowButton(StandWindowButtonEnum.Zoom));
                }
                if ((standWindowButton & StandWindowButtonEnum.FullScreen) == StandWindowButtonEnum.FullScreen)
                {
                    _buttons.Add(new tbStandardWindowButton(StandWindowButtonEnum.FullScreen));
                }
                this.changeButtonLocation();

                // Observers are added only when at least one button exists.
                if (_buttons.Count > 0)
                {
                    Foundation.NSNotificationCenter.DefaultCenter.AddObserver(NSApplication.DidBecomeActiveNotification, notify => didBecomeActiveNotification());
                    Foundation.NSNotificationCenter.DefaultCenter.AddObserver(NSApplication.DidResignActiveNotification, notify => didResignActiveNotification());
                }
            }
        }

        /// <summary>
        /// Maps the sender's style to the window's close, miniaturize, zoom or full-screen call.
        /// Nothing happens when the view has no window.
        /// </summary>
        private void button_Activated(object sender, EventArgs e)
        {
            var button = sender.ToObject<tbStandardWindowButton>();
            if (this.Window == null) { return; }
            switch (button.ButtonStyle)
            {
                case StandWindowButtonEnum.Close:
                    this.Window.PerformClose(null);
                    break;
                case StandWindowButtonEnum.Minimize:
                    this.Window.Miniaturize(null);
                    break;
                case StandWindowButtonEnum.Zoom:
                    this.Window.Zoom(null);
                    break;
                case StandWindowButtonEnum.FullScreen:
                    this.Window.ToggleFullScreen(null);
                    break;
            }
        }

        public List<tbStandardWindowButton> Buttons
        {
            get { return this._buttons; }
        }

        /// <summary>
        /// Each of these finders returns null when its style was not among the flags.
        /// </summary>
        public NSButton FullScreenButton { get { return this._buttons.Find(aa => aa.ButtonStyle == StandWindowButtonEnum.FullScreen); } }

        public NSButton ZoomButton { get { return this._buttons.Find(aa => aa.ButtonStyle == StandWindowButtonEnum.Zoom); } }

        public NSButton CloseButton { get { return this._buttons.Find(aa => aa.ButtonStyle == StandWindowButtonEnum.Close); } }

        public NSButton MinimizeButton { get { return this._buttons.Find(aa => aa.ButtonStyle == StandWindowButtonEnum.Minimize); } }

        /// <summary>
        /// Changes the button location.
        /// </summary>
        private void changeButtonLocation()
        {
            if (_buttons == null || _buttons.Count == 0)
            {
                return;
            }
            // Example with TitleHeight 0, 12x12 buttons and frame height 40: x starts at 8 and y =
            // 40 - 12 - 8 = 20, eight points below the top. With TitleHeight 38 and frame height
            // 400: x starts at _buttonRect.Left (16) and y = 362 + (38 - 12) / 2 = 375, centred in
            // the top band.
            var bx = this.TitleHeight == 0 ? _buttonSplitWidth : _buttonRect.Left;
            var by = _buttonRect.Top;
            var bw = _buttonRect.Width;
            var bh = _buttonRect.Height;

            by = this.TitleHeight == 0 ? this.Frame.Height - _buttonRect.Height - bx : (this.Frame.Height - this.TitleHeight) + ((this.TitleHeight - bh) / 2);

            foreach (var button in _buttons)
            {
                this.AddSubview(button);
                button.SetFrameSize(new CGSize(bw, bh).ToInt());
                button.SetFrameOrigin(new CGPoint(bx, by).ToInt());
                // Flexible bottom and right margins keep the buttons pinned to the top-left corner
                // when the view resizes.
                button.AutoresizingMask = NSViewResizingMask.MinYMargin | NSViewResizingMask.MaxXMargin;
                button.IsActivated = true;
                // With the default rect, each next button starts 12 + 8 = 20 points further right.
                bx += bw + _buttonSplitWidth;
            }
        }

        public override void MouseMoved(NSEvent theEvent)
        {
            if (_buttons != null && _buttons.Count > 0)
            {
                // Hover is all-or-nothing: the pointer anywhere over the strip highlights every
                // button.
                this.IsMouseEntered = mouseInStandWindowButtons(theEvent.LocationInWindow);
            }
            // Called when the pointer is moved
            base.MouseMoved(theEvent);

        }

        const float _mouseMoveSplit = 6f;

        private bool mouseInStandWindowButtons(CGPoint location)
        {
            var bx = this.TitleHeight == 0 ? _buttonSplitWidth : _buttonRect.Left;
            var by = _buttonRect.Top;
            var bw = _buttonRect.Width;
            var bh = _buttonRect.Height;

            by = this.TitleHeight == 0 ? this.Frame.Height - _buttonRect.Height - bx : (this.Frame.Height - this.TitleHeight) + ((this.TitleHeight - bh) / 2);

            // The strip width covers all buttons plus the gaps between them; three 12-point
            // buttons give 3*12 + 2*8 = 52. The origin math repeats changeButtonLocation and must
            // stay in step with it.
            bw = _buttons.Count * bw + (((_buttons.Count - 1)) * _buttonSplitWidth);
            // LocationInWindow is in window coordinates; passing null converts from the window
            // into this view.
            var p = this.ConvertPointFromView(location, null);
            var r = new CGRect(bx, by, bw, bh);
            return this.IsMouseInRect(p, r);
        }

        /// <summary>
        /// Sets the check in stand window button.
        /// </summary>
        private void setMouseHoverInStandWindowButton()
        {
            if (_buttons != null && _buttons.Count > 0)
            {
                _buttons.ForEach(obj => obj.IsMouseEntered = true);
            }
        }

        private void setMouseLeaveStandWindowButton()
        {
            if (_buttons != null && _buttons.Count > 0)
            {
                _buttons.ForEach(obj => obj.IsMouseEntered = false);
            }
        }

        public override void MouseExited(NSEvent theEvent)
        {
            if (_buttons != null && _buttons.Count > 0)
            {
                // The position is tested again instead of clearing hover outright.
                this.IsMouseEntered = mouseInStandWindowButtons(theEvent.LocationInWindow);
            }
            // Called when the pointer is exited
            base.MouseExited(theEvent);

        }

        public override void UpdateTrackingAreas()
        {
            base.UpdateTrackingAreas();
            // Nulling the field makes the getter build a fresh area from the current Bounds, and
            // that new area is then added.
            this.RemoveTrackingArea(this.TrackingArea);
            this.TrackingArea = null;
            this.AddTrackingArea(this.TrackingArea);

        }

        private NSTrackingArea _trackingArea;
        private NSTrackingArea TrackingArea
        {
            get
            {
                if (this._trackingArea == null)
                {
                    // ActiveAlways keeps hover tracking live while the app is inactive, and
                    // InVisibleRect makes the area follow the visible rect.
                    _trackingArea = new NSTrackingArea(this.Bounds, NSTrackingAreaOptions.MouseEnteredAndExited | NSTrackingAreaOptions.MouseMoved | NSTrackingAreaOptions.InVisibleRect | NSTrackingAreaOptions.ActiveAlways, this, null);
                }
                return this._trackingArea;
            }
            set
            {
                this._trackingArea = value;
            }
        }

        public override void ResizeSubviewsWithOldSize(CoreGraphics.CGSize oldSize)
        {
            base.ResizeSubviewsWithOldSize(oldSize);
            // Hover is cleared on every resize; the next MouseMoved sets it again if the pointer
            // is still over the strip.
            IsMouseEntered = false;
        }
    }
}
