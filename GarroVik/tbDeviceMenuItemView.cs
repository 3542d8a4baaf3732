/*
 * Draws one device row inside an NSMenu, with an optional icon, the device name and a hover
 * highlight. MouseMoved and MouseExited drive IsMouseEntered, and each change of it triggers a
 * redraw. A press followed by a release inside the row sets its menu item On, sets the other items
 * Off, closes the menu and raises StateChanged. TextLength estimates the width the row needs for
 * its content.
 */
using System;
using Foundation;
using SeldeVia;
using System.Collections.Generic;
using CoreGraphics;
using AppKit;
using Serilog;

namespace GarroVik
{
	public  class tbDeviceMenuItemView : NSView
	{
		/// <summary>
		/// Set by MouseDown and cleared by MouseUp, so a release only counts when the press also
		/// landed on this view.
		/// </summary>
		bool _blnMouseDown;
		NSMenuItem _menuItem;
		AirDevice _device;
		bool _MouseEntered;
		NSCellStateValue _state;
		NSTrackingArea _trackingArea;

		public NSImage HoverImage { get; set; }
		public NSImage Image { get; set; }
		public NSFont TextFont   { get; set; }
		public NSColor TextColor   { get; set; }
		public NSColor HoverTextColor   { get; set; }
		public NSColor HoverBackgroundColor   { get; set; }
		public AirDevice Device{ get{ return _device; } set { _device = value; } }
		/// <summary>
		/// Redraws only when the value actually changes, so repeated MouseMoved events do not force
		/// extra drawing.
		/// </summary>
		public bool IsMouseEntered 
		{ 
			get
			{
				return _MouseEntered;
			} 
			set 
			{
				if (_MouseEntered != value) 
				{
					_MouseEntered = value;
					NeedsDisplay = true;
				}
			} 
		}
		public List<tbDeviceMenuItemView> MenuItemViews {
			get;
			set;
		}

		/// <summary>
		/// StateChanged fires only on a real change; MouseUp sets the menu item's State instead and
		/// raises the event itself.
		/// </summary>
		public NSCellStateValue State 
		{ 
			get
			{ 
				return _state; 
			}
			set
			{ 
				if(_state != value)
				{
					_state = value;
					this.onStateChanged ();
				}
			}
		}

		private void onStateChanged()
		{
			StateChanged ?.Invoke (this, EventArgs.Empty );
		}

		public event EventHandler StateChanged = delegate {};

		/// <summary>
		/// ImageSplitWidth is the left margin before the icon, and TextSplitWidth is the gap
		/// between the icon and the name.
		/// </summary>
		public nfloat ImageSplitWidth   { get;  set;  } = 12;
		public nfloat TextSplitWidth   { get;  set;  } = 10;

		public tbDeviceMenuItemView()
		{
			Initialize();
		}

		public tbDeviceMenuItemView(IntPtr handle) : base(handle)
		{
			Initialize();
		}

		[Export("initWithCoder:")]
		public tbDeviceMenuItemView(NSCoder coder) : base(coder)
		{
			Initialize();
		}

		void Initialize()
		{
		}

		/// <summary>
		/// This is the only constructor that stores the device and the menu item; MouseUp reads
		/// _menuItem.Menu and DrawRect needs _device.
		/// </summary>
		public tbDeviceMenuItemView(AirDevice device,NSMenuItem menuItem)
		{
			_device = device;
			_menuItem = menuItem;
		}

		/// <summary>
		/// Built lazily from the current Bounds, so assigning null makes the next read create an
		/// area that matches the new size.
		/// </summary>
		private NSTrackingArea TrackingArea
		{
			get 
			{
				if(_trackingArea == null)
				{
					_trackingArea = new NSTrackingArea(this.Bounds, 
							NSTrackingAreaOptions.MouseEnteredAndExited | NSTrackingAreaOptions.MouseMoved | NSTrackingAreaOptions.ActiveAlways | NSTrackingAreaOptions.InVisibleRect,
						this,null );
				}

				return _trackingArea; 
			}
			set
			{
				_trackingArea = value;
			}
		}

