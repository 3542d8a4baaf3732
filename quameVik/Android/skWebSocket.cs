/*
 * Runs a push channel over a WebSocket. Incoming JSON text is turned into a message, a body and an
 * optional data list, which are raised through the Callback event; Send builds outgoing request or
 * response envelopes. Incoming messages with a nonzero mid are handled only if that mid exceeds
 * the last mid stored for UserDeviceID, which keeps handling in increasing order. Outgoing
 * requests are kept in mDictMsg under their message id, and a timer started by ResetMsgID drops
 * entries older than TimeoutForMsg and signals them. Per-message waiting goes through
 * skSocketMsgBase, whose handles MyReset looks up by type name and bid.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Net.Sockets;
using WebSocket4Net;
using System.Timers;
using Newtonsoft.Json;
using System.Net.Security;
using Mono.Data.Sqlite;
using quameVik.CoreFoundation;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;

namespace quameVik.Android
{
    /// <summary>
    /// Flat record of one item in an app push list, filled from the JSON array in
    /// skSocketBodyForPush.datas; every field is a string and starts empty rather than null.
    /// </summary>
    public class skSocketDataForPush
    {
        //一个公共内容 相关字段
        public string id, collect, akey, is_beta, is_save, type, icon, title, summary, link_url,
            login_level, app_ver_start, app_ver_end, language, publish_start, start, publish_end,
            is_read, ms_type, open_type, width, height, os_ver_start, os_ver_end, device_type;

        public skSocketDataForPush()
        {
            this.id = string.Empty;
            this.collect = string.Empty;
            this.akey = string.Empty;
            this.is_beta = string.Empty;
            this.is_save = string.Empty;
            this.type = string.Empty;
            this.icon = string.Empty;
            this.title = string.Empty;
            this.summary = string.Empty;
            this.link_url = string.Empty;
            this.login_level = string.Empty;
            this.app_ver_start = string.Empty;
            this.app_ver_end = string.Empty;
            this.language = string.Empty;
            this.publish_start = string.Empty;
            this.start = string.Empty;
            this.publish_end = string.Empty;
            this.is_read = string.Empty;
            this.ms_type = string.Empty;
            this.open_type = string.Empty;
            this.width = string.Empty;
            this.height = string.Empty;
            this.os_ver_start = string.Empty;
            this.os_ver_end = string.Empty;
            this.device_type = string.Empty;
        }
    }

    /// <summary>
    /// Push envelope, whether received or sent. When its msg field holds JSON text, the receiver
    /// re-parses that text as the real message. m_Body keeps the parsed body of an outgoing
    /// request.
    /// </summary>
    public class skSocketMsgForPush : skSocketMsgBase
    {
        internal skSocketBodyForPushUser m_Body = null;
        internal bool m_IsWebSocket_Binary = false;

        public long mid;
        public string msg;

        public string account_id;
        public string uniqueId;
        public string device_id;
        public string device_type;
        public string sub_account_id;
        public string info;
        public string name;

        public skSocketMsgForPush()
        {
            this.msg = string.Empty;
            this.account_id = string.Empty;
            this.uniqueId = string.Empty;
            this.device_id = string.Empty;
            this.device_type = string.Empty;
            this.sub_account_id = string.Empty;
            this.info = string.Empty;
            this.name = string.Empty;
        }
    }

    /// <summary>
    /// Body of a push message, parsed from the envelope's body string; uri chooses the callback
    /// Uri, and datas holds nested JSON for app pushes.
    /// </summary>
    public class skSocketBodyForPush
    {
        public string pid;
        public string uri;
        public string key;
        public string type;
        public string end_day;
        public int left_day;
        public int total_day;
        public long total;
        public long used;
        public string datas;
        public string device_id;

        public skSocketBodyForPush()
        {
            this.pid = string.Empty;
            this.uri = string.Empty;
            this.key = string.Empty;
            this.type = string.Empty;
            this.end_day = string.Empty;
            this.datas = string.Empty;
            this.device_id = string.Empty;
        }
    }

    /// <summary>
    /// Both receiving and Send parse bodies as this subtype, so user fields sit alongside the
    /// generic ones whenever the server sends them.
    /// </summary>
    public class skSocketBodyForPushUser : skSocketBodyForPush
    {
        public string id;
        public string nickname;
        public string mail;
        public long data_flow_total;
        public string read_new;
        public string mail_verify;
        public string isPremium;
        public int is_recurring;
        public int account_type;
        public int lan_trans_folder;
        public long max_file_size;
        public string has_device;
        public int is_unlock;

        public skSocketBodyForPushUser()
        {
            this.id = string.Empty;
            this.nickname = string.Empty;
            this.mail = string.Empty;
            this.read_new = string.Empty;
            this.mail_verify = string.Empty;
            this.isPremium = string.Empty;
            this.has_device = string.Empty;
        }
    }

    public class skWebSocketForPush : skWebSocket
    {
        /// <summary>
        /// Raised for non-heartbeat messages that pass the mid check; Uri carries body.uri, or
        /// ptype when that is empty.
        /// </summary>
        public event EventHandler<PushEvent> Callback;

        string m_AccountID;
        public string AccountID { get { return m_AccountID; } set { m_AccountID = value; } }
        string m_UserDeviceID;
        /// <summary>
        /// 手机端用来推送/ PC端的话.. 用account_id
        /// </summary>
        public string UserDeviceID { get { return m_UserDeviceID; } set { m_UserDeviceID = value; } }

        List<skDevice> listDevice;
        public List<skDevice> ListDevice
        {
            get { return listDevice; }
            set { listDevice = value; }
        }

        int timeoutForMsg;
        /// <summary>
        /// 消息发送超时时间 秒
        /// </summary>
        public int TimeoutForMsg { get { return timeoutForMsg; } set { timeoutForMsg = value; } }

        int timeoutResponse;
        /// <summary>
        /// 消息响应超时时间 秒
        /// </summary>
        public int TimeoutResponse { get { return timeoutResponse; } set { timeoutResponse = value; } }

        /// <summary>
        /// Outgoing requests keyed by the msgID passed to Send. A response sent with the same id
        /// removes the entry, and the timer removes it once it is older than timeoutForMsg seconds.
        /// </summary>
        protected Dictionary<string, skSocketMsgForPush> mDictMsg;
        /// <summary>
        /// Last id handed out by GetMsgID; ResetMsgID seeds it with a random value from 1000000 up
        /// to but not including 2000000.
        /// </summary>
        protected int mCurrentMsgId;
        protected object mLockerMsgId;
        protected System.Timers.Timer mTimeMsg;
        protected ManualResetEvent mResetEvent;

        public override int FrameIndex { get { return 3; } }

        /// <summary>
        /// The getter always returns this fixed text; values that are set go to the base but are
        /// not read back here.
        /// </summary>
        public override string HeartBeatTextRequest
        {
            get
            {
                return "~I am iOS,send heartbeat~";
            }
            set
            {
                base.HeartBeatTextRequest = value;
            }
        }

        public override string HeartBeatTextResponse
        {
            get { return ""; }
            set
            {
                base.HeartBeatTextResponse = value;
            }
        }

        public skWebSocketForPush()
        {
            this.m_AccountID = string.Empty;
            this.m_UserDeviceID = string.Empty;
            this.listDevice = new List<skDevice>();
            this.timeoutForMsg = 300;
            this.timeoutResponse = 30;
            this.mDictMsg = new Dictionary<string, skSocketMsgForPush>();
            this.mLockerMsgId = new object();
        }

        /// <summary>
        /// Uses the same defaults as the parameterless constructor, plus the device id that keys
        /// the stored last mid.
        /// </summary>
        public skWebSocketForPush(string userDeviceID, string url, skHeartBeatInfo heartBeatInfo = null, string heartBeatText = "", string originUrl = "", string userAgent = "")
            : base(url, heartBeatInfo, heartBeatText, originUrl, userAgent)
        {
            this.m_AccountID = string.Empty;
            this.m_UserDeviceID = string.Empty;
            this.listDevice = new List<skDevice>();
            this.timeoutForMsg = 300;
            this.timeoutResponse = 30;
            this.mDictMsg = new Dictionary<string, skSocketMsgForPush>();
            this.mLockerMsgId = new object();

            UserDeviceID = userDeviceID;

        }

        /// <summary>
        /// Blocks for up to timeoutAsSecond seconds (for example, 2.5 becomes 2500 ms) until Set
        /// runs on open or Close runs, and returns false on timeout. The event is created on the
        /// first wait, so a Set before any wait has no effect.
        /// </summary>
        public virtual bool WaitOne(double timeoutAsSecond)
        {
            if (mResetEvent == null)
            {
                mResetEvent = new ManualResetEvent(false);
            }
            return mResetEvent.WaitOne((int)(timeoutAsSecond * 1000), false);
        }
        /// <summary>
        /// Set followed by Reset signals the event and re-arms it at once, so the next WaitOne
        /// blocks again.
        /// </summary>
        public virtual void Set()
        {
            if (mResetEvent != null)
            {
                mResetEvent.Set();
                mResetEvent.Reset();
            }
        }

        /// <summary>
        /// Wakes callers blocked in WaitOne once the base has handled the open.
        /// </summary>
        protected override void OnWebSocket_Opened(object sender, EventArgs e)
        {
            base.OnWebSocket_Opened(sender, e);

            Set();
        }

        /// <summary>
        /// 关闭WebSocket 关闭定时器
        /// </summary>
        public override void Close()
        {
            base.Close();

            // The timer is stopped and dropped so no sweep runs after close; ResetMsgID creates a
            // new one.
            if (this.mTimeMsg != null)
            {
                this.mTimeMsg.Stop();
                this.mTimeMsg.Close();
                this.mTimeMsg = null;
            }
            // Setting the event before disposing of it releases any thread still blocked in
            // WaitOne; later waits create a fresh event.
            if (this.mResetEvent != null)
            {
                this.mResetEvent.Set();
                this.mResetEvent.Close();
                this.mResetEvent.Dispose();
                this.mResetEvent = null;
            }
            this.mDictMsg.Clear();
        }

        /// <summary>
        /// Clears pending requests, seeds a new random starting id and restarts the sweep timer.
        /// timerInterval is in seconds, so 300 gives a 300000 ms interval. Without this call
        /// GetMsgID counts up from 0.
        /// </summary>
        public void ResetMsgID(int timerInterval = 300)
        {
            this.mDictMsg.Clear();

            // The Random is seeded from the first four bytes of a fresh GUID, so the starting id
            // differs between calls.
            this.mCurrentMsgId = new Random(BitConverter.ToInt32(Guid.NewGuid().ToByteArray(), 0)).Next(1000000, 2000000);
            if (this.mTimeMsg == null)
            {
                this.mTimeMsg = new System.Timers.Timer();
            }
            this.mTimeMsg.Stop();
            this.mTimeMsg.Interval = timerInterval * 1000;
            this.mTimeMsg.Elapsed += mTimeMsg_Elapsed;
            this.mTimeMsg.Start();
        }

        /// <summary>
        /// Keys are collected first and removed in a second pass because the dictionary cannot be
        /// changed while it is being enumerated. Each expired message has its handle set, so a
        /// sender blocked in its WaitOne returns early. For example, with timeoutForMsg at 300, a
        /// request created 301 seconds ago is removed on the next tick.
        /// </summary>
        void mTimeMsg_Elapsed(object sender, ElapsedEventArgs e)
        {
            try
            {
                List<string> listTimeoutKey = new List<string>();
                foreach (var keyValue in this.mDictMsg)
                {
                    if (DateTime.Now.Subtract(keyValue.Value.CreatedTime).TotalSeconds > this.timeoutForMsg)
                    {
                        listTimeoutKey.Add(keyValue.Key);
                    }
                }
                foreach (var key in listTimeoutKey)
                {
                    if (this.mDictMsg.ContainsKey(key))
                    {
                        var msg = this.mDictMsg[key];
                        this.mDictMsg.Remove(key);

                        msg.Set();
                    }
                }
            }
            catch (Exception ex)
            {
                LogException(ex.ToString(), "");
            }
        }
        #region 消息解析
        /// <summary>
        /// Binary frames are ignored here; push traffic is handled as text in OnHandleRecvMsg.
        /// </summary>
        public override void OnHandleRecvData(byte[] arrData)
        {
        }

        /// <summary>
        /// Parses one text frame. Text that is not a JSON object is logged and dropped, and any
        /// exception is logged rather than passed up to the socket layer.
        /// </summary>
        public override void OnHandleRecvMsg(string recvMsg)
        {
            try
            {
                MyLog.LogFile(recvMsg, "skWebSocketForPush_OnHandleRecvMsg", true);

                Dictionary<object, object> dict = MyJson.ConvertFromJsonString(recvMsg) as Dictionary<object, object>;
                if (dict == null)
                {
                    LogException(string.Format("sk_conn_push_event 无法解析 : {0}", recvMsg), "");
                    return;
                }
                skSocketMsgForPush msg = MyJson.DeserializeFromObject<skSocketMsgForPush>(dict);

                string jsonBody = string.Empty;
                // A non-empty msg field means the real message is a JSON string nested inside the
                // envelope, and that inner message replaces the outer one entirely.
                if (!string.IsNullOrEmpty(msg.msg))
                {
                    msg = MyJson.DeserializeFromJsonString<skSocketMsgForPush>(msg.msg);
                }
                #region 解析Body部分
                jsonBody = msg.body;
                #endregion

                MyJson.ConvertFromJsonString(jsonBody);

                // Ordering guard, skipped when mid is 0. With a stored last mid of 105, an
                // incoming 105 or 104 is logged and dropped, while 106 is saved and then handled.
                if (msg.mid != 0)
                {
                    //这个能保证顺序mid性
                    var lastMid = MySetting.GetLastPushMid(UserDeviceID);
                    if (lastMid >= msg.mid)
                    {
                        LogException(string.Format("LastMid:{0} , toBeHandleMid:{1} . Error Msg:{2}", lastMid, msg.mid, recvMsg), "");
                        return;
                    }
                    MySetting.SetLastPushMid(UserDeviceID, msg.mid);
                }

                // Heartbeats update HeartBeatInfo from the body and restart the base timer; they
                // never reach Callback.
                if (msg.ptype == "client_heartbeat")
                {
                    #region 发送心跳回应响应
                    HeartBeatInfo = MyJson.DeserializeFromJsonString<skHeartBeatInfo>(msg.body, HeartBeatInfo);

                    StartTimer();
                    #endregion
                }
                else
                {
                    #region 数据回调
                    skSocketBodyForPushUser body = MyJson.DeserializeFromJsonString<skSocketBodyForPushUser>(msg.body);
                    List<skSocketDataForPush> dataPush = null;
                    // Only a ptype of exactly /sdctl/push/app fills dataPush from body.datas; a
                    // push ptype and every other value reach the callback with null data.
                    switch (msg.ptype)
                    {
                        case "push":
                            #region 消息PUSH
                            switch (body.uri)
                            {
                                case "/sdctl/push/user":
                                    break;
                                case "/sdctl/push/device":
                                    break;
                            }
                            break;
                            #endregion
                        case "/sdctl/push/app":
                            dataPush = MyJson.DeserializeFromJsonString<List<skSocketDataForPush>>(body.datas);
                            break;
                    }
                    OnCallback(msg, body, dataPush);
                    #endregion
                }
            }
            catch (Exception ex)
            {
                LogException(ex.ToString(), "");
            }
        }
        #endregion

        /// <summary>
        /// Builds a PushEvent only when someone has subscribed. For example, a body.uri of
        /// /sdctl/push/user becomes the Uri, while a null body or an empty uri falls back to the
        /// ptype, such as push.
        /// </summary>
        protected virtual void OnCallback(skSocketMsgForPush msg, skSocketBodyForPush body, List<skSocketDataForPush> data)
        {
            if (this.Callback == null)
            {
                return;
            }
            var pushEvent = new PushEvent();
            pushEvent.Uri = string.IsNullOrEmpty(body?.uri) ? msg.ptype : body.uri;
            pushEvent.Msg = msg;
            pushEvent.Body = body;
            pushEvent.Data = data;
            this.Callback(this, pushEvent);
        }

        #region 发送消息
        /// <summary>
        /// 自动生成Msg Id
        /// </summary>
        /// <returns></returns>
        string GetMsgID()
        {
            int currentId = -1;
            // The lock keeps concurrent senders from getting the same id; for example, after a
            // seed of 1500000 the next two calls return 1500001 and 1500002.
            lock (mLockerMsgId)
            {
                mCurrentMsgId++;
                currentId = mCurrentMsgId;
            }
            return currentId.ToString();
        }

        /// <summary>
        /// Returns null when objBody is null or of an unsupported type, and otherwise the message
        /// it built. Requests are registered under msgID. When timeoutAsSecond is above 0, the call
        /// blocks until the message's handle is set or the time runs out.
        /// </summary>
        public skSocketMsgForPush Send(string pType, object objBody, string msgID, bool isResponse = false, int timeoutAsSecond = 0, bool needEncrypt = true)
        {
            skSocketMsgForPush msg = null;
            if (objBody == null)
            {
                LogException("objBody == null", "");
            }
            else
            {
                string jsonBody = string.Empty;
                #region 针对body对象不同类型
                // An IJsonType goes through JsonParser, a string is taken as already-serialized
                // JSON, and any other reference type goes through MyJson; value types are
                // rejected.
                if (objBody is IJsonType)
                {
                    jsonBody = JsonParser.SaveString(objBody as IJsonType);
                }
                else if (objBody is string)
                {
                    jsonBody = objBody as string;
                }
                else if (objBody.GetType().IsClass)
                {
                    jsonBody = MyJson.SerializeToJsonString(objBody, true);
                }
                else
                {
                    LogException("Body Type not Support", "");
                    return msg;
                }
                #endregion
                msg = new skSocketMsgForPush();
                msg.from = "iOS_quameVik_Manager";
                // bid joins the device type, the UTC time to tenths of a second and msgID; it also
                // keys the handle used by WaitOne and Set.
                msg.bid = string.Format("{0}({1}){2}", MyApp.Current.device_type, DateTime.UtcNow.ToString("yyyyMMddHHmmssf"), msgID);
                string tp = string.Empty;
                if (isResponse)
                {
                    tp = "response";

                    #region 响应ID管理
                    // A response consumes the pending request with the same id, so the sweep will
                    // not signal that request later.
                    if (mDictMsg.ContainsKey(msgID))
                    {
                        mDictMsg.Remove(msgID);
                    }
                    #endregion
                }
                else
                {
                    tp = "request";

                    #region 响应ID管理
                    // Indexer assignment overwrites an earlier request that used the same id
                    // instead of throwing.
                    mDictMsg[msgID] = msg;
                    #endregion
                }
                msg.ver = CoreFoundation.Common.GetSoftVersionInt().ToString();
                msg.ptype = tp;//request | response
                msg.body = jsonBody;
                var dict = MyJson.SerializeToDictionary(msg, true);
                // The body is replaced by its parsed object so it is written as nested JSON rather
                // than as an escaped string.
                dict["body"] = MyJson.ConvertFromJsonString(jsonBody);
                string fullMsg = MyJson.SerializeToJsonString(dict, true);
                MyLog.LogFile(fullMsg, "skWebSocketForPush_OnHandleRecvMsg", true);

                string encryptMsg = string.Empty;
                if (!needEncrypt)
                {
                    encryptMsg = fullMsg;
                }
                if (!isResponse)
                {
                    msg.m_Body = MyJson.DeserializeFromJsonString<skSocketBodyForPushUser>(jsonBody);
                }
                SendMsg(encryptMsg);
                // msg.WaitOne returns at once when MyReset has no handle for this type name and
                // bid.
                if (timeoutAsSecond > 0)
                {
                    msg.WaitOne(timeoutAsSecond);
                }
            }
            return msg;
        }

        protected virtual bool CheckNeedEncrypt(string pType)
        {
            return true;
        }

        public virtual void SendPushPing(skDevice dev, int timeoutAsSecond = 0)
        {

        }
        #endregion

        /// <summary>
        /// Takes the first 8 hex digits of a new GUID and returns them as a decimal string from 0
        /// to 4294967295; for example, digits 000000ff give 255.
        /// </summary>
        public string CreatePid()
        {
            return Convert.ToInt64(Guid.NewGuid().ToString("N").Substring(0, 8), 16).ToString();
        }
    }

    /// <summary>
    /// Common envelope fields. CreatedTime is stamped on construction and drives the expiry sweep
    /// in skWebSocketForPush.
    /// </summary>
    public class skSocketMsgBase
    {
        internal DateTime CreatedTime;

        public string from;
        public string to;
        public string ver;
        public string rskey;
        public string ptype;
        public string bid;
        public string etype;
        public string deviceid;

        public string body;

        public skSocketMsgBase()
        {
            this.CreatedTime = DateTime.Now;
            this.from = string.Empty;
            this.to = string.Empty;
            this.ver = string.Empty;
            this.rskey = string.Empty;
            this.ptype = string.Empty;
            this.bid = string.Empty;
            this.etype = string.Empty;
            this.deviceid = string.Empty;
            this.body = string.Empty;
        }

        /// <summary>
        /// Asks MyReset to set the handle stored under this type name and bid, which is the same
        /// key WaitOne looks up.
        /// </summary>
        public void Set()
        {
            MyReset.GetOrSet(ResetType.Set, this.GetType().Name, bid, 0);
        }

        ManualEventWaitHandle mResetEvent;
        /// <summary>
        /// Returns true without waiting when no handle is found or the timeout is not positive;
        /// otherwise it waits up to the given seconds and returns false on timeout.
        /// </summary>
        public bool WaitOne(double timeoutAsSecond)
        {
            mResetEvent = MyReset.GetOrSet(ResetType.Get, this.GetType().Name, bid, timeoutAsSecond) as ManualEventWaitHandle;
            if (mResetEvent == null || timeoutAsSecond <= 0.0)
            {
                return true;
            }
            return mResetEvent.WaitOne((int)(timeoutAsSecond * 1000), false);
        }

        /// <summary>
        /// Sets the handle before closing it so a thread still waiting is released, then drops the
        /// reference; a second call does nothing more.
        /// </summary>
        public void Dispose()
        {
            if (mResetEvent != null)
            {
                mResetEvent.Set();
                mResetEvent.Close();
                mResetEvent.Dispose();
                mResetEvent = null;
            }
        }
    }
}
