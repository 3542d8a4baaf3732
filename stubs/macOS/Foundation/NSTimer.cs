// Stand-in for the macOS Foundation framework: NSTimer (scheduled timers firing on the main loop, repeating ones re-armed until Invalidate), holding only the members this program calls.
using System;
using ObjCRuntime;

namespace Foundation
{
	public class NSTimer : NSObject
	{
		readonly Action<NSTimer> fire;
		readonly object sync = new object ();
		MainLoop.Entry entry;
		bool valid = true;

		readonly double interval;
		readonly bool repeats;

		NSTimer (double seconds, bool repeats, Action<NSTimer> fire)
		{
			interval = seconds < 0.0001 ? 0.0001 : seconds;
			this.repeats = repeats;
			this.fire = fire;
		}

		public static NSTimer CreateScheduledTimer (double seconds, Action<NSTimer> block)
		{
			return new NSTimer (seconds, false, block).Schedule ();
		}

		public static NSTimer CreateRepeatingScheduledTimer (double seconds, Action<NSTimer> block)
		{
			return new NSTimer (seconds, true, block).Schedule ();
		}

		public static NSTimer CreateScheduledTimer (double seconds, NSObject target, Selector selector, NSObject userInfo, bool repeats)
		{
			return new NSTimer (seconds, repeats, t => selector.Send (target, t)).Schedule ();
		}

		internal NSTimer Schedule ()
		{
			lock (sync) {
				if (valid && entry == null)
					entry = MainLoop.Schedule (DateTime.UtcNow + TimeSpan.FromSeconds (interval), Tick);
			}
			return this;
		}

		void Tick ()
		{
			lock (sync) {
				if (!valid)
					return;
				if (repeats)
					entry = MainLoop.Schedule (DateTime.UtcNow + TimeSpan.FromSeconds (interval), Tick);
				else {
					entry = null;
					valid = false;
				}
			}
			fire?.Invoke (this);
		}

		public void Invalidate ()
		{
			MainLoop.Entry e;
			lock (sync) {
				valid = false;
				e = entry;
				entry = null;
			}
			MainLoop.Cancel (e);
		}
	}
}
