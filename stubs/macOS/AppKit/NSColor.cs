// Stand-in for the macOS AppKit framework: NSColor, holding only the members this program calls.
// A colour keeps its components; setting it for drawing does nothing.
using System;
using CoreGraphics;
using Foundation;

namespace AppKit
{
	[Register ("NSColor", true)]
	public class NSColor : NSObject
	{
		readonly nfloat r, g, b, a;
		readonly bool gray;

		NSColor (nfloat r, nfloat g, nfloat b, nfloat a, bool gray = false)
		{
			this.r = r; this.g = g; this.b = b; this.a = a;
			this.gray = gray;
		}

		public static NSColor FromRgb (int red, int green, int blue) => FromRgba (red, green, blue, 255);
		public static NSColor FromRgba (nfloat red, nfloat green, nfloat blue, nfloat alpha) => new NSColor (red, green, blue, alpha);
		public static NSColor FromRgba (int red, int green, int blue, int alpha) => new NSColor (red / 255f, green / 255f, blue / 255f, alpha / 255f);
		public static NSColor FromDeviceRgba (nfloat red, nfloat green, nfloat blue, nfloat alpha) => new NSColor (red, green, blue, alpha);
		public static NSColor FromDeviceWhite (nfloat white, nfloat alpha) => new NSColor (white, white, white, alpha, true);
		public static NSColor FromCalibratedWhite (nfloat white, nfloat alpha) => new NSColor (white, white, white, alpha, true);

		public static NSColor Clear { get; } = new NSColor (0, 0, 0, 0, true);
		public static NSColor White { get; } = new NSColor (1, 1, 1, 1, true);
		public static NSColor Black { get; } = new NSColor (0, 0, 0, 1, true);
		public static NSColor LightGray { get; } = new NSColor ((nfloat) (2 / 3.0), (nfloat) (2 / 3.0), (nfloat) (2 / 3.0), 1, true);
		public static NSColor DarkGray { get; } = new NSColor ((nfloat) (1 / 3.0), (nfloat) (1 / 3.0), (nfloat) (1 / 3.0), 1, true);
		public static NSColor Red { get; } = new NSColor (1, 0, 0, 1);
		public static NSColor Blue { get; } = new NSColor (0, 0, 1, 1);
		public static NSColor Yellow { get; } = new NSColor (1, 1, 0, 1);
		// The system's named colours, as the light appearance shows them.
		public static NSColor Control { get; } = new NSColor (1, 1, 1, 1, true);
		public static NSColor ControlShadow { get; } = new NSColor ((nfloat) 0.5, (nfloat) 0.5, (nfloat) 0.5, 1, true);
		public static NSColor ControlHighlight { get; } = new NSColor ((nfloat) 0.85, (nfloat) 0.85, (nfloat) 0.85, 1, true);
		public static NSColor ControlLightHighlight { get; } = new NSColor (1, 1, 1, 1, true);
		public static NSColor UnderPageBackgroundColor { get; } = new NSColor ((nfloat) 0.59, (nfloat) 0.59, (nfloat) 0.59, 1, true);

		public virtual NSColor ColorWithAlphaComponent (nfloat alpha) => new NSColor (r, g, b, alpha, gray);

		public virtual CGColor CGColor => gray ? new CGColor (r, a) : new CGColor (r, g, b, a);

		public virtual void Set () { }
		public virtual void SetFill () { }
		public virtual void SetStroke () { }

		public override string ToString () => $"NSColor({r}, {g}, {b}, {a})";
	}
}
