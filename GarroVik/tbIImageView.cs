/*
 * Draws a vertical stack inside an image view: the Image, then a centred title, then wrapped body
 * text, then an underlined clickable button title with an optional icon. The Image is drawn either
 * as-is or, when ImageSplit is set, as a nine-part background that fills the frame. DrawRect
 * places each block 20 points below the bounds of the block above, passing the current bottom edge
 * along in img_BoundRect and boundRect. Colour and font setters null the cached attribute
 * dictionaries so the next draw rebuilds them. DrawRect stores the button title rectangle in
 * _buttonRect, which ButtonFrame, Reset and the cursor methods read. A mouse down followed by a
 * mouse up raises ButtonClick whenever ButtonTitle is non-empty.
 */
using System;
using Foundation;
using CoreGraphics;
using AppKit;

namespace GarroVik
{
    /// <summary>
    /// Registers the class with the Objective-C runtime under this name, so nib files can create
    /// it; renaming the string breaks those references.
    /// </summary>
    [Register("tbIImageView")]
    public class tbIImageView : NSImageView, IControl
    {
        /// <summary>
        /// Invoked from MouseUp when a press and release happen while ButtonTitle is non-empty. The
        /// release does not have to land inside _buttonRect.
        /// </summary>
        public EventHandler ButtonClick;

        public string ImageSplit { get; set; }
        public string DisplayTitle { get; set; }
        /// <summary>
        /// The setter only nulls the cached title attributes and requests a redraw when the colour
        /// actually changes.
        /// </summary>
        private NSColor _DisplayTitleColor = ThemeColor.GrayColor;
        public NSColor DisplayTitleColor
        {
            get { return _DisplayTitleColor; }
            set
            {
                if (_DisplayTitleColor != value)
                {
                    _DisplayTitleColor = value;
                    _displayTitleAttr = null;
                    NeedsDisplay = true;
                }
            }
        }
        private NSFont _DisplayTitleFont;
        /// <summary>
        /// Falls back to the regular theme font on first read. The setter nulls the cached title
        /// attributes but does not request a redraw.
        /// </summary>
        public NSFont DisplayTitleFont
        {
            get
            {
                if (_DisplayTitleFont == null)
                {
                    _DisplayTitleFont = ThemeFont.SystemFontRegular;
                }
                return _DisplayTitleFont;
            }
            set
            {
                _DisplayTitleFont = value;
                _displayTitleAttr = null;
            }
        }
        public string DisplayText { get; set; }

        private NSFont _DisplayTextFont;
        public NSFont DisplayTextFont
        {
            get
            {
                if (_DisplayTextFont == null)
                {
                    _DisplayTextFont = ThemeFont.SystemFontOfSize(12);
                }
                return _DisplayTextFont;
            }
            set
            {
                _DisplayTextFont = value;
            }
        }
        private NSColor _DisplayTextColor = ThemeColor.GrayColor;
        public NSColor DisplayTextColor
        {
            get { return _DisplayTextColor; }
            set
            {
                if (_DisplayTextColor != value)
                {
                    _DisplayTextColor = value;
                    _displayTextAttr = null;
                    NeedsDisplay = true;
                }
            }
        }
        private string _ButtonTitle = "";
        public string ButtonTitle
        {
            get
            {
                return _ButtonTitle;
            }
            set
            {
                _ButtonTitle = value;
                // Every assignment clears ButtonKey, even when the title is unchanged, so
                // ButtonKey must be set after ButtonTitle.
                ButtonKey = "";
            }
        }

        private NSImage _buttonImage;
        public NSImage ButtonImage
        {
            get
            {
                return _buttonImage;
            }
            set
            {
                _buttonImage = value;
                this.NeedsDisplay = true;
            }
        }
        private NSCellImagePosition _ButtonImagePosition = NSCellImagePosition.ImageRight;
        public NSCellImagePosition ButtonImagePosition
        {
            get
            {
                return _ButtonImagePosition;
            }
            set
            {
                _ButtonImagePosition = value;
                this.NeedsDisplay = true;
            }
        }
        public string ButtonKey { get; set; }

        private NSFont _ButtonFont;
        public NSFont ButtonFont
        {
            get
            {
                if (_ButtonFont == null)
                {
                    _ButtonFont = ThemeFont.SystemFontRegular;
                }
                return _ButtonFont;
            }
            set
            {
                _ButtonFont = value;
            }
        }
        public float ButtonPostion { get; set; }

