/*
 * Draws an NSButton entirely by hand. DrawRect layers a state-dependent background, an image
 * picked from mouse, selection and enabled state, the title, an unread badge, edge lines, a
 * circular progress arc, a right-hand popup image and a selection strip. Mouse tracking set up in
 * AwakeFromNib and the mouse overrides update hover and pressed flags, and their setters mark the
 * view for redraw. MouseDown runs its own event loop until mouse-up and then raises
 * PopupButtonClick, DoubleClick or the base click. Progress and GIF animations share one
 * background NSThread with its own run loop and repeating timer, and each tick queues its redraw
 * to the main thread. StopAnimates or a new start cancels that thread, which then invalidates its
 * own timer and exits.
 */
using System;
using System.IO;
using SeldeVia;
using AppKit;
using CoreGraphics;
using Foundation;
using ImageIO;

namespace GarroVik
{
    /// <summary>
    /// Register exposes the class to the Objective-C runtime under this name, which nib loading
    /// uses to create instances through the IntPtr constructor.
    /// </summary>
    [Register("tbSpecialButton")]
    public class tbSpecialButton : NSButton
    {
        /// <summary>
        /// Raised through the IsMouseEntered setter with the new hover value, only when that value
        /// changes; Reset and CheckMouseInRect can raise it through the same setter.
        /// </summary>
        public EventHandler<bool> MouseEnter;

        /// <summary>
        /// Created and invalidated on the animation thread; StopAnimates only drops this reference.
        /// </summary>
        NSTimer _tmrAnimates;//progress animates and gif animates
        /// <summary>
        /// The single background thread for both kinds of animation; starting either kind cancels
        /// the previous thread first.
        /// </summary>
        NSThread _thdTimer;
        /// <summary>
        /// Flips each time Value wraps past 100 in exchange mode. DrawRect passes its negation to
        /// GetColor, so the arc uses AColor on the first lap and BColor on the next.
        /// </summary>
        bool _isExchange;
        float _value;
        /// <summary>
        /// True while the progress arc is drawn; while set, DrawRect skips drawing the button
        /// image.
        /// </summary>
        bool _isPrgAnimation;
        bool _isMouseEntered;
        bool _isMouseDownInButton;
        bool _blnDrawText = true;
        bool _blnIsSelected;
        /// <summary>
        /// True from the first GIF tick until StopAnimates; while set, DrawRect draws Image as it
        /// is, skipping state images and nine-part splitting.
        /// </summary>
        bool _isGifAnimates = false;
        /// <summary>
        /// Redraw area of the arc, recomputed by DrawRect on every progress draw. Value's setter
        /// invalidates only this rect and requests nothing while it is still empty.
        /// </summary>
        CGRect _rtOfProgress = CGRect.Empty;
        /// <summary>
        /// One-shot timer from StartGifAnimates that calls StopAnimates after the given number of
        /// seconds.
        /// </summary>
        NSTimer _tmrCloseAnimates;
        /// <summary>
        /// Frame sources for GIF playback while hovered and while not hovered. Each keeps its
        /// earlier value, initially null, if its file did not exist when SetStyle was called.
        /// </summary>
        CGImageSource _hoverInImageSource;
        CGImageSource _hoverOutImageSource;
        /// <summary>
        /// X of the arc centre in view points; a value at or below 0 makes DrawRect derive the
        /// centre from the text rect instead.
        /// </summary>
        public float ProgressIndicatorLeft = 4;
        /// <summary>
        /// When false, MouseDown hands every press to the base NSButton handling and skips the
        /// custom tracking loop.
        /// </summary>
        bool _blnIsSpecialButton = true;

        /// <summary>
        /// Empty hints dictionary passed to every NSImage.Draw call in DrawRect.
        /// </summary>
        NSMutableDictionary _dictBackground = new NSMutableDictionary();

        /// <summary>
        /// Added to the vertically centred text Y in drawTextRect.
        /// </summary>
        public nfloat TextTopAdjust { get; set; } = 1;

        /// <summary>
        /// Gap between icon, title and right image in both layout methods; drawTextRect drops it
        /// when no image is passed.
        /// </summary>
        public nfloat ImageTextSplitWidth { get; set; } = 8;

        /// <summary>
        /// When above 0, the image is placed at this X and the text right after it, bypassing the
        /// alignment and image-position layout.
        /// </summary>
        public nfloat ImageLeft { get; set; } = 0;

        public NSColor DrawLineColor = ThemeColor.LightBlueColor;

        /// <summary>
        /// Progress in percent. Each arc tick adds 1, and DrawRect draws 3.6 degrees of arc per
        /// unit.
        /// </summary>
        public float Value
        {
            get
            {
                return _value;
            }

            set
            {
                _value = value;
                // Values above 100 wrap to 0 instead of clamping: 100 stays, 101 becomes 0, so one
                // full lap takes 101 ticks.
                if (_value > 100)
                {
                    _value = 0;
                    if (IsExchangeMode)
                        _isExchange = !_isExchange;
                }
                // The setter runs on the animation thread, so the invalidation is queued to the
                // main thread. No redraw is requested until DrawRect has computed _rtOfProgress.
                if (!_rtOfProgress.IsEmpty)
                    BeginInvokeOnMainThread(() => this.SetNeedsDisplayInRect(_rtOfProgress));
            }
        }

        public NSColor AColor { get; set; }

        public NSColor BColor { get; set; }

        public float Radius { get; set; }

        public float LineWidth { get; set; }

        public bool IsClockwise { get; set; }

        /// <summary>
        /// Timer period in seconds, shared by both animations. The GIF SetStyle sets it, and
        /// startPrgAnimates replaces a value at or below 0 with 0.02.
        /// </summary>
        public double Interval { get; set; }

        /// <summary>
        /// Reference angle in degrees; DrawRect adds the sweep to it or subtracts the sweep from
        /// it, depending on IsClockwise.
        /// </summary>
        public float Angle { get; set; }

        public bool IsFontUnderLine { get; set; }

        /// <summary>
        /// Turns the arc from a fixed-length segment moving round the circle into a sweep that
        /// grows with Value and changes colour each lap.
        /// </summary>
        public bool IsExchangeMode { get; set; }

        /// <summary>
        /// Length in degrees of the moving segment when IsExchangeMode is off; exchange mode does
        /// not read it.
        /// </summary>
        public float Radian { get; set; }

        public NSColor MouseHoverTextColor { get; set; }

        public NSColor NormalTextColor { get; set; }

        public NSImage MouseHoverImage { get; set; }

        public NSImage MouseExitImage { get; set; }

        public NSImage SelectedImage { get; set; }

        public NSColor SelectedTextColor { get; set; }

        public NSImage UnReadImage { get; set; }

        public NSImage DisabledImage { get; set; }

        public NSColor DisableTextColor { get; set; }

        public NSImage MouseDownImage { get; set; }

        /// <summary>
        /// Flags for which view edges DrawRect strokes in light grey; any non-zero value enables
        /// the border pass.
        /// </summary>
        public DrawLineBorder_Enum DrawLineBorder { get; set; }

        public bool AllowMouseDownBackground { get; set; }

        public bool AllowMouseHoverBackground { get; set; }

        public bool AllowDrawBackground { get; set; }

        public bool AllowMouseHoverTextColor { get; set; }

        /// <summary>
        /// Corner radius for all three background fills; 0 or less gives a plain rectangle.
        /// </summary>
        public float BackgroundRound { get; set; }

