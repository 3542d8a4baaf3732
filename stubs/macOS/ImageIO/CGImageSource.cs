// Stand-in for the macOS ImageIO framework: CGImageSource, CGImageOptions, holding only the members this program calls.
// The file is read for real to learn its frame count and pixel size (GIF, PNG, JPEG, BMP); frames carry no pixels.
using System;
using System.IO;
using CoreGraphics;
using Foundation;

namespace ImageIO
{
	public class CGImageOptions
	{
	}

	public class CGImageSource : IDisposable
	{
		readonly int width, height;

		CGImageSource (int width, int height, int count)
		{
			this.width = width;
			this.height = height;
			ImageCount = count;
		}

		// Null when the file cannot be read or is not an image, as CGImageSourceCreateWithURL gives.
		public static CGImageSource FromUrl (NSUrl url)
		{
			string path = url?.Path;
			if (string.IsNullOrEmpty (path) || !File.Exists (path))
				return null;
			byte [] b;
			try {
				b = File.ReadAllBytes (path);
			} catch (IOException) {
				return null;
			} catch (UnauthorizedAccessException) {
				return null;
			}
			if (ReadGif (b, out int w, out int h, out int n) || ReadPng (b, out w, out h) || ReadJpeg (b, out w, out h) || ReadBmp (b, out w, out h))
				return new CGImageSource (w, h, n == 0 ? 1 : n);
			return null;
		}

		public nint ImageCount { get; }

		public CGImage CreateImage (int index, CGImageOptions options)
		{
			if (index < 0 || index >= ImageCount)
				return null;
			return new CGImage (width, height, 8, 32, width * 4, CGColorSpace.CreateDeviceRGB ());
		}

		public void Dispose () { }

		static int U16LE (byte [] b, int i) => b [i] | (b [i + 1] << 8);
		static int U16BE (byte [] b, int i) => (b [i] << 8) | b [i + 1];
		static int S32BE (byte [] b, int i) => (b [i] << 24) | (b [i + 1] << 16) | (b [i + 2] << 8) | b [i + 3];

		// Walks the GIF blocks, counting image descriptors (frames).
		static bool ReadGif (byte [] b, out int w, out int h, out int frames)
		{
			w = h = frames = 0;
			if (b.Length < 13 || b [0] != 'G' || b [1] != 'I' || b [2] != 'F')
				return false;
			w = U16LE (b, 6);
			h = U16LE (b, 8);
			int i = 13;
			if ((b [10] & 0x80) != 0)
				i += 3 << ((b [10] & 7) + 1);
			while (i < b.Length) {
				byte tag = b [i];
				if (tag == 0x3B)
					break;
				if (tag == 0x2C) {
					if (i + 10 > b.Length)
						break;
					frames++;
					byte flags = b [i + 9];
					i += 10;
					if ((flags & 0x80) != 0)
						i += 3 << ((flags & 7) + 1);
					i++; // LZW minimum code size
				} else if (tag == 0x21) {
					i += 2;
				} else {
					break;
				}
				while (i < b.Length && b [i] != 0)
					i += b [i] + 1;
				i++;
			}
			return frames > 0;
		}

		static bool ReadPng (byte [] b, out int w, out int h)
		{
			w = h = 0;
			if (b.Length < 24 || b [0] != 0x89 || b [1] != 'P' || b [2] != 'N' || b [3] != 'G')
				return false;
			w = S32BE (b, 16);
			h = S32BE (b, 20);
			return w > 0 && h > 0;
		}

		// Reads the size from the first start-of-frame marker.
		static bool ReadJpeg (byte [] b, out int w, out int h)
		{
			w = h = 0;
			if (b.Length < 4 || b [0] != 0xFF || b [1] != 0xD8)
				return false;
			int i = 2;
			while (i + 9 < b.Length) {
				if (b [i] != 0xFF) {
					i++;
					continue;
				}
				byte m = b [i + 1];
				if (m >= 0xC0 && m <= 0xCF && m != 0xC4 && m != 0xC8 && m != 0xCC) {
					h = U16BE (b, i + 5);
					w = U16BE (b, i + 7);
					return w > 0 && h > 0;
				}
				if (m == 0xD8 || m == 0x01 || (m >= 0xD0 && m <= 0xD7) || m == 0xFF) {
					i += m == 0xFF ? 1 : 2;
					continue;
				}
				i += 2 + U16BE (b, i + 2);
			}
			return false;
		}

		static bool ReadBmp (byte [] b, out int w, out int h)
		{
			w = h = 0;
			if (b.Length < 26 || b [0] != 'B' || b [1] != 'M')
				return false;
			w = BitConverter.ToInt32 (b, 18);
			h = Math.Abs (BitConverter.ToInt32 (b, 22));
			return w > 0 && h > 0;
		}
	}
}
