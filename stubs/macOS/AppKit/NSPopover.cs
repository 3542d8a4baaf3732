// Stand-in for the macOS AppKit framework: NSPopover, holding only the members this program calls.
// A shown popover puts its controller's view beside the positioning view; it stays until closed.
using System;
using CoreGraphics;
using Foundation;

namespace AppKit
{
	[Register ("NSPopover", true)]
	public class NSPopover : NSResponder
	{
		public NSPopover () { }
		public NSPopover (IntPtr handle) : base (handle) { }
		[Export ("initWithCoder:")]
		public NSPopover (NSCoder coder) : base (coder) { }

		public virtual NSViewController ContentViewController { get; set; }
		public virtual NSPopoverBehavior Behavior { get; set; }
		public virtual bool Animates { get; set; } = true;
		public virtual bool Shown { get; private set; }
		public virtual CGRect PositioningRect { get; private set; }
		public virtual NSView PositioningView { get; private set; }

		public event EventHandler DidClose;

		public virtual void Show (CGRect relativePositioningRect, NSView positioningView, NSRectEdge preferredEdge)
		{
			if (positioningView?.Window == null)
				throw new InvalidOperationException ("NSInternalInconsistencyException: Positioning view must be in a window.");
			PositioningRect = relativePositioningRect;
			PositioningView = positioningView;
			_ = ContentViewController?.View;
			Shown = true;
		}

		public virtual void Close ()
		{
			if (!Shown)
				return;
			Shown = false;
			DidClose?.Invoke (this, EventArgs.Empty);
		}

		public virtual void PerformClose (NSObject sender) => Close ();
	}
}
