/*
 * Static helpers that each build a new NSImage from a source image: bordered, rounded-corner,
 * rotated, circular and badge images with a centered count, plus decoding Base64 text into an
 * image. Most methods follow one pattern. They return the source untouched if it fails IsValid,
 * create a blank image of the target size and LockFocus on it so drawing goes there. They then
 * optionally clip to an NSBezierPath, draw the source scaled into the target rectangle, stroke or
 * fill, and UnlockFocus. Failure handling differs by method: some return the source image, others
 * log and return null or a partly built image.
 */
using System;
using AppKit;
using CoreGraphics;
using Foundation;

namespace GarroVik
{
    public struct ImageHelper
    {
        /// <summary>
        /// Copies the source at its own size and strokes a light gray outline along the image
        /// bounds. Returns null when the size is empty; there is no try block, so exceptions reach
        /// the caller.
        /// </summary>
        public static AppKit.NSImage DrawLightGrayRect(AppKit.NSImage sourceImage)
        {
            AppKit.NSImage nSImage = null;
            if (!sourceImage.IsValid())
            {
                return sourceImage;
            }

            // The autorelease pool releases temporary native objects created during drawing when
            // the using block ends.
            using (new Foundation.NSAutoreleasePool())
            {
                CoreGraphics.CGRect rect = new CoreGraphics.CGRect(0f, 0f, sourceImage.Size.Width, sourceImage.Size.Height);
                CoreGraphics.CGSize size = rect.Size;
                CoreGraphics.CGSize imageSize = new CoreGraphics.CGSize(size.Width, size.Height);
                if (!imageSize.IsEmpty)
                {
                    // LockFocus makes the new image the current drawing target; every draw call
                    // until UnlockFocus goes into it.
                    nSImage = new AppKit.NSImage(imageSize);
                    nSImage.LockFocus();
                    sourceImage.DrawInRect(new CoreGraphics.CGRect(0f, 0f, imageSize.Width, imageSize.Height), new CoreGraphics.CGRect(0f, 0f, size.Width, size.Height), AppKit.NSCompositingOperation.SourceOver, 1f);
                    ThemeColor.LightGray.Set();
                    AppKit.NSBezierPath.StrokeRect(rect);
                    nSImage.UnlockFocus();
                }
            }

            return nSImage;
        }

