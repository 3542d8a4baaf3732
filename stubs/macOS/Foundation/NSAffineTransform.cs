// Stand-in for the macOS Foundation framework: NSAffineTransform (a 2-D transform matrix; applying it to the drawing context draws nothing here), holding only the members this program calls.
using System;
using CoreGraphics;

namespace Foundation
{
	public class NSAffineTransform : NSObject
	{
		// x' = m11*x + m21*y + tX, y' = m12*x + m22*y + tY
		double m11 = 1, m12, m21, m22 = 1, tX, tY;

		public NSAffineTransform () { }

		// Prepends a translation (it applies before the current transform).
		public void Translate (nfloat deltaX, nfloat deltaY)
		{
			tX += m11 * deltaX + m21 * deltaY;
			tY += m12 * deltaX + m22 * deltaY;
		}

		public void RotateByDegrees (nfloat angle)
		{
			var r = (double) angle * Math.PI / 180;
			double c = Math.Cos (r), s = Math.Sin (r);
			double a = m11, b = m12, cc = m21, d = m22;
			m11 = c * a + s * cc;
			m12 = c * b + s * d;
			m21 = -s * a + c * cc;
			m22 = -s * b + c * d;
		}

		public CGPoint TransformPoint (CGPoint aPoint)
		{
			return new CGPoint (m11 * aPoint.X + m21 * aPoint.Y + tX, m12 * aPoint.X + m22 * aPoint.Y + tY);
		}

		// Multiplies the current graphics context's transform; drawing is not rebuilt here.
		public void Concat () { }
	}
}
