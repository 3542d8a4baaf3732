// Stand-in for the macOS AppKit framework: NSTextField and NSSecureTextField, holding only the members this program calls.
using System;
using CoreGraphics;
using Foundation;

namespace AppKit
{
	[Register ("NSTextField", true)]
	public class NSTextField : NSControl
	{
		public NSTextField () { }
		public NSTextField (IntPtr handle) : base (handle) { }
		[Export ("initWithCoder:")]
		public NSTextField (NSCoder coder) : base (coder) { }
		protected NSTextField (NSObjectFlag t) : base (t) { }
		public NSTextField (CGRect frameRect) : base (frameRect) { Editable = true; Selectable = true; Bezeled = true; }

		protected override NSCell CreateCell () => new NSTextFieldCell ();

		public new NSTextFieldCell Cell { get => (NSTextFieldCell) base.Cell; set => base.Cell = value; }

		public virtual NSColor TextColor { get => Cell.TextColor; set { Cell.TextColor = value; NeedsDisplay = true; } }
		public virtual NSColor BackgroundColor { get => Cell.BackgroundColor; set => Cell.BackgroundColor = value; }
		public virtual bool DrawsBackground { get => Cell.DrawsBackground; set => Cell.DrawsBackground = value; }
		public virtual bool Editable { get => Cell.Editable; set => Cell.Editable = value; }
		public virtual bool Selectable { get => Cell.Selectable; set => Cell.Selectable = value; }
		public virtual bool Bezeled { get => Cell.Bezeled; set => Cell.Bezeled = value; }
		public virtual bool Bordered { get => Cell.Bordered; set => Cell.Bordered = value; }
		public virtual string PlaceholderString { get => Cell.PlaceholderString; set => Cell.PlaceholderString = value; }
		public virtual NSAttributedString PlaceholderAttributedString { get => Cell.PlaceholderAttributedString; set => Cell.PlaceholderAttributedString = value; }

		// The field editor while the field is being edited; nobody types here, so there is none.
		public virtual NSText CurrentEditor => null;

		public override bool AcceptsFirstResponder () => Editable || Selectable;
	}

	[Register ("NSSecureTextField", true)]
	public class NSSecureTextField : NSTextField
	{
		public NSSecureTextField () { }
		public NSSecureTextField (IntPtr handle) : base (handle) { }
		[Export ("initWithCoder:")]
		public NSSecureTextField (NSCoder coder) : base (coder) { }
		public NSSecureTextField (CGRect frameRect) : base (frameRect) { }
	}
}
