/*
 * Parses four edge insets from a text spec and, given an image size and a target size, cuts both
 * into matching rectangles for stretch drawing. ImageRects[i] is the source piece and DrawRects[i]
 * is where that piece is drawn. In nine-piece mode the corners keep their size, the edge pieces
 * stretch along one axis and the centre stretches along both. In three-piece mode only the middle
 * column stretches, horizontally and at full height. Only the second constructor fills the arrays;
 * with the other constructors, or a null spec, they stay null and every inset is 0.
 */
using AppKit;
using CoreGraphics;
using System;
using System.Linq;

namespace GarroVik
{
    public class SplitHelper
    {
        public float Left
        {
            get;
            set;
        }

        public float Top
        {
            get;
            set;
        }

        public float Right
        {
            get;
            set;
        }

        public float Bottom
        {
            get;
            set;
        }

        public CGRect[] ImageRects
        {
            get;
        }

        public CGRect[] DrawRects
        {
            get;
        }

        /// <summary>
        /// Positional form only: "left,top,right,bottom" parsed with the current culture; fewer
        /// than four values throws IndexOutOfRangeException, and a non-number throws
        /// FormatException.
        /// </summary>
        public SplitHelper(string split)
        {
            Left = 0;
            Top = 0;
            Right = 0;
            Bottom = 0;

            if (split != null)
            {
                var strings = split.Split(',');
                Left = float.Parse(strings[0]);
                Top = float.Parse(strings[1]);
                Right = float.Parse(strings[2]);
                Bottom = float.Parse(strings[3]);
            }
        }

        public SplitHelper(string split, CGSize imgSize, CGSize drawSize, bool isNice = true)
        {
            Left = 0;
            Top = 0;
            Right = 0;
            Bottom = 0;

            if (split != null)
            {
                // Spaces are stripped first, so "l=4, r=4" works. The keyed form is used only when
                // "l=" appears in the spec; keys may come in any order, missing keys stay 0, and
                // unrecognised items are ignored. Without "l=", the order is left, top, right,
                // bottom, as in the first constructor.
                string[] strings = split.Replace(" ", "").Split(',');
                if (split.Contains("l="))
                {
                    for (int i = 0; i < strings.Length; i++)
                    {
                        string item = strings[i];
                        if (item.Contains("l="))
                        {
                            Left = float.Parse(item.Replace("l=", ""));
                        }
                        else if (item.Contains("r="))
                        {
                            Right = float.Parse(item.Replace("r=", ""));
                        }
                        else if (item.Contains("b="))
                        {
                            Bottom = float.Parse(item.Replace("b=", ""));
                        }
                        else if (item.Contains("t="))
                        {
                            Top = float.Parse(item.Replace("t=", ""));
                        }
                    }
                }
                else
                {
                    Left = float.Parse(strings[0]);
                    Top = float.Parse(strings[1]);
                    Right = float.Parse(strings[2]);
                    Bottom = float.Parse(strings[3]);
                }

                if (isNice)
                {
                    // Pieces 0 to 2 start at y 0 and are Bottom high, pieces 6 to 8 start Top
                    // below the full height, and 3 to 5 fill the band between; columns follow Left
                    // and Right the same way. With image 30x30, target 100x40 and all insets 10,
                    // ImageRects[4] is (10,10,10,10) while DrawRects[4] is (10,10,80,20). Left
                    // plus Right must stay within both widths, and Top plus Bottom within both
                    // heights, or the middle pieces get negative sizes.
                    ImageRects = new CGRect[9];
                    DrawRects = new CGRect[9];

                    //左上角
                    ImageRects[0] = new CGRect(0, 0, Left, Bottom);
                    DrawRects[0] = new CGRect(0, 0, Left, Bottom);

                    //中上角
                    ImageRects[1] = new CGRect(Left, 0, imgSize.Width - Left - Right, Bottom);
                    DrawRects[1] = new CGRect(Left, 0, drawSize.Width - Left - Right, Bottom);

                    //右上角
                    ImageRects[2] = new CGRect(imgSize.Width - Right, 0, Right, Bottom);
                    DrawRects[2] = new CGRect(drawSize.Width - Right, 0, Right, Bottom);

                    //左中角
                    ImageRects[3] = new CGRect(0, Bottom, Left, imgSize.Height - Bottom - Top);
                    DrawRects[3] = new CGRect(0, Bottom, Left, drawSize.Height - Bottom - Top);

                    //中间
                    ImageRects[4] = new CGRect(Left, Bottom, imgSize.Width - Left - Right, imgSize.Height - Bottom - Top);
                    DrawRects[4] = new CGRect(Left, Bottom, drawSize.Width - Left - Right, drawSize.Height - Bottom - Top);

                    //右中角
                    ImageRects[5] = new CGRect(imgSize.Width - Right, Bottom, Right, imgSize.Height - Bottom - Top);
                    DrawRects[5] = new CGRect(drawSize.Width - Right, Bottom, Right, drawSize.Height - Bottom - Top);

                    //左下角
                    ImageRects[6] = new CGRect(0, imgSize.Height - Top, Left, Top);
                    DrawRects[6] = new CGRect(0, drawSize.Height - Top, Left, Top);

                    //中下角
                    ImageRects[7] = new CGRect(Left, imgSize.Height - Top, imgSize.Width - Left - Right, Top);
                    DrawRects[7] = new CGRect(Left, drawSize.Height - Top, drawSize.Width - Left - Right, Top);

                    //右下角
                    ImageRects[8] = new CGRect(imgSize.Width - Right, imgSize.Height - Top, Right, Top);
                    DrawRects[8] = new CGRect(drawSize.Width - Right, drawSize.Height - Top, Right, Top);
                }
                else
                {
                    //需要绘制的3块，是原图和绘制后进行对比得到的3块区域，可以保证适配任意大小的情况下，比例都能相对准确
                    ImageRects = new CGRect[3];
                    DrawRects = new CGRect[3];

                    // Each piece spans the full height of its size, so only Left and Right shape
                    // this split.
                    ImageRects[0] = new CGRect(0, 0, Left, imgSize.Height);
                    DrawRects[0] = new CGRect(0, 0, Left, drawSize.Height);

                    ImageRects[1] = new CGRect(Left, 0, imgSize.Width - Left - Right, imgSize.Height);
                    DrawRects[1] = new CGRect(Left, 0, drawSize.Width - Left - Right, drawSize.Height);

                    ImageRects[2] = new CGRect(imgSize.Width - Right, 0, Right, imgSize.Height);
                    DrawRects[2] = new CGRect(drawSize.Width - Right, 0, Right, drawSize.Height);
                }
            }
        }

        /// <summary>
        /// Sets the insets directly without building any rectangles.
        /// </summary>
        public SplitHelper(float left, float top, float right, float bottom)
        {
            Left = left;
            Top = top;
            Right = right;
            Bottom = bottom;
        }
    }
}
