using System.CodeDom.Compiler;
using AppKit;
using Foundation;

namespace GarroVik
{
    [Register ("CastShareHistory")]
    public class CastShareHistory : NSView
    {
        public CastShareHistory (System.IntPtr handle) : base (handle)
        {
            Initialize();
        }

        [Export ("initWithCoder:")]
        public CastShareHistory (NSCoder coder) : base (coder)
        {
            Initialize();
        }

        private void Initialize()
        {
        }

        public CastShareHistoryController Controller { get; set; }
    }
}
