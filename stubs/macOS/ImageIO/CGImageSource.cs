// Stand-in for the macOS ImageIO framework: CGImageSource, CGImageOptions, holding only the members this program calls.
// The file is read for real to learn its pixel size and, for a GIF, its frame count; frames carry no pixels.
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
			if (!AppKit.ImageFile.TryGetSize (b, out int w, out int h))
				return null;
			return new CGImageSource (w, h, CountGifFrames (b) ?? 1);
		}

		public nint ImageCount { get; }

		public CGImage CreateImage (int index, CGImageOptions options)
		{
			if (index < 0 || index >= ImageCount)
				return null;
			return CGImage.Blank (width, height);
		}

		public void Dispose () { }

		// Walks the GIF blocks, counting image descriptors (frames); null for another kind of file.
		static int? CountGifFrames (byte [] b)
		{
			if (b.Length < 13 || b [0] != 'G' || b [1] != 'I' || b [2] != 'F')
				return null;
			int frames = 0, i = 13;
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
			return frames;
		}
	}
}
