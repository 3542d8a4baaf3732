// Stand-in for the macOS Foundation framework: NSRange (location and length), holding only the members this program calls.
using System;

namespace Foundation
{
	public struct NSRange : IEquatable<NSRange>
	{
		public static readonly nint NotFound = nint.MaxValue;

		public nint Location;
		public nint Length;

		public NSRange (nint start, nint len)
		{
			Location = start;
			Length = len;
		}

		public bool Equals (NSRange other) => other.Location == Location && other.Length == Length;
		public override bool Equals (object obj) => obj is NSRange r && Equals (r);
		public override int GetHashCode () => HashCode.Combine (Location, Length);
		public override string ToString () => $"[Location={Location}, Length={Length}]";
	}
}
