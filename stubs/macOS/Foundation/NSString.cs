// Stand-in for the macOS Foundation framework: NSString (an immutable .NET string; encoding work through System.Text), holding only the members this program calls.
using System;
using System.Text;

namespace Foundation
{
	public enum NSStringEncoding : ulong
	{
		UTF8 = 4,
	}

	public class NSString : NSObject
	{
		public static readonly NSString Empty = new NSString (string.Empty);

		readonly string value;

		public NSString () : this (string.Empty) { }
		public NSString (string str) { value = str ?? throw new ArgumentNullException (nameof (str)); }

		public nint Length => value.Length;

		public static explicit operator NSString (string str) => str == null ? null : new NSString (str);
		public static implicit operator string (NSString str) => str?.value;

		public static bool operator == (NSString a, NSString b) => ReferenceEquals (a, b) || (a is not null && b is not null && a.value == b.value);
		public static bool operator != (NSString a, NSString b) => !(a == b);

		// A native NSString pointer; none comes from the host here.
		public static string FromHandle (IntPtr handle) => null;

		public static NSString FromData (NSData data, NSStringEncoding encoding)
		{
			if (data == null)
				return null;
			try {
				return new NSString (GetEncoding (encoding).GetString (data.ToArray ()));
			} catch (DecoderFallbackException) {
				return null;
			}
		}

		internal static Encoding GetEncoding (NSStringEncoding encoding)
		{
			return new UTF8Encoding (false, true);
		}

		public override bool IsEqual (NSObject anObject) => anObject is NSString s && s.value == value;
		public override bool Equals (object obj) => obj is NSString s && s.value == value;
		public override int GetHashCode () => value.GetHashCode ();
		public override string Description => value;
		public override string ToString () => value;
		public override NSObject Copy () => this;
		public override NSObject MutableCopy () => new NSString (value);
	}
}
