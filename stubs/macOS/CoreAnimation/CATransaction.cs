// Stand-in for the macOS CoreAnimation framework: CATransaction, CAMediaTimingFunction, holding only the members this program calls.
// Transactions nest per thread and keep their settings; animations end at once, so a transaction's
// completion block runs when the outermost transaction commits.
using System;
using System.Collections.Generic;
using Foundation;

namespace CoreAnimation
{
	public class CAMediaTimingFunction : NSObject
	{
		public static readonly NSString EaseInEaseOut = new NSString ("easeInEaseOut");

		CAMediaTimingFunction () { }

		public static CAMediaTimingFunction FromName (NSString name)
		{
			if (name == null)
				throw new ArgumentNullException (nameof (name));
			return new CAMediaTimingFunction ();
		}
	}

	public static class CATransaction
	{
		sealed class Frame
		{
			public double Duration = 0.25;
			public CAMediaTimingFunction TimingFunction;
			public Action Completion;
		}

		[ThreadStatic] static Stack<Frame> frames;
		[ThreadStatic] static List<Action> pending;

		// Outside Begin/Commit the settings go to an implicit transaction that ends at once.
		static Frame Current => frames != null && frames.Count > 0 ? frames.Peek () : new Frame ();

		public static double AnimationDuration {
			get => Current.Duration;
			set => Current.Duration = value;
		}

		public static CAMediaTimingFunction AnimationTimingFunction {
			get => Current.TimingFunction;
			set => Current.TimingFunction = value;
		}

		public static Action CompletionBlock {
			get => Current.Completion;
			set => Current.Completion = value;
		}

		public static void Begin ()
		{
			frames ??= new Stack<Frame> ();
			frames.Push (new Frame ());
		}

		public static void Commit ()
		{
			if (frames == null || frames.Count == 0)
				return;
			var frame = frames.Pop ();
			if (frame.Completion != null)
				(pending ??= new List<Action> ()).Add (frame.Completion);
			if (frames.Count == 0)
				Flush ();
		}

		// Runs the completion blocks of committed transactions; inside an open transaction they wait for it.
		public static void Flush ()
		{
			if (pending == null || (frames != null && frames.Count > 0))
				return;
			var run = pending;
			pending = null;
			foreach (var action in run)
				action ();
		}
	}
}
