// Stand-in for the macOS AppKit framework: NSProgressIndicator, holding only the members this program calls.
using System;
using CoreGraphics;
using Foundation;

namespace AppKit
{
	[Register ("NSProgressIndicator", true)]
	public class NSProgressIndicator : NSView
	{
		public NSProgressIndicator () { }
		public NSProgressIndicator (IntPtr handle) : base (handle) { }
		[Export ("initWithCoder:")]
		public NSProgressIndicator (NSCoder coder) : base (coder) { }
		public NSProgressIndicator (CGRect frameRect) : base (frameRect) { }

		public virtual NSProgressIndicatorStyle Style { get; set; }
		public virtual bool IsDrawingFindIndicator => false;

		public virtual void StartAnimation (NSObject sender) { }
		public virtual void StopAnimation (NSObject sender) { }
	}
}
