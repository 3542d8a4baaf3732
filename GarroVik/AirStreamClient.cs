/*
 * Runs one streaming session for a cast device through a native streaming library and turns its
 * callbacks into app events. GetServerConfig fetches and decrypts signaling and relay settings.
 * StartStream then resets per-run state and, on a ThreadManager job, arms a connect timeout and
 * passes three JSON configs plus a struct of callback delegates to LibStreamDll.DoStreams. Native
 * callbacks carry a target id, which getDevice resolves to an AirDevice before forwarding to that
 * device's own StreamClient; the run timestamp filters out stale events. Frames become CGImages
 * for the mirror object, NSTimers are scheduled on the main thread, and outcomes are reported
 * through AirSocket.OnCallBack.
 */
#define NDEBUG
using System;
using System.Runtime;
using System.Threading;
using System.Runtime.InteropServices;
using System.Text;
using System.IO;

using Foundation;
using CoreFoundation;
using CoreGraphics;
using AppKit;

using SeldeVia;
using System.Drawing;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using WebSocket4Net;


namespace GarroVik
{
	/// <summary>
	/// One instance per device stream; native callbacks may arrive on any instance, so most
	/// handlers re-route to device.MirrorObject.StreamClient.
	/// </summary>
	public class AirStreamClient : AirStreamClientBase
	{
		/// <summary>
		/// Session id; Session creates it lazily, and StartStream replaces it on every start.
		/// </summary>
		string _guid = "";
		/// <summary>
		/// Captured from MirrorObject.RunTimestamp in StartStream; callbacks whose device now
		/// carries a different timestamp belong to an earlier run and are dropped.
		/// </summary>
		private long _runTimestamp;
		string _deviceid = "";
		AirDevice _device = null;
		/// <summary>
		/// One-shot flag read through isFirstImage; it is set back to true on an ICE drop, so the
		/// first frame after reconnecting is flagged again.
		/// </summary>
		private  bool _isFirstImage = true;
		bool _hasRecvImage = false;
		/// <summary>
		/// Becomes true only when the native over callback reports state 0; initParams clears it.
		/// </summary>
		bool _isOverState = false;
		CGSize _layoutSize = CGSize.Empty;		
		/// <summary>
		/// Refreshed by every frame with a non-null buffer, even when the stream is already
		/// stopped.
		/// </summary>
		DateTime _lastRecvImage = DateTime.Now;
		/// <summary>
		/// No-image watchdog; StartRecvFirstImageTimer creates it and the first frame cancels it.
		/// </summary>
		NSTimer _tmrFirstImage = null;
		/// <summary>
		/// One-shot connect or reconnect watchdog created by startConnectTimer.
		/// </summary>
		NSTimer _tmrConnect = null;
		/// <summary>
		/// Repeating stats timer created by startStatReport when frames start to arrive.
		/// </summary>
		NSTimer _tmrStatReport = null;
		/// <summary>
		/// Key of the ThreadManager job that builds the stream; initParams sets it and
		/// releaseHandler aborts and clears it.
		/// </summary>
		string _threadID = "";

		public string Local_CandidateType { get; set; } = "";

		public string Remote_CandidateType { get; set; } = "";
		public string Remote_Protocol { get; set; } = "";

		public string Remote_IP { get; set; } = "";

		public string Local_IP { get; set; } = "";

		/// <summary>
		/// Width and height taken from the latest native stats report.
		/// </summary>
		public CGSize FrameSize { get; set; } = CGSize.Empty;

		string _clientId = "";
		/// <summary>
		/// Null until the first mobile frame or an orientation notification sets it; once set,
		/// onRecvImage stops swapping OutputResolution.
		/// </summary>
		ScreenRotationEnum? _orientation = null;
		private AirFeatureTypeEnum _airFeaturetype = AirFeatureTypeEnum.Image;


		/// <summary>
		/// True from initParams until Stop; most control methods do nothing while it is false.
		/// </summary>
		public bool HasStartStream = false;

		/// <summary>
		/// Three states per run: null means never connected, true means connected, and false means
		/// connected once and then lost.
		/// </summary>
		public bool? IceConnected = null;
		/// <summary>
		/// Total received bytes as reported by the last stats report.
		/// </summary>
		public long BytesRecv = 0;
		private uint _frames_received = 0;

		public bool IsRetryConnect = false;

		private string _mqttKey = "";

		/// <summary>
		/// All four intervals are in seconds because NSTimer takes its interval in seconds.
		/// </summary>
		const int _cntFirstRectImageTime = 30;//收到图像的检测时间
		const int _cntIceConnectTime = 30;//IceConnect 的检测时间
		const int _cntStartConnectTime = 60;//开时连接的检测时间
		const int _cntStatReportTime = 3;//报告Stat 的间隔时间

		/// <summary>
		/// Callback struct passed to native code; doStreaming fills it, and disposeCallback clears
		/// the managed copy.
		/// </summary>
		WorkStructs _work;

		/// <summary>
		/// dev may be null; in that case _deviceid is null and currTargetId later resolves it
		/// through currDevice.
		/// </summary>
		public AirStreamClient(AirDevice dev) : base(dev)
		{
			_device = dev;
			_deviceid = dev?.DeviceID;
			HasStartStream = false;
		}

		public bool IsConnected => IceConnected == true;

		/// <summary>
		/// Passed to native code as statisticSession, so every stats record of one start shares
		/// this id.
		/// </summary>
		public string Session
		{
			get
			{
				if (_guid.IsEmpty())
				{
					_guid = Common.NewGuid();
				}
				return _guid;
			}
		}

		public uint Frames_received
		{
			get { return _frames_received; }
			set { _frames_received = value; }
		}

		/// <summary>
		/// 防止AirDevice还没有加载成功。
		/// </summary>
		private string currClientId
		{
			// The client id is read only once airSocket exists and is then cached; any exception
			// yields "" without caching.
			get
			{
				try
				{
					if (_clientId.IsEmpty())
					{
						if (airSocket != null)
							_clientId = AirConfig.Shares.Unique_Device_ID;
					}
				}
				catch (Exception)
				{
					return "";
				}
				return _clientId;
			}
		}
		/// <summary>
		/// 防止AirDevice还没有加载成功。
		/// </summary>
		private AirDevice currDevice
		{
			// When no device was given, it is looked up by _deviceid in AirSocket's CastDevices
			// and cached; lookup errors are logged and null is returned.
			get
			{
				try
				{
					if (_device != null)
						return _device;

					_device = airSocket.CastDevices.Find(aa => aa != null && aa.DeviceID.Compare(_deviceid));
				}
				catch (Exception ex)
				{
					Log.Warning(ex, "currDevice");
				}
				return _device;
			}
		}
		/// <summary>
		/// The delegates live in fields so they stay reachable for as long as native code may call
		/// through the function pointers made from them.
		/// </summary>
		private LibStreamDll.multimedia_callback_t _onRenderRemoteCallback;
		private LibStreamDll.mqtt_failture_callback_t _onFailtureCallback;
		private LibStreamDll.iceconnectionchange_callback_t _onIceConnectionChangeCallback;
		private LibStreamDll.statcomplete_callback_t _onStatsCompleteCallback;
		private LibStreamDll.resolution_callback_t _onGetResolutionCallback;
		private LibStreamDll.audiotrack_callback_t _onRenderRemoteAudioCallback;
		private LibStreamDll.full_over_callback_t _onFullOverCallback;
		private LibStreamDll.datamessage_callback_t _onDataMessageCallback;

