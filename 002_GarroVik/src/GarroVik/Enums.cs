using System;
using AppKit;

namespace GarroVik
{
    /// <summary>
    /// Plain enum with implicit values, so Personal is 0 and Team is 1; inserting a member shifts
    /// every value after it.
    /// </summary>
    public enum UserTypeEnum
    {
        Personal,
        Team
    }

    /// <summary>
    /// Explicit values from 0 to 9 in alphabetical order of the codes; keep them fixed if they are
    /// stored or exchanged as integers.
    /// </summary>
    public enum LanguageEnum
    {
        DE=0,
        EN=1,
        ES=2,
        FR=3,
        IT=4,
        JP=5,
        PT_BR=6,
        RU=7,zh_CN=8,zh_TW=9
    }

    /// <summary>
    /// All values are negative codes in one block; ShowWin at -1020004 opens the range and the
    /// button results follow it.
    /// </summary>
    public enum UpdateSoftStatEnum
    {
        //button
        UpdateNow = -1020005,//update soft
        UpdateIgnore = -1020006,//ignore this version
        UpdateRemindMeLater = -1020007,//remind me later
        UpdateWinClose = -1020008,

        //other
        UpdateSuccess = -1020009,//successfully to download,or chekecksum not match
        DownloadUploadPkgFailed = -1020010,//failed to download upgrade pkg
        MD5NotMatch = -1020011,//chekecksum not match and cancel this download
        ShowWin = -1020004//There is a new version of the download found.
    }

    /// <summary>
    /// Powers of two, so roles can be combined as flags, for example Owner | Member gives 5.
    /// </summary>
    public enum UserRoleEnum
    {
        Owner = 1,
        Administrator = 2,
        Member = 4
    }

    public enum TeamStatusEnum
    {
        Normal = 0,     // 0: normal
        Abnormal = 1   //“1: The team has been disabled or deleted”
    };

    /// <summary>
    /// TokenExpired is kept apart from Fail so a caller can refresh the token instead of reporting
    /// a failed login.
    /// </summary>
    public enum LoginStatusEnum
    {
        None = 0,
        Start = 1,
        Success = 2,
        Fail = 3,
        TokenExpired = 4
    }

    /// <summary>
    /// A struct used only as a holder for constants; server codes are positive (40001 to 40004,
    /// 10001) and client-side results are negative.
    /// </summary>
    public struct LoginErrorDefinitions
    {
        //Error Code
        public const int JTOKEN_ERROR = 40001;
        public const int JTOKEN_INVALID = 40002;
        //Refresh Token Error Code
        public const int JTOKEN_REFRESH_ERROR = 40003;
        public const int JTOKEN_REFRESH_INVALIDATE = 40004;
        public const int LOGIN_FAIL = -1;
        public const int ACCOUNT_NOT_EXISTS = -2;
        public const int PASSWORD_ERROR = -3;
        public const int TOKEN_INVALID = -4;
        public const int TOO_MANY_RETRIES = -5;
        public const int SERVER_MAINTENANCE = -6;
        public const int VERSION_LOWER = -7;
        public const int PARAM_ERROR = 10001;
        /// <summary>
        /// Kept far below the other negative codes so it cannot collide with -1 to -7.
        /// </summary>
        public const int SERVER_CUSTOM_ERROR = -99999;
    }

    /// <summary>
    /// Common_knockout covers all the other reasons at once, so code testing one exact reason does
    /// not match it.
    /// </summary>
    public enum KnockoutTypeEnum
    {
        Normal = 0,	// 正常退出 1.客户端退出，2.用户手动退出；用户手动退出会清空用户的所有信息
        ChangedPwd = 1,		// 修改密码
        UnBind = 2,			// 解绑(接收到472的PUSH退出)
        RefreshTokenFail = 3,	//refreshtoken失败退出
        ViolationsAccount = 4,				 //	违规账户退出
        DeleteAccount = 5,		//	帐户删除退出
        Common_knockout = 6	//	客户端常规退出, 包括修改密码/解绑/刷新失败/帐户被注销/违规帐户/退出/禁止tcc(苹果暗线)
    }

