/*
 * Extension methods for AppKit NSImage that load images from files, bundled resources or raw data,
 * test them for validity, and build new images by redrawing regions of a source. The composing
 * methods share one pattern: create a target NSImage of the wanted size, LockFocus on it, issue
 * DrawInRect calls that map a source rect to a destination rect, then UnlockFocus. Every draw must
 * stay between that lock and unlock so it lands in the target. The part, nine-part and three-part
 * helpers take either a split string parsed by SplitHelper or explicit cap widths or insets. File
 * loading, rotating, cloning and saving catch exceptions and return null or a partial result
 * instead of throwing.
 */
using System;
using System.Data.SqlTypes;
using System.IO;
using System.Linq;
using AppKit;
using CoreGraphics;
using Foundation;

namespace GarroVik
{
	/// <summary>NSImage扩展类</summary>
	public static class NSImage_Extension
	{
		/// <summary>获取图片用于显示不会削减图片分辨率</summary>
		/// <returns>图片</returns>
		/// <param name="fileName">文件名</param>
		public static NSImage ToImage(this string fileName, bool whenOpenErrorDeleteFile = false)
		{
			// GIF files are read as raw bytes through NSData and decoded into a new NSImage. Other
			// extensions are first looked up through LocalImage, and either path falls back to
			// building the NSImage straight from the path when it gave null. A missing file
			// returns null without touching the disk.
			NSImage image = null;
			try
			{
				if (File.Exists(fileName))
				{
					// The pool drains Objective-C temporaries created while decoding when the
					// using block ends.
					using (new NSAutoreleasePool())
					{
						if (Path.GetExtension(fileName).Compare(ConstDefine.GIF_IMAGE))
						{
							var url = NSUrl.FromFilename(fileName);
							if (url != null)
							{
								NSData data;
								data = NSData.FromUrl(url);

								if (data != null)
								{
									image = new NSImage(data);
									data.Dispose();
								}
							}
						}
						else
						{
							image = LocalImage(fileName);
						}
						if (image == null)
						{
							image = new NSImage(fileName);
						}
					}
				}
			}
			catch (Exception)
			{
				// On an exception the file is deleted only if the caller asked for it and no image
				// was produced. An image created before the failure is still returned.
				if (image == null && whenOpenErrorDeleteFile)
				{
					fileName.DeleteFile();
				}
			}
			return image;
		}

		/// <summary><para>获取本地图片数据</para></summary>
		/// <returns>图片数据</returns>
		/// <param name="key">图片名称</param>
		public static NSImage LocalImage(this string key)
		{
			// Null or empty keys return null before ResourcesHelper is reached.
			if (string.IsNullOrEmpty(key))
			{
				return null;
			}
			return ResourcesHelper.GetImage(key);
		}

		/// <summary><para>获取本地图片数据</para></summary>
		/// <returns>图片数据</returns>
		/// <param name="key">图片名称</param>
		/// <param name="hdImage">是否取高清图片</param>
		public static NSImage LocalGifImage(this string key, bool hdImage = true)
		{
			if (key.IsEmpty())
			{
				return null;
			}
			// hdImage is passed through unchanged to the resource lookup.
			return ResourcesHelper.GetResourceGifImage(key, hdImage);
		}

		/// <summary>获取图片的一个分割部分图片，区域可以设置
		/// 分割区域不能有负数，超过图片尺寸的部分按图片尺寸截取</summary>
		/// <returns>The image split region.</returns>
		/// <param name="sourceImage">Source image.</param>
		/// <param name="splitImage"></param>
		public static NSImage GetPartImage(this NSImage sourceImage, string splitImage)
		{
			// An invalid source is returned as the same instance, not a new one. Otherwise the
			// canvas is Right by Bottom from the split, and the source rect starts at Left, Top,
			// with its width and height clamped to the source size. Example: a 100x50 source with
			// Right 120 and Bottom 40 gives a 120x40 canvas filled from the source rect (Left,
			// Top, 100, 40), stretched to fit.
			var toImage = sourceImage;
			using (new NSAutoreleasePool())
			{
				if (IsValid(sourceImage))
				{
					var splitP = new SplitHelper(splitImage);
					var srcSize = sourceImage.Size;
					var left = new CGRect(0, 0, splitP.Right, splitP.Bottom);
					var rect = new CGRect(splitP.Left,
					        splitP.Top,
					        splitP.Right > srcSize.Width ? srcSize.Width : splitP.Right,
					        splitP.Bottom > srcSize.Height ? srcSize.Height : splitP.Bottom);
					toImage = new NSImage(left.Size);
					toImage.LockFocus();
					sourceImage.DrawInRect(left, rect, NSCompositingOperation.SourceOver, 1);
					toImage.UnlockFocus();
				}
			}
			return toImage;
		}

