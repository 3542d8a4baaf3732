/*
 * Extension methods that load NSImages from files, bundled resources or NSData, check them, and
 * build new images by drawing into a fresh NSImage between LockFocus and UnlockFocus. The builders
 * crop, stretch with nine-slice or three-slice rules, rotate, or overlay a progress ring. Each
 * builder first checks IsValid and returns null or the source reference when that fails. Drawing
 * always targets a newly created image, so the source is left as it was, except in
 * ToDrawRoundProgress, which disposes its input. Callers own every image returned. PNG export goes
 * through a bitmap representation of the image's CGImage.
 */
using System;
using AppKit;
using CoreGraphics;
using Foundation;
using System.IO;
using System.Drawing;
using Serilog;

namespace GarroVik
{
    public static class NSImage_Extension
    {

        /// <summary>
        /// NSImage from file (NOTE: use it by dispose object)
        /// </summary>
        /// <returns>The NSIMage</returns>
        public static NSImage ToImage(this string fileName, bool whenOpenErrorDeleteFile = false)
        {
            NSImage image = null;
            try
            {
                // A missing path returns null at once, without reaching the delete-on-error
                // branch.
                if (File.Exists(fileName))
                {
                    using (new Foundation.NSAutoreleasePool())
                    {
                        // GIF files are read as raw bytes through NSData and handed to the NSImage
                        // constructor. Any other extension is first looked up with LocalImage,
                        // which passes the full path to ResourcesHelper.GetImage as a resource
                        // key.
                        if (Path.GetExtension(fileName).Compare(".gif"))
                        {
                            var rawfile = NSUrl.FromFilename(fileName);
                            if (rawfile != null)
                            {
                                NSData imageData = NSData.FromUrl(rawfile);
                                if (imageData != null)
                                {
                                    image = new NSImage(imageData);

                                    imageData.Dispose();
                                }
                            }
                        }
                        else
                        {
                            image = LocalImage(fileName);
                        }

                        // Fallback for every branch that produced nothing: construct the image
                        // straight from the path.
                        if (image == null)
                        {
                            image = new NSImage(fileName);
                        }
                    }
                }
            }
            catch (Exception)
            {
                // The file is deleted only when the load throws before any image exists, and only
                // if the caller asked for it. The exception is swallowed either way, and the
                // method returns whatever image was built, usually null.
                if (image == null && whenOpenErrorDeleteFile)
                {
                    fileName.DeleteFile();
                }
            }

            return image;
        }

        /// <summary>
        /// Strokes a clockwise progress arc on a copy of the image and returns the copy. value is
        /// read as a percentage at 3.6 degrees per unit.
        /// </summary>
        public static NSImage ToDrawRoundProgress(this NSImage image, int value, NSColor outlineColor = null)
        {
            if (!IsValid(image))
            {
                return null;
            }
            NSImage dst_Image = image == null ? null : image.Copy() as NSImage;
            try
            {
                if (dst_Image != null)
                {
                    // The input is disposed once the copy exists, so the caller must switch to the
                    // returned image and not touch its own reference again.
                    image.Dispose();
                    image = null;
                    var imageSize = dst_Image.Size;
                    var imagePoint = CGPoint.Empty;
                    // Example: value 25 gives degree 90 and toAngle 0, a clockwise arc from the
                    // top (90°) to the right (0°), a quarter ring. Value 50 gives toAngle -90, a
                    // half ring down the right side to the bottom.
                    var degree = value * 3.6f;
                    var toAngle = (90 - degree);
                    // The radius comes from the width only, so on a non-square image the ring is
                    // sized to the width.
                    var radius = (float)imageSize.Width / 2f;

                    // Antialiasing is forced on for the stroke, and the earlier setting is put
                    // back once drawing ends.
                    var context = NSGraphicsContext.CurrentContext;
                    var oldAntialias = false;
                    if (context != null)
                    {
                        oldAntialias = context.ShouldAntialias;
                        context.ShouldAntialias = true;
                    }

                    if (outlineColor == null)
                    {
                        // Default ring colour when none is given.
                        outlineColor = ThemeColor.FromRgba(79, 142, 232, 1f);
                    }

                    dst_Image.LockFocus();
                    //set drawing the image point
                    imagePoint = new CGPoint(imageSize.Width / 2, imageSize.Height / 2).ToInt();
                    //create the progress ring
                    using (NSBezierPath outlinePath = new NSBezierPath())
                    {
                        outlinePath.LineWidth = 2f; //progress line width
                        outlinePath.Flatness = 0.1f;
                        //add the arc to the path
                        outlinePath.AppendPathWithArc(imagePoint, radius - 1f, 90f, toAngle, true);

                        outlineColor.Set();

                        //stroke the resulting path
                        outlinePath.Stroke();
                    }

                    dst_Image.UnlockFocus();

                    //restore the old
                    if (context != null)
                    {
                        context.ShouldAntialias = oldAntialias;
                        context.Dispose();
                        context = null;
                    }

                }
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "FileTransController.getTransPhoneImage");
            }

