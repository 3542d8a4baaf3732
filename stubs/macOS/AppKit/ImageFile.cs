// Stand-in for the macOS AppKit framework: the image-file work behind NSImage and NSBitmapImageRep (reading an image's
// size from its file header, writing blank PNG and TIFF files of a size), holding only what this program calls.
using System;
using System.IO;
using System.IO.Compression;
using System.Text;

namespace AppKit
{
	static class ImageFile
	{
		internal static bool TryGetSize (byte [] b, out int width, out int height)
		{
			width = height = 0;
			try {
				if (b.Length >= 24 && b [0] == 0x89 && b [1] == 'P' && b [2] == 'N' && b [3] == 'G') {
					width = BE32 (b, 16); height = BE32 (b, 20);
				} else if (b.Length >= 10 && b [0] == 'G' && b [1] == 'I' && b [2] == 'F') {
					width = b [6] | b [7] << 8; height = b [8] | b [9] << 8;
				} else if (b.Length >= 26 && b [0] == 'B' && b [1] == 'M') {
					width = BitConverter.ToInt32 (b, 18); height = Math.Abs (BitConverter.ToInt32 (b, 22));
				} else if (b.Length >= 4 && b [0] == 0xFF && b [1] == 0xD8) {
					return Jpeg (b, out width, out height);
				} else if (b.Length >= 8 && (b [0] == 'I' && b [1] == 'I' || b [0] == 'M' && b [1] == 'M')) {
					return Tiff (b, out width, out height);
				} else if (b.Length >= 8 && b [0] == 'i' && b [1] == 'c' && b [2] == 'n' && b [3] == 's') {
					width = height = 512;
				} else
					return false;
			} catch (IndexOutOfRangeException) {
				return false;
			} catch (ArgumentException) {
				return false;
			}
			return width > 0 && height > 0;
		}

		static int BE32 (byte [] b, int i) => b [i] << 24 | b [i + 1] << 16 | b [i + 2] << 8 | b [i + 3];
		static int BE16 (byte [] b, int i) => b [i] << 8 | b [i + 1];

		static bool Jpeg (byte [] b, out int width, out int height)
		{
			width = height = 0;
			int i = 2;
			while (i + 9 < b.Length) {
				if (b [i] != 0xFF) {
					i++;
					continue;
				}
				int marker = b [i + 1];
				if (marker >= 0xC0 && marker <= 0xCF && marker != 0xC4 && marker != 0xC8 && marker != 0xCC) {
					height = BE16 (b, i + 5);
					width = BE16 (b, i + 7);
					return width > 0 && height > 0;
				}
				i += 2 + BE16 (b, i + 2);
			}
			return false;
		}

		static bool Tiff (byte [] b, out int width, out int height)
		{
			width = height = 0;
			bool le = b [0] == 'I';
			int U16 (int i) => le ? b [i] | b [i + 1] << 8 : BE16 (b, i);
			int U32 (int i) => le ? BitConverter.ToInt32 (b, i) : BE32 (b, i);
			int ifd = U32 (4);
			int n = U16 (ifd);
			for (int k = 0; k < n; k++) {
				int e = ifd + 2 + k * 12;
				int tag = U16 (e), type = U16 (e + 2);
				int value = type == 3 ? U16 (e + 8) : U32 (e + 8);
				if (tag == 256)
					width = value;
				else if (tag == 257)
					height = value;
			}
			return width > 0 && height > 0;
		}

		// A PNG of the size with every pixel transparent.
		internal static byte [] BlankPng (int width, int height)
		{
			width = Math.Max (1, width);
			height = Math.Max (1, height);
			var ms = new MemoryStream ();
			ms.Write (new byte [] { 0x89, (byte) 'P', (byte) 'N', (byte) 'G', 13, 10, 26, 10 });
			var ihdr = new byte [13];
			Put32 (ihdr, 0, width);
			Put32 (ihdr, 4, height);
			ihdr [8] = 8; ihdr [9] = 6;
			Chunk (ms, "IHDR", ihdr);
			Chunk (ms, "IDAT", Deflate (height, 1 + width * 4, zlib: true));
			Chunk (ms, "IEND", Array.Empty<byte> ());
			return ms.ToArray ();
		}

