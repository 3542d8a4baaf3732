/*
 * Paints a rounded progress bar inside an image view. It draws a background in the normal or
 * selected color, then a fill from the left edge whose width is ProgressValue percent of the
 * bounds, then an optional title centered over both. ProgressValue and IsSelected trigger a redraw
 * only when their values change. The color properties fall back to theme colors on first read and
 * don't request a redraw when set. DrawRect doesn't call the base class, so the view's own image
 * isn't painted by it.
 */
using System;
using AppKit;
using CoreGraphics;
using Foundation;

namespace GarroVik
{
    /// <summary>
    /// 可以显示进度条的ImageView控件
    /// </summary>
    [Register("tbProgressbarImageView")]
    public class tbProgressbarImageView : NSImageView
    {
        NSColor _progressColor;//进度条颜色
        NSColor _backgroundColor;//进度条背景颜色
        NSColor _selectedBackGroundColor;//进度条选中背景颜色
        /// <summary>
        /// Percent complete as DrawRect uses it; a value of 0 or less draws no fill.
        /// </summary>
        int _progressValue = 0;
        bool _isSelected;
        public string ProgressTitle
        {
            get;
            set;
        }
        public NSColor TextColor
        {
            get;
            set;
        }
        public NSFont TextFont
        {
            get;
            set;
        }
        public int ProgressValue
        {
            get
            {
                return _progressValue;
            }
            set
            {
                if(_progressValue != value)
                {
                    _progressValue = value;
                    this.NeedsDisplay = true;
                }
            }
        }

        /// <summary>
        /// Defaults are created on read, so assigning null brings back the default on the next
        /// draw.
        /// </summary>
        public NSColor ProgressColor
        {
            get
            {
                if (_progressColor == null)
                {
                    _progressColor = ThemeColor.FromRgba(72,186,74);
                }
                return _progressColor;
            }
            set
            {
                _progressColor = value;
            }
        }
        public NSColor BackGroundColor
        {
            get
            {
                if (_backgroundColor == null)
                {
                    _backgroundColor = ThemeColor.FromRgba(182,182,182);
                }
                return _backgroundColor;
            }
            set
            {
                _backgroundColor = value;
            }
        }
        public NSColor SelectedBackGroundColor
        {
            get
            {
                if (_selectedBackGroundColor == null)
                {
                    _selectedBackGroundColor = ThemeColor.FromRgba(182,182,182);
                }
                return _selectedBackGroundColor;
            }
            set
            {
                _selectedBackGroundColor = value;
            }
        }
        public bool IsSelected
        {
            get
            {
                return _isSelected;
            }
            set
            {
                if (_isSelected != value)
                {
                    _isSelected = value;
                    this.NeedsDisplay = true;
                }
            }
        }
		#region Constructors
		
		public tbProgressbarImageView ()
		{
			Initialize ();
		}

		// Called when created from unmanaged code
		public tbProgressbarImageView (IntPtr handle) : base (handle)
		{
			Initialize ();
		}
		
		// Called when created directly from a XIB file
		[Export ("initWithCoder:")]
		public tbProgressbarImageView (NSCoder coder) : base (coder)
		{
			Initialize ();
		}
		
		// Shared initialization code
		void Initialize ()
		{
		}
        /// <summary>
        /// Corner radius of the rounded outline, which is used for both the background fill and the
        /// clip.
        /// </summary>
        public float CornerValue = 2;
		#endregion
        /// <summary>
        /// Builds centered, clipped text attributes from TextColor and TextFont; both stay null
        /// until AwakeFromNib runs.
        /// </summary>
        private NSMutableDictionary getTextAttrible()
        {
            var attributes = new NSMutableDictionary();
            var paragraphStyle = new NSMutableParagraphStyle();
            paragraphStyle.Alignment = NSTextAlignment.Center;
            paragraphStyle.LineBreakMode = NSLineBreakMode.Clipping;
            attributes.SetValueForKey(this.TextColor, NSAttributedString.ForegroundColorAttributeName);
            attributes.SetValueForKey(paragraphStyle, NSAttributedString.ParagraphStyleAttributeName);
            attributes.SetValueForKey(this.TextFont, NSAttributedString.FontAttributeName);
            return attributes;
        }
        public override void AwakeFromNib()
        {
            base.AwakeFromNib();
            this.TextColor = NSColor.Black;
            this.TextFont = ThemeFont.SystemFontSmall;
        }
        public override void DrawRect (CGRect dirtyRect)
		{
            CGRect rect = this.Bounds;
            NSBezierPath path = NSBezierPath.FromRoundedRect(rect,(nfloat)CornerValue,(nfloat)CornerValue);
            // AddClip keeps the rounded outline as the clip for the rest of this draw, so the
            // square fill below follows the rounded corners on the left.
            path.AddClip();
            if (_isSelected)
            {
                this.SelectedBackGroundColor.SetFill();
            }
            else
            {
                this.BackGroundColor.SetFill();
            }
            path.Fill();
            if(this.ProgressValue > 0)
            {
                // The fill width scales the bounds width: 120 points at a value of 25 gives 120 /
                // 100 * 25 = 30.
                rect.Width = rect.Width / 100 * (float)this.ProgressValue;
                this.ProgressColor.SetFill();
                NSBezierPath.FillRect(rect);
            }
            //绘制标题
            if(this.ProgressTitle.IsNotEmpty())
            {
                var attributes = this.getTextAttrible();
                var fromRect = new NSString(this.ProgressTitle);
                var theFrame = this.Frame;
                // Centered using the frame's size and then truncated to whole points when drawn. A
                // 120x20 frame with 40x14 text puts the text at (40, 4), which includes the +1.
                theFrame.X = (theFrame.Width-fromRect.StringSize(attributes).Width)/2;
                theFrame.Y = (theFrame.Height-fromRect.StringSize(attributes).Height)/2 + 1;
                NSStringDrawing_NSString.DrawAtPoint(fromRect,new CGPoint((int)theFrame.X,(int)theFrame.Y),attributes);
                // The string and the attribute dictionary are created on each draw and released
                // right after use.
                fromRect.Dispose();
                attributes.Dispose();
            }
            path.Dispose();
		}

        private void ReleaseDesignerOutlets()
        {
        }
    }
}
