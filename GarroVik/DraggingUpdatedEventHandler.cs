/*
 * Returns the NSDragOperation a table view allows while a drag updates over it.
 */
using AppKit;

namespace GarroVik
{
    public delegate NSDragOperation DraggingUpdatedEventHandler (NSTableView tableView, NSDraggingInfo sender);
}