		/// <summary>判断图片是否有效</summary>
		/// <returns>The valid check.</returns>
		public static bool IsValid(this NSImage imageObject)
		{
			// Valid means non-null, reported valid by AppKit, and a non-empty size. Invalid below
			// skips the size test, so a zero-size image is neither Invalid nor IsValid.
			if (imageObject != null && imageObject.IsValid)
			{
				return !imageObject.Size.IsEmpty;
			}
			return false;
		}

		/// <summary>9宫格图片处理</summary>
		/// <returns>The nine part image.</returns>
		/// <param name="sourceImage">Source image.</param>
		/// <param name="drawBound">Draw bound.</param>
		/// <param name="splitImage">Split image.</param>
		public static NSImage GetNinePartImage(this NSImage sourceImage, CGRect drawBound, string splitImage)
		{
			// Returns null for an invalid source. SplitHelper, given the split string plus the
			// source and target sizes, supplies paired DrawRects and ImageRects. Each ImageRects
			// entry is drawn into the DrawRects entry at the same index, so DrawRects must be at
			// least as long as ImageRects.
			if (!sourceImage.IsValid())
			{
				return null;
			}
			var ns = sourceImage;
			using (new NSAutoreleasePool())
			{
				if (IsValid(sourceImage))
				{
					var draw = CGRect.Empty;
					var img = CGRect.Empty;

					var imageSize = sourceImage.Size;
					var split = new SplitHelper(splitImage, imageSize, drawBound.Size, true);
					// The result has exactly the drawBound size; drawBound's origin is not used.
					ns = new NSImage(drawBound.Size);
					ns.LockFocus();
					for (var i = 0; i < split.ImageRects.Length; i++)
					{
						sourceImage.DrawInRect(split.DrawRects[i], split.ImageRects[i], NSCompositingOperation.SourceOver, 1);
					}
					ns.UnlockFocus();
				}
			}
			return ns;
		}

