/*
 * Resolves resource paths, images and localized strings from the app bundle and the extension
 * folders, and refreshes a downloadable web package in the background. The image helpers pick an
 * @2x variant when the main screen's backing scale is 2, and fall back to the plain name when that
 * file is missing. GetString tries the locale's -cast string table first and then the locale's
 * regular table, and both fall back to English tables. CheckHtmlResouce compares the local package
 * hash with the server's, downloads a replacement into the cache when they differ, and reports it
 * only after its hash matches.
 */
using System;
using System.IO;
using SeldeVia;
using AppKit;
using CoreGraphics;
using Foundation;

namespace GarroVik
{
    public static class ResourcesHelper
    {
        /// <summary>
        /// A relative path, unlike GetFile and GetResourcesPath, which are rooted at the main
        /// bundle's resource path.
        /// </summary>
        public static string ADBFile
        {
            get { return "../Resources/Script/adb"; }
        }

        public static string GetString(string key)
        {
            // If the cast lookup comes back as the key itself, the key is looked up again in the
            // regular table. That happens when the -cast table lacks the key or the lookup failed.
            var result = GetCastString(key, AirConfig.Shares.CurrentUILanguage);
            if (result.Compare(key))
                result = GetString(key, AirConfig.Shares.CurrentUILanguage);
            return result;
        }

        /// <summary>
        /// Returns at once; the work runs inside the delegate given to ThreadManager.Shares.Start.
        /// callBack, if given, is invoked from inside that delegate with a null sender and the
        /// downloaded path, and only when a new package was downloaded and verified.
        /// </summary>
        public static void CheckHtmlResouce(EventHandler<ExecuteResultArgs> callBack)
        {
            ThreadManager.Shares.Start("CheckHtmlResouce", () =>
            {
                try
                {
                    //读取缓存文件
                    var webResourcePath = Path.Combine(SeldeVia.Folder.ResourceCacheFolder, "garrovik");

                    // The cached package's hash is preferred, and the bundled Script/garrovik copy
                    // is hashed when no cache exists. If neither exists, oldHash stays empty,
                    // which forces a download.
                    var oldHash = "";
                    if (!File.Exists(webResourcePath))
                        webResourcePath = GetFile("Script", "garrovik");
                    if (File.Exists(webResourcePath))
                        oldHash = FileHelper.GetFileHash(webResourcePath);

                    // The request carries the version number, the software version and the device
                    // type, in the order of the format string's placeholders.
                    var url = string.Format(AirSetting.UrlUpgradeWebPackage, SeldeVia.Common.GetVersionNumber(), SeldeVia.Common.GetSoftVersion(), AirHelper.Device_Type);
                    var result = WebHelper.Shares.GetString(url);
                    // Code 1 means the request succeeded; the JSON body must also report code 1
                    // before its data is read.
                    if (result.Code == 1)
                    {
                        var json = SeldeVia.JsonParser.ParseString(result.ToString());
                        if (json.GetInt("code") == 1)
                        {
                            var data = json.GetObject("data");
                            var newHash = data.GetString("hash");
                            url = data.GetString("url");

                            // A download happens when there was no local hash or it differs from
                            // the server's, and only if the server supplied a URL.
                            if ((oldHash.IsEmpty() || !oldHash.Compare(newHash)) && !url.IsEmpty())
                            {
                                var download = Path.Combine(SeldeVia.Folder.ResourceCacheFolder, "garrovik");
                                Log.Information("CheckHtmlResouce -> begin download resource");
                                try
                                {
                                    // The old cache file is removed first, so a failed or rejected
                                    // download leaves no cache, and the next check hashes the
                                    // bundled copy again. File.Delete does not throw when the file
                                    // is absent.
                                    File.Delete(download);

                                    if (WebHelper.Shares.DownloadFileForSync(url, download))
                                    {
                                        // This checks the downloaded file itself, so a completed
                                        // download is verified and reported even when neither
                                        // cached nor bundled package existed before.
                                        if (File.Exists(download))
                                        {
                                            //接收结束
                                            oldHash = FileHelper.GetFileHash(download);
                                            // The callback fires only when the downloaded file's
                                            // hash equals the server's; a file that does not match
                                            // is deleted.
                                            if (oldHash.Compare(newHash))
                                            {
                                                Log.Information("CheckHtmlResouce -> download resource end");

                                                callBack?.Invoke(null, new ExecuteResultArgs(download));
                                            }
                                            else
                                            {
                                                download.DeleteFile();
                                            }
                                        }
                                    }
                                }
                                catch (IOException ex)
                                {
                                    // An IOException from the delete or the download is logged
                                    // here; any other exception reaches the outer handler.
                                    Log.Warning(ex, "CheckHtmlResouce");
                                }
                            }
                        }
                    }
                    else
                    {
                        // A failed request is only logged; no callback is made.
                        Log.Information("CheckHtmlResouce-> Code={0},Message={1}", result.ReturnCode, result.Message);
                    }

                }
                catch (Exception ex)
                {
                    Log.Warning(ex, "CheckHtmlResouce");
                }
            }
            );
        }

