// Stand-in for the macOS Foundation framework: NSNumber (a boxed integer, real or boolean, equal by value), holding only the members this program calls.
using System;
using System.Globalization;

namespace Foundation
{
	public class NSNumber : NSObject, IComparable<NSNumber>
	{
		readonly long l;
		readonly double d;

		public NSNumber (int value) : this ((long) value) { }
		public NSNumber (long value) { l = value; d = value; IsInteger = true; }
		public NSNumber (double value) { d = value; l = (long) value; }
		public NSNumber (float value) : this ((double) value) { }
		public NSNumber (bool value) { l = value ? 1 : 0; d = l; IsInteger = true; IsBoolean = true; }

		internal bool IsInteger { get; }
		internal bool IsBoolean { get; }

		public static NSNumber FromInt32 (int value) => new NSNumber (value);
		public static NSNumber FromBoolean (bool value) => new NSNumber (value);
		public static NSNumber FromDouble (double value) => new NSNumber (value);

		public int Int32Value => (int) l;
		public long Int64Value => l;
		public nint NIntValue => (nint) l;
		public double DoubleValue => d;
		public float FloatValue => (float) d;
		public bool BoolValue => IsInteger ? l != 0 : d != 0;
		public string StringValue => IsInteger ? l.ToString (CultureInfo.InvariantCulture) : d.ToString (CultureInfo.InvariantCulture);

		public int CompareTo (NSNumber other) => other == null ? 1 : (IsInteger && other.IsInteger ? l.CompareTo (other.l) : d.CompareTo (other.d));

		public override bool Equals (object obj) => obj is NSNumber n && CompareTo (n) == 0;
		public override int GetHashCode () => d.GetHashCode ();
		public override bool IsEqual (NSObject anObject) => Equals (anObject);
		public override string Description => StringValue;
		public override NSObject Copy () => this;
	}
}