        public NSColor MousePressBackgroundColor { get; set; }

        public NSColor MouseHoverBackgroundColor { get; set; }

        public NSColor NormalBackgroundColor { get; set; }

        /// <summary>
        /// Together with a non-empty SplitImageValue, makes DrawRect replace the chosen state image
        /// with GetNinePartImage's result for the current frame.
        /// </summary>
        public bool CanSplitImage { get; set; }

        public string SplitImageValue { get; set; }

        public bool AddHandCursor { get; set; }

        public bool AllowsDrawTextCenter { get; set; }

        public bool AllowsDrawSelectedLine { get; set; }

        bool _mouseClick = true;
        /// <summary>
        /// When false, the button still tracks presses but never fires a click or double-click.
        /// Through isEnabled, DrawRect also renders it with the disabled images and colours.
        /// </summary>
        public bool MouseClick
        {
            get => _mouseClick;
            set => _mouseClick = value;
        }

        /// <summary>
        /// Reserves a 20-point strip at the right as a separate popup click area and shrinks the
        /// main hit area by that width.
        /// </summary>
        public bool AllowsPopupButton { get; set; }

        public NSImage RightImage { get; set; }

        /// <summary>
        /// Draws RightImage in the right strip without turning on the popup click area.
        /// </summary>
        public bool CanDrawRightImage { get; set; }

        bool _hasUnRead;
        public bool HasUnRead
        {
            get
            {
                return _hasUnRead;
            }
            set
            {
                // Every set redraws, even when the value is unchanged; DrawRect shows the badge
                // only while the button is not selected.
                _hasUnRead = value;
                canNeedsDisplay("HasUnRead");
            }
        }

        public bool IsSelected
        {
            get
            {
                return _blnIsSelected;
            }
            set
            {
                // Redraws only on a real change.
                if (_blnIsSelected != value)
                {
                    _blnIsSelected = value;
                    canNeedsDisplay("IsSelected");
                }
            }
        }

        /// <summary>
        /// Current GIF frame. It is incremented before each frame is shown and reset to 0 by
        /// StopAnimates, so with two or more frames playback starts at frame 1.
        /// </summary>
        nint _imageIndex = 0;
        /// <summary>
        /// Right strip rect, computed once by the first DrawRect that draws a right image and kept
        /// after that. Until then it is empty, and the popup hit tests in MouseMoved and MouseDown
        /// find nothing.
        /// </summary>
        CGRect _rtOfPopupButton = CGRect.Empty;
        /// <summary>
        /// Upper bound for icon size in layout; getImageSize returns it for any image at least this
        /// large in both dimensions.
        /// </summary>
        CGSize _imageSize = new CGSize(24, 24);
        /// <summary>
        /// Creates the button from code. AwakeFromNib does not run for such an instance, so no
        /// tracking area and no default colours are set up.
        /// </summary>
        public tbSpecialButton()
        {

        }

        /// <summary>
        /// Used by the runtime when the native object already exists, as in nib loading.
        /// </summary>
        public tbSpecialButton(IntPtr handle) : base(handle)
        { }

        /// <summary>
        /// Applies common styling in one call and always turns on centred text layout; IsSelected
        /// goes through its setter, so a change redraws.
        /// </summary>
        public void SetStyle(NSImage selectedImage, bool isSelected, bool hasSplitImage, string splitImage, bool hasMouseDownBackground, bool hasMouseHoverBackground, NSColor selectedTextColor, NSColor normalTextColor, NSColor mouseHoverTextColor, bool allowHandCursor)
        {
            SelectedImage = selectedImage;
            IsSelected = isSelected;
            CanSplitImage = hasSplitImage;
            SplitImageValue = splitImage;
            AllowMouseDownBackground = hasMouseDownBackground;
            AllowMouseHoverBackground = hasMouseHoverBackground;
            SelectedTextColor = selectedTextColor;
            NormalTextColor = normalTextColor;
            MouseHoverTextColor = mouseHoverTextColor;
            AddHandCursor = allowHandCursor;
            AllowsDrawTextCenter = true;
        }

        /// <summary>
        /// Same as the overload above, but lets the caller choose AllowsDrawTextCenter.
        /// </summary>
        public void SetStyle(NSImage selectedImage, bool isSelected, bool hasSplitImage, string splitImage, bool hasMouseDownBackground, bool hasMouseHoverBackground, NSColor selectedTextColor, NSColor normalTextColor, NSColor mouseHoverTextColor, bool allowHandCursor, bool drawCenter)
        {
            SelectedImage = selectedImage;
            IsSelected = isSelected;
            CanSplitImage = hasSplitImage;
            SplitImageValue = splitImage;
            AllowMouseDownBackground = hasMouseDownBackground;
            AllowMouseHoverBackground = hasMouseHoverBackground;
            SelectedTextColor = selectedTextColor;
            NormalTextColor = normalTextColor;
            MouseHoverTextColor = mouseHoverTextColor;
            AddHandCursor = allowHandCursor;
            AllowsDrawTextCenter = drawCenter;
        }

        /// <summary>
        /// Restarts GIF playback. StopAnimates cancels any running animation, a new thread runs
        /// startGifanimate, and a one-shot timer stops everything after stopTimer seconds.
        /// </summary>
        public void StartGifAnimates(int stopTimer)
        {
            StopAnimates();
            _thdTimer = new NSThread(this, new ObjCRuntime.Selector("startGifanimate"), null);
            _thdTimer.Start();

            // Scheduled on the calling thread's run loop, so it fires only while that thread keeps
            // running its loop, as the main thread does.
            _tmrCloseAnimates = NSTimer.CreateScheduledTimer(stopTimer, (obj) =>
            {
                StopAnimates();
            });
        }

        /// <summary>
        /// Loads the hover-in and hover-out GIFs and the frame interval; nothing plays until
        /// StartGifAnimates is called.
        /// </summary>
        public void SetStyle(string mouseHoverInGifFile, string mouseHoverOutGifFile, double interval = 0.1)
        {
            Interval = interval;
            if (File.Exists(mouseHoverInGifFile))
            {
                var url = NSUrl.FromFilename(mouseHoverInGifFile);
                _hoverInImageSource = CGImageSource.FromUrl(url);
            }
            if (File.Exists(mouseHoverOutGifFile))
            {
                var url = NSUrl.FromFilename(mouseHoverOutGifFile);
                _hoverOutImageSource = CGImageSource.FromUrl(url);
            }
        }

        /// <summary>
        /// Runs on the animation thread. NSThread calls it through this Export name, so the
        /// selector string and the name here must match.
        /// </summary>
        [Export("startGifanimate")]
        void startGifanimate()
        {
            try
            {
                // Shows the first frame at once instead of waiting one interval.
                runGifAnimate();
                //start timer
                var timer = NSTimer.CreateScheduledTimer(Interval, this, new ObjCRuntime.Selector("runGifAnimate"), null, true);
                _tmrAnimates = timer;
                // The run loop runs in short steps until this thread is cancelled; the timer is
                // then invalidated on this thread.
                while (!NSThread.Current.IsCancelled)
                    NSRunLoop.Current.RunUntil(NSDate.FromTimeIntervalSinceNow(0.1));
                timer.Invalidate();
            }
            catch (Exception ex)
            {
                // A failure is logged and the thread ends; flags such as _isGifAnimates keep their
                // values until StopAnimates.
                Log.Warning(ex.ToString(), "startGifanimate");
            }
        }

