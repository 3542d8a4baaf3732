using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.WebSockets;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using AppKit;
using CoreGraphics;
using Foundation;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SeldeVia;
using Xunit;

namespace GarroVik.Tests
{
	// Sharing this Mac's screen to a share code and the share-code history menu, as a user drives them: keys
	// sent to the cast window, buttons and Dock items clicked, a history row selected. The code is checked by the cloud
	// stand-in and the share goes over its relay to a receiver the test plays.
	public class ShareTests : IDisposable
	{
		readonly CastMainController cast;
		Receiver receiver;

		static T Outlet<T> (object owner, string name) where T : class
			=> owner.GetType ().GetProperty (name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).GetValue (owner) as T;

		// Each test begins on the cast window's share-screen page. The test thread is the main thread: the window is made
		// there and its main-thread work runs in RunUntil. Closed, the window takes no more of the share's events.
		public ShareTests ()
		{
			NSApplication.Init ();
			AirSocket.Shares.ShareClicent = null;
			cast = new CastMainController ();
			cast.Window.MakeKeyAndOrderFront (null);
			var tab = Outlet<NSButton> (cast, "btnSelectLivePlay");
			tab.PerformClick (tab);
		}

		// A share still running is stopped through its Dock, as the user stops it; a refused one leaves its pipe open
		// (the program closes it on a stop or a cancel only), closed here.
		public void Dispose ()
		{
			if (Dock () is DockWindowController dock)
				Stop (dock);
			AirSocket.Shares.ShareClicent?.PipeWebSocket.Close ("ShareTests");
			receiver?.Dispose ();
			cast.CloseWindow ();
		}

		internal static bool RunUntil (Func<bool> done, double seconds = 10) => AccountTests.Turn (done, seconds);

		static void Type (NSWindow window, string keys)
		{
			foreach (var c in keys) {
				foreach (var type in new [] { NSEventType.KeyDown, NSEventType.KeyUp })
					window.SendEvent (NSEvent.KeyEvent (type, CGPoint.Empty, 0, 0, window.WindowNumber, null, c.ToString (), c.ToString (), false, 0));
			}
		}

		ShareConnectTipController ConnectingWindow ()
			=> NSApplication.SharedApplication.Windows.Where (w => w.ParentWindow == cast.Window && w.IsVisible)
				.Select (w => w.WindowController).OfType<ShareConnectTipController> ().FirstOrDefault ();

		static DockWindowController Dock ()
			=> NSApplication.SharedApplication.Windows.Where (w => w.IsVisible).Select (w => w.WindowController).OfType<DockWindowController> ()
				.FirstOrDefault (d => !d.WindowIsClosed);

		static DockViewTool Toolbar (DockWindowController dock) => Outlet<NSView> (dock, "viewDock").ToObject<DockViewTool> ();

		static string [] Items (DockWindowController dock) => Toolbar (dock).MainToolbars.Where (i => !i.Hidden && i.ButtonKey != null).Select (i => i.ButtonKey).ToArray ();

		// A click on a Dock item: the left button pressed and released over it.
		static void Click (DockWindowController dock, string key)
		{
			var toolbar = Toolbar (dock);
			var bounds = toolbar.MainToolbars.Single (i => i.ButtonKey == key).ActionBounds;
			var at = toolbar.ConvertPointToView (new CGPoint (bounds.GetMidX (), bounds.GetMidY ()), null);
			dock.Window.SendEvent (NSEvent.MouseEvent (NSEventType.LeftMouseDown, at, 0, 0, dock.Window.WindowNumber, null, 0, 1, 1));
		}

		static NSButton SheetButton (NSWindow window, string title)
			=> window.AttachedSheet?.ContentView.Subviews.OfType<NSButton> ().FirstOrDefault (b => b.Title == title);

		static string SheetText (NSWindow window)
			=> string.Join ("|", window.AttachedSheet?.ContentView.Subviews.OfType<NSTextField> ().Select (t => t.StringValue) ?? new string [0]);

