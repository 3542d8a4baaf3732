/*
 * Event arguments for a pending selection change, given either as a column with row indexes or as
 * old and new row numbers. Every other constructor chains to the parameterless one, so Cancel
 * starts false.
 */
namespace GarroVik
{
	using System;
	using AppKit;
	using Foundation;

	public class SelectionShouldChangeEventArg : EventArgs
	{
		public bool Cancel { get; set; }

		public bool IsGroup { get; set; }

		public nint SelectedColumn { get; set; }

		public NSIndexSet SelectedRowIndexs { get; set; }

		public SelectionShouldChangeEventArg(nint column, NSIndexSet selectedIndexs)
			: this()
		{
			this.SelectedColumn = column;
			this.SelectedRowIndexs = selectedIndexs;
		}

		public SelectionShouldChangeEventArg()
		{
			this.Cancel = false;
			// -1 marks that no column was given; constructors taking row numbers keep it.
			this.SelectedColumn = -1;
			this.SelectedRowIndexs = null;
		}

		public int OldSelectedRow { get; set; }

		public int NewSelectedRow { get; set; }

		public SelectionShouldChangeEventArg(int oldSelectedRow, int newSelectedRow)
			: this()
		{
			this.OldSelectedRow = oldSelectedRow;

			this.NewSelectedRow = newSelectedRow;
		}

		public SelectionShouldChangeEventArg(int oldSelectedRow, int newSelectedRow, bool isGroup)
			: this()
		{
			this.OldSelectedRow = oldSelectedRow;

			this.NewSelectedRow = newSelectedRow;

			this.IsGroup = isGroup;
		}
	}
}
