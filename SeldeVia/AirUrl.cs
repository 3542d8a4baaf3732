/*
 * Provides a catalogue of web, API, websocket and download addresses through one shared AirUrl
 * object reached via Instance. The constructor picks four base hosts once from Common.IsDebug, and
 * many properties add a relative path to one of them. Other properties test Common.IsDebug,
 * Common.IsBeta or Common.IsWelmero on every read, or return a fixed string. Host-based properties
 * therefore keep the scheme chosen at construction, while the self-testing ones follow the flag as
 * it is at call time. Strings containing {0}, {1} and so on are templates that callers fill with
 * string.Format before sending a request.
 */
using System;

namespace SeldeVia
{
    /// <summary>
    /// Only the constructor writes the four host fields, and every property is a getter with no
    /// setter. After construction an instance exposes no way to change what it returns, apart from
    /// the Common flags that some getters read directly.
    /// </summary>
    public class AirUrl
    {
        /// <summary>
        /// Stays null until the first read of Instance. After that it holds the same object,
        /// because only Instance writes it, and only when it is still null.
        /// </summary>
        private static AirUrl instance = null;
        /// <summary>
        /// Used only inside Instance. Creation of the shared object happens under this lock, with
        /// the null test repeated there.
        /// </summary>
        private static readonly object padlock = new object();

        /// <summary>
        /// Base for site pages such as sign-up, policy, download and account pages. Both branches
        /// end in "/", so the paths added to it have no leading slash.
        /// </summary>
        private string UrlGarroVikHost;
        /// <summary>
        /// Base for most API paths in this class, such as device, favorites, messaging and upgrade
        /// checks. It also ends in "/", and UrlCheckDomain returns it unchanged.
        /// </summary>
        private string UrlSignatureHost;
        /// <summary>
        /// Already includes the "api/" segment. For example, UrlGetSOSUploadAuth yields this base
        /// followed by "sos/tokenapk", with no extra "api/".
        /// </summary>
        private string UrlSouthEastLB_2;
        /// <summary>
        /// Already includes a versioned path segment ending in "/". Login, trial and referral
        /// properties add only the final resource path.
        /// </summary>
        private string UrlUserCenterHost;

        /// <summary>
        /// Double-checked creation. The first test returns an existing object without taking the
        /// lock. The second test, inside the lock, stops a waiting thread from replacing an object
        /// that another thread has just built.
        /// </summary>
        public static AirUrl Instance
        {
            get
            {
                // Fast path: once the object exists, reads never touch padlock.
                if (null != instance)
                {
                    return instance;
                }

                lock (padlock)
                {
                    // Example: threads A and B both find instance null at the first test. A takes
                    // the lock and constructs. B then takes the lock, sees a non-null instance,
                    // skips construction and returns A's object.
                    if (null == instance)
                    {
                        instance = new AirUrl();
                    }
                }

                return instance;
            }
        }

        /// <summary>
        /// Chooses http when Common.IsDebug is true and https otherwise, reading the flag once. A
        /// later change to the flag does not reach the four fields. If the flag is true at
        /// construction and false afterwards, UrlPhoneVerify still starts with http, while
        /// UrlCastLink, which tests the flag on each read, returns https. Because the constructor
        /// is public, code can also build instances apart from Instance. Each one gets hosts for
        /// the flag value current at its own construction.
        /// </summary>
        public AirUrl()
        {
            UrlGarroVikHost = Common.IsDebug ? "http://www.devicehub.example/" : "https://www.devicehub.example/";
            UrlSignatureHost = Common.IsDebug ? "http://api.devicehub.example/" : "https://api.devicehub.example/";
            UrlSouthEastLB_2 = Common.IsDebug
                    ? "http://filemanager.devicehub.example/api/"
                    : "https://filemanager.devicehub.example/api/";
            UrlUserCenterHost = Common.IsDebug ? "http://uct.devicehub.example/20_12_30/" : "https://uct.devicehub.example/20_12_30/";
        }

        #region URL


        /// <summary>
        /// A fixed string with no flag test, so debug and release receive the same value.
        /// </summary>
        public string UrlGetQRCode
        {
            get { return "http://websocket.devicehub.example/ws2?type=a"; }
        }

        public string UrlAndroidCastBrokenFAQ
        {
            get { return "https://www.devicehub.example/fq.php?article=526"; }
        }