		// A TIFF of the size with every pixel transparent (RGBA, one deflated strip).
		internal static byte [] BlankTiff (int width, int height)
		{
			width = Math.Max (1, width);
			height = Math.Max (1, height);
			var strip = Deflate (height, width * 4, zlib: true);
			var entries = new (int tag, int type, int count, int value) [] {
				(256, 4, 1, width), (257, 4, 1, height), (258, 3, 4, 0), (259, 3, 1, 8), (262, 3, 1, 2),
				(273, 4, 1, 0), (277, 3, 1, 4), (278, 4, 1, height), (279, 4, 1, strip.Length), (338, 3, 1, 2)
			};
			int ifdSize = 2 + entries.Length * 12 + 4;
			int bitsAt = 8 + ifdSize, stripAt = bitsAt + 8;
			var b = new byte [stripAt + strip.Length];
			b [0] = b [1] = (byte) 'I';
			b [2] = 42;
			BitConverter.GetBytes (8).CopyTo (b, 4);
			BitConverter.GetBytes ((short) entries.Length).CopyTo (b, 8);
			for (int k = 0; k < entries.Length; k++) {
				var (tag, type, count, value) = entries [k];
				if (tag == 258) value = bitsAt;
				if (tag == 273) value = stripAt;
				int e = 10 + k * 12;
				BitConverter.GetBytes ((short) tag).CopyTo (b, e);
				BitConverter.GetBytes ((short) type).CopyTo (b, e + 2);
				BitConverter.GetBytes (count).CopyTo (b, e + 4);
				if (type == 3 && count == 1)
					BitConverter.GetBytes ((short) value).CopyTo (b, e + 8);
				else
					BitConverter.GetBytes (value).CopyTo (b, e + 8);
			}
			for (int k = 0; k < 4; k++)
				BitConverter.GetBytes ((short) 8).CopyTo (b, bitsAt + 2 * k);
			strip.CopyTo (b, stripAt);
			return b;
		}

		static byte [] Deflate (int rows, int rowBytes, bool zlib)
		{
			var ms = new MemoryStream ();
			using (Stream z = zlib ? new ZLibStream (ms, CompressionLevel.Optimal, true) : new DeflateStream (ms, CompressionLevel.Optimal, true)) {
				var row = new byte [rowBytes];
				for (int y = 0; y < rows; y++)
					z.Write (row);
			}
			return ms.ToArray ();
		}

		static void Put32 (byte [] b, int i, int v)
		{
			b [i] = (byte) (v >> 24); b [i + 1] = (byte) (v >> 16); b [i + 2] = (byte) (v >> 8); b [i + 3] = (byte) v;
		}

		static void Chunk (Stream s, string type, byte [] body)
		{
			var head = new byte [8];
			Put32 (head, 0, body.Length);
			Encoding.ASCII.GetBytes (type).CopyTo (head, 4);
			s.Write (head);
			s.Write (body);
			uint crc = Crc (head, 4, 4, 0xFFFFFFFF);
			crc = Crc (body, 0, body.Length, crc) ^ 0xFFFFFFFF;
			var c = new byte [4];
			Put32 (c, 0, (int) crc);
			s.Write (c);
		}

		static uint Crc (byte [] b, int start, int count, uint crc)
		{
			for (int i = start; i < start + count; i++) {
				crc ^= b [i];
				for (int k = 0; k < 8; k++)
					crc = (crc & 1) != 0 ? 0xEDB88320 ^ (crc >> 1) : crc >> 1;
			}
			return crc;
		}
	}
}