        /// <summary>
        /// Clips to a rectangle with rounded corners and draws the source inside it at the same
        /// size. The path runs clockwise from the top edge, and each corner is a cubic curve whose
        /// two control points both sit on the rectangle's corner. For a 100x100 image with radius
        /// 10 it starts at (10,100), lines to (90,100), curves to (100,90), and so on round all
        /// four corners; radius 0 gives a plain rectangle.
        /// </summary>
        public static AppKit.NSImage GetCornerImage(AppKit.NSImage sourceImage, float radius)
        {
            AppKit.NSImage nSImage = null;
            if (!sourceImage.IsValid())
            {
                return sourceImage;
            }

            using (new Foundation.NSAutoreleasePool())
            {
                CoreGraphics.CGRect rect = new CoreGraphics.CGRect(0f, 0f, sourceImage.Size.Width, sourceImage.Size.Height);
                CoreGraphics.CGSize sourceSize = rect.Size;
                CoreGraphics.CGSize imageSize = new CoreGraphics.CGSize(sourceSize.Width, sourceSize.Height);
                if (!imageSize.IsEmpty)
                {
                    nSImage = new AppKit.NSImage(imageSize);
                    nSImage.LockFocus();
                    AppKit.NSBezierPath nSBezierPath = new AppKit.NSBezierPath();
                    nSBezierPath.MoveTo(new CoreGraphics.CGPoint(radius, rect.MaxY()));
                    nSBezierPath.LineTo(new CoreGraphics.CGPoint(rect.MaxX() - (System.nfloat)radius, rect.MaxY()));
                    CoreGraphics.CGPoint mMaxXMaxY = new CoreGraphics.CGPoint(rect.MaxX(), rect.MaxY());
                    nSBezierPath.CurveTo(new CoreGraphics.CGPoint(rect.MaxX(), rect.MaxY() - (System.nfloat)radius), mMaxXMaxY, mMaxXMaxY);
                    nSBezierPath.LineTo(new CoreGraphics.CGPoint(rect.MaxX(), rect.MinY() + (System.nfloat)radius));
                    CoreGraphics.CGPoint mMaxXMinY = new CoreGraphics.CGPoint(rect.MaxX(), rect.MinY());
                    nSBezierPath.CurveTo(new CoreGraphics.CGPoint(rect.MaxX() - (System.nfloat)radius, rect.MinY()), mMaxXMinY, mMaxXMinY);
                    nSBezierPath.LineTo(new CoreGraphics.CGPoint(rect.MinX() + (System.nfloat)radius, rect.MinY()));
                    CoreGraphics.CGPoint mMinXMinY = new CoreGraphics.CGPoint(rect.X, rect.Y);
                    nSBezierPath.CurveTo(new CoreGraphics.CGPoint(rect.MinX(), rect.MinY() + (System.nfloat)radius), mMinXMinY, mMinXMinY);
                    nSBezierPath.LineTo(new CoreGraphics.CGPoint(rect.MinX(), rect.MaxY() - (System.nfloat)radius));
                    CoreGraphics.CGPoint mMinXMaxY = new CoreGraphics.CGPoint(rect.MinX(), rect.MaxY());
                    nSBezierPath.CurveTo(new CoreGraphics.CGPoint(rect.MinX() + (System.nfloat)radius, rect.MaxY()), mMinXMaxY, mMinXMaxY);
                    nSBezierPath.ClosePath();
                    nSBezierPath.WindingRule = AppKit.NSWindingRule.EvenOdd;
                    nSBezierPath.AddClip();
                    sourceImage.DrawInRect(new CoreGraphics.CGRect(0f, 0f, imageSize.Width, imageSize.Height), new CoreGraphics.CGRect(0f, 0f, sourceSize.Width, sourceSize.Height), AppKit.NSCompositingOperation.SourceOver, 1f);
                    nSImage.UnlockFocus();
                    nSBezierPath.Stroke();
                    nSBezierPath.Dispose();
                }
            }

            return nSImage;
        }

        /// <summary>
        /// Rotates the image about its center by deg degrees. For deg in (0, 90] or (180, 270] the
        /// draw rectangle swaps width and height and is shifted so its center stays at the canvas
        /// center: a 200x100 image gives (50, -50, 100, 200). Other values up to 360, including 0
        /// and negatives, draw at the original size; above 360 the rectangle stays empty.
        /// </summary>
        public static AppKit.NSImage GetRotateImage(AppKit.NSImage image, float deg)
        {
            AppKit.NSImage nSImage = null;
            if (!image.IsValid())
            {
                return image;
            }

            try
            {
                CoreGraphics.CGSize size = image.Size;
                System.nfloat nWidth = size.Width;
                System.nfloat nHeight = size.Height;
                CoreGraphics.CGRect mImageDrawRect = CoreGraphics.CGRect.Empty;
                if (deg != 0f && deg <= 90f)
                {
                    mImageDrawRect = new CoreGraphics.CGRect((System.nfloat)0.5f * (nWidth - nHeight), (System.nfloat)0.5f * (nHeight - nWidth), nHeight, nWidth);
                }
                else if (deg <= 180f)
                {
                    mImageDrawRect = new CoreGraphics.CGRect(0f, 0f, nWidth, nHeight);
                }
                else if (deg <= 270f)
                {
                    mImageDrawRect = new CoreGraphics.CGRect((System.nfloat)0.5f * (nWidth - nHeight), (System.nfloat)0.5f * (nHeight - nWidth), nHeight, nWidth);
                }
                else if (deg <= 360f)
                {
                    mImageDrawRect = new CoreGraphics.CGRect(0f, 0f, nWidth, nHeight);
                }

                image.LockFocus();
                if (AppKit.NSGraphicsContext.CurrentContext != null)
                {
                    AppKit.NSGraphicsContext.CurrentContext.ImageInterpolation = AppKit.NSImageInterpolation.Medium;
                    AppKit.NSGraphicsContext.CurrentContext.ShouldAntialias = true;
                }
                image.UnlockFocus();
                nSImage = new NSImage(image.Size);
                nSImage.LockFocus();
                // Translate, rotate, translate back makes the rotation pivot on the canvas center
                // instead of the origin; Concat applies it to the current context, which is the
                // new image while it holds focus.
                NSAffineTransform nSTransform = new NSAffineTransform();
                nSTransform.Translate(0.5f * size.Width, 0.5f * size.Height);
                nSTransform.RotateByDegrees(deg);
                nSTransform.Translate(-0.5f * size.Width, -0.5f * size.Height);
                nSTransform.Concat();
                image.DrawInRect(mImageDrawRect, new CoreGraphics.CGRect(0f, 0f, size.Width, size.Height), AppKit.NSCompositingOperation.SourceOver, 1f);
                nSImage.UnlockFocus();
                // The canvas was created at the source size, but the reported Size is then set to
                // the draw rectangle, so a 90-degree turn of a 200x100 image reports 100x200.
                nSImage.Size = new CoreGraphics.CGSize(mImageDrawRect.Width, mImageDrawRect.Height);
            }
            catch (Exception exception)
            {
                // Errors are logged, and the method returns null or the partly built image.
                Log.Warning(exception, "tbCommon.GetRotateImage", new object[0]);
            }

            return nSImage;
        }

