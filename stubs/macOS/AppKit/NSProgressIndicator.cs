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

		public virtual double DoubleValue { get; set; }
		public virtual double MinValue { get; set; }
		public virtual double MaxValue { get; set; } = 100;
		public virtual bool Indeterminate { get; set; } = true;
		public virtual NSProgressIndicatorStyle Style { get; set; }
		public virtual bool IsDisplayedWhenStopped { get; set; } = true;
		public virtual bool IsDrawingFindIndicator => false;
		internal bool Animating { get; private set; }

		public virtual void StartAnimation (NSObject sender) => Animating = true;
		public virtual void StopAnimation (NSObject sender) => Animating = false;
	}
}
