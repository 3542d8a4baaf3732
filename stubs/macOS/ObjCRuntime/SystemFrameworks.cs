// Stand-in for the macOS system frameworks the program imports by absolute path (/System/Library/Frameworks/...): such a
// path that this host lacks is loaded from the same path under the app folder, where stubs/native puts a C stand-in of
// the framework (IOKit, ApplicationServices, ServiceManagement). Registered when this assembly is first used.
using System;
using System.IO;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Runtime.Loader;

namespace ObjCRuntime
{
	static class SystemFrameworks
	{
#pragma warning disable CA2255 // the stand-in's own start, in both the program and the tests
		[ModuleInitializer]
		internal static void Register () => AssemblyLoadContext.Default.ResolvingUnmanagedDll += (assembly, path) => Load (path);

		internal static IntPtr Load (string path)
		{
			return Path.IsPathRooted (path) && NativeLibrary.TryLoad (Path.Join (AppContext.BaseDirectory, path), out var handle) ? handle : IntPtr.Zero;
		}
	}
}
