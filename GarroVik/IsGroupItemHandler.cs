/*
 * Predicate that decides whether a table view row is a group row.
 */
using AppKit;
using Foundation;

namespace GarroVik
{
    public delegate bool IsGroupItemHandler(AppKit.NSTableView tableView, int row);
}
