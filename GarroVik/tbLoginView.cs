/*
 * Paints a solid background shape for a view in which two neighbouring corners are rounded and the
 * other two are square. DrawAlign chooses which side carries the rounded corners, and Radio sets
 * their radius. DrawRect builds a new NSBezierPath from the current bounds on every redraw, fills
 * it with BackgroundColor and then releases it. Changing these public members doesn't request a
 * redraw, so the change shows on the next repaint.
 */
using System;
using System.Linq;
using AppKit;
using CoreGraphics;
using Foundation;


namespace GarroVik
{	
	[Register("tbLoginView")]
	public class tbLoginView : NSView
	{
        /// <summary>
        /// Corner radius in points, which is also how far each rounded corner cuts into its two
        /// edges. With bounds 0,0,100,40 and a radius of 6, the Right shape's first corner runs
        /// from (94,40) to (100,34).
        /// </summary>
        public float Radio = 6;
        /// <summary>
        /// Selects the side that gets the two rounded corners. Right, Top, Left and Bottom each
        /// have a branch in DrawRect, and any other value leaves the path empty, so nothing is
        /// painted.
        /// </summary>
        public DrawLineBorder_Enum DrawAlign = DrawLineBorder_Enum.Right;
		#region Constructors
		
		public tbLoginView ()
		{
            // Both constructors give the fill a default color, so DrawRect has a color to set even
            // when nothing assigns one.
            BackgroundColor = NSColor.Control;
		}
		
		// Called when created from unmanaged code
		public tbLoginView (IntPtr handle) : base (handle)
		{
            BackgroundColor = NSColor.Control;
		}

        public NSColor BackgroundColor
        {
            get;
            set;
        }
		
		#endregion
		public override void DrawRect(CGRect dirtyRect)
        {
			float cRadius = Radio;
			CGRect r = this.Bounds;
			NSBezierPath path = new NSBezierPath();
			var point = CGPoint.Empty;
            // Runs along the max-Y edge and rounds the (MaxX, MaxY) and (MaxX, MinY) corners,
            // using the corner point as both curve control points, then returns with square
            // corners. With 100x40 bounds at 0,0 and radius 6 the path is (0,40), (94,40), curve
            // to (100,34), (100,6), curve to (94,0), (0,0), then back to (0,40).
            if (DrawAlign == DrawLineBorder_Enum.Right)
            {
                //开始点(right-bottom)
                point = new CGPoint(r.MinX(), r.MaxY());//开始点
                path.MoveTo(new CGPoint(r.MinX(), r.MaxY()));		//LeftBottom
                path.LineTo(new CGPoint(r.MaxX() - cRadius, r.MaxY()));//LeftBottomToRightBottom

                //右下角
                CGPoint rd = new CGPoint(r.MaxX(), r.MaxY());
                path.CurveTo(new CGPoint(r.MaxX(), r.MaxY() - cRadius), rd, rd);
                path.LineTo(new CGPoint(r.MaxX(), r.MinY() + cRadius));

                //右上角
                CGPoint ru = new CGPoint(r.MaxX(), r.MinY());
                path.CurveTo(new CGPoint(r.MaxX() - cRadius, r.MinY()), ru, ru);
                path.LineTo(new CGPoint(r.MinX(), r.MinY()));//顶部
                path.LineTo(point);//左侧
            }
            else if (DrawAlign == DrawLineBorder_Enum.Top)
            {
                // point is still CGPoint.Empty here, so this outline starts at (0,0) and rounds
                // the two max-Y corners.
                path.MoveTo(point);		//逆时针方向重设开始
                path.LineTo(new CGPoint(r.MinX(), r.MaxY() - cRadius));

                //左上角
                CGPoint lt = new CGPoint(r.MinX(), r.MaxY());
                path.CurveTo(new CGPoint(r.MinX() + cRadius, r.MaxY()), lt, lt);

                path.LineTo(new CGPoint(r.MaxX() - cRadius, r.MaxY()));

                //右上角
                CGPoint rt = new CGPoint(r.MaxX(), r.MaxY());
                path.CurveTo(new CGPoint(r.MaxX(), r.MaxY() - cRadius), rt, rt);

                path.LineTo(new CGPoint(r.MaxX(), r.MinY()));
                // MoveTo opens a new empty subpath, so the outline above stays open and ClosePath
                // acts on the empty one. Fill treats the open outline as closed and draws its last
                // side straight back to the start.
                path.MoveTo(point);
            }
            else if (DrawAlign == DrawLineBorder_Enum.Left)
            {
                // Starts just past the (MinX, MinY) corner so that this corner and (MinX, MaxY)
                // are rounded. The max-X corners are square, and the min-Y edge comes from Fill
                // implicitly closing the outline after the final MoveTo.
                point = new CGPoint(r.MinX()+cRadius, r.MinY());
                path.MoveTo(point);		//开始在顶部
                //左下角
                CGPoint lb = new CGPoint(r.MinX(), r.MinY());
                path.CurveTo(new CGPoint(r.MinX(), r.MinY() + cRadius), lb, lb);

                path.LineTo(new CGPoint(r.MinX(), r.MaxY() - cRadius));
                //左上角
                CGPoint lt = new CGPoint(r.MinX(), r.MaxY());
                path.CurveTo(new CGPoint(r.MinX() + cRadius, r.MaxY()), lt, lt);
                path.LineTo(new CGPoint(r.MaxX(), r.MaxY()));//top

                //右上角
                path.LineTo(new CGPoint(r.MaxX(), r.MinY()));//right
                //右下角
                path.MoveTo(point);//bottom
            }
            else if (DrawAlign == DrawLineBorder_Enum.Bottom)
            {
                // Rounds the (MinX, MinY) and (MaxX, MinY) corners while the max-Y corners stay
                // square. The last stretch back to point is filled as the implied closing edge.
                point = new CGPoint(r.MinX() + cRadius, r.MinY());
                path.MoveTo(point);		//开始在顶部
                //左下角
                CGPoint lb = new CGPoint(r.MinX(), r.MinY());
                path.CurveTo(new CGPoint(r.MinX(), r.MinY() + cRadius), lb, lb);
                path.LineTo(new CGPoint(r.MinX(), r.MaxY()));
                path.LineTo(new CGPoint(r.MaxX(), r.MaxY()));//top
                //右上角
                path.LineTo(new CGPoint(r.MaxX(), r.MinY() + cRadius));//right
                //右下角
                CGPoint rb = new CGPoint(r.MaxX(), r.MinY());
                path.CurveTo(new CGPoint(r.MaxX() - cRadius, r.MinY()), rb, rb);
                path.MoveTo(point);
            }
            path.ClosePath();
            BackgroundColor.Set();
            path.Fill();
            // The path is created on each call, so it is released as soon as it has been filled.
            path.Dispose();
		}

        private void ReleaseDesignerOutlets()
        {
        }
	}
}
