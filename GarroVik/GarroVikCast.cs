/*
 * Defines shared types for the GarroVik namespace: enums for states, result and error codes, input
 * keys and UI modes, structs holding string and integer constants, relative resource paths,
 * callback structs for native interop, and delegate signatures. None of it runs logic. Other code
 * passes these values around, compares them, and casts them to and from integers. Several enums
 * give two names one value, and some continue implicit numbering after an explicit alias. A cast
 * or a switch therefore sees the number, not the name.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;
using AppKit;
using Foundation;
using UserNotifications;
using CoreGraphics;
using Newtonsoft.Json;
using CoreFoundation;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using Newtonsoft.Json.Linq;
using System.Security.Cryptography;
using WebSocket4Net;
using AVFoundation;
using CoreAnimation;
using CoreImage;
using Serilog;

namespace GarroVik
{
    /// <summary>
    /// Values run without gaps from 0 to 42, so any integer in that range casts to a named member.
    /// Anything outside that range gives an unnamed value that Enum.IsDefined rejects.
    /// </summary>
    public enum LabelType
    {
        Anniversary = 0,
        Birthday = 1,
        Mobile = 2,
        iPhone = 3,
        HomePage = 4,
        Home = 5,
        Work = 6,
        Main = 7,
        HomeFax = 8,
        WorkFax = 9,
        Pager = 10,
        Other = 11,
        Custom = 12,
        Note = 13,
        None = 14,
        Parent = 15,
        Brother = 16,
        Sister = 17,
        Mother = 18,
        Father = 19,
        Child = 20,
        Friend = 21,
        Spouse = 22,
        Partner = 23,
        Assistant = 24,
        Manager = 25,
        DOMESTIC_PARTNER = 26,
        REFERRED_BY = 27,
        RELATIVE = 28,
        COMPANY_MAIN = 29,
        CALLBACK = 30,
        CAR = 31,
        ISDN = 32,
        MMS = 33,
        OTHER_FAX = 34,
        RADIO = 35,
        TELEX = 36,
        TTY_TDD = 37,
        WORK_MOBILE = 38,
        WORK_PAGER = 39,
        BLOG = 40,
        FTP = 41,
        PROFILE = 42
    }

    /// <summary>
    /// Implicit numbering gives DE 0 through zh_TW 9 in declaration order. Inserting a member in
    /// the middle shifts every later value that may already be stored or sent.
    /// </summary>
    public enum LanguageEnum
    {
        DE = 0,
        EN,
        ES,
        FR,
        IT,
        JP,
        PT_BR,
        RU,
        zh_CN,
        zh_TW
    }

    /// <summary>
    /// Only Success is positive; every other member, PingLanSucc included, is negative, so a sign
    /// check cannot tell PingLanSucc from a failure. Most codes sit in the -13400xx run, while
    /// NotDataAddress (-1341000) and BitDataAddressFail (-1342000) lie outside it.
    /// </summary>
    public enum LinkDeviceStateEnum {
        Success = 1,
        Unknow = -1340000,
        ConnectToDataAddressFailed = -1340001,
        NotMatch = -1340002,
        NotCheckLogin = -1340003,
        UseByOther = -1340004,
        NotDataAddress = -1341000,
        ParseDataAddressFailed = -1340006,
        BitDataAddressFail = -1342000,
        UseRejectAuth = -1340008,
        PingLanSucc = -1340009,
        Exception = -1340010,
        ConnectTakeup = -1340011,
        ConnectTimeout = -1340012,
    }

    /// <summary>
    /// Holds only int constants, with mixed signs: 40001, 40002 and 10001 are positive and the rest
    /// negative. A negative test alone does not catch every code here.
    /// </summary>
    public struct LoginErrorDefinitions {
        public const int JTOKEN_ERROR = 40001;
        public const int JTOKEN_INVALID = 40002;

        public const int LOGIN_FAIL = -1;
        public const int ACCOUNT_NOT_EXISTS = -2;
        public const int PASSWORD_ERROR = -3;
        public const int TOKEN_INVALID = -4;
        public const int TOO_MANY_RETRIES = -5;
        public const int SERVER_MAINTENANCE = -6;
        public const int VERSION_LOWER = -7;
        public const int PARAM_ERROR = 10001;
        public const int SERVER_CUSTOM_ERROR = -99999;
    }

	/// <summary>
	/// Apart from None (0) and RecvImage (1), the codes are negative and grouped by leading digits.
	/// For example, -1430xxx covers service start and stop, -172xxxx the RTC group and -1733xxx the
	/// websocket and image path.
	/// </summary>
	public enum MCSErrorEnum
	{
		None = 0x0,
		RecvImage = 0x1,
		StartServiceFail = -1430001,
		StopServerFail = -1430002,
		StartNotRootAirMirrorFail = -1430003,
		InitTimeOutToNoRoot = -1430004,
		InitTimeoutButUnlinked = -1430005,
		InitTimeoutButLinked = -1430006,
		VersionUnsupport = -1430011,
		Unsupported = -1430013,
		StartServerFromADBFail = -1430014,
		StartAirMirrorFail = -1430015,
		KillAirMirrorFail = -1430016,
		PluginUpgrade = -1430017,
		RtcIceConnectFail = -1726003,
		RtcDisconnected = -1724001,
		RtcSetConfigFail = -1724002,
		RtcGetConfigFail = -1724003,
		RtcInvalidMqtt = -1724004,
		ServiceExists = -1731001,
		UserRefusedAuth = -1731002,
		LinkDeviceFail = -1731003,
		GetRootNotRoot = -1732001,
		GetRootRootDeny = -1732002,
		GetRootTimeout = -1732003,
		WebsocketConnectFailed = -1733001,
		CantConnect = -1733002,
		CantRecvHeadbeat = -1733003,
		CantRecvImage = -1733005,
		SocketError = -1733006,
		GetUrlFailed = -1733007,
		DisplayImageError = -1733008,
		Exception = -1620001,
		ServiceStateNotCorrect = -1620002,
		InitVDSFail = -1620003,
		SrceenCapAndSuInputNotSupport = -1620004,
		ScreencapNotSupportOnly = -1620005,
		SuInputNotSupportOnly = -1620006,
		VersionNotSupport = -1620007,
		Denied = -1620009,
		CameraFail = -1520001,
		CameraDestroyed = -1520002,
		UnPermission = -1735001,
		AuthTimeout = -1735004
	}

	public enum MediaTypeEnum
	{
		Image = 0,
		Video = 1
	}

	public enum MenubarTabItemEnum
	{
		Transfer,
		Notification
	}

	public enum MouseEventTypeEnum
	{
		MouseDown,
		MouseUp,
		MouseMove,
		MouseExited
	}

	/// <summary>
	/// Several values collide: FK_4 is 11 like Tab, FK_5 is 12 like ChangeLine and FK_6 is 13 like
	/// Delete. A switch cannot list both names of a pair, since the compiler rejects duplicate case
	/// values, and ToString on 11 may return either name. FK_3 takes 909, right after FK_1 at 908.
	/// </summary>
	public enum MouseFunctionKey
	{
        Left = 0,
		Right = 1,
		Up = 2,
		Down = 3,
		Home = 4,
		End = 5,
		Menu = 6,
		Esc = 7,
		Enter = 8,
		Homepage = 9,
		TaskList = 10,
        Tab = 11,
        ChangeLine = 12,
        Delete = 13,

		FK_0 = 907,
		FK_1 = 908,
		FK_3 = 909,
		FK_4 = 11,
		FK_5 = 12,
		FK_6 = 13,
		FK_7 = 14,
		FK_8 = 15,
		FK_9 = 16,
        VoiceVolumn_Up = 24,
        VoiceVolumn_Down = 25,
        LockScreen = 26,
	}

	public enum MouseTypeEnum
	{
		LeftMouse = 0,
		RightMouse = 1
	}

	/// <summary>
	/// Unknow is -1, so the default value of this type is Normal.
	/// </summary>
	public enum NearbyShowEnum
	{
		Unknow = -1,
		Normal = 0,
		Nearby = 1
	}
	public enum NetWorkType
	{
        NONE = 0,
		LAN,
		WAN
	}

	public enum OpenAudioPlayStatusEnum
	{
		None,
		Opening,
		Opened
	}
	public enum Operation
	{
		DELETE,
		INSERT,
		EQUAL
	}

	public enum PayTypeEnum
	{
		Normal,
		Cycle
	}

	/// <summary>
	/// Numbering starts at 1, so Home is 2 and LockScreen 10, and default(PerformActionEnum), which
	/// is 0, matches no member.
	/// </summary>
	public enum PerformActionEnum
	{
        Back = 1,
        Home,
        TaskList,
        Volumn_Down,
        Volumn_Up,
        Restart,
        ScrollDown,
        ScrollUp,
        DeblockingScreen,
        LockScreen
	}

	public delegate bool PerformDragOperationEventHandler(AppKit.NSTableView tableView, AppKit.NSDraggingInfo sender);

	/// <summary>
	/// The values are single bits that combine with |; for example, FirstCharacterOnly |
	/// KeepExceptAsciiChar gives 5. Without a [Flags] attribute, ToString on such a combination
	/// prints the number rather than member names.
	/// </summary>
	public enum PinYinOptions
	{
		Default = 0x0,
		FirstCharacterOnly = 0x1,
		UnknowChineseToQuestion = 0x2,
		KeepExceptAsciiChar = 0x4
	}

	public enum PushTypeEnum
	{
		None,
		GCM,
		Apns
	}

	/// <summary>
	/// ConnectFail is 0, so an unset field of this type reads as a failure.
	/// </summary>
	public enum RemoteSupportStreamStatus {
        ConnectFail = 0,
        Connected = 1,
        Connecting = 2,
        CancelConnect =3
    }

    /// <summary>
    /// Lookups go by the string value, which does not always match the field name. Common_Known
    /// holds "Common_gotit_tip", Common_Close holds "Common_close" and Common_Confirm holds
    /// "Common_OK2".
    /// </summary>
    public struct ResourceStringKey {
        public const string Common_Abort = "Common_Abort";
        public const string Common_Accept = "Common_Accept";
        public const string Common_Yes = "Common_Yes";
        public const string Common_Cancel = "Common_Cancel";
        public const string Common_Delete = "Common_Delete";
        public const string Common_OK = "Common_OK";
        public const string Common_Save = "Common_Save";
        public const string Common_Retry = "Common_Retry";
        public const string Common_Known = "Common_gotit_tip";
        public const string Common_Close = "Common_close";
        public const string Common_Error = "Common_Error";
        public const string Common_Unknown = "Common_Unknown";
        public const string Common_No = "Common_No";
        public const string Common_Complete = "Common_Complete";
        public const string Common_Back = "Common_Back";
        public const string Common_Confirm = "Common_OK2";

    }

    /// <summary>
    /// Every path is relative and starts with "../Resources/". Each resolves against whatever base
    /// it is combined with, or the process working directory if used as it stands. In a macOS app
    /// bundle they reach Contents/Resources only from a sibling folder such as Contents/MacOS.
    /// </summary>
    public struct ResourcesFileKey {
        public const string Streaming_Lib_Path = "../Resources/Frameworks/libstreaming.dylib";
        public const string Adb_Path = "../Resources/Script/adb";
		public const string Garrovik_Path = "../Resources/Script/garrovik";
		public const string GetPort_Path = "../Resources/Script/getport";
		public const string GetSerials_Path = "../Resources/Script/getSerials.sh";
		public const string Killadb_Path = "../Resources/Script/killadb.sh";
		public const string KillAirMirror_Path = "../Resources/Script/killAirMirror.sh";
		public const string KillStreamMirror_Path = "../Resources/Script/killStreamingMirror.sh";
		public const string StartAirMirror_Path = "../Resources/Script/startAirMirror.sh";
		public const string Message_Path = "../Resources/Sound/Message.wav";
		public const string Ffmpeg_Path = "../Resources/Frameworks/ffmpeg";
        public const string DetectUSBDevices_Path = "../Resources/Frameworks/DetectUSBDevices";
	}

    /// <summary>
    /// Many names share a value: none, close, refuse and gotIt are all 0, while open, accept and
    /// allowConnectRemoteDevice are 1. authentication has no initializer, so it takes one more than
    /// concurrentConnect (5) and equals closeWindow at 6. A switch can hold only one label per
    /// value.
    /// </summary>
    public enum ResponseCodeEnum
    {
        none,
        permissionDenied = -1,
        noneMicrophone = -2,

        close = 0,
        open = 1,
        refuse = 0,
        accept = 1,
        occupied = 2,
        timedout = 3,
        localOnly = 4,
        maxConcurrent = 5,
        closeWindow = 6,
        login = 7,
        getTrial = 8,
        upgrade = 9,
        allowConnectRemoteDevice = open,
        refusedConnect = refuse,
        concurrentConnect = maxConcurrent,
        authentication,
        gotIt = none
    }

	/// <summary>
	/// Each line pair names one value, because an unassigned member takes the previous value plus
	/// one. RotateNoneFlipNone is 0 and Rotate180FlipXY is set to 0; Rotate90FlipNone then becomes
	/// 1 and Rotate270FlipXY is set to 1, and so on up to 7. Paired names give the same image,
	/// since a 180-degree turn equals flipping both axes.
	/// </summary>
	public enum RotateFlipTypeEnum
	{
		RotateNoneFlipNone,
		Rotate180FlipXY = 0,
		Rotate90FlipNone,
		Rotate270FlipXY = 1,
		Rotate180FlipNone,
		RotateNoneFlipXY = 2,
		Rotate270FlipNone,
		Rotate90FlipXY = 3,
		RotateNoneFlipX,
		Rotate180FlipY = 4,
		Rotate90FlipX,
		Rotate270FlipY = 5,
		Rotate180FlipX,
		RotateNoneFlipY = 6,
		Rotate270FlipX,
		Rotate90FlipY = 7
	}

	public enum RotationOrietation
	{
		Left = 0,
		Right,
		Middle
	}

	/// <summary>
	/// Numbering starts at 1, so 0, the default, matches no member.
	/// </summary>
	public enum SMSTypeEnum
	{
		Inbox = 1,
		Sent = 2,
		Draft = 3,
		OutBox = 4,
		Failed = 5,
		Queued = 6
	}

	public enum ScreenshotImageAlignEnum
	{
		None = 0,
		LeftBottom = 1,
		BottomMiddle = 2,
		RightBottom = 3,
		RightMiddle = 4,
		TopRight = 5,
		TopMiddle = 6,
		TopLeft = 7,
		LeftMiddle = 8,
		Inside = 9
	}

	public enum ScreenshotImageDrawItemTypeEnum
	{
		None,
		Square,
		Pen,
		Arrow,
        Circular,
		Text
	}

	/// <summary>
	/// None is 5, so default(SelectType) is Skip.
	/// </summary>
	public enum SelectType
	{
		Skip = 0,
		CreateNew = 1,
		Cover = 2,
		Merge = 3,
		Cancel = 4,
        None = 5,
	}

    public delegate void SendEmailDelegate(SendEmailEventArgs args);

    /// <summary>
    /// BeginSheetModal aliases Sheet (1) and ShowWindow aliases Normal (0), leaving three distinct
    /// values with RunModal at 2.
    /// </summary>
    public enum ShowAlertModeEnum
	{
		Normal,
		Sheet,
		RunModal,
		BeginSheetModal = Sheet,
		ShowWindow = Normal
	}

    /// <summary>
    /// FirstConnect, b_RequestRsKeyFreeForWan and c_NotLoginFreeForWan reuse Request (0), FreeUser
    /// (2) and NotLoginUser (3).
    /// </summary>
    public enum ShowCastTipEnum
    {
        Request,
        Concurrent,
        FreeUser,
        NotLoginUser,
        FreeCastPlay,
        NeedUpgrade,
        FirstConnect = Request,
        b_RequestRsKeyFreeForWan = FreeUser,
        c_NotLoginFreeForWan = NotLoginUser
    }

    public delegate void ShowSendSMSItemDelegate(string args);

    public enum SortMode
	{
		FirstName,
		LastName,
		Identifier
	}

	/// <summary>
	/// Values are bit flags: TrafficLightButtons is 1|2|4 = 7 and All adds FullScreen for 15. Test
	/// for one button with (value &amp; Zoom) != 0. With no [Flags] attribute, ToString on 3 prints
	/// "3".
	/// </summary>
	public enum StandWindowButtonEnum
	{
		None = 0,
		Close = 1,
		Minimize = 2,
		Zoom = 4,
		FullScreen = 8,
		CloseButton = Close,
		TrafficLightButtons = Close | Minimize | Zoom,
		All = Close | Minimize | Zoom | FullScreen
	}

	/// <summary>
	/// Names mirror MouseFunctionKey, but the numbers differ: Left is 0 there and 21 here.
	/// Converting between the two must go by name, since a cast keeps the number. Home and Homepage
	/// share 3, while the FK_ and volume entries repeat the other enum's values.
	/// </summary>
	public enum StreamMouseFunctionKey
	{
		Left = 21,
		Right = 22,
		Up = 19,
		Down = 20,
		Home = 3,
		End = 123,
		Menu = 82,
		Esc = 4,
		Enter = 66,
		Homepage = 3,
		TaskList = 187,

		FK_0 = 907,
		FK_1 = 908,
		FK_3 = 909,
		FK_4 = 11,
		FK_5 = 12,
		FK_6 = 13,
		FK_7 = 14,
		FK_8 = 15,
		FK_9 = 16,
        VoiceVolumn_Up = 24,
        VoiceVolumn_Down = 25,
        LockScreen = 26,
	}

	/// <summary>
	/// None and Fail are both 0, so a default value reads as failure. Conncting follows Interrupt
	/// and takes 4.
	/// </summary>
	public enum StreamingLogStatusEnum
	{
		None = 0,
		Fail = 0,
		Ok = 1,
		Finish = 2,
		Interrupt = 3,
		Conncting
	}

    public enum SwipeGesture
    {
        ScrollScreenDown = 1,
        ScrollScreenUp
    }

    /// <summary>
    /// Unknow and Init alias None (0) and Denied aliases Not_Allowed (4), so only five distinct
    /// values exist.
    /// </summary>
    public enum TCC_AccessGrantedEnum
    {
        None,
        Unauthorized,
        Authorizing,
        Allowed,
        Not_Allowed,
        Unknow = None,
        Init = None,
        Denied = Not_Allowed
    }

    /// <summary>
    /// Show is 0, so default(TableRowMouseHoverEnum) means Show even though Hide is listed first.
    /// </summary>
    public enum TableRowMouseHoverEnum
	{
		Hide = 1,
		Show = 0,
		MustShow = 2,
		MustHide = 3
	}
  

    /// <summary>
    /// File is 0, so a default value of this type is File, not None (-1).
    /// </summary>
    public enum TaskFileTypeEnum
	{
		None = -1,
		File = 0,
		Picture,
		Audio
	}

	/// <summary>
	/// Refused follows Allows and takes 5; -3 has no member.
	/// </summary>
	public enum TaskReplyType
	{
		NotRemoteAccess = -5,
		NotPermissions = -4,
		DeviceNotExists = -2,
		NotEnoughSpace = -1,
		Fail = 0,
		Success = 1,
		Verifying = 2,
		Cancelled = 3,
		Allows = 4,
		Refused
	}

    /// <summary>
    /// The integer states 1 to 13 sit beside two string constants, TransferFrom "3" and
    /// TransferSelf "1". These compare as text, so the int 3 never equals TransferFrom without
    /// conversion.
    /// </summary>
    public struct TaskStateKey {
        public const int Transmitting = 1;
        public const int Failure = 2;
        public const int Success = 3;
        public const int Connecting = 4;
        public const int Cancel = 5;
        public const int Waiting = 6;
        public const int WaitResults = 7;
        public const int WaitUserConfirm = 8;
        public const int RefusedAccept = 9;
        public const int SpaceInsufficient = 10;
        public const int CancelsSending = 11;
        public const int StatePlay = 12;
        public const int UnreadStatus = 13;
        public const string TransferFrom = "3";
        public const string TransferSelf = "1";

    }

	/// <summary>
	/// Playing and Ready continue after NotRemoteAccess (12) and take 13 and 14.
	/// </summary>
	public enum TaskStatusEnum
	{
		Wait = 0,
		Start = 1,
		Completed = 2,
		Failed = 3,
		Deleted = 4,
		Cancel = 5,
		Connecting = 6,
		SocketFailed = 7,
		LengthLimit = 8,
		Refused = 9,
		CancelledByOther = 10,
		NotPermissions = 11,
		NotRemoteAccess = 12,
		Playing,
		Ready
	}

	/// <summary>
	/// Unknow is -1, so default(TaskType) is File.
	/// </summary>
	public enum TaskType
	{
		Unknow = -1,
		File = 0,
		FolderStart = 1,
		FolderTransfer = 2,
		FolderEnd = 3,
		Text = 4,
		Verify = 5,
		Batch = 6,
        Event = 7
	}

	/// <summary>
	/// Image and Video continue after Tip and take 6 and 7.
	/// </summary>
	public enum TaskTypeEnum
	{
		None = 0,
        File = 1,
        Text = 2,
        Directory = 3,
        Audio = 4,
        Tip = 5,
        Image,
        Video,
    }

	public enum TaskVerifyType
	{
		Default = 0,
        RequestVerify = 1,
        Allows = 2,
        Refuse = 3,
        NoNeedVerify = 4,
        Cancelled = 5,
        NearbyRetry = 6
	}

    public delegate void TextActionDelegate(TextActionEventArgs args);
    /// <summary>
    /// Press starts at 1, so Update is 2 and Release 3, and 0 matches no member.
    /// </summary>
    public enum TouchEventType
    {
        Press = 1,
        Update,
        Release
    }

    /// <summary>
    /// TouchKind through TouchPressure run from 1 to 6.
    /// </summary>
    public enum TouchMsgType
    {
        TouchKind = 1,
        TouchId,
        TouchX,
        TouchY,
        TouchKeepCs,
        TouchPressure
    }

    public delegate void TriggerActiveDelegate(string operation, JToken args);

    public delegate void TriggerNavigatingDelegate(string args);
    public delegate void TriggerPageLoadedDelegate(PageLoadedEventArgs args);
    public delegate void TriggerSMSDelegate(string args);

    /// <summary>
    /// row is nint, the native-sized integer AppKit uses for table row indices.
    /// </summary>
    public delegate void UpdateRowColumnSubViewHandler(object sender, Foundation.NSObject item, AppKit.NSView subView, nint row);

	/// <summary>
	/// The codes run without gaps from -1020004 to -1020011.
	/// </summary>
	public enum UpdateSoftStatEnum
    {
		ShowWin = -1020004,
        UpdateNow = -1020005,
        UpdateIgnore = -1020006,
        UpdateRemindMeLater = -1020007,
        UpdateWinClose = -1020008,
        UpdateSuccess = -1020009,
        DownloadUploadPkgFailed = -1020010,
        MD5NotMatch = -1020011
    }
    /// <summary>
    /// None and Fail share 0; the rest count up from Success at 1 to Offline at 11.
    /// </summary>
    public enum UseLogStatusEnum
	{
        None = 0,
        Fail = 0,
        Success = 1,
        Refused,
        BeControlledDisconnected,
        ControlDisconnected,
        AbnormalDisconnected,
        ConditionNotMet,
        DeviceIsRemote,
        MaxConcurrent,
        UserNetworkFail,
        UserCancel,
        Offline
	}

    /// <summary>
    /// Sequential layout keeps the fields in declaration order, which the native struct of
    /// callbacks must match. Each delegate field is marshalled as a function pointer, so the
    /// managed delegates must stay referenced while native code may call them, or the garbage
    /// collector can free them. CharSet has no effect here, since there are no string or char
    /// fields.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    public struct LivingStructs
    {
        public LibStreamDll.databinarymessage_callback_t onDataBinaryMessage;
        public LibStreamDll.failture_callback_t onFailture;
        public LibStreamDll.statcomplete_callback_t onStatsComplete;
        public LibStreamDll.iceconnectionchange_callback_t onIceConnectionChange;
        public LibStreamDll.screen_capturer_callback_t onScreenCapturer;
        public LibStreamDll.liver_streaming_callback_t onLiverStreaming;
    }

    /// <summary>
    /// The same rules hold as for LivingStructs: field order must match the native layout, and
    /// delegates must stay referenced while registered. CharSet.Auto changes nothing here, since
    /// there are no string fields.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
    public struct WorkStructs
    {
        public LibStreamDll.multimedia_callback_t remote_video_cbk;
        public LibStreamDll.datamessage_callback_t data_msg_cbk;
        public LibStreamDll.statcomplete_callback_t stat_cbk;
        public LibStreamDll.mqtt_failture_callback_t failure_cbk;
        public LibStreamDll.iceconnectionchange_callback_t icechange_cbk;
        public LibStreamDll.resolution_callback_t frame_cbk;
        public LibStreamDll.audiotrack_callback_t remote_audio_cbk;
        public LibStreamDll.full_over_callback_t over_cbk;
    }

    /// <summary>
    /// The underscore names and the plain names are separate values; for example,
    /// _ServiceStateNotCorrect is 5 while ServiceStateNotCorrect is 18.
    /// </summary>
    public enum VDSResultEnum
    {
		Unknow = -1,
		None = 0,
		_VersionNotSupport = 1,
		_StillAsk = 2,
		_CanNotConnect = 3,
		_Exception = 4,
		_ServiceStateNotCorrect = 5,
		_UseByOtherClient = 6,
		InitVDS = 7,
		StartVDS = 8,
		AuthVDS = 9,
		StopVDS = 10,
		RecvImage = 11,
		AuthTimeout = 12,
		CantRecvImage = 13,
		InitVDSFail = 14,
		Denied = 15,
		WebsocketConnectFailed = 16,
		CantConnect = 17,
		ServiceStateNotCorrect = 18,
        NoRemoteAccess = 19
	}

    public enum ViewKeyEnum
    {
        None = 0,
        CallRecord = 1,
        FileTrans = 2,
        SMSRecord = 3,
        Contact = 4
    }

	public enum VncServerRunState
	{
        Unknown = 0,
        Run = 1,
        Stop = 2
	}

	/// <summary>
	/// Fail is -1, so default(VoipStateEnum) is None.
	/// </summary>
	public enum VoipStateEnum
	{
		Fail = -1,
		None = 0,
		Call = 1,
		Cancel = 2,
		Accept = 3,
		Refuse = 4,
		Finish = 5,
		Timeout = 6
	}

    /// <summary>
    /// unknown is -1, so default(WebAskMessageAction) is beforeTime.
    /// </summary>
    public enum WebAskMessageAction
    {
        unknown = -1,
        beforeTime = 0,
        afterTime = 1
    }

    public enum WebFileAction
    {
        Unknow = 0,   //未知
        Delete = 1,   //删除任务
        OpenFile = 2, //打开文件
        OpenFolder = 3, //打开文件夹
        Copy = 4,       //拷贝
        Save = 5,       //保存
        Cancel = 6,     //撤销
        Stop = 7,       //停止
        Retry = 8,      //重试
        Download = 9,   //下载
        PlayAudio = 10,   //播放(语音)
        StopPlayAudio = 11//停止播放(语音)
    }

    public enum WebKitLoadStateEnum
    {
        None,
        Loading,
        LoadFail,
        LoadSuccess
    }

    public enum WebMenuItemTag
    {
        Copy = 0,
        SearchInSpotlight = 1,
        SearchWeb = 2,
        LookUpInDictionary = 3,
        CopyImageToClipboard = 4,
        CopyLinkToClipboard = 5
    }

    /// <summary>
    /// Unknow is 0, so it is the value of any unset field of this type.
    /// </summary>
    public enum WebRTCStateEnum
    {
        Unknow = 0,
        Connected,
        Initial,
        Offering,
        Ready,
        Stable,
        Disconnected,
        Closed,
        Error
    }

    public enum WebTextAction
    {
        unknown = 0,
        openLink = 1,
        copyText = 2,
        searchGoogle = 3,
        deleteText = 4
    }

    public delegate void WillOpenMenuHandler(NSMenu menu, NSEvent theEvent);
}
