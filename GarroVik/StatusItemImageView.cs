/*
 * Image view that becomes its status item's custom view and tracks left-button presses itself.
 * While the button is held it shows AlternateImage over a highlighted status-bar background. A
 * release inside the visible view reports AirMsgType.ClickStatusView through AirSocket.Shares.
 */
using AppKit;
using Foundation;

namespace GarroVik
{
    [Register("StatusItemImageView")]
    public class StatusItemImageView : NSImageView
    {
        NSStatusItem _statusItem;
        public StatusItemImageView(NSStatusItem statusItem)
        {
            _statusItem = statusItem;
            _statusItem.View = this;
        }

        /// <summary>
        /// Write-only switch that redraws the status bar background in the pressed or normal style
        /// and picks the matching image.
        /// </summary>
        bool isMouseDown
        {
            set
            {
                _statusItem?.DrawStatusBarBackground(this.Bounds, value);
                Image = value ? AlternateImage : NormalImage;
            }
        }

        public override void MouseDown(NSEvent theEvent)
        {
            bool blnKeepOn = true;
            bool blnIsInside = true;
            CoreGraphics.CGPoint mouseLocation = CoreGraphics.CGPoint.Empty;
            CoreGraphics.CGRect bounds = Bounds;

            isMouseDown = true;
            // Blocks in a local loop that pulls only left-button up and drag events from the
            // window until the button is released. It stops early if the view has no window.
            while (blnKeepOn)
            {
                if (this.Window == null)
                {
                    break;
                }

                theEvent = Window.NextEventMatchingMask((NSEventMask.LeftMouseUp | NSEventMask.LeftMouseDragged));
                mouseLocation = ConvertPointFromView(theEvent.LocationInWindow, null);
                blnIsInside = IsMouseInRect(mouseLocation, bounds);
                switch (theEvent.Type)
                {
                    case NSEventType.LeftMouseUp:
                        blnKeepOn = false;
                        isMouseDown = false;
                        // A release outside the bounds, or while the view is hidden, only restores
                        // the normal look and reports no click.
                        if ((blnIsInside) && (!this.Hidden))
                        {
                            AirSocket.Shares.OnCallBack(AirMsgType.ClickStatusView);
                        }
                        break;
                    case NSEventType.LeftMouseDragged:
                        break;
                }
            }
        }

        public NSImage NormalImage { get; set; }

        public NSImage AlternateImage { get; set; }
    }
}
