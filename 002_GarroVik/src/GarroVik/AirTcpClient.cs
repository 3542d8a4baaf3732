using SuperSocket.ClientEngine;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using WebSocket4Net;

namespace GarroVik
{
    /// <summary>
    /// A TCP client for CRLF-terminated UTF-8 text messages, driven by SocketAsyncEventArgs
    /// callbacks, which may run on pool threads.
    /// </summary>
    public class AirTcpClient
    {
        public event EventHandler Opened;
        public event EventHandler Closed;
        public event EventHandler<ErrorEventArgs> Error;
        public event EventHandler<MessageReceivedEventArgs> MessageReceived;

        private AirTcpState state;
        private string uri;
        private Socket client;
        private SocketAsyncEventArgs tcpSendEa;
        private SocketAsyncEventArgs tcpReceiveEa;
        private object _locker;

        /// <summary>
        /// Outgoing messages wait here and are only touched under _locker through SendMsg.
        /// </summary>
        private Queue<string> _sends;
        private System.IO.MemoryStream _tmpMemoryStream;
       
        public string Uri
        {
            get { return uri; }
            set { uri = value; }
        }


        public Socket Client
        {
            get { return client; }
            set { client = value; }
        }

        public AirTcpState State
        {
            get { return state; }
        }

        /// <summary>
        /// The uri may be a bare host, a host:port or an http URL; CreateEndPoint resolves it when
        /// Open is called.
        /// </summary>
        public AirTcpClient(string uri)
        {
            this.state = AirTcpState.None;
            this.uri = string.Empty;
            _locker = new object();
            _sends = new Queue<string>();

            this.uri = uri;
        }

        private void OnOpened()
        {
            if (Opened != null) 
            {
                Opened(this, EventArgs.Empty);
            }
        }

        private void OnClosed()
        {
            if (Closed != null)
            {
                Closed(this, EventArgs.Empty);
            }
        }

        private void OnError(string message)
        {
            if (Error != null) {
                Error(this, new ErrorEventArgs(new Exception(message)));
            }
        }

        private void OnMessageReceived(string message)
        {
            if (MessageReceived != null)
            {
                MessageReceived(this, new MessageReceivedEventArgs(message));
            }
        }


        /// <summary>
        /// Returns true only when a connected socket was really closed, so the Closed event is
        /// raised at most once for that socket.
        /// </summary>
        private bool CloseClient()
        {
            bool result = false;

            try
            {
                if (this.client != null && this.client.Connected)
                {
                    result = true;
                    this.client.Close();
                    this.client = null;
                }
            }
            catch (Exception ex)
            {
                Serilog.Log.Warning(ex, "AirTcpClient:Close");
            }

            return result;
        }

        private EndPoint CreateEndPoint(string uri, int port)
        {
            IPAddress address = null;
            int tempPort = port;

            if (string.IsNullOrEmpty(uri)) return null;

            try
            {
                // Adds an http scheme so that a bare "host:port" parses as a Uri. With no port
                // given, Uri reports 80 for http.
                if (!uri.StartsWith("http://", StringComparison.OrdinalIgnoreCase))
                {
                    uri = "http://" + uri;
                }
                Uri server = new Uri(uri);
                tempPort = server.Port;
                if (tempPort <= 0) tempPort = port;

                if (!IPAddress.TryParse(server.Host, out address))
                {
                    // When a host name resolves to several addresses, the first IPv4 one is used,
                    // because the socket is IPv4; without one, the first address is used.
                    IPAddress[] addresses = Dns.GetHostAddresses(server.Host);
                    if (null != addresses && addresses.Length > 0)
                        address = addresses.FirstOrDefault(a => a.AddressFamily == AddressFamily.InterNetwork) ?? addresses[0];
                }
                


            }
            catch (Exception ex)
            {
                Serilog.Log.Warning(ex, "AirTcpClient:CreateEndPoint");
            }
            
            if (null != address)
            {
                return new IPEndPoint(address, tempPort);
            }
            else
            {
                return null;
            }
        }

        private SocketAsyncEventArgs CreateConnectEventArgs(EndPoint endpoint) 
        {
            SocketAsyncEventArgs args = new SocketAsyncEventArgs()
            {
                RemoteEndPoint = endpoint,
            };

            args.Completed += Connectcompleted;

            return args;
        }

        private SocketAsyncEventArgs CreateSendEventArgs()
        {
            SocketAsyncEventArgs args = new SocketAsyncEventArgs();

            args.Completed += SendCompleted;

            byte[] buffers = new byte[1024*5];

            args.SetBuffer(buffers, 0, buffers.Length);

            return args;
        }
        private SocketAsyncEventArgs CreateReceiveEventArgs()
        {
            SocketAsyncEventArgs args = new SocketAsyncEventArgs();

            args.Completed += ReceiveCompleted;

            byte[] buffers = new byte[1024 * 5];

            args.SetBuffer(buffers, 0, buffers.Length);

            return args;
        }

