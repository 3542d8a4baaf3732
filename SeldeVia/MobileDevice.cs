using System;
using System.Runtime.InteropServices;

namespace SeldeVia
{
    /// <summary>
    /// P/Invoke bindings to Apple's MobileDevice framework (AMDevice*, AMDService*, AFC*) and the
    /// socket calls used on the service connections it hands out.
    /// </summary>
    public static class MobileDevice
    {
        internal const string DllPath = "/System/Library/PrivateFrameworks/MobileDevice.framework/MobileDevice";

        const string LibSystem = "/usr/lib/libSystem.dylib";

        [DllImport(DllPath, CallingConvention = CallingConvention.Cdecl)]
        public static extern int AMDeviceNotificationSubscribe(DeviceNotificationCallback callback, uint unused0, uint unused1, uint unused2, ref nint notification);

        [DllImport(DllPath, CallingConvention = CallingConvention.Cdecl)]
        public static extern int AMDeviceNotificationUnsubscribe(nint notification);

        [DllImport(DllPath, CallingConvention = CallingConvention.Cdecl)]
        public static extern nint AMDeviceCopyDeviceIdentifier(nint device);

        [DllImport(DllPath, CallingConvention = CallingConvention.Cdecl)]
        public static extern int AMDeviceGetInterfaceType(nint device);

        [DllImport(DllPath, CallingConvention = CallingConvention.Cdecl)]
        public static extern int AMDeviceConnect(nint device);

        [DllImport(DllPath, CallingConvention = CallingConvention.Cdecl)]
        public static extern int AMDeviceDisconnect(nint device);

        [DllImport(DllPath, CallingConvention = CallingConvention.Cdecl)]
        public static extern int AMDeviceStartSession(nint device);

        [DllImport(DllPath, CallingConvention = CallingConvention.Cdecl)]
        public static extern int AMDeviceStopSession(nint device);

        [DllImport(DllPath, CallingConvention = CallingConvention.Cdecl)]
        public static extern int AMDeviceValidatePairing(nint device);

        [DllImport(DllPath, CallingConvention = CallingConvention.Cdecl)]
        public static extern int AMDevicePair(nint device);

        [DllImport(DllPath, CallingConvention = CallingConvention.Cdecl)]
        public static extern int AMDevicePairWithOptions(nint device, nint options);

        [DllImport(DllPath, CallingConvention = CallingConvention.Cdecl)]
        public static extern int AMDeviceUnpair(nint device);

        [DllImport(DllPath, CallingConvention = CallingConvention.Cdecl)]
        public static extern void AMDeviceRelease(nint device);

        [DllImport(DllPath, EntryPoint = "AMDeviceCopyValue", CallingConvention = CallingConvention.Cdecl)]
        static extern nint AMDeviceCopyValueNative(nint device, nint domain, nint key);

        [DllImport(DllPath, CallingConvention = CallingConvention.Cdecl)]
        public static extern int AMDeviceSecureStartService(nint device, nint serviceName, nint options, ref nint serviceConnection);

        [DllImport(DllPath, CallingConvention = CallingConvention.Cdecl)]
        public static extern int AMDeviceStartService(nint device, nint serviceName, ref int socket, nint unknown);

        [DllImport(DllPath, CallingConvention = CallingConvention.Cdecl)]
        public static extern int AMDServiceConnectionGetSocket(nint serviceConnection);

        [DllImport(DllPath, CallingConvention = CallingConvention.Cdecl)]
        public static extern nint AMDServiceConnectionGetSecureIOContext(nint serviceConnection);

        [DllImport(DllPath, EntryPoint = "AMDServiceConnectionSend", CallingConvention = CallingConvention.Cdecl)]
        static extern nint AMDServiceConnectionSendNative(nint serviceConnection, ref uint data, nint length);

        [DllImport(DllPath, EntryPoint = "AMDServiceConnectionSend", CallingConvention = CallingConvention.Cdecl)]
        static extern nint AMDServiceConnectionSendNative(nint serviceConnection, nint data, nint length);

        [DllImport(DllPath, EntryPoint = "AMDServiceConnectionReceive", CallingConvention = CallingConvention.Cdecl)]
        static extern nint AMDServiceConnectionReceiveNative(nint serviceConnection, ref uint data, nint length);