    public enum ControlStatusEnum
    {
        Fail = 0,
        Success = 1,
        Finish = 2,
        Stop = 3
    }

    /// <summary>
    /// Values are explicit from 0 to 23 with no gaps; new states should take the next free number.
    /// </summary>
    public enum DisplayStatusEnum
    {
        None = 0,
        FirstLoad = 1,
        SelectDevice = 2,
        NoRecord = 3,
        Loading = 4,
        DisplayRecord = 5,
        LoadFail = 6,
        RepeatLoad = 7,//repeat click
        UpdateDevice = 8,
        SelectRecord = 9,	//record selected
        Authorized = 10,	//if the user is verified for correspond device
        Initial = 11,//the first load
        NewMessage = 12, //new message updated.
        QueryNoRecord = 13,
        SystemNoRecord = 14,
        FriendNoVerify = 15,    //user haven't verified when select item in the friend device list
        NoExistsDevice = 16,
        Search = 17,//search none user
        QueryDisplay = 18, //display record view
        QueryLoading = 19, //loading record
        NoPermission = 20,  //被禁止访问， 错误码： -6000001
        IsiOSDevice = 21,   //如果是 iOS 设备， 禁用右键操作。 防止 apn 包名为 com.garrovik.remote
        Sharing = 22,
        NotRemoteAccess = 23
    }

    public enum FunctionSucceed
    {
        None = 0,
        Succeed,
        Failure
    }

    public enum FileShowModeEnum
    {
        ListView,
        ColumnView,
        IconView
    }

    /// <summary>
    /// Values start at 1, so 0 is not a valid touch field.
    /// </summary>
    public enum TouchMsgType
    {
        TouchKind = 1,
        TouchId = 2,
        TouchX = 3,
        TouchY = 4,
        TouchKeepCs = 5,
        TouchPressure = 6,
    }

    public enum TouchEventType
    {
        Press = 1,   //down
        Update = 2,
        Release = 3,// up
    }

    public enum ContentType
    {
        ApplicationSmil,
        AudioAmr,
        ImageJpeg,
        ImagePng,
        TextPlain,
        TextHtml,
        Video3gpp,
    }

    /// <summary>
    /// Only the first member is given a value; the rest count up from 1, so the order is part of
    /// the contract.
    /// </summary>
    public enum CursorType : int
    {
        kCurrentSystemCursor=1,		// dynamically retrieve current system cursor
        kArrowCursor,				// * Normal cursor *
        kIBeamCursor,				// * For indicating selections *
        kOperationNotAllowedCursor,
        kCopyCursor,
        kClosedHandCursor,
        kOpenHandCursor,
        kPointingHandCursor,
        kResizeLeftCursor,
        kResizeRightCursor,
        kResizeLeftRightCursor,
        kCrosshairCursor,
        kResizeUpCursor,
        kResizeDownCursor,
        kResizeUpDownCursor,
        kContextualMenuCursor,
        kDisappearingItemCursor,
        kVerticalIBeamCursor,
    }

    public enum MenubarTabItemEnum
    {
        Transfer,
        Notification
    }

    public enum TaskTypeEnum
    {
        None = 0,
        File,
        Text,
        Directory,
        Audio,
        Tip
    }

    public enum DrawControlTypeEnum
    {
        Image = 0,
        Text = 1,
        Button = 2,
        ProgressIndicator = 3,
        Gif = 4
    }

    public enum DBInfoKey
    {
        key_Version = 0,//database version
        key_isShowGuidForm = 1,
        key_WeatherCityName = 2,
        key_iTunesDllOffset = 3,
        key_iTunesGuidOffset = 4
    }

