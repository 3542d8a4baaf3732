// Stand-in for the macOS Foundation framework: NSSet (an unordered set of NSObjects), holding only the members this program calls.
using System.Collections.Generic;
using System.Linq;

namespace Foundation
{
	public class NSSet : NSObject
	{
		readonly HashSet<NSObject> items = new HashSet<NSObject> ();

		public NSSet () { }

		public NSSet (params NSObject [] objs)
		{
			foreach (var o in objs)
				if (o != null)
					items.Add (o);
		}

		public nuint Count => (nuint) items.Count;

		public T [] ToArray<T> () where T : NSObject => items.OfType<T> ().ToArray ();
	}
}