        [DllImport(DllPath, EntryPoint = "AMDServiceConnectionReceive", CallingConvention = CallingConvention.Cdecl)]
        static extern nint AMDServiceConnectionReceiveNative(nint serviceConnection, nint data, nint length);

        [DllImport(DllPath, CallingConvention = CallingConvention.Cdecl)]
        public static extern int AMDPostNotification(int socket, nint notification, uint userInfo);

        [DllImport(DllPath, CallingConvention = CallingConvention.Cdecl)]
        public static extern int AFCConnectionOpen(int socket, uint ioTimeout, ref nint connection);

        [DllImport(DllPath, CallingConvention = CallingConvention.Cdecl)]
        public static extern int AFCConnectionSetSecureContext(nint connection, nint secureContext);

        [DllImport(DllPath, CallingConvention = CallingConvention.Cdecl)]
        public static extern int AFCConnectionClose(nint connection);

        [DllImport(DllPath, CallingConvention = CallingConvention.Cdecl)]
        public static extern int AFCConnectionInvalidate(nint connection);

        [DllImport(DllPath, CallingConvention = CallingConvention.Cdecl)]
        public static extern int AFCDirectoryOpen(nint connection, nint path, ref nint directory);

        [DllImport(DllPath, EntryPoint = "AFCDirectoryRead", CallingConvention = CallingConvention.Cdecl)]
        static extern int AFCDirectoryReadNative(nint connection, nint directory, ref nint entry);

        [DllImport(DllPath, CallingConvention = CallingConvention.Cdecl)]
        public static extern int AFCDirectoryClose(nint connection, nint directory);

        [DllImport(DllPath, CallingConvention = CallingConvention.Cdecl)]
        public static extern int AFCDirectoryCreate(nint connection, nint path);

        [DllImport(DllPath, CallingConvention = CallingConvention.Cdecl)]
        public static extern int AFCRemovePath(nint connection, nint path);

        [DllImport(DllPath, CallingConvention = CallingConvention.Cdecl)]
        public static extern int AFCRenamePath(nint connection, nint oldPath, nint newPath);

        [DllImport(DllPath, CallingConvention = CallingConvention.Cdecl)]
        public static extern int AFCFileInfoOpen(nint connection, nint path, ref nint info);

        [DllImport(DllPath, CallingConvention = CallingConvention.Cdecl)]
        public static extern int AFCKeyValueRead(nint info, ref nint key, ref nint value);

        [DllImport(DllPath, CallingConvention = CallingConvention.Cdecl)]
        public static extern int AFCKeyValueClose(nint info);

        [DllImport(DllPath, CallingConvention = CallingConvention.Cdecl)]
        public static extern int AFCGetFileInfo(nint connection, nint path, ref nint info, ref uint size);

        [DllImport(DllPath, CallingConvention = CallingConvention.Cdecl)]
        public static extern int AFCFileRefOpen(nint connection, nint path, ulong mode, ref ulong fileRef);

        [DllImport(DllPath, CallingConvention = CallingConvention.Cdecl)]
        public static extern int AFCFileRefRead(nint connection, ulong fileRef, byte[] buffer, ref nuint length);

        [DllImport(DllPath, CallingConvention = CallingConvention.Cdecl)]
        public static extern int AFCFileRefWrite(nint connection, ulong fileRef, byte[] buffer, nuint length);

        [DllImport(DllPath, CallingConvention = CallingConvention.Cdecl)]
        public static extern int AFCFileRefSeek(nint connection, ulong fileRef, long offset, ulong whence);

        [DllImport(DllPath, CallingConvention = CallingConvention.Cdecl)]
        public static extern int AFCFileRefTell(nint connection, ulong fileRef, ref ulong position);

        [DllImport(DllPath, CallingConvention = CallingConvention.Cdecl)]
        public static extern int AFCFileRefSetFileSize(nint connection, ulong fileRef, ulong size);

        [DllImport(DllPath, CallingConvention = CallingConvention.Cdecl)]
        public static extern int AFCFileRefUnlock(nint connection, ulong fileRef);

