// Stand-in for the macOS Foundation framework: NSBundle (the main bundle is the program's output folder, its resources in Resources/; .lproj string tables), holding only the members this program calls.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace Foundation
{
	public class NSBundle : NSObject
	{
		static NSBundle main;
		static readonly string [] imageTypes = { "png", "tiff", "tif", "jpg", "jpeg", "gif", "bmp", "icns", "pdf" };

		readonly bool isMain;
		NSDictionary info;
		readonly Dictionary<string, Dictionary<string, string>> tables = new Dictionary<string, Dictionary<string, string>> ();

		NSBundle (string path, bool isMain)
		{
			BundlePath = path;
			this.isMain = isMain;
		}

		public static NSBundle MainBundle {
			get {
				if (main == null) {
					var dir = AppContext.BaseDirectory;
					if (dir.Length > 1)
						dir = dir.TrimEnd ('/', '\\');
					main = new NSBundle (dir, true);
				}
				return main;
			}
		}

		// null when no folder is at path.
		public static NSBundle FromPath (string path)
		{
			if (path == null)
				throw new ArgumentNullException (nameof (path));
			var full = Path.GetFullPath (path).TrimEnd ('/');
			return Directory.Exists (full) ? new NSBundle (full, false) : null;
		}

		public string BundlePath { get; }

		public NSUrl BundleUrl => NSUrl.FromFilename (BundlePath);

		// The main bundle keeps its resources in Resources/; a macOS-style bundle in Contents/Resources/; any other folder holds them itself.
		public string ResourcePath {
			get {
				if (isMain)
					return Path.Combine (BundlePath, "Resources");
				var mac = Path.Combine (BundlePath, "Contents", "Resources");
				return Directory.Exists (mac) ? mac : BundlePath;
			}
		}

		public string ExecutablePath => isMain ? Environment.ProcessPath : null;

		public NSDictionary InfoDictionary {
			get {
				if (info == null) {
					var file = Path.Combine (ResourcePath, "Info.plist");
					if (!File.Exists (file))
						file = Path.Combine (BundlePath, "Contents", "Info.plist");
					info = PropertyList.ReadFile (file, false) as NSDictionary ?? new NSDictionary ();
				}
				return info;
			}
		}

		// The folders searched for a resource: the resource folder, then the user's language's .lproj, English, Base.
		IEnumerable<string> SearchFolders ()
		{
			var root = ResourcePath;
			yield return root;
			var culture = CultureInfo.CurrentUICulture;
			var names = new List<string> ();
			if (!string.IsNullOrEmpty (culture.Name)) {
				names.Add (culture.Name);
				names.Add (culture.Name.Replace ('-', '_'));
				names.Add (culture.TwoLetterISOLanguageName);
			}
			names.Add ("en");
			names.Add ("English");
			names.Add ("Base");
			foreach (var n in names.Distinct ()) {
				var dir = Path.Combine (root, n + ".lproj");
				if (Directory.Exists (dir))
					yield return dir;
			}
		}

		// The path of the file or folder name.ext among the resources, or null.
		public string PathForResource (string name, string ofType)
		{
			if (string.IsNullOrEmpty (name))
				return null;
			var file = string.IsNullOrEmpty (ofType) ? name : name + "." + ofType.TrimStart ('.');
			foreach (var dir in SearchFolders ()) {
				var p = Path.Combine (dir, file);
				if (File.Exists (p) || Directory.Exists (p))
					return p;
			}
			return null;
		}

		public NSUrl GetUrlForImageResource (string name)
		{
			if (string.IsNullOrEmpty (name))
				return null;
			var path = Path.HasExtension (name) ? PathForResource (name, null) : null;
			foreach (var t in imageTypes) {
				if (path != null)
					break;
				path = PathForResource (name, t);
			}
			return path == null ? null : NSUrl.FromFilename (path);
		}

		// The string for key in the table (Localizable when table is empty); value, or else key, when none is found.
		public string LocalizedString (string key, string value, string table)
		{
			if (key == null)
				return value ?? "";
			var t = string.IsNullOrEmpty (table) ? "Localizable" : table;
			Dictionary<string, string> strings;
			lock (tables) {
				if (!tables.TryGetValue (t, out strings)) {
					strings = new Dictionary<string, string> ();
					foreach (var dir in SearchFolders ().Reverse ()) {
						var f = Path.Combine (dir, t + ".strings");
						if (File.Exists (f))
							foreach (var p in StringsFile.Read (f))
								strings [p.Key] = p.Value;
					}
					tables [t] = strings;
				}
			}
			if (strings.TryGetValue (key, out var s))
				return s;
			return string.IsNullOrEmpty (value) ? key : value;
		}
	}
}
