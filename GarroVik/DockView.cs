/*
 * Draws and drives a custom dock made of a dark main toolbar panel and a row of coloured status
 * tabs, and reports clicks on their items. Callers fill MainToolbars and StatusToolbars, then call
 * Refresh, which measures titles and images to size each item and sets the row widths. DrawRect
 * then paints the panel, its items and the tabs, and while painting it rewrites each item's
 * ActionBounds and each tab's horizontal position. hitTest reads those ActionBounds, so mouse
 * handling follows the last drawn layout. Hover and press state live in two fields whose setters
 * request a redraw only on change.
 */
using System;
using System.Collections.Generic;
using SeldeVia;
using AppKit;
using CoreGraphics;
using Foundation;
using Serilog;

namespace GarroVik
{
    public partial class DockView : NSView
    {

        /// <summary>
        /// Raised when the mouse is released over the same enabled, clickable item it was pressed
        /// on; the sender is that DockToolbarItem and the arguments are EventArgs.Empty.
        /// </summary>
        public EventHandler ButtonClick;

        /// <summary>
        /// Raised with true when the pointer enters the view, and with false when it leaves or when
        /// a press is released outside the view.
        /// </summary>
        public EventHandler<bool> MouseHit;

        /// <summary>
        /// Set only by Refresh, and only when MainToolbars has items, so it is zero before the
        /// first Refresh and keeps its old value if the list is later emptied.
        /// </summary>
        public nfloat MainToolbarWidth { get => _mainToolbarWidth; }
        nfloat _mainToolbarWidth = 0;

        public nfloat StatusToolbarWidth { get => _statusToolbarWidth; }
        nfloat _statusToolbarWidth = 0;

        /// <summary>
        /// Width the dock needs, the larger of the two measured rows: e.g. 230 for the main row and
        /// 470 for the tabs gives 470.
        /// </summary>
        public nfloat DockWidth { get => _mainToolbarWidth > _statusToolbarWidth ? _mainToolbarWidth : _statusToolbarWidth; }

        /// <summary>
        /// With the main panel shown the height is 62 + 30 = 92; with it hidden only the 30-point
        /// tab strip remains.
        /// </summary>
        public nfloat DockHeight
        {
            get
            {
                if (DrawMainToolbar)
                    return _toolbarHeight + _statusToolbarHeight;
                return _statusToolbarHeight;
            }
        }

        /// <summary>
        /// Exposes the 25-point side margin that Refresh adds to both ends of each row's width and
        /// uses as the first item's starting x.
        /// </summary>
        public nfloat ToolbarLRSplitWidth { get => _toolbarLRSplitWidth; }

        /// <summary>
        /// Decides which edge holds the status strip and which corners of the panel and tabs are
        /// rounded; None gives a panel rounded on all four corners.
        /// </summary>
        public DockModeEnum DockMode { get; set; } = DockModeEnum.Top;

        /// <summary>
        /// When false, the main panel and its items are neither drawn nor hit tested, and the end
        /// tabs may get an extra rounded corner.
        /// </summary>
        public bool DrawMainToolbar { get; set; } = true;

        /// <summary>
        /// 主工具栏项
        /// </summary>
        public List<DockToolbarItem> MainToolbars = new List<DockToolbarItem>();

        /// <summary>
        /// 状态栏项
        /// </summary>
        public List<DockToolbarItem> StatusToolbars = new List<DockToolbarItem>();

        /// <summary>
        /// Used by Refresh to measure main titles and by drawToolbarItem to draw them, so changing
        /// it needs another Refresh.
        /// </summary>
        public NSFont MainToolbarFont { get; set; } = ThemeFont.SystemFontOfSize(13);

        public NSFont StatusToolbarFont { get; set; } = ThemeFont.SystemFontOfSize(13);

        public DockView() : base() { }

        public DockView(IntPtr handle) : base(handle) { }

