/*
 * Helpers for a macOS app built on Xamarin.Mac: resolving bundle resources and localized strings,
 * picking @2x images, slicing sprite strips, keeping a downloaded HTML package current, managing
 * login items, and holding auth token state. ResourcesHelper resolves everything from
 * NSBundle.MainBundle.ResourcePath or the Folder locations, and CheckHtmlResouce compares a local
 * file hash with a server-reported hash on a worker thread before replacing the cached package.
 * Startup resolves two CoreServices constants once in its static constructor, and its login-item
 * methods use them. The comparer pair builds key-based equality, and TokenInfo holds token values
 * that Parse fills and JObject serializes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;
using SeldeVia;
using CoreGraphics;
using ExceptionUtility;
using Foundation;

namespace GarroVik
{
    /// <summary>
    /// Static lookups for bundle files, images, HTML packages and localized text; most members
    /// catch and log exceptions and return a fallback instead of throwing.
    /// </summary>
    public static class ResourcesHelper
    {
        /// <summary>
        /// Bare tool file name; tbCommon.IsDevelop looks for the same name under the bundle's Tools
        /// folder.
        /// </summary>
        public static string ADBFile
        {
            get
            {
                return "adb";
            }
        }

        /// <summary>
        /// Tries GetCastString first (exact locale, then lower-cased locale, then "en"); only when
        /// Compare reports that the result matches the key, meaning no translation was found, does
        /// it retry through GetString(key, locale), which uses a different bundle fallback.
        /// </summary>
        public static string GetString(string key)
        {
            string str = ResourcesHelper.GetCastString(key, AirConfig.Shares.CurrentUILanguage);
            if (str.Compare(key))
                str = ResourcesHelper.GetString(key, AirConfig.Shares.CurrentUILanguage);
            return str;
        }

        /// <summary>
        /// Runs on a named worker from ThreadManager, so it returns at once and callBack is invoked
        /// from that worker, not the caller's thread. callBack fires only after a new package
        /// downloads and its hash matches the server's.
        /// </summary>
        public static void CheckHtmlResouce(EventHandler<ExecuteResultArgs> callBack)
        {
            ThreadManager.Shares.Start("CheckResoure", (ThreadStart)(() =>
            {
                try
                {
                    // The cached copy wins over the bundled one, so after one successful upgrade
                    // the hash compared is that of the downloaded file.
                    string path2 = Path.Combine(Folder.ResourceCacheFolder, "GarroVikAssistant.fc");
                    string str = "";
                    if (!File.Exists(path2))
                    {
                        path2 = ResourcesHelper.GetFile("Tools", "GarroVikAssistant.fc");
                    }

                    if (File.Exists(path2))
                    {
                        // str stays empty when neither file exists, which later forces a download.
                        str = FileHelper.GetFileHash(path2);
                    }

                    // The request URL is built from the version number, soft version and device
                    // type; format is reused below to hold the bundle download URL.
                    string format = string.Format(AirSetting.UrlUpgradeWebPackage, (object)Common.GetVersionNumber(), (object)Common.GetSoftVersion(), (object)AirHelper.Device_Type);
                    ExecuteResult res = WebHelper.Shares.GetString(format);
                    // Code 1 marks a successful HTTP fetch; any other code is only logged and
                    // nothing is downloaded.
                    if (res.Code == 1)
                    {
                        JsonObject jsonString = JsonParser.ParseString(res.ToString());
                        if (jsonString.GetInt("result") == 1)
                        {
                            JsonObject @object = jsonString.GetObject("data");
                            string str2 = @object.GetString("hash", false);
                            format = @object.GetString("bundle", false);
                            // Downloads when there is no local hash or it differs from the server
                            // hash, and only if the server gave a bundle URL. Example: local "a1",
                            // server "b2", bundle set → download; local "b2", server "b2" →
                            // nothing happens.
                            if ((str.IsEmpty() || !str.Compare(str2)) && !format.IsEmpty())
                            {
                                string str3 = Path.Combine(Folder.ResourceCacheFolder, "GarroVikAssistant.fc");
                                Log.Information("[Other]CheckHtmlResouce");
                                try
                                {
                                    // Clears the cache path first so the File.Exists check below
                                    // reflects this download only.
                                    File.Delete(str3);
                                    if (WebHelper.Shares.DownloadFileForSync(format, str3) && File.Exists(str3))
                                    {
                                        str = FileHelper.GetFileHash(str3);
                                        // The download is re-hashed; on a match the cached path is
                                        // passed to callBack, otherwise the downloaded file is
                                        // deleted so a bad copy is never picked up as the cache on
                                        // the next run.
                                        if (str.Compare(str2))
                                        {
                                            Log.Information("[Other]Upgrade HTMLade  Success");
                                            callBack?.Invoke((object)null, new ExecuteResultArgs(str3));
                                        }
                                        else
                                            str3.DeleteFile();
                                    }
                                }
                                catch (IOException ex)
                                {
                                    // IOExceptions around delete and download are logged here;
                                    // other failures reach the outer handler.
                                    Log.Warning((Exception)ex, "CheckResoure");
                                }
                            }
                        }
                    }
                    else
                    {
                        Log.Information("Message: Result=[{0}], Msg=[{1}]", res.ReturnCode, res.Message);
                    }
                }
                catch (Exception ex)
                {
                    Log.Warning(ex, "CheckResoure");
                }
            }), (Action)null, ThreadPriority.Normal);
        }

        /// <summary>
        /// Resolves the image against the app bundle's resource folder.
        /// </summary>
        public static string GetImageFile(string filename, bool twoIcon = true)
        {
            return ResourcesHelper.GetImageFile(Foundation.NSBundle.MainBundle.ResourcePath, filename, twoIcon);
        }

        public static string GetImageFile(string path, string filename, bool twoIcon = true)
        {
            string path2 = "";
            if (AppKit.NSScreen.MainScreen.BackingScaleFactor == (nfloat)2.0 & twoIcon)
            {
                string fileNameWithoutExtension = System.IO.Path.GetFileNameWithoutExtension(filename);
                string extension = System.IO.Path.GetExtension(filename);
                path2 = System.IO.Path.Combine(path, (fileNameWithoutExtension + "@2x") + extension);
                if (!System.IO.File.Exists(path2))
                    path2 = System.IO.Path.Combine(path, filename);
            }
            else
                path2 = System.IO.Path.Combine(path, filename);
            return path2;
        }

        public static string GetFile(string subPath, string filename)
        {
            return Path.Combine(Foundation.NSBundle.MainBundle.ResourcePath, string.Format("{0}/{1}", (object)subPath, (object)filename));
        }

        public static string GetResourcesPath(string subPath)
        {
            return Path.Combine(Foundation.NSBundle.MainBundle.ResourcePath, subPath);
        }

        /// <summary>
        /// Returns null when every path fails, since exceptions are logged and swallowed.
        /// </summary>
        public static AppKit.NSImage GetImage(string filename)
        {
            AppKit.NSImage image = (AppKit.NSImage)null;
            try
            {
                using (new NSAutoreleasePool())
                {
                    // Bundle image lookup uses the name without extension, so "icon.png" and
                    // "icon.tiff" resolve the same way.
                    NSUrl urlForImageResource = Foundation.NSBundle.MainBundle.GetUrlForImageResource(System.IO.Path.GetFileNameWithoutExtension(filename));
                    if (urlForImageResource != null)
                    {
                        NSData data = Foundation.NSData.FromUrl(urlForImageResource);
                        if (data != null)
                        {
                            image = new AppKit.NSImage(data);
                            data.Dispose();
                        }
                    }
                }
                // When the bundle has no match, filename is treated as a file path for NSImage.
                if (image == null)
                {
                    Log.Information("[Image] GetImage From System filepath - filename: [{0}]", (object)filename);
                    image = new AppKit.NSImage(filename);
                }
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "[Image]GetImage");
            }
            return image;
        }

        public static AppKit.NSImage GetResourceGifImage(string fileName, bool hdImage = true)
        {
            try
            {
                string str1 = System.IO.Path.GetFileNameWithoutExtension(fileName);
                string path;
                if (hdImage)
                {
                    nfloat backingScaleFactor = AppKit.NSScreen.MainScreen.BackingScaleFactor;
                    if (backingScaleFactor == (nfloat)2)
                        path = str1 + "@2x.gif";
                    else
                        path = str1 + ".gif";
                    path = System.IO.Path.Combine(Foundation.NSBundle.MainBundle.ResourcePath, path);
                    if (!System.IO.File.Exists(path))
                        path = str1 + ".gif";
                }
                else
                    path = str1 + ".gif";
                return GarroVik.NSImage_Extension.ToImage(path, false);
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "[Image]GetResourceGifImage");
            }
            return (AppKit.NSImage)null;
        }

        /// <summary>
        /// Treats source as a horizontal strip of count equal frames and returns frame index.
        /// Example: 400×50 source, count 4, index 2 → frame width 100, copied from x=200.
        /// </summary>
        public static AppKit.NSImage GetImageFromGroups(AppKit.NSImage source, int index, int count)
        {
            // IsValid rejects the source before any drawing; a zero-size frame instead yields an
            // empty NSImage rather than null.
            if (!source.IsValid())
                return (AppKit.NSImage)null;
            AppKit.NSImage image = (AppKit.NSImage)null;
            using (new NSAutoreleasePool())
            {
                try
                {
                    image = new AppKit.NSImage();
                    if (source != null)
                    {
                        // count is expected to be positive; the frame keeps the full source
                        // height.
                        nfloat width = source.Size.Width / (nfloat)count;
                        nfloat height = source.Size.Height;
                        if ((double)width > 0.0 && (double)height > 0.0)
                        {
                            image = new AppKit.NSImage(new CGSize(width, height));
                            CGRect fromRect = new CGRect((nfloat)0.0f, (nfloat)0.0f, width, height);
                            CGRect cgRect = new CGRect(width * (nfloat)index, (nfloat)0.0f, width, height);
                            image.LockFocus();
                            // The first rectangle is the destination in the new image and the
                            // second is the slice taken from the source.
                            using (NSDictionary hints = new NSDictionary())
                                source.Draw(fromRect, cgRect, AppKit.NSCompositingOperation.Highlight, 1f, true, hints);
                            image.UnlockFocus();
                        }
                    }
                }
                catch (Exception ex)
                {
                    Log.Warning(ex, "[Image]GetImageFromGroups");
                }
            }
            return image;
        }

        public static string GetHtmlResource(string fileName)
        {
            // The file name is appended straight to "GarroVikAssistant.fc" without a separator, so
            // callers pass it with its own leading path part.
            return Path.Combine(Folder.ExtendResourceFolder, "GarroVikAssistant.fc" + fileName);
        }

        /// <summary>
        /// Same construction as GetHtmlResource but under the "Native.fc" package name.
        /// </summary>
        public static string GetBizHtmlResource(string fileName)
        {
            return Path.Combine(Folder.ExtendResourceFolder, "Native.fc" + fileName);
        }

        /// <summary>
        /// Reads the version as the first line of the file; returns "" when the file is missing,
        /// empty or unreadable.
        /// </summary>
        public static string GetHtmlVersion(string file)
        {
            string str = "";
            try
            {
                // An empty argument selects the default GarroVikResources.html in the extend
                // resource folder.
                string path = file.IsEmpty() ? Path.Combine(Folder.ExtendResourceFolder, "GarroVikResources.html") : file;
                if (File.Exists(path))
                {
                    string[] strArray = File.ReadAllLines(path);
                    if (strArray.Length != 0)
                        str = strArray[0];
                }
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "[Other]GetHtmlVersion");
            }
            return str;
        }

        /// <summary>
        /// Looks up key in "&lt;locale&gt;.lproj", falling back to "en.lproj" when that folder is
        /// missing or cannot be opened. NSBundle.LocalizedString returns the key itself when no
        /// entry exists, so untranslated keys come back unchanged.
        /// </summary>
        public static string GetString(string key, string locale)
        {
            string key1 = key;
            try
            {
                string path = Foundation.NSBundle.MainBundle.PathForResource(locale, "lproj");
                NSBundle nsBundle;
                if (path != null)
                    nsBundle = Foundation.NSBundle.FromPath(path) ?? Foundation.NSBundle.FromPath(Foundation.NSBundle.MainBundle.PathForResource("en", "lproj"));
                else
                    nsBundle = Foundation.NSBundle.FromPath(Foundation.NSBundle.MainBundle.PathForResource("en", "lproj"));
                NSBundle resouce = nsBundle;
                if (resouce != null)
                    key1 = resouce.LocalizedString(key, "", "");
            }
            catch (Exception ex)
            {
                Log.Warning("[Other]GetString: {0}  locale:[{1}], key:[{2}]", (object)ex.ToString(), (object)locale, (object)key);
            }
            // The result is trimmed, and so is the key returned on failure.
            return key1.Trim();
        }

        /// <summary>
        /// Unlike GetString, tries the exact locale folder, then its lower-cased form, then "en",
        /// choosing the path before opening the bundle. Example: "zh-Hans" → "zh-Hans.lproj", then
        /// "zh-hans.lproj", then "en.lproj".
        /// </summary>
        public static string GetCastString(string key, string locale)
        {
            string key1 = key;
            try
            {
                string path = Foundation.NSBundle.MainBundle.PathForResource(string.Format("{0}", (object)locale), "lproj");
                if (path.IsEmpty())
                    path = Foundation.NSBundle.MainBundle.PathForResource(string.Format("{0}", (object)locale.ToLower()), "lproj");
                if (path.IsEmpty())
                    path = Foundation.NSBundle.MainBundle.PathForResource("en", "lproj");
                NSBundle resouce = Foundation.NSBundle.FromPath(path);
                if (resouce != null)
                    key1 = resouce.LocalizedString(key, "", "");
            }
            catch (Exception ex)
            {
                Log.Warning("[Other]GetString: {0}  locale:[{1}], key:[{2}]", (object)ex.ToString(), (object)locale, (object)key);
            }
            return key1.Trim();
        }

        /// <summary>
        /// Uses the current UI language from AirConfig.
        /// </summary>
        public static string GetCastString(string key)
        {
            return ResourcesHelper.GetCastString(key, AirConfig.Shares.CurrentUILanguage);
        }
    }

    /// <summary>
    /// Adds and removes the app as a macOS login item through Launch Services P/Invoke, and toggles
    /// a helper login item through ServiceManagement.
    /// </summary>
    public static class Startup
    {
        /// <summary>
        /// Pointers to CoreServices constants filled once by the static constructor; every
        /// LSSharedFileList call below passes them.
        /// </summary>
        private static IntPtr kLSSharedFileListSessionLoginItems;
        private static IntPtr kLSSharedFileListItemLast;

        [DllImport("/System/Library/Frameworks/ApplicationServices.framework/ApplicationServices", EntryPoint = "LSSharedFileListCreate")]
        public static extern IntPtr LSSharedFileListCreate(IntPtr inAllocator, IntPtr inListType, IntPtr listOptions);

        [DllImport("/System/Library/Frameworks/ApplicationServices.framework/ApplicationServices", EntryPoint = "CFRelease", CharSet = CharSet.Unicode)]
        public static extern void CFRelease(IntPtr cf);

        [DllImport("/System/Library/Frameworks/ApplicationServices.framework/ApplicationServices", EntryPoint = "LSSharedFileListInsertItemURL")]
        public static extern IntPtr LSSharedFileListInsertItemURL(IntPtr inList, IntPtr insertAfterThisItem, IntPtr inDisplayName, IntPtr inIconRef, IntPtr inURL, IntPtr inPropertiesToSet, IntPtr inPropertiesToClear);

        [DllImport("/System/Library/Frameworks/ApplicationServices.framework/ApplicationServices", EntryPoint = "LSSharedFileListItemRemove")]
        public static extern IntPtr LSSharedFileListItemRemove(IntPtr inList, IntPtr inItem);

        [DllImport("/System/Library/Frameworks/ApplicationServices.framework/ApplicationServices", EntryPoint = "LSSharedFileListItemResolve")]
        public static extern IntPtr LSSharedFileListItemResolve(IntPtr inItem, IntPtr inFlags, IntPtr outUrl, IntPtr outRef);

        [DllImport("/System/Library/Frameworks/ApplicationServices.framework/ApplicationServices", EntryPoint = "LSSharedFileListCopySnapshot")]
        public static extern IntPtr LSSharedFileListCopySnapshot(IntPtr inList, IntPtr seed);

        [DllImport("/System/Library/Frameworks/ServiceManagement.framework/ServiceManagement", EntryPoint = "SMLoginItemSetEnabled")]
        public static extern bool SMLoginItemSetEnabled(IntPtr aId, bool aEnabled);

        /// <summary>
        /// The constants are exported data symbols, not functions, so they are read with dlopen and
        /// GetIntPtr instead of DllImport.
        /// </summary>
        static Startup()
        {
            IntPtr handle = ObjCRuntime.Dlfcn.dlopen("/System/Library/Frameworks/CoreServices.framework/CoreServices", 0);
            kLSSharedFileListSessionLoginItems = ObjCRuntime.Dlfcn.GetIntPtr(handle, "kLSSharedFileListSessionLoginItems");
            kLSSharedFileListItemLast = ObjCRuntime.Dlfcn.GetIntPtr(handle, "kLSSharedFileListItemLast");
        }

        /// <summary>
        /// Appends the main bundle's URL to the end of the session login items list; failures are
        /// only logged.
        /// </summary>
        public static void EnableLogInItem()
        {
            try
            {
                var loginItems = IntPtr.Zero;
                loginItems = LSSharedFileListCreate(IntPtr.Zero, kLSSharedFileListSessionLoginItems, IntPtr.Zero);
                if (loginItems != IntPtr.Zero)
                {
                    // The item returned by the insert and the list itself are Core Foundation
                    // objects this code owns, so both are released with CFRelease.
                    var tempItem = LSSharedFileListInsertItemURL(loginItems, kLSSharedFileListItemLast, IntPtr.Zero, IntPtr.Zero, Foundation.NSBundle.MainBundle.BundleUrl.Handle, IntPtr.Zero, IntPtr.Zero);
                    if (tempItem != IntPtr.Zero)
                        CFRelease(tempItem);
                    CFRelease(loginItems);
                }
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "[Other]EnableLogInItem");
            }
        }

        /// <summary>
        /// Removes every session login item whose description contains the app name and returns
        /// true if at least one matched.
        /// </summary>
        public static bool DisenableLoginItem()
        {
            bool removed = false;
            try
            {
                var loginItems = IntPtr.Zero;
                var loginItemsArray = IntPtr.Zero;
                loginItems = LSSharedFileListCreate(IntPtr.Zero, kLSSharedFileListSessionLoginItems, IntPtr.Zero);
                if (loginItems != IntPtr.Zero)
                {
                    // Works on a snapshot array so items can be removed from the live list while
                    // the loop runs.
                    loginItemsArray = LSSharedFileListCopySnapshot(loginItems, IntPtr.Zero);
                    if (loginItemsArray != IntPtr.Zero)
                    {
                        NSObject[] items = Foundation.NSArray.ArrayFromHandle<NSObject>(loginItemsArray);
                        for (uint i = 0; i < items.Length; i++)
                        {
                            NSObject item = items[i];
                            // Matching is a substring test on Description, so any item whose
                            // description includes App_Name is removed.
                            if (item.Description.Contains(Common.App_Name))
                            {
                                LSSharedFileListItemRemove(loginItems, item.Handle);
                                removed = true;
                            }
                        }
                        // Releases the snapshot, then the list.
                        CFRelease(loginItemsArray);
                    }
                    CFRelease(loginItems);
                }
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "[Other]DisenableLoginItem");
            }
            return removed;
        }

        /// <summary>
        /// Enables or disables the helper app, identified by its bundle identifier, as a login item
        /// and returns the system call's result; false also covers an exception.
        /// </summary>
        public static bool SMLoginItemSetEnabledHelper(bool aEnabled)
        {
            bool result = false;
            try
            {
                // The CFString handle gives the native call the identifier in the form it expects.
                result = Startup.SMLoginItemSetEnabled(new CoreFoundation.CFString(Common.GarroVikHelperIdentifier).Handle, aEnabled);
                Log.Information("[Other]SMLoginItemSetEnabledHelper, Enable = {0}, Result={1}", (object)aEnabled, (object)result);
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "[Other]SMLoginItemSetEnabledHelper");
            }
            return result;
        }
    }

    /// <summary>
    /// Development-build check.
    /// </summary>
    public static class tbCommon
    {
        /// <summary>
        /// True when the bundle contains Tools/adb; any exception while checking yields false.
        /// </summary>
        public static bool IsDevelop
        {
            get
            {
                bool re = false;
                try
                {
                    re = File.Exists(ResourcesHelper.GetFile("Tools", "adb"));
                }
                catch
                {
                }
                return re;
            }
        }
    }

    /// <summary>
    /// Equality by a projected key: two T values are equal when keySelector gives equal V values
    /// under the comparer. Equals and GetHashCode go through the same key, so they stay consistent
    /// for HashSet, Dictionary and Distinct.
    /// </summary>
    public class CommonEqualityComparer<T, V> : IEqualityComparer<T>
    {
        private Func<T, V> _keySelector;
        private IEqualityComparer<V> _comparer;

        /// <summary>
        /// Compares keys with EqualityComparer&lt;V&gt;.Default.
        /// </summary>
        public CommonEqualityComparer(Func<T, V> keySelector)
            : this(keySelector, EqualityComparer<V>.Default)
        {
        }

        public CommonEqualityComparer(Func<T, V> keySelector, IEqualityComparer<V> comparer)
        {
            this._keySelector = keySelector;
            this._comparer = comparer;
        }

        /// <summary>
        /// keySelector runs on both arguments, so it must accept every value that is compared.
        /// </summary>
        public bool Equals(T x, T y)
        {
            return this._comparer.Equals(this._keySelector(x), this._keySelector(y));
        }

        public int GetHashCode(T obj)
        {
            return this._comparer.GetHashCode(this._keySelector(obj));
        }
    }

    /// <summary>
    /// Factory that lets the key type V be inferred from the selector lambda, so callers only name
    /// T.
    /// </summary>
    public static class Equality<T>
    {
        public static IEqualityComparer<T> CreateComparer<V>(Func<T, V> keySelector)
        {
            return (IEqualityComparer<T>)new CommonEqualityComparer<T, V>(keySelector);
        }

        public static IEqualityComparer<T> CreateComparer<V>(Func<T, V> keySelector, IEqualityComparer<V> comparer)
        {
            return (IEqualityComparer<T>)new CommonEqualityComparer<T, V>(keySelector, comparer);
        }
    }

    /// <summary>
    /// Mutable token state for one mode type: access and refresh tokens, their lifetimes, the times
    /// of the last fetch and refresh, a 2FA flag and a device id.
    /// </summary>
    public class TokenInfo
    {
        /// <summary>
        /// Created per instance in the constructor for callers to synchronize on; no member here
        /// locks it.
        /// </summary>
        public object Locker;

        private string _Mode_Type;

        private string _Token;

        private long _TokenExpired;

        private string _RefreshToken;

        private long _RefreshTokenExpired;

        private long _LastTokenTime;

        private long _LastRefreshTime;

        private bool _NeedVerify2fa;

        private string _DeviceID;


        public string Mode_Type
        {
            get
            {
                return _Mode_Type;
            }
            set
            {
                _Mode_Type = value;
            }
        }

        public string Token
        {
            get
            {
                return _Token;
            }
            set
            {
                _Token = value;
            }
        }

        public long TokenExpired
        {
            get
            {
                return _TokenExpired;
            }
            set
            {
                _TokenExpired = value;
            }
        }

        public string RefreshToken
        {
            get
            {
                return _RefreshToken;
            }
            set
            {
                _RefreshToken = value;
            }
        }

        public long RefreshTokenExpired
        {
            get
            {
                return _RefreshTokenExpired;
            }
            set
            {
                _RefreshTokenExpired = value;
            }
        }

        public long LastTokenTime
        {
            get
            {
                return _LastTokenTime;
            }
            set
            {
                _LastTokenTime = value;
            }
        }

        public long LastRefreshTime
        {
            get
            {
                return _LastRefreshTime;
            }

            set
            {
                _LastRefreshTime = value;
            }
        }

        public bool NeedVerify2fa
        {
            get
            {
                return _NeedVerify2fa;
            }

            set
            {
                _NeedVerify2fa = value;
            }
        }

        public string DeviceID
        {
            get
            {
                return _DeviceID;
            }

            set
            {
                _DeviceID = value;
            }
        }

        /// <summary>
        /// Starts with empty tokens, so IsValid is false until Parse sets both.
        /// </summary>
        public TokenInfo(string mode_Type)
        {
            Locker = new object();
            // Default lifetimes 7200 and 604800, two hours and seven days if read as seconds,
            // matching the Unix-second timestamps Parse stores; Clear restores the same values.
            _TokenExpired = 7200L;
            _RefreshTokenExpired = 604800L;
            Mode_Type = mode_Type;
            Token = "";
            RefreshToken = "";
        }

        /// <summary>
        /// Builds a fresh JSON object on each read; the 2FA flag, device id and last refresh time
        /// are not included.
        /// </summary>
        public Newtonsoft.Json.Linq.JObject JObject
        {
            get
            {
                Newtonsoft.Json.Linq.JObject msg = new Newtonsoft.Json.Linq.JObject();
                msg.Add("token", Token);
                msg.Add("refresh_token", RefreshToken);
                msg.Add("mode_type", Mode_Type);
                msg.Add("token_expired", TokenExpired);
                msg.Add("refresh_token_expired", RefreshTokenExpired);
                msg.Add("last_time", LastTokenTime);

                return msg;
            }
        }

        public string RereshTokenUrl
        {
            get
            {
                return AirSetting.UrlOfRefreshToken;
            }
        }

        public string Device_Type
        {
            get
            {
                return AirHelper.Device_Type;
            }
        }

        /// <summary>
        /// Only keys present in dict overwrite fields, so a reply without "refresh_token" keeps the
        /// old refresh token. Both timestamps are set to now after the keys are read; if a read
        /// throws, the exception is logged and the timestamps are not updated.
        /// </summary>
        public void Parse(JsonObject dict)
        {
            try
            {
                if (dict.ContainsKey("token"))
                {
                    Token = dict.GetString("token", false);
                }

                if (dict.ContainsKey("token_expired"))
                {
                    TokenExpired = dict.GetLong("token_expired");
                }

                if (dict.ContainsKey("refresh_token"))
                {
                    RefreshToken = dict.GetString("refresh_token", false);
                }

                if (dict.ContainsKey("refresh_token_expired"))
                {
                    RefreshTokenExpired = dict.GetLong("refresh_token_expired");
                }
                if (dict.ContainsKey("need_verify_2fa"))
                {
                    NeedVerify2fa = dict.GetBool("need_verify_2fa");
                }
                if (dict.ContainsKey("deviceID"))
                {
                    DeviceID = dict.GetString("deviceID", false);
                }

                LastTokenTime = DateTimeHelper.CurrentUnixSeconds;
                LastRefreshTime = DateTimeHelper.CurrentUnixSeconds;
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "[TokenInfo]Parse");
            }
        }

        /// <summary>
        /// Resets tokens, the 2FA flag, lifetimes and LastTokenTime; Mode_Type, DeviceID and
        /// LastRefreshTime keep their values.
        /// </summary>
        public void Clear()
        {
            Token = "";
            RefreshToken = "";
            NeedVerify2fa = false;
            TokenExpired = 7200;
            RefreshTokenExpired = 604800;
            LastTokenTime = 0;
        }

        /// <summary>
        /// Requires both tokens to be non-empty; expiry times are not checked here.
        /// </summary>
        public bool IsValid
        {
            get
            {
                return Token.IsNotEmpty() && RefreshToken.IsNotEmpty();
            }
        }
    }
}
