/*
 * Models one incoming notification and builds it from a JSON payload. Convert is the main entry
 * point: it copies the common keys, then reads a second key set chosen by alertType ("ann" or
 * "alert"), and makes sure AppInfo is set. It gives the notice a fresh PID, which also becomes its
 * Identifier, and returns null when neither title nor content is present. ExtraLinkUrl is computed
 * on each read from LinkUrl and ExtraParas and pulls current user data from the shared AirSocket,
 * so its result changes with login state and time. AppInfo holds app metadata; its ToString writes
 * the same JSON keys that ConvertAppInfo reads.
 */
using System;
using AppKit;
using System.Collections.Generic;
using WebSocket4Net;
using SeldeVia;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Web;
using System.Xml;
using System.Collections.Specialized;
using Serilog;

namespace GarroVik
{
    public class AirNotify : IAirMsg
	{
        public string ApkID = String.Empty;
        public string Title = String.Empty;
        public string Content = String.Empty;
        public string Progress = String.Empty;
        public string MsgID = String.Empty;
        private string mSbnKey = String.Empty;
        private string _chatId = "";
        public string LinkUrl = String.Empty;
        public int DataState;
        public int TipCount;
        /// <summary>
        /// Audience filters set by Convert: login level, language, device type, channel and app
        /// version range.
        /// </summary>
        public int AlertLoginLevel;
        public string AlertLanguage = String.Empty;
        public string AlertDeviceType = String.Empty;
        public string AlertChannel = String.Empty;
        /// <summary>
        /// Entries describing extra query parameters that ExtraLinkUrl appends to LinkUrl; Convert
        /// sets it from link_extra_keys in ann payloads.
        /// </summary>
        public JsonArray ExtraParas;
        public int AlertAppVerStart;
        public int AlertAppVerEnd;
        public int AlertOpenType;
        public bool AlertOnlyBete;
        /// <summary>
        /// The action fields come from link_handler for ann payloads or from akey for alert
        /// payloads.
        /// </summary>
        private JsonObject mActionParams = null;
        private string mActionKey = String.Empty;
        private string mActionMethod = String.Empty;
        public bool ShowDeviceInfo = true;
        public bool CanbeOverwritten = true;
        public long CreatedTime;
        public long LastDisplayTime;
        public DateTime Date = DateTime.Now;
        public NSImage Icon;
        public bool IsSaving  = false;
        public bool HasDisplay = false;
        public bool State = false;
        private long mNID = 0;
        private string mIdentifier = "";
        /// <summary>
        /// PID, PIDSrc, From and PType default to "-1"; Convert replaces PID with a generated
        /// value.
        /// </summary>
        private string mPID = "-1";
        private string mPIDSrc = "-1";
        private string mFrom = "-1";
        private string mPType = "-1";
        private AirDevice mDevice = null;
        /// <summary>
        /// Starts with no AppInfo; Convert later replaces a null AppInfo with a default instance.
        /// </summary>
        public AirNotify()
        {
            this.AppInfo = null;
        }

        /// <summary>
        /// Sets the identity and display fields; all other fields keep their initializer defaults
        /// because this() runs first.
        /// </summary>
        public AirNotify(string apkId, string title, AppInfo appInfo, bool state):this()
        {
            this.ApkID = apkId;
            this.Title = title;
            this.State = state;
            this.AppInfo = appInfo;
        }

        public AirNotify(string apkId, string title, AppInfo appInfo, bool state, int dataState):
            this(apkId, title, appInfo, state)
        {
            this.DataState = dataState;
        }
        #region Properties
        /// <summary>
        /// Falls back to Title when there is no AppInfo or its Name is empty, so an AppInfo with
        /// Name "" and Title "Update" yields "Update".
        /// </summary>
        public string AppName {
            get{
                string appName = "";
                if (this.AppInfo != null)
                    appName = this.AppInfo.Name;

                if (appName.IsEmpty())
                    appName = this.Title;
                return appName;
            }
        }
        public bool AllowResizeWindow { get; set; } = false;

        public string SbnKey{
            get{ return this.mSbnKey;}
            set{ this.mSbnKey = value;}
        }
        public string ChatId {
            get
            {
                // A null passed to the setter reads back as an empty string, so callers never see
                // null here.
                if (this._chatId == null)
                    return "";
                return this._chatId;
            }
            set
            {
                this._chatId = value;
            }
        }

