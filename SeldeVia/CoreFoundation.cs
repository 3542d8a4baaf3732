using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Text;

namespace SeldeVia
{
    public enum CFPropertyListFormat : long
    {
        kCFPropertyListBinaryFormat_v1_0 = 200
    }

    public enum CFPropertyListMutabilityOptions : ulong
    {
        kCFPropertyListImmutable = 0
    }

    /// <summary>
    /// The device code's own bridge to Apple's CoreFoundation: it turns property-list values into
    /// CF objects and back for the MobileDevice calls.
    /// </summary>
    public static class CoreFoundation
    {
        const string DllPath = "/System/Library/Frameworks/CoreFoundation.framework/CoreFoundation";

        const long kCFNumberSInt64Type = 4;

        const long kCFNumberFloat64Type = 6;

        /// <summary>
        /// CF dates count seconds from 2001-01-01 UTC.
        /// </summary>
        static readonly DateTime absoluteTimeBase = new DateTime(2001, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        static bool libraryChecked;

        static nint library;

        static nint Library
        {
            get
            {
                if (!libraryChecked)
                {
                    libraryChecked = true;
                    NativeLibrary.TryLoad(DllPath, out library);
                }
                return library;
            }
        }

        public static bool InitDllSuccess
        {
            get
            {
                return Library != IntPtr.Zero;
            }
        }

        public static nint kCFAllocatorDefault
        {
            get
            {
                return IntPtr.Zero;
            }
        }

        public static nint kCFStreamPropertyDataWritten
        {
            get
            {
                return Marshal.ReadIntPtr(NativeLibrary.GetExport(Library, "kCFStreamPropertyDataWritten"));
            }
        }

        [DllImport(DllPath)]
        public static extern void CFRelease(nint cf);

        [DllImport(DllPath)]
        public static extern void CFRunLoopRun();

        [DllImport(DllPath)]
        static extern nuint CFGetTypeID(nint cf);

        [DllImport(DllPath)]
        static extern nuint CFStringGetTypeID();

        [DllImport(DllPath)]
        static extern nuint CFNumberGetTypeID();

        [DllImport(DllPath)]
        static extern nuint CFBooleanGetTypeID();

        [DllImport(DllPath)]
        static extern nuint CFDictionaryGetTypeID();

        [DllImport(DllPath)]
        static extern nuint CFArrayGetTypeID();

        [DllImport(DllPath)]
        static extern nuint CFDataGetTypeID();

        [DllImport(DllPath)]
        static extern nuint CFDateGetTypeID();

        [DllImport(DllPath)]
        static extern nint CFStringGetLength(nint str);

        [DllImport(DllPath)]
        static extern void CFStringGetCharacters(nint str, CFRange range, [Out] char[] buffer);

        [DllImport(DllPath)]
        static extern nint CFStringCreateWithCharacters(nint allocator, [In] char[] chars, nint numChars);

        [DllImport(DllPath)]
        [return: MarshalAs(UnmanagedType.I1)]
        static extern bool CFNumberIsFloatType(nint number);

        [DllImport(DllPath)]
        [return: MarshalAs(UnmanagedType.I1)]
        static extern bool CFNumberGetValue(nint number, nint theType, out long value);

        [DllImport(DllPath)]
        [return: MarshalAs(UnmanagedType.I1)]
        static extern bool CFNumberGetValue(nint number, nint theType, out double value);

        [DllImport(DllPath)]
        static extern nint CFNumberCreate(nint allocator, nint theType, ref long value);

        [DllImport(DllPath)]
        static extern nint CFNumberCreate(nint allocator, nint theType, ref double value);

        [DllImport(DllPath)]
        [return: MarshalAs(UnmanagedType.I1)]
        static extern bool CFBooleanGetValue(nint boolean);

        [DllImport(DllPath)]
        static extern nint CFRetain(nint cf);

        [DllImport(DllPath)]
        static extern nint CFDictionaryGetCount(nint dict);

        [DllImport(DllPath)]
        static extern void CFDictionaryGetKeysAndValues(nint dict, [Out] nint[] keys, [Out] nint[] values);

        [DllImport(DllPath)]
        static extern nint CFDictionaryCreateMutable(nint allocator, nint capacity, nint keyCallBacks, nint valueCallBacks);

        [DllImport(DllPath)]
        static extern void CFDictionarySetValue(nint dict, nint key, nint value);

        [DllImport(DllPath)]
        static extern nint CFArrayGetCount(nint array);

        [DllImport(DllPath)]
        static extern nint CFArrayGetValueAtIndex(nint array, nint index);

        [DllImport(DllPath)]
        static extern nint CFArrayCreateMutable(nint allocator, nint capacity, nint callBacks);

        [DllImport(DllPath)]
        static extern void CFArrayAppendValue(nint array, nint value);

        [DllImport(DllPath, EntryPoint = "CFDataCreate")]
        static extern nint CFDataCreateNative(nint allocator, nint bytes, nint length);

        [DllImport(DllPath, EntryPoint = "CFDataGetLength")]
        static extern nint CFDataGetLengthNative(nint data);

        [DllImport(DllPath)]
        public static extern nint CFDataGetBytePtr(nint data);

        [DllImport(DllPath)]
        static extern double CFDateGetAbsoluteTime(nint date);

        [DllImport(DllPath)]
        static extern nint CFDateCreate(nint allocator, double at);

        [DllImport(DllPath)]
        public static extern nint CFWriteStreamCreateWithAllocatedBuffers(nint alloc, nint bufferAllocator);

        [DllImport(DllPath)]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool CFWriteStreamOpen(nint stream);

        [DllImport(DllPath)]
        public static extern void CFWriteStreamClose(nint stream);

        [DllImport(DllPath)]
        public static extern nint CFWriteStreamCopyProperty(nint stream, nint propertyName);

        [DllImport(DllPath)]
        public static extern nint CFPropertyListWriteToStream(nint propertyList, nint stream, CFPropertyListFormat format, ref nint errorString);

        [DllImport(DllPath)]
        public static extern nint CFPropertyListCreateFromXMLData(nint allocator, nint xmlData, CFPropertyListMutabilityOptions mutabilityOption, ref nint errorString);

        [DllImport(DllPath)]
        static extern nint CFPropertyListCreateXMLData(nint allocator, nint propertyList);

        public static nint CFDataCreate(nint allocator, nint bytes, int length)
        {
            return CFDataCreateNative(allocator, bytes, length);
        }

        public static int CFDataGetLength(nint data)
        {
            return (int)CFDataGetLengthNative(data);
        }

        /// <summary>
        /// NUL-terminated copy of the text in unmanaged memory, for the C string arguments of the
        /// AFC calls.
        /// </summary>
        public static nint StringToHeap(string src, Encoding encoding)
        {
            byte[] bytes = encoding.GetBytes(src ?? string.Empty);
            nint buffer = Marshal.AllocHGlobal(bytes.Length + 1);
            Marshal.Copy(bytes, 0, buffer, bytes.Length);
            Marshal.WriteByte(buffer, bytes.Length, 0);
            return buffer;
        }

        public static nint StringToCFString(string value)
        {
            char[] chars = (value ?? string.Empty).ToCharArray();
            return CFStringCreateWithCharacters(kCFAllocatorDefault, chars, chars.Length);
        }

        public static string ReadCFStringFromIntPtr(nint str)
        {
            if (str == IntPtr.Zero)
            {
                return null;
            }
            int length = (int)CFStringGetLength(str);
            char[] buffer = new char[length];
            CFStringGetCharacters(str, new CFRange(0, length), buffer);
            return new string(buffer);
        }

        /// <summary>
        /// Strings, numbers, booleans, data, dates, arrays (List&lt;object&gt;) and dictionaries
        /// (Dictionary&lt;object, object&gt;); any other CF type gives null.
        /// </summary>
        public static object ManagedTypeFromCFType(nint cf)
        {
            if (cf == IntPtr.Zero)
            {
                return null;
            }
            nuint type = CFGetTypeID(cf);
            if (type == CFStringGetTypeID())
            {
                return ReadCFStringFromIntPtr(cf);
            }
            if (type == CFNumberGetTypeID())
            {
                if (CFNumberIsFloatType(cf))
                {
                    CFNumberGetValue(cf, (nint)kCFNumberFloat64Type, out double real);
                    return real;
                }
                CFNumberGetValue(cf, (nint)kCFNumberSInt64Type, out long integer);
                return integer;
            }
            if (type == CFBooleanGetTypeID())
            {
                return CFBooleanGetValue(cf);
            }
            if (type == CFDataGetTypeID())
            {
                byte[] bytes = new byte[CFDataGetLength(cf)];
                Marshal.Copy(CFDataGetBytePtr(cf), bytes, 0, bytes.Length);
                return bytes;
            }
            if (type == CFDateGetTypeID())
            {
                return absoluteTimeBase.AddSeconds(CFDateGetAbsoluteTime(cf)).ToLocalTime();
            }
            if (type == CFArrayGetTypeID())
            {
                int count = (int)CFArrayGetCount(cf);
                List<object> list = new List<object>(count);
                for (int i = 0; i < count; i++)
                {
                    list.Add(ManagedTypeFromCFType(CFArrayGetValueAtIndex(cf, i)));
                }
                return list;
            }
            if (type == CFDictionaryGetTypeID())
            {
                int count = (int)CFDictionaryGetCount(cf);
                nint[] keys = new nint[count];
                nint[] values = new nint[count];
                CFDictionaryGetKeysAndValues(cf, keys, values);
                Dictionary<object, object> dict = new Dictionary<object, object>(count);
                for (int i = 0; i < count; i++)
                {
                    dict[ManagedTypeFromCFType(keys[i])] = ManagedTypeFromCFType(values[i]);
                }
                return dict;
            }
            return null;
        }

        /// <summary>
        /// The caller owns the returned object and releases it with CFRelease.
        /// </summary>
        public static nint CFTypeFromManagedType(object value)
        {
            switch (value)
            {
                case null:
                    return IntPtr.Zero;
                case string text:
                    return StringToCFString(text);
                case bool boolean:
                    return CFRetain(Marshal.ReadIntPtr(NativeLibrary.GetExport(Library, boolean ? "kCFBooleanTrue" : "kCFBooleanFalse")));
                case float:
                case double:
                case decimal:
                {
                    double real = Convert.ToDouble(value);
                    return CFNumberCreate(kCFAllocatorDefault, (nint)kCFNumberFloat64Type, ref real);
                }
                case byte[] bytes:
                {
                    GCHandle pin = GCHandle.Alloc(bytes, GCHandleType.Pinned);
                    try
                    {
                        return CFDataCreateNative(kCFAllocatorDefault, pin.AddrOfPinnedObject(), bytes.Length);
                    }
                    finally
                    {
                        pin.Free();
                    }
                }
                case DateTime date:
                    return CFDateCreate(kCFAllocatorDefault, (date.ToUniversalTime() - absoluteTimeBase).TotalSeconds);
                case IDictionary dictionary:
                {
                    nint dict = CFDictionaryCreateMutable(kCFAllocatorDefault, 0, NativeLibrary.GetExport(Library, "kCFTypeDictionaryKeyCallBacks"), NativeLibrary.GetExport(Library, "kCFTypeDictionaryValueCallBacks"));
                    foreach (DictionaryEntry entry in dictionary)
                    {
                        nint key = CFTypeFromManagedType(entry.Key);
                        nint item = CFTypeFromManagedType(entry.Value);
                        CFDictionarySetValue(dict, key, item);
                        CFRelease(key);
                        if (item != IntPtr.Zero)
                        {
                            CFRelease(item);
                        }
                    }
                    return dict;
                }
                case IEnumerable items:
                {
                    nint array = CFArrayCreateMutable(kCFAllocatorDefault, 0, NativeLibrary.GetExport(Library, "kCFTypeArrayCallBacks"));
                    foreach (object entry in items)
                    {
                        nint item = CFTypeFromManagedType(entry);
                        if (item != IntPtr.Zero)
                        {
                            CFArrayAppendValue(array, item);
                            CFRelease(item);
                        }
                    }
                    return array;
                }
                default:
                {
                    long integer = Convert.ToInt64(value);
                    return CFNumberCreate(kCFAllocatorDefault, (nint)kCFNumberSInt64Type, ref integer);
                }
            }
        }

        /// <summary>
        /// Parses property-list data (XML or binary) into managed values; null when it does not
        /// parse.
        /// </summary>
        public static object ManagedPropertyListFromXMLData(byte[] data)
        {
            nint cfData = CFTypeFromManagedType(data);
            if (cfData == IntPtr.Zero)
            {
                return null;
            }
            nint error = IntPtr.Zero;
            nint plist = CFPropertyListCreateFromXMLData(kCFAllocatorDefault, cfData, CFPropertyListMutabilityOptions.kCFPropertyListImmutable, ref error);
            CFRelease(cfData);
            if (plist == IntPtr.Zero)
            {
                return null;
            }
            object result = ManagedTypeFromCFType(plist);
            CFRelease(plist);
            return result;
        }

        /// <summary>
        /// The value as XML property-list text, for the log.
        /// </summary>
        public static string CreatePlistString(object value)
        {
            nint plist = CFTypeFromManagedType(value);
            if (plist == IntPtr.Zero)
            {
                return string.Empty;
            }
            string text = string.Empty;
            nint data = CFPropertyListCreateXMLData(kCFAllocatorDefault, plist);
            if (data != IntPtr.Zero)
            {
                byte[] bytes = new byte[CFDataGetLength(data)];
                Marshal.Copy(CFDataGetBytePtr(data), bytes, 0, bytes.Length);
                text = Encoding.UTF8.GetString(bytes);
                CFRelease(data);
            }
            CFRelease(plist);
            return text;
        }
    }
}
