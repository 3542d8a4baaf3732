// Stand-in for the macOS Foundation framework: NSAttributedString and NSMutableAttributedString (text with an attribute dictionary per character), holding only the members this program calls.
using System;
using System.Collections.Generic;
using System.Text;

namespace Foundation
{
	public partial class NSAttributedString : NSObject
	{
		public static readonly NSString FontAttributeName = new NSString ("NSFont");
		public static readonly NSString ForegroundColorAttributeName = new NSString ("NSColor");
		public static readonly NSString ParagraphStyleAttributeName = new NSString ("NSParagraphStyle");
		public static readonly NSString StrokeWidthAttributeName = new NSString ("NSStrokeWidth");
		public static readonly NSString UnderlineStyleAttributeName = new NSString ("NSUnderline");

		private protected readonly StringBuilder text = new StringBuilder ();
		// One attribute dictionary per character; neighbours share one instance until changed.
		internal readonly List<NSDictionary> attrs = new List<NSDictionary> ();

		public NSAttributedString () { }

		public NSAttributedString (string str) : this (str, (NSDictionary) null) { }

		public NSAttributedString (string str, NSDictionary attributes)
		{
			if (str == null)
				throw new ArgumentNullException (nameof (str));
			var a = Snapshot (attributes);
			text.Append (str);
			for (int i = 0; i < str.Length; i++)
				attrs.Add (a);
		}

		private protected static NSDictionary Snapshot (NSDictionary attributes)
		{
			var d = new NSDictionary ();
			if (attributes != null)
				foreach (var p in attributes)
					d.Set (p.Key, p.Value);
			return d;
		}

		public string Value => text.ToString ();

		public nint Length => text.Length;

		public NSDictionary GetAttributes (nint location, out NSRange effectiveRange)
		{
			if (location < 0 || location >= text.Length)
				throw new ArgumentOutOfRangeException (nameof (location));
			var a = attrs [(int) location];
			int start = (int) location, end = (int) location;
			while (start > 0 && attrs [start - 1] == a)
				start--;
			while (end + 1 < attrs.Count && attrs [end + 1] == a)
				end++;
			effectiveRange = new NSRange (start, end - start + 1);
			return a;
		}

		public override bool Equals (object obj)
		{
			if (obj is not NSAttributedString o || o.Value != Value)
				return false;
			for (int i = 0; i < attrs.Count; i++)
				if (!SameAttributes (attrs [i], o.attrs [i]))
					return false;
			return true;
		}

		static bool SameAttributes (NSDictionary a, NSDictionary b)
		{
			if (a == b)
				return true;
			if (a.Count != b.Count)
				return false;
			foreach (var p in a)
				if (!Equals (b.ObjectForKey (p.Key), p.Value))
					return false;
			return true;
		}

		public override int GetHashCode () => Value.GetHashCode ();
		public override string Description => Value;
		public override string ToString () => Value;
	}

	public class NSMutableAttributedString : NSAttributedString
	{
		public NSMutableAttributedString () { }
		public NSMutableAttributedString (string str) : base (str) { }
		public NSMutableAttributedString (string str, NSDictionary attributes) : base (str, attributes) { }

		public NSMutableAttributedString (NSAttributedString other)
		{
			Append (other);
		}

		public void SetString (string str)
		{
			var a = attrs.Count > 0 ? attrs [0] : new NSDictionary ();
			text.Clear ().Append (str ?? throw new ArgumentNullException (nameof (str)));
			attrs.Clear ();
			for (int i = 0; i < str.Length; i++)
				attrs.Add (a);
		}

		// Groups changes (macOS then fixes attributes once); here every change is already complete.
		public void BeginEditing () { }
		public void EndEditing () { }

		void Check (NSRange range)
		{
			if (range.Location < 0 || range.Length < 0 || range.Location + range.Length > text.Length)
				throw new ArgumentOutOfRangeException (nameof (range), $"{range} out of bounds; string length {text.Length}");
		}

		// Changes the attributes of each run inside range with change.
		void Edit (NSRange range, Action<NSDictionary> change)
		{
			Check (range);
			var done = new Dictionary<NSDictionary, NSDictionary> ();
			for (int i = (int) range.Location; i < range.Location + range.Length; i++) {
				if (!done.TryGetValue (attrs [i], out var changed)) {
					changed = Snapshot (attrs [i]);
					change (changed);
					done [attrs [i]] = changed;
				}
				attrs [i] = changed;
			}
		}

		public void AddAttribute (NSString attributeName, NSObject value, NSRange range)
		{
			Edit (range, d => d.Set (attributeName, value));
		}

		public void RemoveAttribute (string name, NSRange range)
		{
			var key = new NSString (name);
			Edit (range, d => d.Unset (key));
		}

		public void Append (NSAttributedString attrString)
		{
			if (attrString == null)
				throw new ArgumentNullException (nameof (attrString));
			text.Append (attrString.Value);
			attrs.AddRange (attrString.attrs);
		}

		// Substitutes fonts for characters the font cannot show; every font here shows every character.
		public void FixFontAttributeInRange (NSRange range)
		{
			Check (range);
		}
	}
}
