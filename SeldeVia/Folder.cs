using System;
using System.IO;
using Serilog;

namespace SeldeVia
{
    /// <summary>
    /// The program's folders, all under the user's home. Its own data lives in
    /// ~/.local/share/&lt;AppName&gt; (or $XDG_DATA_HOME), its caches in ~/.cache/&lt;AppName&gt; (or
    /// $XDG_CACHE_HOME); documents, downloads and the desktop are the user's own folders. Each
    /// folder is created when it is read and missing.
    /// </summary>
    public static class Folder
    {
        private static string Home => Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);

        private static string DataRoot => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.DoNotVerify), Common.App_Name);

        private static string CacheRoot
        {
            get
            {
                var cache = Environment.GetEnvironmentVariable("XDG_CACHE_HOME");
                return Path.Combine(string.IsNullOrEmpty(cache) ? Path.Combine(Home, ".cache") : cache, Common.App_Name);
            }
        }

        /// <summary>
        /// Ends with a separator, so a file name can be appended directly.
        /// </summary>
        public static string AppFolder => checkedFolder(DataRoot) + Path.DirectorySeparatorChar;

        /// <summary>
        /// Settings, marker files and the databases of earlier versions.
        /// </summary>
        public static string DocumentFolder => checkedFolder(Path.Combine(DataRoot, "Documents"));

        public static string DBFolder => checkedFolder(Path.Combine(DataRoot, "DB"));

        public static string LogsFolder => checkedFolder(Path.Combine(DataRoot, "Logs"));

        /// <summary>
        /// The unpacked web resources.
        /// </summary>
        public static string ExtendResourceFolder => checkedFolder(Path.Combine(DataRoot, "ExtendResource"));

        public static string CacheFolder => checkedFolder(CacheRoot);

        public static string TempFolder => checkedFolder(Path.Combine(CacheRoot, "Temp"));

        /// <summary>
        /// Downloaded web resource packages.
        /// </summary>
        public static string ResourceCacheFolder => checkedFolder(Path.Combine(CacheRoot, "Resource"));

        /// <summary>
        /// Downloaded installers.
        /// </summary>
        public static string UpdateFolder => checkedFolder(Path.Combine(CacheRoot, "Update"));

        /// <summary>
        /// Ends with a separator, so a file name can be appended directly.
        /// </summary>
        public static string PersonImageCacheFolder => checkedFolder(Path.Combine(CacheRoot, "PersonImage")) + Path.DirectorySeparatorChar;

        public static string AppImageCacheFolder => checkedFolder(Path.Combine(CacheRoot, "AppImage"));

        public static string ContactImageCacheFolder => checkedFolder(Path.Combine(CacheRoot, "ContactImage"));

        public static string PhotoThumbnailCacheFolder => checkedFolder(Path.Combine(CacheRoot, "PhotoThumbnail"));

        public static string PhotoPrevViewCacheFolder => checkedFolder(Path.Combine(CacheRoot, "PhotoPrevView"));

        /// <summary>
        /// The user's documents folder: where screenshots go unless the user chose another.
        /// </summary>
        public static string DocFolder => checkedFolder(Path.Combine(Home, "Documents"));

        /// <summary>
        /// The user's downloads folder: where received files go unless the user chose another.
        /// </summary>
        public static string DownloadFolder => checkedFolder(Path.Combine(Home, "Downloads"));

        public static string DesktopFolder => checkedFolder(Path.Combine(Home, "Desktop"));

        /// <summary>
        /// Where earlier versions put received files. It is only removed, so it is not created.
        /// </summary>
        public static string UserDownloadFolder => Path.Combine(Home, "Downloads", Common.App_Name);

        /// <summary>
        /// Creates the folder and its parents when missing; false when it does not exist
        /// afterwards.
        /// </summary>
        public static bool CreateFolder(string folder)
        {
            if (string.IsNullOrEmpty(folder))
            {
                return false;
            }
            try
            {
                Directory.CreateDirectory(folder);
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "Folder.CreateFolder");
            }
            return Directory.Exists(folder);
        }

        public static void CheckFolder(string folder)
        {
            CreateFolder(folder);
        }

        private static string checkedFolder(string folder)
        {
            CreateFolder(folder);
            return folder;
        }
    }
}
