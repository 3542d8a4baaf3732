/*
 * Draws one display's thumbnail as a clickable tile and reports clicks. DrawRect layers a
 * background, the aspect-fitted image, a dark overlay for the screen being cast, a hover or
 * selection border, a numbered badge and, for the cast screen, a localized status line. Hover
 * comes from a tracking area that UpdateTrackingAreas rebuilds. MouseDown raises Activated with
 * the clicked third of the width before marking the tile selected.
 */
using AppKit;
using CoreGraphics;
using Foundation;
using System;
using System.CodeDom.Compiler;

using CoreFoundation;

namespace GarroVik
{
    [Register("ScreenCaptureView")]
    public class ScreenCaptureView : NSView
    {
        /// <summary>
        /// The view owns this image: the Image setter disposes the previous value before storing a
        /// new one, so callers must not keep using an image after replacing it.
        /// </summary>
        private NSImage _image;
        /// <summary>
        /// The TrackingArea getter creates this lazily from the current Bounds; setting it to null
        /// makes the next read build a fresh one.
        /// </summary>
        private NSTrackingArea _trackingArea;
        private bool _mouseEntered;

        public ScreenCaptureView()
        {
        }

        public ScreenCaptureView(IntPtr handle)
          : base(handle)
        {
        }

        public event ActionViewHandler Activated;

        /// <summary>
        /// Display id the owner's refresh timer hands to ScreenCaptureHelper.ScreenCapture.
        /// </summary>
        public int ScreenID { get; set; }

        /// <summary>
        /// One-based position drawn in the badge; the owner subtracts one to get a zero-based
        /// index.
        /// </summary>
        public int DisplayID { get; set; }

        public bool IsSelected { get; set; }

        /// <summary>
        /// When true, DrawRect darkens the tile at 70% alpha and draws the localized casting text
        /// over it.
        /// </summary>
        public bool IsCurrentScreen { get; set; }

        public NSImage Image
        {
            get
            {
                return this._image;
            }
            set
            {
                if (this._image != null)
                    this._image.Dispose();
                this._image = value;
                this.NeedsDisplay = true;
            }
        }

        /// <summary>
        /// The options ask for enter, exit and move events whether or not the window is key, and
        /// the area follows the visible rect rather than the rect passed in.
        /// </summary>
        private NSTrackingArea TrackingArea
        {
            get
            {
                if (this._trackingArea == null)
                    this._trackingArea = new NSTrackingArea(this.Bounds, NSTrackingAreaOptions.MouseEnteredAndExited | NSTrackingAreaOptions.MouseMoved | NSTrackingAreaOptions.ActiveAlways | NSTrackingAreaOptions.InVisibleRect, this, null);
                return this._trackingArea;
            }
            set
            {
                this._trackingArea = value;
            }
        }

        /// <summary>
        /// Reading the property first gives a non-null area to remove, because the getter creates
        /// one if none exists. Nulling the field then makes the second read build a new area from
        /// the current Bounds.
        /// </summary>
        public override void UpdateTrackingAreas()
        {
            using (new NSAutoreleasePool())
            {
                NSTrackingArea oldTrackingArea = this.TrackingArea;
                this.TrackingArea = null;
                this.RemoveTrackingArea(oldTrackingArea);
                this.AddTrackingArea(this.TrackingArea);
            }
        }

        private bool isMouseEntered
        {
            get
            {
                return this._mouseEntered;
            }
            set
            {
                // Returns early on an unchanged value, so repeated enter or exit events do not
                // reset the cursor or force a redraw.
                if (this._mouseEntered == value)
                    return;
                this._mouseEntered = value;
                if (this._mouseEntered)
                    NSCursor.PointingHandCursor.Set();
                else
                    NSCursor.ArrowCursor.Set();
                this.NeedsDisplay = true;
            }
        }

        public override void MouseEntered(NSEvent theEvent)
        {
            base.MouseEntered(theEvent);
            this.isMouseEntered = true;
        }

        public override void MouseExited(NSEvent theEvent)
        {
            base.MouseExited(theEvent);
            this.isMouseEntered = false;
        }

