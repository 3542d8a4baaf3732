using System;
using System.Collections.Generic;
using System.Threading;
using SeldeVia;
using Xunit;

namespace GarroVik.Tests
{
	// The services the launch starts in the native libraries and the host's IOKit, through the program's own classes
	// and the stand-ins of stubs/native built into the test output.
	public class NativeTests
	{
		// B3: the AirPlay receiver as the launch and the Preferences toggle start and stop it, with the status the
		// program reports each time.
		[Fact]
		public void AirPlayReceiverStartsAndStops ()
		{
			var reported = new List<CastPlayStateEnum> ();
			EventHandler changed = (sender, e) => reported.Add (iOSAirPlay.Status);
			iOSAirPlay.StatusChanged += changed;
			try {
				Assert.True (iOSAirPlay.StartService (Common.NewGuid ()));
				iOSAirPlay.StopService ("NativeTests");
			} finally {
				iOSAirPlay.StatusChanged -= changed;
			}
			Assert.Equal (new [] { CastPlayStateEnum.Connected, CastPlayStateEnum.Open }, reported);
		}

		// B10: the Bluetooth service publishes and lists no phone.
		[Fact]
		public void BluetoothServiceStartsWithNoPhone ()
		{
			Assert.Equal (0, MyBluetooth.StartService ());
			Assert.Empty (MyBluetooth.Devices);
		}

		// J27: sharing this Mac's screen goes on only once the session reports its screen capture started (the share-connect
		// window waits for StartScreenCapture), on the screen the session was asked for.
		[Fact]
		public void DesktopShareSessionReportsItsScreenCapture ()
		{
			var device = new AirDevice ("NativeTests") { TargetID = "123456" };
			var started = new ManualResetEventSlim ();
			EventHandler<AirEventArgs> callBack = (sender, e) => {
				if (e.Type == AirMsgType.StartScreenCapture && e.Device == device)
					started.Set ();
			};
			AirSocket.Shares.CallBack += callBack;
			try {
				Assert.True (AirRTCDaemon.Shares.LinkWebRTC (device));
				Assert.True (started.Wait (TimeSpan.FromSeconds (5)));
			} finally {
				AirSocket.Shares.CallBack -= callBack;
				AirRTCDaemon.Shares.Stop ("");
			}
			Assert.Equal (AppKit.NSScreen.MainScreen.GetDisplayID (), device.MirrorObject.CurrentScreen);
		}

		// B13: a cast's first frame keeps the screen awake and closing it lets it sleep again, one assertion at a time.
		[Fact]
		public void ScreenSleepAssertionIsTakenAndReleased ()
		{
			Assert.True (IOKit.DisableScreenSleep ("NativeTests"));
			Assert.True (IOKit.IsDisableScreenSleep);
			Assert.True (IOKit.EnableScreenSleep ());
			Assert.False (IOKit.IsDisableScreenSleep);
			Assert.True (IOKit.DisableScreenSleep ("NativeTests"));
			Assert.True (IOKit.EnableScreenSleep ());
		}
	}
}
