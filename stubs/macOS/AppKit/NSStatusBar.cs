// Stand-in for the macOS AppKit framework: NSStatusBar, NSStatusItem and the status bar button, holding only the members this program calls.
// The system status bar keeps the items made in it.
using System;
using System.Collections.Generic;
using CoreGraphics;
using Foundation;

namespace AppKit
{
	[Register ("NSStatusBar", true)]
	public class NSStatusBar : NSObject
	{
		readonly List<NSStatusItem> items = new List<NSStatusItem> ();

		NSStatusBar () { }

		public static NSStatusBar SystemStatusBar { get; } = new NSStatusBar ();

		public virtual nfloat Thickness => 22;

		internal NSStatusItem [] Items => items.ToArray ();

		public virtual NSStatusItem CreateStatusItem (NSStatusItemLength length) => CreateStatusItem ((nfloat) (int) length);

		public virtual NSStatusItem CreateStatusItem (nfloat length)
		{
			var item = new NSStatusItem (this, length);
			items.Add (item);
			return item;
		}

		public virtual void RemoveStatusItem (NSStatusItem item) => items.Remove (item);
	}

	[Register ("NSStatusItem", true)]
	public class NSStatusItem : NSObject
	{
		internal NSStatusItem (NSStatusBar bar, nfloat length)
		{
			StatusBar = bar;
			Length = length;
			double width = length == (int) NSStatusItemLength.Square ? bar.Thickness : Math.Max (0, (double) length);
			Button = new NSStatusBarButton (new CGRect (0, 0, width, bar.Thickness));
		}

		public virtual NSStatusBar StatusBar { get; }
		public virtual nfloat Length { get; set; }
		public virtual NSStatusBarButton Button { get; }
		public virtual NSView View { get; set; }
		public virtual NSMenu Menu { get; set; }
	}

	[Register ("NSStatusBarButton", true)]
	public class NSStatusBarButton : NSButton
	{
		public NSStatusBarButton (CGRect frameRect) : base (frameRect) { }
	}
}