		/// <summary>获取9宫格切图(左右两边边界宽度可以不一致)</summary>
		/// <param name="sourceImage">Source image.</param>
		/// <param name="drawBound">Draw bound.绘制范围</param>
		/// <param name="edgeInsets">Edge insets.原始范围</param>
		public static NSImage GetNinePartImage(this NSImage sourceImage, CGRect drawBound, NSEdgeInsets edgeInsets)
		{
			// Builds the result from up to nine pieces. Corners are copied at their inset size,
			// the four edges stretch along one axis, and the center stretches both ways. An edge
			// or corner is skipped when its inset is zero, but the center is always drawn.
			// Example: a 30x30 source with insets of 10 and a 100x60 bound draws the center from
			// (10,10,10,10) into (10,10,80,40).
			if (!sourceImage.IsValid())
			{
				return null;
			}
			var image = sourceImage;
			if (IsValid(sourceImage))
			{
				var draw = CGRect.Empty;
				var img = CGRect.Empty;
				// w holds the target bounds and s the source size. Every destination rect uses w
				// and every source rect uses s, with the same inset offsets.
				var w = drawBound;
				var s = sourceImage.Size;
				image = new NSImage(drawBound.Size);
				image.LockFocus();
				if (edgeInsets.Left > 0 && edgeInsets.Top > 0)
				{
					// Corner at the origin, Left by Top, copied without scaling.
					draw = new CGRect(0, 0, edgeInsets.Left, edgeInsets.Top);
					img = new CGRect(0, 0, edgeInsets.Left, edgeInsets.Top);
					sourceImage.DrawInRect(draw, img, NSCompositingOperation.SourceOver, 1);
				}
				if (edgeInsets.Left > 0)
				{
					// Left edge: width stays Left, and height stretches from the source's middle
					// span to the target's middle span.
					draw = new CGRect(0,
					        edgeInsets.Top,
					        edgeInsets.Left,
					        w.Height - edgeInsets.Top - edgeInsets.Bottom);
					img = new CGRect(0,
					        edgeInsets.Top,
					        edgeInsets.Left,
					        s.Height - edgeInsets.Top - edgeInsets.Bottom);
					sourceImage.DrawInRect(draw, img, NSCompositingOperation.SourceOver, 1);
				}
				if (edgeInsets.Left > 0 && edgeInsets.Bottom > 0)
				{
					draw = new CGRect(0, w.Height - edgeInsets.Bottom, edgeInsets.Left, edgeInsets.Bottom);
					img = new CGRect(0, s.Height - edgeInsets.Bottom, edgeInsets.Left, edgeInsets.Bottom);
					sourceImage.DrawInRect(draw, img, NSCompositingOperation.SourceOver, 1);
				}
				if (edgeInsets.Bottom > 0)
				{
					// Edge along the far y side: height stays Bottom, and width stretches between
					// the left and right insets.
					draw = new CGRect(edgeInsets.Left,
					        w.Height - edgeInsets.Bottom,
					        w.Width - edgeInsets.Left - edgeInsets.Right,
					        edgeInsets.Bottom);
					img = new CGRect(edgeInsets.Left,
					        s.Height - edgeInsets.Bottom,
					        s.Width - edgeInsets.Left - edgeInsets.Right,
					        edgeInsets.Bottom);
					sourceImage.DrawInRect(draw, img, NSCompositingOperation.SourceOver, 1);
				}
				if (edgeInsets.Right > 0 && edgeInsets.Bottom > 0)
				{
					draw = new CGRect(w.Width - edgeInsets.Right,
					        w.Height - edgeInsets.Bottom,
					        edgeInsets.Right,
					        edgeInsets.Bottom);
					img = new CGRect(s.Width - edgeInsets.Right,
					        s.Height - edgeInsets.Bottom,
					        edgeInsets.Right,
					        edgeInsets.Bottom);
					sourceImage.DrawInRect(draw, img, NSCompositingOperation.SourceOver, 1);
				}
				if (edgeInsets.Right > 0)
				{
					draw = new CGRect(w.Width - edgeInsets.Right,
					        edgeInsets.Top,
					        edgeInsets.Right,
					        w.Height - edgeInsets.Bottom - edgeInsets.Top);
					img = new CGRect(s.Width - edgeInsets.Right,
					        edgeInsets.Top,
					        edgeInsets.Right,
					        s.Height - edgeInsets.Top - edgeInsets.Bottom);
					sourceImage.DrawInRect(draw, img, NSCompositingOperation.SourceOver, 1);
				}
				if (edgeInsets.Right > 0 && edgeInsets.Top > 0)
				{
					draw = new CGRect(w.Width - edgeInsets.Right, 0, edgeInsets.Right, edgeInsets.Top);
					img = new CGRect(s.Width - edgeInsets.Right, 0, edgeInsets.Right, edgeInsets.Top);
					sourceImage.DrawInRect(draw, img, NSCompositingOperation.SourceOver, 1);
				}
				if (edgeInsets.Top > 0)
				{
					draw = new CGRect(edgeInsets.Left,
					        0,
					        w.Width - edgeInsets.Left - edgeInsets.Right,
					        edgeInsets.Top);
					img = new CGRect(edgeInsets.Left,
					        0,
					        s.Width - edgeInsets.Left - edgeInsets.Right,
					        edgeInsets.Top);
					sourceImage.DrawInRect(draw, img, NSCompositingOperation.SourceOver, 1);
				}
				// The center fills whatever lies between all four insets, scaled both ways.
				draw = new CGRect(edgeInsets.Left,
				        edgeInsets.Top,
				        w.Width - edgeInsets.Left - edgeInsets.Right,
				        w.Height - edgeInsets.Top - edgeInsets.Bottom);
				img = new CGRect(edgeInsets.Left,
				        edgeInsets.Top,
				        s.Width - edgeInsets.Left - edgeInsets.Right,
				        s.Height - edgeInsets.Top - edgeInsets.Bottom);
				sourceImage.DrawInRect(draw, img, NSCompositingOperation.SourceOver, 1);
				// Every piece must be drawn before this unlock ends the drawing into image.
				image.UnlockFocus();
			}
			return image;
		}

