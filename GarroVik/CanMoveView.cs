/*
 * A plain AppKit view that lets a mouse-down on it drag the window, because MouseDownCanMoveWindow
 * always returns true.
 */
using System;
using CoreGraphics;
using Foundation;
using AppKit;

namespace GarroVik
{
    [Register("CanMoveView")]
    public class CanMoveView : NSView
    {
        public CanMoveView() : base()
        {
        }

        public CanMoveView(IntPtr handle) : base(handle) { }

        public override bool MouseDownCanMoveWindow
        {
            get
            {
                return true;
            }
        }
    }
}
