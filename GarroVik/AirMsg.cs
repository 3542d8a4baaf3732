/*
 * Turns parsed JSON replies into plain data holders: sign-in and sign-up results, push and
 * heartbeat timing settings, and two kinds of address-lookup results. It also defines a message
 * base and a key/text action pair. Each static Convert returns null for a null input; otherwise it
 * returns a new instance whose fields keep their defaults for every absent key. All converters
 * except AirPushConfig.Convert catch exceptions and log a warning, returning whatever was filled
 * in before the failure. AirSignIn nests an AirUser built from the reply's "data" object.
 */
using System;
using SeldeVia;
using Serilog;

namespace GarroVik
{
	public class AirSignIn
	{
		
		public string Code = string.Empty ;
		public string Msg = string.Empty ;
		public AirUser User = null ;

		#region static fun

		/// <summary>
		/// Values are read with ToString on the raw entry, so any JSON type becomes text. If a step
		/// throws after construction, the partly filled object is returned, not null.
		/// </summary>
		public static AirSignIn Convert(JsonObject dict)
		{
			AirSignIn signIn = null ;

			try {
				if( dict == null ) 
				{
					return signIn ;
				}
				signIn = new AirSignIn() ;
				if (dict.ContainsKey("code")) {
					signIn.Code = dict ["code"].ToString ();
				}
				if (dict.ContainsKey("msg")) {
					signIn.Msg = dict ["msg"].ToString ();
				}
				if (dict.ContainsKey("data")) {
					// The cast uses "as", so a "data" entry that is not an object passes null on
					// to AirUser.Convert.
					signIn.User = AirUser.Convert (dict["data"] as JsonObject );
				}

			} catch (Exception e) {
				Log.Warning( e , "AirSignIn.Convert" ) ;
			} 
			return signIn ;
		}
		#endregion
	}

	public class AirSignUp
	{
		

		public string Code = string.Empty;
		public string Msg = string.Empty;

		#region static fun

		/// <summary>
		/// Works like AirSignIn.Convert but keeps only "code" and "msg", with no user part.
		/// </summary>
		public static AirSignUp Convert(JsonObject dict)
		{
			AirSignUp signUp = null ;

			try {
				if( dict == null ) 
				{
					return signUp ;
				}
				signUp = new AirSignUp() ;
				if (dict.ContainsKey("code")) {
					signUp.Code = dict ["code"].ToString ();
				}
				if (dict.ContainsKey("msg")) {
					signUp.Msg = dict ["msg"].ToString ();
				}
			} catch (Exception e) {
				Log.Warning( e , "AirSignIn.Convert" ) ;
			} 
			return signUp ;
		}

		#endregion
	}

	public class AirPushConfig
	{
		/// <summary>
		/// These defaults stay in effect whenever Convert finds no key for a setting, or a zero for
		/// a setting that rejects zero.
		/// </summary>
		public int ActiveUser = 10;
		public int ConnectingTimeout = 30 ;
		public int CnnInterval = 10 ;
		public int CnnMax = 10 ;
		public int PingInterval = 300;
		public int PingFailTry = 5;
		public int PingFailTryInterval = 30 ;
		public int PingTimeout = 10;
		public int PingDeviceMax = 5 ;
		public int PingDeviceInterval = 60 ;
		public int PingDeviceOfflineExpire = 0 ;
		public int BatchRetryCount = 5;

		#region "static fun"

