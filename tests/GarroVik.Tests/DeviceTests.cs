using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;
using AppKit;
using Foundation;
using SeldeVia;
using Xunit;

namespace GarroVik.Tests
{
	// The device jobs from the program's start: the AirPlay receiver, USB phones, phone control and screen sleep, through
	// the program's own classes over the native stand-ins of stubs/native. A device's own event (a sender connecting, a
	// phone plugged in) is raised by the test as the receiver or the detector raises it.
	public class DeviceTests
	{
		static NSApplication App => NSApplication.SharedApplication;

		// The program as its start leaves it (StartTests runs first, see TestHome.cs; a run without it starts the program
		// here); the test's thread is its main thread.
		static AppDelegate Program ()
		{
			if (AppDelegate.Shares == null)
				new StartTests ().StartsWithTheCastWindowAndExitEndsMain ();
			NSApplication.Init ();
			return AppDelegate.Shares;
		}

		static void Launch (AppDelegate app, string step)
			=> typeof (AppDelegate).GetMethod (step, BindingFlags.Instance | BindingFlags.NonPublic).Invoke (app, null);

		static void Receiver (string callback, params object [] args)
			=> typeof (iOSAirPlay).GetMethod (callback, BindingFlags.Static | BindingFlags.NonPublic).Invoke (null, args);

		// The main loop runs what the program's threads hand to it until the state is reached.
		static void WaitFor (Func<bool> done, int seconds = 10)
		{
			var until = DateTime.UtcNow.AddSeconds (seconds);
			var timer = NSTimer.CreateRepeatingScheduledTimer (0.02, t => {
				if (done () || DateTime.UtcNow > until)
					NSRunLoop.Main.Stop ();
			});
			NSRunLoop.Main.Run ();
			timer.Invalidate ();
			Assert.True (done ());
		}

		static T Shown<T> () where T : NSWindowController
			=> App.Windows.Where (w => w.IsVisible).Select (w => w.WindowController).OfType<T> ().LastOrDefault ();

