// Stand-in for the macOS WebKit framework: WebView, holding only the members this program calls.
// Pages are not rendered and scripts do not run: the view keeps what it was asked to load (see WebFrame),
// its delegates and the values set on its script object.
using System;
using AppKit;
using CoreGraphics;
using Foundation;

namespace WebKit
{
	[Register ("WebView", true)]
	public class WebView : NSView
	{
		WebScriptObject windowScriptObject;

		public WebView ()
		{
			MainFrame = new WebFrame (this);
		}

		public WebView (IntPtr handle) : base (handle)
		{
			MainFrame = new WebFrame (this);
		}

		public WebFrame MainFrame { get; }
		public WebUIDelegate UIDelegate { get; set; }
		public WebFrameLoadDelegate FrameLoadDelegate { get; set; }

		public WebScriptObject WindowScriptObject => windowScriptObject ??= new WebScriptObject ();

		// Nothing of a page is rendered, so no element has data to put on the pasteboard.
		public void WriteElement (NSDictionary element, NSObject [] pasteboardTypes, NSPasteboard pasteboard) { }
	}
}
