// Stand-in for the macOS Foundation framework: NSIndexSet (a sorted set of indexes), holding only the members this program calls.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Foundation
{
	public class NSIndexSet : NSObject, IEnumerable<nuint>
	{
		private protected readonly SortedSet<nuint> set = new SortedSet<nuint> ();

		public NSIndexSet () { }

		public NSIndexSet (nint value)
		{
			if (value >= 0)
				set.Add ((nuint) value);
		}

		public NSIndexSet (nuint value) { set.Add (value); }

		public NSIndexSet (int value) : this ((nint) value) { }

		public static NSIndexSet FromIndex (nint idx) => new NSIndexSet (idx);

		public static NSIndexSet FromArray (int [] items)
		{
			var s = new NSIndexSet ();
			foreach (var i in items ?? Array.Empty<int> ())
				if (i >= 0)
					s.set.Add ((nuint) i);
			return s;
		}

		public nuint Count => (nuint) set.Count;

		public nuint FirstIndex => set.Count == 0 ? (nuint) nint.MaxValue : set.Min;

		public nuint LastIndex => set.Count == 0 ? (nuint) nint.MaxValue : set.Max;

		public bool Contains (nuint index) => set.Contains (index);

		public nuint [] ToArray () => set.ToArray ();

		public IEnumerator<nuint> GetEnumerator () => set.GetEnumerator ();
		IEnumerator IEnumerable.GetEnumerator () => GetEnumerator ();

		public override bool Equals (object obj) => obj is NSIndexSet o && o.set.SetEquals (set);
		public override int GetHashCode () => set.Count;
	}
}
