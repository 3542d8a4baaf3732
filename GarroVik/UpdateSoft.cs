/*
 * Declares the nib-registered UpdateSoft window class; every constructor calls an Initialize
 * method that currently does nothing.
 */
using System;
using Foundation;
using AppKit;
using CoreGraphics;
namespace GarroVik
{
	[Register ("UpdateSoft")]
	public class UpdateSoft : tbNSWindow
	{
		public UpdateSoft () 
		{
			Initialize ();
		}
		public UpdateSoft (IntPtr handle)
			: base (handle)
		{
			Initialize ();
		}
		[Export ("initWithCoder:")]
		public UpdateSoft (NSCoder coder)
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
