/*
 * Holds a single shared session object that signs a user in, keeps the signed-in user and the
 * connection state, tracks the devices being cast to, and sends command frames to a device over
 * that device's own pipe socket. DoLogin runs the sign-in request, checks the reply, and stores
 * the session token and device ID. It reports the result through LoginCallBack and the EventBus,
 * and sets SocketState to Connected only when sign-in succeeds. Device events go out through the
 * OnCallBack overloads, which end at the CallBack event and an EventBus post; the list overload
 * raises only CallBack. Logout first broadcasts logout to peers while their sockets are still
 * alive, then clears listening, windows, cached dictionaries, the token and the user, and moves
 * SocketState out of Connected.
 */
using SeldeVia;
using AppKit;
using Foundation;
using Mono.Data.Sqlite;
using Newtonsoft.Json.Linq;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text;
using System.Threading;
using System.Timers;
using UserNotifications;
using WebSocket4Net;
using static SeldeVia.Common;

namespace GarroVik
{
    public partial class AirSocket : NSObject
    {
        private string txtAccount;
        private string txtPassword;
        private string strDeviceID;
        private string strTimeSession;
        private AirUser user;
        private WebSocket webSocket;
        private AirPushConfig pushSetting;
        private bool _disableHttpPoll;
        private int heartPastCount;
        private List<string> msgList;
        /// <summary>
        /// Map of string keys to wait handles; Logout empties it together with autoRegeistDic.
        /// </summary>
        private Dictionary<string, ManualResetEvent> dic;
        private Dictionary<string, string> autoRegeistDic;
        public event EventHandler<AirLoginEventArgs> LoginCallBack;
        public event EventHandler<AirEventArgs> CallBack;
        public AirTpType LoginTpType;
        public GarroVikStateEnum SocketState;
        public AirMsgType SocketLastState;
        long lastRunningTicks;
        /// <summary>
        /// Lock held for the whole of SendCommand, so frames built there are sent one at a time.
        /// </summary>
        object lock_object;
        object sendLock;
        System.Timers.Timer heartTimer;

        public AirDevice LocalClient { get; set; }
        public AirDevice ShareClicent { get; set; }

        private static AirSocket shares;
        private static object lock_obj = new object();
        /// <summary>
        /// Created lazily on first read inside lock_obj. If the private constructor throws, the
        /// warning is logged and null is returned, so the next read tries to construct again.
        /// </summary>
        public static AirSocket Shares
        {
            get
            {

                if (shares == null)
                {
                    lock (lock_obj)
                    {
                        try
                        {
                            shares = new AirSocket();
                        }
                        catch (Exception ex)
                        {
                            Serilog.Log.Warning(ex, "new AirSocket Error");
                        }

                    }
                }

                return shares;
            }
        }


        public string SessionToken
        {
            get { return this.strTimeSession; }
        }

        /// <summary>
        /// Prefers the device ID returned by the last sign-in; when that is empty it falls back to
        /// the stored configuration value, and then to "" if that is null.
        /// </summary>
        public string DeviceID
        {
            get
            {
                if (LocalizationExtensions.IsEmpty(this.strDeviceID))
                {
                    return AirConfig.Shares.DeviceID ?? "";
                }
                return this.strDeviceID;
            }
        }

        bool _isForceUpdate;
        public bool IsForceUpdate
        {
            set
            {
                _isForceUpdate = value;
            }
            get
            {
                return _isForceUpdate;
            }
        }

        /// <summary>
        /// Uses the signed-in user's ID when IsValid() holds, otherwise the process-wide Common
        /// value.
        /// </summary>
        public string Unique_ID
        {
            get
            {
                if (!this.IsValid())
                {
                    return Common.Unique_ID;
                }
                return this.User.Unique_id;
            }
        }

        List<AirDevice> castDevices;
        /// <summary>
        /// 已建立连接的设备
        /// </summary>
        public List<AirDevice> CastDevices
        {
            get
            {
                if (castDevices == null)
                {
                    castDevices = new List<AirDevice>();
                }
                return castDevices;
            }
        }

        List<AirDevice> tempDevices;
        public List<AirDevice> TempDevices
        {
            get
            {
                if (tempDevices == null)
                {
                    tempDevices = new List<AirDevice>();
                }
                return tempDevices;
            }
        }

