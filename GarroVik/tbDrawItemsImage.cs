/*
 * Paints a stack of mixed items (text, clickable text buttons, static images, GIF frames and a
 * spinning progress arc) directly in an image view, top to bottom in DrawItems order, and turns
 * mouse releases over button areas into ButtonClick events. Layout is lazy: the first DrawRect
 * after _totalHeight is zeroed runs getTotalHeight, which measures each not-yet-initialized item,
 * caches its rectangle in Margin and marks it IsInitial. DrawRect then walks a running top edge
 * downward and writes each button's hit rectangle into ButtonPosition, which MouseDown and
 * AddHandCursor read afterwards. Two background threads each keep a run-loop timer alive: one
 * advances the progress value, the other requests repaints that step the GIF frame. Reset, Refresh
 * and (when AllowResize is set) a resize zero the cached total so the next draw lays out again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ObjCRuntime;
using Foundation;
using AppKit;
using CoreGraphics;
using ImageIO;
using Serilog;
using SeldeVia;

namespace GarroVik
{
	/// <summary>
	/// The Register attribute exposes the class to the Objective-C runtime under this name, so nibs
	/// and selectors can create and reach it.
	/// </summary>
	[Register("tbDrawItemsImage")]
	public class tbDrawItemsImage : NSImageView
	{
		/// <summary>
		/// Set true by timerStart and false by StopAnimation; DrawRect strokes the progress arc
		/// only while it is true.
		/// </summary>
		private bool _blnHasAnimation = false;
		/// <summary>
		/// Repeating timer on the _thdTimer thread that calls runAnimation every Interval seconds
		/// to advance Value.
		/// </summary>
		private NSTimer _tmrAnimation = null;
		/// <summary>
		/// Repeating 0.1 second timer on the _thdAnimate thread that requests a full repaint while
		/// Animates is on.
		/// </summary>
		private NSTimer _tmrGifAnimate = null;
		/// <summary>
		/// Each thread hosts the run loop its timer is scheduled on; the fields are cancelled and
		/// cleared when the animation stops.
		/// </summary>
		private NSThread _thdTimer = null;
		private NSThread _thdAnimate = null;
		/// <summary>
		/// Progress step in the range 0 to 100; DrawRect multiplies it by 3.6 to get degrees of
		/// rotation.
		/// </summary>
		private float _value = 0f;
		private double _interval = 0;
        
        /// <summary>
        /// When a handler is subscribed it replaces the base drag behaviour rather than adding to
        /// it.
        /// </summary>
        public event DraggingUpdatedEventHandler OnDraggingUpdated;
        public event PerformDragOperationEventHandler OnPerformDragOperation;

		public delegate NSDragOperation DraggingUpdatedEventHandler(NSImageView imageView, NSDraggingInfo sender);
		public delegate bool PerformDragOperationEventHandler(NSImageView imageView, NSDraggingInfo sender);

        public event EventHandler ButtonClick;
        /// <summary>
        /// A positive value places the top of the stack that many points below the view's top edge;
        /// -1, set by both construction paths, centers the stack vertically.
        /// </summary>
        public nfloat MarginTop { get; set; }
		/// <summary>
		/// Items are drawn in list order from the top down. getTotalHeight writes each item's
		/// Margin, Attrible and IsInitial, so they work as per-item layout caches.
		/// </summary>
		public List<DrawControl> DrawItems = new List<DrawControl>();
		private CGPoint _mousePoint = CGPoint.Empty;
		/// <summary>
		/// Bounding box of the last progress arc drawn. It stays empty until an arc has been drawn,
		/// and while empty, Value changes trigger no repaint.
		/// </summary>
		private CGRect _rtOfProgress = CGRect.Empty;
		/// <summary>
		/// Frame index shared by every Gif item in the list, not kept per item.
		/// </summary>
		private nint _imageIndex = 0;
		/// <summary>
		/// Sum of item heights plus top margins; zero means the layout must be recomputed on the
		/// next draw.
		/// </summary>
		private nfloat _totalHeight = 0;

		public tbDrawItemsImage()
		{
            this.MarginTop = -1;
		}

		/// <summary>
		/// Native construction path used when the view comes from a nib; MarginTop is set in
		/// AwakeFromNib instead.
		/// </summary>
		public tbDrawItemsImage (IntPtr handle) : base (handle)
		{
		}

		public override bool Hidden
		{
			get { return base.Hidden; }
			set
			{
				// Hiding stops the progress timer so it stops ticking and invalidating while
				// invisible; showing the view again does not restart it.
				if(value)
				{
					this.StopAnimation();
				}
				base.Hidden = value;
			}
		}

		public override void ResizeSubviewsWithOldSize(CGSize oldSize)
		{
			// Only the cached total is cleared, so the next draw sums heights again; items already
			// marked IsInitial keep their old Margin until Refresh or Reset clears them.
			if(this.AllowResize)
			{
				_totalHeight = 0;
			}
		}

        public bool AllowResize{ get; set; }
        /// <summary>
        /// When true, MouseDown runs its tracking loop even if no item counts as a button.
        /// </summary>
        public bool ForceButton { get; set; }

        public bool HasButtons
        {
            get
            {
                var result = false;
                if (this.DrawItems != null)
                {
                    // An item counts as a button if it is of Button type or if any item, including
                    // a text item, carries a non-empty ButtonKey.
                    result = this.DrawItems.Exists(a => a.DrawType == DrawControlTypeEnum.Button || a.ButtonKey.IsNotEmpty());
                }
                return result;
            }
        }

		public CGPoint CurrentMousePoint
        {
            get 
            { 
                return _mousePoint; 
            }
            set
            {
                // Repaints only when the point actually changes, so repeated identical values cost
                // no redraw.
                if (!_mousePoint.Equals(value))
                {
                    _mousePoint = value;
                    this.NeedsDisplay = true;
                }
            }
        }

        /// <summary>
        /// Returns the view to an empty state: stops both animations, drops cached images and
        /// cursor rects, and empties the item list.
        /// </summary>
        public void Reset()
        {
			try
			{
				_imageIndex = 0;
	            _totalHeight = 0;
				this.StopAnimation();
				// Going through the overridden Animates setter also tears down the GIF thread and
				// timer when animation was on.
				this.Animates = false;
				this.ForceButton = false;

	            if(this.DrawItems != null && this.DrawItems.Count > 0)
	            {
	                foreach(var a in this.DrawItems)
	                {
	                    a.CGIImage = null;
                        a.ButtonImage = null;
                        a.ButtonBackground = null;
                        if (a.DrawType == DrawControlTypeEnum.Button || a.ButtonKey.IsNotEmpty())
                        {
                            // Removes the hand cursor rects that AddHandCursor registered, using
                            // the same rect and cursor pair.
                            this.RemoveCursorRect(a.ButtonPosition, NSCursor.PointingHandCursor);
                        }
	                }
	                this.DrawItems.Clear();
	            }
	            else
	            {
	                // A null or already empty list is replaced by a new one, so later code can
	                // enumerate DrawItems without a null check.
	                this.DrawItems = new List<DrawControl>();
	            } 
			}
			catch(Exception ex)
			{
				// Failures are only logged, so a partial reset can leave some items uncleared.
				Log.Warning(ex, "tbDrawItemImage.Reset");
			}
        }   

        public void RebindCursor()
        {            
            // The selector is queued with a 0.5 second delay on the current run loop.
            // ButtonPosition is only assigned in DrawRect, so the rects registered are whatever
            // the most recent draw left.
            if (this.HasButtons) 
            {
                this.PerformSelector(new Selector("addHandCursor"), null, 0.5f);
            }
        }

        public override void AwakeFromNib()
        {
            base.AwakeFromNib();
            this.MarginTop = -1;
        }

        /// <summary>
        /// Exported so the delayed PerformSelector in RebindCursor can reach this private method by
        /// name.
        /// </summary>
        [Export("addHandCursor")]
        private void AddHandCursor()
        {
            foreach (var a in this.DrawItems)
            {
                if (a.DrawType == DrawControlTypeEnum.Button || a.ButtonKey.IsNotEmpty())
                {
                    this.AddCursorRect(a.ButtonPosition, NSCursor.PointingHandCursor);
                }
                else if (a.LinkNodes != null && a.LinkNodes.Count > 1)
                { //link text
                    this.AddCursorRect(a.ButtonPosition, NSCursor.PointingHandCursor);
                }
            }
        }

		/// <summary>
		/// Builds the attribute dictionary for button captions. The caller decides whether to
		/// underline, and an underline value of 1 means a single line.
		/// </summary>
		private NSMutableDictionary getButtonTextAttrible(NSObject textColor, NSObject font, NSTextAlignment alignment, bool underLine)
		{
			var para = new NSMutableParagraphStyle { Alignment = alignment};

			NSMutableDictionary TextAttrible = new NSMutableDictionary();
			TextAttrible.SetValueForKey(textColor, NSStringAttributeKey.ForegroundColor);
			TextAttrible.SetValueForKey(para, NSStringAttributeKey.ParagraphStyle);

			if (underLine)
			{
				TextAttrible.SetValueForKey(new NSNumber (1), NSStringAttributeKey.UnderlineStyle);
			}
			TextAttrible.SetValueForKey(font, NSStringAttributeKey.Font);
			return TextAttrible;
		}

		/// <summary>
		/// Same attribute keys as the button variant, used for Text items; the underline defaults
		/// to off.
		/// </summary>
		private NSMutableDictionary getTextAttrible(NSObject textColor, NSObject font, NSTextAlignment alignment, bool underLine = false)
		{
			NSMutableDictionary TextAttrible = new NSMutableDictionary();

			var para = new NSMutableParagraphStyle { Alignment = alignment};

			TextAttrible.SetValueForKey(textColor, NSStringAttributeKey.ForegroundColor);
			TextAttrible.SetValueForKey(font, NSStringAttributeKey.Font);
			TextAttrible.SetValueForKey(para, NSStringAttributeKey.ParagraphStyle);
			if (underLine)
			{
				TextAttrible.SetValueForKey(new NSNumber (1), NSStringAttributeKey.UnderlineStyle);
			}
			return TextAttrible;
        }

		public override void MouseDown(NSEvent theEvent)
		{
            // This runs a modal loop that pulls only left-mouse-up events from the window, so
            // MouseDown does not return until the button is released.
            if (this.HasButtons || this.ForceButton) 
            {
                try
                {
                    var trackingMouse = true;

                    var viewBounds = this.Bounds;
                    while (trackingMouse)
                    {
                        // Stops tracking if the view has left its window, since there is no event
                        // source left to pull from.
                        if (this.Window == null)
                        {
                            break;
                        }
                        theEvent = this.Window.NextEventMatchingMask(NSEventMask.LeftMouseUp);
                        // Hit testing uses view coordinates, while CurrentMousePoint below
                        // receives the raw window location.
                        var mousePoint = this.ConvertPointFromView(theEvent.LocationInWindow, null);
                        var isInsideOfView = this.IsMouseInRect(mousePoint, viewBounds);

                        switch (theEvent.Type)
                        {
                            case NSEventType.LeftMouseUp:
                                trackingMouse = false;
                                if(isInsideOfView)
                                {
                                    this.CurrentMousePoint = theEvent.LocationInWindow;

                                    // The first item in list order whose button rect contains the
                                    // point raises ButtonClick with the item as sender;
                                    // overlapping buttons further down are not tried.
                                    foreach(var a in this.DrawItems)
                                    {
                                        if (a.InButtonRect(mousePoint))
                                        {
                                            this.ButtonClick?.Invoke(a, EventArgs.Empty);
                                            break;
                                        }
                                    }
                                }                            
                                break;
                        }
                    }
                }
                catch (Exception ex)
                {
                    Log.Warning(ex, "tbDrawItemsImage.MouseDown");
                }
            }

			// The base handler always runs; after tracking, theEvent holds the mouse-up event
			// rather than the original mouse-down.
			base.MouseDown(theEvent);
		}

		/// <summary>
		/// Lays out each not-yet-initialized item once and returns the stack height, adding
		/// Margin.Height plus TopMargin for every item, initialized or not.
		/// </summary>
		private nfloat getTotalHeight()
		{
			var f = this.Frame;
			nfloat totalHeight = 0;
			nfloat itemWidth = 0;
			nfloat itemLeft = 0;
			NSImage img = null;
			foreach(var a in this.DrawItems)
			{		
				switch(a.DrawType)
				{
				case DrawControlTypeEnum.Text:
                case DrawControlTypeEnum.Button:
					// Already measured text keeps its cached Margin; its height still counts in
					// the sum below.
					if(a.IsInitial)
					{
						break;
					}
					a.IsInitial = true;
					var textContent =new NSString(a.Content as string);
					nfloat textWidth = 0;
					nfloat textHeight = 0;
					nfloat textLeft = 0;
					nfloat textTop = 0;
					if(a.Attrible == null)
					{
						if(a.DrawType == DrawControlTypeEnum.Text)
						{
							a.Attrible = getTextAttrible(a.TextColor, a.TextFont, a.Alignment, a.HasUnderLine);						
						}
                        else
                        {
                            // Button captions are underlined only when there is no background
                            // image and HasUnderLine is set.
                            if(a.ButtonBackground != null || !a.HasUnderLine)
                            {
                                a.Attrible = this.getButtonTextAttrible(a.TextColor, a.TextFont, a.Alignment, false);
                            }  
                            else
                            {
                                a.Attrible = this.getButtonTextAttrible(a.TextColor, a.TextFont, a.Alignment, true);
                            }                            
                        }
					}

					// A preset Margin.Width acts as a fixed width. Otherwise the width is the
					// frame minus both side margins, for example 300 - 20 - 20 = 260.
					textWidth = a.Margin.Width;						
					if(textWidth == 0)
					{												
						textWidth = f.Width - a.LeftMargin - a.RightMargin;
					}
					textLeft = a.LeftMargin;
					// A zero LeftMargin means center: with a frame of 300 and a width of 260 the
					// left edge is (300 - 260) / 2 = 20.
					if(textLeft == 0)
					{
						textLeft = (f.Width - textWidth) / 2;
					}

					textHeight = a.Margin.Height;
					if(textHeight == 0)
					{
						// Height is measured only when none was preset, by wrapping the attributed
						// text to textWidth with line-fragment layout.
						var measuredText = new NSMutableAttributedString (a.Content as string, a.Attrible);

                        // Link nodes after the first are appended with the link colour and a
                        // single underline, as DrawRect does, so the measured height matches what
                        // is drawn.
                        if(a.LinkNodes != null && a.LinkNodes.Count > 1)
                        {
                            for (int i = 1; i < a.LinkNodes.Count; i++)
                            {
                                var item = a.LinkNodes[i];
                                measuredText.Append (new NSAttributedString (item.Value, null, ThemeColor.LinkUrlColor, null, null, null, null, NSUnderlineStyle.Single, NSUnderlineStyle.None, null, 0.0f, null, null, false, null, NSLigatureType.Default));
                            }
                        }

						var tmpSize = measuredText.BoundingRectWithSize (new CGSize (textWidth, textHeight), NSStringDrawingOptions.UsesLineFragmentOrigin);

						textHeight = tmpSize.Height;
						measuredText.Dispose();
					}
					// The top is left at 0 because DrawRect assigns vertical positions from its
					// running top edge.
					a.Margin = new CGRect (textLeft, textTop, textWidth, textHeight).ToInt();
					textContent.Dispose();
					break;
				case DrawControlTypeEnum.Gif:
				case DrawControlTypeEnum.Image:
					if(a.DrawType == DrawControlTypeEnum.Image)
					{
						img = a.Content as NSImage;
					}
					else
					{
						// For Gif items Content is a file path; the image is loaded here only to
						// read its size.
						img = new NSImage((string)a.Content);
					}
					itemLeft = (nfloat)(int)(f.Width / 2);
					itemWidth = 0;
					if(!a.IsInitial)
					{
						a.IsInitial = true;
						itemWidth = a.Margin.Width;
						if(itemWidth == 0)
						{							
							itemWidth = f.Width - a.LeftMargin - a.RightMargin;
						}
						itemLeft = a.Margin.Left;
						if(itemLeft == 0)
						{
							if(a.Alignment == NSTextAlignment.Center)
							{
								// Center alignment example: LeftMargin 20, width 260 and an image
								// 100 wide give 20 + (260 - 100) / 2 = 100.
								itemLeft = a.LeftMargin + (int)((itemWidth - img.Size.Width) / 2);
							}
							else if(a.Alignment == NSTextAlignment.Right)
							{
								itemLeft = a.LeftMargin + itemWidth - img.Size.Width;
							}
							else
							{
								itemLeft = a.LeftMargin;
							}
						}
						// The rect takes the image's own size, so images are drawn at their
						// natural size rather than stretched to the column.
						a.Margin = new CGRect(itemLeft, 0, img.Size.Width, img.Size.Height).ToInt();
						// The empty dictionary becomes the hints argument later passed to the
						// image Draw calls.
						a.Attrible = new NSMutableDictionary();
					}                    
					break;
				case DrawControlTypeEnum.ProgressIndicator:
					itemLeft = (nfloat)(int)(f.Width / 2);
					itemWidth = 0;
					if(!a.IsInitial)
					{
						a.IsInitial = true;	
						itemWidth = a.Margin.Width;
						if(itemWidth == 0)
						{							
							itemWidth = f.Width - a.LeftMargin - a.RightMargin;
						}
						itemLeft = a.Margin.Left ;
						if(itemLeft == 0)
						{
							if(a.Alignment == NSTextAlignment.Center)
							{
								// The indicator occupies a 2 × Radius square; with LeftMargin 20,
								// width 260 and Radius 10 the left is 20 + (260 - 20) / 2 = 140.
								itemLeft = a.LeftMargin + (int)((itemWidth - (a.Radius * 2)) / 2);
							}
							else if(a.Alignment == NSTextAlignment.Right)
							{
								itemLeft = a.LeftMargin + itemWidth - (a.Radius * 2);
							}
							else
							{
								// Left alignment does not use LeftMargin; it centers the square in
								// the whole frame.
								itemLeft = (int)((f.Width - (a.Radius * 2)) / 2);
							}

						}

						// DrawRect uses Margin.Left as the arc's center x, not as the left edge of
						// this square.
						a.Margin = new CGRect(itemLeft, 0, a.Radius * 2, a.Radius * 2).ToInt();
						a.Attrible = new NSMutableDictionary();					
					}
					break;
				}				

				totalHeight = totalHeight + a.Margin.Height + a.TopMargin;
			}

			return totalHeight;
		}

        /// <summary>
        /// Puts every item not flagged IsReferenceMargin into the shared column rect and clears
        /// IsInitial so getTotalHeight measures them again inside it.
        /// </summary>
        private void resetItemMargin(CGRect minMargin)
        {
            foreach (var a in this.DrawItems)
            {
                if(!a.IsReferenceMargin)
                {
                    a.Margin = minMargin;
                    a.LeftMargin = (float)minMargin.Left;
                    a.IsInitial = false;
                }
            }
        }

        /// <summary>
        /// Finds the narrowest valid image among reference items and returns a column 30 points
        /// wider than it, centered in the frame. Example: frame 400 and narrowest image 200 give
        /// left (400 - 200) / 2 - 15 = 85 and width 230.
        /// </summary>
        private CGRect getMinMargin()
        {            
            var minMargin = CGRect.Empty;
			var f = this.Frame;
			nfloat width = 0;
            foreach (var a in this.DrawItems)
            {
                if(a.IsReferenceMargin)
                {
                    NSImage img = null;
                    switch (a.DrawType)
                    {
                        case DrawControlTypeEnum.Image:
                            img = a.Content as NSImage;
                            break;
                        case DrawControlTypeEnum.Gif:
                            img = new NSImage((string)a.Content);
                            break;
                    }
                    if (img != null && img.IsValid)
                    {                        
						// The first valid image seeds the width; after that only narrower images
						// replace it.
						if(width == 0)
						{
							width = img.Size.Width;
						}
						else if(img.Size.Width < width)
						{
							width = img.Size.Width;
						}
                    }
                }
            }

			// With no valid reference image the rect stays empty, and DrawRect then skips
			// resetItemMargin.
			if(width != 0)
			{
				// Height 0 makes getTotalHeight measure text heights instead of using a fixed one.
				minMargin = new CGRect((nfloat)((int)((f.Width - width)/2) - 15),0,width+30, 0);
			}
            return minMargin;
        }

        /// <summary>
        /// Forces a full re-layout on the next draw but does not request that draw; callers still
        /// need to mark the view for display.
        /// </summary>
        public void Refresh()
		{
			try
			{
				_totalHeight = 0;
				foreach(var a in DrawItems)
				{
					a.IsInitial = false;
					// Clearing Margin also discards any fixed width or height the caller preset on
					// an item.
					a.Margin = CGRect.Empty;
				}				
			}
			catch(Exception ex)
			{
				Log.Warning(ex, "tbDrawItemsImage.Refresh");
			}
		}

		/// <summary>
		/// Set from the timer thread. The repaint is posted to the main thread and limited to the
		/// arc's rect.
		/// </summary>
		private float Value
		{
			get { return _value; }
			set
			{
				if (_value != value)
				{
					_value = value;
					if (_value > 100)
					{
						// The value wraps after exceeding 100, so it cycles through 0 to 100, or 0
						// to 360 degrees once scaled.
						_value = 0f;
					}
					if (!_rtOfProgress.IsEmpty)
					{
						BeginInvokeOnMainThread(() => SetNeedsDisplayInRect(_rtOfProgress));
					}
				}
			}
		}

		/// <summary>
		/// Seconds between progress ticks; timerStart replaces 0 with 0.02.
		/// </summary>
		public double Interval
		{
			get { return _interval; }
			set
			{
				_interval = value;
			}
		}

		/// <summary>
		/// Starts a new thread whose entry point schedules the progress timer; any previous thread
		/// reference is cancelled and replaced first.
		/// </summary>
		public void StartAnimation()
		{
			try
			{
				if(_thdTimer != null)
				{
					_thdTimer.Cancel();
					_thdTimer = null;
				}
				_thdTimer = new NSThread(this,new Selector("timerStart"),null);
				_thdTimer.Start();
			}
			catch (Exception ex)
			{
				Log.Warning(ex, "tbDrawItemImage.StartAnimation");
			}
		}

        [Export("timerStart")]
        private void timerStart()
        {
			try
			{                
                // This method runs on the background thread, so the timer is scheduled on that
                // thread's run loop.
                _blnHasAnimation = true;
                if(this.Interval == 0)
                {
                    this.Interval = 0.02;
                }
                if(_tmrAnimation != null)
                {
                    _tmrAnimation.Invalidate();
                    _tmrAnimation.Dispose();
                }
                _tmrAnimation = NSTimer.CreateScheduledTimer(this.Interval, this, new Selector("runAnimation"), null, true);                                
                // Run blocks this thread and services the loop, which keeps the repeating timer
                // firing until it is invalidated.
                NSRunLoop.Current.Run ();                
			}
			catch (Exception ex)
			{
				Log.Warning(ex.ToString(), "timerStart");
			}
        }

		[Export("runAnimation")]
		private void runAnimation()
		{
			// One step per tick: at 0.02 seconds a full 101-step cycle takes about 2.02 seconds.
			this.Value++;
		}

		public void StopAnimation()
		{
			try
			{
                if(this._thdTimer != null)
                {
                    this._thdTimer.Cancel();
                    this._thdTimer.Dispose();
                    this._thdTimer= null;
                }
                // Clearing the flag before the final repaint lets DrawRect skip the arc and erase
                // it.
                _blnHasAnimation = false;
                if(this._tmrAnimation != null)
                {
                    this._tmrAnimation.Invalidate();
                    this._tmrAnimation.Dispose();
                    this._tmrAnimation= null;
                }
                if(!_rtOfProgress.IsEmpty)
				{
					// Unlike the Value setter, this invalidation runs on the calling thread.
					SetNeedsDisplayInRect(_rtOfProgress);
				}
			}
			catch (Exception ex)
			{
				Log.Warning(ex, "tbDrawItemImage.StopAnimation");
			}
		}

		public override bool Animates
		{
			get
			{
				return base.Animates;
			}
			set
			{
				// The early return stops repeated assignments of the same value from starting
				// extra threads and timers.
				if(base.Animates == value)
				{
					return;
				}

				base.Animates = value;

				try
				{
					if (value)
					{
				        if(_thdAnimate != null)
				        {
				            _thdAnimate.Cancel();
				            _thdAnimate = null;
				        }
				        // Turning animation on gives the GIF timer its own thread and run loop,
				        // started through an exported selector.
				        _thdAnimate = new NSThread(this,new Selector("animateStart"),null);
				        _thdAnimate.Start();
					}
					else
					{
                        if(_thdAnimate != null)
                        {
                            _thdAnimate.Cancel();
                            _thdAnimate.Dispose();
                            _thdAnimate = null;
                        }
                        if(_tmrGifAnimate != null)
                        {
                            _tmrGifAnimate.Invalidate();
                            _tmrGifAnimate.Dispose();
                            _tmrGifAnimate = null;
                        }
					}
				}
				catch (Exception ex)
				{
					Log.Warning(ex, "tbDrawItemImage.Animates");
				}
			}
		}

        [Export("animateStart")]
        private void animateStart()
		{
			try
			{
                // A tick every 0.1 seconds gives about ten repaints a second, and each repaint
                // advances the frame by one.
                _tmrGifAnimate = NSTimer.CreateScheduledTimer(0.1, this, new Selector("runGifAnimate"), null, true);                                
                NSRunLoop.Current.Run ();
			}
			catch (Exception ex)
			{
				Log.Warning(ex.ToString(), "animateStart");
			}
		}

        [Export("runGifAnimate")]
        private void runGifAnimate()
        {
            // Repaints the whole view on the main thread; DrawRect advances the shared frame index
            // while Animates is on.
            BeginInvokeOnMainThread(() => NeedsDisplay = true);
        }

		public override void DrawRect(CGRect dirtyRect)
		{			
			try
			{	
				using (new NSAutoreleasePool ()) {
					var f = this.Bounds;
                    nfloat top = 0;
					// Layout runs lazily here, so the first draw after Reset, Refresh or an
					// allowed resize pays for the measuring.
					if(_totalHeight == 0)
					{
						//restore margin
						if((AirConfig.Shares.CurrentUILanguage.IndexOf("zh", StringComparison.OrdinalIgnoreCase) != -1))
						{
                            // Only when the UI language string contains "zh" (case-insensitive)
                            // are non-reference items snapped to the column derived from the
                            // narrowest reference image.
                            var minMargin = getMinMargin();
                            if(minMargin.Left != 0 || minMargin.Width != 0)
                            {
                                resetItemMargin(minMargin);
                            }						
						}
						_totalHeight = getTotalHeight();
					}
                    // Coordinates are bottom-up, so top begins at the stack's upper edge and moves
                    // down. With height 200, a total of 120 and no MarginTop it starts at 40 + 120
                    // = 160; with MarginTop 30 it starts at 170.
                    if(this.MarginTop > 0)
                    {
                        top = f.Height - this.MarginTop;
                    }
                    else
                    {
                        top = (nfloat)(int)((f.Height - _totalHeight) / 2) + _totalHeight;
                    }
					var rtTextMargin = CGRect.Empty;
					var rtGifMargin = CGRect.Empty;

					AppKit.NSGraphicsContext graphicsContext = AppKit.NSGraphicsContext.CurrentContext;
					// Antialiasing is forced on for the item drawing and the previous setting is
					// restored after the loop.
					bool oldShouldAntialias = graphicsContext.ShouldAntialias;
					graphicsContext.ShouldAntialias = true;
					NSMutableAttributedString textContent = null;
					foreach(var a in DrawItems)
			        {			
                        // The first item's TopMargin is not applied here. Because IndexOf returns
                        // the first match, an item added twice uses its first position for this
                        // test.
                        if(this.DrawItems.IndexOf(a) > 0)
                        {
                            top = top - a.TopMargin;
                        }

						switch(a.DrawType)
				        {
				            case DrawControlTypeEnum.ProgressIndicator:
					            // When the timer is stopped the indicator draws nothing, but its
					            // height still moves top down.
					            if(_blnHasAnimation)
					            {

						            float from = 0;
						            float to = 0;
						            float radius = a.Radius;
						            // For example, Value 25 gives 90 degrees, so the arc starts at
						            // Angle - 90 and spans Radian degrees from there.
						            var _CurrentValue = Value * 3.6f;
						            CGPoint center = CGPoint.Empty;

						            from = (a.Angle - _CurrentValue);
						            to = from + a.Radian;
						            center = new CGPoint(a.Margin.Left, top - radius);
						            // The rect is widened by LineWidth on each side to cover the
						            // stroke, and the Value setter repaints only this area.
						            _rtOfProgress = new CGRect(a.Margin.Left - a.Radius - a.LineWidth, top - (radius * 2) - a.LineWidth, (radius * 2) + (a.LineWidth * 2), (radius * 2) + (a.LineWidth * 2)).ToInt();

						            using (NSBezierPath path = new NSBezierPath())
						            {
							            path.LineWidth = a.LineWidth;
							            path.Flatness = 0.1f;
							            path.AppendPathWithArc(center, a.Radius, from, to);
							            a.TextColor.Set();
							            path.Stroke();
						            }
					            }
					            break;
				            case DrawControlTypeEnum.Text:
								// The text and link styling is rebuilt each draw to match what
								// getTotalHeight measured.
								textContent = new NSMutableAttributedString (a.Content as string, a.Attrible);
                                rtTextMargin = new CGRect (a.Margin.Left, top - a.Margin.Height, a.Margin.Width, a.Margin.Height).ToInt();

						        if(a.LinkNodes != null && a.LinkNodes.Count > 1)
                                {
                                    for (int i = 1; i < a.LinkNodes.Count; i++)
                                    {
                                        var item = a.LinkNodes[i];
                                        textContent.Append (new NSAttributedString (item.Value, null, ThemeColor.LinkUrlColor, null, null, null, null, NSUnderlineStyle.Single, NSUnderlineStyle.None, null, 0.0f, null, null, false, null, NSLigatureType.Default));
                                    }
                                }
						        textContent.DrawInRect(rtTextMargin);
                                // Keyed text and link text get a hit rect of the string's natural
                                // size at the draw origin, used by MouseDown and the cursor rects.
                                if(a.ButtonKey.IsNotEmpty() || (a.LinkNodes != null && a.LinkNodes.Count > 1))
                                {
                                    a.ButtonPosition = new CoreGraphics.CGRect(rtTextMargin.Location, textContent.Size);
                                }
					            break;
					        case DrawControlTypeEnum.Image:
						        var baby = a.Content as NSImage;
						
						        rtTextMargin = new CGRect(a.Margin.Left, top - a.Margin.Height, a.Margin.Width, a.Margin.Height).ToInt();
						        // The whole source image is drawn into the Margin rect, which
						        // already matches the image size.
						        rtGifMargin = new CGRect(0, 0, baby.Size.Width, baby.Size.Height);
						        baby.Draw(rtTextMargin, rtGifMargin, NSCompositingOperation.SourceOver, 1, true, a.Attrible);
					            break;
					        case DrawControlTypeEnum.Gif:
						        try
						        {
							        // The image source is cached on the item so the file is opened
							        // once; Reset drops it.
							        var gifRef = a.CGIImage;							        
							        if(gifRef == null)
							        {
								        gifRef = CGImageSource.FromUrl( NSUrl.FromFilename((string)a.Content));
								        a.CGIImage = gifRef;
							        }

							        if(this.Animates)
							        {
								        // Each Gif item advances the shared index modulo its own
								        // frame count: with 12 frames, index 11 becomes 0. Two Gif
								        // items advance it twice per draw.
								        _imageIndex = (_imageIndex + 1) % gifRef.ImageCount;
							        }					
							
							        // With animation off the index stays where it was, so the same
							        // frame is redrawn.
							        var image = gifRef.CreateImage((int)_imageIndex, (CGImageOptions)null);

							        var imgGif = new NSImage(image, new CGSize((float)image.Width, (float)image.Height));
							        rtTextMargin = new CGRect(a.Margin.Left,  top - a.Margin.Height , a.Margin.Width, a.Margin.Height).ToInt();
							        rtGifMargin = new CGRect(0, 0, imgGif.Size.Width, imgGif.Size.Height);							        
							        imgGif.Draw(rtTextMargin, rtGifMargin, NSCompositingOperation.SourceOver, 1, true, a.Attrible );
						        }
						        catch(Exception ex)
						        {
							        Log.Warning(ex, "tbDrawItemImage.DrawRect.Gif");
						        }
					            break;
					        case DrawControlTypeEnum.Button:
                                textContent = new NSMutableAttributedString (a.Content as string, a.Attrible);
                                // The button starts as the caption's own size, placed inside
                                // Margin according to its alignment.
                                rtTextMargin = new CGRect(a.Margin.Left, top - a.Margin.Height, a.Margin.Width, a.Margin.Height);
                                CGSize textSize = CGSize.Empty;
                                nfloat textLeft = 0;
                                textSize = textContent.Size;
                                if(a.Alignment == NSTextAlignment.Left)
                                {
                                    textLeft = a.Margin.Left;
                                }
                                else if(a.Alignment == NSTextAlignment.Center)
                                {
                                    textLeft = a.Margin.Left + ((int)((a.Margin.Width - textSize.Width) / 2));
                                }
                                else if(a.Alignment == NSTextAlignment.Right)
                                {
                                    textLeft = a.Margin.Left + a.Margin.Width - textSize.Width;
                                }

                                a.ButtonPosition = new CGRect(textLeft, rtTextMargin.Top, textSize.Width, textSize.Height);
                                if(a.ButtonBackground != null)
                                {
                                    // Default padding is 4 points vertically and 20 horizontally,
                                    // and is used when no value is set.
                                    var separatedY = (a.ButtonHeightSeparated == 0 ? 4 : a.ButtonHeightSeparated);
                                    var separatedX = (a.ButtonWidthSeparated == 0 ? 20 : a.ButtonWidthSeparated);
                                    
                                    // If the padded caption is shorter than the background image,
                                    // the vertical padding grows to fill it. A 16-point caption on
                                    // a 40-point image gives 4 * 2 + 16 = 24 < 40, so the padding
                                    // becomes 12.
                                    if(separatedY * 2 + a.ButtonPosition.Height < a.ButtonBackground.Size.Height)
                                    {
                                        separatedY = (float)(a.ButtonBackground.Size.Height - a.ButtonPosition.Height) / 2;
                                    }
                                    a.ButtonPosition = new CGRect(a.ButtonPosition.Left - separatedX, a.ButtonPosition.Top - separatedY, a.ButtonPosition.Width + (separatedX * 2), a.ButtonPosition.Height +(separatedY * 2)).ToInt();
                                    
                                    
                                    // With split info the background is rebuilt to the button's
                                    // size, as three parts across its width or nine parts over the
                                    // rect; without it the image is simply scaled into the rect.
                                    if(a.ButtonSplit.IsNotEmpty())
                                    {
                                        NSImage imgBackground = null;
                                        if(a.ButtonBackgroundStyle == DrawControlButtonBackgroundStyle.ThreePart)
                                        {
                                            imgBackground = a.ButtonBackground.GetThreePartImage(a.ButtonPosition.Width, a.ButtonSplit);
                                        }
                                        else
                                        {
                                            imgBackground = a.ButtonBackground.GetNinePartImage(a.ButtonPosition, a.ButtonSplit);
                                        }

                                        if(!imgBackground.Invalid())
                                        {
                                            imgBackground.Draw(a.ButtonPosition, new CGRect (0, 0, imgBackground.Size.Width, imgBackground.Size.Height), NSCompositingOperation.SourceOver, 1);
                                            imgBackground.Dispose();
                                        }
                                    }
                                    else
                                    {       
                                        a.ButtonBackground.Draw(a.ButtonPosition, new CGRect (0, 0, a.ButtonBackground.Size.Width, a.ButtonBackground.Size.Height), NSCompositingOperation.SourceOver, 1.0f);                             
                                    }                                    
                                }
                                // The line height beyond ascender plus descender is leading; half
                                // of it shifts the caption, up or down depending on whether the
                                // view is flipped.
                                var TextHeight = textSize.Height - (a.TextFont.Ascender + Math.Abs(a.TextFont.Descender));
                                var textTop = new CGPoint(a.ButtonPosition.Left + (a.ButtonPosition.Width - textSize.Width) / 2, a.ButtonPosition.Y + (a.ButtonPosition.Height - textSize.Height) / 2).ToInt();
                                if(this.IsFlipped)
                                {
                                    textTop.Y -= (int)(TextHeight/ 2);
                                }
                                else
                                {
                                    textTop.Y += (int)(TextHeight / 2);
                                }
                                
                                NSStringDrawing_NSAttributedString.DrawAtPoint (textContent, textTop);

                                if(a.ButtonImage != null)
                                {
                                    CGPoint buttonImageTop = CGPoint.Empty;                                   
                                    CGSize buttonImageSize = CGSize.Empty;
                                    buttonImageSize = a.ButtonImage.Size;

                                    // The optional button image sits 10 points to the left or
                                    // right of the button and is vertically centered on it.
                                    if(a.ButtonImageAlignment == NSImageAlignment.Left)
                                    {
                                        buttonImageTop = new CGPoint(a.ButtonPosition.X - buttonImageSize.Width - 10, a.ButtonPosition.Y - (buttonImageSize.Height - a.ButtonPosition.Height) / 2).ToInt();
                                    }
                                    else
                                    {
                                        buttonImageTop = new CGPoint(a.ButtonPosition.X + a.ButtonPosition.Width + 10, a.ButtonPosition.Y - (buttonImageSize.Height - a.ButtonPosition.Height) / 2).ToInt();
                                    }
                                    rtTextMargin = new CGRect(buttonImageTop, buttonImageSize);
                                    rtGifMargin = new CGRect(new CGPoint(0,0), buttonImageSize);
                                    a.ButtonImage.Draw(rtTextMargin, rtGifMargin, NSCompositingOperation.SourceOver, 1, true, a.Attrible);
                                }
						        break;				
					        }					

					        // Moves the running edge below the item just drawn, ready for the next
					        // item's TopMargin.
					        top = top - a.Margin.Height;
							textContent.DisposeEx();
                        }
						graphicsContext.ShouldAntialias = oldShouldAntialias;
                    }
				}
			catch(Exception ex)
			{
				Log.Warning(ex, "tbDrawItemsImage.DrawRect");
			}
		}

        public override NSDragOperation DraggingUpdated(NSDraggingInfo sender)
        {
            // A subscribed handler fully decides the drag operation; otherwise the image view's
            // default applies.
            return this.OnDraggingUpdated != null ? this.OnDraggingUpdated(this, sender) : base.DraggingUpdated(sender);
        }

        public override bool PerformDragOperation(NSDraggingInfo sender)
        {
            return this.OnPerformDragOperation != null ? this.OnPerformDragOperation(this, sender) : base.PerformDragOperation(sender);
        }

        private void ReleaseDesignerOutlets()
        {
        }
    }
}
