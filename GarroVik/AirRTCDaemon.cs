/*
 * Runs one WebRTC screen-sharing daemon session through the native LibStreamDll library and
 * reports its progress to AirSocket. LinkWebRTC records the device and a fresh session token in
 * _threadId, then starts StartWebRTC on a background thread. StartWebRTC builds a JSON
 * configuration, fills the _work callback set and passes both to the native daemon. Native code
 * calls back into OnScreenCapturer and OnCandidateConnectedStatedChanged, which ignore events once
 * _isStopped is set. Stop raises that flag and, on another background thread, disposes the native
 * session and then clears the callbacks only if no newer session has taken over the token.
 */
using System;
using CoreGraphics;
using CoreImage;
using CoreMedia;
using Foundation;
using AppKit;
using Newtonsoft.Json.Linq;
using System.Runtime.InteropServices;
using SeldeVia;
using System.Threading;
using System.Runtime.CompilerServices;
using Serilog;

namespace GarroVik {
    public class AirRTCDaemon
    {
        /// <summary>
        /// Supplies the TargetID used as the share code whenever a caller passes an empty one; it
        /// stays null for the instance built by Shares until LinkWebRTC assigns it.
        /// </summary>
        private AirDevice _device;
        /// <summary>
        /// _iceConnected makes each connect or disconnect report fire once per transition;
        /// _isStopped lets Stop schedule disposal only once and silences native callbacks
        /// afterwards.
        /// </summary>
        private bool _iceConnected, _isStopped, _isStarted;
        private long _runTimestamp;
        /// <summary>
        /// Holds the delegates handed to native code; StartWebRTC fills it and releaseCallback
        /// empties it.
        /// </summary>
        private DaemonStructs _work;
        private static AirRTCDaemon m_Instance = null;
        private static readonly object m_locker = new object();
        /// <summary>
        /// Lazily creates the shared instance with the parameterless constructor, so its _device is
        /// null until LinkWebRTC runs; a constructor exception is logged and null is returned.
        /// </summary>
        public static AirRTCDaemon Shares
        {
            get
            {
                if (m_Instance == null)
                {

                    // The null test above skips the lock once the instance exists; the lock
                    // serialises only the first creation.
                    lock (m_locker)
                    {
                        try
                        {
                            m_Instance = new AirRTCDaemon();
                        }
                        catch (Exception ex)
                        {
                            Common.LogException(ex.ToString(), "AirRTCDaemon.Instance");
                        }
                    }
                }
                return m_Instance;
            }
        }
        /// <summary>
        /// Session token replaced on every LinkWebRTC, so a pending disposal can tell whether its
        /// session is still current.
        /// </summary>
        private string _threadId = "";
        private readonly NSObject _objInvoke = new NSObject();
        private AirRTCDaemon()
        {
        }
        /// <summary>
        /// 构造方法
        /// </summary>
        public AirRTCDaemon(AirDevice dev)
        {
            _device = dev;
        }

        /// <summary>
        /// 析构方法
        /// </summary>
        ~AirRTCDaemon()
        {
            Dispose(false);
        }
        /// <summary>
        /// 释放资源
        /// </summary>
        /// <param name="bDisposing"></param>
        private void Dispose(bool bDisposing)
        {
            if (bDisposing)
            {
                GC.SuppressFinalize(this);
            }
        }
        /// <summary>
        /// 播放
        /// </summary>
        public void BroadCast(string shareCode, bool enabled)
        {
            // With no share code and no device there is nothing to address, so the call returns
            // without reaching the native library.
            if (shareCode.IsEmpty() && _device == null)
                return;
            if (shareCode.IsEmpty() && _device != null)
                shareCode = _device.TargetID;

            LibStreamDll.BroadCast(shareCode, enabled);
        }
        /// <summary>
        /// Clears _isStarted on every call, but only the first call after a start schedules
        /// disposal, because _isStopped stays true until the next LinkWebRTC.
        /// </summary>
        public void Stop(string shareCode, bool forcedStop = false)
        {
            if (shareCode.IsEmpty() && _device == null)
                return;
            if (shareCode.IsEmpty() && _device != null)
                shareCode = _device.TargetID;
            _isStarted = false;
            if (!_isStopped)
            {
                _isStopped = true;
                _iceConnected = false;
                // Captured now, before the thread starts, so a LinkWebRTC that replaces _threadId
                // in the meantime is detected inside disposeInstance.
                string threadId = _threadId;
                ThreadManager.Shares.Start("dispose", () =>
                {
                    disposeInstance(shareCode, forcedStop, threadId);
                    releaseHandler();
                });

            }
        }
        private void releaseHandler()
        {

        }
        /// <summary>
        /// Returns an empty string rather than failing when no device is set.
        /// </summary>
        private string currTargetId
        {
            get
            {
                if (_device == null) return "";
                return _device.TargetID;
            }
        }

