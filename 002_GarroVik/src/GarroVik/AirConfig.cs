/*
 * Keeps the app's settings in one process-wide AirConfig instance, backed by a plist file in the
 * user's documents folder. ConfigDictionary loads the file into an NSMutableDictionary on first
 * use. The Read and Write overloads store plain strings, either at the top level or inside named
 * sub-dictionaries ("sections"). Writes can be DES-encrypted, can raise PropertyChanged on the
 * main thread, and can flush to disk through SaveSetting. Most properties keep a cached copy in a
 * field set to -1 or empty and read the plist only when that sentinel is seen. Initial must run
 * first: it restores account and token data from an encrypted JSON blob and applies defaults on
 * first startup. Parse merges server-sent "mirror" settings into memory.
 */
using System;
using System.Collections.Generic;
using System.IO;
using SeldeVia;
using Foundation;
using AppKit;
using Newtonsoft.Json.Linq;
using Serilog;
using WebSocket4Net;

namespace GarroVik
{
    /// <summary>
    /// Holds both persisted settings and transient runtime state such as full-screen windows and
    /// port counters. Only the constructor's path setup happens eagerly; the plist is loaded on the
    /// first ConfigDictionary access.
    /// </summary>
    public class AirConfig {
        /// <summary>
        /// Fixed in the constructor as Folder.DocumentFolder plus "AirMirror.plist", or
        /// "AirMirror_Debug.plist" when Common.IsDebug is set, so debug and release builds keep
        /// separate files.
        /// </summary>
        readonly string _plistPath;

        /// <summary>
        /// Created lazily by Shares under _lock; stays null until the first Shares access.
        /// </summary>
        static AirConfig _instance = null;
        static readonly object _lock = new object();

        /// <summary>
        /// Lookup table for GetApkUrl, keyed by sku; a missing sku yields an empty string rather
        /// than an exception.
        /// </summary>
        readonly Dictionary<string, string> _dictApkUrls = new Dictionary<string, string>();
        /// <summary>
        /// Plain NSObject kept only as a receiver for BeginInvokeOnMainThread, so OnPropertyChanged
        /// can hop to the main thread from any caller.
        /// </summary>
        readonly NSObject _mainThreadInvoker = new NSObject();
        /// <summary>
        /// In-memory plist. It is null until ConfigDictionary loads or creates it, and
        /// SaveSetting(true) sets it back to null. The share-code methods read this field directly
        /// instead of going through ConfigDictionary, so they expect it to be loaded already, for
        /// example by Initial.
        /// </summary>
        NSMutableDictionary _dictionary;
        UsingMicrophoneState _microphoneState;
        bool _useStream;
        /// <summary>
        /// Refreshed from the plist on every LastConnectMode get; 1 is the fallback when the key is
        /// missing.
        /// </summary>
        int _iLastConnectMode = 1;
        bool _enableUseStream = true;
        int _streamLogLevel;
        /// <summary>
        /// Mode for UseStream. With 2 the getter returns true without looking at the plist. With 1
        /// a missing "useStream" key counts as on; with any other value it counts as off. No setter
        /// exists, so the value stays 2 for the life of the instance.
        /// </summary>
        int _iUseStreamDefaultValue = 2;
        JsonObject _ios_models;
        Dictionary<string, iOsDeviceProductInfo> _dictIOSDeviceProducts;
        CastSurveyInfo _userSurvey;
        /// <summary>
        /// Cap exposed through MaxCrossAdvertisementCount; nothing in this class compares counts
        /// against it.
        /// </summary>
        readonly int _maxCrossAdvertisementCount = 99999;
        string _privateKey;
        string _publicKey;
        /// <summary>
        /// Unknow acts as the "not yet loaded" marker: the AirMirrorCloseType getter reads the
        /// plist only while the field holds it.
        /// </summary>
        AirMirrorCloseType _airMirrorCloseType = GarroVik.AirMirrorCloseType.Unknow;
        /// <summary>
        /// Zero means "not yet loaded"; the GACID getter then reads or generates the value.
        /// </summary>
        long _gacid;
        /// <summary>
        /// Cached device id; empty means Unique_Device_ID must read the encrypted stored value or
        /// build a new one.
        /// </summary>
        string _uniqueDeviceId = "";
        bool _isOnFullScreenAppSpace;
        /// <summary>
        /// For this group of int fields, -1 means "not read yet": each getter loads from the plist
        /// once, then serves the cached number. Setters update the field directly.
        /// </summary>
        int _maxConnectDevices = -1;
        int _allowPlayControl = -1;
        string _pushPort = "";
        int _doNotDisburb = -1;
        int _autoDownloadCloud = -1;
        int _turnVoicePrompts = -1;
        int _closeSmsNotifyTime = -1;
        int _closeNotifyTime = -1;
        TokenInfo _mainToken;
        /// <summary>
        /// Cached LanguageEnum as an int; -1 forces the Language getter to parse "Language2nd" from
        /// the plist.
        /// </summary>
        int LanguageInt = -1;
        string _strShouldOutputVideoInfo = "";
        /// <summary>
        /// -1 means the first AndroidPlayPort get reads the stored port; later gets increment it.
        /// </summary>
        int _androidPlayPort = -1;
        string _strLastUpdateVersion = "";
        string _strVersion = "";
        string _strAllowPromptVersion = "";
        string _strCurrentUILanguage = "";
        int _days = -1;
        string _screenShotPath;
        string _receivedFilePath;
        int _showControlTip = -1;
        int _allowUsbConnect = -1;
        int _alwaysShowTrialAlert = -1;
        string _lastShowTrialAlertForLogin = "";
        string _lastShowTrialAlertForNotLogin = "";
        int _useAirMirror = -1;
        /// <summary>
        /// Backing cache for FullScreenDND, stored under the plist key
        /// "DoNotDisburbWhileInFullScreen"; -1 means not read.
        /// </summary>
        int DoNotDisburbWhileInFullScreen = -1;
        string _strAccountID;
        string _strDeviceID = "";
        string _strUserAccount;
        string _autoLogin;
        bool _isFirstRun;
        /// <summary>
        /// Per-device lists of prefixes used by IsFileNotifyFiltered. They are held only in memory
        /// and are lost when the process exits.
        /// </summary>
        readonly Dictionary<string, List<string>> _dictFileNotifyFilter = new Dictionary<string, List<string>>();
        string _strLastUpdateDateTime = "";
        bool _isFullScreen;
        NSWindow _fullScreenWindow;
        AirDevice _currentFullScreenDevice;
        /// <summary>
        /// Backing caches for the mouse and touch settings stored under the short "nt_*" keys. Each
        /// holds -1 until first read, then 1/0 for flags or the raw number for sensitivities.
        /// </summary>
        int nt_direction = -1;
        /// <summary>
        /// Keys changed through SetValue. Getters that call RemoveKeyFromList reload from the plist
        /// once when their key is listed here, then drop the marker.
        /// </summary>
        readonly List<string> _updatedKeys = new List<string>();
        int keep_touch_mode = -1;
        int portrait_lock = -1;
        int mt_sensity = -1;
        int mw_sensity = -1;
        int move_interval = -1;
        /// <summary>
        /// Starting numbers for the three AirPlay port getters. Each get hands out the current
        /// number and then bumps it, so repeated calls yield 5000, 5001, 5002 and so on. The
        /// counters live only for the process lifetime.
        /// </summary>
        int _iAirPlay_raop_port = 5000;
        int _iAirPlay_port = 7000;
        int _iAirPlay_mirror_port = 8100;
        int AutoStartAirPlayQ = -1;
        int k_imageQualityMac = -1;
        int k_imageFpsMac = -1;
        int imageQuality = -1;
        int imagePreset = -1;
        int imageQualityAndroid = -1;
        int imageFpsAndroid = -1;
        /// <summary>
        /// Device ids currently shown in full screen, without duplicates. It stays null until
        /// SetDisplayInFullScreen is first called with a device.
        /// </summary>
        List<string> _arrayDisplay;

        // notify .
        public event EventHandler<AirEventArgs> PropertyChanged;

        public bool ServerHasIconUpdate { get; set; } = false;
        /// <summary>
        /// Double-checked locking: the outer null test avoids taking the lock once the instance
        /// exists. The inner test stops two threads that both saw null from creating two instances.
        /// </summary>
        public static AirConfig Shares {
            get
            {
                if(_instance == null)
                {
                    lock(_lock)
                    {
                        if(_instance == null)
                        {
                            _instance = new AirConfig();
                        }
                    }
                }
                return _instance;
            }
        }

        // microphone.
        public UsingMicrophoneState MicrophoneState
        {
            // Creates the UsingMicrophoneState on first access without locking, so concurrent
            // first calls could each construct one.
            get
            {
                if(_microphoneState == null)
                {
                    _microphoneState = new UsingMicrophoneState();
                }

                return _microphoneState;
            }
        }

        //  Check user Status.
        public DateTime LastCheckUserStatus { get; set; } = DateTime.MinValue;

        // note .
        readonly int NoteLimitLength = 30;

        /// <summary>
        /// Fixed at 30, taken from NoteLimitLength; no setter.
        /// </summary>
        public int RemarkLimitLength
        {
            get { return NoteLimitLength; }
        }

        // Automatically disable advertisements.
        readonly int _autoCloseTimes = 5;

        /// <summary>
        /// Fixed at 5 from _autoCloseTimes.
        /// </summary>
        public int AutoCloseTimes
        {
            get { return _autoCloseTimes; }
        }

        // Cross-marketing mobile devices
        public bool HadLoadCrossAdvertisement { get; set; } = false;

        // mobile device microphone.
        public bool EnableWanSetMicrophone { get; set; } = false;
        // mobile device speaker.
        public bool EnableWanSetSpeaker { get; set; } = false;
        // mobile device play.
        public bool? AllowsSpeaker { get; set; }
        // QRCode Image
        public NSImage QRCodeImage { get; set; }
        // mobile device microphone.
        public bool? AllowsMicrophone { get; set; }
        // ios mobile microphone.
        TCC_AccessGrantedEnum _microphoneAccessGranted = TCC_AccessGrantedEnum.NotDertemine;
        /// <summary>
        /// On macOS earlier than 10.14 the getter overwrites the stored state with Allowed on every
        /// read. A value set on such systems is therefore never returned.
        /// </summary>
        public TCC_AccessGrantedEnum MicrophoneAccessGranted
        {
            get
            {
                if (Common.IsLessMacOS10x14())
                    _microphoneAccessGranted = TCC_AccessGrantedEnum.Allowed;

                return _microphoneAccessGranted;
            }
            set { _microphoneAccessGranted = value; }
        }
        /// <summary>
        /// Unlike MicrophoneAccessGranted, this check does not modify the field: it returns true on
        /// macOS earlier than 10.14, and otherwise true only for Allowed (NotDertemine counts as
        /// not ok).
        /// </summary>
        public bool MicrophoneAccessIsOk {
            get{
                if (Common.IsLessMacOS10x14())
                    return true;
                
                return _microphoneAccessGranted == TCC_AccessGrantedEnum.Allowed;
            }
        }

        // record screen
        TCC_AccessGrantedEnum _screenCaptureAccessGranted = TCC_AccessGrantedEnum.NotDertemine;
        /// <summary>
        /// Same pattern as the microphone property, but the cut-off is macOS 10.15: older systems
        /// always report Allowed.
        /// </summary>
        public TCC_AccessGrantedEnum ScreenCaptureAccessGranted
        {
            get {
                if (Common.IsLessMacOS10x15())
                    _screenCaptureAccessGranted = TCC_AccessGrantedEnum.Allowed;

                return _screenCaptureAccessGranted;
            }
            set { _screenCaptureAccessGranted = value; }
        }
        /// <summary>
        /// Resolution order: macOS before 10.8 gives false; EnableUseStream false gives false;
        /// default mode 2 gives true. Otherwise a stored "useStream" value decides ("1" is true),
        /// and a missing key falls back to default mode 1. Example: mode 1 with no stored key gives
        /// true; a stored "0" gives false.
        /// </summary>
        public bool UseStream
        {
            get 
            {
                if (Common.IsLessMacOS10x08())
                    return false;

                if (EnableUseStream)
                {
                    if(UseStreamDefalutValue == 2)
                    {
                        return true;
                    }

                    if(Exists("useStream"))
                    {
                         return Read("useStream") == "1";
                    }

                    return UseStreamDefalutValue == 1;
                }

                return false; 
            }
            // Writes "1" or "0" without raising PropertyChanged or saving the file; the change
            // reaches disk on the next SaveSetting.
            set 
            {
                _useStream = value;
                Write("useStream", value ? "1":"0");
            }
        }

        public int LastConnectMode
        {
            get
            {
                // Re-reads the plist on every get instead of trusting the cached field. Missing or
                // empty text yields 1 through Read<T>'s default.
                _iLastConnectMode = Read<int>(() => Read("LastConnectMode"), 1);
                return _iLastConnectMode;
            }
            set
            {
                _iLastConnectMode = value;
                // The fifth argument saves the plist immediately after the write.
                Write("LastConnectMode", value.ToString(), false, false, true);
            }
        }

        // MAX200
        public bool AllowUseStream {
            // Same OS cut-off as UseStream, but ignores the stored value and the default mode:
            // only EnableUseStream matters.
            get { 
                if (Common.IsLessMacOS10x08())
                return false;

                return EnableUseStream; 
            }
        }

        // high
        public bool EnableUseStream
        {
            get { return _enableUseStream; }
            set { _enableUseStream = value; }
        }

