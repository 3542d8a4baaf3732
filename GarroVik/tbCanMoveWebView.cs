/*
 * WebView subclass whose mouse-downs may move the window and whose hit testing HitTestHandler can
 * take over.
 */
using Foundation;
using AppKit;
using CoreGraphics;
using System;
using WebKit;

namespace GarroVik
{
    [Register ("tbCanMoveWebView")]
    public class tbCanMoveWebView : WebView
    {
        public tbCanMoveWebView()
        {
        }

        public tbCanMoveWebView (IntPtr handle) : base (handle)
		{
		}

        public override bool MouseDownCanMoveWindow
        {
            get
            {
                return true;
            }
        }

        public event HitTestDelegate HitTestHandler;

        /// <summary>
        /// A non-null view from the handler wins, and null falls back to WebView's own hit test.
        /// With several handlers, only the last return value is used.
        /// </summary>
        public override NSView HitTest(CGPoint aPoint)
        {
            NSView result = null;
            if (HitTestHandler != null)
            {
                result = HitTestHandler(aPoint);
            }
            if (result == null)
            {
                result = base.HitTest(aPoint);
            }
            return result;
        }
        void ReleaseDesignerOutlets()
		{
		}
    }
}
