using System;
using Foundation;
using AppKit;

namespace GarroVik
{
	/// <summary>
	/// Window class of the feedback window (nib "Feedback"), registered under this name so it
	/// can be created from a XIB.
	/// </summary>
	[Register ("Feedback")]
	public class Feedback : NSWindow
	{
		public Feedback (IntPtr handle)
			: base (handle)
		{
		}

		[Export ("initWithCoder:")]
		public Feedback (NSCoder coder)
			: base (coder)
		{
		}
	}
}
