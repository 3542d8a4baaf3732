/*
 * Draws an NSButton as an optional left Image, the title and an optional RightImage laid out as
 * one centered row, darkening both images while pressed. Mouse down and up record the pressed
 * state for drawing, and hovering shows a hand cursor when AllowHandCursor is set, which
 * ShowRightImage changes along with itself. Hover events come from a tracking area added in
 * AwakeFromNib, and the text attributes are built once on the first draw.
 */
using System;
using AppKit;
using CoreGraphics;
using Foundation;
using Serilog;

namespace GarroVik
{
    [Register("tbTwoIconButton")]
    public class tbTwoIconButton : AppKit.NSButton
    {
        /// <summary>
        /// Pressed and hover flags; drawing reads _blnMouseDown to choose the compositing mode.
        /// </summary>
        private bool _blnMouseDown, _blnMouseEnter;
        public bool AllowHandCursor { get; set; }
        public NSImage RightImage { get; set; }
        public NSColor TextColor { get; set; }
        bool _ShowRightImage = true;

        /// <summary>
        /// A change redraws and sets AllowHandCursor to the same value; assigning the current value
        /// does nothing.
        /// </summary>
        public bool ShowRightImage
        {
            get { return _ShowRightImage; }
            set
            {
                if (_ShowRightImage != value)
                {
                    _ShowRightImage = value;
                    NeedsDisplay = true;
                    if (value)
                    {
                        AllowHandCursor = true;
                    }
                    else
                    {
                        AllowHandCursor = false;
                    }
                }
            }
        }

        bool _ShowImage = true;

        /// <summary>
        /// Hides or shows the left Image and redraws; the layout then gives that space to the
        /// title.
        /// </summary>
        public bool ShowImage
        {
            get { return _ShowImage; }
            set
            {
                if (_ShowImage != value)
                {
                    _ShowImage = value;
                    NeedsDisplay = true;
                }
            }
        }

        public tbTwoIconButton(IntPtr handle) : base(handle)
        {
        }

