using Foundation;

namespace GarroVik
{
    [Register("MCSettingController")]
    partial class MCSettingController
    {
        [Outlet]
        AppKit.NSButton btnAirPlayState { get; set; }

        [Outlet]
        AppKit.NSButton btnAllowUsbConnect { get; set; }

        [Outlet]
        AppKit.NSPopUpButton btnAndroidImageQuality { get; set; }

        [Outlet]
        AppKit.NSButton btnAutoStartAirPlay { get; set; }

        [Outlet]
        AppKit.NSButton btnBackCancel { get; set; }

        [Outlet]
        AppKit.NSButton btnBackKey { get; set; }

        [Outlet]
        AppKit.NSButton btnCancelEdit { get; set; }

        [Outlet]
        AppKit.NSButton btnControlCancel { get; set; }

        [Outlet]
        AppKit.NSButton btnControlKey { get; set; }

        [Outlet]
        AppKit.NSButton btnEditName { get; set; }

        [Outlet]
        AppKit.NSButton btnHomeCancel { get; set; }

        [Outlet]
        AppKit.NSButton btnHomeKey { get; set; }

        [Outlet]
        AppKit.NSPopUpButton btnImageFrames { get; set; }

        [Outlet]
        AppKit.NSPopUpButton btnImageQuality { get; set; }

        [Outlet]
        AppKit.NSPopUpButton btnLang { get; set; }

        [Outlet]
        AppKit.NSButton btnNotifyCancel { get; set; }

        [Outlet]
        AppKit.NSButton btnNotifyKey { get; set; }

        [Outlet]
        AppKit.NSButton btnRecentCancel { get; set; }

        [Outlet]
        AppKit.NSButton btnRecentKey { get; set; }

        [Outlet]
        AppKit.NSButton btnSaveName { get; set; }

        [Outlet]
        AppKit.NSButton btnScrollDownCancel { get; set; }

        [Outlet]
        AppKit.NSButton btnScrollDownKey { get; set; }

        [Outlet]
        AppKit.NSButton btnScrollUpCancel { get; set; }

        [Outlet]
        AppKit.NSButton btnScrollUpKey { get; set; }

        [Outlet]
        AppKit.NSButton btnUnlockMouseCancel { get; set; }

        [Outlet]
        AppKit.NSButton btnUnlockMouseKey { get; set; }

        [Outlet]
        AppKit.NSButton chkAutoStartup { get; set; }

        [Outlet]
        AppKit.NSButton chkHideDock { get; set; }

        [Outlet]
        AppKit.NSButton chkMouseDirect { get; set; }

        [Outlet]
        AppKit.NSButton chkOutputVideoInfo { get; set; }

        [Outlet]
        AppKit.NSTextField lblAirPlayState { get; set; }

        [Outlet]
        AppKit.NSTextField lblAirPlayTitle { get; set; }

        [Outlet]
        AppKit.NSTextField lblAllowUsbConnect { get; set; }

        [Outlet]
        AppKit.NSTextField lblAndroidIamgeFrames { get; set; }

        [Outlet]
        AppKit.NSTextField lblAndroidImageQuality { get; set; }

        [Outlet]
        AppKit.NSTextField lblAndroidTitle { get; set; }

        [Outlet]
        AppKit.NSTextField lblAutoStartAirPlay { get; set; }

        [Outlet]
        AppKit.NSTextField lblBackHotkey { get; set; }

        [Outlet]
        AppKit.NSTextField lblControlCenter { get; set; }

        [Outlet]
        AppKit.NSTextField lblDeviceName { get; set; }

        [Outlet]
        AppKit.NSTextField lblHomeHotkey { get; set; }

        [Outlet]
        AppKit.NSTextField lblHotkeyTitle { get; set; }

        [Outlet]
        AppKit.NSTextField lbliOSImageFrames { get; set; }

        [Outlet]
        AppKit.NSTextField lbliOSQuality { get; set; }

        [Outlet]
        AppKit.NSTextField lbliosSupport134 { get; set; }

        [Outlet]
        AppKit.NSTextField lbliOSTitle { get; set; }

        [Outlet]
        AppKit.NSTextField lblLang { get; set; }

        [Outlet]
        AppKit.NSTextField lblMouseModeTitle { get; set; }

        [Outlet]
        AppKit.NSTextField lblMouseRoller { get; set; }

        [Outlet]
        AppKit.NSTextField lblMouseSensitive { get; set; }

        [Outlet]
        AppKit.NSTextField lblNotifyHotkey { get; set; }

        [Outlet]
        AppKit.NSTextField lblRecentHotkey { get; set; }

        [Outlet]
        AppKit.NSTextField lblScrollDownKey { get; set; }