        /// <summary>
        /// Uses NSBezierPath's rounded-rectangle helper for the clip and strokes the outline in
        /// radiusColor. Representations()[0] throws on an image with no representations, and the
        /// catch turns that into returning the source.
        /// </summary>
        public static AppKit.NSImage GetCornerImage(AppKit.NSImage srcImage, float radius, AppKit.NSColor radiusColor)
        {
            AppKit.NSImage nSImage = null;
            if (!srcImage.IsValid())
            {
                return srcImage;
            }

            try
            {
                CoreGraphics.CGSize srcSize = srcImage.Size;
                var destSize = new CoreGraphics.CGSize(srcSize.Width, srcSize.Height);
                CoreGraphics.CGRect fromRect = new CoreGraphics.CGRect(CoreGraphics.CGPoint.Empty, srcImage.Size);
                AppKit.NSGraphicsContext mCurrentContext = null;
                // When the first representation is a bitmap, the canvas takes its pixel dimensions
                // rather than the point size: a 50x50-point image backed by 100x100 pixels gets a
                // 100x100 canvas with the source scaled up into it.
                AppKit.NSBitmapImageRep nSBitmap = srcImage.Representations()[0] as AppKit.NSBitmapImageRep;
                if (nSBitmap != null)
                {
                    destSize = new CoreGraphics.CGSize(nSBitmap.PixelsWide, nSBitmap.PixelsHigh);
                }
                else
                {
                    destSize = new CoreGraphics.CGSize(srcSize.Width, srcSize.Height);
                }

                if (!destSize.IsEmpty)
                {
                    nSImage = new AppKit.NSImage(destSize);
                    nSImage.LockFocus();
                    // The context is read after LockFocus, so it is the one drawing into the new
                    // image.
                    mCurrentContext = AppKit.NSGraphicsContext.CurrentContext;
                    if (mCurrentContext != null)
                    {
                        mCurrentContext.SaveGraphicsState();
                        mCurrentContext.ImageInterpolation = AppKit.NSImageInterpolation.Medium;
                        mCurrentContext.ShouldAntialias = true;
                    }
                    // The corner radius is in canvas units, so on a pixel-sized canvas it is
                    // measured in pixels.
                    AppKit.NSBezierPath bp = AppKit.NSBezierPath.FromRoundedRect(new CoreGraphics.CGRect(0f, 0f, destSize.Width, destSize.Height), radius, radius);
                    bp.WindingRule = AppKit.NSWindingRule.EvenOdd;
                    bp.AddClip();
                    srcImage.DrawInRect(new CoreGraphics.CGRect(0f, 0f, destSize.Width, destSize.Height), fromRect, AppKit.NSCompositingOperation.SourceOver, 1f);
                    radiusColor.Set();
                    bp.Stroke();
                    nSImage.UnlockFocus();
                    bp.Dispose();
                    if (mCurrentContext != null)
                    {
                        mCurrentContext.RestoreGraphicsState();
                    }
                }
            }
            catch (Exception)
            {
                nSImage = srcImage;
            }

            return nSImage;
        }

