using System;
using System.Linq;
using System.Reflection;
using System.Threading;
using AppKit;
using Foundation;
using Xunit;

namespace GarroVik.Tests
{
	public class StartTests
	{
		// The program's start as `dotnet run` takes it: Main → NSApplication.Main → MainMenu.xib → AppDelegate's launch
		// calls → the cast window from CastMain.xib; then the menu's Exit, as a click sends it, ends Main through
		// ApplicationShouldTerminate and WillTerminate. NSApplication.Main runs once per process, so this is one test.
		[Fact]
		public void StartsWithTheCastWindowAndExitEndsMain ()
		{
			// Nobody signed in, as on a first start: a token left by another test would send the launch to sign in
			// with the cloud, and the launch re-reads the saved account block (keys included) into AirConfig.Shares.
			AirConfig.Shares.MainToken.Clear ();
			AirConfig.Shares.SaveSetting ();
			var app = NSApplication.SharedApplication;
			var windowsBefore = app.Windows;
			long startedAt = DateTimeHelper.CurrentUnixMilliseconds;
			var main = new Thread (() => typeof (AppDelegate).Assembly.EntryPoint.Invoke (null, new object [] { new string [0] })) {
				IsBackground = true,
				Name = "GarroVik Main",
			};
			main.Start ();

			CastMainController cast = null;
			var until = DateTime.UtcNow.AddSeconds (30);
			while (cast == null && main.IsAlive && DateTime.UtcNow < until) {
				cast = app.Windows.Except (windowsBefore).Where (w => w.IsVisible)
					.Select (w => w.WindowController).OfType<CastMainController> ().FirstOrDefault ();
				if (cast == null)
					Thread.Sleep (20);
			}
			Assert.True (cast != null, main.IsAlive ? "no cast window within 30 s" : "Main returned before a cast window was shown");
			Assert.True (main.IsAlive);
			Assert.Equal ("castmain", cast.Window.Identifier);
			var unset = typeof (CastMainController).GetProperties (BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
				.Where (p => p.GetCustomAttribute<OutletAttribute> () != null && p.GetValue (cast) == null).Select (p => p.Name);
			Assert.Empty (unset);
			long launchTime = AirConfig.Shares.LaunchTime;
			Assert.InRange (launchTime, startedAt, long.MaxValue);

			var exit = app.MainMenu.ItemAt (0).Submenu.ItemAt (17);
			Assert.Equal ("exit", exit.Identifier);
			bool sent = false;
			app.BeginInvokeOnMainThread (() => sent = app.SendAction (exit.Action, exit.Target, exit));

			Assert.True (main.Join (TimeSpan.FromSeconds (10)), "Main did not return after Exit");
			Assert.True (sent);
			Assert.InRange (AirConfig.Shares.TerminateTime, launchTime, long.MaxValue);
			Assert.False (cast.Window.IsVisible);
		}
	}
}
