// Stand-in for the macOS WebKit framework: WebUIDelegate, WebFrameLoadDelegate, holding only the members this program calls.
using AppKit;
using Foundation;

namespace WebKit
{
	public class WebUIDelegate : NSObject
	{
		public virtual WebView UICreateWebView (WebView sender, NSUrlRequest request) => null;
		public virtual NSMenuItem [] UIGetContextMenuItems (WebView sender, NSDictionary forElement, NSMenuItem [] defaultMenuItems) => defaultMenuItems;
	}

	public class WebFrameLoadDelegate : NSObject
	{
		public virtual void StartedProvisionalLoad (WebView sender, WebFrame forFrame) { }
		public virtual void FailedProvisionalLoad (WebView sender, NSError error, WebFrame forFrame) { }
		public virtual void ClearedWindowObject (WebView webView, WebScriptObject windowObject, WebFrame forFrame) { }
		public virtual void WindowScriptObjectAvailable (WebView webView, WebScriptObject windowScriptObject) { }
		public virtual void WillPerformClientRedirect (WebView sender, NSUrl toUrl, double secondsDelay, NSDate fireDate, WebFrame forFrame) { }
		public virtual void FinishedLoad (WebView sender, WebFrame forFrame) { }
	}
}