        /// <summary>
        /// Returns a square of side 2*radius holding the whole source scaled into it, clipped to a
        /// rounded rectangle whose corner radius is half the side, which makes the clip a circle,
        /// with a red outline. A radius of zero or less becomes half the shorter side: a 120x80
        /// source gives radius 40 and an 80x80 result, with the source squeezed horizontally
        /// because the aspect ratio is not kept.
        /// </summary>
        public static AppKit.NSImage GetRoundImage(AppKit.NSImage srcImage, float radius)
        {
            AppKit.NSImage nSImage = null;
            if (!srcImage.IsValid())
            {
                return srcImage;
            }

            try
            {
                CoreGraphics.CGSize size = srcImage.Size;
                CoreGraphics.CGSize destSize = new CoreGraphics.CGSize(size.Width, size.Height);
                // This is the context current before LockFocus, not the new image's; its state is
                // saved here, and its antialias value is put back after drawing.
                AppKit.NSGraphicsContext mCurrentContext = AppKit.NSGraphicsContext.CurrentContext;
                bool nOldAntialias = false;
                if (mCurrentContext != null)
                {
                    mCurrentContext.SaveGraphicsState();
                }

                if (radius <= 0f)
                {
                    radius = (float)(size.Width < size.Height ? size.Width : size.Height) / 2f;
                }

                destSize = new CoreGraphics.CGSize(radius * 2f, radius * 2f);
                nSImage = new AppKit.NSImage(destSize);

                nSImage.LockFocus();
                if (mCurrentContext != null)
                {
                    nOldAntialias = mCurrentContext.ShouldAntialias;
                    mCurrentContext.ImageInterpolation = AppKit.NSImageInterpolation.Medium;
                    mCurrentContext.ShouldAntialias = true;
                }
                CoreGraphics.CGRect fDestRect = CoreGraphics.CGRect.Empty;
                CoreGraphics.CGRect fFromRect = CoreGraphics.CGRect.Empty;
                AppKit.NSBezierPath bp = AppKit.NSBezierPath.FromRoundedRect(new CoreGraphics.CGRect(CoreGraphics.CGPoint.Empty, destSize), radius, radius);

                bp.WindingRule = AppKit.NSWindingRule.EvenOdd;
                bp.AddClip();
                fDestRect = new CoreGraphics.CGRect(0f, 0f, destSize.Width, destSize.Height);
                fFromRect = new CoreGraphics.CGRect(0f, 0f, size.Width, size.Height);
                srcImage.DrawInRect(fDestRect, fFromRect, AppKit.NSCompositingOperation.SourceOver, 1f);
                ThemeColor.RedColor.Set();
                bp.Stroke();

                nSImage.UnlockFocus();
                bp.Dispose();
                if (mCurrentContext != null)
                {
                    mCurrentContext.RestoreGraphicsState();
                    mCurrentContext.ShouldAntialias = nOldAntialias;
                }
            }
            catch
            {
                nSImage = srcImage;
            }

            return nSImage;
        }