        /// <summary>
        /// Created on first read like CastDevices and TempDevices, so callers never see null.
        /// </summary>
        Dictionary<string, AirDevice> isDisposeDevices;
        public Dictionary<string, AirDevice> IsDisposeDevices
        {
            get
            {
                if (isDisposeDevices == null)
                {
                    isDisposeDevices = new Dictionary<string, AirDevice>();
                }
                return isDisposeDevices;
            }
        }

        /// <summary>
        /// Static, so it is shared by every subscriber; Logout raises it with a null sender only
        /// when closeWindow is true.
        /// </summary>
        public static EventHandler LogoutCallback;

        List<AirStoreConfig> storeConfigs;

        #region "Cast Device operation"
        /// <summary>
        /// Cast devices are kept unique by the matching rule used in ExistsCastDevice. Any earlier
        /// match is removed first, which still raises RemoveCastDevice, because debugInfo=false
        /// only silences the log. Any temp entry with the same DeviceID and RS_Key is also removed.
        /// The device is then reset, marked Connect with HasUsbPlay set, and appended.
        /// </summary>
        public void AddCastDevice(AirDevice device)
        {
            if (device == null)
                return;

            RemoveCastDevice(device, false);
            RemoveTempDevice(device, false);

            device.Reset();
            device.MirrorObject.Status = StatusEnum.Connect;
            device.HasUsbPlay = true;

            Log.Debug("AddCastDevice", device?.Info ?? "");
            CastDevices.Add(device);
        }

        /// <summary>
        /// Two devices match when they share RS_Key, or when both have the same positive AudioPort
        /// and the same ChatPort. For example, ports 5000/6000 match 5000/6000 even with different
        /// keys, while AudioPort 0 never matches by port.
        /// </summary>
        public bool ExistsCastDevice(AirDevice device)
        {
            return CastDevices.Exists(d =>
            {
                if (d.RS_Key == device.RS_Key)
                {
                    return true;
                }
                return (d.AudioPort > 0 && d.AudioPort == device.AudioPort && d.ChatPort == device.ChatPort);
            });
        }

        /// <summary>
        /// Removes every entry that matches under the same rule as ExistsCastDevice and raises
        /// RemoveCastDevice once, with the passed device, only if at least one entry was removed.
        /// </summary>
        public void RemoveCastDevice(AirDevice device, bool debugInfo = true)
        {
            if (debugInfo)
            {
                Log.Debug("RemoveCastDevice", device?.Info ?? "");
            }
            int count = CastDevices.RemoveAll(d =>
            {
                if (d.RS_Key == device.RS_Key)
                {
                    return true;
                }
                return (d.AudioPort > 0 && d.AudioPort == device.AudioPort && d.ChatPort == device.ChatPort);
            });
            if (device != null && count > 0)
            {
                this.OnCallBack(AirMsgType.RemoveCastDevice, device);
            }
        }

        public void RemoveCastDevice(string rs_key, bool debugInfo = true)
        {
            if (debugInfo)
            {
                Log.Debug("RemoveCastDevice", rs_key);
            }
            // The first match is captured before removal so the callback can carry the removed
            // instance; every entry with the key is removed, and the callback fires once.
            var device = CastDevices.Find(d => d.RS_Key == rs_key);
            int count = CastDevices.RemoveAll(d => d.RS_Key == rs_key);
            if (device != null && count > 0)
            {
                this.OnCallBack(AirMsgType.RemoveCastDevice, device);
            }
        }

        /// <summary>
        /// Any earlier entry with the same DeviceID and RS_Key is dropped first, so each such pair
        /// appears at most once.
        /// </summary>
        public void AddTempDevice(AirDevice device)
        {
            Log.Debug("AddTempDevice", device?.Info ?? "");
            RemoveTempDevice(device, false);
            TempDevices.Add(device);
        }

        public void RemoveTempDevice(string deviceId, bool debugInfo = true)
        {
            if (debugInfo)
            {
                Log.Debug("RemoveTempDevice", deviceId);
            }
            // Matches on DeviceID alone, so entries with any RS_Key for that device are removed.
            TempDevices.RemoveAll(d => d.DeviceID == deviceId);
        }

