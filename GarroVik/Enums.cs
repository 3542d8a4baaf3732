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


    public enum DisplayStateEnum
    {
        None = -1,// reset default setting
        Owner,// control-by-owner
        Follow// follow-others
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
        Web_Cast = 65,
        AndroidUsb,
        MagicCodeDevice,
        Phone,
        iPad,
        // Other names the app gives the same device types.
        Apple = iOS,
        iPhone = iOS,
        MacOS = Mac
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
        Connected,
        Created,
        DeviceNameChanged,
        DeviceOff,
        DeviceOhter,
        Linked,
        NoramalNAT,
        Online,
        Relinking,
        Unlinked,
        WithDesktopSharing,
        // Other names the app sets or reads the same statuses by (the device pipe opens to a
        // LAN or a remote device).
        None = Default,
        LAN = Lan,
        Status_LAN = Lan,
        MyNetwork = Lan,
        WAN = Wan,
        Status_WAN = Wan,
        Remote = Wan,
        DeviceOn = Wan,
        Offline = OffLine,
    }

    public enum AirFeatureTypeEnum
    {
        AirMirror = 24,
        Camera = 25,
        VirtualDisplay = 26,
        AirControl,
        Backup_AndroidDirect,
        Image,
        LAN,
        RemoteSupport,
        ScreenMirroringBufferRGB,
        Share,
        pcCast,
        // The display modes the mirror sets, under the names its frames report them by.
        CameraScreen = Camera,
        VirtualDisplayScreen = VirtualDisplay
    }
}
