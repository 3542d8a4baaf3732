/*
 * Signals a WebRTC screen-sharing session over an MQTT broker with JSON-RPC 2.0 messages, playing
 * either the sharing side (IsSource) or the viewing side. Start checks the target, client and
 * broker settings, may re-register the instance under a freshly generated peer name, and opens the
 * MQTT connection. Once connected, MqttClient_Connected subscribes to topics built from TargetID,
 * ClientID, DeviceType and FeatureType, then starts StartMqttPeer on a background thread that
 * waits for RTC steps in a fixed order. Incoming payloads are AES-decrypted when a key is set,
 * parsed into dictionaries and routed through OnMessageHandle to Peer_HandleMsg or
 * Target_HandleMsg. CheckID records each outgoing request's method under its id in
 * mDictWaittingReceiveMsgID, so a reply that carries only an id can be matched back to its method;
 * Stop, ResetRTC and ResetMqtt clear this shared state between sessions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Text;
using CoreFoundation;
using CoreGraphics;
using AVFoundation;
using CoreMedia;
using CoreVideo;
using System.Threading.Tasks;
using Foundation;
using AppKit;
using GarroVik;
using quameVik.CoreFoundation;
using MQTTnet.Client;
using MQTTnet.Protocol;
using System.Security.Cryptography;
using MQTTnet;
using System.Threading;
using MQTTnet.Formatter;

namespace quameVik.Android
{
	/// <summary>
	/// One instance holds the MQTT connection, the registration state and the pending-request table
	/// for a single peer, and hooks into the base RTC callbacks to push SDP and ICE data over MQTT.
	/// </summary>
	public class MqttRTCClient : RTCClient
	{
		#region Event
		public event EventHandler<RTCEventArgs> MqttError;
		/// <summary>
		/// Raised from OnHandleSignalCallback for RtcStats steps, except the first one after start
		/// or after the first video frame, which is swallowed.
		/// </summary>
		public event EventHandler<RTCEventArgs> OnFps;

		#endregion

		#region 字段
		/// <summary>
		/// Created only by the TargetDevice setter; its timestamps are each written once, guarded
		/// by a DateTime.MinValue check.
		/// </summary>
		private RTCStatistics mStatistics;
		private AirDevice mTargetDevice;
		/// <summary>
		/// False until the first RtcStats step has been swallowed; Stop and the first video frame
		/// set it back to false, so the next stats step is skipped again.
		/// </summary>
		protected bool mSkipFirstFps;
		private string mMqttClientID;
		private string mMqttUrl;
		private int mMqttPort;
		private string mMqttUserName;
		private string mMqttPassword;
		private string mTargetID;
		private string mClientID;
		/// <summary>
		/// Byte form of Key, decoded from hex by the Key setter; null whenever Key is empty, which
		/// turns encryption off in SendMsgAsync.
		/// </summary>
		private byte[] mKeyBytes;
		private string mKey;
		/// <summary>
		/// Byte form of IV, kept in step by the IV setter; set from ClientID once registration
		/// succeeds on either side.
		/// </summary>
		private byte[] mIVBytes;
		private string mIV;
		private MqttQualityOfServiceLevel mQosLevel;
		private MqttDeviceType mDeviceType;
		private MqttFeatureType mFeatureType;
		private MqttClient mMqttClient;
		protected DateTimeOffset mMqttStartTime;
		/// <summary>
		/// Set on the viewing side only when a REGISTER_OK reply arrives; stops the register retry
		/// timer and suppresses further retries.
		/// </summary>
		private bool mIsRegistered;
		/// <summary>
		/// Number of register_addClient attempts in the current session; TimerSendRegisterClient
		/// slows down after 5 and gives up after 10, and only Stop resets it.
		/// </summary>
		private int mTimes;
		/// <summary>
		/// Count of automatic reconnects after a disconnect; capped at 3 and reset to 0 once the
		/// topic subscriptions succeed.
		/// </summary>
		private int mTryReconnTime;
		/// <summary>
		/// Maps the id of each request still awaiting a reply to the method that was sent, filled
		/// by CheckID and consumed by MqttClient_ApplicationMessageReceived.
		/// </summary>
		private Dictionary<int, MqttMethodType> mDictWaittingReceiveMsgID;
		/// <summary>
		/// Last request id handed out; ResetRTC seeds it with a random value between 1,000,000 and
		/// 1,999,999.
		/// </summary>
		private int mIncrID;
		private Thread mStartMqtthread;
		private System.Timers.Timer mTimerSendRegister;
		private bool mHasImage;
		#endregion

		#region 属性
		/// <summary>
		/// 设备的分享特征码
		/// </summary>
		/// <value>The share code.</value>
		public string ShareCode { get; set; } = string.Empty;
		/// <summary>
		/// 返回当前错误状态
		/// </summary>
		/// <value>The state of the error.</value>
		public RTCStatus ErrorStatus { get; set; } =  RTCStatus.None;
		/// <summary>
		/// 目标设备
		/// </summary>
		/// <value>The target device.</value>
		public AirDevice TargetDevice
		{
			get
			{
				return mTargetDevice;
			}
			set
			{
				mTargetDevice = value;
				if (mTargetDevice != null)
				{
					// Reads ShareCode and IsSource at the moment of assignment, so these should be
					// set before TargetDevice for the statistics object to receive them.
					mStatistics = RTCStatistics.Instance(mTargetDevice, ShareCode, IsSource);
					mStatistics.Client = this;
				}
			}
		}
		/// <summary>
		/// Gets or sets the mqtt client I.
		/// </summary>
		/// <value>The mqtt client I.</value>
		public string MqttClientID
		{
			get
			{
				return mMqttClientID;
			}
			set
			{
				mMqttClientID = value;
			}
		}

		/// <summary>
		/// Gets or sets the mqtt URL.
		/// </summary>
		/// <value>The mqtt URL.</value>
		public string MqttUrl
		{
			get
			{
				return mMqttUrl;
			}
			set
			{
				mMqttUrl = value;
				if (!string.IsNullOrEmpty(MqttUrl) && mMqttUrl.Contains("://"))
				{
					SetUrlAndPort(mMqttUrl);
				}
			}
		}

		/// <summary>
		/// Gets or sets the mqtt port.
		/// </summary>
		/// <value>The mqtt port.</value>
		public int MqttPort
		{
			get
			{
				return mMqttPort;
			}
			set
			{
				mMqttPort = value;
			}
		}

		public string MqttUserName
		{
			get
			{
				return mMqttUserName;
			}
			set
			{
				mMqttUserName = value;
			}
		}
		public string MqttPassword
		{
			get
			{
				return mMqttPassword;
			}
			set
			{
				mMqttPassword = value;
			}
		}
		/// <summary>
		/// Gets or sets the target I.
		/// </summary>
		/// <value>The target I.</value>
		public string TargetID
		{
			get
			{
				return mTargetID;
			}
			set
			{
				mTargetID = value;
			}
		}
		/// <summary>
		/// Gets or sets the client I.
		/// </summary>
		/// <value>The client I.</value>
		public string ClientID
		{
			get
			{
				return mClientID;
			}
			set
			{
				mClientID = value;
			}
		}
		/// <summary>
		/// Password
		/// </summary>
		/// <value>The key.</value>
		public string Key
		{
			get
			{
				return mKey;
			}
			set
			{
				mKey = value;
				if (string.IsNullOrEmpty(value))
				{
					mKeyBytes = null;
				}
				else
				{
					// The decoded length has to suit AES; AES_encrypt and AES_decrypt catch every
					// exception and return null when the key is not accepted.
					mKeyBytes = Common.FromHexString(value);
				}
			}
		}
		/// <summary>
		/// IV
		/// </summary>
		/// <value>The I.</value>
		public string IV
		{
			get
			{
				return mIV;
			}
			set
			{
				mIV = value;
				if (string.IsNullOrEmpty(value))
				{
					mIVBytes = null;
				}
				else
				{
					// With the 128-bit block size used below, the IV must decode to 16 bytes, that
					// is 32 hex characters; TargetID and ClientID also serve as IVs, so they have
					// to satisfy the same rule when encryption is on.
					mIVBytes = Common.FromHexString(value);
				}
			}
		}
		/// <summary>
		/// Mqtt Qos等级
		/// </summary>
		/// <value>The quality of service level.</value>
		public MqttQualityOfServiceLevel QosLevel
		{
			get
			{
				return mQosLevel;
			}
			set
			{
				mQosLevel = value;
			}
		}
		/// <summary>
		/// Gets or sets the type of the device.
		/// </summary>
		/// <value>The type of the device.</value>
		public MqttDeviceType DeviceType
		{
			get
			{
				return mDeviceType;
			}
			set
			{
				mDeviceType = value;
				// Changing either the device type or the feature type recomputes the remote device
				// type and its rotation mode.
				SetRemoteDevice();
			}
		}
		/// <summary>
		/// Gets or sets the type of the function.
		/// </summary>
		/// <value>The type of the function.</value>
		/// 
		public MqttFeatureType FeatureType
		{
			get
			{
				return mFeatureType;
			}
			set
			{
				mFeatureType = value;
				SetRemoteDevice();
			}
		}
		/// <summary>
		/// Gets the mqtt client.
		/// </summary>
		/// <value>The mqtt client.</value>
		public MqttClient MqttClient
		{
			get
			{
				return mMqttClient;
			}
		}
		/// <summary>
		/// Gets the mqtt start time.
		/// </summary>
		/// <value>The mqtt start time.</value>
		public DateTimeOffset MqttStartTime
		{
			get
			{
				return mMqttStartTime;
			}
		}

		#region -> 定义一个超时时间
		/// <summary>
		/// 超时时间注册
		/// </summary>
		public int RTCTimeOutRegister = 10;
		/// <summary>
		/// 超时时间在一个流程中
		/// </summary>
		public int RTCTimeOutRecvMsg = 20;
		#endregion
		#region -> 属性

		/// <summary>
		/// 是否已经费量
		/// </summary>
		/// <value><c>true</c> if this instance has image; otherwise, <c>false</c>.</value>
		public bool HasImage
		{
			get
			{
				return mHasImage;
			}
		}
		#endregion

		#endregion

		/// <summary>
		/// All three constructors leave the strings empty rather than null, use QoS ExactlyOnce and
		/// RemoteControl by default, and create the pending-request table that CheckID and Stop
		/// rely on.
		/// </summary>
		public MqttRTCClient()
		{

			mMqttClientID = string.Empty;
			mMqttUrl = string.Empty;
			mMqttUserName = String.Empty;
			mMqttPassword = string.Empty;
			mTargetID = string.Empty;
			mClientID = String.Empty;
			mKey = string.Empty;
			mIV = string.Empty;
			mQosLevel = MqttQualityOfServiceLevel.ExactlyOnce;
			mFeatureType = MqttFeatureType.RemoteControl;
			mMqttStartTime = DateTimeOffset.MinValue;
			mDictWaittingReceiveMsgID = new Dictionary<int, MqttMethodType>();
		}

		public MqttRTCClient(RTCMode mode)
		{
			mMqttClientID = string.Empty;
			mMqttUrl = string.Empty;
			mMqttUserName = String.Empty;
			mMqttPassword = string.Empty;
			mTargetID = string.Empty;
			mClientID = String.Empty;
			mKey = string.Empty;
			mIV = string.Empty;
			mQosLevel = MqttQualityOfServiceLevel.ExactlyOnce;
			mFeatureType = MqttFeatureType.RemoteControl;
			mMqttStartTime = DateTimeOffset.MinValue;
			mDictWaittingReceiveMsgID = new Dictionary<int, MqttMethodType>();
			mMode = mode;
		}
		public MqttRTCClient(RTCMode mode, string peerName)
		{
			mMqttClientID = string.Empty;
			mMqttUrl = string.Empty;
			mMqttUserName = String.Empty;
			mMqttPassword = string.Empty;
			mTargetID = string.Empty;
			mClientID = String.Empty;
			mKey = string.Empty;
			mIV = string.Empty;
			mQosLevel = MqttQualityOfServiceLevel.ExactlyOnce;
			mFeatureType = MqttFeatureType.RemoteControl;
			mMqttStartTime = DateTimeOffset.MinValue;
			mDictWaittingReceiveMsgID = new Dictionary<int, MqttMethodType>();
			mMode = mode;
			PeerName = peerName;
		}
		/// <summary>
		/// 设置目标的设备类型
		/// </summary>
		public void SetRemoteDevice()
		{
			// The rotation mode is derived from the remote device type just computed, so the two
			// calls must stay in this order.
			RemoteDeviceType = MyMqtt.GetRemoteDeviceType(mDeviceType, mFeatureType);
			RemoteVideoRotateMode = MyMqtt.GetRemoteVideoRotateMode(RemoteDeviceType);
		}
		/// <summary>
		/// 停止 mqtt 
		/// </summary>
		public void CloseMqttAsync()
		{
			Log("CloseMqttAsync", true);
			try
			{
				// The handlers are detached before disconnecting; otherwise
				// MqttClient_Disconnected would see mIsStarted and start a reconnect during an
				// intentional close.
				if (mMqttClient != null)
				{
					MyMqtt.RemoveMqtt(mMqttClient);
					mMqttClient.ApplicationMessageReceivedAsync -= MqttClient_ApplicationMessageReceived;
					mMqttClient.ConnectedAsync -= MqttClient_Connected;
					mMqttClient.DisconnectedAsync -= MqttClient_Disconnected;
					mMqttClient.ConnectingAsync -= MqttClient_Connecting;
					if (mMqttClient.IsConnected)
					{
						var mqttClientDisconnectOptions = new MqttClientDisconnectOptions
						{
							Reason = MqttClientDisconnectReason.NormalDisconnection,
							ReasonString = "CloseMqttAsync"
						};
						mMqttClient.DisconnectAsync(mqttClientDisconnectOptions, CancellationToken.None);
					}
					// Clearing the field makes OpenMqttAsync build a new client and attach fresh
					// handlers the next time it runs.
					mMqttClient.Dispose();
					mMqttClient = null;
				}
			}
			catch (Exception e)
			{
				LogException(e,"CloseMqttAsync");
			}

		}

		/// <summary>
		/// Opens the mqtt with the asynchronous.
		/// </summary>
		/// <returns><c>true</c>, if mqtt with the asynchronous was opened, <c>false</c> otherwise.</returns>
		/// <param name="registUrl">Regist URL.</param>
		/// <param name="forceReopen">If set to <c>true</c> force reopen.</param>
		public async Task<bool> OpenMqttAsync(string registUrl, bool forceReopen = false)
		{
			bool blnResult = false;
			Log($"OpenMqttAsync:{registUrl} forceReopen:{forceReopen}", true);
			try
			{
				// registUrl appears only in the log lines; the connection always uses the stored
				// url, port, client id and credentials.
				var client = MyMqtt.GetMqtt(mMqttUrl, mMqttPort, mMqttClientID, mMqttUserName, mMqttPassword);
				// The existing client is reused only when it is this instance's own, is still
				// connected and no reopen was forced; MqttClient_Connected is then called directly
				// so the subscriptions and the peer thread are set up again.
				if (client != null && client == mMqttClient && mMqttClient.IsConnected && !forceReopen)
				{
					MqttClient_Connected(new MqttClientConnectedEventArgs(new MqttClientConnectResult()));
					blnResult = true;
				}
				else
				{
					//关闭已发的MQTT
					CloseMqttAsync();

					// Logs the seconds elapsed since Start under DeviceKey; GetFps later prints
					// these entries for a viewer.
					MyLog.LogAddByKey(DeviceKey, "CloseMqttAsync:done", DateTimeOffset.Now.Subtract(mMqttStartTime).TotalSeconds);
					// Normally null at this point because CloseMqttAsync cleared it; it is still
					// set only if closing threw.
					if (mMqttClient == null)
					{
						mMqttClient = MyMqtt.CreateMqtt(mMqttUrl, mMqttPort, mMqttClientID, mMqttUserName, mMqttPassword, true);
						mMqttClient.ApplicationMessageReceivedAsync += MqttClient_ApplicationMessageReceived;
						mMqttClient.ConnectedAsync += MqttClient_Connected;
						mMqttClient.DisconnectedAsync += MqttClient_Disconnected;
					}
					// Connects over plain TCP with MQTT 3.1.1 and a 30-second timeout to the host
					// and port split out by SetUrlAndPort.
					var mqttOptions = new MqttClientOptions();
					mqttOptions.Timeout = TimeSpan.FromSeconds(30);
					mqttOptions.ClientId = mMqttClientID;
					mqttOptions.ProtocolVersion = MqttProtocolVersion.V311;
					mqttOptions.ChannelOptions = new MqttClientTcpOptions { Server = mMqttUrl, Port = mMqttPort };
					mqttOptions.Credentials = new MqttPassword()
					{
						UserName = mMqttUserName,
						Password = mMqttPassword
					};

					Log($"ClientId:{MqttClientID} MqttUrl:{MqttUrl} MqttPort:{MqttPort} MqttUserName:{MqttUserName} MqttPassword:***", true);
					// 连接到服务器
					var result = await mMqttClient.ConnectAsync(mqttOptions);
					// Only a Success result code counts; any exception leaves the result false,
					// and Start then reports CreateMqtt failed.
					blnResult = result.ResultCode == MqttClientConnectResultCode.Success;
				}
			}
			catch (Exception ex)
			{
				LogException(ex, "OpenMqttAsync");
			}

			Log($"OpenMqttAsync:{registUrl} forceReopen:{forceReopen} ret:{blnResult}", blnResult);
			return blnResult;
		}

		/// <summary>
		/// Drives registration retries on the viewing side: each call sends one register_addClient
		/// request and restarts a one-shot cycle of the timer. Sends happen at roughly 0, 1, 2, 3
		/// and 4 seconds, then every 2 seconds up to the tenth at about 14 seconds; the eleventh
		/// call returns without sending. Returns true only when already registered and not forced.
		/// </summary>
		private bool TimerSendRegisterClient(bool forceSend = false)
		{
			if (!mIsStarted)
				return false;
			if (mIsRegistered && !forceSend)
			{
				if (mTimerSendRegister != null)
					mTimerSendRegister.Stop();
				return true;
			}
			if (mTimerSendRegister == null)
			{
				mTimerSendRegister = new System.Timers.Timer();
				mTimerSendRegister.Interval = 1000;
				// The handler calls back into this method, so the timer is stopped before each
				// send and started again after it, keeping ticks from overlapping.
				mTimerSendRegister.Elapsed += (s, e) =>
				{
					TimerSendRegisterClient(false);
				};
			}
			++mTimes;
			mTimerSendRegister.Stop();
			if (mTimes == 5)
			{
				mTimerSendRegister.Interval = 2000;
			}
			// Once mTimes passes 10, even a forced call from notify_online sends nothing until
			// Stop resets the count.
			if (mTimes > 10)
				return false;
			List<object> para = new List<object>();
			para.Add(mClientID);
			// Each attempt expects a reply, so every retry adds another entry to the
			// pending-request table.
			SendMsgAsync(MqttMethodType.register_addClient, para, false, true);
			mTimerSendRegister.Start();
			return false;
		}

		#region --> 分配Mqtt

		/// <summary>
		/// 获取Register Topic
		/// </summary>
		/// <value>The topic register.</value>
		public string TopicRegister
		{
			get
			{
				// Example: TargetID "A1", device type 2 and feature type 1 give
				// "/v100/A1/2/1/tor"; both peers must derive the same strings, so all four values
				// have to match on each end.
				return string.Format("/v100/{0}/{1}/{2}/tor", TargetID, (int)mDeviceType, (int)mFeatureType);
			}
		}
		/// <summary>
		/// Gets the topic broadcast.
		/// </summary>
		/// <value>The topic broadcast.</value>
		public string TopicBroadcast
		{
			get
			{
				return string.Format("/v100/{0}/{1}/{2}/bro", TargetID, (int)mDeviceType, (int)mFeatureType);
			}
		}

		/// <summary>
		/// Gets the topic to client.
		/// </summary>
		/// <value>The topic to client.</value>
		public string TopicToClient
		{
			get
			{
				// Includes ClientID, so this topic only has a meaning after the sharing side has
				// learned the client id from register_addClient.
				return string.Format("/v100/{0}/{1}/{2}/{3}/toc", TargetID, ClientID, (int)mDeviceType, (int)mFeatureType);
			}
		}

		/// <summary>
		/// Gets the topic to target.
		/// </summary>
		/// <value>The topic to target.</value>
		public string TopicToTarget
		{
			get
			{
				return string.Format("/v100/{0}/{1}/{2}/{3}/tot", TargetID, ClientID, (int)mDeviceType, (int)mFeatureType);
			}
		}
        #endregion

        #region --> AES加密和解密
        /// <summary>
        /// AES解密
        /// </summary>
        /// <returns>The decrypt.</returns>
        /// <param name="arrData">Array data.</param>
        /// <param name="Key">Key.</param>
        /// <param name="Iv">Iv.</param>
        public static byte[] AES_decrypt(byte[] arrData, byte[] Key, byte[] Iv)
		{
			// Uses CBC with PKCS7 padding, the mode every caller in this class relies on.
			return AES_decrypt(arrData, Key, Iv, System.Security.Cryptography.CipherMode.CBC, System.Security.Cryptography.PaddingMode.PKCS7);
		}
		/// <summary>
		/// AES解密
		/// </summary>
		/// <returns>The decrypt.</returns>
		/// <param name="arrData">Array data.</param>
		/// <param name="Key">Key.</param>
		/// <param name="Iv">Iv.</param>
		public static byte[] AES_decrypt(byte[] arrData, byte[] Key, byte[] Iv, System.Security.Cryptography.CipherMode mode, System.Security.Cryptography.PaddingMode padding)
		{
			byte[] dec = null;
			try
			{
				// Any exception, including a padding error caused by a wrong key or IV, yields
				// null; the receive handler uses this null to move on to the next candidate IV.
				System.Security.Cryptography.SymmetricAlgorithm algorithm = new System.Security.Cryptography.RijndaelManaged();
				algorithm.KeySize = 128;
				algorithm.BlockSize = 128;
				algorithm.Mode = mode;
				algorithm.Padding = padding;
				algorithm.Key = Key;
				algorithm.IV = Iv;
				System.Security.Cryptography.ICryptoTransform decryptor = algorithm.CreateDecryptor();
				using (var ms = new System.IO.MemoryStream())
				{
					// The inner using has to close before ToArray, because disposing the
					// CryptoStream flushes the final block.
					using (var cs = new System.Security.Cryptography.CryptoStream(ms, decryptor, System.Security.Cryptography.CryptoStreamMode.Write))
					{
						cs.Write(arrData, 0, arrData.Length);
					}
					dec = ms.ToArray();
				}
			}
			catch { dec = null; }
			return dec;
		}
		/// <summary>
		/// AES加密
		/// </summary>
		/// <returns>The encrypt.</returns>
		/// <param name="arrData">Array data.</param>
		/// <param name="Key">Key.</param>
		/// <param name="Iv">Iv.</param>
		public static byte[] AES_encrypt(byte[] arrData, byte[] Key, byte[] Iv)
		{
			// PKCS7 always adds padding, so the output is the input rounded up to the next
			// multiple of 16 bytes: 20 bytes give 32, and 32 bytes give 48.
			return AES_encrypt(arrData, Key, Iv, System.Security.Cryptography.CipherMode.CBC, System.Security.Cryptography.PaddingMode.PKCS7);
		}
		public static byte[] AES_encrypt(byte[] arrData, byte[] Key, byte[] Iv, System.Security.Cryptography.CipherMode mode, System.Security.Cryptography.PaddingMode padding)
		{
			byte[] dec = null;
			try
			{
				System.Security.Cryptography.RijndaelManaged algorithm = new System.Security.Cryptography.RijndaelManaged();
				algorithm.KeySize = 128;
				algorithm.BlockSize = 128;
				algorithm.Mode = mode;
				algorithm.Padding = padding;
				algorithm.Key = Key;
				algorithm.IV = Iv;
				System.Security.Cryptography.ICryptoTransform encryptor = algorithm.CreateEncryptor(algorithm.Key, algorithm.IV);

				using (var ms = new System.IO.MemoryStream())
				{
					using (var cs = new System.Security.Cryptography.CryptoStream(ms, encryptor, System.Security.Cryptography.CryptoStreamMode.Write))
					{
						cs.Write(arrData, 0, arrData.Length);
					}
					dec = ms.ToArray();
				}
			}
			catch { }
			// Returns null when the key or IV is rejected, since the exception is swallowed.
			return dec;
		}
		#endregion


		/// <summary>
		/// 订阅Topic
		/// </summary>
		/// <returns><c>true</c>, if topic was subcribed, <c>false</c> otherwise.</returns>
		/// <param name="topic">Topic.</param>
		private async Task<bool> SubcribebTopic(string topic)
		{
			bool blnResult = false;
			try
			{
				// Subscribes at the configured QosLevel, the same level used for publishing.
				var result = await mMqttClient.SubscribeAsync(topic, QosLevel);

				StringBuilder subMsg = new StringBuilder();
				subMsg.AppendLine("MQTT订阅Topic结果:");
				subMsg.AppendLine("TOPIC:" + topic);
				if (!string.IsNullOrEmpty(result.ReasonString))
				{
					subMsg.AppendLine("Reason:" + ((Object)result.ReasonString).ToString());
				}
				foreach (var item in result.Items)
				{
					subMsg.AppendLine("Items ResultCode:" + item.ResultCode.ToString());
					// In MQTTnet the granted codes QoS0 to QoS2 are the lowest values, so this
					// counts as success when any single item was granted, whatever the others
					// report.
					if (item.ResultCode <= MqttClientSubscribeResultCode.GrantedQoS2)
					{
						blnResult = true;
					}
				}
				subMsg.AppendLine("订阅成功:" + blnResult.ToString());
				Log(subMsg.ToString(), blnResult);
			}
			catch (Exception ex)
			{
				LogException(ex, "MQTT订阅Topic结果");
			}
			return blnResult;
		}
		/// <summary>
		/// 返回JSON-RPC错误信息
		/// </summary>
		/// <returns><c>true</c>, if the error was sent, <c>false</c> otherwise.</returns>
		/// <param name="errJson">Error json.</param>
		/// <param name="errCode">Error code.</param>
		/// <param name="errMsg">Error message.</param>
		/// <param name="id">Message id.</param>
		private async Task<bool> Base_HandleError(string errJson, int errCode = -32700, string errMsg = "Invalid JSON was received by the server. An error occurred on the server while parsing the JSON text.", int id = -1)
		{
			// Builds a JSON-RPC error object, appends the offending JSON to the message text, and
			// publishes it unencrypted on the broadcast topic.
			Dictionary<object, object> dictError = new Dictionary<object, object>();
			dictError.Add("code", errCode);
			dictError.Add("message", errMsg + "\r\n" + errJson);
			Dictionary<object, object> dictResult = new Dictionary<object, object>();
			dictResult.Add("jsonrpc", "2.0");
			dictResult.Add("error", dictError);
			// An id of zero or less is written as a JSON null id, as JSON-RPC does when the
			// request id cannot be determined.
			if (id > 0)
			{
				dictResult.Add("id", id);
			}
			else
			{
				dictResult.Add("id", null);
			}
			string strResult = MyJson.SerializeToJsonString(dictResult, true);
			byte[] data = System.Text.Encoding.UTF8.GetBytes(strResult);
			return await AsyncMqttPublishMessage(TopicBroadcast, data, strResult);
		}
		/// <summary>
		/// Occurs when client connecting.
		/// </summary>
		/// <param name="arg">Lpra.</param>
		private async Task MqttClient_Connecting(MqttClientConnectingEventArgs arg)
		{
			Log($"MqttClient.Connecting:{arg.ClientOptions}", false);
		}
		/// <summary>
		/// Handles the mqtt disconnected.
		/// </summary>
		/// <param name="arg">Argument.</param>
		private async Task MqttClient_Disconnected(MqttClientDisconnectedEventArgs arg)
		{
			StringBuilder sb = new StringBuilder();
			sb.AppendLine($"Reason:{arg.Reason.ToString()}");
			if (arg.ReasonString != null)
			{
				sb.AppendLine($"ReasonString:{((Object)arg.ReasonString).ToString()}");
			}
			if (arg.ConnectResult != null)
			{
				sb.AppendLine($"ConnectResult:{((Object)arg.ConnectResult).ToString()}");
			}
			if (arg.Exception != null)
			{
				sb.AppendLine($"ConnectResult:{((Object)arg.Exception).ToString()}");
			}
			Log($"MQTT Disconnected:{mMqttUrl}", true);
			Log(string.Format("MQTT Disconnected:{0}", sb.ToString()), true);
			// Reconnects only while started and at most 3 times, 3 seconds apart; forceReopen
			// makes OpenMqttAsync build a new client instead of reusing the dropped one.
			if (mIsStarted && mTryReconnTime < 3)
			{
				await Task.Delay(3 * 1000);
				++mTryReconnTime;
				// Started without awaiting, so this handler returns while the reconnect runs.
				_ = OpenMqttAsync(mMqttUrl, true);
			}
		}
		/// <summary>
		/// Handles the mqtt connected.
		/// </summary>
		/// <param name="arg">Argument.</param>
		private async Task MqttClient_Connected(MqttClientConnectedEventArgs arg)
		{
			StringBuilder sb = new StringBuilder();
			sb.AppendLine($"ConnectResult:{((Object)arg.ConnectResult).ToString()}");
			Log(string.Format("Connect to Mqtt client \r\nMqttUrl:{0}\r\nMqttPort:{1}", mMqttUrl, MqttPort), true);
			Log(string.Format("MQTT Connected:{0}", sb.ToString()), true);
			// Both sides listen on the broadcast topic; a failed subscription reports the error
			// and returns before the reconnect counter is reset and the peer thread is started.
			if (await SubcribebTopic(TopicBroadcast) == false)
			{
				OnHandleError(RTCStep.Mqtt, RTCErrorType.SubscribeErrorBroadcast, TopicBroadcast);
				return;
			}
			if (IsSource)
			{
				// The sharing side listens for registrations and then announces itself on the
				// broadcast topic; it subscribes to its per-client topic only after a client
				// registers, because that topic needs ClientID.
				if (await SubcribebTopic(TopicRegister) == false)
				{
					OnHandleError(RTCStep.Mqtt, RTCErrorType.SubscribeErrorRegister, TopicRegister);
					return;
				}
				SendMsgAsync(MqttMethodType.notify_online, 0, false, false);
			}
			else if (await SubcribebTopic(TopicToClient) == false)
			{
				OnHandleError(RTCStep.Mqtt, RTCErrorType.SubscribeErrorToClient, TopicToClient);
				return;
			}
			// Reached only after every required subscription succeeded; StartMqttLoop declines to
			// start a second thread if one is still alive.
			mTryReconnTime = 0;
			StartMqttLoop();
		}
		/// <summary>
		/// Handles the mqtt message received.
		/// </summary>
		/// <param name="arg">g.</param>
		private async Task MqttClient_ApplicationMessageReceived(MqttApplicationMessageReceivedEventArgs arg)
		{
			try
			{
				var msg = arg.ApplicationMessage.Payload;
				byte[] arrJson = null;
				bool enCodeByDictKey = false;
				// Decryption is tried with several IVs in turn, because a failing AES_decrypt
				// returns null rather than throwing.
				if (mKeyBytes != null)
				{
					//先远控端使用固定iv,由被控端返回新的iv，然后在消息中附带新的iv
					//控制端出现中途接管的情况，但已经有请求未返回
					if (mIVBytes != null)
					{
						arrJson = AES_decrypt(msg, mKeyBytes, mIVBytes, System.Security.Cryptography.CipherMode.CBC, System.Security.Cryptography.PaddingMode.PKCS7);
					}
					if (arrJson == null)
					{
						enCodeByDictKey = true;
						// The TargetID IV is the one register_addClient is encrypted with, which
						// covers messages sent before the IV was switched to ClientID.
						arrJson = AES_decrypt(msg, mKeyBytes, Common.FromHexString(mTargetID), System.Security.Cryptography.CipherMode.CBC, System.Security.Cryptography.PaddingMode.PKCS7);
					}
				}
				if (arrJson == null)
					arrJson = msg;
				string str = System.Text.Encoding.UTF8.GetString(arrJson).Trim();
				Dictionary<object, object> dict = MyJson.ConvertFromJsonStringAsDictionary(str);
				// CBC with a wrong IV garbles only the first block and still passes padding, so a
				// successful decrypt is confirmed by checking that the text is a non-empty JSON
				// object.
				if (!str.StartsWith("{") || dict == null || dict.Count == 0)
				{
					//可能为返回结果导致的key没有赋新值
					if (enCodeByDictKey)
					{
						arrJson = AES_decrypt(msg, mKeyBytes, Common.FromHexString(mClientID), System.Security.Cryptography.CipherMode.CBC, System.Security.Cryptography.PaddingMode.PKCS7);
					}
					else
					{
						arrJson = AES_decrypt(msg, mKeyBytes, Common.FromHexString(mTargetID), System.Security.Cryptography.CipherMode.CBC, System.Security.Cryptography.PaddingMode.PKCS7);
					}
					str = System.Text.Encoding.UTF8.GetString(arrJson);
					dict = MyJson.ConvertFromJsonStringAsDictionary(str);
					if (!str.StartsWith("{") || dict == null || dict.Count == 0)
					{
						LogException($"==>解密失败={str}", "MqttClient_ApplicationMessageReceived");
						Base_HandleError(str, -32700, "解释接收的Json数据出现解释和服务器异常!", -1);
						return;
					}
					//{"error":{"code":53,"message":"53:"},"id":31,"jsonrpc":"2.0"}
				}
				// 接收到消息
				Log(string.Format("MQTT receive  message:<= {0}", str), true);
				if (dict.ContainsKey("method"))
				{
					// Method names travel with dots, for example "webrtc.start", and are mapped to
					// enum names with underscores, matched case-insensitively; SendMsgAsync
					// performs the reverse mapping.
					string strMethodType = dict["method"].ToString().Replace(".", "_");
					MqttMethodType methodType = MqttMethodType.unknown;
					if (!Enum.TryParse(strMethodType, true, out methodType))
					{
						LogException($"==>未知的Method={str}", "MqttClient_ApplicationMessageReceived");
						return;
					}
					await OnMessageHandle(methodType, dict, str, false);
				}
				else if (dict.ContainsKey("id"))
				{
					// A message without a method is treated as a reply; its pending entry is
					// removed first, so a second reply with the same id is only logged and
					// dropped.
					var msgID = Common.GetInteger(dict["id"].ToString());
					if (mDictWaittingReceiveMsgID.ContainsKey(msgID))
					{
						//等待返回的MqttMethodType
						MqttMethodType methodResponseType = mDictWaittingReceiveMsgID[msgID];
						mDictWaittingReceiveMsgID.Remove(msgID);
						await OnMessageHandle(methodResponseType, dict, str, true);
					}
					else
					{
						LogException($"==>找不到匹配的请求msg_id != {msgID}\r\nstr:{str}", "MqttClient_ApplicationMessageReceived");
					}
				}
				else
				{
					LogException($"==>无法解释JSON={str}", "MqttClient_ApplicationMessageReceived");
				}
			}
			catch (Exception ex)
			{
				LogException(ex, "MqttClient_ApplicationMessageReceived");
			}

		}
		/// <summary>
		/// 消息处理Method
		/// </summary>
		/// <param name="methodType">Method type.</param>
		/// <param name="dictJson">Dict json.</param>
		/// <param name="jsonString">JSON string.</param>
		/// <param name="isResponse">If set to <c>true</c> is response.</param>
		private async Task OnMessageHandle(MqttMethodType methodType, Dictionary<object, object> dictJson, string jsonString, bool isResponse)
		{
			try
			{
				// The sharing side rejects any message without an id by publishing a JSON-RPC
				// error, since it must be able to answer each request.
				if (IsSource && !dictJson.ContainsKey("id"))
				{
					LogException(string.Format("没有找到MSG_ID={0}", jsonString), "OnMessageHandle");
					Base_HandleError(jsonString, -32602, "没有找到JSON相应的错误Key", -1);
					return;
				}
				int msgID = 0;
				// On the viewing side a message without an id is still handled, with msgID 0.
				if (dictJson.ContainsKey("id"))
				{
					msgID = Common.GetInteger(dictJson["id"].ToString());
				}
				MqttParams para = new MqttParams();
				para.MethodType = methodType;
				para.MsgID = msgID;
				para.Json = dictJson;
				para.JsonString = jsonString;
				para.IsResponse = isResponse;
				if (IsSource)
					await Peer_HandleMsg(para);
				else
					await Target_HandleMsg(para);
			}
			catch (Exception ex)
			{
				LogException(jsonString + "\r\n" + ex.ToString(), "OnMessageHandle");
			}
		}
		/// <summary>
		/// 发送请求消息
		/// </summary>
		/// <returns><c>true</c>, if the message was published, <c>false</c> otherwise.</returns>
		/// <param name="methodType">Method type.</param>
		/// <param name="objPara">Parameters.</param>
		/// <param name="ignoreResponse">If set to <c>true</c> no response is expected.</param>
		/// <param name="needEncrypt">If set to <c>true</c> encrypt the message.</param>
		async Task<bool> SendMsgAsync(MqttMethodType methodType, object objPara = null, bool ignoreResponse = false, bool needEncrypt = true)
		{
			Dictionary<object, object> dictMsg = new Dictionary<object, object>();
			// Example: webrtc_setFrame is sent as "webrtc.setFrame", the form the receive handler
			// converts back.
			dictMsg.Add("method", methodType.ToString().Replace("_", "."));
			if (objPara != null)
			{
				dictMsg.Add("params", objPara);
			}
			// An id, recorded by CheckID, is added only when a reply is expected, so
			// ignoreResponse messages leave nothing in the pending table.
			if (!ignoreResponse)
			{
				dictMsg.Add("id", CheckID(methodType));
			}
			dictMsg.Add("jsonrpc", "2.0");
			string topic = string.Empty;
			// Registration goes to the register topic and the online notice to the broadcast
			// topic; everything else goes to the per-client topic matching the sender's role.
			switch (methodType)
			{
				case MqttMethodType.register_addClient:
					topic = TopicRegister;
					break;
				case MqttMethodType.notify_online:
					topic = TopicBroadcast;
					break;
				default:
					topic = IsSource ? TopicToClient : TopicToTarget;
					break;
			}
			string strMsg = MyJson.SerializeToJsonString(dictMsg, true);
			byte[] data = System.Text.Encoding.UTF8.GetBytes(strMsg);
			if (needEncrypt && mKeyBytes != null)
			{
				// register_addClient uses TargetID as its IV because no shared IV exists before
				// registration; other requests use the current IV.
				byte[] iv = methodType == MqttMethodType.register_addClient ? Common.FromHexString(mTargetID) : mIVBytes;
				byte[] encData = AES_encrypt(data, mKeyBytes, iv, System.Security.Cryptography.CipherMode.CBC, System.Security.Cryptography.PaddingMode.PKCS7);
				if (encData != null)
				{
					data = encData;
				}
			}
			return await AsyncMqttPublishMessage(topic, data, strMsg);
		}
		/// <summary>
		/// Builds a JSON-RPC reply carrying the request's id and the result, and publishes it on
		/// TopicToClient whichever side is replying.
		/// </summary>
		async Task<bool> SendMsgAsync(int msgID, object objResult, bool needEncrypt = true)
		{
			Dictionary<object, object> dictResult = new Dictionary<object, object>();
			dictResult.Add("jsonrpc", "2.0");
			dictResult.Add("id", msgID);
			dictResult.Add("result", objResult);
			string strResult = MyJson.SerializeToJsonString(dictResult, true);
			byte[] data = System.Text.Encoding.UTF8.GetBytes(strResult);
			if (needEncrypt && mKeyBytes != null)
			{
				// Falls back to the TargetID IV while no IV has been set yet.
				byte[] iv = mIVBytes == null ? Common.FromHexString(mTargetID) : mIVBytes;
				data = AES_encrypt(data, mKeyBytes, iv, System.Security.Cryptography.CipherMode.CBC, System.Security.Cryptography.PaddingMode.PKCS7);
			}
			return await AsyncMqttPublishMessage(TopicToClient, data, strResult);
		}
		async Task<bool> AsyncMqttPublishMessage(string topic, byte[] arrData, string msgJson)
		{
			bool blnResult = false;
			try
			{
				// Payload bytes go out as given, already encrypted when required; msgJson is used
				// only for the log.
				var applicationMessage = new MqttApplicationMessageBuilder()
					.WithTopic(topic)
					.WithPayload(arrData)
					.WithQualityOfServiceLevel(QosLevel)
					.Build();

				var result = await mMqttClient.PublishAsync(applicationMessage);
				// Returns the broker's IsSuccess; a thrown exception gives false.
				blnResult = result.IsSuccess;
				StringBuilder log = new StringBuilder();
				log.AppendLine("MQTT发送数据:");
				log.AppendLine("Topic:" + topic);
				log.AppendLine("QosLevel:" + QosLevel.ToString());
				log.AppendLine("Data:" + msgJson);
				if (result != null)
				{
					log.AppendLine("IsSuccess:" + result.IsSuccess.ToString());
					log.AppendLine("ReasonCode:" + result.ReasonCode.ToString());
					if (result.ReasonString != null)
					{
						log.AppendLine("ReasonString:" + ((Object)result.ReasonString).ToString());
					}
				}
				Log(log.ToString(), result.IsSuccess);
			}
			catch (Exception ex)
			{
				LogException(ex, "MQTT发送数据异常");
			}
			return blnResult;
		}

		int CheckID(MqttMethodType methodType)
		{
			// Example: with mIncrID at 1234567 this returns 1234568 and records it with
			// methodType, so the reply can be routed to the same handler case.
			mIncrID++;
			mDictWaittingReceiveMsgID.Add(mIncrID, methodType);
			return mIncrID;
		}

		#region --> 重置Mqtt
		/// <summary>
		/// 重置Mqtt
		/// </summary>
		public void ResetMqtt()
		{
			// Goes through the property setters so the key and IV byte arrays are cleared as well,
			// and the empty url skips parsing.
			Key = string.Empty;
			IV = string.Empty;
			MqttClientID = string.Empty;
			MqttUserName = string.Empty;
			MqttPassword = string.Empty;
			MqttUrl = string.Empty;
			MqttPort = 0;
			Turn.UserName = string.Empty;
			Turn.Password = string.Empty;
			Turn.ListUrls.Clear();

		}
		#endregion

		#region --> 远程协助
		/// <summary>
		/// 设置新的分辨率
		/// </summary>
		public void SetResolution()
		{
			// Sends the current screen's width and height; the viewer applies them in
			// OnHandleResolution.
			SendMsgAsync(MqttMethodType.webrtc_setNewResolution, GetResolution());
		}

		#endregion

		#region --> 流程控制
		/// <summary>
		/// Sets the frame as HD.
		/// </summary>
		/// <param name="maxWidth">Max width.</param>
		public void SetFrameAsHD(int maxWidth = 1080)
		{
			// Scales the frame so its shorter side is at most maxWidth while keeping the aspect
			// ratio, with integer division. Example: 1440x2560 with 1080 gives 1080x1920, and
			// 2560x1440 gives 1920x1080.
			int deviceWidth = (int)DeviceSize.Width;
			int deviceHeight = (int)DeviceSize.Height;
			if (deviceWidth < deviceHeight)
			{
				if (deviceWidth > maxWidth)
				{
					deviceHeight = maxWidth * deviceHeight / deviceWidth;
					deviceWidth = maxWidth;
				}
			}
			else
			{
				if (deviceHeight > maxWidth)
				{
					deviceWidth = maxWidth * deviceWidth / deviceHeight;
					deviceHeight = maxWidth;
				}
			}
			SetFrame(Fps, Quality, deviceWidth, deviceHeight);
		}
		/// <summary>
		/// 设置FPS和分辨率
		/// </summary>
		/// <param name="fps">Fps.</param>
		/// <param name="quality">Quality.</param>
		/// <param name="width">Screen width.</param>
		/// <param name="height">Screen height.</param>
		/// <param name="qualityType">Quality type.</param>
		public void SetFrame(int fps, RTCQuality quality, int width = 0, int height = 0, RTCQualityType qualityType = RTCQualityType.Default)
		{
			CGSize size = DeviceSize;
			if (width > 0 && height > 0)
			{
				size = new CGSize(width, height);
			}
			else if (DeviceType == MqttDeviceType.Biz_Android_Daemon || DeviceType == MqttDeviceType.Android)
			{
				size = new CGSize(DeviceSize.Width / 2, DeviceSize.Height / 2);
				int maxWidth = 540;
				if (size.Width < maxWidth)
				{
					size = new CGSize(maxWidth, (DeviceSize.Height * maxWidth) / DeviceSize.Width);
				}
			}
			// When both width and height are zero or less, this replaces whatever the Android
			// branch chose, so the halving only remains when exactly one dimension was given.
			if (width<=0 && height <= 0)
			{
				size = GetSuitSize(qualityType, (int)DeviceSize.Width, (int)DeviceSize.Height);
			}
			// Clamps fps: zero or less becomes 15, and 90 becomes 60.
			if (fps <= 0)
			{
				fps = 15;
			}
			else if (fps > 60)
			{
				fps = 60;
			}
			Fps = fps;
			Quality = quality;
			ScreenWidth = (int)size.Width;
			ScreenHeight = (int)size.Height;
			QualityType = qualityType;
			// The order width, height, fps, quality is the order the sharing side reads in its
			// webrtc_setFrame case.
			List<object> para = new List<object>();
			para.Add(ScreenWidth);
			para.Add(ScreenHeight);
			para.Add(Fps);
			para.Add((int)Quality);
			SendMsgAsync(MqttMethodType.webrtc_setFrame, para);
		}

		/// <summary>
		/// 停止
		/// </summary>
		public void Stop(bool callbackWhenStop=true)
		{
			try
			{
                Log("Stop", true);
                MyLog.LogStack(PeerName);
				// Statistics are stopped and reported before the flags below are cleared.
				if (callbackWhenStop)
				{
					OnStopAndResetStatistics();
				}
				mIsStarted = false;
				mSkipFirstFps = false;
				mIsRegistered = false;
				mTimes = 0;
				if (mTimerSendRegister != null)
				{
					// The interval is put back to one second so the next session's first retries
					// are not slowed down.
					mTimerSendRegister.Interval = 1000;
					mTimerSendRegister.Stop();
				}
				// Pending requests are dropped, so late replies from this session are logged as
				// unmatched.
				mDictWaittingReceiveMsgID.Clear();
				// MQTT is closed before the RTC session, and CloseMqttAsync detaches the
				// disconnect handler, so no reconnect is triggered.
				CloseMqttAsync();
				StopRTC();
				ThreadMgr.Abort(mStartMqtthread);
				mStartMqtthread = null;
				// Start calls Stop(false), so during a restart the Stop step is raised only if the
				// peer was connected.
				if (IsConnected || callbackWhenStop)
				{
					Event.Step = RTCStep.Stop;
					OnSignalCallback(this, Event);
				}

			}
			catch (Exception e)
			{
				LogException(e, "Stop");
			}
		}
		public void StartShare(bool forceRestart = true, RTCMode mode = RTCMode.ScreenShare)
		{
			// Defaults to RTCMode.ScreenShare; both public entry points restart by default.
			Start(mode, forceRestart);
		}

		public void StartView(bool forceRestart = true)
		{
			Start(RTCMode.ScreenViewer, forceRestart);
		}
		/// <summary>
		/// 开始
		/// </summary>
		/// <param name="mode"></param>
		private void Start(RTCMode mode, bool forceRestart)
		{

			try
			{
				mMqttStartTime = DateTimeOffset.Now;
				// The name carries a timestamp and a random suffix, so it will almost always
				// differ from PeerName and the block below runs on each Start.
				string tmpPeerName = GetPeerName(mDeviceType, mFeatureType, mMode, mTargetID, mClientID, true);
				Log(string.Format("StartRTC PeerName={0} forceRestart={1}", tmpPeerName, forceRestart), true);

				// TargetID, the broker url and a positive port are required in every mode,
				// ClientID only for a viewer; each failure is reported through OnHandleError and
				// nothing is opened.
				if (string.IsNullOrEmpty(mTargetID))
				{
					OnHandleError(RTCStep.Mqtt, RTCErrorType.StartError, "RTCClient.TargetID Can't null");
					return;
				}
				if (mode == RTCMode.ScreenViewer && string.IsNullOrEmpty(mClientID))
				{
					OnHandleError(RTCStep.Mqtt, RTCErrorType.StartError, "RTCClient.ClientID Can't null");
					return;
				}
				if (string.IsNullOrEmpty(mMqttUrl))
				{
					OnHandleError(RTCStep.Mqtt, RTCErrorType.StartError, "RTCClient.MqttUrl Can't null");
					return;
				}
				if (mMqttPort <= 0)
				{
					OnHandleError(RTCStep.Mqtt, RTCErrorType.StartError, "RTCClient.MqttPort should > 0");
					return;
				}
                bool restartMqtt = false;
                if (PeerName != tmpPeerName || forceRestart)
                {
                    // An existing peer is stopped and removed from MyRTC before the instance is
                    // registered again under the new name.
                    if (!string.IsNullOrEmpty(PeerName))
                    {
                        Stop(false);
                        MyRTC.RemoveClient(PeerName);
                        restartMqtt = true;
                    }
                    PeerName = tmpPeerName;
                    MyRTC.GetClient(PeerName, this, false, true);
                }
                mMode = mode;
				HasICEConnected = false;
				// After a Stop the pending table is already clear, so ResetRTC runs only when no
				// previous peer was stopped.
				if(!restartMqtt)
				ResetRTC();
				// Blocks the calling thread until the connection attempt completes, which can take
				// up to the 30-second connect timeout.
				if (OpenMqttAsync(mMqttUrl, false).Result == false)
				{
					OnHandleError(RTCStep.Mqtt, RTCErrorType.StartError, "CreateMqtt failed");
				}
			}
			catch (Exception e)
			{
				OnHandleError(RTCStep.Mqtt, RTCErrorType.StartError, e.ToString());
			}
		}

		public override bool SetScreenIndex(int screenIndex, int screenWidth = 0, int screenHeight = 0, bool showMouse = true, RTCQualityType qualityType = RTCQualityType.Default, int fps = -1, RTCScreenState screenState = RTCScreenState.None)
		{
			int oldIndex = ScreenIndex;
			var listScreen = GetScreensBySort(false);
			// A negative index keeps the current screen, and an index past the end is clamped to
			// the last screen.
			if (screenIndex < 0)
				screenIndex = ScreenIndex;
			if (screenIndex >= listScreen.Count)
				screenIndex = listScreen.Count - 1;
			if (qualityType == RTCQualityType.None)
				qualityType = QualityType;
			var rect = listScreen[screenIndex];
			var size = GetSuitSize(qualityType, (int)rect.Width, (int)rect.Height);
			// Missing dimensions are taken from the size GetSuitSize chooses for that screen and
			// quality.
			if (screenWidth <= 0)
				screenWidth = (int)size.Width;
			if (screenHeight <= 0)
				screenHeight = (int)size.Height;
			bool blnResult = base.SetScreenIndex(screenIndex, screenWidth, screenHeight, showMouse, qualityType, fps, screenState);
			if (blnResult)
			{
				//ScreenIndex 变化，或屏幕状态变化
				if (screenIndex != oldIndex || screenState != RTCScreenState.None)
					SetResolution();
			}
			return blnResult;
		}

		public override void ResetRTC()
		{
			base.ResetRTC();
			mHasImage = false;
			ErrorStatus = RTCStatus.None;
			mDictWaittingReceiveMsgID.Clear();
			// Seeds the id counter from a GUID so ids from a new session are unlikely to coincide
			// with ids of an earlier one.
			mIncrID = new Random(BitConverter.ToInt32(Guid.NewGuid().ToByteArray(), 0)).Next(1000000, 2000000);
		}

		/// <summary>
		/// 需要监听的底层的回调
		/// </summary>
		/// <param name="args"></param>
		/// <param name="sender"></param>
		protected override void OnHandleSignalCallback(object sender, RTCEventArgs e)
		{
			// 记录当前的状态
			var method = e.MethodType;
			switch (method)
			{
				case MqttMethodType.register_addClient:
					{
						// The statistics record the first registration and the first webrtc.start
						// only; later ones leave the timestamps as they are.
						if (mStatistics.Timestamps.MqttMatch == DateTime.MinValue)
						{
							mStatistics.Timestamps.MqttMatch = DateTime.UtcNow;
							mStatistics.LogAddByKey(MqttMethodType.register_addClient.ToString());
						}

						break;
					}
				case MqttMethodType.webrtc_start:
					{
						if (mStatistics.Timestamps.WebrtcStart == DateTime.MinValue)
						{
							mStatistics.Timestamps.WebrtcStart = DateTime.UtcNow;
							mStatistics.LogAddByKey(MqttMethodType.webrtc_start.ToString());
						}

						break;
					}
			}

			switch (e.Step)
			{
				// On the viewing side, once its answer is set locally, the answer SDP is pushed to
				// the sharer.
				case RTCStep.SetRemoteAnswer:
					if (!IsSource)
					{
						List<object> para = new List<object>();
						para.Add(mAnswerSdp);
						SendMsgAsync(MqttMethodType.webrtc_setRemoteSDP, para);
					}
					break;
				// The local SDP is pushed to the other peer, which applies it in its
				// webrtc_setRemoteSDP handler.
				case RTCStep.SetRemoteSdp:
					{
						List<object> para = new List<object>();
						para.Add(mLocalSdp);
						SendMsgAsync(MqttMethodType.webrtc_setRemoteSDP, para);

					}
					break;
				case RTCStep.SetRemoteIce:
					{
						List<object> para = new List<object>();
						para.Add(mLocalIce);
						SendMsgAsync(MqttMethodType.webrtc_setRemoteICE, para);
					}
					break;
				case RTCStep.RtcStats:
					// 忽略第一次的FPS
					if (!mSkipFirstFps)
					{
						mSkipFirstFps = true;
						return;
					}
					{
						if (OnFps != null)
							OnFps.Invoke(sender, e);
						//此时已经开始传输图像，附带发送码流信息
						OnSignalCallback(this, e);
					}
					break;
				case RTCStep.IceState:
					// 记录地址信息
					if (!HasICEConnected && (IceState == RTCIceState.IceConnected || IceState == RTCIceState.IceCompleted))
					{
						HasICEConnected = true;
						if (mStatistics.Timestamps.IceConnected == DateTime.MinValue)
						{
							mStatistics.Timestamps.IceConnected = DateTime.UtcNow;
							mStatistics.LogAddByKey("IceConnected");
						}
						// The sharing side reports at once; the viewing side starts the report
						// only if it has already received an image, otherwise
						// OnHandleVideoCallback starts it when the first frame arrives.
						if (IsSource)
						{
							mHasImage = true;
							ReportFpsCollectionOnConnected(false);
						}
						else if (IceState == RTCIceState.IceConnected)
						{
							if (mHasImage)
								StartFpsCollectionReport();
						}
					}
					else if (IceState >= RTCIceState.IceFailed)
					{
						ErrorStatus = RTCStatus.Error;
					}
					OnSignalCallback(this, e);
					break;
				default:
					OnSignalCallback(this, e);
					break;
			}
		}

		private void StartFpsCollectionReport()
		{
			// Runs ReportFpsTask on its own thread, because it blocks for up to 5 seconds waiting
			// for stats.
			Thread Reportthread = ThreadMgr.Start(ReportFpsTask);
		}
		/// <summary>
		/// Media Stop And Fps report
		/// </summary>
		private void OnStopAndResetStatistics()
		{
			// mStatistics exists only once TargetDevice has been set, so without a device there is
			// nothing to stop.
			if (TargetDevice == null)
				return;
			mStatistics.StopTimer();
            mStatistics.ReportFpsCollection(0);

        }
		public virtual void ReportFpsCollectionOnConnected(bool isReconnect = false)
		{
			// Runs on a separate thread because WaitOne blocks for up to 5 seconds. The statistics
			// timer is started only for a first connection, and only a viewer reports
			// FirstConnected; a CandidateStats step is raised whether or not the stats arrived.
			Thread thread = ThreadMgr.Start(() =>
			{
				try
				{
					//等待画面的回调后再上报第一帧速度
					mStatistics.Timestamps.FirstImage = DateTime.UtcNow;
                    
					PrintRtcState();
					if (!isReconnect)
						mStatistics.StartTimer(this);
					//延时5秒,有可能RtcStats还没回来，注意不能因为RtcStats阻塞了BfsCore
					WaitOne(RTCStep.RtcStats, 5);
					if (!IsSource)
					{
						if (!isReconnect)
						{
							mStatistics.ReportFpsCollection(new RTCError() { Status = RTCStatus.FirstConnected });
						}
					}
					OnSignalCallback(this, new RTCEventArgs() { Step = RTCStep.CandidateStats });

				}
				catch (Exception e)
				{
					Console.WriteLine(e.ToString());
				}
			});
		}
		/// <summary>
		/// 设置当前图块
		/// </summary>
		protected override void OnHandleVideoCallback(object sender, RTCEventArgs e)
		{
			// Reacts only to the first frame after start: it marks the image as present, arms the
			// skipping of the next stats step and starts the connected report; every frame is
			// still passed to the base class.
			if (!mHasImage && mIsStarted)
			{
				mHasImage = true;
				mSkipFirstFps = false;
				if (e != null && e.Image != null)
				{
					Log(string.Format("Image:{0}X{1}, ImageRotate:{2}", (long)e.Image.Size.Width, (long)e.Image.Size.Height, e.ImageRotate), true);
				}
				ReportFpsCollectionOnConnected(false);
			}
			base.OnHandleVideoCallback(sender, e);
		}

		#region --> 获取屏幕
		/// <summary>
		/// Gets the resolution.
		/// </summary>
		/// <returns>The resolution.</returns>
		protected Dictionary<object, object> GetResolution(bool refreshScreen = true)
		{
			Dictionary<object, object> dictResolution = new Dictionary<object, object>();
			// The screen list is refreshed unless capture comes from a local receiving process, in
			// which case the existing mListScreen is used.
			if (CaptureMode != RTCCaptureMode.LocalProcessReceive)
			{
				GetScreensBySort(refreshScreen);
			}
			// Produces the "screen_width" and "screen_height" keys that OnHandleResolution reads
			// on the other side.
			var rect = mListScreen[ScreenIndex];
			dictResolution.Add("screen_width", (int)rect.Width);
			dictResolution.Add("screen_height", (int)rect.Height);
			return dictResolution;
		}
		/// <summary>
		/// Handles the resolution.
		/// </summary>
		/// <param name="dictResolution">Dictionary resolution.</param>
		protected void OnHandleResolution(Dictionary<object, object> dictResolution)
		{
			if (dictResolution == null)
				return;
			// Both keys must be present; the values go through Convert.ToInt32, so any numeric
			// type the JSON parser yields is accepted.
			if (dictResolution.ContainsKey("screen_width") && dictResolution.ContainsKey("screen_height"))
			{
				int width = Convert.ToInt32(dictResolution["screen_width"]);
				int height = Convert.ToInt32(dictResolution["screen_height"]);
				DeviceSize = new CGSize(width, height);
				OnSignalCallback(this, new RTCEventArgs() { Step = RTCStep.SetResolution });
			}
		}
		#endregion

		#endregion

		#region --> 辅助方法

		/// <summary>
		/// Gets the mqtt screen time.
		/// </summary>
		/// <returns>The mqtt screen time.</returns>
		protected override StringBuilder GetFps()
		{
			var sb = base.GetFps();
			// Viewers also print the timing entries logged under DeviceKey, such as the one
			// written in OpenMqttAsync.
			if (mMode == RTCMode.ScreenViewer)
			{
				sb.AppendLine("ViewerScreen");
				sb.AppendLine(MyLog.LogGetByKey(DeviceKey));
			}
			return sb;
		}

		/// <summary>
		/// Gets the peer name.
		/// </summary>
		/// <returns>The peer name.</returns>
		/// <param name="deviceType">Device type.</param>
		/// <param name="featureType">Feature type.</param>
		/// <param name="mode">Mode.</param>
		/// <param name="targetID">Target I.</param>
		/// <param name="clientID">Client I.</param>
		public static string GetPeerName(MqttDeviceType deviceType, MqttFeatureType featureType, RTCMode mode, string targetID, string clientID, bool newName = false)
		{
			// Example: "T1", RemoteControl, ScreenViewer and Android give
			// "T1_RemoteControl_ScreenViewer_Android"; with newName, a 12-hour-clock timestamp and
			// six hex characters of a GUID are appended.
			string str = string.Format("{0}_{1}_{2}_{3}", targetID, featureType.ToString(), mode.ToString(), deviceType.ToString());
			if (newName)
			{
				str = string.Format("{0}_{1}_{2}", str, System.DateTime.Now.ToString("yyyyMMddhhmmss"), Guid.NewGuid().ToString("N").Substring(0, 6));
			}
			return str;
		}
		/// <summary>
		/// Sets the URL and port.
		/// </summary>
		/// <param name="urlAndPort">URL and port.</param>
		public void SetUrlAndPort(string urlAndPort)
		{
			if (string.IsNullOrEmpty(urlAndPort))
				return;
			var index = urlAndPort.LastIndexOf(':');
			if (index > 0)
			{
				var port = Common.GetInteger(urlAndPort.Substring(index + 1));
				if (port > 0)
				{
					mMqttUrl = urlAndPort.Substring(0, index);
					mMqttPort = port;
					if (mMqttUrl.StartsWith("tcp://", StringComparison.OrdinalIgnoreCase))
					{
						mMqttUrl = mMqttUrl.Substring("tcp://".Length);
					}
				}
			}

		}


		/// <summary>
		/// Start the MQTT Background Thread
		/// </summary>
		void StartMqttLoop()
		{
			// Reconnects call MqttClient_Connected again, and this check keeps a second peer
			// thread from starting while the first still runs.
			if (ThreadMgr.CheckThreadIsAlive(mStartMqtthread))
			{
				Log("StartStartMqttPeer ThreadIsAlive", true);
				return;
			}
			mStartMqtthread = ThreadMgr.Start(StartMqttPeer, PeerName);
		}
		/// <summary>
		/// 创建Mqtt所需的线程
		/// </summary>
		void StartMqttPeer()
		{
			try
			{
				// The name is captured so errors raised by this thread name the peer it was
				// started for, even if Start has renamed the instance meanwhile.
				string peer = PeerName;
				if (IsSource)
				{
					//等待远端注册
					if (!WaitOne(RTCStep.MqttRegister, RTCTimeOutRegister))
					{
						OnHandleError(RTCStep.MqttRegister, RTCErrorType.RegisterTimeout, string.Empty, peer);
						return;
					}
					if (!WaitOne(RTCStep.Start, RTCTimeOutRegister))
					{
						OnHandleError(RTCStep.Start, RTCErrorType.StartError, "Start", peer);
						return;
					}
					if (!WaitOne(RTCStep.SetRemoteAnswer, RTCTimeOutRegister))
					{
						OnHandleError(RTCStep.SetRemoteAnswer, RTCErrorType.GetAnswerSdpTimeout, string.Empty, peer);
						return;
					}
					if (!WaitOne(RTCStep.SetRemoteIce, RTCTimeOutRegister))
					{
						OnHandleError(RTCStep.SetRemoteIce, RTCErrorType.GetRemoteIceTimeout, string.Empty, peer);
						return;
					}
				}
				else
				{
					// The viewing side starts its RTC session first, then begins the register
					// retries.
					if (!StartRTC(Mode, false))
					{
						OnHandleError(RTCStep.Start, RTCErrorType.StartError, "Start", peer);
						return;
					}
					//mqtt断开 如果 没有注册上会重新注册一次
					TimerSendRegisterClient();
					// 等收到注册成功的消息
					if (!WaitOne(RTCStep.MqttRegister, RTCTimeOutRegister))
					{
						// A timeout is reported only if registration has not succeeded meanwhile;
						// either way the thread ends here.
						if (!mIsRegistered)
							OnHandleError(RTCStep.MqttRegister, RTCErrorType.RegisterTimeout, string.Empty, peer);
						return;
					}
					// 等收到offer信息
					if (!WaitOne(RTCStep.MqttWaitingSdp, RTCTimeOutRecvMsg))
					{
						OnHandleError(RTCStep.MqttWaitingSdp, RTCErrorType.GetOfferSdpTimeout, string.Empty, peer);
						return;
					}
					// 请求 Remote ICE
					int timeLeft = 0;
					int waitSecond = 3;
					// Polls in 3-second steps and asks for ICE after each miss. With
					// RTCTimeOutRecvMsg at 20, requests go out at 3, 6, 9, 12, 15 and 18 seconds,
					// and the error is raised when timeLeft reaches 21.
					while (!WaitOne(RTCStep.MqttWaitingICE, waitSecond))
					{
						timeLeft += waitSecond;
						if (timeLeft > RTCTimeOutRecvMsg)
						{
							OnHandleError(RTCStep.MqttWaitingICE, RTCErrorType.GetRemoteIceTimeout, string.Empty, peer);
							return;
						}
						SendMsgAsync(MqttMethodType.webrtc_getICE);
					}
				}
			}
			catch (Exception e)
			{
				LogException(e, "StartMqttPeer");
			}
		}
		bool OnAnswerSdp(Dictionary<object, object> dict, bool getAnswer)
		{
			bool blnResult = false;
			object value = null;
			// The SDP may come in a reply ("result") or in a request ("params").
			if (dict.ContainsKey("result"))
			{
				value = dict["result"];
			}
			else if (dict.ContainsKey("params"))
			{
				value = dict["params"];
			}
			else
			{
				Log("Json格式错误", false);
				return blnResult;
			}
			string strValue = string.Empty;
			//Mqtt以前的版本传回的数据无“”
			if (value is List<object>)
			{
				strValue = (value as List<object>)[0].ToString();
			}
			else if (value is string)
			{
				strValue = value.ToString();
				var msg = JsonParser.ParseJson(strValue);
				if (msg != null && msg is IJsonArray)
				{
					strValue = (msg as IJsonArray)[0].ToString();
				}
			}
			// An empty value or "{}" is rejected, so the caller sees false and does not reply.
			if (!string.IsNullOrEmpty(strValue) && strValue != "{}")
			{
				// true applies the text as the answer (sharing side), false as the remote SDP
				// (viewing side).
				if (getAnswer)
				{
					this.SetAnswerSdp(strValue);
				}
				else
				{
					this.SetRemoteSdp(strValue);
				}
				blnResult = true;
			}
			return blnResult;
		}
		/// <summary>
		/// Ons the ice.
		/// </summary>
		/// <returns><c>true</c>, if ice was oned, <c>false</c> otherwise.</returns>
		/// <param name="dict">Dict.</param>
		bool OnIceMessage(Dictionary<object, object> dict)
		{
			bool blnResult = false;
			object value = null;
			if (dict.ContainsKey("result"))
			{
				value = dict["result"];
			}
			else if (dict.ContainsKey("params"))
			{
				value = dict["params"];
			}
			else
			{
				Log("Json格式错误", false);
				return blnResult;
			}
			//Mqtt以前的版本传回的数据无“”
			if (value is List<object>)
			{
				// Dictionary items are serialized back to JSON text and applied as one candidate;
				// other items go through setIce, which also splits arrays.
				foreach (var item in value as List<object>)
				{
					if (item is Dictionary<object, object>)
					{
						string ice = MyJson.SerializeToJsonString(item, true);
						this.SetRemoteIce(ice);
					}
					else
					{
						setIce(item.ToString());
					}
				}
				// Counts as handled for any list, including an empty one.
				blnResult = true;
			}
			else if (value is string)
			{
				setIce(value.ToString());
				blnResult = true;
			}
			return blnResult;
		}
		void setIce(string ice)
		{
			var jsonReceived = JsonParser.ParseJson(ice);
			// A JSON array is split into one SetRemoteIce call per element; any other text is
			// passed as a single candidate.
			if (jsonReceived is IJsonArray)
			{
				foreach (var item in jsonReceived as JsonArray)
				{
					this.SetRemoteIce(JsonParser.SaveString(item));
				}
			}
			else
			{
				this.SetRemoteIce(ice);
			}
		}
		/// <summary>
		/// 发送 webrtc.start 请求
		/// </summary>
		async Task SendWebrtcStartAsync()
		{
			// The parameter order, ICE policy, new session id, codec, keep-last-connection flag
			// and hardware-acceleration flag, is the order Peer_HandleMsg reads by position.
			List<object> para = new List<object>();
			para.Add((int)mIcePolicy);
			para.Add(Guid.NewGuid().ToString("N"));
			para.Add((int)mCodecType);
			para.Add(mIsKeepLastConnection);
			para.Add(mIsHardwareAcceleration);
			await SendMsgAsync(MqttMethodType.webrtc_start, para);
		}
		/// <summary>
		/// 观看端的消息处理
		/// </summary>      
		async Task Target_HandleMsg(MqttParams para)
		{
			bool handled = false;
			try
			{
				try
				{
					Dictionary<object, object> dictResult = new Dictionary<object, object>();
					switch (para.MethodType)
					{
						case MqttMethodType.webrtc_start:
							if (para.Json.ContainsKey("result"))
							{
								dictResult = para.Json["result"] as Dictionary<object, object>;
								// The reply's "encode" value decides the next step: "hardware"
								// requests the SDP, "software" sends nothing further here, and any
								// other value sends webrtc.start again.
								if (dictResult.ContainsKey("encode"))
								{
									OnHandleSignalCallback(this, new RTCEventArgs() { MethodType = MqttMethodType.webrtc_start });
									string strEncode = dictResult["encode"].ToString();
									if (strEncode == "hardware")
									{
										await SendMsgAsync(MqttMethodType.webrtc_getSDP);
									}
									else if (strEncode != "software")
									{
										await SendWebrtcStartAsync();
									}
									handled = true;
								}
								if (dictResult.ContainsKey("resolution"))
								{
									OnHandleResolution(dictResult["resolution"] as Dictionary<object, object>);
								}
							}
							break;
						case MqttMethodType.webrtc_getSDP:
							if (OnAnswerSdp(para.Json, false))
								handled = true;
							break;
						case MqttMethodType.webrtc_getICE:
							if (OnIceMessage(para.Json))
								handled = true;
							break;
						case MqttMethodType.webrtc_setRemoteSDP:
							// Only an incoming request is applied and acknowledged; a reply to
							// this side's own setRemoteSDP request is left unhandled and just
							// logged.
							if (!para.IsResponse && OnAnswerSdp(para.Json, false))
							{
								await SendMsgAsync(para.MsgID, "ok");
								handled = true;
							}
							break;
						case MqttMethodType.webrtc_setRemoteICE:
							if (!para.IsResponse && OnIceMessage(para.Json))
							{
								await SendMsgAsync(para.MsgID, "ok");
								Event.Step = RTCStep.SetRemoteIce;
								OnSignalCallback(this, Event);
								handled = true;
							}
							break;
						case MqttMethodType.webrtc_stop:
							StopRTC();
							await SendMsgAsync(para.MsgID, "ok");
							handled = true;
							break;
						case MqttMethodType.webrtc_getResolution:
							if (para.Json.ContainsKey("result"))
							{
								dictResult = para.Json["result"] as Dictionary<object, object>;
								OnHandleResolution(dictResult);
							}
							break;
						case MqttMethodType.webrtc_setResolution:
						case MqttMethodType.webrtc_setNewResolution:
							if (para.Json.ContainsKey("params"))
							{
								dictResult = para.Json["params"] as Dictionary<object, object>;
								OnHandleResolution(dictResult);
							}
							break;
						case MqttMethodType.notify_online:
							// The sharer came online, so registration is forced again, subject to
							// the 10-attempt cap.
							TimerSendRegisterClient(true);
							handled = true;
							break;
						case MqttMethodType.register_addClient:
							// Only the first REGISTER_OK is accepted; after it the IV switches to
							// ClientID, matching the switch the sharer makes before replying.
							if (para.Json.ContainsKey("result") && !mIsRegistered)
							{
								dictResult = para.Json["result"] as Dictionary<object, object>;
								if (dictResult.ContainsKey("code") && dictResult["code"].ToString() == "REGISTER_OK")
								{
									mIsRegistered = true;
									Set(RTCStep.MqttRegister);
									IV = ClientID;
									if (mTimerSendRegister != null)
										mTimerSendRegister.Stop();

									// Statistics are updated before webrtc.start is sent, so the
									// registration time is recorded ahead of the start request.
									OnHandleSignalCallback(this, new RTCEventArgs() { MethodType = MqttMethodType.register_addClient });
									await SendWebrtcStartAsync();
									handled = true;
								}
							}
							break;
					}
				}
				catch (Exception ex)
				{
					LogException(para.JsonString + "\r\n" + ex.ToString(),
								"Target_HandleReceive::" + para.MethodType.ToString());
				}
			}
			finally
			{
				// Cases that did not reach handled, including ones that threw, are logged with
				// their JSON.
				if (!handled)
				{
					Log(string.Format("{0}:{1}", para.MethodType.ToString(), para.JsonString), true);
				}
			}
		}
		/// <summary>
		/// 共享端的消息处理
		/// </summary>
		/// <param name="para">Message parameters.</param>
		async Task Peer_HandleMsg(MqttParams para)
		{
			try
			{
				Dictionary<object, object> dictResult = new Dictionary<object, object>();
				switch (para.MethodType)
				{
					case MqttMethodType.notify_online:
						await SendMsgAsync(para.MsgID, "ok");
						break;
					case MqttMethodType.webrtc_start:
						{
							// A repeated start while already started is ignored without any reply.
							if (IsStarted)
								return;
							// Sets the Start step first, so StartMqttPeer moves on even if
							// starting RTC fails below.
							Set(RTCStep.Start);
							int icePolicy = 0;
							string sessionID = string.Empty;
							int codecType = 0;
							bool keepLastConnection = false;
							bool hardwareAcceleration = false;
							if (para.Json.ContainsKey("params"))
							{
								// Values are read by position, and missing positions keep their
								// defaults, so a shorter list from another peer is accepted.
								var listPara = para.Json["params"] as List<object>;
								if (listPara != null)
								{
									if (listPara.Count > 0)
										icePolicy = Convert.ToInt32(listPara[0]);
									if (listPara.Count > 1)
										sessionID = listPara[1].ToString();
									if (listPara.Count > 2)
										codecType = Convert.ToInt32(listPara[2]);
									if (listPara.Count > 3)
										keepLastConnection = Convert.ToBoolean(listPara[3]);
									if (listPara.Count > 4)
										hardwareAcceleration = Convert.ToBoolean(listPara[4]);
								}
							}
							bool blnStarted = StartRTC(mMode, true);
							dictResult.Add("encode", blnStarted ? "software" : "error");
							dictResult.Add("resolution", GetResolution(true));
							// Replies with "software" on success or "error" otherwise, plus the
							// current resolution; the viewer resends webrtc.start on any value
							// other than "software" or "hardware".
							await SendMsgAsync(para.MsgID, dictResult, true);
							break;
						}
					case MqttMethodType.webrtc_getSDP:
						// No reply is sent while there is no local SDP, so the requester's pending
						// entry remains.
						if (!string.IsNullOrEmpty(mLocalSdp))
						{
							await SendMsgAsync(para.MsgID, mLocalSdp);
						}
						break;
					case MqttMethodType.webrtc_getICE:
						if (!string.IsNullOrEmpty(mLocalIce))
						{
							List<object> ices = new List<object>();
							foreach (var item in mLocalIceList)
							{
								ices.Add(MyJson.ConvertFromJsonString(item));
							}
							// The candidates go out as one JSON array string, which the viewer's
							// setIce splits back into single candidates.
							await SendMsgAsync(para.MsgID, MyJson.ConvertToJsonString(ices));
						}
						break;
					case MqttMethodType.webrtc_setRemoteSDP:
						if (!para.IsResponse)
						{
							// The step is set before the answer is applied, which releases
							// StartMqttPeer's wait for the answer.
							Set(RTCStep.SetRemoteAnswer);
							OnAnswerSdp(para.Json, true);
							await SendMsgAsync(para.MsgID, "ok");
						}
						break;
					case MqttMethodType.webrtc_setRemoteICE:
						if (!para.IsResponse)
						{
							Set(RTCStep.SetRemoteIce);
							OnIceMessage(para.Json);
							await SendMsgAsync(para.MsgID, "ok");
							Event.Step = RTCStep.SetRemoteIce;
							OnSignalCallback(this, Event);
						}
						break;
					case MqttMethodType.webrtc_setFrame:
						{
							var listSettings = para.Json["params"] as List<object>;
							// At least width and height are required; fps and quality are
							// optional, and a width or height of zero or less keeps the current
							// value.
							if (listSettings == null || listSettings.Count < 2)
								return;
							int width = Convert.ToInt32(listSettings[0]);
							int height = Convert.ToInt32(listSettings[1]);
							int fps = mFps;
							int quality = (int)mQuality;
							if (width <= 0)
								width = mScreenWidth;
							if (height <= 0)
								height = mScreenHeight;
							if (listSettings.Count > 2)
							{
								fps = Convert.ToInt32(listSettings[2]);
							}
							if (listSettings.Count > 3)
							{
								quality = Convert.ToInt32(listSettings[3]);
							}
							SetOptions(fps, width, height, ScreenIndex, quality, ShowMouse, QualityType, RTCScreenState.None);
							await SendMsgAsync(para.MsgID, "ok");
							OnSignalCallback(this, new RTCEventArgs() { Step = RTCStep.SetFrame });
							break;
						}
					case MqttMethodType.webrtc_stop:
						StopRTC();
						await SendMsgAsync(para.MsgID, "ok");
						break;
					case MqttMethodType.webrtc_getResolution:
						await SendMsgAsync(para.MsgID, GetResolution(true));
						break;
					case MqttMethodType.query:
						{
							Dictionary<object, object> dictQuery = new Dictionary<object, object>();
							dictQuery.Add("os", "mac");
							dictQuery.Add("code", "REGISTER_OK");
							dictQuery.Add("hardware", Common.GetSoftVersionInt().ToString());
							dictQuery.Add("encode", "hardware");
							await SendMsgAsync(para.MsgID, dictQuery);
							break;
						}
					case MqttMethodType.register_addClient:
						{
							// The first parameter is the viewer's ClientID, which must be known
							// before subscribing to TopicToTarget.
							var listPara = para.Json["params"] as List<object>;
							if (listPara == null || listPara.Count == 0)
							{
								await Base_HandleError(para.JsonString, -32700, "解释接收的Json数据出现解释和服务器异常!", -1);
								return;
							}
							Set(RTCStep.MqttRegister);
							ClientID = (string)listPara[0];
							await SubcribebTopic(TopicToTarget);
							dictResult.Add("code", "REGISTER_OK");
							dictResult.Add("hardware", Common.GetSoftVersionInt().ToString());
							// The heartbeat value is 86400, the number of seconds in a day.
							dictResult.Add("heartbeat", 60 * 60 * 24);
							// The IV is switched before replying, but the reply is sent
							// unencrypted, so the viewer can read it before it switches its own
							// IV.
							IV = mClientID;
							await SendMsgAsync(para.MsgID, dictResult, false);
							break;
						}
					default:
						LogException(para.MethodType.ToString(), "没有处理");
						// Unknown methods still get a reply with a null result, so the requester's
						// pending entry is consumed.
						await SendMsgAsync(para.MsgID, null);
						break;
				}
			}
			catch (Exception ex)
			{
				LogException(para.JsonString + "\r\n" + ex.ToString(), "OnMessageHandle:" + para.MethodType.ToString());
			}
		}
        #endregion
        /// <summary>
        /// 等待底层参数返回再上报连接成功
        /// </summary>
        private void ReportFpsTask()
		{
			try
			{
                // Used by a viewer whose ICE connects after an image was already seen: it waits up
                // to 5 seconds for stats, then raises CandidateStats, without starting the
                // statistics timer or sending a first-connected report.
                PrintRtcState();
				WaitOne(RTCStep.RtcStats, 5);
				OnSignalCallback(this, new RTCEventArgs() { Step = RTCStep.CandidateStats });
			}
			catch (Exception e)
			{
				Console.WriteLine(e.ToString());
			}
		}
	}
}