        /// <summary>
        /// Order matters: the panel background is filled before its items so they paint over it,
        /// and the tabs are drawn last.
        /// </summary>
        public override void DrawRect(CGRect dirtyRect)
        {
            if (DrawMainToolbar)
            {
                /*标题栏背景色绘制*/
                drawToolbar();

                /*绘制主工具栏项*/
                drawToolbarItems();
            }
            //绘制状态栏项
            drawStatusToolbar();
        }
        /// <summary>
        /// 更新工具栏的Bounds
        /// </summary>
        public void Refresh()
        {
            // Must be called after changing the item lists, titles, images or fonts and before
            // drawing, because every size used while painting comes from the Bounds computed here.
            nfloat tempWidth = 0;
            // Fixed 24 by 24 slot reserved for an item image, whatever the image's own size.
            CGSize sizeImg = new CGSize(24, 24);
            // x runs on from the main items into the status items without being reset;
            // drawStatusToolbar later replaces each tab's X with its drawn position.
            nfloat x = _toolbarLRSplitWidth;

            #region MainToolbars的Bounds设置

            if (MainToolbars.Count > 0)
            {
                var attri = getTextAttrible(ThemeColor.WhiteColor, MainToolbarFont);
                // Width starts with the 25-point margin on both sides, adds each item width plus
                // the 20-point gap, and drops the last gap after the loop: two 80-wide items give
                // 50 + 100 + 100 - 20 = 230.
                _mainToolbarWidth = _toolbarLRSplitWidth * 2;
                foreach (var item in MainToolbars)
                {
                    var sizeTemp = item.Title.StringSize(attri);
                    // Each main item is at least 80 wide, so a 50-wide title still yields an
                    // 80-wide item.
                    if (sizeTemp.Width < 80) sizeTemp.Width = 80;
                    var imgTemp = item.MouseExitImage ?? item.MouseHoverImage ?? item.DisableImage;
                    // With an image the item stacks the image slot, a 5-point gap and the title;
                    // e.g. a 16-high title gives 24 + 5 + 16 = 45, and y = (62 - 45) / 2 = 8.5
                    // centres it in the panel.
                    var height = (imgTemp != null ? sizeImg.Height + 5 : 0) + sizeTemp.Height;
                    var y = (_toolbarHeight - height) / 2;
                    // An image wider than the title widens the item to the image width.
                    var width = imgTemp != null && sizeTemp.Width < imgTemp.Size.Width ? imgTemp.Size.Width : sizeTemp.Width;
                    item.Bounds = new CGRect(x, y, width, height).ToInt();
                    // ActionBounds starts as the full item rect; drawToolbarItem narrows it to the
                    // title width when it paints.
                    item.ActionBounds = item.Bounds;
                    _mainToolbarWidth += item.Bounds.Width + _toolbarSplitWidth;
                    x += item.Bounds.Width + _toolbarSplitWidth;
                }
                _mainToolbarWidth -= _toolbarSplitWidth;
                // Each call to getTextAttrible creates a new dictionary, so every caller disposes
                // its own.
                attri.Dispose();
            }

            #endregion

            #region StatusToolbars的Bounds设置

            if (StatusToolbars.Count > 0)
            {
                var attri = getTextAttrible(ThemeColor.WhiteColor, StatusToolbarFont);
                _statusToolbarWidth = _toolbarLRSplitWidth * 2;
                foreach (var item in StatusToolbars)
                {
                    var sizeTemp = item.Title.StringSize(attri);
                    var imgTemp = item.MouseHoverImage ?? item.MouseExitImage ?? item.DisableImage;
                    // An image adds its 24-point slot plus 20 of padding; e.g. a 60-wide title
                    // with an image is 104, which the next line raises to the 140 minimum.
                    sizeTemp.Width += imgTemp != null ? sizeImg.Width + 20 : 0;
                    if (sizeTemp.Width < 140) sizeTemp.Width = 140; ;
                    _statusToolbarWidth += sizeTemp.Width;
                    // The content height is the taller of the image slot and the title, and serves
                    // only to compute y.
                    nfloat imgHeight = imgTemp != null ? sizeImg.Height : 0;
                    if (imgHeight < sizeTemp.Height) imgHeight = sizeTemp.Height;
                    var y = (_statusToolbarHeight - imgHeight) / 2;
                    // Tabs take the whole 30-point strip height and sit edge to edge with no gap.
                    item.Bounds = new CGRect(x, y, sizeTemp.Width, _statusToolbarHeight).ToInt();
                    item.ActionBounds = item.Bounds;
                    x += item.Bounds.Width;
                }
                attri.Dispose();
            }

            #endregion

            #region tool bar Left Right中间对齐

            // Re-centres the main items within the wider of the two rows, using their span from
            // the first item's left edge to the last item's right edge.
            if (MainToolbars.Count > 0)
            {
                tempWidth = MainToolbars[MainToolbars.Count - 1].Bounds.Right - MainToolbars[0].Bounds.Left;

                // e.g. a span of 180 inside a 470-wide dock gives x = (470 - 180) / 2 = 145 for
                // the first item; later items keep their widths and 20-point gaps.
                x = ((_statusToolbarWidth > _mainToolbarWidth ? _statusToolbarWidth : _mainToolbarWidth) - tempWidth) / 2;

                foreach (var item in MainToolbars)
                {
                    var temp = item.Bounds;
                    // Only Bounds moves here; ActionBounds is recomputed from Bounds the next time
                    // drawToolbarItem runs.
                    item.Bounds = new CGRect(x, temp.Y, temp.Width, temp.Height);
                    x += item.Bounds.Width + _toolbarSplitWidth;
                }
            }

            #endregion

            // Requests a repaint so the new layout is drawn and the hit areas are rebuilt from it.
            NeedsDisplay = true;
        }
        /// <summary>
        /// 获取工具栏文字通用属性
        /// </summary>
        /// <returns>The text attrible.</returns>
        /// <param name="textColor">Text color.</param>
        /// <param name="font">Font.</param>
        private NSMutableDictionary getTextAttrible(NSObject textColor, NSFont font)
        {
            // Holds the text colour, a centred and clipped paragraph style, and the font; the
            // centring is what places titles in the middle of the full-width rects they are drawn
            // into.
            var dict = new NSMutableDictionary();
            try
            {
                var parStyle = new NSMutableParagraphStyle
                {
                    Alignment = NSTextAlignment.Center
                };
                try
                {
                    parStyle.LineBreakMode = NSLineBreakMode.Clipping;
                }
                catch (Exception ex)
                {
                    Log.Warning(ex, "tbSpeciaButton.getTextAttrible.setLineBreakMode");
                    parStyle.LineBreakMode = NSLineBreakMode.Clipping;
                }
                dict.SetValueForKey(textColor, NSStringAttributeKey.ForegroundColor);
                dict.SetValueForKey(parStyle, NSStringAttributeKey.ParagraphStyle);
                dict.SetValueForKey(font, NSStringAttributeKey.Font);
            }
            catch (Exception ex)
            {
                // A failure is only logged, so a caller may get a dictionary missing some keys
                // instead of an exception.
                Log.Warning(ex, "tbSpeciaButton.getTextAttrible");
            }
            return dict;
        }
        /// <summary>
        /// 绘制状态栏工具项,
        /// 多个工具栏项(标签栏)以标签栏底部为上沿
        /// </summary>
        private void drawStatusToolbar()
        {
            // Sums the tab widths from Refresh so the whole row can be centred in the view: three
            // 140-wide tabs in a 600-wide view start at (600 - 420) / 2 = 90.
            nfloat width = 0;
            foreach (var item in StatusToolbars)
            {
                width += item.Bounds.Width;
            }
            nfloat left = (Bounds.Width - width) / 2;
            // In Bottom mode the strip is drawn at Height - 30, otherwise at 0.
            nfloat top = DockMode == DockModeEnum.Bottom ? Bounds.Height - _statusToolbarHeight : 0;
            // Radius of the rounded outer corners of the first and last tabs.
            nfloat arc = 10;
            for (int i = 0; i < StatusToolbars.Count; i++)
            {
                DockToolbarItem item = StatusToolbars[i];
                var nsbezierpath = new NSBezierPath
                {
                    LineCapStyle = NSLineCapStyle.Round,
                    LineJoinStyle = NSLineJoinStyle.Round
                };
                // The first tab rounds its outer corners and the last tab the opposite ones, while
                // middle tabs are plain rectangles; a single tab takes only this first-tab shape.
                if (i == 0)
                {
                    if (DockMode == DockModeEnum.Bottom)
                    {
                        var point = new CGPoint(left, top).ToInt();
                        nsbezierpath.MoveTo(point);
                        var point1 = new CGPoint(left + item.Bounds.Width, top);
                        nsbezierpath.LineTo(point1);
                        point1 = new CGPoint(left + item.Bounds.Width, top + _statusToolbarHeight);
                        nsbezierpath.LineTo(point1);
                        point1 = new CGPoint(left + arc, top + _statusToolbarHeight);
                        nsbezierpath.LineTo(point1);
                        point1 = new CGPoint(left, top + _statusToolbarHeight);
                        // CurveTo takes the end point first, then both control points; placing
                        // both controls on the corner point turns the corner into a curve of
                        // radius arc.
                        nsbezierpath.CurveTo(new CGPoint(left, top + _statusToolbarHeight - arc), point1, point1);
                        nsbezierpath.LineTo(point);
                    }
                    else
                    {

                        var point = new CGPoint(left + item.Bounds.Width, top).ToInt();
                        nsbezierpath.MoveTo(point);
                        var point1 = new CGPoint(left + item.Bounds.Width, top + _statusToolbarHeight);
                        nsbezierpath.LineTo(point1);
                        // When the main panel is drawn or the mode is Top, this corner stays
                        // square; otherwise it is rounded as well.
                        if (DrawMainToolbar || DockMode == DockModeEnum.Top)
                        {
                            point1 = new CGPoint(left, top + _statusToolbarHeight);
                            nsbezierpath.LineTo(point1);
                        }
                        else
                        {
                            point1 = new CGPoint(left + arc, top + _statusToolbarHeight);
                            nsbezierpath.LineTo(point1);
                            point1 = new CGPoint(left, top + _statusToolbarHeight);
                            nsbezierpath.CurveTo(new CGPoint(left, top + _statusToolbarHeight - arc), point1, point1);
                        }
                        point1 = new CGPoint(left, top + arc);
                        nsbezierpath.LineTo(point1);
                        point1 = new CGPoint(left, top);
                        nsbezierpath.CurveTo(new CGPoint(left + arc, top), point1, point1);
                        nsbezierpath.MoveTo(point);
                    }

                }
                else if (i == StatusToolbars.Count - 1)
                {
                    var point = new CGPoint(left, top).ToInt();
                    nsbezierpath.MoveTo(point);
                    if (DockMode == DockModeEnum.Bottom)
                    {
                        var point1 = new CGPoint(left + item.Bounds.Width, top);
                        nsbezierpath.LineTo(point1);
                        // The 10 used for this corner matches arc.
                        point1 = new CGPoint(left + item.Bounds.Width, top + _statusToolbarHeight - 10);
                        nsbezierpath.LineTo(point1);
                        point1 = new CGPoint(left + item.Bounds.Width, top + _statusToolbarHeight);
                        nsbezierpath.CurveTo(new CGPoint(left + item.Bounds.Width - 10, top + _statusToolbarHeight), point1, point1);
                        point1 = new CGPoint(left, top + _statusToolbarHeight);
                        nsbezierpath.LineTo(point1);
                        nsbezierpath.LineTo(point);
                    }
                    else
                    {
                        var point1 = new CGPoint(left + item.Bounds.Width - arc, top);
                        nsbezierpath.LineTo(point1);
                        point1 = new CGPoint(left + item.Bounds.Width, top);
                        nsbezierpath.CurveTo(new CGPoint(left + item.Bounds.Width, top + arc), point1, point1);
                        if (DrawMainToolbar || DockMode == DockModeEnum.Top)
                        {
                            point1 = new CGPoint(left + item.Bounds.Width, top + _statusToolbarHeight);
                            nsbezierpath.LineTo(point1);
                        }
                        else
                        {
                            point1 = new CGPoint(left + item.Bounds.Width, top + _statusToolbarHeight - 10);
                            nsbezierpath.LineTo(point1);
                            point1 = new CGPoint(left + item.Bounds.Width, top + _statusToolbarHeight);
                            nsbezierpath.CurveTo(new CGPoint(left + item.Bounds.Width - arc, top + _statusToolbarHeight), point1, point1);
                        }
                        point1 = new CGPoint(left, top + _statusToolbarHeight);
                        nsbezierpath.LineTo(point1);
                        nsbezierpath.LineTo(point);
                    }
                }
                else
                {
                    var point = new CGPoint(left, top).ToInt();
                    nsbezierpath.MoveTo(point);
                    var point1 = new CGPoint(left + item.Bounds.Width, top);
                    nsbezierpath.LineTo(point1);
                    point1 = new CGPoint(left + item.Bounds.Width, top + _statusToolbarHeight);
                    nsbezierpath.LineTo(point1);
                    point1 = new CGPoint(left, top + _statusToolbarHeight);
                    nsbezierpath.LineTo(point1);
                    nsbezierpath.LineTo(point);
                }
                // Each tab is filled with its own BackgroundColor, then its Bounds.X is replaced
                // by the drawn position so item drawing and hit testing line up with the painted
                // tab.
                nsbezierpath.ClosePath();
                item.BackgroundColor.Set();
                nsbezierpath.Fill();
                nsbezierpath.Dispose();
                var temp = item.Bounds;
                item.Bounds = new CGRect(left, temp.Y, temp.Width, temp.Height).ToInt();
                left += temp.Width;

                // The tab's image and title are drawn after its background so they sit on top of
                // it.
                drawStatusToolbarItem(item);
            }
        }
        /// <summary>
        /// 绘制顶栏每一项
        /// </summary>
        /// <param name="buttonItem"></param>
        private void drawStatusToolbarItem(DockToolbarItem buttonItem)
        {
            if (buttonItem == null) return;
            try
            {
                // Gap between image and title, set to 0 below when there is no image.
                var spacing = 4f;
                // Status tabs always draw the first available image regardless of hover, press or
                // enabled state; with no image at all, only the title is drawn.
                NSImage img = buttonItem.MouseExitImage ?? buttonItem.MouseHoverImage ?? buttonItem.DisableImage;
                CGSize imgSize = img != null ? img.Size : CGSize.Empty;
                if (img == null) spacing = 0;
                NSMutableDictionary attrib = getTextAttrible(buttonItem.TextColor, StatusToolbarFont);
                CGRect rect = buttonItem.Bounds;
                CGSize sz = buttonItem.Title.StringSize(attrib);
                // Vertical offset of the content: 62 in Bottom mode with the main panel shown,
                // otherwise 0.
                nfloat top = DockMode == DockModeEnum.Bottom ?
                    (DrawMainToolbar ? _toolbarHeight : 0) : 0;
                // The image is centred in the 30-point strip by its own height; the title is
                // centred separately further down by its text height.
                nfloat y = top + ((_statusToolbarHeight - (img != null ? imgSize.Height : sz.Height)) / 2);
                nfloat imgTextWidth = imgSize.Width + sz.Width + spacing;
                nfloat buttonItemHeight = imgSize.Height > sz.Height ? imgSize.Height : sz.Height;
                // Centres the image-plus-title block in the tab: a 140-wide tab with a 24-wide
                // image, 4 spacing and a 60-wide title (88 in all) starts 26 in from its left
                // edge.
                nfloat left = rect.Left + (rect.Width - imgTextWidth) / 2;
                // Only this content block, not the whole tab, responds to clicks.
                buttonItem.ActionBounds = new CGRect(left, y, imgTextWidth, buttonItemHeight);
                if (img != null)
                {
                    var rectF = new CGRect(left, y, imgSize.Width, imgSize.Height).ToInt();
                    var fromRect = new CGRect(CGPoint.Empty, imgSize);
                    img.DrawInRect(rectF, fromRect, NSCompositingOperation.SourceOver, 1);
                }
                left += imgSize.Width + spacing;
                y = top + ((_statusToolbarHeight - sz.Height) / 2);
                var textRect = new CGRect(left, y, sz.Width + 2, sz.Height).ToInt();
                buttonItem.Title.DrawInRect(textRect, attrib);
                attrib.Dispose();
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "drawStatusToolbarItem");
            }
        }
        /// <summary>
        /// 绘制自定义ToolBar
        /// </summary>
        private void drawToolbarItems()
        {
            foreach (var item in MainToolbars)
            {
                // Hover and pressed looks come from comparing each item with the two stored
                // fields, so at most one item shows each look.
                drawToolbarItem(item, item.Equals(_currToolbarItem), item.Equals(_currMouseDownItem));
            }
        }