        public string UrlBluetoothFAQ
        {
            get { return "https://www.devicehub.example/fq.php?article=518"; }
        }
        /// <summary>
        /// Points at the same page as UrlAndroidCastBrokenFAQ and UrlBluetoothFAQ, but without the
        /// article query those two add.
        /// </summary>
        public string UrlAndroidUSBDebugFAQ
        {
            get { return "https://www.devicehub.example/fq.php"; }
        }
        public string UrlGetSOSUploadAuth
        {
            get { return UrlSouthEastLB_2 + "sos/tokenapk"; }
        }
        public string UrlPhoneVerify
        {
            get { return UrlGarroVikHost + "shortmsg/api/phoneverify"; }
        }
        public string UrlApplyTrial
        {
            get { return UrlUserCenterHost + "payment/apptrial/addtask"; }
        }
        /// <summary>
        /// Takes one placeholder. For example, string.Format(UrlCanTrial, value) puts value right
        /// after "q=". string.Format does no URL encoding, so a value containing "&amp;" or spaces
        /// is inserted as given.
        /// </summary>
        public string UrlCanTrial
        {
            get { return UrlUserCenterHost + "payment/apptrial/cantrial?q={0}"; }
        }
        /// <summary>
        /// Tests Common.IsDebug on each read instead of using a host field, so its scheme follows
        /// the flag at call time. UrlWebCast builds the same base and adds "cast/".
        /// </summary>
        public string UrlCastLink
        {
            get { return Common.IsDebug ? "http://link.devicehub.example/" : "https://link.devicehub.example/"; }
        }

        /// <summary>
        /// Takes no argument. UrlStreamingLog and UrlCtrolLog on the same host each expect one
        /// value after "q=".
        /// </summary>
        public string UrlUseLog
        {
            get { return Common.IsDebug ? "http://cast.devicehub.example/stat/api/json/console_logs" : "https://cast.devicehub.example/stat/api/json/console_logs"; }
        }

        public string UrlStreamingLog
        {
            get { return Common.IsDebug ? "http://cast.devicehub.example/stat/api/gzip/stream_logs?q={0}" : "https://cast.devicehub.example/stat/api/gzip/stream_logs?q={0}"; }
        }

        public string UrlCtrolLog
        {
            get { return Common.IsDebug ? "http://cast.devicehub.example/stat/api/json/control_logs?q={0}" : "https://cast.devicehub.example/stat/api/json/control_logs?q={0}"; }
        }

        /// <summary>
        /// Built from UrlSignatureHost, so its scheme was fixed when the instance was constructed.
        /// The {0} must be filled with string.Format before use.
        /// </summary>
        public string UrlTurnServer
        {
            get { return UrlSignatureHost + "address/request?q={0}"; }
        }

        public string UrlQueryUserInfo
        {
            get { return UrlSignatureHost + "turn/uinfo"; }
        }

        public string UrlCancelCurringPay
        {
            get { return UrlGarroVikHost + "payment/vipauto/cancel"; }
        }

        public string UrlNonRootHelper
        {
            get { return Common.IsDebug ? "http://kb.devicehub.example/518/" : "https://kb.devicehub.example/518/"; }
        }

        public string UrlGetConnectStatus
        {
            get { return UrlSignatureHost + "ws/uonline"; }
        }
        public string UrlDeleteOfflineFile
        {
            get { return UrlSouthEastLB_2 + "offlinedeleterecord"; }
        }
        public string UrlWebUnbind
        {
            get { return UrlSignatureHost + "ws/web_unbind"; }
        }
        public string UrlGarroVikFAQ
        {
            // string.Format gets a constant argument here, so the language segment of the result
            // is always "en", and the address always uses https.
            get { return string.Format("https://help.devicehub.example/{0}/", "en"); }
        }
        public string UrlLoadBalance
        {
            get { return Common.IsDebug ? "http://passportapi.devicehub.example/loadbalance/getaddr" : "https://passportapi.devicehub.example/loadbalance/getaddr"; }
        }

        public string UrlQuickGuide
        {
            get { return "https://www.devicehub.example/quick-guide/"; }

        }
        /// <summary>
        /// The beta and release APK checks share the "zsupgrade/checkupdate/" prefix on
        /// UrlSignatureHost and differ only in the last segment. UrlPCBeta and UrlCheckUpgrade use
        /// the same prefix.
        /// </summary>
        public string UrlApkBeta
        {
            get { return UrlSignatureHost + "zsupgrade/checkupdate/apk_b"; }
        }

        public string UrlApkRelease
        {
            get { return UrlSignatureHost + "zsupgrade/checkupdate/apk1612"; }
        }

        public string UrlGooglePlayBeta
        {
            get { return "https://play.google.com/apps/testing/com.devicehub.example"; }
        }

