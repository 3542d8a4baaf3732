/*
 * Gives an NSPopover a hand-drawn bubble with an arrow whenever SeldeVia.Common.IsLessMacOS10x10()
 * returns true. tbNSPopover.Show works out the anchor's screen rectangle and the side the arrow
 * belongs on, and hands both to the tbPopoverView used as the content view. Once that view is
 * placed in a window, it inserts a tbPopoverBackgroundView behind the content and passes on its
 * colour, arrow side, anchor and image. Later style changes are pushed to the background view,
 * which is then redrawn. The background view draws either a bubble whose arrow points at the
 * anchor, or a plain fill with an optional stretched image.
 */
using System;
using Foundation;
using AppKit;
using CoreGraphics;
using SeldeVia;

namespace GarroVik
{
    public class tbNSPopover : AppKit.NSPopover
    {
        public override void Show(CGRect relativePositioningRect, NSView positioningView, NSRectEdge preferredEdge)
        {
            if (SeldeVia.Common.IsLessMacOS10x10())
            {
                // The anchor frame is converted to window coordinates and then to screen
                // coordinates. This needs a superview and a window, and it uses the whole frame
                // rather than relativePositioningRect.
                CGRect rect = positioningView.Superview.ConvertRectToView(positioningView.Frame, null);
                rect = positioningView.Window.ConvertRectToScreen(rect);

                DrawArrowEdgeenum drawArrowEdge = DrawArrowEdgeenum.None;
                // The arrow goes on the side of the popover that faces the anchor, which is
                // opposite the preferred edge. For example, a popover placed to the anchor's left
                // (MinXEdge) gets its arrow on the right.
                switch (preferredEdge)
                {
                    case NSRectEdge.MinXEdge:
                        drawArrowEdge = DrawArrowEdgeenum.Right;
                        break;
                    case NSRectEdge.MaxXEdge:
                        drawArrowEdge = DrawArrowEdgeenum.Left;
                        break;
                    case NSRectEdge.MinYEdge:
                        drawArrowEdge = DrawArrowEdgeenum.Bottom;
                        break;
                    case NSRectEdge.MaxYEdge:
                        drawArrowEdge = DrawArrowEdgeenum.Top;
                        break;
                    default:
                        break;
                }

                ContentViewController.View.ToObject<tbPopoverView>().ChangeStyle(drawArrowEdge, rect);
            }

            base.Show(relativePositioningRect, positioningView, preferredEdge);
        }

        public void Show(NSView positioningView,NSRectEdge preferredEdge)
        {
            try
            {
                // A view outside any hierarchy is skipped silently, because the screen conversion
                // in the override needs Superview. Other exceptions from showing are logged, not
                // thrown.
                if (positioningView.Superview == null)
                {
                    return;
                }
                Show(positioningView.Bounds, positioningView, preferredEdge);
            }
            catch (Exception exp)
            {
                Log.Warning(exp, "tbNSPopover.Show");
            }

        }

    }



    /// <summary>
    /// Content view of the popover: it keeps the arrow side, anchor rectangle, colour and image,
    /// and passes them to the background view it creates once it is in a window.
    /// </summary>
    public class tbPopoverView : NSView
    {
        public NSColor BackgroundColor { get; set; }
        private NSView _displayView;
        public NSView DisplayView
        {
            get
            {
                return _displayView;
            }
            set
            {
                _displayView = value;
                // Each assignment adds the value as a subview; a view assigned earlier is not
                // removed.
                AddSubview(value);
            }
        }

        private NSImage _MLayerBackgroundImage;
        public NSImage MLayerBackgroundImage
        {
            set
            {
                _MLayerBackgroundImage = value;
                // Before the background view exists, the image is only stored and is handed over
                // in ViewDidMoveToWindow. A null value is stored but is not passed to an existing
                // background view.
                if (value != null && _bgView != null)
                {
                    _bgView.ToObject<tbPopoverBackgroundView>().MLayerBackgroundImage = value;
                    _bgView.NeedsDisplay = true;
                }
            }
        }
        public DrawArrowEdgeenum DrawArrowEdge { get; set; }
        public CGRect Positioning { get; set; }
        private NSView _bgView;

