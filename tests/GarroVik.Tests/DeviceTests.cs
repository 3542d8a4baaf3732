using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.InteropServices;
using AppKit;
using Foundation;
using SeldeVia;
using Xunit;

namespace GarroVik.Tests
{
	// The device jobs from the program's start: the AirPlay receiver, USB phones, phone control and screen sleep, through
	// the program's own classes over the native stand-ins of stubs/native. A device's own event (a sender connecting, a
	// phone plugged in) is raised by the test as the receiver or the detector raises it; a phone paired over Bluetooth is
	// played through the Bluetooth stand-in's file.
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

		// A sender's frame as the receiver hands it on: a few BGRA pixels.
		static void Frame (string handle, string deviceId)
		{
			var frame = Marshal.AllocHGlobal (4 * 4 * 4);
			try {
				Receiver ("OnRenderVideo", handle, deviceId, frame, 4, 4);
			} finally {
				Marshal.FreeHGlobal (frame);
			}
		}

		const string Sender = "{\"osBuildVersion\":\"21A\",\"osName\":\"iPhone OS\",\"osVersion\":\"17.0\",\"remoteDeviceName\":\"Test iPhone\",\"remoteModel\":\"iPhone15,2\",\"remoteIP\":\"127.0.0.1\",\"remoteMacAddress\":\"AA:BB:CC:00:11:22\"}";

		// Signed in with the cloud stand-in's try account, which is unpaid; only the stand-in's own test call makes it
		// premium, until the test signs out.
		static void SignIn (bool premium)
		{
			if (premium)
				TestCloud.State.MakePremium (TestCloud.TryMail, 30);
			AirSocket.Shares.Login (TestCloud.TryMail, TestCloud.TryPassword, false, false);
			Assert.True (AirSocket.Shares.IsValid ());
		}

		static void SignOut ()
		{
			AirSocket.Shares.Logout (false);
			TestCloud.State.MakePremium (TestCloud.TryMail, 0);
		}

		static int ControlLogs () => TestCloud.State.Counts.TryGetValue ("cast.devicehub.example/stat/api/json/control_logs", out var n) ? n : 0;

		// The main loop runs what the program's threads hand to it until the state is reached.
		static void WaitFor (Func<bool> done, int seconds = 10) => Assert.True (AccountTests.Turn (done, seconds));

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

		// The "more devices" button of the cast window's USB tab, then the phone chosen in its menu.
		static void ChooseMore (CastMainController cast, AirDevice phone)
		{
			Outlet<NSButton> (cast, "btnSelectUsbPlay").PerformClick (null);
			Outlet<NSButton> (cast, "btnMoreUsbDevices").PerformClick (null);
			Click (Field<NSMenu> (cast, "_popupMoreDevices").Items.Select (i => i.View).OfType<tbDeviceMenuItemView> ().Single (v => v.Device == phone));
		}

		// What the program has logged since a mark (the log's length then).
		static long LogMark () => new FileInfo (Log.DefaultLogFile).Length;

		static string LogSince (long mark)
		{
			using (var log = new FileStream (Log.DefaultLogFile, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete)) {
				log.Seek (mark, SeekOrigin.Begin);
				return new StreamReader (log).ReadToEnd ();
			}
		}

		// The alert sheet on a window, answered with OK once its message is read.
		static string Alerted (CastMainController cast)
		{
			var alert = Assert.IsType<AlertController> (cast.Window.AttachedSheet?.WindowController);
			var message = alert.MessageText;
			alert.PerformClick (AlertController.DefaultButtonCode);
			return message;
		}

		// A frame of the phone's screen as libscrcpy hands it to the cast: a few BGRA pixels.
		static void PhoneFrame (CastMainController cast, AirDevice phone)
		{
			var play = Field<AndroidUsbPlay> (cast, "_androidUsbPlay");
			var frame = Marshal.AllocHGlobal (4 * 4 * 4);
			try {
				typeof (AndroidUsbPlay).GetMethod ("onVideoCallback", BindingFlags.Instance | BindingFlags.NonPublic).Invoke (play, new object [] { IntPtr.Zero, phone.DeviceID, frame, 16, 4, 4, 0L });
			} finally {
				Marshal.FreeHGlobal (frame);
			}
		}

