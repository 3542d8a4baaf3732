using System;
using SeldeVia;
using AppKit;
using CoreGraphics;

namespace GarroVik
{
	/// <summary>
	/// The web service of setting setting
	/// </summary>
	public class AirSetting
	{
		//------------------------------------------------static method area----------------------------------------------------------

		public static string ReplaceDomain { get; set; } = "";

		/// <summary>
		/// 是否为中国大陆网络
		/// </summary>
		public static bool InChina { get; set; }

		/// <summary>
		/// Load domain
		/// </summary>
		public static void LoadDomain()
		{
		}

		/// <summary>
		/// Gets the URL get SOS upload auth.
		/// </summary>
		/// <value>The URL get SOS upload auth.</value>
		public static string UrlGetSOSUploadAuth
		{
			// Each Url property reads the current value from AirUrl.Instance on every call rather
			// than caching it, so a change there shows up on the next read.
			get
			{
				return AirUrl.Instance.UrlGetSOSUploadAuth;
			}
		}

		/// <summary>
		/// Gets the URL phone verify.
		/// </summary>
		/// <value>The URL phone verify.</value>
		public static string UrlPhoneVerify
		{
			get
			{
				return AirUrl.Instance.UrlPhoneVerify;
			}
		}
		/// <summary>
		/// Gets the URL cast link.
		/// </summary>
		/// <value>The URL cast link.</value>
		public static string UrlCastLink
		{
			get
			{
				return AirUrl.Instance.UrlCastLink;
			}
		}


		/// <summary>
		/// Gets the url apply trial.
		/// </summary>
		/// <value>The url apply trial.</value>
		public static string UrlApplyTrial
		{
			get
			{
				return AirUrl.Instance.UrlApplyTrial;
			}
		}

		/// <summary>
		/// Gets the URL can trial.
		/// </summary>
		/// <value>The URL can trial.</value>
		public static string UrlCanTrial
		{
			get
			{
				return AirUrl.Instance.UrlCanTrial;
			}
		}

		/// <summary>
		/// Gets the url get qr code.
		/// </summary>
		/// <value>The url get qr code.</value>
		public static string UrlGetQRCode
		{
			get
			{
				return AirUrl.Instance.UrlGetQRCode;
			}
		}

		/// <summary>
		/// Gets the URL bluetooth FAQ.
		/// </summary>
		/// <value>The URL bluetooth FAQ.</value>
		public static string UrlBluetoothFAQ
		{
			get
			{
				return AirUrl.Instance.UrlBluetoothFAQ;
			}
		}

		/// <summary>
		/// Gets the URL android cast broken FAQ.
		/// </summary>
		/// <value>The URL android cast broken FAQ.</value>
		public static string UrlAndroidCastBrokenFAQ
		{
			get
			{
				return AirUrl.Instance.UrlAndroidCastBrokenFAQ;
			}
		}

		/// <summary>
		/// Gets the URL android USB debug FAQ.
		/// </summary>
		/// <value>The URL android USB debug FAQ.</value>
		public static string UrlAndroidUSBDebugFAQ
		{
			get
			{
				return AirUrl.Instance.UrlAndroidUSBDebugFAQ;
			}
		}

		/// <summary>
		/// Gets the turn server URL.
		/// </summary>
		/// <value>The turn server URL.</value>
		public static string UrlTurnServer
		{
			get
			{
				return AirUrl.Instance.UrlTurnServer;
			}
		}

		/// <summary>
		/// Gets the URL use log.
		/// </summary>
		/// <value>The URL use log.</value>
		public static string UrlUseLog
		{
			get
			{
				return AirUrl.Instance.UrlUseLog;
			}
		}

		/// <summary>
		/// Gets the URL streaming log.
		/// </summary>
		/// <value>The URL streaming log.</value>
		public static string UrlStreamingLog
		{
			get
			{
				return AirUrl.Instance.UrlStreamingLog;
			}
		}

		/// <summary>
		/// Gets the URL control log.
		/// </summary>
		/// <value>The URL control log.</value>
		public static string UrlCtrolLog
		{
			get
			{
				return AirUrl.Instance.UrlCtrolLog;
			}
		}

		/// <summary>
		/// Resets the push and post URL.
		/// </summary>
		public static void ResetPushAndPostUrl()
		{
			// This only raises the flag. The load balancer is queried again on the next call to
			// GetPushUrl, UrlPost or UrlPostNoPrivate, and the current addresses stay in use until
			// then.
			mNeedRefreshLB = true;
		}

		/// <summary>
		/// Gets the URL query user info.
		/// </summary>
		/// <value>The URL query user info.</value>
		public static string UrlQueryUserInfo
		{
			get
			{
				return AirUrl.Instance.UrlQueryUserInfo;
			}
		}

		/// <summary>
		/// Gets the URL cancel curring pay.
		/// </summary>
		/// <value>The URL cancel curring pay.</value>
		public static string UrlCancelCurringPay
		{
			get
			{
				return AirUrl.Instance.UrlCancelCurringPay;
			}
		}

		/// <summary>
		/// Gets the URL get connect status.
		/// </summary>
		/// <value>The URL get connect status.</value>
		public static string UrlGetConnectStatus
		{
			get
			{
				return AirUrl.Instance.UrlGetConnectStatus;
			}
		}

		/// <summary>
		/// Gets the URL non root helper.
		/// </summary>
		/// <value>The URL non root helper.</value>
		public static string UrlNonRootHelper
		{
			get
			{
				return AirUrl.Instance.UrlNonRootHelper;
			}
		}

		/// <summary>
		/// Gets the URL delete offline file.
		/// </summary>
		/// <value>The URL delete offline file.</value>
		public static string UrlDeleteOfflineFile
		{
			get
			{
				return AirUrl.Instance.UrlDeleteOfflineFile;
			}
		}