        [Outlet]
        AppKit.NSTextField lblScrollUpKey { get; set; }

        [Outlet]
        AppKit.NSTextField lblTrustTip { get; set; }

        [Outlet]
        AppKit.NSTextField lblUnlockMouse { get; set; }

        [Outlet]
        AppKit.NSTextField lblUnlockMouseTip { get; set; }

        [Outlet]
        AppKit.NSTextField lblUsbPlayPrompt { get; set; }

        [Outlet]
        AppKit.NSBox lineAirPlay { get; set; }

        [Outlet]
        AppKit.NSButton radClickMode { get; set; }

        [Outlet]
        AppKit.NSButton radFrame100 { get; set; }

        [Outlet]
        AppKit.NSButton radFrame120 { get; set; }

        [Outlet]
        AppKit.NSButton radFrame20 { get; set; }

        [Outlet]
        AppKit.NSButton radFrame40 { get; set; }

        [Outlet]
        AppKit.NSButton radFrame60 { get; set; }

        [Outlet]
        AppKit.NSButton radFrame80 { get; set; }

        [Outlet]
        AppKit.NSButton radTouch { get; set; }

        [Outlet]
        AppKit.NSScrollView scrTrust { get; set; }

        [Outlet]
        AppKit.NSSlider sliderMouseMove { get; set; }

        [Outlet]
        AppKit.NSTabView tabView { get; set; }

        [Outlet]
        AppKit.NSTableView tbvNearby { get; set; }

        [Outlet]
        AppKit.NSTabViewItem tviAirPlay { get; set; }

        [Outlet]
        AppKit.NSTabViewItem tviBasic { get; set; }

        [Outlet]
        AppKit.NSTabViewItem tviControl { get; set; }

        [Outlet]
        AppKit.NSTabViewItem tviNearby { get; set; }

        [Outlet]
        AppKit.NSTabViewItem tviUsbConnect { get; set; }

        [Outlet]
        AppKit.NSTextView txtAirPlayDescription { get; set; }

        [Outlet]
        AppKit.NSTextField txtDeviceName { get; set; }

        [Outlet]
        AppKit.NSTextField txtEditDeviceName { get; set; }

        [Outlet]
        AppKit.NSBox viewAndroidFrames { get; set; }

        [Outlet]
        AppKit.NSView viewBackKey { get; set; }

        [Outlet]
        AppKit.NSView viewControlKey { get; set; }

        [Outlet]
        AppKit.NSView viewControlSub { get; set; }

        [Outlet]
        AppKit.NSView viewHomeKey { get; set; }

        [Outlet]
        AppKit.NSView viewNotifyKey { get; set; }

        [Outlet]
        AppKit.NSView viewRecentKey { get; set; }

        [Outlet]
        AppKit.NSView viewScrollDownKey { get; set; }

        [Outlet]
        AppKit.NSView viewScrollUpKey { get; set; }

        [Outlet]
        AppKit.NSView viewUnlockMouseKey { get; set; }

