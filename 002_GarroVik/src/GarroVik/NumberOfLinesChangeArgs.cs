/*
 * Reports a change in a line count or a height as old and new values.
 */
using System;
using Foundation;

namespace GarroVik
{
    public class NumberOfLinesChangeArgs:EventArgs
    {
        public NumberOfLinesChangeArgs(int newLines, int oldLines)
            :base()
        {
            this.NewLines = newLines;
            this.OldLines = oldLines;
        }
        /// <summary>
        /// Takes the old height first, the reverse of the line constructor, which takes the new
        /// count first.
        /// </summary>
        public NumberOfLinesChangeArgs(float oldHeight, float newHeight) : base()
        {
            this.NewHeight = newHeight;
            OldHeight = oldHeight;
        }
        public int NewLines { get; set; }
        public int OldLines { get; set; }

        public float NewHeight { get; set; }

        public float OldHeight { get; set; }
    }
}
