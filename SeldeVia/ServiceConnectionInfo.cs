using System;

namespace SeldeVia
{
    /// <summary>
    /// A started device service: its connection, its socket and, for secure links, the SSL
    /// context that AFC and the send/receive calls must use.
    /// </summary>
    public class ServiceConnectionInfo
    {
        private nint secureContext;

        public nint Connection { get; set; }

        public int Socket { get; set; }

        public void SetSecureContext(nint context)
        {
            secureContext = context;
        }

        public nint GetSecureContext()
        {
            return secureContext;
        }

        public bool IsSecure()
        {
            return secureContext != IntPtr.Zero;
        }
    }

    /// <summary>
    /// Fields, not properties: DisconnectFromPhone closes both through ref.
    /// </summary>
    public class HouseArrestConnection
    {
        public nint AfcHandle;

        public int Socket;
    }

    public class FileSharingPackageInfo
    {
    }
}
