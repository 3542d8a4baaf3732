/*
 * Holds four integer insets (left, top, right, bottom) and exposes their horizontal and vertical
 * sums. A padding can be built from one value for all sides, from four values, or from a
 * comma-separated string. GetString writes the "l,t,r,b" form that the string constructor reads
 * back.
 */
using System;
namespace GarroVik
{
	public struct tbPadding
	{
		private int m_WidthLeft;

		private int m_HeightTop;

		private int m_WidthRight;

		private int m_HeightButtom;

		public int Left
		{
			get
			{
				return this.m_WidthLeft;
			}
			set
			{
				this.m_WidthLeft = value;
			}
		}

		public int Top
		{
			get
			{
				return this.m_HeightTop;
			}
			set
			{
				this.m_HeightTop = value;
			}
		}

		public int Right
		{
			get
			{
				return this.m_WidthRight;
			}
			set
			{
				this.m_WidthRight = value;
			}
		}

		public int Bottom
		{
			get
			{
				return this.m_HeightButtom;
			}
			set
			{
				this.m_HeightButtom = value;
			}
		}

		/// <summary>
		/// For example, Left 4 and Right 6 give 10.
		/// </summary>
		public int Horizontal
		{
			get
			{
                return m_WidthLeft + m_WidthRight;
			}
		}

		public int Vertical
		{
			get
			{
                return (m_HeightTop + m_HeightButtom);
			}
		}

		public bool IsEmpty
		{
			get
            {
                return ((m_WidthLeft == 0) && (m_WidthRight == 0) && (m_HeightTop == 0) && (m_HeightButtom == 0));
			}
		}

        /// <summary>
        /// The static constructor sets this to all zeros.
        /// </summary>
        public static tbPadding Empty;

        public tbPadding(int intAll)
		{
			this = default(tbPadding);           
			this.m_WidthLeft = intAll;
			this.m_HeightTop = intAll;
			this.m_WidthRight = intAll;
			this.m_HeightButtom = intAll;
		}

        public tbPadding(int intWidthLeft, int intHeightTop, int intWidthRight, int intHeightButtom)
		{
			this = default(tbPadding);
            m_WidthLeft = intWidthLeft;
			this.m_HeightTop = intHeightTop;
			this.m_WidthRight = intWidthRight;
			this.m_HeightButtom = intHeightButtom;
		}

		/// <summary>
		/// For example, "4,2,6,8" gives Left 4, Top 2, Right 6, Bottom 8, and any parts after the
		/// fourth are ignored. A null string, fewer than four parts or a non-numeric part resets
		/// all sides to 0.
		/// </summary>
		public tbPadding(string PointString)
		{
			this = default(tbPadding);
			try
			{
				string[] values = PointString.Split(new char[]
				{
					','
				});
                m_WidthLeft = Convert.ToInt32(values[0]);
				this.m_HeightTop = Convert.ToInt32(values[1]);
				this.m_WidthRight = Convert.ToInt32(values[2]);
				this.m_HeightButtom = Convert.ToInt32(values[3]);
			}
			catch
			{
				this.m_WidthLeft = 0;
				this.m_HeightTop = 0;
				this.m_WidthRight = 0;
				this.m_HeightButtom = 0;
			}
		}

		public string GetString
		{
			get
			{
				return string.Format("{0},{1},{2},{3}", new object[]
				{
                    m_WidthLeft,
					this.m_HeightTop,
					this.m_WidthRight,
					this.m_HeightButtom
				});
			}
		}

        static tbPadding()
        {
            Empty = new tbPadding(0);
        }


		public override string ToString()
		{
			// This labelled form cannot be parsed back; use GetString for a round trip.
			return "Width1=" + this.Left.ToString() + "Height1=" + this.Top.ToString() + "Width2=" + this.Right.ToString() + "Height2=" + this.Bottom.ToString();
		}
	}
}
