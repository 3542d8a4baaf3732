/*
 * Gathers static helpers for a macOS client: Base64 and QR image creation, opening web pages, DES
 * and AES string encryption keyed per device, login requests with retries, user status polling,
 * and control of an Android device through a command-line tool run by /bin/sh. Network methods
 * build a JSON object, encrypt it with GetEncryptString, put the hex text in form field q, post it
 * through WebHelper.Shares, and parse the reply into a JsonObject. Device methods chain DoTask and
 * DoTaskAndReturn calls: they resolve a library path on the phone with GetMirrorLibraryPath,
 * launch a server, then confirm it with HasOpenAirMirror or HasOpenStreamMirror. The class's own
 * static state is _classHandle, used to run image checks on the main thread, and the lazily built
 * _qrContext.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Threading;
using AppKit;
using AVFoundation;
using CoreGraphics;
using CoreImage;
using Foundation;
using SeldeVia;
using Newtonsoft.Json.Linq;

namespace GarroVik
{
	public class AirHelper
	{
		/// <summary>
		/// Exists only as a target for InvokeOnMainThread, so static methods can run AppKit image
		/// work on the main thread; the call waits for the lambda, so locals it assigns are set
		/// when it returns.
		/// </summary>
		static NSObject _classHandle = new NSObject();
		/// <summary>
		/// Created on first use by QrContext and then reused by every GetQRCodeImage call.
		/// </summary>
		static CIContext _qrContext;

		/// <summary>
		/// Base64ConvertToNSImage
		/// </summary>
		/// <returns>The convert to NS image.</returns>
		/// <param name="strValue">String value.</param>
		public static NSImage Base64ConvertToNSImage(string strValue)
		{
			// Stays null for input of ten characters or fewer, for undecodable Base64 (the
			// FormatException is caught and logged below), and for data that GetNSImage cannot
			// turn into a valid image.
			var img = (NSImage)null;
			try
			{
				if (strValue.IsNotEmpty() && strValue.Length > 10)
				{
					byte[] bytes = Convert.FromBase64String(strValue);
					if (bytes != null && bytes.Length > 0)
					{
						NSData data = NSData.FromArray(bytes);

						// InvokeOnMainThread blocks until the lambda has run, so img already holds
						// the decoded image, or null, when the method returns.
						_classHandle.InvokeOnMainThread(new Action(() =>
						{
							img = data.GetNSImage("Base64ConvertToNSImage");
							if (img.Invalid())
							{
								img = null;
							}
						}));
					}
				}
			}
			catch (Exception ex)
			{
				Log.Warning(ex, "not image");
			}

			return img;
		}

		public static void OpenPrivacy_Microphone()
		{
			// The privacy shortcuts pass addBasicUrl and checkDomain as false, so the URL is
			// opened without basic info or domain rewriting; only the language-marker step can
			// still change it.
			OpenUrl("PRIVACY_MICROPHONE_URL", false, false, false);
		}

		public static void OpenPrivacy_ScreenCapture()
		{
			OpenUrl("PRIVACY_SCREEN_CAPTURE_URL", false, false, false);
		}

		public static void OpenPrivacy_Camera()
		{
			OpenUrl("PRIVACY_CAMERA_URL", false, false, false);
		}

		public static string FormatShareCode(string shareCode, string splitValue = " ")
		{
			// Only nine-character codes are split into three groups of three, e.g. "123456789"
			// becomes "123 456 789" with the default separator; any other length comes back
			// unchanged, and a null code throws NullReferenceException.
			if (shareCode.Length == 9)
			{
				return shareCode.Substring(0, 3) + splitValue + shareCode.Substring(3, 3) + splitValue + shareCode.Substring(6, 3);
			}
			return shareCode;
		}

		public static void OpenUrl(string url, bool addBasicUrl = false, bool addJtoken = false, bool checkDomain = true)
		{
			try
			{
				// A URL that still contains a brace is logged and returned from without opening
				// anything, before any rewriting is applied.
				if (url.IndexOf('{') >= 0 || url.IndexOf('}') >= 0)
				{
					Log.Information("OpenUrl invalid url", url);
					return;
				}

				if (addBasicUrl)
				{
					// Runs before CheckDomain, so the domain check sees the URL with basic info
					// (and the token when addJtoken is true) already appended.
					url = WebHelper.Shares.AppendBasicInfoToUrl(url, addJtoken, true);
				}

				if (checkDomain)
				{
					url = LocalizationExtensions.CheckDomain(url);
				}

				// For each configured language, a separator-language-separator sequence is
				// collapsed into a single separator, ignoring case, which removes the language
				// segment from the path.
				if (url.Contains("URL_LANGUAGE_MARKER"))
				{
					foreach (var lang in AirConfig.Shares.Languages)
					{
						url = url.Replace("URL_SEPARATOR" + lang + "URL_SEPARATOR", "URL_SEPARATOR", StringComparison.OrdinalIgnoreCase);
					}
				}

				var nsUrl = new NSUrl(url);
				if (nsUrl != null)
				{
					// Failures anywhere above end in the catch below, which only logs; callers get
					// no result to check.
					NSWorkspace.SharedWorkspace.OpenUrl(nsUrl);
				}
			}
			catch (Exception ex)
			{
				Log.Warning(ex, "OpenUrl error");
			}
		}

		public static bool CheckMicrophoneState()
		{
			var result = false;
			try
			{
				// The using block disposes the device handle after the check, and the method
				// returns false when there is no audio device, no input, or an exception.
				using (var device = AVCaptureDevice.GetDefaultDevice(AVMediaTypes.Audio))
				{
					if (device != null)
					{
						var input = AVCaptureDeviceInput.FromDevice(device);
						if (input != null)
						{
							// Counts the microphone as present when the device reports an active
							// input source or when its UniqueID contains the marker text; both use
							// null-conditional access, so a missing Device yields false.
							if (input.Device?.ActiveInputSource != null || (input.Device?.UniqueID.Contains("MICROPHONE_ID_MARKER") ?? false))
							{
								result = true;
							}
						}
					}
				}
			}
			catch (Exception ex)
			{
				Log.Warning(ex, "CheckMicrophoneState error");
			}
			return result;
		}

		public static void ChmodFolders(string fname)
		{
			try
			{
				// The path goes through QuoteArgument because Process.Start receives a single
				// argument string, and an unquoted path with spaces would split into several
				// arguments.
				Process.Start("CHMOD_TOOL", string.Format("CHMOD_FOLDER_ARGS {0}", QuoteArgument(fname)));
			}
			catch (Exception ex)
			{
				Log.Warning(ex, "Chmod error");
			}
		}

		public static void ChmodFile(string fname)
		{
			try
			{
				Process.Start("CHMOD_TOOL", string.Format("CHMOD_FILE_ARGS {0}", QuoteArgument(fname)));
			}
			catch (Exception ex)
			{
				Log.Warning(ex, "Chmod error");
			}
		}

		static string QuoteArgument(string value)
		{
			// Backslashes are doubled before quotes are escaped, so the backslashes added for
			// quotes are not doubled again; e.g. a"b becomes "a\"b" with the surrounding quotes,
			// and null becomes "".
			return "\"" + (value ?? "").Replace("\\", "\\\\").Replace("\"", "\\\"") + "\"";
		}

		public static string GarroVikIconFileName { get { return "ad_icon.png"; } }

		/// <summary>
		/// The dragging pasteboard key.
		/// </summary>
		/// <value>The dragging pasteboard key.</value>
		public static string DraggingPasteboardKey { get { return "nspasteboard.GarroVik"; } }

		public static string CustomPushIdentifier { get { return "com.ardrive.GarroVik"; } }

		/// <summary>
		/// Gets the GarroVik app Sku.
		/// 0：Free
		/// 1:Vip
		/// 2:Premium
		/// 3:Android
		/// 4:OEM
		/// 5:MultiVip
		/// 6:Enterprise
		/// </summary>
		/// <value>The GarroVik sku.</value>
		public static string GarroVikSku => "0";

		/// <summary>
		/// 桌面版GarroVik图标
		/// </summary>
		/// <value>The GarroVik icon file.</value>
		public static string GarroVikIconFile
		{
			get
			{
				return ResourcesHelper.GetImageFile("GarroVik.png", true);
			}
		}

		/// <summary>
		/// Gets the AddFriendKey.
		/// </summary>
		/// <value>The add friend key.</value>
		public static string AddFriendKey
		{
			get { return "adk_add_friend_app_key"; }
		}

		/// <summary>
		///  mode的标识位Flag最高有16位，低16位代表mode的值
		///  目前mode共4种:离线(0,私有云专用) | 标准(1) | 专业版(2) | 黄金版（3，Android版专用）
		/// </summary>
		/// <value>The type of the mode.</value>
		public static int Mode_Type => 2;

		/// <summary>
		/// Gets the device type.
		/// </summary>
		/// <value>The type of the device.</value>
		public static string Device_Type => 64.ToString();

		/// <summary>
		/// 获取投屏依赖路径
		/// </summary>
		public static string LibvncServerPath => "libs/" + "mac/libvncServer.so";
		/// <summary>
		/// The short paths come out as "libs/mac/s.so" and "libs/mac/st.so"; they are passed as
		/// libName to GetMirrorLibraryPath, which searches the phone's app lib folder for them.
		/// </summary>
		public static string LibvncServerShortPath => "libs/" + "mac/" + "s" + ".so";
		public static string LibStreamingServerPath => "libs/" + "mac/libStreaming.so";
		public static string LibStreamServerShortPath => "libs/" + "mac/" + "st" + ".so";

		/// <summary>
		/// 过期时间
		/// </summary>
		public static int Expire { get { return 86400 * 7; } } //604800 //7天
		/// <summary>
		/// Same number of seconds as Expire, 604800, written as a literal here.
		/// </summary>
		public static int FriendExpire { get { return 604800; } } //604800 //7天

		public static string EncryptCheckLoginString(string str, AirDevice dev)
		{
			// The key is the first four characters of DeviceID followed by the first four of
			// LogicKey, eight UTF-8 bytes that serve as both DES key and IV; either string shorter
			// than four characters makes Substring throw, and nothing here catches it.
			var key = string.Format("{0}{1}", dev.DeviceID.Substring(0, 4), dev.LogicKey.Substring(0, 4));
			var bytes = System.Text.Encoding.UTF8.GetBytes(key);
			return GetEncryptString(str, bytes);
		}

		/// <summary>
		/// E2ee 加密
		/// </summary>
		/// <returns>The encrypt URI.</returns>
		/// <param name="strRealUrl">String real URL.</param>
		public static string GetEncryptE2eeForUri(AirDevice dev, string strRealUrl, bool containIPAddress = true)
		{
			if (dev.EnableE2ee)
			{
				var urlBuilder = new UriBuilder(strRealUrl);
				// UriBuilder.Query includes the leading "?", which is trimmed, while Fragment
				// keeps its "#", so both travel inside the encrypted text.
				var resultStr = string.Format("{0}{1}", urlBuilder.Query.TrimStart('?'), urlBuilder.Fragment);
				var tt = AirHelper.GetE2eeEncryptString(dev, resultStr);
				urlBuilder.Query = string.Format("A={0}&B={1}", tt, Device_Type);
				urlBuilder.Fragment = string.Empty;
				// With containIPAddress false only the path and the new query are returned, e.g.
				// "/p?A=...&B=64", without scheme, host or port.
				strRealUrl = containIPAddress ? urlBuilder.ToString() : string.Format("{0}{1}", urlBuilder.Path, urlBuilder.Query);
			}
			return strRealUrl;
		}

		//E2ee 加密
		public static string GetE2eeEncryptString(AirDevice dev, string value)
		{
			var str = value;
			if (dev.EnableE2ee)
			{
				// The cipher is built from the device's ASKey together with Common.AES_KEY, and
				// the output is URL-encoded so it can sit as a query value.
				var aes = new AESHelper(dev.ASKey, Common.AES_KEY);
				var str1 = aes.Encrypto(value);
				str = WebHelper.Shares.UrlEncode(str1);
			}

			return str;
		}

		/// <summary>
		/// Gets the encrypt string.
		/// </summary>
		/// <returns>The encrypt string.</returns>
		/// <param name="value">Value.</param>
		/// <param name="keyvalue">Keyvalue.</param>
		public static string GetEncryptString(string value, string keyvalue)
		{
			// DES in CBC mode with PKCS7 padding, where the key bytes also serve as the IV; the
			// cipher text is returned as hex, and an empty input, or a null result from
			// EncryptDES, returns "".
			var ep = "";
			var keyBytes = System.Text.Encoding.UTF8.GetBytes(keyvalue);
			if (value.IsNotEmpty())
			{
				var encryptBytes = Common.EncryptDES(System.Text.Encoding.UTF8.GetBytes(value), keyBytes, keyBytes, System.Security.Cryptography.CipherMode.CBC, System.Security.Cryptography.PaddingMode.PKCS7);
				if (encryptBytes != null)
				{
					ep = Common.ToHexString(encryptBytes);
				}
			}

			return ep;
		}

		/// <summary>
		/// Gets the encrypt string.
		/// </summary>
		/// <returns>The encrypt string.</returns>
		/// <param name="value">Value.</param>
		/// <param name="keys">Keys.</param>
		public static string GetEncryptString(string value, byte[] keys = null)
		{
			var writeData = "";
			// A null key falls back to the UTF-8 bytes of Common.GET_USER_INFO_KEY; this is the
			// key that GetDecryptString tries first when it is given none.
			if (keys == null)
			{
				keys = System.Text.Encoding.UTF8.GetBytes(Common.GET_USER_INFO_KEY);
			}

			if (value.IsNotEmpty())
			{
				var encryptBytes = Common.EncryptDES(System.Text.Encoding.UTF8.GetBytes(value), keys, keys, System.Security.Cryptography.CipherMode.CBC, System.Security.Cryptography.PaddingMode.PKCS7);
				if (encryptBytes != null)
				{
					writeData = Common.ToHexString(encryptBytes);
				}
			}

			return writeData;
		}

		/// <summary>
		/// Gets the encrypt array for parameter q.
		/// </summary>
		/// <returns>The encrypt array for parameter q.</returns>
		/// <param name="json">Json.</param>
		/// <param name="keys">Keys.</param>
		public static byte[] GetEncryptArrayForParamQ(string json, byte[] keys = null)
		{
			// The hex cipher becomes the single form field q, encoded by WebHelper.GetFormData
			// into the body bytes of a POST.
			var body = GetEncryptString(json, keys);
			var nv = new System.Collections.Specialized.NameValueCollection();
			nv.Add("q", body);
			return WebHelper.GetFormData(nv);
		}

		/// <summary>
		/// Gets the decrypt string.
		/// </summary>
		/// <returns>The decrypt string.</returns>
		/// <param name="value">Value.</param>
		/// <param name="keyvalue">Keyvalue.</param>
		public static string GetDecryptString(string value, string keyvalue)
		{
			var keys = System.Text.Encoding.UTF8.GetBytes(keyvalue);
			// The success flag is dropped, so callers of this overload cannot tell a failed
			// decryption from an input that was already plain text.
			return GetDecryptString(value, out bool blnDecryptResult, keys);
		}

		/// <summary>
		/// Gets the decrypt string.
		/// </summary>
		/// <returns>The decrypt string.</returns>
		/// <param name="value">Value.</param>
		/// <param name="keys">Keys.</param>
		public static string GetDecryptString(string value, byte[] keys = null)
		{
			return GetDecryptString(value, out bool blnDecryptResult, keys);
		}

		/// <summary>
		/// Gets the decrypt string.
		/// </summary>
		/// <returns>The decrypt string.</returns>
		/// <param name="str">Value.</param>
		/// <param name="keys">Keys.</param>
		public static string GetDecryptString(string str, out bool blnDecryptResult, byte[] keys = null)
		{
			// On empty input, a null result from both keys, or an exception such as non-hex text,
			// the input string is returned unchanged and blnDecryptResult stays false.
			var writeData = str;
			blnDecryptResult = false;

			if (keys == null)
			{
				keys = System.Text.Encoding.Default.GetBytes(Common.GET_USER_INFO_KEY);
			}

			if (!str.IsEmpty())
			{
				try
				{
					var deData = Common.DecryptDES(Common.FromHexString(str), keys, keys, System.Security.Cryptography.CipherMode.CBC, System.Security.Cryptography.PaddingMode.PKCS7);
					if (deData == null)
					{
						// When the given key (or the default) gives null, the same hex is tried
						// again with AirCommon.Get_New_Key, the key that GetLoginReq and
						// GetAutoLoginReq encrypt with.
						deData = Common.DecryptDES(Common.FromHexString(str), AirCommon.Get_New_Key, AirCommon.Get_New_Key, System.Security.Cryptography.CipherMode.CBC, System.Security.Cryptography.PaddingMode.PKCS7);
					}
					if (deData != null)
					{
						writeData = System.Text.Encoding.UTF8.GetString(deData);
						blnDecryptResult = true;
					}
				}
				catch (Exception)
				{
					Log.Warning("GetDecryptString(value) error", str);
				}
			}

			return writeData;
		}

		//使用登录设备的密钥加密
		public static string GetEncryptString(string str, AirDevice dev)
		{
			var result = str;
			if (!string.IsNullOrEmpty(str) && !string.IsNullOrEmpty(dev.EnKey))
			{
				try
				{
					byte[] keys = null;

					// Devices whose AppVersion parses to 30200 or more and whose EnKey has at
					// least 16 characters use a key made by XorDk of Token7bb and EnKey, then
					// hex-decoded; e.g. AppVersion "30100" takes the EnKey-bytes branch instead.
					if (dev.AppVersion.ToInt32() >= 30200 && dev.EnKey.Length >= 16)
					{
						var token7bb = dev.Token7bb;
						if (string.IsNullOrEmpty(token7bb))
						{
							// A device on the newer branch without Token7bb gets its text back
							// unencrypted rather than encrypted with the older key.
							return result;
						}

						keys = Common.FromHexString(Common.XorDk(token7bb, dev.EnKey));
					}
					else
					{
						keys = System.Text.Encoding.Default.GetBytes(dev.EnKey);
					}

					// Any exception, including one from the key derivation, leaves result as the
					// plain input string, so the caller receives unencrypted text.
					result = Common.ToHexString(Common.EncryptDES(System.Text.Encoding.UTF8.GetBytes(str), keys, keys, System.Security.Cryptography.CipherMode.CBC, System.Security.Cryptography.PaddingMode.PKCS7));
				}
				catch (Exception)
				{
					Log.Warning("GetDecryptString(value) error", str);
				}
			}
			return result;
		}

		//使用登录设备的密钥解密
		public static string GetDecryptString(string str, AirDevice dev)
		{
			// Must choose its key exactly like GetEncryptString(string, AirDevice); if the two
			// branches diverge, text encrypted for a device can no longer be decrypted.
			var result = str;
			if (!string.IsNullOrEmpty(str) && !string.IsNullOrEmpty(dev.EnKey))
			{
				try
				{
					byte[] keys = null;

					if (dev.AppVersion.ToInt32() >= 30200 && dev.EnKey.Length >= 16)
					{
						var token7bb = dev.Token7bb;
						if (string.IsNullOrEmpty(token7bb))
						{
							return result;
						}

						keys = Common.FromHexString(Common.XorDk(token7bb, dev.EnKey));
					}
					else
					{
						keys = System.Text.Encoding.Default.GetBytes(dev.EnKey);
					}

					// A null result from DecryptDES, or an exception such as non-hex input, leaves
					// result as the original string.
					var deData = Common.DecryptDES(Common.FromHexString(str), keys, keys, System.Security.Cryptography.CipherMode.CBC, System.Security.Cryptography.PaddingMode.PKCS7);
					if (deData != null)
					{
						result = System.Text.Encoding.UTF8.GetString(deData);
					}
				}
				catch (Exception)
				{
					Log.Warning("GetDecryptString(value) error", str);
				}
			}
			return result;
		}

		public static string GetNickName(string strMail)
		{
			var retNick = string.Empty;
			if (!strMail.IsEmpty())
			{
				var atIndex = strMail.LastIndexOf('@');
				if (atIndex != -1)
				{
					retNick = strMail.Substring(0, atIndex);
				}
			}
			return retNick;
		}
		/// <summary>
		/// 原来的登录方法已被弃用，以下是新的登录方法
		/// </summary>
		/// <returns></returns>
		public static ExecuteResult Login(string acct, string pwd)
		{
			// Code starts at -1, so an exception before the reply fields are copied reports
			// failure; only the log entry records the exception.
			var result = ExecuteResult.Empty;
			result.Code = -1;
			try
			{
				var r = ExecuteResult.Empty;
				var strJson = "";
				JsonObject value = null;

				var bytes = GetLoginReq(acct, pwd);

				r = WebHelper.Shares.PostDataNoChecked(AirSetting.UrlLogin, bytes, 20, 0);
				// Code -99999 is parsed like a success, but a reply is turned into a JsonObject
				// only if its text contains "error_code".
				if (r.IsOk || r.Code == -99999)
				{
					strJson = r.ToString();
					if (strJson.Contains("error_code"))
					{
						value = r.JsonObject ?? JsonParser.ParseString(strJson);
					}
				}

				var i = 0;
				//重试 
				if (r.Code != -99999)
				{
					for (; value == null && i < 1; i++)
					{
						Utility.WaitSeconds(1, "");
						r = WebHelper.Shares.PostDataNoChecked(AirSetting.UrlLogin, bytes, 20, 0);
						if (r.IsOk)
						{
							strJson = r.ToString();
							if (strJson.Contains("error_code"))
							{
								value = r.JsonObject ?? JsonParser.ParseString(strJson);
							}

							if (r.IsOk)
							{
								break;
							}
						}
					}
				}
				// The result takes the last reply's codes and message even when value is still
				// null, so callers check both Code and Value.
				result.ErrorCode = r.ErrorCode;
				result.Code = r.Code;
				result.Message = r.Message;
				result.Value = value;
			}
			catch (Exception e)
			{
				Log.Warning(e.ToString(), "登录异常");
			}
			return result;
		}


		public static byte[] GetLoginReq(string acct, string pwd)
		{
			// The MAC address is DES-encrypted with AirCommon.RgbKey and hex-encoded; that text is
			// sent under the osver field.
			var macKey = Common.ToHexString(Common.EncryptDES(System.Text.Encoding.UTF8.GetBytes(Common.GetMacAddress()), AirCommon.RgbKey, AirCommon.RgbKey));
			var jsonStr = "";

			var jObj = new JObject();
			jObj.Add("mail", acct);
			jObj.Add("password", pwd);

			// Field names do not match their contents in several places: model carries the channel
			// ID, de2e the macOS version, platform the MAC address, and mac the plain address
			// alongside the encrypted one.
			jObj.Add("type", "0");
			jObj.Add("device_type", Device_Type);
			jObj.Add("unique_id", Common.Unique_ID);
			jObj.Add("lang", AirConfig.Shares.LanguageOfUrl);
			jObj.Add("port", AirFileServer.FILE_SERVER_PORT);

			jObj.Add("mac", Common.GetMacAddress());
			jObj.Add("chin", Common.GetChannelID());
			jObj.Add("ip", Common.GetIPAddress());
			jObj.Add("manufacturer", "mac");

			jObj.Add("device", Common.GetComputerName());
			jObj.Add("model", Common.GetChannelID());
			jObj.Add("ver", Common.GetSoftVersion());

			jObj.Add("osver", macKey);
			jObj.Add("sku", GarroVikSku);
			jObj.Add("expires", Expire.ToString());
			jObj.Add("mode", Mode_Type);

			jObj.Add("de2e", Common.GetMacOSVersion());
			jObj.Add("platform", Common.GetMacAddress());

			jsonStr = jObj.ToString(Newtonsoft.Json.Formatting.None);

			// The whole JSON is encrypted with AirCommon.Get_New_Key and sent as q, next to the
			// software version, the public key (kv) and its MD5 (pv).
			jsonStr = GetEncryptString(jsonStr, AirCommon.Get_New_Key);
			var nv = new System.Collections.Specialized.NameValueCollection();
			nv.Add("q", jsonStr);
			nv.Add("ver", Common.GetSoftVersion());
			nv.Add("kv", AirEncryption.ShareInstance.PublicKey);
			nv.Add("pv", AirEncryption.ShareInstance.PublicKeyMd5);

			return WebHelper.GetFormData(nv);
		}


		static byte[] GetAutoLoginReq(string token)
		{
			// Builds the same encrypted form as GetLoginReq, but with the token in place of mail
			// and password, an account_id, mode as a literal 2, manufacturer set to the macOS
			// version, and no expires field.
			System.Collections.Specialized.NameValueCollection nv = new System.Collections.Specialized.NameValueCollection();

			var jObj = new JObject();
			jObj.Add("token", token);
			jObj.Add("type", "0");
			jObj.Add("device_type", Device_Type);
			jObj.Add("unique_id", Common.Unique_ID);

			jObj.Add("lang", AirConfig.Shares.LanguageOfUrl);
			jObj.Add("port", AirFileServer.FILE_SERVER_PORT);

			jObj.Add("mac", Common.GetMacAddress());
			jObj.Add("chin", Common.GetChannelID());
			jObj.Add("ip", Common.GetIPAddress());
			jObj.Add("manufacturer", Common.GetMacOSVersion());
			jObj.Add("device", Common.GetComputerName());

			jObj.Add("model", Common.GetChannelID());
			jObj.Add("ver", Common.GetSoftVersion());
			jObj.Add("osver", Common.GetMacAddress());

			jObj.Add("sku", GarroVikSku);
			jObj.Add("account_id", AirConfig.Shares.AccountID);

			jObj.Add("mode", 2);
			jObj.Add("platform", Common.GetMacAddress());
			string jsonStr = "";

			jsonStr = jObj.ToString(Newtonsoft.Json.Formatting.None);
			jsonStr = GetEncryptString(jsonStr, AirCommon.Get_New_Key);
			nv.Add("q", jsonStr);
			nv.Add("ver", Common.GetSoftVersion());
			nv.Add("kv", AirEncryption.ShareInstance.PublicKey);
			nv.Add("pv", AirEncryption.ShareInstance.PublicKeyMd5);

			return WebHelper.GetFormData(nv);
		}


		/// <summary>
		/// 这条接口将用于取代以前的login接口， 由这条接口取得的dkt和 过去login登录接口得到的一样，
		/// 再封装进入后续的逻辑，这样子能减少对很多登录逻辑，网页登录，账户管理的修改
		/// </summary>
		/// <returns></returns>
		public static ExecuteResult AutoLogin(string acct, string token)
		{
			var result = ExecuteResult.Empty;
			// Code starts at 0 rather than -1; an exception only stores its text in Message.
			result.Code = 0;

			Log.Information("auto login mac", DateTimeHelper.CurrentUnixMilliseconds);
			try
			{
				var r = ExecuteResult.Empty;

				var bytes = GetAutoLoginReq(token);
				var strJson = "";
				JsonObject value = null;
				var refreshFailed = false;

				r = WebHelper.Shares.PostDataNoChecked(AirSetting.UrlLogin, bytes, 20, 0);
				if (r.IsOk || r.Code == -99999)
				{
					strJson = r.ToString();
					if (strJson.Contains("error_code"))
					{
						value = r.JsonObject ?? JsonParser.ParseString(strJson);
					}
				}
				else if (r.Code == -4 || r.Code == 40001 || r.Code == 40002)
				{
					//-4token不对。或token过期。//40001为刷新token 40002为强制重新登录
					if (AirSocket.Shares.RefreshJToken(false))
					{
						bytes = GetAutoLoginReq(AirConfig.Shares.MainToken.Token);
					}
					else
					{
						Log.Warning("auto login", "AutoLoginMac");
						refreshFailed = true;
					}
				}

				var i = 0;
				//登录重试3次
				if (!refreshFailed && (r.Code != -2 || r.Code != -3 || r.Code != -99999))
				{
					for (; (!r.IsOk || value == null) && i < 3; i++)
					{
						if (r.Code == -2 || r.Code == -3)
						{
							break;
						}

						Utility.WaitSeconds(0.1, "AutoLoginMac");
						r = WebHelper.Shares.PostDataNoChecked(AirSetting.UrlLogin, bytes, 20, 0);
						if (r.IsOk)
						{
							strJson = r.ToString();
							if (strJson.Contains("error_code"))
							{
								value = r.JsonObject ?? JsonParser.ParseString(strJson);
							}

							if (r.IsOk)
							{
								break;
							}
						}
					}
				}

				result.Code = r.Code;
				result.Message = r.Message;
				result.Value = value;
				Log.Information("auto login", DateTimeHelper.CurrentUnixMilliseconds, result.Code);
			}
			catch (Exception e)
			{
				result.Message = e.ToString();
			}
			return result;
		}

		/// <summary>
		/// Gets the lbdata address.
		/// </summary>
		/// <returns>The lbdata address.</returns>
		public static JsonObject GetLBDataAddress(string deviceID)
		{
			// er starts null; the catch replaces it with a -1 result carrying the exception text,
			// so the fallback object below can report it.
			JsonObject jsonObj = null;
			ExecuteResult er = null;
			try
			{
				var lbURL = string.Format(AirSetting.UrlDataLB, WebHelper.Shares.UrlEncode(deviceID));
				er = WebHelper.Shares.GetString(lbURL);
				if (er.Code == 1)
				{
					var resValue = er.ToString();
					if (!resValue.IsEmpty())
					{
						jsonObj = JsonParser.ParseString(resValue);
					}
				}
				else
				{
					Log.Information("get lbdata", er.ReturnCode, er.Message);
				}
			}
			catch (ThreadAbortException)
			{ }
			catch (Exception e)
			{
				er = new ExecuteResult(-1, e.ToString());
				Log.Warning(e, "GetLBDataAddress error");
			}

			// When no reply was parsed, the caller gets an object with code 0 plus the request's
			// return code and message instead of null.
			if (jsonObj == null)
			{
				jsonObj = new JsonObject
				{
					{ "code", 0 },
					{ "rcode", er.ReturnCode },
					{ "msg", er.Message },
				};
			}
			return jsonObj;
		}

		/// <summary>
		///  比特获取线路
		/// </summary>
		/// <returns>The lbdata address.</returns>
		public static JsonObject GetBitDataAddress(string deviceID, string imsi)
		{
			// Unlike GetLBDataAddress, returns null whenever the request fails, the reply is
			// empty, or an exception occurs.
			JsonObject jsonObj = null;

			try
			{
				var lbURL = string.Format(AirSetting.UrlBitDataLB, WebHelper.Shares.UrlEncode(deviceID), WebHelper.Shares.UrlEncode(imsi));
				var er = WebHelper.Shares.GetString(lbURL);
				if (er.Code == 1)
				{
					var resValue = er.ToString();
					if (!resValue.IsEmpty())
					{
						jsonObj = JsonParser.ParseString(resValue);
					}
					else
					{
						Log.Information("get bit lbdata value is empty");
					}
				}
				else
				{
					Log.Information("get bit lbdata", er.ReturnCode, er.Message);
				}
			}
			catch (ThreadAbortException)
			{ }
			catch (Exception e)
			{
				Log.Warning(e, "GetBitDataAddress error");
			}


			return jsonObj;
		}

		//为adk或mac获取对手机设备推送的key
		public static string GetPCPushKey(string id)
		{
			// Keys take the form prefix, number, "_", id; e.g. id "abc" gives "pro_713_abc" in a
			// release build and "sstg_713_abc" when Common.IsDebug is true.
			return string.Format("{0}{1}_{2}", Common.IsDebug ? "sstg_" : "pro_", 713, id);
		}

		/// <summary>
		///为手机推送提供key，一个渠道一个key
		/// </summary>
		/// <returns>The push key.</returns>
		/// <param name="deviceId">Device id.</param>
		/// <param name="isAndroid">Whether the device is Android.</param>
		public static string GetPhonePushKey(string deviceId, bool isAndroid)
		{
			// Same form as GetPCPushKey with 711 for Android and 712 otherwise, e.g.
			// "pro_712_dev1".
			return string.Format("{0}{1}_{2}", Common.IsDebug ? "sstg_" : "pro_", isAndroid ? 711 : 712, deviceId);
		}


		/// <summary>
		/// 下载用户头像
		/// </summary>
		/// <returns>The person image.</returns>
		/// <param name="user">User.</param>
		/// <param name="dictAvatar">Dict avatar.</param>
		public static void DownloadPersonImage(AirUser user, JsonObject dictAvatar)
		{
			// A null dictAvatar does nothing at all: the user file is not changed and no refresh
			// callback is raised.
			if (dictAvatar != null)
			{
				var nextAvatarInfo = "";
				var nextEtag = "";
				if (dictAvatar.ContainsKey("url"))
				{
					nextAvatarInfo = dictAvatar.GetString("url");
				}
				if (dictAvatar.ContainsKey("etag"))
				{
					nextEtag = dictAvatar.GetString("etag");
				}
				else
				{
					// Without an etag the current time becomes the cache key, so a cached file is
					// practically never found and the avatar is downloaded again.
					nextEtag = DateTime.Now.ToString("ddhhmmssfffffff");
				}

				var loopTimes = 0;
				var cachedFile = "";
				if (nextAvatarInfo.IsNotEmpty())
				{
					// The cache name is the etag, "_", and the URL's file name, so a changed etag
					// points to a new file and the old one is left as is.
					var tempFile = SeldeVia.Folder.PersonImageCacheFolder + nextEtag + "_" + Path.GetFileName(nextAvatarInfo);

					if (File.Exists(tempFile))
					{
						// Image validation runs on the main thread; InvokeOnMainThread waits, so
						// cachedFile is set before it is tested.
						_classHandle.InvokeOnMainThread(() =>
						{
							if (NSImage_Extension.IsValidImageFile(tempFile))
							{
								cachedFile = tempFile;
							}
						});
					}

					if (cachedFile.IsEmpty())
					{
						do
						{
							// Each of up to three attempts appends a new GUID as the name
							// parameter so every request URL differs; the download overwrites
							// tempFile and it is validated again.
							var url = nextAvatarInfo + "&name=" + Guid.NewGuid().ToString("N");
							WebHelper.Shares.DownloadFileForSync(url, tempFile);
							if (File.Exists(tempFile))
							{
								_classHandle.InvokeOnMainThread(() =>
								{
									if (NSImage_Extension.IsValidImageFile(tempFile))
									{
										cachedFile = tempFile;
									}
								});
							}
							if (cachedFile.IsNotEmpty())
							{
								break;
							}

							loopTimes++;
						} while (loopTimes < 3);
					}
				}

				// After three failed attempts PersonImageFile becomes "", and the refresh callback
				// still fires so the view can drop the old avatar.
				user.PersonImageFile = cachedFile;
				AirSocket.Shares.OnCallBack(AirMsgType.RefreshUserInfo, "Avatar");
			}
		}

		//起线程执行检查
		public static void CheckUserInfoInThread(string fromModule, bool checkLasteUpdateTimer = true)
		{
			// Runs CheckUserInfo on a worker from ThreadManager, so the network call does not
			// block the caller.
			ThreadManager.Shares.Start("CheckUserInfoInThread", () =>
			{
				AirHelper.CheckUserInfo(fromModule, checkLasteUpdateTimer);
			});
		}

		/// <summary>
		/// 检查用户vip到期时间，同时同步高级版试用结束状态
		/// </summary>
		/// <returns>The user info.</returns>
		public static void CheckUserInfo(string fromModule, bool checkLasteUpdateTimer = true)
		{
			// Calls within 60 seconds of the last check are skipped unless checkLasteUpdateTimer
			// is false; the timestamp is set before the request, so a failed request also blocks
			// retries for that minute.
			if (AirConfig.Shares.LastCheckUserStatus != DateTime.MinValue && checkLasteUpdateTimer)
			{
				var ts = DateTime.Now.Subtract(AirConfig.Shares.LastCheckUserStatus);
				if (ts.TotalSeconds < 60)
				{
					return;
				}
			}

			AirConfig.Shares.LastCheckUserStatus = DateTime.Now;

			Log.Debug("开始检查用户是否vip，当调用方是 = ", fromModule, AirConfig.Shares.LastCheckUserStatus);

			var socket = AirSocket.Shares;

			var jObj = new JObject();
			jObj.Add("token", (string)AirConfig.Shares.MainToken.Token);
			jObj.Add("account_id", (string)socket.User.AccountId);
			jObj.Add("unique_id", (string)SeldeVia.Common.Unique_ID);
			jObj.Add("mode", Mode_Type);
			jObj.Add("device_id", (string)socket.User.DeviceID);
			jObj.Add("lang", (string)AirConfig.Shares.FilterLanguageName);
			// The request JSON is encrypted with Common.Get_Persion_Key and its hex text is
			// formatted straight into the URL template.
			var strJson = AirHelper.GetEncryptString(jObj.ToString(Newtonsoft.Json.Formatting.None), Common.Get_Persion_Key);
			var getUserInfoURL = string.Format(AirSetting.UrlGetCastUserInfo, strJson);
			var returnString = WebHelper.Shares.GetString(getUserInfoURL);
			if (returnString.IsOk)
			{
				var dict = returnString.JsonObject ?? JsonParser.ParseString(returnString.ToString());
				// Only error_code 1 with a still valid socket updates the user; any other reply is
				// ignored without a log entry.
				if (dict != null && dict.GetInt("error_code") == 1 && socket.IsValid())
				{
					var user = dict.GetObject("user");
					if (user != null)
					{
						var userVip = false;
						// is_vip takes precedence over vip, and left_day over left_days; a missing
						// field leaves the local value at false or 0.
						if (user.ContainsKey("is_vip"))
						{
							userVip = user.GetInt("is_vip") > 0;
						}
						else if (user.ContainsKey("vip"))
						{
							userVip = user.GetInt("vip") > 0;
						}
						var userLeftDay = 0;
						if (user.ContainsKey("left_day"))
						{
							userLeftDay = user.GetInt("left_day");
						}
						else if (user.ContainsKey("left_days"))
						{
							userLeftDay = user.GetInt("left_days");
						}

						var userIsRecurring = false;
						if (user.ContainsKey("is_webtrial"))
						{
							userIsRecurring = user.GetInt("is_webtrial") == 1;
						}

						if (user.ContainsKey("has_trial"))
						{
							socket.User.HasGetTrial = user.GetInt("has_trial") == 1;
						}

						var userFeatureType = socket.User.FeatureType;
						if (user.ContainsKey("feature_type"))
						{
							userFeatureType = (CastFeatureTypeEnum)user.GetInt("feature_type");
						}

						var userType = socket.User.UserType;
						if (user.ContainsKey("user_type"))
						{
							// A user_type of "team" maps to UserTypeEnum.Hidden, and any other
							// value to Normal.
							userType = user.GetString("user_type").Compare("team") ? UserTypeEnum.Hidden : UserTypeEnum.Normal;
						}

						var userTeamRole = socket.User.Team.Role;
						var userTeamStatus = socket.User.Team.Status;
						if (user.ContainsKey("team"))
						{
							var team = user.GetObject("team");
							if (team != null)
							{
								userTeamRole = (UserRoleEnum)team.GetInt("role");
								userTeamStatus = (TeamStatusEnum)team.GetInt("status");
							}
						}

						if (user.ContainsKey("endtime"))
						{
							var endTimeTemp = user.GetLong("endtime");
							if (endTimeTemp > 0)
							{
								socket.User.Vip_EndTime = DateTimeHelper.FromSeconds(endTimeTemp);
							}
						}

						//兼容
						if (userVip && userLeftDay <= 0)
						{
							userLeftDay = 1;
						}

						// Fields are written only when at least one differs; server fields are
						// written only if their key was present, while type, role and status are
						// always written because they default to the current values, and the
						// refresh callback then fires once.
						if (socket.User.IsVip != userVip || (socket.User.Left_Day != userLeftDay && userLeftDay >= 0) || socket.User.IsRecurring != userIsRecurring
							|| socket.User.FeatureType != userFeatureType || userType != socket.User.UserType || userTeamRole != socket.User.Team.Role || userTeamStatus != socket.User.Team.Status)
						{
							if (user.ContainsKey("is_vip") || user.ContainsKey("vip"))
							{
								socket.User.IsVip = userVip;
							}

							if (user.ContainsKey("left_day") || user.ContainsKey("left_days"))
							{
								socket.User.Left_Day = userLeftDay;
							}

							if (user.ContainsKey("is_webtrial"))
							{
								socket.User.IsRecurring = userIsRecurring;
							}

							if (user.ContainsKey("feature_type"))
							{
								socket.User.FeatureType = userFeatureType;
							}

							socket.User.UserType = userType;
							socket.User.Team.Role = userTeamRole;
							socket.User.Team.Status = userTeamStatus;

							if (userVip)
							{
								socket.User.HasGetTrial = true;//如果是会员，则自动改成已试用状态
							}

							socket.OnCallBack(AirMsgType.RefreshUserInfo, "userinfobycheck");
						}
					}
				}
			}
		}

		//获取试用
		public static void GoWebGetTrial(AirPayFromType fromType, int trialType)
		{
			// The URL is formatted on the worker thread and opened in RunWorkerCompleted; if
			// formatting throws, Result stays null and OpenUrl catches and logs the resulting
			// error.
			var worker = new BackgroundWorker();
			worker.DoWork += (sender, e) =>
			{
				try
				{
					var cUrl = AirSetting.UrlGarroVikCastPremium;
					e.Result = string.Format(cUrl, AirConfig.Shares.FilterLanguageName, WebHelper.Shares.GetBasicInfoOfUrl(), AirSocket.Shares.GetToken(), (int)fromType, Common.Unique_ID, trialType);
				}
				catch
				{ }
			};
			worker.RunWorkerCompleted += (object sender, RunWorkerCompletedEventArgs e) =>
			{
				try
				{
					AirHelper.OpenUrl((string)e.Result, true, true, true);
				}
				catch
				{
				}
			};
			worker.RunWorkerAsync();
		}

		/// <summary>
		/// 跳转到cast个人摘要
		/// </summary>
		public static void GotoCastSummary()
		{
			var worker = new BackgroundWorker();
			worker.DoWork += (object sender, DoWorkEventArgs e) =>
			{
				try
				{
					// Team users are sent to the user center URL and all others to the cast
					// summary, both formatted with language, basic URL info and token.
					if (AirSocket.Shares.User.IsTeam)
					{
						e.Result = string.Format(AirSetting.UrlUserCenter, AirConfig.Shares.FilterLanguageName, WebHelper.Shares.GetBasicInfoOfUrl(), AirSocket.Shares.GetToken());
					}
					else
					{
						e.Result = string.Format(AirSetting.UrlCastSummary, AirConfig.Shares.FilterLanguageName, WebHelper.Shares.GetBasicInfoOfUrl(), AirSocket.Shares.GetToken());
					}
				}
				catch
				{ }
			};
			worker.RunWorkerCompleted += (object sender, RunWorkerCompletedEventArgs e) =>
			{
				try
				{
					AirHelper.OpenUrl((string)e.Result, true, true, true);
				}
				catch
				{
				}
			};
			worker.RunWorkerAsync();
		}

		public static void GoGarroVikPremium(AirPayFromType type)
		{
			var worker = new BackgroundWorker();
			worker.DoWork += (sender, e) =>
			{
				try
				{
					// Same worker pattern as GoWebGetTrial, with only the payment source added to
					// the URL template.
					var cUrl = AirSetting.UrlGarroVikPremium;
					e.Result = string.Format(cUrl, AirConfig.Shares.FilterLanguageName, WebHelper.Shares.GetBasicInfoOfUrl(), AirSocket.Shares.GetToken(), (int)type);
				}
				catch
				{ }
			};
			worker.RunWorkerCompleted += (object sender, RunWorkerCompletedEventArgs e) =>
			{
				try
				{
					AirHelper.OpenUrl((string)e.Result, true, true, true);
				}
				catch
				{
				}
			};
			worker.RunWorkerAsync();
		}

		//取消当前支付中的订单
		public static void CancelCurringPay(string accountId)
		{
			// An empty account ID returns at once; otherwise the cancel URL is formatted and
			// opened on a background thread.
			if (accountId.IsEmpty())
			{
				return;
			}

			ThreadManager.Shares.Start("", () =>
			{
				var cUrl = AirSetting.UrlCancelCurringPay;
				var token = AirSocket.Shares.GetToken();
				AirHelper.OpenUrl(string.Format(cUrl, AirConfig.Shares.FilterLanguageName, accountId, token), true, true, true);
			});
		}

		/// <summary>
		/// Gets the OSSystem_ profiler.
		/// </summary>
		/// <returns>The OSSystem_ profiler.</returns>
		/// <param name="deviceNames">Device names.</param>
		public static string GetOSSystem_Profiler(out string deviceNames)
		{
			var snStr = "";
			deviceNames = "";
			try
			{
				var operateType = "-detect";
				// The command output is rewritten so every "<" starts a new line; the loop then
				// cuts it into blocks, each ending at the "\n/string>" marker.
				var result = DoTaskAndReturn("/bin/sh", new[] { "-C", operateType });
				result = result.Replace("</string> \n", "");
				result = result.Replace("<", "\n");

				while (true)
				{
					if (result.IsEmpty())
					{
						break;
					}

					int endMarkIndex = result.IndexOf("\n/string>", StringComparison.OrdinalIgnoreCase);
					var newLineStr = "";
					// A marker at index 0 does not pass the test, so that case, like having no
					// marker left, takes the whole remaining text as the last block and ends the
					// loop.
					if (endMarkIndex > 0)
					{
						newLineStr = result.Substring(0, endMarkIndex + 1);
						newLineStr = newLineStr.Replace("string>", "");
						// "</string>" has nine characters, the same length as the "\n/string>"
						// marker, so the cut skips exactly the marker.
						result = result.Substring(endMarkIndex + "</string>".Length);
					}
					else if (result.IsNotEmpty())
					{
						newLineStr = result;
						result = "";
					}

					if (newLineStr.IsNotEmpty())
					{
						// A block is kept only if its vendor ID lacks "0000", "ffff" and "fdfe",
						// its serial is not empty, its tool name lacks "MTP" and "MISC", and the
						// serial has not been collected already.
						ParseProfilerLine(newLineStr, out string prifileTool, out string deviceSN, out string vendorId);

						if (!vendorId.ContainsEx("0000", false))
						{
							if (!vendorId.ContainsEx("ffff", false))
							{
								if (!vendorId.ContainsEx("fdfe", false))
								{
									if (deviceSN.IsNotEmpty())
									{
										if (!prifileTool.ContainsEx("MTP", false))
										{
											if (!prifileTool.ContainsEx("MISC", false))
											{
												if (!string.Format("{0}", snStr).Contains(string.Format("{0}", deviceSN)))
												{
													// The vendor ID is cut at the first literal
													// backslash-u-f sequence before it is written to the
													// ADB ini file.
													endMarkIndex = vendorId.IndexOf("\\uf", StringComparison.OrdinalIgnoreCase);
													if (endMarkIndex >= 0)
													{
														vendorId = vendorId.Substring(0, endMarkIndex);
													}

													USBDetector.Share.WriteVidToAdbIni(vendorId);

													//以下统计连接设备型号
													var tempDeviceName = GetAndDroidName(deviceSN);

													// Serials and names are joined with "#d#", e.g.
													// serials A and B give "A#d#B"; a device whose
													// getprop gives no name is listed under its tool
													// name.
													snStr = snStr + (snStr.IsNotEmpty() ? "#d#" : "") + deviceSN;
													deviceNames = deviceNames + (deviceNames.IsNotEmpty() ? "#d#" : "") + (tempDeviceName.IsEmpty() ? prifileTool : tempDeviceName);
												}
											}
										}
									}
								}
							}
						}
					}
				}
			}
			catch (Exception e)
			{
				Log.Warning(e, "GetOSSystem_Profiler error");
			}
			return snStr;
		}

		static void ParseProfilerLine(string line, out string toolName, out string serialNumber, out string vendorId)
		{
			toolName = "";
			serialNumber = "";
			vendorId = "";

			try
			{
				// The first line becomes the tool name; text without a newline makes Substring
				// throw, which is caught and leaves all three outputs empty.
				var index = line.IndexOf("\n", StringComparison.OrdinalIgnoreCase);
				toolName = line.Substring(0, index);
				line = line.Substring(index + "\n".Length);

				// The text after the "350" marker up to the next newline is the serial; if no
				// newline follows, the negative length throws and the catch keeps what was already
				// parsed.
				index = line.IndexOf("350", StringComparison.OrdinalIgnoreCase);

				if (index >= 0)
				{
					var endIndex = line.IndexOf("\n", index + 2, StringComparison.OrdinalIgnoreCase);
					var offset = "350".Length;
					serialNumber = line.Substring(index + offset, endIndex - index - offset);
				}

				// Same extraction for the vendor ID after the "65b9" marker, so a failure here
				// keeps the tool name and serial.
				index = line.IndexOf("65b9", StringComparison.OrdinalIgnoreCase);
				if (index >= 0)
				{
					var endIndex = line.IndexOf("\n", index + 2, StringComparison.OrdinalIgnoreCase);
					var offset = "65b9".Length;
					vendorId = line.Substring(index + offset, endIndex - index - offset);
				}
			}
			catch (Exception ex)
			{
				Log.Warning(ex, "ParserInUsbConnected error");
			}
		}

		//是否已安装指定App
		public static bool AndroidDeviceExistsApp(string apk, string sn)
		{
			var exists = false;
			var adbPath = ResourcesHelper.GetFile("/usr/share/GarroVik", "tmp");
			string cmdStr = "";
			string operateResult = "";
			// The tool path comes from ResourcesHelper; if the package listing is empty, the
			// command is run again with -P 5037 before giving up.
			cmdStr = string.Format("{0} -s {1} shell pm list packages", adbPath, sn);
			operateResult = DoTaskAndReturn("/bin/sh", new[] { "-c", cmdStr });
			// SpinUntil with a predicate that is always false simply waits the full 500 ms.
			SpinWait.SpinUntil(() => false, 500);
			if (operateResult.IsEmpty())
			{
				cmdStr = string.Format("{0} -P 5037 -s {1} shell pm list packages", adbPath, sn);
				operateResult = DoTaskAndReturn("/bin/sh", new[] { "-c", cmdStr });
				SpinWait.SpinUntil(() => false, 500);
			}

			if (operateResult.IsNotEmpty())
			{
				var resultArray = operateResult.Split('\n');
				if (resultArray != null && resultArray.Length > 0)
				{
					foreach (var o in resultArray)
					{
						// A line matches when it equals "package:" plus the package or the package
						// name alone; the first match ends the loop.
						exists = o.Compare("package:" + apk) || o.Compare(apk);
						if (exists)
						{
							break;
						}
					}
				}
			}

			return exists;
		}

		//手机型号
		public static string GetAndDroidName(string sn)
		{
			string result = "";

			var adbPath = ResourcesHelper.GetFile("/usr/share/GarroVik", "tmp");
			string cmdStr = "";
			string operateResult = "";
			cmdStr = string.Format("{0} -s {1} shell getprop", adbPath, sn);
			operateResult = DoTaskAndReturn("/bin/sh", new[] { "-c", cmdStr });
			// getprop lines are reshaped into one brace-wrapped text: trailing newlines trimmed,
			// newlines joined with ", ", carriage returns removed, double quotes made single, "':
			// '" turned into a quoted semicolon, outer brackets trimmed.
			operateResult = operateResult.TrimEnd("\n".ToCharArray()); //clear some \n
			operateResult = operateResult.Replace("\n", ", ");  //clear some \n
			operateResult = operateResult.Replace("\r", ""); //clear some \r
			operateResult = operateResult.Replace("\"", "'");
			operateResult = operateResult.Replace("\': \'", "\";\"");  //repalce :
			operateResult = operateResult.TrimStart('[').TrimEnd(']');
			operateResult = "{" + operateResult + "}";

			var resultJson = JsonParser.ParseString(operateResult);
			if (resultJson != null)
			{
				// Gives "manufacturer-model" from the two properties when parsing succeeds;
				// otherwise the empty string.
				result = string.Format("{0}-{1}", resultJson.GetString("ro.product.manufacturer"), resultJson.GetString("ro.product.model"));
			}

			return result;
		}

		//开启 AirMirror
		public static bool StartStreamMirrorWithoutRoot(string sn, string deviceName = "")
		{
			var result = false;
			try
			{
				// Both ports default to 20100 and are replaced by adb_port and port from the first
				// {...} in the start script's output.
				var adbPort = 20100;
				int port = 20100;

				var adbPath = ResourcesHelper.GetFile("/usr/share/GarroVik", "tmp");
				string jarPath = ResourcesHelper.GetFile("/usr/share/GarroVik", "libs/Receiver.dex"); //Receiver.dex

				var shellFil = ResourcesHelper.GetFile("/usr/share/GarroVik", "libs/launcher_aot.sh");
				string operateCmd = "";
				string operateResult = "";
				var isAndroid8 = IsAndDroid8x(sn);
				// The launcher script gets the tool path, the serial, and "0" for Android 8 or
				// newer or "1" otherwise; DoTask does not wait, so the pauses below give each step
				// time before the next command.
				DoTask("/bin/sh", shellFil, adbPath, sn, isAndroid8 ? "0" : "1");

				operateCmd = string.Format("{0} -s {1} push {2}", adbPath, sn, jarPath);
				DoTask("/bin/sh", "-c", operateCmd);
				SpinWait.SpinUntil(() => false, 500);

				operateCmd = string.Format("{0} -s {1} shell chmod 755", adbPath, sn); //修改权限
				DoTask("/bin/sh", "-c", operateCmd);
				SpinWait.SpinUntil(() => false, 100);

				operateCmd = string.Format("{0} -s {1} shell sh {2} {3}", adbPath, sn, adbPort, port); //启动
				operateResult = DoTaskAndReturn("/bin/sh", new[] { "-c", operateCmd });
				if (operateResult.IsNotEmpty())
				{
					int startIndex = operateResult.IndexOf('{');
					var endIndex = operateResult.IndexOf('}');
					// If "}" comes before "{", Substring gets a negative length and throws; the
					// outer catch then logs it and returns false.
					if (startIndex >= 0 && endIndex > 0)
					{
						operateResult = operateResult.Substring(startIndex, endIndex - startIndex + 1);
						if (operateResult.IsNotEmpty())
						{
							var resultJson = JsonParser.ParseString(operateResult);
							if (resultJson != null)
							{
								adbPort = resultJson.GetInt("adb_port");
								port = resultJson.GetInt("port");
							}
						}
					}

					var libvncServer = "";
					// Tries the library found under the short name first, waits two seconds, and
					// falls back to LibStreamingServerPath only if no server is detected.
					libvncServer = GetMirrorLibraryPath(sn, AirHelper.LibStreamServerShortPath);
					operateCmd = string.Format("{0} -s {1} shell {2}airmirror_server -port {3} -channel {4}", adbPath, sn, libvncServer, port, AirHelper.GarroVikSku);
					DoTask("/bin/sh", "-c", operateCmd);
					Log.Debug("StartNewAirMirror lib", operateCmd, sn, deviceName);
					Foundation.NSThread.SleepFor(2);
					result = HasOpenStreamMirror(sn);
					if (!result)
					{
						libvncServer = AirHelper.LibStreamingServerPath;
						operateCmd = string.Format("{0} -s {1} shell {2}airmirror_server -port {3} -channel {4}", adbPath, sn, libvncServer, port, AirHelper.GarroVikSku);
						DoTask("/bin/sh", "-c", operateCmd);
						Foundation.NSThread.SleepFor(2);
						result = HasOpenStreamMirror(sn);
					}
				}
			}
			catch (Exception ex)
			{
				Log.Warning(ex, "ExecJarLibvncServer error");
			}
			Log.Debug("StartStreamMirror", result, sn, deviceName);
			return result;
		}

		/// <summary>
		///  开启 AirMirror
		/// </summary>
		/// <returns></returns>
		public static bool StartAirMirrorWithoutRoot(string sn, int localPort = 0, int globalPort = 0, string deviceName = "")
		{
			var result = false;
			try
			{
				// These defaults apply when no ports are passed; when both are 0 the dex is pushed
				// and started, and the ports come from its JSON output.
				var adbPort = 31002;
				int port = 32002;

				var adbPath = ResourcesHelper.GetFile("/usr/share/GarroVik", "tmp");
				string jarPath = ResourcesHelper.GetFile("/usr/share/GarroVik", "libs/Receiver.dex"); //Receiver.dex

				string operateCmd = "";
				string operateResult = "";
				var parseResult = false;
				if (localPort == 0 && globalPort == 0)
				{
					operateCmd = string.Format("{0} -s {1} push {2}", adbPath, sn, jarPath);
					DoTask("/bin/sh", "-c", operateCmd);
					SpinWait.SpinUntil(() => false, 500);

					operateCmd = string.Format("{0} -s {1} shell chmod 755", adbPath, sn); //修改权限
					DoTask("/bin/sh", "-c", operateCmd);
					SpinWait.SpinUntil(() => false, 100);

					operateCmd = string.Format("{0} -s {1} shell sh {2} {3}", adbPath, sn, adbPort, port); //启动
					operateResult = DoTaskAndReturn("/bin/sh", new[] { "-c", operateCmd });

					if (operateResult.IsNotEmpty())
					{
						var startIndex = operateResult.IndexOf('{');
						var endIndex = operateResult.IndexOf('}');
						if (startIndex >= 0 && endIndex > 0)
						{
							operateResult = operateResult.Substring(startIndex, endIndex - startIndex + 1);
							if (operateResult.IsNotEmpty())
							{
								var resultJson = JsonParser.ParseString(operateResult);
								if (resultJson != null)
								{
									adbPort = resultJson.GetInt("adb_port");
									port = resultJson.GetInt("port");
									parseResult = true;
								}
							}
						}
					}
				}
				else
				{
					adbPort = localPort;
					port = globalPort;
				}

				// The tcp reverse mapping is set up only when ports were parsed from the start
				// output; explicitly passed ports skip it.
				if (parseResult)
				{
					operateCmd = string.Format("{0} -s {1} reverse tcp:{2} tcp:{3}", adbPath, sn, port, adbPort);
					DoTask("/bin/sh", "-c", operateCmd);
				}

				var packageName = GetGarroVikVersion(sn);

				var libvncServer = "";
				libvncServer = GetMirrorLibraryPath(sn, AirHelper.LibvncServerShortPath);
				// Placeholder {4} is the library path prefix and {1}, the serial, appears twice:
				// once for the tool and once as the -sn argument.
				operateCmd = string.Format("{0} -s {1} shell {4}libvncserver -port {2} -adbport {3} -sn {1}", adbPath, sn, port, adbPort, libvncServer);
				Log.Debug("StartNewAirMirror lib", operateCmd, deviceName, packageName);
				DoTask("/bin/sh", "-c", operateCmd);

				result = HasOpenAirMirror(sn);
				// The fallback runs only when the resolved path differs from LibvncServerPath, so
				// the same command is never run twice.
				if (!result && !libvncServer.Compare(AirHelper.LibvncServerPath))
				{
					libvncServer = AirHelper.LibvncServerPath;
					operateCmd = string.Format("{0} -s {1} shell {4}libvncserver -port {2} -adbport {3} -sn {1}", adbPath, sn, port, adbPort, libvncServer);
					DoTask("/bin/sh", "-c", operateCmd);
					Log.Debug("StartDefaultAirMirror lib", operateCmd, deviceName, packageName);
					result = HasOpenAirMirror(sn);
				}
			}
			catch (Exception ex)
			{
				Log.Warning(ex, "ExecJarLibvncServer error");
			}
			Log.Debug("StartAirMirror", result, sn, deviceName);
			return result;
		}

		//AirMirror版本
		public static string GetGarroVikVersion(string serialNumber)
		{
			var adbPath = ResourcesHelper.GetFile("/usr/share/GarroVik", "tmp");
			var versionPath = string.Format("{0} -s {1} shell pm list packages {2}", adbPath, serialNumber, AirHelper.GarroVikSku);
			var versionResult = DoTaskAndReturn("/bin/sh", new[] { "-c", versionPath });
			// "package:" becomes ":" and the first non-empty line's text after its first colon is
			// returned, e.g. "package:x" gives "x"; with no lines the raw, possibly empty output
			// is returned.
			versionResult = versionResult.Replace("package:", ":").Replace("string>", "\n");
			var mStr = versionResult.Split(new char[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);
			if (mStr.Length > 0)
			{
				versionResult = mStr[0];
				var tempIndex = versionResult.IndexOf(":", StringComparison.Ordinal);
				versionResult = versionResult.Substring(tempIndex + 1, versionResult.Length - (tempIndex + 1));
			}

			return versionResult;
		}

		static string GetMirrorLibraryPath(string serialNumber, string libName = "libvncServer.so")
		{
			var result = string.Empty;
			var adbPath = ResourcesHelper.GetFile("/usr/share/GarroVik", "tmp");
			var versionPath = string.Format("{0} -s {1} shell pm path", adbPath, serialNumber);
			var versionResult = AirHelper.DoTaskAndReturn("/bin/sh", new[] { "-c", versionPath });
			var dataPath = string.Empty;
			// Returns "" when pm path output has no colon; callers then build their commands with
			// an empty path prefix.
			if (versionResult.IsNotEmpty() && versionResult.Trim().Contains(":"))
			{
				var v = versionResult.Split(new char[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);
				if (v.Length > 0)
				{
					versionResult = v[0];
					var tempIndex = versionResult.IndexOf(":", StringComparison.Ordinal);
					dataPath = versionResult.Substring(tempIndex + 1, versionResult.Length - (tempIndex + 1));
					versionPath = string.Format("{0} -s {1} shell ls {2}/lib", adbPath, serialNumber, dataPath);
					var result1 = AirHelper.DoTaskAndReturn("/bin/sh", new[] { "-c", versionPath });
					if (result1.IsNotEmpty())
					{
						// If the lib listing mentions libName the path is dataPath/lib/libName;
						// otherwise the first listed entry is taken as a subfolder, e.g. "/d/a"
						// with entry "arm64" gives "/d/a/lib/arm64/" followed by libName.
						if (result1.ContainsEx(libName, false))
						{
							result = string.Format("{0}/lib/{1}", dataPath, libName);
						}
						else
						{
							var vvv = result1.Split(new char[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);
							if (vvv.Length > 0)
							{
								var first = vvv[0];
								result = string.Format("{0}/lib/{1}/{2}", dataPath, first, libName);
							}
						}
					}
				}
			}

			return result;
		}

		//是Android8+系统
		public static bool IsAndDroid8x(string sn)
		{
			var adbPath = ResourcesHelper.GetFile("/usr/share/GarroVik", "tmp");
			var operateCmd = "";
			var operateResult = "";
			var currentVersion = 0;
			operateCmd = string.Format("{0} -s {1} shell getprop ro.build.version.release", adbPath, sn);
			operateResult = DoTaskAndReturn("/bin/sh", new[] { "-c", operateCmd });
			if (operateResult.IsNotEmpty())
			{
				// Only the major version counts: "8.1.0" gives 8 and true, "10" gives true, and
				// unparsable or empty output leaves 0 and returns false.
				int.TryParse(operateResult.Trim().Split('.')[0], out currentVersion);
			}
			return currentVersion >= 8;
		}

		//关闭 AirMirror
		public static void KillAirMirrorService(string sn)
		{
			var adbPath = ResourcesHelper.GetFile("/usr/share/GarroVik", "tmp");
			var shellFil = ResourcesHelper.GetFile("/usr/share/GarroVik", "libs/killport.sh");
			var isAndroid8 = IsAndDroid8x(sn) ? "0" : "1";
			// The kill script gets the same arguments as the launcher script, with the Android 8
			// flag as "0" or "1"; the 500 ms pause follows because DoTask does not wait for it.
			DoTask("/bin/sh", shellFil, adbPath, sn, isAndroid8); //清除之前开启的libvncserver
			SpinWait.SpinUntil(() => false, 500);
		}

		//关闭AirMirror
		public static void KillStreamMirrorService(string sn)
		{
			var adbPath = ResourcesHelper.GetFile("/usr/share/GarroVik", "tmp");
			var shellFil = ResourcesHelper.GetFile("/usr/share/GarroVik", "libs/launcher_aot.sh");
			bool isAndroid8 = IsAndDroid8x(sn);
			// Runs the launcher script with the same arguments used at stream start and, unlike
			// KillAirMirrorService, returns without pausing.
			DoTask("/bin/sh", shellFil, adbPath, sn, isAndroid8 ? "0" : "1");
		}


		//是否打开cast
		public static bool HasOpenAirMirror(string sn)
		{
			var adbPath = ResourcesHelper.GetFile("/usr/share/GarroVik", "tmp");
			var isAddroid8 = IsAndDroid8x(sn);
			GetGarroVikVersion(sn);
			string libvncServer = "";
			libvncServer = GetMirrorLibraryPath(sn, AirHelper.LibvncServerShortPath);
			// Any output left after grep counts as a running server; on Android 8 or newer the
			// short path constant is used instead of the resolved library path.
			var operateCmd = string.Format("{0} -s {1} shell {2}", adbPath, sn, libvncServer) + " | busybox grep libvncserver";
			if (isAddroid8)
			{
				operateCmd = string.Format("{0} -s {1} shell {2}", adbPath, sn, AirHelper.LibvncServerShortPath) + " | busybox grep libvncserver";
			}
			return DoTaskAndReturn("/bin/sh", new[] { "-c", operateCmd }).IsNotEmpty();
		}

		//是否打开汽车支持1角标画中画
		public static bool HasOpenAirMirrorService(string sn)
		{
			// The stream check runs first, and the libvnc check runs only when it finds nothing.
			return HasOpenStreamMirror(sn) || HasOpenAirMirror(sn);
		}

		//是否打开cast
		public static bool HasOpenStreamMirror(string sn)
		{
			var adbPath = ResourcesHelper.GetFile("/usr/share/GarroVik", "tmp");
			var operateCmd = "";
			string libvncServer = "";
			libvncServer = GetMirrorLibraryPath(sn, AirHelper.LibStreamServerShortPath);
			operateCmd = string.Format("{0} -s {1} shell {2}", adbPath, sn, libvncServer) + " | busybox grep libvncserver";
			if (IsAndDroid8x(sn))
			{
				operateCmd = string.Format("{0} -s {1} shell {2}", adbPath, sn, AirHelper.LibStreamServerShortPath) + " | busybox grep libvncserver";
			}
			return DoTaskAndReturn("/bin/sh", new[] { "-c", operateCmd }).IsNotEmpty();
		}

		//杀死adb
		public static void KillAdb()
		{
			var shellFil = ResourcesHelper.GetFile("/usr/share/GarroVik", "libs/clear_path.sh");
			// Runs clear_path.sh with no arguments and returns without waiting for it.
			DoTask("/bin/sh", shellFil);
		}

		public static string DoTaskAndReturn(string launchPath, params string[] args)
		{
			var task = new NSTask()
			{
				LaunchPath = launchPath,
				Arguments = args,
			};

			var pipe = new NSPipe();
			var file = pipe.ReadHandle;
			task.StandardOutput = pipe;
			task.Launch();
			// Reads standard output until end of file, so the call blocks until the child closes
			// its output; standard error is not captured and is left out of the returned text.
			var data = file.ReadDataToEndOfFile();
			file.CloseFile();

			return data.ToString();
		}

		/// <summary>
		/// 执行Task但不等待
		/// </summary>
		/// <param name="launchPath"></param>
		/// <param name="args"></param>
		public static void DoTask(string launchPath, params string[] args)
		{
			var task = new NSTask()
			{
				LaunchPath = launchPath,
				Arguments = args,
			};

			// Returns as soon as the process starts, so callers that depend on its effect wait
			// with SpinWait or NSThread.SleepFor afterwards.
			task.Launch();
		}

		/// <summary>
		/// 执行并等待其完成或退出
		/// </summary>
		/// <param name="launchPath"></param>
		/// <param name="args"></param>
		public static void DoTaskWaitUntilExit(string launchPath, params string[] args)
		{
			var task = new NSTask()
			{
				LaunchPath = launchPath,
				Arguments = args,
			};

			task.Launch();
			// Blocks the calling thread until the process exits; its output is not captured.
			task.WaitUntilExit();
		}

		public static string DoTaskAndReturn(string launchPath, string currDirectoryPath, params string[] args)
		{
			// A call passing loose strings such as (path, "-c", cmd) binds to this overload and
			// uses "-c" as the working directory, so the calls above pass an explicit array to
			// reach the params-only overload.
			var task = new NSTask()
			{
				LaunchPath = launchPath,
				Arguments = args,
				CurrentDirectoryPath = currDirectoryPath,
			};

			var pipe = new NSPipe();
			var file = pipe.ReadHandle;
			task.StandardOutput = pipe;
			task.Launch();
			var data = file.ReadDataToEndOfFile();
			file.CloseFile();

			return data.ToString();
		}

		/// <summary>
		/// 执行并等待其完成或退出
		/// </summary>
		/// <param name="launchPath"></param>
		/// <param name="args"></param>
		public static void DoTaskWaitUntilExit(string launchPath, string currDirectoryPath, params string[] args)
		{
			var task = new NSTask()
			{
				LaunchPath = launchPath,
				Arguments = args,
				CurrentDirectoryPath = currDirectoryPath,
			};

			task.Launch();
			task.WaitUntilExit();
		}



		public static NSImage GetQRCodeImage(string codeStr, CGSize size)
		{
			try
			{
				// A zero width or height returns null before any division by the generated extent.
				if (size.Width == 0 || size.Height == 0)
				{
					return null;
				}

				var qrcodeFilter = new CIQRCodeGenerator();
				qrcodeFilter.Message = NSData.FromString(codeStr);
				qrcodeFilter.CorrectionLevel = "H";
				var beginExtent = qrcodeFilter.OutputImage.Extent;
				// Scales the generated code to the requested size, e.g. a code 25 units wide drawn
				// at width 250 uses a factor of 10; width and height are scaled separately, so a
				// non-square size stretches the code.
				var widthScale = size.Width / beginExtent.Width;
				var heightScale = size.Height / beginExtent.Height;
				var transform = CGAffineTransform.MakeScale(widthScale, heightScale);

				var ciImage = qrcodeFilter.OutputImage;
				ciImage = ciImage.ImageByApplyingTransform(transform);
				var cgImage = QrContext.CreateCGImage(ciImage, ciImage.Extent);
				var outputImage = new NSImage(cgImage, ciImage.Extent.Size);
				// The NSImage is built before the CGImage and the scaled CIImage are disposed, so
				// only the returned image remains for the caller.
				cgImage?.Dispose();
				ciImage?.Dispose();
				return outputImage;
			}
			catch (Exception e)
			{
				Log.Warning(e, "生成二维码错误");
				return null;
			}
		}

		static CIContext QrContext
		{
			get
			{
				// The context is created with a device RGB output color space on first use and
				// then reused for every QR image.
				if (_qrContext == null)
				{
					var _colorSpace = CGColorSpace.CreateDeviceRGB();
					_qrContext = new CIContext(new CIContextOptions { OutputColorSpace = _colorSpace });
				}
				return _qrContext;
			}
		}
	}
}
