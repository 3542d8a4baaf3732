/*
 * Holds the app's settings in one shared AirConfig object, backed by a property-list file in the
 * documents folder. Every persisted property goes through the Read and Write overloads, which work
 * on a lazily loaded NSMutableDictionary (configDictionary). That dictionary holds flat string
 * entries, nested section dictionaries such as HotKeys, TrustDevices and ShareCodeHistory, and an
 * encrypted "AirConfig" entry for account, key and token data. Writes change only the in-memory
 * dictionary until SaveSetting runs; it first refreshes the encrypted entry and then rewrites the
 * whole file. Many properties cache their value in a field, with -1 or an empty string meaning not
 * yet read, and SetValue with existsChanged lets an outside write force those caches to read
 * storage again. Initial restores the encrypted entry and applies Default on the first start;
 * until it runs, the account, key and token properties are empty.
 */
using System;
using System.IO;
using System.Drawing;
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Foundation;
using AppKit;
using SeldeVia;
using Serilog;

namespace GarroVik
{
    public class AirConfig
    {
        /// <summary>
        /// Debug builds use a separate file ("GarroVik-Cast_Debug.plist"), so test runs never touch
        /// the release settings.
        /// </summary>
        private readonly string _airConfigFile = Path.Combine (Folder.DocumentFolder, string.Format ("GarroVik-Cast{0}.plist", Common.IsDebug ? "_Debug" : ""));
        /// <summary>
        /// The loaded settings dictionary, null until configDictionary first loads or creates it
        /// and null again after SaveSetting(true). The share-code methods read this field directly
        /// instead of the property, so they see only what is already loaded.
        /// </summary>
        NSMutableDictionary _airConfigDict;
        /// <summary>
        /// Maps Android package names to web addresses for GetApkUrl; it is filled by
        /// initApkUrlDict and is empty otherwise.
        /// </summary>
        Dictionary<string, string> _dictApkUrl = new Dictionary<string, string> ();
        /// <summary>
        /// A bare NSObject kept so that onPropertyChanged can call BeginInvokeOnMainThread from any
        /// thread.
        /// </summary>
        NSObject _objInvoke = new NSObject ();
        public int RemarkLimitLength { get; } = 30;
        public int AutoCloseTimes { get; } = 5;
        /// <summary>
        /// Last value read or written for LastConnectMode; the getter overwrites it from storage on
        /// every call, so it does not act as a cache.
        /// </summary>
        private int _LastConnectMode = 1;

        private static AirConfig _instance = null;
        private static readonly object _objLocker = new object();

        public event EventHandler<AirEventArgs> PropertyChanged;

        public bool EnableUseStream { get; set; } = true;
        /// <summary>
        /// Mode used by UseStream. 2 forces streaming on whatever the user stored; otherwise a
        /// stored choice decides, and with nothing stored, 1 means on and any other value means
        /// off. It is exposed read-only as UseStreamDefalutValue.
        /// </summary>
        int _useStreamdefault = 2;
        public bool ServerHasIconUpdate { get; set; }

        /// <summary>
        /// Lazily created shared instance. There is no constructor body, so creating it only
        /// computes the field initializers; the plist is first read when a setting is accessed.
        /// </summary>
        public static AirConfig Shares
        {
            get
            {
                // Point safe for instance.
                if (_instance == null)
                {
                    // The lock is taken only while _instance is still null, so reads after
                    // creation never wait on it.
                    lock (_objLocker)
                    {
                        // Checked again inside the lock because another thread may have created
                        // the instance between the first test and entering the lock; without this
                        // second test two instances could be made.
                        if (_instance == null)
                        {
                            _instance = new AirConfig();
                        }
                    }
                }

                return _instance;
            }
        }
        UsingMicrophoneState _microphoneState;
        public UsingMicrophoneState MicrophoneState
        {
            get
            {
                // Created on first access and kept for the life of the object; this check has no
                // lock around it.
                if (_microphoneState == null)
                {
                    _microphoneState = new UsingMicrophoneState();
                }
                return _microphoneState;
            }
        }
        /// <summary>
        /// 允许设置麦克风
        /// </summary>
        /// <value><c>true</c> if enable wan set microphone; otherwise, <c>false</c>.</value>
        public bool EnableWanSetMicrophone { get; set; }
        /// <summary>
        /// 允许主动设置扬声器
        /// </summary>
        /// <value><c>true</c> if enabled wan set speaker; otherwise, <c>false</c>.</value>
        public bool EnableWanSetSpeaker { get; set; }
        public bool? AllowsSpeaker { get; set; }
        public NSImage QRCodeImage { get; set; }

        public bool? AllowsMicrophone { get; set; }

        private TCC_AccessGrantedEnum _MicrophoneAccessGranted = TCC_AccessGrantedEnum.Unknow;
        public TCC_AccessGrantedEnum MicrophoneAccessGranted
        {
            get
            {
                // When Common.IsLessMacOS10x14() is true, the getter overwrites the field with
                // Allowed, so any value given through the setter is replaced on the next read.
                if (Common.IsLessMacOS10x14())
                {
                    _MicrophoneAccessGranted = TCC_AccessGrantedEnum.Allowed;
                }
                return _MicrophoneAccessGranted;
            }
            set { _MicrophoneAccessGranted = value; }
        }
        public bool MicrophoneAccessIsOk
        {
            get
            {
                // Uses the same version rule as MicrophoneAccessGranted, but leaves the field
                // unchanged; on newer systems only an exact Allowed counts, so Unknow and every
                // other state give false.
                if (Common.IsLessMacOS10x14())
                {
                    return true;
                }
                return _MicrophoneAccessGranted == TCC_AccessGrantedEnum.Allowed;
            }
        }
        private TCC_AccessGrantedEnum _ScreenCaptureAccessGranted = TCC_AccessGrantedEnum.Unknow;
        public TCC_AccessGrantedEnum ScreenCaptureAccessGranted
        {
            get
            {
                // Mirrors the microphone rule with Common.IsLessMacOS10x15(): whenever that check
                // is true, the setter's value is replaced by Allowed on the next read.
                if (Common.IsLessMacOS10x15())
                {
                    _ScreenCaptureAccessGranted = TCC_AccessGrantedEnum.Allowed;
                }
                return _ScreenCaptureAccessGranted;
            }
            set
            {
                _ScreenCaptureAccessGranted = value;
            }
        }
        private bool _useStream = false;
        public bool UseStream
        {
            get
            {
                // The checks run in a fixed order: the Common.IsLessMacOS10x08() test wins over
                // everything, then EnableUseStream, then the default mode, then the stored
                // "UseStream" entry.
                if (Common.IsLessMacOS10x08())
                {
                    return false;
                }

                if (EnableUseStream)
                {
                    // With the default mode at 2, the stored user choice is never consulted and
                    // streaming is reported as on.
                    if (UseStreamDefalutValue == 2)
                    {
                        return true;
                    }
                    // Only an exact stored "1" means on; "0", "true" or any other text gives
                    // false.
                    if (Exists($"{nameof(UseStream)}"))
                    {
                        return Read($"{nameof(UseStream)}") == "1";
                    }
                    return _useStreamdefault == 1 ? true : false;
                }
                return false;
            }
            set
            {
                _useStream = value;
                // Writes to the in-memory dictionary without saving, so the value reaches disk at
                // the next SaveSetting.
                Write($"{nameof(UseStream)}", value ? "1" : "0");

            }
        }
        public int LastConnectMode
        {
            get
            {
                // Read<int> turns a missing or empty entry into the default 1; any other text is
                // converted by Common.GetLong, so a stored "2" reads as 2.
                _LastConnectMode = Read<int>(() => { return Read($"{nameof(LastConnectMode)}"); }, 1);
                return _LastConnectMode;
            }
            set
            {
                _LastConnectMode = value;
                // The fifth argument makes Write call SaveSetting, so the mode is on disk
                // immediately.
                Write($"{nameof(LastConnectMode)}", value.ToString(), false, false, true);
            }
        }

        /// <summary>
        /// Uses the same version check as UseStream but ignores the default mode and the stored
        /// choice, so it answers only whether streaming may be offered at all.
        /// </summary>
        public bool AllowUseStream
        {
            get
            {
                if (Common.IsLessMacOS10x08())
                {
                    return false;
                }
                return EnableUseStream;
            }
        }
        public int StreamLogLevel { get; set; }
        public int UseStreamDefalutValue { get { return _useStreamdefault; } }
        public Dictionary<string, iOsDeviceProductInfo> iOSDeviceProducts { get; set; }
        public CastSurveyInfo UserSurvey { get; set; }

        /// <summary>
        /// Applies a server reply shaped like {"data": {...}}. Only keys present in data are
        /// applied, so absent keys keep their current values. Exceptions from JsonParser or the
        /// JSON accessors are not caught here and reach the caller.
        /// </summary>
        public void Parse(string json)
        {
            JsonObject obj = JsonParser.ParseString(json);

            // Without a "data" object nothing changes, and the AfterGetAirConfig callback is not
            // sent.
            if (obj.ContainsKey("data"))
            {
                var dataObj = obj.GetObject("data");
                if (dataObj != null)
                {
                    if (dataObj.ContainsKey("MaxConnectUser"))
                    {
                        MaxConnectDevices = dataObj.GetInt("MaxConnectUser");
                        // A zero or negative limit falls back to 5. The setter saves each time, so
                        // a server value of 0 is stored first and then replaced by 5 by this
                        // second assignment.
                        if (MaxConnectDevices <= 0)
                        {
                            MaxConnectDevices = 5;
                        }
                    }
                    if (dataObj.ContainsKey("AllowPlayControl"))
                    {
                        AllowPlayControl = dataObj.GetBool("AllowPlayControl");
                    }

                    if (dataObj.ContainsKey("file_url"))
                    {
                        // Held in memory only; AndroidProductsUrl has no storage entry behind it.
                        AndroidProductsUrl = dataObj.GetString("file_url");
                    }
                    if (dataObj.ContainsKey("enabledwansetspeaker"))
                    {
                        EnableWanSetSpeaker = dataObj.GetBool("enabledwansetspeaker");
                    }
                    if (dataObj.ContainsKey("enablewansetmicrophone"))
                    {
                        EnableWanSetMicrophone = dataObj.GetBool("enablewansetmicrophone");
                    }
                    if (dataObj.ContainsKey("user_survey"))
                    {
                        var surveyObj = dataObj.GetObject("user_survey");
                        if (surveyObj != null)
                        {
                            // Replaces any earlier survey object as a whole; its Urls are filled
                            // from the "urls" object below.
                            UserSurvey = new CastSurveyInfo
                            {
                                Width = surveyObj.GetInt("width"),
                                Height = surveyObj.GetInt("height"),
                                Rounds = surveyObj.GetInt("rounds"),
                                Embed = surveyObj.GetBool("embed"),
                            };
                            var obj_url = surveyObj.GetObject("urls");
                            if (obj_url != null)
                            {
                                foreach (var item in obj_url)
                                {
                                    // Url keys are lower-cased before Add, so two keys that differ
                                    // only in case collide and Add throws.
                                    UserSurvey.Urls.Add(item.Key.ToLower(), item.Value.ToString());
                                }
                            }
                        }
                    }

                    if (dataObj.ContainsKey("iOSDeviceProducts"))
                    {
                        var products = dataObj.GetArray("iOSDeviceProducts");
                        if (products != null)
                        {
                            // The product table is rebuilt from scratch on every reply that
                            // carries the array.
                            iOSDeviceProducts = new Dictionary<string, iOsDeviceProductInfo>();
                            foreach (var token in products)
                            {
                                var item = token.ToObject<JsonObject>();
                                var info = new iOsDeviceProductInfo
                                {
                                    ProductType = item.GetString("product"),
                                    DeviceType = item.GetString("devicetype"),
                                    Size = new CoreGraphics.CGSize(new nfloat(item.GetInt("width")), new nfloat(item.GetInt("height"))),
                                };
                                // Keyed by the product string; a repeated product in the array
                                // makes Dictionary.Add throw, which leaves the table partly
                                // filled.
                                iOSDeviceProducts.Add(info.ProductType, info);
                            }
                        }
                    }

                    // Tells AirSocket that the configuration has been applied; it is sent only
                    // after every field above was processed.
                    AirSocket.Shares.OnCallBack(AirMsgType.AfterGetAirConfig);
                }
            }
        }

        /// <summary>
        /// Restores defaults by rerunning Default; entries that Default does not set keep their
        /// stored values.
        /// </summary>
        public void Reset()
        {
            Default();
        }
        /// <summary>
        /// Saves, then drops the loaded dictionary; a later setting access reloads it from the
        /// file.
        /// </summary>
        public void Dispose()
        {
            SaveSetting(true);
        }