        /// <summary>
        /// Scales the source into a 2*radius square, using the same default-radius rule as above;
        /// this overload sets no clip and draws no outline. When bgImage passes the validity check,
        /// the square is centered on a copy of the background and that background-sized image is
        /// returned instead.
        /// </summary>
        public static AppKit.NSImage GetRoundImage(AppKit.NSImage srcImage, float radius, AppKit.NSColor radiusColor, AppKit.NSImage bgImage)
        {
            AppKit.NSImage nSImage = null;
            if (!srcImage.IsValid())
            {
                return srcImage;
            }

            try
            {
                CoreGraphics.CGSize size = srcImage.Size;
                var destSize = new CoreGraphics.CGSize(size.Width, size.Height);
                AppKit.NSGraphicsContext context = null;
                bool nOldAntialias = false;
                if (radius <= 0f)
                {
                    radius = (float)(size.Width < size.Height ? size.Width : size.Height) / 2f;
                }

                destSize = new CoreGraphics.CGSize(radius * 2f, radius * 2f);
                nSImage = new AppKit.NSImage(destSize);

                nSImage.LockFocus();
                context = AppKit.NSGraphicsContext.CurrentContext;
                if (context != null)
                {
                    context.SaveGraphicsState();
                    nOldAntialias = context.ShouldAntialias;
                    context.ImageInterpolation = AppKit.NSImageInterpolation.Medium;
                    context.ShouldAntialias = true;
                }

                AppKit.NSBezierPath bp = new AppKit.NSBezierPath();
                CoreGraphics.CGRect fDestRect = CoreGraphics.CGRect.Empty;
                CoreGraphics.CGRect fFromRect = CoreGraphics.CGRect.Empty;

                fDestRect = new CoreGraphics.CGRect(0f, 0f, destSize.Width, destSize.Height);
                fFromRect = new CoreGraphics.CGRect(0f, 0f, size.Width, size.Height);
                srcImage.DrawInRect(fDestRect, fFromRect, AppKit.NSCompositingOperation.SourceOver, 1f);

                nSImage.UnlockFocus();
                bp.Dispose();

                if (!bgImage.Invalid())
                {
                    size = bgImage.Size;
                    NSImage mGroupImage = new NSImage(size);
                    mGroupImage.LockFocus();

                    fDestRect = new CoreGraphics.CGRect(0f, 0f, size.Width, size.Height);
                    fFromRect = new CoreGraphics.CGRect(0f, 0f, size.Width, size.Height);
                    bgImage.DrawInRect(fDestRect, fFromRect, AppKit.NSCompositingOperation.SourceOver, 1f);

                    // Centering: on a 100x100 background an 80x80 square gets origin (10,10), that
                    // is (bgWidth - side) / 2 on each axis.
                    fDestRect = new CoreGraphics.CGRect((size.Width - destSize.Width) / 2, (size.Height - destSize.Height) / 2, destSize.Width, destSize.Height).ToInt();
                    fFromRect = new CoreGraphics.CGRect(0f, 0f, destSize.Width, destSize.Height);
                    nSImage.DrawInRect(fDestRect, fFromRect, AppKit.NSCompositingOperation.SourceOver, 1f);
                    mGroupImage.UnlockFocus();
                    nSImage = mGroupImage;
                }

                if (context != null)
                {
                    context.RestoreGraphicsState();
                    context.ShouldAntialias = nOldAntialias;
                }
            }
            catch
            {
                nSImage = srcImage;
            }

            return nSImage;
        }

        /// <summary>
        /// Shorthand for a 40x40 circle (radius 20) with a light gray outline.
        /// </summary>
        public static NSImage GetRoundImage(AppKit.NSImage sourceImage, bool grayIcon = false)
        {
            return GetRoundImage(sourceImage, 20f, NSColor.LightGray, grayIcon);
        }