            return dst_Image;
        }

        /// <summary>
        /// A null or empty key returns null without asking ResourcesHelper.
        /// </summary>
        public static NSImage LocalImage(this string key)
        {
            if (string.IsNullOrEmpty(key))
            {
                return null;
            }

            return ResourcesHelper.GetImage(key);
        }

        public static NSImage LocalGifImage(this string key, bool hdImage = true)
        {
            if (key.IsEmpty())
            {
                return null;
            }

            // hdImage is passed through unchanged, and an empty key returns null first.
            return ResourcesHelper.GetResourceGifImage(key, hdImage);
        }

        /// <summary>
        /// Crops the region starting at (Left, Top) of the split spec into a new image sized Right
        /// x Bottom. An invalid source comes back as the same reference.
        /// </summary>
        public static NSImage GetPartImage(this NSImage sourceImage, string splitImage)
        {
            var imageResult = (NSImage)sourceImage;
            using (new Foundation.NSAutoreleasePool())
            {
                if (sourceImage.IsValid())
                {
                    SplitHelper sHelper = new SplitHelper(splitImage);
                    var srcSize = sourceImage.Size;

                    CGRect drawRect = new CGRect(0, 0, sHelper.Right, sHelper.Bottom);

                    // The source width and height are clamped to the image size, while the
                    // destination keeps the full Right x Bottom, so an oversized spec stretches
                    // the crop. Example: a 100x50 source with Left 10, Top 5, Right 120 and Bottom
                    // 40 draws source rect (10,5,100,40) into a 120x40 image.
                    CGRect imageRect = new CGRect(
                        sHelper.Left,
                        sHelper.Top,
                        sHelper.Right > srcSize.Width ? srcSize.Width : sHelper.Right,
                        sHelper.Bottom > srcSize.Height ? srcSize.Height : sHelper.Bottom);

                    imageResult = new NSImage(drawRect.Size);
                    imageResult.LockFocus();
                    sourceImage.DrawInRect(drawRect, imageRect, NSCompositingOperation.SourceOver, 1);
                    imageResult.UnlockFocus();
                }
            }
            return imageResult;
        }

        public static bool IsValid(this NSImage imageObject)
        {
            // True only when the image is non-null, its own IsValid property is true, and its Size
            // does not report IsEmpty.
            return imageObject == null ? false : imageObject.IsValid == false ? false : imageObject.Size.IsEmpty == false;
        }

        /// <summary>
        /// SplitHelper takes the spec, source size and target size and yields paired DrawRects
        /// (destinations) and ImageRects (sources). Each pair is drawn in order into a new image of
        /// drawBound's size, and drawBound's origin is ignored.
        /// </summary>
        public static NSImage GetNinePartImage(this NSImage sourceImage, CGRect drawBound, string splitImage)
        {
            if (!sourceImage.IsValid())
            {
                return null;
            }

            var imageResult = (NSImage)sourceImage;
            using (new Foundation.NSAutoreleasePool())
            {
                if (sourceImage.IsValid())
                {
                    var srcSize = sourceImage.Size;

                    SplitHelper sHelper = new SplitHelper(splitImage, srcSize, drawBound.Size, true);

                    imageResult = new NSImage(drawBound.Size);
                    imageResult.LockFocus();
                    // The loop count comes from ImageRects, so DrawRects must hold at least as
                    // many entries.
                    for (int i = 0; i < sHelper.ImageRects.Length; i++)
                    {
                        sourceImage.DrawInRect(sHelper.DrawRects[i], sHelper.ImageRects[i], NSCompositingOperation.SourceOver, 1);
                    }
                    imageResult.UnlockFocus();
                }
            }
            return imageResult;
        }