        /// <summary>
        /// Timer callback on the animation thread. The frame change is queued to the main thread
        /// because it touches Image and the view.
        /// </summary>
        [Export("runGifAnimate")]
        void runGifAnimate()
        {
            // A tick that comes after the thread was cancelled must not turn the GIF mode back on.
            if (NSThread.Current.IsCancelled)
                return;
            _isGifAnimates = true;
            BeginInvokeOnMainThread(() =>
            {
                CGImageSource imageSource = null;
                // The source follows the hover state at the moment each tick runs. Entering or
                // leaving the button switches GIFs mid-playback, and the shared index carries on.
                if (IsMouseEntered)
                    imageSource = _hoverInImageSource;
                else
                    imageSource = _hoverOutImageSource;
                // With no source loaded or no frames, this tick shows nothing and the last frame
                // stays.
                if (imageSource == null || imageSource.ImageCount == 0)
                    return;

                // Wraps round the frame count: with 10 frames, index 9 becomes 0.
                _imageIndex = (_imageIndex + 1) % imageSource.ImageCount;
                var cgImage = imageSource.CreateImage((int)_imageIndex, null);

                if (cgImage != null)
                {
                    // The NSImage takes the frame's pixel size as its size in points.
                    var image = new NSImage(cgImage, new CGSize(cgImage.Width, cgImage.Height));
                    if (image != null && image.IsValid)
                    {
                        // While _isGifAnimates is true, DrawRect draws this Image.
                        this.Image = image;
                        canNeedsDisplay("runGifAnimate");
                    }
                }
            });
        }

        /// <summary>
        /// Runs when the button is loaded from a nib. It sets up hover tracking and default
        /// colours, overwriting values set earlier, so SetStyle calls must come after it.
        /// </summary>
        public override void AwakeFromNib()
        {
            base.AwakeFromNib();
            var tbRect = new CGRect(this.Bounds.X, this.Bounds.Y, this.Bounds.Width, this.Bounds.Height);
            // InVisibleRect makes AppKit keep the area equal to the visible rect, so it follows
            // resizes. MouseMoved is included because hover state is set there, not in
            // MouseEntered.
            NSTrackingArea trackingArea = new NSTrackingArea(tbRect, NSTrackingAreaOptions.ActiveAlways |
                                      NSTrackingAreaOptions.MouseEnteredAndExited |
                                      NSTrackingAreaOptions.MouseMoved | NSTrackingAreaOptions.InVisibleRect, this,
                                      null);
            this.AddTrackingArea(trackingArea);
            // AllowDrawBackground is not set here, so the normal background is not drawn unless a
            // caller turns it on.
            NormalTextColor = ThemeColor.BlackColor;
            MouseHoverTextColor = NSColor.FromDeviceRgba(0.011f, 0.454f, 0.984f, 1);
            NormalBackgroundColor = NSColor.FromDeviceWhite(0.8f, 0.5f);
            AllowMouseDownBackground = true;
            AllowMouseHoverTextColor = true;
            AllowsDrawTextCenter = true;
        }

        /// <summary>
        /// Hover is cleared here by writing the field directly, so MouseEnter is not raised.
        /// </summary>
        public override void ViewDidHide()
        {
            base.ViewDidHide();
            _isMouseEntered = false;
            canNeedsDisplay("ViewDidHide");
        }

        /// <summary>
        /// Width for sizing the button to its content: the natural width of the first image found
        /// plus 5, plus the title width, plus 10 points of padding. A 20-point image and a 50-point
        /// title give 25 + 50 + 10 = 85.
        /// </summary>
        public nfloat ContentWidth
        {
            get
            {
                float spaceInterval = 5;
                var img = MouseExitImage ?? MouseHoverImage ?? SelectedImage ?? Image;
                return (img != null ? img.Size.Width + spaceInterval : 0) + AttributedTitle.Size.Width + spaceInterval * 2;
            }
        }

        /// <summary>
        /// Computes where DrawRect places the title: centred vertically plus TextTopAdjust, and
        /// horizontally by ImageLeft, image position and alignment. The width it centres counts the
        /// icon, the gaps and the right image. Example: frame 120x30, 24-point icon, gap 8, title
        /// 39x16 (width 40), ImageLeft position: total 72, px = (120-72)/2 + 24 + 8 = 56, py = 7 +
        /// 1 = 8.
        /// </summary>
        CGRect drawTextRect(NSImage image)
        {
            // Only the frame's size is used; positions are in the view's own coordinates.
            CGRect _rtOfText = this.Frame;
            var iconSize = CGSize.Empty;
            nfloat px = 0, py = 0, iconWidth = 0, margin = ImageTextSplitWidth;
            var width = (AttributedTitle.Size.Width + 1);
            var height = AttributedTitle.Size.Height;
            var rightImageWidth = RightImage is NSImage ? RightImage.Size.Width : 0;

            if (image != null)
            {
                iconSize = getImageSize(image);
            }
            else
            {
                // Without an image there is no icon gap, so text-only layouts get no offset from
                // it.
                margin = 0;
            }
            py = (int)((_rtOfText.Height - height) / 2) + TextTopAdjust;

            // iconWidth here is the width of the whole content block, not of the icon.
            iconWidth = iconSize.Width + margin + width + (rightImageWidth > 0 ? rightImageWidth + margin : 0);

            if (ImageLeft <= 0)
            {
                if (AllowsDrawTextCenter)
                {
                    switch (ImagePosition)
                    {
                        case NSCellImagePosition.ImageLeft:
                            // The content block is centred, and the text is placed after the icon
                            // and one gap.
                            px = (int)((_rtOfText.Width - iconWidth) / 2) + iconSize.Width + margin;
                            break;
                        case NSCellImagePosition.ImageRight:
                            // Image right: the text starts at the left edge of the centred block.
                            px = (int)((_rtOfText.Width - iconWidth) / 2);
                            break;
                        //Only
                        case NSCellImagePosition.ImageOnly:
                            px = (int)((_rtOfText.Width - iconWidth) / 2);
                            break;
                        case NSCellImagePosition.ImageOverlaps:
                            // Overlaps: the text is centred on its own width, ignoring the icon.
                            px = (int)((_rtOfText.Width - width) / 2);
                            break;
                        // NoImage follows the control's alignment; margin is 0 here only if no
                        // image was passed.
                        case NSCellImagePosition.NoImage:
                            switch (this.Alignment)
                            {
                                //left
                                case NSTextAlignment.Left:
                                    px = margin;
                                    break;
                                //center
                                case NSTextAlignment.Center:
                                    px = (int)((_rtOfText.Width - iconWidth) / 2);
                                    break;
                                //right
                                case NSTextAlignment.Right:
                                    px = _rtOfText.Width - iconWidth - margin;
                                    break;
                                default:
                                    px = margin;
                                    break;
                            }
                            break;
                        // Any other position, such as above or below, lays out like ImageLeft.
                        default:
                            px = (int)((_rtOfText.Width - iconWidth) / 2) + iconSize.Width + margin;
                            break;
                    }
                }
                else
                {
                    // Not centred: the text alone is centred on its width, and drawImageRect puts
                    // the icon to its left.
                    px = (int)((_rtOfText.Width - width) / 2);
                }
            }
            else
            {
                // Fixed-left layout: the text follows the icon at ImageLeft plus the full gap,
                // even when no image is passed.
                px = ImageLeft + iconSize.Width + ImageTextSplitWidth;
            }
            // Clamps so an oversized block never starts left of the view and the text rect never
            // gets wider than the frame.
            if (px < 0)
                px = 0;
            if (width > _rtOfText.Width)
                width = _rtOfText.Width;
            return new CGRect(px, py, width, height);
        }

