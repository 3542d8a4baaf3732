/*
 * Extends AirSocket with network requests that run inside Task.Run and report back through
 * delegates or OnCallBack. It fetches the share QR code and opens the device's WAN pipe. It picks
 * one cross-promotion advertisement and caches its image, loads toolbar advertisements, creates a
 * live-cast code, and forwards notification actions to the phone. The QR-code request, and the
 * live request outside debug mode, send a compact JSON body encrypted with Common.Get_Persion_Key
 * and decrypt the reply with the same key. Every delegate passed in is invoked on the worker
 * thread, not on the caller's thread.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using WebSocket4Net;
using System.Threading.Tasks;
using System.Text;
using Mqtt;
using GarroVik;
using SeldeVia;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Data;
using Mono.Data.Sqlite;
using Newtonsoft.Json.Linq;

namespace GarroVik
{
    //消息通道
    public partial class AirSocket : Foundation.NSObject
    {

        #region 普通WebSocket连接


        /// <summary>
        /// Works on the object returned by LocalDevice.Clone(). Request fields, TargetID,
        /// ShareToken and LBS data are set on that object, and only ShareCode is written back to
        /// AirDevice.LocalDevice. The outcome is reported once at the end as GetQrCodeSuccess,
        /// RefreshQrCodeFail or GetQrCodeFail.
        /// </summary>
        public void GetQrCode(bool refresh, string accountId, Action action)
        {
            //获取二维码
            var devShare = AirDevice.LocalDevice.Clone();
            Task.Run(() =>
            {
                JObject o = new JObject();
                o.Add(StringTable.Get(45774), devShare.DeviceID);
                o.Add(StringTable.Get(69046), User?.DeviceID ?? devShare.DeviceID);
                o.Add(StringTable.Get(68938), "");
                o.Add(StringTable.Get(342884), AirConfig.Shares.CurrentUILanguage);
                o.Add(StringTable.Get(5454), StringTable.Get(442880));
                o.Add(StringTable.Get(45840), StringTable.Get(321288));
                o.Add(StringTable.Get(41128), AirHelper.Device_Type);
                o.Add(StringTable.Get(306440), StringTable.Get(51244));
                o.Add(StringTable.Get(45898), Common.GetMacOSVersion());
                o.Add(StringTable.Get(304684), StringTable.Get(40496));
                o.Add(StringTable.Get(68908), refresh);
                o.Add(StringTable.Get(45872), Common.GetSoftVersion());
                o.Add(StringTable.Get(51244), Common.GetMacAddress());
                o.Add(StringTable.Get(42092), User?.AccountId ?? accountId);

                string strData = o.ToString(Newtonsoft.Json.Formatting.None);
                Log.Debug(StringTable.Get(442900), strData);

                string strEncrypt = AirHelper.GetEncryptString(strData, Common.Get_Persion_Key);

                var strUrl = string.Format(AirSetting.UrlGetShareCode, strEncrypt);
                var result = WebHelper.Shares.GetString(strUrl);
                bool success = false;
                // Code 1 means the HTTP request succeeded. The reply body is then decrypted, and a
                // second code inside the JSON must also be 1 before any data is used.
                if (result.Code == 1)
                {
                    var strResult = AirHelper.GetDecryptString(result.ToString(), Common.Get_Persion_Key);
                    if (strResult.IsNotEmpty())
                    {
                        var json = JsonParser.ParseString(strResult);
                        if (json != null)
                        {
                            var code = json.GetInt(StringTable.Get(164));
                            if (code == 1)
                            {
                                var data = json.GetObject(StringTable.Get(4808));
                                if (data != null)
                                {
                                    devShare.TargetID = data.GetString(StringTable.Get(164));
                                    devShare.ShareToken = data.GetString(StringTable.Get(3224));
                                    AirDevice.LocalDevice.ShareCode = devShare.TargetID;
                                    success = true;

                                    // LBS data is parsed and a pipe is created only when the pipe
                                    // is not yet open. If it is already open, success stays true
                                    // and the existing connection is kept.
                                    if (!devShare.PipeWebSocket.IsOpened) //还没建立链接
                                    {
                                        var lbsDataJson = data.GetObject(StringTable.Get(342130));
                                        devShare.LBSData = AirLBSData.Convert(lbsDataJson, true);
                                        // An empty LBS block turns a valid share code into a
                                        // failure. The caller still gets action invoked below and
                                        // then receives a failure callback.
                                        if (devShare.LBSData.IsEmpty())
                                        {
                                            success = false;
                                            Log.Information(StringTable.Get(442938));
                                        }
                                        else
                                        {
                                            // When IsLessMacOS10x08 returns true, the plain ws
                                            // address is used, otherwise the wss address. The
                                            // chosen server is formatted together with device id,
                                            // token, target id and device type into RealDataUrl.
                                            var server = Common.IsLessMacOS10x08() ? devShare.LBSData.WsUrl : devShare.LBSData.WssUrl;
                                            devShare.LBSData.RealDataUrl = string.Format(StringTable.Get(443028), server, devShare.DeviceID, devShare.ShareToken, devShare.TargetID, AirHelper.Device_Type);
                                            devShare.LBSBitData = AirLBSBitData.Convert(lbsDataJson, true);
                                            //连接
                                            devShare.PipeWebSocket.CreateDevicePipe(StringTable.Get(342464), AirDeviceStatus.Wan);
                                        }
                                    }
                                    // This runs whenever the data object is present, even when
                                    // success was reset to false above. A failed HTTP call, an
                                    // empty decryption, a code other than 1 or a missing data
                                    // object skip it.
                                    action?.Invoke();
                                }
                            }
                        }
                    }
                    else
                    {
                        Log.Information(StringTable.Get(443168));
                    }
                }
                else
                {
                    Log.Information(StringTable.Get(443270), result.Code, strUrl, refresh);
                }
                // For example, refresh = true with a reply code of 0 leaves success false and
                // raises RefreshQrCodeFail, while refresh = false raises GetQrCodeFail.
                if (success)
                {
                    OnCallBack(AirMsgType.GetQrCodeSuccess);
                }
                else
                {
                    //刷新二维码失败
                    if (refresh)
                    {
                        OnCallBack(AirMsgType.RefreshQrCodeFail);
                    }
                    else
                    {
                        OnCallBack(AirMsgType.GetQrCodeFail);
                    }
                }
            });
        }

        #endregion 普通WebSocket连接


        #region 抓娃娃

        /// <summary>
        /// Picks the advertisement with the highest id. It shows that ad only if it has not
        /// expired, its stored display count is below limit_times, and its last recorded display is
        /// at least a day old. action(null) is called only when the HTTP request fails. Other
        /// rejections return without calling action.
        /// </summary>
        public void GetCrossAdvertisementAppData(Action<AdvertisementItem> action)
        {
            var strUrl = string.Format(AirSetting.UrlGetCrossCameraAD, AirConfig.Shares.CrossClawListVersion, StringTable.Get(43320), AirHelper.Device_Type); ;

            void GetCrossAppData(string url)
            {
                var result = WebHelper.Shares.GetString(url);
                if (result.NoError)
                {
                    var strResult = AirHelper.GetDecryptString(result.ToString(), AirCommon.Get_New_Key);
                    var data = JsonParser.ParseString(strResult);
                    if (data == null) { return; }
                    Log.Debug(StringTable.Get(443392), strResult);
                    var code = data.GetInt(StringTable.Get(164));
                    if (code == 1)
                    {
                        var datalist = data.GetArray(StringTable.Get(4808));
                        if (datalist == null) { return; }
                        var DataList = new List<AdvertisementItem>();
                        foreach (IJsonType item in datalist)
                        {
                            var dic = item as JsonObject;
                            AdvertisementItem dd = new AdvertisementItem(dic);
                            DataList.Add(dd);
                        }
                        // For example, ids 3, 7 and 5 give maxid 7. A maxid of 0 means no ad is
                        // shown.
                        var maxid = DataList.Max(aa => aa.id);//找到Data中id最大值
                        if (maxid != 0)
                        {
                            var ad = DataList.Find(aa => aa.id == maxid);
                            // The display count and the last display time are read from AirConfig,
                            // keyed by the ad id.
                            var count = AirConfig.Shares.GetCrossAdvertisementCount(maxid);
                            var date = AirConfig.Shares.GetCrossAdvertisementRecently(maxid);
                            if (ad != null && ad.end_date > DateTime.Now && ad.limit_times > count)
                            {
                                // TimeSpan.Days counts whole 24-hour periods, not calendar days.
                                // For example, an ad last shown at 22:00 and checked at 09:00 the
                                // next day gives 11 hours, so Days is 0 and the ad is not shown.
                                if (DateTime.Now.Subtract(date).Days > 0)//是否到了该天首次显示   
                                {
                                    var fileName = Path.GetFileName(ad.ad_image_url);
                                    // The cache file name includes the ad id and the image's file
                                    // name, so different ads do not overwrite each other's images.
                                    var localAdFilePath = Path.Combine(Folder.CacheResourceFolder, string.Format(StringTable.Get(40386), StringTable.Get(443438), ad.id, fileName));
                                    // A missing file gives an empty MD5, which forces the download
                                    // branch below.
                                    var ad_file_md5 = File.Exists(localAdFilePath) ? localAdFilePath.GetMd5() : "";
                                    ad.ad_image = localAdFilePath;
                                    if (ad_file_md5.IsEmpty() || !ad_file_md5.Compare(ad.ad_image_md5))
                                    {
                                        // The stale file is deleted before downloading. The new
                                        // file must then exist and match ad_image_md5, or action
                                        // is not called at all.
                                        localAdFilePath.DeleteFile();
                                        WebHelper.Shares.DownloadFileForSync(ad.ad_image_url, localAdFilePath);
                                        if (File.Exists(localAdFilePath))
                                        {
                                            ad_file_md5 = localAdFilePath.GetMd5();
                                            if (ad_file_md5.Compare(ad.ad_image_md5))
                                            {
                                                action?.Invoke(ad);
                                            }
                                        }
                                    }
                                    else
                                    {
                                        // The cached image already matches the expected MD5, so
                                        // the ad is delivered without downloading.
                                        action?.Invoke(ad);
                                    }
                                }
                            }
                        }
                    }
                }
                else
                {
                    action?.Invoke(null);
                }
            }

            Task.Run(() =>
            {
                GetCrossAppData(strUrl);
            });
        }

        #endregion 抓娃娃

        #region 设备横条小广告

        /// <summary>
        /// Shared across calls and mutated from the worker thread. The failure paths below clear
        /// it, except an HTTP error, which leaves it unchanged.
        /// </summary>
        public List<AirStoreConfig> ToolbarAdvertisements = new List<AirStoreConfig>();
        public void GetToolbarAdvertisementAppdata(bool isLogin, Action<AirStoreConfig> action)
        {
            Task.Run(() =>
            {
                // state is 1 only for a logged-in VIP user and 0 otherwise. When isLogin is true,
                // User is dereferenced without a null check.
                var state = isLogin ? AirSocket.Shares.User.IsVip ? 1 : 0 : 0;
                var ut = 0;
                var lang = AirConfig.Shares.FilterLanguageName;
                var pkgId = Common.GetStoreChannel();
                // With no user, ut2 falls back to a fixed StringTable value, and the country
                // argument falls back to an empty string.
                var ut2 = AirSocket.Shares.User?.UserTypeValue ?? StringTable.Get(327400);
                var strUrl = string.Format(AirSetting.UrlGetWebSiteUrl, AirSocket.Shares.User?.Country ?? "", lang, state, ut, pkgId, ut2);
                var result = WebHelper.Shares.GetString(strUrl);
                var strResult = result.ToString();
                Log.Debug(StringTable.Get(443448), strUrl);

                if (!result.NoError)
                {
                    Log.Information(StringTable.Get(443512), result.ErrorCode.Value, result.Message);
                    return;
                }
                // A failed status check or a missing data key clears the list and returns without
                // invoking action.
                if (!JSonHelper.IsStatSuccess(strResult, StringTable.Get(342956)))//解析外网数据失败
                {
                    ToolbarAdvertisements.Clear();
                    Log.Information(StringTable.Get(443610));
                    return;
                }
                Log.Debug(StringTable.Get(443670), strResult);
                JsonObject json = JsonParser.ParseString(strResult);
                if (!json.ContainsKey(StringTable.Get(4808)))
                {
                    ToolbarAdvertisements.Clear();
                    Log.Information(StringTable.Get(443728));
                    return;
                }
                ParseCampaign(json, isLogin);
                // After ParseCampaign, the first entry whose OnState equals isLogin is passed to
                // action. List.Find returns null when no entry matches, so action can receive
                // null.
                var storeConfig = ToolbarAdvertisements.Find(aa => aa.OnState == isLogin);
                action?.Invoke(storeConfig);
            });
        }

        #endregion

        #region 直播

        /// <summary>
        /// With isdebug 0, the body is encrypted and the reply decrypted. Any other value sends and
        /// reads plain JSON. isdebug is also appended to the URL. Success here is resultCode 0,
        /// unlike the code 1 used by the QR request.
        /// </summary>
        public void CreateLiveCode(AirDevice dev, int isdebug)
        {
            Task.Run(() =>
            {
                var resultCode = -1;
                JObject o = new JObject();
                o.Add(StringTable.Get(443806), AirConfig.Shares.Unique_Device_ID);
                o.Add(StringTable.Get(131410), AirHelper.Device_Type.ToInt32());
                o.Add(StringTable.Get(49660), User.AccountId.ToInt32());
                o.Add(StringTable.Get(56786), User.NickName);
                o.Add(StringTable.Get(443826), 0);
                var strBody = o.ToString(Newtonsoft.Json.Formatting.None);
                if (isdebug == 0)
                {
                    strBody = AirHelper.GetEncryptString(strBody, Common.Get_Persion_Key);
                }
                var strUrl = AirSetting.UrlCastLiveApi + string.Format(StringTable.Get(443856), isdebug);
                var result = WebHelper.Shares.PostData(strUrl, strBody, 20, 1, StringTable.Get(244970));
                if (result.IsOk)
                {
                    var strRes = result.ToString();
                    if (isdebug == 0)
                    {
                        strRes = AirHelper.GetDecryptString(strRes, Common.Get_Persion_Key);
                    }
                    var json = JsonParser.ParseString(strRes);
                    if (json != null)
                    {
                        resultCode = json.GetInt(StringTable.Get(186924));
                        if (resultCode == 0)
                        {
                            var data = json.GetObject(StringTable.Get(62768));
                            if (data != null)
                            {
                                var uri = data.GetString(StringTable.Get(443880));
                                dev.Token7bb = data.GetString(StringTable.Get(52566));
                                dev.LBSData = new AirLBSData();
                                // The single returned URI is assigned to all five LBS address
                                // fields, so whichever address the pipe reads resolves to the same
                                // server.
                                dev.LBSData.RealDataUrl = dev.LBSData.WssUrl = dev.LBSData.WsUrl = dev.LBSData.Ws_Back_Url = dev.LBSData.Wss_Back_Url = uri;
                                //连接
                                AirRTCLiving.Shares.LinkLivingRTC(dev);
                                dev.PipeWebSocket.CreateDevicePipe(StringTable.Get(443914), AirDeviceStatus.Wan);
                            }
                        }
                    }
                }
                // resultCode stays -1 when the POST fails or the reply does not parse, and the raw
                // reply text is passed to the failure callback. A resultCode of 0 with no data
                // object raises no callback and opens no connection.
                if (resultCode != 0)
                {
                    OnCallBack(AirMsgType.ShareDesktop_Fail, dev, result.ToString(), resultCode);
                }
            });
        }
        #endregion 直播

        #region 小部件事件
        /// <summary>
        /// Each of these entry points sends its notification command to the phone inside
        /// Task.Run and does not wait for the reply.
        /// </summary>
        public void ClickReply(AirDevice dev, AirNotify notify, string strReplyMsg)
        {
            Task.Run(() =>
            {
                // The reply text, title, chat id and SbnKey are URL-encoded. ApkID and MsgID are
                // inserted as they are.
                GetDataFromPhone(dev, string.Format(AirPhoneInterface.URL_NOTIFY_QUICK_REPLY, notify.ApkID, notify.MsgID,
                    WebHelper.Shares.UrlEncode(strReplyMsg), WebHelper.Shares.UrlEncode(notify.Title),
                    WebHelper.Shares.UrlEncode(notify.ChatId), WebHelper.Shares.UrlEncode(notify.SbnKey)));
            });
        }
        public void ClickAction(AirDevice dev, AirNotify notify, string strAction)
        {
            Task.Run(() =>
            {
                // strAction is inserted into the URL without URL-encoding.
                GetDataFromPhone(dev, string.Format(AirPhoneInterface.URL_NOTIFY_ACTION_SINGLE, notify.ApkID, notify.MsgID, strAction));
            });
        }
        public void ClearSingleNotification(AirDevice dev, AirNotify notify)
        {
            Task.Run(() =>
            {
                // Only SbnKey is URL-encoded here. ChatId is inserted as it is.
                GetDataFromPhone(dev, string.Format(AirPhoneInterface.URL_NOTIFY_CLEAR_SINGLE,
                    notify.ApkID, notify.MsgID, notify.ChatId, WebHelper.Shares.UrlEncode(notify.SbnKey)));
            });
        }
        public void OpenNotification(AirDevice dev, AirNotify notify)
        {
            Task.Run(() =>
            {
                GetDataFromPhone(dev, string.Format(AirPhoneInterface.URL_NOTIFY_CLICK_SINGLE, notify.ApkID, notify.MsgID));
            });
        }
        #endregion
        #region Live Share

        /// <summary>
        /// Passes the remote device's id, or an empty string when RemoteDevice is null, to the
        /// two-argument ShareLive overload on a worker thread.
        /// </summary>
        public void ShareLive(bool useUrlPushBack)
        {
            Task.Run(() =>
            {
                ShareLive(RemoteDevice?.DeviceID ?? "", useUrlPushBack);
            });
        }
        #endregion
    }
}
