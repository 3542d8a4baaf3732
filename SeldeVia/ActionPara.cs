/*
 * Holds the parameters of one input action to send: which button, what kind of touch, where, the
 * remote screen size and a few flags, as plain public fields.
 */
using CoreGraphics;

namespace SeldeVia
{
    public class ActionPara
    {
        public EventButton button;
        public EventTouch touchType;
        public CGPoint touchLocation;
        public CGSize sizeScreenOnComputer;
        public bool forceByClick = false;
        public bool cursorMode = false;
        public long passTime = 0;
        public int index;
        public bool updateLastSendMovePosition = false;
        /// <summary>
        /// Defaults the action kind to TouchMove.
        /// </summary>
        public void setAsCursorMode(bool isTouchMove)
        {
            setAsCursorMode(isTouchMove, EventTouch.TouchMove);
        }
        /// <summary>
        /// Sets button to Touch when isTouchMove is true and to Cursor otherwise, then marks the
        /// action as cursor mode.
        /// </summary>
        public void setAsCursorMode(bool isTouchMove, EventTouch actionType)
        {
            this.button = isTouchMove==true? EventButton.Touch: EventButton.Cursor;
            this.touchType = actionType;
            this.cursorMode = true;
        }
    }
}