		/// <summary>获得3等分拉伸的图片</summary>
		/// <param name="sourceImage">Image.</param>
		/// <param name="toWidth">To width.</param>
		/// <param name="buttonSplit">Button split.</param>
		public static NSImage GetThreePartImage(this NSImage sourceImage, nfloat toWidth, string buttonSplit)
		{
			// The split string supplies only the left and right cap widths; the overload below
			// does the drawing.
			var split = new SplitHelper(buttonSplit);
			return GetThreePartImage(sourceImage, toWidth, split.Left, split.Right);
		}

		/// <summary>生成3等分拉伸的图片</summary>
		/// <param name="sourceImage">源图片</param>
		/// <param name="toWidth">目标宽度</param>
		/// <param name="leftCapWidth">左边距</param>
		/// <param name="rightCapWidth">右边距</param>
		public static NSImage GetThreePartImage(this NSImage sourceImage, nfloat toWidth, nfloat leftCapWidth, nfloat rightCapWidth)
		{
			// Stretches horizontally only: the result is toWidth wide and keeps the source height.
			// Caps are copied 1:1, and the source middle span (source width minus both caps) is
			// stretched to toWidth minus both caps. Example: a 40-wide source with caps of 10 and
			// toWidth 100 draws left (0,0,10,h) in place, middle (10,0,20,h) into (10,0,80,h), and
			// right (30,0,10,h) into (90,0,10,h).
			if (sourceImage == null || !sourceImage.IsValid())
			{
				return null;
			}
			var toImage = sourceImage;
			if (IsValid(sourceImage))
			{
				var sourceSize = sourceImage.Size;
				toImage = new NSImage(new CGSize(toWidth, sourceSize.Height).ToInt());
				toImage.LockFocus();
				if (leftCapWidth > 0)
				{
					var leftRect = new CGRect(0, 0, leftCapWidth, sourceSize.Height).ToInt();
					sourceImage.DrawInRect(leftRect, leftRect, NSCompositingOperation.SourceOver, 1);
				}
				// When toWidth is no more than the two caps together, middleWidth is zero or
				// negative and the middle is skipped. The right cap then starts at leftCap plus
				// middleWidth and overlaps the left cap; toWidth 15 with caps of 10 draws it at
				// x=5.
				var middleWidth = toWidth - leftCapWidth - rightCapWidth;
				if (middleWidth > 0)
				{
					var toMiddleRect = new CGRect(leftCapWidth, 0, middleWidth, sourceSize.Height).ToInt();
					var middleRect = new CGRect(leftCapWidth, 0, sourceSize.Width - leftCapWidth - rightCapWidth, sourceSize.Height).ToInt();
					sourceImage.DrawInRect(toMiddleRect, middleRect, NSCompositingOperation.SourceOver, 1);
				}
				if (rightCapWidth > 0)
				{
					// Here rightRect is the destination and toRightRect is the slice at the
					// source's right edge.
					var rightRect = new CGRect(leftCapWidth + middleWidth, 0, rightCapWidth, sourceSize.Height).ToInt();
					var toRightRect = new CGRect(sourceSize.Width - rightCapWidth, 0, rightCapWidth, sourceSize.Height).ToInt();
					sourceImage.DrawInRect(rightRect, toRightRect, NSCompositingOperation.SourceOver, 1);
				}
				toImage.UnlockFocus();
			}
			return toImage;
		}

		/// <returns>是否有效的图片文件.</returns>
		/// <param name="file">File.</param>
		public static bool IsValidImageFile(this string file)
		{
			// Returns true only when the file exists and AppKit reports the decoded image valid;
			// size is not checked. Any exception is swallowed and reported as false. The test
			// image is disposed at once, so only the verdict is kept.
			var valid = false;
			try
			{
				if (File.Exists(file))
				{
					using (new NSAutoreleasePool())
					{
						var image = new NSImage(file);
						if (image != null && image.IsValid)
						{
							valid = true;
						}
						if (image != null)
						{
							image.Dispose();
							image = null;
						}
					}
				}
			}
			catch
			{
			}
			return valid;
		}

