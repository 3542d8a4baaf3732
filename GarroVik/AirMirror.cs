using System;
using System.Collections.Generic;
using System.Threading;
using System.Text;
using SeldeVia;
using WebSocket4Net;
using Newtonsoft.Json.Linq;
using SuperSocket.ClientEngine;
using System.Linq;
using Foundation;
using AppKit;
using System.Threading.Tasks;
using CoreGraphics;

namespace GarroVik
{
	public class AirMirror : AirMirrorBase, IDisposable
	{
		public Boolean? IsClosing { get; set; } = null;

		public DateTime LasterCloseTime { get; set; } = DateTime.Now;

		public NSWindowController DisplayWindow { get; set; }

		public readonly int NewVersionNumber = 180319000;
		private AirMirrorQualityEnum _newQuality = AirMirrorQualityEnum.Auto;

		string _SerialNumber = "";

		private AirFeatureTypeEnum _displayMode = AirFeatureTypeEnum.AirMirror;

		public int CurrentScreen { get; set; }

		public int WaitVDSAuthTimeout = 30;
		public int WaitVDSRecvImageTimeout = 45;
		CGRect _recvDisplayRect = CGRect.Empty;
		DateTime _dtRevice = DateTime.Now;

		const string _cntCameraUrlType = "camera";
		const string _cntScreenshotUrlType = "screenshot";
		const string _cntWaitVDSRectImageKey = "waitVDSRectImage";

		long _lngRecvLen;
		System.Threading.Timer _tmrHeartBeat;
		int _tryHearbeatCount;
		AirSocket _socket;
		WebSocket4Net.WebSocket _ws;
		ManualResetEvent _heartBeatWaitDone;
		bool _recvFullImage;
		bool _recvMsg;
		bool _isFirstImage = true;
		int _cameraOrientation = -99;
		int _cameraOriginalOrientation = -99;
		bool _canRecvImage = true;
		AirDeviceStatus _deviceStatus = AirDeviceStatus.None;
		ManualResetEvent _waitVDSRectImage;

		public override bool IsPause
		{
			get { return _vdsPause; }
			set
			{
				_vdsPause = value;
				_canRecvImage = !value;
			}
		}

		public override bool IsStopped
		{
			get { return _isStopped || StreamClient.IsStopped; }
			set {
				if (value)
				{
					StopHeartBeat();
				}
				_isStopped = value;
				
			}
		}

		public bool IsDisposed
		{
			get { return _isDisposed; }
			set { _isDisposed = value; }
		}

		public int CurrentConnect;
		bool _isStopped = false;
		bool _isDisposed = false;
		private VncSocketMember _vncUrl;
		public VncSocketMember VncSocket
        {
            get
            {
				if (_vncUrl == null)
                {
					_vncUrl = new VncSocketMember();
                }
                return _vncUrl;
            }
		}
		

		public int Version { get; set; }
		private NonrootParameter _NonRootPara;
		public NonrootParameter NonRootPara
		{
			get
			{
				if (_NonRootPara == null)
				{
					_NonRootPara = new NonrootParameter();
				}
				return _NonRootPara;
			}
		}

		public AirMirrorQualityEnum CurrentQuality { get; set; }

		public OpenAudioPlayStatusEnum OpenAudioPlayState { get; set; }

		public string SerialNumber
        {
			get { return getDeviceSerialNumber(); }
			set { _SerialNumber = value; }
        }
		private string getDeviceSerialNumber()
		{
			if (_SerialNumber.IsEmpty())
			{
				ExecuteResult result = doCommandWithResult(AirPhoneInterface.URL_GET_SERIAL_NUMBER, 15, 45, true, true);
				if (result != null)
				{
					if (result.Code == 0)
					{
						JsonObject jobj = result.Value as JsonObject;
						if (jobj != null)
						{
							_SerialNumber = jobj.GetString("serial number").Trim();
						}
					}
					else if (result.Code == 7)
					{
						_SerialNumber = "unknown";
					}
				}
				if(_SerialNumber.Compare("unknown"))
                {
					_SerialNumber = Device.DeviceID;
				}
				Log.Information("AirMirror.getSerialNumber -> {0}, Name={1}", _SerialNumber, Device.Name);
			}
			return _SerialNumber;
		}

		public AirDevice Device { get; set; }
		public bool ImeStatusOn { get; set; }
		public bool ImeIsSelected { get; set; }
		public bool ImeIsSwitch { get; set; }

		bool _IsAccessibilityOn = false;
		public bool IsAccessibilityOn
		{
			set { _IsAccessibilityOn = value; }
			get { return _IsAccessibilityOn; }
		}

		private bool _useControl;
		public bool UseControl
		{
			set
			{
				_useControl = value;
				if (value)
				{
					HasUseControl = true;
					ControlWatch.Start();
				}
				else
				{
					ControlWatch.Finish();
				}
			}
			get { return _useControl; }
		}

		public bool IsSupportGesture { get; set; }
		public bool HasUseControl { get; set; }
		bool _HasTriedControl = false;
		public bool HasTriedControl
		{
			set
			{
				if (value)
				{
					ControlWatch.Start();
				}
				_HasTriedControl = value;
			}	
			get { return _HasTriedControl; }
		}
		public override AirFeatureTypeEnum DisplayMode {
			get {
				return _displayMode;
			}
			set {
				_displayMode = value;
				if (_displayMode == AirFeatureTypeEnum.CameraScreen || _displayMode == AirFeatureTypeEnum.VirtualDisplayScreen)
				{
					CurrentQuality = AirMirrorQualityEnum.VAuto;
				}
				else
				{
					CurrentQuality = AirMirrorQualityEnum.Auto;
				}
				_newQuality = CurrentQuality;
			}
		}

		AirWatch _UseWatch;
		public AirWatch UseWatch
		{
			set { _UseWatch = value; }
			get
			{
				if (_UseWatch == null)
				{
					_UseWatch = new AirWatch("UserWatch");
				}
				return _UseWatch;
			}
		}
		AirWatch _ConnectWatch;
		public AirWatch ConnectWatch
		{
			set { _ConnectWatch = value; }
			get
			{
				if (_ConnectWatch == null)
				{
					_ConnectWatch = new AirWatch("ConnectWatch");
				}
				return _ConnectWatch;
			}
		}
		AirWatch _ControlWatch;
		public AirWatch ControlWatch
		{
			set { _ControlWatch = value; }
			get
			{
				if (_ControlWatch == null)
				{
					_ControlWatch = new AirWatch("ControlWatch");
				}
				return _ControlWatch;
			}
		}
		public long TotalTraffic { get; set; }

		public long TotalFrame { get; set; }

		public long FPS { get; set; }
		public double TotalSeconds { get; set; }
		public long HighestSpeed { get; set; }

		private bool isVdsMode
        {
            get
            {
				return DisplayMode == AirFeatureTypeEnum.VirtualDisplayScreen;
            }
		}
		private bool isCameraMode
		{
			get
			{
				return DisplayMode == AirFeatureTypeEnum.CameraScreen;
			}
		}
		private bool isVncMode
		{
			get
			{
				return DisplayMode == AirFeatureTypeEnum.AirMirror;
			}
		}
		private void closeWebSocket(string fromModule)
        {
			if (Device.PipeWebSocket != null)
            {
                Device.PipeWebSocket.WebSocketDataReceived -= ws_DataReceived;
            }
			if (_ws != null)
			{
				_ws.Opened -= ws_Opened;
				_ws.Closed -= ws_Closed;
				_ws.Error -= ws_Error;
				_ws.DataReceived -= ws_DataReceived;
				_ws.MessageReceived -= ws_MessageReceived;
				if (_ws.IsAlive())
				{
					_ws.Close();
				}
				_ws.Dispose();
			}
		}

		public AirMirror(AirDevice dev)
		{
			Device = dev;
			VncSocket.SetEmpty();
			this.CurrentQuality = AirMirrorQualityEnum.Auto;
			RunTimestamp = DateTimeHelper.CurrentUnixMilliseconds;
			_socket = AirSocket.Shares;
			_heartBeatWaitDone = new ManualResetEvent(false);
			if (_airstreaming == null)
			{
				_airstreaming = new AirStreamClient(dev);
			}
		}

		public void Dispose(string fromModule = "")
		{
			try
			{
				initVariant();
				StopHeartBeat();
				base.Status = StatusEnum.Nothing;
				closeWebSocket(fromModule + ".Dispose");
				IsDisposed = true;
			}
			catch (Exception ex)
			{
				Log.Warning(ex, "AirMirror.Dispose");
			}
		}

		const int MSG_CTS_KEY_EVENT = 3;
		const int MSG_CTS_KEY_EVENT_STREAM = 17;
		
		const int MSG_CTS_POINTER_EVENT = 4;
		const int MSG_CTS_SWIPE_GENTURE = 32;
		const int MSG_CTS_FUNC_KEY_EVENT = 6;
		const int MSG_CTS_FUNC_KEY_EVENT_STREAM = 17;
		const int MSG_CTS_TOUCH_EVENT = 257;

		const int VNC_LAN_SOCKET_TIMEOUT = 15;
		const int VNC_LAN_HAS_ROOT_TIMEOUT = 15;
		const int VNC_WAN_HAS_ROOT_TIMEOUT = 40;
		const int VNC_MAX_RETRY_COUNT = 3;

		bool getVncWebsocketUrl()
        {
			bool result = false;
			try
            {
				if (!VncSocket.IsEmpty())
                {
					return true;
                }
				string _urlGetVNCForword = string.Format(AirSetting.UrlVNCForward, Device.DeviceID, "airmirror");
                ExecuteResult rs1 = WebHelper.Shares.GetString(_urlGetVNCForword, _socket.SessionToken);
                if (rs1.Code != 1)
                {
                    Log.Information("GetVncUrl -> Code={0}, Message={1}, Name={2}", rs1.ReturnCode, rs1.Message, Device.Name);
                }
                string strRespones = rs1.ToString();
                if (strRespones.IsNotEmpty())
                {
                    JsonObject jobj = JsonParser.ParseString(strRespones);
					if (jobj != null)
                    {
						string vncUrl = "";
						string ws_url = jobj.GetString("vnc_forward_ws_url");
						string wss_url = jobj.GetString("vnc_forward_wss_url");
						if (Common.IsLessMacOS10x08())
                        {
							vncUrl = ws_url;
                        }
						else {
							vncUrl = wss_url;
						}
                        
						if (vncUrl.IsNotEmpty())
                        {
							VncSocket.Url = vncUrl;
							result = true;
                        }
                    }
                }
			}
			catch (Exception e)
            {
				Log.Warning(e, "AirMirror.GetVncUrl");
            }
			return result;
		}

		public void OnCloseVncSocketCallBack(bool isTimeout, int errorCode)
        {
			Dispose("OnCloseVncSocketCallBack");
			if (CloseVncSocketCallBack != null)
			{
				CloseVncSocketCallBack(this, new CloseVncSocketArgs(isTimeout, errorCode));
			}
		}

		public bool SwitchIme(int state)
		{
			//state = 0 关闭系统输入法
			//       1 开启系统输入法

			bool imeStatus = false;
			bool is_open = (state == 1);
			string url = "";
			if (_useStreaming)
			{
				url= string.Format(AirPhoneInterface.URL_STREAMING_SWITCH_IME, state);
			}
			else
            {
				url = string.Format(AirPhoneInterface.URL_SWITCH_IME, state);
			}
			ExecuteResult result = doCommandWithResult(url, 15, 45, is_open, false, is_open);
			if (result.Code == 0)
			{
				JsonObject jobj = result.Value as JsonObject;
				if (jobj != null)
				{
					int i = jobj.GetInt("result");
					if (i == 1)
					{
						string msg = jobj.GetString("msg");
						imeStatus = is_open ? msg.Compare("true") : msg.Compare("false");
					}
				}
			}
			return imeStatus;
		}

