/*
 * Holds the app's network settings as static state: most members simply forward to
 * AirUrl.Instance, and a few own logic and cached values. LoadDomain runs a region check at most
 * once per successful pass and can fill ReplaceDomains and InChina from a domain-list endpoint.
 * Push and post addresses are fetched from load-balance endpoints and cached in static fields,
 * which GetPushUrl, UrlPost, UrlPostNoPrivate and LoadPostUrl share with the needResetUrl flag.
 * Calling ResetPushAndPostUrl only marks those caches stale, so the next read refetches them. The
 * streaming frame rate and quality are stored in the config ini file instead of memory.
 */
using SeldeVia;
using static uxtTpcnOoJBD6ty78jx.G0jgJpnNIO66g3PNpFP;
using Foundation;
using quameVik.Android;
using quameVik.CoreFoundation;
using System;
using System.Collections.Generic;
using System.Text;

namespace GarroVik
{
    public class AirSetting
    {
        /// <summary>
        /// Filled by LoadDomain from the server's domain list; each entry's value is stored as its
        /// ToString text. LoadDomain only adds or overwrites keys and does not clear earlier
        /// entries, so a repeated key keeps the latest value.
        /// </summary>
        public static Dictionary<string, string> ReplaceDomains = new Dictionary<string, string>();
        /// <summary>
        /// Three states drive LoadDomain: null means not yet tried, offline, or the last request
        /// failed, so the next call tries again; false means a load is running; true means
        /// finished. LoadDomain returns early for both false and true.
        /// </summary>
        static bool? hadLoadedDomain;
        /// <summary>
        /// 是否已经加载过域名
        /// </summary>
        public static bool? HadLoadedDomain { get => hadLoadedDomain; set => hadLoadedDomain = value; }
        /// <summary>
        /// Only the server's answer in LoadDomain or an outside setter changes this. The local
        /// bInChina guess in LoadDomain is never copied here, so a forced local match alone leaves
        /// InChina false.
        /// </summary>
        static bool inChina = false;
        /// <summary>
        /// 是否为中国大陆网络
        /// </summary>
        public static bool InChina { get => inChina; set => inChina = value; }
        /// <summary>
        /// 是否为调试模式
        /// </summary>
        public static bool IsDebugMode
        {
            // Mirrors MyLog.IsTestMode on every read and keeps no state of its own.
            get => MyLog.IsTestMode;
        }
        /// <summary>
        /// Caches the text that UseTCP parses, so the source is read only until it returns a
        /// non-empty value.
        /// </summary>
        static string useTcpValue = string.Empty;
        /// <summary>
        /// Backup push address, used after too many reconnects or on request; GetPushUrl sets it to
        /// the primary when none was supplied.
        /// </summary>
        static string urlPushBack = string.Empty;
        /// <summary>
        /// Primary push address; empty until GetPushUrl gets a usable response or the UrlPush
        /// setter assigns it.
        /// </summary>
        static string urlPush = string.Empty;
        /// <summary>
        /// Set by ResetPushAndPostUrl and shared by the push and post caches. GetPushUrl clears it
        /// once a primary push address exists, and LoadPostUrl clears it when the response has the
        /// base key. After either path clears it, the other path keeps using its cached value.
        /// </summary>
        static bool needResetUrl = false;
        /// <summary>
        /// Full post address, always built from urlPostBase with the TiQNarfireE(39830) format,
        /// either in the UrlPostBase setter or in LoadPostUrl.
        /// </summary>
        static string urlPost = string.Empty;
        /// <summary>
        /// Raw post base from the load-balance response; UrlPostNoPrivate returns it directly and
        /// urlPost is derived from it.
        /// </summary>
        static string urlPostBase = string.Empty;


