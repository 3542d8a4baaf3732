/*
 * An NSButton whose Image follows IsSelected, switching between SelectedImage and NormalImage.
 * Setting NormalImage shows it at once, even while selected.
 */
using System;
using AppKit;

namespace GarroVik
{
	[Foundation.Register("tbTableViewButton")]
	public class tbTableViewButton : NSButton
	{
		private bool _isSelected = false;

		public bool IsSelected
		{
			get
			{
				return _isSelected;
			}
			set
			{
				_isSelected = value;
				if (value)
				{
					// A null SelectedImage clears the button's image.
					Image =  SelectedImage;
				}
				else
				{
					Image = NormalImage;
				}
			}
		}

		public NSImage SelectedImage { get; set; }

		private NSImage _normalImage;
		public NSImage NormalImage
		{
			get
			{
				return _normalImage;
			}
			set
			{
				_normalImage = value;
                Image = value;
            }
		}

		public tbTableViewButton(IntPtr handle) : base(handle)
		{
		}

		public tbTableViewButton()
		{
		}
	}
}
