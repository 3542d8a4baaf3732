/*
 * Event arguments reporting a table row's hidden state, identifier, hover state, mouse-in flag and
 * row index. The parameterless constructor only sets Hidden to false, leaving Row at 0.
 */
using System;

namespace GarroVik
{
	public class RowViewHiddenEventArg : EventArgs
	{
		public bool Hidden { get; set; }

		public string Identify { get; set; }

		public TableRowMouseHoverEnum MouseHoverState { get; set; }

		public bool IsMouseIn { get; set; }

		public int Row { get; set; }

		public RowViewHiddenEventArg()
		{
			this.Hidden = false;
		}

		public RowViewHiddenEventArg(bool hidden, string identify, bool isMouseIn, TableRowMouseHoverEnum mouseHoverState, int row)
		{
			this.Hidden = hidden;

			this.Identify = identify;

			this.IsMouseIn = isMouseIn;

			this.Row = row;

			this.MouseHoverState = mouseHoverState;
		}
	}
}
