// Stand-in for the macOS AppKit framework: NSCell and its kinds (NSActionCell, NSButtonCell, NSTextFieldCell), holding only the members this program calls.
// A cell keeps a control's value, title, image, font and flags; drawing is accepted and does nothing.
using System;
using CoreGraphics;
using Foundation;

namespace AppKit
{
	[Register ("NSCell", true)]
	public class NSCell : NSObject
	{
		string stringValue = "";
		NSAttributedString attributedStringValue;

		public NSCell () { }
		public NSCell (IntPtr handle) : base (handle) { }
		[Export ("initWithCoder:")]
		public NSCell (NSCoder coder) { }

		public virtual void AwakeFromNib () { }

		public virtual string StringValue {
			get => stringValue;
			set { stringValue = value ?? ""; attributedStringValue = null; }
		}

		public virtual NSAttributedString AttributedStringValue {
			get => attributedStringValue ?? new NSAttributedString (stringValue);
			set { attributedStringValue = value; stringValue = value?.Value ?? ""; }
		}

		public virtual string Title { get => StringValue; set => StringValue = value; }
		public virtual NSImage Image { get; set; }
		public virtual NSFont Font { get; set; }
		public virtual NSTextAlignment Alignment { get; set; } = NSTextAlignment.Natural;
		public virtual NSLineBreakMode LineBreakMode { get; set; }
		public virtual bool Enabled { get; set; } = true;
		public virtual bool Editable { get; set; }
		public virtual bool Selectable { get; set; }
		public virtual bool Wraps { get; set; }
		public virtual bool Bordered { get; set; }
		public virtual NSCellStateValue State { get; set; }
		public virtual NSView ControlView { get; set; }
		public virtual NSFormatter Formatter { get; set; }

		public virtual CGSize CellSize => CellSizeForBounds (new CGRect (0, 0, 10000, 10000));

		// Text is measured with the font's metrics; an image takes its size.
		public virtual CGSize CellSizeForBounds (CGRect aRect)
		{
			var text = StringValue;
			var font = Font ?? NSFont.SystemFontOfSize (NSFont.SystemFontSize);
			var size = TextMeasure.Size (text, font, Wraps ? aRect.Width : double.MaxValue);
			if (Image != null) {
				size.Width += Image.Size.Width;
				size.Height = (nfloat) Math.Max (size.Height, Image.Size.Height);
			}
			return new CGSize (Math.Min (size.Width + 4, aRect.Width), Math.Min (size.Height + 2, aRect.Height));
		}

		public virtual CGRect TitleRectForBounds (CGRect theRect) => theRect;
		public virtual CGRect ImageRectForBounds (CGRect theRect) => theRect;

		public virtual void DrawWithFrame (CGRect cellFrame, NSView inView) => DrawInteriorWithFrame (cellFrame, inView);
		public virtual void DrawInteriorWithFrame (CGRect cellFrame, NSView inView) { }
		public virtual void EditWithFrame (CGRect aRect, NSView inView, NSText editor, NSObject delegateObject, NSEvent theEvent) { }
		public virtual void SelectWithFrame (CGRect aRect, NSView inView, NSText editor, NSObject delegateObject, nint selStart, nint selLength) { }
	}

	[Register ("NSActionCell", true)]
	public class NSActionCell : NSCell
	{
		public NSActionCell () { }
		public NSActionCell (IntPtr handle) : base (handle) { }
		public NSActionCell (NSCoder coder) : base (coder) { }
	}

	[Register ("NSButtonCell", true)]
	public class NSButtonCell : NSActionCell
	{
		public NSButtonCell () { Bordered = true; }
		public NSButtonCell (NSCoder coder) : base (coder) { }

		NSAttributedString attributedTitle;

		public override string Title { get => base.Title; set { base.Title = value; attributedTitle = null; } }
		public virtual NSAttributedString AttributedTitle {
			get => attributedTitle ?? new NSAttributedString (Title);
			set { base.Title = value?.Value ?? ""; attributedTitle = value; }
		}
		public virtual NSImage AlternateImage { get; set; }
		public virtual NSCellImagePosition ImagePosition { get; set; }
		public virtual NSBezelStyle BezelStyle { get; set; } = NSBezelStyle.Rounded;
		public virtual NSButtonType ButtonType { get; set; } = NSButtonType.MomentaryPushIn;
		public virtual string KeyEquivalent { get; set; } = "";

		public override CGSize CellSizeForBounds (CGRect aRect)
		{
			var s = base.CellSizeForBounds (aRect);
			return Bordered ? new CGSize (Math.Min (s.Width + 24, aRect.Width), Math.Min (Math.Max (s.Height, 21), aRect.Height)) : s;
		}
	}

	[Register ("NSTextFieldCell", true)]
	public class NSTextFieldCell : NSActionCell
	{
		public NSTextFieldCell () { }
		public NSTextFieldCell (IntPtr handle) : base (handle) { }
		public NSTextFieldCell (NSCoder coder) : base (coder) { }

		public virtual string PlaceholderString { get; set; }
		public virtual NSAttributedString PlaceholderAttributedString { get; set; }
		public virtual NSColor TextColor { get; set; }
		public virtual NSColor BackgroundColor { get; set; }
		public virtual bool DrawsBackground { get; set; }
	}
}