        /// <summary>
        /// Width the content needs, using the capped icon size, 8-point gaps and the right image.
        /// Example: a 32-point image capped to 24, a 50-point title and a 10-point right image give
        /// 24 + 8 + 50 + 8 + 10 = 100.
        /// </summary>
        public nfloat MaxWidth
        {
            get
            {
                // The image priority differs from ContentWidth's, so the two widths can be based
                // on different images.
                var image = this.Image ?? MouseHoverImage ?? MouseExitImage ?? DisabledImage ?? SelectedImage;
                var width = AttributedTitle.Size.Width;
                var iconSize = image != null ? getImageSize(image) : CGSize.Empty;
                var rightImageWidth = RightImage is NSImage ? RightImage.Size.Width : 0;
                nfloat margin = 8;
                return ((iconSize.Width > 0 ? iconSize.Width + margin : 0) + width) + (rightImageWidth > 0 ? margin + rightImageWidth : 0);
            }
        }

        /// <summary>
        /// Companion to drawTextRect for the icon, and the two must stay in step or icon and text
        /// overlap. With the same example (frame 120, icon 24, total 72) and ImageLeft position, px
        /// = 24, so the icon spans 24 to 48 and the text starts at 56.
        /// </summary>
        CGRect drawImageRect(NSImage image)
        {
            CGRect _rtOfImage = this.Frame;
            nfloat px = 0, py = 0, margin = ImageTextSplitWidth;
            var width = AttributedTitle.Size.Width + 1;
            var iconSize = getImageSize(image);
            var iconWidth = iconSize.Width;
            nfloat rightImageWidth = RightImage is NSImage ? RightImage.Size.Width : 0;

            // Centred vertically on the capped icon height.
            py = (int)((_rtOfImage.Height - iconSize.Height) / 2);
            iconWidth = iconSize.Width + margin + width + (rightImageWidth > 0 ? margin + rightImageWidth : 0);
            if (ImageLeft <= 0)
            {
                if (AllowsDrawTextCenter)
                {
                    // Positions not listed, such as above, below or overlaps, leave px at 0.
                    switch (this.ImagePosition)
                    {
                        //image left
                        case NSCellImagePosition.ImageLeft:
                            px = (int)((_rtOfImage.Width - iconWidth) / 2);
                            break;
                        //image right
                        case NSCellImagePosition.ImageRight:
                            // Image right: the icon comes after the text and one gap inside the
                            // centred block.
                            px = (int)((_rtOfImage.Width - iconWidth) / 2) + width + margin;
                            break;
                        case NSCellImagePosition.ImageOnly:
                            px = (int)((_rtOfImage.Width - iconSize.Width) / 2);
                            break;
                    }
                }
                else
                {
                    // Uncentred: the text is centred alone, so the icon goes one gap to its left.
                    // With frame 120 and text width 40, px = 40 - 24 - 8 = 8.
                    switch (ImagePosition)
                    {
                        case NSCellImagePosition.ImageLeft:
                            px = (int)((_rtOfImage.Width - width) / 2) - iconSize.Width - margin;
                            break;
                        case NSCellImagePosition.ImageRight:
                            // In this mode, image right leaves two gaps after the text.
                            px = (int)((_rtOfImage.Width - iconWidth) / 2) + width + 2 * margin;
                            break;
                        case NSCellImagePosition.ImageOnly:
                            px = (int)((_rtOfImage.Width - iconSize.Width) / 2);
                            break;
                    }
                }
            }
            else
            {
                // Fixed-left layout puts the icon at ImageLeft.
                px = ImageLeft;
            }
            // The rect uses the capped size, so an image larger than ImageSize is scaled down when
            // drawn.
            return new CGRect(px, py, iconSize.Width, iconSize.Height);
        }

        /// <summary>
        /// Square rect for the arc, placed just left of the centred title. With a 100-point frame,
        /// a 40-point title and radius 5: x = 30 - 10 = 20, size 10x10, centred vertically.
        /// </summary>
        CGRect drawProgressRect(float radius)
        {
            CGRect _rtOfPrg = this.Frame;
            var py = 0f;
            py = (int)((_rtOfPrg.Height - radius * 2) / 2);

            return new CGRect((int)((_rtOfPrg.Width - AttributedTitle.Size.Width) / 2) - radius * 2, py, radius * 2, radius * 2);
        }

        /// <summary>
        /// Returns the image's own size when either side is smaller than the cap, and the cap
        /// otherwise. With the 24x24 default, 16x16 stays 16x16, 16x40 stays 16x40 and 32x32
        /// becomes 24x24. A null image gets the cap.
        /// </summary>
        CGSize getImageSize(NSImage image)
        {
            if (image != null)
            {
                if (image.Size.Width < _imageSize.Width || image.Size.Height < _imageSize.Height)
                {
                    return image.Size;
                }
            }
            return _imageSize;
        }

        /// <summary>
        /// A change affects layout from the next draw; no redraw is requested here.
        /// </summary>
        public CGSize ImageSize
        {
            get
            {
                return _imageSize;
            }
            set
            {
                _imageSize = value;
            }
        }

        public override bool Enabled
        {
            get
            {
                return base.Enabled;
            }
            set
            {
                // Redraw is requested only on a real change, and then the value goes to base.
                if (base.Enabled != value)
                {
                    canNeedsDisplay("Enabled");
                }
                base.Enabled = value;
            }
        }

        /// <summary>
        /// Sets arc colours, centre X, stroke width, radius and segment length in one call; they
        /// take effect on the next progress draw.
        /// </summary>
        public void SetAnimation(NSColor aColor, NSColor bColor, float indicatorLeft, float lineWidth, float radius, float radian)
        {
            ProgressIndicatorLeft = indicatorLeft;
            AColor = aColor;
            BColor = bColor;
            LineWidth = lineWidth;
            Radius = radius;
            Radian = radian;
        }

        /// <summary>
        /// Attributes for measuring text: always black, underlined when IsFontUnderLine, with the
        /// control's alignment and font.
        /// </summary>
        public NSMutableDictionary TextAttributed
        {
            get
            {
                return getTextAttrible(ThemeColor.BlackColor, IsFontUnderLine);
            }
        }

        /// <summary>
        /// Drawing treats the button as enabled only when it is Enabled and MouseClick is true.
        /// </summary>
        bool isEnabled
        {
            get
            {
                return this.Enabled && _mouseClick ? true : false;
            }
        }