        public string UrlGooglePlayRelease
        {
            get { return "https://play.google.com/store/apps/details?id=com.devicehub.example"; }
        }

        public string UrlPCBeta
        {
            get { return UrlSignatureHost + "zsupgrade/checkupdate/pc_b"; }
        }
        public string UrlGetSession
        {
            get { return "https://api.devicehub.example/session"; }
        }

        public string UrlSaveTeamMsg
        {
            get { return UrlSignatureHost + "team/saveMsg"; }
        }

        public string UrlGetAvatar
        {
            get { return UrlSignatureHost + "im/getAvatar"; }
        }

        /// <summary>
        /// Written out in full rather than built from UrlUserCenterHost, so its version segment is
        /// its own and not the one stored in that field.
        /// </summary>
        public string UrlChangeNickname
        {
            get { return Common.IsDebug ? "https://uct.devicehub.example/21_2_0/account/changenickname" : "https://uct.devicehub.example/21_2_0/account/changenickname"; }
        }

        public string UrlS3PartAuth
        {
            get { return UrlSouthEastLB_2 + "s3/getuploadtoken"; }
        }

        public string UrlS3PartComplete
        {
            get { return UrlSouthEastLB_2 + "s3/completemultipartupload"; }
        }
        /// <summary>
        /// Takes four placeholders: {0} and {1} form the path, {2} is the part number and {3} the
        /// upload id. For example, string.Format(UrlS3PartUpload, a, b, 3, id) gives path a/b with
        /// partNumber=3. Passing fewer than four arguments makes string.Format throw
        /// FormatException. The string is fixed and not affected by any flag.
        /// </summary>
        public string UrlS3PartUpload
        {
            get { return "http://s3.devicehub.example/{0}/{1}?partNumber={2}&uploadId={3}"; }
        }
        public string UrlSystemNotifyResp
        {
            get { return UrlSignatureHost + "im/system_notification_resp"; }
        }
        public string UrlSystemNotify
        {
            get { return UrlSignatureHost + "im/system_notification"; }
        }
        public string UrlSendByEmail
        {
            get { return UrlSignatureHost + "im/msg"; }
        }
        public string UrlGetBetaRelation
        {
            get { return UrlSignatureHost + "relationship"; }
        }
        public string UrlLog
        {
            get { return Common.IsDebug ? "http://console.devicehub.example/api/console_logs" : "https://console.devicehub.example/api/console_logs"; }
        }
        public string UrlPushCollect
        {
            get { return Common.IsDebug ? "http://console.devicehub.example/api/json/push_logs?q={0}" : "https://console.devicehub.example/api/json/push_logs?q={0}"; }
        }
        public string UrlFriend
        {
            get { return UrlSignatureHost + "favorites/friend"; }
        }
        public string UrlAppMsgStat
        {
            get { return Common.IsDebug ? "http://stat.devicehub.example/api/json/appmsg_logs" : "https://stat.devicehub.example/api/json/appmsg_logs"; }
        }
        public string UrlGetFindDevice
        {
            get { return UrlSignatureHost + "ws/lbstask"; }
        }
        public string UrlPostActionData
        {
            get { return Common.IsDebug ? "http://console.devicehub.example/api/json/events" : "https://console.devicehub.example/api/json/events"; }
        }

        /// <summary>
        /// In debug this returns a literal IP address with an explicit port, not a host name, so
        /// the two modes differ in more than the scheme.
        /// </summary>
        public string UrlGarrovikLbs
        {
            get { return Common.IsDebug ? "http://203.0.113.10:8324/api/address" : "https://lbs.devicehub.example/api/address"; }
        }

        /// <summary>
        /// Returns the API base itself, trailing "/" included, rather than a path under it.
        /// </summary>
        public string UrlCheckDomain
        {
            get { return UrlSignatureHost; }
        }

        public string UrlThirdPartyLogin
        {
            get { return Common.IsDebug ? "http://passportapi.devicehub.example/v2/user/thirdparty_verify_user" : "https://passportapi.devicehub.example/v2/user/thirdparty_verify_user"; }
        }

        public string UrlThirdPartyRegUser
        {
            get { return Common.IsDebug ? "http://passportapi.devicehub.example/v2/user/thirdparty_reg_user" : "https://passportapi.devicehub.example/v2/user/thirdparty_reg_user"; }
        }

        public string UrlGetPCConfig
        {
            get { return UrlSignatureHost + "device/pc_config"; }
        }

        public string UrlPhoneOpStat
        {
            get { return Common.IsDebug ? "http://stat.devicehub.example/api/json/phone_op_logs?q={0}" : "https://stat.devicehub.example/api/json/phone_op_logs?q={0}"; }
        }

