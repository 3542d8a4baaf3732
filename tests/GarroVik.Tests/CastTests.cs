using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.WebSockets;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using AppKit;
using Cloud;
using CoreGraphics;
using Newtonsoft.Json.Linq;
using Xunit;

namespace GarroVik.Tests
{
	// The cast window's receiving jobs, as a user runs them: the share code and QR code it shows, a phone's cast request
	// and its answer, the cast's start, its sound and its window. The cloud stand-in (TestCloud) answers, a test plays the
	// phone over its relay and the streaming engine's callbacks. Each test runs on a thread that is the program's main
	// thread while it lasts (the start of StartTests runs first) and turns the main loop where the program posts work to it.
	public class CastTests
	{
		static NSApplication App => NSApplication.SharedApplication;

		// The cast windows a test leaves (and those the program opened for it) are closed after it.
		static void AsTheProgram (Action body) => AccountTests.AsTheProgram (() => {
			try {
				body ();
			} finally {
				foreach (var cast in App.Windows.Where (w => w.IsVisible).Select (w => w.WindowController).OfType<CastMainController> ().ToList ())
					cast.CloseWindow ();
			}
		});

		static bool Turn (Func<bool> reached, double seconds = 10) => AccountTests.Turn (reached, seconds);

		static T Outlet<T> (object owner, string name) => AccountTests.Outlet<T> (owner, name);

		static void Click (NSButton button) => AccountTests.Click (button);

		// A cast window showing this Mac's code, with the source pipe on the relay. A pipe the relay dropped is opened again
		// by the program within a second; one the start's Exit closed (StartTests) stays closed, and the window asks for the
		// code as at a first start, which opens the pipe on it.
		static CastMainController ShowingTheCode ()
		{
			var client = AirSocket.Shares.CastClient;
			if (client != null && !Turn (() => client.PipeWebSocket.IsOpened, 1.5))
				client.TargetID = "";
			var cast = new CastMainController (NSWindowLevel.Normal, true);
			cast.ShowWindow (null);
			Assert.True (Turn (() => AirSocket.Shares.CastClient.PipeWebSocket.IsOpened && TestCloud.State.Sources.ContainsKey (AirSocket.Shares.CastClient.TargetID)), "no source pipe");
			return cast;
		}

		// The code the stand-in keeps for this Mac, as the window shows it ("123-456-789").
		static string IssuedCode ()
		{
			var code = TestCloud.State.ShareCodes.Values.SingleOrDefault (c => c.SourceUniqueId == AirConfig.Shares.Unique_Device_ID)?.Code;
			return code == null ? null : string.Format ("{0}-{1}-{2}", code.Substring (0, 3), code.Substring (3, 3), code.Substring (6, 3));
		}

		// The window shows the code the cloud issued for this Mac and the QR code made of it on this Mac.
		[Fact]
		public void TheCastWindowShowsTheIssuedShareCodeAndItsQrCode ()
		{
			AsTheProgram (() => {
				var cast = ShowingTheCode ();
				var code = Outlet<NSTextField> (cast, "txtQrCode");
				Assert.True (Turn (() => code.StringValue == IssuedCode ()), "not the issued code: " + code.StringValue);
				Assert.Equal (AirSocket.Shares.CastClient.TargetID, code.StringValue.Replace ("-", ""));
				var qr = Outlet<NSImageView> (cast, "imgQrCode");
				Assert.True (Turn (() => qr.Image != null));
				Assert.Same (AirConfig.Shares.QRCodeImage, qr.Image);
				Assert.Equal (new CGSize (312, 312), qr.Image.Size);
			});
		}

