/*
 * Draws a custom image button that picks one of three images by state and can stamp a badge onto
 * it. Tracking-area events update the hover flag and IsSelected holds the selection; both setters
 * request a redraw only when the value changes. DrawRect then chooses the image and, when TipCount
 * is positive, composes a mark or numbered badge into a fresh copy before drawing it centred.
 * AwakeFromNib installs tracking and resets the colours and AllowHover, so those values set before
 * the nib loads are replaced.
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
	[Register("tbTwoStateButton")]
	public class tbTwoStateButton : NSButton
	{
		/// <summary>
		/// Resource name from which TipBackgroundImage reloads its image when the cache is missing
		/// or invalid.
		/// </summary>
		string _tipBackgroundImageName;
		NSImage _tipBackgroundImage;

		bool _blnMouseDown = false;
		bool _blnMouseEntered = false;
		bool _blnIsSelected = false;

		/// <summary>
		/// Hint dictionary passed to every image Draw call; it is created lazily in DrawRect.
		/// </summary>
		NSMutableDictionary _dictBackgroup = null;
		/// <summary>
		/// Text attributes for the badge number, built once on first use and then reused.
		/// </summary>
		NSMutableDictionary _textAttr = null;

		public bool AllowHandCursor { get; set; }

		public NSImage HoverImage { get; set; }
		public NSImage NormalImage { get; set; }
		public NSImage IsSelectedImage { get; set; }
		public NSImage TipBackgroundImage
		{
			get
			{
				// Reloads through ResourcesHelper whenever the cache is null or fails IsValid, so
				// an assigned image that becomes invalid is replaced by the named resource.
				if (_tipBackgroundImage == null || !_tipBackgroundImage.IsValid)
				{
					_tipBackgroundImage = ResourcesHelper.GetImage(_tipBackgroundImageName);
				}

				return _tipBackgroundImage;
			}
			set
			{
				_tipBackgroundImage = value;
			}
		}
		public NSImage TipMarkImage { get; set; }
		public bool AllowHover { get; set; }
		public NSColor HoverColor { get; set; }
		public NSColor NormalColor { get; set; }
		public NSColor IsSelectedColor { get; set; }
		public int TagValue { get; set; }

		int _TipNumber = 0;
		bool _HideTipCount = false;
		public bool HideTipCount
		{
			get
			{
				return _HideTipCount;
			}
			set
			{
				// Redraws only on a real change, whereas TipCount below redraws on every
				// assignment, even of the same value.
				if (_HideTipCount != value)
				{					
					this._HideTipCount = value;
					this.NeedsDisplay  = true;
				}
			}
		}
		public int TipCount
		{
			get 
			{
				return _TipNumber;
			}
			set
			{				
				this._TipNumber = value;
				this.NeedsDisplay = true;
			}
		}

		public tbTwoStateButton()
		{
		}

		public tbTwoStateButton(IntPtr handle) : base(handle)
		{
		}

		/// <summary>
		/// Unlike the other overloads, this one does not request a redraw.
		/// </summary>
		public void SetStyle(bool allowHover, string identifier, NSImage normalImage, NSImage selectedImage, NSImage hoverImage)
		{
			this.AllowHover = allowHover;
			this.Identifier = identifier;
			this.NormalImage = normalImage;
			this.IsSelectedImage = selectedImage;
			this.HoverImage = hoverImage;
		}
		/// <summary>
		/// Without a hover image argument, the selected image doubles as the hover image; the
		/// overloads below do the same.
		/// </summary>
		public void SetStyle(bool allowHover, string identifier, NSImage normalImage, NSImage selectedImage)
		{
			this.AllowHover = allowHover;
			this.Identifier = identifier;
			this.NormalImage = normalImage;
			this.IsSelectedImage = selectedImage;
			this.HoverImage = selectedImage;
			this.NeedsDisplay = true;
		}
		public void SetStyle(bool allowHover, string identifier, NSImage normalImage, NSImage selectedImage, bool allowHandCursor)
		{
			this.AllowHover = allowHover;
			this.Identifier = identifier;
			this.NormalImage = normalImage;
			this.IsSelectedImage = selectedImage;
			this.HoverImage = selectedImage;
			this.AllowHandCursor = allowHandCursor;
			this.NeedsDisplay = true;
		}

		public void SetStyle(
			bool allowHover, string identifier, 
			NSImage normalImage, NSImage selectedImage, 
			string tipImageName, NSImage tipMarkImage, int tipCount)
		{
			this.AllowHover = allowHover;
			this.Identifier = identifier;
			this.NormalImage = normalImage;
			this.IsSelectedImage = selectedImage;
			this.HoverImage = selectedImage;
			// Stores only the name; the image itself is loaded lazily by TipBackgroundImage.
			_tipBackgroundImageName = tipImageName;
			this.TipMarkImage = tipMarkImage;
			this.TipCount = tipCount;
		}

		public void SetStyle(
			bool allowHover,
			string identifier,
			NSImage normalImage,
			NSImage selectedImage,
			string tipImageName,
			NSImage tipMarkImage,
			int tipCount, 
			bool hideTipCount)
		{
			this.AllowHover = allowHover;
			this.Identifier = identifier;
			this.NormalImage = normalImage;
			this.IsSelectedImage = selectedImage;
			this.HoverImage = selectedImage;
			_tipBackgroundImageName = tipImageName;
			this.TipMarkImage = tipMarkImage;
			this.TipCount = tipCount;
			this.HideTipCount = hideTipCount;
		}

		public override void AwakeFromNib()
		{
			base.AwakeFromNib();
			var trackingArea = new NSTrackingArea(
				this.Bounds,
				NSTrackingAreaOptions.MouseEnteredAndExited
				| NSTrackingAreaOptions.MouseMoved
				| NSTrackingAreaOptions.ActiveAlways
				| NSTrackingAreaOptions.InVisibleRect,
				this,
				null);
			this.AddTrackingArea(trackingArea);
			this.IsSelected = false;


			this.HoverColor = ThemeColor.BlackColor;
			this.IsSelectedColor = ThemeColor.BlackColor;
			this.NormalColor = ThemeColor.BlackColor;
			this.AllowHover = true;
		}

		public override void MouseEntered(NSEvent theEvent)
		{
			if (AllowHandCursor) {
				AppKit.NSCursor.PointingHandCursor.Set();
			}
			// DrawRect uses this flag to choose the image; its setter redraws only on change.
			IsMouseEntered = true;
			base.MouseEntered(theEvent);
		}

		private bool IsMouseEntered
		{
			get { return _blnMouseEntered; }
			set
			{
				if (_blnMouseEntered != value)
				{
					this._blnMouseEntered = value;
					this.NeedsDisplay = true;
				}
			}
		}

		public bool IsSelected
		{
			get { return this._blnIsSelected; }
			set
			{
				if (_blnIsSelected != value)
				{
					_blnIsSelected = value;
					this.NeedsDisplay = true;
				}
			}
		}

		public override void MouseExited(NSEvent theEvent)
		{
			if (AllowHandCursor) {
				AppKit.NSCursor.ArrowCursor.Set();
			}
			IsMouseEntered = false;
			base.MouseExited(theEvent);
		}

		public override void MouseDown(NSEvent theEvent)
		{
			// Only records the press; nothing reaches the base class until the mouse is released.
			_blnMouseDown = true;
		}
		public override void MouseUp(NSEvent theEvent)
		{
			// Once a press has been recorded, the release is handed to base.MouseDown, so the base
			// press handling runs at release time.
			if (_blnMouseDown)
			{
				base.MouseDown(theEvent);
			}
			else
			{
				base.MouseUp(theEvent);
			}
		}


		private NSImage getTipImage(NSImage sourceImage)
		{
			NSImage img = sourceImage;

			// An image that fails the IsValid check is returned unchanged, with no mark.
			if (!NSImage_Extension.IsValid(sourceImage))
				return sourceImage;

			try
			{
				CGRect rect;
				CGRect sourceRect = CGRect.Empty;
				CGSize imgsize = sourceImage.Size;
				CGSize tipImgSize = this.TipMarkImage.Size;

				if (!imgsize.IsEmpty)
				{
					img = new NSImage(imgsize);

					img.LockFocus();
					sourceRect = new CGRect(new CGPoint(0, 0), imgsize);
					rect = new CGRect(new CGPoint(0, 0), imgsize);

					sourceImage.Draw(rect, sourceRect, NSCompositingOperation.SourceOver, 1.0f, true, this._dictBackgroup);
					sourceRect = new CGRect(0, 0, tipImgSize.Width, tipImgSize.Height);
					// Image coordinates start at the bottom-left, so this places the mark 2 points
					// in from the top-right corner. A 24×24 image with a 6×6 mark gets rect (16,
					// 16, 6, 6).
					rect = new CGRect(imgsize.Width - tipImgSize.Width - 2, imgsize.Height - tipImgSize.Height - 2, tipImgSize.Width, tipImgSize.Height);

					TipMarkImage.Draw(rect, sourceRect, NSCompositingOperation.SourceOver, 1.0f, true, this._dictBackgroup);
					img.UnlockFocus();
				}
			}
			catch (Exception ex)
			{
				Log.Warning(ex, "tbTwoStateButton.getTipImage");
			}




			return img;
		}

		private NSImage getNumberTipImage(NSImage sourceImage, int number)
		{
			NSImage img = sourceImage;

			if (!NSImage_Extension.IsValid(sourceImage))
				return sourceImage;

			try
			{
				CGRect rect;
				CGRect sourceRect = CGRect.Empty;
				CGSize imgsize = sourceImage.Size;
				CGSize tipImgSize = this.TipBackgroundImage.Size;

				if (!imgsize.IsEmpty)
				{
					img = new NSImage(imgsize);

					img.LockFocus();
					sourceRect = new CGRect(new CGPoint(0, 0), imgsize);
					rect = new CGRect(new CGPoint(0, 0), imgsize);

					// Copy replaces destination pixels instead of blending them, so the badge's
					// transparency overwrites what lies beneath it.
					sourceImage.Draw(rect, sourceRect, NSCompositingOperation.Copy, 1.0f, true, this._dictBackgroup);
					sourceRect = new CGRect(0, 0, tipImgSize.Width, tipImgSize.Height);
					// The badge sits flush in the top-right corner, without the 2-point inset used
					// for the mark.
					rect = new CGRect(imgsize.Width - tipImgSize.Width, imgsize.Height - tipImgSize.Height, tipImgSize.Width, tipImgSize.Height);

					TipBackgroundImage.Draw(rect, sourceRect, NSCompositingOperation.Copy, 1.0f, true, this._dictBackgroup);

					if (_textAttr == null)
					{
						_textAttr = getTextAttrible(NSColor.White, ThemeFont.SystemFontMini);
					}

					var str = new NSString(number.ToString());
					var numberSize= str.StringSize(_textAttr);
					// Centres the number in the badge and lifts it 2 points. A 16×16 badge at (8,
					// 8) with 7×10 text gives (12.5, 13) before ToInt.
					CGPoint point = new CGPoint(rect.X + (tipImgSize.Width - numberSize.Width) / 2, rect.Y + (tipImgSize.Height - numberSize.Height) / 2 + 2);

					point = point.ToInt();
					str.DrawString(point, _textAttr);
					str.Dispose();

					img.UnlockFocus();

				}
			}
			catch (Exception ex)
			{
				Log.Warning(ex, "tbTwoStateButton.getNumberTipImage");
			}
			return img;
		}

		/// <summary>
		/// Builds the attribute dictionary for the badge number; if building fails, the partly
		/// filled dictionary is still returned.
		/// </summary>
		private NSMutableDictionary getTextAttrible(NSObject textColor, NSObject font)
		{
			var dict = new NSMutableDictionary();
			try
			{				
				var paragraph = new NSMutableParagraphStyle ();
				paragraph.Alignment = NSTextAlignment.Center;

				dict.SetValueForKey(textColor, NSStringAttributeKey.ForegroundColor);
				dict.SetValueForKey(font, NSStringAttributeKey.Font);
				dict.SetValueForKey(paragraph, NSStringAttributeKey.ParagraphStyle);
			}
			catch (Exception ex)
			{
				Log.Warning(ex, "tbTwoStateButton.getTextAttrible");
			}

			return dict;
		}

		public override void DrawRect(CoreGraphics.CGRect dirtyRect)
		{
			// Any exception ends this draw without logging, leaving whatever was already drawn.
			try
			{
				var rect = this.Frame;
				NSColor fillColor = NormalColor;
				NSImage image = NormalImage;


				// A disabled button always shows NormalImage, ignoring selection and hover.
				if (this.Enabled)
				{					
					//current selected first
					if (this._blnIsSelected)
					{
						image = IsSelectedImage;
					}
					else if (_blnMouseEntered && AllowHover)
					{
						image = HoverImage;
					}
				}

				//tip image
				if (TipCount > 0)
				{
					// HideTipCount chooses the plain mark over the numbered badge; either one is
					// skipped when its image is null.
					if (HideTipCount)
					{
						if (TipMarkImage != null)
						{
							image = getTipImage(image);
						}
					}
					else
					{
						if (TipBackgroundImage != null)
						{
							image = getNumberTipImage(image, TipCount);
						}
					}
				}

				//button image
				if (image != null)
				{
					// Centres the image within the frame's size, so a 40×30 frame with a 24×24
					// image draws it at (8, 3).
					CGRect targetRect = CGRect.Empty;
					CGRect sourceRect = CGRect.Empty;
					//we need integer

					targetRect = new CGRect((rect.Width - image.Size.Width) / 2, (rect.Height - image.Size.Height) / 2,
																		image.Size.Width, image.Size.Height).ToInt();
					sourceRect = new CGRect(0, 0, image.Size.Width, image.Size.Height);

					if (_dictBackgroup == null)
						_dictBackgroup = new NSMutableDictionary();
					
					image.Draw(targetRect, sourceRect, NSCompositingOperation.SourceOver, 1.0f, true, _dictBackgroup);
				}

				image = null;
			}
			catch (Exception ex)
			{
			}
		}

		private void ReleaseDesignerOutlets()
		{
		}
	}

}
