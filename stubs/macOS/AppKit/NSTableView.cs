// Stand-in for the macOS AppKit framework: NSTableView with its columns, row views and cell views, holding only the members this program calls.
// A view-based table: ReloadData asks the data source for the row count and the delegate for each row's views, and lays
// the rows out top to bottom; selection asks and tells the delegate.
using System;
using System.Collections.Generic;
using System.Linq;
using CoreGraphics;
using Foundation;

namespace AppKit
{
	[Register ("NSTableView", true)]
	public class NSTableView : NSControl
	{
		internal const string SelectionDidChangeNotification = "NSTableViewSelectionDidChangeNotification";

		readonly List<NSTableColumn> columns = new List<NSTableColumn> ();
		readonly List<NSTableRowView> rows = new List<NSTableRowView> ();
		readonly Dictionary<string, Queue<NSView>> reuse = new Dictionary<string, Queue<NSView>> ();
		internal readonly Dictionary<string, Func<NSView>> Prototypes = new Dictionary<string, Func<NSView>> ();
		readonly SortedSet<nint> selected = new SortedSet<nint> ();

		public NSTableView () { }
		public NSTableView (IntPtr handle) : base (handle) { }
		[Export ("initWithCoder:")]
		public NSTableView (NSCoder coder) : base (coder) { }

		public virtual INSTableViewDataSource DataSource { get; set; }
		public virtual INSTableViewDelegate Delegate { get; set; }
		public virtual nfloat RowHeight { get; set; } = 17;
		public virtual bool AllowsEmptySelection { get; set; } = true;
		public virtual bool AllowsMultipleSelection { get; set; }
		public virtual NSColor BackgroundColor { get; set; }
		public override bool IsFlipped => true;

		// The data source's count from the last reload, known while the rows are being made.
		public virtual nint RowCount => rowCount;
		nint rowCount;
		public virtual nint SelectedRow => selected.Count == 0 ? -1 : selected.Min;
		public virtual NSIndexSet SelectedRows => NSIndexSet.FromArray (selected.Select (i => (int) i).ToArray ());

		public virtual NSTableColumn [] TableColumns () => columns.ToArray ();

		public virtual void AddColumn (NSTableColumn tableColumn) => columns.Add (tableColumn);

		public virtual void ReloadData ()
		{
			foreach (var r in rows) {
				foreach (var v in r.Subviews)
					Recycle (v);
				Recycle (r);
				r.RemoveFromSuperview ();
			}
			rows.Clear ();
			var count = (DataSource as NSTableViewDataSource)?.GetRowCount (this) ?? 0;
			rowCount = count;
			var d = Delegate as NSTableViewDelegate;
			double y = 0, width = Frame.Width;
			for (nint row = 0; row < count; row++) {
				var rowView = d?.CoreGetRowView (this, row) ?? new NSTableRowView ();
				double height = d?.GetRowHeight (this, row) ?? RowHeight;
				rowView.Frame = new CGRect (0, y, width, height);
				rowView.Selected = selected.Contains (row);
				double x = 0;
				foreach (var column in columns) {
					var cell = d?.GetViewForItem (this, column, row);
					if (cell != null) {
						cell.Frame = new CGRect (x, 0, column.Width, height);
						rowView.AddSubview (cell);
					}
					x += column.Width;
				}
				rows.Add (rowView);
				AddSubview (rowView);
				y += height;
			}
			selected.RemoveWhere (i => i >= count);
			SetFrameSize (new CGSize (width, Math.Max (y, Superview?.Bounds.Height ?? 0)));
		}

		// The given rows are asked of the delegate again; their cell views are made anew.
		public virtual void ReloadData (NSIndexSet rowIndexes, NSIndexSet columnIndexes)
		{
			var d = Delegate as NSTableViewDelegate;
			foreach (var i in rowIndexes.ToArray ()) {
				var rowView = GetRowView ((nint) i, false);
				if (rowView == null)
					continue;
				foreach (var c in columnIndexes.ToArray ()) {
					if ((int) c >= columns.Count)
						continue;
					var old = GetView ((nint) c, (nint) i, false);
					if (old != null) {
						old.RemoveFromSuperview ();
						Recycle (old);
					}
					var cell = d?.GetViewForItem (this, columns [(int) c], (nint) i);
					if (cell != null) {
						cell.Frame = new CGRect (ColumnX ((int) c), 0, columns [(int) c].Width, rowView.Frame.Height);
						rowView.AddSubview (cell);
					}
				}
			}
		}

		double ColumnX (int column) => columns.Take (column).Sum (c => (double) c.Width);

		// The row and column under a point of this view's coordinates, or -1.
		public virtual nint GetRow (CGPoint point)
		{
			for (int i = 0; i < rows.Count; i++)
				if (point.Y >= rows [i].Frame.Y && point.Y < rows [i].Frame.Bottom)
					return i;
			return -1;
		}

		public virtual nint GetColumn (CGPoint point)
		{
			double x = 0;
			for (int i = 0; i < columns.Count; i++) {
				if (point.X >= x && point.X < x + columns [i].Width)
					return i;
				x += columns [i].Width;
			}
			return -1;
		}