		// When the cloud does not answer the share-code call, the window says the code could not be had and offers its
		// refresh button, which gets the code once the cloud answers again.
		[Fact]
		public void ACodeThatCouldNotBeHadIsFetchedAgainByTheRefreshButton ()
		{
			AsTheProgram (() => {
				const string host = "uct.devicehub.example", path = "/20_12_30/referral/get_share_code";
				var routes = (Dictionary<string, Func<Call, object>>) typeof (CloudServer).GetField ("routes", BindingFlags.Instance | BindingFlags.NonPublic).GetValue (TestCloud.Server);
				var issue = routes [host + path];
				TestCloud.Server.Route (host, path, call => null);
				try {
					AirSocket.Shares.CastClient.TargetID = "";
					var cast = new CastMainController (NSWindowLevel.Normal, true);
					cast.ShowWindow (null);
					var fail = Outlet<NSTextField> (cast, "lblRefreshQrCodeFail");
					var refresh = Outlet<NSButton> (cast, "btnRefreshQrImage");
					Assert.True (Turn (() => !fail.Hidden), "no failure shown");
					Assert.Equal ("Cast_Refresh_Code_Failed".LocalString (), fail.StringValue);
					Assert.False (refresh.Hidden);

					TestCloud.Server.Route (host, path, issue);
					Click (refresh);
					var code = Outlet<NSTextField> (cast, "txtQrCode");
					Assert.True (Turn (() => code.StringValue == IssuedCode ()), "no code after the refresh");
					Assert.True (fail.Hidden);
				} finally {
					TestCloud.Server.Route (host, path, issue);
				}
			});
		}

		// A phone that casts to this Mac's code as its app does: it checks the code, joins the relay as a node
		// and sends and reads frames whose bodies are sealed with the pipe key. It answers the Mac's requests.
		internal sealed class Phone : IDisposable
		{
			public readonly string Id = "phone-" + Guid.NewGuid ().ToString ("N").Substring (0, 8), RsKey;
			readonly byte [] key;
			readonly DES des = DES.Create ();
			readonly ClientWebSocket socket = new ClientWebSocket ();
			readonly List<JObject> received = new List<JObject> ();
			int pid;
			// What the phone answers the Mac's requests (set_config, the audio switches): 1 takes them.
			public int Answer = 1;
			// Its app's version: from 1030 its add-on takes control and text input.
			public string AppVersion = "100";

			public Phone ()
			{
				var code = AirSocket.Shares.CastClient.TargetID;
				var data = RelayTests.Call ("http://uct.devicehub.example/20_12_30/referral/check_share_code_exsits", new JObject { ["code"] = code, ["unique_id"] = Id }, false) ["data"];
				RsKey = (string) data ["cast_key"];
				des.Key = key = RelayTests.BodyKey (RsKey, (string) data ["unique_id"]);
				socket.ConnectAsync (new Uri (string.Format ("{0}/data?type=node&key={1}&rs_key={2}&token={3}", data ["forward_url"] ["wss"], code, RsKey, data ["token"])), CancellationToken.None).Wait ();
				Task.Run (receive);
			}

			async Task receive ()
			{
				var buffer = new byte [1 << 20];
				try {
					while (true) {
						var got = await socket.ReceiveAsync (buffer, CancellationToken.None);
						if (got.MessageType == WebSocketMessageType.Close)
							return;
						var frame = JObject.Parse (Encoding.UTF8.GetString (buffer, 0, got.Count));
						if (frame ["body"]?.Type != JTokenType.String)
							continue;
						var body = JObject.Parse (Encoding.UTF8.GetString (des.DecryptCbc (Convert.FromHexString ((string) frame ["body"]), key, PaddingMode.PKCS7)));
						body ["ptype"] = frame ["ptype"];
						if ((string) frame ["ptype"] == "share_request")
							Send ("share_response", new JObject { ["pid"] = body ["pid"], ["code"] = Answer });
						lock (received)
							received.Add (body);
					}
				} catch (WebSocketException) {
				}
			}

			public void Send (string ptype, JObject body)
			{
				var sealedBody = Convert.ToHexString (des.EncryptCbc (Encoding.UTF8.GetBytes (body.ToString ()), key, PaddingMode.PKCS7)).ToLowerInvariant ();
				var frame = new JObject { ["from"] = "android", ["ptype"] = ptype, ["bid"] = DateTimeHelper.CurrentUnixMilliseconds, ["etype"] = 4, ["rskey"] = RsKey, ["body"] = sealedBody };
				socket.SendAsync (Encoding.UTF8.GetBytes (frame.ToString ()), WebSocketMessageType.Text, true, CancellationToken.None).Wait ();
			}

			// The request to cast: over the same Wi-Fi (its address answers) or over the internet, by a paid account or not.
			public string AskToCast (bool lan, bool vip)
			{
				var id = string.Format ("{0}_{1}", ++pid, RsKey);
				Send ("share_request", new JObject {
					["command"] = "remote_support/connect",
					["pid"] = id,
					["device_info"] = new JObject { ["name"] = "Phone " + Id, ["unique_id"] = Id, ["device_type"] = 1, ["app_version"] = AppVersion, ["manu"] = "Maker", ["model"] = "P1",
						["local_ip"] = "127.0.0.1", ["local_port"] = 30001, ["use_wifi"] = lan ? 1 : 0, ["os_version"] = "14", ["microphone_available"] = 1, ["speaker_available"] = 1 },
					["user_info"] = new JObject { ["account_id"] = "20002", ["isvip"] = vip ? 1 : 0 },
				});
				return id;
			}