        public void RemoveTempDevice(AirDevice device, bool debugInfo = true)
        {
            if (debugInfo)
            {
                Log.Debug("RemoveTempDevice", device?.Info ?? "");
            }
            TempDevices.RemoveAll(d => d.DeviceID == device.DeviceID && d.RS_Key == device.RS_Key);
        }

        #endregion

        /// <summary>
        /// Reading never yields null because an empty user is created on demand. Assigning disposes
        /// the previous user first, so a user object must not be used after it has been replaced.
        /// </summary>
        public AirUser User
        {
            get
            {
                if (this.user == null)
                {
                    this.user = AirUser.Empty();
                }
                return this.user;
            }
            set
            {
                if (this.user != null)
                {
                    this.user.Dispose();
                }
                this.user = value;
            }
        }

        public long UserMaxFileSize
        {
            get
            {
                // Always 0 regardless of the user.
                return 0L;
            }
        }

        public const int LAN_DATA_TIMEOUT = 15;
        public const int WAN_DATA_TIMEOUT = 30;

        AirPushConnectState tempPushConnectState;
        AirPushConnectState mainPushConnectState;
        DateTime lastLoginTime;

        AirWatch finishPostNotificationWatch;
        AirWatch cancelNoitficationWatch;

        bool isNeedUpdate;
        int currentIndex;
        bool canRun;
        Queue<string> unLoginMsgIds;
        object unLoginMsgIds_lock;
        object uploadProgress_lock;

        /// <summary>
        /// Private so that instances come only from Shares; every collection and lock is created
        /// here, so the members below can use them without null checks.
        /// </summary>
        private AirSocket()
        {
            this.txtAccount = string.Empty;
            this.txtPassword = string.Empty;
            this.strDeviceID = string.Empty;
            this.strTimeSession = string.Empty;
            this.pushSetting = new AirPushConfig();
            this.msgList = new List<string>();
            this.dic = new Dictionary<string, ManualResetEvent>();
            this.autoRegeistDic = new Dictionary<string, string>();
            lock_object = new object();
            sendLock = new object();
            LoginTpType = AirTpType.Account;
            lastLoginTime = DateTime.Now;

            this.unLoginMsgIds = new Queue<string>();
            this.unLoginMsgIds_lock = new object();
            this.uploadProgress_lock = new object();
        }

        #region "internal operation"

        #region "send data"

        /// <summary>
        /// Runs entirely under lock_object. strPid is taken from dev.CurrentPid before anything can
        /// fail, so the caller gets the pid even when sending throws; every exception except
        /// ThreadAbortException is only logged.
        /// </summary>
        public void SendCommand(AirDevice dev, string cmd, out string strPid, string type = null)
        {
            strPid = string.Empty;
            lock (this.lock_object)
            {
                try
                {
                    strPid = dev.CurrentPid;

                    string toke;
                    toke = dev.Token7bb;
                    if (string.IsNullOrEmpty(toke))
                    {
                        // A device with no token gets a fixed token string, so the "cmd~token"
                        // form below always has a second part.
                        toke = "YOUR_DEFAULT_TOKEN";
                    }

                    JObject payload = new JObject();
                    // With no type, the data field is "clientTransData": "cmd~token", for example
                    // "play~abc" for cmd "play" and token "abc". With a type, the command is
                    // stored under that key and no token is attached.
                    if (type == null)
                    {
                        payload.Add("clientTransData", JToken.FromObject(string.Format("{0}~{1}", cmd, toke)));
                    }
                    else
                    {
                        payload.Add(type, cmd);
                    }
                    JObject frame = new JObject();
                    frame.Add("cid", JToken.FromObject(strPid));
                    frame.Add("op", JToken.FromObject("clientTransData"));
                    // Sent as the JSON string "true", not a boolean.
                    frame.Add("server_enc", JToken.FromObject("true"));
                    frame.Add("device_id", JToken.FromObject(this.DeviceID));
                    frame.Add("data", payload);
                    // Serialized without indentation so each command travels as one compact text
                    // frame over the device's pipe socket.
                    var txt = frame.ToString(Newtonsoft.Json.Formatting.None);
                    dev.PipeWebSocket.Send(txt, "");


                }
                catch (ThreadAbortException) { }
                catch (Exception ex)
                {
                    Serilog.Log.Warning(ex, "发送命令到设备时出错");
                }
            }
        }

