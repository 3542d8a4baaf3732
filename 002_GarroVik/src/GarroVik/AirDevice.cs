/*
 * Models one device on the client side. It holds identity, account and team data, link and cast
 * state, keys, and lazily created helpers for its pipe socket, mirror session, live stream and
 * link watch. The static Convert method turns a server JSON device array into AirDevice objects:
 * it reuses entries from a caller's list by device id and keeps only devices of the given account.
 * Request ids come from CurrentPid, which records each id it hands out so that RemovePid and
 * ExistsPid can match replies later. Dispose moves itself onto the main thread and runs once; it
 * closes the pipe and marks the device offline only when no mirror is running and the device is
 * valid, while AfterDispose does that teardown every time it is called. Status changes leave the
 * object through OnDeviceStatusChanged as events on the shared bus.
 */
namespace GarroVik {
	using System;
	using System.Collections.Generic;
	using System.Diagnostics;
	using System.Xml.Serialization;
	using System.Text;
	using System.Linq;
	using SeldeVia;
	using Serilog;
	using WebSocket4Net;
	using Twilight.CoreGarroVik;

	/// <summary>
	/// Air device.
	/// </summary>
	public class AirDevice : AirDeviceBase
	{

		private bool _S_UseVirtualDisplay;
		public bool UseVirtualDisplay {
			get { return _S_UseVirtualDisplay; }
			set {
				_S_UseVirtualDisplay = value;
			}
		}

		private AirScreenshotCallBackArgs _LastScreenshot;
		/// <summary>
		/// 最后一张截屏
		/// </summary>
		/// <value>The last screenshot.</value>
		public AirScreenshotCallBackArgs LastScreenshot {
			get { return _LastScreenshot; }
			// The setter disposes whatever screenshot was held before storing the new one. The
			// device therefore owns each screenshot until it is replaced, and callers must not
			// keep using the previous instance after assigning a new one.
			set {
				if (_LastScreenshot != null) {
					_LastScreenshot.Dispose ();
				}
				_LastScreenshot = value;
			}
		}



		private bool _S_IsAuthorized;
		public bool IsAuthorized {
			get { return _S_IsAuthorized; }
			set {
				_S_IsAuthorized = value;
			}
		}

		/// <summary>
		/// 设备状态信息是否已经联通
		/// </summary>
		/// <value><c>true</c> if this instance is main message transfer connected; otherwise, <c>false</c>.</value>
		public bool IsConnected {
			get {
				// Either path counts as connected: a cast session in the Connected state, or a
				// connected mirror. Reading this creates the mirror object if none exists yet.
				return CastPlayState == CastPlayStateEnum.Connected || MirrorObject.IsConnected;
			}
		}
		/// <summary>
		/// 设备能力
		/// </summary>
		/// <value>The feature.</value>
		private CastFeatureTypeEnum _S_FeatureType;
		public CastFeatureTypeEnum FeatureType {
			get { return _S_FeatureType; }
			set {
				_S_FeatureType = value;
			}
		}

		private UserTypeEnum _S_UserType;
		public UserTypeEnum UserType {
			get { return _S_UserType; }
			set {
				_S_UserType = value;
			}
		}

		private TeamStatusEnum _S_TeamStatus;
		public TeamStatusEnum TeamStatus {
			get { return _S_TeamStatus; }
			set {
				_S_TeamStatus = value;
			}
		}

		/// <summary>
		/// 是不是欠费冻结的Team设备
		/// </summary>
		public bool IsTeamAbnormal {
			get {
				bool res;
				// All three conditions must hold. A Team user that is VIP with status Abnormal
				// gives true; the same user with any other team status, or a non-VIP one, gives
				// false.
				if (UserType == UserTypeEnum.Team && IsVip &&
				    TeamStatus == TeamStatusEnum.Abnormal) {
					res = true;
				} else {
					res = false;
				}
				return res;
			}
		}

		/// <summary>
		/// 允许Yanshi
		/// </summary>
		public bool AllowRemoteConnect {
			get {
				bool res;
				// An abnormal team device is always refused. Otherwise VIP status alone decides,
				// so a non-team VIP device gives true and any non-VIP device gives false.
				if (IsTeamAbnormal) {
					res = false;
				} else {
					res = IsVip;
				}
				return res;
			}
		}


