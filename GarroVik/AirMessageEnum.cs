/*
 * Declares two int-backed enums. After its first two members, AirMsgType numbers its message kinds
 * by position alone, so inserting, removing or moving any member renumbers every member after it.
 * AirPayFromType instead pins sparse explicit numbers, leaving gaps that belong to no member.
 */
namespace GarroVik
{
    public enum AirMsgType
    {
        /// <summary>
        /// Unknown is 0, so default(AirMsgType) and an unset field read as Unknown, not None.
        /// </summary>
        Unknown = 0,
        None = 1,
        /// <summary>
        /// First implicit value: UserLoginStart is 2, UserLoginFailed is 3, and
        /// UserLoginNetworkInvalid is 18.
        /// </summary>
        UserLoginStart,
        UserLoginFailed,
        UserLoginCanNotAnalysisData,
        UserLoginReturnErrorCode,
        UserLoginSuccess,
        UserLoginAccountDoesnotExist,
        UserLoginPasswordIsNotCorrect,
        UserLoginTokenInvalid,
        UserLoginFailedCountNimiety,
        UserLoginMaintenance,
        UserAccountDoesNotMatch,
        UserLoginVersionIsLow,
        RefreshUserInfo,
        RefreshUserInfoFromLogin,
        DataFlowRefresh,
        UnsupportTwoStepAuth,
        UserLoginNetworkInvalid,

        /// <summary>
        /// Blank lines and section comments don't restart the count, so CheckAllDeviceStatus
        /// continues at 19.
        /// </summary>
        CheckAllDeviceStatus,
        DeviceGetSocketAddressFaild,
        ResetNotifyWindowLocation,
        DeviceCanNotAnalysisData,
        DeviceAuthSuccess,
        DeviceChanged,
        AddDevice,
        RemoveDevice,
        RemoveCastDevice,
        RefreshDevices,
        WillEnterFullScreen,
        WillExitFullScreen,
        DisplayInFullScreen,
        Unbind,
        /// <summary>
        /// Shares its name with AirErrorCode.Knockout but not its value, so casting the number from
        /// one enum to the other does not give the member with the same name.
        /// </summary>
        Knockout,
        SwitchAccount,
        ChangedLanguageAndAutoLogin,
        ChangedLanguageNoLogin,
        Logout,
        SocketDisconnect,
        SocketNotify,
        SocketBatchTask,
        SocketBatchAllows,
        WebSocketListenSuccess,
        WebSocketReListenSuccess,
        WebSocketListenFail,
        WebSocketClose,
        WebSocketListenUrlIsNull,
        DeviceStatusChange,
        UserImage,
        NotificationNotSupport,
        TipCountChange,
        TipCountOfSystemChanged,
        NotifyIsRead,
        SocketNotifyClose,
        DeviceNameChanged,

        NetworkDisconnected,
        NetworkConnected,
        DataFlowInsufficient,
        NewAlert,
        ShowAlert,
        PushReconnecting,

        //ime
        ImeChange,
        /// <summary>
        /// Section comments only group members by topic; ImeChange just above takes the next number
        /// after PushReconnecting, and this member the one after that.
        /// </summary>
        ImeForegroundProcessChange,

        IsSocketError,
        DevicePipeBreak,
        DevicePipeOpenFail,
        DevicePipeClose,
        DevicePipeConnected,
        DevicePipeConnecting,
        DevicePipeAutoReconnectFailed,
        DevicePowerSavingMode,
        DeviceOffLine,

        //vds
        VDSInit,

        //camera
        CameraDestroyed,
        CameraFlashOff,
        CameraFlashOn,
        CameraFlashFail,
        CameraSwitched,

        CameraResume,
        CameraPasuse,

        //audio
        AudioPlayState,

        //quality
        ChangedQuality,
        ChangedStreamMode,

        //hardware stats
        StartHomePageWatch,
        StopHomePageWatch,

