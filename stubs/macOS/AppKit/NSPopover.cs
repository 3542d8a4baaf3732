// Stand-in for the macOS AppKit framework: NSPopover, holding only the members this program calls.
// Showing a popover loads its controller's view; it stays shown until closed.
using System;
using CoreGraphics;
using Foundation;

namespace AppKit
{
	[Register ("NSPopover", true)]
	public class NSPopover : NSResponder
	{
		public NSPopover () { }

		public virtual NSViewController ContentViewController { get; set; }
		public virtual NSPopoverBehavior Behavior { get; set; }
		public virtual bool Animates { get; set; } = true;
		public virtual bool Shown { get; private set; }

		public virtual void Show (CGRect relativePositioningRect, NSView positioningView, NSRectEdge preferredEdge)
		{
			if (positioningView?.Window == null)
				throw new InvalidOperationException ("NSInternalInconsistencyException: Positioning view must be in a window.");
			_ = ContentViewController?.View;
			Shown = true;
		}

		public virtual void Close () => Shown = false;
	}
}
