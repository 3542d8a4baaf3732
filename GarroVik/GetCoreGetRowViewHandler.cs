/*
 * Returns the NSTableRowView to use for a given row of a table view.
 */
using Foundation;
using AppKit;

namespace GarroVik
{
    public delegate NSTableRowView GetCoreGetRowViewHandler(NSTableView tableView, int row);
}
