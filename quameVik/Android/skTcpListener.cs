/*
 * Accepts TCP clients on a local port and hands each accepted socket to subscribers of the static
 * Callback. The static constructor starts the accept loop on a named thread as soon as the class
 * is first touched, so reading Port or calling any member starts listening. The port starts at
 * 30001 and is moved up past ports that already have active listeners before binding. Port then
 * reports the port that was actually chosen.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Net.Sockets;
using System.Net;
using quameVik.CoreFoundation;

namespace quameVik.Android
{
    /// <summary>
    /// Tcp监听 请求 带//接受请求与键接
    /// </summary>
    public class skTcpListener
    {
        /// <summary>
        /// Raised with the accepted Socket as sender and EventArgs.Empty; handlers must cast sender
        /// to Socket, and the listener does not close it afterwards.
        /// </summary>
        public static event EventHandler Callback;
        //3000/4000 端口开发的时候修改
        static int _port = 30001;
        public static int Port
        {
            get { return _port; }
        }
        /// <summary>
        /// 分配空间的BUFFER 大小
        /// </summary>
        public const int BUFFER_SIZE = 2 * 1024 * 1024;


        static TcpListener listener;
        static Thread tdListener;
        static skTcpListener()
        {
            _port = 30001;
            tdListener = new Thread(stTcpListenerAccept);
            tdListener.Name = "skTcpListener.tdListener";
            tdListener.Start();

        }

        public static void Init(bool runInThread = false)
        {
            if (tdListener == null)
            {
                tdListener = new Thread(stTcpListenerAccept);
                tdListener.IsBackground = true;
                if (runInThread)
                {
                    tdListener.Start();
                }
                else
                {
                    stTcpListenerAccept();
                }
            }
        }

        /// <summary>
        /// Takes a snapshot of the ports of every active TCP listener on the machine.
        /// </summary>
        public static List<int> GetPortInUsed()
        {
            var ipGlobalProperties = System.Net.NetworkInformation.IPGlobalProperties.GetIPGlobalProperties();
            IPEndPoint[] ipEndPoints = ipGlobalProperties.GetActiveTcpListeners();

            List<int> portUsed = new List<int>();
            foreach (var item in ipEndPoints)
            {
                portUsed.Add(item.Port);
            }
            return portUsed;
        }

        /// <summary>
        /// Returns true when the port is already held by an active listener and false when no
        /// listener reports it.
        /// </summary>
        public static bool CheckPortCanUse(int port)
        {
            List<int> listPort = GetPortInUsed();

            return listPort.Contains(port);
        }

        /// <summary>
        /// Walks upward from portStart until it finds a port that is absent from a single listener
        /// snapshot. For example, with 30001 and 30002 listening, a start of 30001 returns 30003.
        /// Ports taken after the snapshot are not seen.
        /// </summary>
        public static int GetAvailablePort(int portStart)
        {
            int port = portStart;
            List<int> listPortInuse = GetPortInUsed();
            while (true)
            {
                if (!listPortInuse.Contains(port))// 端口未探测出被使用 
                {
                    break;
                }
                port++;
            }
            return port;
        }

        /// <summary>
        /// Binds on all interfaces with 20-second timeouts and 2 MB buffers per client. If no
        /// Callback is subscribed when a client arrives, that client is closed and accepting
        /// continues. Any exception, including a failed bind, ends the listener after it is logged.
        /// </summary>
        static void stTcpListenerAccept()
        {
            try
            {
                // The port is resolved here on the listener thread, so Port can still read 30001
                // until this line has run.
                _port = GetAvailablePort(_port);
                listener = new TcpListener(IPAddress.Any, _port);
                listener.Server.ReceiveTimeout = 20000;
                listener.Server.SendTimeout = 20000;
                MyLog.LogFile(string.Format("Local IP:{0}, SkTcpListener.Listen({1})", Common.GetIPAddress(), _port.ToString()), "AdbProcess", true);
                listener.Start();
                while (true)
                {
                    var client = listener.AcceptSocket();
                    client.SendTimeout = 20000;
                    client.ReceiveTimeout = 20000;
                    client.ReceiveBufferSize = BUFFER_SIZE;
                    client.SendBufferSize = BUFFER_SIZE;
                    MyLog.LogFile("AcceptSocket", "AdbProcess", true);
                    // The handler is started through ThreadMgr.StartWithPara rather than called
                    // inline, and the closure captures this iteration's client. With no subscriber
                    // the socket is closed straight away.
                    if (Callback != null)
                        ThreadMgr.StartWithPara((state) => { skTcpListener.Callback(client, EventArgs.Empty); }, null, "", true, ApartmentState.Unknown, -1);
                    else
                        client.Close();
                }
            }
            catch (Exception ex)
            {
                Common.LogException(ex, "skTcpListener.tdListener");
            }
        }
    }

}
