// Stand-in for the macOS AppKit framework: NSMenu, NSMenuItem and the menu delegate, holding only the members this program calls.
// A menu keeps its items; an item its title, tag, state, target and action. A popped-up menu posts the begin-tracking
// notification while it is open (whoever plays the user picks an item then, with PerformActionForItem), and the end one
// once it has closed.
using System;
using System.Collections.Generic;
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
		public static readonly NSString DidBeginTrackingNotification = new NSString ("NSMenuDidBeginTrackingNotification");
		public static readonly NSString DidEndTrackingNotification = new NSString ("NSMenuDidEndTrackingNotification");

		readonly List<NSMenuItem> items = new List<NSMenuItem> ();

		public NSMenu () { }
		[Export ("initWithCoder:")]
		public NSMenu (NSCoder coder) { }

		public virtual string Title { get; set; } = "";
		public virtual INSMenuDelegate Delegate { get; set; }
		// Items are a standard menu row high (separators 12) and as wide as the widest title.
		public virtual CoreGraphics.CGSize Size {
			get {
				var font = NSFont.SystemFontOfSize (14);
				double w = 0, h = 8;
				foreach (var i in items) {
					if (i.Hidden)
						continue;
					h += i.IsSeparatorItem ? 12 : i.View?.Frame.Height ?? 22;
					w = Math.Max (w, i.View?.Frame.Width ?? TextMeasure.Size (i.Title, font, double.MaxValue).Width + 40);
				}
				return new CoreGraphics.CGSize (w, h);
			}
		}

		public virtual NSMenuItem [] Items => items.ToArray ();
		public virtual nint Count => items.Count;
		public virtual NSMenuItem [] ItemArray () => items.ToArray ();
		public virtual NSMenuItem ItemAt (nint index) => index >= 0 && index < items.Count ? items [(int) index] : null;

		public virtual void AddItem (NSMenuItem newItem) => InsertItem (newItem, items.Count);

		public virtual void InsertItem (NSMenuItem newItem, nint index)
		{
			if (newItem.Menu != null)
				throw new InvalidOperationException ($"Item to be inserted into menu already is in another menu");
			items.Insert ((int) index, newItem);
			newItem.Menu = this;
		}

		public virtual void RemoveAllItems ()
		{
			foreach (var i in items)
				i.Menu = null;
			items.Clear ();
		}

		public virtual void CancelTracking () { }

		public virtual void PerformActionForItem (nint index) => ItemAt (index).SendAction ();

		// The menu opens, is tracked while the begin-tracking notification's observers run (one of them may pick an item),
		// and closes.
		public static void PopUpContextMenu (NSMenu menu, NSEvent theEvent, NSView view)
		{
			view?.WillOpenMenu (menu, theEvent);
			if (menu.Delegate != null)
				ActionInvoker.TryInvoke (menu.Delegate, "menuWillOpen:", menu);
			NSNotificationCenter.DefaultCenter.PostNotificationName (DidBeginTrackingNotification, menu);
			if (menu.Delegate != null)
				ActionInvoker.TryInvoke (menu.Delegate, "menuDidClose:", menu);
			view?.DidCloseMenu (menu, theEvent);
			NSNotificationCenter.DefaultCenter.PostNotificationName (DidEndTrackingNotification, menu);
		}
	}

	[Register ("NSMenuItem", true)]
	public class NSMenuItem : NSObject
	{
		NSMenu submenu;

		public NSMenuItem () { }
		[Export ("initWithCoder:")]
		public NSMenuItem (NSCoder coder) { }
		public NSMenuItem (string title) { Title = title ?? ""; }

		bool separator;
		public static NSMenuItem SeparatorItem => new NSMenuItem { separator = true, Enabled = false };
		public virtual bool IsSeparatorItem => separator;
		internal void MakeSeparator () { separator = true; Enabled = false; }

		public virtual string Title { get; set; } = "";
		public virtual nint Tag { get; set; }
		public virtual string Identifier { get; set; }
		public virtual NSCellStateValue State { get; set; }
		public virtual bool Enabled { get; set; } = true;
		public virtual bool Hidden { get; set; }
		public virtual string KeyEquivalent { get; set; } = "";
		public virtual NSImage Image { get; set; }
		public virtual NSObject RepresentedObject { get; set; }
		public virtual NSView View { get; set; }
		public virtual NSMenu Menu { get; internal set; }
		public virtual NSObject Target { get; set; }
		public virtual Selector Action { get; set; }

		public virtual NSMenu Submenu { get => submenu; set => submenu = value; }

		public virtual bool HasSubmenu => submenu != null;

		public event EventHandler Activated;

		// A click on the item: its Activated handlers, then its action to its target or along the responder chain.
		internal void SendAction ()
		{
			Activated?.Invoke (this, EventArgs.Empty);
			NSApplication.SharedApplication.SendAction (Action, Target, this);
		}
	}
}
