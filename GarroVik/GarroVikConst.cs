/*
 * Definitions shared across the GarroVik program: enums for states, error codes, message
 * operations and UI tags, string keys for device-list entries, three delegate signatures and one
 * struct laid out for interop. Nothing here holds state or runs logic, so there is no call order
 * to keep. Most enums give explicit numbers, so the numeric value, not the member name, is what
 * must stay fixed if values are stored or compared as integers. Several enums pair a negative
 * sentinel such as Unknow = -1 with zero-based codes. A few use powers of two so that members can
 * be combined with bitwise OR.
 */
using System;

namespace GarroVik
{
    /// <summary>
    /// Success is 1 and Unknow is 0, so a zero-initialised field reads as Unknow rather than as a
    /// success.
    /// </summary>
    public enum AirFriendErrCode
    {
        Unknow = 0,
        Success = 1,
        //没有找到用户
        NotGarroVikUser = 100,
        //已是好友
        Exists = 101
    }

    public enum AirRootState
    {
        /// <summary>
        /// Unknow sits at -1 so that 0 keeps its meaning of NotRooted; the rooting methods follow
        /// from 1 upward.
        /// </summary>
        Unknow = -1,
        NotRooted = 0,
        Rooted = 1,
        KingRoot = 2,
        ADBShell = 3
    }

    public enum ChangeNickResultEnum
    {
        /// <summary>
        /// None = 0 is the default of an uninitialised field, which keeps "no result yet" apart
        /// from Success.
        /// </summary>
        None = 0,
        Success = 1, //成功
        InvalidNickname = 2, //昵称无效
    }

    public enum AirIMEUIState
    {
        /// <summary>
        /// Members after Open take implicit values, so Hide is 1, Show is 2 and Disconnected is 3;
        /// inserting a member in the middle would shift every later value.
        /// </summary>
        Open = 0,
        Hide,
        Show,
        Disconnected
    }

    /*
    * 关闭提示
    * */
    public enum CloseNotifyTimeEnum
    {
        /// <summary>
        /// The underlying values are positions 0 to 5, not the number in each name: t15 is 2 and
        /// Never is 5, so code that needs the number in a name has to map it itself.
        /// </summary>
        t5 = 0,
        t7,
        t15,
        t30,
        t60,
        Never
    }

    /// <summary>
    /// The signature receives the AppKit table view and the dragging info for a drop; it returns
    /// nothing, so a handler cannot report through this delegate whether it accepted the drop.
    /// </summary>
    public delegate void AcceptDropDelegateForTableView(AppKit.NSTableView tableView, AppKit.NSDraggingInfo info);

    /// <summary>
    /// The handler takes an untyped payload and returns a bool, so each handler must cast objData
    /// to the type it expects.
    /// </summary>
    public delegate bool AirDataCollectorTaskHandler(object objData);

    public static class AirDeviceKey
    {
        /**
         * 首页
         */
        public const string HomeKey     = "fc.home";
        /// <summary>
        /// Keys of the "fc." form sit beside "#...#" keys below, so the two forms cannot collide
        /// with each other. Because these are const, their values are compiled into any assembly
        /// that uses them.
        /// </summary>
        public const string NearbyKey   = "fc.nearby";
        public const string FriendKey   = "fc.friend";
        public const string NearestKey  = "fc.nearest";
        public const string EmailKey    = "fc.email";

        /**
         * 系统通知
         */
        public const string SysNotificationKey = "fc.notify";

        /**
         * 无设备
         */
        public const string NoDeviceKey = "#devices_none#";

        /**
         * 无附近设备
         */
        public const string NoNearbyKey = "#nearbys_none#";

        /**
         * 绑定设备
         */
        public const string BindDeviceKey = "#bind.device#";

        /**
         * 设备分组
         */
        public const string DeviceGroupKey = "#devices_group#"; //设备分组

        /// <summary>
        /// LoginKey follows the "fc." form even though it is placed after the "#...#" keys.
        /// </summary>
        public const string LoginKey = "fc.login";
    }

    public enum AirTransferGroupKey
    {
        /// <summary>
        /// These values match AirTransferFrom for Unknow, Nearby, Friend, NonRoot and RemoteSupport
        /// (-1, 1, 2, 7, 8), but Home is 0 here and 6 there, so the two enums cannot be cast into
        /// each other as a whole.
        /// </summary>
        Unknow      = -1,
        Home        = 0,
        Nearby      = 1,
        Friend      = 2,
        DevicesGroup = 3,
        Devices     = 4,
        NearestGroup= 5,
        Nearest     = 6,
        NonRoot     = 7,
        RemoteSupport = 8
    }

