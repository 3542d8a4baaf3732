/*
 * Draws a button as one of two images with its title centered over it, showing the pressed image
 * only while the mouse button is held and the pointer is still inside. A tracking area set up
 * after nib loading drives MouseEntered and MouseExited, which update the enter flag and can
 * switch to the hand cursor. MouseDown runs its own event loop until the left button is released,
 * updating the same flags while the pointer is dragged. DrawRect reads both private flags, and
 * each change to either one marks the view for redraw. SetStyle supplies the images, text color
 * and cursor choice that drawing relies on.
 */
using System;
using System.Drawing;
using AppKit;
using CoreGraphics;
using Foundation;

namespace GarroVik
{
    [Register("tbMouseDownButton")]
    public class tbMouseDownButton : NSButton
    {
        /// <summary>
        /// Pressed flag, set and cleared by MouseDown's loop. On its own it doesn't choose the
        /// image; isMouseDown combines it with the enter flag.
        /// </summary>
        bool _mouseDown = false;
        bool _mouseEnter = false;
        public NSImage NormalImage
        {
            get;
            set;
        }
        public NSImage MouseDownImage
        {
            get;
            set;
        }
        public string ImageSplit
        {
            get;
            set;
        }
        public NSColor TextColor
        {
            get;
            set;
        }

        public bool AllowHandCursor
        {
            get;
            set;
        }
        /// <summary>
        /// Assigns the drawing inputs without requesting a redraw and leaves AllowHandCursor
        /// unchanged. The five-argument overload below also sets that flag.
        /// </summary>
        public void SetStyle(string imageSplit, NSImage normalImage, NSImage mousedownImage, NSColor textColor)
        {
            TextColor = textColor;
            ImageSplit = imageSplit;
            NormalImage = normalImage;
            MouseDownImage = mousedownImage;
        }
        public void SetStyle(string imageSplit, NSImage normalImage, NSImage mousedownImage, NSColor textColor, bool allowHandCursor)
        {
            TextColor = textColor;
            ImageSplit = imageSplit;
            NormalImage = normalImage;
            MouseDownImage = mousedownImage;
            AllowHandCursor = allowHandCursor;
        }
        #region Constructors
		
		public tbMouseDownButton ()
		{
		}

		// Called when created from unmanaged code
		public tbMouseDownButton (IntPtr handle) : base (handle)
		{
        }
        #endregion

