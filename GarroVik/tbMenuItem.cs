/*
 * Provides menu items that carry a string MenuKey, and a menu that finds items by that key. Find
 * and Exsits share the recursive findItem search, which walks the items in order and descends into
 * submenus. The first match wins, so a key only needs to be unique along that search order.
 */
using System;
using Foundation;
using AppKit;
using CoreGraphics;
using Serilog;

using ObjCRuntime;
using Serilog.Context;

namespace GarroVik
{
	public sealed class tbNSMenuItem : NSMenuItem
	{
		static Type _type = null;

		public tbNSMenuItem() { }
		public static Type Type
		{
			get
			{
				// The class is sealed, so the cached value is always the tbNSMenuItem type; the
				// first read builds one throwaway item to obtain it.
				if (_type == null)
				{
					_type = new tbNSMenuItem().GetType();
				}
				return _type;
			}
		}

		public tbNSMenuItem(string title, Selector selectorAction)
		{
			Title = title;
			Action = selectorAction;
		}

		public tbNSMenuItem(string title)
		{
			Title = title;
		}

		/// <summary>
		/// Image-only item with an empty title.
		/// </summary>
		public tbNSMenuItem(NSImage image)
		{
			this.Image = image;
			Title = "";
		}

		public tbNSMenuItem(NSImage image, string menuKey)
		{
			this.Image = image;
			Title = "";
			MenuKey = menuKey;
		}

		public tbNSMenuItem(string title, Selector selectorAction, int tag) : this(title, selectorAction)
		{
			Tag = tag;
		}

		public tbNSMenuItem(string title, Selector selectorAction, int tag, string menuKey) : this(title, selectorAction, tag)
		{
			MenuKey = menuKey;
		}

		/// <summary>
		/// This overload wires the Activated event instead of a selector, so Action is left unset.
		/// </summary>
		public tbNSMenuItem(string title, EventHandler action, int tag, string menuKey)
		{
			Title = title;
			this.Activated += action;
			Tag = tag;
			MenuKey = menuKey;
		}

		public tbNSMenuItem(string title, EventHandler action, int tag, string menuKey, bool hidden)
		{
			Title = title;
			this.Activated += action;
			Tag = tag;
			MenuKey = menuKey;
			this.Hidden = hidden;
		}

		public tbNSMenuItem(string title, EventHandler action, int tag, string menuKey, NSCellStateValue state)
		{
			Title = title;
			this.Activated += action;
			Tag = tag;
			MenuKey = menuKey;
			this.State = state;
		}

		public string MenuKey
		{
			get;
			set;
		}

	}

	public sealed class tbNSMenu : NSMenu
	{
		public NSObject Target
		{
			get;
			set;
		}
		public bool IsOpen
		{
			get;
			set;
		}

		public tbNSMenu(NSObject target)
		{
			Target = target;
		}

		public tbNSMenu()
		{
		}

		public NSMenuItem Find(string menuKey)
		{
			return findItem(this, menuKey);
		}

		public bool Exsits(string menuKey)
		{
			var item = findItem(this, menuKey);
			return item != null;
		}

		private NSMenuItem findItem(NSMenu menu, string menuKey)
		{
			NSMenuItem item = null;

			foreach (NSMenuItem menuItem in menu.ItemArray())
			{
				// Items that are not tbNSMenuItem are skipped entirely, along with any submenus
				// they hold.
				if (menuItem.GetType().IsEqualOrSubclassOf<tbNSMenuItem>())
				{
					// An item whose MenuKey is null never matches.
					if (((tbNSMenuItem)menuItem).MenuKey.Compare(menuKey))
					{
						item = menuItem;
						break;
					}

					if (menuItem.HasSubmenu)
					{
						// A match found anywhere in a submenu is returned before later siblings
						// are checked, which makes the search depth-first.
						item = findItem(menuItem.Submenu, menuKey);
					}

					if (item != null)
					{
						return item;
					}
				}
			}

			return item;
		}

		public override string ToString()
		{
			string value = "";
			foreach (NSMenuItem menuItem in this.ItemArray())
			{
				if (menuItem.GetType().IsEqualOrSubclassOf<tbNSMenuItem>())
				{
					// Quotes each top-level key with no separator, so keys a and b give "a""b".
					// Submenu keys are not included.
					value += String.Format("\"{0}\"", ((tbNSMenuItem)menuItem).MenuKey);
				}
			}
			return value;
		}

	}
}
