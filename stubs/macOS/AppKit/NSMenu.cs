// Stand-in for the macOS AppKit framework: NSMenu, NSMenuItem and the menu delegate, holding only the members this program calls.
// A menu keeps its items; an item its title, tag, state, target and action. A popped-up menu closes at once: nobody picks here.
using System;
using System.Collections.Generic;
using System.Linq;
using Foundation;
using ObjCRuntime;

namespace AppKit
{
	public interface INSMenuDelegate
	{
	}

	[Register ("NSMenu", true)]
	public class NSMenu : NSObject
	{
		readonly List<NSMenuItem> items = new List<NSMenuItem> ();

		public NSMenu () { }
		public NSMenu (IntPtr handle) : base (handle) { }
		[Export ("initWithCoder:")]
		public NSMenu (NSCoder coder) { }
		public NSMenu (string title) { Title = title ?? ""; }

		public virtual string Title { get; set; } = "";
		public virtual INSMenuDelegate Delegate { get; set; }
		public virtual NSMenu Supermenu { get; internal set; }
		public virtual bool AutoEnablesItems { get; set; } = true;

		public virtual NSMenuItem [] Items => items.ToArray ();
		public virtual nint Count => items.Count;
		public virtual NSMenuItem [] ItemArray () => items.ToArray ();
		public virtual NSMenuItem ItemAt (nint index) => index >= 0 && index < items.Count ? items [(int) index] : null;
		public virtual NSMenuItem ItemWithTag (nint tag) => items.FirstOrDefault (i => i.Tag == tag);
		public virtual NSMenuItem ItemWithTitle (string title) => items.FirstOrDefault (i => i.Title == title);
		public virtual nint IndexOf (NSMenuItem item) => items.IndexOf (item);

		public virtual void AddItem (NSMenuItem newItem) => InsertItem (newItem, items.Count);

		public virtual void InsertItem (NSMenuItem newItem, nint index)
		{
			if (newItem.Menu != null)
				throw new InvalidOperationException ($"Item to be inserted into menu already is in another menu");
			items.Insert ((int) index, newItem);
			newItem.Menu = this;
		}

		public virtual void RemoveItem (NSMenuItem item)
		{
			if (items.Remove (item))
				item.Menu = null;
		}

		public virtual void RemoveItemAt (nint index) => RemoveItem (ItemAt (index));

		public virtual void RemoveAllItems ()
		{
			foreach (var i in items)
				i.Menu = null;
			items.Clear ();
		}

		public virtual void CancelTracking () { }

		public virtual bool PerformActionForItem (nint index)
		{
			var item = ItemAt (index);
			return item != null && item.Perform ();
		}

		// The menu opens and, with no one to choose an item, closes again.
		public static void PopUpContextMenu (NSMenu menu, NSEvent theEvent, NSView view)
		{
			view?.WillOpenMenu (menu, theEvent);
			if (menu.Delegate != null) {
				ActionInvoker.TryInvoke (menu.Delegate, "menuWillOpen:", menu);
				ActionInvoker.TryInvoke (menu.Delegate, "menuDidClose:", menu);
			}
			view?.DidCloseMenu (menu, theEvent);
		}
	}

	[Register ("NSMenuItem", true)]
	public class NSMenuItem : NSObject
	{
		NSMenu submenu;

		public NSMenuItem () { }
		public NSMenuItem (IntPtr handle) : base (handle) { }
		[Export ("initWithCoder:")]
		public NSMenuItem (NSCoder coder) { }
		public NSMenuItem (string title) { Title = title ?? ""; }
		public NSMenuItem (string title, EventHandler handler) : this (title) { Activated += handler; }
		public NSMenuItem (string title, Selector selectorAction, string charCode) : this (title) { Action = selectorAction; KeyEquivalent = charCode ?? ""; }

		bool separator;
		public static NSMenuItem SeparatorItem => new NSMenuItem { separator = true, Enabled = false };
		public virtual bool IsSeparatorItem => separator;
		internal void MakeSeparator () { separator = true; Enabled = false; }

		public virtual string Title { get; set; } = "";
		public virtual NSAttributedString AttributedTitle { get; set; }
		public virtual nint Tag { get; set; }
		public virtual string Identifier { get; set; }
		public virtual NSCellStateValue State { get; set; }
		public virtual bool Enabled { get; set; } = true;
		public virtual bool Hidden { get; set; }
		public virtual string KeyEquivalent { get; set; } = "";
		public virtual NSEventModifierMask KeyEquivalentModifierMask { get; set; } = NSEventModifierMask.CommandKeyMask;
		public virtual NSImage Image { get; set; }
		public virtual NSObject RepresentedObject { get; set; }
		public virtual NSView View { get; set; }
		public virtual string ToolTip { get; set; }
		public virtual NSMenu Menu { get; internal set; }
		public virtual NSObject Target { get; set; }
		public virtual Selector Action { get; set; }

		public virtual NSMenu Submenu {
			get => submenu;
			set {
				if (submenu != null)
					submenu.Supermenu = null;
				submenu = value;
				if (value != null)
					value.Supermenu = Menu;
			}
		}

		public virtual bool HasSubmenu => submenu != null;

		public event EventHandler Activated;

		// Choosing the item: its handler runs, then its action goes to its target (or along the responder chain).
		internal bool Perform ()
		{
			if (!Enabled || separator)
				return false;
			bool handled = false;
			if (Activated != null) {
				Activated (this, EventArgs.Empty);
				handled = true;
			}
			if (Action != null)
				handled |= NSApplication.SharedApplication.SendAction (Action, Target, this);
			return handled;
		}
	}
}