        /// <summary>
        /// 通过判断当前点击位置来确定选中的ToolbarItem
        /// </summary>
        /// <param name="mouse">点击位置.</param>
        private DockToolbarItem hitTest(CGPoint mouse)
        {
            // Main items are checked first and only while the panel is drawn; the first item whose
            // ActionBounds holds the point wins, and null means no item was hit.
            if (DrawMainToolbar)
            {
                foreach (var item in MainToolbars)
                {
                    if (IsMouseInRect(mouse, item.ActionBounds))
                        return item;
                }
            }
            foreach (var item in StatusToolbars)
            {
                if (IsMouseInRect(mouse, item.ActionBounds))
                    return item;
            }

            return null;
        }

        /// <summary>
        /// 追踪区域
        /// </summary>
        /// <value>The tracking area.</value>
        private NSTrackingArea TrackingArea
        {
            get
            {
                // Created lazily over the view's current Bounds; setting the property to null
                // makes the next read build a fresh area.
                if (_trackingArea == null)
                {
                    _trackingArea = new NSTrackingArea(Bounds, NSTrackingAreaOptions.MouseEnteredAndExited
                        | NSTrackingAreaOptions.MouseMoved
                        | NSTrackingAreaOptions.InVisibleRect
                        | NSTrackingAreaOptions.ActiveAlways,
                        this, null);
                }
                return _trackingArea;
            }
            set
            {
                _trackingArea = value;
            }
        }
        NSTrackingArea _trackingArea;

