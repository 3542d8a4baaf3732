/*
 * Helpers over the Objective-C runtime. They provide cached class and selector handle lookups,
 * loading of a nib-backed view or window from a managed type, finding an element of an NSArray by
 * class name, and a reflection probe of a non-public NSBundle property. The class and selector
 * caches are static dictionaries, each guarded by its own lock object. Both are created once in
 * the static constructor and never cleared.
 */
using AppKit;
using Foundation;
using ObjCRuntime;
using System;
using System.Collections.Generic;
using System.Reflection;

namespace quameVik.CoreModule
{
    public class MyDylib
    {
        /// <summary>
        /// Selector handles resolved once, during type initialization.
        /// </summary>
        private static readonly IntPtr sel_dealloc = Selector.GetHandle("dealloc");

        private static readonly IntPtr sel_release = Selector.GetHandle("release");

        private static readonly IntPtr sel_retainCount = Selector.GetHandle("retainCount");

        private static readonly IntPtr sel_retain = Selector.GetHandle("retain");

        private static readonly IntPtr sel_Autorelease = Selector.GetHandle("autorelease");

        private static readonly IntPtr sel_Alloc = Selector.GetHandle("alloc");

        private static readonly IntPtr sel_init = Selector.GetHandle("init");

        private static object _lock_SelList;

        private static object _lock_ClassList;

        private static IntPtr objcRegisterSelectorReference;

        private static Dictionary<string, IntPtr> dicClass;

        private static Dictionary<string, IntPtr> dicSelector;

        private static Dictionary<string, Type> dicObject;

        public static bool IsDirectBinding
        {
            get
            {
                bool result = false;
                // Reads a non-public instance property named "Registrar" on NSBundle by
                // reflection; if the property is absent or its value is not a bool, the result is
                // false.
                PropertyInfo property = typeof(NSBundle).GetProperty("Registrar", BindingFlags.Instance | BindingFlags.NonPublic);
                if (property != null)
                {
                    object value = property.GetValue(NSBundle.MainBundle);
                    if (value is bool)
                    {
                        result = (bool)value;
                    }
                }
                return result;
            }
        }

        static MyDylib()
        {
            _lock_SelList = new object();
            _lock_ClassList = new object();
            objcRegisterSelectorReference = IntPtr.Zero;
            dicClass = new Dictionary<string, IntPtr>();
            dicSelector = new Dictionary<string, IntPtr>();
            dicObject = new Dictionary<string, Type>();
        }

        public static NSObject LoadNibNamed(Type type, NSObject owner = null)
        {
            NSObject result = null;
            // The nib name is the last dot-separated segment of the full type name; for example,
            // "A.B.MainView" gives "MainView".
            string[] nameParts = type.FullName.Split(new char[1]
            {
                '.'
            }, StringSplitOptions.RemoveEmptyEntries);
            string nibName = nameParts[nameParts.Length - 1];
            if (!string.IsNullOrEmpty(nibName))
            {
                // Only NSView and NSWindow subclasses are handled, each loaded through a new view
                // or window controller; any other type yields null.
                if (type.IsSubclassOf(typeof(NSView)))
                {
                    return new NSViewController(nibName, NSBundle.MainBundle).View;
                }
                if (type.IsSubclassOf(typeof(NSWindow)))
                {
                    return new NSWindowController(nibName).Window;
                }
            }
            return result;
        }

        internal static IntPtr NSObject_objc_msgSend_retainCount(IntPtr a)
        {
            // Sends the retainCount message to the handle through MyObjC and returns the raw reply
            // as a pointer-sized value.
            return MyObjC.IntPtr_objc_msgSend(a, Selector.GetHandle("retainCount"));
        }

        public static NSObject GetValue(string nibName, NSArray aryValue, Type type)
        {
            NSObject result = null;
            if (aryValue != null)
            {
                for (nuint index = 0; index < aryValue.Count; index++)
                {
                    IntPtr handle = aryValue.ValueAt(index);
                    // Compares each element's Objective-C class name with nibName and returns the
                    // managed object for the first match; it returns null if nothing matches or
                    // the array is null.
                    if (new NSObject(handle).Class.Name == nibName)
                    {
                        result = (NSObject)Runtime.TryGetNSObject(handle);
                        break;
                    }
                }
            }
            return result;
        }

        public static IntPtr GetClass(string className)
        {
            IntPtr result = IntPtr.Zero;
            lock (_lock_ClassList)
            {
                // The first lookup of a name asks the runtime and caches whatever handle comes
                // back, so later calls for that name return the cached value without asking again.
                if (!dicClass.ContainsKey(className))
                {
                    dicClass[className] = Class.GetHandle(className);
                }
                result = dicClass[className];
                return result;
            }
        }

        public static IntPtr GetSelector(string itemName)
        {
            IntPtr result = IntPtr.Zero;
            lock (_lock_SelList)
            {
                // Same caching scheme as GetClass, but under a separate lock, so selector and
                // class lookups never wait on each other.
                if (!dicSelector.ContainsKey(itemName))
                {
                    dicSelector[itemName] = Selector.GetHandle(itemName);
                }
                result = dicSelector[itemName];
                return result;
            }
        }
    }
}
