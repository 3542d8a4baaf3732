/*
 * Table row view that paints its own background instead of the system selection. DrawSelection is
 * empty, and DrawBackground picks between a group fill, a selection or hover fill, a nine-part
 * background image and a theme or custom color, plus optional one-point edge lines. Selection is
 * read at draw time from the enclosing table through SelectedRows and RowForView. A tracking area
 * over the visible rect delivers mouse-moved events, which go to a handler passed to the
 * constructor; setting IsHovered switches the cursor and requests a redraw. Nine-part images are
 * cached per frame and dropped when the frame changes. Reset clears the per-row flags so that a
 * reused row starts plain.
 */
using AppKit;
using CoreGraphics;
using Foundation;
using System;

namespace GarroVik
{
    public class TBTableRowView : NSTableRowView
    {
        bool _isHovered;
        /// <summary>
        /// The setter changes the cursor and schedules a redraw even when the value is unchanged,
        /// so the cursor follows the row whose hover state was set last.
        /// </summary>
        public bool IsHovered
        {
            get
            {
                return _isHovered;
            }
            set
            {
                _isHovered = value;
                if (value)
                {
                    NSCursor.PointingHandCursor.Set();
                }
                else
                {
                    NSCursor.ArrowCursor.Set();
                }
                NeedsDisplay = true;
            }
        }

        public bool IsDeleting { get; set; }
        public bool IsGroupRow { get; set; }
        public bool DrawTopLine { get; set; }
        public bool DrawBottomLine { get; set; }
        public bool DrawGroupBackground { get; set; }
        /// <summary>
        /// Used only when the superview is not a TBTableView; inside a TBTableView that table's
        /// AllowsDrawBackground replaces this value.
        /// </summary>
        public bool AllowsDrawBackground { get; set; }
        /// <summary>
        /// Gates both the selected fill and the hover fill; when it is false, such rows get no fill
        /// and also skip the image and color branches.
        /// </summary>
        public bool AllowsDrawSelectedRowView { get; set; }
        public bool IsCustomRow { get; set; }
        /// <summary>
        /// Used only for custom rows when background drawing is allowed; null falls back to
        /// ThemeColor.TableRowBackgroundColor.
        /// </summary>
        public NSColor CustomBackgroudColor { get; set; }
        public NSColor SelectedBackgroundColor { get; set; }
        public NSImage SelectedBackgroundImage { get; set; }
        /// <summary>
        /// When set, rows that are neither selected nor hovered draw this image as a nine-part
        /// image, and the color branch is skipped.
        /// </summary>
        public NSImage NormalBackgroundImage { get; set; }
        /// <summary>
        /// Empty hints dictionary, allocated once per row and passed to every image Draw call.
        /// </summary>
        readonly NSDictionary _dictBackground = new NSDictionary();
        /// <summary>
        /// Cached nine-part renderings for the frame recorded in _oldFrame; the OldFrame setter
        /// clears both.
        /// </summary>
        private NSImage _selectedBackgroundImage;
        private NSImage _normalBackgroundImage;
        /// <summary>
        /// Gray (204, 204, 204) for group-row lines, created on the first draw that needs it.
        /// </summary>
        private NSColor _lineGrayColor;
        /// <summary>
        /// Frame that the cached images were built for; it starts Empty, so the first draw always
        /// records the real frame.
        /// </summary>
        CGRect _oldFrame = CGRect.Empty;
        /// <summary>
        /// Null when the parameterless constructor is used; MouseMoved then skips it.
        /// </summary>
        private EventHandler<NSEvent> MouseMoveOperate;

        /// <summary>
        /// DrawGroupBackground and AllowsDrawSelectedRowView start true, AllowsDrawBackground stays
        /// false, and the selection color is light gray (225). Setting IsHovered also sets the
        /// arrow cursor for every row created.
        /// </summary>
        void init()
        {
            IsHovered = false;
            DrawTopLine = false;
            DrawBottomLine = false;
            DrawGroupBackground = true;
            AllowsDrawSelectedRowView = true;
            SelectedBackgroundColor = ThemeColor.FromRgba(225, 225, 225);
        }

        public TBTableRowView(EventHandler<NSEvent> mouseMoveHandler)
        {
            this.MouseMoveOperate = mouseMoveHandler;
            init();
        }

        public TBTableRowView()
        {
            init();
        }

        /// <summary>
        /// Not opaque, so whatever lies behind shows through rows that fill nothing.
        /// </summary>
        public override bool IsOpaque => false;

