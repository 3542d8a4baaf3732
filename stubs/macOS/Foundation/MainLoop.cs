// Stand-in for the macOS Foundation framework: the main run loop (queued main-thread actions and due timers), holding only the members this program calls.
// Run executes, on the thread that calls it, the actions posted for the main thread and the timers that come due, until done() is true.
using System;
using System.Collections.Generic;
using System.Runtime.ExceptionServices;
using System.Threading;

namespace Foundation
{
	internal static class MainLoop
	{
		internal sealed class Entry
		{
			internal DateTime Due;
			internal Action Action;
			internal long Order;
		}

		static readonly object gate = new object ();
		static readonly Queue<Action> actions = new Queue<Action> ();
		static readonly List<Entry> timed = new List<Entry> ();
		static Thread mainThread;
		static long order;
		[ThreadStatic] static int standingIn; // this thread runs a main-thread action inline (no loop is left)

		public static bool IsMainThread {
			get {
				var t = mainThread;
				return standingIn > 0 || (t != null && t == Thread.CurrentThread);
			}
		}

		public static void MarkMainThread ()
		{
			lock (gate)
				mainThread = Thread.CurrentThread;
		}

		public static void Run (Func<bool> done)
		{
			lock (gate)
				mainThread = Thread.CurrentThread;
			while (!done ()) {
				Action next = null;
				lock (gate) {
					if (actions.Count > 0) {
						next = actions.Dequeue ();
					} else {
						var now = DateTime.UtcNow;
						Entry first = null;
						foreach (var e in timed)
							if (first == null || e.Due < first.Due || (e.Due == first.Due && e.Order < first.Order))
								first = e;
						if (first != null && first.Due <= now) {
							timed.Remove (first);
							next = first.Action;
						} else {
							var wait = first == null ? TimeSpan.FromMilliseconds (100) : first.Due - now;
							if (wait > TimeSpan.FromMilliseconds (100))
								wait = TimeSpan.FromMilliseconds (100);
							Monitor.Wait (gate, wait);
							continue;
						}
					}
				}
				try {
					next ();
				} catch (Exception ex) {
					Console.Error.WriteLine ("Unhandled exception in a main-loop action: " + ex);
				}
			}
		}

		public static void Post (Action action)
		{
			if (action == null)
				return;
			lock (gate) {
				actions.Enqueue (action);
				Monitor.PulseAll (gate);
			}
		}

		internal static Entry Schedule (DateTime due, Action action)
		{
			var e = new Entry { Due = due, Action = action };
			lock (gate) {
				e.Order = ++order;
				timed.Add (e);
				Monitor.PulseAll (gate);
			}
			return e;
		}

		internal static void Cancel (Entry e)
		{
			if (e == null)
				return;
			lock (gate)
				timed.Remove (e);
		}

		// Inline on the main thread (or when no thread is the main thread yet: no loop would ever run it);
		// from another thread, queued and waited for; an exception it throws reaches the caller.
		public static void Invoke (Action action)
		{
			if (action == null)
				return;
			if (IsMainThread) {
				action ();
				return;
			}
			// Before a main thread is marked, and once it has ended, no loop is left to wait for: this thread is the
			// main thread while the action runs, as the action expects.
			var main = mainThread;
			if (main == null || !main.IsAlive) {
				standingIn++;
				try {
					action ();
				} finally {
					standingIn--;
				}
				return;
			}
			ExceptionDispatchInfo error = null;
			using (var finished = new ManualResetEventSlim (false)) {
				Post (() => {
					try {
						action ();
					} catch (Exception ex) {
						error = ExceptionDispatchInfo.Capture (ex);
					} finally {
						finished.Set ();
					}
				});
				finished.Wait ();
			}
			error?.Throw ();
		}

		// The application has ended: what it left queued or scheduled ends with it, as with its process on a Mac.
		public static void Clear ()
		{
			lock (gate) {
				actions.Clear ();
				timed.Clear ();
			}
		}

		public static void Wake ()
		{
			lock (gate)
				Monitor.PulseAll (gate);
		}
	}
}
