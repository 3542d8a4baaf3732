/*
 * Message kinds, of which only Unknown = 0 and None = 1 have explicit values. Every later member
 * takes the previous value plus one, so UserLoginStart is 2, UserLoginSuccess is 6 and
 * CheckAllDeviceStatus is 19. Inserting, removing or reordering any member after None shifts the
 * number of every member below it. That changes the meaning of any value already stored or sent as
 * an integer, so new members go at the end.
 */
#pragma warning disable 1591
namespace GarroVik
{
    public enum AirMsgType
    {
        /// <summary>
        /// Because Unknown is 0, it is also the value of an AirMsgType field that was never set.
        /// </summary>
        Unknown = 0,
        None = 1,

        /// <summary>
        /// First implicit member, so its value is None + 1 = 2.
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
        /// Device and account messages start here at 19, after the seventeen login entries numbered
        /// 2 to 18.
        /// </summary>
        CheckAllDeviceStatus,
        DeviceGetSocketAddressFaild,
        ResetNotifyWindowLocation,
        DeviceCanNotAnalysisData,
        DeviceAuthSuccess,
        DeviceChanged,
        AddDevice,
        RemoveDevice,
        RefreshDevices,
        Unbind,
        Knockout,
        KnockoutByJToken,
        DeleteAccount,
        ViolationsAccount,
        PwdChange,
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
        ImeChange,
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
        VDSInit,
        CameraDestroyed,
        CameraFlashOff,
        CameraFlashOn,
        CameraFlashFail,
        CameraSwitched,
        CameraResume,
        CameraPasuse,
        AudioPlayState,
        ChangedQuality,
        ChangedStreamMode,
        StartHomePageWatch,
        StopHomePageWatch,
        IpaddressChanged,
        AfterGetAirConfig,
        NoRemoteAccess,
        GetQrCodeFail,
        RefreshQrCodeFail,


        /// <summary>
        /// Rtc-prefixed kinds, together with RSHeartbeartDelay, form the next group; their numbers
        /// depend on every member declared above them.
        /// </summary>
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
        RtcGetFirstStatsReport,

        /// <summary>
        /// The screen-sharing, voice, display and IME kinds that follow keep counting on from the
        /// Rtc group without a gap.
        /// </summary>
        SendScreenReady,
        StartScreensharing,
        PauseScreensharing,
        CloseScreenshot,
        ResumeScreensharing,
        StartupPluginFail,

        VoipState,
        RemoteSupportConnect,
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
        ClickStatusView,
        AddonStatus,
        AddonError,
        ImeMessage,
        ImeStatus,
        ImeReady,
        ImeSelected,
        AirPlayStatus,

        UsbCreateiOSFail,
        PasswordProtected,
        TrustComputer,

        CameraAccessPermissionDenied,

        ShareDesktopSetConfig,
        ShareDesktopConnectStatus,
        ShareDesktop_Start,
        ShareDesktop_Fail,
        ShareDesktop_Stop,
        ShareDesktopResponseStatus,
        SourceLogout,

        OnScreenCapture,
        ScreenCaptureTimeChanged,
        StartScreenCapture,

        LiveTimeRunOut,
        LiveRemainTime,
        LiveStopCommunication,
        LiveViewerChanged,
        LiveTimeChanged,
        LiveJoinViewer,
        LiveLeaveViewer,


        /// <summary>
        /// Last member; C# allows the trailing comma, so the next member can be added on a new
        /// line.
        /// </summary>
        AlreadyPhoneVerify,
    }
}