		/// <summary>
		/// Each delegate is created only if its field is null, so restarts reuse the same instances
		/// until releaseCallback clears them.
		/// </summary>
		private void getNewInstance()
		{
			_isOverState = false;
			if (_onFailtureCallback == null)
				_onFailtureCallback = new LibStreamDll.mqtt_failture_callback_t(onStreamFailed);
			if (_onIceConnectionChangeCallback == null)
				_onIceConnectionChangeCallback = new LibStreamDll.iceconnectionchange_callback_t(onTotalCandidateConnectedStatedChanged);
			if (_onStatsCompleteCallback == null)
				_onStatsCompleteCallback = new LibStreamDll.statcomplete_callback_t(onStreamStatsReport);
			if (_onGetResolutionCallback == null)
				_onGetResolutionCallback = new LibStreamDll.resolution_callback_t(onTotalStreamResolution);
			if (_onRenderRemoteCallback == null)
				_onRenderRemoteCallback = new LibStreamDll.multimedia_callback_t(onTotalStreamRenderRemote);
			if (_onDataMessageCallback == null)
				_onDataMessageCallback = new LibStreamDll.datamessage_callback_t(onDataMessage);
			if (_onFullOverCallback == null)
				_onFullOverCallback = new LibStreamDll.full_over_callback_t(onTotalFull_over);
		}
		/// <summary>
		/// Native end-of-stream callback. It forwards to the device's client, and if a started run
		/// never reached ICE connection it reports RtcConnectFail.
		/// </summary>
		private void onTotalFull_over(string targetId, int overstate)
		{
			try
			{
				var device = getDevice(targetId);
				if (device != null)
				{
					// A device that was restarted has a new RunTimestamp; events from the old run
					// are ignored here.
					if (device.MirrorObject.RunTimestamp != _runTimestamp)
						return;

					device.MirrorObject.StreamClient?.onFull_Over(device, overstate);
					if (IceConnected == null && HasStartStream)
					{
						var jobj = device.MirrorObject.GetCallbackValue();
						airSocket.OnCallBack(AirMsgType.RtcConnectFail, device, nameof(onTotalFull_over), jobj);
					}
				}
				Log.Information("onFull_over->device={0},overstate={1},IceConnected={2},HasStartStream={3},{4}",
					device?.Info ?? "", overstate, device?.MirrorObject.StreamClient.IceConnected, device?.MirrorObject.StreamClient.HasStartStream,
				device?.MirrorObject.GetCallbackValue());
			}
			catch (Exception ex)
			{
				Log.Warning(ex, nameof(onTotalFull_over));
			}
			finally
			{
				// Runs on every path, including the stale-timestamp return, so the managed
				// callback struct is always cleared after an over event.
				disposeCallback();
			}

		}

		/// <summary>
		/// Clears only the managed struct; the unmanaged copy made by StructureToPtr in doStreaming
		/// is not changed.
		/// </summary>
		private void disposeCallback()
		{
			try
			{
				_work.remote_video_cbk = null;
				_work.data_msg_cbk = null;
				_work.stat_cbk = null;
				_work.failure_cbk = null;
				_work.icechange_cbk = null;
				_work.frame_cbk = null;
				_work.remote_audio_cbk = null;
				_work.over_cbk = null;
			}
			catch (Exception ex)
			{
				Log.Warning(ex, nameof(disposeCallback));
			}
		}

		/// <summary>
		/// Only state 0 sets the flag; other states leave it as it is.
		/// </summary>
		private void onFull_Over(AirDevice device, int overState)
		{
			if (overState == 0)
				_isOverState = true;
		}

		static AirSocket airSocket
		{
			get { return AirSocket.Shares; }
		}

		/// <summary>
		/// Cancels all three timers, then aborts the start job if it is still registered, so a Stop
		/// during setup also ends startStreamThread.
		/// </summary>
		void releaseHandler()
		{
			stopRecvFirstImageTimer();
			stopStatReportTimer();
			stopConnectTimer();

			if(_threadID.IsNotEmpty())
			{
				ThreadManager.Shares.Abort(_threadID, "releaseHandler");
				_threadID = "";
			}
		}

		/// <summary>
		/// Acts once per started run: HasStartStream and IsStopped guard it, so a second call or a
		/// call before StartStream does nothing.
		/// </summary>
		public void Stop(bool forcedStop = false)
		{
			Log.Information("StopStream->{0},HasStartStream:{1},IceConnected={3},IsStoped={2}", _device?.Info, HasStartStream, IsStopped, IceConnected);

			if (HasStartStream && !IsStopped)
			{
				IsStopped = true;
				HasStartStream = false;
				IceConnected = null;

				// The native session is disposed before timers are cancelled, so a timer that
				// fires in between sees IsStopped already true and returns.
				disposeInstance(forcedStop);
				releaseHandler();
			}
		}

		public bool HasRecvImage => _hasRecvImage;

		private void disposeInstance(bool forcedStop)
		{
			// currTargetId returns "" rather than null, so dispose is attempted whenever this
			// method runs.
			var currentTargetId = currTargetId;
			if (currentTargetId != null)
			{
				Log.Debug("LibStreamDll.DoDispose->{0}", currentTargetId);
				// The condition is always false, so SpinUntil returns after its 500 ms timeout and
				// blocks the caller for that long before DoDispose.
				SpinWait.SpinUntil(() => false, 500);
				LibStreamDll.DoDispose(currTargetId);
			}
		}
        /// <summary>
        /// Called from Dispose; getNewInstance recreates the delegates on the next start.
        /// </summary>
        private void releaseCallback()
		{
			Log.Debug("---->releaseCallback->{0}", _device?.Info);
			_onFailtureCallback = null;
			_onIceConnectionChangeCallback = null;
			_onStatsCompleteCallback = null;
			_onGetResolutionCallback = null;
			_onRenderRemoteCallback = null;
			_onRenderRemoteAudioCallback = null;
			_onRenderRemoteAudioCallback = null;
			_onDataMessageCallback = null;
			_onFullOverCallback = null;
		}

