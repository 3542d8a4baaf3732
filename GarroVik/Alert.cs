/*
 * A nib-registered window subclass of tbNSWindow that adds no behaviour; its constructors and
 * AwakeFromNib only forward to the base.
 */
using System;
using AppKit;
using Foundation;

namespace GarroVik
{
    [Register("Alert")]
    public class Alert : tbNSWindow
    {
        public Alert(IntPtr handle) : base(handle)
        {
        }

        [Export("initWithCoder:")]
        public Alert(NSCoder coder) : base(coder)
        {
        }

        public override void AwakeFromNib()
        {
            base.AwakeFromNib();
        }
    }
}
