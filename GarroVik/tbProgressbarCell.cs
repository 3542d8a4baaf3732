/*
 * A table text cell that, when it has an icon, draws the icon, the title to its right and a second
 * line underneath. That second line is a status message at progress 0 or 100, or otherwise a
 * rounded bar filled in proportion to ProgressValue. Without an icon it draws a non-empty title
 * vertically centered through the base text cell, and draws nothing if the title is also empty.
 * Text attributes come from two cached dictionaries, white for selected rows and theme black for
 * others, chosen by IsRowSelected; they are built at construction or nib wake-up and rebuilt
 * during drawing if missing. ImageRectForBounds and TitleRectForBounds place the icon and the
 * editable title, and editing and selection reuse the title rect.
 */
using System;
using System.Drawing;
using AppKit;
using CoreGraphics;
using Foundation;

namespace GarroVik
{
    [Register("tbProgressbarCell")]
    public class tbProgressbarCell : NSTextFieldCell
    {
        /// <summary>
        /// Width held back at the right end of both the status text and the progress bar.
        /// </summary>
        const float _kIconImageSize = 16;//显示图标的大小
        const float _kImageOriginXOffset = 3;
        const float _kImageOriginYOffset = 1;
        const float _kTextOriginXOffset = 2;
        const float _kTextOriginYOffset = 2;
        const float _kTextHeightAdjust = 4;
        const float _kTextWidthAdjust = 8;
        /// <summary>
        /// Backing store for the Image override; the icon is kept here and is not handed to the
        /// base cell.
        /// </summary>
        NSImage _displayIcon = null;
        /// <summary>
        /// The IntPtr constructor leaves both cached dictionaries null, and DrawWithFrame builds
        /// them on first draw in that case.
        /// </summary>
        NSMutableDictionary _activeattribDict = null;
        NSMutableDictionary _unactiveattribDict = null;
        /// <summary>
        /// Percent complete. DrawWithFrame shows status text for exactly 0 and exactly 100 and
        /// treats any other value as a bar fraction; assigning it doesn't trigger a redraw.
        /// </summary>
        public int ProgressValue
        {
            get;
            set;
        }
        /// <summary>
        /// When set, ImageRectForBounds enlarges an icon that is shorter than two thirds of the
        /// cell height so that it fills the cell.
        /// </summary>
        public bool StretchImage
        {
            get;
            set;
        }
        public override NSImage Image
        {
            get
            {
                return _displayIcon;
            }
            set
            {
                _displayIcon = value;
            }
        }

        public bool IsSpecialCell
        {
            get;
            set;
        }

