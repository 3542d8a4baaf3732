/*
 * Reads server JSON replies. One check tests the "code" field for success. The "err" message is
 * Base64-decoded, read as UTF-8 and URL-decoded. The "content" field is decoded or decrypted
 * depending on the device's keys and an optional "etype". AirStoreConfig is a plain settings
 * holder with default values.
 */
using System;
using System.Security.Cryptography;
using System.Text;
using System.Diagnostics;
using SeldeVia;

namespace GarroVik
{
	public struct JSonHelper
	{
        /// <summary>
        /// Success only when "code" equals 1 after a cast to long; otherwise any "msg" is logged
        /// with the caller's name. Unlike the overload below, this one does not catch exceptions
        /// from parsing or casting.
        /// </summary>
        public static bool IsStatSuccess(string strResult, string funcName)
        {
            JsonObject jsonObj = JsonParser.ParseString(strResult);
            if (jsonObj != null && jsonObj.ContainsKey("code"))
            {
                if ((long)((JsonNumber)jsonObj["code"]).Value == 1)
                {
                    return true;
                }
                else if(jsonObj.ContainsKey("msg"))
                {
                    Log.Debug("IsStatSuccess-> {0} msg = {1}", funcName, ((JsonString)jsonObj["msg"]).Value.ToString());
                }
            }
            return false;
        }

        /// <summary>
        /// Uses GetBool on "code"; a missing key, a null parse or any exception gives false.
        /// </summary>
        public static bool IsStatSuccess(string strResult)
        {
            var isSuccess = false;
            try
            {
                JsonObject jsonObj = JsonParser.ParseString(strResult);
                if (jsonObj != null && jsonObj.ContainsKey("code"))
                {
                    isSuccess = jsonObj.GetBool("code");
                }
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "tbCommon.IsStatSuccess");
            }

            return isSuccess;
        }

        public static string GetJsonError(string strJson, AirDevice dev)
        {
            var errMsg = string.Empty;
            try
            {
                if (!strJson.IsEmpty())
                {
                    JsonObject jsonObj;
                    jsonObj = JsonParser.ParseString(strJson);
                    if ((jsonObj != null) && jsonObj.ContainsKey("err"))
                    {
                        // A non-string "err" value leaves the result empty. The string is
                        // Base64-decoded, then read as UTF-8, then URL-decoded, in that order.
                        if (jsonObj["err"].JsonTypeCode == JsonTypeCode.String)
                        {
                            errMsg = jsonObj.GetString("err");
                            errMsg = Encoding.UTF8.GetString(Convert.FromBase64String(errMsg));
                            errMsg = WebHelper.Shares.UrlDecode(errMsg);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "GetContent");
            }

            return errMsg;
        }

        /// <summary>
        /// Returns the input unchanged whenever there is no string "content" field or decoding
        /// throws, so callers always get text back.
        /// </summary>
        public static string GetJsonContent(string strJson, AirDevice dev)
        {
            var strResult = strJson;
            try
            {
                if (!strJson.IsEmpty() && strJson.ContainsEx("content", false))
                {
                    JsonObject jsonObj;
                    jsonObj = JsonParser.ParseString(strJson);
                    if ((jsonObj != null) && jsonObj.ContainsKey("content"))
                    {
                        // With no "etype" field, content is treated as DES-encrypted.
                        var etype = AirEncryptType.DES;
                        IJsonType jsonValue = jsonObj["content"];
                        if(jsonObj.ContainsKey("etype")){
                            etype = (AirEncryptType)jsonObj.GetInt("etype");
                        }
                        if (jsonValue.JsonTypeCode == JsonTypeCode.String)
                        {
                            strResult = jsonObj.GetString("content");
                            // With no device encryption key, content is only Base64 plus URL
                            // encoding, not encrypted.
                            if (dev.EnKey.IsEmpty())
                            {
                                strResult = Encoding.UTF8.GetString(Convert.FromBase64String(strResult));
                                strResult = WebHelper.Shares.UrlDecode(strResult);
                            }
                            else if (etype == AirEncryptType.AES)
                            {
                                var aesStr = new AESHelper(dev.ASKey, Common.AES_KEY).Decrypto(strResult);
                                // When Compare finds the decrypted text matches the input,
                                // decryption counts as failed. A failure metric is sent and the
                                // original ciphertext is returned.
                                if (aesStr.Compare(strResult))
                                {
                                    TD.Shares.Collect(null, AirModelKey.Other, AirModelKey.DecryptoE2eeFail, "", FunctionSucceed.None);
                                }
                                else
                                {
                                    strResult = aesStr;
                                }
                            }
                            else
                            {
                                // Any etype other than AES, including the DES default, goes
                                // through AirHelper.GetDecryptString.
                                strResult = AirHelper.GetDecryptString(strResult, dev);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "GetContent");
            }

            return strResult;
        }
	}

    /// <summary>
    /// String fields start as empty strings rather than null, and OpenType starts at 1.
    /// </summary>
    public class AirStoreConfig
    {
        public int Position = 0;
        public string URL = string.Empty;
        public int OpenType = 1;
        public string PCDefaultIconUrl = string.Empty;
        public string PCCheckIconUrl = string.Empty;
        public string MacDefaultIconUrl = string.Empty;
        public string MacCheckIconUrl = string.Empty;
        public string UrlParam = string.Empty;
        public string CreateTime = string.Empty;
        public string PCCheckIconPath = string.Empty;
        public string PCDefaultIconPath = string.Empty;
        public string MacCheckIconUrlPath = string.Empty;
        public string MacDefaultIconUrlPath = string.Empty;
    }
}
