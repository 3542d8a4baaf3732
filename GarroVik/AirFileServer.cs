/*
 * Runs a TCP listener on this machine's IP address, on the first port from 30001 upward for which
 * lsof prints nothing, and hands each accepted socket to TransferManager as a TaskSocket on its
 * own managed thread. Start runs StartThread on a ThreadManager thread keyed by a constant, and
 * returns early while that thread is alive. StartThread writes the chosen port into
 * FILE_SERVER_PORT and calls AirSocket.Shares.PushPCInfo before it accepts. The accept loop runs
 * while mblnIsRunning is set and AirSocket reports a connection. Stop clears the flag, stops the
 * listener and aborts both the listener thread and the per-connection threads.
 */
using System;
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using SeldeVia;

namespace GarroVik
{
    public class AirFileServer
    {
        /// <summary>
        /// Key of the listener thread: Start checks it to avoid a second listener, Stop aborts it,
        /// and a failed accept re-adds StartThread under it.
        /// </summary>
        private const string _cntThreadkey = "AirFileServer.Start";
        /// <summary>
        /// Prefix of every per-connection thread key; StartThread appends a millisecond timestamp,
        /// and Stop and StopWithoutAbort pass the bare prefix to AbortAll.
        /// </summary>
        private const string _cntThreadTCPkey = "AirFileServer.TCP.";

        private static AirFileServer mServer = null;

        private TcpListener mTcpServer = null;

        private bool mblnIsRunning = false;

        /// <summary>
        /// Starts as "30001" and is overwritten with the port StartThread picked, e.g. "30003" when
        /// lsof reports 30001 and 30002 in use.
        /// </summary>
        public static string FILE_SERVER_PORT = "30001";

        /// <summary>
        /// Private so the only instance comes from Shares.
        /// </summary>
        private AirFileServer() { }

        public static AirFileServer Shares
        {
            get
            {
                if (mServer == null)
                {
                    mServer = new AirFileServer();
                }

                return mServer;
            }
        }


        public void Start(string fromModule)
        {
            // The flag is set before the alive check, so it is re-armed even when Start returns
            // early; fromModule is only logged.
            mblnIsRunning = true;
            Log.Information("AirFileServer.Start->{0}", fromModule);
            try
            {
                if (ThreadManager.Shares.IsAlive(_cntThreadkey))
                {
                    return;
                }
                ThreadManager.Shares.Add(
                    _cntThreadkey,
                    () =>
                    {
                        StartThread();
                    });
            }
            catch (Exception e)
            {
                // ThreadManager failures are logged and swallowed; the caller gets no signal that
                // no listener started.
                Log.Warning(e, _cntThreadkey);
            }
        }

        /// <summary>
        /// Runs on the listener thread from the accept loop's error path, so it stops the listener
        /// and the connection threads but leaves the listener thread and mblnIsRunning alone; the
        /// caller then decides whether to restart.
        /// </summary>
        private void StopWithoutAbort()
        {
            if (mTcpServer != null)
            {
                try
                {
                    mTcpServer.Stop();
                }
                catch (ThreadAbortException)
                {
                }
                catch (Exception ex)
                {
                    Console.WriteLine("StopWithoutAbort->" + ex.ToString());
                }
            }

            ThreadManager.Shares.AbortAll(_cntThreadTCPkey);
        }

        public void Stop()
        {
            try
            {
                // The flag is cleared before the listener stops, so the exception that Stop raises
                // in a blocked AcceptSocket takes the loop's catch without scheduling a restart.
                mblnIsRunning = false;

                if (mTcpServer != null)
                {
                    try
                    {
                        mTcpServer.Stop();
                    }
                    catch
                    {
                    }
                }

                ThreadManager.Shares.Abort(_cntThreadkey, "");
                ThreadManager.Shares.AbortAll(_cntThreadTCPkey);
            }
            catch (ThreadAbortException)
            {
            }
            catch (Exception e)
            {
                Log.Warning(e, "AirFileServer.Stop");
            }
        }



