using Foundation;
using System;
using System.Text.RegularExpressions;
using System.Linq;
using AppKit;
using CoreGraphics;
using Serilog;

namespace GarroVik
{
	[Register ("tbColorfulLabel")]
	public class tbColorfulLabel : NSTextField
	{
        private NSColor _color;
        private string _displayText;
        private NSMutableDictionary _dictText;
        private NSMutableDictionary _dictValue;
        private Regex _regex;
        private string[] _values;
        private NSFont _valueFont;
        #region Public Properties

        public NSFont ValueFont
        {
            get
            {
                if (_valueFont == null)
                {
                    _valueFont = Font;
                }

                return _valueFont;
            }
            set
            {
                _valueFont = value;
            }
        }

        public bool IsBoldValue
        {
            get;
            set;
        }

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
            set
            {
                _displayText = value;
            }
        }
        public string[] Values
        {
            get
            {
                if (_values != null && _values.Length == 0)
                {
                    _values = null;
                }

                return _values;
            }
            set
            {
                _values = value;
            }
        }
        public NSColor ValueColor
        {
            get
            {
                if (_color == null)
                {
                    ValueColor = NSColor.FromDeviceRgba(0.937f, 0.427f, 0.098f, 1);
                }

                return _color;
            }
            set
            {
                _color = value;
                _dictValue = null;
                NeedsDisplay = true;
            }
        }

        public float ValuePadding
        {
            get;
            set;
        }
        #endregion

        #region Constructors

        public tbColorfulLabel()
        {
            Initialize();
        }

        public tbColorfulLabel(IntPtr handle) : base(handle)
        {
            Initialize();
        }

        void Initialize()
        {
            Values = new string[] { "" };
        }

        #endregion

        #region Public Methods

        Regex AnalysisRegex
        {
            get
            {
                if (_regex == null)
                {
                    _regex = new Regex(@"\{\d+\}");//用正则表达式法
                }

                return _regex;
            }
        }

        /// <summary>
        /// 设置部分显示文本
        /// </summary>
        /// <param name="displayText"></param>
        /// <param name="values"></param>
        public void SetDisplayText(String displayText, String[] values)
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

