/*
 * Turns on the microphone for every playing cast device, and defines two AppKit helpers: a menu
 * delegate that re-raises menu open and close callbacks as .NET events, and a custom toolbar view.
 * DockViewTool lays out MainToolbars in Refresh(string), storing each item's Bounds and
 * ActionBounds. DrawRect paints the background shape and the items from those Bounds, and hitTest
 * matches mouse points against ActionBounds. Refresh must therefore run after items are added or
 * changed. Hover and pressed state live in two fields, and any change to either invalidates the
 * whole view.
 */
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
		/// Only devices with IsCastPlay set and mirror status Play are sent
		/// SendRemoteSupportSpeakerStatus(1, RS_Key). A result of 1 marks the microphone on locally
		/// and raises SetMicrophone. Any other result is passed with its code to the
		/// SetMicrophoneEnableStatus callback.
		/// </summary>
		private void enableAllMicrophones()
		{
			foreach (AirDevice device in airSocket.CastDevices)
			{
				// Decides whether the guide tip is shown and hidden for this device; the send and
				// the callbacks happen for every playing device either way.
				bool isCurrentDevice = device.Equals(_device, false);
				if (device.IsCastPlay)
				{
					if (device.MirrorObject.Status == StatusEnum.Play)
					{
						if (isCurrentDevice)
						{
							showGuidTip("btnMicrophoneMoreMenuItem_Activated", viewScreenshot);
						}
						// The call returns its status synchronously, and that int decides which
						// callback follows.
						int result = airSocket.CastClient.PipeWebSocket.SendRemoteSupportSpeakerStatus(1, device.RS_Key);
						// A window close that begins during the send stops the whole loop. This
						// device gets no callback, its tip stays up and later devices are not
						// processed.
						if (_isWillClose)
						{
							return;
						}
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
	/// <summary>
	/// Re-raises the NSMenu menuWillOpen: and menuDidClose: callbacks as WillOpen and DidClose,
	/// with the menu as sender; the other members do nothing.
	/// </summary>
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
		/// Export binds the Objective-C selector so AppKit can call this method; with no handler
		/// attached the callback is ignored.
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
	/// <summary>
	/// Register exposes the class to the Objective-C runtime under this name; the IntPtr
	/// constructor serves instances created from that side.
	/// </summary>
	[Register("DockViewTool")]
	public class DockViewTool : NSView
	{
		/// <summary>
		/// Chooses which corners drawToolbar rounds.
		/// </summary>
		public DockModeEnum DockMode { get; set; } = DockModeEnum.Top;
		/// <summary>
		/// List order is layout order from x = 0, and hidden items take no space; call Refresh
		/// after changing the list or an item's size-related fields.
		/// </summary>
		public List<DockToolbarItem> MainToolbars = new();
		public NSFont MainToolbarFont { get; set; } = ThemeFont.SystemFontOfSize(12);
		/// <summary>
		/// Sum of Bounds width plus left and right margins of every visible item, recomputed by
		/// each Refresh(string).
		/// </summary>
		private nfloat _mainToolbarWidth;
		/// <summary>
		/// Used for vertical centring, divider height and item background height. Setting
		/// DockHeight does not re-layout until Refresh runs.
		/// </summary>
		private nfloat _toolbarHeight = 40;
		private NSTrackingArea _trackingArea;
		public EventHandler ButtonClick;
		public EventHandler<bool> MouseHit;
		/// <summary>
		/// Hover item; drawing compares it to each item with Equals, as it does for the pressed
		/// item below.
		/// </summary>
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

		public override void DrawRect(CGRect dirtyRect)
		{
			using (new NSAutoreleasePool())
			{
				// The background is painted only when the dirty rect covers the whole view. A
				// partial invalidation such as Refresh(item) repaints only items lying fully
				// inside it.
				if (dirtyRect.Contains(Bounds))
				{
					drawToolbar();
				}
				drawToolbarItems(dirtyRect);
			}
		}

		public void Refresh(string buttonKey, string title, NSColor backgroundColor)
		{
			// Only the first item whose ButtonKey matches by Compare is updated. With no match
			// nothing changes and no layout runs.
			DockToolbarItem dockToolbarItem = MainToolbars.Find(aa=>aa.ButtonKey.Compare(buttonKey));
			if (dockToolbarItem != null)
			{
				dockToolbarItem.Title = new NSString(title);
				dockToolbarItem.BackgroundColor = backgroundColor;
				Refresh("Refresh");
			}
		}

		/// <summary>
		/// Lays items out left to right. For example, a 20x20 image with a drawn title 37.4 wide
		/// gives width 20 + 38 + 20 = 78. In a 40-high toolbar it gets y = (40 - 20) / 2 = 10. With
		/// left margin 4 the item starts at xPos + 4, and xPos then advances by 78 plus both
		/// margins.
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
					// The title is measured only when it will be drawn and the item is not a
					// divider.
					CGSize titleSize = (dockToolbarItem.DrawTitle && !dockToolbarItem.IsDivider) ? dockToolbarItem.Title.StringSize(textAttrible) : CGSize.Empty;
					// Size comes from the first non-null of the exit, hover and disable images;
					// SelectedImage is never measured.
					NSImage image = dockToolbarItem.MouseExitImage ?? dockToolbarItem.MouseHoverImage ?? dockToolbarItem.DisableImage;
					CGSize imageSize = (image != null) ? image.Size : CGSize.Empty;
					// A divider spans the toolbar height less its top and bottom margins, starts
					// at Margin.Top and is 1 wide.
					nfloat itemHeight = dockToolbarItem.IsDivider ? (_toolbarHeight - dockToolbarItem.Margin.Top - dockToolbarItem.Margin.Bottom) : ((image != null) ? imageSize.Height : titleSize.Height);
					nfloat yPos = dockToolbarItem.IsDivider ? dockToolbarItem.Margin.Top : ((_toolbarHeight - itemHeight) / 2);
					double itemWidth = dockToolbarItem.IsDivider ? 1.0 : (imageSize.Width + (dockToolbarItem.DrawTitle ? (Math.Ceiling(titleSize.Width) + 20.0) : 0.0));
					CGRect itemBounds = new CGRect(xPos + dockToolbarItem.Margin.Left, yPos, itemWidth, itemHeight).ToInt();
					// A stored Bounds width larger than the computed one is kept, so a preset
					// width acts as a minimum and items never shrink across refreshes.
					if (dockToolbarItem.Bounds.Width > itemBounds.Width)
					{
						itemBounds.Width = dockToolbarItem.Bounds.Width;
					}
					dockToolbarItem.Bounds = itemBounds;
					// With ContainsMargin the clickable area also covers the margins on both sides
					// and the toolbar height less the vertical margins, so clicks in the gaps
					// still hit the item.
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
			// Invalidating the full Bounds lets DrawRect repaint the background as well as the
			// items.
			SetNeedsDisplayInRect(Bounds);
		}

		/// <summary>
		/// Builds centred, clipping text attributes in the given colour and font. If a step throws,
		/// the dictionary is returned with whatever was set so far. The caller owns it and disposes
		/// it.
		/// </summary>
		private NSMutableDictionary getTextAttrible(NSObject textColor, NSFont font)
		{
			NSMutableDictionary attributes = new NSMutableDictionary();
            try
            {
				NSMutableParagraphStyle paragraphStyle = new NSMutableParagraphStyle();
				paragraphStyle.Alignment = NSTextAlignment.Center;
				try
				{
					paragraphStyle.LineBreakMode = NSLineBreakMode.Clipping;
				}
				catch (Exception ex)
				{
					Log.Warning(ex, "tbSpeciaButton.getTextAttrible.setLineBreakMode");
					paragraphStyle.LineBreakMode = NSLineBreakMode.Clipping;
				}
				attributes.SetValueForKey(textColor, NSStringAttributeKey.ForegroundColor);
				attributes.SetValueForKey(paragraphStyle, NSStringAttributeKey.ParagraphStyle);
				attributes.SetValueForKey(font, NSStringAttributeKey.Font);
			}
			catch (Exception ex)
			{
				Log.Warning(ex, "tbSpeciaButton.getTextAttrible");
			}
			return attributes;
		}

		private void drawToolbarItems(CGRect dirtyRect)
		{
			foreach (DockToolbarItem dockToolbarItem in MainToolbars)
			{
				// Items only partly inside the dirty rect, and hidden items, are skipped.
				if (dirtyRect.Contains(dockToolbarItem.Bounds) && !dockToolbarItem.Hidden)
				{
					drawToolbarItem(dockToolbarItem, dockToolbarItem.Equals(_currToolbarItem), dockToolbarItem.Equals(_currMouseDownItem));
				}
			}
		}

		/// <summary>
		/// Returns the first visible item in list order whose ActionBounds contains the point, so
		/// where hit areas overlap the earlier item wins; null if none.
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
		/// Created lazily over the current Bounds; ActiveAlways keeps mouse-move and enter/exit
		/// events coming even while the app is inactive.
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

		public override void UpdateTrackingAreas()
		{
			base.UpdateTrackingAreas();
			// The old area is removed, then the field is cleared, so the getter builds a new one
			// matching the current Bounds; skipping the removal would pile up areas.
			RemoveTrackingArea(TrackingArea);
			TrackingArea = null;
			AddTrackingArea(TrackingArea);
		}

		/// <summary>
		/// Runs its own event loop on LeftMouseUp and LeftMouseDragged until the button is
		/// released, so the method returns only after the release.
		/// </summary>
		public override void MouseDown(NSEvent theEvent)
		{
			try
			{
				bool isTracking = true;
				bool isInView = true;
				CGRect bounds = Bounds;
				CGPoint mouse = ConvertPointFromView(theEvent.LocationInWindow, null);
				// Setting the pressed item triggers a redraw that uses the pressed look.
				currMouseDownBarItem = hitTest(mouse);
				while (isTracking)
				{
					// If the window disappears or no event arrives, the loop ends without a click
					// and the pressed item stays set.
					if (Window == null)
					{
						break;
					}
					theEvent = Window.NextEventMatchingMask(NSEventMask.LeftMouseUp | NSEventMask.LeftMouseDragged);
					if (theEvent == null)
					{
						break;
					}
					mouse = ConvertPointFromView(theEvent.LocationInWindow, null);
					// Tested against the bounds captured at press time.
					isInView = IsMouseInRect(mouse, bounds);
					NSEventType type = theEvent.Type;
					if (type == NSEventType.LeftMouseUp)
					{
						isTracking = false;
						if (isInView)
						{
							DockToolbarItem dockToolbarItem = hitTest(mouse);
							// A click is raised only when the release lands on the same item that
							// was pressed and that item is visible, CanMouseDown and Enabled.
							// Dragging off and back onto the item still counts.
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
						// Clearing the pressed item redraws the view without the pressed look.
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
			// Runs on every move, but the setter only acts when the hovered item actually changes.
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

		public DockToolbarItem CurrentClickItem
		{
			get
			{
				return _currToolbarItem;
			}
			set
			{
				// Uses reference inequality here, while drawing matches with Equals.
				if (_currToolbarItem != value)
				{
					_currToolbarItem = value;
					// Old tips are removed first. A new tip, set on the whole view, is added only
					// for a non-divider, icon-only item that has a Title.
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
			// Clearing hover also drops the tooltip and reverts the hover image.
			CurrentClickItem = null;
		}

		public void Refresh(DockToolbarItem item)
		{
			SetNeedsDisplayInRect(item.Bounds);
		}

		/// <summary>
		/// Off the main thread it re-posts itself and returns at once, so the change is applied
		/// asynchronously on the main thread.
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

		/// <summary>
		/// A rounded rectangle with radius 2 as wide as the item; its height is the toolbar height
		/// less the vertical margins, starting at Margin.Bottom.
		/// </summary>
		private void drawItemBackground(DockToolbarItem item)
		{
			item.BackgroundColor.Set();
			NSBezierPath path = new NSBezierPath();
			CGRect rect = new CGRect(item.Bounds.Left, item.Margin.Bottom, item.Bounds.Width, _toolbarHeight - item.Margin.Top - item.Margin.Bottom);
			path.AppendPathWithRoundedRect(rect, 2f, 2f);
			path.Fill();
			path.Dispose();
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
					// Dividers are only filled with BackgroundColor over their Bounds.
					item.BackgroundColor.Set();
					NSBezierPath.FillRect(item.Bounds);
					return;
				}
				NSImage image = null;
				if (item.BackgroundColor != null)
				{
					drawItemBackground(item);
				}
				// Priority: disabled uses DisableImage; otherwise selected, then hovered, then the
				// exit image. With a null image nothing more is drawn, not even the title.
				if (item.Enabled)
				{
					if (item.IsSelected)
					{
						image = item.SelectedImage;
					}
					else if (mouseIn)
					{
						image = item.MouseHoverImage;
					}
					else
					{
						image = item.MouseExitImage;
					}
				}
				else
				{
					image = item.DisableImage;
				}
				if (image != null)
				{
					CGSize imageSize = image.Size;
					float titleInset = 10f;
					// Bounds were already centred vertically by Refresh, so the image is drawn at
					// their top.
					nfloat y = bounds.Top;
					// The 10 inset comes out of the 20 extra width Refresh adds when a title is
					// drawn.
					nfloat x = bounds.Left + (nfloat)(item.DrawTitle ? titleInset : 0f);
					CGRect rect = new CGRect(x, y, imageSize.Width, imageSize.Height).ToInt();
					CGRect sourceRect = CGRect.Empty;
					sourceRect.Size = image.Size;
					// Pressed items draw with Lighten compositing; in both cases ImageDelta is the
					// fraction argument. The source rect covers the whole image.
					if (mouseDown && item.CanMouseDown)
					{
						image.DrawInRect(rect, sourceRect, NSCompositingOperation.Lighten, item.ImageDelta);
					}
					else
					{
						image.DrawInRect(rect, sourceRect, NSCompositingOperation.SourceOver, item.ImageDelta);
					}
					if (item.DrawTitle && item.Title != null)
					{
						nfloat titleSpacing = 2f;
						x = x + imageSize.Width + titleSpacing;
						NSColor textColor;
						// Disabled text falls back to GrayTextColor when no DisableTextColor is
						// set.
						if (!item.Enabled)
						{
							textColor = (item.DisableTextColor ?? ThemeColor.GrayTextColor);
						}
						else
						{
							textColor = item.TextColor;
						}
						NSMutableDictionary textAttrible = getTextAttrible(textColor, MainToolbarFont);
						CGSize titleSize = item.Title.StringSize(textAttrible);
						// The title is centred in the toolbar height on its own, not against the
						// image.
						y = (_toolbarHeight - titleSize.Height) / 2;
						CGRect titleRect = new CGRect(x, y, titleSize.Width, titleSize.Height).ToInt();
						item.Title.DrawInRect(titleRect, textAttrible);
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
		/// Fills the view with a shape whose corners are rounded with radius 10 according to
		/// DockMode. Each CurveTo ends 10 past a corner with both control points on that corner.
		/// Top rounds the two corners at y = 0, Bottom the two at the full height, Left all four.
		/// </summary>
		private void drawToolbar()
		{
			try
			{
				ThemeColor.FromRgba(32, 34, 36, 1f).Set();
				nfloat midX = Bounds.Width / 2;
				NSBezierPath path = new NSBezierPath
				{
					LineCapStyle = NSLineCapStyle.Round,
					LineJoinStyle = NSLineJoinStyle.Round
				};
				nfloat minY = 0;
				nfloat maxYInset = 0;
				nfloat minX = 0;
				nfloat width = Bounds.Width;
				nfloat radius = 10;
				CGPoint start = new CGPoint(midX, minY);
				// Any other DockMode leaves the path with only its start point, so no background
				// is filled.
				if (DockMode == DockModeEnum.Top)
				{
					path.MoveTo(start);
					CGPoint point = new CGPoint(width - radius, minY);
					path.LineTo(point);
					point = new CGPoint(width, minY);
					path.CurveTo(new CGPoint(width, minY + radius), point, point);
					point = new CGPoint(width, Bounds.Height - maxYInset);
					path.LineTo(point);
					point = new CGPoint(minX, Bounds.Height - maxYInset);
					path.LineTo(point);
					point = new CGPoint(minX, minY + radius);
					path.LineTo(point);
					point = new CGPoint(minX, minY);
					path.CurveTo(new CGPoint(radius, minY), point, point);
				}
				else if (DockMode == DockModeEnum.Left)
				{
					path.MoveTo(start);
					CGPoint point = new CGPoint(width - radius, minY);
					path.LineTo(point);
					point = new CGPoint(width, minY);
					path.CurveTo(new CGPoint(width, minY + radius), point, point);
					point = new CGPoint(width, Bounds.Height - maxYInset - radius);
					path.LineTo(point);
					point = new CGPoint(width, Bounds.Height - maxYInset);
					path.CurveTo(new CGPoint(width - radius, Bounds.Height - maxYInset), point, point);
					point = new CGPoint(radius, Bounds.Height - maxYInset);
					path.LineTo(point);
					point = new CGPoint(minX, Bounds.Height - maxYInset);
					path.CurveTo(new CGPoint(minX, Bounds.Height - maxYInset - radius), point, point);
					point = new CGPoint(minX, minY + radius);
					path.LineTo(point);
					point = new CGPoint(minX, minY);
					path.CurveTo(new CGPoint(radius, minY), point, point);
				}
				else if (DockMode == DockModeEnum.Bottom)
				{
					path.MoveTo(start);
					CGPoint point = new CGPoint(width, minY);
					path.LineTo(point);
					point = new CGPoint(width, Bounds.Height - maxYInset - radius);
					path.LineTo(point);
					point = new CGPoint(width, Bounds.Height - maxYInset);
					path.CurveTo(new CGPoint(width - radius, Bounds.Height - maxYInset), point, point);
					point = new CGPoint(radius, Bounds.Height - maxYInset);
					path.LineTo(point);
					point = new CGPoint(minX, Bounds.Height - maxYInset);
					path.CurveTo(new CGPoint(minX, Bounds.Height - maxYInset - radius), point, point);
					point = new CGPoint(minX, minY);
					path.LineTo(point);
				}
				path.LineTo(start);
				path.ClosePath();
				path.Fill();
				path.Dispose();
			}
			catch (Exception ex)
			{
				Log.Warning(ex, "DockView.drawToolbar");
			}
		}
	}
}