        /// <summary>
        /// Rebuilt on every read rather than stored, so the timestamp and user values inside it
        /// reflect the moment of the call.
        /// </summary>
        public String ExtraLinkUrl
        {
            get
            {
                // An empty LinkUrl returns "" at once, before any query building or basic-info
                // appending.
                if (LinkUrl.IsEmpty())
                    return "";

                string url = LinkUrl;
                // Substitutes the current URL language into the literal [language] placeholder
                // before the URL is parsed.
                url = url.Replace("[language]", AirConfig.Shares.LanguageOfUrl);

                if (ExtraParas != null)
                {
                    // UriBuilder splits off the existing query so that added parameters join it
                    // instead of replacing it.
                    var basicUri = new UriBuilder(url);
                    NameValueCollection parameters = HttpUtility.ParseQueryString(basicUri.Query);
                    foreach (var item in ExtraParas)
                    {
                        JsonObject itemProperty = item as JsonObject;
                        string paraKey = itemProperty.GetString("key");
                        string paraFormType = itemProperty.GetString("formType");
                        JsonArray paraIncludeKeys = itemProperty.GetArray("includeKeys");

                        // Each ExtraParas entry needs key, formType and includeKeys; an entry
                        // missing any of them adds nothing.
                        if (!paraKey.IsEmpty()
                            && !paraFormType.IsEmpty()
                            && paraIncludeKeys != null)
                        {
                            // encrypt packs all listed values into one JSON object and adds its
                            // encrypted text as a single parameter; e.g. includeKeys ["id","t"]
                            // gives {"id":MsgID,"t":now in ms} under paraKey.
                            if (paraFormType == "encrypt")
                            {
                                JsonObject tmpJSON = new JsonObject();
                                foreach (var type in paraIncludeKeys)
                                {
                                    string includeKey = (type as JsonString).Value;
                                    // Include keys outside the six cases are ignored.
                                    switch (includeKey)
                                    {
                                        case "account_id":
                                            // This continue moves to the next include key of the
                                            // foreach, so user fields are left out entirely while
                                            // no user is logged in.
                                            if (AirSocket.Shares.User == null)
                                                continue;
                                            
                                            // AccountId is held as a string but sent as a number
                                            // inside the encrypted object; text that is not a
                                            // valid long makes long.Parse throw out of the getter.
                                            tmpJSON.Add(includeKey, long.Parse(AirSocket.Shares.User.AccountId));
                                            break;
                                        case "device_id":
                                            if (AirSocket.Shares.User == null)
                                                continue;

                                            tmpJSON.Add(includeKey, AirSocket.Shares.User.DeviceID);
                                            break;
                                        case "t":
                                            tmpJSON.Add(includeKey, DateTimeHelper.ToUnixMilliseconds(DateTime.Now));
                                            break;
                                        case "mail":
                                            if (AirSocket.Shares.User == null)
                                                continue;

                                            tmpJSON.Add(includeKey, AirSocket.Shares.User.Account);
                                            break;
                                        case "nickname":
                                            if (AirSocket.Shares.User == null)
                                                continue;

                                            tmpJSON.Add(includeKey, AirSocket.Shares.User.NickName);
                                            break;
                                        case "id":
                                            tmpJSON.Add(includeKey, this.MsgID);
                                            break;
                                    }
                                }

                                // Added even when tmpJSON stayed empty, e.g. when every listed key
                                // needs a user and none is logged in.
                                parameters.Add(paraKey, AirHelper.GetEncryptString(JsonParser.SaveString(tmpJSON)));
                            }
                            else
                            {
                                // Any other formType sends one plain value: each matching include
                                // key overwrites appendValue, so the last one wins; e.g.
                                // ["id","t"] sends only the timestamp.
                                object appendValue = null;
                                foreach (var type in paraIncludeKeys)
                                {
                                    string includeKey = (type as JsonString).Value;
                                    switch (includeKey)
                                    {
                                        case "account_id":
                                            if (AirSocket.Shares.User == null)
                                                continue;
                                            appendValue = AirSocket.Shares.User.AccountId;
                                            break;
                                        case "device_id":
                                            if (AirSocket.Shares.User == null)
                                                continue;
                                            appendValue = AirSocket.Shares.User.DeviceID;
                                            break;
                                        case "t":
                                            appendValue = DateTimeHelper.ToUnixMilliseconds(DateTime.Now);
                                            break;
                                        case "mail":
                                            if (AirSocket.Shares.User == null)
                                                continue;
                                            appendValue = AirSocket.Shares.User.Account;
                                            break;
                                        case "nickname":
                                            if (AirSocket.Shares.User == null)
                                                continue;
                                            appendValue = AirSocket.Shares.User.NickName;
                                            break;
                                        case "id":
                                            appendValue = this.MsgID;
                                            break;
                                    }
                                }

                                // Nothing is added when no include key produced a value.
                                if (appendValue != null)
                                    parameters.Add(paraKey, appendValue.ToString());
                            }
                        }
                    }
                    // Writing the collection back as Query re-encodes all parameters, old and new.
                    basicUri.Query = parameters.ToString();
                    url = basicUri.ToString();
                }

                // Basic client info is appended last, whether or not ExtraParas was set.
                return WebHelper.Shares.AppendBasicInfoToUrl(url, true, true);
            }
        }
        public string ActionKey{
            get{ return this.mActionKey;}
            set{ this.mActionKey = value;}
        }
        public string ActionMethod{
            get{ return this.mActionMethod;}
            set{ this.mActionMethod = value;}
        }
        public JsonObject ActionParams{
            get{ return this.mActionParams;}
            set{ this.mActionParams = value;}
        }
        public AirNotifyType NotifyType {
            get;
            set;
        }
        /// <summary>
        /// True for Alert, FriendAdd and FriendResult; every other NotifyType counts as non-system.
        /// </summary>
        public bool IsSystemNotication
        {
            get {
                return this.NotifyType == AirNotifyType.Alert
                    || this.NotifyType == AirNotifyType.FriendAdd
                    || this.NotifyType == AirNotifyType.FriendResult;
            }
        }
        public bool IgnoreAutoClose {
            get;
            set;
        }