		/// <summary>
		/// One-shot watchdog after `timer` seconds. It reports RtcDisconnected or
		/// RtcDisconnectedByNetwork (by reachability) when ICE was lost and the stream is still
		/// started, and RtcConnectFail when ICE never connected. Example: StartStream arms 60 s; if
		/// no connected event arrives, IceConnected stays null and RtcConnectFail fires.
		/// </summary>
		private void startConnectTimer(AirDevice device, int timer)
		{
			// The callback JSON and the stream client are captured now, so the timer body still
			// has them later.
			var jobj = device.MirrorObject.GetCallbackValue();//必须事前获取，不然对象已经not available.
			var stream = device.MirrorObject.StreamClient;
			// NSTimer.CreateScheduledTimer attaches to the current run loop, so creation is moved
			// to the main thread.
			BeginInvokeOnMainThread(() =>
			{
				_tmrConnect = NSTimer.CreateScheduledTimer(timer, (obj) =>
				{
					if (_tmrConnect == null || IsStopped || device == null)
						return;

					// The captured JSON holds the run timestamp; a restart changes RunTimestamp,
					// so a watchdog left from the previous run stays silent.
					if(jobj.GetLong("timestamp") != device.MirrorObject.RunTimestamp)
						return;

					Log.Information("ice disconnect {3} ->{0},IceConnected:{1},HasStartStream:{2}", device?.Info, stream?.IceConnected, stream?.HasStartStream, timer);
					if (stream.IceConnected == false && stream.HasStartStream)
					{
						if (SCNetworkReachability.Shares.NetworkIsConnected)
							airSocket.OnCallBack(AirMsgType.RtcDisconnected, device, "startIceConnectTimer.NetworkIsConnected", jobj);
						else
							airSocket.OnCallBack(AirMsgType.RtcDisconnectedByNetwork, device, "startIceConnectTimer", jobj);
					}
					else if (stream.IceConnected == null)
					{
						airSocket.OnCallBack(AirMsgType.RtcConnectFail, device, "startIceConnectTimer", jobj);
					}
				});
			});
		}

		/// <summary>
		/// Runs on the device's own client. Down states clear the first-image flag and stop stats.
		/// A connected stream that drops is marked false and reported, with a 30 s reconnect
		/// watchdog when the network is up. A stream that never connected reports
		/// RtcIceConnectFail. Repeated connected events are ignored once IceConnected is true.
		/// </summary>
		private void onStreamCandidateConnectedStatedChanged(AirDevice device, int state)
		{
			try
			{
				if (device.MirrorObject.RunTimestamp != _runTimestamp)
					return;

				if (IsStopped)
					return;

				IceConnectionState iceState = (IceConnectionState)state;
				var jobj = device.MirrorObject.GetCallbackValue();//必须事前获取，不然对象已经not available.
				var stream = device.MirrorObject.StreamClient;
				Log.Information("onStreamCandidateConnectedStatedChanged->{0},iceState={1},{2}"
						 , device?.Info, iceState, jobj);
				string msg = "AirStreamClient.onStreamCandidateConnectedStatedChanged." + iceState.ToString();
				if (iceState == IceConnectionState.kIceConnectionDisconnected ||
					iceState == IceConnectionState.kIceConnectionClosed ||
					iceState == IceConnectionState.kIceConnectionFailed)
				{
					_isFirstImage = true;
					stopStatReportTimer();
					if (stream.IceConnected == true)
					{
						stream.IceConnected = false;
						if (stream.HasStartStream && !device.MirrorObject.IsStopped)
						{
							if (SCNetworkReachability.Shares.NetworkIsConnected)
							{
								airSocket.OnCallBack(AirMsgType.RtcIceDisconnected, device, msg, jobj);
								
								// If ICE is still false after 30 s, the watchdog then reports
								// RtcDisconnected.
								startConnectTimer(device, _cntIceConnectTime);
							}
							else
							{
								airSocket.OnCallBack(AirMsgType.RtcDisconnectedByNetwork, device, msg, jobj);
							}
						}
					}
					else if (stream.IceConnected == null && stream.HasStartStream)
					{
						airSocket.OnCallBack(AirMsgType.RtcIceConnectFail, device, msg, jobj);
					}
				}
				else if (iceState == IceConnectionState.kIceConnectionConnected)
				{
					if (stream.HasStartStream)
					{
						if (stream.IceConnected != true)
						{
							IceConnected = true;
							// The connect watchdog is cancelled here, so a successful connection
							// never triggers its failure report.
							stopConnectTimer();
							airSocket.OnCallBack(AirMsgType.RtcIceConnected, device, msg, jobj);
						}
					}
				}
			}
			catch(NullReferenceException ex)
			{
				Log.Warning(ex, nameof(onStreamCandidateConnectedStatedChanged));
			}
			catch (Exception ex)
			{
				Log.Warning(ex, nameof(onStreamCandidateConnectedStatedChanged));
			}
		}


		/// <summary>
		/// Native ICE callback entry point; the state is applied on the client owning the target
		/// device so its flags and timers are the ones changed.
		/// </summary>
		private void onTotalCandidateConnectedStatedChanged(string targetId, int state)
		{
			try
			{
				if (IsStopped)
					return;

				AirDevice device = getDevice(targetId);
				if (device != null)
				{
					device.MirrorObject.StreamClient.onStreamCandidateConnectedStatedChanged(device, state);
				}
			}
			catch (Exception ex)
			{
				Log.Warning(ex, nameof(onTotalCandidateConnectedStatedChanged));
			}
		}


		/// <summary>
		/// A 30 s watchdog that reports RtcCantRecvImage if no frame arrived; setFirstRecvImage
		/// cancels it on the first frame.
		/// </summary>
		public void StartRecvFirstImageTimer()
		{
			var jobj = _device.MirrorObject.GetCallbackValue();
			// Timer creation is deferred to the main thread, so two quick calls can both pass this
			// null check before either assigns the field.
			if (_tmrFirstImage == null)
			{
				BeginInvokeOnMainThread(() =>
				{
					_tmrFirstImage = NSTimer.CreateScheduledTimer(_cntFirstRectImageTime, (obj) =>
					{
						// An invalidated timer's field is null, so a tick that was already queued
						// does nothing.
						if (_tmrFirstImage == null)
							return;

						Log.Information("_tmrFirstImage->Device:{0},IceConnected:{1}", _device.Info, IceConnected);
						if (!_hasRecvImage)
						{
							airSocket.OnCallBack(AirMsgType.RtcCantRecvImage, _device, "", jobj);
						}
					});
				});
			}
		}

