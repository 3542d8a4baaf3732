// Stand-in for the macOS Foundation framework: NSUrl (a URL string checked as NSURL checks it, parsed through System.Uri), holding only the members this program calls.
using System;
using System.IO;

namespace Foundation
{
	public class NSUrl : NSObject
	{
		readonly string text;
		readonly Uri uri;

		public NSUrl (string urlString)
		{
			if (!TryParse (urlString, out text, out uri))
				throw new Exception ("Could not initialize an instance of the type 'Foundation.NSUrl': the native 'initWithString:' method returned nil.");
		}

		NSUrl (string text, Uri uri)
		{
			this.text = text;
			this.uri = uri;
		}

		// null for a string that is not a valid URL (a space, a character outside ASCII, a bad % escape ...).
		public static NSUrl FromString (string s) => TryParse (s, out var t, out var u) ? new NSUrl (t, u) : null;

		public static NSUrl FromFilename (string path)
		{
			if (path == null)
				throw new ArgumentNullException (nameof (path));
			var full = System.IO.Path.GetFullPath (path);
			if (Directory.Exists (full) && !full.EndsWith ("/"))
				full += "/";
			var u = new Uri (full);
			return new NSUrl (u.AbsoluteUri, u);
		}

		static bool TryParse (string s, out string text, out Uri uri)
		{
			text = s;
			uri = null;
			if (s == null)
				throw new ArgumentNullException ("urlString");
			for (int i = 0; i < s.Length; i++) {
				char c = s [i];
				if (c == '%') {
					if (i + 2 >= s.Length || !Uri.IsHexDigit (s [i + 1]) || !Uri.IsHexDigit (s [i + 2]))
						return false;
				} else if (c <= ' ' || c >= 127 || "\"<>\\^`{|}".IndexOf (c) >= 0) {
					return false;
				}
			}
			Uri.TryCreate (s, UriKind.Absolute, out uri);
			return true;
		}

		public string AbsoluteString => text;
		public NSUrl AbsoluteUrl => this;
		public string Scheme => uri?.Scheme;
		public string Host => uri?.Host;
		public NSNumber Port => uri == null || uri.IsDefaultPort ? null : new NSNumber (uri.Port);
		public string Path {
			get {
				if (uri == null)
					return text;
				var p = uri.IsFile ? uri.LocalPath : Uri.UnescapeDataString (uri.AbsolutePath);
				return p.Length > 1 ? p.TrimEnd ('/') : p;
			}
		}
		public string Query => uri == null || uri.Query.Length == 0 ? null : uri.Query.Substring (1);
		public bool IsFileUrl => uri != null && uri.IsFile;

		internal Uri Uri => uri;

		public override bool Equals (object obj) => obj is NSUrl u && u.text == text;
		public override int GetHashCode () => text.GetHashCode ();
		public override string Description => text;
		public override string ToString () => text;
	}
}