        /// <summary>
        /// Writes a flat value and marks its key as changed, so the cached getters that check
        /// existsChanged read storage again. The file is saved even when the write fails.
        /// </summary>
        public void SetValue(string key, string value)
        {
            try
            {
                // Clears any earlier mark for the key before adding it, so the list holds at most
                // one mark per key.
                removeChanged(key);
                _changedKey.Add(key);
                configDictionary.Add(new NSString(key), new NSString(value));
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "AirConfig.Write");
            }
            finally
            {
                // Runs in finally, so the file is rewritten even when adding the value threw.
                SaveSetting();
            }
        }
        /// <summary>
        /// Exceptions from either step are logged, not thrown, so a failed save is visible only in
        /// the log.
        /// </summary>
        public void SaveSetting(bool dispose = false)
        {
            try
            {
                // Runs first so the encrypted "AirConfig" entry inside the dictionary is current
                // before the file is written; because it goes through Write, it also creates the
                // dictionary when none was loaded.
                saveToKeychain();
                if (_airConfigDict != null)
                {
                    // The second argument asks Foundation to write atomically, through a temporary
                    // file that then replaces the target.
                    _airConfigDict.WriteToFile(_airConfigFile, true);
                    // Only the dispose path releases the dictionary; ordinary saves keep it
                    // loaded.
                    if (dispose)
                    {
                        _airConfigDict.Dispose();
                        _airConfigDict = null;
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "AirConfig.SaveSetting");
            }
        }

        /// <summary>
        /// Lazy accessor behind almost every read and write. It loads the plist once, or starts an
        /// empty dictionary when there is no file.
        /// </summary>
        private NSMutableDictionary configDictionary
        {
            get
            {
                // When FromFile cannot read the file it yields null; the next check turns that
                // into an empty dictionary, so the next save overwrites the file.
                if (_airConfigDict == null && File.Exists(_airConfigFile))
                {
                    _airConfigDict = NSMutableDictionary.FromFile(_airConfigFile);
                }
                if (_airConfigDict == null)
                {
                    _airConfigDict = new NSMutableDictionary();
                }

                return _airConfigDict;

            }
        }
        /// <summary>
        /// Adds the two scroll hotkeys only when they are missing, so user choices stay. It writes
        /// without saving, and goes through Shares rather than this.
        /// </summary>
        public void Update()
        {
            if (!Shares.ExistsHotKeys("ScrollUp"))
            {
                Shares.SetHotKeys("ScrollUp", "1^" + ((int)KeyCodeString.upArrowKEY).ToString());
            }
            if (!Shares.ExistsHotKeys("ScrollDown"))
            {
                Shares.SetHotKeys("ScrollDown", "1^" + ((int)KeyCodeString.downArrowKEY).ToString());
            }


        }
        /// <summary>
        /// Resets the main settings to first-run values. Every assignment goes through the property
        /// setters, so each writes its own entry and some also save the file. An exception stops
        /// the remaining assignments and is only logged.
        /// </summary>
        public void Default()
        {
            try
            {
                ReceivedFilePath = Folder.DownloadFolder;
                ScreenshotPath = Folder.DocFolder;

                // Locale identifiers look like "de_AT" or "zh_Hans_CN"; lower-casing them makes
                // the cases below match.
                var identifier = NSLocale.CurrentLocale.LocaleIdentifier.ToLower();
                var v = identifier.Split('_');
                // Only these three keep their region. For any other identifier just the language
                // part is kept; for example "de_at" becomes "de".
                if (identifier != "zh_cn" && identifier != "zh_tw" && identifier != "pt_br")
                {
                    identifier = v[0];
                }
                // For example "zh_hans_cn" is cut to "zh", which has no case here, so the default
                // branch goes on to look at the region.
                switch (identifier)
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
                    case "ja":
                        Language = LanguageEnum.JP;
                        break;
                    case "pt_br":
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
                    // Unlisted languages start as English. The last part of the identifier is then
                    // tried as a region: "zh_hant_hk" ends in "hk" and gives zh_TW, while "nl_nl"
                    // stays English.
                    default:
                        Language = LanguageEnum.EN;
                        //城市地区
                        if (v.Length > 1)
                        {
                            identifier = v[v.Length - 1];
                            switch (identifier)
                            {
                                case "cn":
                                    Language = LanguageEnum.zh_CN;
                                    break;
                                case "hk":
                                case "tw":
                                    Language = LanguageEnum.zh_TW;
                                    break;
                                case "en":
                                case "us":
                                    Language = LanguageEnum.EN;
                                    break;
                                case "ja":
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

                // From here on, the stored entries for do-not-disturb, voice prompts, mouse and
                // login options are overwritten with fixed values.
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

                // A hotkey value is a key code, optionally prefixed with a number and '^'. The
                // scroll pair below matches what Update adds when it is missing.
                SetHotKeys("UnlockMouse", "2^" + ((int)KeyCodeString.escapeKEY).ToString());//default esc

                SetHotKeys("Home", ((int)KeyCodeString.F1).ToString());
                SetHotKeys("Recent", ((int)KeyCodeString.F2).ToString());
                SetHotKeys("Back", ((int)KeyCodeString.F3).ToString());
                SetHotKeys("ControlCenter", ((int)KeyCodeString.F4).ToString());
                SetHotKeys("Notice", ((int)KeyCodeString.F5).ToString());

                SetHotKeys("ScrollUp", "1^" + ((int)KeyCodeString.upArrowKEY).ToString());
                SetHotKeys("ScrollDown", "1^" + ((int)KeyCodeString.downArrowKEY).ToString());



                // AutoStart was just set to true, so the login item is registered whenever the
                // earlier steps did not throw.
                if (AutoStart)
                {
                    Startup.EnableLogInItem();
                }
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "AirConfig.Default");
            }
        }

        /// <summary>
        /// Removes a top-level entry in memory only and saves nothing. Given a section key, it
        /// removes the whole section.
        /// </summary>
        public void Delete(string key)
        {
            try
            {
                configDictionary.Remove(new NSString(key));
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "AirConfig.Delete");
            }
        }
        /// <summary>
        /// Read the specified key.
        /// </summary>
        /// <param name="key">Key.</param>
        public string Read(string key)
        {
            // Returns "" when the key is missing, when its value is not a string (such as a
            // section dictionary), or when an exception is logged. Callers therefore cannot tell
            // an absent entry from an empty one; Exists answers that.
            string value = "";
            try
            {
                var configDict = this.configDictionary;
                var keyStr = new NSString(key);
                if (configDict.ContainsKey(keyStr))
                {
                    var keyValue = configDict.ValueForKey(keyStr) as NSString;
                    if (keyValue != null)
                    {
                        value = keyValue.ToString();
                        // The wrappers created for the lookup are disposed right after use.
                        keyValue.Dispose();
                    }
                }
                keyStr.Dispose();
            }
            catch (Exception ex)
            {
                Log.Warning(ex, $"AirConfig.Read.Key={key}");
            }
            return value;
        }
        /// <summary>
        /// Converts the string produced by func to T, using defaultValue whenever that string is
        /// null or empty. For example, with T = int and a default of 5, "" gives 5, while "12" goes
        /// through Common.GetLong and comes back as 12.
        /// </summary>
        public T Read<T>(Func<string> func, T defaultValue)
        {
            T retValue = defaultValue;
            object tmp = null;
            string str = func();
            Type type = typeof(T);

            if (type == typeof(string))
            {
                tmp = string.IsNullOrEmpty(str) ? Convert.ChangeType(defaultValue, type) : str;
            }
            else if (type == typeof(bool))
            {
                // Only text equal to "True", ignoring case, gives true, so a stored "1" reads as
                // false.
                tmp = string.IsNullOrEmpty(str) ? Convert.ChangeType(defaultValue, type) : ((string.Compare(str, true.ToString(), StringComparison.OrdinalIgnoreCase) == 0));
            }
            else if (type == typeof(DateTime))
            {
                // For dates the default is never converted: an empty or unparseable string leaves
                // tmp null, and the default comes back unchanged.
                DateTime time = DateTime.MinValue;
                if (DateTime.TryParse(str, out time))
                {
                    tmp = time;
                }
            }
            else if (type == typeof(float) || type == typeof(double) || type == typeof(decimal))
            {
                // Non-empty text for float, double or decimal is handed to Common.GetDigit, and
                // its result is converted to T.
                tmp = string.IsNullOrEmpty(str) ? Convert.ChangeType(defaultValue, type) : Common.GetDigit(str);
            }
            else
            {
                // Every other T, including int and long, goes through Common.GetLong.
                // Convert.ChangeType below then narrows the result and throws OverflowException
                // for a value that does not fit.
                tmp = string.IsNullOrEmpty(str) ? Convert.ChangeType(defaultValue, type) : Common.GetLong(str);
            }
            if (tmp != null)
            {
                // This last conversion turns the intermediate long, number or string into T.
                retValue = (T)Convert.ChangeType(tmp, type);
            }
            return retValue;
        }
        /// <summary>
        /// Read the specified sectionKey, itemKey.
        /// </summary>
        /// <param name="sectionKey">Section key.</param>
        /// <param name="itemKey">Item key.</param>
        public NSObject ReadObject(string sectionKey, string itemKey)
        {
            // Returns the raw object stored under itemKey inside the sectionKey dictionary, or
            // null when either key is missing.
            NSObject retObject = null;
            try
            {
                var configDict = this.configDictionary;
                var sectionKeyStr = new NSString(sectionKey);
                if (configDict.ContainsKey(sectionKeyStr))
                {
                    // If the section entry is not a dictionary, sections is null and the next test
                    // throws; the catch logs it and the method returns null.
                    var sections = configDict.ValueForKey(sectionKeyStr) as NSMutableDictionary;
                    sectionKeyStr = new NSString(itemKey);
                    if (sections.ContainsKey(sectionKeyStr))
                    {
                        retObject = sections.ValueForKey(sectionKeyStr);
                    }
                }
                sectionKeyStr.Dispose();
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "AirConfig.Read");
            }
            return retObject;
        }

