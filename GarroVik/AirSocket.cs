/*
 * Runs the signed-in account's link to the push server and to paired phones. Login (doLogin) fills
 * the session token, the device ID and the user; every later push URL, subscribe frame and HTTP
 * request reads these. StartPushListen finds a push address on a ThreadManager thread and opens a
 * WebSocket that subscribes once it opens. Each frame then passes through recvPushMessage to
 * RecvMsg, which decrypts it, drops duplicates and dispatches it by ptype, type and event. A
 * close, an error, a network change or a server config message restarts the link through
 * RestartPushListen, which loops until PushConnectState reaches Connected. Results reach the UI
 * only through the CallBack, LoginCallBack and TextCallback events.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Net.Sockets;
using System.Net;
using System.Text;
using SeldeVia;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using Serilog;
using System.Collections;
using System.Net.NetworkInformation;
using WebSocket4Net;
using Foundation;


namespace GarroVik
{
	/// <summary>
	/// The constructor is private, so the only instance is the lazily created one returned by
	/// Shares. All threads share its login fields, push socket, device lists and reply tables.
	/// </summary>
	public class AirSocket : NSObject
	{
		#region 常量定义
		/// <summary>
		/// Caps the attempts in the second retry loop of sendToPubBodyEncry and in pushToFriend.
		/// Each counter starts at 1 and stops at 3, so a failed first post is followed by at most
		/// two more.
		/// </summary>
		private const int MAX_RETRY_COUNT = 3;
		/// <summary>
		/// Used in seconds. GetDataFromPhone multiplies the WAN value by 1000 for its reply wait.
		/// The overload that checks timeouts puts these defaults back whenever a caller passes zero
		/// or less.
		/// </summary>
		public const int LAN_DATA_TIMEOUT = 15;
		public const int WAN_DATA_TIMEOUT = 30;
		/// <summary>
		/// A ret code that both send paths treat as a lost session. On seeing it they raise
		/// OnCallbackForKnockout and stop retrying.
		/// </summary>
		private const int TOKEN_OVERDUE = 65538;
		private const string _cntPCType = "mac";
		/// <summary>
		/// ThreadManager key of the login thread. Login refuses to start a second thread while it
		/// is alive, IsLogin reports it, and doAbortLoginThread aborts it during Logout.
		/// </summary>
		private const string _cntLoginkey = "AirSocket.Login";
		private const string _cntRefreshDevices = "AirSocket.RefreshDevicesThread";
		#endregion

		private static AirSocket _instance = null;
		private static object _locker = new object();

		public bool UseUrlPushBack { get; set; }

		#region push listen
		/// <summary>
		/// Set when the socket opens. pushSocket_OnClose compares against it to spot links that
		/// drop within 7 seconds.
		/// </summary>
		DateTime _socketOpenTime = DateTime.Now;
		/// <summary>
		/// pushSocket_OnMessage enqueues frames here, and they are drained one at a time under
		/// _objlockSocket, so recvPushMessage never runs twice at once.
		/// </summary>
		Queue<string> _socketMsgs = new Queue<string>();
		object _objlockSocket = new object();
		/// <summary>
		/// Serializes the body of RestartPushListen, so only one retry loop drives reconnection.
		/// </summary>
		object mRestartListenLocker = new object();
		private AirWatch _swLogin;
		private AirWatch _swRemoteListen;

		/// <summary>
		/// Current push link state. Every state change goes through the PushConnectState setter, so
		/// the previous value is kept for LastPushConnectState.
		/// </summary>
		AirPushConnectState _pushConnectState;
		AirPushConnectState _oldpushConnectState;

		const int LAN_CONN_TIMEOUT = 10;
		const int WAN_CONN_TIMEOUT = 30;
		private const int MAX_RETRY_PUBLICKEY_COUNT = 2;
		public AirPushConnectState PushConnectState
		{
			get
			{
				return _pushConnectState;
			}
			set
			{
				_oldpushConnectState = _pushConnectState;
				_pushConnectState = value;
			}
		}
		public AirPushConnectState LastPushConnectState
		{
			get
			{
				return _oldpushConnectState;
			}
		}
		/// <summary>
		/// Set to true by the RestartPushListen loop and reset to false by the public
		/// StartPushListen(). pushSocket_OnClose counts short-lived links only while it is true.
		/// </summary>
		bool _isFromReconnect;
		/// <summary>
		/// Counts push links that closed within 7 seconds of opening during a reconnect.
		/// startPushListenThread passes it to AirSetting.GetPushUrl and raises it after a listen
		/// failure.
		/// </summary>
		int _reConnectCount;
		private WebSocket4Net.WebSocket _pushSocket;
		string mAcct = string.Empty;
		string mPwd = string.Empty;
		string mDeviceID = string.Empty;
		string mSessionToken = string.Empty;
		private AirUser mUser;
		/// <summary>
		/// Last "mid" seen on a push frame. recvPushMessage also copies it into
		/// AirConfig.Shares.LatestPushMid.
		/// </summary>
		private long mMaxMsgMid;
		/// <summary>
		/// Replaced whenever a pushclient_config frame arrives. Its CnnInterval, BatchRetryCount
		/// and ConnectingTimeout drive the restart loop's backoff, its one-off failure notice and
		/// its wait.
		/// </summary>
		private AirPushConfig _pushConfig = new AirPushConfig();
		/// <summary>
		/// Dedup keys of messages already dispatched by RecvMsg. The list is trimmed by
		/// RemoveRange, so it holds at most about 500 keys.
		/// </summary>
		private List<string> mlstHistoryMsg = new List<string>();
		/// <summary>
		/// Maps DeviceID+pid to the event that GetDataFromPhone blocks on. It and mRemoteMessages
		/// are always touched under a lock on this dictionary, so a reply and its waiter cannot
		/// race.
		/// </summary>
		private Dictionary<string, ManualResetEvent> mTimeoutControllers = new Dictionary<string, ManualResetEvent>();
		/// <summary>
		/// Reply payloads keyed like mTimeoutControllers. setRemoteReturnMessage fills them, and
		/// GetDataFromPhone takes them out after its wait.
		/// </summary>
		private Dictionary<string, string> mRemoteMessages = new Dictionary<string, string>();
		/// <summary>
		/// Serializes SendCommand, so pid reads and pipe sends for commands do not interleave.
		/// </summary>
		private object mSendLocker = new object();
		/// <summary>
		/// Serializes the network part of RefreshJToken, so concurrent callers do not refresh the
		/// token twice.
		/// </summary>
		private object _refreshJTokenLocker = new object();

		/// <summary>
		/// Login state. It becomes Connected only after a successful doLogin. IsConnected reads it,
		/// and the knockout callbacks move it to Knockout.
		/// </summary>
		public GarroVikStateEnum SocketState;
		public AirMsgType SocketLastState;
		/// <summary>
		/// Device object for this Mac's own screen-share source. RefreshShareCode creates it on
		/// first use and reuses it afterwards.
		/// </summary>
		public AirDevice CastClient;
		public AirDevice ShareClicent;
		public AirTpType LoginTpType = AirTpType.Account;

		/// <summary>
		/// Backing list for CastDevices. It is created on first access, and RecvMsg searches it to
		/// match an incoming message's deviceid.
		/// </summary>
		private List<AirDevice> _sosDevices;
		private List<AirDevice> _reLinkDevices;
		private Dictionary<string, AirDevice> _disposeDevices;

		private AirSocket()
		{
		}

		/// <summary>
		/// Lazy singleton accessor. If the constructor throws, the exception is logged and null is
		/// returned, and a later call tries again.
		/// </summary>
		public static AirSocket Shares
		{
			get
			{
				if (_instance == null)
				{
					lock (_locker)
					{
						try
						{
							_instance = new AirSocket();
						}
						catch (Exception ex)
						{
							Log.Warning(ex, "AirSocket.Instance");
						}
					}
				}
				return _instance;
			}
		}

		/// <summary>
		/// The setter maps true to Connected and false to NotConnected through PushConnectState, so
		/// the previous state is still recorded.
		/// </summary>
		public bool IsPushConnected
		{
			get
			{
				return _pushConnectState == AirPushConnectState.Connected;
			}
			set
			{
				if (value)
				{
					PushConnectState = AirPushConnectState.Connected;
				}
				else
				{
					PushConnectState = AirPushConnectState.NotConnected;
				}
			}
		}

		/// <summary>
		/// Entry point for a fresh (non-reconnect) start. It needs a user with an account ID,
		/// clears the reconnect flag and uses the current UseUrlPushBack setting.
		/// </summary>
		public void StartPushListen()
		{
			if (mUser == null || mUser.AccountId.IsEmpty())
			{
				return;
			}
			_isFromReconnect = false;
			StartPushListen(false, UseUrlPushBack);
		}
		/// <summary>
		/// Sets the state before the thread starts, so handlers running on the socket thread see
		/// Connecting or ReConnecting. The actual work runs on a ThreadManager thread keyed
		/// "as.startrl" with the user's device ID as push ID.
		/// </summary>
		public void StartPushListen(bool isReconnecting, bool useUrlPushBack = false)
		{
			if (mUser == null || mUser.IsEmpty)
			{
				return;
			}
			PushConnectState = isReconnecting ? AirPushConnectState.ReConnecting : AirPushConnectState.Connecting;
			ThreadManager.Shares.Add("as.startrl", delegate { startPushListenThread(mUser?.DeviceID ?? "", useUrlPushBack); }, true);
		}

		/// <summary>
		/// Push Start here
		/// 1. Get Push Address
		/// 2. Open Push Socket
		/// </summary>
		/// <param name="pushId">Push identifier</param>
		/// <param name="useUrlPushBack">When LB server communication has occurred an exception</param>
		private void startPushListenThread(string pushId, bool useUrlPushBack = false)
		{
			try
			{
				// Times the path from here to a successful open; onRecvPushListenSucc logs the
				// elapsed milliseconds.
				_swRemoteListen = new AirWatch("startPushListenThread");
				_swRemoteListen.Start();
				Log.Information("AirSocket.startPushListenThread -> start to listen");
				// Tears down any previous socket first, detaching its handlers. Late events from
				// an old connection therefore cannot change the state of the new one.
				closePushSocket();

				var strExeption = string.Empty;
				var strServerRet = string.Empty;
				// After a reported listen failure the push and post URLs are reset, and the count
				// passed to GetPushUrl is set one above the configured RetryConnectPushCount.
				if (SocketLastState == AirMsgType.WebSocketListenFail)
				{
					AirSetting.ResetPushAndPostUrl();
					_reConnectCount = AirConfig.Shares.RetryConnectPushCount + 1;
				}
				var pushUrl = AirSetting.GetPushUrl(pushId, _reConnectCount, useUrlPushBack, out strServerRet, out strExeption);
				// An empty address is reported as a failure only during a first connect. In
				// ReConnecting the state is left alone, so the RestartPushListen loop keeps
				// retrying.
				if (pushUrl.IsEmpty())
				{
					Log.Information("AirSocket->startPushListenThread->url push is null");
					if (PushConnectState == AirPushConnectState.Connecting)
					{
						setPushFail(AirErrorCode.GetPushAddress, strExeption, strServerRet);
					}
				}
				else
				{
					openPushSocket(pushUrl);
				}
			}
			catch (Exception ex)
			{
				Log.Warning(ex, "startPushListenThread");
			}
		}
		/// <summary>
		/// Marks the link NotConnected and raises WebSocketListenFail with an AirSignIn carrying
		/// the numeric code and name of errCode. The sendLoginStat call passes fromPush true, and
		/// sendLoginStat queues a stat only when fromPush is false.
		/// </summary>
		private void setPushFail(AirErrorCode errCode, string strExeption, string strServerRet)
		{

			PushConnectState = AirPushConnectState.NotConnected;
			var signIn = new AirSignIn { Code = ((int)errCode).ToString(), Msg = errCode.ToString() };

			OnCallBack(AirMsgType.WebSocketListenFail, signIn);
			sendLoginStat(User, 0.ToString(), errCode, strExeption, strServerRet, true);
		}

		/// <summary>
		/// Builds the subscribe URL and opens the socket. Open only starts the connection; the
		/// outcome arrives later through the Opened, Closed or Error handlers.
		/// </summary>
		private void openPushSocket(string url)
		{
			Log.Information("AirSocket->OpenPushSocket -> url: {0}", url);
			// An already connected link is left as it is, so a stray start does not replace a
			// working socket.
			if (PushConnectState == AirPushConnectState.Connected)
				return;
			// Query carries the push key, its salted hash from getPushKeyMd5, the user's session
			// token and the numeric app version. The server uses these to authorize the
			// subscription.
			var pushServerUrl = string.Format("{0}/sub?key={1}&token={2}&session={3}&version={4}", url, GetPushKey(), getPushKeyMd5(), User.SessionToken, SeldeVia.Common.GetVersionNumber());
			var header = string.Format(AirSetting.UrlGarroVik, AirConfig.Shares.FilterLanguageName);
			pushServerUrl = pushServerUrl.CheckDomain();
			header = header.CheckDomain();
			_pushSocket = new WebSocket4Net.WebSocket(pushServerUrl, userAgent: header);
			// Allows TLS 1.0, 1.1 and 1.2 for the secure WebSocket handshake.
			_pushSocket.Security.EnabledSslProtocols = System.Security.Authentication.SslProtocols.Tls | System.Security.Authentication.SslProtocols.Tls11 | System.Security.Authentication.SslProtocols.Tls12;
			// These four subscriptions are matched one for one by the unsubscriptions in
			// pushSocket_Disponse.
			_pushSocket.Opened += new EventHandler(pushSocket_OnOpen);
			_pushSocket.Closed += new EventHandler(pushSocket_OnClose);
			_pushSocket.Error += new EventHandler<global::SuperSocket.ClientEngine.ErrorEventArgs>(pushSocket_OnError);
			_pushSocket.MessageReceived += new EventHandler<MessageReceivedEventArgs>(pushSocket_OnMessage);
			_pushSocket.Open();
		}

		/// <summary>
		/// Resets the open time first, because pushSocket_OnClose measures the link's lifetime from
		/// it. It then restarts the 20-second listen timer, marks the link connected, and sends the
		/// subscribe frame.
		/// </summary>
		private void pushSocket_OnOpen(object sender, EventArgs e)
		{
			try
			{
				_socketOpenTime = DateTime.Now;
				stopPushListenTimer();
				onRecvPushListenSucc();
				startPushListenTimer();
				Log.Information("AirSocket->RemoteWebSocket_OnOpen -> tmrListenTimer.Start");

				var pushKey = GetPushKey();
				var pushKeyMd5 = getPushKeyMd5();
				var macAddr = Common.GetMacAddress();
				// The frame is a length-prefixed array of five strings: "sub", then the push key,
				// its hash, the session token and the MAC address, each preceded by "$" and its
				// length. For example a 10-character key is sent as "$10\r\n" followed by the key.
				string pushKeyStr = string.Format("*5\r\n$3\r\nsub\r\n${0}\r\n{1}\r\n${2}\r\n{3}\r\n${4}\r\n{5}\r\n${6}\r\n{7}\r\n",
								pushKey.Length,
								pushKey,
								pushKeyMd5.Length,
								pushKeyMd5,
								mSessionToken.Length,
								mSessionToken,
								macAddr.Length,
								macAddr);
				if (_pushSocket != null)
				{
					_pushSocket?.Send(pushKeyStr);
				}
			}
			catch (Exception ex)
			{
				// A failure while subscribing is reported to the UI as a listen failure, but the
				// state set by onRecvPushListenSucc is not rolled back.
				Log.Warning(ex, "RemoteWebSocket_OnOpen");
				OnCallBack(AirMsgType.WebSocketListenFail);
			}
		}

		/// <summary>
		/// Turns an open socket into the Connected state. Nothing happens when a stop already set
		/// NotConnected. A reconnect is reported as WebSocketReListenSuccess, a first connect as
		/// WebSocketListenSuccess.
		/// </summary>
		private void onRecvPushListenSucc()
		{
			var msg = AirMsgType.WebSocketListenSuccess;
			if (PushConnectState == AirPushConnectState.NotConnected)
			{
				return;
			}
			if (PushConnectState == AirPushConnectState.ReConnecting)
			{
				Log.Information("AirSocket.onRecvPushListenSuccess -> reconnection success");
				msg = AirMsgType.WebSocketReListenSuccess;
			}
			PushConnectState = AirPushConnectState.Connected;
			// Ends the "pushconnect" wait that RestartPushListen started after asking for a new
			// connection.
			AirWatch.StopWait("pushconnect");

			if (_swRemoteListen != null)
			{
				_swRemoteListen.Finish();
				Log.Debug("create push => The total elapsed time of the measured instance（milliseconds）：" + _swRemoteListen.ElapsedMilliseconds);
			}
			Log.Information("AirSocket.onRecvPushListenSuccess -> push success");

			OnCallBack(msg);
			// Resets the restart counter, so the next outage's backoff in getNextRetryAfter starts
			// from its shortest interval again.
			_currentRetryCount = 0;

			if (_swLogin != null)
			{
				var loginSeconds = _swLogin.CurrentSeconds.ToString();
			}

			if (_swRemoteListen != null)
			{
				var bootSeconds = _swRemoteListen.CurrentSeconds.ToString();
			}
		}

		private void pushSocket_OnMessage(object sender, MessageReceivedEventArgs e)
		{
			// Frames are enqueued on the socket thread and drained under the lock. A frame is
			// processed only after any earlier frame still being handled has finished.
			_socketMsgs.Enqueue(e.Message);
			while (_socketMsgs.Count > 0)
			{
				lock (_objlockSocket)
				{
					if (_socketMsgs.Count > 0)
					{
						var msg = _socketMsgs.Dequeue();
						recvPushMessage(msg);
					}
				}
			}
		}
		/// <summary>
		/// Handles a dropped link. It stops the timer, waits 2 seconds, and disposes the socket. It
		/// then either reports failure (first connect) or starts a restart thread (was Connected).
		/// In ReConnecting or NotConnected it does nothing more, because the retry loop or the stop
		/// owns the state.
		/// </summary>
		private void pushSocket_OnClose(object sender, EventArgs e)
		{
			try
			{
				var timeInSecond = (DateTime.Now - _socketOpenTime).TotalSeconds;
				// Counts only quick drops during a reconnect cycle. For example, a socket that
				// opened and closed 3 seconds later while _isFromReconnect is true raises
				// _reConnectCount from 2 to 3. At int.MaxValue the counter wraps to 0 before the
				// increment, so it becomes 1.
				if (timeInSecond < 7 && _isFromReconnect)
				{
					if (_reConnectCount >= int.MaxValue)
					{
						_reConnectCount = 0;
					}
					_reConnectCount++;
				}
				Log.Information("AirSocket.pushSocket_OnClose->_reConnectCount={0}", _reConnectCount);
				stopPushListenTimer();
				Utility.WaitSeconds(2, "pushSocket_OnClose");
				pushSocket_Disponse(sender, "pushSocket_OnClose");

				AirWatch.StopWait("pushconnect");
				if (PushConnectState == AirPushConnectState.Connecting)
				{
					OnCallBack(AirMsgType.WebSocketListenFail);
				}
				else if (PushConnectState == AirPushConnectState.Connected)
				{
					ThreadManager.Shares.Start("pushSocket_OnClose", delegate
					{
						RestartPushListen(false, "pushSocket_OnClose");
					});
				}
			}
			catch (Exception ex)
			{
				Log.Warning(ex, "pushSocket_OnClose");
			}
		}
		private void pushSocket_OnError(object sender, global::SuperSocket.ClientEngine.ErrorEventArgs e)
		{
			try
			{
				// Chooses the fallback push URL for the next start when the OS reports no network.
				UseUrlPushBack = SCNetworkReachability.Shares.NetworkIsConnected == false;
				stopPushListenTimer();
				Log.Information("AirSocket.pushSocket_OnError->{0},PushConnectState:{1}", e, PushConnectState);
				pushSocket_Disponse(sender, "pushSocket_OnError");

				AirWatch.StopWait("pushconnect");
				// Same split as the close handler: a failed first connect is reported with the
				// exception text, and a failed established link is restarted on another thread.
				if (PushConnectState == AirPushConnectState.Connecting)
				{
					setPushFail(AirErrorCode.ConnectPushSocket, e.Exception.ToString(), string.Empty);
				}
				else if (PushConnectState == AirPushConnectState.Connected)
				{
					ThreadManager.Shares.Start("pushSocket_OnError", delegate
					{
						RestartPushListen(false, "pushSocket_OnError");
					});
				}
			}
			catch (Exception ex)
			{
				Log.Warning(ex, "pushSocket_OnError");
			}
		}
		#endregion push listen

		#region
		/// <summary>
		/// Expects an object[] of key, type and id. It returns true when the array is not three
		/// long or no user is set. For example {"k", "2", "7"} sends type 2, id 7 and key "k" in an
		/// encrypted query. A non-numeric type or id makes int.Parse throw, which is logged, and
		/// the method returns false.
		/// </summary>
		public bool ResponseCloudDownload(object objData)
		{
			bool blnResult = false;
			try
			{
				var parms = objData as Object[];
				if (mUser == null || objData == null || parms == null || parms.Length != 3)
				{
					return true;
				}
				string key = parms[0].ToString();
				int type = int.Parse(parms[1].ToString());
				int id = int.Parse(parms[2].ToString());

				var jsonObject = new JObject();
				jsonObject.Add("type", JToken.FromObject(type));
				jsonObject.Add("account_id", JToken.FromObject(mUser?.AccountId ?? ""));
				jsonObject.Add("key", JToken.FromObject(key));
				jsonObject.Add("id", JToken.FromObject(id));
				string encryString = AirHelper.GetEncryptString(jsonObject.ToString());
				string url = string.Format(AirSetting.UrlCloudResponse, encryString);
				// The reply is decrypted only when non-empty. JSonHelper.IsStatSuccess then
				// decides the result.
				string result = WebHelper.Shares.GetString(url, mSessionToken).ToString();
				if (result.IsNotEmpty())
				{
					result = AirHelper.GetDecryptString(result);
				}

				blnResult = JSonHelper.IsStatSuccess(result);
			}
			catch (Exception ex)
			{
				Log.Warning(ex, "ResponseCloudDownload");
			}
			return blnResult;
		}

		/// <summary>
		/// Reads the phone's self-description, which arrives in "result" as a JSON string, not an
		/// object. It does nothing without a device or a result.
		/// </summary>
		private void recvDevInfo(AirDevice dev, JsonObject dictData, bool isChangingName, string fromFunc = "")
		{
			if (dictData.ContainsKey("result") == false)
			{
				return;
			}
			if (dev == null)
			{
				return;
			}

			JsonObject subResultDict = JsonParser.ParseString(dictData.GetString("result"));
			// The name is changed only when the caller asks for it (update_device_name) and the
			// name really differs. DeviceNameChanged is raised only in that case.
			if (subResultDict.ContainsKey("sname") && isChangingName)
			{
				var new_dev_name = subResultDict.GetString("sname");
				if (dev.Name.Compare(new_dev_name) == false)
				{
					dev.Name = new_dev_name;
					dev.OnDeviceStatusChanged(AirDeviceStatus.DeviceNameChanged);
					OnCallBack(AirMsgType.DeviceNameChanged, null, dev);
				}
			}

			// The port defaults to 0 when "wport" is missing. If a new IP arrives without "wport",
			// the stored port becomes 0.
			int port = 0;
			string ip = "";
			dev.NetOption = dev.NetOption ?? new AirNetOption();
			if (subResultDict.ContainsKey("wport"))
			{
				port = subResultDict.GetInt("wport");
			}
			if (subResultDict.ContainsKey("fport"))
			{
				dev.NetOption.FilePort = subResultDict.GetInt("fport");
			}

			// Accepts both spellings of the Wi-Fi flag, and "usewifi" wins when both are present.
			if (subResultDict.ContainsKey("usewifi"))
			{
				dev.NetOption.UseWiFi = subResultDict.GetBool("usewifi");
			}
			else if (subResultDict.ContainsKey("use_wifi"))
			{
				dev.NetOption.UseWiFi = subResultDict.GetBool("use_wifi");
			}

			if (subResultDict.ContainsKey("ip"))
			{
				ip = subResultDict.GetString("ip");
				if (ip.IsNotEmpty() && ip.Compare("0.0.0.0") == false)
				{
					if (dev.NetOption.IPAddress.Compare(ip) == false ||
						dev.NetOption.Port != port)
					{
						dev.NetOption.IPAddress = ip;
						dev.NetOption.Port = port;
					}
				}
			}
		}

		private void recvConfig(JsonObject dict)
		{
			try
			{
				// Only frames whose ptype is exactly pushclient_config replace the push settings.
				// Each accepted config restarts the heartbeat with the new values.
				if (dict != null && dict.ContainsKey("ptype") && dict.GetString("ptype").Compare("pushclient_config"))
				{
					_pushConfig = AirPushConfig.Convert(dict);
					//start heart beat
					startPushHeartBeat();
				}
			}
			catch (Exception ex)
			{
				Log.Warning(ex, "AirSocket.recvConfig");
			}
		}

		/// <summary>
		/// Reacts to reachability changes. When connectivity returns and IsValid() holds, the push
		/// link restarts on a new thread. When it is lost, the socket is closed and the state set
		/// to NotConnected.
		/// </summary>
		private void networkConnectChange(object sender, EventArgs e)
		{
			SCNetworkReachability status = sender as SCNetworkReachability;
			if (status.NetworkIsConnected)
			{
				if (this.IsValid())
				{
					ThreadManager.Shares.Start("AirSocket.networkConnectChange", delegate
					{
						RestartPushListen(false, "AirSocket.networkConnectChange");
					});
				}
			}
			else
			{
				StopPushListen(true);
			}
			Log.Information("AirSocket->network change, connected: {0},PushConnectState={1}", status.NetworkIsConnected, PushConnectState);
		}

		void startPushHeartBeat()
		{
			Log.Information("AirSocket->startHeartBeat -> HeartBeatMgr");
			HeartBeatMgr.Instance.StartHeartBeat(_pushConfig);
		}

		private System.Timers.Timer _tmrListenTimer;
		/// <summary>
		/// Creates the timer only if none exists, so repeated opens do not stack timers. The
		/// interval is 20000 ms, that is 20 seconds.
		/// </summary>
		private void startPushListenTimer()
		{
			if (_tmrListenTimer == null)
			{
				_tmrListenTimer = new System.Timers.Timer(20000);
				_tmrListenTimer.Elapsed += new System.Timers.ElapsedEventHandler(tmrPushListenTimer_Elapsed);
				_tmrListenTimer.AutoReset = true;
				_tmrListenTimer.Start();
			}
		}

		/// <summary>
		/// Detaches, stops and disposes the timer and clears the field, so the next
		/// startPushListenTimer call makes a fresh one.
		/// </summary>
		private void stopPushListenTimer()
		{
			if (_tmrListenTimer != null)
			{
				_tmrListenTimer.Elapsed -= new System.Timers.ElapsedEventHandler(tmrPushListenTimer_Elapsed);
				_tmrListenTimer.Stop();
				_tmrListenTimer.Dispose();
				_tmrListenTimer = null;
			}
		}

		/// <summary>
		/// The handler stops its own timer on the first tick, so despite AutoReset it fires once
		/// per open. If the link is Connected 20 seconds after opening and the heartbeat is not
		/// running, the heartbeat is started.
		/// </summary>
		private void tmrPushListenTimer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
		{
			try
			{
				Log.Debug("PushListenTimer->{0}", PushConnectState);
				stopPushListenTimer();
				switch (PushConnectState)
				{
					case AirPushConnectState.Connecting:
						{
							break;
						}
					case AirPushConnectState.Connected:
						{
							if (!HeartBeatMgr.Instance.HasStarted)
							{
								startPushHeartBeat();
							}
							break;
						}
				}
			}
			catch (Exception ex)
			{
				Log.Warning(ex, "tmrListenTimer_Elapsed");
			}
		}

		/// <summary>
		/// Detaches all four handlers before closing, so the Closed event raised by Close does not
		/// re-enter pushSocket_OnClose. It also stops the heartbeat, which depends on this socket.
		/// </summary>
		private void pushSocket_Disponse(object sender, string fromModule)
		{
			try
			{
				if (_pushSocket != null)
				{
					_pushSocket.Opened -= new EventHandler(pushSocket_OnOpen);
					_pushSocket.Closed -= new EventHandler(pushSocket_OnClose);
					_pushSocket.Error -= new EventHandler<global::SuperSocket.ClientEngine.ErrorEventArgs>(pushSocket_OnError);
					_pushSocket.MessageReceived -= new EventHandler<MessageReceivedEventArgs>(pushSocket_OnMessage);
					if (_pushSocket.IsAlive())
					{
						_pushSocket.Close();
					}
					_pushSocket.Dispose();
					_pushSocket = null;
				}
				HeartBeatMgr.Instance.StopHeartBeat();
			}
			catch (Exception ex)
			{
				Log.Warning(ex, "RemoteWebSocket_Disponse");
			}
		}


		/// <summary>
		/// Builds a login statistics record and queues it on AirDataCollector. When no user is
		/// passed it falls back to mUser, and an empty device ID falls back to the typed account.
		/// </summary>
		private void sendLoginStat(AirUser userObject, string serverCode, AirErrorCode errCode, string errException, string serverRet, bool fromPush)
		{
			string tAccountID = string.Empty;
			string mail = mAcct;
			string country = "CN";
			string deviceID = mDeviceID;
			userObject = userObject ?? mUser;
			tAccountID = userObject?.AccountId ?? "";
			country = userObject?.Country ?? "";
			deviceID = userObject?.DeviceID ?? "";
			if (deviceID.IsEmpty())
			{
				deviceID = mail;
			}

			string loginSeconds = _swLogin != null ? _swLogin.CurrentSeconds.ToString() : "-1";
			if (fromPush == false)
			{
				// Network field is "2" when reachability reports a connection, otherwise "3".
				string netType = SCNetworkReachability.Shares.NetworkIsConnected ? "2" : "3";
				int loginType = 1;
				// Login-type codes: account 1 (default), Facebook 2, Twitter 3, Google 4, token 7.
				switch (LoginTpType)
				{
					case AirTpType.Facebook:
						loginType = 2;
						break;
					case AirTpType.Google:
						loginType = 4;
						break;
					case AirTpType.Twitter:
						loginType = 3;
						break;
					case AirTpType.Token:
						loginType = 7;
						break;
				}
				var jsonObject = new JObject();
				jsonObject.Add("account_id", tAccountID);
				jsonObject.Add("mail", mail);
				jsonObject.Add("device_id", deviceID);
				jsonObject.Add("device_type", AirHelper.Device_Type);
				jsonObject.Add("local_ip", Common.GetIPAddress());
				jsonObject.Add("country", country);
				jsonObject.Add("os", "Mac");
				jsonObject.Add("os_version", Common.GetMacOSVersion());
				jsonObject.Add("app_version", Common.GetSoftVersion());
				jsonObject.Add("network", netType);
				jsonObject.Add("login_type", loginType);
				jsonObject.Add("status", errCode == AirErrorCode.Success ? 1 : 0);
				// Uses the common unique ID when no user object exists (neither the argument nor
				// mUser), otherwise the account's ID through Unique_ID.
				jsonObject.Add("unique_id", userObject == null ? Common.Unique_ID : this.Unique_ID);
				// A server code of "0" means no server code, so the local enum value is sent
				// instead. For example, with serverCode "0" and AirErrorCode.Signin, error_code
				// holds (int)AirErrorCode.Signin.
				jsonObject.Add("error_code", serverCode.Compare("0") ? ((int)errCode).ToString() : serverCode);
				jsonObject.Add("error_msg", errException);
				jsonObject.Add("signin_time", loginSeconds);
				jsonObject.Add("channel", SeldeVia.Common.GetChannelID());
				jsonObject.Add("other", "");
				AirDataCollector.Shares.AddTask(AirDataCollector.Shares.SendLoginStat, jsonObject.ToString(Formatting.None));
			}
		}

		/// <summary>
		/// Key derived from the user's device ID. The same key appears in the subscribe URL, the
		/// subscribe frame and as fromKey on outgoing posts.
		/// </summary>
		public string GetPushKey()
		{
			return AirHelper.GetPCPushKey(mUser?.DeviceID ?? "");
		}

		private string getPushKeyMd5()
		{
			return getPubToken(GetPushKey());
		}

		/// <summary>
		/// Double salted hash: hash(Salt + hash(key + Salt)). The server can check this token
		/// without the key being sent twice in clear.
		/// </summary>
		private string getPubToken(string strPubKey)
		{
			string key1 = Common.GetHashString(strPubKey + Common.Salt);
			string result = Common.GetHashString(Common.Salt + key1);
			return result;
		}
		#endregion

		#region 接收事件

		#region 公用类
		/// <summary>
		/// Decodes "body" in place according to "etype". 0 leaves it untouched. 1 uses AirHelper's
		/// shared decryption, 2 uses AirEncryption, and 3 uses the sending device's keys. Type 3
		/// decrypts only when the device is known; otherwise the raw string is parsed as is. The
		/// out values feed the receive statistics.
		/// </summary>
		void doDecryptBody(JsonObject dictMsg, AirDevice dev, out bool blnDecryResult, out bool blnIsEncry, out int enType)
		{
			blnDecryResult = true;
			blnIsEncry = false;
			enType = dictMsg.GetInt("etype");
			if (enType != 0)
			{
				blnIsEncry = true;
				var strEncryString = dictMsg.GetString("body");
				switch (enType)
				{
					case 1:
						strEncryString = AirHelper.GetDecryptString(strEncryString, out blnDecryResult);
						break;
					case 2:
						strEncryString = AirEncryption.ShareInstance.DecrpytData(strEncryString, out blnDecryResult);
						break;
					case 3:
						if (dev != null)
						{
							strEncryString = AirHelper.GetDecryptString(strEncryString, dev);
						}
						break;
				}

				dictMsg["body"] = JsonParser.ParseString(strEncryString);
			}
		}
		#endregion

		/// <summary>
		/// Main inbound dispatcher. It finds the sending device, decrypts the body, records
		/// statistics, drops repeats and messages for another account, and then routes by body
		/// shape, type, ptype and event.
		/// </summary>
		public void RecvMsg(JsonObject dict)
		{
			try
			{
				JsonObject dictMsg = null;
				// "msg" may arrive as a JSON string or an embedded object. For any other token
				// type dictMsg stays null, the next call throws, and the frame ends in the outer
				// catch.
				JsonTypeCode jtKey = dict["msg"].JsonTypeCode;
				switch (jtKey)
				{
					case JsonTypeCode.String:
						dictMsg = JsonParser.ParseJson(dict.GetString("msg")) as JsonObject;
						break;
					case JsonTypeCode.Object:
						dictMsg = dict.GetObject("msg");
						break;
				}

				AirDevice curDev = null;
				if (dictMsg.ContainsKey("deviceid"))
				{
					string devID = dictMsg.GetString("deviceid");
					if (devID.IsNotEmpty())
					{
						// Only devices already in CastDevices are matched. Messages from unknown
						// devices continue with curDev null, and some branches below drop them.
						curDev = CastDevices.Find(aa =>
						{
							return aa != null && aa.DeviceID.Compare(devID);
						});
					}
				}

				// Length is taken before decryption, so the statistics record the size of the
				// payload as sent.
				int packageLength = dictMsg.ToSaveString().Length;
				bool blnDecryResult;
				bool blnIsEncry;
				int enType;
				doDecryptBody(dictMsg, curDev, out blnDecryResult, out blnIsEncry, out enType);

				addToPushRecvStat(blnIsEncry, blnDecryResult, dict, dictMsg, packageLength);

				JsonObject jsonBody = null;
				string eventType = string.Empty;
				JsonObject jsonData = null;
				if (dictMsg.ContainsKey("body"))
				{
					jsonBody = dictMsg.GetObject("body");
				}
				if (jsonBody != null)
				{
					eventType = jsonBody.GetString("type");
					if (jsonBody.ContainsKey("data"))
					{
						jsonData = jsonBody.GetObject("data");
					}
					else if (jsonBody.ContainsKey("body"))
					{
						jsonData = jsonBody.GetObject("body");
					}
				}

				//stat
				AirDataCollector.Shares.AddReceiveMsgPushStat(dict, dictMsg, AirPushState.RecvSuceess, "", packageLength);

				string nt = "";
				// Dedup key source, in order: the message's bid, then the data's bid, then the
				// data's time, then the frame's mid. With none of these the key is just the device
				// and event type, so every later message of that type from that device is dropped
				// as a repeat while the key stays in the history list.
				string uniqKey = "";
				if (dictMsg.ContainsKey("bid"))
				{
					uniqKey = dictMsg["bid"].ToString();
				}
				else
				{
					if (jsonData != null)
					{
						if (jsonData.ContainsKey("bid"))
						{
							uniqKey = jsonData.GetString("bid");
						}
						else if (jsonData.ContainsKey("time"))
						{
							uniqKey = (jsonData["time"] as JsonNumber).Value.ToString("R");
						}
						else if (dict.ContainsKey("mid"))
						{
							uniqKey = (dict["mid"] as JsonNumber).Value.ToString("R");
						}
					}
					else if (dict.ContainsKey("mid"))
					{
						uniqKey = (dict["mid"] as JsonNumber).Value.ToString("R");
					}
				}

				// The key is device ID + event type + unique part. For example device "D1", type
				// "comm" and bid "123" give "D1comm123".
				if (curDev != null)
				{
					nt = curDev.DeviceID + eventType + uniqKey;
				}
				else
				{
					nt = eventType + uniqKey;
				}
				if (mlstHistoryMsg.Contains(nt))
				{
					return;
				}

				mlstHistoryMsg.Add(nt);
				// When the history passes 500 keys the 200 oldest are dropped. At 501 entries, 301
				// remain, so a repeat older than that window is processed again.
				if (mlstHistoryMsg.Count > 500)
				{
					mlstHistoryMsg.RemoveRange(0, 200);
				}
				AirMsgBase msgBase = new AirMsgBase(curDev);
				if (dictMsg.ContainsKey("from"))
				{
					msgBase.From = dictMsg.GetString("from");
				}
				if (dictMsg.ContainsKey("ptype"))
				{
					msgBase.PType = dictMsg.GetString("ptype").ToLower();
				}

				string tAccountID = "";
				if (dictMsg.ContainsKey("account_id"))
				{
					tAccountID = dictMsg.GetString("account_id");
				}
				// A server message naming another account is not processed. An error statistic
				// with code -1210001 and the body's uri is queued, and the message is dropped.
				if (msgBase.From.Compare("server") && tAccountID.IsEmpty() == false && mUser != null)
				{
					if (tAccountID.Compare(mUser?.AccountId) == false)
					{

						var str = string.Empty;
						str = jsonBody.GetString("uri");
						AirDataCollector.Shares.AddTask(AirDataCollector.Shares.SendErrorStat, new string[]{
							"1", "0", mUser.AccountId, mDeviceID, mSessionToken, mUser.Account, (-1210001).ToString(), str,
							tAccountID
						});
						return;
					}
				}

				try
				{
					if (dictMsg.ContainsKey("body") && dictMsg.ContainsKey("from"))
					{
						// Typed events (type plus event) need a known device. Each type goes to
						// its own handler, and unknown types are ignored.
						if (jsonBody != null && jsonBody.ContainsKey("type") && jsonBody.ContainsKey("event"))
						{
							if (curDev == null)
							{
								return;
							}
							var strEvent = jsonBody.GetString("event");
							if (!string.IsNullOrEmpty(strEvent) && !string.IsNullOrEmpty(eventType))
							{
								switch (eventType)
								{
									case "comm":
										recvComm(jsonData, strEvent, curDev, msgBase, enType);
										break;
									case "comm_function_result":
										recvCommFunction(jsonData, curDev);
										break;
									case "control":
										recvControl(jsonData);
										break;
									case "virtualdisplay":
										recvVirtualDisplay(jsonData, strEvent, curDev);
										break;
									case "webrtc_audio":
										recvWebrtcEvent(jsonData, curDev);
										break;
								}
							}

						}
						else if (jsonBody == null)
						{
							if (dictMsg.ContainsKey("ptype") && dictMsg.GetString("ptype").Compare("user_update"))
							{
								refreshUserInfo(dictMsg.GetString("body"), tAccountID);
							}
						}
						else if (jsonBody.ContainsKey("event") == false)
						{
							// Event-less bodies are routed by ptype. Unlisted ptypes go to
							// recvCommFunction, and a top-level uniqueId is first copied into the
							// body as "Knockoutkey".
							switch (msgBase.PType)
							{
								case "user_emailverify_update":
								case "user_update":
								case "common_push":
									refreshUserInfo(dictMsg.GetString("body"), tAccountID);
									break;
								case "alert":
								case "ann":
									recvAlert(jsonBody, msgBase);
									break;
								case "clipboard":
									recvClipboard(jsonBody);
									break;
								case "offline_file_notify":
									break;
								default:
									if (dictMsg.ContainsKey("uniqueId"))
									{
										jsonBody.Add("Knockoutkey", dictMsg["uniqueId"]);
									}
									recvCommFunction(jsonBody, curDev);
									break;
							}
							// Only server-sent ann, alert and friends_function_msg are stored.
							// NeedInsertToDb was set by recvAlert for the last alert it handled,
							// so the stored copy follows that filter decision.
							if (msgBase.From.Compare("server"))
							{
								switch (msgBase.PType)
								{
									case "ann":
									case "alert":
									case "friends_function_msg":
										msgBase.Content = JsonParser.SaveString(dictMsg);
										msgBase.AccountID = mUser != null ? mUser.AccountId : tAccountID;
										if (msgBase.NeedInsertToDb)
										{
											AirMsgDB.Instance.InsertMsg(msgBase);
										}
										break;
								}
							}
						}
						else if (jsonBody.ContainsKey("event"))
						{
							switch (msgBase.PType)
							{
								case "device_event":
									if (jsonData != null && jsonData.ContainsKey("msg"))
									{
										var deviceEvt = jsonData.GetString("msg");
										// logout, battery_close and battery_offline all close the
										// device's pipe and mark it off. The two battery events
										// also set IsBattery_Offline.
										if (deviceEvt.Compare("logout") ||
											deviceEvt.Compare("battery_close") ||
										    deviceEvt.Compare("battery_offline")
										   ) 
										{
											if (curDev != null)
											{ 
												if (deviceEvt.Compare("battery_close") ||
													deviceEvt.Compare("battery_offline"))
												{
													curDev.IsBattery_Offline = true;
													Log.Debug("{0}---->IsBattery_Offline",curDev.Name);
												}
												curDev.PipeWebSocket.Close("device_event", true, true);
												curDev.Status = AirDeviceStatus.DeviceOff;
											}
										}
									}
									break;
							}
							string evnt = jsonBody.GetString("event");
							Log.Debug("AirSocket->RecvEvent->recv event: {0}", evnt);
							// After the ptype handling, events are dispatched by name. Camera
							// events are accepted and ignored, the IME events raise ImeChange, and
							// foregroundProcessName passes the reported processName or "" to the
							// UI.
							switch (evnt)
							{
								case "camera_orientation":
								case "cameraflash_open":
								case "cameraflash_close":
								case "camera_destroy":
								case "camera_created":
									break;

								case "ime_show":
								case "ime_hide":
								case "select_otherime":
								case "select_airime":
									OnCallBack(AirMsgType.ImeChange, evnt, curDev);
									break;
								case "foregroundProcessName":
									Log.Information("AirSocket->recv foregroundProcessName event: {0}", jsonBody.ToString());
									OnCallBack(AirMsgType.ImeForegroundProcessChange, jsonData == null ? "" : jsonData.GetString("processName"), curDev);
									break;
							}
						}

					}
					else if (msgBase.PType == "mps_config")
					{
						onRecvMpsConfig(jsonBody);
					}
				}
				catch (Exception ex)
				{
					Log.Warning(ex, "RecvRemoteEvent.dictEvent");
				}
			}

			catch (Exception ex)
			{
				Log.Warning(ex, "RecvRemoteEvent");
			}
		}

		void recvVirtualDisplay(JsonObject dictData, string eventType, AirDevice dev)
		{
			Log.Information("recvVirtualDisplay eventType: {0} dict: {1} device: {2}", eventType, JsonParser.SaveString(dictData), dev?.Name);
			// Only init_virtualdisplay is acted on, and its integer "result" is handed to the UI
			// as VDSInit.
			if (eventType == "init_virtualdisplay" && dictData != null)
			{
				var ret = dictData.GetInt("result");
				OnCallBack(AirMsgType.VDSInit, ret, dev);
			}
		}

		void recvControl(JsonObject dictData)
		{
			// Copies text to the pasteboard only for key_input commands whose inner type is ime_CC
			// or ime_CX.
			if (dictData != null)
			{
				var type = dictData.GetString("type");
				if (type.Compare("key_input"))
				{
					var dictKeyInput = dictData.GetObject("data");
					if (dictKeyInput != null)
					{
						var imeType = dictKeyInput.GetString("type");
						if (imeType.Compare("ime_CC") || imeType.Compare("ime_CX"))
						{
							var c = dictKeyInput.GetString("text");
							PasteboardWatcher.ShareWatcher.SaveContentToPasteboard(c);
						}
					}
				}
			}
		}

		void recvClipboard(JsonObject dictData)
		{

		}

		void recvWebrtcEvent(JsonObject dictdata, AirDevice dev)
		{
			// A result of 1 reports audio as playing and any other value as stopped. A message
			// without "result" changes nothing.
			if (dictdata.ContainsKey("result"))
			{
				var ret = dictdata.GetInt("result");
				if (ret == 1)
				{
					OnCallBack(AirMsgType.AudioPlayState, dev, "", (int)AudioPlayEnum.PlayOn);
				}
				else {
					OnCallBack(AirMsgType.AudioPlayState, dev, "", (int)AudioPlayEnum.PlayOff);
				}
			}

		}

		private void recvPushMessage(JsonObject dictData)
		{
			if (dictData == null)
			{
				return;
			}
			try
			{
				// Every frame with a mid advances the stored latest mid, even a config frame.
				if (dictData.ContainsKey("mid"))
				{
					mMaxMsgMid = dictData.GetLong("mid");
					AirConfig.Shares.LatestPushMid = mMaxMsgMid;
				}
				// A ptype at the top level marks a config frame and takes precedence. Only frames
				// without it are handed to RecvMsg.
				if (dictData.ContainsKey("ptype"))
				{
					recvConfig(dictData);
				}
				else if (dictData.ContainsKey("msg"))
				{
					RecvMsg(dictData);
				}
			}
			catch (Exception ex)
			{
				Log.Warning(ex, "AirSocket.recvRemote");
			}
		}

		private void recvPushMessage(string strMsg)
		{
			try
			{
				// Any non-empty frame counts as proof of life for PostHeartBeat, including the
				// "+h" heartbeat reply, which is otherwise discarded.
				if (strMsg.IsNotEmpty())
				{
					strMsg = strMsg.Replace("\r\n", "");
					mIsHeartBeatSuccess = true;
				}
				if (strMsg.Compare("+h"))
				{
					return;
				}
				var dict = JsonParser.ParseJson(strMsg) as JsonObject;
				if (dict == null)
				{
					return;
				}

				recvPushMessage(dict);
			}
			catch (Exception ex)
			{
				Log.Warning(ex, "WebSocketLB_OnMessage");
			}
		}
		#endregion 接收事件

		#region 碎片方式发送  start
		/// <summary>
		/// Stores a reply for GetDataFromPhone under the same lock that guards the waiters. Storing
		/// it before setRemoteTimeoutController lets the woken waiter find the data.
		/// </summary>
		private void setRemoteReturnMessage(string key, string data)
		{
			if (mRemoteMessages != null)
			{
				lock (mTimeoutControllers)
				{
					mRemoteMessages[key] = data;
				}
			}
		}

		/// <summary>
		/// Wakes the waiter registered for this key, if any. If none is registered yet,
		/// GetDataFromPhone sees the stored reply when it registers and does not block.
		/// </summary>
		private void setRemoteTimeoutController(string key)
		{
			lock (mTimeoutControllers)
			{
				if (mTimeoutControllers.ContainsKey(key))
				{
					mTimeoutControllers[key].Set();
				}
			}
		}
		#endregion 碎片方式发送  end
		#region Recv Event From Server

		#region Comm
		/// <summary>
		/// Handles function calls identified by "uri". Unknown URIs are logged, and exceptions
		/// inside a case are logged with the uri.
		/// </summary>
		private void recvCommFunction(JsonObject dictData, AirDevice dev)
		{
			try
			{
				if (dictData.ContainsKey("uri") == false)
				{
					return;
				}
				string uri = dictData["uri"].ToString();
				Log.Debug("recvCommFunction.uri={0}", uri);
				try
				{
					switch (uri)
					{
						// A phone asking for this Mac's details gets sendPCInfo in reply, but only
						// when it is a known device.
						case "/cfunc/server_info_request/":
							if (dev != null)
							{
								sendPCInfo(dev);
							}
							break;
						case "/cfunc/server_info_response/":
						case "/cfunc/login_sub_msg/":

							{
								if (dev != null && dictData.ContainsKey("result"))
								{
									recvDevInfo(dev, dictData, false, uri);
								}
							}
							break;
						// A rename also carries the new details. They are applied with the rename
						// flag, and the Mac's own info is sent back.
						case "/cfunc/update_device_name/":
							{
								if (dev != null)
								{
									if (dictData.ContainsKey("result"))
									{
										recvDevInfo(dev, dictData, true, uri);
									}
									sendPCInfo(dev);
								}
							}
							break;
						case "/cfunc/password_change/":
							OnCallbackForPwdChanged();
							break;

						case "/cfunc/knockout/":

							{
								// Knockouts whose key equals this Mac's MAC address are ignored.
								// Type 1 unbinds, 2 reports a violation, 3 reports a deleted
								// account, and any other type is a plain knockout.
								if (dictData.ContainsKey("key") &&
									!SeldeVia.Common.GetMacAddress().Compare(dictData.GetString("key")))
								{
									switch (dictData.GetInt("type"))
									{
										case 1: OnCallbackForUnbind(); break;
										case 2: OnCallbackForViolationsAccount(); break;
										case 3: OnCallbackForDeleteAccount(); break;
										default:
											OnCallbackForKnockout();
											Log.Information("knockout ==> {0}: {1}", dev == null ? "" : dev.Name, dictData);
											break;
									}
								}

							}
							break;
						case "/bind_state/changed/":

							{
								if (this.getUserInfo().IsNotEmpty())
								{
								}
							}
							break;

						case "/tmsg/content/":
							#region Recv Text MSG
							// Incoming text becomes a completed download task. It is passed to the
							// UI only when the sending device is known.
							if (dictData.ContainsKey("msg"))
							{
								TaskInfo taskInfo = new TaskInfo
								{
									Pid = dictData.GetLong("pid"),
									Type = TaskTypeEnum.Text,
									Status = TaskStatusEnum.Completed,
									IsDownload = true
								};
								if (dev != null)
								{
									taskInfo.TransferFrom = AirTransferFrom.Transfer;
								}

								if (dev == null)
								{
									return;
								}
								taskInfo.Device = dev;
								taskInfo.Body = dictData.GetString("msg");

								this.OnTextCallBack(taskInfo);
							}
							#endregion
							break;

						case "/cfunc/airmirror_unsupport/":
							#region Recv Airmirror Unsupport
							// Both capabilities missing logs -1620004, missing screen capture
							// alone logs -1620005, and every other case logs -1620006 as the
							// mirror statistic.
							var screencap = dictData["screencap"].ToString();
							var suinput = dictData["suinput"].ToString();
							if (screencap == "0" && suinput == "0")
							{
								AirDataCollector.Shares.SendDeviceOpStat(AirDeviceOpStatEnum.AirMirror, false, -1620004, User, dev, string.Empty, dev.Status == AirDeviceStatus.DeviceOn, false, "");
							}
							else if (screencap == "0")
							{
								AirDataCollector.Shares.SendDeviceOpStat(AirDeviceOpStatEnum.AirMirror, false, -1620005, User, dev, string.Empty, dev.Status == AirDeviceStatus.DeviceOn, false, "");
							}
							else
							{
								AirDataCollector.Shares.SendDeviceOpStat(AirDeviceOpStatEnum.AirMirror, false, -1620006, User, dev, string.Empty, dev.Status == AirDeviceStatus.DeviceOn, false, "");
							}
							#endregion
							break;
						case "/cfunc/dataflow/":
							break;
						default:
							Log.Information("AirSocket-> recvCommFunction -> func no found: {0}", uri);
							break;
					}
				}
				catch (Exception ex)
				{
					Log.Warning("AirSocket-> recvCommFunction -> Url = {0}, Error = {1}", uri, ex.ToString());
				}
			}
			catch (Exception ex)
			{
				Log.Warning(ex, "recvCommFunction");
			}
		}


		/// <param name="eventType">协议类型</param>
		void recvComm(JsonObject dictData, string eventType, AirDevice dev, AirMsgBase msgBase, int enType)
		{
			// Only "notification" is handled. The notify is stamped with the message header and
			// skipped when it echoes content this Mac sent (see AddFileNotifyFilter in SendText).
			// It is saved and collected, and shown only when it has a title or non-blank content
			// and the device is known.
			try
			{
				if (dev == null)
				{
					Log.Information("recvComm -> dev is null");
				}
				switch (eventType)
				{
					case "notification":
						#region Notification
						var notify = AirNotify.Convert(this, dictData, "");
						if (notify == null)
						{
							return;
						}
						setAirMsgBase(msgBase, notify);

						#region 文件上传进度通知
						if (dev != null)
						{
							if (AirConfig.Shares.IsFileNotifyFiltered(dev.DeviceID, notify.Content))
							{
								return;
							}
						}
						#endregion

						AirNotifyDB.Instance.InsertNotify(notify);
						AirNotifyCollector.GetInstance().AddNotify(notify, enType);

						if (string.IsNullOrEmpty(notify.Title) && string.IsNullOrEmpty(notify.Content.Trim()))
						{
							return;
						}

						if (notify != null && dev != null)
						{
							notify.NotifyType = AirNotifyType.Phone;
							notify.IsUnread = true;
							OnCallBack(AirMsgType.SocketNotify, notify, dev);
						}
						#endregion Notification
						break;
				}
			}
			catch (Exception ex)
			{
				Log.Warning(ex, "RecvComm");
			}
		}
		#endregion Comm

		#region Public Message

		/// <summary>
		/// set msg head 
		/// </summary>
		void setAirMsgBase(AirMsgBase msgbase, IAirMsg msg)
		{
			// Copies device, sender and ptype from the message header onto the parsed message. A
			// missing header is only logged.
			if (msgbase != null)
			{
				msg.Device = msgbase.Device;
				msg.From = msgbase.From;
				msg.PType = msgbase.PType;
			}
			else {
				Log.Warning("setAirMsgBase msgbase isnull");
			}
		}

		/// <summary>
		/// ann carries a single alert in "data", and alert carries a list in "datas". Each alert
		/// that passes AnalyseAlertNotify is shown, may record a click statistic, and sets
		/// msgBase.NeedInsertToDb for the later store step.
		/// </summary>
		void recvAlert(JsonObject jsonData, AirMsgBase msgBase)
		{
			string ptype = msgBase.PType;
			JsonObject dictData;
			AirNotify dictAlert;
			switch (ptype)
			{
				case ("ann"):
					if (jsonData == null || jsonData.ContainsKey("data") == false)
					{
						return;
					}
					dictData = jsonData.GetObject("data");
					dictAlert = AnalyseAlertNotify(dictData, ptype);
					if (dictAlert != null)
					{
						if (AirConfig.Shares.Ann_Collect)
						{
							AirDataCollector.Shares.SendPushClickStat(dictAlert.MsgID, this.User.AccountId, this.DeviceID, "1");
						}
						msgBase.NeedInsertToDb = dictAlert.NeedInsertToDb;
						OnCallBack(AirMsgType.SocketNotify, dictAlert);
					}
					break;

				case ("alert"):
					if (jsonData == null || jsonData.ContainsKey("datas") == false)
					{
						return;
					}
					JsonArray jsonArray = jsonData.GetArray("datas");
					if (jsonArray == null || jsonArray.Count == 0)
					{
						return;
					}
					foreach (var member in jsonArray)
					{
						var dictionary = member as JsonObject;
						dictAlert = AnalyseAlertNotify(dictionary, ptype);
						if (dictAlert != null)
						{
							if (dictAlert.IsCollect)
							{
								AirDataCollector.Shares.SendPushClickStat(dictAlert.MsgID, this.User.AccountId, this.DeviceID, "1");
							}
							msgBase.NeedInsertToDb = dictAlert.NeedInsertToDb;
							OnCallBack(AirMsgType.SocketNotify, dictAlert);
						}
					}
					break;
			}
		}

		/// <summary>
		/// Turns an alert into a notify and returns null when a targeting filter rejects it. When
		/// Convert returns null, the next line throws, the exception is logged, and null is
		/// returned.
		/// </summary>
		public AirNotify AnalyseAlertNotify(JsonObject content, string alertType)
		{
			AirNotify notify = null;
			try
			{
				notify = AirNotify.Convert(this, content, alertType);
				notify.NotifyType = AirNotifyType.Alert;
				notify.ApkID = AirHelper.GarroVikSku;

				// Device targeting passes when the list is empty or "[]", or contains the quoted
				// token "mac" in any case.
				if (!notify.AlertDeviceType.IsEmpty() && !notify.AlertDeviceType.Compare("[]") &&
					!notify.AlertDeviceType.ContainsEx("\"mac\"", StringComparison.OrdinalIgnoreCase))
				{
					return null;
				}

				if (notify.AlertOnlyBete && !SeldeVia.Common.IsBeta)
				{
					return null;
				}

				// A bound of 0 means no limit. For example, start 100 and end 0 accept versions
				// 100 and above, and version 90 is rejected.
				var verifyStart = true;
				var verifyEnd = true;
				var versionNo = SeldeVia.Common.GetVersionNumber();
				if (notify.AlertAppVerStart != 0 && versionNo < notify.AlertAppVerStart)
				{
					verifyStart = false;
				}
				if (notify.AlertAppVerEnd != 0 && versionNo > notify.AlertAppVerEnd)
				{
					verifyEnd = false;
				}
				if (!(verifyStart && verifyEnd))
				{
					Log.Information("alert.AlertAppVerStart: {0}, alert.AlertAppVerEnd: {1}", notify.AlertAppVerStart, notify.AlertAppVerEnd);
					return null;
				}

				// Language and channel lists pass when empty, "[]", "all", or containing the
				// current value in quotes. For example, with channel X the list must contain
				// "\"X\"".
				if (!notify.AlertLanguage.IsEmpty() && !notify.AlertLanguage.Compare("[]")
					&& !notify.AlertLanguage.Compare("all")
					&& !notify.AlertLanguage.ContainsEx("\"" + AirConfig.Shares.LanguageOfUrl + "\"", StringComparison.InvariantCultureIgnoreCase))
				{
					return null;
				}

				if (!notify.AlertChannel.IsEmpty() && !notify.AlertChannel.Compare("[]")
					&& !notify.AlertChannel.Compare("all")
					&& !notify.AlertChannel.ContainsEx("\"" + SeldeVia.Common.GetChannelID() + "\"", StringComparison.InvariantCultureIgnoreCase))
				{
					return null;
				}
			}
			catch (Exception ex)
			{
				Log.Warning(ex, "AirSocket.AnalyseAlertNotify");
			}
			return notify;
		}

		#endregion Public Message

		#endregion Recv Event From Server

		void onRecvMpsConfig(JsonObject dictEvent)
		{
			// When the server flags url_resign, the cached push and post URLs are dropped and the
			// link restarts on a new thread.
			if (dictEvent.ContainsKey("url_resign") && dictEvent.GetBool("url_resign"))
			{
				AirSetting.ResetPushAndPostUrl();
				ThreadManager.Shares.Start("onRecvMpsConfig", delegate
				{
					RestartPushListen(false, "onRecvMpsConfig");
				});
			}
		}

		private void addToPushRecvStat(bool blnIsEncry, bool blnIsDecryptSuccess, JsonObject dict, JsonObject dictMsg, int intPackageLength)
		{
			// Records the decrypt outcome only for encrypted messages. Plain ones get only the
			// later RecvSuceess stat.
			if (blnIsEncry)
			{
				if (blnIsDecryptSuccess)
				{
					AirDataCollector.Shares.AddReceiveMsgPushStat(dict, dictMsg, AirPushState.DecryptSuccess, "", intPackageLength);
				}
				else
				{
					AirDataCollector.Shares.AddReceiveMsgPushStat(dict, dictMsg, AirPushState.DecryptFail, "", intPackageLength);
				}
			}
		}


		#region Receive Aptech message
		/// <summary>
		/// Device-type list sent in the user-info request.
		/// </summary>
		private const string GET_DEVICE_TYPE = "0,1,5";
		/// <summary>
		/// 重新判断配置文件url获取
		/// </summary>
		/// <param name="obj"></param>
		public bool GetPCConfig(object obj)
		{
			// Two-step config fetch. The first request returns a map from app version to config
			// key, read from the current version's entry or from "key", with "default" as the
			// fallback. The second request fetches cast_pcconfig_<key>, and its decrypted text is
			// parsed into AirConfig.
			bool blnResult = false;
			try
			{
				string key = "default";
				ExecuteResult resultEx = WebHelper.Shares.GetCommonConfig("cast_pcconfig_key");
				if (resultEx != null && resultEx.Code == 1)
				{
					string decry_str = AirHelper.GetDecryptString(resultEx.Value.ToString(), AirCommon.Get_New_Key);
					if (decry_str.IsNotEmpty())
					{
						JsonObject root = JsonParser.ParseString(decry_str);
						if (root != null && root.ContainsKey("data"))
						{
							JsonObject data = root.GetObject("data");
							if (data != null)
							{
								if (data.ContainsKey(Common.GetSoftVersion()))
								{
									key = data.GetString(Common.GetSoftVersion());
								}
								else
								{
									key = data.GetString("key");
								}
							}
						}
					}
				}
				if (key.IsEmpty())
				{
					key = "default";
				}

				resultEx = WebHelper.Shares.GetCommonConfig(string.Format("cast_pcconfig_{0}", key));
				if (resultEx != null && resultEx.Code == 1)
				{
					string decry_str = AirHelper.GetDecryptString(resultEx.Value.ToString(), AirCommon.Get_New_Key);
					if (decry_str.IsNotEmpty())
					{
						AirConfig.Shares.Parse(decry_str);
						blnResult = true;

					}
				}
				else
				{
					Log.Information("AirSocket->getPCConfig->Code={0},Message={1}", resultEx.ReturnCode, resultEx.Message);
				}
			}
			catch (Exception ex)
			{
				Log.Warning(ex, "GetPCConfig");
			}
			return blnResult;
		}
		#endregion Receive

		#region Restart Remote Listen
		/// <summary>
		/// Attempts made by RestartPushListen since the last successful open. It drives the backoff
		/// and the one-off failure notice.
		/// </summary>
		int _currentRetryCount = 0;
		#endregion Restart Remote Listen

		#region Stop Remote Listen
		/// <param name="isNotConnectedState">是否更改为Not Connected状态</param>
		public void StopPushListen(bool isNotConnectedState = false)
		{
			// Closes the socket. The state becomes NotConnected only when asked, so the restart
			// loop can close without leaving ReConnecting.
			try
			{
				if (isNotConnectedState)
				{
					PushConnectState = AirPushConnectState.NotConnected;
				}
				closePushSocket();
			}
			catch (Exception ex)
			{
				Log.Warning(ex, "StopRemoteListen");
			}
		}

		private void closePushSocket()
		{
			if (_pushSocket != null)
			{
				pushSocket_Disponse(_pushSocket, "closePushSocket");
			}
		}
		#endregion Stop Remote Listen

		#region Restart PushListen
		/// <param name="useUrlPushBack">在LB无法获取push url时，使用后备URL</param>
		public void RestartPushListen(bool useUrlPushBack = false, string fromModule = "")
		{
			// Re-entry guard. While one retry loop is running, further restart requests (from
			// close, error, network or config) return at once.
			if (PushConnectState == AirPushConnectState.ReConnecting)
			{
				Log.Information("RestartPushListen.PushConnectState={0},fromModule={1}", PushConnectState, fromModule);
				return;
			}
			PushConnectState = AirPushConnectState.ReConnecting;
			Log.Information("AirSocket->RestartRemoteListen->{0}", fromModule);
			lock (mRestartListenLocker)
			{
				try
				{
					// Each pass raises PushReconnecting, closes the socket, waits the backoff,
					// resets the push URLs and asks for a new connection. It then starts the
					// "pushconnect" wait that the socket handlers stop. The loop ends on Connected
					// or when no account is signed in.
					while (PushConnectState != AirPushConnectState.Connected)
					{
						if (mUser == null || mUser.AccountId.IsEmpty())
						{
							break;
						}
						OnCallBack(AirMsgType.PushReconnecting);
						StopPushListen();
						_currentRetryCount++;
						_isFromReconnect = true;

						Log.Information("AirSocket->RestartRemoteListen: {0},fromModule={1}", _currentRetryCount, fromModule);
						Utility.WaitSeconds(getNextRetryAfter(_currentRetryCount), "RestartRemoteListen");

						AirSetting.ResetPushAndPostUrl();
						StartPushListen(true, useUrlPushBack);
						AirWatch.StartWait(_pushConfig.ConnectingTimeout * 1000, "pushconnect");

						// The user-facing failure notice fires only on the pass where the counter
						// equals BatchRetryCount exactly, so it appears at most once per outage
						// unless disabled in config.
						if (_currentRetryCount == _pushConfig.BatchRetryCount && !AirConfig.Shares.NotShowPushFailure)
						{
							var notify = new AirNotify
							{
								ApkID = AirHelper.GarroVikSku,
								Content = ResourcesHelper.GetString("Notify_Push_Reconnecting"),
								Identifier = AirHelper.CustomPushIdentifier,
								Date = DateTime.Now,
								Title = ResourcesHelper.GetString("Notify_Push_Connect_Failed"),
								AppInfo = new AppInfo { Name = Common.GetApplicationName() },
								NotifyType = AirNotifyType.Custom,
								IgnoreAutoClose = true,
								NotShowAgain = true
							};
							OnCallBack(AirMsgType.SocketNotify, notify);
						}

					}
				}
				catch (Exception ex)
				{
					Log.Warning(ex, "RestartRemoteListen");
				}
			}
			// Reaching here without a connection means the loop quit because no account was signed
			// in, or threw. The UI is told the listen failed.
			if (PushConnectState != AirPushConnectState.Connected)
			{
				Log.Information("AirSocket->RestartRemoteListen.WebSocketListenFail->{0}", fromModule);
				OnCallBack(AirMsgType.WebSocketListenFail);
			}
		}
		#endregion Restart PushListen

		int getDeviceStartVal(int maxval)
		{
			// Sum of two draws from 0 to maxval-1, so it ranges from 0 to 2*maxval-2 and clusters
			// in the middle. A maxval of 0 gives 0.
			Random rd = new Random();
			return rd.Next(maxval) + rd.Next(maxval);
		}

		int getNextRetryAfter(int intCurrentRetry)
		{
			// The delay grows linearly with a random spread. For example, CnnInterval 5 on retry 3
			// gives 0 to 8 plus 15, so 15 to 23 seconds.
			var intConnInterval = _pushConfig.CnnInterval;
			return getDeviceStartVal(intConnInterval) + intCurrentRetry * intConnInterval;
		}

		#region Properties
		public string SessionToken
		{
			get
			{
				return mSessionToken;
			}
		}

		public string DeviceID
		{
			get
			{
				return mDeviceID;
			}
		}

		public bool IsForceUpdate { get; set; }

		public string Unique_ID
		{
			// Falls back to the machine-wide unique ID unless IsValid() holds for this instance.
			get
			{
				if (!this.IsValid())
				{
					return Common.Unique_ID;
				}
				return User.Unique_id;
			}
		}

		public List<AirDevice> CastDevices
		{
			get
			{
				if (_sosDevices == null)
				{
					_sosDevices = new List<AirDevice>();
				}
				return _sosDevices;
			}
		}

		public List<AirDevice> TempDevices
		{
			get
			{
				if (_reLinkDevices == null)
				{
					_reLinkDevices = new List<AirDevice>();
				}
				return _reLinkDevices;
			}
		}

		public Dictionary<string, AirDevice> IsDisposeDevices
		{
			get
			{
				if (_disposeDevices == null)
				{
					_disposeDevices = new Dictionary<string, AirDevice>();
				}
				return _disposeDevices;
			}
		}

		public AirUser User
		{
			// Never returns null: a missing user is replaced by AirUser.Empty(). The setter
			// disposes the previous user before storing the new one.
			get
			{
				if (mUser == null)
				{
					mUser = AirUser.Empty();
				}
				return mUser;
			}
			set
			{
				if (mUser != null)
				{
					mUser.Dispose();
				}
				mUser = value;
			}
		}

		public long UserMaxFileSize
		{
			get
			{
				return 0;
			}
		}

		public int LanConnTimeout
		{
			get
			{
				// Prefers a positive per-user timeout and falls back to 10 (LAN) or 30 (WAN).
				if (mUser != null)
				{
					if (mUser?.LanConnTimeOut > 0)
					{
						return mUser.LanConnTimeOut;
					}
				}
				return LAN_CONN_TIMEOUT;
			}
		}

		public int WanConnTimeout
		{
			get
			{
				if (mUser?.WanConnTimeout > 0)
				{
					return mUser.WanConnTimeout;
				}
				return WAN_CONN_TIMEOUT;
			}
		}

		public bool IsConnected
		{
			get
			{
				return SocketState == GarroVikStateEnum.Connected;
			}
		}

		public bool Knockout
		{
			// Setting true moves the login state to Knockout and stops the push link as
			// NotConnected. IsConnected then reads false, so later knockout callbacks return
			// early. False does nothing.
			set
			{
				if (value)
				{
					SocketState = GarroVikStateEnum.Knockout;
					StopPushListen(true);
				}
			}
		}

		public bool IsLogin
		{
			get
			{
				return ThreadManager.Shares.IsAlive(_cntLoginkey);
			}
		}
		#endregion Properties

		#region Cast Devices
		public void AddCastDevice(AirDevice device)
		{
			// Removes matching entries from both lists before adding, so a device never appears
			// twice. The device is then reset and made ready for USB play.
			if (device == null)
			{
				return;
			}
			RemoveCastDevice(device, false);
			RemoveTempDevice(device, false);
			device.Reset();
			device.MirrorObject.Status = StatusEnum.Ready;
			device.HasUsbPlay = true;
			Log.Debug("AddCastDevice->{0}", device?.Info ?? "");
			CastDevices.Add(device);
		}

		public bool ExistsCastDevice(AirDevice device)
		{
			return CastDevices.Exists(aa => aa != null && aa.Equals(device, false));
		}

		public void RemoveCastDevice(AirDevice device, bool debugInfo = true)
		{
			if (debugInfo)
			{
				Log.Debug("RemoveCastDevice.device->{0}", device?.Info ?? "");
			}
			CastDevices.RemoveAll(aa => aa != null && aa.Equals(device, false));
		}

		public void RemoveCastDevice(string rs_key, bool debugInfo = true)
		{
			if (debugInfo)
			{
				Log.Debug("RemoveCastDevice->rs_key={0}", rs_key);
			}
			CastDevices.RemoveAll(aa => aa != null && aa.RS_Key.Compare(rs_key));
		}

		public void AddTempDevice(AirDevice device)
		{
			Log.Debug("AddTempDevice->{0}", device?.Info ?? "");
			// Removes any equal entry first, so the temp list keeps one entry per device.
			RemoveTempDevice(device, false);
			TempDevices.Add(device);
		}

		public void RemoveTempDevice(string deviceId, bool debugInfo = true)
		{
			if (debugInfo)
			{
				Log.Debug("RemoveTempDevice->{0}", deviceId);
			}
			TempDevices.RemoveAll(aa => aa != null && aa.Equals(deviceId, false));
		}

		public void RemoveTempDevice(AirDevice device, bool debugInfo = true)
		{
			if (debugInfo)
			{
				Log.Debug("RemoveTempDevice->{0}", device?.Info ?? "");
			}
			TempDevices.RemoveAll(aa => aa != null && aa.Equals(device, false));
		}
		#endregion Cast Devices

		#region SendCommand
		/// <summary>
		/// Sends a command to the phone over its pipe socket, wrapped as a request from "web" to
		/// "phone". The pid is the device's current pid and is returned so the caller can match the
		/// reply. A missing token is sent as the literal "null".
		/// </summary>
		public void SendCommand(AirDevice dev, string cmd, out string strPid, string type = null)
		{
			strPid = string.Empty;
			lock (mSendLocker)
			{
				try
				{
					strPid = dev.CurrentPid;
					var token7bb = dev.Token7bb;
					if (string.IsNullOrEmpty(token7bb))
					{
						token7bb = "null";
					}
					JObject jsonCmd = new JObject();
					if (type == null)
					{
						// Without a type the command gets "&7bb=<token>" appended. With a type the
						// raw value goes under that key and no token is added.
						jsonCmd.Add("command", JToken.FromObject(string.Format("{0}&7bb={1}", cmd, token7bb)));
					}
					else
					{
						jsonCmd.Add(type, cmd);
					}
					JObject json = new JObject();
					json.Add("pid", JToken.FromObject(strPid));
					json.Add("from", JToken.FromObject("web"));
					json.Add("to", JToken.FromObject("phone"));
					json.Add("ptype", JToken.FromObject("request"));
					json.Add("body", JToken.FromObject(jsonCmd));
					string dictRoot = json.ToString(Formatting.None);
					dev.PipeWebSocket.Send(dictRoot, "");
				}
				catch (ThreadAbortException)
				{
				}
				catch (Exception ex)
				{
					Log.Warning(ex, "AirSocket.Send");
				}
			}
		}

		#region send dev info request
		public bool SendDevInfoRequest(AirDevice dev)
		{
			return SendDevInfoRequest(dev, 0);
		}

		public bool SendDevInfoRequest(AirDevice dev, int intExpire)
		{
			// With no signed-in user nothing is sent and true is returned. Otherwise the request
			// carries this Mac's public key, so the phone can encrypt its answer, and it is posted
			// unencrypted.
			if (mUser == null || mUser.IsEmpty)
			{
				return true;
			}
			string uri = "/cfunc/server_info_request/";
			var jsonObject = new JObject();
			jsonObject.Add("pid", DateTimeHelper.CurrentUnixSeconds);
			jsonObject.Add("uri", uri);
			jsonObject.Add("channel_id", mUser?.AccountId ?? "");
			jsonObject.Add("pub_key", AirEncryption.ShareInstance.PublicKey);
			return sendToPub(dev, jsonObject, "comm_function", intExpire, false);
		}

		/// <summary>
		/// Two HTTP calls: one pushes a server_info_response to the account's phones, the other
		/// updates this Mac's registration with its MAC, IP and file-server port. Failures are only
		/// logged.
		/// </summary>
		public void PushPCInfo()
		{
			if (mUser == null || mUser.IsEmpty)
			{
				return;
			}
			try
			{
				var jsonObject = new JObject();
				jsonObject.Add("sname", Common.GetComputerName());
				jsonObject.Add("ip", Common.GetIPAddress());
				jsonObject.Add("fport", AirFileServer.FILE_SERVER_PORT);
				jsonObject.Add("channel_id", mUser?.AccountId ?? "");

				JObject jsonRoot = new JObject();
				jsonRoot.Add("pid", AirCommon.CreatePid());
				jsonRoot.Add("uri", "/cfunc/server_info_response/");
				jsonRoot.Add("result", jsonObject);

				var url = string.Format(AirSetting.UrlPushToDevice, AirSetting.UrlPostNoPrivate(mUser?.AccountId ?? ""), AirConfig.Shares.AppType, mUser?.AccountId ?? "", "phone", WebHelper.Shares.UrlEncode(jsonRoot.ToString()), "0", getPubToken(mUser?.AccountId ?? ""));
				url = WebHelper.Shares.AppendBasicInfoToUrl(url, true, true);
				WebHelper.Shares.GetString(url, mSessionToken);

				url = string.Format(AirSetting.UrlUpdatePC, mDeviceID, Common.GetMacAddress(), Common.GetIPAddress(), AirFileServer.FILE_SERVER_PORT);
				url = WebHelper.Shares.AppendBasicInfoToUrl(url, true, true);
				WebHelper.Shares.GetString(url, mSessionToken);
			}
			catch (Exception ex)
			{
				Log.Warning(ex, "PushPCInfo");
			}

		}

		private void sendPCInfo(AirDevice dev)
		{
			var jsonObject = new JObject();
			jsonObject.Add("sname", Common.GetComputerName());
			jsonObject.Add("ip", Common.GetIPAddress());
			jsonObject.Add("fport", AirFileServer.FILE_SERVER_PORT);
			jsonObject.Add("channel_id", mUser?.AccountId ?? "");

			JObject jsonRoot = new JObject();
			jsonRoot.Add("pid", AirCommon.CreatePid());
			jsonRoot.Add("uri", "/cfunc/server_info_response/");
			// The result goes in as a JSON string, the form recvDevInfo reads back with
			// ParseString.
			jsonRoot.Add("result", jsonObject.ToString());

			sendToPub(dev, jsonRoot, "comm_function_result", 0, false);
		}
		#endregion send dev info request

		#region Send Text
		public void SendText(TaskInfo task)
		{
			bool blnResult = false;
			try
			{
				// The UI is told the text is done before sending. If the send fails, the task is
				// flipped to Failed and reported a second time.
				task.Status = TaskStatusEnum.Completed;
				OnTextCallBack(task);

				var jsonObject = new JObject();
				jsonObject.Add("pid", task.Pid);
				jsonObject.Add("uri", "/tmsg/content/");
				jsonObject.Add("msg", task.Body);
				jsonObject.Add("channel_id", mUser?.AccountId ?? "");
				jsonObject.Add("device_type", AirHelper.Device_Type);
				jsonObject.Add("msg_from", (int)task.TransferFrom);
				jsonObject.Add("device_model", mUser?.NickName ?? "");

				var jsonApns = new JObject();
				jsonApns.Add("loc-key", "APNs_New");
				var apnsMsg = jsonApns.ToString();

				// Registers the text so the phone's resulting notification is dropped by
				// recvComm's IsFileNotifyFiltered check.
				AirConfig.Shares.AddFileNotifyFilter(task.Device.DeviceID, task.Body);
				if (task.Device.DeviceType == AirDeviceType.MagicCodeDevice)
				{
					// Messages stay on the server for 86400 seconds, one day. Devices of type
					// MagicCodeDevice also get an APNs push with the localized key.
					blnResult = sendToPub(task.Device, jsonObject, "txt_msg", 86400, PushTypeEnum.Apns, apnsMsg);
				}
				else
				{
					blnResult = sendToPub(task.Device, jsonObject, "txt_msg", 86400);
				}
			}
			catch (Exception ex)
			{
				Log.Warning(ex, "SendText");
			}
			if (!blnResult)
			{
				task.Status = TaskStatusEnum.Failed;
				OnTextCallBack(task);
			}
		}
		#endregion Send Text

		#region Post Device Message
		private bool postDeviceMsg(AirDevice dev, JObject dictCmd, string ptype, bool blnIsEncry)
		{
			return sendToPub(dev, dictCmd, ptype, 0, blnIsEncry);
		}

		private string getPubUrl(AirDevice dev, int intExpire, PushTypeEnum pushType, string strMsgType, string apnsMsg)
		{
			// Addresses the target device, or this Mac's own ID when dev is null. MagicCodeDevice
			// targets get their phone key without the select-push option. The GCM and APNs
			// suffixes read tokens from dev.
			string devId = mDeviceID;
			bool selectPush = true;
			if (dev != null)
			{
				devId = dev.DeviceID;
				if (dev.DeviceType == AirDeviceType.MagicCodeDevice)
				{
					selectPush = false;
				}
			}
			string strMD5Key = AirHelper.GetPhonePushKey(devId, selectPush);
			string strPCKey = GetPushKey();

			string post, postPend;
			string postUrl = string.Format(AirSetting.UrlPost(mUser?.AccountId ?? "", out post, out postPend), devId);

			string url = string.Format("{0}?key={1}&token={2}&mtype={3}&from={4}&save={5}&expire={6}&session={7}&e2eEncPubKeyHash={8}&fromKey={9}",
				postUrl, WebHelper.Shares.UrlEncode(strMD5Key), getPubToken(strMD5Key), strMsgType, _cntPCType, "1", intExpire.ToString(), mSessionToken, dev != null ? dev.PubKeyMd5 : "", WebHelper.Shares.UrlEncode(strPCKey));
			switch (pushType)
			{
				case PushTypeEnum.GCM:
					url = string.Format("{0}&gcmId={1}&collapseKey={2}", url, dev.GCMID, "wakeup");
					break;
				case PushTypeEnum.Apns:
					url = string.Format("{0}&apnId={1}&isapn=1&apnmsg={2}", url, dev.ApnsToken, WebHelper.Shares.UrlEncode(apnsMsg));
					break;
			}
			return url;
		}

		/// <summary>
		/// Posts a message with retries. The first loop resends only while isPublicKeyOverdue says
		/// the device key was stale, up to four posts. The second loop retries a plain failure up
		/// to two more times, and stops early on TOKEN_OVERDUE with a knockout.
		/// </summary>
		private bool sendToPubBodyEncry(AirDevice dev, int intExpire, JObject dictMsg, JObject dictBody, bool blnIsEnctry, PushTypeEnum pushType, string strMsgType, string apnsMsg)
		{
			bool blnResult = false;
			try
			{
				int retryCount = 0;
				string szBody = dictBody.ToString();
				string strDeviceId = dev == null ? "" : dev.DeviceID;
				string strDeviceName = dev == null ? "" : dev.Name;
				string url;
				string szDictMsg;
				ExecuteResult resultEx;
				string strSendResult;
				while (true)
				{
					if (retryCount > 3)
					{
						return false;
					}
					// Per-device public-key encryption (etype 2) is tried only on the first two
					// attempts. Later attempts fall back to the shared encryption (etype 1), so a
					// key that keeps failing cannot block delivery.
					if (blnIsEnctry && AirConfig.Shares.IsEncryptionMode && dev != null && dev.PubKey.Length > 0 && retryCount < MAX_RETRY_PUBLICKEY_COUNT)
					{
						dictMsg["body"] = AirEncryption.ShareInstance.EncryptData(szBody, dev.PubKey);
						dictMsg["etype"] = "2";
						dictMsg["pkey"] = dev.PubKeyMd5;
					}
					else if (blnIsEnctry)
					{
						dictMsg["body"] = AirHelper.GetEncryptString(szBody);
						dictMsg["etype"] = "1";
					}
					else
					{
						dictMsg["etype"] = "0";
						dictMsg["body"] = dictBody;
					}

					url = getPubUrl(dev, intExpire, pushType, strMsgType, apnsMsg);
					if (url.IsEmpty())
					{
						return false;
					}

					// Stops when the user logged out while retrying, so nothing is posted under a
					// cleared session.
					if (Shares.User.IsEmpty)
					{
						return false;
					}
					AirDataCollector.Shares.AddSendMsgPushStat(dictMsg, dictBody, AirPushState.PreSend, "", 0, strDeviceId);

					szDictMsg = dictMsg.ToString();
					resultEx = WebHelper.Shares.PostData(url, szDictMsg, 20, 1, "application/x-www-form-urlencoded");
					strSendResult = resultEx.ToString();
					if (resultEx.Code != 1)
					{
						Log.Information("AirSocket.sendToPubBodyEncry -> Code = {0}, Message = {1}, Device = {2}", resultEx.ReturnCode, resultEx.Message, strDeviceName);
					}
					else
					{
						Log.Information("AirSocket.sendToPubBodyEncry -> Result = {0}, Device = {1}", strSendResult, strDeviceName);
					}

					// Only a stale-key answer loops. Any other reply, success or not, leaves this
					// loop and is judged by isPostSuccess.
					if (!isPublicKeyOverdue(dev, strSendResult))
					{
						break;
					}
					retryCount++;
				}

				int retryCount2 = 1;
				int retCode;
				blnResult = isPostSuccess(strSendResult, out retCode, string.Format("sendToPubBodyEncry->Device:{0}", dev.Name));
				if (!blnResult)
				{
					while (retryCount2 < MAX_RETRY_COUNT)
					{
						if (Shares.User.IsEmpty)
						{
							return false;
						}

						#region
						AirDataCollector.Shares.AddSendMsgPushStat(dictMsg, dictBody, AirPushState.SendFailed, strSendResult, retCode, strDeviceId);
						if (retCode == TOKEN_OVERDUE)
						{
							OnCallbackForKnockout();
							return false;
						}
						#endregion

						resultEx = WebHelper.Shares.PostData(url, szDictMsg, 20, 1, "application/x-www-form-urlencoded");
						strSendResult = resultEx.ToString();
						blnResult = isPostSuccess(strSendResult, out retCode, string.Format("sendToPubBodyEncry->Device:{0}", dev.Name));

						if (blnResult)
						{
							break;
						}
						retryCount2++;
					}
					if (retCode == TOKEN_OVERDUE)
					{
						OnCallbackForKnockout();
						return false;
					}
				}
				// For wake-up pushes the raw result is appended to the device's log. WakeupStatus
				// becomes the HTTP code when the reply was empty, otherwise the server's ret code.
				if (pushType == PushTypeEnum.GCM)
				{
					dev.WsRecvMsg.AppendFormat("wakeup: {0}\n", strSendResult);
					dev.WakeupStatus = string.IsNullOrEmpty(strSendResult) ? resultEx.Code : retCode;
					Log.Debug("Airsocket->sendToPubBodyEncry->wakeup device: {1},result: {0}", strSendResult, dev.Name);
				}

				//stat
				if (blnResult)
				{
					AirDataCollector.Shares.AddSendMsgPushStat(dictMsg, dictBody, AirPushState.SendSuccess, strSendResult, retCode, strDeviceId);
				}
				else
				{
					AirDataCollector.Shares.AddSendMsgPushStat(dictMsg, dictBody, AirPushState.SendFailed, strSendResult, retCode, strDeviceId);
				}
			}
			catch (ThreadAbortException)
			{
			}
			catch (Exception ex)
			{
				Log.Warning(ex, "AirSocket.SendToPubBodyEncry");
			}
			return blnResult;
		}

		private bool sendToPub(AirDevice dev, JObject dictCmd, string ptype, int intExpire)
		{
			return sendToPub(dev, dictCmd, ptype, intExpire, true);
		}

		private bool sendToPub(AirDevice dev, JObject dictCmd, string ptype, int intExpire, PushTypeEnum pushType, string apnsMsg)
		{
			return sendToPub(dev, dictCmd, ptype, intExpire, true, pushType, "type", apnsMsg);
		}

		private bool sendToPub(AirDevice dev, JObject dictCmd, string ptype, int intExpire, bool blnIsEnctry)
		{
			return sendToPub(dev, dictCmd, ptype, intExpire, blnIsEnctry, PushTypeEnum.None, "type", "");
		}

		/// <summary>
		/// Wraps the body in the standard header: sender "pc", this Mac's device ID, ptype, app
		/// version and a millisecond bid. The bid is the key receivers use to drop duplicates.
		/// </summary>
		private bool sendToPub(AirDevice dev, JObject dictCmd, string ptype, int intExpire, bool blnIsEnctry,
							   PushTypeEnum pushType, string strMsgType, string apnsMsg)
		{

			bool blnResult = false;
			try
			{
				JObject jsonHeader = new JObject();
				jsonHeader.Add("from", "pc");
				jsonHeader.Add("deviceid", mDeviceID);
				jsonHeader.Add("ptype", ptype);
				jsonHeader.Add("ver", SeldeVia.Common.GetSoftVersion());
				jsonHeader.Add("bid", DateTimeHelper.CurrentUnixMilliseconds.ToString());

				blnResult = sendToPubBodyEncry(dev, intExpire, jsonHeader, dictCmd, blnIsEnctry, pushType, strMsgType, apnsMsg);
			}
			catch (ThreadAbortException)
			{
			}
			catch (Exception ex)
			{
				Log.Warning(ex, "AirSocket.PostDeviceMsg");
			}
			return blnResult;
		}

		/// <summary>
		/// Targets an account instead of a device. deviceid carries the account ID, and bid is
		/// numeric here but a string in sendToPub.
		/// </summary>
		private bool pushToFriend(string userId, JObject dictCmd, string strPtype, int intExpireInSeconds, string jToken, string apnsMsg)
		{
			JObject jsonHeader = new JObject();
			jsonHeader.Add("from", "pc");
			jsonHeader.Add("deviceid", mUser?.AccountId ?? "");
			jsonHeader.Add("ptype", strPtype);
			jsonHeader.Add("ver", SeldeVia.Common.GetSoftVersion());
			jsonHeader.Add("bid", DateTimeHelper.CurrentUnixMilliseconds);

			return pushToFriend(userId, intExpireInSeconds, jsonHeader, dictCmd, true, jToken, apnsMsg);
		}

		/// <summary>
		/// 直接丢到手机
		/// </summary>
		private bool pushToFriend(string userId, int intExpire, JObject dictMsg, JObject dictBody, bool blnIsEnctry, string jToken, string apnsMsg)
		{
			// Always uses the shared encryption (etype 1) when encrypting. The whole header is
			// URL-encoded into a GET query, and the JToken is appended through the URL format.
			var strBody = dictBody.ToString();

			//加密Body
			if (blnIsEnctry)
			{
				var encStr = AirHelper.GetEncryptString(strBody);
				dictMsg["body"] = encStr;
				dictMsg["etype"] = "1";
			}
			else
			{
				dictMsg["etype"] = "0";
				dictMsg["body"] = dictBody;
			}

			var sendContent = WebHelper.Shares.UrlEncode(dictMsg.ToString());
			string url = string.Format(AirSetting.UrlPushToDevice, AirSetting.UrlPostNoPrivate(userId), AirConfig.Shares.AppType, userId, "", sendContent, intExpire, getPubToken(userId), jToken);

			if (apnsMsg.IsNotEmpty())
			{
				url = string.Format("{0}&isapn=1&apnmsg={1}", url, WebHelper.Shares.UrlEncode(apnsMsg));
			}
			var strResult = WebHelper.Shares.GetString(url, 20, "").ToString();
			Log.Information("AirSocket->pushToFriend -> result push: {0}", strResult);
			var retryCount = 1;
			var retCode = 0;
			// Up to three GETs in total. A TOKEN_OVERDUE answer knocks the session out and returns
			// false at once.
			while (!isPostSuccess(strResult, out retCode, "pushToFriend"))
			{
				if (retryCount >= MAX_RETRY_COUNT)
				{
					break;
				}

				if (retCode == TOKEN_OVERDUE)
				{
					OnCallbackForKnockout();
					return false;
				}

				strResult = WebHelper.Shares.GetString(url, 20, "").ToString();
				retryCount++;
			}
			bool blnResult = isPostSuccess(strResult, out retCode, "pushToFriend");

			return blnResult;
		}

		private bool isPostSuccess(string json, string fromModule)
		{
			int retCode;
			return isPostSuccess(json, out retCode, fromModule);
		}

		/// <summary>
		/// Success means the reply parses and "ret" is 0. retCode is -10000 for an empty or
		/// unparseable reply, otherwise the reply's "ret", or -30000 when the key is missing. Parse
		/// errors are logged and return false.
		/// </summary>
		private bool isPostSuccess(string json, out int retCode, string fromModule)
		{
			var blnResult = false;
			retCode = -1;
			try
			{
				var result = JsonParser.ParseString(json);

				if (string.IsNullOrEmpty(json) || result == null)
				{
					retCode = -10000;
					return blnResult;
				}

				blnResult = result.GetInt("ret") == 0;

				if (result.GetInt("subCount") == 0)
				{
					retCode = -20000;
				}

				if (result == null || result.ContainsKey("ret") == false)
				{
					retCode = -30000;
				}
				else
				{
					retCode = result.GetInt("ret");
				}
			}
			catch (Exception ex)
			{
				Log.Warning(ex, "AirSocket.IsPostSuccess");
			}
			return blnResult;
		}

		/// <summary>
		/// Detects the server's 65536 reply and stores any "new_pubkey" on the device. The next
		/// attempt in sendToPubBodyEncry then encrypts with the fresh key.
		/// </summary>
		private bool isPublicKeyOverdue(AirDevice dev, string strResult)
		{
			var blnResult = false;
			try
			{

				var jsonResult = JsonParser.ParseString(strResult);
				if (jsonResult.GetInt("ret") == 65536)
				{
					blnResult = true;
					if (jsonResult.ContainsKey("new_pubkey"))
					{
						dev.PubKey = jsonResult.GetString("new_pubkey");
					}
				}
			}
			catch (Exception ex)
			{
				Log.Warning(ex, "AirSocket.IsPostSuccess");
			}
			return blnResult;
		}

		#endregion Post Device Message

		#region 手机解绑PC，短线链接
		public bool SendUnbindPC(string deviceId, string sessionToken, string jtoken)
		{
			// Success is judged only by the HTTP layer's Code 1; the reply body is not inspected.
			var url = string.Format(AirSetting.UrlUnbindPC, deviceId, jtoken);
			return WebHelper.Shares.GetStringWithoutTry(url, sessionToken).Code == 1;
		}
		#endregion Post Device Message

		#region 亮屏
		public bool SendWakeupCmd(AirDevice dev, int intExpire, string fromWhere = "")
		{
			// Returns true with no user set. Otherwise a unique uid is sent as an unencrypted
			// "wake2" message through GCM with message type "wakePhone", so the result also
			// updates the device's wake-up status.
			if (mUser == null) return true;
			Log.Information("AirSocket.SendWakeup: {0} from {1}", dev.Name, fromWhere);
			var strUid = string.Format("wakeup{0}", AirCommon.CreatePid());
			var jsonVal = new JObject();
			jsonVal.Add("enablepush", 1);
			jsonVal.Add("uid", strUid);
			jsonVal.Add("deviceid", this.mDeviceID);
			return sendToPub(dev, jsonVal, "wake2", intExpire, false, PushTypeEnum.GCM, "wakePhone", "");
		}
		#endregion Post Device Message
		#endregion SendCommand

		#region Callback
		public void OnCallBack(AirMsgType t, List<AirDevice> changedDevices, string callFrom = "")
		{
			try
			{
				// Subscriber exceptions are caught and logged, so a UI handler cannot break the
				// socket or worker thread that raised the event.
				CallBack?.Invoke(this, new AirEventArgs(t, changedDevices) { CallFrom = callFrom });
			}
			catch (Exception ex)
			{
				Log.Warning(ex, "AirSocket.OnCallBack");
			}
		}

		public void OnCallBack(AirMsgType t, AirDevice dev)
		{
			OnCallBack(t, null, dev, string.Empty, null);
		}

		public void OnCallBack(AirMsgType t, AirDevice dev, string err)
		{
			OnCallBack(t, null, dev, err, null);
		}

		public void OnCallBack(AirMsgType t, AirDevice dev, string err, object value)
		{
			OnCallBack(t, null, dev, err, value);
		}

		public void OnCallBack(AirMsgType t)
		{
			OnCallBack(t, (AirDevice)null, null, string.Empty);
		}

		public void OnCallBack(AirMsgType t, object msg)
		{
			OnCallBack(t, msg, null, string.Empty, null);
		}

		public void OnCallBack(AirMsgType t, string err)
		{
			OnCallBack(t, (AirDevice)null, err, "");
		}

		public void OnCallBack(AirMsgType t, object msg, AirDevice dev)
		{
			OnCallBack(t, msg, dev, string.Empty, null);
		}

		public void OnCallBack(AirMsgType t, object msg, AirDevice dev, string err, object value = null)
		{
			try
			{
				// Records the last message type on the device before the UI sees it, so handlers
				// can read dev.LastMsgType.
				if (dev != null)
				{
					dev.LastMsgType = t;
				}
				CallBack?.Invoke(this, new AirEventArgs(t, msg, dev, err) { Value = value });
			}
			catch (Exception ex)
			{
				Log.Warning(ex, "AirSocket.OnCallBack");
			}
		}

		public void ShowAlert(object alert)
		{
			OnCallBack(AirMsgType.NewAlert, alert);
		}

		public void OnCallbackForJTokenKnockout()
		{
			// Each knockout-style callback runs only while logged in. Setting Knockout ends that
			// state, so only the first callback of a session fires.
			if (!IsConnected)
			{
				return;
			}
			this.Knockout = true;
			OnCallBack(AirMsgType.KnockoutByJToken);
		}

		public void OnCallbackForSwitchAccount()
		{
			// Unlike the knockout callbacks, the login state is kept; only the push link is
			// stopped as NotConnected.
			if (!IsConnected)
			{
				return;
			}
			StopPushListen(true);
			OnCallBack(AirMsgType.SwitchAccount);
		}

		public void OnCallbackForKnockout()
		{
			if (!IsConnected)
			{
				return;
			}
			this.Knockout = true;
			OnCallBack(AirMsgType.Knockout);
		}

		public void OnCallbackForDeleteAccount()
		{
			if (!IsConnected)
			{
				return;
			}
			this.Knockout = true;
			OnCallBack(AirMsgType.DeleteAccount);
		}

		public void OnCallbackForPwdChanged()
		{
			if (!IsConnected)
			{
				return;
			}
			this.Knockout = true;
			OnCallBack(AirMsgType.PwdChange);
		}

		public void OnCallbackForViolationsAccount()
		{
			if (!IsConnected)
			{
				return;
			}
			this.Knockout = true;
			OnCallBack(AirMsgType.ViolationsAccount);
		}

		public void OnCallbackForUnbind()
		{
			if (!IsConnected)
			{
				return;
			}
			this.Knockout = true;
			OnCallBack(AirMsgType.Unbind);
		}
		#endregion Callback

		#region Login / Logout
		private void sendLogout()
		{
			// Tells screen-share viewers this source is leaving. The share client is notified when
			// its pipe is alive and sharing, and each cast-playing device is notified through the
			// cast client's pipe. Failures are only logged.
			try
			{
				if (ShareClicent != null && ShareClicent.PipeWebSocket.IsAlive && ShareClicent.IsShareCast)
				{
					ShareClicent.PipeWebSocket.SendRemoteSupportBroadcast(BroadcastEnum.SourceLogout, "", "sendLogout");
				}
			}
			catch (Exception ex)
			{
				Log.Warning(ex, "sendLogout");
			}
			try
			{
				if (CastClient != null && CastClient.PipeWebSocket.IsAlive)
				{
					foreach (var dev in CastDevices)
					{
						if (dev.IsCastPlay)
						{
							CastClient.PipeWebSocket.SendRemoteSupportBroadcast(BroadcastEnum.SourceLogout, dev.RS_Key, "sendLogout");
						}
					}
				}
			}
			catch (Exception ex)
			{
				Log.Warning(ex, "sendLogout");
			}
		}

		public void Logout(bool closeWindow = true, bool clearToken = true, bool whenTerminate = false)
		{
			try
			{
				// Order matters: viewers are told first, while the pipes still work. The push link
				// is then stopped and the login thread aborted, so neither can revive the session.
				// Pending reply waits are cleared, and the user is replaced last.
				sendLogout();
				if (closeWindow)
				{
					AppDelegate.Shares.CloseCastMainWindow();
				}
				StopPushListen(true);
				doAbortLoginThread();
				try
				{
					lock (mTimeoutControllers)
					{
						if (mRemoteMessages != null)
						{
							mRemoteMessages.Clear();
						}
						if (mTimeoutControllers != null)
						{
							mTimeoutControllers.Clear();
						}
					}
				}
				catch (Exception ex)
				{
					Log.Warning(ex, "AirSocket.Logout.StopAirFileServer");
				}
				if (clearToken)
				{
					AirConfig.Shares.MainToken.Clear();
					AirConfig.Shares.SaveSetting(false);
				}
				User = AirUser.Empty();
				if (!whenTerminate)
				{
					OnCallBack(AirMsgType.RefreshUserInfo, "Logout");
				}
			}
			catch (Exception ex)
			{
				Log.Warning(ex, "AirSocket.Logout");
			}
			finally
			{
				// Runs even on failure, so the instance never stays Connected after a logout.
				PushConnectState = AirPushConnectState.NotConnected;
				if (SocketState == GarroVikStateEnum.Connected)
				{
					SocketState = GarroVikStateEnum.None;
				}
			}
		}

		private void onLoginCallBack(AirMsgType t, object msg)
		{
			LoginCallBack?.Invoke(this, new AirEventArgs(t, msg, null, string.Empty));
		}

		private void onLoginCallBack(AirMsgType t)
		{
			LoginCallBack?.Invoke(this, new AirEventArgs(t, null, null, string.Empty));
		}

		/// <summary>
		/// Runs the login request and turns its result into stats and a LoginCallBack event.
		/// Success stores the session token and device ID, sets User, marks the state Connected,
		/// and raises UserLoginSuccess.
		/// </summary>
		private void doLogin(string acct, string pwd, bool useToken)
		{
			try
			{
				ExecuteResult result = ExecuteResult.Empty;
				JsonObject dict = null;
				int errCode = 0;
				string serverRet = string.Empty;
				string errText = string.Empty;
				SocketState = GarroVikStateEnum.None;
				_swLogin = new AirWatch("doLogin");
				_swLogin.Start();
				if (useToken)
				{
					result = AirHelper.AutoLogin(acct, pwd);
				}
				else
				{
					result = AirHelper.Login(acct, pwd);
				}
				_swLogin.Finish();
				Log.Debug("doLogin -> Total(Second）:" + _swLogin.ElapsedMilliseconds);
				if (result.Value != null)
				{
					dict = result.Value as JsonObject;
				}
				if (result.IsOk)
				{
					if (dict == null)
					{
						Log.Information("AirSocket->doLogin -> dict is null");
						sendLoginStat(null, 0.ToString(), AirErrorCode.Signin, errText, serverRet, false);
						// errCode is still 0 on this path, so the reported code is -1100000. In
						// general a positive 12 becomes -1100012 and a negative -8 becomes
						// -1100008.
						onLoginCallBack(AirMsgType.UserLoginFailed, -1100000 + (errCode > 0 ? -errCode : errCode));
						return;
					}
					serverRet = JsonParser.SaveString(dict);
					AirSignIn signIn = AirSignIn.Convert(dict);
					if (signIn == null)
					{
						Log.Information("AirSocket->doLogin -> signIn is null");
						onLoginCallBack(AirMsgType.UserLoginCanNotAnalysisData);
						sendLoginStat(null, 0.ToString(), (AirErrorCode)(-1100000 + (errCode > 0 ? -errCode : errCode)), errText, serverRet, false);
						return;
					}
					if (signIn.User == null)
					{
						onLoginCallBack(AirMsgType.UserLoginFailed);
						return;
					}
					// The server's account must match the account typed in (trimmed,
					// case-insensitive). Otherwise the login is rejected before any session data
					// is stored.
					if (signIn.User.Account.IsEmpty() || string.Compare(signIn.User.Account.Trim(), mAcct.Trim(), true) != 0)
					{
						errText = Encoding.ASCII.GetString(AirHelper.GetLoginReq(mAcct, string.Empty));
						sendLoginStat(signIn.User, 0.ToString(), AirErrorCode.UserAccountDoesNotMatch, errText, serverRet, false);
						onLoginCallBack(AirMsgType.UserAccountDoesNotMatch);
						return;
					}
					mSessionToken = signIn.User.SessionToken ?? "";
					mDeviceID = signIn.User.DeviceID ?? "";
					// An empty session token is reported through setPushFail. SocketState stays
					// None, and no success callback is raised.
					if (mSessionToken.IsEmpty())
					{
						Log.Information("AirSocket->doLogin -> Session is null");
						setPushFail(AirErrorCode.GetSession, errText, mSessionToken);
						return;
					}
					sendLoginStat(signIn.User, 1.ToString(), AirErrorCode.Success, "", "", false);
					User = signIn.User;
					SocketState = GarroVikStateEnum.Connected;
					onLoginCallBack(AirMsgType.UserLoginSuccess);
				}
				else
				{
					errCode = result.ReturnCode;
					errText = result.Message;
					if (dict != null && dict.ContainsKey("msg"))
					{
						errText = dict.GetString("msg");
					}
					Log.Information("AirSocket->doLogin -> ErrCode = {0}, ErrText = {1}", errCode, errText);
					// -2 and -3 are recorded as wrong user or password. Every other failure is
					// recorded as a generic sign-in error.
					if (errCode == -2 || errCode == -3)
					{
						sendLoginStat(null, 0.ToString(), AirErrorCode.UserNameOrPwdError, errText, string.Empty, false);
					}
					else
					{
						sendLoginStat(null, 0.ToString(), AirErrorCode.Signin, errText, string.Empty, false);
					}
					switch (errCode)
					{
						case -1:
							onLoginCallBack(AirMsgType.UserLoginFailed);
							break;
						case -2:
							onLoginCallBack(AirMsgType.UserLoginAccountDoesnotExist);
							break;
						case -3:
							onLoginCallBack(AirMsgType.UserLoginPasswordIsNotCorrect);
							break;
						case -4:
						case 40001:
						case 40002:
							onLoginCallBack(AirMsgType.UserLoginTokenInvalid);
							break;
						case -5:
							onLoginCallBack(AirMsgType.UserLoginFailedCountNimiety);
							break;
						case -6:
							onLoginCallBack(AirMsgType.UserLoginMaintenance, errText);
							break;
						case -7:
							onLoginCallBack(AirMsgType.UserLoginVersionIsLow, errText);
							break;
						default:
							// Unmapped codes become a derived error code when the network is up
							// and a network-invalid message when it is down.
							if (SCNetworkReachability.Shares.NetworkIsConnected)
							{
								onLoginCallBack(AirMsgType.UserLoginReturnErrorCode, (AirErrorCode)(-1100000 + (errCode > 0 ? -errCode : errCode)));
							}
							else
							{
								onLoginCallBack(AirMsgType.UserLoginNetworkInvalid, errText);
							}
							break;
					}
				}
			}
			catch (ThreadAbortException)
			{
			}
			catch (Exception ex)
			{
				sendLoginStat(null, 0.ToString(), AirErrorCode.SignInOtherException, ex.ToString(), string.Empty, false);
				onLoginCallBack(AirMsgType.UserLoginReturnErrorCode, -1120002);
				Log.Warning(ex, "ThreadLogin");
			}
		}

		public bool RefreshJToken(bool refreshToke = false)
		{
			bool blnResult = false;
			// Returns true without a request when the last refresh was at most 30 seconds ago,
			// unless forced. Inside the lock, a token issued at most 20 seconds ago also counts as
			// fresh, so concurrent callers make one request.
			TokenInfo token = AirConfig.Shares.MainToken;
			if (!refreshToke && DateTimeHelper.CurrentUnixSeconds - token.LastRefreshTime <= 30)
			{
				return true;
			}
			lock (_refreshJTokenLocker)
			{
				if (DateTimeHelper.CurrentUnixSeconds - AirConfig.Shares.MainToken.LastTokenTime <= 20)
				{
					return true;
				}
				// The attempt time is stamped before the request, so a failing server is not
				// hammered by every caller.
				token.LastRefreshTime = DateTimeHelper.CurrentUnixSeconds;
				var url = string.Format(AirSetting.UrlOfRefreshToken, token.RefreshToken, DeviceID, AirHelper.Device_Type);
				ExecuteResult result = WebHelper.Shares.GetStringWithoutTry(url);
				if (result.NoError)
				{
					var strResult = result.ToString();
					if (!strResult.IsEmpty())
					{
						JsonObject root = JsonParser.ParseString(strResult);
						if (root.ContainsKey("code"))
						{
							int code = root.GetInt("code");
							if (code == 1)
							{
								JsonObject data = root.GetObject("data");
								if (data != null)
								{
									token.Parse(data);
									AirConfig.Shares.SaveSetting(false);
									blnResult = true;
								}
							}
							else if (code == 40003 || code == 40004)
							{
								OnCallbackForJTokenKnockout();
							}
						}
					}
				}
			}
			return blnResult;
		}

		public void Login(string acct, string pwd, bool useToken, bool useThread = true)
		{
			// Stores the credentials for doLogin's account check. The threaded form returns at
			// once and ignores the call when a login thread is still alive.
			mAcct = acct;
			mPwd = pwd;
			if (useThread)
			{
				if (ThreadManager.Shares.IsAlive(_cntLoginkey))
				{
					return;
				}
				ThreadManager.Shares.Add(_cntLoginkey, delegate { doLogin(acct, pwd, useToken); }, null);
				return;
			}
			doLogin(acct, pwd, useToken);
		}

		private void doAbortLoginThread()
		{
			ThreadManager.Shares.Abort(_cntLoginkey, "");
		}
		#endregion Login / Logout

		#region CanGetTrial
		/// <summary>
		/// 免登陆获取trial
		/// </summary>
		/// <returns></returns>
		public int LocalCanGetTrial()
		{
			// Trial check without login. It returns the offered trial days when none was taken, 0
			// when one was taken or data is missing, and -1 when the request fails.
			int intTrialDays = 0;
			var jsObj = new JObject();
			jsObj.Add("account_id", "");
			jsObj.Add("unique_id", Common.Unique_ID);
			jsObj.Add(_cntPCType, Common.GetMacAddress());
			jsObj.Add("lang", AirConfig.Shares.CurrentUILanguage);

			Log.Debug("LocalCanGetTrial->{0}", jsObj.ToString(Formatting.None));
			string encString = AirHelper.GetEncryptString(jsObj.ToString(Formatting.None), Common.Get_Persion_Key);
			string url = string.Format(AirSetting.UrlCanTrial, encString);
			ExecuteResult exResult = WebHelper.Shares.GetString(url);
			if (exResult.Code == 1)
			{
				var resultstr = exResult.ToString();
				Log.Debug("LocalCanGetTrial->resultstr={0}", resultstr);
				if (resultstr.IsNotEmpty())
				{
					JsonObject root = JsonParser.ParseString(resultstr);
					if (root != null && root.GetInt("code") == 1)
					{
						JsonObject dict = root.GetObject("data");
						if (dict != null)
						{
							if (dict.GetInt("is_had_trial") == 0)
							{
								intTrialDays = dict.GetInt("trial_days");
							}
						}
					}
				}
			}
			else
			{
				intTrialDays = -1;
			}
			return intTrialDays;
		}

		/// <summary>
		/// 登陆获取免费试用
		/// </summary>
		/// <returns></returns>
		public int GetApplyTrial()
		{
			// Applies for a trial. It returns the server's code or -1, and when the reply carries
			// data the current user is updated from it.
			int returnCode = -1;
			var postData = new JObject();
			postData.Add("account_id", User?.AccountId ?? SeldeVia.Common.Unique_ID);
			postData.Add("unique_id", SeldeVia.Common.Unique_ID);
			postData.Add(_cntPCType, Common.GetMacAddress());
			postData.Add("from_type", 929);

			byte[] sendData = AirHelper.GetEncryptArrayForParamQ(postData.ToString(Formatting.None), Common.Get_Persion_Key);

			ExecuteResult exResult = WebHelper.Shares.PostData(AirSetting.UrlApplyTrial, sendData, 20, 1, true);
			if (exResult.Code == 1)
			{
				var deStr = AirHelper.GetDecryptString(exResult.ToString(), Common.Get_Persion_Key);
				if (deStr.IsNotEmpty())
				{
					JsonObject jsonObject = JsonParser.ParseString(deStr);
					if (jsonObject != null)
					{
						returnCode = jsonObject.GetInt("code");
						var userObject = jsonObject.GetObject("data");
						if (userObject != null)
						{
							User?.UpdateUserInfo(userObject, false);
						}
					}
				}
			}
			return returnCode;
		}
		#endregion

		#region Get Or Set Share Code
		public AirDevice ShareDesktop(string shareCode,long runTimestamp)
		{
			// Creates a throwaway device for viewing a share. It has a fresh GUID identity and
			// uses the share code as target, source and RS key until the server answers.
			AirDevice dev = new AirDevice(Common.NewGuid())
			{
				Name = Common.GetComputerName() + "-ShareDesktop",
				MqttKey = Common.NewGuid(),
				TargetID = shareCode,
				RS_Key = shareCode,
				SourceID = shareCode,
				CastType = CastTypeEnum.ShareDesktop
			};
			dev.MirrorObject.RunTimestamp = runTimestamp;
			// Started before the code check runs, whose answer makes the share Busy (AddCastDevice) to wait for the receiver.
			dev.MirrorObject.OnStart(AirFeatureTypeEnum.Share, runTimestamp);
			OnCallBack(AirMsgType.ShareDesktop_Start, dev, "", 0);

			// The code is checked on a background thread. Success fills the device and adds it
			// through startShareDesktop. Any other outcome raises ShareDesktop_Fail with the
			// server code, or 0 when no code was read.
			ThreadManager.Shares.Start("checkShareCode", delegate
			{
				JObject jsonObject = new JObject();
				jsonObject.Add("code", shareCode);
				jsonObject.Add("unique_id", Common.Unique_ID);
				jsonObject.Add("device_type", 64);
				jsonObject.Add("language", AirConfig.Shares.CurrentUILanguage);
				jsonObject.Add("country", User?.Country ?? "");
				jsonObject.Add("model", Common.GetMacModel());
				jsonObject.Add("manu", "Apple");
				jsonObject.Add("os", Common.GetMacOSName(Common.GetMacOSVersion(2)));
				jsonObject.Add("os_version", Common.GetMacOSVersion());
				jsonObject.Add("app_version", Common.GetSoftVersion());
				jsonObject.Add("usewifi", 1);
				jsonObject.Add("account_id", User?.AccountId ?? "");

				string encStr = AirHelper.GetEncryptString(jsonObject.ToString(Formatting.None), Common.Get_Persion_Key);
				var url = string.Format(AirSetting.UrlQueryShareCode, encStr);
				ExecuteResult exResult = WebHelper.Shares.GetString(url);
				int ret = 0;
				if (exResult.NoError)
				{
					string strETCode = exResult.ToString();
					string strDTCode = AirHelper.GetDecryptString(strETCode, Common.Get_Persion_Key);
					if (strDTCode.IsNotEmpty())
					{
						JsonObject rootNode = JsonParser.ParseString(strDTCode);
						if (rootNode != null)
						{
							ret = rootNode.GetInt("code");
							if (ret == 1)
							{
								ret = startShareDesktop(rootNode, dev) ? 1 : 0;
							}
						}
					}
				}
				if (ret != 1)
				{
					OnCallBack(AirMsgType.ShareDesktop_Fail, dev, "", ret);
				}
			});
			return dev;
		}

		/// <summary>
		/// Fills token, cast key and source ID from the reply and marks the device on. A pipe is
		/// built only when none is open and forward_url parses. It returns false otherwise, and the
		/// caller reports that as a failure.
		/// </summary>
		bool startShareDesktop(JsonObject dict, AirDevice dev)
		{
			bool blnResult = false;
			var data = dict.GetObject("data");
			if (data != null)
			{
				dev.ShareToken = data.GetString("token");
				dev.RS_Key = data.GetString("cast_key");
				dev.DeviceID = data.GetString("unique_id");
				dev.Status = AirDeviceStatus.DeviceOn;

				if (dev.PipeWebSocket.IsOpened == false)
				{
					var forwardUrl = data.GetObject("forward_url");
					if (forwardUrl != null)
					{
						dev.LBSData = AirLBSData.Convert(forwardUrl, true);
						if (dev.LBSData != null)
						{
							StringBuilder sbUser = new StringBuilder();
							// The node URL names this viewer and the source. The share code serves
							// as key, and the cast key as rs_key.
							sbUser.Append(dev.LBSData.WssUrl)
							.Append("/data?type=node")
							.AppendFormat("&unique_id={0}", Common.Unique_ID)
							.AppendFormat("&token={0}", dev.ShareToken)
							.AppendFormat("&heartbeat=1")
							.AppendFormat("&source_unique_id={0}", dev.DeviceID)
							.AppendFormat("&key={0}", dev.TargetID)
							.AppendFormat("&rs_key={0}", dev.RS_Key)
							.AppendFormat("&device_id={0}", dev.DeviceID);
							dev.LBSData.RealDataUrl = sbUser.ToString();

							AddCastDevice(dev);
							dev.PipeWebSocket.CreateDevicePipe("GetSharedCode",AirDeviceStatus.DeviceOn);
							blnResult = true;
						}
					}
				}
			}
			return blnResult;
		}

		/// <summary>
		/// 获取或更新分享码
		/// </summary>
		/// <param name="refresh"></param>
		public void RefreshShareCode(bool refresh = false, EventHandler eventHandler = null, string accountId = "")
		{
			// Reuses the Mac's share device when one exists. A forced refresh first closes its
			// pipe, so the new code gets a fresh connection.
			var devShare = this.CastClient;
			if (devShare == null)
			{
				devShare = new AirDevice(AirConfig.Shares.Unique_Device_ID)
				{
					Name = Common.GetComputerName(),
					MqttKey = Common.NewGuid()
				};
				this.CastClient = devShare;
			}
			else if (refresh)
			{
				devShare.PipeWebSocket.Close("RefreshShareCode", true, true);
			}
			ThreadManager.Shares.Start("getsharecode", delegate
			{
				JObject json = new JObject();
				json.Add("unique_id", devShare.DeviceID);
				json.Add("device_id", User?.DeviceID ?? devShare.DeviceID);
				json.Add("net_opts", "");
				json.Add("language", AirConfig.Shares.CurrentUILanguage);
				json.Add("model", "mac mini");
				json.Add("manu", "Apple");
				json.Add("device_type", AirHelper.Device_Type);
				json.Add("os", _cntPCType);
				json.Add("os_version", Common.GetMacOSVersion());
				json.Add("network", "2");
				// The refresh flag goes to the server, which lets it issue a new code instead of
				// returning the current one.
				json.Add("force_refresh", refresh);
				json.Add("app_version", SeldeVia.Common.GetSoftVersion());
				json.Add(_cntPCType, Common.GetMacAddress());
				json.Add("account_id", User?.AccountId ?? accountId);

				var jsonString = json.ToString(Formatting.None);
				Log.Debug("getsharecode->{0}",jsonString);
				string strEncryString = AirHelper.GetEncryptString(jsonString, SeldeVia.Common.Get_Persion_Key);
				string url = string.Format(AirSetting.UrlGetShareCode, strEncryString);
				ExecuteResult result = WebHelper.Shares.GetString(url);
				bool shareSetted = false;

				if (result.Code == 1)
				{
					string strEnCode = result.ToString();
					string strDeCode = AirHelper.GetDecryptString(strEnCode, SeldeVia.Common.Get_Persion_Key);
					if (strDeCode.IsNotEmpty())
					{
						JsonObject rootNode = JsonParser.ParseString(strDeCode);
						if (rootNode != null && rootNode.GetInt("code") == 1)
						{
							JsonObject dataNode = rootNode.GetObject("data");
							if (dataNode != null)
							{
								devShare.TargetID = dataNode.GetString("code");
								devShare.ShareToken = dataNode.GetString("token");
								shareSetted = true;
								if (devShare.PipeWebSocket.IsOpened == false)
								{
									var forwardUrl = dataNode.GetObject("forward_url");
									devShare.LBSData = AirLBSData.Convert(forwardUrl, true);
									if (devShare.LBSData != null)
									{
										// Older macOS versions get the ws URL instead of wss.
										string ws = SeldeVia.Common.IsLessMacOS10x08() ? devShare.LBSData.WsUrl : devShare.LBSData.WssUrl;
										devShare.LBSData.RealDataUrl = string.Format("{0}/data?unique_id={1}&token={2}&type=source&key={3}&device_type={4}",
											ws,
											devShare.DeviceID,
											devShare.ShareToken,
											devShare.TargetID,
											AirHelper.Device_Type);
									}

									devShare.LBSBitData = AirLBSBitData.Convert(forwardUrl, true);
									devShare.PipeWebSocket.CreateDevicePipe("getsharecode",AirDeviceStatus.DeviceOn);
								}

								// The caller's handler runs only after a code and token were
								// stored.
								if (eventHandler != null)
								{
									eventHandler(this, System.EventArgs.Empty);
								}
							}
						}
					}
					else
					{
						Log.Information("AirSocket.RefreshShareCode->GetDecryptString fail");
					}
				}
				else
				{
					Log.Information("AirSocket.RefreshShareCode fail->{0}, url: {1}", result.Code, url);
				}
				// Any failure is reported as RefreshQrCodeFail or GetQrCodeFail, depending on
				// whether a refresh was asked for.
				if (!shareSetted)
				{
					if(refresh)
					{
						OnCallBack(AirMsgType.RefreshQrCodeFail);
					}
					else {
						OnCallBack(AirMsgType.GetQrCodeFail);
					}
				}
			});
		}
		#endregion Get Or Set Share Code

		#region Send ClipboardBody
		/// <summary>
		/// Sends the clipboard body.
		/// </summary>
		/// <returns><c>true</c>, if clipboard body was sent, <c>false</c> otherwise.</returns>
		/// <param name="strContent">String content.</param>
		public bool SendClipboardToPhone(string strContent)
		{
			// Returns true when no user is signed in. Otherwise the clipboard goes to every device
			// of the account as an encrypted "clipboard" message, with the stored main JToken.
			if (mUser == null || mUser.IsEmpty) return true;
			bool blnResult = false;
			if (!blnResult)
			{
				var host = new JObject();
				long value = (long)DateTimeHelper.CurrentUnixMilliseconds;
				host.Add("pid", value);
				host.Add("uri", "/clipboard/");
				host.Add("content", strContent);
				host.Add("device_type", AirHelper.Device_Type);

				blnResult = pushToFriend(mUser?.AccountId ?? "", host, "clipboard", 0, AirConfig.Shares.MainToken.Token, "");
			}
			return blnResult;
		}
		#endregion

		#region GetToken
		public string GetToken()
		{
			string strToken = string.Empty;
			try
			{
				var key = DeviceID + mUser?.AccountId ?? "";
				var url = AirSetting.UrlGetToken;
				JObject json = new JObject();
				json.Add("account_id", mUser?.AccountId ?? "");
				json.Add("device_id", DeviceID);
				json.Add("logic_key", key.ToMD5());
				var encStr = AirHelper.GetEncryptString(json.ToString(Formatting.None), AirCommon.Get_New_Key);
				// Request and reply use the same key. The token is read from data.token only when
				// code is "1", and otherwise an empty string is returned.
				JsonObject result = JsonParser.ParseString(AirHelper.GetDecryptString(WebHelper.Shares.GetString(string.Format(url, encStr), mSessionToken).ToString(), AirCommon.Get_New_Key));
				if (result != null)
				{
					if (result.ContainsKey("code") && result["code"].ToString() == "1" && result.ContainsKey("data"))
					{
						strToken = result.GetObject("data").GetString("token");
					}
				}
			}
			catch (Exception ex)
			{
				Log.Warning(ex, "AirSocket.GetToken");
			}
			return strToken;
		}
		#endregion

		#region Get User Info
		/// <summary>
		/// Returns the raw server reply, or empty on any exception, which is swallowed without
		/// logging. The encrypted query is upper-cased before use.
		/// </summary>
		private string getUserInfo()
		{
			string result = string.Empty;
			try
			{
				if (User != null)
				{
					JObject json = new JObject();
					json.Add("account_id", User.AccountId);
					json.Add("device_type", GET_DEVICE_TYPE);

					var encryptstr = AirHelper.GetEncryptString(
						json.ToString(Formatting.None), AirCommon.Get_New_Key);

					var url = string.Format(AirSetting.UrlGetUserInfo, encryptstr.ToUpper());

					result = WebHelper.Shares.GetString(url, mSessionToken).ToString();
				}
			}
			catch { }
			return result;
		}

		private void refreshUserInfo(string strEncryUserInfo, string accountId)
		{

			// The body is decrypted and parsed. A "bind_phone" name means phone verification
			// finished, and the UI is told so. Otherwise the "info" object updates the current
			// user.
			if (strEncryUserInfo.IsEmpty())
			{
				return;
			}
			string strUserInfo = AirHelper.GetDecryptString(strEncryUserInfo);
			JsonObject dict = JsonParser.ParseString(strUserInfo);
			Log.Debug("refreshUserInfo->{0}", strUserInfo);
			if (dict != null)
			{
				if (dict.GetString("name").Compare("bind_phone"))
				{
					this.OnCallBack(AirMsgType.AlreadyPhoneVerify);
					return;
				}

				JsonObject dictInfo = dict.GetObject("info");
				if (dictInfo != null)
				{
					mUser?.UpdateUserInfo(dictInfo, false);
				}
			}

		}
		#endregion

		#region Code Related
		#region Event For UI
		/// <summary>
		/// LoginCallBack carries only login outcomes and CallBack everything else. TextCallback
		/// gets the TaskInfo as sender.
		/// </summary>
		public event EventHandler<AirEventArgs> LoginCallBack;
		public event EventHandler<AirEventArgs> CallBack;

		public event EventHandler TextCallback;
		#endregion

		#region HeartBeat
		/// <summary>
		/// Cleared by PostHeartBeat before a probe and set by recvPushMessage on any non-empty
		/// frame.
		/// </summary>
		bool mIsHeartBeatSuccess = false;

		public bool PostHeartBeat(int intTimeOutInSecond)
		{
			bool blnResult = false;
			// Sends "h", blocks for the given seconds, and returns whether any frame arrived
			// meanwhile. A frame arriving after the wait counts toward the next probe.
			mIsHeartBeatSuccess = false;
			try
			{
				_pushSocket?.Send("h");
				Utility.WaitSeconds(intTimeOutInSecond, "PostHeartBeat");

				blnResult = mIsHeartBeatSuccess;
				mIsHeartBeatSuccess = false;
				Log.Information("AirSocket->PostHeartBeat -> result: {0}", blnResult);
			}
			catch (ThreadAbortException)
			{
				return blnResult;
			}
			catch (Exception ex)
			{
				Log.Warning(ex, "AirSocket.PostHeartBeat");
			}
			return blnResult;
		}
		#endregion

		public void OnTextCallBack(TaskInfo task)
		{
			if (TextCallback != null)
			{
				TextCallback(task, System.EventArgs.Empty);
			}
		}

		public int CheckPhoneVerify(string shareCode, bool isDebug)
		{
			// Returns the server's code, or -1 when the request fails or the reply does not parse.
			// The reply is parsed without decryption.
			int result = -1;
			string accountId = "0";
			JObject json = new JObject();
			json.Add("account_id", Shares.User?.AccountId ?? accountId);
			json.Add("share_code", shareCode);

			byte[] szDic = AirHelper.GetEncryptArrayForParamQ(json.ToString(Formatting.None), AirCommon.Get_New_Key);

			ExecuteResult exResult = WebHelper.Shares.PostData(AirSetting.UrlShareCodeCheck, szDic, 20, 1, true);
			if (exResult.NoError)
			{

				JsonObject jsonObject = JsonParser.ParseString(exResult.ToString());
				if (jsonObject != null)
				{
					result = jsonObject.GetInt("code");
				}
			}
			return result;
		}
		#endregion Code Related

		#region NotifyManage
		#region Click Reply
		public bool ClickReply(AirDevice dev, AirNotify notify, string strReplyMsg)
		{
			// Text fields are URL-encoded into the phone's quick-reply endpoint. The call blocks
			// until the phone answers or times out.
			string url = string.Format(AirPhoneInterface.URL_NOTIFY_QUICK_REPLY,
									   notify.ApkID,
									   notify.MsgID,
									   WebHelper.Shares.UrlEncode(strReplyMsg),
									   WebHelper.Shares.UrlEncode(notify.Title),
									   WebHelper.Shares.UrlEncode(notify.ChatId),
									   WebHelper.Shares.UrlEncode(notify.SbnKey));
			return doCommandWithReturn(dev, url);
		}

		public void ClickReplyThread(AirDevice dev, AirNotify notify, string strReplyMsg)
		{
			// Runs ClickReply on a background thread and discards its result. The other *Thread
			// methods below work the same way.
			ThreadManager.Shares.Start("AirSocket.ClickReply", delegate
			{
				ClickReply(dev, notify, strReplyMsg);
			});
		}
		#endregion

		#region Click Action
		public bool ClickAction(AirDevice dev, AirNotify notify, string strAction)
		{
			return doCommandWithReturn(dev,
				string.Format(AirPhoneInterface.URL_NOTIFY_ACTION_SINGLE,
							  notify.ApkID, notify.MsgID, strAction));
		}

		public void ClickActionThread(AirDevice dev, AirNotify notify, string strAction)
		{
			ThreadManager.Shares.Start("AirSocket.ClickAction", delegate
			{
				ClickAction(dev, notify, strAction);
			});
		}

		#endregion

		#region Download App Icon
		public void DownloadAppIcon(AirNotify notify, string imgFile, EventHandler callBack)
		{
			string url = string.Empty;
			string strData = string.Empty;
			string apkid = string.Empty;
			try
			{
				// Two sources: a chat icon fetched from the phone as base64 when a chat ID and
				// icon hash exist, otherwise the app's store icon by package ID. The callback
				// fires in every case.
				if (!notify.ChatId.IsEmpty() && !notify.AppInfo.IconMd5.IsEmpty())
				{
					url = string.Format(AirPhoneInterface.URL_NOTIFY_GET_REPLY_ICON,
										WebHelper.Shares.UrlEncode(notify.ChatId));

					ExecuteResult resultEx = GetDataFromPhone(notify.Device, url);
					if (resultEx.Code == 0)
					{
						strData = resultEx.ToString();
						if (!strData.IsEmpty())
						{
							JsonObject objectValue = JsonParser.ParseString(strData);
							if (objectValue != null && objectValue.GetInt("result") == 1)
							{
								var content = objectValue.GetString("content");
								if (!content.IsEmpty() && content.Length > LAN_CONN_TIMEOUT)
								{
									NSData nsData = NSData.FromArray(System.Convert.FromBase64String(content));
									nsData.Save(imgFile, true);
								}
							}
						}
					}
					else
					{
						Log.Information("DownloadAppIcon.GetDataFromPhone->{0}", resultEx.Message);
					}
				}
				else if (!notify.ApkID.IsEmpty())
				{
					apkid = notify.ApkID;
					url = string.Format(AirSetting.UrlAppIcon, apkid, mUser?.Country ?? "");
					strData = WebHelper.Shares.GetString(url, mSessionToken).ToString();
					JsonObject root = JsonParser.ParseString(strData);
					if (root == null || root.ContainsKey("data") == false)
					{
						return;
					}
					JsonObject icons = JsonParser.ParseString(
										   root["data"].ToString());
					if (icons == null)
					{
						return;
					}
					string imageUrl = string.Empty;
					if (icons.ContainsKey("px68"))
					{
						imageUrl = icons["px68"].ToString();
					}
					if (!string.IsNullOrEmpty(imageUrl))
					{
						// A tick count is appended as an extra query value, so each download asks
						// for a fresh copy.
						if (imageUrl.IndexOf("?") >= 0)
						{
							imageUrl = imageUrl + "&" + DateTime.Now.Ticks;
						}
						else
						{
							imageUrl = imageUrl + "?" + DateTime.Now.Ticks;
						}

						WebHelper.Shares.DownloadFileForSync(imageUrl, imgFile);
					}
				}
			}
			catch (Exception ex)
			{
				Log.Warning(ex, "AirSocket.DownloadAppIcon");
			}
			finally
			{
				if (callBack != null)
				{
					callBack(this, System.EventArgs.Empty);
				}
			}
		}
		#endregion Download App Icon		

		#region Clear Notification

		#region Clear Single Notification
		public bool ClearSingleNotification(AirDevice dev, AirNotify notify)
		{
			return doCommandWithReturn(dev,
									   string.Format(AirPhoneInterface.URL_NOTIFY_CLEAR_SINGLE,
													 notify.ApkID, notify.MsgID, notify.ChatId, WebHelper.Shares.UrlEncode(notify.SbnKey)));
		}

		public void ClearSingleNotificationThread(AirDevice dev, AirNotify notify)
		{
			ThreadManager.Shares.Start("AirSocket.ClearSingleNotification", delegate
			{
				ClearSingleNotification(dev, notify);
			});
		}
		#endregion

		#endregion Clear Notification

		#region Click Notification

		#region Click Single Notification
		public bool OpenNotification(AirDevice dev, AirNotify notify)
		{
			return doCommandWithReturn(dev,
									   string.Format(AirPhoneInterface.URL_NOTIFY_CLICK_SINGLE,
													 notify.ApkID, notify.MsgID));
		}

		public void OpenNotificationThread(AirDevice dev, AirNotify notify)
		{
			ThreadManager.Shares.Start("AirSocket.OpenNotification", delegate
			{
				OpenNotification(dev, notify);
			});
		}
		#endregion

		#endregion Click Notification
		#endregion NotifyManage

		#region Custom Notify
		public void CreateCustomNotify(AirDevice device, string msg, string title)
		{

			// Builds an app-branded notify that later notifies may replace and passes it to the
			// UI. A given device becomes both target and sender name.
			AirNotify notifyCopyFile = new AirNotify
			{
				ApkID = AirHelper.GarroVikSku,
				Content = msg
			};

			notifyCopyFile.Identifier = notifyCopyFile.ApkID;
			notifyCopyFile.CanbeOverwritten = true;
			notifyCopyFile.Date = DateTime.Now;
			notifyCopyFile.Title = title;
			notifyCopyFile.AppInfo = new AppInfo
			{
				Name = Common.GetApplicationName()
			};

			if (device != null)
			{
				notifyCopyFile.Device = device;
				notifyCopyFile.From = device.Name;
			}

			notifyCopyFile.NotifyType = AirNotifyType.Custom;

			OnCallBack(AirMsgType.SocketNotify, notifyCopyFile, device);

		}
		#endregion Custom Notify

		#region For NotifyManage

		private bool doCommandWithReturn(AirDevice dev, string url)
		{
			// Success needs GetDataFromPhone's Code 0 and a reply whose "return" is "1". Anything
			// else is false.
			bool blnResult = false;
			try
			{
				ExecuteResult resultEx = GetDataFromPhone(dev, url);
				if (resultEx.Code == 0)
				{
					var strValue = resultEx.ToString();
					JsonObject jsonValue = JsonParser.ParseString(strValue);
					if (jsonValue != null)
					{
						blnResult = jsonValue.GetString("return").Compare("1");
					}
				}
				else
				{
					Log.Information("AirSocket.doCommandWithReturn.GetDataFromPhone->{0}", resultEx.Message);
				}
			}
			catch (Exception ex)
			{
				Log.Warning(ex, "AirSocket.doNotifyWithReturn");
			}
			return blnResult;
		}
		#endregion For NotifyManage

		#region GetDataFromPhone
		/// <summary>
		/// The convenience overloads fill in defaults and all end in the full GetDataFromPhone.
		/// </summary>
		public ExecuteResult GetDataFromPhone(AirDevice dev, string url)
		{
			return GetDataFromPhone(dev, url, LAN_DATA_TIMEOUT, WAN_DATA_TIMEOUT);
		}

		public ExecuteResult GetDataFromPhone(AirDevice dev, string url, bool canRetry)
		{

			return GetDataFromPhone(dev, url, LAN_DATA_TIMEOUT, WAN_DATA_TIMEOUT, canRetry);
		}

		public ExecuteResult GetDataFromPhone(AirDevice dev, string url, bool canRetry, bool ignoreVerify7bb)
		{

			return GetDataFromPhone(dev, url, LAN_DATA_TIMEOUT, WAN_DATA_TIMEOUT, canRetry, ignoreVerify7bb);
		}

		public ExecuteResult GetDataFromPhone(AirDevice dev, string url, bool canRetry, int lanTimeout, int wanTimeout)
		{
			// Non-positive timeouts are replaced with the defaults of 15 and 30 seconds.
			if (lanTimeout <= 0)
			{
				lanTimeout = LAN_DATA_TIMEOUT;
			}
			if (wanTimeout <= 0)
			{
				wanTimeout = WAN_DATA_TIMEOUT;
			}
			return GetDataFromPhone(dev, url, lanTimeout, wanTimeout, canRetry);
		}

		public ExecuteResult GetDataFromPhone(AirDevice dev, string url, string jsonParam,string wanUrl)
		{
			
			return GetDataFromPhone(dev, url, LAN_DATA_TIMEOUT, WAN_DATA_TIMEOUT, true, false, null, jsonParam, wanUrl);
		}

		public ExecuteResult GetDataFromPhone(AirDevice dev, string url, NameValueCollection postData)
		{
			return GetDataFromPhone(dev, url, LAN_DATA_TIMEOUT, WAN_DATA_TIMEOUT, true, false, postData);
		}

		/// <summary>
		/// 后端取得数据
		/// </summary>
		/// <param name="url"></param>
		/// <returns></returns>
		public ExecuteResult GetDataFromPhone(AirDevice dev, string url, int inLanTimeOut = LAN_DATA_TIMEOUT, int inWanTimeOut = WAN_DATA_TIMEOUT,
											  bool canRetry = true, bool ignoreVerify7bb = false, NameValueCollection postData = null,
											  string jsonParam = "",string wanUrl = "",bool allowLinkDevice = true)
		{
			// Sends a request to a phone and waits for the answer. In DeviceOhter state the phone
			// is called directly over HTTP; in DeviceOn state the request goes through its pipe
			// socket. Code 0 means success, 1 offline or token error, 4 timeout, 7 and 8 mapped
			// phone errors.
			ExecuteResult result = ExecuteResult.Empty;
			string strValue = string.Empty;
			try
			{
				var shoudLinkDev = false;
				do
				{
					if (!dev.IsAlive)
					{
						break;
					}
					// Allows one retry only. After a failed check shoudLinkDev is true, so
					// canRetry becomes false at the top of the next pass, and that pass is the
					// last.
					canRetry = canRetry && !shoudLinkDev;

					string url4Device = url;
					if (dev.Status == AirDeviceStatus.DeviceOhter)
					{
						// Direct LAN URL: the phone's IP and port plus the path, then the token,
						// des=1 and the E2EE state. The query separator depends on whether the
						// path already has "?".
						url4Device = string.Format("http://{0}:{1}{2}{3}7bb={4}&des=1&crypto={5}", dev.NetOption.IPAddress, dev.NetOption.Port, url, url4Device.Contains("?") ? "&" : "?", dev.Token7bb, dev.E2eeState);
						if (dev.EnableE2ee)
						{
							url4Device = AirHelper.GetEncryptE2eeForUri(dev, url4Device, true);
						}
						ExecuteResult szDic;
						if (postData != null)
						{
							byte[] data = WebEncode.CollectionToBytes(postData, dev);
							szDic = WebHelper.Shares.PostDataWithoutJToken(url4Device, data, inLanTimeOut);
						}
						else
						{
							szDic = WebHelper.Shares.GetStringWithoutJtoken(url4Device, inLanTimeOut, jsonParam.IsNotEmpty() ? jsonParam : "");
						}

						result.Code = szDic.Code;

						// The HTTP layer reports success as 1, and this method reports success as
						// 0, so the code is translated.
						if (szDic.Code == 1)
						{
							strValue = szDic.ToString();
							result.Code = 0;
						}
						else
						{
							result.Message = szDic.Message;
						}
					}
					else if (dev.Status == AirDeviceStatus.DeviceOn)
					{
						string pid = string.Empty;
						string url2Device = wanUrl.IsEmpty() ? url : wanUrl;
						url4Device = string.Format("{0}{1}7bb={2}&des=1&crypto={3}", url2Device, url2Device.Contains("?") ? "&" : "?", dev.Token7bb, dev.E2eeState);
						url4Device = WebHelper.Shares.AppendBasicInfoToUrl(url4Device, false, true);
						if (postData != null)
						{
							var url5 = string.Format("{0}&{1}", url4Device, WebEncode.CollectionToString(postData));
							pid = dev.CurrentPid;
							JObject jsonCmd = new JObject();
							if (dev.EnableE2ee)
							{
								url5 = AirHelper.GetEncryptE2eeForUri(dev, string.Format("http://127.0.0.1{0}", url5), false);
							}

							jsonCmd.Add("command", url5);

							JObject json = new JObject();
							json.Add("pid", pid);
							json.Add("from", "web");
							json.Add("to", "phone");
							json.Add("ptype", "request");
							json.Add("body", jsonCmd);
							string dictRoot = json.ToString(Formatting.None);
							dev.PipeWebSocket.Send(dictRoot);
						}
						else
						{
							if (dev.EnableE2ee)
							{
								url4Device = AirHelper.GetEncryptE2eeForUri(dev, string.Format("http://127.0.0.1{0}", url4Device), false);
							}
							SendCommand(dev, url4Device, out pid);
						}
						// The wait key is device ID plus pid, the same key a reply is stored
						// under. A reply that arrived before registration sets the event at once,
						// so it is not lost.
						string key = dev.DeviceID + pid;
						ManualResetEvent waiter = new ManualResetEvent(false);
						lock (mTimeoutControllers)
						{
							mTimeoutControllers[key] = waiter;
							if (mRemoteMessages.ContainsKey(key))
							{
								waiter.Set();
							}
						}
						// Waits for the WAN timeout in milliseconds. The waiter is removed either
						// way, so a late reply finds no event to set.
						if (waiter.WaitOne(inWanTimeOut * 1000, false))
						{
							lock (mTimeoutControllers)
							{
								if (mRemoteMessages.ContainsKey(key))
								{
									strValue = mRemoteMessages[key];
									mRemoteMessages.Remove(key);
								}
							}
						}
						lock (mTimeoutControllers)
						{
							mTimeoutControllers.Remove(key);
						}
					}
					//验证Token忽略
					if (ignoreVerify7bb)
					{
						break;
					}

					if (strValue.IsNotEmpty())
					{
						// Only a parsed reply whose "err" is exactly "forbidden" counts as a
						// rejected token. Other replies, even ones containing that word, are
						// accepted.
						if (strValue.IndexOf("\"forbidden\"", StringComparison.OrdinalIgnoreCase) == -1)
						{
							break;
						}
						JsonObject root = JsonParser.ParseString(strValue);
						if (root == null || root.ContainsKey("err") == false || root.GetString("err").Compare("forbidden") == false)
						{
							break;
						}
						// On a rejected token (or an empty reply below) the token is cleared and
						// the phone is pinged. An empty ping ends with Code 1; otherwise the
						// request is sent once more.
						dev.SetToken7bbEmpty("forbidden error");

						string retByPing = GetDataFromPhone(dev, AirPhoneInterface.URL_PING, false, true).ToString();
						if (retByPing.IsEmpty())
						{
							result.Code = 1;
							result.Message = GetDataFromPhoneResultEnum.TokenError.ToString();
							break;
						}
						canRetry = true;
					}
					else
					{
						dev.SetToken7bbEmpty("GetDataFromPhone");
						string retByPing = GetDataFromPhone(dev, AirPhoneInterface.URL_PING, false, true).ToString();
						if (retByPing.IsEmpty())
						{
							result.Code = 1;
							result.Message = GetDataFromPhoneResultEnum.PingError.ToString();
							break;
						}
						canRetry = true;
					}
					ignoreVerify7bb = true;
					shoudLinkDev = true;
				} while (canRetry);
			}
			catch (ThreadAbortException)
			{
			}
			catch (Exception ex)
			{
				Log.Warning(ex, "AirSocket.GetDataFromPhone");
			}

			// A missing token after the attempts marks the device off. Success is turned into Code
			// 1 with message "Offline" unless a message was already set.
			if (dev.Token7bb.IsEmpty())
			{
				dev.Status = AirDeviceStatus.DeviceOff;
				if (result.Code == 0)
				{
					result.Code = 1;
				}
				if (result.Message.IsEmpty())
				{
					result.Message = GetDataFromPhoneResultEnum.Offline.ToString();
				}
			}

			// An empty reply that is still marked successful is treated as a timeout, Code 4.
			if (strValue.IsEmpty() != false && result.Code == 0)
			{
				result.Code = 4;
				if (result.Message.IsEmpty())
				{
					result.Message = "Timeout";
				}
			}

			// Successful replies are decrypted for the device. A "result" of -4 becomes Code 7,
			// and -5 becomes Code 8 with the phone's message.
			if (result.Code == 0)
			{
				JsonObject tempValue = JsonParser.ParseString(strValue);
				if (tempValue != null)
				{
					string strDecryptJson = JSonHelper.GetJsonContent(strValue, dev) as string;
					if (strDecryptJson.IsNotEmpty())
					{
						if (strDecryptJson.IndexOf("result", StringComparison.OrdinalIgnoreCase) >= 0)
						{
							tempValue = JsonParser.ParseString(strDecryptJson);
							if (tempValue != null)
							{
								Log.Debug("GetDataFromPhone->{0} device: {1}", strDecryptJson, dev?.Name);
								if (tempValue.GetInt("result") == -4)
								{
									result.Code = 7;
								}
								else if (tempValue.GetInt("result") == -5)
								{
									result.Code = 8;
									result.Message = tempValue.GetString("msg");
								}
							}
						}
					}
				}
			}
			result.Value = strValue;

			return result;
		}
		#endregion GetDataFromPhone

		#region Living
		public AirDevice StartLiving(long runTimestamp)
		{
			// The live-broadcast device uses one fresh GUID as ID, MQTT key and target. It is
			// shown to the UI right away with value 1, before the server call.
			var uniqueId = SeldeVia.Common.NewGuid();
			var name = SeldeVia.Common.GetComputerName() + "-Live";
			var realID = uniqueId;
			AirDevice dev = new AirDevice(uniqueId)
			{
				Name = name,
				MqttKey = realID,
				CastType = CastTypeEnum.Living,
				TargetID = realID
			};
			dev.MirrorObject.RunTimestamp = runTimestamp;
			OnCallBack(AirMsgType.ShareDesktop_Start, dev, "", 1);

			// Fixed at 1, so the request body and reply stay unencrypted, and the query asks for
			// debug mode.
			int isdebug = 1;
			ThreadManager.Shares.Start("start", delegate
			{
				int ret = -1;
				JObject json = new JObject();
				json.Add("UniqueId", AirConfig.Shares.Unique_Device_ID);
				json.Add("DeviceType", AirHelper.Device_Type.ToInt32());
				json.Add("AccountId", this.User.AccountId.ToInt32());
				json.Add("UserName", this.User.NickName);
				json.Add("IsUsePassword", 0);
				var urlEvent = json.ToString(Formatting.None);
				if (isdebug == 0)
				{
					urlEvent = AirHelper.GetEncryptString(urlEvent, SeldeVia.Common.Get_Persion_Key);
				}
				string url = AirSetting.UrlCastLiveApi + string.Format("?debug={0}", isdebug);
				ExecuteResult exResult = WebHelper.Shares.PostData(url, urlEvent, 20, 1, "application/json");
				if (exResult.IsOk)
				{
					var strETCode = exResult.ToString();
					if (isdebug == 0)
					{
						strETCode = AirHelper.GetDecryptString(strETCode, SeldeVia.Common.Get_Persion_Key);
					}
					JsonObject rootNode = JsonParser.ParseString(strETCode);
					if (rootNode != null)
					{
						ret = rootNode.GetInt("Code");
						// Code 0 means success here. The signal server URL is used for every LBS
						// endpoint before the RTC link and pipe are created. Any other code, or a
						// failed request, raises ShareDesktop_Fail.
						if (ret == 0)
						{
							var dataNode = rootNode.GetObject("Data");
							if (dataNode != null)
							{
								string signalSvr = dataNode.GetString("SignalServerUrl");
								dev.Token7bb = dataNode.GetString("TokenId");
								dev.LBSData = new AirLBSData { RealDataUrl = signalSvr, WssUrl = signalSvr, WsUrl = signalSvr, Ws_Back_Url = signalSvr, Wss_Back_Url = signalSvr };
								AirRTCLiving.Shares.LinkLivingRTC(dev);
								dev.PipeWebSocket.CreateDevicePipe("StartLiving", AirDeviceStatus.DeviceOn);
							}
						}
					}
				}
				if (ret != 0)
				{
					OnCallBack(AirMsgType.ShareDesktop_Fail, dev, exResult.ToString(), ret);
				}
			});
			return dev;
		}
		#endregion
	}


}//endnamespace
