// Stand-in for the macOS AppKit framework: NSViewController, holding only the members this program calls.
// A controller made with a nib name loads Resources/<name>.xib when its view is first needed, then runs ViewDidLoad.
using System;
using Foundation;

namespace AppKit
{
	[Register ("NSViewController", true)]
	public class NSViewController : NSResponder
	{
		NSView view;
		bool loading;

		public NSViewController () { }
		public NSViewController (IntPtr handle) : base (handle) { }
		[Export ("initWithCoder:")]
		public NSViewController (NSCoder coder) : base (coder) { }
		public NSViewController (string nibNameOrNull, NSBundle nibBundleOrNull)
		{
			NibName = nibNameOrNull;
		}

		public virtual string NibName { get; }

		public virtual NSView View {
			get {
				if (view == null && !loading) {
					loading = true;
					try {
						LoadView ();
					} finally {
						loading = false;
					}
					ViewDidLoad ();
				}
				return view;
			}
			set => view = value;
		}

		// The nib's File's Owner is this controller; its view outlet sets View. With no nib name, the nib named like the class.
		public virtual void LoadView () => NibLoader.Load (NibName ?? GetType ().Name, this);

		public virtual void ViewDidLoad () { }
	}
}