        /// <summary>
        /// The owner sets this per row before drawing. It picks the white or the black text
        /// attributes and the bar's fill and outline colors.
        /// </summary>
        public bool IsRowSelected
        {
            get;
            set;
        }
        #region Constructors
        public tbProgressbarCell()
        {
            try
            {
                this.Image = null;
                IsRowSelected = false;
                this.Font = ThemeFont.SystemFontOfSize(12);
                _activeattribDict = this.getActiveAttrible(12);
                _unactiveattribDict = this.getUnActiveAttrible(12);
            }catch(Exception ex)
            {
                Log.Warning(ex,"tbProgressbarCell.tbProgressbarCell");
            }
        }
		// Called when created from unmanaged code
		public tbProgressbarCell (IntPtr handle) : base (handle)
		{
		}
		protected override void Dispose (bool disposing)
		{
			base.Dispose (disposing);
		}
        public override void AwakeFromNib()
        {
            base.AwakeFromNib();
            try
            {
                this.Image = null;
                this.Font = ThemeFont.SystemFontOfSize(12);
                _activeattribDict = this.getActiveAttrible(12);
                _unactiveattribDict = this.getUnActiveAttrible(12);
            }
            catch(Exception ex)
            {
                Log.Warning(ex,"tbProgressbarCell.AwakeFromNib");
            }
        }
        /// <summary>
        /// Both attribute builders copy the cell's alignment at the time they are called, so a
        /// later alignment change doesn't reach the cached dictionaries.
        /// </summary>
        private NSMutableDictionary getActiveAttrible(float fontsize)
        {
            NSMutableParagraphStyle pa = new NSMutableParagraphStyle();
            pa.Alignment = this.Alignment;
            var attributes = new NSMutableDictionary();
            attributes.SetValueForKey(NSColor.White,NSAttributedString.ForegroundColorAttributeName);
            attributes.SetValueForKey(pa,NSAttributedString.ParagraphStyleAttributeName);
            attributes.SetValueForKey(new NSNumber(0),NSAttributedString.StrokeWidthAttributeName);
            attributes.SetValueForKey(ThemeFont.SystemFontOfSize(fontsize),NSAttributedString.FontAttributeName);
            return attributes;
        }
        private NSMutableDictionary getUnActiveAttrible(float fontsize)
        {
            NSMutableParagraphStyle pa = new NSMutableParagraphStyle();
            pa.Alignment = this.Alignment;
            var attributes = new NSMutableDictionary();
            attributes.SetValueForKey(ThemeColor.BlackColor,NSAttributedString.ForegroundColorAttributeName);
            attributes.SetValueForKey(pa,NSAttributedString.ParagraphStyleAttributeName);
            attributes.SetValueForKey(new NSNumber(0),NSAttributedString.StrokeWidthAttributeName);
            attributes.SetValueForKey(ThemeFont.SystemFontOfSize(fontsize),NSAttributedString.FontAttributeName);
            return attributes;
        }
        #endregion
        /// <summary>
        /// 判断是否需要显示分组标题的自定义Cell
        /// </summary>
        /// <value><c>true</c> if is group cell; otherwise, <c>false</c>.</value>
        public bool isGroupCell
        {
            get{
                // Group cells are the titled, icon-less case that DrawWithFrame passes to the base
                // class.
                return this.Image == null && this.Title != null && this.Title.Length > 0;
            }
        }
        public override CGRect ImageRectForBounds(CGRect theRect)
        {
            CGRect imageFrame = CGRect.Empty;
			if (_displayIcon != null) {
                string title = this.Title;
                CGSize imageSize = _displayIcon.Size;
                // An icon taller than the cell becomes a square 4 points shorter than the cell.
                // The width is replaced too, so a wide icon loses its proportions.
                if(imageSize.Height > theRect.Height)
                {
                    imageSize.Height =  theRect.Height - 4;
                    imageSize.Width = theRect.Height - 4;
                }
                if(StretchImage)
                {
                    // Example: in a 36-point cell a 16x16 icon is below 36 - 12 = 24, so it grows
                    // to 32x32.
                    if(imageSize.Height < theRect.Height - theRect.Height/3)
                    {
                        imageSize.Height = theRect.Height-4;
                        imageSize.Width = theRect.Height-4;
                    }
                }
                imageFrame.Size = imageSize;
                if(title == null)
				{
					title="";
				}
                if(title.Length == 0)
                {
                    
                    // With no title the icon follows the text alignment. Center uses only the
                    // width, Left and Right include theRect.X, and any other alignment uses the
                    // 3-point offset. DrawWithFrame recomputes X from the cell frame for the first
                    // three cases.
                    if(this.Alignment == NSTextAlignment.Center)
                    {
                        imageFrame.X = (theRect.Width - imageSize.Width)/2;
                    }
                    else if(this.Alignment == NSTextAlignment.Left)
                    {
                        imageFrame.X = theRect.X;
                    }
                    else if(this.Alignment == NSTextAlignment.Right)
                    {
                        imageFrame.X = (theRect.X+(theRect.Width-imageSize.Width));
                    }
                    else
                    {
                        imageFrame.X = theRect.X + _kImageOriginXOffset;
                    }
                }
                else
                {
                    imageFrame.X = theRect.X + _kImageOriginXOffset;
                }
                {
                    // Vertically centered: a 32-point icon in a 36-point cell at Y 0 gets Y 2.
                    imageFrame.Y =  theRect.Y+(theRect.Size.Height -imageFrame.Size.Height)/2;
                }
            }
            return imageFrame;
        }
        public override CGRect TitleRectForBounds(CGRect theRect)
        {
            CGRect titleFrame = CGRect.Empty;
            if(_displayIcon != null)
            {
                // Uses the icon's natural width plus the 3-point offset, not the possibly scaled
                // width from ImageRectForBounds. A 16-point icon in a rect at X 0 puts the title
                // at X 19.
                nfloat imageWidth = _displayIcon.Size.Width;
                titleFrame = theRect;
                titleFrame.X += (_kImageOriginXOffset +imageWidth);
                titleFrame.Width -= (_kImageOriginXOffset + imageWidth);
            }
            else
            {
                titleFrame = base.TitleRectForBounds(theRect);
            }
            return titleFrame;
        }
        public override void EditWithFrame (CGRect rect, NSView control, NSText editor, NSObject delegateObject, NSEvent theEvent)
		{
			// Editing and selection use the shifted title rect, so the field editor sits beside
			// the icon instead of over it.
			base.EditWithFrame (TitleRectForBounds (rect), control, editor, delegateObject, theEvent);
		}

