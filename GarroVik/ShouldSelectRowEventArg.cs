/*
 * Event arguments for a proposed row selection, holding an optional notification, old and new row
 * numbers, a group flag and a Cancel flag that starts false.
 */
namespace GarroVik
{
	using System;
	using Foundation;

	public class ShouldSelectRowEventArg : EventArgs
	{
		public NSNotification Notification { get; set; }

		public bool Cancel { get; set; }

		public bool IsGroup { get; set; }

		public int OldSelectedRow { get; set; }

		public int NewSelectedRow { get; set; }

		/// <summary>
		/// Leaves Cancel and IsGroup false and both rows at 0.
		/// </summary>
		public ShouldSelectRowEventArg()
		{
		}

		public ShouldSelectRowEventArg(NSNotification notification)
		{
			this.Notification = notification;
		}

		public ShouldSelectRowEventArg(NSNotification notification, nint oldSelectedRow, nint newSelectedRow)
		{
			this.Notification = notification;

			// The nint rows are cast to int, so they must fit in the int range.
			this.OldSelectedRow = (int)oldSelectedRow;

			this.NewSelectedRow = (int)newSelectedRow;
		}

		public ShouldSelectRowEventArg(nint oldSelectedRow, nint newSelectedRow)
			: this()
		{
			this.OldSelectedRow = (int)oldSelectedRow;

			this.NewSelectedRow = (int)newSelectedRow;
		}

		public ShouldSelectRowEventArg(nint oldSelectedRow, nint newSelectedRow, bool isGroup)
			: this()
		{
			this.OldSelectedRow = (int)oldSelectedRow;

			this.NewSelectedRow = (int)newSelectedRow;

			this.IsGroup = isGroup;
		}
	}
}