		/// <summary>
		/// Gets the URL garrovik help.
		/// </summary>
		/// <value>The URL garrovik help.</value>
		public static string UrlGarroVikHelp
		{
			// This property is named Help but returns the FAQ address from AirUrl.
			get
			{
				return AirUrl.Instance.UrlGarroVikFAQ;
			}
		}

		/// <summary>
		/// Gets the URL web unbind.
		/// </summary>
		/// <value>The URL web unbind.</value>
		public static string UrlWebUnbind
		{
			get
			{
				return AirUrl.Instance.UrlWebUnbind;
			}
		}

		/// <summary>
		/// Gets the URL load balance.
		/// </summary>
		/// <value>The URL load balance.</value>
		public static string UrlLoadBalance
		{
			get
			{
				return AirUrl.Instance.UrlLoadBalance;
			}
		}

		/// <summary>
		/// Gets the URL quick guide.
		/// </summary>
		/// <value>The URL quick guide.</value>
		public static string UrlQuickGuide
		{
			get
			{
				return AirUrl.Instance.UrlQuickGuide;
			}
		}

		/// <summary>
		/// Gets the URL apk beta.
		/// </summary>
		/// <value>The URL apk beta.</value>
		public static string UrlApkBeta
		{
			get
			{
				return AirUrl.Instance.UrlApkBeta;
			}
		}

		/// <summary>
		/// Gets the URL apk release.
		/// </summary>
		/// <value>The URL apk release.</value>
		public static string UrlApkRelease
		{
			get
			{
				return AirUrl.Instance.UrlApkRelease;
			}
		}

		/// <summary>
		/// Gets the URL google play beta.
		/// </summary>
		/// <value>The URL google play beta.</value>
		public static string UrlGooglePlayBeta
		{
			get
			{
				return AirUrl.Instance.UrlGooglePlayBeta;
			}
		}

		/// <summary>
		/// Gets the URL google play release.
		/// </summary>
		/// <value>The URL google play release.</value>
		public static string UrlGooglePlayRelease
		{
			get
			{
				return AirUrl.Instance.UrlGooglePlayRelease;
			}
		}
		/// <summary>
		/// Gets the URL PC beta.
		/// </summary>
		/// <value>The URL PC beta.</value>
		public static string UrlPCBeta
		{
			get
			{
				return AirUrl.Instance.UrlPCBeta;
			}
		}

		/// <summary>
		/// Gets the save team message URL.
		/// </summary>
		/// <value>The save team message URL.</value>
		public static string UrlSaveTeamMsg
		{
			get
			{
				return AirUrl.Instance.UrlSaveTeamMsg;
			}
		}

		/// <summary>
		/// Gets the URL get avatar.
		/// </summary>
		/// <value>The URL get avatar.</value>
		public static string UrlGetAvatar
		{
			get
			{
				return AirUrl.Instance.UrlGetAvatar;
			}
		}

		/// <summary>
		/// Gets the URL change nickname.
		/// </summary>
		/// <value>The URL change nickname.</value>
		public static string UrlChangeNickname
		{
			get
			{
				return AirUrl.Instance.UrlChangeNickname;
			}
		}

		/// <summary>
		/// Gets the URL s3 part auth.
		/// </summary>
		/// <value>The URL s3 part auth.</value>
		public static string UrlS3PartAuth
		{
			get
			{
				return AirUrl.Instance.UrlS3PartAuth;
			}
		}

		/// <summary>
		/// Gets the URL s3 part complete.
		/// </summary>
		/// <value>The URL s3 part complete.</value>
		public static string UrlS3PartComplete
		{
			get
			{
				return AirUrl.Instance.UrlS3PartComplete;
			}
		}

		/// <summary>
		/// Gets the URL s3 part upload.
		/// </summary>
		/// <value>The URL s3 part upload.</value>
		public static string UrlS3PartUpload
		{
			get
			{
				return AirUrl.Instance.UrlS3PartUpload;
			}
		}

		/// <summary>
		/// the URL system notify resp
		/// </summary>
		/// <value>The URL system notify resp</value>
		public static string UrlSystemNotifyResp
		{
			get
			{
				return AirUrl.Instance.UrlSystemNotifyResp;
			}
		}

		/// <summary>
		/// Gets the URL system notify.
		/// </summary>
		/// <value>The URL system notify.</value>
		public static string UrlSystemNotify
		{
			get
			{
				return AirUrl.Instance.UrlSystemNotify;
			}
		}

		/// <summary>
		/// Gets the URL send by email.
		/// </summary>
		/// <value>The URL send by email.</value>
		public static string UrlSendByEmail
		{
			get
			{
				return AirUrl.Instance.UrlSendByEmail;
			}
		}

		/// <summary>
		/// Gets the URL get beta relation.
		/// </summary>
		/// <value>The URL get beta relation.</value>
		public static string UrlGetBetaRelation
		{
			get
			{
				return AirUrl.Instance.UrlGetBetaRelation;
			}
		}

		/// <summary>
		/// Gets the URL log.
		/// </summary>
		/// <value>The URL log.</value>
		public static string UrlLog
		{
			get
			{
				return AirUrl.Instance.UrlLog;
			}
		}

		/// <summary>
		/// Gets the URL push collect.
		/// </summary>
		/// <value>The URL push collect.</value>
		public static string UrlPushCollect
		{
			get
			{
				return AirUrl.Instance.UrlPushCollect;
			}
		}

		/// <summary>
		/// Gets the URL friend.
		/// </summary>
		/// <value>The URL friend.</value>
		public static string UrlFriend
		{
			get
			{
				return AirUrl.Instance.UrlFriend;
			}
		}

		/// <summary>
		/// Gets the URL app message stat.
		/// </summary>
		/// <value>The URL app message stat.</value>
		public static string UrlAppMsgStat
		{
			get
			{
				return AirUrl.Instance.UrlAppMsgStat;
			}
		}

