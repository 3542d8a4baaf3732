// Stand-in for the macOS AppKit framework: NSCursor, holding only the members this program calls.
// Setting a cursor makes it the current one; nothing is shown.
using Foundation;

namespace AppKit
{
	[Register ("NSCursor", true)]
	public class NSCursor : NSObject
	{
		NSCursor () { }

		public static NSCursor ArrowCursor { get; } = new NSCursor ();
		public static NSCursor PointingHandCursor { get; } = new NSCursor ();
		public static NSCursor OpenHandCursor { get; } = new NSCursor ();
		public static NSCursor ClosedHandCursor { get; } = new NSCursor ();
		public static NSCursor CurrentCursor { get; private set; } = ArrowCursor;

		public virtual void Set () => CurrentCursor = this;
	}
}