			// The next frame the Mac sent of that type (and command, or pid), as the main loop turns.
			public JObject Next (string ptype, string command = null)
			{
				JObject found = null;
				Turn (() => {
					lock (received)
						found = received.FirstOrDefault (b => (string) b ["ptype"] == ptype && (command == null || (string) b ["command"] == command || (string) b ["pid"] == command));
					return found != null;
				}, 20);
				lock (received)
					received.Remove (found);
				Assert.True (found != null, "the phone got no " + (command ?? ptype));
				return found;
			}

			// The request window (or prompt) the Mac shows for this phone.
			public CastRequestTipController Prompt => App.Windows.Where (w => w.IsVisible).Select (w => w.WindowController).OfType<CastRequestTipController> ().FirstOrDefault (t => t.Device?.DeviceID == Id);

			public void Dispose ()
			{
				socket.Abort ();
				AirConfig.Shares.RemoveTrustDevice (Id);
			}
		}

		static CastMainController CastWindowOf (Phone phone)
			=> App.Windows.Select (w => w.WindowController).OfType<CastMainController> ().FirstOrDefault (c => c.Window.IsVisible && c.CurrentDevice?.DeviceID == phone.Id);

		// The user allows a phone's cast and trusts it; the Mac answers over the relay, opens a cast window for
		// it, sends it the signalling and TURN settings the cloud issued for the cast, and starts the stream once the phone
		// has taken them.
		[Fact]
		public void AnAllowedCastStartsPlayWithTheSettingsTheCloudIssued ()
		{
			AsTheProgram (() => {
				var empty = ShowingTheCode ();
				using var phone = new Phone ();
				var pid = phone.AskToCast (true, false);
				CastRequestTipController tip = null;
				Assert.True (Turn (() => (tip = phone.Prompt) != null), "no cast request");
				Click (Outlet<NSButton> (tip, "chkTrust"));
				Click (Outlet<NSButton> (tip, "btnAllow"));

				var answer = phone.Next ("share_response");
				Assert.Equal (pid, (string) answer ["pid"]);
				Assert.Equal ((int) ResponseCodeEnum.open, (int) answer ["code"]);
				Assert.True ((bool) answer ["screen_ready"]);
				Assert.True (AirConfig.Shares.IsTrustDevice (phone.Id));
				var config = phone.Next ("share_request", "remote_support/set_config");
				Assert.Equal ("turn:127.0.0.1:3478", (string) config ["data"] ["turn"] ["uris"] [0]);
				CastMainController cast = null;
				Assert.True (Turn (() => (cast = CastWindowOf (phone)) != null), "no cast window");
				var device = cast.CurrentDevice;
				Assert.True (Turn (() => device.MirrorObject.StreamClient.HasStartStream), "no stream");
				Assert.Equal (config ["data"] ["signal"] ["node"] ["username"], device.MirrorObject.ClientNode.UserName);
				Assert.Same (empty, cast);
			});
		}

		// The streaming engine's part once the phone's stream arrives (the engine's stand-in connects nothing): it calls the
		// callbacks the program handed to DoStreams.
		static void Engine (AirDevice device, string callback, params object [] args)
			=> ((Delegate) typeof (AirStreamClient).GetField (callback, BindingFlags.Instance | BindingFlags.NonPublic).GetValue (device.MirrorObject.StreamClient)).DynamicInvoke (args);

		// A trusted phone's cast: the Mac accepts it without asking (the rule of a trusted device) and starts its stream.
		static CastMainController Accepted (Phone phone)
		{
			AirConfig.Shares.SetTrustCastDevice (phone.Id, "Phone^1", true);
			phone.AskToCast (true, false);
			Assert.Equal ((int) ResponseCodeEnum.open, (int) phone.Next ("share_response") ["code"]);
			Assert.Null (phone.Prompt);
			CastMainController cast = null;
			Assert.True (Turn (() => (cast = CastWindowOf (phone)) != null && cast.CurrentDevice.MirrorObject.StreamClient.HasStartStream), "no cast");
			return cast;
		}