		public override void UpdateTrackingAreas ()
		{
			try
			{
				base.UpdateTrackingAreas ();
				// The old area is removed, discarded and rebuilt, so that hover tracking follows
				// resizes; any exception here is swallowed.
				RemoveTrackingArea(TrackingArea);
				TrackingArea = null;

				AddTrackingArea(TrackingArea);
			}
			catch {
			    
			}
		}

		public override void AwakeFromNib ()
		{
			base.AwakeFromNib ();
		}

		/// <summary>
		/// 滑鼠抬起
		/// </summary>
		/// <param name="theEvent">The event.</param>
		public override void MouseUp (NSEvent theEvent)
		{
			if (_blnMouseDown)
			{
				_blnMouseDown = false;
				var currentFrame = this.Frame;

				var anchor = theEvent.LocationInWindow;
				// Shifts the click's window Y by the height of the items below this one, taking
				// Tag as the item's index and all rows as equal in height; for example, with Count
				// 5, Tag 1 and Height 30, the shift is (5-1-1)*30 = 90.
				nfloat space = (_menuItem.Menu.Count - _menuItem.Tag - 1) * currentFrame.Height;

				// The release must fall strictly inside the frame on both axes; otherwise the
				// click is ignored apart from clearing the press flag.
				if ((anchor.X > currentFrame.X && anchor.X < (currentFrame.X + currentFrame.Width))
					&& (anchor.Y - space) > currentFrame.Y &&
					(anchor.Y - space) < currentFrame.Y + currentFrame.Height) 
				{
					// Items with a different Tag are turned Off and their views redrawn, so only
					// one item ends up checked.
					foreach(var item in _menuItem.Menu.ItemArray())
					{
						if(item.Tag != _menuItem.Tag)
						{
							item.State = NSCellStateValue.Off;
							item.View.NeedsDisplay = true;
						}
					}

					this._menuItem.State = NSCellStateValue.On;
					IsMouseEntered = false;
					// Closes the open menu once the selection is made.
					this._menuItem.Menu.CancelTracking();

					this.NeedsDisplay = true;

					this.StateChanged ?.Invoke (this, EventArgs.Empty );
				}
			}
		}

		public override void MouseDown (NSEvent theEvent)
		{
			_blnMouseDown = true;
		}

		public override void MouseMoved (NSEvent theEvent)
		{
			if (this.MenuItemViews != null)
			{
				foreach (var item in this.MenuItemViews)
				{
					// Rows showing another device lose their hover state, so only the row under
					// the pointer appears highlighted.
					if (!item.Device.Equals(this._device, false)) 
					{
						item.IsMouseEntered = false;
					}
				}
			}

			IsMouseEntered = true;
			base.MouseMoved (theEvent);
		}

		public override void MouseExited (NSEvent theEvent)
		{
			IsMouseEntered = false;
			base.MouseExited (theEvent);
		}

		/// <summary>
		/// 设置绘制文本所用格式（已带字体类型）
		/// </summary>
		/// <returns>The string dictionary.</returns>
		/// <param name="textColor">Color.</param>
		/// <param name="font">Font.</param>
		NSMutableDictionary getTextAttrible(NSObject textColor, NSObject font)
		{
			NSMutableParagraphStyle style = new NSMutableParagraphStyle();
			// Names that are too long are cut off at the end with an ellipsis inside the rectangle
			// given to DrawString.
			style.Alignment = NSTextAlignment.Left;
			style.LineBreakMode = NSLineBreakMode.TruncatingTail;

			NSDictionary attribute = new NSMutableDictionary();
			(attribute as NSMutableDictionary).SetValueForKey(textColor, NSStringAttributeKey.ForegroundColor);
			(attribute as NSMutableDictionary).SetValueForKey(font, NSStringAttributeKey.Font);
			(attribute as NSMutableDictionary).SetValueForKey(style, NSStringAttributeKey.ParagraphStyle);

			return attribute as NSMutableDictionary;
		}