        public void ResumeVnc() {
            try {
				doCommandWithResult(AirPhoneInterface.URL_RESUME_WEB_AIRMIRROR, 15, 45);
				Log.Information("AirMirror -> RecoverSendImage,Name={0}", Device.Name);
				ScreenLock((int)AirDeviceLockState.UnLock);
			}
			catch (Exception ex) {
				Log.Warning(ex, "AirSocket.RecoverSendImage");
			}
		}


		public void PauseVnc() {
            try {
				doCommandWithResult(AirPhoneInterface.URL_PAUSE_WEB_AIRMIRROR, 15, 45);
				Log.Information("AirMirror -> StopSendImage,Name={0}", Device.Name);
				ScreenLock((int)AirDeviceLockState.Lock);
			}
			catch (Exception ex) {
				Log.Warning(ex, "AirSocket.StopSendImage");
			}
		}

		public bool ScreenLock(int inlock)
		{
			bool result = false;
			string url = String.Format(AirPhoneInterface.URL_SCREEN_LOOK, inlock);
			ExecuteResult rs = doCommandWithResult(url, 15, 45);
			if (rs.Code == 0)
			{
				result = (rs.Value as JsonObject).GetInt("result") == 1;
			}
			return result;
		}

        public bool TurnOffBrightness()
        {
            bool result = false;
            string url = AirPhoneInterface.URL_TURN_OFF_BRIGHTNESS;
            ExecuteResult rs = doCommandWithResult(url, 15, 45, false);
            Log.Debug("AirMirror.TurnOffBrightness -> {0}", rs.ToString());
            if (rs.Code == 0)
            {
                result = (rs.Value as JsonObject).GetInt("result") == 1;
            }
            return result;
        }

        public NSData GetImageFromPhone(string url)
		{
			return GetImageFromPhone(url, VNC_LAN_SOCKET_TIMEOUT, 30);
		}

		public NSData GetImageFromPhone(string url, int inLanTimeOut, int inWanTimeOut)
		{
			NSData result = null;
			try
            {
				string _szWebUrl = url;
				int _to = Device.Status == AirDeviceStatus.LAN ? inLanTimeOut : inWanTimeOut;
				if (Device.Status == AirDeviceStatus.LAN) {
                    if (url.Contains("?")) {
						_szWebUrl = string.Format("http://{0}:{1}{2}&7bb={3}",
						   Device.NetOption.IPAddress, Device.NetOption.Port,
						   url,
						   Device.Token7bb);
                    }
                    else {
						_szWebUrl = string.Format("http://{0}:{1}{2}?7bb={3}",
						   Device.NetOption.IPAddress, Device.NetOption.Port,
						   url,
						   Device.Token7bb);
					}
					
				}
				else if (Device.Status == AirDeviceStatus.WAN)
                {
					_szWebUrl = url;
                    if (url.Contains("?"))
                    {						
						_szWebUrl = string.Format("{0}&7bb={1}&token={1}token_end&matchid={2}mid_end&dfurl={3}dfurl_end&dsurl={4}dsurl_end&dsport={5}dsport_end&bitdata=1&d={6}&after=0&rtype=0",
						url, Device.Token7bb, Device.DeviceID,
						WebHelper.Shares.UrlEncode(Device.LBSData.WebUrl),
						WebHelper.Shares.UrlEncode(Device.LBSBitData.DsUrl),
						Device.LBSBitData.DsPort,
						WebHelper.Shares.UrlEncode("/sdcard/garrovik/upload/")
					   );
                    }
                    else {
						_szWebUrl = string.Format("{0}?7bb={1}&token={1}token_end&matchid={2}mid_end&dfurl={3}dfurl_end&dsurl={4}dsurl_end&dsport={5}dsport_end&bitdata=1&d={6}&after=0&rtype=0",
						url, Device.Token7bb, Device.DeviceID,
						WebHelper.Shares.UrlEncode(Device.LBSData.WebUrl),
						WebHelper.Shares.UrlEncode(Device.LBSBitData.DsUrl),
						Device.LBSBitData.DsPort,
						WebHelper.Shares.UrlEncode("/sdcard/garrovik/upload/")
					   );
					}
					_szWebUrl = Device.LBSBitData.WebUrl + _szWebUrl;
				}
				ExecuteResult rs = WebHelper.Shares.GetString(_szWebUrl, _to, true, "", 1, true, false, true);
				if (rs.Code == 1)
				{
					result = rs.Value as NSData;
				}
                else {
					Log.Information("GetImageFromPhone->{0}", rs.ToString());
				}
			}
			catch (Exception e)
            {
				Log.Warning(e, "AirSocket.GetImageFromPhone");
            }
			return result;
		}

		public NSData GetHighDefinitionScreenshot()
		{
			NSData result = null;
			try
			{
				if (_useStreaming)
				{
					result = GetImageFromPhone(AirPhoneInterface.URL_GET_STREAM_SCREENSHOT);
				}
				else
				{
					result = GetImageFromPhone(AirPhoneInterface.URL_GET_SCREENSHOT_NEW);
				}
			}
			catch (Exception e)
			{
				Log.Warning(e, "AirSocket.GetHighDefinitionScreenshot");
			}
			Log.Information("AirMirror({0}) -> Get High Definition Screenshot "+ (result == null? "false":"true"), Device.Name);
			return result;
		}

        public bool DeblockingScreen()
        {
            bool result = false;
            ExecuteResult rs = doCommandWithResult(AirPhoneInterface.URL_DEBLOCKING_SCREEN, 15, 45);
            if (rs.Code == 0)
            {
                result = (rs.Value as JsonObject).GetInt("result") == 1;
            }
            return result;
        }

        public AudioPlayoutputStatusEnum OpenAudioPlayoutput()
        {
            return setAudioPlayoutput(true);
        }
        public bool StopAudioPlayoutput()
        {
            return AudioPlayoutputStatusEnum.Success == setAudioPlayoutput(false);
        }
        AudioPlayoutputStatusEnum setAudioPlayoutput(bool enabled)
        {
            AudioPlayoutputStatusEnum result = AudioPlayoutputStatusEnum.Failure;
			
			string url = string.Format(AirPhoneInterface.URL_AUDIO_ENABLE, enabled ? 1 : 0, (int)DisplayMode);

			ExecuteResult rs = doCommandWithResult(url);
            if (rs.Code == 0)
            {
                result = (AudioPlayoutputStatusEnum)(rs.Value as JsonObject).GetInt("result");
            }
            else if (rs.Code == 8)
            {
                result = AudioPlayoutputStatusEnum.RemoteAccessDenied;
            }
            return result;
        }

		ExecuteResult doCommandWithResult(string url, int lanTimeout = 15, int wanTimeout = 45, bool canRetry = true, bool isE2eeUrl = false, bool allowLinkDevice = true)
        {
			ExecuteResult rs = ExecuteResult.Empty;
			int _colindex = 0;
			rs.Code = -1;
			rs.Value = null;
			while (_colindex < VNC_MAX_RETRY_COUNT)
			{
                if (IsDisposed && canRetry)
                    break;
                _colindex++;
                try
                {
					ExecuteResult rsend = _socket.GetDataFromPhone(Device, url, lanTimeout, wanTimeout, canRetry, false, null, "", "", allowLinkDevice);
                    //返回 -105 再次请求
                    if (rsend.Code == 0)
                    {
                        string strrsend = rsend.ToString();
                        strrsend = isE2eeUrl ? Device.EnableE2ee ? strrsend.GetJsonContent(Device) : strrsend : strrsend; // 密钥交换url加密处理
                        if (strrsend.IsNotEmpty())
                        {
                            JsonObject rsendobj = JsonParser.ParseString(strrsend);
                            if (rsendobj != null)
                            {
                                int rescode = rsendobj.GetInt("result");
                                if(rescode == -105)
                                {
									Log.Debug("AirMirror->doCommandWithResult->result -105 from {0}, retry count = {1}", url, _colindex);
									continue;
								}
								else if (rescode == -4)
								{
									rs.Code = 7;
									rs.Value = rsendobj;
									break;
								}
								rs.Code = 0;
								rs.Value = rsendobj;
                            }
                        }
                    }
					else
                    {
						rs.Code = rsend.Code;
						rs.Message = rsend.Message;
                    }
				}
				catch(Exception err)
                {
					Log.Warning(err, string.Format("AirMirror.doCommandWithResult with {0}", url));
                }
				break;
            }
			return rs;
        }

		void sendStopAirMirrorCmd()
		{
			byte[] readBuffer = new byte[] { 0, 0, 0, 33 };

			if (_ws.IsAlive())
			{
				_ws.Send(readBuffer, 0, readBuffer.Length);
				Log.Information("sendStopAirMirrorCmd->Name:{0}", Device.Name);
			}
		}

		void sendFixationLenght(byte[] arSendData)
		{
			try
			{
				if (_useStreaming)
				{
					StreamClient.SendData(arSendData);
				}
				else
				{
					if (_ws.IsAlive())
					{
						_ws.Send(arSendData, 0, arSendData.Length);
					}
				}
			}

			catch (Exception e)
			{
				OnCloseVncSocketCallBack(false, -1733006);
				Log.Warning(e, "AirMirror.SendFixationLenght");
			}
		}


		public void SendVncText(string strKey)
		{
			try
			{
				JObject jobjdata = new JObject();
				jobjdata.Add("text", strKey);
				JObject jobj = new JObject();
				jobj.Add("type", "key_input");
				jobj.Add("data", jobjdata);
				string rawresult = ((JToken)jobj).ToString(Newtonsoft.Json.Formatting.None);
				sendCommand(rawresult);
				Log.Verbose("send a text to device: {0}, text: {1}", Device.Name, strKey);
			}
			catch (Exception e)
			{
				OnCloseVncSocketCallBack(false, -1733006);
				Log.Warning(e, "AirMirror.SendVncText");
			}
		}

        private void sendCommand(string cmd)
        {
            if (Device.PipeWebSocket.Status == AirDeviceStatus.LAN)
            {
                Device.PipeWebSocket.Send(cmd, "");
            }
            else if (Device.PipeWebSocket.Status == AirDeviceStatus.WAN)
            {
                string result;
                _socket.SendCommand(Device, cmd, out result, "control");
            }
        }

		public void SendVncMouseEvent(AirMouseEventArgs theEvent)
		{
			List<byte> arSendData = new List<byte>();
			
			 byte[] bMsgType = MSG_CTS_POINTER_EVENT.ToBytes(4);
			 arSendData.AddRange(bMsgType);
			 arSendData.AddRange(24.ToBytes(4));

			arSendData.AddRange(bMsgType);
			arSendData.AddRange(Convert.ToInt32(theEvent.MouseEventType).ToBytes(4));
			arSendData.AddRange(((int)theEvent.Location.X).ToBytes(4));
			arSendData.AddRange(((int)theEvent.Location.Y).ToBytes(4));

			string szMouseEvents = string.Format("{0}: {1} ", theEvent.MouseEventType, theEvent.Location);
			sendFixationLenght(arSendData.ToArray());

			Log.Verbose("send mouseEvents to device: {0}, event: {1}", Device.Name, szMouseEvents);
		}

