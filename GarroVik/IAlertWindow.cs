/*
 * Alert window contract: its NSWindow, a loaded flag, and ConfirmShow and OnShow hooks.
 */
using AppKit;

namespace GarroVik
{
    public interface IAlertWindow
    {
        NSWindow DocWindow { get; set; }

        bool IsLoaded { get; set; }

        bool ConfirmShow();

        void OnShow();
    }
}
