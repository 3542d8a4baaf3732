// Stand-in for the macOS AppKit framework: NSSplitView and its delegate, holding only the members this program calls.
using System;
using Foundation;

namespace AppKit
{
	[Register ("NSSplitView", true)]
	public class NSSplitView : NSView
	{
		public NSSplitView () { }
		public NSSplitView (IntPtr handle) : base (handle) { }

		public virtual INSSplitViewDelegate Delegate { get; set; }
		public virtual NSColor DividerColor => NSColor.ControlShadow;
	}

	public interface INSSplitViewDelegate
	{
	}

	[Register ("NSSplitViewDelegate", true)]
	public class NSSplitViewDelegate : NSObject, INSSplitViewDelegate
	{
		public NSSplitViewDelegate () { }

		public virtual nfloat SetMinCoordinateOfSubview (NSSplitView splitView, nfloat proposedMinimumPosition, nint subviewDividerIndex) => proposedMinimumPosition;
		public virtual nfloat SetMaxCoordinateOfSubview (NSSplitView splitView, nfloat proposedMaximumPosition, nint subviewDividerIndex) => proposedMaximumPosition;
		public virtual bool CanCollapse (NSSplitView splitView, NSView subview) => false;
		public virtual void DidResizeSubviews (NSNotification notification) { }
		public virtual bool ShouldAdjustSize (NSSplitView splitView, NSView view) => true;
	}
}
