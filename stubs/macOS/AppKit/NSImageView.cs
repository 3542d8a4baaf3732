// Stand-in for the macOS AppKit framework: NSImageView, holding only the members this program calls.
using System;
using CoreGraphics;
using Foundation;

namespace AppKit
{
	[Register ("NSImageView", true)]
	public class NSImageView : NSControl
	{
		public NSImageView () { }
		public NSImageView (IntPtr handle) : base (handle) { }
		[Export ("initWithCoder:")]
		public NSImageView (NSCoder coder) : base (coder) { }
		protected NSImageView (NSObjectFlag t) : base (t) { }
		public NSImageView (CGRect frameRect) : base (frameRect) { }

		public virtual NSImage Image { get => Cell.Image; set { Cell.Image = value; NeedsDisplay = true; } }
		public virtual NSImageScale ImageScaling { get; set; }
		public virtual NSImageAlignment ImageAlignment { get; set; }
		public virtual bool Animates { get; set; } = true;
		public virtual bool Editable { get; set; }
		public virtual bool MouseDownCanMoveWindow => true;
	}
}
