/*
 * Defines two classes that hold only string constants naming keys: one for a window setting, and
 * one for a long list of configuration, account, device, media and hot key entries. Referring to a
 * constant rather than repeating its text keeps each spelling in one place. Because each value is
 * a const, it is copied into the compiled code that uses it. Editing a value therefore takes
 * effect in another assembly only after that assembly is rebuilt.
 */
namespace GarroVik
{
	/// <summary>
	/// Holds one key whose text starts in lowercase, unlike most values in AirConfigKey. A
	/// case-sensitive lookup must use exactly this casing.
	/// </summary>
	public class AirWindowKey
	{
		public const string CanUseControlKey = "canUseControl";

		/// <summary>
		/// The constructor does nothing and the class has no instance members, so an instance
		/// carries no state. The constant is read through the type name.
		/// </summary>
		public AirWindowKey()
		{
		}
	}

	/// <summary>
	/// Most values repeat the constant name without its Key suffix, but several do not, so read the
	/// value rather than deriving it from the name. For example, SurveyKey is "user_survey",
	/// AndroidProductsUrlKey is "file_url", ReplaceDomainsKey is "Domains" and ModeTypeKey is
	/// "Mode_Type".
	/// </summary>
	public class AirConfigKey
	{
		public const string UsePlusCoordinatesOnIOS16Key = "UsePlusCoordinatesOnIOS16";

		public const string ShareCodeKey = "ShareCodeHistory";

		public const string AccountKey = "Account";

		public const string AccountIdKey = "AccountID";

		public const string DeviceIdKey = "DeviceId";

		public const string PubKey = "PubKey";

		public const string PriKey = "PriKey";

		public const string TokenKey = "Token";

		public const string ModeTypeKey = "Mode_Type";

		public const string RefreshTokeyKey = "RefreshToken";

		public const string TokenExpiredKey = "TokenExpired";

		public const string RefreshTokenExpiredKey = "RefreshTokenExpired";

		public const string LastTokenTimeKey = "LastTokenTime";

		public const string iOSDeviceProductsKey = "iOSDeviceProducts";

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
		/// This value and the next are all lowercase and differ in form: this one reads "enabled"
		/// while the microphone key reads "enable". The two cannot be built from a shared prefix,
		/// and any lookup must match each text exactly.
		/// </summary>
		public const string EnableWanSetSpeakerKey = "enabledwansetspeaker";

		public const string EnableWanSetMicrophoneKey = "enablewansetmicrophone";

		public const string LandscapeLockStateKey = "LandscapeLockState";

		public const string AuxiliaryTouchStateKey = "AuxiliaryTouchState";

		public const string NotInstalledpluginsKey = "NotInstalledplugins";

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

		public const string ReplaceDomainsKey = "Domains";

		/// <summary>
		/// From here through ScrollDownHotKey the values are bare action words with no suffix. They
		/// share one text space with every other key in this class, so two constants with equal
		/// text would be indistinguishable to any lookup by string.
		/// </summary>
		public const string BackHotKey = "Back";

		public const string HomeHotKey = "Home";

		public const string RecentHotKey = "Recent";

		public const string NoticeHotKey = "Notice";

		public const string ControlCenterHotKey = "ControlCenter";

		public const string UnlockMouseHotKey = "UnlockMouse";

		public const string ScrollUpHotKey = "ScrollUp";

		public const string ScrollDownHotKey = "ScrollDown";

		public const string AdvertisementKey = "Advertisement";

		/// <summary>
		/// As in AirWindowKey, the empty constructor creates an instance with no state, and every
		/// member is a const read through the class name.
		/// </summary>
		public AirConfigKey()
		{
		}
	}
}