    /// <summary>
    /// Flag values meant to be combined with |, for example Top_Left | Bottom_Right gives 0x09.
    /// </summary>
    public enum DrawCorner_Enum
    {
        None = 0x00,

        Top_Left = 0x01,
        Top_Right = 0x02,
        Bottom_Left = 0x04,
        Bottom_Right = 0x08
    }

    /// <summary>
    /// All is the OR of the four sides, 0x01 | 0x02 | 0x04 | 0x08 = 0x0F.
    /// </summary>
    public enum DrawLineBorder_Enum
    {
        None = 0x00,
        Top = 0x01,
        Left = 0x02,
        Right = 0x04,
        Bottom = 0x08,
        All = 0x0F
    }

    /// <summary>
    /// Members after Call count up from 1, so Cancel is 2 and Timeout is 6.
    /// </summary>
    public enum VoipStateEnum
    {
        Fail = -1,
        None = 0,
        Call = 1,
        Cancel,
        Accept,
        Refuse,
        Finish,
        Timeout
    }

    /// <summary>
    /// Several names share a value (none, close and refuse are all 0; open and accept are 1), so
    /// converting a value back to a name gives only one of them.
    /// </summary>
    public enum ResponseCodeEnum
    {
        none = 0,
        permissionDenied = -1,
        noneMicrophone = -2,
        close = 0,//关闭当前连接,转回来电
        open = 1,
        refuse = 0,
        accept = 1,
        occupied = 2,//忙线;
        timedout = 3,//超时;
        localOnly = 4,//对端只允许本地通话;
        maxConcurrent = 5,//超出最大并发;
        closeWindow = 6,//information_close_alert
        login = 7,//login
        getTrial = 8,
        upgrade = 9
    }

    /// <summary>
    /// Two groups of codes: the underscored members 1 to 6 and Unknow -1 come from initialization,
    /// while 7 to 19 are later stages; CantConnect and ServiceStateNotCorrect exist in both groups
    /// with different values.
    /// </summary>
    public enum VDSResultEnum
    {
        //The internal result which come from stage of initlialization
        Unknow = -1,
        None = 0, //Ok
        _VersionNotSupport = 1, //当前手机不支持
        _StillAsk = 2, //   断开连接的请求依然有响应.
        _CanNotConnect = 3,   //  无法建立原始 TCP 连接
        _Exception = 4, //  address is null
        _ServiceStateNotCorrect = 5, //service 未准备好
        _UseByOtherClient = 6, //被其他客户端占用
        InitVDS = 7,//连接VDS
        StartVDS = 8,//启动VDS
        AuthVDS = 9,//VDS授权
        StopVDS = 10,
        RecvImage = 11,
        AuthTimeout = 12,
        CantRecvImage = 13,
        InitVDSFail = 14,
        Denied = 15,//当前无权限操作【例如：未登陆】
        WebsocketConnectFailed = 16,
        CantConnect = 17,
        ServiceStateNotCorrect = 18,
        NoRemoteAccess = 19//当前无授权权限
    };

    public enum SortMode
    {
        FirstName,
        LastName,
        Identifier
    }

    public enum TCC_AccessGrantedEnum
    {
        None = 0, //do not know
        Unauthorized, //not authorized
        Authorizing,//Authorized, but not granted
        Allowed,    //Allowed
        Not_Allowed //Authorized yet not allowed
    }

    public enum MouseEventTypeEnum
    {
        MouseDown = 0,
        MouseUp,
        MouseMove,
        MouseExited
    }

    /// <summary>
    /// The hundreds digit groups the keys by kind and the last digit by platform; the values are
    /// written out, so their order in the enum carries no meaning.
    /// </summary>
    public enum PushKeyEnum
    {
        P_Android = 100,
        P_WindowAndMac = 200,
        P_iOS = 400,
        
        E_Android = 801,
        E_iOS = 802,
        E_WindowAndMac = 803,
        
        RS_Android = 601,
        RS_iOS = 602,