		/// <summary>
		/// Each stop helper invalidates the timer and nulls the field; the timer bodies test the
		/// field for null and return.
		/// </summary>
		private void stopRecvFirstImageTimer()
		{
				if (_tmrFirstImage != null)
				{
					_tmrFirstImage?.Invalidate();
					_tmrFirstImage = null;
				}
		}

		private void stopConnectTimer()
		{
			if (_tmrConnect != null)
			{
				_tmrConnect?.Invalidate();
				_tmrConnect = null;
			}
		}
		private void stopStatReportTimer()
		{
			if (_tmrStatReport != null)
			{
				_tmrStatReport?.Invalidate();
				_tmrStatReport = null;
			}
		}
        /// <summary>
        /// Native stats callback. It copies the report byte by byte into a managed array and keeps
        /// only reports for this client's target. It reads fixed offsets: byte count at 16, width
        /// and height at 32 and 36, frames at 40, and five 16-byte NUL-padded UTF-8 strings from
        /// 74. The values go onto the device's client.
        /// </summary>
        private void onStreamStatsReport(string targetId, IntPtr report, int length)
		{
			try
			{
				if (IsStopped)
					return;

				if (currTargetId != null && currTargetId.Equals(targetId))
				{
					byte[] reportBytes = new byte[length];
					for (int offset = 0; offset < length; offset++)
					{
						reportBytes[offset] = Marshal.ReadByte(report, offset);
					}
					// 154 is the end of the last field read, the protocol string at 138 plus its
					// 16 bytes; shorter reports are dropped.
					if (length < 154)
					{
						return;
					}

					BitConverter.ToInt64(reportBytes, 0);
					BitConverter.ToUInt64(reportBytes, 8);
					UInt64 bytesreceived = BitConverter.ToUInt64(reportBytes, 16);
					BitConverter.ToInt32(reportBytes, 24);
					BitConverter.ToUInt32(reportBytes, 28);
					UInt32 width = BitConverter.ToUInt32(reportBytes, 32);
					UInt32 height = BitConverter.ToUInt32(reportBytes, 36);
					UInt32 frame_received = BitConverter.ToUInt32(reportBytes, 40);
					BitConverter.ToUInt32(reportBytes, 44);
					BitConverter.ToUInt32(reportBytes, 48);
					Encoding.UTF8.GetString(reportBytes, 52, 6).TrimEnd('\0');
					Encoding.UTF8.GetString(reportBytes, 58, 16).TrimEnd('\0');
					string localip = Encoding.UTF8.GetString(reportBytes, 74, 16);
					localip = localip.TrimEnd('\0');
					string local_type = Encoding.UTF8.GetString(reportBytes, 90, 16);
					local_type = local_type.TrimEnd('\0');
					string remoteip = Encoding.UTF8.GetString(reportBytes, 106, 16);
					remoteip = remoteip.TrimEnd('\0');
					string remote_type = Encoding.UTF8.GetString(reportBytes, 122, 16);
					remote_type = remote_type.TrimEnd('\0');
					string protocol = Encoding.UTF8.GetString(reportBytes, 138, 16);
					protocol = protocol.TrimEnd('\0');
					var device = getDevice(targetId);
					if (device != null)
					{
						device.MirrorObject.StreamClient.Local_CandidateType = local_type ?? "";
						device.MirrorObject.StreamClient.Remote_CandidateType = remote_type ?? "";
						device.MirrorObject.StreamClient.Local_IP = localip;
						device.MirrorObject.StreamClient.Remote_IP = remoteip;
						device.MirrorObject.StreamClient.BytesRecv = (long)bytesreceived;
						device.MirrorObject.StreamClient.Remote_Protocol = protocol;
						device.MirrorObject.StreamClient.FrameSize = new CGSize((float)width, (float)height);

						// A report with zero frames keeps the previous count instead of resetting
						// it.
						if (frame_received > 0)
						{
							device.MirrorObject.StreamClient.Frames_received = frame_received;
						}
					}
				}
			}
			catch (NullReferenceException ex)
			{
				Log.Warning(ex, nameof(onStreamStatsReport));
			}
			catch (Exception ex)
			{
				Log.Warning(ex, nameof(onStreamStatsReport));
			}
		}

		public uint TotalFrames => _frames_received;

		/// <summary>
		/// Pins the array and sends it over the native data channel; buf must be non-empty, since
		/// &amp;buf[0] throws for a null or empty array.
		/// </summary>
		public unsafe void SendData(byte[] buf)
		{
			fixed (byte* data = &buf[0])
			{
				LibStreamDll.DoSendDataChannel(currTargetId, data, buf.Length);
			}
		}

		/// <summary>
		/// Copies the current delegates into _work, marshals that struct into newly allocated
		/// unmanaged memory, and passes its pointer to DoStreams together with the three JSON
		/// configs and the configured log level.
		/// </summary>
		private void doStreaming(string topicJson, string rtcJsons, string mqttJsons, JsonObject jobj)
		{
			Log.Debug($"---->DoStreaming.topicJson : device: {currDevice.Info} , value: {jobj}");
			Log.Debug($"---->DoStreaming.rtcJsons : device: {currDevice.Info} , value: {jobj}");
			Log.Debug($"---->DoStreaming.mqttJsons : device: {currDevice.Info} , value: {jobj}");

			_work.remote_video_cbk = _onRenderRemoteCallback;
			_work.data_msg_cbk = _onDataMessageCallback;
			_work.stat_cbk = _onStatsCompleteCallback;
			_work.failure_cbk = _onFailtureCallback;
			_work.icechange_cbk = _onIceConnectionChangeCallback;
			_work.frame_cbk = _onGetResolutionCallback;
			_work.remote_audio_cbk = _onRenderRemoteAudioCallback;
			_work.over_cbk = _onFullOverCallback;
			IntPtr ptr = Marshal.AllocHGlobal(Marshal.SizeOf(_work));
			Marshal.StructureToPtr(_work, ptr, false);

			LibStreamDll.DoStreams(currTargetId, topicJson, mqttJsons, rtcJsons, AirConfig.Shares.StreamLogLevel, ptr);

			Log.Information("DoStreams->{0}", currDevice?.Info ?? "");
		}
		CGColorSpace _colorSpace;
		/// <summary>
		/// Order matters: the run timestamp is captured first so late callbacks from the previous
		/// run are filtered, then initParams assigns a new job id, and that id registers the job so
		/// releaseHandler can abort it.
		/// </summary>
		public void StartStream(AirDevice dev)
		{
			_runTimestamp = dev.MirrorObject.RunTimestamp;


			_guid = Common.NewGuid();
			_device = dev;

			initParams();
			Log.Information("StartStream->{0},HasStartStream={1},Mode={2}", _device?.Info, HasStartStream, _device?.MirrorObject.DisplayMode);

			ThreadManager.Shares.Add(_threadID, () =>
			{
				// The 60 s watchdog is armed before the configs are built, so a failure during
				// setup still ends in a report.
				startConnectTimer(dev, _cntStartConnectTime);
				startStreamThread(false);
			});
		}