        #region tcp 回调

        private void Connectcompleted(object sender, SocketAsyncEventArgs e)
        {
            try
            {

                // The connect args are used once, so the handler is detached here.
                e.Completed -= Connectcompleted;

                if (e.SocketError == SocketError.Success && this.client != null)
                {
                    this.state = AirTcpState.Open;

                    // Keep-alive is enabled only after a successful connect, because setting it
                    // needs a live socket.
                    this.client.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.KeepAlive, true);

                    OnOpened();

                    // Receiving starts after Opened so that subscribers can finish their setup
                    // before the first message arrives.
                    _ReceiveAsync();


                }
                else
                {
                    this.state = AirTcpState.Error;

                    OnError("connect tcp server failed");
                }

            }
            catch (Exception ex)
            {
                this.state = AirTcpState.Error;
                OnError("connect tcp server failed");

                Serilog.Log.Warning(ex, "AirTcpClient:Connectcompleted");
            }
        }

        private void SendCompleted(object sender, SocketAsyncEventArgs e)
        {
            try
            {
                if (e.SocketError != SocketError.Success)
                {
                    // The listed abort and reset codes count as an expected disconnect and raise
                    // no Error; any other failure sets the Error state.
                    if (!Judgment(e.SocketError.GetHashCode()))
                    {
                        this.state = AirTcpState.Error;
                        OnError("Tcp disconnected");
                    }
                    return;
                }
                else if (e.BytesTransferred == 0)
                {
                    // A send completing with zero bytes is treated as the peer having closed the
                    // connection.
                    if (CloseClient()) OnClosed();
                    return;
                }

                // After each finished send, the next queued message is sent, so the queue drains
                // one message at a time.
                _SendAsync();
            }
            catch (Exception ex)
            {
                Serilog.Log.Warning(ex, "AirTcpClient:SendCompleted");
            }
        }

