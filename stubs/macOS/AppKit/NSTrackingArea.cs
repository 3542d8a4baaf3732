// Stand-in for the macOS AppKit framework: NSTrackingArea, holding only the members this program calls.
using System;
using CoreGraphics;
using Foundation;

namespace AppKit
{
	[Register ("NSTrackingArea", true)]
	public class NSTrackingArea : NSObject
	{
		public NSTrackingArea (CGRect rect, NSTrackingAreaOptions options, NSObject owner, NSDictionary userInfo)
		{
			Rect = rect;
			Options = options;
			Owner = owner;
			UserInfo = userInfo;
		}

		public virtual CGRect Rect { get; }
		public virtual NSTrackingAreaOptions Options { get; }
		public virtual NSObject Owner { get; }
		public virtual NSDictionary UserInfo { get; }
	}
}