        public override void UpdateTrackingAreas()
        {
            base.UpdateTrackingAreas();
            // Removes the old area, clears the cache and adds a new one, so the tracked rect
            // follows the view's current size; adding without removing would leave the old area
            // registered too.
            RemoveTrackingArea(TrackingArea);
            TrackingArea = null;
            AddTrackingArea(TrackingArea);
        }

        public override void MouseDown(NSEvent theEvent)
        {
            try
            {
                bool isFinish = true; //是否结束
                bool isMouseInSelf = true; //是否在本身范围内
                CGPoint location = CGPoint.Empty;
                CGRect rect = Bounds;
                // Converts from window to view coordinates and records the pressed item; its
                // setter triggers a redraw in the pressed look.
                location = ConvertPointFromView(theEvent.LocationInWindow, null);
                //记录按下的ToolbarItem
                currMouseDownBarItem = hitTest(location);
                // Runs its own tracking loop, taking only left-button drag and release events from
                // the window, until the button is released, the window is gone or no event
                // arrives.
                while (isFinish)
                {
                    if (Window == null)
                    {
                        break;
                    }
                    theEvent = Window.NextEventMatchingMask(NSEventMask.LeftMouseUp
                                         | NSEventMask.LeftMouseDragged);
                    if (theEvent == null) break;
                    location = ConvertPointFromView(theEvent.LocationInWindow, null);
                    isMouseInSelf = IsMouseInRect(location, rect);
                    switch (theEvent.Type)
                    {
                        // Drags are ignored; the pressed item keeps its pressed look until
                        // release.
                        case NSEventType.LeftMouseDragged:
                            break;
                        case NSEventType.LeftMouseUp:
                            isFinish = false;
                            if (isMouseInSelf)
                            {
                                DockToolbarItem item = hitTest(location);
                                // A click counts only when the release lands on the same item as
                                // the press and that item is both clickable and enabled; pressing
                                // one item and releasing on its neighbour fires nothing.
                                if (item != null && item.Equals(currMouseDownBarItem)
                                    && item.CanMouseDown && item.Enabled)
                                {
                                    //激活ButtonClick
                                    ButtonClick?.Invoke(item, EventArgs.Empty);
                                }
                            }
                            else
                            {
                                MouseHit?.Invoke(this, false);
                            }
                            // Clearing the pressed item redraws it in its normal look.
                            currMouseDownBarItem = null;
                            break;
                    }
                }
            }
            catch (Exception ex)
            {
                // Exceptions from the tracking loop are logged and not rethrown.
                Log.Warning(ex, "DockView.MouseDown");
            }
        }

