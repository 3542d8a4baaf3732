/*
 * Declares the nib-registered window class that KnockoutController loads; every constructor runs
 * an Initialize hook that does nothing.
 */
using System;
using Foundation;
using AppKit;
using CoreGraphics;

namespace GarroVik
{
	[Register ("Knockout")]
	public class Knockout : tbNSWindow
	{
		public Knockout () 
		{
			Initialize ();
		}
		public Knockout (IntPtr handle)
			: base (handle)
		{
			Initialize ();
		}
		[Export ("initWithCoder:")]
		public Knockout (NSCoder coder)
			: base (coder)
		{
			Initialize ();
		}

		void Initialize ()
		{
		}

		void ReleaseDesignerOutlets ()
		{
		}
	}
}