		public void SendStreamGesture(SwipeGesture gesture)
		{
			try {

				List<byte> arSendData = new List<byte>();

				byte bMsgType = (byte)MSG_CTS_SWIPE_GENTURE;
				byte bcmd = 0x01;

				arSendData.Add(bMsgType);
				arSendData.Add(bcmd);
				arSendData.Add((byte)gesture);

				sendFixationLenght(arSendData.ToArray());
				arSendData.Clear();
			}
			catch (Exception e) {
				Log.Warning (e, "AirMirror.SendWebRTCGesture");
			}

		}

		DateTime _lastTouchTime = DateTime.Now;
		TouchEventType _preTouchType = TouchEventType.Press;
		public void SendVncTouchEvent(AirMouseEventArgs theEvent)
		{
			int iCmdLen = 6 + 11 * (theEvent.HasOtherPoint ? 2 : 1);
			DateTime nowTime = DateTime.Now;
			double touchIntevalMS = (nowTime - _lastTouchTime).TotalMilliseconds/10;
			_lastTouchTime = nowTime;
			int cs = 0;
			if (theEvent.CrossTime == -1)
			{
				cs = (int)Math.Ceiling(touchIntevalMS);
				if (cs > 255)
				{
					cs = 255;
				}
				else if (touchIntevalMS < 1 && theEvent.TouchType == TouchEventType.Update && _preTouchType != TouchEventType.Press)
                {
					return;
                }
				//当为press 和 up 时候，默认为0， 除press 时会微调cs，api已经限制过
				cs = (theEvent.TouchType == TouchEventType.Update ? cs : 0);
			}
			else
            {
				cs = theEvent.CrossTime;
			}
			_preTouchType = theEvent.TouchType;

			List<byte> arSendData = new List<byte>();

			byte[] touchevent = MSG_CTS_TOUCH_EVENT.ToBytes(4);
			if (!_useStreaming)
			{
				arSendData.AddRange(touchevent);
				arSendData.AddRange(iCmdLen.ToBytes(4));
			}

			arSendData.AddRange(1.ToBytes(1));
			arSendData.AddRange(1.ToBytes(1));
			arSendData.AddRange(((int)theEvent.TouchType).ToBytes(1));
			arSendData.AddRange(5.ToBytes(1));
			arSendData.AddRange(1.ToBytes(1));//x count
			arSendData.AddRange(cs.ToBytes(1));  // cs
			arSendData.AddRange(2.ToBytes(1));//x type
			arSendData.AddRange(1.ToBytes(1));//x count
			arSendData.AddRange(0.ToBytes(1));//point index
			arSendData.AddRange(3.ToBytes(1));

			//point 1
			arSendData.AddRange(2.ToBytes(1)); //val_len
			arSendData.AddRange(((int)theEvent.Location.X).ToBytes(2));
			arSendData.AddRange(4.ToBytes(1)); //y len
			arSendData.AddRange(2.ToBytes(1));//y type
			arSendData.AddRange(((int)theEvent.Location.Y).ToBytes(2));

			//other point
            if (theEvent.HasOtherPoint)
            {
				arSendData.AddRange(2.ToBytes(1));
				arSendData.AddRange(1.ToBytes(1));
				arSendData.AddRange(1.ToBytes(1));
				arSendData.AddRange(3.ToBytes(1));

				//point 2
				arSendData.AddRange(2.ToBytes(1));//x type
				arSendData.AddRange(((int)theEvent.OtherLocation.X).ToBytes(2));
				arSendData.AddRange(4.ToBytes(1));
				arSendData.AddRange(2.ToBytes(1));//y type
				arSendData.AddRange(((int)theEvent.OtherLocation.Y).ToBytes(2));
			}

			string szMouseEvents = string.Format("keep cs: {0}, {1}: {2}", cs, theEvent.TouchType, theEvent.Location);
			if (theEvent.HasOtherPoint)
            {
				szMouseEvents += string.Format(" other point: {0}", theEvent.OtherLocation);
			}
			sendFixationLenght(arSendData.ToArray());
			arSendData.Clear();
			arSendData = null;

			Log.Verbose("send touchEvents to device: {0}, event: {1}", Device.Name, szMouseEvents);
		}

		public void SendVncKeys(char ckey)
		{
			try
			{
				List<byte> arSendData = new List<byte>();

				if (_useStreaming)
				{
					// Key Event
					var byteStreamKeyMsg = MSG_CTS_KEY_EVENT_STREAM.ToBytes(4);
					arSendData.AddRange(byteStreamKeyMsg);
					arSendData.AddRange(2.ToBytes(4));
					arSendData.AddRange(0.ToBytes(4));
					arSendData.AddRange(((int)ckey).ToBytes(4));
				}
				else
				{
					// Key Event
					var byteKeyMsg = MSG_CTS_KEY_EVENT.ToBytes(4);
					arSendData.AddRange(byteKeyMsg);
					arSendData.AddRange(16.ToBytes(4));
					arSendData.AddRange(byteKeyMsg);
					arSendData.AddRange(((int)ckey).ToBytes(4));

				}

				sendFixationLenght(arSendData.ToArray());
				arSendData.Clear();

				//如果 key 是0，表示发送的是heartBeat
				if (ckey == 0x0)
					Log.Verbose("send a heartbeat message to device: {0}", Device.Name);
				else
					Log.Verbose("send a keyEvent to device: {0}, key: {1}", Device.Name, ckey);
			}
			catch (Exception e)
			{
				Log.Warning(e, "AirMirror.SendVncKeys");
			}
		}

		public void SendVncFunctionKeys(MouseFunctionKey fkKey)
		{
			try {
				int key = Convert.ToInt32(fkKey);

				List<byte> arSendData = new List<byte>();
				if (_useStreaming)
				{
					//Send Function Key
					StreamMouseFunctionKey strKey = StreamMouseFunctionKey.Left;
					switch (fkKey)
					{
						case MouseFunctionKey.Left:
							{
								strKey = StreamMouseFunctionKey.Left;
								break;
							}
						case MouseFunctionKey.Right:
							{
								strKey = StreamMouseFunctionKey.Right;
								break;
							}
						case MouseFunctionKey.Up:
							{
								strKey = StreamMouseFunctionKey.Up;
								break;
							}
						case MouseFunctionKey.Down:
							{
								strKey = StreamMouseFunctionKey.Down;
								break;
							}
						case MouseFunctionKey.Home:
							{
								strKey = StreamMouseFunctionKey.Home;
								break;
							}
						case MouseFunctionKey.End:
							{
								strKey = StreamMouseFunctionKey.End;
								break;
							}
						case MouseFunctionKey.Menu:
							{
								strKey = StreamMouseFunctionKey.Menu;
								break;
							}
						case MouseFunctionKey.Esc:
							{
								strKey = StreamMouseFunctionKey.Esc;
								break;
							}
						case MouseFunctionKey.Enter:
							{
								strKey = StreamMouseFunctionKey.Enter;
								break;
							}
						case MouseFunctionKey.Homepage:
							{
								strKey = StreamMouseFunctionKey.Home;
								break;
							}
						case MouseFunctionKey.TaskList:
							{
								strKey = StreamMouseFunctionKey.TaskList;
								break;
							}
						case MouseFunctionKey.VoiceVolumn_Up:
							{
								strKey = StreamMouseFunctionKey.VoiceVolumn_Up;
								break;
							}
						case MouseFunctionKey.VoiceVolumn_Down:
							{
								strKey = StreamMouseFunctionKey.VoiceVolumn_Down;
								break;
							}
						case MouseFunctionKey.LockScreen:
							{
								strKey = StreamMouseFunctionKey.LockScreen;
								break;
							}

					}
					key = Convert.ToInt32(strKey);

					int _tmessage = Convert.ToInt32(MSG_CTS_FUNC_KEY_EVENT_STREAM);
					arSendData.Add(Convert.ToByte(_tmessage));
					arSendData.Add(2);
					arSendData.Add(0);
					arSendData.Add(Convert.ToByte(key));

				}
                else
                {
					// Key Event
					var byteKeyMsg = (MSG_CTS_FUNC_KEY_EVENT).ToBytes(4);
					arSendData.AddRange(byteKeyMsg);
					arSendData.AddRange(16.ToBytes(4));
					arSendData.AddRange(byteKeyMsg);
					arSendData.AddRange(key.ToBytes(4));
				}

				sendFixationLenght(arSendData.ToArray());
				arSendData.Clear();

				Log.Verbose("send a funcEvent to device: {0}, func: {1}", Device.Name, fkKey);
			}
			catch (Exception e)
			{
				Log.Warning(e, "AirMirror.SendVncFunctionKeys");
			}
		}

		public void SendFuncKeys(MouseFunctionKey fKey)
		{
			JObject bodyData = new JObject();
			bodyData.Add("key_number", (int)fKey);

			JObject jsonObj = new JObject();
			jsonObj.Add("type", "key_down");
			jsonObj.Add("data", bodyData);
			string strKey = ((JToken)jsonObj).ToString(Newtonsoft.Json.Formatting.None);
			sendCommand(strKey);
		}

		const int _heartBeatInterval = 5000;

		public void StartHeartBeat()
		{
			if (_tmrHeartBeat == null)
			{
				Log.Verbose("start heartBeat -> name: {0}", Device.Name);
				_tmrHeartBeat = new System.Threading.Timer((state) =>
				{
					tmrHeartBeat_FireMethod();
				}, null, 0, _heartBeatInterval);
			}
		}

		public void StopHeartBeat()
		{
			try
			{
				if (_tmrHeartBeat != null)
				{
					_tmrHeartBeat.Dispose();
					_tmrHeartBeat = null;
				}
			}
			catch (Exception e)
			{
				Log.Warning(e, "AirMirror.StopHeartBeat");
			}
		}

        void tmrHeartBeat_FireMethod()
        {
            try
            {
                if (DisplayMode == AirFeatureTypeEnum.AirMirror || DisplayMode == AirFeatureTypeEnum.VirtualDisplayScreen || DisplayMode == AirFeatureTypeEnum.CameraScreen)
                {
                    _tmrHeartBeat?.Change(-1, -1);

                    int cntRetry = 0;
					int colindex = 10;

                    do
                    {
                        if (IsStopped || _tmrHeartBeat == null)
                            return;
                        Log.Verbose("AirMirror.tmrHeartBeat_FireMethod -> name: {0}, cntRetry: {1}, IsAlive: {2}",
							Device == null? "" :Device.Name, cntRetry, _ws != null && _ws.IsAlive());
						if (isVdsMode)
						{
							//vds
							if (!_recvFullImage)
							{
								GetVdsFullImage();
							}
						}
						else if (isCameraMode)
                        {
							//camera
						}
						else
						{
							//isvnc
							if (!_recvMsg)
							{
								sendAuthInfo();
							}
							else if (!_recvFullImage)
							{
								SetVncQuality(_newQuality, "request first picture of vnc");
							}

						}

						if (!_recvFullImage)
						{
							if (_tryHearbeatCount < 15)
							{
								_tryHearbeatCount++;
							}
							else
							{
								heartBeartSuccess = false;
								break;
							}
						}
						

						byte[] hbMsg = isVdsMode? new byte[] { 0x01 }: new byte[] { 0, 0, 0, 49 };
						heartBeartSuccess = false;
						if (_ws.IsAlive())
                        {
                            //webviewer发送用文本的方式，不然phone无法识别
                            if (isCameraMode)
                            {
								_ws.Send("h");
							}
							else
							{
								_ws.Send(hbMsg, 0, hbMsg.Length);
							}
							Log.Information("AirMirror.HeartBeat_FireMethod -> set heart beat , Name={0}", Device.Name);
							_heartBeatWaitDone.Reset();
							_heartBeatWaitDone.WaitOne(3000);
						}
						if (_heartBeartSuccess)
                        {
							break;
                        }
						cntRetry++;
					} while (cntRetry < colindex);

					if (!_heartBeartSuccess)
					{
						Log.Information("AirMirror.HeartBeat_FireMethod -> heart beat falure, Name={0}", Device.Name);
						ClosewaitVDSRectImage("tmrHeartBeat_FireMethod");
						OnCloseVncSocketCallBack(true, -1733003);
					}
					else
					{
						
						_tmrHeartBeat?.Change(_heartBeatInterval, _heartBeatInterval);
					}
				}
				else
				{
					SendVncKeys('\0');
				}
			}
            catch (Exception e)
            {
                Log.Warning(e, "AirMirror.tmrHeartBeat_FireMethod");
            }
        }

