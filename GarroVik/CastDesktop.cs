/*
 * Registers a window class with the Objective-C runtime as CastDesktop; it is built from a native
 * handle or a nib coder and adds no behaviour of its own.
 */
using System;
using Foundation;
using AppKit;
using Serilog.Events;

namespace GarroVik
{
    [Register("CastDesktop")]
    public class CastDesktop : tbNSWindow
    {
        public CastDesktop(IntPtr handle) : base(handle) { }
        [Export("initWithCoder:")]
        public CastDesktop(NSCoder coder) : base(coder) { }
        public override void AwakeFromNib()
        {
            base.AwakeFromNib();
        }
    }
}