		/// <summary>获取无效状态</summary>
		/// <param name="image">Image.</param>
		public static bool Invalid(this NSImage image)
		{
			// True for null or an image AppKit reports invalid. Unlike IsValid, it does not reject
			// an empty size.
			return !(image != null && image.IsValid);
		}

		/// <summary>设置图片样式</summary>
		/// <param name="image">Image.</param>
		/// <param name="template">Template.</param>
		public static NSImage SetTemplate(this NSImage image, bool template)
		{
			// Returns the same instance so calls can be chained. Null or invalid images pass
			// through with Template unchanged.
			if (image != null && image.IsValid)
			{
				image.Template = template;
			}
			return image;
		}

		/// <summary>文件转为image显示的图片</summary>
		/// <param name="fileName">File name.</param>
		/// <param name="whenOpenErrorDeleteFile">是否在打开失败时删除图片文件</param>
		public static NSImage GetNSImage(this string fileName, bool whenOpenErrorDeleteFile = false)
		{
			// Follows ToImage's load and fallback path without the GIF and resource branches.
			// Every existing file is read through NSData first, and only if that gives no image is
			// the path handed to NSImage directly.
			NSImage image = null;
			try
			{
				if (File.Exists(fileName))
				{
					var url = NSUrl.FromFilename(fileName);
					if (url != null)
					{
						var data = NSData.FromUrl(url);
						if (data != null)
						{
							image = new NSImage(data);
							data.Dispose();
						}
					}

					if (image == null)
					{
						image = new NSImage(fileName);
					}
				}
			}
			catch (Exception)
			{
				// Deletion happens only on an exception, only when requested, and only if no image
				// was made.
				if (image == null && whenOpenErrorDeleteFile)
				{
					fileName.DeleteFile();
				}
			}
			return image;
		}

		/// <summary>复制图片</summary>
		public static NSImage Clone(this NSImage img, float rate = 1)
		{
			if (img == null)
			{
				return null;
			}
			// A rate of exactly 1 round-trips the image through TIFF data into a new NSImage. Any
			// other rate redraws it into a new canvas.
			if (rate == 1)
			{
				return new NSImage(img.AsTiff());
			}
			try
			{
				var size = img.Size;
				// The target size is the source size times rate, passed through ToInt; 100x50 at
				// rate 0.5 gives 50x25. Failures are logged and null is returned.
				var tSize = new CGSize(size.Width * (nfloat)rate, size.Height * (nfloat)rate).ToInt();
				var copy = new NSImage(tSize);
				copy.LockFocus();
				img.DrawInRect(new CGRect(CGPoint.Empty, tSize), new CGRect(CGPoint.Empty, size), NSCompositingOperation.SourceOver, 1);
				copy.UnlockFocus();
				return copy;
			}
			catch (Exception e)
			{
				Log.Warning(e, "Exception when copy an NSImage.");
			}
			return null;
		}

		/// <summary>NSData转NSImage</summary>
		public static NSImage GetNSImage(this NSData data, string formModule)
		{
			NSImage image = null;
			try
			{
				// Null or zero-length data yields null without decoding. formModule only labels
				// the debug log when decoding throws.
				if (data != null && data.Length > 0)
				{
					image = new NSImage(data);
				}
			}
			catch (Exception e)
			{
				Log.Debug("NSData->NSImage Exception Data ", data == null ? "" : data.ToString(), formModule);
				Log.Warning(e.ToString(), "NSData->NSImage Exception");
			}
			return image;
		}

		/// <summary>旋转图片</summary>
		public static NSImage RotateFlip(this NSImage sourceImage, RotateFlipTypeEnum rotateFlipType)
		{
			nfloat degree;
			switch (rotateFlipType)
			{
				// Each case maps to the angle passed to the rotate overload, and any other value
				// gives 0. The 0 case keeps width and height unswapped.
				case RotateFlipTypeEnum.Rotate270FlipNone:
					degree = 90;
					break;
				case RotateFlipTypeEnum.Rotate180FlipNone:
					degree = 180;
					break;
				case RotateFlipTypeEnum.Rotate90FlipNone:
					degree = 270;
					break;
				default:
					degree = 0;
					break;
			}
			return RotateFlip(sourceImage, degree);
		}

