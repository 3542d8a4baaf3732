using System;
using System.Collections.Generic;
using System.Linq;
using AppKit;
using CoreGraphics;
using Foundation;

namespace GarroVik
{
    /// <summary>
    /// One mark drawn on a screenshot (square, circle, arrow, pen stroke or text). Its geometry is
    /// kept in the coordinates of the view size it was drawn at (ScaleSize); the view scales it by
    /// its current frame size when drawing.
    /// </summary>
    public class ScreenshotImageDrawItem : IDisposable
    {
        public ScreenshotImageDrawItem(CGSize scaleSize)
        {
            Identify = Guid.NewGuid().ToString("N");
            ScaleSize = scaleSize;
            Points = new List<CGPoint>();
        }

        public string Identify { get; internal set; }

        public CGSize ScaleSize { get; set; }

        public ScreenshotImageDrawItemTypeEnum DrawType { get; set; }

        public DrawPenWidthEnum PenLineWidth { get; set; }

        public NSColor Color { get; set; }

        /// <summary>
        /// The colour of the thin line drawn over a selected pen stroke: each RGB part of Color
        /// turned over (1 - part).
        /// </summary>
        public NSColor OppositeColor
        {
            get
            {
                if (Color == null)
                {
                    return null;
                }
                nfloat r, g, b;
                Color.GetRgb(out r, out g, out b);
                return NSColor.FromDeviceRgba(1 - r, 1 - g, 1 - b, 1);
            }
        }

        public CGPoint StartPoint { get; set; }

        public CGPoint EndPoint { get; set; }

        public List<CGPoint> Points { get; private set; }

        public CGRect Bounds { get; set; }

        public string Text { get; set; }

        public int FontSize { get; set; }

        public NSMutableDictionary DrawTextAttrible { get; set; }

        public NSBezierPath DrawPath { get; set; }

        public bool IsSelected { get; set; }

        public bool IsEdit { get; set; }

        public bool CanDragMove { get; set; }

        public ScreenshotImageAlignEnum HitOn { get; set; }

        /// <summary>
        /// Takes over the drawing state of another item (an undo snapshot); the identity stays.
        /// The text attributes and path are rebuilt at the next draw.
        /// </summary>
        public void Copy(ScreenshotImageDrawItem item)
        {
            if (item == null)
            {
                return;
            }
            ScaleSize = item.ScaleSize;
            DrawType = item.DrawType;
            PenLineWidth = item.PenLineWidth;
            Color = item.Color;
            StartPoint = item.StartPoint;
            EndPoint = item.EndPoint;
            Points = new List<CGPoint>(item.Points);
            Bounds = item.Bounds;
            Text = item.Text;
            FontSize = item.FontSize;
            CanDragMove = item.CanDragMove;
            DrawTextAttrible = null;
        }

        public void Dispose()
        {
            if (DrawPath != null)
            {
                DrawPath.Dispose();
                DrawPath = null;
            }
            DrawTextAttrible = null;
        }
    }

    public static class ScreenshotImageDrawItemLocalization
    {
        /// <summary>
        /// A snapshot with the same identity, so an undo step can find the item it belongs to.
        /// </summary>
        public static ScreenshotImageDrawItem Clone(this ScreenshotImageDrawItem item)
        {
            var clone = new ScreenshotImageDrawItem(item.ScaleSize);
            clone.Copy(item);
            clone.Identify = item.Identify;
            return clone;
        }

        /// <summary>
        /// Moves the item's geometry from the size it was drawn at to the given size. For example
        /// a point at (50,40) drawn at 100x80 goes to (100,80) at 200x160.
        /// </summary>
        public static void Resize(this ScreenshotImageDrawItem item, CGSize size)
        {
            if (item.ScaleSize.Width == 0 || item.ScaleSize.Height == 0)
            {
                item.ScaleSize = size;
                return;
            }
            nfloat x = size.Width / item.ScaleSize.Width;
            nfloat y = size.Height / item.ScaleSize.Height;
            item.StartPoint = new CGPoint(item.StartPoint.X * x, item.StartPoint.Y * y);
            item.EndPoint = new CGPoint(item.EndPoint.X * x, item.EndPoint.Y * y);
            item.Bounds = new CGRect(item.Bounds.X * x, item.Bounds.Y * y, item.Bounds.Width * x, item.Bounds.Height * y);
            var points = item.Points.Select(aa => new CGPoint(aa.X * x, aa.Y * y)).ToList();
            item.Points.Clear();
            item.Points.AddRange(points);
            item.ScaleSize = size;
        }
    }
}
