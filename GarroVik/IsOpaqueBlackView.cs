/*
 * Draws a 60%-opaque black rounded rectangle over the whole view and, when DisplayText is
 * non-empty, centers that text on it. The text attributes (color and font) are built by
 * getTextAttrible on the first draw that needs them and cached in _textAttr. Setting Font clears
 * that cache, so the next DrawRect rebuilds it with the new font. When loaded from a nib,
 * AwakeFromNib sets white text and an empty string, so only the background is drawn until text is
 * assigned.
 */
using AppKit;
using CoreGraphics;
using Foundation;
using System;
using System.Diagnostics.CodeAnalysis;

namespace GarroVik
{
    [Register("IsOpaqueBlackView")]
    [SuppressMessage("Microsoft.Performance", "CA1812: Avoid uninstantiated internal classes", Justification = "Reflectino")]
    public class IsOpaqueBlackView : NSView
    {
        /// <summary>
        /// Cached foreground-color and font attributes. Null until the first draw with text, and
        /// reset to null whenever Font is assigned.
        /// </summary>
        NSMutableDictionary _textAttr;
        NSFont _font;

        #region Computed Properties
        public string DisplayText
        {
            get;
            set;
        }

        public NSColor DisplayTextColor
        {
            get;
            set;
        }

        public NSFont Font
        {
            get
            {
                return _font;
            }

            set
            {
                _font = value;
                // Clearing the cache makes the next DrawRect rebuild the attributes with this font
                // instead of reusing the old one.
                _textAttr = null;
            }
        }
        #endregion

        #region Constructors

        // Called when created from unmanaged code
        public IsOpaqueBlackView (IntPtr handle) : base (handle)
        {
            
        }

        public IsOpaqueBlackView ()
        {
            
        }

        public override void AwakeFromNib ()
        {
			base.AwakeFromNib ();
			DisplayTextColor = NSColor.White;
			DisplayText = "";
		}

		#endregion

		NSMutableDictionary getTextAttrible()
        {
            var ret = new NSMutableDictionary();

			try
			{
                if (Font == null)
                {
                   // Falls back to a 16-point system font. Assigning through the property also
                   // nulls _textAttr, but DrawRect stores this method's result right afterwards.
                   Font = ThemeFont.SystemFontOfSize(16);
                }

                ret.SetValueForKey(DisplayTextColor, NSAttributedString.ForegroundColorAttributeName);
                ret.SetValueForKey(Font, NSAttributedString.FontAttributeName);
			}
			catch(Exception ex)
			{
                // On failure the warning is logged and whatever was already added is returned,
                // possibly an empty dictionary.
                Log.Warning(ex, "IsOpaqueBlackView.getTextAttrible");
			}

			return ret;
        }

        public override void DrawRect (CGRect dirtyRect)
        {
            try
            {
                // The pool releases autoreleased objects created during this draw when the block
                // ends.
                using (new NSAutoreleasePool())
                {
                    var b = this.Bounds;

                    // Black at alpha 0.6 fills the bounds with corner radii of 4 on both axes.
                    NSColor.FromDeviceRgba (0, 0, 0, 0.6f).Set ();
                    NSBezierPath path = NSBezierPath.FromRoundedRect (b, 4, 4);
                    path.Fill ();
                    path.Dispose();

                    if (!string.IsNullOrEmpty (DisplayText)) {
                        using (var myNSString = new NSString(DisplayText)) {
                            // The attributes are built once and reused until Font is set again.
                            if (_textAttr == null) {
                                _textAttr = getTextAttrible ();
                            }

                            CGPoint p = new CGPoint();
                            CGSize szText = myNSString.StringSize (_textAttr).ToSize();
                            // Centers the text, e.g. bounds 100 wide and text 40 wide give x =
                            // (100 - 40) / 2 = 30; y is computed the same way from the heights.
                            p.X = (b.Width - szText.Width) / 2f;
                            p.Y = (b.Height - szText.Height) / 2f;
                            myNSString.DrawString(p.ToInt() /*Point*/, _textAttr);
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        void ReleaseDesignerOutlets ()
        {
        }
    }
}