        public string UrlAirIMEStat
        {
            get { return Common.IsDebug ? "http://stat.devicehub.example/api/json/ime_stat_logs" : "https://stat.devicehub.example/api/json/ime_stat_logs"; }
        }

        public string UrlAirCloudStat
        {
            get { return Common.IsDebug ? "http://console.devicehub.example/api/json/cloud_logs" : "https://console.devicehub.example/api/json/cloud_logs"; }
        }

        public string UrlVerifyAccount
        {
            get { return Common.IsDebug ? "http://passportapi.devicehub.example/v2/user/verify_user_id" : "https://passportapi.devicehub.example/v2/user/verify_user_id"; }
        }
        public string UrlGetWebSiteUrl
        {
            get { return UrlSignatureHost + "siteurl"; }
        }
        public string UrlGetAdvertisement
        {
            get { return UrlSignatureHost + "zsupgrade/affichecheck"; }
        }
        public string UrlAdvertisementStat
        {
            get { return Common.IsDebug ? "http://stat.devicehub.example/api/json/affiche_log" : "https://stat.devicehub.example/api/json/affiche_log"; }
        }
        public string UrlLinkDeviceStat
        {
            get { return Common.IsDebug ? "http://console.devicehub.example/api/json/phone_submit" : "https://console.devicehub.example/api/json/phone_submit"; }
        }
        public string UrlFeedback
        {
            get { return Common.IsDebug ? "http://console.devicehub.example/api/feedback" : "http://console.devicehub.example/api/feedback"; }
        }

        /// <summary>
        /// Reads Common.IsDebug on each call, like UrlBitDataLB below. Both sit under the same
        /// dataflow path and differ only in the final segment.
        /// </summary>
        public string UrlDataLB
        {
            get { return Common.IsDebug
                    ? "http://passportapi.devicehub.example/v2/dataflow/getlbconfig"
                    : "https://passportapi.devicehub.example/v2/dataflow/getlbconfig"; }
        }
        public string UrlBitDataLB
        {
            get { return Common.IsDebug
                    ? "http://passportapi.devicehub.example/v2/dataflow/getipbylocalpool"
                    : "https://passportapi.devicehub.example/v2/dataflow/getipbylocalpool"; }
        }
        public string UrlSendPubKey
        {
            get { return "https://dataflow.devicehub.example/api/dataflow/sendpubkey"; }
        }
        public string UrlPushStat
        {
            get { return Common.IsDebug
                    ? "http://stat.devicehub.example/api/json/push_logs"
                    : "https://stat.devicehub.example/api/json/push_logs"; }
        }
        public string UrlForwardClient
        {
            get { return Common.IsDebug
                    ? "http://203.0.113.11:8003"
                    : "http://203.0.113.11:8003"; }
        }
        /// <summary>
        /// Returns exactly the same strings as UrlPushStat in both modes.
        /// </summary>
        public string UrlSendPubKeyStat
        {
            get { return Common.IsDebug ? "http://stat.devicehub.example/api/json/push_logs"
                    : "https://stat.devicehub.example/api/json/push_logs"; }
        }

        public string UrlStartUpStat
        {
            get { return Common.IsDebug ? "http://stat.devicehub.example/api/json/start_logs" : "http://stat.devicehub.example/api/json/start_logs"; }
        }

        public string UrlVNCForward
        {
            get { return Common.IsDebug ? "http://vncforward.devicehub.example:443" : "http://vncforward.devicehub.example:443"; }
        }


        /// <summary>
        /// In release this is the file-manager host root, with neither the "api/" segment of
        /// UrlSouthEastLB_2 nor a trailing slash. In debug it is a literal IP address with a port.
        /// Callers add their own path, including its leading slash.
        /// </summary>
        public String UrlCloudDownload
        {
            get { return Common.IsDebug
                            ? "http://203.0.113.12:8099"
                            : "https://filemanager.devicehub.example"; }
        }
        
        /// <summary>
        /// Shares the "favorites/" prefix with UrlFriend, UrlUpdateBlacklist, UrlFriendRemark,
        /// UrlGetFavorites and UrlUpdateFavorites. Only the last segment differs.
        /// </summary>
        public string UrlGetBlackList
        {
            get { return UrlSignatureHost+"favorites/remote"; }
        }




        public string UrlManageMyAccount
        {
            get { return UrlGarroVikHost + "m/"; }
        }
        public string UrlQuota
        {
            get { return UrlGarroVikHost + "quota"; }
        }