        private NSColor _ButtonTextColor;
        /// <summary>
        /// The setter nulls _buttonTitleAttr. This is also the point at which a changed ButtonFont
        /// reaches the button text, because the font is only copied into the dictionary when the
        /// dictionary is rebuilt.
        /// </summary>
        public NSColor ButtonTextColor
        {
            get
            {
                if (_ButtonTextColor == null)
                {
                    _ButtonTextColor = ThemeColor.BlueColor;
                }
                return _ButtonTextColor;
            }
            set
            {
                _ButtonTextColor = value;
                _buttonTitleAttr = null;
            }
        }
        public float StringValueSpace { get; set; }

        private CGPoint _mousePoint = CGPoint.Empty;

        /// <summary>
        /// Set by DrawRect to the drawn button title rectangle. It stays empty until a draw with a
        /// non-empty ButtonTitle, and it is not cleared when the title is removed.
        /// </summary>
        private CGRect _buttonRect = CGRect.Empty;
        /// <summary>
        /// Attribute caches for title, body text and button text. Each one is built on first use in
        /// DrawRect and nulled by the setters that affect it.
        /// </summary>
        private NSMutableDictionary _displayTitleAttr;
        private NSMutableDictionary _displayTextAttr;
        private NSMutableDictionary _buttonTitleAttr;
        /// <summary>
        /// The hints dictionary passed to every image Draw call. DrawRect creates it only when
        /// Image is non-null.
        /// </summary>
        private NSMutableDictionary _dictBackground;
        /// <summary>
        /// _oldFrame and _oldImage record the frame and Image used by the last nine-part build, and
        /// _selectedBackgroundImage holds its result.
        /// </summary>
        private CGRect _oldFrame = CGRect.Empty;
        private NSImage _oldImage;
        private bool _mouseDown;
        private bool _isSelected;
        private NSImage _selectedBackgroundImage;

        public bool IsSelected
        {
            get { return _isSelected; }
            set
            {
                if (_isSelected != value)
                {
                    _isSelected = value;
                    this.NeedsDisplay = true;
                }
            }
        }

        private NSImage _selectedImage;
        public NSImage SelectedImage
        {
            get
            {
                return _selectedImage;
            }
            set
            {
                _selectedImage = value;
            }
        }

        private NSImage _normalImage;
        public NSImage NormalImage
        {
            get
            {
                return _normalImage;
            }
            set
            {
                _normalImage = value;
                this.NeedsDisplay = true;
            }
        }

        public NSColor SelectedTextColor { get; set; }

        public NSColor NormalTextColor { get; set; }

        /// <summary>
        /// The button title rectangle from the most recent draw, in view coordinates.
        /// </summary>
        public CGRect ButtonFrame
        {
            get { return _buttonRect; }
        }

        #region Construct
        public tbIImageView()
        {
        }

        /// <summary>
        /// Used by the runtime when it wraps an existing native instance, such as one loaded from a
        /// nib.
        /// </summary>
        public tbIImageView(IntPtr handle) : base(handle)
        {

        }
        #endregion

        #region IControl Implementation
        /// <summary>
        /// Fixed identifier reported through IControl.
        /// </summary>
        public string ControlType
        {
            get { return "Image"; }
        }
        #endregion

        /// <summary>
        /// Clears content through the property setters, so the colour setters also discard the
        /// cached attributes. The pointing-hand rectangle is removed, but _buttonRect keeps its
        /// last value until the next draw with a button.
        /// </summary>
        public void Reset()
        {
            ButtonKey = "";
            ButtonImage = null;
            ButtonTitle = "";
            DisplayText = "";
            DisplayTitle = "";
            Image = null;
            DisplayTitleColor = ThemeColor.GrayColor;
            DisplayTextColor = ThemeColor.GrayColor;
            if (!_buttonRect.IsEmpty)
            {
                RemoveCursorRect(_buttonRect, NSCursor.PointingHandCursor);
            }

        }

