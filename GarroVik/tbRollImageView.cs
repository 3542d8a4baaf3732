/*
 * Draws its image as a horizontally scrolling strip that wraps around. Each DrawRect call moves a
 * cached offset left by RollTimer, draws the still-visible tail of the image, and then draws one
 * or two more copies to its right that overlap by SplitValue. Once the image has fully left the
 * view, the offset restarts at the left bounds. The offset lives in _rectBounds between calls, so
 * the strip moves only when the view is redrawn.
 */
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
					// The offset is seeded on the first draw that has an image.
					if (_rectBounds.Equals(CGRect.Empty)) {
						_rectBounds = new CGRect(Bounds.X, Bounds.Y, size.Width, Bounds.Height);
					}
					// When the offset plus the image width reaches 0, the image has scrolled fully
					// off the left edge, so the offset starts over.
					if (_rectBounds.X + _rectBounds.Width <= 0) {
						_rectBounds = new CGRect(Bounds.X, Bounds.Y, size.Width, Bounds.Height);
					} else {
						_rectBounds.X -= RollTimer;
					}
					var imageRect = CGRect.Empty;
					var drawRect = CGRect.Empty;
					// Draws the still-visible tail of the image: with X = -30 and width 200,
					// the image from 30 on is drawn at 0, both 170 wide.
					drawRect = new CGRect(0, 0, size.Width - (0 - _rectBounds.X), size.Height);
					imageRect = new CGRect(0 - _rectBounds.X, 0, size.Width - (0 - _rectBounds.X), size.Height);
					Image.DrawInRect(drawRect, imageRect, NSCompositingOperation.SourceOver, 1f);

					// The next copy starts SplitValue before the tail ends and is clipped at the
					// right edge. With a tail of 170, SplitValue 20, image width 200 and view
					// width 300, p is 150 and the copy is 150 wide.
					nfloat p = drawRect.Width - SplitValue;
					if (p + size.Width > Bounds.Width) {

						drawRect = new CGRect(p, 0, Bounds.Width - p, size.Height);
						imageRect = new CGRect(0, 0, Bounds.Width - p, size.Height);

					} else {
						drawRect = new CGRect(p, 0, size.Width, size.Height);
						imageRect = new CGRect(0, 0, size.Width, size.Height);
					}				
					Image.DrawInRect(drawRect, imageRect, NSCompositingOperation.SourceOver, 1f);

					// A further copy, again overlapping by SplitValue, fills any gap left on the
					// right.
					if (drawRect.Left + drawRect.Width < Bounds.Width) {
						p = drawRect.Left + drawRect.Width - SplitValue;
						drawRect = new CGRect(p, 0, Bounds.Width - p, size.Height);
						imageRect = new CGRect(0, 0, Bounds.Width - p, size.Height);
						Image.DrawInRect(drawRect, imageRect, NSCompositingOperation.SourceOver, 1f);
					}
				}
			} catch (Exception x) {
				Log.Warning(x, "tbRollImageView.DrawRect");
			}
		}

		/// <summary>
		/// A mouse drag on this view moves the window.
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
