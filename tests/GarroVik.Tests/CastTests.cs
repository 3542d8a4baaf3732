using System;
using System.Linq;
using System.Reflection;
using System.Threading;
using AppKit;
using Cloud;
using CoreGraphics;
using Foundation;
using Xunit;

namespace GarroVik.Tests
{
	// The cast window's receiving jobs, as a user runs them: the share code and QR code it shows, answered by the cloud
	// stand-in (TestCloud). Each test runs on a thread that is the program's main thread while it lasts (the start of
	// StartTests runs first) and turns the main loop where the program posts work to it.
	public class CastTests
	{
		const BindingFlags Members = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

		static NSApplication App => NSApplication.SharedApplication;

		static void AsTheProgram (Action body)
		{
			if (AppDelegate.Shares == null)
				new StartTests ().StartsWithTheCastWindowAndExitEndsMain ();
			Exception error = null;
			var main = new Thread (() => {
				NSApplication.Init ();
				try {
					body ();
				} catch (Exception ex) {
					error = ex;
				}
			});
			main.Start ();
			main.Join ();
			if (error != null)
				System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture (error).Throw ();
		}

		// The main loop turns, as between the user's clicks, until the state is reached or the time is up.
		static bool Turn (Func<bool> reached, double seconds = 10)
		{
			var until = DateTime.UtcNow.AddSeconds (seconds);
			var timer = NSTimer.CreateRepeatingScheduledTimer (0.02, t => {
				if (reached () || DateTime.UtcNow > until)
					NSRunLoop.Main.Stop ();
			});
			NSRunLoop.Main.Run ();
			timer.Invalidate ();
			return reached ();
		}

		static T Outlet<T> (object owner, string name) => (T) owner.GetType ().GetProperty (name, Members).GetValue (owner);

		static void Click (NSButton button) => button.PerformClick (button);

		static CastMainController OpenCastWindow ()
		{
			AppDelegate.Shares.ShowCastMainWindow (true);
			return (CastMainController) App.Windows.OfType<CastMain> ().First (w => w.IsVisible).WindowController;
		}

		// The code the stand-in keeps for this Mac, as the window shows it ("123-456-789").
		static string IssuedCode ()
		{
			var code = TestCloud.State.ShareCodes.Values.SingleOrDefault (c => c.SourceUniqueId == AirConfig.Shares.Unique_Device_ID)?.Code;
			return code == null ? null : string.Format ("{0}-{1}-{2}", code.Substring (0, 3), code.Substring (3, 3), code.Substring (6, 3));
		}

		// J18: the window shows the code the cloud issued for this Mac and the QR code made of it on this Mac.
		[Fact]
		public void TheCastWindowShowsTheIssuedShareCodeAndItsQrCode ()
		{
			AsTheProgram (() => {
				var cast = OpenCastWindow ();
				var code = Outlet<NSTextField> (cast, "txtQrCode");
				Assert.True (Turn (() => code.StringValue == IssuedCode ()), "not the issued code: " + code.StringValue);
				Assert.Equal (AirSocket.Shares.CastClient.TargetID, code.StringValue.Replace ("-", ""));
				var qr = Outlet<NSImageView> (cast, "imgQrCode");
				Assert.True (Turn (() => qr.Image != null));
				Assert.Same (AirConfig.Shares.QRCodeImage, qr.Image);
				Assert.Equal (new CGSize (312, 312), qr.Image.Size);
			});
		}

		// J18 without the cloud: the window says the code could not be had and offers its refresh button, which gets the
		// code once the cloud answers again.
		[Fact]
		public void ACodeThatCouldNotBeHadIsFetchedAgainByTheRefreshButton ()
		{
			AsTheProgram (() => {
				TestCloud.Server.Dispose ();
				CloudServer back = null;
				var cast = new CastMainController (NSWindowLevel.Normal, true);
				try {
					AirSocket.Shares.CastClient.TargetID = "";
					cast.ShowWindow (null);
					var fail = Outlet<NSTextField> (cast, "lblRefreshQrCodeFail");
					var refresh = Outlet<NSButton> (cast, "btnRefreshQrImage");
					Assert.True (Turn (() => !fail.Hidden), "no failure shown");
					Assert.Equal ("Cast_Refresh_Code_Failed".LocalString (), fail.StringValue);
					Assert.False (refresh.Hidden);

					back = new CloudServer (TestCloud.State, TestCloud.Port);
					back.Start ();
					Click (refresh);
					var code = Outlet<NSTextField> (cast, "txtQrCode");
					Assert.True (Turn (() => code.StringValue == IssuedCode ()), "no code after the refresh");
					Assert.True (fail.Hidden);
				} finally {
					if (back == null)
						new CloudServer (TestCloud.State, TestCloud.Port).Start ();
					cast.CloseWindow ();
				}
			});
		}
	}
}
