/*
 * Fills its bounds with a rounded rectangle in BackgroundColor, or in light gray when no color is
 * set, and lets mouse-downs move the window. AwakeFromNib registers a tracking area over the
 * visible rect and sets both corner radii to 4. SetStyle replaces the color and radii, and the
 * next redraw uses them.
 */
using System;
using Foundation;
using AppKit;
using CoreGraphics;
using Serilog;

namespace GarroVik
{
    [Register("BackgroundView")]
    public class BackgroundView : NSView
    {
        public BackgroundView()
        {
        }
        public BackgroundView(IntPtr handle) : base(handle)
        {
        }

        public NSColor BackgroundColor { get; set; }

        public float xRadius { get; set; }
        public float yRadius { get; set; }

        public override void AwakeFromNib()
        {
            base.AwakeFromNib();
            // InVisibleRect makes AppKit keep the area matched to the visible rect, so the Bounds
            // passed here need not be updated on resize.
            NSTrackingArea _trackingArea = new NSTrackingArea(Bounds, NSTrackingAreaOptions.InVisibleRect | NSTrackingAreaOptions.ActiveAlways | NSTrackingAreaOptions.MouseMoved | NSTrackingAreaOptions.MouseEnteredAndExited, this, null);
            AddTrackingArea(_trackingArea);
            yRadius = 4;
            xRadius = 4;
            
        }

        public void SetStyle(NSColor backgroundColor, float xradius,float yradius)
        {
            BackgroundColor = backgroundColor;
            xRadius = xradius;
            yRadius = yradius;
        }
        public override void DrawRect(CGRect dirtyRect)
        {
            using (var pool = new NSAutoreleasePool())
            {
                try
                {
                    // A zero radius is replaced by 6 and written back to the property, so
                    // SetStyle(color, 0, 0) draws 6-point corners from the next draw on.
                    float fixedRadius = 6;

                    if (xRadius == 0)
                    {
                        xRadius = fixedRadius;
                    }
                    if (yRadius == 0)
                    {
                        yRadius = fixedRadius;
                    }

                    // Uses Bounds, which is in the view's own coordinates, so the shape lines
                    // up wherever the frame is placed.
                    var path = NSBezierPath.FromRoundedRect(Bounds, xRadius, yRadius);
                    if (BackgroundColor == null)
                    {
                        NSColor.LightGray.SetFill();

                    }
                    else
                    {
                        BackgroundColor.SetFill();

                    }
                    path.Flatness = 0.1f;
                    path.Fill();
                    path.Dispose();
                }
                catch (Exception ex)
                {
                    // Drawing errors are logged as warnings instead of propagating.
                    Log.Warning(ex, "BackgroundView.DrawRect");

                }
            }
        }

        public override bool MouseDownCanMoveWindow
        {
            get
            {
                return true;
            }
        }

        public override void MouseDown(NSEvent theEvent)
        {
            base.MouseDown(theEvent);
        }
        #region 销毁释放
        void ReleaseDesignerOutlets()
        {
        }

        #endregion
    }
}
