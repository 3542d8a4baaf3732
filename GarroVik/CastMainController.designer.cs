using System.CodeDom.Compiler;
using Foundation;
using AppKit;

namespace GarroVik
{
    partial class CastMainController
    {
        [Outlet]
        private AppKit.NSButton btnFullTurnLeft { get; set; }

        [Outlet]
        private AppKit.NSButton btnFullUpArrow { get; set; }

        [Outlet]
        private AppKit.NSButton btnFullVoice { get; set; }

        [Outlet]
        private AppKit.NSButton btnFullVoiceMore { get; set; }

        [Outlet]
        private AppKit.NSButton btnGetTrial { get; set; }

        [Outlet]
        private AppKit.NSButton btnGetTrialForPopoverUser { get; set; }

        [Outlet]
        private AppKit.NSButton btnHelp { get; set; }

        [Outlet]
        private AppKit.NSButton btnHome { get; set; }

        [Outlet]
        private AppKit.NSButton btnHowto { get; set; }

        [Outlet]
        private AppKit.NSButton btnLogin { get; set; }

        [Outlet]
        private AppKit.NSButton btnLogout { get; set; }

        [Outlet]
        private AppKit.NSButton btnMicrophone { get; set; }

        [Outlet]
        private AppKit.NSButton btnMicrophoneMore { get; set; }

        [Outlet]
        private AppKit.NSButton btnMoreUsbDevices { get; set; }

        [Outlet]
        private AppKit.NSButton btnNotify { get; set; }

        [Outlet]
        private AppKit.NSButton btnPhoneSetting { get; set; }

        [Outlet]
        private AppKit.NSButton btnPopupQrCode { get; set; }

        [Outlet]
        private AppKit.NSButton btnRecent { get; set; }

        [Outlet]
        private AppKit.NSButton btnRefreshQrCode { get; set; }

        [Outlet]
        private AppKit.NSButton btnRefreshQrImage { get; set; }

        [Outlet]
        private AppKit.NSButton btnRetry { get; set; }

        [Outlet]
        private AppKit.NSButton btnSelectAirPlay { get; set; }

        [Outlet]
        private AppKit.NSButton btnSelectCastPlay { get; set; }

        [Outlet]
        private AppKit.NSButton btnSelectLivePlay { get; set; }

        [Outlet]
        private AppKit.NSButton btnSelectUsbPlay { get; set; }

        [Outlet]
        private AppKit.NSButton btnSetting { get; set; }

        [Outlet]
        private AppKit.NSButton btnShareDesktop { get; set; }

        [Outlet]
        private AppKit.NSButton btnShareLive { get; set; }

        [Outlet]
        private AppKit.NSButton btnShowDevices { get; set; }

        [Outlet]
        private AppKit.NSButton btnShowShareCodeHistory { get; set; }

        [Outlet]
        private AppKit.NSButton btnShowTools { get; set; }

        [Outlet]
        private AppKit.NSButton btnStopShareDesktop { get; set; }

        [Outlet]
        private AppKit.NSButton btnSwitchCoordinates { get; set; }

        [Outlet]
        private AppKit.NSButton btnTurnLeft { get; set; }

        [Outlet]
        private AppKit.NSButton btnUpArrow { get; set; }

        [Outlet]
        private AppKit.NSButton btnVip { get; set; }

        [Outlet]
        private AppKit.NSButton btnVoice { get; set; }

        [Outlet]
        private AppKit.NSButton btnVoiceMore { get; set; }

        [Outlet]
        private AppKit.NSButton chkCtrlNotShow { get; set; }

        [Outlet]
        private AppKit.NSImageView imgAirPlayGuid { get; set; }

        [Outlet]
        private AppKit.NSImageView imgAirPlayHelper { get; set; }

        [Outlet]
        private AppKit.NSImageView imgAirPlaySelecterGuid { get; set; }

        [Outlet]
        private AppKit.NSImageView imgAirPlayService { get; set; }

        [Outlet]
        private AppKit.NSImageView imgAuth { get; set; }

        [Outlet]
        private AppKit.NSImageView imgBg1 { get; set; }

        [Outlet]
        private AppKit.NSImageView imgConnect { get; set; }

        [Outlet]
        private AppKit.NSImageView imgConnectTip { get; set; }

        [Outlet]
        private AppKit.NSImageView imgCtrlGuid { get; set; }

        [Outlet]
        private AppKit.NSImageView imgCtrlGuid1 { get; set; }

        [Outlet]
        private AppKit.NSImageView imgCtrlGuid2 { get; set; }

        [Outlet]
        private AppKit.NSImageView imgCtrlGuid3 { get; set; }

        [Outlet]
        private AppKit.NSImageView imgExitControlInfo { get; set; }

        [Outlet]
        private AppKit.NSImageView imgFailIcon { get; set; }

        [Outlet]
        private AppKit.NSImageView imgFullCrop { get; set; }

        [Outlet]
        private AppKit.NSImageView imgFullPopTip { get; set; }

