// Stand-in for the macOS Foundation framework: NSDictionary and NSMutableDictionary (a .NET dictionary keyed by value-equal NSObjects; property-list files through System.Xml), holding only the members this program calls.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Foundation
{
	public class NSDictionary : NSObject, IEnumerable<KeyValuePair<NSObject, NSObject>>
	{
		private protected readonly Dictionary<NSObject, NSObject> map = new Dictionary<NSObject, NSObject> ();

		public NSDictionary () { }

		internal IEnumerable<KeyValuePair<NSObject, NSObject>> Pairs => map;

		internal void Set (NSObject key, NSObject value)
		{
			if (key == null)
				throw new ArgumentNullException (nameof (key));
			if (value == null)
				throw new ArgumentNullException (nameof (value));
			map [key] = value;
		}

		internal bool Unset (NSObject key) => key != null && map.Remove (key);

		public static NSDictionary FromObjectsAndKeys (NSObject [] objects, NSObject [] keys)
		{
			if (objects == null || keys == null || objects.Length != keys.Length)
				throw new ArgumentException ("objects and keys must have the same length");
			var d = new NSDictionary ();
			for (int i = 0; i < keys.Length; i++)
				d.Set (keys [i], objects [i]);
			return d;
		}

		public bool WriteToFile (string path, bool useAuxiliaryFile) => PropertyList.WriteFile (this, path, useAuxiliaryFile);

		public nuint Count => (nuint) map.Count;

		public NSObject [] Keys => map.Keys.ToArray ();

		public NSObject [] Values => map.Values.ToArray ();

		public bool ContainsKey (NSObject key) => key != null && map.ContainsKey (key);

		public NSObject ObjectForKey (NSObject key)
		{
			if (key == null)
				return null;
			map.TryGetValue (key, out var v);
			return v;
		}

		public bool TryGetValue (NSObject key, out NSObject value)
		{
			value = ObjectForKey (key);
			return value != null;
		}

		public override NSObject ValueForKey (NSString key) => ObjectForKey (key);

		public NSObject this [NSObject key] => ObjectForKey (key);

		public NSObject this [string key] => ObjectForKey (new NSString (key));

		public IEnumerator<KeyValuePair<NSObject, NSObject>> GetEnumerator () => map.ToList ().GetEnumerator ();
		IEnumerator IEnumerable.GetEnumerator () => GetEnumerator ();

		public override NSObject MutableCopy ()
		{
			var d = new NSMutableDictionary ();
			foreach (var p in map)
				d.map [p.Key] = p.Value;
			return d;
		}

		public override string Description => "{" + string.Join ("; ", map.Select (p => p.Key + " = " + p.Value)) + "}";
	}

	public class NSMutableDictionary : NSDictionary
	{
		public NSMutableDictionary () { }

		public static NSMutableDictionary FromFile (string path) => PropertyList.ReadFile (path, true) as NSMutableDictionary;

		public void Add (NSObject key, NSObject value) => Set (key, value);

		public bool Remove (NSObject key) => Unset (key);

		public override void SetValueForKey (NSObject value, NSString key)
		{
			if (value == null)
				Remove (key);
			else
				Set (key, value);
		}
	}
}
