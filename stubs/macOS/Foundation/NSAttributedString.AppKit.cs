// Stand-in for the macOS Foundation framework: AppKit's additions to NSAttributedString (the initializer taking text attributes, size and bounds, drawing), holding only the members this program calls.
// Size measures each character with its run's font as AppKit's text measuring does; drawing draws nothing.
using System;
using AppKit;
using CoreGraphics;

namespace Foundation
{
	public partial class NSAttributedString
	{
		public NSAttributedString (string str,
			NSFont font = null,
			NSColor foregroundColor = null,
			NSColor backgroundColor = null,
			NSColor strokeColor = null,
			NSColor underlineColor = null,
			NSColor strikethroughColor = null,
			NSUnderlineStyle underlineStyle = NSUnderlineStyle.None,
			NSUnderlineStyle strikethroughStyle = NSUnderlineStyle.None,
			NSParagraphStyle paragraphStyle = null,
			float strokeWidth = 0,
			NSObject shadow = null,
			NSUrl link = null,
			bool superscript = false,
			NSObject attachment = null,
			NSLigatureType ligature = NSLigatureType.Default,
			float baselineOffset = 0,
			float kerningAdjustment = 0,
			float obliqueness = 0,
			float expansion = 0,
			NSCursor cursor = null,
			string toolTip = null,
			int characterShape = 0,
			NSObject glyphInfo = null,
			NSArray writingDirection = null,
			bool markedClauseSegment = false,
			NSTextLayoutOrientation verticalGlyphForm = NSTextLayoutOrientation.Horizontal,
			NSObject textAlternatives = null,
			int spellingState = 0)
			: this (str, Attributes (font, foregroundColor, backgroundColor, strokeColor, underlineColor, strikethroughColor,
				underlineStyle, strikethroughStyle, paragraphStyle, strokeWidth, shadow, link, superscript, attachment, ligature,
				baselineOffset, kerningAdjustment, obliqueness, expansion, cursor, toolTip, characterShape, glyphInfo,
				writingDirection, markedClauseSegment, verticalGlyphForm, textAlternatives, spellingState))
		{
		}

		static NSDictionary Attributes (NSFont font, NSColor foregroundColor, NSColor backgroundColor, NSColor strokeColor,
			NSColor underlineColor, NSColor strikethroughColor, NSUnderlineStyle underlineStyle, NSUnderlineStyle strikethroughStyle,
			NSParagraphStyle paragraphStyle, float strokeWidth, NSObject shadow, NSUrl link, bool superscript, NSObject attachment,
			NSLigatureType ligature, float baselineOffset, float kerningAdjustment, float obliqueness, float expansion, NSCursor cursor,
			string toolTip, int characterShape, NSObject glyphInfo, NSArray writingDirection, bool markedClauseSegment,
			NSTextLayoutOrientation verticalGlyphForm, NSObject textAlternatives, int spellingState)
		{
			var d = new NSMutableDictionary ();
			void Put (string key, NSObject value)
			{
				if (value != null)
					d.Add (new NSString (key), value);
			}
			Put ("NSFont", font);
			Put ("NSColor", foregroundColor);
			Put ("NSBackgroundColor", backgroundColor);
			Put ("NSStrokeColor", strokeColor);
			Put ("NSUnderlineColor", underlineColor);
			Put ("NSStrikethroughColor", strikethroughColor);
			Put ("NSUnderline", underlineStyle != NSUnderlineStyle.None ? new NSNumber ((long) underlineStyle) : null);
			Put ("NSStrikethrough", strikethroughStyle != NSUnderlineStyle.None ? new NSNumber ((long) strikethroughStyle) : null);
			Put ("NSParagraphStyle", paragraphStyle);
			Put ("NSStrokeWidth", strokeWidth != 0 ? new NSNumber (strokeWidth) : null);
			Put ("NSShadow", shadow);
			Put ("NSLink", link);
			Put ("NSSuperScript", superscript ? new NSNumber (1) : null);
			Put ("NSAttachment", attachment);
			Put ("NSLigature", ligature != NSLigatureType.Default ? new NSNumber ((long) ligature) : null);
			Put ("NSBaselineOffset", baselineOffset != 0 ? new NSNumber (baselineOffset) : null);
			Put ("NSKern", kerningAdjustment != 0 ? new NSNumber (kerningAdjustment) : null);
			Put ("NSObliqueness", obliqueness != 0 ? new NSNumber (obliqueness) : null);
			Put ("NSExpansion", expansion != 0 ? new NSNumber (expansion) : null);
			Put ("NSCursor", cursor);
			Put ("NSToolTip", toolTip != null ? new NSString (toolTip) : null);
			Put ("NSCharacterShape", characterShape != 0 ? new NSNumber (characterShape) : null);
			Put ("NSGlyphInfo", glyphInfo);
			Put ("NSWritingDirection", writingDirection);
			Put ("NSMarkedClauseSegment", markedClauseSegment ? new NSNumber (1) : null);
			Put ("NSVerticalGlyphForm", verticalGlyphForm != NSTextLayoutOrientation.Horizontal ? new NSNumber ((long) verticalGlyphForm) : null);
			Put ("NSTextAlternatives", textAlternatives);
			Put ("NSSpellingState", spellingState != 0 ? new NSNumber (spellingState) : null);
			return d;
		}

		// The width of the longest line and the height of the lines; a run without a font is in Helvetica 12, as on macOS.
		public CGSize Size => Measure (double.MaxValue);

		// With UsesLineFragmentOrigin the text wraps at the width, as in a text box; otherwise it is one line per line break.
		public CGRect BoundingRectWithSize (CGSize size, NSStringDrawingOptions options)
		{
			var s = Measure ((options & NSStringDrawingOptions.UsesLineFragmentOrigin) != 0 ? size.Width : double.MaxValue);
			return new CGRect (0, 0, s.Width, s.Height);
		}

		// Lines break at new lines and wrap at maxWidth, at the last space where there is one.
		CGSize Measure (double maxWidth)
		{
			double width = 0, line = 0, sinceSpace = 0, height = 0, lineHeight = 0;
			NSFont fallback = null;
			for (int i = 0; i < text.Length; i++) {
				var font = attrs [i].ObjectForKey (FontAttributeName) as NSFont ?? (fallback ??= NSFont.FromFontName ("Helvetica", 12) ?? NSFont.SystemFontOfSize (12));
				var kern = (attrs [i].ObjectForKey (new NSString ("NSKern")) as NSNumber)?.DoubleValue ?? 0;
				lineHeight = Math.Max (lineHeight, TextMeasure.LineHeight (font));
				char c = text [i];
				if (c == '\n') {
					width = Math.Max (width, line);
					height += lineHeight;
					line = sinceSpace = lineHeight = 0;
					continue;
				}
				var a = TextMeasure.Advance (c, font.PointSize) + kern;
				if (line + a > maxWidth && line > 0) {
					width = Math.Max (width, line - sinceSpace);
					height += lineHeight;
					line = c == ' ' ? 0 : sinceSpace;
				}
				line += a;
				sinceSpace = c == ' ' ? 0 : sinceSpace + a;
			}
			if (text.Length > 0 && text [text.Length - 1] != '\n')
				height += lineHeight;
			width = Math.Max (width, line);
			return new CGSize (Math.Ceiling (width), Math.Ceiling (height));
		}

		public void DrawInRect (CGRect rect) { }
	}
}