		/// <summary>
		/// Gets the URL get find device.
		/// </summary>
		/// <value>The URL get find device.</value>
		public static string UrlGetFindDevice
		{
			get
			{
				return AirUrl.Instance.UrlGetFindDevice;
			}
		}

		/// <summary>
		/// Gets the URL post action data.
		/// </summary>
		/// <value>The URL post action data.</value>
		public static string UrlPostActionData
		{
			get
			{
				return AirUrl.Instance.UrlPostActionData;
			}
		}

		/// <summary>
		/// Gets the URL third party login.
		/// </summary>
		/// <value>The URL third party login.</value>
		public static string UrlThirdPartyLogin
		{
			get
			{
				return AirUrl.Instance.UrlThirdPartyLogin;
			}
		}

		/// <summary>
		/// Gets the URL third party reg user.
		/// </summary>
		/// <value>The URL third party reg user.</value>
		public static string UrlThirdPartyRegUser
		{
			get
			{
				return AirUrl.Instance.UrlThirdPartyRegUser;
			}
		}

		/// <summary>
		/// Gets the URL get PC config.
		/// </summary>
		/// <value>The URL get PC config.</value>
		public static string UrlGetPCConfig
		{
			get
			{
				return AirUrl.Instance.UrlGetPCConfig;
			}
		}

		/// <summary>
		/// Gets the URL phone op stat.
		/// </summary>
		/// <value>The URL phone op stat.</value>
		public static string UrlPhoneOpStat
		{
			get
			{
				return AirUrl.Instance.UrlPhoneOpStat;
			}
		}

		/// <summary>
		/// Gets the URL air IME stat.
		/// </summary>
		/// <value>The URL air IME stat.</value>
		public static string UrlAirIMEStat
		{
			get
			{
				return AirUrl.Instance.UrlAirIMEStat;
			}
		}

		/// <summary>
		/// Gets the URL verify account.
		/// </summary>
		/// <value>The URL verify account.</value>
		public static string UrlVerifyAccount
		{
			get
			{
				return AirUrl.Instance.UrlVerifyAccount;
			}
		}

		/// <summary>
		/// Gets the URL air cloud stat.
		/// </summary>
		/// <value>The URL air cloud stat.</value>
		public static string UrlAirCloudStat
		{
			get
			{
				return AirUrl.Instance.UrlAirCloudStat;
			}
		}

		/// <summary>
		/// Gets the URL get web site URL.
		/// </summary>
		/// <value>The URL get web site URL.</value>
		public static string UrlGetWebSiteUrl
		{
			get
			{
				return AirUrl.Instance.UrlGetWebSiteUrl;
			}
		}

		/// <summary>
		/// Gets the URL link device stat.
		/// </summary>
		/// <value>The URL link device stat.</value>
		public static string UrlLinkDeviceStat
		{
			get
			{
				return AirUrl.Instance.UrlLinkDeviceStat;
			}
		}

		/// <summary>
		/// Gets the URL feedback.
		/// </summary>
		/// <value>The URL feedback.</value>
		public static string UrlFeedback
		{
			get
			{
				return AirUrl.Instance.UrlFeedback;
			}
		}

		/// <summary>
		/// Gets the URL data LB.
		/// </summary>
		/// <value>The URL data LB.</value>
		public static string UrlDataLB
		{
			get
			{
				return AirUrl.Instance.UrlDataLB;
			}
		}

		/// <summary>
		/// Gets the URL bit data LB.
		/// </summary>
		/// <value>The URL bit data LB.</value>
		public static string UrlBitDataLB
		{
			get
			{
				return AirUrl.Instance.UrlBitDataLB;
			}
		}

		/// <summary>
		/// Gets the URL send pub key.
		/// </summary>
		/// <value>The URL send pub key.</value>
		public static string UrlSendPubKey
		{
			get
			{
				return AirUrl.Instance.UrlSendPubKey;
			}
		}

		/// <summary>
		/// Gets the URL push stat.
		/// </summary>
		/// <value>The URL push stat.</value>
		public static string UrlPushStat
		{
			get
			{
				return AirUrl.Instance.UrlPushStat;
			}
		}

		/// <summary>
		/// Gets the URL forward client.
		/// </summary>
		/// <value>The URL forward client.</value>
		public static string UrlForwardClient
		{
			get
			{
				return AirUrl.Instance.UrlForwardClient;
			}
		}

		/// <summary>
		/// Gets the URL send pub key stat.
		/// </summary>
		/// <value>The URL send pub key stat.</value>
		public static string UrlSendPubKeyStat
		{
			get
			{
				return AirUrl.Instance.UrlSendPubKeyStat;
			}
		}

		/// <summary>
		/// Gets the URL start up stat.
		/// </summary>
		/// <value>The URL start up stat.</value>
		public static string UrlStartUpStat
		{
			get
			{
				return AirUrl.Instance.UrlStartUpStat;
			}
		}

		/// <summary>
		/// Gets the URL VNC forward.
		/// </summary>
		/// <value>The URL VNC forward.</value>
		public static string UrlVNCForward
		{
			get
			{
				return AirUrl.Instance.UrlVNCForward;
			}
		}

		/// <summary>
		/// Gets the URL cloud download.
		/// </summary>
		/// <value>The URL cloud download.</value>
		public static string UrlCloudDownload
		{
			get
			{
				return AirUrl.Instance.UrlCloudDownload;
			}
		}

		/// <summary>
		/// Gets the URL get blacklist.
		/// </summary>
		/// <value>The URL get blacklist.</value>
		public static string UrlGetBlackList
		{
			get
			{
				return AirUrl.Instance.UrlGetBlackList;
			}
		}