        /// <summary>
        /// Paints layers back to front: pressed, hover or normal background, state image, title,
        /// unread badge, edge lines, progress arc, right image, then selection strip. Each later
        /// layer draws over the earlier ones. An exception is logged and the remaining layers are
        /// skipped for that pass.
        /// </summary>
        public override void DrawRect(CGRect dirtyRect)
        {
            try
            {
                // Temporary Cocoa objects made during this pass are released when it ends.
                using (new NSAutoreleasePool())
                {
                    NSMutableDictionary _dictSelected = null;
                    // The frame is used for its size only; the layer code treats the view origin
                    // as 0,0.
                    CGRect _rtOfView = this.Frame;
                    NSImage imgTodraw = null;
                    CGRect imgRect = CGRect.Empty;
                    CGRect fromDrawRect = CGRect.Empty;
                    //draw mouse down background
                    if (AllowMouseDownBackground && _isMouseDownInButton && isEnabled && MousePressBackgroundColor != null)
                    {
                        // The three fills exclude each other: the pressed fill needs a press and a
                        // colour, hover needs no press, and the normal fill needs neither hover
                        // nor press.
                        MousePressBackgroundColor.SetFill();
                        if (BackgroundRound > 0)
                        {
                            // Rounded fill, then a light-grey outline. Clipping to the path first
                            // means only the inner half of the stroke shows, and the clip stays in
                            // force for the rest of this pass.
                            NSBezierPath cpath = NSBezierPath.FromRoundedRect(this.Bounds, (nfloat)BackgroundRound, (nfloat)BackgroundRound);
                            cpath.Fill();
                            NSColor.LightGray.SetStroke();
                            cpath.AddClip();
                            cpath.Stroke();
                        }
                        else
                            NSBezierPath.FillRect(this.Bounds);
                    }
                    //draw mouse entered background
                    if (AllowMouseHoverBackground && _isMouseEntered && !_isMouseDownInButton && isEnabled)
                    {
                        // The hover fill applies only while the pointer is over the main area and
                        // no press is active.
                        MouseHoverBackgroundColor.SetFill();
                        if (BackgroundRound > 0)
                        {
                            NSBezierPath cpath = NSBezierPath.FromRoundedRect(this.Bounds, (nfloat)BackgroundRound, (nfloat)BackgroundRound);
                            cpath.Fill();
                            NSColor.LightGray.SetStroke();
                            cpath.AddClip();
                            cpath.Stroke();
                        }
                        else
                            NSBezierPath.FillRect(this.Bounds);
                    }
                    //draw background
                    if (AllowDrawBackground)
                    {
                        // The normal fill also needs AllowDrawBackground, so at most one of the
                        // three fills is drawn.
                        if (isEnabled && !_isMouseEntered && !_isMouseDownInButton)
                        {
                            NormalBackgroundColor.SetFill();
                            if (BackgroundRound > 0)
                            {
                                NSBezierPath cpath = NSBezierPath.FromRoundedRect(this.Bounds, (nfloat)BackgroundRound, (nfloat)BackgroundRound);
                                cpath.Fill();
                                NSColor.LightGray.SetStroke();
                                cpath.AddClip();
                                cpath.Stroke();
                            }
                            else
                                NSBezierPath.FillRect(this.Bounds);
                        }
                    }
                    //draw image
                    if (_isGifAnimates)
                    {
                        // During GIF playback the frame set by runGifAnimate is drawn and the
                        // state images are ignored.
                        imgTodraw = Image;
                    }
                    else
                    {
                        // First match wins: disabled, selected, pressed inside, pressed outside,
                        // hover, disabled hover, not hovered, then Image. MouseExitImage also
                        // serves as the normal image whenever the pointer is away.
                        if (!isEnabled && DisabledImage != null)
                            imgTodraw = DisabledImage;
                        else if (IsSelected && SelectedImage != null)
                            imgTodraw = SelectedImage;
                        else if (this.IsMouseEntered && _isMouseDownInButton && MouseDownImage != null)
                            imgTodraw = MouseDownImage;
                        else if (!this.IsMouseEntered && _isMouseDownInButton && MouseExitImage != null)
                            imgTodraw = MouseExitImage;
                        else if (this.IsMouseEntered && MouseHoverImage != null && isEnabled)
                            imgTodraw = MouseHoverImage;
                        else if (this.IsMouseEntered && MouseExitImage != null && !isEnabled)
                            imgTodraw = MouseExitImage;
                        else if (!this.IsMouseEntered && MouseExitImage != null)
                            imgTodraw = MouseExitImage;
                        else if (Image != null)
                            imgTodraw = Image;

                        // Nine-part splitting works on the chosen image for the current frame
                        // size.
                        if (CanSplitImage && !string.IsNullOrEmpty(SplitImageValue))
                        {
                            imgTodraw = imgTodraw.GetNinePartImage(this.Frame, SplitImageValue);
                        }
                    }
                    // Nothing is drawn for NoImage, but imgTodraw still reaches drawTextRect, so
                    // the text layout keeps room for it.
                    if (imgTodraw != null && ImagePosition != NSCellImagePosition.NoImage)
                    {
                        imgRect = drawImageRect(imgTodraw);
                        fromDrawRect = new CGRect(0, 0, imgTodraw.Size.Width, imgTodraw.Size.Height);
                        // While the progress arc runs the image is not drawn, and the arc takes
                        // its place.
                        if (!_isPrgAnimation)
                        {
                            if (isEnabled)
                            {
                                // SourceOut keeps the image only where the view is still
                                // transparent, so over a filled background it renders differently
                                // from SourceOver. It is the pressed or disabled look when no
                                // dedicated image exists.
                                if (_isMouseDownInButton && MouseDownImage == null)
                                    imgTodraw.Draw(imgRect, fromDrawRect, NSCompositingOperation.SourceOut, 1f, true, _dictBackground);
                                else
                                    imgTodraw.Draw(imgRect, fromDrawRect, NSCompositingOperation.SourceOver, 1f, true, _dictBackground);
                            }
                            else
                            {
                                if (DisabledImage == null)
                                    imgTodraw.Draw(imgRect, fromDrawRect, NSCompositingOperation.SourceOut, 1f, true, _dictBackground);
                                else
                                    imgTodraw.Draw(imgRect, fromDrawRect, NSCompositingOperation.SourceOver, 1f, true, _dictBackground);
                            }
                        }

                    }
                    else
                    {
                        // Also reached when ImagePosition is NoImage and an image exists.
                        Console.WriteLine("img is null");
                    }

                    // Computed even when there is no title, because the unread badge and the arc
                    // centre depend on it.
                    var _rtOfText = drawTextRect(imgTodraw);
                    if (Title.IsNotEmpty() && ImagePosition != NSCellImagePosition.ImageOnly)
                    {

                        // Colour priority: selected, then hover if hover colours are allowed, then
                        // normal; only the first two can be underlined. A disabled state then
                        // overrides all of them with DisableTextColor or light grey.
                        if (IsSelected)
                        {
                            _dictSelected = getTextAttrible(SelectedTextColor, IsFontUnderLine);
                        }
                        else if (IsMouseEntered && AllowMouseHoverTextColor)
                        {
                            _dictSelected = getTextAttrible(MouseHoverTextColor, IsFontUnderLine);
                        }
                        else
                        {
                            _dictSelected = getTextAttrible(NormalTextColor, false);
                        }

                        if (!isEnabled)
                            _dictSelected = getTextAttrible(DisableTextColor ?? NSColor.LightGray, false);

                        //draw text
                        if (ImagePosition != NSCellImagePosition.ImageOnly)
                        {
                            // _blnDrawText is set by StartProgressAnimates(bool) and stays until
                            // another such call changes it.
                            if (_blnDrawText)
                            {
                                using (NSString nstring = new NSString(Title))
                                    nstring.DrawString(_rtOfText, _dictSelected);
                            }
                        }
                        _dictSelected.Dispose();
                    }

                    //draw unread
                    if (HasUnRead && !IsSelected && UnReadImage.Invalid() == false)
                    {
                        // The badge sits 3 points right of the text rect at the text's Y and is
                        // pulled back inside the right edge when needed. Text at 56 with width 40
                        // puts it at 99; an 8-point badge in 100-point bounds would end at 107, so
                        // X becomes 92.
                        var ureadImgWidth = UnReadImage.Size;
                        imgRect = new CGRect(_rtOfText.X + _rtOfText.Width + 3, _rtOfText.Y, ureadImgWidth.Width, ureadImgWidth.Height);
                        fromDrawRect = new CGRect(0, 0, ureadImgWidth.Width, ureadImgWidth.Height);
                        if ((imgRect.X + imgRect.Width) > this.Bounds.Width)
                            imgRect.X = this.Bounds.Width - imgRect.Width;
                        UnReadImage.Draw(imgRect, fromDrawRect, NSCompositingOperation.SourceOver, 1f, true, _dictBackground);
                    }

                    //draw border line
                    if ((int)DrawLineBorder > 0)
                    {
                        // Lines run along the view edges at 0 and at the full width or height, one
                        // line per flag.
                        NSColor.LightGray.Set();
                        var fromPoint = CGPoint.Empty; var toPoint = CGPoint.Empty;
                        if (DrawLineBorder.Contains(DrawLineBorder_Enum.Top))
                        {
                            fromPoint = new CGPoint(0, 0);
                            toPoint = new CGPoint(_rtOfView.Width, 0);
                            NSBezierPath.StrokeLine(fromPoint, toPoint);
                        }
                        if (DrawLineBorder.Contains(DrawLineBorder_Enum.Right))
                        {
                            fromPoint = new CGPoint(_rtOfView.Width, 0);
                            toPoint = new CGPoint(_rtOfView.Width, _rtOfView.Height);
                            NSBezierPath.StrokeLine(fromPoint, toPoint);
                        }
                        if (DrawLineBorder.Contains(DrawLineBorder_Enum.Left))
                        {
                            fromPoint = new CGPoint(0, 0);
                            toPoint = new CGPoint(0, _rtOfView.Height);
                            NSBezierPath.StrokeLine(fromPoint, toPoint);
                        }
                        if (DrawLineBorder.Contains(DrawLineBorder_Enum.Bottom))
                        {
                            fromPoint = new CGPoint(0, _rtOfView.Height);
                            toPoint = new CGPoint(_rtOfView.Width, _rtOfView.Height);
                            NSBezierPath.StrokeLine(fromPoint, toPoint);
                        }
                    }

                    //draw prg
                    if (_isPrgAnimation)
                    {
                        //draw tb inline prg
                        _rtOfView = this.Bounds;
                        // Angles are in degrees; progressValue maps 0..100 onto 0..360, so Value
                        // 25 gives 90.
                        nfloat startAngle = 0, endAngle = 0;
                        nfloat radius = Radius;
                        nfloat progressValue = (nfloat)(Value * 3.6f);
                        nfloat prgLeft = 0;
                        CGPoint center = CGPoint.Empty;
                        // Centre X is ProgressIndicatorLeft when positive. Otherwise it is half
                        // the text start (text at 40 puts it at 20), or, when the text starts at
                        // 0, it comes from drawProgressRect left of the centred title.
                        if (this.ProgressIndicatorLeft <= 0)
                        {
                            if (_rtOfText.Left == 0)
                            {
                                //calculate prg left
                                prgLeft = drawProgressRect(Radius).Left;
                            }
                            else
                                prgLeft = _rtOfText.Left / 2;
                        }
                        else
                        {
                            prgLeft = (nfloat)ProgressIndicatorLeft;
                        }
                        //define centre
                        center = new CGPoint(prgLeft, (_rtOfView.Y + _rtOfView.Height) / 2).ToInt();

                        //calculate redraw rect
                        _rtOfProgress = new CGRect(prgLeft - radius - LineWidth, 0, radius * 2 + LineWidth * 2, _rtOfView.Height);
                        //calculate start and end point

                        if (IsClockwise)
                        {
                            // Exchange mode sweeps away from Angle by the progress. Otherwise a
                            // segment of Radian degrees sits progressValue away from Angle and
                            // rotates as Value grows. Clockwise with Angle 0, Radian 60 and Value
                            // 10: start -96, end -36.
                            if (IsExchangeMode)
                            {
                                startAngle = Angle - progressValue;
                                endAngle = Angle;
                            }
                            else
                            {
                                startAngle = Angle - progressValue - Radian;
                                endAngle = Angle - progressValue;
                            }
                        }
                        else
                        {
                            if (IsExchangeMode)
                            {
                                startAngle = Angle;
                                endAngle = Angle + progressValue;
                            }
                            else
                            {
                                startAngle = Angle + progressValue;
                                endAngle = Angle + progressValue + Radian;
                            }
                        }
                        //progress path
                        using (NSBezierPath progressPath = new NSBezierPath())
                        {
                            progressPath.LineWidth = LineWidth;
                            progressPath.Flatness = 0.1f;
                            if (IsExchangeMode)
                            {
                                // Draws from endAngle round to startAngle + 360, counter-clockwise
                                // as AppendPathWithArc does by default. Clockwise with Angle 90
                                // and Value 25: start 0, end 90, giving an arc from 90 to 360.
                                progressPath.AppendPathWithArc(center, radius, endAngle, startAngle + 360);
                                // The colour alternates each lap through _isExchange, while the
                                // non-exchange segment always uses AColor.
                                GetColor(!_isExchange).Set();
                            }
                            else
                            {
                                progressPath.AppendPathWithArc(center, radius, startAngle, endAngle);
                                this.AColor.Set();
                            }
                            progressPath.Stroke();
                        }
                    }

                    //draw right img
                    if (AllowsPopupButton || CanDrawRightImage)
                    {
                        // Falls back to CommonSetting.CombinDownIcon when RightImage is not set.
                        imgTodraw = RightImage ?? CommonSetting.CombinDownIcon;

                        //draw accessory background
                        if (_rtOfPopupButton.IsEmpty)
                            _rtOfPopupButton = new CGRect(_rtOfView.Width - _cntPopupButtonWidth, 0, _cntPopupButtonWidth, _rtOfView.Height);

                        // A pressed popup strip is filled with the normal background colour.
                        if (_isMouseDownPopupButton && AllowsPopupButton)
                        {
                            NormalBackgroundColor.SetFill();
                            NSBezierPath.FillRect(_rtOfPopupButton);
                        }

                        if (imgTodraw.IsValid)
                        {
                            fromDrawRect = new CGRect(0, 0, imgTodraw.Size.Width, imgTodraw.Size.Height);
                            // The image is centred in the 20-point strip: width 100 and a 12-point
                            // image give X 84.
                            imgRect = new CGRect(_rtOfView.Width - _cntPopupButtonWidth + (_cntPopupButtonWidth - imgTodraw.Size.Width) / 2, (_rtOfView.Height - fromDrawRect.Height) / 2, fromDrawRect.Width, fromDrawRect.Height).ToInt();

                            // A press inside the popup, or Enabled being false (MouseClick is not
                            // checked here), draws with SourceOut.
                            if ((_isMouseInPopupButton && _isMouseDownPopupButton) || Enabled == false)
                                imgTodraw.Draw(imgRect, fromDrawRect, NSCompositingOperation.SourceOut, 1f, true, _dictBackground);
                            else
                                imgTodraw.Draw(imgRect, fromDrawRect, NSCompositingOperation.SourceOver, 1f, true, _dictBackground);
                        }
                    }

                    //draw bottom line
                    if (IsMouseEntered || IsSelected)
                    {
                        // The selection strip is 1 point tall at y = height - 1 and spans the full
                        // width.
                        if (AllowsDrawSelectedLine && isEnabled)
                        {
                            this.DrawLineColor.Set();
                            fromDrawRect = new CGRect(0, _rtOfView.Height - 1, _rtOfView.Width, 1);
                            NSBezierPath.FillRect(fromDrawRect);
                        }
                    }


                }
            }
            catch (Exception ex)
            {
                // Exceptions are logged, not rethrown, so a bad state skips the rest of this draw.
                Log.Warning(ex, "tbSpecialButton.DrawRect");
            }
        }

