using System.Runtime.InteropServices;

namespace SeldeVia
{
    /// <summary>
    /// What the framework passes to the device notification callback.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct AMDeviceNotificationCallbackInfo
    {
        public nint Device;

        public ConnectNotificationMessage Message;

        public uint NotificationId;
    }

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate void DeviceNotificationCallback(ref AMDeviceNotificationCallbackInfo callbackInfo);

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate void DeviceRestoreNotificationCallback(nint device);

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate void DeviceDfuNotificationCallback(nint device);
}
