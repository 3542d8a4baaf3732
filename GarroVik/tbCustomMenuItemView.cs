/*
 * Custom view for an NSMenuItem that draws a hover highlight, an image shown only while the item
 * is On, and the title. It turns a completed click into radio-style selection: every menu item
 * with another Tag goes Off, its own item goes On, the menu closes and StateChanged is raised.
 * Sibling views shared through MenuItemViews let the view under the mouse clear hover on the
 * others. Hover lives in IsMouseEntered, whose setter triggers redraws, and the tracking area is
 * rebuilt whenever AppKit updates tracking areas.
 */
using System;
using System.Collections.Generic;
using AppKit;
using CoreGraphics;
using Foundation;

namespace GarroVik
{
    public class tbCustomMenuItemView : NSView
    {
        /// <summary>
        /// Set by MouseDown and consumed by MouseUp, so only a press that began in this view can
        /// select its item.
        /// </summary>
        private bool _blnMouseDown = false;

        NSDictionary _dictBackground = new NSDictionary();
        /// <summary>
        /// Sibling views of the same menu; MouseMoved clears hover on them.
        /// </summary>
        public List<tbCustomMenuItemView> MenuItemViews { get; set; }

        /// <summary>
        /// Set only by the four-argument constructor; with the other constructors it stays null,
        /// yet MouseUp and DrawRect read it.
        /// </summary>
        public NSMenuItem MenuItem
        {
            get
            {
                return _menuItem;
            }
        }

        public string Title
        {
            get
            {
                return _strTitle;
            }
            // No redraw is requested; the new text shows on the next draw.
            set
            {
                _strTitle = value;
            }
        }

        private NSCellStateValue _state;
        /// <summary>
        /// Raises StateChanged only when the value actually changes. MouseUp sets the menu item's
        /// State, not this property.
        /// </summary>
        public NSCellStateValue State
        {
            get
            {
                return _state;
            }
            set
            {
                if (_state != value)
                {
                    _state = value;
                    onStateChanged();
                }
            }
        }

