/*
 * Delegate type for handling a drag dropped onto an NSTableView.
 */
using AppKit;

namespace GarroVik
{
    public delegate void AcceptDropDelegateForTableView(NSTableView tableView, NSDraggingInfo info);
}
