/*
 * Holds four integer edge sizes (left, top, right, bottom) and converts them to and from a
 * comma-separated text form. The string constructor reads the same "left,top,right,bottom" order
 * that GetString writes, so a value written by GetString parses back to equal fields.
 */
using System;

namespace GarroVik
{
	public struct tbPadding
	{
		public static tbPadding Empty;

		int mLeft;
		int mTop;
		int mRight;
		int mBottom;

		static tbPadding()
		{
			Empty = new tbPadding(0);
		}

		/// <summary>
		/// Sets every side to the same value, so new tbPadding(4) gives Horizontal 8 and Vertical
		/// 8.
		/// </summary>
		public tbPadding(int intAll)
		{
			this = default(tbPadding);
			mLeft = intAll;
			mTop = intAll;
			mRight = intAll;
			mBottom = intAll;
		}

		public tbPadding(int intWidthLeft, int intHeightTop, int intWidthRight, int intHeightButtom)
		{
			this = default(tbPadding);
			mLeft = intWidthLeft;
			mTop = intHeightTop;
			mRight = intWidthRight;
			mBottom = intHeightButtom;
		}

		/// <summary>
		/// Any parse failure resets all four sides to zero, so a partly read string never leaves
		/// mixed values. Failures include null input, fewer than four parts and non-numeric parts.
		/// Parts after the fourth are ignored, and spaces around a number are accepted.
		/// </summary>
		public tbPadding(string PointString)
		{
			this = default(tbPadding);
			try
			{
				string[] strPadding = PointString.Split(',');
				mLeft = Convert.ToInt32(strPadding[0]);
				mTop = Convert.ToInt32(strPadding[1]);
				mRight = Convert.ToInt32(strPadding[2]);
				mBottom = Convert.ToInt32(strPadding[3]);
			}
			catch
			{
				mLeft = 0;
				mTop = 0;
				mRight = 0;
				mBottom = 0;
			}
		}

		public bool IsEmpty
		{
			get
			{
				return mLeft == 0 && mRight == 0 && mTop == 0 && mBottom == 0;
			}
		}

		public string GetString
		{
			get
			{
				return string.Format("{0},{1},{2},{3}", mLeft, mTop, mRight, mBottom);
			}
		}

		public int Left
		{
			get
			{
				return mLeft;
			}
			set
			{
				mLeft = value;
			}
		}

		public int Top
		{
			get
			{
				return mTop;
			}
			set
			{
				mTop = value;
			}
		}

		public int Right
		{
			get
			{
				return mRight;
			}
			set
			{
				mRight = value;
			}
		}

		public int Bottom
		{
			get
			{
				return mBottom;
			}
			set
			{
				mBottom = value;
			}
		}

		/// <summary>
		/// Sum of both side widths. For "3,1,5,2" this is 3 + 5 = 8, and Vertical below is 1 + 2 =
		/// 3.
		/// </summary>
		public int Horizontal
		{
			get
			{
				return mLeft + mRight;
			}
		}

		public int Vertical
		{
			get
			{
				return mTop + mBottom;
			}
		}

		public override string ToString()
		{
			return "Left:" + Left.ToString() + ",Top:" + Top.ToString() + ",Right:" + Right.ToString() + ",Bottom:" + Bottom.ToString();
		}
	}
	
}