        /// <summary>
        /// Clips to a full circle centered at (radius, radius) and draws the source scaled into the
        /// 2*radius square; a non-positive radius again becomes half the shorter side. The outline
        /// is drawn only when radiusColor is non-null. When grayIcon is set, the circle is filled
        /// with gray at 0.6 alpha over the picture.
        /// </summary>
        public static NSImage GetRoundImage(AppKit.NSImage sourceImage, float radius, AppKit.NSColor radiusColor, bool grayIcon = false)
        {
            NSImage nSImage = null;
            if (!sourceImage.IsValid())
            {
                return sourceImage;
            }

            try
            {
                CoreGraphics.CGSize size = sourceImage.Size;
                CoreGraphics.CGSize destSize = new CoreGraphics.CGSize(size.Width, size.Height);
                if (radius <= 0f)
                {
                    radius = (float)(size.Width > size.Height ? size.Height : size.Width) / 2f;
                }

                destSize = new CoreGraphics.CGSize(radius * 2f, radius * 2f);

                if (!destSize.IsEmpty)
                {
                    bool nOldAntialias = false;
                    nSImage = new AppKit.NSImage(destSize);

                    nSImage.LockFocus();
                    AppKit.NSGraphicsContext context = AppKit.NSGraphicsContext.CurrentContext;
                    if (context != null)
                    {
                        context.SaveGraphicsState();
                        nOldAntialias = context.ShouldAntialias;
                        context.ImageInterpolation = AppKit.NSImageInterpolation.Medium;
                        context.ShouldAntialias = true;
                    }

                    AppKit.NSBezierPath bp = new AppKit.NSBezierPath();
                    bp.AppendPathWithArc(new CoreGraphics.CGPoint(radius, radius), radius, 0f, 360f);
                    bp.WindingRule = AppKit.NSWindingRule.EvenOdd;
                    bp.AddClip();

                    sourceImage.DrawInRect(new CoreGraphics.CGRect(0f, 0f, destSize.Width, destSize.Height), new CoreGraphics.CGRect(0f, 0f, size.Width, size.Height), AppKit.NSCompositingOperation.SourceOver, 1f);
                    if (radiusColor != null)
                    {
                        radiusColor.Set();
                        bp.Stroke();
                    }

                    if (grayIcon)
                    {
                        ThemeColor.FromRgba(115, 115, 115, 0.6f).Set();
                        bp.Fill();
                    }

                    nSImage.UnlockFocus();
                    bp.Dispose();
                    if (context != null)
                    {
                        context.RestoreGraphicsState();
                        context.ShouldAntialias = nOldAntialias;
                    }
                }
            }
            catch (Exception)
            {
                nSImage = sourceImage;
            }

            return nSImage;
        }

        /// <summary>
        /// The corner radius is given relative to a 42-unit-wide reference and multiplied by canvas
        /// width / 42: with an 84-pixel-wide bitmap and radius 4, the factor is 2 and the corner
        /// radius 8. The canvas uses pixel dimensions when the first representation is a bitmap. An
        /// empty size returns null.
        /// </summary>
        public static NSImage GetRadiusImage(AppKit.NSImage sourceImage, float radius, AppKit.NSColor radiusColor)
        {
            AppKit.NSImage nSImage = null;
            if (!sourceImage.IsValid())
            {
                return sourceImage;
            }

            try
            {
                System.nfloat devider = sourceImage.Size.Width / 42;
                CoreGraphics.CGSize size = sourceImage.Size;
                CoreGraphics.CGSize destSize = new CoreGraphics.CGSize(size.Width, size.Height);
                AppKit.NSGraphicsContext context = null;

                AppKit.NSBitmapImageRep nSBitmap = sourceImage.Representations()[0] as AppKit.NSBitmapImageRep;
                if (nSBitmap != null)
                {
                    destSize = new CoreGraphics.CGSize(nSBitmap.PixelsWide, nSBitmap.PixelsHigh);
                }
                else
                {
                    destSize = new CoreGraphics.CGSize(size.Width, size.Height);
                }

                if (!destSize.IsEmpty)
                {
                    nSImage = new AppKit.NSImage(destSize);
                    // The factor is recomputed from the final canvas width, replacing the
                    // point-based value computed first.
                    devider = destSize.Width / 42;
                    nSImage.LockFocus();
                    context = AppKit.NSGraphicsContext.CurrentContext;
                    if (context != null)
                    {
                        context.SaveGraphicsState();
                        context.ImageInterpolation = AppKit.NSImageInterpolation.Medium;
                        context.ShouldAntialias = true;
                    }

                    CoreGraphics.CGRect fRect = new CoreGraphics.CGRect(0f, 0f, destSize.Width, destSize.Height);

                    AppKit.NSBezierPath bp = new NSBezierPath();
                    bp.AppendPathWithRoundedRect(fRect, radius * devider, radius * devider);
                    bp.WindingRule = AppKit.NSWindingRule.EvenOdd;
                    bp.AddClip();


                    sourceImage.DrawInRect(new CoreGraphics.CGRect(0f, 0f, destSize.Width, destSize.Height), new CoreGraphics.CGRect(0f, 0f, size.Width, size.Height), AppKit.NSCompositingOperation.SourceOver, 1f);
                    radiusColor.Set();
                    bp.Stroke();
                    nSImage.UnlockFocus();
                    bp.Dispose();
                }
                if (context != null)
                {
                    context.RestoreGraphicsState();
                }
            }
            catch (Exception)
            {
                nSImage = sourceImage;
            }

            return nSImage;
        }

