/*
 * Assigns fixed numeric codes to screens and to the actions taken in them, grouped into regions.
 * Each code reads as 64, then a two-digit block, then a four-digit item. Block 00 is the console,
 * 01 login, 02 feedback, 03 settings, 04 notifications, 05 menu, 06 guide, 07 the computer
 * response window, 08 screen sharing, 09 AirPlay, 90 the system tray and 99 everything else. A
 * block's base value, item 0000, names the window itself, and its actions count up from 0001.
 * Every member has an explicit value, so moving lines never changes a number, while editing a
 * value changes what any stored or sent code means.
 */
#pragma warning disable 1591
namespace GarroVik
{
    public enum AirModelKey
    {
        /// <summary>
        /// Negative, so it falls outside every 64xxxxxx block and cannot match a screen or action
        /// code; None = 0 also lies outside the blocks and is the enum's default value.
        /// </summary>
        Exception = -1,

        None = 0,
        #region 控制台
        /// <summary>
        /// Console block base; its actions count up from 64000001, so GoSetting is item 0002 of
        /// block 00.
        /// </summary>
        MainWindow = 64000000,
        UserCenter = 64000001,
        GoSetting = 64000002,
        AddWindow = 64000003,
        GoVip = 64000004,
        ShowQRCode = 64000005,
        ClickSpeaker = 64000006,
        ClickSpeakerMore = 64000007,
        /// <summary>
        /// Speaker dropdown entries are 64000100 plus a zero-based menu index, so Menu3 is 64000100
        /// + 2 = 64000102.
        /// </summary>
        ClickSpeakerMenu1 = 64000100,
        ClickSpeakerMenu2 = 64000101,
        ClickSpeakerMenu3 = 64000102,
        ClickSpeakerMenu4 = 64000103,
        /// <summary>
        /// Sequential item numbering resumes here at 0008 after the 01xx menu entries, so numeric
        /// order and declaration order differ inside this region.
        /// </summary>
        ClickMicrophone = 64000008,
        ClickMicrophoneMore = 64000009,
        /// <summary>
        /// Microphone dropdown entries are 64000200 plus the zero-based index, so Menu1 through
        /// Menu4 are items 0200 to 0203.
        /// </summary>
        ClickMicrophoneMenu1 = 64000200,
        ClickMicrophoneMenu2 = 64000201,
        ClickMicrophoneMenu3 = 64000202,
        ClickMicrophoneMenu4 = 64000203,
        ClickTurnLeft = 64000010,
        ClickFullScreen = 64000011,

        ClickHowto = 64000012,
        ClickGarroVikCast = 64000013,
        ClickRefreshQRCode1 = 64000014,
        ClickRefreshQRCode2 = 64000015,
        ClickPopupLogin = 64000016,
        ClickPopupLogout = 64000017,
        ClickPopupRenewal = 64000018,
        ClickPopupUpgrade = 64000019,
        ClickCancelCyclePay = 64000020,

        /// <summary>
        /// The full-screen speaker and microphone keys pick up the sequential numbering again at
        /// item 0021.
        /// </summary>
        ClickFullSpeaker = 64000021,
        ClickFullSpeakerMore = 64000022,
        ClickAccountManager = 64000023,
        ClickGotoWebCast = 64000024,

        /// <summary>
        /// Full-screen speaker menu entries are 64000300 plus the zero-based index.
        /// </summary>
        ClickFullSpeakerMenu1 = 64000300,
        ClickFullSpeakerMenu2 = 64000301,
        ClickFullSpeakerMenu3 = 64000302,
        ClickFullSpeakerMenu4 = 64000303,

        ClickFullMicrophone = 64000023,
        ClickFullMicrophoneMore = 64000024,
        /// <summary>
        /// Full-screen microphone menu entries are 64000400 plus the zero-based index.
        /// </summary>
        ClickFullMicrophoneMenu1 = 64000400,
        ClickFullMicrophoneMenu2 = 64000401,
        ClickFullMicrophoneMenu3 = 64000402,
        ClickFullMicrophoneMenu4 = 64000403,
        ClickFullTurnLeft = 64000025,
        ClickFullFixSize = 64000026,
        ClickExitFullScreen = 64000027,
        ClickEscExitFullScreen = 64000028,

        ClickCloseWindow = 64000029,
        ClickExitChatCancel = 64000030,
        ClickExitChatOk = 64000031,

