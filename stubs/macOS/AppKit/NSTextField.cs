// Stand-in for the macOS AppKit framework: NSTextField and NSSecureTextField, holding only the members this program calls.
using System;
using Foundation;

namespace AppKit
{
	public delegate bool NSControlCommand (NSControl control, NSTextView textView, ObjCRuntime.Selector commandSelector);

	[Register ("NSTextField", true)]
	public class NSTextField : NSControl
	{
		public NSTextField () { }
		public NSTextField (IntPtr handle) : base (handle) { }
		[Export ("initWithCoder:")]
		public NSTextField (NSCoder coder) : base (coder) { }

		protected override NSCell CreateCell () => new NSTextFieldCell ();

		public new NSTextFieldCell Cell { get => (NSTextFieldCell) base.Cell; set => base.Cell = value; }

		public virtual NSColor TextColor { get => Cell.TextColor; set { Cell.TextColor = value; NeedsDisplay = true; } }
		public virtual NSColor BackgroundColor { get => Cell.BackgroundColor; set => Cell.BackgroundColor = value; }
		public virtual bool DrawsBackground { get => Cell.DrawsBackground; set => Cell.DrawsBackground = value; }
		public virtual bool Editable { get => Cell.Editable; set => Cell.Editable = value; }
		public virtual bool Selectable { get => Cell.Selectable; set => Cell.Selectable = value; }
		public virtual bool Bordered { get => Cell.Bordered; set => Cell.Bordered = value; }
		public virtual string PlaceholderString { get => Cell.PlaceholderString; set => Cell.PlaceholderString = value; }

		public virtual NSControlCommand DoCommandBySelector { get; set; }

		public override bool AcceptsFirstResponder () => Editable || Selectable;
	}

	[Register ("NSSecureTextField", true)]
	public class NSSecureTextField : NSTextField
	{
		public NSSecureTextField () { }
		public NSSecureTextField (IntPtr handle) : base (handle) { }
	}
}