        /// <summary>
        /// Applies nib-time defaults after base set-up. It then adds one tracking area; because
        /// InVisibleRect makes that area follow the visible rect, it does not need to be rebuilt on
        /// resize.
        /// </summary>
        public override void AwakeFromNib()
        {
            base.AwakeFromNib();

            DisplayTitle = "";
            DisplayTitleFont = ThemeFont.SystemFontOfSize(18);
            ButtonTextColor = ThemeColor.BlueColor;
            ButtonFont = ThemeFont.SystemFontOfSize(14);
            ButtonPostion = 10f;
            ButtonImagePosition = NSCellImagePosition.ImageLeft;

            var ta = new NSTrackingArea(Bounds, NSTrackingAreaOptions.MouseEnteredAndExited | NSTrackingAreaOptions.InVisibleRect | NSTrackingAreaOptions.ActiveAlways | NSTrackingAreaOptions.MouseMoved, this, null);
            this.AddTrackingArea(ta);
        }

        /// <summary>
        /// Builds the nine-part background and draws it across the whole frame. The slice result is
        /// cached and rebuilt only when the frame or Image differs from the previous call.
        /// </summary>
        private void drawBackgroundImage()
        {
            using (var pool = new NSAutoreleasePool())
            {

                CGRect FrameRect = this.Frame;
                CGRect rectTo = CGRect.Empty;
                NSImage imgBackground = null;
                // The nine-part background is rebuilt only when the frame or Image changes; otherwise the
                // cached slice result is reused.
                if (FrameRect.Equals(_oldFrame) && Image == _oldImage)
                {
                    imgBackground = _selectedBackgroundImage;
                }
                // These fields are updated on every call, so the next comparison is always against
                // the most recent state.
                _oldFrame = FrameRect;
                _oldImage = Image;

                if (imgBackground == null)
                {
                    NSImage srcImg = Image;
                    if (srcImg == null)
                    {
                        // If Image is null, a bundled background resource is loaded instead.
                        srcImg = ResourcesHelper.GetImage("tbv-selected-bg.tiff");
                    }
                    // The sliced image is produced at the exact frame size, using ImageSplit as
                    // the split description.
                    imgBackground = srcImg.GetNinePartImage(FrameRect, ImageSplit);
                    _selectedBackgroundImage = imgBackground;
                }

                if (imgBackground != null)
                {
                    // The same rectangle serves as destination and source, because the nine-part
                    // image was built at frame size.
                    rectTo = new CGRect(0, 0, FrameRect.Width, FrameRect.Height);
                    imgBackground.Draw(rectTo, rectTo, NSCompositingOperation.SourceOver, 1, true, _dictBackground);
                }
            }
        }