        Cast_WindowAndMac = 713,
        Cast_Android = 711,
        Cast_iOS = 712
    }

    /// <summary>
    /// Show is 0 and Hide is 1, so the default value of a new variable is Show.
    /// </summary>
    public enum TableRowMouseHoverEnum
    {
        Hide = 1,
        Show = 0,
        MustShow = 2,
        MustHide = 3
    }

    public enum MediaTypeEnum
    {
        Image = 0,//picture
        Video = 1
    }

    public enum ItemType
    {
        Main = 0,
        Address = 1,
        IM = 2,// [ 'icq', 'aim', 'jabber', 'msn', 'yahoo', 'skype', 'qq', 'google', 'twitter', 'googleplus', 'facebook', 'other' ]   
        Email = 3,
        PhoneNumber = 4,
        URL = 5,
        Birthday = 6,
        Date = 7,
        Note = 8,
        Related = 9,
        None = 10
    }

    public enum IMType
    {
        AIM = 0,
        GoogleTalk,
        Yahoo,
        MSN,
        ICQ,
        Jabber,
        Skype,
        QQ,
        Facebook,
        GaduGadu,
        NetMeeting,
        Custom
    }

    public enum LabelType
    {
        Anniversary = 0,
        Birthday = 1,
        Mobile = 2,
        iPhone = 3,// [ 'iPhone' ]
        HomePage = 4,// [ 'HomePage' ]
        Home = 5,// [ 'Home' ]
        Work = 6,
        Main = 7,
        HomeFax = 8,
        WorkFax = 9,
        Pager = 10,
        Other = 11,
        Custom = 12,
        Note = 13,
        None = 14,

        //Http://tools.ietf.org/html/rfc4770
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
        REFERRED_BY = 27,// Referred by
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
        PROFILE = 42,
    }

    public enum Operation
    {
        DELETE,
        INSERT,
        EQUAL
    }

    /// <summary>
    /// From Failed onwards the values are implicit and continue from 2, so Failed is 3 and Playing
    /// is 13.
    /// </summary>
    public enum TaskStatusEnum
    {
        Wait= 0,//be waiting
        Start = 1,
        Completed = 2,
        Failed,
        Deleted,
        Cancel,
        Connecting,
        SocketFailed,
        LengthLimit,
        Refused,
        CancelledByOther,
        NotPermissions,
        NotRemoteAccess,
        Playing
    }

    public enum ImageQualityEnum
    {
        p480,
        p720,
        p1080,
        Default,
    }

    public enum ImagePresetEnum
    {
        PresetHigh,
        PresetMedium,
        PresetLow
    }

    /// <summary>
    /// Codes are negative from -1340000, with a few in the -1341000 and -1342000 blocks; Success is
    /// the only positive value.
    /// </summary>
    public enum LinkDeviceStateEnum
    {
    // 连接成功
        Success = 1,
    //未知错误，一般不太可能出现
        Unknow = -1340000,
    //  连接数据通道失败, 错误码： -1340001
        ConnectToDataAddressFailed = -1340001,
    //  数据通道PING无异常，但是ID不匹配，可能是其他设备。 错误码： -1340002
        NotMatch = -1340002,
    //  服务器链接未登陆，请重试。 错误码： -1340003
        NotCheckLogin = -1340003,
    //  设备已被其他用户使用。 错误码是： -1340004
        UseByOther = -1340004,
    //  未获得数据通道, 错误码： -1341000
        NotDataAddress = -1341000,
    //  解析数据通道返回数据失败, 错误码： -1340006
        ParseDataAddressFailed = -1340006,
    //  重定向数据通道失败， 错误码： -1342000
        BitDataAddressFail = -1342000,
    //  使用者拒绝授权， 错误码： -1340008
        UseRejectAuth = -1340008,
    //  不在同网络，本地 Ping 成功， 错误码： -1340009
        PingLanSucc = -1340009,
    //  未知异常, 一般不太可能出现, 错误码： -1340010
        Exception = -1340010,
    //  连接超时． 错误码： -1340011
        ConnectTakeup = -1340011,
        ConnectTimeout = -1340012
    }

