/*
 * Lets a table's handlers see a pending selection change and veto it through Cancel, described
 * either by column and row index set or by old and new row numbers.
 */
using System;
using AppKit;
using Foundation;

namespace GarroVik
{
    public class SelectionShouldChangeEventArg:EventArgs
    {
        public bool Cancel { get; set; }
        public bool IsGroup { get; set; }
        public nint SelectedColumn { get; set; }
        public NSIndexSet SelectedRowIndexs { get; set; }

        /// <summary>
        /// OldSelectedRow and NewSelectedRow stay 0 here, since only the row constructors set them.
        /// </summary>
        public SelectionShouldChangeEventArg(nint column,NSIndexSet selectedIndexs)
            :this()
        {
            SelectedColumn = column;
            SelectedRowIndexs = selectedIndexs;
        }
        /// <summary>
        /// Every other constructor chains here, so SelectedColumn is -1 and SelectedRowIndexs is
        /// null unless the column constructor sets them.
        /// </summary>
        public SelectionShouldChangeEventArg()
            :base()
        {
            Cancel = false;
            SelectedColumn = (nint)(-1);
            SelectedRowIndexs = null;
        }
        public int OldSelectedRow { get; set; }
        public int NewSelectedRow { get; set; }
        public SelectionShouldChangeEventArg(int oldSelectedRow, int newSelectedRow)
            :this()
        {
            OldSelectedRow = oldSelectedRow;
            NewSelectedRow = newSelectedRow;
        }

        public SelectionShouldChangeEventArg(int oldSelectedRow, int newSelectedRow, bool isGroup):this()
        {
            OldSelectedRow = oldSelectedRow;
            NewSelectedRow = newSelectedRow;
            IsGroup = isGroup;
        }
    }
}
