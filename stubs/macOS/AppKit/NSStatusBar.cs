// Stand-in for the macOS AppKit framework: NSStatusBar, NSStatusItem and the status bar button, holding only the members this program calls.
using System;
using CoreGraphics;
using Foundation;

namespace AppKit
{
	[Register ("NSStatusBar", true)]
	public class NSStatusBar : NSObject
	{
		NSStatusBar () { }

		public static NSStatusBar SystemStatusBar { get; } = new NSStatusBar ();

		public virtual nfloat Thickness => 22;

		public virtual NSStatusItem CreateStatusItem (NSStatusItemLength length) => CreateStatusItem ((nfloat) (int) length);

		public virtual NSStatusItem CreateStatusItem (nfloat length) => new NSStatusItem (this, length);

		public virtual void RemoveStatusItem (NSStatusItem item) { }
	}

	[Register ("NSStatusItem", true)]
	public class NSStatusItem : NSObject
	{
		internal NSStatusItem (NSStatusBar bar, nfloat length)
		{
			Length = length;
			double width = length == (int) NSStatusItemLength.Square ? bar.Thickness : Math.Max (0, (double) length);
			Button = new NSStatusBarButton (new CGRect (0, 0, width, bar.Thickness));
		}

		public virtual nfloat Length { get; set; }
		public virtual NSStatusBarButton Button { get; }
		public virtual NSView View { get; set; }

		public virtual void DrawStatusBarBackground (CGRect rect, bool highlight) { }
	}

	[Register ("NSStatusBarButton", true)]
	public class NSStatusBarButton : NSButton
	{
		public NSStatusBarButton (CGRect frameRect) : base (frameRect) { }
	}
}
