/*
 * Tracks the row under the mouse pointer and shows or hides marked subviews inside that row's
 * view. It also hands clicks, scroll-to-bottom, reloads, data source changes and drag events to
 * handlers assigned from outside. A tracking area over the visible rect feeds MouseMoved,
 * MouseEntered and MouseExited into HoverRow. The HoverRow setter hides the old row's hover
 * subviews and shows the new row's through setRowViewHidden, which applies the HoverIdentifiers
 * rules and lets OnRowViewHidden override each decision. ReloadData clears HoverRow before
 * reloading and rebuilds the tracking area afterwards, and scrolling away from the top re-syncs
 * every row to the pointer.
 */
using System;
using System.Collections.Generic;
using CoreGraphics;
using Foundation;
using AppKit;
using Serilog;

namespace GarroVik
{
    [Register("TBTableView")]
    public class TBTableView : NSTableView
    {
        #region event

        /// <summary>
        /// Consulted by DraggingUpdated; when set, its result replaces the base drag operation
        /// entirely.
        /// </summary>
        public event DraggingUpdatedEventHandler OnDraggingUpdated = null;

        /// <summary>
        /// When set, PerformDragOperation returns this handler's result instead of calling the base
        /// implementation.
        /// </summary>
        public event PerformDragOperationEventHandler OnPerformDragOperation = null;

        /// <summary>
        /// Asked by MouseDown whether the clicked row is a group row; group rows never raise
        /// ShouldSelectRowEvent.
        /// </summary>
        public IsGroupItemHandler IsGroupItem;

        public IsHiddenItemHandler IsHiddenItem;

        /// <summary>
        /// Raised from AdjustScroll when the visible rect reaches the bottom of the content.
        /// </summary>
        public EventHandler LoadNewData;

        /// <summary>
        /// Called on every mouse down with the clicked row and column, each -1 when the point is
        /// outside any row or column.
        /// </summary>
        public Action<NSTableView, int, int> ShouldClick;

        /// <summary>
        /// Raised by MouseDown only when a non-group row that is already selected is clicked again.
        /// </summary>
        public EventHandler<ShouldSelectRowEventArg> ShouldSelectRowEvent;

        /// <summary>
        /// Raised by the DataSource setter; Reload(dataSource) writes base.DataSource directly and
        /// so does not raise it.
        /// </summary>
        public EventHandler DataSourceChanged;

        /// <summary>
        /// Receives, as sender, each nested subview that is not a tbILabel during the full Reset,
        /// so callers can clear their own selection state.
        /// </summary>
        public EventHandler OnResetSubView;

        /// <summary>
        /// Raised by setRowViewHidden for each matching subview; a handler may change arg.Hidden,
        /// and that value is what is applied.
        /// </summary>
        public EventHandler<RowViewHiddenEventArg> OnRowViewHidden;

        #endregion

        #region property

        /// <summary>
        /// When true, DrawRect fills the dirty rect with the theme background instead of doing the
        /// default table drawing.
        /// </summary>
        public bool AllowsDrawBackground { get; set; }

        /// <summary>
        /// Gates both the row view IsHovered flag and HoverEvent; subview show/hide by
        /// HoverIdentifiers runs either way.
        /// </summary>
        public bool AllowsHover { get; set; }

        /// <summary>
        /// While true, the HoverRow setter ignores every assignment, which freezes the hovered row
        /// and its subview visibility.
        /// </summary>
        public bool HoverLock { get; set; }

        public event EventHandler<ShouldSelectRowEventArg> HoverEvent;

        #endregion

        #region method

        /// <summary>
        /// Forwards to the delegate cast to tbTableViewDelegate; any exception, including one from
        /// a delegate of another type, is swallowed.
        /// </summary>
        public void OnSelectRow(nint row)
        {
            try
            {
                if (this.Delegate != null)
                {
                    (this.Delegate as tbTableViewDelegate).OnSelectRow(row);
                }
            }
            catch
            { 
            }
        }