        /// <summary>
        /// Remote-control button keys for the windowed view run from item 0032 to 0039; the
        /// ClickFull keys at 0053 to 0061 cover the full-screen buttons.
        /// </summary>
        ClickControl = 64000032,
        ClickBack = 64000033,
        ClickHome = 64000034,
        ClickRecent = 64000035,
        ClickNotify = 64000036,
        ClickControlCenter = 64000037,
        ClickHelp = 64000038,
        ClickControlVip = 64000039,

        /// <summary>
        /// Items 0040 to 0043 are named for version and feature checks rather than clicks, so this
        /// region mixes shown states with user actions.
        /// </summary>
        ControlOSVerLower = 64000040,
        ControlAppVerLower = 64000041,
        ControlAndroidVerLower = 64000042,
        ControlFeatureLower = 64000043,
        ClickNotShowAgain = 64000044,
        ClickNextGuid = 64000045,
        ClickAnchor = 64000046,
        BlueToothConnectState = 64000047,
        AddOnControlState = 64000048,
        ClickAssist = 64000049,
        ClickAirPlaySerivce = 64000050,
        ClickDownArrow = 64000051,
        ClickUpArrow = 64000052,

        ClickFullControl = 64000053,
        ClickFullBack = 64000054,
        ClickFullHome = 64000055,
        ClickFullRecent = 64000056,
        ClickFullNotify = 64000057,
        ClickFullControlCenter = 64000058,
        ClickFullAssist = 64000059,
        ClickFullDownArrow = 64000060,
        ClickFullUpArrow = 64000061,
        ClickBluetoothGuid = 64000062,
        ClickAndroidControl = 64000063,
        ClickAndroidFullControl = 64000064,
        ClickLoginFromPopupWindow = 64000065,
        ClickFullHelp = 64000066,
        ClickSelectCastPlay = 64000067,
        ClickSelectAirPlay = 64000068,
        ClickSelectUsbPlay = 64000069,
        ClickAndroidUsbPlayGuid = 64000070,
        ClickUsbDevice = 64000071,
        ClickMoreDevices = 64000072,
        UsbAndroidEqualOrGreater5x = 64000073,
        NoUsbPay = 64000074,
        NotAllowUsbDebug = 64000075,

        ClickAndroidScrOff = 64000076,
        ClickFullAndroidScroff = 64000077,
        ClickExitCastFreeReceive = 64000078,
        ClickCancelCastFreeReceive = 64000079,


        /// <summary>
        /// From item 0080 to 0103 the keys come in groups named Wan, Control, AirPlay and UsbPlay.
        /// Each group has Show keys for an alert and Click keys named for the same login state.
        /// </summary>
        ShowAlertForWanAndNotLogin = 64000080,
        ShowAlertForWanAndFree = 64000081,

        ClickTrialForWanAndNotLogin = 64000082,
        ClickLoginlForWanAndNotLogin = 64000083,
        ClickUpgradForWanAndFree = 64000084,
        ClickTrialForWanAndLogin = 64000085,

        ShowControlAlertForNotLogin = 64000086,
        ClickTrialForControlNotLogin = 64000087,
        ClickTrialForControlLogin = 64000088,
        ClickLoginForControlNotLogin = 64000089,
        ShowControlAlertForFree = 64000090,
        ClickUpgradForControl = 64000091,

        ShowAirPlayAlertForNotLogin = 64000092,
        ClickTrialForAirPlayNotLogin = 64000093,
        ClickLoginForAirPlayNotLogin = 64000094,
        ShowAirPlayAlertForLogin = 64000095,
        ClickTrialForAirPlayLogin = 64000096,
        ClickUpgradForAirPlayLogin = 64000097,


        ShowUsbPlayAlertForNotLogin = 64000098,
        ClickTrialForUsbPlayNotLogin = 64000099,
        ClickLoginForUsbPlayNotLogin = 64000100,
        ShowUsbPlayAlertForLogin = 64000101,
        ClickTrialForUsbPlayLogin = 64000102,
        ClickUpgradForUsbPlayLogin = 64000103,

        ClickPopoverGetApplyTrial = 64000104,
        ClickPopoverUserGetTrial = 64000105,

        SelectedIME = 64000106,

        AddOnError = 64000107,