        /// <summary>
        /// The debug address adds an explicit port and the release one uses the default, so the two
        /// differ in more than the scheme.
        /// </summary>
        public string UrlUpdatePersonImage
        {
            get { return Common.IsDebug ? "http://uct.devicehub.example:3355/2_3_10/icon/modifypicon" : "https://uct.devicehub.example/2_3_10/icon/modifypicon"; }
        }

        public string UrlUpdateBlacklist
        {
            get { return UrlSignatureHost + "favorites/black_op"; }
        }

        public string UrlErrorCollection
        {
            get { return Common.IsDebug ? "https://console.devicehub.example/err.php" : "https://console.devicehub.example/err.php"; }
        }

        /// <summary>
        /// Takes one placeholder after "q=". Both branches use https, so the result does not depend
        /// on Common.IsDebug.
        /// </summary>
        public string UrlGetToken
        {
            get { return Common.IsDebug ? "https://passportapi.devicehub.example/v2/user/getokenlogin?q={0}" : "https://passportapi.devicehub.example/v2/user/getokenlogin?q={0}"; }
        }
        /// <summary>
        /// Takes three placeholders, in the order refresh token, device id, device type. For
        /// example, string.Format(UrlOfRefreshToken, t, id, type) fills them left to right.
        /// </summary>
        public string UrlOfRefreshToken
        {
            get { return UrlUserCenterHost + "thirdpartylogin/refresh?urefresh_token={0}&device_id={1}&device_type={2}"; }
        }
        public string UrlOffLineMsg
        {
            get { return "https://filemanager.devicehub.example/api/offlinejson"; }
        }
        public string UrlPCStat
        {
            get
            {
                return Common.IsDebug ? "http://stat.devicehub.example/api/json/pcstart_logs" : "https://stat.devicehub.example/api/json/pcstart_logs";
            }
        }

        /// <summary>
        /// UrlUnbindPC, UrlRegPC and UrlUpdatePC share the "device/" prefix on UrlSignatureHost.
        /// UrlGetUserInfo uses the same prefix and adds a "q={0}" query.
        /// </summary>
        public string UrlUnbindPC
        {
            get
            {
                return UrlSignatureHost+"device/unreg";
            }
        }

        public string UrlPushToDevice
        {
            get { return "https://filemanager.devicehub.example/api/deviceonline"; }
        }


        public string UrlGetCountry
        {
            get
            {
                return Common.IsDebug ? "http://static.devicehub.example/i18n/country_flag/" :
                    "https://static.devicehub.example/i18n/country_flag/";
            }
        }

        public string UrlRegPC
        {
            get
            {   
                return UrlSignatureHost+"device/reg";
            }
        }

        

        public string UrlPhonePhoto
        {
            get
            {
                return "https://stat.devicehub.example/api/json/imginfo";
            }
        }

        public string UrlUpdatePC
        {
            get
            {
                return UrlSignatureHost+"device/update";
            }
        }

        public string UrlGetUserInfo
        {
            get
            {
                return UrlSignatureHost+"device/info?q={0}";
            }
        }

        /// <summary>
        /// Shares UrlSouthEastLB_2 with the other upload-token and feedback properties, so its
        /// scheme is fixed at construction. UrlFileManagerOfUpload reaches the same host but tests
        /// the flag on each read.
        /// </summary>
        public string UrlGetUploadAuth
        {
            get
            {
                return  UrlSouthEastLB_2 + "qiniu/getuploadtoken";
            }
        }

        public string UrlCloudResponse
        {
            get
            {
                return  UrlSouthEastLB_2 + "resp/pcfileoper";
            }
        }
        public string UrlGetRegUser
        {
            get
            {
                return Common.IsDebug ? "http://passportapi.devicehub.example/v2/user/reg_user" : "https://passportapi.devicehub.example/v2/user/reg_user";
            }
        }

        public string UrlCaptcha
        {
            get
            {   
                return Common.IsDebug ? "http://passportapi.devicehub.example/v2/captcha/refresh" : "https://passportapi.devicehub.example/v2/captcha/refresh";
            }
        }

        public string UrlForgetPassword
        {
            get
            {
                return UrlGarroVikHost + "forgetpwd";
            }
        }

        public string UrlGooglePlay
        {
            get
            {
                return "https://play.google.com/store/apps/details?id=com.devicehub.example";
            }
        }

        /// <summary>
        /// Both branches take two placeholders: push id first, then key. The debug form goes
        /// through a debug script with debug=1, so its path differs from release as well as its
        /// scheme.
        /// </summary>
        public string UrlPushLB
        {
            get
            {   
                return Common.IsDebug ? "http://push.devicehub.example/debug.php?debug=1&push_id={0}&key={1}" : "https://push.devicehub.example/?push_id={0}&key={1}";
            }
        }