        [DllImport(DllPath, CallingConvention = CallingConvention.Cdecl)]
        public static extern int AFCFileRefClose(nint connection, ulong fileRef);

        [DllImport(LibSystem, EntryPoint = "send", SetLastError = true)]
        static extern nint SendNative(int socket, ref uint buffer, nint length, int flags);

        [DllImport(LibSystem, EntryPoint = "send", SetLastError = true)]
        static extern nint SendNative(int socket, nint buffer, nint length, int flags);

        [DllImport(LibSystem, EntryPoint = "recv", SetLastError = true)]
        static extern nint RecvNative(int socket, ref uint buffer, nint length, int flags);

        [DllImport(LibSystem, EntryPoint = "recv", SetLastError = true)]
        static extern nint RecvNative(int socket, nint buffer, nint length, int flags);

        [DllImport(LibSystem, EntryPoint = "close", SetLastError = true)]
        public static extern int closesocket(int socket);

        /// <summary>
        /// Null when the framework returns no value; the CF strings made for the query and the
        /// returned value are released here.
        /// </summary>
        public static object AMDeviceCopyValue(nint device, string domain, string key)
        {
            nint cfDomain = domain == null ? IntPtr.Zero : CoreFoundation.StringToCFString(domain);
            nint cfKey = key == null ? IntPtr.Zero : CoreFoundation.StringToCFString(key);
            try
            {
                nint value = AMDeviceCopyValueNative(device, cfDomain, cfKey);
                if (value == IntPtr.Zero)
                {
                    return null;
                }
                object result = CoreFoundation.ManagedTypeFromCFType(value);
                CoreFoundation.CFRelease(value);
                return result;
            }
            finally
            {
                if (cfDomain != IntPtr.Zero)
                {
                    CoreFoundation.CFRelease(cfDomain);
                }
                if (cfKey != IntPtr.Zero)
                {
                    CoreFoundation.CFRelease(cfKey);
                }
            }
        }

        /// <summary>
        /// Gives the next entry name, or null once the listing is exhausted.
        /// </summary>
        public static int AFCDirectoryRead(nint connection, nint directory, ref string name)
        {
            nint entry = IntPtr.Zero;
            int result = AFCDirectoryReadNative(connection, directory, ref entry);
            name = (result == 0 && entry != IntPtr.Zero) ? Marshal.PtrToStringUTF8(entry) : null;
            return result;
        }

        public static int AMDServiceConnectionSend(nint serviceConnection, ref uint data, int length)
        {
            return (int)AMDServiceConnectionSendNative(serviceConnection, ref data, length);
        }

        public static int AMDServiceConnectionSend(nint serviceConnection, nint data, int length)
        {
            return (int)AMDServiceConnectionSendNative(serviceConnection, data, length);
        }

        public static int AMDServiceConnectionReceive(nint serviceConnection, ref uint data, int length)
        {
            return (int)AMDServiceConnectionReceiveNative(serviceConnection, ref data, length);
        }

        public static int AMDServiceConnectionReceive(nint serviceConnection, nint data, int length)
        {
            return (int)AMDServiceConnectionReceiveNative(serviceConnection, data, length);
        }

        public static int send(int socket, ref uint buffer, int length, int flags)
        {
            return (int)SendNative(socket, ref buffer, length, flags);
        }

        public static int send(int socket, nint buffer, int length, int flags)
        {
            return (int)SendNative(socket, buffer, length, flags);
        }

        public static int recv(int socket, ref uint buffer, int length, int flags)
        {
            return (int)RecvNative(socket, ref buffer, length, flags);
        }

        public static int recv(int socket, nint buffer, int length, int flags)
        {
            return (int)RecvNative(socket, buffer, length, flags);
        }

        public static uint htonl(uint value)
        {
            return (uint)System.Net.IPAddress.HostToNetworkOrder((int)value);
        }

        public static uint ntohl(uint value)
        {
            return (uint)System.Net.IPAddress.NetworkToHostOrder((int)value);
        }

        /// <summary>
        /// Device notifications arrive on the run loop of the thread that subscribed. The main
        /// thread already runs its loop; any other thread has to run its own.
        /// </summary>
        public static bool ShouldRunLoop()
        {
            return !Foundation.NSThread.IsMain;
        }
    }
}
