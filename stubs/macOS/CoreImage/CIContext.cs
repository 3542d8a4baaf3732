// Stand-in for the macOS CoreImage framework: CIContext, CIContextOptions, holding only the members this program calls.
// Rendering is not rebuilt: a rendered image has the asked size and no pixels.
using System;
using CoreGraphics;
using Foundation;

namespace CoreImage
{
	public class CIContextOptions
	{
		public CGColorSpace OutputColorSpace { get; set; }
	}

	public class CIContext : NSObject
	{
		CIContext (CIContextOptions options)
		{
			ColorSpace = options?.OutputColorSpace ?? CGColorSpace.CreateDeviceRGB ();
		}

		internal CGColorSpace ColorSpace { get; }

		public static CIContext FromOptions (CIContextOptions options) => new CIContext (options);

		// Null for an empty or infinite rectangle, as Core Image gives.
		public CGImage CreateCGImage (CIImage image, CGRect fromRect)
		{
			if (image == null)
				throw new ArgumentNullException (nameof (image));
			var w = (nint) Math.Round ((double) fromRect.Width);
			var h = (nint) Math.Round ((double) fromRect.Height);
			if (w <= 0 || h <= 0 || double.IsInfinity (fromRect.Width) || double.IsInfinity (fromRect.Height))
				return null;
			return new CGImage (w, h, 8, 32, ColorSpace);
		}
	}
}
