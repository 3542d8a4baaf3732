// Stand-in for the macOS AppKit framework: NSTabView and NSTabViewItem, holding only the members this program calls.
// The selected item's view is the one shown in the tab view.
using System;
using System.Collections.Generic;
using CoreGraphics;
using Foundation;

namespace AppKit
{
	[Register ("NSTabView", true)]
	public class NSTabView : NSView
	{
		readonly List<NSTabViewItem> items = new List<NSTabViewItem> ();

		public NSTabView () { }
		public NSTabView (IntPtr handle) : base (handle) { }
		[Export ("initWithCoder:")]
		public NSTabView (NSCoder coder) : base (coder) { }
		public NSTabView (CGRect frameRect) : base (frameRect) { }

		public virtual NSTabViewItem [] Items => items.ToArray ();
		public virtual NSTabViewItem Selected { get; private set; }

		public virtual void Add (NSTabViewItem tabViewItem)
		{
			items.Add (tabViewItem);
			tabViewItem.TabView = this;
			if (Selected == null)
				Select (tabViewItem);
		}

		public virtual void Select (NSTabViewItem tabViewItem)
		{
			if (Selected == tabViewItem)
				return;
			Selected?.View?.RemoveFromSuperview ();
			Selected = tabViewItem;
			if (tabViewItem?.View != null) {
				tabViewItem.View.Frame = Bounds;
				AddSubview (tabViewItem.View);
			}
		}
	}

	[Register ("NSTabViewItem", true)]
	public class NSTabViewItem : NSObject
	{
		public NSTabViewItem () { }
		public NSTabViewItem (NSObject identifier) { Identifier = identifier; }

		public virtual NSObject Identifier { get; set; }
		public virtual string Label { get; set; } = "";
		public virtual NSView View { get; set; }
		public virtual NSTabView TabView { get; internal set; }
	}
}