        /// <summary>
        /// Same argument order as UrlPushLB: account id, then key. Both branches point at the same
        /// debug script, and only the debug branch adds debug=1.
        /// </summary>
        public string UrlPostLB
        {
            get
            {
                return  Common.IsDebug ? "http://console.devicehub.example/debug.php?debug=1&account_id={0}&key={1}" : "https://console.devicehub.example/debug.php?account_id={0}&key={1}";
            }
        }

        public string UrlLogin
        {
            get
            {
                return UrlUserCenterHost + "account/login";
            }
        }

        /// <summary>
        /// Carries its own version segment rather than using UrlUserCenterHost, and tests
        /// Common.IsDebug on each read.
        /// </summary>
        public string UrlBusinessGetDevices
        {
            get
            {
                return Common.IsDebug ? "http://uct.devicehub.example/21_2_0/business/getdevices" : "https://uct.devicehub.example/21_2_0/business/getdevices";
            }
        }

        public string UrlChangePassword
        {
            get
            {
                return UrlGarroVikHost + "account/changepassword";
            }
        }

        public string UrlGetUploadPersonIcon
        {
            get
            {
                return  UrlSouthEastLB_2 + "uploadtoken";
            }
        }

        public string UrlGetDataflow
        {
            get
            {
                return UrlSignatureHost + "dataflows";
            }
        }

        public string UrlCastRequestHelp
        {
            get
            {
                return "https://www.devicehub.example/cast-help";
            }
        }

        /// <summary>
        /// Ends in "/", so callers add the rest of the path directly.
        /// </summary>
        public string UrlAppIcon
        {
            get { return UrlSignatureHost+"retail/appicon/";}
        }

        public string UrlUploadStat
        {
            get { return Common.IsDebug ? "http://stat.devicehub.example/api/json/upload_logs" : "https://stat.devicehub.example/api/json/upload_logs"; }
        }

        public string UrlDownloadStat
        {
            get { return Common.IsDebug ? "http://stat.devicehub.example/api/json/download_logs" : "https://stat.devicehub.example/api/json/download_logs"; }
        }

        /// <summary>
        /// Takes six placeholders, in the order app_ver, device_type, app_channel, version,
        /// is_beta, lang. string.Format needs at least six arguments. For example,
        /// string.Format(UrlCheckUpgrade, "3.1", 1, "win", 2, 0, "en") ends with
        /// "is_beta=0&amp;lang=en".
        /// </summary>
        public string UrlCheckUpgrade
        {
            get { return UrlSignatureHost + "zsupgrade/checkupdate/pc?app_ver={0}&device_type={1}&app_channel={2}&version={3}&is_beta={4}&lang={5}"; }
        }
       
        /// <summary>
        /// Takes one placeholder after "q=". UrlGetCastUserInfo below sits on UrlUserCenterHost
        /// instead and takes no argument.
        /// </summary>
        public string UrlCastStatus
        {
            get { return UrlSignatureHost + "garrovikcast/check?q={0}"; }
        }
        public string UrlGetCastUserInfo
        {
            get { return UrlUserCenterHost + "garrovikcast/checksn"; }
        }

        /// <summary>
        /// Expression-bodied, but it resolves the same way as the other UrlGarroVikHost properties.
        /// </summary>
        public string UrlEula => UrlGarroVikHost + "eula/index.html";

        public string UrlSignup => UrlGarroVikHost + "signup";


        /// <summary>
        /// Returns a string identical to UrlSNS. Both are secure websocket addresses whose only
        /// debug difference is port 6443 instead of 443.
        /// </summary>
        public string UrlSeniorSNS
        {
            get
            {
                return Common.IsDebug
                    ? "wss://seloadbalance.devicehub.example:6443/2_0_0/sns"
                    : "wss://seloadbalance.devicehub.example:443/2_0_0/sns";
            }
        }

        public string UrlSNS
        {
            get
            {
                return Common.IsDebug
                    ? "wss://seloadbalance.devicehub.example:6443/2_0_0/sns"
                    : "wss://seloadbalance.devicehub.example:443/2_0_0/sns";
            }
        }

        public string UrlPrivacyPolicy
        {
            get { return UrlGarroVikHost + "policy"; }
        }
        /// <summary>
        /// Takes three placeholders, in the order version, app_ver, device_type. UrlCheckUpgrade
        /// puts app_ver first, so each caller must follow the order of the property it formats.
        /// </summary>
        public string UrlUpgradeWebPackage
        {
            get
            {   
                return UrlSignatureHost + "zsupgrade?version={0}&app_ver={1}&device_type={2}";
            }
        }