		// The Dock's stop item and its confirmation end the share.
		static void Stop (DockWindowController dock)
		{
			Click (dock, "stop");
			Assert.True (RunUntil (() => SheetButton (dock.Window, "Common_OK") != null), "no confirmation of the stop");
			var ok = SheetButton (dock.Window, "Common_OK");
			ok.PerformClick (ok);
			Assert.True (RunUntil (() => dock.WindowIsClosed), "the Dock stayed open");
		}

		// The share started as a user starts it: the receiver's code typed into the field.
		AirDevice TypeTheCode ()
		{
			receiver = new Receiver ();
			var field = Outlet<NSTextField> (cast, "txtInputShareCode");
			Assert.True (cast.Window.MakeFirstResponder (field));
			Type (cast.Window, receiver.Code);
			return AirSocket.Shares.ShareClicent;
		}

		// The receiver accepts and sets the share's configuration: the screen capture starts and the Dock opens.
		DockWindowController Share ()
		{
			var device = TypeTheCode ();
			var connect = receiver.Asked ("remote_support/connect");
			receiver.Answer (connect, 1);
			receiver.SetConfiguration ();
			Assert.True (RunUntil (() => Dock () != null), "no Dock");
			var dock = Dock ();
			Assert.Same (device, dock.CurrentDevice);
			return dock;
		}

		[Fact]
		public void ACodeTypedIntoTheFieldSharesTheScreenToItsReceiverAndTheCastWindowsStopEndsIt ()
		{
			var field = Outlet<NSTextField> (cast, "txtInputShareCode");
			var device = TypeTheCode ();
			Assert.Equal ($"{receiver.Code [..3]}-{receiver.Code [3..6]}-{receiver.Code [6..]}", field.StringValue);
			Assert.Equal (receiver.Code, device?.TargetID);
			Assert.True (RunUntil (() => ConnectingWindow ()?.CurrentDevice == device), "no connecting window");
			Assert.False (field.Enabled);

			// The receiver is asked over the relay and accepts; the code goes into the history under its name.
			var connect = receiver.Asked ("remote_support/connect");
			Assert.Equal (receiver.Code, (string) connect ["share_code"]);
			Assert.Equal (Common.Unique_ID, (string) connect ["device_info"] ["unique_id"]);
			receiver.Answer (connect, 1);
			Assert.True (RunUntil (() => AirConfig.Shares.GetShareCode (receiver.Code)?.Name == Receiver.Name), "the code is not in the history");

			// Its configuration set, the screen is captured (the streaming stand-in) and the Dock replaces the connecting window.
			receiver.SetConfiguration ();
			Assert.True (RunUntil (() => Dock () != null && ConnectingWindow () == null), "no Dock");
			var dock = Dock ();
			Assert.Same (device, dock.CurrentDevice);
			Assert.True (AirRTCDaemon.Shares.IsStarted);
			Assert.Equal (new [] { "shareStatus", "pause", "micstate", "voicestate", "stop", "shrink" }, Items (dock));

			// Connected, the share runs: the cast window shows its stop button, and the receiver is told to start showing it.
			var stop = Outlet<NSButton> (cast, "btnStopShareDesktop");
			Assert.False (stop.Hidden);
			Assert.Equal (1, (int) receiver.Asked ("remote_support/broadcast") ["code"]);

			// The cast window's stop, confirmed: the Dock closes, the receiver is told, the pipe closes and the field takes a
			// code again.
			stop.PerformClick (stop);
			Assert.True (RunUntil (() => SheetButton (cast.Window, "Common_OK") != null), "no confirmation of the stop");
			var ok = SheetButton (cast.Window, "Common_OK");
			ok.PerformClick (ok);
			Assert.True (RunUntil (() => dock.WindowIsClosed), "the Dock stayed open");
			Assert.Equal (1, (int) receiver.Asked ("remote_support/disconnect") ["alert"]);
			Assert.True (RunUntil (() => !TestCloud.State.Nodes.Values.Any (n => n.Code == receiver.Code)), "the pipe stayed open");
			Assert.False (AirRTCDaemon.Shares.IsStarted);
			Assert.True (field.Enabled);
		}