        /// <summary>
        /// Nine-slice stretch driven by insets. Corner pieces are copied at their inset size, edge
        /// pieces stretch along one axis, and the center stretches both ways to fill drawBound's
        /// size.
        /// </summary>
        public static NSImage GetNinePartImage(this NSImage sourceImage, CGRect drawBound, NSEdgeInsets edgeInsets)
        {
            if (!sourceImage.IsValid())
            {
                return null;
            }
            var imageResult = (NSImage)sourceImage;
            if (sourceImage.IsValid())
            {
                CGRect imageRectLeft = CGRect.Empty;
                CGRect drawRectLeft = CGRect.Empty;

                // Only the Width and Height of this rect are read; its origin plays no part.
                var drawBoundSize = drawBound;
                var srcSize = sourceImage.Size;

                imageResult = new NSImage(drawBound.Size);
                imageResult.LockFocus();
                // In every DrawInRect call the first rect, imageRectLeft, is the destination and
                // is measured against drawBound. The second, drawRectLeft, is the source and is
                // measured against the image. Corners are drawn only when both adjoining insets
                // are positive, and edges only when their own inset is.
                if (edgeInsets.Left > 0 && edgeInsets.Top > 0)
                {
                    imageRectLeft = new CGRect(0, 0, edgeInsets.Left, edgeInsets.Top);
                    drawRectLeft = new CGRect(0, 0, edgeInsets.Left, edgeInsets.Top);
                    sourceImage.DrawInRect(imageRectLeft, drawRectLeft, NSCompositingOperation.SourceOver, 1);
                }

                if (edgeInsets.Left > 0)
                {
                    imageRectLeft = new CGRect(0, edgeInsets.Top,
                        edgeInsets.Left, drawBoundSize.Height - edgeInsets.Top - edgeInsets.Bottom);
                    drawRectLeft = new CGRect(0, edgeInsets.Top, edgeInsets.Left,
                        srcSize.Height - edgeInsets.Top - edgeInsets.Bottom);
                    sourceImage.DrawInRect(imageRectLeft, drawRectLeft, NSCompositingOperation.SourceOver, 1);
                }
                if (edgeInsets.Left > 0 && edgeInsets.Bottom > 0)
                {
                    imageRectLeft = new CGRect(0, drawBoundSize.Height - edgeInsets.Bottom, edgeInsets.Left, edgeInsets.Bottom);
                    drawRectLeft = new CGRect(0, srcSize.Height - edgeInsets.Bottom, edgeInsets.Left, edgeInsets.Bottom);
                    sourceImage.DrawInRect(imageRectLeft, drawRectLeft, NSCompositingOperation.SourceOver, 1);
                }
                if (edgeInsets.Bottom > 0)
                {
                    imageRectLeft = new CGRect(edgeInsets.Left, drawBoundSize.Height - edgeInsets.Bottom, drawBoundSize.Width - edgeInsets.Left - edgeInsets.Right, edgeInsets.Bottom);
                    drawRectLeft = new CGRect(edgeInsets.Left, srcSize.Height - edgeInsets.Bottom, srcSize.Width - edgeInsets.Left - edgeInsets.Right, edgeInsets.Bottom);
                    sourceImage.DrawInRect(imageRectLeft, drawRectLeft, NSCompositingOperation.SourceOver, 1);
                }
                if (edgeInsets.Right > 0 && edgeInsets.Bottom > 0)
                {
                    imageRectLeft = new CGRect(drawBoundSize.Width - edgeInsets.Right, drawBoundSize.Height - edgeInsets.Bottom, edgeInsets.Right, edgeInsets.Bottom);
                    drawRectLeft = new CGRect(srcSize.Width - edgeInsets.Right, srcSize.Height - edgeInsets.Bottom, edgeInsets.Right, edgeInsets.Bottom);
                    sourceImage.DrawInRect(imageRectLeft, drawRectLeft, NSCompositingOperation.SourceOver, 1);
                }
                if (edgeInsets.Right > 0)
                {
                    imageRectLeft = new CGRect(drawBoundSize.Width - edgeInsets.Right, edgeInsets.Top, edgeInsets.Right, drawBoundSize.Height - edgeInsets.Bottom - edgeInsets.Top);
                    drawRectLeft = new CGRect(srcSize.Width - edgeInsets.Right, edgeInsets.Top, edgeInsets.Right, srcSize.Height - edgeInsets.Top - edgeInsets.Bottom);
                    sourceImage.DrawInRect(imageRectLeft, drawRectLeft, NSCompositingOperation.SourceOver, 1);
                }
                if (edgeInsets.Right > 0 && edgeInsets.Top > 0)
                {
                    imageRectLeft = new CGRect(drawBoundSize.Width - edgeInsets.Right, 0, edgeInsets.Right, edgeInsets.Top);
                    drawRectLeft = new CGRect(srcSize.Width - edgeInsets.Right, 0, edgeInsets.Right, edgeInsets.Top);
                    sourceImage.DrawInRect(imageRectLeft, drawRectLeft, NSCompositingOperation.SourceOver, 1);
                }
                if (edgeInsets.Top > 0)
                {
                    imageRectLeft = new CGRect(edgeInsets.Left, 0, drawBoundSize.Width - edgeInsets.Left - edgeInsets.Right, edgeInsets.Top);
                    drawRectLeft = new CGRect(edgeInsets.Left, 0, srcSize.Width - edgeInsets.Left - edgeInsets.Right, edgeInsets.Top);
                    sourceImage.DrawInRect(imageRectLeft, drawRectLeft, NSCompositingOperation.SourceOver, 1);
                }

                // The center is drawn in every case, even with all insets zero, where it copies
                // the whole source scaled to the whole target. Example: a 30x30 source with all
                // insets 10 and a 100x60 target gives destination (10,10,80,40) from source
                // (10,10,10,10).
                imageRectLeft = new CGRect(edgeInsets.Left, edgeInsets.Top, drawBoundSize.Width - edgeInsets.Left - edgeInsets.Right, drawBoundSize.Height - edgeInsets.Top - edgeInsets.Bottom);
                drawRectLeft = new CGRect(edgeInsets.Left, edgeInsets.Top, srcSize.Width - edgeInsets.Left - edgeInsets.Right, srcSize.Height - edgeInsets.Top - edgeInsets.Bottom);
                sourceImage.DrawInRect(imageRectLeft, drawRectLeft, NSCompositingOperation.SourceOver, 1);

                imageResult.UnlockFocus();
            }

            return imageResult;
        }