        /// <summary>
        /// The debug address adds an explicit port. UrlBusinessAutoLogin below has the same shape
        /// but a different version segment and path.
        /// </summary>
        public string UrlAutoLogin
        {
            get
            {
                return Common.IsDebug ? "http://uct.devicehub.example:3335/20_12_30/account/autologin" : "https://uct.devicehub.example/20_12_30/account/autologin";
            }
        }

        public string UrlBusinessAutoLogin
        {
            get
            {
                return Common.IsDebug ? "http://uct.devicehub.example:3335/21_2_2/business/autologin" : "https://uct.devicehub.example/21_2_2/business/autologin";
            }
        }

        public string UrlCastSummary
        {
            get
            {
                return UrlGarroVikHost + "cast-free-summary";
            }
        }

        /// <summary>
        /// Written as full strings, so the flag is read on each call rather than at construction.
        /// The text equals UrlUserCenterHost followed by "account", without a trailing slash.
        /// </summary>
        public string UrlUserCenter
        {
            get
            {
                if (Common.IsDebug)
                {
                    return "http://uct.devicehub.example/20_12_30/account";
                }
                else
                {
                    return "https://uct.devicehub.example/20_12_30/account";
                }
            }
        }

        public string UrlGarroVikPremium
        {
            get
            {
                return UrlGarroVikHost + "upgrade";
            }
        }

        public string UrlGarroVikCastPremium
        {
            get
            {
                return UrlGarroVikHost + "cast-premium";
            }
        }
        public string UrlGetCast
        {
            get
            {
                
                return UrlGarroVikHost + "cast";
            }
        }

        public string UrlGarroVikAddDevices
        {
            get { return UrlGarroVikHost + "other-device"; }
        }

        public string UrlGarroVikRenewal
        {
            get { return UrlGarroVikHost + "renew"; }
        }

        /// <summary>
        /// Tests Common.IsDebug first and then Common.IsBeta. Of the four combinations, only
        /// release with IsBeta false returns https. The other three return the same http address.
        /// </summary>
        public  String UrlGarroVikBrowser
        {
            get 
            {
                if (Common.IsDebug)
                {
                    if (Common.IsBeta)
                    {
                        return "http://browser.devicehub.example";
                    }
                    else
                    {
                        return "http://browser.devicehub.example";
                    }
                }
                else
                {
                    if (Common.IsBeta)
                    {
                        return "http://browser.devicehub.example";
                    }
                    else
                    {
                        return "https://browser.devicehub.example";
                    }
                }
            }
        }

        /// <summary>
        /// Like the other UrlGarroVikHost paths, this takes its scheme from construction time. It
        /// ends in "/", unlike UrlGarroVikCastHome.
        /// </summary>
        public string UrlGarroVik
        {
            get { return UrlGarroVikHost + "download-pc/"; }
        }

        public string UrlGarroVikCastHome
        {
            get { return UrlGarroVikHost + "downloadcast"; }
        }



        /// <summary>
        /// Recomputes the base on each read, so the result equals UrlCastLink + "cast/" for the
        /// flag value at call time.
        /// </summary>
        public string UrlWebCast
        {
            get { return (Common.IsDebug ? "http://link.devicehub.example/" : "https://link.devicehub.example/") + "cast/"; }
        }

        /// <summary>
        /// Ends in "/". UrlGarroVikBeta extends the same path with "beta/".
        /// </summary>
        public string UrlGarroVikDownload
        {
            get { return UrlGarroVikHost + "download/"; }
        }

        public string UrlGarroVikBeta
        {
            get { return UrlGarroVikHost + "download/beta/"; }
        }
        /// <summary>
        /// The fixed address of an external upload service. It uses no host field and no flag.
        /// </summary>
        public String UrlQiniu
        {
            get { 
                    return "http://upload.qiniu.com";
            }
        }
        /// <summary>
        /// Takes four placeholders: key, sha256, part number, upload id. UrlS3FeedbackComplete
        /// below takes three, in the order key, upload id, account id.
        /// </summary>
        public String UrlS3FeedbackAuthPart
        {
            get { 
                    return UrlSouthEastLB_2 + "feedbacktoken/partauth?key={0}&sha256={1}&part_number={2}&upload_id={3}";
            }
        }