		public void Start(AirFeatureTypeEnum mode, bool useStream, long runTimestamp)
		{
            OnConnect(useStream);
			OnStart(mode, runTimestamp);
		}

        public void OnConnect(bool useStream)
        {
			_useStreaming = useStream;
		}

        public void OnStart(AirFeatureTypeEnum mode, long runTimestamp)
        {
			RunTimestamp = runTimestamp;
			int node = 0;
			//等待断开
			if (AirSocket.Shares.IsDisposeDevices.ContainsKey(Device.DeviceID))
			{
                AirDevice disposedev = AirSocket.Shares.IsDisposeDevices[Device.DeviceID];
                if (disposedev != null)
                {
                    while (disposedev.MirrorObject.IsClosing == true)
                    {
                        SpinWait.SpinUntil(() => { return false; }, 100);
                        if (node > 30)
                            break;
                        node++;
                    }
                }
            }

			_tryHearbeatCount = 0;
			_lngRecvLen = 0;
			_isFirstImage = true;
			_openVoice = false;
			TotalFrame = 0;
			FPS = 0;
			TotalTraffic = 0;

			DisplayMode = mode;
			IsDisposed = false;
			UseControl = false;
			ImeStatusOn = false;
			ImeIsSelected = false;
			ImeIsSwitch = false;

			HasUseControl = false;
			HasTriedControl = false;
			base.Status = StatusEnum.Requesting;
            IsStopped = false;
            OpenAudioPlayState = OpenAudioPlayStatusEnum.None;

            UseWatch = new AirWatch("AirMirror.Initital");
            ConnectWatch = new AirWatch("AirMirror.Initital");
            ConnectWatch.Start();

            StreamClient.MqttKey = Device.MqttKey;
            VncSocket.Init(mode);
        }

		public bool GetNonrootParameter()
		{
			ExecuteResult result = doCommandWithResult(AirPhoneInterface.URL_GET_NONROOT_PARAMETER);
			if (result.Code == 0)
			{
				Log.Information("AirMirror.get_notroot_parameter: {0} -> {1}", Device.Name, result);
				JsonObject jobj = result.Value as JsonObject;
				if (jobj != null)
				{
					NonRootPara.LocalPort = jobj.GetInt("localPort");
					NonRootPara.GlobalPort = jobj.GetInt("globalPort");
					NonRootPara.Timestamp = jobj.GetInt("timestamp");
					return true;
				}
			}
			return false;
		}

		public void StopStream(bool forcedStop = false)
		{
			if (_airstreaming != null)
				_airstreaming.Stop(forcedStop);
		}

		public AirMirrorState StartWebAirMirror(bool allowsAddon = true)
		{
			AirMirrorState result = AirMirrorState.Unknow;
			string url = AirPhoneInterface.URL_START_WEB_AIRMIRROR;
			if (Device.Status == AirDeviceStatus.WAN)
			{
				if (!getVncWebsocketUrl())
				{
					Log.Information("AirMirror.StartWebAirMirror -> GetVncUrl Fail: {0}", Device.Name);
					result = AirMirrorState.GetUrlFailed;
					return result;
				}
				string scheme = isWssMode(VncSocket.Url) ? "wss" : "ws";
				url = string.Format("{0}?ip={1}&port={2}&sign={3}&scheme={4}", url, VncSocket.IP, VncSocket.Port, Common.CHECK_VALID_STRING, scheme);
			}
			Log.Debug("AirMirror.StartWebAirMirror -> url: {0}", url);
			ExecuteResult rs = doCommandWithResult(url, 60, 90, false, true);
			Log.Information("AirMirror.start_web_airmirror: {0} -> {1}", Device.Name, result);
			if (rs.Code == 0)
			{
				JsonObject jobj = rs.Value as JsonObject;
				if (jobj != null)
				{
					NonRootPara.LocalPort = jobj.GetInt("localPort");
					NonRootPara.GlobalPort = jobj.GetInt("globalPort");
					NonRootPara.Timestamp = jobj.GetInt("timestamp");
					Version = jobj.GetInt("version");
					if (jobj.GetInt("result") == 1)
					{
						result = AirMirrorState.OK;
					}
					else if (jobj.ContainsKey("error_code"))
					{
						result = (AirMirrorState)(jobj.GetInt("error_code"));
					}
					Device.RootState = jobj.ContainsKey("isRoot") ? (AirRootState)jobj.GetInt("isRoot") : AirRootState.Unknow;
				}
			}
			else if (rs.Code == 8)
			{
				result = AirMirrorState.NoRemoteAccess;
			}
			if (result == AirMirrorState.Unknow)
			{
				if (GetNonrootParameter())
				{
					result = AirMirrorState.InitTimeOutToNoRoot;
				}
			}

			return result;
		}
		public void StopWebAirMirror(bool forcedStop = false)
		{
			ExecuteResult result = new ExecuteResult();
			if (_useStreaming)
			{
				StopStream(forcedStop);
				result = doCommandWithResult(AirPhoneInterface.URL_STOP_WEBRTC, 15, 45, false);
			}
			else
			{
				sendStopAirMirrorCmd();
				result = doCommandWithResult(AirPhoneInterface.URL_STOP_WEB_AIRMIRROR, 15, 45, false);
			}

			Log.Information("AirMirror.stop_web_airmirror: {0} -> {1}", Device.Name, result);
			SwitchIme(0);
			Dispose("StopWebAirMirror");
		}

		private AirStreamClient _airstreaming;
		public AirStreamClient StreamClient
		{
			get
			{
				if (_airstreaming == null)
				{
					_airstreaming = new AirStreamClient(Device);
				}
				return _airstreaming;
			}
		}

		public AirStreamServerNode TurnNode
		{
            get
            {
				return StreamClient.TurnNode;

			}
		}

		public AirStreamServerNode TargetNode
		{
			get
			{
				return StreamClient.TargetNode;
			}
		}

		public AirStreamServerNode ClientNode
		{
			get
			{
				return StreamClient.ClientNode;
			}
		}

		public bool IsConnected
		{
			get
			{ 
				return StreamClient.IsConnected;
			}
		}

        public void SetSpeaker(bool open)
        {
			StreamClient.SetSpeaker(open);
		}

		public bool HasStartStream
		{
			set
			{
				StreamClient.HasStartStream = value;
			}
			get
			{
				return StreamClient.HasStartStream;
			}
		}
		public void SetMicrophone(bool open)
		{
			
			StreamClient.SetMicrophone(open);
		}

		public void StartRecvFirstImageTimer()
		{
			StreamClient.StartRecvFirstImageTimer();
		}

		public bool GetServerConfig(AirFeatureTypeEnum featuretype)
		{
			return StreamClient.GetServerConfig(featuretype);
		}
		public void StartStream(AirDevice dev)
		{
			StreamClient.StartStream(dev);
		}

		public void Close(string closeReason, bool stopConnect = true, bool isError = false, int errorCode = 0, bool forcedStop = false, bool isDispose = false, bool statusIsRunning = false)
		{
			if (IsClosing != null)
				return;
			try
			{
				bool _isStoped = statusIsRunning || (base.Status == StatusEnum.Running);
				bool isStoped = statusIsRunning || (base.Status == StatusEnum.Running) || StreamClient.HasStartStream;
				bool hasStartStream = StreamClient.HasStartStream;
				string deviceId = Device?.DeviceID ?? "";
				base.Status = StatusEnum.Nothing;
				IsStopped = true;
				StreamingLogStatusEnum logState = (StreamingLogStatusEnum)((_isStoped && !isError) ? 2 : (isError ? 0 : 0));
				if (Device?.MirrorObject.TotalFrame > 0)
				{
					logState = StreamingLogStatusEnum.Interrupt;
				}
				if (logState != StreamingLogStatusEnum.Conncting)
				{
					SendStreamingLog(logState, errorCode, "");
				}
				if (stopConnect && (Device?.IsCastPlay ?? false))
				{
					IsClosing = true;
					LasterCloseTime = DateTime.Now;
					ThreadManager.Shares.Start("CloseAirMirror", () =>
					{
						if (isStoped)
						{
							if (isVdsMode)
							{
								StopVDS(forcedStop);
							}
							else if (isCameraMode)
							{
								StopCamera(false, forcedStop);
							}
							else
							{
								StopWebAirMirror(forcedStop);
							}
						}
						if (hasStartStream)
						{
							int i = 0;
							while (!StreamClient.IsOverState)
							{
								SpinWait.SpinUntil(() => { return false; }, 100);
								if (i >= 100)
									break;
								i++;
							}
						}
                    }, (() =>
					{
						IsClosing = false;
						if (Device != null)
						{
							if (AirSocket.Shares.IsDisposeDevices.ContainsKey(deviceId))
							{
								AirSocket.Shares.IsDisposeDevices.Remove(deviceId);
							}
							if (isDispose)
								Device?.AfterDispose();
                        }
                    }), ThreadPriority.Normal);
				}
				else
				{
					IsClosing = false;
				}
			}
			catch (Exception ex)
			{
				Log.Warning(ex, "AirMirror.Close");
			}
		}

		string getSerialNumber()
		{
			if(SerialNumber.IsEmpty())
            {
				ExecuteResult result = doCommandWithResult(AirPhoneInterface.URL_GET_SERIAL_NUMBER, 15, 45, true, true);
				if (result != null)
				{
					JsonObject jobj = result.Value as JsonObject;
					if (jobj != null)
					{
						SerialNumber = jobj.GetString("serial number").Trim();
						Log.Information("AirMirror.getSerialNumber -> {0},Name={1}", SerialNumber, Device.Name);
					}
				}
			}
			return SerialNumber;
		}

		public bool MatchUSBDevice()
		{
			string adb = ResourcesHelper.GetFile("Script", "adb");
			string shell = ResourcesHelper.GetFile("Script", "getSerials.sh");
			string serials = AirHelper.DoTaskAndReturn("/bin/bash", shell, adb, "device");
			string _SerialNumber = getSerialNumber();
			if (serials.IsNotEmpty() && _SerialNumber.IsNotEmpty())
			{
				string[] _slist = serials.Trim().Split('|');
				foreach (string strSR in _slist)
				{
					string _tempSr = strSR.Trim();
					if (_tempSr.IsNotEmpty() && _tempSr.Compare(_SerialNumber))
					{
						return true;
					}
				}
				foreach (string strSR in _slist)
				{
					string _tempSr = strSR.Trim();
					if (_tempSr.IsNotEmpty())
					{
						string _cmd = string.Format("'{0}' -s '{1}' shell getprop | grep ro.serialno", adb.Replace("'", "'\\''"), _tempSr.Replace("'", "'\\''"));
						string RsStr = AirHelper.DoTaskAndReturn("/bin/bash", "-c", _cmd);
						Log.Information("AirMirror.MatchUSBDevice.getprop -> {0}, Name={1}", RsStr, Device.Name);
						if (RsStr.ContainsEx(SerialNumber))
						{

							SerialNumber = _tempSr;
							return true;
						}
					}
				}
			}

			return false;
		}
		public AirMirrorState StartAirMirrorWithoutRoot()
		{
			AirMirrorState result = AirMirrorState.Unknow;
			if (!MatchUSBDevice())
			{
				result = AirMirrorState.USBConnectFailure;
			}
			else if (NonRootPara.LocalPort != 0)
			{
				int cntRetry = 0;
				do
				{
					if (AirHelper.StartAirMirrorWithoutRoot(SerialNumber, NonRootPara.LocalPort, NonRootPara.GlobalPort, ""))
					{
						result = AirMirrorState.OK;
						break;
					}

					SpinWait.SpinUntil(() => { return false; }, 500);
					cntRetry++;

					Log.Information("StartNotRootAirMirror, retry: {0},Name={1}", cntRetry, Device.Name);

				} while (cntRetry < 3);
			}
			SpinWait.SpinUntil(() => { return false; }, 1000);
			Log.Information("AirMirror.StartNotRootAirMirror -> {0},Name={1}", result, Device.Name);

			return result;
		}

