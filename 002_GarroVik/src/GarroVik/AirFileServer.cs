/*
 * Runs one shared TCP listener that accepts incoming file-transfer connections and hands each one
 * to TransferManager on its own thread. Start registers StartThread with ThreadManager unless that
 * named thread is already alive. StartThread picks a port, publishes it in FILE_SERVER_PORT, binds
 * to the local IP and loops on AcceptSocket while _running holds. Stop clears _running and stops
 * the listener, so the blocked accept throws and the loop's handler ends the loop without
 * restarting it.
 */
using System;
using System.Net;
using System.Net.Sockets;
using LocalizationResources;
using SeldeVia;
using System.Threading;
using Serilog;

namespace GarroVik
{
    public class AirFileServer
    {
        private static AirFileServer _shares = null;
        private TcpListener listener;
        private bool _running = false;

        /// <summary>
        /// StartThread overwrites this with the chosen port number as text, and BatchTask reads it
        /// with ToInt32 to advertise this server's port to the receiving device.
        /// </summary>
        public static string FILE_SERVER_PORT = LocalizedStrings.Instance.Get("Starting");

        private AirFileServer()
        {
        }

        public static AirFileServer Shares
        {
            get
            {
                if (_shares == null)
                {
                    _shares = new AirFileServer();
                }
                return _shares;
            }
        }

        /// <summary>
        /// _running is set before the alive check, so calling Start while the thread already runs
        /// just returns and leaves the flag true.
        /// </summary>
        public void Start(string fromModule)
        {
            _running = true;
            Log.Information(LocalizedStrings.Instance.Get("AirFileServerStart"), fromModule);
            try
            {
                if (ThreadManager.Shares.IsAlive(LocalizedStrings.Instance.Get("GarroVikFileServer")))
                {
                    return;
                }
                ThreadManager.Shares.Add(LocalizedStrings.Instance.Get("GarroVikFileServer"), StartThread);
            }
            catch (Exception e)
            {
                Log.Warning(e, LocalizedStrings.Instance.Get("GarroVikFileServer"));
            }
        }

        /// <summary>
        /// Called from the accept loop's error handler. Besides stopping the listener, it passes
        /// AbortAll the same localized Server name that StartThread uses as the prefix of each
        /// per-client thread name.
        /// </summary>
        private void StopListener()
        {
            if (listener != null)
            {
                try
                {
                    listener.Stop();
                }
                catch (System.Threading.ThreadAbortException)
                {
                }
                catch (Exception ex)
                {
                    Console.WriteLine(LocalizedStrings.Instance.Get("StopServerError") + ex.ToString());
                }
            }
            ThreadManager.Shares.AbortAll(LocalizedStrings.Instance.Get("Server"));
        }

        public void Stop()
        {
            try
            {
                // Cleared before the listener is stopped, so when AcceptSocket throws, the loop's
                // handler sees false and does not register StartThread again.
                _running = false;
                if (listener != null)
                {
                    try
                    {
                        listener.Stop();
                    }
                    catch { }
                }
                ThreadManager.Shares.Abort(LocalizedStrings.Instance.Get("GarroVikFileServer"), "");
                ThreadManager.Shares.AbortAll(LocalizedStrings.Instance.Get("Server"));
            }
            catch (System.Threading.ThreadAbortException)
            {
            }
            catch (Exception ex)
            {
                Log.Warning(ex, LocalizedStrings.Instance.Get("StopServerError"));
            }
        }

        public void StartThread()
        {
            try
            {
                string serverIp = Common.GetIPAddress();
                Log.Information("Server IP:{0}", serverIp);
                if (string.IsNullOrEmpty(serverIp))
                {
                    return;
                }
                int serverPort = GetAvailablePort();

                FILE_SERVER_PORT = serverPort.ToString();

                IPAddress ip;
                if (!IPAddress.TryParse(serverIp, out ip))
                {
                    return;
                }

                listener = new TcpListener(ip, serverPort);
                listener.Start();

                AirSocket.Shares.PushPCInfo();

                while (_running)
                {
                    try
                    {
                        Log.Information(LocalizedStrings.Instance.Get("ServerStart"), serverIp, serverPort);
                        // Checked before each blocking accept; a lost AirSocket connection ends
                        // the loop, and the finally block then stops the listener.
                        if (!AirSocket.Shares.IsConnected)
                        {
                            break;
                        }
                        Socket client = listener.AcceptSocket();
                        client.SendBufferSize = 1024 * 30;
                        client.ReceiveBufferSize = 1024 * 30;
                        client.ReceiveTimeout = 5000;
                        client.SendTimeout = 5000;
                        Log.Information("Blocking:{0}, Client: {1}", client.Blocking, client.RemoteEndPoint.ToString());
                        // Each handler thread is named with the current Unix milliseconds appended
                        // to the Server prefix. Its delegate wraps the accepted socket, which has
                        // 30 KB buffers and 5-second timeouts, in a TaskSocket for
                        // TransferManager.
                        string name = LocalizedStrings.Instance.Get("Server") + DateTimeHelper.CurrentUnixMilliseconds.ToString();
                        ThreadManager.Shares.Add(name, delegate ()
                        {
                            TransferManager.ShareInstance.Add(new TaskSocket(client));
                        });
                    }
                    catch
                    {
                        // Any failure in accepting or setting up a handler tears down the listener
                        // and the per-client threads. If Stop has not been called, StartThread is
                        // registered again under the same name, so it picks a port and binds
                        // again.
                        StopListener();
                        if (_running)
                        {
                            ThreadManager.Shares.Add(LocalizedStrings.Instance.Get("GarroVikFileServer"), StartThread, true);
                        }
                        break;
                    }
                }
            }
            catch (System.Threading.ThreadAbortException)
            {
            }
            catch (SocketException socketE)
            {
                Log.Warning(socketE, LocalizedStrings.Instance.Get("BindServerError"));
            }
            finally
            {
                if (listener != null)
                {
                    listener.Stop();
                }
            }
        }

        /// <summary>
        /// Probes ports upward from 30001. For each one, AirHelper.DoTaskAndReturn runs netstat
        /// with the given arguments, and the loop moves on while the output with newlines removed
        /// is non-empty. The first port with empty output is returned; if the helper throws, the
        /// port being probed at that moment is returned.
        /// </summary>
        private int GetAvailablePort()
        {
            int port = 30000;
            try
            {
                bool result = false;
                do
                {
                    port += 1;

                    result = false;

                    result = !AirHelper.DoTaskAndReturn("netstat", new string[] { "-an", " | grep LISTEN | grep " + port }).Replace("\n", "").IsEmpty();

                } while (result);
            }
            catch (Exception e)
            {
                Log.Warning(e, LocalizedStrings.Instance.Get("GetPortError"));
            }
            return port;
        }
    }
}