    public enum MouseTypeEnum
    {
        LeftMouse,
        RightMouse
    }

    /// <summary>
    /// Explicit values break the sequence: FK_0 to FK_3 are 907 to 909, FK_4 restarts at 11 so FK_9
    /// is 16, and VoiceVolumn_Up is 24 so LockScreen is 26.
    /// </summary>
    public enum MouseFunctionKey
    {
        Left = 0,
        Right,
        Up,
        Down,
        Home,
        End,
        Menu,
        Esc,
        Enter,
        Homepage,
        TaskList,
        Tab,
        ChangeLine,
        Delete,
        FK_0 = 907,
        FK_1 = 908,
        /// <summary>
        /// No FK_2 exists, so FK_3 takes the value 909 that would follow FK_1.
        /// </summary>
        FK_3 = 909,
        FK_4 = 11,
        FK_5,
        FK_6,
        FK_7,
        FK_8,
        FK_9,
        VoiceVolumn_Up = 24,
        VoiceVolumn_Down,
        LockScreen
    }

    /// <summary>
    /// Members are listed with explicit values rather than in sequence; Home and Homepage are both
    /// 3, so converting 3 back to a name gives only one of them.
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
        FK_5,
        FK_6,
        FK_7,
        FK_8,
        FK_9,
        VoiceVolumn_Up = 24,
        VoiceVolumn_Down,
        LockScreen
    }

    /// <summary>
    /// Negative codes are grouped by million ranges per subsystem; None and RecvImage are the only
    /// non-negative values.
    /// </summary>
    public enum MCSErrorEnum
    {
        None = 0,
        RecvImage = 1,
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

    /// <summary>
    /// Default is 0 and the sizes follow from 1; None at -1 lies outside the list of sizes.
    /// </summary>
    public enum VirtualDisplayScreenResolutionEnum
    {
        None = -1,
        Default= 0,
        Size_1920x1200,
        Size_1920x1080,
        Size_2048x1080,
        Size_2048x1536,
    }

    public enum PerformActionEnum
    {
        Back = 1,//back
        Home = 2,//home
        TaskList  =3,//task list
        Volumn_Down=4,//volunm down
        Volumn_Up=5,//volunm up
        Restart=6,//restart
        ScrollDown=7,//scroll down
        ScrollUp=8,//scroll up
        DeblockingScreen=9,
        LockScreen=10
    }

    public enum VncServerRunState
    {
        Unknown=0,
        Run=1,
        Stop=2
    }

    public enum GestureTypeEnum
    {
        Click   = 1,   // 点击
        LongClick=  2, // 长按
        LeftScroll  = 3, // 左滑
        RightScroll = 4, // 右滑
        UpScroll = 5, // 上滑
        DownScroll = 6, // 下滑
        DeblockingScreen=  9
    }

    public enum SwipeGesture
    {
        ScrollScreenDown = 1,
        ScrollScreenUp = 2
    }

    public enum ExecuteResultEnum
    {
        Unknow = -1,
        None = 0,//Action hasn't executed
        Ok
    }

    public enum OpenAudioPlayStatusEnum
    {
        None = 0,
        Opening,
        Opened
    }

    public enum SMSTypeEnum
    {
        Inbox = 1,
        Sent = 2,
        Draft = 3,
        OutBox = 4,
        Failed = 5,
        Queued = 6
    }

    public enum TaskFileTypeEnum
    {
        None = -1,
        File,
        Picture,
        Audio
    }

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
        Allows = 4
    }

    public enum WebMenuItemTag
    {
        Copy,
        SearchInSpotlight,
        SearchWeb,
        LookUpInDictionary,
        CopyImageToClipboard,
        CopyLinkToClipboard
    }

    public enum ViewKeyEnum
    {
        None = 0,
        CallRecord = 1,
        FileTrans = 2,
        SMSRecord = 3,
        Contact = 4
    }

    /// <summary>
    /// None and Fail share 0, so a status that was never set cannot be told apart from a failure.
    /// </summary>
    public enum StreamingLogStatusEnum//streaming online status
    {
        None = 0,
        Fail = 0,//流服务器连接认证失败
        Ok = 1,//开启流
        Finish = 2,//正常结束
        Interrupt = 3,//流中断,异常结束,包含安卓没有授权的情况
    }
    public enum PayTypeEnum
    {
        Normal = 0,//general（more to choose from the three）,1.Normal 普通模式(server字段为 不为 0)，2.Cycle 周期服务模式(一次性,server为 “0”) ,3.Free 免费(server为“2”))
        Cycle = 1//periodic/regular，Cannot be canceled in the course, waiting for maturity, service is not available
    }

    /// <summary>
    /// None and Fail share 0, like in StreamingLogStatusEnum.
    /// </summary>
    public enum UseLogStatusEnum
    {
        None = 0,
        Fail = 0,
        Success = 1,
        Refused =2,
        BeControlledDisconnected =3,
        ControlDisconnected =4,
        AbnormalDisconnected = 5,
        ConditionNotMet = 6,
        DeviceIsRemote=7,
        MaxConcurrent = 8,
        UserNetworkFail = 9,
        UserCancel = 10,
        Offline = 11,
    }

    // 横排,竖排.......
    public enum RotationOrietation : int
    {
        Left,
        Right,
        Middle
    }

    /// <summary>
    /// Each value has two names that give the same transform, for example a 180 degree rotation
    /// with an XY flip equals no change, so both are 0.
    /// </summary>
    public enum RotateFlipTypeEnum : int
    {
        RotateNoneFlipNone = 0,
        Rotate180FlipXY = 0,    //横转横
        Rotate90FlipNone = 1,
        Rotate270FlipXY = 1,    //竖转横
        Rotate180FlipNone = 2,
        RotateNoneFlipXY = 2,   //横转横
        Rotate270FlipNone = 3, 
        Rotate90FlipXY = 3,     //竖转横
        RotateNoneFlipX = 4,
        Rotate180FlipY = 4,     //横转横
        Rotate90FlipX = 5,      //横转竖
        Rotate270FlipY = 5,     //横转竖
        Rotate180FlipX = 6,     //横转横
        RotateNoneFlipY = 6,    //横转竖
        Rotate270FlipX = 7,     //横转竖
        Rotate90FlipY = 7       //横转竖
    }

    public enum PushTypeEnum
    {
        None = 0,
        GCM = 1,
        Apns = 2
    }

    public enum WebKitLoadStateEnum
    {
        None = 0,
        Loading,
        LoadFail,
        LoadSuccess
    }

    public enum NetWorkType
    {
        NONE,
        LAN,
        WAN
    }

    public enum NearbyShowEnum
    {
        Unknow = -1,
        Normal = 0,
        Nearby = 1
    }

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

    public enum IceConnectionState
    {
        kIceConnectionNew                       = 0,
        kIceConnectionChecking                  = 1,
        kIceConnectionConnected                 = 2,
        kIceConnectionCompleted                 = 3,
        kIceConnectionFailed                    = 4,
        kIceConnectionDisconnected              = 5,
        kIceConnectionClosed                    = 6,
        kIceConnectionMax                       = 7,
    };

    /// <summary>
    /// Values run from -1 to 9 without explicit numbers; NetWorkDisconnection is pinned to 11,
    /// leaving 10 unused.
    /// </summary>
    public enum GetDataFromPhoneResultEnum
    {
        Unknow = -1,
        Ok,//请求操作成功
        LinkDeviceFail,//该设备连接失败，请稍后重试
        DataFlowInsufficient,//您今天的远程控制时长已用尽
        Offline,//设备已离线
        Timeout,//操作超时，请稍后重试
        TokenError,//操作失败，token错误
        PingError,//链接设备版本低，不支持该操作
        NoPermission,//您没有权限连接该在线设备
        NotRemoteAccess,//设备没有授权远程控制权限
        DataIsEmpty, // 数据为空
        NetWorkDisconnection = 11,
    }

    /// <summary>
    /// Same values as GetDataFromPhoneResultEnum up to 11, plus ConvertFail at 200; keep the two
    /// aligned if values are mapped between them.
    /// </summary>
    public enum GetCalllogResultEnum
    {
        Unknow = -1,
        Ok,//请求操作成功
        LinkDeviceFail,//该设备连接失败，请稍后重试
        DataFlowInsufficient,//您今天的远程控制时长已用尽
        Offline,//设备已离线
        Timeout,//操作超时，请稍后重试
        TokenError,//操作失败，token错误
        PingError,//链接设备版本低，不支持该操作
        NoPermission,//您没有权限连接该在线设备
        NoRemoteAccess,
        DataIsEmpty,
        NetWorkDisconnection = 11,
        ConvertFail = 200
    }

    /// <summary>
    /// NeedUpgrade is -1 so that 0 still means not installed.
    /// </summary>
    public enum InstallPluginType
    {
        NotInstall = 0,//未安装
        NeedUpgrade = -1,//需要更新
        Normal = 1 //正常
    }

    /// <summary>
    /// Flags meant to be combined, for example FirstCharacterOnly | UnknowChineseToQuestion gives
    /// 0x03.
    /// </summary>
    public enum PinYinOptions
    {
        Default = 0x00,
        FirstCharacterOnly = 0x01, //只输出字符串的汉字首字母，其他非汉字则按原样输出。
        UnknowChineseToQuestion = 0x02,//当碰到不认识的汉字时用 “?” 代替。
        KeepExceptAsciiChar = 0x04//字符串求汉字拼音首字母或拼音缩写，非汉字字符原样输出；
    }

    public enum RemoteSupportStreamStatus
    {
        ConnectFail = 0,
        Connected,
        Connecting,
        CancelConnect
    }

    public enum DisplayStateEnum
    {
        None = -1,// reset default setting
        Owner,// control-by-owner
        Follow// follow-others
    }

    public enum TaskVerifyType
    {
        Default = 0,
        RequestVerify = 1,//Authorization request
        Allows = 2,
        Refuse = 3,
        NoNeedVerify = 4,
        Cancelled = 5,
        NearbyRetry = 6,
    }

    /// <summary>
    /// Paths are relative and start with "..", so they resolve against a base directory, not an
    /// absolute location.
    /// </summary>
    public struct ResourcesFileKey
    {
        public const string Streaming_Lib_Path = @"../Resources/Frameworks/libstreaming.dylib";

        public const string Adb_Path = @"../Resources/Script/adb";

        public const string Garrovik_Path = @"../Resources/Script/garrovik";

        public const string GetPort_Path = @"../Resources/Script/getport";

        public const string GetSerials_Path = @"../Resources/Script/getSerials.sh";

        public const string Killadb_Path = @"../Resources/Script/killadb.sh";

        public const string KillAirMirror_Path = @"../Resources/Script/killAirMirror.sh";

        public const string KillStreamMirror_Path = @"../Resources/Script/killStreamingMirror.sh";

        public const string StartAirMirror_Path = @"../Resources/Script/startAirMirror.sh";

        public const string Message_Path = @"../Resources/Sound/Message.wav";

        public const string Ffmpeg_Path =@"../Resources/Frameworks/ffmpeg";

        public const string DetectUSBDevices_Path =@"../Resources/Frameworks/DetectUSBDevices";

        public const string VirtualDisplay_Path = @"../Resources/Frameworks/VirtualDisplay";
    }

    /// <summary>
    /// Integer state codes that are kept apart from TaskStatusEnum; the two numberings do not
    /// match.
    /// </summary>
    public struct TaskStateKey
    {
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
        
        public const int StatePlay=12;//play
        public const int UnreadStatus=13;//行未读状态

        /// <summary>
        /// These are strings, not integers, and are compared as text.
        /// </summary>
        public const string TransferFrom = "3";
        public const string TransferSelf = "1";
    }

    public enum EventTypeEnum
    {
        DidChange = 0,
        KeyDown = 1,
        MouseDown = 2,
        None = 3,
        EndEditing = 4,
        KeyUp=5
    }

    public enum TaskType
    {
        Unknow = -1,
        File = 0,         //  upload file
        FolderStart = 1,  //  create dir 
        FolderTransfer = 2, //  更新文件夹内的文件
        FolderEnd = 3,  //  转文件结束
        Text = 4,       //  send text
        Verify = 5,     //  verify
        Batch = 6,      //  checksum
        Event = 7       // 
    }

    public enum SelectType
    {
        Skip = 0, //跳过
        CreateNew, //创建新的
        Cover,    //覆盖
        Merge,     //合并
        Cancel,     //取消
        None    //什么都没有
    }

    public struct ResourceStringKey
    {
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
}

