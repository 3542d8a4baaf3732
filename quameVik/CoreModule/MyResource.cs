/*
 * Loads image and data resources from the resource folder. The static constructor records each
 * file's extension by base name and reads the main screen's backing scale factor. GetImagePath
 * uses both to build paths, choosing "@2x" names on 2x screens. Images loaded from disk, or cut
 * from a horizontal strip, are cached by path in a dictionary under a lock. GetImage falls back to
 * named system images when no file is found.
 */
using AppKit;
using quameVik.CoreFoundation;
using CoreGraphics;
using Foundation;
using ObjCRuntime;
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;

namespace quameVik.CoreModule
{
    public static class MyResource
    {


        /// <summary>
        /// Main screen backing scale factor, captured once in the static constructor; later screen
        /// changes are not picked up.
        /// </summary>
        private static nfloat _scaleFactor = 0;

        static object _lockImgList;

        static Dictionary<string, NSImage> _dicImg;

        /// <summary>
        /// Maps a file's name without extension to its extension, for example "icon" to ".png";
        /// when two files share a base name, the last one listed wins.
        /// </summary>
        static Dictionary<string, string> _dicExten;
        /// <summary>
        /// 向上箭头的图片
        /// </summary>
        public static NSImage SortAscending { get { return GetImageNamed("NSAscendingSortIndicator"); } }

        /// <summary>
        /// 向下箭头的图片
        /// </summary>
        public static NSImage SortDescending { get { return GetImageNamed("NSDescendingSortIndicator"); } }

        /// <summary>
        /// 屏幕缩放比例
        /// </summary>
        public static int ScaleFactor
        {
            get
            {
              
                // Convert.ToInt32 rounds to the nearest integer, so a factor of 2.0 gives 2.
                return Convert.ToInt32(_scaleFactor);
            }
        }

        static MyResource()
        {
            _lockImgList = new object();
            _dicImg = new Dictionary<string, NSImage>();
            _dicExten = new Dictionary<string, string>();
            // Directory.GetFiles lists only the top level of the resource folder, so files in
            // subfolders get no extension entry.
            foreach (var itemFile in Directory.GetFiles(Folder.ResourceFolder))
            {
                var name = Path.GetFileNameWithoutExtension(itemFile);
                var exten = Path.GetExtension(itemFile);
                _dicExten[name] = exten;
            }

            _scaleFactor = NSScreen.MainScreen.BackingScaleFactor;
        }

        /// <summary>
        /// 获取资源的路径
        /// </summary>
        /// <param name="resName"></param>
        /// <returns></returns>
        public static string GetImagePath(string resName, string resDir = "")
        {
            string resPath = string.Empty;

            if (String.IsNullOrEmpty(resDir))
            {
                resDir = Folder.ResourceFolder;
            }
            string itemName = Path.GetFileNameWithoutExtension(resName);
            string itemExten = Path.GetExtension(resName);
            if (_scaleFactor == 2)
            {
                itemName += "@2x";
            }

            // The map is keyed by the full resName and filled only from the resource folder, yet
            // it is consulted for any resDir, and only when the name has no extension.
            if (String.IsNullOrEmpty(itemExten) && _dicExten.ContainsKey(resName))
            {
                itemExten = _dicExten[resName];
            }

            resPath = Path.Combine(resDir, itemName + itemExten);

            return resPath;
        }

        /// <summary>
        /// 获取资源图片
        /// 资源图片默认是放在Resources目录
        /// </summary>
        /// <param name="resName"></param>
        /// <returns></returns>
        public static NSImage GetImage(string resName)
        {
            // A missing file makes the private loader return null, and the name is then looked up
            // among named images with its extension removed.
            NSImage img = GetImage(GetImagePath(resName), null);
            if (img == null)
            {
                img = GetImageNamed(resName);
            }

            return img;
        }