    public enum AirTransferFrom
    {
        Unknow = -1,
        Transfer = 0,
        Nearby = 1,
        Friend = 2,
        Notification = 3,
        Email = 4,
        LogFile = 5,
        Home = 6,
        NonRoot = 7,
        RemoteSupport = 8
    }

    public enum AirLoginState
    {
        /// <summary>
        /// Failed is 0, so a zero-initialised field reads as Failed, while Unknow uses -1.
        /// </summary>
        Unknow = -1,
        Failed = 0,
        Success = 1
    }

    public enum AirTcpState
    {
        /// <summary>
        /// Error and None take negative values so that the states from Connecting to Closed keep
        /// the numbers 0 to 3.
        /// </summary>
        Error = -2,
        None = -1,
        Connecting = 0,
        Open = 1,
        Closing = 2,
        Closed = 3
    }

    public enum AirUserStateEnum
    {
        None = 0,
        AfterGetFriend = 1,
        AfterGetDevices = 2,
        /// <summary>
        /// All is AfterGetFriend | AfterGetDevices, which is 1 | 2 = 3, so it is set only when both
        /// steps have completed.
        /// </summary>
        All = (AfterGetFriend | AfterGetDevices),
    }

    public enum GarroVikStateEnum
    {
        /// <summary>
        /// None = 0 is the default value; the other states run from 1 to 3.
        /// </summary>
        None = 0,
        Connected = 1,
        Knockout = 2,
        Terminate = 3,
    }

    public enum AirPushState
    {
        /// <summary>
        /// The numbering starts at 1, so default(AirPushState), which is 0, matches no named
        /// member.
        /// </summary>
        PreSend = 1,
        SendSuccess = 2,
        SendFailed = 3,
        RecvSuceess = 4,
        DecryptSuccess = 5,
        DecryptFail = 6
    }

    public enum AirMirrorButtonTag
    {
        /// <summary>
        /// None is -1, so 0 stays free for OK; the tags run without gaps from 0 to 12.
        /// </summary>
        None = -1,
        OK = 0,
        Close = 1,
        Retry = 2,
        UpdateCheck = 3,
        ShowGuid = 4,
        UseNotRoot = 5,
        ShowPermissionSet = 6,
        CameraFirstUse = 7,
        Backup = 8,
        ScreenIsntReady = 9,
        SwitchToSimple = 10,
        Upgrade = 11,
        DataFlowNotEnough = 12
    }

    public enum AirMirrorToolTag
    {
        /// <summary>
        /// The tools take consecutive values from 0 to 3.
        /// </summary>
        Screenshot = 0,
        Record = 1,
        Resolution = 2,
        TurnLeft = 3
    }

    public enum AirEncryptType
    {
        /// <summary>
        /// None = 0 is the default, so an uninitialised value means no encryption.
        /// </summary>
        None = 0,
        DES = 1,
        RSA = 2,
        AES = 3
    }

    public enum AirCallStateType
    {
        /// <summary>
        /// Ringing to HookOff to EndCall follows the order of a call. MuteResult and EndcallResult,
        /// at 4 and 5, come after the call events.
        /// </summary>
        Ringing = 0,
        HookOff = 1,
        EndCall = 2,
        MissCall = 3,
        MuteResult = 4,
        EndcallResult = 5
    }

    public enum CallType
    {
        AllCall = 0,
        EnterCall = 1,
        OutCall = 2,
        MissCall = 3,
        /// <summary>
        /// OutCall2 is 5, and no member of this enum has the value 4.
        /// </summary>
        OutCall2 = 5
    }/*
     * 通话类型
     * 0：所有通话、1：已接来电、2：已拔电话、3：未接电话
     * */

    public enum AirMirrorCloseType
    {
        /// <summary>
        /// Unknow is -1, so a zero-initialised field reads as AskEveryTime.
        /// </summary>
        Unknow = -1,
        AskEveryTime = 0,//每次都询问
        Close = 1 //关闭时断开
    }

