using System;
using System.Collections.Generic;
using SeldeVia;
using AppKit;
using CoreGraphics;
using Foundation;

namespace GarroVik
{
	public partial class CastMainController : NSWindowController, ICWindow
	{
		/// <summary>
		/// Microphones are switched on only for devices that are both casting and in the Play
		/// state. Any other device is skipped without a report.
		/// </summary>
		private void enableAllMicrophones()
		{
			foreach (AirDevice device in airSocket.CastDevices)
			{
				bool isCurrentDevice = device.Equals(_device, false);
				if (device.IsCastPlay)
				{
					if (device.MirrorObject.Status == StatusEnum.Play)
					{
						if (isCurrentDevice)
						{
							showGuidTip("btnMicrophoneMoreMenuItem_Activated", viewScreenshot);
						}
						// A result of 1 means the remote side accepted. Any other value is passed
						// on unchanged in the SetMicrophoneEnableStatus callback.
						int result = airSocket.CastClient.PipeWebSocket.SendRemoteSupportSpeakerStatus(1, device.RS_Key);
						// The send can take time, so closing is checked after it. Returning here
						// also skips the devices that remain in the loop, and no result is
						// reported for this device.
						if (_isWillClose)
						{
							return;
						}
						// The guide tip is shown before the send and hidden after it, and only for
						// the device this window displays.
						if (isCurrentDevice)
						{
							hideNormalGuid("MicrophoneMore.disable_all");
						}
						if (result == 1)
						{
							device.MirrorObject.SetMicrophone(true);
							airSocket.OnCallBack(AirMsgType.SetMicrophone, "fromWindow", device);
						}
						else
						{
							airSocket.OnCallBack(AirMsgType.SetMicrophoneEnableStatus, "fromWindow", device, "", result);
						}
					}
				}
			}
		}
	}
	public class tbNSMenuDelegate : NSObject, INSMenuDelegate
	{
		public EventHandler DidClose;
		public EventHandler WillOpen;

		public IntPtr Handle { get; set; }

		public tbNSMenuDelegate()
		{
		}

		public void Dispose()
		{
		}

		public void MenuWillHighlightItem(NSMenu menu, NSMenuItem item)
		{
		}

		/// <summary>
		/// The Export names bind these methods to the Objective-C menu delegate selectors, so
		/// AppKit can call them without a protocol base class.
		/// </summary>
		[Export("menuDidClose:")]
		public void MenuDidClose(NSMenu menu)
		{
			if (DidClose != null)
			{
				DidClose(menu, EventArgs.Empty);
			}
		}

		[Export("menuWillOpen:")]
		public void MenuWillOpen(NSMenu menu)
		{
			if (WillOpen != null)
			{
				WillOpen(menu, EventArgs.Empty);
			}
		}
	}
	[Register("DockViewTool")]
	public class DockViewTool : NSView
	{
		public DockModeEnum DockMode { get; set; } = DockModeEnum.Top;
		public List<DockToolbarItem> MainToolbars = new();
		public NSFont MainToolbarFont { get; set; } = ThemeFont.SystemFontOfSize(12);
		private nfloat _mainToolbarWidth;
		private nfloat _toolbarHeight = 40;
		private NSTrackingArea _trackingArea;
		public EventHandler ButtonClick;
		public EventHandler<bool> MouseHit;
		private DockToolbarItem _currToolbarItem;
		private DockToolbarItem _currMouseDownItem;

		public DockViewTool()
		{
		}

		public DockViewTool(IntPtr handle) : base(handle)
		{
		}

		public nfloat DockWidth
		{
			get
			{
				return _mainToolbarWidth;
			}
		}

		public nfloat DockHeight
		{
			get
			{
				return _toolbarHeight;
			}
			set
			{
				_toolbarHeight = value;
			}
		}

