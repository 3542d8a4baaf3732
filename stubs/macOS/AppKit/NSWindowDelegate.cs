// Stand-in for the macOS AppKit framework: NSWindowDelegate, holding only the members this program calls.
using CoreGraphics;
using Foundation;

namespace AppKit
{
	public interface INSWindowDelegate
	{
	}

	[Register ("NSWindowDelegate", true)]
	public class NSWindowDelegate : NSObject, INSWindowDelegate
	{
		internal const string WillCloseNotification = "NSWindowWillCloseNotification";
		internal const string DidMoveNotification = "NSWindowDidMoveNotification";
		internal const string DidResizeNotification = "NSWindowDidResizeNotification";
		internal const string DidBecomeKeyNotification = "NSWindowDidBecomeKeyNotification";
		internal const string DidResignKeyNotification = "NSWindowDidResignKeyNotification";
		internal const string WillEnterFullScreenNotification = "NSWindowWillEnterFullScreenNotification";
		internal const string DidEnterFullScreenNotification = "NSWindowDidEnterFullScreenNotification";
		internal const string WillExitFullScreenNotification = "NSWindowWillExitFullScreenNotification";
		internal const string DidExitFullScreenNotification = "NSWindowDidExitFullScreenNotification";

		public NSWindowDelegate () { }

		public virtual CGRect WillPositionSheet (NSWindow window, NSWindow sheet, CGRect usingRect) => usingRect;
		public virtual CGSize WillResize (NSWindow sender, CGSize toFrameSize) => toFrameSize;
		public virtual bool ShouldZoom (NSWindow window, CGRect newFrame) => true;
		public virtual void WillClose (NSNotification notification) { }
		public virtual void DidMove (NSNotification notification) { }
		public virtual void DidResize (NSNotification notification) { }
		public virtual void DidBecomeKey (NSNotification notification) { }
		public virtual void DidResignKey (NSNotification notification) { }
		public virtual void WillEnterFullScreen (NSNotification notification) { }
		public virtual void DidEnterFullScreen (NSNotification notification) { }
		public virtual void WillExitFullScreen (NSNotification notification) { }
		public virtual void DidExitFullScreen (NSNotification notification) { }
		public virtual void DidChangeScreen (NSNotification notification) { }

		internal void Deliver (string name, NSNotification n)
		{
			switch (name) {
			case WillCloseNotification: WillClose (n); break;
			case DidMoveNotification: DidMove (n); break;
			case DidResizeNotification: DidResize (n); break;
			case DidBecomeKeyNotification: DidBecomeKey (n); break;
			case DidResignKeyNotification: DidResignKey (n); break;
			case WillEnterFullScreenNotification: WillEnterFullScreen (n); break;
			case DidEnterFullScreenNotification: DidEnterFullScreen (n); break;
			case WillExitFullScreenNotification: WillExitFullScreen (n); break;
			case DidExitFullScreenNotification: DidExitFullScreen (n); break;
			}
		}
	}
}
