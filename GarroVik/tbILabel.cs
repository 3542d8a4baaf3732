/*
 * Replaces NSTextField drawing with an optional icon beside the field's StringValue. The icon and
 * text colour switch between normal and selected variants according to IsSelected. DrawRect works
 * out where the combined icon-and-text block starts from the field's Alignment, then uses
 * ImagePosition to decide which side the icon takes. Text attribute dictionaries are cached for
 * each state and nulled when the matching colour setter receives a different colour. With
 * MultiLine set, the text wraps within the full Bounds and the icon keeps its computed position.
 */
using System;
using Foundation;
using CoreGraphics;
using AppKit;

namespace GarroVik
{
    [Register("tbILabel")]
    public class tbILabel : NSTextField, IControl
    {
        public object TagObject { get; set; }
        /// <summary>
        /// Only ImageLeft and ImageRight are handled. With any other value the icon is drawn at
        /// x=0.
        /// </summary>
        public NSCellImagePosition ImagePosition { get; set; }
        /// <summary>
        /// When true, text is drawn into the whole Bounds with line-fragment wrapping, ignoring the
        /// icon offset.
        /// </summary>
        public bool MultiLine { get; set; }
        /// <summary>
        /// Empty hints dictionary, created once and reused for every icon draw.
        /// </summary>
        private NSDictionary _imgAttr;
        private bool _isSelected;
        public bool IsSelected
        {
            get { return _isSelected; }
            set
            {
                if (_isSelected != value)
                {
                    _isSelected = value;
                    NeedsDisplay = true;
                }
            }
        }

        /// <summary>
        /// Per-state attribute caches. Each is built on the first draw in its state and nulled by
        /// the matching colour setter.
        /// </summary>
        private NSMutableDictionary _selectedTextAttr;
        private NSMutableDictionary _normalTextAttr;
        private NSImage _selectedImage;
        /// <summary>
        /// The setter does not request a redraw, so a change shows at the next draw.
        /// </summary>
        public NSImage SelectedImage
        {
            get
            {
                return _selectedImage;
            }
            set
            {
                _selectedImage = value;
            }
        }

        private NSImage _normalImage;
        public NSImage NormalImage
        {
            get
            {
                return _normalImage;
            }
            set
            {
                _normalImage = value;
                this.NeedsDisplay = true;
            }
        }

        /// <summary>
        /// A different colour drops the selected cache, but nothing triggers a redraw.
        /// </summary>
        private NSColor _selectedTextColor = NSColor.ControlHighlight;
        public NSColor SelectedTextColor
        {
            get { return _selectedTextColor; }
            set
            {
                if (_selectedTextColor != value)
                {
                    _selectedTextAttr = null;
                }
                _selectedTextColor = value;
            }
        }

        private NSColor _normalTextColor = ThemeColor.BlackColor;
        public NSColor NormalTextColor
        {
            get { return _normalTextColor; }
            set
            {
                if (_normalTextColor != value)
                {
                    _normalTextAttr = null;
                }
                _normalTextColor = value;
            }
        }

        #region Construct
        public tbILabel()
        {
        }

        public tbILabel(IntPtr handle) : base(handle)
        {

        }
        #endregion

        #region IControl Implementation
        public string ControlType
        {
            get { return "Label"; }
        }
        #endregion

