/*
 * Holds the parameters of one input action as EventArgs; the setAsCursorMode overloads switch it
 * to cursor mode by picking the button and touch type.
 */
using System;
using System.Windows.Forms;
using CoreGraphics;

namespace quameVik.CoreModule
{
	public class ActionPara:EventArgs
	{
		public scActionType actionType;

		public Keys inputKeyCode;

		public EventKeyboard inputKeyType;

		public int inputWheel;

		/// <summary>
		/// 鼠标按键名
		/// </summary>
		public EventButton button;

		public EventTouch touchType;

		/// touch event point.
		public CGPoint touchLocation;

		public CGSize sizeScreenOnComputer;

		public bool forceByClick;

		public bool cursorMode;

		public long passTime;

		public int index;

		public bool updateLastSendMovePosition;
		public bool updateLastSendMovePositionOnly;


		/// <summary>
		/// Uses TouchMove as the touch type whatever isTouchMove is.
		/// </summary>
		public void setAsCursorMode (bool isTouchMove)
		{
			setAsCursorMode (isTouchMove, EventTouch.TouchMove);
		}

		public void setAsCursorMode (bool isTouchMove, EventTouch touchType)
		{
			// True picks the left button, false the right; cursorMode is then always set true.
			this.button = isTouchMove ? EventButton.LButton : EventButton.RButton;
			this.touchType = touchType;
			this.cursorMode = true;
		}

		public ActionPara ()
		{

		}

	}
}
