/*
 * Holds one tab's title, normal and active images, selection flag and tip flag, with a link to its
 * owning tbTabView; only a change to ShowTip marks the parent for redraw, and the other setters do
 * not.
 */
using AppKit;

namespace GarroVik
{
	/// <summary>
	/// Tab view item.
	/// </summary>
	public class TabViewItem
	{
		public TabViewItem()
		{
			Title = "";
			ShowTip = false;
			IsSelected = false;
		}

		public TabViewItem(string title, tbTabView parent)
		{
			Title = title;
			ShowTip = false;
			IsSelected = false;
			Parent = parent;
		}

		public TabViewItem(NSImage image, NSImage activateImage, tbTabView parent, string title)
		{
			Image = image;
			ActivateImage = activateImage;
			Parent = parent;
			IsSelected = false;
			Title = title;
		}

		public NSImage Image { get; set; }

		public NSImage ActivateImage { get; set; }

		public string Title { get; set; }

		public bool IsSelected { get; set; }

		public tbTabView Parent { get; set; }

		private bool _showTip;

		public bool ShowTip
		{
			get
			{
				return _showTip;
			}
			set
			{
				// Redraws only when the value actually changes, and never while Parent is null.
				if (_showTip != value)
				{
					_showTip = value;
					if (Parent != null)
					{
						Parent.NeedsDisplay = true;
					}
				}
			}
		}
	}
}
