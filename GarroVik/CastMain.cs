/*
 * A window subclass registered with the Objective-C runtime as CastMain, adding only the
 * constructors needed for nib loading.
 */
using System;
using AppKit;
using CoreAnimation;
using Foundation;
using ObjCRuntime;

namespace GarroVik
{
    [Register("CastMain")]
    public class CastMain : tbNSWindow
    {
        public CastMain(IntPtr handle) : base(handle)
        {
        }

        /// <summary>
        /// Exported as initWithCoder: so unarchiving a nib or storyboard can create this window.
        /// </summary>
        [Export("initWithCoder:")]
        public CastMain(NSCoder coder) : base(coder)
        {
        }

        public override void AwakeFromNib()
        {
            base.AwakeFromNib();
        }
    }
}