        [Outlet]
        private AppKit.NSImageView imgFullPopTipBg { get; set; }

        [Outlet]
        private AppKit.NSImageView imgGetTrialGuid { get; set; }

        [Outlet]
        private AppKit.NSImageView imgHead { get; set; }

        [Outlet]
        private AppKit.NSImageView imgInitLine { get; set; }

        [Outlet]
        private AppKit.NSImageView imgiOSConnectTip { get; set; }

        [Outlet]
        private AppKit.NSImageView imgiOSTrust { get; set; }

        [Outlet]
        private AppKit.NSImageView imgLink { get; set; }

        [Outlet]
        private AppKit.NSImageView imgLinkCodebg { get; set; }

        [Outlet]
        private AppKit.NSImageView imgLinkcodePopupBg { get; set; }

        [Outlet]
        private AppKit.NSImageView imgPerson { get; set; }

        [Outlet]
        private AppKit.NSImageView imgPopupQC { get; set; }

        [Outlet]
        private AppKit.NSImageView imgPopupQCBg { get; set; }

        [Outlet]
        private AppKit.NSImageView imgQrCode { get; set; }

        [Outlet]
        private AppKit.NSImageView imgQRCodeBg { get; set; }

        [Outlet]
        private AppKit.NSImageView imgScreenshot { get; set; }

        [Outlet]
        private AppKit.NSImageView imgShareStatus { get; set; }

        [Outlet]
        private AppKit.NSImageView imgShareTitle { get; set; }

        [Outlet]
        private AppKit.NSImageView imgToolPrivilege { get; set; }

        [Outlet]
        private AppKit.NSImageView imgUsbDevice1 { get; set; }

        [Outlet]
        private AppKit.NSImageView imgUsbDevice2 { get; set; }

        [Outlet]
        private AppKit.NSImageView imgUsbDevice3 { get; set; }

        [Outlet]
        private AppKit.NSImageView imgUSBPlay { get; set; }

        [Outlet]
        private AppKit.NSImageView imgUserIcon { get; set; }

        [Outlet]
        private AppKit.NSImageView imgUserPrivilege { get; set; }

        [Outlet]
        private AppKit.NSTextField lblAirPlayDescription { get; set; }

        [Outlet]
        private AppKit.NSTextField lblAirPlayGuid { get; set; }

        [Outlet]
        private AppKit.NSTextField lblAirPlayTitle { get; set; }

        [Outlet]
        private AppKit.NSTextField lblAuthTip { get; set; }

        [Outlet]
        private AppKit.NSTextField lblConnectTip { get; set; }

        [Outlet]
        private AppKit.NSTextField lblCtrlGuidDescript { get; set; }

        [Outlet]
        private AppKit.NSTextField lblCtrlGuidDescript2 { get; set; }

        [Outlet]
        private AppKit.NSTextField lblCtrlGuidDescript3 { get; set; }

        [Outlet]
        private AppKit.NSTextField lblCtrlGuidTitle { get; set; }

        [Outlet]
        private AppKit.NSTextField lblExitControlTip { get; set; }

        [Outlet]
        private AppKit.NSTextField lblFailTip { get; set; }

        [Outlet]
        private AppKit.NSTextField lblFailTitle { get; set; }

        [Outlet]
        private AppKit.NSTextField lblFullDeviceName { get; set; }

        [Outlet]
        private AppKit.NSTextField lblFullPopTip { get; set; }

        [Outlet]
        private AppKit.NSTextField lblGetTrialGuid { get; set; }

        [Outlet]
        private AppKit.NSTextField lblHelp { get; set; }

        [Outlet]
        private AppKit.NSTextField lbliOSError { get; set; }

        [Outlet]
        private AppKit.NSTextField lbliOSTrustPrompt { get; set; }

        [Outlet]
        private AppKit.NSTextField lbliOSTrustTip { get; set; }

        [Outlet]
        private AppKit.NSTextField lbliOSTrustTitle { get; set; }

        [Outlet]
        private AppKit.NSTextField lblLink { get; set; }

        [Outlet]
        private AppKit.NSTextField lblMail { get; set; }

        [Outlet]
        private AppKit.NSTextField lblNetworkStatus { get; set; }

        [Outlet]
        private AppKit.NSTextField lblRefreshQrCodeFail { get; set; }

        [Outlet]
        private AppKit.NSTextField lblShareDesktopTitle { get; set; }

        [Outlet]
        private AppKit.NSTextField lblShareTime { get; set; }

        [Outlet]
        private AppKit.NSTextField lblUsbDevice1 { get; set; }

        [Outlet]
        private AppKit.NSTextField lblUsbDevice2 { get; set; }

        [Outlet]
        private AppKit.NSTextField lblUsbDevice3 { get; set; }

        [Outlet]
        private AppKit.NSTextField lblUsbDevices { get; set; }

        [Outlet]
        private AppKit.NSTextField lblUSBPlayTitle { get; set; }

        [Outlet]
        private AppKit.NSTextField lblUserAcctType { get; set; }

