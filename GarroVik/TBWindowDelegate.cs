/*
 * Turns NSWindowDelegate callbacks into .NET events so callers can subscribe instead of
 * subclassing. It adds three policies: sheets open below a custom title area of TitleViewHeight,
 * zooming is refused unless AllowZoom is set, and resizing can be pinned to MiniSize. Each event
 * is raised with the null-conditional operator, so callbacks without subscribers do nothing.
 */
using AppKit;
using CoreGraphics;
using System;

namespace GarroVik
{
    /// <summary>
    /// Sent with WindowWillResize: the size AppKit proposes and the delegate's MiniSize at that
    /// moment.
    /// </summary>
    public class WindowResizeEventArgs : EventArgs
    {
        public CGSize ToFrameSize
        {
            get;
            set;
        }

        public CGSize MinFrameSize
        {
            get;
            set;
        }
    }

    public class TBWindowDelegate : NSWindowDelegate
    {
        public bool AllowZoom { get; set; }

        /// <summary>
        /// Defaults to true, so resizing passes through until a caller clears it and also sets
        /// MiniSize.
        /// </summary>
        public bool AllowsResize { get; set; } = true;

        public nfloat TitleViewHeight { get; set; }

        /// <summary>
        /// Empty by default, which disables pinning in WillResize whatever AllowsResize says.
        /// </summary>
        public CGSize MiniSize = CGSize.Empty;

        public event EventHandler<Foundation.NSNotification> DidLostFocus;

        public event EventHandler<Foundation.NSNotification> WindowWillClose;

        public event EventHandler<Foundation.NSNotification> WindowDidMove;

        public event EventHandler<Foundation.NSNotification> DidBecomeKeyWindow;

        public event EventHandler<Foundation.NSNotification> WindowDidResize;

        public event EventHandler<WindowResizeEventArgs> WindowWillResize;

        public event EventHandler<Foundation.NSNotification> WindowDidEnterFullScreen;

        public event EventHandler<Foundation.NSNotification> WindowDidExitFullScreen;

        public event EventHandler<Foundation.NSNotification> WindowWillEnterFullScreen;

        public event EventHandler<Foundation.NSNotification> WindowWillExitFullScreen;

        public event EventHandler<Foundation.NSNotification> WindowDidChangeScreen;

        public TBWindowDelegate(nfloat titleViewHeight)
        {
            this.TitleViewHeight = titleViewHeight;
        }

        /// <summary>
        /// The sheet's Y is measured from the window's bottom, so height minus the title height
        /// places sheets just under the title view: a 600-high window with a 40-high title view
        /// attaches sheets at y 560.
        /// </summary>
        public override CGRect WillPositionSheet(NSWindow window, NSWindow sheet, CGRect usingRect)
        {
            usingRect.Y = window.Frame.Height - this.TitleViewHeight;
            return usingRect;
        }

        /// <summary>
        /// AllowZoom defaults to false, so zoom requests are refused until a caller enables it.
        /// </summary>
        public override bool ShouldZoom(NSWindow window, CGRect newFrame)
        {
            return this.AllowZoom;
        }

        public override void DidResignKey(Foundation.NSNotification notification)
        {
            this.DidLostFocus?.Invoke(this, notification);
        }

        public override void WillClose(Foundation.NSNotification notification)
        {
            this.WindowWillClose?.Invoke(this, notification);
        }

        public override void DidMove(Foundation.NSNotification notification)
        {
            this.WindowDidMove?.Invoke(this, notification);
        }

        public override void DidBecomeKey(Foundation.NSNotification notification)
        {
            this.DidBecomeKeyWindow?.Invoke(this, notification);
        }

        public override void DidResize(Foundation.NSNotification notification)
        {
            this.WindowDidResize?.Invoke(this, notification);
        }

        /// <summary>
        /// Subscribers are notified before the size is chosen, and this event passes the window as
        /// sender where the others pass the delegate. Only when MiniSize is set and AllowsResize is
        /// false does the window stay at MiniSize; otherwise the proposed size is accepted
        /// unchanged.
        /// </summary>
        public override CGSize WillResize(NSWindow sender, CGSize toFrameSize)
        {
            this.WindowWillResize?.Invoke(sender, new WindowResizeEventArgs() { ToFrameSize = toFrameSize, MinFrameSize = this.MiniSize });
            //重写size会造成页面错乱
            if (this.MiniSize.IsEmpty || this.AllowsResize)
                return toFrameSize;
            return this.MiniSize;
        }


        public override void DidEnterFullScreen(Foundation.NSNotification notification)
        {
            this.WindowDidEnterFullScreen?.Invoke(this, notification);
        }

        public override void DidExitFullScreen(Foundation.NSNotification notification)
        {
            this.WindowDidExitFullScreen?.Invoke(this, notification);
        }

        public override void WillEnterFullScreen(Foundation.NSNotification notification)
        {
            this.WindowWillEnterFullScreen?.Invoke(this, notification);
        }

        public override void WillExitFullScreen(Foundation.NSNotification notification)
        {
            this.WindowWillExitFullScreen?.Invoke(this, notification);
        }

        public override void DidChangeScreen(Foundation.NSNotification notification)
        {
            this.WindowDidChangeScreen?.Invoke(this, notification);
        }
    }
}
