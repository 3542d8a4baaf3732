/*
 * Draws a row of tabs across the top of an AppKit view, shows the selected tab's content view
 * beneath it, and turns mouse input into hover, select and close actions. Callers add, remove,
 * rename or select tabs through the public methods. Each change reruns calculateTabItemsRect,
 * which lays out every item's TabRect, VisibleRect, TitleRect and CloseRect, then marks the header
 * dirty so DrawRect paints the tabs from those rectangles. The mouse handlers hit-test the same
 * rectangles and set per-item flags, which tbTabPanelItem reports back through its NeedsDisplay
 * event. On release they either raise CloseTabItem and remove the tab, or select it and raise
 * SelectItemClick. AwakeFromNib or Activate has to supply the TabItems list before the drawing,
 * mouse or add methods run, because those methods walk it directly.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AppKit;
using CoreGraphics;
using Foundation;
using Serilog;

namespace GarroVik
{
    [Register("tbTabPanel")]
    public partial class tbTabPanel : NSView
    {
        #region Properties
        /// <summary>
        /// 保存所有的TabItem
        /// </summary>
        List<tbTabPanelItem> _tabItems;
        /// <summary>
        /// Assigning a new list first detaches the shown content view. Layout and redraw run only
        /// for a non-empty list, so assigning null or an empty list leaves the old rectangles and
        /// the painted header as they were.
        /// </summary>
        public List<tbTabPanelItem> TabItems
        {
            get { return _tabItems; }
            set
            {
                CurrentSubView = null;

                _tabItems = value;
                if (value != null && value.Count > 0)
                {
                    calculateTabItemsRect();
                    needsDisplay();
                }
            }
        }

        /// <summary>
        /// The content view currently hosted below the header, or null.
        /// </summary>
        NSView _currentSubView = null;
        /// <summary>
        /// The setter does nothing when the same view is assigned again. On a change it removes the
        /// old view from this panel and adds the new one. The new view fills the whole width and
        /// the height left below the header strip (Frame.Height - HeaderHeight - 1), with its
        /// origin at the bottom-left corner.
        /// </summary>
        public NSView CurrentSubView
        {
            get { return _currentSubView; }
            set
            {
                if (_currentSubView != value)
                {
                    if (_currentSubView != null)
                    {
                        _currentSubView.RemoveFromSuperview();
                    }
                    if (value != null)
                    {
                        this.AddSubview(value);
                        value.SetFrameSize(new CGSize(this.Frame.Width, this.Frame.Height -
                            HeaderHeight - 1));
                        value.SetFrameOrigin(new CGPoint(0, 0));
                    }
                    _currentSubView = value;
                }
            }
        }

        /// <summary>
        /// Returns the first item with IsFocus set, or null when none is focused. SelectTabItem
        /// keeps at most one focused item.
        /// </summary>
        public tbTabPanelItem SelectedItem
        {
            get
            {
                return TabItems.Find(aa =>
                {
                    return aa.IsFocus;
                });
            }
        }

        /// <summary>
        /// 文本颜色
        /// </summary>
        public NSColor TextColor { get; set; }

        /// <summary>
        /// 文本字体
        /// </summary>
        public NSFont TextFont { get; set; }

        /// <summary>
        /// Height of the tab strip, measured down from the top edge of the view. AwakeFromNib sets
        /// it to _tabItemHeight, so the strip matches the 26-point background images.
        /// </summary>
        public float HeaderHeight { get; set; }

        /// <summary>
        /// Horizontal offset where the first tab starts. Changing it re-lays out and redraws the
        /// tabs; assigning the current value does nothing.
        /// </summary>
        public float TitleWidth
        {
            get { return _titleWidth; }
            set
            {
                if (_titleWidth != value)
                {
                    _titleWidth = value;
                    calculateTabItemsRect();
                    needsDisplay();
                }
            }
        }

        #region 常量

        /// <summary>
        /// 文本和图片的间隔
        /// </summary>
        private const float _textSplitWidht = 10f;
        /// <summary>
        /// 页签方向指示线宽度
        /// </summary>
        private const float _lineWidth = 20f;
        /// <summary>
        /// 页签选中和未选中状态下左侧矩形的宽度
        /// </summary>
        private const float _cornerWidth = 15f;
        /// <summary>
        /// 页签选中和未选中状态下顶部矩形的宽度
        /// </summary>
        private const float _topWidth = 65f;
        /// <summary>
        /// 每个页签的初始化宽度
        /// </summary>
        private const float _tabItemWidth = 95f;
        /// <summary>
        /// 每个页签的高度,由tab_selected/tab_normal两个背景图片得出
        /// </summary>
        private const float _tabItemHeight = 26f;
        /// <summary>
        /// 每个页签的间隔
        /// </summary>
        private const float _itemSplitWidth = 10f;

        /// <summary>
        /// 关闭按钮的宽度
        /// </summary>
        private const float _closeButtonWidth = 14f;

        /// <summary>
        /// 关闭按钮的高度
        /// </summary>
        private const float _closeButtonHeight = 14f;

        /// <summary>
        /// 点击事件
        /// </summary>
        public event EventHandler SelectItemClick;


        /// <summary>
        /// 关闭页签
        /// </summary>
        public event EventHandler CloseTabItem;

        /// <summary>
        /// 页签改变大小后
        /// </summary>
        public event EventHandler ViewDidResize;
        #endregion
        #endregion

        #region private field
        /// <summary>
        /// Default offset, so the TitleWidth = 180 in AwakeFromNib triggers no layout.
        /// </summary>
        float _titleWidth = 180;
        /// <summary>
        /// Created lazily by the TrackingArea getter and recreated in UpdateTrackingAreas.
        /// </summary>
        NSTrackingArea _trackingArea = null;
        #endregion

        #region constructor
        public tbTabPanel()
        {

        }
        public tbTabPanel(IntPtr handle) : base(handle)
        {
        }

        #endregion

        #region AwakeFromNib
        /// <summary>
        /// Sets the header metrics, font and color before TabItems is assigned, because the
        /// TabItems setter and calculateTabItemsRect read them. The empty list skips layout but
        /// still clears CurrentSubView. The images loaded here are also reloaded on demand by the
        /// lazy image getters if they are null.
        /// </summary>
        public override void AwakeFromNib()
        {
            base.AwakeFromNib();
            this.HeaderHeight = _tabItemHeight;
            this.TitleWidth = 180;
            this.TextColor = ThemeColor.TabItemTextColor;
            this.TextFont = ThemeFont.SystemFontRegular;

            this.TabItems = new List<tbTabPanelItem>();

            _imgClosed = ResourcesHelper.GetImage("TabItem_Close.tiff");
            _imgNormal = ResourcesHelper.GetImage("tab_normal.tiff");
            _imgSelected = ResourcesHelper.GetImage("tab_select.tiff");

            _imgClosedHover = ResourcesHelper.GetImage("tabitem_close_hover.tiff");
            _imgCloseDown = ResourcesHelper.GetImage("tabitem_close_down.tiff");
        }
        #endregion

        #region tracking
        /// <summary>
        /// Lazily builds a tracking area over the header strip for enter, exit and move events.
        /// Because InVisibleRect is set, AppKit follows the view's visible rect rather than the
        /// rect passed in.
        /// </summary>
        NSTrackingArea TrackingArea
        {
            get
            {
                if (_trackingArea == null)
                {
                    CGRect visibleRect = new CGRect(0, this.Frame.Height - HeaderHeight -
                                                    1, Frame.Width, HeaderHeight + 1);
                    _trackingArea = new NSTrackingArea(visibleRect,
                        NSTrackingAreaOptions.MouseEnteredAndExited |
                        NSTrackingAreaOptions.ActiveAlways |
                        NSTrackingAreaOptions.MouseMoved |
                        NSTrackingAreaOptions.InVisibleRect,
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
        /// <summary>
        /// Resets the tracking area
        /// </summary>
        public override void UpdateTrackingAreas()
        {
            // The old area is removed and the field is set to null so that the getter builds a
            // fresh one from the current frame. Without this, resized views would keep getting
            // events from a stale area.
            base.UpdateTrackingAreas();
            var un = this.TrackingArea;
            RemoveTrackingArea(un);
            TrackingArea = null;
            AddTrackingArea(TrackingArea);
        }

        /// <summary>
        /// This is called when the mouse is moved..  We will check if it was moved in our
        /// hot
        /// </summary>
        /// <param name="theEvent"></param>
        public override void MouseMoved(NSEvent theEvent)
        {
            base.MouseMoved(theEvent);
            // Converts the window location into this view's coordinates, the same space the item
            // rectangles are stored in.
            var loc = ConvertPointFromView(theEvent.LocationInWindow, null);
            foreach (var item in TabItems)
            {
                if (IsMouseInRect(loc, item.VisibleRect))
                {
                    // The hovered item gets MouseEnter, and MouseInCloseButton only when it has a
                    // non-empty CloseRect that also contains the pointer. That setter raises
                    // NeedsDisplay only on a change, which repaints the close button.
                    item.MouseEnter = true;

                    //判断当前Tabitem区域是否可关闭，以及是否有足够的区域
                    if (!item.CloseRect.IsEmpty && IsMouseInRect(loc, item.CloseRect))
                    {
                        item.MouseInCloseButton = true;
                    }
                    else
                    {
                        item.MouseInCloseButton = false;
                    }

                    //判断是否超出范围，显示提示文本
                    this.RemoveAllToolTips();
                    // The full title is offered as a tooltip only when the tab was squeezed, that
                    // is when its VisibleRect is narrower than its natural TabRect. For example, a
                    // 110-point tab shown at 65 points gets a tooltip.
                    if (item.VisibleRect.Width < item.TabRect.Width)
                    {
                        this.ToolTip = item.Text;
                    }
                }
                else
                {
                    // Items not under the pointer drop their hover flags, except while a press on
                    // them is still held.
                    item.MouseExited();
                }
            }
        }
        /// <summary>
        /// This is called when the mouse leaves the box
        /// </summary>
        /// <param name="theEvent"></param>
        public override void MouseExited(NSEvent theEvent)
        {
            // Leaving the tracking area clears hover state on every item and blanks the tooltip.
            base.MouseExited(theEvent);
            foreach (var item in TabItems)
            {
                item.MouseExited();
            }
            this.ToolTip = "";
        }
        #endregion

        #region mouse event
        public override void MouseDown(NSEvent theEvent)
        {
            // Only left-button presses are handled; other button events return at once.
            if (theEvent.Type != NSEventType.LeftMouseDown) return;

            CGPoint loc = ConvertPointFromView(theEvent.LocationInWindow, null);
            foreach (var item in TabItems)
            {
                if (IsMouseInRect(loc, item.VisibleRect))
                {
                    item.MouseDown = true;

                    // Remembers whether the press began on the close button. A close happens only
                    // if both the press and the release land on that button.
                    item.MouseDownCloseButton = !item.CloseRect.IsEmpty && IsMouseInRect(loc, item.CloseRect);
                }
                else
                {
                    item.MouseDown = false;
                }
            }
            // Runs its own event loop until the left button is released, pulling only mouse-up,
            // move and drag events from the window. Normal event dispatch to other handlers is
            // held off until the loop ends.
            bool mouseIsDown = true;
            while (mouseIsDown)
            {
                /* if the window has been destroyed bail */
                if (this.Window == null) break;
                // Blocks until the next matching event arrives, with no timeout.
                theEvent = Window.NextEventMatchingMask((NSEventMask.LeftMouseUp | NSEventMask.MouseMoved | NSEventMask.LeftMouseDragged));
                loc = ConvertPointFromView(theEvent.LocationInWindow, null);
                switch (theEvent.Type)
                {
                    case NSEventType.LeftMouseUp:
                        mouseIsDown = false;
                        foreach (var item in TabItems)
                        {
                            // Only the item that was both pressed and hovered reacts, and nothing
                            // happens while the panel is hidden.
                            if (item.MouseEnter && item.MouseDown && !this.Hidden)
                            {
                                item.MouseDown = false;
                                if (!item.CloseRect.IsEmpty && IsMouseInRect(loc, item.CloseRect) && item.MouseDownCloseButton)
                                {
                                    if (this.CloseTabItem != null)
                                    {
                                        // Subscribers see the item before it is removed from the
                                        // list.
                                        CloseTabItem(item, EventArgs.Empty);
                                    }

                                    RemoveTabItem(item.Key);
                                    // Returns at once because RemoveTabItem has changed the list
                                    // this foreach is walking. Going on to the next step would
                                    // throw.
                                    return;
                                }
                                else
                                {
                                    item.MouseInCloseButton = false;
                                    item.MouseDownCloseButton = false;
                                    // A release inside the tab's visible area selects it. A
                                    // release outside cancels the press and clears the hover flag.
                                    if (IsMouseInRect(loc, item.VisibleRect))
                                    {
                                        SelectTabItem(item);
                                        return;
                                    }

                                    item.MouseEnter = false;
                                }
                            }
                        }
                        break;
                    // Drag events are read and ignored, so the loop keeps waiting for the release.
                    case NSEventType.LeftMouseDragged:
                        break;
                }
            }
        }
        #endregion

        #region DrawRect

        /// <summary>
        /// Ignores dirtyRect and repaints every tab. Unfocused tabs are drawn in reverse list
        /// order, so each tab paints over the 10-point overlap of the tab to its right. The focused
        /// tab is drawn last, so it sits on top of both neighbours.
        /// </summary>
        public override void DrawRect(CGRect dirtyRect)
        {
            foreach (var item in this.TabItems.Where(a => !a.IsFocus).Reverse())
            {
                drawTabItem(item);
            }
            foreach (var item in this.TabItems.Where(a => a.IsFocus))
            {
                drawTabItem(item);
            }
        }

        #endregion

        #region Dispose
        protected override void Dispose(bool disposing)
        {
            // The base view is disposed first. Then the font and the close image are released, and
            // the list is cleared and set to null through the setter, which also removes the
            // current content view.
            base.Dispose(disposing);
            if (TextFont != null)
            {
                TextFont.Dispose();
                TextFont = null;
            }
            if (_imgClosed != null)
            {
                _imgClosed.Dispose();
                _imgClosed = null;
            }
            if (TabItems != null)
            {
                TabItems.Clear();
                TabItems = null;
            }
        }
        #endregion

        #region Method

        #region 获取文本属性
        /// <summary>
        /// Builds a new attribute dictionary on each call: centered text, tail truncation, plus the
        /// current TextColor and TextFont. Callers dispose it when done. If setting a value throws,
        /// the warning is logged and the partly filled dictionary is still returned.
        /// </summary>
        NSMutableDictionary getTextAttrible()
        {
            var retVal = new NSMutableDictionary();

            try
            {
                NSMutableParagraphStyle ps = new NSMutableParagraphStyle();
                ps.Alignment = NSTextAlignment.Center;
                // Tail truncation is what shortens a title with an ellipsis when the overflow
                // layout narrows its TitleRect.
                ps.LineBreakMode = NSLineBreakMode.TruncatingTail;

                retVal.SetValueForKey(this.TextColor, NSStringAttributeKey.ForegroundColor);
                retVal.SetValueForKey(ps, NSStringAttributeKey.ParagraphStyle);
                retVal.SetValueForKey(this.TextFont, NSStringAttributeKey.Font);
            }
            catch (Exception ex)
            {
                Log.Warning(ex, nameof(getTextAttrible));
            }

            return retVal;
        }
        #endregion

        #region Image
        /// <summary>
        /// 图片：已选择的页签
        /// </summary>
        private NSImage _imgSelected;
        /// <summary>
        /// Each image getter reloads its file when the field is null, for example after Dispose has
        /// cleared _imgClosed.
        /// </summary>
        private NSImage selectedImage
        {
            get
            {
                if (_imgSelected == null)
                {
                    _imgSelected = ResourcesHelper.GetImage("tab_select.tiff");
                }
                return _imgSelected;
            }
        }

        /// <summary>
        /// 图片：未选择的页签
        /// </summary>
        private NSImage _imgNormal;
        private NSImage normalImage
        {
            get
            {
                if (_imgNormal == null)
                {
                    _imgNormal = ResourcesHelper.GetImage("tab_normal.tiff");
                }

                return _imgNormal;
            }
        }

        /// <summary>
        /// 图片：关闭按钮的鼠标放上去状态
        /// </summary>
        private NSImage _imgClosedHover;
        private NSImage closeHoverImage
        {
            get
            {
                if (_imgClosedHover == null)
                {
                    _imgClosedHover = ResourcesHelper.GetImage("tabitem_close_hover.tiff");
                }
                return _imgClosedHover;
            }
        }

        /// <summary>
        /// 图片：关闭按钮的点击状态
        /// </summary>
        private NSImage _imgCloseDown;
        private NSImage closeDownImage
        {
            get
            {
                if (_imgCloseDown == null)
                {
                    _imgCloseDown = ResourcesHelper.GetImage("tabitem_close_down.tiff");
                }
                return _imgCloseDown;
            }
        }

        /// <summary>
        /// 图片：关闭按钮
        /// </summary>
        private NSImage _imgClosed;
        private NSImage closeButtonImage
        {
            get
            {
                if (_imgClosed == null)
                {
                    _imgClosed = ResourcesHelper.GetImage("TabItem_Close.tiff");
                }
                return _imgClosed;
            }
        }

        #endregion

        #region 绘制
        /// <summary>
        /// Paints one tab from its precomputed rectangles: the background pieces, then the title,
        /// then the close button if it has one. Graphics state is saved and restored around the
        /// work, so the interpolation and antialias settings do not leak to later drawing.
        /// </summary>
        private void drawTabItem(tbTabPanelItem item)
        {
            NSMutableDictionary attrItem = getTextAttrible();

            NSString strItem = new NSString(item.Text ?? "");
            CGRect rectItem = CGRect.Empty;

            NSGraphicsContext ctx = NSGraphicsContext.CurrentContext;
            if (ctx != null)
            {
                ctx.SaveGraphicsState();
                ctx.ImageInterpolation = NSImageInterpolation.Medium;
                ctx.ShouldAntialias = true;
            }

            CGRect imgRect = CGRect.Empty;

            #region 绘制页签背景
            // A focused tab uses slices of the selected image. Other tabs use slices of the normal
            // image. Each background is built from a left corner 15 points wide, a middle
            // stretched to VisibleRect.Width - 30, and a right corner 15 points wide.
            if (item.IsFocus)
            {
                //绘制🔺边小标志
                rectItem = new CGRect(0, item.VisibleRect.Y, item.VisibleRect.X, 1);
                imgRect = new CGRect(0, 0, _lineWidth, 1);
                selectedImage.Draw(rectItem, imgRect, NSCompositingOperation.SourceOver, 1);
                //左斜面
                rectItem = new CGRect(item.VisibleRect.X, item.VisibleRect.Y, _cornerWidth, _tabItemHeight);
                imgRect = new CGRect(_lineWidth, 0, _cornerWidth, _tabItemHeight);
                selectedImage.Draw(rectItem, imgRect, NSCompositingOperation.SourceOver, 1);

                //顶部矩形
                rectItem = new CGRect(item.VisibleRect.X + _cornerWidth, item.VisibleRect.Y, item.VisibleRect.Width - 30, _tabItemHeight);
                imgRect = new CGRect(_cornerWidth + 20, 0, _topWidth, _tabItemHeight);
                selectedImage.Draw(rectItem, imgRect, NSCompositingOperation.SourceOver, 1);

                //右斜面
                rectItem = new CGRect(item.VisibleRect.X + item.VisibleRect.Width - _cornerWidth, item.VisibleRect.Y, _cornerWidth, _tabItemHeight);
                imgRect = new CGRect(100, 0, _cornerWidth, _tabItemHeight);
                selectedImage.Draw(rectItem, imgRect, NSCompositingOperation.SourceOver, 1);
                rectItem = new CGRect(item.VisibleRect.X + item.VisibleRect.Width, item.VisibleRect.Y, this.Frame.Width - item.VisibleRect.X - item.VisibleRect.Width, 1);
                imgRect = new CGRect(0, 0, _lineWidth, 1);
                selectedImage.Draw(rectItem, imgRect, NSCompositingOperation.SourceOver, 1);

            }
            else
            {
                //左斜面
                rectItem = new CGRect(item.VisibleRect.X, item.VisibleRect.Y, _cornerWidth, _tabItemHeight);
                imgRect = new CGRect(0, 0, _cornerWidth, _tabItemHeight);
                normalImage.Draw(rectItem, imgRect, NSCompositingOperation.SourceOver, 1);

                //顶部矩形
                rectItem = new CGRect(item.VisibleRect.X + _cornerWidth, item.VisibleRect.Y, item.VisibleRect.Width - 30, _tabItemHeight);
                imgRect = new CGRect(_cornerWidth, 0, _topWidth, _tabItemHeight);
                normalImage.Draw(rectItem, imgRect, NSCompositingOperation.SourceOver, 1);

                //右斜面
                rectItem = new CGRect(item.VisibleRect.X + item.VisibleRect.Width - _cornerWidth, item.VisibleRect.Y, _cornerWidth, _tabItemHeight);
                imgRect = new CGRect(80, 0, _cornerWidth, _tabItemHeight);
                normalImage.Draw(rectItem, imgRect, NSCompositingOperation.SourceOver, 1);
            }
            #endregion

            #region 绘制文本
            // The title is centered inside TitleRect, which the layout has already narrowed to
            // leave room for the close button.
            rectItem = item.TitleRect;
            strItem.DrawInRect(rectItem, attrItem);
            strItem.Dispose();
            #endregion

            #region 绘制关闭按钮
            // The close button is drawn only for closable tabs that got a non-empty CloseRect. The
            // image is picked from the flags: the pressed image (blended with PlusDarker) while
            // held, the hover image while the pointer is over it, and the plain image otherwise.
            if (item.AllowsClose)
            {
                //如果页签完整显示，显示关闭按钮
                if (!item.CloseRect.IsEmpty)
                {
                    if (item.MouseInCloseButton)
                    {
                        // The source rect is the full hover image size, and it is also used when
                        // the pressed image is drawn.
                        rectItem = new CGRect(0, 0, closeHoverImage.Size.Width, closeHoverImage.Size.Height);
                        if (item.MouseDownCloseButton)
                        {
                            closeDownImage.Draw(item.CloseRect, rectItem, NSCompositingOperation.PlusDarker, 1);
                        }
                        else
                        {
                            closeHoverImage.Draw(item.CloseRect, rectItem, NSCompositingOperation.SourceOver, 1);
                        }

                    }
                    else
                    {
                        rectItem = new CGRect(0, 0, closeButtonImage.Size.Width, closeButtonImage.Size.Height);
                        closeButtonImage.Draw(item.CloseRect, rectItem, NSCompositingOperation.SourceOver, 1);
                    }
                }
            }
            #endregion

            if (ctx != null)
            {
                ctx.RestoreGraphicsState();
            }

            attrItem.Dispose();

        }
        #endregion

        #region 私有方法
        /// <summary>
        /// Lays out every tab in two passes. The first pass gives each tab its natural width from
        /// its text. If the tabs then overflow the panel, the second pass shrinks the unfocused
        /// tabs and rewrites VisibleRect, TitleRect and CloseRect, while TabRect keeps the natural
        /// size. Every caller that changes items, text, focus or size reruns this before redrawing.
        /// </summary>
        void calculateTabItemsRect()
        {
            NSMutableDictionary attrItem = getTextAttrible();

            CGRect bound = this.Frame;
            nfloat x = this.TitleWidth;

            // AppKit views are not flipped by default, so y = Height - HeaderHeight puts the tabs
            // along the top edge.
            nfloat y = bound.Height - HeaderHeight;
            nfloat tabWidth = 0;
            nfloat tabHeight = 0;

            CGSize imgSize = CGSize.Empty;
            // A close button is laid out only if the close image loaded and is valid. Otherwise
            // closable tabs get the non-closable layout.
            if (this.closeButtonImage != null && closeButtonImage.IsValid)
            {
                imgSize = this.closeButtonImage.Size;
            }
            foreach (var item in TabItems)
            {
                NSString str = new NSString(item.Text ?? "");

                // The natural width is text + 20 + 30 + 10. For example, text 40 points wide gives
                // 100, and a closable tab adds 10 more for 110. Any result below 95 is raised to
                // 95.
                tabWidth = str.StringSize(attrItem).Width
                    + _lineWidth          //定向指示标天蓝色的竖线部分
                    + _cornerWidth * 2   //页签一边的形状
                    + _textSplitWidht;   //文本和图标的间隔

                tabHeight = str.StringSize(attrItem).Height;


                if (item.AllowsClose && !imgSize.IsEmpty)
                {
                    tabWidth += _textSplitWidht;

                    if (tabWidth < _tabItemWidth)
                    {
                        tabWidth = _tabItemWidth;
                    }
                    //页签名文本范围
                    item.TitleRect = new CGRect(x + _textSplitWidht + _cornerWidth, y + (HeaderHeight - tabHeight) / 2,
                                                          tabWidth - _cornerWidth * 2 - _textSplitWidht - _closeButtonHeight - 1, tabHeight).ToInt();
                    //关闭的窗体Rect范围
                    item.CloseRect = new CGRect(x + tabWidth + _textSplitWidht / 2 - imgSize.Width - _cornerWidth - 2, y + (HeaderHeight - imgSize.Height) / 2,
                                                          imgSize.Width, imgSize.Height).ToInt();
                }
                else
                {

                    // A non-closable tab whose text is 20 wide computes 80, which is raised to 95,
                    // leaving a title 95 - 30 - 20 = 45 wide.
                    if (tabWidth < _tabItemWidth)
                    {
                        tabWidth = _tabItemWidth;
                    }
                    //页签名文本范围
                    item.TitleRect = new CGRect(x + _textSplitWidht + _cornerWidth, y + (HeaderHeight - tabHeight) / 2,
                                                          tabWidth - _cornerWidth * 2 - _lineWidth, tabHeight).ToInt();
                }
                item.TabRect = new CGRect(x, y, tabWidth, HeaderHeight).ToInt();
                item.VisibleRect = item.TabRect;
                // The next tab starts 10 points before this one ends, so neighbouring tabs
                // overlap.
                x += tabWidth - _itemSplitWidth;

                str.Dispose();
            }


            var tabItemWidth = this.TabItems.Sum(a => (double)a.TabRect.Width);
            // The space available is the width right of TitleWidth, plus 10 for each overlap
            // between tabs.
            var panelWidth = bound.Width - (float)this.TitleWidth + (TabItems.Count - 1) * 10;

            // Worked example: panel 400 wide, TitleWidth 180, three tabs of 110 with the first
            // focused. The tabs total 330, and the space is 220 + 20 = 240, so they overflow. The
            // focused tab keeps its 110, and the other two share (240 - 110) / 2 = 65 each.
            if (tabItemWidth > panelWidth && TabItems.Count > 0)
            {
                tbTabPanelItem selectedItem = TabItems.Find(a => a.IsFocus);

                int count = this.TabItems.Count(a => !a.IsFocus);
                // Share for each unfocused tab, from the space left after the focused tab. With no
                // focused tab, nothing is subtracted and every tab shares the space.
                nfloat normalWidth = (panelWidth - (selectedItem?.TabRect.Width ?? 0)) / count;

                // First() throws on an empty list, but this branch runs only when at least one
                // item exists.
                x = TabItems.First().TabRect.Left;

                for (int i = 0; i < TabItems.Count; i++)
                {
                    var item = TabItems[i];
                    // The last tab takes whatever space is left. In the example, after 110 and 65
                    // are used it gets 240 - 110 - 65 = 65.
                    if (i == TabItems.Count - 1)
                    {
                        tabWidth = panelWidth;
                    }
                    else if (item.IsFocus)
                    {
                        tabWidth = item.TabRect.Width;
                    }
                    else if (item.TabRect.Width < normalWidth)
                    {
                        tabWidth = item.TabRect.Width;
                    }
                    else
                    {
                        tabWidth = normalWidth;
                    }
                    // VisibleRect holds the squeezed width that hit-testing, drawing and the
                    // tooltip check use. TabRect keeps the natural width.
                    item.VisibleRect = new CGRect(x, item.TabRect.Top, tabWidth, item.TabRect.Height).ToInt();
                    // An item that had a close box keeps it, moved to the new right edge. Its
                    // title shrinks by the same amount as the tab.
                    if (!item.CloseRect.IsEmpty)
                    {
                        //页签名文本范围
                        item.TitleRect = new CGRect(x + _textSplitWidht + _cornerWidth, item.TabRect.Top,
                                                              tabWidth - _cornerWidth * 2 - _textSplitWidht - _closeButtonHeight - 1,
                                                              item.TabRect.Height - 2).ToInt();
                        //关闭的窗体Rect范围
                        item.CloseRect = new CGRect(x + tabWidth + _textSplitWidht / 2 - item.CloseRect.Width - _cornerWidth - 2, item.CloseRect.Top,
                                              item.CloseRect.Width, item.CloseRect.Height).ToInt();
                    }
                    else
                    {
                        //页签名文本范围
                        item.TitleRect = new CGRect(x + _textSplitWidht + _cornerWidth, item.TabRect.Top,
                                                              tabWidth - _cornerWidth * 2 - _lineWidth,
                                                              item.TabRect.Height).ToInt();
                    }

                    // Subtracting each width as it is placed lets the last tab take the remainder,
                    // and x again steps back by the 10-point overlap.
                    panelWidth -= item.VisibleRect.Width;
                    x += item.VisibleRect.Width - _itemSplitWidth;
                }


            }
            attrItem?.Dispose();

        }
        /// <summary>
        /// After re-laying out the tabs, the content view is set to null and then reassigned. The
        /// CurrentSubView setter ignores an unchanged value, so this is what re-adds the view and
        /// resizes it to the new frame. ViewDidResize is raised afterwards.
        /// </summary>
        public override void ResizeSubviewsWithOldSize(CGSize oldSize)
        {
            base.ResizeSubviewsWithOldSize(oldSize);
            calculateTabItemsRect();
            var view = this.CurrentSubView;
            this.CurrentSubView = null;
            this.CurrentSubView = view;

            ViewDidResize?.Invoke(this, EventArgs.Empty);

        }

        /// <summary>
        /// 页签Needdisplay
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void tabitem_NeedsDisplay(object sender, EventArgs e)
        {
            // Raised by an item when its close-button flags change. Only that item's CloseRect is
            // repainted.
            tbTabPanelItem item = sender as tbTabPanelItem;

            this.SetNeedsDisplayInRect(item.CloseRect);
        }
        /// <summary>
        /// 设置一下出Needdisplay
        /// </summary>
        void needsDisplay()
        {
            // Invalidates the header strip only, from Height - HeaderHeight - 1 up to the top, not
            // the content area.
            CGRect visibleRect = new CGRect(0, this.Frame.Height - HeaderHeight - 1, Frame.Width, HeaderHeight + 1);

            this.SetNeedsDisplayInRect(visibleRect);
        }

        #endregion

        #region 公共方法

        /// <summary>
        /// 已建的页签关闭
        /// </summary>
        /// <param name="key"></param>
        public void RemoveTabItem(string key)
        {
            // Finds the item whose Key matches through Compare. If nothing matches, the method
            // does nothing.
            var item = _tabItems.Find(aa =>
            {
                return aa.Key.Compare(key);
            });

            if (item != null)
            {
                // The item's handler is detached and its content view is removed before the list
                // is changed, so the item no longer triggers repaints.
                item.NeedsDisplay -= tabitem_NeedsDisplay;
                var selected = -1;
                // If the removed tab was focused, the first remaining tab (index 0) is selected
                // afterwards. Otherwise only the header is redrawn.
                if (item.IsFocus)
                {
                    selected = 0;
                }

                if (item.View != null)
                {
                    item.View.RemoveFromSuperview();
                }

                // Removes every item whose Key matches, not just the one found above.
                _tabItems.RemoveAll(aa =>
                {
                    return aa.Key.Compare(key);
                });


                calculateTabItemsRect();

                if (selected != -1 && _tabItems.Count > 0)
                {
                    //选中第一个Tabitem
                    var newSelectedItem = _tabItems[selected];
                    SelectTabItem(newSelectedItem);
                }
                else
                {
                    needsDisplay();
                }

            }
        }

        /// <summary>
        /// 激活控件。并把控件上的Page打开
        /// </summary>
        /// <param name="tabItems"></param>
        public void Activate(List<tbTabPanelItem> tabItems)
        {
            // Replaces the list, which hides the current content view, then selects the last item
            // marked IsFocus. SelectTabItem then clears focus on the others and shows that item's
            // view. If no item is marked, no view is shown.
            TabItems = tabItems;

            var currentItem = TabItems.FindLast(a => a.IsFocus);
            if (currentItem != null)
            {
                SelectTabItem(currentItem);
            }
        }

        /// <summary>
        /// 选择一个页签
        /// 先让其他页签取消选择，当前页签选择。然后页签选择事件，然后页签重绘
        /// </summary>
        /// <param name="item"></param>
        public void SelectTabItem(tbTabPanelItem item)
        {
            // Focus is cleared on every item before it is set, so only one tab is focused. An item
            // without a View leaves the previous content view in place.
            TabItems.ForEach(aItem =>
            {
                aItem.IsFocus = false;
            });
            item.IsFocus = true;
            if (item.View != null)
            {
                this.CurrentSubView = item.View;
            }

            if (SelectItemClick != null)
            {
                // The event is raised before layout, so handlers see the new focus but the old
                // rectangles.
                SelectItemClick(item, EventArgs.Empty);
            }

            // Layout is rerun because the overflow pass keeps the focused tab at full width and
            // shrinks the others.
            calculateTabItemsRect();
            needsDisplay();
        }

        /// <summary>
        /// 重新输入文本，更新文本后刷新view
        /// </summary>
        /// <param name="key"></param>
        /// <param name="newText"></param>
        public void UpdateTabItemText(string key, string newText)
        {
            // Text is changed only for an existing key. The tab is then re-measured, because its
            // width follows its text.
            var item = this.TabItems.Find(aa => aa.Key.Compare(key));
            if (item != null)
            {
                item.Text = newText;
                calculateTabItemsRect();
                needsDisplay();
            }
        }

        /// <summary>
        /// Returns the first item whose Key matches, or null.
        /// </summary>
        public tbTabPanelItem GetTabItem(string key)
        {
            return this.TabItems.Find(aa => aa.Key.Compare(key));
        }

        /// <summary>
        /// 增加一个页签
        /// </summary>
        /// <param name="headerText"></param>
        /// <param name="key"></param>
        /// <param name="allowClose"></param>
        /// <param name="subView"></param>
        public void AddTabItem(string headerText, string key, bool allowClose, NSView subView, bool selected = true, string secondKey = "")
        {
            // If the key already exists, the existing item is reused as it is: text, view and
            // close setting are not updated. It is then only selected or redrawn.
            var item = this.TabItems.Find(aa => aa.Key.Compare(key));
            if (item == null)
            {
                item = new tbTabPanelItem
                {
                    Text = headerText,
                    Key = key,
                    SecondKey = secondKey,
                    AllowsClose = allowClose,
                    View = subView,
                    IsFocus = false
                };

                // Subscribes the item so that changes to its close-button flags repaint just that
                // area.
                item.NeedsDisplay += tabitem_NeedsDisplay;

                this.TabItems.Add(item);

                calculateTabItemsRect();
            }

            // When selected is true, selection shows the item's view, raises SelectItemClick and
            // re-lays out the tabs. Otherwise the new tab is only painted, unfocused.
            if (selected)
            {
                this.SelectTabItem(item);
            }
            else
            {
                this.needsDisplay();
            }

        }

        #endregion

        #endregion
    }

    #region tbTabPanelItem
    /// <summary>
    /// TabItem类
    /// </summary>
    public class tbTabPanelItem
    {
        /// <summary>
        /// 构造函数
        /// </summary>
        public tbTabPanelItem()
        {
            // TitleRect and VisibleRect keep their default zero rectangles until the panel lays
            // the item out.
            this.Text = "";
            this.Key = "";
            this.SecondKey = "";
            this.AllowsClose = false;
            this.MouseEnter = false;
            this.IsFocus = false;
            this.View = null;
            //私有字段初始化
            this.TabRect = CGRect.Empty;
            this.CloseRect = CGRect.Empty;
        }
        #region Propertys
        /// <summary>
        /// 要显示的文本
        /// </summary>
        public string Text { get; set; }

        /// <summary>
        /// 页签的唯一Key
        /// </summary>
        public string Key { get; set; }

        public string SecondKey { get; set; }
        /// <summary>
        /// 是否显示关闭按钮
        /// </summary>
        public bool AllowsClose { get; set; }

        /// <summary>
        /// Set and cleared by the panel's mouse handlers. These two flags decide which item reacts
        /// when the button is released.
        /// </summary>
        public bool MouseEnter { get; set; }
        public bool MouseDown { get; set; }

        /// <summary>
        /// Clears hover state when the pointer leaves the item. The close-button hover survives
        /// while that button is held, and MouseEnter survives while the tab itself is pressed, so a
        /// press that drags out can still be completed.
        /// </summary>
        public void MouseExited()
        {
            if (MouseInCloseButton && !this.MouseDownCloseButton)
            {
                MouseInCloseButton = false;
            }

            if (!MouseDown && MouseEnter)
            {
                MouseEnter = false;
            }
        }

        private bool _MouseInCloseButton;
        /// <summary>
        /// 是否在关闭按钮之上
        /// </summary>
        public bool MouseInCloseButton
        {
            get { return _MouseInCloseButton; }
            // Raises NeedsDisplay only when the value actually changes, so repeated mouse moves
            // cause no extra repaints.
            set
            {
                if (_MouseInCloseButton != value)
                {
                    _MouseInCloseButton = value;
                    if (NeedsDisplay != null)
                    {
                        NeedsDisplay(this, EventArgs.Empty);
                    }
                }
            }
        }

        private bool _MouseAtCloseButton;
        /// <summary>
        /// 是否在关闭按钮上按下
        /// </summary>
        public bool MouseDownCloseButton
        {
            get { return _MouseAtCloseButton; }
            // The backing field is _MouseAtCloseButton. Like MouseInCloseButton, it raises
            // NeedsDisplay only on a change, which switches the drawn close image.
            set
            {
                if (_MouseAtCloseButton != value)
                {
                    _MouseAtCloseButton = value;
                    if (NeedsDisplay != null)
                    {
                        NeedsDisplay(this, EventArgs.Empty);
                    }
                }
            }
        }

        /// <summary>
        /// 是否为选中状态
        /// </summary>
        public bool IsFocus { get; set; }

        /// <summary>
        /// 整个TabItem占用的范围
        /// </summary>
        public CGRect TabRect { get; set; }

        /// <summary>
        /// 关闭窗体的范围
        /// </summary>
        public CGRect CloseRect { get; set; }

        /// <summary>
        /// 页签的标题位置
        /// </summary>
        public CGRect TitleRect { get; set; }

        /// <summary>
        /// 页签的内容，可为空
        /// </summary>
        public NSView View { get; set; }

        /// <summary>
        /// 目前显示的区域
        /// </summary>
        public CGRect VisibleRect { get; set; }

        #endregion

        #region 事件
        /// <summary>
        /// 需要刷新页签的绘制
        /// </summary>
        public EventHandler NeedsDisplay;
        #endregion
    }
    #endregion
}