		// The cast playing: the stream connects, the phone says it has started sharing its screen, and its first frame
		// arrives as the streaming engine hands it on (its render callback).
		static CastMainController Casting (Phone phone)
		{
			var cast = Accepted (phone);
			var device = cast.CurrentDevice;
			Engine (device, "_onIceConnectionChangeCallback", device.DeviceID, (int) IceConnectionState.kIceConnectionConnected);
			phone.Send ("share_request", new JObject { ["command"] = "remote_support/broadcast", ["pid"] = "b_" + phone.RsKey, ["code"] = 1 });
			Assert.True (Turn (() => Outlet<NSButton> (cast, "btnTurnLeft").Enabled), "the phone's start was not taken");
			Engine (device, "_onRenderRemoteCallback", device.DeviceID, System.Runtime.InteropServices.Marshal.AllocHGlobal (720 * 1280 * 4), 720, 1280, 0);
			Assert.True (Turn (() => cast.IsRunning), "the frame was not shown");
			return cast;
		}

		static NSButton TitleButton (CastMainController cast, StandWindowButtonEnum which)
			=> cast.Window.ContentView.Superview.Subviews.OfType<TBTitleView> ().Single ().Buttons.Single (b => b.ButtonStyle == which);

		// The user manages a playing cast's window through its own buttons, and closes it after confirming (Cancel keeps
		// it); the use log of the cast reaches the cloud.
		[Fact]
		public void ThePlayingCastsWindowRotatesGoesFullScreenPinsMinimisesAddsAWindowAndClosesAfterAsking ()
		{
			AsTheProgram (() => {
				ShowingTheCode ();
				using var phone = new Phone ();
				var cast = Casting (phone);
				var window = cast.Window;
				Assert.True (window.Frame.Height > window.Frame.Width);
				Click (Outlet<NSButton> (cast, "btnTurnLeft"));
				Assert.True (window.Frame.Width > window.Frame.Height, "not rotated");

				Click (Outlet<NSButton> (cast, "btnFullscreen"));
				Assert.True (cast.IsFullScreen);
				Assert.Equal (NSScreen.MainScreen.Frame, window.Frame);
				var tools = Outlet<NSView> (cast, "viewFullTools");
				var shown = tools.Frame.Width;
				Click (Outlet<NSButton> (cast, "btnShowTools"));
				Assert.True (tools.Frame.Width < shown, "the tools were not folded");
				Click (Outlet<NSButton> (cast, "btnShowTools"));
				Assert.Equal (shown, tools.Frame.Width);
				Click (Outlet<NSButton> (cast, "btnFullClose"));
				Assert.False (cast.IsFullScreen);

				Click (Outlet<NSButton> (cast, "btnAnchor"));
				Assert.Equal (NSWindowLevel.Floating, window.Level);
				Click (Outlet<NSButton> (cast, "btnAnchor"));
				Assert.Equal (NSWindowLevel.Normal, window.Level);
				Click (TitleButton (cast, StandWindowButtonEnum.Minimize));
				Assert.True (window.IsMiniaturized);

				var before = App.Windows.OfType<CastMain> ().Where (w => w.IsVisible).ToList ();
				Click (Outlet<NSButton> (cast, "btnAddForm"));
				var added = App.Windows.OfType<CastMain> ().Where (w => w.IsVisible).Except (before).Single ();
				Assert.Null (((CastMainController) added.WindowController).CurrentDevice);

				Func<string, NSButton> closeAnd = title => {
					Click (TitleButton (cast, StandWindowButtonEnum.Close));
					return window.AttachedSheet.ContentView.Subviews.OfType<NSButton> ().Single (b => b.Title == title.LocalString ());
				};
				Click (closeAnd ("Common_Cancel"));
				Assert.True (cast.IsRunning);
				var useLogs = TestCloud.State.Counts.GetValueOrDefault ("cast.devicehub.example/stat/api/json/console_logs");
				var survey = MenuTests.Opened (() => Click (closeAnd ("Common_OK")));
				Assert.True (Turn (() => !window.IsVisible), "not closed");
				Assert.True (Turn (() => TestCloud.State.Counts.GetValueOrDefault ("cast.devicehub.example/stat/api/json/console_logs") > useLogs), "no use log");
				// The first cast closed opens the survey of the cloud's config set; a later one does not.
				Assert.Equal (new [] { (string) TestCloud.State.Configs.SelectToken ("cast_pcconfig_default.user_survey.urls.en") }, survey);
				window = (cast = Casting (phone)).Window;
				Assert.Empty (MenuTests.Opened (() => Click (closeAnd ("Common_OK"))));
			});
		}

