/*
 * Shared fonts and colors for the UI. The static constructor builds a set of system fonts sized
 * from a 13-point base. CreateFont resolves a named font, falling back to system fonts on an
 * exception and to the default font on a null result. The family used by the size-only overload is
 * fixed in a field that has no setter.
 */
using AppKit;
using Foundation;
using quameVik.CoreFoundation;
using System;

namespace quameVik.CoreModule
{
    public class MyFont
    {
        /// <summary>
        /// Family name used by the size-only CreateFont overload.
        /// </summary>
        private static string _fontFaimly = "Segoe UI";

        private static nfloat _fontSize = 13;

        private static NSFont _fontDefault = null;

        private static NSFont _fontToolTip = null;

        private static NSFont _fontButton = null;

        private static NSFont _fontButtonSelected = null;

        private static NSFont _fontCell = null;

        private static NSFont _fontCellProgress = null;

        /// <summary>
        /// LabelColor and ButtonColor return these two fields, which hold the same RGB value.
        /// </summary>
        private static NSColor cor2 = NSColor.FromRgb(131, 153, 176);

        private static NSColor cor3 = NSColor.FromRgb(131, 153, 176);

        public static string DefaultFontFamily
        {
            get
            {
                return _fontFaimly;
            }
        }

        public static float DefaultFontSize
        {
            get
            {
                return (float)_fontSize;
            }
        }

        public static NSFont DefaultFont
        {
            get
            {
                return _fontDefault;
            }
        }

        public static NSFont DefaultFontToolTip
        {
            get
            {
                return _fontToolTip;
            }
        }

        public static NSFont DefaultFontButton
        {
            get
            {
                return _fontButton;
            }
        }

        public static NSFont DefaultFontButtonSelected
        {
            get
            {
                return _fontButtonSelected;
            }
        }

        public static NSFont DefaultFontCell
        {
            get
            {
                return _fontCell;
            }
        }

        public static NSFont DefaultFontCellProgress
        {
            get
            {
                return _fontCellProgress;
            }
        }

        public static NSColor LabelColor
        {
            get
            {
                return cor2;
            }
        }

        public static NSColor ButtonColor
        {
            get
            {
                return cor3;
            }
        }

        static MyFont()
        {
            // The field initializers are repeated here. The fonts below derive from _fontSize:
            // with 13, buttons and cells get 12 points, and tooltips and progress cells get 11.
            _fontSize = 13;

            _fontDefault = null;
            _fontToolTip = null;
            _fontButton = null;
            _fontButtonSelected = null;
            _fontCell = null;
            _fontCellProgress = null;
            cor2 = NSColor.FromRgb(131, 153, 176);
            cor3 = NSColor.FromRgb(131, 153, 176);

            _fontDefault = NSFont.SystemFontOfSize(_fontSize);

            _fontButton = NSFont.SystemFontOfSize(_fontSize - 1);

            _fontButtonSelected = NSFont.BoldSystemFontOfSize(_fontSize - 1);

            _fontToolTip = NSFont.SystemFontOfSize(_fontSize - 2);

            _fontCell = NSFont.SystemFontOfSize(_fontSize - 1);

            _fontCellProgress = NSFont.SystemFontOfSize(_fontSize - 2);

        }

        public static NSFont CreateFont(float fontSize, bool isBold = false)
        {
            // Uses the fixed family field, so a bold request asks for that family name with "
            // Bold" appended.
            return CreateFont(_fontFaimly, fontSize, isBold);
        }

        public static NSFont CreateFont(string fontName, float fontSize, bool isBold = false)
        {
            NSFont font = null;

            try
            {
                // A bold request appends " Bold" unless the name already ends with it in any
                // letter case; for example, "Segoe UI" becomes "Segoe UI Bold".
                if (isBold && !(fontName.EndsWith(" Bold", StringComparison.OrdinalIgnoreCase)))
                {
                    fontName += " Bold";
                }
                font = NSFont.FromFontName(fontName, (nfloat)fontSize);
            }
            catch (Exception ex)
            {
                // On an exception, the bold or regular system font of the requested size is used
                // and the exception is logged.
                if (isBold)
                {
                    font = NSFont.BoldSystemFontOfSize(fontSize);
                }
                else
                {
                    font = NSFont.SystemFontOfSize(fontSize);
                }
                SeldeVia.Common.LogException(ex.ToString(), "CreateFont");
            }
            finally
            {
                // If the lookup returned null without throwing, the default font is returned
                // instead, ignoring the requested size and bold flag.
                if (font == null)
                {
                    font = _fontDefault;
                }
            }
            return font;
        }
    }
}
