using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using AppKit;
using ObjCRuntime;
using SeldeVia;
using Xunit;

namespace GarroVik.Tests
{
	/// <summary>
	/// The jobs of the application menu and the help links: each menu item sends mnuGarroVikClick: to the application's
	/// delegate, which opens the window of the item's identifier (as MainMenu.xib names them) from its nib; a click on a
	/// window's control sends its action as on the Mac. The thread of the test is the main thread of these windows.
	/// </summary>
	public class MenuTests
	{
		static NSApplication App => NSApplication.SharedApplication;

		static AppDelegate Launch ()
		{
			NSApplication.Init ();
			AirConfig.Shares.Initial (); // the settings as the launch reads them
			if (AppDelegate.Shares == null) // the start (StartTests) leaves the program's delegate with its menu outlets
				App.Delegate = new AppDelegate ();
			return AppDelegate.Shares;
		}

		static void Choose (string identifier)
		{
			var item = new NSMenuItem { Identifier = identifier, Action = new Selector ("mnuGarroVikClick:") };
			Assert.True (App.SendAction (item.Action, item.Target, item));
		}

		static T KeyWindowController<T> () where T : NSWindowController
		{
			var controller = Assert.IsType<T> (App.KeyWindow?.WindowController);
			Assert.True (controller.Window.IsVisible);
			return controller;
		}

		static T Outlet<T> (object owner, string name) where T : class
			=> owner.GetType ().GetProperty (name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).GetValue (owner) as T;

		// What the Mac would open: the workspace's stand-in tells it on standard error.
		internal static List<string> Opened (Action clicks)
		{
			var error = Console.Error;
			var told = new StringWriter ();
			Console.SetError (told);
			try {
				clicks ();
			} finally {
				Console.SetError (error);
			}
			return told.ToString ().Split ('\n').Where (l => l.StartsWith ("NSWorkspace: open ")).Select (l => l.Substring (l.IndexOf (' ', 18) + 1).Trim ()).ToList ();
		}

		// The main loop runs what the windows posted to it (a sheet taking the key status, an image drawn on a worker).
		static void RunMainLoopUntil (Func<bool> done) => Assert.True (AccountTests.Turn (done));

		[Fact]
		public void AboutShowsTheVersionAndOpensTheHomePageThePrivacyPolicyAndFeedback ()
		{
			var app = Launch ();
			Choose ("about");
			var about = KeyWindowController<GarroVikAboutController> ();
			Assert.Contains (Common.GetSoftVersionDescription (), Outlet<NSTextField> (about, "lblVersion").StringValue);
			Assert.NotEqual ("Common_copyright_info", Outlet<NSTextField> (about, "lblCompany").StringValue);

			var opened = Opened (() => {
				Outlet<NSButton> (about, "btnGarroVik").PerformClick (null);
				Outlet<NSButton> (about, "btnPrivacy").PerformClick (null);
			});
			var language = AirConfig.Shares.FilterLanguageName;
			Assert.Equal (new [] { string.Format (AirSetting.UrlGarroVikCastHome, language), string.Format (AirSetting.UrlPrivacyPolicy, language) }, opened);

			// The feedback window is the feedback part's: the click reaches the delegate, which makes its controller.
			Record.Exception (() => Outlet<NSButton> (about, "btnFeedback").PerformClick (null));
			Assert.NotNull (app.Feedback);
		}

		// The About window widens to the row of buttons its titles give, so the last one (Feedback) is not cut off.
		[Fact]
		public void AboutWidensToShowItsLastButtonWhole ()
		{
			Launch ();
			Choose ("about");
			var about = KeyWindowController<GarroVikAboutController> ();
			var feedback = Outlet<NSButton> (about, "btnFeedback");
			Assert.True (feedback.Frame.Right + 60 <= about.Window.Frame.Width, "the feedback button is cut off");
			about.Window.Close ();
		}

		[Fact]
		public void PreferencesChangeTheSettingsTheNextLaunchReads ()
		{
			var app = Launch ();
			AirConfig.Shares.ImageFpsAndroid = 60;
			AirConfig.Shares.AllowUsbConnect = false;
			AirConfig.Shares.ImageQuality = 2;
			AirConfig.Shares.MouseModeClick = true;
			Choose ("setting");
			var setting = KeyWindowController<MCSettingController> ();
			var tabs = Outlet<NSTabView> (setting, "tabView");
			Assert.Equal ("base", tabs.Selected.Identifier.ToString ());

			tabs.SelectAt (3);
			Outlet<NSButton> (setting, "radFrame40").PerformClick (null);
			Outlet<NSButton> (setting, "btnAllowUsbConnect").PerformClick (null);
			var quality = Outlet<NSPopUpButton> (setting, "btnImageQuality");
			Assert.Equal (2, quality.IndexOfSelectedItem);
			quality.SelectItem (1);
			quality.PerformClick (null);
			Assert.Equal (NSCellStateValue.Off, Outlet<NSButton> (setting, "radFrame60").State);
			tabs.SelectAt (1);
			Outlet<NSButton> (setting, "radTouch").PerformClick (null);
			Assert.Equal (NSCellStateValue.Off, Outlet<NSButton> (setting, "radClickMode").State);
			Assert.False (AirConfig.Shares.MouseModeClick);

			var next = SettingsTests.Launch ();
			Assert.Equal (40, next.ImageFpsAndroid);
			Assert.True (next.AllowUsbConnect);
			Assert.Equal (1, next.ImageQuality);

			// The cast window's AirPlay link opens the AirPlay page.
			app.ShowSetting (2);
			Assert.Equal ("airplay", tabs.Selected.Identifier.ToString ());
		}

