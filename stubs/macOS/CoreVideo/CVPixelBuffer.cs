// Stand-in for the macOS CoreVideo framework: CVPixelBuffer and its attributes, holding only the members this program calls.
// A buffer owns real memory of its size (rows padded to 64 bytes), so code may write into it; nothing reads it.
using System;
using System.Runtime.InteropServices;

namespace CoreVideo
{
	public enum CVPixelFormatType : uint
	{
		CV32ARGB = 0x00000020,
		CV420YpCbCr8Planar = 0x79343230, // 'y420'
	}

	[Flags]
	public enum CVPixelBufferLock : ulong
	{
	}

	public class CVPixelBufferAttributes
	{
		public bool? CGImageCompatibility { get; set; }
		public bool? CGBitmapContextCompatibility { get; set; }
	}

	public class CVPixelBuffer : IDisposable
	{
		readonly int [] planeOffsets, planeRows, planeHeights;
		IntPtr memory;

		public CVPixelBuffer (nint width, nint height, CVPixelFormatType pixelFormatType, CVPixelBufferAttributes attributes)
		{
			if (width <= 0 || height <= 0)
				throw new ArgumentException ("A pixel buffer needs a positive size.");
			Width = width;
			Height = height;
			if (pixelFormatType == CVPixelFormatType.CV420YpCbCr8Planar) {
				int cw = (int) (width + 1) / 2, ch = (int) (height + 1) / 2;
				planeRows = new [] { Pad ((int) width), Pad (cw), Pad (cw) };
				planeHeights = new [] { (int) height, ch, ch };
			} else {
				planeRows = new [] { Pad ((int) width * 4) };
				planeHeights = new [] { (int) height };
			}
			planeOffsets = new int [planeRows.Length];
			int size = 0;
			for (int i = 0; i < planeRows.Length; i++) {
				planeOffsets [i] = size;
				size += planeRows [i] * planeHeights [i];
			}
			memory = Marshal.AllocHGlobal (size);
		}

		static int Pad (int bytes) => (bytes + 63) / 64 * 64;

		public nint Width { get; }
		public nint Height { get; }

		// Zero once disposed.
		public IntPtr Handle => memory;

		public IntPtr BaseAddress => memory;
		public nint BytesPerRow => planeRows [0];

		public IntPtr GetBaseAddress (nint planeIndex) => planeIndex >= 0 && planeIndex < planeRows.Length && memory != IntPtr.Zero ? memory + planeOffsets [planeIndex] : IntPtr.Zero;
		public nint GetBytesPerRowOfPlane (nint planeIndex) => planeIndex >= 0 && planeIndex < planeRows.Length ? planeRows [planeIndex] : 0;
		public nint GetHeightOfPlane (nint planeIndex) => planeIndex >= 0 && planeIndex < planeRows.Length ? planeHeights [planeIndex] : 0;

		// Returns a CVReturn: 0 when done.
		public int Lock (CVPixelBufferLock lockFlags) => 0;
		public int Unlock (CVPixelBufferLock unlockFlags) => 0;

		public void Dispose ()
		{
			Dispose (true);
			GC.SuppressFinalize (this);
		}

		protected virtual void Dispose (bool disposing)
		{
			if (memory != IntPtr.Zero) {
				Marshal.FreeHGlobal (memory);
				memory = IntPtr.Zero;
			}
		}

		~CVPixelBuffer ()
		{
			Dispose (false);
		}
	}
}