		/// <summary>
		/// Gets the URL manage my account.
		/// </summary>
		/// <value>The URL manage my account.</value>
		public static string UrlManageMyAccount
		{
			get
			{
				return AirUrl.Instance.UrlManageMyAccount;
			}
		}

		/// <summary>
		/// Gets the URL quota.
		/// </summary>
		/// <value>The URL quota.</value>
		public static string UrlQuota
		{
			get
			{
				return AirUrl.Instance.UrlQuota;
			}
		}

		/// <summary>
		/// Gets the URL update person image.
		/// </summary>
		/// <value>The URL update person image.</value>
		public static string UrlUpdatePersonImage
		{
			get
			{
				return AirUrl.Instance.UrlUpdatePersonImage;
			}
		}

		/// <summary>
		/// Gets the URL update blacklist.
		/// </summary>
		/// <value>The URL update blacklist.</value>
		public static string UrlUpdateBlacklist
		{
			get
			{
				return AirUrl.Instance.UrlUpdateBlacklist;
			}
		}

		/// <summary>
		/// Gets the URL error collection.
		/// </summary>
		/// <value>The URL error collection.</value>
		public static string UrlErrorCollection
		{
			get
			{
				return AirUrl.Instance.UrlErrorCollection;
			}
		}

		/// <summary>
		/// Gets the URL get token.
		/// </summary>
		/// <value>The URL get token.</value>
		public static string UrlGetToken
		{
			get
			{
				return AirUrl.Instance.UrlGetToken;
			}
		}

		/// <summary>
		/// Gets the URL off line message.
		/// </summary>
		/// <value>The URL off line message.</value>
		public static string UrlOffLineMsg
		{
			get
			{
				return AirUrl.Instance.UrlOffLineMsg;
			}
		}

		/// <summary>
		/// Gets the URL PC stat.
		/// </summary>
		/// <value>The URL PC stat.</value>
		public static string UrlPCStat
		{
			get
			{
				return AirUrl.Instance.UrlPCStat;
			}
		}

		/// <summary>
		/// Gets the URL unbind pc.
		/// </summary>
		/// <value>The URL unbind pc.</value>
		public static string UrlUnbindPC
		{
			get
			{
				return AirUrl.Instance.UrlUnbindPC;
			}
		}

		/// <summary>
		/// Gets the URL push to device.
		/// </summary>
		/// <value>The URL push to device.</value>
		public static string UrlPushToDevice
		{
			get
			{
				return AirUrl.Instance.UrlPushToDevice;
			}
		}

		/// <summary>
		/// Gets the URL get country.
		/// </summary>
		/// <value>The URL get country.</value>
		public static string UrlGetCountry
		{
			get
			{
				return AirUrl.Instance.UrlGetCountry;
			}
		}

		/// <summary>
		/// Gets the URL reg PC.
		/// </summary>
		/// <value>The URL reg PC.</value>
		public static string UrlRegPC
		{
			get
			{
				return AirUrl.Instance.UrlRegPC;
			}
		}

		/// <summary>
		/// Gets the URL phone photo.
		/// </summary>
		/// <value>The URL phone photo.</value>
		public static string UrlPhonePhoto
		{
			get
			{
				return AirUrl.Instance.UrlPhonePhoto;
			}
		}

		/// <summary>
		/// Gets the URL update PC.
		/// </summary>
		/// <value>The URL update PC.</value>
		public static string UrlUpdatePC
		{
			get
			{
				return AirUrl.Instance.UrlUpdatePC;
			}
		}

		/// <summary>
		/// Gets the url get user info.
		/// </summary>
		/// <value>The url get user info.</value>
		public static string UrlGetUserInfo
		{
			get
			{
				return AirUrl.Instance.UrlGetUserInfo;
			}
		}


		/// <summary>
		/// Gets the URL get upload auth.
		/// </summary>
		/// <value>The URL get upload auth.</value>
		public static string UrlGetUploadAuth
		{
			get
			{
				return AirUrl.Instance.UrlGetUploadAuth;
			}
		}


		/// <summary>
		/// Gets the URL cloud response.
		/// </summary>
		/// <value>The URL cloud response.</value>
		public static string UrlCloudResponse
		{
			get
			{
				return AirUrl.Instance.UrlCloudResponse;
			}
		}

		/// <summary>
		/// Gets the URL get reg user.
		/// </summary>
		/// <value>The URL get reg user.</value>
		public static string UrlGetRegUser
		{
			get
			{
				return AirUrl.Instance.UrlGetRegUser;
			}
		}

		/// <summary>
		/// Gets the URL captcha.
		/// </summary>
		/// <value>The URL captcha.</value>
		public static string UrlCaptcha
		{
			get
			{
				return AirUrl.Instance.UrlCaptcha;
			}
		}

		/// <summary>
		/// Gets the URL forget password.
		/// </summary>
		/// <value>The URL forget password.</value>
		public static string UrlForgetPassword
		{
			get
			{
				return AirUrl.Instance.UrlForgetPassword;
			}
		}

		/// <summary>
		/// Gets the URL push LB.
		/// </summary>
		/// <value>The URL push LB.</value>
		public static string UrlPushLB
		{
			get
			{
				return AirUrl.Instance.UrlPushLB;
			}
		}

		/// <summary>
		/// Gets the URL post LB.
		/// </summary>
		/// <value>The URL post LB.</value>
		public static string UrlPostLB
		{
			get
			{
				return AirUrl.Instance.UrlPostLB;
			}
		}

		/// <summary>
		/// Gets the URL login.
		/// </summary>
		/// <value>The URL login.</value>
		public static string UrlLogin
		{
			get
			{
				return AirUrl.Instance.UrlLogin;
			}
		}

		/// <summary>
		/// Gets the URL change password.
		/// </summary>
		/// <value>The URL change password.</value>
		public static string UrlChangePassword
		{
			get
			{
				return AirUrl.Instance.UrlChangePassword;
			}
		}