        ClickCastBrokenGuid = 64000108,
        ClickShareDesktopWindow = 64000109,
        ClickSelecLivePlay = 64000110,
        /// <summary>
        /// In these memberclick_ keys each Full_Mode_Window key is odd and its scr_window partner
        /// is the next even number. For example, Home is 64000125 and 64000126.
        /// </summary>
        memberclick_Full_Mode_Window_btn_ScreenHelp = 64000111,
        memberclick_scr_window_btn_ScreenHelp = 64000112,
        memberclick_Full_Mode_Window_btn_Down = 64000113,
        memberclick_scr_window_btn_Down = 64000114,
        memberclick_Full_Mode_Window_btn_UP = 64000115,
        memberclick_scr_window_btn_UP = 64000116,
        memberclick_Full_Mode_Window_btn_Tips = 64000117,
        memberclick_scr_window_btn_Help = 64000118,
        memberclick_Full_Mode_Window_btn_PhonSettings = 64000119,
        memberclick_scr_window_btn_PhoneSetting = 64000120,
        memberclick_Full_Mode_Window_btn_Notifications = 64000121,
        memberclick_scr_window_btn_Notify = 64000122,
        memberclick_Full_Mode_Window_btn_RecentApps = 64000123,
        memberclick_scr_window_btn_Recent = 64000124,
        memberclick_Full_Mode_Window_btn_Home = 64000125,
        memberclick_scr_window_btn_Home = 64000126,
        memberclick_Full_Mode_Window_btn_Back = 64000127,
        memberclick_scr_window_btn_Back = 64000128,
        AndroidControlInFullScreen = 64000129,
        IOSControlInFullScreen = 64000130,
        AndroidControlInSmallWindow = 64000131,
        IOSControlInSmallWindow = 64000132,
        /// <summary>
        /// The scan failure reasons, items 0133 to 0136, close the console block.
        /// </summary>
        ScanFailByPaired = 64000133,
        ScanFailByDisplayed = 64000134,
        ScanFailByScanning = 64000135,
        ScanFailByNotFound = 64000136,

        #endregion

        #region 登陆窗口
        /// <summary>
        /// Login block 01: the window is 64010000 and its five actions are 64010001 to 64010005.
        /// </summary>
        LoginWindow = 64010000,
        ClickLogin = 64010001,
        ClickAutoLogin = 64010002,
        ClickForgetPwd = 64010003,
        ClickNewUser = 64010004,
        EnterLogin = 64010005,
        #endregion

        #region 反馈窗口

        /// <summary>
        /// Feedback block 02, with actions at items 0001 to 0013 after the window base.
        /// </summary>
        Feedback = 64020000,
        FeedbackHelperUrl = 64020001,
        FeedbackUploadPic = 64020002,
        FeedbackUploadPicFail = 64020003,
        FeedbackUploadLog = 64020004,
        FeedbackSubmit = 64020005,
        FeedbackClose = 64020006,
        FeedbackContinue = 64020007,
        FeedbackDeletePic = 64020008,
        FeedbackSuccHelperUrl = 64020009,
        FeedbackUploadLogFail = 64020010,
        FeedbackOtherUrl = 64020011,
        FeedbackComfirmUploadPic = 64020012,
        FeedbackRetryTransfer = 64020013,
        #endregion

        #region 设置窗口

        /// <summary>
        /// Settings block 03; option keys run from 0001 to 0016 and tab selections from 0017 to
        /// 0021.
        /// </summary>
        Setting = 64030000,
        AutoStartup = 64030001,
        TrustedDeviceList = 64030002,
        HideDock = 64030003,
        ChangeLanguage = 64030004,
        ClickAutoStartAirPlay = 64030005,
        ClickEditDeviceName = 64030006,
        ClickSaveDeviceName = 64030007,
        ClickCancelDeviceName = 64030008,
        ClickMouseMode = 64030009,
        ClickNormalMouseDirection = 64030010,
        ClickAirPlayServerStatus = 64030011,
        ClickAllowUsbAutoConnect = 64030012,
        ClickAndroidFrames = 64030013,
        ClickiOSImagePreset = 64030014,
        ClickImageQualityAndroid = 64030015,
        ClickiOSImageQuality = 64030016,
        SelectedBaseTab = 64030017,
        SelectedControlTab = 64030018,
        SelectedAirPlayTab = 64030019,
        SelectedUsbPlayTab = 64030020,
        SelectedTrustDevicesTab = 64030021,
        #endregion

        #region 通知
        /// <summary>
        /// Notification block 04, items 0000 to 0011 with no gaps.
        /// </summary>
        PopupNotification = 64040000,
        CloseNotification = 64040001,
        GotoAirMirrorFromNotificatin = 64040002,
        NotifyAction = 64040003,
        NotifyDismissAction = 64040004,
        NotifyBlockAction = 64040005,
        ShowAlert = 64040006,
        ShowNotification = 64040007,
        ShowNotificationWithAction = 64040008,

