/*
 * Holds one display's identity, bounds, refresh rate, colour depth and orientation, and
 * RTCScreenSort orders such records by the origin of Bound alone, comparing X first and Y only on
 * a tie, so a sorted list runs left to right.
 */
using System;
using System.Collections.Generic;
using CoreGraphics;

namespace quameVik.Android
{
    public class RTCScreen
    {
        /// <summary>
        /// 显示器ID
        /// </summary>
        public int ID;

        /// <summary>
        /// 显示器名称
        /// </summary>
        public string Name;

        /// <summary>
        /// 显示器索引值
        /// </summary>
        public long DisplayIndex;

        /// <summary>
        /// 显示器集成索引值
        /// </summary>
        public long CollectionIndex;

        /// <summary>
        /// 屏幕边界值
        /// </summary>
        public CGRect Bound;

        /// <summary>
        /// 刷新率
        /// </summary>
        public int Frequency;

        /// <summary>
        /// 颜色位数
        /// </summary>
        public int BitsPerPel;

        /// <summary>
        /// 目标像素旋转角度
        /// </summary>
        public int Orientation;

        public override string ToString()
        {
            // The text shows the whole Bound rectangle but leaves out Frequency and BitsPerPel.
            return $"ID:{this.ID},Name:{this.Name},X:{this.Bound},DisplayIndex:{this.DisplayIndex},CollectionIndex:{this.CollectionIndex},Orientation:{this.Orientation}";
        }

        public RTCScreen()
        {
            Name = String.Empty;
            // Bound starts as the zero rectangle, so a screen never given bounds sorts as if it
            // were at the origin.
            Bound = CGRect.Empty;
        }
    }

    public class RTCScreenSort : Comparer<RTCScreen>
    {
        public override int Compare(RTCScreen a, RTCScreen b)
        {
            CGRect aBound = a.Bound;
            CGRect bBound = b.Bound;
            // Width and height never count: screens at (0,0) and (1920,0) give -1, and screens
            // with equal origins give 0.
            if (aBound.X < bBound.X)
            {
                return -1;
            }
            if (aBound.X > bBound.X)
            {
                return 1;
            }
            if (aBound.Y < bBound.Y)
            {
                return -1;
            }
            if (aBound.Y > bBound.Y)
            {
                return 1;
            }
            return 0;
        }
    }
}
