/*
 * Customises an AppKit split view. TBSplitView draws every divider in one fixed colour.
 * TBSplitViewDelegate bounds each divider's position from per-index arrays, gates collapsing,
 * keeps the first pane's size when the whole view resizes, and relays resize notifications as a
 * .NET event.
 */
using System;
using AppKit;
using Foundation;

namespace GarroVik
{
    /// <summary>
    /// The registered name lets nib and storyboard files instantiate this class, which they do
    /// through the IntPtr constructor.
    /// </summary>
    [Register("TBSplitView")]
    public class TBSplitView : NSSplitView
    {
        private NSColor _dividerColor = ThemeColor.FromRgba(222, 222, 222, 1f);

        public TBSplitView(IntPtr handle) : base(handle)
        {
        }
        public TBSplitView()
        {
        }

        /// <summary>
        /// Getter-only override, so the colour is fixed by the field's initial value.
        /// </summary>
        public override NSColor DividerColor
        {
            get
            {
                return _dividerColor;
            }
        }

        private void ReleaseDesignerOutlets()
        {
        }
    }

    public class TBSplitViewDelegate : NSSplitViewDelegate
    {
        public bool AllowsCollapse { get; set; }

        /// <summary>
        /// Minimum width of each Subview.
        /// </summary>
        public float[] MinWidths{get;set;}

        /// <summary>
        /// Maximum width of each subview.
        /// </summary>
        public float[] MaxWidths { get; set; }

        public event EventHandler DidResize;

        public TBSplitViewDelegate()
        {
            this.AllowsCollapse = false;
        }

        /// <summary>
        /// The array value is returned as the divider's absolute coordinate, not as a pane width:
        /// MinWidths {200} keeps divider 0 at or beyond coordinate 200. Dividers without an entry
        /// keep AppKit's proposal.
        /// </summary>
        public override nfloat SetMinCoordinateOfSubview(NSSplitView splitView, nfloat proposedMinimumPosition, nint subviewDividerIndex)
        {
            if (this.MinWidths == null || this.MinWidths.Length <= subviewDividerIndex)
                return proposedMinimumPosition;

            return (nfloat)this.MinWidths[(long)subviewDividerIndex];
        }

        public override nfloat SetMaxCoordinateOfSubview(NSSplitView splitView, nfloat proposedMaximumPosition, nint subviewDividerIndex)
        {
            if (this.MaxWidths == null || this.MaxWidths.Length <= subviewDividerIndex)
                return proposedMaximumPosition;

            return (nfloat)this.MaxWidths[(long)subviewDividerIndex];
        }

        public override bool CanCollapse(NSSplitView splitView, NSView subview)
        {
            return this.AllowsCollapse;
        }

        public override void DidResizeSubviews(NSNotification notification)
        {
            if (this.DidResize != null)
                this.DidResize(this, EventArgs.Empty);
        }

        /// <summary>
        /// Returning false for the first subview makes AppKit leave it at its current size when the
        /// split view resizes, so the other panes absorb the change.
        /// </summary>
        public override bool ShouldAdjustSize(NSSplitView splitView, NSView view)
        {
            return ((object)view != (object)splitView.Subviews[0]);
        }
    }
}
