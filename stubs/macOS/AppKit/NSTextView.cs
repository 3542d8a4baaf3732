// Stand-in for the macOS AppKit framework: NSText, NSTextView and their text system, holding only the members this program calls.
// NSTextStorage, NSLayoutManager, NSTextContainer and the text view delegate.
// The text is kept in the text storage; layout measures it with the font's metrics.
using System;
using CoreGraphics;
using Foundation;
using ObjCRuntime;

namespace AppKit
{
	[Register ("NSText", true)]
	public class NSText : NSView
	{
		public NSText () { }
		public NSText (IntPtr handle) : base (handle) { }
		[Export ("initWithCoder:")]
		public NSText (NSCoder coder) : base (coder) { }

		public virtual string Value { get; set; } = "";
		NSFont font;
		// With none set, the text is in the system font, as a text view from a nib has it.
		public virtual NSFont Font { get => font ?? NSFont.SystemFontOfSize (NSFont.SystemFontSize); set => font = value; }
		public virtual NSColor TextColor { get; set; }
		public virtual NSColor BackgroundColor { get; set; }
		public virtual bool DrawsBackground { get; set; } = true;
		public virtual bool Editable { get; set; } = true;
		public virtual bool Selectable { get; set; } = true;
		public virtual NSRange SelectedRange { get; set; }

		public virtual void ScrollRangeToVisible (NSRange range) { }
		public override bool AcceptsFirstResponder () => Editable || Selectable;
		public override bool IsFlipped => true;
	}

	[Register ("NSTextView", true)]
	public class NSTextView : NSText
	{
		NSTextStorage storage;
		NSLayoutManager layout;
		NSTextContainer container;

		public NSTextView () { }
		public NSTextView (IntPtr handle) : base (handle) { }
		[Export ("initWithCoder:")]
		public NSTextView (NSCoder coder) : base (coder) { }

		public virtual NSTextStorage TextStorage => storage ??= new NSTextStorage ("");

		public virtual NSTextContainer TextContainer {
			get {
				if (container == null) {
					container = new NSTextContainer (new CGSize (Frame.Width, 10000000)) { TextView = this };
				}
				return container;
			}
		}

		public virtual NSLayoutManager LayoutManager {
			get {
				if (layout == null) {
					layout = new NSLayoutManager ();
					layout.AddTextContainer (TextContainer);
					TextStorage.AddLayoutManager (layout);
				}
				return layout;
			}
		}

		public override string Value {
			get => TextStorage.Value;
			set => TextStorage.SetString (value ?? "");
		}

		public virtual INSTextViewDelegate Delegate { get; set; }
		// Every text view starts with AppKit's link attributes, so a caller may copy and change them.
		public virtual NSDictionary LinkTextAttributes { get; set; } = new NSDictionary ();
		public virtual NSColor InsertionPointColor { get; set; }
		public virtual NSParagraphStyle DefaultParagraphStyle { get; set; }
		public virtual bool ShouldDrawInsertionPoint => true;
		public virtual bool AutomaticDataDetectionEnabled { get; set; }
		public virtual bool ContinuousSpellCheckingEnabled { get; set; }
		public virtual NSTextViewSelectorCommand DoCommandBySelector { get; set; }

		public event EventHandler TextDidChange;

		public virtual NSRange SelectionRange (NSRange proposedCharRange, NSSelectionGranularity granularity) => proposedCharRange;

		// The character under a point of this view: lines are laid out as the layout manager measures them, from the top.
		public virtual nuint CharacterIndex (CGPoint point)
		{
			var text = Value ?? "";
			var font = Font ?? NSFont.SystemFontOfSize (NSFont.SystemFontSize);
			double lineHeight = TextMeasure.LineHeight (font), width = TextContainer.Size.Width - TextContainer.LineFragmentPadding * 2;
			double y = IsFlipped ? point.Y : Bounds.Height - point.Y;
			double x = point.X - TextContainer.LineFragmentPadding, lineX = 0;
			int line = 0;
			for (int i = 0; i < text.Length; i++) {
				double a = TextMeasure.Advance (text [i], font.PointSize);
				if (text [i] == '\n' || (lineX + a > width && lineX > 0)) {
					if (line == (int) (y / lineHeight))
						return (nuint) i;
					line++;
					lineX = 0;
					if (text [i] == '\n')
						continue;
				}
				if (line == (int) (y / lineHeight) && x < lineX + a)
					return (nuint) i;
				lineX += a;
			}
			return (nuint) text.Length;
		}

