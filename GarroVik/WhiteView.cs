/*
 * Paints a view in one of three ways. It stretches a background image over its bounds, or fills a
 * shape with any chosen corners rounded, or fills a rectangle with an optional rounded clip, outer
 * border and edge lines. Centered text with an optional icon is then drawn over the last two. A
 * tracking area rebuilt on each UpdateTrackingAreas feeds mouse moves into a hover flag, and
 * MouseEnterOperate fires only when that flag changes. Text attributes are cached in _textAttr
 * between draws until SetStyle clears them.
 */
using System;
using Foundation;
using AppKit;
using CoreGraphics;
using System.Drawing;
using CoreImage;

namespace GarroVik
{
	[Register("WhiteView")]
	public class WhiteView : NSView
	{
		#region Fields

		/// <summary>
		/// Raised after the base has handled a superview resize.
		/// </summary>
		public EventHandler Resize;
		/// <summary>
		/// Receives true or false only when the hover state actually changes, not on every mouse
		/// move.
		/// </summary>
		public EventHandler<Boolean> MouseEnterOperate;
		/// <summary>
		/// Built on first draw from TextColor and TextFont. Only SetStyle clears it, so assigning
		/// those two properties directly leaves the old attributes in use.
		/// </summary>
		private NSMutableDictionary _textAttr;
		private bool _isMouseEntered;
		private NSTrackingArea _trackingArea;

		#endregion

		#region Properties

		/// <summary>
		/// Read by MouseDownCanMoveWindow, so a press-and-drag on this view moves the window unless
		/// set to false.
		/// </summary>
		public bool CanMoveWindow { get;set;} = true;
		public NSColor LineColor { get; set; }
		public NSColor BackgroundColor { get; set; }
		public DrawLineBorder_Enum DrawLineBorder { get; set; }
		public DrawCorner_Enum DrawCorner {get;set;}
		/// <summary>
		/// With DrawCorner set, 0 means a radius of 6. Without it, any nonzero value rounds the
		/// clipped rectangle.
		/// </summary>
		public float CornerRadius { get; set; }
		public string Text { get; set;}
		public NSFont TextFont { get; set;}
		public NSColor TextColor { get; set;}
		public NSImage TextIcon { get; set;}
		public NSImage MLayerBackgroundImage { get; set;}
		/// <summary>
		/// The image path runs only when this is true and MLayerBackgroundImage is set; it then
		/// replaces all other drawing, text included.
		/// </summary>
		public bool AllowDrawMLayerBackgroundImage { get; set;}
		public bool DrawOuterBorder { get; set; }
		/// <summary>
		/// 0 is replaced by 2 at draw time and the 2 is written back to this property.
		/// </summary>
		public int OuterBorderLineWidth { get; set; }
		public NSColor OuterBorderColor { get; set; }
		/// <summary>
		/// The four margins inset only the edge lines drawn for DrawLineBorder.
		/// </summary>
		public float MarginLeft { get; set; }
		public float MarginTop { get; set; }
		public float MarginRight { get; set; }
		public float MarginBottom { get; set; }

		#endregion

		#region Constructors

		public WhiteView()
		{
			
		}
		/// <summary>
		/// Only the text changes, so the cached attributes stay valid and just a redraw is
		/// requested.
		/// </summary>
		public void SetText(string text)
		{
			this.Text = text;
			this.NeedsDisplay = true;
		}
		#region Constructors

		// Called when created from unmanaged code
		public WhiteView (IntPtr handle) : base (handle)
		{
		}

		// Called when created directly from a XIB file
		public WhiteView (NSCoder coder) : base (coder)
		{
		}
		/// <summary>
		/// Disposes and drops the cached attributes so the next draw rebuilds them from the new
		/// font and color.
		/// </summary>
		public void SetStyle(string text, NSFont textFont, NSColor textColor)
		{
			if (_textAttr != null) {
				_textAttr.Dispose ();
			}
			_textAttr = null;

			Text = text;
			TextFont = textFont;
			TextColor = textColor;
			NeedsDisplay = true;
		}