		// The Mac loses its network while the receiver is asked: the connecting window closes and the cast window says the
		// share failed. The network watcher's events are raised as the program's watcher raises them; the network comes back.
		[Fact]
		public void ANetworkLostWhileConnectingEndsTheShareWithTheFailure ()
		{
			var device = TypeTheCode ();
			Assert.True (RunUntil (() => ConnectingWindow ()?.CurrentDevice == device), "no connecting window");
			receiver.Asked ("remote_support/connect");
			try {
				AirSocket.Shares.OnCallBack (AirMsgType.NetworkDisconnected);
				Assert.True (RunUntil (() => ConnectingWindow () == null), "the connecting window stayed open");
				Assert.True (RunUntil (() => SheetText (cast.Window).Contains ("Cast_PCcast_Fail")), "no failure shown");
			} finally {
				AirSocket.Shares.OnCallBack (AirMsgType.NetworkConnected);
				RunUntil (() => AirSocket.Shares.CastClient?.PipeWebSocket.IsAlive != false);
			}
		}

		// While the share runs, the Dock's controls act on it: pause and resume go to the receiver as broadcasts (and to the
		// streaming engine), the receiver's audio is switched once the receiver agrees, the microphone is refused on a Mac
		// that has none, the bar shrinks and expands. The app losing focus with the code still in the field starts no
		// second share.
		[Fact]
		public void WhileTheShareRunsTheDocksControlsActOnItAndNoSecondShareStarts ()
		{
			var dock = Share ();
			var device = dock.CurrentDevice;

			Click (dock, "pause");
			Assert.Equal (2, (int) receiver.Asked ("remote_support/broadcast") ["code"]);
			Assert.Contains ("continue", Items (dock));
			Click (dock, "continue");
			Assert.Equal (3, (int) receiver.Asked ("remote_support/broadcast") ["code"]);
			Assert.Contains ("pause", Items (dock));

			Click (dock, "voicestate");
			var audio = receiver.Asked ("remote_support/voip_microphone_status_sync");
			Assert.Equal (1, (int) audio ["status"]);
			receiver.Answer (audio, 1);
			Assert.True (RunUntil (() => device.MirrorObject.AllowsSpeaker), "the receiver's audio was not switched on");

			Click (dock, "micstate");
			Assert.True (RunUntil (() => SheetText (dock.Window).Contains ("Cast_Microphone_Permissions_Not_Open")), "no microphone alert");
			var ok = SheetButton (dock.Window, "Common_OK");
			ok.PerformClick (ok);
			Assert.False (device.MirrorObject.AllowsMicrophone);

			Click (dock, "shrink");
			Assert.Equal (new [] { "shareStatus", "expand" }, Items (dock));
			Click (dock, "expand");
			Assert.Contains ("stop", Items (dock));

			var casts = TestCloud.State.NodeCasts.Count;
			NSNotificationCenter.DefaultCenter.PostNotificationName (NSApplication.DidResignActiveNotification, NSApplication.SharedApplication);
			RunUntil (() => false, 0.2);
			Assert.Same (device, AirSocket.Shares.ShareClicent);
			Assert.Equal (casts, TestCloud.State.NodeCasts.Count);
		}

		// The receiver's user refuses: the connecting window closes, the cast window says so, the code is not kept.
		[Fact]
		public void ARefusedShareEndsWithTheRefusal ()
		{
			AirConfig.Shares.ClearShareCode ();
			TypeTheCode ();
			receiver.Answer (receiver.Asked ("remote_support/connect"), 0);
			Assert.True (RunUntil (() => SheetText (cast.Window).Contains ("Cast_PCcast_Rejected")), "no refusal shown");
			Assert.Null (ConnectingWindow ());
			Assert.True (Outlet<NSTextField> (cast, "txtInputShareCode").Enabled);
			Assert.False (AirConfig.Shares.ExistsShareCode);
		}