		/// <summary>
		/// Returns null unless the reply has a "body" key, and reads every setting from that nested
		/// object. There is no try/catch here, so any exception from the lookups reaches the
		/// caller.
		/// </summary>
		public static AirPushConfig Convert(JsonObject dict)
		{
			AirPushConfig ret = null ;


			if (dict != null && dict.ContainsKey ("body")) {

				int aInt = 0;
				JsonObject aDictBack = dict ["body"] as JsonObject;

				ret = new AirPushConfig ();

				if (aDictBack.ContainsKey ("active_users_threshold")) {
					ret.ActiveUser = aDictBack.GetInt ("active_users_threshold");
				}

				if (aDictBack.ContainsKey ("connecting_timeout")) {
					aInt = aDictBack.GetInt ("connecting_timeout");
					// Most settings treat 0 as "not given": a heartbeat_interval of 0 leaves
					// PingInterval at 300. By contrast, active_users_threshold, reconnect_max_num
					// and ping_device_expire take 0 as given, so a reconnect_max_num of 0 sets
					// CnnMax to 0.
					if (aInt != 0) {
						ret.ConnectingTimeout = aInt;
					}
				}
				if (aDictBack.ContainsKey ("reconnect_interval")) {

					aInt = aDictBack.GetInt ("reconnect_interval");
					if (aInt != 0) {
						ret.CnnInterval = aInt;
					}
				}
				if (aDictBack.ContainsKey ("reconnect_max_num")) {

					ret.CnnMax = aDictBack.GetInt ("reconnect_max_num");
				}
				if (aDictBack.ContainsKey ("heartbeat_interval")) {
					aInt = aDictBack.GetInt ("heartbeat_interval");
					if (aInt != 0) {
						ret.PingInterval = aInt;
					}
				}
				if (aDictBack.ContainsKey ("heartbeat_retry_num")) {
					aInt = aDictBack.GetInt ("heartbeat_retry_num");
					if (aInt != 0) {
						ret.PingFailTry = aInt;
					}
				}
				if (aDictBack.ContainsKey ("heartbeat_retry_interval")) {
					aInt = aDictBack.GetInt ("heartbeat_retry_interval");
					if (aInt != 0) {
						ret.PingFailTryInterval = aInt;
					}
				}
				if (aDictBack.ContainsKey ("heartbeat_timeout")) {
					aInt = aDictBack.GetInt ("heartbeat_timeout");
					if (aInt != 0) {
						ret.PingTimeout = aInt;
					}
				}

				if (aDictBack.ContainsKey ("ping_device_max_number")) {
					aInt = aDictBack.GetInt("ping_device_max_number");
					if (aInt != 0) {
						ret.PingDeviceMax = aInt;
					}
				}
				if (aDictBack.ContainsKey ("ping_device_interval")) {
					aInt = aDictBack.GetInt("ping_device_interval");
					if (aInt != 0) {
						ret.PingDeviceInterval = aInt;
					}
				}
				if (aDictBack.ContainsKey ("ping_device_expire")) {
					ret.PingDeviceOfflineExpire = aDictBack.GetInt("ping_device_expire");
				}
				if (aDictBack.ContainsKey ("push_reconnect_alert_count")) {
					aInt = aDictBack.GetInt("push_reconnect_alert_count");
					if (aInt != 0) {
						ret.BatchRetryCount = aInt;
					}
				}
			}
			return ret ;
		}
		#endregion
	}

	public class AirLBSData
	{
		public string Code = string.Empty ;
		public string Msg = string.Empty ;
		public string WebUrl = string.Empty ;
		public string WssUrl = string.Empty ;
		public string WsUrl = string.Empty ;
		public string RealDataUrl = string.Empty;
		public string Ws_Back_Url = string.Empty;
		public string Wss_Back_Url = string.Empty;
	

		#region  static fun

		/// <summary>
		/// isSOS selects between two reply layouts. The SOS layout supplies only "ws", "wss" and
		/// "https". The normal layout adds code, msg and explicit backup socket addresses.
		/// </summary>
		public static AirLBSData Convert(JsonObject dict, bool isSOS = false)
		{
			AirLBSData data = null ;
			try {
				if (dict == null) 
				{
					return data ;
				}
				data = new AirLBSData() ;

				if (isSOS) {
					if (dict.ContainsKey ("ws")) {
						data.WsUrl = dict.GetString ("ws");
					}
					if (dict.ContainsKey ("wss")) {
						data.WssUrl = dict.GetString ("wss");
					}
					if (dict.ContainsKey ("https")) {
						data.WebUrl = dict.GetString ("https");
					}

				} else {
					if (dict.ContainsKey ("code")) {
						data.Code = dict.GetString ("code");
					}
					if (dict.ContainsKey ("msg")) {
						data.Msg = dict.GetString ("msg");
					}
					if (dict.ContainsKey ("weburl")) {
						data.WebUrl = dict.GetString ("weburl");
					}
					if (dict.ContainsKey ("wssurl")) {
						data.WssUrl = dict.GetString ("wssurl");
					}
					if (dict.ContainsKey ("wsurl")) {
						data.WsUrl = dict.GetString ("wsurl");
					}

					if (dict.ContainsKey ("wsurl_bak")) {
						data.Ws_Back_Url = dict.GetString ("wsurl_bak");
					}
					if (dict.ContainsKey ("wssurl_bak")) {
						data.Wss_Back_Url = dict.GetString ("wssurl_bak");
					}
				}

				 

				// A backup address falls back to its primary when none was supplied, so in SOS
				// mode both backups always copy the primaries. For example, wsurl "a" with no
				// wsurl_bak gives Ws_Back_Url "a".
				if (data.Ws_Back_Url.IsEmpty ()) {
					data.Ws_Back_Url = data.WsUrl;
				}

				if (data.Wss_Back_Url.IsEmpty ()) {
					data.Wss_Back_Url = data.WssUrl;
				}

			} catch (Exception e) {
				Log.Warning (e, "AirLBSData.Convert");
			}
			return data;
		}
		#endregion

		/// <summary>
		/// Formats only the four socket addresses. Code, Msg, WebUrl and RealDataUrl are left out.
		/// </summary>
		public string ToString()
		{
			return string.Format ("WssUrl={0},WsUrl={1},Ws_Back_Url={2},Wss_Back_Url={3}", this.WssUrl, this.WsUrl, this.Ws_Back_Url, this.Wss_Back_Url);
		}
	}