        /// <summary>
        /// Clears the selection, then clears the selected look of each tbILabel found in the row
        /// views that currently exist.
        /// </summary>
        public void Reset()
        {
            try
            {
                // Empty selection is allowed only for the DeselectAll call, so that the selection
                // can actually be emptied, and is disallowed again right after.
                this.AllowsEmptySelection = true;
                this.DeselectAll(null);
                this.AllowsEmptySelection = false;

                for(int i = 0; i < this.RowCount; i++)
                {
                    // Passing false does not create views, so rows without a current view return
                    // null and are skipped.
                    var rowView = this.GetRowView(i, false);
                    if(rowView != null)
                    {
                        // Looks two levels deep: the row's direct subviews, then each of their
                        // direct children.
                        foreach(NSView view in rowView.Subviews)
                        {
                            foreach(NSView sub in view.Subviews)
                            {
                                // Comparing the full type name matches tbILabel exactly; a
                                // subclass of it falls to the else branch.
                                var vtype = sub.GetType().ToString();
                                if (vtype == "GarroVik.tbILabel")
                                {
                                    ((tbILabel)sub).IsSelected = false;
                                }
                                else
                                {
                                    OnResetSubView?.Invoke(sub, EventArgs.Empty);
                                }
                                
                            }
                        }
                    }
                }
            }
            catch(Exception e)
            {
                Log.Warning(e, "TBTableView.Reset");
            }
        }

