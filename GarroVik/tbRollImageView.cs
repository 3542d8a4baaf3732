using System;
using AppKit;
using CoreGraphics;
using Foundation;
using Serilog;

namespace GarroVik
{
	[Register("tbRollImageView")]
	public class tbRollImageView : NSImageView
	{
		public nfloat SplitValue { get; set; }

		public nfloat RollTimer { get; set; }

		private CGRect _rectBounds = CGRect.Empty;
		public tbRollImageView()
		{
		}
		public tbRollImageView(IntPtr handle) : base(handle)
		{
		}

		public override void DrawRect(CGRect dirtyRect)
		{
			try {
				if (Image == null) {
					return;
				}
				using (var pool = new NSAutoreleasePool()) {
					CGSize size = Image.Size;
					// The strip is sized from the image width on the first draw with an image;
					// after that only its X changes.
					if (_rectBounds.Equals(CGRect.Empty)) {
						_rectBounds = new CGRect(Bounds.X, Bounds.Y, size.Width, Bounds.Height);
					}
					if (_rectBounds.X + _rectBounds.Width <= 0) {
						_rectBounds = new CGRect(Bounds.X, Bounds.Y, size.Width, Bounds.Height);
					} else {
						// Each redraw moves the strip left by RollTimer points; once its right
						// edge reaches x = 0 it is reset to the bounds origin, so the scroll
						// loops.
						_rectBounds.X -= RollTimer;
					}
					CGRect targetv1 = _rectBounds;
					targetv1.X = targetv1.X + targetv1.Width - SplitValue;
					var targetx1 = CGRect.Empty;
					var sourcex1 = CGRect.Empty;
					// Draws the still-visible tail of the image: with X = -30 and width 200,
					// source starts at 0 and target at 30, both 170 wide.
					sourcex1 = new CGRect(0, 0, size.Width - (0 - _rectBounds.X), size.Height);
					targetx1 = new CGRect(0 - _rectBounds.X, 0, size.Width - (0 - _rectBounds.X), size.Height);
					Image.DrawInRect(sourcex1, targetx1, NSCompositingOperation.SourceOver, 1f);

					// The next copy starts SplitValue points before the previous one ends, so
					// copies overlap by that amount.
					nfloat p = sourcex1.Width - SplitValue;
					if (p + size.Width > Bounds.Width) {

						sourcex1 = new CGRect(p, 0, Bounds.Width - p, size.Height);
						targetx1 = new CGRect(0, 0, Bounds.Width - p, size.Height);

					} else {
						sourcex1 = new CGRect(p, 0, size.Width, size.Height);
						targetx1 = new CGRect(0, 0, size.Width, size.Height);
					}				
					Image.DrawInRect(sourcex1, targetx1, NSCompositingOperation.SourceOver, 1f);

					// A third copy fills any gap still left at the right edge.
					if (sourcex1.Left + sourcex1.Width < Bounds.Width) {
						p = sourcex1.Left + sourcex1.Width - SplitValue;
						sourcex1 = new CGRect(p, 0, Bounds.Width - p, size.Height);
						targetx1 = new CGRect(0, 0, Bounds.Width - p, size.Height);
						Image.DrawInRect(sourcex1, targetx1, NSCompositingOperation.SourceOver, 1f);
					}
				}
			} catch (Exception x) {
				Log.Warning(x, "tbRollImageView.DrawRect");
			}
		}

		/// <summary>
		/// Dragging on the banner moves the window.
		/// </summary>
		public override bool MouseDownCanMoveWindow {
			get {
				return true;
			}
		}
		void ReleaseDesignerOutlets()
		{
		}
	}
}