        /// <summary>
        /// 设置部分显示文本（传递色彩与字体） | Set display text.
        /// </summary>
        /// <param name="displayText"></param>
        /// <param name="values"></param>
        /// <param name="valueColor">Value color.</param>
        /// <param name="valueFont">Value font.</param>
        /// <param name="boldFont">Bole font.</param>
        public void SetDisplayText(String displayText, String[] values, NSColor valueColor, NSFont valueFont, Boolean boldFont)
        {
            DisplayText = displayText;
            Values = values;
            ValueColor = valueColor;
            IsBoldValue = boldFont;
            ValueFont = valueFont;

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

        #endregion

        #region Overriding Methods

        public override void DrawRect(CGRect dirtyRect)
        {
            using (NSAutoreleasePool pool = new NSAutoreleasePool())
            {
                try
                {
                    // 只可以强制绘制原图
                    dirtyRect = new CGRect(0, 0, Bounds.Width, Bounds.Height);

                    // 创建文字属性
                    if (_dictText == null)
                    {
                        _dictText = getStringDictionary(TextColor, Font);
                    }

                    if (_dictValue == null)
                    {
                        _dictValue = getStringDictionary(ValueColor, ValueFont, IsBoldValue);
                    }

                    // 需要绘制的文本
                    String drawText = null;
                    // 文本宽度
                    nfloat textWidth = 0;
                    // 绘制的x点
                    nfloat drawX = 0.0f;
                    int i = 0;

                    // 获取文本宽度
                    textWidth = 0;
                    drawText = DisplayText;
                    if (Values != null)
                    {
                        // 替换文本中可替换的部分
                        for (i = 0; i < Values.Length; i++)
                        {
                            drawText = drawText.Replace("{" + i + "}", Values[i]);
                        }

                        using (NSString objStrTotal = new NSString(drawText))
                        {
                            textWidth += objStrTotal.StringSize(_dictText).Width;

                            // 测算可替换部分宽度
                            textWidth += (nfloat)(2 * ValuePadding * Values.Length);
                        }
                    }
                    else
                    {
                        using (NSString objStrTotal = new NSString(drawText))
                        {
                            textWidth += objStrTotal.StringSize(_dictText).Width;
                        }
                    }

                    // 设置起始点x坐标
                    if (Alignment == NSTextAlignment.Right)
                    {
                        drawX = this.Frame.Width - textWidth;
                    }
                    else if (Alignment == NSTextAlignment.Center)
                    {
                        drawX = (this.Frame.Width - textWidth) / 2;
                    }
                    else if (Alignment == NSTextAlignment.Left)
                    {
                        drawX = 0.0f;
                    }

                    drawText = DisplayText;

                    // 绘制文字(采取分段绘制)
                    if (Values != null)
                    {
                        try
                        {
                            for (i = 0; i < Values.Length; i++)
                            {
                                // 文本标记
                                string tag = "{" + i + "}";
                                int subStart = 0;
                                int subIndex = drawText.IndexOf(tag);
                                using (NSString objStrDisplay = new NSString(drawText.Substring(subStart, subIndex)))
                                {
                                    nfloat objWidth = objStrDisplay.StringSize(_dictText).Width;
                                    objStrDisplay.DrawString(new CGPoint(drawX, 0), _dictText);
                                    drawX += objWidth + ValuePadding;
                                }

                                using (NSString objStrValue = new NSString(Values[i]))
                                {
                                    nfloat objValueWidth = objStrValue.StringSize(_dictValue).Width;
                                    objStrValue.DrawString(new CGPoint(drawX, 0), _dictValue);
                                    drawX += objValueWidth + ValuePadding;
                                }

                                drawText = drawText.Substring(subIndex + tag.Length);
                            }
                        }
                        catch { }
                    }

                    if (drawText.Length > 0)
                    {
                        using (NSString objStrEnd = new NSString(drawText))
                        {
                            objStrEnd.DrawString(new CGPoint(drawX, 0), _dictText);
                        }

                    }
                }
                catch (Exception x)
                {
                    Log.Warning(x, "tbColorfulLabel.DrawRect");
                }
            }
        }

        /// <summary>
        /// 设置绘制文本所用格式
        /// </summary>
        /// <returns>The string dictionary.</returns>
        /// <param name="color">Color.</param>
        /// <param name="font">Font.</param>
        private NSMutableDictionary getStringDictionary(NSObject color, NSObject font)
        {
            NSMutableDictionary _dictionary = new NSMutableDictionary();

            NSMutableParagraphStyle objMutablePS = new NSMutableParagraphStyle();
            objMutablePS.Alignment = Alignment;
            objMutablePS.LineBreakMode = NSLineBreakMode.TruncatingMiddle;

            _dictionary.SetValueForKey(color, NSStringAttributeKey.ForegroundColor);
            _dictionary.SetValueForKey(objMutablePS, NSStringAttributeKey.ParagraphStyle);
            _dictionary.SetValueForKey(font, NSStringAttributeKey.Font);
            // 字体颜色，Alignment,Font
            return _dictionary;
        }

        /// <summary>
        /// 设置绘制文本所用格式（已带字体类型）
        /// </summary>
        /// <returns>The string dictionary.</returns>
        /// <param name="color">Color.</param>
        /// <param name="font">Font.</param>
        private NSMutableDictionary getStringDictionary(NSObject color, NSObject font, Boolean bold)
        {
            NSMutableDictionary _dictionary = new NSMutableDictionary();

            NSMutableParagraphStyle objMutablePS = new NSMutableParagraphStyle();
            objMutablePS.Alignment = Alignment;
            objMutablePS.LineBreakMode = NSLineBreakMode.TruncatingMiddle;

            _dictionary.SetValueForKey(color, NSStringAttributeKey.ForegroundColor);
            _dictionary.SetValueForKey(objMutablePS, NSStringAttributeKey.ParagraphStyle);
            _dictionary.SetValueForKey(font, NSStringAttributeKey.Font);
            // 字体颜色，Alignment,Font
            return _dictionary;
        }

        #endregion

        void ReleaseDesignerOutlets()
        {
        }
	}
}
