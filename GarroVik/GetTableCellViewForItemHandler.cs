/*
 * Returns the NSView for a given table column and row.
 */
using Foundation;
using AppKit;

namespace GarroVik
{
    public delegate NSView GetTableCellViewForItemHandler(NSTableView tableView, NSTableColumn tableColumn, int row);
}
