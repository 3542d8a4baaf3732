// Stand-in for the macOS AppKit framework: NSDraggingInfo and the drag-destination calls of NSView, holding only the members this program calls.
// No drag comes from a pointer here; a view gets these calls only when one is handed to it.
using System;
using CoreGraphics;
using Foundation;

namespace AppKit
{
	public interface NSDraggingInfo
	{
		NSPasteboard DraggingPasteboard { get; }
		CGPoint DraggingLocation { get; }
	}

	public partial class NSView
	{
		public virtual NSDragOperation DraggingEntered (NSDraggingInfo sender) => NSDragOperation.None;
		public virtual NSDragOperation DraggingUpdated (NSDraggingInfo sender) => NSDragOperation.None;
		public virtual bool PerformDragOperation (NSDraggingInfo sender) => false;
	}
}
