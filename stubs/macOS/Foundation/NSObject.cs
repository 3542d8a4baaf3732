// Stand-in for the macOS Foundation framework: NSObject (handle, main-thread calls, selectors, key-value storage), holding only the members this program calls.
using System;
using System.Collections.Generic;
using System.Threading;
using ObjCRuntime;

namespace Foundation
{
	public class NSObjectFlag
	{
	}

	[Register ("NSObject", true)]
	public class NSObject : IDisposable
	{
		static long lastHandle;
		Dictionary<string, NSObject> values;

		[Export ("init")]
		public NSObject () { Handle = NewHandle (); }
		public NSObject (IntPtr handle) { Handle = handle; }
		protected NSObject (NSObjectFlag x) { Handle = NewHandle (); }

		internal static IntPtr NewHandle () => new IntPtr (Interlocked.Increment (ref lastHandle));

		public IntPtr Handle { get; protected set; }

		// True for the framework's own classes, false for the program's subclasses of them.
		protected internal bool IsDirectBinding {
			get => directBinding ?? GetType ().Assembly == typeof (NSObject).Assembly;
			set => directBinding = value;
		}
		bool? directBinding;

		public virtual Class Class => new Class (GetType ());

		public virtual string Description => GetType ().Name;

		public void BeginInvokeOnMainThread (Action action) => MainLoop.Post (action);

		public void InvokeOnMainThread (Action action) => MainLoop.Invoke (action);

		sealed class Perform
		{
			internal NSObject Target, Argument;
			internal string Selector;
			internal MainLoop.Entry Entry;
		}

		static readonly List<Perform> performs = new List<Perform> ();

		// Sent on the main loop after the delay, unless CancelPreviousPerformRequest takes it back first.
		public virtual void PerformSelector (Selector aSelector, NSObject anArgument, double delay)
		{
			var p = new Perform { Target = this, Argument = anArgument, Selector = aSelector.Name };
			lock (performs) {
				p.Entry = MainLoop.Schedule (DateTime.UtcNow + TimeSpan.FromSeconds (Math.Max (0, delay)), () => {
					lock (performs)
						performs.Remove (p);
					aSelector.Send (this, anArgument);
				});
				performs.Add (p);
			}
		}

		public static void CancelPreviousPerformRequest (NSObject aTarget, Selector selector, NSObject argument)
		{
			lock (performs) {
				foreach (var p in performs.FindAll (p => p.Target == aTarget && p.Selector == selector?.Name && Equals (p.Argument, argument))) {
					MainLoop.Cancel (p.Entry);
					performs.Remove (p);
				}
			}
		}

		public virtual bool IsEqual (NSObject anObject) => Equals (anObject);

		public virtual NSObject Copy ()
		{
			var copy = (NSObject) MemberwiseClone ();
			copy.Handle = NewHandle ();
			if (values != null)
				copy.values = new Dictionary<string, NSObject> (values);
			return copy;
		}

		public virtual NSObject MutableCopy () => Copy ();

		public virtual NSObject ValueForKey (NSString key)
		{
			if (key == null || values == null)
				return null;
			values.TryGetValue (key.ToString (), out var v);
			return v;
		}

		public virtual void SetValueForKey (NSObject value, NSString key)
		{
			if (key == null)
				return;
			values ??= new Dictionary<string, NSObject> ();
			values [key.ToString ()] = value;
		}

		public override string ToString () => Description;

		public void Dispose ()
		{
			Dispose (true);
			GC.SuppressFinalize (this);
		}

		protected virtual void Dispose (bool disposing) { }
	}
}
