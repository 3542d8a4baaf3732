// Stand-in for the macOS CoreGraphics framework: CGImage and its bitmap flags, holding only the members this program calls.
// An image keeps its size and layout; its pixels are not kept.
using System;

namespace CoreGraphics
{
	public enum CGImageAlphaInfo : uint
	{
		PremultipliedLast = 1,
		PremultipliedFirst = 2,
		NoneSkipFirst = 6,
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
		public CGImage (IntPtr handle)
		{
			Handle = handle;
		}

		internal CGImage (nint width, nint height, nint bitsPerComponent, nint bitsPerPixel, nint bytesPerRow, CGColorSpace colorSpace)
		{
			Width = width;
			Height = height;
			BitsPerComponent = bitsPerComponent;
			BitsPerPixel = bitsPerPixel;
			BytesPerRow = bytesPerRow;
			ColorSpace = colorSpace;
		}

		public IntPtr Handle { get; private set; }
		public nint Width { get; }
		public nint Height { get; }
		public nint BitsPerComponent { get; }
		public nint BitsPerPixel { get; }
		public nint BytesPerRow { get; }
		public CGColorSpace ColorSpace { get; }

		public void Dispose ()
		{
			Handle = IntPtr.Zero;
		}
	}
}
