// Stand-in for the macOS WebKit framework: WebFrame, WebFrameView, holding only the members this program calls.
// Loading a request raises, on the main loop, the load events of its view's frame-load delegate:
// started, then failed for a file that is not there, else window object cleared and finished.
using System;
using System.IO;
using AppKit;
using Foundation;

namespace WebKit
{
	public class WebFrame : NSObject
	{
		int loadNumber;

		internal WebFrame (WebView webView)
		{
			WebView = webView;
			FrameView = new WebFrameView ();
		}

		public WebView WebView { get; }
		public WebFrameView FrameView { get; }

		public void LoadRequest (NSUrlRequest request)
		{
			if (request == null)
				throw new ArgumentNullException (nameof (request));
			int number = ++loadNumber;
			BeginInvokeOnMainThread (() => RaiseLoadEvents (request, number));
		}

		public void StopLoading ()
		{
			loadNumber++;
		}

		void RaiseLoadEvents (NSUrlRequest request, int number)
		{
			var d = WebView.FrameLoadDelegate;
			if (d == null || number != loadNumber)
				return;
			d.StartedProvisionalLoad (WebView, this);
			if (number != loadNumber)
				return;
			var url = request.Url;
			if (url != null && url.IsFileUrl && !File.Exists (url.Path)) {
				// NSURLErrorFileDoesNotExist
				d.FailedProvisionalLoad (WebView, new NSError (new NSString ("NSURLErrorDomain"), -1100), this);
				return;
			}
			d.ClearedWindowObject (WebView, WebView.WindowScriptObject, this);
			if (number != loadNumber)
				return;
			d.FinishedLoad (WebView, this);
		}
	}

	public class WebFrameView : NSView
	{
		internal WebFrameView ()
		{
			DocumentView = new NSView ();
		}

		public bool AllowsScrolling { get; set; } = true;
		public NSView DocumentView { get; }
	}
}