		private LivingStream _S_LivingStream;
		public LivingStream LivingStream {
			get {
				// Created on first read, so the getter never returns null unless null was assigned
				// and then read back before the next lazy check, which recreates it.
				if (_S_LivingStream == null) {
					_S_LivingStream = new LivingStream ();
				}
				return _S_LivingStream;
			}
			set {
				_S_LivingStream = value;
			}
		}

		private DateTime _S_LastUpdateScreenshot;
		public DateTime LastUpdateScreenshot {
			get { return _S_LastUpdateScreenshot; }
			set {
				_S_LastUpdateScreenshot = value;
			}
		}

		public override bool? HasUsbPlay {
			get {
				return base.HasUsbPlay;
			}
			set {
				// Keeps the attached USB iPhone object in step with this device's flag, when one
				// is attached.
				if (iPhoneDevice != null) {
					iPhoneDevice.HasUsbPlay = value;
				}
				base.HasUsbPlay = value;
			}
		}

		private bool _S_EnableE2ee;
		public bool EnableE2ee {
			get {
				return _S_EnableE2ee;
			}
			set {
				_S_EnableE2ee = value;
			}
		}

		public string E2eeState {
			get {
				if (_S_EnableE2ee) {
					return "Enable";
				} else {
					return "Disable";
				}
			}
		}

		#region Pipe
		private AirDevicePipe _S_webSocket;
		public AirDevicePipe PipeWebSocket {
			get {
				if (_S_webSocket == null) {
					_S_webSocket = new AirDevicePipe(this);
				}
				return _S_webSocket;
			}
		}
		#endregion

		#region iPhone设备
		private iPhoneDevice _S_iPhoneDevice;
		public iPhoneDevice iPhoneDevice {
			get { return _S_iPhoneDevice; }
			set {
				_S_iPhoneDevice = value;
			}
		}

		#endregion

		public DateTime CreateDate;

		public AirTransferFrom TransferFrom;

		private int _S_WakeupStatus;
		public int WakeupStatus {
			get { return _S_WakeupStatus; }
			set {
				_S_WakeupStatus = value;
			}
		}

		public AirLBSData LBSData;

		public AirLBSBitData LBSBitData;

		private string _S_ApnsToken;
		public string ApnsToken {
			get { return _S_ApnsToken; }
			set {
				_S_ApnsToken = value;
			}
		}

		public string ChannelToken;

		public string LogicKey;

		public string PictureUrl;

		private string _S_MqttKey;
		/// <summary>
		/// Gets or sets the mqtt key.
		/// </summary>
		/// <value>The mqtt key.</value>
		public string MqttKey {
			get { return _S_MqttKey; }
			set {
				_S_MqttKey = value;
			}
		}

		public string MqttJson;

		public string EnKey;

		public string ASKey;

		public string NickName;

		public string Mail;

		public string GCMID;

		public string IMSI;

		private string _S_Remark;
		/// <summary>
		/// Gets or sets the remark.
		/// </summary>
		/// <value>The remark.</value>
		public string Remark {
			get { return _S_Remark; }
			set {
				_S_Remark = value;
			}
		}

		private bool _S_IsBattery_Offline;
		/// <summary>
		/// Gets or sets a value indicating whether this instance is battery offline.
		/// 省电模式下，是为true，不为则false
		/// </summary>
		/// <value><c>true</c> if this instance is battery offline; otherwise, <c>false</c>.</value>
		public bool IsBattery_Offline {
			get { return _S_IsBattery_Offline; }
			set {
				_S_IsBattery_Offline = value;
			}
		}

		private AirWatch _S_LinkWatch;
		public AirWatch LinkWatch {
			get {
				// The watch is created on first read and named after the device's Name at that
				// moment; a later rename does not change it.
				if (_S_LinkWatch == null) {
					_S_LinkWatch = new AirWatch (Name);
				}
				return _S_LinkWatch;
			}
			set {
				if (value == null) {
					if (_S_LinkWatch != null) {
						_S_LinkWatch.Finish ();
					}
				}
				_S_LinkWatch = null;
			}
		}