        public tbPopoverView() : base()
        {
            BackgroundColor = ThemeColor.WhiteColor;
        }

        public tbPopoverView(CGRect frame) : base()
        {
            Frame = frame;
            BackgroundColor = ThemeColor.WhiteColor;
        }

        public tbPopoverView(CGRect frame, NSColor backgroundColor) : base()
        {
            Frame = frame;
            BackgroundColor = backgroundColor;
            
        }

        public override void ViewDidMoveToWindow()
        {
            if (Window == null)
            {
                return;
            }

            // The background goes into the superview of the window's content view, below the
            // existing views, so it spans that superview's bounds and resizes with it. This runs
            // on every move into a window and creates a new background view each time.
            NSView view = Window.ContentView.Superview;
            _bgView = new tbPopoverBackgroundView(view.Bounds, BackgroundColor, DrawArrowEdge, Positioning){AutoresizingMask = NSViewResizingMask.WidthSizable | NSViewResizingMask.HeightSizable };
            view.AddSubview(_bgView, NSWindowOrderingMode.Below, view);
            
            _bgView.ToObject<tbPopoverBackgroundView>().MLayerBackgroundImage = _MLayerBackgroundImage;
            base.ViewDidMoveToWindow();
        }

        public void ChangeStyle(DrawArrowEdgeenum drawArrowEdge, CGRect poistioning)
        {
            DrawArrowEdge = drawArrowEdge;
            Positioning = poistioning;

            // Without a background view, the values are only stored and take effect when
            // ViewDidMoveToWindow creates one.
            if (_bgView == null)
            {
                return;
            }

            _bgView.ToObject<tbPopoverBackgroundView>().DrawArrowEdge = drawArrowEdge;
            _bgView.ToObject<tbPopoverBackgroundView>().Positioning = poistioning;
            _bgView.NeedsDisplay = true;
        }
    }

    public class tbPopoverBackgroundView : NSView
    {
        public NSColor BackgroundColor { get; set; }
        public NSImage MLayerBackgroundImage { get; set; }
        public DrawArrowEdgeenum DrawArrowEdge { get; set; }
        public CGRect Positioning { get; set; }

        public tbPopoverBackgroundView(CGRect frame, NSColor backgroundColor, DrawArrowEdgeenum drawArrowEdge, CGRect poistioning) : base()
        {
            Frame = frame;
            BackgroundColor = backgroundColor;
            DrawArrowEdge = drawArrowEdge;
            Positioning = poistioning;
        }

        private void drawArrowBackground()
        {



            CGRect winFrame = Bounds;
            // The view's bounds are converted to screen coordinates, the same space as
            // Positioning, so the two can be compared.
            CGRect viewscreen = Superview.ConvertRectToView(winFrame,null);
            viewscreen = Window.ConvertRectToScreen(viewscreen);
            
            // If the anchor lies on the other side of the view than the requested edge implies,
            // the arrow is flipped; only origins are compared. Example: edge Left, anchor X 900
            // and view X 600 gives Right. Screen Y grows upward, so Top is kept only while the
            // anchor's Y is not below the view's Y.
            DrawArrowEdgeenum drawArrowEdge = DrawArrowEdge;

            // judge screen position
            if (drawArrowEdge == DrawArrowEdgeenum.Left && Positioning.X > viewscreen.X)
            {
                drawArrowEdge = DrawArrowEdgeenum.Right;
            }
            else if (drawArrowEdge == DrawArrowEdgeenum.Right && Positioning.X < viewscreen.X)
            {
                drawArrowEdge = DrawArrowEdgeenum.Left;
            }
            else if (drawArrowEdge == DrawArrowEdgeenum.Top && Positioning.Y < viewscreen.Y)
            {
                drawArrowEdge = DrawArrowEdgeenum.Bottom;
            }
            else if (drawArrowEdge == DrawArrowEdgeenum.Bottom && Positioning.Y > viewscreen.Y)
            {
                drawArrowEdge = DrawArrowEdgeenum.Top;
            }

            // draw
            drawArrowBackground(drawArrowEdge, viewscreen);
        }