        public AppInfo AppInfo{get; set;}

        public long NID{
            get{ return this.mNID;}
            set{ this.mNID = value;}
        }
        public string Identifier {
            get{ return this.mIdentifier;}
            set{ this.mIdentifier = value;}
        }
        public string PID{
            get{ return this.mPID;}
            set{ this.mPID = value;}
        }
        public string PIDSrc{
            get{ return this.mPIDSrc;}
            set{ this.mPIDSrc = value;}
        }
        public string From{
            get{ return this.mFrom;}
            set{ this.mFrom = value;}
        }
        public AirDevice Device {
            get { return mDevice; }
            set{ mDevice = value; }
        }
        public string PType {
            get{ return this.mPType;}
            set{ this.mPType = value;}
        }
        public bool IsReply{get; set;}
		public bool IsUnread { get; set; }
        private List<ActionObject> mAction;
        public Action Action;
        /// <summary>
        /// Created on first read, so callers such as Convert can Add to it without a null check;
        /// setting null makes the next read create a new empty list.
        /// </summary>
        public List<ActionObject> Actions{
            get{
                if(this.mAction == null)
                    this.mAction = new List<ActionObject>();

                return this.mAction;
            } 
            set{ 
                this.mAction = value;
            }
        }
        private bool mIsCollect = false;
        public bool IsCollect
        {
            get
            {
                return this.mIsCollect;
            }
            set
            {
                this.mIsCollect = value;
            }
        }
        /// <summary>
        /// Starts true; Convert only ANDs the payload's is_save into it, so a payload can turn
        /// saving off but never back on.
        /// </summary>
        private bool mNeedInsertToDb = true;
        public bool NeedInsertToDb
        {
            get
            {
                return this.mNeedInsertToDb;
            }
            set
            {
                this.mNeedInsertToDb = value;
            }
        }
        public bool NotShowAgain { get; set; }

