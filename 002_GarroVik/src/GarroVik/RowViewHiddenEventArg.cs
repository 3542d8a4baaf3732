/*
 * Describes a table row's visibility and mouse hover state for event handlers, identified by row
 * index and an identifier string.
 */
using System;
using CoreGraphics;

namespace GarroVik
{
    public class RowViewHiddenEventArg:EventArgs
    {
        public bool Hidden { get; set; }
        public string Identify { get; set; }
        public TableRowMouseHoverEnum MouseHoverState { get; set; }
        public bool IsMouseIn { get; set; }
        public int Row { get; set; }
        public RowViewHiddenEventArg()
            :base()
        {
            Hidden = false;
        }

        /// <summary>
        /// Chains to the parameterless constructor, then overwrites every property it sets,
        /// including Hidden.
        /// </summary>
        public RowViewHiddenEventArg(bool hidden,
    string identify,
    bool isMouseIn,
    TableRowMouseHoverEnum mouseHoverState,
    int row):this()
        {
            Hidden = hidden;
            Identify = identify;
            IsMouseIn = isMouseIn;
            Row = row;
            MouseHoverState = mouseHoverState;
        }
    }
}
