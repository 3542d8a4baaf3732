/*
 * Runs one livestream session for one AirDevice through the native LibStreamDll library.
 * LinkLivingRTC stores the device, resets the shared flags and the wait event, and starts a worker
 * thread. That thread builds a JSON config, copies a struct of callbacks into unmanaged memory,
 * calls DoLivestream and then blocks until Stop releases it. The native side reports back through
 * those callbacks. An offer SDP is passed on to the device, ICE state changes become AirSocket
 * messages, and screen lists update the device's current screen. ReplyAnswer and AddCandidate send
 * the remote side's replies back, keyed by the device's TargetID. Stop flags the session and
 * disposes it on a separate thread.
 */
using System;
using Serilog;
using SeldeVia;
using CoreAnimation;
using CoreGraphics;
using AppKit;
using Foundation;
using System.Threading;
using System.Runtime.InteropServices;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace GarroVik
{
	public class AirRTCLiving
	{
		/// <summary>
		/// Managed copy of the callback struct. LivingWebRTC fills its delegate fields before
		/// marshalling it, and releaseCallback clears them. While the fields hold the delegates,
		/// managed code keeps a reference to each one.
		/// </summary>
		LivingStructs _living_work;
		static AirRTCLiving _instance;
		AirDevice _device;
		/// <summary>
		/// Keeps the LivingWebRTC worker thread blocked inside DoWebRTC after DoLivestream returns.
		/// It is reset when a session starts and set by Stop, which lets that thread finish.
		/// </summary>
		ManualResetEvent _manuEvent = new ManualResetEvent(false);

		/// <summary>
		/// _isStopped makes Stop run only once per session, and the ICE and screen callbacks use it
		/// to drop events that arrive after Stop. _iceConnected decides which message
		/// OnIceConnectionChange sends. _isStarted is exposed through IsStarted.
		/// </summary>
		bool _isStopped = false, _iceConnected = false, _isStarted = false;
		/// <summary>
		/// Creates one shared instance on first access. The constructor is public, so callers can
		/// still create separate instances.
		/// </summary>
		public static AirRTCLiving Shares
		{
			get
			{
				if (_instance == null)
				{
					lock (_locker)
					{
						_instance = new AirRTCLiving();
					}
				}
				return _instance;
			}
		}

		static object _locker = new object();

		public AirRTCLiving()
		{

		}

		/// <summary>
		/// Stop has an effect only once until LinkLivingRTC clears _isStopped again. An empty
		/// target falls back to the current device's TargetID. Setting the event lets the worker
		/// thread leave DoWebRTC, and the native disposal then runs on its own "StopLiving" thread,
		/// so the caller does not wait for it.
		/// </summary>
		public void Stop(string target)
		{
			if (_isStopped)
				return;
			if (target.IsEmpty())
				target = _device.TargetID;
			_isStopped = true;
			_isStarted = false;
			_iceConnected = false;
			_manuEvent.Set();
			ThreadManager.Shares.Start("StopLiving", () => StopLiving(target), priority: System.Threading.ThreadPriority.Normal);

		}

		/// <summary>
		/// Passes the candidate string unchanged to the native session of the current device.
		/// </summary>
		public void AddCandidate(string candidates)
		{
			LibStreamDll.DoIceCandidates(_device.TargetID,candidates);
		}

		/// <summary>
		/// Hands the remote answer SDP to the native session. It is the reply to the offer that
		/// OnLivingStream forwarded.
		/// </summary>
		public void ReplyAnswer(string ans_sdp)
		{
			LibStreamDll.DoOfferReply(_device.TargetID, ans_sdp);
		}
		/// <summary>
        /// 投屏线程是否正常运行
        /// </summary>
		public bool IsStarted
		{
			get { return _isStarted; }
		}

		/// <summary>
		/// The flags and the event are reset before the worker starts. If the event were not reset,
		/// a set left over from an earlier Stop would let DoWebRTC return at once.
		/// </summary>
		public void LinkLivingRTC(AirDevice device)
		{
			_device = device;
			_isStopped = false;
			_isStarted = true;
			_iceConnected = false;
			_manuEvent.Reset();
			ThreadManager.Shares.Start("LivingWebRTC", () => LivingWebRTC(_device.TargetID), priority: System.Threading.ThreadPriority.Normal);
		}

		/// <summary>
		/// Turning the speaker on also sets UseAudioMonitor. Turning it off leaves that setting as
		/// it was. The native playout flag is 1 for on and 0 for off, and any exception is logged
		/// instead of thrown.
		/// </summary>
		public void SetSpeaker(bool isOpen)
		{
			try {
				_device.MirrorObject.AllowsSpeaker = isOpen;
				if (isOpen && _device != null)
				{
					_device.MirrorObject.UseAudioMonitor = true;
				}
				LibStreamDll.DoSetAudioPlayout(_device.TargetID, isOpen ? 1 : 0);
			} catch (Exception e) {
				Log.Warning(e, "AirRTCDaemon.SetSpeaker");
			}

		}
		/// <summary>
		/// Stores the choice on the mirror object and passes isOpen to the native call as 1 or 0.
		/// Exceptions are logged.
		/// </summary>
		public void SetMicrophone(bool isOpen)
		{
			try
			{
				_device.MirrorObject.AllowsMicrophone = isOpen;
				LibStreamDll.DoSetMicrophoneMute(_device.TargetID, isOpen ? 1 : 0);
			}
			catch (Exception e)
			{
				Log.Warning(e, "AirRTCDaemon.SetMicrophone");
			}
		}

		/// <summary>
		/// The broadcast flag is forwarded only when deviceId matches the current device's
		/// TargetID. A call for any other id, or before any session was linked, does nothing.
		/// </summary>
		public void BroadCast(string deviceId, bool enabled)
		{
			if (deviceId.IsEmpty() || _device == null)
				return;
			if (_device.TargetID.Compare(deviceId))
				LibStreamDll.BroadCast(deviceId, enabled);
		}
		/// <summary>
		/// 屏幕选择
		/// </summary>
		/// <param name="deviceId"></param>
		/// <param name="screenId"></param>
		/// <param name="displayId"></param>
		public void SetCurrentScreen(string deviceId, int screenId, int displayId)
		{
			if (deviceId.IsEmpty() || _device == null)
				return;
			if (_device.TargetID.Compare(deviceId))
			{
				// The desktop quality setting is cast to ImageQualityEnum, and the screen is
				// looked up by displayId first. If that gives null, NSScreen.Screens[screenId] is
				// used instead. The capture size then comes from getScreenFrameSize, and the frame
				// rate from the desktop fps setting.
				ImageQualityEnum imageQuality = (ImageQualityEnum)AirConfig.Shares.ImageQualityDesktop;
				//根据displayid 获取设备
				var screen = NSObject_Extension.GetScreen(displayId) ?? NSScreen.Screens[screenId];
				var size = getScreenFrameSize(screen, imageQuality);
				int fps = AirConfig.Shares.ImageFpsDesktop;
				LibStreamDll.CastScreenSource(_device.TargetID, screenId, (int)size.Width, (int)size.Height, fps);

			}
		}

		/// <summary>
		/// With Default quality the screen's own frame size is returned. Otherwise the quality's
		/// desktop size is the limit, flipped by ToUpside on portrait screens. The result keeps the
		/// screen's aspect ratio. For example, a 2560x1440 screen with a 1920x1080 limit gives
		/// w=1920 and h=1920*1440/2560=1080. If the limit is not smaller in either dimension, the
		/// frame size is kept.
		/// </summary>
		CGSize getScreenFrameSize(NSScreen screen, ImageQualityEnum imageQuality)
		{
			CGRect frame = screen.Frame;
			int w = (int)frame.Width;
			int h = (int)frame.Height;
			if (imageQuality != ImageQualityEnum.Default)
			{
				bool isLongPic = frame.Height > frame.Width;
				CGSize size = imageQuality.ToDesktopSize();
				if (isLongPic)
				{
					size = size.ToUpside();
				}
				// The limit is smaller in both dimensions. The longer side of the limit is fixed,
				// and the other side follows from the screen's ratio.
				if (size.Width < frame.Width && size.Height < frame.Height)
				{
					if (size.Width > size.Height)
					{
						w = (int)size.Width;
						h = (int)((nfloat)w * (frame.Height / frame.Width));
					}
					else
					{
						h = (int)size.Height;
						w = (int)((nfloat)h * (frame.Width / frame.Height));
					}
				}
				else if (size.Width < frame.Width)
				{
					// Only the width exceeds the limit, so the width is clamped and the height is
					// scaled by the frame's height-to-width ratio.
					w = (int)size.Width;
					h = (int)((nfloat)w * (frame.Height / frame.Width));
				}
				else if (size.Height < frame.Height)
				{
					// Only the height exceeds the limit, so the height is clamped and the width is
					// scaled to match.
					h = (int)size.Height;
					w = (int)((nfloat)h * (frame.Width / frame.Height));
				}
			}
			return new CGSize(w, h);
		}
		/// <summary>
		/// The predicate never becomes true, so SpinUntil works as a fixed wait of about 500 ms
		/// before the native session is disposed.
		/// </summary>
		void StopLiving(string target)
		{
			try
			{
				SpinWait.SpinUntil(() => false, 500);
				LibStreamDll.DoDispose(target);
			}
			catch (Exception e)
			{
				Log.Warning(e, "StopLiving");
			}
			finally
			{
				// The callbacks are cleared even if disposal throws, unless a new session has
				// started meanwhile. This clears only the managed
				// struct; the copy already marshalled to unmanaged memory keeps the old pointers.
				if (_isStopped)
					releaseCallback();
			}
		}

		/// <summary>
		/// Clears every delegate in the managed struct, so the managed copy no longer references
		/// them.
		/// </summary>
		void releaseCallback()
		{
			_living_work.onDataBinaryMessage = null;
			_living_work.onFailture = null;
			_living_work.onStatsComplete = null;
			_living_work.onIceConnectionChange = null;
			_living_work.onScreenCapturer = null;
			_living_work.onLiverStreaming = null;
		}

        /// <summary>
        /// Builds the compact JSON config that DoLivestream receives. The log path is a daily file
        /// in the logs folder, and width and height default to 1920x1080. The fps is fixed at 20,
        /// broadcast is on, and the TURN fields are empty strings.
        /// </summary>
        void LivingWebRTC(string target, float width = 1920, float height = 1080)
        {
            JObject offer_json = new JObject();
            offer_json.Add("target", target);
            offer_json.Add("log_path", System.IO.Path.Combine(Folder.LogsFolder, string.Format("liver.log.{0}.txt", DateTime.Now.ToString("yyyyMMdd"))));
            offer_json.Add("living_type", 3);
            offer_json.Add("width", (int)width);
            offer_json.Add("height", (int)height);
            offer_json.Add("fps", 20);
            offer_json.Add("liveraudio", false);
            offer_json.Add("broadcast", true);
            offer_json.Add("cast_screen", 0);
            offer_json.Add("turn_usr", "");
            offer_json.Add("turn_pwd", "");
            offer_json.Add("turn_uri", "");
            string livingJson = offer_json.ToString(Formatting.None);

            _living_work.onDataBinaryMessage = OnDataBinaryMessage;
            _living_work.onFailture = OnFailture;
            _living_work.onStatsComplete = OnStatsComplete;
            _living_work.onIceConnectionChange = OnIceConnectionChange;
            _living_work.onScreenCapturer = OnScreenCapturer;
            _living_work.onLiverStreaming = OnLivingStream;
            // StructureToPtr copies the struct into a block sized by Marshal.SizeOf, and that
            // block carries a function pointer for each delegate. The block's address is what
            // DoLivestream receives.
            IntPtr workStream = Marshal.AllocHGlobal(Marshal.SizeOf<LivingStructs>(_living_work));
            Marshal.StructureToPtr(_living_work, workStream, false);
            Log.Debug("LivingWebRTC->{0},{1}", target, livingJson);
            DoWebRTC(target, livingJson, workStream);
        }

        /// <summary>
        /// If Stop ran before this worker got here, DoLivestream is never called. Otherwise the
        /// thread stays blocked after DoLivestream returns.
        /// </summary>
        void DoWebRTC(string target, string livingJson, IntPtr workStream)
        {
            if (!_isStopped)
            {

                LibStreamDll.DoLivestream(target, livingJson, workStream, Common.GetCurrentApplicationPid());
                _manuEvent.WaitOne();
            }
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

        /// <summary>
        /// Only the current device's target is handled. Connected is reported once, until a drop
        /// clears _iceConnected. For Disconnected, Closed or None, a session that had connected
        /// reports RtcIceDisconnected when the network is reachable and RtcDisconnectedByNetwork
        /// when it is not. A session that never connected reports RtcIceConnectFail. Other states
        /// are only logged.
        /// </summary>
        private void OnIceConnectionChange(string target, int state)
        {
            if (_device == null || _isStopped)
                return;
            try
            {
                if (_device?.TargetID.Compare(target) == true)
                {
                    IceConnectionState connectState = (IceConnectionState)state;
                    string connectStateStr = "AirRTCLiving.OnIceConnectionChange." + connectState.ToString();

                    var airSocket = AirSocket.Shares;

                    switch (connectState)
                    {
                        case IceConnectionState.kIceConnectionConnected://webrtc ice connect
                            if (!_iceConnected)
                            {
                                _iceConnected = true;
                                AirSocket.Shares.OnCallBack(AirMsgType.RtcIceConnected, _device, connectStateStr);
                            }
                            break;
                        case IceConnectionState.kIceConnectionDisconnected:
                        case IceConnectionState.kIceConnectionClosed:
                        case IceConnectionState.kIceConnectionNone:
                            if (_iceConnected)
                            {
                                _iceConnected = false;
                                if (SCNetworkReachability.Shares.NetworkIsConnected)
                                {
                                    airSocket.OnCallBack(AirMsgType.RtcIceDisconnected, _device, connectStateStr);
                                }
                                else
                                {
                                    airSocket.OnCallBack(AirMsgType.RtcDisconnectedByNetwork, _device, connectStateStr);
                                }
                            }
                            else
                            {
                                airSocket.OnCallBack(AirMsgType.RtcIceConnectFail, _device, connectStateStr);
                            }
                            break;
                    }
                    Log.Debug("{0}->{1}:{2}", "OnIceConnectionChange", target, connectState);
                }
            }
            catch (Exception e)
            {
                Log.Warning(e, "AirRTCDaemon.OnCandidateConnectedStatedChanged");
            }
        }

        /// <summary>
        /// Acts only when has_image is 0, the index is not -1 and the list is not empty. After
        /// "Screen" is removed, the list is split on "&amp;&amp;" and "|" into alternating index
        /// and id tokens. For example, "Screen0|1&amp;&amp;Screen1|2" gives pairs (0,1) and (1,2),
        /// so index 1 sets CurrentScreen to 2. With an odd token count the last pair throws, and
        /// the catch logs it.
        /// </summary>
        private void OnScreenCapturer(string target, int current_screen_index, string screen_lists, int has_image)
        {
            if (_device == null || _isStopped)
                return;
            try
            {
                if (has_image == 0 && current_screen_index != -1 && screen_lists.Length > 0)
                {
                    Log.Debug("OnScreenCapturer->target={0},screen_lists={1},current_screen_index={2},has_image={3},Status={4}", target, screen_lists, current_screen_index, has_image, _device == null ? "null" : _device.MirrorObject.Status.ToString());

                    int m_screen = 0;
                    screen_lists = screen_lists.Replace("Screen", "");
                    var screenLstArr = screen_lists.Split(new[] { "&&", "|" }, StringSplitOptions.RemoveEmptyEntries);
                    for (int i = 0; i < screenLstArr.Length; i += 2)
                    {
                        var screenIndex = screenLstArr[i].ToInt32();
                        var screenId = screenLstArr[i + 1].ToInt32();
                        if (screenIndex == current_screen_index)
                        {
                            m_screen = screenId;
                            _device.MirrorObject.CurrentScreen = m_screen;
                            break;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Log.Warning(e, "OnScreenCapturer");
            }
        }

        /// <summary>
        /// If the device's pipe socket is alive, the offer SDP is sent at once. Otherwise it is
        /// stored in LivingStream.SdpOffer. Unlike the ICE and screen callbacks, this one does not
        /// check _isStopped.
        /// </summary>
        private void OnLivingStream(string target, string offer_sdp)
        {
            if (_device?.TargetID.Compare(target) == true)
            {
                if (_device.PipeWebSocket.IsAlive)
                {
                    _device.PipeWebSocket.SendLiving(offer_sdp);
                }
                else
                {
                    _device.LivingStream.SdpOffer = offer_sdp;
                }
            }
        }
	}
}
