/*
 * Runs a live screen-share session as presenter (Start) or viewer (Join), using inherited RTC
 * members for media and a WebSocket for signaling. Start and Join both go through StartFunc to a
 * background thread that registers the peer, waits about ten seconds at most for a local SDP, then
 * sends a create or join signal carrying it. Every outgoing message is serialized to JSON, pushed
 * onto a locked queue and drained by a single sender thread, which opens the socket if needed and,
 * when Key is set, sends a DES-encrypted hex string instead of the JSON. Replies are handled in
 * MWebSocket_MessageReceived, which applies the answer SDP, room data and remote ICE candidates
 * and reports results through LivingErrorCallback. When the socket opens, the queue is flushed and
 * a one-minute keep-alive timer starts; Stop clears the queue, stops the timer, closes the socket
 * and aborts both worker threads.
 */
using quameVik.Android;
using quameVik.CoreFoundation;
using Newtonsoft.Json;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Security.Authentication;
using System.Security.Cryptography;
using System.Text;
using System.Threading;

namespace quameVik.Android
{
    public class LivingClient : RTCClient
    {
        public string ShareUrl { get; set; }

        private static DateTime tmpRefTime = DateTime.Parse("2021-05-06 17:15:38");
        /// <summary>
        /// Integer division truncates the millisecond count to whole seconds before adding it to
        /// tmpRefTime, so 1500 and 1999 both add exactly 1 second.
        /// </summary>
        public static DateTime ConvertToPCTime(long totalSeconds)
        {
            return tmpRefTime.AddSeconds((double)(totalSeconds / 1000));
        }
        public string TokenId { get;  set; }

        /// <summary>
        /// 直播编号
        /// </summary>
        public string LivingID { get; private set; }
        /// <summary>
        /// 房间编号
        /// </summary>
        public string RoomID { get; private set; }
        /// <summary>
        /// 房间密码
        /// </summary>
        public string RoomPwd { get; private set; }
        /// <summary>
        /// 最大的直播时长,由服务器返回
        /// </summary>
        public long MaxLiveTime { get; private set; }
        /// <summary>
        /// 最大的并发值
        /// </summary>
        public long MaxViewer { get; private set; }

        /// <summary>
        /// 直播开始的时间
        /// </summary>
        public DateTime StartLiveTime { get; private set; }
        /// <summary>
        /// 服务器返回的系统时间
        /// </summary>
        public DateTime SigSystemTime { get; private set; }

        /// <summary>
        /// 秘钥
        /// </summary>
        public string Key { get; set; }

        /// <summary>
        /// wss链接（必须，发送心跳的地址）
        /// </summary>
        public string WssUrl { get; set; }

        /// <summary>
        /// 子协议
        /// </summary>
        public string SubProtocol { get; set; }

        /// <summary>
        /// UserAgent标识
        /// </summary>
        public string UserAgent { get; set; }

        /// <summary>
        /// Origin标识
        /// </summary>
        public string Origin { get; set; }

        /// <summary>
        ///  WebSocket的Cookie
        /// </summary>
        public List<KeyValuePair<string, string>> ListCookies { get; set; }

        /// <summary>
        /// WebSocket的自定义标识
        /// </summary>
        public List<KeyValuePair<string, string>> ListCustomHeaderItems { get; set; }

        /// <summary>
        /// Replaced by OpenWebSocket whenever the URL changes or a reopen is forced, so callers
        /// should read it through the WebSocket property each time rather than keep the reference.
        /// </summary>
        private WebSocket4Net.WebSocket mWebSocket;

        /// <summary>
        /// WebSocket连接
        /// </summary>
        public WebSocket4Net.WebSocket WebSocket
        {
            get { return mWebSocket; }
        }

        /// <summary>
        /// Set after the first candidate sync so SendInterval is sent once; a successful or failed
        /// create response resets it to false, which lets the next candidate batch send another
        /// interval message.
        /// </summary>
        private bool IsAsyncSetLocalSdp;

        /// <summary>
        /// Reset each time a socket is opened; SendInterval reports the whole seconds elapsed since
        /// then.
        /// </summary>
        private DateTime preSendWssMsgTime;

