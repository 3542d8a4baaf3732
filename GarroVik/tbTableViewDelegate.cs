/*
 * Serves an NSTableView by forwarding row heights, row views and cell views to handlers the owner
 * attaches. Rows that the IsGroupItem handler flags become unselectable headers of GroupRowHeight.
 * Selection is reported through public delegate fields: ShouldSelectRowEvent for each attempted
 * selection, and SelectionDidChangeEvent with the old and new row. The old row is captured in
 * SelectionShouldChange, just before AppKit changes the selection. Setting IsInitial suppresses
 * the change report.
 */
using System;
using AppKit;
using CoreGraphics;
using Foundation;

namespace GarroVik
{
    public class tbTableViewDelegate:NSTableViewDelegate
    {
        protected NSTableView _tableView;

        /// <summary>
        /// The row selected before the current change; -1 until the first user-driven change.
        /// </summary>
        private nint _oldSelectedRow = -1;
        private nfloat _groupRowHeight = 20;
        private bool _allowsSelection = true;

        #region events

        public event GetTableCellViewForItemHandler GetTableCellViewForItem;

        public event GetCoreGetRowViewHandler GetCoreGetRowView;

        public event IsGroupItemHandler IsGroupItem;

        public EventHandler Activated;

        public EventHandler<ShouldSelectRowEventArg> SelectionDidChangeEvent;

        public EventHandler<ShouldSelectRowEventArg> SelectionShouldChangeEvent;

        public EventHandler<ShouldSelectRowEventArg> ShouldSelectRowEvent;

        public event GetRowHeightHandler GetHeightForRow;
#endregion


        #region properties

        public nfloat GroupRowHeight
        {
            get
            {
                return this._groupRowHeight;
            }
            set
            {
                this._groupRowHeight = value;
            }
        }

        public bool IsInitial { get; set; }

        public bool AllowsSelection
        {
            get
            {
                return this._allowsSelection;
            }
            set
            {
                this._allowsSelection = value;
            }
        }
        #endregion

        #region construct
        public tbTableViewDelegate()
        {

        }

        /// <summary>
        /// Removes the focus ring from the table. The parameterless constructor leaves _tableView
        /// null, and OnSelectRow and the sender passed by SelectionDidChange rely on it.
        /// </summary>
        public tbTableViewDelegate(NSTableView tableView)
        {
            this._tableView = tableView;
            this._tableView.FocusRingType = NSFocusRingType.None;
        }

        public tbTableViewDelegate(NSTableView tableView, EventHandler<ShouldSelectRowEventArg> selectionDidChange)
            : this(tableView)
        {
            this._tableView = tableView;
            this.SelectionDidChangeEvent = selectionDidChange;
        }

        public tbTableViewDelegate(NSTableView tableView, EventHandler<ShouldSelectRowEventArg> selectionDidChange, EventHandler<ShouldSelectRowEventArg> selectionShouldChange)
            : this(tableView)
        {
            this._tableView = tableView;
            this.SelectionDidChangeEvent = selectionDidChange;
            this.SelectionShouldChangeEvent = selectionShouldChange;
        }
        #endregion

        #region public function
        /// <summary>
        /// Selects a row from code. AppKit does not ask ShouldSelectRow about programmatic
        /// selection, so this method raises ShouldSelectRowEvent itself, including for group rows,
        /// which are reported but neither selected nor scrolled to. SelectRow with false replaces
        /// any existing selection.
        /// </summary>
        public void OnSelectRow(nint row)
        {
            bool isGroupItem = false;
            var oldRow = this._tableView.SelectedRow;
            if (row > this._tableView.RowCount)
                return;

            if (this.IsGroupItem != null)
                isGroupItem = this.IsGroupItem(this._tableView, (int)row);
            if (!isGroupItem)
            {
                this._tableView.SelectRow(row, false);
                this._tableView.ScrollRowToVisible(row);
            }
            if (this.ShouldSelectRowEvent != null)
            {
                this.ShouldSelectRowEvent(this._tableView, new ShouldSelectRowEventArg(oldRow, row, isGroupItem));
            }
        }
        #endregion

        #region override function
        /// <summary>
        /// Group rows take precedence over GetHeightForRow, which takes precedence over the table's
        /// default RowHeight.
        /// </summary>
        public override nfloat GetRowHeight(NSTableView tableView, nint row)
        {
            if (this.IsGroupItem != null && this.IsGroupItem(tableView, (int)row))
            {
                return this.GroupRowHeight;
            }

            if (this.GetHeightForRow != null)
            {
                return (nfloat)this.GetHeightForRow(tableView, (int)row);
            }

            return tableView.RowHeight;
        }

        /// <summary>
        /// Always false, so AppKit applies no group-row styling; group rows exist only through the
        /// IsGroupItem handler.
        /// </summary>
        public override bool IsGroupRow(NSTableView tableView, nint row)
        {
            return false;
        }

        /// <summary>
        /// The event fires before the decision, even for rows that are refused; group rows are
        /// always refused, and other rows follow AllowsSelection.
        /// </summary>
        public override bool ShouldSelectRow(NSTableView tableView, nint row)
        {
            bool isGroupItem = false;
            if (this.IsGroupItem != null)
                isGroupItem = this.IsGroupItem(tableView, (int)row);

            if (this.ShouldSelectRowEvent != null)
            {
                this.ShouldSelectRowEvent(tableView, new ShouldSelectRowEventArg(tableView.SelectedRow, row, isGroupItem));
            }

            if (isGroupItem)
                return false;
            return this.AllowsSelection;
        }

        /// <summary>
        /// AppKit calls this only for user-driven changes, so after a programmatic selection the
        /// recorded old row may come from an earlier change.
        /// </summary>
        public override bool SelectionShouldChange(NSTableView tableView)
        {
            this._oldSelectedRow = tableView.SelectedRow;
            return true;
        }

        /// <summary>
        /// The new row comes from the table in the notification, while the event's sender is the
        /// table given to the constructor.
        /// </summary>
        public override void SelectionDidChange(NSNotification notification)
        {
            if (this.IsInitial)
                return;
            var newSelectedRow = ((NSTableView)notification.Object).SelectedRow;
            if (this.SelectionDidChangeEvent != null)
            {
                this.SelectionDidChangeEvent(this._tableView, new ShouldSelectRowEventArg(notification, this._oldSelectedRow, newSelectedRow));
            }
        }

        /// <summary>
        /// Returning null lets AppKit use its default row view; row -1 never reaches the handler.
        /// </summary>
        public override NSTableRowView CoreGetRowView(NSTableView tableView, nint row)
        {
            if (row == -1)
                return null;
            if (this.GetCoreGetRowView != null)
            {
                var view = this.GetCoreGetRowView(tableView, (int)row);
                return view;
            }
            else
                return null;
        }

        public override NSView GetViewForItem(NSTableView tableView, NSTableColumn tableColumn, nint row)
        {
            if (row == -1)
                return null;
            if (this.GetTableCellViewForItem != null)
            {
                var view = this.GetTableCellViewForItem(tableView, tableColumn, (int)row);
                return view;
            }
            else
                return null;
        }
        #endregion

    }
}
