/*
 * Gathers the static helpers of a macOS client for a phone service. It holds fixed identifiers and
 * on-device library paths. It has DES and AES string encryption keyed from built-in keys or from a
 * device's own keys. It builds and sends login and auto-login requests, checks account status and
 * software updates, and opens web pages in the browser. It drives bash and adb through NSTask to
 * list USB Android devices and to start, probe and stop the mirroring servers on a phone. It also
 * renders QR codes. Shared state is limited to an NSObject used to reach the main thread and a
 * Core Image context that is created lazily and reset after each QR image.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Text;
using Newtonsoft.Json.Linq;
using SeldeVia;
using AppKit;
using AVFoundation;
using System.ComponentModel;
using CoreGraphics;
using System.Threading;
using System.Collections.Specialized;
using Serilog;
using SystemConfiguration;
using static GarroVik.NSImage_Extension;
using CoreImage;
using Foundation;

namespace GarroVik
{
    /// <summary>
    /// Every member is static, so the class is used only as a namespace of helpers. The only
    /// mutable state is _objInvoker and the lazily created _ciContext.
    /// </summary>
    public class AirHelper
    {
        /// <summary>
        /// Base name only. GarroVikIconFile adds the ".tiff" extension before resolving the file
        /// through ResourcesHelper.
        /// </summary>
        public static string GarroVikIconFileName
        { get { return "feedback_logo"; } }
        /// <summary>
        /// Uniform type identifier for file URLs on the macOS pasteboard.
        /// </summary>
        public static string DraggingPasteboardKey
        {
            get { return "public.file-url"; }
        }

        public static string CustomPushIdentifier
        { get { return "push_connect_failed"; } }

        /// <summary>
        /// Sent as package_id in both login bodies and passed with -n to the streaming server
        /// started over adb. GetGarroVikVersion also looks up this package in dumpsys.
        /// </summary>
        public static string GarroVikSku
        { get { return "com.sand.garrovikcast"; } }

        /// <summary>
        /// Resolved again on every access, because nothing is cached here.
        /// </summary>
        public static string GarroVikIconFile
        { get { return ResourcesHelper.GetImageFile(GarroVikIconFileName + ".tiff", true); } }
        public static string AddFriendKey
        { get { return "#addFriend#"; } }
        /// <summary>
        /// The numeric value of AirDeviceType.Mac as a decimal string. It is sent as device_type in
        /// the login, status, update and E2EE URL requests.
        /// </summary>
        public static string Device_Type
        { get { return ((int)AirDeviceType.Mac).ToString(); } }

        /// <summary>
        /// StartAirMirrorWithoutRoot starts this fixed path as a second attempt when the library
        /// path found by getLibServerPath doesn't start a running server.
        /// </summary>
        public static string LibvncServerPath
        {
            get { return @"./data/data/com.sand.garrovik/lib/libvncServer.so"; }
        }
        /// <summary>
        /// HasOpenAirMirror searches the device's "ps -e" output for this bare file name on API
        /// level 26 or higher, where the full path is not used.
        /// </summary>
        public static string LibvncServerShortPath
        {
            get { return @"libvncServer.so"; }
        }

        /// <summary>
        /// StartStreamMirrorWithoutRoot uses this as the second path when the path from
        /// getLibServerPath leaves no streaming process running.
        /// </summary>
        public static string LibStreamingServerPath
        {
            get
            {
                return @"/data/data/com.sand.garrovikbiz/lib/libadjServer.so";
            }
        }

        /// <summary>
        /// getLibServerPath appends this name to the app's lib folder, and HasOpenStreamMirror
        /// searches for it in the process list on API level 26 or higher.
        /// </summary>
        public static string LibStreamServerShortPath
        {
            get
            {
                return @"libadjServer.so";
            }
        }
        /// <summary>
        /// 连接有效期
        /// 7 天
        /// </summary>
        public static int Expire
        {
            // 7 * 24 * 60 * 60 = 604800 seconds. GetLoginReq sends this as the string "604800" in
            // the expire field.
            get { return 7 * 24 * 60 * 60; }
        }
        /// <summary>
        /// 邀请好友有效期
        /// </summary>
        public static int FriendExpire
        {
            // Evaluates to the same 604800 seconds as Expire.
            get { return 7 * 24 * 60 * 60; }
        }

        /// <summary>
        /// Splits a code into three groups only when it is exactly nine characters long. For
        /// example, "123456789" becomes "123 456 789" with the default separator, or "123-456-789"
        /// with "-". Any other length comes back unchanged. A null code throws on Length.
        /// </summary>
        public static string FormatShareCode(string shareCode, string splitValue = " ")
        {
            if (shareCode.Length == 9)
            {
                return shareCode.Substring(0, 3) + splitValue + shareCode.Substring(3, 3) + splitValue + shareCode.Substring(6, 3);
            }
            return shareCode;
        }

        /// <summary>
        /// Any exception, including one from a null url, is logged as a warning and swallowed.
        /// Nothing is opened in that case and the caller is not told.
        /// </summary>
        public static void OpenUrl(string url, bool addBasicUrl = false, bool addJtoken = false)
        {
            try
            {
                // A URL that still contains a brace, such as an unfilled {0} placeholder left by
                // string.Format, is logged and not opened.
                if (url.IndexOf('{') >= 0 || url.IndexOf('}') >= 0)
                {
                    Log.Information("url:{0} is invalid", url);
                    return;
                }
                if (addBasicUrl)
                {
                    // addJtoken is passed through to WebHelper, which decides whether the token is
                    // added along with the basic client info.
                    url = WebHelper.Shares.AppendBasicInfoToUrl(url, addJtoken, true);
                }
                var nsUrl = new NSUrl(url);
                if (nsUrl != null)
                {
                    NSWorkspace.SharedWorkspace.OpenUrl(nsUrl);
                }
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "AirHelper.OpenUrl");
            }
        }

        /// <summary>
        /// Returns true only when all of these hold: a default audio capture device exists, an
        /// input can be created from it, and the device either reports an active input source or
        /// has a unique ID containing "AppleUSBAudioEngine". Every other case, including an
        /// exception, returns false.
        /// </summary>
        public static bool CheckMicrophoneState()
        {
            bool isAvailable = false;
            try
            {
                // The using block disposes the device object as soon as the check is done, so no
                // capture handle outlives the call.
                using (var device = AVCaptureDevice.GetDefaultDevice(AVMediaTypes.Audio))
                {
                    if (device != null)
                    {
                        var input = AVCaptureDeviceInput.FromDevice(device);
                        if (input != null)
                        {
                            if (input.Device?.ActiveInputSource != null || (input.Device?.UniqueID.Contains("AppleUSBAudioEngine") ?? false))
                            {
                                isAvailable = true;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "AirHelper.CheckMicrophoneState");
            }
            return isAvailable;
        }

        /// <summary>
        /// Process.Start launches chmod and returns at once without waiting for it, so the mode
        /// change may not have happened yet when this method returns. A failure to start the
        /// process is logged.
        /// </summary>
        public static void ChmodFolder(string fname)
        {
            try
            {
                // -R applies mode 777 to the folder and everything under it. The name is wrapped
                // in single quotes so that paths containing spaces stay one argument.
                Process.Start("chmod", string.Format(" -R 777 '{0}'", fname));
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "Chmod");
            }
        }

        /// <summary>
        /// Same as ChmodFolder but without -R, so only the named path changes. It also doesn't wait
        /// for chmod to finish.
        /// </summary>
        public static void ChmodFile(string fname)
        {
            try
            {
                Process.Start("chmod", string.Format(" 777 '{0}'", fname));
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "Chmod");
            }
        }

        /// <summary>
        /// Builds the key from the first four characters of DeviceID followed by the first four of
        /// LogicKey. For example, "abcd1234" and "wxyz9876" give "abcdwxyz", which is eight UTF-8
        /// bytes when the characters are ASCII, matching the 8-byte key the byte[] overload
        /// expects. Substring throws if either string is shorter than four characters.
        /// </summary>
        public static string EncryptCheckLoginString(string str, AirDevice dev)
        {
            string keystr = string.Format("{0}{1}", dev.DeviceID.Substring(0, 4), dev.LogicKey.Substring(0, 4));
            byte[] keys = Encoding.UTF8.GetBytes(keystr);
            return AirHelper.GetEncryptString(str, keys);
        }

        public static string GetEncryptE2eeForUri(AirDevice dev, string strRealUrl, bool containIPAddress = true)
        {
            if (dev.EnableE2ee)
            {
                var urib = new UriBuilder(strRealUrl);
                var qf = string.Format("{0}{1}", urib.Query.TrimStart('?'), urib.Fragment);
                urib.Query = string.Format("q={0}&device_type={1}", GetE2eeEncryptString(dev, qf), Device_Type);
                urib.Fragment = string.Empty;
                // With containIPAddress false, scheme, host and port are dropped and only the path
                // plus the '?'-prefixed query is returned, for example "/p?q=...&device_type=...".
                strRealUrl = containIPAddress ? urib.ToString() : string.Format("{0}{1}", urib.Path, urib.Query);
            }

            return strRealUrl;
        }

        /// <summary>
        /// When E2EE is on, the value is encrypted with AESHelper using the device's ASKey together
        /// with Common.AES_KEY, then URL-encoded so it can be placed in a query string. With E2EE
        /// off, the value comes back as given.
        /// </summary>
        public static string GetE2eeEncryptString(AirDevice dev, string value)
        {
            string result = value;
            if (dev.EnableE2ee)
            {
                var aes = new AESHelper(dev.ASKey, Common.AES_KEY);
                var encrypted = aes.Encrypto(value);
                result = WebHelper.Shares.UrlEncode(encrypted);
            }
            return result;
        }

        /// <summary>
        /// Uses the UTF-8 bytes of keyvalue as both the DES key and the IV, in CBC mode with PKCS7
        /// padding, and returns the ciphertext as hex. An empty value, or a null result from
        /// EncryptDES, gives an empty string.
        /// </summary>
        public static string GetEncryptString(string value, string keyvalue)
        {
            var strEncrypt = "";
            byte[] bArry = Encoding.UTF8.GetBytes(keyvalue);
            if (value.IsNotEmpty())
            {
                var r = Common.EncryptDES(Encoding.UTF8.GetBytes(value), bArry, bArry, System.Security.Cryptography.CipherMode.CBC, System.Security.Cryptography.PaddingMode.PKCS7);
                if (r != null)
                {
                    strEncrypt = Common.ToHexString(r);
                }
            }
            return strEncrypt;
        }
        /// <summary>
        /// 加密字符串
        /// </summary>
        /// <param name="value">需要加密的字符串</param>
        /// <param name="keys">密钥，需要8字节</param>
        /// <returns>返回加密结果</returns>
        public static string GetEncryptString(string value, byte[] keys = null)
        {
            string strEncrypt = "";
            if (keys == null)
            {
                keys = Encoding.UTF8.GetBytes(Common.GET_USER_INFO_KEY);
            }

            if (value.IsNotEmpty())
            {
                byte[] data = Encoding.UTF8.GetBytes(value);
                byte[] EncryptData = Common.EncryptDES(data, keys, keys, System.Security.Cryptography.CipherMode.CBC, System.Security.Cryptography.PaddingMode.PKCS7);
                if (EncryptData != null)
                {
                    strEncrypt = Common.ToHexString(EncryptData);
                }
            }
            return strEncrypt;
        }

        /// <summary>
        /// 获取用于请求登录接口的POST参数q数据值
        /// </summary>
        /// <param name="json"></param>
        /// <param name="keys"></param>
        /// <returns></returns>
        public static byte[] GetEncryptArrayForParamQ(string json, byte[] keys = null)
        {
            var encode = GetEncryptString(json, keys);
            var nc = new NameValueCollection();
            nc.Add("q", encode);
            return WebEncode.CollectionToBytes(nc);
        }
        /// <summary>
        /// 解密字符串
        /// </summary>
        /// <param name="value">需要解密的字符串</param>
        /// <param name="keyvalue">解密密钥</param>
        /// <returns>返回解密后的结果</returns>
        public static string GetDecryptString(string value, string keyvalue)
        {
            var bArry = Encoding.UTF8.GetBytes(keyvalue);
            bool blnDecryptResult = false;
            return GetDecryptString(value, out blnDecryptResult, bArry);
        }

        /// <summary>
        /// Same as the overload above, but with the key taken as bytes. A null key uses the
        /// built-in default set in the main overload.
        /// </summary>
        public static string GetDecryptString(string value, byte[] keys = null)
        {
            bool blnDecryptResult = false;
            return GetDecryptString(value, out blnDecryptResult, keys);
        }

        /// <summary>
        /// Whenever decryption doesn't succeed, the input is returned unchanged, and
        /// blnDecryptResult is the only way to tell the difference. The default key here is read
        /// with Encoding.Default, while the encrypt overload uses UTF-8. The two give the same
        /// bytes only for ASCII keys.
        /// </summary>
        public static string GetDecryptString(string str, out bool blnDecryptResult, byte[] keys = null)
        {
            string strDecrypt = str;
            blnDecryptResult = false;
            if (keys == null)
            {
                keys = Encoding.Default.GetBytes(Common.GET_USER_INFO_KEY);
                blnDecryptResult = false;
            }

            if (!str.IsEmpty())
            {
                try
                {
                    // Tries the given key first. A null result triggers one more attempt with
                    // AirCommon.Get_New_Key as both key and IV. Invalid hex, or a throw from
                    // DecryptDES, lands in the catch block and is logged with the input.
                    var data = Common.DecryptDES(Common.FromHexString(str), keys, keys, System.Security.Cryptography.CipherMode.CBC, System.Security.Cryptography.PaddingMode.PKCS7);
                    if (data == null)
                    {
                        data = Common.DecryptDES(Common.FromHexString(str), AirCommon.Get_New_Key, AirCommon.Get_New_Key, System.Security.Cryptography.CipherMode.CBC, System.Security.Cryptography.PaddingMode.PKCS7);
                    }

                    if (data != null)
                    {
                        strDecrypt = Encoding.UTF8.GetString(data);
                        blnDecryptResult = true;
                    }
                }
                catch (Exception)
                {
                    Log.Warning("GetDecryptString -> Descrypt Failure, str: {0}", str);
                }
            }

            return strDecrypt;
        }

        /// <summary>
        /// Encrypts for one device. If AppVersion is 30200 or higher and EnKey has at least 16
        /// characters, the key is the hex-decoded result of Common.XorDk(Token7bb, EnKey).
        /// Otherwise it is the Encoding.Default bytes of EnKey. For example, AppVersion "30105"
        /// parses to 30105 and takes the EnKey path. An empty str or EnKey, an empty Token7bb, or
        /// an exception returns str as given.
        /// </summary>
        public static string GetEncryptString(string str, AirDevice dev)
        {
            string strDecrypt = str;
            if (!str.IsEmpty() && !dev.EnKey.IsEmpty())
            {
                try
                {
                    byte[] keys = null;
                    if (dev.AppVersion.ToInt32()>= 30200 && dev.EnKey.Length >= 16)
                    {
                        var token = dev.Token7bb;
                        if (token.IsEmpty())
                        {
                            return strDecrypt;
                        }
                        keys = Common.FromHexString(Common.XorDk(token, dev.EnKey));
                    }
                    else
                    {
                        keys = Encoding.Default.GetBytes(dev.EnKey);
                    }

                    strDecrypt = Common.ToHexString(Common.EncryptDES(Encoding.UTF8.GetBytes(str), keys, keys, System.Security.Cryptography.CipherMode.CBC, System.Security.Cryptography.PaddingMode.PKCS7));
                }
                catch (Exception)
                {
                    Log.Warning("GetDecryptString -> Descrypt Failure, str: {0}", str);
                }
            }
            return strDecrypt;
        }

        /// <summary>
        /// Uses the same key choice as GetEncryptString(str, dev), so a value made there decrypts
        /// here as long as the device state is unchanged. There is no second key to try and no
        /// success flag. Any failure returns str as given.
        /// </summary>
        public static string GetDecryptString(string str, AirDevice dev)
        {
            string strDecrypt = str;
            if (!str.IsEmpty() && !dev.EnKey.IsEmpty())
            {
                try
                {
                    byte[] keys = null;
                    if (dev.AppVersion.ToInt32() >= 30200 && dev.EnKey.Length >= 16)
                    {
                        var token = dev.Token7bb;
                        if (token.IsEmpty())
                        {
                            return strDecrypt;
                        }
                        keys = Common.FromHexString(Common.XorDk(token, dev.EnKey));
                    }
                    else
                    {
                        keys = Encoding.Default.GetBytes(dev.EnKey);
                    }

                    var data = Common.DecryptDES(Common.FromHexString(str), keys, keys, System.Security.Cryptography.CipherMode.CBC, System.Security.Cryptography.PaddingMode.PKCS7);
                    if (data != null)
                    {
                        strDecrypt = Encoding.UTF8.GetString(data);
                    }
                }
                catch (Exception)
                {
                    Log.Warning("GetDecryptString -> Descrypt Failure, str: {0}", str);
                }
            }
            return strDecrypt;
        }

        public static string GetNickName(string strMail)
        {
            string strName = string.Empty;
            if (!strMail.IsEmpty())
            {
                int intEnd = strMail.LastIndexOf('@');
                if (intEnd != -1)
                {
                    strName = strMail.Substring(0, intEnd);
                }
            }
            return strName;
        }


        /// <summary>
        /// Posts the body from GetLoginReq to AirSetting.UrlLogin. A reply counts as parsed only
        /// when it is OK and its text contains "code". If none is parsed, one more post follows
        /// after a one-second wait. The codes and message in the result come from the last reply.
        /// Value holds the parsed JSON or null. Code starts at -1, so an exception leaves -1 in
        /// place.
        /// </summary>
        public static ExecuteResult Login(string acct, string pwd)
        {
            ExecuteResult result = ExecuteResult.Empty;
            result.Code = -1;
            try
            {
                ExecuteResult r = ExecuteResult.Empty;
                string strResult = "";
                JsonObject jsonResult = null;
                var bytes = GetLoginReq(acct, pwd);
                r = WebHelper.Shares.PostDataNoChecked(AirSetting.UrlLogin, bytes);
                if (r.IsOk)
                {
                    strResult = r.ToString();
                    if (strResult.Contains("\"code\""))
                    {
                        // Prefers the JSON the web helper already parsed and parses the raw text
                        // only when it has none.
                        jsonResult = r.JsonObject == null ? JsonParser.ParseString(strResult) : r.JsonObject;
                    }
                }
                // The bound i < 1 allows at most one retry. The loop is skipped entirely once the
                // first reply has been parsed.
                for (int i = 0; jsonResult == null && i < 1; i++)
                {
                    Utility.WaitSeconds(1, "Login");
                    r = WebHelper.Shares.PostDataNoChecked(AirSetting.UrlLogin, bytes);
                    if (r.IsOk)
                    {
                        strResult = r.ToString();
                        if (strResult.Contains("\"code\""))
                        {
                            jsonResult = r.JsonObject == null ? JsonParser.ParseString(strResult) : r.JsonObject;
                        }
                        if (r.IsOk)
                        {
                            break;
                        }
                    }
                }
                result.ErrorCode = r.ErrorCode;
                result.Code = r.Code;
                result.Message = r.Message;
                result.Value = jsonResult;
            }
            catch (Exception ex)
            {
                Log.Warning(ex.ToString(), "AirHelper.Login");
            }

            return result;
        }

        /// <summary>
        /// Builds the login JSON, serialises it compactly and DES-encrypts it with
        /// AirCommon.Get_New_Key. The ciphertext is form-encoded as q next to app_ver and the E2EE
        /// public key and its MD5 from AirEncryption.ShareInstance. The server receives the account
        /// fields only inside the encrypted q.
        /// </summary>
        public static byte[] GetLoginReq(string acct, string pwd)
        {
            // uuid is the MAC address, DES-encrypted with AirCommon.RgbKey as both key and IV and
            // written as hex. The plain MAC address is also sent separately as mac and
            // old_unique_id.
            string uuid = Common.ToHexString(Common.EncryptDES(Encoding.UTF8.GetBytes(Common.GetMacAddress()), AirCommon.RgbKey, AirCommon.RgbKey));
            string strData = "";
            JObject json = new JObject();
            json.Add("mail", acct);
            json.Add("pwd", pwd);
            json.Add("pubkey", "1");
            json.Add("device_type", Device_Type);
            json.Add("unique_id", Common.Unique_ID);
            json.Add("lang", AirConfig.Shares.LanguageOfUrl);
            json.Add("local_port", AirFileServer.FILE_SERVER_PORT);
            json.Add("mac", Common.GetMacAddress());
            json.Add("channel", Common.GetChannelID());
            json.Add("local_ip", Common.GetIPAddress());
            json.Add("os_type", "mac");
            json.Add("name", Common.GetComputerName());
            json.Add("app_channel", Common.GetChannelID());
            json.Add("app_version", Common.GetSoftVersion());
            json.Add("uuid", uuid);
            json.Add("package_id", GarroVikSku);
            json.Add("expire", Expire.ToString());
            // mode_type is the integer value of AirFeatureTypeEnum.AirMirror, not its name.
            json.Add("mode_type", (int)AirFeatureTypeEnum.AirMirror);
            json.Add("os_version", Common.GetMacOSVersion());
            json.Add("old_unique_id", Common.GetMacAddress());
            strData = json.ToString(Newtonsoft.Json.Formatting.None);
            strData = AirHelper.GetEncryptString(strData, AirCommon.Get_New_Key);
            NameValueCollection nc = new NameValueCollection();
            nc.Add("q", strData);
            nc.Add("app_ver", Common.GetSoftVersion());
            nc.Add("e2e_enc_pubkey", AirEncryption.ShareInstance.PublicKey);
            nc.Add("e2e_enc_pubkey_hash", AirEncryption.ShareInstance.PublicKeyMd5);
            return WebEncode.CollectionToBytes(nc);
        }
        /// <summary>
        /// Uses the same envelope as GetLoginReq, but authenticates with utoken instead of mail and
        /// pwd. It adds account_id from AirConfig, sends the plain MAC address as uuid, puts the OS
        /// version in os_type, and has no expire or os_version fields.
        /// </summary>
        private static byte[] getAutoLoginPostData(string token)
        {
            NameValueCollection nc = new NameValueCollection();
            JObject json = new JObject();
            json.Add("utoken", token);
            json.Add("pubkey", "1");
            json.Add("device_type", Device_Type);
            json.Add("unique_id", Common.Unique_ID);
            json.Add("lang", AirConfig.Shares.LanguageOfUrl);
            json.Add("local_port", AirFileServer.FILE_SERVER_PORT);
            json.Add("mac", Common.GetMacAddress());
            json.Add("channel", Common.GetChannelID());
            json.Add("local_ip", Common.GetIPAddress());
            json.Add("os_type", Common.GetMacOSVersion());
            json.Add("name", Common.GetComputerName());
            json.Add("app_channel", Common.GetChannelID());
            json.Add("app_version", Common.GetSoftVersion());
            json.Add("uuid", Common.GetMacAddress());
            json.Add("package_id", GarroVikSku);
            json.Add("account_id", AirConfig.Shares.AccountID);
            json.Add("mode_type", (int)AirFeatureTypeEnum.AirMirror);
            json.Add("old_unique_id", Common.GetMacAddress());
            string strData = "";
            strData = json.ToString(Newtonsoft.Json.Formatting.None);
            strData = AirHelper.GetEncryptString(strData, AirCommon.Get_New_Key);
            nc.Add("q", strData);
            nc.Add("app_ver", Common.GetSoftVersion());
            nc.Add("e2e_enc_pubkey", AirEncryption.ShareInstance.PublicKey);
            nc.Add("e2e_enc_pubkey_hash", AirEncryption.ShareInstance.PublicKeyMd5);
            return WebEncode.CollectionToBytes(nc);
        }
        /// <summary>
        /// Posts the token login. On the AuthCheck, JTokenInvalid or ClientJTokenInvalid codes, it
        /// refreshes the jtoken through AirSocket and rebuilds the body with the new MainToken. If
        /// the refresh fails, no retries follow. The body is built from token alone; acct is not
        /// part of it. An exception stores its text in Message and keeps Code at 0.
        /// </summary>
        public static ExecuteResult AutoLogin(string acct, string token)
        {
            ExecuteResult result = ExecuteResult.Empty;
            result.Code = 0;
            Log.Information("login log: start auto login: {0}", DateTimeHelper.CurrentUnixMilliseconds);
            try
            {
                ExecuteResult r = ExecuteResult.Empty;

                var data = getAutoLoginPostData(token);
                string strResult = "";
                JsonObject jsonResult = null;
                bool refreshFailed = false;
                r = WebHelper.Shares.PostDataNoChecked(AirSetting.UrlLogin, data);
                if (r.IsOk)
                {
                    strResult = r.ToString();
                    if (strResult.Contains("\"code\""))
                    {
                        jsonResult = r.JsonObject == null ? JsonParser.ParseString(strResult) : r.JsonObject;
                    }
                }
                else if (r.Code == (int)CodeType.AuthCheck || r.Code == (int)CodeType.JTokenInvalid || r.Code == (int)CodeType.ClientJTokenInvalid)
                {
                    // A successful refresh means the retries below post with
                    // AirConfig.Shares.MainToken.Token instead of the token passed in.
                    if (AirSocket.Shares.RefreshJToken(false))
                    {
                        data = getAutoLoginPostData(AirConfig.Shares.MainToken.Token);
                    }
                    else
                    {
                        Log.Warning("Refresh jtoken fail", "AutoLogin");
                        refreshFailed = true;
                    }
                }
                if (!refreshFailed && (r.Code != (int)CodeType.Connecting || r.Code != (int)CodeType.ConnectingUrl))
                {
                    // Retries up to three times, 0.1 seconds apart, while the last reply failed or
                    // produced no JSON.
                    for (int i = 0; (!r.IsOk || jsonResult == null) && i < 3; i++)
                    {
                        // A Connecting or ConnectingUrl code stops the retries at once, so that
                        // code is what the caller receives.
                        if (r.Code == (int)CodeType.Connecting || r.Code == (int)CodeType.ConnectingUrl)
                        {
                            break;
                        }
                        Utility.WaitSeconds(0.1, "AutoLogin");
                        r = WebHelper.Shares.PostDataNoChecked(AirSetting.UrlLogin, data);
                        if (r.IsOk)
                        {
                            strResult = r.ToString();
                            if (strResult.Contains("\"code\""))
                            {
                                jsonResult = r.JsonObject == null ? JsonParser.ParseString(strResult) : r.JsonObject;
                            }
                            // Any OK reply ends the loop, even one without "code", in which case
                            // Value stays null.
                            if (r.IsOk)
                            {
                                break;
                            }
                        }
                    }
                }
                result.Code = r.Code;
                result.Message = r.Message;
                result.Value = jsonResult;
                Log.Information("login log: end auto login: {0},code: {1}", DateTimeHelper.CurrentUnixMilliseconds, result.Code);
            }
            catch (Exception ex)
            {
                result.Message = ex.ToString();
            }

            return result;
        }

        /// <summary>
        /// GETs AirSetting.UrlDataLB with the URL-encoded deviceID and parses the body only when
        /// Code is 1. If nothing was parsed, it returns an error object with GetDataAddress 0 plus
        /// ErrorCode and ErrorText from the last result, so a failure still yields an object rather
        /// than null.
        /// </summary>
        public static JsonObject GetLBDataAddress(string deviceID)
        {
            JsonObject jsonData = null;
            ExecuteResult err = null;
            try
            {
                var url = string.Format(AirSetting.UrlDataLB, WebHelper.Shares.UrlEncode(deviceID));
                err = WebHelper.Shares.GetString(url);
                if (err.Code == 1)
                {
                    string str = err.ToString();
                    if (!str.IsEmpty())
                    {
                        jsonData = JsonParser.ParseString(str);
                    }
                }
                else
                {
                    Log.Information("GetDataAddress -> Code={0}, Message={1}", err.ReturnCode, err.Message);
                }
            }
            catch (ThreadAbortException)
            {
            }
            catch (Exception ex)
            {
                // The exception becomes a LocalError result, which lets the error object below
                // carry its text.
                err = new ExecuteResult((int)AirErrorCode.LocalError, ex.ToString());
                Log.Warning(ex, "AirHelper.GetDataAddress");
            }
            if (jsonData == null)
            {
                JsonObject error = new JsonObject();
                error.Add("GetDataAddress", 0);
                error.Add("ErrorCode", err.ReturnCode);
                error.Add("ErrorText", err.Message);
                jsonData = error;
            }
            return jsonData;
        }
        /// <summary>
        /// Works like GetLBDataAddress, but with both deviceID and imsi URL-encoded into
        /// AirSetting.UrlBitDataLB. Failures return null rather than an error object.
        /// </summary>
        public static JsonObject GetBitDataAddress(string deviceID, string imsi)
        {
            JsonObject jsonData = null;
            try
            {
                var url = string.Format(AirSetting.UrlBitDataLB, WebHelper.Shares.UrlEncode(deviceID), WebHelper.Shares.UrlEncode(imsi));
                var r = WebHelper.Shares.GetString(url);
                if (r.Code == 1)
                {
                    string str = r.ToString();
                    if (!str.IsEmpty())
                    {
                        jsonData = JsonParser.ParseString(str);
                    }
                    else
                        Log.Information("GetBitDataAddress result is empty");
                }
                else
                {
                    Log.Information("GetBitDataAddress -> Code={0},Message={1}", r.ReturnCode, r.Message);
                }
            }
            catch (ThreadAbortException)
            {
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "AirHelper.GetBitDataAddress");
            }
            return jsonData;
        }
        /// <summary>
        /// Debug builds use the "t-" prefix and release builds the "p-" prefix. For example, id
        /// "42" in a release build gives "p-713-42".
        /// </summary>
        public static string GetPCPushKey(string id)
        {
            if (Common.IsDebug)
                return "t-713-" + id;
            else
                return "p-713-" + id;
        }

        /// <summary>
        /// Uses the same t/p prefix as GetPCPushKey, with 100 in the middle for Android and 400
        /// otherwise. For example, a release build with isAndroid true and id "abc" gives
        /// "p-100-abc".
        /// </summary>
        public static string GetPhonePushKey(string strDeviceId, bool isAndroid)
        {
            return string.Format("{0}-{1}-{2}", Common.IsDebug ? "t" : "p", isAndroid ? 100 : 400, strDeviceId);
        }

        /// <summary>
        /// A plain NSObject whose only role here is to reach InvokeOnMainThread, so that
        /// DownloadPersonImage validates image files on the main thread.
        /// </summary>
        private static NSObject _objInvoker = new NSObject();
        /// <summary>
        /// 下载个人头像
        /// </summary>
        /// <param name="user"></param>
        /// <param name="dictAvatar"></param>
        public static void DownloadPersonImage(AirUser user, JsonObject dictAvatar)
        {
            if (dictAvatar != null)
            {
                string strAvatarUrl = "";
                string strLastUpDate = "";
                if (dictAvatar.ContainsKey("url"))
                {
                    strAvatarUrl = dictAvatar.GetString("url");
                }
                if (dictAvatar.ContainsKey("last_updated"))
                {
                    strLastUpDate = dictAvatar.GetString("last_updated");
                }
                else
                {
                    strLastUpDate = DateTime.Now.ToString("yyyyMMddHHmmss");
                }
                int intRetryCount = 0;
                string strImageFile = "";
                if (strAvatarUrl.IsNotEmpty())
                {
                    string strTempFile = Folder.PersonImageCacheFolder + strLastUpDate + '_' + Path.GetFileName(strAvatarUrl);
                    if (File.Exists(strTempFile))
                    {
                        // InvokeOnMainThread waits for the block to finish, so strImageFile is
                        // already set when it is tested just below.
                        _objInvoker.InvokeOnMainThread(() =>
                        {
                            if (strTempFile.IsValidImageFile())
                            {
                                strImageFile = strTempFile;
                            }
                        });
                    }

                    if (strImageFile.IsEmpty())
                    {
                        do
                        {
                            // A fresh 32-hex-digit GUID query makes each attempt a distinct URL,
                            // so a cached copy of an old image isn't returned.
                            string strRealUrl = strAvatarUrl + "?" + Guid.NewGuid().ToString("N");
                            // The download runs synchronously into the cache path. A missing file,
                            // or one that fails image validation, counts as a failed attempt, and
                            // there are three attempts in total.
                            WebHelper.Shares.DownloadFileForSync(strRealUrl, strTempFile);
                            if (File.Exists(strTempFile))
                            {
                                _objInvoker.InvokeOnMainThread(() =>
                                {
                                    if (strTempFile.IsValidImageFile())
                                    {
                                        strImageFile = strTempFile;
                                    }
                                });
                            }
                            if (strImageFile.IsNotEmpty())
                            {
                                break;
                            }
                            intRetryCount++;
                        }
                        while (intRetryCount < 3);
                    }
                }
                user.PersonImageFile = strImageFile;
                AirSocket.Shares.OnCallBack(AirMsgType.RefreshUserInfo, "downloadPersonImage");
            }
        }

        /// <summary>
        /// An empty account ID returns at once. Otherwise CheckUserStatus runs on a thread that
        /// ThreadManager starts under the name "checkStatus", and this method returns without
        /// waiting for it.
        /// </summary>
        public static void CheckUserInfo(string accountId, string fromModule)
        {
            if (accountId.IsEmpty())
            {
                return;
            }
            var th = new System.Threading.ThreadStart(() =>
            {
                CheckUserStatus(accountId, fromModule);
            });
            ThreadManager.Shares.Start("checkStatus", th);
        }
        /// <summary>
        /// Encrypts account_id and device_type with Common.Get_Persion_Key into the UrlCastStatus
        /// query. The reply is applied only when it is OK, parses, the socket is valid and "data"
        /// exists. Missing fields default to not VIP, 0 days, not recurring and the current feature
        /// type. RefreshUserInfo is raised only when one of those four values changed.
        /// </summary>
        public static void CheckUserStatus(string accountId, string fromModule)
        {
            Log.Debug("CheckUserStatus->{0}", fromModule);

            var json = new JObject();
            json.Add("account_id", accountId);
            json.Add("device_type", Device_Type);
            string q = GetEncryptString(json.ToString(Newtonsoft.Json.Formatting.None), Common.Get_Persion_Key);
            string url = string.Format(AirSetting.UrlCastStatus, q);
            var r = WebHelper.Shares.GetString(url);
            if (r.IsOk)
            {
                var s = AirSocket.Shares;
                JsonObject jo = r.JsonObject == null ? JsonParser.ParseString(r.ToString()) : r.JsonObject;
                if (jo != null && s.IsValid())
                {
                    JsonObject dataO = jo.GetObject("data");
                    if (dataO != null)
                    {
                        bool isVip = false;
                        if (dataO.ContainsKey("is_vip"))
                        {
                            isVip = dataO.GetInt("is_vip") > 0 ;
                        }

                        int leftDay = 0;
                        if (dataO.ContainsKey("left_day"))
                        {
                            leftDay = dataO.GetInt("left_day");
                        }
                        bool isRecurring = false;
                        if (dataO.ContainsKey("is_recurring"))
                        {
                            isRecurring = dataO.GetInt("is_recurring") == 1;
                        }
                        if (dataO.ContainsKey("is_had_trial"))
                        {
                            // is_had_trial is written right away, outside the change test below,
                            // so a change to it alone raises no callback.
                            s.User.HasGetTrial = dataO.GetInt("is_had_trial") == 1;
                        }

                        var ftOld = s.User.FeatureType;
                        if (dataO.ContainsKey("cast_feature_type"))
                        {
                            var cfType = (CastFeatureTypeEnum)dataO.GetInt("cast_feature_type");
                            ftOld = cfType;
                        }

                        if (dataO.ContainsKey("vip_endtime"))
                        {
                            long vipExpire = dataO.GetLong("vip_endtime");
                            if (vipExpire > 0)
                            {
                                s.User.Vip_EndTime = DateTimeHelper.FromSeconds(vipExpire);
                            }
                        }
                        // A VIP with no days left is shown as one day. For example, is_vip 1 with
                        // left_day 0 stores Left_Day 1.
                        if (isVip && leftDay <= 0)
                        {
                            leftDay = 1;
                        }

                        // A negative left_day never counts as a change on its own. It is still
                        // written, though, when another field differs.
                        if (s.User.IsVip != isVip || ((s.User.Left_Day != leftDay && leftDay >= 0) || s.User.IsRecurring != isRecurring || s.User.FeatureType != ftOld))
                        {
                            s.User.IsVip = isVip;
                            s.User.Left_Day = leftDay;
                            s.User.IsRecurring = isRecurring;
                            s.User.FeatureType = ftOld;
                            if (isVip)
                            {
                                // Being VIP also marks the trial as taken, whatever is_had_trial
                                // said.
                                s.User.HasGetTrial = true;
                            }
                            s.OnCallBack(AirMsgType.RefreshUserInfo, "CheckUserStatus");
                        }
                    }
                }
            }
        }

        /// <summary>
        /// While the app is on a full-screen space, this only records the skipped check in
        /// CheckSoftUpdateWhenExitFullScreenAppSpace and returns; action is not run in that case.
        /// Otherwise the request runs on a BackgroundWorker thread, and doSoftUpdate handles the
        /// result in RunWorkerCompleted.
        /// </summary>
        public static void CheckSoftUpdate(bool showPrompt, string upgradeUrl, bool isForceCheck, bool allowsForceUpdate = false, Action action = null, string fromModule = "")
        {
            Log.Information("CheckSoftUpdate->{0}", fromModule);

            AirConfig.Shares.CheckSoftUpdateWhenExitFullScreenAppSpace = AirConfig.Shares.IsOnFullScreenAppSpace;
            if (AirConfig.Shares.CheckSoftUpdateWhenExitFullScreenAppSpace)
            {
                return;
            }
            var ver = Common.GetSoftVersion();
            var innerVer = Common.GetVersionNumber();
            BackgroundWorker bw = new BackgroundWorker();
            bw.DoWork += (object sender, DoWorkEventArgs e) =>
            {
                try
                {
                    // upgradeUrl replaces AirSetting.UrlCheckUpgrade when given. The template
                    // receives six values in this order: version, device type, encoded channel,
                    // inner version, beta flag as 1 or 0, and language.
                    var strUrl = string.Format(upgradeUrl ?? AirSetting.UrlCheckUpgrade, ver, Device_Type, WebHelper.Shares.UrlEncode(Common.GetChannelID()), innerVer, Common.IsBeta ? 1 : 0, AirConfig.Shares.LanguageOfUrl);
                    // If this throws, Result stays null, and doSoftUpdate then only runs action.
                    e.Result = WebHelper.Shares.GetString(strUrl);
                }
                catch (Exception ex)
                {
                    Log.Warning(ex, "CheckSoftUpdate");
                }
            };
            bw.RunWorkerCompleted += (object sender, RunWorkerCompletedEventArgs e) =>
            {
                doSoftUpdate(e, showPrompt, ver, isForceCheck, allowsForceUpdate, action);
            };
            bw.RunWorkerAsync();
        }

        /// <summary>
        /// Only code 1 with a data object leads to the update window. Any other code means the app
        /// is current: an alert is shown if showPrompt is set, and the update cache folder is
        /// deleted. action runs in the finally block on every path, including the early returns
        /// below.
        /// </summary>
        private static void doSoftUpdate(RunWorkerCompletedEventArgs e, bool showPrompt, string ver, bool isForceCheck, bool allowsForceUpdate, Action action = null)
        {
            try
            {
                if (e.Result != null)
                {
                    ExecuteResult er = e.Result as ExecuteResult;
                    if (er.NoError)
                    {
                        JsonObject jo = JsonParser.ParseString(er.ToString());
                        if (jo != null && jo.ContainsKey("code"))
                        {
                            if (jo.GetInt("code") == 1)
                            {
                                JsonObject jsonO = jo.GetObject("data");
                                if (jsonO != null)
                                {
                                    var args = new AirSoftUpdateArgs
                                    {
                                        CurrentVersion = ver,
                                        NewVersion = jsonO.GetString("app_ver"),
                                        InnerVersion = jsonO.GetInt("inner_ver"),
                                        CanIgnore = jsonO.GetBool("can_ignore"),
                                        IsForce = jsonO.GetBool("force_update"),
                                        HashCode = jsonO.GetString("md5"),
                                        FileDownloadUrl = jsonO.GetString("url_download"),
                                        UpdateLogUrl = jsonO.GetString("url_updatelog"),
                                        NavigateUrl = jsonO.GetString("url_navigate")
                                    };
                                    // When the caller doesn't allow forced updates, a forced reply
                                    // is handled as an optional update.
                                    if (!allowsForceUpdate)
                                    {
                                        args.IsForce = false;
                                    }

                                    // A version the user chose to ignore is skipped only when the
                                    // check isn't forced, the update isn't forced and the update
                                    // can be ignored. For example, IgnoreVersion 120 with
                                    // inner_ver 120 and can_ignore true returns silently.
                                    if (!isForceCheck && !args.IsForce && args.CanIgnore && AirConfig.Shares.IgnoreVersion == args.InnerVersion)
                                    {
                                        Log.Debug("isForceCheck:{0},args.IsForce:{1},args.CanIgnore:{2},AirConfig.ShareInstance.IgnoreVersion:{3},args.InnerVersion:{4}", isForceCheck, args.IsForce, args.CanIgnore, AirConfig.Shares.IgnoreVersion, args.InnerVersion);
                                        return;
                                    }
                                    var u = AppDelegate.Shares.UpdateSoftController;
                                    // If an update window is already visible, no second one is
                                    // created.
                                    if (u != null && u.Window.IsVisible)
                                    {
                                        //窗口已经显示
                                        return;
                                    }
                                    // A new controller replaces the old one each time. Its window
                                    // floats above normal windows, and the app is brought to the
                                    // front.
                                    AppDelegate.Shares.UpdateSoftController = new UpdateSoftController(args);
                                    AppDelegate.Shares.UpdateSoftController.Window.Level = NSWindowLevel.Floating;
                                    NSApplication.SharedApplication.ActivateIgnoringOtherApps(true);
                                    if (args.IsForce)
                                    {
                                        AirSocket.Shares.IsForceUpdate = true;
                                        AirSocket.Shares.OnCallBack(AirMsgType.ForceUpdate);
                                        // For a forced update, AirSocket is flagged and told, and
                                        // the window runs in an application modal session, which
                                        // blocks the app's other windows. The session is kept on
                                        // the controller.
                                        AppDelegate.Shares.UpdateSoftController.ModalSession = NSApplication.SharedApplication.BeginModalSession(AppDelegate.Shares.UpdateSoftController.Window);
                                    }
                                    else
                                    {
                                        AppDelegate.Shares.UpdateSoftController.ShowWindow(null);
                                    }
                                }
                            }
                            else
                            {
                                if (showPrompt)
                                {
                                    var strCurrVer = LocalizationExtensions.LocalString("Main_LatestVersion");
                                    // Substitutes Common.App_Name for "GarroVik" in the localized
                                    // text unless the text already contains the full "GarroVik
                                    // Cast" name.
                                    if (!strCurrVer.Contains("GarroVik Cast"))
                                    {
                                        strCurrVer = strCurrVer.Replace("GarroVik", Common.App_Name);
                                    }
                                    AirAlert alert = new AirAlert(Common.App_Name, ResourcesHelper.GetString("Common_OK"), strCurrVer);
                                    alert.Alert.ShowWindow(null);
                                }
                                FileHelper.DeleteUpdateCacheFolder();//删除缓存更新目录
                            }
                        }
                    }
                    else
                    {
                        Log.Information("CheckSoftUpdate->Code={0},Message={1}", er.ReturnCode, er.Message);
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "CheckSoftUpdate");
            }
            finally
            {
                if (action != null)
                {
                    action();
                }
            }
        }
        /// <summary>
        /// 打开桌面上的dialog页面
        /// </summary>
        /// <param name="fromType"></param>
        public static void GoWebGetTrial(AirPayFromType fromType, int trialType)
        {
            BackgroundWorker bw = new BackgroundWorker();
            bw.DoWork += (object sender, DoWorkEventArgs e) =>
            {
                try
                {
                    string url = "";
                    url = AirSetting.UrlGarroVikCastPremium;

                    e.Result = string.Format(url, AirConfig.Shares.FilterLanguageName, WebHelper.Shares.GetBasicInfoOfUrl(), AirSocket.Shares.GetToken(), (int)fromType, Common.Unique_ID, trialType);
                }
                catch
                {
                }
            };
            bw.RunWorkerCompleted += (object sender, RunWorkerCompletedEventArgs e) =>
            {
                try
                {
                    OpenUrl((string)e.Result, true, false);
                }
                catch
                {
                }
            };
            bw.RunWorkerAsync();
        }
        /// <summary>
        /// Opens the Microphone section of the Security &amp; Privacy pane through the system
        /// preferences URL scheme. The two methods below do the same for screen recording and the
        /// camera.
        /// </summary>
        public static void OpenPrivacy_Microphone()
        {
            OpenUrl("x-apple.systempreferences:com.apple.preference.security?Privacy_Microphone");
        }

        public static void OpenPrivacy_ScreenCapture()
        {
            OpenUrl("x-apple.systempreferences:com.apple.preference.security?Privacy_ScreenCapture");
        }

        public static void OpenPrivacy_Camera()
        {
            OpenUrl("x-apple.systempreferences:com.apple.preference.security?Privacy_Camera");
        }

        /// <summary>
        /// 高对比去投屏首页
        /// </summary>
        public static void GotoCastSummary()
        {
            BackgroundWorker bw = new BackgroundWorker();
            bw.DoWork += (object sender, DoWorkEventArgs e) =>
            {
                try
                {
                    e.Result = string.Format(AirSetting.UrlCastSummary, AirConfig.Shares.FilterLanguageName, WebHelper.Shares.GetBasicInfoOfUrl(), AirSocket.Shares.GetToken());
                }
                catch
                {
                }
            };
            bw.RunWorkerCompleted += (object sender, RunWorkerCompletedEventArgs e) =>
            {
                try
                {
                    OpenUrl((string)e.Result, true, false);
                }
                catch
                {
                }
            };
            bw.RunWorkerAsync();
        }

        /// <summary>
        /// Uses the same pattern with four format values, the last being type as an int.
        /// </summary>
        public static void GoGarroVikPremium(AirPayFromType type)
        {
            BackgroundWorker bw = new BackgroundWorker();
            bw.DoWork += (object sender, DoWorkEventArgs e) =>
            {
                try
                {
                    string url = "";
                    url = AirSetting.UrlGarroVikPremium;

                    e.Result = string.Format(url, AirConfig.Shares.FilterLanguageName, WebHelper.Shares.GetBasicInfoOfUrl(), AirSocket.Shares.GetToken(), (int)type);
                }
                catch
                {
                }
            };
            bw.RunWorkerCompleted += (object sender, RunWorkerCompletedEventArgs e) =>
            {
                try
                {
                    OpenUrl((string)e.Result, true, false);
                }
                catch
                {
                }
            };
            bw.RunWorkerAsync();
        }

        /// <summary>
        /// An empty account ID returns at once. The token is read, and the page opened, on a thread
        /// named "openUrl".
        /// </summary>
        public static void CancelCurringPay(string accountId)
        {
            if (accountId.IsEmpty())
            {
                return;
            }
            var th = new System.Threading.ThreadStart(() =>
            {
                var url = AirSetting.UrlCancelCurringPay;
                var token = AirSocket.Shares.GetToken();
                OpenUrl(string.Format(url, AirConfig.Shares.FilterLanguageName, accountId, token), true, false);
            });
            ThreadManager.Shares.Start("openUrl", th);
        }

        #region 系统信息
        /// <summary>
        /// 获取USB设备
        /// </summary>
        /// <returns></returns>
        public static string GetOSSystem_Profiler(out string deviceNames)
        {
            string sn = "";
            deviceNames = "";
            try
            {
                var comm = " system_profiler SPUSBDataType ";
                string txt = DoTaskAndReturn("/bin/bash", "-c", comm);
                // Removes the top "USB:" heading, then marks each heading line followed by a blank
                // line with [###], which is how getSerialNumber separates a device name from its
                // properties.
                txt = txt.Replace("USB:\n\n", "");
                txt = txt.Replace(":\n\n", "[###]");
                while (true)
                {
                    if (txt.IsEmpty())
                    {
                        break;
                    }
                    // Blocks are separated by blank lines. Each item keeps one trailing newline
                    // and loses all its spaces, so "Serial Number: X" becomes "SerialNumber:X" and
                    // matches the keys getSerialNumber searches for.
                    int index = txt.IndexOf("\n\n", StringComparison.OrdinalIgnoreCase);
                    string item = "";
                    if (index > 0)
                    {
                        item = txt.Substring(0, index + 1).Replace(" ", "");
                        txt = txt.Substring(index + "\n\n".Length);
                    }
                    else
                    {
                        if (txt.IsNotEmpty())
                        {
                            item = txt;
                            txt = "";
                        }
                        else
                            break;
                    }
                    if (item.IsNotEmpty())
                    {
                        string name, tsn, vid;
                        getSerialNumber(item, out name, out tsn, out vid);
                        if (!vid.ContainsEx("0x05e3") && !vid.ContainsEx("AppleInc.") && !vid.ContainsEx("GenesysLogic"))
                        {
                            if (tsn.IsNotEmpty())
                            {
                                if (!name.ContainsEx("Virtual") && !name.ContainsEx("USBStorage"))//过滤 Virtual Ubuntu 16.04.03 LTS USB "USBStorage", 
                                {
                                    // Wrapping both sides in '|' matches whole serials only. For
                                    // example, sn "AB|CD" becomes "|AB|CD|", which does not
                                    // contain "|C|".
                                    if (!string.Format("|{0}|", sn).Contains(string.Format("|{0}|", tsn)))
                                    {
                                        //写入通用厂商id.
                                        index = vid.IndexOf("(", StringComparison.OrdinalIgnoreCase);
                                        if (index >= 0)
                                        {
                                            vid = vid.Substring(0, index);
                                        }
                                        USBDetector.Share.WriteVidToAdbIni(vid);

                                        var adn = GetAndDroidName(tsn);
                                        sn += (sn.IsNotEmpty() ? "|" : "") + tsn;
                                        deviceNames += (deviceNames.IsNotEmpty() ? "|" : "") + (adn.IsEmpty() ? name : adn);
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Warning( ex , "GetOSSystem_Profiler");
            }
            return sn;
        }
        /// <summary>
        /// The name is the text before [###], and each property runs from its key to the next
        /// newline. A block without [###] throws in Substring, which is logged and leaves all
        /// outputs empty. A value with no newline after it also throws, leaving the later outputs
        /// empty.
        /// </summary>
        private static void getSerialNumber(string jsonitem, out string name, out string sn, out string vid)
        {
            name = "";
            sn = "";
            vid = "";
            try
            {
                int index = jsonitem.IndexOf("[###]", StringComparison.OrdinalIgnoreCase);
                name = jsonitem.Substring(0, index);
                jsonitem = jsonitem.Substring(index + "[###]".Length);
                index = jsonitem.IndexOf("\nSerialNumber:", StringComparison.OrdinalIgnoreCase);
                int len;
                if (index >= 0)
                {
                    // Starting two characters after the match skips the key's own leading newline,
                    // so the search finds the newline that ends the value.
                    len = jsonitem.IndexOf("\n", index + 2, StringComparison.OrdinalIgnoreCase);
                    var rl = "\nSerialNumber:".Length;
                    sn = jsonitem.Substring(index + rl, len - index - rl);
                }
                index = jsonitem.IndexOf("\nVendorID:", StringComparison.OrdinalIgnoreCase);
                if (index >= 0)
                {
                    len = jsonitem.IndexOf("\n", index + 2, StringComparison.OrdinalIgnoreCase);
                    var rl = "\nVendorID:".Length;
                    vid = jsonitem.Substring(index + rl, len - index - rl);
                }
            }
            catch (Exception ex)
            {
                Log.Warning( ex , "getSerialNumber");
            }

        }
        #endregion

        #region adb
        /// <summary>
        /// Produces one literal bash word. Each embedded quote becomes '\'' and null becomes ''.
        /// For example, ab'c becomes 'ab'\''c'.
        /// </summary>
        private static string quoteShellArg(string value)
        {
            return "'" + (value ?? "").Replace("'", "'\\''") + "'";
        }

        /// <summary>
        /// Lists third-party packages first (-3). If that output is empty, it lists all packages. A
        /// line counts as a match when the Compare extension matches it against
        /// "package:&lt;apk&gt;" or against apk itself. Each adb call is followed by a half-second
        /// pause.
        /// </summary>
        public static bool AndroidDeviceExistsApp(string apk, string sn)
        {
            bool exitsApp = false;
            var adbPath = ResourcesHelper.GetFile("Script", "adb");
            string script = "";
            string result = "";
            script = string.Format("'{0}' -s {1} shell pm list package -3", adbPath, quoteShellArg(sn));
            result = DoTaskAndReturn("/bin/bash", "-c", script);
            NSThread.SleepFor(0.5);
            if (result.IsEmpty())
            {
                script = string.Format("'{0}' -s {1} shell pm list package", adbPath, quoteShellArg(sn));
                result = DoTaskAndReturn("/bin/bash", "-c", script);
                NSThread.SleepFor(0.5);
            }
            if (result.IsNotEmpty())
            {
                var arr = result.Split('\n');
                if (arr.Length > 0)
                {
                    foreach (var line in arr)
                    {
                        exitsApp = line.Compare(string.Format("package:{0}", apk)) || line.Compare(apk);
                        if (exitsApp)
                        {
                            break;
                        }
                    }
                }
            }
            return exitsApp;
        }
        /// <summary>
        /// Rebuilds the getprop lines into JSON by string replacement. For example,
        /// "[ro.product.brand]: [B]" and "[ro.product.model]: [M]" are joined with ", " and become
        /// {"ro.product.brand":"B","ro.product.model":"M"}. The result is "B M". If parsing fails,
        /// an empty name is returned.
        /// </summary>
        public static string GetAndDroidName(string sn)
        {
            string name = "";
            var adbPath = ResourcesHelper.GetFile("Script", "adb");
            var script = "";
            var result = "";

            script = string.Format("'{0}' -s {1} shell getprop | grep \"ro.product.model\\|ro.product.brand\"", adbPath, quoteShellArg(sn));
            result = DoTaskAndReturn("/bin/bash", "-c", script);
            result = result.TrimEnd("\n".ToCharArray());
            result = result.Replace("\n", ", ");
            result = result.Replace("\r", "");
            result = result.Replace("]: [", "\":\"");
            result = result.Replace("], [", "\",\"");
            result = result.TrimStart('[').TrimEnd(']');
            result = "{\"" + result + "\"}";
            var jsonObj = JsonParser.ParseString(result);
            if (jsonObj != null)
            {
                name = string.Format("{0} {1}", jsonObj.GetString("ro.product.brand"), jsonObj.GetString("ro.product.model"));
            }
            return name;
        }

        /// <summary>
        /// The steps run in this order: stop any streaming server with the bundled script, push
        /// getport to /data/local/tmp and make it executable, ask getport for ports starting at
        /// 20100, then start the streaming library with -p set to the service port. After two
        /// seconds, the process list decides success. If it fails, the same command runs with
        /// LibStreamingServerPath. Empty getport output skips starting altogether.
        /// </summary>
        public static bool StartStreamMirrorWithoutRoot(string sn, string deviceName = "")
        {
            bool isSucc = false;
            try
            {
                //start service.
                int globalPort = 20100;
                int localPort = 20100;
                var adbPath = ResourcesHelper.GetFile("Script", "adb");
                var getportPath = ResourcesHelper.GetFile("Script", "getport");
                var scriptFile = ResourcesHelper.GetFile("Script", "killStreamingMirror.sh");
                var script = "";
                var result = "";
                var android8x = IsAndDroid8x(sn);
                // The script receives the adb path, the serial and "1" or "0" for API level 26 or
                // higher. DoTask doesn't wait for it.
                DoTask("/bin/bash", scriptFile, adbPath, sn, android8x ? "1" : "0");

                script = string.Format("'{0}' -s {1} push \"{2}\" /data/local/tmp", adbPath, quoteShellArg(sn), getportPath);
                DoTask("/bin/bash", "-c", script);
                NSThread.SleepFor(0.5);
                script = string.Format("'{0}' -s {1} shell chmod 755 /data/local/tmp/getport", adbPath, quoteShellArg(sn));
                DoTask("/bin/bash", "-c", script);
                NSThread.SleepFor(0.1);
                script = string.Format("'{0}' -s {1} shell /data/local/tmp/getport -l {2} -s {3}", adbPath, quoteShellArg(sn), localPort, globalPort);
                result = DoTaskAndReturn("/bin/bash", "-c", script);
                if (result.IsNotEmpty())
                {
                    // Keeps the text from the first '{' to the first '}'. The "local port" and
                    // "service port" keys replace the 20100 defaults only when that text parses.
                    int index = result.IndexOf('{');
                    int end = result.IndexOf('}');
                    if (index >= 0 && end > 0)
                    {
                        result = result.Substring(index, end - index + 1);
                        if (result.IsNotEmpty())
                        {
                            JsonObject jsonObj = JsonParser.ParseString(result);
                            if (jsonObj != null)
                            {
                                localPort = jsonObj.GetInt("local port");
                                globalPort = jsonObj.GetInt("service port");
                            }
                        }
                    }

                    var file = getLibServerPath(sn, LibStreamServerShortPath);
                    script = string.Format("'{0}' -s {1} shell {2} -p {3} -n {4}", adbPath, quoteShellArg(sn), file, globalPort, AirHelper.GarroVikSku);
                    DoTask("/bin/bash", "-c", script);
                    Log.Debug("StartStreamMirrorWithoutRoot->{0},sn={1},devicename={2}", script, sn, deviceName);
                    NSThread.SleepFor(2);
                    isSucc = HasOpenStreamMirror(sn);
                    if (!isSucc)
                    {
                        file = LibStreamingServerPath;
                        script = string.Format("'{0}' -s {1} shell {2} -p {3} -n {4}", adbPath, quoteShellArg(sn), file, globalPort, AirHelper.GarroVikSku);
                        DoTask("/bin/bash", "-c", script);
                        NSThread.SleepFor(2);
                        isSucc = HasOpenStreamMirror(sn);
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Warning( ex , "StartAirMirrorWithoutRoot");
            }
            Log.Debug("StartStreamMirrorWithoutRoot->isSucc={0},sn={1},devicename={2}", isSucc, sn, deviceName);
            return isSucc;
        }

        /// <summary>
        /// When both ports are 0, getport supplies them and the app on the phone is told through a
        /// broadcast. Given ports are used as they are, with no broadcast. The library path comes
        /// from getLibServerPath and success is checked right after the start. If that check fails
        /// and the path was not LibvncServerPath, LibvncServerPath is started too, but the returned
        /// value reflects only the first check.
        /// </summary>
        public static bool StartAirMirrorWithoutRoot(string sn, int localPort = 0, int globalPort = 0, string deviceName = "")
        {
            bool isSucc = false;
            try
            {
                //start service.
                int realGlobalPort = 31002;
                int realLocalPort = 32002;
                var adbPath = ResourcesHelper.GetFile("Script", "adb");
                var getportPath = ResourcesHelper.GetFile("Script", "getport");
                var script = "";
                var result = "";
                var doGetPort = false;
                if (localPort == 0 && globalPort == 0)
                {
                    script = string.Format("'{0}' -s {1} push \"{2}\" /data/local/tmp", adbPath, quoteShellArg(sn), getportPath);
                    DoTask("/bin/bash", "-c", script);
                    NSThread.SleepFor(0.5);
                    script = string.Format("'{0}' -s {1} shell chmod 755 /data/local/tmp/getport", adbPath, quoteShellArg(sn));
                    DoTask("/bin/bash", "-c", script);
                    NSThread.SleepFor(0.1);
                    // getport receives realGlobalPort (31002) as -l and realLocalPort (32002) as
                    // -s. Its "local port" value is then stored in realGlobalPort and its "service
                    // port" value in realLocalPort.
                    script = string.Format("'{0}' -s {1} shell /data/local/tmp/getport -l {2} -s {3}", adbPath, quoteShellArg(sn), realGlobalPort, realLocalPort);
                    result = DoTaskAndReturn("/bin/bash", "-c", script);
                    if (result.IsNotEmpty())
                    {
                        int index = result.IndexOf('{');
                        int end = result.IndexOf('}');
                        if (index >= 0 && end > 0)
                        {
                            result = result.Substring(index, end - index + 1);
                            if (result.IsNotEmpty())
                            {
                                JsonObject jsonObj = JsonParser.ParseString(result);
                                if (jsonObj != null)
                                {
                                    realGlobalPort = jsonObj.GetInt("local port");
                                    realLocalPort = jsonObj.GetInt("service port");
                                    doGetPort = true;
                                }
                            }
                        }
                    }
                }
                else
                {
                    // The localPort argument goes into realGlobalPort and globalPort into
                    // realLocalPort. The start command below passes realLocalPort to -p and
                    // realGlobalPort to -l.
                    realGlobalPort = localPort;
                    realLocalPort = globalPort;
                }
                if (doGetPort)
                {
                    // The broadcast carries realLocalPort as globalPort and realGlobalPort as
                    // localPort.
                    script = string.Format("'{0}' -s {1} shell am broadcast -a action_nonroot_airmirror_port_receive --ei globalPort {2} --ei localPort {3}", adbPath, quoteShellArg(sn), realLocalPort, realGlobalPort);
                    DoTask("/bin/bash", "-c", script);
                }
                // The version is used only in the debug log lines below.
                var adVer = GetGarroVikVersion(sn);
                string file = "";
                file = getLibServerPath(sn);
                var option = "-c s -e e";
                script = string.Format("'{0}' -s {1} shell {4} -p {2} -l {3} -n com.sand.garrovik {5}", adbPath, quoteShellArg(sn), realLocalPort, realGlobalPort, file, option);
                Log.Debug("StartAirMirrorWithoutRoot.1->{0},devicename={1},garrovikver={2}", script, deviceName, adVer);
                DoTask("/bin/bash", "-c", script);
                isSucc = HasOpenAirMirror(sn);
                if (!isSucc && !file.Compare(AirHelper.LibvncServerPath))
                {
                    file = AirHelper.LibvncServerPath;
                    script = string.Format("'{0}' -s {1} shell {4} -p {2} -l {3} -n 1 -c s -e e", adbPath, quoteShellArg(sn), realLocalPort, realGlobalPort, file);
                    DoTask("/bin/bash", "-c", script);
                    Log.Debug("StartAirMirrorWithoutRoot.2->{0},devicename={1},garrovikver={2}", script, deviceName, adVer);
                }
            }
            catch (Exception ex)
            {
                Log.Warning( ex , "StartAirMirrorWithoutRoot");
            }
            Log.Debug("StartAirMirrorWithoutRoot->isSucc={0},sn={1},devicename={2}", isSucc, sn, deviceName);
            return isSucc;
        }

        /// <summary>
        /// Extracts the version code from the dumpsys output. After " = " becomes "=" and every
        /// space becomes a newline, the first token's text after '=' is returned. For example,
        /// "versionCode=123 minSdk=21" gives "123". A first token without '=' is returned whole.
        /// </summary>
        public static string GetGarroVikVersion(string serialNumber)
        {
            var adbPath = ResourcesHelper.GetFile("Script", "adb");
            var script = string.Format("'{0}' -s {1} shell dumpsys package {2} | grep versionCode", adbPath, quoteShellArg(serialNumber), AirHelper.GarroVikSku);
            var result = DoTaskAndReturn("/bin/bash", "-c", script);
            result = result.Replace(" = ", "=").Replace(" ", "\n");
            var versions = result.Split(new char[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);
            if (versions.Length > 0)
            {
                result = versions[0];
                int index = result.IndexOf("=", StringComparison.Ordinal);
                result = result.Substring(index + 1, result.Length - index - 1);
            }
            return result;
        }

        //使用AirMirror库文件
        private static string getLibServerPath(string serialNumber, string libName = "libvncServer.so")
        {
            var path = string.Empty;
            var adbPath = ResourcesHelper.GetFile("Script", "adb");
            var script = string.Format("'{0}' -s {1} shell dumpsys package com.sand.garrovik | grep lib", adbPath, quoteShellArg(serialNumber));
            var result = DoTaskAndReturn("/bin/bash", "-c", script);
            var garroVikPath = string.Empty;
            if (result.IsNotEmpty() && result.Trim().Contains("="))
            {
                var versions = result.Split(new char[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);
                if (versions.Length > 0)
                {
                    result = versions[0];
                    int index = result.IndexOf("=", StringComparison.Ordinal);
                    garroVikPath = result.Substring(index + 1, result.Length - index - 1);
                    script = string.Format("'{0}' -s {1} shell ls {2}", adbPath, quoteShellArg(serialNumber), garroVikPath);
                    var dirFiles = DoTaskAndReturn("/bin/bash", "-c", script);
                    if (dirFiles.IsNotEmpty())
                    {
                        if (dirFiles.ContainsEx(libName))
                        {
                            path = string.Format("{0}/{1}", garroVikPath, libName);
                        }
                        else
                        {
                            var fileF = dirFiles.Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);
                            if (fileF.Length > 0)
                            {
                                var archFile = fileF[0];
                                path = string.Format("{0}/{1}/{2}", garroVikPath, archFile, libName);
                            }
                        }
                    }
                }
            }
            return path;
        }

        /// <summary>
        /// Reads ro.build.version.sdk. Output like "26\n" parses because trailing whitespace is
        /// allowed. Unparsable output sets sdk to 0, since TryParse writes 0 on failure, while
        /// empty output keeps 16. The result is true only for 26 or higher.
        /// </summary>
        public static bool IsAndDroid8x(string sn)
        {
            var android8x = false;
            var adbPath = ResourcesHelper.GetFile("Script", "adb");
            var script = "";
            var result = "";
            int sdk = 16;
            script = string.Format("'{0}' -s {1} shell getprop ro.build.version.sdk", adbPath, quoteShellArg(sn));
            result = DoTaskAndReturn("/bin/bash", "-c", script);
            if (result.IsNotEmpty())
            {
                int.TryParse(result, out sdk);
            }
            android8x = (sdk >= 26);
            return android8x;
        }
        /// <summary>
        /// Passes the adb path, the serial and "1" or "0" to killAirMirror.sh. DoTask doesn't wait,
        /// so the half-second sleep is all the time the script gets before the method returns.
        /// </summary>
        public static void KillAirMirrorService(string sn)
        {
            var adbPath = ResourcesHelper.GetFile("Script", "adb");
            var scriptFile = ResourcesHelper.GetFile("Script", "killAirMirror.sh");
            var android8x = IsAndDroid8x(sn) ? "1" : "0";
            DoTask("/bin/bash", scriptFile, adbPath, sn, android8x);
            NSThread.SleepFor(0.5);
        }

        /// <summary>
        /// Same as KillAirMirrorService, but with the streaming script and no pause afterwards.
        /// </summary>
        public static void KillStreamMirrorService(string sn)
        {
            var adbPath = ResourcesHelper.GetFile("Script", "adb");
            var scriptFile = ResourcesHelper.GetFile("Script", "killStreamingMirror.sh");
            var android8x = IsAndDroid8x(sn);
            DoTask("/bin/bash", scriptFile, adbPath, sn, android8x ? "1" : "0");
        }

        /// <summary>
        /// On API level 26 or higher, this searches "ps -e" for the library's short name. Otherwise
        /// it searches plain ps for the full path from getLibServerPath. Any output from awk counts
        /// as running.
        /// </summary>
        public static bool HasOpenAirMirror(string sn)
        {
            var adbPath = ResourcesHelper.GetFile("Script", "adb");
            var android8x = IsAndDroid8x(sn);
            var ver = GetGarroVikVersion(sn);
            var script = "";
            var result = "";
            var file = "";
            file = getLibServerPath(sn);
            // The inner single quotes make ps and grep run on the phone. awk runs locally on adb's
            // output and prints the second column.
            script = string.Format("'{0}' -s {1} shell 'ps | grep {2}'", adbPath, quoteShellArg(sn), file) + " | awk '{print $2}'";
            if (android8x)
            {
                script = string.Format("'{0}' -s {1} shell 'ps -e | grep {2}'", adbPath, quoteShellArg(sn), AirHelper.LibvncServerShortPath) + " | awk '{print $2}'";
            }
            result = DoTaskAndReturn("/bin/bash", "-c", script);
            return result.IsNotEmpty();
        }

        /// <summary>
        /// Checks streaming first. Because of ||, the AirMirror probe runs only when no streaming
        /// server is found.
        /// </summary>
        public static bool HasOpenAirMirrorService(string sn)
        {
            return HasOpenStreamMirror(sn) || HasOpenAirMirror(sn);
        }

        public static bool HasOpenStreamMirror(string sn)
        {
            var adbPath = ResourcesHelper.GetFile("Script", "adb");
            var script = "";
            var result = "";
            var file = getLibServerPath(sn, AirHelper.LibStreamServerShortPath);
            script = string.Format("'{0}' -s {1} shell 'ps | grep {2}'", adbPath, quoteShellArg(sn), file) + " | awk '{print $2}'";
            if (IsAndDroid8x(sn))
            {
                script = string.Format("'{0}' -s {1} shell 'ps -e | grep {2}'", adbPath, quoteShellArg(sn), AirHelper.LibStreamServerShortPath) + " | awk '{print $2}'";
            }
            result = DoTaskAndReturn("/bin/bash", "-c", script);
            return result.IsNotEmpty();
        }

        /// <summary>
        /// Runs killadb.sh and returns without waiting for it to finish.
        /// </summary>
        public static void KillAdb()
        {
            var kill = ResourcesHelper.GetFile("Script", "killadb.sh");
            DoTask("/bin/bash", kill);
        }

        #endregion

        #region 进程
        /// <summary>
        /// Launches the process with stdout on a pipe and reads until end of file, which blocks
        /// until the child closes its output. stderr is not captured. The read handle is closed
        /// before returning.
        /// </summary>
        public static string DoTaskAndReturn(string launchPath, params string[] args)
        {
            var task = new NSTask();
            task.LaunchPath = launchPath;
            task.Arguments = args;
            var pipe = new NSPipe();
            var read = pipe.ReadHandle;
            task.StandardOutput = pipe;
            task.Launch();
            var data = read.ReadDataToEndOfFile();
            read.CloseFile();
            return data.ToString();
        }

        /// <summary>
        /// Launches the process and returns immediately. Callers in this file that need it finished
        /// either sleep afterwards or use DoTaskWaitUntilExit.
        /// </summary>
        public static void DoTask(string launchPath, params string[] args)
        {
            NSTask task = new NSTask();
            task.LaunchPath = launchPath;
            task.Arguments = args;
            task.Launch();
        }
        /// <summary>
        /// Launches the process and blocks until it exits. The output is not captured.
        /// </summary>
        public static void DoTaskWaitUntilExit(string launchPath, params string[] args)
        {
            NSTask task = new NSTask();
            task.LaunchPath = launchPath;
            task.Arguments = args;
            task.Launch();
            task.WaitUntilExit();
        }

        /// <summary>
        /// Same as DoTaskAndReturn above, but runs the process in currDirectoryPath.
        /// </summary>
        public static string DoTaskAndReturn(string launchPath, string currDirectoryPath, params string[] args)
        {
            var task = new NSTask();
            task.LaunchPath = launchPath;
            task.Arguments = args;
            task.CurrentDirectoryPath = currDirectoryPath;
            var pipe = new NSPipe();
            var read = pipe.ReadHandle;
            task.StandardOutput = pipe;
            task.Launch();
            var data = read.ReadDataToEndOfFile();
            read.CloseFile();
            return data.ToString();
        }
        /// <summary>
        /// Same as DoTaskWaitUntilExit above, but runs the process in currDirectoryPath.
        /// </summary>
        public static void DoTaskWaitUntilExit(string launchPath, string currDirectoryPath, params string[] args)
        {
            NSTask task = new NSTask();
            task.LaunchPath = launchPath;
            task.Arguments = args;
            task.CurrentDirectoryPath = currDirectoryPath;
            task.Launch();
            task.WaitUntilExit();
        }
#endregion
        #region image
        /// <summary>
        /// Created on first access through the CIContext property with a device RGB output color
        /// space. GetQRCodeImage disposes it and sets it to null after each image, so the next call
        /// creates a new one.
        /// </summary>
        static CIContext _ciContext;
        private static CIContext CIContext
        {
            get
            {
                if (_ciContext == null)
                {
                    var cgcs = CGColorSpace.CreateDeviceRGB();
                    _ciContext = CIContext.FromOptions(new CIContextOptions
                    {
                        OutputColorSpace = cgcs
                    });
                }
                return _ciContext;
            }
        }
        /// <summary>
        /// Zero width or height returns null. The QR code uses error correction level H, and its
        /// base image is scaled independently on each axis to the requested size. For example, a
        /// 25x25 base image drawn at 200x200 is scaled by 8 on both axes, and a non-square size
        /// stretches the code. Exceptions are logged and return null.
        /// </summary>
        public static NSImage GetQRCodeImage(string codeStr, CGSize size)
        {
            try
            {
                if (size.Width == 0 || size.Height == 0)
                {
                    return null;
                }
                CIQRCodeGenerator qrcodeGenerator = new CIQRCodeGenerator();
                qrcodeGenerator.Message = NSData.FromString(codeStr);
                qrcodeGenerator.CorrectionLevel = "H";
                var rect = qrcodeGenerator.OutputImage.Extent;
                var wS = size.Width / rect.Width;
                var hS = size.Height / rect.Height;
                var ci = qrcodeGenerator.OutputImage;
                ci = ci.ImageByApplyingTransform(CGAffineTransform.MakeScale(wS, hS));
                var cgi = CIContext.CreateCGImage(ci, ci.Extent);
                NSImage img = new NSImage(cgi, ci.Extent.Size);
                // Resets the lazily created context, so the CIContext property builds a fresh one
                // on the next call.
                _ciContext.Dispose();
                _ciContext = null;
                cgi?.Dispose();
                ci?.Dispose();
                return img;
            }
            catch (Exception ex)
            {
                Log.Warning( ex , "GetQRCodeImage");
                return null;
            }
        }
        #endregion
    }
}
