using System;
using System.Net;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Text;
using System.Collections.Generic;
using WebSocket4Net;
using ErrorEventArgs = SuperSocket.ClientEngine.ErrorEventArgs;

namespace GarroVik
{
    public class AirTcpClient
    {
        #region event
        public event EventHandler Opened;
        public event EventHandler Closed;
        public event EventHandler<ErrorEventArgs> Error;
        public event EventHandler<MessageReceivedEventArgs> MessageReceived;
        #endregion
        #region trigger event
        private void OnOpened()
        {
            if (Opened != null)
                Opened(this, EventArgs.Empty);
        }
        
        private void OnClosed()
        {
            if (Closed != null)
                Closed(this, EventArgs.Empty);
        }
        
        private void OnError(string errMsg)
        {
            if (Error != null)
                Error(this, new ErrorEventArgs(new Exception(errMsg)));
        }
        
        private void OnMessageReceived(string msg)
        {
            if (MessageReceived != null)
                MessageReceived(this, new MessageReceivedEventArgs(msg));
        }
        #endregion
        #region  socket functions
        /// <summary>
        /// 确保socket被关闭
        /// </summary>
        /// <returns>曾经关闭,返回true,返回false表示socket为空或者是关闭的</returns>
        private bool EnsureSocketClosed()
        {
            // Returns true only when a connected socket was closed here, so callers raise Closed
            // at most once per socket. A socket that is already disconnected is not closed and
            // stays referenced.
            bool ret = false;
            try
            {
                if (mClient != null && mClient.Connected)
                {
                    ret = true;
                    mClient.Close();
                    mClient = null;
                }
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "AirTcpClient.EnsureSocketClosed");
            }
            return ret;
        }
        
        private EndPoint ResolveUri(string strUri, int defaultPort)
        {
            IPAddress addr = null;
            int port = defaultPort;
            
            if (string.IsNullOrEmpty(strUri))
                return null;
            
            try
            {
                if (!strUri.StartsWith("http://", StringComparison.OrdinalIgnoreCase))
                    strUri = "http://" + strUri;
                
                Uri uri = new Uri(strUri);
                port = uri.Port;
                if (port <= 0)
                    port = defaultPort;
                
                if (!IPAddress.TryParse(uri.Host, out addr))
                {
                    // A host name uses the first IPv4 address DNS returns, because the socket is
                    // created as InterNetwork. Without one, the first address is used.
                    IPAddress[] ary = Dns.GetHostAddresses(uri.Host);
                    if (ary != null && ary.Length > 0)
                        addr = ary.FirstOrDefault(a => a.AddressFamily == AddressFamily.InterNetwork) ?? ary[0];
                }
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "AirTcpClient.ResolveUri");
            }
            if (addr != null)
                return new IPEndPoint(addr, port);
            
