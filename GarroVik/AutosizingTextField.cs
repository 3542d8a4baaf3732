using System;
using AppKit;
using CoreGraphics;
using Foundation;

namespace GarroVik
{
    /// <summary>
    /// Text field that grows and shrinks to fit its text. ObjectItem holds the item being edited
    /// in it, SuperviewFrame the frame of its superview when it was placed (for rescaling).
    /// </summary>
    public class AutosizingTextField : NSTextField
    {
        public AutosizingTextField()
        {
        }

        public AutosizingTextField(IntPtr handle) : base(handle)
        {
        }

        public object ObjectItem { get; set; }

        public CGRect SuperviewFrame { get; set; }

        /// <summary>
        /// The size the cell needs to show the whole text.
        /// </summary>
        public CGSize CellSize
        {
            get
            {
                return Cell.CellSize;
            }
        }

        public void Resize()
        {
            SetFrameSize(CellSize);
        }

        public override void DidChange(NSNotification notification)
        {
            base.DidChange(notification);
            Resize();
        }
    }
}