        /// <summary>
        /// Raised for successful presenter responses as well as for failures, so handlers must
        /// check ErrMsg rather than treat every call as an error.
        /// </summary>
        public event EventHandler<LivingEventArgs> LivingErrorCallback;
        /// <summary>
        /// Guards every access to msgQueue, which is written by callers of SendMessage and read by
        /// the sender thread.
        /// </summary>
        private object lstMsgLock;

        private Queue<string> msgQueue;

        private List<string> tmpConnId;

        /// <summary>
        /// At most one sender thread runs at a time; SendMessage skips starting a new one while
        /// this one is alive.
        /// </summary>
        private Thread mThreadWSConnect;
        private Thread mThreadStartRTC;

        /// <summary>
        /// Started only from the Opened handler and stopped in Stop; its Elapsed handler runs on a
        /// pool thread and goes through the same queue as every other message.
        /// </summary>
        private System.Timers.Timer wssKeepAlive;
        //启动心跳
        private void WssKeepAlive_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            KeepAlive();
        }
        /// <summary>
        /// The livingID argument is stored as-is, and every other string starts empty rather than
        /// null so later comparisons and JSON fields need no null checks.
        /// </summary>
        public LivingClient(string livingID)
        {
            preSendWssMsgTime = DateTime.Now;
            ShareUrl = "";
            TokenId = "quameVik_PC";
            LivingID = string.Empty;
            RoomID = string.Empty;
            RoomPwd = string.Empty;
            StartLiveTime = DateTime.MinValue;
            SigSystemTime = DateTime.MinValue;
            Key = string.Empty;
            WssUrl = string.Empty;
            SubProtocol = string.Empty;
            UserAgent = string.Empty;
            Origin = string.Empty;
            ListCookies = new List<KeyValuePair<string, string>>();
            ListCustomHeaderItems = new List<KeyValuePair<string, string>>();
            lstMsgLock = new object();
            msgQueue = new Queue<string>();
            tmpConnId = new List<string>();

            LivingID = livingID;

            wssKeepAlive = new System.Timers.Timer();
            wssKeepAlive.Interval = 60 * 1000;
            wssKeepAlive.Elapsed += WssKeepAlive_Elapsed;
        }

        /// <summary>
        /// Wraps an arbitrary payload in a send message addressed to the current room; JoinSignal
        /// has the same shape but uses a fixed DID and carries the local SDP.
        /// </summary>
        private void OnParseMsg(string message)
        {
            Dictionary<object, object> objMsg = new Dictionary<object, object>();
            objMsg.Add(AiDi.msgTypeKey, AiDi.quameVik_SEND);
            objMsg.Add(AiDi.DID, TokenId);
            objMsg.Add(AiDi.quameVik_REQ_ROOM_ID, RoomID);
            objMsg.Add(AiDi.quameVik_REQ_PASSWORD, RoomPwd);
            objMsg.Add(AiDi.payload, message);

            SendMessage(objMsg);
        }

        private void KeepAlive()
        {
            Dictionary<object, object> objKeepAlive = new Dictionary<object, object>();
            objKeepAlive.Add(AiDi.msgTypeKey, AiDi.KEEP_ALIVE);
            objKeepAlive.Add(AiDi.DID, TokenId);
            SendMessage(objKeepAlive);
        }

        private void SendInterval()
        {
            Dictionary<object, object> objSendInterval = new Dictionary<object, object>();
            objSendInterval.Add(AiDi.msgTypeKey, AiDi.INTERVAL_TIME);
            objSendInterval.Add(AiDi.DID, TokenId);
            // The cast truncates, so 7.8 seconds since the socket was opened is reported as 7.
            objSendInterval.Add(AiDi.quameVik_REQ_SEND_INTERVAL_TIME, (int)(System.DateTime.Now - preSendWssMsgTime).TotalSeconds);
            SendMessage(objSendInterval);
        }

