// Stand-in for the macOS AppKit framework: NSCursor, holding only the members this program calls.
// Setting a cursor makes it the current one; nothing is shown.
using System;
using CoreGraphics;
using Foundation;

namespace AppKit
{
	[Register ("NSCursor", true)]
	public class NSCursor : NSObject
	{
		NSCursor (CGPoint hotSpot) { HotSpot = hotSpot; }

		public static NSCursor ArrowCursor { get; } = new NSCursor (new CGPoint (4, 4));
		public static NSCursor PointingHandCursor { get; } = new NSCursor (new CGPoint (5, 0));
		public static NSCursor OpenHandCursor { get; } = new NSCursor (new CGPoint (8, 8));
		public static NSCursor ClosedHandCursor { get; } = new NSCursor (new CGPoint (8, 8));
		public static NSCursor CurrentCursor { get; private set; } = ArrowCursor;

		public virtual CGPoint HotSpot { get; }

		public virtual void Set () => CurrentCursor = this;
	}
}