        /// <summary>
        /// Progress timer tick, exported as runPrgAnimation. It runs on the animation thread and
        /// raises Value by 1; the setter handles the wrap and queues the redraw. At the default
        /// 0.02 s interval, a 101-tick lap takes about 2 s.
        /// </summary>
        [Export("runPrgAnimation")]
        void RunAnimation()
        {
            // Ticks that arrive after cancellation are dropped.
            if (NSThread.Current.IsCancelled)
                return;
            this.Value++;
        }

        /// <summary>
        /// Same as StartProgressAnimates, but also sets whether the title is drawn during and after
        /// the animation.
        /// </summary>
        public void StartProgressAnimates(bool drawText)
        {
            _blnDrawText = drawText;
            StartProgressAnimates();
        }

        /// <summary>
        /// Starts the arc on a new thread without resetting Value, so it continues from the current
        /// percentage. Unlike StartGifAnimates, it does not call StopAnimates and schedules no stop
        /// timer.
        /// </summary>
        public void StartProgressAnimates()
        {
            // The earlier animation thread is cancelled before a new one starts. Cancel marks
            // the thread, which then invalidates its own repeating timer and ends.
            if (_thdTimer != null)
            {
                _thdTimer.Cancel();
                _thdTimer = null;
            }
            _thdTimer = new NSThread(this, new ObjCRuntime.Selector("startPrgAnimates"), null);
            _thdTimer.Start();
        }

