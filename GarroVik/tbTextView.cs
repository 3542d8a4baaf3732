/*
 * Reports mouse, key, modifier-flag, drag and key-equivalent input to assignable handlers, and can
 * fit its container's height to its text. Most mouse and key handlers can stop base handling by
 * setting Cancel on tbNSEventArgs. With AllowsAutoResize on, setting Value or editing text calls
 * reHeight. reHeight lays out the text, clamps the height between MinRowHeight and MaxRows lines
 * of a fixed 12-point line, and applies the difference to the window or to the scroll view's
 * superview. It then raises ResizeEvent. The view expects to sit two levels inside an
 * NSScrollView.
 */
using System;
using CoreGraphics;
using Foundation;
using AppKit;

namespace GarroVik
{
    [Register("tbTextView")]
    public class tbTextView: NSTextView
    {
        #region properties
        public EventHandler<tbNSEventArgs> MouseUpEvent;
        public EventHandler<tbNSEventArgs> MouseDownEvent;
        public EventHandler<tbNSEventArgs> KeyEvent;

        public event EventHandler<NSEvent> FlagsChangedEventHandler;

        public EventHandler<tbNSEventArgs> ResizeEvent;

        public EventHandler<tbNSEventArgs> DidTextChange;

        /// <summary>
        /// Key code of the latest KeyDown, recorded even when handlers cancel it, and passed to
        /// DidTextChange handlers.
        /// </summary>
        int _lastKeyCode = 0;
        /// <summary>
        /// Extra height added on every reHeight resize on top of the measured difference.
        /// </summary>
        public nfloat AdjustHeight { get; set; }

        public string OriginalValue { get; set; }

        float _minRowHeight = 15;
        /// <summary>
        /// A stored 0 reads back as 1, so reHeight always has a positive floor.
        /// </summary>
        public float MinRowHeight
        {
            get
            {
                if(_minRowHeight == 0)
                {
                    _minRowHeight = 1;
                }

                return _minRowHeight;
            }
            set
            {
                _minRowHeight = value;
            }
        }

        int _maxRows = 0;
        /// <summary>
        /// Zero or less means reHeight applies no line cap.
        /// </summary>
        public int MaxRows
        {
            get
            {
                return _maxRows;
            }
            set
            {
                _maxRows = value;
            }
        }

        /// <summary>
        /// Only assignments through this property trigger reHeight; AwakeFromNib writes base.Value
        /// and so skips it.
        /// </summary>
        public override string Value
        {
            get
            {
                return base.Value;
            }
            set
            {
                base.Value = value;
                if (AllowsAutoResize)
                {
                    this.reHeight();
                }
            }
        }

        public bool AllowsAutoResize { get; set; }

        public bool AllowsSelectionRange { get; set; }

        /// <summary>
        /// Chooses whether reHeight resizes the window (true by default from Initialize) or the
        /// scroll view's superview.
        /// </summary>
        public bool ResizeWindow { get; set; }
        /// <summary>
        /// Measures Value in a separate layout stack with this view's font and line padding, fixed
        /// width and a height of FLT_MAX so nothing is cut off. Other text attributes are not
        /// copied into the measurement.
        /// </summary>
        public CGSize GetContentSize(nfloat width)
        {
            using (NSTextStorage textStorage = new NSTextStorage(this.Value))
            using (NSTextContainer textContainer = new NSTextContainer(new CGSize(width, FLT_MAX)))
            using (NSLayoutManager layManager = new NSLayoutManager())
            {
                layManager.AddTextContainer(textContainer);

                textStorage.AddLayoutManager(layManager);
                textStorage.AddAttribute(NSStringAttributeKey.Font, this.Font, new NSRange(0, textStorage.Length));
                textContainer.LineFragmentPadding = TextContainer.LineFragmentPadding;

                layManager.EnsureLayoutForTextContainer(textContainer);
                return layManager.GetUsedRectForTextContainer(textContainer).Size;
            }
        }


        public static float FLT_MAX = 10000000;

        /// <summary>
        /// AllowsSelectionRange defaults to false, so unless it is set every proposed selection
        /// collapses to an empty range at 0.
        /// </summary>
        public override NSRange SelectionRange(NSRange proposedCharRange, NSSelectionGranularity granularity)
        {
            if (AllowsSelectionRange)
            {
                return base.SelectionRange(proposedCharRange, granularity);
            }
            else
            {
                return new NSRange(0, 0);
            }
        }

