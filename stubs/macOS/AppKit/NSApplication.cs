// Stand-in for the macOS AppKit framework: NSApplication, the host the program starts through, holding only the members this program calls.
// Main loads the main nib, runs the delegate's launch calls, then the main loop of Foundation until Terminate.
using System;
using System.Collections.Generic;
using Foundation;
using ObjCRuntime;

namespace AppKit
{
	[Register ("NSApplication", true)]
	public partial class NSApplication : NSResponder
	{
		public static readonly NSString DidFinishLaunchingNotification = new NSString ("NSApplicationDidFinishLaunchingNotification");
		public static readonly NSString DidBecomeActiveNotification = new NSString ("NSApplicationDidBecomeActiveNotification");
		public static readonly NSString DidResignActiveNotification = new NSString ("NSApplicationDidResignActiveNotification");
		public static readonly NSString WillTerminateNotification = new NSString ("NSApplicationWillTerminateNotification");

		static readonly object gate = new object ();
		static NSApplication shared;

		readonly List<NSWindow> windows = new List<NSWindow> ();
		readonly Dictionary<NSWindow, Action> sheets = new Dictionary<NSWindow, Action> ();
		volatile bool terminated;
		bool active;
		int modalDepth;
		volatile bool stopModal;

		NSApplication () { }

		public static NSApplication SharedApplication {
			get {
				lock (gate)
					return shared ??= new NSApplication ();
			}
		}

		public static void Init () => MainLoop.MarkMainThread ();

		public static void Main (string [] args)
		{
			MainLoop.MarkMainThread ();
			var app = SharedApplication;
			// The host's request to quit (Ctrl-C in the terminal, as Quit from the Dock on a Mac) asks the application to terminate.
			Console.CancelKeyPress += (sender, e) => {
				e.Cancel = true;
				MainLoop.Post (() => app.Terminate (app));
			};
			NibLoader.Load ("MainMenu", app);
			app.FinishLaunching ();
			if (!app.terminated)
				MainLoop.Run (() => app.terminated);
			MainLoop.Clear ();
		}

		void FinishLaunching ()
		{
			var d = Delegate as NSApplicationDelegate;
			d?.WillFinishLaunching (new NSNotification ("NSApplicationWillFinishLaunchingNotification", this));
			if (terminated)
				return;
			d?.DidFinishLaunching (new NSNotification (DidFinishLaunchingNotification, this));
			Console.Error.WriteLine ("NSApplication: DidFinishLaunching done");
			NSNotificationCenter.DefaultCenter.PostNotificationName (DidFinishLaunchingNotification, this);
			ActivateIgnoringOtherApps (true);
		}

		public virtual INSApplicationDelegate Delegate { get; set; }
		public virtual NSMenu MainMenu { get; set; }
		public virtual NSWindow KeyWindow { get; internal set; }
		public virtual NSEvent CurrentEvent { get; internal set; }
		public virtual NSApplicationActivationPolicy ActivationPolicy { get; set; }

		public virtual NSWindow [] Windows {
			get {
				lock (windows)
					return windows.ToArray ();
			}
		}

		internal void AddWindow (NSWindow w)
		{
			lock (windows)
				if (!windows.Contains (w))
					windows.Add (w);
		}

		internal void RemoveWindow (NSWindow w)
		{
			lock (windows)
				windows.Remove (w);
			if (KeyWindow == w)
				KeyWindow = null;
		}

		internal void BringToFront (NSWindow w)
		{
			lock (windows)
				if (windows.Remove (w))
					windows.Insert (0, w);
		}

		public virtual void ActivateIgnoringOtherApps (bool flag)
		{
			if (active)
				return;
			active = true;
			(Delegate as NSApplicationDelegate)?.DidBecomeActive (new NSNotification (DidBecomeActiveNotification, this));
			NSNotificationCenter.DefaultCenter.PostNotificationName (DidBecomeActiveNotification, this);
		}

		[Export ("hide:")]
		public virtual void Hide (NSObject sender)
		{
			foreach (var w in Windows)
				w.OrderOut (sender);
			(Delegate as NSApplicationDelegate)?.DidHide (new NSNotification ("NSApplicationDidHideNotification", this));
			active = false;
			(Delegate as NSApplicationDelegate)?.DidResignActive (new NSNotification (DidResignActiveNotification, this));
			NSNotificationCenter.DefaultCenter.PostNotificationName (DidResignActiveNotification, this);
		}