        /// <summary>
        /// Lays blocks out from top to bottom, each block's Y depending on the one above. Any
        /// exception is logged and ends that pass.
        /// </summary>
        public override void DrawRect(CGRect dirtyRect)
        {
            try
            {
                // Releases autoreleased Cocoa objects created during this draw as soon as it
                // finishes.
                using (var pool = new NSAutoreleasePool())
                {
                    CGRect FrameRect = this.Frame;

                    #region Draw Image
                    CGSize imgSize = CGSize.Empty;
                    CGRect boundRect = CGRect.Empty;
                    CGRect img_BoundRect = CGRect.Empty;
                    CGRect temp_BoundRect = CGRect.Empty;
                    CGRect toRect = CGRect.Empty;
                    if (Image != null)
                    {
                        imgSize = Image.Size;
                        temp_BoundRect = new CGRect(0, 0, imgSize.Width, imgSize.Height);
                        // Centres the image horizontally and 70 points above vertical centre. For
                        // example, a 400×300 frame with a 100×80 image gives x=150 and
                        // y=(300-80)/2+70=180.
                        toRect = new CGRect((FrameRect.Width - imgSize.Width) / 2, (FrameRect.Height - imgSize.Height) / 2 + 70, imgSize.Width, imgSize.Height).ToInt();
                        if (_dictBackground == null)
                        {
                            _dictBackground = new NSMutableDictionary();
                        }

                        // With ImageSplit set, the background fills the frame, but toRect is still
                        // used below for laying out the text.
                        if (ImageSplit != null)
                        {
                            drawBackgroundImage();
                        }
                        else
                        {
                            Image.Draw(toRect, temp_BoundRect, NSCompositingOperation.SourceOver, 1, true, _dictBackground);
                        }

                        img_BoundRect = toRect;
                    }
                    else
                    {
                        // Without an image, a zero-height line at mid-height acts as the anchor,
                        // so the title lands 20 points below the centre.
                        img_BoundRect = new CGRect(0, (int)(FrameRect.Height / 2), FrameRect.Width, 0);
                    }
                    #endregion

                    #region Display Title

                    if (!string.IsNullOrEmpty(DisplayTitle))
                    {

                        if (_displayTitleAttr == null)
                        {
                            _displayTitleAttr = getTextAttrible(DisplayTitleColor, DisplayTitleFont);
                        }

                        NSString drawString = new NSString(DisplayTitle);
                        CGSize string_Size = drawString.StringSize(_displayTitleAttr);
                        // Example: a title 120 wide and 22 high under the image above gives
                        // x=(400-120)/2=140 and y=180-22-20=138.
                        CGPoint drawPoint = new CGPoint((FrameRect.Width - string_Size.Width) / 2, img_BoundRect.Y - string_Size.Height - 20).ToInt();
                        // The title bounds replace img_BoundRect, so the body text is placed under
                        // the title rather than the image.
                        img_BoundRect = new CGRect(drawPoint.X, drawPoint.Y, string_Size.Width, string_Size.Height);
                        drawString.DrawString(drawPoint, _displayTitleAttr);

                        drawString.Dispose();

                    }
                    #endregion

                    #region Display Text
                    if (!string.IsNullOrEmpty(DisplayText))
                    {
                        if (_displayTextAttr == null)
                        {
                            _displayTextAttr = getTextAttrible(DisplayTextColor, DisplayTextFont);
                        }
                        NSString drawString = new NSString(DisplayText);
                        CGSize string_Size = drawString.StringSize(_displayTextAttr);

                        // Estimates the wrapped height from a box half the frame wide. For
                        // example, with a 400-wide frame, real_Width=200; a string 500 wide and 15
                        // high gives scale 500/200+1=3.5 and a height of 52.5. The +1 allows one
                        // spare line.
                        var real_Width = FrameRect.Width / 2;
                        var sourceHeight_width_Scale = string_Size.Width / real_Width + 1;
                        var real_Height = string_Size.Height * sourceHeight_width_Scale;

                        // Starting at a quarter of the frame width centres the half-width box.
                        nfloat searchStringWith = real_Width / 2;
                        CGPoint drawPoint = new CGPoint(searchStringWith, img_BoundRect.Y - real_Height - 20);
                        boundRect = new CGRect(drawPoint.X, drawPoint.Y, real_Width, real_Height);
                        drawString.DrawString(boundRect, _displayTextAttr);

                        drawString.Dispose();
                    }
                    else
                    {
                        // Without body text, the button is positioned from the title, or from the
                        // image anchor when there is no title.
                        boundRect = img_BoundRect;
                    }
                    #endregion

                    #region Display Button
                    if (!string.IsNullOrEmpty(ButtonTitle))
                    {
                        NSString btnString = new NSString(ButtonTitle);
                        if (_buttonTitleAttr == null)
                        {
                            _buttonTitleAttr = getButtonTextAttrible(ButtonTextColor);
                        }

                        CGSize button_String_Size = btnString.StringSize(_buttonTitleAttr);

                        // Centres the button horizontally, 20 points below boundRect. The
                        // resulting rectangle is kept for hit cursors and ButtonFrame.
                        CGPoint button_DrawPoint = new CGPoint((FrameRect.Width - button_String_Size.Width) / 2, boundRect.Y - button_String_Size.Height - 20).ToInt();
                        _buttonRect = new CGRect(button_DrawPoint.X, button_DrawPoint.Y, button_String_Size.Width, button_String_Size.Height);

                        btnString.DrawString(button_DrawPoint, _buttonTitleAttr);

                        btnString.Dispose();

                        #region image

                        if (ButtonImage != null)
                        {
                            CGPoint imgPoint = CGPoint.Empty;
                            imgSize = ButtonImage.Size;

                            if (ButtonImagePosition == NSCellImagePosition.ImageLeft)
                            {
                                // The icon sits 10 points left of the text and is centred
                                // vertically on it. For example, a 21-high icon beside a 17-high
                                // title gives Y = title Y - 2.
                                imgPoint = new CGPoint(_buttonRect.X - imgSize.Width - 10, _buttonRect.Y - (imgSize.Height - _buttonRect.Height) / 2).ToInt();
                            }
                            else
                            {
                                // Any position other than ImageLeft puts the icon 10 points to the
                                // right of the text.
                                imgPoint = new CGPoint(_buttonRect.X + _buttonRect.Width + 10, _buttonRect.Y - (imgSize.Height - _buttonRect.Height) / 2).ToInt();
                            }

                            temp_BoundRect = new CGRect(imgPoint, imgSize);
                            img_BoundRect = new CGRect(new CGPoint(0, 0), imgSize);

                            ButtonImage.Draw(temp_BoundRect, img_BoundRect, NSCompositingOperation.SourceOver, 1, true, _dictBackground);
                        }
                        #endregion
                    }

                    #endregion

                }
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "tbIImageView.DrawRect");
            }
        }