        /// <summary>
        /// A different rect discards both cached images, while an equal rect keeps them; e.g. a row
        /// widened from 300 to 320 points rebuilds its image on the next draw.
        /// </summary>
        CGRect OldFrame
        {
            get
            {
                return _oldFrame;
            }
            set
            {
                if (!value.Equals(_oldFrame))
                {
                    _selectedBackgroundImage = null;
                    _normalBackgroundImage = null;
                    _oldFrame = value;
                }
            }

        }

        /// <summary>
        /// Records the frame first, so a resized row drops its stale image. It then builds the
        /// nine-part image from NormalBackgroundImage, or from the bundled resource when that is
        /// null, sized to Frame, caches it, and draws it once over the whole row.
        /// </summary>
        private void drawNormalBackgroundImage()
        {
            CGRect rectFrame = Frame;
            CGRect rectDraw = CGRect.Empty;

            NSImage imgBackground = null;

            OldFrame = rectFrame;
            using (new NSAutoreleasePool())
            {
                imgBackground = _normalBackgroundImage;

                if (imgBackground == null)
                {
                    NSImage imgRoot = NormalBackgroundImage;

                    if (imgRoot == null)
                    {
                        imgRoot = ResourcesHelper.GetImage("tbv-selected-bg.tiff");
                    }

                    imgBackground = imgRoot.GetNinePartImage(Frame, "5,5,5,5");

                    _normalBackgroundImage = imgBackground;
                }

                if (imgBackground != null)
                {
                    // Drawn in the row's own coordinates starting at 0,0, because Frame is
                    // expressed in the superview's coordinates.
                    rectDraw = new CGRect(0, 0, rectFrame.Width, rectFrame.Height);

                    // Source and destination are the same rect, and true makes drawing respect a
                    // flipped context.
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

        /// <summary>
        /// Same steps as drawNormalBackgroundImage, using SelectedBackgroundImage and its own cache
        /// field.
        /// </summary>
        private void drawSelectedBackgroundImage()
        {
            CGRect rectFrame = Frame;
            CGRect rectDraw = CGRect.Empty;

            NSImage imgBackground = null;

            using (new NSAutoreleasePool())
            {
                OldFrame = rectFrame;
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

        /// <summary>
        /// Branch order is group row, then selected, hovered, normal image and finally color,
        /// followed by edge lines on unselected rows. The pool releases temporaries after each
        /// draw, and exceptions are logged so a failed paint does not propagate out of AppKit's
        /// draw call.
        /// </summary>
        public override void DrawBackground(CGRect dirtyRect)
        {
            try
            {
                using (new NSAutoreleasePool())
                {
                    if (IsGroupRow)
                    {
                        if (DrawGroupBackground)
                        {
                            ThemeColor.BackgroundColor.Set();
                            NSBezierPath.FillRect(Bounds);

                            if (DrawBottomLine ||
                                DrawTopLine)
                            {
                                if (_lineGrayColor == null)
                                {
                                    _lineGrayColor = ThemeColor.FromRgba(204, 204, 204);
                                }

                                _lineGrayColor.Set();

                                if (DrawBottomLine)
                                {
                                    // A one-point strip ending at Y + Height, i.e. the edge of the
                                    // bounds opposite Y.
                                    NSGraphics.RectFill(
                                        new CGRect(
                                            Bounds.X,
                                            Bounds.Y + Bounds.Height - 1,
                                            Bounds.Width,
                                            1));
                                }

                                if (DrawTopLine)
                                {
                                    NSGraphics.RectFill(
                                        new CGRect(
                                            Bounds.X,
                                            Bounds.Y,
                                            Bounds.Width,
                                            1));
                                }
                            }
                        }
                    }
                    else
                    {
                        // Outside a table the defaults stay: an empty set and row -1, which as
                        // nuint is a huge index, so the row counts as unselected.
                        NSIndexSet selectedRowIndexes = new NSIndexSet();
                        bool allowsBackgroundingByReference = AllowsDrawBackground;
                        int nRowIndex = -1;
                        Type type = Superview.GetType();
                        // TBTableView is tested first so that its AllowsDrawBackground replaces
                        // the row's flag; a plain NSTableView leaves the row's own flag in effect.
                        if (type.IsEqualOrSubclassOf<TBTableView>())
                        {
                            TBTableView currSuperview = Superview as TBTableView;
                            selectedRowIndexes = currSuperview.SelectedRows;
                            nRowIndex = (int)currSuperview.RowForView(this);
                            allowsBackgroundingByReference = currSuperview.AllowsDrawBackground;
                        }
                        else if (type.IsEqualOrSubclassOf<NSTableView>())
                        {
                            NSTableView currSuperview = Superview as NSTableView;
                            selectedRowIndexes = currSuperview.SelectedRows;
                            nRowIndex = (int)currSuperview.RowForView(this);

                        }
                        else if (type.IsEqualOrSubclassOf<NSOutlineView>())
                        {
                            NSTableView currSuperview = Superview as NSOutlineView;
                            selectedRowIndexes = currSuperview.SelectedRows;
                            nRowIndex = (int)currSuperview.RowForView(this);

                        }

                        bool isSelected = (selectedRowIndexes != null)
                            && selectedRowIndexes.Contains((nuint)nRowIndex);

                        // A hovered, unselected row uses the same fill color as a selected one.
                        if (isSelected)
                        {
                            if (AllowsDrawSelectedRowView)
                            {
                                SelectedBackgroundColor.Set();
                                NSBezierPath.FillRect(Bounds);
                            }
                        }
                        else if (IsHovered)
                        {
                            if (AllowsDrawSelectedRowView)
                            {
                                SelectedBackgroundColor.Set();
                                NSBezierPath.FillRect(Bounds);
                            }
                        }
                        else if (NormalBackgroundImage != null)
                        {
                            drawNormalBackgroundImage();
                        }

                        else if (allowsBackgroundingByReference)
                        {
                            // The color chosen here is used for the Bounds fill below.
                            if (IsCustomRow)
                            {
                                if (CustomBackgroudColor != null)
                                {
                                    CustomBackgroudColor.Set();
                                }
                                // 如果没有设置背景颜色，那么设置默认背景颜色
                                else
                                {
                                    ThemeColor.TableRowBackgroundColor.Set();
                                }
                            }
                            // 如果不是自定义行，那么设置默认背景颜色
                            else
                            {
                                ThemeColor.TableRowBackgroundColor.Set();
                            }

                            NSBezierPath.FillRect(Bounds);
                        }

                        // Lines are skipped on selected rows and drawn over the fill otherwise.
                        // The bottom strip starts half a point inside the edge, e.g. at height 30
                        // it spans 29.5 to 30.5.
                        if (!isSelected)
                        {
                            if (DrawBottomLine)
                            {
                                ThemeColor.TableRowBottomLineColor.Set();
                                NSGraphics.RectFill(
                                    new CGRect(
                                        Bounds.X,
                                        Bounds.Y + Bounds.Height - 0.5f,
                                        Bounds.Width,
                                        1));
                            }

                            if (DrawTopLine)
                            {
                                ThemeColor.TableRowTopLineColor.Set();
                                NSGraphics.RectFill(
                                    new CGRect(
                                        Bounds.X,
                                        Bounds.Y,
                                        Bounds.Width,
                                        1));
                            }
                        }
                    }

                }

            }
            catch (Exception e)
            {
                Log.Warning(e, "TBTableRowView.DrawBackground");
            }
        }

        /// <summary>
        /// Left empty so AppKit draws no selection highlight of its own; selection is painted in
        /// DrawBackground.
        /// </summary>
        public override void DrawSelection(CGRect dirtyRect)
        {
        }

        public override void MouseMoved(NSEvent theEvent)
        {
            // The handler gets this row as sender, before the base class sees the event.
            MouseMoveOperate?.Invoke(this, theEvent);

            base.MouseMoved(theEvent);
        }

        /// <summary>
        /// Removes the current area and nulls the field, so that the getter builds a new one from
        /// the current Bounds before it is added back.
        /// </summary>
        public override void UpdateTrackingAreas()
        {
            base.UpdateTrackingAreas();
            RemoveTrackingArea(TrackingArea);
            TrackingArea = null;
            AddTrackingArea(TrackingArea);
        }

        NSTrackingArea _trackingArea;
        /// <summary>
        /// Created on first read with this view as owner. InVisibleRect makes the area follow the
        /// visible rect whatever Bounds it was built with, and ActiveAlways delivers events even
        /// while the app is inactive.
        /// </summary>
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

        /// <summary>
        /// Colors, images, DrawGroupBackground and the AllowsDraw flags keep their values. Clearing
        /// IsHovered also resets the cursor to the arrow.
        /// </summary>
        public void Reset()
        {
            IsGroupRow = false;
            IsCustomRow = false;
            IsDeleting = false;
            IsHovered = false;
            DrawTopLine = false;
            DrawBottomLine = false;
        }
    }
}
