using Foundation;
using System.CodeDom.Compiler;
using AppKit;
using System;
using System.Collections.Generic;
using SeldeVia;
using CoreGraphics;
using ObjCRuntime;

namespace GarroVik
{
    [Register ("CastShareHistoryController")]
    public class CastShareHistoryController : NSViewController
    {
        private Action<ShareCodeItem, int> _selectedAction;
        private NSText _currEditor;
        private NSTextField _currLabel;
        private nfloat _rowHeight = 50;

        public CastShareHistoryController (System.IntPtr handle) : base (handle)
        {
            Initialize();
        }

        [Export ("initWithCoder:")]
        public CastShareHistoryController (NSCoder coder) : base (coder)
        {
            Initialize();
        }

        public CastShareHistoryController(Action<ShareCodeItem, int> selectedAction) : base("CastShareHistory", NSBundle.MainBundle)
        {
            _selectedAction = selectedAction;
            Initialize();
        }
        
        private void Initialize()
        {
        }

        public new CastShareHistory View => (CastShareHistory)base.View;

        public override void AwakeFromNib()
        {
            base.AwakeFromNib();
            using (new NSAutoreleasePool())
            {
                initControlTitles();
                initControlActions();
                initControls();
            }
        }

        private void btnClearHistory_Activated(object sender, EventArgs e)
        {
            TD.Shares.Collect(null, AirModelKey.ShareDesktop, 
                AirModelKey.ClickClearShareCodeHistory, "");
            _selectedAction?.Invoke(null, 1);
        }

        private void initControls()
        {
            View.Controller = this;
            scrHistory.BackgroundColor = NSColor.Clear;
            tbvHistory.BackgroundColor = NSColor.Clear;
            setbtnClearHistory();
            inittbvHistory();
        }

        private void setbtnClearHistory()
        {
            btnClearHistory.Title = "Cast_PCcast_ClearHistory".LocalString();
            btnClearHistory.SetTextColor(ThemeColor.FromRgba(64, 158, 255, 1.0f));
            var prevRect = btnClearHistory.Frame;
            btnClearHistory.SizeToFit();
            btnClearHistory.Frame = new CGRect(prevRect.Left, prevRect.Y, btnClearHistory.Frame.Width, 16);
        }

        private void inittbvHistory()
        {
            var tableViewDelegateForDevicesEx = 
                new TableViewDelegateForShareCodeHistory(tbvHistory, tbvHistory_SelectionDidChange);
            tableViewDelegateForDevicesEx.Activated += tbvHistoryDelegate_Activated;
            tbvHistory.Delegate = tableViewDelegateForDevicesEx;
            tbvHistory.RowHeight = _rowHeight;
            tbvHistory.DataSource = new TableViewDataSourceForShareCodeHistory();
        }

        private void tbvHistoryDelegate_Activated(object sender, EventArgs e)
        {
            var button = sender.ToObject<tbSpecialButton>();
            var row = tbvHistory.RowForView(button);
            if (row == -1)
            {
                return;
            }

            if (button.Identifier.Compare("edit"))
            {
                cancelEdit();
                editName((int)row);
            }
            else if (button.Identifier.Compare("save"))
            {
                saveName();
            }
            else if (button.Identifier.Compare("cancel"))
            {
                cancelEdit();
            }
        }
        
        private void saveName()
        {
            UpdateMark(true);
        }

        private void cancelEdit()
        {
            UpdateMark(false);
        }