        /// <summary>
        /// Text attributes for the badge: the given color and font with centered paragraph
        /// alignment.
        /// </summary>
        private static NSMutableDictionary getTextAttrible(NSObject textColor, NSObject font)
        {
            NSMutableDictionary nSMutableDictionary = new NSMutableDictionary();
            AppKit.NSMutableParagraphStyle nSMutableParagraphStyle = new AppKit.NSMutableParagraphStyle();
            nSMutableParagraphStyle.Alignment = AppKit.NSTextAlignment.Center;
            nSMutableDictionary.SetValueForKey(textColor, AppKit.NSStringAttributeKey.ForegroundColor);
            nSMutableDictionary.SetValueForKey(font, AppKit.NSStringAttributeKey.Font);
            nSMutableDictionary.SetValueForKey(nSMutableParagraphStyle, AppKit.NSStringAttributeKey.ParagraphStyle);
            return nSMutableDictionary;
        }

        /// <summary>
        /// Draws the background at its own size and writes tipCount centered on it. Counts above 99
        /// show as "99"; counts above 10 use a 10-point font and the rest 11-point, so 10 itself is
        /// 11-point: 5 gives "5" at 11pt, 42 gives "42" at 10pt, 150 gives "99" at 10pt. Returns
        /// null if the background fails IsValid.
        /// </summary>
        public static AppKit.NSImage GetTipCountImage(AppKit.NSImage backgroupImage, int tipCount, AppKit.NSColor textColor)
        {
            AppKit.NSImage nSImage = null;
            using (new Foundation.NSAutoreleasePool())
            {
                try
                {
                    AppKit.NSImage image = backgroupImage;
                    if (image.IsValid())
                    {
                        CoreGraphics.CGSize size = image.Size;
                        Foundation.NSMutableDictionary nSMutableDictionary = null;
                        Foundation.NSDictionary nDictionary = null;
                        CoreGraphics.CGRect fFromRect = CoreGraphics.CGRect.Empty;
                        CoreGraphics.CGRect fDestRect = CoreGraphics.CGRect.Empty;
                        nSImage = new AppKit.NSImage(size);
                        nSImage.LockFocus();
                        fDestRect = new CoreGraphics.CGRect(0f, 0f, size.Width, size.Height);
                        fFromRect = new CoreGraphics.CGRect(0f, 0f, size.Width, size.Height);
                        image.Draw(fFromRect, fDestRect, AppKit.NSCompositingOperation.SourceOver, 1f, true, nDictionary);
                        nSMutableDictionary = getTextAttrible(textColor, ThemeFont.SystemFontOfSize(tipCount > 10 ? 10f : 11f));
                        Foundation.NSString nSTipContent = new Foundation.NSString(tipCount > 99 ? "99" : tipCount.ToString());
                        CoreGraphics.CGSize nSstrSize = nSTipContent.StringSize(nSMutableDictionary);
                        // Centering uses the measured string size: on a 20x20 background a 12x14
                        // string is drawn from (4, 3).
                        CoreGraphics.CGPoint fPoint = new CoreGraphics.CGPoint(fFromRect.X + (size.Width - nSstrSize.Width) / 2, fFromRect.Y + (size.Height - nSstrSize.Height) / 2);
                        nSTipContent.DrawString(fPoint, nSMutableDictionary);
                        nSImage.UnlockFocus();
                        nSTipContent.Dispose();
                        if (nSMutableDictionary != null)
                        {
                            nSMutableDictionary.Dispose();
                        }

                        if (nDictionary != null)
                        {
                            nDictionary.Dispose();
                        }

                        // image is always the caller's backgroupImage here, so the caller's
                        // background is never disposed.
                        if (image != null && image != backgroupImage)
                        {
                            image.Dispose();
                        }

                        nDictionary = null;
                        image = null;
                        nSMutableDictionary = null;
                    }
                }
                catch (Exception exception)
                {
                    Log.Warning(exception, "TBTableViewDataSourceForDevice.getTipCountImage", new object[0]);
                }
            }

            return nSImage;
        }

