// Stand-in for the macOS CoreGraphics framework: CGPoint, CGSize, CGRect, holding only the members this program calls.
// Geometry computes for real.
using System;

namespace CoreGraphics
{
	public struct CGPoint : IEquatable<CGPoint>
	{
		public static readonly CGPoint Empty;

		public nfloat X { get; set; }
		public nfloat Y { get; set; }

		public CGPoint (nfloat x, nfloat y) { X = x; Y = y; }
		public CGPoint (double x, double y) { X = (nfloat) x; Y = (nfloat) y; }

		public bool IsEmpty => X == 0 && Y == 0;

		public static bool operator == (CGPoint a, CGPoint b) => a.X == b.X && a.Y == b.Y;
		public static bool operator != (CGPoint a, CGPoint b) => !(a == b);
		public bool Equals (CGPoint other) => this == other;
		public override bool Equals (object obj) => obj is CGPoint p && this == p;
		public override int GetHashCode () => HashCode.Combine (X, Y);
		public override string ToString () => $"{{X={X}, Y={Y}}}";
	}

	public struct CGSize : IEquatable<CGSize>
	{
		public static readonly CGSize Empty;

		public nfloat Width { get; set; }
		public nfloat Height { get; set; }

		public CGSize (nfloat width, nfloat height) { Width = width; Height = height; }
		public CGSize (double width, double height) { Width = (nfloat) width; Height = (nfloat) height; }

		public bool IsEmpty => Width == 0 && Height == 0;

		// Whole numbers, cut toward zero.
		public CGSize ToSize () => new CGSize ((int) Width, (int) Height);

		public static bool operator == (CGSize a, CGSize b) => a.Width == b.Width && a.Height == b.Height;
		public static bool operator != (CGSize a, CGSize b) => !(a == b);
		public bool Equals (CGSize other) => this == other;
		public override bool Equals (object obj) => obj is CGSize s && this == s;
		public override int GetHashCode () => HashCode.Combine (Width, Height);
		public override string ToString () => $"{{Width={Width}, Height={Height}}}";
	}

	public struct CGRect : IEquatable<CGRect>
	{
		public static readonly CGRect Empty;

		CGPoint location;
		CGSize size;

		public CGRect (CGPoint location, CGSize size) { this.location = location; this.size = size; }
		public CGRect (nfloat x, nfloat y, nfloat width, nfloat height) : this (new CGPoint (x, y), new CGSize (width, height)) { }
		public CGRect (double x, double y, double width, double height) : this (new CGPoint (x, y), new CGSize (width, height)) { }

		public CGPoint Location { get => location; set => location = value; }
		public CGSize Size { get => size; set => size = value; }
		public nfloat X { get => location.X; set => location.X = value; }
		public nfloat Y { get => location.Y; set => location.Y = value; }
		public nfloat Width { get => size.Width; set => size.Width = value; }
		public nfloat Height { get => size.Height; set => size.Height = value; }
		public nfloat Left => X;
		public nfloat Top => Y;
		public nfloat Right => X + Width;
		public nfloat Bottom => Y + Height;
		public bool IsEmpty => Width <= 0 || Height <= 0;

		public nfloat GetMidX () => X + Width / 2;
		public nfloat GetMidY () => Y + Height / 2;

		public bool Contains (CGPoint p) => p.X >= X && p.X < Right && p.Y >= Y && p.Y < Bottom;
		public bool Contains (CGRect r) => r.X >= X && r.Right <= Right && r.Y >= Y && r.Bottom <= Bottom;
		public bool IntersectsWith (CGRect r) => r.X < Right && X < r.Right && r.Y < Bottom && Y < r.Bottom;

		public static CGRect Intersect (CGRect a, CGRect b)
		{
			if (!a.IntersectsWith (b))
				return Empty;
			nfloat x = a.X > b.X ? a.X : b.X, y = a.Y > b.Y ? a.Y : b.Y;
			nfloat r = a.Right < b.Right ? a.Right : b.Right, t = a.Bottom < b.Bottom ? a.Bottom : b.Bottom;
			return new CGRect (x, y, r - x, t - y);
		}

		public static CGRect Union (CGRect a, CGRect b)
		{
			nfloat x = a.X < b.X ? a.X : b.X, y = a.Y < b.Y ? a.Y : b.Y;
			nfloat r = a.Right > b.Right ? a.Right : b.Right, t = a.Bottom > b.Bottom ? a.Bottom : b.Bottom;
			return new CGRect (x, y, r - x, t - y);
		}

		public CGRect Inset (nfloat dx, nfloat dy) => new CGRect (X + dx, Y + dy, Width - 2 * dx, Height - 2 * dy);
		public void Offset (nfloat dx, nfloat dy) { X += dx; Y += dy; }

		public static bool operator == (CGRect a, CGRect b) => a.location == b.location && a.size == b.size;
		public static bool operator != (CGRect a, CGRect b) => !(a == b);
		public bool Equals (CGRect other) => this == other;
		public override bool Equals (object obj) => obj is CGRect r && this == r;
		public override int GetHashCode () => HashCode.Combine (location, size);
		public override string ToString () => $"{{X={X},Y={Y},Width={Width},Height={Height}}}";
	}
}
