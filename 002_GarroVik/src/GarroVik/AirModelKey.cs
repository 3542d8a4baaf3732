/*
 * Numbers UI and event keys in one int-backed enum. Each group starts at an explicit base
 * (64000000, 64010000, and so on up to 64990000), and each unnumbered member is one more than the
 * member before it. Inside the first group, explicit values open side ranges at 64000100,
 * 64000200, 64000300 and 64000400 and then jump back to the main sequence. A member's number
 * therefore depends on the nearest explicit value above it.
 */
namespace GarroVik
{
    public enum AirModelKey
    {
        /// <summary>
        /// Exception is -1 and None is 0, so default(AirModelKey) is None.
        /// </summary>
        Exception = -1,
        None = 0,
        //main window
        MainWindow = 64000000,
        /// <summary>
        /// UserCenter is 64000001, one past the MainWindow base, and ClickSpeakerMore reaches
        /// 64000007.
        /// </summary>
        UserCenter,
        GoSetting,
        AddWindow,
        GoVip,
        ShowQRCode,
        ClickSpeaker,
        ClickSpeakerMore,
        /// <summary>
        /// Opens a side range: ClickSpeakerMenu2 to ClickSpeakerMenu4 take 64000101 to 64000103.
        /// </summary>
        ClickSpeakerMenu1 = 64000100,
        ClickSpeakerMenu2,
        ClickSpeakerMenu3,
        ClickSpeakerMenu4,
        /// <summary>
        /// Returns to the main sequence right after ClickSpeakerMore (64000007), so
        /// ClickMicrophoneMore is 64000009.
        /// </summary>
        ClickMicrophone = 64000008,
        ClickMicrophoneMore,
        /// <summary>
        /// Follows the speaker-menu pattern: Menu1 to Menu4 are 64000200 to 64000203, and
        /// ClickTurnLeft then resumes the main sequence at 64000010.
        /// </summary>
        ClickMicrophoneMenu1 = 64000200,
        ClickMicrophoneMenu2,
        ClickMicrophoneMenu3,
        ClickMicrophoneMenu4,
        ClickTurnLeft = 64000010,
        ClickFullScreen,
        ClickHowto,
        ClickGarroVikCast,
        ClickRefreshQRCode1 = 64000014,
        ClickRefreshQRCode2,
        ClickPopupLogin,
        ClickPopupLogout,
        ClickPopupRenewal,
        ClickPopupUpgrade,
        ClickCancelCyclePay,
        ClickFullSpeaker,
        ClickFullSpeakerMore,
        ClickAccountManager,
        ClickGotoWebCast,
        ClickPopupUpgrad,
        /// <summary>
        /// These four take 64000300 to 64000303.
        /// </summary>
        ClickFullSpeakerMenu1 = 64000300,
        ClickFullSpeakerMenu2,
        ClickFullSpeakerMenu3,
        ClickFullSpeakerMenu4,
        ClickFullMicrophone = 64000023,
        ClickFullMicrophoneMore,
        /// <summary>
        /// These four take 64000400 to 64000403.
        /// </summary>
        ClickFullMicrophoneMenu1 = 64000400,
        ClickFullMicrophoneMenu2,
        ClickFullMicrophoneMenu3,
        ClickFullMicrophoneMenu4,
        ClickFullTurnLeft = 64000025,
        ClickFullFixSize,
        ClickExitFullScreen,
        ClickEscExitFullScreen,
        ClickCloseWindow,
        ClickExitChatCancel,
        ClickExitChatOk,
        /// <summary>
        /// ClickExitChatOk before this line is 64000031, so 64000032 continues without a gap;
        /// ClickControlVip ends this run at 64000039.
        /// </summary>
        ClickControl = 64000032,
        ClickBack,
        ClickHome,
        ClickRecent,
        ClickNotify,
        ClickControlCenter,
        ClickHelp,
        ClickControlVip,
        /// <summary>
        /// Likewise continues straight on from ClickControlVip at 64000039.
        /// </summary>
        ControlOSVerLower = 64000040,
        ControlAppVerLower,
        ControlAndroidVerLower,
        ControlFeatureLower,
        ClickNotShowAgain,
        ClickNextGuid,
        ClickAnchor,
        BlueToothConnectState,
        AddOnControlState,
        ClickAssist,
        ClickAirPlaySerivce,
        ClickDownArrow,
        ClickUpArrow,
        ClickFullControl,
        ClickFullBack,
        ClickFullHome,
        ClickFullRecent,
        ClickFullNotify,
        ClickFullControlCenter,
        ClickFullAssist,
        ClickFullDownArrow,
        ClickFullUpArrow,
        ClickBluetoothGuid,
        ClickAndroidControl,
        ClickAndroidFullControl,
        ClickLoginFromPopupWindow,
        ClickFullHelp,
        ClickSelectCastPlay,
        ClickSelectAirPlay,
        ClickSelectUsbPlay,
        ClickAndroidUsbPlayGuid,
        ClickUsbDevice,
        ClickMoreDevices,
        UsbAndroidEqualOrGreater5x,
        NoUsbPay,
        NotAllowUsbDebug,
        ClickAndroidScrOff,
        ClickFullAndroidScroff,
        ClickExitCastFreeReceive,
        ClickCancelCastFreeReceive,

        /// <summary>
        /// ClickCancelCastFreeReceive is 64000079, so this block of six (64000080 to 64000085)
        /// follows directly. Each later alert block of six also restates its first number:
        /// 64000086, 64000092 and 64000098.
        /// </summary>
        ShowAlertForWanAndNotLogin = 64000080,
        ShowAlertForWanAndFree,
        ClickTrialForWanAndNotLogin,
        ClickLoginlForWanAndNotLogin,
        ClickUpgradForWanAndFree,
        ClickTrialForWanAndLogin,