		/// <summary>
		/// Resets every per-run flag and recreates any missing delegates; HasStartStream becomes
		/// true before any native call, which the control methods rely on.
		/// </summary>
		private void initParams()
		{
			getNewInstance();
			IsStopped = false;
			_isOverState = false;
			_threadID = "AirStream." + Common.NewGuid();
			_hasRecvImage = false;
			_isFirstImage = true;
			_layoutSize = CGSize.Empty;
			IceConnected = null;
			HasStartStream = true;
			stopConnectTimer();
		}

		/// <summary>
		/// Needs a prior successful GetServerConfig: without a client node whose State is true it
		/// reports RtcGetConfigFail and returns. It then builds the MQTT config, the relay config
		/// and the session config, and starts streaming with them.
		/// </summary>
		private void startStreamThread(bool audioCapture)
		{
			try
			{
				var jobj = _device.MirrorObject.GetCallbackValue();//必须事前获取，不然对象已经not available.
				// A null _clientNode gives null here, which is not true, so it takes the same
				// failure path.
				if (_clientNode?.State != true)
				{
					airSocket.OnCallBack(AirMsgType.RtcGetConfigFail, _device, "", jobj);
					return;
				}

				JObject jcc = new JObject();
				jcc.Add("target", currTargetId);
				jcc.Add("local", currClientId);
				jcc.Add("host", _clientNode.Uri);
				jcc.Add("qos", 2);
				jcc.Add("clientid", _clientNode.Client);
				jcc.Add("username", _clientNode.UserName);
				jcc.Add("password", _clientNode.Password);
				var broadcast = string.Format("{0}/{1}/{2}/broadcast", currTargetId, (int)currDevice.DeviceType, (int)_clientNode.Featuretype);
				jcc.Add("broadcast", broadcast);
				// Example: target "T1", client "C1", device type 2 and feature 1 give
				// "T1/C1/2/1/toClient"; the command topic below is the same with "toTarget".
				var topic = string.Format("{0}/{1}/{2}/{3}/toClient", currTargetId, currClientId, (int)currDevice.DeviceType, (int)_clientNode.Featuretype);
				jcc.Add("topic", topic);
				jcc.Add("rtckey", _mqttKey);
				var mqttConfig = jcc.ToString(Formatting.None);
				JObject jc = new JObject();
				jc.Add("password", _turnNode.Password);
				jc.Add("username", _turnNode.UserName);
				JArray jarray = new JArray();
				foreach (var uri in _turnNode.Uris)
				{
					jarray.Add(uri);
				}
				jc.Add("servers", jarray);
				jc.Add("audiocapture", audioCapture);
				var turnConfig = jc.ToString(Formatting.None);

				string logfile = string.Format("{0}.log", DefaultLogFile);


				JObject jSession = new JObject();
				jSession.Add("target", currTargetId);
				jSession.Add("local", currClientId);
				jSession.Add("rtckey", _mqttKey);
				// NoramalNAT devices get the TURN policy value; every other status gets Relay_UDP.
				jSession.Add("icePolicy", _device.Status == AirDeviceStatus.NoramalNAT ? (int)NatType.TURN : (int)NatType.Relay_UDP);
				jSession.Add("statisticSession", Session);
				jSession.Add("logfile", logfile);
				var registerTopic = string.Format("{0}/{1}/{2}/register", currTargetId, (int)currDevice.DeviceType, (int)_clientNode.Featuretype);
				jSession.Add("registertopic", registerTopic);
				var commandTopic = string.Format("{0}/{1}/{2}/{3}/toTarget", currTargetId, currClientId, (int)currDevice.DeviceType, (int)_clientNode.Featuretype);
				jSession.Add("commandtopic", commandTopic);

				var jsonString = jSession.ToString(Formatting.None);
				doStreaming(jsonString, turnConfig, mqttConfig, jobj);
			}
			catch (ThreadAbortException)
			{
			}
			catch (Exception ex)
			{
				// An abort from releaseHandler is caught above without logging; every other
				// failure is only logged, and the connect watchdog reports the outcome later.
				Log.Warning(ex, "startStreamThread");
			}
		}


		/// <summary>
		/// The name is "Stream" plus the current date as yyyyMMdd, so there is one base name per
		/// day; startStreamThread adds ".log".
		/// </summary>
		public static string DefaultLogFile
		{
			get
			{
				string name = "Stream" + DateTime.Now.ToString("yyyyMMdd");

				return Path.Combine(Folder.LogsFolder, name);
			}
		}

		private void onDataBinaryMessage(string targetId, string msg, long size)
		{
		}
		/// <summary>
		/// Only "notify.orientation" messages are handled. The first params element is cast to
		/// ScreenRotationEnum, stored, and forwarded to the mirror object; other methods,
		/// unparsable text and a missing params array are ignored.
		/// </summary>
		private void onDataMessage(string targetId, string msg)
		{
			try
			{
				if (IsStopped)
					return;

				AirDevice device = getDevice(targetId);
				if (device != null)
				{
					if (device.MirrorObject.StreamClient.IsStopped)
						return;

					var jobj = JsonParser.ParseString(msg);
					if (jobj != null)
					{
						if (jobj.GetString("method", false).Compare("notify.orientation"))
						{
							var sss = jobj.GetArray("params");
							if (sss != null)
							{
								_orientation = (ScreenRotationEnum)(int)sss[0].ToObject<JsonNumber>().Value;
								device.MirrorObject.OnOrientationChanged((int)(_orientation.Value));
							}
						}
					}
				}
			}
			catch (NullReferenceException ex)
			{
				Log.Warning(ex, nameof(onDataMessage));
			}
			catch (Exception ex)
			{
				Log.Warning(ex, nameof(onDataMessage));
			}
		}