        // 0-detail  1-warning  2-error log
        public int StreamLogLevel
        {
            get { return _streamLogLevel; }
            set { _streamLogLevel = value; }
        }

        public int UseStreamDefalutValue
        {
            get { return _iUseStreamDefaultValue; }
        }

        // iOS
        public JsonObject iOS_Models 
        { 
            get { return _ios_models; } 
            set { _ios_models = value; } 
        }
        // iOS16
        public Dictionary<string, iOsDeviceProductInfo> iOSDeviceProducts 
        { 
            get { return _dictIOSDeviceProducts; } 
            set { _dictIOSDeviceProducts = value; } 
        }

        public CastSurveyInfo UserSurvey
        {
            get { return _userSurvey; }
            set { _userSurvey = value; }
        }
        //  config Json.
        public void Parse(string json)
        {
            JsonObject jsonJObject = JsonParser.ParseString(json);
            if (jsonJObject.ContainsKey("mirror"))
            {
                JsonObject mirrorJObject = jsonJObject.GetObject("mirror");
                if (mirrorJObject != null)
                {
                    if (mirrorJObject.ContainsKey("maxDevices"))
                    {
                        // Goes through the MaxConnectDevices setter, which persists the value and
                        // saves the file. A non-positive server value is then replaced, for
                        // example 0 becomes 5, and that second assignment is saved too.
                        MaxConnectDevices = mirrorJObject.GetInt("maxDevices");
                        if (MaxConnectDevices <= 0)
                        {
                            MaxConnectDevices = 5;
                        }
                    }
                    if (mirrorJObject.ContainsKey("allowPlayProtocol"))
                    {
                        // Persisted through AllowPlayControl's setter as "1" or "0" under
                        // "allowPlayProtocol".
                        AllowPlayControl = mirrorJObject.GetBool("allowPlayProtocol");
                    }
                    if (mirrorJObject.ContainsKey("androidProductsUrl"))
                    {
                        // Held in memory only; AndroidProductsUrl has no plist backing.
                        AndroidProductsUrl = mirrorJObject.GetString("androidProductsUrl");
                    }
                    if (mirrorJObject.ContainsKey("enableMirrorSpeakerControl"))
                    {
                        EnableWanSetSpeaker = mirrorJObject.GetBool("enableMirrorSpeakerControl");
                    }

                    if (mirrorJObject.ContainsKey("enableMirrorMicControl"))
                    {
                        EnableWanSetMicrophone = mirrorJObject.GetBool("enableMirrorMicControl");
                    }

                    // SurveyJO
                    if (mirrorJObject.ContainsKey("macSatisSurvey"))
                    {
                        JsonObject survey = mirrorJObject.GetObject("macSatisSurvey");
                        if(survey != null)
                        {
                            // Replaces any earlier survey object entirely. Each field comes from
                            // the matching key of the "macSatisSurvey" object.
                            UserSurvey = new CastSurveyInfo()
                            {
                                Width = survey.GetInt("windowWidth"),
                                Height = survey.GetInt("windowHeight"),
                                Rounds = survey.GetInt("rounds"),
                                Embed = survey.GetBool("embed"),
                            };

                            // url.
                            JsonObject urlsJObject = survey.GetObject("urls");
                            if(urlsJObject != null)
                            {
                                // URL keys are lowercased before insertion, so lookups elsewhere
                                // must use lowercase keys. Each value is stored as the JSON item's
                                // ToString text.
                                foreach(KeyValuePair<string, IJsonType> url in urlsJObject)
                                {
                                    UserSurvey.Urls.Add(url.Key.ToLower(), url.Value.ToString());
                                }
                            }
                        }
                    }

                    
                    if (mirrorJObject.ContainsKey("iOSSupportList"))
                    {
                        JsonArray array = mirrorJObject.GetArray("iOSSupportList");
                        if (array != null)
                        {
                            // A fresh dictionary replaces the previous list whenever the array is
                            // present, even when it is empty.
                            iOSDeviceProducts = new Dictionary<string, iOsDeviceProductInfo>();
                            foreach (IJsonType item in array)
                            {
                                JsonObject infoJObject = item.ToObject<JsonObject>();
                                iOsDeviceProductInfo productInfo = new iOsDeviceProductInfo()
                                {
                                    ProductType = infoJObject.GetString("productType"),
                                    DeviceType = infoJObject.GetString("deviceType"),
                                    Size = new CoreGraphics.CGSize(infoJObject.GetInt("windowWidth"), infoJObject.GetInt("windowHeight"))
                                };
                                // Keyed by productType. Dictionary.Add throws on a repeated
                                // productType, and with no catch here that aborts the rest of
                                // Parse.
                                this.iOSDeviceProducts.Add(productInfo.ProductType, productInfo);
                            }
                        }
                    }

                    // Runs only when a non-null "mirror" object was found, after all of its fields
                    // have been applied, so listeners see the updated values.
                    AirSocket.Shares.OnCallBack(AirMsgType.AfterGetAirConfig);
                }
            }
        }
        //  config.
        public void Reset()
        {
            Default();
        }

        /// <summary>
        /// Saves and releases the native dictionary; any later access reloads it from the file
        /// through ConfigDictionary.
        /// </summary>
        public void Dispose()
        {
            SaveSetting(true);
        }

        // , config.
        public void SetValue(string key, string value)
        {
            try
            {
                RemoveKeyFromList(key);

                _updatedKeys.Add(key);
                ConfigDictionary.Add(
                    new NSString(key),
                    new NSString(value)
                );
            }
            catch (Exception e)
            {
                Log.Warning(e, "SetValue config fail.");
            }
            finally
            {
                SaveSetting(false);
            }
        }

        // config.
        public void SaveSetting(bool dispose = false)
        {
            try
            {
                // set properties to plist.
                WriteToPlist();

                // WriteToPlist goes through ConfigDictionary, which creates the dictionary if
                // needed, so this test normally passes.
                if (_dictionary != null)
                {
                    _dictionary.WriteToFile(_plistPath, true);

                    if (dispose)
                    {
                        _dictionary.Dispose();
                        _dictionary = null;
                    }
                }
            }
            catch (Exception e)
            {
                Log.Warning(e, "SaveSetting failed.");
            }
        }

        // ConfigDictionary
        NSMutableDictionary ConfigDictionary
        {
            get
            {
                if (_dictionary == null
                       && File.Exists(_plistPath))
                {
                    _dictionary = NSMutableDictionary.FromFile(_plistPath);
                }
                if (_dictionary == null)
                {
                    _dictionary = new NSMutableDictionary();
                }

                return _dictionary;
            }
        }

        // Adds the mouse scroll hotkeys when they are missing.
        public void Update()
        {
            if (!Shares.ExistsHotKeys("MouseScrollUpHotKey"))
            {
                Shares.SetHotKeys("MouseScrollUpHotKey", "Cmd+" + 126.ToString());
            }
            if (!Shares.ExistsHotKeys("MouseScrollDownHotKey"))
            {
                Shares.SetHotKeys("MouseScrollDownHotKey", "Cmd+" + 125.ToString());
            }
        }

        // Default settings on first startup.
        public void Default()
        {
            try
            {
                ReceivedFilePath = Folder.DownloadFolder;
                ScreenshotPath = Folder.DocFolder;

                // The locale identifier is lowercased, so "zh_CN" becomes "zh_cn". Only "zh_cn",
                // "zh_tw" and "pt-br" keep their region; every other identifier is cut to the part
                // before the first underscore, e.g. "en_US" becomes "en".
                string locale = NSLocale.CurrentLocale.LocaleIdentifier.ToLower();
                string[] parts = locale.Split('_');
                if (locale != "zh_cn" && locale != "zh_tw" && locale != "pt-br")
                {
                    locale = parts[0];
                }

                switch (locale)
                {
                    case "zh_cn":
                        Language = LanguageEnum.zh_CN;
                        break;
                    case "zh_tw":
                        Language = LanguageEnum.zh_TW;
                        break;
                    case "en":
                        Language = LanguageEnum.EN;
                        break;
                    case "jp":
                        Language = LanguageEnum.JP;
                        break;
                    case "pt-br":
                        Language = LanguageEnum.PT_BR;
                        break;
                    case "es":
                        Language = LanguageEnum.ES;
                        break;
                    case "it":
                        Language = LanguageEnum.IT;
                        break;
                    case "de":
                        Language = LanguageEnum.DE;
                        break;
                    case "fr":
                        Language = LanguageEnum.FR;
                        break;
                    case "ru":
                        Language = LanguageEnum.RU;
                        break;
                    // Reached for unlisted languages. It sets EN first, then tries the region part
                    // of the original locale. Traces: "ja_JP" gives "ja", which misses the first
                    // switch, and region "jp" selects JP. "pt_BR" becomes "pt", and region "br"
                    // selects PT_BR. "zh_HK" selects zh_TW. "nl" has no region and stays EN.
                    default:
                        Language = LanguageEnum.EN;
                        if (parts.Length > 1)
                        {
                            // fall back to the region part of the locale.
                            switch (parts[parts.Length - 1])
                            {
                                case "cn":
                                    Language = LanguageEnum.zh_CN;
                                    break;
                                case "tw":
                                case "hk":
                                    Language = LanguageEnum.zh_TW;
                                    break;
                                case "en":
                                case "us":
                                    Language = LanguageEnum.EN;
                                    break;
                                case "jp":
                                    Language = LanguageEnum.JP;
                                    break;
                                case "br":
                                    Language = LanguageEnum.PT_BR;
                                    break;
                                case "es":
                                    Language = LanguageEnum.ES;
                                    break;
                                case "it":
                                    Language = LanguageEnum.IT;
                                    break;
                                case "de":
                                    Language = LanguageEnum.DE;
                                    break;
                                case "fr":
                                    Language = LanguageEnum.FR;
                                    break;
                                case "ru":
                                    Language = LanguageEnum.RU;
                                    break;
                            }
                        }
                        break;
                }

                // Each assignment goes through the property setter, which writes the key. Some
                // setters also save or raise events. Setters that only write when the value
                // differs from the cached one may skip the write when it already matches.
                DoNotDisburb = 0;
                TurnVoicePrompts = 1;
                UseAirMirror = 0;
                FullScreenDND = 1;
                AutoLogin = true;
                AutoStart = true;
                MouseMoveInterval = 15;
                MouseWheelSensity = 30;
                MouseSensity = 50;
                PortraitLock = true;
                MouseModeClick = true;
                MouseMaxClearCount = 0;

                // Writes into the "HotKey" section through SetHotKeys. allowChanged defaults to
                // true there, so every binding raises its own PropertyChanged event.
                SetHotKeys("UnlockMouseHotKey", "Ctrl+" + 53.ToString());
                SetHotKeys("HomeHotKey", 122.ToString());
                SetHotKeys("RecentHotKey", 120.ToString());
                SetHotKeys("BackHotKey", 99.ToString());
                SetHotKeys("ControlCenterHotKey", 118.ToString());
                SetHotKeys("NoticeHotKey", 96.ToString());
                SetHotKeys("MouseScrollUpHotKey", "Cmd+" + 126.ToString());
                SetHotKeys("MouseScrollDownHotKey", "Cmd+" + 125.ToString());

                // AutoStart was set to true just above and is read back from the plist, so in
                // normal flow this registers the login item.
                if (AutoStart)
                {
                    Startup.EnableLogInItem();
                }
            }
            catch (Exception e)
            {
                Log.Warning(e, "Default config fail.");
            }
        }

        /// <summary>
        /// Removes only the top-level key and does not save; the deletion reaches disk on the next
        /// SaveSetting.
        /// </summary>
        public void Delete(string key)
        {
            try
            {
                ConfigDictionary.Remove(new NSString(key));
            }
            catch (Exception e)
            {
                Log.Warning(e, "Delete config fail.");
            }
        }

        /// <summary>
        /// Returns "" when the key is absent, when the stored object is not an NSString (for
        /// example a nested section), or when an exception is logged. Callers therefore cannot tell
        /// "missing" from "empty".
        /// </summary>
        public string Read(string key)
        {
            string result = "";
            try
            {
                NSMutableDictionary root = ConfigDictionary;
                NSString nsKey = new NSString(key);
                if (root.ContainsKey(nsKey))
                {
                    NSString value = root.ValueForKey(nsKey) as NSString;
                    if (value != null)
                    {
                        result = value.ToString();
                        value.Dispose();
                    }
                }
                nsKey.Dispose();
            }
            catch (Exception e)
            {
                Log.Warning(e, string.Format("Read config {0} fail.", key));
            }
            return result;
        }

