/*
 * Draws a text field's string with numbered placeholders such as {0} replaced by values, and
 * paints those values in their own color with optional spacing around each one. SetDisplayText
 * stores the template and the values. It drops the values unless each index has a matching
 * placeholder. DrawRect first measures the fully substituted string to place it by the field's
 * alignment. It then draws the string piece by piece, switching between template text in TextColor
 * and values in ValueColor. Two attribute dictionaries are cached. The template one is built on
 * the first draw; the value one is rebuilt after ValueColor changes.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Text.RegularExpressions;
using AppKit;
using CoreGraphics;
using Foundation;
using Serilog;

namespace GarroVik
{
    [Register("tbDrawString")]
    public class tbDrawString : NSTextField
    {
        private NSColor _color;
        private string _displayText;
        /// <summary>
        /// Attributes for template text, built from TextColor and Font on the first draw and kept
        /// from then on.
        /// </summary>
        private NSMutableDictionary _dictStr;
        /// <summary>
        /// Attributes for substituted values; ValueColor sets this to null so the next draw
        /// rebuilds it.
        /// </summary>
        private NSMutableDictionary _dictText;
        private Regex _regex;
        private string[] _values;
        /// <summary>
        /// Never returns null: a missing template reads back as an empty string.
        /// </summary>
        public string DisplayText
        {
            get
            {
                if (_displayText == null)
                {
                    _displayText = "";
                }

                return _displayText;
            }
            set => _displayText = value;
        }

        /// <summary>
        /// An empty array reads back as null, so a null check alone means "no values" here and in
        /// DrawRect.
        /// </summary>
        public string[] Values
        {
            get
            {
                if (_values != null)
                {
                    if (_values.Length == 0)
                    {
                        _values = null;
                    }
                }

                return _values;
            }
            set => _values = value;
        }

        public NSColor ValueColor
        {
            get
            {
                if (_color == null)
                {
                    // Goes through the setter, so along with storing the default it clears the
                    // value attributes and requests a redraw.
                    ValueColor = NSColor.FromDeviceRgba(0.937f, 0.427f, 0.098f, 1);
                }

                return _color;
            }
            set
            {
                _color = value;
                _dictText = null;
                NeedsDisplay = true;
            }
        }

        /// <summary>
        /// Space added on each side of every value, both when measuring the total width and when
        /// advancing the drawing position.
        /// </summary>
        public float ValuePadding { get; set; }

        public tbDrawString()
        {
            Initialize();
        }

        public tbDrawString(IntPtr handle) : base(handle)
        {
            Initialize();
        }

        private void Initialize()
        {
            // A single empty value, so a new control holds a non-null array of length one.
            Values = new[] {""};
        }

        /// <summary>
        /// Lazily builds and caches a pattern matching a brace-wrapped run of digits such as {0} or
        /// {12}.
        /// </summary>
        private Regex AnalysisRegex
        {
            get
            {
                if (_regex == null)
                {
                    _regex = new Regex(@"\{\d+\}");
                }

                return _regex;
            }
        }

        /// <summary>
        /// Example: "Saved {0} of {1}" with ["3","5"] keeps both values. With ["3","5","7"] the
        /// check fails at index 2 and Values becomes null, so the template is drawn as plain text,
        /// braces included.
        /// </summary>
        public void SetDisplayText(string displayText, string[] values)
        {
            DisplayText = displayText;
            Values = values;
            if (values != null)
            {
                for (int i = 0; i < values.Length; i++)
                {
                    if (!DisplayText.Contains("{" + i + "}"))
                    {
                        Values = null;
                        break;
                    }
                }
            }

            NeedsDisplay = true;
        }

        public override void DrawRect(CGRect dirtyRect)
        {
            // The pool releases the temporary NSStrings created during this pass when drawing
            // ends.
            using (var pool=new NSAutoreleasePool())
            {
                try
                {
                    dirtyRect = new CoreGraphics.CGRect(0, 0, Bounds.Width, Bounds.Height);
                    if (_dictStr == null)
                    {
                        _dictStr = getStringDictionary(TextColor, Font);
                    }
                    if(_dictText == null)
                    {
                        _dictText = getStringDictionary(ValueColor, Font);
                    }
                    string str = null;
                    nfloat strWidth = 0;
                    nfloat left = 0;
                    int index = 0;
                    strWidth = 0;
                    str = DisplayText;
                    // This first pass only measures: the substituted string in template
                    // attributes, plus 2 × ValuePadding per value. With the example above and
                    // padding 3, that is the width of "Saved 3 of 5" plus 12.
                    if (Values != null)
                    {
                        index = 0;
                        while (index<Values.Length)
                        {
                            str = str.Replace("{" + index + "}", Values[index]);
                            index++;
                        }

                        using (var sText = new NSString(str))
                        {
                            strWidth += sText.StringSize(_dictStr).Width;
                            strWidth += 2 * ValuePadding * Values.Length;
                        }

                    }
                    else
                    {
                        using (var sText = new NSString(str))
                        {
                            strWidth += sText.StringSize(_dictStr).Width;
                        }
                    }

                    // Only Right and Center shift the start; any other alignment leaves it at 0.
                    // The width is taken from Frame, not Bounds.
                    if (Alignment == NSTextAlignment.Right)
                    {
                        left = Frame.Width - strWidth;
                    }
                    else if (Alignment == NSTextAlignment.Center)
                    {
                        left = (Frame.Width - strWidth) / 2;
                    }
                    else if (Alignment == NSTextAlignment.Left)
                    {
                        left = 0;
                    }

                    // The second pass works on the raw template. For each index it draws the text
                    // before "{index}" in template attributes and then the value in value
                    // attributes, keeping only what follows the placeholder. The example draws
                    // "Saved ", "3", " of ", "5" and leaves "". Each search runs on the remainder,
                    // so placeholders are expected in index order.
                    str = DisplayText;
                    if (Values != null)
                    {
                        try
                        {
                            index = 0;
                            while (index<Values.Length)
                            {
                                var placeholder = "{" + index + "}";
                                var start = 0;
                                // When the placeholder is not in the remaining text, IndexOf gives
                                // -1 and Substring throws. The empty catch then ends the loop, and
                                // whatever is still in str is drawn below.
                                var end = str.IndexOf(placeholder);
                                using (var sText = new NSString(str.Substring(start, end)))
                                {
                                    var w = sText.StringSize(_dictStr).Width;
                                    sText.DrawString(new CGPoint(left, 0), _dictStr);
                                    left = left + w + ValuePadding;
                                }

                                using (var sValue = new NSString(Values[index]))
                                {
                                    var w = sValue.StringSize(_dictText).Width;
                                    sValue.DrawString(new CGPoint(left, 0), _dictText);
                                    left = left + w + ValuePadding;
                                }

                                str = str.Substring(end + placeholder.Length);

                                index++;
                            }
                        }
                        catch
                        {

                        }
                    }

                    // Draws the text after the last placeholder, or the whole template when there
                    // were no values.
                    if (str.Length > 0)
                    {
                        using (var sValue = new NSString(str))
                        {
                            sValue.DrawString(new CGPoint(left, 0), _dictStr);
                        }
                    }
                }
                catch (Exception ex)
                {
                    Log.Warning(ex, "tbDrawString.DrawRect");
                }
            }
        }

        /// <summary>
        /// Builds attributes from the given color and font, plus a paragraph style that copies the
        /// field's alignment and truncates in the middle.
        /// </summary>
        private NSMutableDictionary getStringDictionary(NSObject color, NSObject font)
        {
            var dict = new NSMutableDictionary();
            var style = new NSMutableParagraphStyle();
            style.Alignment = Alignment;
            style.LineBreakMode = NSLineBreakMode.TruncatingMiddle;
            dict.SetValueForKey(color, NSStringAttributeKey.ForegroundColor);
            dict.SetValueForKey(style, NSStringAttributeKey.ParagraphStyle);
            dict.SetValueForKey(font, NSStringAttributeKey.Font);
            return dict;
        }
    }
}
