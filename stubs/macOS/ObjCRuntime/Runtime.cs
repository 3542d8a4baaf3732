// Stand-in for the macOS ObjCRuntime framework: Runtime (native object pointers to managed objects), holding only the members this program calls.
// Pointers here only ever come from native libraries of the Mac, here the C stand-ins of stubs/native, which make no Objective-C
// object: no managed object stands behind them.
using System;
using Foundation;

namespace ObjCRuntime
{
	public static class Runtime
	{
		public static T GetNSObject<T> (IntPtr ptr) where T : NSObject => null;

		public static NSObject TryGetNSObject (IntPtr ptr) => null;
	}
}
