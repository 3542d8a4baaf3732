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

		NSTimer (double seconds, bool repeats, Action<NSTimer> fire)
		{
			TimeInterval = seconds < 0.0001 ? 0.0001 : seconds;
			Repeats = repeats;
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
			var timer = new NSTimer (seconds, repeats, t => selector.Send (target, t));
			timer.UserInfo = userInfo;
			return timer.Schedule ();
		}

		public double TimeInterval { get; }
		public bool Repeats { get; }
		public NSObject UserInfo { get; private set; }
		public bool IsValid => valid;

		internal bool Scheduled {
			get { lock (sync) return entry != null; }
		}

		internal NSTimer Schedule ()
		{
			lock (sync) {
				if (valid && entry == null)
					entry = MainLoop.Schedule (DateTime.UtcNow + TimeSpan.FromSeconds (TimeInterval), Tick);
			}
			return this;
		}

		void Tick ()
		{
			lock (sync) {
				if (!valid)
					return;
				if (Repeats)
					entry = MainLoop.Schedule (DateTime.UtcNow + TimeSpan.FromSeconds (TimeInterval), Tick);
				else {
					entry = null;
					valid = false;
				}
			}
			fire?.Invoke (this);
		}

		public void Fire ()
		{
			if (!valid)
				return;
			if (!Repeats)
				Invalidate ();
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

		protected override void Dispose (bool disposing)
		{
			base.Dispose (disposing);
		}
	}
}
