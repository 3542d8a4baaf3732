// Stand-in for the macOS Foundation framework: NSFileManager (file system work through System.IO), holding only the members this program calls.
using System;
using System.IO;
using System.Linq;

namespace Foundation
{
	public class NSFileManager : NSObject
	{
		static readonly NSFileManager defaultManager = new NSFileManager ();

		public static NSFileManager DefaultManager => defaultManager;

		public bool FileExists (string path) => !string.IsNullOrEmpty (path) && (File.Exists (path) || Directory.Exists (path));

		public bool FileExists (string path, ref bool isDirectory)
		{
			isDirectory = !string.IsNullOrEmpty (path) && Directory.Exists (path);
			return isDirectory || FileExists (path);
		}

		// The names (not paths) of the entries in the folder.
		public string [] GetDirectoryContent (string path, out NSError error)
		{
			try {
				error = null;
				return Directory.EnumerateFileSystemEntries (path).Select (Path.GetFileName).ToArray ();
			} catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException || ex is ArgumentException) {
				error = NSError.FromException (ex);
				return null;
			}
		}

		public bool Remove (string path, out NSError error)
		{
			try {
				error = null;
				if (Directory.Exists (path)) {
					Directory.Delete (path, true);
					return true;
				}
				if (File.Exists (path)) {
					File.Delete (path);
					return true;
				}
				error = NSError.FromException (new FileNotFoundException ($"“{Path.GetFileName (path)}” couldn’t be removed.", path));
				return false;
			} catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException || ex is ArgumentException) {
				error = NSError.FromException (ex);
				return false;
			}
		}

		// The name shown to the user: the file name, without the extension of an application.
		public string DisplayName (string path)
		{
			if (string.IsNullOrEmpty (path))
				return path;
			var name = Path.GetFileName (path.TrimEnd ('/'));
			return name.EndsWith (".app", StringComparison.OrdinalIgnoreCase) ? name.Substring (0, name.Length - 4) : name;
		}
	}
}