        CloseFriendVerify = 64040009,
        SendReply = 64040010,
        SendReplyStatus = 64040011,
        #endregion

        #region 菜单
        /// <summary>
        /// Menu block 05, holding only four keys.
        /// </summary>
        ContextMenu = 64050000,
        Logout = 64050001,
        ShowFeedBackFromMenu = 64050002,
        CheckForUpdate = 64050003,
        #endregion

        #region 引导窗口

        /// <summary>
        /// Guide block 06: the window base, its close action, and item 0002 for the Android USB
        /// guide.
        /// </summary>
        GuidWindow = 64060000,
        CloseGuidWindow = 64060001,
        OpenAndroidUSBDebugGuid = 64060002,
        #endregion

        #region 电脑回应窗口
        /// <summary>
        /// Block 07 for the computer response window; base 64070000, with its response clicks at
        /// items 0001 to 0004.
        /// </summary>
        RequstWindow = 64070000,
        ClickAllowTrust = 64070001,
        ClickRequstRefused = 64070002,
        ClickRequstOk = 64070003,
        ClickRequstGetApplyTrial = 64070004,
        /// <summary>
        /// Items 0005 to 0016 repeat the console's Wan alert keys (items 0080 to 0085 of block 00)
        /// as separate UsbPlay and AirPlay versions, so each feature has its own number here.
        /// </summary>
        ShowAlertForWanAndFreeUsbPlay = 64070005,
        ShowAlertForWanAndFreeAirPlay = 64070006,
        ShowAlertForWanAndNotLoginUsbPlay = 64070007,
        ShowAlertForWanAndNotLoginAirPlay = 64070008,
        ClickUpgradForWanAndFreeUsbPlay = 64070009,
        ClickUpgradForWanAndFreeAirPlay = 64070010,
        ClickLoginlForWanAndNotLoginUsbPlay = 64070011,
        ClickLoginlForWanAndNotLoginAirPlay = 64070012,
        ClickTrialForWanAndLoginUsbPlay = 64070013,
        ClickTrialForWanAndLoginAirPlay = 64070014,
        ClickTrialForWanAndNotLoginUsbPlay = 64070015,
        ClickTrialForWanAndNotLoginolayAirPlay = 64070016,
        #endregion

        #region 分享屏幕
        /// <summary>
        /// Screen-sharing block 08, items 0000 to 0020.
        /// </summary>
        ShareDesktop = 64080000,
        ShareCondition = 64080001,
        ClickClearShareCode = 64080002,
        ClickShareHistory = 64080003,
        ClickShareBack = 64080004,
        ClickShareTry = 64080005,
        ClickPauseShare = 64080006,
        ClickResumeShare = 64080007,
        ClickSwitchDesktop = 64080008,
        ClickOpenShareVoice = 64080009,
        ClickCloseShareVoice = 64080010,
        ClickOpenShareMic = 64080011,
        ClickCloseShareMic = 64080012,
        ClickStopShare = 64080013,
        ClickClearShareCodeHistory = 64080014,
        ClickDesktopContinue = 64080015,
        ClickDesktopPause = 64080016,
        ClickTurnOnMicrophone = 64080017,
        ClickTurnOffMicrophone = 64080018,
        ClickAudioOn = 64080019,
        ClickAudioOff = 64080020,
        #endregion

        #region AirPlay
        /// <summary>
        /// AirPlay receiving uses the 64090000 block.
        /// </summary>
        AirPlay = 64090000,
        /// <summary>
        /// The only item after this block's base value.
        /// </summary>
        AirPlayEvent = 64090001,
        #endregion

        #region 其他
        /// <summary>
        /// Block 99 collects keys that belong to no window.
        /// </summary>
        Other = 64990000,
        RefreshJToken = 64990001,
        DecryptoE2eeFail = 64990002,

        ClickMainWindowGetApplyTrial = 64990003,
        ClickGetApplyTrialWindowClose = 64990004,
        AirPlayStatus = 64990005,
        ShowGetApplyTrialWindow = 64990006,
        ClickTrialWindowDontShow = 64990007,
        ShowPopoverTrial = 64990008,

        #endregion

        #region 系统托盘
        /// <summary>
        /// System tray block 90 is numerically below block 99 even though it is declared after it.
        /// </summary>
        System = 64900000

        #endregion
    }

}