        /// <summary>
        /// Does not call base, so only this drawing appears. Exceptions are logged and end the
        /// pass.
        /// </summary>
        public override void DrawRect(CGRect dirtyRect)
        {
            using (var pool = new NSAutoreleasePool())
            {

                try
                {
                    CGRect FrameRect = this.Frame;

                    // When selected, SelectedImage is used even if it is null; in that case no
                    // icon is drawn and the text falls back to full Bounds.
                    NSImage img = NormalImage;
                    if (IsSelected)
                    {
                        img = SelectedImage;
                    }

                    CGSize imgSize = CGSize.Empty;
                    if (img != null)
                    {
                        imgSize = img.Size;
                    }

                    // Gap in points between the icon and the text and from the field edges.
                    nfloat spance = 5;
                    // Combined width of the icon and text, measured with the field's own
                    // attributed value.
                    nfloat newW = imgSize.Width + AttributedStringValue.Size.Width;


                    nfloat imgX = 0;
                    nfloat imgY = 0;
                    nfloat textX = 0;

                    // Example with a 200-wide field, a 16-wide icon and 60-wide text (newW=76):
                    // Left gives 5, Right gives 200-76-10=114, and Center gives (200-76-5)/2=59.5,
                    // truncated to 59.
                    switch (Alignment)
                    {
                        case NSTextAlignment.Left:
                            imgX = spance;
                            break;
                        case NSTextAlignment.Right:
                            imgX = FrameRect.Width - newW - spance * 2;
                            break;
                        case NSTextAlignment.Center:
                            imgX = (nfloat)(int)((FrameRect.Width - newW - spance) / 2);
                            break;
                        default:
                            imgX = 0;
                            break;
                    }

                    if (img != null)
                    {
                        CGRect fromRect = new CGRect(0, 0, imgSize.Width, imgSize.Height);
                        CGRect toRect = CGRect.Empty;
                        // Centres the icon vertically, truncated to whole points.
                        imgY = (nfloat)(int)((FrameRect.Height - imgSize.Height) / 2);

                        if (ImagePosition == NSCellImagePosition.ImageLeft)
                        {
                            textX = imgX;
                        }
                        else if (ImagePosition == NSCellImagePosition.ImageRight)
                        {
                            // When icon plus text plus gap exceeds the width, the icon is pinned
                            // flush to the right edge. Otherwise it follows the text and the gap,
                            // e.g. 5+60+5=70.
                            if (newW + spance > FrameRect.Width)
                            {
                                textX = FrameRect.Width - imgSize.Width;
                            }
                            else
                            {
                                textX = imgX + AttributedStringValue.Size.Width + spance;
                            }
                        }

                        // textX is reused here as the icon's X position.
                        toRect = new CGRect(textX, imgY, imgSize.Width, imgSize.Height);

                        if (_imgAttr == null)
                        {
                            _imgAttr = new NSDictionary();
                        }

                        img.Draw(toRect.ToInt(), fromRect, NSCompositingOperation.SourceOver, 1f, true, _imgAttr);

                    }

                    if (!string.IsNullOrEmpty(StringValue))
                    {

                        using (NSString text = new NSString(StringValue))
                        {
                            // Selects, and if needed builds, the attribute cache for the current
                            // selection state.
                            NSMutableDictionary attrDict = null;
                            if (IsSelected)
                            {
                                if (_selectedTextAttr == null)
                                {
                                    _selectedTextAttr = getTextAttrible(SelectedTextColor);
                                }
                                attrDict = _selectedTextAttr;
                            }
                            else
                            {
                                if (_normalTextAttr == null)
                                {
                                    _normalTextAttr = getTextAttrible(NormalTextColor);
                                }
                                attrDict = _normalTextAttr;
                            }
                            CGRect textRect;
                            if (MultiLine)
                            {
                                textRect = Bounds;
                            }
                            else
                            {
                                if (img != null)
                                {

                                    if (ImagePosition == NSCellImagePosition.ImageLeft)
                                    {
                                        // With the icon on the left, text starts after it and the
                                        // gap, e.g. 5+16+5=26. With it on the right, text starts
                                        // at the block origin.
                                        textX = imgX + imgSize.Width + spance;
                                    }
                                    else
                                    {
                                        textX = imgX;
                                    }

                                    // Text is centred vertically on its own measured height.
                                    imgY = (nfloat)(int)((FrameRect.Height - AttributedStringValue.Size.Height) / 2);

                                    // The width is reduced by the icon width so text drawn in the
                                    // rect stays clear of the icon.
                                    textRect = new CGRect(textX, imgY, Bounds.Width - imgSize.Width, AttributedStringValue.Size.Height).ToInt();
                                }
                                else
                                {
                                    textRect = Bounds;
                                }
                            }

                            if (MultiLine)
                            {
                                // Wraps across lines and truncates the last visible line when the
                                // text overflows Bounds.
                                text.DrawString(textRect, NSStringDrawingOptions.UsesLineFragmentOrigin | NSStringDrawingOptions.TruncatesLastVisibleLine, attrDict);
                            }
                            else
                            {
                                text.DrawInRect(textRect, attrDict);
                            }

                        }
                    }


                }
                catch (Exception ex)
                {
                    Log.Warning(ex, "tbILabel.DrawRect");
                }
            }
        }

        /// <summary>
        /// Copies alignment and line breaking from the cell, with the field's Font. If any step
        /// throws, the warning is logged and the partly filled dictionary is returned.
        /// </summary>
        private NSMutableDictionary getTextAttrible(NSObject textColor)
        {

            NSMutableDictionary dict = new NSMutableDictionary();

            try
            {
                NSMutableParagraphStyle style = new NSMutableParagraphStyle();
                style.Alignment = Cell.Alignment;
                style.LineBreakMode = Cell.LineBreakMode;
                dict.SetValueForKey(textColor, NSStringAttributeKey.ForegroundColor);
                dict.SetValueForKey(style, NSStringAttributeKey.ParagraphStyle);

                dict.SetValueForKey(Font, NSStringAttributeKey.Font);
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "getTextAttrible");
            }


            return dict;

        }
    }
}