		void Recycle (NSView v)
		{
			if (string.IsNullOrEmpty (v.Identifier))
				return;
			if (!reuse.TryGetValue (v.Identifier, out var q))
				reuse [v.Identifier] = q = new Queue<NSView> ();
			q.Enqueue (v);
		}

		// A view given up by an earlier reload, else one made from the nib's prototype of that identifier, else null.
		public virtual NSView MakeView (string identifier, NSObject owner)
		{
			if (identifier == null)
				return null;
			if (reuse.TryGetValue (identifier, out var q) && q.Count > 0) {
				var v = q.Dequeue ();
				v.RemoveFromSuperview ();
				return v;
			}
			if (Prototypes.TryGetValue (identifier, out var make)) {
				var v = make ();
				v.Identifier = identifier;
				return v;
			}
			return null;
		}

		public virtual NSTableRowView GetRowView (nint row, bool makeIfNecessary) => row >= 0 && row < rows.Count ? rows [(int) row] : null;

		public virtual NSView GetView (nint column, nint row, bool makeIfNecessary)
		{
			var r = GetRowView (row, makeIfNecessary);
			var x = column >= 0 && column < columns.Count ? ColumnX ((int) column) : -1;
			return r?.Subviews.FirstOrDefault (v => v.Frame.X == x);
		}

		public virtual nint RowForView (NSView view)
		{
			for (var v = view; v != null; v = v.Superview)
				if (v is NSTableRowView r && rows.Contains (r))
					return rows.IndexOf (r);
			return -1;
		}

		public virtual void SelectRow (nint row, bool byExtendingSelection)
		{
			if (row < 0 || row >= rows.Count)
				return;
			var d = Delegate as NSTableViewDelegate;
			if (d != null && (!d.SelectionShouldChange (this) || !d.ShouldSelectRow (this, row)))
				return;
			var before = selected.ToArray ();
			if (!byExtendingSelection || !AllowsMultipleSelection)
				selected.Clear ();
			selected.Add (row);
			SelectionChanged (before);
		}

		public virtual void SelectRows (NSIndexSet indexes, bool byExtendingSelection)
		{
			var before = selected.ToArray ();
			if (!byExtendingSelection)
				selected.Clear ();
			foreach (var i in indexes.ToArray ())
				if ((nint) i < rows.Count)
					selected.Add ((nint) i);
			SelectionChanged (before);
		}

		public virtual void DeselectAll (NSObject sender)
		{
			var before = selected.ToArray ();
			selected.Clear ();
			SelectionChanged (before);
		}

		void SelectionChanged (nint [] before)
		{
			for (int i = 0; i < rows.Count; i++)
				rows [i].Selected = selected.Contains (i);
			if (before.SequenceEqual (selected))
				return;
			(Delegate as NSTableViewDelegate)?.SelectionDidChange (new NSNotification (SelectionDidChangeNotification, this));
		}

		public virtual void ScrollRowToVisible (nint row) { }
	}

	[Register ("NSTableColumn", true)]
	public class NSTableColumn : NSObject
	{
		public NSTableColumn () { }

		public virtual string Identifier { get; set; } = "";
		public virtual NSTableHeaderCell HeaderCell { get; set; } = new NSTableHeaderCell ();
		public virtual string Title { get => HeaderCell.Title; set => HeaderCell.Title = value; }
		public virtual nfloat Width { get; set; } = 100;
	}

	[Register ("NSTableHeaderCell", true)]
	public class NSTableHeaderCell : NSTextFieldCell
	{
		public NSTableHeaderCell () { }
	}

	[Register ("NSOutlineView", true)]
	public class NSOutlineView : NSTableView
	{
	}

	[Register ("NSTableRowView", true)]
	public class NSTableRowView : NSView
	{
		public NSTableRowView () { }

		public virtual bool Selected { get; set; }

		public virtual void DrawBackground (CGRect dirtyRect) { }
		public virtual void DrawSelection (CGRect dirtyRect) { }
	}

	[Register ("NSTableCellView", true)]
	public class NSTableCellView : NSView
	{
	}

	public interface INSTableViewDataSource
	{
	}

	public interface INSTableViewDelegate
	{
	}

	[Register ("NSTableViewDataSource", true)]
	public class NSTableViewDataSource : NSObject, INSTableViewDataSource
	{
		public NSTableViewDataSource () { }

		public virtual nint GetRowCount (NSTableView tableView) => 0;
	}

	[Register ("NSTableViewDelegate", true)]
	public class NSTableViewDelegate : NSObject, INSTableViewDelegate
	{
		public NSTableViewDelegate () { }

		public virtual NSView GetViewForItem (NSTableView tableView, NSTableColumn tableColumn, nint row) => null;
		public virtual NSTableRowView CoreGetRowView (NSTableView tableView, nint row) => null;
		public virtual nfloat GetRowHeight (NSTableView tableView, nint row) => tableView.RowHeight;
		public virtual bool IsGroupRow (NSTableView tableView, nint row) => false;
		public virtual bool SelectionShouldChange (NSTableView tableView) => true;
		public virtual bool ShouldSelectRow (NSTableView tableView, nint row) => true;
		public virtual void SelectionDidChange (NSNotification notification) { }
	}
}
