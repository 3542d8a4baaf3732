// Stand-in for the macOS AppKit framework: text measuring for cells, string drawing and layout, holding only what this
// program needs. Without a font renderer, a glyph's advance follows the system font's average proportions: Latin about
// half an em, wide (CJK) characters a full em; a line is the font's ascender to descender high.
using System;
using CoreGraphics;

namespace AppKit
{
	static class TextMeasure
	{
		internal static double Advance (char c, double size)
		{
			if (c == ' ')
				return size * 0.28;
			if (c >= 0x2E80 && c <= 0xFFEF)
				return size;
			if (char.IsUpper (c) || char.IsDigit (c))
				return size * 0.62;
			return size * 0.52;
		}

		internal static double LineHeight (NSFont font) => Math.Ceiling (font.Ascender - font.Descender);

		// Lines break at new lines and wrap at the width, at a space where there is one.
		internal static CGSize Size (string text, NSFont font, double maxWidth)
		{
			text ??= "";
			double size = font.PointSize, widest = 0, line = 0;
			int lines = 1;
			double sinceSpace = 0;
			foreach (var c in text) {
				if (c == '\n') {
					widest = Math.Max (widest, line);
					line = sinceSpace = 0;
					lines++;
					continue;
				}
				double a = Advance (c, size);
				if (line + a > maxWidth && line > 0) {
					widest = Math.Max (widest, line - sinceSpace);
					line = c == ' ' ? 0 : sinceSpace;
					lines++;
				}
				line += a;
				sinceSpace = c == ' ' ? 0 : sinceSpace + a;
			}
			widest = Math.Max (widest, line);
			return new CGSize (Math.Ceiling (widest), lines * LineHeight (font));
		}
	}
}
