// Stand-in for the macOS AppKit framework: NSText, NSTextView and their text system (NSTextStorage, NSLayoutManager,
// NSTextContainer) and the text view delegate, holding only the members this program calls.
// The text is kept in the text storage; layout measures it with the font's metrics.
using System;
using System.Collections.Generic;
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
		public NSText (CGRect frameRect) : base (frameRect) { }

		public virtual string Value { get; set; } = "";
		public virtual NSFont Font { get; set; }
		public virtual NSColor TextColor { get; set; }
		public virtual NSColor BackgroundColor { get; set; }
		public virtual bool DrawsBackground { get; set; } = true;
		public virtual NSTextAlignment Alignment { get; set; }
		public virtual bool Editable { get; set; } = true;
		public virtual bool Selectable { get; set; } = true;
		public virtual bool RichText { get; set; } = true;
		public virtual NSRange SelectedRange { get; set; }

		public virtual void SelectAll (NSObject sender) => SelectedRange = new NSRange (0, Value?.Length ?? 0);
		public virtual void ScrollRangeToVisible (NSRange range) { }
		public override bool AcceptsFirstResponder () => Editable || Selectable;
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
		public NSTextView (CGRect frameRect) : base (frameRect) { }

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
		public virtual NSDictionary LinkTextAttributes { get; set; }
		public virtual NSColor InsertionPointColor { get; set; }
		public virtual NSParagraphStyle DefaultParagraphStyle { get; set; }
		public virtual bool ShouldDrawInsertionPoint => true;

		public virtual NSRange SelectionRange (NSRange proposedCharRange, NSSelectionGranularity granularity) => proposedCharRange;

		public virtual void DidChangeText ()
		{
			(Delegate as NSTextViewDelegate)?.TextDidChange (NSNotification.FromName ("NSTextDidChangeNotification", this));
		}
	}

	[Register ("NSTextStorage", true)]
	public class NSTextStorage : NSMutableAttributedString
	{
		readonly List<NSLayoutManager> managers = new List<NSLayoutManager> ();

		public NSTextStorage (string str) : base (str) { }

		public virtual NSLayoutManager [] LayoutManagers => managers.ToArray ();

		public virtual void AddLayoutManager (NSLayoutManager obj)
		{
			managers.Add (obj);
			obj.TextStorage = this;
		}
	}

	[Register ("NSLayoutManager", true)]
	public class NSLayoutManager : NSObject
	{
		readonly List<NSTextContainer> containers = new List<NSTextContainer> ();

		public virtual NSTextStorage TextStorage { get; internal set; }
		public virtual NSTextContainer [] TextContainers => containers.ToArray ();

		public virtual void AddTextContainer (NSTextContainer container)
		{
			containers.Add (container);
			container.LayoutManager = this;
		}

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
			return s.GetAttribute (NSStringAttributeKey.Font, 0, out _) as NSFont;
		}
	}

	[Register ("NSTextContainer", true)]
	public class NSTextContainer : NSObject
	{
		public NSTextContainer (CGSize size) { Size = size; }

		public virtual CGSize Size { get; set; }
		public virtual nfloat LineFragmentPadding { get; set; } = 5;
		public virtual NSLayoutManager LayoutManager { get; internal set; }
		public virtual NSTextView TextView { get; set; }
	}

	public interface INSTextViewDelegate
	{
	}

	[Register ("NSTextViewDelegate", true)]
	public class NSTextViewDelegate : NSObject, INSTextViewDelegate
	{
		public NSTextViewDelegate () { }
		public NSTextViewDelegate (IntPtr handle) : base (handle) { }

		public virtual bool DoCommandBySelector (NSTextView textView, Selector commandSelector) => false;
		public virtual void DidChangeTypingAttributes (NSNotification notification) { }
		public virtual NSRange WillChangeSelection (NSTextView textView, NSRange oldSelectedCharRange, NSRange newSelectedCharRange) => newSelectedCharRange;
		public virtual void TextDidChange (NSNotification notification) { }
		public virtual bool LinkClicked (NSTextView textView, NSObject link, nuint charIndex) => false;
		public virtual NSMenu MenuForEvent (NSTextView view, NSMenu menu, NSEvent theEvent, nuint charIndex) => menu;
	}
}
