/*
 * Image view that returns true from MouseDownCanMoveWindow, letting AppKit treat a mouse-down on
 * it as one that may drag the window.
 */
using System;
using AppKit;
using Foundation;

namespace GarroVik
{
    [Register("tbImageView")]
    public class tbImageView:NSImageView
    {
        public tbImageView()
        {

        }

        public tbImageView(IntPtr handle) : base(handle)
        {

        }

        public override bool MouseDownCanMoveWindow
        {
            get
            {
                return true;
            }
        }

    }


}
