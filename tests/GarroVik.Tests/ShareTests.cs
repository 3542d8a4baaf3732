using System;
using System.Linq;
using System.Reflection;
using AppKit;
using CoreGraphics;
using Foundation;
using Xunit;

namespace GarroVik.Tests
{
	// J27's entry (the share-code field of the cast window) and J28 (the share-code history menu), as a user drives them:
	// keys sent to the cast window, buttons clicked, a history row selected. The cloud is not here: the share-code check
	// fails at once, which the share reports as a failure.
	public class ShareTests : IDisposable
	{
		readonly CastMainController cast;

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

		public void Dispose () => cast.CloseWindow ();

		static bool RunUntil (Func<bool> done, double seconds = 10)
		{
			var until = DateTime.UtcNow.AddSeconds (seconds);
			NSTimer.CreateRepeatingScheduledTimer (0.02, t => {
				if (done () || DateTime.UtcNow > until) {
					t.Invalidate ();
					NSRunLoop.Main.Stop ();
				}
			});
			NSRunLoop.Main.Run ();
			return done ();
		}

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

		[Fact]
		public void TypingTheNinthDigitStartsSharingToTheCode ()
		{
			var field = Outlet<NSTextField> (cast, "txtInputShareCode");
			Assert.True (cast.Window.MakeFirstResponder (field));

			Type (cast.Window, "12345678");
			Assert.Equal ("123-456-78", field.StringValue);
			Assert.Null (ConnectingWindow ());

			Type (cast.Window, "9");
			Assert.Equal ("123-456-789", field.StringValue);
			var device = AirSocket.Shares.ShareClicent;
			Assert.Equal ("123456789", device?.TargetID);
			Assert.True (device.IsShareCast);
			var tip = ConnectingWindow ();
			Assert.NotNull (tip);
			Assert.Same (device, tip.CurrentDevice);
			Assert.False (field.Enabled);

			// Without the cloud the check fails: the connecting window closes and the field takes a code again.
			Assert.True (RunUntil (() => ConnectingWindow () == null && field.Enabled), "the failed check left the connecting window open");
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

		// The Dock that openDocker opens for the share carries the receiver-audio item, which only a share cast gets.
		[Fact]
		public void TheDockOfAShareHasTheReceiverAudioItem ()
		{
			cast.Window.MakeFirstResponder (Outlet<NSTextField> (cast, "txtInputShareCode"));
			Type (cast.Window, "987654321");
			var device = AirSocket.Shares.ShareClicent;
			typeof (CastMainController).GetMethod ("openDocker", BindingFlags.Instance | BindingFlags.NonPublic).Invoke (cast, new object [] { device, 1 });

			var dock = NSApplication.SharedApplication.Windows.Select (w => w.WindowController).OfType<DockWindowController> ().Single (d => d.CurrentDevice == device);
			Assert.True (dock.Window.IsVisible);
			var items = Outlet<NSView> (dock, "viewDock").ToObject<DockViewTool> ().MainToolbars.Select (i => i.ButtonKey).ToArray ();
			Assert.Contains ("voicestate", items);
			Assert.DoesNotContain ("showLive", items);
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
}
