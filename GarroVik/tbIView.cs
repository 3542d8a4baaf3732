/*
 * Draws an image and a single-line title, both centred in the view, and can act as a push button.
 * The selected image replaces the normal one only when it is non-null. A tracking area feeds
 * MouseEntered and MouseExited, which maintain the pointer-inside flag. With IsButton set, a press
 * dims the image less, and a release raises Activated only if the press happened and the pointer
 * is still inside. Leaving the view or clearing IsSelected cancels a pending press, and a title
 * attribute cache is built once on the first titled draw.
 */
using System;
using Foundation;
using CoreGraphics;
using AppKit;
namespace GarroVik
{
    [Register("tbIView")]
    public class tbIView : NSView, IControl
    {
        /// <summary>
        /// Empty hints dictionary, reused for every image draw.
        /// </summary>
        private NSDictionary _imgAttr;

        /// <summary>
        /// When false, mouse presses go to base, Activated is never raised, and the image is drawn
        /// fully opaque.
        /// </summary>
        public bool IsButton { get; set; }

        private bool _blnMouseDown = false;
        /// <summary>
        /// Pressed state; changing it triggers a redraw so the opacity updates.
        /// </summary>
        private bool IsMouseDown
        {
            get
            {
                return _blnMouseDown;
            }
            set
            {
                if (_blnMouseDown != value)
                {
                    _blnMouseDown = value;
                    this.NeedsDisplay = true;
                }
            }
        }

        private bool _blnMouseEnterd = false;
        /// <summary>
        /// Set by MouseEntered and cleared by MouseExited. MouseUp requires it before raising
        /// Activated.
        /// </summary>
        private bool IsMouseEnted
        {
            get
            {
                return _blnMouseEnterd;
            }
            set
            {
                if (_blnMouseEnterd != value)
                {
                    _blnMouseEnterd = value;

                    this.NeedsDisplay = true;
                }
            }
        }

        /// <summary>
        /// Raised by MouseUp after a press and release inside the view while IsButton is set.
        /// </summary>
        public event EventHandler Activated;
        public object Object { get; set; }
        public string Title { get; set; }
        public NSColor TextColor { get; set; }
        /// <summary>
        /// Built from TextColor and Font at the first titled draw. Nothing later resets it, so
        /// later changes to those two properties are not picked up.
        /// </summary>
        private NSDictionary _textAttr;

        private NSFont _font;
        public NSFont Font
        {
            get
            {
                if (_font == null)
                {
                    _font = ThemeFont.SystemFontRegular;
                }
                return _font;
            }
            set
            {
                _font = value;
            }
        }

        private bool _isSelected;
        /// <summary>
        /// Clearing selection also clears any pending press, even when the selection was already
        /// false.
        /// </summary>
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