        /// <summary>
        /// 加载域名
        /// </summary>
        public static void LoadDomain()
        {
            // Non-null covers both "running" (false) and "done" (true), so a call made while a
            // load is running does not start a second one.
            if (HadLoadedDomain != null)
                return;
            // Used both in the forced-match test below and as the first value sent to the
            // domain-list endpoint.
            var locale = NSLocale.CurrentLocale.LocaleIdentifier;
            bool bInChina = false;
            // BaseUtcOffset is the standard offset without daylight saving, and Hours drops the
            // minutes toward zero: +5:30 gives 5 and -3:30 gives -3. Only an offset whose
            // whole-hour part is exactly 8 counts in the test below.
            int currentSvrTimes = TimeZoneInfo.Local.BaseUtcOffset.Hours;
            // Any one of the four conditions is enough. For example, an offset of 8 hours sets
            // this even if the UI language and locale match none of the three strings.
            var bMustInChina = AirConfig.Shares.CurrentUILanguage.ContainsEx(TiQNarfireE(369366), false) ||
                locale.ContainsEx(TiQNarfireE(369376), false) ||
                locale.ContainsEx(TiQNarfireE(369386), false) ||
                currentSvrTimes == 8;
            // When offline nothing is requested and HadLoadedDomain stays null, so the whole
            // check, including the locale test, runs again on the next call.
            if (SCNetworkReachability.Shares.NetworkIsConnected)
            {
                // Marks the load as running before any network call, so a reentrant call returns
                // at the guard above.
                HadLoadedDomain = false;

                // 0 means the reachability check was skipped because of a forced match, 1 means
                // CheckDomain succeeded, and -1 means it failed. The value is logged and sent to
                // the server.
                int iStatus = 0;
                if (bMustInChina)
                {
                    bInChina = true;
                }
                else
                {
                    // CheckDomain is only called when no forced match was found, so forced devices
                    // skip the extra request.
                    iStatus = CheckDomain() ? 1 : -1;
                }
                Log.Information(TiQNarfireE(369396), locale, currentSvrTimes, bInChina, iStatus);
                // The domain list is fetched only when forced or when the reachability check
                // failed. Example: no forced match and CheckDomain true gives iStatus 1, so no
                // list is requested, ReplaceDomains and InChina are left as they were, and
                // HadLoadedDomain becomes true.
                if (bInChina || iStatus == -1)
                {
                    // UrlGarrovikLbs must take four placeholders in this order: locale, UTC offset
                    // hours, check status, and device type.
                    string strUrl = string.Format(UrlGarrovikLbs, locale, currentSvrTimes, iStatus, AirHelper.Device_Type);
                    var strRet = WebHelper.Shares.GetString(strUrl, 5, true, string.Empty, 1, false, false, false, false);

                    // A transport failure resets the state to null instead of true, so a later
                    // call retries the whole sequence.
                    if (!strRet.NoError)
                    {
                        HadLoadedDomain = null;
                        return;
                    }

                    Log.Information(TiQNarfireE(369546), strRet.Code);
                    // Only a response code of 1 changes ReplaceDomains or InChina. Any other code
                    // still reaches HadLoadedDomain = true below, so no retry happens for the rest
                    // of the session.
                    if (strRet.Code == 1)
                    {
                        var obj = strRet.JsonObject;
                        // Each key in the returned object is copied over. Keys already present are
                        // overwritten, and keys missing from the response keep their old values.
                        foreach (var item in obj.GetObject(TiQNarfireE(106356)))
                        {
                            ReplaceDomains[item.Key] = item.Value.ToString();
                        }
                        // The returned string is lowercased before the comparison, so case
                        // differences in the response do not change the result.
                        InChina = obj.GetString(TiQNarfireE(369590), false).ToLower() == TiQNarfireE(234574);
                    }
                }

                // Reached after a successful list, after a non-1 response code, or when no list
                // was needed. Every one of these ends the loading for this session.
                HadLoadedDomain = true;
            }
        }
        /// <summary>
        /// 检测域名是否可以使用
        /// </summary>
        private static bool CheckDomain()
        {
            // The request result alone decides reachability. The error code is logged either way,
            // and the response body is not inspected.
            var ret = WebHelper.Shares.GetString(UrlCheckDomain, 5, false, string.Empty, 1, true);
            Log.Information(TiQNarfireE(369606), ret.ErrorCode);
            if (!ret.NoError)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// 获取SOS上传授权
        /// </summary>
        public static string UrlGetSOSUploadAuth
        {
            // Like the other Url getters in this class, this reads AirUrl.Instance on each access
            // and caches nothing, so a change made in AirUrl shows up on the next read.
            get { return AirUrl.Instance.UrlGetSOSUploadAuth; }
        }
        /// <summary>
        /// 发送短信验证码
        /// </summary>
        public static string UrlPhoneVerify
        {
            get { return AirUrl.Instance.UrlPhoneVerify; }
        }

        /// <summary>
        /// 获取AirCast短链接
        /// </summary>
        public static string UrlCastLink
        {
            get
            {
                return AirUrl.Instance.UrlCastLink;
            }
        }
        /// <summary>
        /// 申请试用期
        /// </summary>
        public static string UrlApplyTrial
        {
            get
            {
                return AirUrl.Instance.UrlApplyTrial;
            }
        }
        /// <summary>
        /// 是否能够执行APPLY操作
        /// </summary>
        public static string UrlCanTrial
        {
            get
            {
                return AirUrl.Instance.UrlCanTrial;
            }
        }
        /// <summary>
        /// 渲染二維碼
        /// </summary>
        public static string UrlGetQRCode
        {
            get { return AirUrl.Instance.UrlGetQRCode; }
        }

        public static string UrlBluetoothFAQ
        {
            get
            {
                return AirUrl.Instance.UrlBluetoothFAQ;
            }
        }
        /// <summary>
        /// 安卓投屏异常FAQ
        /// </summary>
        public static string UrlAndroidCastBrokenFAQ
        {
            get
            {
                return AirUrl.Instance.UrlAndroidCastBrokenFAQ;
            }
        }
        /// <summary>
        /// 安卓调试页面
        /// </summary>
        public static string UrlAndroidUSBDebugFAQ
        {
            get
            {
                return AirUrl.Instance.UrlAndroidUSBDebugFAQ;
            }
        }


        /// <summary>
        /// Turn服务器
        /// </summary>
        public static string UrlTurnServer
        {
            get { return AirUrl.Instance.UrlTurnServer; }
        }

        /// <summary>
        /// 使用数据统计
        /// </summary>
        public static string UrlUseLog { get { return AirUrl.Instance.UrlUseLog; } }
        /// <summary>
        /// 视频流统计
        /// </summary>
        public static string UrlStreamingLog { get { return AirUrl.Instance.UrlStreamingLog; } }
        /// <summary>
        /// 控制统计访问
        /// </summary>
        public static string UrlCtrolLog { get { return AirUrl.Instance.UrlCtrolLog; } }
        /// <summary>
        /// 重置推送和Post地址
        /// </summary>
        public static void ResetPushAndPostUrl()
        {
            // Only raises the flag and makes no request. The next GetPushUrl, UrlPost or
            // UrlPostNoPrivate call sees the flag and fetches fresh addresses.
            needResetUrl = true;
        }
        /// <summary>
        /// 查询当前用户信息
        /// </summary>
        public static string UrlQueryUserInfo
        {
            get { return AirUrl.Instance.UrlQueryUserInfo; }
        }

        /// <summary>
        /// 取消当前支付订单
        /// </summary>
        public static string UrlCancelCurringPay
        {
            get { return AirUrl.Instance.UrlCancelCurringPay; }
        }

        /// <summary>
        /// 获取各平台连接状态
        /// </summary>
        public static string UrlGetConnectStatus
        {
            get { return AirUrl.Instance.UrlGetConnectStatus; }
        }
        /// <summary>
        /// 免root辅助服务
        /// </summary>
        public static string UrlNonRootHelper
        {
            get { return AirUrl.Instance.UrlNonRootHelper; }
        }
        /// <summary>
        /// 删除离线文件
        /// </summary>
        public static string UrlDeleteOfflineFile
        {
            get { return AirUrl.Instance.UrlDeleteOfflineFile; }
        }
        /// <summary>
        /// garrovik帮助
        /// </summary>
        public static string UrlGarroVikHelp
        {
            get
            {
                // Reads UrlGarroVikFAQ from AirUrl, not a member named like this property.
                return AirUrl.Instance.UrlGarroVikFAQ;
            }
        }
        /// <summary>
        /// web解除绑定
        /// </summary>
        public static string UrlWebUnbind
        {
            get { return AirUrl.Instance.UrlWebUnbind; }
        }
        /// <summary>
        /// 负载均衡(获取推送地址)
        /// </summary>
        public static string UrlLoadBalance { get { return AirUrl.Instance.UrlLoadBalance; } }
        /// <summary>
        /// 快速入门
        /// </summary>
        public static string UrlQuickGuide { get { return AirUrl.Instance.UrlQuickGuide; } }
        /// <summary>
        /// Apk内测版下载
        /// </summary>
        public static string UrlApkBeta { get { return AirUrl.Instance.UrlApkBeta; } }
        /// <summary>
        /// Apk正式版下载
        /// </summary>
        public static string UrlApkRelease { get { return AirUrl.Instance.UrlApkRelease; } }
        /// <summary>
        /// GooglePlay内测版下载
        /// </summary>
        public static string UrlGooglePlayBeta { get { return AirUrl.Instance.UrlGooglePlayBeta; } }
        /// <summary>
        /// GooglePlayApk正式版下载
        /// </summary>
        public static string UrlGooglePlayRelease { get { return AirUrl.Instance.UrlGooglePlayRelease; } }
        /// <summary>
        /// PC内测版下载
        /// </summary>
        public static string UrlPCBeta { get { return AirUrl.Instance.UrlPCBeta; } }
        /// <summary>
        /// 保存团队消息
        /// </summary>
        public static string UrlSaveTeamMsg { get { return AirUrl.Instance.UrlSaveTeamMsg; } }
        /// <summary>
        /// 获取头像
        /// </summary>
        public static string UrlGetAvatar { get { return AirUrl.Instance.UrlGetAvatar; } }
        /// <summary>
        /// 修改昵称
        /// </summary>
        public static string UrlChangeNickname { get { return AirUrl.Instance.UrlChangeNickname; } }
        /// <summary>
        /// S3分片上传授权
        /// </summary>
        public static string UrlS3PartAuth { get { return AirUrl.Instance.UrlS3PartAuth; } }
        /// <summary>
        /// S3分片上传完成
        /// </summary>
        public static string UrlS3PartComplete { get { return AirUrl.Instance.UrlS3PartComplete; } }
        /// <summary>
        /// S3分片上传
        /// </summary>
        public static string UrlS3PartUpload { get { return AirUrl.Instance.UrlS3PartUpload; } }
        /// <summary>
        /// 系统通知返回url
        /// </summary>
        public static string UrlSystemNotifyResp { get { return AirUrl.Instance.UrlSystemNotifyResp; } }
        /// <summary>
        /// 系统通知Url
        /// </summary>
        public static string UrlSystemNotify { get { return AirUrl.Instance.UrlSystemNotify; } }
        /// <summary>
        /// 通过邮箱发送
        /// </summary>
        public static string UrlSendByEmail { get { return AirUrl.Instance.UrlSendByEmail; } }
        /// <summary>
        /// 获取内测关系
        /// </summary>
        public static string UrlGetBetaRelation { get { return AirUrl.Instance.UrlGetBetaRelation; } }
        /// <summary>
        /// 日志平台
        /// </summary>
        public static string UrlLog { get { return AirUrl.Instance.UrlLog; } }
        /// <summary>
        /// 日志平台收集推送的URL
        /// </summary>
        public static string UrlPushCollect { get { return AirUrl.Instance.UrlPushCollect; } }
        /// <summary>
        /// 朋友圈action
        /// </summary>
        public static string UrlFriend { get { return AirUrl.Instance.UrlFriend; } }
        /// <summary>
        /// 消息统计
        /// </summary>
        public static string UrlAppMsgStat { get { return AirUrl.Instance.UrlAppMsgStat; } }
        /// <summary>
        /// 获取设备上报信息信息
        /// </summary>
        public static string UrlGetFindDevice { get { return AirUrl.Instance.UrlGetFindDevice; } }
        /// <summary>
        /// 上报行为数据
        /// </summary>
        public static string UrlPostActionData { get { return AirUrl.Instance.UrlPostActionData; } }
        /// <summary>
        /// 获取域名列表
        /// </summary>
        public static string UrlGarrovikLbs { get { return AirUrl.Instance.UrlGarrovikLbs; } }
        ///<summary>
        ///网络检查url
        ///</summary>
        public static string UrlCheckDomain { get { return AirUrl.Instance.UrlCheckDomain; } }

        /// <summary>
        /// 第三方账户登录
        /// </summary>
        public static string UrlThirdPartyLogin { get { return AirUrl.Instance.UrlThirdPartyLogin; } }
        /// <summary>
        /// 第三方账户注册
        /// </summary>
        public static string UrlThirdPartyRegUser { get { return AirUrl.Instance.UrlThirdPartyRegUser; } }
        /// <summary>
        /// 获取PC配置信息
        /// </summary>
        public static string UrlGetPCConfig
        {
            get
            {
                return AirUrl.Instance.UrlGetPCConfig;
            }
        }
        /// <summary>
        /// 手机统计
        /// </summary>
        public static string UrlPhoneOpStat { get { return AirUrl.Instance.UrlPhoneOpStat; } }
        /// <summary>
        /// 手机IME统计
        /// </summary>
        public static string UrlAirIMEStat { get { return AirUrl.Instance.UrlAirIMEStat; } }
        /// <summary>
        /// 第三方账户登录 - 验证账户
        /// </summary>
        public static string UrlVerifyAccount { get { return AirUrl.Instance.UrlVerifyAccount; } }
        /// <summary>
        /// 云统计
        /// </summary>
        public static string UrlAirCloudStat { get { return AirUrl.Instance.UrlAirCloudStat; } }
        /// <summary>
        /// WEB网址
        /// </summary>
        public static string UrlGetWebSiteUrl { get { return AirUrl.Instance.UrlGetWebSiteUrl; } }
        /// <summary>
        /// 广告
        /// </summary>
        public static string UrlGetAdvertisement { get { return AirUrl.Instance.UrlGetAdvertisement; } }
        /// <summary>
        /// 埋点
        /// </summary>
        public static string UrlAdvertisementStat { get { return AirUrl.Instance.UrlAdvertisementStat; } }
        /// <summary>
        /// 关联设备统计
        /// </summary>
        public static string UrlLinkDeviceStat { get { return AirUrl.Instance.UrlLinkDeviceStat; } }
        /// <summary>
        /// 反馈
        /// </summary>
        public static string UrlFeedback
        {
            get
            {
                return AirUrl.Instance.UrlFeedback;
            }
        }
        /// <summary>
        /// 数据LB
        /// </summary>
        public static string UrlDataLB { get { return AirUrl.Instance.UrlDataLB; } }
        /// <summary>
        /// Bit数据LB
        /// </summary>
        public static string UrlBitDataLB { get { return AirUrl.Instance.UrlBitDataLB; } }

        /// <summary>
        /// 发送公钥
        /// </summary>
        public static string UrlSendPubKey { get { return AirUrl.Instance.UrlSendPubKey; } }

        /// <summary>
        /// 推送统计
        /// </summary>
        public static string UrlPushStat { get { return AirUrl.Instance.UrlPushStat; } }
        /// <summary>
        /// 转发客户端
        /// </summary>
        public static string UrlForwardClient { get { return AirUrl.Instance.UrlForwardClient; } }
        /// <summary>
        /// 公钥统计
        /// </summary>
        public static string UrlSendPubKeyStat { get { return AirUrl.Instance.UrlSendPubKeyStat; } }
        /// <summary>
        /// 启动次数
        /// </summary>
        public static string UrlStartUpStat { get { return AirUrl.Instance.UrlStartUpStat; } }
        /// <summary>
        /// VNC转发
        /// </summary>
        public static string UrlVNCForward { get { return AirUrl.Instance.UrlVNCForward; } }
        /// <summary>
        /// 云盘下载
        /// </summary>
        public static string UrlCloudDownload { get { return AirUrl.Instance.UrlCloudDownload; } }
        /// <summary>
        /// 获取远程黑名单
        /// </summary>
        public static string UrlGetBlackList { get { return AirUrl.Instance.UrlGetBlackList; } }
        /// <summary>
        /// 管理我的账户
        /// </summary>
        public static string UrlManageMyAccount { get { return AirUrl.Instance.UrlManageMyAccount; } }
        /// <summary>
        /// 限额
        /// </summary>
        public static string UrlQuota { get { return AirUrl.Instance.UrlQuota; } }
        /// <summary>
        /// 更新头像
        /// </summary>
        public static string UrlUpdatePersonImage { get { return AirUrl.Instance.UrlUpdatePersonImage; } }
        /// <summary>
        /// 更新黑名单
        /// </summary>
        public static string UrlUpdateBlacklist { get { return AirUrl.Instance.UrlUpdateBlacklist; } }
        /// <summary>
        /// 收集错误
        /// </summary>
        public static string UrlErrorCollection { get { return AirUrl.Instance.UrlErrorCollection; } }
        /// <summary>
        /// 获取 Token
        /// </summary>
        public static string UrlGetToken { get { return AirUrl.Instance.UrlGetToken; } }
        /// <summary>
        /// 离线消息
        /// </summary>
        public static string UrlOffLineMsg { get { return AirUrl.Instance.UrlOffLineMsg; } }
        /// <summary>
        /// PC统计
        /// </summary>
        public static string UrlPCStat { get { return AirUrl.Instance.UrlPCStat; } }
        /// <summary>
        /// 解绑PC机
        /// </summary>
        public static string UrlUnbindPC { get { return AirUrl.Instance.UrlUnbindPC; } }
        /// <summary>
        /// 推送到设备
        /// </summary>
        public static string UrlPushToDevice { get { return AirUrl.Instance.UrlPushToDevice; } }
        /// <summary>
        /// 获取国家码
        /// </summary>
        public static string UrlGetCountry { get { return AirUrl.Instance.UrlGetCountry; } }
        /// <summary>
        /// 注册PC机
        /// </summary>
        public static string UrlRegPC { get { return AirUrl.Instance.UrlRegPC; } }
        /// <summary>
        /// 手机照片
        /// </summary>
        public static string UrlPhonePhoto { get { return AirUrl.Instance.UrlPhonePhoto; } }
        /// <summary>
        /// 更新PC机
        /// </summary>
        public static string UrlUpdatePC { get { return AirUrl.Instance.UrlUpdatePC; } }
        /// <summary>
        /// 获取用户信息
        /// </summary>
        public static string UrlGetUserInfo { get { return AirUrl.Instance.UrlGetUserInfo; } }
        /// <summary>
        /// 获取上传授权
        /// </summary>
        public static string UrlGetUploadAuth { get { return AirUrl.Instance.UrlGetUploadAuth; } }
        /// <summary>
        /// 云响应
        /// </summary>
        public static string UrlCloudResponse { get { return AirUrl.Instance.UrlCloudResponse; } }
        /// <summary>
        /// 获取注册用户
        /// </summary>
        public static string UrlGetRegUser { get { return AirUrl.Instance.UrlGetRegUser; } }
        /// <summary>
        /// 捕获验证码
        /// </summary>
        public static string UrlCaptcha { get { return AirUrl.Instance.UrlCaptcha; } }
        /// <summary>
        /// 忘记密码
        /// </summary>
        public static string UrlForgetPassword { get { return AirUrl.Instance.UrlForgetPassword; } }
        /// <summary>
        /// 推送LB
        /// </summary>
        public static string UrlPushLB { get { return AirUrl.Instance.UrlPushLB; } }
        /// <summary>
        /// pOST LB
        /// </summary>
        public static string UrlPostLB { get { return AirUrl.Instance.UrlPostLB; } }
        /// <summary>
        /// 账户登录
        /// </summary>
        public static string UrlLogin { get { return AirUrl.Instance.UrlLogin; } }
        /// <summary>
        /// 修改密码
        /// </summary>
        public static string UrlChangePassword { get { return AirUrl.Instance.UrlChangePassword; } }
        /// <summary>
        /// 获取上传头像URL
        /// </summary>
        public static string UrlGetUploadPersonIcon { get { return AirUrl.Instance.UrlGetUploadPersonIcon; } }
        /// <summary>
        /// 获取流量
        /// </summary>
        public static string UrlGetDataflow { get { return AirUrl.Instance.UrlGetDataflow; } }
        /// <summary>
        /// AirCast 投屏请求帮助
        /// </summary>
        public static string UrlCastRequestHelp { get { return AirUrl.Instance.UrlCastRequestHelp; } }
        /// <summary>
        /// 应用图标地址
        /// </summary>
        public static string UrlAppIcon { get { return AirUrl.Instance.UrlAppIcon; } }
        /// <summary>
        /// 上传统计
        /// </summary>
        public static string UrlUploadStat { get { return AirUrl.Instance.UrlUploadStat; } }
        /// <summary>
        /// 下载统计
        /// </summary>
        public static string UrlDownloadStat { get { return AirUrl.Instance.UrlDownloadStat; } }
        /// <summary>
        /// 更新检测
        /// </summary>
        public static string UrlCheckUpgrade { get { return AirUrl.Instance.UrlCheckUpgrade; } }
        /// <summary>
        /// 投屏请求状态
        /// </summary>
        public static string UrlCastStatus { get { return AirUrl.Instance.UrlCastStatus; } }
        /// <summary>
        /// 获取投屏用户信息
        /// </summary>
        public static string UrlGetCastUserInfo { get { return AirUrl.Instance.UrlGetCastUserInfo; } }
        /// <summary>
        /// EULA
        /// </summary>
        public static string UrlEula { get { return AirUrl.Instance.UrlEula; } }
        /// <summary>
        /// 注册
        /// </summary>
        public static string UrlSignup { get { return AirUrl.Instance.UrlSignup; } }
        /// <summary>
        /// 高级社交网络
        /// </summary>
        public static string UrlSeniorSNS { get { return AirUrl.Instance.UrlSeniorSNS; } }
        /// <summary>
        /// 社交网络
        /// </summary>
        public static string UrlSNS { get { return AirUrl.Instance.UrlSNS; } }
        /// <summary>
        /// 隐私策略
        /// </summary>
        public static string UrlPrivacyPolicy { get { return AirUrl.Instance.UrlPrivacyPolicy; } }
        /// <summary>
        /// Web更新包
        /// </summary>
        public static string UrlUpgradeWebPackage { get { return AirUrl.Instance.UrlUpgradeWebPackage; } }

        /// <summary>
        /// Post 请求地址
        /// </summary>
        public static string UrlPostNoPrivate(string acctID)
        {
            // The out values from LoadPostUrl are discarded, so callers of this method cannot see
            // response text or error messages.
            string strRet;
            string strErr;

            // Fetches when no base is cached or a reset is pending. It returns urlPostBase rather
            // than the formatted urlPost, so after a failed fetch the result is the previous base
            // or an empty string.
            if (string.IsNullOrEmpty(urlPostBase) || needResetUrl)
            {
                LoadPostUrl(acctID, out strRet, out strErr);
            }

            return urlPostBase;

        }
        public static string UrlAutoLogin
        {
            get { return AirUrl.Instance.UrlAutoLogin; }
        }
        public static string UrlCastSummary
        {
            get { return AirUrl.Instance.UrlCastSummary; }
        }
        /// <summary>
        /// 用户中心
        /// </summary>
        public static string UrlUserCenter
        {
            get { return AirUrl.Instance.UrlUserCenter; }
        }
        /// <summary>
        /// 购买GarroVik
        /// </summary>
        public static string UrlGarroVikPremium
        {
            get { return AirUrl.Instance.UrlGarroVikPremium; }
        }
        /// <summary>
        /// 购买AirCast
        /// </summary>
        public static string UrlGarroVikCastPremium
        {
            get { return AirUrl.Instance.UrlGarroVikCastPremium; }
        }
        /// <summary>
        /// 获取AirCast
        /// </summary>
        public static string UrlGetCast
        {
            get { return AirUrl.Instance.UrlGetCast; }
        }
        /// <summary>
        /// GarroVik增加设备
        /// </summary>
        public static string UrlGarroVikAddDevices
        {
            get { return AirUrl.Instance.UrlGarroVikAddDevices; }
        }
        /// <summary>
        /// GarroVik续期
        /// </summary>
        public static string UrlGarroVikRenewal
        {
            get { return AirUrl.Instance.UrlGarroVikRenewal; }
        }
        /// <summary>
        /// GarroVik浏览器
        /// </summary>
        public static string UrlGarroVikBrowser
        {
            get { return AirUrl.Instance.UrlGarroVikBrowser; }
        }
        /// <summary>
        /// GarroVikWeb链接
        /// </summary>
        public static string UrlGarroVik
        {
            get { return AirUrl.Instance.UrlGarroVik; }
        }
        /// <summary>
        /// AirCast 主页
        /// </summary>
        public static string UrlGarroVikCastHome
        {
            get { return AirUrl.Instance.UrlGarroVikCastHome; }
        }
        /// <summary>
        /// AirCast Web链接
        /// </summary>
        public static string UrlWebCast
        {
            get { return AirUrl.Instance.UrlWebCast; }
        }
        /// <summary>
        /// GarroVik下载
        /// </summary>
        public static string UrlGarroVikDownload
        {
            get { return AirUrl.Instance.UrlGarroVikDownload; }
        }
        /// <summary>
        /// GarroVik内测版下载
        /// </summary>
        public static string UrlGarroVikBeta
        {
            get { return AirUrl.Instance.UrlGarroVikBeta; }
        }
        /// <summary>
        /// Qiniu上传路径
        /// </summary>
        public static string UrlQiniu
        {
            get { return AirUrl.Instance.UrlQiniu; }
        }
        /// <summary>
        /// 刷新Token
        /// </summary>
        public static string UrlOfRefreshToken
        {
            get { return AirUrl.Instance.UrlOfRefreshToken; }
        }
        /// <summary>
        /// 是否使用TCP
        /// </summary>
        public static bool UseTCP
        {
            get
            {
                // The cached text is reused once it is non-empty, so the source is read only on
                // the first call that returns text.
                if (string.IsNullOrEmpty(useTcpValue))
                {
                    useTcpValue = TiQNarfireE(178390);
                    if (string.IsNullOrEmpty(useTcpValue))
                    {
                        useTcpValue = TiQNarfireE(178390);
                    }
                }
                // bool.Parse accepts only "true" or "false", ignoring case and surrounding
                // whitespace. Any other text throws FormatException on every read, because the
                // cached text is reused.
                return bool.Parse(useTcpValue);
            }
        }
        /// <summary>
        /// 获取Push地址
        /// </summary>
        public static string GetPushUrl(string pushId, int reConnectCount, bool userBackPushUrl, out string strRet, out string strErr)
        {
            // Both out values stay empty when the cached address is used. They are set only when a
            // fetch happens in this call.
            strErr = string.Empty;
            strRet = string.Empty;
            // Refetches when no primary is cached or a reset is pending. A reset is not cleared
            // unless a primary address exists afterwards.
            if (string.IsNullOrEmpty(urlPush) || needResetUrl == true)
            {
                // UrlPushLB needs two placeholders: the push id first, then the key that
                // AirHelper.GetPCPushKey derives from it.
                var strSrc = WebHelper.Shares.GetString(string.Format(UrlPushLB, pushId, AirHelper.GetPCPushKey(pushId)));

                // Only code 1 puts the response text into strRet. On any other code strRet stays
                // empty, so the parsing block below is skipped and the cached addresses stay as
                // they were.
                if (strSrc.Code == 1)
                {
                    strRet = strSrc.ToString();
                }
                else
                {
                    strErr = strSrc.Message;
                    Log.Information(TiQNarfireE(369646), strSrc.ReturnCode, strSrc.Message);
                }

                if (!string.IsNullOrEmpty(strRet))
                {
                    // A response that does not parse gives null here, which also leaves every
                    // cached address unchanged.
                    var json = JsonParser.ParseString(strRet);
                    if (json != null)
                    {
                        // TCP and non-TCP modes read different keys from the same response. Only
                        // TCP mode also takes a post base from it.
                        if (UseTCP)
                        {
                            // This is the same key that LoadPostUrl reads, so either response can
                            // supply the post base.
                            var temp = json.GetString(TiQNarfireE(369740), false);
                            if (!string.IsNullOrEmpty(temp))
                            {
                                // In TCP mode this response also supplies the post base. The
                                // UrlPostBase setter rebuilds urlPost from it as well.
                                UrlPostBase = temp;
                            }
                            // In every branch a value replaces its cache only when it is
                            // non-empty, so a partial response keeps the old value for each
                            // missing key.
                            var temp1 = json.GetString(TiQNarfireE(369768), false);
                            if (!string.IsNullOrEmpty(temp1))
                            {
                                urlPush = temp1;
                            }

                            // The backup address is optional; the fallback after this block fills
                            // it from the primary.
                            var strBackUrl = json.GetString(TiQNarfireE(369804), false);
                            if (!string.IsNullOrEmpty(strBackUrl))
                            {
                                urlPushBack = strBackUrl;
                            }
                        }
                        else
                        {

                            // Non-TCP key for the primary push address.
                            var temp = json.GetString(TiQNarfireE(369848), false);
                            if (!string.IsNullOrEmpty(temp))
                            {
                                urlPush = temp;
                            }
                            // Non-TCP key for the backup push address.
                            var strBackUrl = json.GetString(TiQNarfireE(369884), false);
                            if (!string.IsNullOrEmpty(strBackUrl))
                            {
                                urlPushBack = strBackUrl;
                            }
                        }
                    }
                }
            }
            // If no backup was ever supplied, the backup becomes a copy of the primary. Example: a
            // response with only a primary makes the two addresses identical.
            if (string.IsNullOrEmpty(urlPushBack))
                urlPushBack = urlPush;
            // Example: with RetryConnectPushCount 3, reConnectCount 4 returns the backup and 3
            // returns the primary. Returning here skips the flag reset below, so a pending reset
            // makes the next call fetch again.
            if (reConnectCount > AirConfig.Shares.RetryConnectPushCount || userBackPushUrl)
            {
                return urlPushBack;
            }
            // The flag is cleared only once a primary exists, so an empty or failed response keeps
            // the reset pending for the next call.
            if (!string.IsNullOrEmpty(urlPush) && needResetUrl == true)
            {
                needResetUrl = false;
            }
            return urlPush;
        }
        /// <summary>
        /// 根据用户端口获取真正的Push地址
        /// </summary>
        public static string GetUrlPush(string pushUrl)
        {
            // Without a configured PushPort the address is returned unchanged.
            var strForMat = pushUrl;
            var temp = AirConfig.Shares.PushPort;
            if (!string.IsNullOrEmpty(temp))
            {
                // Keeps the text before the first colon, then appends the TiQNarfireE(58646)
                // separator and the configured port. Example: "host:5000" with port "6000" gives
                // host, then the separator, then 6000. An address with an earlier colon is cut at
                // that first colon.
                strForMat = pushUrl.Split(':')[0] + TiQNarfireE(58646) + temp;
            }
            return strForMat;
        }
        /// <summary>
        /// Raw access to the cached primary; setting it does not touch needResetUrl.
        /// </summary>
        public static string UrlPush
        {
            get { return urlPush; }
            set { urlPush = value; }
        }
        /// <summary>
        /// Raw access to the cached backup; GetPushUrl may later replace it with the primary if it
        /// is set to empty.
        /// </summary>
        public static string UrlPushBack
        {
            get { return urlPushBack; }
            set { urlPushBack = value; }
        }
        /// <summary>
        /// Setting the base also rebuilds urlPost, so the two fields stay consistent. LoadPostUrl
        /// writes both fields directly with the same format.
        /// </summary>
        public static string UrlPostBase
        {
            set
            {
                urlPostBase = value;
                urlPost = string.Format(TiQNarfireE(39830), urlPostBase);
            }
            get
            {
                return urlPostBase;
            }
        }
        /// <summary>
        /// Returns the full post address. The out values are set only when a fetch happens;
        /// otherwise both stay empty.
        /// </summary>
        public static string UrlPost(string acctId, out string strRet, out string strErr)
        {
            strRet = string.Empty;
            strErr = string.Empty;
            if (string.IsNullOrEmpty(urlPost) || needResetUrl == true)
            {
                LoadPostUrl(acctId, out strRet, out strErr);
            }

            return urlPost;
        }

        /// <summary>
        /// 获取Post地址
        /// </summary>
        private static void LoadPostUrl(string acctID, out string strRet, out string strErr)
        {
            // With tryCount at 1 the loop makes a single request. Raising it adds retries for
            // empty responses or responses without the base key.
            int tryCount = 1;
            int i = 0;
            strRet = string.Empty;
            strErr = string.Empty;
            var strUrl = string.Format(UrlPostLB, acctID, AirHelper.GetPCPushKey(acctID));
            while (i < tryCount)
            {
                // UrlPostLB takes the account id and its derived key, in the same order as
                // UrlPushLB.
                var enParam = WebHelper.Shares.GetString(strUrl);
                var str = enParam.ToString();
                // strRet receives the raw response text even when the code is not 1, so callers
                // can inspect both it and strErr.
                strRet = str;
                if (enParam.Code != 1)
                {
                    strErr = enParam.Message;
                }
                Log.Debug(TiQNarfireE(369928), str, strErr);

                // An empty response counts as a failed attempt and leaves the flag and caches
                // unchanged.
                if (string.IsNullOrEmpty(str))
                {
                    ++i;
                }
                else
                {
                    // A response that is JSON but not an object also gives null here.
                    var json = JsonParser.ParseJson(str) as JsonObject;

                    // A present but empty base key still clears the reset flag and keeps the
                    // cached addresses. A missing key counts as a failed attempt and leaves the
                    // reset pending, so the next call fetches again.
                    if (json != null && json.ContainsKey(TiQNarfireE(369740)))
                    {
                        if (!string.IsNullOrEmpty(json.GetString(TiQNarfireE(369740), false)))
                        {
                            urlPostBase = (json[TiQNarfireE(369740)] as JsonString).Value;
                            urlPost = string.Format(TiQNarfireE(39830), urlPostBase);
                        }
                        // Clearing here also stops GetPushUrl from refetching the push address,
                        // because both paths share this flag.
                        needResetUrl = false;
                        return;
                    }
                    ++i;
                }
            }
        }
        /// <summary>
        /// A plain stored value with no conversion or validation; it reads 0 until something sets
        /// it.
        /// </summary>
        public static long ServerTimeStamp
        {
            set
            {
                serverTimeStamp = value;
            }
            get
            {
                return serverTimeStamp;
            }
        }
        static long serverTimeStamp = 0; //服务器时间戳

        /// <summary>
        /// 反馈日志授权
        /// </summary>
        public static string UrlS3FeedbackAuthPart { get { return AirUrl.Instance.UrlS3FeedbackAuthPart; } }
        /// <summary>
        /// 反馈日志完成
        /// </summary>
        public static string UrlS3FeedbackComplete { get { return AirUrl.Instance.UrlS3FeedbackComplete; } }
        /// <summary>
        /// 反馈日志授权
        /// </summary>
        public static string UrlFeedbackAuth { get { return AirUrl.Instance.UrlFeedbackAuth; } }
        /// <summary>
        /// 反馈绑定
        /// </summary>
        public static string UrlFeedbackBind { get { return AirUrl.Instance.UrlFeedbackBind; } }
        /// <summary>
        /// PC反馈
        /// </summary>
        public static string UrlPCFeedback { get { return AirUrl.Instance.UrlPCFeedback; } }
        /// <summary>
        /// 好友备注
        /// </summary>
        public static string UrlFriendRemark { get { return AirUrl.Instance.UrlFriendRemark; } }
        /// <summary>
        /// 文件管理器上传
        /// </summary>
        public static string UrlFileManagerOfUpload { get { return AirUrl.Instance.UrlFileManagerOfUpload; } }
        /// <summary>
        /// 文件管理器下载
        /// </summary>
        public static string UrlFileManagerOfDownload { get { return AirUrl.Instance.UrlFileManagerOfDownload; } }
        /// <summary>
        /// 登录次数统计
        /// </summary>
        public static string UrlLoginStat { get { return AirUrl.Instance.UrlLoginStat; } }
        /// <summary>
        /// 手机屏幕截图
        /// </summary>
        public static string UrlAirMirrorScreenshot { get { return AirUrl.Instance.UrlAirMirrorScreenshot; } }
        /// <summary>
        /// 手机摄像头
        /// </summary>
        public static string UrlAirMirrorCamera { get { return AirUrl.Instance.UrlAirMirrorCamera; } }
        /// <summary>
        /// 获取通用配置
        /// </summary>
        public static string UrlGetCommonConfig { get { return AirUrl.Instance.UrlGetCommonConfig; } }
        /// <summary>
        /// 获取收藏
        /// </summary>
        public static string UrlGetFavorites { get { return AirUrl.Instance.UrlGetFavorites; } }
        /// <summary>
        /// 更新收藏
        /// </summary>
        public static string UrlUpdateFavorites { get { return AirUrl.Instance.UrlUpdateFavorites; } }
        /// <summary>
        /// 主页
        /// </summary>
        public static string UrlHome { get { return AirUrl.Instance.UrlHome; } }
        /// <summary>
        /// 获取拉新码
        /// </summary>
        public static string UrlGetShareCode { get { return AirUrl.Instance.UrlGetShareCode; } }
        /// <summary>
        /// 校验拉新码有效性
        /// </summary>
        public static string UrlShareCodeCheck { get { return AirUrl.Instance.UrlShareCodeCheck; } }
        /// <summary>
        /// 是否已绑定手机
        /// </summary>
        public static string UrlHasBindPhone { get { return AirUrl.Instance.UrlHasBindPhone; } }
        /// <summary>
        /// 查询拉新码
        /// </summary>
        public static string UrlQueryShareCode { get { return AirUrl.Instance.UrlQueryShareCode; } }
        /// <summary>
        /// cast直播api
        /// </summary>
        public static string UrlCastLiveApi { get { return AirUrl.Instance.UrlCastLiveApi; } }
        /// <summary>
        /// 视频帧率
        /// </summary>
        public static int StreamingFPS
        {
            // Defaults to 15 only when the key is missing or empty. int.TryParse writes 0 on
            // failure, so stored text such as "abc" gives 0, while "30" gives 30.
            get
            {
                var ifps = 15;
                // Reads from the TiQNarfireE(39404) section of Folder.ConfigIniFile, which
                // StreamingQuality shares under a different key.
                var sfps = IniClass.GetIniSectionKey(TiQNarfireE(39404), TiQNarfireE(39648), Folder.ConfigIniFile, 0);
                if (!string.IsNullOrEmpty(sfps))
                {
                    int.TryParse(sfps, out ifps);
                }
                return ifps;
            }
            set
            {
                // Writes the number as decimal text to the same section and key that the getter
                // reads, so the value lasts across runs.
                IniClass.SetIniSectionKey(TiQNarfireE(39404), TiQNarfireE(39648), value.ToString(), Folder.ConfigIniFile);
            }
        }
        /// <summary>
        /// 视频质量
        /// </summary>
        public static int StreamingQuality
        {
            // Follows the same pattern as StreamingFPS with a default of 2. Text that does not
            // parse gives 0 instead of the default.
            get
            {
                var iqua = 2;
                var squa = IniClass.GetIniSectionKey(TiQNarfireE(39404), TiQNarfireE(39676), Folder.ConfigIniFile, 0);
                if (!string.IsNullOrEmpty(squa))
                {
                    int.TryParse(squa, out iqua);
                }
                return iqua;
            }
            set
            {
                // Stores the quality as text beside the frame rate in the shared section.
                IniClass.SetIniSectionKey(TiQNarfireE(39404), TiQNarfireE(39676), value.ToString(), Folder.ConfigIniFile);
            }
        }
    }
}