		/// <summary>
		/// Native frame callback; the frame goes to the client owning the device unless that client
		/// is stopped.
		/// </summary>
		private void onTotalStreamRenderRemote(string targetId, IntPtr bmp_buffer, int width, int height, int video_rotation)
		{
			try
			{
				var device = getDevice(targetId);
				if (device != null)
				{
					if (device.MirrorObject.StreamClient.IsStopped)
						return;
					device.MirrorObject.StreamClient.OnStreamRenderRemote(device, bmp_buffer, width, height, video_rotation);
				} 
			}
			catch (NullReferenceException ex)
			{
				Log.Warning(ex, nameof(onTotalStreamRenderRemote));
			}
			catch (Exception ex)
			{
				Log.Warning(ex, nameof(onTotalStreamRenderRemote));
			}
		}

		/// <summary>
		/// Read-once: the first read after a reset returns true and clears the flag, and later
		/// reads return false.
		/// </summary>
		private bool isFirstImage
		{
			get
			{
				if (_isFirstImage)
				{
					_isFirstImage = false;
					return true;
				}
				return false;
			}
		}

		/// <summary>
		/// Runs its body once per run: it marks the image as received, cancels the no-image
		/// watchdog and requests one stats report on the main thread.
		/// </summary>
		private void setFirstRecvImage()
		{
			if (!_hasRecvImage)
			{
				_hasRecvImage = true;
				stopRecvFirstImageTimer();
				BeginInvokeOnMainThread(() =>
				{
					doStats(currTargetId);
				});
			}
		}
        /// <summary>
        /// Null buffers are ignored. Accepted frames update the receive time, trigger the
        /// first-frame work and the stats timer, and are then converted to an image.
        /// </summary>
        public void OnStreamRenderRemote(AirDevice device, IntPtr bmp_buffer, int width, int height, int video_rotation)
        {
            try
            {
				if (bmp_buffer == IntPtr.Zero)
					return;

				_lastRecvImage = DateTime.Now;
				if (device.MirrorObject.StreamClient.IsStopped)
					return;

				if (!device.MirrorObject.StreamClient.HasStartStream)
					return;

				setFirstRecvImage();
				startStatReport();
				onRecvImage(device, bmp_buffer, width, height, video_rotation);
			}
            catch (Exception ex)
            {
				Log.Warning(ex, nameof(OnStreamRenderRemote));
            }
        }

		public bool IsStopped { get; set; }

        /// <summary>
        /// Starts a 3 s repeating stats timer on the first frame. The second null check on the main
        /// thread stops frames that arrive before the dispatched creation runs from adding a second
        /// timer.
        /// </summary>
        private void startStatReport()
		{
			if (_tmrStatReport == null && HasStartStream)
			{
				BeginInvokeOnMainThread(() =>
				{
					if (_tmrStatReport != null)
						return;
					_tmrStatReport = NSTimer.CreateRepeatingScheduledTimer(_cntStatReportTime, (obj) =>
					{
						if (_tmrStatReport == null || IsStopped)
							return;
						// The timer stops itself once the mirror object is not running, or is
						// stopped, disposed or paused; a later frame starts a new timer.
						if (!_device.MirrorObject.IsRunning
							|| _device.MirrorObject.IsStopped
							|| _device.MirrorObject.IsDisposed
							|| _device.MirrorObject.IsPause)
						{
							stopStatReportTimer();
							return;
						}

						StatsReport();
					});
				});
			}
		}

		/// <summary>
		/// Same mirror-state checks as the timer body, so a direct call also stops the timer when
		/// the mirror is no longer active.
		/// </summary>
		private void StatsReport()
		{
			try
			{
				if (_device == null)
					return;

				if (!_device.MirrorObject.IsRunning
					|| _device.MirrorObject.IsStopped
					|| _device.MirrorObject.IsDisposed
					|| _device.MirrorObject.IsPause)
				{
					stopStatReportTimer();
					return;
				}
				doStats(currTargetId);
			}
			catch (Exception ex)
			{
				Log.Warning(ex, nameof(StatsReport));
			}
		}

		private void doStats(string deviceId)
		{
			if (deviceId.IsNotEmpty())
				LibStreamDll.DoStats(deviceId);
		}

		/// <summary>
		/// Created once on first use and reused for every frame; Dispose releases it.
		/// </summary>
		CGColorSpace colorSpace
		{
			get
			{
				if (_colorSpace == null)
					_colorSpace = CGColorSpace.CreateDeviceRGB();
				return _colorSpace;
			}
		}



