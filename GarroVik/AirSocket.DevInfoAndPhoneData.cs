/*
 * Handles two kinds of exchange with a paired phone: announcing this computer to it, and fetching
 * data from it. SendDevInfoRequest and PushPCInfo build JSON envelopes for the signed-in account
 * and hand them off, or put them in push and update URLs. GetDataFromPhone sends a request either
 * directly over the LAN or through the WAN channel. On the WAN path it waits on an event stored in
 * dic under the device ID plus a pid, then reads the reply that autoRegeistDic holds under the
 * same key. Replies are then checked against the device's Token7bb and may be retried once after a
 * ping.
 */
using SeldeVia;
using Foundation;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Serilog;
using SuperSocket.ClientEngine;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Data;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Security;
using System.Runtime.CompilerServices;
using System.Security;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading;

namespace GarroVik
{
	public partial class AirSocket : NSObject
	{
		/// <summary>
		/// Expression-bodied, so Common.Get_Persion_Key is read again on every access.
		/// </summary>
		public static byte[] PKey => Common.Get_Persion_Key;

		//
		// Summary:
		//     請求發送裝置資訊更改包
		//
		// Returns:
		//     false：发送失败，true：发送成功
		public bool SendDevInfoRequest(AirDevice dev, int intExpire)
		{
			// With no signed-in user nothing is sent, yet true is returned, so callers see this as
			// a success.
			if (user == null || user.IsEmpty)
			{
				return true;
			}
			string requestType = GForce2BMV.TrBgOFDKJ3V(40638);
			// The body carries the current Unix seconds, the request type, the account ID (empty
			// when missing) and AirEncryption.ShareInstance.PublicKey.
			JObject value = new JObject
			{
				{
					GForce2BMV.TrBgOFDKJ3V(40696),
					DateTimeHelper.CurrentUnixSeconds
				},
				{
					GForce2BMV.TrBgOFDKJ3V(40706),
					requestType
				},
				{
					GForce2BMV.TrBgOFDKJ3V(40716),
					user?.AccountId ?? ""
				},
				{
					GForce2BMV.TrBgOFDKJ3V(40740),
					AirEncryption.ShareInstance.PublicKey
				}
			};
			// bPush is false here, and whatever SendDeviceInfoData reports is returned unchanged.
			return SendDeviceInfoData(dev, value, GForce2BMV.TrBgOFDKJ3V(40758), intExpire, bPush: false);
		}

		public void PushPCInfo()
		{
			// Without a signed-in user this returns silently and no request is made.
			if (user == null || user.IsEmpty)
			{
				return;
			}
			try
			{
				// The inner payload holds the computer name, local IP, file server port and
				// account ID. The envelope below nests it under one key.
				JObject jObject = new JObject
				{
					{
						GForce2BMV.TrBgOFDKJ3V(340476),
						Common.GetComputerName()
					},
					{
						GForce2BMV.TrBgOFDKJ3V(198),
						Common.GetIPAddress()
					},
					{
						GForce2BMV.TrBgOFDKJ3V(340490),
						AirFileServer.FILE_SERVER_PORT
					},
					{
						GForce2BMV.TrBgOFDKJ3V(40716),
						user?.AccountId ?? ""
					}
				};
				JObject value = new JObject
				{
					{
						GForce2BMV.TrBgOFDKJ3V(40696),
						AirCommon.CreatePid()
					},
					{
						GForce2BMV.TrBgOFDKJ3V(40706),
						GForce2BMV.TrBgOFDKJ3V(340504)
					},
					{
						GForce2BMV.TrBgOFDKJ3V(59610),
						jObject
					}
				};
				// The seven values fill the placeholders of AirSetting.UrlPushToDevice in order.
				// The JSON envelope is URL-encoded before insertion, and the last value comes from
				// PushVerify over the account ID.
				string text = string.Format(AirSetting.UrlPushToDevice, new object[7]
				{
					AirSetting.UrlPostNoPrivate(user?.AccountId ?? ""),
					AirConfig.Shares.AppType,
					user?.AccountId ?? "",
					GForce2BMV.TrBgOFDKJ3V(304826),
					WebHelper.Shares.UrlEncode(value.ToString()),
					GForce2BMV.TrBgOFDKJ3V(40514),
					PushVerify(user?.AccountId ?? "")
				});
				text = WebHelper.Shares.AppendBasicInfoToUrl(text, bAddToken: true, bAddCountry: true);
				// The response is ignored. Both requests share one try, so an exception in this
				// push skips the PC update request that follows.
				WebHelper.Shares.GetString(text, strTimeSession);
				string url = string.Format(AirSetting.UrlUpdatePC, strDeviceID, Common.GetMacAddress(), Common.GetIPAddress(), AirFileServer.FILE_SERVER_PORT);
				url = WebHelper.Shares.AppendBasicInfoToUrl(url, bAddToken: true, bAddCountry: true);
				WebHelper.Shares.GetString(url, strTimeSession);
			}
			catch (Exception exception)
			{
				// Any failure is logged as a warning and not rethrown, so callers cannot tell
				// whether the push happened.
				Log.Warning(exception, GForce2BMV.TrBgOFDKJ3V(349138));
			}
		}

