using Foundation;

namespace GarroVik
{
    [Register ("PhoneVerifyController")]
    partial class PhoneVerifyController
    {
        [Outlet]
        AppKit.NSButton btnClose { get; set; }

        [Outlet]
        AppKit.NSButton btnGotoValid { get; set; }

        [Outlet]
        AppKit.NSButton btnHadValid { get; set; }

        [Outlet]
        AppKit.NSButton btnSwitchAccount { get; set; }

        [Outlet]
        AppKit.NSTextField lblTitle { get; set; }

        [Outlet]
        AppKit.NSProgressIndicator prgDone { get; set; }

        [Outlet]
        AppKit.NSTextView txtPrompt { get; set; }

        [Outlet]
        AppKit.NSView viewMain { get; set; }

        void ReleaseDesignerOutlets ()
        {
            if (btnClose != null) {
                btnClose.Dispose ();
                btnClose = null;
            }

            if (btnGotoValid != null) {
                btnGotoValid.Dispose ();
                btnGotoValid = null;
            }

            if (btnHadValid != null) {
                btnHadValid.Dispose ();
                btnHadValid = null;
            }

            if (btnSwitchAccount != null) {
                btnSwitchAccount.Dispose ();
                btnSwitchAccount = null;
            }

            if (lblTitle != null) {
                lblTitle.Dispose ();
                lblTitle = null;
            }

            if (prgDone != null) {
                prgDone.Dispose ();
                prgDone = null;
            }

            if (txtPrompt != null) {
                txtPrompt.Dispose ();
                txtPrompt = null;
            }

            if (viewMain != null) {
                viewMain.Dispose ();
                viewMain = null;
            }
        }
    }
}
