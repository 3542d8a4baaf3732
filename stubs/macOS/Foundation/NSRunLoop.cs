// Stand-in for the macOS Foundation framework: NSRunLoop (the main loop's run loop; a worker thread's own loop has no sources, timers fire on the main loop), holding only the members this program calls.
using System;
using System.Threading;

namespace Foundation
{
	public enum NSRunLoopMode
	{
		ModalPanel,
		EventTracking,
	}

	public class NSRunLoop : NSObject
	{
		static readonly NSRunLoop main = new NSRunLoop (true);
		static readonly ThreadLocal<NSRunLoop> current = new ThreadLocal<NSRunLoop> (() => new NSRunLoop (false));

		readonly bool isMain;
		volatile bool stopped;

		NSRunLoop (bool isMain) { this.isMain = isMain; }

		public static NSRunLoop Main => main;

		public static NSRunLoop Current => MainLoop.IsMainThread ? main : current.Value;

		public void AddTimer (NSTimer timer, NSRunLoopMode forMode)
		{
			timer?.Schedule ();
		}

		// On the main loop: runs it until Stop. On a worker thread the loop has no input sources of its own
		// (its timers fire on the main loop), so it returns at once.
		public void Run ()
		{
			if (!isMain || !MainLoop.IsMainThread)
				return;
			stopped = false;
			MainLoop.Run (() => stopped);
		}

		// Runs the loop until the date or Stop. A worker thread's loop has no sources of its own, so it
		// only waits.
		public void RunUntil (NSDate date)
		{
			var until = (DateTime) date;
			stopped = false;
			if (isMain && MainLoop.IsMainThread) {
				MainLoop.Run (() => stopped || DateTime.UtcNow >= until);
				return;
			}
			while (!stopped && DateTime.UtcNow < until)
				Thread.Sleep (10);
		}

		public void Stop ()
		{
			stopped = true;
			MainLoop.Wake ();
		}
	}
}
