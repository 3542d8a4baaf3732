/*
 * Window contract. Every lifecycle hook takes ICWindowEventArgs, and SendAction takes an action
 * name with variadic arguments. The view, window and controllers are exposed read-only. Url is the
 * only settable property.
 */
#pragma warning disable 1591 // 未对公共的可见类型 XXXX 中的公共类型或成员 XXXX 写入 XML 批注

using AppKit;

namespace GarroVik
{
    public interface ICWindow
    {
        void InitControlTitles(ICWindowEventArgs e);

        void Resize(ICWindowEventArgs e);

        void Reload(ICWindowEventArgs e);

        void WhenClose(ICWindowEventArgs e);

        void Active(ICWindowEventArgs e);

        void Deactivate(ICWindowEventArgs e);

        void Load(ICWindowEventArgs e);

        /// <summary>
        /// Because the arguments are params, callers may pass none, and the method then receives an
        /// empty array.
        /// </summary>
        void SendAction(string actionName, params object[] args);

        AirDevice CurrentDevice { get; }

        string Url
        {
            get; set;
        }

        string Identify
        {
            get;
        }

        NSView View
        {
            get;
        }

        bool ShowPushFailedView
        {
            get;
        }

        NSWindow Window { get; }

        NSWindowController WindowController { get; }

        NSViewController ViewController { get; }
    }

}
