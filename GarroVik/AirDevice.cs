/*
 * Holds one paired device's state: identity fields filled from a server JSON list by Convert, link
 * and mirroring status, a cached public-key hash and a counter of request ids. Several members are
 * created on first read (the pipe, the mirror object, the received-message buffer, the link watch
 * and the living stream), so even reading them has side effects. Dispose runs only on the main
 * thread and only once per instance. Unless mirroring is connected, it also closes the pipe and
 * marks the device unlinked. AfterDispose does those closing steps without that check.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Foundation;
using SeldeVia;
using Serilog;

namespace GarroVik
{
	public class AirDevice : SeldeVia.AirDeviceBase
	{
		AirScreenshotCallBackArgs _LastScreenshot;

		/// <summary>
		/// The setter disposes the previous screenshot's ScreenshotArgs before storing the new
		/// value, so callers must not keep using args they got from the earlier screenshot.
		/// </summary>
		public AirScreenshotCallBackArgs LastScreenshot
		{
			set
			{
				if (this._LastScreenshot != null)
				{
					this._LastScreenshot.ScreenshotArgs.Dispose();
				}
				this._LastScreenshot = value;
			}
			get
			{
				return this._LastScreenshot;
			}
		}

		LivingStream _LivingStream;

		public DateTime LastUpdateScreenshot { set; get; } = DateTime.MinValue;
		
		public bool IsAuthorized { set; get; }

		public bool IsConnected
		{
			get
			{
				// Reading MirrorObject here creates an AirMirror if none exists yet.
				return base.CastPlayState == CastPlayStateEnum.Playing || this.MirrorObject.IsConnected;
			}
		}
		public LivingStream LivingStream {
			get {
				if (this._LivingStream == null) {
					this._LivingStream = new LivingStream();
				}
				return this._LivingStream;
			}
			set {
				this._LivingStream = value;
			}
		}

		public DateTime CreateDate = DateTime.MinValue;

		public string ChannelToken = string.Empty;

		public string LogicKey = string.Empty;

		public string PictureUrl = string.Empty;

		public string MqttKey = string.Empty;

		public string MqttJson = string.Empty;

		public string EnKey = string.Empty;

		public string ASKey = string.Empty;

		public string NickName = string.Empty;

		public string Mail = string.Empty;

		public string GCMID = string.Empty;

		public string IMSI = string.Empty;

		public AirTransferFrom TransferFrom;

		public AirLBSData LBSData;

		public AirLBSBitData LBSBitData;

		/// <summary>
		/// When an iPhoneDevice is attached, each assignment is also copied to it, so both objects
		/// report the same value.
		/// </summary>
		public override bool? HasUsbPlay
		{
			set
			{
				if (this.iPhoneDevice != null)
				{
					this.iPhoneDevice.HasUsbPlay = value;
				}
				base.HasUsbPlay = value;
			}
			get
			{
				return base.HasUsbPlay;
			}
		}

		public bool EnableE2ee { set; get; }

		/// <summary>
		/// Returns "3" when EnableE2ee is set and "0" otherwise.
		/// </summary>
		public string E2eeState
		{
			get
			{
				if (this.EnableE2ee)
				{
					return "3";
				}
				return "0";
			}
		}

		
		public AirDevicePipe PipeWebSocket
		{
			get
			{
				if (this._pipeWebSocket == null)
				{
					this._pipeWebSocket = new AirDevicePipe(this);
				}
				return this._pipeWebSocket;
			}
		}

		AirDevicePipe _pipeWebSocket;

		public iPhoneDevice iPhoneDevice { set; get; }
		public int WakeupStatus { set; get; }
		public string ApnsToken { set; get; }
		public string Remark { set; get; }
		public bool IsBattery_Offline { set; get; }

		private static readonly object _objLocker = new object();

		AirWatch _LinkWatch;

		/// <summary>
		/// Backing buffer for WsRecvMsg. Assigning null clears the old builder before dropping it,
		/// and the next read starts a fresh empty one.
		/// </summary>
		private StringBuilder _WsRecvMsg;

		public AirWatch LinkWatch {
			set {
				if (value == null && this._LinkWatch != null) {
					this._LinkWatch.Finish();
				}
				this._LinkWatch = null;
			}
			get {
				if (this._LinkWatch == null) {
					this._LinkWatch = new AirWatch(this.Name);
				}
				return this._LinkWatch;
			}
		}

		/// <summary>
		/// A non-empty Remark (filled from the JSON "note" key in Convert) takes priority over
		/// Name.
		/// </summary>
		public string DisplayName
		{
			get
			{
				string displayName = this.Name;
				if (this.Remark.IsNotEmpty())
				{
					displayName = this.Remark;
				}
				return displayName;
			}
		}

		/// <summary>
		/// Only valid Nearby devices get text. It is Name when Mail is set, otherwise the IP
		/// address, or "No IpAddress" when NetOption is empty.
		/// </summary>
		public string DisplayDescription
		{
			get
			{
				string displayDes = string.Empty;
				if (this.IsValid && this.TransferFrom == AirTransferFrom.Nearby)
				{
					displayDes = (!this.Mail.IsNotEmpty()) ? ((!this.NetOption.IsEmpty) ? this.NetOption.IPAddress : "No IpAddress") : this.Name;
				}
				return displayDes;
			}
		}

		public StringBuilder WsRecvMsg
		{
			set {
				if ((value == null) && (this._WsRecvMsg != null)) {
					this._WsRecvMsg.Clear();
				}
				this._WsRecvMsg = value;
			}
			get {
				if (this._WsRecvMsg == null) {
					this._WsRecvMsg = new StringBuilder();
				}
				return this._WsRecvMsg;
			}
		}

		public bool IsAlive { set; get; } = true;

		/// <summary>
		/// Each assignment is logged with the device name and current Status before it is stored.
		/// </summary>
		public LinkDeviceStateEnum LinkState {
			set {
				Log.Information("AirDevice->LinkState->{0},Name={1},State={2}", new object[] { value.ToString(), this.Name, this.Status });
				this._linkState = value;
			}
			get {
				return this._linkState;
			}
		}

		private LinkDeviceStateEnum _linkState = LinkDeviceStateEnum.Unknow;

		public AirRootState RootState = AirRootState.Unknow;

		/// <summary>
		/// The hash is recomputed only when the key actually changes, and an empty key clears it.
		/// </summary>
		public string PubKey
		{
			set {
				if (string.Compare(this.mPubKey, value) != 0) {
					this.mPubKey = value;
					if (this.mPubKey.Length > 0) {
						this.mPubKeyMd5 = Common.GetHashString(this.mPubKey);
					}
					else {
						this.mPubKeyMd5 = string.Empty;
					}
				}
			}
			get {
				return this.mPubKey;
			}
		}

		/// <summary>
		/// Fills the cache lazily when a key exists but no hash has been stored yet.
		/// </summary>
		public string PubKeyMd5
		{
			get
			{
				if (this.mPubKeyMd5.Length > 0 || this.PubKey.Length == 0)
				{
					return this.mPubKeyMd5;
				}
				this.mPubKeyMd5 = Common.GetHashString(this.mPubKey);
				return this.mPubKeyMd5;
			}
		}

		public bool IsLinked
		{
			get
			{
				// Created or Linked status alone is not enough; a non-empty Token7bb is also
				// required. IsLinking drops the token check and also accepts Relinking.
				return (base.Status == AirDeviceStatus.Created || base.Status == AirDeviceStatus.Linked) && base.Token7bb.IsNotEmpty();
			}
		}

		public bool IsLinking
		{
			get
			{
				return base.Status == AirDeviceStatus.Created || base.Status == AirDeviceStatus.Linked || base.Status == AirDeviceStatus.Relinking;
			}
		}

		private string mPubKey = string.Empty;

		private string mPubKeyMd5 = string.Empty;

		/// <summary>
		/// Seeded from the current Unix time in milliseconds; CurrentPid increments it before each
		/// use.
		/// </summary>
		private long mPid = DateTimeHelper.CurrentUnixMilliseconds;

		private List<string> mPids = new List<string>();

		public AirMsgType LastMsgType;

		public AirDevice() : base()
		{
			this.IsValid = true;
			base.DeviceType = AirDeviceType.Android;
			this._isDispose = false;
		}

		public AirDevice(string devId) : this()
		{
			base.DeviceID = devId;
		}

		/// <summary>
		/// This does not chain to the parameterless constructor, so IsValid stays false. As a
		/// result, Dispose skips closing the pipe for these iOS devices.
		/// </summary>
		public AirDevice(iPhoneDevice device)
		{
			base.DeviceID = device.Identifier;
			base.Name = device.Name;
			base.Origin_Name = device.Origin_Name;
			base.Origin_Model = device.ProductType;
			base.OS_Version = device.ProductVersion;
			base.AppVersion = "1101";
			base.Manufacturer = "Apple";
			base.CastType = CastTypeEnum.ws;
			base.Status = AirDeviceStatus.Created;
			base.DeviceType = AirDeviceType.iOS;
			base.CastPlayState = CastPlayStateEnum.Playing;
			this.iPhoneDevice = device;
			base.RS_Key = Common.NewGuid();
		}

		private int _taskCount;

		private AirMirror _airMirror;

		private bool _isDispose;

		/// <summary>
		/// Negative values are clamped, so assigning -1 stores 0.
		/// </summary>
		public int TaskCount
		{
			set
			{
				if (value < 0)
				{
					value = 0;
				}
				this._taskCount = value;
			}
			get
			{
				return this._taskCount;
			}
		}

		public bool IsValid { set; get; }

		public AirMirror MirrorObject
		{
			set
			{
				this._airMirror = value;
			}
			get
			{
				if (this._airMirror == null)
				{
					this._airMirror = new AirMirror(this);
				}
				return this._airMirror;
			}
		}

		public void OnDeviceStatusChanged(AirDeviceStatus status)
		{
			AirDeviceStatusArgs args = new AirDeviceStatusArgs(this, status);
			EventBus.Shares.Post(args);
		}

		public static AirDevice TryParse(object value)
		{
			AirDevice dev = null;
			if (value != null && value.GetType().IsEqualOrSubclassOf<AirDevice>()) {
				dev = value as AirDevice;
			}
			return dev;
		}

		/// <summary>
		/// When called off the main thread, it queues itself onto the main thread and returns at
		/// once. The real work runs only there.
		/// </summary>
		public void Dispose()
		{
			if (!NSThread.IsMain) {
				base.BeginInvokeOnMainThread(Dispose);
				return;
			}
			try {
				// Makes repeated calls no-ops once the first call has passed this point.
				if (this._isDispose) {
					return;
				}
				this._isDispose = true;
				Log.Debug("------>Dispose->{0}", new object[]
				{
					this.Name
				});
				// Captured before any teardown. While a mirror session is connected, the pipe,
				// status and token are left alone.
				bool isMirroring = this.MirrorObject.Status == StatusEnum.Connect;
				this.WsRecvMsg = null;
				if (this.mPids != null)
				{
					this.mPids.Clear();
					this.mPids = null;
				}
				if (!isMirroring && this.IsValid)
				{
					this.PipeWebSocket.Close("AirDevice.Dispose", true, true);
					base.Status = AirDeviceStatus.Unlinked;
					base.Token7bb = "";
					this.IsAlive = false;
				}
				this.LBSData = null;
				this.LBSBitData = null;
			}
			catch (Exception ex) {
				Log.Warning(ex, "AirDevice.Dispose", new object[0]);
			}
		}

		public void AfterDispose()
		{
			this.PipeWebSocket.Close("AirDevice.AfterDispose", true, true);
			base.Status = AirDeviceStatus.Unlinked;
			base.Token7bb = "";
			this.IsAlive = false;
		}

		/// <summary>
		/// Each read is a side effect: it increments the counter and records the id. If the counter
		/// was seeded at 1000, reads return "1001" and then "1002". It also recreates the list if
		/// Dispose set it to null.
		/// </summary>
		public string CurrentPid
		{
			get
			{
				this.mPid += 1L;
				string pid = this.mPid.ToString();
				if (this.mPids == null)
				{
					this.mPids = new List<string>();
				}
				this.mPids.Add(pid);
				return pid;
			}
		}

		public void RemovePid(string pid)
		{
			// Does nothing after Dispose and before the next CurrentPid read, because mPids is
			// null then.
			this.mPids?.RemoveAll((string aa) => aa.Compare(pid));
		}

		public bool ExistsPid(string pid)
		{
			return this.mPids != null && this.mPids.Exists((string aa) => aa.Compare(pid));
		}

		public bool HasMatch { set; get; }

		public void SetToken7bbEmpty(string fromModule)
		{
			base.Token7bb = "";
		}

		public int HeartbeatTimer { set; get; }

		/// <summary>
		/// Builds the list of devices belonging to accountid from a JSON array, reusing matching
		/// objects from userDevices so existing instances are updated in place. Entries lacking
		/// account_id or a device id key are skipped. Unknown ids get a new AirDevice. Any
		/// exception, for example from DateTime.Parse, stops the loop, and the devices gathered so
		/// far are returned.
		/// </summary>
		public static List<AirDevice> Convert(string accountid, List<AirDevice> userDevices, JsonArray arrDevices)
		{
			List<AirDevice> items = new List<AirDevice>();
			try {
				if (arrDevices != null && userDevices != null) {
					// The static lock serializes Convert calls across every instance.
					lock (_objLocker) {
						foreach (JsonObject item in arrDevices) {
							Log.Debug("AirDevice.Convert->{0}", new object[] { JsonParser.SaveString(item) });
							AirDevice dev = null;
							if (item.ContainsKey("account_id")) {
								if (item.ContainsKey("deviceId") || item.ContainsKey("device_id")) {
									string devId = item.GetString("deviceId", "device_id");
									if (userDevices != null) {
										dev = userDevices.Find(a => a.Equals(devId, false));
									}
									if (dev == null) {
										dev = new AirDevice(devId);
									}
									// IsAlive and AccountId are set even on a reused device whose
									// account does not match, although such devices are not
									// returned.
									dev.IsAlive = true;
									dev.AccountId = item.GetString("account_id");
									if (string.Compare(accountid, dev.AccountId, true) == 0) {
										dev.ApnsToken = item.GetString("apns_device_token");
										dev.Name = item.GetString("name");
										dev.ChannelToken = item.GetString("channelToken", "channel_token");
										dev.LogicKey = item.GetString("logicKey", "logic_key");
										dev.Model = item.GetString("model");
										dev.PictureUrl = item.GetString("model_pic");
										// Picture paths without an http or https scheme get a
										// fixed base prefix.
										if ((!(dev.PictureUrl.StartsWith("http://", StringComparison.Ordinal) || dev.PictureUrl.StartsWith("https://", StringComparison.Ordinal)))) {
											dev.PictureUrl = string.Format("{0}{1}", "https://img.example/devices", dev.PictureUrl);
										}
										dev.SDKApiLevel = item.GetString("sdkApiLevel", "sdk_api_level");
										dev.Manufacturer = item.GetString("manu");
										// Keys are checked in order, so app_version wins over
										// appVersion, which wins over appVer.
										if (item.ContainsKey("appVer")) {
											dev.AppVersion = item.GetString("appVer");
										}
										if (item.ContainsKey("appVersion")) {
											dev.AppVersion = item.GetString("appVersion");
										}
										if (item.ContainsKey("app_version")) {
											dev.AppVersion = item.GetString("app_version");
										}
										dev.IMSI = item.GetString("imsi");
										dev.GCMID = item.GetString("gcmId", "gcm_id");
										dev.PubKey = item.GetString("pubkey");
										if (item.ContainsKey("create_date")) {
											dev.CreateDate = DateTime.Parse(item.GetString("create_date"));
										}
										if (item.ContainsKey("netOpts")) {
											dev.NetOption = AirNetOption.Convert(item.GetObject("netOpts"));
										}
										// If both net option keys are present, net_opts overrides
										// netOpts.
										if (item.ContainsKey("net_opts")) {
											dev.NetOption = AirNetOption.Convert(item.GetObject("net_opts"));
										}
										if (item.ContainsKey("device_type")) {
											dev.DeviceType = (AirDeviceType)item.GetInt("device_type");
										}
										if (item.ContainsKey("note")) {
											dev.Remark = item.GetString("note");
										}
										if (string.IsNullOrEmpty(dev.Name)) {
											dev.Name = dev.Model;
										}
										// Repeated device ids in the array are added only once,
										// but each repeat still overwrites the fields set above.
										if (!items.Exists(a => a.Equals(dev.DeviceID, false))) {
											items.Add(dev);
										}
									}
								}
							}
						}
					}
				}
			}
			catch (Exception ex) {
				Log.Warning(ex, "AirDevice.Convert", new object[0]);
			}
			return items;
		}
	}
}