    public enum AirLogLevel
    {
        /// <summary>
        /// Lower values are more severe: Fatal 0, Error 1, Debug 2.
        /// </summary>
        Fatal = 0,
        Error,
        Debug
    }

    public enum AirMirrorError
    {
        /// <summary>
        /// Codes run without gaps from 0 to 48 after Unknow at -1, so adding a new code at the end
        /// keeps the existing numbers.
        /// </summary>
        Unknow = -1,
        NotRoot = 0,
        StartFailure = 1,
        RootBreak = 2,
        RootNotAllow = 3,
        CantKillService = 4,
        StartTimeout = 5,
        WillSupportAddon = 6,
        ConnectFail = 7,
        ConnectFailBySelf = 8,
        ConnectBreak = 9,
        CantRecvImage = 10,
        CantRecvHeadbeat = 11,
        RecvImageBreak = 12,
        Unsupported = 13,
        DataflowOvertop = 14,
        CannotStartNotRoot = 15,
        NotRootCancel = 16,
        StartServerFromADBFailure = 17,
        WebSocketCreateFail = 18,
        StartAirMirrorTimeoutToNoRoot = 19,
        VDSUserCancel = 20,
        VDSServiceStateNotCorrect = 21,
        VDSCantConnect = 22,
        VDSVersionNotSupport = 23,
        VDSAuthTimeOut = 24,
        VDSUnknow = 25,
        VDSException = 26,
        VDSCantRecvImage = 27,
        CameraDestroyed = 28,
        CameraOpenFail = 29,
        CameraUnPermission = 30,
        CameraFirstUse = 31,
        ForwardServiceFail = 32,
        CreatePipeFail = 33,
        MaxUseAirMirrorCount = 34,
        UsebyOtherClient = 35,
        MoreThanMaxConnect = 36,
        ScreenIsntReady = 37,
        ScreenIsStop = 38,
        RSConnectTimeout = 39, // RemoteSupport connect Timeout
        RSConnectFail = 40, // RemoteSupport connect fail
        RSConnectTakeup = 41, // RemoteSupport takeup
        RSConnectRefused = 42, // RemoteSupport connect refused

        GetUrlFailed = 43,
        VersionUnsupport = 44,

        ImageError = 45,

        SocketError = 46,
        LinkDeviceFail = 47, // Link ws device fail (for ws)

        InitTimeoutButUnlinked = 48
    }

    public enum AirMirrorState
    {
        /// <summary>
        /// Negative values cover initialisation, USB and URL failures down to -6; OK is 0, and
        /// positive values up to 10 are failure reasons.
        /// </summary>
        InitTimeOutToNoRoot = -6,
        USBConnectFailure = -5,
        InitTimeoutButUnlinked = -4,
        InitTimeoutButLinked = -3,
        GetUrlFailed = -2,
        Unknow = -1,
        OK = 0,
        Unsupport = 1,
        VersionUnsupport = 2,
        RootTimeout = 3,
        RootDeny = 4,
        NotRoot = 5,
        PluginNotInstalled = 6,
        KillFailure = 7,
        StartFailure = 8,
        NonRootFailure = 9,
        NoRemoteAccess = 10
    }

    public enum AirPushConnectState
    {
        /// <summary>
        /// Implicit values run from 0 to 3 in connection order, so NotConnected is the default.
        /// </summary>
        NotConnected = 0,
        Connecting,
        ReConnecting,
        Connected,
    }

    public enum AirLinkMode
    {
        /// <summary>
        /// WAN is 0 and is therefore the default mode for an uninitialised field.
        /// </summary>
        WAN = 0,
        LAN = 1,
    }

    public enum AirLinkDeviceType
    {
        /// <summary>
        /// None is 0. The other members, from 1 to 8, are the reasons named for linking a device.
        /// </summary>
        None = 0,
        Startup = 1,
        Interface = 2,
        WebsocketClosed = 3,
        HeartbeatFailed = 4,
        PhoneIPChanged = 5,
        Manual = 6,
        PSZero = 7,
        WebsocketError = 8
    }

    public enum AirAccountType
    {
        /// <summary>
        /// The numbering starts at 1, so the default value 0 matches no account type.
        /// </summary>
        Premium = 1,
        Free = 2,
        Unlock = 3,
        GarroVikTeam = 4,
        NotAccountLogin = 5,
    }