        public override void DrawRect(CGRect dirtyRect)
        {
            CGRect bounds = this.Bounds;
            ThemeColor.ScreenBackgroundColor.Set();
            NSBezierPath.FillRect(bounds);
            if (this.Image != null)
            {
                nfloat width;
                nfloat height;
                // Aspect fit compares the width/height ratios and pins the wider side. A 288×180
                // image (ratio 1.6) in a 400×300 view (about 1.33) takes the first branch: width
                // 400, height 250, then centered at y 25.
                if (this.Image.Size.Width / this.Image.Size.Height > bounds.Width / bounds.Height)
                {
                    width = bounds.Width;
                    height = this.Image.Size.Height / this.Image.Size.Width * width;
                }
                else
                {
                    height = bounds.Height;
                    width = this.Image.Size.Width / this.Image.Size.Height * height;
                }
                CGRect rect = LocalizationExtensions.ToInt(new CGRect((bounds.Width - width) / 2f, (bounds.Height - height) / 2f, width, height));
                CGRect fromRect = new CGRect(0.0f, 0.0f, this.Image.Size.Width, this.Image.Size.Height);
                this.Image.Draw(rect, fromRect, NSCompositingOperation.SourceOver, 1f);
            }
            if (this.IsCurrentScreen)
            {
                ThemeColor.LightBlackColor.ToAlpha(0.7f).Set();
                NSBezierPath.FillRect(bounds);
            }
            // Selection wins over hover when both hold (green rather than gray); the 10-point
            // stroke is centered on the bounds edges.
            if (this.IsSelected || this._mouseEntered)
            {
                NSBezierPath borderPath = new NSBezierPath()
                {
                    LineWidth = 10f
                };
                borderPath.MoveTo(new CGPoint(0.0f, 0.0f));
                borderPath.LineTo(new CGPoint((float)bounds.Width, 0.0f));
                borderPath.LineTo(new CGPoint((float)bounds.Width, (float)bounds.Height));
                borderPath.LineTo(new CGPoint(0.0f, (float)bounds.Height));
                borderPath.ClosePath();
                if (this.IsSelected)
                    ThemeColor.GreenColor.Set();
                else
                    ThemeColor.GrayColor.Set();
                borderPath.Stroke();
                borderPath.Dispose();
            }
            // NSView coordinates start at the bottom-left unless the view is flipped, so y =
            // height - 36 puts this 57×36 badge in the top-left corner.
            CGRect badgeRect = new CGRect(0.0f, (float)bounds.Height - 36f, 57f, 36f);
            ThemeColor.SilverColor.ToAlpha(0.8f).Set();
            NSBezierPath.FillRect(badgeRect);
            NSBezierPath badgePath = new NSBezierPath()
            {
                LineWidth = 0.2f
            };
            badgePath.MoveTo(new CGPoint((float)badgeRect.X, (float)badgeRect.Y));
            // Width works as the right edge here only because badgeRect.X is 0.
            badgePath.LineTo(new CGPoint((float)badgeRect.Width, (float)badgeRect.Y));
            badgePath.LineTo(new CGPoint((float)badgeRect.Width, (float)badgeRect.Bottom));
            badgePath.LineTo(new CGPoint((float)badgeRect.X, (float)badgeRect.Bottom));
            badgePath.ClosePath();
            ThemeColor.WhiteColor.Set();
            badgePath.Stroke();
            badgePath.Dispose();
            NSMutableDictionary textAttributes = this.getTextAttrible(ThemeColor.WhiteColor, ThemeFont.SystemFontOfSize(22f));
            NSString displayNumber = new NSString(this.DisplayID.ToString());
            CGSize textSize = displayNumber.StringSize(textAttributes);
            // Centers the number vertically in the badge. With a 250-point view the badge starts
            // at y 214, so a 27-point-tall string lands at 214 + (36 - 27) / 2 = 218.5 before
            // ToInt.
            CGRect numberRect = LocalizationExtensions.ToInt(new CGRect(0.0f, badgeRect.Y + (badgeRect.Height - textSize.Height) / 2f, badgeRect.Width, textSize.Height));
            displayNumber.DrawInRect(numberRect, textAttributes);
            textAttributes.Dispose();
            displayNumber.Dispose();
            if (!this.IsCurrentScreen)
                return;
            NSString castingText = new NSString("Cast_PCcast_Statu_Casting".LocalString());
            textAttributes = this.getTextAttrible(ThemeColor.WhiteColor, ThemeFont.SystemFontOfSize(14f));
            textSize = castingText.StringSize(textAttributes);
            CGRect castingRect = LocalizationExtensions.ToInt(new CGRect(0.0f, (bounds.Height - textSize.Height) / 2f, bounds.Width, textSize.Height));
            castingText.DrawInRect(castingRect, textAttributes);
            textAttributes.Dispose();
            castingText.Dispose();
        }

        /// <summary>
        /// Activated is raised before IsSelected is set, so handlers see this view still
        /// unselected. The SwitchDesktopController handler skips the sender, so the order does not
        /// affect it. Orietation divides the width into thirds, using the click X converted
        /// into this view's coordinates.
        /// </summary>
        public override void MouseDown(NSEvent theEvent)
        {
            base.MouseDown(theEvent);
            if (this.Activated != null)
            {
                ActionViewEventArgs args = new ActionViewEventArgs();
                nfloat localX = this.ConvertPointFromView(theEvent.LocationInWindow, null).X;
                // For a 400-point-wide view, x up to 133.3 is Left, x from 266.7 up is Right, and
                // anything between is Middle.
                if ((double)localX <= (double)this.Frame.Width / 3.0)
                    args.Orietation = RotationOrietation.Left;
                else if ((double)localX >= (double)this.Frame.Width - (double)this.Frame.Width / 3.0)
                    args.Orietation = RotationOrietation.Right;
                else
                    args.Orietation = RotationOrietation.Middle;
                this.Activated(this, args);
            }
            this.IsSelected = true;
            this.NeedsDisplay = true;
        }

        /// <summary>
        /// Builds centered, clipping text attributes with the given color and font. If setting them
        /// throws, the warning is logged and the dictionary is returned with whatever keys were
        /// already set. Callers dispose the result after drawing.
        /// </summary>
        private NSMutableDictionary getTextAttrible(NSObject textColor, NSFont font)
        {
            NSMutableDictionary textAttributes = new NSMutableDictionary();
            try
            {
                NSMutableParagraphStyle paragraphStyle = new NSMutableParagraphStyle();
                paragraphStyle.Alignment = NSTextAlignment.Center;
                try
                {
                    paragraphStyle.LineBreakMode = NSLineBreakMode.Clipping;
                }
                catch (Exception ex)
                {
                    Log.Warning(ex, "tbSpeciaButton.getTextAttrible.setLineBreakMode");
                    paragraphStyle.LineBreakMode = NSLineBreakMode.Clipping;
                }
                textAttributes.SetValueForKey(textColor, NSStringAttributeKey.ForegroundColor);
                textAttributes.SetValueForKey(paragraphStyle, NSStringAttributeKey.ParagraphStyle);
                textAttributes.SetValueForKey(font, NSStringAttributeKey.Font);
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "tbSpeciaButton.getTextAttrible");
            }
            return textAttributes;
        }
    }
}