		// A code no Mac shows, or one whose Mac is offline (no source pipe on the relay), is refused by the cloud's check
		// before any pipe opens; a wrong code may be retried.
		[Theory]
		[InlineData (false)]
		[InlineData (true)]
		public void AnUnknownOrOfflineCodeIsRefusedByTheCheck (bool offline)
		{
			var code = offline ? TestCloud.State.IssueShareCode ("0ff1170ff1170ff1", false).Code : "123456789";
			Assert.Equal (offline, TestCloud.State.ShareCodes.ContainsKey (code));
			Assert.False (TestCloud.State.Sources.ContainsKey (code));
			cast.Window.MakeFirstResponder (Outlet<NSTextField> (cast, "txtInputShareCode"));
			Type (cast.Window, code);
			Assert.Equal (code, AirSocket.Shares.ShareClicent?.TargetID);
			Assert.True (RunUntil (() => SheetText (cast.Window).Contains ("Cast_PCcast_Error")), "no refusal shown");
			Assert.Equal (!offline, SheetButton (cast.Window, "Common_Retry") != null);
			Assert.Null (ConnectingWindow ());
			Assert.DoesNotContain (TestCloud.State.NodeCasts.Values, n => n.Code == code);
			Assert.True (Outlet<NSTextField> (cast, "txtInputShareCode").Enabled);
		}

		// Letters are dropped as they are typed; Return with fewer than nine digits, or a code that stays short, starts
		// nothing.
		[Fact]
		public void AShortOrNonDigitCodeStartsNothing ()
		{
			var field = Outlet<NSTextField> (cast, "txtInputShareCode");
			cast.Window.MakeFirstResponder (field);

			Type (cast.Window, "\r");
			Type (cast.Window, "1a2bc3x4");
			Assert.Equal ("123-4", field.StringValue);
			Type (cast.Window, "\r");
			Type (cast.Window, "abcdefghi");
			Assert.Equal ("123-4", field.StringValue);
			Type (cast.Window, "\u007f\u007f");
			Assert.Equal ("123", field.StringValue);

			Assert.Null (AirSocket.Shares.ShareClicent);
			Assert.Null (ConnectingWindow ());
			Assert.True (field.Enabled);
		}

		[Fact]
		public void TheHistoryListsTheCodesUsedPickingOneSharesToItAndClearEmptiesIt ()
		{
			AirConfig.Shares.ClearShareCode ();
			AirConfig.Shares.WriteShareCode ("111222333", "Office", "dev-1");
			AirConfig.Shares.WriteShareCode ("444555666", "Home", "dev-2");
			var history = Outlet<NSButton> (cast, "btnShowShareCodeHistory");
			history.PerformClick (history);

			var menu = cast.GetType ().GetField ("_showHistoryMenu", BindingFlags.Instance | BindingFlags.NonPublic).GetValue (cast) as NSMenu;
			var controller = menu.Items [0].View.ToObject<CastShareHistory> ().Controller;
			var table = Outlet<NSTableView> (controller, "tbvHistory");
			Assert.Equal (2, table.RowCount);
			var rows = Enumerable.Range (0, 2).Select (r => table.GetView (0, r, true)).ToArray ();
			Assert.Equal (new [] { "444 555 666", "111 222 333" }, rows.Select (c => c.GetSubViewForIdentifier ("code").ToObject<NSTextField> ().StringValue));
			Assert.Equal (new [] { "Home", "Office" }, rows.Select (c => c.GetSubViewForIdentifier ("name").ToObject<NSTextField> ().StringValue));

			table.SelectRow (1, false);
			Assert.Equal ("111-222-333", Outlet<NSTextField> (cast, "txtInputShareCode").StringValue);
			Assert.Equal ("111222333", AirSocket.Shares.ShareClicent?.TargetID);
			Assert.NotNull (ConnectingWindow ());
			Assert.True (RunUntil (() => ConnectingWindow () == null));

			var clear = Outlet<NSButton> (controller, "btnClearHistory");
			clear.PerformClick (clear);
			Assert.False (AirConfig.Shares.ExistsShareCode);
			Assert.Empty (AirConfig.Shares.GetShareCodes ());
		}
	}

	// The device that shows the code this Mac shares to (another Mac of this program), played over the relay: its
	// source pipe, with the code the cloud stand-in issued to it. It answers the sharing Mac's heart-beats, keeps its other
	// requests and answers them as the test says, as the program's own ReplyResponse does.
	sealed class Receiver : IDisposable
	{
		public const string Id = "5ec0de5ec0de5ec0";
		public const string Name = "Receiving Mac";

		readonly ClientWebSocket pipe = new ClientWebSocket ();
		readonly List<JObject> requests = new List<JObject> ();
		public readonly string Code;
		string rsKey;

