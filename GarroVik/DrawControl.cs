/*
 * Holds the settings for one drawable element of a kind given by DrawControlTypeEnum. These cover
 * content, alignment, font, color, margins, button images and position, geometry values, link
 * nodes and an attribute dictionary. Every constructor chains down to the parameterless one, which
 * sets the defaults, so each overload only overrides the values it takes. InButtonRect hit-tests a
 * point against ButtonPosition. Dispose releases the native objects the instance holds and drops
 * its references.
 */
using AppKit;
using CoreGraphics;
using Foundation;
using ImageIO;
using System.Collections.Generic;

namespace GarroVik
{
    public class DrawControl
    {
        public object Content { get; set; }

        public NSTextAlignment Alignment { get; set; }

        public NSFont TextFont { get; set; }

        public NSColor TextColor { get; set; }

        public bool IsInitial { get; set; }

        public CGRect Margin { get; set; }

        public bool IsReferenceMargin { get; set; }

        public float ReferenceMarginWidth { get; set; }

        public DrawControlTypeEnum DrawType { get; set; }

        public CGImageSource CGIImage { get; set; }

        public NSImage ButtonBackground { get; set; }

        public string ButtonSplit { get; set; }

        public NSImage ButtonImage { get; set; }

        public NSImageAlignment ButtonImageAlignment { get; set; }

        public CGRect ButtonPosition { get; set; }

        public float ButtonWidthSeparated { get; set; }

        public float ButtonHeightSeparated { get; set; }

        public DrawControlButtonBackgroundStyle ButtonBackgroundStyle { get; set; }

        public string ButtonKey { get; set; }

        public float TopMargin { get; set; }

        public float LeftMargin { get; set; }

        public float RightMargin { get; set; }

        public float Radian { get; set; }

        public float Angle { get; set; }

        public float Radius { get; set; }

        public float LineWidth { get; set; }

        public bool HasUnderLine { get; set; }

        public List<AttributeNode> LinkNodes { get; set; }

        public NSMutableDictionary Attrible { get; set; }

        /// <summary>
        /// Runs the three-argument chain first, so type, content and alignment are set before
        /// ButtonKey replaces the empty default.
        /// </summary>
        public DrawControl(DrawControlTypeEnum type, object content, NSTextAlignment textAlignment, string buttonKey) 
            : this(type, content, textAlignment)
        {
            ButtonKey = buttonKey;
        }

        /// <summary>
        /// Execution order is defaults, then type and content, then alignment, then text color, and
        /// finally margin.
        /// </summary>
        public DrawControl(DrawControlTypeEnum type, object content, NSTextAlignment textAlignment, NSColor textColor, CGRect margin) 
            : this(type, content, textAlignment, textColor)
        {
            Margin = margin;
        }

        public DrawControl(DrawControlTypeEnum type, object content, NSTextAlignment textAlignment, NSColor textColor) 
            : this(type, content, textAlignment)
        {
            TextColor = textColor;
        }

        public DrawControl(DrawControlTypeEnum type, object content, NSTextAlignment textAlignment) 
            : this(type, content)
        {
            Alignment = textAlignment;
        }

        /// <summary>
        /// The parameterless constructor runs first, so for Button this replaces the gray default
        /// with the link color. Any later overload that takes a color still overrides it.
        /// </summary>
        public DrawControl(DrawControlTypeEnum type, object content) 
            : this()
        {
            DrawType = type;
            Content = content;

            if (type == DrawControlTypeEnum.Button)
                TextColor = ThemeColor.LinkUrlColor;
        }

        /// <summary>
        /// Disposes the attribute dictionary, both images, the image source and the font, then
        /// nulls them. A second call therefore finds nothing left to dispose. Link nodes are only
        /// removed from the list, not disposed. The autorelease pool drains objects autoreleased
        /// during release.
        /// </summary>
        public void Dispose()
        {
            using (new NSAutoreleasePool())
            {
                if (Attrible != null)
                    Attrible.Dispose();

                if (ButtonBackground != null)
                    ButtonBackground.Dispose();

                if (ButtonImage != null)
                    ButtonImage.Dispose();

                if (CGIImage != null)
                    CGIImage.Dispose();

                if (TextFont != null)
                    TextFont.Dispose();

                if (LinkNodes != null)
                    LinkNodes.Clear();

                LinkNodes = null;
                Content = null;
                Attrible = null;
                ButtonBackground = null;
                ButtonImage = null;
                CGIImage = null;
                TextFont = null;
            }
        }
        /// <summary>
        /// Margin and ButtonPosition start as empty rects at the origin. So until ButtonPosition is
        /// set, InButtonRect matches only the point (0,0).
        /// </summary>
        public DrawControl()
        {
            Alignment = NSTextAlignment.Center;

            DrawType = DrawControlTypeEnum.Text;
            Content = null;

            TextColor = ThemeColor.GrayColor;

            Margin = CGRect.Empty;

            TopMargin = 10;
            LeftMargin = 18;
            RightMargin = 18;

            ReferenceMarginWidth = 15;

            ButtonPosition = CGRect.Empty;

            ButtonImage = null;
            ButtonImageAlignment = NSImageAlignment.Right;

            // Default text font is the theme's 12-point system font.
            TextFont = ThemeFont.SystemFontOfSize(12);
            ButtonKey = "";
            HasUnderLine = false;

            CGIImage = null;
        }

        /// <summary>
        /// All four edges count as inside. With ButtonPosition (10,20,30,15), the point (40,35)
        /// sits on the far corner and returns true, while (40.5,35) returns false.
        /// </summary>
        public bool InButtonRect(CGPoint aPoint)
        {
            if (aPoint.X >= ButtonPosition.X
                && aPoint.X <= ButtonPosition.X + ButtonPosition.Width
                && aPoint.Y >= ButtonPosition.Y
                && aPoint.Y <= ButtonPosition.Y + ButtonPosition.Height)
                return true;

            return false;
        }
    }
}
