// Stand-in for the macOS AppKit framework: NSPopUpButton, holding only the members this program calls.
// Its items are its menu's items; one is selected.
using System;
using Foundation;

namespace AppKit
{
	[Register ("NSPopUpButton", true)]
	public class NSPopUpButton : NSButton
	{
		NSMenu menu = new NSMenu ();
		nint selected = -1;

		public NSPopUpButton () { }
		public NSPopUpButton (IntPtr handle) : base (handle) { }

		public override NSMenu Menu { get => menu; set { menu = value ?? new NSMenu (); selected = menu.Count > 0 ? 0 : -1; } }

		public virtual nint IndexOfSelectedItem => selected;

		public virtual void AddItem (string title)
		{
			menu.AddItem (new NSMenuItem (title));
			if (selected < 0)
				selected = 0;
		}

		public virtual void AddItems (string [] itemTitles)
		{
			foreach (var t in itemTitles)
				AddItem (t);
		}

		public virtual void RemoveAllItems ()
		{
			menu.RemoveAllItems ();
			selected = -1;
		}

		public virtual void SelectItem (nint index) => selected = index >= 0 && index < menu.Count ? index : -1;
	}
}
