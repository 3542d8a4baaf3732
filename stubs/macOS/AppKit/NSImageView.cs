// Stand-in for the macOS AppKit framework: NSImageView, holding only the members this program calls.
using System;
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

		public virtual NSImage Image { get => Cell.Image; set { Cell.Image = value; NeedsDisplay = true; } }
		public virtual bool Animates { get; set; } = true;
	}
}
