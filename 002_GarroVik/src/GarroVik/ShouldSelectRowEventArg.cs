/*
 * Lets handlers inspect and cancel a pending row selection, given as old and new row numbers, with
 * an optional notification and a group flag.
 */
using System;
using System.Runtime.CompilerServices;
using Foundation;

namespace GarroVik
{
    public class ShouldSelectRowEventArg:EventArgs
    {
        public NSNotification Notification { get; set; }
        public bool Cancel { get; set; }
        public bool IsGroup { get; set; }
        public int OldSelectedRow { get; set; }
        public int NewSelectedRow { get; set; }
        public ShouldSelectRowEventArg()
            :base()
        {
        }
        public ShouldSelectRowEventArg(NSNotification notification):this()
        {
            Notification = notification;
        }
        /// <summary>
        /// Row numbers arrive as nint and are narrowed to int with an explicit cast; in the default
        /// unchecked context a value outside the int range wraps instead of throwing.
        /// </summary>
        public ShouldSelectRowEventArg(NSNotification notification, nint oldSelectedRow, nint newSelectedRow) : this()
        {
            Notification = notification;
            OldSelectedRow = (int)oldSelectedRow;
            NewSelectedRow = (int)newSelectedRow;
        }

        /// <summary>
        /// Notification stays null when built through this or the next constructor.
        /// </summary>
        public ShouldSelectRowEventArg(nint oldSelectedRow, nint newSelectedRow)
            :this()
        {
            OldSelectedRow = (int)oldSelectedRow;
            NewSelectedRow = (int)newSelectedRow;
        }

        public ShouldSelectRowEventArg(nint oldSelectedRow, nint newSelectedRow,bool isGroup)
            : this()
        {
            OldSelectedRow = (int)oldSelectedRow;
            NewSelectedRow = (int)newSelectedRow;
            IsGroup = isGroup;
        }
    }
}