		/// <summary>
		/// The background shape is repainted only when the dirty rect covers the whole view. An
		/// item is drawn only when its full Bounds lie inside the dirty rect, so a partial
		/// invalidation never draws half an item.
		/// </summary>
		public override void DrawRect(CGRect dirtyRect)
		{
			using (new NSAutoreleasePool())
			{
				if (dirtyRect.Contains(Bounds))
				{
					drawToolbar();
				}
				drawToolbarItems(dirtyRect);
			}
		}

		/// <summary>
		/// The button is matched through the ButtonKey.Compare extension. If no key matches,
		/// nothing changes and no layout pass runs.
		/// </summary>
		public void Refresh(string buttonKey, string title, NSColor backgroundColor)
		{
			DockToolbarItem dockToolbarItem = MainToolbars.Find(aa=>aa.ButtonKey.Compare(buttonKey));
			if (dockToolbarItem != null)
			{
				dockToolbarItem.Title = new NSString(title);
				dockToolbarItem.BackgroundColor = backgroundColor;
				Refresh("Refresh");
			}
		}

		/// <summary>
		/// This lays items out left to right in list order and accumulates DockWidth. Hidden items
		/// take no space, but their old Bounds are left as they were.
		/// </summary>
		public void Refresh(string fromModule)
		{
			Log.Debug("Refresh->{0}", fromModule);
			nfloat xPos = 0;
			NSMutableDictionary textAttrible = getTextAttrible(ThemeColor.WhiteColor, MainToolbarFont);
			_mainToolbarWidth = 0;
			foreach (DockToolbarItem dockToolbarItem in MainToolbars)
			{
				if (!dockToolbarItem.Hidden)
				{
					CGSize size = (dockToolbarItem.DrawTitle && !dockToolbarItem.IsDivider) ? dockToolbarItem.Title.StringSize(textAttrible) : CGSize.Empty;
					NSImage nsimage = dockToolbarItem.MouseExitImage ?? dockToolbarItem.MouseHoverImage ?? dockToolbarItem.DisableImage;
					CGSize cgsize = (nsimage != null) ? nsimage.Size : CGSize.Empty;
					// A divider fills the toolbar height minus its top and bottom margins. Any
					// other item is centred vertically, using the image height, or the title
					// height when it has no image.
					nfloat num2 = dockToolbarItem.IsDivider ? (_toolbarHeight - dockToolbarItem.Margin.Top - dockToolbarItem.Margin.Bottom) : ((nsimage != null) ? cgsize.Height : size.Height);
					nfloat yPos = dockToolbarItem.IsDivider ? dockToolbarItem.Margin.Top : ((_toolbarHeight - num2) / 2);
					// Example: a 24-wide image with a title 30.4 wide gives 24 + ceil(30.4) + 20 =
					// 75. The extra 20 matches the 10-point left inset in drawToolbarItem plus the
					// right padding. A divider is always 1 wide.
					double num3 = dockToolbarItem.IsDivider ? 1.0 : (cgsize.Width + (dockToolbarItem.DrawTitle ? (Math.Ceiling(size.Width) + 20.0) : 0.0));
					CGRect cgrect = new CGRect(xPos + dockToolbarItem.Margin.Left, yPos, num3, num2).ToInt();
					// An item's width can only grow across refreshes. A wider width set earlier is
					// kept even when a shorter title would need less space.
					if (dockToolbarItem.Bounds.Width > cgrect.Width)
					{
						cgrect.Width = dockToolbarItem.Bounds.Width;
					}
					dockToolbarItem.Bounds = cgrect;
					// With ContainsMargin, the clickable area stretches over the left and right
					// margins and the full height between the top and bottom margins. Only the
					// clickable area is used for hit testing.
					if (dockToolbarItem.ContainsMargin)
					{
						dockToolbarItem.ActionBounds = new CGRect(dockToolbarItem.Bounds.Left - dockToolbarItem.Margin.Left, dockToolbarItem.Margin.Top, dockToolbarItem.Bounds.Width + dockToolbarItem.Margin.Left + dockToolbarItem.Margin.Right, _toolbarHeight - dockToolbarItem.Margin.Top - dockToolbarItem.Margin.Bottom).ToInt();
					}
					else
					{
						dockToolbarItem.ActionBounds = dockToolbarItem.Bounds;
					}
					_mainToolbarWidth += dockToolbarItem.Bounds.Width + dockToolbarItem.Margin.Left + dockToolbarItem.Margin.Right;
					xPos += dockToolbarItem.Bounds.Width + dockToolbarItem.Margin.Left + dockToolbarItem.Margin.Right;
				}
			}
			if (textAttrible != null)
			{
				textAttrible.Dispose();
			}
			SetNeedsDisplayInRect(Bounds);
		}

