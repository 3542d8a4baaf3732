/*
 * Window subclass registered under its class name, with the handle and coder constructors needed
 * to load it from a nib.
 */
using System;
using Foundation;
using AppKit;

namespace GarroVik
{
	[Register ("CastReceviceTip")]
	public class CastReceviceTip : tbNSWindow
	{
		
		public CastReceviceTip (IntPtr handle) : base (handle)
		{
		}

		[Export ("initWithCoder:")]
		public CastReceviceTip (NSCoder coder) : base (coder)
		{
		}
		
		
		public override void AwakeFromNib ()
		{
			base.AwakeFromNib ();
		}

	}
}
