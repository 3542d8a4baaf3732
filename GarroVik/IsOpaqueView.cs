/*
 * A plain NSView, registered for nib use, that reports IsOpaque as true so AppKit treats it as
 * fully covering its bounds.
 */
using System;
using AppKit;
using Foundation;

namespace GarroVik
{
	[Register ("IsOpaqueView")]
	public class IsOpaqueView : NSView
	{
		#region Constructors

		// Called when created from unmanaged code
		public IsOpaqueView (IntPtr handle) : base (handle)
		{
		}

		public IsOpaqueView ()
		{
		}

		public override void AwakeFromNib ()
		{
			base.AwakeFromNib ();
		}

		public override bool IsOpaque {
			get {
				return true;
			}
		}

		#endregion

		void ReleaseDesignerOutlets ()
		{
		}
	}
}