		/// <summary>
		/// The caller owns the returned dictionary and must Dispose it. If something fails it is
		/// still returned, possibly missing some attributes.
		/// </summary>
		private NSMutableDictionary getTextAttrible(NSObject textColor, NSFont font)
		{
			NSMutableDictionary nsmutableDictionary = new NSMutableDictionary();
            try
            {
				NSMutableParagraphStyle nsl = new NSMutableParagraphStyle();
				nsl.Alignment = NSTextAlignment.Center;
				NSMutableParagraphStyle nsmutableParagraphStyle = nsl;
				try
				{
					nsmutableParagraphStyle.LineBreakMode = NSLineBreakMode.Clipping;
				}
				catch (Exception ex)
				{
					Log.Warning(ex, "tbSpeciaButton.getTextAttrible.setLineBreakMode");
					nsmutableParagraphStyle.LineBreakMode = NSLineBreakMode.Clipping;
				}
				nsmutableDictionary.SetValueForKey(textColor, NSStringAttributeKey.ForegroundColor);
				nsmutableDictionary.SetValueForKey(nsmutableParagraphStyle, NSStringAttributeKey.ParagraphStyle);
				nsmutableDictionary.SetValueForKey(font, NSStringAttributeKey.Font);
			}
			catch (Exception ex2)
			{
				Log.Warning(ex2, "tbSpeciaButton.getTextAttrible");
			}
			return nsmutableDictionary;
		}

		private void drawToolbarItems(CGRect dirtyRect)
		{
			foreach (DockToolbarItem dockToolbarItem in MainToolbars)
			{
				if (dirtyRect.Contains(dockToolbarItem.Bounds) && !dockToolbarItem.Hidden)
				{
					drawToolbarItem(dockToolbarItem, dockToolbarItem.Equals(_currToolbarItem), dockToolbarItem.Equals(_currMouseDownItem));
				}
			}
		}

		/// <summary>
		/// The first visible item whose ActionBounds contains the point wins, so list order decides
		/// overlaps. Returns null when the point hits no item.
		/// </summary>
		private DockToolbarItem hitTest(CGPoint mouse)
		{
			foreach (DockToolbarItem dockToolbarItem in MainToolbars)
			{
				if (IsMouseInRect(mouse, dockToolbarItem.ActionBounds) && !dockToolbarItem.Hidden)
				{
					return dockToolbarItem;
				}
			}
			return null;
		}

		/// <summary>
		/// The getter creates the area on demand from the current Bounds. Setting it to null forces
		/// a fresh area that matches the new size.
		/// </summary>
		private NSTrackingArea TrackingArea
		{
			get
			{
				if (_trackingArea == null)
				{
					_trackingArea = new NSTrackingArea(Bounds, NSTrackingAreaOptions.EnabledDuringMouseDrag | NSTrackingAreaOptions.MouseEnteredAndExited | NSTrackingAreaOptions.MouseMoved | NSTrackingAreaOptions.ActiveInActiveApp | NSTrackingAreaOptions.ActiveAlways, this, null);
				}
				return _trackingArea;
			}
			set
			{
				_trackingArea = value;
			}
		}

		/// <summary>
		/// The old area is removed, then rebuilt from the current Bounds, so hover tracking follows
		/// resizes.
		/// </summary>
		public override void UpdateTrackingAreas()
		{
			base.UpdateTrackingAreas();
			RemoveTrackingArea(TrackingArea);
			TrackingArea = null;
			AddTrackingArea(TrackingArea);
		}