		/// <summary>
		/// Wraps the native pixel buffer in a bitmap context with 4 bytes per pixel and
		/// premultiplied alpha, then snapshots it to a CGImage inside an autorelease pool. Example:
		/// 1280x720 gives bytesPerRow 5120 and dataLength 3,686,400. It then fixes up the
		/// resolutions and orientation and hands the image to OnScreenshotCallback.
		/// </summary>
		unsafe private void onRecvImage(AirDevice device, IntPtr bmp_buffer, int width, int height, int video_rotation)
		{
			if (width == 0 || height == 0 || bmp_buffer == IntPtr.Zero)
				return;

			try
			{
				if (device.MirrorObject.RunTimestamp != _runTimestamp)
					return;

				int bytesPerPixel = 4;
				int dataLength = width * height * bytesPerPixel;
				int bitsPerComponent = 8;
				int bytesPerRow = width * bytesPerPixel;
				var bitmapInfo = (CGBitmapFlags)((int)CGImageAlphaInfo.PremultipliedLast | (int)CGBitmapFlags.ByteOrder32Little);
				using (var autoRelease = new NSAutoreleasePool())
				{
					CGImage cgImage = null;
					using (CGBitmapContext ctx = new CGBitmapContext(bmp_buffer,
									   (nint)width, (nint)height, (nint)bitsPerComponent, (nint)bytesPerRow, colorSpace, bitmapInfo))
					{
						cgImage = ctx.ToImage();
					}

					CGSize currResolution = new CGSize(width, height);
					CGRect currRect = new CGRect(CGPoint.Empty, currResolution);
					ScreenRotationEnum rotation = ScreenRotationEnum.portrait;
					bool isPC = device.IsPC();

					if (isPC)
					{
						// PC devices: the display resolution is set on the first frame, and again
						// only when the aspect ratio changes. Example: a stored 1920x1080 and a
						// 1280x720 frame have equal ratios and nothing changes; a 1080x1920 frame
						// has a different ratio and resets it.
						if (device.MirrorObject.DisplayResolution.IsEmpty)
						{
							device.MirrorObject.SetResolution(currRect);
						}
						else
						{
							var displayRatio = device.MirrorObject.DisplayResolution.Width / device.MirrorObject.DisplayResolution.Height;
							var newRatio = currRect.Width / currRect.Height;
							if (displayRatio != newRatio)
							{
								device.MirrorObject.SetResolution(currRect);
							}
						}
					}
					else
					{
						currRect = device.MirrorObject.DisplayResolution;
						if (currRect.IsEmpty)
							currRect = new CGRect(CGPoint.Empty, new CGSize(width, height));

						// Mobile devices: when the frame's orientation disagrees with the stored
						// display rect, display and device resolutions are both swapped. Example:
						// a stored 1920x1080 with a 720x1280 frame becomes 1080x1920.
						if ((currRect.Width > currRect.Height && width < height) || (currRect.Width < currRect.Height && width > height))
						{
							currRect = new CGRect(0, 0, currRect.Height, currRect.Width);
							device.MirrorObject.DisplayResolution = currRect;

							var outRect = device.MirrorObject.DeviceResolution;
							device.MirrorObject.DeviceResolution =
								new CGRect(0, 0, outRect.Height, outRect.Width);
						}

						// Degrees map to an orientation; 0 or any other value gives portrait.
						switch (video_rotation)
						{
							case 90:
								rotation = ScreenRotationEnum.landscapeRight;
								break;
							case 180:
								rotation = ScreenRotationEnum.upsideDown;
								break;
							case 270:
								rotation = ScreenRotationEnum.landscapeLeft;
								break;
							default:
								rotation = ScreenRotationEnum.portrait;
								break;
						}

						// The output resolution is swapped for a landscape start only on the first
						// frame of an instance, since _orientation then stays set.
						if (_orientation == null)
						{
							if (rotation == ScreenRotationEnum.landscapeRight || rotation == ScreenRotationEnum.landscapeLeft)
							{
								var outputRect = device.MirrorObject.OutputResolution;
								device.MirrorObject.OutputResolution = new CGRect(0, 0, outputRect.Height, outputRect.Width);
							}
							_orientation = rotation;
						}
					}
					// IsFirst reads the one-shot flag, so only the first frame after a start or an
					// ICE drop is marked first.
					AirMirrorScreenshotArgs args = new AirMirrorScreenshotArgs() { DisplayRect = currRect, OutputRect = device.MirrorObject.OutputResolution, IsFirst = isFirstImage, DataLength = dataLength, Rotation = rotation, FromStream = true, ScreenRotation = rotation, ImageMode = _airFeaturetype, CurrentConnect = device.MirrorObject.CurrentConnect, ImageSize = new CGSize(width, height) };

					args.CGImage = cgImage;
					if (args.IsFirst)
					{
						Log.Debug("onRecvImage->width:{0},height:{1},Rotation:{2},DeviceResolution:{5},DisplayRect:{3},Device:{4}",
						width, height, rotation, currRect, _device?.Info,
						_device.MirrorObject.DeviceResolution);
					}
					device.MirrorObject.OnScreenshotCallback(args);
				}
			}
			catch (Exception ex)
			{
				Log.Warning(ex, "AirStreamClient.onRecvImage");
			}
		}

		private void onTotalStreamResolution(string target, int width, int height, int halfWidth, int halfHeight)
		{
			try
			{
				if (IsStopped)
					return;
				var device = getDevice(target);
				if (device != null)
				{
					device.MirrorObject.StreamClient.OnWebrtResolution(target, width, height, halfWidth, halfHeight);
				}
			}
			catch (Exception ex)
			{
				Log.Warning(ex, nameof(onTotalStreamResolution));
			}
		}

		/// <summary>
		/// Looks in AirSocket's CastDevices first; if no match, falls back to this client's own
		/// device when it equals the target id. Errors are logged and give null.
		/// </summary>
		private AirDevice getDevice(string targetId)
		{
			AirDevice device = null;
			try
			{
				device = airSocket.CastDevices.Find(aa => aa != null && aa.DeviceID.Compare(targetId));

				if ( device == null && _device != null && _device.Equals(targetId, false))
					device = _device;
			}
			catch (Exception ex)
			{
				Log.Warning(ex, "AirStreamClient.getDevice");
			}
			return device;
		}

		/// <summary>
		/// Sets device, display and output resolutions to the reported size and asks the native
		/// side for that size at the desktop frame rate; the request is sent only while
		/// HasStartStream is true.
		/// </summary>
		private void OnWebrtResolution(string targetId, int width, int height, int halfWidth, int halfHeight)
		{
			var device = getDevice(targetId);
			if (device != null)
			{
				var resolution = new CGRect(CGPoint.Empty, new CGSize(width, height));
				device.MirrorObject.DeviceResolution = resolution;
				SetResolution(width, height, AirConfig.Shares.ImageFpsDesktop);
				device.MirrorObject.DisplayResolution = resolution;
				device.MirrorObject.OutputResolution = resolution;
				Log.Information("OnWebrtResolution->RealResolution:{0},DisplayResolution:{1},Device:{2}", device.MirrorObject.OutputResolution, device.MirrorObject.DisplayResolution, device.Info);
			}
		}


		/// <summary>
		/// Maps native status codes to text; -2006 and -2007 share one text. Unknown codes leave
		/// the text empty, so they are only logged. Known codes on a running client report
		/// RtcConnectFail with the code and text added.
		/// </summary>
		void onStreamFailed(string target, int status, string error)
		{
			string descript = "";
			switch (status)
			{
				case -2000:
					descript = "Registration failed";
					break;
				case -2002:
					descript = "Error passing in external JSON parameter";
					break;
				case -2003:
					descript = "MQTT Connection creation error";
					break;
				case -2004:
					descript = "MQT Connection error 5 or more times";
					break;
				case -2005:
					descript = "MQTT entire workflow does not exist when connecting";
					break;
				case -2007:
				case -2006:
					descript = "MQTT subscribe error";
					break;
				case -2008:
					descript = "MQTT link fail";
					break;
				case -2010:
					descript = "MQTT subscribe callback failed";
					break;
			}
			try
			{
				Log.Information("onStreamFailed->target:{2},error:{0},status:{1},descript:{3}", error, status, target, descript);

				if (IsStopped)
					return;

				if (descript.IsNotEmpty())
				{
					var device = getDevice(target);
					if (device != null)
					{
						var jobj = device.MirrorObject.GetCallbackValue();//必须事前获取，不然对象已经not available.
						jobj.Add("errorcode", status);
						jobj.Add("errortext", descript);

						airSocket.OnCallBack(AirMsgType.RtcConnectFail, device, "", jobj);
					}
				}

			}
			catch (Exception ex)
			{
				Log.Warning(ex, nameof(onStreamFailed));
			}
		}


		#region GetServerConfig

		/// <summary>
		/// Filled by GetServerConfig; startStreamThread reads the client and turn nodes.
		/// </summary>
		AirStreamServerNode _turnNode = null;
		AirStreamServerNode _targetNode = null;
		AirStreamServerNode _clientNode = null;

