#pragma warning disable 1591

namespace GarroVik
{
	partial class CastMainController
	{
		
		void ReleaseDesignerOutlets ()
		{
			if (btnCtrlGuidDescriptLink != null) {
				btnCtrlGuidDescriptLink.Dispose ();
				btnCtrlGuidDescriptLink = null;
			}
			if (btnAddForm != null) {
				btnAddForm.Dispose ();
				btnAddForm = null;
			}
			if (btnAnchor != null) {
				btnAnchor.Dispose ();
				btnAnchor = null;
			}
			if (btnAndroidScrOff != null) {
				btnAndroidScrOff.Dispose ();
				btnAndroidScrOff = null;
			}
			if (btnAssist != null) {
				btnAssist.Dispose ();
				btnAssist = null;
			}
			if (btnAssistCmdA != null) {
				btnAssistCmdA.Dispose ();
				btnAssistCmdA = null;
			}
			if (btnAssistCmdC != null) {
				btnAssistCmdC.Dispose ();
				btnAssistCmdC = null;
			}
			if (btnAssistCmdV != null) {
				btnAssistCmdV.Dispose ();
				btnAssistCmdV = null;
			}
			if (btnAssistCmdX != null) {
				btnAssistCmdX.Dispose ();
				btnAssistCmdX = null;
			}
			if (btnAssistCmdZ != null) {
				btnAssistCmdZ.Dispose ();
				btnAssistCmdZ = null;
			}
			if (btnAssistControlSpace != null) {
				btnAssistControlSpace.Dispose ();
				btnAssistControlSpace = null;
			}
			if (btnBack != null) {
				btnBack.Dispose ();
				btnBack = null;
			}
			if (btnBrokenGuid != null) {
				btnBrokenGuid.Dispose ();
				btnBrokenGuid = null;
			}
			if (btnClearShareCode != null) {
				btnClearShareCode.Dispose ();
				btnClearShareCode = null;
			}
			if (btnCloseTrial != null) {
				btnCloseTrial.Dispose ();
				btnCloseTrial = null;
			}
			if (btnControl != null) {
				btnControl.Dispose ();
				btnControl = null;
			}
			if (btnCtrlGuid != null) {
				btnCtrlGuid.Dispose ();
				btnCtrlGuid = null;
			}
			if (btnCtrlOk != null) {
				btnCtrlOk.Dispose ();
				btnCtrlOk = null;
			}
			if (btnDownArrow != null) {
				btnDownArrow.Dispose ();
				btnDownArrow = null;
			}
			if (btnExitControlTip != null) {
				btnExitControlTip.Dispose ();
				btnExitControlTip = null;
			}
			if (btnFullAndroidScrOff != null) {
				btnFullAndroidScrOff.Dispose ();
				btnFullAndroidScrOff = null;
			}
			if (btnFullAssist != null) {
				btnFullAssist.Dispose ();
				btnFullAssist = null;
			}
			if (btnFullBack != null) {
				btnFullBack.Dispose ();
				btnFullBack = null;
			}
			if (btnFullClose != null) {
				btnFullClose.Dispose ();
				btnFullClose = null;
			}
			if (btnFullControl != null) {
				btnFullControl.Dispose ();
				btnFullControl = null;
			}
			if (btnFullDownArrow != null) {
				btnFullDownArrow.Dispose ();
				btnFullDownArrow = null;
			}
			if (btnFullFixScreen != null) {
				btnFullFixScreen.Dispose ();
				btnFullFixScreen = null;
			}
			if (btnFullHelp != null) {
				btnFullHelp.Dispose ();
				btnFullHelp = null;
			}
			if (btnFullHome != null) {
				btnFullHome.Dispose ();
				btnFullHome = null;
			}
			if (btnFullMicrophone != null) {
				btnFullMicrophone.Dispose ();
				btnFullMicrophone = null;
			}
			if (btnFullMicrophoneMore != null) {
				btnFullMicrophoneMore.Dispose ();
				btnFullMicrophoneMore = null;
			}
			if (btnFullNotify != null) {
				btnFullNotify.Dispose ();
				btnFullNotify = null;
			}
			if (btnFullPhoneSetting != null) {
				btnFullPhoneSetting.Dispose ();
				btnFullPhoneSetting = null;
			}
			if (btnFullRecent != null) {
				btnFullRecent.Dispose ();
				btnFullRecent = null;
			}
			if (btnFullscreen != null) {
				btnFullscreen.Dispose ();
				btnFullscreen = null;
			}
			if (btnFullSwitchCoordinates != null) {
				btnFullSwitchCoordinates.Dispose ();
				btnFullSwitchCoordinates = null;
			}
			if (btnFullTurnLeft != null) {
				btnFullTurnLeft.Dispose ();
				btnFullTurnLeft = null;
			}
			if (btnFullUpArrow != null) {
				btnFullUpArrow.Dispose ();
				btnFullUpArrow = null;
			}
			if (btnFullVoice != null) {
				btnFullVoice.Dispose ();
				btnFullVoice = null;
			}
			if (btnFullVoiceMore != null) {
				btnFullVoiceMore.Dispose ();
				btnFullVoiceMore = null;
			}
			if (btnGetTrial != null) {
				btnGetTrial.Dispose ();
				btnGetTrial = null;
			}
			if (btnGetTrialForPopoverUser != null) {
				btnGetTrialForPopoverUser.Dispose ();
				btnGetTrialForPopoverUser = null;
			}
			if (btnHelp != null) {
				btnHelp.Dispose ();
				btnHelp = null;
			}
			if (btnHome != null) {
				btnHome.Dispose ();
				btnHome = null;
			}
			if (btnHowto != null) {
				btnHowto.Dispose ();
				btnHowto = null;
			}
			if (btnLogin != null) {
				btnLogin.Dispose ();
				btnLogin = null;
			}
			if (btnLogout != null) {
				btnLogout.Dispose ();
				btnLogout = null;
			}
			if (btnMicrophone != null) {
				btnMicrophone.Dispose ();
				btnMicrophone = null;
			}
			if (btnMicrophoneMore != null) {
				btnMicrophoneMore.Dispose ();
				btnMicrophoneMore = null;
			}
			if (btnMoreUsbDevices != null) {
				btnMoreUsbDevices.Dispose ();
				btnMoreUsbDevices = null;
			}
			if (btnNotify != null) {
				btnNotify.Dispose ();
				btnNotify = null;
			}
			if (btnPhoneSetting != null) {
				btnPhoneSetting.Dispose ();
				btnPhoneSetting = null;
			}
			if (btnPopupQrCode != null) {
				btnPopupQrCode.Dispose ();
				btnPopupQrCode = null;
			}
			if (btnRecent != null) {
				btnRecent.Dispose ();
				btnRecent = null;
			}
			if (btnRefreshQrCode != null) {
				btnRefreshQrCode.Dispose ();
				btnRefreshQrCode = null;
			}
			if (btnRefreshQrImage != null) {
				btnRefreshQrImage.Dispose ();
				btnRefreshQrImage = null;
			}
			if (btnRetry != null) {
				btnRetry.Dispose ();
				btnRetry = null;
			}
			if (btnSelectAirPlay != null) {
				btnSelectAirPlay.Dispose ();
				btnSelectAirPlay = null;
			}
			if (btnSelectCastPlay != null) {
				btnSelectCastPlay.Dispose ();
				btnSelectCastPlay = null;
			}
			if (btnSelectLivePlay != null) {
				btnSelectLivePlay.Dispose ();
				btnSelectLivePlay = null;
			}
			if (btnSelectUsbPlay != null) {
				btnSelectUsbPlay.Dispose ();
				btnSelectUsbPlay = null;
			}
			if (btnSetting != null) {
				btnSetting.Dispose ();
				btnSetting = null;
			}
			if (btnShareDesktop != null) {
				btnShareDesktop.Dispose ();
				btnShareDesktop = null;
			}
			if (btnShareLive != null) {
				btnShareLive.Dispose ();
				btnShareLive = null;
			}
			if (btnShowDevices != null) {
				btnShowDevices.Dispose ();
				btnShowDevices = null;
			}
			if (btnShowShareCodeHistory != null) {
				btnShowShareCodeHistory.Dispose ();
				btnShowShareCodeHistory = null;
			}
			if (btnShowTools != null) {
				btnShowTools.Dispose ();
				btnShowTools = null;
			}
			if (btnStopShareDesktop != null) {
				btnStopShareDesktop.Dispose ();
				btnStopShareDesktop = null;
			}
			if (btnSwitchCoordinates != null) {
				btnSwitchCoordinates.Dispose ();
				btnSwitchCoordinates = null;
			}
			if (btnTurnLeft != null) {
				btnTurnLeft.Dispose ();
				btnTurnLeft = null;
			}
			if (btnUpArrow != null) {
				btnUpArrow.Dispose ();
				btnUpArrow = null;
			}
			if (btnVip != null) {
				btnVip.Dispose ();
				btnVip = null;
			}
			if (btnVoice != null) {
				btnVoice.Dispose ();
				btnVoice = null;
			}
			if (btnVoiceMore != null) {
				btnVoiceMore.Dispose ();
				btnVoiceMore = null;
			}
			if (chkCtrlNotShow != null) {
				chkCtrlNotShow.Dispose ();
				chkCtrlNotShow = null;
			}
			if (imgAirPlayGuid != null) {
				imgAirPlayGuid.Dispose ();
				imgAirPlayGuid = null;
			}
			if (imgAirPlayHelper != null) {
				imgAirPlayHelper.Dispose ();
				imgAirPlayHelper = null;
			}
			if (imgAirPlaySelecterGuid != null) {
				imgAirPlaySelecterGuid.Dispose ();
				imgAirPlaySelecterGuid = null;
			}
			if (imgAirPlayService != null) {
				imgAirPlayService.Dispose ();
				imgAirPlayService = null;
			}
			if (imgAuth != null) {
				imgAuth.Dispose ();
				imgAuth = null;
			}
			if (imgBg1 != null) {
				imgBg1.Dispose ();
				imgBg1 = null;
			}
			if (imgConnect != null) {
				imgConnect.Dispose ();
				imgConnect = null;
			}
			if (imgConnectTip != null) {
				imgConnectTip.Dispose ();
				imgConnectTip = null;
			}
			if (imgCtrlGuid != null) {
				imgCtrlGuid.Dispose ();
				imgCtrlGuid = null;
			}
			if (imgCtrlGuid1 != null) {
				imgCtrlGuid1.Dispose ();
				imgCtrlGuid1 = null;
			}
			if (imgCtrlGuid2 != null) {
				imgCtrlGuid2.Dispose ();
				imgCtrlGuid2 = null;
			}
			if (imgCtrlGuid3 != null) {
				imgCtrlGuid3.Dispose ();
				imgCtrlGuid3 = null;
			}
			if (imgExitControlInfo != null) {
				imgExitControlInfo.Dispose ();
				imgExitControlInfo = null;
			}
			if (imgFailIcon != null) {
				imgFailIcon.Dispose ();
				imgFailIcon = null;
			}
			if (imgFullCrop != null) {
				imgFullCrop.Dispose ();
				imgFullCrop = null;
			}
			if (imgFullPopTip != null) {
				imgFullPopTip.Dispose ();
				imgFullPopTip = null;
			}
			if (imgFullPopTipBg != null) {
				imgFullPopTipBg.Dispose ();
				imgFullPopTipBg = null;
			}
			if (imgGetTrialGuid != null) {
				imgGetTrialGuid.Dispose ();
				imgGetTrialGuid = null;
			}
			if (imgHead != null) {
				imgHead.Dispose ();
				imgHead = null;
			}
			if (imgInitLine != null) {
				imgInitLine.Dispose ();
				imgInitLine = null;
			}
			if (imgiOSConnectTip != null) {
				imgiOSConnectTip.Dispose ();
				imgiOSConnectTip = null;
			}
			if (imgiOSTrust != null) {
				imgiOSTrust.Dispose ();
				imgiOSTrust = null;
			}
			if (imgLink != null) {
				imgLink.Dispose ();
				imgLink = null;
			}
			if (imgLinkCodebg != null) {
				imgLinkCodebg.Dispose ();
				imgLinkCodebg = null;
			}
			if (imgLinkcodePopupBg != null) {
				imgLinkcodePopupBg.Dispose ();
				imgLinkcodePopupBg = null;
			}
			if (imgPerson != null) {
				imgPerson.Dispose ();
				imgPerson = null;
			}
			if (imgPopupQC != null) {
				imgPopupQC.Dispose ();
				imgPopupQC = null;
			}
			if (imgPopupQCBg != null) {
				imgPopupQCBg.Dispose ();
				imgPopupQCBg = null;
			}
			if (imgQrCode != null) {
				imgQrCode.Dispose ();
				imgQrCode = null;
			}
			if (imgQRCodeBg != null) {
				imgQRCodeBg.Dispose ();
				imgQRCodeBg = null;
			}
			if (imgScreenshot != null) {
				imgScreenshot.Dispose ();
				imgScreenshot = null;
			}
			if (imgShareStatus != null) {
				imgShareStatus.Dispose ();
				imgShareStatus = null;
			}
			if (imgShareTitle != null) {
				imgShareTitle.Dispose ();
				imgShareTitle = null;
			}
			if (imgToolPrivilege != null) {
				imgToolPrivilege.Dispose ();
				imgToolPrivilege = null;
			}
			if (imgUsbDevice1 != null) {
				imgUsbDevice1.Dispose ();
				imgUsbDevice1 = null;
			}
			if (imgUsbDevice2 != null) {
				imgUsbDevice2.Dispose ();
				imgUsbDevice2 = null;
			}
			if (imgUsbDevice3 != null) {
				imgUsbDevice3.Dispose ();
				imgUsbDevice3 = null;
			}
			if (imgUSBPlay != null) {
				imgUSBPlay.Dispose ();
				imgUSBPlay = null;
			}
			if (imgUserIcon != null) {
				imgUserIcon.Dispose ();
				imgUserIcon = null;
			}
			if (imgUserPrivilege != null) {
				imgUserPrivilege.Dispose ();
				imgUserPrivilege = null;
			}
			if (lblAirPlayDescription != null) {
				lblAirPlayDescription.Dispose ();
				lblAirPlayDescription = null;
			}
			if (lblAirPlayGuid != null) {
				lblAirPlayGuid.Dispose ();
				lblAirPlayGuid = null;
			}
			if (lblAirPlayTitle != null) {
				lblAirPlayTitle.Dispose ();
				lblAirPlayTitle = null;
			}
			if (lblAuthTip != null) {
				lblAuthTip.Dispose ();
				lblAuthTip = null;
			}
			if (lblConnectTip != null) {
				lblConnectTip.Dispose ();
				lblConnectTip = null;
			}
			if (lblCtrlGuidDescript != null) {
				lblCtrlGuidDescript.Dispose ();
				lblCtrlGuidDescript = null;
			}
			if (lblCtrlGuidDescript2 != null) {
				lblCtrlGuidDescript2.Dispose ();
				lblCtrlGuidDescript2 = null;
			}
			if (lblCtrlGuidDescript3 != null) {
				lblCtrlGuidDescript3.Dispose ();
				lblCtrlGuidDescript3 = null;
			}
			if (lblCtrlGuidTitle != null) {
				lblCtrlGuidTitle.Dispose ();
				lblCtrlGuidTitle = null;
			}
			if (lblExitControlTip != null) {
				lblExitControlTip.Dispose ();
				lblExitControlTip = null;
			}
			if (lblFailTip != null) {
				lblFailTip.Dispose ();
				lblFailTip = null;
			}
			if (lblFailTitle != null) {
				lblFailTitle.Dispose ();
				lblFailTitle = null;
			}
			if (lblFullDeviceName != null) {
				lblFullDeviceName.Dispose ();
				lblFullDeviceName = null;
			}
			if (lblFullPopTip != null) {
				lblFullPopTip.Dispose ();
				lblFullPopTip = null;
			}
			if (lblGetTrialGuid != null) {
				lblGetTrialGuid.Dispose ();
				lblGetTrialGuid = null;
			}
			if (lblHelp != null) {
				lblHelp.Dispose ();
				lblHelp = null;
			}
			if (lbliOSError != null) {
				lbliOSError.Dispose ();
				lbliOSError = null;
			}
			if (lbliOSTrustPrompt != null) {
				lbliOSTrustPrompt.Dispose ();
				lbliOSTrustPrompt = null;
			}
			if (lbliOSTrustTip != null) {
				lbliOSTrustTip.Dispose ();
				lbliOSTrustTip = null;
			}
			if (lbliOSTrustTitle != null) {
				lbliOSTrustTitle.Dispose ();
				lbliOSTrustTitle = null;
			}
			if (lblLink != null) {
				lblLink.Dispose ();
				lblLink = null;
			}
			if (lblMail != null) {
				lblMail.Dispose ();
				lblMail = null;
			}
			if (lblNetworkStatus != null) {
				lblNetworkStatus.Dispose ();
				lblNetworkStatus = null;
			}
			if (lblRefreshQrCodeFail != null) {
				lblRefreshQrCodeFail.Dispose ();
				lblRefreshQrCodeFail = null;
			}
			if (lblShareDesktopTitle != null) {
				lblShareDesktopTitle.Dispose ();
				lblShareDesktopTitle = null;
			}
			if (lblShareTime != null) {
				lblShareTime.Dispose ();
				lblShareTime = null;
			}
			if (lblUsbDevice1 != null) {
				lblUsbDevice1.Dispose ();
				lblUsbDevice1 = null;
			}
			if (lblUsbDevice2 != null) {
				lblUsbDevice2.Dispose ();
				lblUsbDevice2 = null;
			}
			if (lblUsbDevice3 != null) {
				lblUsbDevice3.Dispose ();
				lblUsbDevice3 = null;
			}
			if (lblUsbDevices != null) {
				lblUsbDevices.Dispose ();
				lblUsbDevices = null;
			}
			if (lblUSBPlayTitle != null) {
				lblUSBPlayTitle.Dispose ();
				lblUSBPlayTitle = null;
			}
			if (lblUserAcctType != null) {
				lblUserAcctType.Dispose ();
				lblUserAcctType = null;
			}
			if (lblUserName != null) {
				lblUserName.Dispose ();
				lblUserName = null;
			}
			if (lblUserState != null) {
				lblUserState.Dispose ();
				lblUserState = null;
			}
			if (lineControl != null) {
				lineControl.Dispose ();
				lineControl = null;
			}
			if (lineFull1 != null) {
				lineFull1.Dispose ();
				lineFull1 = null;
			}
			if (lineFull2 != null) {
				lineFull2.Dispose ();
				lineFull2 = null;
			}
			if (lineFull3 != null) {
				lineFull3.Dispose ();
				lineFull3 = null;
			}
			if (lineFullCrop != null) {
				lineFullCrop.Dispose ();
				lineFullCrop = null;
			}
			if (lineHelp != null) {
				lineHelp.Dispose ();
				lineHelp = null;
			}
			if (lineShareBottom != null) {
				lineShareBottom.Dispose ();
				lineShareBottom = null;
			}
			if (lineShareCodeHistory != null) {
				lineShareCodeHistory.Dispose ();
				lineShareCodeHistory = null;
			}
			if (lineTools != null) {
				lineTools.Dispose ();
				lineTools = null;
			}
			if (prgGetQrCode != null) {
				prgGetQrCode.Dispose ();
				prgGetQrCode = null;
			}
			if (scrContent != null) {
				scrContent.Dispose ();
				scrContent = null;
			}
			if (scrDevices != null) {
				scrDevices.Dispose ();
				scrDevices = null;
			}
			if (tbvDevices != null) {
				tbvDevices.Dispose ();
				tbvDevices = null;
			}
			if (txtAirPlayService != null) {
				txtAirPlayService.Dispose ();
				txtAirPlayService = null;
			}
			if (txtContent != null) {
				txtContent.Dispose ();
				txtContent = null;
			}
			if (txtInputShareCode != null) {
				txtInputShareCode.Dispose ();
				txtInputShareCode = null;
			}
			if (txtPopupQC != null) {
				txtPopupQC.Dispose ();
				txtPopupQC = null;
			}
			if (txtQrCode != null) {
				txtQrCode.Dispose ();
				txtQrCode = null;
			}
			if (txtQrTitle != null) {
				txtQrTitle.Dispose ();
				txtQrTitle = null;
			}
			if (txtSharePrompt != null) {
				txtSharePrompt.Dispose ();
				txtSharePrompt = null;
			}
			if (txtUsbHowto != null) {
				txtUsbHowto.Dispose ();
				txtUsbHowto = null;
			}
			if (viewAirPlay != null) {
				viewAirPlay.Dispose ();
				viewAirPlay = null;
			}
			if (viewAirPlayHelper != null) {
				viewAirPlayHelper.Dispose ();
				viewAirPlayHelper = null;
			}
			if (viewAuth != null) {
				viewAuth.Dispose ();
				viewAuth = null;
			}
			if (viewCastPlay != null) {
				viewCastPlay.Dispose ();
				viewCastPlay = null;
			}
			if (viewConnect != null) {
				viewConnect.Dispose ();
				viewConnect = null;
			}
			if (viewCtrlGuid != null) {
				viewCtrlGuid.Dispose ();
				viewCtrlGuid = null;
			}
			if (viewDevice1 != null) {
				viewDevice1.Dispose ();
				viewDevice1 = null;
			}
			if (viewDevice2 != null) {
				viewDevice2.Dispose ();
				viewDevice2 = null;
			}
			if (viewDevice3 != null) {
				viewDevice3.Dispose ();
				viewDevice3 = null;
			}
			if (viewDevices != null) {
				viewDevices.Dispose ();
				viewDevices = null;
			}
			if (viewExitControlTip != null) {
				viewExitControlTip.Dispose ();
				viewExitControlTip = null;
			}
			if (viewFail != null) {
				viewFail.Dispose ();
				viewFail = null;
			}
			if (viewFullCrop != null) {
				viewFullCrop.Dispose ();
				viewFullCrop = null;
			}
			if (viewFullPopTip != null) {
				viewFullPopTip.Dispose ();
				viewFullPopTip = null;
			}
			if (viewFullTools != null) {
				viewFullTools.Dispose ();
				viewFullTools = null;
			}
			if (viewGetTrialGuid != null) {
				viewGetTrialGuid.Dispose ();
				viewGetTrialGuid = null;
			}
			if (viewHelp != null) {
				viewHelp.Dispose ();
				viewHelp = null;
			}
			if (viewInit != null) {
				viewInit.Dispose ();
				viewInit = null;
			}
			if (viewiOSTrust != null) {
				viewiOSTrust.Dispose ();
				viewiOSTrust = null;
			}
			if (viewLivePlay != null) {
				viewLivePlay.Dispose ();
				viewLivePlay = null;
			}
			if (viewLivePlayFirst != null) {
				viewLivePlayFirst.Dispose ();
				viewLivePlayFirst = null;
			}
			if (viewLivePlayStatus != null) {
				viewLivePlayStatus.Dispose ();
				viewLivePlayStatus = null;
			}
			if (viewMain != null) {
				viewMain.Dispose ();
				viewMain = null;
			}
			if (viewNetworkStatus != null) {
				viewNetworkStatus.Dispose ();
				viewNetworkStatus = null;
			}
			if (viewPopupAssist != null) {
				viewPopupAssist.Dispose ();
				viewPopupAssist = null;
			}
			if (viewPopupQC != null) {
				viewPopupQC.Dispose ();
				viewPopupQC = null;
			}
			if (viewQrCodeSub != null) {
				viewQrCodeSub.Dispose ();
				viewQrCodeSub = null;
			}
			if (viewQRCodeSub2 != null) {
				viewQRCodeSub2.Dispose ();
				viewQRCodeSub2 = null;
			}
			if (viewScreenshot != null) {
				viewScreenshot.Dispose ();
				viewScreenshot = null;
			}
			if (viewSelecter != null) {
				viewSelecter.Dispose ();
				viewSelecter = null;
			}
			if (viewSelecterSub != null) {
				viewSelecterSub.Dispose ();
				viewSelecterSub = null;
			}
			if (viewShareCodeInput != null) {
				viewShareCodeInput.Dispose ();
				viewShareCodeInput = null;
			}
			if (viewShareDesktop != null) {
				viewShareDesktop.Dispose ();
				viewShareDesktop = null;
			}
			if (viewTools != null) {
				viewTools.Dispose ();
				viewTools = null;
			}
			if (viewUsbDevices != null) {
				viewUsbDevices.Dispose ();
				viewUsbDevices = null;
			}
			if (viewUsbPlay != null) {
				viewUsbPlay.Dispose ();
				viewUsbPlay = null;
			}
			if (viewUser != null) {
				viewUser.Dispose ();
				viewUser = null;
			}
			if (viewUserBg != null) {
				viewUserBg.Dispose ();
				viewUserBg = null;
			}
		}
	}
}
