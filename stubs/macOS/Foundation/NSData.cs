// Stand-in for the macOS Foundation framework: NSData and NSMutableData (bytes held in managed memory; files and streams through System.IO), holding only the members this program calls.
using System;
using System.IO;

namespace Foundation
{
	public class NSData : NSObject
	{
		internal byte [] bytes;
		internal int length;

		public NSData () { bytes = Array.Empty<byte> (); }

		internal NSData (byte [] data, int count)
		{
			bytes = data;
			length = count;
		}

		public static NSData FromArray (byte [] buffer)
		{
			var copy = new byte [buffer.Length];
			Buffer.BlockCopy (buffer, 0, copy, 0, buffer.Length);
			return new NSData (copy, copy.Length);
		}

		public static NSData FromString (string s) => FromString (s, NSStringEncoding.UTF8);

		public static NSData FromString (string s, NSStringEncoding encoding)
		{
			var b = NSString.GetEncoding (encoding).GetBytes (s ?? throw new ArgumentNullException (nameof (s)));
			return new NSData (b, b.Length);
		}

		public static NSData FromStream (Stream stream)
		{
			if (stream == null)
				return null;
			using (var ms = new MemoryStream ()) {
				stream.CopyTo (ms);
				var b = ms.ToArray ();
				return new NSData (b, b.Length);
			}
		}

		internal static NSData FromFile (string path)
		{
			try {
				var b = File.ReadAllBytes (path);
				return new NSData (b, b.Length);
			} catch (Exception) {
				return null;
			}
		}

		// file: URLs read the file; http(s) URLs are fetched synchronously.
		public static NSData FromUrl (NSUrl url)
		{
			if (url == null)
				return null;
			if (url.IsFileUrl)
				return FromFile (url.Path);
			var data = NSUrlConnection.SendSynchronousRequest (new NSUrlRequest (url), out NSUrlResponse response, out NSError error);
			return error == null ? data : null;
		}

		public nuint Length => (nuint) length;

		public byte [] ToArray ()
		{
			var r = new byte [length];
			Buffer.BlockCopy (bytes, 0, r, 0, length);
			return r;
		}

		public bool Save (string file, bool auxiliaryFile, out NSError error)
		{
			try {
				var dir = Path.GetDirectoryName (Path.GetFullPath (file));
				if (auxiliaryFile) {
					var tmp = Path.Combine (dir, "." + Path.GetFileName (file) + "." + Guid.NewGuid ().ToString ("N"));
					WriteTo (tmp);
					File.Move (tmp, file, true);
				} else {
					WriteTo (file);
				}
				error = null;
				return true;
			} catch (Exception ex) {
				error = NSError.FromException (ex);
				return false;
			}
		}

		public bool Save (string file, bool auxiliaryFile) => Save (file, auxiliaryFile, out _);

		public bool Save (NSUrl url, bool atomically) => url != null && url.IsFileUrl && Save (url.Path, atomically, out _);

		void WriteTo (string file)
		{
			using (var fs = new FileStream (file, FileMode.Create, FileAccess.Write))
				fs.Write (bytes, 0, length);
		}

		// null when the bytes are not text in that encoding.
		public NSString ToString (NSStringEncoding encoding) => NSString.FromData (this, encoding);

		public override string ToString () => ToString (NSStringEncoding.UTF8);

		public override bool Equals (object obj) => obj is NSData d && d.length == length && d.bytes.AsSpan (0, d.length).SequenceEqual (bytes.AsSpan (0, length));
		public override int GetHashCode () => length;
	}

	public class NSMutableData : NSData
	{
		public NSMutableData () { }

		void Ensure (int size)
		{
			lock (this) {
				if (bytes.Length >= size)
					return;
				var grown = new byte [Math.Max (size, Math.Max (16, bytes.Length * 2))];
				Buffer.BlockCopy (bytes, 0, grown, 0, length);
				bytes = grown;
			}
		}

		public void AppendData (NSData other)
		{
			if (other == null)
				return;
			AppendBytes (other.ToArray ());
		}

		public void AppendBytes (byte [] data)
		{
			if (data != null)
				AppendBytes (data, 0, data.Length);
		}

		public void AppendBytes (byte [] data, nint start, nint len)
		{
			if (data == null)
				throw new ArgumentNullException (nameof (data));
			if (start < 0 || len < 0 || start + len > data.Length)
				throw new ArgumentOutOfRangeException (nameof (len));
			Ensure (length + (int) len);
			Buffer.BlockCopy (data, (int) start, bytes, length, (int) len);
			length += (int) len;
		}
	}
}
