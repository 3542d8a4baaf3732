// Stand-in for the macOS CoreGraphics framework: CGContext, CGBitmapContext, holding only the members this program calls.
// Drawing is accepted and does nothing; the context's buffer is left as it is.
using System;

namespace CoreGraphics
{
	public class CGContext : IDisposable
	{
		public void ConcatCTM (CGAffineTransform transform) { }

		public void DrawImage (CGRect rect, CGImage image) { }

		public void Dispose ()
		{
			Dispose (true);
			GC.SuppressFinalize (this);
		}

		protected virtual void Dispose (bool disposing) { }
	}

	public class CGBitmapContext : CGContext
	{
		readonly nint width, height, bitsPerComponent;
		readonly CGColorSpace colorSpace;

		public CGBitmapContext (IntPtr data, nint width, nint height, nint bitsPerComponent, nint bytesPerRow, CGColorSpace colorSpace, CGBitmapFlags bitmapInfo)
		{
			if (width <= 0 || height <= 0 || bitsPerComponent <= 0 || bytesPerRow <= 0)
				throw new ArgumentException ("The bitmap's size and layout must be positive.");
			this.width = width;
			this.height = height;
			this.bitsPerComponent = bitsPerComponent;
			this.colorSpace = colorSpace;
		}

		// Four components (color and alpha or a skipped byte) per pixel, as every caller's flags ask.
		public CGImage ToImage () => new CGImage (width, height, bitsPerComponent, bitsPerComponent * 4, colorSpace);
	}
}