		public Receiver ()
		{
			var code = TestCloud.State.IssueShareCode (Id, false);
			Code = code.Code;
			pipe.ConnectAsync (new Uri ($"{TestCloud.State.WebSocketUrl}/data?type=source&key={Code}&token={code.Token}&unique_id={Id}"), default).Wait ();
			Assert.True (ShareTests.RunUntil (() => TestCloud.State.Sources.ContainsKey (Code)), "the receiver is not on the relay");
			Task.Run (listen);
		}

		public void Dispose () => pipe.Dispose ();

		byte [] key => RelayTests.BodyKey (rsKey, Id);

		async Task listen ()
		{
			var buffer = new byte [65536];
			try {
				while (true) {
					var got = await pipe.ReceiveAsync (buffer, default);
					if (got.MessageType == WebSocketMessageType.Close)
						return;
					var frame = JObject.Parse (Encoding.UTF8.GetString (buffer, 0, got.Count));
					if ((string) frame ["ptype"] != "share_request")
						continue;
					rsKey = (string) frame ["rskey"];
					using var des = DES.Create ();
					des.Key = key;
					var body = JObject.Parse (Encoding.UTF8.GetString (des.DecryptCbc (Convert.FromHexString ((string) frame ["body"]), key, PaddingMode.PKCS7)));
					if ((string) body ["command"] == "remote_support/heartbeat")
						Answer (body, 1);
					else
						lock (requests)
							requests.Add (body);
				}
			} catch (Exception) {
				// the pipe closed
			}
		}

		// The Mac's request of this command, once it has come.
		public JObject Asked (string command)
		{
			Func<JObject> find = () => {
				lock (requests)
					return requests.FirstOrDefault (r => (string) r ["command"] == command);
			};
			Assert.True (ShareTests.RunUntil (() => find () != null), "the receiver was not sent " + command);
			var request = find ();
			lock (requests)
				requests.Remove (request);
			return request;
		}

		void send (string ptype, JObject body)
		{
			using var des = DES.Create ();
			des.Key = key;
			var sealedBody = Convert.ToHexString (des.EncryptCbc (Encoding.UTF8.GetBytes (body.ToString (Formatting.None)), key, PaddingMode.PKCS7)).ToLowerInvariant ();
			var frame = new JObject { ["from"] = "mac", ["ver"] = 100, ["ptype"] = ptype, ["bid"] = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds (), ["etype"] = "4", ["rskey"] = rsKey, ["body"] = sealedBody };
			lock (pipe)
				pipe.SendAsync (Encoding.UTF8.GetBytes (frame.ToString (Formatting.None)), WebSocketMessageType.Text, true, default).Wait ();
		}

		// An answer to a request; an accepted connect tells who the receiver is.
		public void Answer (JObject request, int code)
		{
			var answer = new JObject { ["code"] = code, ["pid"] = request ["pid"] };
			if ((string) request ["command"] == "remote_support/connect" && code == 1) {
				answer ["ak"] = "receiver-ak";
				answer ["device_info"] = new JObject {
					["name"] = Name, ["unique_id"] = Id, ["local_ip"] = "127.0.0.1", ["manu"] = "Apple", ["model"] = "Mac", ["use_wifi"] = 1,
					["device_type"] = "3", ["app_version"] = 100, ["os_version"] = "14.0", ["is_lan"] = 0, ["account_id"] = "",
					["default_microphone_status"] = 0, ["default_speaker_status"] = 0,
				};
			}
			send ("share_response", answer);
		}

		// The share's signalling broker and TURN server, set once the receiver has accepted.
		public void SetConfiguration ()
			=> send ("share_request", new JObject {
				["command"] = "remote_support/set_config", ["pid"] = "3_" + DateTimeOffset.UtcNow.ToUnixTimeMilliseconds (), ["data"] = new JObject {
					["signal"] = new JObject { ["tcp"] = "tcp://127.0.0.1:1883", ["source"] = new JObject { ["client"] = "c1", ["username"] = "u1", ["password"] = "p1" } },
					["turn"] = new JObject { ["username"] = "u2", ["password"] = "p2", ["uris"] = new JArray ("turn:127.0.0.1:3478") },
				},
			});
	}
}
