// Stand-in for the macOS Foundation framework: NSObject (handle, main-thread calls, selectors, key-value storage), holding only the members this program calls.
using System;
using System.Collections.Generic;
using System.Threading;
using ObjCRuntime;

namespace Foundation
{
	public class NSObjectFlag
	{
		public static readonly NSObjectFlag Empty = null;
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
		public NSObject (NSCoder coder) { Handle = NewHandle (); }

		internal static IntPtr NewHandle () => new IntPtr (Interlocked.Increment (ref lastHandle));

		public IntPtr Handle { get; protected set; }

		public virtual Class Class => new Class (GetType ());

		public virtual string Description => GetType ().Name;

		public void BeginInvokeOnMainThread (Action action) => MainLoop.Post (action);

		public void InvokeOnMainThread (Action action) => MainLoop.Invoke (action);

		public void BeginInvokeOnMainThread (Selector sel, NSObject obj) => MainLoop.Post (() => sel.Send (this, obj));

		public void InvokeOnMainThread (Selector sel, NSObject obj) => MainLoop.Invoke (() => sel.Send (this, obj));

		public virtual void PerformSelector (Selector aSelector, NSObject anArgument, double delay)
		{
			MainLoop.Post (() => aSelector.Send (this, anArgument), TimeSpan.FromSeconds (delay));
		}

		public virtual bool IsEqual (NSObject anObject) => Equals (anObject);

		public virtual NSObject Copy () => (NSObject) MemberwiseClone ();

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