        /// <summary>
        /// Read the specified sectionKey, itemKey.
        /// </summary>
        /// <param name="sectionKey">Section key.</param>
        /// <param name="itemKey">Item key.</param>
        public string Read(string sectionKey, string itemKey)
        {
            // Returns "" when the section or the item is missing or is not a string; a section
            // value that is not a dictionary is skipped by the null check.
            string value = "";
            try
            {
                var configDict = this.configDictionary;
                var sectionKeyStr = new NSString(sectionKey);
                if (configDict.ContainsKey(sectionKeyStr))
                {
                    var sections = configDict.ValueForKey(sectionKeyStr) as NSMutableDictionary;
                    if (sections != null)
                    {
                        var keyValue = sections.ValueForKey(new NSString(itemKey)) as NSString;
                        if (keyValue != null)
                        {
                            value = keyValue.ToString();
                            keyValue.Dispose();
                        }
                        sections.Dispose();
                    }
                }
                sectionKeyStr.Dispose();
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "AirConfig.Read");
            }
            return value;
        }
        /// <summary>
        /// Read the specified key, decrypt.
        /// </summary>
        /// <param name="key">Key.</param>
        /// <param name="decrypt">If set to <c>true</c> decrypt.</param>
        public string Read(string key, bool decrypt)
        {
            // Decryption is skipped for an empty value, which matches Write, since Write stores
            // empty values unencrypted.
            var value = Read(key);
            if (decrypt && !string.IsNullOrEmpty(value))
            {
                // Common.DecryptDES receives Common.RgbKeyString for both of its key arguments,
                // the same pair that Write passes to Common.EncryptDES.
                value = Common.DecryptDES(value, Common.RgbKeyString, Common.RgbKeyString);
            }
            return value;
        }
        /// <summary>
        /// Exists the specified key.
        /// </summary>
        /// <param name="key">Key.</param>
        public bool Exists(string key)
        {
            // Tests only top-level keys; any exception is swallowed and reported as absent.
            try
            {
                var nsKey = new NSString(key);
                if (this.configDictionary.ContainsKey(nsKey))
                {
                    return true;
                }
            }
            catch { }
            return false;
        }
        /// <summary>
        /// Exists the specified sectionKey, itemKey.
        /// </summary>
        /// <param name="sectionKey">Section key.</param>
        /// <param name="itemKey">Item key.</param>
        public bool Exists(string sectionKey, string itemKey)
        {
            bool exists = false;
            try
            {
                // Returns false when the section is missing or is not a dictionary.
                NSMutableDictionary sections = configDictionary.ValueForKey(new NSString(sectionKey)) as NSMutableDictionary;
                if (sections != null)
                {
                    exists = sections.ContainsKey(new NSString(itemKey));
                }
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "AirConfig.Exists");
            }
            return exists;
        }
        /// <summary>
        /// Write the specified key, value.
        /// </summary>
        /// <param name="key">Key.</param>
        /// <param name="value">Value.</param>
        public void Write(string key, string value)
        {
            // The shorter overloads all end in the five-argument Write: no encryption, no change
            // event, and no save unless asked.
            Write(key, value, false, false, false);
        }
        /// <summary>
        /// Write the specified key, value, encryDes.
        /// </summary>
        /// <param name="key">Key.</param>
        /// <param name="value">Value.</param>
        /// <param name="encryDes">If set to <c>true</c> encry des.</param>
        public void Write(string key, string value, bool encryDes)
        {
            Write(key, value, encryDes, false, false);
        }

        /// <summary>
        /// Write the specified key, value, encryDes.
        /// </summary>
        /// <param name="key">Key.</param>
        /// <param name="value">Value.</param>
        /// <param name="encryDes">If set to <c>true</c> encry des.</param>
        public void Write(string key, string value, bool encryDes, bool propertyChanged)
        {
            Write(key, value, encryDes, propertyChanged, false);
        }
        /// <summary>
        /// Write the specified key, value, encryDes.
        /// </summary>
        /// <param name="key">Key.</param>
        /// <param name="value">Value.</param>
        /// <param name="encryDes">If set to <c>true</c> encry des.</param>
        public void Write(string key, string value, bool encryDes, bool propertyChanged, bool saveSetting)
        {
            // Encrypts non-empty values when asked, stores the string under key, then optionally
            // raises PropertyChanged with key as both arguments and saves. An error is logged and
            // skips the remaining steps.
            try
            {
                if (encryDes && !string.IsNullOrEmpty(value))
                {
                    value = Common.EncryptDES(value, Common.RgbKeyString, Common.RgbKeyString);
                }
                // Add on NSMutableDictionary sets the value for the key, replacing any earlier
                // one.
                this.configDictionary.Add(new NSString(key), new NSString(value));
                // The event is raised after the value is stored, so a handler that reads the key
                // sees the new value.
                if (propertyChanged)
                {
                    onPropertyChanged(key, key);
                }

                // Without this flag the change lives in memory only and is lost if the app ends
                // before the next SaveSetting.
                if (saveSetting)
                {
                    SaveSetting();
                }
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "AirConfig.Write");
            }
        }

        /// <summary>
        /// Write the specified sectionKey, itemKey, value.
        /// </summary>
        /// <param name="sectionKey">Section key.</param>
        /// <param name="itemKey">Item key.</param>
        /// <param name="value">Value.</param>
        public void Write(string sectionKey, string itemKey, string value, bool allowChanged = true, bool saveSetting = false)
        {
            // Fetches the section dictionary, or starts an empty one, adds the item, and stores
            // the section back under its key, which creates the section on first use.
            try
            {
                var configDict = this.configDictionary;
                var sections = configDict.ValueForKey(new NSString(sectionKey)) as NSMutableDictionary;
                if (sections == null) sections = new NSMutableDictionary();
                sections.Add(new NSString(itemKey), new NSString(value));
                configDict.Add(new NSString(sectionKey), sections);
                sections.Dispose();
                // The event passes the section key and the item key, unlike the flat Write, which
                // sends the key twice.
                if (allowChanged)
                {
                    onPropertyChanged(sectionKey, itemKey);
                }

                if (saveSetting)
                {
                    SaveSetting();
                }
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "AirConfig.Write");
            }
        }
        /// <summary>
        /// Writes the object.
        /// </summary>
        /// <param name="sectionKey">Section key.</param>
        /// <param name="itemKey">Item key.</param>
        /// <param name="value">Value.</param>
        public void WriteObject(string sectionKey, string itemKey, NSObject value)
        {
            // Follows the same steps as the sectioned string Write, but stores any NSObject,
            // always raises the event and never saves.
            try
            {
                var configDict = this.configDictionary;
                var sections = configDict.ValueForKey(new NSString(sectionKey)) as NSMutableDictionary;
                if (sections == null) sections = new NSMutableDictionary();

                sections.Add(new NSString(itemKey), value);
                configDict.Add(new NSString(sectionKey), sections);
                sections.Dispose();
                onPropertyChanged(sectionKey, itemKey);
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "AirConfig.Write");
            }
        }
        /// <summary>
        /// Writes the share code mark.
        /// </summary>
        /// <param name="shareCode">Share code.</param>
        /// <param name="mark">Mark.</param>
        public void WriteShareCodeMark(string shareCode, string mark)
        {
            // Rebuilds the ShareCodeHistory section from GetShareCodes, renumbering entries 0, 1,
            // 2 in their sorted order, and stamps the entry whose code matches with the current
            // time and the new remark. It reads _airConfigDict directly, so some earlier settings
            // access must already have loaded the dictionary.
            var configDict = _airConfigDict;
            var sections = new NSMutableDictionary();
            int i = 0;
            foreach (var item in GetShareCodes())
            {
                if (item.ShareCode.Compare(shareCode))
                {
                    item.LastDatetime = DateTime.Now;
                    item.Remark = mark;
                }
                // Keys have the form "index-code", for example "0-ABC123"; GetShareCodes splits
                // them at '-' to restore the order.
                var key = string.Format("{0}-{1}", i.ToString(), item.ShareCode);
                sections.Add(new NSString(key), new NSString(item.Value));
                if (i >= 9)
                {
                    break;
                }
                i++;
            }
            // Replaces the whole section, so only the entries GetShareCodes returned (at most
            // nine) survive, and the file is saved at once.
            configDict.Add(new NSString("ShareCodeHistory"), sections);
            SaveSetting();
        }
        /// <summary>
        /// Writes the name of the share code.
        /// </summary>
        /// <param name="deviceId">Share code.</param>
        /// <param name="name">Name.</param>
        public void WriteShareCodeName(string deviceId, string name)
        {
            // Performs the same rebuild as WriteShareCodeMark, but matches on device id and
            // updates the name; every entry with that device id is stamped, not only the first.
            var configDict = _airConfigDict;
            var sections = new NSMutableDictionary();
            int i = 0;
            foreach (var item in GetShareCodes())
            {
                if (item.DeviceId.Compare(deviceId))
                {
                    item.LastDatetime = DateTime.Now;
                    item.Name = name;
                }
                var key = string.Format("{0}-{1}", i.ToString(), item.ShareCode);
                sections.Add(new NSString(key), new NSString(item.Value));
                if (i >= 9)
                {
                    break;
                }
                i++;
            }
            configDict.Add(new NSString("ShareCodeHistory"), sections);
            SaveSetting();
        }
        /// <summary>
        /// Writes the share code, sameDay
        /// </summary>
        /// <param name="shareCode">Share code.</param>
        /// <param name="name">Name.</param>
        public void WriteShareCode(string shareCode, string name, string deviceId)
        {
            // Moves shareCode to the front of the history. A matching entry is renumbered 0 with a
            // fresh time, name and device id, every other entry keeps its position counting from
            // 1, and an unknown code is added at 0. With history A(0), B(1), writing B gives "1-A"
            // and "0-B"; writing C gives "1-A", "2-B" and "0-C".
            var configDict = _airConfigDict;
            var sections = new NSMutableDictionary();
            // Counting starts at 1 so that index 0 stays free for the code being written.
            int i = 1;
            bool bInsert = false;
            foreach (var item in GetShareCodes())
            {
                int index = i;
                if (item.ShareCode.Compare(shareCode))
                {
                    index = 0;
                    bInsert = true;
                    item.LastDatetime = DateTime.Now;
                    item.Name = name;
                    item.DeviceId = deviceId;
                }
                var key = string.Format("{0}-{1}", index.ToString(), item.ShareCode);
                sections.Add(new NSString(key), new NSString(item.Value));
                // The loop stops after the ninth history entry; since GetShareCodes returns at
                // most nine, the section holds at most ten entries once a new code is added.
                if (i >= 9)
                {
                    break;
                }
                i++;
            }
            if (!bInsert)
            {
                var code = new ShareCodeItem
                {
                    LastDatetime = DateTime.Now,
                    Name = name,
                    DeviceId = deviceId,
                    Remark = "",
                };

                // The new entry's key carries shareCode; the item's own ShareCode field is left
                // unset because only its Value is stored.
                var key = string.Format("0-{0}", shareCode);
                sections.Add(new NSString(key), new NSString(code.Value));
            }
            // The section is replaced and the file saved immediately.
            configDict.Add(new NSString("ShareCodeHistory"), sections);
            SaveSetting();
        }

        /// <summary>
        /// Clears the share code.
        /// </summary>
        public void ClearShareCode()
        {
            // Replaces the history with an empty section and saves. Like the other share-code
            // writers, it needs the dictionary to be loaded already.
            var configDict = _airConfigDict;
            var sections = new NSMutableDictionary();
            configDict.Add(new NSString("ShareCodeHistory"), sections);
            SaveSetting();
        }
        /// <summary>
        /// Gets the share code item.
        /// </summary>
        /// <returns>The share code item.</returns>
        /// <param name="shareCode">Share code.</param>
        public ShareCodeItem GetShareCode(string shareCode)
        {
            // Matches either the share code or the device id, and returns the first hit in index
            // order, or null.
            ShareCodeItem item = null;
            var list = GetShareCodes();
            if (list != null && list.Count > 0)
            {
                item = list.Find(aa =>
                {
                    return aa.ShareCode.Compare(shareCode) || aa.DeviceId.Compare(shareCode);
                });
            }
            return item;
        }
        /// <summary>
        /// Exists the share code items.
        /// </summary>
        /// <value>The exists share code.</value>
        public bool ExistsShareCode
        {
            get
            {
                // Reads the loaded dictionary directly; a missing section counts as empty.
                var configDict = _airConfigDict;
                var sections = configDict.ValueForKey(new NSString("ShareCodeHistory")) as NSMutableDictionary;
                if (sections == null) sections = new NSMutableDictionary();
                return sections?.Count > 0;
            }
        }
        /// <summary>
        /// Gets the share codes.
        /// </summary>
        /// <returns>The share codes.</returns>
        public List<ShareCodeItem> GetShareCodes()
        {
            // Parses ShareCodeHistory back into items sorted by the index prefix of each key, and
            // returns at most the first nine.
            List<ShareCodeItem> list_item = new List<ShareCodeItem>();
            var configDict = _airConfigDict;
            var sections = configDict.ValueForKey(new NSString("ShareCodeHistory")) as NSMutableDictionary;
            if (sections == null) sections = new NSMutableDictionary();
            foreach (var o in sections)
            {
                ShareCodeItem item = new ShareCodeItem();
                // A key without '-' uses its whole text both as the index source and as the code.
                var tKeys = o.Key.ToString().Split('-');
                var strJson = o.Value.ToString();
                item.Index = tKeys[0].ToInt32();

                item.ShareCode = tKeys.Length > 1 ? tKeys[1] : tKeys[0];
                // Each value is read as a JSON object with datetime, name, mark and deviceid
                // fields; a datetime that does not parse leaves LastDatetime at its initial value.
                JsonObject json = JsonParser.ParseString(strJson);
                DateTime dt;
                if (DateTime.TryParse(json.GetString("datetime"), out dt))
                {
                    item.LastDatetime = dt;
                }

                item.Name = json.GetString("name");
                item.Remark = json.GetString("mark");
                item.DeviceId = json.GetString("deviceid");

                list_item.Add(item);
            }

            // Sorts by ascending index. List.Sort is not stable, so entries with equal indexes may
            // come out in any order.
            list_item.Sort((x, y) =>
            {
                if (x.Index < y.Index)
                {
                    return -1;
                }
                else if (x.Index == y.Index)
                {
                    return 0;
                }
                return 1;
            });
            // Caps the result at nine items; with twelve stored entries, only the nine lowest
            // indexes are returned.
            var iCount = list_item.Count > 9 ? 9 : list_item.Count;
            if (iCount > 0)
            {
                return list_item.GetRange(0, iCount);
            }
            return list_item;
        }
        /// <summary>
        /// Not backed by storage; starts as true on each launch.
        /// </summary>
        public bool IsEncryptionMode { get; set; } = true;
        /// <summary>
        /// 1. PRIVATE KEY : RSA private key
        /// </summary>
        private string _PrivateKey;
        /// <summary>
        /// Held in memory and persisted only inside the encrypted "AirConfig" entry written by
        /// saveToKeychain; an unset key reads as "".
        /// </summary>
        public string PrivateKey
        {
            get
            {
                if (_PrivateKey.IsEmpty())
                {
                    return "";
                }
                return _PrivateKey;
            }
            set
            {
                // The comparison ignores case, so a new value that differs from the old one only
                // in letter case is not taken.
                if (string.Compare(_PrivateKey, value, true) != 0)
                {
                    _PrivateKey = value;
                }
            }
        }
        /// <summary>
        /// 2. PUBLIC KEY : RSA public key
        /// </summary>
        private string _PublicKey;
        public string PublicKey
        {
            get
            {
                if (_PublicKey.IsEmpty())
                {
                    return "";
                }
                return _PublicKey;
            }
            set
            {
                // Same case-insensitive rule as PrivateKey; the change reaches disk at the next
                // SaveSetting.
                if (string.Compare(_PublicKey, value, true) != 0)
                {
                    _PublicKey = value;
                }
            }
        }
        private AirMirrorCloseType _AirMirrorCloseType = AirMirrorCloseType.Unknow;
        public AirMirrorCloseType AirMirrorCloseType
        {
            get
            {
                // Unknow marks the field as not yet read; the stored number is then cast to the
                // enum.
                if (_AirMirrorCloseType == AirMirrorCloseType.Unknow)
                {
                    _AirMirrorCloseType = (AirMirrorCloseType)Read("AirMirrorCloseType").ToInt32();
                    // A stored value equal to No is read as Close.
                    if (_AirMirrorCloseType == AirMirrorCloseType.No)
                    {
                        _AirMirrorCloseType = AirMirrorCloseType.Close;
                    }
                }
                return _AirMirrorCloseType;
            }
            set
            {
                if (_AirMirrorCloseType != value)
                {
                    _AirMirrorCloseType = value;
                    // Written as the enum's numeric value and saved immediately; setting the
                    // current value writes nothing.
                    Write("AirMirrorCloseType", ((int)value).ToString(), false, false, true);
                }
            }
        }
        /// <summary>
        /// Returns "" for any sku not in the table, including when the table was never filled.
        /// </summary>
        public string GetApkUrl(string sku)
        {
            string value = string.Empty;
            if (_dictApkUrl.ContainsKey(sku))
            {
                value = _dictApkUrl[sku];
            }
            return value;
        }

        /// <summary>
        /// 不再显示推送失败提示(小助手图标)
        /// </summary>
        /// <value><c>true</c> if not show push failure; otherwise, <c>false</c>.</value>
        public bool NotShowPushFailure
        {
            // Only an exact "1" counts as true, so a missing entry reads as false.
            get { return Read("NotShowPushFailure").Compare("1"); }
            set { Write("NotShowPushFailure", value ? "1" : "0"); }
        }

        /// <value>The last time os.</value>
        public string LastTimeOS
        {
            // Read from storage on every get; every set saves the file.
            get { return Read("LastTimeOS"); }
            set { Write("LastTimeOS", value, false, false, true); }
        }
        /// <summary>
        /// In-memory height behind MCPushFailedViewHeight, 30 until it is set; it is never
        /// persisted.
        /// </summary>
        private int _MCPushFailedViewHeight = 30;
        /// <summary>
        /// Name
        /// </summary>
        /// <value>The name.</value>
        public string DeviceName
        {
            get
            {
                // An empty stored name falls back to the computer name on each read, without
                // storing it.
                var name = Read("DeviceName");
                if (name.IsEmpty())
                {
                    name = Common.GetComputerName();
                }
                return name;
            }
            set { Write("DeviceName", value, false, false, true); }
        }
        public int MCPushFailedViewHeight
        {
            get
            {
                return _MCPushFailedViewHeight;
            }
            set
            {
                _MCPushFailedViewHeight = value;
            }
        }
        public string ExtendCreationTime
        {
            get
            {
                return Read("ExtendCreationTime");
            }
            set
            {
                Write("ExtendCreationTime", value, false, false, true);
            }
        }

        public int IgnoreVersion
        {
            get
            {
                int value = 0;
                // TryParse leaves 0 for a missing or non-numeric entry.
                int.TryParse(Read("IgnoreVersion"), out value);
                return value;
            }
            set
            {
                Write("IgnoreVersion", value.ToString(), false, false, true);
            }
        }

        /// <summary>
        /// 开启大块分片上传的文件大小
        /// </summary>
        /// <value>The start block size.</value>
        public long StartBlockSize
        {
            get
            {
                long blockSize;
                if (!long.TryParse(Read("StartBlockSize"), out blockSize))
                {
                    // The default is 3145728 × 100 = 314,572,800 bytes (300 MiB) when nothing
                    // numeric is stored.
                    blockSize = 3145728 * 100;
                }
                return blockSize;
            }
            set
            {
                Write("StartBlockSize", value.ToString());
            }
        }

        long _gacid = 0;
        /// <summary>
        /// Gets the GACID.
        /// </summary>
        /// <value>The identifier.</value>
        public long GACID
        {
            get
            {
                // 0 means not loaded; once read, the value is served from the field.
                if (_gacid == 0)
                {
                    if (!long.TryParse(Read("GACID"), out _gacid))
                    {
                        // With no stored number, the current Unix time in milliseconds becomes the
                        // id. It is written but not saved, so it reaches the file at the next
                        // SaveSetting.
                        _gacid = DateTimeHelper.CurrentUnixMilliseconds;
                        Write("GACID", _gacid.ToString());
                    }
                }
                return _gacid;
            }
        }
        string _unique_device_id = "";
        /// <summary>
        /// Gets the identifier.
        /// </summary>
        /// <value>The identifier.</value>
        public string Unique_Device_ID
        {
            get
            {
                // Stored encrypted under "UID"; it is read and decrypted at most once per process
                // once a value is found.
                if (_unique_device_id.IsEmpty())
                {
                    _unique_device_id = Read("UID", true);
                }

                // The id is built only when nothing is stored, and is normalised toward 32
                // characters.
                if (_unique_device_id.IsEmpty())
                {
                    //Serial Number was not same with IOPlatformUUID, it may be clone by user.! We can't trust it. still use IOPlatformUUID now.
                    _unique_device_id = Common.GetMacUUID();
                    // A UUID shorter than 32 characters is replaced as a whole by the serial
                    // number followed by the MAC address.
                    if (_unique_device_id.Length < 32)
                    {
                        _unique_device_id = Common.GetMacSerialNumber() + Common.GetMacAddress();
                        if (_unique_device_id.Length < 32)
                        {
                            // Pads with hex digits from a new GUID: a 24-character serial plus MAC
                            // gets 8 GUID characters. A combined value of 32 or more characters is
                            // kept as it is.
                            _unique_device_id += Guid.NewGuid().ToString("N").Substring(0, 32 - _unique_device_id.Length);
                        }
                    }
                    else if (_unique_device_id.Length > 32)
                    {
                        // A longer UUID is cut to its first 32 characters, so a 36-character value
                        // loses its last 4.
                        _unique_device_id = _unique_device_id.Substring(0, 32);
                    }
                    // Written encrypted and saved immediately, so the same id is returned after a
                    // restart.
                    Write("UID", _unique_device_id, true, false, true);
                }
                return _unique_device_id;
            }
        }

        public long AWSBlockSize
        {
            get
            {
                long blockSize;
                if (!long.TryParse(Read("AWSBlockSize"), out blockSize))
                {
                    // The default is 1024 × 1024 × 5 = 5,242,880 bytes.
                    blockSize = 1024 * 1024 * 5;
                }
                return blockSize;
            }
            set
            {
                Write("AWSBlockSize", value.ToString());
            }
        }
        public long QiniuBlockSize
        {
            get
            {
                long blockSize;
                if (!long.TryParse(Read("QiniuBlockSize"), out blockSize))
                {
                    // The default is 1024 × 1024 × 4 = 4,194,304 bytes.
                    blockSize = 1024 * 1024 * 4;
                }
                return blockSize;
            }
            set
            {
                Write("QiniuBlockSize", value.ToString());
            }
        }

        /// <summary>
        /// Gets or sets the size of the transfer buffer.
        /// </summary>
        /// <value>The size of the transfer buffer.</value>
        public int TransferBufferSize
        {
            get
            {
                int bufferSize;
                if (!int.TryParse(Read("TransferBufferSize"), out bufferSize))
                {
                    // The default is 128 × 16 = 2048.
                    bufferSize = 128 * 16;
                }
                return bufferSize;
            }
            set
            {
                Write("TransferBufferSize", value.ToString());
            }
        }

        /// <summary>
        /// Chosen from Common.IsDebug on every call and never stored.
        /// </summary>
        public string AppType
        {
            get
            {
                if (Common.IsDebug)
                {
                    return "garrovik_test";
                }
                return "garrovikcast";
            }
        }

        /// <summary>
        /// 是否在全屏应用空间某个应用中
        /// </summary>
        /// <value><c>true</c> if is on full screen app space; otherwise, <c>false</c>.</value>
        bool _isOnFullScreenAppSpace;
        public bool IsOnFullScreenAppSpace
        {
            get
            {
                return _isOnFullScreenAppSpace;
            }
            set
            {
                _isOnFullScreenAppSpace = value;
                // Starts the update check only when the value set is false and
                // CheckSoftUpdateWhenExitFullScreenAppSpace is on; each false assignment repeats
                // the check while that flag stays set.
                if (!_isOnFullScreenAppSpace && CheckSoftUpdateWhenExitFullScreenAppSpace)
                {
                    AirHelper.CheckSoftUpdate(false, null, false, false, null, "AirConfig.IsOnFullScreenAppSpace");
                }
            }
        }
        /// <summary>
        /// 是否在退出全屏应用空间时检测软件更新
        /// </summary>
        /// <value><c>true</c> if check soft update when exit full screen app space; otherwise, <c>false</c>.</value>
        public bool CheckSoftUpdateWhenExitFullScreenAppSpace { get; set; }

        /// <summary>
        /// 程序启动时间
        /// </summary>
        /// <value>The launch time.</value>
        public long LaunchTime
        {
            get
            {
                // A missing or non-numeric entry reads as 0.
                long value = 0;
                var s = Read("LaunchTime");
                if (!s.IsEmpty())
                {
                    long.TryParse(s, out value);
                }
                return value;
            }
            set
            {
                // 并不是真正的程序终止时间
                TerminateTime = 0;
                // OtherDayTime is written without saving, but the launch-time write below saves
                // the file, so all three values reach disk together.
                OtherDayTime = 0;
                // 存入config，以防崩溃
                Write("LaunchTime", value.ToString(), false, false, true);
            }
        }

        /// <summary>
        /// 生成邮件链接时的bug类型
        /// </summary>
        /// <value>The type of the bug.</value>
        public string BugType
        {
            get
            {
                var result = Read("BugType");
                if (result.IsEmpty())
                {
                    // An empty stored value falls back to "AC" without writing it back.
                    result = "AC";
                }
                return result;
            }
            set { Write("BugType", value, false, false, true); }

        }

        /// <summary>
        /// 生成邮件链接时的bug id
        /// </summary>
        /// <value>The bug identifier.</value>
        public string BugID
        {
            get
            {
                var result = Read("BugID");
                if (result.IsEmpty())
                {
                    // Same fallback pattern as BugType, with "0001".
                    result = "0001";
                }
                return result;
            }
            set { Write("BugID", value, false, false, true); }

        }

        /// <summary>
        /// 真正的程序终止时间
        /// </summary>
        /// <value>The terminate time.</value>
        public long TerminateTime
        {
            get
            {
                // A missing or non-numeric entry reads as 0.
                long value = 0;
                var s = Read("TerminateTime");
                if (!s.IsEmpty())
                {
                    long.TryParse(s, out value);
                }
                return value;
            }
            set
            {
                // 存入config，以防崩溃
                Write("TerminateTime", value.ToString(), false, false, true);
            }
        }

        public long OtherDayTime
        {
            get
            {
                long value = 0;
                var s = Read("OtherDayTime");
                if (!s.IsEmpty())
                {
                    long.TryParse(s, out value);
                }
                return value;
            }
            set
            {
                // Unlike LaunchTime and TerminateTime, this setter does not save the file by
                // itself.
                Write("OtherDayTime", value.ToString(), false, false);
            }
        }

        /// <summary>
        /// 尝试WiFi链接的时候，推送不通的次数 Retry WiFi Connect and Push not pass Count
        /// </summary>
        /// <value>The retry connect push count.</value>
        public int RetryConnectPushCount { get; set; }

        /// <summary>
        /// ALWAYS NEED 统计
        /// </summary>
        /// <value>The ann collect.</value>
        public bool Ann_Collect { get; set; }

        /// <summary>
        /// ALWAYS NEED 统计
        /// </summary>
        /// <value>The ann salt.</value>
        public string Ann_Token_Salt { get; set; }

        /// <summary>
        /// 允许发送推送统计 Allow Send Push Stat
        /// </summary>
        /// <value><c>true</c> if enable send push stat; otherwise, <c>false</c>.</value>
        public bool EnableSendPushStat { get; set; }
        /// <summary>
        /// 允许发送失败的推送统计
        /// </summary>
        /// <value><c>true</c> if enable send fail push stat; otherwise, <c>false</c>.</value>
        bool _enableSendFailPushStat = true;
        /// <summary>
        /// Starts as true on each launch and is not persisted.
        /// </summary>
        public bool EnableSendFailPushStat { get { return _enableSendFailPushStat; } set { _enableSendFailPushStat = value; } }
        /// <summary>
        /// 允许发送成功的推送统计
        /// </summary>
        /// <value><c>true</c> if enable send succes push stat; otherwise, <c>false</c>.</value>
        public bool EnableSendSuccesPushStat { get; set; }
        /// <summary>
        /// 允许发送预成功的推送统计
        /// </summary>
        /// <value><c>true</c> if enable pre send succes push stat; otherwise, <c>false</c>.</value>
        public bool EnablePreSendSuccesPushStat { get; set; }

        /// <summary>
        /// Raises PropertyChanged on the main thread. Calls from other threads re-post this same
        /// method with BeginInvokeOnMainThread and return at once, so handlers run later, after the
        /// calling code has moved on.
        /// </summary>
        void onPropertyChanged(string callFrom, string itemKey)
        {
            if (!NSThread.IsMain)
            {
                _objInvoke.BeginInvokeOnMainThread(() => { onPropertyChanged(callFrom, itemKey); });
                return;
            }

            // With no subscribers the change notice is dropped.
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new AirEventArgs(callFrom, itemKey));
            }
        }


        /// <summary>
        /// 最大连接人数
        /// </summary>
        int _MaxConnectUser = -1;
        public int MaxConnectDevices
        {
            get
            {
                if (_MaxConnectUser == -1)
                {
                    // Read once with a default of 5; -1 marks the cache as unread.
                    _MaxConnectUser = Read<int>(() => { return Read("MaxConnectUser"); }, 5);
                }
                return _MaxConnectUser;
            }

            set
            {
                _MaxConnectUser = value;
                // Saved immediately, so the cache and storage stay in step.
                Write("MaxConnectUser", _MaxConnectUser.ToString(), false, false, true);
            }
        }
        /// <summary>
        /// Set by Parse from the server's file_url and held in memory only.
        /// </summary>
        public string AndroidProductsUrl { get; set; } = "";

        int _AllowPlayControl = -1;
        public bool AllowPlayControl
        {
            get
            {
                if (_AllowPlayControl == -1)
                {
                    // Defaults to 0 (false) when nothing is stored; only 1 counts as true.
                    _AllowPlayControl = Read<int>(() => { return Read(nameof(AllowPlayControl)); }, 0);
                }
                return _AllowPlayControl == 1;
            }
            set
            {
                _AllowPlayControl = value ? 1 : 0;
                Write(nameof(AllowPlayControl), _AllowPlayControl.ToString(), false, false, true);
            }
        }

        string _pushPort = "";
        public string PushPort
        {
            get
            {
                _pushPort = Read("PushPort");
                // The stored port is accepted only if it occurs in ",80,6969,", so "80" or "6969"
                // is returned, while "8080" or an empty entry gives "".
                if (!_pushPort.IsEmpty() && ",80,6969,".IndexOf(_pushPort) != -1)
                {
                    return _pushPort;
                }
                return "";
            }

            set
            {
                // Compares against the last raw value read by the getter or set here, so setting
                // the same port again writes nothing.
                if (!_pushPort.Compare(value))
                {
                    _pushPort = value;
                    Write("PushPort", value, false, false, true);
                }
            }
        }
        /// <summary>
        /// Do not disburb 
        /// </summary>
        int _DoNotDisburb = -1;
        public int DoNotDisburb
        {
            get
            {
                // A missing or non-numeric entry gives 0; only the first read touches storage.
                if (_DoNotDisburb == -1)
                {
                    int retValue = 0;
                    int.TryParse(Read("DoNotDisburb"), out retValue);
                    _DoNotDisburb = retValue;
                }
                return _DoNotDisburb;
            }
            set
            {
                if (_DoNotDisburb != value)
                {
                    _DoNotDisburb = value;
                    // Not saved here; the value reaches disk at the next SaveSetting.
                    Write("DoNotDisburb", value.ToString());

                }
            }

        }

        int _AutoDownloadClound = -1;
        public bool AutoDownloadClound
        {
            get
            {
                if (_AutoDownloadClound == -1)
                {
                    // A missing entry means on (1); an entry that exists but is not a number reads
                    // as 0.
                    if (Exists("AutoDownloadClound"))
                    {
                        int retValue = 0;
                        int.TryParse(Read("AutoDownloadClound"), out retValue);
                        _AutoDownloadClound = retValue;
                    }
                    else
                    {
                        // The default is cached but not written back.
                        _AutoDownloadClound = 1;
                    }
                }
                return _AutoDownloadClound == 1;
            }
            set
            {
                _AutoDownloadClound = value ? 1 : 0;
                Write("AutoDownloadClound", _AutoDownloadClound.ToString());

            }

        }


        /// <summary>
        /// 双重勿扰，检查此属性，不用检查 DoNotDisburb
        /// </summary>
        /// <value><c>true</c> if is do not disburb; otherwise, <c>false</c>.</value>
        public bool IsDoNotDisburb
        {
            get
            {
                // Full-screen do-not-disturb wins: with FullScreenDND at 1 and the app in a
                // full-screen space, the answer is true whatever DoNotDisburb holds.
                if (FullScreenDND == 1)
                {
                    if (IsOnFullScreenAppSpace)
                    {
                        return true;
                    }
                }
                return DoNotDisburb == 1;
            }
        }
        /// <summary>
        /// Gets a value indicating whether this <see cref="T:GarroVik.AirConfig"/> is first show full screen.
        /// </summary>
        /// <value><c>true</c> if is first show full screen; otherwise, <c>false</c>.</value>
        public bool IsFirstShowFullScreen
        {
            get
            {
                // Once SetFirstShowFullScreen has written the key, this returns false.
                if (Exists("IsFirstShowFullScreen"))
                {
                    return false;
                }
                return Read("IsFirstShowFullScreen") == "1";
            }
        }
        /// <summary>
        /// Sets the first show full screen.
        /// </summary>
        public void SetFirstShowFullScreen()
        {
            // Written in memory only; it is saved with the next SaveSetting.
            Write("IsFirstShowFullScreen", "1");
        }
        int _TurnVoicePrompts = -1;
        public int TurnVoicePrompts
        {
            get
            {

                // A missing or non-numeric entry reads as 0, so prompts stay off until Default or
                // the setter stores 1.
                if (_TurnVoicePrompts == -1)
                {
                    int retValue = 0;
                    int.TryParse(Read("TurnVoicePrompts"), out retValue);
                    _TurnVoicePrompts = retValue;
                }
                return _TurnVoicePrompts;
            }
            set
            {
                if (_TurnVoicePrompts != value)
                {
                    _TurnVoicePrompts = value;
                    Write("TurnVoicePrompts", value.ToString());

                }
            }

        }

        int _closeSMSNotifyTime = -1;
        /// <summary>
        /// SMS自动关闭通知时间
        /// </summary>
        /// <value>The close SMS notify time.</value>
        public CloseNotifyTimeEnum CloseSMSNotifyTime
        {
            get
            {

                CloseNotifyTimeEnum retValue = CloseNotifyTimeEnum.Never;
                // Until the setter runs, every read parses storage again. Enum.TryParse accepts
                // either the member name, as the setter writes it, or a number.
                if (_closeSMSNotifyTime == -1)
                {
                    if (!Enum.TryParse<CloseNotifyTimeEnum>(Read("CloseSMSNotifyTime"), out retValue))
                    {
                        retValue = CloseNotifyTimeEnum.Never;
                    }
                }
                else
                {
                    retValue = (CloseNotifyTimeEnum)_closeSMSNotifyTime;
                }
                return retValue;
            }
            set
            {
                if (_closeSMSNotifyTime != (int)value)
                {
                    _closeSMSNotifyTime = (int)value;
                    Write("CloseSMSNotifyTime", value.ToString());

                }
            }

        }

        int _closeNotifyTime = -1;
        /// <summary>
        /// 通知自动关闭通知时间
        /// </summary>
        /// <value>The close notify time.</value>
        public CloseNotifyTimeEnum CloseNotifyTime
        {
            get
            {

                // Uses the same scheme as CloseSMSNotifyTime, but the fallback is t7.
                CloseNotifyTimeEnum retValue = CloseNotifyTimeEnum.t7;
                if (_closeNotifyTime == -1)
                {
                    if (!Enum.TryParse<CloseNotifyTimeEnum>(Read("CloseNotifyTime"), out retValue))
                    {
                        retValue = CloseNotifyTimeEnum.t7;
                    }
                }
                else
                {
                    retValue = (CloseNotifyTimeEnum)_closeNotifyTime;
                }
                return retValue;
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
        /// Maps the close choice to seconds; t15 gives 15, and Never or any value outside the
        /// listed members gives 0.
        /// </summary>
        public int CloseNotifySecond
        {
            get
            {
                var value = 0;
                switch (CloseNotifyTime)
                {
                    case CloseNotifyTimeEnum.Never:
                        value = 0;
                        break;
                    case CloseNotifyTimeEnum.t5:
                        value = 5;
                        break;
                    case CloseNotifyTimeEnum.t7:
                        value = 7;
                        break;
                    case CloseNotifyTimeEnum.t15:
                        value = 15;
                        break;
                    case CloseNotifyTimeEnum.t30:
                        value = 30;
                        break;
                    case CloseNotifyTimeEnum.t60:
                        value = 60;
                        break;
                }
                return value;
            }
        }

        /// <summary>
        /// Restores the encrypted account data first, then captures whether this is the first start
        /// before clearing the flag, so IsFirstRun keeps reporting it for the rest of the session.
        /// </summary>
        public void Initial()
        {
            readFromKeychain();

            IsFirstRun = IsFirstStartup;
            // The flag is cleared and saved before Default runs, so a crash during Default does
            // not repeat the first-run path on the next launch.
            if (IsFirstStartup)
            {
                IsFirstStartup = false;
                Default();
            }
        }

        /// <summary>
        /// Loads the account name, key pair, account id and token from the DES-encrypted JSON
        /// stored under "AirConfig" in the settings dictionary; it is the counterpart of
        /// saveToKeychain.
        /// </summary>
        void readFromKeychain()
        {
            var strData = "";
            strData = Read("AirConfig", true);
            if (strData.IsNotEmpty())
            {
                // Text that parses to something other than a JSON object leaves jo null and every
                // field unchanged; malformed JSON makes JsonConvert throw.
                var jo = JsonConvert.DeserializeObject(strData) as JObject;
                if (jo != null)
                {
                    _UserAccount = jo.GetValue<string>("Account");
                    _PublicKey = jo.GetValue<string>("PubKey");
                    _PrivateKey = jo.GetValue<string>("PriKey");
                    _AccountID = jo.GetValue<string>("AccountID");
                    var jo_token = jo.GetValue<JObject>("Token");
                    if (jo_token != null)
                    {
                        var str_Mode_Type = jo_token.GetValue<string>("Mode_Type");
                        var str_Token = jo_token.GetValue<string>("Token");
                        var str_RefreshToken = jo_token.GetValue<string>("RefreshToken");
                        var int_TokenExpired = jo_token.GetValue<int>(nameof(TokenInfo.TokenExpired));
                        var int_RefreshTokenExpired = jo_token.GetValue<int>(nameof(TokenInfo.RefreshTokenExpired));
                        var long_LastTokenTime = jo_token.GetValue<long>(nameof(TokenInfo.LastTokenTime));
                        // A token is restored only when Mode_Type is present. Assigning MainToken
                        // calls SaveSetting, which re-encrypts the entry and rewrites the file
                        // during startup.
                        if (str_Mode_Type.IsNotEmpty())
                        {
                            MainToken = new TokenInfo(str_Mode_Type)
                            {
                                Token = str_Token ?? "",
                                RefreshToken = str_RefreshToken ?? "",
                                TokenExpired = int_TokenExpired,
                                RefreshTokenExpired = int_RefreshTokenExpired,
                                LastTokenTime = long_LastTokenTime
                            };
                        }
                    }
                }
            }
        }

        TokenInfo _Token;
        public TokenInfo MainToken
        {
            get
            {
                // Created on first use with AirHelper.Device_Type when no saved token was
                // restored.
                if (_Token == null)
                {
                    _Token = new TokenInfo(AirHelper.Device_Type);
                }
                return _Token;
            }
            set
            {
                // Every assignment saves, which also stores the token through saveToKeychain.
                _Token = value;
                SaveSetting();
            }
        }


        /// <summary>
        /// Serialises the account, account id, key pair and token into compact JSON, and stores it
        /// encrypted under "AirConfig"; SaveSetting calls this before writing the file.
        /// </summary>
        void saveToKeychain()
        {
            var jo = new JObject();
            jo.Add("Account", UserAccount);
            jo.Add("AccountID", AccountID);
            jo.Add("PubKey", PublicKey);
            jo.Add("PriKey", PrivateKey);
            // An invalid token is stored as an empty object, so readFromKeychain finds no
            // Mode_Type and leaves the token unset.
            jo.Add("Token", MainToken.IsValid ? MainToken.JObject : new JObject());
            var strData = jo.ToString(Formatting.None);
            // An encrypted write with no event and no save; SaveSetting writes the file right
            // after this returns.
            Write("AirConfig", strData, true, false);
        }

        /// <summary>
        /// Fills the package-to-address table for GetApkUrl; a second call throws on the first
        /// repeated key, because Dictionary.Add rejects duplicates.
        /// </summary>
        void initApkUrlDict()
        {
            _dictApkUrl.Add("com.google.android.gm", "https://mail.google.com/");
            _dictApkUrl.Add("com.google.android.apps.inbox", "https://inbox.google.com/");
            _dictApkUrl.Add("com.google.android.keep", "https://keep.google.com/");
            _dictApkUrl.Add("com.twitter.android", "https://twitter.com/");
            _dictApkUrl.Add("com.google.android.apps.plus", "https://plus.google.com/u/0/notifications/all");
            _dictApkUrl.Add("com.google.android.calendar", "https://www.google.com/calendar");
            _dictApkUrl.Add("com.groupme.android", "https://app.groupme.com/");
            _dictApkUrl.Add("com.instagram.android", "http://instagram.com/");
            _dictApkUrl.Add("com.tumblr", "https://www.tumblr.com/");
            _dictApkUrl.Add("com.google.android.youtube", "https://www.youtube.com/");
            _dictApkUrl.Add("net.slickdeals.android", "http://slickdeals.net/");
            _dictApkUrl.Add("com.soundcloud.android", "https://soundcloud.com/");
            _dictApkUrl.Add("com.stackexchange.marvin", "http://stackoverflow.com/");

            // Several package names map to the same address; only the keys need to be unique.
            _dictApkUrl.Add("reddit.news", "http://www.reddit.com/");
            _dictApkUrl.Add("free.reddit.news", "http://www.reddit.com/");
            _dictApkUrl.Add("com.deeptrouble.yaarreddit", "http://www.reddit.com/");
            _dictApkUrl.Add("com.phyora.apps.reddit_now", "http://www.reddit.com/");
            _dictApkUrl.Add("com.onelouder.baconreader", "http://www.reddit.com/");
            _dictApkUrl.Add("com.onelouder.baconreader.premium", "http://www.reddit.com/");
            _dictApkUrl.Add("com.andrewshu.android.reddit", "http://www.reddit.com/");
            _dictApkUrl.Add("com.andrewshu.android.redditdonation", "http://www.reddit.com/");
            _dictApkUrl.Add("com.lightemittingsmew.redditreader", "http://www.reddit.com/");
            _dictApkUrl.Add("com.apptechnic.rapidreddit", "http://www.reddit.com/");
            _dictApkUrl.Add("com.fourpool.reddit.android", "http://www.reddit.com/");
            _dictApkUrl.Add("com.laurencedawson.reddit_sync", "http://www.reddit.com/");
            _dictApkUrl.Add("com.laurencedawson.reddit_sync.pro", "http://www.reddit.com/");
            _dictApkUrl.Add("com.laurencedawson.reddit_sync.classic", "http://www.reddit.com/");
            _dictApkUrl.Add("com.laurencedawson.reddit_sync.dev", "http://www.reddit.com/");

            _dictApkUrl.Add("com.tencent.androidqqmail", "http://mail.qq.com");
            _dictApkUrl.Add("com.sina.weibo", "http://weibo.com");
            _dictApkUrl.Add("com.tencent.mm", "https://wx.qq.com/");
        }


        int _Language = -1;
        public LanguageEnum Language
        {
            get
            {
                LanguageEnum value = LanguageEnum.EN;
                // Reads storage again on first use, or after SetValue marked "Language" as
                // changed; existsChanged also clears that mark.
                if (_Language == -1 || existsChanged(nameof(Language)))
                {
                    var str = Read("Language");
                    int tmpValue;
                    // A numeric stored value is taken as the enum's number; names such as "DE" are
                    // parsed as names.
                    if (int.TryParse(str, out tmpValue))
                    {
                        _Language = tmpValue;
                        value = (LanguageEnum)tmpValue;
                    }
                    else
                    {
                        if (!Enum.TryParse<LanguageEnum>(str, out value))
                        {
                            // A name that is not an enum member falls back to EN, and that
                            // fallback is cached.
                            value = LanguageEnum.EN;
                        }
                        _Language = (int)value;
                    }
                }
                else
                {
                    value = (LanguageEnum)_Language;
                }
                return value;

            }
            set
            {
                if (_Language != (int)value)
                {
                    _Language = (int)value;
                    // Writes the enum name, such as "DE", and raises PropertyChanged with
                    // "Language"; the file is not saved here.
                    Write("Language", value.ToString(), false, true);
                }
            }

        }
        /// <summary>
        /// Ten display names separated by '|', in a fixed order.
        /// </summary>
        public string LanguageString
        {
            get
            {
                return "Deutsch|English|Español|Français|Italiano|日本語|Português (Brazil)|Русский|简体中文|繁體中文";
            }
        }
        /// <summary>
        /// A fixed option list separated by '|'.
        /// </summary>
        public string ImageQualityString
        {
            get
            {
                return "480p|720p|1080p|Default";
            }
        }
        public string ImageFramesString
        {
            get
            {
                return "Low|Medium|High";
            }
        }

        int _AndroidPlayPort = -1;
        /// <summary>
        /// 1. RemotePLay预设的端口
        /// </summary>
        public int AndroidPlayPort
        {
            get
            {
                // The first read returns the stored port, or 58000 when none is stored, without
                // changing it. Every later read adds one and saves, giving 58000, then 58001, then
                // 58002, and the next launch starts from the last saved value.
                if (_AndroidPlayPort == -1)
                {
                    _AndroidPlayPort = Read<int>(() => { return Read("AndroidPlayPort"); }, 58000);
                }
                else
                {
                    _AndroidPlayPort++;
                    Write("AndroidPlayPort", _AndroidPlayPort.ToString(), false, false, true);
                }
                return _AndroidPlayPort;
            }
        }
        public string FilterLanguageName
        {
            get
            {
                // LanguageOfUrl is already lower-case with '-' separators, so a LanguageName value
                // such as "es_es" arrives here as "es-es".
                var str = LanguageOfUrl.ToLower();
                switch (str)
                {
                    case "zh-cn":
                    case "zh-tw":
                    case "en":
                    case "ja":
                    case "it":
                    case "de":
                    case "fr":
                    case "pt-br":
                    case "es-es":
                    case "pt-pt":
                    case "ru":
                        break;
                    // Any other value, which is possible once CurrentUILanguage is set directly,
                    // becomes "en".
                    default:
                        str = "en";
                        break;
                }
                return str;
            }
        }
        /// <summary>
        /// 1. Read last update Version
        /// </summary>
        string _lastversion = "";
        public string LastUpdateVersion
        {
            get
            {
                // Storage is read on every get; the field only remembers the last value for the
                // setter's comparison.
                var value = Read("LastUpdateVersion");
                if (value.IsEmpty())
                {
                    _lastversion = "";
                }
                else
                {
                    _lastversion = value;
                }
                return _lastversion;
            }
            set
            {
                if (!_lastversion.Compare(value))
                {
                    _lastversion = value;
                    Write("LastUpdateVersion", value, false, false, true);
                }
            }
        }
        /// <summary>
        /// 1. Read app Version
        /// </summary>
        string _version = "";
        public string Version
        {
            get
            {
                var value = Read("Version");
                if (value.IsEmpty())
                {
                    // An empty entry reads as "1.0" without storing it.
                    _version = "1.0";
                }
                else
                {
                    _version = value;
                }
                return _version;
            }
            set
            {
                if (!_version.Compare(value))
                {
                    _version = value;
                    Write("Version", value, false, false, true);
                }
            }
        }
        /// <summary>
        /// 允许弹出更新对话框的版本
        /// </summary>
        string _versionPrompt = "";
        public string AllowPromptVersion
        {
            get
            {
                var value = Read("VersionPrompt");
                if (value.IsEmpty())
                {
                    // An empty entry reads as "999" without storing it.
                    _versionPrompt = "999";
                }
                else
                {
                    _versionPrompt = value;
                }
                return _versionPrompt;
            }
            set
            {
                if (!_versionPrompt.Compare(value))
                {
                    _versionPrompt = value;
                    Write("VersionPrompt", value, false, false, true);
                }
            }
        }
        /// <summary>
        /// 1. Is app store mode.
        /// </summary>
        bool _isAppStoreMode;
        /// <summary>
        /// In memory only; false until it is set.
        /// </summary>
        public bool IsAppStoreMode
        {
            get
            {
                return _isAppStoreMode;
            }
            set
            {
                _isAppStoreMode = value;
            }
        }
        /// <summary>
        /// Derived from CurrentUILanguage, so "zh_CN" becomes "zh-cn".
        /// </summary>
        public string LanguageOfUrl { get { return CurrentUILanguage.ToLower().Replace("_", "-"); } }
        /// <summary>
        /// 1. 当前界面语言，软件启动后是系统语言
        /// </summary>
        string _currUILanguage = "";
        public string CurrentUILanguage
        {
            get
            {
                // Taken from LanguageName once and then kept, so a later change to Language does
                // not update it unless this property is set again.
                if (_currUILanguage.IsEmpty())
                {
                    _currUILanguage = LanguageName;
                }
                return _currUILanguage;
            }
            set { _currUILanguage = value; }
        }
        /// <summary>
        /// 1. 系统默认语言
        /// </summary>
        /// <value>The default language.</value>
        public string DefaultLanguage { get { return "en"; } }
        /// <summary>
        /// 1. 获取语言的名字，跟PHP对应
        /// </summary>
        /// <value>The name of the language.</value>
        public string LanguageName
        {
            get
            {
                // Maps Language to the names sent outward; "pt_br" and "es_es" carry a region
                // part, while most other names do not.
                var value = "zh_CN";
                switch (Language)
                {
                    case LanguageEnum.zh_CN:
                        value = "zh_CN";
                        break;
                    case LanguageEnum.zh_TW:
                        value = "zh_TW";
                        break;
                    case LanguageEnum.EN:
                        value = "en";
                        break;
                    case LanguageEnum.JP:
                        value = "ja";
                        break;
                    case LanguageEnum.RU:
                        value = "ru";
                        break;
                    case LanguageEnum.PT_BR:
                        value = "pt_br";
                        break;
                    case LanguageEnum.ES:
                        value = "es_es";
                        break;
                    case LanguageEnum.FR:
                        value = "fr";
                        break;
                    case LanguageEnum.IT:
                        value = "it";
                        break;
                    case LanguageEnum.DE:
                        value = "de";
                        break;
                    default:
                        value = "en";
                        break;

                }
                return value;
            }
        }
        int _SmallestCacheDays = -1;
        /// <summary>
        /// 1. 铜版文件的最小缓存天数
        /// </summary>
        public int SmallestCacheDays
        {
            get
            {
                // Read once. A missing entry writes "30" without saving and leaves the field at
                // -1, which the next check turns into 30.
                if (_SmallestCacheDays == -1)
                {
                    if (Exists("SmallestCacheDays"))
                    {
                        int tmp;
                        if (int.TryParse(Read("SmallestCacheDays"), out tmp))
                        {
                            _SmallestCacheDays = tmp;
                        }
                    }
                    else
                    {
                        Write("SmallestCacheDays", "30");
                    }
                    // Zero, negative or unparsed values fall back to 30.
                    if (_SmallestCacheDays <= 0)
                    {
                        _SmallestCacheDays = 30;
                    }

                }
                return _SmallestCacheDays;
            }
        }



        string _ScreenshotPath;
        /// <summary>
        /// 1. 导出屏幕图片的地址
        /// </summary>
        /// <value>The screenshot path.</value>
        public string ScreenshotPath
        {
            get
            {
                // Cached after the first read. A stored folder that cannot be created falls back
                // to Folder.DocFolder for this session only, and the stored entry is left as it
                // was.
                if (_ScreenshotPath.IsEmpty())
                {
                    var str = Read("ScreenshotPath");
                    if (str.IsEmpty())
                    {
                        str = Folder.DocFolder;
                    }
                    if (!Folder.CreateFolder(str))
                    {
                        str = Folder.DocFolder;
                    }
                    _ScreenshotPath = str;
                }
                return _ScreenshotPath;
            }
            set
            {
                // The comparison ignores case, so a path that differs only in letter case is not
                // written.
                if (string.Compare(_ScreenshotPath, value, true) != 0)
                {
                    _ScreenshotPath = value;
                    Write("ScreenshotPath", value.ToString());

                }
            }
        }
        string _ReceivedFilePath;
        /// <summary>
        /// 1. 接收文件的地址
        /// </summary>
        /// <value>The received file path.</value>
        public string ReceivedFilePath
        {
            get
            {
                if (_ReceivedFilePath.IsEmpty())
                {
                    var str = Read("ReceivedFilePath");
                    if (str.IsEmpty())
                    {
                        // The getter falls back to Folder.DocFolder, while Default stores
                        // Folder.DownloadFolder.
                        str = Folder.DocFolder;
                    }
                    if (!Folder.CreateFolder(str))
                    {
                        str = Folder.DocFolder;
                    }
                    _ReceivedFilePath = str;
                }
                return _ReceivedFilePath;
            }
            set
            {
                if (string.Compare(_ReceivedFilePath, value, true) != 0)
                {
                    _ReceivedFilePath = value;
                    Write("ReceivedFilePath", value.ToString());

                }
            }
        }
        int _ShowControlTip = -1;
        public bool ShowControlTip
        {
            get
            {

                if (_ShowControlTip == -1)
                {
                    // A missing entry means shown (1); the setter saves immediately.
                    _ShowControlTip = Read<int>(() => { return Read($"{nameof(ShowControlTip)}"); }, 1);
                }
                return _ShowControlTip == 1;
            }
            set
            {
                _ShowControlTip = value ? 1 : 0;
                Write($"{nameof(ShowControlTip)}", _ShowControlTip.ToString(), false, false, true);

            }
        }
        int _AllowUsbConnect = -1;
        public bool AllowUsbConnect
        {
            get
            {

                if (_AllowUsbConnect == -1)
                {
                    // A missing entry means not allowed (0); the setter saves immediately.
                    _AllowUsbConnect = Read<int>(() => { return Read($"{nameof(AllowUsbConnect)}"); }, 0);
                }
                return _AllowUsbConnect == 1;
            }
            set
            {
                _AllowUsbConnect = value ? 1 : 0;
                Write($"{nameof(AllowUsbConnect)}", _AllowUsbConnect.ToString(), false, false, true);

            }
        }
        int _showTrial = -1;
    public bool AlwaysShowTrialAlert
    {
            get
            {

                if (_showTrial == -1)
                {
                    // Stored under "ShowTrial"; a missing entry means true.
                    _showTrial = Read<int>(() => { return Read("ShowTrial"); }, 1);
                }
                return _showTrial == 1;
            }
            set
            {
                _showTrial = value ? 1 : 0;
                Write("ShowTrial", _showTrial.ToString(), false, false, true);

            }
        }
        public bool GetTrialAfterLogin { get; set; }

        public bool HasShowTrialAlert { get; set; }

        string _lastShowTrialAlertForLogin = "";
        public DateTime LastShowTrialAlertForLogin
        {
            get
            {
                DateTime retValue;
                // The string field caches the stored text, with empty meaning not yet read. A
                // missing entry is replaced by DateTime.MinValue.ToString(), so storage is not
                // read again.
                if (_lastShowTrialAlertForLogin.IsEmpty())
                {
                    _lastShowTrialAlertForLogin = Read(nameof(LastShowTrialAlertForLogin), false);
                    if (_lastShowTrialAlertForLogin.IsEmpty())
                    {
                        _lastShowTrialAlertForLogin = DateTime.MinValue.ToString();
                        return DateTime.MinValue;
                    }
                }
                // Text that does not parse as a date yields DateTime.MinValue, which also replaces
                // the cache.
                if (DateTime.TryParse(_lastShowTrialAlertForLogin, out retValue))
                {
                    return retValue;
                }
                _lastShowTrialAlertForLogin = DateTime.MinValue.ToString();
                return DateTime.MinValue;
            }
            set
            {
                // Stored with DateTime.ToString, which follows the current culture, and read back
                // with DateTime.TryParse under the same culture; the setter does not save.
                _lastShowTrialAlertForLogin = value.ToString();
                Write(nameof(LastShowTrialAlertForLogin), _lastShowTrialAlertForLogin);
            }
        }
        string _lastShowTrialAlertForNotLogin = "";
        public DateTime LastShowTrialAlertForNotLogin
        {
            get
            {
                DateTime retValue;
                if (_lastShowTrialAlertForNotLogin.IsEmpty())
                {
                    // Same scheme as LastShowTrialAlertForLogin, under its own key.
                    _lastShowTrialAlertForNotLogin = Read(nameof(LastShowTrialAlertForNotLogin), false);
                    if (_lastShowTrialAlertForNotLogin.IsEmpty())
                    {
                        _lastShowTrialAlertForNotLogin = DateTime.MinValue.ToString();
                        return DateTime.MinValue;
                    }
                }
                if (DateTime.TryParse(_lastShowTrialAlertForNotLogin, out retValue))
                {
                    return retValue;
                }
                _lastShowTrialAlertForNotLogin = DateTime.MinValue.ToString();
                return DateTime.MinValue;
            }
            set
            {
                _lastShowTrialAlertForNotLogin = value.ToString();
                Write(nameof(LastShowTrialAlertForNotLogin), _lastShowTrialAlertForNotLogin);
            }
        }

        /// <summary>
        /// Null until set; not persisted.
        /// </summary>
        public Int32? TrialDays { get; set; }

        int _UseAirMirror = -1;
        public int UseAirMirror
        {
            get
            {

                // The stored "UserAirMirror" value is read once and cached.
                if (_UseAirMirror == -1)
                {
                    int retValue = 0;
                    int.TryParse(Read("UserAirMirror"), out retValue);
                    _UseAirMirror = retValue;
                }
                return _UseAirMirror;
            }
            set
            {
                if (_UseAirMirror != value)
                {
                    _UseAirMirror = value;
                    Write("UserAirMirror", value.ToString());

                }
            }

        }
        /// <summary>
        /// Read from storage on every get; anything other than "1" reads as false, and the setter
        /// saves.
        /// </summary>
        public bool HideDock
        {
            get
            {
                var tmp = 0;
                if (!int.TryParse(Read("HideDock"), out tmp))
                {
                    tmp = 0;
                }
                return tmp == 1;
            }
            set
            {
                Write("HideDock", value ? "1" : "0", false, false, true);
            }
        }

        int _fullScreenDND = -1;
        public int FullScreenDND
        {
            get
            {
                // A missing entry means enabled (1); an entry that exists but is not numeric reads
                // as 0.
                if (_fullScreenDND == -1)
                {
                    var tmp = 0;
                    var str = Read("FullScreenDND");
                    if (str.IsEmpty())
                    {
                        tmp = 1;
                    }
                    else
                    {
                        int.TryParse(str, out tmp);
                    }

                    _fullScreenDND = tmp;
                }
                return _fullScreenDND;
            }
            set
            {
                if (_fullScreenDND != value)
                {
                    _fullScreenDND = value;
                    Write("FullScreenDND", value.ToString());

                }
            }

        }

        string _AccountID;

        /// <summary>
        /// Held in memory and in the encrypted "AirConfig" entry only; an unset id reads as "".
        /// </summary>
        public string AccountID
        {
            get
            {
                if (_AccountID.IsEmpty())
                {
                    return "";
                }
                return _AccountID;
            }
            set
            {
                _AccountID = value;
            }
        }
        string _UserAccount;

        public string UserAccount
        {
            get
            {
                if (_UserAccount.IsEmpty())
                {
                    return "";
                }
                return _UserAccount;
            }
            set
            {
                // The comparison ignores case, as it does for the key properties.
                if (string.Compare(_UserAccount, value, true) != 0)
                {
                    _UserAccount = value;
                }
            }
        }

        string _AutoLogin;
        public bool AutoLogin
        {
            get
            {
                // Cached as the raw string. It is read again while empty, so a missing entry is
                // looked up on every get, and also after SetValue marked "AutoLogin".
                if (_AutoLogin.IsEmpty() || existsChanged(nameof(AutoLogin)))
                {
                    _AutoLogin = Read("AutoLogin");
                }
                // Only an exact "1" is true.
                if (string.Compare(_AutoLogin, "1") == 0)
                {
                    return true;
                }
                return false;
            }
            set
            {
                var str = "0";
                if (value)
                {
                    str = "1";
                }
                // Skips the write when the cached string already matches; otherwise it writes and
                // saves.
                if (string.Compare(_AutoLogin, str, true) != 0)
                {
                    _AutoLogin = str;
                    Write("AutoLogin", str, false, false, true);
                }
            }
        }

        /// <summary>
        /// An in-memory flag, separate from the stored entry behind AutoStart.
        /// </summary>
        public bool IsLaunchAtLogin { get; set; }
        /// <summary>
        /// 开机启动
        /// </summary>
        /// <value><c>true</c> if auto start; otherwise, <c>false</c>.</value>
        public bool AutoStart
        {
            get
            {
                // Stored under "LaunchAtLogin"; a missing entry stays -1 and a non-numeric one
                // becomes 0, and both read as false.
                var tmp = -1;
                var str = Read("LaunchAtLogin");
                if (!str.IsEmpty())
                {
                    int.TryParse(str, out tmp);
                }
                return tmp == 1;
            }
            set
            {
                Write("LaunchAtLogin", value ? "1" : "0", false, false, true);
            }
        }

        public bool ShowOSBluetoothPrompt
        {
            get
            {
                var str = Read("ShowOSBluetoothPrompt");
                // A missing entry or "1" means show; only another stored value, such as "0", hides
                // it.
                if (str.IsEmpty() || string.Compare(str, "1") == 0)
                {
                    return true;
                }
                return false;
            }
            set
            {
                Write("ShowOSBluetoothPrompt", value ? "1" : "0", false, false, true);
            }
        }

        /// <summary>
        /// 是否首次进入
        /// </summary>
        /// <value><c>true</c> if is first startup; otherwise, <c>false</c>.</value>
        public bool IsFirstStartup
        {
            get
            {
                var str = Read("FirstStartup");
                // Same rule: a settings file without "FirstStartup" counts as a first start, and
                // that is what makes Initial call Default.
                if (str.IsEmpty() || string.Compare(str, "1") == 0)
                {
                    return true;
                }
                return false;
            }
            set
            {
                Write("FirstStartup", value ? "1" : "0", false, false, true);
            }
        }

        /// <summary>
        /// Set by Initial from IsFirstStartup before that flag is cleared.
        /// </summary>
        public bool IsFirstRun { get; set; }
        /// <summary>
        /// 最新的推送消息ID
        /// </summary>
        /// <value>The latest push mid.</value>
        public long LatestPushMid
        {
            get
            {
                // A missing or non-numeric entry reads as 0.
                long temp = 0;
                var strTemp = Read("LatestPushMid");
                if (!string.IsNullOrEmpty(strTemp))
                {
                    long.TryParse(strTemp, out temp);
                }
                return temp;
            }
            set
            {
                Write("LatestPushMid", value.ToString());
            }
        }

        /// <summary>
        /// Per-device lists of content prefixes, held in memory only and lost on restart.
        /// </summary>
        Dictionary<string, List<string>> _dictFileNotifyFilter = new Dictionary<string, List<string>>();
        /// <summary>
        /// 向指定设备通知过滤器中添加一个通知类型。
        /// </summary>
        /// <param name="strDeviceID"></param>
        /// <param name="strContent"></param>
        public void AddFileNotifyFilter(string strDeviceID, string strContent)
        {
            // Creates the list on first use. Adding the same text twice leaves a duplicate, and
            // RemoveFileNotifyFilter drops only one copy per call.
            if (!_dictFileNotifyFilter.ContainsKey(strDeviceID))
            {
                _dictFileNotifyFilter[strDeviceID] = new List<string>();
            }
            _dictFileNotifyFilter[strDeviceID].Add(strContent);

        }
        /// <summary>
        /// 从指定设备去掉一个通知过滤的类型。
        /// </summary>
        /// <param name="strDeviceID"></param>
        /// <param name="strContent"></param>
        public void RemoveFileNotifyFilter(string strDeviceID, string strContent)
        {
            // List.Remove deletes only the first matching occurrence.
            if (_dictFileNotifyFilter.ContainsKey(strDeviceID) && _dictFileNotifyFilter[strDeviceID].Contains(strContent))
            {
                _dictFileNotifyFilter[strDeviceID].Remove(strContent);
            }
        }
        /// <summary>
        /// 该消息是否被过滤过
        /// </summary>
        /// <param name="strDeviceID"></param>
        /// <param name="strContent"></param>
        /// <returns>【bool】true：过滤过，false：没过滤</returns>
        public bool IsFileNotifyFiltered(string strDeviceID, string strContent)
        {
            bool result = false;
            if (_dictFileNotifyFilter.ContainsKey(strDeviceID))
            {
                foreach (var s in _dictFileNotifyFilter[strDeviceID])
                {
                    // A prefix match that ignores case, so a filter of "IMG" matches
                    // "img_0001.jpg"; an empty filter string matches every content.
                    if (strContent.StartsWith(s, StringComparison.OrdinalIgnoreCase))
                    {
                        result = true;
                        break;
                    }
                }
            }
            return result;
        }

        string _lastUpdatedatetime = "";
        /// <summary>
        /// 最新软件更新日期格式：yyyy-MM-dd日期
        /// </summary>
        /// <value>The last update date.time.</value>
        public string LastUpdateDateTime
        {
            // In memory only; never read from or written to storage.
            get { return _lastUpdatedatetime; }
            set
            {
                _lastUpdatedatetime = value;
            }
        }

        public bool IsFullScreen { get; set; }
        public AirDevice CurrentFullScreenDevice { get; set; }

        /// <summary>
        /// Sets if use plus coordinates feature on iOS 16 for the device.
        /// </summary>
        /// <param name="deviceId">Device identifier to be set.</param>
        /// <param name="enabled">whether use plus coordinates feature on iOS 16 is enabled on the device.</param>
        public void SetUsePlusCoordinatesOnIOS16(string deviceId, bool enabled)
        {
            // Stored in the UsePlusCoordinatesOnIOS16 section, keyed by device id; it raises the
            // change event but does not save.
            Write("UsePlusCoordinatesOnIOS16", deviceId, enabled ? "1" : "0", true, false);
        }

        /// <summary>
        /// Gets if use plus coordinates feature on iOS 16 is enabled on device.
        /// </summary>
        /// <param name="deviceId">Device identifier to check if use plus coordinates feature on iOS 16 is enabled.</param>
        /// <returns><c>true</c> if the feature is enabled, <c>false</c> otherwise.</returns>
        public bool GetUsePlusCoordinatesOnIOS16(string deviceId)
        {
            var value = Read("UsePlusCoordinatesOnIOS16", deviceId);
            // A missing entry reads as "" and therefore as false.
            return value.Compare("1");
        }


        /// <summary>
        /// Gets if the specified device is a trusted device.
        /// </summary>
        /// <param name="deviceId">Device identifier to be checked if trusted.</param>
        /// <returns><c>true</c> if it is a trusted device, <c>false</c> otherwise.</returns>
        public bool IsTrustDevice(string deviceId)
        {
            // A value is either "1" or "name^1" as written by ChangeTrustCastDeviceName; the part
            // after the first '^' is the flag. "Desk^1" gives true, "Desk^0" false, and an unknown
            // device's "" false.
            var value = Read("TrustDevices", deviceId);
            var values = value.Split('^');
            if (values.Length > 1)
            {
                value = values[1];
            }
            else
            {
                value = values[0];
            }
            return value == "1";
        }
        /// <summary>
        /// Writes under TrustDevices and always saves; the change event fires only when requested.
        /// </summary>
        public void SetTrustCastDevice(string deviceId, string value, bool allowPropertyChanged = false)
        {
            Write("TrustDevices", deviceId, value, allowPropertyChanged, true);
        }
        /// <summary>
        /// Changes the name of the trust cast device.
        /// </summary>
        /// <param name="deviceId">Device identifier.</param>
        /// <param name="name">Name.</param>
        public void ChangeTrustCastDeviceName(string deviceId, string name)
        {
            // Removes and then re-adds the entry so it is stored as "name^1"; the trusted flag
            // becomes 1 whatever it was before.
            RemoveTrustDevice(deviceId);

            SetTrustCastDevice(deviceId, name + "^1");
        }
        /// <summary>
        /// Rebuilds the section without the device's key; nothing is saved and no event is raised.
        /// </summary>
        public void RemoveTrustDevice(string deviceId)
        {
            var configDict = this.configDictionary;
            var keyStr = new NSString("TrustDevices");
            if (configDict.ContainsKey(keyStr))
            {
                var sections = configDict.ValueForKey(keyStr) as NSMutableDictionary;

                var newDict = new NSMutableDictionary();

                foreach (var item in sections)
                {
                    if (!item.Key.ToString().Compare(deviceId))
                    {
                        newDict.Add(item.Key, item.Value);
                    }
                }
                // The old section is removed, and the filtered copy is added under the same key.
                configDict.Remove(keyStr);
                configDict.Add(keyStr, newDict);
            }
        }
        /// <summary>
        /// Returns the section object held in the settings dictionary, so changes made through it
        /// land there; it returns null when there is no TrustDevices entry.
        /// </summary>
        public NSMutableDictionary TrustDevices
        {
            get
            {
                var configDict = this.configDictionary;
                var keyStr = new NSString("TrustDevices");
                if (configDict.ContainsKey(keyStr))
                {
                    var value = configDict.ValueForKey(keyStr);
                    return value as NSMutableDictionary;
                }
                keyStr.Dispose();
                return null;
            }
        }
        /// <summary>
        /// Hotkeys live in the "HotKeys" section, one string per action name.
        /// </summary>
        public bool ExistsHotKeys(string key)
        {
            return this.Exists("HotKeys", key);
        }
        /// <summary>
        /// Raises the change event but does not save.
        /// </summary>
        public void SetHotKeys(string key, string value)
        {
            this.Write("HotKeys", key, value, true, false);
        }
        public string GetHotKeys(string key)
        {
            return this.Read("HotKeys", key);
        }
        /// <summary>
        /// Gets the Back HotKey Key
        /// </summary>
        public string BackHotKey
        {
            // Returns an empty string when the action has no stored hotkey, as do the other hotkey
            // properties below.
            get
            {
                return GetHotKeys("Back");
            }
        }
        /// <summary>
        /// Gets the Home HotKey Key
        /// </summary>
        /// <value><c>HomeHotKey</c></value>
        public string HomeHotKey
        {
            get
            {
                return GetHotKeys("Home");
            }
        }
        /// <summary>
        /// Gets the Recent HotKey Key
        /// </summary>
        /// <value><c>RecentHotKey</c></value>
        public string RecentHotKey
        {
            get
            {
                return GetHotKeys("Recent");
            }
        }
        /// <summary>
        /// Gets the Notice HotKey Key
        /// </summary>
        public string NoticeHotKey
        {
            get
            {
                return GetHotKeys("Notice");

            }
        }
        /// <summary>
        /// Gets the Control Center HotKey Key
        /// </summary>
        public string ControlCenterHotKey
        {
            get
            {
                return GetHotKeys("ControlCenter");
            }
        }
        /// <summary>
        /// Gets the Unlock Mouse HotKey Key
        /// </summary>
        /// <value><c>UnlockMouseHotKey</c></value>
        public string UnlockMouseHotKey
        {
            get
            {
                return GetHotKeys("UnlockMouse");
            }
        }

        /// <summary>
        /// Gets the Unlock Scroll UP HotKey Key
        /// </summary>
        /// <value>ScrollUpHotKey</value>
        public string ScrollUpHotKey
        {
            get
            {
                return GetHotKeys("ScrollUp");
            }
        }
        /// <summary>
        /// Gets the Unlock Scroll Down HotKey Key
        /// </summary>
        /// <value>ScrollDownHotKey</value>
        public string ScrollDownHotKey
        {
            get
            {
                return GetHotKeys("ScrollDown");
            }
        }

        int _NormalMouseDirection = -1;
        /// <summary>
        /// 是否手动设置鼠标方向
        /// </summary>
        /// <value><c>true</c> if normal mouse direction; otherwise, <c>false</c>.</value>
        public bool NormalMouseDirection
        {
            get
            {
                // Reads storage again after SetValue marked the key; defaults to 1. The setter
                // writes without saving.
                if (_NormalMouseDirection == -1 || existsChanged(nameof(NormalMouseDirection)))
                {
                    _NormalMouseDirection = Read<int>(() => { return Read($"{nameof(NormalMouseDirection)}"); }, 1);
                }
                return _NormalMouseDirection == 1;
            }
            set
            {
                var v = value ? 1 : 0;
                if (_NormalMouseDirection != v)
                {
                    _NormalMouseDirection = v;
                    Write($"{nameof(NormalMouseDirection)}", v.ToString(), false);

                }
            }
        }

        /// <summary>
        /// Keys written through SetValue whose cached getters must read storage again; each mark is
        /// consumed by the first getter that checks it.
        /// </summary>
        List<string> _changedKey = new List<string>();
        /// <summary>
        /// Returns whether the key was marked and removes the mark in the same call, so only one
        /// read sees it.
        /// </summary>
        bool existsChanged(string key)
        {
            bool retValue = _changedKey.Contains(key);
            if (retValue)
            {
                removeChanged(key);
            }
            return retValue;
        }
        /// <summary>
        /// Removes every mark equal to the key under the Compare extension.
        /// </summary>
        void removeChanged(string key)
        {
            _changedKey.RemoveAll(aa => aa.Compare(key));
        }
        int _isMouseClick = -1;
        public bool MouseModeClick
        {
            get
            {
                // Defaults to click mode (1). The setter raises PropertyChanged but does not save.
                if (_isMouseClick == -1 || existsChanged("MouseModeClick"))  //use Read(),first read config data
                {
                    _isMouseClick = Read<int>(() => { return Read("MouseModeClick"); }, 1);
                }
                return _isMouseClick == 1;
            }
            set
            {
                var v = value ? 1 : 0;
                if (_isMouseClick != v)
                {
                    _isMouseClick = v;
                    Write("MouseModeClick", v.ToString(), false, true);
                }
            }
        }
        /// <summary>
        /// 竖屏锁定，写入config是竖屏解锁
        /// </summary>
        /// <value><c>true</c> if portrait lock; otherwise, <c>false</c>.</value>
        int _PortraitLock = -1;
        public bool PortraitLock
        {
            get
            {
                // Defaults to 1 when nothing is stored; the setter writes without saving.
                if (_PortraitLock == -1 || existsChanged(nameof(PortraitLock)))  //use Read(),first read config data
                {
                    _PortraitLock = Read<int>(() => { return Read(nameof(PortraitLock)); }, 1);
                }
                return _PortraitLock == 1;
            }
            set
            {
                var v = value ? 1 : 0;
                if (_PortraitLock != v)
                {
                    _PortraitLock = v;
                    Write(nameof(PortraitLock), v.ToString());

                }
            }
        }
        int _MouseSensity = -1;
        /// <summary>
        /// 1. 鼠标灵敏度
        /// </summary>
        public int MouseSensity
        {
            get
            {
                if (_MouseSensity == -1 || existsChanged(nameof(MouseSensity)))  //use Read(),first read config data
                {
                    // Defaults to 50; the setter writes without saving.
                    _MouseSensity = Read<int>(() => { return Read(nameof(MouseSensity)); }, 50);

                }
                return _MouseSensity;
            }
            set
            {
                if (_MouseSensity != value)
                {
                    _MouseSensity = value;
                    Write(nameof(MouseSensity), value.ToString(), false);

                }
            }
        }

        int _MouseWheelSensity = -1;
        /// <summary>
        /// 1. 鼠标滚轮灵敏度
        /// </summary>
        public int MouseWheelSensity
        {
            get
            {
                if (_MouseWheelSensity == -1 || existsChanged(nameof(MouseWheelSensity)))  //use Read(),first read config data
                {
                    // Defaults to 30; the setter writes without saving.
                    _MouseWheelSensity = Read<int>(() => { return Read(nameof(MouseWheelSensity)); }, 30);

                }
                return _MouseWheelSensity;
            }
            set
            {
                if (_MouseWheelSensity != value)
                {
                    _MouseWheelSensity = value;
                    Write(nameof(MouseWheelSensity), value.ToString(), false);

                }
            }
        }

        int _MouseMoveInterval = -1;
        public int MouseMoveInterval
        {
            get
            {
                if (_MouseMoveInterval == -1 || existsChanged(nameof(MouseMoveInterval)))  //use Read(),first read config data
                {
                    // Defaults to 15; the setter writes without saving.
                    _MouseMoveInterval = Read<int>(() => { return Read(nameof(MouseMoveInterval)); }, 15);
                }
                return _MouseMoveInterval;
            }
            set
            {
                if (_MouseMoveInterval != value)
                {
                    _MouseMoveInterval = value;
                    Write(nameof(MouseMoveInterval), value.ToString());

                }
            }

        }

        public bool AirPlayServerStatus { get; set; }

        /// <summary>
        /// Each read of AirPlay_Raop_Port hands out the next number, so the first read returns 5000
        /// and the next 5001. The counters live in memory only and restart at their initial values
        /// on each launch.
        /// </summary>
        int _raop_port = 5000;
        public int AirPlay_Raop_Port
        {
            get { var value = _raop_port; _raop_port++; return value; }
        }
        int _airplay_port = 7000;
        public int AirPlay_Port
        {
            // The same counter scheme, starting at 7000.
            get { var value = _airplay_port; _airplay_port++; return value; }
        }
        int _mirror_port = 8100;
        public int AirPlay_Mirror_Port
        {
            // The same counter scheme, starting at 8100.
            get { var value = _mirror_port; _mirror_port++; return value; }
        }

        int _autoStartAirPlay = -1;
        public bool AutoStartAirPlay
        {
            get
            {
                if (_autoStartAirPlay == -1)
                {
                    // Defaults to 1 (start automatically); the setter saves.
                    _autoStartAirPlay = Read<int>(() => { return Read(nameof(AutoStartAirPlay)); }, 1);
                }
                return _autoStartAirPlay == 1;
            }
            set
            {
                var v = value ? 1 : 0;
                if (_autoStartAirPlay != v)
                {
                    _autoStartAirPlay = v;
                    Write(nameof(AutoStartAirPlay), v.ToString(), false, false, true);

                }
            }
        }

        /// <summary>
        /// Read from storage every time; a missing entry gives 0.
        /// </summary>
        public int SurveyRounds
        {
            get
            {
                return Read<int>(() => { return Read(nameof(SurveyRounds)); }, 0);
            }
            set
            {
                Write(nameof(SurveyRounds), value.ToString(), false, false, true);
            }
        }

        public int MouseMoveLimitMin
        {
            get
            {
                return Read<int>(() => { return Read(nameof(MouseMoveLimitMin)); }, 0);
            }
            set
            {
                Write(nameof(MouseMoveLimitMin), value.ToString());
            }
        }

        public int MouseMoveLimitMax
        {
            get
            {
                return Read<int>(() => { return Read(nameof(MouseMoveLimitMax)); }, 0);
            }
            set
            {
                Write(nameof(MouseMoveLimitMax), value.ToString());
            }
        }

        public int MouseMaxClearCount
        {
            get
            {
                // A missing entry gives -1, while Default stores 0.
                return Read<int>(() => { return Read(nameof(MouseMaxClearCount)); }, -1);
            }
            set
            {
                Write(nameof(MouseMaxClearCount), value.ToString());
            }
        }

        int _desktopimageQuality = -1;
        public int ImageQualityDesktop
        {
            get
            {
                if (_desktopimageQuality == -1)
                {
                    // Stored under "DesktopImageQuality", built from nameof(ImageQuality), with a
                    // default of 3. The setter raises the event and saves.
                    _desktopimageQuality = Read<int>(() => { return Read($"Desktop{nameof(ImageQuality)}"); }, 3);
                }
                return _desktopimageQuality;
            }
            set
            {
                _desktopimageQuality = value;
                Write($"Desktop{nameof(ImageQuality)}", value.ToString(), false, true, true);
            }

        }
        int _imageFpsDesktop = -1;
        public int ImageFpsDesktop
        {
            get
            {
                if (_imageFpsDesktop == -1)
                {
                    // Defaults to 60; the setter raises the event and saves.
                    _imageFpsDesktop = Read<int>(() => { return Read("ImageFpsDesktop"); }, 60);
                }
                return _imageFpsDesktop;
            }
            set
            {
                _imageFpsDesktop = value;
                Write("ImageFpsDesktop", value.ToString(), false, true, true);
            }

        }

        int _imageQuality = -1;
        public int ImageQuality
        {
            get
            {
                if (_imageQuality == -1)
                {
                    // Defaults to 2; the setter raises the event and saves.
                    _imageQuality = Read<int>(() => { return Read($"{nameof(ImageQuality)}"); }, 2);
                }
                return _imageQuality;
            }
            set
            {
                _imageQuality = value;
                Write($"{nameof(ImageQuality)}", value.ToString(), false, true, true);
            }
        }
        int _imageFrames = -1;
        public int ImagePreset
        {
            get
            {
                if (_imageFrames == -1)
                {
                    // Stored under "ImageFrames" with a default of 1.
                    _imageFrames = Read<int>(() => { return Read("ImageFrames"); }, 1);
                }
                return _imageFrames;
            }
            set
            {
                _imageFrames = value;
                Write("ImageFrames", value.ToString(), false, true, true);
            }
        }

        int _imageQualityAndroid = -1;
        public int ImageQualityAndroid
        {
            get
            {
                if (_imageQualityAndroid == -1)
                {
                    // Stored under "ImageQualityForAndroid" with a default of 2.
                    _imageQualityAndroid = Read<int>(() => { return Read("ImageQualityForAndroid"); }, 2);
                }
                return _imageQualityAndroid;
            }
            set
            {
                _imageQualityAndroid = value;
                Write("ImageQualityForAndroid", value.ToString(), false, true, true);
            }
        }
        int _imageFramesAndroid = -1;
        public int ImageFpsAndroid
        {
            get
            {
                if (_imageFramesAndroid == -1)
                {
                    // Stored under "ImageFramesForAndroid" with a default of 60.
                    _imageFramesAndroid = Read<int>(() => { return Read("ImageFramesForAndroid"); }, 60);
                }
                return _imageFramesAndroid;
            }
            set
            {
                _imageFramesAndroid = value;
                Write("ImageFramesForAndroid", value.ToString(), false, true, true);
            }
        }
        public bool GetAuxiliaryTouchState(string deviceId)
        {
            var value = Read("AuxiliaryTouchState", deviceId);
            // A device with no entry counts as on, so only a stored value other than "1" turns it
            // off.
            return value == "1" || value.IsEmpty();
        }
        public void SetAuxiliaryTouchState(string deviceId, bool value)
        {
            Write("AuxiliaryTouchState", deviceId, value ? "1" : "0", false, false);
            // Written with no event, then saved immediately.
            SaveSetting();
        }
        public bool GetLandscapeLockState(string deviceId)
        {
            var value = Read("LandscapeLockState", deviceId);
            // A device with no entry counts as locked; only a stored value other than "1" clears
            // it.
            return value == "1" || value.IsEmpty();
        }
        public void SetLandscapeLockState(string deviceId, bool value)
        {
            Write("LandscapeLockState", deviceId, value ? "1" : "0", false, false);
            SaveSetting();
        }
        public bool GetTurnoffPointerState(string deviceId)
        {
            var value = Read("TurnoffPointerState", deviceId);
            // A device with no entry counts as on, matching the other per-device flags.
            return value == "1" || value.IsEmpty();
        }
        public void SetTurnoffPointerState(string deviceId, bool value)
        {
            Write("TurnoffPointerState", deviceId, value ? "1" : "0", false, false);
            SaveSetting();
        }
    }
}
