// Stand-in for the macOS Foundation framework: NSNumber (a boxed integer, real or boolean, equal by value), holding only the members this program calls.
using System;
using System.Globalization;

namespace Foundation
{
	public class NSNumber : NSObject
	{
		readonly long l;
		readonly double d;

		public NSNumber (int value) : this ((long) value) { }
		public NSNumber (long value) { l = value; d = value; IsInteger = true; }
		public NSNumber (double value) { d = value; l = (long) value; }
		public NSNumber (bool value) { l = value ? 1 : 0; d = l; IsInteger = true; IsBoolean = true; }

		internal bool IsInteger { get; }
		internal bool IsBoolean { get; }

		public static NSNumber FromInt32 (int value) => new NSNumber (value);
		public static NSNumber FromDouble (double value) => new NSNumber (value);

		public nint NIntValue => (nint) l;

		internal long Int64Value => l;
		internal double DoubleValue => d;
		internal bool BoolValue => IsInteger ? l != 0 : d != 0;

		public override bool Equals (object obj) => obj is NSNumber n && (IsInteger && n.IsInteger ? l == n.l : d == n.d);
		public override int GetHashCode () => d.GetHashCode ();
		public override string Description => IsInteger ? l.ToString (CultureInfo.InvariantCulture) : d.ToString (CultureInfo.InvariantCulture);
	}
}