        /// <summary>
        /// Nulls every callback except onFailture, which is pointed back at OnFailture so a failure
        /// reported during teardown still has a handler.
        /// </summary>
        private void releaseCallback(string shareCode)
        {
            Log.Information("AirRTCDaemon.disposeCallback->{0}", shareCode);
            try
            {
                _work.onDataBinaryMessage = null;
                _work.onFailture = OnFailture;
                _work.onStatsComplete = null;
                _work.onIceConnectionChange = null;
                _work.onScreenCapturer = null;
                _work.onScreenRenderer = null;
                _work.OnDisplayDevices = null;
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "disposeCallback");
            }
        }
        private void disposeInstance(string shareCode, bool forcedStop, string threadId)
        {
            Log.Information("AirRTCDaemon.disposeInstance->{0},_isStopped={1}", shareCode, _isStopped);
            try
            {
                // An empty share code skips the native dispose, but the finally block below still
                // runs.
                if (shareCode.IsEmpty()) throw new Exception("sharecode is empty");
                // The condition is always false, so this simply blocks the dispose thread for 500
                // ms before calling into the native library.
                SpinWait.SpinUntil(() => { return false; }, 500);
                LibStreamDll.DoDispose(shareCode);
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "disposeInstance");
            }
            finally
            {
                // Runs even if the dispose throws, unless LinkWebRTC has started a new session
                // meanwhile. It clears the callbacks only after DoDispose.
                // Until then _work keeps the delegates referenced while native code may still call
                // them.
                if (threadId == _threadId)
                    releaseCallback(shareCode);
            }
        }
        /// <summary>
        /// Returns true as soon as the start is queued, not when a connection exists; returns false
        /// for a null device or any exception while queuing.
        /// </summary>
        public bool LinkWebRTC(AirDevice dev)
        {
            try
            {
                if (dev == null) return false;
                _device = dev;
                // A new token makes any disposal still pending from an earlier Stop leave the
                // callbacks in place for this session.
                _threadId = Guid.NewGuid().ToString();
                _iceConnected = false;
                _runTimestamp = dev.MirrorObject.RunTimestamp;
                _isStopped = false;
                Log.Information("AirRTCDaemon->LinkWebRTC->ak={0},threadId={1},shareCode={2}", dev.MqttKey, _threadId, dev.TargetID);
                int fps = AirConfig.Shares.ImageFpsDesktop;
                //开始建立连接
                ThreadManager.Shares.Start("startWebrtc", () =>
                {
                    // Always requests 1920x1080; only the frame rate comes from configuration.
                    StartWebRTC(dev.MqttKey, dev.MqttJson, 1920, 1080, fps);
                });
                return true;
            }
            catch (Exception ex)
            {
                Common.LogException(ex.ToString());
            }
            return false;
        }
        /// <summary>
        /// Acts only when shareCode matches the current device's TargetID; otherwise the call does
        /// nothing.
        /// </summary>
        public void SetCurrentScreen(string shareCode, int screenId, int displayId)
        {
            if (shareCode.IsEmpty()) return;
            if (_device == null) return;
            if (_device.TargetID.Compare(shareCode))
            {
                ImageQualityEnum imgQuality = (ImageQualityEnum)AirConfig.Shares.ImageQualityDesktop;
                // The screen is looked up by display id first; if none is found, screenId is used
                // as an index into NSScreen.Screens.
                NSScreen screen = NSObject_Extension.GetScreen(displayId);

                if (screen == null)
                    screen = NSScreen.Screens[screenId]; //获取对应的截图对象
                CoreGraphics.CGSize size = getScreenFrameSize(screen, imgQuality);
                int fps = AirConfig.Shares.ImageFpsDesktop;
                LibStreamDll.CastScreenSource(_device.TargetID, screenId, (int)size.Width, (int)size.Height, fps);
            }
        }
        /// <summary>
        /// Scales the screen frame down to the quality's target size, keeping the aspect ratio and
        /// never scaling up; Default quality returns the full frame.
        /// </summary>
        private CoreGraphics.CGSize getScreenFrameSize(NSScreen screen, ImageQualityEnum imageQuality)
        {
            CoreGraphics.CGRect fullFrame = screen.Frame;
            int width = (int)fullFrame.Width;
            int height = (int)fullFrame.Height;
            if (imageQuality != ImageQualityEnum.Default)
            {
                // For a portrait screen the target is passed through ToUpside so it is compared
                // against the matching orientation.
                bool isPortrait = fullFrame.Height > fullFrame.Width;
                CoreGraphics.CGSize target = imageQuality.ToDesktopSize();
                if (isPortrait)
                {
                    target = target.ToUpside();
                }
                // Example: a 2560x1600 frame with a 1920x1080 target is larger on both sides and
                // the target is wider than tall, so width becomes 1920 and height becomes 1920 ×
                // 0.625 = 1200.
                if (target.Width < fullFrame.Width && target.Height < fullFrame.Height)
                {
                    if (target.Width > target.Height)
                    {
                        width = (int)target.Width;
                        height = (int)(width * (fullFrame.Height / fullFrame.Width));
                    }
                    else
                    {
                        height = (int)target.Height;
                        width = (int)(height * (fullFrame.Width / fullFrame.Height));
                    }
                }
                else if (target.Width < fullFrame.Width)
                {
                    width = (int)target.Width;
                    height = (int)(width * (fullFrame.Height / fullFrame.Width));
                }
                else if (target.Height < fullFrame.Height)
                {
                    height = (int)target.Height;
                    width = (int)(height * (fullFrame.Width / fullFrame.Height));
                }
            }
            // The int casts above truncate, so the result is always whole pixels.
            return new CoreGraphics.CGSize((float)width, (float)height);
        }

        /// <summary>
        /// 是否已经运行，用于处理connect未完成就掉线的情况
        /// </summary>
        public bool IsStarted { get { return _isStarted; } }


        /// <summary>
        /// Opening the speaker also turns on audio monitoring, while closing it leaves
        /// UseAudioMonitor as it was; the native call receives 1 for open and 0 for closed.
        /// </summary>
        public void SetSpeaker(bool isOpen)
        {
            try
            {
                _device.MirrorObject.AllowsSpeaker = isOpen;
                if (isOpen && _device != null)
                    _device.MirrorObject.UseAudioMonitor = true;
                LibStreamDll.DoSetAudioPlayout(_device.TargetID, isOpen ? 1 : 0);
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "AirRTCDaemon.SetSpeaker");

            }
        }
        /// <summary>
        /// The native call receives 1 when the microphone is allowed and 0 otherwise; any exception
        /// is logged and not rethrown.
        /// </summary>
        public void SetMicrophone(bool isOpen)
        {
            try
            {
                _device.MirrorObject.AllowsMicrophone = isOpen;
                LibStreamDll.DoSetMicrophoneMute(_device.TargetID, isOpen ? 1 : 0);
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "AirRTCDaemon.SetMicrophone");
            }
        }
        /// <summary>
        /// Runs on the background thread started by LinkWebRTC; screenId is sent as first_screen,
        /// and its default of 0 is used by that caller.
        /// </summary>
        private void StartWebRTC(string aesKey, string mqttJson, float width = 1920, float height = 1080, int fps = 20, int screenId = 0)
        {
            try
            {
                // Set first, so IsStarted reads true even if the connection drops before it
                // completes.
                _isStarted = true;
                // A new log file name is formed for each day the session is started.
                string logPath = System.IO.Path.Combine(Folder.LogsFolder, string.Format("streaming.log.{0}.txt", DateTime.Now.ToString("yyyyMMdd")));
                var json = new JObject();
                json.Add("target", _device.TargetID);
                json.Add("IsDaemon", true);
                json.Add("CaptureStream", 3);
                json.Add("DeviceType", 64);
                json.Add("MirrorMode", 26);
                json.Add("levelSeverity", 0);
                json.Add("LogPath", logPath);
                json.Add("aesKey", aesKey);
                json.Add("width", width);
                json.Add("height", height);
                json.Add("fps", fps);
                json.Add("audiocapture", false); //macos内录声卡
                json.Add("first_screen", screenId);
                string jsonstr = json.ToString(Newtonsoft.Json.Formatting.None);
                // These delegates are assigned before the structure is marshalled, because the
                // unmanaged copy made below is what native code receives; the renderer and
                // display-device slots are left null.
                _work.onDataBinaryMessage = OnDataBinaryMessage;
                _work.onFailture = OnFailture;
                _work.onStatsComplete = OnStatsComplete;
                _work.onIceConnectionChange = OnCandidateConnectedStatedChanged;
                _work.onScreenCapturer = OnScreenCapturer;
                _work.onScreenRenderer = null;
                _work.OnDisplayDevices = null;//当前屏幕信息
                // Copies _work into a newly allocated unmanaged block whose pointer is handed to
                // the native daemon.
                var structSize = Marshal.SizeOf(_work);
                var ptrWork = Marshal.AllocHGlobal(structSize);
                Marshal.StructureToPtr(_work, ptrWork, false);
                DoWebRTC(jsonstr, mqttJson, ptrWork);
            }
            catch (Exception ex)
            {
                // Resets the flag so IsStarted reports false when the start itself fails.
                _isStarted = false;
                Log.Warning(ex, "AirRTCDaemon.StartWebRTC");
            }
        }

        private void OnDisplayDevices(string target, int totalDevices, IntPtr alldevices)
        {

        }

        private void DoWebRTC(string topicJsons, String mqttJsons, IntPtr ptrWork)
        {
            // Also passes this process's id alongside the target, the JSON configuration and the
            // callback pointer.
            LibStreamDll.DoDaemon(this._device.TargetID, topicJsons, mqttJsons, ptrWork, Common.GetCurrentApplicationPid());

        }
        private void OnDataBinaryMessage(string target, IntPtr message, int length)
        {

        }
        private void OnFailture(string target, int errcode, string errmsg)
        {
        }
        private void OnStatsComplete(string target, IntPtr report, int length)
        {

        }
        private static void OnScreenRenderer(string target, int screen_index, IntPtr screenBuffer, int width, int height)
        {
        }
        /// <summary>
        /// Acts only when there is a screen index, a non-empty list and has_image equal to 0; it
        /// then stores the matching screen id and raises StartScreenCapture.
        /// </summary>
        private void OnScreenCapturer(string target, int current_screen_index, string screen_lists, int has_image)
        {
            try
            {
                if (_device == null || _isStopped) return;
                if (_device != null && has_image == 0 && current_screen_index != -1 && screen_lists.Length > 0)
                {

                    Log.Debug("OnScreenCapturer->target={0},screen_lists={1},current_screen_index={2},has_image={3},Status={4}", target, screen_lists, current_screen_index, has_image, _device == null ? "null" : _device.MirrorObject.Status.ToString());
                    //"Screen0|1&&Screen1|2"; Screen{0}|{Screen Index}&&Screen{0}|{Screen Index}
                    int screen_handle = 0;
                    screen_lists = screen_lists.Replace("Screen", "");
                    // Example: "Screen0|1&&Screen1|2" becomes "0|1&&1|2" and then
                    // ["0","1","1","2"], read as (index, id) pairs; with current_screen_index 1
                    // the id is 2.
                    string[] screens = screen_lists.Split(new string[] { "&&", "|" }, StringSplitOptions.RemoveEmptyEntries);
                    for (int i = 0; i < screens.Length; i += 2)
                    {
                        int index = screens[i].ToInt32();
                        int id = screens[i + 1].ToInt32();
                        if (index == current_screen_index)
                        {
                            screen_handle = id;
                            _device.MirrorObject.CurrentScreen = screen_handle;
                            break;
                        }
                    }
                    // Raised even when no pair matches, in which case CurrentScreen keeps its
                    // previous value.
                    AirSocket.Shares.OnCallBack(AirMsgType.StartScreenCapture, _device, "AirRTCDaemon.OnScreenCapturer");
                }
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "OnScreenCapturer");
            }
        }
        private void OnCandidateConnectedStatedChanged(string target, int state)
        {
            try
            {
                if (_device == null || _isStopped) return;
                // Only Connected, Failed, Disconnected and Closed are handled; any other state
                // passes through the switch without a report.
                IceConnectionState value = (IceConnectionState)state;
                string fromString = "AirRTCDaemon.OnCandidateConnectedStatedChanged." + value.ToString();
                AirSocket ws = AirSocket.Shares;
                switch (value)
                {
                    case IceConnectionState.kIceConnectionConnected:
                        if (!_iceConnected)
                        {
                            _iceConnected = true;
                            AirSocket.Shares.OnCallBack(AirMsgType.RtcIceConnected, _device, fromString);
                        }
                        break;
                    case IceConnectionState.kIceConnectionFailed:
                    case IceConnectionState.kIceConnectionDisconnected:
                    case IceConnectionState.kIceConnectionClosed:
                        {
                            // A drop after a successful connection is reported as a disconnect,
                            // split by whether the network is reachable; a failure before any
                            // connection is reported as a connect failure.
                            if (_iceConnected)
                            {
                                _iceConnected = false;
                                if (SCNetworkReachability.Shares.NetworkIsConnected)
                                    ws.OnCallBack(AirMsgType.RtcIceDisconnected, _device, fromString);
                                else
                                    ws.OnCallBack(AirMsgType.RtcDisconnectedByNetwork, _device, fromString);
                            }
                            else
                            {
                                ws.OnCallBack(AirMsgType.RtcIceConnectFail, _device, fromString);
                            }
                        }
                        break;
                }
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "AirRTCDaemon.OnCandidateConnectedStatedChanged");
            }
        }
    }
}