    public enum AirMirrorIMEType
    {
        /// <summary>
        /// None is the default; Show and Hide are 1 and 2.
        /// </summary>
        None = 0,
        Show = 1,
        Hide = 2
    }/*
     * 显示手机键盘
     * */

    public enum AirFileMsg
    {
        /// <summary>
        /// Values run from 0 to 10 without gaps.
        /// </summary>
        None = 0,
        NotLink = 1,
        Upload3G = 2,
        InitBitDataFail = 3,
        SpaceNotEnough = 4,
        Transfer = 5,
        Text = 6,
        Qiniu = 7,
        AWS = 8,
        Garrovik = 9,
        Cloud = 10,
    }

    public enum AirClipboardWebType
    {
        /// <summary>
        /// Set results use 0 to 3 and Get results use 10 to 13. In each group the position matches:
        /// Loading, Success, Failure and IsNull are 0, 1, 2, 3 in the set group and 10, 11, 12, 13
        /// in the get group.
        /// </summary>
        SetLoading = 0,
        SetSuccess = 1,
        SetFailure = 2,
        SetIsNull = 3,
        GetLoading = 10,
        GetSuccess = 11,
        GetFailure = 12,
        GetIsNull = 13
    }

    public enum AirIMOperation
    {
        Unknow = 0,
        /*心跳包	operaction =2,body=null
       上行心跳包无body信息， 但是该心跳包operation值为2  
       下行心跳包operation值为3*/

        HeartBeatRequest = 2,
        /// <summary>
        /// Each response is its request plus one: heartbeat 2 to 3 and auth 7 to 8. Message, at 5,
        /// has no paired response member here.
        /// </summary>
        HeartBeatResponse = 3,

        /*非媒体类消息	operaction =5, version=3
     * 上行非媒体类消息operation值为5, 发往服务器的BODY仅有部分key, 
     * 非媒体消息服务器转为两条上行，一条IM1,（作为im1的接收通知）一条IM2.（作为im2的聊天内容）
        上行内网时  IM2随下行一同发出，不经过转发系统
        上行外网时， 服务器与internal交互；
        下行非媒体类消息operaction=5, version=3 采用json格式。
        具体格式见IM SDK下行消息包格式说明*/
        Message = 5,
        /*鉴权包version =1
      IM客户端登录成功后，如果收到下行包operation=7  说明是从转发服务器给自己发来的手机包band_mode = 2
      则需要根据下行message中的device_id值去setting里查询设备的id值，然后用此id值进行了鉴权
      鉴权方式为上行message中的id，token, user_id, device_id的md5值 见base_code.tanslate() 
      鉴权包无body operation=7
      如果IM client上行了鉴权包， 但是服务器没有收到下行返回 鉴权包将进入队列， 等待下次下行时发送
      ，但是队列最多存放10个上行鉴权包，当队列满时，直接丢弃最老的。
鉴权返回包operation=8 下行包  status = 1表示失败 status=0 表示成功。
always response*/
        AuthRequest = 7,
        /// <summary>
        /// The status values in AuthResponse, where 0 means success and 1 means failure, belong to
        /// the packet body and not to this enum.
        /// </summary>
        AuthResponse = 8
    }

    /// <summary>
    /// Broadcast event type
    /// </summary>
    public enum BroadcastEnum
    {
        /// <summary>
        /// Close through AddonFail use 0 to 4. LocalOnly, ReceivedImage and SourceLogout sit at 11,
        /// 100 and 200.
        /// </summary>
        Close = 0,
        Start = 1,
        Pause = 2, //another camera/garrovik running
        Continue = 3, //for receive frame stream error & no frame return back, will try continue common camera 
        AddonFail = 4,
        LocalOnly = 11, //only local, no proxy
        ReceivedImage = 100,
        SourceLogout = 200,
    }

    public enum AirTpType
    {
        /// <summary>
        /// Implicit values run from 0 to 4 in the order listed, so reordering members would change
        /// the stored numbers.
        /// </summary>
        Facebook = 0,
        Google,
        Twitter,
        Account,
        Token
    }

    public enum AirNotifyType
    {
        /// <summary>
        /// Implicit values run from Unknow at 0 to SystemNotify at 8.
        /// </summary>
        Unknow = 0,
        Phone, /*手机通知*/
        Server,
        Transfer, /*文件传送*/
        FriendAdd, /*好友申请*/
        FriendResult, /*对方接受好友申请之后*/
        Custom,
        Alert,
        SystemNotify,//system Pop up
    }