		/// <summary>
		/// This runs its own event loop until the left button goes up. Drag events only keep the
		/// loop going. A click fires only when the button is released over the same visible,
		/// enabled, pressable item it went down on. The view rect is captured at mouse down.
		/// </summary>
		public override void MouseDown(NSEvent theEvent)
		{
			try
			{
				bool flag = true;
				bool flag2 = true;
				CGPoint empty = CGPoint.Empty;
				CGRect bounds = Bounds;
				empty = ConvertPointFromView(theEvent.LocationInWindow, null);
				currMouseDownBarItem = hitTest(empty);
				while (flag)
				{
					if (Window == null)
					{
						break;
					}
					theEvent = Window.NextEventMatchingMask(NSEventMask.LeftMouseUp | NSEventMask.LeftMouseDragged);
					if (theEvent == null)
					{
						break;
					}
					empty = ConvertPointFromView(theEvent.LocationInWindow, null);
					// A release outside the view raises MouseHit(false) instead of a click.
					flag2 = IsMouseInRect(empty, bounds);
					NSEventType type = theEvent.Type;
					if (type == NSEventType.LeftMouseUp)
					{
						flag = false;
						if (flag2)
						{
							DockToolbarItem dockToolbarItem = hitTest(empty);
							if (dockToolbarItem != null && dockToolbarItem.Equals(currMouseDownBarItem) && !dockToolbarItem.Hidden && dockToolbarItem.CanMouseDown && dockToolbarItem.Enabled)
							{
								EventHandler buttonClick = ButtonClick;
								if (buttonClick != null)
								{
									buttonClick(dockToolbarItem, EventArgs.Empty);
								}
							}
						}
						else
						{
							EventHandler<bool> mouseHit = MouseHit;
							if (mouseHit != null)
							{
								mouseHit(this, false);
							}
						}
						// Clearing the pressed item repaints the view, so the pressed look is
						// removed.
						currMouseDownBarItem = null;
					}
				}
			}
			catch (Exception ex)
			{
				Log.Warning(ex, "DockView.MouseDown");
			}
		}

		public override void MouseMoved(NSEvent theEvent)
		{
			CGPoint mouse = ConvertPointFromView(theEvent.LocationInWindow, null);
			CurrentClickItem = hitTest(mouse);
		}

		public override void MouseEntered(NSEvent theEvent)
		{
			EventHandler<bool> mouseHit = MouseHit;
			if (mouseHit == null)
			{
				return;
			}
			mouseHit(this, true);
		}

		private DockToolbarItem currMouseDownBarItem
		{
			get
			{
				return _currMouseDownItem;
			}
			set
			{
				if (_currMouseDownItem != value)
				{
					_currMouseDownItem = value;
					SetNeedsDisplayInRect(Bounds);
				}
			}
		}

		/// <summary>
		/// A tooltip is set only for items that show no title and are not dividers, because for
		/// those the title would otherwise not be visible.
		/// </summary>
		public DockToolbarItem CurrentClickItem
		{
			get
			{
				return _currToolbarItem;
			}
			set
			{
				if (_currToolbarItem != value)
				{
					_currToolbarItem = value;
					RemoveAllToolTips();
					if (value != null)
					{
						if (!value.DrawTitle && !value.IsDivider)
						{
							if (value.Title != null)
							{
								ToolTip = value.Title.ToString();
							}
						}
					}
					SetNeedsDisplayInRect(Bounds);
				}
			}
		}

		public override void MouseExited(NSEvent theEvent)
		{
			EventHandler<bool> mouseHit = MouseHit;
			if (mouseHit != null)
			{
				mouseHit(this, false);
			}
			CurrentClickItem = null;
		}

		public void Refresh(DockToolbarItem item)
		{
			SetNeedsDisplayInRect(item.Bounds);
		}