		// The phones paired over Bluetooth, played through the file the Bluetooth stand-in reads (stubs/native/dihconfig.c).
		// It reads the host's environment, which Environment.SetEnvironmentVariable leaves alone on Linux: the variable is
		// set through libc's setenv, which the program binds in AndroidUsbDll.
		static readonly string Phones = Path.Combine (TestHome.Path, "bluetooth-phones.json");

		static DeviceTests () => AndroidUsbDll.setenv ("GARROVIK_BLUETOOTH_PHONES", Phones, 1);

		static void Detector (USBDeviceConnectEventArgs e)
			=> ((Action<USBDeviceConnectEventArgs>) typeof (USBDetector).GetField ("ConnectionChanged", BindingFlags.Static | BindingFlags.NonPublic).GetValue (null)) (e);

		// The launch starts the AirPlay receiver only when "start AirPlay automatically" is on, on ports lsof finds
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
			var setting = Shown<MCSettingController> ();
			var airPlay = Outlet<NSButton> (setting, "btnAirPlayState");
			airPlay.PerformClick (null);
			Assert.False (AirConfig.Shares.AirPlayServerStatus);
			Assert.Equal (CastPlayStateEnum.Open, iOSAirPlay.Status);
			airPlay.PerformClick (null);
			Assert.True (AirConfig.Shares.AirPlayServerStatus);
			Assert.Equal (CastPlayStateEnum.Connected, iOSAirPlay.Status);
			Assert.NotEqual (started, iOSAirPlay.CurrentHandle);
			setting.Close ();
		}

		// The first sign-in result starts the USB detection, which finds no phone on this host; a phone the detector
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

		// With more phones plugged in than the cast window has tiles, the "more devices" button lists the others;
		// choosing one checks the licence first, and a user who has not paid gets the upgrade prompt and no cast. The USB
		// tab's how-to link opens the USB-debugging guide all the same.
		[Fact]
		public void AndroidOverUsbFromTheMoreDevicesMenuAsksAFreeUserToUpgrade ()
		{
			var app = Program ();
			SignIn (false);
			var cast = CastWindow (app);
			var phones = new [] { Plug ("USB0011", "33"), Plug ("USB0012", "33"), Plug ("USB0013", "33"), Plug ("USB0014", "33") };
			try {
				Assert.False (Outlet<NSButton> (cast, "btnMoreUsbDevices").Hidden);
				ChooseMore (cast, phones [0]);
				var tip = Shown<CastRequestTipController> ();
				Assert.Equal (ShowCastTipEnum.FreeCastPlay, tip.ShowTipType);
				Assert.Null (app.GetDeviceWindow (phones [0].DeviceID));
				tip.Close ();
				AccountTests.ClickLink (Outlet<NSTextView> (cast, "txtUsbHowto"));
				var guide = Shown<AndroidUSBGuidController> ();
				// Its title view's close button reaches the guide's own close handler.
				((TBTitleView) ((tbNSWindow) guide.Window).TitleView).Buttons.Single (b => b.ButtonStyle == StandWindowButtonEnum.Close).PerformClick (null);
				Assert.Null (Shown<AndroidUSBGuidController> ());
			} finally {
				foreach (var phone in phones)
					Unplug (phone);
				SignOut ();
			}
		}

		// A sender connects to the receiver of a user who has not paid: the upgrade prompt, the session stopped once
		// its first frame is in, and the receiver started again for the next sender.
		[Fact]
		public void AirPlayFromAFreeUserIsStoppedWithTheUpgradePrompt ()
		{
			Program ();
			SignIn (false);
			try {
				Assert.True (iOSAirPlay.StartService (Common.NewGuid ()));
				var handle = iOSAirPlay.CurrentHandle;
				Receiver ("OnConnected", handle, "AA:BB:CC:00:11:22", Sender);
				var tip = Shown<CastRequestTipController> ();
				Assert.Equal (ShowCastTipEnum.FreeCastPlay, tip?.ShowTipType);
				var device = AirSocket.Shares.TempDevices.Single (d => d.DeviceID == "AA:BB:CC:00:11:22");
				Assert.DoesNotContain (AirSocket.Shares.CastDevices, d => d.DeviceID == "AA:BB:CC:00:11:22");

				Frame (handle, device.DeviceID);
				WaitFor (() => iOSAirPlay.CurrentHandle != handle && !AirSocket.Shares.TempDevices.Contains (device));
				Assert.Equal (CastPlayStateEnum.Connected, iOSAirPlay.Status);
				tip.Close ();
			} finally {
				SignOut ();
			}
		}

		// A paid user's sender is shown in the cast window; its first frame keeps the screen awake and
		// looks for the iPhone's Bluetooth link; once the iPhone is paired, the window's control drives it; the sender's
		// stop ends the cast, and closing its window lets the screen sleep.
		[Fact]
		public void AirPlayFromAPremiumUserIsShownControlledAndKeepsTheScreenAwake ()
		{
			var app = Program ();
			SignIn (true);
			try {
				Assert.True (iOSAirPlay.StartService (Common.NewGuid ()));
				var handle = iOSAirPlay.CurrentHandle;
				Receiver ("OnConnected", handle, "AA:BB:CC:00:11:33", Sender);
				var cast = app.GetDeviceWindow ("AA:BB:CC:00:11:33");
				Assert.True (cast?.CurrentDevice.IsAirPlay);
				Assert.False (IOKit.IsDisableScreenSleep);
				var controlLogs = ControlLogs ();
				Frame (handle, "AA:BB:CC:00:11:33");
				WaitFor (() => IOKit.IsDisableScreenSleep);
				// The Bluetooth link to the iPhone is looked for over libDIHConfig; no phone is paired on this host,
				// which the control log tells the cloud.
				WaitFor (() => ControlLogs () > controlLogs);
				Frame (handle, "AA:BB:CC:00:11:33");
				WaitFor (() => cast.IsRunning);

				// The iPhone pairs; the cast window's control connects it, and Home, a typed key and a click on
				// the picture (a touch, in the default click mode) reach it.
				AirConfig.Shares.MouseModeClick = true; // the default, which Preferences' test turns off
				File.WriteAllText (Phones, "[{\"id\":\"BT-33\",\"name\":\"Test iPhone\",\"address\":\"AA:BB:CC:00:22:33\"}]");
				Outlet<NSButton> (cast, "btnControl").PerformClick (null);
				WaitFor (() => cast.CurrentDevice.BluetoothDevice?.IsConnected == true && cast.CurrentDevice.MirrorObject.IsAccessibilityOn);
				Outlet<NSButton> (cast, "btnHome").PerformClick (null);
				cast.Window.MakeKeyAndOrderFront (null);
				App.SendEvent (NSEvent.KeyEvent (NSEventType.KeyDown, default, 0, 0, 0, null, "a", "a", false, 0));
				Click (Outlet<NSImageView> (cast, "imgScreenshot"));
				var sent = File.ReadAllLines (Phones + ".sent");
				Assert.Contains ("BT-33 control 1024", sent); // Home
				Assert.Contains ("BT-33 key 1 4", sent); // A down
				Assert.Contains (sent, line => line.StartsWith ("BT-33 touch 1 ")); // down, then up
				Assert.Contains (sent, line => line.StartsWith ("BT-33 touch 0 "));
				// The assist button sends Control and Space down, then up, so no key stays held.
				Outlet<NSButton> (cast, "btnAssist").PerformClick (null);
				Func<EventKeyboard, kVK, string> key = (e, k) => string.Format ("BT-33 key {0} {1}", (uint) e, MyKeyCode.GetHIDKeyCodeForMacOS ((ushort) k));
				Assert.Equal (new [] { key (EventKeyboard.KeyDown, kVK.Control), key (EventKeyboard.KeyDown, kVK.Space), key (EventKeyboard.KeyUp, kVK.Space), key (EventKeyboard.KeyUp, kVK.Control) },
					File.ReadAllLines (Phones + ".sent").Skip (sent.Length).Where (line => line.StartsWith ("BT-33 key ")));

				// The sender stops: the cast ends, and closing its window lets the screen sleep.
				Receiver ("OnDisconnected", handle, "AA:BB:CC:00:11:33");
				Assert.DoesNotContain (cast.CurrentDevice, AirSocket.Shares.CastDevices);
				Assert.False (cast.IsRunning);
				var buttons = typeof (tbStandWindowButtonView).GetField ("_buttons", BindingFlags.Instance | BindingFlags.NonPublic).GetValue (((tbNSWindow) cast.Window).TitleView);
				((List<tbStandardWindowButton>) buttons).Single (b => b.ButtonStyle == StandWindowButtonEnum.Close).PerformClick (null);
				Assert.False (IOKit.IsDisableScreenSleep);
				Assert.Null (app.GetDeviceWindow ("AA:BB:CC:00:11:33"));
			} finally {
				File.Delete (Phones);
				SignOut ();
			}
		}

		// The paired iPhone's name is not the sender's: the control's scan by name finds none and pops up the paired
		// phones' menu; the phone picked from it connects, and Home reaches it.
		[Fact]
		public void AirPlayControlConnectsThePhonePickedFromTheBluetoothMenuAfterAScanFindsNone ()
		{
			var app = Program ();
			SignIn (true);
			var picked = false;
			NSNotificationCenter.DefaultCenter.AddObserver (NSMenu.DidBeginTrackingNotification, n => {
				var menu = (NSMenu) n.Object;
				var index = Array.FindIndex (menu.Items, i => i.Title == "Office iPhone");
				if (!picked && index >= 0) {
					picked = true;
					menu.PerformActionForItem (index);
				}
			});
			try {
				File.WriteAllText (Phones, "[{\"id\":\"BT-44\",\"name\":\"Office iPhone\",\"address\":\"AA:BB:CC:00:22:44\"}]");
				Assert.True (iOSAirPlay.StartService (Common.NewGuid ()));
				var handle = iOSAirPlay.CurrentHandle;
				Receiver ("OnConnected", handle, "AA:BB:CC:00:11:44", Sender.Replace ("Test iPhone", "Guest iPhone"));
				var cast = app.GetDeviceWindow ("AA:BB:CC:00:11:44");
				Frame (handle, "AA:BB:CC:00:11:44");
				WaitFor (() => IOKit.IsDisableScreenSleep);
				Frame (handle, "AA:BB:CC:00:11:44");
				WaitFor (() => cast.IsRunning);

				Outlet<NSButton> (cast, "btnControl").PerformClick (null);
				WaitFor (() => cast.CurrentDevice.BluetoothDevice?.IsConnected == true && cast.CurrentDevice.MirrorObject.IsAccessibilityOn, 20);
				Assert.Equal ("Office iPhone", cast.CurrentDevice.BluetoothDevice.DeviceName);
				Outlet<NSButton> (cast, "btnHome").PerformClick (null);
				Assert.Contains ("BT-44 control 1024", File.ReadAllLines (Phones + ".sent"));

				Receiver ("OnDisconnected", handle, "AA:BB:CC:00:11:44");
				cast.Close ();
			} finally {
				File.Delete (Phones);
				SignOut ();
			}
		}

		// For a paid user a phone chosen from the "more devices" menu is checked in turn: with no SDK level from adb
		// the USB-debugging guide opens; from Android 5 its cast starts in libscrcpy, and the screen-off button reaches it.
		[Fact]
		public void AndroidOverUsbFromTheMoreDevicesMenuStartsForAPremiumUser ()
		{
			var app = Program ();
			SignIn (true);
			AirConfig.Shares.AllowUsbConnect = false;
			var cast = CastWindow (app);
			var phones = new [] { Plug ("USB0031", ""), Plug ("USB0032", "33"), Plug ("USB0033", "33"), Plug ("USB0034", "33") };
			try {
				ChooseMore (cast, phones [0]);
				var guide = Shown<AndroidUSBGuidController> ();
				Assert.NotNull (guide);
				Assert.Null (cast.CurrentDevice);
				AirHelper.KillAdb ();
				guide.Close ();

				phones [0].SDKApiLevel = "33"; // as adb reports it once USB debugging is allowed
				ChooseMore (cast, phones [0]);
				Assert.Same (phones [0], cast.CurrentDevice);
				// The session has set libscrcpy's environment and handed it its callbacks before it starts.
				var play = Field<AndroidUsbPlay> (cast, "_androidUsbPlay");
				WaitFor (() => Field<object> (play, "_setClipboardCallback") != null);
				Outlet<NSButton> (cast, "btnAndroidScrOff").PerformClick (null);

				// Unplugged, the phone's cast ends with an alert saying so.
				Unplug (phones [0]);
				Alerted (cast);
				Assert.DoesNotContain (phones [0], AirSocket.Shares.CastDevices);
			} finally {
				foreach (var phone in phones)
					Unplug (phone);
				SignOut ();
			}
		}

		// One phone over USB per platform at a time, and Android 5 or later: a phone plugged in casts by itself
		// for a paid user only under both rules, and a phone chosen from the menu against them gets the alert saying why.
		[Fact]
		public void AndroidOverUsbTakesOnePhoneAtATimeFromAndroid5 ()
		{
			var app = Program ();
			SignIn (true);
			AirConfig.Shares.AllowUsbConnect = true;
			var phones = new [] { Plug ("USB0041", "19"), Plug ("USB0042", "33") };
			try {
				Assert.Null (app.GetDeviceWindow ("USB0041"));
				var first = app.GetDeviceWindow ("USB0042");
				Assert.True (first?.CurrentDevice.IsUsbPlay);
				var cast = CastWindow (app);
				phones = phones.Concat (new [] { Plug ("USB0043", "33"), Plug ("USB0044", "33") }).ToArray ();
				Assert.Null (app.GetDeviceWindow ("USB0043"));

				ChooseMore (cast, phones [0]);
				Assert.Equal (string.Format ("Cast_USBConnectLimit_Text".LocalString (), "Android"), Alerted (cast));
				Unplug (phones [1]);
				Alerted (first);
				AirConfig.Shares.AllowUsbConnect = false;
				phones = phones.Append (Plug ("USB0045", "33")).ToArray ();
				ChooseMore (cast, phones [0]);
				Assert.Equal ("Cast_OnlySupportAndroid5x_Prompt".LocalString (), Alerted (cast));
				Assert.Null (cast.CurrentDevice);
			} finally {
				foreach (var phone in phones)
					Unplug (phone);
				SignOut ();
			}
		}

		// A phone's cast over USB keeps the screen awake from its first frame and has its control on; the
		// navigation buttons, a hot key and typed text go to the phone through libscrcpy; closing the cast lets the
		// screen sleep again.
		[Fact]
		public void AndroidOverUsbIsControlledAndKeepsTheScreenAwake ()
		{
			var app = Program ();
			SignIn (true);
			AirConfig.Shares.AllowUsbConnect = true;
			var phone = Plug ("USB0051", "33");
			try {
				var cast = app.GetDeviceWindow (phone.DeviceID);
				WaitFor (() => Field<AndroidUsbPlay> (cast, "_androidUsbPlay") != null);
				Assert.False (IOKit.IsDisableScreenSleep);
				PhoneFrame (cast, phone);
				WaitFor (() => IOKit.IsDisableScreenSleep);
				PhoneFrame (cast, phone);
				WaitFor (() => cast.IsRunning);
				Assert.True (phone.MirrorObject.IsAccessibilityOn);
				Assert.True (phone.BluetoothDevice.IsAndroid && phone.BluetoothDevice.IsConnected);

				var mark = LogMark ();
				foreach (var button in new [] { "btnHome", "btnBack", "btnRecent", "btnNotify" })
					Outlet<NSButton> (cast, button).PerformClick (null);
				cast.Window.MakeKeyAndOrderFront (null);
				App.SendEvent (NSEvent.KeyEvent (NSEventType.KeyUp, default, 0, 0, 0, null, "", "", false, 122)); // F1: Home
				var text = Outlet<NSTextView> (cast, "txtContent");
				text.Value = "hello";
				text.DidChangeText ();
				Assert.Equal ("", text.Value);
				Assert.DoesNotContain ("EntryPointNotFoundException", LogSince (mark));

				Outlet<NSButton> (cast, "btnControl").PerformClick (null);
				Assert.False (phone.MirrorObject.IsAccessibilityOn);
				cast.CloseWindow (false, true, false, false);
				Assert.False (IOKit.IsDisableScreenSleep);
			} finally {
				Unplug (phone);
				SignOut ();
			}
		}
	}
}