        private void CreateSignal()
        {
            Dictionary<object, object> objCreateSignal = new Dictionary<object, object>();
            objCreateSignal.Add(AiDi.msgTypeKey, AiDi.quameVik_CREATE_SIGNAL);
            // Unlike KeepAlive and OnParseMsg, the DID here is a fixed literal and does not follow
            // changes to TokenId.
            objCreateSignal.Add(AiDi.DID, "quameVik_PC");
            objCreateSignal.Add(AiDi.SIGNAL_TYPE, AiDi.SCREEN_SHARE);
            objCreateSignal.Add(AiDi.payload, mLocalSdp);

            SendMessage(objCreateSignal);
        }

        private void JoinSignal()
        {
            Dictionary<object, object> objJoinSignal = new Dictionary<object, object>();
            objJoinSignal.Add(AiDi.msgTypeKey, AiDi.quameVik_SEND);
            objJoinSignal.Add(AiDi.DID, "quameVik_PC");
            objJoinSignal.Add(AiDi.quameVik_REQ_ROOM_ID, RoomID);
            objJoinSignal.Add(AiDi.quameVik_REQ_PASSWORD, RoomPwd);
            objJoinSignal.Add(AiDi.payload, mLocalSdp);

            SendMessage(objJoinSignal);
        }

        /// <summary>
        /// Does two jobs under one lock: a non-null objMsg is enqueued and null is returned, while
        /// a null objMsg dequeues one message or returns null when the queue is empty. With
        /// removeAll the queue is cleared first, so Stop's call with (null, true) empties the queue
        /// and then returns null.
        /// </summary>
        private string DequeueWssJson(string objMsg, bool removeAll = false)
        {
            string msgInfo = null;
            lock (lstMsgLock)
            {
                if (removeAll == true)
                {
                    msgQueue.Clear();
                }
                if (objMsg == null)
                {
                    if (msgQueue.Count > 0)
                    {
                        msgInfo = msgQueue.Dequeue();
                    }
                }
                else
                {
                    msgQueue.Enqueue(objMsg);
                }
            }
            return msgInfo;
        }

        public void SendMessage(object objMsg)
        {
            string message = MyJson.SerializeToJsonString(objMsg, true);
            SendMessage(message);
        }

        /// <summary>
        /// Called with no argument only to restart draining, as the Opened handler does; an empty
        /// msg enqueues nothing.
        /// </summary>
        public void SendMessage(string msg = "")
        {
            if (!string.IsNullOrEmpty(msg))
                DequeueWssJson(msg);

            // If a sender thread is already alive, the new message stays queued for that thread's
            // loop or for a later SendMessage call.
            if (ThreadMgr.CheckThreadIsAlive(mThreadWSConnect)) return;
            mThreadWSConnect = ThreadMgr.Start(() =>
            {
                try
                {
                    if (!IsWebSocketOpen())
                    {
                        OpenWebSocket(WssUrl);
                    }
                    // When the socket is still handshaking the thread exits with the queue intact;
                    // mWebSocket_Opened calls SendMessage again, which starts a new drain.
                    if (IsWebSocketOpening())
                    {
                        return;
                    }
                    // Drains until DequeueWssJson returns null; because the catch sits outside the
                    // loop, an exception from encryption or Send ends this pass and leaves the
                    // remaining messages queued.
                    while (true)
                    {
                        string message = DequeueWssJson(null);
                        if (message == null) break;

                        Log("Begin SendMessage=" + message, true);
                        string pMessage = message;
                        // With a non-empty Key, the UTF-8 JSON is encrypted with that key's UTF-8
                        // bytes and sent as hex text; with an empty Key the plain JSON is sent.
                        if (!string.IsNullOrEmpty(Key))
                        {
                            byte[] valueBytes = UTF8Encoding.UTF8.GetBytes(message);
                            byte[] keyBytes = UTF8Encoding.UTF8.GetBytes(Key);
                            pMessage = Common.ToHexString(Common.EncryptDES(valueBytes, keyBytes, keyBytes, CipherMode.ECB, PaddingMode.PKCS7));
                            Log("EncryptDES SendMessage= " + pMessage, true);
                        }
                        mWebSocket.Send(pMessage);
                    }
                }
                catch (Exception exp)
                {
                    LogException(exp, "SendMessage");
                }
            }, "", true, ApartmentState.Unknown, -1);
        }