		/// <summary>
		/// Calls from other threads are sent to the main thread, because enabled state and redraw
		/// requests must happen there.
		/// </summary>
		public void SetEnabled(DockToolbarItem item, bool enabled)
		{
			if (!NSThread.IsMain)
			{
				BeginInvokeOnMainThread(delegate
				{
					SetEnabled(item, enabled);
				});
				return;
			}
			item.Enabled = enabled;
			Refresh(item);
		}

		private void drawItemBackground(DockToolbarItem item)
		{
			item.BackgroundColor.Set();
			NSBezierPath nsbezierPath = new NSBezierPath();
			// The rectangle starts at Margin.Bottom and spans the toolbar height minus both
			// margins. The corners are rounded with a radius of 2.
			CGRect rect = new CGRect(item.Bounds.Left, item.Margin.Bottom, item.Bounds.Width, _toolbarHeight - item.Margin.Top - item.Margin.Bottom);
			nsbezierPath.AppendPathWithRoundedRect(rect, 2f, 2f);
			nsbezierPath.Fill();
			nsbezierPath.Dispose();
		}

		private void drawToolbarItem(DockToolbarItem item, bool mouseIn, bool mouseDown)
		{
			if (item == null)
			{
				return;
			}
			try
			{
				CGRect bounds = item.Bounds;
				if (item.IsDivider)
				{
					item.BackgroundColor.Set();
					NSBezierPath.FillRect(item.Bounds);
					return;
				}
				NSImage nsimage = null;
				if (item.BackgroundColor != null)
				{
					drawItemBackground(item);
				}
				// The image is chosen in this order: disabled first, then selected, then hover,
				// then normal. A missing image for the chosen state draws nothing, including the
				// title.
				if (item.Enabled)
				{
					if (item.IsSelected)
					{
						nsimage = item.SelectedImage;
					}
					else if (mouseIn)
					{
						nsimage = item.MouseHoverImage;
					}
					else
					{
						nsimage = item.MouseExitImage;
					}
				}
				else
				{
					nsimage = item.DisableImage;
				}
				if (nsimage != null)
				{
					CGSize size = nsimage.Size;
					float num = 10f;
					nfloat num2 = bounds.Top;
					nfloat num3 = bounds.Left + (nfloat)(item.DrawTitle ? num : 0f);
					CGRect rect = new CGRect(num3, num2, size.Width, size.Height).ToInt();
					CGRect zero = CGRect.Empty;
					zero.Size = nsimage.Size;
					// The pressed look comes from Lighten compositing, and only for items that
					// accept presses.
					if (mouseDown && item.CanMouseDown)
					{
						nsimage.DrawInRect(rect, zero, NSCompositingOperation.Lighten, item.ImageDelta);
					}
					else
					{
						nsimage.DrawInRect(rect, zero, NSCompositingOperation.SourceOver, item.ImageDelta);
					}
					if (item.DrawTitle && item.Title != null)
					{
						// The title starts 2 points after the image and is centred vertically on
						// its own height.
						nfloat num4 = 2f;
						num3 = num3 + size.Width + num4;
						NSColor nscolor;
						if (!item.Enabled)
						{
							nscolor = (item.DisableTextColor ?? ThemeColor.GrayTextColor);
						}
						else
						{
							nscolor = item.TextColor;
						}
						NSMutableDictionary textAttrible = getTextAttrible(nscolor, MainToolbarFont);
						CGSize cgsize = item.Title.StringSize(textAttrible);
						num2 = (_toolbarHeight - cgsize.Height) / 2;
						CGRect cgrect = new CGRect(num3, num2, cgsize.Width, cgsize.Height).ToInt();
						item.Title.DrawInRect(cgrect, textAttrible);
						textAttrible.Dispose();
					}
				}
			}
			catch (Exception ex)
			{
				Log.Warning(ex, "drawToolbarItem");
			}
		}

