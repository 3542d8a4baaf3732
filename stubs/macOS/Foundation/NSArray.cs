// Stand-in for the macOS Foundation framework: NSArray (an immutable list of NSObjects), holding only the members this program calls.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Foundation
{
	public class NSArray : NSObject, IEnumerable<NSObject>
	{
		readonly List<NSObject> items;

		public NSArray () { items = new List<NSObject> (); }

		internal NSArray (IEnumerable<NSObject> items) { this.items = items.ToList (); }

		internal IReadOnlyList<NSObject> Items => items;

		public static NSArray FromStrings (params string [] items) => new NSArray (items.Select (s => (NSObject) new NSString (s)));

		public static NSArray FromNSObjects (params NSObject [] items) => new NSArray (items);

		// A native CFArray/NSArray pointer; none comes from the host here.
		public static T [] ArrayFromHandle<T> (IntPtr handle) where T : NSObject => null;

		public nuint Count => (nuint) items.Count;

		public IntPtr ValueAt (nuint idx) => items [(int) idx]?.Handle ?? IntPtr.Zero;

		public T GetItem<T> (nuint index) where T : NSObject => items [(int) index] as T;

		public IEnumerator<NSObject> GetEnumerator () => items.GetEnumerator ();
		IEnumerator IEnumerable.GetEnumerator () => GetEnumerator ();

		public override string Description => "(" + string.Join (", ", items) + ")";
	}
}
