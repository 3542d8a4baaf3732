/*
 * Tab strip that splits its width, less the left and right edge insets, into equal slots, one per
 * TabViewItem, and draws each item's image, a green bar under the selected slot and a notice image
 * on unselected items that ask for it. Clicks, drags and mouse moves turn an x position into a
 * slot index with the same division. A click selects on mouse-up, a drag held over a slot selects
 * it after half a second, and hovering sets the tooltip to the slot's title. SelectedIndex keeps
 * each item's IsSelected in step and raises SelectedChanged when the index changes.
 */
using System;
using AppKit;
using CoreGraphics;
using Foundation;
using ObjCRuntime;
using Serilog;

namespace GarroVik
{
	[Register("tbTabView")]
	public class tbTabView : NSView
	{
		public event EventHandler<int> SelectedChanged;

		private NSImage _notifyTipImage;
		private TabViewItem[] _items;
		private NSTrackingArea _trackingArea;

		public TabViewItem[] Items
		{
			get
			{
				return _items;
			}
			set
			{
				_items = value;
			}
		}

		private NSTrackingArea TrackingArea 
		{
			get { 
				// Built lazily over the current Bounds, so the area matches the size at the time
				// of first read.
				if (_trackingArea == null) {
					_trackingArea = new NSTrackingArea(Bounds,
						NSTrackingAreaOptions.ActiveAlways |
						NSTrackingAreaOptions.InVisibleRect |
						NSTrackingAreaOptions.MouseEnteredAndExited |
						NSTrackingAreaOptions.MouseMoved,
						this, null);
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
			try
			{
				base.UpdateTrackingAreas();
				// The field is set to null between removal and adding so the getter builds a fresh
				// area for the new bounds; without it the stale area would be added back.
				RemoveTrackingArea(TrackingArea);
				TrackingArea = null;
				AddTrackingArea(TrackingArea);
			}
			catch
			{

			}
		}

		/// <summary>
		/// Slot under a drag in progress, or -1 after the mouse leaves; performSelected compares
		/// against it.
		/// </summary>
		private int _currentDragIndex = -1;
		public NSEdgeInsets EdgeInsets { get; set; }
		private int _mouseMoveIndex = -1;
		public tbTabView()
		{

		}

		public tbTabView(IntPtr handle) : base(handle)
		{

		}

		private nint _selectedIndex = 0;
		public nint SelectedIndex
		{
			get
			{
				return _selectedIndex;
			}
			set
			{
				// -1 or the current index neither changes the selection nor raises the event, but
				// the loop below still runs, so setting -1 marks every item unselected.
				if (value != -1 && _selectedIndex != value)
				{
					_selectedIndex = value;
					NeedsDisplay = true;
					if (SelectedChanged != null)
					{
						SelectedChanged(this, (int)_selectedIndex);
					}
				}

				if (Items != null)
				{
					for (int i = 0; i < Items.Length; i ++)
					{
						Items[i].IsSelected = (i == value);
					}
				}
			}
		}

		private nint _ignoreDragDropIndex = -1;
		public nint IgnoreDragDropIndex
		{
			get
			{
				return _ignoreDragDropIndex;
			}
			set
			{
				_ignoreDragDropIndex = value;
			}
		}

		public override NSDragOperation DraggingUpdated(NSDraggingInfo sender)
		{
			var loc = ConvertPointFromView(sender.DraggingLocation, null);
			if (Items != null && Items.Length > 0)
			{
				// Example: width 300, insets 10 and 10 and three items give w = 93.3; x = 110
				// gives slot (110 - 10) / 93.3 = 1.
				var w = (Bounds.Width - EdgeInsets.Left - EdgeInsets.Right) / Items.Length;
				if (loc.X > EdgeInsets.Left && loc.X < Bounds.Right - EdgeInsets.Right)
				{
					_currentDragIndex = (int)((loc.X - EdgeInsets.Left) / w);
					// The IgnoreDragDropIndex slot refuses drops and is never selected by
					// dragging.
					if (_currentDragIndex != -1 && _currentDragIndex != IgnoreDragDropIndex)
					{
						// Selection is delayed by 0.5 s and happens only if the drag is still over
						// the same slot then, so sweeping across tabs doesn't switch them.
						this.PerformSelector(new ObjCRuntime.Selector("performSelected:"), NSNumber.FromInt32(_currentDragIndex), 0.5f);
						return NSDragOperation.Copy;
					}
				}
			}
			return NSDragOperation.None;
		}

		public override void MouseExited(NSEvent theEvent)
		{
			base.MouseExited(theEvent);
			// A performSelected: call already scheduled no longer matches and does nothing.
			_currentDragIndex = -1;
		}

		[Export("performSelected:")]
		private void performSelected(NSNumber number)
		{
			if (_currentDragIndex == number.NIntValue)
			{
				SelectedIndex = number.NIntValue;
			}
		}

		public override void MouseMoved(NSEvent theEvent)
		{
			base.MouseMoved(theEvent);

			try
			{
				if (Items != null && Items.Length > 0)
				{
					var location = theEvent.LocationInWindow;
					var w = (Bounds.Width - EdgeInsets.Left - EdgeInsets.Right) / Items.Length;
					if (location.X > EdgeInsets.Left && location.X < Bounds.Right - EdgeInsets.Right)
					{
						var index = (int)((location.X - EdgeInsets.Left) / w);

						if (index != _mouseMoveIndex)
						{
							// Tooltips are replaced only when the slot differs from
							// _mouseMoveIndex.
							RemoveAllToolTips();
							if (index < Items.Length)
							{
								ToolTip = Items[index].Title;
							}
						}
					}
				}
			}
			catch (Exception ex)
			{
				Log.Warning(ex, "tbTabView.MouseMoved");
			}
		}

		public override void MouseDown(NSEvent theEvent)
		{
			try
			{
				var track = true;
				var trackRect = Bounds;
				// Runs its own event loop, waiting for the left mouse-up, so selection happens on
				// release and only if the release is still inside the view.
				while (track)
				{
					if (Window == null)
						break;
					theEvent = Window.NextEventMatchingMask(NSEventMask.LeftMouseUp);
					var location = ConvertPointFromView(theEvent.LocationInWindow, null);
					var trackHit = IsMouseInRect(location, trackRect);
					NSEventType type = theEvent.Type;
					switch (type)
					{
						case NSEventType.LeftMouseUp:
							track = false;
							// A hidden view ignores the release.
							if (trackHit && Hidden == false)
							{
								if (Items != null && Items.Length > 0)
								{
									var w = (Bounds.Width - EdgeInsets.Left - EdgeInsets.Right) / Items.Length;
									if (location.X > EdgeInsets.Left && location.X < Bounds.Right - EdgeInsets.Right)
									{
										SelectedIndex = (int)((location.X - EdgeInsets.Left) / w);
									}
								}
								base.MouseDown(theEvent);
							}
							break;
						default:
							break;
					}
				}
			}
			catch (Exception ex)
			{
				Log.Warning(ex, "tbTabView.MouseDown");
			}
		}

		public override void DrawRect(CGRect dirtyRect)
		{
			try
			{
				var rect = Bounds;
				// 背景
				ThemeColor.TableRowSelectedBackgroundColor.Set();
				// Fills the whole bounds, then draws a 1-point line along y = 0.
				NSGraphics.RectFill(rect);
				ThemeColor.TableRowTopLineColor.Set();
				// 上边线
				NSGraphics.RectFill(new CGRect(rect.X, 0, rect.Width, 1));

				// 内容区域
				rect.X += EdgeInsets.Left;
				rect.Y -= EdgeInsets.Top;

				if (Items != null && Items.Length > 0)
				{
					// rect.Width still equals Bounds.Width here, so the slots match the hit
					// testing in the mouse handlers.
					var w = (rect.Width - EdgeInsets.Left - EdgeInsets.Right) / Items.Length;
					rect.Width = w;
					for (var i = 0; i < Items.Length; i++)
					{
						var item = Items[i];
						var isSelected = i == SelectedIndex;
						var w1 = isSelected ? item.ActivateImage.Size.Width : item.Image.Size.Width;
						var image = isSelected ? item.ActivateImage : item.Image;
						var dPoint = CGRect.Empty;
						var dSize = CGSize.Empty;
						dSize = image.Size;
						// Centres the image in its slot, raised by one point on y and passed
						// through ToInt.
						dPoint = new CGRect(rect.X + (w - dSize.Width) / 2, (rect.Height - dSize.Height) / 2 + 1, dSize.Width, dSize.Height).ToInt();
						image.Draw(dPoint
									, new CGRect(0, 0, dSize.Width, dSize.Height)
									, NSCompositingOperation.SourceOver
									, 1);

						if (isSelected)
						{
							ThemeColor.GreenColor.Set();
							// The bar covers the middle 60% of the slot, 3 points high; with w =
							// 100 it runs from 20 to 80 within the slot.
							NSGraphics.RectFill(new CGRect(rect.X + w * 0.2f, 0, w * 0.6f, 3).ToInt());
						}
						else if (Items[i].ShowTip)
						{
							if (_notifyTipImage == null)
							{
								// Loaded once on first need and reused on later draws.
								_notifyTipImage = ResourcesHelper.GetImage("notify-icon.tiff");
							}

							if (_notifyTipImage != null && !_notifyTipImage.Invalid())
							{
								dSize = _notifyTipImage.Size;
								// (w + w1) / 2 is the image's right edge within the slot, so the
								// dot sits 4 points left of it and 4 below the top; with w = 100
								// and a 24-wide image its offset is 58.
								dPoint = new CGRect(rect.X + (w + w1)/2 - 4, rect.Height - dSize.Height - 4, 6, 6).ToInt();
								// A dot spilling past the slot's right edge is moved to start one
								// tip-image width left of that edge.
								if (dPoint.X + dPoint.Width > rect.X + w)
								{
									dPoint.X = rect.X + w - dSize.Width;
								}
								_notifyTipImage.Draw(dPoint
									, new CGRect(0, 0, dSize.Width, dSize.Height)
								  , NSCompositingOperation.SourceOver
									, 1);
							}
						}
						// Moves to the next slot; the loop relies on this to lay the items out
						// left to right.
						rect.X += w;
					}
				}
			}
			catch (Exception ex)
			{
				Log.Warning(ex, "DrawRect");
			}
		}

		/// <summary>
		/// Builds centred, tail-truncating text attributes with the given colour and the regular
		/// system font.
		/// </summary>
		private NSMutableDictionary getTextAttrible(NSObject textColor)
		{
			var paragraphStyle = new NSMutableParagraphStyle();
			paragraphStyle.Alignment = NSTextAlignment.Center;
			paragraphStyle.LineBreakMode = NSLineBreakMode.TruncatingTail;

			var tempStrAttrib = new NSMutableDictionary();
			tempStrAttrib.SetValueForKey(textColor, NSAttributedString.ForegroundColorAttributeName);
			tempStrAttrib.SetValueForKey(paragraphStyle, NSAttributedString.ParagraphStyleAttributeName);
			tempStrAttrib.SetValueForKey(ThemeFont.SystemFontRegular, NSAttributedString.FontAttributeName);
			return tempStrAttrib;
		}

		private void ReleaseDesignerOutlets()
		{
		}
	}
}