		/// <summary>
		/// Gets the URL upload person icon.
		/// </summary>
		/// <value>The URL upload person icon.</value>
		public static string UrlGetUploadPersonIcon
		{
			get
			{
				return AirUrl.Instance.UrlGetUploadPersonIcon;
			}
		}

		/// <summary>
		/// Gets the URL get data flow.
		/// </summary>
		/// <value>The URL get data flow.</value>
		public static string UrlGetDataflow
		{
			get
			{
				return AirUrl.Instance.UrlGetDataflow;
			}
		}

		/// <summary>
		/// Gets the URL page to help.
		/// </summary>
		/// <value>The URL page to help.</value>
		public static string UrlCastRequestHelp
		{
			get
			{
				return AirUrl.Instance.UrlCastRequestHelp;
			}
		}

		/// <summary>
		/// Gets the URL app icon.
		/// </summary>
		/// <value>The URL app icon.</value>
		public static string UrlAppIcon
		{
			get
			{
				return AirUrl.Instance.UrlAppIcon;
			}
		}


		/// <summary>
		/// Gets the URL upload stat.
		/// </summary>
		/// <value>The URL upload stat.</value>
		public static string UrlUploadStat
		{
			get
			{
				return AirUrl.Instance.UrlUploadStat;
			}
		}

		/// <summary>
		/// Gets the URL download stat.
		/// </summary>
		/// <value>The URL download stat.</value>
		public static string UrlDownloadStat
		{
			get
			{
				return AirUrl.Instance.UrlDownloadStat;
			}
		}

		/// <summary>
		/// Gets the URL check upgrade.
		/// </summary>
		/// <value>The URL check upgrade.</value>
		public static string UrlCheckUpgrade
		{
			get
			{
				return AirUrl.Instance.UrlCheckUpgrade;
			}
		}

		/// <summary>
		/// Gets the URL cast status.
		/// </summary>
		/// <value>The URL cast status.</value>
		public static string UrlCastStatus
		{
			get
			{
				return AirUrl.Instance.UrlCastStatus;
			}
		}

		/// <summary>
		/// Gets the URL eula.
		/// </summary>
		/// <value>The URL eula.</value>
		public static string UrlEula
		{
			get
			{
				return AirUrl.Instance.UrlEula;
			}
		}

		/// <summary>
		/// Gets the URL signup.
		/// </summary>
		/// <value>The URL signup.</value>
		public static string UrlSignup
		{
			get
			{
				return AirUrl.Instance.UrlSignup;
			}
		}

		/// <summary>
		/// Gets the URL senior SNS.
		/// </summary>
		/// <value>The URL senior SNS.</value>
		public static string UrlSeniorSNS
		{
			get
			{
				return AirUrl.Instance.UrlSeniorSNS;
			}
		}

		/// <summary>
		/// Gets the URL SNS.
		/// </summary>
		/// <value>The URL SNS.</value>
		public static string UrlSNS
		{
			get
			{
				return AirUrl.Instance.UrlSNS;
			}
		}

		/// <summary>
		/// Gets the url privacy policy.
		/// </summary>
		/// <value>The url privacy policy.</value>
		public static string UrlPrivacyPolicy
		{
			get
			{
				return AirUrl.Instance.UrlPrivacyPolicy;
			}
		}

		/// <summary>
		/// Gets the URL web upgrade package.
		/// </summary>
		/// <value>The URL web upgrade package.</value>
		public static string UrlUpgradeWebPackage
		{
			get
			{
				return AirUrl.Instance.UrlUpgradeWebPackage;
			}
		}

		/// <summary>
		/// Gets the url post no private account id
		/// </summary>
		/// <param name="acctID">Account identifier.</param>
		public static string UrlPostNoPrivate(string acctID)
		{
			// These results are discarded. Callers only get the cached post base, which is empty
			// if the lookup failed and nothing was cached before.
			string strRet = string.Empty;
			string strErr = string.Empty;

			// The lookup runs only when nothing is cached yet or a refresh was requested.
			// Otherwise the cached base is returned without any network call.
			if (string.IsNullOrEmpty(mUrlPostBase) || mNeedRefreshLB)
				GetPostUrl(acctID, out strRet, out strErr);

			return mUrlPostBase;
		}
		/// <summary>
		/// Gets the URL auto login.
		/// </summary>
		/// <value>The URL auto login.</value>
		public static string UrlAutoLogin
		{
			get
			{
				return AirUrl.Instance.UrlAutoLogin;
			}
		}

		/// <summary>
		/// Gets the url cast summary page
		/// </summary>
		/// <value>The url cast summary page</value>
		public static string UrlCastSummary
		{
			get
			{
				return AirUrl.Instance.UrlCastSummary;
			}
		}

		/// <summary>
		/// Gets the url garrovik premium and trial page
		/// </summary>
		/// <value>The URL Premium.</value>
		public static string UrlGarroVikPremium
		{
			get
			{
				return AirUrl.Instance.UrlGarroVikPremium;
			}
		}

		/// <summary>
		/// Gets the url garrovik cast premium and trial page
		/// </summary>
		/// <value>The URL Premium.</value>
		public static string UrlGarroVikCastPremium
		{
			get
			{
				return AirUrl.Instance.UrlGarroVikCastPremium;
			}
		}

		/// <summary>
		/// Gets the url for get cast page.
		/// </summary>
		/// <value>The URL get cast.</value>
		public static string UrlGetCast
		{
			get
			{
				return AirUrl.Instance.UrlGetCast;
			}
		}
		/// <summary>
		/// Gets the url garrovik add devices page
		/// </summary>
		/// <value>The URL add devices.</value>
		public static string UrlGarroVikAddDevices
		{
			get
			{
				return AirUrl.Instance.UrlGarroVikAddDevices;
			}
		}

