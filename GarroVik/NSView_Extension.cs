/*
 * Provides AppKit extension methods that place windows, hide title-bar parts, switch the
 * appearance to Aqua, build attributed text for NSTextField and NSTextView, size and style
 * tbButton instances, and tidy views and menus. The methods share no state. Each one reads the
 * target control's current frame, font or text and writes the result straight back to it. Most
 * text helpers build an NSMutableAttributedString between BeginEditing and EndEditing, then add
 * one paragraph style over its full length. CreateAttributes and ClearAttributes are paired
 * through a list of AttributeNode entries, which is stored on a TBTextViewDelegate when the view
 * has one, so a later clear can find the ranges that were styled.
 */
using System;
using AppKit;
using CoreGraphics;
using System.Collections.Generic;
using System.Linq;
using Foundation;

namespace GarroVik
{
    /// <summary>
    /// Static container for extension methods only, so callers invoke each member as if it were an
    /// instance method on the AppKit object.
    /// </summary>
    public static class NSView_Extension
    {
        public static void HideTitleBar(this NSWindow window)
        {
            // A null window, or one with neither a close nor a miniaturize button, is left
            // unchanged. The close button is tried first and the miniaturize button is the
            // fallback.
            if(window!=null)
            {
                var btn = window.StandardWindowButton(NSWindowButton.CloseButton) ?? window.StandardWindowButton(NSWindowButton.MiniaturizeButton);
                if (btn != null)
                {
                    // The button's grandparent view is treated as the whole title-bar container,
                    // so hiding it hides every control inside it, not only the button that was
                    // found.
                    var titleBarContainerView = btn.Superview.Superview;
                    if (titleBarContainerView != null)
                    {
                        titleBarContainerView.Hidden = true;
                    }
                }
            }
        }
        /// <summary>
        /// 设置macos 外观
        /// </summary>
        /// <param name="window"></param>
        public static void UseAquaAppearnce(this NSWindow window)
        {
        
            // The value from GetMacOSVersion(2) is compared with the text "10.09" using CompareTo.
            // The Aqua appearance is set only when it sorts at or after that text; otherwise the
            // window keeps its current appearance.
            if (SeldeVia.Common.GetMacOSVersion(2).CompareTo("10.09") >= 0)
            {
                window.Appearance = NSAppearance.GetAppearance(NSAppearance.NameAqua);
            }
         }
        /// <summary>
        /// 将窗口居中显示
        /// </summary>
        /// <param name="controller"></param>
        public static void ToCenter(this NSWindowController controller)
        {
            // Centres the window inside the VisibleFrame of the screen it is on, which leaves out
            // the menu bar and Dock areas. Example: visible frame (0, 0, 1440, 877) and a window
            // of 800x600 give origin (320, 138.5), which is passed through ToInt before use. A
            // window that is not on any screen is not moved. Any exception is logged as a warning
            // and not rethrown.
            try
            {
                NSWindow window = controller.Window;
                CGRect frame = controller.Window.Frame;
                if (controller.Window.Screen == null)
                    return;
                var screenRect = controller.Window.Screen.VisibleFrame;
                // Both axes use the same formula because screen coordinates put the origin at the
                // lower left, and the window is placed by its origin.
                nfloat x = (screenRect.X + ((screenRect.Width - frame.Width) / 2));
                nfloat y = (screenRect.Y + ((screenRect.Height - frame.Height) / 2));
                var rect = new CGPoint(x, y).ToInt();
                window.SetFrameOrigin(rect);
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "MainWindowConter.Center");
            }
        }
        /// <summary>
        ///20200211 调试中文居中问题,有可能英文版的位置会有偏差，这边优先使用系统原始屏幕
        /// 将窗口居中显示，
        /// </summary>
        /// <param name="controller"></param>
        /// windowLeft 如果传入0，则自动计算位置，如果传入大于0 则使用左侧位置
        public static void ToCenter(this NSWindowController controller, CGRect screenFrame, float windowLeft = 0, float windowTop = 0)
        {
            // Accepts an explicit rectangle to centre within. Passing CGRect.Empty gives the same
            // result as the one-argument overload. A nonzero windowLeft or windowTop is used as an
            // absolute screen coordinate, and zero means that axis is centred. Example:
            // screenFrame (0, 0, 1920, 1080), a window of 600x400, windowLeft 100 and windowTop 0
            // give origin (100, 340).
            try
            {
                NSWindow window = controller.Window;
                CGRect frame = controller.Window.Frame;
                // The screen check runs even when screenFrame is supplied, so a window without a
                // screen is left where it is.
                if (controller.Window.Screen == null)
                    return;
                var screenRect = screenFrame.IsEmpty ? controller.Window.Screen.VisibleFrame : screenFrame;
                nfloat x = windowLeft == 0 ? (screenRect.X + ((screenRect.Width - frame.Width) / 2)) : windowLeft;
                nfloat y = windowTop == 0 ? (screenRect.Y + ((screenRect.Height - frame.Height) / 2)) : windowTop;
                var rect = new CGPoint(x, y).ToInt();
                window.SetFrameOrigin(rect);
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "MainWindowConter.Center");
            }
        }
        /// <summary>
        /// 底部居中对齐，
        /// 预览图片窗口要用到
        /// </summary>
        /// <param name="controller"></param>
        /// <param name="ownerWindow"></param>
        public static void ToBottom(this NSWindowController controller, NSWindow ownerWindow)
        {
            // Places the window to the left of ownerWindow with a 2-point gap and uses
            // ownerWindow.Frame.Top as its origin y. Example: owner x 500 and a window 300 wide
            // give x = 500 - 300 - 2 = 198. This method has no try/catch, so exceptions reach the
            // caller.
            NSWindow window = controller.Window;
            CGRect frame = controller.Window.Frame;
            if (controller.Window.Screen == null)
                return;
            var screenRect = ownerWindow.Frame;
            var left = screenRect.Left - frame.Width - 2;
            var top = screenRect.Top;
            var rect = new CGPoint(left,top);
            window.SetFrameOrigin(rect);
        }
        /// <summary>
        /// 将窗口居中显示
        /// </summary>
        /// <param name="controller"></param>
        /// <param name="ownerWindow"></param>
        public static void ToCenter(this NSWindowController controller, NSWindow ownerWindow)
        {
            // Centres the window over ownerWindow's full frame. When ownerWindow is null it uses
            // the full Frame of NSScreen.Screens[0], which includes the menu bar area. No screen
            // check is made, so a window not yet on any screen is still moved.
            try
            {
                NSWindow window = controller.Window;
                var screenFrame = ownerWindow == null ? NSScreen.Screens[0].Frame : ownerWindow.Frame;
                CGRect frame = controller.Window.Frame;
                var offSetX = (screenFrame.Width - frame.Width) / 2;
                var offSetY = (screenFrame.Height - frame.Height) / 2;
                // Example: owner frame (100, 200, 1000, 700) and a window of 400x300 give offsets
                // 300 and 200, so the origin is (400, 400). CGRect.Top is the Y value. This origin
                // is not passed through ToInt, so fractional values stay.
                var rect = new CGPoint(screenFrame.Left + offSetX, screenFrame.Top + offSetY);
                window.SetFrameOrigin(rect);
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "MainWindowConter.Center");
            }
        }
        /// <summary>
        /// Hides one standard title-bar button. When a handler is given, it is also added to that
        /// button's Activated event. Each call adds the handler again, so calling twice with the
        /// same delegate subscribes it twice. A window without that button is left unchanged.
        /// </summary>
        public static void StandWindowButtonHide(this NSWindow window, NSWindowButton b, EventHandler action=null)
        {
            var btn= window.StandardWindowButton(b);
            if(btn!=null)
            {
                btn.Hidden = true;
                if(action!=null)
                {
                    btn.Activated += action;
                }
            }
        }
        public static void SetTextCellPlaceholder(this NSTextField textField, string placeHolder, NSColor textColor = null, NSFont textFont = null,
            NSTextAlignment textAlignment = NSTextAlignment.Left)
        {
            // The autorelease pool drains autoreleased native objects that are created while
            // building the string, when the using block ends.
            using (var subPool = new NSAutoreleasePool())
            {
                var cell = textField.Cell;
                var placeholderString = new NSMutableAttributedString();
                placeholderString.BeginEditing();
                // A caller-supplied textColor and textFont take precedence. Otherwise a fixed
                // theme color and the cell's current font are used.
                var color = textColor ?? ThemeColor.FromRgba(161, 177, 198, 1); // 文本颜色
                placeholderString.Append(new NSAttributedString(placeHolder, textFont ?? cell.Font, color));
                var paragraphStyle = new NSMutableParagraphStyle
                {
                    LineBreakMode = NSLineBreakMode.TruncatingMiddle,
                    Alignment = textAlignment
                };
                // The paragraph style, with middle truncation and the chosen alignment, is added
                // after the text, so its range covers the whole placeholder. An empty placeHolder
                // gives a zero-length range.
                placeholderString.AddAttribute(NSAttributedString.ParagraphStyleAttributeName, paragraphStyle,
                    new NSRange(0, placeholderString.Length));
                placeholderString.EndEditing();
                cell.PlaceholderAttributedString = placeholderString;
            }
        }
        public static void SetAttribute(this NSTextField textField, string text, NSColor textColor, NSFont textFont,NSLineBreakMode lineBreakMode = NSLineBreakMode.ByWordWrapping,
            float lineSpacing = 4, NSTextAlignment textAlignment = NSTextAlignment.Left,
            float paragraphSpacing = -1,float kerningAdjustment=0
            )
        {
            // Replaces the field's whole value with a single run of text in one font and color,
            // then adds one paragraph style for line break mode, line spacing and alignment over
            // the full length.
            var str = new NSMutableAttributedString();

            str.BeginEditing();
            // The long positional list follows the NSAttributedString constructor's parameters.
            // Only the font, the foreground color and kerningAdjustment carry caller values; the
            // rest are null, zero or defaults.
            str.Append(new NSAttributedString(text, textFont, textColor, null, null, null, null, 0, 0, null,
                0, null, null, false , null, NSLigatureType.Default, 0, kerningAdjustment, 0, 0, null, null, 0, null, null, false,NSTextLayoutOrientation.Horizontal,null,0));

            var para = new NSMutableParagraphStyle
            {
                LineBreakMode = lineBreakMode,
                LineSpacing = lineSpacing,
                Alignment = textAlignment
            };
            // -1 means "not supplied", so the style's default paragraph spacing is kept. Any other
            // value, including 0, is applied.
            if (paragraphSpacing != -1)
            {
                para.ParagraphSpacing = paragraphSpacing;
            }

            str.AddAttribute(NSAttributedString.ParagraphStyleAttributeName, para, new NSRange(0, str.Length));
            str.EndEditing();

            // The field is assigned before para and str are disposed, so disposal happens only
            // after the value has been handed to the text field.
            textField.AttributedStringValue = str;
            para.Dispose();
            str.Dispose();
        }


        public static void SetAttribute(this NSTextField textField, string text, NSColor textColor, NSFont textFont,
            string replaceText, NSColor replaceTextColor, NSFont replaceTextFont, NSLineBreakMode lineBreakMode = NSLineBreakMode.ByWordWrapping,
            float lineSpacing =4, NSTextAlignment textAlignment = NSTextAlignment.Left, float paragraphSpacing = -1
            )
        {
            
            // Replaces the text between the first '{' and the first '}' with replaceText, drawn in
            // its own font and color. The text before '{' and after '}' keeps the base font and
            // color. Example: "Save {n} files" with replaceText "3" gives "Save " + "3" + "
            // files".
            var str = new NSMutableAttributedString();

            str.BeginEditing();
            #region ("{", "}")属性设置
            // IndexOf finds only the first occurrence of each brace, so any later pair stays in
            // the text as literal characters.
            var leftBraceIndex = text.IndexOf('{');
            var rightBraceIndex = text.IndexOf('}');
            // If either brace is missing, the else branch appends the whole text unchanged, braces
            // included.
            if (leftBraceIndex >= 0 && rightBraceIndex >= 0)
            {
                str.Append(new NSAttributedString(text.Substring(0,leftBraceIndex), textFont, textColor, null, null, null, null, 0, 0, null,
                0, null, null, false, null, NSLigatureType.Default, 0, 0, 0, 0, null, null, 0, null, null, false, NSTextLayoutOrientation.Horizontal, null, 0));

                str.Append(new NSAttributedString(replaceText, replaceTextFont, replaceTextColor, null, null, null, null, 0, 0, null,
                0, null, null, false, null, NSLigatureType.Default, 0, 0, 0, 0, null, null, 0, null, null, false, NSTextLayoutOrientation.Horizontal, null, 0));

                // When '}' is the last character, Substring(rightBraceIndex + 1) returns an empty
                // string and nothing follows the replacement.
                str.Append(new NSAttributedString(text.Substring(rightBraceIndex+1), textFont, textColor, null, null, null, null, 0, 0, null,
                0, null, null, false, null, NSLigatureType.Default, 0, 0, 0, 0, null, null, 0, null, null, false, NSTextLayoutOrientation.Horizontal, null, 0));

            }
            else
            {
                str.Append(new NSAttributedString(text, textFont, textColor, null, null, null, null, 0, 0, null,
                0, null, null, false, null, NSLigatureType.Default, 0, 0, 0, 0, null, null, 0, null, null, false, NSTextLayoutOrientation.Horizontal, null, 0));
            }

            #endregion
            var para = new NSMutableParagraphStyle
            {
                LineBreakMode = lineBreakMode,
                LineSpacing = lineSpacing,
                Alignment = textAlignment
            };
            // -1 means paragraph spacing was not supplied.
            if (paragraphSpacing != -1)
            {
                para.ParagraphSpacing = paragraphSpacing;
            }

            str.AddAttribute(NSAttributedString.ParagraphStyleAttributeName, para, new NSRange(0, str.Length));
            str.EndEditing();

            textField.AttributedStringValue = str;
            para.Dispose();
            str.Dispose();
        }
        public static void SetAttribute(this NSTextField textField, nfloat lineSpacing, string text, NSColor foregroundColor, NSTextAlignment alignment = NSTextAlignment.Center,
            NSFont font = null, float paragraphSpacing = -1, NSLineBreakMode lineBreakMode = NSLineBreakMode.ByWordWrapping,
            float headIndent = -1)
        {
            // The text is split with ToAttributeItems, and one run is appended per entry. The
            // entry's Key picks the font, and every run uses foregroundColor. When font is null,
            // ThemeFont.SystemFontRegular is the base font.
            var attributeItemList = text.ToAttributeItems();
            var fontTemp = font ?? ThemeFont.SystemFontRegular;

            var str = new NSMutableAttributedString();

            str.BeginEditing();
            foreach (var item in attributeItemList)
            {
                // Bold, italic and italicbold/bolditalic derive a styled font from the base font's
                // family and point size. Keys that match none of the branches fall through to the
                // plain base font.
                if (item.Key.Compare("bold"))
                {
                    str.Append(new NSAttributedString(item.Value, ThemeFont.BoldSystemFontOfSize(fontTemp.FamilyName, fontTemp.PointSize), foregroundColor, null, null, null, null, 0, 0, null,
                    0, null, null, false, null, NSLigatureType.Default, 0, 0, 0, 0, null, null, 0, null, null, false, NSTextLayoutOrientation.Horizontal, null, 0));
                }
                else if (item.Key.Compare("italic"))
                {
                    str.Append(new NSAttributedString(item.Value, ThemeFont.ItalicSystemFontOfSize(fontTemp.FamilyName, fontTemp.PointSize), foregroundColor, null, null, null, null, 0, 0, null,
                    0, null, null, false, null, NSLigatureType.Default, 0, 0, 0, 0, null, null, 0, null, null, false, NSTextLayoutOrientation.Horizontal, null, 0));
                }
                else if (item.Key.Compare("italicbold") || item.Key.Compare("bolditalic"))
                {
                    str.Append(new NSAttributedString(item.Value, ThemeFont.ItalicBoldSystemFontOfSize(fontTemp.FamilyName, fontTemp.PointSize), foregroundColor, null, null, null, null, 0, 0, null,
                    0, null, null, false, null, NSLigatureType.Default, 0, 0, 0, 0, null, null, 0, null, null, false, NSTextLayoutOrientation.Horizontal, null, 0));
                }
                else if (item.Key.Compare("fontsize"))
                {
                    // KeyValue is converted with ToInt32, so this run uses the base family at that
                    // whole-number size and ignores the base point size.
                    str.Append(new NSAttributedString(item.Value, ThemeFont.SystemFontOfSize(fontTemp.FamilyName, item.KeyValue.ToInt32()), foregroundColor, null, null, null, null, 0, 0, null,
                    0, null, null, false, null, NSLigatureType.Default, 0, 0, 0, 0, null, null, 0, null, null, false, NSTextLayoutOrientation.Horizontal, null, 0));
                }
                else
                {
                    str.Append(new NSAttributedString(item.Value, fontTemp, foregroundColor, null, null, null, null, 0, 0, null,
                    0, null, null, false, null, NSLigatureType.Default, 0, 0, 0, 0, null, null, 0, null, null, false, NSTextLayoutOrientation.Horizontal, null, 0));

                }
            }
            var para = new NSMutableParagraphStyle
            {
                LineBreakMode = lineBreakMode,
                LineSpacing = lineSpacing,
                Alignment = alignment
            };
            // paragraphSpacing and headIndent both use -1 as the marker for keeping the default.
            // Any other value, including 0, is written to the style.
            if (paragraphSpacing != -1)
            {
                para.ParagraphSpacing = paragraphSpacing;
            }
            if(headIndent!=-1)
            {
                // HeadIndent sets the indent of every line after the first in a paragraph, so it
                // controls where wrapped lines start.
                para.HeadIndent = headIndent;//title 换行问题
            }

            str.AddAttribute(NSAttributedString.ParagraphStyleAttributeName, para, new NSRange(0, str.Length));
            str.EndEditing();

            textField.AttributedStringValue = str;
            para.Dispose();
            str.Dispose();
        }


        public static void ClearAttributes(this NSTextView textView, List<AttributeNode> nodes = null)
        {
            // Without an explicit list, the nodes that CreateAttributes stored on a
            // TBTextViewDelegate are used. With neither, the method returns and the text is not
            // touched.
            if (nodes == null)
            {
                if (textView.Delegate is TBTextViewDelegate)
                {
                    nodes = ((TBTextViewDelegate)textView.Delegate).AttributeNodes;
                }
            }
            if (nodes == null)
                return;
            foreach (var item in nodes)
            {
                // Font-style keys remove Font over the node's text length. image_cell removes
                // Attachment over one character, because an attachment occupies a single
                // character. Every other key is treated as a link.
                if (item.Key.Compare("bold") || item.Key.Compare("italic") || item.Key.Compare("italicbold") || item.Key.Compare("bolditalic"))
                {
                    textView.TextStorage.RemoveAttribute(NSStringAttributeKey.Font, new NSRange(item.Location, item.Value.Length));
                }
                else if (item.Key.Compare("image_cell"))
                {
                    textView.TextStorage.RemoveAttribute(NSStringAttributeKey.Attachment, new NSRange(item.Location, 1));

                }
                else
                {
                    textView.TextStorage.RemoveAttribute(NSStringAttributeKey.Link, new NSRange(item.Location, item.Value.Length));
                }
            }
            // The text is emptied only after the attributes are removed, so the node ranges still
            // fall inside the stored text while they are used.
            textView.Value = "";
        }

        /// <summary>
        /// 设置文件富文本属性
        /// </summary>
        /// <param name="textView"></param>
        public static List<AttributeNode> CreateAttributes(this NSTextView textView, string value, float fontSize = 0)
        {
            // Parses value into nodes and replaces the view's text with the plain string from
            // ToValue. It then styles each node's range. The node list is returned and, when the
            // delegate is a TBTextViewDelegate, also stored there so ClearAttributes can undo it.
            var nodes = value.ToAttributeItems();
            // The font is read before the text is replaced, so styled runs derive from the view's
            // font at call time.
            var font = textView.Font;
            // Old Link and Font attributes are removed over the current text before it is
            // replaced. When the text is empty, this step is skipped.
            if (textView.Value.Length > 0)
            {
                textView.TextStorage.RemoveAttribute(NSStringAttributeKey.Link, new NSRange(0, textView.Value.Length));
                textView.TextStorage.RemoveAttribute(NSStringAttributeKey.Font, new NSRange(0, textView.Value.Length));
            }
            textView.Value = nodes.ToValue();
            // The arrow cursor is set over the whole new text before any per-node attribute is
            // added.
            textView.TextStorage.AddAttribute(NSStringAttributeKey.Cursor, NSCursor.ArrowCursor, new NSRange(0, textView.Value.Length));
            foreach (var item in nodes)
            {
                // Nodes with an empty key stay plain text.
                if (!item.Key.IsEmpty())
                {
                    // item.Location is used as an offset into the text produced by ToValue.
                    // Location plus Value.Length must stay within that text for the range to be
                    // valid.
                    var range = new NSRange(item.Location, item.Value.Length);
                    // Link keys are matched with ContainsEx and are checked before the style keys,
                    // so any key containing "link" becomes a Link whose value is the node's own
                    // text.
                    if (item.Key.ContainsEx("link"))
                    {
                        textView.TextStorage.AddAttribute(NSStringAttributeKey.Link, new NSString(item.Value), range);
                    }
                    else if (item.Key.Compare("bold"))
                    {
                        textView.TextStorage.AddAttribute(NSStringAttributeKey.Font, ThemeFont.BoldSystemFontOfSize(font.FamilyName, font.PointSize), range);
                    }
                    else if (item.Key.Compare("italic"))
                    {
                        textView.TextStorage.AddAttribute(NSStringAttributeKey.Font, ThemeFont.ItalicSystemFontOfSize(font.FamilyName, font.PointSize), range);
                    }
                    else if (item.Key.Compare("italicbold") || item.Key.Compare("bolditalic"))
                    {
                        textView.TextStorage.AddAttribute(NSStringAttributeKey.Font, ThemeFont.ItalicBoldSystemFontOfSize(font.FamilyName, font.PointSize), range);
                    }
                }
            }
            if(textView.Delegate is TBTextViewDelegate)
            {
                ((TBTextViewDelegate)textView.Delegate).AttributeNodes = nodes;
            }
            return nodes;
        }


        /// <summary>
        /// 获取文本区域
        /// </summary>
        /// <param name="textField"></param>
        /// <param name="height"></param>
        /// <returns></returns>
        public static CGRect TextBounds(this NSTextField textField, nfloat maxHeight)
        {
            // Passes width 0, which the three-argument overload replaces with the field's current
            // frame width.
            return TextBounds(textField, 0, maxHeight,0);
        }

        /// <summary>
        /// Asks the cell how large its content would be inside a box of width by maxHeight. The
        /// size is returned at origin (0, 0), widened by adjustWidth and passed through ToInt.
        /// Example: maxWidth 0 on a field 200 wide with maxHeight 1000 measures wrapped text at
        /// width 200.
        /// </summary>
        public static CGRect TextBounds(this NSTextField textField, nfloat maxWidth, nfloat maxHeight, float adjustWidth = 0)
        {
            var rect = textField.Frame;
            nfloat width = maxWidth <= 0 ? rect.Width : maxWidth;
            var newSize = textField.Cell.CellSizeForBounds(new CGRect(0, 0, width, maxHeight));
            return new CGRect(0, 0, newSize.Width+ adjustWidth, newSize.Height).ToInt();
        }
        /// <summary>
        /// 设置文本提示信息
        /// </summary>
        /// <param name="textField"></param>
        public static void SetToolTip(this NSTextField textField,string toopTip="")
        {
            // An explicit tooltip always wins. Otherwise the full StringValue becomes the tooltip
            // only when the text width plus 20 exceeds the frame width. Example: text 190 wide in
            // a 200-wide frame gives 210 > 200, so the tooltip is set. In every other case the
            // tooltip is cleared.
            if(toopTip.IsNotEmpty())
            {
                textField.ToolTip = toopTip;

            }
            else if(textField.AttributedStringValue.Size.Width+20 > textField.Frame.Width)
            {
                textField.ToolTip = textField.StringValue;
            }
            else
            {
                textField.ToolTip = "";
            }
            textField.NeedsDisplay = true;
        }

        /// <summary>
        /// 获取文本复文本信息
        /// </summary>
        /// <param name="textField"></param>
        /// <returns></returns>
        public static CGRect BoundingRectWithSize(this NSTextField textField, CGSize size)
        {
            // A null field returns CGRect.Empty instead of throwing.
            if (textField == null)
                return CGRect.Empty;
            // UsesLineFragmentOrigin measures the text as multi-line within the given size, and
            // UsesFontLeading includes the font's leading in the line heights.
            return textField.AttributedStringValue.BoundingRectWithSize(size, NSStringDrawingOptions.UsesFontLeading | NSStringDrawingOptions.UsesLineFragmentOrigin);
        }

        public static void SetLinkTextForeColor(this NSTextView textView,NSColor foreColor)
        {
            // LinkTextAttributes is copied into a mutable dictionary, and only the foreground
            // color entry is replaced. The copy is assigned back, so the other link attributes are
            // kept.
            var linkAttributes = ((NSMutableDictionary)textView.LinkTextAttributes.MutableCopy());
            linkAttributes.SetValueForKey(foreColor, NSStringAttributeKey.ForegroundColor);
            textView.LinkTextAttributes = linkAttributes;
        }
        public static NSTableRowView MakeRowView(this NSTableView tableView, nint row, bool makeIfNecessary)
        {
            // Rows at or beyond RowCount return null instead of being passed to GetRowView.
            if (row >= tableView.RowCount)
                return null;
            return tableView.GetRowView(row, makeIfNecessary);

        }
        #region Button
        /// <summary>
        /// 绿色按钮样式
        /// </summary>
        /// <param name="title"></param>
        /// <param name="height"></param>
        /// <param name="actionCode"></param>
        public static void ToGreenStyle(this tbButton button, string title,
            nfloat left, nfloat top, nfloat height,
            nfloat split,
            int actionCode, float maxButtonWidth = 76, float minButtonWidth = 0)
        {
            // Sizes the button to its title, then uses the larger of maxButtonWidth and the fitted
            // width plus 10, and at least minButtonWidth. Example: a fitted width of 90 with max
            // 76 gives 100. Green and gray three-part images are built at that final width.
            nfloat MAX_BUTTON_WIDTH = maxButtonWidth;

            // The same string is given to GetThreePartImage and to SetStyle, so the image slices
            // and the style use matching values.
            var frameWidth = "6,6,6,6";
            button.Title = title;

            button.SizeToFit();
            if (button.Frame.Width > MAX_BUTTON_WIDTH)
            {
                MAX_BUTTON_WIDTH = button.Frame.Width + 10;
            }
            if(MAX_BUTTON_WIDTH<minButtonWidth)
            {
                MAX_BUTTON_WIDTH = minButtonWidth;
            }
            var normalImg = NSImage.LocalImage("Button_Normal_Green.tiff").GetThreePartImage(MAX_BUTTON_WIDTH, frameWidth);
            var grayImg = NSImage.LocalImage("Button_Normal_Gray.tiff").GetThreePartImage(MAX_BUTTON_WIDTH, frameWidth);
            button.SetStyle(false, frameWidth, ThemeColor.WhiteColor, ThemeColor.LightGray, true, normalImg, grayImg, normalImg, true);
            // Puts the button's right edge split points short of left. Example: left 500, width
            // 100 and split 10 give x 390.
            var tempLeft = left - MAX_BUTTON_WIDTH - split;
            // A left of 0 means centre instead. Example: superview width 400, width 100 and split
            // 10 give x 145. Without a superview, tempLeft keeps the value above, which is -width
            // - split.
            if (left == 0)
            {
                nfloat superviewWidth = 0;
                if (button.Superview != null)
                {
                    superviewWidth = button.Superview.Frame.Width;
                    tempLeft = (superviewWidth - MAX_BUTTON_WIDTH - split) / 2;
                }
            }
            button.Frame = new CGRect(tempLeft, top, MAX_BUTTON_WIDTH, height).ToInt();
            // actionCode is stored last, after the frame and style have been set.
            button.ActionCode = actionCode;
        }
        public static void ToGreenStyle(this tbButton button, string title,
            float height = 0,
            int actionCode = 0, float maxButtonWidth = 76, float minButtonWidth = 0)
        {
            // Uses the same width rule and images as the positioned overload, but keeps the
            // button's current origin.
            nfloat MAX_BUTTON_WIDTH = maxButtonWidth;

            var frameWidth = "6,6,6,6";
            button.Title = title;
            button.SizeToFit();
            if (button.Frame.Width > MAX_BUTTON_WIDTH)
            {
                MAX_BUTTON_WIDTH = button.Frame.Width + 10;
            }
            if (MAX_BUTTON_WIDTH < minButtonWidth)
            {
                MAX_BUTTON_WIDTH = minButtonWidth;
            }
            var normalImg = NSImage.LocalImage("Button_Normal_Green.tiff").GetThreePartImage(MAX_BUTTON_WIDTH, frameWidth);
            var grayImg = NSImage.LocalImage("Button_Normal_Gray.tiff").GetThreePartImage(MAX_BUTTON_WIDTH, frameWidth);
            button.SetStyle(false, frameWidth, ThemeColor.WhiteColor, ThemeColor.LightGray, true, normalImg, grayImg, normalImg, true);
            // oldRect is read after SizeToFit, so a height of 0 keeps the height that SizeToFit
            // produced.
            var oldRect = button.Frame;
            button.Frame = new CGRect(oldRect.Left, oldRect.Top, MAX_BUTTON_WIDTH, height == 0 ? oldRect.Height : height).ToInt();
            button.ActionCode = actionCode;
        }

        public static void ToRedStyle(this tbButton button, string title,
            float height,
            int actionCode, float maxButtonWidth = 76, float minButtonWidth = 0)
        {
            // Uses the same width rule and origin-keeping layout as the second ToGreenStyle.
            nfloat MAX_BUTTON_WIDTH = maxButtonWidth;

            var frameWidth = "6,6,6,6";
            button.Title = title;
            button.SizeToFit();
            if (button.Frame.Width > MAX_BUTTON_WIDTH)
            {
                MAX_BUTTON_WIDTH = button.Frame.Width + 10;
            }
            if (MAX_BUTTON_WIDTH < minButtonWidth)
            {
                MAX_BUTTON_WIDTH = minButtonWidth;
            }
            var normalImg = NSImage.LocalImage("Button_Normal_Red.tiff").GetThreePartImage(MAX_BUTTON_WIDTH, frameWidth);
            var alternateImg = NSImage.LocalImage("Button_Alternate_Red.tiff").GetThreePartImage(MAX_BUTTON_WIDTH, frameWidth);
            var disableImg = NSImage.LocalImage("Button_Normal_Red_Disable.tiff").GetThreePartImage(MAX_BUTTON_WIDTH, frameWidth);
            // The second and third image arguments, which the green style fills with gray and
            // normal images, receive the Disable and Alternate red images here.
            button.SetStyle(false, frameWidth, ThemeColor.WhiteColor, ThemeColor.LightGray, true, normalImg, disableImg, alternateImg, true);
            var oldRect = button.Frame;
            button.Frame = new CGRect(oldRect.Left, oldRect.Top, MAX_BUTTON_WIDTH, height == 0 ? oldRect.Height : height).ToInt();
            button.ActionCode = actionCode;
        }
        public static void ToGrayStyle(this tbButton button, string title,
            nfloat left, nfloat top, nfloat height,
            nfloat split,
            int actionCode, float maxButtonWidth = 76, float minButtonWidth = 0)
        {
            // White-image variant with BlackTextColor titles. The width is maxButtonWidth or the
            // fitted width plus 10, and placement follows the positioned green style.
            nfloat MAX_BUTTON_WIDTH = maxButtonWidth;

            var frameWidth = "6,6,6,6";
            button.Title = title;

            button.SizeToFit();
            if (button.Frame.Width > MAX_BUTTON_WIDTH)
            {
                MAX_BUTTON_WIDTH = button.Frame.Width + 10;
            }
            var normalImg = NSImage.LocalImage("Button_Normal_White.tiff").GetThreePartImage(MAX_BUTTON_WIDTH, frameWidth);
            var grayImg = NSImage.LocalImage("Button_Normal_Gray.tiff").GetThreePartImage(MAX_BUTTON_WIDTH, frameWidth); ;
            button.SetStyle(false, frameWidth, ThemeColor.BlackTextColor, ThemeColor.LightGray, true, normalImg, grayImg, normalImg, true);
            var tempLeft = left - MAX_BUTTON_WIDTH - split;
            if (left == 0)
            {
                nfloat superviewWidth = 0;
                if (button.Superview != null)
                {
                    superviewWidth = button.Superview.Frame.Width;
                    tempLeft = (superviewWidth - MAX_BUTTON_WIDTH - split) / 2;
                }
            }
            // This frame is not passed through ToInt, so a centred x such as 72.5 stays
            // fractional.
            button.Frame = new CGRect(tempLeft, top, MAX_BUTTON_WIDTH, height);
            button.ActionCode = actionCode;
        }
        public static void ToGrayStyle(this tbButton button, string title,
            float height,int actionCode, float maxButtonWidth = 76, float minButtonWidth = 0)
        {
            // Origin-keeping white variant. A height of 0 keeps the height that SizeToFit
            // produced.
            nfloat MAX_BUTTON_WIDTH = maxButtonWidth;

            var frameWidth = "6,6,6,6";
            button.Title = title;
            
            button.SizeToFit();
            if (button.Frame.Width > MAX_BUTTON_WIDTH)
            {
                MAX_BUTTON_WIDTH = button.Frame.Width + 10;
            }
           
            var normalImg = NSImage.LocalImage("Button_Normal_White.tiff").GetThreePartImage(MAX_BUTTON_WIDTH, frameWidth);
            var grayImg = NSImage.LocalImage("Button_Normal_Gray.tiff").GetThreePartImage(MAX_BUTTON_WIDTH, frameWidth); ;
            button.SetStyle(false, frameWidth, ThemeColor.BlackTextColor, ThemeColor.LightGray, true, normalImg, grayImg, normalImg, true);
            var oldRect = button.Frame;
            button.Frame = new CGRect(oldRect.Left, oldRect.Top, MAX_BUTTON_WIDTH, height == 0 ? oldRect.Height : height).ToInt();
            button.ActionCode = actionCode;
        }
        public static void SetTextColor(this NSButton btn,NSColor textColor,bool underLine=false)
        {
            // The range spans Title.Length characters from 0. This matches the attributed title as
            // long as both hold the same string.
            var range = new NSRange(0, btn.Title.Length);
            var attributedString = new NSMutableAttributedString(btn.AttributedTitle);
            attributedString.AddAttribute(NSStringAttributeKey.ForegroundColor, textColor, range);
            if(underLine)
            {
                // NSNumber 1 is the single-line underline style.
                attributedString.AddAttribute(NSStringAttributeKey.UnderlineStyle, new NSNumber(1), range);
            }
            // FixFontAttributeInRange lets AppKit substitute fonts for characters the current font
            // cannot draw before the title is reassigned.
            attributedString.FixFontAttributeInRange(range);
            btn.AttributedTitle = attributedString;
        }
        public static void FitSize(this NSButton btn,CGSize minSize,NSTextAlignment alignment= NSTextAlignment.Center,float splitWidth=8)
        {
            // The original frame is saved before SizeToFit, because the old y is reused when the
            // button is repositioned.
            var btnFrame = btn.Frame;
            btn.SizeToFit();
            var attr = btn.AttributedTitle;
            var size = attr.Size;
            // The width is the title width plus 25 but never less than minSize.Width, and the
            // height is always minSize.Height. Example: with minSize 80x24, a title 40 wide gives
            // 80x24 and a title 70 wide gives 95x24.
            if (size.Width + 25 < minSize.Width)
            {
                btn.SetFrameSize(minSize);
            }
            else
            {
                btn.SetFrameSize(new CGSize(size.Width + 25, minSize.Height).ToInt());
            }

            // Superview is used without a check, so the button must already be in a view
            // hierarchy.
            var superFrame = btn.Superview.Frame;
            // Centre, Right (splitWidth in from the right edge) and Left (x = splitWidth) move the
            // button horizontally. No origin is set for any other alignment.
            if (alignment == NSTextAlignment.Center)
            {
                btn.SetFrameOrigin(new CGPoint((superFrame.Width - btn.Frame.Width) / 2, btnFrame.Y).ToInt());
            }
            else if (alignment == NSTextAlignment.Right)
            {
                btn.SetFrameOrigin(new CGPoint(superFrame.Width - btn.Frame.Width - splitWidth, btnFrame.Y).ToInt());
            }
            else if (alignment == NSTextAlignment.Left)
            {
                btn.SetFrameOrigin(new CGPoint(splitWidth, btnFrame.Y).ToInt());

            }
            
            btn.NeedsDisplay = true;
        }
        public static void FitMinSize(this NSButton btn, CGSize minSize,float minWidth=25)
        {
            var btnFrame = btn.Frame;
            btn.SizeToFit();
            var attr = btn.AttributedTitle;
            var size = attr.Size;
            // Follows the same rule as FitSize, with minWidth as the padding and no repositioning.
            // Example: title 50, minWidth 25 and minSize 60x20 give 75x20.
            if (size.Width + minWidth < minSize.Width)
            {
                btn.SetFrameSize(minSize);
            }
            else
            {
                btn.SetFrameSize(new CGSize(size.Width + minWidth, minSize.Height).ToInt());
            }
        }

        #endregion

        #region NSView

        /// <summary>
        /// 显示登录框之前切换当前窗口主题为白色
        /// </summary>
        /// <param name="appview"></param>
        public static void UseAquaAppearnce(this NSView view)
        {
            // Unlike the NSWindow overload, this uses a strict greater-than, so a value that
            // compares equal to "10.09" leaves the view unchanged.
            if (SeldeVia.Common.GetMacOSVersion(2).CompareTo("10.09") > 0)
            {
                view.Appearance = NSAppearance.GetAppearance(NSAppearance.NameAqua);
            }
        }
        /// <summary>
        /// 清空所有子界面
        /// </summary>
        /// <param name="view"></param>
        public static void ClearSubView(this NSView view)
        {
            if (view.Subviews.Length == 0)
                return;
            // Subviews is copied before the loop, so removing views does not change the array
            // being iterated. An empty view returns at once.
            NSView[] arry = view.Subviews.ToArray();
            foreach(var item in arry)
            {
                item.RemoveFromSuperview();
            }
            Array.Clear(arry, 0, arry.Length);
            arry = null;
        }

        public static void AddSubViewEx(this NSView view, NSView subView)
        {
            // Detaching first means a view that already has a parent is moved, not shared.
            // Re-adding it to the same parent puts it last in Subviews, in front of its siblings.
            subView.RemoveFromSuperview();
            view.AddSubview(subView);
        }

        public static NSView GetSubViewForIdentifier(this NSView view, string identifier)
        {
            // Checks only direct children and returns the first whose Identifier matches by
            // Compare. A null view or no match returns null.
            if (view == null)
                return null;
            NSView temp = null;
            foreach (NSView item in view.Subviews)
            {
                if (item.Identifier.Compare(identifier))
                {
                    temp = item;
                    break;
                }
            }
            return temp;
        }
        /// <summary>
        ///  背景内图片居中
        /// </summary>
        /// <param name="view"></param>
        /// <param name="leftValue">左边距</param>
        /// <param name="topValue">顶边距</param>
        public static void ToCenter(this NSView view,float leftValue=0,float topValue=0)
        {
            // A positive leftValue or topValue is used as-is, and zero or less centres that axis
            // in the superview. Example: superview 300x200, view 100x50, leftValue 0 and topValue
            // 20 give frame (100, 20, 100, 50). A view without a superview is unchanged.
            if (view.Superview != null)
            {
                var superRect = view.Superview.Frame;
                var rect = view.Frame;
                var left = leftValue > 0 ? leftValue : (superRect.Width - rect.Width) / 2;
                var top = topValue > 0 ? topValue : (superRect.Height - rect.Height) / 2;
                view.Frame = new CGRect(left, top, rect.Width, rect.Height).ToInt();
            }
        }
        /// <summary>
        /// 隐藏连续的重复的分割线
        /// </summary>
        /// <param name="menu"></param>
        /// <returns></returns>
        public static NSMenu ToHiddenSeparator(this NSMenu menu)
        {
            // last holds the most recent visible item that was kept shown. Items that are already
            // hidden are skipped and never shown again.
            NSMenuItem last = null;
            foreach (NSMenuItem item in menu.ItemArray())
            {
                if (!item.Hidden)
                {
                    if (last != null)
                    {
                        // A separator is hidden when it leads the menu or follows another kept
                        // separator. Example: sep, A, sep, sep, B, sep leaves A, sep, B visible
                        // once the trailing check below has run.
                        if (item.IsSeparatorItem && last.IsSeparatorItem)
                        {
                            item.Hidden = true;
                        }
                        else
                        {
                            last = item;
                        }
                    }
                    else if (item.IsSeparatorItem)
                    {
                        item.Hidden = true;

                    }
                    else
                    {
                        last = item;
                    }
                }
            }
            // Hides a separator left at the end. The same menu is returned so calls can be
            // chained.
            if(last!=null&&last.IsSeparatorItem)
            {
                last.Hidden = true;
            }
            return menu;
        }
        /// <summary>
        /// 设置 textview 样式
        /// </summary>
        /// <param name="textView"></param> 样式
        public static void SetParagraphStyle(this NSTextView textView, float lineSpacing,NSTextAlignment? textAlignment = null, NSLineBreakMode? lineBreakMode = null,
            float? headIndent = null,
            float? fontSize = null, bool? isThinFont = null, float? paragraphSpacing = null)
        {
            // Starts from a mutable copy of the default paragraph style, so settings that are not
            // supplied keep system defaults. lineSpacing is always applied, and each nullable
            // setting only when it has a value.
            var style = NSParagraphStyle.DefaultParagraphStyle.MutableCopy() as NSMutableParagraphStyle;
            style.LineSpacing = lineSpacing;
            if (textAlignment != null)
            {
                style.Alignment = (NSTextAlignment)textAlignment;
            }
            if (lineBreakMode!=null)
            {
                style.LineBreakMode = (NSLineBreakMode)lineBreakMode;
            }
            if(headIndent!=null)
            {
                style.HeadIndent = (float)headIndent;
            }
            if (paragraphSpacing != null)
            {
                style.ParagraphSpacing = (float)paragraphSpacing;
            }

            // fontSize picks a thin or regular system font of that size. A null isThinFont counts
            // as regular, and isThinFont has no effect without fontSize.
            if (fontSize!=null)
            {
                if (isThinFont==true)
                {
                    textView.Font = ThemeFont.SystemFontOfSizeThin((float)fontSize);
                }
                else
                {
                    textView.Font = ThemeFont.SystemFontOfSize((float)fontSize);
                }
            }
            textView.DefaultParagraphStyle = style;
        }
        #endregion

        /// <summary>
        /// 获取窗口title高度
        /// </summary>
        /// <param name="window"></param>
        /// <returns></returns>
        public static nfloat TitleHeight(this NSWindow window)
        {
            // The difference between the frame height and the content view height. Example: a
            // frame 622 tall with content 600 gives 22. Anything else between frame and content,
            // such as a toolbar, is included.
            return window.Frame.Height - window.ContentView.Frame.Height;
        }
    }

}
