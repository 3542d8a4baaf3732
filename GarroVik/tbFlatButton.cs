/*
 * Draws a button by hand: the title with cached text attributes, an image placed relative to the
 * title or an edge, and optional lines along chosen edges. The color and underline setters clear
 * the shared dictionary _textAttrible, while the bold and enabled setters rebuild it at once.
 * DrawRect rebuilds it when null, taking HoverTextColor while underlined and one is set. A
 * tracking area recreated in each UpdateTrackingAreas call delivers enter, exit and move events.
 * These switch the hand cursor, turn the hover underline on or off and raise DidMouseHover.
 * Setting Title raises Resize when AutoSize is on.
 */
using System;

using System.Linq;
using AppKit;
using CoreAnimation;
using CoreGraphics;
using Foundation;
using Serilog;

namespace GarroVik
{
    [Register("tbFlatButton")]
    public class tbFlatButton : NSButton, IResizeControl
    {
        private NSColor _textColor = ThemeColor.BlackColor;

        /// <summary>
        /// Cached attributes used by DrawRect; null means the next draw builds them again from the
        /// current color, underline and bold settings.
        /// </summary>
        private NSMutableDictionary _textAttrible;
        private NSColor _hoverTextColor;
        private bool _hasHoverUnderline;
        private bool _isFontUnderline;
        private bool _isFondbold;
        private NSTrackingArea _trackingArea;

        /// <summary>
        /// Raised from the Title setter, and only while AutoSize is true.
        /// </summary>
        public event EventHandler Resize;

        /// <summary>
        /// The argument is true when the pointer enters and false when it leaves.
        /// </summary>
        public event EventHandler<Boolean> DidMouseHover;

        public bool AllowHandCursor { get; set; }

        /// <summary>
        /// Distance of the image from its side edge; zero or less lets DrawRect place the image
        /// relative to the title instead.
        /// </summary>
        public float ImageInterval { get; set; }

        /// <summary>
        /// Left offset of the title; zero or less makes TitleBounds derive the offset from the
        /// image width.
        /// </summary>
        public float TextInterval { get; set; }

        public int ActionCode { get; set; }

        public NSColor LineColor { get; set; }

        public DrawLineBorder_Enum DrawLineBorder { get; set; }

        public bool WordWrap { get; set; }

        public CGSize MinimumSize { get; set; }

        public object RightSideControl { get; set; }

        public object LeftSideControl { get; set; }


        public CGRect DockMargin { get; set; }

        /// <summary>
        /// Measured with attributes built from TextColor; the temporary string and dictionary are
        /// disposed inside the pool.
        /// </summary>
        public CGSize TitleSize
        {
            get
            {
                var size = CGSize.Empty;

                using (new NSAutoreleasePool())
                {
                    var dict = getTextAttrible(TextColor);
                    NSString str = new NSString(Title);
                    size = str.StringSize(dict);
                    str.Dispose();
                    dict.Dispose();
                }
                return size;
            }
        }

        
        

        /// <summary>
        /// The left edge is TextInterval when positive. Otherwise it is the image width plus 8 when
        /// an image exists; with no image w is null, fails the &gt; 0 test and gives 0. Example: a
        /// 16-wide image gives x = 24, and a 200-wide button leaves 176 for text. A title measuring
        /// 60 then gets width 24 + 60 + 1 = 85, giving the rect (24, 0, 85, height).
        /// </summary>
        public CGRect TitleBounds
        {
            get
            {
                var r = CGRect.Empty;
                using (new NSAutoreleasePool())
                {
                    var dict = getTextAttrible(TextColor);
                    NSString str = new NSString(Title);
                    nfloat x;
                    if (TextInterval <= 0)
                    {
                        var w = ImageInterval + Image?.Size.Width;
                        x = w > 0 ? Image.Size.Width + 8 : 0;
                    }
                    else
                    {
                        x = TextInterval;
                    }

                    var left = x;
                    var width = Bounds.Width - left;
                    r = str.BoundingRectWithSize(new CGSize(width, 1000), NSStringDrawingOptions.UsesFontLeading | NSStringDrawingOptions.UsesLineFragmentOrigin | NSStringDrawingOptions.TruncatesLastVisibleLine, dict);
                    str.Dispose();
                    dict.Dispose();
                    if (r.Width < width)
                    {
                        width = left + r.Width + 1;
                    }

                    r = new CoreGraphics.CGRect(left, 0, width, r.Height).ToInt();
                }

                return r;
            }
        }

