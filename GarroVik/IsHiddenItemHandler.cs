/*
 * Predicate that decides whether a table view row is hidden.
 */
using AppKit;
using Foundation;

namespace GarroVik
{
    public delegate bool IsHiddenItemHandler(AppKit.NSTableView tableView, int row);
}
