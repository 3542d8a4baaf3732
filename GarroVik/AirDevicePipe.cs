/*
 * Keeps one WebSocket connection per AirDevice, building a LAN URL from the device's address, port
 * and token or a remote URL from its LBS data, and reopening it after a close, an error or missed
 * heartbeats. Incoming text frames are queued and routed by mode: live-cast frames are decrypted
 * with the live key and dispatched on "Id", LAN frames are split and forwarded with a forced
 * deviceid, and remote frames are dispatched on "ptype" to event, share-request and share-response
 * handlers. Remote-support commands carry a pid, are encrypted with a key derived from the rskey
 * and the device id, and are wrapped in an envelope; commands that wait block on a per-pid
 * ManualResetEvent until recvShareResponse stores the reply under that pid. Three timers keep the
 * link alive: a load-balancer ping with a 30-second watchdog, a remote-support heartbeat with
 * retries, and a live-stream heartbeat. Close disposes those timers and drops the pid, wait and
 * reply maps, while derived keys stay cached.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Timers;
using SeldeVia;
using Foundation;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Serilog;
using SuperSocket.ClientEngine;
using WebSocket4Net;
using Timer = System.Timers.Timer;

namespace GarroVik
{
    /// <summary>
    /// Deriving from NSObject supplies InvokeOnMainThread, which StartDeviceHeartbeat needs to
    /// schedule its NSTimer on the main run loop.
    /// </summary>
    public class AirDevicePipe : NSObject
    {
        /// <summary>
        /// A LAN frame can hold several JSON messages joined by this separator; recvLanMessage
        /// splits on it with RemoveEmptyEntries, so leading, trailing or doubled separators produce
        /// no empty parts.
        /// </summary>
        private readonly string[] _sep = { "(][)" };
        /// <summary>
        /// CreateDevicePipe holds this lock, so only one thread at a time can choose the status and
        /// URL and replace _ws. This matters because reconnects can start from ws_Closed, ws_Error,
        /// the watchdog timer and both Send overloads.
        /// </summary>
        private object _createLocker = new object();
        /// <summary>
        /// ws_MessageReceived takes this lock while it drains _msgsQueue. As a result, frames are
        /// handled one at a time even when receive callbacks overlap.
        /// </summary>
        private object _msgsQueueLocker = new object();
        private Queue<string> _msgsQueue = new Queue<string>();
        private const string HeartBeatPost = "{p}";
        /// <summary>
        /// A remote frame whose text equals this value is logged as a heartbeat reply and not
        /// dispatched.
        /// </summary>
        private const string HeartBeatFeedback = "{pf}";
        /// <summary>
        /// Payload of every load-balancer heartbeat sent by sendLBHeartbeat, sent as plain text
        /// through Send.
        /// </summary>
        private const string HeartLBBeatPost = "h";
        private readonly AirDevice _device;
        private WebSocket _ws;
        /// <summary>
        /// Counts watchdog ticks that passed with no received message. startLBHeartbeat resets it,
        /// and a tick that finds it above 2 resets it and reconnects.
        /// </summary>
        private int _retryHBCount;
        /// <summary>
        /// Set at the start of every CreateDevicePipe call, before the null-device check, so it
        /// marks the last attempt and not the last success.
        /// </summary>
        private long _runTimestamp;
        /// <summary>
        /// Set true by every received frame and false by startLBHeartbeat. The watchdog reads it to
        /// decide whether the link has been quiet since the last server heartbeat event.
        /// </summary>
        private bool _heartbeatState;

        /// <summary>
        /// Chosen on each CreateDevicePipe call. It selects the URL form and which handler receives
        /// non-live frames, and the Remote value also gates the LinkState change in ws_Error.
        /// </summary>
        private SeldeVia.AirDeviceStatus _wsStatus = SeldeVia.AirDeviceStatus.None;
        /// <summary>
        /// _tmrLBHeart is a one-shot timer that sends the next load-balancer ping.
        /// _tmrLBHeartListening is the repeating 30-second watchdog, and it can outlive a socket
        /// when Close is called with closeListen false.
        /// </summary>
        private Timer _tmrLBHeart, _tmrLBHeartListening;
        #region remotesupport
        /// <summary>
        /// Values of the envelope's "ptype" field. recvRemoteMessage switches on them, and
        /// SendRemoteSupportCmd writes them.
        /// </summary>
        private const string cntRemoteSupport_RequestKey = "share_request";
        private const string cntRemoteSupport_ResponseKey = "share_response";
        /// <summary>
        /// Command strings. They go in the "command" field of request bodies and are also keys of
        /// PidKeys, which remembers the last pid created for each command.
        /// </summary>
        private const string cntUrlRemoteSupportConnect = "remote_support/connect";
        private const string cntUrlRemoteSupportHeartbeat = "remote_support/heartbeat";
        private const string cntUrlRemoteSupportSetConfig = "remote_support/set_config";
        private const string cntUrlRemoteSupportRequestScreenShare = "remote_support/request_screen_share";
        private const string cntUrlRemoteSupportStreamStatus = "remote_support/webrtc_status";
        private const string cntUrlRemoteSupportSendFile = "remote_support/file";
        private const string cntUrlRemoteSupportSendText = "remote_support/text";
        private const string cntUrlRemoteSupportDisconnect = "remote_support/disconnect";
        private const string cntUrlRemoteSupportDeviceInfo = "remote_support/request_device_info";
        private const string cntUrlRemoteSupportVoip = "remote_support/voip";
        private const string cntUrlRemoteSupportBroadcast = "remote_support/broadcast";
        private const string cntUrlRemoteSupportSendTip = "remote_support/tip";
        private const string cntUrlRemoteSupportGesture = "remote_support/gesture";
        private const string cntUrlRemoteSupportMicStatus = "remote_support/voip_microphone_status_sync";
        private const string cntUrlRemoteSupportSpeakerStatus = "remote_support/voip_speaker_status_sync";
        private const string cntUrlRemoteSupportAddonStatus = "remote_support/addon_status";
        private const string cntUrlRemoteSupportRequestAddon = "remote_support/request_addon";
        private const string cntUrlRemoteSupportAddonCheck = "remote_support/addon_check";
        private const string cntUrlRemoteSupportAddonGesture = "remote_support/addon_gesture";
        private const string cntUrlRemoteSupportAddonAction = "remote_support/addon_action";
        private const string cntUrlRemoteSupportSwitchIme = "remote_support/switch_ime";
        private const string cntUrlRemoteSupportImeInput = "remote_support/ime_input";
        private const string cntUrlRemoteSupportGetCurrentIme = "remote_support/get_current_ime";
        private const string cntUrlRemoteSupportImeStatus = "remote_support/ime_status";
        private const string cntUrlRemoteSupportImeClipboardMsg = "remote_support/ime_clipboard_msg";
        private const string cntUrlRemoteSupportImeReady = "remote_support/ime_ready";
        private const string cntUrlReomteSupportImeSelected = "remote_support/ime_selected";
        private const string cntUrlRemoteSupportAddonError = "remote_support/addon_error";
        /// <summary>
        /// Maps a command to the pid most recently created for it by createPid. recvShareResponse
        /// uses it to recognise connect and heartbeat replies.
        /// </summary>
        private Dictionary<string, string> _dictPidKeys;
        /// <summary>
        /// Maps a pid to the event a blocked caller is waiting on. resetWaitRecvMessage sets and
        /// removes the entry when the reply arrives.
        /// </summary>
        private Dictionary<string, ManualResetEvent> _waitResult;
        /// <summary>
        /// One NSTimer per device id, replaced by each StartDeviceHeartbeat call and cancelled by
        /// StopDeviceHeartbeat.
        /// </summary>
        private Dictionary<string, NSTimer> _waitHeartbeat;
        /// <summary>
        /// Cache of derived keys per rskey. initRemoteSupport does not clear it, so an entry
        /// persists until RemoveRemoteSupportKey removes it.
        /// </summary>
        private Dictionary<string, byte[]> _remoteSupportKeys;
        /// <summary>
        /// Replies keyed by pid, or by Operate for live-state notices, held until getRecvMessage
        /// takes them out.
        /// </summary>
        private Dictionary<string, JsonObject> _recvMessages;
        /// <summary>
        /// Remote-support heartbeat timer. Its null state is the stop signal that
        /// tmrRSHeartBeat_FireMethod checks between retries.
        /// </summary>
        private System.Threading.Timer _tmrRSHeartbest;
        /// <summary>
        /// Backing field of rsheartBeartSuccess. The property setter, not this field, signals the
        /// wait event.
        /// </summary>
        private bool _rsheartBeartSuccess;
        private ManualResetEvent _rsheartBeatWaitDone;
        /// <summary>
        /// The interval is 5000 ms, the period between heartbeat rounds once a round succeeds.
        /// </summary>
        private int _rsheartBeatInterval = 5000;
        #endregion
        #region livestream
        /// <summary>
        /// Live-stream heartbeat timer, created by StartLivingHeartbeat after a PresenterResponse.
        /// </summary>
        private System.Threading.Timer _tmrLivingHeartbest;
        /// <summary>
        /// 150000 ms, so a live heartbeat is sent every 150 seconds.
        /// </summary>
        private const int _livingheartBeatInterval = 150000;

        #endregion
        /// <summary>
        /// Raised for every binary frame, with the socket as sender; this class does not inspect
        /// the data.
        /// </summary>
        public event EventHandler<DataReceivedEventArgs> WebSocketDataReceived;

        /// <summary>
        /// Constant; nothing in this class changes it.
        /// </summary>
        public bool CanStartHeartbeat => true;

        public long RunTimestamp => _runTimestamp;

        public SeldeVia.AirDeviceStatus Status => _wsStatus;

        /// <summary>
        /// The constructor only stores the device. No socket exists until CreateDevicePipe runs.
        /// </summary>
        public AirDevicePipe(AirDevice dev)
        {
            _device = dev;
        }
        /// <summary>
        /// Shortcut to the shared AirSocket, which receives every callback and forwarded message
        /// from this pipe.
        /// </summary>
        AirSocket airSocket => AirSocket.Shares;
        /// <summary>
        /// 连接正常
        /// </summary>
        public bool IsOpened => _ws != null && _ws.IsAlive();


        /// <summary>
        /// 创建 DevicePipe
        /// </summary>
        /// <returns></returns>
        public bool CreateDevicePipe(string fromModule, SeldeVia.AirDeviceStatus status = SeldeVia.AirDeviceStatus.None)
        {
            try
            {
                // Recorded before the null check, so a call with no device still updates
                // RunTimestamp.
                _runTimestamp = DateTimeHelper.CurrentUnixMilliseconds;
                if (_device == null)
                {
                    return false;
                }
                lock (_createLocker)
                {
                    var wsurl = string.Empty;

                    // None is treated as Remote. For example, Send passes None, so a reconnect it
                    // triggers always uses the remote URL.
                    _wsStatus = status == SeldeVia.AirDeviceStatus.None ?
                        SeldeVia.AirDeviceStatus.Remote : status;
                    if (_wsStatus == SeldeVia.AirDeviceStatus.Lan)
                    {
                        wsurl = $"ws://{_device.NetOption.IPAddress}:{_device.NetOption.SocketPort}/" +
                                $"{_device.Token7bb}";
                    }
                    else if (_wsStatus == SeldeVia.AirDeviceStatus.Remote
                        && !_device.LBSData.IsEmpty())
                    {
                        // Remote mode needs non-empty LBS data. The real data URL is extended with
                        // the basic query info by WebHelper.
                        wsurl = $"{WebHelper.Shares.AppendBasicInfoToUrl(_device.LBSData.RealDataUrl, true, true)}";
                    }
                    else
                    {
                        // Reached for Remote with empty LBS data or any other status. The failure
                        // callback fires and wsurl stays empty, so openSocket returns false
                        // without touching the current socket.
                        airSocket.OnCallBack(AirMsgType.DevicePipeOpenFail, _device);
                    }

                    // Still inside the lock, so the old socket is torn down and the new one
                    // started before another CreateDevicePipe can run.
                    return openSocket(wsurl, fromModule);

                }
            }
            catch (ThreadAbortException)
            {
            }
            catch (Exception ex)
            {
                // Any other failure is logged and reported as false.
                Log.Warning(ex, "AirDevicePipe.CreateDevicePipe");
            }
            return false;
        }
        private bool openSocket(string url, string fromModule)
        {
            // An empty URL returns before Close, so a failed URL choice leaves an existing
            // connection in place.
            if (url.IsEmpty())
                return false;
            try
            {
                Log.Information("AirDevicePipe.openSocket -> name: {0}, status: {1}, fromModule: {2}, code: {3}",
                _device?.Name, _wsStatus, fromModule, _device?.TargetID);
                // The flag is cleared first so ws_Opened of the new socket treats it as a fresh
                // open and resets remote-support state. Close then detaches the old socket's
                // handlers, closes it and waits 500 ms, but keeps the watchdog timer (closeListen
                // false). It also stops the remote-support and live heartbeats and clears the pid,
                // wait and reply maps.
                SocketIsOpend = false;
                Close("openSocket", false, true);
                // The user agent comes from the settings template filled with the configured
                // language name.
                _ws = new WebSocket(url, string.Empty, userAgent: string.Format(AirSetting.UrlGarroVik, AirConfig.Shares.FilterLanguageName));
                Log.Debug("AirDevicePipe.openSocket -> name: {0}, status: {1}, fromModule: {2}, url: {3}",
                    _device?.Name, _wsStatus, fromModule, url);

                // Limits wss connections to TLS 1.0, 1.1 and 1.2.
                _ws.Security.EnabledSslProtocols = System.Security.Authentication.SslProtocols.Tls |
                    System.Security.Authentication.SslProtocols.Tls11 |
                    System.Security.Authentication.SslProtocols.Tls12;

                // Handlers are attached before Open so that events raised while connecting reach
                // this instance.
                _ws.Opened += ws_Opened;
                _ws.Closed += ws_Closed;
                _ws.Error += ws_Error;
                _ws.MessageReceived += ws_MessageReceived;
                _ws.DataReceived += ws_DataReceived;
                // WebSocket4Net opens asynchronously, so IsAlive logged just below may still be
                // false; success shows up later in ws_Opened.
                _ws.Open();
                Log.Information("AirDevicePipe.openSocket -> name: {0}, status: {1}, fromModule: {2}, IsAlive: {3}",
                _device?.Name, _wsStatus, fromModule, _ws?.IsAlive());
            }
            catch (Exception ex)
            {
                Log.Warning("openSocket.error->{0},{1}", url, _device?.Name);
            }

            // True means an open was attempted. Whether it succeeded is seen through SocketIsOpend
            // and IsAlive once ws_Opened runs.
            return true;
        }
        /// <summary>
        ///  断开连接
        /// </summary>
        public void Close(string fromModule, bool closeListen = true, bool waitMinute = true)
        {
            try
            {
                // Handlers are removed before closing so the old socket's Closed event does not
                // run ws_Closed, which would report a close and reconnect.
                if (_ws != null)
                {
                    Log.Information("AirDevicePipe.Close from: {0}, Device: {1}", fromModule, _device?.Name);
                    _ws.Opened -= ws_Opened;
                    _ws.Closed -= ws_Closed;
                    _ws.Error -= ws_Error;
                    _ws.MessageReceived -= ws_MessageReceived;
                    _ws.DataReceived -= ws_DataReceived;
                    if (_ws.IsAlive())
                        _ws.Close();
                    _ws = null;
                    // SpinUntil with a predicate that is always false just waits the full 500 ms.
                    // The wait happens only when a socket existed.
                    if (waitMinute)
                        SpinWait.SpinUntil(() => false, 500);
                }
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "CloseDevicePipe");
            }
            finally
            {
                // In a finally block so the flag is cleared even if closing throws.
                SocketIsOpend = false;
            }
            // These run even when there was no socket. The load-balancer one-shot timer always
            // stops, and the watchdog stops only when closeListen is true. initRemoteSupport drops
            // the wait map, so a caller already blocked in waitRecvMessage is not released and
            // returns after its own timeout.
            closeRSHeartbeat();
            closeLivingHeartbeat();
            closeLbHeartbeat(closeListen);
            initRemoteSupport();
        }
        /// <summary>
        /// Stops all three heartbeat timers, including the watchdog, but leaves the socket and the
        /// remote-support maps as they are.
        /// </summary>
        public void ClsoeAllHearbeat()
        {
            closeRSHeartbeat();
            closeLivingHeartbeat();
            closeLbHeartbeat(true);
        }

        private void ws_Opened(object sender, EventArgs e)
        {
            Log.Information($"AirDevicePipe.ws_Opened -> name: {_device?.Name}, status: {_wsStatus}");
            // Clearing the error makes IsAlive true again now that the socket is open.
            IsError = false;
            // Only the first Opened after a close resets the pid, wait and reply maps; a repeated
            // Opened on the same socket leaves them.
            if (!SocketIsOpend)
            {
                SocketIsOpend = true;
                initRemoteSupport();
            }
            // A share-cast device starts the remote-support heartbeat. A live-cast device with a
            // pending SDP offer sends it through the device's PipeWebSocket. Either way, one
            // load-balancer ping follows.
            if (_device.IsShareCast)
            {
                StartRSHeartbeat();
            }
            else if (_device.IsLiveCast && !string.IsNullOrEmpty(_device.LivingStream.SdpOffer)) //send first sdpoffer
            {
                _device.PipeWebSocket.SendLiving(_device.LivingStream.SdpOffer);
            }
            sendLBHeartbeat(0);
        }

        private void ws_Closed(object sender, EventArgs e)
        {
            string module = "ws_Closed";
            // Runs only while the socket is marked open, so it does nothing once openSocket, Close
            // or ws_Error has cleared the flag.
            if (SocketIsOpend)
            {
                Log.Information($"AirDevicePipe.ws_Closed -> name: {_device?.Name}, status: {_wsStatus}");
                // closeListen is false so the watchdog keeps running. Close also waits 500 ms, and
                // a second 500 ms pause follows the close callback.
                Close(module, false);
                airSocket.OnCallBack(AirMsgType.DevicePipeClose, _device);
                SpinWait.SpinUntil(() => false, 500);
                // Only the device equal to the shared CastClient is reopened, and it is always
                // reopened as Remote, even if it was on LAN.
                if (_device.Equals(AirSocket.Shares.CastClient, false))
                {
                    CreateDevicePipe(module, SeldeVia.AirDeviceStatus.Remote);
                }
            }
        }

        private void ws_Error(object sender, ErrorEventArgs e)
        {
            Log.Information($"AirDevicePipe.ws_Error -> name: {_device?.Name}, status: {_wsStatus}, ErrorEventArgs: {e}");
            // Clearing SocketIsOpend stops a later Closed event from running ws_Closed's
            // reconnect. IsError makes IsAlive false, so Send reconnects instead of writing.
            SocketIsOpend = false;

            IsError = true;
            // Only remote links record a data-address failure on the device; LAN errors leave
            // LinkState unchanged.
            if (_wsStatus == SeldeVia.AirDeviceStatus.Remote)
                _device.LinkState = LinkDeviceStateEnum.ConnectToDataAddressFailed;
            airSocket.OnCallBack(AirMsgType.IsSocketError, _device);
            SpinWait.SpinUntil(() => false, 500);

            // Unlike ws_Closed, this reconnects with the current status, so a LAN link is retried
            // on LAN.
            if (_device.Equals(AirSocket.Shares.CastClient, false))
            {
                CreateDevicePipe("ws_Error", _wsStatus);
            }
        }
        private void ws_MessageReceived(object sender, MessageReceivedEventArgs e)
        {
            try
            {
                // With no device there is nothing to route to, so the pipe closes itself,
                // including the watchdog.
                if (_device == null)
                {
                    Close("ws_MessageReceived");
                    return;
                }
                Log.Debug("AirDevicePipe.ws_MessageReceived -> name: {0}, status: {1}, message: {2}",
                    _device.Name, _wsStatus, e.Message);
                // Any frame, even one that is later ignored, counts as proof of life for the
                // watchdog.
                _heartbeatState = true;
                // The frame is enqueued before the lock, and the loop then drains the whole queue.
                // One call can therefore handle frames queued by an overlapping call.
                _msgsQueue.Enqueue(e.Message);
                while (_msgsQueue.Count > 0)
                {
                    lock (_msgsQueueLocker)
                    {
                        // Checked again under the lock because another receive call may have
                        // emptied the queue between the loop test and taking the lock.
                        if (_msgsQueue.Count > 0)
                        {
                            var message = _msgsQueue.Dequeue();
                            // Live cast takes priority over the link status. A live device's
                            // frames always go to recvLivingMessage, even on LAN.
                            if (_device.IsLiveCast)
                            {
                                recvLivingMessage(message);
                            }
                            else if (_wsStatus == SeldeVia.AirDeviceStatus.Lan)
                            {
                                recvLanMessage(message);
                            }
                            else if (_wsStatus == SeldeVia.AirDeviceStatus.Remote)
                            {
                                recvRemoteMessage(message);
                            }
                        }
                    }

                }
            }
            catch (ThreadAbortException)
            {
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "AirDevicePipe.ws_MessageReceived");
            }

        }
        private void ws_DataReceived(object sender, DataReceivedEventArgs e)
        {
            // Binary frames are not queued or locked; subscribers get them right away on the
            // receiving thread.
            WebSocketDataReceived?.Invoke(sender, e);
        }
        ///////////////////////////////

        private void recvLanMessage(string msg)
        {
            // For example, "{a}(][){b}" yields two messages, each parsed and forwarded on its own.
            // Parts that fail to parse are skipped.
            var msgs = msg.Split(_sep, StringSplitOptions.RemoveEmptyEntries);
            foreach (var m in msgs)
            {
                var dictMsg = JsonParser.ParseString(m);
                if (dictMsg == null)
                    continue;

                // A data.cause of "auth_failed" marks the device offline and clears its LAN token,
                // so the next LAN URL cannot reuse the rejected token. The message is still
                // forwarded below.
                if (dictMsg.ContainsKey("data"))
                {
                    var data = dictMsg.GetObject("data");
                    if (data != null && data.GetString("cause", false).Compare("auth_failed"))
                    {
                        _device.Status = SeldeVia.AirDeviceStatus.Offline;
                        _device.SetToken7bbEmpty("AirDevicePipe->recvLanMessage->auth_failed");
                        Log.Information("AirDevicePipe->lan7bb invalid, name: {0}, dict: {1}",
                            _device.Name, msg);
                    }

                }
                // deviceid is forced to this device's id: it is replaced when it differs and added
                // when missing. airSocket.RecvMsg can therefore tell which device a LAN message
                // came from.
                if (dictMsg.ContainsKey("deviceid") == true)
                {
                    if (dictMsg.GetString("deviceid", false).Compare(_device.DeviceID) == false)
                    {
                        dictMsg.Remove("deviceid");
                        dictMsg.Add("deviceid", _device.DeviceID);
                    }
                }
                else
                {
                    dictMsg.Add("deviceid", _device.DeviceID);
                }
                // Forwarded under a "msg" key, the same wrapping used for device events in
                // recvRemoteEvent.
                var dictSendMsgs = new JsonObject { { "msg", dictMsg } };
                airSocket.RecvMsg(dictSendMsgs);
            }

        }
        private void recvRemoteMessage(string msg)
        {
            if (msg.IsEmpty())
                return;

            try
            {
                // Frames that are not JSON objects or lack "ptype" are only logged. The "{pf}"
                // heartbeat reply falls into this path and gets its own log line.
                var dict = JsonParser.ParseJson(msg) as JsonObject;
                if (dict == null || !dict.ContainsKey("ptype"))
                {
                    if (msg.Compare(HeartBeatFeedback))
                    {
                        Log.Debug("AirDevicePipe.recvHeartBeat -> name: {0}, msg: {1}",
                        _device.Name, msg);
                    }
                    else if (dict == null)
                        Log.Debug($"AirDevicePipe.recvRemoteMessage -> dict is null, msg: {msg}");
                    else
                        Log.Debug($"AirDevicePipe.recvRemoteMessage -> dict not contains ptype, msg: {msg}");
                    
                    return;
                }
                // Each dispatched remote frame is appended to the device's WsRecvMsg, including
                // types the switch ignores.
                _device.WsRecvMsg.AppendLine(msg);
                // Any other ptype is dropped without a log entry.
                switch (dict.GetString("ptype", false))
                {
                    case "event":
                        recvRemoteEvent(dict);
                        break;
                    case cntRemoteSupport_ResponseKey:
                        recvShareResponse(dict);
                        break;
                    case cntRemoteSupport_RequestKey:
                        recvShareRequest(dict);
                        break;
                    default:

                        break;
                }
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "recvRemoteMessage");
            }
        }
        /// <summary>
        /// Set true in ws_Opened and false in openSocket, Close and ws_Error. ws_Closed and the
        /// remote-support heartbeat loop read it.
        /// </summary>
        public bool SocketIsOpend { get; set; }
        public bool IsError { get; set; }
        /// <summary>
        /// Stricter than IsOpened: IsAlive also requires that no error has been seen since the last
        /// Opened.
        /// </summary>
        public bool IsAlive => _ws != null && _ws.IsAlive() && !IsError;

        private void recvRemoteEvent(JsonObject dict)
        {
            JsonObject body = dict.GetObject("body");
            if (body == null)
            {
                return;
            }

            // A server heartbeat event carries the next interval "t" in seconds, with 0 or less
            // treated as 10. For example, t=20 creates a 20000 ms one-shot timer. The interval is
            // only applied when the timer is created, so a later, different t reuses the existing
            // timer's interval.
            if (body.GetString("command", false).ContainsEx("/forwardsvr/heartbeat/", false))
            {
                var result = body.GetInt("t");
                if (result <= 0)
                {
                    result = 10;
                }
                startLBHeartbeat(result);
            }

            // "ps" matters only while a share-cast mirror is Busy. A value of 1 confirms, waits
            // half a second and sends the connect command, while any other value marks the mirror
            // offline. The status callback fires in both cases.
            if (body.ContainsKey("ps") && _device.IsShareCast
                && _device.MirrorObject.Status == StatusEnum.Busy)
            {
                if (body.GetInt("ps") == 1)
                {
                    _device.MirrorObject.Status = StatusEnum.ConfirmConnection;
                    Utility.WaitSeconds(0.5, "sendShareDesktopConnectCmd");
                    sendShareDesktopConnectCmd();
                }
                else
                {
                    _device.MirrorObject.Status = StatusEnum.Offline;
                }
                airSocket.OnCallBack(AirMsgType.ShareDesktopConnectStatus, _device);
            }
            // Events after this point come only from "eventarray"; a body without it stops here.
            if (!body.ContainsKey("eventarray"))
            {
                return;
            }
            JsonArray eventarray = body.GetArray("eventarray");
            if (eventarray != null)
            {
                foreach (var j in eventarray)
                {
                    // Each array entry is a JSON string holding a message, parsed separately.
                    var msg_dict = JsonParser.ParseString(((JsonString)j).Value);
                    // Only entries missing "event" or "data" are examined, and of those only ones
                    // with ptype "device_event" are forwarded, wrapped under "msg". Entries with
                    // both keys are not forwarded.
                    if (msg_dict == null || !msg_dict.ContainsKey("event") || !msg_dict.ContainsKey("data"))
                    {
                        if (msg_dict.GetString("ptype", false).Compare("device_event"))
                        {
                            var dictSendMsgs = new JsonObject { { "msg", msg_dict } };
                            airSocket.RecvMsg(dictSendMsgs);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// 发送
        /// </summary>
        /// <param name="sendtext"></param>
        /// <param name="sendvalue"></param>
        public void Send(string sendtext, string sendvalue = "")
        {
            // When sendvalue is given, it is logged in place of the encrypted sendtext, so logs
            // show the plaintext command.
            Log.Debug("AirDevicePipe->Name={2},IsAlive={1},Send->{0},{3}",
                sendvalue.IsNotEmpty() ? sendvalue : sendtext,IsAlive,_device?.Name ?? "", sendtext);
            // A message sent while the pipe is not alive is dropped, not queued. Non-share devices
            // then reconnect with None, which becomes Remote. Share devices do not reconnect here.
            if (IsAlive)
                _ws.Send(sendtext);
            else
            {
                if (!_device.IsShareDevice)
                    CreateDevicePipe("AirDevicePipe.Send", SeldeVia.AirDeviceStatus.None);
            }
        }

        public void Send(byte[] bytes)
        {
            // _ws is copied to a local first so a concurrent Close setting the field to null
            // cannot change the reference between the check and the send. When the socket is not
            // alive, the bytes are dropped and a reconnect starts with the current status.
            var ws = _ws;
            if (ws != null && ws.IsAlive() == true)
            {
                ws.Send(bytes, 0, bytes.Length);
            }
            else
                CreateDevicePipe("AirDevicePipe.Send", _wsStatus);
        }

        #region heartbeat
        private void closeLbHeartbeat(bool closeListen)
        {
            try
            {
                // Each handler is detached before disposal so an Elapsed event already queued is
                // not delivered afterwards.
                if (_tmrLBHeart != null)
                {
                    _tmrLBHeart.Elapsed -= fireLBHeartBeat;
                    _tmrLBHeart?.Dispose();
                    _tmrLBHeart = null;
                }
                // The watchdog survives unless closeListen is true, which lets it reconnect a pipe
                // that closed because of an error or a remote close.
                if (closeListen && _tmrLBHeartListening != null)
                {
                    _tmrLBHeartListening.Elapsed -= fireLBHeartBeatListening;
                    _tmrLBHeartListening?.Dispose();
                    _tmrLBHeartListening = null;
                }
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "closeLBHeart");
            }
        }
        /// <summary>
        /// 一个连接启动一个连接管理!!
        /// </summary>
        private void startLBHeartbeat(int times)
        {
            Log.Debug("startLBHeart->{0},Name={1},IsLinked={2}", times,_device?.Name,_device?.IsLinked);
            try
            {
                // A server heartbeat event restarts the quiet-period tracking. Received-message
                // evidence and retries count again from zero.
                _retryHBCount = 0;
                _heartbeatState = false;
                // AutoReset is false, so each server heartbeat event arms exactly one ping. The
                // next heartbeat event re-arms the timer through Start.
                if (_tmrLBHeart == null)
                {
                    _tmrLBHeart = new Timer(1000 * times);
                    _tmrLBHeart.Elapsed += fireLBHeartBeat;
                    _tmrLBHeart.AutoReset = false;
                }
                _tmrLBHeart.Start();
                // The watchdog is created and started once, ticks every 30 seconds, and keeps
                // running across reconnects until closeLbHeartbeat(true).
                if (_tmrLBHeartListening == null)
                {
                    _tmrLBHeartListening = new Timer(1000 * 30);
                    _tmrLBHeartListening.Elapsed += fireLBHeartBeatListening;
                    _tmrLBHeartListening.AutoReset = true;
                    _tmrLBHeartListening.Start();
                }
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "startLBHeart");
            }
        }
        private void fireLBHeartBeatListening(object sender, ElapsedEventArgs e)
        {
            Log.Debug("fireLBHeartBeatListening->{0},heartbeatState->{1},NetworkIsConnected->{2}",
                _device?.Name ?? "", _heartbeatState, SCNetworkReachability.Shares.NetworkIsConnected);
            //恢复socket heartbeat
            if (!_heartbeatState && SCNetworkReachability.Shares.NetworkIsConnected)
            {
                if (IsAlive)
                {
                    if (_retryHBCount > 2)
                    {
                        _retryHBCount = 0;
                        CreateDevicePipe(nameof(fireLBHeartBeatListening), SeldeVia.AirDeviceStatus.Remote);
                    }
                    else
                    {
                        _retryHBCount++;
                        sendLBHeartbeat(_retryHBCount);
                    }
                }
                else
                {
                    CreateDevicePipe(nameof(fireLBHeartBeatListening), SeldeVia.AirDeviceStatus.Remote);
                }
            }
        }
        /// <summary>
        /// The one-shot timer fires a single ping; the retry count 0 is only logged.
        /// </summary>
        private void fireLBHeartBeat(object sender, ElapsedEventArgs e)
        {
            sendLBHeartbeat(0);
        }
        private void sendLBHeartbeat(int retryCount)
        {
            // retryCount appears only in this log line; the payload is always the same ping.
            Log.Debug("sendLBHeartbeat->{0},retryCount: {1},IsAlive: {2}", _device == null? "" : _device?.Name, retryCount,IsAlive);
            Send(HeartLBBeatPost);
        }

        #endregion
        #region remote support
        /// <summary>
        /// Created on demand because initRemoteSupport sets the field to null on every close and
        /// first open.
        /// </summary>
        public Dictionary<string, string> PidKeys
        {
            get
            {
                if (_dictPidKeys == null)
                    _dictPidKeys = new Dictionary<string, string>();
                return _dictPidKeys;
            }
        }

        private Dictionary<string, NSTimer> waitHeartbeat
        {
            get
            {
                if (_waitHeartbeat == null)
                    _waitHeartbeat = new Dictionary<string, NSTimer>();
                return _waitHeartbeat;
            }
        }
        private Dictionary<string, JsonObject> recvMessages
        {
            get
            {
                if (_recvMessages == null)
                {
                    _recvMessages = new Dictionary<string, JsonObject>();
                }
                return _recvMessages;
            }
        }
        private Dictionary<string, byte[]> remoteSupportKeys
        {
            get
            {
                if (_remoteSupportKeys == null)
                {
                    _remoteSupportKeys = new Dictionary<string, byte[]>();
                }
                return _remoteSupportKeys;
            }
        }

        private Dictionary<string, ManualResetEvent> waitResult
        {
            get
            {
                if (_waitResult == null)
                {
                    _waitResult = new Dictionary<string, ManualResetEvent>();
                }
                return _waitResult;
            }
        }
        /// <summary>
        /// Returns null for an empty rskey, when no cached key exists and there is no device, or if
        /// derivation throws. Otherwise the derived key is cached per rskey and reused until
        /// RemoveRemoteSupportKey.
        /// </summary>
        private byte[] getRemoteSupportKey(string rs_key)
        {
            try
            {
                if (rs_key.IsEmpty()) { return null; }
                byte[] es_key = remoteSupportKeys.ContainsKey(rs_key) ? remoteSupportKeys[rs_key] : null;
                // The key is derived from 16 characters picked from the rskey and 8 from the
                // device id. Both are hex-decoded, and the first is XORed with the second, which
                // repeats as needed.
                if (es_key == null && _device != null)
                {
                    var key1 = makeRemoteSupportKey(rs_key, 16);
                    var key2 = makeRemoteSupportKey(_device.DeviceID, 8);
                    es_key = makeRemoteSupportKey(key1, key2);
                    remoteSupportKeys[rs_key] = es_key;
                }
                return es_key;
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "getRemoteSupportKey->" + rs_key);
            }
            return null;
        }
        /// <summary>
        /// Both strings are hex-decoded, and each key byte is XORed with the salt byte at the same
        /// position modulo the salt length. For example, key "AABB" with salt "0F" gives A5 B4, and
        /// the result is always as long as the decoded key. An empty salt with a non-empty key
        /// makes the modulo throw, which getRemoteSupportKey turns into null.
        /// </summary>
        private byte[] makeRemoteSupportKey(string key1, string key2)
        {
            byte[] dataKey = Common.FromHexString(key1);
            byte[] dataSalt = Common.FromHexString(key2);
            int m = 0;
            for (int i = 0; i < dataKey.Length; i++)
            {
                dataKey[i] = (byte)(dataKey[i] ^ dataSalt[m % dataSalt.Length]);
                m++;
            }
            return dataKey;
        }
        /// <summary>
        /// Picks len characters at index i*div + i%div, where div = length/len. For a 32-character
        /// token and len 16, div is 2, giving indices 0, 3, 4, 7 … 31. The largest index is
        /// len*div−1, so it never goes past the token, and a token shorter than len yields "".
        /// </summary>
        private string makeRemoteSupportKey(string token, int len)
        {
            string key = "";
            int div = token.Length / len;
            if (div == 0) { return ""; }
            for (int i = 0; i < len; i++)
            {
                var m = i * div + i % div;
                key += token[m];
            }
            return key;
        }

        /// <summary>
        /// Fired by the NSTimer from StartDeviceHeartbeat when a device's heartbeat countdown runs
        /// out.
        /// </summary>
        private void delayHeartbeat(AirDevice device)
        {
            airSocket.OnCallBack(AirMsgType.RSHeartbeartDelay, device, "delayHearbeat");
        }

        private void recvShareRequest(JsonObject dictMessage)
        {
            try
            {
                // The body is read twice. originBody lets the code below detect that a decryption
                // attempt left the text unchanged.
                if (dictMessage == null || !dictMessage.ContainsKey("body")) { return; }
                var msg = dictMessage.GetString("body", false);
                var originBody = dictMessage.GetString("body", false);
                if (!msg.IsNotEmpty())
                {
                    return;
                }
                var rs_key = dictMessage.GetString("rskey", false);
                var deviceid = dictMessage.GetString("deviceid", false);
                var etype = dictMessage.GetInt("etype");
                // etype 4 uses the key derived from the envelope rskey and etype 1 uses the fixed
                // personal key; other etypes leave the body as is.
                if (etype == 4)
                {
                    msg = AirHelper.GetDecryptString(msg, getRemoteSupportKey(rs_key));
                }
                else if (etype == 1)
                {
                    msg = AirHelper.GetDecryptString(msg, Common.Get_Persion_Key);
                }

                // For etype 4, an unchanged result is retried with the personal key.
                if (etype == 4 && msg.Compare(originBody))
                {
                    msg = AirHelper.GetDecryptString(msg, Common.Get_Persion_Key);
                }

                // The request's device is the cast device whose RS_Key matches the envelope rskey.
                // It can be null, and the handlers below pass it on unchanged.
                var device = airSocket.CastDevices.Find(aa => aa?.RS_Key.Compare(rs_key) == true);
                Log.Debug($"----->recvShareRequest->{msg},deviceid={deviceid},deviceName={device?.Name},rskey={rs_key},ShareDevices:{airSocket?.CastDevices?.Count??0}");
                // If the text is still unchanged, a last attempt uses the key derived from the
                // matched device's Origin_RS_Key.
                if (msg.Compare(originBody) && device != null && device.Origin_RS_Key != null)
                {
                    msg = AirHelper.GetDecryptString(msg, getRemoteSupportKey(device.Origin_RS_Key));
                    Log.Debug("GetDecryptString fail");
                }

                var dict = JsonParser.ParseString(msg);
                if (dict == null) { return; }
                var command = dict.GetString("command", false);
                var pid = dict.GetString("pid", false);
                var method = "AirDevicePipe.recvShareRequest";
                // Connect, microphone and speaker requests get no generic reply here. Microphone
                // and speaker reply further down with their own code. Connect is handed to the
                // callback with the pid and rskey needed for a reply.
                if (command == cntUrlRemoteSupportMicStatus ||
                    command == cntUrlRemoteSupportConnect ||
                    command == cntUrlRemoteSupportSpeakerStatus)
                {

                }
                else if (command == cntUrlRemoteSupportHeartbeat)
                {
                    // A heartbeat is answered only while the matching device exists and its mirror
                    // is not stopped. It returns before the callbacks, so heartbeats never reach
                    // airSocket.
                    if (device != null && !device.MirrorObject.IsStopped)
                    {
                        Log.Debug("reply->{0}->{1}", device?.Info ?? pid, cntUrlRemoteSupportHeartbeat);
                        ReplyResponse(pid, command, rs_key);
                    }
                    else
                    {
                        Log.Debug("{0},{1} IsStopped", device?.Info ?? pid, rs_key);
                    }
                    return;
                }
                else
                {
                    // Every other command is acknowledged at once with code open, before its
                    // callback runs.
                    ReplyResponse(pid, command, rs_key);
                }

                // The request's device_info is enriched with the pid, command, rskey and
                // user_info, and the result is passed to the connect callback. If device_info is
                // missing, nothing happens.
                if (command.Compare(cntUrlRemoteSupportConnect))
                {
                    var device_info = dict.GetObject("device_info");
                    if (device_info != null)
                    {
                        device_info.Add("pid", pid);
                        device_info.Add("command", command);
                        device_info.Add("rs_key", rs_key);
                        var userinfo = dict.GetObject("user_info");
                        device_info.Add("user_info", userinfo);
                        airSocket.OnCallBack(AirMsgType.RemoteSupportConnect, device_info, _device, method);
                    }
                }
                else if (!command.Compare(cntUrlRemoteSupportHeartbeat))
                {
                    if (command.Compare(cntUrlRemoteSupportVoip))
                    {
                        airSocket.OnCallBack(AirMsgType.VoipState, dict.GetInt("type"), device, method);
                    }
                    else if (command.Compare(cntUrlRemoteSupportDisconnect))
                    {
                        // alert defaults to 1 when the request omits it, the same default that
                        // SendStopRemoteSupportCmd uses when sending.
                        var alert = dict.ContainsKey("alert")
                            ? dict.GetInt("alert")
                            : 1;
                        airSocket.OnCallBack(AirMsgType.RtcUserDisconnected, dict.GetString("type", false), device, method, alert);
                    }
                    else if (command.Compare(cntUrlRemoteSupportStreamStatus))
                    {
                        // Only status codes 0 and 3 raise callbacks; other stream statuses are
                        // acknowledged above and then ignored.
                        switch (dict.GetInt("status_code"))
                        {
                            case 0x00:
                                airSocket.OnCallBack(AirMsgType.RtcIceConnectFail, device, method);
                                break;
                            case 0x03:
                                airSocket.OnCallBack(AirMsgType.RtcUserCancelConnect, device, method);
                                break;
                        }
                    }
                    else if (command.Compare(cntUrlRemoteSupportBroadcast))
                    {
                        recvBroadcast(device, dict);
                    }
                    else if (command.Compare(cntUrlRemoteSupportMicStatus))
                    {
                        // The reply code is permissionDenied when microphone access is not
                        // granted. Otherwise it is noneMicrophone when the matched device's mirror
                        // reports a bad microphone, else open. The callback passes on the
                        // requested status whatever the code.
                        var status = dict.GetInt("status");
                        var code = ResponseCodeEnum.open;

                        if (!AirConfig.Shares.MicrophoneAccessIsOk)
                        {
                            code = ResponseCodeEnum.permissionDenied;
                        }
                        else if (!(device == null) && !device.MirrorObject.MicrophoneStatusIsOk)
                        {
                            code = ResponseCodeEnum.noneMicrophone;
                        }
                        ReplyResponse(pid, command, rs_key, code);
                        airSocket.OnCallBack(AirMsgType.SetMicrophone, "fromServer", device, method, status);
                    }
                    else if (command.Compare(cntUrlRemoteSupportSpeakerStatus))
                    {
                        // Speaker changes are always acknowledged with code open, with no
                        // permission check.
                        var status = dict.GetInt("status");
                        ReplyResponse(pid, command, rs_key);
                        airSocket.OnCallBack(AirMsgType.SetSpeaker, "fromServer", device, method, status);
                    }
                    else if (command.Compare(cntUrlRemoteSupportAddonStatus))
                    {
                        airSocket.OnCallBack(AirMsgType.AddonStatus, "fromServer", device, method, dict);
                    }
                    else if (command.Compare(cntUrlRemoteSupportImeStatus))
                    {
                        var status = dict.GetInt("status");
                        airSocket.OnCallBack(AirMsgType.ImeStatus, "fromServer", device, method, status);
                    }
                    else if (command.Compare(cntUrlRemoteSupportImeClipboardMsg))
                    {
                        // type is read, but only the clipboard text reaches the callback.
                        var type = dict.GetString("type", false);
                        var text = dict.GetString("text", false);
                        airSocket.OnCallBack(AirMsgType.ImeMessage, "fromServer", device, method, text);
                    }
                    else if (command.Compare(cntUrlRemoteSupportImeReady))
                    {

                    }
                    else if (command.Compare(cntUrlReomteSupportImeSelected))
                    {
                        var status = dict.GetInt("status");
                        airSocket.OnCallBack(AirMsgType.ImeSelected, "fromServer", device, method, status);
                    }
                    else if (command.Compare(cntUrlRemoteSupportAddonError))
                    {
                        var code = dict.GetInt("code");
                        airSocket.OnCallBack(AirMsgType.AddonError, "fromServer", device, method, code);
                    }
                    else if (command.Compare(cntUrlRemoteSupportSetConfig))
                    {
                        // set_config needs the matched device. Without one, the first cast
                        // device's rskey is logged so the mismatch can be compared.
                        if (device == null)
                        {
                            Log.Debug("device is null, rskey={0}, castdevices={1}", rs_key,
                                airSocket.CastDevices.Count > 0 ? airSocket.CastDevices[0].RS_Key : "");
                        }
                        else
                        {
                            recvSetConfig(device, dict);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "recvShareRequest");
            }
        }
        private void recvBroadcast(AirDevice device, JsonObject dict)
        {
            // Each listed code maps to one callback, and unlisted codes are ignored.
            switch (dict.GetInt("code"))
            {
                case 0x00:
                    airSocket.OnCallBack(AirMsgType.CloseScreenshot, device);
                    break;
                case 0x01:
                    airSocket.OnCallBack(AirMsgType.StartScreensharing, device);
                    break;
                case 0x02:
                    // Pause sets IsPause on this pipe's own device before the callback, which
                    // receives the request's matched device.
                    if (_device != null)
                        _device.MirrorObject.IsPause = true;
                    airSocket.OnCallBack(AirMsgType.PauseScreensharing, device);
                    break;
                case 0x03:
                    airSocket.OnCallBack(AirMsgType.ResumeScreensharing, device);
                    break;
                case 0x04:
                    airSocket.OnCallBack(AirMsgType.StartupPluginFail, device);
                    break;
                case 0xc8:
                    airSocket.OnCallBack(AirMsgType.SourceLogout, device);
                    break;
                case 0x64:
                    airSocket.OnCallBack(AirMsgType.OnScreenCapture, device, "AirDevicePipe.recvShareRequest", 0);
                    break;
            }
        }
        private void recvSetConfig(AirDevice device, JsonObject dict)
        {
            // Requires data.signal.source and data.turn. Any missing level logs a warning and
            // returns without changing the device.
            if (dict.GetObject("data") is JsonObject dictData)
            {
                var dictSignals = dictData.GetObject("signal");
                if (dictSignals == null)
                {
                    Log.Warning("dictSignals is null");
                    return;
                }
                var tcpSignal = dictSignals.GetString("tcp", false);
                var dictSources = dictSignals.GetObject("source");
                if (dictSources == null)
                {
                    Log.Warning("dictSources is null");
                    return;
                }
                var clientID = dictSources.GetString("client", false) ?? "";
                var mqttAccount = dictSources.GetString("username", false) ?? "";
                var mqttPassword = dictSources.GetString("password", false) ?? "";

                var dictTurns = dictData.GetObject("turn");
                if (dictTurns == null)
                {
                    Log.Warning("dictTurns is null");
                    return;
                }
                var turnID = dictTurns.GetString("username", false);
                var turnPassword = dictTurns.GetString("password", false);
                // Only the first TURN URI is used.
                var turnURL = dictTurns.GetArray("uris")[0].ToString();
                var strConfigSetting = new StringBuilder();
                // Builds a query-style string. For example, tcp "t", uri "u", username "i" and so
                // on give "device_type=64&mqtt=t&turn=u&id=i&…". Values are appended as received.
                strConfigSetting.AppendFormat("device_type={0}", 64)
                    .AppendFormat("&mqtt={0}", tcpSignal)
                    .AppendFormat("&turn={0}", turnURL)
                    .AppendFormat("&id={0}", turnID)
                    .AppendFormat("&pw={0}", turnPassword)
                    .AppendFormat("&mqtt_id={0}", mqttAccount)
                    .AppendFormat("&mqtt_pw={0}", mqttPassword)
                    .AppendFormat("&mqtt_client_id={0}", clientID);
                // The device keeps the string and moves to StartWebRTC before the status callback,
                // which receives the whole request.
                device.MqttJson = strConfigSetting.ToString();
                device.MirrorObject.Status = StatusEnum.StartWebRTC;
                airSocket.OnCallBack(AirMsgType.ShareDesktopConnectStatus, dict, device, "fromServer");

            }
            else
            {
                Log.Warning("dictdata is null");
            }
        }
        #region action
        public void StartDeviceHeartbeat(AirDevice device, int timer = 30)
        {
            // Runs on the main thread because a scheduled NSTimer attaches to the current run
            // loop.
            InvokeOnMainThread(() =>
            {
                var key = device.DeviceID;
                // An existing timer for the same device id is invalidated and replaced, so calling
                // again restarts the countdown.
                if (waitHeartbeat.ContainsKey(key))
                {
                    waitHeartbeat[key].Invalidate();
                    waitHeartbeat[key].Dispose();
                    waitHeartbeat.Remove(key);
                }
                // After timer seconds (30 by default) without a restart or stop, delayHeartbeat
                // raises RSHeartbeartDelay for the device.
                waitHeartbeat[key] = NSTimer.CreateScheduledTimer(timer, obj =>
                {
                    delayHeartbeat(device);
                });
            });
        }
        public void StopDeviceHeartbeat(AirDevice device)
        {
            // Not marshalled to the main thread. It looks up the timer by device id and
            // invalidates it if present.
            var key = device.DeviceID;
            if (waitHeartbeat.ContainsKey(key))
            {
                waitHeartbeat[key].Invalidate();
                waitHeartbeat.Remove(key);
            }
        }
        public void ReplyResponse(string pid, string cmd = "", string rs_key = "", ResponseCodeEnum code = ResponseCodeEnum.open, int islan = 0, bool isiOS = false, string ak = "")
        {
            try
            {
                Log.Debug("ReplyResponse->pid:{0},cmd:{1},rs_key:{2}", pid, cmd, rs_key);
                // Every reply carries the code as an int and the request's pid, which the sender
                // matches replies on.
                JObject jsonmsg = new JObject { { "code", (int)code }, { "pid", pid } };
                // A connect reply also carries this machine's device_info. The ak (given value,
                // else the device's MqttKey) and screen_ready are added only when the code is
                // open.
                if (cmd.Compare(cntUrlRemoteSupportConnect))
                {
                    if (code == ResponseCodeEnum.open)
                    {
                        var open = AirConfig.Shares.MicrophoneAccessIsOk;
                        jsonmsg.Add("ak", ak.IsEmpty() ? _device.MqttKey : ak);
                        jsonmsg.Add("screen_ready", true);
                    }
                    var device_info = new JObject
                    {
                        { "name", AirConfig.Shares.DeviceName },
                        { "unique_id", Common.Unique_ID },
                        { "local_ip", Common.GetIPAddress() },
                        { "manu", "Apple" },
                        { "model", "Mac" },
                        { "use_wifi", 1 },
                        { "device_type", AirHelper.Device_Type },
                        { "app_version", Common.GetVersionNumber() },
                        { "os_version", Common.GetMacOSVersion() },
                        { "is_lan", islan },
                        { "account_id", airSocket.User?.AccountId ?? "" },
                        { "default_microphone_status", 0 },
                        { "default_speaker_status", 0 },
                    };
                    jsonmsg.Add("device_info", device_info);
                }

                // Sent as a share_response using the caller's rskey, or the device's own when
                // empty.
                SendRemoteSupportCmd(jsonmsg.ToString(Formatting.None), cntRemoteSupport_ResponseKey, rs_key);
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "ReplyResponse");
            }
        }
        private void recvShareResponse(JsonObject dictMessage)
        {
            // Decrypts like recvShareRequest but without its fallback attempts, so a wrongly keyed
            // response fails to parse and is dropped.
            if (dictMessage.ContainsKey("body"))
            {
                string msg = dictMessage.GetString("body", false);
                if (msg.IsNotEmpty())
                {
                    var rs_key = dictMessage.GetString("rskey", false);
                    var etype = dictMessage.GetInt("etype");
                    if (etype == 4)
                    {
                        msg = AirHelper.GetDecryptString(msg, getRemoteSupportKey(rs_key));
                    }
                    else if (etype == 1)
                    {
                        msg = AirHelper.GetDecryptString(msg, Common.Get_Persion_Key);
                    }
                    Log.Debug("=======>recvShareResponse={0}", msg);
                    JsonObject dict = JsonParser.ParseString(msg);
                    if (dict != null)
                    {
                        var pid = dict.GetString("pid", false);
                        // Only a reply to the most recently created connect pid counts as a
                        // connect reply. Code 1 loads the peer's device info, and the
                        // response-status callback receives the code either way.
                        if (pid.Compare(getPid(AirDevicePipe.cntUrlRemoteSupportConnect)))
                        {
                            int code = dict.GetInt("code");
                            if (code == 1)
                            {
                                parseDeviceInfo(_device, dict);
                            }
                            airSocket.OnCallBack(AirMsgType.ShareDesktopResponseStatus,
                                _device, "recvShareResponse", code);
                        }
                        else if (pid.Compare(getPid(AirDevicePipe.cntUrlRemoteSupportHeartbeat)))
                        {
                            Log.Debug("{0}={1},{2}",cntUrlRemoteSupportHeartbeat,pid,_device.Info);
                            // Heartbeat pids end in the try number and PidKeys keeps only the
                            // latest, so a late reply to an earlier try does not match here and
                            // falls through to the generic store.
                            if (dict.GetInt("code") == 1)
                            {
                                rsheartBeartSuccess = true;
                            }
                        }
                        else
                        {
                            // Other replies are stored by pid and the waiter is released. A reply
                            // with no waiter stays stored until it is read or the maps are
                            // cleared.
                            recvMessages[pid] = dict;
                            resetWaitRecvMessage(pid);
                        }
                    }
                }
            }
        }
        private void parseDeviceInfo(AirDevice device, JsonObject dict)
        {
            try
            {
                // ak becomes the device's MqttKey even when device_info is missing.
                device.MqttKey = dict.GetString("ak", false);
                var json_device_info = dict.GetObject("device_info");
                if (json_device_info != null)
                {
                    device.Name = json_device_info.GetString("name", false);
                    device.Model = json_device_info.GetString("model", false);
                    device.Manufacturer = json_device_info.GetString("manu", false);
                    device.DeviceType = (AirDeviceType)json_device_info.GetInt("device_type");
                    device.DeviceID = json_device_info.GetString("unique_id", false);
                    // is_lan 1 gives Lan; any other value, including absent, gives Remote.
                    device.Status = json_device_info.GetInt("is_lan") == 1
                        ? SeldeVia.AirDeviceStatus.Lan
                        : SeldeVia.AirDeviceStatus.Remote;
                    device.AccountId = json_device_info.GetString("account_id", false);
                    device.Speaker_Available = json_device_info.GetInt("default_microphone_status") == 1;
                    device.Microphone_Available = json_device_info.GetInt("default_speaker_status") == 1;
                    device.NetOption.IPAddress = json_device_info.GetString("local_ip", false);
                    device.NetOption.UseWiFi = json_device_info.GetBool("use_wifi");
                    device.AppVersion = json_device_info.GetInt("app_version").ToString();
                }
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "parseDeviceInfo");
            }
        }
        /// <summary>
        /// Returns "" when no pid was created for the key, for example after initRemoteSupport.
        /// </summary>
        private string getPid(string key)
        {
            if (PidKeys.ContainsKey(key))
            {
                return PidKeys[key];
            }
            return "";
        }
        private void initRemoteSupport()
        {
            // Fields are set to null so the lazy properties rebuild them. Cached keys, device
            // heartbeat timers and the heartbeat event are untouched.
            if (_dictPidKeys != null)
                _dictPidKeys.Clear();
            _dictPidKeys = null;
            if (_waitResult != null)
                _waitResult.Clear();
            _waitResult = null;
            if (_recvMessages != null)
                _recvMessages.Clear();
            _recvMessages = null;
        }
        /// <summary>
        /// 切换输入法
        /// </summary>
        /// <returns><c>true</c> if this instance set remote support ime the specified rs_Key; otherwise, <c>false</c>.</returns>
        /// <param name="rs_Key">Rs key.</param>
        public bool SetRemoteSupportIme(string rs_Key)
        {
            // This is the request–wait pattern: record a pid, send, block up to 30 seconds on that
            // pid's event, then take the stored reply. It must not run inside a message handler,
            // because ws_MessageReceived holds the queue lock while the reply would need
            // processing.
            var pid = createPid(cntUrlRemoteSupportSwitchIme);
            var jsonmsg = new JObject { { "command", cntUrlRemoteSupportSwitchIme }, { "pid", pid } };
            SendRemoteSupportCmd(jsonmsg.ToString(Formatting.None), cntRemoteSupport_RequestKey, rs_Key);
            waitRecvMessage(pid, 30);
            var recvMsg = getRecvMessage(pid);
            return recvMsg != null && recvMsg.GetInt("code") == 1;
        }

        /// <summary>
        /// 发送输入法的输入数据
        /// </summary>
        /// <param name="rs_Key">Rs key.</param>
        /// <param name="text">Text.</param>
        public void SendRemoteSupportImeText(string rs_Key, string text)
        {
            var pid = createPid(cntUrlRemoteSupportImeInput);
            var jsonmsg = new JObject { { "command", cntUrlRemoteSupportImeInput }, { "pid", pid }, { "input", text } };
            SendRemoteSupportCmd(jsonmsg.ToString(Formatting.None), cntRemoteSupport_RequestKey, rs_Key);
            // Reads without waiting, so it only finds a reply that has already been stored for
            // this pid.
            var recvMsg = getRecvMessage(pid);
        }
        /// <summary>
        ///  是否发送第三方输入法应用
        /// </summary>
        /// <param name="open">If set to <c>true</c> open.</param>
        /// <param name="rs_key">Rs key.</param>
        public int SendRemoteSupportAddonRequest(bool open, string rs_key, bool waitRecv = true)
        {
            var pid = createPid(cntUrlRemoteSupportRequestAddon);
            var jsonmsg = new JObject
            {
                { "command", cntUrlRemoteSupportRequestAddon },
                { "pid", pid },
                { "status",open ? 1 : 0 },
                { "gesture_request", 1 }
            };
            SendRemoteSupportCmd(jsonmsg.ToString(Formatting.None), cntRemoteSupport_RequestKey, rs_key);
            // Without waiting, it reports 1 right away; after a timeout it reports 0; otherwise it
            // returns the reply's code.
            if (waitRecv)
            {
                waitRecvMessage(pid, 30);
                var recvMessage = getRecvMessage(pid);
                return recvMessage != null ? recvMessage.GetInt("code") : 0;
            }
            return 1;
        }

        /// <summary>
        /// 第三方应用触发安装、卸载操作
        /// </summary>
        /// <param name="addonFuncKeys">Addon func keys.</param>
        /// <param name="rs_key">Rs key.</param>
        public void SendRemoteSupportAddonAction(AddonFuncKeysEnum addonFuncKeys, string rs_key)
        {
            string pid = createPid(cntUrlRemoteSupportAddonAction);
            var jsonmsg = new JObject {
                   { "command", cntUrlRemoteSupportAddonAction },
                   { "type",(int)addonFuncKeys },
                   { "pid", pid }
            };
            // Sent without waiting; any reply is stored by recvShareResponse under this pid.
            SendRemoteSupportCmd(jsonmsg.ToString(Formatting.None), cntRemoteSupport_RequestKey, rs_key);
        }
        /// <summary>
        /// 发送手势事件
        /// </summary>
        /// <param name="type">Gesture type.</param>
        /// <param name="x">The x coordinate.</param>
        /// <param name="y">The y coordinate.</param>
        /// <param name="endx">Endx.</param>
        /// <param name="endy">Endy.</param>
        /// <param name="count">Count.</param>
        /// <param name="duration">Duration.</param>
        /// <param name="rs_key">Rs key.</param>
        public void SendRemoteSupportAddonGesture(GestureTypeEnum type, int x, int y, int endx, int endy, int count, int duration, string rs_key)
        {
            string pid = createPid(cntUrlRemoteSupportAddonGesture);
            var jsonmsg = new JObject {
                    { "command", cntUrlRemoteSupportAddonGesture },
                {   "type",(int)type },
                {  "pid", pid },
                {  "count", count},
                {  "x", x},
                {  "y", y},
                { "end_x",endx },
                {"end_y",endy },
                {"duration",duration}
            };
            // Sent without waiting for a reply.
            SendRemoteSupportCmd(jsonmsg.ToString(Formatting.None), cntRemoteSupport_RequestKey, rs_key);
        }
        public bool SendVoipState(VoipStateEnum state, bool waitResult, string rs_key = "")
        {
            string pid = createPid(cntUrlRemoteSupportVoip);
            var jsonmsg = new JObject { { "command", cntUrlRemoteSupportVoip }, { "type", (int)state }, { "pid", pid } };
            SendRemoteSupportCmd(jsonmsg.ToString(Formatting.None), cntRemoteSupport_RequestKey, rs_key);
            // Returns false when not waiting, on timeout, or when the reply code is not 1.
            if (waitResult)
            {
                waitRecvMessage(pid, 30);
                var recvMessage = getRecvMessage(pid);
                if (recvMessage != null)
                {
                    return recvMessage.GetInt("code") == 1;
                }
            }
            return false;
        }
        public void SendStreamStatus(RemoteSupportStreamStatus status, string rs_Key = "")
        {
            string pid = createPid(cntUrlRemoteSupportStreamStatus);
            var jsonmsg = new JObject {
                { "command", cntUrlRemoteSupportStreamStatus }, { "pid", pid }, { "status_code", (int)status }
            };
            // status_code carries the enum's numeric value, the field that recvShareRequest maps 0
            // and 3 from.
            SendRemoteSupportCmd(jsonmsg.ToString(Formatting.None), cntRemoteSupport_RequestKey, rs_Key);
        }
        public void SendStopRemoteSupportCmd(string rs_key = "", int alert = 1)
        {
            string pid = createPid(cntUrlRemoteSupportDisconnect);
            // alert defaults to 1, matching the default that recvShareRequest applies to incoming
            // disconnects.
            var jsonmsg = new JObject {
                { "command", cntUrlRemoteSupportDisconnect }, { "pid", pid }, { "alert", alert }
            };
            SendRemoteSupportCmd(jsonmsg.ToString(Formatting.None), cntRemoteSupport_RequestKey, rs_key);
        }
        public void SendCancelConnectCmd(string rs_key = "")
        {
            // Sends status code 3, the same value that recvShareRequest reports as the user
            // cancelling.
            string pid = createPid(cntUrlRemoteSupportStreamStatus);
            var jsonmsg = new JObject {
                    { "command", cntUrlRemoteSupportStreamStatus },
                {  "status_code", 3 },
                {  "pid", pid }
            };
            SendRemoteSupportCmd(jsonmsg.ToString(Formatting.None), cntRemoteSupport_RequestKey, rs_key);
        }
        private void sendShareDesktopConnectCmd()
        {
            // The pid is recorded under the connect command so recvShareResponse can recognise the
            // reply and load the peer's device info.
            var pid = createPid(cntUrlRemoteSupportConnect);
            JObject device_info = new JObject
            {
                { "name", AirConfig.Shares.DeviceName },
                { "unique_id", Common.Unique_ID },
                { "local_ip", Common.GetIPAddress() },
                { "manu", "macOS " + Common.GetMacOSName(Common.GetMacOSVersion(2))},
                { "local_port", "30001" },
                { "use_wifi", 1 },
                { "device_type", 64 },
                { "app_version", Common.GetVersionNumber() },
                { "model", Common.GetMacModel() },
                { "os_version", Common.GetMacOSVersion() }
            };
            // Every user field falls back to "" or 0 when airSocket is not valid.
            JObject user_info = new JObject { { "account_id", airSocket.IsValid()?airSocket.User.AccountId:"" }
                , { "nickname", airSocket.IsValid()?airSocket.User.NickName:"" }
                , { "avatar", airSocket.IsValid()?airSocket.User.Logo_Url:"" }
                , { "mail", airSocket.IsValid()?airSocket.User.Account:"" }
                , { "isvip", airSocket.IsValid()?airSocket.IsVip()? 1 :0:0 }
            };
            // share_code is the device's TargetID. No rskey is passed, so SendRemoteSupportCmd
            // uses the device's own RS_Key.
            JObject jsondata = new JObject { { "command", cntUrlRemoteSupportConnect }, { "pid", pid }, { "app_type", "remote_support" }, { "share_code", _device.TargetID }, { "device_info", device_info }, { "user_info", user_info } };
            SendRemoteSupportCmd(jsondata.ToString(Formatting.None), cntRemoteSupport_RequestKey);
        }
        public int SendRemoteSupportMicStatus(int status, string rs_key = "", bool waitRun = true)
        {
            var pid = createPid(cntUrlRemoteSupportMicStatus);
            var jsonmsg = new JObject
            {
                {"command",cntUrlRemoteSupportMicStatus},
                {"status",status },
                { "pid", pid }
            };
            SendRemoteSupportCmd(jsonmsg.ToString(Formatting.None), cntRemoteSupport_RequestKey, rs_key);
            // Same return rule as SendRemoteSupportAddonRequest: 1 without waiting, 0 on timeout,
            // otherwise the reply code.
            if (waitRun)
            {
                waitRecvMessage(pid, 30);
                var recvMsg = getRecvMessage(pid);
                return recvMsg != null ? recvMsg.GetInt("code") : 0;
            }
            return 1;
        }
        public void SendRemoteSupportRequestDeviceInfo(AirDevice device)
        {
            var pid = createPid(cntUrlRemoteSupportDeviceInfo);
            var jsonmsg = new JObject
            {
                {"command",cntUrlRemoteSupportDeviceInfo},
                { "pid", pid }
            };
            // Blocks up to 30 seconds; on timeout the device fields stay unchanged.
            SendRemoteSupportCmd(jsonmsg.ToString(Formatting.None), cntRemoteSupport_RequestKey, device.RS_Key);
            waitRecvMessage(pid, 30);
            var dictMessage = getRecvMessage(pid);
            if (dictMessage != null)
            {
                var device_info = dictMessage.GetObject("device_info");
                if (device_info != null)
                {
                    // Only keys present in the reply overwrite the device's fields.
                    if (device_info.ContainsKey("origin_model"))
                    {
                        device.Origin_Model = device_info.GetString("origin_model", false);
                    }
                    if (device_info.ContainsKey("origin_name"))
                    {
                        device.Origin_Name = device_info.GetString("origin_name", false);
                    }
                    if (device_info.ContainsKey("os_version"))
                    {
                        device.OS_Version = device_info.GetString("os_version", false);
                    }

                }
            }

        }

        public int SendRemoteSupportSpeakerStatus(int status, string rs_key = "")
        {
            var pid = createPid(cntUrlRemoteSupportSpeakerStatus);
            var jsonmsg = new JObject
            {
                {"command",cntUrlRemoteSupportSpeakerStatus},
                {"status",status },
                { "pid", pid }
            };
            SendRemoteSupportCmd(jsonmsg.ToString(Formatting.None), cntRemoteSupport_RequestKey, rs_key);
            // Always waits, and returns 0 if no reply arrives within 30 seconds.
            waitRecvMessage(pid, 30);
            var recvMsg = getRecvMessage(pid);
            return recvMsg != null ? recvMsg.GetInt("code") : 0;
        }
        public void SendRemoteSupportBroadcast(BroadcastEnum code, string rs_key = "", string fromModule = "")
        {
            // Sent without waiting.
            var pid = createPid(cntUrlRemoteSupportBroadcast);
            var jsonmsg = new JObject
            {
                {"command",cntUrlRemoteSupportBroadcast},
                {"pid", pid },
                {"code",(int)code }
            };
            SendRemoteSupportCmd(jsonmsg.ToString(Formatting.None), cntRemoteSupport_RequestKey, rs_key);
        }
        /// <summary>
        /// 发送指令
        /// </summary>
        /// <param name="body"></param>
        /// <param name="ptype"></param>
        /// <param name="rs_key"></param>
        public void SendRemoteSupportCmd(string body, string ptype = cntRemoteSupport_RequestKey,  string rs_key = "")
        {
            try
            {
                string resendstr = body;
                // An empty rs_key falls back to the device's RS_Key. If that is empty too, this is
                // only logged and encryption gets the null key that getRemoteSupportKey returns
                // for an empty rskey.
                string _rs_key = rs_key.IsEmpty() ? _device?.RS_Key : rs_key;
                if (_rs_key.IsEmpty())
                {
                    Log.Information($"{_device?.Name} rskey is empty");
                }
                // resendstr keeps the plaintext so Send can log it in place of the ciphertext.
                body = AirHelper.GetEncryptString(body, getRemoteSupportKey(_rs_key));
                // etype is always "4", so receivers decrypt with the key derived from this rskey.
                // bid is the send time in Unix milliseconds.
                JObject jsonmsg = new JObject {
                    { "from", "mac" },
                    { "ver", Common.GetVersionNumber() },
                    { "ptype", ptype },
                    { "bid", DateTimeHelper.CurrentUnixMilliseconds },
                    { "etype","4" },
                    { "rskey", _rs_key },
                    { "body", body }
                };
                string sendstr = jsonmsg.ToString(Formatting.None);
                Log.Debug("SendRemoteSupportCmd->Send: {0}, device: {1}, rskey: {2}, dict: {3}, body: {4} ",
    sendstr, _device?.Name, _rs_key, jsonmsg.ToString(Formatting.None), resendstr);

                // If the pipe is not alive, Send drops the command and may start a reconnect.
                Send(sendstr, resendstr);
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "SendRemoteSupport");
            }
        }
        /// <summary>
        /// 发送设置config信息
        /// </summary>
        /// <param name="data"></param>
        public bool SetRemoteSupportConfig(JObject data, string rs_key = "")
        {
            // Returns true only when a reply with code 1 arrives within 30 seconds.
            var pid = createPid(cntUrlRemoteSupportSetConfig);
            var jsonmsg = new JObject
            {
                {"command",cntUrlRemoteSupportSetConfig},
                {"pid", pid },
                {"data",data }
            };
            SendRemoteSupportCmd(jsonmsg.ToString(Formatting.None), cntRemoteSupport_RequestKey, rs_key);
            waitRecvMessage(pid, 30);
            var dict = getRecvMessage(pid);
            return dict != null && dict.GetInt("code") == 1;
        }
        public void RemoveRemoteSupportKey(string rs_key)
        {
            // Cached derived keys outlive Close, so removing one is the only way to force a fresh
            // derivation for that rskey.
            if (remoteSupportKeys.ContainsKey(rs_key))
            {
                remoteSupportKeys.Remove(rs_key);
            }
        }
        private string createPid(string key, string vpid = "", string tail = "")
        {
            // The base pid is vpid if given, else the device's CurrentPid, else
            // DateTimeHelper.CurrentPid.
            var pid = vpid.IsNotEmpty() ? vpid : _device?.CurrentPid ?? DateTimeHelper.CurrentPid.ToString();
            // For example, base "123" with tail "2" gives "<Device_Type>_123_2"; without a tail
            // the last part is left off.
            pid = string.Format("{0}_{1}{2}", AirHelper.Device_Type, pid, tail.IsNotEmpty() ? "_" +tail : "");
            // Overwrites the previous pid for this command, so only the latest request is
            // recognised by getPid.
            PidKeys[key] = pid;
            return pid;
        }
        private JsonObject getRecvMessage(string pid)
        {
            JsonObject dict = null;
            // Removed on read, so each reply can be taken only once.
            if (recvMessages.ContainsKey(pid))
            {
                dict = recvMessages[pid];
                recvMessages.Remove(pid);
            }
            return dict;
        }

        private void waitRecvMessage(string pid, int timeout = 30)
        {
            try
            {
                // A new event replaces any earlier one for the same pid. WaitOne returns on signal
                // or after timeout seconds × 1000, and the caller tells the two apart only through
                // getRecvMessage.
                waitResult[pid] = new ManualResetEvent(false);
                waitResult[pid].Reset();
                waitResult[pid].WaitOne(timeout * 1000);
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "waitRecvMessage");
            }
        }
        private void resetWaitRecvMessage(string pid)
        {
            // Missing entries are ignored, so replies to fire-and-forget commands just stay in
            // recvMessages.
            if (waitResult.ContainsKey(pid))
            {
                waitResult[pid].Set();
                waitResult.Remove(pid);
            }

        }
        private bool rsheartBeartSuccess
        {
            get
            {
                return _rsheartBeartSuccess;
            }

            set
            {
                // Only a true value signals the event, waking the retry loop early; setting false
                // does not reset it.
                if (value && _rsheartBeatWaitDone != null)
                {
                    _rsheartBeatWaitDone.Set();
                }
                _rsheartBeartSuccess = value;
            }
        }
        private ManualResetEvent rsheartBeatWaitDone
        {
            get
            {
                // Created on first use and reused for the life of the pipe.
                if (_rsheartBeatWaitDone == null)
                {
                    _rsheartBeatWaitDone = new ManualResetEvent(false);
                }
                return _rsheartBeatWaitDone;
            }
        }
        public void StartRSHeartbeat()
        {
            // Does nothing while a timer exists. After a failed round stops the timer, only
            // closeRSHeartbeat (run by Close) lets a new one start.
            if (_tmrRSHeartbest == null)
            {
                Log.Verbose("start remote support heartBeat -> name: {0}", _device?.Name);
                // The due time is 0, so the first round runs immediately, then every 5000 ms.
                _tmrRSHeartbest = new System.Threading.Timer(state => tmrRSHeartBeat_FireMethod(), null, 0, _rsheartBeatInterval);
            }
        }
        private void closeRSHeartbeat()
        {
            try
            {
                // Setting the field to null is what makes a running round stop at its next retry
                // check.
                if (_tmrRSHeartbest != null)
                {
                    _tmrRSHeartbest.Dispose();
                    _tmrRSHeartbest = null;
                }
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "AirMirror.StopHeartBeat");
            }
        }
        private void sendRSHeartbeat(AirDevice dev, int tryCount = 0)
        {
            // Cleared before sending so only a reply that arrives after this send counts for this
            // try.
            rsheartBeartSuccess = false;
            // The try number becomes the pid tail, so each retry has its own pid.
            var pid = createPid(cntUrlRemoteSupportHeartbeat, "", tryCount.ToString());
            var jdata = new JObject
            {
                {"command",cntUrlRemoteSupportHeartbeat},
                {"pid", pid }
            };
            SendRemoteSupportCmd(jdata.ToString(Formatting.None), cntRemoteSupport_RequestKey, dev.RS_Key);
            Log.Information("sendRSHeartbeat->{0},pid={1},tryCount={2}", dev?.Info ?? "",pid, tryCount);
        }
        private void tmrRSHeartBeat_FireMethod()
        {
            try
            {
                // The timer is paused during the round so ticks cannot overlap while retries
                // block.
                _tmrRSHeartbest?.Change(Timeout.Infinite, Timeout.Infinite);
                var tryCount = 0;
                var hbMaxCount = 3;
                // Up to three tries, each waiting 3 seconds, so a failing round blocks for about 9
                // seconds. The loop stops early on success or when the socket is no longer open.
                do
                {
                    if (_tmrRSHeartbest == null)
                    {
                        return;
                    }
                    sendRSHeartbeat(_device, tryCount);
                    // Reset comes after the send, so a reply that lands first could have its Set
                    // cleared. The success flag is checked after the wait for that reason.
                    rsheartBeatWaitDone.Reset();
                    rsheartBeatWaitDone.WaitOne(1000 * 3);
                    if (rsheartBeartSuccess || !SocketIsOpend)
                    {
                        break;
                    }
                    tryCount++;
                } while (tryCount < hbMaxCount);

                // A closed socket or a disposed timer ends the round without a restart or
                // callback.
                if (!SocketIsOpend || _tmrRSHeartbest == null)
                    return;
                // Success restarts the 5-second period. Failure raises RSHeartbeartDelay and
                // leaves the timer paused.
                if (rsheartBeartSuccess)
                {
                    _tmrRSHeartbest?.Change(_rsheartBeatInterval, _rsheartBeatInterval);
                }
                else
                {
                    Log.Information("AirDevicePipe.tmrRSHeartBeat_FireMethod -> heart beat falure, Name={0}",_device?.Name);
                    airSocket?.OnCallBack(AirMsgType.RSHeartbeartDelay, _device, "tmrRSHeartBeat_FireMethod");
                }
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "AirMirror.tmrHeartBeat_FireMethod");
            }
        }
        #endregion
        #region livestream
        private void recvLivingMessage(string msg)
        {
            if (msg.IsEmpty())
                return;
            // Live frames are one encrypted JSON message decrypted with the live key, not an
            // envelope with ptype.
            msg = AirHelper.GetDecryptString(msg, Common.Live_DES_KEY);
            Log.Debug("recvLivingMessage->{0}", msg);
            JsonObject dict = JsonParser.ParseString(msg);
            if (dict == null)
            {
                return;
            }
            var id = dict.GetString("Id", false);
            switch (id)
            {
                case "PresenterResponse":
                    presenterResponse(dict);
                    // The live heartbeat starts on any PresenterResponse, including one carrying
                    // an error code.
                    StartLivingHeartbeat();
                    break;
                case "IceCandidate":
                    iceCandidateResponse(dict);
                    break;
                case "ChatResponse":
                    chatResponse(dict);
                    break;
                case "LeaveRespone":
                    leaveRespone(dict);
                    break;
                case "StopCommunication":
                    stopCommunicationRespone(dict);
                    break;
                case "CastTimeWarn":
                    castTimeWarn(dict);
                    break;
                case "TimeRunOut":
                    timeRunOut(dict);
                    break;
                case "LViewerChangeNotice":
                    lviewerChangeNotice(dict);
                    break;
                case "LStateChangeNotice":
                    lStateChangeNotice(dict);
                    break;
                default:
                    break;
            }
        }

        private void lStateChangeNotice(JsonObject dict)
        {
            // Turns the notice into a synthetic code-1 reply keyed by Operate. This releases
            // SendLivingBroadcast, whose wait key is the enum name, so "Pause" and "Continue"
            // match.
            var operate = dict.GetString("Operate", false);
            var resDict = new JsonObject { { "Operate", operate }, { "code", 1 } };
            recvMessages[operate] = resDict;
            resetWaitRecvMessage(operate);
        }

        private void lviewerChangeNotice(JsonObject dict)
        {
            int viewerNum = dict.GetInt("ViewerNumber");
            string viewerTokenId = dict.GetString("TokenId", false);
            string viewerNickName = dict.GetString("UserName", false);
            string operate = dict.GetString("UserOperater", false);
            // The viewer count is taken from the notice even when no token is given.
            _device.LivingStream.CurrentViewer = viewerNum;
            if (viewerTokenId.IsNotEmpty())
            {
                switch (operate)
                {
                    case "Join":
                        var viewer = new LivingViewer { TokenId = viewerTokenId, NickName = viewerNickName };
                        // A join is added only once per token, but the join callback fires even
                        // for a token already listed.
                        if (!_device.LivingStream.Viewer.Exists(aa => aa.TokenId.Compare(viewerTokenId)))
                        {
                            _device.LivingStream.Viewer.Add(viewer);
                        }
                        airSocket.OnCallBack(AirMsgType.LiveJoinViewer, _device, "", viewer);
                        break;
                    case "Leave":
                        // A leave for an unknown token changes nothing and raises no leave
                        // callback; LiveViewerChanged still fires.
                        var leave = _device.LivingStream.Viewer.Find(aa => aa.TokenId.Compare(viewerTokenId));
                        if (leave != null)
                        {
                            _device.LivingStream.Viewer.Remove(leave);
                            airSocket.OnCallBack(AirMsgType.LiveLeaveViewer, _device, "", leave);
                        }
                        break;
                }
            }

            airSocket.OnCallBack(AirMsgType.LiveViewerChanged, _device);
        }

        private void castTimeWarn(JsonObject dict)
        {
            int remainTime = dict.GetInt("RemainTime");
            string message = dict.GetString("Message", false);
            // RemainTime is stored multiplied by 60, so 5 becomes 300, while the callback receives
            // the raw 5. Values of 0 or less are ignored.
            if (remainTime > 0)
            {
                _device.LivingStream.RemainTime = remainTime * 60;
                airSocket.OnCallBack(AirMsgType.LiveRemainTime, _device, "", remainTime);
            }
        }

        private void timeRunOut(JsonObject dict)
        {
            airSocket.OnCallBack(AirMsgType.LiveTimeRunOut, _device);
        }

        private void stopCommunicationRespone(JsonObject dict)
        {
            var stoptype = dict.GetString("StopType", false);
            // StopType is passed through as received; an absent value goes to the callback as the
            // parser returns it.
            airSocket.OnCallBack(AirMsgType.LiveStopCommunication, stoptype, _device);
        }

        private void openSuccessRespone(JsonObject dict)
        {

        }

        private void leaveRespone(JsonObject dict)
        {

        }

        private void chatResponse(JsonObject dict)
        {

        }

        public void SendStopLivingCmd()
        {
            // Sent without waiting for the state-change notice.
            JObject json = new JObject {
                { "Id", "LiveStateChange" }, { "TokenId", _device.LivingStream.TokenId }, { "Operate", "Leave" } };
            string sendmsg = json.ToString(Formatting.None);
            sendToLive(sendmsg);
        }
        public bool SendLivingBroadcast(BroadcastEnum state, int connTime = 0)
        {
            var sendmsg = "";
            JObject jsonmsg = null;
            // The enum name is the wait key that lStateChangeNotice's Operate must match.
            string recvKey = state.ToString();
            switch (state)
            {
                // Start sends OpenSuccess with the connection time and returns true once sent.
                // States other than Start, Pause and Continue send nothing and return false.
                case BroadcastEnum.Start:
                    jsonmsg = new JObject { { "Id", "OpenSuccess" }, { "TokenId", _device.LivingStream.TokenId }, { "ConnTime", connTime } };
                    break;
                case BroadcastEnum.Pause:
                case BroadcastEnum.Continue:
                    jsonmsg = new JObject { { "Id", "LiveStateChange" }, { "TokenId", _device.LivingStream.TokenId }, { "Operate", state == BroadcastEnum.Continue ? "Continue" : "Pause" } };
                    break;
            }
            if (jsonmsg != null)
            {
                sendmsg = jsonmsg.ToString(Formatting.None);
                sendToLive(sendmsg);
                // Pause and Continue block up to 30 seconds and return true only for the synthetic
                // code-1 reply.
                if (state == BroadcastEnum.Pause || state == BroadcastEnum.Continue)
                {
                    waitRecvMessage(recvKey, 30);
                    var recvMessage = getRecvMessage(recvKey);
                    if (recvMessage != null)
                    {
                        return recvMessage.GetInt("code") == 1;
                    }
                }
                else
                {
                    return true;
                }
            }
            return false;
        }

        private void sendLivingHeartbeat()
        {
            // Each live heartbeat carries the token assigned by the last successful
            // PresenterResponse.
            var jdata = new JObject
            {
                {"Id","Heartbeat"},
                {"TokenId", _device.LivingStream.TokenId }
            };
            string ndata = jdata.ToString(Formatting.None);
            sendToLive(ndata);
        }
        private void iceCandidateResponse(JsonObject dict)
        {
            JsonObject candidate = dict.GetObject("Candidate");
            if (candidate != null)
            {
                // The candidate object is serialized back to a string and handed to AirRTCLiving.
                AirRTCLiving.Shares.AddCandidate(JsonParser.SaveString(candidate));
            }
            else
            {
                Log.Warning("iceCandidateResponse Candidate is null");
            }
        }

        private void presenterResponse(JsonObject dict)
        {
            // CodeResponse 0 is success. Only non-empty strings and non-zero numbers overwrite the
            // stored live-stream values, and the SDP answer is always passed on.
            if (dict.GetInt("CodeResponse") == 0)
            {
                var answer = dict.GetString("SdpAnswer", false);
                var tokenId = dict.GetString("TokenId", false);
                var roomId = dict.GetString("RoomId", false);
                var roomPwd = dict.GetString("RoomPasswd", false);
                var maxCastTime = dict.GetInt("MaxLiveTime");
                var maxViewer = dict.GetInt("MaxViewer");
                var startTime = dict.GetInt("StartLiveTime");
                var sigSystemTime = dict.GetInt("SigSystemTime");
                if (tokenId.IsNotEmpty()) _device.LivingStream.TokenId = tokenId;
                if (roomId.IsNotEmpty()) _device.LivingStream.RoomId = roomId;
                if (roomPwd.IsNotEmpty()) _device.LivingStream.Password = roomPwd;
                if (maxCastTime != 0) _device.LivingStream.MaxLiveTime = maxCastTime;
                if (maxViewer != 0) _device.LivingStream.MaxViewer = maxViewer;
                if (startTime != 0) _device.LivingStream.StartLiveTime = startTime;
                if (sigSystemTime != 0) _device.LivingStream.SigSystemTime = sigSystemTime;
                AirRTCLiving.Shares.ReplyAnswer(answer);
            }
            else
            {
                var codeResponse = dict.GetInt("CodeResponse");
                var codeMessage = "";
                // Listed codes get a text; unlisted ones give an empty message, while the failure
                // callback still receives the numeric code.
                switch (codeResponse)
                {
                    case 20002:
                        codeMessage = "Access Denied!";
                        break;
                    case 20001:
                        codeMessage = "Exception!";
                        break;
                    case 20004:
                        codeMessage = "Duplicate room number!";
                        break;
                    case 20005:
                        codeMessage = "password error";
                        break;
                    case 20007:
                        codeMessage = "room not exists";
                        break;
                }
                Log.Information($"presenterResponse->{codeMessage}");
                airSocket.OnCallBack(AirMsgType.ShareDesktop_Fail, _device, codeMessage, codeResponse);
            }
        }

        public void SendLiving(string sdpOffer)
        {
            // The presenter request uses the device's Token7bb, because LivingStream.TokenId is
            // only filled in from the response.
            var jdata = new JObject
            {
                {"Id","Presenter"},
                {"TokenId", _device.Token7bb },
                {"Operation","Normal" },
                {"SdpOffer",sdpOffer}
            };
            var sndmsg = jdata.ToString(Formatting.None);
            sendToLive(sndmsg);
        }
        public void SendChatRoom(string contents)
        {
            var jdata = new JObject
            {
                {"Id","ChatRoom"},
                {"TokenId", _device.LivingStream.TokenId },
                {"RoomId", _device.LivingStream.RoomId },
                {"Content",contents}
            };
            var sndmsg = jdata.ToString(Formatting.None);
            sendToLive(sndmsg);
        }
        public void StartLivingHeartbeat()
        {
            // Created once; closeLivingHeartbeat must run before a new timer can be started.
            if (_tmrLivingHeartbest == null)
            {
                Log.Verbose("start live heartBeat -> name: {0}", _device?.Name);
                // The due time is 0, so the first heartbeat goes out immediately, then every 150
                // seconds.
                _tmrLivingHeartbest = new System.Threading.Timer(state => tmrLivingHeartbest_FireMethod(), null, 0, _livingheartBeatInterval);
            }
        }
        private void sendToLive(string text)
        {
            // The whole JSON text is encrypted with the live key, and the plaintext goes to Send
            // for logging.
            var sndmsg = getEncrypt(text);
            Send(sndmsg, text);
        }
        private void closeLivingHeartbeat()
        {
            try
            {
                // Setting the field to null lets a tick already in flight see the timer as
                // stopped.
                if (_tmrLivingHeartbest != null)
                {
                    _tmrLivingHeartbest.Dispose();
                    _tmrLivingHeartbest = null;
                }
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "AirMirror.closeLivingHeartbeat");
            }
        }
        private void tmrLivingHeartbest_FireMethod()
        {
            try
            {
                // Guards against a tick that fires while closeLivingHeartbeat is disposing the
                // timer.
                if (_tmrLivingHeartbest == null)
                {
                    return;
                }
                sendLivingHeartbeat();
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "AirMirror.tmrHeartBeat_FireMethod");
            }
        }
        private string getEncrypt(string text)
        {
            // Uses the same live key that recvLivingMessage decrypts with.
            return AirHelper.GetEncryptString(text, Common.Live_DES_KEY);
        }
        #endregion
        #endregion
    }
}