        public bool IsWebSocketOpen()
        {
            return mWebSocket != null && mWebSocket.State == WebSocket4Net.WebSocketState.Open;
        }

        public bool IsWebSocketOpening()
        {
            return mWebSocket != null && mWebSocket.State == WebSocket4Net.WebSocketState.Connecting;
        }

        /// <summary>
        /// Close is only called for Open or Connecting sockets. Detaching the five handlers, which
        /// OpenWebSocket does before replacing the socket, keeps late events from the old socket
        /// from reaching this client; Stop passes false and leaves them attached.
        /// </summary>
        public void CloseWebSocket(bool releaseEvent = false)
        {
            Log("Close WebSocket.", true);
            try
            {
                if (mWebSocket != null)
                {
                    if (mWebSocket.State == WebSocket4Net.WebSocketState.Open
                     || mWebSocket.State == WebSocket4Net.WebSocketState.Connecting)
                    {
                        mWebSocket.Close();
                    }
                    if (releaseEvent)
                    {
                        mWebSocket.Opened -= mWebSocket_Opened;
                        mWebSocket.Closed -= mWebSocket_Closed;
                        mWebSocket.DataReceived -= mWebSocket_DataReceived;
                        mWebSocket.MessageReceived -= MWebSocket_MessageReceived;
                        mWebSocket.Error -= MWebSocket_Error;
                    }
                }
            }
            catch (Exception exp)
            {
                LogException(exp, "Close WebSocket.");
            }
        }

        /// <summary>
        /// Returns true when the current socket is already open on the same URL and no reopen is
        /// forced, or when a new socket's Open call did not throw. A true result does not mean the
        /// handshake finished, because the new socket can still be Connecting, which SendMessage
        /// checks right after this call.
        /// </summary>
        public bool OpenWebSocket(string wssUrl, bool forceReopen = false)
        {
            bool isOpen = false;
            Log(string.Format("OpenWebSocket:wssUrl={0} forceReopen={1}", wssUrl, forceReopen), true);
            try
            {
                if (IsWebSocketOpen())
                {
                    // An open socket on a different URL, or any reopen request, is closed with its
                    // handlers released before a new socket is built.
                    if (WssUrl != wssUrl || forceReopen)
                    {
                        CloseWebSocket(true);
                    }
                    else
                    {
                        isOpen = true;
                    }
                }
                if (!isOpen)
                {
                    WssUrl = wssUrl;
                    MyLog.LogFile(wssUrl, "OpenWebWss", true);

                    // The cookie and custom header lists are passed in as they are at this moment,
                    // so they must be filled before the first send; Stop clears both.
                    mWebSocket = new WebSocket4Net.WebSocket(
                        WssUrl,
                        SubProtocol,
                        ListCookies,
                        ListCustomHeaderItems,
                        UserAgent,
                        Origin,
                        WebSocket4Net.WebSocketVersion.Rfc6455,
                        null,
                        SslProtocols.Tls | SslProtocols.Tls11 | SslProtocols.Tls12,
                        0);
                    // Certificate chain errors, host name mismatches and untrusted certificates
                    // all make the TLS handshake fail.
                    mWebSocket.Security.AllowCertificateChainErrors = false;
                    mWebSocket.Security.AllowNameMismatchCertificate = false;
                    mWebSocket.Security.AllowUnstrustedCertificate = false;
                    mWebSocket.Opened += mWebSocket_Opened;
                    mWebSocket.Closed += mWebSocket_Closed;
                    mWebSocket.DataReceived += mWebSocket_DataReceived;
                    mWebSocket.MessageReceived += MWebSocket_MessageReceived;
                    mWebSocket.Error += MWebSocket_Error;

                    // Reset before Open so the interval later reported by SendInterval is measured
                    // from the start of this connection attempt.
                    preSendWssMsgTime = System.DateTime.Now;

                    mWebSocket.Open();

                    isOpen = true;
                }
            }
            catch (Exception exp)
            {
                LogException(exp, "OpenWebSocket");
            }
            Log(string.Format("OpenWebSocket:wssUrl={0} forceReopen={1} isOpen={2}", wssUrl, forceReopen, isOpen), isOpen);
            return isOpen;
        }