        #endregion
        /// <summary>
        /// Missing keys keep the defaults from the AppInfo constructor; a null or empty string
        /// leaves the current AppInfo untouched.
        /// </summary>
        public void ConvertAppInfo(string appInfo)
        {
            string appInfoString = appInfo;
            if(!string.IsNullOrEmpty(appInfoString))
            {
                AppInfo appInfoTmp = new AppInfo();
                JsonObject appInfoJson = JsonParser.ParseJson(appInfoString) as JsonObject;
                if(appInfoJson.ContainsKey("name"))
                {
                    appInfoTmp.Name = appInfoJson.GetString("name");
                }
                if(appInfoJson.ContainsKey("date"))
                {
                    // date is read as epoch milliseconds, matching what AppInfo.ToString writes.
                    appInfoTmp.Date = DateTimeHelper.ToLocaltimeFromMilliseconds((appInfoJson["date"] as JsonNumber).Value);
                }
                if(appInfoJson.ContainsKey("size"))
                {
                    appInfoTmp.Size = appInfoJson.GetString("size");
                }
                if(appInfoJson.ContainsKey("ver"))
                {
                    appInfoTmp.Ver = appInfoJson.GetString("ver");
                }
                if(appInfoJson.ContainsKey("iconmd5"))
                {
                    appInfoTmp.IconMd5 = appInfoJson.GetString("iconmd5");
                }
                this.AppInfo = appInfoTmp;
            }
        }