        public static NSImage GetThreePartImage(this NSImage sourceImage, nfloat toWidth, string buttonSplit)
        {
            // Only Left and Right of the split spec are used, as the two cap widths.
            SplitHelper sHelper = new SplitHelper(buttonSplit);

            return sourceImage.GetThreePartImage(toWidth, sHelper.Left, sHelper.Right);
        }

        public static NSImage GetThreePartImage(this NSImage sourceImage, nfloat toWidth, nfloat leftCapWidth, nfloat rightCapWidth)
        {
            if (sourceImage == null || !sourceImage.IsValid())
            {
                return null;
            }

            var imageResult = (NSImage)sourceImage;
            if (sourceImage.IsValid())
            {
                var srcSize = sourceImage.Size;
                // The height stays the source height; only the width changes.
                imageResult = new NSImage(new CGSize(toWidth, srcSize.Height).ToInt());
                imageResult.LockFocus();
                // The left cap is copied 1:1 from the source's left edge.
                if (leftCapWidth > 0)
                {
                    var srcRect = new CGRect(0, 0, leftCapWidth, srcSize.Height);
                    sourceImage.DrawInRect(srcRect.ToInt(), srcRect.ToInt(), NSCompositingOperation.SourceOver, 1);
                }

                // Example: a 40-wide source with caps 10 and 10 stretched to 100 draws source
                // strip (10,0,20,h) into (10,0,80,h), and the right cap from source x 30 to x 90.
                // When toWidth is below the caps' sum, the center is skipped and the negative
                // width shifts the right cap left: toWidth 15 puts it at x 5, over the left cap.
                var centerCapWidth = toWidth - leftCapWidth - rightCapWidth;
                if (centerCapWidth > 0)
                {
                    CGRect drawRect = new CGRect(leftCapWidth, 0, centerCapWidth, srcSize.Height);
                    var srcRect = new CGRect(leftCapWidth, 0, srcSize.Width - leftCapWidth - rightCapWidth, srcSize.Height);
                    sourceImage.DrawInRect(drawRect.ToInt(), srcRect.ToInt(), NSCompositingOperation.SourceOver, 1);
                }
                if (rightCapWidth > 0)
                {
                    CGRect drawRect = new CGRect(leftCapWidth + centerCapWidth, 0, rightCapWidth, srcSize.Height);
                    var srcRect = new CGRect(srcSize.Width - rightCapWidth, 0, rightCapWidth, srcSize.Height);
                    sourceImage.DrawInRect(drawRect.ToInt(), srcRect.ToInt(), NSCompositingOperation.SourceOver, 1);
                }

                imageResult.UnlockFocus();
            }

            return imageResult;
        }