		// The host's Quit while a cast plays: the Quit prompt (ApplicationShouldTerminate's, on the casting window)
		// stays until the user answers it, and the close confirmation asked meanwhile comes after it; No keeps the program,
		// Cancel the cast.
		[Fact]
		public void TheCloseConfirmationWaitsUntilTheQuitPromptIsAnswered ()
		{
			AsTheProgram (() => {
				ShowingTheCode ();
				using var phone = new Phone ();
				var cast = Casting (phone);
				var window = cast.Window;
				Assert.Equal (NSApplicationTerminateReply.Cancel, AppDelegate.Shares.ApplicationShouldTerminate (App));
				var quit = window.AttachedSheet;
				Assert.Contains (quit.ContentView.Subviews.OfType<NSTextField> (), t => t.StringValue == "Cast_ShouldTerminate_Tip".LocalString ());
				Click (TitleButton (cast, StandWindowButtonEnum.Close));
				Assert.Same (quit, window.AttachedSheet);
				Click (quit.ContentView.Subviews.OfType<NSButton> ().Single (b => b.Title == "Common_No".LocalString ()));
				Assert.True (Turn (() => window.AttachedSheet != null && window.AttachedSheet != quit), "no close confirmation");
				Click (window.AttachedSheet.ContentView.Subviews.OfType<NSButton> ().Single (b => b.Title == "Common_Cancel".LocalString ()));
				Assert.True (cast.IsRunning);
			});
		}

		// A request the user refuses: the phone gets its answer, stays untrusted, and no cast window opens.
		[Fact]
		public void ARefusedRequestOpensNoCast ()
		{
			AsTheProgram (() => {
				var empty = ShowingTheCode ();
				using var phone = new Phone ();
				phone.AskToCast (false, true);
				Assert.True (Turn (() => phone.Prompt != null), "no cast request");
				Click (Outlet<NSButton> (phone.Prompt, "btnRefused"));
				Assert.Equal ((int) ResponseCodeEnum.refusedConnect, (int) phone.Next ("share_response") ["code"]);
				Assert.False (AirConfig.Shares.IsTrustDevice (phone.Id));
				Assert.Null (empty.CurrentDevice);
				Assert.DoesNotContain (AirSocket.Shares.CastDevices, d => d.DeviceID == phone.Id);
			});
		}

		// The limit of casts still connecting: with the cloud's PC config allowing one connecting cast, a phone asking
		// while another phone's cast still connects (accepted, its stream not yet up) is answered maxConcurrent (5) and the
		// user is told why.
		[Fact]
		public void APhoneAskingWhileTheLimitOfConnectingCastsIsReachedIsTurnedAway ()
		{
			AsTheProgram (() => {
				var limit = (JObject) TestCloud.State.Configs ["cast_pcconfig_default"];
				try {
					limit ["MaxConnectUser"] = 1;
					Assert.True (AirSocket.Shares.GetPCConfig (null));
					ShowingTheCode ();
					using var first = new Phone ();
					Accepted (first);
					using var second = new Phone ();
					second.AskToCast (true, true);
					Assert.Equal ((int) ResponseCodeEnum.maxConcurrent, (int) second.Next ("share_response") ["code"]);
					CastRequestTipController prompt = null;
					Assert.True (Turn (() => (prompt = second.Prompt) != null), "no prompt");
					Assert.Equal (ShowCastTipEnum.Concurrent, prompt.ShowTipType);
					prompt.CloseWindow ();
				} finally {
					limit ["MaxConnectUser"] = 5;
					AirSocket.Shares.GetPCConfig (null);
				}
			});
		}

