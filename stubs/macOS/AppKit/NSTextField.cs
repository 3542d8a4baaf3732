// Stand-in for the macOS AppKit framework: NSTextField and NSSecureTextField, holding only the members this program calls.
// An editable field, once first responder, is edited in a field editor (a text view, its subview, the window's first
// responder): a key inserts text that the field's formatter may accept or rewrite, or runs a command that the editor's and
// then the field's DoCommandBySelector may take; each change raises the editor's TextDidChange and the field's DidChange.
using System;
using Foundation;
using ObjCRuntime;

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

		FieldEditor editor;

		public override NSText CurrentEditor => editor;

		public override string StringValue {
			get => editor?.Value ?? base.StringValue;
			set {
				base.StringValue = value;
				if (editor != null) {
					editor.Value = base.StringValue;
					editor.SelectedRange = new NSRange (editor.Value.Length, 0);
				}
			}
		}

		public override bool Enabled {
			get => base.Enabled;
			set {
				base.Enabled = value;
				if (!value)
					EndEditing ();
			}
		}

		// The whole text is selected as editing starts; a field outside a window (in a menu here) is edited all the same.
		public override bool BecomeFirstResponder ()
		{
			var w = Window;
			if (!Editable || !Enabled)
				return base.BecomeFirstResponder ();
			if (w != null && w.FirstResponder != this && w.FirstResponder != editor)
				return w.MakeFirstResponder (this);
			if (editor == null) {
				editor = new FieldEditor (this) { Value = base.StringValue };
				editor.SelectedRange = new NSRange (0, editor.Value.Length);
				AddSubview (editor);
			}
			if (w != null)
				w.FirstResponder = editor;
			return true;
		}

		void EndEditing ()
		{
			var e = editor;
			if (e == null)
				return;
			editor = null;
			base.StringValue = e.Value;
			e.RemoveFromSuperview ();
			var w = Window;
			if (w?.FirstResponder == e)
				w.FirstResponder = w;
			DidEndEditing (new NSNotification ("NSControlTextDidEndEditingNotification", this));
		}

		sealed class FieldEditor : NSTextView
		{
			readonly NSTextField field;

			public FieldEditor (NSTextField field) { this.field = field; }

			// A selection past the end of the text stops at its end.
			public override NSRange SelectedRange {
				get => base.SelectedRange;
				set {
					nint location = Math.Min (value.Location, Value.Length);
					base.SelectedRange = new NSRange (location, Math.Min (value.Length, Value.Length - location));
				}
			}

			public override bool ResignFirstResponder ()
			{
				field.EndEditing ();
				return true;
			}

			public override void KeyDown (NSEvent theEvent)
			{
				switch (theEvent.Characters) {
				case "\r": case "\n": case "\u0003": Command ("insertNewline:"); break;
				case "\u007f": Command ("deleteBackward:"); break;
				case "\uf728": Command ("deleteForward:"); break;
				default: Replace (SelectedRange, theEvent.Characters); break;
				}
			}

			void Command (string name)
			{
				var selector = new Selector (name);
				if (DoCommandBySelector != null ? DoCommandBySelector (this, selector) : field.DoCommandBySelector?.Invoke (field, this, selector) == true)
					return;
				var r = SelectedRange;
				if (name == "insertNewline:")
					field.SendAction (field.Action, field.Target);
				else if (r.Length > 0)
					Replace (r, "");
				else if (name == "deleteBackward:" && r.Location > 0)
					Replace (new NSRange (r.Location - 1, 1), "");
				else if (name == "deleteForward:" && r.Location < Value.Length)
					Replace (new NSRange (r.Location, 1), "");
			}

			// The formatter sees the proposed text while the old text and selection still stand; a rewrite it returns
			// replaces the text, with the caret at its end.
			void Replace (NSRange range, string text)
			{
				var old = Value;
				var proposed = old.Substring (0, (int) range.Location) + text + old.Substring ((int) (range.Location + range.Length));
				var caret = range.Location + text.Length;
				if (field.Formatter != null && !field.Formatter.IsPartialStringValid (proposed, out var rewritten, out _)) {
					if (rewritten == null)
						return;
					proposed = rewritten;
					caret = rewritten.Length;
				}
				Value = proposed;
				SelectedRange = new NSRange (caret, 0);
				DidChangeText ();
				field.DidChange (new NSNotification ("NSControlTextDidChangeNotification", field));
			}
		}
	}

	[Register ("NSSecureTextField", true)]
	public class NSSecureTextField : NSTextField
	{
		public NSSecureTextField () { }
		public NSSecureTextField (IntPtr handle) : base (handle) { }
	}
}