        /// <summary>
        /// Any missing key or wrong value type in the reply throws inside the indexers or casts and
        /// is only logged, leaving client state as it was up to that point.
        /// </summary>
        private void MWebSocket_MessageReceived(object sender, WebSocket4Net.MessageReceivedEventArgs e)
        {
            try
            {
                Dictionary<object, object> richEvent = MyJson.ConvertFromJsonStringAsDictionary(e.Message);
                Log("Begin MessageReceived=" + e.Message, true);

                long code = 0;
                string stype = (string)richEvent[AiDi.msgTypeKey];
                switch (stype)
                {
                    case AiDi.quameVik_CREATE_SIGNAL_RESP:
                        {
                            IsAsyncSetLocalSdp = false;
                            // A result of 0 means success; any other code goes to the failure
                            // branch below.
                            code = Common.GetLong(richEvent[AiDi.quameVik_ResultKey].ToString());
                            if (code == 0)
                            {
                                SetAnswerSdp((string)richEvent[AiDi.quameVik_CREATE_SIGNAL_SDP]);
                                RoomID = (string)richEvent[AiDi.quameVik_REQ_ROOM_ID];
                                RoomPwd = (string)richEvent[AiDi.quameVik_REQ_PASSWORD];
                                MaxLiveTime = Common.GetLong(richEvent[AiDi.quameVik_MAX_LIVE_TIME].ToString());
                                MaxViewer = Common.GetLong(richEvent[AiDi.quameVik_MAX_VIEWER].ToString());
                                // Built from the room ID and password just received, so both must
                                // be set before this line.
                                ShareUrl = string.Format("https://share.example/Room/{0}/{1}", RoomID, RoomPwd);
                                LivingEventArgs eventLiving = new LivingEventArgs()
                                {
                                    Step = LivingStep.PresenterResponse,
                                };
                                // Handlers run synchronously here, before StartLiveTime and
                                // SigSystemTime are updated below, so they still see the earlier
                                // values.
                                OnLivingErrorInvoke(this, eventLiving);
                                StartLiveTime = ConvertToPCTime(Common.GetLong(richEvent[AiDi.quameVik_TIMESTAMP_CREATE].ToString()));
                                SigSystemTime = ConvertToPCTime(Common.GetLong(richEvent[AiDi.quameVik_SYSTEM_TIME].ToString()));
                            }
                            else
                            {
                                // Codes not listed keep the "FAILED:" prefix; the error text is
                                // the label, then "[" and the raw reply, so code 20005 produces
                                // its own label followed by "[" and the full message.
                                string outResultStatus = "FAILED:";
                                switch (code)
                                {
                                    case 20001: outResultStatus = "直播结束"; break;
                                    case 20002: outResultStatus = "建立连接失败"; break;
                                    case 20004: outResultStatus = "获取Token失败"; break;
                                    case 20005: outResultStatus = "无效的Token"; break;
                                    case 20007: outResultStatus = "超出最大并发上限"; break;
                                }
                                Log("ErrorCode:" + e.Message, false);
                                var tmpErrEvent = new LivingEventArgs()
                                {
                                    ErrMsg = outResultStatus + "[" + e.Message,
                                    Step = LivingStep.PresenterResponse
                                };
                                OnLivingErrorInvoke(this, tmpErrEvent);
                            }
                        }
                        break;
                    case AiDi.quameVik_JOIN_SIGNAL_RESP:
                        {
                            // A successful join only sets the answer SDP and room ID and raises no
                            // event; the password, limits and times are left unchanged.
                            code = Common.GetLong(richEvent[AiDi.quameVik_ResultKey].ToString());
                            if (code == 0)
                            {
                                SetAnswerSdp((string)richEvent[AiDi.quameVik_CREATE_SIGNAL_SDP]);
                                RoomID = (string)richEvent[AiDi.quameVik_REQ_ROOM_ID];
                            }
                            else
                            {
                                string outResultStatus = "FAILED:";
                                switch (code)
                                {
                                    case 20001: outResultStatus = "直播结束"; break;
                                    case 20002: outResultStatus = "建立连接失败"; break;
                                    case 20004: outResultStatus = "获取Token失败"; break;
                                    case 20005: outResultStatus = "无效的Token"; break;
                                    case 20007: outResultStatus = "超出最大并发上限"; break;
                                }
                                Log("ErrorCode:" + e.Message, false);
                                var tmpErrEvent = new LivingEventArgs()
                                {
                                    ErrMsg = outResultStatus + "[" + e.Message,
                                    Step = LivingStep.ViewerResponse
                                };
                                OnLivingErrorInvoke(this, tmpErrEvent);
                            }
                        }
                        break;
                    case AiDi.quameVik_SYNC_CANDIDATES:
                        {
                            // The candidates value is serialized back to JSON text because
                            // SetRemoteIce takes a string.
                            SetRemoteIce(MyJson.SerializeToJsonString(richEvent[AiDi.quameVik_CREATE_SIGNAL_CANDIDATES], true));
                            // The interval message goes out only for the first candidate batch
                            // after the flag was last cleared.
                            if (IsAsyncSetLocalSdp == false)
                            {
                                IsAsyncSetLocalSdp = true;
                                SendInterval();
                            }
                        }
                        break;
                    default: break;
                }
            }
            catch (Exception exp)
            {
                LogException(exp, "MWebSocket_MessageReceived");
            }
        }

