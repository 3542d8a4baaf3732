// Stand-in for the macOS AppKit framework: NSTabView and NSTabViewItem, holding only the members this program calls.
// The selected item's view is the one shown in the tab view.
using System;
using System.Collections.Generic;
using Foundation;

namespace AppKit
{
	[Register ("NSTabView", true)]
	public class NSTabView : NSView
	{
		readonly List<NSTabViewItem> items = new List<NSTabViewItem> ();

		public virtual NSTabViewItem Selected { get; private set; }

		public virtual void Add (NSTabViewItem tabViewItem)
		{
			items.Add (tabViewItem);
			if (Selected == null)
				Select (tabViewItem);
		}

		public virtual void SelectAt (nint index)
		{
			if (index >= 0 && index < items.Count)
				Select (items [(int) index]);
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
			DidSelect?.Invoke (this, new NSTabViewItemEventArgs (tabViewItem));
		}

		public event EventHandler<NSTabViewItemEventArgs> DidSelect;
	}

	public class NSTabViewItemEventArgs : EventArgs
	{
		public NSTabViewItemEventArgs (NSTabViewItem item) { Item = item; }

		public NSTabViewItem Item { get; }
	}

	[Register ("NSTabViewItem", true)]
	public class NSTabViewItem : NSObject
	{
		public virtual NSObject Identifier { get; set; }
		public virtual string Label { get; set; } = "";
		public virtual NSView View { get; set; }
	}
}
