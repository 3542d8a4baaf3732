/*
 * Draws a window title band from bitmap resources: an optional left bar image is cut into top,
 * bottom and middle pieces, an optional title background image is cut into left, right and middle
 * pieces, and a logo can be centered over the band. On top of that it lays out a title, an
 * optional subtitle line and an optional TitleImage by TitleAlignment and MinLeftWidth, then may
 * draw a one-point border line. DrawRect hands off to drawRect, which records where TitleImage
 * landed in _titleImageRect. MouseMoved reads that rect, using a tracking area rebuilt in
 * UpdateTrackingAreas, and raises MouseEnterTitleImage. Text attribute dictionaries are built on
 * the first title draw and then reused.
 */
using System;
using AppKit;
using CoreGraphics;
using Foundation;
using Serilog;

namespace GarroVik
{
    [Register("TBTitleView")]
    public class TBTitleView: tbStandWindowButtonView
    {
        /// <summary>
        /// When true, drawRect paints the left bar from LeftMenubarImage and the title bar then
        /// starts that image's width less one point from the left.
        /// </summary>
        private bool drawLeftBar = true;

        public bool DrawLeftBar
        {
            get { return drawLeftBar; }
            set { drawLeftBar = value; }
        }
        /// <summary>
        /// Honored only when the title background was drawn, because the logo is placed using that
        /// image's height.
        /// </summary>
        private bool drawGarroVikLogo = true;

        public bool DrawGarroVikLogo
        {
            get { return drawGarroVikLogo; }
            set { drawGarroVikLogo = value; }
        }
        /// <summary>
        /// When false no title background image is loaded, which also suppresses the logo.
        /// </summary>
        private bool drawTitleBar = true;

        public bool DrawTitleBar
        {
            get { return drawTitleBar; }
            set { drawTitleBar = value; }
        }
        /// <summary>
        /// Each image name is resolved through ResourcesHelper.GetImage every time that piece is
        /// drawn.
        /// </summary>
        private string titleBackgroundImage = "top.tiff";

        public string TitleBackgroundImage
        {
            get { return titleBackgroundImage; }
            set { titleBackgroundImage = value; }
        }
        private string titleLogoImage = "title-garrovik.tiff";

        public string TitleLogoImage
        {
            get { return titleLogoImage; }
            set { titleLogoImage = value; }
        }
        private string leftMenubarImage = "left.tiff";

        public string LeftMenubarImage
        {
            get { return leftMenubarImage; }
            set { leftMenubarImage = value; }
        }
        public string Title { get; set; }
        public NSFont TitleFont { get; set; }
        public NSColor TitleColor { get; set; }
        public NSImage TitleImage { get; set; }
        /// <summary>
        /// Horizontal margin kept clear of the title: on both sides for centered text, on the left
        /// for left-aligned text, and on the right for right-aligned text that fits.
        /// </summary>
        public nfloat MinLeftWidth { get; set; }
        /// <summary>
        /// Added to the y of the left bar's top cap and of every title bar piece, offsetting them
        /// along y by this many points.
        /// </summary>
        public System.nfloat TitleSplitHeight = 1;
        /// <summary>
        /// Added to the y of both text lines, but not to TitleImage, which stays centered in the
        /// band.
        /// </summary>
        private nfloat titleTopOffset = 0;

        public nfloat TitleTopOffset
        {
            get { return titleTopOffset; }
            set { titleTopOffset = value; }
        }
        public string SubTitle { get; set; }
        public NSFont SubTitleFont { get; set; } = NSFont.SystemFontOfSize(11);
        public NSColor SubTitleColor { get; set; } = ThemeColor.SilverColor;
        /// <summary>
        /// Gap between the subtitle and title lines, counted when centering the two-line block.
        /// </summary>
        public System.nfloat SubTitleSplitHeight = 1;
        public NSTextAlignment TitleAlignment { get; set; }
        public DrawLineBorder_Enum DrawLineBorder { get; set; }
        public NSColor LineColor { get; set; }

        /// <summary>
        /// Stays empty until a TitleImage has been drawn; MouseMoved raises nothing while it is
        /// empty.
        /// </summary>
        private CGRect _titleImageRect = CGRect.Empty;
        public TBTitleView()
        {

        }
        /// <summary>
        /// Sets TitleHeight and StandWindowButtons on the base view; a titleHeight of 0 makes
        /// drawRect use the background image's own height. Unlike the parameterless constructor,
        /// this one sets TitleAlignment to Center.
        /// </summary>
        public TBTitleView(CoreGraphics.CGSize size, int titleHeight, StandWindowButtonEnum standWindowButton = StandWindowButtonEnum.None)
        {
            this.TitleHeight = titleHeight;
            this.TitleAlignment = NSTextAlignment.Center;
            SetFrameSize(size);
            AutoresizingMask = NSViewResizingMask.WidthSizable | NSViewResizingMask.HeightSizable;
            StandWindowButtons = standWindowButton;
        }