		public AirStreamServerNode TurnNode { get { return _turnNode; } }
		public AirStreamServerNode TargetNode { get { return _targetNode; } }
		public AirStreamServerNode ClientNode { get { return _clientNode; } }

		/// <summary>
		/// Passed to native code as rtckey in both the MQTT and the session config.
		/// </summary>
		public string MqttKey
		{
			get
			{
				return _mqttKey;
			}

			set
			{
				_mqttKey = value;
			}
		}
		/// <summary>
		/// 流有没有过期，在aircastingmanagerState 判断。
		/// </summary>
		public bool IsOverState => _isOverState;

		/// <summary>
		/// Resolves the device id lazily through currDevice and never returns null; an exception
		/// yields "".
		/// </summary>
		string currTargetId
		{
			get
			{
				try
				{
					if (_deviceid.IsEmpty())
					{
						if (currDevice != null)
							_deviceid = currDevice.DeviceID;
					}
				}
				catch (Exception)
				{
					return "";
				}
				return _deviceid ?? "";
			}
		}


		/// <summary>
		/// Sends 1 or 0 to the native side, only while a stream is started.
		/// </summary>
		public void SetVoip(bool state)
		{
			if (HasStartStream)
			{
				LibStreamDll.DoPlayChange(currTargetId, state ? 1 : 0);
			}
		}

		/// <summary>
		/// 这里应该返回turn Server 的设置。
		/// </summary>
		/// <param name="featuretype"></param>
		public bool GetServerConfig(AirFeatureTypeEnum featuretype)
		{
			// Builds the request JSON, encrypts it into the URL, performs a blocking GET, decrypts
			// the reply and reads it only when code is 1. It returns true only when both the
			// client node and the turn node have State true. The nodes are not cleared first, so
			// values from an earlier successful call remain if this request fails.
			bool ret = false;
			_airFeaturetype = featuretype;
			try
			{
				JObject jc = new JObject();
				jc.Add("account_id", AirSocket.Shares.User.IsEmpty ? Common.Unique_ID : AirSocket.Shares.User.AccountId);
				jc.Add("device_type", 64);
				jc.Add("feature_type", (int)featuretype);
				jc.Add("target_device_id", currTargetId);
				jc.Add("target_device_type", (int)currDevice.DeviceType);
				jc.Add("device_id", currClientId);
				string url = AirHelper.GetEncryptString(jc.ToString(Formatting.None), AirCommon.Get_New_Key);

				var res = WebHelper.Shares.GetString(string.Format(AirSetting.UrlTurnServer, url));
				if (res.NoError)
				{
					Log.Debug("getServerConfig -> {0}", res);
					var txt = AirHelper.GetDecryptString(res.ToString(), AirCommon.Get_New_Key);
					if (txt.IsNotEmpty())
					{
						var jj = JsonParser.ParseString(txt);
						if (jj != null)
						{
							if (jj.GetInt("code") == 1)
							{
								var jdata = jj.GetObject("data");
								if (jdata != null)
								{
									var jsignal = jdata.GetObject("signal");
									if (jsignal != null)
									{
										_clientNode = new AirStreamServerNode(true, featuretype)
										{
											Uri = jsignal.GetString("tcp", false),
											Data = JObject.Parse(JsonParser.SaveString(jdata)),
										};
										var jnode = jsignal.GetObject("node");
										if (jnode != null)
										{
											_clientNode.UserName = jnode.GetString("username", false);
											_clientNode.Password = jnode.GetString("password", false);
											_clientNode.Client = jnode.GetString("client", false);

											// State becomes true only when the node credentials
											// are present, which startStreamThread checks.
											_clientNode.State = true;
										}
										_targetNode = new AirStreamServerNode(false, featuretype);
										var jsource = jsignal.GetObject("source");
										if (jsource != null)
										{
											_targetNode.UserName = jsource.GetString("username", false);
											_targetNode.Password = jsource.GetString("password", false);
											_targetNode.Client = jsource.GetString("client", false);
											_targetNode.State = true;
										}
									}

									var jturn = jdata.GetObject("turn");
									if (jturn != null)
									{
										_turnNode = new AirStreamServerNode(false, featuretype)
										{
											UserName = jturn.GetString("username", false),
											Password = jturn.GetString("password", false),
										};
										JsonArray jarray = jturn.GetArray("uris");
										// A missing or empty uris array leaves the turn State
										// false, so the method returns false.
										if (jarray != null && jarray.Count > 0)
										{
											_turnNode.Uri = jarray[0].ToString();
											_turnNode.Uris = new string[jarray.Count];
											for (int i = 0; i < jarray.Count; i++)
											{
												_turnNode.Uris[i] = jarray[i].ToString();
											}
											_turnNode.State = true;
										}
									}
								}

							}
						}
					}
				}
				ret = _clientNode != null && _turnNode != null && _clientNode.State && _turnNode.State;
			}
			catch (Exception ex)
			{
				Log.Warning(ex, nameof(GetServerConfig));
			}
			return ret;
		}
		#endregion

		/// <summary>
		/// Only while streaming: it records the choice on the mirror object and sends 1 or 0
		/// natively.
		/// </summary>
		public void SetMicrophone(bool open)
		{
			if (HasStartStream)
			{
				_device.MirrorObject.AllowsMicrophone = open;
				LibStreamDll.DoSetMicrophoneMute(currTargetId, open ? 1 : 0);
			}
		}

		/// <summary>
		/// Opening the speaker also turns on the audio monitor; closing it leaves the monitor
		/// setting unchanged.
		/// </summary>
		public void SetSpeaker(bool open)
		{
			if (HasStartStream)
			{
				_device.MirrorObject.AllowsSpeaker = open;
				if (open && _device != null)
				{
					_device.MirrorObject.UseAudioMonitor = true;
				}
				LibStreamDll.DoSetAudioPlayout(currTargetId, open ? 1 : 0);
			}
		}

		/// <param name="rate">
		/// framerate_high: 1
		/// framerate_low: 0
		/// </param>
		public void SetResolution(int width, int height, int rate)
		{
			// Does nothing unless a stream has been started.
			if (HasStartStream)
			{
				LibStreamDll.DoSetResolutionFrame(currTargetId, width, height, rate);
			}
		}
		
		public enum LogEnum
		{
			LOG_VERBOSE,
			LOG_INFO,
			LOG_NONE
		}
		/// <summary>
		/// Releases only the delegate references and the color space; stopping the native session
		/// is done separately by Stop.
		/// </summary>
		public void Dispose()
		{
			releaseCallback();
			_colorSpace?.Dispose();
		}

	}

}
