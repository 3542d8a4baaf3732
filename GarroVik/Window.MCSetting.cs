using Foundation;
using System;
using System.CodeDom.Compiler;
using AppKit;
using SeldeVia;

namespace GarroVik
{
    #region MCSetting
    /// <summary>
    /// Registered with Objective-C under this name so the XIB can create it; it has no behaviour of
    /// its own beyond tbNSWindow.
    /// </summary>
    [Register("MCSetting")]
    public class MCSetting : tbNSWindow
    {
        #region Constructors

        public MCSetting()
        {
            this.Initialize();
        }

        // Called when created from unmanaged code
        public MCSetting(IntPtr handle) : base(handle)
        {
            this.Initialize();
        }
        // Called when created directly from a XIB file
        [Export("initWithCoder:")]
        public MCSetting(NSCoder coder) : base(coder)
        {
            this.Initialize();
        }

        // Shared initialization code
        void Initialize()
        {
        }

        void ReleaseDesignerOutlets()
        {
        }

        #endregion
    }
    #endregion
}