		// A phone of an unpaid account casting over the internet (not on this Mac's network): a Mac signed out or signed in
		// unpaid answers "local only" and tells the user why; a Mac whose account the cloud says is paid asks the user.
		[Theory]
		[InlineData (null, ShowCastTipEnum.c_NotLoginFreeForWan)]
		[InlineData (0, ShowCastTipEnum.b_RequestRsKeyFreeForWan)]
		[InlineData (30, ShowCastTipEnum.Request)]
		public void APhoneOverTheInternetNeedsAPaidAccountOnOneSide (int? paidDays, ShowCastTipEnum tip)
		{
			AsTheProgram (() => {
				var socket = AirSocket.Shares;
				try {
					if (paidDays != null) {
						TestCloud.State.MakePremium (TestCloud.TryMail, paidDays.Value);
						socket.Login (TestCloud.TryMail, TestCloud.TryPassword, false, false);
						Assert.True (socket.IsValid ());
					}
					ShowingTheCode ();
					using var phone = new Phone ();
					phone.AskToCast (false, false);
					CastRequestTipController prompt = null;
					Assert.True (Turn (() => (prompt = phone.Prompt) != null), "no prompt");
					Assert.Equal (tip, prompt.ShowTipType);
					if (tip == ShowCastTipEnum.Request)
						Click (Outlet<NSButton> (prompt, "btnRefused"));
					else
						Assert.Equal ((int) ResponseCodeEnum.localOnly, (int) phone.Next ("share_response") ["code"]);
					prompt.CloseWindow ();
				} finally {
					TestCloud.State.MakePremium (TestCloud.TryMail, 0);
					socket.Logout (false);
				}
			});
		}

		// The speaker button asks the phone to send its sound and plays it once the phone agrees, and says so when the
		// phone refuses; the microphone buttons stay off on a Mac without a microphone (this host), and the phone asking for
		// the Mac's microphone is told the host has not allowed it.
		[Fact]
		public void TheSpeakerAndMicrophoneOfACastFollowThePhoneAndTheHost ()
		{
			AsTheProgram (() => {
				ShowingTheCode ();
				using var phone = new Phone ();
				var cast = Casting (phone);
				var device = cast.CurrentDevice;
				var speaker = Outlet<NSButton> (cast, "btnVoice");
				// The first frame turns the phone's sound off, the setting's default.
				Assert.Equal (0, (int) phone.Next ("share_request", "remote_support/voip_microphone_status_sync") ["status"]);
				Assert.True (Turn (() => speaker.Enabled));
				Assert.False (device.MirrorObject.AllowsSpeaker);
				Click (speaker);
				Assert.Equal (1, (int) phone.Next ("share_request", "remote_support/voip_microphone_status_sync") ["status"]);
				Assert.True (Turn (() => device.MirrorObject.AllowsSpeaker), "the speaker is not on");

				phone.Answer = -1;
				Assert.True (Turn (() => speaker.Enabled));
				Click (speaker);
				Assert.Equal (0, (int) phone.Next ("share_request", "remote_support/voip_microphone_status_sync") ["status"]);
				Assert.True (Turn (() => cast.Window.AttachedSheet != null), "no alert");
				Assert.True (device.MirrorObject.AllowsSpeaker);
				Assert.Contains (cast.Window.AttachedSheet.ContentView.Subviews.OfType<NSTextField> (), t => t.StringValue == "Microphone_Other_Device_Disabled".LocalString ());
				Click (cast.Window.AttachedSheet.ContentView.Subviews.OfType<NSButton> ().First ());

				Assert.False (Outlet<NSButton> (cast, "btnMicrophone").Enabled);
				Assert.False (Outlet<NSButton> (cast, "btnMicrophoneMore").Enabled);
				phone.Send ("share_request", new JObject { ["command"] = "remote_support/voip_microphone_status_sync", ["pid"] = "m_" + phone.RsKey, ["status"] = 1 });
				Assert.Equal ((int) ResponseCodeEnum.permissionDenied, (int) phone.Next ("share_response", "m_" + phone.RsKey) ["code"]);
			});
		}