        private void editName(int row)
        {
            try
            {
                var datasource = tbvHistory.DataSource as TableViewDataSourceForShareCodeHistory;
                var item = datasource.Items[row];
                var cell = tbvHistory.GetView(0, row, false);
                if (cell != null)
                {
                    item.IsEdit = true;
                    // 刷新当前列
                    tbvHistory.ReloadData(NSIndexSet.FromIndex(row), NSIndexSet.FromIndex(0));

                    foreach (NSView subview in cell.Subviews)
                    {
                        if (subview.Identifier != null && subview.Identifier.Compare("editname"))
                        {
                            var lblName = subview.ToObject<NSTextField>();
                            if (lblName == null)
                            {
                                break;
                            }
                            
                            lblName.Cell.PlaceholderAttributedString = WinHelper.GetPlaceholderAttributedString(lblName,
                                "Common_remark_title".LocalString(), NSTextAlignment.Left, 12, null, -1, false,
                                NSLineBreakMode.TruncatingMiddle);

                            if (lblName.StringValue.Replace(" ", "").Compare(item.ShareCode))
                            {
                                lblName.StringValue = "";
                            }

                            lblName.Editable = true;
                            lblName.BecomeFirstResponder();
                            currEditor = lblName.CurrentEditor;
                            currLabel = lblName;
                            
                            // 移动输入光标至末尾
                            currEditor.SelectedRange = new NSRange(lblName.StringValue.Length, 0);
                            break;
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                Log.Warning(exception, "tbvHistoryDelegate_Activated");
            }
        }

        private NSTextField currLabel
        {
            set
            {
                if (_currLabel != value)
                {
                    _currLabel = value;
                }
            }
            get => _currLabel;
        }

        private NSText currEditor
        {
            set
            {
                if (_currEditor != value)
                {
                    if (_currEditor != null)
                    {
                        (_currEditor.ToObject<NSTextView>()).DoCommandBySelector -= doCommandBySelector;
                        (_currEditor.ToObject<NSTextView>()).TextDidChange -= textDidChange;
                    }

                    _currEditor = value;

                    if (_currEditor != null)
                    {
                        (_currEditor.ToObject<NSTextView>()).DoCommandBySelector += doCommandBySelector;
                        (_currEditor.ToObject<NSTextView>()).TextDidChange += textDidChange;
                    }
                }
            }
            get => _currEditor;
        }
        
        private void textDidChange(object sender, EventArgs e)
        {
            var textview = _currEditor.ToObject<NSTextView>();
            var tempRange = _currEditor.SelectedRange;
            if (textview.Value.Length > AirConfig.Shares.RemarkLimitLength)
            {
                textview.Value = textview.Value.Substring(0, (int)AirConfig.Shares.RemarkLimitLength);
                textview.SelectedRange = tempRange;
            }
        }

        private bool doCommandBySelector(NSTextView textView, Selector commandSelector)
        {
            var selectorName = commandSelector.Name;
            if (selectorName == "insertLineBreak:" || selectorName == "insertNewline:" ||
                selectorName == "insertNewlineIgnoringFieldEditor:")
            {
                return true;
            }

            return false;
        }

        private void initControlTitles()
        {
        }

        private void initControlActions()
        {
            btnClearHistory.Activated += btnClearHistory_Activated;
        }
        
        private void tbvHistory_SelectionDidChange(object sender, ShouldSelectRowEventArg e)
        {
            var datasource = tbvHistory.DataSource?.ToObject<TableViewDataSourceForShareCodeHistory>();
            if (datasource == null) return;
            if (datasource.Items.Count < e.NewSelectedRow)
            {
                return;
            }
            _selectedAction?.Invoke(datasource.Items[(int)e.NewSelectedRow], 0);
        }

        private void updateMark(NSView view, NSView label, bool save)
        {
            try
            {
                var textview = view.ToObject<NSTextView>();
                if (textview != null && textview.Editable)
                {
                    textview.Editable = false;
                    var lblName = label.ToObject<tbTextFieldEx>();
                    if (lblName != null)
                    {
                        lblName.Editable = false;
                        var item = lblName.TagObject?.ToObject<ShareCodeItem>();
                        if (item != null)
                        {
                            if (save)
                            {
                                var oldShareCode = item.ShareCode;
                                var newMark = lblName.StringValue;
                                AirConfig.Shares.WriteShareCodeMark(oldShareCode, newMark);
                                item.Remark = newMark;
                            }
                            item.IsEdit = false;
                            tbvHistory.ReloadData();
                            tbvHistory.BecomeFirstResponder();

                            // 停留在当前鼠标所在则hover
                            var tableViewDelegateForDevicesEx =
                                tbvHistory.Delegate.ToObject<TableViewDelegateForShareCodeHistory>();
                            if (tableViewDelegateForDevicesEx != null)
                            {
                                tableViewDelegateForDevicesEx.IsInitial = true;
                                tableViewDelegateForDevicesEx.HoverView = null;
                                var cr = tbvHistory.RowForView(lblName);
                                tbvHistory.SelectRows(NSIndexSet.FromIndex(cr), false);
                                tableViewDelegateForDevicesEx.IsInitial = false;
                            }
                        }
                    }
                }
                else
                {
                    Log.Debug("updateMark->Fail");
                }
            }
            catch (Exception exception)
            {
                Log.Warning(exception, "updateMark");
            }
        }

        public void ReloadData(List<ShareCodeItem> items)
        {
            try
            {
                ((tbvHistory.Delegate as TableViewDelegateForShareCodeHistory))?.Reset();
                
                foreach (var shareCodeItem in items)
                {
                    shareCodeItem.IsEdit = false;
                }
                var source = new TableViewDataSourceForShareCodeHistory(items);
                tbvHistory.DataSource = source;
                tbvHistory.ReloadData();

                // 调节控制器view的大小
                var r = View.Frame;
                var rowheight = _rowHeight;
                var height = items.Count == 1 ? 112 : 62 + (items.Count < 6 ? rowheight * items.Count + items.Count * 2 : rowheight * 5);
                View.Frame = new CGRect(0, 0, r.Width, height);

                // 选中默认
                tbvHistory.SelectRows(NSIndexSet.FromIndex(-1), false);

                // 回到列表顶部
                tbvHistory.ScrollPoint(CGPoint.Empty);
            }
            catch (Exception e)
            {
                Log.Warning(e, "ReloadData");
            }
        }

        public void UpdateMark(bool save = true)
        {
            if (_currEditor != null)
            {
                updateMark(_currEditor, _currLabel, save);
                currEditor = null;
                currLabel = null;
            }
        }

        [Outlet]
        NSButton btnClearHistory { get; set; }

        [Outlet]
        NSScrollView scrHistory { get; set; }

        [Outlet]
        NSTableView tbvHistory { get; set; }

        [Outlet]
        NSView viewMain { get; set; }
        
        void ReleaseDesignerOutlets()
        {
            if (viewMain != null)
            {
                viewMain.Dispose ();
                viewMain = null;
            }
            if (btnClearHistory != null) {
                btnClearHistory.Dispose ();
                btnClearHistory = null;
            }
            if (scrHistory != null) {
                scrHistory.Dispose ();
                scrHistory = null;
            }
            if (tbvHistory != null) {
                tbvHistory.Dispose ();
                tbvHistory = null;
            }
        }
    }
}