        /// <summary>
        /// 获取资源图片
        /// 支持GIF图片，自动添加@2x
        /// </summary>
        /// <param name="itemPath"></param>
        /// <returns></returns>
        static NSImage GetImage(string itemPath, NSImage itemValue)
        {
            NSImage objValue = null;

            lock (_lockImgList)
            {
                try
                {
                    // A non-null itemValue is only stored in the cache under itemPath and
                    // returned; GetImageByIndex uses this to cache the tiles it cuts.
                    if (itemValue != null)
                    {
                        _dicImg[itemPath] = itemValue;
                        objValue = itemValue;
                        return objValue;
                    }

                    if (_dicImg.ContainsKey(itemPath))
                    {
                        objValue = _dicImg[itemPath];
                    }
                    else if (File.Exists(itemPath))// 图片是存在
                    {
                        objValue = new NSImage(itemPath);
                        if (objValue != null)
                        {
                            _dicImg[itemPath] = objValue;
                        }
                    }
                    else
                    {
                        // When the @2x file is absent, the path without "@2x" is tried and cached
                        // under that shorter key, so the @2x path is checked on disk again on the
                        // next call.
                        itemPath = itemPath.Replace("@2x", ""); // 去掉@2x
                        if (File.Exists(itemPath)) // 图片是存在
                        {
                            objValue = new NSImage(itemPath);
                            if (objValue != null)
                            {
                                _dicImg[itemPath] = objValue;
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Errors are logged, and the method returns whatever was found before the
                    // failure, or null.
                    CoreFoundation.Common.LogException(ex.ToString(), "CoreModule.MyResource.GetImage");
                }
            }
            return objValue;
        }

   

        /// <summary>
        /// 从系统当中获取图片
        /// </summary>
        /// <param name="resName"></param>
        /// <returns></returns>
        public static NSImage GetImageNamed(NSImageName resName)
        {
            NSImage img = null;
            try
            {
                img = NSImage.ImageNamed(resName);
            }
            catch (Exception ex)
            {
                CoreFoundation.Common.LogException(ex.ToString(), "CoreModule.MyResource.GetImage");
            }

            return img;
        }

        /// <summary>
        /// 从系统当中获取图片
        /// </summary>
        /// <param name="resName"></param>
        /// <returns></returns>
        public static NSImage GetImageNamed(string resName)
        {
            NSImage img = null;
            try
            {
                // The extension is removed before the lookup, so "Sort.png" looks for the image
                // named "Sort".
                img = NSImage.ImageNamed(Path.GetFileNameWithoutExtension(resName));
            }
            catch (Exception ex)
            {
                CoreFoundation.Common.LogException(ex.ToString(), "CoreModule.MyResource.GetImage");
            }
            return img;
        }

        /// <summary>
        /// 获得拼接图上连续索引的图片
        /// 只能单点水平单向的拼接图
        /// </summary>
        /// <param name="resName"></param>
        /// <param name="index"></param>
        /// <param name="totalCount"></param>
        /// <returns></returns>
        public static NSImage GetImageByIndex(string resName, int index, int totalCount)
        {
            NSImage objImage = null;
            try
            {
                String resPath = GetImagePath(resName) + "_" + index.ToString();
                if (_dicImg.ContainsKey(resPath))
                {
                    objImage = _dicImg[resPath];
                }
                else
                {
                    NSImage fullImage = GetImage(resName);
                    // Each tile is the full width divided by totalCount, at full height; a 400×40
                    // strip with totalCount 4 gives 100×40 tiles, and index 2 copies source x from
                    // 200 to 300.
                    objImage = new NSImage(new CGSize(fullImage.Size.Width / totalCount, fullImage.Size.Height));
                    objImage.LockFocus();
                    {
                        CGRect cutRectOnDest = new CGRect(0, 0, objImage.Size.Width, objImage.Size.Height);
                        CGRect cutRectOnSrc = new CGRect(objImage.Size.Width * index, 0, objImage.Size.Width, objImage.Size.Height);

                        fullImage.DrawInRect(cutRectOnDest, cutRectOnSrc, NSCompositingOperation.SourceOver, 1.0f);
                    }
                    objImage.UnlockFocus();

                    GetImage(resPath, objImage);
                }
            }
            catch (Exception ex)
            {
                // If GetImage finds no strip, fullImage is null, the resulting exception is logged
                // and null is returned.
                CoreFoundation.Common.LogException(ex.ToString(), "CoreModule.MyResource.GetImageByIndex");
            }
            return objImage;
        }

        /// <summary>
        /// 获取资源数据
        /// 资源文件默认是放在Resources目录
        /// </summary>
        /// <param name="strName"></param>
        /// <returns></returns>
        public static byte[] GetData(string strName)
        {
            // strName is joined to the resource folder as given, with no @2x or extension lookup;
            // a missing file returns null.
            string resPath = System.IO.Path.Combine(Folder.ResourceFolder, strName);
            if (File.Exists(resPath))
            {
                return File.ReadAllBytes(resPath);
            }
            return null;
        }
    }
}