		public override void MouseMoved (NSEvent theEvent)
		{
			base.MouseMoved (theEvent);
			// Passing null converts the event's window coordinates into this view's own
			// coordinates before testing them against Bounds.
			var loc = this.ConvertPointFromView (theEvent.LocationInWindow, null);
			isMouseEntered = IsMouseInRect (loc, this.Bounds);
		}
		/// <summary>
		/// Write-only flag that raises MouseEnterOperate only on a real change, so repeated moves
		/// inside the view fire nothing.
		/// </summary>
		bool isMouseEntered {
			set {
				if (_isMouseEntered != value) {
					_isMouseEntered = value;
					MouseEnterOperate?.Invoke (this, value);
				}
			}
		}
		/// <summary>
		/// Clears hover, which raises MouseEnterOperate with false if it was true, and redraws.
		/// </summary>
		public void Reset()
		{
			isMouseEntered = false;
			NeedsDisplay = true;
		}
		public override void MouseExited (NSEvent theEvent)
		{
			base.MouseExited (theEvent);
			var loc = this.ConvertPointFromView (theEvent.LocationInWindow, null);
			// Hover is recomputed from the exit point rather than forced to false.
			isMouseEntered = IsMouseInRect (loc, this.Bounds);
		}
		public override void MouseEntered (NSEvent theEvent)
		{
			base.MouseEntered (theEvent);
			isMouseEntered = true;
		}


		public override bool MouseDownCanMoveWindow {
			get {
				return CanMoveWindow;
			}
		}

		#endregion

		/// <summary>
		/// Defaults are applied only for views loaded from a nib; views made with the parameterless
		/// constructor start with null BackgroundColor and LineColor.
		/// </summary>
		public override void AwakeFromNib ()
		{
			base.AwakeFromNib ();
			BackgroundColor = NSColor.White;
			LineColor = ThemeColor.LineColor;
		}

        private NSTrackingArea TrackingArea
        {
            get
            {
                // Created lazily over the current Bounds; InVisibleRect keeps it matched to the
                // visible part of the view as that changes.
                if (_trackingArea == null)
                {
                    _trackingArea = new NSTrackingArea(this.Bounds,
                                                                     NSTrackingAreaOptions.MouseEnteredAndExited |
                                                                     NSTrackingAreaOptions.MouseMoved |
                                                                     NSTrackingAreaOptions.ActiveAlways |
                                                                     NSTrackingAreaOptions.InVisibleRect,
                                                                     this,
                                                                     null);
                }
                return _trackingArea;
            }
            set { _trackingArea = value; }
        }

		public override void UpdateTrackingAreas()
        {
            base.UpdateTrackingAreas();
            // The getter builds an area here if none exists yet, then the field is cleared so the
            // next getter call makes a fresh area for the new bounds.
            RemoveTrackingArea(TrackingArea);
            this.TrackingArea = null;
            AddTrackingArea(TrackingArea);
        }

        /// <summary>
        /// Empty override that skips the base call, so scroll-wheel events over this view stop
        /// here.
        /// </summary>
        public override void ScrollWheel(NSEvent theEvent)
        {
		}

		/// <summary>
		/// Builds centered, middle-truncating attributes with the given color and font; underline
		/// adds a single underline. If a step throws, whatever keys were set so far are returned.
		/// </summary>
		private NSMutableDictionary getTextAttrible(NSObject textColor, NSFont textFont, bool underline)
		{
			var ret = new NSMutableDictionary ();
			try {
				var paragraphStyle = new NSMutableParagraphStyle ();
				paragraphStyle.Alignment = NSTextAlignment.Center;
				paragraphStyle.LineBreakMode = NSLineBreakMode.TruncatingMiddle;


				ret.SetValueForKey (textColor, NSAttributedString.ForegroundColorAttributeName);
				ret.SetValueForKey (paragraphStyle, NSAttributedString.ParagraphStyleAttributeName);

				if (underline)
				ret.SetValueForKey (new NSNumber (1), NSAttributedString.UnderlineStyleAttributeName);
				ret.SetValueForKey (textFont, NSAttributedString.FontAttributeName);
			}catch(Exception ex) {
				Log.Warning (ex, "ActionTextField.getTextAttrible");
			}
			return ret;
		}

