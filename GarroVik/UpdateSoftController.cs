using System;
using System.ComponentModel;
using System.IO;
using AppKit;
using Foundation;
using SeldeVia;

namespace GarroVik
{
	[Register ("UpdateSoftController")]
	public class UpdateSoftController : NSWindowController
	{
		private AirSoftUpdateArgs _args;

		[Outlet]
		NSTextField lblMessage { get; set; }

		[Outlet]
		NSButton btnIgnore { get; set; }

		[Outlet]
		NSButton btnUpdate { get; set; }

		/// <summary>
		/// The modal session a forced update runs the window in; it ends when the window closes.
		/// </summary>
		public IntPtr ModalSession { get; set; }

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
		/// window carries that identifier. A version that can be ignored offers "Ignore"; a forced
		/// one offers only the update.
		/// </summary>
		public override void AwakeFromNib ()
		{
			base.AwakeFromNib ();
			Window.Identifier = AirKeys.UpdateSoft_Identifier;
			Log.Information ("UpdateSoftController->CurrentVersion={0},NewVersion={1},IsForce={2}", _args?.CurrentVersion, _args?.NewVersion, _args?.IsForce);
			lblMessage.StringValue = string.Format ("{0} {1} → {2}", Common.App_Name, _args.CurrentVersion, _args.NewVersion);
			btnIgnore.Hidden = _args.IsForce || !_args.CanIgnore;
			btnIgnore.Activated += btnIgnore_Activated;
			btnUpdate.Activated += btnUpdate_Activated;
			Window.WillClose += (sender, e) => {
				if (ModalSession != IntPtr.Zero) {
					NSApplication.SharedApplication.EndModalSession (ModalSession);
					ModalSession = IntPtr.Zero;
				}
			};
		}

		// The launch check passes over an ignored version (AirHelper.doSoftUpdate).
		void btnIgnore_Activated (object sender, EventArgs e)
		{
			AirConfig.Shares.IgnoreVersion = _args.InnerVersion;
			Window.Close ();
		}

		// Downloads the file into the update folder and opens it when its MD5 is the one the check
		// announced; another file is deleted and not opened.
		void btnUpdate_Activated (object sender, EventArgs e)
		{
			btnUpdate.Enabled = false;
			lblMessage.StringValue = "Downloading…";
			var file = Path.Combine (Folder.UpdateFolder, Path.GetFileName (new Uri (_args.FileDownloadUrl).AbsolutePath));
			var bw = new BackgroundWorker ();
			bw.DoWork += (s, args) => {
				try {
					args.Result = WebHelper.Shares.DownloadFileForSync (_args.FileDownloadUrl, file) && FileHelper.GetFileHash (file).Compare (_args.HashCode);
				} catch (Exception ex) {
					Log.Warning (ex, "UpdateSoftController.download");
				}
			};
			bw.RunWorkerCompleted += (s, args) => {
				if (args.Result is true) {
					NSWorkspace.SharedWorkspace.OpenFile (file);
					Window.Close ();
					return;
				}
				file.DeleteFile ();
				lblMessage.StringValue = "The download failed or is not the announced file.";
				btnUpdate.Enabled = true;
			};
			bw.RunWorkerAsync ();
		}
	}
}