        /// <summary>
        /// Adds TextInterval to the bare width from TitleSize, not to the TitleBounds width.
        /// </summary>
        public nfloat TextLeft
        {
            get { return TextInterval + TitleSize.Width; }
        }

        public bool AutoSize { get; set; }

        /// <summary>
        /// Each assignment goes through its property setter, so changed values clear the attribute
        /// cache.
        /// </summary>
        public void SetStyle(NSColor hoverTextcolor, NSColor textColor, bool isFontUnderline, bool hasHoverUnderline)
        {
            HoverTextColor = hoverTextcolor;
            TextColor = textColor;
            IsFontUnderline = isFontUnderline;
            HasHoverUnderline = hasHoverUnderline;
        }

        public void SetStyle(NSColor hoverTextcolor, NSColor textColor, bool isFontUnderline, bool hasHoverUnderline, bool allowHandCursor)
        {
            HoverTextColor = hoverTextcolor;
            TextColor = textColor;
            IsFontUnderline = isFontUnderline;
            HasHoverUnderline = hasHoverUnderline;
            AllowHandCursor = allowHandCursor;
        }

        /// <summary>
        /// getTextAttrible reads the line break mode into the paragraph style, but the mode has no
        /// setter here that clears the cache. The cache is therefore dropped explicitly so the next
        /// draw picks it up.
        /// </summary>
        public void SetStyle(NSColor textColor, float textInterval, float imageInterval, NSLineBreakMode lineBreakMode)
        {
            TextInterval = textInterval;
            ImageInterval = imageInterval;
            TextColor = textColor;
            Cell.LineBreakMode = lineBreakMode;

            _textAttrible.DisposeEx();
            _textAttrible = null;
        }

        /// <summary>
        /// Hides the inherited Title so each title change can report a resize.
        /// </summary>
        public new string Title
        {
            get => base.Title;
            set
            {
                base.Title = value;
                onResize();
            }
        }