        /// <summary>
        /// Used when the view comes from a native handle, so the alignment and sizing set by the
        /// other constructor are not applied.
        /// </summary>
        public TBTitleView(IntPtr handle)
    : base(handle)
        {
        }

        /// <summary>
        /// Builds a text attribute dictionary with the given color, font and alignment, adding a
        /// single underline when asked; on an exception it logs and returns whatever had been
        /// added.
        /// </summary>
        NSMutableDictionary getTextAttrible(NSObject textColor, NSObject font, NSTextAlignment alignment, bool underLine = false)
        {
            var attributes = new NSMutableDictionary();
            try
            {
                var textStyle = new NSMutableParagraphStyle
                {
                    Alignment = alignment
                };
                attributes.SetValueForKey(textColor, NSStringAttributeKey.ForegroundColor);
                attributes.SetValueForKey(font, NSStringAttributeKey.Font);
                attributes.SetValueForKey(textStyle, NSStringAttributeKey.ParagraphStyle);
                if (underLine)
                {
                    attributes.SetValueForKey(new NSNumber(1), NSStringAttributeKey.UnderlineStyle);
                }
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "TBTitleView.getTextAttrible");
            }
            return attributes;
        }

        private NSTrackingArea trackingArea;

        /// <summary>
        /// Created lazily from the current Bounds on first read, so setting it to null makes the
        /// next read build a new one.
        /// </summary>
        NSTrackingArea TrackingArea
        {
            get
            {
                if (trackingArea == null)
                {
                    trackingArea = new NSTrackingArea(Bounds, NSTrackingAreaOptions.MouseEnteredAndExited |
                                   NSTrackingAreaOptions.MouseMoved |
                                   NSTrackingAreaOptions.ActiveAlways |
                                   NSTrackingAreaOptions.InVisibleRect, this, null);
                }

                return trackingArea;
            }
            set
            {
                trackingArea = value;
            }
        }
        /// <summary>
        /// Order matters: the current area is removed while still held, the field is cleared, and
        /// the getter then builds a fresh area that is added.
        /// </summary>
        public override void UpdateTrackingAreas()
        {
            base.UpdateTrackingAreas();
            this.RemoveTrackingArea(TrackingArea);
            TrackingArea = null;
            AddTrackingArea(TrackingArea);

        }
        /// <summary>
        /// Raises the event on every mouse move, not only on crossings, passing whether the pointer
        /// is inside the last drawn TitleImage rect.
        /// </summary>
        public override void MouseMoved(NSEvent theEvent)
        {
            base.MouseMoved(theEvent);
            if (!_titleImageRect.IsEmpty)
            {
                var inside = IsMouseInRect(theEvent.LocationInWindow, _titleImageRect);
                this.MouseEnterTitleImage?.Invoke(this, inside);
            }
        }

        /// <summary>
        /// The bool argument is true while the pointer is over the drawn title image.
        /// </summary>
        public EventHandler<bool> MouseEnterTitleImage;

        public CoreGraphics.CGRect TitleImageRect
        {
            get { return _titleImageRect; }
        }