        private void mWebSocket_DataReceived(object sender, WebSocket4Net.DataReceivedEventArgs e)
        {
            Log("WebSocket_DataReceived:" + e.ToString(), true);
        }

        private void MWebSocket_Error(object sender, SuperSocket.ClientEngine.ErrorEventArgs e)
        {
            Log("WebSocket_Error:" + e.Exception.ToString(), false);
        }

        private void mWebSocket_Closed(object sender, EventArgs e)
        {
            Log("WebSocket_Closed", true);
        }

        /// <summary>
        /// Reached only once the handshake completes; flushing the queue here sends messages that
        /// were queued while the socket was Connecting, and the keep-alive timer starts only after
        /// a real connection exists.
        /// </summary>
        private void mWebSocket_Opened(object sender, EventArgs e)
        {
            Log("WebSocket_Opened", true);
            SendMessage();
            wssKeepAlive.Start();
        }

        private string GetClientID()
        {
            string cilentId = Guid.NewGuid().ToString("N");
            tmpConnId.Add(cilentId);
            return cilentId;
        }

        /// <summary>
        /// Order matters: stopping the timer first keeps KeepAlive from reopening the socket, and
        /// clearing the queue before closing drops pending messages instead of sending them. The
        /// socket is closed with its handlers still attached. The Stop step is reported when the
        /// client was connected or when callbackWhenStop is true.
        /// </summary>
        public void Stop(bool callbackWhenStop = true)
        {
            try
            {
                Log("Stop", true);
                ListCookies.Clear();
                ListCustomHeaderItems.Clear();
                tmpConnId.Clear();
                if (wssKeepAlive.Enabled)
                {
                    wssKeepAlive.Stop();
                }
                DequeueWssJson(null, true);
                CloseWebSocket(false);
                StopRTC();
                ThreadMgr.Abort(mThreadWSConnect);
                mThreadWSConnect = null;
                ThreadMgr.Abort(mThreadStartRTC);
                mThreadStartRTC = null;
                if (IsConnected || callbackWhenStop)
                {
                    Event.Step = RTCStep.Stop;
                    OnSignalCallback(this, Event);
                }
            }
            catch (Exception exp)
            {
                LogException(exp, "Stop");
            }
        }
        /// <summary>
        /// The stream ID is the argument if given, otherwise the current LivingID, otherwise
        /// MyLiving.DefaultLivingID.
        /// </summary>
        public void Start(string livingID = "", bool forceRestart = false)
        {
            if (string.IsNullOrEmpty(livingID))
            {
                if (!string.IsNullOrEmpty(LivingID))
                {
                    livingID = LivingID;
                }
                else
                {
                    livingID = MyLiving.DefaultLivingID;
                }
            }
            StartFunc(RTCMode.ScreenShare, livingID, forceRestart);
        }
        /// <summary>
        /// A random ten-character hex stream ID is used, so it will differ from LivingID in
        /// practice and StartFunc will call Stop before joining.
        /// </summary>
        public void Join(string roomID, bool forceRestart = false)
        {
            StartFunc(RTCMode.ScreenViewer, Guid.NewGuid().ToString("N").Substring(0, 10), forceRestart, roomID);
        }
        /// <summary>
        /// A stream ID that differs from LivingID, or forceRestart, stops the current session
        /// first. A start is then skipped when the ID is empty, a start thread is still alive, or
        /// IsStarted is already true.
        /// </summary>
        private void StartFunc(RTCMode mode, string streamId, bool forceRestart, string roomID = "")
        {
            try
            {
                Log(string.Format("StartFunc:streamId={0} forceRestart={1} roomID={2}", forceRestart, streamId, roomID), true);
                if ((!string.IsNullOrEmpty(streamId) && LivingID != streamId) || forceRestart)
                {
                    Stop();
                }
                if (string.IsNullOrEmpty(streamId))
                {
                    LogException("StreamName is null");
                    return;
                }
                if (ThreadMgr.CheckThreadIsAlive(mThreadStartRTC))
                {
                    Log("mThreadStartRTC is running", true);
                    return;
                }
                if (IsStarted)
                {
                    Log("this is full", true);
                    return;
                }
                // The array order mode, streamId, roomID must match the unpacking in
                // Thread_StartRTCMode.
                mThreadStartRTC = ThreadMgr.StartWithPara(Thread_StartRTCMode, new object[] { mode, streamId, roomID }, "thread startMode:" + mode.ToString());
            }
            catch (Exception exp)
            {
                LogException(exp);
            }
        }