        /// <summary>
        /// Converts the text returned by func to T. Empty text yields defaultValue for string, bool
        /// and numeric types. bool is true only for "True" in any letter case, so a stored "1"
        /// reads as false. DateTime that fails TryParse returns defaultValue. float, double and
        /// decimal go through Common.GetDigit. Every other type goes through Common.GetLong and is
        /// then converted to T; for int, "" returns the default.
        /// </summary>
        public T Read<T>(Func<string> func, T defaultValue)
        {
            T result = defaultValue;
            object value = null;
            string text = func();
            Type type = typeof(T);

            if (type == typeof(string))
            {
                value = string.IsNullOrEmpty(text) ? Convert.ChangeType(defaultValue, type) : text;
            }
            else if (type == typeof(bool))
            {
                value = string.IsNullOrEmpty(text)
                    ? Convert.ChangeType(defaultValue, type)
                    : (object)(string.Compare(text, true.ToString(), StringComparison.OrdinalIgnoreCase) == 0);
            }
            else if (type == typeof(DateTime))
            {
                DateTime dateTime;
                if (DateTime.TryParse(text, out dateTime))
                {
                    value = dateTime;
                }
            }
            else if (type == typeof(float) || type == typeof(double) || type == typeof(decimal))
            {
                value = string.IsNullOrEmpty(text) ? Convert.ChangeType(defaultValue, type) : (object)Common.GetDigit(text);
            }
            else
            {
                value = string.IsNullOrEmpty(text) ? Convert.ChangeType(defaultValue, type) : (object)Common.GetLong(text);
            }

            if (value != null)
            {
                // Convert.ChangeType may throw, e.g. when the Common.GetLong result exceeds T's
                // range. There is no catch, so the exception reaches the property getter that
                // called Read<T>.
                result = (T)Convert.ChangeType(value, type);
            }
            return result;
        }

        /// <summary>
        /// Returns the raw stored NSObject inside a section, or null when the section or item is
        /// missing. Errors are logged and also give null.
        /// </summary>
        public NSObject ReadObject(string sectionKey, string itemKey)
        {
            NSObject result = null;
            try
            {
                NSMutableDictionary root = ConfigDictionary;
                NSString nsKey = new NSString(sectionKey);
                if (root.ContainsKey(nsKey))
                {
                    NSMutableDictionary section = root.ValueForKey(nsKey) as NSMutableDictionary;
                    nsKey = new NSString(itemKey);
                    if (section.ContainsKey(nsKey))
                    {
                        result = section.ValueForKey(nsKey);
                    }
                }
                nsKey.Dispose();
            }
            catch (Exception e)
            {
                Log.Warning(e, "Read config section fail.");
            }
            return result;
        }

        /// <summary>
        /// Nested counterpart of Read(key): "" when the section or item is missing or the item is
        /// not an NSString. The section reference obtained here is disposed after use.
        /// </summary>
        public string Read(string sectionKey, string itemKey)
        {
            string result = "";
            try
            {
                NSMutableDictionary root = ConfigDictionary;
                NSString nsKey = new NSString(sectionKey);
                if (root.ContainsKey(nsKey))
                {
                    NSMutableDictionary section = root.ValueForKey(nsKey) as NSMutableDictionary;
                    if (section != null)
                    {
                        NSString value = section.ValueForKey(new NSString(itemKey)) as NSString;
                        if (value != null)
                        {
                            result = value.ToString();
                            value.Dispose();
                        }
                        section.Dispose();
                    }
                }
                nsKey.Dispose();
            }
            catch (Exception e)
            {
                Log.Warning(e, "Read config section fail.");
            }
            return result;
        }

        /// <summary>
        /// Decrypts only non-empty results with Common.DecryptDES, using Common.RgbKeyString for
        /// both key and IV; an empty result is returned unchanged.
        /// </summary>
        public string Read(string sectionKey, string itemKey, bool decrypt)
        {
            string result = Read(sectionKey, itemKey);
            if (decrypt && !string.IsNullOrEmpty(result))
            {
                result = Common.DecryptDES(result, Common.RgbKeyString, Common.RgbKeyString);
            }
            return result;
        }

        /// <summary>
        /// Top-level variant of the decrypting read; it must match values written with encryDes
        /// set.
        /// </summary>
        public string Read(string key, bool decrypt)
        {
            string result = Read(key);
            if (decrypt && !string.IsNullOrEmpty(result))
            {
                result = Common.DecryptDES(result, Common.RgbKeyString, Common.RgbKeyString);
            }
            return result;
        }

        /// <summary>
        /// True only for a top-level key. Any exception is swallowed and reported as false.
        /// </summary>
        public bool Exists(string key)
        {
            try
            {
                NSString nsKey = new NSString(key);
                if (ConfigDictionary.ContainsKey(nsKey))
                {
                    return true;
                }
                return false;
            }
            catch
            {
            }
            return false;
        }

        /// <summary>
        /// False when the section is missing or is not a dictionary, as well as when the item is
        /// absent.
        /// </summary>
        public bool Exists(string sectionKey, string itemKey)
        {
            bool result = false;
            try
            {
                NSMutableDictionary section = ConfigDictionary.ValueForKey(new NSString(sectionKey)) as NSMutableDictionary;
                if (section != null)
                {
                    result = section.ContainsKey(new NSString(itemKey));
                }
            }
            catch (Exception e)
            {
                Log.Warning(e, "Exists config fail.");
            }
            return result;
        }

        /// <summary>
        /// The shorter overloads fill the missing flags with false and forward to the five-argument
        /// Write: no encryption, no event, no save unless requested.
        /// </summary>
        public void Write(string key, string value)
        {
            Write(key, value, false, false, false);
        }

        public void Write(string key, string value, bool encryDes)
        {
            Write(key, value, encryDes, false, false);
        }

        public void Write(string key, string value, bool encryDes, bool propertyChanged)
        {
            Write(key, value, encryDes, propertyChanged, false);
        }

        /// <summary>
        /// Encrypts only non-empty values, so an empty string is stored as plain "" even when
        /// encryDes is set. With propertyChanged the key is passed as both event arguments. With
        /// saveSetting the whole plist is flushed. Errors are logged, not thrown.
        /// </summary>
        public void Write(string key, string value, bool encryDes, bool propertyChanged, bool saveSetting)
        {
            try
            {
                if (encryDes && !string.IsNullOrEmpty(value))
                {
                    value = Common.EncryptDES(value, Common.RgbKeyString, Common.RgbKeyString);
                }

                ConfigDictionary.Add(new NSString(key), new NSString(value));

                if (propertyChanged)
                {
                    OnPropertyChanged(key, key);
                }
                if (saveSetting)
                {
                    SaveSetting(false);
                }
            }
            catch (Exception e)
            {
                Log.Warning(e, "SetValue config fail.");
            }
        }

        /// <summary>
        /// Fetches or creates the section, stores the item, then stores the section back under its
        /// key; a newly created section is attached only by that step. Optional flags run in the
        /// order allowChanged, saveSetting, encryDes, unlike the top-level overload. So Write(s, i,
        /// v, false) means no event and no save.
        /// </summary>
        public void Write(string sectionKey, string itemKey, string value, bool allowChanged = true, bool saveSetting = false, bool encryDes = false)
        {
            try
            {
                NSMutableDictionary root = ConfigDictionary;
                NSMutableDictionary section = root.ValueForKey(new NSString(sectionKey)) as NSMutableDictionary;
                if (section == null)
                {
                    section = new NSMutableDictionary();
                }

                if (encryDes && !string.IsNullOrEmpty(value))
                {
                    value = Common.EncryptDES(value, Common.RgbKeyString, Common.RgbKeyString);
                }

                section.Add(new NSString(itemKey), new NSString(value));
                root.Add(new NSString(sectionKey), section);
                section.Dispose();

                if (allowChanged)
                {
                    OnPropertyChanged(sectionKey, itemKey);
                }
                if (saveSetting)
                {
                    SaveSetting(false);
                }
            }
            catch (Exception e)
            {
                Log.Warning(e, "SetValue config fail.");
            }
        }

        /// <summary>
        /// Same section handling as the nested Write, but stores any NSObject without encryption.
        /// It always raises PropertyChanged and never saves.
        /// </summary>
        public void WriteObject(string sectionKey, string itemKey, NSObject value)
        {
            try
            {
                NSMutableDictionary root = ConfigDictionary;
                NSMutableDictionary section = root.ValueForKey(new NSString(sectionKey)) as NSMutableDictionary;
                if (section == null)
                {
                    section = new NSMutableDictionary();
                }

                section.Add(new NSString(itemKey), value);
                root.Add(new NSString(sectionKey), section);
                section.Dispose();

                OnPropertyChanged(sectionKey, itemKey);
            }
            catch (Exception e)
            {
                Log.Warning(e, "SetValue config fail.");
            }
        }

        // Cross advertisement display counts.
        public int GetCrossAdvertisementCount(int id)
        {
            string value = Read("CrossAdvertisement", id.ToString(), true);
            if (!string.IsNullOrEmpty(value))
            {
                JsonObject json = JsonParser.ParseString(value);
                if (json != null)
                {
                    return json.GetInt("count");
                }
            }
            return 0;
        }

        /// <summary>
        /// Parses the "time" field written by AddCrossAdvertisementCount; DateTime.MinValue when no
        /// entry exists.
        /// </summary>
        public DateTime GetCrossAdvertisementRecently(int id)
        {
            string value = Read("CrossAdvertisement", id.ToString(), true);
            if (!string.IsNullOrEmpty(value))
            {
                JsonObject json = JsonParser.ParseString(value);
                if (json != null)
                {
                    return DateTimeHelper.FromString(json.GetString("time"));
                }
            }
            return DateTime.MinValue;
        }

        public int MaxCrossAdvertisementCount
        {
            get { return _maxCrossAdvertisementCount; }
        }