		/// <summary>
		/// 显示设备名称，如果_S_Remark不为空，则显示_S_Remark，否则显示_S_Name
		/// </summary>
		/// <value>The display name.</value>
		public string DisplayName {
			get {
				string displayName = Name;
				// Remark, a user-set alias, takes precedence. Name "Pixel" with Remark "Office"
				// displays "Office"; an empty Remark falls back to "Pixel".
				if (Remark.IsNotEmpty ()) {
					displayName = Remark;
				}
				return displayName;
			}
		}

		/// <summary>
		/// 设备界面上，第二个显示的文本
		/// </summary>
		/// <value>The display description.</value>
		public string DisplayDescription {
			get {
				string res = string.Empty;
				// Only valid devices found Nearby get a second line, and every other device gets
				// an empty string. Among Nearby devices the choice is: the Name when a mail is
				// known, then the IP address when network options exist, then the fixed "Nearby
				// device" text.
				if (IsValid && TransferFrom == AirTransferFrom.Nearby) {
					if (Mail.IsNotEmpty ()) {
						res = Name;
					} else if (!NetOption.IsEmpty) {
						res = NetOption.IPAddress;
					} else {
						res = "Nearby device";
					}
				}
				return res;
			}
		}

		private System.Text.StringBuilder _WebSocketRecvMessage;
		public System.Text.StringBuilder WsRecvMsg {
			get {
				if (_WebSocketRecvMessage == null) {
					_WebSocketRecvMessage = new StringBuilder ();
				}
				return _WebSocketRecvMessage;
			}
			set {
				// Assigning null first empties the current builder, then drops it. The next read
				// of WsRecvMsg creates a fresh empty builder.
				if (value == null) {
					if (_WebSocketRecvMessage != null) {
						_WebSocketRecvMessage.Clear ();
					}
				}
				_WebSocketRecvMessage = value;
			}
		}


		/// <summary>
		/// 设备的Link状态
		/// </summary>
		/// <value>The link state.</value>
		private LinkDeviceStateEnum _LinkState;
		public LinkDeviceStateEnum LinkState {
			get { return _LinkState; }
			set {
				// Each assignment is logged with the new state, device name and team status, even
				// when the value does not change.
				Log.Information ("LinkState=> {0} {1} {2}", value.ToString (), Name, TeamStatus);
				_LinkState = value;
			}
		}

		public AirMsgType LastMsgType;

		private int _TaskCount;
		/// <summary>
		/// 设备任务数，用于控制设备任务全部完成，再断开设备使用
		/// </summary>
		/// <value>The task count.</value>
		public int TaskCount {
			get { return _TaskCount; }
			set {
				// Negative values are clamped to zero, so decrementing past zero leaves 0 instead
				// of a negative count.
				if (value < 0)
					value = 0;

				_TaskCount = value;
			}
		}

		private bool _S_IsValid;
		/// <summary>
		/// Gets a value indicating whether this <see cref="GarroVik.AirDevice"/> is valid.
		/// 设备是否有效，失效的：如DeviceID为空，DeviceType为36
		/// </summary>
		/// <value><c>true</c> if is valid; otherwise, <c>false</c>.</value>
		public bool IsValid {
			get { return _S_IsValid; }
			set {
				_S_IsValid = value;
			}
		}

		/// <summary>
		/// 源头
		/// </summary>
		public void OnDeviceStatusChanged (AirDeviceStatus status)
		{
			// Wraps this device and the new status into an event and posts it to the shared event
			// bus; the device does not change its own Status here.
			var args = new AirDeviceStatusArgs (this, status);
			Twilight.CoreGarroVik.EventBus.Shares.Post (args);
		}

		/// <summary>
		/// Tryies to convert a object to device
		/// </summary>
		/// <returns>The parse.</returns>
		/// <param name="value">Value.</param>
		public static AirDevice TryParse (object value)
		{
			AirDevice res = null;
			// Null, or any object that is not an AirDevice or a subclass of it, yields null
			// instead of throwing.
			if (value != null &&
				value.GetType ().IsEqualOrSubclassOf<AirDevice> ()) {
				res = value as AirDevice;
			}

			return res;
		}

		#region Mirror Object
		private AirMirror _S_AirMirrorObject;
		public AirMirror MirrorObject {
			get {
				// Created lazily with a back reference to this device. Properties such as
				// IsConnected, AirMirror and SessionID go through this getter, so reading them
				// also creates the mirror.
				if (_S_AirMirrorObject == null) {
					_S_AirMirrorObject = new AirMirror (this);
				}

				return _S_AirMirrorObject;
			}
			set {
				_S_AirMirrorObject = value;
			}
		}
		#endregion