        /// <summary>
        /// Thread entry. It sets the mode flags, keeps a repeating timer on this thread's run loop
        /// while polling for cancellation every 0.1 s, and invalidates the timer on exit.
        /// </summary>
        [Export("startPrgAnimates")]
        void startPrgAnimates()
        {
            try
            {
                // The flags are set on this thread, and DrawRect reads them on the main thread at
                // its next pass.
                _isPrgAnimation = true;
                _isGifAnimates = false;
                if (Interval <= 0)
                    Interval = 0.02;
                var timer = NSTimer.CreateScheduledTimer(Interval, this, new ObjCRuntime.Selector("runPrgAnimation"), null, true);
                _tmrAnimates = timer;
                while (!NSThread.Current.IsCancelled)
                    NSRunLoop.Current.RunUntil(NSDate.FromTimeIntervalSinceNow(0.1));
                timer.Invalidate();
            }
            catch (Exception ex)
            {
                Log.Warning(ex.ToString(), "startPrgAnimates");
            }
        }

        /// <summary>
        /// Ends any animation. It clears both mode flags and the GIF index, cancels the thread so
        /// its loop exits and invalidates its own timer, cancels the pending stop timer, and
        /// redraws so the state images return.
        /// </summary>
        public void StopAnimates()
        {
            _isGifAnimates = false;
            _isPrgAnimation = false;
            _imageIndex = 0;
            if (_thdTimer != null)
            {
                _thdTimer.Cancel();
                _thdTimer.Dispose();
                _thdTimer = null;
            }
            if (_tmrAnimates != null)
            {
                _tmrAnimates = null;
            }
            if (_tmrCloseAnimates != null)
            {
                _tmrCloseAnimates.Invalidate();
                _tmrCloseAnimates.Dispose();
                _tmrCloseAnimates = null;
            }
            canNeedsDisplay("StopAnimates");
            // The cancelled animation thread ends its own run loop and invalidates its timer.
        }


        /// <summary>
        /// true gives AColor, false gives BColor.
        /// </summary>
        NSColor GetColor(bool isAColor)
        {
            if (!isAColor)
                return BColor;
            else
                return AColor;
        }

        /// <summary>
        /// Measures text with TextAttributed, so the result uses the control's font and alignment
        /// whatever the state colour is.
        /// </summary>
        public CGSize GetTextSize(string text)
        {
            var size = CGSize.Empty;
            var attduct = TextAttributed;
            NSString str = new NSString(text);
            size = str.StringSize(attduct);
            str.Dispose();
            return size;
        }

        /// <summary>
        /// Builds text attributes: a paragraph style with the control's alignment and line-break
        /// mode, an optional single underline, the colour, and a font rebuilt from the control
        /// font's family name and size. On error it returns the dictionary with whatever was added
        /// before the failure.
        /// </summary>
        NSMutableDictionary getTextAttrible(NSObject textColor, bool isFontUnderLine)
        {
            var _dictSelected = new NSMutableDictionary();
            try
            {
                var para = new NSMutableParagraphStyle
                {
                    Alignment = this.Alignment
                };
                try
                {
                    // If reading the cell's line-break mode throws, clipping is used instead.
                    para.LineBreakMode = this.Cell.LineBreakMode;
                }
                catch (Exception ex)
                {
                    Log.Warning(ex, "tbSpeciaButton.getTextAttrible.setLineBreakMode");
                    para.LineBreakMode = NSLineBreakMode.Clipping;
                }
                if (isFontUnderLine)
                {
                    _dictSelected.SetValueForKey(new NSNumber(1), NSStringAttributeKey.UnderlineStyle);
                }
                _dictSelected.SetValueForKey(textColor, NSStringAttributeKey.ForegroundColor);
                _dictSelected.SetValueForKey(para, NSStringAttributeKey.ParagraphStyle);
                _dictSelected.SetValueForKey(NSFont.FromFontName(this.Font.FamilyName, this.Font.PointSize), NSStringAttributeKey.Font);
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "tbSpeciaButton.getTextAttrible");
            }
            return _dictSelected;
        }

        /// <summary>
        /// Reads true only while pressed and hovered, and the setter redraws on change. DrawRect
        /// uses the raw field, so its pressed fill ignores hover.
        /// </summary>
        bool isMouseDownInButton
        {
            get
            {
                return _isMouseDownInButton && _isMouseEntered ? true : false;
            }
            set
            {
                if (_isMouseDownInButton == value)
                    return;
                _isMouseDownInButton = value;
                canNeedsDisplay("isMouseDownInButton");
            }
        }

        /// <summary>
        /// The setter redraws and raises MouseEnter only on a change; ViewDidHide bypasses it by
        /// writing the field.
        /// </summary>
        public bool IsMouseEntered
        {
            get
            {
                return _isMouseEntered;
            }
            set
            {
                if (_isMouseEntered != value)
                {
                    _isMouseEntered = value;
                    canNeedsDisplay("isMouseEntered");
                    MouseEnter?.Invoke(this, value);
                }
            }
        }

        bool _isMouseInPopupButton;
        /// <summary>
        /// Hover over the popup strip, tested against PopupBound; redraws on change.
        /// </summary>
        bool isMouseEnteredPopup
        {
            get
            {
                return _isMouseInPopupButton;
            }
            set
            {
                if (_isMouseInPopupButton != value)
                {
                    _isMouseInPopupButton = value;
                    canNeedsDisplay("isMouseEnteredPopup");
                }
            }
        }

