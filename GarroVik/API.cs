using System;
using System.Runtime.InteropServices;

namespace GarroVik
{
    /// <summary>
    /// Native helpers of the capture code: loading a framework, reading a pointer a library
    /// exports as data, four-character codes, and copying structures to and from unmanaged
    /// memory. A library or symbol that cannot be found gives IntPtr.Zero.
    /// </summary>
    public static class API
    {
        public static IntPtr LoadLibrary(string path)
        {
            IntPtr handle;
            return NativeLibrary.TryLoad(path, out handle) ? handle : IntPtr.Zero;
        }

        /// <summary>
        /// The pointer stored in the exported variable name of a loaded library.
        /// </summary>
        public static IntPtr GetField(IntPtr handle, string name)
        {
            IntPtr address;
            if (handle == IntPtr.Zero || !NativeLibrary.TryGetExport(handle, name, out address))
            {
                return IntPtr.Zero;
            }
            return Marshal.ReadIntPtr(address);
        }

        /// <summary>
        /// A four-character code as a number, first character highest: "glob" is 0x676C6F62.
        /// </summary>
        public static uint GetValue(string fourCharCode)
        {
            uint value = 0;
            foreach (var c in fourCharCode)
            {
                value = (value << 8) | (byte)c;
            }
            return value;
        }

        /// <summary>
        /// A copy of value in newly allocated unmanaged memory (freed by the caller).
        /// </summary>
        public static IntPtr CreateStructPtr<T>(T value) where T : struct
        {
            var ptr = Marshal.AllocCoTaskMem(Marshal.SizeOf<T>());
            Marshal.StructureToPtr(value, ptr, false);
            return ptr;
        }

        public static T CreateStruct<T>(IntPtr ptr) where T : struct
        {
            return Marshal.PtrToStructure<T>(ptr);
        }
    }
}
