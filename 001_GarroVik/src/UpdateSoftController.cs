using System;
using AppKit;
using Foundation;

namespace GarroVik
{
	[Register ("UpdateSoftController")]
	public class UpdateSoftController : NSWindowController
	{
		private AirSoftUpdateArgs _args;

		#region Constructors

		// Called when created from unmanaged code
		public UpdateSoftController (IntPtr handle) : base (handle)
		{
		}

		// Called when created directly from a XIB file
		[Export ("initWithCoder:")]
		public UpdateSoftController (NSCoder coder) : base (coder)
		{
		}

		/// <summary>
		/// Loads the "UpdateSoft" window nib for the version the update check found.
		/// </summary>
		public UpdateSoftController (AirSoftUpdateArgs args) : base ("UpdateSoft")
		{
			_args = args;
		}

		#endregion

		//strongly typed window accessor
		public new UpdateSoft Window {
			get {
				return (UpdateSoft)base.Window;
			}
		}

		/// <summary>
		/// A forced update closes every window but the one named "updatesoft", so the update
		/// window carries that identifier.
		/// </summary>
		public override void AwakeFromNib ()
		{
			base.AwakeFromNib ();
			Window.Identifier = AirKeys.UpdateSoft_Identifier;
			Log.Information ("UpdateSoftController->CurrentVersion={0},NewVersion={1},IsForce={2}", _args?.CurrentVersion, _args?.NewVersion, _args?.IsForce);
		}
	}
}