            return null;
        }
        #endregion
        #region SocketAsyncEventArgs
        private SocketAsyncEventArgs CreateAsyncConnect(EndPoint remote)
        {
            SocketAsyncEventArgs e = new SocketAsyncEventArgs();
            e.RemoteEndPoint = remote;
            e.Completed += ProcessConnect;
            return e;
        }

        private SocketAsyncEventArgs CreateAsyncSend()
        {
            SocketAsyncEventArgs ret = new SocketAsyncEventArgs();
            ret.Completed += ProcessSend;
            byte[] buf = new byte[5 * 1024];
            ret.SetBuffer(buf, 0, buf.Length);
            return ret;
        }
        
        private SocketAsyncEventArgs CreateAsyncRecv()
        {
            SocketAsyncEventArgs ret = new SocketAsyncEventArgs();
            ret.Completed += ProcessRecv;
            byte[] buf = new byte[5 * 1024];
            ret.SetBuffer(buf, 0, buf.Length);
            return ret;
        }

        private void ProcessConnect(object sender, SocketAsyncEventArgs e)
        {
            try
            {
                e.Completed -= ProcessConnect;
                // A null mClient here means Close ran while the connect was pending, and that is
                // reported as a failed connect.
                if (e.SocketError != SocketError.Success || mClient == null)
                {
                    mState = AirTcpState.Error;
                    OnError("Connect failed.");
                    return;
                }
                
                mState = AirTcpState.Open;
                // Keep-alive is set so a silently dropped peer is eventually detected on an
                // otherwise idle connection.
                mClient.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.KeepAlive, true);
                OnOpened();
                StartReceive(); //连接成功开始监听消息
            }
            catch (Exception ex)
            {
                mState = AirTcpState.Error;
                OnError("Connect failed.");
                Log.Warning(ex, "AirTcpClient.ProcessConnect");
            }
        }

        private void ProcessSend(object sender, SocketAsyncEventArgs e)
        {
            try
            {
                //发送消息失败
                if (e.SocketError != SocketError.Success)
                {
                    if (!IsIgnorableSocketError((int)e.SocketError))
                    {
                        mState = AirTcpState.Error;
                        OnError("Receive failed.");
                    }
                    
                    return;
                }
                
                //服务器主动关闭socket连接时
                if (e.BytesTransferred == 0)
                {
                    if (EnsureSocketClosed())
                        OnClosed();
                    
                    return;
                }
                
                // A completed send pulls the next queued message, so the queue drains one message
                // at a time until QueueMsg returns empty.
                StartSend();
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "AirTcpClient.ProcessReceive");
            }
        }

        private void ProcessRecv(object sender, SocketAsyncEventArgs e)
        {
            try
            {
                if (e.SocketError != SocketError.Success)
                {
                    // Shutdown, abort and reset codes are treated as the normal side effects of
                    // closing and raise no Error event.
                    if (!IsIgnorableSocketError((int)e.SocketError))
                    {
                        mState = AirTcpState.Error;
                        EnsureSocketClosed();
                        OnError("Receive failed.");
                    }
                    
                    return;
                }
                
                // A zero-byte successful read means the peer closed the connection gracefully.
                if (e.BytesTransferred == 0)
                {
                    if (EnsureSocketClosed())
                    {
                        OnClosed();
                    }
                    
                    return;
                }
                if (mMemoryStream == null)
                {
                    mMemoryStream = new MemoryStream();
                }
                mMemoryStream.Write(e.Buffer, e.Offset, e.BytesTransferred);
                // Frames are delimited by CRLF. Everything up to the last CRLF buffered so far is
                // flushed, and a trailing partial line keeps accumulating for later reads.
                var bytes = mMemoryStream.ToArray();
                int end = -1;
                for (int i = bytes.Length - 2; i >= 0; i--)
                {
                    if (bytes[i] == (byte)'\r' && bytes[i + 1] == (byte)'\n')
                    {
                        end = i + 2;
                        break;
                    }
                }
                if (end > 0)
                {
                    // Empty entries are dropped, so blank lines and back-to-back CRLFs raise no
                    // event. A multibyte UTF-8 character split across reads is decoded only after
                    // the whole buffer is joined.
                    var lines = System.Text.Encoding.UTF8.GetString(bytes, 0, end).Split(new string[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries);
                    foreach (var msg in lines)
                    {
                        // Lines beginning with '$' are swallowed here and never reach
                        // MessageReceived.
                        if (!msg.StartsWith("$"))
                        {
                            OnMessageReceived(msg);
                        }
                    }
                    mMemoryStream.Close();
                    mMemoryStream.Dispose();
                    mMemoryStream = null;
                    if (end < bytes.Length)
                    {
                        mMemoryStream = new MemoryStream();
                        mMemoryStream.Write(bytes, end, bytes.Length - end);
                    }
                }
                StartReceive();
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "AirTcpClient.ProcessReceive");
            }
        }

        private bool IsIgnorableSocketError(int errorCode)
        {
            if ((errorCode == (int)SocketError.Shutdown) ||
                (errorCode == (int)SocketError.ConnectionAborted) ||
                (errorCode == (int)SocketError.ConnectionReset) ||
                (errorCode == (int)SocketError.OperationAborted))
                return true;

            return false;
        }
        #endregion
        #region send and receive
        /// <summary>
        /// Takes two roles under one lock: a non-empty msg is enqueued and returns empty, while a
        /// null or empty msg dequeues the next message, or returns empty when none is left.
        /// </summary>
        string QueueMsg(string msg)
        {
            string sendMsg = string.Empty;
            lock (mLocker)
            {
                try
                {
                    if (string.IsNullOrEmpty(msg))
                    {
                        if (mQueueMsg.Count > 0)
                            sendMsg = mQueueMsg.Dequeue();
                    }
                    else
                        mQueueMsg.Enqueue(msg);
                }
                catch (Exception ex)
                {
                    Log.Warning(ex, "AirTcpClient.QueueMsg");
                }
            }
            return sendMsg;
        }

        private void StartSend()
        {
            bool willRaiseEvent = true;
            SocketAsyncEventArgs args = null;
            try
            {
                lock (mLocker)
                {
                    // Each send gets fresh args. The old handler is unhooked first so a late
                    // completion of the previous args does not run ProcessSend twice.
                    if (mSendArgs != null)
                        mSendArgs.Completed -= ProcessSend;
                    
                    mSendArgs = CreateAsyncSend();
                    args = mSendArgs;
                    
                    string msg = QueueMsg(string.Empty);
                    
                    if (string.IsNullOrEmpty(msg))
                        return;
                    
                    byte[] buf = Encoding.UTF8.GetBytes(msg);
                    
                    args.SetBuffer(buf, 0, buf.Length);
                    
                    if (mClient != null)
                        willRaiseEvent = mClient.SendAsync(args);
                }
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "AirTcpClient.ThreadSend");
            }

            // willRaiseEvent starts true, so an early return, a null socket or an exception never
            // triggers the inline ProcessSend. Only a synchronous SendAsync completion does.
            if (!willRaiseEvent)
            {
                ProcessSend(Client, args);
            }
        }
        
        private void StartReceive()
        {
            bool willRaiseEvent = true;
            try
            {
                if (mClient == null || !mClient.Connected)
                {
                    return;
                }
                
                if (mRecvArgs == null)
                    mRecvArgs = CreateAsyncRecv();
                
                willRaiseEvent = mClient.ReceiveAsync(mRecvArgs);
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "AirTcpClient.StartReceive");
            }

            // ReceiveAsync returning false means it completed synchronously and Completed will not
            // fire, so the result is handled inline. A long run of synchronous completions
            // recurses through ProcessRecv and StartReceive.
            if (!willRaiseEvent)
            {
                ProcessRecv(mClient, mRecvArgs);
            }
        }
        #endregion

        private AirTcpState mState = AirTcpState.None;
        private string mUri = string.Empty;
        private object mLocker = new object();
        private Queue<string> mQueueMsg = new Queue<string>();
        private Socket mClient;
        private SocketAsyncEventArgs mSendArgs;
        private SocketAsyncEventArgs mRecvArgs;
        private MemoryStream mMemoryStream;

        public string Uri
        {
            get { return mUri; }
            set { mUri = value; }
        }
        public Socket Client
        {
            get { return mClient; }
            set { mClient = value; }
        }
        public AirTcpState State
        {
            get { return mState; }
        }

        public AirTcpClient(string uri)
        {
            mUri = uri;
        }

        /// <summary>
        /// Runs only once from the None state. After Error or Closed the state never returns to
        /// None, so a new instance is needed to reconnect.
        /// </summary>
        public void Open()
        {
            try
            {
                if (mState != AirTcpState.None)
                    return;
                
                EndPoint remote = ResolveUri(mUri, 80);
                mState = AirTcpState.Connecting;
                // The socket is created even when resolution fails. In that case the state stays
                // Connecting and only Error is raised.
                mClient = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
                if (remote != null)
                {
                    SocketAsyncEventArgs e = CreateAsyncConnect(remote);
                    if (!mClient.ConnectAsync(e))
                        ProcessConnect(mClient, e);
                }
                else
                    OnError("无法解析域名.\t" + mUri);
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "AirTcpClient.Open");
                OnError(ex.ToString() + mUri);
            }
        }

        public void Close()
        {
            try
            {
                if (mClient != null)
                {
                    mClient.Close();
                    mClient = null;
                }
                mState = AirTcpState.Closed;
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "AirTcpClient.Close");
            }
        }

        /// <summary>
        /// Enqueues first and then starts a send. Empty strings are never queued, because QueueMsg
        /// treats them as a dequeue request.
        /// </summary>
        public void Send(string msg)
        {
            try
            {
                QueueMsg(msg);
                StartSend();
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "AirTcpClient.Send");
            }
        }
    }
}