		public override void SelectWithFrame (CGRect rect, NSView control, NSText editor, NSObject delegateObject, nint selStart, nint selLength)
		{
			base.SelectWithFrame (TitleRectForBounds (rect), control, editor, delegateObject, selStart, selLength);
		}

        public override void DrawWithFrame(CGRect cellFrame, NSView inView)
		{
            try
            {
                CGRect fromRect = CGRect.Empty;
                CGRect toRect = CGRect.Empty;
                // Half of the height left over after one line of the current title. It also lowers
                // the title in the group case.
                var titleOffset = (cellFrame.Height - AttributedStringValue.Size.Height)/2;
                if(Image != null)
                {
                    nfloat imageTop = 0;
                    fromRect = CGRect.Empty;
                    toRect = cellFrame;
                    toRect = ImageRectForBounds(cellFrame);
                    fromRect = new CGRect(0,0,Image.Size.Width,Image.Size.Height);
                    // Without a title the icon's X is recomputed from cellFrame.Left, so here
                    // Center alignment includes the frame's origin.
                    if(Title == null || Title.Length == 0)
                    {
                        if(this.Alignment == NSTextAlignment.Center)
                        {
                            toRect.X = cellFrame.Left + (cellFrame.Width-toRect.Width)/2;
                        }
                        else if(this.Alignment == NSTextAlignment.Left)
                        {
                            toRect.X = cellFrame.Left;
                        }
                        else if(this.Alignment == NSTextAlignment.Right)
                        {
                            toRect.X = cellFrame.Left+ (cellFrame.Width-toRect.Width);
                        }
                    }
                    using (var stringAttr = new NSDictionary())
                    {
                        // Drawn with the Highlight compositing operation at full opacity into the
                        // rect from ImageRectForBounds.
                        Image.Draw(toRect, fromRect, NSCompositingOperation.Highlight, 1.0f, true,stringAttr);
                    }
                    // Top of a two-line block (title plus status) centered in the cell and
                    // truncated to whole points. A 40-point cell with 15-point text gives (40 -
                    // 30) / 2 = 5.
                    imageTop = (int)((cellFrame.Height - AttributedStringValue.Size.Height*2)/2); 
                    // From here on cellFrame describes the text area: 8 points right of the icon,
                    // lowered by imageTop and shortened by titleOffset.
                    cellFrame.X += toRect.Width + 8;
                    cellFrame.Y += imageTop;
                    cellFrame.Width = (cellFrame.Width - toRect.Width - 8);
                    cellFrame.Height -= titleOffset;
                    // Built here when neither a constructor nor AwakeFromNib set them, for example
                    // after the IntPtr constructor or a caught exception.
                    if(_activeattribDict == null)
                    {
                        _activeattribDict = this.getActiveAttrible(12);
                    }
                    if(_unactiveattribDict == null)
                    {
                        _unactiveattribDict = this.getUnActiveAttrible(12);
                    }
                    using(NSString nsstr = new NSString(Title))
                    {    
                        if(IsRowSelected)
                        {
                            nsstr.DrawString(cellFrame,_activeattribDict);
                        }
                        else
                        {
                            nsstr.DrawString(cellFrame,_unactiveattribDict);
                        }
                    }
                    CGRect rect = new CGRect();
                    // Moves imageTop below the title: 5 + 15 + 4 = 24 in the example above. The
                    // status text sits 8 points above that value and the bar 4 points above it.
                    imageTop += AttributedStringValue.Size.Height + 4;
                    // Exactly 0 and exactly 100 show a status message instead of the bar: a
                    // not-started message at 0 and a finished message at 100.
                    if(ProgressValue == 100 || ProgressValue == 0)
                    {
                        string displaystr = "";
                        rect.X =cellFrame.X + 1;
                        rect.Y =cellFrame.Y + imageTop - 8;
                        rect.Height = 18;
                        rect.Width = cellFrame.Width - _kIconImageSize;
                        if(ProgressValue == 0)
                        {
                            displaystr = "准备上传";
                        }
                        else
                        {
                            displaystr = "传送已完成";
                        }
                        using(NSString nsstr = new NSString(displaystr))
                        {                        
                            if(IsRowSelected)
                            {
                                nsstr.DrawString(rect,_activeattribDict);
                            }
                            else
                            {
                                nsstr.DrawString(rect,_unactiveattribDict);
                            }
                        }
                    }
                    else
                    {
                        // SetClip replaces the clip region twice below, so the graphics state is
                        // saved here and restored after the outline to keep those clips out of
                        // later drawing.
                        NSGraphicsContext.CurrentContext.SaveGraphicsState();
                        rect.X = cellFrame.X + 1;
                        rect.Y = cellFrame.Y + imageTop - 4;
                        rect.Height = 8;
                        rect.Width = cellFrame.Width - _kIconImageSize;
                        // The fill is the track width scaled by the percentage. A 200-point text
                        // area gives a 184-point track, and a value of 45 gives 184 / 100 * 45 =
                        // 82.8.
                        rect.Width = rect.Width/100*ProgressValue;
                        NSBezierPath path = NSBezierPath.FromRoundedRect(rect,2,2);
                        path.SetClip();
                        if(IsRowSelected)
                        {
                            NSColor.ControlLightHighlight.SetFill();
                        }
                        else
                        {
                            NSColor.LightGray.SetFill();
                        }                    
                        path.Fill();
                        path.Dispose();
                        // The outline covers the whole track. Because the stroke is clipped to the
                        // same rounded rect, only the inner half of its line shows.
                        rect.Width = cellFrame.Width-_kIconImageSize;
                        NSBezierPath pathOut = NSBezierPath.FromRoundedRect(rect,2,2);
                        pathOut.SetClip();
                        if(!IsRowSelected)
                        {
                            ThemeColor.BlackColor.SetStroke();
                        }
                        else
                        {
                             NSColor.White.SetStroke();
                        }
                        pathOut.Stroke();
                        pathOut.Dispose();
                        NSGraphicsContext.CurrentContext.RestoreGraphicsState();
                    }
                }
                else if(isGroupCell)
                {
                    // Title-only cells are lowered by titleOffset and shortened by the same amount
                    // before the base cell draws the text.
                    cellFrame.Y += titleOffset;
                    cellFrame.Height -= titleOffset;
                    base.DrawWithFrame(cellFrame,inView);
                }
            }
            catch(Exception e)
            {
                Log.Warning(e,"tbProgressbarCell.DrawWithFrame");
            }
		}

        private void ReleaseDesignerOutlets()
        {
        }
	}
}
