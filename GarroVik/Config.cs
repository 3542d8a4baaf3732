using System;
using SeldeVia;
using Foundation;

namespace GarroVik
{
#pragma warning disable CS0219 // 变量已被赋值，但从未使用过它的值
	internal class AirWindowKey
	{
		/// <summary>
		/// 是否能使用Ctrl控制远程设备. 字段不能改动
		/// </summary>
		public const string CanUseControlKey = "canUseControl";
	}

	internal class AirConfigKey
	{
		/// <summary>
		/// Values follow several naming styles, so a new key must be written out exactly as it is
		/// looked up rather than derived from the member name.
		/// </summary>
		public const string UsePlusCoordinatesOnIOS16Key = "UsePlusCoordinatesOnIOS16";
		public const string ShareCodeKey = "ShareCodeHistory";
		public const string AccountKey = "Account";
		public const string AccountIdKey = "AccountID";
		/// <summary>
		/// PubKey and PriKey only name entries; the values stored under them are not defined here.
		/// </summary>
		public const string PubKey = "PubKey";
		public const string PriKey = "PriKey";
		public const string TokenKey = "Token";
		public const string ModeTypeKey = "Mode_Type";
		/// <summary>
		/// The member is spelled RefreshTokeyKey but its value is "RefreshToken"; code refers to
		/// the member, while matching uses the value.
		/// </summary>
		public const string RefreshTokeyKey = "RefreshToken";
		public const string TokenExpiredKey = "TokenExpired";
		public const string RefreshTokenExpiredKey = "RefreshTokenExpired";
		public const string LastTokenTimeKey = "LastTokenTime";
		public const string iOSDeviceProductsKey = "iOSDeviceProducts";

		/// <summary>
		/// This key and the two Android and WAN keys below use lowercase, underscored or
		/// run-together values, unlike the PascalCase values around them.
		/// </summary>
		public const string SurveyKey = "user_survey";
		public const string SurveyRoundsKey = "SurveyRounds";
		public const string LastShowTrialAlertForNotLoginKey = "LastShowTrialAlertForNotLogin";
		public const string LastShowTrialAlertForLoginKey = "LastShowTrialAlertForLogin";
		
		public const string MouseModeClickKey = "MouseModeClick";
		
		public const string HideDockKey = "HideDock";
		public const string MouseSensityKey = "MouseSensity";
		public const string LaunchAtLoginKey = "LaunchAtLogin";
		public const string PortraitLockKey = "PortraitLock";
		public const string MaxConnectUserKey = "MaxConnectUser";
		public const string AllowPlayControlKey = "AllowPlayControl";
		public const string AndroidProductsUrlKey = "file_url";
		/// <summary>
		/// The speaker value begins "enabled" while the microphone value begins "enable", so a
		/// lookup must use the exact spelling.
		/// </summary>
		public const string EnableWanSetSpeakerKey = "enabledwansetspeaker";
		public const string EnableWanSetMicrophoneKey = "enablewansetmicrophone";
		
		
		public const string LandscapeLockStateKey = "LandscapeLockState";
		public const string AuxiliaryTouchStateKey = "AuxiliaryTouchState";
		public const string TurnoffPointerStateKey = "TurnoffPointerState";
		public const string UseStreamKey = "UseStream";
		public const string StreamRateKey = "StreamRate";
		public const string NearestKey = "Nearest";
		public const string LastTimeOSKey = "LastTimeOS";
		public const string DeviceNameKey = "DeviceName";
		public const string TmpRunSecondsKey = "TmpRunSeconds";
        
		public const string ExtendCreationTimeKey = "ExtendCreationTime";
		public const string IgnoreVersionKey = "IgnoreVersion";
		public const string StartBlockSizeKey = "StartBlockSize";
		public const string UIDKey = "UID";
		public const string SerialNumberKey = "SerialNumber";
		public const string BugTypeKey = "BugType";
		public const string BugIDKey = "BugID";
		public const string AWSBlockSizeKey = "AWSBlockSize";
		public const string QiniuBlockSizeKey = "QiniuBlockSize";
		public const string TransferBufferSizeKey = "TransferBufferSize";
		public const string LaunchTimeKey = "LaunchTime";
		public const string TerminateTimeKey = "TerminateTime";
		public const string OtherDayTimeKey = "OtherDayTime";

		public const string ConfigKey = "AirConfig";
		public const string LanguageKey = "Language";
		public const string OutputVideoInfoKey = "OutputVideoInfo";

		public const string DesktopImageQualityKey = "DesktopImageQuality";
		public const string ImageQualityKey = "ImageQuality";
		public const string ImageQualityAndroidKey = "ImageQualityForAndroid";
		public const string ImageFramesKey = "ImageFrames";
		public const string ImageFpsAndroidKey = "ImageFramesForAndroid";
		public const string ImageFpsDesktopKey = "ImageFpsDesktop";
		public const string LastUpdateVersionKey = "LastUpdateVersion";
		public const string VersionKey = "Version";
		public const string VersionPromptKey = "VersionPrompt";
		public const string AutoLoginKey = "AutoLogin";
		public const string FirstStartupKey = "FirstStartup";
		public const string LatestPushMidKey = "LatestPushMid";
		public const string TrustDevicesKey = "TrustDevices";
		/// <summary>
		/// HotKeysKey is a single entry, while the per-action keys from BackHotKey onward are
		/// separate names whose values carry no Key suffix.
		/// </summary>
		public const string HotKeysKey = "HotKeys";
		
		public const string MouseMoveIntervalKey = "MouseMoveInterval";
		public const string NormalMouseDirectionKey = "NormalMouseDirection";
		public const string MouseWheelSensityKey = "MouseWheelSensity";
		public const string ShowControlTipKey = "ShowControlTip";
		public const string AndroidPlayPortKey = "AndroidPlayPort";
		public const string AllowUsbConnectKey = "AllowUsbConnect";
		public const string ShowTrialKey = "ShowTrial";
		public const string AutoStartAirPlayKey = "AutoStartAirPlay";
		public const string AirPlayRAOP_PortKey = "AirPlayRAOPPort";
		public const string AirPlayPortKey = "AirPlayPort";
		public const string AirPlayMirrorPortKey = "AirPlayMirrorPort";
		public const string MouseMoveLimitMinKey = "MouseMoveLimitMin";
		public const string MouseMoveLimitMaxKey = "MouseMoveLimitMax";
		public const string MouseMaxClearCountKey = "MouseMaxClearCount";
		public const string ShowOSBluetoothPromptKey = "ShowOSBluetoothPrompt";
		public const string LastConnectModeKey = "LastConnectMode";
		/// <summary>
		/// These action values are bare words such as "Back" and "Home", so they must not equal any
		/// other key value if they are kept alongside them.
		/// </summary>
		public const string BackHotKey = "Back";
		public const string HomeHotKey = "Home";
		public const string RecentHotKey = "Recent";
		public const string NoticeHotKey = "Notice";
		public const string ControlCenterHotKey = "ControlCenter";
		public const string UnlockMouseHotKey = "UnlockMouse";
		public const string ScrollUpHotKey = "ScrollUp";
		public const string ScrollDownHotKey = "ScrollDown";
	}
#pragma warning restore CS0219 // 变量已被赋值，但从未使用过它的值
}