		static T Outlet<T> (object owner, string name) where T : class
			=> owner.GetType ().GetProperty (name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue (owner) as T;

		static T Field<T> (object owner, string name) where T : class
			=> owner.GetType ().GetField (name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue (owner) as T;

		// A click on a view as the mouse gives it: down and up at its lower left corner.
		static void Click (NSView view)
		{
			view.MouseDown (NSEvent.MouseEvent (NSEventType.LeftMouseDown, new CoreGraphics.CGPoint (1, 1), 0, 0, 0, null, 0, 1, 1));
			view.MouseUp (NSEvent.MouseEvent (NSEventType.LeftMouseUp, new CoreGraphics.CGPoint (1, 1), 0, 0, 0, null, 0, 1, 1));
		}

		// The cast window with no device in it, as the launch shows it.
		static CastMainController CastWindow (AppDelegate app)
		{
			app.ShowCastMainWindow (false);
			Assert.True (app.IsExistsEmptyCastMainController (out var cast));
			return cast;
		}

		// A phone on USB as the detector reports it: listed with what adb told of it, then announced.
		static AirDevice Plug (string serial, string sdk)
		{
			var phone = new AirDevice {
				Status = AirDeviceStatus.Online, CastPlayState = CastPlayStateEnum.Idle, CastType = CastTypeEnum.UsbCast,
				DeviceType = AirDeviceType.Android, DeviceID = serial, Name = "Phone " + serial, SDKApiLevel = sdk, RS_Key = Common.NewGuid (),
			};
			USBDetector.Share.AllUSBDevices.Insert (0, phone);
			Detector (new USBDeviceConnectEventArgs { Connected = true, Device = phone });
			return phone;
		}

		static void Unplug (AirDevice phone)
		{
			USBDetector.Share.AllUSBDevices.Remove (phone);
			Detector (new USBDeviceConnectEventArgs { Connected = false, Device = phone });
		}

		static void Detector (USBDeviceConnectEventArgs e)
			=> ((Action<USBDeviceConnectEventArgs>) typeof (USBDetector).GetField ("ConnectionChanged", BindingFlags.Static | BindingFlags.NonPublic).GetValue (null)) (e);

		// B3: the launch starts the AirPlay receiver only when "start AirPlay automatically" is on, on ports lsof finds
		// free; Preferences' AirPlay switch stops it and starts it again.
		[Fact]
		public void AirPlayReceiverStartsAtLaunchAndFromPreferences ()
		{
			var app = Program ();
			iOSAirPlay.StopService ("DeviceTests");
			AirConfig.Shares.AutoStartAirPlay = false;
			Launch (app, "startAirPlay");
			Assert.Equal (CastPlayStateEnum.Open, iOSAirPlay.Status);
			AirConfig.Shares.AutoStartAirPlay = true;
			Launch (app, "startAirPlay");
			Assert.True (AirConfig.Shares.AirPlayServerStatus);
			Assert.Equal (CastPlayStateEnum.Connected, iOSAirPlay.Status);
			var started = iOSAirPlay.CurrentHandle;
			using (var taken = new TcpListener (IPAddress.Loopback, 0)) {
				taken.Start ();
				Assert.True (iOSAirPlay.PortIsOccupy (((IPEndPoint) taken.LocalEndpoint).Port));
			}

			app.ShowSetting (2);
			var airPlay = Outlet<NSButton> (Shown<MCSettingController> (), "btnAirPlayState");
			airPlay.PerformClick (null);
			Assert.False (AirConfig.Shares.AirPlayServerStatus);
			Assert.Equal (CastPlayStateEnum.Open, iOSAirPlay.Status);
			airPlay.PerformClick (null);
			Assert.True (AirConfig.Shares.AirPlayServerStatus);
			Assert.Equal (CastPlayStateEnum.Connected, iOSAirPlay.Status);
			Assert.NotEqual (started, iOSAirPlay.CurrentHandle);
		}

		// B4: the first sign-in result starts the USB detection, which finds no phone on this host; a phone the detector
		// then reports plugged in gets a tile on the cast window (no cast starts for a user who has not paid), and its
		// unplugging takes the tile away.
		[Fact]
		public void UsbDetectionStartsAfterSignInAndListsAPluggedPhone ()
		{
			var app = Program ();
			AirSocket.Shares.Login ("nobody@garrovik.test", "not-a-password", false, false);
			Assert.True (USBDetector.Share.HasStarted);
			Assert.Empty (app.UsbDevices);
			var cast = CastWindow (app);
			var phone = Plug ("USB0001", "33");
			try {
				Assert.Equal (phone.Name, Outlet<NSTextField> (cast, "lblUsbDevice1").StringValue);
				Assert.Same (phone, Outlet<NSImageView> (cast, "imgUsbDevice1").ToObject<ActionImageView> ().TargetObject);
				Assert.Null (app.GetDeviceWindow (phone.DeviceID));
			} finally {
				Unplug (phone);
			}
			Assert.Empty (app.UsbDevices);
			Assert.False (Outlet<NSImageView> (cast, "imgUSBPlay").Hidden);
		}

		// J22: with more phones plugged in than the cast window has tiles, the "more devices" button lists the others;
		// choosing one checks the licence first, and a user who has not paid gets the upgrade prompt and no cast.
		[Fact]
		public void AndroidOverUsbFromTheMoreDevicesMenuAsksAFreeUserToUpgrade ()
		{
			var app = Program ();
			AirSocket.Shares.Login ("nobody@garrovik.test", "not-a-password", false, false);
			var cast = CastWindow (app);
			var phones = new [] { Plug ("USB0011", "33"), Plug ("USB0012", "33"), Plug ("USB0013", "33"), Plug ("USB0014", "33") };
			try {
				var more = Outlet<NSButton> (cast, "btnMoreUsbDevices");
				Assert.False (more.Hidden);
				more.PerformClick (null);
				var choice = Assert.IsType<tbDeviceMenuItemView> (Assert.Single (Field<NSMenu> (cast, "_popupMoreDevices").Items).View);
				Assert.Same (phones [0], choice.Device);
				Click (choice);
				Assert.Equal (ShowCastTipEnum.FreeCastPlay, Shown<CastRequestTipController> ().ShowTipType);
				Assert.Null (app.GetDeviceWindow (phones [0].DeviceID));
			} finally {
				foreach (var phone in phones)
					Unplug (phone);
			}
		}

		// J21: a sender connects to the receiver of a user who has not paid: the upgrade prompt, the session stopped once
		// its first frame is in, and the receiver started again for the next sender.
		[Fact]
		public void AirPlayFromAFreeUserIsStoppedWithTheUpgradePrompt ()
		{
			Program ();
			Assert.True (iOSAirPlay.StartService (Common.NewGuid ()));
			var handle = iOSAirPlay.CurrentHandle;
			Receiver ("OnConnected", handle, "AA:BB:CC:00:11:22", "{\"osBuildVersion\":\"21A\",\"osName\":\"iPhone OS\",\"osVersion\":\"17.0\",\"remoteDeviceName\":\"Test iPhone\",\"remoteModel\":\"iPhone15,2\",\"remoteIP\":\"127.0.0.1\",\"remoteMacAddress\":\"AA:BB:CC:00:11:22\"}");
			var tip = Shown<CastRequestTipController> ();
			Assert.NotNull (tip);
			Assert.Equal (ShowCastTipEnum.FreeCastPlay, tip.ShowTipType);
			var device = AirSocket.Shares.TempDevices.Single (d => d.DeviceID == "AA:BB:CC:00:11:22");
			Assert.DoesNotContain (AirSocket.Shares.CastDevices, d => d.DeviceID == "AA:BB:CC:00:11:22");

			var frame = Marshal.AllocHGlobal (4 * 4 * 4);
			try {
				Receiver ("OnRenderVideo", handle, device.DeviceID, frame, 4, 4);
			} finally {
				Marshal.FreeHGlobal (frame);
			}
			WaitFor (() => iOSAirPlay.CurrentHandle != handle && !AirSocket.Shares.TempDevices.Contains (device));
			Assert.Equal (CastPlayStateEnum.Connected, iOSAirPlay.Status);
		}
	}
}
