/*
 * Progress indicator that reports it is drawing a find indicator and otherwise keeps the default
 * behavior.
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
	[Register("tbProgressIndicator")]
	public class tbProgressIndicator : NSProgressIndicator
	{
		public tbProgressIndicator()
		{
		}
		public tbProgressIndicator(IntPtr handle) : base(handle)	{}

		public override void AwakeFromNib()
		{
			base.AwakeFromNib();

		}

		public override bool IsDrawingFindIndicator
		{
			get
			{
				// Always true, whatever state the indicator is in.
				return true;
			}
		}

		private void ReleaseDesignerOutlets()
		{
		}
	}
}