		/// <summary>
		/// Gets the url garrovik renewal page
		/// </summary>
		/// <value>The URL Renewal</value>
		public static string UrlGarroVikRenewal
		{
			get
			{
				return AirUrl.Instance.UrlGarroVikRenewal;
			}
		}

		/// <summary>
		/// Gets the url for garrovik browser page.
		/// </summary>
		/// <value>The URL garrovik browser.</value>
		public static string UrlGarroVikBrowser
		{
			get
			{
				return AirUrl.Instance.UrlGarroVikBrowser;
			}
		}

		/// <summary>
		/// Gets the url for garrovik page.
		/// </summary>
		/// <value>The URL garrovik.</value>
		public static string UrlGarroVik
		{
			get
			{
				return AirUrl.Instance.UrlGarroVik;
			}
		}

		/// <summary>
		/// Gets the URL garrovik cast home page
		/// </summary>
		/// <value>The URL garrovik cast home page</value>
		public static string UrlGarroVikCastHome
		{
			get
			{
				return AirUrl.Instance.UrlGarroVikCastHome;
			}
		}

		/// <summary>
		/// Gets the URL web cast page
		/// </summary>
		/// <value>The URL web cast page</value>
		public static string UrlWebCast
		{
			get
			{
				return AirUrl.Instance.UrlWebCast;
			}
		}

		/// <summary>
		/// Gets the URL GarroVik download
		/// </summary>
		/// <value>The URL GarroVik download</value>
		public static string UrlGarroVikDownload
		{
			get
			{
				return AirUrl.Instance.UrlGarroVikDownload;
			}
		}

		/// <summary>
		/// Gets the url garrovik download beta URL.
		/// </summary>
		/// <value>The URL garrovik download beta URL.</value>
		public static string UrlGarroVikBeta
		{
			get
			{
				return AirUrl.Instance.UrlGarroVikBeta;
			}
		}

		/// <summary>
		/// Gets the url for qi niu.
		/// </summary>
		/// <value>The URL qi niu.</value>
		public static string UrlQiniu
		{
			get
			{
				return AirUrl.Instance.UrlQiniu;
			}
		}

		/// <summary>
		/// Gets the URL of refresh token.
		/// </summary>
		/// <value>The URL of refresh token.</value>
		public static string UrlOfRefreshToken
		{
			get
			{
				return AirUrl.Instance.UrlOfRefreshToken;
			}
		}

		//--------------------push server---------------------------//

		private static bool mNeedRefreshLB = false;

		/// <summary>
		/// Holds the text form of the TCP switch. An empty value is read as "false".
		/// </summary>
		private static string mUseTCP = string.Empty;

		/// <summary>
		/// Use TCP IF TRUE
		/// </summary>
		/// <value><c>true</c> if use TCP; otherwise, <c>false</c>.</value>
		public static bool UseTCP
		{
			get
			{
				// An empty string would make Boolean.Parse throw, so "false" is stored before
				// parsing.
				if (string.IsNullOrEmpty(mUseTCP))
				{
					mUseTCP = "false";

					if (string.IsNullOrEmpty(mUseTCP))
						mUseTCP = "false";
				}

				// Boolean.Parse accepts only "true" or "false", ignoring case and surrounding
				// spaces. Any other stored text throws a FormatException here.
				return Boolean.Parse(mUseTCP);
			}
		}

		/// <summary>
		/// The backup push address is used after too many reconnect failures. If the load balancer
		/// gives no backup, it falls back to the primary address.
		/// </summary>
		private static string mUrlPushBak = string.Empty;
		private static string mUrlPush = string.Empty;

		/// <summary>
		/// Gets the url URL push.
		/// </summary>
		/// <param name="pushId">Push identifier.</param>
		/// <param name="reConnectCount">Re connect count.</param>
		public static string GetPushUrl(string pushId, int reConnectCount, bool userBackPushUrl, out string strRet, out string strErr)
		{
			// Both outputs stay empty when the cached address is used and no request is made.
			strErr = string.Empty;
			strRet = string.Empty;

			// The load balancer is queried only when there is no push address yet or a refresh was
			// requested. Otherwise the cached addresses are reused.
			if (mUrlPush.IsEmpty() || mNeedRefreshLB)
			{
				// UrlPushLB is a format string whose placeholder {0} takes the push id and {1}
				// takes the key derived from that id.
				ExecuteResult ret = WebHelper.Shares.GetString(string.Format(UrlPushLB, pushId, AirHelper.GetPCPushKey(pushId)));
				// A code of 1 means success. Any other code leaves strRet empty, so the parsing
				// below is skipped and the cached addresses are kept.
				if (ret.Code == 1)
				{
					strRet = ret.ToString();
				}
				else
				{
					strErr = ret.Message;
					Log.Information("AirSocket->GetUrlPush -> Code={0},Message={1}", ret.ReturnCode, ret.Message);
				}

				if (strRet.IsNotEmpty())
				{
					// A reply that does not parse to an object leaves every cached address
					// unchanged.
					JsonObject jsonObj = JsonParser.ParseString(strRet);

					if (jsonObj != null)
					{
						// The TCP and WSS modes read different keys. Switching modes changes which
						// addresses get picked up on the next refresh.
						if (AirSetting.UseTCP)
						{
							string purSock = jsonObj.GetString("push_pub_url", false);
							// In TCP mode the same reply also sets the post base. The UrlPostBase
							// setter rebuilds mUrlPost from it as well.
							if (!purSock.IsEmpty())
								UrlPostBase = purSock;

							string pushWss = jsonObj.GetString("push_tcp_sub_url", false);
							// Empty or missing fields never overwrite a known address, so a
							// partial reply keeps the old value.
							if (pushWss.IsNotEmpty())
							{
								mUrlPush = pushWss;
							}

							string pushWssBak = jsonObj.GetString("push_tcp_sub_url_bak", false);
							if (pushWssBak.IsNotEmpty())
							{
								mUrlPushBak = pushWssBak;
							}


						}
						else
						{
							string pushWss = jsonObj.GetString("push_wss_sub_url", false);
							if (pushWss.IsNotEmpty())
							{
								mUrlPush = pushWss;
							}

							string pushWssBak = jsonObj.GetString("push_wss_sub_url_bak", false);
							if (pushWssBak.IsNotEmpty())
							{
								mUrlPushBak = pushWssBak;
							}
						}
					}
				}
			}

			// The backup is filled from the primary when no backup was given, so the fallback path
			// never returns an empty string unless the primary is empty too.
			if (mUrlPushBak.IsEmpty())
			{
				mUrlPushBak = mUrlPush;
			}

			// The backup address is used only once reconnectCount is strictly greater than
			// RetryConnectPushCount. For example, with a limit of 3, attempts 0 to 3 use the
			// primary and attempt 4 uses the backup. A caller can also ask for the backup
			// directly.
			if ((reConnectCount > AirConfig.Shares.RetryConnectPushCount) || (userBackPushUrl == true))
			{
				// Returning here leaves mNeedRefreshLB untouched, so a pending refresh request is
				// still pending on the next call.
				return mUrlPushBak;
			}

			// The refresh flag is cleared only when a primary address is actually available. After
			// a failed lookup, the next call tries the load balancer again.
			if (mUrlPush.IsNotEmpty() && mNeedRefreshLB)
			{
				mNeedRefreshLB = false;
			}

			return mUrlPush;
		}

