/*
 * Carries a view's mouse action to event handlers: the raw AppKit event or a point, its mouse
 * event type, and a rotation direction.
 */
using System;
using AppKit;
using CoreGraphics;
namespace GarroVik
{
    public class ActionViewEventArgs : EventArgs
    {
        public RotationOrietation Orietation { get; set; }
        public NSEvent theEvent { get; set; }
        public MouseEventTypeEnum MouseEventType { get; set; }
        public CGPoint Point { get; set; }

        /// <summary>
        /// Orietation starts as Left here, and both other constructors chain to this one, so they
        /// inherit that default.
        /// </summary>
        public ActionViewEventArgs()
            :base()
        {
            Orietation = RotationOrietation.Left;
            theEvent = null;
        }
        public ActionViewEventArgs(NSEvent e, MouseEventTypeEnum eventType):this()
        {
            theEvent = e;
            MouseEventType = eventType;
        }
        public ActionViewEventArgs(CGPoint point, MouseEventTypeEnum eventType) : this()
        {
            Point = point;
            MouseEventType = eventType;
        }
    }
}