        /// <summary>
        /// 获取本地的Image
        /// </summary>
        /// <returns>The image file.</returns>
        /// <param name="filename">文件名,单后缀名</param>
        public static string GetImageFile(string filename,bool twoIcon=true)
        {
            // Searches the main bundle's resource folder; the overload below chooses between the
            // @2x and plain file names.
            return GetImageFile(NSBundle.MainBundle.ResourcePath, filename,twoIcon);
        }

        /// <summary>
        /// Gets the image file.
        /// </summary>
        /// <returns>The image file.</returns>
        /// <param name="path">Path.</param>
        /// <param name="filename">Filename.</param>
        public static string GetImageFile(string path, string filename,bool twoIcon = true)
        {
            string filePath = "";
            if (NSScreen.MainScreen.BackingScaleFactor == 2.0f && twoIcon)
            {
                var name = Path.GetFileNameWithoutExtension(filename) + "@2x";
                var ext = Path.GetExtension(filename);
                filePath = Path.Combine(path, name + ext);
                if (!File.Exists(filePath))
                    filePath = Path.Combine(path, filename);
            }
            else
            {
                filePath = Path.Combine(path, filename);
            }
            return filePath;
        }

        public static string GetFile(string subPath,string filename)
        {
            // The two parts are joined with '/', so GetFile("Script", "garrovik") yields
            // <ResourcePath>/Script/garrovik.
            return Path.Combine(NSBundle.MainBundle.ResourcePath, $"{subPath}/{filename}");
        }


        public static string GetResourcesPath(string subPath)
        {
            return Path.Combine(NSBundle.MainBundle.ResourcePath, subPath);
        }

        /// <summary>
        /// 获取Bitmap图片
        /// </summary>
        /// <returns>The image file.</returns>
        /// <param name="filename">Filename.</param>
        public static NSImage GetImage(string filename)
        {
            // Any extension in filename is dropped and the bundle's image lookup finds the file by
            // name alone, so "cast_guid_left.tiff" looks up "cast_guid_left". Returns null, with a
            // log entry, when no resource is found or loading fails.
            NSImage img = null;
            try
            {
                // Temporary native objects from the lookup are drained when the pool is disposed;
                // the NSData is disposed explicitly once the image has been built from it.
                using (new NSAutoreleasePool())
                {
                    var url = NSBundle.MainBundle.GetUrlForImageResource(Path.GetFileNameWithoutExtension(filename));
                    if (url != null)
                    {
                        var data = NSData.FromUrl(url);
                        if (data != null)
                        {
                            img = new NSImage(data);
                            data.Dispose();
                        }
                    }
                }

                if (img == null)
                    Log.Information("GetResourceImage {0} Image is null", filename);
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "GetResourceImage");
            }
            return img;
        }