		/// <summary>
		/// Gets the URL URL push.
		/// </summary>
		/// <value>The URL URL push.</value>
		public static string GetUrlPush(string pushUrl)
		{
			// Without a configured port, the address is returned exactly as given.
			string url = pushUrl;
			string port = AirConfig.Shares.PushPort;
			if (!port.IsEmpty())
			{
				url = pushUrl.Split(':')[0] + ":" + port;
			}
			return url;
		}

		/// <summary>
		/// Gets the URL push.
		/// </summary>
		/// <value>The URL push.</value>
		public static string UrlPush
		{
			get
			{
				return mUrlPush;
			}

			// This overwrites the cached address directly. The refresh flag is not touched, so a
			// pending refresh can still replace this value.
			set
			{
				mUrlPush = value;
			}
		}

		/// <summary>
		/// Gets the URL push back.
		/// </summary>
		/// <value>The URL push back.</value>
		public static string UrlPushBack
		{
			get
			{
				return mUrlPushBak;
			}

			set
			{
				mUrlPushBak = value;
			}
		}

		/// <summary>
		/// mUrlPost is always the base followed by "/push", and both fields are updated together
		/// wherever the base is set through this class's post logic.
		/// </summary>
		private static string mUrlPost = string.Empty;
		private static string mUrlPostBase = string.Empty;

		/// <summary>
		/// Gets the url post base.
		/// </summary>
		/// <value>The url post base.</value>
		public static string UrlPostBase
		{
			get
			{
				return mUrlPostBase;
			}

			set
			{
				mUrlPostBase = value;
				mUrlPost = string.Format("{0}/push", mUrlPostBase);
			}
		}

		/// <summary>
		/// Gets the URL URL of post.
		/// </summary>
		/// <value>The URL post.</value>
		public static string UrlPost(string acctId, out string strRet, out string strErr)
		{
			// Both outputs stay empty when the cached address is returned without a request.
			strRet = string.Empty;
			strErr = string.Empty;

			// The lookup runs when nothing is cached or a refresh is pending. If it fails, the
			// previously cached address, which may be empty, is returned.
			if (string.IsNullOrEmpty(mUrlPost) || mNeedRefreshLB)
				GetPostUrl(acctId, out strRet, out strErr);

			return mUrlPost;
		}

		/// <summary>
		/// Gets the URL url of load balance
		/// </summary>
		/// <param name="acctId">Acct identifier.</param>
		/// <param name="strRet">String ret.</param>
		/// <param name="strErr">String error.</param>
		private static void GetPostUrl(string acctId, out string strRet, out string strErr)
		{
			// With retryCount set to 1, the loop makes a single request. Raising retryCount adds
			// more attempts, made back to back with no delay.
			int retryCount = 1, curCount = 0;
			strRet = "";
			strErr = "";

			// The URL is formatted once, outside the loop, so every attempt sends the same
			// request.
			string url = string.Format(UrlPostLB, acctId, AirHelper.GetPCPushKey(acctId));
			while (curCount < retryCount)
			{
				ExecuteResult ret = WebHelper.Shares.GetString(url);
				// strRet always ends up holding the raw reply from the last attempt, even when
				// that attempt failed.
				string retStr = ret.ToString();
				strRet = retStr;
				if (ret.Code != 1)
				{
					strErr = ret.Message;
				}
				Log.Debug("AirSocket->GetPostUrl -> sub address: {0}, error: {1}", retStr, strErr);
				// An empty reply counts as a failed attempt and moves on to the next one.
				if (string.IsNullOrEmpty(retStr))
				{
					curCount++;
				}
				else
				{
					if (string.IsNullOrEmpty(retStr))
						break;

					// ParseJson is cast with "as", so a reply that is not a JSON object gives null
					// and counts as a failed attempt instead of throwing.
					JsonObject json = JsonParser.ParseJson(retStr) as JsonObject;

					// The key only has to be present for the lookup to count as done. An empty
					// value keeps the old base but still clears the refresh flag.
					if (json != null && json.ContainsKey("push_pub_url"))
					{
						if (!json.GetString("push_pub_url", false).IsEmpty())
						{
							// The indexer's value is cast to JsonString. A non-string value would
							// make this null and throw on .Value, even though GetString returned
							// text.
							mUrlPostBase = (json["push_pub_url"] as JsonString).Value;

							mUrlPost = string.Format("{0}/push", mUrlPostBase);
						}

						// Clearing the flag here also stops the next GetPushUrl call from querying
						// its own load balancer, because the flag is shared by both lookups.
						mNeedRefreshLB = false;
						return;
					}
					else
						curCount++;
				}
			}
		}

