// Stand-in for the macOS AppKit framework: text attributes and string drawing, holding only the members this program calls.
// NSStringAttributeKey, NSParagraphStyle and the drawing additions to NSString and NSAttributedString.
// Measuring uses the font in the attributes; drawing draws nothing.
using System;
using CoreGraphics;
using Foundation;

namespace AppKit
{
	public static class NSStringAttributeKey
	{
		public static readonly NSString Font = new NSString ("NSFont");
		public static readonly NSString ForegroundColor = new NSString ("NSColor");
		public static readonly NSString ParagraphStyle = new NSString ("NSParagraphStyle");
		public static readonly NSString UnderlineStyle = new NSString ("NSUnderline");
		public static readonly NSString Link = new NSString ("NSLink");
		public static readonly NSString StrokeWidth = new NSString ("NSStrokeWidth");
		public static readonly NSString Cursor = new NSString ("NSCursor");
		public static readonly NSString Attachment = new NSString ("NSAttachment");
		public static readonly NSString BaselineOffset = new NSString ("NSBaselineOffset");
	}

	[Register ("NSParagraphStyle", true)]
	public class NSParagraphStyle : NSObject
	{
		public NSParagraphStyle () { }

		public static NSParagraphStyle DefaultParagraphStyle => new NSParagraphStyle ();

		public virtual NSTextAlignment Alignment { get; set; } = NSTextAlignment.Natural;
		public virtual NSLineBreakMode LineBreakMode { get; set; }
		public virtual nfloat LineSpacing { get; set; }
		public virtual nfloat ParagraphSpacing { get; set; }
		public virtual nfloat HeadIndent { get; set; }
		public virtual nfloat MinimumLineHeight { get; set; }
		public virtual nfloat MaximumLineHeight { get; set; }

		public override NSObject MutableCopy () => new NSMutableParagraphStyle {
			Alignment = Alignment, LineBreakMode = LineBreakMode, LineSpacing = LineSpacing, ParagraphSpacing = ParagraphSpacing,
			HeadIndent = HeadIndent, MinimumLineHeight = MinimumLineHeight, MaximumLineHeight = MaximumLineHeight
		};
	}

	[Register ("NSMutableParagraphStyle", true)]
	public class NSMutableParagraphStyle : NSParagraphStyle
	{
		public NSMutableParagraphStyle () { }
	}

	public static class NSStringDrawing_NSString
	{
		internal static NSFont FontIn (NSDictionary attributes)
			=> attributes?.ObjectForKey (NSStringAttributeKey.Font) as NSFont ?? NSFont.SystemFontOfSize (NSFont.SystemFontSize);

		public static CGSize StringSize (this NSString This, NSDictionary attributes)
			=> TextMeasure.Size (This?.ToString (), FontIn (attributes), double.MaxValue);

		public static CGRect BoundingRectWithSize (this NSString This, CGSize size, NSStringDrawingOptions options, NSDictionary attributes)
		{
			double width = (options & NSStringDrawingOptions.UsesLineFragmentOrigin) != 0 ? size.Width : double.MaxValue;
			var s = TextMeasure.Size (This?.ToString (), FontIn (attributes), width);
			return new CGRect (0, 0, s.Width, s.Height);
		}

		public static void DrawString (this NSString This, CGPoint point, NSDictionary attributes) { }
		public static void DrawString (this NSString This, CGRect rect, NSDictionary attributes) { }
		public static void DrawString (this NSString This, CGRect rect, NSStringDrawingOptions options, NSDictionary attributes) { }
		public static void DrawInRect (this NSString This, CGRect rect, NSDictionary attributes) { }
		public static void DrawAtPoint (this NSString This, CGPoint point, NSDictionary attributes) { }
	}

	public static class NSStringDrawing_NSAttributedString
	{
		public static void DrawAtPoint (this NSAttributedString This, CGPoint point) { }
	}
}