		public AirRootState RootState;

		#region PrivCertk
		private string _S_PubKey;
		public string PubKey {
			get { return _S_PubKey; }
			set {
				// The hash is recomputed only when the key actually changes. An empty key stores
				// an empty hash instead of hashing the empty string.
				if (string.Compare (_S_PubKey, value) != 0) {
					_S_PubKey = value;
					if (_S_PubKey.Length > 0) {
						_S_PubKeyMd5 = Common.GetHashString (_S_PubKey);
					} else {
						_S_PubKeyMd5 = string.Empty;
					}
				}
			}
		}

		private string _S_PubKeyMd5;
		public string PubKeyMd5 {
			get {
				// Recomputes the hash lazily when it is empty but a key is present, for example
				// when the key field was set without going through the PubKey setter.
				if (_S_PubKeyMd5.Length == 0 && PubKey.Length > 0) {
					_S_PubKeyMd5 = Common.GetHashString (_S_PubKey);
				}
				return _S_PubKeyMd5;
			}
		}
		#endregion

		public bool IsLinked {
			get {
				// Linked means reachable over LAN or WAN. IsLinking additionally counts the
				// Default status as in progress.
				return this.Status == AirDeviceStatus.Lan || this.Status == AirDeviceStatus.Wan;
			}
		}

		public bool IsLinking {
			get {
				return this.Status == AirDeviceStatus.Lan || this.Status == AirDeviceStatus.Wan || this.Status == AirDeviceStatus.Default;
			}
		}

		private bool mDisposed;

		/// <summary>
		/// Request ids issued by CurrentPid that are still waiting for a reply. Dispose sets this
		/// to null, and CurrentPid recreates it.
		/// </summary>
		private List<string> _ExpectMsgIDS;

		/// <summary>
		/// Initializes a new instance of the <see cref="GarroVik.AirDevice"/> class.
		/// </summary>
		public AirDevice ()
			: base()
		{
			// Gives every string field an empty value instead of null, so callers can call string
			// methods on them without null checks.
			_S_LastUpdateScreenshot = DateTime.MinValue;
			CreateDate = DateTime.MinValue;
			ChannelToken = string.Empty;
			LogicKey = string.Empty;
			PictureUrl = string.Empty;
			_S_MqttKey = string.Empty;

			MqttJson = string.Empty;
			EnKey = string.Empty;
			ASKey = string.Empty;
			NickName = string.Empty;
			Mail = string.Empty;
			GCMID = string.Empty;
			IMSI = string.Empty;
			_LinkState = LinkDeviceStateEnum.Unknow;
			RootState = AirRootState.Unknow;
			_S_PubKey = string.Empty;
			_S_PubKeyMd5 = string.Empty;
			// Request ids start from the construction time in Unix milliseconds, so ids from
			// separate device objects are unlikely to collide.
			_CurrentLID = DateTimeHelper.CurrentUnixMilliseconds;
			_ExpectMsgIDS = new List<string> ();
			mIsAlive = true;

			ShareCode = string.Empty;
			DeviceIDAndMirrorTypeOrigin = string.Empty;
			_S_Target_DeviceID = "";
			IsValid = true;

			// A device built this way is valid and treated as Android until Convert or another
			// caller sets its real type.
			DeviceType = AirDeviceType.Android;
			mDisposed = false;
		}