        public int LanConnTimeout
        {
            get
            {
                // A missing user or a non-positive value falls back to 10, not to
                // LAN_DATA_TIMEOUT.
                if (this.user != null)
                {
                    if (user?.LanConnTimeOut > 0)
                    {
                        return this.user.LanConnTimeOut;
                    }
                }
                return 10;
            }
        }

        public int WanConnTimeout
        {
            get
            {
                // Reads the field rather than User, so it never creates an empty user; a missing
                // or non-positive value falls back to 30 seconds.
                if (user?.WanConnTimeout > 0)
                {
                    return user.WanConnTimeout;
                }
                return WAN_DATA_TIMEOUT;
            }
        }

        #endregion

        #region "callback"
        /// <summary>
        /// This overload only raises CallBack and does not post to the EventBus or set any device's
        /// LastMsgType.
        /// </summary>
        public void OnCallBack(AirMsgType t, List<AirDevice> changedDevices, string callFrom = "")
        {
            try
            {
                this.CallBack?.Invoke(this, new AirEventArgs(t, changedDevices) { CallFrom = callFrom });
            }
            catch (Exception ex)
            {
                Serilog.Log.Warning(ex, "OnCallBack发生错误");
            }
        }

        public void OnCallBack(AirMsgType t, AirDevice dev)
        {
            this.OnCallBack(t, null, dev, string.Empty, null);
        }

        public void OnCallBack(AirMsgType t, AirDevice dev, string err)
        {
            this.OnCallBack(t, null, dev, err, null);
        }

        public void OnCallBack(AirMsgType t, AirDevice dev, string err, object value)
        {
            this.OnCallBack(t, null, dev, err, value);
        }

        public void OnCallBack(AirMsgType t)
        {
            // Resolves to the (type, device, err, value) overload, so value arrives as "" rather
            // than null.
            this.OnCallBack(t, (AirDevice)null, (string)null, "");
        }

        public void OnCallBack(AirMsgType t, object msg)
        {
            this.OnCallBack(t, msg, (AirDevice)null, string.Empty, null);
        }

        /// <summary>
        /// A string argument binds here rather than to the object msg overload, so OnCallBack(type,
        /// "Logout") delivers "Logout" as err.
        /// </summary>
        public void OnCallBack(AirMsgType t, string err)
        {
            this.OnCallBack(t, (AirDevice)null, err, "");
        }

        public void OnCallBack(AirMsgType t, object msg, AirDevice dev)
        {
            this.OnCallBack(t, msg, dev, string.Empty, null);
        }

        /// <summary>
        /// Target of the other overloads. The device's LastMsgType is recorded before handlers run.
        /// A handler exception is logged and also skips the EventBus post, because both calls share
        /// one try block.
        /// </summary>
        public void OnCallBack(AirMsgType t, object msg, AirDevice dev, string err, object value = null)
        {
            try
            {

                if (dev != null)
                {
                    dev.LastMsgType = t;
                }
                var args = new AirEventArgs(t, msg, dev, err) { Value = value };
                CallBack?.Invoke(this, args);
                EventBus.Shares.Post(args);
            }
            catch (Exception ex)
            {
                Serilog.Log.Warning(ex, "OnCallBack发生错误");
            }
        }

        public void ShowAlert(object alert)
        {
            this.OnCallBack(AirMsgType.NewAlert, alert);
        }

        #endregion

        public bool IsConnected
        {
            get
            {
                return this.SocketState == GarroVikStateEnum.Connected;
            }
        }

        /// <summary>
        /// Does nothing unless SocketState is Connected; push listening stops before handlers hear
        /// SwitchAccount.
        /// </summary>
        public void OnCallbackForSwitchAccount()
        {
            if (!IsConnected) return;
            this.StopPushListen(true);
            this.OnCallBack(AirMsgType.SwitchAccount, (AirDevice)null, (string)null, string.Empty);
        }

        /// <summary>
        /// Write-only; assigning false has no effect.
        /// </summary>
        public bool Knockout
        {
            set
            {
                if (value)
                {
                    this.SocketState = GarroVikStateEnum.Knockout;
                    StopPushListen(true);
                }
            }
        }