		/// <summary>
		/// This fills the toolbar shape with a corner radius of 10. Top mode rounds only the y=0
		/// corners, Bottom only the y=Height corners, and Left rounds all four. The path starts and
		/// ends at the middle of the y=0 edge.
		/// </summary>
		private void drawToolbar()
		{
			try
			{
				ThemeColor.FromRgba(32, 34, 36, 1f).Set();
				nfloat num = Bounds.Width / 2;
				NSBezierPath nsbezierPath = new NSBezierPath
				{
					LineCapStyle = NSLineCapStyle.Round,
					LineJoinStyle = NSLineJoinStyle.Round
				};
				nfloat num2 = 0;
				nfloat num3 = 0;
				nfloat num4 = 0;
				nfloat width = Bounds.Width;
				nfloat num5 = 10;
				CGPoint a = new CGPoint(num, num2);
				if (DockMode == DockModeEnum.Top)
				{
					nsbezierPath.MoveTo(a);
					CGPoint a2 = new CGPoint(width - num5, num2);
					nsbezierPath.LineTo(a2);
					a2 = new CGPoint(width, num2);
					nsbezierPath.CurveTo(new CGPoint(width, num2 + num5), a2, a2);
					a2 = new CGPoint(width, Bounds.Height - num3);
					nsbezierPath.LineTo(a2);
					a2 = new CGPoint(num4, Bounds.Height - num3);
					nsbezierPath.LineTo(a2);
					a2 = new CGPoint(num4, num2 + num5);
					nsbezierPath.LineTo(a2);
					a2 = new CGPoint(num4, num2);
					nsbezierPath.CurveTo(new CGPoint(num5, num2), a2, a2);
				}
				else if (DockMode == DockModeEnum.Left)
				{
					nsbezierPath.MoveTo(a);
					CGPoint a3 = new CGPoint(width - num5, num2);
					nsbezierPath.LineTo(a3);
					a3 = new CGPoint(width, num2);
					nsbezierPath.CurveTo(new CGPoint(width, num2 + num5), a3, a3);
					a3 = new CGPoint(width, Bounds.Height - num3 - num5);
					nsbezierPath.LineTo(a3);
					a3 = new CGPoint(width, Bounds.Height - num3);
					nsbezierPath.CurveTo(new CGPoint(width - num5, Bounds.Height - num3), a3, a3);
					a3 = new CGPoint(num5, Bounds.Height - num3);
					nsbezierPath.LineTo(a3);
					a3 = new CGPoint(num4, Bounds.Height - num3);
					nsbezierPath.CurveTo(new CGPoint(num4, Bounds.Height - num3 - num5), a3, a3);
					a3 = new CGPoint(num4, num2 + num5);
					nsbezierPath.LineTo(a3);
					a3 = new CGPoint(num4, num2);
					nsbezierPath.CurveTo(new CGPoint(num5, num2), a3, a3);
				}
				else if (DockMode == DockModeEnum.Bottom)
				{
					nsbezierPath.MoveTo(a);
					CGPoint a4 = new CGPoint(width, num2);
					nsbezierPath.LineTo(a4);
					a4 = new CGPoint(width, Bounds.Height - num3 - num5);
					nsbezierPath.LineTo(a4);
					a4 = new CGPoint(width, Bounds.Height - num3);
					nsbezierPath.CurveTo(new CGPoint(width - num5, Bounds.Height - num3), a4, a4);
					a4 = new CGPoint(num5, Bounds.Height - num3);
					nsbezierPath.LineTo(a4);
					a4 = new CGPoint(num4, Bounds.Height - num3);
					nsbezierPath.CurveTo(new CGPoint(num4, Bounds.Height - num3 - num5), a4, a4);
					a4 = new CGPoint(num4, num2);
					nsbezierPath.LineTo(a4);
				}
				nsbezierPath.LineTo(a);
				nsbezierPath.ClosePath();
				nsbezierPath.Fill();
				nsbezierPath.Dispose();
			}
			catch (Exception ex)
			{
				Log.Warning(ex, "DockView.drawToolbar");
			}
		}
	}
}