        public tbTwoIconButton()
        {
            this.TextColor = ThemeColor.BlackColor;
            this.ShowRightImage = true;
        }
        public override void AwakeFromNib()
        {

            base.AwakeFromNib();
            // The area follows the visible rect, so it need not be rebuilt on resize; only views
            // loaded from a nib get it from this code.
            NSTrackingArea area = new NSTrackingArea(Bounds, NSTrackingAreaOptions.MouseEnteredAndExited |
                                                    NSTrackingAreaOptions.MouseMoved |
                                                    NSTrackingAreaOptions.ActiveAlways |
                                                    NSTrackingAreaOptions.InVisibleRect, this, null);

            this.AddTrackingArea(area);

        }
        NSMutableDictionary _titleAttr;
        public override void DrawRect(CoreGraphics.CGRect dirtyRect)
        {
            try
            {
                if (TextColor == null)
                {
                    TextColor = ThemeColor.BlackColor;
                }
                // Built once from TextColor, the button's Alignment, the cell's line break mode
                // and Font; later changes to these are not picked up.
                if (_titleAttr == null)
                {
                    _titleAttr = getTextAttrible(TextColor);
                }

                CoreGraphics.CGRect rect = this.Bounds;
                // Starts from the title's natural size centered in the bounds, truncated to whole
                // points.
                nfloat titleX = (int)((rect.Width - AttributedTitle.Size.Width) / 2f);
                nfloat titleY = (int)((rect.Height - AttributedTitle.Size.Height) / 2f);
                var imageSize = CoreGraphics.CGSize.Empty;
                var gap = 8f;
                nfloat titleWidth = rect.Width;
                // Each visible image takes its width plus an 8-point gap on both sides from the
                // room left for the title.
                if (Image != null && ShowImage)
                {
                    titleWidth = titleWidth - gap * 2 - Image.Size.Width;
                }
                if (RightImage != null && ShowRightImage)
                {
                    titleWidth = titleWidth - gap * 2 - RightImage.Size.Width;
                }
                // Example: width 200, two 16-point images, title 150 wide: the room is 200 - 32 -
                // 32 = 136, so the title gets 136 starting at (200 - 136) / 2 = 32; a narrower
                // title keeps its own width and centered x.
                if (AttributedTitle.Size.Width > titleWidth)
                {
                    titleX = (int)((rect.Width - titleWidth) / 2f);
                }
                else
                {
                    titleWidth = AttributedTitle.Size.Width;
                }

                var toRect = CoreGraphics.CGRect.Empty;
                var fromRect = CoreGraphics.CGRect.Empty;
                if (Image != null && ShowImage)
                {
                    imageSize = Image.Size;
                    // Pushes the title right when the left image and its gaps would not fit before
                    // it; the image then ends one gap before the title, at x 8 in the example.
                    if (titleX < imageSize.Width + gap * 2)
                    {
                        titleX = imageSize.Width + gap * 2;
                    }
                    toRect = new CGRect(titleX - imageSize.Width - gap, ((rect.Height - imageSize.Height) / 2f) + 1, imageSize.Width, imageSize.Height).ToInt();
                    fromRect = new CGRect(0, 0, imageSize.Width, imageSize.Height);
                    if (_blnMouseDown)
                    {
                        // PlusDarker darkens the image while the button is held down.
                        Image.Draw(toRect, fromRect, NSCompositingOperation.PlusDarker, 1, true, new NSDictionary());
                    }
                    else
                    {
                        Image.Draw(toRect, fromRect, NSCompositingOperation.SourceOver, 1, true, new NSDictionary());
                    }
                }

                // The position was measured from AttributedTitle, but the plain Title string is
                // drawn with _titleAttr.
                if (!string.IsNullOrEmpty(Title))
                {
                    var title = new NSString(Title);
                    titleY = (int)((rect.Height - AttributedTitle.Size.Height) / 2f);
                    title.DrawString(new CoreGraphics.CGRect(titleX, titleY, titleWidth, AttributedTitle.Size.Height), _titleAttr);
                    title.Dispose();
                }

                if (RightImage != null && ShowRightImage)
                {
                    // The right image starts one gap after the title's width, at 32 + 136 + 8 =
                    // 176 in the example.
                    titleX += titleWidth + gap;
                    imageSize = RightImage.Size;
                    toRect = new CGRect(titleX, ((rect.Height - imageSize.Height) / 2f) + 1, imageSize.Width, imageSize.Height).ToInt();
                    fromRect = new CGRect(0, 0, imageSize.Width, imageSize.Height);
                    if (_blnMouseDown)
                    {
                        RightImage.Draw(toRect, fromRect, NSCompositingOperation.PlusDarker, 1, true, new NSDictionary());
                    }
                    else
                    {
                        RightImage.Draw(toRect, fromRect, NSCompositingOperation.SourceOver, 1, true, new NSDictionary());
                    }
                }

            }
            catch (Exception ex)
            {
                Log.Warning(ex, "tbTwoIconButton.Draw");
            }
        }
        /// <summary>
        /// Disabled buttons ignore presses; the base NSButton handler is not called here, only the
        /// pressed look is set.
        /// </summary>
        public override void MouseDown(NSEvent theEvent)
        {
            if (!this.Enabled)
            {
                return;
            }
            IsMouseDown = true;
        }
        public override void MouseUp(NSEvent theEvent)
        {
            if (!this.Enabled)
            {
                return;
            }
            if (_blnMouseEnter)
            {
                base.MouseDown(theEvent);
            }
            IsMouseDown = false;
        }
        private bool IsMouseDown
        {
            get
            {
                return _blnMouseDown;
            }
            set
            {
                if (_blnMouseDown != value)
                {
                    _blnMouseEnter = value;
                    _blnMouseDown = value;
                    NeedsDisplay = true;
                }
            }
        }


        /// <summary>
        /// The cursor is changed only when AllowHandCursor is true, while _blnMouseEnter is updated
        /// either way and read by MouseUp.
        /// </summary>
        public override void MouseEntered(NSEvent theEvent)
        {
            if (AllowHandCursor)
            {
                NSCursor.PointingHandCursor.Set();
            }
            _blnMouseEnter = true;
            base.MouseEntered(theEvent);
        }

        public override void MouseExited(NSEvent theEvent)
        {
            if (AllowHandCursor)
            {
                NSCursor.ArrowCursor.Set();
            }
            _blnMouseEnter = false;
            base.MouseExited(theEvent);
        }
        /// <summary>
        /// Returns color, paragraph style and font attributes; on an exception it logs and returns
        /// whatever was set.
        /// </summary>
        NSMutableDictionary getTextAttrible(NSObject textColor)
        {
            var attributes = new NSMutableDictionary();
            try
            {
                var textStyle = new NSMutableParagraphStyle
                {
                    Alignment = this.Alignment,
                    LineBreakMode = Cell.LineBreakMode
                };
                attributes.SetValueForKey(textColor, NSStringAttributeKey.ForegroundColor);
                attributes.SetValueForKey(textStyle, NSStringAttributeKey.ParagraphStyle);
                // The button's font is used as is.
                attributes.SetValueForKey(this.Font, NSStringAttributeKey.Font);

            }
            catch (Exception ex)
            {
                Log.Warning(ex, "getTextAttrible");
            }
            return attributes;
        }
    }
}
