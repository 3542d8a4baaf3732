/*
 * Carries one mouse event from the mirror view: its location, the kind of event, which button was
 * pressed, and scroll and drag details. TouchType turns the mouse event kind into a touch phase,
 * so the same object can drive touch input. The constructor sets only the location, the event kind
 * and CrossTime; every other flag, point and scroll value keeps its default until a caller assigns
 * it.
 */
using CoreGraphics;

namespace GarroVik
{
	public class AirMouseEventArgs : System.EventArgs
	{
		private MouseEventTypeEnum mMouseEventType;
		/// <summary>
		/// 鼠标事件类型
		/// </summary>
		public MouseEventTypeEnum MouseEventType
		{
			get
			{
				return mMouseEventType;
			}
			set
			{
				mMouseEventType = value;
			}
		}

		private MouseTypeEnum mMouseType;
		/// <summary>
		/// 鼠标的类型：左键（Left）， 右键（Right）
		/// </summary>
		public MouseTypeEnum MouseType
		{
			get
			{
				return mMouseType;
			}
			set
			{
				mMouseType = value;
			}
		}

		private CGPoint mLocation;
		/// <summary>
		/// 位置参数
		/// </summary>
		public CGPoint Location {
			get
			{
				return mLocation;
			}
			set
			{
				mLocation = value;
			}
		}

		private CGPoint mOtherLocation;
		/// <summary>
		/// 两个位置参数,目前只用于双击两个位置比较接近
		/// </summary>
		public CGPoint OtherLocation
		{
			get
			{
				return mOtherLocation;
			}
			set
			{
				mOtherLocation = value;
			}
		}

		/// <summary>
		/// The constructor does not set this flag, so it stays false until assigned together with
		/// OtherLocation.
		/// </summary>
		private bool mHasOtherPoint;
		/// <summary>
		/// 是否存在其他的位置点,目前只用于双击两个位置比较接近
		/// </summary>
		public bool HasOtherPoint
		{
			get
			{
				return mHasOtherPoint;
			}
			set
			{
				mHasOtherPoint = value;
			}
		}

		private bool mIsScrollWhell;
		public bool IsScrollWhell
		{
			get
			{
				return mIsScrollWhell;
			}
			set
			{
				mIsScrollWhell = value;
			}
		}

		private bool mIsMouseDragged;
		public bool IsMouseDragged
		{
			get
			{
				return mIsMouseDragged;
			}
			set
			{
				mIsMouseDragged = value;
			}
		}

		private bool _isInside = false;
		/// <summary>
		/// （滚轮专用），表示当前鼠标是否在移动区域内
		/// </summary>
		public bool IsInside
		{
			get
			{
				return _isInside;
			}
			set
			{
				_isInside = value;
			}
		}

		private bool _canDragMove = false;
		/// <summary>
		/// （滚轮专用），当鼠标按下时，点位的和当前滑动偏移位置是否close，将决定是否使用滑动动画
		/// </summary>
		public bool CanDragMove
		{
			get
			{
				return _canDragMove;
			}
			set
			{
				_canDragMove = value;
			}
		}

		private int mCrossTime;
		/// <summary>
		/// 跨过多少像素
		/// </summary>
		public int CrossTime
		{
			get
			{
				return mCrossTime;
			}
			set
			{
				mCrossTime = value;
			}
		}

		/// <summary>
		/// nfloat follows the native pointer width, which matches the CoreGraphics types used for
		/// Location.
		/// </summary>
		private System.nfloat mScrollX;
		/// <summary>
		/// X方向滑动的距离
		/// </summary>
		public System.nfloat ScrollX
		{
			get
			{
				return mScrollX;
			}
			set
			{
				mScrollX = value;
			}
		}

        private System.nfloat mScrollY;
        /// <summary>
        /// Y方向滑动的距离
        /// </summary>
        public System.nfloat ScrollY
        {
            get
            {
                return mScrollY;
            }
            set
            {
                mScrollY = value;
            }
        }

        /// <summary>
        /// 传递触碰类型、
        /// </summary>
        public TouchEventType TouchType
        {
            get
            {
                // MouseDown, MouseMove and MouseUp map to Press, Update and Release. Every other
                // event kind also maps to Release, so an unexpected kind ends a touch instead of
                // starting or moving one.
                switch (MouseEventType)
                {
                    case MouseEventTypeEnum.MouseDown:
                        return TouchEventType.Press;
                    case MouseEventTypeEnum.MouseMove:
                        return TouchEventType.Update;
                    case MouseEventTypeEnum.MouseUp:
                        return TouchEventType.Release;
                    default:
                        return TouchEventType.Release;

                }
            }

        }

        public AirMouseEventArgs(CGPoint location, MouseEventTypeEnum mouseType)
		{
			Location = location;
			MouseEventType = mouseType;
			// CrossTime starts at -1 instead of 0, so a later assignment of 0 can be told apart
			// from the constructed value.
			CrossTime = -1;
		}
	}
}