		public bool LinkWebSocket()
		{
			try
			{
				string url = string.Empty;
				if (Device.Status == AirDeviceStatus.LAN)
                {
					url = string.Format("ws://{0}:{1}/", Device.NetOption.IPAddress, NonRootPara.GlobalPort);
				}
				else if (Device.Status == AirDeviceStatus.WAN)
				{

					string _tmpMarkKey = Device.DeviceID;
					string _tmpMarkToken = (Common.TOKEN_SALT + (_tmpMarkKey + Common.TOKEN_SALT).ToMD5()).ToMD5();


					string _tmpTmpKey = _socket.DeviceID;
					string _tmpTmpToken = (Common.TOKEN_SALT + (_tmpTmpKey + Common.TOKEN_SALT).ToMD5()).ToMD5();
					url = "{0}/?key={1}&token={2}&type=node&unique_id={3}&node_key={4}&node_token={5}";
					url = string.Format(url, VncSocket.Url, _tmpMarkKey, _tmpMarkToken, _tmpMarkKey, _tmpTmpKey, _tmpTmpToken);
					url = WebHelper.Shares.AppendBasicInfoToUrl(url, true, true);
				}
				if (url.IsNotEmpty())
				{
					return openWebSocket(url);
				}
			}
			catch (Exception e)
			{
				Log.Warning(e, "AirMirror.LinkWebSocket");
			}

			return false;
		}
		bool isWssMode(string url) {
			return url.StartsWith("wss://", StringComparison.OrdinalIgnoreCase);
		}
		bool isWsMode(string url)
        {
			return url.StartsWith("ws://", StringComparison.OrdinalIgnoreCase);
        }

		bool openWebSocket(string url)
		{
			try
			{
				Log.Debug("AirMirror.openWebSocket -> url: {0},Name={1},_runTimestamp={2}", url, Device.Name, RunTimestamp);
				if (_ws != null)
				{
					int i = 0;
					int limitCount = 10;
					while (_ws.State == WebSocketState.Closing && i < limitCount)
					{
						i++;
						SpinWait.SpinUntil(() => { return false; }, 200);

					}
					Log.Information("AirMirror.linkWebSocket -> wait count: {0},Name={1}", i, Device.Name);
				}

				string host = string.Format(AirSetting.UrlGarroVik, AirConfig.Shares.FilterLanguageName);
				_ws = new WebSocket4Net.WebSocket(url, "", null, null, "", host, WebSocketVersion.None);

				_ws.Opened += ws_Opened;
				_ws.Closed += ws_Closed;
				_ws.Error += ws_Error;
				_ws.DataReceived += ws_DataReceived;
				_ws.MessageReceived += ws_MessageReceived;

				_ws.Open();
				return true;
			}
			catch (TypeInitializationException )
			{
				
			}
			catch (Exception e)
			{
				Log.Warning(e, "AdirMirror.linkWebSocket");
			}
			return false;
		}

		void ws_MessageReceived(object sender, MessageReceivedEventArgs e)
		{
			//webviewer 发过来的文本心跳
            if (e.Message.Compare("+h"))
            {
				heartBeartSuccess = true;
			}
		}

		public void ClosewaitVDSRectImage(string fromModule)
        {
			if (_displayMode == AirFeatureTypeEnum.VirtualDisplayScreen)
            {
                if (_waitVDSRectImage != null)

                {
					_waitVDSRectImage.Set();
					_waitVDSRectImage = null;
				}
			}
		}

		private void setCameraPauseState()
        {
			var value = GetCallbackValue();
			if (_cameraPause)
			{
				_cameraPause = false;
				_socket.OnCallBack(AirMsgType.CameraResume, Device, "", value);
			}
		}

        bool isFirstImage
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

        void ws_DataReceived(object sender, DataReceivedEventArgs e)
		{
			if (IsStopped)
			{
				closeWebSocket("AirMirror.ws_DataReceived");
				return;
			}
			byte[] _recvdata = e.Data;
			if (isVdsMode || isCameraMode)
            {
				if(_recvdata.Length == 1)
                {
					if (_recvdata[0] == 0x10 || _recvdata[0] == 0x20)
					{
						Log.Debug("ws_DataReceived heart->{0} in Mode = {1}, device = {2}", _recvdata[0], DisplayMode, Device == null ? "" : Device.Name);
						heartBeartSuccess = true;
						return;
					}
				}
            }
			try {
				heartBeartSuccess = true;
				if (!_canRecvImage)
					return;
				setCameraPauseState();
				_recvMsg = true;
				AirMirrorScreenshotArgs _args = new AirMirrorScreenshotArgs(DisplayMode, _recvdata);
				if (_args.ImageMode != DisplayMode) {
					return;
				}
				if (isVncMode || isVdsMode) {
					switch (_args.MsgId) {
						case 11:
							{
								Console.WriteLine($"-----> LOGIN_SUCCESS");
								return;
							}
						case 99:
							{
								return;
							}
						case 101:
							{
								Console.WriteLine($"-----> LOGIN_TOCKEN_ERROR");
								break;
							}
						case 102:
							{
								Console.WriteLine($"-----> LOGIN_REPEAT");
								break;
							}
						case 1:
							{
								if (!_recvFullImage)
								{
									if (_args.DisplayRect.IsEmpty || _args.ImageData == null)
									{
										if (_args.MsgId == 1)
										{
											Log.Information($"ws_DataReceived->isVncMode={isVncMode},MsgId={_args.MsgId},DisplayRect is {(_args.DisplayRect.IsEmpty ? "empty" : _args.DisplayRect.ToString())},ImageData is {(_args.ImageData == null ? "null" : "not null")}");
											_args.MsgId = 2;
										}
									}
								}
								if (!_recvFullImage)
								{
									_recvFullImage = true;
								}
								else
								{
									if (_args.DisplayRect.Equals(DisplayResolution))
									{
										_args.MsgId = 2;
									}
								}
								DisplayResolution = _args.DisplayRect;
								_args.IsFirst = (_args.MsgId == 1);
							}
							break;
					}
					if (!_recvFullImage)
					{
						
						if (isVncMode)
						{
							SetVncQuality(_newQuality, string.Format("change Resolution={0},recevied first image={1}", CurrentQuality, _recvFullImage));
						}
						else if (isVdsMode)
						{
							GetVdsFullImage();
						}
					}
					if (isVdsMode && _args.ImageData != null)
					{
						if (VDSStatus != VDSResultEnum.StopVDS)
							VDSStatus = VDSResultEnum.RecvImage;
					}
				}
				else if (isCameraMode)
                {
					var hbMsg = new byte[] { 0x02 };
					if (_ws.IsAlive() && Device.Status == AirDeviceStatus.WAN)
					{
						_ws.Send(hbMsg, 0, hbMsg.Length);
					}
					int cameraOrientation = _cameraOrientation;
					if (IsSwitchCamera)
						return;
					if (_cameraOriginalOrientation == -3)
					{
						if (_cameraId == 0)
						{
							switch (cameraOrientation)
							{
								case 0:
									cameraOrientation = 2;
									break;
								case 1:
									cameraOrientation = 3;
									break;
								case 3:
									cameraOrientation = 1;
									break;
								default:
									cameraOrientation = 0;
									break;
							}
						}
						else
						{
							if (cameraOrientation == 0)
							{
								cameraOrientation = 2;
							}
							else if (cameraOrientation == 2)
							{
								cameraOrientation = 0;
							}
						}
					}
					switch (cameraOrientation)
					{
						case 0:
							{
								_args.Rotation = ScreenRotationEnum.ROTATION_0;
							}
							break;
						case 1:
							{
								_args.Rotation = ScreenRotationEnum.ROTATION_90;
							}
							break;
						case 2:
							{
								_args.Rotation = ScreenRotationEnum.ROTATION_180;
							}
							break;
						case 3:
							{
								_args.Rotation = ScreenRotationEnum.ROTATION_270;
							}
							break;
					}
					if (!_recvFullImage)
					{
						if (_args.ImageData != null)
						{
							var image = _args.ImageData.GetNSImage("ws_DataReceived");
							if (image.IsValid())
							{
								_args.DisplayRect = new CGRect(CGPoint.Empty, image.Size);
								_args.OutputRect = new CGRect(CGPoint.Empty, image.Size);
								_args.MsgId = 1;
								_args.IsFirst = true;

								_recvFullImage = true;
							}
							image.DisposeEx();							
						}
					}
					if (CameraStatus != CameraResultEnum.StopCamera)
						CameraStatus = CameraResultEnum.RecvImage;
				}

				if (_newQuality != CurrentQuality && _recvFullImage)
				{
					_args.Quality = _newQuality;
				}
				if (_args.Quality != AirMirrorQualityEnum.Unknow && _args.Quality != CurrentQuality)
				{
					CurrentQuality = _args.Quality;
					_socket.OnCallBack(AirMsgType.ChangedQuality, Device, "", GetCallbackValue());
				}

				if (_args.MsgId != 99 && _args.ImageData != null && _args.ImageData.Length > 0)
				{
					OnScreenshotCallback(_args);
				}
			} catch (Exception err) {
				Log.Warning (err.ToString (), "ws_DataReceived");
			}
			finally
			{
				if (VDSStatus == VDSResultEnum.RecvImage)
					ClosewaitVDSRectImage("ws_DataReceived");
			}


		}
		public void OnScreenshotCallback(AirMirrorScreenshotArgs args)
		{
			UseWatch.Start();
			ConnectWatch.Finish();
			afterDataReceived(args);
			if (ScreenshotCallBack != null)
				ScreenshotCallBack(this, args);
		}
		public void OnScreenshotCapture()
		{
			_dtRevice = DateTime.Now;
			_recvDisplayRect = NSScreen.Screens[0].Frame;
			UseWatch.Start();
			UseWatch.SecondChanged += (sender, e)=> {
				AirSocket.Shares.OnCallBack(AirMsgType.ScreenCaptureTimeChanged, AirSocket.Shares.ShareClicent, "", UseWatch.UseTotalSeconds);
			};
			ConnectWatch.Finish();
			Log.Information("OnScreenshotCapture time = {0}", ConnectWatch.TotalSeconds);
		}

		public void StopScreenshotCapture()
        {
			UseWatch.Finish();
		}
		public void OnDisplayResolutionChanged(CGRect rect)
		{
			if (DisplayResolutionChanged != null)
				DisplayResolutionChanged(this, rect);
		}
		public void OnOrientationChanged(int orientation)
		{
			if (OrientationChanged != null)
				OrientationChanged(this, orientation);
		}

