using AppKit;
using Foundation;

namespace GarroVik
{
    [Register ("CastGuideController")]
    partial class CastGuideController
    {
        [Outlet]
        NSButton btnGuid1 { get; set; }

        [Outlet]
        NSButton btnGuid2 { get; set; }

        [Outlet]
        NSButton btnGuid3 { get; set; }

        [Outlet]
        NSButton btnGuid4 { get; set; }

        [Outlet]
        NSButton btnGuid5 { get; set; }

        [Outlet]
        NSButton btnGuidLeft { get; set; }

        [Outlet]
        NSButton btnGuidRight { get; set; }

        [Outlet]
        NSImageView imgGuid1 { get; set; }

        [Outlet]
        NSImageView imgGuid2 { get; set; }

        [Outlet]
        NSImageView imgGuid3 { get; set; }

        [Outlet]
        NSImageView imgGuid4 { get; set; }

        [Outlet]
        NSImageView imgGuid5 { get; set; }

        [Outlet]
        NSTextField lblPrompt { get; set; }

        [Outlet]
        NSTextField lblTitle { get; set; }

        [Outlet]
        NSView viewMain { get; set; }

        [Outlet]
        NSView viewTitle { get; set; }

        void ReleaseDesignerOutlets ()
        {
            if (btnGuid5 != null) {
                btnGuid5.Dispose ();
                btnGuid5 = null;
            }

            if (imgGuid5 != null) {
                imgGuid5.Dispose ();
                imgGuid5 = null;
            }

            if (btnGuid1 != null) {
                btnGuid1.Dispose ();
                btnGuid1 = null;
            }

            if (btnGuid2 != null) {
                btnGuid2.Dispose ();
                btnGuid2 = null;
            }

            if (btnGuid3 != null) {
                btnGuid3.Dispose ();
                btnGuid3 = null;
            }

            if (btnGuid4 != null) {
                btnGuid4.Dispose ();
                btnGuid4 = null;
            }

            if (btnGuidLeft != null) {
                btnGuidLeft.Dispose ();
                btnGuidLeft = null;
            }

            if (btnGuidRight != null) {
                btnGuidRight.Dispose ();
                btnGuidRight = null;
            }

            if (imgGuid1 != null) {
                imgGuid1.Dispose ();
                imgGuid1 = null;
            }

            if (imgGuid2 != null) {
                imgGuid2.Dispose ();
                imgGuid2 = null;
            }

            if (imgGuid3 != null) {
                imgGuid3.Dispose ();
                imgGuid3 = null;
            }

            if (imgGuid4 != null) {
                imgGuid4.Dispose ();
                imgGuid4 = null;
            }

            if (lblPrompt != null) {
                lblPrompt.Dispose ();
                lblPrompt = null;
            }

            if (lblTitle != null) {
                lblTitle.Dispose ();
                lblTitle = null;
            }

            if (viewMain != null) {
                viewMain.Dispose ();
                viewMain = null;
            }

            if (viewTitle != null) {
                viewTitle.Dispose ();
                viewTitle = null;
            }
        }
    }
}