        /// <summary>
        /// dict is the notice payload. airSocket supplies the user for ann link placeholders, while
        /// the alert branch reads AirSocket.Shares instead. Any exception is logged and whatever
        /// notify holds at that moment is returned, so a payload that fails midway can yield a
        /// partly filled object rather than null.
        /// </summary>
        public static AirNotify Convert(AirSocket airSocket, JsonObject dict, string alertType = "")
        {
            AirNotify notify = null;
            try
            {
                if (dict == null)
                    return null;

                notify = new AirNotify();
                // Every converted notice gets a new PID; it is copied into Identifier near the
                // end.
                notify.PID = AirCommon.CreatePid();
                // CreatedTime is the local conversion time and does not depend on the payload's
                // time key.
                notify.CreatedTime = DateTimeHelper.CurrentUnixMilliseconds;
                if (dict.ContainsKey("nid"))
                {
                    notify.NID = dict.GetLong("nid");
                }
                if (dict.ContainsKey("apkid"))
                {
                    notify.ApkID = dict.GetString("apkid");
                }
                if (dict.ContainsKey("id"))
                {
                    notify.MsgID = dict.GetString("id");
                }

                if (dict.ContainsKey("title"))
                {
                    notify.Title = dict.GetString("title");
                }
                
                if(dict.ContainsKey("quick_reply"))
                {
                    notify.IsReply = dict.GetBool("quick_reply");
                }

                if (dict.ContainsKey("chatid"))
                {
                    notify.ChatId = dict.GetString("chatid");
                }
                
                if (dict.ContainsKey("sbn_key"))
                {
                    notify.SbnKey = dict.GetString("sbn_key");     
                }

                if (dict.ContainsKey("link_url"))
                {
                    notify.LinkUrl = ((dict["link_url"]) as JsonString).Value;     
                }

                if (dict.ContainsKey("login_level"))
                {
                    notify.AlertLoginLevel = dict.GetInt("login_level");
                }

                // Content is always empty at this point on a fresh object, so summary fills it; a
                // content key read later overwrites it.
                if (dict.ContainsKey("summary") && string.IsNullOrEmpty(notify.Content))
                {
                    notify.Content = ((dict["summary"]) as JsonString).Value;
                }

                // alertType selects which extra key set is read; any value other than ann or alert
                // reads only the common keys.
                if (alertType.Compare("ann"))
                {
                    #region Ann
                    if (dict.ContainsKey("is_auto_close"))
                    {
                        // In ann payloads the flag is a boolean and is inverted: is_auto_close
                        // false means the notice ignores auto-close.
                        notify.IgnoreAutoClose = !dict.GetBool("is_auto_close");
                    }
                    if (dict.ContainsKey("is_save"))
                    {
                        // ANDed with the default true, so is_save false turns storage off.
                        notify.NeedInsertToDb &= dict.GetBool("is_save");
                    }

                    if (dict.ContainsKey("app_channel"))
                    {
                        // Channel, device type and language are kept as the serialized JSON text
                        // of whatever value the payload holds; the alert branch builds the same
                        // JSON-array text from comma lists.
                        notify.AlertChannel = JsonParser.SaveString(dict["app_channel"]);
                    }

                    if (dict.ContainsKey("app_type"))
                    {
                        notify.AlertDeviceType = JsonParser.SaveString(dict["app_type"]);
                    }

                    if (dict.ContainsKey("language"))
                    {
                        notify.AlertLanguage = JsonParser.SaveString(dict["language"]);
                    }

                    if (dict.ContainsKey("app_ver_start"))
                    {
                        notify.AlertAppVerStart = dict.GetInt("app_ver_start");
                    }

                    if (dict.ContainsKey("app_ver_end"))
                    {
                        notify.AlertAppVerEnd = dict.GetInt("app_ver_end");
                    }

                    // link_handler carries an action key, a method, params and optional
                    // link_extra_keys; link_extra_keys feeds ExtraLinkUrl.
                    if (dict.ContainsKey("link_handler"))
                    {
                        var link_handle = dict.GetObject("link_handler");
                        if (link_handle.ContainsKey("action"))
                        {
                            notify.ActionKey = link_handle.GetString("action");
                        }
                        if (link_handle.ContainsKey("method"))
                        {
                            notify.ActionMethod = link_handle.GetString("method");
                        }
                        if (link_handle.ContainsKey("params"))
                        {
                            notify.ActionParams = link_handle.GetObject("params");
                        }
                        if (link_handle.ContainsKey("link_extra_keys"))
                        {
                            notify.ExtraParas = link_handle.GetArray("link_extra_keys");
                        }
                    
                        // Only upgrade and open_dyn_params rewrite LinkUrl, and only when params
                        // is present; other action keys are just stored.
                        if (!notify.ActionKey.IsEmpty() && notify.ActionParams != null)
                        {
                            var param = notify.ActionParams;
                            switch (notify.ActionKey)
                            {
                                case "upgrade":
                                    // The url from params replaces any link_url read earlier.
                                    notify.LinkUrl = param.GetString("url");
                                    break;
                                case "open_dyn_params":
                                    // Skipped when there is no dyn_params list or no logged-in
                                    // user, leaving LinkUrl as received.
                                    if (!param.ContainsKey("dyn_params") || airSocket.User.IsEmpty)
                                        break;
                                    
                                    var keys = param.GetArray("dyn_params");

                                    var linkUrl = notify.LinkUrl;
                                    if (linkUrl.IsEmpty())
                                        break;
                                    
                                    // Each listed key fills its key={?} placeholder in the URL;
                                    // e.g. keys ["id"] turn "...?id={?}" into "...?id=" followed
                                    // by the account id. Placeholders whose key is not listed stay
                                    // as {?}.
                                    foreach (var key in keys)
                                    {
                                        string itemKey = (key as JsonString).Value;
                                        if (itemKey.IsEmpty())
                                            continue;
                                        
                                        switch (itemKey)
                                        {
                                            case "id":
                                                linkUrl = linkUrl.Replace("id={?}", string.Format("id={0}", airSocket.User.AccountId));
                                                break;
                                            case "nickname":
                                                // Nickname and mail are URL-encoded; id is inserted
                                                // as is.
                                                linkUrl = linkUrl.Replace("nickname={?}", string.Format("nickname={0}", WebHelper.Shares.UrlEncode(airSocket.User.NickName)));
                                                break;
                                            case "mail":
                                                linkUrl = linkUrl.Replace("mail={?}", string.Format("mail={0}", WebHelper.Shares.UrlEncode(airSocket.User.Account)));
                                                break;
                                            case "token":
                                                // token is the MD5 of the configured salt followed
                                                // by the MD5 of account id plus account, so it
                                                // changes only when the user or the salt changes.
                                                var token = AirConfig.Shares.Ann_Token_Salt + (airSocket.User.AccountId + airSocket.User.Account).ToMD5();
                                                linkUrl = linkUrl.Replace("token={?}", string.Format("token={0}", token.ToMD5()));
                                                break;
                                        }
                                    }
                                    
                                    notify.LinkUrl = linkUrl;
                                    break;
                            }
                        }
                    }


                    if (dict.ContainsKey("app_ver_beta"))
                    {
                        notify.AlertOnlyBete = dict.GetBool("app_ver_beta");

                    #endregion
                    }
                }
                else if (alertType.Compare("alert"))
                {
                    if (dict.ContainsKey("is_auto_close"))
                    {
                        // Alert payloads send flags as strings: "0" means ignore auto-close, and
                        // any other value leaves auto-close in effect.
                        notify.IgnoreAutoClose = dict.GetString("is_auto_close") == "0";
                    }

                    if (dict.ContainsKey("is_save"))
                    {
                        // Only the exact string "0" turns storage off.
                        notify.NeedInsertToDb &= dict.GetString("is_save") != "0";
                    }
                    #region Alert

                    if (dict.ContainsKey("akey"))
                    {
                        notify.ActionKey = dict.GetString("akey");
                    }

                    if (dict.ContainsKey("language"))
                    {
                        // A comma list becomes JSON-array text: "en,fr" becomes en","fr and is
                        // then wrapped as ["en","fr"]. "all" and an empty string are stored
                        // unchanged.
                        var languageString = dict.GetString("language");
                        if (languageString.IndexOf(",") != -1)
                        {
                            languageString = languageString.Replace(",", "\",\"");
                        }

                        if (!languageString.IsEmpty() && !languageString.Compare("all"))
                            notify.AlertLanguage = "[\"" + languageString + "\"]";
                        else
                            notify.AlertLanguage = languageString;
                    }
                    // Channel follows the same comma-list-to-JSON-array rule as language.
                    if (dict.ContainsKey("channel"))
                    {
                        var channelString = dict.GetString("channel");
                        if (channelString.IndexOf(",") != -1)
                        {
                            channelString = channelString.Replace(",", "\",\"");
                        }
                        if (!channelString.IsEmpty() && !channelString.Compare("all"))
                            notify.AlertChannel = "[\"" + channelString + "\"]";
                        else
                            notify.AlertChannel = channelString;
                    }

                    if (dict.ContainsKey("app_ver_start"))
                    {
                        // Dots are removed, so "1.2.3" parses as 123; text that still is not an
                        // integer sets 0, and an empty string leaves the field at its previous
                        // value.
                        var tmpString = dict.GetString("app_ver_start").Replace(".", "");
                        if(!tmpString.IsEmpty() && !int.TryParse(tmpString, out notify.AlertAppVerStart))
                            notify.AlertAppVerStart = 0;
                    }

                    if (dict.ContainsKey("app_ver_end"))
                    {
                        var tmpString = dict.GetString("app_ver_end").Replace(".", "");
                        if(!tmpString.IsEmpty() && !int.TryParse(tmpString, out notify.AlertAppVerEnd))
                            notify.AlertAppVerEnd = 0;
                    }

                    if (dict.ContainsKey("device_type"))
                    {
                        // Wrapping the list in commas puts a comma on both sides of every item, so
                        // ",3," is checked against whole items; e.g. "1,3" becomes ",1,3,". A
                        // match stores ["mac"]; otherwise the comma-wrapped string itself is
                        // stored.
                        var typeString = "," + dict.GetString("device_type") + ",";
                        if (typeString.ContainsEx(",3,"))
                        {
                            notify.AlertDeviceType = "[\"mac\"]";
                        }
                        else
                        {
                            notify.AlertDeviceType = typeString;                            
                        }
                    }

                    if (dict.ContainsKey("open_type"))
                    {
                        notify.AlertOpenType = dict.GetInt("open_type");
                    }

                    // Only the presence of collect matters, not its value; |= keeps an earlier
                    // true.
                    notify.IsCollect |= dict.ContainsKey("collect");

                    // Open type 2 appends a q parameter holding the encrypted JSON of the current
                    // account id and this notice's id. It uses & when the URL already has a query
                    // and ? otherwise.
                    if (notify.AlertOpenType == 2)
                    {
                        var url = notify.LinkUrl;
                        var jData = new JObject();
                        jData.Add("account_id", AirSocket.Shares.User.AccountId);
                        jData.Add("notice_id", notify.MsgID);

                        string urlParameter = AirHelper.GetEncryptString(JsonConvert.SerializeObject(jData));
                        string format = "{0}?q={1}";
                        if (url.Contains("?"))
                        {
                            format = "{0}&q={1}";
                        }
                        notify.LinkUrl = string.Format(format, url, urlParameter);
                    }
                    #endregion
                }

                // appinfo arrives as a JSON string nested inside the payload and is parsed
                // separately.
                if (dict.ContainsKey("appinfo"))
                {
                    notify.ConvertAppInfo((dict["appinfo"] as JsonString).Value);
                }

                // Guarantees a non-null AppInfo so that icon_md5 can be set on it below.
                if (notify.AppInfo == null)
                {
                    notify.AppInfo = new AppInfo();
                }

                if (dict.ContainsKey("icon_md5"))
                {
                    // icon_md5 overrides any iconmd5 read from appinfo.
                    notify.AppInfo.IconMd5 = dict.GetString("icon_md5");
                }

                // content takes precedence over summary.
                if (dict.ContainsKey("content"))
                {
                    notify.Content = ((dict["content"]) as JsonString).Value;
                }

                if (dict.ContainsKey("progress"))
                {
                    notify.Progress = ((dict["progress"]) as JsonString).Value;     
                }

                if (dict.ContainsKey("time"))
                {
                    // time is epoch milliseconds and replaces the default Date, which is the
                    // construction time.
                    notify.Date = DateTimeHelper.ToLocaltimeFromMilliseconds((long)(((dict["time"]) as JsonNumber).Value));     
                }
                if(dict.ContainsKey("icon"))
                {
                    // icon holds base64 image data, which is decoded into the notice icon.
                    notify.Icon = ImageHelper.Base64ConvertToNSImage((dict["icon"] as JsonString).Value); 
                }

                // Only string entries of an array become actions, each using its text for both of
                // the first two ActionObject arguments; other shapes are ignored.
                if(dict.ContainsKey("actionTitles"))
                {
                    var actions = dict["actionTitles"];
                    if(actions.JsonTypeCode == JsonTypeCode.Array)
                    {
                        foreach(var item in actions as JsonArray)
                        {
                            if(item.JsonTypeCode == JsonTypeCode.String)
                            {
                                var json = item as JsonString;
                                notify.Actions.Add(new ActionObject(json.Value, json.Value, true));     
                            }
                        }
                    }
                }
                // Identifier mirrors the generated PID.
                notify.Identifier = notify.PID;

                // A notice with neither title nor content is discarded and null is returned.
                if((String.IsNullOrEmpty(notify.Title) && String.IsNullOrEmpty(notify.Content)))
                {
                    notify = null;
                }

            }
            catch(Exception ex)
            {
                Log.Warning(ex, "AirNotify.Convert");
            }
            return notify;
        }