        public override void AwakeFromNib()
        {
            base.AwakeFromNib();
            // ActiveAlways delivers enter and exit events even when the window isn't key. The
            // tracked rect is the bounds at the moment AppKit calls this method after loading the
            // view from a nib.
            NSTrackingAreaOptions options = NSTrackingAreaOptions.MouseEnteredAndExited | NSTrackingAreaOptions.MouseMoved | NSTrackingAreaOptions.ActiveAlways;
            var trackingArea = new NSTrackingArea(this.Bounds,options,this,null);
            this.AddTrackingArea(trackingArea);
        }
        /// <summary>
        /// Reports pressed only while the pointer is also inside, so dragging out of the button
        /// shows NormalImage again and dragging back in shows MouseDownImage. The setter writes
        /// only the pressed flag and redraws when it changes.
        /// </summary>
        private bool isMouseDown
        {
            get
            {
                if(_mouseDown && _mouseEnter)
                {
                    return true;
                }
                return false;
            }
            set
            {
                if(_mouseDown == value) return;
                _mouseDown = value;
                this.NeedsDisplay = true;
            }
        }
        private bool isMouseEnter
        {
            get
            {
                return _mouseEnter;
            }
            set
            {
                if(_mouseEnter != value)
                {
                    _mouseEnter = value;
                    this.NeedsDisplay = true;
                }
                // Whenever AllowHandCursor is on, the cursor is set on every assignment, not only
                // on a change. When it is off, the cursor is left alone.
                if(AllowHandCursor)
                {
                    if(value)
                    {
                        NSCursor.PointingHandCursor.Set();
                    }
                    else
                    {
                        NSCursor.ArrowCursor.Set();
                    }
                }
            }
        }
        public override void MouseEntered(NSEvent theEvent)
        {
            isMouseEnter = true;
            base.MouseEntered(theEvent);
        }
        public override void MouseExited(NSEvent theEvent)
        {
            isMouseEnter = false;
            base.MouseExited(theEvent);
        }
        public override void MouseDown(NSEvent theEvent)
        {
            // A disabled button ignores the click and doesn't pass it to the base class either, so
            // no action runs.
            if(!this.Enabled)
            {
                return;
            }
            try
            {
                bool buttonState = true;
                bool mouseInside = true;
                var currentPoint = CGPoint.Empty;
                // The inside test for the whole press uses the bounds captured when the press
                // starts.
                var local = this.Bounds;
                isMouseDown = true;
                while (buttonState)
                {
                    if(this.Window == null)
                    {
                        break;
                    }
                    // Blocks until the window delivers the next left-button drag or release, so
                    // other events wait until the loop ends. The loop stops early if the view has
                    // no window.
                    theEvent =  this.Window.NextEventMatchingMask(NSEventMask.LeftMouseUp | NSEventMask.LeftMouseDragged);
                    currentPoint = this.ConvertPointFromView(theEvent.LocationInWindow, null);
                    mouseInside = IsMouseInRect(currentPoint, local);
                    switch (theEvent.Type)
                    {
                        case NSEventType.LeftMouseDragged:
                            // Dragging only refreshes the inside flag, which switches the image
                            // between pressed and normal through isMouseDown.
                            isMouseEnter = mouseInside;
                            break;
                        case NSEventType.LeftMouseUp:
                            buttonState = false;
                            {
                                isMouseDown = false;
                                // The base MouseDown receives the release event only when the
                                // button is released inside and is visible. Releasing outside ends
                                // the press without calling the base class.
                                if(mouseInside && !this.Hidden)
                                {
                                    base.MouseDown(theEvent);
                                }
                            }
                            break;
                    }
                }
            }
            catch(Exception ext)
            {
                Log.Warning(ext,"tbMouseDownButton.MouseDown");
            }
        }
        /// <summary>
        /// Builds text attributes from the given color, the button's alignment, its cell's line
        /// break mode and its font. If a step throws, the warning is logged and whatever was added
        /// so far is returned. The caller disposes the dictionary.
        /// </summary>
        private NSMutableDictionary getTextAttrible(NSObject textColor)
        {
            var attributes = new NSMutableDictionary();
            try
            {
                NSMutableParagraphStyle style = new NSMutableParagraphStyle();
                style.Alignment = this.Alignment;
                style.LineBreakMode = this.Cell.LineBreakMode;
                attributes.SetValueForKey(textColor, NSAttributedString.ForegroundColorAttributeName);
                attributes.SetValueForKey(style, NSAttributedString.ParagraphStyleAttributeName);
                attributes.SetValueForKey(this.Font, NSAttributedString.FontAttributeName);
            }
            catch(Exception ex)
            {
                Log.Warning(ex,"getTextAttrible");
            }
            return attributes;
        }
        public override void DrawRect (CGRect dirtyRect)
		{
            try
            {
                NSImage displayImage = this.NormalImage;
                if(isMouseDown)
                {
                    displayImage = this.MouseDownImage;
                }
                // When there is no image for the current state nothing is drawn, including the
                // title.
                if(displayImage == null || displayImage == null)
                {
                    return;
                }
                var fromRect = CGRect.Empty;
                var toRect = CGRect.Empty;
                // The image is drawn at its own size from the view's origin, not scaled to the
                // bounds.
                fromRect = new CGRect(0,0,displayImage.Size.Width,displayImage.Size.Height);
                toRect = new CGRect(0,0,displayImage.Size.Width,displayImage.Size.Height);
                using (var dict = new NSDictionary())
                {
                    displayImage.Draw(fromRect, toRect, NSCompositingOperation.SourceOver, 1.0f, true,dict);
                }
                if(!string.IsNullOrEmpty(Title))
                {
                    NSString nsstr = new NSString(this.Title);
                    var dict = this.getTextAttrible(TextColor);
                    // Centers one line of text vertically across the dirty rect's full width,
                    // offset one point in y from exact center. With a 30-point dirty rect height
                    // and 16-point text, y = (30 - 16) / 2 - 1 = 6.
                    nsstr.DrawString(new CGRect(0,(dirtyRect.Height-nsstr.StringSize(dict).Height)/2-1,dirtyRect.Width,nsstr.StringSize(dict).Height).ToInt(),dict);
                    dict.Dispose();
                    nsstr.Dispose();
                }
                displayImage = null;
            }
            catch(Exception ex)
            {
                Log.Warning(ex,"tbMouseDownButton.DrawRect");
            }
		}

        private void ReleaseDesignerOutlets()
        {
        }
	}
}
