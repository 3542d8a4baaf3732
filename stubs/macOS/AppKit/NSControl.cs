// Stand-in for the macOS AppKit framework: NSControl, holding only the members this program calls.
// A control keeps its value, title and flags in its cell, and its target and action; sending the action raises Activated.
using System;
using CoreGraphics;
using Foundation;
using ObjCRuntime;

namespace AppKit
{
	[Register ("NSControl", true)]
	public class NSControl : NSView
	{
		NSCell cell;

		public NSControl () { }
		public NSControl (IntPtr handle) : base (handle) { }
		[Export ("initWithCoder:")]
		public NSControl (NSCoder coder) : base (coder) { }
		public NSControl (CGRect frameRect) : base (frameRect) { }

		protected virtual NSCell CreateCell () => new NSActionCell ();

		public virtual NSCell Cell {
			get {
				if (cell == null) {
					cell = CreateCell ();
					cell.ControlView = this;
				}
				return cell;
			}
			set {
				cell = value;
				if (value != null)
					value.ControlView = this;
			}
		}

		public virtual string StringValue { get => Cell.StringValue; set { Cell.StringValue = value; NeedsDisplay = true; } }
		public virtual NSAttributedString AttributedStringValue { get => Cell.AttributedStringValue; set { Cell.AttributedStringValue = value; NeedsDisplay = true; } }
		public virtual int IntValue { get => int.TryParse (StringValue, out var v) ? v : (int) DoubleValue; set => StringValue = value.ToString (); }
		public virtual float FloatValue { get => (float) DoubleValue; set => StringValue = value.ToString (System.Globalization.CultureInfo.InvariantCulture); }
		public virtual double DoubleValue {
			get => double.TryParse (StringValue, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out var v) ? v : 0;
			set => StringValue = value.ToString (System.Globalization.CultureInfo.InvariantCulture);
		}
		public virtual bool Enabled { get => Cell.Enabled; set => Cell.Enabled = value; }
		public virtual NSFont Font { get => Cell.Font; set => Cell.Font = value; }
		public virtual NSTextAlignment Alignment { get => Cell.Alignment; set => Cell.Alignment = value; }
		public virtual NSLineBreakMode LineBreakMode { get => Cell.LineBreakMode; set => Cell.LineBreakMode = value; }
		public virtual NSFormatter Formatter { get => Cell.Formatter; set => Cell.Formatter = value; }

		public virtual NSObject Target { get; set; }
		public virtual Selector Action { get; set; }

		public event EventHandler Activated;

		public virtual bool SendAction (Selector theAction, NSObject theTarget)
		{
			bool handled = false;
			if (Activated != null) {
				Activated (this, EventArgs.Empty);
				handled = true;
			}
			if (theAction != null)
				handled |= NSApplication.SharedApplication.SendAction (theAction, theTarget, this);
			return handled;
		}

		public virtual void PerformClick (NSObject sender)
		{
			if (Enabled)
				SendAction (Action, Target);
		}

		// The field editor while the control's text is being edited (only a text field is, NSTextField.cs).
		public virtual NSText CurrentEditor => null;

		// Text editing notifications, sent by a text field's field editor.
		public virtual void DidChange (NSNotification notification) { }
		public virtual void DidEndEditing (NSNotification notification) { }

		public virtual void SizeToFit ()
		{
			var size = Cell.CellSizeForBounds (new CGRect (0, 0, 10000, 10000));
			SetFrameSize (size);
		}
	}
}
