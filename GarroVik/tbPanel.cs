/*
 * Panel subclass whose only change is that it can always become the key window.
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
	[Register("tbPanel")]
	public class tbPanel : NSPanel
	{
		public override bool CanBecomeKeyWindow
		{
			get
			{
				// Returning true lets the panel take keyboard focus whatever its style mask.
				return true;
			}
		}

		public tbPanel()
		{
		}

		public tbPanel(IntPtr handle) : base(handle)
		{

		}

		public tbPanel(CGRect contentRect, NSWindowStyle aStyle, NSBackingStore bufferingType, bool deferCreation) : base(contentRect, aStyle, bufferingType, deferCreation)
		{

		}

		private void ReleaseDesignerOutlets()
		{
		}
	}
}
