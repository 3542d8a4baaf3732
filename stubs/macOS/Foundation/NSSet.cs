// Stand-in for the macOS Foundation framework: NSSet (the touches of an event; this host has no touch surface, so the sets are empty), holding only the members this program calls.
using System;

namespace Foundation
{
	public class NSSet : NSObject
	{
		public NSSet () { }

		public nuint Count => 0;

		public T [] ToArray<T> () where T : NSObject => Array.Empty<T> ();
	}
}
