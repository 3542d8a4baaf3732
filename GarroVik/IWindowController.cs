/*
 * Controller contract with a notify object, an identifier, busy and moved flags, a main
 * NSWindowController, and Refresh for a new notify object.
 */
using AppKit;
using Foundation;

namespace GarroVik
{
    public interface IWindowController
    {
        object Notify { get; set; }
        string Identifier { get; set; }
        bool IsBusy { get; set; }
        bool HasDidMoved { get; }

        NSWindowController MainController { get; set; }

        void Refresh(object notify);
    }
}
