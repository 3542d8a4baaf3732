// Stand-in for the macOS Foundation framework: NSThread (a .NET thread running a selector of its target; IsMain is the main loop's thread), holding only the members this program calls.
using System;
using System.Threading;
using ObjCRuntime;

namespace Foundation
{
	public class NSThread : NSObject
	{
		readonly NSObject target;
		readonly Selector selector;
		readonly NSObject argument;
		Thread thread;
		volatile bool cancelled;
		static readonly ThreadLocal<NSThread> current = new ThreadLocal<NSThread> (() => new NSThread (null, null, null));

		public NSThread (NSObject target, Selector selector, NSObject argument)
		{
			this.target = target;
			this.selector = selector;
			this.argument = argument;
		}

		public static bool IsMain => MainLoop.IsMainThread;

		public static NSThread Current => current.Value;

		public bool IsCancelled => cancelled;

		public static void SleepFor (double timeInterval)
		{
			if (timeInterval > 0)
				Thread.Sleep (TimeSpan.FromSeconds (timeInterval));
		}

		public void Start ()
		{
			if (thread != null)
				return;
			thread = new Thread (() => {
				current.Value = this;
				selector?.Send (target, argument);
			});
			thread.IsBackground = true;
			thread.Start ();
		}

		// As on macOS this only sets a mark for the thread's own code to read.
		public void Cancel () { cancelled = true; }
	}
}