        IpaddressChanged,

        AfterGetAirConfig,

        NoRemoteAccess,

        GetQrCodeFail,
        RefreshQrCodeFail,
        GetQrCodeSuccess,

        RecvFirstImage,

        RtcNotRoot,
        RtcInvalidMqtt,
        RtcIceConnectFail,
        RtcDisconnected,
        RtcDisconnectedByNetwork,
        RtcIceDisconnected,
        RtcCantRecvImage,
        RtcGetConfigFail,
        RtcSetConfigFail,
        RtcIceConnected,
        RtcUserDisconnected,
        RtcUserCancelConnect,
        RSHeartbeartDelay,
        RtcRetryConnect,
        RtcNetworkFail,
        RtcConnectFail,
        RtcUseByOtherClient,
        RtcRootFail,
        RtcRootNotAllow,
        RtcRootBreak,
        RtcGetStatsReport,

        SendScreenReady,

        StartScreensharing,
        PauseScreensharing,
        CloseScreenshot,
        ResumeScreensharing,
        StartupPluginFail,

        //voip
        VoipState,
        RemoteSupportConnect,
        DeviceIsRemote,
        SetSpeaker,
        SetSpeakerEnableStatus,
        SetSpeakerDisableStatus,
        SetMicrophone,
        SetMicrophoneEnableStatus,
        SetMicrophoneDisableStatus,

        ChangeRotation,
        SetFitSize,
        ShowFullTools,

        UpdateScreenshot,

        ForceUpdate,

        //status view
        ClickStatusView,

        //add on
        AddonStatus,
        AddonError,

        //ime
        ImeMessage,
        ImeStatus,
        ImeReady,
        ImeSelected,

        //airplay
        AirPlayStatus,

        //Ua
        UsbCreateiOSFail,

        PasswordProtected,
        TrustComputer,

        //white board
        CameraAccessPermissionDenied,

        //Share desktop
        ShareDesktopSetConfig,
        ShareDesktopConnectStatus,
        ShareDesktop_Start, 
        ShareDesktop_Fail,
        ShareDesktop_Stop,
        ShareDesktopResponseStatus,

        SourceLogout,
        //capt ui
        OnScreenCapture,
        ScreenCaptureTimeChanged,
        StartScreenCapture,
        //team link
        LiveTimeRunOut,
        LiveRemainTime,
        LiveStopCommunication,
        LiveViewerChanged,
        LiveTimeChanged,
        LiveJoinViewer,
        LiveLeaveViewer, 

        //phone verify
        AlreadyPhoneVerify,
        ServicesError,
        BindPhone,

        //advertisement
        AddAdvertisement,
        /// <summary>
        /// These are the last two values, so adding new members after DisplayAdvertisement leaves
        /// every existing number unchanged.
        /// </summary>
        DisplayAdvertisement,

    }

    /// <summary>
    /// No member is 0, so default(AirPayFromType) holds 0, a value with no name, and Enum.IsDefined
    /// returns false for it.
    /// </summary>
    public enum AirPayFromType
    {
        /// <summary>
        /// RemoteUpgrade takes 916 by increment, and no member has a value from 917 to 924.
        /// </summary>
        GoVip = 915,
        RemoteUpgrade,
        /// <summary>
        /// UpgradeAirPlay follows at 926, and 927 is skipped before UpgradeControlForiOS.
        /// </summary>
        UpgradeControlForAndroid = 925,
        UpgradeAirPlay,
        /// <summary>
        /// Applytrial becomes 929 by increment.
        /// </summary>
        UpgradeControlForiOS = 928,
        Applytrial,
        /// <summary>
        /// 931 and 933 are set explicitly, leaving 930 and 932 unnamed; CastTeam then jumps to
        /// 4004.
        /// </summary>
        CastUsbPlayForAndroid = 931,
        CastUsbPlayForiOS = 933,
        CastTeam = 4004
    }
}