        /// <summary>
        /// Sizes the view to its laid-out text height, then moves the scroll view down by the
        /// difference and gives it the text height, keeping its top edge fixed. For example, a
        /// 40-tall scroll view with 60 of text gets Y lowered by 20 and height 60. No MinRowHeight
        /// or MaxRows clamp applies.
        /// </summary>
        public void FitHeight()
        {
            LayoutManager.EnsureLayoutForTextContainer(base.TextContainer);
            var height = LayoutManager.GetUsedRectForTextContainer(base.TextContainer).Height;
            this.SetFrameSize( new CoreGraphics.CGSize(this.Frame.Width, height).ToInt());
            var scrollView = this.Superview.Superview.ToObject<NSScrollView>();

            float subHeight = (float)(height - scrollView.Frame.Height);

            if (subHeight == 0)
            {
                return;
            }

            var frame = scrollView.Frame;
            scrollView.Frame = new CGRect(frame.X, frame.Y - subHeight, frame.Width, height).ToInt();
        }
        #endregion
        #region fields
        bool _allowsDrawInsertionPoint = true;
        #endregion

        #region properties

        public bool AllowsDrawInsertionPoint
        {
            get
            {
                return _allowsDrawInsertionPoint;
            }
            set
            {
                _allowsDrawInsertionPoint = value;
            }
        }
        #endregion

        #region constructors
        public tbTextView()
        {
            Initialize();
        }

        public tbTextView(IntPtr handle) : base(handle)
        {
            Initialize();
        }

        [Export("initWithCoder:")]
        public tbTextView(NSCoder coder) : base(coder)
        {
            Initialize();
        }

        /// <summary>
        /// Every constructor path runs this, so ResizeWindow defaults to true.
        /// </summary>
        void Initialize()
        {
            ResizeWindow = true;
        }

        #region override method
        public override bool ShouldDrawInsertionPoint
        {
            get
            {
                return AllowsDrawInsertionPoint;
            }
        }
        #endregion

        #endregion

        /// <summary>
        /// Handlers can set e.Cancel to keep the base text view from processing the click.
        /// </summary>
        public override void MouseUp(NSEvent theEvent)
        {
            tbNSEventArgs e = new tbNSEventArgs(theEvent);

            MouseUpEvent?.Invoke(this, e);

            if (!e.Cancel)
            {
                base.MouseUp(theEvent);
            }
        }

        public override void KeyDown(NSEvent theEvent)
        {
            _lastKeyCode = theEvent.KeyCode;
            tbNSEventArgs e = new tbNSEventArgs(theEvent, NSEventMask.KeyDown);

            KeyEvent?.Invoke(this, e);

            if (!e.Cancel)
            {
                base.KeyDown(theEvent);
            }
        }

        public override void KeyUp(NSEvent theEvent)
        {
            tbNSEventArgs e = new tbNSEventArgs(theEvent, NSEventMask.KeyUp);

            KeyEvent?.Invoke(this, e);

            if (!e.Cancel)
            {
                base.KeyUp(theEvent);
            }
        }

        public override void MouseDown(NSEvent theEvent)
        {
            tbNSEventArgs e = new tbNSEventArgs(theEvent);

            MouseDownEvent?.Invoke(this, e);

            if (!e.Cancel)
            {
                base.MouseDown(theEvent);
            }
        }
        /// <summary>
        /// Turns off background drawing and spell checking and lays out the text. Clearing the text
        /// through base.Value avoids an early reHeight.
        /// </summary>
        public override void AwakeFromNib()
        {
            base.AwakeFromNib();

            NSTrackingArea trackingArea = new NSTrackingArea(
                Bounds,
                NSTrackingAreaOptions.MouseEnteredAndExited |
                NSTrackingAreaOptions.ActiveAlways |
                NSTrackingAreaOptions.MouseMoved |
                NSTrackingAreaOptions.InVisibleRect,
                this,
                null
            );

            this.AddTrackingArea(trackingArea);

            this.DrawsBackground = false;
            base.Value = "";
            this.LayoutManager.EnsureLayoutForTextContainer(this.TextContainer);

            ContinuousSpellCheckingEnabled = false;
        }

        /// <summary>
        /// The base notification runs first, then the resize, then DidTextChange with the last key
        /// code so handlers see the post-resize size.
        /// </summary>
        public override void DidChangeText()
        {
            base.DidChangeText();

            if (AllowsAutoResize)
            {
                this.reHeight();
            }

            if (DidTextChange != null)
            {
                tbNSEventArgs arg = new tbNSEventArgs(_lastKeyCode);

                DidTextChange(this, arg);
            }
        }

        /// <summary>
        /// Fixed per-line height used by the MaxRows cap, independent of the actual Font.
        /// </summary>
        float fontHeight
        {
            get
            {
                return 12;
            }
        }

