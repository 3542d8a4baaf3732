// Stand-in for the macOS CoreGraphics framework: CGImage and its bitmap flags, holding only the members this program calls.
// An image keeps its size and layout; its pixels are not kept.
using System;

namespace CoreGraphics
{
	public enum CGImageAlphaInfo : uint
	{
		PremultipliedLast = 1,
	}

	[Flags]
	public enum CGBitmapFlags : uint
	{
		PremultipliedFirst = 2,
		NoneSkipFirst = 6,
		ByteOrder32Little = 0x2000,
	}

	public class CGImage : IDisposable
	{
		// Wraps an image reference that native code handed out; its size cannot be read here.
		public CGImage (IntPtr handle) { }

		internal CGImage (nint width, nint height, nint bitsPerComponent, nint bitsPerPixel, CGColorSpace colorSpace)
		{
			Width = width;
			Height = height;
			BitsPerComponent = bitsPerComponent;
			BitsPerPixel = bitsPerPixel;
			ColorSpace = colorSpace;
		}

		// A 32-bit RGB image of this size, for images whose pixels are not kept (NSImage.CGImage).
		internal static CGImage Blank (nint width, nint height) => new CGImage (width, height, 8, 32, CGColorSpace.CreateDeviceRGB ());

		public nint Width { get; }
		public nint Height { get; }
		public nint BitsPerComponent { get; }
		public nint BitsPerPixel { get; }
		public CGColorSpace ColorSpace { get; }

		public void Dispose () { }
	}
}