        private void drawArrowBackground(DrawArrowEdgeenum drawEdge, CGRect viewscreen)
        {
            CGRect rectBounds = Bounds;
            // All layout constants are in points. arrowMapX is half the width of the arrow base,
            // arrowOffsetY is the inset of the bubble from the bounds and so the arrow's depth,
            // and arrowOffsetX is the size of each cut corner. arrowPosX becomes the tip's
            // position along its edge, and arrowPosMinus becomes the bubble side the arrow leaves
            // from.
            nfloat arrowPosX = 0;
            nfloat arrowPosMinus = 8;
            nfloat arrowMapX = 12;
            nfloat arrowOffsetX = 2;
            nfloat arrowOffsetY = 12;

            CGPoint midPoint = CGPoint.Empty;
            CGPoint endPoint = CGPoint.Empty;
            

            // Filling with clear first leaves the area outside the bubble transparent, because
            // AppKit's rect fill copies the colour rather than blending it.
            NSColor.Clear.Set();
            NSGraphics.RectFill(Bounds);

            // With no BackgroundColor, the path is filled with the clear colour still set above.
            if (BackgroundColor != null)
            {
                BackgroundColor.Set();
            }

            NSBezierPath path = new NSBezierPath();
            path.LineCapStyle = NSLineCapStyle.Round;
            path.LineJoinStyle = NSLineJoinStyle.Round;


            switch (drawEdge)
            {
                case DrawArrowEdgeenum.Bottom:
                case DrawArrowEdgeenum.Top:
                    // This is the anchor's centre along the edge, relative to the view's left
                    // side, clamped to stay 36 points (three insets) from either end. Example:
                    // anchor X 500, width 40, view X 400 and bounds width 300 give 120, which lies
                    // inside 36 to 264. A centre at view X 410 would give 10 and be raised to 36.
                    arrowPosX = Positioning.X + Positioning.Width / 2 - viewscreen.X;
                    if (arrowPosX < arrowOffsetY * 3)
                    {
                        arrowPosX = arrowOffsetY * 3;
                    }
                    else if (arrowPosX > rectBounds.Width - arrowOffsetY * 3)
                    {
                        arrowPosX = rectBounds.Width - arrowOffsetY * 3;
                    }
                    // The bubble spans 12 to Height - 12 vertically. arrowPosMinus picks its
                    // bottom side when the arrow points down and its top side when it points up.
                    arrowPosMinus = drawEdge == DrawArrowEdgeenum.Bottom ? arrowOffsetY : Bounds.Height - arrowOffsetY;
                    break;
                case DrawArrowEdgeenum.Left:
                case DrawArrowEdgeenum.Right:
                    // This is the anchor's vertical centre relative to the view's bottom; only the
                    // lower bound of 36 is applied on these sides.
                    arrowPosX = Positioning.Y + Positioning.Height / 2 - viewscreen.Y;
                    if (arrowPosX < arrowOffsetY * 3)
                    {
                        arrowPosX = arrowOffsetY * 3;
                    }
                    arrowPosMinus = drawEdge == DrawArrowEdgeenum.Left ? arrowOffsetY : Bounds.Width - arrowOffsetY;
                    break;
            }

            switch (drawEdge)
            {
                case DrawArrowEdgeenum.Bottom:
                    // The path starts at the arrow tip on the bounds edge, runs to one corner of
                    // the arrow base, goes round the bubble and returns to the other base corner.
                    // ClosePath then joins it back to the tip.
                    midPoint = new CGPoint(arrowPosX, 0);
                    path.MoveTo(midPoint);
                    path.LineTo(new CGPoint(arrowPosX - arrowMapX, arrowPosMinus));
                    endPoint = new CGPoint(arrowOffsetX + arrowOffsetY, arrowPosMinus);
                    path.LineTo(endPoint);
                    // At each corner, a LineTo stops 2 points short and CurveTo, which takes the
                    // end point first and then two control points, ends 2 points along the next
                    // side. Both control points sit at the curve's start, so each corner is a
                    // short straight bevel.
                    path.CurveTo(new CGPoint(arrowOffsetY, arrowOffsetX + arrowPosMinus), endPoint, endPoint);

                    endPoint = new CGPoint(arrowOffsetY, rectBounds.Height - arrowOffsetX - arrowOffsetY);
                    path.LineTo(endPoint);
                    path.CurveTo(new CGPoint(arrowOffsetY + arrowOffsetX, rectBounds.Height - arrowOffsetY), endPoint, endPoint);

                    endPoint = new CGPoint(rectBounds.Width - arrowOffsetY - arrowOffsetX, rectBounds.Height - arrowOffsetY);
                    path.LineTo(endPoint);
                    path.CurveTo(new CGPoint(rectBounds.Width - arrowOffsetY, rectBounds.Height - arrowOffsetX - arrowOffsetY), endPoint, endPoint);


                    endPoint = new CGPoint(rectBounds.Width - arrowOffsetY, arrowOffsetX + arrowPosMinus);
                    path.LineTo(endPoint);
                    path.CurveTo(new CGPoint(rectBounds.Width - arrowOffsetY - arrowOffsetX, arrowPosMinus), endPoint, endPoint);


                    path.LineTo(new CGPoint(arrowPosX + arrowMapX, arrowPosMinus));

                    break;
                case DrawArrowEdgeenum.Top:
                    midPoint = new CGPoint(arrowPosX, rectBounds.Height);
                    path.MoveTo(midPoint);
                    path.LineTo(new CGPoint(arrowPosX - arrowMapX, arrowPosMinus));
                    endPoint = new CGPoint(arrowOffsetX + arrowOffsetY, arrowPosMinus);
                    path.LineTo(endPoint);
                    path.CurveTo(new CGPoint(arrowOffsetY, arrowPosMinus - arrowOffsetX), endPoint, endPoint);


                    endPoint = new CGPoint(arrowOffsetY, arrowOffsetX + arrowOffsetY);
                    path.LineTo(endPoint);
                    path.CurveTo(new CGPoint(arrowOffsetY + arrowOffsetX, arrowOffsetY), endPoint, endPoint);

                    endPoint = new CGPoint(rectBounds.Width - arrowOffsetY - arrowOffsetX, arrowOffsetY);
                    path.LineTo(endPoint);
                    path.CurveTo(new CGPoint(rectBounds.Width - arrowOffsetY, arrowOffsetX + arrowOffsetY), endPoint, endPoint);


                    endPoint = new CGPoint(rectBounds.Width - arrowOffsetY, arrowPosMinus - arrowOffsetX);
                    path.LineTo(endPoint);
                    path.CurveTo(new CGPoint(rectBounds.Width - arrowOffsetY - arrowOffsetX, arrowPosMinus), endPoint, endPoint);


                    path.LineTo(new CGPoint(arrowPosX + arrowMapX, arrowPosMinus));
                    path.LineTo(midPoint);


                    break;
                case DrawArrowEdgeenum.Left:
                    // The tip is on the left bounds edge at the anchor's height. The path climbs
                    // the bubble's left side at X 12, then runs clockwise round the bubble.
                    midPoint = new CGPoint(0, arrowPosX);
                    path.MoveTo(midPoint);
                    path.LineTo(new CGPoint(arrowPosMinus, arrowPosX + arrowMapX));
                    endPoint = new CGPoint(arrowPosMinus, rectBounds.Height - arrowOffsetX - arrowOffsetY);
                    path.LineTo(endPoint);
                    path.CurveTo(new CGPoint(arrowPosMinus + arrowOffsetX, rectBounds.Height - arrowOffsetY), endPoint, endPoint);


                    endPoint = new CGPoint(rectBounds.Width - arrowOffsetX - arrowOffsetY, rectBounds.Height - arrowOffsetY);
                    path.LineTo(endPoint);
                    path.CurveTo(new CGPoint(rectBounds.Width - arrowOffsetY, rectBounds.Height - arrowOffsetY - arrowOffsetX), endPoint, endPoint);

                    endPoint = new CGPoint(rectBounds.Width - arrowOffsetY, arrowOffsetX + arrowOffsetY);
                    path.LineTo(endPoint);
                    path.CurveTo(new CGPoint(rectBounds.Width - arrowOffsetY - arrowOffsetX, arrowOffsetY), endPoint, endPoint);

                    endPoint = new CGPoint(arrowPosMinus + arrowOffsetX, arrowOffsetY);
                    path.LineTo(endPoint);
                    path.CurveTo(new CGPoint(arrowPosMinus, arrowOffsetY + arrowOffsetX), endPoint, endPoint);


                    path.LineTo(new CGPoint(arrowPosMinus, arrowPosX - arrowMapX));
                    path.LineTo(midPoint);

                    break;
                case DrawArrowEdgeenum.Right:
                        // This mirrors Left, with the tip on the right bounds edge and the
                        // bubble's right side at Width - 12.
                        midPoint = new CGPoint(rectBounds.Width, arrowPosX);
                        path.MoveTo(midPoint);
                        path.LineTo(new CGPoint(arrowPosMinus, arrowPosX + arrowMapX));
                        endPoint = new CGPoint(arrowPosMinus, rectBounds.Height - arrowOffsetY - arrowOffsetX);
                        path.LineTo(endPoint);
                        path.CurveTo(new CGPoint(arrowPosMinus - arrowOffsetX, rectBounds.Height - arrowOffsetY), endPoint, endPoint);


                        endPoint = new CGPoint(arrowOffsetY + arrowOffsetX, rectBounds.Height - arrowOffsetY);
                        path.LineTo(endPoint);
                        path.CurveTo(new CGPoint(arrowOffsetY, rectBounds.Height - arrowOffsetY - arrowOffsetX), endPoint, endPoint);

                        endPoint = new CGPoint(arrowOffsetY, arrowOffsetX + arrowOffsetY);
                        path.LineTo(endPoint);
                        path.CurveTo(new CGPoint(arrowOffsetY + arrowOffsetX, arrowOffsetY), endPoint, endPoint);

                        endPoint = new CGPoint(arrowPosMinus - arrowOffsetX, arrowOffsetY);
                        path.LineTo(endPoint);
                        path.CurveTo(new CGPoint(arrowPosMinus, arrowOffsetY + arrowOffsetX), endPoint, endPoint);


                        path.LineTo(new CGPoint(arrowPosMinus, arrowPosX - arrowMapX));
                        path.LineTo(midPoint);

                        break;
            }

            path.ClosePath();
            path.Fill();
            path.Dispose();
        }

        public override void DrawRect(CGRect dirtyRect)
        {
            // When an arrow is set, the bubble is all that is drawn; MLayerBackgroundImage is used
            // only when DrawArrowEdge is None.
            if (DrawArrowEdge != DrawArrowEdgeenum.None)
            {
                drawArrowBackground();
                return;
            }
          
            if (BackgroundColor != null)
            {
                BackgroundColor.Set();
                
            }
            // When BackgroundColor is null, this fills with whatever colour is current.
            NSGraphics.RectFill(Bounds);

            if (MLayerBackgroundImage != null)
            {
 
                CGSize imagesize = MLayerBackgroundImage.Size;
                // The whole image is stretched to the bounds regardless of its aspect ratio and
                // blended over the fill at full opacity.
                MLayerBackgroundImage.DrawInRect(Bounds, new CGRect(0, 0, imagesize.Width, imagesize.Height), NSCompositingOperation.SourceOver, 1.0f);

            }

            
        }

    }
}