		// A click on a link run: the delegate's LinkClicked gets it; one it does not take, if a URL, the workspace opens.
		public virtual void ClickedOnLink (NSObject link, nuint charIndex)
		{
			if (!((Delegate as NSTextViewDelegate)?.LinkClicked (this, link, charIndex) ?? false) && link is NSUrl url)
				NSWorkspace.SharedWorkspace.OpenUrl (url);
		}

		public virtual void DidChangeText ()
		{
			(Delegate as NSTextViewDelegate)?.TextDidChange (new NSNotification ("NSTextDidChangeNotification", this));
			TextDidChange?.Invoke (this, EventArgs.Empty);
		}
	}

	public delegate bool NSTextViewSelectorCommand (NSTextView textView, Selector commandSelector);

	[Register ("NSTextStorage", true)]
	public class NSTextStorage : NSMutableAttributedString
	{
		public NSTextStorage (string str) : base (str) { }

		public virtual void AddLayoutManager (NSLayoutManager obj) => obj.TextStorage = this;
	}

	[Register ("NSLayoutManager", true)]
	public class NSLayoutManager : NSObject
	{
		public virtual NSTextStorage TextStorage { get; internal set; }

		public virtual void AddTextContainer (NSTextContainer container) { }

		public virtual void EnsureLayoutForTextContainer (NSTextContainer container) { }

		// The text wraps at the container's width (less its padding); its font is the storage's first font, else the text
		// view's, else the system font.
		public virtual CGRect GetUsedRectForTextContainer (NSTextContainer container)
		{
			var text = TextStorage?.Value ?? "";
			var font = FontOf (TextStorage) ?? container.TextView?.Font ?? NSFont.SystemFontOfSize (NSFont.SystemFontSize);
			double pad = container.LineFragmentPadding * 2;
			var size = TextMeasure.Size (text, font, Math.Max (1, container.Size.Width - pad));
			return new CGRect (0, 0, size.Width + pad, size.Height);
		}

		static NSFont FontOf (NSTextStorage s)
		{
			if (s == null || s.Length == 0)
				return null;
			return s.GetAttributes (0, out _)?.ObjectForKey (NSStringAttributeKey.Font) as NSFont;
		}
	}

	[Register ("NSTextContainer", true)]
	public class NSTextContainer : NSObject
	{
		public NSTextContainer (CGSize size) { Size = size; }

		public virtual CGSize Size { get; set; }
		public virtual nfloat LineFragmentPadding { get; set; } = 5;
		public virtual NSTextView TextView { get; set; }
	}

	public interface INSTextViewDelegate
	{
	}

	[Register ("NSTextViewDelegate", true)]
	public class NSTextViewDelegate : NSObject, INSTextViewDelegate
	{
		public NSTextViewDelegate () { }

		public virtual bool DoCommandBySelector (NSTextView textView, Selector commandSelector) => false;
		public virtual void DidChangeTypingAttributes (NSNotification notification) { }
		public virtual NSRange WillChangeSelection (NSTextView textView, NSRange oldSelectedCharRange, NSRange newSelectedCharRange) => newSelectedCharRange;
		public virtual void TextDidChange (NSNotification notification) { }
		public virtual bool LinkClicked (NSTextView textView, NSObject link, nuint charIndex) => false;
		public virtual NSMenu MenuForEvent (NSTextView view, NSMenu menu, NSEvent theEvent, nuint charIndex) => menu;
	}
}