		// Cast audio on a Mac with a microphone whose use the user allowed at the prompt of the cast window's start: after the
		// first frame the microphone button is enabled, asks the phone to take the Mac's sound and shows on once it agrees.
		[Fact]
		public void TheMicrophoneButtonOfACastTurnsItOnWhenTheUserAllowedTheMicrophone ()
		{
			var answer = System.IO.Path.Combine (TestHome.Path, "microphone");
			var before = AirConfig.Shares.MicrophoneAccessGranted;
			System.IO.File.WriteAllText (answer, "authorized");
			Environment.SetEnvironmentVariable ("GARROVIK_MICROPHONE", answer);
			AirConfig.Shares.MicrophoneAccessGranted = TCC_AccessGrantedEnum.Init; // not asked yet, as at a first start
			try {
				AsTheProgram (() => {
					ShowingTheCode ();
					using var phone = new Phone ();
					var cast = Casting (phone);
					var microphone = Outlet<NSButton> (cast, "btnMicrophone");
					// The first frame turns the Mac's sound to the phone off, the setting's default.
					Assert.Equal (0, (int) phone.Next ("share_request", "remote_support/voip_speaker_status_sync") ["status"]);
					Assert.True (Turn (() => microphone.Enabled), "the microphone button is not enabled");
					Click (microphone);
					Assert.Equal (1, (int) phone.Next ("share_request", "remote_support/voip_speaker_status_sync") ["status"]);
					Assert.True (Turn (() => cast.CurrentDevice.MirrorObject.AllowsMicrophone), "the microphone is not on");
				});
			} finally {
				Environment.SetEnvironmentVariable ("GARROVIK_MICROPHONE", null);
				AirConfig.Shares.MicrophoneAccessGranted = before;
			}
		}

		// Control of an Android phone over the network: the control button asks the phone's add-on, which takes control; Home
		// (its hot key) then goes to the add-on, and text typed once the phone's input method is selected goes to it.
		[Fact]
		public void AnAndroidPhonesCastIsControlledThroughItsAddOn ()
		{
			AsTheProgram (() => {
				var socket = AirSocket.Shares;
				try {
					TestCloud.State.MakePremium (TestCloud.TryMail, 30);
					socket.Login (TestCloud.TryMail, TestCloud.TryPassword, false, false);
					ShowingTheCode ();
					using var phone = new Phone { AppVersion = "1100" };
					var cast = Casting (phone);
					var device = cast.CurrentDevice;
					Click (Outlet<NSButton> (cast, "btnControl"));
					Assert.Equal (1, (int) phone.Next ("share_request", "remote_support/request_addon") ["status"]);
					phone.Send ("share_request", new JObject { ["command"] = "remote_support/addon_status", ["pid"] = "a_" + phone.RsKey, ["code"] = (int) AddonStatusEnum.Accept, ["gesture_mode"] = 1 });
					Assert.True (Turn (() => device.MirrorObject.UseControl), "control not taken");

					cast.Window.MakeKeyAndOrderFront (null);
					App.SendEvent (NSEvent.KeyEvent (NSEventType.KeyUp, default, 0, 0, 0, null, "", "", false, 122)); // F1, the Home button's hot key
					Assert.Equal ((int) AddonFuncKeysEnum.Home, (int) phone.Next ("share_request", "remote_support/addon_action") ["type"]);
					Click (Outlet<NSButton> (cast, "btnAssist"));
					phone.Next ("share_request", "remote_support/switch_ime");
					Assert.True (Turn (() => device.MirrorObject.ImeIsSwitch), "no input method switch");
					phone.Send ("share_request", new JObject { ["command"] = "remote_support/ime_selected", ["pid"] = "i_" + phone.RsKey, ["status"] = 1 });
					Assert.True (Turn (() => device.MirrorObject.ImeStatusOn), "the input method is not on");
					var text = Outlet<NSTextView> (cast, "txtContent");
					text.Value = "hello";
					text.DidChangeText ();
					Assert.Equal ("Ahello", (string) phone.Next ("share_request", "remote_support/ime_input") ["input"]);
				} finally {
					TestCloud.State.MakePremium (TestCloud.TryMail, 0);
					socket.Logout (false);
				}
			});
		}

		// A cast that fails (the stream never connects) shows the failure page, whose Retry closes the window.
		[Fact]
		public void RetryClosesTheWindowOfAFailedCast ()
		{
			AsTheProgram (() => {
				ShowingTheCode ();
				using var phone = new Phone ();
				var cast = Accepted (phone);
				Engine (cast.CurrentDevice, "_onIceConnectionChangeCallback", phone.Id, (int) IceConnectionState.kIceConnectionFailed);
				var retry = Outlet<NSButton> (cast, "btnRetry");
				Assert.True (Turn (() => cast.AllowCloseWindow && !retry.Hidden), "no failure page");
				Assert.Equal ("Device_Disconnected_Title".LocalString (), Outlet<NSTextField> (cast, "lblFailTitle").StringValue);
				Click (retry);
				Assert.False (cast.Window.IsVisible);
			});
		}
	}
}
