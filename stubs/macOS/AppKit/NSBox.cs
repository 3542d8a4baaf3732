// Stand-in for the macOS AppKit framework: NSBox, holding only the members this program calls.
using System;
using Foundation;

namespace AppKit
{
	[Register ("NSBox", true)]
	public class NSBox : NSView
	{
		NSView content;

		public NSBox () { }
		public NSBox (IntPtr handle) : base (handle) { }
		[Export ("initWithCoder:")]
		public NSBox (NSCoder coder) : base (coder) { }

		public virtual string Title { get; set; } = "";

		public virtual NSView ContentView {
			get => content;
			set {
				content?.RemoveFromSuperview ();
				content = value;
				if (value != null)
					AddSubview (value);
			}
		}
	}
}