		public AirDevice (string devId)
			: this()
		{
			DeviceID = devId;
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="GarroVik.AirDevice"/> class.
		/// </summary>
		/// <param name="device">Device.</param>
		public AirDevice (iPhoneDevice device)
			: base()
		{
			// This constructor does not chain to the default one and repeats its field setup.
			// IsValid is not set here, so it keeps its default of false; Dispose then skips the
			// pipe close for these devices.
			_S_LastUpdateScreenshot = DateTime.MinValue;
			CreateDate = DateTime.MinValue;
			ChannelToken = string.Empty;
			LogicKey = string.Empty;
			PictureUrl = string.Empty;
			_S_MqttKey = string.Empty;
			MqttJson = string.Empty;
			EnKey = string.Empty;
			ASKey = string.Empty;
			NickName = string.Empty;
			Mail = string.Empty;
			GCMID = string.Empty;
			IMSI = string.Empty;
			_LinkState = LinkDeviceStateEnum.Unknow;
			RootState = AirRootState.Unknow;
			_S_PubKey = string.Empty;
			_S_PubKeyMd5 = string.Empty;
			_CurrentLID = DateTimeHelper.CurrentUnixMilliseconds;
			_ExpectMsgIDS = new List<string> ();
			mIsAlive = true;

			ShareCode = string.Empty;


			DeviceIDAndMirrorTypeOrigin = string.Empty;
			_S_Target_DeviceID = "";
			// Identity and version data are copied from the USB-attached iPhone.
			DeviceID = device.Identifier;
			Name = device.Name;
			Origin_Name = device.Origin_Name;
			Origin_Model = device.ProductType;
			OS_Version = device.ProductVersion;

			// The app version, manufacturer, cast type, LAN status and Connected cast state are
			// fixed values, so a USB device counts as linked and connected from creation.
			AppVersion = "2.4.4.0";
			Manufacturer = "iOS";
			CastType = CastTypeEnum.UsbPlay;
			Status = AirDeviceStatus.Lan;
			DeviceType = AirDeviceType.iOS_Cast;
			CastPlayState = CastPlayStateEnum.Connected;

			iPhoneDevice = device;

			// A fresh GUID becomes the remote-session key, which SessionID returns for devices
			// whose type makes IsSOS true.
			RS_Key = Common.NewGuid ();
		}


		public void Dispose ()
		{
			// Dispose always runs on the main thread: from another thread it posts itself there
			// and returns at once, before any teardown happens.
			if (!Foundation.NSThread.IsMain) {
				this.BeginInvokeOnMainThread (Dispose);
				return;
			}

			try {
				// The flag makes repeated or re-posted calls do nothing after the first one.
				if (mDisposed) {
					return;
				}
				mDisposed = true;


				Log.Debug ("AirDevice Dispose 1 => {0}", Name);

				// The mirror state is captured before any teardown, because it decides below
				// whether the pipe is closed.
				bool hasMirror = MirrorObject.Status == StatusEnum.Running;

				WsRecvMsg = null;

				#region 预期的Msg作废
				// After this the list is null until CurrentPid next recreates it; RemovePid and
				// ExistsPid then find no id.
				if (_ExpectMsgIDS != null) {
					_ExpectMsgIDS.Clear ();
					_ExpectMsgIDS = null;
				}
				#endregion

				// A running mirror or an invalid device keeps its pipe open and its status
				// unchanged. AfterDispose forces that teardown without these checks.
				if (!hasMirror &&
				    IsValid) {

					PipeWebSocket.Close ("AirDevice.Dispose", true, true, true);
					Status = AirDeviceStatus.OffLine;
					Token7bb = "";
					IsAlive = false;
				}

				LBSData = null;
				LBSBitData = null;
			} catch (Exception ex) {
				Log.Warning (ex, "AirDevice.Dispose");
			}
		}

		public void AfterDispose ()
		{
			// Closes the pipe, marks the device offline, clears its token and marks it not alive,
			// with no main-thread or once-only guard.
			PipeWebSocket.Close ("AfterDispose", true, true, true);
			Status = AirDeviceStatus.OffLine;
			Token7bb = "";
			IsAlive = false;
		}

		#region Reqest PID

		private long _CurrentLID;

		/// <summary>
		/// 请求时的 reqid
		/// </summary>
		/// <value>The current PID.</value>
		public string CurrentPid {
			get {
				// Reading this property has side effects. It advances the counter and records the
				// new id as expected. With a counter of 1000, two reads return "1001" and "1002",
				// and both ids stay listed until RemovePid is called.
				_CurrentLID++;
				var pid = _CurrentLID.ToString ();
				if (_ExpectMsgIDS == null) {
					_ExpectMsgIDS = new List<string> ();
				}
				_ExpectMsgIDS.Add (pid);
				return pid;
			}
		}

		/// <summary>
		/// Removes the expext message identifier.
		/// </summary>
		/// <param name="pid">Pid.</param>
		public void RemovePid (string pid)
		{
			// Removes every matching entry and does nothing if the list was cleared by Dispose.
			_ExpectMsgIDS?.RemoveAll (aa => aa.Compare (pid));
		}

		/// <summary>
		/// Exists the pid to req
		/// </summary>
		/// <returns><c>true</c>, if linked pid was existed, <c>false</c> otherwise.</returns>
		/// <param name="pid">Pid.</param>
		public bool ExistsPid (string pid)
		{
			// Returns false after Dispose has nulled the list, so late replies then no longer
			// match.
			return _ExpectMsgIDS != null && _ExpectMsgIDS.Exists (aa => aa.Compare (pid));
		}

		private bool _S_HasMatch;
		public bool HasMatch {
			get { return _S_HasMatch; }
			set {
				_S_HasMatch = value;
			}
		}
		#endregion


		private bool mIsAlive;
		public bool IsAlive {
			get { return mIsAlive; }
			set {
				mIsAlive = value;
			}
		}

		public void SetToken7bbEmpty (string fromModule)
		{
			Token7bb = "";
		}

		private int mHeartbeatTimer;
		public int HeartbeatTimer {
			get { return mHeartbeatTimer; }
			set {
				mHeartbeatTimer = value;
			}
		}

		/// <summary>
		/// Convert the specified accountid, userDevices and arrDevices.
		/// </summary>
		/// <returns>The convert.</returns>
		/// <param name="accountid">Accountid.</param>
		/// <param name="userDevices">User devices.</param>
		/// <param name="arrDevices">Ar devices.</param>
		public static List<AirDevice> Convert (string accountid, List<AirDevice> userDevices, JsonArray arrDevices)
		{
			// Any exception, including a createDate that fails to parse, ends the loop; the
			// devices collected so far are still returned.
			var res = new List<AirDevice> ();

			try {
				if (arrDevices != null && userDevices != null) {
					// The static lock serializes concurrent conversions, which may update the same
					// shared device objects from userDevices.
					lock (_Lock) {
						foreach (JsonObject jsonObject in arrDevices) {
							Log.Debug ("Get device from 7bb was=> {0}", JsonParser.SaveString (jsonObject));
							AirDevice device = null;
							// Entries need an accountId and at least one of device_id or
							// xDeviceId; others are skipped silently.
							if (jsonObject.ContainsKey ("accountId")
							&& (jsonObject.ContainsKey ("device_id")
							||  jsonObject.ContainsKey ("xDeviceId"))) {
								var devId = jsonObject.GetString ("device_id", "xDeviceId", false);
								if (userDevices != null) {
									// An existing object with the same id is updated in place, so
									// references held elsewhere see the new values.
									device = userDevices.Find (aa => aa.Equals (devId, false));
								}
								if (device == null) {
									device = new AirDevice (devId);
								}

								// IsAlive and AccountId are written before the account check. A
								// reused device from another account is therefore updated but not
								// returned.
								device.IsAlive = true;
								device.AccountId = jsonObject.GetString ("accountId", false);
								// The account comparison ignores case; only matching devices get
								// the remaining fields and can join the result.
								if (string.Compare (accountid, device.AccountId, true) == 0) {
									device.ApnsToken = jsonObject.GetString ("apnsToken", false);
									device.Name = jsonObject.GetString ("deviceName", false);
									device.ChannelToken = jsonObject.GetString ("channel_token", "channelToken", false);
									device.LogicKey = jsonObject.GetString ("logic_key", "logicKey", false);
									device.Model = jsonObject.GetString ("model", false);
									device.PictureUrl = jsonObject.GetString ("pictureUrl", false);
									// A picture path not starting with "http" or "Http" is treated
									// as relative and prefixed with the fixed device-image host; a
									// full URL is kept as is.
									if (!device.PictureUrl.StartsWith ("Http", StringComparison.Ordinal)
										&& !device.PictureUrl.StartsWith ("http", StringComparison.Ordinal)) {
										device.PictureUrl = string.Format ("http://{0}/{1}", "www.devices.example", device.PictureUrl);
									}
									device.SDKApiLevel = jsonObject.GetString ("sysVer", "sys_ver", false);
									device.Manufacturer = jsonObject.GetString ("manufacturer", false);
									// When several version keys are present the last checked wins:
									// "appVersion" over "garrovikVer" over "garrovik_ver".
									if (jsonObject.ContainsKey ("garrovik_ver")) {
										device.AppVersion = jsonObject.GetString ("garrovik_ver", false);
									}
									if (jsonObject.ContainsKey ("garrovikVer")) {
										device.AppVersion = jsonObject.GetString ("garrovikVer", false);
									}
									if (jsonObject.ContainsKey ("appVersion")) {
										device.AppVersion = jsonObject.GetString ("appVersion", false);
									}
									device.IMSI = jsonObject.GetString ("imsi", false);
									device.GCMID = jsonObject.GetString ("gcm_id", "gcmId", false);
									device.PubKey = jsonObject.GetString ("EncryptPubKey", false);

									if (jsonObject.ContainsKey ("createDate")) {
										device.CreateDate = DateTime.Parse (jsonObject.GetString ("createDate", false));
									}
									if (jsonObject.ContainsKey ("netOption")) {
										device.NetOption = AirNetOption.Convert (jsonObject.GetObject ("netOption"));
									}
									// When both keys are present, net_option is read last and wins
									// over netOption.
									if (jsonObject.ContainsKey ("net_option")) {
										device.NetOption = AirNetOption.Convert (jsonObject.GetObject ("net_option"));
									}
									if (jsonObject.ContainsKey ("device_type")) {
										device.DeviceType = (AirDeviceType)jsonObject.GetInt ("device_type");
									}

									if (jsonObject.ContainsKey ("devAlias")) {
										device.Remark = jsonObject.GetString ("devAlias", false);
									}

									// A device without a name falls back to its model string.
									if (string.IsNullOrEmpty (device.Name)) {
										device.Name = device.Model;
									}
									// The result holds each DeviceID once. A later entry with the
									// same id still updates the same object but is not added
									// again.
									if (!res.Exists (a => a.Equals (device.DeviceID, false)))//因为可能换机，合并一部分
									{
										res.Add (device);
									}
								}
							}

						}
					}
				}
			} catch (Exception ex) {
				Log.Warning (ex, "AirDevice.Convert");
			}
			return res;
		}




		/// <summary>
		/// Guards Convert; it is static, so every conversion in the process shares it.
		/// </summary>
		private static readonly object _Lock = new object ();


		/// <summary>
		/// 即使关闭移动通过软件检测到的Phone设备
		/// </summary>
		private static AirDevice _LocalDevice = new AirDevice (quameVik.CoreFoundation.Common.GetMacUUID ());
		/// <summary>
		/// A single static device created when the type is first used, identified by this machine's
		/// UUID.
		/// </summary>
		public static AirDevice LocalDevice {
			get { return _LocalDevice; }
		}

		public long ErrCode;

		private string _ShareCode;
		public string ShareCode {
			get { return _ShareCode; }
			set {
				_ShareCode = value;
			}
		}

		/// <summary>
		/// 设备ID和映射显示模式。逗号分隔。
		/// </summary>
		/// <value>The device identifier and mirr type.</value>
		public string DeviceIDAndMirrorType { get { return string.Format ("{0},{1}", DeviceID, this.AirMirror.DisplayMode.ToString ()); } }

		private string _S_DeviceIDAndMirrorTypeOrigin;
		public string DeviceIDAndMirrorTypeOrigin {
			get { return _S_DeviceIDAndMirrorTypeOrigin; }
			set {
				_S_DeviceIDAndMirrorTypeOrigin = value;
			}
		}



		/// <summary>
		/// 这是CodeRs里的属性
		/// </summary>
		public string AccountID {
			get { return AccountId; }
			set { AccountId = value; }
		}

		/// <summary>
		/// 这是远控中的属性
		/// </summary>
		public string unique_id {
			get { return DeviceID; }
			set { DeviceID = value; }
		}

		public bool IsSOS {
			// The enum name is matched by lower-case substring: Android gives "android" and true,
			// while iOS_Cast gives "ios_cast", which matches none of the three words, so false.
			get { return DeviceType.ToString ().ToLower ().Contains ("android") ||
					DeviceType.ToString ().ToLower ().Contains ("iphone") ||
					DeviceType.ToString ().ToLower ().Contains ("mac");
			}
		}

		public string OSVersion { get { return OS_Version; } set { OS_Version = value; } }

		/// <summary>
		/// 为安症衍生出来的功能
		/// </summary>
		/// <value>The air mirror.</value>
		public AirMirror AirMirror { get { return MirrorObject; } }

		private bool _S_IsRemoteSupport;
		/// <summary>
		/// Gets or sets a value indicating whether this instance can RDP.
		/// 可用于远程协助
		/// </summary>
		/// <value><c>true</c> if this instance can RDP; otherwise, <c>false</c>.</value>
		public bool IsRemoteSupport {
			get { return _S_IsRemoteSupport; }
			set {
				_S_IsRemoteSupport = value;
			}
		}

		private bool _S_IsUnattendedRS;
		public bool IsUnattendedRS {
			get { return _S_IsUnattendedRS; }
			set {
				_S_IsUnattendedRS = value;
			}
		}

		private string _S_Target_DeviceID;
		public string Target_DeviceID {
			get {
				// An empty target id falls back to this device's own DeviceID.
				if (_S_Target_DeviceID.IsEmpty ()) {
					return DeviceID;
				}
				return _S_Target_DeviceID;
			}
			set {
				_S_Target_DeviceID = value;
			}
		}

		private AirDeviceType _S_Target_DeviceType;
		public AirDeviceType Target_DeviceType {
			get {
				// Unknow means no target type was set, so the device's own type is used.
				if (_S_Target_DeviceType == AirDeviceType.Unknow) {
					return DeviceType;
				}
				return _S_Target_DeviceType;
			}
			set {
				_S_Target_DeviceType = value;
			}
		}

		#region 级联模式

		private bool _S_IsSource;
		/// <summary>
		/// 此设备能做为远控时的源头 iOS、=Windows。非Mirror
		/// </summary>
		/// <value><c>true</c> if this instance is sos source; otherwise, <c>false</c>.</value>
		public bool IsSource {
			get { return _S_IsSource; }
			set {
				_S_IsSource = value;
			}
		}
		#endregion




		private bool _S_PrintImage;
		public bool PrintImage {
			get { return _S_PrintImage; }
			set {
				_S_PrintImage = value;
			}
		}

		private bool _S_IsRS;
		/// <summary>
		/// 用于remoteMouseGesture判断。
		/// </summary>
		/// <value><c>true</c> if this instance is RS; otherwise, <c>false</c>.</value>
		public bool IsRS {
			get { return _S_IsRS; }
			set {
				_S_IsRS = value;
			}
		}

		private bool _S_WebRtcIsRemote;
		public bool WebRtcIsRemote {
			get { return _S_WebRtcIsRemote; }
			set {
				_S_WebRtcIsRemote = value;
			}
		}

		private quameVik.Android.MqttFeatureType _DisplayMode;
		public quameVik.Android.MqttFeatureType DisplayMode {
			get { return _DisplayMode; }
			set {
				_DisplayMode = value;
			}
		}

		public String SessionID {
			get {
				// SOS devices use their remote-session key. Other devices use the mirror session
				// when it is non-empty.
				if (IsSOS) {
					return RS_Key;
				} else if (this.AirMirror != null && !string.IsNullOrEmpty (this.AirMirror.Session)) {
					return this.AirMirror.Session;
				}
				// Without either session a new 32-character hex GUID is returned, so two reads can
				// differ.
				return System.Guid.NewGuid ().ToString ("N");
			}
		}

		public void SaveSignal (String jsonValue)
		{
			// Replaces the stored signal information with the parsed JSON; SaveTurn does the same
			// for turn data.
			signal = quameVik.CoreFoundation.MyJson.DeserializeFromJsonString<quameVik.Android.skSignalInfo> (jsonValue);

		}

		public void SaveTurn (String jsonValue)
		{
			turn = quameVik.CoreFoundation.MyJson.DeserializeFromJsonString<quameVik.Android.skTurnInfo> (jsonValue);
		}

		public quameVik.Android.skSignalInfo signal;


		public quameVik.Android.skTurnInfo turn;

		/// <summary>
		/// 设置连接质量与错误码
		/// </summary>
		/// <param name="dev">Device.</param>
		/// <param name="errCode">Error-Code.</param>
		public static void SetErrCode (AirDevice dev, long errCode)
		{
			// A null device or an error code of zero leaves the statistics unchanged; any other
			// code is stored on that device's RTC statistics object.
			if (dev != null && errCode != 0) {
				quameVik.Android.RTCStatistics.Instance (dev, string.Empty, false).ErrCode = errCode;
			}
		}

	}
}
