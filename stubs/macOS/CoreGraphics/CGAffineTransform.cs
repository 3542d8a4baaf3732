// Stand-in for the macOS CoreGraphics framework: CGAffineTransform, holding only the members this program calls.
// The matrix computes for real: [xx yx 0; xy yy 0; x0 y0 1], points as row vectors.
using System;

namespace CoreGraphics
{
	public struct CGAffineTransform
	{
		public nfloat xx, yx, xy, yy, x0, y0;

		public CGAffineTransform (nfloat xx, nfloat yx, nfloat xy, nfloat yy, nfloat x0, nfloat y0)
		{
			this.xx = xx; this.yx = yx; this.xy = xy; this.yy = yy; this.x0 = x0; this.y0 = y0;
		}

		public static CGAffineTransform MakeScale (nfloat sx, nfloat sy) => new CGAffineTransform (sx, 0, 0, sy, 0, 0);

		public static CGAffineTransform MakeRotation (nfloat angle)
		{
			var c = (nfloat) Math.Cos (angle);
			var s = (nfloat) Math.Sin (angle);
			return new CGAffineTransform (c, s, -s, c, 0, 0);
		}

		public CGPoint TransformPoint (CGPoint p) => new CGPoint (xx * p.X + xy * p.Y + x0, yx * p.X + yy * p.Y + y0);

		// The smallest rectangle holding the four transformed corners, as CGRectApplyAffineTransform gives.
		public CGRect TransformRect (CGRect r)
		{
			var a = TransformPoint (new CGPoint (r.X, r.Y));
			var b = TransformPoint (new CGPoint (r.Right, r.Y));
			var c = TransformPoint (new CGPoint (r.X, r.Bottom));
			var d = TransformPoint (new CGPoint (r.Right, r.Bottom));
			double minX = Math.Min (Math.Min (a.X, b.X), Math.Min (c.X, d.X));
			double maxX = Math.Max (Math.Max (a.X, b.X), Math.Max (c.X, d.X));
			double minY = Math.Min (Math.Min (a.Y, b.Y), Math.Min (c.Y, d.Y));
			double maxY = Math.Max (Math.Max (a.Y, b.Y), Math.Max (c.Y, d.Y));
			return new CGRect (minX, minY, maxX - minX, maxY - minY);
		}

		public override string ToString () => $"[{xx}, {yx}, {xy}, {yy}, {x0}, {y0}]";
	}
}
