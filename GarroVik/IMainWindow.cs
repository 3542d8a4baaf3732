/*
 * Main window contract. It adds and removes notify window controllers by a string identifier and
 * displays notify panels. It also updates the dock tip count and exposes the NSWindow.
 */
#pragma warning disable 1591


namespace GarroVik
{
    public interface IMainWindow
    {
        void ShowDockTipcount(bool loadTipCount);

        void AddNotifyController(string identifier, AppKit.NSWindowController controller);

        void RemoveNotifyController(string identifier);

        void DisplayNotifyWindow(AppKit.NSPanel panel);

        AppKit.NSWindow MainWindow
        {
            get;
        }
    }
}