		/// <summary>
		/// This value is only stored and returned here. Nothing in this class sets or reads it.
		/// </summary>
		private static long mServerTimeStamp;

		/// <summary>
		/// Gets or sets the server time stamp.
		/// </summary>
		/// <value>The server time stamp.</value>
		public static long ServerTimeStamp
		{
			set { mServerTimeStamp = value; }
			get { return mServerTimeStamp; }
		}

		/// <summary>
		/// Gets the url S3 feedback auth part.
		/// </summary>
		/// <value>The URL S3 feedback auth part.</value>
		public static string UrlS3FeedbackAuthPart
		{
			get
			{
				return AirUrl.Instance.UrlS3FeedbackAuthPart;
			}
		}

		/// <summary>
		/// Gets the URL S3 feedback complete.
		/// </summary>
		/// <value>The URL S3 feedback complete.</value>
		public static string UrlS3FeedbackComplete
		{
			get
			{
				return AirUrl.Instance.UrlS3FeedbackComplete;
			}
		}

		/// <summary>
		/// Gets the URL feed back auth.
		/// </summary>
		/// <value>The URL feed back auth.</value>
		public static string UrlFeedbackAuth
		{
			get
			{
				return AirUrl.Instance.UrlFeedbackAuth;
			}
		}

		/// <summary>
		/// Gets the URL feedback bind.
		/// </summary>
		/// <value>The URL feedback bind.</value>
		public static string UrlFeedbackBind
		{
			get
			{
				return AirUrl.Instance.UrlFeedbackBind;
			}
		}

		/// <summary>
		/// Gets the URL feedback (pc).
		/// </summary>
		/// <value>The URL feedback pc.</value>
		public static string UrlPCFeedback
		{
			get
			{
				return AirUrl.Instance.UrlPCFeedback;
			}
		}

		/// <summary>
		/// Gets the URL friend remark.
		/// </summary>
		/// <value>The URL friend remark.</value>
		public static string UrlFriendRemark
		{
			get
			{
				return AirUrl.Instance.UrlFriendRemark;
			}
		}

		/// <summary>
		/// Gets the url file manager of upload.
		/// </summary>
		/// <value>The URL file manager of upload.</value>
		public static string UrlFileManagerOfUpload
		{
			get
			{
				return AirUrl.Instance.UrlFileManagerOfUpload;
			}
		}

		/// <summary>
		/// Gets the url file manager of download.
		/// </summary>
		/// <value>The URL file manager of download.</value>
		public static string UrlFileManagerOfDownload
		{
			get
			{
				return AirUrl.Instance.UrlFileManagerOfDownload;
			}
		}

		/// <summary>
		/// Gets the URL login stat.
		/// </summary>
		/// <value>The URL login stat.</value>
		public static string UrlLoginStat
		{
			get
			{
				return AirUrl.Instance.UrlLoginStat;
			}
		}

		/// <summary>
		/// Gets the URL air mirror screenshot.
		/// </summary>
		/// <value>The URL air mirror screenshot.</value>
		public static string UrlAirMirrorScreenshot
		{
			get
			{
				return AirUrl.Instance.UrlAirMirrorScreenshot;
			}
		}

		/// <summary>
		/// Gets the URL air mirror camera.
		/// </summary>
		/// <value>The URL air mirror camera.</value>
		public static string UrlAirMirrorCamera
		{
			get
			{
				return AirUrl.Instance.UrlAirMirrorCamera;
			}
		}

		/// <summary>
		/// Gets the URL common config.
		/// </summary>
		/// <value>The URL common config.</value>
		public static string UrlGetCommonConfig
		{
			get
			{
				return AirUrl.Instance.UrlGetCommonConfig;
			}
		}

		/// <summary>
		/// Gets the URL get favorites.
		/// </summary>
		/// <value>The URL get favorites.</value>
		public static string UrlGetFavorites
		{
			get
			{
				return AirUrl.Instance.UrlGetFavorites;
			}
		}

		/// <summary>
		/// Gets the URL update favorites.
		/// </summary>
		/// <value>The URL update favorites.</value>
		public static string UrlUpdateFavorites
		{
			get
			{
				return AirUrl.Instance.UrlUpdateFavorites;
			}
		}

		/// <summary>
		/// Gets the URL home page.
		/// </summary>
		/// <value>The URL home page.</value>
		public static string UrlHome
		{
			get
			{
				return AirUrl.Instance.UrlHome;
			}
		}

		/// <summary>
		/// Gets the URL of get share code.
		/// </summary>
		/// <value>The url of get share code.</value>
		public static string UrlGetShareCode
		{
			get
			{
				return AirUrl.Instance.UrlGetShareCode;
			}
		}

		/// <summary>
		/// Gets the URL of share code check.
		/// </summary>
		/// <value>The url of share code check.</value>
		public static string UrlShareCodeCheck
		{
			get
			{
				return AirUrl.Instance.UrlShareCodeCheck;
			}
		}

		/// <summary>
		/// Gets the URL of query share code.
		/// </summary>
		/// <value>The url of query share code.</value>
		public static string UrlQueryShareCode
		{
			get
			{
				return AirUrl.Instance.UrlQueryShareCode;
			}
		}

		/// <summary>
		/// Gets the url of cast live api
		/// </summary>
		/// <value>The url of cast live api</value>
		public static string UrlCastLiveApi
		{
			get
			{
				return AirUrl.Instance.UrlCastLiveApi;
			}
		}
	}
}
