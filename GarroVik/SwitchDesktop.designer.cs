using System;
using AppKit;
using CoreGraphics;
using Foundation;
using ObjCRuntime;

namespace GarroVik
{
    [Register ("SwitchDesktop")]
    public class SwitchDesktop : tbNSWindow
    {
        public SwitchDesktop(IntPtr handle) : base(handle)
        {
        }
        
        [Export ("initWithCoder:")]
        public SwitchDesktop (NSCoder coder) : base (coder)
        {
        }

        public override void AwakeFromNib()
        {
            base.AwakeFromNib();
        }
    }
}
