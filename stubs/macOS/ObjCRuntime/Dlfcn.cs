// Stand-in for the macOS ObjCRuntime framework: Dlfcn (dlopen/dlsym over .NET's NativeLibrary), holding only the members this program calls.
using System;
using System.Runtime.InteropServices;

namespace ObjCRuntime
{
	public static class Dlfcn
	{
		public static IntPtr dlopen (string path, int mode)
		{
			if (string.IsNullOrEmpty (path))
				return IntPtr.Zero;
			return NativeLibrary.TryLoad (path, out var handle) ? handle : SystemFrameworks.Load (path);
		}

		public static IntPtr dlsym (IntPtr handle, string symbol)
		{
			if (handle == IntPtr.Zero || string.IsNullOrEmpty (symbol))
				return IntPtr.Zero;
			return NativeLibrary.TryGetExport (handle, symbol, out var address) ? address : IntPtr.Zero;
		}

		public static int dlclose (IntPtr handle)
		{
			if (handle == IntPtr.Zero)
				return -1;
			NativeLibrary.Free (handle);
			return 0;
		}

		// The pointer stored at the symbol (for exported constants).
		public static IntPtr GetIntPtr (IntPtr handle, string symbol)
		{
			var p = dlsym (handle, symbol);
			return p == IntPtr.Zero ? IntPtr.Zero : Marshal.ReadIntPtr (p);
		}
	}
}
