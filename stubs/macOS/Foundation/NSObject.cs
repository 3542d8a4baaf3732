// Stand-in for the macOS Foundation framework: NSObject, holding only the members this program calls.
using System;

namespace Foundation
{
	public class NSObjectFlag
	{
		public static readonly NSObjectFlag Empty = null;
	}

	[Register ("NSObject", true)]
	public class NSObject : IDisposable
	{
		public NSObject () { }
		public NSObject (IntPtr handle) { Handle = handle; }
		protected NSObject (NSObjectFlag x) { }

		public IntPtr Handle { get; protected set; }

		public void Dispose ()
		{
			Dispose (true);
			GC.SuppressFinalize (this);
		}

		protected virtual void Dispose (bool disposing) { }
	}
}
