using Foundation;

namespace GarroVik
{
    partial class AppDelegate
    {
        [Outlet]
        AppKit.NSMenu mainMenu { get; set; }

        [Outlet]
        AppKit.NSMenuItem mnuGarroVik { get; set; }

        [Outlet]
        AppKit.NSMenuItem mnuChangeAcct { get; set; }

        [Outlet]
        AppKit.NSMenuItem mnuShowHelp { get; set; }

        void ReleaseDesignerOutlets ()
        {
            if (mainMenu != null)
            {
                mainMenu.Dispose();
                mainMenu = null;
            }

            if (mnuGarroVik != null)
            {
                mnuGarroVik.Dispose();
                mnuGarroVik = null;
            }

            if (mnuChangeAcct != null)
            {
                mnuChangeAcct.Dispose();
                mnuChangeAcct = null;
            }

            if (mnuShowHelp != null)
            {
                mnuShowHelp.Dispose();
                mnuShowHelp = null;
            }
        }
    }
}