        private void OnLivingErrorInvoke(object sender, LivingEventArgs e)
        {
            LivingErrorCallback?.Invoke(sender, e);
        }

        /// <summary>
        /// Runs on the start thread. Start passes an empty room ID, so RoomID is cleared here and,
        /// for a presenter, filled in again by the create response.
        /// </summary>
        private void Thread_StartRTCMode(object arg)
        {
            try
            {
                object[] param = arg as object[];
                mMode = (RTCMode)param[0];
                LivingID = (string)param[1];
                RoomID = (string)param[2];

                // isChange is always false, so the client is re-registered under a new name only
                // when PeerName differs from LivingID.
                bool isChange = false;
                string pNewKey = LivingID;
                if (PeerName != pNewKey || isChange)
                {
                    MyRTC.RemoveClient(PeerName);
                    PeerName = pNewKey;
                    MyRTC.GetClient(PeerName, this, false, true);
                }

                mIsStarted = true;
                ResetRTC();
                IsOpenLocalLocalVideo = true;
                bool isCreate = StartRTC(mMode, true);
                if (!isCreate) return;

                // Polls every 100 ms and gives up once waitLong passes 100, that is after 101
                // sleeps or about 10.1 seconds, reporting a GetLocalSdp timeout and sending no
                // signal.
                int waitLong = 0;
                while (true)
                {
                    if (!string.IsNullOrEmpty(LocalSdp))
                        break;
                    else if (waitLong > 100)
                    {
                        OnHandleError(RTCStep.GetLocalSdp, RTCErrorType.GetLocalSdpTimeout, "", "");
                        return;
                    }
                    Thread.Sleep(100);
                    waitLong++;
                }

                // The mode chooses the signal: ScreenShare creates a room and ScreenViewer joins
                // the room given in RoomID; both carry the local SDP that was just awaited.
                if (mMode == RTCMode.ScreenShare)
                {
                    CreateSignal();
                }
                if (mMode == RTCMode.ScreenViewer)
                {
                    JoinSignal();
                }
            }
            catch (Exception exp)
            {
                LogException(exp, "ThreadStartRTCMode");
            }
        }
    }
}