                if (!value)
                {
                    IsMouseDown = false;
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

        private NSColor _selectedTextColor = NSColor.White;
        public NSColor SelectedTextColor
        {
            get { return _selectedTextColor; }
            set { _selectedTextColor = value; }
        }

        private NSColor _normalTextColor = ThemeColor.BlackColor;
        public NSColor NormalTextColor
        {
            get { return _normalTextColor; }
            set { _normalTextColor = value; }
        }

        #region Construct
        public tbIView()
        {
        }

        public tbIView(IntPtr handle) : base(handle)
        {

        }
        #endregion

        #region IControl Implementation
        public string ControlType
        {
            get { return "Button"; }
        }


        #endregion

        /// <summary>
        /// Removes the current area, nulls the field so the getter creates a new one from the
        /// current Bounds, and adds it. The removal must come before the nulling so it targets the
        /// old instance.
        /// </summary>
        public override void UpdateTrackingAreas()
        {
            base.UpdateTrackingAreas();

            RemoveTrackingArea(TrackingArea);
            TrackingArea = null;
            AddTrackingArea(TrackingArea);
        }

        private NSTrackingArea _trackingArea;
        /// <summary>
        /// Lazily creates an area covering Bounds that reports enter, exit and move events at all
        /// times.
        /// </summary>
        private NSTrackingArea TrackingArea
        {
            get
            {
                if (_trackingArea == null)
                {
                    _trackingArea = new NSTrackingArea(Bounds, NSTrackingAreaOptions.MouseEnteredAndExited | NSTrackingAreaOptions.InVisibleRect | NSTrackingAreaOptions.ActiveAlways | NSTrackingAreaOptions.MouseMoved, this, null);
                }

                return _trackingArea;
            }
            set
            {
                _trackingArea = value;
            }
        }

        /// <summary>
        /// Centres the image within Bounds and then the title. Any exception is logged and ends the
        /// pass.
        /// </summary>
        public override void DrawRect(CGRect dirtyRect)
        {

            try
            {
                using (var pool = new NSAutoreleasePool())
                {
                    CGRect FrameRect = Bounds;
                    NSImage imgToDraw = NormalImage;
                    // A null SelectedImage leaves the normal image in place while selected.
                    if (IsSelected)
                    {
                        if (SelectedImage != null)
                            imgToDraw = SelectedImage;
                    }

                    if (imgToDraw != null)
                    {
                        CGSize imageSize = imgToDraw.Size;
                        CGRect imgBounds = new CGRect(0, 0, imageSize.Width, imageSize.Height);

                        nfloat widthBegin;
                        nfloat heightBegin;

                        // An image wider than the view starts at x=0 and is squeezed into the view
                        // width, because the source rect keeps the full image. A narrower one is
                        // centred at a whole-point offset; for example, a 24-wide image in 100
                        // gives x=38.
                        if (imageSize.Width > FrameRect.Width)
                        {
                            widthBegin = 0;
                        }
                        else
                        {
                            widthBegin = (int)((FrameRect.Width - imageSize.Width) / 2);
                        }

                        nfloat destWidth;
                        nfloat destHeight;

                        if (imageSize.Width > FrameRect.Width)
                        {
                            destWidth = FrameRect.Width;
                        }
                        else
                        {
                            destWidth = imageSize.Width;
                        }

                        // The same rule applies vertically. For example, a 24-high image in 40
                        // gives y=8; one taller than the view is squeezed to the view height.
                        if (imageSize.Height > FrameRect.Height)
                        {
                            heightBegin = 0;
                            destHeight = FrameRect.Height;
                        }
                        else
                        {
                            heightBegin = (int)((FrameRect.Height - imageSize.Height) / 2);
                            destHeight = imageSize.Height;
                        }

                        //根据绘图参数绘图
                        CGRect toRect = new CGRect(widthBegin, heightBegin, destWidth, destHeight);

                        if (_imgAttr == null)
                        {
                            _imgAttr = new NSDictionary();
                        }

                        // A button draws at 0.8 opacity while idle and fully opaque while pressed;
                        // a non-button is always opaque.
                        float opa = 0.8f;
                        if (!IsButton || _blnMouseDown)
                        {
                            opa = 1f;
                        }
                        imgToDraw.Draw(toRect, imgBounds, NSCompositingOperation.SourceOver, opa, true, _imgAttr);
                    }


                    if (Title.IsNotEmpty())
                    {
                        if (_textAttr == null)
                        {
                            _textAttr = getTextAttrible();
                        }

                        using (var strTitle = new NSAttributedString(Title, _textAttr))
                        {
                            var stringHeight = strTitle.Size.Height;
                            var textOffset = stringHeight - (Font.Ascender + (nfloat)Math.Abs(Font.Descender));
                            var centerHeight = (FrameRect.Height - stringHeight) / 2;

                            // A flipped view has Y growing downward, so the shift is applied in
                            // the opposite direction.
                            if (IsFlipped)
                            {
                                centerHeight = centerHeight - textOffset / 2;
                            }
                            else
                            {
                                centerHeight = centerHeight + textOffset / 2;
                            }

                            // Drawn across the full width so the centred paragraph style does the
                            // horizontal centring.
                            strTitle.DrawInRect(new CGRect(FrameRect.X, centerHeight, FrameRect.Width, stringHeight));
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "tbIView.DrawRect");
            }
        }

        /// <summary>
        /// Centred text truncated at the tail, using TextColor or black when it is null.
        /// </summary>
        private NSMutableDictionary getTextAttrible()
        {

            NSMutableDictionary dict = new NSMutableDictionary();

            NSMutableParagraphStyle style = new NSMutableParagraphStyle();
            style.Alignment = NSTextAlignment.Center;
            style.LineBreakMode = NSLineBreakMode.TruncatingTail;

            dict.SetValueForKey(TextColor ?? NSColor.Black, NSStringAttributeKey.ForegroundColor);
            dict.SetValueForKey(style, NSStringAttributeKey.ParagraphStyle);
            dict.SetValueForKey(Font, NSStringAttributeKey.Font);

            return dict;
        }

        /// <summary>
        /// A button consumes the press without calling base.
        /// </summary>
        public override void MouseDown(NSEvent theEvent)
        {
            if (!IsButton)
            {
                base.MouseDown(theEvent);
                return;
            }

            IsMouseDown = true;

        }

        public override void MouseEntered(NSEvent theEvent)
        {
            this.IsMouseEnted = true;
            base.MouseEntered(theEvent);
        }
        /// <summary>
        /// Leaving the view cancels a pending press, so a release outside does not raise Activated.
        /// </summary>
        public override void MouseExited(NSEvent theEvent)
        {
            this.IsMouseEnted = false;
            IsMouseDown = false;
            base.MouseExited(theEvent);
        }
        /// <summary>
        /// The press flag is cleared on every release, whether or not Activated fired, and the
        /// event still goes to base.
        /// </summary>
        public override void MouseUp(NSEvent theEvent)
        {
            if (_blnMouseDown && IsButton && _blnMouseEnterd)
            {
                Activated?.Invoke(this, EventArgs.Empty);
            }
            IsMouseDown = false;
            base.MouseUp(theEvent);
        }
    }
}