		[Export ("unhideAllApplications:")]
		public virtual void UnhideAllApplications (NSObject sender)
		{
			(Delegate as NSApplicationDelegate)?.DidUnhide (new NSNotification ("NSApplicationDidUnhideNotification", this));
			ActivateIgnoringOtherApps (true);
		}

		// Other applications are not this program's to hide.
		[Export ("hideOtherApplications:")]
		public virtual void HideOtherApplications (NSObject sender) { }

		[Export ("terminate:")]
		public virtual void Terminate (NSObject sender)
		{
			if (terminated)
				return;
			var reply = (Delegate as NSApplicationDelegate)?.ApplicationShouldTerminate (this) ?? NSApplicationTerminateReply.Now;
			if (reply == NSApplicationTerminateReply.Now)
				FinishTerminate ();
		}

		void FinishTerminate ()
		{
			(Delegate as NSApplicationDelegate)?.WillTerminate (new NSNotification (WillTerminateNotification, this));
			NSNotificationCenter.DefaultCenter.PostNotificationName (WillTerminateNotification, this);
			terminated = true;
			MainLoop.Wake ();
		}

		// An event from the keyboard goes first to the local monitors, then, unless one swallowed it, to the key window.
		public virtual void SendEvent (NSEvent theEvent)
		{
			theEvent = NSEvent.Monitor (theEvent);
			if (theEvent != null)
				KeyWindow?.SendEvent (theEvent);
		}

		// The modal loop is the main loop run again on this thread until StopModal.
		public virtual nint RunModalForWindow (NSWindow theWindow)
		{
			bool outerStop = stopModal;
			stopModal = false;
			modalDepth++;
			theWindow.MakeKeyAndOrderFront (this);
			try {
				MainLoop.Run (() => stopModal || terminated);
			} finally {
				modalDepth--;
				stopModal = outerStop;
			}
			return -1000; // NSModalResponseStop
		}

		public virtual void StopModal ()
		{
			if (modalDepth == 0)
				return;
			stopModal = true;
			MainLoop.Wake ();
		}

		public virtual IntPtr BeginModalSession (NSWindow theWindow)
		{
			theWindow.MakeKeyAndOrderFront (this);
			return new IntPtr (theWindow.WindowNumber);
		}

		// No event is kept from the other windows here, so ending a session changes nothing.
		public virtual void EndModalSession (IntPtr session) { }

		public void BeginSheet (NSWindow sheet, NSWindow docWindow, Action onEnded)
		{
			sheets [sheet] = onEnded;
			docWindow?.AddChildWindow (sheet, NSWindowOrderingMode.Above);
			if (docWindow != null)
				docWindow.AttachedSheet = sheet;
			sheet.OrderFront (this);
			// The sheet takes the key status once the event that began it has been handled.
			MainLoop.Post (() => {
				if (sheets.ContainsKey (sheet))
					sheet.MakeKeyWindow ();
			});
		}

		public virtual void EndSheet (NSWindow sheet)
		{
			if (sheet == null || !sheets.TryGetValue (sheet, out var onEnded))
				return;
			sheets.Remove (sheet);
			var parent = sheet.ParentWindow;
			if (parent?.AttachedSheet == sheet)
				parent.AttachedSheet = null;
			parent?.RemoveChildWindow (sheet);
			onEnded?.Invoke ();
			// The window the sheet was attached to is the key window again.
			if (parent != null && parent.IsVisible && (KeyWindow == null || KeyWindow == sheet))
				parent.MakeKeyWindow ();
		}

		// The Window menu is not shown here.
		public virtual void ChangeWindowsItem (NSWindow win, string title, bool isFilename) { }

		// An action goes to its target, or with no target along the responder chain: the key window's first responder
		// and its next responders, the window, its controller, the application and its delegate.
		public virtual bool SendAction (Selector theAction, NSObject theTarget, NSObject sender)
		{
			if (theAction == null)
				return false;
			if (theTarget != null)
				return ActionInvoker.TryInvoke (theTarget, theAction.Name, sender);
			foreach (var r in ResponderChain ())
				if (ActionInvoker.TryInvoke (r, theAction.Name, sender))
					return true;
			return false;
		}

		IEnumerable<NSObject> ResponderChain ()
		{
			var w = KeyWindow;
			if (w != null) {
				for (NSResponder r = w.FirstResponder; r != null && r != w; r = r.NextResponder)
					yield return r;
				yield return w;
				if (w.WindowController != null)
					yield return w.WindowController;
			}
			yield return this;
			if (Delegate is NSObject d)
				yield return d;
		}
	}
}