        private void onResize()
        {
            if (AutoSize)
            {
                Resize?.Invoke(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Drops the cache without requesting a redraw; the new color shows on the next draw made
        /// while underlined.
        /// </summary>
        public NSColor HoverTextColor
        {
            get
            {
                return _hoverTextColor;
            }
            set
            {
                if (_hoverTextColor != value)
                {
                    _hoverTextColor = value;
                    _textAttrible = null;
                }
            }
        }

        public bool HasHoverUnderline
        {
            get
            {
                return _hasHoverUnderline;
            }
            set
            {
                if (_hasHoverUnderline != value)
                {
                    _hasHoverUnderline = value;
                    _textAttrible = null;
                    NeedsDisplay = true;
                }
            }
        }

        public NSColor TextColor
        {
            get
            {
                return _textColor;
            }
            set
            {
                if (_textColor != value)
                {
                    _textColor = value;
                    _textAttrible = null;
                    NeedsDisplay = true;
                }
            }
        }

        public bool IsFontUnderline
        {
            get
            {
                return _isFontUnderline;
            }
            set
            {
                if (_isFontUnderline != value)
                {
                    _isFontUnderline = value;
                    _textAttrible = null;
                    NeedsDisplay = true;
                }
            }
        }

        /// <summary>
        /// Rebuilds the cache at once from TextColor, so a hover color in effect is replaced until
        /// another setter clears the cache.
        /// </summary>
        public bool IsFontBold
        {
            get => _isFondbold;
            set
            {
                if (_isFondbold != value)
                {
                    _isFondbold = value;
                    _textAttrible = getTextAttrible(TextColor);
                    NeedsDisplay = true;
                }
            }
        }

        /// <summary>
        /// Lazily created over the current Bounds with this button as owner. InVisibleRect makes
        /// AppKit follow the visible rect, and ActiveAlways keeps events coming when the window is
        /// not key.
        /// </summary>
        private NSTrackingArea TrackingArea
        {
            get
            {
                if (_trackingArea == null)
                {
                    _trackingArea = new NSTrackingArea(Bounds,
                        NSTrackingAreaOptions.MouseMoved
                        | NSTrackingAreaOptions.MouseEnteredAndExited
                        | NSTrackingAreaOptions.ActiveAlways
                        | NSTrackingAreaOptions.InVisibleRect, this, null);
                }
                return _trackingArea;
            }

            set
            {
                _trackingArea = value;
            }
        }

        public tbFlatButton()
        {

        }

        public tbFlatButton(IntPtr handle) : base(handle)
        {

        }

        /// <summary>
        /// Removes the old area, clears the field so the getter builds one from the current Bounds,
        /// then adds it. With hover underline on, the underline is turned off until the next mouse
        /// event sets it again.
        /// </summary>
        public override void UpdateTrackingAreas()
        {
            base.UpdateTrackingAreas();
            RemoveTrackingArea(TrackingArea);
            TrackingArea = null;
            AddTrackingArea(TrackingArea);
            if (_hasHoverUnderline)
            {
                IsFontUnderline = false;
            }
        }

        /// <summary>
        /// Writes backing fields directly, so no cache clearing or redraw is triggered, and gives
        /// the border lines a light gray default.
        /// </summary>
        public override void AwakeFromNib()
        {
            base.AwakeFromNib();
            _isFontUnderline = false;
            _isFondbold = false;
            _textColor = ThemeColor.BlackColor;
            LineColor = NSColor.LightGray;
        }

        /// <summary>
        /// Bold is imitated with a negative stroke width, which in AppKit both fills and outlines
        /// the glyphs; underline uses single style 1. If a step fails, the warning is logged and
        /// the partly filled dictionary is still returned.
        /// </summary>
        private NSMutableDictionary getTextAttrible(NSObject textColor)
        {
            var dict = new NSMutableDictionary();
            try
            {
                var p = new NSMutableParagraphStyle();
                p.Alignment = Alignment;
                p.LineBreakMode = Cell.LineBreakMode;

                dict.SetValueForKey(textColor, NSStringAttributeKey.ForegroundColor);
                dict.SetValueForKey(p, NSStringAttributeKey.ParagraphStyle);
                if (IsFontBold)
                {
                    dict.SetValueForKey(new NSNumber(-1), NSStringAttributeKey.StrokeWidth);
                }

                if (IsFontUnderline)
                {
                    dict.SetValueForKey(new NSNumber(1), NSStringAttributeKey.UnderlineStyle);
                }

                dict.SetValueForKey(Font, NSStringAttributeKey.Font);
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "getTextAttrible");
            }
            return dict;
        }

        /// <summary>
        /// The hover underline is applied only while enabled; its setter clears the cache, so
        /// DrawRect switches to HoverTextColor when one is set.
        /// </summary>
        public override void MouseEntered(NSEvent theEvent)
        {
            if (AllowHandCursor)
                NSCursor.PointingHandCursor.Set();
            base.MouseEntered(theEvent);
            if (_hasHoverUnderline && Enabled)
            {
                IsFontUnderline = true;
            }
            DidMouseHover?.Invoke(this, true);
        }
        /// <summary>
        /// The underline is cleared whether or not the button is enabled.
        /// </summary>
        public override void MouseExited(NSEvent theEvent)
        {
            if (AllowHandCursor)
                NSCursor.ArrowCursor.Set();
            base.MouseExited(theEvent);
            if (_hasHoverUnderline)
            {
                IsFontUnderline = false;
            }
            DidMouseHover?.Invoke(this, false);
        }

        /// <summary>
        /// Reapplies the underline on movement, which covers a pointer already inside when
        /// UpdateTrackingAreas cleared the underline.
        /// </summary>
        public override void MouseMoved(NSEvent theEvent)
        {
            base.MouseMoved(theEvent);
            if (_hasHoverUnderline && Enabled)
            {
                IsFontUnderline = true;
            }
        }

        public override bool Enabled
        {
            get
            {
                return base.Enabled;
            }
            // Rebuilds the cache on every set: in GrayColor with the underline field cleared when
            // disabling, or in TextColor when enabling. A redraw is requested only when the value
            // changes.
            set
            {
                if (!value)
                {
                    _isFontUnderline = false;
                    _textAttrible = getTextAttrible(ThemeColor.GrayColor);
                }
                else
                {
                    _textAttrible = getTextAttrible(TextColor);
                }

                if (base.Enabled != value)
                {
                    NeedsDisplay = true;
                }
                base.Enabled = value;
            }
        }

        /// <summary>
        /// Disposes the cached dictionary after the base view has been disposed.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
            if (_textAttrible != null)
            {
                _textAttrible.Dispose();
            }
        }

        /// <summary>
        /// Draws the title, then the image, then the border lines; an exception anywhere skips the
        /// rest, as the empty catch hides it.
        /// </summary>
        public override void DrawRect(CGRect dirtyRect)
        {
            var frame = Frame;
            try
            {
                var titleorigin = CGPoint.Empty;
                // Computed even for an empty title, because its Left and Width also position the
                // image.
                var titleSize = TitleBounds;
                if (Title.IsNotEmpty())
                {
                    if (_textAttrible == null)
                    {
                        if (_isFontUnderline && _hoverTextColor != null)
                        {
                            _textAttrible = getTextAttrible(_hoverTextColor);
                        }
                        else
                        {
                            _textAttrible = getTextAttrible(_textColor);
                        }
                    }
                    NSString str = new NSString(Title);
                    // Vertical centering example: a 30-high frame and a 16-high title give top 7.
                    // The title is drawn at 4 with a border or 5 without; the shift is skipped
                    // when top is too small to absorb it.
                    nfloat top = (frame.Height - titleSize.Height) / 2;
                    if (DrawLineBorder > 0)
                    {
                        titleorigin = new CGPoint(frame.Width > titleSize.Width ? (frame.Width - titleSize.Width) / 2 : 0, top > 3 ? top - 3 : top).ToInt();
                    }
                    else
                    {
                        titleorigin = new CGPoint(frame.Width > titleSize.Width ? (frame.Width - titleSize.Width) / 2 : 0, top > 2 ? top - 2 : top).ToInt();
                    }

                    // Alignment replaces the centered X. Left uses the TitleBounds offset, and
                    // Right keeps TextInterval from the right edge, clamped at 0. Center truncates
                    // to whole points, and any other alignment draws at (0, 0).
                    switch (Alignment)
                    {
                        case NSTextAlignment.Left:
                            titleorigin.X = titleSize.Left;
                            break;
                        case NSTextAlignment.Right:
                            titleorigin.X = frame.Width - titleSize.Width - TextInterval;
                            if (titleorigin.X < 0)
                            {
                                titleorigin.X = 0;
                            }

                            break;
                        case NSTextAlignment.Center:
                            titleorigin.X = (nfloat)(int)((frame.Width - titleSize.Width) / 2);
                            break;
                        default:
                            titleorigin.X = 0;
                            titleorigin.Y = 0;
                            break;
                    }

                    var rec = titleSize;
                    // Without WordWrap the rect keeps the measured height but is clipped to the
                    // width left in Bounds after the origin.
                    if (!WordWrap)
                    {
                        if (Bounds.Width - titleorigin.X > titleSize.Width)
                        {
                            rec = new CGRect(titleorigin, new CGSize(titleSize.Width, titleSize.Height));
                        }
                        else
                        {
                            rec = new CGRect(titleorigin, new CGSize(Bounds.Width - titleorigin.X, titleSize.Height));
                        }
                    }

                    str.DrawString(rec, _textAttrible);
                    // The full title becomes the tooltip only when clipping made the drawn rect
                    // narrower than the measured one; otherwise the tooltip is cleared.
                    if (titleSize.Width > rec.Width)
                    {
                        ToolTip = str;
                    }
                    else
                    {
                        ToolTip = "";
                    }
                    str.Dispose();
                }

                // In the On state the alternate image is used, falling back to the normal image
                // when none is set.
                var img = State == NSCellStateValue.On ? (AlternateImage ?? Image) : Image;
                if (img != null)
                {
                    nfloat imagex = 0;
                    var size = img.Size;
                    switch (ImagePosition)
                    {
                        case NSCellImagePosition.ImageLeft:
                            if (ImageInterval > 0)
                            {
                                imagex = ImageInterval;
                            }
                            else
                            {
                                // With no fixed interval the image is centered in the space left
                                // of the title: a title at 24 and a 16-wide image give 4.
                                imagex = (titleorigin.X - size.Width) / 2f;
                            }

                            break;
                        case NSCellImagePosition.ImageRight:
                            if (ImageInterval > 0)
                            {
                                imagex = frame.Width - size.Width - ImageInterval;
                            }
                            else
                            {
                                // With no fixed interval the image sits 5 points after the
                                // measured title rect.
                                imagex = titleorigin.X + titleSize.Width + 5;
                            }
                            break;
                        default:
                            imagex = (frame.Width - size.Width) / 2;
                            break;
                    }

                    // A negative X, for example when the title starts closer than the image width,
                    // skips drawing the image.
                    if (imagex >= 0)
                    {
                        var fromRect = new CGRect(0, 0, size.Width, size.Height);
                        var toRect = new CGRect(imagex, ((frame.Height - size.Height) / 2), size.Width, size.Height).ToInt();
                        if (DrawLineBorder > 0)
                        {
                            // With a border the image is offset 2 points, in the same direction as
                            // the title's border offset.
                            toRect = new CGRect(imagex, ((frame.Height - size.Height) / 2) - 2, size.Width, size.Height).ToInt();
                        }
                        else
                        {
                            toRect = new CGRect(imagex, ((frame.Height - size.Height) / 2), size.Width, size.Height).ToInt();
                        }

                        img.Draw(toRect, fromRect, NSCompositingOperation.SourceOver, 1, true, new NSDictionary());
                    }
                }

                // Each edge flag in DrawLineBorder strokes one line in LineColor using frame
                // sizes: Top at y = 0, Bottom at y = frame height.
                if (DrawLineBorder > 0)
                {
                    LineColor.Set();
                    CoreGraphics.CGPoint from = CoreGraphics.CGPoint.Empty, to = CoreGraphics.CGPoint.Empty;
                    if (DrawLineBorder.Contains(DrawLineBorder_Enum.Top))
                    {
                        from = new CoreGraphics.CGPoint(0, 0);
                        to = new CoreGraphics.CGPoint(frame.Width, 0);
                        NSBezierPath.StrokeLine(from, to);
                    }

                    if (DrawLineBorder.Contains(DrawLineBorder_Enum.Right))
                    {
                        from = new CoreGraphics.CGPoint(frame.Width, 0);
                        to = new CoreGraphics.CGPoint(frame.Width, frame.Height);
                        NSBezierPath.StrokeLine(from, to);
                    }

                    if (DrawLineBorder.Contains(DrawLineBorder_Enum.Left))
                    {
                        from = new CoreGraphics.CGPoint(0, 0);
                        to = new CoreGraphics.CGPoint(0, frame.Height);
                        NSBezierPath.StrokeLine(from, to);
                    }

                    if (DrawLineBorder.Contains(DrawLineBorder_Enum.Bottom))
                    {
                        from = new CoreGraphics.CGPoint(0, frame.Height);
                        to = new CoreGraphics.CGPoint(frame.Width, frame.Height);
                        NSBezierPath.StrokeLine(from, to);
                    }
                }
            }
            catch (Exception)
            {

            }
        }
    }
}
