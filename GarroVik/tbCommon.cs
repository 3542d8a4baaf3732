/*
 * Holds app-wide UI constants and icons, a reusable equality comparer that matches objects by a
 * projected key, and a check for a development marker file.
 */
using AppKit;
using CoreGraphics;
using Foundation;
using System;
using System.Collections.Generic;
using System.IO;

namespace GarroVik
{
    public struct CommonSetting
    {
        public static double NotifyWindowCloseTime => 1;
        /// <summary>
        /// Expression-bodied, so LocalImage is called again on every access instead of the image
        /// being stored here.
        /// </summary>
        public static NSImage RefreshIcon => NSImage_Extension.LocalImage("file-refresh.png");

        /// <summary>
        /// refresh the whole device page
        /// </summary>
        public static NSImage RefreshDeviceIcon => NSImage_Extension.LocalImage("refresh.png");

        /// <summary>
        /// back action
        /// </summary>
        public static NSImage GoBackIcon => NSImage_Extension.LocalImage("back.png");
        public static NSImage CombinDownIcon => NSImage_Extension.LocalImage("down.png");

        public static float CustomizedMenuItemHeight => 38;
    }

    /// <summary>
    /// Equals and GetHashCode project through the same selector and comparer, which keeps equal
    /// objects hashing alike as Distinct, HashSet and Dictionary require; a selector x =&gt; x.Id
    /// treats two objects with the same Id as duplicates.
    /// </summary>
    public class CommonEqualityComparer<T, V> : IEqualityComparer<T>
    {
        private Func<T, V> keySelector;
        private IEqualityComparer<V> comparer;

        public CommonEqualityComparer(Func<T, V> keySelector, IEqualityComparer<V> comparer)
        {
            this.keySelector = keySelector;
            this.comparer = comparer;
        }

        public CommonEqualityComparer(Func<T, V> keySelector)
            : this(keySelector, EqualityComparer<V>.Default) { }


        public bool Equals(T x, T y)
        {
            return this.comparer.Equals(keySelector(x), keySelector(y));
        }

        public int GetHashCode(T obj)
        {
            return this.comparer.GetHashCode(keySelector(obj));
        }
    }

    public static class tbCommon
    {
        /// <summary>
        /// Characters a device or file name may not contain, as shown to the user.
        /// </summary>
        public const string InvalidFileName = "\\/:*?\"<>|";

        /// <summary>
        /// Re-checked on every read: true only when the Script/develop.dll file located by
        /// ResourcesHelper exists, and any exception from the lookup yields false.
        /// </summary>
        public static bool IsDevelop
        {
            get
            {
                bool result = false;
                try
                {
                    result = File.Exists(ResourcesHelper.GetFile("Script", "develop.dll"));
                }
                catch { }
                return result;
            }
        }
    }
}