		//对手机端进行投影时，是否打开声音
		bool _openVoice = false;
		public bool UseAudioMonitor
		{
			set { _openVoice = value; }
			get { return _openVoice; }
		}
		public void SendStreamingLog(StreamingLogStatusEnum status,int errorCode,string errorText)
		{
            if (((Device.IsAirPlay || Device.IsUsbPlay) && _socket.IsVip()) || Device.IsCastPlay)
            {
                if (status == StreamingLogStatusEnum.Ok || status == StreamingLogStatusEnum.Finish)
                {
                    errorCode = 0;
                    errorText = "";
                }

                double totalSeconds = DateTime.Now.Subtract(_dtRevice).TotalSeconds;

                sendStreamingLog(_lngRecvLen, totalSeconds, _recvDisplayRect, TotalFrame, _openVoice, (int)status, errorCode, errorText);
            }
		}

		void sendStreamingLog(Int64 totalLen, double totalSeconds, CGRect displayRect, Int64 totalFrame, bool useVoice, int status, int errorCode, string errorText)
		{
			if (null == Device)
			{
				return;
			}

			try
			{
				string jsonString = "";

				if (Device.IsShareCast || Device.IsLiveCast)
				{
					JObject jObj = new JObject();

					jObj.Add("session_guid", StreamClient?.Session ?? Common.NewGuid());
					jObj.Add("account_id", Device.AccountId ?? "");
					jObj.Add("node_device_id", Device.DeviceID);
					jObj.Add("node_device_type", (int)Device.DeviceType);
					jObj.Add("node_unique_id", Device.DeviceID);

					jObj.Add("source_unique_id", Common.Unique_ID);
					jObj.Add("source_device_type", AirHelper.Device_Type.ToInt32());
					jObj.Add("phone_account_id", _socket.IsValid() ? _socket.User.AccountId : "");

					jObj.Add("endpoint", 2);
					jObj.Add("start_ts", ((status == 1) ? ConnectWatch.StartUnixSeconds() : UseWatch.StartUnixSeconds()).ToString());
					jObj.Add("end_ts", ((status == 1) ? ConnectWatch.EndUnixSeconds() : DateTimeHelper.ToUnixSeconds(DateTime.Now)).ToString());
					jObj.Add("candidate_type_local", UseStream ? StreamClient?.Local_CandidateType ?? "" : "");
					jObj.Add("candidate_type_remote", UseStream ? StreamClient?.Remote_CandidateType ?? "" : "");

					jObj.Add("recv_traffic", totalLen.ToString());
					jObj.Add("sent_traffic", "0");
					jObj.Add("recv_speed", totalSeconds == 0 ? "0" : (totalLen / totalSeconds).ToString());
					jObj.Add("sent_speed", "");

					jObj.Add("size", string.Format("{0}x{1}", displayRect.Width, displayRect.Height));
					jObj.Add("fps", totalSeconds == 0 ? 0 : (int)(totalFrame / totalSeconds));
					jObj.Add("codec", "");
					jObj.Add("turnserver", UseStream ? StreamClient?.TurnNode?.ToString() : "");

					jObj.Add("status", status);
					jObj.Add("err_code", errorCode);
					jObj.Add("err_msg", errorText);
					jObj.Add("is_remote", Device.Status == AirDeviceStatus.LAN ? 0 : 1);
					jObj.Add("has_used_voice", useVoice ? 1 : 0);
					jObj.Add("app_ver", Common.GetVersionNumber().ToString());
					jObj.Add("connect_duration", ConnectWatch.TotalSeconds);
					jObj.Add("target_ver", Common.GetSoftVersionDescription());
					jObj.Add("connect_type", (int)(AirCastType.Cast));
					jObj.Add("has_used_control", HasUseControl ? 1 : 0);
					jObj.Add("has_tried_control", HasTriedControl ? 1 : 0);
					jObj.Add("mac", Common.GetMacAddress());

					jsonString = jObj.ToString(Newtonsoft.Json.Formatting.None);
				}
				else
				{
					string _deviceId = Device.DeviceID;
					if (Device.IsAirPlay)
					{
						_deviceId = _deviceId.Split("---")[0];
					}

					JObject jObj = new JObject();
					jObj.Add("session_guid", StreamClient?.Session ?? Common.NewGuid());
					jObj.Add("account_id", _socket.IsValid() ? _socket.User.AccountId : "");
					jObj.Add("node_device_id", _socket.DeviceID);
					jObj.Add("node_device_type", AirHelper.Device_Type.ToInt32());
					jObj.Add("node_unique_id", _socket.Unique_ID);
					jObj.Add("source_unique_id", _deviceId);
					jObj.Add("source_device_type", (int)Device.DeviceType);
					jObj.Add("phone_account_id", Device.AccountId ?? "");

					jObj.Add("endpoint", 1);
					jObj.Add("start_ts", ((status == 1) ? ConnectWatch.StartUnixSeconds() : UseWatch.StartUnixSeconds()).ToString());
					jObj.Add("end_ts", ((status == 1) ? ConnectWatch.EndUnixSeconds() : DateTimeHelper.ToUnixSeconds(DateTime.Now)).ToString());
					jObj.Add("candidate_type_local", UseStream ? StreamClient?.Local_CandidateType ?? "" : "");
					jObj.Add("candidate_type_remote", UseStream ? StreamClient?.Remote_CandidateType ?? "" : "");

					jObj.Add("recv_traffic", totalLen.ToString());
					jObj.Add("sent_traffic", "0");
					jObj.Add("recv_speed", totalSeconds == 0 ? "0" : (totalLen / totalSeconds).ToString());
					jObj.Add("sent_speed", "");

					jObj.Add("size", string.Format("{0}x{1}", displayRect.Width, displayRect.Height));
					jObj.Add("fps", totalSeconds == 0 ? 0 : (int)(totalFrame / totalSeconds));
					jObj.Add("codec", (Device.IsAirPlay ? Device.Origin_Model : ""));
					jObj.Add("turnserver", UseStream ? StreamClient?.TurnNode?.ToString() : "");

					jObj.Add("status", status);
					jObj.Add("err_code", errorCode);
					jObj.Add("err_msg", errorText);
					jObj.Add("is_remote", Device.Status == AirDeviceStatus.LAN ? 0 : 1);
					jObj.Add("has_used_voice", useVoice ? 1 : 0);
					jObj.Add("app_ver", Common.GetVersionNumber().ToString());
					jObj.Add("connect_duration", ConnectWatch.TotalSeconds);
					jObj.Add("target_ver", Device.AppVersion);
					jObj.Add("connect_type", (int)(Device.CastType));
					jObj.Add("has_used_control", HasUseControl ? 1 : 0);
					jObj.Add("has_tried_control", HasTriedControl ? 1 : 0);
					jObj.Add("mac", Common.GetMacAddress());

					jsonString = jObj.ToString(Newtonsoft.Json.Formatting.None);
				}
				
				Log.Debug("sendStreamingLog->{0},devicename={1}", jsonString, Device?.Name??"");
				string _strIndormation = AirHelper.GetEncryptString(jsonString, Common.Get_Persion_Key);
				AirDataCollector.Shares.SendStreamingLog(_strIndormation);
			}
			catch (Exception ex)
			{
				Log.Warning(ex, "sendStreamingLog");
			}
		}

		public void SendControlLog(DisconnectReason reason)
		{
			SendControlLog(ControlStatusEnum.Fail, (int)reason);
		}

		public void SendControlLog(ControlStatusEnum status, int errorCode, string errorText = "")
		{
			ControlWatch.Finish();
			sendControlLog((int)status, errorCode, errorText);
		}

		void sendControlLog(int status, int errorCode, string errorText)
		{
			if (null == Device)
			{
				return;
			}

			try
			{
				string _deviceId = Device.DeviceID;
				if (Device.IsAirPlay)
				{
					_deviceId = _deviceId.Split("---")[0];
				}

				JObject jObj = new JObject();

				jObj.Add("session_guid", StreamClient?.Session);
				jObj.Add("account_id", _socket.IsValid() ? _socket.User.AccountId : "");
				jObj.Add("node_device_id", _socket.DeviceID);
				jObj.Add("node_device_type", AirHelper.Device_Type.ToInt32());
				jObj.Add("node_unique_id", _socket.Unique_ID);
				jObj.Add("source_unique_id", _deviceId);
				jObj.Add("source_device_type", (int)Device.DeviceType);
				jObj.Add("start_ts", ControlWatch.StartUnixSeconds().ToString());
				jObj.Add("end_ts", ControlWatch.EndUnixSeconds().ToString());
				jObj.Add("status", status);
				jObj.Add("err_code", errorCode);
				jObj.Add("err_msg", errorText);
				jObj.Add("is_remote", (Device.Status == AirDeviceStatus.LAN) ? 0 : 1);
				jObj.Add("app_ver", Common.GetVersionNumber().ToString());
				jObj.Add("target_ver", Device.AppVersion);
				jObj.Add("bluetooth_ver", "");
				jObj.Add("from_type", (HasTriedControl ? 1 : 2));

				string jsonString = jObj.ToString(Newtonsoft.Json.Formatting.None);
				Log.Debug("SendControlLog->{0},devicename={1}", jsonString, Device.Name);
				string _strInformation = AirHelper.GetEncryptString(jsonString, Common.Get_Persion_Key);
				AirDataCollector.Shares.SendControlLog(_strInformation);
			}
			catch (Exception ex)
			{
				Log.Warning(ex, "sendControlLog");
			}
		}

		void afterDataReceived(AirMirrorScreenshotArgs args)
		{
			if (TotalFrame == 0)
			{
				_recvDisplayRect = args.DisplayRect;
				_dtRevice = DateTime.Now;
				SendStreamingLog(StreamingLogStatusEnum.Ok, 0, "");
			}
			
			TotalFrame++;
			
			if (UseStream)
			{
				_lngRecvLen = StreamClient.BytesRecv;
			}
            else
            {
				_lngRecvLen += args.DataLength;
			}
		}
		public void OnStreamStateChanged(AirStreamClient sender)
		{
			if (StreamStateChanged != null)
				StreamStateChanged(sender, EventArgs.Empty);
		}
		bool _useStreaming = false;
		public bool UseStream
        {
            get { return _useStreaming; }
        }
		private bool _heartBeartSuccess = false;
		bool heartBeartSuccess
		{
			set {
				if (value && _heartBeatWaitDone != null)
					_heartBeatWaitDone.Set();
				_heartBeartSuccess = value;
			}
			get { return _heartBeartSuccess; }
		}
		void ws_Error(object sender, ErrorEventArgs e)
		{
			Log.Information("AirMirror.ws_Error: {0},Name={1}", e.Exception, Device.Name);
			OnCloseVncSocketCallBack(false, -1733006);
		}

		void ws_Closed(object sender, EventArgs e)
		{
			Log.Information("AirMirror.ws_Closed,Name={0}", Device.Name);
			OnCloseVncSocketCallBack(false, -1733006);
		}

		void ws_Opened(object sender, EventArgs e)
		{
			Log.Information("AirMirror.ws_Opened -> name: {0}", Device.Name);
			initVariant();
            if (isVncMode)
            {
				sendAuthInfo();
			}

			StartHeartBeat();
		}

		void initVariant()
        {
			_tryHearbeatCount = 0;
			_recvMsg = false;
			_recvFullImage = false;
			_heartBeartSuccess = false;
		}

