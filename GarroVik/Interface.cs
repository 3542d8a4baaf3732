/*
 * Contracts for the app's windows, window controllers, controls and background clients, so callers
 * can drive them without knowing their concrete types. ICWindow is the largest. It exposes the
 * window's view, window, controllers and current AirDevice, and each of its lifecycle hooks takes
 * an ICWindowEventArgs. IClient pairs Start and Stop with a TaskUpdate event of the
 * TaskActionDelegate type.
 */
using Foundation;
using AppKit;
using CoreGraphics;

namespace GarroVik
{
    /// <summary>
    /// Layout contract for a control placed between neighbours. Those neighbours are typed as
    /// object, so any kind of view or control can fill them.
    /// </summary>
    public interface IResizeControl
    {
        CGSize MinimumSize { get; set; }

        object RightSideControl { get; set; }

        object LeftSideControl { get; set; }

        CGRect DockMargin { get; set; }

        CGSize TitleSize { get; }

        bool AutoSize { get; set; }
    }

    public interface IAirMsg
    {
        string PID { get; set; }
        string PIDSrc { get; set; }
        string From { get; set; }
        AirDevice Device { get; set; }
        string PType { get; set; }
        string Identifier { get; set; }

    }

    public interface ICWindow
    {
        NSView View { get; }
        string Url { get; set; }
        NSWindow Window { get; }
        NSWindowController WindowController { get; }
        NSViewController ViewController { get; }
        string Identify { get; }
        AirDevice CurrentDevice { get; }
        bool ShowPushFailedView { get; }

        void InitControlTitles(ICWindowEventArgs e);

        void Resize(ICWindowEventArgs e);

        void Reload(ICWindowEventArgs e);

        void WhenClose(ICWindowEventArgs e);

        void Active(ICWindowEventArgs e);

        void Deactivate(ICWindowEventArgs e);

        void Load(ICWindowEventArgs e);

        /// <summary>
        /// Actions are named by string and their arguments are passed untyped, so caller and
        /// implementer must agree on both.
        /// </summary>
        void SendAction(string actionName, params object[] args);
    }

    public interface IBusinessItemView
    {
        void Active(ICWindowEventArgs e);

        void Deactivate(ICWindowEventArgs e);
    }

    public interface IMainWindow
    {
        NSWindow MainWindow { get; }

        void ShowDockTipcount(bool loadTipCount);

        void AddNotifyController(string identifier, NSWindowController controller);

        void RemoveNotifyController(string identifier);

        void DisplayNotifyWindow(NSPanel panel);
    }
    
    public interface IAlertWindow
    {
        NSWindow DocWindow { get; set; }

        bool ConfirmShow();

        void OnShow();

        bool IsLoaded { get; set; }
    }

    public interface IWindowController
    {
        /// <summary>
        /// Notify and the argument to Refresh are both plain objects, so implementations must cast
        /// them to whatever type they expect.
        /// </summary>
        object Notify { get; set; }

        string Identifier { get; set; }
        
        bool IsBusy { get; set; }

        bool HasDidMoved { get; }

        NSWindowController MainController { get; set; }

        void Refresh(object notify);
    }

    public interface IControl
    {
        bool IsSelected { get; set; }

        NSImage SelectedImage { get; set; }

        NSImage NormalImage { get; set; }

        NSColor SelectedTextColor { get; set; }

        NSColor NormalTextColor { get; set; }

        string ControlType { get; }
    }

    /// <summary>
    /// Consumers subscribe to TaskUpdate to follow the work done between Start and Stop.
    /// </summary>
    public interface IClient
    {
        event TaskActionDelegate TaskUpdate;

        void Start();

        void Stop();
    }
}