        public override void MouseMoved(NSEvent theEvent)
        {
            CGPoint location = ConvertPointFromView(theEvent.LocationInWindow, null);
            // Hover follows the pointer; the setter repaints only when the item under it changes.
            CurrentClickToolbarItem = hitTest(location);
        }

        public override void MouseEntered(NSEvent theEvent)
        {
            MouseHit?.Invoke(this, true);
        }

        #region TootbarItem

        /// <summary>
        /// 当前按下的ToolbarItem
        /// </summary>
        /// <value>The curr mouse down bar item.</value>
        DockToolbarItem currMouseDownBarItem
        {
            get { return _currMouseDownItem; }
            set
            {
                // Redraws only on a real change, so repeated hits on the same item cause no extra
                // repaint.
                if (_currMouseDownItem != value)
                {
                    _currMouseDownItem = value;
                    NeedsDisplay = true;
                }
            }
        }
        DockToolbarItem _currMouseDownItem = null;

        /// <summary>
        /// Item under the pointer, set by MouseMoved and cleared to null by MouseExited;
        /// drawToolbarItems gives it the hover image.
        /// </summary>
        public DockToolbarItem CurrentClickToolbarItem
        {
            get { return _currToolbarItem; }
            set
            {
                if (_currToolbarItem != value)
                {
                    _currToolbarItem = value;
                    NeedsDisplay = true;
                }
            }
        }
        private DockToolbarItem _currToolbarItem = null;

