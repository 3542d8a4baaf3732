/*
 * Shows the pointing-hand cursor while the pointer is over the button and the arrow cursor once it
 * leaves. A tracking area, rebuilt on each UpdateTrackingAreas call, delivers the enter, exit and
 * cursor-update events that drive this. ActionCode, TagObject and IsSelected are stored values
 * that nothing here reads.
 */
using System;
using System.CodeDom;
using AppKit;
using CoreGraphics;
using Foundation;

namespace GarroVik
{
    [Register("tbHanderButton")]
    public class tbHanderButton : NSButton
    {
        private NSTrackingArea _trackingArea;

        public int ActionCode { get; set; }

        public object TagObject { get; set; }

        public bool IsSelected { get; set; }

        private NSTrackingArea TrackingArea
        {
            get
            {
                if (_trackingArea == null)
                {
                    // Unlike a plain hover area, this one also requests CursorUpdate events, so
                    // AppKit asks the button to set the cursor.
                    _trackingArea = new NSTrackingArea(Bounds,
                        NSTrackingAreaOptions.MouseMoved
                        | NSTrackingAreaOptions.MouseEnteredAndExited
                        | NSTrackingAreaOptions.ActiveAlways
                        | NSTrackingAreaOptions.CursorUpdate
                        | NSTrackingAreaOptions.InVisibleRect, this, null);
                }
                return _trackingArea;
            }

            set
            {
                _trackingArea = value;
            }
        }

        public tbHanderButton()
        {
            Console.WriteLine("tbHanderButton");
        }

        public tbHanderButton(IntPtr handle) : base(handle)
        {

        }

        public override void AwakeFromNib()
        {
            base.AwakeFromNib();
        }

        public override void MouseExited(NSEvent theEvent)
        {
            NSCursor.ArrowCursor.Set();
            base.MouseExited(theEvent);
        }

        /// <summary>
        /// Sets the hand after the base call so it replaces whatever cursor the base handler set.
        /// </summary>
        public override void CursorUpdate(NSEvent theEvent)
        {
            base.CursorUpdate(theEvent);
            NSCursor.PointingHandCursor.Set();
        }

        public override void MouseEntered(NSEvent theEvent)
        {
            NSCursor.PointingHandCursor.Set();
            base.MouseEntered(theEvent);
        }

        /// <summary>
        /// Swaps in a fresh area built from the current Bounds each time AppKit asks for tracking
        /// areas to be updated.
        /// </summary>
        public override void UpdateTrackingAreas()
        {
            base.UpdateTrackingAreas();
            RemoveTrackingArea(TrackingArea);
            TrackingArea = null;
            AddTrackingArea(TrackingArea);
        }
    }
}