        [Outlet]
        private AppKit.NSTextField lblUserName { get; set; }

        [Outlet]
        private AppKit.NSTextField lblUserState { get; set; }

        [Outlet]
        private AppKit.NSBox lineControl { get; set; }

        [Outlet]
        private AppKit.NSBox lineFull1 { get; set; }

        [Outlet]
        private AppKit.NSBox lineFull2 { get; set; }

        [Outlet]
        private AppKit.NSBox lineFull3 { get; set; }

        [Outlet]
        private AppKit.NSBox lineFullCrop { get; set; }

        [Outlet]
        private AppKit.NSBox lineHelp { get; set; }

        [Outlet]
        private AppKit.NSBox lineShareBottom { get; set; }

        [Outlet]
        private AppKit.NSBox lineShareCodeHistory { get; set; }

        [Outlet]
        private AppKit.NSBox lineTools { get; set; }

        [Outlet]
        private AppKit.NSProgressIndicator prgGetQrCode { get; set; }

        [Outlet]
        private AppKit.NSScrollView scrContent { get; set; }

        [Outlet]
        private AppKit.NSScrollView scrDevices { get; set; }

        [Outlet]
        private AppKit.NSTableView tbvDevices { get; set; }

        [Outlet]
        private AppKit.NSTextView txtAirPlayService { get; set; }

        [Outlet]
        private AppKit.NSTextView txtContent { get; set; }

        [Outlet]
        private AppKit.NSTextField txtInputShareCode { get; set; }

        [Outlet]
        private AppKit.NSTextField txtPopupQC { get; set; }

        [Outlet]
        private AppKit.NSTextField txtQrCode { get; set; }

        [Outlet]
        private AppKit.NSTextView txtQrTitle { get; set; }

        [Outlet]
        private AppKit.NSTextView txtSharePrompt { get; set; }

        [Outlet]
        private AppKit.NSTextView txtUsbHowto { get; set; }

        [Outlet]
        private AppKit.NSView viewAirPlay { get; set; }

        [Outlet]
        private AppKit.NSView viewAirPlayHelper { get; set; }

        [Outlet]
        private AppKit.NSView viewAuth { get; set; }

        [Outlet]
        private AppKit.NSView viewCastPlay { get; set; }

        [Outlet]
        private AppKit.NSView viewConnect { get; set; }

        [Outlet]
        private AppKit.NSView viewCtrlGuid { get; set; }

        [Outlet]
        private AppKit.NSView viewDevice1 { get; set; }

        [Outlet]
        private AppKit.NSView viewDevice2 { get; set; }

        [Outlet]
        private AppKit.NSView viewDevice3 { get; set; }

        [Outlet]
        private AppKit.NSView viewDevices { get; set; }

        [Outlet]
        private AppKit.NSView viewExitControlTip { get; set; }

        [Outlet]
        private AppKit.NSView viewFail { get; set; }

        [Outlet]
        private AppKit.NSView viewFullCrop { get; set; }

        [Outlet]
        private AppKit.NSView viewFullPopTip { get; set; }

        [Outlet]
        private AppKit.NSView viewFullTools { get; set; }

        [Outlet]
        private AppKit.NSView viewGetTrialGuid { get; set; }

        [Outlet]
        private AppKit.NSView viewHelp { get; set; }

        [Outlet]
        private AppKit.NSView viewInit { get; set; }

        [Outlet]
        private AppKit.NSView viewiOSTrust { get; set; }

        [Outlet]
        private AppKit.NSView viewLivePlay { get; set; }

        [Outlet]
        private AppKit.NSView viewLivePlayFirst { get; set; }

        [Outlet]
        private AppKit.NSView viewLivePlayStatus { get; set; }

        [Outlet]
        private AppKit.NSView viewMain { get; set; }

        [Outlet]
        private AppKit.NSView viewNetworkStatus { get; set; }

        [Outlet]
        private AppKit.NSView viewPopupAssist { get; set; }

        [Outlet]
        private AppKit.NSView viewPopupQC { get; set; }

        [Outlet]
        private AppKit.NSView viewQrCodeSub { get; set; }

        [Outlet]
        private AppKit.NSView viewQRCodeSub2 { get; set; }

        [Outlet]
        private AppKit.NSView viewScreenshot { get; set; }

        [Outlet]
        private AppKit.NSView viewSelecter { get; set; }

        [Outlet]
        private AppKit.NSView viewSelecterSub { get; set; }

        [Outlet]
        private AppKit.NSView viewShareCodeInput { get; set; }

        [Outlet]
        private AppKit.NSView viewShareDesktop { get; set; }

        [Outlet]
        private AppKit.NSView viewTools { get; set; }

        [Outlet]
        private AppKit.NSView viewUsbDevices { get; set; }

        [Outlet]
        private AppKit.NSView viewUsbPlay { get; set; }

        [Outlet]
        private AppKit.NSView viewUser { get; set; }

        [Outlet]
        private AppKit.NSView viewUserBg { get; set; }
    }
}