		private void RestartPushListenSilently1()
		{
			// The four wrappers differ only in the reason string passed; all of them turn logging
			// off.
			RestartPushListen(bLog: false, GForce2BMV.TrBgOFDKJ3V(344448));
		}

		private void RestartPushListenSilently2()
		{
			RestartPushListen(bLog: false, GForce2BMV.TrBgOFDKJ3V(344626));
		}

		private void RestartPushListenSilently3()
		{
			RestartPushListen(bLog: false, GForce2BMV.TrBgOFDKJ3V(345432));
		}

		private void RestartPushListenSilently4()
		{
			RestartPushListen(bLog: false, GForce2BMV.TrBgOFDKJ3V(348288));
		}

		public ExecuteResult GetDataFromPhone(AirDevice dev, string url)
		{
			// 15 and 30 match the default LAN and WAN timeouts of the full overload.
			return GetDataFromPhone(dev, url, 15, 30, canRetry: true);
		}

		public ExecuteResult GetDataFromPhone(AirDevice dev, string url, bool canRetry)
		{
			return GetDataFromPhone(dev, url, 15, 30, canRetry);
		}

		public ExecuteResult GetDataFromPhone(AirDevice dev, string url, bool canRetry, bool ignoreVerify7bb)
		{
			return GetDataFromPhone(dev, url, 15, 30, canRetry, ignoreVerify7bb);
		}

		public ExecuteResult GetDataFromPhone(AirDevice dev, string url, bool canRetry, int lanTimeout, int wanTimeout)
		{
			// Only this overload replaces non-positive timeouts, for example lanTimeout 0 becomes
			// 15.
			if (lanTimeout <= 0)
			{
				lanTimeout = 15;
			}
			if (wanTimeout <= 0)
			{
				wanTimeout = 30;
			}
			return GetDataFromPhone(dev, url, lanTimeout, wanTimeout, canRetry);
		}

		public ExecuteResult GetDataFromPhone(AirDevice dev, string url, string jsonParam, string wanUrl)
		{
			// jsonParam is used as the body of the LAN GET, and a non-empty wanUrl replaces url on
			// the WAN path.
			return GetDataFromPhone(dev, url, 15, 30, canRetry: true, ignoreVerify7bb: false, null, jsonParam, wanUrl);
		}

		public ExecuteResult GetDataFromPhone(AirDevice dev, string url, NameValueCollection postData)
		{
			return GetDataFromPhone(dev, url, 15, 30, canRetry: true, ignoreVerify7bb: false, postData);
		}