        private void onStateChanged()
        {
            StateChanged?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Loaded once per view when it is constructed; only drawSelectedBackgroundImage reads it.
        /// </summary>
        NSImage SelectedBackgroundImage = ResourcesHelper.GetImage("tbv-selected-bg.tiff");

        private string _strTitle = "";

        private NSImage _selectedBackgroundImage;

        //Menu项前面的图标 OnImage
        private NSImage _stateOnImage;

        //Menu源对象
        private NSMenuItem _menuItem;

        //字体
        private NSFont _fontMenuItem;

        /// <summary>
        /// Starts with an empty delegate, so raising the event works with no subscribers.
        /// </summary>
        public event EventHandler StateChanged = delegate { };

        public tbCustomMenuItemView()
        {
            Initialize();
        }

        public tbCustomMenuItemView(IntPtr handle) : base(handle)
        {
            Initialize();
        }

        [Export("initWithCoder:")]
        public tbCustomMenuItemView(NSCoder coder) : base(coder)
        {
            Initialize();
        }

        void Initialize()
        {
        }

        /// <summary>
        /// The font may be null; DrawRect then substitutes a 12-point system font and stores it
        /// here.
        /// </summary>
        public tbCustomMenuItemView(string title, NSImage stateOnImage, NSMenuItem menuItem, NSFont font)
        {
            _strTitle = title;
            _stateOnImage = stateOnImage;
            _menuItem = menuItem;
            _fontMenuItem = font;
        }

        public override void AwakeFromNib()
        {
            base.AwakeFromNib();
        }

        NSTrackingArea _trackingArea;
        NSTrackingArea TrackingArea
        {
            get
            {
                if (_trackingArea == null)
                {
                    _trackingArea = new NSTrackingArea(
                        Bounds,
                        NSTrackingAreaOptions.InVisibleRect
                        | NSTrackingAreaOptions.ActiveAlways
                        | NSTrackingAreaOptions.MouseEnteredAndExited
                        | NSTrackingAreaOptions.MouseMoved,
                        this,
                        null);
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

                // The same remove, null and re-add rebuild as in TBTableRowView; any exception is
                // swallowed.
                base.UpdateTrackingAreas();
                RemoveTrackingArea(TrackingArea);
                TrackingArea = null;
                AddTrackingArea(TrackingArea);
            }
            catch
            {

            }
        }

        /// <summary>
        /// 鼠标移动
        /// </summary>
        /// <param name="theEvent"></param>
        public override void MouseMoved(NSEvent theEvent)
        {
            //鼠标移入其他节点，恢复该节点的划过状态
            if (MenuItemViews != null)
            {
                // Clears hover on each sibling for which Compare with this view's Identifier
                // returns false and that is still hovered. Only one item then stays highlighted
                // even when no exit event reached the old one.
                foreach (var item in MenuItemViews)
                {
                    if (!(item.Identifier.Compare(Identifier)) && item.IsMouseEntered)
                    {
                        item.IsMouseEntered = false;
                    }
                }
            }



            //鼠标高亮显示
            IsMouseEntered = true;
            // This view is marked hovered after its siblings are cleared.
            base.MouseMoved(theEvent);
        }

        public override void MouseExited(NSEvent theEvent)
        {
            IsMouseEntered = false;
            base.MouseExited(theEvent);
        }

        //鼠标抬起
        public override void MouseUp(NSEvent theEvent)
        {
            // A release without a prior press here only leaves; a release outside the row just
            // clears the flag.
            if (_blnMouseDown)
            {
                _blnMouseDown = false;

                CGRect rect = Frame;
                CGPoint p = theEvent.LocationInWindow;

                // Offset that maps the window location onto this row, treating Tag as the item's
                // index from the top and every row as equally tall. E.g. 4 items, Tag 1 and height
                // 22 give m = (4 - 1 - 1) * 22 = 44, and the test checks p.Y - 44 against Frame's
                // Y range.
                nfloat m = ((nfloat)(this.MenuItem.Menu.Count - _menuItem.Tag - 1) * rect.Height);

                if (p.X > rect.X
                    && p.X < rect.X + rect.Width
                    && p.Y - m > rect.Y
                    && (p.Y - m) < (rect.Y + rect.Height))
                {
                    // Every item with a different Tag is switched Off and its view redrawn, so
                    // that exactly this Tag ends up checked.
                    NSMenuItem[] ns = _menuItem.Menu.ItemArray();
                    foreach (var item in ns)
                    {
                        if (item.Tag != _menuItem.Tag)
                        {
                            item.State = NSCellStateValue.Off;
                            item.View.NeedsDisplay = true;
                        }
                    }
                    _menuItem.State = NSCellStateValue.On;
                    IsMouseEntered = false;
                    // Closes the menu before StateChanged fires, so handlers run after dismissal
                    // has started.
                    _menuItem.Menu.CancelTracking();
                    NeedsDisplay = true;
                    if (StateChanged != null)
                    {
                        StateChanged(this, EventArgs.Empty);
                    }
                }

            }
        }

        public override void MouseDown(NSEvent theEvent)
        {
            // The base class is not called, so the press is recorded here only.
            _blnMouseDown = true;
        }

        /// <summary>
        /// Left-aligned, with tail truncation, so a title wider than its rect ends in an ellipsis.
        /// The dictionary is returned even if filling it throws.
        /// </summary>
        private NSMutableDictionary getTextAttrible(NSObject textColor, NSObject font)
        {
            NSMutableDictionary md = new NSMutableDictionary();
            try
            {
                NSMutableParagraphStyle ps = new NSMutableParagraphStyle();
                ps.Alignment = NSTextAlignment.Left;
                ps.LineBreakMode = NSLineBreakMode.TruncatingTail;
                md.SetValueForKey(textColor, NSStringAttributeKey.ForegroundColor);
                md.SetValueForKey(font, NSStringAttributeKey.Font);
                md.SetValueForKey(ps, NSStringAttributeKey.ParagraphStyle);
            }
            catch (Exception e)
            {
                Log.Warning(e, "tbCustomMenuitemView.getTextAttrible");
            }
            return md;
        }

        private bool _MouseEntered = false;
        public bool IsMouseEntered
        {
            get
            {
                return _MouseEntered;
            }
            set
            {
                // A redraw is requested only on an actual change.
                if (_MouseEntered != value)
                {
                    _MouseEntered = value;
                    NeedsDisplay = true;
                }
            }
        }

        /// <summary>
        /// Lays out the row: hover fill over Bounds, then the image at x = 8 centered vertically,
        /// drawn only while the item is On. Its width is reserved even when Off, so titles line up.
        /// E.g. a 200×22 frame with a 16×16 image puts the image at (8, 3) and the text at x = 32
        /// with width 200 - 32 - 60 = 108.
        /// </summary>
        public override void DrawRect(CGRect dirtyRect)
        {
            NSColor colorTextForeground = ThemeColor.BlackColor;
            try
            {
                CGRect RECT = this.Frame;

                

                if (IsMouseEntered)
                {
                    ThemeColor.CustomizedMenuItemHoverColor.Set();
                    NSBezierPath.FillRect(this.Bounds);
                }

                CGRect rect = CGRect.Empty;
                CGRect rect_from = CGRect.Empty;
                NSImage img = _stateOnImage;
                nfloat topMargin = 0;
                nfloat leftMargin = 8;

                nfloat iw = 0;
                nfloat ih = 0;
                nfloat w = 0;
                nfloat h = 0;
                if (img != null)
                {


                    iw = img.Size.Width;
                    ih = img.Size.Height;
                    topMargin = (RECT.Height - ih) / 2;
                    rect = new CGRect(leftMargin, topMargin, iw, ih);
                    rect_from = new CGRect(0, 0, iw, ih);
                    if (_menuItem.State == NSCellStateValue.On)
                    {
                        img.Draw(rect, rect_from, NSCompositingOperation.SourceOver, 1f);
                    }

                }

                if (_fontMenuItem == null)
                {
                    _fontMenuItem = ThemeFont.SystemFontOfSize(12);
                }


                leftMargin +=iw + 8;
                h = 0;
                w = RECT.Width- leftMargin - 60;
                NSString textNstring = new NSString(_strTitle);
                NSMutableDictionary diction = getTextAttrible(colorTextForeground, _fontMenuItem);
                h = textNstring.StringSize(diction).Height;
                // Centers the text height in the row plus one point, e.g. (22 - 15) / 2 + 1 = 4.5.
                topMargin = (RECT.Height - h) / 2 + 1;

                rect = new CGRect(
                    leftMargin,
                    topMargin,
                    w,
                    h);

                textNstring.DrawString(rect, diction);

                // The string and the attribute dictionary are created on every draw and disposed
                // here. An exception skips this and leaves the row partly painted.
                textNstring.Dispose();
                diction.Dispose();
            }
            catch (Exception) {
            }

        }

        /// <summary>
        /// Builds a nine-part image from SelectedBackgroundImage sized to Frame and caches it. This
        /// class never clears the cache, so later draws reuse the size of the first build.
        /// </summary>
        private void drawSelectedBackgroundImage()
        {
            CGRect rectFrame = Frame;
            CGRect rectDraw = CGRect.Empty;
            CGRect rectFrom = CGRect.Empty;

            NSImage imgBackground = null;

            using (new NSAutoreleasePool())
            {
                imgBackground = _selectedBackgroundImage;

                if (imgBackground == null)
                {
                    NSImage imgRoot = SelectedBackgroundImage;

                    if (imgRoot == null)
                    {
                        imgRoot = ResourcesHelper.GetImage("tbv-selected-bg.tiff");
                    }

                    imgBackground = imgRoot.GetNinePartImage(Frame, "5,5,5,5");

                    _selectedBackgroundImage = imgBackground;
                }

                if (imgBackground != null)
                {
                    rectDraw = new CGRect(0, 0, rectFrame.Width, rectFrame.Height);

                    imgBackground.Draw(
                        rectDraw,
                        rectDraw,
                        NSCompositingOperation.SourceOver,
                        1f,
                        true,
                        _dictBackground);
                }


            }


        }


    }

}