		public void SetVncQuality(AirMirrorQualityEnum quality, string fromModule)
		{
			int size = (int)quality;
			int fps = quality == AirMirrorQualityEnum.HD || quality == AirMirrorQualityEnum.VHD ? 1 : 0;
			Log.Verbose("AirMirror.SetVNCQuality -> name: {0}, mode: {1}, fromModule: {2}", Device.Name, quality, fromModule);

			byte[] arSendData = { 0x00, 0x00, 0x00, 48,
													0x00, 0x00, 0x00, 8,
													0x00, 0x00, 0x00, (byte)fps,
													0x00, 0x00, 0x00, (byte)size
												};
			if (_ws.IsAlive())
			{
				_ws.Send(arSendData, 0, arSendData.Length);
			}
			_newQuality = quality;
			_recvFullImage = false;
		}

		public void GetVdsFullImage()
		{
			if (_ws.IsAlive())
			{
				_ws.Send("vds_request_full_frame");
			}
		}

		void sendAuthInfo()
		{
			Log.Information("AirMirror.sendAuthInfo -> name: {0}", Device.Name);

			string outstr = Convert.ToString(NonRootPara.Timestamp);
			string _outmark = string.Format("{0}{1}", Convert.ToString(outstr), Common.TOKEN_SALT).ToMD5();
			string _outtoken = string.Format("{0}{1}", _outmark, Common.TOKEN_SALT).ToMD5();

			List<byte> sendList = new List<byte>();
			sendList.AddRange(10.ToBytes(4));
			sendList.AddRange(76.ToBytes(4));
			sendList.AddRange(((int)NonRootPara.Timestamp).ToBytes(4));
			sendList.AddRange(Encoding.UTF8.GetBytes(_outmark));
			sendList.AddRange(Encoding.UTF8.GetBytes(_outtoken));

			if (_ws.IsAlive())
			{
				_ws.Send(sendList.ToArray(), 0, sendList.Count);
			}
		}

		public CameraResultEnum CameraStatus { get; set; }

		int _ignoreCameraDestroy = 0;
		public int CameraOrientation
		{
			set { _cameraOrientation = value; }
			get { return _cameraOrientation; }
		}
		public int CameraOriginalOrientation { get { return _cameraOriginalOrientation; } }
		public CameraResultEnum InitCamera()
		{
			initParam();
			StopVDSWebsocket();
			if (Device.Status == AirDeviceStatus.WAN)
			{
				if (getWebSocketUrl(_cntCameraUrlType))
				{
					return CameraResultEnum.Ok;
				}
				else
				{
					return CameraResultEnum.CameraFail;
				}
			}
			return CameraResultEnum.Ok;
		}

		public NSData GetCameraImage()
		{
			return GetImageFromPhone(AirPhoneInterface.URL_Camera_Frame);
		}

		/// <summary>
		/// Sets the camera quality.
		/// mode：100=HD，70=SD，50=LD
		/// </summary>
		/// <returns>The camera quality.</returns>
		/// <param name="mode">Mode.</param>
		public VDSResultEnum SetCameraQuality(AirMirrorQualityEnum mode)
		{
			_newQuality = CurrentQuality;
			int size = (int)mode;
			ExecuteVDSResult rs = doVDSCommand(string.Format(AirPhoneInterface.URL_SET_CAMERA_QUALITY, size));
			if (rs.Code == VDSResultEnum.None)
			{
				_newQuality = mode;
			}
			return rs.Code;
		}

		bool _isStopCamera;
		public async Task<ExecuteCameraResult> StartCamera()
		{
			ExecuteCameraResult result = new ExecuteCameraResult();
			string urlframe = AirPhoneInterface.URL_Camera_Frame2;
			_isStopCamera = false;
			_canRecvImage = true;
			if (Device.Status == AirDeviceStatus.WAN)
			{
				var _tmpMarkKey = Device.DeviceID;
				var _tmpMarkToken = (Common.TOKEN_SALT + (_tmpMarkKey + Common.TOKEN_SALT).ToMD5()).ToMD5();
				string url = string.Format("{0}/?type=source&key={1}&token={2}", VncSocket.Url, _tmpMarkKey, _tmpMarkToken);
				urlframe = string.Format(urlframe, WebHelper.Shares.UrlEncode(url));
			}
			else
			{
				urlframe = string.Format(urlframe, "undefined");
			}
			if (_cameraPause)
			{
				result = new ExecuteCameraResult(CameraResultEnum.Ok);
				doCameraCommand(urlframe, false, true);
			}
			else
			{
				initVariant();
				result = doCameraCommand(AirPhoneInterface.URL_Camera_Start, true);

				if (result.Code == CameraResultEnum.Ok)
				{
					if (result.HasRemoteAccess == false)
					{
						result.Code = CameraResultEnum.NoRemoteAccess;
						return result;
					}

					if (result.HasPermission == false)
					{
						result.Code = CameraResultEnum.UnPermission;
						return result;
					}

					_cameraCount = (int)result.CameraCount;
					_cameraOrientation = result.Orientation;
					_cameraOriginalOrientation = result.Orientation;
					_cameraSupportFlash = result.SupportFlash == true;
                    if (StartVDSWebSocket(_cntCameraUrlType))
                    {
                        ExecuteCameraResult r = doCameraCommand(AirPhoneInterface.URL_File_Overview);
                        _cameraOrientation = r.Orientation;

						await Task.Delay(2000);

                        r = doCameraCommand(urlframe, false, true);

						if (_isStopCamera || CameraStatus == CameraResultEnum.StopCamera)
						{
							result.Code = CameraResultEnum.StopCamera;
						}
						else if (CameraStatus == CameraResultEnum.RecvImage)
                        {
							result.Code = CameraResultEnum.RecvImage;
						}
						else if (CameraStatus == CameraResultEnum.CameraDestroyed)
                        {
							result.Code = CameraResultEnum.CameraDestroyed;
						}
                        else
                        {
							if (r.Code == CameraResultEnum.CameraFail)
							{
								await Task.Delay(10000);
								r = doCameraCommand(urlframe, false, true);
							}
							
							if (r.Code != CameraResultEnum.CameraFail)
                            {
								await Task.Delay(_heartBeatInterval);
							}
							
							if (CameraStatus == CameraResultEnum.Unknow)
							{
								result.Code = CameraResultEnum.CameraFail;
							}
							else
							{
								result.Code = r.Code;
							}
						}
					}
					else
					{
						result.Code = CameraResultEnum.WebsocketConnectFailed;
					}
				}
			}

			return result;
		}
		public void StopCamera(bool useThread = false, bool forcedStop = false)
		{
			ThreadStart ths = () =>
			{
				doCameraCommand(AirPhoneInterface.URL_Camera_Stop, false, false, false);
			};
			_isStopCamera = true;
			if (IsFlashOn)
			{
				SetCameraFlash(0);
			}
			initParam();
			if (UseStream)
				StopStream(forcedStop);
			else
			{
				StopVDSWebsocket();
				if (useThread)
				{
					ThreadManager.Shares.Start("StopCamera", ths, null, ThreadPriority.Normal);
				}
				else
				{
					ths();
				}
			}
		}

		void initParam()
        {
			_cameraId = 0;
			_cameraCount = 0;
			_cameraOrientation = -99;
			_cameraOriginalOrientation = -99;
			_recvFullImage = false;
			_canRecvImage = true;
			_cameraSupportFlash = false;
			_cameraPause = false;
			_isSwitchCamera = false;
			_isSetCameraFlash = false;
			_ignoreCameraDestroy = 0;
			_tryHearbeatCount = 0;
			IsFlashOn = false;
			IsCameraOpen = false;
		}

        public void PauseCamera()
        {
			_isStopCamera = true;
			if (doCameraCommand(AirPhoneInterface.URL_Camera_Pause).Code == CameraResultEnum.Ok)
			{
				IsCameraPause = true;
				_socket.OnCallBack(AirMsgType.CameraPasuse, Device, "", GetCallbackValue());
			}

		}
        bool _cameraPause = false;
        public bool IsCameraPause
        {
			set
			{
				_cameraPause = value;
				if (value)
                {
					_canRecvImage = false;
                }
			}
			get { return _cameraPause; }
        }

		bool _cameraSupportFlash = false;
		public bool IsSupportCameraFlash
		{
			get { return _cameraSupportFlash; }
		}
		public async Task<ExecuteCameraResult> SwitchCamera()
		{


			IsSwitchCamera = true;
			IgnoreCameraDestroy++;
			if (IsFlashOn)
			{
				SetCameraFlash(0);
			}
			ExecuteCameraResult result = new ExecuteCameraResult();

			string url = "";
			if (UseStream)
				url = AirPhoneInterface.URL_CAMERA_STREAM_SWITCH;
			else
				url = AirPhoneInterface.URL_Camera_Switch;
			result = doCameraCommand(url);
			Log.Debug("SwitchCamera->{0}", result.ToString());
			if (result.Code == CameraResultEnum.Ok && !_useStreaming)
			{
				_cameraId = (int)result.CameraId;
				_cameraOriginalOrientation = result.Orientation;
			}
			if (_cameraPause)
			{
				if (_useStreaming)
				{
					if (ResumeStream() == VDSResultEnum.None)
						setCameraPauseState();
				}
				else
                {
					await StartCamera();
                }
			}
			return result;
		}

        bool _isSwitchCamera = false;
		public bool IsSwitchCamera
		{
			set
			{
				_isSwitchCamera = value;
				_canRecvImage = !value;
			}
			get { return _isSwitchCamera; }
		}
		public int IgnoreCameraDestroy
		{
			set {
				if (value < 0)
					value = 0;
				_ignoreCameraDestroy = value; 
			}
			get { return _ignoreCameraDestroy; }
		}
		public NSData SaveCameraImage(int rotation)
		{
			string url = "";
			if (UseStream)
				url = string.Format(AirPhoneInterface.URL_CAMERA_STREAMING_TAKE_PIC, DateTimeHelper.CurrentUnixMilliseconds);
			else
				url = string.Format(AirPhoneInterface.URL_Camera_Take_Pic, rotation, DateTimeHelper.CurrentUnixMilliseconds);
			NSData result = GetImageFromPhone(url);
			return result;
		}


        public bool SetCameraFlashOpenState { set; get; }
        public ExecuteCameraResult SetCameraFlash(int openState)
		{
			IsSetCameraFlash = true;
			IgnoreCameraDestroy++;
			SetCameraFlashOpenState = openState == 1;

			string url = "";
			if (UseStream)
				url = AirPhoneInterface.URL_CAMERA_STREAM_OPEN_FLASH;
			else
				url = AirPhoneInterface.URL_Camera_Flash;
			string uri = openState == 1 ? string.Format(url, 1, "&flashTime=30000") :
											string.Format(url, 0, "");
			
			ExecuteCameraResult result = doCameraCommand(uri);
			if (result.Code != CameraResultEnum.Ok)
			{
				IsSetCameraFlash = false;
			}
			return result;
		}

		bool _isSetCameraFlash = false;
		public bool IsSetCameraFlash
		{
			set { _isSetCameraFlash = value; }
			get { return _isSetCameraFlash; }
		}
		public bool IsFlashOn { set; get; }
		public bool IsCameraOpen { set; get; }
		int _cameraId = 0;
		public int CameraCurrentID
		{
			set { _cameraId = value; }
			get { return _cameraId; }
		}

		int _cameraCount = 0;
		public int CameraCount
		{
			get { return _cameraCount; }
		}

