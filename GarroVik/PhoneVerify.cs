using System;
using AppKit;
using Foundation;

namespace GarroVik
{
	/// <summary>
	/// Window class registered for XIB loading. It adds nothing to tbNSWindow beyond the two
	/// construction paths.
	/// </summary>
	[Register("PhoneVerify")]
	public class PhoneVerify : tbNSWindow
	{
		// Called when created from unmanaged code
		public PhoneVerify(IntPtr handle) : base(handle)
		{
		}

		// Called when created directly from a XIB file
		[Export("initWithCoder:")]
		public PhoneVerify(NSCoder coder) : base(coder)
		{
		}

		#region Override Methods

		public override void AwakeFromNib()
		{
			base.AwakeFromNib();
		}

		#endregion
	}
}