        #endregion

        public override void MouseExited(NSEvent theEvent)
        {
            MouseHit?.Invoke(this, false);
            // Clearing the hover item makes the main items fall back to their normal images.
            CurrentClickToolbarItem = null;
        }

        /// <summary>
        /// 绘制自定义ToolbarItem项
        /// </summary>
        /// <param name="item">Item.</param>
        /// <param name="mouseIn">If set to <c>true</c> mouse in.</param>
        /// <param name="mouseDown">If set to <c>true</c> mouse down.</param>
        private void drawToolbarItem(DockToolbarItem item, bool mouseIn, bool mouseDown)
        {
            if (item == null) return;
            try
            {
                NSColor textColor;
                // Disabled items use DisableTextColor, or the theme grey when that is null.
                if (item.Enabled)
                {
                    textColor = item.TextColor;
                }
                else
                {
                    //文字颜色
                    textColor = item.DisableTextColor ?? ThemeColor.GrayTextColor;
                }
                NSMutableDictionary attrib = getTextAttrible(textColor, MainToolbarFont);
                CGRect rect = item.Bounds; //绘制区域
                CGSize sz = item.Title.StringSize(attrib);
                // Main items are laid out relative to the panel, so outside Bottom mode they are
                // shifted past the 30-point status strip.
                nfloat top = DockMode == DockModeEnum.Bottom ? 0 : _statusToolbarHeight;
                // The title spans the full item width and is centred by the paragraph style.
                CGRect textRect = new CGRect(rect.Left, top + rect.Y, rect.Width, sz.Height).ToInt();
                item.Title.DrawInRect(textRect, attrib);
                //绘制图片
                NSImage img = null;
                // Enabled items pick the selected image, then hover, then normal; disabled items
                // use DisableImage; a null choice draws no image.
                if (item.Enabled)
                {
                    if (item.IsSelected)
                        img = item.SelectedImage;
                    else if (mouseIn)
                        img = item.MouseHoverImage;
                    else
                        img = item.MouseExitImage;
                }
                else
                {
                    img = item.DisableImage;
                }
                if (img != null)
                {
                    CGSize sizeImg = new CGSize(24, 24);

                    //图片的绘制区域
                    nfloat y = textRect.Bottom + (item.Bounds.Height - textRect.Height - sizeImg.Height) / 2;
                    // Horizontal centring uses the image's own width, while the target rect is
                    // always 24 by 24, so the image is drawn at that size.
                    CGRect imgRect = new CGRect(rect.Left + ((rect.Width - img.Size.Width) / 2), y,
                                                 sizeImg.Width, sizeImg.Height).ToInt();
                    CGRect imgFromRect = new CGRect(CGPoint.Empty, img.Size);
                    // A pressed item draws its image with Lighten compositing instead of
                    // SourceOver.
                    if (mouseDown)
                    {
                        img.DrawInRect(imgRect, imgFromRect, NSCompositingOperation.Lighten, 1f);
                    }
                    else
                    {
                        img.DrawInRect(imgRect, imgFromRect, NSCompositingOperation.SourceOver, 1f);
                    }
                }

                nfloat x = rect.Left;
                //响应区域
                item.ActionBounds = new CGRect(x + ((rect.Width - sz.Width) / 2), top + rect.Y,
                                               sz.Width, rect.Height).ToInt();
                attrib.Dispose();
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "drawToolbarItem");
            }
        }

        /// <summary>
        /// 绘制自定义工具栏 ,
        /// 分为两部分状态叶-工具叶和单个状态栏(不绘制状态叶)
        /// </summary>
        private void drawToolbar()
        {
            try
            {
                // The panel background is one fixed colour, independent of the item colours.
                var color = ThemeColor.FromRgba(0x20, 0x22, 0x24, 1);
                color.Set();
                var wCenter = Bounds.Width / 2;

                var nsbezierpath = new NSBezierPath
                {
                    LineCapStyle = NSLineCapStyle.Round,
                    LineJoinStyle = NSLineJoinStyle.Round
                };

                // The panel leaves room for the status strip: outside Bottom mode it starts 30 in,
                // and in Bottom mode it stops 30 short of the far edge.
                nfloat top = DockMode == DockModeEnum.Top || DockMode == DockModeEnum.None ? _statusToolbarHeight : 0;
                nfloat bottom = DockMode == DockModeEnum.Bottom ? _statusToolbarHeight : 0;
                var left = .0f;
                var right = Bounds.Width;
                //这是左右上点的弧度,用来创建四个弧角，避免直角
                var arc = 24;

                // The outline starts and ends at the middle of the edge at top, with arc = 24 as
                // the corner radius.
                var point = new CGPoint(wCenter, top);
                //从点 point开始构建路径轨迹
                if (DockMode == DockModeEnum.Top)
                {
                    nsbezierpath.MoveTo(point);
                    var point1 = new CGPoint(right - arc, top);
                    nsbezierpath.LineTo(point1);
                    point1 = new CGPoint(right, top);
                    nsbezierpath.CurveTo(new CGPoint(right, top + arc), point1, point1);
                    point1 = new CGPoint(right, Bounds.Height - bottom);
                    nsbezierpath.LineTo(point1);
                    point1 = new CGPoint(left, Bounds.Height - bottom);
                    nsbezierpath.LineTo(point1);
                    point1 = new CGPoint(left, top + arc);
                    nsbezierpath.LineTo(point1);
                    point1 = new CGPoint(left, top);
                    nsbezierpath.CurveTo(new CGPoint(arc, top), point1, point1);
                }
                else if (DockMode == DockModeEnum.None)
                {
                    // None mode rounds all four corners.
                    nsbezierpath.MoveTo(point);
                    var point1 = new CGPoint(right - arc, top);
                    nsbezierpath.LineTo(point1);
                    point1 = new CGPoint(right, top);
                    nsbezierpath.CurveTo(new CGPoint(right, top + arc), point1, point1);
                    point1 = new CGPoint(right, Bounds.Height - bottom - arc);
                    nsbezierpath.LineTo(point1);
                    point1 = new CGPoint(right, Bounds.Height - bottom);
                    nsbezierpath.CurveTo(new CGPoint(right - arc, Bounds.Height - bottom), point1, point1);
                    point1 = new CGPoint(arc, Bounds.Height - bottom);
                    nsbezierpath.LineTo(point1);
                    point1 = new CGPoint(left, Bounds.Height - bottom);
                    nsbezierpath.CurveTo(new CGPoint(left, Bounds.Height - bottom - arc), point1, point1);
                    point1 = new CGPoint(left, top + arc);
                    nsbezierpath.LineTo(point1);
                    point1 = new CGPoint(left, top);
                    nsbezierpath.CurveTo(new CGPoint(arc, top), point1, point1);
                }
                else if (DockMode == DockModeEnum.Bottom)
                {
                    // Bottom mode keeps the corners at the top edge square and rounds the two at
                    // the far edge.
                    nsbezierpath.MoveTo(point);
                    var point1 = new CGPoint(right, top);
                    nsbezierpath.LineTo(point1);
                    point1 = new CGPoint(right, Bounds.Height - bottom - arc);
                    nsbezierpath.LineTo(point1);
                    point1 = new CGPoint(right, Bounds.Height - bottom);
                    nsbezierpath.CurveTo(new CGPoint(right - arc, Bounds.Height - bottom), point1, point1);
                    point1 = new CGPoint(arc, Bounds.Height - bottom);
                    nsbezierpath.LineTo(point1);
                    point1 = new CGPoint(left, Bounds.Height - bottom);
                    nsbezierpath.CurveTo(new CGPoint(left, Bounds.Height - bottom - arc), point1, point1);
                    point1 = new CGPoint(left, top);
                    nsbezierpath.LineTo(point1);
                }

                // Returning to the start point completes the outline before it is filled.
                nsbezierpath.LineTo(point);
                nsbezierpath.ClosePath();
                nsbezierpath.Fill();
                nsbezierpath.Dispose();
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "DockView.drawToolbar");
            }
        }

        /// <summary>
        /// Height of the status strip; also the offset that moves the main panel and its items
        /// clear of the strip.
        /// </summary>
        private nfloat _statusToolbarHeight = 30;
        /// <summary>
        /// Height of the main panel, used by Refresh to centre main items vertically and by
        /// DockHeight.
        /// </summary>
        private nfloat _toolbarHeight = 62;
        private nfloat _toolbarLRSplitWidth = 25;//标签栏与左右两边的距离
        private nfloat _toolbarSplitWidth = 20;//标签栏与标签栏之间的距离
    }
}
