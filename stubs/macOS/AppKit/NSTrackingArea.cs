// Stand-in for the macOS AppKit framework: NSTrackingArea, holding only the members this program calls.
using CoreGraphics;
using Foundation;

namespace AppKit
{
	[Register ("NSTrackingArea", true)]
	public class NSTrackingArea : NSObject
	{
		public NSTrackingArea (CGRect rect, NSTrackingAreaOptions options, NSObject owner, NSDictionary userInfo) { }
	}
}