        /// <summary>
        /// A non-zero value sets the count directly; zero increments the stored count, e.g. a
        /// stored 3 becomes 4 and a missing entry becomes 1. The entry is written encrypted, raises
        /// PropertyChanged and is saved immediately. Its time is local now, formatted "yyyy-MM-dd
        /// HH:mm:ss".
        /// </summary>
        public void AddCrossAdvertisementCount(int id, int value = 0)
        {
            int count = value != 0 ? value : GetCrossAdvertisementCount(id) + 1;
            JObject json = new JObject
            {
                {"count", count},
                {"time", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss")},
            };

            Write("CrossAdvertisement", id.ToString(), json.ToString(Newtonsoft.Json.Formatting.None), true, true, true);
        }

        public AdvertisementItem NeedDisplayCrossAdvertisement { get; set; }

        // Share codes, at most 9 are kept.
        public void WriteShareCodeMark(string shareCode, string mark)
        {
            NSMutableDictionary root = _dictionary;
            NSMutableDictionary section = new NSMutableDictionary();
            int index = 0;
            foreach (ShareCodeItem item in GetShareCodes())
            {
                if (item.ShareCode.Compare(shareCode))
                {
                    item.LastDatetime = DateTime.Now;
                    item.Remark = mark;
                }

                // Renumbering from the sorted order keeps indices dense: entries that were "0-A"
                // and "4-B" come back as "0-A" and "1-B".
                string key = string.Format("{0}-{1}", index.ToString(), item.ShareCode);
                section.Add(new NSString(key), new NSString(item.Value));
                if (index >= 9)
                {
                    break;
                }
                index++;
            }

            root.Add(new NSString("ShareCodes"), section);
            SaveSetting(false);
        }

        /// <summary>
        /// Same rebuild as WriteShareCodeMark, but matches entries by DeviceId and updates their
        /// name instead of their remark.
        /// </summary>
        public void WriteShareCodeName(string deviceId, string name)
        {
            NSMutableDictionary root = _dictionary;
            NSMutableDictionary section = new NSMutableDictionary();
            int index = 0;
            foreach (ShareCodeItem item in GetShareCodes())
            {
                if (item.DeviceId.Compare(deviceId))
                {
                    item.LastDatetime = DateTime.Now;
                    item.Name = name;
                }

                string key = string.Format("{0}-{1}", index.ToString(), item.ShareCode);
                section.Add(new NSString(key), new NSString(item.Value));
                if (index >= 9)
                {
                    break;
                }
                index++;
            }

            root.Add(new NSString("ShareCodes"), section);
            SaveSetting(false);
        }

        /// <summary>
        /// Moves the given code to the front by giving it index 0 and numbering the others 1, 2, 3
        /// in their current order. Trace with A, B, C and code B: keys become "1-A", "0-B", "3-C",
        /// and the next read sorts to B, A, C. An unknown code D is added as "0-D" after "1-A",
        /// "2-B", "3-C".
        /// </summary>
        public void WriteShareCode(string shareCode, string name, string deviceId)
        {
            NSMutableDictionary root = _dictionary;
            NSMutableDictionary section = new NSMutableDictionary();
            int index = 1;
            bool found = false;
            foreach (ShareCodeItem item in GetShareCodes())
            {
                int itemIndex = index;
                if (item.ShareCode.Compare(shareCode))
                {
                    // the used code moves to the top.
                    itemIndex = 0;
                    found = true;
                    item.LastDatetime = DateTime.Now;
                    item.Name = name;
                    item.DeviceId = deviceId;
                }

                string key = string.Format("{0}-{1}", itemIndex.ToString(), item.ShareCode);
                section.Add(new NSString(key), new NSString(item.Value));
                // With 9 existing codes all 9 are written (indices 1 to 9), plus a new "0-" entry,
                // so 10 may be stored. GetShareCodes then returns only the first 9 after sorting,
                // leaving the index-9 entry out.
                if (index >= 9)
                {
                    break;
                }
                index++;
            }

            if (!found)
            {
                ShareCodeItem newItem = new ShareCodeItem()
                {
                    LastDatetime = DateTime.Now,
                    Name = name,
                    DeviceId = deviceId,
                    Remark = ""
                };
                // The code itself lives only in the key; newItem supplies the value text holding
                // the time, name, device id and empty remark.
                section.Add(new NSString(string.Format("0-{0}", shareCode)), new NSString(newItem.Value));
            }

            root.Add(new NSString("ShareCodes"), section);
            SaveSetting(false);
        }

        /// <summary>
        /// Replaces the section with an empty dictionary rather than removing the key, then saves.
        /// </summary>
        public void ClearShareCode()
        {
            NSMutableDictionary root = _dictionary;
            NSMutableDictionary section = new NSMutableDictionary();
            root.Add(new NSString("ShareCodes"), section);
            SaveSetting(false);
        }

        /// <summary>
        /// A match on either the share code or the device id qualifies; the first match in sorted
        /// order wins. Null when nothing matches.
        /// </summary>
        public ShareCodeItem GetShareCode(string shareCode)
        {
            ShareCodeItem result = null;
            List<ShareCodeItem> codes = GetShareCodes();
            if (codes != null && codes.Count > 0)
            {
                result = codes.Find(item => item.ShareCode.Compare(shareCode) || item.DeviceId.Compare(shareCode));
            }
            return result;
        }

        /// <summary>
        /// Reads _dictionary directly, so the plist must already be loaded. A missing section
        /// counts as no codes.
        /// </summary>
        public bool ExistsShareCode
        {
            get
            {
                NSMutableDictionary section = _dictionary.ValueForKey(new NSString("ShareCodes")) as NSMutableDictionary;
                if (section == null)
                {
                    section = new NSMutableDictionary();
                }

                return (ulong)section.Count > 0;
            }
        }

        /// <summary>
        /// Parses each section entry: the key "index-code" supplies Index and ShareCode, and the
        /// value is JSON with lastDatetime, name, remark and deviceId. A key without '-' uses the
        /// whole key as both index text and code. The list is sorted by Index ascending and trimmed
        /// to at most 9 items.
        /// </summary>
        public List<ShareCodeItem> GetShareCodes()
        {
            List<ShareCodeItem> codes = new List<ShareCodeItem>();
            NSMutableDictionary section = _dictionary.ValueForKey(new NSString("ShareCodes")) as NSMutableDictionary;
            if (section == null)
            {
                section = new NSMutableDictionary();
            }

            foreach (KeyValuePair<NSObject, NSObject> pair in section)
            {
                ShareCodeItem item = new ShareCodeItem();
                string[] parts = pair.Key.ToString().Split('-');
                string value = pair.Value.ToString();
                item.Index = parts[0].ToInt32();
                item.ShareCode = parts.Length > 1 ? parts[1] : parts[0];

                JsonObject json = JsonParser.ParseString(value);
                DateTime lastDatetime;
                // An unparseable or missing date leaves LastDatetime at whatever ShareCodeItem's
                // constructor set.
                if (DateTime.TryParse(json.GetString("lastDatetime"), out lastDatetime))
                {
                    item.LastDatetime = lastDatetime;
                }
                item.Name = json.GetString("name");
                item.Remark = json.GetString("remark");
                item.DeviceId = json.GetString("deviceId");
                codes.Add(item);
            }

            codes.Sort((x, y) =>
            {
                if (x.Index < y.Index)
                {
                    return -1;
                }
                if (x.Index == y.Index)
                {
                    return 0;
                }
                return 1;
            });

            // Caps the result at 9, e.g. 12 stored entries return the 9 with the lowest indices; 0
            // entries return the empty list.
            int count = codes.Count > 9 ? 9 : codes.Count;
            if (count > 0)
            {
                return codes.GetRange(0, count);
            }
            return codes;
        }

        public bool IsEncryptionMode { get; set; } = true;

        /// <summary>
        /// Never returns null: null or empty reads as "". Held in memory and persisted only inside
        /// the encrypted "airmirror_mac" blob written by WriteToPlist. The setter ignores a value
        /// that differs from the current one only in letter case.
        /// </summary>
        public string PrivateKey
        {
            get
            {
                if (string.IsNullOrEmpty(_privateKey))
                {
                    return "";
                }
                return _privateKey;
            }
            set
            {
                if (string.Compare(_privateKey, value, true) != 0)
                {
                    _privateKey = value;
                }
            }
        }

        /// <summary>
        /// Same rules as PrivateKey: "" for null, case-insensitive change test, persisted through
        /// the encrypted account blob.
        /// </summary>
        public string PublicKey
        {
            get
            {
                if (string.IsNullOrEmpty(_publicKey))
                {
                    return "";
                }
                return _publicKey;
            }
            set
            {
                if (string.Compare(_publicKey, value, true) != 0)
                {
                    _publicKey = value;
                }
            }
        }

        /// <summary>
        /// Loaded once while the field is Unknow. A stored Minimize is mapped to Close, so Minimize
        /// is never returned after a fresh load. The setter writes the enum's integer value and
        /// saves, only when it changed.
        /// </summary>
        public AirMirrorCloseType AirMirrorCloseType
        {
            get
            {
                if (_airMirrorCloseType == GarroVik.AirMirrorCloseType.Unknow)
                {
                    _airMirrorCloseType = (AirMirrorCloseType)Read("AirMirrorCloseType").ToInt32();
                    if (_airMirrorCloseType == GarroVik.AirMirrorCloseType.Minimize)
                    {
                        _airMirrorCloseType = GarroVik.AirMirrorCloseType.Close;
                    }
                }
                return _airMirrorCloseType;
            }
            set
            {
                if (_airMirrorCloseType != value)
                {
                    _airMirrorCloseType = value;
                    Write("AirMirrorCloseType", ((int)value).ToString(), false, false, true);
                }
            }
        }

        public string GetApkUrl(string sku)
        {
            string url = string.Empty;
            if (_dictApkUrls.ContainsKey(sku))
            {
                url = _dictApkUrls[sku];
            }
            return url;
        }

        /// <summary>
        /// True when the stored text matches "1" by Compare. The setter writes "1" or "0" without
        /// saving.
        /// </summary>
        public bool NotShowPushFailure
        {
            get { return Read("NotShowPushFailure").Compare("1"); }
            set { Write("NotShowPushFailure", value ? "1" : "0"); }
        }

        public string LastTimeOS
        {
            get { return Read("LastTimeOS"); }
            set { Write("LastTimeOS", value, false, false, true); }
        }

        /// <summary>
        /// Falls back to Common.GetComputerName when nothing is stored; the fallback is not written
        /// back, so the computer name is looked up again on each get.
        /// </summary>
        public string DeviceName
        {
            get
            {
                string name = Read("DeviceName");
                if (string.IsNullOrEmpty(name))
                {
                    name = Common.GetComputerName();
                }
                return name;
            }
            set { Write("DeviceName", value, false, false, true); }
        }

        /// <summary>
        /// Stored DES-encrypted under "ReplaceDomains"; the setter neither raises an event nor
        /// saves.
        /// </summary>
        public string ReplaceDomains
        {
            get { return Read("ReplaceDomains", true); }
            set { Write("ReplaceDomains", value, true); }
        }

        public int MCPushFailedViewHeight { get; set; } = 30;

        public string ExtendCreationTime
        {
            get { return Read("ExtendCreationTime"); }
            set { Write("ExtendCreationTime", value, false, false, true); }
        }

        /// <summary>
        /// Returns 0 when the key is missing or not an integer, because TryParse leaves its out
        /// value at 0.
        /// </summary>
        public int IgnoreVersion
        {
            get
            {
                int version;
                int.TryParse(Read("IgnoreVersion"), out version);
                return version;
            }
            set { Write("IgnoreVersion", value.ToString(), false, false, true); }
        }

        /// <summary>
        /// Missing or unparseable text yields the built-in default of 314572800. The setter writes
        /// without saving.
        /// </summary>
        public long StartBlockSize
        {
            get
            {
                long size;
                if (!long.TryParse(Read("StartBlockSize"), out size))
                {
                    size = 314572800L;
                }
                return size;
            }
            set { Write("StartBlockSize", value.ToString()); }
        }

        /// <summary>
        /// Cached after the first successful load. When the stored text is missing or unparseable,
        /// the current Unix time in milliseconds becomes the id and is written without saving. It
        /// reaches disk on the next SaveSetting.
        /// </summary>
        public long GACID
        {
            get
            {
                if (_gacid == 0L && !long.TryParse(Read("GACID"), out _gacid))
                {
                    _gacid = DateTimeHelper.CurrentUnixMilliseconds;
                    Write("GACID", _gacid.ToString());
                }
                return _gacid;
            }
        }

        // 32 characters id of this computer.
        public string Unique_Device_ID
        {
            get
            {
                if (string.IsNullOrEmpty(_uniqueDeviceId))
                {
                    _uniqueDeviceId = Read("Unique_Device_ID", true);
                }
                if (string.IsNullOrEmpty(_uniqueDeviceId))
                {
                    _uniqueDeviceId = Common.GetMacUUID();
                    if (_uniqueDeviceId.Length < 32)
                    {
                        _uniqueDeviceId = Common.GetMacSerialNumber() + Common.GetMacAddress();
                        if (_uniqueDeviceId.Length < 32)
                        {
                            _uniqueDeviceId += Guid.NewGuid().ToString("N").Substring(0, 32 - _uniqueDeviceId.Length);
                        }
                    }
                    else if (_uniqueDeviceId.Length > 32)
                    {
                        _uniqueDeviceId = _uniqueDeviceId.Substring(0, 32);
                    }

                    Write("Unique_Device_ID", _uniqueDeviceId, true, false, true);
                }
                return _uniqueDeviceId;
            }
        }

        /// <summary>
        /// Default 5242880 when missing or unparseable; the setter does not save.
        /// </summary>
        public long AWSBlockSize
        {
            get
            {
                long size;
                if (!long.TryParse(Read("AWSBlockSize"), out size))
                {
                    size = 5242880L;
                }
                return size;
            }
            set { Write("AWSBlockSize", value.ToString()); }
        }

        /// <summary>
        /// Default 4194304 when missing or unparseable; the setter does not save.
        /// </summary>
        public long QiniuBlockSize
        {
            get
            {
                long size;
                if (!long.TryParse(Read("QiniuBlockSize"), out size))
                {
                    size = 4194304L;
                }
                return size;
            }
            set { Write("QiniuBlockSize", value.ToString()); }
        }

        /// <summary>
        /// Default 2048 when missing or unparseable; the setter does not save.
        /// </summary>
        public int TransferBufferSize
        {
            get
            {
                int size;
                if (!int.TryParse(Read("TransferBufferSize"), out size))
                {
                    size = 2048;
                }
                return size;
            }
            set { Write("TransferBufferSize", value.ToString()); }
        }

        /// <summary>
        /// Derived only from Common.IsDebug; nothing is stored.
        /// </summary>
        public string AppType
        {
            get
            {
                if (Common.IsDebug)
                {
                    return "debug";
                }
                return "release";
            }
        }

        public bool IsOnFullScreenAppSpace
        {
            get { return _isOnFullScreenAppSpace; }
            set { _isOnFullScreenAppSpace = value; }
        }

        public bool CheckSoftUpdateWhenExitFullScreenAppSpace { get; set; }

        /// <summary>
        /// Returns 0 when the key is missing or not a long. Setting it first clears TerminateTime
        /// (saved) and OtherDayTime (written only), then writes and saves the launch time, so all
        /// three are on disk together.
        /// </summary>
        public long LaunchTime
        {
            get
            {
                long time = 0L;
                string value = Read("LaunchTime");
                if (!string.IsNullOrEmpty(value))
                {
                    long.TryParse(value, out time);
                }
                return time;
            }
            set
            {
                TerminateTime = 0L;
                OtherDayTime = 0L;
                Write("LaunchTime", value.ToString(), false, false, true);
            }
        }

        /// <summary>
        /// "0" when nothing is stored; the setter saves immediately.
        /// </summary>
        public string BugType
        {
            get
            {
                string value = Read("BugType");
                if (string.IsNullOrEmpty(value))
                {
                    value = "0";
                }
                return value;
            }
            set { Write("BugType", value, false, false, true); }
        }

        public string BugID
        {
            get
            {
                string value = Read("BugID");
                if (string.IsNullOrEmpty(value))
                {
                    value = "0";
                }
                return value;
            }
            set { Write("BugID", value, false, false, true); }
        }

        /// <summary>
        /// 0 when missing or unparseable; the setter saves immediately.
        /// </summary>
        public long TerminateTime
        {
            get
            {
                long time = 0L;
                string value = Read("TerminateTime");
                if (!string.IsNullOrEmpty(value))
                {
                    long.TryParse(value, out time);
                }
                return time;
            }
            set { Write("TerminateTime", value.ToString(), false, false, true); }
        }

        /// <summary>
        /// The setter passes only two flags, so it neither raises an event nor saves; LaunchTime's
        /// setter saves it indirectly.
        /// </summary>
        public long OtherDayTime
        {
            get
            {
                long time = 0L;
                string value = Read("OtherDayTime");
                if (!string.IsNullOrEmpty(value))
                {
                    long.TryParse(value, out time);
                }
                return time;
            }
            set { Write("OtherDayTime", value.ToString(), false, false); }
        }

        public int RetryConnectPushCount { get; set; }

        public bool Ann_Collect { get; set; }

        public string Ann_Token_Salt { get; set; }

        public bool EnableSendPushStat { get; set; }

        public bool EnableSendFailPushStat { get; set; } = true;

        public bool EnableSendSuccesPushStat { get; set; }

        public bool EnablePreSendSuccesPushStat { get; set; }

        // raise PropertyChanged on the main thread.
        void OnPropertyChanged(string callFrom, string itemKey)
        {
            if (!NSThread.IsMain)
            {
                _mainThreadInvoker.BeginInvokeOnMainThread(() => OnPropertyChanged(callFrom, itemKey));
                return;
            }

            PropertyChanged?.Invoke(this, new AirEventArgs(callFrom, itemKey));
        }

        /// <summary>
        /// Loaded once with a default of 5 when the key is empty. The setter accepts any number,
        /// including values Parse would replace, and saves immediately.
        /// </summary>
        public int MaxConnectDevices
        {
            get
            {
                if (_maxConnectDevices == -1)
                {
                    _maxConnectDevices = Read<int>(() => Read("maxDevices"), 5);
                }
                return _maxConnectDevices;
            }
            set
            {
                _maxConnectDevices = value;
                Write("maxDevices", _maxConnectDevices.ToString(), false, false, true);
            }
        }

        public string AndroidProductsUrl { get; set; } = "";

        /// <summary>
        /// Stored as "1" or "0"; a missing key reads as 0, so play control is off until a server
        /// config or the setter enables it.
        /// </summary>
        public bool AllowPlayControl
        {
            get
            {
                if (_allowPlayControl == -1)
                {
                    _allowPlayControl = Read<int>(() => Read("allowPlayProtocol"), 0);
                }
                return _allowPlayControl == 1;
            }
            set
            {
                _allowPlayControl = value ? 1 : 0;
                Write("allowPlayProtocol", _allowPlayControl.ToString(), false, false, true);
            }
        }

        /// <summary>
        /// Re-reads the plist on every get. A port is returned only when its text occurs within
        /// "80,443,9001,9002", otherwise "". The setter compares against the field the last get
        /// refreshed and saves only on change.
        /// </summary>
        public string PushPort
        {
            get
            {
                _pushPort = Read("PushPort");
                if (!string.IsNullOrEmpty(_pushPort) && "80,443,9001,9002".IndexOf(_pushPort) != -1)
                {
                    return _pushPort;
                }
                return "";
            }
            set
            {
                if (!_pushPort.Compare(value))
                {
                    _pushPort = value;
                    Write("PushPort", value, false, false, true);
                }
            }
        }

        /// <summary>
        /// 0 when the stored text is missing or not an integer. The setter writes only on change
        /// and does not save.
        /// </summary>
        public int DoNotDisburb
        {
            get
            {
                if (_doNotDisburb == -1)
                {
                    int result;
                    int.TryParse(Read("DoNotDisburb"), out result);
                    _doNotDisburb = result;
                }
                return _doNotDisburb;
            }
            set
            {
                if (_doNotDisburb != value)
                {
                    _doNotDisburb = value;
                    Write("DoNotDisburb", value.ToString());
                }
            }
        }

        /// <summary>
        /// A missing key counts as enabled (1) without being written. A present but non-numeric
        /// value parses to 0, which reads as disabled.
        /// </summary>
        public bool AutoDownloadClound
        {
            get
            {
                if (_autoDownloadCloud == -1)
                {
                    if (Exists("AutoDownloadCloud"))
                    {
                        int result;
                        int.TryParse(Read("AutoDownloadCloud"), out result);
                        _autoDownloadCloud = result;
                    }
                    else
                    {
                        _autoDownloadCloud = 1;
                    }
                }
                return _autoDownloadCloud == 1;
            }
            set
            {
                _autoDownloadCloud = value ? 1 : 0;
                Write("AutoDownloadCloud", _autoDownloadCloud.ToString());
            }
        }

        /// <summary>
        /// Being on a full-screen app space with FullScreenDND equal to 1 forces do-not-disturb,
        /// even when DoNotDisburb itself is 0.
        /// </summary>
        public bool IsDoNotDisburb
        {
            get
            {
                if (FullScreenDND == 1 && IsOnFullScreenAppSpace)
                {
                    return true;
                }
                return DoNotDisburb == 1;
            }
        }

        public bool IsFirstShowFullScreen
        {
            get
            {
                if (Exists("FirstShowFullScreen"))
                {
                    return false;
                }
                return Read("FirstShowFullScreen") == "1";
            }
        }

        public void SetFirstShowFullScreen()
        {
            Write("FirstShowFullScreen", "1");
        }

        /// <summary>
        /// 0 when missing or unparseable; Default sets it to 1. The setter writes only on change
        /// and does not save.
        /// </summary>
        public int TurnVoicePrompts
        {
            get
            {
                if (_turnVoicePrompts == -1)
                {
                    int result;
                    int.TryParse(Read("TurnVoicePrompts"), out result);
                    _turnVoicePrompts = result;
                }
                return _turnVoicePrompts;
            }
            set
            {
                if (_turnVoicePrompts != value)
                {
                    _turnVoicePrompts = value;
                    Write("TurnVoicePrompts", value.ToString());
                }
            }
        }

        /// <summary>
        /// While the field is -1 the getter parses the stored enum text each time without caching
        /// it; a missing or unknown value gives Never. The setter stores the enum name, which
        /// Enum.TryParse reads back, and caches the int.
        /// </summary>
        public CloseNotifyTimeEnum CloseSMSNotifyTime
        {
            get
            {
                CloseNotifyTimeEnum time = CloseNotifyTimeEnum.Never;
                if (_closeSmsNotifyTime == -1)
                {
                    if (!Enum.TryParse(Read("CloseSMSNotifyTime"), out time))
                    {
                        time = CloseNotifyTimeEnum.Never;
                    }
                }
                else
                {
                    time = (CloseNotifyTimeEnum)_closeSmsNotifyTime;
                }
                return time;
            }
            set
            {
                if (_closeSmsNotifyTime != (int)value)
                {
                    _closeSmsNotifyTime = (int)value;
                    Write("CloseSMSNotifyTime", value.ToString());
                }
            }
        }

        /// <summary>
        /// Same scheme as CloseSMSNotifyTime, but the fallback is t7.
        /// </summary>
        public CloseNotifyTimeEnum CloseNotifyTime
        {
            get
            {
                CloseNotifyTimeEnum time = CloseNotifyTimeEnum.t7;
                if (_closeNotifyTime == -1)
                {
                    if (!Enum.TryParse(Read("CloseNotifyTime"), out time))
                    {
                        time = CloseNotifyTimeEnum.t7;
                    }
                }
                else
                {
                    time = (CloseNotifyTimeEnum)_closeNotifyTime;
                }
                return time;
            }
            set
            {
                if (_closeNotifyTime != (int)value)
                {
                    _closeNotifyTime = (int)value;
                    Write("CloseNotifyTime", value.ToString());
                }
            }
        }

        /// <summary>
        /// Maps the enum to seconds, e.g. t15 gives 15. Never and any unlisted member give 0.
        /// </summary>
        public int CloseNotifySecond
        {
            get
            {
                int seconds = 0;
                switch (CloseNotifyTime)
                {
                    case CloseNotifyTimeEnum.Never:
                        seconds = 0;
                        break;
                    case CloseNotifyTimeEnum.t5:
                        seconds = 5;
                        break;
                    case CloseNotifyTimeEnum.t7:
                        seconds = 7;
                        break;
                    case CloseNotifyTimeEnum.t15:
                        seconds = 15;
                        break;
                    case CloseNotifyTimeEnum.t30:
                        seconds = 30;
                        break;
                    case CloseNotifyTimeEnum.t60:
                        seconds = 60;
                        break;
                }
                return seconds;
            }
        }

        /// <summary>
        /// Must run before other settings are used. InitialPlist restores account data first.
        /// IsFirstRun captures the first-startup flag before it is cleared, so it stays true for
        /// this whole session. Clearing writes "0" and saves, then Default applies first-run
        /// values.
        /// </summary>
        public void Initial()
        {
            InitialPlist();

            IsFirstRun = IsFirstStartup;
            if (IsFirstStartup)
            {
                IsFirstStartup = false;
                Default();
            }
        }

        //  plist.
        void InitialPlist()
        {
            // config.
            string jsonString = "";

            jsonString = Read("airmirror_mac", true);

            if(string.IsNullOrEmpty(jsonString) == false)
            {
                JObject json = jsonString.ToJObject();
                if(json != null)
                {
                    _strUserAccount = json.GetValue<string>("acc");
                    _strAccountID = json.GetValue<string>("account_id");
                    _strDeviceID = json.GetValue<string>("deviceid");
                    _publicKey = json.GetValue<string>("um_pb");
                    _privateKey = json.GetValue<string>("um_pk");

                    // sign in.
                    JObject tokenJson = json.GetValue<JObject>("token");
                    if(tokenJson != null)
                    {
                        string data = tokenJson.GetValue<string>("data");
                        string token = tokenJson.GetValue<string>("token");
                        string refreshToken = tokenJson.GetValue<string>("refresh_token");
                        int expiry = tokenJson.GetValue<int>("expiry");
                        int refreshExpiry = tokenJson.GetValue<int>("refresh_expiry");
                        long lastTime = tokenJson.GetValue<long>("lastTime");

                        // A token is rebuilt only when its "data" field is non-empty. Missing
                        // token strings become "". Assigning MainToken calls SaveSetting, so the
                        // file is rewritten during start-up.
                        if (string.IsNullOrEmpty(data) == false)
                        {
                            TokenInfo temp = new TokenInfo(data)
                            {
                                Token = token ?? "",
                                RefreshToken = refreshToken ?? "",
                                TokenExpired = expiry,
                                RefreshTokenExpired = refreshExpiry,
                                LastTokenTime = lastTime
                            };
                            MainToken = temp;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Never returns null: a fresh TokenInfo seeded with AirHelper.Mode_Type's text is created
        /// on demand. The setter saves the plist, which also re-serializes the token through
        /// WriteToPlist.
        /// </summary>
        public TokenInfo MainToken
        {
            get
            {
                if(_mainToken == null)
                {
                    _mainToken = new TokenInfo(AirHelper.Mode_Type.ToString());
                }
                return _mainToken;
            }
            set
            {
                _mainToken = value;
                SaveSetting(false);
            }
        }

        /// <summary>
        /// Serializes account fields and the key pair into one JSON object and stores it encrypted
        /// under "airmirror_mac", without saving. An invalid token is stored as an empty object, so
        /// InitialPlist finds no "data" and leaves MainToken unset on the next start.
        /// </summary>
        void WriteToPlist()
        {
            // config.
            JObject json = new JObject 
            {
                {"acc", UserAccount},
                {"account_id", AccountID},
                {"deviceid", DeviceID},
                {"um_pb", PublicKey},
                {"um_pk", PrivateKey},
                {"token", MainToken.IsValid ? MainToken.JObject: new JObject()},
            };

            Write("airmirror_mac", json.ToString(Newtonsoft.Json.Formatting.None), true, false);
        }

        /// <summary>
        /// Reloads "Language2nd" when not cached yet or when SetValue marked the key. Both an
        /// integer and an enum name are accepted, e.g. "2" casts to the enum and "zh_TW" parses by
        /// name; anything else gives EN. The setter stores the enum name, raises PropertyChanged
        /// and does not save.
        /// </summary>
        public LanguageEnum Language
        {
            get
            {
                LanguageEnum language = LanguageEnum.EN;
                if ((LanguageInt == -1 || RemoveKeyFromList("Language2nd")) )
                {
                    string lan = Read("Language2nd");
                    int languageInt;
                    if (int.TryParse(lan, out languageInt))
                    {
                        LanguageInt = languageInt;
                        language = (LanguageEnum)languageInt;
                    }
                    else
                    {
                        if (!Enum.TryParse(lan, out language))
                        {
                            language = LanguageEnum.EN;
                        }
                        LanguageInt = (int)language;
                    }
                }
                else
                {
                    language = (LanguageEnum)LanguageInt;
                }

                return language;
            }
            set
            {
                if (LanguageInt != (int)value)
                {
                    LanguageInt = (int)value;
                    Write("Language2nd", value.ToString(), false, true);
                }
            }
        }

        // auto .
        public bool OutputVideoInfo {
            get { 
                if (string.IsNullOrEmpty(_strShouldOutputVideoInfo))
                {
                    string tmp = Read("ShouldOutputVideoInfo");

                    if (string.IsNullOrEmpty(tmp))
                    {
                        _strShouldOutputVideoInfo = "1";
                    }
                    else
                    {
                        _strShouldOutputVideoInfo = tmp;
                    }
                }
                    
                return _strShouldOutputVideoInfo == "1"; 
            }
            set { 
                _strShouldOutputVideoInfo = value ? "1" : "0";

                Write("ShouldOutputVideoInfo", _strShouldOutputVideoInfo);
            }
        }

        /// <summary>
        /// Fixed JSON naming "en" as the default and listing the supported language tags; nothing
        /// is read from the plist.
        /// </summary>
        public string LanguageString
        {
            get{
                return "{\"AirMirror\":{\"DefaultLanguage\":\"en\",\"SupportedLanguages\":[\"zh-cn\",\"zh-tw\",\"en\",\"ja\",\"ru\",\"pt-br\",\"es\",\"fr\",\"it\",\"de\",\"tr\"]}}";
            }
        }

        /// <summary>
        /// Fixed JSON table of quality and frame-rate levels (LOW, MIDDLE, HIGH and sometimes MAX).
        /// It is grouped by target: Android, Android2, iOS split into webrtc and nvenc, and
        /// Desktop. Then by scene: default, Shopping, Movie, News. The numbers are literal values
        /// with no plist override.
        /// </summary>
        public string ImageQualityString
        {
            get
            {
                return "{\"ImageQuality\":{\"Android\":{\"default\":{\"Quality\":{\"LOW\":40,\"HIGH\":80,\"MIDDLE\":60},\"Fps\":{\"MAX\":60,\"LOW\":30,\"HIGH\":60,\"MIDDLE\":0}},"
                    + "\"Shopping\":{\"Quality\":{\"LOW\":40,\"HIGH\":70,\"MIDDLE\":50},\"Fps\":{\"MAX\":60,\"LOW\":30,\"HIGH\":60,\"MIDDLE\":0}},"
                    + "\"Movie\":{\"Quality\":{\"LOW\":30,\"HIGH\":60,\"MIDDLE\":40},\"Fps\":{\"MAX\":60,\"LOW\":30,\"HIGH\":60,\"MIDDLE\":0}},"
                    + "\"News\":{\"Quality\":{\"LOW\":50,\"HIGH\":90,\"MIDDLE\":60},\"Fps\":{\"MAX\":60,\"LOW\":30,\"HIGH\":60,\"MIDDLE\":0}}},"
                    + "\"Android2\":{\"default\":{\"Quality\":{\"LOW\":50,\"HIGH\":90,\"MIDDLE\":90},\"Fps\":{\"MAX\":120,\"LOW\":30,\"HIGH\":90,\"MIDDLE\":120}}},"
                    + "\"iOS\":{\"webrtc\":{\"default\":{\"Quality\":{\"LOW\":40,\"HIGH\":80,\"MIDDLE\":60},\"Fps\":{\"MAX\":30,\"LOW\":20,\"HIGH\":30,\"MIDDLE\":0}},\"Shopping\":{\"Quality\":{\"LOW\":40,\"HIGH\":70,\"MIDDLE\":50},\"Fps\":{\"MAX\":30,\"LOW\":30,\"HIGH\":30,\"MIDDLE\":0}},\"Movie\":{\"Quality\":{\"LOW\":30,\"HIGH\":60,\"MIDDLE\":40},\"Fps\":{\"MAX\":30,\"LOW\":30,\"HIGH\":30,\"MIDDLE\":0}},\"News\":{\"Quality\":{\"LOW\":50,\"HIGH\":99,\"MIDDLE\":60},\"Fps\":{\"MAX\":30,\"LOW\":30,\"HIGH\":30,\"MIDDLE\":0}}},"
                    + "\"nvenc\":{\"default\":{\"Quality\":{\"LOW\":40,\"HIGH\":70,\"MIDDLE\":50},\"Fps\":{\"MAX\":30,\"LOW\":20,\"HIGH\":30,\"MIDDLE\":0}},\"Shopping\":{\"Quality\":{\"LOW\":40,\"HIGH\":60,\"MIDDLE\":50},\"Fps\":{\"MAX\":30,\"LOW\":20,\"HIGH\":30,\"MIDDLE\":0}},\"Movie\":{\"Quality\":{\"LOW\":30,\"HIGH\":60,\"MIDDLE\":40},\"Fps\":{\"MAX\":30,\"LOW\":20,\"HIGH\":30,\"MIDDLE\":0}},\"News\":{\"Quality\":{\"LOW\":50,\"HIGH\":80,\"MIDDLE\":60},\"Fps\":{\"MAX\":30,\"LOW\":30,\"HIGH\":30,\"MIDDLE\":30}}}},"
                    + "\"Desktop\":{\"Quality\":{\"LOW\":50,\"HIGH\":80,\"MIDDLE\":60},\"Fps\":{\"LOW\":30,\"HIGH\":60,\"MIDDLE\":30,\"MAX\":60}}}}";
            }
        }

        /// <summary>
        /// Fixed JSON with HIGH, MIDDLE and LOW entries, each a comma-separated list of
        /// slash-separated number pairs, plus version and date fields.
        /// </summary>
        public string ImageFramesString
        {
            get
            {
                return "{\"ImageFrames\":{\"version\":1.3,\"date\":20220922,\"HIGH\":\"1/1,30/10,60/20,90/40,120/40,144/40,175/40,220/40,260/40\",\"MIDDLE\":\"1/1,20/5,30/15,60/25,90/40,120/40,144/40\",\"LOW\":\"1/1,20/5,30/15,60/25,90/40,120/40,144/40\"}}";
            }
        }

        /// <summary>
        /// The first get reads the stored port (58000 when missing) and returns it without
        /// incrementing. Every later get increments, saves and returns the new number. Example:
        /// 58000, then 58001, 58002. After a restart the first get returns the last saved number
        /// again.
        /// </summary>
        public int AndroidPlayPort
        {
            get
            {
                if (_androidPlayPort == -1)
                {
                    _androidPlayPort = Read<int>(() => Read("AndroidPlayPort"), 58000);
                }
                else
                {
                    _androidPlayPort++;
                    Write("AndroidPlayPort", _androidPlayPort.ToString(), false, false, true);
                }

                return _androidPlayPort;
            }
        }

        // URL 
        public string FilterLanguageName
        {
            get
            {
                // is english-us., change to en.
                string lan = LanguageOfUrl.ToLower();
                switch (lan)
                {
                    case "zh-cn":
                    case "zh-tw":
                    case "ru":
                    case "en":
                    case "jp":
                    case "pt-br":
                    case "fr":
                    case "it":
                    case "de":
                    case "nl_be":
                    case "tr":
                        break;
                    default:
                        lan = "en";
                        break;
                }

                return lan;
            }
        }

        public string[] Languages
        {
            get
            {
                return new string[] {
                    "zh-cn",
                    "zh-tw",
                    "en",
                    "jp",
                    "it",
                    "de",
                    "fr",
                    "pt-br",
                    "nl_be",
                    "tr",
                    "ru",
                    "es"
                };
            }
        }

        /// <summary>
        /// Re-reads the plist on every get, which also refreshes the field the setter compares
        /// against; the setter saves only on change.
        /// </summary>
        public string LastUpdateVersion
        {
            get
            {
                string tempVersion = Read("LastUpdateVersion");
                if (string.IsNullOrEmpty(tempVersion))
                {
                    _strLastUpdateVersion = "";
                }
                else
                {
                    _strLastUpdateVersion = tempVersion;
                }
                return _strLastUpdateVersion;
            }
            set
            {
                if (!_strLastUpdateVersion.Compare(value))
                {
                    _strLastUpdateVersion = value;
                    Write("LastUpdateVersion", value, false, false, true);
                }
            }
        }

        public string Version
        {
            get
            {
                string tempVersion = Read("Version");
                if (string.IsNullOrEmpty(tempVersion))
                {
                    _strVersion = "1.0.0.0";
                }
                else
                {
                    _strVersion = tempVersion;
                }

                return _strVersion;
            }
            set
            {
                if (!_strVersion.Compare(value))
                {
                    _strVersion = value;
                    Write("Version", value, false, false, true);
                }
            }
        }

        // app.
        public string AllowPromptVersion
        {
            get { 
                string tempVersion = Read("AllowPromptVersion");
                if (string.IsNullOrEmpty(tempVersion))
                {
                    _strAllowPromptVersion = "0.0.0.0";
                }
                else
                {
                    _strAllowPromptVersion = tempVersion;
                }

                return _strAllowPromptVersion; 
            }
            set
            {
                if (!_strAllowPromptVersion.Compare(value))
                {
                    _strAllowPromptVersion = value;
                    Write("AllowPromptVersion", value, false, false, true);
                }
            }
        }

        // Mac App Store app.
        public bool IsAppStoreMode {
            get;
            set;
        }

        public string LanguageOfUrl
        {
            // Lowercases CurrentUILanguage and rewrites "en-us" to "en", e.g. "en-US" gives "en".
            get { return CurrentUILanguage.ToLower().Replace("en-us", "en"); }
        }

        public string CurrentUILanguage
        {
            // Filled from LanguageName on first use and then cached. A later change to Language
            // does not update it unless the setter assigns a new value or an empty one.
            get{
                if(string.IsNullOrEmpty(_strCurrentUILanguage))
                {
                    _strCurrentUILanguage = LanguageName;
                }
                return _strCurrentUILanguage;
            }
            set {
                _strCurrentUILanguage = value;
            }
        }

        public string DefaultLanguage
        {
            get
            {
                return "en";
            }
        }

        public string LanguageName
        {
            // Maps the enum to a tag, e.g. zh_TW gives "zh-TW" and PT_BR gives "pt-br". The
            // initial "zh-CN" is always overwritten because the switch has a default branch
            // returning "en".
            get {  
                string language = "zh-CN";
                switch (Language)
                {
                    case LanguageEnum.zh_CN:
                        language = "zh-CN";
                        break;
                    case LanguageEnum.zh_TW:
                        language = "zh-TW";
                        break;
                    case LanguageEnum.EN:
                        language = "en";
                        break;
                    case LanguageEnum.JP:
                        language = "jp";
                        break;
                    case LanguageEnum.RU:
                        language = "ru";
                        break;
                    case LanguageEnum.PT_BR:
                        language = "pt-br";
                        break;
                    case LanguageEnum.ES:
                        language = "es";
                        break;
                    case LanguageEnum.FR:
                        language = "fr";
                        break;
                    case LanguageEnum.IT:
                        language = "it";
                        break;
                    case LanguageEnum.DE:
                        language = "de";
                        break;
                    default:
                        language = "en";
                        break;
                }
                return language; 
            }
        }

        /// <summary>
        /// A missing key writes "30" (without saving) and uses 30. Unparseable, zero or negative
        /// stored values also become 30 but are not rewritten. The result is cached for the process
        /// lifetime.
        /// </summary>
        public int SmallestCacheDays
        {
            get
            {
                if (_days == -1)
                {
                    if (Exists("smallest_cache_days"))
                    {
                        int result;
                        if (int.TryParse(Read("smallest_cache_days"), out result))
                        {
                            _days = result; 
                        }

                    }
                    else
                    {
                        Write("smallest_cache_days", "30");
                    }

                    if (_days <= 0)
                    {
                        _days = 30;
                    }
                }

                return _days;
            }
        }

        public string ScreenshotPath
        {
            get
            {
                // Loads once. It falls back to Folder.DocFolder when nothing is stored or when
                // Folder.CreateFolder reports failure for the stored path. The fallback is cached
                // but not written.
                if (string.IsNullOrEmpty(_screenShotPath))
                {
                    var path = Read("ScreenShotPath"); 
                    if (string.IsNullOrEmpty(path))
                    {
                        path = Folder.DocFolder;
                    }
                    if (!Folder.CreateFolder(path))
                    {
                        path = Folder.DocFolder;
                    }
                    _screenShotPath = path;
                }
                    
                return _screenShotPath;
            }

            set{ 
                // The case-insensitive comparison means a path that differs only in letter case is
                // not stored. The write does not save.
                if (string.Compare(_screenShotPath, value, true) != 0)
                { 
                    _screenShotPath = value;                    
                    Write("ScreenShotPath", value.ToString());
                }
            }
        }

        //receivedfile
        public string ReceivedFilePath
        {
            get
            {
                // Same fallback chain as ScreenshotPath, ending at Folder.DocFolder; Default
                // itself stores Folder.DownloadFolder here.
                if(string.IsNullOrEmpty(_receivedFilePath))
                {
                    var path = Read("ReceivedFilePath"); 
                    if (string.IsNullOrEmpty(path))
                    {
                        path = Folder.DocFolder;
                    }
                    if (!Folder.CreateFolder(path))
                    {
                        path = Folder.DocFolder;
                    }
                    _receivedFilePath = path;
                }

                return _receivedFilePath;
            }

            set
            {
                if (string.Compare(_receivedFilePath, value, true) != 0)
                {
                    _receivedFilePath = value;
                    Write("ReceivedFilePath", value.ToString());
                }
            }
        }

        /// <summary>
        /// A missing key reads as 1, so the tip shows until turned off; the setter saves
        /// immediately.
        /// </summary>
        public bool ShowControlTip
        {
            get {
                if (_showControlTip == -1)
                {
                    _showControlTip = Read<int>(() => Read("ShowControlTip"), 1);
                }

                return _showControlTip == 1;
            }
            set {
                _showControlTip = value ? 1 : 0;

                Write("ShowControlTip", _showControlTip.ToString(), false, false, true);
            }
        }

        // USB
        public bool AllowUsbConnect
        {
            get 
            {
                if (_allowUsbConnect == -1)
                {
                    _allowUsbConnect = Read<int>(() => Read("AllowUsbConnect"), 0);
                }
                return _allowUsbConnect == 1;
            }
            set {
                _allowUsbConnect = value ? 1 : 0;
                Write("AllowUsbConnect", _allowUsbConnect.ToString(), false, false, true);
            }
        }

        /// <summary>
        /// A missing key reads as 1; the setter saves.
        /// </summary>
        public bool AlwaysShowTrialAlert
        {
            get
            {
                if (_alwaysShowTrialAlert == -1)
                {
                    _alwaysShowTrialAlert = Read<int>(() => Read("AlwaysShowTrialAlert"), 1);
                }

                return _alwaysShowTrialAlert == 1;
            }
            set
            {
                _alwaysShowTrialAlert = value ? 1 : 0;

                Write("AlwaysShowTrialAlert", _alwaysShowTrialAlert.ToString(), false, false, true);
            }
        }

        // sign in state
        public LoginStatusEnum LoginStatus { get; set; } = LoginStatusEnum.NotChecked;

        // after sign in trial mode
        public bool GetTrialAfterLogin { get; set; } = false;

        // trial mode
        public bool HasShowTrialAlert { get; set; } = false;

        // Date: Sign in
        public DateTime LastShowTrialAlertForLogin
        {
            // The date is stored as DateTime.ToString text in the current culture and parsed back
            // with TryParse. Missing or unparseable text yields DateTime.MinValue, whose text is
            // then cached so later gets skip the plist. The setter writes without saving.
            get 
            {
                if(string.IsNullOrEmpty(_lastShowTrialAlertForLogin))
                {
                    _lastShowTrialAlertForLogin = Read("LastShowTrialAlertForLogin2", false);
                    if(string.IsNullOrEmpty(_lastShowTrialAlertForLogin))
                    {
                        _lastShowTrialAlertForLogin = DateTime.MinValue.ToString();
                        return DateTime.MinValue;
                    }
                }

                DateTime result;
                if(DateTime.TryParse(_lastShowTrialAlertForLogin, out result))
                {
                    return result;
                }
                _lastShowTrialAlertForLogin = DateTime.MinValue.ToString();

                return DateTime.MinValue;
            }
            set {
                _lastShowTrialAlertForLogin = value.ToString();
                Write("LastShowTrialAlertForLogin2", _lastShowTrialAlertForLogin);
            }
        }

        // Date: Not sign in.
        public DateTime LastShowTrialAlertForNotLogin
        {
            // Same storage and fallback rules as LastShowTrialAlertForLogin, under the
            // "LastShowTrialAlertForNotLogin2" key.
            get
            {
                if(string.IsNullOrEmpty(_lastShowTrialAlertForNotLogin))
                {
                    _lastShowTrialAlertForNotLogin = Read("LastShowTrialAlertForNotLogin2", false);
                    if(string.IsNullOrEmpty(_lastShowTrialAlertForNotLogin))
                    {
                        _lastShowTrialAlertForNotLogin = DateTime.MinValue.ToString();
                        return DateTime.MinValue;
                    }
                }

                DateTime result;
                if(DateTime.TryParse(_lastShowTrialAlertForNotLogin, out result))
                {
                    return result;
                }
                _lastShowTrialAlertForNotLogin = DateTime.MinValue.ToString();

                return DateTime.MinValue;
            }
            set{
                _lastShowTrialAlertForNotLogin = value.ToString();
                Write("LastShowTrialAlertForNotLogin2", _lastShowTrialAlertForNotLogin);
            }
        }

        // Trial day
        public int? TrialDays { get; set; }

        /// <summary>
        /// 0 when missing or unparseable; the setter writes only on change and does not save.
        /// </summary>
        public int UseAirMirror
        {
            get {
                if (_useAirMirror == -1)
                {
                    int tempValue;
                    int.TryParse(Read("UseAirMirror"), out tempValue);
                    _useAirMirror = tempValue;
                }
                return _useAirMirror;
            }
            set {
                if (_useAirMirror != value)
                {
                    _useAirMirror = value;

                    Write("UseAirMirror", value.ToString());
                }
            }
        }

        // Dock.
        public bool HideDock {
            // Re-read on every get; only a stored "1" hides the Dock. The setter saves
            // immediately.
            get { 
                int intHideDock;
                if (!int.TryParse(Read("HideDock"), out intHideDock))
                {
                    intHideDock = 0;
                }
                return intHideDock == 1; 
            }
            set{ 
                
                Write("HideDock", value ? "1" : "0", false, false, true);
            }
        }

        public int FullScreenDND
        {
            // A missing value means 1 (on). A present but non-numeric value leaves TryParse's out
            // value at 0, which reads as off. The result is cached until the setter changes it.
            get {
                if (DoNotDisburbWhileInFullScreen == -1)
                {
                    int result = 1;
                    string dnd = Read("DoNotDisburbWhileInFullScreen");
                    if (string.IsNullOrEmpty(dnd))
                    {
                        result = 1;
                    }
                    else
                    {
                        int.TryParse(dnd, out result);
                    }
                    DoNotDisburbWhileInFullScreen = result;
                }
                return DoNotDisburbWhileInFullScreen;
            }
            set {
                if (DoNotDisburbWhileInFullScreen != value)
                {
                    DoNotDisburbWhileInFullScreen = value;
                    Write("DoNotDisburbWhileInFullScreen", value.ToString());
                }
            }
        }

        // account ID.
        public string AccountID
        {
            // Memory only; persisted inside the encrypted account blob by WriteToPlist and
            // restored by InitialPlist.
            get {
                if (string.IsNullOrEmpty(_strAccountID))
                {
                    return "";
                }

                return _strAccountID; 
            }

            set {
                _strAccountID = value;
            }
        }

        public string DeviceID
        {
            get { return _strDeviceID; }
            set { _strDeviceID = value; }
        }

        public string UserAccount
        {
            // Returns "" for null; the setter skips values that differ only in letter case. It is
            // persisted through the account blob.
            get { 
                if (string.IsNullOrEmpty(_strUserAccount))
                {
                    return "";
                }

                return _strUserAccount; 
            }

            set{
                if(string.Compare(_strUserAccount, value, true) != 0)
                {
                    _strUserAccount = value;
                } 
            }
        }

        // file.原有功能迁移 
        public bool AutoLogin
        {
            // Reloads "AutoLogin2" when nothing is cached or after SetValue marked the key; only
            // "1" means true. The setter compares against the cached text, so before any get has
            // run a null cache always triggers a write. The write saves immediately.
            get 
            {
                if (string.IsNullOrEmpty(_autoLogin) || RemoveKeyFromList("AutoLogin2"))
                {
                    _autoLogin = Read("AutoLogin2");
                }
                if (string.Compare(_autoLogin, "1") == 0)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
            set {
                string valueString = "0";
                if (value)
                {
                    valueString = "1";
                }

                if (string.Compare(_autoLogin, valueString, true) != 0)
                {
                    _autoLogin = valueString;

                    Write("AutoLogin2", valueString, false, false, true);
                }
            }
        }

        public bool IsLaunchAtLogin { get; set; } = false;

        public bool AutoStart
        {
            // Re-read on every get; a missing or non-numeric value is false. The setter saves
            // immediately.
            get
            {
                int intStartWithSystem = -1;
                string startWithSystem = Read("StartWithSystem");
                if (!string.IsNullOrEmpty(startWithSystem))
                {
                    int.TryParse(startWithSystem, out intStartWithSystem);
                }

                return intStartWithSystem == 1;
            }
            set{
                Write("StartWithSystem", value ? "1" : "0", false, false, true);
            }
        }

        // bluetooth
        public bool ShowOSBluetoothPrompt {
            // Missing or "1" means show the prompt; only an explicit other value such as "0" hides
            // it. The key is spelled "SysBluetouth" in the file and must stay that way to keep
            // existing settings.
            get{
                string sysBluetooth = Read("SysBluetouth");
                if (string.IsNullOrEmpty(sysBluetooth) || sysBluetooth == "1")
                {
                    return true;
                }

                return false;
            }
            set{
                Write("SysBluetouth", value ? "1" : "0", false, false, true);
            }
        }

        public bool IsFirstStartup {
            // Missing or "1" means first startup, so a fresh plist is treated as a first run.
            // Initial clears it by writing "0" and saving.
            get
            {
                string firstStartup = Read("FirstStartup");
                if (string.IsNullOrEmpty(firstStartup) || firstStartup == "1")
                {
                    return true;
                }

                return false;
            }
            set {
                Write("FirstStartup", value ? "1" : "0", false, false, true);
            }
        }

        public bool IsFirstRun {
            get { return _isFirstRun; } 
            set { _isFirstRun = value; }
        }

        //  push id.
        // Long.MAX_VALUE = 9223372036854775807L
        // JavaScript.js can't recevie long integer.
        // JavaScript long Number.MaxString(9007199254740991) is 0xFFFFFFFFFFFFF
        public long LatestPushMid
        {
            // Parsed as a long; 0 when missing or unparseable. The setter writes without saving.
            get {
                long l = 0L;
                string latestMid = Read("LatestPushMid");
                if (!string.IsNullOrEmpty(latestMid))
                {
                    long.TryParse(latestMid, out l);
                }
                return l;
            }
            set {
                Write("LatestPushMid", value.ToString()); 
            }
        }

        /// <summary>
        /// Duplicate prefixes for the same device are kept; removal takes out one occurrence at a
        /// time.
        /// </summary>
        public void AddFileNotifyFilter(string strDeviceID, string strContent)
        {
            if (!_dictFileNotifyFilter.ContainsKey(strDeviceID))
            {
                _dictFileNotifyFilter[strDeviceID] = new List<string>();
            }

            _dictFileNotifyFilter[strDeviceID].Add(strContent);
        }

        public void RemoveFileNotifyFilter(string strDeviceID, string strContent)
        {
            if (_dictFileNotifyFilter.ContainsKey(strDeviceID) && _dictFileNotifyFilter[strDeviceID].Contains(strContent))
            {
                _dictFileNotifyFilter[strDeviceID].Remove(strContent);
            }
        }

        /// <summary>
        /// Matches when the content starts with any stored prefix for that device, ignoring case,
        /// e.g. prefix "IMG" filters "img_0001.jpg". Unknown devices never filter.
        /// </summary>
        public bool IsFileNotifyFiltered(string strDeviceID, string strContent)
        {
            bool ret = false;
            if (_dictFileNotifyFilter.ContainsKey(strDeviceID))
            {
                foreach (var filter in _dictFileNotifyFilter[strDeviceID])
                {
                    if (strContent.StartsWith(filter, StringComparison.OrdinalIgnoreCase))
                    {
                        ret = true;
                        break;
                    }
                }
            }

            return ret;
        }

        public string LastUpdateDateTime
        {
            get { return _strLastUpdateDateTime; }
            set { _strLastUpdateDateTime = value; }
        }

        public bool IsFullScreen
        {
            get { return _isFullScreen; }
            set { _isFullScreen = value; }
        }

        public NSWindow FullScreenWindow
        {
            get { return _fullScreenWindow; }
            set { _fullScreenWindow = value; }
        }

        public AirDevice CurrentFullScreenDevice
        {
            get { return _currentFullScreenDevice; }
            set { _currentFullScreenDevice = value; }
        }

        /// <summary>
        /// Stored per device in the "UsePlusCoordinatesOnIOS16" section; raises PropertyChanged and
        /// does not save.
        /// </summary>
        public void SetUsePlusCoordinatesOnIOS16(string deviceId, bool enabled)
        {
            Write("UsePlusCoordinatesOnIOS16", deviceId, enabled ? "1" : "0", true, false);
        }
        public bool GetUsePlusCoordinatesOnIOS16(string deviceId)
        {
            return this.Read("UsePlusCoordinatesOnIOS16", deviceId).Compare("1");
        }

        /// <summary>
        /// Trusted-device entries in the "tds" section are either a bare flag or "name^flag"; only
        /// the part after '^' is compared with "1". Traces: "1" gives true, "Phone^1" gives true,
        /// and "Phone^MODEL_ID" from ChangeTrustCastDeviceName gives false.
        /// </summary>
        public bool IsTrustDevice(string deviceId)
        {
            //  ^MODEL_ID, 
            var result = Read("tds", deviceId);
            string[] results = result.Split('^');
            if (results.Length > 1)
            {
                result = results[1];
            }
            else
            {
                result = results[0];
            }

            return result == "1";
        }

        /// <summary>
        /// Writes into the "tds" section and saves the file; PropertyChanged is raised only when
        /// requested.
        /// </summary>
        public void SetTrustCastDevice(string deviceId, string value, bool allowPropertyChanged = false)
        {
            Write("tds", deviceId, value, allowPropertyChanged, true);
        }

        /// <summary>
        /// Removes the old entry first, then writes "name^MODEL_ID" and saves; the result is not a
        /// trusted flag for IsTrustDevice.
        /// </summary>
        public void ChangeTrustCastDeviceName(string deviceId, string name)
        {
            RemoveTrustDevice(deviceId);
            SetTrustCastDevice(deviceId, name + "^MODEL_ID");
        }

        /// <summary>
        /// Copies every entry whose key does not match deviceId by Compare into a new dictionary,
        /// then swaps it in under "tds". It does not save, so callers must save themselves.
        /// </summary>
        public void RemoveTrustDevice(string deviceId)
        {
            NSMutableDictionary root = ConfigDictionary;
            NSString nsKey = new NSString("tds");
            if ( root.ContainsKey(nsKey) )
            {
                NSMutableDictionary devices = root.ValueForKey(nsKey) as NSMutableDictionary;
                NSMutableDictionary devicesNew = new NSMutableDictionary();
                foreach (var pair in devices)
                {
                    if ( !(pair.Key.ToString().Compare(deviceId)) )
                    {
                        devicesNew.Add(pair.Key, pair.Value);
                    }
                }

                root.Remove(nsKey);
                root.Add(nsKey, devicesNew);
            }
        }

        /// <summary>
        /// Returns the live "tds" section, so changes to it alter the in-memory plist directly;
        /// null when no section exists.
        /// </summary>
        public NSMutableDictionary TrustDevices
        {
            get
            {
                NSMutableDictionary root = ConfigDictionary;
                NSString nsKey = new NSString("tds");
                if (root.ContainsKey(nsKey))
                {
                    return root.ValueForKey(nsKey) as NSMutableDictionary;
                }

                nsKey.Dispose();
                return null;
            }
        }

        /// <summary>
        /// Hotkeys share the "HotKey" section. SetHotKeys raises PropertyChanged but does not save,
        /// and a missing binding reads as "".
        /// </summary>
        public bool ExistsHotKeys(string key)
        {
            return Exists("HotKey", key);
        }
        public void SetHotKeys(string key, string value)
        {
            Write("HotKey", key, value, true);
        }
        public string GetHotKeys(string key)
        {
            return Read("HotKey", key);
        }

        // HotKey
        public string BackHotKey
        {
            get { return GetHotKeys("BackHotKey"); }
        }
        public string HomeHotKey
        {
            get { return GetHotKeys("HomeHotKey"); }
        }
        public string RecentHotKey
        {
            get { return GetHotKeys("RecentHotKey"); }
        }
        public string NoticeHotKey
        {
            get { return GetHotKeys("NoticeHotKey"); }
        }
        public string ControlCenterHotKey
        {
            get { return GetHotKeys("ControlCenterHotKey"); }
        }
        public string UnlockMouseHotKey
        {
            get { return GetHotKeys("UnlockMouseHotKey"); }
        }
        public string ScrollUpHotKey
        {
            get { return GetHotKeys("MouseScrollUpHotKey"); }
        }
        public string ScrollDownHotKey
        {
            get { return GetHotKeys("MouseScrollDownHotKey"); }
        }

        // MouseMouse
        public bool NormalMouseDirection
        {
            get
            {
                // Reloads "nt_d" when uncached or marked by SetValue, defaulting to 1. The setter
                // writes without an event or save.
                if (nt_direction == -1 || RemoveKeyFromList("nt_d"))
                {
                    nt_direction = Read<int>(() => Read("nt_d"), 1);
                }

                return nt_direction == 1;
            }

            set
            {
                int intValue = value ? 1 : 0;

                if (nt_direction != intValue)
                {
                    nt_direction = intValue;

                    Write("nt_d", intValue.ToString(), false);
                }
            }
        }

        /// <summary>
        /// .
        /// </summary>
        /// <returns><c>true</c>, if key was removed, <c>false</c> otherwise.</returns>
        private bool RemoveKeyFromList(string keyToRemove)
        {
            // Consumes the SetValue marker: true only on the first check after a SetValue. All
            // copies of the key are removed, so the matching getter reloads exactly once.
            var isKeyPresent = _updatedKeys.Contains(keyToRemove);
            if(isKeyPresent)
                _updatedKeys.RemoveAll(key => key.Compare(keyToRemove));

            return isKeyPresent;
        }

        // MouseClick
        public bool MouseModeClick {
            get{
                // Same reload rule as NormalMouseDirection for "nt_mm", default 1; the setter also
                // raises PropertyChanged but does not save.
                if (keep_touch_mode == -1 || RemoveKeyFromList("nt_mm"))
                {
                    keep_touch_mode = Read<int>(() => Read("nt_mm"), 1);
                }
                return keep_touch_mode == 1;
            }
            set{
                int intValue = value ? 1 : 0;
                if (keep_touch_mode != intValue)
                {
                    keep_touch_mode = intValue;

                    Write("nt_mm", intValue.ToString(), false, true);
                }
            }
        }

        public bool PortraitLock
        {
            get
            {
                // Reload rule for "nt_p" with default 1; the setter writes without event or save.
                if (portrait_lock == -1 || RemoveKeyFromList("nt_p"))
                {
                    portrait_lock = Read<int>(() => Read("nt_p"), 1);
                }
                return portrait_lock == 1;
            }
            set
            {
                int intValue = value ? 1 : 0;
                if (portrait_lock != intValue)
                {
                    portrait_lock = intValue;

                    Write("nt_p", intValue.ToString());
                }
            }
        }

        public int MouseSensity
        {
            get
            {
                // Reload rule for "nt_mt_s" with default 50, matching the value Default sets.
                if (mt_sensity == -1 || RemoveKeyFromList("nt_mt_s"))
                {
                    mt_sensity = Read<int>(() => Read("nt_mt_s"), 50);
                }
                return mt_sensity;
            }
            set
            {
                if (mt_sensity != value)
                {
                    mt_sensity = value;

                    Write("nt_mt_s", value.ToString(), false);
                }
            }
        }

        public int MouseWheelSensity
        {
            get
            {
                // Reload rule for "nt_mw_s" with default 30.
                if (mw_sensity == -1 || RemoveKeyFromList("nt_mw_s"))
                {
                    mw_sensity = Read<int>(() => Read("nt_mw_s"), 30);
                }
                return mw_sensity;
            }
            set
            {
                if (mw_sensity != value)
                {
                    mw_sensity = value;

                    Write("nt_mw_s", value.ToString(), false);
                }
            }
        }

        public int MouseMoveInterval
        {
            get
            {
                // Reload rule for "nt_m_i" with default 15.
                if (move_interval == -1 || RemoveKeyFromList("nt_m_i"))
                {
                    move_interval = Read<int>(() => Read("nt_m_i"), 15);
                }
                return move_interval;
            }
            set
            {
                if (move_interval != value)
                {
                    move_interval = value;

                    Write("nt_m_i", value.ToString());
                }
            }
        }

        // AirMirroring play status
        public bool AirPlayServerStatus { get; set; }
        /// <summary>
        /// Each get returns the current number and then increments it, e.g. 5000, then 5001.
        /// Reading it for logging therefore consumes a port. Only AirPlay_Port and
        /// AirPlay_Mirror_Port follow the same pattern from 7000 and 8100.
        /// </summary>
        public int AirPlay_Raop_Port
        {
            get
            {
                int ret = _iAirPlay_raop_port;
                _iAirPlay_raop_port++;

                return ret;
            }
        }

        public int AirPlay_Port
        {
            get
            {
                int ret = _iAirPlay_port;
                _iAirPlay_port++;

                return ret;
            }
        }

        public int AirPlay_Mirror_Port
        {
            get
            {
                int ret = _iAirPlay_mirror_port;
                _iAirPlay_mirror_port++;

                return ret;
            }
        }

        // AirPlayServer.
        public bool AutoStartAirPlay
        {
            get
            {
                // A missing key reads as 1, so the AirPlay server starts automatically by default;
                // the setter saves on change.
                if (AutoStartAirPlayQ == -1)
                {
                    AutoStartAirPlayQ = Read<int>(() => Read("AirPlayAutoStart"), 1);
                }

                return AutoStartAirPlayQ == 1;
            }
            set
            {
                int intValue = value ? 1 : 0;

                if (AutoStartAirPlayQ != intValue)
                {
                    AutoStartAirPlayQ = intValue;

                    Write("AirPlayAutoStart", intValue.ToString(), false, false, true);
                }
            }
        }

        /// <summary>
        /// Uncached: every get parses the stored value, 0 when missing; the setter saves.
        /// </summary>
        public int SurveyRounds
        {
            get
            {
                return Read<int>(() => Read("SurveyRounds"), 0);
            }
            set
            {
                Write("SurveyRounds", value.ToString(), false, false, true);
            }
        }

        //MouseMove
        public int MouseMoveLimitMin
        {
            // Uncached reads defaulting to 0; the setters write without saving.
            get
            {
                return Read<int>(() => Read("MouseMoveLimitMin"), 0);
            }
            set
            {
                Write("MouseMoveLimitMin", value.ToString());
            }
        }
        public int MouseMoveLimitMax
        {
            get
            {
                return Read<int>(() => Read("MouseMoveLimitMax"), 0);
            }
            set
            {
                Write("MouseMoveLimitMax", value.ToString());
            }
        }
        public int MouseMaxClearCount
        {
            // Reads -1 when nothing is stored; Default writes 0.
            get {
                return Read<int>(() => Read("MouseMaxClearCount"), -1);
            }   
            set {
                Write("MouseMaxClearCount", value.ToString());
            }
        }
        /// <summary>
        /// Loaded once with default 3. The setter raises PropertyChanged and saves, so listeners
        /// and the file see each change at once.
        /// </summary>
        public int ImageQualityDesktop
        {
            get
            {
                if (k_imageQualityMac == -1 )
                {
                    k_imageQualityMac = Read<int>(() => Read("nt_mac_quality"), 3);
                }
                return k_imageQualityMac;
            }
            set
            {
                k_imageQualityMac = value;
                Write("nt_mac_quality", value.ToString(), false, true, true);
            }
        }
        /// <summary>
        /// Default 60; same event-and-save setter as ImageQualityDesktop.
        /// </summary>
        public int ImageFpsDesktop
        {
            get
            {
                if (k_imageFpsMac == -1 )
                {
                    k_imageFpsMac = Read<int>(() => Read("nt_mac_frame"), 60);
                }
                return k_imageFpsMac;
            }
            set
            {
                k_imageFpsMac = value;
                Write("nt_mac_frame", value.ToString(), false, true, true);
            }
        }

        /// <summary>
        /// Default 2 for "nt_screen_presene"; the setter raises an event and saves.
        /// </summary>
        public int ImageQuality
        {
            get
            {
                if (imageQuality == -1 )
                {
                    imageQuality = Read<int>(() => Read("nt_screen_presene"), 2);
                }
                return imageQuality;
            }
            set
            {
                imageQuality = value;
                Write("nt_screen_presene", value.ToString(), false, true, true);
            }
        }
        /// <summary>
        /// Default 1 for "nt_screen_scene"; the setter raises an event and saves.
        /// </summary>
        public int ImagePreset
        {
            get
            {
                if (imagePreset == -1 )
                {
                    imagePreset = Read<int>(() => Read("nt_screen_scene"), 1);
                }
                return imagePreset;
            }
            set
            {
                imagePreset = value;
                Write("nt_screen_scene", value.ToString(), false, true, true);
            }
        }
        /// <summary>
        /// Default 2 for "iQuality"; the setter raises an event and saves.
        /// </summary>
        public int ImageQualityAndroid
        {
            get
            {
                if (imageQualityAndroid == -1 )
                {
                    imageQualityAndroid = Read<int>(() => Read("iQuality"), 2);
                }
                return imageQualityAndroid;
            }
            set
            {
                imageQualityAndroid = value;
                Write("iQuality", value.ToString(), false, true, true);
            }
        }
        /// <summary>
        /// Default 60 for "iFrames"; the setter raises an event and saves.
        /// </summary>
        public int ImageFpsAndroid
        {
            get
            {
                if (imageFpsAndroid == -1 )
                {
                    imageFpsAndroid = Read<int>(() => Read("iFrames"), 60);
                }
                return imageFpsAndroid;
            }
            set
            {
                imageFpsAndroid = value;
                Write("iFrames", value.ToString(), false, true, true);
            }
        }

        /// <summary>
        /// Per-device flags stored as "1"/"0" in their own sections. A missing entry reads as true,
        /// so features default to on for new devices.
        /// </summary>
        public bool GetAuxiliaryTouchState(string deviceId)
        {
            string state = Read("AuxiliaryTouchState", deviceId);

            return state == "1" || string.IsNullOrEmpty(state);
        }
        /// <summary>
        /// Writes without an event (allowChanged false) and then saves the whole plist explicitly.
        /// </summary>
        public void SetAuxiliaryTouchState(string deviceId, bool value)
        {
            Write("AuxiliaryTouchState", deviceId, value ? "1" : "0", false);
            SaveSetting();
        }

        public bool GetNotInstalledpluginsState(string deviceId)
        {
            string state = Read("NotInstalledpluginsState", deviceId);

            return state == "1" || string.IsNullOrEmpty(state);
        }
        public void SetNotInstalledpluginsState(string deviceId, bool value)
        {
            Write("NotInstalledpluginsState", deviceId, value ? "1" : "0", false);
            SaveSetting();
        }

        public bool GetLandscapeLockState(string deviceId)
        {
            string state = Read("LandscapeLockState", deviceId);

            return state == "1" || string.IsNullOrEmpty(state);
        }
        public void SetLandscapeLockState(string deviceId, bool value)
        {
            Write("LandscapeLockState", deviceId, value ? "1" : "0", false);
            SaveSetting();
        }

        public bool GetTurnoffPointerState(string deviceId)
        {
            string state = Read("TurnoffPointerState", deviceId);
            return state == "1" || string.IsNullOrEmpty(state);
        }
        public void SetTurnoffPointerState(string deviceId, bool value)
        {
            Write("TurnoffPointerState", deviceId, value ? "1" : "0", false);
            SaveSetting();
        }

        /// <summary>
        /// Number of devices currently marked full screen; 0 before any device was recorded.
        /// </summary>
        public int GetDisplayInFullScreen()
        {
            if (_arrayDisplay == null)
            {
                return 0;
            }

            return this._arrayDisplay.Count;
        }
        /// <summary>
        /// Adds or removes the device id with set-like behaviour: repeated expands do not
        /// duplicate, and removing an absent id does nothing. A null device is ignored.
        /// </summary>
        public void SetDisplayInFullScreen(AirDevice device, bool expand)
        {
            if (null == device)
            {
                return;
            }

            if (null == this._arrayDisplay)
            {
                this._arrayDisplay = new List<string>();
            }

            try
            {
                if (expand)
                {
                    if (!this._arrayDisplay.Contains(device.DeviceID))
                    {
                        this._arrayDisplay.Add(device.DeviceID);
                    }
                }
                else
                {
                    if (this._arrayDisplay.Contains(device.DeviceID))
                    {
                        this._arrayDisplay.Remove(device.DeviceID);
                    }
                }
            }
            catch (Exception e)
            {
                Log.Warning(e, "SetDisplayInFullScreen failed.");
            }
        }

        /// <summary>
        /// Only fixes the plist path; no file access happens until the first ConfigDictionary use.
        /// </summary>
        public AirConfig()
        {
            _plistPath = Path.Combine(Folder.DocumentFolder, string.Format("AirMirror{0}.plist", Common.IsDebug ? "_Debug" : ""));
        }
    }
}
