using Foundation;
using System.CodeDom.Compiler;

namespace GarroVik
{
    [Register ("CastReceviceTipController")]
    partial class CastReceviceTipController
    {
        [Outlet]
        AppKit.NSButton btnContinue { get; set; }

        [Outlet]
        AppKit.NSButton btnDontShow { get; set; }

        [Outlet]
        AppKit.NSButton btnRecevice { get; set; }

        [Outlet]
        AppKit.NSImageView imgReceviceGuid { get; set; }

        [Outlet]
        AppKit.NSTextField lblReceviceGuid { get; set; }

        [Outlet]
        AppKit.NSProgressIndicator prgDo { get; set; }

        [Outlet]
        AppKit.NSView viewMain { get; set; }

        void ReleaseDesignerOutlets ()
        {
            if (btnDontShow != null) {
                btnDontShow.Dispose ();
                btnDontShow = null;
            }

            if (btnRecevice != null) {
                btnRecevice.Dispose ();
                btnRecevice = null;
            }

            if (imgReceviceGuid != null) {
                imgReceviceGuid.Dispose ();
                imgReceviceGuid = null;
            }

            if (lblReceviceGuid != null) {
                lblReceviceGuid.Dispose ();
                lblReceviceGuid = null;
            }

            if (prgDo != null) {
                prgDo.Dispose ();
                prgDo = null;
            }

            if (viewMain != null) {
                viewMain.Dispose ();
                viewMain = null;
            }

            if (btnContinue != null) {
                btnContinue.Dispose ();
                btnContinue = null;
            }
        }
    }
}