	public class AirLBSBitData
	{
		public string Code = string.Empty ;
		public string Msg = string.Empty ;
		public string DsUrl = string.Empty ;
		public string DsPort = string.Empty ;
		public string BdsUrl = string.Empty ;
		public string WebUrl = string.Empty ;


		#region  "static fun"

		/// <summary>
		/// As in AirLBSData, isSos picks the key set. The SOS layout carries the data server as one
		/// "fhttps" value that is then split into host and port, while the normal layout gives
		/// "dsurl" and "dsport" separately.
		/// </summary>
		public static AirLBSBitData Convert(JsonObject dict, bool isSos = false)
		{
			AirLBSBitData data = null ;
			try {
				if (dict == null)
				{
					return data;
				}
				data = new AirLBSBitData ();


				if (isSos) {

					if (dict.ContainsKey ("https")) {
						data.WebUrl = dict ["https"].ToString ();
					}
					if (dict.ContainsKey ("fhttps")) {
						data.DsUrl = dict ["fhttps"].ToString ();
					}

					if (data.DsUrl.IsNotEmpty ()) {
						string aDsUrl = data.DsUrl;
						// The scheme prefix is matched without regard to case before the text is
						// split.
						if (aDsUrl.StartsWith ("http://", StringComparison.OrdinalIgnoreCase)) {
							aDsUrl = aDsUrl.TrimStart ("http://");
						} else if (aDsUrl.StartsWith ("https://", StringComparison.OrdinalIgnoreCase)) {
							aDsUrl = aDsUrl.TrimStart ("https://");
						}
						// The text is split on ':'. With at least two pieces, the first becomes
						// DsUrl and the second DsPort, and any further pieces are dropped. For
						// example, "host:9000" gives "host" and "9000". With no colon, DsUrl keeps
						// the full original value and DsPort stays empty.
						string[] aSplitAry = aDsUrl.Split (':');
						if (aSplitAry.Length > 1) {
							data.DsUrl = aSplitAry [0];
							data.DsPort = aSplitAry [1];
						}
					}

				} else {
					// Normal-layout values are copied as given, with no splitting or prefix
					// handling.
					if (dict.ContainsKey ("code")) {
						data.Code = dict ["code"].ToString ();
					}
					if (dict.ContainsKey ("msg")) {
						data.Msg = dict ["msg"].ToString ();
					}
					if (dict.ContainsKey ("weburl")) {
						data.WebUrl = dict ["weburl"].ToString ();
					}
					if (dict.ContainsKey ("dsurl")) {
						data.DsUrl = dict ["dsurl"].ToString ();
					}
					if (dict.ContainsKey ("bdsurl")) {
						data.BdsUrl = dict ["bdsurl"].ToString ();
					}
					if (dict.ContainsKey ("dsport")) {
						data.DsPort = dict ["dsport"].ToString ();
					}
				}
			} catch (Exception e) {
				Log.Warning (e, "AirLBSBitData.Convert");
			}
			return data;
		}
		#endregion
	}

	/// <summary>
	/// Common state for a message tied to a device. From and PType start as "-1", NeedInsertToDb
	/// starts true, and Date takes the local time at construction. The device passed to the
	/// constructor can later be replaced through the Device setter.
	/// </summary>
	public class AirMsgBase
	{
		private AirDevice mDevice ;
		public int PID;
		private string mFrom = "-1" ;
		private string mPType = "-1" ;
		private string mContent = "";
		private string mAccountID = "";
		public DateTime Date = DateTime.Now;
		private string mTag = "";
		private bool mNeedInsertToDb = true;

		public AirMsgBase(AirDevice dev)
		{
			mDevice = dev;
		}

		#region getter and setter

		public string Tag
		{
			set { mTag = value; }
			get { return mTag; }
		}

		public string AccountID
		{
			set { mAccountID = value; }
			get { return mAccountID; }
		}
		public string Content
		{
			set { mContent = value; }
			get { return mContent; }
		}
		public string From
		{
			set { mFrom = value; }
			get { return mFrom; }
		}

		public AirDevice Device
		{
			set
			{
				mDevice = value;
			}
			get
			{
				return mDevice;
			}
		}
		public string PType
		{
			set { mPType = value; }
			get { return mPType; }
		}
		public bool NeedInsertToDb
		{
			set { mNeedInsertToDb = value; }
			get { return mNeedInsertToDb; }
		}
		#endregion
	}

	/// <summary>
	/// Pairs a key with display text. The two-argument constructor sets FromPhone to false, and the
	/// three-argument one takes it from the caller.
	/// </summary>
	public class ActionObject {
		public string Key { get; set; }
		public string Text{ get; set; }
		public bool FromPhone{ get; set; }

		public ActionObject(string key, string text){
			this.Key = key;
			this.Text = text;
			this.FromPhone = false;
		}

		public ActionObject(string key, string text, bool fromPhone){
			this.Key = key;
			this.Text = text;
			this.FromPhone = fromPhone;
		}
	}

}
