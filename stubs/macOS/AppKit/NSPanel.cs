// Stand-in for the macOS AppKit framework: NSPanel and NSOpenPanel, holding only the members this program calls.
// An open panel's sheet stays on its window until the user clicks Open (ok:), which takes the file named in the folder shown.
using System;
using System.IO;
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
		public virtual NSUrl DirectoryUrl { get; set; }
		public virtual string NameFieldStringValue { get; set; }

		Action<nint> result;

		public virtual void BeginSheet (NSWindow window, Action<nint> resultHandler)
		{
			result = resultHandler;
			NSApplication.SharedApplication.BeginSheet (this, window, () => OrderOut (this));
		}

		[Export ("ok:")]
		public virtual void Ok (NSObject sender)
		{
			Url = NSUrl.FromFilename (Path.Combine (DirectoryUrl?.Path ?? "", NameFieldStringValue ?? ""));
			NSApplication.SharedApplication.EndSheet (this);
			var handler = result;
			result = null;
			handler?.Invoke (1);
		}
	}
}