        /// <summary>
        /// Draws the same badge on the bundled number-tip.png with white text and passes the text
        /// origin through ToInt. The loaded resource image is disposed after drawing.
        /// </summary>
        public static AppKit.NSImage GetTipCountImage(int tipCount)
        {
            AppKit.NSImage nSImage = null;

            using (new Foundation.NSAutoreleasePool())
            {
                try
                {
                    AppKit.NSImage tipImage = ResourcesHelper.GetImage("number-tip.png");
                    if (tipImage.IsValid())
                    {
                        CoreGraphics.CGSize size = tipImage.Size;
                        Foundation.NSMutableDictionary nSMutableDictionary = null;
                        Foundation.NSDictionary nDictionary = null;
                        CoreGraphics.CGRect fFromRect = CoreGraphics.CGRect.Empty;
                        CoreGraphics.CGRect fDestRect = CoreGraphics.CGRect.Empty;
                        nSImage = new AppKit.NSImage(size);
                        nSImage.LockFocus();
                        fDestRect = new CoreGraphics.CGRect(0f, 0f, size.Width, size.Height);
                        fFromRect = new CoreGraphics.CGRect(0f, 0f, size.Width, size.Height);
                        tipImage.Draw(fFromRect, fDestRect, AppKit.NSCompositingOperation.SourceOver, 1f, true, nDictionary);
                        nSMutableDictionary = getTextAttrible(AppKit.NSColor.White, ThemeFont.SystemFontOfSize(tipCount > 10 ? 10f : 11f));
                        Foundation.NSString nSTipContent = new Foundation.NSString(tipCount > 99 ? "99" : tipCount.ToString());
                        CoreGraphics.CGSize nSstrSize = nSTipContent.StringSize(nSMutableDictionary);
                        CoreGraphics.CGPoint fPoint = new CoreGraphics.CGPoint(fFromRect.X + (size.Width - nSstrSize.Width) / 2, fFromRect.Y + (size.Height - nSstrSize.Height) / 2).ToInt();
                        nSTipContent.DrawString(fPoint, nSMutableDictionary);
                        nSImage.UnlockFocus();
                        nSTipContent.Dispose();
                        if (nSMutableDictionary != null)
                        {
                            nSMutableDictionary.Dispose();
                        }

                        if (nDictionary != null)
                        {
                            nDictionary.Dispose();
                        }

                        if (tipImage != null)
                        {
                            tipImage.Dispose();
                        }

                        nDictionary = null;
                        tipImage = null;
                        nSMutableDictionary = null;
                    }
                }
                catch (Exception exception)
                {
                    Log.Warning(exception, "TBTableViewDataSourceForDevice.getTipCountImage", new object[0]);
                }
            }

            return nSImage;
        }

        /// <summary>
        /// Input that is empty or 10 characters or fewer returns null. Invalid Base64 throws
        /// FormatException, which is logged and also yields null. InvokeOnMainThread blocks until
        /// the delegate has run on the main thread, so img is set before the method returns; an
        /// image failing the validity check becomes null.
        /// </summary>
        public static AppKit.NSImage Base64ConvertToNSImage(string strValue)
        {
            AppKit.NSImage img = null;

            try
            {
                if (!strValue.IsEmpty() && strValue.Length > 10)
                {
                    byte[] arrImage = Convert.FromBase64String(strValue);
                    if (arrImage != null && arrImage.Length > 0)
                    {
                        NSData nsData = NSData.FromArray(arrImage);
                        _invoker.InvokeOnMainThread(() =>
                        {
                            img = nsData.GetNSImage("Base64ConvertToNSImage");
                            if (img.Invalid())
                            {
                                img = null;
                            }
                        });
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "AirHelper.ConvertToImage", new object[0]);
            }

            return img;
        }
        /// <summary>
        /// A plain NSObject kept only to reach InvokeOnMainThread from static code.
        /// </summary>
        static NSObject _invoker = new NSObject();
    }
}