		ExecuteCameraResult doCameraCommand(string uri, bool canRetry = true, bool ignoreVerify7bb = false, bool allowLinkDevice = true)
		{
			ExecuteCameraResult result = new ExecuteCameraResult();

			string requestUri = string.Format("{0}{1}device_type={2}", uri, (uri.Contains("?") ? "&" : "?"), AirHelper.Device_Type);
			ExecuteResult rs = _socket.GetDataFromPhone(Device, requestUri, VNC_LAN_HAS_ROOT_TIMEOUT, 30, canRetry, ignoreVerify7bb, null, "", "", allowLinkDevice);
			if (rs.Code == 0)
			{
				string strrsend = rs.ToString();
				if (strrsend.IsNotEmpty())
				{
					JsonObject jobj = JsonParser.ParseString(strrsend);
					if (jobj != null)
					{
						if ((jobj.GetString("result").Compare("ok") ? 1 : jobj.GetInt("result")) == 1)
							result.Code = CameraResultEnum.Ok;
						else
							result.Code = CameraResultEnum.CameraFail;
						if (jobj.ContainsKey("count"))
							result.CameraCount = jobj.GetInt("count");
						if (jobj.ContainsKey("orientation"))
							result.Orientation = jobj.GetInt("orientation");
						if (jobj.ContainsKey("cid"))
							result.CameraId = jobj.GetInt("cid");
						if (jobj.ContainsKey("support"))
							result.IsSupport = jobj.GetBool("support");
						if (jobj.ContainsKey("hasPermission"))
							result.HasPermission = jobj.GetBool("hasPermission");
						if (jobj.ContainsKey("flashSupport"))
							result.SupportFlash = jobj.GetBool("flashSupport");
                        if (jobj.ContainsKey("hasRemoteAllow"))
                        {
							result.HasRemoteAccess = jobj.GetBool("hasRemoteAllow");
                        }
							
						if (jobj.ContainsKey("key"))
							result.MqttKey = jobj.GetString("key");

						WebRTCStateEnum webrtcstate = WebRTCStateEnum.Unknow;
						JsonObject _webrtc_param = jobj.GetObject("webrtc_param");
						if(_webrtc_param != null)
                        {
							webrtcstate = (WebRTCStateEnum)_webrtc_param.GetInt("WebRTC");
                        }

						if(webrtcstate == WebRTCStateEnum.Connected)
                        {
							result.Code = CameraResultEnum.UseByOtherClient;
						}
					}
				}
			}

			return result;
		}

		VDSResultEnum _VDSStatus = VDSResultEnum.Unknow;
		public VDSResultEnum VDSStatus
		{
			set {
				if(_VDSStatus != value)
                {
					Log.Information("AirVirtualDisplay->VDSStatus:{0},OldVDSStaus:{2},Device:{1}", value, Device.Info, _VDSStatus);
					_VDSStatus = value; 
                }
			}
			get { return _VDSStatus; }
		}

		bool _vdsPause = false;
		public VDSResultEnum Init_VDS()
		{
			_vdsPause = false;
			_canRecvImage = true;
			VDSStatus = VDSResultEnum.Unknow;
			string uri = AirPhoneInterface.URL_INIT_VDS;
			if (Device.Status == AirDeviceStatus.WAN)
			{
				if (getWebSocketUrl(_cntScreenshotUrlType))
				{
					string _tmpMarkKey = "";
					string _tmpMarkToken = "";
					string url = "";
					_tmpMarkKey = Device.DeviceID;
					_tmpMarkToken = (Common.TOKEN_SALT + (_tmpMarkKey + Common.TOKEN_SALT).ToMD5()).ToMD5();
					url = string.Format("{0}/?type=source&key={1}&token={2}", VncSocket.Url, _tmpMarkKey, _tmpMarkToken);
					uri += string.Format("?url={0}", WebHelper.Shares.UrlEncode(url));
				}
				else
				{
					return VDSResultEnum.InitVDSFail;
				}
			}
			return doVDSCommand(uri).Code;
		}

		void startWaitVDSRectImage()
        {
			_waitVDSRectImage = new ManualResetEvent(false);
			if (_waitVDSRectImage != null)
			{
				_waitVDSRectImage.WaitOne(Device.MirrorObject.WaitVDSRecvImageTimeout * 1000);
			}
		}
		public VDSResultEnum StartVDS()
		{
			initVariant();
			VDSStatus = VDSResultEnum.StartVDS;
			VDSResultEnum rs = doVDSCommand(AirPhoneInterface.URL_START_VDS, false, true).Code;
			if (rs == VDSResultEnum.None && !IsStopped)
			{
				if (StartVDSWebSocket(_cntScreenshotUrlType))
				{
					SetVDSQuality(AirMirrorQualityEnum.VAuto, true);
					startWaitVDSRectImage();

					if (VDSStatus == VDSResultEnum.StopVDS || IsStopped || _displayMode != AirFeatureTypeEnum.VirtualDisplayScreen)
                    {
                        rs = VDSResultEnum.StopVDS;
                    }
                    else if(VDSStatus != VDSResultEnum.RecvImage)
                    {
						rs = VDSResultEnum.CantRecvImage;
					}
					else
                    {
						rs = VDSResultEnum.RecvImage;
					}
						
				}
				else
				{
					rs = VDSResultEnum.WebsocketConnectFailed;
				}
			}
			return rs;
		}
		public void StopVDS(bool forcedStop = false)
		{
			_vdsPause = false;
			ClosewaitVDSRectImage("StopVDS");
			if (_useStreaming)
			{
				StopStream(forcedStop);
			}
			else
			{
				StopVDSWebsocket();
				doVDSCommand(AirPhoneInterface.Url_STOP_VDS, false);
			}
		}

		/// <summary>
		/// Pauses the V.
		/// state: 0=暂停, 1=恢复
		/// </summary>
		/// <returns>The VDS.</returns>
		/// <param name="state">0=暂停, 1=恢复.</param>
		public VDSResultEnum PauseStream(int state = 0)
		{
			string url = "";
			if (UseStream)
			{
				url = string.Format(AirPhoneInterface.URL_PAUSE_STREAM_VDS, state,(int)_displayMode);
			}
			else
			{
				url = string.Format(AirPhoneInterface.URL_PAUSE_VDS, state);
			}
			
			ExecuteVDSResult rs = doVDSCommand(url);
			
			if (rs.Code == VDSResultEnum.None)
			{
				if (state == 0)
				{
					_vdsPause = true;
				}
                else
                {
					_vdsPause = false;
                }
			}
			return rs.Code;
		}

		public VDSResultEnum ResumeStream()
        {
			return PauseStream(1);
		}
		public VDSResultEnum SetVDSQuality(AirMirrorQualityEnum mode, bool doResume = true)
		{
			int size = (int)mode;
			ExecuteVDSResult rs = doVDSCommand(string.Format(AirPhoneInterface.URL_SET_VDS_QUALITY, size));

			if (rs.Code == VDSResultEnum.None & doResume)
			{
				_newQuality = mode;
				_recvFullImage = false;
				ResumeStream();
			}

			return rs.Code;
		}

		void bindDataReceivedEvent()
		{
			Device.PipeWebSocket.WebSocketDataReceived += ws_DataReceived;
		}
		public bool StartVDSWebSocket(string urlType)
		{
			_deviceStatus = Device.Status;
			switch (_deviceStatus)
			{
				case AirDeviceStatus.LAN:
					{
						if (Device.PipeWebSocket.Status == AirDeviceStatus.LAN)
						{
							bindDataReceivedEvent();
							return true;
						}
						else if (Device.PipeWebSocket.CreateDevicePipe("AirMirror", AirDeviceStatus.LAN))
						{
							bindDataReceivedEvent();
							return true;
						}
						return false;

					}
				case AirDeviceStatus.WAN:
					{
						if (getWebSocketUrl(urlType))
						{
							string uri = "";
							string _tmpMarkKey = "";
							string _tmpMarkToken = "";
							string _tmpTmpKey = "";
							string _tmpTmpToken = "";
							_tmpMarkKey = Device.DeviceID;
							_tmpMarkToken = (Common.TOKEN_SALT + (_tmpMarkKey + Common.TOKEN_SALT).ToMD5()).ToMD5();
							_tmpTmpKey = _socket.DeviceID;
							_tmpTmpToken = (Common.TOKEN_SALT + (_tmpTmpKey + Common.TOKEN_SALT).ToMD5()).ToMD5();
							uri = string.Format("{0}/?type=node&key={1}&token={2}&node_key={3}&node_token={4}", VncSocket.Url, _tmpMarkKey, _tmpMarkToken, _tmpTmpKey, _tmpTmpToken);
                            uri = WebHelper.Shares.AppendBasicInfoToUrl(uri, true, true);             
                            
							return openWebSocket(uri);
						}

						return false;
					}
				default:
					return false;
			}
		}
		public void StopVDSWebsocket()
		{
			Dispose("StopVDSWebsocket");
		}
		public NSData SaveVDSImage()
		{
			string url = "";
			if (_useStreaming)
			{
				url = string.Format(AirPhoneInterface.URL_VDS_STREAM_SAVE_PIC, 0, DateTimeHelper.CurrentUnixMilliseconds);
			}
			else
			{
				url = string.Format(AirPhoneInterface.URL_VDS_SAVE_PIC, 0, DateTimeHelper.CurrentUnixMilliseconds);
			}
			NSData result = GetImageFromPhone(url);
			return result;
		}

		ExecuteVDSResult doVDSCommand(string uri, bool canRetry = true, bool ignoreVerify7bb = false)
		{
			ExecuteVDSResult result = new ExecuteVDSResult();

			string requestUri = string.Format("{0}{1}device_type={2}", uri, (uri.Contains("?") ? "&" : "?"), AirHelper.Device_Type);

			ExecuteResult rs = _socket.GetDataFromPhone(Device, requestUri, canRetry, ignoreVerify7bb);
			if (rs.Code == 0)
			{
				string strrsend = rs.ToString();

				if (strrsend.IsNotEmpty())
				{
					JsonObject jobj = JsonParser.ParseString(strrsend);
					if (jobj != null)
					{
						if (jobj.GetInt("result") == 1)
						{
							result.Code = VDSResultEnum.None;
							result.MqttKey = jobj.GetString("key");
						}
						else
						{
							int erroCode = jobj.GetInt("error_code");
							result.Code = (VDSResultEnum)erroCode;
						}
					}
				}
			}
			else if (rs.Code == 8)
			{
				result.Code = VDSResultEnum.NoRemoteAccess;
			}

			return result;
		}

		bool getWebSocketUrl(string urlType)
		{
			if (!VncSocket.IsEmpty())
            {
				return true;
            }
			try
			{
				string url = string.Format(AirSetting.UrlVNCForward, Device.DeviceID, urlType);

				ExecuteResult rs1 = WebHelper.Shares.GetString(url, _socket.SessionToken);
				if (rs1.Code != 1)
				{
					Log.Information("getCameraURL -> Code={0}, Message={1}", rs1.Code, rs1.Message);
				}
				
				string strRespones = rs1.ToString();
				if (strRespones.IsNotEmpty())
				{
					JsonObject jobj = JsonParser.ParseString(strRespones);
					if (jobj != null)
					{
						string wsUrl = jobj.GetString("forward_ws_url");
						string wssUrl = jobj.GetString("forward_wss_url");
						if (wssUrl.IsNotEmpty() && !Common.IsLessMacOS10x08())
						{
							VncSocket.Url = wssUrl;
							return true;
						}
						else if (wsUrl.IsNotEmpty())
						{
							VncSocket.Url = wsUrl;
							return true;
						}
					}
				}
			}
			catch (Exception e)
			{
				Log.Warning(e, "AirMirror.getCameraWSURL");
			}


			return false;
		}

		const int _vdsHdMode = 100;
		const int _vdsSdMode = 70;
		const int _vdsLdMode = 50;
	}
}
