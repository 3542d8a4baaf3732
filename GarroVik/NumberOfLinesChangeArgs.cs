/*
 * Reports a change in line count or height; each constructor sets only its own pair, leaving the
 * other pair at zero.
 */
namespace GarroVik
{
	using System;

	public class NumberOfLinesChangeArgs : EventArgs
	{
		public NumberOfLinesChangeArgs(int newLines, int oldLines)
		{
			this.NewLines = newLines;
			this.OldLines = oldLines;
		}

		/// <summary>
		/// Old height comes first here, unlike the line-count constructor.
		/// </summary>
		public NumberOfLinesChangeArgs(float oldHeight, float newHeight)
		{
			this.NewHeight = newHeight;
			this.OldHeight = oldHeight;
		}

		public int NewLines { get; set; }

		public int OldLines { get; set; }

		public float NewHeight { get; set; }

		public float OldHeight { get; set; }
	}
}
