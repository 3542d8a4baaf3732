/*
 * Draws and measures single strings in AppKit by turning a font, colour, alignment and style flags
 * into an attribute dictionary, which DrawText and MeasureText both get from CreateTextAttribute.
 * A null font falls back to a 13-point ThemeFont system font in all three methods. DrawText and
 * MeasureText dispose their temporary NSString and dictionary as soon as the draw or measure call
 * returns.
 */
using Foundation;
using AppKit;
using CoreGraphics;

namespace GarroVik
{
    public struct GuiHelper
    {
        public static void DrawText(string strText, NSColor textColor, NSFont textFont, CGRect rectText, NSTextAlignment align = NSTextAlignment.Center, NSLineBreakMode mode = NSLineBreakMode.Clipping, bool isFontBold = false, bool isFontUnderLine = false, NSMutableParagraphStyle dictStyle = null)
        {
            // Null or empty text draws nothing, so no native objects are created for it.
            if (string.IsNullOrEmpty(strText))
            {
                return;
            }


            if(textColor == null)
            {
                textColor = NSColor.Black;
            }

            if(textFont == null)
            {
                textFont = ThemeFont.SystemFontOfSize(13);
            }



            NSMutableDictionary dict = CreateTextAttribute(textFont, textColor, align, mode, isFontBold, isFontUnderLine, dictStyle);
            NSString ns_Text = new NSString(strText);
            // NSString drawing targets the current graphics context, so this must be called while
            // a view or image is drawing, such as inside DrawRect.
            ns_Text.DrawInRect(rectText.ToInt(), dict);

            dict.Dispose();
            ns_Text.Dispose();

        }

        public static CGSize MeasureText(string strText, NSFont textFont)
        {
            CGSize size = CGSize.Empty;

            if (strText == null)
            {
                strText = string.Empty;
            }

            if (textFont == null)
            {
                textFont = ThemeFont.SystemFontOfSize(13);
            }

            NSString ns_Text = new NSString(strText);
            // Colour and alignment do not change the measured size, so fixed values are passed and
            // only the font affects the result.
            NSMutableDictionary dict = CreateTextAttribute(textFont, NSColor.Black, NSTextAlignment.Left);
            size = ns_Text.StringSize(dict);
            dict.Dispose();
            ns_Text.Dispose();


            return size;
        }


        public static NSMutableDictionary CreateTextAttribute(NSFont font, NSColor color, NSTextAlignment align = NSTextAlignment.Left, NSLineBreakMode mode = NSLineBreakMode.Clipping, bool isFontBold = false, bool isFontUnderLine = false, NSMutableParagraphStyle dictStyle = null)
        {
            
            // A caller-supplied paragraph style is changed in place: its alignment and line break
            // mode are overwritten with align and mode, and the same object is stored in the
            // returned dictionary.
            if(dictStyle == null)
            {
                dictStyle = new NSMutableParagraphStyle();
            }
            dictStyle.Alignment = align;
            dictStyle.LineBreakMode = mode;

            if(font == null)
            {
                font = ThemeFont.SystemFontOfSize(13);
            }

            NSMutableDictionary t_Dictionary = new NSMutableDictionary();

            t_Dictionary.SetValueForKey(font, NSStringAttributeKey.Font);
            t_Dictionary.SetValueForKey(color, NSStringAttributeKey.ForegroundColor);
            t_Dictionary.SetValueForKey(dictStyle, NSStringAttributeKey.ParagraphStyle);

            if(isFontBold)
            {
                // Bold is imitated with a negative stroke width, which in AppKit strokes the outline
                // and also fills the glyphs.
                t_Dictionary.SetValueForKey(new NSNumber(-1), NSStringAttributeKey.StrokeWidth);
            }

            if(isFontUnderLine)
            {
                // The value 1 is AppKit's single-line underline style.
                t_Dictionary.SetValueForKey(new NSNumber(1), NSStringAttributeKey.UnderlineStyle);
            }



            return t_Dictionary;


        }
    }







}