		/// <summary>旋转图片</summary>
		public static NSImage RotateFlip(this NSImage image, nfloat degree)
		{
			if (!image.IsValid())
			{
				return null;
			}
			NSImage rotatedImage = null;
			try
			{
				var sourceImage = image;
				var sourceImageSize = sourceImage.Size;
				var sourceImageSizeW = sourceImageSize.Width;
				var sourceImageSizeH = sourceImageSize.Height;
				var virtualImageRect = CGRect.Empty;
				// virtualImageRect is the destination drawn under the rotation. For angles in
				// (0,90] and (180,270] it swaps width and height and shifts the rect so its center
				// matches the source center. A 200x100 source at 90 gives (50,-50,100,200),
				// centered on (100,50). Other angles up to 360, including 0 and negatives, use the
				// unswapped source rect; above 360 the rect stays empty.
				if (degree != 0 && degree <= 90)
				{
					virtualImageRect = new CGRect(0.5f * (sourceImageSizeW - sourceImageSizeH), 0.5f * (sourceImageSizeH - sourceImageSizeW), sourceImageSizeH, sourceImageSizeW);
				}
				else if (degree <= 180)
				{
					virtualImageRect = new CGRect(0, 0, sourceImageSizeW, sourceImageSizeH);
				}
				else if (degree <= 270)
				{
					virtualImageRect = new CGRect(0.5f * (sourceImageSizeW - sourceImageSizeH), 0.5f * (sourceImageSizeH - sourceImageSizeW), sourceImageSizeH, sourceImageSizeW);
				}
				else if (degree <= 360)
				{
					virtualImageRect = new CGRect(0, 0, sourceImageSizeW, sourceImageSizeH);
				}
				// Interpolation and antialiasing are set on the source's own focus context, which
				// is released before the target is drawn.
				sourceImage.LockFocus();
				if (NSGraphicsContext.CurrentContext != null)
				{
					NSGraphicsContext.CurrentContext.ImageInterpolation = NSImageInterpolation.Medium;
					NSGraphicsContext.CurrentContext.ShouldAntialias = true;
				}
				sourceImage.UnlockFocus();

				rotatedImage = new NSImage(sourceImage.Size);
				rotatedImage.LockFocus();
				// The transform rotates around the canvas center: translate to the center, rotate,
				// translate back. Concat applies it to the focused canvas before drawing, and
				// CGRect.Empty as the source rect draws the whole source.
				var herbTransform = new NSAffineTransform();
				herbTransform.Translate(0.5f * sourceImageSize.Width, 0.5f * sourceImageSize.Height);
				herbTransform.RotateByDegrees(degree);
				herbTransform.Translate(-0.5f * sourceImageSize.Width, -0.5f * sourceImageSize.Height);
				herbTransform.Concat();
				sourceImage.DrawInRect(virtualImageRect, CGRect.Empty, NSCompositingOperation.SourceOver, 1);
				rotatedImage.UnlockFocus();
				// The reported size is set to the virtual rect's size, so quarter turns report
				// swapped width and height.
				rotatedImage.Size = new CGSize(virtualImageRect.Width, virtualImageRect.Height);
			}
			catch (Exception e)
			{
				// On exception the return is null or a partly drawn canvas, depending on where it
				// failed.
				Log.Warning(e, "RotateFlip Exception");
			}
			return rotatedImage;
		}

		/// <summary>保存PNG图片</summary>
		public static void SaveAsPng(this NSImage image, string fileName)
		{
			try
			{
				if (image == null)
				{
					return;
				}
				// PNG bytes come from a bitmap rep built over image.CGImage with no extra encoding
				// properties, and the file is written non-atomically. A null image is a silent
				// no-op, and any exception is logged rather than thrown.
				var imageRep = new NSBitmapImageRep(image.CGImage);
				var pngData = imageRep?.RepresentationUsingTypeProperties(NSBitmapImageFileType.Png, null);
				pngData?.Save(NSUrl.FromFilename(fileName), false);
				imageRep?.Dispose();
				pngData?.Dispose();
			}
			catch (Exception e)
			{
				Log.Warning(e, "SaveAsPng Exception");
			}
		}
	}
}
