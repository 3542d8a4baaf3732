using System;
using System.Runtime.InteropServices;

namespace SeldeVia
{
    /// <summary>
    /// A log line from libDIHConfig.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate void DIH_PrintCallback_Delegate(IntPtr hObject, string message);

    /// <summary>
    /// A phone (client id) connected to or disconnected from the Bluetooth input service.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate void DIH_ConnectChangedCallback_Delegate(IntPtr hObject, string clientId, [MarshalAs(UnmanagedType.I1)] bool connected);
}
