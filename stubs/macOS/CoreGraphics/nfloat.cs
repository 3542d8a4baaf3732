// Stand-in for the macOS platform type nfloat (CoreGraphics' native float), holding only the members this program calls.
using System.Globalization;

namespace System
{
	public readonly struct nfloat : IComparable, IComparable<nfloat>, IEquatable<nfloat>, IFormattable
	{
		readonly double v;

		public nfloat (double value) { v = value; }

		public static implicit operator nfloat (float value) => new nfloat (value);
		public static implicit operator nfloat (int value) => new nfloat (value);
		public static implicit operator nfloat (long value) => new nfloat (value);
		public static implicit operator nfloat (uint value) => new nfloat (value);
		public static implicit operator nfloat (ulong value) => new nfloat (value);
		public static implicit operator nfloat (nint value) => new nfloat (value);
		public static explicit operator nfloat (double value) => new nfloat (value);
		public static explicit operator nfloat (decimal value) => new nfloat ((double) value);
		public static implicit operator double (nfloat value) => value.v;
		public static explicit operator float (nfloat value) => (float) value.v;
		public static explicit operator int (nfloat value) => (int) value.v;
		public static explicit operator long (nfloat value) => (long) value.v;
		public static explicit operator uint (nfloat value) => (uint) value.v;
		public static explicit operator nint (nfloat value) => (nint) value.v;
		public static explicit operator decimal (nfloat value) => (decimal) value.v;

		public static nfloat operator + (nfloat a) => a;
		public static nfloat operator - (nfloat a) => new nfloat (-a.v);
		public static nfloat operator ++ (nfloat a) => new nfloat (a.v + 1);
		public static nfloat operator -- (nfloat a) => new nfloat (a.v - 1);
		public static nfloat operator + (nfloat a, nfloat b) => new nfloat (a.v + b.v);
		public static nfloat operator - (nfloat a, nfloat b) => new nfloat (a.v - b.v);
		public static nfloat operator * (nfloat a, nfloat b) => new nfloat (a.v * b.v);
		public static nfloat operator / (nfloat a, nfloat b) => new nfloat (a.v / b.v);
		public static nfloat operator % (nfloat a, nfloat b) => new nfloat (a.v % b.v);
		public static bool operator == (nfloat a, nfloat b) => a.v == b.v;
		public static bool operator != (nfloat a, nfloat b) => a.v != b.v;
		public static bool operator < (nfloat a, nfloat b) => a.v < b.v;
		public static bool operator > (nfloat a, nfloat b) => a.v > b.v;
		public static bool operator <= (nfloat a, nfloat b) => a.v <= b.v;
		public static bool operator >= (nfloat a, nfloat b) => a.v >= b.v;

		public int CompareTo (object obj) => obj is nfloat f ? v.CompareTo (f.v) : 1;
		public int CompareTo (nfloat other) => v.CompareTo (other.v);
		public bool Equals (nfloat other) => v.Equals (other.v);
		public override bool Equals (object obj) => obj is nfloat f && v.Equals (f.v);
		public override int GetHashCode () => v.GetHashCode ();
		public override string ToString () => v.ToString (CultureInfo.CurrentCulture);
		public string ToString (string format) => v.ToString (format);
		public string ToString (string format, IFormatProvider provider) => v.ToString (format, provider);
	}
}
