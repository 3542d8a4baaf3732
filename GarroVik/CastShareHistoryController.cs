/*
 * Holds the row model and table-view plumbing for a list of share codes. The data source wraps a
 * List<ShareCodeItem>, and the delegate builds row views and cells only when the table's
 * DataSource is a TableViewDataSourceForShareCodeHistory. Each item's IsEdit flag decides which
 * controls in the "name" column are visible: the read-only label with the edit button, or the edit
 * field with the save and cancel buttons. The delegate keeps one hovered row in _hoverView, moves
 * it as the mouse crosses rows, and clears it on Reset. Button clicks and mouse-enter events from
 * each cell are wired back to this delegate.
 */
using System;
using System.Collections.Generic;
using AppKit;
using SeldeVia;
using CoreGraphics;
using Foundation;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace GarroVik
{
    /// <summary>
    /// One history row; the delegate reads ShareCode, Name, Remark and IsEdit when it builds the
    /// row's views.
    /// </summary>
    public class ShareCodeItem
    {
        public int Index { get; set; }
        public string Name { get; set; }
        public string Remark { get; set; }
        public string ShareCode { get; set; }
        public string GroupBy { get; set; }
        public string DeviceId { get; set; } // deviceid
        public DateTime LastDatetime { get; set; }
        /// <summary>
        /// Defaults to false; the shown code never reads it.
        /// </summary>
        public bool IsGroup { get; set; } = false;
        /// <summary>
        /// True while this row's remark is being edited. It flips every control in the "name" cell
        /// between its display and edit state.
        /// </summary>
        public bool IsEdit { get; set; } = false;

        /// <summary>
        /// Serialises the item as one line of JSON with no indentation, using the keys "datetime",
        /// "name", "mark" and "deviceid". Remark is written under "mark". ShareCode, Index and the
        /// flags are left out.
        /// </summary>
        public string Value
        {
            get
            {
                JObject result = new JObject();
                result.Add("datetime", LastDatetime);
                result.Add("name", Name);
                result.Add("mark", Remark);
                result.Add("deviceid", DeviceId);
                return result.ToString(Formatting.None);
            }
        }
    }
    
    public class TableViewDataSourceForShareCodeHistory : TBTableViewDataSource<ShareCodeItem>
    {
        /// <summary>
        /// Uses the passed list itself as Items, so changes to the list or its items show up in the
        /// table on the next reload.
        /// </summary>
        public TableViewDataSourceForShareCodeHistory(List<ShareCodeItem> items)
        {
            Items = items;
        }

        public TableViewDataSourceForShareCodeHistory()
        {
        }
    }

    public class TableViewDelegateForShareCodeHistory : tbTableViewDelegate
    {
        private TBTableRowView _hoverView;

        public TableViewDelegateForShareCodeHistory(NSTableView tableView,
            EventHandler<ShouldSelectRowEventArg> selectionDidChange) : base(tableView, selectionDidChange)
        {
        }

        /// <summary>
        /// Reuses or creates a row view, using the item's ShareCode as the MakeView identifier,
        /// then resets it and applies the fixed row styling on every call. It returns null for a
        /// missing or different data source, or a row past the item count or the table's row count.
        /// Exceptions are logged, not thrown.
        /// </summary>
        public override NSTableRowView CoreGetRowView(NSTableView tableView, nint row)
        {
            NSView result = null;

            try
            {
                var dataSource = tableView.DataSource;
                if (dataSource == null)
                {
                    return null;
                }

                var source = dataSource as TableViewDataSourceForShareCodeHistory;
                // Both bounds are checked, so a row is built only when it exists in the items and
                // in the table.
                if (source == null || row >= source.Count || row >= tableView.RowCount)
                {
                    return null;
                }

                TBTableRowView rowView = null;
                var item = source.Items[(int)row].ShareCode;
                result = tableView.MakeView(item, tableView) as NSView;
                if (result == null)
                {
                    // A new row gets the hover callback; a reused one keeps whatever handler it
                    // was built with.
                    rowView = new TBTableRowView(tableRowView_MouseMoveOperate);
                    result = rowView;
                }
                else
                {
                    rowView = result as TBTableRowView;
                }

                if (rowView != null)
                {
                    rowView.Reset();
                    rowView.IsCustomRow = true;
                    rowView.AllowsDrawSelectedRowView = true;
                    rowView.SelectedBackgroundColor = ThemeColor.FromRgba(240, 240, 240, 1.0f);
                    rowView.IsGroupRow = false;
                    rowView.Identifier = item;
                    rowView.DrawBottomLine = true;
                    rowView.WantsLayer = true;
                    rowView.Layer.CornerRadius = 2;
                }
            }
            catch (Exception e)
            {
                Log.Warning(e, "tbTableViewDelegateForDevicesEx.CoreGetRowView");
            }

            if (result == null)
            {
                return null;
            }

            // If MakeView returned a view that is not a TBTableRowView, the `as` cast yields null
            // here.
            return result as TBTableRowView;
        }

        /// <summary>
        /// Does nothing when Common.IsLessMacOS10x14() is true. When the mouse moves onto a
        /// different row, the old row is un-hovered and its buttons cleared before the new row is
        /// marked. Moves within the same row change nothing.
        /// </summary>
        private void tableRowView_MouseMoveOperate(object sender, NSEvent theEvent)
        {
            try
            {
                if (!Common.IsLessMacOS10x14())
                {
                    var currentView = sender.ToObject<TBTableRowView>();
                    if (_hoverView != currentView)
                    {
                        if (_hoverView != null)
                        {
                            _hoverView.IsHovered = false;
                            hoverSubView(_hoverView);
                        }

                        _hoverView = currentView;
                        _hoverView.IsHovered = true;
                    }
                }
            }
            catch (Exception e)
            {
                Log.Warning(e, "tableRowView_MouseMoveOperate");
            }
        }

        public TBTableRowView HoverView
        {
            get => _hoverView;
            set => _hoverView = value;
        }

        /// <summary>
        /// Only looks one level into subviews whose Identifier is "name", clearing IsMouseEntered
        /// on each tbSpecialButton there. This stops a button on the row just left from keeping its
        /// hover look.
        /// </summary>
        private void hoverSubView(NSView subView)
        {
            try
            {
                foreach (var subview in subView.Subviews)
                {
                    if (subview.Identifier.Compare("name"))
                    {
                        foreach (var view in subview.Subviews)
                        {
                            if (view.IsEqualOrSubclassOf<tbSpecialButton>())
                            {
                                var b = view.ToObject<tbSpecialButton>();
                                if (b != null)
                                {
                                    b.IsMouseEntered = false;
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Log.Warning(e, "hoverSubView");
            }
        }

        /// <summary>
        /// Clears hover state before the data changes. The controller's ReloadData calls it before
        /// swapping the data source, so a row that no longer exists does not stay hovered.
        /// </summary>
        public void Reset()
        {
            if (_hoverView != null)
            {
                _hoverView.IsHovered = false;
                _hoverView = null;
            }
        }

        /// <summary>
        /// Returns null when the column has no identifier, the data source is the wrong type, or
        /// the row is out of range. The "code" column gets its cell with no setup. In the "name"
        /// column, each expected subview is set up only if it is found, so a cell missing one still
        /// works.
        /// </summary>
        public override NSView GetViewForItem(NSTableView tableView, NSTableColumn tableColumn, nint row)
        {
            if (tableColumn.Identifier == null)
            {
                return null;
            }

            NSTableCellView result = null;
            try
            {
                var source = (tableView.DataSource as TableViewDataSourceForShareCodeHistory);
                if (source == null || row >= source.Count)
                {
                    return null;
                }

                // Drains any autoreleased objects created while the cell is filled.
                using (new NSAutoreleasePool())
                {
                    var item = source.Items[(int)row];
                    result = tableView.MakeView(tableColumn.Identifier, tableView) as NSTableCellView;
                    if (result != null)
                    {
                        switch (tableColumn.Identifier)
                        {
                            case "code":
                                break;
                            case "name":
                                var lblName = result.GetSubViewForIdentifier("name")?.ToObject<NSTextField>();
                                if (lblName != null)
                                {
                                    initName(item, lblName);
                                }

                                var editName = result.GetSubViewForIdentifier("editname")?.ToObject<tbTextFieldEx>();
                                if (editName != null)
                                {
                                    initEditName(item, editName);
                                }

                                var lblCode = result.GetSubViewForIdentifier("code")?.ToObject<NSTextField>();
                                if (lblCode != null)
                                {
                                    lblCode.StringValue = AirHelper.FormatShareCode(item.ShareCode);
                                    lblCode.TextColor = ThemeColor.BlackTextColor;
                                    // Keeps the original point size but switches to monospaced
                                    // digits, so every digit has the same width.
                                    lblCode.Font = ThemeFont.MonospacedDigitSystemFontOfSize(lblCode.Font.PointSize);
                                }

                                var btnEdit = result.GetSubViewForIdentifier("edit")?.ToObject<tbSpecialButton>();
                                if (btnEdit != null)
                                {
                                    initEdit(item, btnEdit);
                                }

                                var btnSave = result.GetSubViewForIdentifier("save")?.ToObject<tbSpecialButton>();
                                if (btnSave != null)
                                {
                                    initSave(item, btnSave);
                                }

                                var btnCancel = result.GetSubViewForIdentifier("cancel")?.ToObject<tbSpecialButton>();
                                if (btnCancel != null)
                                {
                                    initCancel(item, btnCancel);
                                }

                                break;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Log.Warning(e, "TBTableViewDelegateForDevicesEx.GetViewForItem");
            }

            return result;
        }

        /// <summary>
        /// The old Image is disposed of first. One image is used for the exit, hover and disabled
        /// states, so the button looks the same in each. Shown only while editing.
        /// </summary>
        private void initCancel(ShareCodeItem aitem, tbSpecialButton btnCancel)
        {
            btnCancel.Image?.Dispose();
            btnCancel.AllowMouseDownBackground = false;
            btnCancel.MouseExitImage = NSImage.LocalImage("btn_rename_delete.tiff");
            btnCancel.MouseHoverImage = NSImage.LocalImage("btn_rename_delete.tiff");
            btnCancel.DisabledImage = NSImage.LocalImage("btn_rename_delete.tiff");
            initButtonAction(btnCancel);
            btnCancel.Hidden = !aitem.IsEdit;
        }

        private void initName(ShareCodeItem aitem, NSTextField lblName)
        {
            // Shows the remark when there is one, otherwise the name. For example, Remark "" and
            // Name "Room A" displays "Room A". The edit field below uses the same rule.
            lblName.StringValue = aitem.Remark.IsEmpty() ? aitem.Name : aitem.Remark;
            lblName.TextColor = ThemeColor.BlackTextColor;
            lblName.Hidden = aitem.IsEdit;
        }

        private void initEditName(ShareCodeItem aitem, tbTextFieldEx lblName)
        {
            lblName.StringValue = aitem.Remark.IsEmpty() ? aitem.Name : aitem.Remark;
            lblName.TextColor = ThemeColor.BlackTextColor;
            // Lets the controller find the item behind this field when it saves the remark.
            lblName.TagObject = aitem;
            lblName.Hidden = !aitem.IsEdit;
            // Set here because this field is the one the user edits while the row is in edit mode.
            lblName.CanChangeRange = true;
        }

        /// <summary>
        /// Shown only when not editing, the opposite of save and cancel.
        /// </summary>
        private void initEdit(ShareCodeItem aitem, tbSpecialButton btnEdit)
        {
            btnEdit.Image?.Dispose();
            btnEdit.AllowMouseDownBackground = false;
            btnEdit.MouseExitImage = NSImage.LocalImage("ic_editname.tiff");
            btnEdit.MouseHoverImage = NSImage.LocalImage("ic_editname.tiff");
            btnEdit.DisabledImage = NSImage.LocalImage("ic_editname.tiff");
            initButtonAction(btnEdit);
            btnEdit.Hidden = aitem.IsEdit;
        }

        private void initSave(ShareCodeItem aitem, tbSpecialButton btnSave)
        {
            btnSave.Image?.Dispose();
            btnSave.AllowMouseDownBackground = false;
            btnSave.MouseExitImage = NSImage.LocalImage("btn_rename_save.tiff");
            btnSave.MouseHoverImage = NSImage.LocalImage("btn_rename_save.tiff");
            btnSave.DisabledImage = NSImage.LocalImage("btn_rename_save.tiff");
            initButtonAction(btnSave);
            btnSave.Hidden = !aitem.IsEdit;
        }

        /// <summary>
        /// Each handler is removed before it is added. Cells are reused and set up again on every
        /// GetViewForItem, and without the removal each reuse would add another handler, so one
        /// click would fire several times. Subscription errors are logged.
        /// </summary>
        private void initButtonAction(tbSpecialButton button)
        {
            try
            {
                button.Activated -= Activated;
                button.Activated += Activated;
                button.MouseEnter -= mouseEnter;
                button.MouseEnter += mouseEnter;
            }
            catch (Exception e)
            {
                Log.Warning(e, "mouseEnter");
            }
        }

        /// <summary>
        /// When the pointer enters one button, every other tbSpecialButton in the same superview
        /// has IsMouseEntered cleared, so only one sibling shows its hover state.
        /// </summary>
        private void mouseEnter(object sender, bool e)
        {
            try
            {
                var b = sender.ToObject<NSButton>();
                foreach (var subview in b.Superview.Subviews)
                {
                    if (subview.IsEqualOrSubclassOf<tbSpecialButton>() && !subview.Equals(sender))
                    {
                        subview.ToObject<tbSpecialButton>().IsMouseEntered = false;
                    }
                }
            }
            catch (Exception exception)
            {
                Log.Warning(exception, "mouseEnter");
            }
        }
    }
}
