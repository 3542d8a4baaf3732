/*
 * Draws a rounded panel with a small upward-pointing arrow at the center of its top edge when
 * IsDrawMode is true, and falls back to plain NSView drawing otherwise. The fill is always the
 * system control color. The arrow size and corner radius are fixed inside DrawRect. The first draw
 * also writes that radius into xRadius and yRadius when they are zero. A mouse-down on the view
 * can move its window, and a drag entering the view raises OnDragFile.
 */
using System;
using System.Linq;
using AppKit;
using Foundation;
using CoreGraphics;

namespace GarroVik
{
    /// <summary>
    /// The Register name lets Interface Builder files and the Objective-C runtime create this class
    /// by name. The three constructors cover creation from code, wrapping of a runtime handle and
    /// decoding from a xib.
    /// </summary>
    [Register("ArrowBackgroundView")]
    public class ArrowBackgroundView : NSView
    {
        public ArrowBackgroundView():base()
        {
            Initialize();
        }
        public ArrowBackgroundView(IntPtr handle) : base(handle)
        {
            Initialize();
        }

        // Called when loaded from xib
        [Export("initWithCoder:")]
        public ArrowBackgroundView(NSCoder coder) : base(coder)
        {
            Initialize();
        }

        void Initialize()
        {
            
        }

        public bool IsDrawMode { get; set; }

        public NSColor BackgroupColor { get; set; }

        public float xRadius { get; set; }
        public float yRadius { get; set; }

        /// <summary>
        /// The outline starts at the arrow tip and runs clockwise around the body, then closes back
        /// at the tip. It uses the unflipped coordinate system, where MaxY is the top edge. With
        /// Bounds of 200 by 100, the tip is at (100,100) and the arrow base spans x 90 to 110 at y
        /// 90. The body fills y 0 to 90 with corners of radius 10.
        /// </summary>
        public override void DrawRect(CoreGraphics.CGRect dirtyRect)
        {
            // Any exception thrown while drawing is swallowed, so it does not propagate out of the
            // draw pass.
            try
            {
                using (NSAutoreleasePool pool = new NSAutoreleasePool())
                {
                    if (IsDrawMode)
                    {
                        //adjust radius
                        float arrowWidth = 10;
                        float arrowHeight = arrowWidth * 2;
                        float hyaline = 10;
                        float radius = hyaline;
                        if (xRadius == 0)
                        {
                            xRadius = radius;
                        }
                        if (yRadius == 0)
                        {
                            yRadius = radius;
                        }

                        //calculate bezierPath
                        CGRect rect = Bounds;
                        // The cast truncates half the width, so a width of 201 gives 100.
                        float xCenter = (int)(rect.Width / 2);
                        NSBezierPath bezierPath = new NSBezierPath() { Flatness = 0.1f };

                        bezierPath.MoveTo(new CGPoint(xCenter, rect.MaxY()));

                        bezierPath.LineTo(new CGPoint(xCenter + arrowHeight / 2, rect.MaxY() - arrowWidth).ToInt());
                        bezierPath.LineTo(new CGPoint(rect.MaxX() - radius, rect.MaxY() - arrowWidth));

                        CGPoint topRightControlpoint = new CGPoint(rect.MaxX(), rect.MaxY() - arrowWidth);
                        // Each corner is a cubic curve whose two control points both sit on the
                        // rectangle's corner, which rounds it with the fixed radius.
                        bezierPath.CurveTo(new CGPoint(rect.MaxX(), rect.MaxY() - arrowWidth - radius), topRightControlpoint, topRightControlpoint);

                        bezierPath.LineTo(new CGPoint(rect.MaxX(), rect.MinY() + radius));

                        CGPoint bottomRightControlpoint = new CGPoint(rect.MaxX(), rect.MinY());
                        bezierPath.CurveTo(new CGPoint(rect.MaxX() - radius, rect.MinY()), bottomRightControlpoint, bottomRightControlpoint);

                        bezierPath.LineTo(new CGPoint(rect.MinX() + radius, rect.MinY()));

                        CGPoint bottomLeftControlpoint = new CGPoint(rect.X, rect.Y);
                        bezierPath.CurveTo(new CGPoint(rect.MinX(), rect.MinY() + radius), bottomLeftControlpoint, bottomLeftControlpoint);

                        //left
                        bezierPath.LineTo(new CGPoint(rect.MinX(), rect.MaxY() - arrowWidth - radius));
                        CGPoint topLeftControlpoint = new CGPoint(rect.MinX(), rect.MaxY() - arrowWidth);
                        bezierPath.CurveTo(new CGPoint(rect.MinX() + radius, rect.MaxY() - arrowWidth), topLeftControlpoint, topLeftControlpoint);

                        bezierPath.LineTo(new CGPoint(xCenter - arrowHeight / 2, rect.MaxY() - arrowWidth).ToInt());

                        bezierPath.ClosePath();

                        // The fill color is the system control color whatever the view's
                        // properties hold.
                        NSColor.Control.SetFill();
                        bezierPath.Fill();
                        bezierPath.Dispose();
                    }
                    else
                    {
                        base.DrawRect(dirtyRect);
                    }
                }
            }
            catch (Exception)
            { }

        }

        /// <summary>
        /// Returning true allows a mouse-down on this view to move the window.
        /// </summary>
        public override bool MouseDownCanMoveWindow
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// The handler receives the dragging info as its sender, and the drag operation returned is
        /// still the base class's.
        /// </summary>
        public override NSDragOperation DraggingEntered(NSDraggingInfo sender)
        {
            if(OnDragFile != null)
            {
                OnDragFile(sender, EventArgs.Empty);
            }
            return base.DraggingEntered(sender);

        }

        /// <summary>
        /// A public delegate field rather than an event, so assigning it replaces any previous
        /// handler.
        /// </summary>
        public EventHandler OnDragFile;

        #region 销毁释放
        void ReleaseDesignerOutlets()
		{
			 
		}

     
        #endregion

    }
}
