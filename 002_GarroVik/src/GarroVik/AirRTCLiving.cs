/*
 * Drives a live streaming session for a selected AirDevice through the native LibStreamDll and
 * turns the library's callbacks into app messages. LinkLivingRTC records the device, clears the
 * stop flag and resets m_ResetEvent, then on a worker thread builds a JSON config, marshals a
 * struct of callback delegates and starts the native stream, and that thread blocks until Stop
 * sets the event. Stop flips the flags, releases the waiting thread and disposes the native
 * session after a short pause, inline or on another thread. The callbacks share _selectDevice,
 * m_Stoped and m_Connected and ignore events once the session is stopped or has no device. They
 * report ICE state over AirSocket, update the mirror's current screen and forward SDP offers.
 * SetCurrentScreen chooses a capture size from the configured desktop quality and frame rate.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;

using CoreGraphics;

using Newtonsoft.Json.Linq;

namespace GarroVik
{
    public class AirRTCLiving
    {
        #region 变量

        private static AirRTCLiving sm_shared = null;
        private static object syncRoot = new Object();

        /// <summary>
        /// Creates the single instance lazily; the second null check inside the lock stops two
        /// threads that both saw null on first access from each creating an instance.
        /// </summary>
        public static AirRTCLiving Shares
        {
            get
            {
                if (sm_shared == null)
                {
                    lock (syncRoot)
                    {
                        if (sm_shared == null)
                            sm_shared = new AirRTCLiving();
                    }
                }
                return sm_shared;
            }
        }

        /// <summary>
        /// Device of the current session, set by LinkLivingRTC and not cleared in this class. Stop
        /// with an empty target, AddCandidate, ReplyAnswer, SetSpeaker and SetMicrophone
        /// dereference it, so they need a device to have been linked.
        /// </summary>
        private AirDevice _selectDevice = null;

        /// <summary>
        /// m_Stoped makes a repeated Stop a no-op and silences callbacks; m_Connected records
        /// whether ICE reached the connected state, which decides between a disconnect and a
        /// connect-failure message; m_Started is exposed through IsStarted.
        /// </summary>
        private bool m_Stoped = false;
        private bool m_Connected = false;
        private bool m_Started = false;
        /// <summary>
        /// Gate for the worker thread in DoStreamRTC: LinkLivingRTC resets it and Stop sets it.
        /// </summary>
        private ManualResetEvent m_ResetEvent = new ManualResetEvent(false);
        /// <summary>
        /// Callback table handed to native code; because it lives in a field, its delegates stay
        /// referenced by this instance until DisposeStreamDelegate clears them.
        /// </summary>
        private LivingStructs observerStructs;
        #endregion

        public AirRTCLiving()
        {
            m_ResetEvent = new ManualResetEvent(false);
        }

        #region Send

        public void Stop(string target, bool inThread = true)
        {
            if (m_Stoped)
                return;

            // With no target given, the selected device's ID is disposed instead.
            if (target.IsEmpty())
                target = _selectDevice.TargetID;

            m_Stoped = true;
            m_Started = false;
            m_Connected = false;
            // The event is set before DoStop runs, so the link thread blocked in DoStreamRTC
            // returns without waiting out the 500 ms pause.
            m_ResetEvent.Set();
            // When inThread is true, disposal runs on the "mirror_Thread" worker, so the caller
            // does not wait for the pause or the native dispose.
            if (inThread)
            {
                ThreadManager.Shares.Start("mirror_Thread", () =>
                {
                    DoStop(target);
                });
            }
            else
            {
                DoStop(target);
            }
        }

        public void AddCandidate(string candidates)
        {
            LibStreamDll.DoIceCandidates(_selectDevice.TargetID, candidates);
        }

        public void ReplyAnswer(string ans_sdp)
        {
            LibStreamDll.DoOfferReply(_selectDevice.TargetID, ans_sdp);
        }

        #endregion

        public bool IsStarted { get { return m_Started; } }

        #region LivingRTC

        /// <summary>
        /// The flags are set and the event reset before the worker starts, so DoStreamRTC sees
        /// m_Stoped false and blocks on a non-signaled event. The session always starts at
        /// 1920x1080.
        /// </summary>
        public void LinkLivingRTC(AirDevice device)
        {
            this._selectDevice = device;
            m_Stoped = false;
            m_Started = true;
            m_Connected = false;
            m_ResetEvent.Reset();
            ThreadManager.Shares.Start($"LinkLivingRTC", () =>
            {
                RalationStreamPid(_selectDevice.TargetID, 1920, 1080);
            });
        }

        /// <summary>
        /// When opening, the audio monitor is also enabled; the native playout call gets 1 for open
        /// and 0 for closed. Any exception is logged as a warning and not rethrown.
        /// </summary>
        public void SetSpeaker(bool isOpen)
        {
            try
            {
                _selectDevice.MirrorObject.AllowsSpeaker = isOpen;
                if (isOpen && _selectDevice != null)
                    _selectDevice.MirrorObject.UseAudioMonitor = true;
                LibStreamDll.DoSetAudioPlayout(_selectDevice.TargetID, isOpen ? 1 : 0);
            }
            catch (Exception ex)
            {
                Log.Warning(ex, nameof(SetSpeaker));
            }
        }

        public void SetMicrophone(bool isOpen)
        {
            try
            {
                _selectDevice.MirrorObject.AllowsMicrophone = isOpen;
                // isOpen is passed to the native call as 1 or 0; errors are logged and not
                // rethrown.
                LibStreamDll.DoSetMicrophoneMute(_selectDevice.TargetID, isOpen ? 1 : 0);
            }
            catch (Exception ex)
            {
                Log.Warning(ex, nameof(SetMicrophone));
            }
        }

        public void BroadCast(string deviceId, bool enabled)
        {
            if (deviceId.IsEmpty() || _selectDevice == null)
                return;
            // Only requests for the selected device are forwarded; other IDs are ignored.
            if (_selectDevice.TargetID.Compare(deviceId))
            {
                LibStreamDll.BroadCast(deviceId, enabled);
            }
        }

        public void SetCurrentScreen(string deviceId, int screenId, int displayId)
        {
            if (deviceId.IsEmpty() || _selectDevice == null)
                return;
            if (_selectDevice.TargetID.Compare(deviceId))
            {
                ImageQualityEnum quality = (ImageQualityEnum)AirConfig.Shares.ImageQualityDesktop;
                // The screen is looked up by displayId first; if that yields null, screenId
                // indexes NSScreen.Screens instead.
                AppKit.NSScreen screen = ScreenCaptureHelper.GetScreen(displayId) ?? AppKit.NSScreen.Screens[screenId];

                CGSize size = CalcDesktopSize(screen, quality);

                int desktopfps = AirConfig.Shares.ImageFpsDesktop;
                LibStreamDll.CastScreenSource(_selectDevice.TargetID, screenId, (int)size.Width, (int)size.Height, desktopfps);
            }
        }
        /// <summary>
        /// Default quality keeps the native size. Otherwise the quality size, passed through
        /// ToUpside when the screen is taller than wide, caps one axis and the other follows the
        /// native aspect ratio. Example: native 1600x1200 with a 1920x1080 quality size, where only
        /// the height is smaller, gives height 1080 and width 1080*1600/1200 = 1440. If neither
        /// axis is smaller, the native size is kept.
        /// </summary>
        private CGSize CalcDesktopSize(AppKit.NSScreen screen, ImageQualityEnum quality)
        {
            var nativeSize = screen.Frame;
            int width = (int)nativeSize.Width;
            int height = (int)nativeSize.Height;
            if (quality != ImageQualityEnum.Default)
            {
                bool isSetupSideways = nativeSize.Height > nativeSize.Width;
                var quaSize = ((ImageQualityEnum)quality).ToDesktopSize();
                if (isSetupSideways)
                    quaSize = quaSize.ToUpside();

                // When both axes exceed the quality size, the longer quality side is used; native
                // 2560x1440 with 1920x1080 gives width 1920 and height 1920*1440/2560 = 1080.
                if (quaSize.Width < nativeSize.Width && quaSize.Height < nativeSize.Height)
                {
                    if (quaSize.Width > quaSize.Height)
                    {
                        width = (int)quaSize.Width;
                        height = (int)((nfloat)width * (nativeSize.Height / nativeSize.Width));
                    }
                    else
                    {
                        height = (int)quaSize.Height;
                        width = (int)((nfloat)height * (nativeSize.Width / nativeSize.Height));
                    }
                }
                else if (quaSize.Width < nativeSize.Width)
                {
                    width = (int)quaSize.Width;
                    height = (int)((nfloat)width * (nativeSize.Height / nativeSize.Width));
                }
                else if (quaSize.Height < nativeSize.Height)
                {
                    height = (int)quaSize.Height;
                    width = (int)((nfloat)height * (nativeSize.Width / nativeSize.Height));
                }
            }
            return new CGSize(width, height);
        }

        #endregion

        #region StreamRTC
        private void DoStop(string target)
        {
            try
            {
                // SpinUntil with a condition that stays false simply waits the full 500 ms before
                // disposing the native session.
                SpinWait.SpinUntil(() => false, 500);
                LibStreamDll.DoDispose(target);
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "mirror_Thread");
            }
            finally
            {
                // A session started meanwhile keeps its callbacks.
                if (m_Stoped)
                    DisposeStreamDelegate();
            }
        }

        /// <summary>
        /// Drops every handler from the callback struct so it no longer references this instance's
        /// methods.
        /// </summary>
        private void DisposeStreamDelegate()
        {
            observerStructs.onDataBinaryMessage = null;
            observerStructs.onFailture = null;
            observerStructs.onStatsComplete = null;
            observerStructs.onIceConnectionChange = null;
            observerStructs.onScreenCapturer = null;
            observerStructs.onLiverStreaming = null;
        }

        /// <summary>
        /// pipe连接，跟踪应用程序的PID
        /// </summary>
        private void RalationStreamPid(string deviceId, float width = 1920, float height = 1080)
        {
            // Builds the connect config. The log file name takes the current time in the
            // Res.Date.Output2 format, and the ICE and SDP fields start out empty.
            JObject rtcObject = new JObject();
            rtcObject.Add("deviceId", deviceId);
            rtcObject.Add("logPath", Path.Combine(SeldeVia.Folder.LogsFolder, $"{DateTime.Now.ToString(Res.Date.Output2)}_client.log"));
            rtcObject.Add("deviceType", 3);
            rtcObject.Add("width", (int)width);
            rtcObject.Add("height", (int)height);
            rtcObject.Add("freq", 20);
            rtcObject.Add("enableHardwareH264Codec", false);
            rtcObject.Add("isLive", true);
            rtcObject.Add("scaleFactor", 0);
            rtcObject.Add("iceCandidates", "");
            rtcObject.Add("iceServers", "");
            rtcObject.Add("sdp", "");
            string configJSON = rtcObject.ToString(Newtonsoft.Json.Formatting.None);

            observerStructs.onDataBinaryMessage = OnDataBinaryMessage;
            observerStructs.onFailture = OnFailture;
            observerStructs.onStatsComplete = OnStatsComplete;
            observerStructs.onIceConnectionChange = OnIceConnectionChange;
            observerStructs.onScreenCapturer = OnScreenCapturer;
            observerStructs.onLiverStreaming = OnLiverStreaming;
            // Unmanaged memory sized for the struct receives a marshaled copy of it, delegates
            // included, and that pointer is what the native library gets.
            IntPtr observerPtr = Marshal.AllocHGlobal(Marshal.SizeOf(observerStructs));
            Marshal.StructureToPtr(observerStructs, observerPtr, false);

            Log.Debug("<-Connect(json) = ", deviceId, configJSON);
            DoStreamRTC(deviceId, configJSON, observerPtr);
        }

        private void DoStreamRTC(string deviceId, string configJSON, IntPtr observerPtr)
        {
            // Skips starting the stream if Stop ran before this worker thread got here.
            if (!m_Stoped)
            {
                LibStreamDll.DoLivestream(deviceId, configJSON, observerPtr, SeldeVia.Common.GetCurrentApplicationPid());
                // LinkLivingRTC resets the event and Stop sets it, so this thread waits here until
                // the session is stopped.
                m_ResetEvent.WaitOne();
            }
        }

        /// <summary>
        /// OnDataBinaryMessage
        /// </summary>
        private void OnDataBinaryMessage(string deviceId, IntPtr messgae, int length)
        {
        }

        /// <summary>
        /// OnFailture
        /// </summary>
        private void OnFailture(String deviceId, int what, String functionName)
        {
        }

        /// <summary>
        /// OnStatsComplete
        /// </summary>
        private void OnStatsComplete(string deviceId, IntPtr stats, int length)
        {
        }

        /// <summary>
        /// OnIceConnectionChange
        /// </summary>
        private void OnIceConnectionChange(string deviceId, int newState)
        {
            // Events arriving after Stop, or with no device selected, are dropped.
            if (_selectDevice == null || m_Stoped) return;

            try
            {
                if (_selectDevice?.TargetID.Compare(deviceId) == true)
                {
                    var rtcState = (IceConnectionState)newState;
                    var extState = $"Rtc.{rtcState.ToString()}";

                    // socket and AirSocket.Shares are the same object, so every branch reports
                    // through one socket.
                    var socket = AirSocket.Shares;
                    switch (rtcState)
                    {
                        case IceConnectionState.kIceConnectionConnected:
                            // Connected is reported once; later connected events send nothing
                            // until a disconnect clears m_Connected.
                            if (!m_Connected)
                            {
                                m_Connected = true;
                                AirSocket.Shares.OnCallBack(AirMsgType.RtcIceConnected, _selectDevice, extState);
                            }
                            break;
                        case IceConnectionState.kIceConnectionDisconnected:
                        case IceConnectionState.kIceConnectionFailed:
                        case IceConnectionState.kIceConnectionClosed:
                            // A drop after a successful connection is reported as a disconnect,
                            // split by whether the network is reachable. A failure before any
                            // connection reports RtcIceConnectFail, and it does so again each time
                            // such an event arrives.
                            if (m_Connected)
                            {
                                m_Connected = false;
                                if (SeldeVia.SCNetworkReachability.Shares.NetworkIsConnected)
                                    socket.OnCallBack(AirMsgType.RtcIceDisconnected, _selectDevice, extState);
                                else
                                    socket.OnCallBack(AirMsgType.RtcDisconnectedByNetwork, _selectDevice, extState);
                            }
                            else
                            {
                                socket.OnCallBack(AirMsgType.RtcIceConnectFail, _selectDevice, extState);
                            }
                            break;
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Warning(ex, nameof(OnIceConnectionChange));
            }
        }

        /// <summary>
        /// OnScreenCapturer
        /// </summary>
        private void OnScreenCapturer(string deviceId, int displayId, string capturerInfo, int err)
        {
            if (_selectDevice == null || m_Stoped) return;

            try
            {
                if (err == 0)//success
                {
                    // Parsing runs only on success (err 0), with a real display ID and non-empty
                    // info.
                    if (displayId != -1 && capturerInfo.Length > 0)
                    {
                        Log.Debug("(-) OnScreenCapturer ", deviceId, ", <", capturerInfo, "> ", displayId, ", ", err, ", ", _selectDevice == null ? Res.String.None : _selectDevice.MirrorObject.Status.ToString());

                        int screenId = 0;
                        // After "DisplayId" is removed and the string is split on braces, the
                        // pieces alternate display ID and screen ID. For example,
                        // "{DisplayId5}{0}{DisplayId7}{1}" becomes 5,0,7,1, and displayId 7
                        // selects screen 1. If the pieces come in an odd count, strArray[i + 1]
                        // throws, and the catch logs it.
                        capturerInfo = capturerInfo.Replace("DisplayId", "");
                        var strArray = capturerInfo.Split(new string[] { "{", "}" }, StringSplitOptions.RemoveEmptyEntries);
                        for (int i = 0; i < strArray.Length; i += 2)
                        {
                            var disId = strArray[i].ToInt32();
                            var scrId = strArray[i + 1].ToInt32();
                            if (disId == displayId)
                            {
                                screenId = scrId;
                                _selectDevice.MirrorObject.CurrentScreen = screenId;
                                break;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Warning(ex, nameof(OnScreenCapturer));
            }
        }

        /// <summary>
        /// OnLiverStreaming
        /// </summary>
        private void OnLiverStreaming(string deviceId, string sdp)
        {
            // The offer goes straight over the pipe socket when it is alive; otherwise it is kept
            // in LivingStream.SdpOffer. Unlike the other callbacks, this one does not check
            // m_Stoped.
            if (_selectDevice?.TargetID.Compare(deviceId) == true)
            {
                if (_selectDevice.PipeWebSocket.IsAlive)
                {
                    _selectDevice.PipeWebSocket.SendLiving(sdp);
                }
                else
                {
                    _selectDevice.LivingStream.SdpOffer = sdp;
                }
            }
        }
        #endregion
    }
}
