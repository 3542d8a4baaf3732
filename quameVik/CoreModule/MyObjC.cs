using System;
using System.Runtime.InteropServices;

namespace quameVik.CoreModule
{
    /// <summary>
    /// Direct Objective-C message sends.
    /// </summary>
    public static class MyObjC
    {
        [DllImport("/usr/lib/libobjc.dylib", EntryPoint = "objc_msgSend")]
        public static extern IntPtr IntPtr_objc_msgSend(IntPtr receiver, IntPtr selector);
    }
}
