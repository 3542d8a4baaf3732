/*
 * Declares the callback signatures that table views, menus, drag-and-drop, image browsing and task
 * reporting are wired through. Most table callbacks take the table and an int row.
 * UpdateRowColumnSubViewHandler takes its row as nint and its sender as a plain object.
 */
using System;
using System.Collections.Generic;
using Foundation;
using AppKit;

namespace GarroVik
{
    /// <summary>
    /// IClient.TaskUpdate uses this signature, so subscribers receive a TaskInfo as the sender.
    /// </summary>
    public delegate void TaskActionDelegate(TaskInfo sender, EventArgs e);
    public delegate int GetRowHeightHandler(NSTableView tableView, int row);
    public delegate NSView GetTableCellViewForItemHandler(NSTableView tableView, NSTableColumn tableColumn, int row);
    public delegate bool PerformDragOperationEventHandler(NSTableView tableView, NSDraggingInfo sender);
    public delegate bool IsGroupItemHandler(NSTableView tableView, int row);
    public delegate NSTableRowView GetCoreGetRowViewHandler(NSTableView tableView, int row);
    public delegate bool IsHiddenItemHandler(NSTableView tableView, int row);
    public delegate NSDragOperation DraggingUpdatedEventHandler(NSTableView tableView, NSDraggingInfo sender);
    public delegate void UpdateRowColumnSubViewHandler(object sender, NSObject item, NSView subView, nint row);
    public delegate void WillOpenMenuHandler(NSMenu menu, NSEvent theEvent);
    public delegate void DragDelegateForImageBrowser(NSObject sender, List<string> files);
}