        public void StartThread()
        {
            try
            {
                // With no IP address, or one that does not parse, the method returns without
                // listening.
                string strIp = Common.GetIPAddress();
                Log.Information("AirFileServer.StartThread -> strIp: {0}", strIp);
                if (string.IsNullOrEmpty(strIp))
                {
                    return;
                }

                // The port is chosen and published before the IP is parsed, so FILE_SERVER_PORT
                // can change even when no listener is created.
                int port = getUsablePort();
                FILE_SERVER_PORT = port.ToString();
                IPAddress localAddr;
                if (!IPAddress.TryParse(strIp, out localAddr))
                {
                    return;
                }

                mTcpServer = new TcpListener(localAddr, port);
                mTcpServer.Start();

                // Called only after the listener is bound, when FILE_SERVER_PORT already holds the
                // new port.
                AirSocket.Shares.PushPCInfo();

                while (mblnIsRunning)
                {
                    try
                    {
                        // Perform a blocking call to accept requests.   
                        Log.Information("AirFileServer.StartThread->Waiting for a connection: {0}, {1}", strIp, port);
                        // When AirSocket is not connected the loop exits without a restart, and
                        // the finally block stops the listener.
                        if (!AirSocket.Shares.IsConnected)
                        {
                            break;
                        }
                        // Blocks until a client connects; stopping the listener makes this throw
                        // into the catch below.
                        Socket client = mTcpServer.AcceptSocket();
                        // 30 * 1024 = 30720-byte buffers, with 5000 ms send and receive timeouts.
                        client.SendBufferSize = 30 * 1024;
                        client.ReceiveBufferSize = 30 * 1024;
                        client.ReceiveTimeout = 5000;
                        client.SendTimeout = 5000;
                        Log.Information("AirFileServer.StartThread->Connected! Is Blocking = {0}, RemoteEndPoint = {1}", client.Blocking, client.RemoteEndPoint.ToString());

                        // Process the request in a thread.  
                        string thread_key = _cntThreadTCPkey + DateTimeHelper.CurrentUnixMilliseconds;
                        ThreadManager.Shares.Add(
                            thread_key,
                            () =>
                            {
                                // Each iteration declares its own client, so every lambda captures
                                // the socket accepted in that iteration.
                                TransferManager.ShareInstance.Add(new TaskSocket(client));
                            });
                    }
                    catch
                    {
                        // Any failure in an iteration tears down the listener and the connection
                        // threads; if Stop has not been called, a fresh StartThread is queued
                        // under the listener key (it picks a port again), and this thread leaves
                        // the loop.
                        StopWithoutAbort();

                        if (mblnIsRunning)
                        {

                            ThreadManager.Shares.Add(_cntThreadkey, StartThread, true);
                        }

                        break;
                    }
                }
            }
            catch (ThreadAbortException)
            {
            }
            catch (SocketException se)
            {
                Log.Warning(se, "AirFileServer.StartThread");
            }
            finally
            {
                // Stop listening for new clients.  
                if (mTcpServer != null)
                {
                    // Runs on every exit, including the early breaks.
                    mTcpServer.Stop();
                }
            }
        }

        /// <summary>
        /// Probes ports 30001, 30002, … by running lsof -i :port, and treats any output left after
        /// removing newlines as in use; e.g. output for 30001 and none for 30002 returns 30002. If
        /// lsof throws, the port reached so far is returned.
        /// </summary>
        private int getUsablePort()
        {
            int port = 30000;
            try
            {
                Boolean isExists = false;
                do
                {
                    port++;
                    isExists = false;
                    var strLsofResult = AirHelper.DoTaskAndReturn("/usr/sbin/lsof", new string[2] { "-i", ":" + port})
                        .Replace("\n", "");
                    isExists = !strLsofResult.IsEmpty();
                } while (isExists);

            }
            catch(Exception e)
            {
                Log.Warning(e, "getUsablePort");
            }
            return port;
        }
    }
}