        /// <summary>
        /// Estimates the line count as text width divided by the frame width minus the vertical
        /// scroller, rounded half to even, plus 1 and plus the newline count. For example, a width
        /// of 300 over 150 gives 3, or 4 with one newline.
        /// </summary>
        int getNumberOfLines()
        {
            int row = 0;

            row = (int)Math.Round((decimal)(this.TextStorage.Size.Width / (Frame.Width - ((NSScrollView)Superview.Superview).VerticalScroller.Frame.Width))) + 1;

            if (this.TextStorage.Value.IndexOf("\n") >= 0)
            {
                int newLine = this.TextStorage.Value.Split('\n').Length - 1;

                row += newLine;
            }

            return row;
        }

        /// <summary>
        /// Example: with MinRowHeight 15 and MaxRows 3, the height is clamped to between 15 and 36.
        /// So 50 of laid-out text becomes 36; against a 24-tall scroll view that gives subHeight
        /// 12, and an equal height returns early.
        /// </summary>
        void reHeight()
        {
            LayoutManager.EnsureLayoutForTextContainer(TextContainer);

            var height = LayoutManager.GetUsedRectForTextContainer(TextContainer).Height;

            var scrollView = this.Superview.Superview.ToObject<NSScrollView>();

            if (height < MinRowHeight)
            {
                height = (nfloat)MinRowHeight;
            }

            if (MaxRows > 0 && height / fontHeight >= MaxRows)
            {
                height = MaxRows * fontHeight;
            }

            float subHeight = (float)(height - scrollView.Frame.Height);

            if (subHeight == 0)
            {
                return;
            }

            if (this.Window != null && ResizeWindow)
            {
                var rect = this.Window.Frame;
                // Growing the height while lowering Y by the same amount keeps the window's top
                // edge in place; the change is skipped unless the result exceeds the window's
                // minimum height.
                rect.Height += subHeight + AdjustHeight;
                rect.Y -= subHeight;

                if(rect.Height > this.Window.MinSize.Height)
                { 
                    this.Window.SetFrame(rect.ToInt(), true);
                }
            }
            else if(scrollView != null)
            {
                // Only the size of the scroll view's superview changes, not its origin.
                var rect = scrollView.Superview.Frame;
                rect.Height += subHeight + AdjustHeight;

                scrollView.Superview.SetFrameSize(new CoreGraphics.CGSize(rect.Width, rect.Height).ToInt());
            }

            // Raised whenever the height differed, even if the window change was skipped because
            // of its minimum size.
            ResizeEvent?.Invoke(this, new tbNSEventArgs(subHeight));
        }

        #region override method
        /// <summary>
        /// DraggingOperation decides when subscribed; otherwise the view accepts as Copy while any
        /// perform handler exists, and the initial no-op subscriber makes that the default.
        /// </summary>
        public override NSDragOperation DraggingUpdated(NSDraggingInfo sender)
        {
            if (this.DraggingOperation != null)
            {
                return this.DraggingOperation(sender);
            }
            else
            {
                if(PerformDragEventhandler == null)
                {
                    return NSDragOperation.None;
                }
                else
                {
                    return NSDragOperation.Copy;
                }
            }
        }

        public override bool PerformDragOperation(NSDraggingInfo sender)
        {
            if (this.PerformDragEventhandler != null)
            {
                // The handler receives the dragging info as sender; the drop is reported as
                // accepted.
                PerformDragEventhandler(sender, EventArgs.Empty);
                return true;
            }
            else
            {
                return false;
            }
            
        }
        public event DragOperationEventHandler DraggingOperation;

        public event EventHandler PerformDragEventhandler = (a, b) =>
        {
            return;
        };

        public delegate NSDragOperation DragOperationEventHandler(NSDraggingInfo sender);
        #endregion

        #region override method

        #region keyEquivalent

        public event KeyEquivalentEventhandler KeyEquivalentEvent;

        /// <summary>
        /// Handlers are notified but cannot stop the base key-equivalent handling or change its
        /// result.
        /// </summary>
        public override bool PerformKeyEquivalent(NSEvent theEvent)
        {
            KeyEquivalentEvent?.Invoke(this, theEvent);
            return base.PerformKeyEquivalent(theEvent);
        }

        public override void FlagsChanged(NSEvent theEvent)
        {
            // Subscribers see each modifier change before the base text view handles it.
            FlagsChangedEventHandler?.Invoke(this, theEvent);
            base.FlagsChanged(theEvent);
        }

        #endregion

        #endregion
    }
}
