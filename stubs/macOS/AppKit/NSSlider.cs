// Stand-in for the macOS AppKit framework: NSSlider, holding only the members this program calls.
using System;
using CoreGraphics;
using Foundation;

namespace AppKit
{
	[Register ("NSSlider", true)]
	public class NSSlider : NSControl
	{
		public NSSlider () { }
		public NSSlider (IntPtr handle) : base (handle) { }
		[Export ("initWithCoder:")]
		public NSSlider (NSCoder coder) : base (coder) { }
		public NSSlider (CGRect frameRect) : base (frameRect) { }

		public virtual double MinValue { get; set; }
		public virtual double MaxValue { get; set; } = 1;
	}
}
