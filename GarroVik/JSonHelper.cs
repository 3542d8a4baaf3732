/*
 * Interprets JSON replies in three ways: checking a stat success flag, extracting a Base64 error
 * message, and turning the result field into plain text. The result text is produced either by
 * Base64 decoding or by decrypting with the device's keys. Only the two-argument IsStatSuccess
 * lets exceptions through; the other methods log them and fall back to a default.
 */
using System;
using System.Text;

namespace GarroVik
{
	public struct JSonHelper
	{
		/// <summary>
		///  此方法用于判断json是否正确
		/// </summary>
		/// <returns><c>true</c>, if success was statd, <c>false</c> otherwise.</returns>
		/// <param name="strResult">String result.</param>
		/// <param name="funcName">Func name.</param>
		public static bool IsStatSuccess(string strResult, string funcName)
		{
			var json = SeldeVia.JsonParser.ParseString(strResult);
			if (json != null && json.ContainsKey("stat"))
			{
				// Only a stat equal to 1 counts as success. Any other value logs errinfo, when
				// present, under funcName and returns false.
				if ((long)((SeldeVia.JsonNumber)json["stat"]).Value == 1)
				{
					return true;
				}

				if (json.ContainsKey("errinfo"))
				{
					Log.Debug("IsStatSuccess", funcName, (string)((SeldeVia.JsonString)json["errinfo"]).Value);
				}
			}
			return false;
		}

		public static bool IsStatSuccess(string strResult)
		{
			bool result = false;

			try
			{
				var json = SeldeVia.JsonParser.ParseString(strResult);
				if (json != null && json.ContainsKey("stat"))
				{
					result = json.GetBool("stat");
				}
			}
			catch (Exception ex)
			{
				Log.Warning(ex, "JSonHelper.IsStatSuccess");
			}

			return result;
		}

        public static string GetJsonError(string strJson, AirDevice dev)
        {
            string content = string.Empty;
            try
            {
                if (!strJson.IsEmpty())
                {
                    var json = SeldeVia.JsonParser.ParseString(strJson);
                    // Only a string error field is decoded: first from Base64 to UTF-8, then
                    // URL-decoded. Anything else, or a decoding exception, yields an empty string.
                    if (json != null && json.ContainsKey("error") && json["error"].JsonTypeCode == SeldeVia.JsonTypeCode.String)
                    {
                        content = json.GetString("error");
                        content = Encoding.UTF8.GetString(Convert.FromBase64String(content));
                        content = WebHelper.Shares.UrlDecode(content);
                    }
                }
            } 
            catch (Exception ex)
            {
				Log.Warning(ex, "JSonHelper.GetJsonError");
            }

            return content;
        }

		public static string GetJsonContent(string strJson, AirDevice dev)
		{
			// Starts as the raw input, which is returned unchanged unless a string result field is
			// found. After an exception it keeps whatever decoding stage was reached.
			var content = strJson;

			try
			{
				if (!strJson.IsEmpty() && strJson.ContainsEx("result",false))
				{
					var json = SeldeVia.JsonParser.ParseString(strJson);
					if (json != null && json.ContainsKey("result"))
					{
						// wish_version selects the cipher, and DES is assumed when it is absent.
						var encrypto = AirEncryptType.DES;
						var resultToken = json["result"];
						if (json.ContainsKey("wish_version"))
						{
							encrypto = (AirEncryptType)json.GetInt("wish_version");
						}
						if (resultToken.JsonTypeCode == SeldeVia.JsonTypeCode.String)
						{
							content = json.GetString("result");

							// Without an EnKey the result is only Base64 and URL encoded. With
							// one, the AES branch uses ASKey and any other version goes to
							// AirHelper.GetDecryptString.
							if (dev.EnKey.IsEmpty())
							{
								content = Encoding.UTF8.GetString(Convert.FromBase64String(content));
								content = WebHelper.Shares.UrlDecode(content);
							}
							else
							{
								if (encrypto == AirEncryptType.AES)
								{
                                    SeldeVia.AESHelper aes = new SeldeVia.AESHelper(dev.ASKey, SeldeVia.Common.AES_KEY);
                                    string decrypto = aes.Decrypto(content);

                                    // When Compare reports the decrypted text matching the input,
                                    // a DecryptoE2eeFail entry is passed to TD.Shares.Collect and
                                    // the still encrypted text is returned.
                                    if (decrypto.Compare(content))
                                    {
										TD.Shares.Collect(null,
															AirModelKey.Other,
															AirModelKey.DecryptoE2eeFail,
															"",
															FunctionSucceed.None);
                                    }
                                    else
                                    {
                                        content = decrypto;
                                    }
								}
								else
								{
									content = AirHelper.GetDecryptString(content, dev);
								}
							}
						}
					}
				}
			}
			catch (Exception ex)
			{
				Log.Warning(ex, "JSonHelper.GetJsonError");
			}

			return content;
		}
	}
}
