/*
 * Static NSColor palette of fixed RGB colors, plus one background color chosen by comparing
 * SeldeVia.Common.OSVersion with 10.8.
 */
using AppKit;
using System;

namespace quameVik.CoreModule
{
	public class MyColor
	{
		public static NSColor UnderPageBackgroundColor
		{
			get
			{
				// CompareTo must be strictly positive, so only versions above 10.8 get the system
				// under-page color; 10.8 itself and earlier get white.
				if (SeldeVia.Common.OSVersion.CompareTo(new Version(10, 8)) > 0)
				{
					return NSColor.UnderPageBackgroundColor;
				}
				else
				{
					return NSColor.White;
				}
			}
		}

		public static NSColor Silver
		{
			get
			{
				return NSColor.FromRgb(192, 192, 192);
			}
		}

		/// <summary>
		/// 绿色
		/// </summary>
		public static NSColor DarkGreen
		{
			get
			{
				return NSColor.FromRgb(16, 162, 99);
			}
		}

		/// <summary>
		/// 金色
		/// </summary>
		public static NSColor Gold
		{
			get
			{
				return NSColor.FromRgb(246, 185, 77);
			}
		}

		/// <summary>
		/// 天蓝色
		/// </summary>
		public static NSColor LightBlue
		{
			get
			{
				return NSColor.FromRgb(87, 171, 216);
			}
		}
	}
}