        void ReleaseDesignerOutlets()
        {
            if (txtEditDeviceName != null)
            {
                txtEditDeviceName.Dispose();
                txtEditDeviceName = null;
            }

            if (btnAirPlayState != null)
            {
                btnAirPlayState.Dispose();
                btnAirPlayState = null;
            }

            if (btnAllowUsbConnect != null)
            {
                btnAllowUsbConnect.Dispose();
                btnAllowUsbConnect = null;
            }

            if (btnAndroidImageQuality != null)
            {
                btnAndroidImageQuality.Dispose();
                btnAndroidImageQuality = null;
            }

            if (btnAutoStartAirPlay != null)
            {
                btnAutoStartAirPlay.Dispose();
                btnAutoStartAirPlay = null;
            }

            if (btnBackCancel != null)
            {
                btnBackCancel.Dispose();
                btnBackCancel = null;
            }

            if (btnBackKey != null)
            {
                btnBackKey.Dispose();
                btnBackKey = null;
            }

            if (btnCancelEdit != null)
            {
                btnCancelEdit.Dispose();
                btnCancelEdit = null;
            }

            if (btnControlCancel != null)
            {
                btnControlCancel.Dispose();
                btnControlCancel = null;
            }

            if (btnControlKey != null)
            {
                btnControlKey.Dispose();
                btnControlKey = null;
            }

            if (btnEditName != null)
            {
                btnEditName.Dispose();
                btnEditName = null;
            }

            if (btnHomeCancel != null)
            {
                btnHomeCancel.Dispose();
                btnHomeCancel = null;
            }

            if (btnHomeKey != null)
            {
                btnHomeKey.Dispose();
                btnHomeKey = null;
            }

            if (btnImageFrames != null)
            {
                btnImageFrames.Dispose();
                btnImageFrames = null;
            }

            if (btnImageQuality != null)
            {
                btnImageQuality.Dispose();
                btnImageQuality = null;
            }

            if (btnLang != null)
            {
                btnLang.Dispose();
                btnLang = null;
            }

            if (btnNotifyCancel != null)
            {
                btnNotifyCancel.Dispose();
                btnNotifyCancel = null;
            }

            if (btnNotifyKey != null)
            {
                btnNotifyKey.Dispose();
                btnNotifyKey = null;
            }

            if (btnRecentCancel != null)
            {
                btnRecentCancel.Dispose();
                btnRecentCancel = null;
            }

            if (btnRecentKey != null)
            {
                btnRecentKey.Dispose();
                btnRecentKey = null;
            }

            if (btnSaveName != null)
            {
                btnSaveName.Dispose();
                btnSaveName = null;
            }

            if (btnScrollDownCancel != null)
            {
                btnScrollDownCancel.Dispose();
                btnScrollDownCancel = null;
            }

            if (btnScrollDownKey != null)
            {
                btnScrollDownKey.Dispose();
                btnScrollDownKey = null;
            }

            if (btnScrollUpCancel != null)
            {
                btnScrollUpCancel.Dispose();
                btnScrollUpCancel = null;
            }

            if (btnScrollUpKey != null)
            {
                btnScrollUpKey.Dispose();
                btnScrollUpKey = null;
            }

            if (btnUnlockMouseCancel != null)
            {
                btnUnlockMouseCancel.Dispose();
                btnUnlockMouseCancel = null;
            }

            if (btnUnlockMouseKey != null)
            {
                btnUnlockMouseKey.Dispose();
                btnUnlockMouseKey = null;
            }

            if (chkAutoStartup != null)
            {
                chkAutoStartup.Dispose();
                chkAutoStartup = null;
            }

            if (chkHideDock != null)
            {
                chkHideDock.Dispose();
                chkHideDock = null;
            }

            if (chkMouseDirect != null)
            {
                chkMouseDirect.Dispose();
                chkMouseDirect = null;
            }

            if (chkOutputVideoInfo != null)
            {
                chkOutputVideoInfo.Dispose();
                chkOutputVideoInfo = null;
            }

            if (lblAirPlayState != null)
            {
                lblAirPlayState.Dispose();
                lblAirPlayState = null;
            }

            if (lblAirPlayTitle != null)
            {
                lblAirPlayTitle.Dispose();
                lblAirPlayTitle = null;
            }

            if (lblAllowUsbConnect != null)
            {
                lblAllowUsbConnect.Dispose();
                lblAllowUsbConnect = null;
            }

            if (lblAndroidIamgeFrames != null)
            {
                lblAndroidIamgeFrames.Dispose();
                lblAndroidIamgeFrames = null;
            }

            if (lblAndroidImageQuality != null)
            {
                lblAndroidImageQuality.Dispose();
                lblAndroidImageQuality = null;
            }

            if (lblAndroidTitle != null)
            {
                lblAndroidTitle.Dispose();
                lblAndroidTitle = null;
            }

            if (lblAutoStartAirPlay != null)
            {
                lblAutoStartAirPlay.Dispose();
                lblAutoStartAirPlay = null;
            }

            if (lblBackHotkey != null)
            {
                lblBackHotkey.Dispose();
                lblBackHotkey = null;
            }

            if (lblControlCenter != null)
            {
                lblControlCenter.Dispose();
                lblControlCenter = null;
            }

            if (lblDeviceName != null)
            {
                lblDeviceName.Dispose();
                lblDeviceName = null;
            }

            if (lblHomeHotkey != null)
            {
                lblHomeHotkey.Dispose();
                lblHomeHotkey = null;
            }

            if (lblHotkeyTitle != null)
            {
                lblHotkeyTitle.Dispose();
                lblHotkeyTitle = null;
            }

            if (lbliOSImageFrames != null)
            {
                lbliOSImageFrames.Dispose();
                lbliOSImageFrames = null;
            }

            if (lbliOSQuality != null)
            {
                lbliOSQuality.Dispose();
                lbliOSQuality = null;
            }

            if (lbliosSupport134 != null)
            {
                lbliosSupport134.Dispose();
                lbliosSupport134 = null;
            }

            if (lbliOSTitle != null)
            {
                lbliOSTitle.Dispose();
                lbliOSTitle = null;
            }

            if (lblLang != null)
            {
                lblLang.Dispose();
                lblLang = null;
            }

            if (lblMouseModeTitle != null)
            {
                lblMouseModeTitle.Dispose();
                lblMouseModeTitle = null;
            }

            if (lblMouseRoller != null)
            {
                lblMouseRoller.Dispose();
                lblMouseRoller = null;
            }

            if (lblMouseSensitive != null)
            {
                lblMouseSensitive.Dispose();
                lblMouseSensitive = null;
            }

            if (lblNotifyHotkey != null)
            {
                lblNotifyHotkey.Dispose();
                lblNotifyHotkey = null;
            }

            if (lblRecentHotkey != null)
            {
                lblRecentHotkey.Dispose();
                lblRecentHotkey = null;
            }

            if (lblScrollDownKey != null)
            {
                lblScrollDownKey.Dispose();
                lblScrollDownKey = null;
            }

            if (lblScrollUpKey != null)
            {
                lblScrollUpKey.Dispose();
                lblScrollUpKey = null;
            }

            if (lblTrustTip != null)
            {
                lblTrustTip.Dispose();
                lblTrustTip = null;
            }

            if (lblUnlockMouse != null)
            {
                lblUnlockMouse.Dispose();
                lblUnlockMouse = null;
            }

            if (lblUnlockMouseTip != null)
            {
                lblUnlockMouseTip.Dispose();
                lblUnlockMouseTip = null;
            }

            if (lblUsbPlayPrompt != null)
            {
                lblUsbPlayPrompt.Dispose();
                lblUsbPlayPrompt = null;
            }

            if (lineAirPlay != null)
            {
                lineAirPlay.Dispose();
                lineAirPlay = null;
            }

            if (radClickMode != null)
            {
                radClickMode.Dispose();
                radClickMode = null;
            }

            if (radFrame100 != null)
            {
                radFrame100.Dispose();
                radFrame100 = null;
            }

            if (radFrame120 != null)
            {
                radFrame120.Dispose();
                radFrame120 = null;
            }

            if (radFrame20 != null)
            {
                radFrame20.Dispose();
                radFrame20 = null;
            }

            if (radFrame40 != null)
            {
                radFrame40.Dispose();
                radFrame40 = null;
            }

            if (radFrame60 != null)
            {
                radFrame60.Dispose();
                radFrame60 = null;
            }

            if (radFrame80 != null)
            {
                radFrame80.Dispose();
                radFrame80 = null;
            }

            if (radTouch != null)
            {
                radTouch.Dispose();
                radTouch = null;
            }

            if (scrTrust != null)
            {
                scrTrust.Dispose();
                scrTrust = null;
            }

            if (sliderMouseMove != null)
            {
                sliderMouseMove.Dispose();
                sliderMouseMove = null;
            }

            if (tabView != null)
            {
                tabView.Dispose();
                tabView = null;
            }

            if (tbvNearby != null)
            {
                tbvNearby.Dispose();
                tbvNearby = null;
            }

            if (tviAirPlay != null)
            {
                tviAirPlay.Dispose();
                tviAirPlay = null;
            }

            if (tviBasic != null)
            {
                tviBasic.Dispose();
                tviBasic = null;
            }

            if (tviControl != null)
            {
                tviControl.Dispose();
                tviControl = null;
            }

            if (tviNearby != null)
            {
                tviNearby.Dispose();
                tviNearby = null;
            }

            if (tviUsbConnect != null)
            {
                tviUsbConnect.Dispose();
                tviUsbConnect = null;
            }

            if (txtAirPlayDescription != null)
            {
                txtAirPlayDescription.Dispose();
                txtAirPlayDescription = null;
            }

            if (txtDeviceName != null)
            {
                txtDeviceName.Dispose();
                txtDeviceName = null;
            }

            if (viewAndroidFrames != null)
            {
                viewAndroidFrames.Dispose();
                viewAndroidFrames = null;
            }

            if (viewBackKey != null)
            {
                viewBackKey.Dispose();
                viewBackKey = null;
            }

            if (viewControlKey != null)
            {
                viewControlKey.Dispose();
                viewControlKey = null;
            }

            if (viewControlSub != null)
            {
                viewControlSub.Dispose();
                viewControlSub = null;
            }

            if (viewHomeKey != null)
            {
                viewHomeKey.Dispose();
                viewHomeKey = null;
            }

            if (viewNotifyKey != null)
            {
                viewNotifyKey.Dispose();
                viewNotifyKey = null;
            }

            if (viewRecentKey != null)
            {
                viewRecentKey.Dispose();
                viewRecentKey = null;
            }

            if (viewScrollDownKey != null)
            {
                viewScrollDownKey.Dispose();
                viewScrollDownKey = null;
            }

            if (viewScrollUpKey != null)
            {
                viewScrollUpKey.Dispose();
                viewScrollUpKey = null;
            }

            if (viewUnlockMouseKey != null)
            {
                viewUnlockMouseKey.Dispose();
                viewUnlockMouseKey = null;
            }
        }
    }
}