        /// <summary>
        /// Received bytes build up in _tmpMemoryStream; everything up to the last CR LF buffered so
        /// far is split into messages, and the rest stays for later reads.
        /// </summary>
        private void ReceiveCompleted(object sender, SocketAsyncEventArgs e)
        {
            try
            {
                if (e.SocketError != SocketError.Success)
                {
                    if (!Judgment(e.SocketError.GetHashCode()))
                    {
                        this.state = AirTcpState.Error;
                        CloseClient();
                        OnError("Tcp disconnected");
                    }
                    return;
                }
                else if (e.BytesTransferred == 0)
                {
                    if (CloseClient()) OnClosed();
                    return;
                }
                else
                {
                    if (this._tmpMemoryStream == null)
                    {
                        this._tmpMemoryStream = new System.IO.MemoryStream();
                    }
                    // A message split over several reads is joined here; a partial line after the
                    // last CRLF stays in the buffer for later reads.
                    this._tmpMemoryStream.Write(e.Buffer, e.Offset, e.BytesTransferred);

                    //判断是否接收完了一条数据，命令以回车换行结尾
                    byte[] sends = this._tmpMemoryStream.ToArray();
                    int end = -1;
                    for (int i = sends.Length - 2; i >= 0; i--)
                    {
                        if (sends[i] == 13 && sends[i + 1] == 10)
                        {
                            end = i + 2;
                            break;
                        }
                    }
                    if (end > 0)
                    {

                        // RemoveEmptyEntries drops blank lines, so the message "\r\n\r\n" produces
                        // no events.
                        string[] datas = Encoding.UTF8.GetString(sends, 0, end).Split(new string[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries);
                        foreach (string data in datas)
                        {
                            //判断是否为心跳包
                            if (!data.StartsWith("8888|0,"))
                            {
                                OnMessageReceived(data);
                            }
                        }
                        this._tmpMemoryStream.Close();
                        this._tmpMemoryStream.Dispose();
                        this._tmpMemoryStream = null;
                        if (end < sends.Length)
                        {
                            this._tmpMemoryStream = new System.IO.MemoryStream();
                            this._tmpMemoryStream.Write(sends, end, sends.Length - end);
                        }
                    }

                    //接收下一段数据
                    this._ReceiveAsync();
                }

            }
            catch (Exception ex)
            {
                Serilog.Log.Warning(ex, "AirTcpClient:ReceiveCompleted");
            }
        }


        #endregion
        #region 其他


        /// <summary>
        /// 判断TCP连接是否处于断开状态
        /// </summary>
        private bool Judgment(int i)
        {
            // Socket error codes treated as a normal disconnect rather than an error.
            if (i == 10058 || i == 10053 || i == 10054 || i == 995)
            {
                return true;
            }
            else
            {
                return false;
            }

        }

        /// <summary>
        /// Acts as both enqueue and dequeue: a non-empty msg is queued and "" is returned; a null
        /// or empty msg dequeues one item, or returns "" when the queue is empty.
        /// </summary>
        private string SendMsg(string msg)
        {
            string result = string.Empty;
            lock (_locker)
            {
                try
                {
                    if (string.IsNullOrEmpty(msg))
                    {
                        if (this._sends.Count > 0)
                        {
                            result = this._sends.Dequeue();
                        }
                    }
                    else
                    {
                        this._sends.Enqueue(msg);
                    }

                }
                catch (Exception ex)
                {
                    Serilog.Log.Warning(ex, "AirTcpClient:SendMsg");
                }
            }
            return result;
        }

        /// <summary>
        /// A new args object is created for every send, and the previous one's handler is detached
        /// so that a late completion cannot trigger a second send.
        /// </summary>
        private void _SendAsync() 
        {
            bool isPending = true;
            SocketAsyncEventArgs args = null;
            try
            {
                lock (_locker)
                {
                    if (this.tcpSendEa != null)
                    {
                        this.tcpSendEa.Completed -= SendCompleted;
                    }
                    this.tcpSendEa = CreateSendEventArgs();
                    args = this.tcpSendEa;
                    string data = SendMsg(string.Empty);
                    // An empty queue ends the send chain here; the next Send call starts it again.
                    if (string.IsNullOrEmpty(data)) return;
                    byte[] databyte = Encoding.UTF8.GetBytes(data);
                    args.SetBuffer(databyte, 0, databyte.Length);
                    if (this.client != null)
                    {
                        isPending = this.client.SendAsync(args);
                    }
                }
            }
            catch (Exception ex)
            {
                Serilog.Log.Warning(ex, "AirTcpClient:_SendAsync");
            }

            // SendAsync returns false when it finished at once and Completed will not fire, so the
            // callback is called here directly.
            if (!isPending)
            {
                SendCompleted(this.Client, args);
            } 
        }
        private void _ReceiveAsync()
        {
            bool isPending = true;
            try
            {
                if (this.client == null || !this.client.Connected) return;
                if (tcpReceiveEa == null)
                {
                    this.tcpReceiveEa = CreateReceiveEventArgs();
                }
                isPending =  this.client.ReceiveAsync(this.tcpReceiveEa);
            }
            catch (Exception ex)
            {
                Serilog.Log.Warning(ex, "AirTcpClient:_ReceiveAsync");
            }

            // As with sending, a receive that completes at once is handled directly; a long run of
            // instant reads recurses through ReceiveCompleted.
            if (!isPending)
            {
                ReceiveCompleted(this.client, this.tcpReceiveEa);
            }
        }

        #endregion

        #region object interface

        public void Open() {
            try
            {
                // Open only works from the None state; after Close or an error, a new instance is
                // needed.
                if (this.state != AirTcpState.None) return;

                // Port 80 is the fallback used when the uri gives no port.
                EndPoint server = CreateEndPoint(this.uri, 80);
                this.state = AirTcpState.Connecting;
                // The socket is created even when the endpoint is invalid, and the state then
                // stays Connecting after the Error event.
                this.client = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);

                if (null == server)
                {

                    OnError("Invalid Tcp end point:" + uri);
                }
                else
                { 
                    //连接服务端
                    SocketAsyncEventArgs temp = CreateConnectEventArgs(server);
                    if (!this.client.ConnectAsync(temp))
                        Connectcompleted(this.client, temp);
                }

            }
            catch (Exception ex)
            {
                Serilog.Log.Warning(ex, "AirTcpClient:Open");
                OnError(ex.ToString() + uri);
            }
        }

        public void Close()
        {
            try
            {
                if (this.client != null)
                {
                    this.client.Close();
                    this.client = null;
                }
                // Close sets the Closed state without raising the Closed event.
                this.state = AirTcpState.Closed;
            }
            catch (Exception ex)
            {
                Serilog.Log.Warning(ex, "AirTcpClient:Close");
            }
        }

        /// <summary>
        /// Each call queues msg and then starts a send, even when a send is already pending, so two
        /// sends can overlap on the socket.
        /// </summary>
        public  void Send(string msg)
        {
            try
            {
                SendMsg(msg);
                _SendAsync();
            }
            catch (Exception ex)
            {
                Serilog.Log.Warning(ex, "AirTcpClient:Send");
            }
        }



        #endregion
    }
}