        /// <summary>
        /// Checks whether the file can be opened as a valid image
        /// </summary>
        /// <param name="file">File</param>
        /// <returns>True when the file holds a valid image</returns>
        public static bool IsValidImageFile(this String file)
        {
            var fileResult = false;
            try
            {
                if (File.Exists(file))
                {
                    using (new Foundation.NSAutoreleasePool())
                    {
                        // The file is decoded fully and the image disposed at once. Any exception
                        // while loading is swallowed and leaves the result false.
                        using (NSImage image = new NSImage(file))
                        {
                            if (image != null && image.IsValid)
                            {
                                fileResult = true;
                            }
                        }
                    }
                }
            }
            catch { }

            return fileResult;
        }

        public static bool Invalid(this NSImage image)
        {
            // Not the exact inverse of IsValid(), because the size is ignored. An image with an
            // empty size is therefore neither Invalid nor IsValid().
            return image == null ? true : image.IsValid == false;
        }

        public static NSImage SetTemplate(this NSImage image, bool template)
        {
            // Returns the same instance for chaining; null or invalid images pass through
            // unchanged.
            if (image != null && image.IsValid)
            {
                image.Template = template;
            }

            return image;
        }

        /// <summary>
        /// NSImage from file (NOTE: use it by dispose object)
        /// </summary>
        /// <param name="fileName">File name</param>
        /// <returns>The NSIMage</returns>
        public static NSImage GetNSImage(this string fileName, bool whenOpenErrorDeleteFile = false)
        {
            // Same flow as ToImage, except every extension is read through NSData first and the
            // resource lookup is never tried. Construction from the path is the fallback, and the
            // delete-on-error rule is the same.
            NSImage image = null;
            try
            {
                if (File.Exists(fileName))
                {
                    var rawfile = NSUrl.FromFilename(fileName);
                    if (rawfile != null)
                    {
                        NSData imageData = NSData.FromUrl(rawfile);
                        if (imageData != null)
                        {
                            image = new NSImage(imageData);

                            imageData.Dispose();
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
                if (image == null && whenOpenErrorDeleteFile)
                {
                    fileName.DeleteFile();
                }
            }

            return image;
        }

        /// <summary>
        /// Clone NSImage
        /// </summary>
        public static NSImage Clone(this NSImage img)
        {
            if (img == null)
            {
                return null;
            }
            // Round-trips through TIFF data, so the result is a separate image built from encoded
            // bytes.
            return new NSImage(img.AsTiff());
        }

        /// <summary>
        /// 根据NSData生成NSImage(NOTE: use it by dispose object)
        /// </summary>
        /// <param name="data">NSData</param>
        /// <param name="formModule">From module.</param>
        /// <returns>The reading NS image.</returns>
        public static NSImage GetNSImage(this NSData data,string formModule)
        {
            NSImage image = null;
            try
            {
                // Null or zero-length data returns null without attempting a decode.
                if (data != null && data.Length > (nuint)0)
                {
                    image = new NSImage(data);
                }
            }
            catch (System.Exception ex)
            {
                // formModule only labels the log entry, so the calling module can be seen in the
                // log.
                Log.Debug("GetNSImage->{0},from:{1}", data == null ? "" : data.ToString(), formModule);
                Log.Warning(ex.ToString(), "GetNSImage");
            }

            return image;

        }

        public static NSImage RotateFlip(this NSImage sourceImage, RotateFlipTypeEnum rotateFlipType)
        {
            nfloat degree = 0;
            // Maps each case to an angle for the nfloat overload: Rotate270FlipNone to 90,
            // Rotate180FlipNone to 180, Rotate90FlipNone to 270. Any other value gives 0, which is
            // drawn without rotation.
            switch (rotateFlipType)
            {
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

            return sourceImage.RotateFlip(degree);
        }

        /// <summary>
        /// Rotates around the image center by the given degrees. For nonzero angles up to 90, and from over
        /// 180 up to 270, the width and height are swapped. For example, a 200x100 image turned 90
        /// degrees gives a drawing rect of (50,-50,100,200), and the result ends up sized 100x200.
        /// </summary>
        public static NSImage RotateFlip(this NSImage image, nfloat degree)
        {
            if (!image.IsValid())
            {
                return null;
            }
            NSImage result = null;
            try
            {
                NSImage src = image;
                var size = src.Size;
                var width = size.Width;
                var height = size.Height;
                CGRect drect = CGRect.Empty;
                // Negative angles also take this branch, since only zero is excluded.
                if (degree != 0 && degree <= 90)
                {
                    drect = new CGRect(0.5f * (width - height), 0.5f * (height - width), height, width);
                }
                else if (degree <= 180)
                {
                    // Zero also lands here and keeps the original width and height.
                    drect = new CGRect(0, 0, width, height);
                }
                else if (degree <= 270)
                {
                    drect = new CGRect(0.5f * (width - height), 0.5f * (height - width), height, width);
                }
                else if (degree <= 360)
                {
                    // Angles above 360 match no branch and leave drect empty, so nothing visible
                    // is drawn and the result ends up sized 0x0.
                    drect = new CGRect(0, 0, width, height);
                }

                // Interpolation and antialiasing are set on the context that is current while the
                // source holds focus.
                src.LockFocus();
                if (NSGraphicsContext.CurrentContext != null)
                {
                    NSGraphicsContext.CurrentContext.ImageInterpolation = NSImageInterpolation.Medium;
                    NSGraphicsContext.CurrentContext.ShouldAntialias = true;
                }

                src.UnlockFocus();

                // The canvas starts at the source size for every angle; the swapped size is
                // applied only afterwards, by setting Size.
                result = new NSImage(src.Size);
                result.LockFocus();

                NSAffineTransform transform = new NSAffineTransform();
                // Translate to the center, rotate, translate back, so the rotation pivots on the
                // canvas center. Concat applies this to the result's focused context, where
                // positive degrees turn counterclockwise.
                transform.Translate(0.5f * size.Width, 0.5f * size.Height);
                transform.RotateByDegrees(degree);
                transform.Translate(-0.5f * size.Width, -0.5f * size.Height);
                transform.Concat();

                // CGRect.Empty as the source rect draws the whole source image.
                src.DrawInRect(drect, CGRect.Empty, NSCompositingOperation.SourceOver, 1);


                result.UnlockFocus();
                result.Size = new CGSize(drect.Width, drect.Height);
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "tbCommon.GetRotateImage");
            }

            return result;
        }

        public static void SaveAsPng(this NSImage image, string fileName)
        {
            try
            {
                if (image == null)
                {
                    return;
                }
                // Converts the CGImage into a bitmap representation, encodes it as PNG and writes
                // it to the path non-atomically. A null image returns silently, and exceptions are
                // only logged.
                NSBitmapImageRep bits = new NSBitmapImageRep(image.CGImage);
                var data = bits?.RepresentationUsingTypeProperties(NSBitmapImageFileType.Png, null);
                data?.Save(NSUrl.FromFilename(fileName), false);
                bits?.Dispose();
                data?.Dispose();
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "SavePng");
            }
        }
    }

    /// <summary>
    /// Lets NSImage.LocalImage(key) be called on the type, as the windows do; it gives the same
    /// image as key.LocalImage().
    /// </summary>
    public static class NSImage_LocalImage
    {
        extension(NSImage)
        {
            public static NSImage LocalImage(string key)
            {
                return key.LocalImage();
            }
        }
    }
}
