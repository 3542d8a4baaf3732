/*
 * Returns the height as an int for a given table view row.
 */
namespace GarroVik
{
    public delegate int GetRowHeightHandler(AppKit.NSTableView tableView, int row);
}