        NSMutableDictionary _titleAttr, _subTitleAttr;
        /// <summary>
        /// Off the main thread the drawing is queued onto the main thread and this call returns
        /// without drawing; on the main thread it draws inside an autorelease pool.
        /// </summary>
        public override void DrawRect(CoreGraphics.CGRect dirtyRect)
        {
            if (!NSThread.IsMain)
            {
                BeginInvokeOnMainThread(() =>
                {
                    drawRect(dirtyRect);
                });
                return;
            }
            using (var pool = new Foundation.NSAutoreleasePool())
            {
                drawRect(dirtyRect);
            }
        }
        void drawRect(CoreGraphics.CGRect dirtyRect)
        {
            try
            {
                var rect = Bounds;
                // With a positive CornerRadius, everything drawn below is clipped to a rounded
                // rectangle of the bounds.
                if (CornerRadius > 0.0f)
                {
                    var path = NSBezierPath
                        .FromRoundedRect(rect, CornerRadius, CornerRadius);
                    path.AddClip();
                }

                NSGraphicsContext graphicsInfo = NSGraphicsContext.CurrentContext;
                if (graphicsInfo != null)
                {
                    graphicsInfo.ImageInterpolation = NSImageInterpolation.Medium;
                    graphicsInfo.ShouldAntialias = true;
                }
                var toRect = CoreGraphics.CGRect.Empty;
                var fromRect = CoreGraphics.CGRect.Empty;
                nfloat leftMenuBarWidth = 0;

                if (BackgroundColor != null)
                {
                    // Let's first fill the background so we establish the correct drawing size
                    BackgroundColor.Set();
                    NSBezierPath.FillRect(this.Bounds);
                }

                // Supplies the Top, Bottom, Left and Right slice sizes used to cut both bitmaps;
                // the caps keep their size and only the middle pieces are stretched.
                var helper = new SplitHelper("10,10,60,10");
                if (DrawLeftBar)
                {
                    var staticImage = ResourcesHelper.GetImage(LeftMenubarImage);

                    // Top cap: the top rows of the image, placed at the top of the view. With a
                    // view height of 500, Top 10 and TitleSplitHeight 1 it lands at y 491 with
                    // height 10.
                    if (helper.Top > 0)
                    {
                        toRect = new CGRect(-1, rect.Height - helper.Top + TitleSplitHeight, staticImage.Size.Width, helper.Top);
                        fromRect = new CGRect(0, staticImage.Size.Height - helper.Top, staticImage.Size.Width, helper.Top);
                        staticImage.DrawInRect(toRect, fromRect, NSCompositingOperation.Highlight, 1);
                    }
                    if (helper.Bottom > 0)
                    {
                        toRect = new CGRect(-1, -1, staticImage.Size.Width, helper.Bottom);
                        fromRect = new CGRect(0, 0, staticImage.Size.Width, helper.Bottom);
                        staticImage.DrawInRect(toRect, fromRect, NSCompositingOperation.Highlight, 1);
                    }
                    // Middle piece: the image rows between the caps, stretched over the view
                    // height less both caps plus 2 points, so it overlaps the caps.
                    toRect = new CGRect(-1, helper.Bottom - TitleSplitHeight, staticImage.Size.Width, rect.Height - helper.Top - helper.Bottom + 2);
                    fromRect = new CGRect(0, helper.Bottom, staticImage.Size.Width, staticImage.Size.Height - helper.Top - helper.Bottom);
                    staticImage.DrawInRect(toRect, fromRect, NSCompositingOperation.Highlight, 1);
                    // The bar is drawn at x -1, so one column lies outside the view; the remaining
                    // width is where the title bar begins.
                    leftMenuBarWidth = staticImage.Size.Width - 1;
                    staticImage.DisposeEx();
                }

                NSImage img = null;
                var titleHeight = (nfloat)TitleHeight;
                if (DrawTitleBar)
                {
                    img = ResourcesHelper.GetImage(TitleBackgroundImage);
                    // A TitleHeight of 0 falls back to the background image's natural height.
                    titleHeight = TitleHeight == 0 ? img.Size.Height : TitleHeight;
                    if (helper.Left > 0)
                    {
                        // All three pieces span titleHeight, so the image is stretched vertically
                        // whenever titleHeight differs from its own height.
                        toRect = new CGRect(leftMenuBarWidth, rect.Height - titleHeight + TitleSplitHeight, helper.Left, titleHeight);
                        fromRect = new CGRect(0, 0, helper.Left, img.Size.Height);
                        img.DrawInRect(toRect, fromRect, NSCompositingOperation.Highlight, 1);
                    }
                    if (helper.Right > 0)
                    {
                        // The right cap starts one point past Width - Right, so it reaches one
                        // point beyond the right edge.
                        toRect = new CGRect(rect.Width - helper.Right + 1, rect.Height - titleHeight + TitleSplitHeight, helper.Right, titleHeight);
                        fromRect = new CGRect(img.Size.Width - helper.Right, 0, helper.Right, img.Size.Height);
                        img.DrawInRect(toRect, fromRect, NSCompositingOperation.Highlight, 1);
                    }

                    // The middle covers the width between the caps plus one point, stretched from
                    // the image's middle columns.
                    toRect = new CGRect(leftMenuBarWidth + helper.Left, rect.Height - titleHeight + TitleSplitHeight, rect.Width - helper.Left - helper.Right - leftMenuBarWidth + 1, titleHeight);
                    fromRect = new CGRect(helper.Left, 0, img.Size.Width - helper.Left - helper.Right, img.Size.Height);
                    img.DrawInRect(toRect, fromRect, NSCompositingOperation.Highlight, 1);
                }

               

                // img is non-null only when DrawTitleBar loaded it above.
                if (DrawGarroVikLogo && img is not null )
                {
                    var image = ResourcesHelper.GetImage(TitleLogoImage);
                    // Vertical base for the logo: the view height minus the image height, moved by
                    // half the difference when TitleHeight is set. Example: view height 400, image
                    // height 40, TitleHeight 60 gives 400 - 40 - 10 = 350, and the logo is then
                    // centered within the next 40 points.
                    var hh =rect.Height - img.Size.Height 
                        -(TitleHeight>0?(TitleHeight - img.Size.Height) / 2:0);
                    // Horizontally the logo is centered in the width to the right of the left bar.
                    toRect = new CGRect(leftMenuBarWidth + (rect.Width - leftMenuBarWidth - image.Size.Width) / 2, hh + (img.Size.Height - image.Size.Height) / 2, image.Size.Width, image.Size.Height).ToInt();
                    fromRect = new CGRect(0, 0, image.Size.Width, image.Size.Height);
                    image.DrawInRect(toRect, fromRect, NSCompositingOperation.Highlight, 1);
                    image.DisposeEx();
                }

                img.DisposeEx();

                if (Title.IsNotEmpty())
                {

                    // Missing TitleColor or TitleFont are filled with theme defaults, which are
                    // written back to the properties.
                    if (TitleColor == null)
                    {
                        TitleColor = ThemeColor.BlackTextColor;
                    }
                    if (TitleFont == null)
                    {
                        TitleFont = ThemeFont.SystemFontSmall;
                    }

                    // Built once and reused, so TitleColor or TitleFont changes after the first
                    // title draw do not reach it; this overload centers the text and truncates its
                    // tail.
                    if (_titleAttr == null)
                    {
                        _titleAttr = getTextAttrible(TitleColor, TitleFont, false);
                    }
                    var title = new NSString(Title);
                    var titleSize = title.StringSize(_titleAttr);
                    CoreGraphics.CGPoint titlePoint = CGPoint.Empty;
                    var hh = rect.Height - titleHeight;
                    // Single line: the title is centered vertically in the band, then moved by
                    // TitleTopOffset.
                    var titleY = hh + (titleHeight - titleSize.Height) / 2 + TitleTopOffset;
                    // Width reserved for TitleImage, including a 4-point gap after it.
                    var imageWidth = TitleImage.IsValid() ? TitleImage.Size.Width + 4 : 0;
                    // x where TitleImage will be drawn; 0 means none chosen yet.
                    nfloat x2 = 0f;
                    if (SubTitle.IsNotEmpty())
                    {
                        if (_subTitleAttr == null)
                        {
                            _subTitleAttr = getTextAttrible(SubTitleColor, SubTitleFont, false);
                        }
                        var titleLine2 = new NSString(SubTitle);
                        var titleLine2Size = titleLine2.StringSize(_subTitleAttr);
                        // Two lines: subtitle, split and title are centered as one block. Example:
                        // band 60, title 16, subtitle 14, split 1 puts the subtitle at hh + 14.5
                        // and then the title at hh + 29.5.
                        titleY = hh + (titleHeight - titleSize.Height - titleLine2Size.Height - SubTitleSplitHeight) / 2
                            + TitleTopOffset;
                        if (TitleAlignment == NSTextAlignment.Center)
                        {
                            titlePoint = new CoreGraphics.CGPoint((Bounds.Width - titleLine2Size.Width - imageWidth) / 2 + imageWidth, titleY);
                        }
                        else if (TitleAlignment == NSTextAlignment.Left)
                        {
                            titlePoint = new CoreGraphics.CGPoint(10 + imageWidth, titleY);
                        }
                        else
                        {
                            // Any alignment other than Center or Left places the subtitle 100
                            // points in from the right edge.
                            titlePoint = new CoreGraphics.CGPoint(Bounds.Width - titleLine2Size.Width - 100, titleY);
                        }
                        titleLine2.DrawString(titlePoint.ToInt(), _subTitleAttr);
                        titleLine2.Dispose();
                        // Records the image slot left of the subtitle; the title may move it
                        // further left below.
                        x2 = titlePoint.X - imageWidth;

                        titleY = titleY + titleLine2Size.Height + SubTitleSplitHeight;
                    }
                    var r = CoreGraphics.CGRect.Empty;
                    if (TitleAlignment == NSTextAlignment.Center)
                    {
                        // A centered title that does not fit between the MinLeftWidth margins gets
                        // all the remaining width and relies on the tail truncation in _titleAttr.
                        if (titleSize.Width + imageWidth > Bounds.Width - MinLeftWidth * 2)
                        {
                            r = new CoreGraphics.CGRect(MinLeftWidth + imageWidth, titleY, this.Bounds.Width - MinLeftWidth * 2 - imageWidth, titleSize.Height);
                        }
                        else
                        {
                            // A title that fits is centered together with the image slot to its
                            // left.
                            r = new CoreGraphics.CGRect((Bounds.Width - titleSize.Width - imageWidth) / 2 + imageWidth, titleY, titleSize.Width, titleSize.Height);
                        }

                    }
                    else if (TitleAlignment == NSTextAlignment.Left)
                    {
                        if (titleSize.Width + imageWidth > this.Bounds.Width - MinLeftWidth)
                        {
                            r = new CoreGraphics.CGRect(MinLeftWidth + imageWidth, titleY, this.Bounds.Width - MinLeftWidth - imageWidth, titleSize.Height);
                        }
                        else
                        {
                            r = new CoreGraphics.CGRect(MinLeftWidth + imageWidth, titleY, titleSize.Width, titleSize.Height);
                        }

                    }
                    else
                    {

                        if (titleSize.Width + imageWidth > this.Bounds.Width - MinLeftWidth)
                        {
                            r = new CoreGraphics.CGRect(MinLeftWidth + imageWidth, titleY, this.Bounds.Width - MinLeftWidth - imageWidth, titleSize.Height);
                        }
                        else
                        {

                            // A right-aligned title that fits ends MinLeftWidth before the right
                            // edge.
                            r = new CoreGraphics.CGRect(this.Bounds.Width - MinLeftWidth - titleSize.Width, titleY, titleSize.Width, titleSize.Height);
                        }
                    }
                    title.DrawString(r, _titleAttr);
                    title.Dispose();
                    // TitleImage is anchored left of whichever text line starts further left.
                    // Example: subtitle at 120, title at 100, imageWidth 20: x2 is first 100, then
                    // 100 > 80 moves it to 80.
                    if (x2 > r.X - imageWidth || x2 == 0)
                    {
                        x2 = r.X - imageWidth;
                    }
                    if (TitleImage.IsValid())
                    {
                        var staticImageSize = TitleImage.Size;
                        // The image is centered in the band without TitleTopOffset, and its drawn
                        // rect is stored for MouseMoved hit tests.
                        titleY = hh + (titleHeight - TitleImage.Size.Height) / 2;
                        TitleImage.Draw(new CoreGraphics.CGPoint(x2, titleY).ToInt(),
                                       new CoreGraphics.CGRect(CoreGraphics.CGPoint.Empty, staticImageSize),
                                       NSCompositingOperation.SourceOver, 1);
                        _titleImageRect = new CGRect(new CGPoint(x2, titleY).ToInt(), staticImageSize);
                    }
                }
                // DrawLineBorder is read as flags; only Bottom draws anything here, a one-point
                // line at Frame height minus titleHeight plus 1.
                if (DrawLineBorder > 0)
                {
                    var v = this.Frame;

                    // LineColor falls back to the theme line color and keeps it afterwards.
                    if (LineColor == null)
                    {
                        LineColor = ThemeColor.LineColor;
                    }
                    LineColor.Set();
                    if (DrawLineBorder.Contains(DrawLineBorder_Enum.Bottom))
                    {
                        NSBezierPath.FillRect(new CoreGraphics.CGRect(0, v.Height - titleHeight + 1, v.Width, 1));
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "TBTitleView.DrawRect");
            }

        }
        /// <summary>
        /// Attributes for the title and subtitle: a centered, tail-truncating paragraph style with
        /// the given color and font, plus an optional single underline; on an exception it logs and
        /// returns what was set.
        /// </summary>
        NSMutableDictionary getTextAttrible(NSObject textColor, NSFont textFont, bool underline)
        {
            var attributes = new NSMutableDictionary();
            try
            {
                var textStyle = new NSMutableParagraphStyle
                {
                    Alignment = NSTextAlignment.Center,
                    LineBreakMode = NSLineBreakMode.TruncatingTail
                };
                attributes.SetValueForKey(textColor, NSStringAttributeKey.ForegroundColor);
                attributes.SetValueForKey(textStyle, NSStringAttributeKey.ParagraphStyle);
                if (underline)
                {
                    attributes.SetValueForKey(new NSNumber(1), NSStringAttributeKey.UnderlineStyle);
                }
                attributes.SetValueForKey(textFont, NSStringAttributeKey.Font);
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "ActionTextField.getTextAttrible");
            }
            return attributes;
        }

    }
}