		public ExecuteResult GetDataFromPhone(AirDevice dev, string url, int inLanTimeOut = 15, int inWanTimeOut = 30, bool canRetry = true, bool ignoreVerify7bb = false, NameValueCollection postData = null, string jsonParam = "", string wanUrl = "", bool allowLinkDevice = true)
		{
			// Runs at most two request passes. If the reply fails the token check, the token is
			// cleared, a ping is sent, and on success the request is made once more with
			// verification off.
			ExecuteResult executeResult = ExecuteResult.Empty;
			string empty = string.Empty;
			try
			{
				bool bUnlockAndGetToken = false;
				do
				{
					if (!dev.IsAlive)
					{
						break;
					}
					// On the second pass bUnlockAndGetToken is true, which forces canRetry false
					// and stops the loop after that pass.
					canRetry &= !bUnlockAndGetToken;
					string text = url;
					if (dev.Status == AirDeviceStatus.Lan)
					{
						// The LAN URL is built from the device IP, port, path, token and E2EE
						// state. The fourth value picks one of two strings, depending on whether
						// the path already contains the first.
						text = string.Format(GForce2BMV.TrBgOFDKJ3V(349162), dev.NetOption.IPAddress, dev.NetOption.Port, url, text.Contains(GForce2BMV.TrBgOFDKJ3V(185418)) ? GForce2BMV.TrBgOFDKJ3V(88516) : GForce2BMV.TrBgOFDKJ3V(185418), dev.Token7bb, dev.E2eeState);
						if (dev.EnableE2ee)
						{
							// Encryption wraps the finished URL, token included, so it must come
							// after formatting.
							text = AirHelper.GetEncryptE2eeForUri(dev, text);
						}
						ExecuteResult executeResult2 = new ExecuteResult();
						if (postData != null)
						{
							byte[] data = postData.ToUploadBytes(dev);
							executeResult2 = WebHelper.Shares.PostDataWithoutJToken(text, data, inLanTimeOut);
						}
						else
						{
							string strJson = jsonParam.IsNotEmpty() ? jsonParam : "";
							executeResult2 = WebHelper.Shares.GetStringWithoutJtoken(text, inLanTimeOut, strJson);
						}
						executeResult.Code = executeResult2.Code;
						// An inner code of 1 means success and becomes 0. Any other code is copied
						// along with its message, so an inner 3 stays 3.
						if (executeResult2.Code == 1)
						{
							empty = executeResult2.ToString();
							executeResult.Code = 0;
						}
						else
						{
							executeResult.Message = executeResult2.Message;
						}
					}
					else if (dev.Status == AirDeviceStatus.Wan)
					{
						// text2 receives the pid that keys the awaited reply.
						string text2 = string.Empty;
						if (!wanUrl.IsEmpty())
						{
							text = wanUrl;
						}
						text = string.Format(GForce2BMV.TrBgOFDKJ3V(349254), text, text.Contains(GForce2BMV.TrBgOFDKJ3V(185418)) ? GForce2BMV.TrBgOFDKJ3V(88516) : GForce2BMV.TrBgOFDKJ3V(185418), dev.Token7bb, dev.E2eeState);
						// Unlike PushPCInfo, no token is appended to the WAN URL; only the country
						// is.
						text = WebHelper.Shares.AppendBasicInfoToUrl(text, bAddToken: false, bAddCountry: true);
						if (postData != null)
						{
							// With post data, the fields are joined onto the URL, the pid comes
							// from dev.CurrentPid, and the JSON is sent over PipeWebSocket instead
							// of SendCommand.
							string text3 = string.Format(GForce2BMV.TrBgOFDKJ3V(349318), text, postData.Combin());
							text2 = dev.CurrentPid;
							JObject jObject = new JObject();
							if (dev.EnableE2ee)
							{
								text3 = AirHelper.GetEncryptE2eeForUri(dev, string.Format(GForce2BMV.TrBgOFDKJ3V(349336), text3), isDeviceUrl: false);
							}
							jObject.Add(GForce2BMV.TrBgOFDKJ3V(46132), text3);
							string value = new JObject
							{
								{
									GForce2BMV.TrBgOFDKJ3V(40696),
									text2
								},
								{
									GForce2BMV.TrBgOFDKJ3V(304792),
									GForce2BMV.TrBgOFDKJ3V(51310)
								},
								{
									GForce2BMV.TrBgOFDKJ3V(277244),
									GForce2BMV.TrBgOFDKJ3V(304826)
								},
								{
									GForce2BMV.TrBgOFDKJ3V(304868),
									GForce2BMV.TrBgOFDKJ3V(47582)
								},
								{
									GForce2BMV.TrBgOFDKJ3V(40446),
									jObject
								}
							}.ToString(Formatting.None);
							dev.PipeWebSocket.Send(value);
						}
						else
						{
							if (dev.EnableE2ee)
							{
								text = AirHelper.GetEncryptE2eeForUri(dev, string.Format(GForce2BMV.TrBgOFDKJ3V(349336), text), isDeviceUrl: false);
							}
							// SendCommand returns the pid through text2.
							SendCommand(dev, text, out text2);
						}
						// The key joins the device ID and pid as text, so device "D1" with pid
						// "42" gives "D142".
						string key = dev.DeviceID + text2;
						dic[key] = new ManualResetEvent(initialState: false);
						dic[key].Reset();
						// The wait is in milliseconds, so the default 30 second WAN timeout
						// becomes 30000. A signal with no stored reply leaves the result empty.
						// A reply already stored for the key is taken without waiting.
						if ((autoRegeistDic.ContainsKey(key) || dic[key].WaitOne(inWanTimeOut * 1000)) && autoRegeistDic.ContainsKey(key))
						{
							// The reply is removed once read so it cannot be picked up by a later
							// call with the same key.
							empty = autoRegeistDic[key];
							autoRegeistDic.Remove(key);
						}
						// The event is removed whether the wait succeeded or timed out.
						dic.Remove(key);
					}
					// With verification off, the loop ends after one request whatever the reply
					// was.
					if (ignoreVerify7bb)
					{
						break;
					}
					if (empty.IsNotEmpty())
					{
						// A reply that does not contain this marker is accepted as valid.
						if (empty.IndexOf(GForce2BMV.TrBgOFDKJ3V(349378), StringComparison.OrdinalIgnoreCase) == -1)
						{
							break;
						}
						JsonObject jsonObject = JsonParser.ParseString(empty);
						// Only when the parsed reply has the status field set to the expected
						// value is the token treated as rejected. Otherwise the reply is accepted.
						if (jsonObject == null || !jsonObject.ContainsKey(GForce2BMV.TrBgOFDKJ3V(336956)) || !LocalizationExtensions.Compare(jsonObject.GetString(GForce2BMV.TrBgOFDKJ3V(336956)), GForce2BMV.TrBgOFDKJ3V(349404)))
						{
							break;
						}
						// Clears the token and pings with verification off. An empty ping result
						// ends the call with code 1 and TokenError.
						dev.SetToken7bbEmpty(GForce2BMV.TrBgOFDKJ3V(349426));
						if (GetDataFromPhone(dev, AirPhoneInterface.URL_PING, 15, 30, canRetry: false, ignoreVerify7bb: true).ToString().IsEmpty())
						{
							executeResult.Code = 1;
							executeResult.Message = GetDataFromPhoneResultEnum.TokenError.ToString();
							break;
						}
						// A successful ping forces one more pass, even if the caller passed
						// canRetry false.
						canRetry = true;
					}
					else
					{
						// An empty reply goes through the same ping recovery; failure is reported
						// as PingError.
						dev.SetToken7bbEmpty(GForce2BMV.TrBgOFDKJ3V(349460));
						if (GetDataFromPhone(dev, AirPhoneInterface.URL_PING, 15, 30, canRetry: false, ignoreVerify7bb: true).ToString().IsEmpty())
						{
							executeResult.Code = 1;
							executeResult.Message = GetDataFromPhoneResultEnum.PingError.ToString();
							break;
						}
						canRetry = true;
					}
					ignoreVerify7bb = true;
					bUnlockAndGetToken = true;
				}
				while (canRetry);
			}
			catch (ThreadAbortException)
			{
			}
			catch (Exception exception)
			{
				// Other exceptions are logged. The result checks below still run with whatever was
				// gathered.
				Log.Warning(exception, GForce2BMV.TrBgOFDKJ3V(349496));
			}
			// An empty token at the end marks the device offline and turns code 0 into 1. An
			// existing message is kept.
			if (dev.Token7bb.IsEmpty())
			{
				dev.Status = AirDeviceStatus.OffLine;
				if (executeResult.Code == 0)
				{
					executeResult.Code = 1;
				}
				if (executeResult.Message.IsEmpty())
				{
					executeResult.Message = GetDataFromPhoneResultEnum.Offline.ToString();
				}
			}
			if (empty.IsEmpty() && executeResult.Code == 0)
			{
				// Code 4 marks a call with no reply and no earlier error.
				executeResult.Code = 4;
				if (executeResult.Message.IsEmpty())
				{
					executeResult.Message = GForce2BMV.TrBgOFDKJ3V(349552);
				}
			}
			if (executeResult.Code == 0)
			{
				JsonObject jsonObject2 = JsonParser.ParseString(empty);
				if (jsonObject2 != null)
				{
					// The reply is decoded per device. Only when that content mentions the status
					// key is it parsed, and -4 maps to code 7 while -5 maps to code 8 with its
					// message.
					string jsonContent = empty.GetJsonContent(dev);
					if (jsonContent.IsNotEmpty() && jsonContent.IndexOf(GForce2BMV.TrBgOFDKJ3V(59610), StringComparison.OrdinalIgnoreCase) >= 0)
					{
						jsonObject2 = JsonParser.ParseString(jsonContent);
						if (jsonObject2 != null)
						{
							Log.Debug(GForce2BMV.TrBgOFDKJ3V(349570), jsonContent, dev?.Name);
							if (jsonObject2.GetInt(GForce2BMV.TrBgOFDKJ3V(59610)) == -4)
							{
								executeResult.Code = 7;
							}
							else if (jsonObject2.GetInt(GForce2BMV.TrBgOFDKJ3V(59610)) == -5)
							{
								executeResult.Code = 8;
								executeResult.Message = jsonObject2.GetString(GForce2BMV.TrBgOFDKJ3V(176));
							}
						}
					}
				}
			}
			// Value always holds the raw reply, even when the code reports an error.
			executeResult.Value = empty;
			return executeResult;
		}

		public string GetClientID(AirDevice dev)
		{
			// A null device falls back to DeviceID. RS or SOS devices use the user's DeviceID when
			// it is set.
			if (dev != null)
			{
				return GetClientID(dev.IsRS || dev.IsSOS);
			}
			return DeviceID;
		}

		public string GetClientID(bool isRSOrSOS)
		{
			string result = DeviceID;
			if (isRSOrSOS && User != null && !string.IsNullOrEmpty(User.DeviceID))
			{
				result = User.DeviceID;
			}
			return result;
		}

		static AirSocket()
		{
			// Clears shares and creates lock_obj once, when the type is first used.
			shares = null;
			lock_obj = new object();
		}
	}
}