        /// <summary>
        /// Declared with new, not override, so only assignments made through a TBTableView
        /// reference raise DataSourceChanged.
        /// </summary>
        public new INSTableViewDataSource DataSource
        {
            get
            {
                return base.DataSource;
            }

            set
            {
                base.DataSource = value;
                this.DataSourceChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Single-row variant: no deselect and no OnResetSubView; -1 and rows past the end are
        /// ignored.
        /// </summary>
        public void Reset(nint row)
        {
            try
            {
                if(row == -1)
                {
                    return;
                }

                if(row >= this.RowCount)
                {
                    return;
                }

                var rowView = this.GetRowView(row, false);
                if (rowView != null)
                {
                    foreach (NSView view in rowView.Subviews)
                    {
                        foreach (NSView sub in view.Subviews)
                        {
                            var vtype = sub.GetType().ToString();
                            if (vtype == "GarroVik.tbILabel")
                            {
                                ((tbILabel)sub).IsSelected = false;
                            }

                        }
                    }
                }
            }
            catch (Exception e)
            {
                Log.Warning(e, "TBTableView.Reset");
            }
        }

        #endregion

        #region fields
        /// <summary>
        /// Built lazily by the TrackingArea getter and replaced on each UpdateTrackingAreas call.
        /// </summary>
        NSTrackingArea _trackingArea = null;

        /// <summary>
        /// Maps a subview Identifier to how that subview reacts to hover; subviews whose identifier
        /// is absent keep their visibility.
        /// </summary>
        Dictionary<string, TableRowMouseHoverEnum> _dictHoverIdentifiers = null;

        #endregion

        #region properties

        /// <summary>
        /// The getter never returns null: it creates an empty dictionary on first read, even after
        /// null was assigned.
        /// </summary>
        public Dictionary<string, TableRowMouseHoverEnum> HoverIdentifiers
        {
            get
            {
                if(_dictHoverIdentifiers == null)
                {
                    _dictHoverIdentifiers = new Dictionary<string, TableRowMouseHoverEnum>();
                }
                return _dictHoverIdentifiers;
            }
            set
            {
                _dictHoverIdentifiers = value;
            }
        }

        public TBTableRowView HoverRowView
        {
            get;
            set;
        }

        /// <summary>
        /// The area covers the visible rect and sends entered, exited and moved events to this view
        /// whether or not its window is key.
        /// </summary>
        NSTrackingArea TrackingArea
        {
            get
            {
                if (_trackingArea == null)
                {
                    _trackingArea = new NSTrackingArea(
                        Bounds,
                        NSTrackingAreaOptions.MouseEnteredAndExited |
                        NSTrackingAreaOptions.ActiveAlways |
                        NSTrackingAreaOptions.MouseMoved |
                        NSTrackingAreaOptions.InVisibleRect,
                        this,
                        null
                    );
                }
                return _trackingArea;
            }
            set
            {
                _trackingArea = value;
            }
        }
        /// <summary>
        /// -1 means no row is hovered.
        /// </summary>
        nint _hoverRow = -1;

        #endregion

        #region constructors

        public TBTableView()
        {
        }

        public TBTableView(IntPtr handle) : base(handle)
        {

        }

        #endregion

        #region override

        public override void AwakeFromNib()
        {
            base.AwakeFromNib();
        }

        /// <summary>
        /// Removes the current area, nulls the field so the getter builds a fresh one, then adds
        /// it; adding before removing would leave the stale area registered.
        /// </summary>
        public override void UpdateTrackingAreas()
        {
            try
            {
                base.UpdateTrackingAreas();
                this.RemoveTrackingArea(TrackingArea);
                TrackingArea = null;
                this.AddTrackingArea(TrackingArea);
            }
            catch
            {

            }
        }

        public override void DrawRect(CGRect dirtyRect)
        {
            if (AllowsDrawBackground)
            {
                ThemeColor.TableViewBackgroundColor.Set();
                NSBezierPath.FillRect(dirtyRect);
            }
            else
            {
                base.DrawRect(dirtyRect);
            }
        }

        /// <summary>
        /// The ratio is exactly 1 only at the bottom. For example, with bounds 1000 tall and a
        /// visible height of 400, Y 600 gives 600/600 and triggers LoadNewData. Y 0 does nothing;
        /// any other offset re-syncs hover visibility.
        /// </summary>
        public override CGRect AdjustScroll(CGRect newVisible)
        {
            if (newVisible.Y / (Bounds.Height - newVisible.Height) == 1)
            {
                onLoadNewData();
            }
            else if (newVisible.Y != 0)
            {
                setAllRowViewHidden();
            }

            return base.AdjustScroll(newVisible);
        }

        void onLoadNewData()
        {
            LoadNewData?.Invoke(this, EventArgs.Empty);
        }

        public override void MouseDown(NSEvent theEvent)
        {
            // The window location is converted to this view's coordinates (a null view means
            // window space) before hit-testing the row and column.
            nint clickRow = this.GetRow(this.ConvertPointFromView(theEvent.LocationInWindow, null));
            nint clickColumn = this.GetColumn(this.ConvertPointFromView(theEvent.LocationInWindow, null));

            this.ShouldClick?.Invoke(this, (int)clickRow, (int)clickColumn);
            var oldRow = this.SelectedRow;
            bool isGroup = false;

            if (clickRow != -1)
            {
                if(this.IsGroupItem != null)
                {
                    isGroup = this.IsGroupItem(this, (int)clickRow);
                }

                // A re-click on the already-selected row raises the event with null as the first
                // argument; the base click handling still follows.
                if (!isGroup && clickRow == oldRow)
                {
                    ShouldSelectRowEvent?.Invoke(this, new ShouldSelectRowEventArg(null, oldRow, clickRow));
                }
            }


            // The base handler always runs, so normal selection proceeds whatever the handlers
            // above did.
            base.MouseDown(theEvent);
        }

        public override void MouseUp(NSEvent theEvent)
        {
            base.MouseUp(theEvent);
        }

        public override void MouseMoved(NSEvent theEvent)
        {
            // The same recalculation is used on move, enter and exit; the HoverRow setter ignores
            // assignments that do not change the row.
            HoverRow = this.getMouseRow(theEvent);
            base.MouseMoved(theEvent);
        }

        public override void MouseEntered(NSEvent theEvent)
        {
            HoverRow = getMouseRow(theEvent);
            base.MouseEntered(theEvent);
        }

        public override void MouseExited(NSEvent theEvent)
        {
            HoverRow = getMouseRow(theEvent);
            base.MouseExited(theEvent);
        }

        /// <summary>
        /// Returns -1 for an empty table, for a point outside every row, or when the lookup throws,
        /// which is logged.
        /// </summary>
        nint getMouseRow(NSEvent theEvent)
        {

            nint row = -1;
            try
            {
                if (RowCount != 0)
                {
                    row = GetRow(ConvertPointFromView(theEvent.LocationInWindow, null));
                }
            }
            catch (Exception e)
            {
                Log.Warning(e, "TBTableView.getRow");
            }
            return row;
        }

        public event EventHandler AfterReloadData;

        /// <summary>
        /// base.ReloadData skips this class's override, so HoverRow is not cleared and the tracking
        /// area is not rebuilt; AfterReloadData is raised afterwards.
        /// </summary>
        public void Reload()
        {
            base.ReloadData();
            this.AfterReloadData?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Writes base.DataSource directly, so DataSourceChanged is not raised.
        /// </summary>
        public void Reload(INSTableViewDataSource dataSource)
        {
            base.DataSource = dataSource;
            this.Reload();
        }

        /// <summary>
        /// For a change from 3 to 5, the setter hides row 3's hover subviews, shows row 5's, raises
        /// HoverEvent(3, 5), then stores 5. An unchanged value or HoverLock does nothing.
        /// </summary>
        public nint HoverRow
        {
            get
            {
                return _hoverRow;
            }
            set
            {
                if (!this.HoverLock)
                {
                    if (value != _hoverRow)
                    {
                        // setRowViewHidden returns early for -1, so leaving the no-row state needs
                        // no special case.
                        setRowViewHidden((int)_hoverRow, true);

                        if (value != -1)
                        {
                            setRowViewHidden((int)value, false);
                        }

                        if(this.AllowsHover && this.HoverEvent != null)
                        { 
                            HoverEvent(this, new ShouldSelectRowEventArg(_hoverRow, value));
                        }

                        _hoverRow = value;
                    }
                }
            }
        }

        public override void KeyDown(NSEvent theEvent)
        {
            // Only these two key codes reach the base handler; every other key is dropped here and
            // neither handled by the table nor passed on.
            if (theEvent.KeyCode == 125 || theEvent.KeyCode == 126)
            {
                base.KeyDown(theEvent);
            }
        }

        public override void ScrollWheel(NSEvent theEvent)
        {
            base.ScrollWheel(theEvent);
        }

        #endregion

        /// <summary>
        /// During scrolling the pointer can end up over a different row without a mouse move, so
        /// this hides every row except the one under the pointer and then makes that row the hover
        /// row.
        /// </summary>
        private void setAllRowViewHidden()
        {
            try
            {
                if(this.Window == null)
                {
                    return;
                }
                // The pointer location comes from the window's current event, which during
                // scrolling is the scroll event.
                nint row = getMouseRow(this.Window.CurrentEvent());
                
                for (int i = 0; i < RowCount; i++)
                {
                    if (row != i)
                    {
                        setRowViewHidden(i, true);
                    }

                }
                // If the row equals the old hover row, the setter does nothing, and that row keeps
                // its shown state.
                HoverRow = row;
            }
            catch(Exception ex)
            {
                Log.Warning(ex.ToString(), "setAllRowViewHidden");
            }
            
        }

        /// <summary>
        /// Hides preRow and then shows row, skipping either one that is -1.
        /// </summary>
        private void setRowViewHidden(int preRow, int row)
        {
            if (preRow != -1)
            {
                setRowViewHidden(preRow, true);
            }

            if (row != -1)
            {
                setRowViewHidden(row, false);
            }
        }

        /// <summary>
        /// Sets hover visibility for one existing row view; hidden true means the pointer has left.
        /// For each nested subview with a known identifier, MustHide forces hidden and MustShow
        /// forces shown. Hide inverts the state, so it is hidden while hovered. Any other value
        /// follows hidden.
        /// </summary>
        private void setRowViewHidden(int row, bool hidden)
        {
            if (row == -1)
            {
                return;
            }

            if (row > RowCount - 1)
            {
                return;
            }

            if(HoverIdentifiers == null)
            {
                return;
            }

            try
            {
                var rowView = GetRowView(row, false) as TBTableRowView;
                if (rowView == null)
                {
                    return;
                }

                if (AllowsHover)
                {
                    // IsHovered is set before the custom-row exit, so custom rows still get their
                    // hover flag.
                    rowView.IsHovered = !hidden;
                }

                // Custom rows keep their subview visibility; only IsHovered changes.
                if (rowView.IsCustomRow)
                {
                    return;
                }

                foreach (NSView view in rowView.Subviews)
                {
                    if(view == null)
                    {
                        continue;
                    }
                    foreach (NSView sub in view.Subviews)
                    {
                        var id = sub.Identifier; 

                        if (id != null && HoverIdentifiers.ContainsKey(id))
                        {
                            var mouseHover = HoverIdentifiers[id];

                            var h = hidden;
                            if (mouseHover == TableRowMouseHoverEnum.MustHide)
                            {
                                h = true;
                            }
                            else if(mouseHover == TableRowMouseHoverEnum.MustShow)
                            {
                                h = false;
                            }
                            else if (mouseHover == TableRowMouseHoverEnum.Hide)
                            {
                                h = !hidden;
                            }

                            if (OnRowViewHidden != null)
                            {
                                // The arg carries the computed visibility, the identifier, whether
                                // the row is hovered (!hidden), the rule, and the row.
                                RowViewHiddenEventArg arg = new RowViewHiddenEventArg(h, id,  !hidden, mouseHover, row);

                                this.OnRowViewHidden(this, arg);

                                h = arg.Hidden;
                            }

                            sub.Hidden = h;
                        }
                    }
                }
            }
            catch(Exception e)
            {
                Log.Warning(e, "TBTableView.SetRowViewHidden");
            }

        }

        /// <summary>
        /// Reloads only column 0 of the row. If that row is the hover row, the hover subviews are
        /// shown again in the refreshed views.
        /// </summary>
        public void ReloadRowData(nint row)
        {
            try
            {
                if (row != -1)
                {
                    this.ReloadData(new NSIndexSet(row), new NSIndexSet(0));
                    if(row == this.HoverRow)
                    {
                        setRowViewHidden((int)row, false);
                    }
                }
            }catch(Exception e)
            {
                Log.Warning(e, "ReloadRowData");
            }
        }

        /// <summary>
        /// Goes through the ReloadData override, so hover is cleared and tracking rebuilt; empty
        /// selection is permitted only during the reload.
        /// </summary>
        public void ReloadAllRow()
        {
            this.AllowsEmptySelection = true;
            this.ReloadData();
            this.AllowsEmptySelection = false;
            
        }

        /// <summary>
        /// HoverRow is cleared first, while the old row views still exist, so the old row's hover
        /// subviews get hidden before the rows are rebuilt.
        /// </summary>
        public override void ReloadData()
        {
            HoverRow = -1;
            base.ReloadData();
            UpdateTrackingAreas();
        }

        #region override method
        /// <summary>
        /// Without a handler, the base table view decides the drag operation.
        /// </summary>
        public override NSDragOperation DraggingUpdated(NSDraggingInfo sender)
        {
            if (this.OnDraggingUpdated != null)
            {
                return this.OnDraggingUpdated(this, sender);
            }
            return base.DraggingUpdated(sender);
        }

        public override bool PerformDragOperation(NSDraggingInfo sender)
        {
            if (this.OnPerformDragOperation != null)
            {
                return this.OnPerformDragOperation(this, sender);
            }
            return base.PerformDragOperation(sender);
        }
        #endregion
    }
}