        /// <summary>
        /// Returns value as an AirNotify when its runtime type is AirNotify or derived from it;
        /// null or any other type gives null instead of an exception.
        /// </summary>
        public static AirNotify TryParse(object value)
        {
            AirNotify notify = null;
            if (value != null && value.GetType().IsEqualOrSubclassOf<AirNotify>())
            {
                notify = value as AirNotify;
            }

            return notify;
        }
	}

    /// <summary>
    /// App metadata attached to a notice; ToString and AirNotify.ConvertAppInfo use the same five
    /// JSON keys.
    /// </summary>
    public class AppInfo{
        public string Name{get; set;}

        public DateTime Date{get; set;}

        public string Size{get; set;}

        public string Ver{get; set;}

        public string IconMd5{get; set;}

        /// <summary>
        /// All fields start non-null, so ToString can serialize a fresh instance; Date defaults to
        /// 1900-01-01.
        /// </summary>
        public AppInfo()
        {
            this.Name = "";
            this.Date = DateTime.Parse("1900/01/01");
            this.Size = "0";
            this.Ver = "";
            this.IconMd5 = "";
        }

        /// <summary>
        /// Writes indented JSON, with date as Unix milliseconds, in the layout that ConvertAppInfo
        /// parses back.
        /// </summary>
        public override string ToString()
        {
            JObject obj = new JObject();
            obj.Add("name", JToken.FromObject(this.Name));
            obj.Add("date", JToken.FromObject(DateTimeHelper.ToUnixMilliseconds(this.Date)));
            obj.Add("size", JToken.FromObject(this.Size));
            obj.Add("ver", JToken.FromObject(this.Ver));
            obj.Add("iconmd5", JToken.FromObject(this.IconMd5));

            return obj.ToString(Newtonsoft.Json.Formatting.Indented);
        }
    }
}