    public enum AirSendPubKeyState
    {
        /// <summary>
        /// Success is 1 and Failed is 2, so 0 matches neither member.
        /// </summary>
        Success = 1,
        Failed = 2,
    }

    public enum AirCommonErrorEnum
    {
        None = 0,
        /// <summary>
        /// NetworkError uses -999, which keeps it apart from the positive codes in the other enums
        /// in this file.
        /// </summary>
        NetworkError = -999,
    }

    public enum AirCloudType
    {
        /// <summary>
        /// Codes 1 to 5 describe a transfer, 6 to 11 describe backup outcomes, and 12 to 16 give
        /// reasons a backup could not be made or finished.
        /// </summary>
        Unknow = 0,
        Progress = 1,
        Begining = 2,
        LinkFailed = 3,
        Ended = 4,
        Disconnected = 5,
        /*backup*/
        Completed = 6, // backup completed
        Canceled = 7, // backup canceled
        UpToDate = 8, // backup uptodate
        Failure = 9, // backup failure
        Running = 10, // backup Processing
        Incomplete = 11, //backup incomplete

        NoFiles = 12, //can't backup:: no files
        DownloadFail = 13, //download backup zip file fail
        DownloadLinkFail = 14, //create download link fail
        GetUTSFail = 15, //get phone utility.zip fail
        WriteFileError = 16, // write zip file has error, can't complete backup
    }

    public enum AirAlertType
    {
        BatchTaskFromNearby = 0
    }

    public enum AirCloudStatEnum
    {
        None = 0,

        /// <summary>
        /// These codes sit in the -100001 to -100014 range, which does not overlap the -2000xx
        /// values of AirImeStatEnum.
        /// </summary>
        AirCloudNetworkDiff = -100001, //Network between client&cloud diff
        AirCloudPhoneNotSetting = -100002, //Android doesn't have backup setting
        AirCloudFobidden = -100003, //Permission forbidden
        AirCloudStartBackup = -100004, //Backup total size: n, Start to backup
        AirCloudUpToDate = -100005, //no more new data
        AirCloudBackupComplete = -100006, // Backup completed
        AirCloudBackupCancel = -100007, //Backup canceled
        AirCloudBackupFailed = -100008, //Backup failed
        AirCloudLinkFailed = -100009, //Connect to Android failed
        AirCloudIncomplete = -100010, //Backup incomplete
        AirCloudDownloadLinkFail = -100011, //create download link fail
        AirCloudDownloadFail = -100012, //download backup zip file fail
        AirCloudWriteFileError = -100013, //write zip file has error, can't complete backup
        AirCloudGetUTSFail = -100014 //get phone utility.zip fail
    }

    public enum AirImeStatEnum
    {
        /// <summary>
        /// The auto-switch codes start at -200000 and the USB codes at -200010. The manual codes
        /// continue from -200014 to -200016.
        /// </summary>
        AirIMEAutoSwitch = -200000,
        AirIMEAutoSwitchSuccess = -200001,
        AirIMEAutoSwitchFailure = -200002,
        AirIMEUsb = -200010,
        AirIMEUsbGetInfoFailure = -200011,
        AirIMEUsbGetInfoSuccess = -200012,
        AirIMEUsbSuccess = -200013,
        AirIMEManual = -200014,
        AirIMEManualSuccess = -200015,
        AirIMEManualFailure = -200016
    }

    public enum ChangeType
    {
        /// <summary>
        /// None is 4, not 0, so default(ChangeType) is Add.
        /// </summary>
        Add = 0,
        Mod,
        Del,
        Backup,
        None
    }

    public delegate void ActionViewHandler(object sender, ActionViewEventArgs e);

    public enum ActionDataType
    {
        /// <summary>
        /// The numbering starts at 1, so 0 matches no action type.
        /// </summary>
        View = 1,
        Click,
        Download,
        Search,
        Install
    }

    public enum AirDisplaySelecter
    {
        /// <summary>
        /// Each member is a distinct power of two, so values combined with OR can be taken apart
        /// again: CastPlay | UsbPlay is 5.
        /// </summary>
        None = 0,
        CastPlay = 1,
        AirPlay = 2, //iOSmirroring
        UsbPlay = 4,
        ShareCast = 8 //Beta
    }