        /// <summary>
        /// Because Knockout moves SocketState away from Connected, only the first call while
        /// connected raises the event. The knockout type reaches handlers as a boxed int in value.
        /// </summary>
        public void OnCallbackForKnockout(KnockoutTypeEnum knockoutType = KnockoutTypeEnum.Normal)
        {
            if (!IsConnected) return;
            this.Knockout = true;
            this.OnCallBack(AirMsgType.Knockout, (AirDevice)null, (string)null, (int)knockoutType);
        }


        /// <summary>
        /// The two broadcasts sit in separate try blocks so a failure on the shared client does not
        /// stop the cast devices from being told.
        /// </summary>
        private void NotifyExit(Action<string> a)
        {
            try
            {
                if (ShareClicent != null && ShareClicent.PipeWebSocket.IsAlive)
                {
                    if (ShareClicent.IsShareCast)
                    {
                        ShareClicent.PipeWebSocket.SendRemoteSupportBroadcast(BroadcastEnum.SourceLogout, "", "Logout");
                    }
                }
            }
            catch (Exception ex)
            {
                Serilog.Log.Warning(ex, "Logout");
            }

            try
            {
                //广播会话已关闭信息
                if (LocalClient != null && LocalClient.PipeWebSocket.IsAlive)
                {
                    // Iterates a snapshot, so handlers that change CastDevices during a broadcast
                    // cannot break the loop. Only cast-play devices that are not VIP are notified,
                    // and the action receives the DeviceID only for WAN devices.
                    foreach (var dev in CastDevices.ToArray())
                    {
                        if (dev.IsCastPlay && !dev.IsVip)
                        {
                            LocalClient.PipeWebSocket.SendRemoteSupportBroadcast(BroadcastEnum.SourceLogout, dev.RS_Key, "Logout");
                            if (dev.IsWAN())
                            {
                                if (a != null)
                                {
                                    a(dev.DeviceID);
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Serilog.Log.Warning(ex, "Logout");
            }
        }

        /// <summary>
        /// Peers are notified first, while the sockets are still alive, before listening stops and
        /// windows close. The finally block always resets the push state and turns Connected into
        /// None, while keeping other states such as Knockout.
        /// </summary>
        public void Logout(bool closeWindow = true, bool clearToken = true, bool whenTerminate = false, Action<string> logoutAction = null)
        {
            try
            {
                NotifyExit(logoutAction);

                if (closeWindow)
                {
                    LogoutCallback?.Invoke(null, EventArgs.Empty);
                }
                StopPushListen(true);

                this.CloseAllWindow();
                try
                {
                    if (this.autoRegeistDic != null)
                    {
                        this.autoRegeistDic.Clear();
                    }
                    if (this.dic != null)
                    {
                        this.dic.Clear();
                    }
                }
                catch (Exception ex)
                {
                    Serilog.Log.Warning(ex, "autoRegeistDic.Clear");
                }

                if (clearToken)
                {
                    AirConfig.Shares.MainToken.Clear();
                    AirConfig.Shares.SaveSetting(false);
                }
                // Replacing the user disposes the previous one through the User setter.
                this.User = AirUser.Empty();

                if (!whenTerminate)
                {
                    // The string binds to the err overload, so handlers see "Logout" as err and
                    // msg stays null.
                    this.OnCallBack(AirMsgType.RefreshUserInfo, "Logout");
                }
            }
            catch (Exception ex)
            {
                Serilog.Log.Warning(ex, "Logout时处理UI事件的错误");
            }
            finally
            {
                this.PushConnectState = AirPushConnectState.NotConnected;

                if (this.SocketState == GarroVikStateEnum.Connected)
                {
                    SocketState = GarroVikStateEnum.None;
                }
            }
        }

        /// <summary>
        /// No try block here: a handler exception propagates to the caller. Inside DoLogin it is
        /// caught and reported as UserLoginReturnErrorCode.
        /// </summary>
        private void LoginCallBackSend(AirMsgType a, object b)
        {
            var e = new AirLoginEventArgs(a, b);
            LoginCallBack?.Invoke(this, e);
            EventBus.Shares.Post(e);
        }

        private void LoginCallBackSend(AirMsgType a)
        {
            var e = new AirLoginEventArgs(a);
            LoginCallBack?.Invoke(this, e);
            EventBus.Shares.Post(e);
        }
        #region 处理返回数据
        /// <summary>
        /// Runs the sign-in request synchronously and reports exactly one outcome through
        /// LoginCallBackSend, except when a ThreadAbortException is swallowed. SocketState is reset
        /// to None first and becomes Connected only on full success.
        /// </summary>
        private void DoLogin(string txtAccount, string txtPassword, bool isAutoLogin)
        {
            try
            {
                ExecuteResult executeResult = ExecuteResult.Empty;
                JsonObject jsonObject = null;
                int returnCode = 0;
                string requestPara = string.Empty;
                string reseponsePara = string.Empty;

                this.SocketState = GarroVikStateEnum.None;

                finishPostNotificationWatch = new AirWatch("用户登录");
                finishPostNotificationWatch.Start();
                // Auto login and manual login call different helpers; both return an ExecuteResult
                // whose Value is read as a JsonObject, or null if it is another type.
                if (isAutoLogin)
                {
                    executeResult = AirHelper.AutoLogin(txtAccount, txtPassword);
                }
                else
                {
                    executeResult = AirHelper.Login(txtAccount, txtPassword);
                }
                finishPostNotificationWatch.Finish();
                Serilog.Log.Debug("登录所花费的吋间为：" + finishPostNotificationWatch.ElapsedMilliseconds);
                if (executeResult.Value != null)
                {
                    jsonObject = (executeResult.Value as JsonObject);
                }
                if (executeResult.IsOk)
                {
                    if (jsonObject == null)
                    {
                        Serilog.Log.Information("请求/signIn:");
                        DoLoginDBLog(null, 0.ToString(), AirErrorCode.Signin, reseponsePara, requestPara, false);
                        var err = new LoginEventArgs(-1100000, "解析返回的数据发生错误", null, isAutoLogin);
                        LoginCallBackSend(AirMsgType.UserLoginFailed, err);
                        return;
                    }
                    requestPara = JsonParser.SaveString(jsonObject);
                    AirSignIn airSignIn = AirSignIn.Convert(jsonObject);
                    if (airSignIn == null)
                    {
                        Serilog.Log.Information("请求/signIn:  解析返回的数据发生错误");

                        var err = new LoginEventArgs(-1100000, "解析返回的数据发生错误", null, isAutoLogin);
                        LoginCallBackSend(AirMsgType.UserLoginCanNotAnalysisData, err);
                        DoLoginDBLog(null, 0.ToString(), AirErrorCode.Signin, reseponsePara, requestPara, false);
                        return;
                    }
                    if (airSignIn.User == null)
                    {
                        var err = new LoginEventArgs(-1100000, "登录返回的用户信息为空", null, isAutoLogin);
                        LoginCallBackSend(AirMsgType.UserLoginFailed, err);
                        return;
                    }
                    // Compares against the instance field this.txtAccount, not the parameter of
                    // the same name, ignoring case after trimming both. An empty returned account
                    // always fails.
                    if (LocalizationExtensions.IsEmpty(airSignIn.User.Account) || String.Compare(airSignIn.User.Account.Trim(), this.txtAccount.Trim(), true) != 0)
                    {
                        reseponsePara = Encoding.ASCII.GetString(AirHelper.GetLoginReq(this.txtAccount, string.Empty));
                        DoLoginDBLog(airSignIn.User, 0.ToString(), AirErrorCode.UserAccountDoesNotMatch, reseponsePara, requestPara, false);
                        var err = new LoginEventArgs(-1120003, "登录账号不匹配", null, isAutoLogin);
                        LoginCallBackSend(AirMsgType.UserAccountDoesNotMatch, err);
                        return;
                    }
                    // Null values become "", and the device ID is written to configuration even
                    // when the session token check below then fails.
                    this.strTimeSession = ((airSignIn.User.SessionToken != null) ? airSignIn.User.SessionToken : "");
                    this.strDeviceID = ((airSignIn.User.DeviceID != null) ? airSignIn.User.DeviceID : "");
                    AirConfig.Shares.DeviceID = strDeviceID;
                    if (LocalizationExtensions.IsEmpty(this.strTimeSession))
                    {
                        Serilog.Log.Information("UserLoginFailed");
                        this.DoLoginLogErrorAction(AirErrorCode.GetSession, reseponsePara, this.strTimeSession);
                        return;
                    }
                    DoLoginDBLog(airSignIn.User, 1.ToString(), AirErrorCode.Success, "", "", false);
                    // User and SocketState are set before UserLoginSuccess is raised, so handlers
                    // already see the new user and IsConnected as true.
                    this.User = airSignIn.User;//在登录成功并返回AirLoginEventArgs，userinfo 就不为空值了
                    this.SocketState = GarroVikStateEnum.Connected;//登录成功就设为这值
                    LoginCallBackSend(AirMsgType.UserLoginSuccess);
                }
                else
                {
                    // The server's "message" field, when present, replaces the helper's message.
                    returnCode = executeResult.ReturnCode;
                    reseponsePara = executeResult.Message;
                    if (jsonObject != null && jsonObject.ContainsKey("message"))
                    {
                        reseponsePara = LocalizationExtensions.GetString(jsonObject, "message", false);
                    }
                    // The LoginEventArgs built after this log negates only a returnCode above
                    // 1100000; 40001 stays 40001, and zero or negative codes pass through
                    // unchanged.
                    Serilog.Log.Information("请求/signIn:-1100000  {0} {1}", returnCode, reseponsePara);
                    // Any positive returnCode, such as 40001, is reported negated as -40001; zero or
                    // negative codes pass through unchanged.
                    var err = new LoginEventArgs((-1100000 + returnCode > 0) ? (-returnCode) : returnCode, reseponsePara, jsonObject, isAutoLogin);
                    // Codes -2 and -3 are logged as a name or password error; every other failure
                    // is logged as a sign-in error.
                    if (returnCode == -2 || returnCode == -3)
                    {
                        DoLoginDBLog(null, 0.ToString(), AirErrorCode.UserNameOrPwdError, reseponsePara, string.Empty, false);
                    }
                    else
                    {
                        DoLoginDBLog(null, 0.ToString(), AirErrorCode.Signin, reseponsePara, string.Empty, false);
                    }
                    switch (returnCode)
                    {
                        case -1:
                            LoginCallBackSend(AirMsgType.UserLoginFailed, err);
                            return;
                        case -2:
                            LoginCallBackSend(AirMsgType.UserLoginAccountDoesnotExist, err);
                            return;
                        case -3:
                            LoginCallBackSend(AirMsgType.UserLoginPasswordIsNotCorrect, err);
                            return;
                        default:
                            if (returnCode == -99999)
                            {
                                LoginCallBackSend(AirMsgType.ServicesError, err);
                                return;
                            }
                            // Codes -4, 40001 and 40002 all report an invalid token. For example,
                            // returnCode 40002 yields UserLoginTokenInvalid with code 40002.
                            switch (returnCode)
                            {
                                case -4:
                                case 40001:
                                case 40002:
                                    LoginCallBackSend(AirMsgType.UserLoginTokenInvalid, err);
                                    return;
                                case -5:
                                    LoginCallBackSend(AirMsgType.UserLoginFailedCountNimiety, err);
                                    return;
                                case -6:
                                    LoginCallBackSend(AirMsgType.UserLoginMaintenance, err);
                                    return;
                                case -7:
                                    LoginCallBackSend(AirMsgType.UserLoginVersionIsLow, err);
                                    return;
                                default:
                                    // Any unlisted code is reported as a network problem when
                                    // reachability says offline, and otherwise as a plain error
                                    // code.
                                    if (!SCNetworkReachability.Shares.NetworkIsConnected)
                                    {
                                        LoginCallBackSend(AirMsgType.UserLoginNetworkInvalid, err);
                                        return;
                                    }
                                    LoginCallBackSend(AirMsgType.UserLoginReturnErrorCode, err);
                                    return;
                            }
                    }
                }
            }
            catch (ThreadAbortException) { }
            catch (Exception ex2)
            {
                // Covers exceptions from the request, from parsing and from handlers inside
                // LoginCallBackSend; each is logged to the database and reported with code
                // -1120002.
                this.DoLoginDBLog(null, 0.ToString(), AirErrorCode.SignInOtherException, ex2.ToString(), string.Empty, false);
                var err = new LoginEventArgs(-1120002, ex2.Message, null, isAutoLogin);
                this.LoginCallBackSend(AirMsgType.UserLoginReturnErrorCode, err);
                Serilog.Log.Warning(ex2, "请求/signIn:-1120002");
            }
        }
        #endregion

        #endregion
    }
}