namespace SeldeVia
{
    /// <summary>
    /// Negative codes below -1000 and small values from -3 to 6 are one group, codes from 20001 are
    /// another; network_fail is 0, so an unset value reads as a network failure.
    /// </summary>
    public enum AirConnectError
    {
        phoneVerifyUnknow  =  -30002,//"手机端忽略此错误"
        userNetworkFail = -1005,//"发起方操作 网络不稳定"
        userCancel = -1004,//"被控方操作 已取消"
        live_timeout = -1003,//"直播超时时间、请求流超时时间，都算这个错误码；"
        maxConcurrent = -1002, //"正在连接另一台主控端"
        refuse = -1001, //"拒绝接受此次直播请求"
        localOnly   =	-1000, //"拒绝接受远程控制，只能当前网域内才能控制"
        connectcode_error = -3,//"连接码不对"
        params_error = -2,//[GarroVik忙，请稍后重试][房间不存在]
        offline = -1, //"此设备离线 "
        network_fail = 0, //网络不稳定
        fail = 1, //前置链接失败
        reject = 2, //被控端拒绝连接
        takeup = 3, //被控端忙碌中
        timeout = 4,
        usbPlayFailed = 5,  //linux vdisplay
        cameraAccessFailed = 6, //拉取摄像头数据失败
        unknow = 20001, //服务器返回
        tokenIdInvalid = 20002, //用户无效
        createRoomFail = 20004  //[您今天已经被控够本小时了]
    }

    /// <summary>
    /// The tens digit of the values from 51 upward encodes the role (5x remote support, 6x cast),
    /// and the units digit follows the base platform order except for Web_Cast.
    /// </summary>
    public enum AirDeviceType
    {
        Unknow=0,
        Android = 1,
        Windows = 2,
        Mac = 3,
        Web = 4,
        iOS = 5,
        Friend=6,

        AndDroid_RemoteSupport = 51,
        iOS_RemoteSupport = 52,
        Win_RemoteSupport = 53,
        Mac_RemoteSupport = 54,

        Android_Cast = 61,
        iOS_Cast = 62,
        Win_Cast = 63,
        Mac_Cast = 64,
        Web_Cast = 65
    }

    /// <summary>
    /// Default is 100 rather than 0, so an unset field (0) matches no named status.
    /// </summary>
    public enum AirDeviceStatus
    {
        Default = 100, //unknow or invalid AirDeviceStatus
        Lan = 1,
        Wan = 2,
        OffLine = 3,
    }

    public enum AirFeatureTypeEnum
    {
        AirMirror = 24,
        Camera = 25,
        VirtualDisplay = 26
    }
}
