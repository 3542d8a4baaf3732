// Stand-in for the macOS AppKit framework: NSVisualEffectView, holding only the members this program calls.
using System;
using Foundation;

namespace AppKit
{
	[Register ("NSVisualEffectView", true)]
	public class NSVisualEffectView : NSView
	{
		public NSVisualEffectView (IntPtr handle) : base (handle) { }
		[Export ("initWithCoder:")]
		public NSVisualEffectView (NSCoder coder) : base (coder) { }

		public virtual NSVisualEffectMaterial Material { get; set; }
		public virtual NSVisualEffectBlendingMode BlendingMode { get; set; }
		public virtual NSVisualEffectState State { get; set; }
	}
}