		public override void ResizeWithOldSuperviewSize (CGSize oldSize)
		{
			base.ResizeWithOldSuperviewSize (oldSize);

			Resize?.Invoke(this, EventArgs.Empty);
		}

        /// <summary>
        /// Each path sits inside one try block whose catch ignores any error, so a failure leaves
        /// the view partly drawn.
        /// </summary>
        public override void DrawRect(CGRect dirtyRect)
        {
			try {
				var r = this.Bounds;



				if (MLayerBackgroundImage != null && AllowDrawMLayerBackgroundImage) {
					var toSize = MLayerBackgroundImage.Size;
					// The full source image is stretched into the bounds, then the method returns
					// before any text is drawn.
					MLayerBackgroundImage.DrawInRect (r, new CGRect (0, 0, toSize.Width, toSize.Height), NSCompositingOperation.SourceOver, 1f);
					return;
				}




				NSBezierPath path = null;
				//需圆角的背景色
				if (this.BackgroundColor != null) {
					// This becomes the current fill and stroke color, which the later RectFill and
					// path.Fill use.
					this.BackgroundColor.Set ();
				}



				if (DrawCorner != DrawCorner_Enum.None) {
					// 0 becomes 6, and any other value is used as is.
					var cornerRadius = (nfloat)(CornerRadius == 0 ? 6 : CornerRadius);

					path = new NSBezierPath () {
						Flatness = 0.1f
					};

					var width = this.Bounds.Width;
					var height = this.Bounds.Height;

					var startPoint = new CGPoint (width / 2, 0).ToInt ();
					// The outline starts at the bottom middle and runs through the bottom-right,
					// top-right, top-left and bottom-left corners, then returns to the start.
					path.MoveTo (startPoint);

					//右下角
					var bottomRightPoint = new CGPoint (width, 0);
					if (DrawCorner.Contains (DrawCorner_Enum.Bottom_Right)) {
						// A rounded corner stops the straight edge one radius short and curves
						// with both control points on the true corner. With width 100 and radius
						// 6, the line ends at (94,0) and the curve reaches (100,6).
						path.LineTo (new CGPoint (width - cornerRadius, 0));
						path.CurveTo (new CGPoint (width, cornerRadius), bottomRightPoint, bottomRightPoint);
					} else {
						path.LineTo (bottomRightPoint);
					}
					//右上角
					var topRightPoint = new CGPoint (width, height);
					if (DrawCorner.Contains (DrawCorner_Enum.Top_Right)) {
						path.LineTo (new CGPoint (width, height - cornerRadius));
						path.CurveTo (new CGPoint (width - cornerRadius, height), topRightPoint, topRightPoint);
					} else {
						path.LineTo (topRightPoint);
					}
					//左上角
					var topLeftPoint = new CGPoint (0, height);
					if (DrawCorner.Contains (DrawCorner_Enum.Top_Left)) {
						path.LineTo (new CGPoint (cornerRadius, height));
						path.CurveTo (new CGPoint (0, height - cornerRadius), topLeftPoint, topLeftPoint);
					} else {
						path.LineTo (topLeftPoint);
					}
					//左下角
					var bottomLeftPoint = new CGPoint (0, 0);
					if (DrawCorner.Contains (DrawCorner_Enum.Bottom_Left)) {
						path.LineTo (new CGPoint (0, cornerRadius));
						path.CurveTo (new CGPoint (cornerRadius, 0), bottomLeftPoint, bottomLeftPoint);
					} else {
						path.LineTo (bottomLeftPoint);
					}
					path.LineTo (startPoint);
					path.ClosePath ();
						// If BackgroundColor is null, the fill uses whatever color is current in
						// the context.
						this.BackgroundColor?.SetFill ();
						path.Fill ();
					path.Dispose ();
				} else { 
				
					// A radius or an outer border sets a rounded clip. The RectFill that follows
					// and later drawing in this call then stay inside the rounded shape.
					if (CornerRadius != 0 || DrawOuterBorder) {
						path = new NSBezierPath ();
						path.AppendPathWithRoundedRect (r, (float)CornerRadius, (float)CornerRadius);
						path.AddClip ();
						path.Fill ();
					}
					//背景
					NSGraphics.RectFill (r);


					//是否外边框
					if (DrawOuterBorder) {
						if (OuterBorderColor == null) {
							// Missing border color and width are replaced with defaults and
							// written back to the properties.
							OuterBorderColor = ThemeColor.LineColor;
						}
						if (OuterBorderLineWidth == 0) {
							OuterBorderLineWidth = 2;
						}
						OuterBorderColor.SetStroke ();
						// path is non-null here because DrawOuterBorder also made it above. The
						// stroke is centered on the clipped edge, so about half its width shows: 2
						// gives about 1 point.
						path.LineWidth = OuterBorderLineWidth;
						path.Stroke ();
					}
					if (path != null)
						path.Dispose ();
					//上下左右的边
					if (this.DrawLineBorder > 0) {
						this.LineColor.Set ();

						CGPoint topPointStart = CGPoint.Empty, topPointEnd;
						if (DrawLineBorder.Contains(DrawLineBorder_Enum.Top)) {
							// The top line runs at Height minus MarginTop, from MarginLeft to
							// Width minus MarginRight.
							CGPoint topPoint = new CGPoint (MarginLeft, r.Height - MarginTop);
							topPointEnd = new CGPoint (r.Width - MarginRight, r.Height - MarginTop);
							NSBezierPath.StrokeLine (topPoint, topPointEnd);
						}
						if (DrawLineBorder.Contains(DrawLineBorder_Enum.Right)) {
							CGPoint pkgLineStart = new CGPoint (r.Width - MarginRight, MarginBottom);
							topPointEnd = new CGPoint (r.Width - MarginRight, r.Height - MarginTop);
							NSBezierPath.StrokeLine (pkgLineStart, topPointEnd);
						}
						if (DrawLineBorder.Contains(DrawLineBorder_Enum.Left)) {
							CGPoint pkgLineStart = new CGPoint (MarginLeft, MarginBottom);
							topPointEnd = new CGPoint (MarginLeft, r.Height - MarginTop);
							NSBezierPath.StrokeLine (pkgLineStart, topPointEnd);
						}
						//Bottom
						if (DrawLineBorder.Contains(DrawLineBorder_Enum.Bottom)) {
							
							CGPoint pkgLineStart = new CGPoint (MarginLeft, MarginBottom);
							// The bottom end is Width minus both margins: width 100 with margins
							// 10 and 5 runs 10 to 85, while the top runs 10 to 95.
							topPointEnd = new CGPoint (r.Width - MarginLeft - MarginRight, MarginBottom);
							NSBezierPath.StrokeLine (pkgLineStart, topPointEnd);
						}
					}
				}

				// Missing text color and font get defaults, which are written back before the
				// attributes are cached.
				if (this.Text.IsNotEmpty ()) {
					if (this.TextColor == null) {
						this.TextColor = ThemeColor.BlackTextColor;
					}
					if (this.TextFont == null) {
						this.TextFont = ThemeFont.SystemFontSmall;
					}

					if (this._textAttr == null) {
						this._textAttr = getTextAttrible(this.TextColor, this.TextFont, false);
					}

					NSString text = (NSString)this.Text;

					var size = text.StringSize(this._textAttr);
					// Centers the text: bounds 200x30 with text 80x16 gives (60,7).
					CGPoint pkgPoint = new CGPoint ((Bounds.Width - size.Width) / 2, (Bounds.Height - size.Height) / 2).ToInt();
					text.DrawString (pkgPoint, this._textAttr);

					//是否需要Icon
					if (this.TextIcon != null) {
						var iconSize = this.TextIcon.Size;
						// The icon sits 6 points left of the text and is centered vertically: a
						// 16x16 icon with text at x 60 starts at x 38.
						CGRect iconRect = new CGRect (pkgPoint.X - iconSize.Width-6, (Bounds.Height - iconSize.Height) / 2, iconSize.Width,iconSize.Height).ToInt();
						CGRect iconFromRect = new CGRect (CGPoint.Empty, iconSize);
						this.TextIcon.DrawInRect (iconRect, iconFromRect, NSCompositingOperation.SourceOver, 1);
					}
				}
			}
			catch (Exception) {
				
			}
        }
        private void ReleaseDesignerOutlets()
        {
        }
        #endregion
    }

}
