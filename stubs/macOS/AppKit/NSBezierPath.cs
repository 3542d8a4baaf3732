// Stand-in for the macOS AppKit framework: NSBezierPath, holding only the members this program calls.
// A path keeps its points, so its bounds are known; filling, stroking and clipping draw nothing.
using System;
using System.Collections.Generic;
using CoreGraphics;
using Foundation;

namespace AppKit
{
	[Register ("NSBezierPath", true)]
	public class NSBezierPath : NSObject
	{
		readonly List<CGPoint> points = new List<CGPoint> ();
		CGPoint current;

		public NSBezierPath () { }

		public virtual nfloat LineWidth { get; set; } = 1;
		public virtual nfloat Flatness { get; set; } = (nfloat) 0.6;
		public virtual NSWindingRule WindingRule { get; set; }
		public virtual NSLineCapStyle LineCapStyle { get; set; }
		public virtual NSLineJoinStyle LineJoinStyle { get; set; }

		public virtual CGRect Bounds {
			get {
				if (points.Count == 0)
					return CGRect.Empty;
				double x0 = double.MaxValue, y0 = double.MaxValue, x1 = double.MinValue, y1 = double.MinValue;
				foreach (var p in points) {
					x0 = Math.Min (x0, p.X); y0 = Math.Min (y0, p.Y);
					x1 = Math.Max (x1, p.X); y1 = Math.Max (y1, p.Y);
				}
				return new CGRect (x0, y0, x1 - x0, y1 - y0);
			}
		}

		void Add (CGPoint p)
		{
			points.Add (p);
			current = p;
		}

		public static NSBezierPath FromRect (CGRect rect)
		{
			var path = new NSBezierPath ();
			path.AppendPathWithRect (rect);
			return path;
		}

		public static NSBezierPath FromRoundedRect (CGRect rect, nfloat xRadius, nfloat yRadius)
		{
			var path = new NSBezierPath ();
			path.AppendPathWithRoundedRect (rect, xRadius, yRadius);
			return path;
		}

		public static void FillRect (CGRect rect) { }
		public static void StrokeRect (CGRect rect) { }
		public static void StrokeLine (CGPoint point1, CGPoint point2) { }

		public virtual void MoveTo (CGPoint point) => Add (point);
		public virtual void LineTo (CGPoint point) => Add (point);

		public virtual void CurveTo (CGPoint endPoint, CGPoint controlPoint1, CGPoint controlPoint2)
		{
			var start = current;
			for (int i = 1; i <= 8; i++) {
				double t = i / 8.0, u = 1 - t;
				Add (new CGPoint (u * u * u * start.X + 3 * u * u * t * controlPoint1.X + 3 * u * t * t * controlPoint2.X + t * t * t * endPoint.X,
					u * u * u * start.Y + 3 * u * u * t * controlPoint1.Y + 3 * u * t * t * controlPoint2.Y + t * t * t * endPoint.Y));
			}
		}

		public virtual void ClosePath () { }

		public virtual void AppendPathWithRect (CGRect rect)
		{
			Add (rect.Location);
			Add (new CGPoint (rect.Right, rect.Y));
			Add (new CGPoint (rect.Right, rect.Bottom));
			Add (new CGPoint (rect.X, rect.Bottom));
		}

		public virtual void AppendPathWithRoundedRect (CGRect rect, nfloat xRadius, nfloat yRadius) => AppendPathWithRect (rect);

		public virtual void AppendPathWithOvalInRect (CGRect rect)
		{
			for (int i = 0; i < 16; i++) {
				double a = i * Math.PI / 8;
				Add (new CGPoint (rect.GetMidX () + rect.Width / 2 * Math.Cos (a), rect.GetMidY () + rect.Height / 2 * Math.Sin (a)));
			}
		}

		// Angles in degrees, counter-clockwise unless clockwise is asked.
		public virtual void AppendPathWithArc (CGPoint center, nfloat radius, nfloat startAngle, nfloat endAngle, bool clockwise)
		{
			double a0 = startAngle, a1 = endAngle;
			if (!clockwise && a1 < a0) a1 += 360;
			if (clockwise && a1 > a0) a1 -= 360;
			for (int i = 0; i <= 16; i++) {
				double a = (a0 + (a1 - a0) * i / 16) * Math.PI / 180;
				Add (new CGPoint (center.X + radius * Math.Cos (a), center.Y + radius * Math.Sin (a)));
			}
		}

		public virtual void AppendPathWithArc (CGPoint center, nfloat radius, nfloat startAngle, nfloat endAngle) => AppendPathWithArc (center, radius, startAngle, endAngle, false);

		public virtual void Append (CGPoint [] points)
		{
			foreach (var p in points)
				Add (p);
		}

		public virtual void TransformUsingAffineTransform (NSAffineTransform transform)
		{
			for (int i = 0; i < points.Count; i++)
				points [i] = transform.TransformPoint (points [i]);
			current = transform.TransformPoint (current);
		}

		public virtual void Fill () { }
		public virtual void Stroke () { }
		public virtual void AddClip () { }
		public virtual void SetClip () { }
	}
}
