// Stand-in for the macOS AppKit framework: NSPanel and NSOpenPanel, holding only the members this program calls.
// No one chooses a file here: an open panel's sheet ends as cancelled.
using System;
using CoreGraphics;
using Foundation;

namespace AppKit
{
	[Register ("NSPanel", true)]
	public class NSPanel : NSWindow
	{
		public NSPanel () { }
		public NSPanel (IntPtr handle) : base (handle) { }
		[Export ("initWithCoder:")]
		public NSPanel (NSCoder coder) : base (coder) { }
		public NSPanel (CGRect contentRect, NSWindowStyle aStyle, NSBackingStore bufferingType, bool deferCreation) : base (contentRect, aStyle, bufferingType, deferCreation) { }

		public virtual bool FloatingPanel { get; set; }
		public virtual bool BecomesKeyOnlyIfNeeded { get; set; }
	}

	[Register ("NSOpenPanel", true)]
	public class NSOpenPanel : NSPanel
	{
		public NSOpenPanel () { }

		public virtual bool AllowsMultipleSelection { get; set; }
		public virtual bool AllowsOtherFileTypes { get; set; }
		public virtual bool CanChooseDirectories { get; set; }
		public virtual bool CanCreateDirectories { get; set; }
		public virtual bool CanChooseFiles { get; set; } = true;
		public virtual string [] AllowedFileTypes { get; set; }
		public virtual NSUrl Url { get; private set; }

		public virtual void BeginSheet (NSWindow window, Action<nint> resultHandler)
		{
			MainLoop.Post (() => resultHandler?.Invoke (0));
		}
	}
}
