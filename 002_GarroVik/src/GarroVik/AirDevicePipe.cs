/*
 * Keeps one device's WebSocket connection to a LAN or WAN endpoint, and translates between its
 * text frames and application callbacks on the shared AirSocket. CreateDevicePipe chooses the URL
 * and OpenSocketConnect builds the client and wires its events. Each incoming message is queued,
 * then routed to a live-stream, LAN or WAN handler depending on the device mode and socketStatus.
 * Outgoing remote-support commands are encrypted with a key derived from an rs_key and wrapped in
 * an envelope; blocking senders wait on a per-pid event that handleShareResponse signals after
 * storing the reply. Timers drive pings, a reconnect check, a remote-support heartbeat and a live
 * heartbeat, and Close tears all of them down.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Foundation;
using System.Threading;

using WebSocket4Net;
using System.Security.Authentication;
using Newtonsoft.Json.Linq;
using Serilog;
using SeldeVia;
using static SeldeVia.Common;


namespace GarroVik
{
	public class AirDevicePipe:NSObject
	{

        /// <summary>
        /// Separator used by receivedLanPipMessage to cut apart several JSON objects that arrive
        /// back to back in one frame. Split consumes the closing and opening braces at each
        /// boundary, so they are added back to each piece.
        /// </summary>
        readonly string [] JsonTailSplit=new string[]{"}{"};
        readonly AirDevice dev;
        WebSocket ws_pipe;

        /// <summary>
        /// Number of pings reconn has sent while no message has been received. reconn recreates the
        /// pipe once this passes 2, and startHeartbeat resets it.
        /// </summary>
        int invokeHeart = 0;
        /// <summary>
        /// Unix milliseconds of the latest CreateDevicePipe call. restLivingTimeLoop compares it
        /// with a snapshot to detect that the pipe was recreated while it was waiting.
        /// </summary>
        long pipeAliveTimestamp=0;
        /// <summary>
        /// Set by every received text message and cleared only in startHeartbeat. While it is true,
        /// reconn neither pings nor reconnects.
        /// </summary>
        bool isMessageReceived = false;
        /// <summary>
        /// Serialises CreateDevicePipe, so two concurrent reconnect paths cannot build sockets at
        /// the same time.
        /// </summary>
        object sendmessage_lock;
        /// <summary>
        /// Guards the dequeue-and-dispatch step in socket_MessageReceived, so one message is
        /// handled at a time.
        /// </summary>
        object message_lock;
        Queue<string> messages;
        /// <summary>
        /// Lan or Wan once a pipe is created. It picks the URL, the message handler, and the status
        /// used when Send or socket_Error reopens the pipe.
        /// </summary>
        SeldeVia.AirDeviceStatus socketStatus=SeldeVia.AirDeviceStatus.Default;
        System.Timers.Timer heartbeatTimer;
        System.Timers.Timer reconnectTimer;
        /// <summary>
        /// Backing delegate for WebSocketDataReceived. It receives binary frames only.
        /// </summary>
        EventHandler<DataReceivedEventArgs> socketDataReceivedHandler;
        /// <summary>
        /// Three states: null means closed or idle, false means a socket is being opened, true
        /// means socket_Opened has fired. OpenSocketConnect builds a new socket only from null.
        /// </summary>
        bool ? pipeIsOpened;
        bool is_error;
        /// <summary>
        /// Periodic live-stream heartbeat timer. While it is non-null, an lc_accept ack is sent
        /// every 150 seconds.
        /// </summary>
        System.Threading.Timer timerLiveHeartbeat;
        /// <summary>
        /// Maps a command type to the last pid random_pid issued for it. handleShareResponse
        /// matches reply pids against these.
        /// </summary>
        Dictionary<string, string> pidKeys;
        /// <summary>
        /// Maps a pid, or a live cmd name, to the event a blocked sender is waiting on.
        /// </summary>
        Dictionary<string, ManualResetEvent> intervalKeys;
        /// <summary>
        /// One-shot NSTimer per device id, restarted by StartDeviceHeartbeat.
        /// </summary>
        Dictionary<string, NSTimer> deviceHeartbeatTimers;
        /// <summary>
        /// Cache of derived data keys per rs_key. releaseData leaves it untouched; only
        /// RemoveRemoteSupportKey evicts an entry.
        /// </summary>
        Dictionary<string, byte[]> remoteSupportDataKeys;
        /// <summary>
        /// Replies waiting to be collected, keyed the same way as intervalKeys.
        /// </summary>
        Dictionary<string, JsonObject> jsonReplys;
        /// <summary>
        /// Remote-support heartbeat timer. restLivingTimeLoop also treats a null value as the
        /// signal to stop.
        /// </summary>
        System.Threading.Timer timerHeatbeat;
        /// <summary>
        /// Period of the remote-support heartbeat in milliseconds, fixed at 5000 by the
        /// constructor.
        /// </summary>
        int remoteSupportHeartbeatInterval;
        /// <summary>
        /// Backing field of isRestartingLivingTime.
        /// </summary>
        bool _isTokenIsFound;
        /// <summary>
        /// Event that restLivingTimeLoop waits on between start_request attempts.
        /// </summary>
        ManualResetEvent cRestLivingEvent;

        /// <summary>
        /// 开启WebSocket 才会有该事件
        /// </summary>
        public event EventHandler<DataReceivedEventArgs> WebSocketDataReceived
        {
            // Handlers added here are invoked from socket_DataReceived only for frames coming from
            // the current socket.
            add
            { socketDataReceivedHandler += value; }
            remove
            { socketDataReceivedHandler -= value; }
        }

        /// <summary>
        /// Gets a value indicating whether this instance can start heartbeat.
        /// </summary>
        /// <value><c>true</c> if can start heartbeat; otherwise, <c>false</c>.</value>
        public bool CanStartHeartbeat { get => true; }

        /// <summary>
        /// Returns the timestamp of the last CreateDevicePipe call, not the time the socket
        /// actually opened.
        /// </summary>
        public long RunTimestamp { get => pipeAliveTimestamp; }

        /// <summary>
        /// Stays Default until the first CreateDevicePipe call.
        /// </summary>
        public SeldeVia.AirDeviceStatus Status { get => socketStatus; }

        /// <summary>
        /// Only prepares queues and locks; no connection is opened here. The device is fixed for
        /// the life of the pipe, and CreateDevicePipe returns false if it is null.
        /// </summary>
        public AirDevicePipe(AirDevice dev )
        {
            messages = new Queue<string>();
            sendmessage_lock = new object();
            message_lock = new object();
            socketStatus = SeldeVia.AirDeviceStatus.Default;
            remoteSupportHeartbeatInterval = 5000;
            this.dev = dev;
        }

        /// <summary>
        /// Shared AirSocket that receives every callback and every forwarded DEV_data message from
        /// this pipe.
        /// </summary>
        AirSocket Server { get => AirSocket.Shares; }

        /// <summary>
        /// 判断管道是否打开
        /// </summary>
        /// <value><c>true</c> if is opened; otherwise, <c>false</c>.</value>
        public bool IsOpened { get => PipeIsOpend == true; }


        /// <summary>
        /// 开启设备管道
        /// </summary>
        /// <returns></returns>
        public bool CreateDevicePipe(string fromModule,SeldeVia.AirDeviceStatus status= SeldeVia.AirDeviceStatus.Default)
		{
			// A ThreadAbortException is swallowed without logging and any other exception is
			// logged; both end in a false result.
			try
			{
                // The timestamp is updated before the null check and before the lock, so even a
                // rejected call changes RunTimestamp.
                pipeAliveTimestamp = DateTimeHelper.CurrentUnixMilliseconds;

                if (dev == null)
				{
					return false;
				}
				// Inside the lock, the URL choice and OpenSocketConnect run as one step, so a
				// concurrent reconnect sees PipeIsOpend already moved off null.
				lock (sendmessage_lock)
				{
                    string strUrl = string.Empty;
                    // Default is treated as Wan: Default becomes Wan, while an explicit Lan or Wan
                    // is kept.
                    socketStatus = status==SeldeVia.AirDeviceStatus.Default ? SeldeVia.AirDeviceStatus.Wan: status;

					if (socketStatus == SeldeVia.AirDeviceStatus.Lan)
					{
						// The LAN URL is built from the device's own IP address and socket port,
						// with Token7bb as the last path segment.
						strUrl = string.Format("ws://{0}:{1}/websocket/device/{2}",dev.NetOption.IPAddress,dev.NetOption.SocketPort ,dev.Token7bb);
                    }
                    else if (socketStatus == SeldeVia.AirDeviceStatus.Wan && !dev.LBSData.IsEmpty())
                    {
                        // The WAN URL comes from the device's LBS data, with the app's basic info
                        // appended by WebHelper.
                        strUrl = WebHelper.Shares.AppendBasicInfoToUrl( dev.LBSData.RealDataUrl, true,true);
                    }
					else
					{
						// Reached for Lan-less devices without LBS data, or for any other status.
						// The failure callback fires and strUrl stays empty, so OpenSocketConnect
						// logs and returns false.
						Server.OnCallBack(AirMsgType.DevicePipeOpenFail, dev);
					}
                    return OpenSocketConnect(strUrl, fromModule);
				}
			}catch(ThreadAbortException) {

            }catch(Exception e)
			{
				Log.Warning(e,"createDevicePipe 失败");
			}
			return false;
		}


        /// <summary>
        /// Returns true both when a new socket was started and when one is already opening or open.
        /// Only a null PipeIsOpend leads to a new socket.
        /// </summary>
        bool OpenSocketConnect(string url, string fromModule)
        {
            if (url.IsEmpty())
            {
                Log.Warning("OpenSocketConnect 不能为空");
                return false;
            }
            try
            {
                if (PipeIsOpend == null)
                {
                    // PipeIsOpend is set to false before Close, and Close is told not to reset it,
                    // so the opening state survives the cleanup. The reconnect timer is kept
                    // (closeListen false), and any previous socket gets a one-second pause after
                    // closing.
                    PipeIsOpend = false;
                    Close(fromModule + "_socketOpen_1", false, true, false);

                    // The format string from AirSetting is filled with the filtered language name
                    // and passed to the WebSocket constructor.
                    string s = string.Format(AirSetting.UrlGarroVik, AirConfig.Shares.FilterLanguageName);
                    ws_pipe = new WebSocket(url, "", null, null, s, "", WebSocketVersion.None, null, SslProtocols.None, 0);
                    Log.Debug("socket opening ",dev?.Name,socketStatus,fromModule,url,pipeAliveTimestamp);

                    // Limits the TLS versions for wss URLs; plain ws LAN URLs are not affected.
                    ws_pipe.Security.EnabledSslProtocols = SslProtocols.Tls12 | SslProtocols.Tls11 | SslProtocols.Tls;
                    // These five subscriptions mirror the unsubscriptions in Close. Each handler
                    // also ignores senders other than the current ws_pipe.
                    ws_pipe.Opened += socket_Opened;
                    ws_pipe.Closed += socket_Closed;
                    ws_pipe.Error += socket_Error;
                    ws_pipe.MessageReceived += socket_MessageReceived;
                    ws_pipe.DataReceived += socket_DataReceived;
                    // WebSocket4Net opens asynchronously, so success or failure arrives later
                    // through socket_Opened or socket_Error.
                    ws_pipe.Open();
                }
                Log.Information("开启socket ", dev?.Name, socketStatus,fromModule,dev?.TargetID??"",PipeIsOpend);
            }
            catch
            {
                Log.Warning("无法开启socket{0} {1}", url,dev?.Name);
                // Resetting to null lets the next CreateDevicePipe try again instead of staying
                // stuck in the opening state.
                PipeIsOpend = null;
                return false;
            }
            return true;
        }

        /// <summary>
        /// 关闭设备管道
        /// </summary>
        public void Close(string fromModule,bool closeListen = true,bool waitFor=true,bool resetPipeIsOpend=true)
        {
            if (resetPipeIsOpend)
            {
                PipeIsOpend = null;
            }
            try
            {
                if (ws_pipe != null)
                {
                    Log.Information("关闭socket 3, {0} {1}",fromModule, dev?.Name );
					// Handlers are detached before Close, so the Closed event of this deliberate
					// close does not re-enter socket_Closed and trigger a reconnect.
					ws_pipe.Opened -= socket_Opened;
                    ws_pipe.Closed -= socket_Closed;
                    ws_pipe.Error -= socket_Error;
                    ws_pipe.MessageReceived -= socket_MessageReceived;
					ws_pipe.DataReceived -= socket_DataReceived;
                    ws_pipe.Close();
                    ws_pipe = null;
                    if (waitFor)
                    {
						// The predicate is never true, so this simply blocks the calling thread
						// for one second.
						SpinWait.SpinUntil(() => false, 1000);
                    }
                }
            }
            catch (Exception e)
            {
                Log.Warning(e,"Error_ws_pipe Close ");
            }
            // The timers and pid state are torn down even when there was no socket to close.
            StopRSHeartbeat();
            StopLivingHeartbeat();
            cancelHeartbeat(closeListen);
            // Pending pid events are dropped without being signalled, so any sender blocked in
            // wait_forData runs until its timeout and then finds no reply.
            releaseData();
        }
        
        /// <summary>
        /// 关闭心跳包和确认
        /// </summary>
        public void ClsoeAllHearbeat()
        {
            StopRSHeartbeat();
            StopLivingHeartbeat();
            cancelHeartbeat(true);
        }

        void socket_Opened(object sender, EventArgs e)
        {
            // Events from a socket that has already been replaced are ignored.
            if (!sender.Equals(ws_pipe))
            {
                Log.Warning("sender {0}  ws_pipe not equal");
                return;
            }
			Log.Information("socket _ 开启. {0} {1} {2}", dev?.Name,socketStatus,pipeAliveTimestamp);
			IsError = false;

            // The state moves from opening to open only once; stale pid and reply maps from the
            // previous socket are cleared at that point.
            if (PipeIsOpend==false)
            {
                PipeIsOpend = true;
                releaseData();
            }
            // Share-cast devices start the 5-second remote-support heartbeat. Live-cast devices
            // with a pending SDP offer send the broadcast request through the device's pipe.
            if (dev.IsShareCast)
            {
                StartRSHeartbeat();

            }else if (dev.IsLiveCast && dev.LivingStream.SdpOffer.IsNotEmpty())
            {
                //socket开启，开始获取共享直播
                dev.PipeWebSocket.SendLiving(dev.LivingStream.SdpOffer);
            }
            // The first ping goes out as soon as the socket opens; the count argument is only
            // logged.
            sendHeartBeatPing(0);
        }

        /// <summary>
        /// Handles closes the pipe did not start itself; a deliberate Close has already detached
        /// this handler.
        /// </summary>
        void socket_Closed(object sender, EventArgs e)
        {
            if (!sender.Equals(ws_pipe))
            {
                Log.Warning("sender not equal");
                return;
            }
			var reason= "close close close";
			Log.Information("socket _ 关闭. {0} {1} {2}", dev?.Name,socketStatus,pipeAliveTimestamp);
			// A full Close, which also disposes the reconnect timer and resets PipeIsOpend to
			// null, has to run before CreateDevicePipe can build a new socket.
			Close(reason);
            this.Server.OnCallBack( AirMsgType.DevicePipeClose, dev);

			// Only the LocalClient device reconnects automatically, always over WAN, after
			// blocking this event thread for one second.
			if (dev.Equals(AirSocket.Shares.LocalClient))
			{
                //重连逻辑
                SpinWait.SpinUntil(() => false, 1000);

                //重连
                CreateDevicePipe(reason, SeldeVia.AirDeviceStatus.Wan);
            }
        }

        /// <summary>
        /// Marks the pipe as failed, closes it, reports the error and, for LocalClient only,
        /// retries after five seconds with the same status if the network is reachable.
        /// </summary>
        void socket_Error(object sender, SuperSocket.ClientEngine.ErrorEventArgs e)
        {
            if (!sender.Equals(ws_pipe))
            {
				Log.Warning("sender not equal");
                return;
            }
			Log.Information("socket _ 错误. {0} {1} 错误原因: {2} {3}", dev?.Name ,socketStatus,e,pipeAliveTimestamp);
            // IsError is set before Close, so IsAlive reads false and no Send goes out on the
            // failing socket.
            IsError = true;
            Close("error error error");

            if (socketStatus == SeldeVia.AirDeviceStatus.Wan)
            {
				// Only a WAN failure is recorded in LinkState as a data-address connection
				// failure.
				dev.LinkState = LinkDeviceStateEnum.ConnectToDataAddressFailed;
            }
            Server.OnCallBack( AirMsgType.IsSocketError, dev);


            if (dev.Equals(AirSocket.Shares.LocalClient))
            {
                //重连
                SpinWait.SpinUntil(() => false, 5000);
                if (SCNetworkReachability.Shares.NetworkIsConnected)
                {
                    CreateDevicePipe("socket_error", socketStatus);
                }
			}
        }

        /// <summary>
        /// 收到信息
        /// </summary>
        void socket_MessageReceived(object sender, MessageReceivedEventArgs e)
        {
            if (!sender.Equals(ws_pipe))
            {
                return;
            }
            try
            {

				if (dev == null)
				{
					// A null device cannot route messages, so the pipe is closed instead.
					Close("收到信息 设备 为空");
					return;
				}

                Log.Debug("收到信息. {0} {1} : {2}", dev.Name,socketStatus,e.Message);

                // Any text frame, including a ping reply, counts as activity and keeps reconn from
                // acting.
                isMessageReceived = true;
                messages.Enqueue(e.Message);
                while (messages.Count > 0)
                {
                    lock (message_lock)
                    {
                        if (messages.Count > 0)
                        {
                            string str = messages.Dequeue();
                            // Live-cast handling takes priority over socketStatus. Messages on a
                            // pipe whose status is neither Lan nor Wan are dequeued and dropped.
                            if (dev.IsLiveCast)
                            {
                                handleStreamWsData(str);
                            }
                            else if (socketStatus == SeldeVia.AirDeviceStatus.Lan)
                            {
                                receivedLanPipMessage(str);
                            }
                            else if (socketStatus == SeldeVia.AirDeviceStatus.Wan)
                            {
                                handleWanMessage(str);
                            }
                        }
                    }
                }
            }
            catch(ThreadAbortException )
            { } catch (Exception ex)
			{
                Log.Warning(ex,"qqq");
			}
		}

        /// <summary>
        /// Binary frames are not parsed here; they are only passed on to WebSocketDataReceived
        /// subscribers.
        /// </summary>
        void socket_DataReceived(object sender, DataReceivedEventArgs e)
        {
            if (!sender.Equals(ws_pipe))
            {
                return;
            }
            socketDataReceivedHandler?.Invoke(sender, e);
        }







        #region messageReceived

        /// <summary>
        /// socket 收到lan 的unicast 消息
        /// </summary>
        void receivedLanPipMessage(string message)
        {
            string[] socketParts = message.Split(JsonTailSplit, StringSplitOptions.None);
            for (int i = 0; i < socketParts.Length; i++)
            {
                string socketStr = (i > 0 ? "{" : "") + socketParts[i] + (i < socketParts.Length - 1 ? "}" : "");
                // Pieces that fail to parse are skipped, and the rest of the frame is still
                // processed.
                JsonObject jsonObj = JsonParser.ParseString(socketStr);
                if (jsonObj == null)
                {
                    continue;
                }

                if (jsonObj.ContainsKey("data"))
                {
                    JsonObject childObj = jsonObj.GetObject("data");
                    // A lan_goodbye marks the device offline and clears its token, but the message
                    // is still forwarded to Server below.
                    if (childObj != null && childObj.GetString("type").Compare("lan_goodbye"))
                    {
                        dev.Status = SeldeVia.AirDeviceStatus.OffLine;
                        dev.SetToken7bbEmpty("on_socket_closed");
                        Log.Information("{0} 设备以tcp方式返回离线命令. msg: {1}",dev.Name ,message);
                    }
                }


                // target_id is always replaced with, or set to, this device's DeviceID, so Server
                // attributes the message to this pipe's device.
                if (jsonObj.ContainsKey("target_id"))
                {
                    if (!jsonObj.GetString("target_id").Compare(dev.DeviceID))
                    {
                        jsonObj.Remove("target_id");
                        jsonObj.Add("target_id", dev.DeviceID);
                    }
                }
                else
                {
                    jsonObj.Add("target_id", dev.DeviceID);
                }


                // Server.RecvMsg expects the payload wrapped under a DEV_data key.
                JsonObject DEV_data = new JsonObject
                {
                    {"DEV_data", jsonObj}
                };
                Server.RecvMsg(DEV_data);
            }
        }


        /// <summary>
        /// WAN frames without a type field are only logged: a literal ping, an unparsable string,
        /// or any other object. Of the typed frames, only ack, share_response and share_request are
        /// acted on.
        /// </summary>
        void handleWanMessage(string message)
        {
            if (message.IsEmpty())
            {
                return;
            }
            try
            {

                JsonObject jObj = JsonParser.ParseJson(message) as JsonObject;
                if (jObj == null || !jObj.ContainsKey("type"))
                {
                    if (message.Compare("ping"))
                    {
                        Log.Debug("{0} 收到ping... msg {1}",dev.Name , message);
                    }
                    else if (jObj == null)
                    {
                        Log.Debug("hanleWandata error. {0} ", message);
                    }
                    else
                    {
                        Log.Debug("_got unhandle msg. _{0}",message);
                    }
                    return;
                }
                string msgType = jObj.GetString("type");
                switch (msgType)
                {
                    case "ack":
                        handleAckCmd(jObj);
                        break;
                    case "share_response":
                        handleShareResponse(jObj);
                        break;
                    case "share_request":
                        handleRemoteSupportCmd(jObj);
                        break;
                }
            }
            catch (Exception e)
            {
                Log.Warning(e, "__processWanSocketMessage json process fail.");
            }

        }


        /// <summary>
        /// Gets or sets a value indicating whether the pipe is opened.
        /// </summary>
        public bool? PipeIsOpend { get => pipeIsOpened; set => pipeIsOpened = value; }

        /// <summary>
        /// Gets a value indicating whether this instance is error.
        /// </summary>
        /// <value><c>true</c> if is error; otherwise, <c>false</c>.</value>
        public bool IsError { get => is_error; set => is_error = value; }
        /// <summary>
        /// Gets a value indicating whether this instance is alive.
        /// </summary>
        /// <value><c>true</c> if is alive; otherwise, <c>false</c>.</value>
        public bool IsAlive { get => ws_pipe != null && ws_pipe.IsAlive() && !IsError; }

        /// <summary>
        /// 收到ack
        /// </summary>
        void handleAckCmd(JsonObject jsobj)
        {
            JsonObject dataObj = jsobj.GetObject("data");

            if (dataObj == null)
            {
                return;
            }
            // A founder-reset error starts the ping heartbeat after Overdue_TimeLeft seconds. A
            // missing or non-positive value becomes 10; for example, 0 becomes 10 and gives a
            // 10000 ms timer.
            if (dataObj.GetString("ack_msg").ContainsEx("RESET_FOUNDER_ERROR"))
            {
                int waitTime = dataObj.GetInt("Overdue_TimeLeft");
                if (waitTime <= 0)
                {
                    waitTime = 10;
                }
                startHeartbeat(waitTime);
            }


            // Applies only while a share-cast mirror is in the Connect state. With is_open equal
            // to 1 the mirror waits for authorisation and, after half a second, requests
            // remote-support info; any other value sets it offline. The status callback fires
            // either way.
            if (dataObj.ContainsKey("is_open") && dev.IsShareCast && dev.MirrorObject.Status == SeldeVia.StatusEnum.Connect) {
				if (dataObj.GetInt("is_open") == 1)
				{
					dev.MirrorObject.Status = SeldeVia.StatusEnum.WaitAuthorize;
					SeldeVia.Utility.WaitSeconds(0.5,"主动请求屏幕截图");
					requestScreenIsWork();
                }
                else {
                    dev.MirrorObject.Status = SeldeVia.StatusEnum.Offline;
                }
				Server.OnCallBack(AirMsgType.ShareDesktopConnectStatus, dev);
            }
            
			if (!dataObj.ContainsKey("notifies"))
            {
                return;
            }
            // Each notifies entry is itself a JSON string that is parsed again. Only entries of
            // type remotesupport that carry data are forwarded to Server.
            JsonArray notifiesObj = dataObj.GetArray("notifies");
            if (notifiesObj != null)
            {
                foreach (IJsonType item in notifiesObj)
                {
                    JsonObject subJsonObj = JsonParser.ParseString(((JsonString)item).Value);
                    if (subJsonObj != null && subJsonObj.ContainsKey("data") && subJsonObj.ContainsKey("type"))
                    {
                        if (subJsonObj.GetString("type").Compare("remotesupport"))
                        {
                            JsonObject DEV_data = new JsonObject
                            {
                                {"DEV_data", subJsonObj}
                            };
                            Server.RecvMsg(DEV_data);
                        }
                    }
                }
            }
        }


        /// <summary>
        /// 处理远程操作命令
        /// </summary>
        void handleRemoteSupportCmd(JsonObject jsObj)
        {
            try
            {
                if (jsObj != null && jsObj.ContainsKey("data"))
                {
                    string dataString = jsObj.GetString("data");
                    // An untouched copy of the payload, used below to tell whether a decryption
                    // step changed the text.
                    string originData = jsObj.GetString("data");
                    if (dataString.IsNotEmpty())
                    {
                        string rs_key = jsObj.GetString("device_id");
                        string targetId = jsObj.GetString("target_id");
                        int type = jsObj.GetInt("device_type");

                        if (type == 4)
                        {
                            dataString = AirHelper.GetDecryptString(dataString, getRemoteSupportDataKey(rs_key));
                        }
                        else if (type == 1)
                        {
                            dataString = AirHelper.GetDecryptString(dataString, Common.Get_Persion_Key);
                        }

                        if (type == 4 && dataString.Compare(originData))
                        {
                            dataString = AirHelper.GetDecryptString(dataString, Common.Get_Persion_Key);
                        }

                        // The cast device is looked up by the sender's device_id. It may be null,
                        // and most branches below still pass it to callbacks.
                        AirDevice device = Server.CastDevices.Find(d => d != null && d.RS_Key.Compare(rs_key));
                        Log.Debug("remote cmd {0} {1} {2} {3} {4}", dataString, targetId, rs_key, device != null ? device.Name : null, Server.CastDevices?.Count ?? 0);

                        if (dataString.Compare(originData) && device != null && device.Origin_RS_Key != null)
                        {
                            dataString = AirHelper.GetDecryptString(dataString, getRemoteSupportDataKey(device.Origin_RS_Key));
                            Log.Debug("remote cmd decrypted with origin key");
                        }

                        JsonObject dataJsonObj = JsonParser.ParseString(dataString);

                        if (dataJsonObj != null)
                        {
                            string cmd = dataJsonObj.GetString("type");
                            string pid = dataJsonObj.GetString("pid");
                            string fromModule = "on_screen_capture";

                            // Every cmd except micStatus, remote-support info and speakerStatus
                            // gets an immediate open reply here. micStatus is answered further
                            // down with a computed code, and nothing in this method replies to the
                            // other two. start_request is answered only while the device's mirror
                            // is running, and it ends processing.
                            if (cmd != "remote_support_response_micStatus" && cmd != "request_remote_support_info" && cmd != "remote_support_response_speakerStatus")
                            {
                                if (cmd == "remotesupport_response_start_request")
                                {
                                    if (device != null && !device.MirrorObject.IsStopped)
                                    {
                                        Log.Debug("{0} {1}", device?.Info ?? pid, "remotesupport_response_start_request");
                                        ReplyResponse(pid, cmd, rs_key, ResponseCodeEnum.open, 0, false, "");
                                    }
                                    else
                                    {
                                        Log.Debug("remote support stopped {0} {1}", device?.Info ?? pid, rs_key);
                                    }
                                    return;
                                }
                                ReplyResponse(pid, cmd, rs_key, ResponseCodeEnum.open, 0, false, "");
                            }

                            // The info request's data object is enriched with pid, type, rs_key
                            // and remote_user and handed to the RemoteSupportConnect callback. The
                            // callback is passed this pipe's device, not the looked-up one.
                            if (cmd.Compare("request_remote_support_info"))
                            {
                                JsonObject remoteUser = dataJsonObj.GetObject("data");
                                if (remoteUser != null)
                                {
                                    remoteUser.Add("pid", pid);
                                    remoteUser.Add("type", cmd);
                                    remoteUser.Add("rs_key", rs_key);

                                    JsonObject userObj = dataJsonObj.GetObject("remote_user");

                                    remoteUser.Add("remote_user", userObj);

                                    Server.OnCallBack( AirMsgType.RemoteSupportConnect, remoteUser, dev, fromModule, null);
                                }
                            }
                            else if (!cmd.Compare("remotesupport_response_start_request"))
                            {
                                if (cmd.Compare("remote_support_response_voip_state"))
                                {
                                    Server.OnCallBack(AirMsgType.VoipState, dataJsonObj.GetInt("state"), device, fromModule, null);
                                }
                                else if (cmd.Compare("stop_remote_support"))
                                {
                                    //Block使用
                                    AirDevice.SetErrCode(device, -1731007L);

                                    int alert = dataJsonObj.ContainsKey("alert") ? dataJsonObj.GetInt("alert") : 1;
                                    Server.OnCallBack(AirMsgType.RtcUserDisconnected, dataJsonObj.GetString("type"), device, fromModule, alert);

                                }
                                else if (cmd.Compare("remote_support_response_iceconnect"))
                                {
                                    // Only ICE states 0 (connect failed) and 3 (cancelled, with
                                    // the same error code as a stop) are acted on.
                                    // SendCancelConnectCmd sends state 3 in this same format.
                                    switch (dataJsonObj.GetInt("state"))
                                    {
                                        case 0:
                                            Server.OnCallBack(AirMsgType.RtcIceConnectFail, device, fromModule, null);
                                            break;
                                        case 3:
                                            AirDevice.SetErrCode(device, -1731007L);
                                            Server.OnCallBack(AirMsgType.RtcUserCancelConnect, device, fromModule, null);
                                            break;
                                    }
                                }
                                else if (cmd.Compare("share_response_remote_start"))
                                {
                                    addonManager_RequestStatusCodeChanged(device, dataJsonObj);
                                }
                                else if (cmd.Compare("remote_support_response_micStatus"))
                                {
                                    // The reply code is permissionDenied when the app lacks
                                    // microphone access, otherwise noneMicrophone when the
                                    // device's microphone is not ready, otherwise open.
                                    int code = dataJsonObj.GetInt("state");
                                    ResponseCodeEnum replyCode = ResponseCodeEnum.open;
                                    if (!AirConfig.Shares.MicrophoneAccessIsOk)
                                    {
                                        replyCode = ResponseCodeEnum.permissionDenied;
                                    }
                                    else if (device != null && !device.MirrorObject.MicrophoneStatusIsOk)
                                    {
                                        replyCode = ResponseCodeEnum.noneMicrophone;
                                    }

                                    ReplyResponse(pid, cmd, rs_key, replyCode, 0, false, "");
                                    Server.OnCallBack(AirMsgType.SetMicrophone, "KSMicrophone", device, fromModule, code);
                                }
                                else if (cmd.Compare("remote_support_response_speakerStatus"))
                                {
                                    int code = dataJsonObj.GetInt("state");

                                    ReplyResponse(pid, cmd, rs_key, ResponseCodeEnum.open, 0, false, "");
                                    Server.OnCallBack(AirMsgType.SetSpeaker, "KSMicrophone", device, fromModule, code);
                                }
                                else if (cmd.Compare("set_device_config"))
                                {
                                    Server.OnCallBack(AirMsgType.AddonStatus, "KSMicrophone", device, fromModule, dataJsonObj);
                                }
                                else if (cmd.Compare("remotesupport_request_addon"))
                                {
                                    int state = dataJsonObj.GetInt("state");
                                    Server.OnCallBack(AirMsgType.ImeStatus, "KSMicrophone", device, fromModule, state);
                                }
                                else if (cmd.Compare("remote_support_response_get_ime"))
                                {
                                    string text = dataJsonObj.GetString("text");
                                    Server.OnCallBack(AirMsgType.ImeMessage, "KSMicrophone", device, fromModule, text);
                                }
                                else if (!cmd.Compare("remote_support_response_sdp_offer"))
                                {
                                    if (cmd.Compare("remotesupport_response_ime_disconnect"))
                                    {
                                        int state = dataJsonObj.GetInt("state");
                                        Server.OnCallBack(AirMsgType.ImeSelected, "KSMicrophone", device, fromModule, state);
                                    }
                                    else if (cmd.Compare("remotesupport_request_receiver_error"))
                                    {
                                        int code = dataJsonObj.GetInt("code");
                                        Server.OnCallBack(AirMsgType.AddonError, "KSMicrophone", device, fromModule, code);
                                    }
                                    else if (cmd.Compare("remote_support_request_receiver"))
                                    {
                                        // The receiver request needs a known device. Without one,
                                        // only the first cast device's key is logged for
                                        // comparison.
                                        if (device == null)
                                        {
                                            Log.Debug("sendRemoteSupportIme {0} {1}", rs_key, Server.CastDevices.Count > 0 ? Server.CastDevices[0].RS_Key : "");
                                        }
                                        else
                                        {
                                            request_remotesupport_start_request(device, dataJsonObj);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "mqtt_送mqtt传递cmd_cmd 解析遇到错误");
            }
        }

        /// <summary>
        /// 处理addon,返回socket
        /// </summary>
        void addonManager_RequestStatusCodeChanged(AirDevice device,JsonObject jsObj)
        {
            switch (jsObj.GetInt("state"))
            {
                case 0:
                    Server.OnCallBack(AirMsgType.CloseScreenshot, device);
                    break;
                case 1:
                    Server.OnCallBack(AirMsgType.StartScreensharing, device);
                    break;
                case 2:
                    //通知app，切换到纯文字模式。  {"type":"remotesupport_start"}
                    if (dev!=null)
                    {
                        // The pause flag is set on this pipe's own device, while the callback
                        // reports the device that was looked up.
                        dev.MirrorObject.IsPause = true;
                    }
                    Server.OnCallBack(AirMsgType.PauseScreensharing, device);
                    break;
                case 3:
                    Server.OnCallBack(AirMsgType.ResumeScreensharing, device);
                    break;
                case 4:
                    Server.OnCallBack(AirMsgType.StartupPluginFail, device);
                    break;

                case 200:
                    Server.OnCallBack(AirMsgType.SourceLogout, device);
                    break;

                case 100:
                    // The first capture notice moves a Ready mirror to Running; a mirror in any
                    // other state keeps its status.
                    if (device.MirrorObject.Status == SeldeVia.StatusEnum.Ready)
                    {
                        device.MirrorObject.Status = SeldeVia.StatusEnum.Running;
                    }
                    Server.OnCallBack(AirMsgType.OnScreenCapture, device, "on_screen_capture", 0);
                    break;
            }
        }



        /// <summary>
        /// 接受到远程控制的信息
        /// </summary>
        void request_remotesupport_start_request(AirDevice dev, JsonObject json)
        {
            Log.Information("qq refactor Ack:{0}",dev?.Info ?? "");
            JsonObject dataObj = json.GetObject("data");


            if (dataObj != null)
            {
                JsonObject sdpObj = dataObj.GetObject("sdp_offer");
                if (sdpObj == null)
                {
                    Log.Warning("sdp is empty.");
                    return;
                }
                // The raw offer and turn objects are saved on the device before the compact signal
                // text is built from them.
                dev.SaveSignal(JsonParser.SaveString(sdpObj));

                string Type = sdpObj.GetString("type");

                JsonObject candidateObj = sdpObj.GetObject("candidate");
                if (candidateObj == null)
                {
                    Log.Warning("candidateObj is empty.");
                    return;
                }



                string uFrag = candidateObj.GetString("ufrag") ?? "";
                string uPwd = candidateObj.GetString("pwd") ?? "";
                string fPrint = candidateObj.GetString("fingerprint") ?? "";

                JsonObject turnObj = dataObj.GetObject("turn_sdp_offer");
                if (turnObj == null)
                {
                    Log.Warning("turnObj is empty.");
                    return;
                }
                dev.SaveTurn(JsonParser.SaveString(turnObj));
                string turnUFrag = turnObj.GetString("ufrag");
                string turnUPwd = turnObj.GetString("pwd");
                // Only the first TURN candidate is used, taken as the element's string form.
                string turnIp = turnObj.GetArray("candidates")[0].ToString();

                // Builds CRLF-separated lines: v=64, then t= with the offer type, then six a=
                // lines in a fixed order (turn candidate, turn ufrag, turn pwd, pwd, fingerprint,
                // ufrag). The result is stored in MqttJson.
                StringBuilder sdpLocal = new StringBuilder();
                sdpLocal.AppendFormat("v={0}\r\n", 64)
                        .AppendFormat("t={0}\r\n", Type)
                        .AppendFormat("a={0}\r\n", turnIp)
                        .AppendFormat("a={0}\r\n", turnUFrag)
                        .AppendFormat("a={0}\r\n", turnUPwd)
                        .AppendFormat("a={0}\r\n", uPwd)
                        .AppendFormat("a={0}\r\n", fPrint)
                        .AppendFormat("a={0}\r\n", uFrag);

                dev.MqttJson = sdpLocal.ToString();
                dev.MirrorObject.Status = SeldeVia.StatusEnum.Ready;
                Server.OnCallBack(AirMsgType.ShareDesktopConnectStatus, json, dev, "KSMicrophone", null);
                return;
            }
            Log.Warning("qq refactor remoteSupport error rs rss");
        }

        /// <summary>
        /// 手机app 远程操作的回复
        /// </summary>
        void handleShareResponse(JsonObject jo)
        {
            if (jo.ContainsKey("data"))
            {
                string body = jo.GetString("data");
                if (body.IsNotEmpty())
                {
                    string rs_key = jo.GetString("device_id");
                    int type = jo.GetInt("device_type");
                    string targetId = jo.GetString("target_id");
                    if (type == 4)
                    {
                        body = AirHelper.GetDecryptString(body, getRemoteSupportDataKey(rs_key));
                    }
                    else if (type == 1)
                    {
                        body = AirHelper.GetDecryptString(body, Common.Get_Persion_Key);
                    }
                    Log.Debug("{0}",body);
                    if (body.Compare(jo.GetString("data")))
                    {
                        Log.Information("share response not decrypted {0} {1}", targetId, rs_key);
                    }
                    JsonObject res_data = JsonParser.ParseString(body);
                    if (res_data != null)
                    {
                        string pid = res_data.GetString("pid");
                        // getPidKey holds only the most recent pid per type, so a reply to an
                        // older request of the same type does not match here.
                        if (pid.Compare(getPidKey("request_remote_support_info")))
                        {
                            int code = res_data.GetInt("code");
                            saveRemoteDeviceInfo(dev, res_data);
                            Server.OnCallBack(AirMsgType.ShareDesktopResponseStatus, dev, "share_response", code);
                            return;
                        }
                        if (pid.Compare(getPidKey("remotesupport_response_start_request")))
                        {
                            Log.Debug("{0} {1} {2}", "remotesupport_response_start_request", pid, dev.Info);
                            // A start_request reply with any code other than 1 is discarded, and
                            // restLivingTimeLoop keeps retrying until its attempts run out.
                            if (res_data.GetInt("code") == 1)
                            {
                                isRestartingLivingTime = true;
                                return;
                            }
                        }
                        else
                        {
                            // The reply is stored before the event is signalled, so the woken
                            // sender finds it when it calls getAirJsonResult.
                            JsonReplys[pid] = res_data;
                            SaveCandidate(pid);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Copies the remote device description onto the device; islan equal to 1 means Lan and
        /// anything else Wan. If any getter throws, the fields already assigned stay changed.
        /// </summary>
        void saveRemoteDeviceInfo(AirDevice device, JsonObject json)
        {
            try
            {
                device.MqttKey = json.GetString("mqtt_key");
                JsonObject infoObj = json.GetObject("data");
                if (infoObj != null)
                {
                    device.Name = infoObj.GetString("device_name");
                    device.Model = infoObj.GetString("device_model");
                    device.Manufacturer = infoObj.GetString("manufacturer");
                    device.DeviceType = (SeldeVia.AirDeviceType)infoObj.GetInt("device_type");
                    device.DeviceID = infoObj.GetString("device_id");
                    device.Status = infoObj.GetInt("islan") == 1 ? SeldeVia.AirDeviceStatus.Lan : SeldeVia.AirDeviceStatus.Wan;
                    device.AccountId = infoObj.GetString("user_id");
                    device.Speaker_Available = infoObj.GetInt("speaker_available") == 1;
                    device.Microphone_Available = infoObj.GetInt("microphone_available") == 1;
                    device.NetOption.IPAddress = infoObj.GetString("device_ip");
                    device.NetOption.UseWiFi = infoObj.GetBool("online_type");
                    device.AppVersion = infoObj.GetInt("app_version").ToString();
                }
            }
            catch (Exception e)
            {
                Log.Warning(e, "save remote device info failed");
            }
        }

        /// <summary>
        /// Returns the most recent pid random_pid issued for this type, or an empty string when
        /// none was issued since the last releaseData.
        /// </summary>
        string getPidKey(string type)
        {
            if (PidKeys.ContainsKey(type))
            {
                return PidKeys[type];
            }
            return "";
        }

        /// <summary>
        /// 回复远程命令
        /// </summary>
        public void ReplyResponse(string pid, string cmd = "", string rs_key = "", ResponseCodeEnum code = ResponseCodeEnum.open, int islan = 0, bool isiOS = false, string ak = "")
        {
            try
            {
                Log.Debug("ReplyResponse {0} {1} {2}", pid, cmd, rs_key);
                JObject reply = new JObject();
                reply.Add("code", (int)code);
                reply.Add("pid", pid);
                if (cmd.Compare("request_remote_support_info"))
                {
                    if (code == ResponseCodeEnum.open)
                    {
                        reply.Add("mqtt_key", ak.IsEmpty() ? dev.MqttKey : ak);
                        reply.Add("is_allow", true);
                    }
                    JObject data = new JObject();
                    data.Add("device_name", AirConfig.Shares.DeviceName);
                    data.Add("device_id", Common.Unique_ID);
                    data.Add("device_ip", GetIPAddress());
                    data.Add("manufacturer", "Apple");
                    data.Add("device_model", "Mac");
                    data.Add("online_type", 1);
                    data.Add("device_type", AirHelper.Device_Type);
                    data.Add("app_version", GetVersionNumber());
                    data.Add("os_version", Common.GetMacOSVersion());
                    data.Add("islan", islan);
                    data.Add("user_id", Server.User?.AccountId ?? "");
                    data.Add("speaker_available", 0);
                    data.Add("microphone_available", 0);
                    reply.Add("data", data);
                }
                SendRemoteSupportCmd(reply.ToString(Newtonsoft.Json.Formatting.None), "share_response", rs_key);
            }
            catch (Exception e)
            {
                Log.Warning(e, "ReplyResponse failed");
            }
        }

        #endregion





        #region socketConnect And HeartBeat

        /// <summary>
        /// Disposes the one-shot ping timer always, and the reconnect timer only when closeListen
        /// is true, so a reopen from OpenSocketConnect keeps the reconnect check running.
        /// </summary>
        void cancelHeartbeat(bool closeListen)
        {
            try
            {
                if (heartbeatTimer != null)
                {
                    heartbeatTimer.Elapsed -= heartbeatTimer_Elapsed;
                    heartbeatTimer.Dispose();
                    heartbeatTimer = null;
                }
                if (closeListen && reconnectTimer != null)
                {
                    reconnectTimer.Elapsed -= reconn;
                    reconnectTimer.Dispose();
                    reconnectTimer = null;
                }

            }
            catch (Exception e)
            {
                Log.Warning(e,"关闭心跳包 ");
            }
        }
        /// <summary>
        /// socket开始后,开启设备心跳包
        /// </summary>
        void startHeartbeat(int seconds)
        {
            Log.Debug("pipe_startHeart {0} {1} {2}",seconds ,dev?.Name, dev?.IsLinked);
            try
            {
                invokeHeart = 0;
                isMessageReceived = false;

                if (heartbeatTimer == null)
                {
                    heartbeatTimer = new System.Timers.Timer(seconds * 1000);
                    heartbeatTimer.Elapsed += heartbeatTimer_Elapsed;
                    // A one-shot timer: each startHeartbeat call sends one ping after the delay.
                    heartbeatTimer.AutoReset = false;
                }
                heartbeatTimer.Start();

                if (reconnectTimer == null)
                {
                    // Created once and repeating every 30 seconds until cancelHeartbeat is called
                    // with closeListen true.
                    reconnectTimer = new System.Timers.Timer(30*1000);  
					reconnectTimer.Elapsed += reconn;
                    reconnectTimer.AutoReset = true;
                    reconnectTimer.Start();
                }
            }
            catch (Exception e)
            {
                Log.Warning(e,"开启心跳错误 ");
            }
        }


        /// <summary>
        /// Acts only when no message has arrived since startHeartbeat and the network is reachable.
        /// On a live socket, ticks 1 to 3 send pings counted 1, 2 and 3; tick 4 sees 3 &gt; 2,
        /// resets the count, closes while keeping this timer, and reopens over WAN. A socket that
        /// is not alive is reopened over WAN at once.
        /// </summary>
        void reconn(object sender, System.Timers.ElapsedEventArgs e)
        {
			Log.Debug("心跳超时重试{0} {1} {2}",dev?.Name??"",isMessageReceived,SCNetworkReachability.Shares.NetworkIsConnected);
			if (!isMessageReceived && SCNetworkReachability.Shares.NetworkIsConnected)
            {
                if (IsAlive)
                {
                    if (invokeHeart > 2)
                    {
                        invokeHeart = 0;
                        // Passing false keeps the reconnect timer alive, so the check continues
                        // after the new pipe opens.
                        Close("reconn over limit", false);
                        CreateDevicePipe("reconn over limit", SeldeVia.AirDeviceStatus.Wan);
                        return;
                    }
                    invokeHeart++;
                    sendHeartBeatPing(invokeHeart);
                }
                else
                {
                    CreateDevicePipe("reconn over limit", SeldeVia.AirDeviceStatus.Wan);
                }
            }
        }



        void heartbeatTimer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            sendHeartBeatPing(0);
        }


        /// <summary>
        /// Sends the literal text ping; the count is used only in the log line.
        /// </summary>
        void sendHeartBeatPing(int count)
        {
            Log.Debug("{0} 发送心跳包. {1} {2}", dev == null ? "" : dev?.Name, count, IsAlive);
            Send("ping","");
        }


        /// <summary>
        /// Writes text when the pipe is alive. Otherwise the text is dropped and, unless the device
        /// is a share device, the pipe is recreated with the current status. sendvalue exists only
        /// so logs can show the plaintext of an encrypted payload.
        /// </summary>
        public void Send(string sendtext, string sendvalue="")
        {
            Log.Debug("sendDataOnSocket {0} {1} {2} {3} {4}", sendvalue.IsNotEmpty()?sendvalue:sendtext, IsAlive, dev?.Name??"", sendtext, pipeAliveTimestamp);
            if (IsAlive)
            {
                ws_pipe.Send(sendtext);
            }
            else
            {
                if (!dev.IsShareDevice)
                {
                    CreateDevicePipe("_AirPipeSocket.cs Line:2135  socket send fail createDevicePipe ", socketStatus); // 发送失败
                }
            }

        }

        /// <summary>
        /// Reads ws_pipe once into a local, so a concurrent Close cannot swap it out between the
        /// check and the write. Unlike the text overload, IsError is not consulted, and a failure
        /// always triggers CreateDevicePipe.
        /// </summary>
        public void Send(byte[] bytes)
        {
            var ws = ws_pipe;
            if (ws.IsAlive())
            {
                ws.Send(bytes, 0, bytes.Length);
            }else
            {
                CreateDevicePipe("_AirPipeSocket.cs Line:2135  socket send fail createDevicePipe ", socketStatus); // 发送失败
            }
        }


        /// <summary>
        /// socket 关闭后 清理数据
        /// </summary>
        void releaseData()
        {
            if (pidKeys != null)
            {
                pidKeys.Clear();
            }
            pidKeys = null;
            if (intervalKeys != null)
            {
                intervalKeys.Clear();
            }
            intervalKeys = null;
            if (jsonReplys != null)
            {
                jsonReplys.Clear();
            }
            jsonReplys = null;

        }

        /// <summary>
        /// Created on first access, and again after releaseData sets it to null.
        /// </summary>
        public Dictionary<string, string> PidKeys
        {
            get
            {
                if (pidKeys == null)
                {
                    pidKeys = new Dictionary<string, string>();
                }
                return pidKeys;
            }
        }

        Dictionary<string, NSTimer> DeviceHeartbeatTimers
        {
            get
            {
                if (deviceHeartbeatTimers == null)
                {
                    deviceHeartbeatTimers = new Dictionary<string, NSTimer>();
                }
                return deviceHeartbeatTimers;
            }
        }

        Dictionary<string, JsonObject> JsonReplys
        {
            get
            {
                if (jsonReplys == null)
                {
                    jsonReplys = new Dictionary<string, JsonObject>();
                }
                return jsonReplys;
            }
        }

        Dictionary<string, byte[]> RemoteSupportDataKeys
        {
            get
            {
                if (remoteSupportDataKeys == null)
                {
                    remoteSupportDataKeys = new Dictionary<string, byte[]>();
                }
                return remoteSupportDataKeys;
            }
        }

        Dictionary<string, ManualResetEvent> IntervalKeys
        {
            get
            {
                if (intervalKeys == null)
                {
                    intervalKeys = new Dictionary<string, ManualResetEvent>();
                }
                return intervalKeys;
            }
        }

        /// <summary>
        /// 开始设备心跳计时
        /// </summary>
        public void StartDeviceHeartbeat(AirDevice device, int timer = 30)
        {
            InvokeOnMainThread(() =>
            {
                string deviceId = device.DeviceID;
                if (DeviceHeartbeatTimers.ContainsKey(deviceId))
                {
                    DeviceHeartbeatTimers[deviceId].Invalidate();
                    DeviceHeartbeatTimers[deviceId].Dispose();
                    DeviceHeartbeatTimers.Remove(deviceId);
                }
                DeviceHeartbeatTimers[deviceId] = NSTimer.CreateScheduledTimer(timer, (NSTimer obj) =>
                {
                    onDeviceHeartbeatTimeout(device);
                });
            });
        }

        /// <summary>
        /// 停止设备心跳计时
        /// </summary>
        public void StopDeviceHeartbeat(AirDevice device)
        {
            string deviceId = device.DeviceID;
            if (DeviceHeartbeatTimers.ContainsKey(deviceId))
            {
                DeviceHeartbeatTimers[deviceId].Invalidate();
                DeviceHeartbeatTimers.Remove(deviceId);
            }
        }

        void onDeviceHeartbeatTimeout(AirDevice device)
        {
            Server.OnCallBack(AirMsgType.RSHeartbeartDelay, device, "device_heartbeat", null);
        }

        #endregion





        #region RemoteSupport

        /// <summary>
        /// 重设密钥
        /// </summary>
        public bool SetRemoteSupportIme(string rs_Key)
        {
            string pid = random_pid("remotesupport_request_addon");

            JObject jObj= new JObject{
                { "type", "remotesupport_request_addon" },
                { "pid", pid }
            };

            SendRemoteSupportCmd(jObj.ToString(Newtonsoft.Json.Formatting.None), "share_request", rs_Key);



            wait_forData(pid);
            JsonObject jObjRs = getAirJsonResult(pid);
            return jObjRs == null ? false : jObjRs.GetInt("state") == 1;
        }

        /// <summary>
        /// 发送文本到手机
        /// </summary>
        /// <param Name="text">认证文本</param>
        public void SendRemoteSupportImeText(string rs_Key, string text)
        {
            string pid = random_pid("remote_support_response_get_ime");

            JObject jObj = new JObject{
                { "type", "remote_support_response_get_ime" },
                { "pid", pid },
                { "text", text }
            };

            SendRemoteSupportCmd(jObj.ToString(Newtonsoft.Json.Formatting.None), "share_request", rs_Key);
            getAirJsonResult(pid);
        }


        /// <summary>
        /// 接收手机端截图信息
        /// </summary>
        /// <returns></returns>
        public int SendRemoteSupportAddonRequest(bool open, string rs_key, bool waitRecv=true)
        {
            string pid = random_pid("remotesupport_request_addon");

            JObject data = new JObject();
            data.Add("type", "remotesupport_request_addon");
            data.Add("pid", pid);
            data.Add("state", open ? 1 : 0);
			data.Add("ismacos", 1);

			this.SendRemoteSupportCmd(data.ToString(Newtonsoft.Json.Formatting.None), "share_request", rs_key);


            if (waitRecv)
            {
                wait_forData(pid);
                JsonObject jObj = getAirJsonResult(pid);
                if (jObj != null)
                {
                    return jObj.GetInt("state");
                }
                return 0;
            }
            return 1;
        }


        /// <summary>
        /// 发送copy粘贴功能
        /// </summary>
        public void SendRemoteSupportAddonAction(AddonFuncKeysEnum addonFuncKeys, string rs_key)
        {
            string pid = random_pid("remote_support_request_addon_action");

            JObject data = new JObject();
            data.Add("type", "remote_support_request_addon_action");
            data.Add("action", (int)addonFuncKeys);
            data.Add("pid", pid);

            this.SendRemoteSupportCmd(data.ToString(Newtonsoft.Json.Formatting.None), "share_request", rs_key);

        }


        /// <summary>
        /// 发送手势
        /// </summary>
        public void SendRemoteSupportAddonGesture(GestureTypeEnum type, int x, int y, int endx, int endy, int count,int duration, string rs_key)
        {
            string pid = random_pid("remote_support_request_addon_gesture");

            JObject data = new JObject();
            data.Add("type", "remote_support_request_addon_gesture");
            data.Add("action", (int)type);
            data.Add("pid", pid);

            data.Add("count", (int)count);

            data.Add("x", (int)x);
            data.Add("y", (int)y);

            data.Add("endx", (int)endx);
            data.Add("endy", (int)endy);

            data.Add("duration", (int)duration);

            this.SendRemoteSupportCmd(data.ToString(Newtonsoft.Json.Formatting.None), "share_request", rs_key);
        }

        /// <summary>
        /// 发送语言状态
        /// </summary>
        public bool SendVoipState(VoipStateEnum state, bool waitResult, string rs_key = "")
        {
            
            string pid = random_pid("remote_support_response_voip_state");

            JObject data = new JObject();
            data.Add("type", "remote_support_response_voip_state");
            data.Add("state", (int)state);
            data.Add("pid", pid);
            this.SendRemoteSupportCmd(data.ToString(Newtonsoft.Json.Formatting.None), "share_request", rs_key);

            if (waitResult)
            {
                wait_forData(pid);
                JsonObject jObj = getAirJsonResult(pid);
                if (jObj != null)
                {
                    return jObj.GetInt("state") == 1;
                }
            }
            return false;
        }



        /// <summary>
        /// 发送手机端流播放状态
        /// </summary>
        public void SendStreamStatus(RemoteSupportStreamStatus status, string rs_Key = "")
        {

            string pid = random_pid("remote_support_response_iceconnect");

            JObject data = new JObject();
            data.Add("type", "remote_support_response_iceconnect");
            data.Add("pid", pid);

            data.Add("state", (int)status);
            this.SendRemoteSupportCmd(data.ToString(Newtonsoft.Json.Formatting.None), "share_request", rs_Key);
        }

        /// <summary>
        /// 发送停止远程控制命令
        /// </summary>
        public void SendStopRemoteSupportCmd(string rs_key = "", int alert = 1, bool isRemote=false)
        {
            string pid = random_pid("stop_remote_support");

            JObject data = new JObject();
            data.Add("type", "stop_remote_support");
            data.Add("pid", pid);
            data.Add("alert", alert);// 为远程支持定制，用于提示无人操作5分钟后自动退出远程控制
            if (isRemote)
            {
                data.Add("operator", "ios");// 为远程支持定制，由受控端发送
            }

            this.SendRemoteSupportCmd(data.ToString(Newtonsoft.Json.Formatting.None), "share_request", rs_key);



        }


        /// <summary>
        /// 发送取消连接命令
        /// </summary>
        public void SendCancelConnectCmd( string rs_key = "")
        {
            string pid = random_pid("remote_support_response_iceconnect");

            JObject data = new JObject();
            data.Add("type", "remote_support_response_iceconnect");
            data.Add("state", 3);
            data.Add("pid", pid);

            this.SendRemoteSupportCmd(data.ToString(Newtonsoft.Json.Formatting.None), "share_request", rs_key);
        }


        /// <summary>
        /// 获取验证码相关信息
        /// </summary>
        void requestScreenIsWork()
        {
            string pid = random_pid("request_remote_support_info");

            JObject data = new JObject();
            data.Add("device_name", AirConfig.Shares.DeviceName);
            data.Add("device_id", Common.Unique_ID);
            data.Add("device_ip", GetIPAddress());
            data.Add("manufacturer", "macos"+GetMacOSName(GetMacOSVersion( 2)));
            data.Add("device_port", AirFileServer.FILE_SERVER_PORT);
            data.Add("online_type", 1);
            data.Add("device_type", 64);
            data.Add("app_version", GetVersionNumber());
            data.Add("device_model", GetMacModel());
            data.Add("os_version", Common.GetMacOSVersion());

            //增加用户分享数据
            JObject user = new JObject();


            user.Add("user_id", Server.IsValid() ? Server.User.AccountId : "" );
            user.Add("nickname", Server.IsValid() ? Server.User.NickName : "");
            user.Add("photo_url", Server.IsValid() ? Server.User.Logo_Url : "");
            user.Add("email", Server.IsValid() ? Server.User.Account : "");
            user.Add("is_vip", Server.IsValid() ?  ((Server.IsVip())?1:0) : 0);
            user.Add("feature_type", Server.IsValid() ? (int)Server.User.FeatureType : 0);
            user.Add("user_type", Server.IsValid() ? Server.User.UserTypeValue: "personal");
            user.Add("sub_status", Server.IsValid() ? (int)Server.User.Team.Status : 0);




            JObject request_remote_support_info = new JObject();
            request_remote_support_info.Add("type", "request_remote_support_info");
            request_remote_support_info.Add("pid", pid);
            request_remote_support_info.Add("connect_type", "lan_connect");
            request_remote_support_info.Add("reqid", dev.TargetID);
            request_remote_support_info.Add("data", data);
            request_remote_support_info.Add("remote_user",user);



            this.SendRemoteSupportCmd(request_remote_support_info.ToString(Newtonsoft.Json.Formatting.None), "share_request", "");
        }


        /// <summary>
        /// Microphone开关, 等待状态返回
        /// </summary>
        public int SendRemoteSupportMicStatus( int status, string rs_key = "" ,bool waitRun=true)
        {
            string pid = random_pid("remote_support_response_micStatus");

            JObject data = new JObject();
            data.Add("type", "remote_support_response_micStatus");
            data.Add("state", status);
            data.Add("pid", pid);
            this.SendRemoteSupportCmd(data.ToString(Newtonsoft.Json.Formatting.None), "share_request", rs_key);



            if (waitRun)
            {
                wait_forData(pid);
                JsonObject jObj = getAirJsonResult(pid);
                if (jObj != null)
                {
                    return jObj.GetInt("state");
                }
                return 0;
            }
            return 1;
        }





        /// <summary>
        /// 请求设备的信息
        /// </summary>
        public void SendRemoteSupportRequestDeviceInfo(AirDevice device)
        {
            string pid = random_pid("get_device_info");
            JObject get_device_info = new JObject();
            get_device_info.Add("type", "get_device_info");
            get_device_info.Add("pid", pid);

            SendRemoteSupportCmd(get_device_info.ToString(Newtonsoft.Json.Formatting.None), "share_request", device.RS_Key);


            wait_forData(pid);
            JsonObject jData = getAirJsonResult(pid);
            if (jData != null)
            {
                JsonObject childObj = jData.GetObject("data");
                if (childObj != null)
                {
                    if (childObj.ContainsKey("device_model"))
                    {
                        device.Origin_Model = childObj.GetString("device_model");
                    }
                    if (childObj.ContainsKey("device_name"))
                    {
                        device.Origin_Name = childObj.GetString("device_name");
                    }
                    if (childObj.ContainsKey("os_version"))
                    {
                        device.OS_Version = childObj.GetString("os_version");
                    }
                }
            }
        }




        /// <summary>
        /// 发送Speaker状态
        /// </summary>
        public int SendRemoteSupportSpeakerStatus(int status, string rs_key = "")
        {
            string pid = random_pid("remote_support_response_speakerStatus");

            JObject data = new JObject();
            data.Add("type", "remote_support_response_speakerStatus");
            data.Add("state", status);
            data.Add("pid", pid);
            this.SendRemoteSupportCmd(data.ToString(Newtonsoft.Json.Formatting.None), "share_request", rs_key);


            wait_forData(pid);// timeout
            JsonObject jObjRs = getAirJsonResult(pid);
            if (jObjRs != null)
            {
                return jObjRs.GetInt("state");
            }
            return 0;
        }

        /// <summary>
        /// 发送远程广播
        /// </summary>
        /// <param Name="code"></param>
        public void SendRemoteSupportBroadcast(BroadcastEnum code, string rs_key = "",string fromModule="")
        {
            string pid = random_pid("share_response_remote_start");

            JObject data = new JObject();
            data.Add("type", "share_response_remote_start");
            data.Add("pid", pid);
            data.Add("code", (int)code);

            this.SendRemoteSupportCmd(data.ToString(Newtonsoft.Json.Formatting.None), "share_request", rs_key);
        }

        /// <summary>
        /// 发送远程信息
        /// </summary>
        /// <returns></returns>
        public void SendRemoteSupportCmd( string body,string ptype= "share_request", string rs_key = "")
        {
            try
            {
                string originBody = body;
                string rs = rs_key.IsEmpty()?dev?.RS_Key:rs_key;
                if (rs.IsEmpty())
                {
                    Log.Information("ws 发送命令时 没有找远程密码. {0}", dev?.Name);
                }
                body = AirHelper.GetEncryptString(body, getRemoteSupportDataKey(rs));

                JObject sendCmdJson = new JObject();
                sendCmdJson.Add("from","iosremote");
                sendCmdJson.Add("version", GetVersionNumber());
                sendCmdJson.Add("type", ptype);
                sendCmdJson.Add("time", DateTimeHelper.CurrentUnixMilliseconds);
                sendCmdJson.Add("device_type", "4");
                sendCmdJson.Add("device_id", rs);
                sendCmdJson.Add("data", body);

                string jsonStr = sendCmdJson.ToString(Newtonsoft.Json.Formatting.None);
                Log.Debug("远程Body_前{0}后{1}", jsonStr, dev?.Name, rs, sendCmdJson.ToString(Newtonsoft.Json.Formatting.None), originBody);
                // The plaintext body is passed alongside the envelope for logging only; only the
                // envelope is written to the socket.
                Send(jsonStr, originBody);
            }
            catch (Exception ex)
            {
                Log.Warning(ex,"sendJson ERROR:" );
            }
        }


        /// <summary>
        /// 设置允许远程控制功能 是否运行.只控制高级的操作.
        /// </summary>
        public bool SetRemoteSupportConfig(JObject data, string rs_key = "")
        {

            string pid = random_pid("remote_support_request_receiver");

            JObject sendJson = new JObject();
            sendJson.Add("type", "remote_support_request_receiver");
            sendJson.Add("pid", pid);
            sendJson.Add("data", data);
            SendRemoteSupportCmd(sendJson.ToString(Newtonsoft.Json.Formatting.None), "share_request", rs_key);


            wait_forData(pid);// timeout
            JsonObject jObjRs = getAirJsonResult(pid);
            if (jObjRs != null)
            {
                return jObjRs.GetInt("state") == 1;
            }
            return false;
        }

        /// <summary>
        /// 根据远程密码和设备ID生成数据密钥
        /// </summary>
        byte[] getRemoteSupportDataKey(string rs_key)
        {
            try
            {
                if (rs_key.IsEmpty())
                {
                    return null;
                }
                byte[] key = RemoteSupportDataKeys.ContainsKey(rs_key) ? RemoteSupportDataKeys[rs_key] : null;
                string deviceId = dev?.DeviceID ?? "";
                if (key == null && deviceId.IsNotEmpty())
                {
                    string keyPart = pickChars(rs_key, 16);
                    string devicePart = pickChars(deviceId, 8);
                    key = xorHexString(keyPart, devicePart);
                    RemoteSupportDataKeys[rs_key] = key;
                }
                return key;
            }
            catch (Exception e)
            {
                Log.Warning(e, "get remote support key failed: " + rs_key);
            }
            return null;
        }

        /// <summary>
        /// XORs each value byte with the mask bytes repeated cyclically. For example, value 0A0B
        /// with mask 01 gives 0B0A. With 16 and 8 picked characters, the 4 mask bytes cover the 8
        /// value bytes twice.
        /// </summary>
        byte[] xorHexString(string value, string mask)
        {
            byte[] valueBytes = Common.FromHexString(value);
            byte[] maskBytes = Common.FromHexString(mask);
            int index = 0;
            for (int i = 0; i < valueBytes.Length; i++)
            {
                valueBytes[i] = (byte)(valueBytes[i] ^ maskBytes[index % maskBytes.Length]);
                index++;
            }
            return valueBytes;
        }

        /// <summary>
        /// Picks count characters spread across value with step = length / count, at position
        /// i*step + i%step. For length 32 and count 16 (step 2) it takes positions 0, 3, 4, 7 and
        /// so on; for length 20 (step 1) it takes the first 16 characters. A value shorter than
        /// count yields an empty string.
        /// </summary>
        string pickChars(string value, int count)
        {
            string result = "";
            int step = value.Length / count;
            if (step == 0)
            {
                return "";
            }
            for (int i = 0; i < count; i++)
            {
                // The largest position is (count-1)*step + (step-1) = count*step - 1, which never
                // exceeds length - 1.
                int position = i * step + i % step;
                result += value[position].ToString();
            }
            return result;
        }

        /// <summary>
        /// Evicts the cached key, so the next use derives it again from the current DeviceID.
        /// </summary>
        public void RemoveRemoteSupportKey(string rs_key)
        {
            if (RemoteSupportDataKeys.ContainsKey(rs_key))
            {
                RemoteSupportDataKeys.Remove(rs_key);
            }
        }


        #endregion




        #region rsconnectString

        /// <summary>
        /// Builds a pid from Device_Type followed by the explicit pid, or the device's CurrentPid,
        /// or the clock-based CurrentPid, plus _rs when rs is given. For example, a base of 123
        /// with rs 2 gives the device type followed by 123_2. It records the result in PidKeys
        /// under type, replacing the previous pid of that type.
        /// </summary>
        string random_pid(string type, string pid = "", string rs = "")
        {
            var v = pid.IsNotEmpty() ? pid : (dev?.CurrentPid ?? DateTimeHelper.CurrentPid.ToString());
            v = string.Format("{0}{1}{2}", AirHelper.Device_Type, v, (rs.IsNotEmpty() ? "_" + rs : ""));

            PidKeys[type] = v;
            return v;
        }


        /// <summary>
        /// Takes and removes the reply, so each reply can be read only once; it returns null when
        /// none is stored.
        /// </summary>
        JsonObject getAirJsonResult(string key)
        {
            JsonObject jObj = null;
            if (JsonReplys.ContainsKey(key))
            {
                jObj = JsonReplys[key];
                JsonReplys.Remove(key);
            }
            return jObj;
        }

        /// <summary>
        /// 等待数据返回
        /// </summary>
        void wait_forData(string key, int waitSeconds = 30)
        {
            try
            {
                IntervalKeys[key] = new ManualResetEvent(false);
                IntervalKeys[key].Reset();
				IntervalKeys[key].WaitOne(waitSeconds*1000);
            }
            catch (Exception e)
            {
                Log.Warning(e,"错误_等待时候");
            }
        }

        /// <summary>
        /// Wakes the sender waiting on key and forgets the event. With no waiter registered it does
        /// nothing.
        /// </summary>
        void SaveCandidate(string key)
        {
            if (IntervalKeys.ContainsKey(key))
            {
                IntervalKeys[key].Set();
                IntervalKeys.Remove(key);
            }
        }

        #endregion



        #region //////StartLiving////////////////////////////

      

        /// <summary>
        /// Setting it to true also signals the restart event, so restLivingTimeLoop stops waiting
        /// before its 3-second timeout.
        /// </summary>
        bool isRestartingLivingTime
        {
            get { return _isTokenIsFound; }
            set
            {
                if (value && cRestLivingEvent != null)
                {
                    cRestLivingEvent.Set();
                }
                _isTokenIsFound = value;
            }
        }


		/// <summary>
		/// Created lazily on first use and then reused by every loop iteration, which resets it
		/// before each wait.
		/// </summary>
		ManualResetEvent  CRestLivingEvent { 
			get
			{
				if (cRestLivingEvent == null)
				{
					cRestLivingEvent = new ManualResetEvent(false);
				}
				return cRestLivingEvent;
			}  
		}

		/// <summary>
		/// Starts the rs heartbeat.
		/// </summary>
		public void StartRSHeartbeat()
        {
            if (timerHeatbeat == null)
            {
                Log.Verbose("rs客户端_开始rs心跳....{0}", dev?.Name);
                timerHeatbeat = new System.Threading.Timer(timeHeatbeat_becurrent, null, 0, remoteSupportHeartbeatInterval);
            }
        }


        /// <summary>
        /// Stops the rs heartbeat.
        /// </summary>
        void StopRSHeartbeat()
        {
            try
            {
                if (timerHeatbeat != null)
                {
                    timerHeatbeat.Dispose();
					timerHeatbeat = null ;
                }
            }
            catch (Exception e)
            {
                Log.Warning(e,"远程支持停止心跳错误: ");
            }
        }

		/// <summary>
		/// Clears the success flag before sending, so only a reply to this request can set it. The
		/// attempt number becomes the pid suffix, for example _2 on the third attempt. Because
		/// PidKeys keeps only the latest pid, replies to earlier attempts no longer match.
		/// </summary>
		void Mc2sessionLivingRemoteSupport(AirDevice dev,int remainTime=0)
		{
			isRestartingLivingTime = false;
			string pid = random_pid("remotesupport_response_start_request", "", remainTime.ToString());
			JObject sendJson = new JObject();
			sendJson.Add("type", "remotesupport_response_start_request");
			sendJson.Add("pid", pid);
			this.SendRemoteSupportCmd(sendJson.ToString(Newtonsoft.Json.Formatting.None), "share_request", dev.RS_Key);

			Log.Information("继续直播。 {0} {1} {2} {3}",dev?.Info ?? "", pid, remainTime, IsAlive);
		}


        /// <summary>
        /// Pauses the heartbeat timer (-1 means infinite), then makes up to 5 attempts, waiting up
        /// to 3 seconds for a code-1 reply after each. It gives up silently if the pipe closed, the
        /// timer was disposed or the pipe was recreated. On success the timer resumes every 5
        /// seconds; after 5 unanswered attempts (about 15 seconds) it reports RSHeartbeartDelay and
        /// the timer stays paused.
        /// </summary>
        void restLivingTimeLoop()
        {

            try
            {
                long localTicket = pipeAliveTimestamp;
                timerHeatbeat?.Change(-1,-1);
				int retryCnt = 0; //重试次数
				int maxRetry = 5;
                do
                {
                    if (timerHeatbeat == null)
                    {
                        return;
                    }
                    Mc2sessionLivingRemoteSupport(dev, retryCnt);

					CRestLivingEvent.Reset();
					CRestLivingEvent.WaitOne(3000);

                    if (isRestartingLivingTime)
                    {
                        break;

                    }
                    // A pipe that is no longer open ends the retries early, and the check after
                    // the loop then returns without a callback.
                    if (PipeIsOpend != true)
                    {
                        //断线重连的情况？
                        break;
                    }
                    retryCnt++;
                }
                while (retryCnt < maxRetry);

                // The localTicket comparison detects a CreateDevicePipe that ran during the waits,
                // so the old loop does not resume or report.
                if (PipeIsOpend != true || timerHeatbeat == null || pipeAliveTimestamp != localTicket)
                {
                    //计时器关闭。
                    Log.Information("计时器关闭 {0} {1} {2}", dev?.Name, PipeIsOpend, localTicket);
                    return;
                }

                if (isRestartingLivingTime)
                {
                    timerHeatbeat?.Change(remoteSupportHeartbeatInterval, remoteSupportHeartbeatInterval);
                }else 
                {

                    Log.Information("发送重设直播时间噢,收到信息为false结果.... {0} {1}", dev?.Name, localTicket);
                    //返回提示信息。
                    Server?.OnCallBack(AirMsgType.RSHeartbeartDelay, dev, "", null );

                }
            }
            catch (Exception e)
            {
                Log.Warning(e,"");
            }
        }

        /// <summary>
        /// Each heartbeat tick runs the whole retry loop on a thread-pool thread; the loop pauses
        /// the timer first, so ticks do not pile up.
        /// </summary>
        void timeHeatbeat_becurrent(object state)
        {
            restLivingTimeLoop();
        }


        /// <summary>
        /// Every live-stream frame is decrypted with the live key before parsing. Frames that do
        /// not parse, or that carry an unknown live_cmd, are dropped. broadcast_start always starts
        /// the live heartbeat after its handler, whatever the result code.
        /// </summary>
        void handleStreamWsData(string message)
        {
            if (message.IsEmpty())
            {
                return;
            }

            message = AirHelper.GetDecryptString(message, Common.Live_DES_KEY);
            Log.Debug("streamwebsocket receive: {0}", message);

            JsonObject jObj = JsonParser.ParseString(message);
            if (jObj == null)
            {
                return;
            }

            string liveCmd = jObj.GetString("live_cmd");
            switch (liveCmd)
            {
                case "broadcast_start":
                    handleLiveStatus_BROADCAST(jObj);
                    StartLivingHeartbeat();
                    break;
                case "candidate":
                    handleLiveStatus_CANDIDATE(jObj);
                    break;
                case "chat":
                    handleLiveStatus_CHAT(jObj);
                    break;
                case "bind":
                    handleLiveStatus_BIND(jObj);
                    break;
                case "stop":
                    handleLiveStatus_STOP(jObj);
                    break;
                case "remain_time":
                    handleLiveStatus_REMAINTIME(jObj);
                    break;
                case "time_run_out":
                    handleLiveStatus_TIMERUNOUT(jObj);
                    break;
                case "viewer":
                    handleLiveStatus_VIEWER(jObj);
                    break;
                case "cmd_response":
                    handleLiveStatus_CMDRESPONSE(jObj);
                    break;
            }
        }

        /// <summary>
        /// Turns a cmd_response into a stored reply with code 1, keyed by the cmd name. A
        /// SendLivingBroadcast waiter is released only when that name equals the BroadcastEnum name
        /// it waits on.
        /// </summary>
        void handleLiveStatus_CMDRESPONSE(JsonObject jObj)
        {
            string cmd = jObj.GetString("cmd");
            JsonObject reply = new JsonObject
            {
                { "cmd", cmd },
                { "code", 1 }
            };
            JsonReplys[cmd] = reply;
            SaveCandidate(cmd);
        }

        /// <summary>
        /// The viewer count is always updated. A join adds the viewer only if its token is new, but
        /// the join callback fires either way; a leave fires only for a known viewer.
        /// LiveViewerChanged is raised for every message.
        /// </summary>
        void handleLiveStatus_VIEWER(JsonObject jObj)
        {
            int viewerCount = jObj.GetInt("viewer_count");
            string tokenId = jObj.GetString("tokenid");
            string nickName = jObj.GetString("nickname");
            string action = jObj.GetString("action");
            dev.LivingStream.CurrentViewer = viewerCount;
            if (tokenId.IsNotEmpty())
            {
                if (action == "join")
                {
                    LivingViewer viewer = new LivingViewer { TokenId = tokenId, NickName = nickName };
                    if (!dev.LivingStream.Viewer.Exists(v => v.TokenId.Compare(tokenId)))
                    {
                        dev.LivingStream.Viewer.Add(viewer);
                    }
                    Server.OnCallBack(AirMsgType.LiveJoinViewer, dev, "", viewer);
                }
                else if (action == "leave")
                {
                    LivingViewer viewer = dev.LivingStream.Viewer.Find(v => v.TokenId.Compare(tokenId));
                    if (viewer != null)
                    {
                        dev.LivingStream.Viewer.Remove(viewer);
                        Server.OnCallBack(AirMsgType.LiveLeaveViewer, dev, "", viewer);
                    }
                }
            }
            Server.OnCallBack(AirMsgType.LiveViewerChanged, dev);
        }

        /// <summary>
        /// The remaining time arrives in minutes and is stored in seconds, so 5 becomes 300. Zero
        /// or negative values are ignored.
        /// </summary>
        void handleLiveStatus_REMAINTIME(JsonObject jObj)
        {
            int time = jObj.GetInt("time");
            if (time > 0)
            {
                dev.LivingStream.RemainTime = time * 60;
                Server.OnCallBack(AirMsgType.LiveRemainTime, dev, "", time);
            }
        }

        void handleLiveStatus_TIMERUNOUT(JsonObject jObj)
        {
            Server.OnCallBack(AirMsgType.LiveTimeRunOut, dev);
        }

        void handleLiveStatus_STOP(JsonObject jObj)
        {
            string reason = jObj.GetString("reason");
            Server.OnCallBack(AirMsgType.LiveStopCommunication, reason, dev);
        }

        void handleLiveStatus_BIND(JsonObject jObj)
        {
        }

        void handleLiveStatus_CHAT(JsonObject jObj)
        {
        }

        /// <summary>
        /// 发送停止直播
        /// </summary>
        public void SendStopLivingCmd()
        {
            var sendCmdJson = new JObject();
            sendCmdJson.Add("live_cmd", "remotesupport");
            sendCmdJson.Add("tokenid", dev.LivingStream.TokenId);
            sendCmdJson.Add("cmd", "leave");
            var jsonStr = sendCmdJson.ToString(Newtonsoft.Json.Formatting.None);
            sendLivingMessage(jsonStr);
        }




        /// <summary>
        /// 发送直播广播 主要给mqtt，  
        /// </summary>
        public bool SendLivingBroadcast(BroadcastEnum state, int connTime = 0)
        {
            string jsonStr = "";
            JObject sendCmdJson = null;
            string fromCmd = state.ToString();
            switch (state)
            {

                case BroadcastEnum.Start:
                    sendCmdJson = new JObject();
                    sendCmdJson.Add("type", "remotesupport");			
                    sendCmdJson.Add("cmd", "remote_support_start");
                    sendCmdJson.Add("tokenid", dev.LivingStream.TokenId);
                    sendCmdJson.Add("sigsystemtime", connTime);
                    break;
                case BroadcastEnum.Pause:
                case BroadcastEnum.Continue:
                    sendCmdJson = new JObject();
                    sendCmdJson.Add("type", "remotesupport");
                    // Pause and Continue build the same message apart from this cmd value.
                    sendCmdJson.Add("cmd", (state == BroadcastEnum.Continue) ? "_" : "remote_support_start");
                    sendCmdJson.Add("tokenid", dev.LivingStream.TokenId);
                    break;
            }
            if (sendCmdJson != null)
            {
                jsonStr = sendCmdJson.ToString(Newtonsoft.Json.Formatting.None);
                Send(jsonStr);

                if (state==BroadcastEnum.Pause || state == BroadcastEnum.Continue)
                {
                    wait_forData(fromCmd, 30);
                    JsonObject jObj = getAirJsonResult(fromCmd);
                    if (jObj != null)
                    {
                        return jObj.GetInt("code") == 1;
                    }
                }else
                {
					return true;
                }

            }
            return false;

        }

        /// <summary>
        /// 发送直播心跳
        /// </summary>
        void Send_WebSocket_BoardcastAck()
        {
            var sendCmdJson = new JObject();
            sendCmdJson.Add("live_cmd", "lc_accept");
            sendCmdJson.Add("tokenid", dev.LivingStream.TokenId);
            var jsonStr = sendCmdJson.ToString(Newtonsoft.Json.Formatting.None);
            sendLivingMessage(jsonStr);
        }

        /// <summary>
        /// Hands the ICE candidate text to the shared AirRTCLiving instance; a message without a
        /// candidate object is only logged.
        /// </summary>
        void handleLiveStatus_CANDIDATE(JsonObject jsonObj)
        {
            JsonObject candidateObj = jsonObj.GetObject("candidate");
            if (candidateObj != null)
            {
                AirRTCLiving.Shares.AddCandidate(JsonParser.SaveString(candidateObj));
                return;
            }
            Log.Warning("livingcandidateObj 获取出错. ");
        }

        /// <summary>
        /// With code 0, copies each non-empty token, room and password and each non-zero limit onto
        /// the live stream, keeping older values otherwise, then passes the SDP answer to
        /// AirRTCLiving. Any other code is mapped to a name for known values, left empty for
        /// unknown ones, and reported as ShareDesktop_Fail together with the numeric code.
        /// </summary>
        void handleLiveStatus_BROADCAST(JsonObject result)
        {
			if (result.GetInt("code")==0) {
				// 为0的时候才可以获取到sdpanswer
				//收到answer
				string answerString = result.GetString("sdp_answer");
				string TokenId = result.GetString("tokenid");
				string RoomId = result.GetString("room_id");
				string Password = result.GetString("password");
				int MaxLiveTime = result.GetInt("max_live_time");
				int MaxViewer = result.GetInt("max_viewer");
				int StartLiveTime = result.GetInt("start_live_time");
				int SigSystemTime = result.GetInt("sig_system_time");

                if (TokenId.IsNotEmpty()) {
                    dev.LivingStream.TokenId = TokenId;
                }
                if (RoomId.IsNotEmpty())
                {
                    dev.LivingStream.RoomId = RoomId;
                }
                if (Password.IsNotEmpty())
                {
                    dev.LivingStream.Password = Password;
                }
                if (MaxLiveTime != 0) {
                    dev.LivingStream.MaxLiveTime = MaxLiveTime; 
                }
                if (MaxViewer != 0) {
                    dev.LivingStream.MaxViewer = MaxViewer; 
                }
                if (StartLiveTime != 0) {
                    dev.LivingStream.StartLiveTime = StartLiveTime; 
                }
                if (SigSystemTime != 0) {
                    dev.LivingStream.SigSystemTime = SigSystemTime; 
                }

				AirRTCLiving.Shares.ReplyAnswer(answerString);

            } else
			{

				int code = result.GetInt("code");
                String errorcode="";
				switch (code)
				{
                    //ERROR_SEND 20002
                    case 20002:
                        errorcode = "ERROR_SEND";
                        break;
                    //ERROR_TOKEN_NOT_FIND 20001
                    case 20001:
                        errorcode = "ERROR_TOKEN_NOT_FIND";
                        break;
                    //  ERROR_NOT_IN_LIVE 20004
                    case 20004:
                        errorcode = "ERROR_NOT_IN_LIVE";
                        break;
                    //ERROR_IN_IOS 20005
                    case 20005:
                        errorcode = "ERROR_IN_IOS";
                        break;
                    //ERROR_ROOM_MAX 20007
                    case 20007:
						errorcode = "ERROR_ROOM_MAX";
						break;
				}
				Log.Information("启动直播失败.{0}",errorcode);
				this.Server.OnCallBack( AirMsgType.ShareDesktop_Fail, dev, errorcode,code);
			}
        }

        /// <summary>
        /// 发送直播请求
        /// </summary>
        public void SendLiving(string sdpOffer)
        {
            var sendCmdJson = new JObject();
            sendCmdJson.Add("live_cmd", "broadcast");
            sendCmdJson.Add("tokenid", dev.Token7bb);
            sendCmdJson.Add("platform", "mac");
            sendCmdJson.Add("sdp_offer", sdpOffer);
            var jsonStr = sendCmdJson.ToString(Newtonsoft.Json.Formatting.None);
            sendLivingMessage(jsonStr);
        }

        /// <summary>
        /// 发送聊天室信息
        /// </summary>
        public void SendChatRoom(string contents)
        {
            var sendCmdJson = new JObject();
            sendCmdJson.Add("live_cmd", "chat_room");
            sendCmdJson.Add("tokenid", dev.LivingStream.TokenId);
            sendCmdJson.Add("room_id", dev.LivingStream.RoomId);
            sendCmdJson.Add("content", contents);
            var jsonStr = sendCmdJson.ToString(Newtonsoft.Json.Formatting.None);
            sendLivingMessage(jsonStr);
        }

        /// <summary>
        /// 开启直播心跳
        /// </summary>
        public void StartLivingHeartbeat()
        {
            if (timerLiveHeartbeat == null)
            {
                Log.Verbose("start living heartbeat {0}", dev?.Name);
                timerLiveHeartbeat = new System.Threading.Timer(timerLiveHeartbeat_Callback, null, 0, 150000);
            }
        }

        /// <summary>
        /// Encrypts with the live key; the plaintext travels along only for Send's log line.
        /// </summary>
        void sendLivingMessage(string message)
        {
            string encrypted = encryptLivingMessage(message);
            Send(encrypted, message);
        }

        void StopLivingHeartbeat()
        {
            try
            {
                if (timerLiveHeartbeat != null)
                {
                    timerLiveHeartbeat.Dispose();
                    timerLiveHeartbeat = null;
                }
            }
            catch (Exception e)
            {
                Log.Warning(e, "stop living heartbeat error: ");
            }
        }

        /// <summary>
        /// Re-checks the timer field, so a tick that races with StopLivingHeartbeat sends nothing.
        /// </summary>
        void sendLivingHeartbeat()
        {
            try
            {
                if (timerLiveHeartbeat == null)
                {
                    return;
                }
                Send_WebSocket_BoardcastAck();
            }
            catch (Exception e)
            {
                Log.Warning(e, "");
            }
        }

        /// <summary>
        /// Uses the same live key that handleStreamWsData decrypts incoming frames with.
        /// </summary>
        string encryptLivingMessage(string message)
        {
            return AirHelper.GetEncryptString(message, Common.Live_DES_KEY);
        }

        void timerLiveHeartbeat_Callback(object state)
        {
            sendLivingHeartbeat();
        }

        #endregion
	}
}