        public String UrlS3FeedbackComplete
        {
            get { 
                    return UrlSouthEastLB_2 + "feedbacktoken/completepart?key={0}&upload_id={1}&account_id={2}";
            }
        }

        /// <summary>
        /// Takes one placeholder after "q=". UrlFeedbackBind takes none, and both build on
        /// UrlSouthEastLB_2.
        /// </summary>
        public String UrlFeedbackAuth {
            get {
                    return UrlSouthEastLB_2 + "feedbacktoken?q={0}";
            }
        }

        public String UrlFeedbackBind {
            get {
                    return UrlSouthEastLB_2 + "bindfeedback";
            }
        }

        public String UrlPCFeedback
        {
            get { 
                return UrlSignatureHost + "feedback";
            }
        }

        public String UrlFriendRemark
        {
            get
            { 
                return UrlSignatureHost + "favorites/friend_op";
            }
        }

        /// <summary>
        /// Reaches the same file-manager "api/" path as UrlSouthEastLB_2 but reads Common.IsDebug
        /// on each call. Its scheme can therefore differ from the host field's if the flag changed
        /// after construction.
        /// </summary>
        public string UrlFileManagerOfUpload
        {
            get { return Common.IsDebug ? "http://filemanager.devicehub.example/api/uploadtoken" : "https://filemanager.devicehub.example/api/uploadtoken"; }
        }

        public string UrlFileManagerOfDownload
        {
            get {
                return Common.IsDebug ? "http://filemanager.devicehub.example/api/generatetoken" : "https://filemanager.devicehub.example/api/generatetoken"; }
        }

        public String UrlLoginStat
        {
            get { return Common.IsDebug ? "http://stat.devicehub.example/api/json/qrcode_logs" : "http://stat.devicehub.example/api/json/qrcode_logs"; }
        }

        /// <summary>
        /// Returns exactly what UrlAirMirrorCamera returns. The debug and release values differ
        /// only in port, 6443 versus 443.
        /// </summary>
        public String UrlAirMirrorScreenshot
        {
            get
            {
                return Common.IsDebug
                    ? "wss://mirror-cast.devicehub.example:6443"
                    : "wss://mirror-cast.devicehub.example:443";
            }
        }

        public String UrlAirMirrorCamera
        {
            get
            {
                return Common.IsDebug
                    ? "wss://mirror-cast.devicehub.example:6443"
                    : "wss://mirror-cast.devicehub.example:443";
            }
        }

        /// <summary>
        /// Built from UrlSignatureHost, so it shares that field's construction-time scheme with the
        /// favorites properties that follow.
        /// </summary>
        public String UrlGetCommonConfig
        {
            get { return UrlSignatureHost + "info/deviceconfig"; }
        }

        public String UrlGetFavorites
        {
            get { return UrlSignatureHost + "favorites/retrieve"; }
        }

        public String UrlUpdateFavorites
        {
            get { return UrlSignatureHost + "favorites/update"; }
        }

        /// <summary>
        /// Either flag, Common.IsDebug or Common.IsWelmero, selects the named host. Only when both
        /// are false does this return the fixed IP address.
        /// </summary>
        public string UrlHome
        {
            get { return Common.IsDebug || Common.IsWelmero ? "http://home.devicehub.example/" : "http://203.0.113.13/"; }
        }


        /// <summary>
        /// Takes one placeholder after "q=". UrlShareCodeCheck takes none, and UrlQueryShareCode
        /// again takes one.
        /// </summary>
        public string UrlGetShareCode
        {
            get { return UrlUserCenterHost + "referral/get_share_code?q={0}"; }
        }

        public string UrlShareCodeCheck
        {
            get { return UrlUserCenterHost + "referral/check"; }
        }

        /// <summary>
        /// The debug address uses an explicit port and omits the version segment the release path
        /// contains. The release path matches UrlUserCenterHost followed by
        /// "referral/has_phone_no".
        /// </summary>
        public string UrlHasBindPhone
        {
            get { return Common.IsDebug ? "http://uct.devicehub.example:3324/referral/has_phone_no" : "https://uct.devicehub.example/20_12_30/referral/has_phone_no"; }
        }

        /// <summary>
        /// Takes one placeholder after "q=". It is built from UrlUserCenterHost, so its scheme
        /// comes from construction time.
        /// </summary>
        public string UrlQueryShareCode
        {
            get { return UrlUserCenterHost + "referral/check_share_code_exsits?q={0}"; }
        }

        public string UrlCastLiveApi
        {
            get { return Common.IsDebug ? "http://ultra-cast.devicehub.example" : "http://ultra-cast.devicehub.example"; }
        }
        #endregion
    }
}