    public enum AirDeviceOpStatEnum
    {
        /// <summary>
        /// The values are not consecutive: 4, 6 and 7 are unused.
        /// </summary>
        AirMirror = 1,
        SMS = 2,
        Mail = 3,
        SoftUpdate = 5,
        AirIME = 8
    }

    [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential, CharSet = System.Runtime.InteropServices.CharSet.Auto)]
    public struct AirStreamStatsReport
    {
        /// <summary>
        /// The StructLayout attribute keeps the fields in the order they are declared here, so
        /// reordering them changes the memory layout. CharSet.Auto leaves the string encoding to
        /// the platform's default.
        /// </summary>
        public double last_packet_received_timestamp;
        public double jitter;

        public long timestamp_us;
        //DOMHighResTimeStamp - Microsecond since some unspecified starting point

        public ulong bytes_sent; //unsigned long
        /// <summary>
        /// Both byte counters are ulong, so they cannot go negative.
        /// </summary>
        public ulong bytes_received; //unsigned long

        /// <summary>
        /// The packet and frame counters are 32-bit unsigned, so each one is at most 4294967295.
        /// </summary>
        public uint packets_lost; //unsigned long
        public uint packets_received; //unsigned long

        public uint frame_width;
        public uint frame_height;
        public uint frames_received;
        public uint frames_decoded;
        public uint clock_rate;
        /// <summary>
        /// This field and the string fields after it are reference types inside a value-type
        /// struct, so copying the struct copies only the references.
        /// </summary>
        public string codec_mimeType;

        public string kind;
        //'audio'/'video/

        public string local_ip;
        /// <summary>
        /// The local fields and the remote fields below form matching sets: ip, candidateType and
        /// protocol.
        /// </summary>
        public string local_candidateType;
        public string local_protocol;

        public string remote_ip;
        public string remote_candidateType;
        public string remote_protocol;
    }

    public enum AudioPlayoutputStatusEnum
    {
        /// <summary>
        /// The negative value -5 is kept apart from the ordinary results. Permissioned is 4, so the
        /// values run 0, 1, 2, 4.
        /// </summary>
        RemoteAccessDenied = -5, //need permission board
        Failure = 0,
        Success = 1,
        PermissionDenied = 2, // HuaWei 's "We-Fi - settings"
        Permissioned = 4 // HuaWei Permissioned
    }

    /// <summary>
    /// Camera result.
    /// </summary>
    public enum CameraResultEnum
    {
        /// <summary>
        /// Ok is 1, and the members after it take implicit values from 2 (Connecting) to 11
        /// (UseByOtherClient).
        /// </summary>
        Unknow = -1,
        None = 0,
        Ok = 1,
        Connecting,
        StopCamera,
        RecvImage,
        CameraFail,
        CameraDestroyed,
        UnPermission,
        WebsocketConnectFailed,
        CantRecvImage,
        NoRemoteAccess,
        UseByOtherClient,
    }

    public enum CastFeatureTypeEnum
    {
        /// <summary>
        /// AirPlayAndControl is 4 | 2 = 6, and All is 6 | 1 = 7, so All has every feature bit set.
        /// </summary>
        None = 0,
        Base = 1,
        AirPlay = 2,
        Control = 4,
        AirPlayAndControl = Control | AirPlay,
        All = AirPlayAndControl | Base,
    }

    public enum AddonErrorEnum
    {
        /// <summary>
        /// None is 0. The errors use 1 and 2.
        /// </summary>
        None = 0,
        NotSupportIme = 1,
        NeedPermissions = 2
    }

    public enum AddonFuncKeysEnum
    {
        /// <summary>
        /// Navigation keys use 1 to 5 and arrow keys use 10 to 13.
        /// </summary>
        Back = 1,
        Home = 2,
        Recent = 3,
        SlideUp = 4,
        SlidDown = 5,
        UpArrow = 10,
        DownArrow = 11,
        LeftArrow = 12,
        RightArrow = 13
    }

    public enum AddonStatusEnum
    {
        /// <summary>
        /// NotInstall is 0, so it is the default. Accept and Refused, at 3 and 4, come last.
        /// </summary>
        NotInstall = 0,
        NeedUpdate = 1,
        NoAuthorizeAuxiliary = 2,
        Accept = 3,
        Refused = 4
    }
}