		public override void DrawRect (CGRect dirtyRect)
		{
            try
            {
                CGRect frame = this.Frame;
                NSColor textColor = IsMouseEntered ? HoverTextColor : TextColor;
                // The background is only filled while hovered; otherwise nothing is painted behind
                // the content.
                if (IsMouseEntered)
                {
                    //绘制背景
                    HoverBackgroundColor.Set();
                    NSBezierPath.FillRect(this.Bounds);
                }

                if (_device != null)
                {
                    //垂直偏移
                    nfloat offsetY = 0.0f;
                    nfloat imageX = ImageSplitWidth;
                    //文字偏移
                    nfloat textX = 0.0f;
                    nfloat textWidth = 0;
                    nfloat imageWidth = 0;
                    nfloat imageHeight = 0;
                    nfloat textHeight = 0;

                    CGRect imageFrame = CGRect.Empty;
                    CGRect imageOriFrame = CGRect.Empty;

                    //绘制设备型号图标

                    NSImage image = IsMouseEntered ? HoverImage : Image;
                    if (image != null)
                    {

                        imageWidth = image.Size.Width;
                        imageHeight = image.Size.Height;
                        // Centres the icon vertically; with a frame height of 40 and an icon
                        // height of 16, its y is 12.
                        imageFrame = new CGRect(ImageSplitWidth, (frame.Height - imageHeight) / 2, imageWidth, imageHeight).ToInt();
                        imageOriFrame = new CGRect(0, 0, image.Size.Width, image.Size.Height);
                        image.Draw(imageFrame, imageOriFrame, NSCompositingOperation.SourceOver, 1);
                    }

                    // With the defaults and a 16-wide icon, textX is 12+16+10 = 38; without an
                    // icon it is 22.
                    textX = imageX + imageWidth + TextSplitWidth;
                    textHeight = 0;

                    //计算文字区域可绘制的最后位置（右侧箭头的宽度）
                    textWidth = (frame.Width - textX) - 12;
                    NSString strDevice = new NSString(_device.Name);
                    NSMutableDictionary attributes = getTextAttrible(textColor, TextFont);
                    textHeight = strDevice.StringSize(attributes).Height;
                    // Centres the measured text height within the row.
                    offsetY = (frame.Height - textHeight) / 2;

                    //绘制设备名称
                    imageFrame = new CGRect(textX, offsetY, textWidth, textHeight).ToInt();
                    strDevice.DrawString(imageFrame, attributes);
                    strDevice.Dispose();
                    attributes.Dispose();
                }
            }
            catch (Exception ex) 
			{
				Log.Warning (ex, "");
			}
		}

		/// <summary>
		/// 获取文本长度
		/// </summary>
		public nfloat TextLength 
		{ 
			get
			{

                // Fallback width returned if measuring throws, for example when no device is set.
                nfloat fReturn = 160f;
                try
                {
                    NSString str = new NSString(_device.Name);
                    NSMutableDictionary attributes = getTextAttrible(this.TextColor, TextFont);
                    CGSize size = str.StringSize(attributes);

                    nfloat imageWidth = Image == null ? 0 : Image.Size.Width;

                    str.Dispose();
                    attributes.Dispose();

                    // This is the measured name width plus twice (icon width + TextSplitWidth)
                    // plus ImageSplitWidth; for a 100-wide name and a 16-wide icon that is
                    // 100+52+12 = 164.
                    fReturn = size.Width + (imageWidth + TextSplitWidth) * 2 + ImageSplitWidth;
                }
                catch (Exception ex)
                {
                    Log.Warning(ex, "TextLength");
                }

                return fReturn;
			} 
		}

		/// <summary>
		/// Declared with new, so it runs only when called through a tbDeviceMenuItemView reference;
		/// it also drops the shared sibling list after the base dispose.
		/// </summary>
		public new void Dispose()
		{
			base.Dispose ();
			if (this.MenuItemViews != null)
			{
				this.MenuItemViews.Clear ();
				this.MenuItemViews = null;
			}
		}
	}
}