        ShowControlAlertForNotLogin = 64000086,
        ClickTrialForControlNotLogin,
        ClickTrialForControlLogin,
        ClickLoginForControlNotLogin,
        ShowControlAlertForFree,
        ClickUpgradForControl,

        ShowAirPlayAlertForNotLogin = 64000092,
        ClickTrialForAirPlayNotLogin,
        ClickLoginForAirPlayNotLogin,
        ShowAirPlayAlertForLogin,
        ClickTrialForAirPlayLogin,
        ClickUpgradForAirPlayLogin,

        ShowUsbPlayAlertForNotLogin = 64000098,
        ClickTrialForUsbPlayNotLogin,
        ClickLoginForUsbPlayNotLogin,
        ShowUsbPlayAlertForLogin,
        ClickTrialForUsbPlayLogin,
        ClickUpgradForUsbPlayLogin,

        /// <summary>
        /// Unnumbered, so it follows ClickUpgradForUsbPlayLogin (64000103) as 64000104; the run
        /// continues up to ClickSelecLivePlay at 64000110.
        /// </summary>
        ClickPopoverGetApplyTrial,
        ClickPopoverUserGetTrial,
        SelectedIME,
        AddOnError,

        ClickCastBrokenGuid,
        ClickShareDesktopWindow,

        ClickSelecLivePlay,

        //login window
        LoginWindow = 64010000,
        /// <summary>
        /// Each window group restarts counting from its own base: ClickLogin is 64010001 and
        /// EnterLogin is 64010005.
        /// </summary>
        ClickLogin,
        ClickAutoLogin,
        ClickForgetPwd,
        ClickNewUser,
        EnterLogin,

        //feedback
        Feedback = 64020000,
        /// <summary>
        /// FeedbackHelperUrl is 64020001 and FeedbackRetryTransfer is 64020013.
        /// </summary>
        FeedbackHelperUrl,
        FeedbackUploadPic,
        FeedbackUploadPicFail,
        FeedbackUploadLog,
        FeedbackSubmit,
        FeedbackClose,
        FeedbackContinue,
        FeedbackDeletePic,
        FeedbackSuccHelperUrl,
        FeedbackUploadLogFail,
        FeedbackOtherUrl,
        FeedbackComfirmUploadPic,
        FeedbackRetryTransfer,

        //setting
        Setting = 64030000,
        /// <summary>
        /// Twenty-one members follow the base, ending with SelectedTrustDevicesTab at 64030021.
        /// </summary>
        AutoStartup,
        TrustedDeviceList,
        HideDock,
        ChangeLanguage,
        ClickAutoStartAirPlay,
        ClickEditDeviceName,
        ClickSaveDeviceName,
        ClickCancelDeviceName,
        ClickMouseMode,
        ClickNormalMouseDirection,
        ClickAirPlayServerStatus,
        ClickAllowUsbAutoConnect,
        ClickAndroidFrames,
        ClickiOSImagePreset,
        ClickImageQualityAndroid,
        ClickiOSImageQuality,
        SelectedBaseTab,
        SelectedControlTab,
        SelectedAirPlayTab,
        SelectedUsbPlayTab,
        SelectedTrustDevicesTab,

        //popup notification
        PopupNotification = 64040000,
        /// <summary>
        /// Runs from CloseNotification at 64040001 through SendReplyStatus at 64040011.
        /// </summary>
        CloseNotification,
        GotoAirMirrorFromNotificatin,
        NotifyAction,
        NotifyDismissAction,
        NotifyBlockAction,
        ShowAlert,
        ShowNotification,
        ShowNotificationWithAction,
        CloseFriendVerify,
        SendReply,
        SendReplyStatus,

        //context menu
        ContextMenu = 64050000,
        Logout,
        ShowFeedBackFromMenu,
        CheckForUpdate,

        //guid window
        GuidWindow = 64060000,
        CloseGuidWindow,
        OpenAndroidUSBDebugGuid,

        //request window
        RequstWindow = 64070000,
        ClickAllowTrust,
        ClickRequstRefused,
        ClickRequstOk,
        ClickRequstGetApplyTrial,

        //Share desktop
        ShareDesktop = 64080000,
        /// <summary>
        /// ShareCondition is 64080001, and ClickToolbarAdvertisement ends this group at 64080015.
        /// </summary>
        ShareCondition,
        ClickClearShareCode,
        ClickShareHistory,
        ClickShareBack,
        ClickShareTry,
        ClickPauseShare,
        ClickResumeShare,
        ClickSwitchDesktop,
        ClickOpenShareVoice,
        ClickCloseShareVoice,
        ClickOpenShareMic,
        ClickCloseShareMic,
        ClickStopShare,
        ClickClearShareCodeHistory,
        ClickToolbarAdvertisement,

        //other
        Other = 64990000,
        /// <summary>
        /// RefreshJToken is 64990001.
        /// </summary>
        RefreshJToken,
        DecryptoE2eeFail,
        ClickMainWindowGetApplyTrial,
        ClickGetApplyTrialWindowClose,
        AirPlayStatus,
        ShowGetApplyTrialWindow,
        ClickTrialWindowDontShow,
        /// <summary>
        /// ShowPopoverTrial (64990008) ends the Other group. System, declared after it, is
        /// 64900000, so sorting by value places System before Other. The trailing comma after
        /// System is valid C#.
        /// </summary>
        ShowPopoverTrial,

        //system
        System = 64900000,

    }
}
