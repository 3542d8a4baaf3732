/*
 * A window registered under an Objective-C name so nib loading can create it; it adds no behaviour
 * beyond NSWindow.
 */
using System;
using Foundation;
using AppKit;

namespace GarroVik
{
    [Register("AirPlayFeedback")]
    public class AirPlayFeedback : NSWindow { 

		public AirPlayFeedback(IntPtr handle) : base(handle)
        {
        }

		/// <summary>
		/// Runs when the window is unarchived from a nib.
		/// </summary>
		[Export("initWithCoder:")]
        public AirPlayFeedback(NSCoder coder) : base(coder)
        {
        }

		public override void AwakeFromNib()
		{
			base.AwakeFromNib();
		}
	}
}