		[Fact]
		public void AHotKeyAnotherActionHoldsIsRefusedWithAnAlertAndAFreeOneIsKept ()
		{
			Launch ();
			AirConfig.Shares.SetHotKeys ("Home", "122"); // F1 and F3, as the first launch sets them
			AirConfig.Shares.SetHotKeys ("Back", "99");
			Choose ("setting");
			var setting = KeyWindowController<MCSettingController> ();
			Outlet<NSTabView> (setting, "tabView").SelectAt (1);
			var back = Outlet<NSButton> (setting, "btnBackKey");
			void press (NSEventModifierMask flags, ushort key) => App.SendEvent (NSEvent.KeyEvent (NSEventType.KeyDown, default, flags, 0, 0, null, "", "", false, key));

			back.PerformClick (null);
			press (0, 122);
			Assert.Equal ("99", AirConfig.Shares.GetHotKeys ("Back"));
			var alert = Assert.IsType<AlertController> (setting.Window.AttachedSheet?.WindowController);
			RunMainLoopUntil (() => App.KeyWindow == alert.Window);
			alert.PerformClick (AlertController.DefaultButtonCode);
			Assert.Null (setting.Window.AttachedSheet);

			back.PerformClick (null);
			press (NSEventModifierMask.ControlKeyMask, 11);
			Assert.Equal ("1^11", AirConfig.Shares.GetHotKeys ("Back"));
			Assert.Equal ("^B", back.Title);
			AirConfig.Shares.Dispose (); // the settings are saved as the program quits
			Assert.Equal ("1^11", SettingsTests.Launch ().GetHotKeys ("Back"));
		}

		[Fact]
		public void UploadLogZipsTheLogsToTheDesktopOpensAndClearsTheirFolder ()
		{
			Launch ();
			File.WriteAllText (Path.Combine (Folder.LogsFolder, "Log-test.log"), "a line of the log");
			Choose ("uploadlog");
			var upload = KeyWindowController<UploadLogController> ();
			Outlet<NSTextField> (upload, "txtDate").StringValue = "2024/05/01";
			Outlet<NSTextField> (upload, "txtTime").StringValue = "09:30";

			Outlet<NSButton> (upload, "btnCreateToDesktop").PerformClick (null);
			var zip = Directory.GetFiles (Folder.DesktopFolder, "Mac-*-20240501-0930.zip").Single ();
			Assert.Contains ("to desktop success", Outlet<NSTextField> (upload, "lblError").StringValue);
			Assert.Equal (new [] { Folder.LogsFolder }, Opened (() => Outlet<NSButton> (upload, "btnOpenLogFolder").PerformClick (null)));

			Outlet<NSButton> (upload, "btnClearLogs").PerformClick (null);
			Assert.Empty (Directory.GetFiles (Folder.LogsFolder));
			Assert.False (upload.Window.IsVisible);
			File.Delete (zip);
		}

		// Developer mode's switch servers flips the mode (its debug.dll marker) and quits; the relaunch it hands to the shell,
		// macOS's open of the bundle, starts the program again, which keeps its settings in the other mode's file. It is ended here.
		[Fact]
		public void SwitchServersStartsTheProgramAgainInTheOtherMode ()
		{
			Launch ();
			bool debug = Common.IsDebug;
			var other = Path.Combine (Folder.DocumentFolder, debug ? "GarroVik-Cast.plist" : "GarroVik-Cast_Debug.plist");
			File.Delete (other);
			try {
				Choose ("switchmode");
				Assert.True (AccountTests.Turn (() => File.Exists (other), 60), "the program did not start again in the other mode");
			} finally {
				Common.IsDebug = debug;
				var program = Path.Combine (AppContext.BaseDirectory, "GarroVik");
				foreach (var p in Process.GetProcessesByName ("GarroVik").Where (p => p.MainModule?.FileName == program)) {
					p.Kill ();
					p.WaitForExit ();
				}
			}
		}

		[Fact]
		public void HelpOpensTheHelpSiteAndTheGuidesPageThroughTheirSlidesAndLinks ()
		{
			var app = Launch ();
			var help = Opened (() => Choose ("help"));
			Assert.StartsWith (AirSetting.UrlGarroVikHelp, Assert.Single (help));

			// The cast window's "How to cast" button.
			app.ShowCastGuid (null);
			var guide = KeyWindowController<CastGuideController> ();
			var slide1 = Outlet<NSImageView> (guide, "imgGuid1");
			var plain = slide1.Image;
			Assert.Equal (Localization.Cast_Guide_v2_1.LocalString (), Outlet<NSTextField> (guide, "lblTitle").StringValue);
			Assert.True (Outlet<NSButton> (guide, "btnGuidLeft").Hidden);
			Outlet<NSButton> (guide, "btnGuidRight").PerformClick (null);
			Assert.Equal (Localization.Cast_Guide_v2_2.LocalString (), Outlet<NSTextField> (guide, "lblTitle").StringValue);
			Assert.Equal (-slide1.Frame.Width, slide1.Frame.X);
			Outlet<NSButton> (guide, "btnGuid5").PerformClick (null);
			Assert.True (Outlet<NSButton> (guide, "btnGuidRight").Hidden);
			// The first slide gets the QR code of the cast link, made on a worker and drawn on the main thread.
			RunMainLoopUntil (() => slide1.Image != plain);

			// The USB-debugging guide the cast window opens for an Android phone links to its FAQ.
			app.ShowAndroidUsbGuid (null);
			var usb = KeyWindowController<AndroidUSBGuidController> ();
			var faq = Opened (() => Outlet<NSButton> (usb, "btnLink").PerformClick (null));
			Assert.Equal (new [] { string.Format (AirSetting.UrlAndroidUSBDebugFAQ, AirConfig.Shares.FilterLanguageName) }, faq);
		}
	}
}