        /// <summary>
        /// Alignment comes from the view and line breaking from its cell. ButtonFont is captured at
        /// build time.
        /// </summary>
        private NSMutableDictionary getButtonTextAttrible(NSObject textColor)
        {
            NSMutableParagraphStyle style = new NSMutableParagraphStyle();
            style.Alignment = Alignment;
            style.LineBreakMode = Cell.LineBreakMode;

            NSMutableDictionary dict = new NSMutableDictionary();
            dict.SetValueForKey(textColor, NSStringAttributeKey.ForegroundColor);
            dict.SetValueForKey(style, NSStringAttributeKey.ParagraphStyle);
            // Underline style 1 is a single underline, which marks the title as a link-like
            // button.
            dict.SetValueForKey(new NSNumber(1), NSStringAttributeKey.UnderlineStyle);
            dict.SetValueForKey(ButtonFont, NSStringAttributeKey.Font);

            return dict;

        }
        /// <summary>
        /// Centred paragraph style with the given colour and font, used for both the title and the
        /// body text.
        /// </summary>
        private NSMutableDictionary getTextAttrible(NSObject textColor, NSObject font)
        {


            NSMutableDictionary localdict = new NSMutableDictionary();

            NSMutableParagraphStyle style = new NSMutableParagraphStyle();
            style.Alignment = NSTextAlignment.Center;


            localdict.SetValueForKey(textColor, NSStringAttributeKey.ForegroundColor);
            localdict.SetValueForKey(font, NSStringAttributeKey.Font);
            localdict.SetValueForKey(style, NSStringAttributeKey.ParagraphStyle);

            return localdict;

        }

        /// <summary>
        /// Requests a redraw only when the point changes. MouseUp sets it to a window-coordinate
        /// location, not a view-coordinate one.
        /// </summary>
        public CGPoint CurrentMousePoint
        {
            get { return _mousePoint; }
            set
            {
                if (!_mousePoint.Equals(value))
                {
                    _mousePoint = value;
                    NeedsDisplay = true;
                }
            }
        }

        /// <summary>
        /// When a button title exists, the press is consumed and base is not called, so
        /// NSImageView's own mouse handling does not start.
        /// </summary>
        public override void MouseDown(NSEvent theEvent)
        {
            if (!string.IsNullOrEmpty(ButtonTitle))
            {
                _mouseDown = true;
            }
            else
            {
                base.MouseDown(theEvent);
            }
        }

        /// <summary>
        /// ButtonClick fires only for a release that follows a consumed press while the title is
        /// still set. All other releases go to base.
        /// </summary>
        public override void MouseUp(NSEvent theEvent)
        {

            if (_mouseDown)
            {
                if (!string.IsNullOrEmpty(ButtonTitle))
                {
                    CurrentMousePoint = theEvent.LocationInWindow;
                    _mouseDown = false;
                    ButtonClick?.Invoke(this, EventArgs.Empty);
                }
                else
                {
                    base.MouseUp(theEvent);
                }
            }
            else
            {
                base.MouseUp(theEvent);
            }

        }

        /// <summary>
        /// Schedules AddHandCursor to run half a second later through the Objective-C selector, so
        /// the cursor rectangle uses the _buttonRect produced by a pending redraw.
        /// </summary>
        public void RebindCursor()
        {
            PerformSelector(new ObjCRuntime.Selector("addHandCursor"), null, 0.5);
        }

        /// <summary>
        /// The export makes the selector resolvable by PerformSelector; removing it breaks
        /// RebindCursor.
        /// </summary>
        [Export("addHandCursor")]
        void AddHandCursor()
        {
            AddCursorRect(_buttonRect, NSCursor.PointingHandCursor);
        }
    }
}
