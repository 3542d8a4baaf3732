/*
 * Draws a single straight line in LineColor along one edge of the box and picks the direction from
 * the view's shape.
 */
using System;
using Foundation;
using AppKit;
using CoreGraphics;
using Serilog;

using ObjCRuntime;
using Serilog.Context;

namespace GarroVik
{
	[Register("tbLine")]
	public class tbLine : NSBox
	{
		public NSColor LineColor
		{
			get;
			set;
		}

		public tbLine(IntPtr handle) : base(handle)
		{

		}

		public tbLine()
		{
			LineColor = ThemeColor.FromRgba(220, 223, 232, 1f);
		}
		override public void AwakeFromNib()
		{
			base.AwakeFromNib();
			// Overrides any colour set before loading from a nib. A tbLine created in code starts
			// with the same default LineColor.
			LineColor = ThemeColor.FromRgba(220, 223, 232, 1f);
		}

		public override void DrawRect(CGRect dirtyRect)
		{
			bool isVerticalLine = false;

			LineColor.Set();

			// A view taller than it is wide gets a vertical line; a square or wider view gets a
			// horizontal one. For example, 1×40 draws from (0,0) to (0,40), and 40×1 draws from
			// (0,0) to (40,0).
			if (this.Bounds.Height > this.Bounds.Width)
			{
				isVerticalLine = true;
			}
			else
			{
				isVerticalLine = false;
			}

			CGPoint pointStart = new CGPoint(0, 0);
			CGPoint pointEnd = new CGPoint(0, this.Bounds.Height);

			if (!isVerticalLine)
			{
				pointEnd = new CGPoint(this.Bounds.Width, 0);
			}


			NSBezierPath.StrokeLine(pointStart, pointEnd);
		}

		private void ReleaseDesignerOutlets()
		{
		}
	}
}
