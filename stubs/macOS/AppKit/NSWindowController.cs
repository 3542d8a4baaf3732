// Stand-in for the macOS AppKit framework: NSWindowController, holding only the members this program calls.
// A controller made with a nib name loads Resources/<name>.xib when its window is first needed, then runs WindowDidLoad.
using System;
using Foundation;

namespace AppKit
{
	[Register ("NSWindowController", true)]
	public class NSWindowController : NSResponder
	{
		NSWindow window;
		bool loading;

		public NSWindowController () { }
		public NSWindowController (IntPtr handle) : base (handle) { }
		[Export ("initWithCoder:")]
		public NSWindowController (NSCoder coder) : base (coder) { }
		public NSWindowController (string windowNibName) { WindowNibName = windowNibName; }

		public virtual string WindowNibName { get; }
		public virtual bool ShouldCascadeWindows { get; set; } = true;
		public virtual bool IsWindowLoaded => window != null;

		public virtual NSWindow Window {
			get {
				if (window == null && WindowNibName != null && !loading) {
					loading = true;
					try {
						LoadWindow ();
					} finally {
						loading = false;
					}
					WindowDidLoad ();
					Console.Error.WriteLine ($"NSWindowController: {GetType ().Name} loaded its window from {WindowNibName}.xib");
				}
				return window;
			}
			set {
				window = value;
				if (value != null)
					value.WindowController = this;
			}
		}

		// The nib's File's Owner is this controller; its window outlet sets Window.
		public virtual void LoadWindow () => NibLoader.Load (WindowNibName, this);

		public virtual void WindowDidLoad () { }

		public virtual void ShowWindow (NSObject sender) => Window?.MakeKeyAndOrderFront (sender);

		public virtual void Close () => window?.Close ();
	}
}