        /// <summary>
        /// The module name is ignored, and every call marks the whole view for redraw.
        /// </summary>
        void canNeedsDisplay(string fromModule)
        {
            this.NeedsDisplay = true;
        }

        /// <summary>
        /// True for a press that started in the popup strip; redraws on change.
        /// </summary>
        bool isMouseDownInPopup
        {
            get
            {
                return _isMouseDownPopupButton;
            }
            set
            {
                if (_isMouseDownPopupButton != value)
                {
                    _isMouseDownPopupButton = value;
                    canNeedsDisplay("isMouseDownInPopup");
                }
            }
        }
        /// <summary>
        /// Raised on a mouse-up inside the popup strip when the press also began there.
        /// </summary>
        public EventHandler PopupButtonClick;

        /// <summary>
        /// Raised on a mouse-up with click count 2 inside the main area; the first click of the
        /// pair has already gone to base.
        /// </summary>
        public EventHandler DoubleClick;

        bool _isMouseDownPopupButton;

        /// <summary>
        /// Width of the right popup strip, used for both the hit areas and the drawing.
        /// </summary>
        const float _cntPopupButtonWidth = 20;
        /// <summary>
        /// Only sets the hand cursor. Hover state comes from MouseMoved, so it turns on at the
        /// first movement inside.
        /// </summary>
        public override void MouseEntered(NSEvent theEvent)
        {
            if (AddHandCursor)
            {
                NSCursor.PointingHandCursor.Set();
            }
            base.MouseEntered(theEvent);
        }

        public override void CursorUpdate(NSEvent theEvent)
        {

        }

        /// <summary>
        /// Splits the view into the main area and the popup strip and updates both hover flags.
        /// With AllowsPopupButton the main area is all but the right 20 points, so 0 to 80 in a
        /// 100-point view.
        /// </summary>
        public override void MouseMoved(NSEvent theEvent)
        {
            var point = this.ConvertPointFromView(theEvent.LocationInWindow, null);
            var rect = (AllowsPopupButton) ? new CGRect(0, 0, this.Bounds.Width - _cntPopupButtonWidth, this.Bounds.Height) : this.Bounds;
            isMouseEnteredPopup = IsMouseInRect(point, PopupBound);
            this.IsMouseEntered = IsMouseInRect(point, rect);
            base.MouseMoved(theEvent);
        }

        /// <summary>
        /// Restores the arrow cursor and clears both hover flags.
        /// </summary>
        public override void MouseExited(NSEvent theEvent)
        {
            if (AddHandCursor)
            {
                NSCursor.ArrowCursor.Set();
            }
            this.IsMouseEntered = false;
            isMouseEnteredPopup = false;

            base.MouseExited(theEvent);
        }

        /// <summary>
        /// Sets hover from the pointer's current screen position rather than from an event. It
        /// needs a window and updates only the main hover flag.
        /// </summary>
        public void CheckMouseInRect()
        {
            if (this.Window == null)
            {
                return;
            }
            var rect = (AllowsPopupButton) ? new CGRect(0, 0, this.Bounds.Width - _cntPopupButtonWidth, this.Bounds.Height) : this.Bounds;
            var windowMouse = this.Window.ConvertScreenToBase(NSEvent.CurrentMouseLocation);
            var point = this.ConvertPointFromView(windowMouse, null);
            this.IsMouseEntered = IsMouseInRect(point, rect);
        }

        /// <summary>
        /// Empty until the first DrawRect that draws a right image.
        /// </summary>
        public CGRect PopupBound
        {
            get
            {
                return _rtOfPopupButton;
            }
        }

        /// <summary>
        /// Write-only switch that sets _blnIsSpecialButton.
        /// </summary>
        public bool IsSpecialButton
        {
            set { _blnIsSpecialButton = value; }
        }

        /// <summary>
        /// Custom click tracking. It records whether the press began in the main area or the popup
        /// strip, then pulls drag and up events straight from the window until mouse-up. A click
        /// fires only when press and release fall in the same area and the view is not hidden.
        /// </summary>
        public override void MouseDown(NSEvent theEvent)
        {
            // Checks Enabled, not MouseClick, so a button with MouseClick off still runs the loop
            // and shows its pressed state.
            if (Enabled == false)
                return;

            try
            {
                if (!_blnIsSpecialButton)
                {
                    base.MouseDown(theEvent);
                    return;
                }

                bool isFinish = true, isMouseInButton = true, isMouseInPopup = false;
                CGPoint convertPointToWindow = CGPoint.Empty;
                CGRect rtButtonForFollowMouse = AllowsPopupButton ? new CGRect(0, 0, this.Bounds.Width - _cntPopupButtonWidth, this.Bounds.Height) : this.Bounds;
                convertPointToWindow = this.ConvertPointFromView(theEvent.LocationInWindow, null);
                isMouseDownInButton = IsMouseInRect(convertPointToWindow, rtButtonForFollowMouse);
                isMouseDownInPopup = IsMouseInRect(convertPointToWindow, this.PopupBound);

                while (isFinish)
                {
                    if (this.Window == null)
                        break;
                    // Blocks until the next drag or up event. Other events stay queued, so
                    // MouseMoved and MouseExited do not update hover until the loop ends.
                    theEvent = this.Window.NextEventMatchingMask((NSEventMask.LeftMouseDragged | NSEventMask.LeftMouseUp));
                    convertPointToWindow = this.ConvertPointFromView(theEvent.LocationInWindow, null);
                    isMouseInPopup = IsMouseInRect(convertPointToWindow, this.PopupBound);
                    isMouseInButton = IsMouseInRect(convertPointToWindow, rtButtonForFollowMouse);

                    switch (theEvent.Type)
                    {
                        //click
                        case NSEventType.LeftMouseUp:

                            isFinish = false;
                            // A release in the popup strip is checked before one in the main area.
                            if (isMouseInPopup && this._isMouseDownPopupButton && !this.Hidden)
                            {
                                PopupButtonClick?.Invoke(this, EventArgs.Empty);
                            }
                            else if (isMouseInButton && _isMouseDownInButton && !this.Hidden)
                            {
                                if (_mouseClick)
                                {
                                    // The DoubleClick handler only fires when the up event carries
                                    // a click count of 2 and a handler is set; other counts go
                                    // to base.MouseDown like a single click.
                                    if (theEvent.ClickCount == 2 && DoubleClick != null)
                                    {
                                        DoubleClick?.Invoke(this, EventArgs.Empty);
                                    }
                                    else
                                        base.MouseDown(theEvent);
                                }
                            }
                            // Both press flags are cleared after every mouse-up, whether or not it
                            // clicked, which redraws the normal state.
                            this.isMouseDownInButton = false;
                            isMouseDownInPopup = false;
                            break;
                        //dragged
                        case NSEventType.LeftMouseDragged:
                            isMouseEnteredPopup = IsMouseInRect(convertPointToWindow, rtButtonForFollowMouse);
                            break;
                    }

                }
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "tbSpecialButton.MouseDown");
            }
        }

        /// <summary>
        /// Clears the pressed and popup fields without redrawing. Only the hover change through
        /// IsMouseEntered redraws and raises MouseEnter, and only if hover was on.
        /// </summary>
        public void Reset()
        {
            this._isMouseDownInButton = false;
            this._isMouseInPopupButton = false;
            this._isMouseDownPopupButton = false;
            this.IsMouseEntered = false;
        }

        private void ReleaseDesignerOutlets()
        {

        }
    }
}
