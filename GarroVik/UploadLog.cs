/*
 * NSWindow subclass registered under the name UploadLog so the nib can create it; it adds no
 * behavior, and UploadLogController casts its window to this type.
 */
using System;
using SeldeVia;
using AppKit;
using Foundation;

namespace GarroVik
{
    [global::Foundation.Register("UploadLog")]
    public class UploadLog : NSWindow
    {
        public UploadLog(IntPtr handle)
          : base(handle)
        {
        }

        [global::Foundation.Export("initWithCoder:")]
        public UploadLog(NSCoder coder)
          : base(coder)
        {
        }

        public override void AwakeFromNib()
        {
            base.AwakeFromNib();
        }
    }
}