        public static NSImage GetResourceGifImage(string fileName, bool hdImage = true, bool isTemplate = false)
        {
            NSImage img = null;
            try
            {
                var nameWithoutExt = Path.GetFileNameWithoutExtension(fileName);
                var gifFile = "";
                var scale = NSScreen.MainScreen.BackingScaleFactor;
                if (hdImage)
                {
                    if (scale == 2.0f)
                        gifFile = nameWithoutExt + "@2x.gif";
                    else
                        gifFile = nameWithoutExt + ".gif";

                    gifFile = Path.Combine(NSBundle.MainBundle.ResourcePath, gifFile);
                    if (!File.Exists(gifFile))
                        gifFile = nameWithoutExt + ".gif";
                }
                else
                {
                    gifFile = nameWithoutExt + ".gif";
                }

                img = NSImage_Extension.ToImage(gifFile, false);
                if (img != null)
                {
                    // Set to the passed value, so passing false turns template mode off.
                    img.Template = isTemplate;
                }
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "GetResourceGifImage");
            }
            return img;
        }

        /// <summary>
        /// Cuts frame index out of a horizontal strip of count equal-width frames. A 300 by 40
        /// strip with count 3 and index 2 gives a 100 by 40 image drawn from x = 200. An invalid
        /// source returns null; a non-positive frame size returns an empty image.
        /// </summary>
        public static NSImage GetImageFromGroups(NSImage source, int index, int count)
        {
            if (!source.IsValid())
                return null;
            NSImage img = null;
            using (new NSAutoreleasePool())
            {
                try
                {
                    img = new NSImage();
                    if (source != null)
                    {
                        var width = (source.Size.Width / count);
                        var height = source.Size.Height;
                        if (width > 0 && height > 0)
                        {
                            img = new NSImage(new CGSize(width, height));
                            var dstRect = new CGRect(0, 0, width, height);
                            var srcRect = new CGRect(width * index, 0, width, height);
                            img.LockFocus();
                            using (var spin = new NSDictionary())
                            {
                                // The source rectangle selects the frame, and the destination
                                // fills the whole new image.
                                source.Draw(dstRect, srcRect, NSCompositingOperation.Highlight, 1, true, spin);
                            }
                            img.UnlockFocus();
                        }
                    }
                }
                catch (Exception ex)
                {
                    Log.Warning(ex, "GetImageFromGroups");
                }
            }
            return img;
        }

        public static string GetHtmlResource(string fileName)
        {
            // These paths live under the extension resource folder, not the bundle: views/module/
            // here, and biz/ for GetBizHtmlResource.
            return Path.Combine(SeldeVia.Folder.ExtendResourceFolder, "views/module/" + fileName);
        }

        public static string GetBizHtmlResource(string fileName)
        {
            return Path.Combine(SeldeVia.Folder.ExtendResourceFolder, "biz/" + fileName);
        }

        public static string GetHtmlVersion(string file = null)
        {
            var version = "";
            try
            {

                // Only the first line of the file is used, and the default file is version.asp in
                // the extension resource folder. A missing or empty file, or a read error, gives
                // an empty string.
                var versionFile = string.IsNullOrEmpty(file) ? Path.Combine(SeldeVia.Folder.ExtendResourceFolder, "version.asp") : file;
                if (File.Exists(versionFile))
                {
                    var lines = File.ReadAllLines(versionFile);
                    if (lines.Length > 0)
                        version = lines[0];
                }
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "GetHtmlVersion");
            }
            return version;
        }

        public static string GetString(string key, string locale)
        {
            string Result = key;
            try
            {
                // Falls back to the en.lproj table when the locale's .lproj folder is missing or
                // cannot be opened as a bundle. The key itself is returned, trimmed, when no
                // bundle is found or the lookup throws, and a key missing from the table also
                // comes back as the key.
                string lproj = NSBundle.MainBundle.PathForResource(locale, "lproj");
                NSBundle bundle = lproj == null ?
                NSBundle.FromPath(NSBundle.MainBundle.PathForResource("en", "lproj")) :
                NSBundle.FromPath(lproj) ?? NSBundle.FromPath(NSBundle.MainBundle.PathForResource("en", "lproj"));


                if (bundle != null)
                    Result = bundle.LocalizedString(key, "", "");
            }
            catch (Exception ex)
            {
                Log.Warning("error={0},locale={1},key={2}", ex.ToString(), locale, key);
            }
            return Result.Trim();
        }

        public static string GetCastString(string key, string locale)
        {
            string Result = key;
            try
            {
                // For locale "zh-Hans" this tries zh-Hans-cast.lproj, then zh-hans-cast.lproj,
                // then en-cast.lproj; on error the trimmed key is returned.
                var lproj = NSBundle.MainBundle.PathForResource(
                    $"{locale}-cast", "lproj");
                if (lproj.IsEmpty())
                    lproj = NSBundle.MainBundle.PathForResource(
                        $"{locale.ToLower()}-cast", "lproj");

                if (lproj.IsEmpty())
                    lproj = NSBundle.MainBundle.PathForResource("en-cast", "lproj");

                NSBundle bundle = NSBundle.FromPath(lproj);

                if (bundle != null)
                    Result = bundle.LocalizedString(key, "", "");
            }
            catch (Exception ex)
            {
                Log.Warning("error={0},locale={1},key={2}", ex.ToString(), locale, key);
            }
            return Result.Trim();
        }

        public static string GetCastString(string key)
        {
            // Uses the current UI language like GetString(key), but without falling back to the
            // regular string table.
            return GetCastString(key, AirConfig.Shares.CurrentUILanguage);
        }
    }
}
