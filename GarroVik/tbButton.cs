/*
 * Draws an AppKit button entirely by itself: a background picked from the enabled, pressed or
 * on-state, and disabled source images, an optional icon placed by ImagePosition, the title, and
 * optionally a rotating arc progress indicator. DrawRect builds each state's background once, as a
 * copy or as a nine-part image sized to Frame when ImageSplit is set, and caches it in three
 * fields that Refresh, SetEnabled and any Frame size change discard. The pressed look comes from
 * _blnMouseDown and _blnMouseEntered, which special buttons update from their own event loop in
 * MouseDown. For the arc, call SetAnimation before StartAnimation; a timer on a background thread
 * then raises Value each Interval, and the setter schedules redraws of the arc strip on the main
 * thread until StopAnimation.
 */
using System;
using CoreGraphics;
using AppKit;
using Foundation;
using ObjCRuntime;
using Serilog;

namespace GarroVik
{
	/// <summary>
	/// Registers the class with the Objective-C runtime under the name tbButton, so a nib can
	/// instantiate it and selectors exported below can be called on it.
	/// </summary>
	[Foundation.Register("tbButton")]
	public class tbButton :  NSButton , IResizeControl
	{
        public bool IsSelected { get; set; }

        /// <summary>
		/// 是否显示手型光标
		/// </summary>
		public bool AllowHandCursor{get;
			set;}

        #region "让按钮显示搜索中旋转的进度条动画 "
		/// <summary>
		/// Repeating timer created by timerStart on the background thread's run loop;
		/// StartAnimation and StopAnimation invalidate it under _timerLock.
		/// </summary>
		private NSTimer _tmrAnimation = null;
        /// <summary>
        /// Thread running timerStart; cancelling it ends that thread's run loop, and with it the
        /// animation.
        /// </summary>
        private NSThread _thdTimer = null;
        /// <summary>
        /// Guards _tmrAnimation and _thdTimer, which the main thread and the timer thread both
        /// touch.
        /// </summary>
        private readonly object _timerLock = new object();

        public int ActionCode { get; set; }

        /// <summary>
        /// Last State seen by DrawRect in toggle mode (AllowsMouseDownAlternateBgImage false); a
        /// change drops the cached alternate image so it is rebuilt for the new state.
        /// </summary>
        private NSCellStateValue _cellState;
		
		/// <summary>
		/// Set by StartAnimation and cleared by StopAnimation; while true DrawRect strokes the arc,
		/// and WhenAnimationDonotDraw hides the icon and title.
		/// </summary>
		private bool _blnHasAnimation;

		/// <summary>
		/// Animation progress, kept from 0 to 100 by the Value setter.
		/// </summary>
		private float _value;

        public bool AllowsMouseDownAlternateBgImage { get; set; } = true;

		/// <summary>
		/// Sweep added to the start angle in DrawRect; AppendPathWithArc takes it in degrees, so
		/// 270 draws three quarters of a circle.
		/// </summary>
		public float Radian{
			get;
			set;}
		
		public float Value{
			get{return _value;}
			set
			{
                // Equal values return early, so repeated writes do not queue redraws.
                if (_value != value)
				{
					_value = value;
					// Wraps the count: RunAnimation taking Value from 100 to 101 stores 0, so
					// Value stays in 0..100 and Value * 3.6 in DrawRect stays in 0..360 degrees.
					if(_value > 100)
					{
						_value = 0;
					}
					// _rtOfProgress stays empty until DrawRect has drawn the arc once, so no
					// partial redraw is asked for before then.
					if(!_rtOfProgress.IsEmpty)
					{
						// RunAnimation runs on the timer thread, so the invalidation is posted to
						// the main thread, and only the arc strip is redrawn.
						this.BeginInvokeOnMainThread(()=> {
							SetNeedsDisplayInRect(_rtOfProgress);
						});
					}
				}
			}
        }

		
		/// <summary>
		/// Stroke colour of the arc; DrawRect calls Set on it each frame, so SetAnimation must
		/// supply it before the arc is drawn.
		/// </summary>
		public NSColor LineColor{get;
			set;}
		
		/// <summary>
		/// Arc radius in points; it also sets the arc's x position when ProgressIndicatorLeft is 0.
		/// </summary>
		public float Radius{get;
			set;}
		
		/// <summary>
		/// Arc stroke width; it also widens _rtOfProgress on both sides so the invalidated strip
		/// covers the whole stroke.
		/// </summary>
		public float LineWidth{get;
			set;}
		
		/// <summary>
		/// Timer period in seconds; timerStart replaces 0 with 0.02.
		/// </summary>
		public double Interval{get;
			set;}

		/// <summary>
		/// Base start angle in degrees, to which the Value-driven rotation is added.
		/// </summary>
		public float Angle{get;
			set;}
		
		public bool IsClockwise{
			get;
			set;}
		
		public bool HasAnimationStyle{
			get;
			set;}
        #endregion

        #region "按钮的背景图片,背景图片分割为上下左右三部图片"
        /// <summary>
        /// 按钮的背景图片,背景图片分割为上下左右三部图片
        /// </summary>
        public NSImage EnableBackgroundImage { get; set; }
        #endregion

        #region "按钮按下时的背景图片,背景图片分割为上下左右三部图片"
        /// <summary>
        /// 按钮按下时的背景图片,背景图片分割为上下左右三部图片
        /// </summary>
        public NSImage EnableAlternateBackgroundImage { get; set; }
        #endregion

        #region "按钮处于不可用状态时的背景图片,背景图片分割为上下左右三部图片"
        /// <summary>
        /// 按钮处于不可用状态时的背景图片,背景图片分割为上下左右三部图片
        /// </summary>
        public NSImage DisableBackgroundImage { get; set; }
        #endregion

        #region "禁止按钮时的图片"
        /// <summary>
        /// 禁止按钮时的图片
        /// </summary>
        public NSImage DisableImage { get; set; }
        #endregion

        #region "按钮按下时的合成模式"
        /// <summary>
        /// 按钮按下时的合成模式
        /// </summary>
        public NSCompositingOperation PressCompositingOperation { get; set; }
        #endregion

        #region "按钮绘制背景图片时的合成模式"
        /// <summary>
        /// 按钮绘制背景图片时的合成模式
        /// </summary>
        public NSCompositingOperation CompositingOperation { get; set; }
        #endregion

        #region "当动画时不画正常状态"
        /// <summary>
        /// 当动画时不画正常状态。
        /// </summary>
        public bool WhenAnimationDonotDraw { get; set; }
        #endregion

        #region "按钮的背景图片以何种方式进行分割"
        /// <summary>
        /// 按钮的背景图片以何种方式进行分割
        /// </summary>
        public string ImageSplit { get; set; }
        #endregion

        #region "当鼠标按下，文本和图片的颜色是否加深"
        /// <summary>
        /// 当鼠标按下，文本和图片的颜色是否加深
        /// </summary>
        public bool AllowsImageDarker
        {
            get
            {
                // When true, DrawRect composites the icon with PlusDarker while the button is
                // pressed with the pointer inside.
                return _allowsImageDarker;
            }
            set
            {
                _allowsImageDarker = value;
            }
        }
        #endregion

        #region "是否绘制背景可伸缩区域"
        /// <summary>
        /// 是否绘制背景可伸缩区域
        /// </summary>
        public bool DrawMiddleBackground
        {
            get;
            set;
        }
        /// <summary>
        /// Passed into the background image's Draw call in DrawRect.
        /// </summary>
        public bool BackgroundImageIsReversal
        {
            get;
            set;
        }
        #endregion

        #region "文本的左偏移量"
        /// <summary>
		/// 文本的左偏移量
		/// </summary>
		public float TitleLeftOffset{get;
			// Used only when no icon is shown: the title rect starts at this x and loses this much
			// width.
			set;}
		#endregion
		
		#region "文本的右偏移量"
		/// <summary>
		/// 文本的右偏移量
		/// </summary>
		public float TitleRightOffset{get;
			// Taken off the title width both with and without an icon.
			set;}
		#endregion
		
		#region "文本的上偏移量"
		/// <summary>
		/// 文本的上偏移量
		/// </summary>
		/// <value>The top offset.</value>
		public float TitleTopOffset{get;
			// Added to the vertically centred title y in every layout.
			set;}
        #endregion

        #region "可扩展的字段"
        /// <summary>
        /// 可扩展的字段
        /// </summary>
        private string _ExtendValue = "";
        public string ExtendValue
        {
            get
            {
                // The getter never returns null: a null or empty backing value reads as "".
                if (string.IsNullOrEmpty(_ExtendValue))
                {
                    return "";
                }
                else
                {
                    return _ExtendValue;
                }
            }
            set
            {
                _ExtendValue = value;
            }
        }
        #endregion

        #region "是否为特殊按钮"
        /// <summary>
        /// 是否为特殊按钮
        /// </summary>
        private bool _blnIsSpecialButton;
        public bool IsSpecialButton
        {
            get
            {
                // When true, MouseDown tracks the mouse with its own event loop and not
                // NSButton's.
                return _blnIsSpecialButton;
            }
            set
            {
                _blnIsSpecialButton = value;
            }
        }
        #endregion

        #region "刷新图片"
        public void Refresh()
        {
            // Disposes the cached per-state backgrounds and clears them, so the next DrawRect
            // rebuilds them from the current source images and Frame; ReSetStyle relies on this
            // after swapping images.
            if (_newEnabledBgImage != null) _newEnabledBgImage.Dispose();
            if (_newEnabledAlternateBgImage != null) _newEnabledAlternateBgImage.Dispose();
            if (_newDisableBgImage != null) _newDisableBgImage.Dispose();
            _newEnabledBgImage = null;
            _newEnabledAlternateBgImage = null;
            _newDisableBgImage = null;
            NeedsDisplay = true;
        }

        #endregion

        #region "文本的默认顔色"
        /// <summary>
        /// 文本的默认顔色
        /// </summary>
        private NSColor _textColor = ThemeColor.BlackColor;
        public NSColor TextColor
        {
            get
            {
                // A null colour falls back to ThemeColor.BlackColor, so drawing and measuring
                // always get a colour.
                if (_textColor == null) return ThemeColor.BlackColor;
                return _textColor;
            }
            set
            {
                if (_textColor != value)
                {
                    _textColor = value;
                    // Changes the colour in the cached attribute dictionary in place; if it is not
                    // built yet, AwakeFromNib or DrawRect builds it later from this property.
                    if (_attrEnableText != null) _attrEnableText.SetValueForKey(value, NSStringAttributeKey.ForegroundColor);
                }
            }
        }
        #endregion

        #region "不可用状态下文本的默认顔色"
        /// <summary>
        /// 不可用状态下文本的默认顔色
        /// </summary>
        private NSColor _disableTextColor = ThemeColor.BlackColor;
        public NSColor DisableTextColor
        {
            get
            {
                // A null disabled colour reads as NSColor.DarkGray, although the field starts as
                // ThemeColor.BlackColor.
                if (_disableTextColor == null) return NSColor.DarkGray;
                return _disableTextColor;
            }
            set
            {
                if (_disableTextColor != value)
                {
                    _disableTextColor = value;
                    if (_attrDisableText != null) _attrDisableText.SetValueForKey(value, NSStringAttributeKey.ForegroundColor);
                }
            }
        }
        #endregion

        #region "当按钮按下时图像的级别; 范围从0（完全透明）到1（完全不透明）"
        /// <summary>
        /// 当按钮按下时图像的级别; 范围从0（完全透明）到1（完全不透明）
        /// </summary>
        public float PressAlpha
        {
            get;
            set;
        }
        #endregion

        #region "最小大小"
        /// <summary>
        /// 最小大小
        /// </summary>
        public CoreGraphics.CGSize MinimumSize { get; set; }
        #endregion
        #region "右侧挂的控件"
        /// <summary>
        /// 右侧挂的控件
        /// </summary>
        public object RightSideControl { get ; set ; }
        #endregion
        #region "左侧挂的控件"
        /// <summary>
        /// 左侧挂的控件
        /// </summary>
        public object LeftSideControl { get; set; }
        #endregion
        #region "高亮的边距"
        /// <summary>
        /// 高亮的边距
        /// </summary>
        /// <value>The dock margin.</value>
        public CoreGraphics.CGRect DockMargin
        {
            get;
            set;
        }
        #endregion
        #region "标题大小"
        /// <summary>
        /// 标题大小
        /// </summary>
        public CoreGraphics.CGSize TitleSize
        {
            get
            {
                // Measures Title with a new dictionary built the same way as the drawing
                // attributes (colour, font, alignment, line break mode), so the size matches what
                // DrawRect draws; both temporaries are disposed inside the pool.
                CoreGraphics.CGSize size = CoreGraphics.CGSize.Empty;
                using (new NSAutoreleasePool())
                {
                    NSMutableDictionary dict = getTextAttrible(TextColor);
                    NSString str = new NSString(Title);
                    size = str.StringSize(dict);
                    str.Dispose();
                    dict.Dispose();
                }
                return size;
            }
        }
        #endregion

       
        #region "自动大小"
        /// <summary>
        /// 自动大小
        /// </summary>
        public bool AutoSize
        {
            // When true, setting Title raises Resize so a listener can fit the button to the new
            // text.
            get;
            set;
        }

        public string Title
        {
            get
            {
                return base.Title;
            }
            set
            {
                // Sets the native title first, so Resize handlers that read TitleSize see the new
                // text.
                base.Title = value;
                onResize();
            }
        }

        void onResize()
        {
            // Resize starts with an empty delegate, so raising it needs no subscriber.
            if (AutoSize)
            {
                if (Resize != null) Resize(this, EventArgs.Empty);
            }
        }
        #endregion
        #region "注册鼠标事件"
        /// <summary>
        /// 注册鼠标事件
        /// </summary>
        /// <value>The tracking area.</value>
        private NSTrackingArea TrackingArea
        {
            get
            {
                // Created lazily over Bounds; InVisibleRect makes it follow the visible part of
                // the view, and ActiveAlways delivers enter and exit events even when the window
                // is not key. Setting null forces a fresh one on the next read.
                if (_trackingArea == null)
                {
                    _trackingArea = new NSTrackingArea(Bounds, NSTrackingAreaOptions.InVisibleRect | NSTrackingAreaOptions.MouseEnteredAndExited | NSTrackingAreaOptions.ActiveAlways | NSTrackingAreaOptions.MouseMoved, this, null);
                }
                return _trackingArea;
            }
            set
            {
                _trackingArea = value;
            }

        }
        #endregion

         
        /// <summary>
        /// Raised by onResize only when AutoSize is true.
        /// </summary>
        public event EventHandler Resize =  delegate{};
		/// <summary>
		/// x of the arc centre in view points; 0 makes DrawRect derive it from Radius. SetAnimation
		/// overwrites the default of 4.
		/// </summary>
		public float ProgressIndicatorLeft = 4;

        /// <summary>
        /// Passed as the hints argument to every image Draw call; disposed in Dispose.
        /// </summary>
        Foundation.NSDictionary _dictBackground = new Foundation.NSDictionary();

		/// <summary>
		/// Strip redrawn on each animation step: as wide as the arc plus its stroke and as tall as
		/// the view. DrawRect sets it.
		/// </summary>
		CoreGraphics.CGRect _rtOfProgress = CoreGraphics.CGRect.Empty;

		/// <summary>
		/// Frame size at the last DrawRect; any width or height change discards the cached
		/// backgrounds, because nine-part images are built for one Frame size.
		/// </summary>
		CoreGraphics.CGRect _rtOldFrame = CoreGraphics.CGRect.Empty;
		private bool _allowsImageDarker = true;

		#region "构造函数"
		/// <summary>
		/// 构造函数
		/// </summary>
		/// <param name="handle">Handle.</param>
		public tbButton (IntPtr handle) : base (handle)
		{
			// Nib-loaded path; the remaining setup happens in AwakeFromNib, once the nib has set
			// the font, alignment and other properties.
			ExtendValue = "";
		}
		
		/// <summary>
		/// 构造函数
		/// </summary>
		public tbButton()
		{
			//背景的合成模式
			CompositingOperation = NSCompositingOperation.SourceOver;
		}
		#endregion
        #region "更新跟踪区域"
        public override void UpdateTrackingAreas()
        {
            // AppKit calls this when the view's geometry changes; the old area is removed, cleared
            // and re-created so it matches the current Bounds.
            base.UpdateTrackingAreas();
            RemoveTrackingArea(TrackingArea);
            TrackingArea = null;
            // Reading TrackingArea after clearing it builds a new area from the current Bounds.
            AddTrackingArea(TrackingArea);
        }
        #endregion
        #region "AwakeFromNib"
        public override void AwakeFromNib()
        {
            // Builds the text attribute dictionaries only here, after the nib has set Font and
            // Alignment, and fixes the compositing defaults and PressAlpha to 1.
            base.AwakeFromNib();

            _attrEnableText = getTextAttrible(TextColor);
            _attrDisableText = getTextAttrible(DisableTextColor);

            //背景的合成模式
            CompositingOperation = NSCompositingOperation.SourceOver;

            //按下时的合成模式
            PressCompositingOperation = NSCompositingOperation.PlusDarker;

            //按下的时候透明度
            PressAlpha = 1.0f;

        }
        #endregion
        public override void OtherMouseUp(NSEvent theEvent)
        {
            base.OtherMouseUp(theEvent);


        }
        #region "鼠标按下事件"
        /// <summary>
        /// 鼠标按下事件
        /// </summary>
        /// <param name="theEvent">鼠标事件</param>
        public override void MouseDown(NSEvent theEvent)
        {
            // A disabled button ignores presses completely and never shows the pressed background.
            if (!Enabled)
            {
                return;
            }

            try
            {
                // Normal buttons use NSButton's own tracking, which does not set _blnMouseDown, so
                // only special buttons show the pressed background through IsMouseDown.
                if (!_blnIsSpecialButton)
                {
                    base.MouseDown(theEvent);
                }
                else
                {
                    // Special buttons run a modal loop: IsMouseDown marks the press, drags update
                    // isMouseEntered so the pressed look follows the pointer in and out, and the
                    // loop ends on mouse up.
                    bool blnRun = true;

                    bool blnMouseInRect = true;
                    CoreGraphics.CGPoint ptInView = CoreGraphics.CGPoint.Empty;
                    CoreGraphics.CGRect rtOfControl = Bounds;
                    IsMouseDown = true;
                    while (blnRun)
                    {
                        // Leaves the loop if the button loses its window during tracking, since
                        // events can no longer be pulled from it.
                        if (Window == null)
                        {
                            break;
                        }
                        // Blocks until the next left-button drag or release; other events stay
                        // queued for later.
                        theEvent = Window.NextEventMatchingMask(NSEventMask.LeftMouseUp | NSEventMask.LeftMouseDragged);
                        // A null view converts from window coordinates to this view's coordinates.
                        ptInView = ConvertPointFromView(theEvent.LocationInWindow, null);

                        blnMouseInRect = IsMouseInRect(ptInView, rtOfControl);

                        switch (theEvent.Type)
                        {
                            case NSEventType.LeftMouseUp:
                                blnRun = false;
                                IsMouseDown = false;
                                // The base handling runs only for a release inside the bounds
                                // while the button is visible; releasing outside ends tracking
                                // without calling base.
                                if (blnMouseInRect && !Hidden)
                                {
                                    base.MouseDown(theEvent);
                                }
                                break;

                            case NSEventType.LeftMouseDragged:
                                isMouseEntered = blnMouseInRect;
                                break;
                        }
                    }
                }
            }
            catch(Exception err)
            {
                // Any exception during tracking is logged and swallowed, so a failed click does
                // not propagate into AppKit.
                Log.Warning(err,"tbButton.MouseDown");
            }
        }
        #endregion

        /// <summary>
        /// Raw pressed flag, set only by the special-button loop in MouseDown through IsMouseDown.
        /// </summary>
        private bool _blnMouseDown;
		/// <summary>
		/// Raw pointer-inside flag, kept by MouseEntered, MouseExited and drags in the
		/// special-button loop.
		/// </summary>
		private bool _blnMouseEntered;

        /// <summary>
        /// 鼠标是否经过
        /// </summary>
        private bool isMouseEntered {
                get
                {
                    return this._blnMouseEntered;
                }
                set
                {
                    // Redraws only on an actual change, because the pressed look depends on this
                    // flag.
                    if (this._blnMouseEntered != value)
                    {
                        this._blnMouseEntered = value;
                        this.NeedsDisplay = true;
                    }
                }
            }

		#region "是否可用"
		/// <summary>
		/// 是否可用
		/// </summary>
		public override bool Enabled {
			get {
				return base.Enabled;
			}
			set {
				// A change redraws, so DrawRect switches to the disabled background, image and
				// text colour.
				if (base.Enabled != value) {
					base.Enabled = value;
					NeedsDisplay = true;
				}
			}
		}
		#endregion
		
		/// <summary>
		/// Cached per-state backgrounds built by DrawRect at the current Frame size; null means the
		/// next draw rebuilds that state's image.
		/// </summary>
		NSImage _newEnabledBgImage;
		
		NSImage _newDisableBgImage;
		
		NSImage _newEnabledAlternateBgImage;
		
		NSTrackingArea _trackingArea;

        #region "鼠标退出"
        /// <summary>
        /// 鼠标退出
        /// </summary>
        /// <param name="theEvent">鼠标事件</param>
        public override void MouseExited(NSEvent theEvent)
        {
            // Restores the arrow only if MouseEntered changed it.
            if (AllowHandCursor)
            {
                NSCursor.ArrowCursor.Set();
            }
            isMouseEntered = false;
            base.MouseExited(theEvent);
        }
        #endregion
        #region "鼠标进入"
        /// <summary>
        /// 鼠标进入
        /// </summary>
        /// <param name="theEvent">鼠标事件</param>
        public override void MouseEntered(NSEvent theEvent)
		{
			// Needs the tracking area from UpdateTrackingAreas to be delivered.
			if(AllowHandCursor)
			{
                NSCursor.PointingHandCursor.Set();
            }
            isMouseEntered = true;
            base.MouseEntered(theEvent);
		}
        #endregion

        #region "鼠标是否按下"
        /// <summary>
        /// 鼠标是否按下
        /// </summary>
        private bool IsMouseDown
		{
			set
			{
				// Unchanged values return early, so no redraw is queued.
				if(_blnMouseDown == value)return;
				_blnMouseDown = value;
				NeedsDisplay = true;
			}
			get
			{
				// Reads as pressed only while the button is held and the pointer is inside, so
				// dragging out shows the normal background until the pointer returns.
				if(_blnMouseDown && _blnMouseEntered)
				{
					return true;
				}
				return false;
			}
		}
		#endregion
		
		/// <summary>
		/// Cached enabled-title attributes; the TextColor setter updates the colour in place, but
		/// font and alignment stay as they were when the dictionary was built.
		/// </summary>
		NSMutableDictionary _attrEnableText;
		
		/// <summary>
		/// Cached disabled-title attributes, kept up to date by the DisableTextColor setter in the
		/// same way.
		/// </summary>
		NSMutableDictionary _attrDisableText;
		#region "获取文本属性"
		/// <summary>
		/// 获取文本属性
		/// </summary>
		/// <param name="textColor">Text color.</param>
		private NSMutableDictionary getTextAttrible(NSObject textColor)
		{
            // Returns a new dictionary on each call that the caller owns and disposes; if building
            // the paragraph style throws, the dictionary comes back with only the entries set
            // before the failure.
            NSMutableDictionary dictAttr = new NSMutableDictionary();
            try
            {
                NSMutableParagraphStyle mp = new NSMutableParagraphStyle();

                // Copies the button's alignment and the cell's line break mode, so measured and
                // drawn titles lay out like the native title.
                mp.Alignment = Alignment;
                mp.LineBreakMode = Cell.LineBreakMode;

                NSMutableParagraphStyle paraStyle = mp;

                dictAttr.SetValueForKey(textColor, NSStringAttributeKey.ForegroundColor);
                dictAttr.SetValueForKey(paraStyle, NSStringAttributeKey.ParagraphStyle);
                // The button's Font is used as is.
                dictAttr.SetValueForKey(Font, NSStringAttributeKey.Font);
            }catch(Exception err)
            {
                Log.Warning(err,"tbButton.getTextAttrible");
            }
			return dictAttr;
		}
		#endregion

		protected override void Dispose(bool disposing)
		{
			// The base object is disposed first; releasing the cached images and dictionaries
			// afterwards swallows any exception.
			base.Dispose(disposing);
            try
            {
                if (_newEnabledBgImage != null)
                {
                    _newEnabledBgImage.Dispose();
                    _newEnabledBgImage = null;
                }
                if (_newDisableBgImage != null)
                {
                    _newDisableBgImage.Dispose();
                    _newDisableBgImage = null;
                }
                if (_newEnabledAlternateBgImage != null)
                {
                    _newEnabledAlternateBgImage.Dispose();
                    _newEnabledAlternateBgImage = null;
                }
                if (_attrEnableText != null)
                    _attrEnableText.Dispose();
                if (_attrDisableText != null)
                    _attrDisableText.Dispose();
                if (_dictBackground != null)
                    _dictBackground.Dispose();
            }
            catch { }
		}

        #region "重绘"
        /// <summary>
        /// 重绘
        /// </summary>
        /// <param name="dirtyRect">区域</param>
        public override void DrawRect(CoreGraphics.CGRect dirtyRect)
        {
            try
            {
                // Releases the temporary Objective-C objects created while drawing at the end of
                // each pass.
                using (new NSAutoreleasePool())
                {
                    CoreGraphics.CGRect rtSource = CoreGraphics.CGRect.Empty;
                    CoreGraphics.CGRect rtDestination = CoreGraphics.CGRect.Empty;
                    CoreGraphics.CGRect rtOfBounds = Bounds;

                    NSGraphicsContext context = NSGraphicsContext.CurrentContext;
                    // Saves the context's antialias setting; it is restored before the pool ends.
                    bool shouldAntialias = context.ShouldAntialias;

                    context.ShouldAntialias = true;

                    NSImage bgImage = _newEnabledBgImage;

                    // Without a disabled image, the enabled one is assigned in its place for good,
                    // so a disabled button still gets a background.
                    if (DisableBackgroundImage == null)
                    {
                        DisableBackgroundImage = EnableBackgroundImage;
                    }
                    // In toggle mode a State change drops the alternate cache reference, so the
                    // on-state image is rebuilt.
                    if (!AllowsMouseDownAlternateBgImage && this._cellState != State)
                    {
                        _cellState = State;
                        _newEnabledAlternateBgImage = null;
                    }

                    // Picks the cached background for the visual state: press mode uses the
                    // alternate image while IsMouseDown; toggle mode uses it while State is On; a
                    // disabled button uses the disabled cache.
                    if (Enabled)
                    {
                        if (AllowsMouseDownAlternateBgImage)
                        {
                            if (IsMouseDown)
                            {
                                bgImage = _newEnabledAlternateBgImage;
                            }
                            else
                            {
                                bgImage = _newEnabledBgImage;
                            }
                        }
                        else
                        {
                            if (State == NSCellStateValue.On)
                            {
                                bgImage = _newEnabledAlternateBgImage;
                            }
                            else
                            {
                                bgImage = _newEnabledBgImage;
                            }
                        }
                    }
                    else
                    {
                        bgImage = _newDisableBgImage;
                    }

                    // A width or height change releases every cached background and forces a
                    // rebuild at the new Frame size, since each was built for the old one.
                    if (_rtOldFrame.Width != Frame.Width || _rtOldFrame.Height != Frame.Height)
                    {
                        _rtOldFrame = Frame;
                        bgImage = null;
                        _newEnabledAlternateBgImage.DisposeEx();
                        _newEnabledBgImage.DisposeEx();
                        _newDisableBgImage.DisposeEx();

                        _newEnabledAlternateBgImage = null;
                        _newEnabledBgImage = null;
                        _newDisableBgImage = null;
                    }

                    // Cache miss: the source image is chosen with the same state rules as above,
                    // and then the built image is stored back into the matching slot.
                    if (bgImage == null)
                    {
                        NSImage img = null;

                        if (Enabled)
                        {
                            if (AllowsMouseDownAlternateBgImage)
                            {
                                if (IsMouseDown)
                                {
                                    img = EnableAlternateBackgroundImage;
                                }
                                else
                                {
                                    img = EnableBackgroundImage;
                                }
                            }
                            else
                            {
                                if (State == NSCellStateValue.On)
                                {
                                    img = EnableAlternateBackgroundImage;
                                }
                                else
                                {
                                    img = EnableBackgroundImage;
                                }
                            }
                        }
                        else
                        {
                            img = DisableBackgroundImage;
                        }

                        // A missing source, such as no alternate image, falls back to the enabled
                        // background.
                        if (img == null)
                        {
                            img = EnableBackgroundImage;
                        }

                        // Without ImageSplit the source is copied as is, so later disposal of the
                        // cache never touches the source property; otherwise GetNinePartImage
                        // builds an image sized to Frame using the split rule.
                        bgImage = ImageSplit.IsEmpty() ? img?.Copy() as NSImage : img.GetNinePartImage(Frame, ImageSplit);

                        
                        if (Enabled)
                        {
                            if (AllowsMouseDownAlternateBgImage)
                            {
                                if (IsMouseDown)
                                {
                                    _newEnabledAlternateBgImage = bgImage;
                                }
                                else
                                {
                                    _newEnabledBgImage = bgImage;
                                }
                            }
                            else
                            {
                                if (State == NSCellStateValue.On)
                                {
                                    _newEnabledAlternateBgImage = bgImage;
                                }
                                else
                                {
                                    _newEnabledBgImage = bgImage;
                                }
                            }
                        }
                        else
                        {
                            _newDisableBgImage = bgImage;
                        }
                    }

                    //画背景
                    rtSource = new CoreGraphics.CGRect(0, 0, rtOfBounds.Width, rtOfBounds.Height);
                    // The background is drawn with the same bounds-sized rect as source and
                    // destination, so it is painted 1:1 over the bounds.
                    if (!bgImage.Invalid())
                    {
                        bgImage.Draw(rtSource, rtSource, CompositingOperation, 1, BackgroundImageIsReversal, _dictBackground);
                    }
                    bool blnDraw = true;
                    // With WhenAnimationDonotDraw, a running animation hides the icon and title,
                    // leaving only the background and the arc.
                    if (_blnHasAnimation && WhenAnimationDonotDraw)
                    {
                        blnDraw = false;
                    }
                    //按钮的图片
                    if (blnDraw)
                    {
                        nfloat x = 0;
                        nfloat y = 0;
                        nfloat width = 0;
                        CoreGraphics.CGSize szTilte = AttributedTitle.Size;
                        // Title width plus 4, used to centre the icon and title together as one
                        // group.
                        width = szTilte.Width + 4;
                        NSImage img;
                        if (!Enabled)
                        {
                            // A disabled button falls back to the normal Image when no
                            // DisableImage is set.
                            img = DisableImage != null ? DisableImage : Image;
                        }
                        else
                        {
                            img = Image;
                        }


                        CoreGraphics.CGSize rtImgDestination = img == null ? CoreGraphics.CGSize.Empty : img.Size;

                        if (img != null && ImagePosition != NSCellImagePosition.NoImage)
                        {
                            // Default placement sets the icon flush right, 8 points in from the
                            // edge when there is a title, and centres it if that goes negative;
                            // ImageAbove, ImageBelow and ImageOverlaps keep this default.
                            x = rtOfBounds.Width - rtImgDestination.Width - (Title.IsEmpty() ? 0 : 8);
                            if (x < 0) x = (rtOfBounds.Width - rtImgDestination.Width) / 2;

                            switch (ImagePosition)
                            {
                                case NSCellImagePosition.ImageOnly:
                                    x = (rtOfBounds.Width - rtImgDestination.Width) / 2;
                                    break;
                                case NSCellImagePosition.ImageLeft:
                                    // Centres icon, 8-point gap and title as one group. Example:
                                    // bounds 120, title width 60 giving width 64, icon 16: (120 -
                                    // 64 - 16 - 8) / 2 = 16.
                                    x = (int)((rtOfBounds.Width - width - rtImgDestination.Width - 8f) / 2f);
                                    break;
                                case NSCellImagePosition.ImageRight:
                                    // Mirror of ImageLeft; with the same numbers x = (120 - 16) -
                                    // 16 = 88, leaving room for the title on the left.
                                    x = (rtOfBounds.Width - rtImgDestination.Width) - (int)((rtOfBounds.Width - width - rtImgDestination.Width - 8f) / 2f);
                                    break;
                            }

                            // Centres the icon vertically in the Frame height, truncated to whole
                            // points.
                            y = (int)((Frame.Height - rtImgDestination.Height) / 2f);
                            

                            rtDestination = new CoreGraphics.CGRect(x, y, rtImgDestination.Width, rtImgDestination.Height).ToInt();
                            rtSource = new CoreGraphics.CGRect(0, 0, rtImgDestination.Width, rtImgDestination.Height);
                            // Pressed with the pointer inside (both raw flags) darkens the icon
                            // with PlusDarker when AllowsImageDarker; otherwise it is drawn
                            // normally.
                            if (AllowsImageDarker && 
                                _blnMouseDown && 
                                _blnMouseEntered)
                            {

                                img.Draw(rtDestination, rtSource, NSCompositingOperation.PlusDarker, 1.0f, true, _dictBackground);
                            }
                            else
                            {
                                img.Draw(rtDestination, rtSource, NSCompositingOperation.SourceOver, 1.0f, true, _dictBackground);
                            }
                        }


                        if (Title.Length > 0)
                        {
                            CoreGraphics.CGRect rtTitle = CoreGraphics.CGRect.Empty;
                            nfloat titleHeight = rtOfBounds.Height;
                            // Wrapping modes keep the full bounds height so the text can break
                            // into lines; other modes use the single-line title height.
                            if (Cell.LineBreakMode != NSLineBreakMode.ByWordWrapping && Cell.LineBreakMode != NSLineBreakMode.CharWrapping)
                            {
                                szTilte = AttributedTitle.Size;
                                titleHeight = szTilte.Height;
                            }
                            y = (int)((rtOfBounds.Height - szTilte.Height) / 2f);
                           
                            // Places the title beside the icon; szTilte is reused here to hold the
                            // icon size.
                            if (Image != null && ImagePosition != NSCellImagePosition.NoImage)
                            {
                                nfloat rightMargin = rtOfBounds.Width - 8;
                                szTilte = Image.Size;
                                nfloat titleWidth = rightMargin + szTilte.Width - TitleRightOffset;
                                switch (ImagePosition)
                                {
                                    case NSCellImagePosition.ImageLeft:
                                        // The title starts after the icon and an 8-point gap. In
                                        // the ImageLeft example: 16 + 16 + 8 = 40, width 64.
                                        x = x + (szTilte.Width + 8);
                                        titleWidth = width;
                                        break;
                                    case NSCellImagePosition.ImageRight:
                                        // The title ends 8 points before the icon. In the
                                        // ImageRight example: 88 - (64 + 8) = 16, width 68.
                                        x = x - (width + 8);
                                        titleWidth = width + 4;
                                        break;
                                }
                                rtTitle = new CoreGraphics.CGRect(x, y + TitleTopOffset, titleWidth, titleHeight);
                            }
                            else
                            {
                                // Without an icon, the title spans the bounds between the left and
                                // right offsets and is aligned by the paragraph style.
                                rtTitle = new CoreGraphics.CGRect(TitleLeftOffset, y + TitleTopOffset, rtOfBounds.Width - TitleRightOffset - TitleLeftOffset, titleHeight);
                            }

                            // Buttons built in code never get AwakeFromNib, so their attribute
                            // dictionaries are built lazily here.
                            if (_attrEnableText == null)
                                _attrEnableText = getTextAttrible(TextColor);
                            if (_attrDisableText == null)
                                _attrDisableText = getTextAttrible(DisableTextColor);

                            NSString str = new NSString(Title);
                            if (Enabled)
                            {
                                str.DrawString(rtTitle.ToInt(), _attrEnableText);
                            }
                            else
                            {
                                str.DrawString(rtTitle.ToInt(), _attrDisableText);
                            }
                            str.Dispose();
                        }
                    }
                    #region "绘制动画"
                    if (_blnHasAnimation)
                    {
                        rtOfBounds = Bounds;
                        float startAngle = 0;
                        float endAngle = 0;
                        float radiusOfAngle = Radius;
                        // Maps Value 0..100 to 0..360 degrees of rotation. Example: Angle 90,
                        // Value 25 gives start 180; with Radian 270 the end is 450.
                        float valueOfRotate = (float)Value * 3.6f;
                        float x = 0;
                        CoreGraphics.CGPoint ptOfCenter = CoreGraphics.CGPoint.Empty;
                        if (ProgressIndicatorLeft == 0)
                        {
                            // Without an explicit left, the centre sits 2.5 radii in from the left
                            // edge, so Radius 8 puts it at x = 20.
                            x = (float)rtOfBounds.X + (radiusOfAngle * 2.5f);
                        }
                        else
                        {
                            x = ProgressIndicatorLeft;
                        }
                        // Vertical centre of the bounds (an origin of 0 gives half the height),
                        // snapped by ToInt.
                        ptOfCenter = new CoreGraphics.CGPoint(x, (rtOfBounds.Y + rtOfBounds.Height) / 2f).ToInt();
                        // Strip covering the arc and its stroke. Example: x 20, radius 8, line
                        // width 2 gives a strip from x 10 with width 20, full height.
                        _rtOfProgress = new CoreGraphics.CGRect(x - radiusOfAngle - LineWidth, 0
                                                                , (radiusOfAngle * 2) + (LineWidth * 2)
                                                                , rtOfBounds.Height);

                        startAngle = Angle + valueOfRotate;
                        endAngle = startAngle + Radian;
                        using (NSBezierPath bPath = new NSBezierPath())
                        {

                            bPath.LineWidth = LineWidth;
                            // Low flatness gives a smoother curve for the small arc.
                            bPath.Flatness = 0.1f;
                            bPath.AppendPathWithArc(ptOfCenter, radiusOfAngle, startAngle, endAngle);

                            LineColor.Set();
                            bPath.Stroke();

                        }
                    }
					#endregion

                    // Puts back the antialias setting saved at the start.
                    context.ShouldAntialias = shouldAntialias;
                    context.Dispose();
                }
            }catch(Exception err)
            {
                // Drawing errors are logged and swallowed, so a failed pass leaves the view blank
                // and does not throw into AppKit.
                Log.Warning(err,"tbButton.DrawRect");
            }
        }
        #endregion
        #region "设置按钮风格"
        /// <summary>
        /// 设置按钮风格
        /// </summary>
        /// <param name="drawMiddleBackground">是否绘制中间可伸缩背景</param>
        /// <param name="imageSplit">图片分割类型</param>
        /// <param name="textColor">文本颜色</param>
        /// <param name="disableTextColor">不可用文本颜色</param>
        /// <param name="isSpecialbutton">是否为特殊按钮</param>
        public void SetStyle(bool drawMiddleBackground,string imageSplit,NSColor textColor,NSColor disableTextColor,bool isSpecialbutton)
		{

			// Changes only style fields; the colour setters update the cached text attributes in
			// place.
			DrawMiddleBackground = drawMiddleBackground;
			ImageSplit = imageSplit;
			TextColor = textColor;
			DisableTextColor = disableTextColor;
			IsSpecialButton = isSpecialbutton;
        }
        #endregion
        #region "设置按钮风格"
        /// <summary>
        /// 设置按钮风格
        /// </summary>
        /// <param name="drawMiddleBackground">是否绘制中间可伸缩背景</param>
        /// <param name="imageSplit">图片分割类型</param>
        /// <param name="textColor">文本颜色</param>
        /// <param name="disableTextColor">不可用文本颜色</param>
        /// <param name="isSpecialbutton">是否为特殊按钮</param>
        /// <param name="allowHandCursor">是否可使用手型</param>
        public void SetStyle(bool drawMiddleBackground, string imageSplit, NSColor textColor, NSColor disableTextColor, bool isSpecialbutton, bool allowHandCursor)
		{

			DrawMiddleBackground = drawMiddleBackground;
			ImageSplit = imageSplit;
			TextColor = textColor;
			DisableTextColor = disableTextColor;
			IsSpecialButton = isSpecialbutton;
			AllowHandCursor = allowHandCursor;
		}
        #endregion

        #region "设置按钮风格"
        /// <summary>
        /// 设置按钮风格
        /// </summary>
        /// <param name="drawMiddleBackground">是否绘制中间可伸缩背景</param>
        /// <param name="imageSplit">图片分割类型</param>
        /// <param name="textColor">文本颜色</param>
        /// <param name="disableTextColor">不可用文本颜色</param>
        /// <param name="isSpecialbutton">是否为特殊按钮</param>
        /// <param name="enableBgImage">可用的背景图片</param>
        /// <param name="disableBgImage">禁用的背景图片</param>
        /// <param name="enableAlternateBgImage">可用的交互背景图片</param>
        public void SetStyle(bool drawMiddleBackground, string imageSplit, NSColor textColor, NSColor disableTextColor, bool isSpecialbutton, NSImage enableBgImage, NSImage disableBgImage, NSImage enableAlternateBgImage)
		{
			// Assigning new background images does not clear the cached per-state images; a button
			// already drawn needs Refresh, as ReSetStyle calls, to show them.
			EnableBackgroundImage = enableBgImage;
			// A null disabled image is replaced by the enabled one at the next DrawRect.
			DisableBackgroundImage = disableBgImage;
			EnableAlternateBackgroundImage = enableAlternateBgImage;
			DrawMiddleBackground = drawMiddleBackground;
			ImageSplit = imageSplit;
			TextColor = textColor;
			DisableTextColor = disableTextColor;
            IsSpecialButton = isSpecialbutton;
		}
        #endregion

        #region "设置按钮风格"
        /// <summary>
        /// 设置按钮风格
        /// </summary>
        /// <param name="drawMiddleBackground">是否绘制中间可伸缩背景</param>
        /// <param name="imageSplit">图片分割类型</param>
        /// <param name="isSpecialbutton">是否为特殊按钮</param>
        /// <param name="buttonImage">可用的图片</param>
        /// <param name="disableButtonImage">禁用的图片</param>
        /// <param name="enableBgImage">可用的背景图片</param>
        /// <param name="disableBgImage">禁用的背景图片</param>
        /// <param name="enableAlternateBgImage">可用的交互背景图片</param>
        public void SetStyle(bool drawMiddleBackground, string imageSplit, bool isSpecialbutton, NSImage buttonImage, NSImage disableButtonImage, NSImage enableBgImage, NSImage disableBgImage, NSImage enableAlternateBgImage)
        {
            EnableBackgroundImage = enableBgImage;
            DisableBackgroundImage = disableBgImage;
            EnableAlternateBackgroundImage = enableAlternateBgImage;
            DrawMiddleBackground = drawMiddleBackground;
            ImageSplit = imageSplit;
            IsSpecialButton = isSpecialbutton;
            DisableImage = disableButtonImage;
            // Sets the native Image, which DrawRect draws for an enabled button; DisableImage
            // takes its place when disabled.
            Image = buttonImage;
        }
        #endregion

        #region "设置按钮风格"
        /// <summary>
        /// 设置按钮风格
        /// </summary>
        /// <param name="drawMiddleBackground">是否绘制中间可伸缩背景</param>
        /// <param name="imageSplit">图片分割类型</param>
        /// <param name="textColor">文本颜色</param>
        /// <param name="disableTextColor">不可用文本颜色</param>
        /// <param name="isSpecialbutton">是否为特殊按钮</param>
        /// <param name="enableBgImage">可用的背景图片</param>
        /// <param name="disableBgImage">禁用的背景图片</param>
        /// <param name="enableAlternateBgImage">可用的交互背景图片</param>
        /// <param name="allowHandCursor">是否可使用手型</param>
        public void SetStyle(bool drawMiddleBackground, string imageSplit, NSColor textColor, NSColor disableTextColor, bool isSpecialbutton, NSImage enableBgImage, NSImage disableBgImage, NSImage enableAlternateBgImage, bool allowHandCursor)
		{
			EnableBackgroundImage = enableBgImage;
			EnableAlternateBackgroundImage = enableAlternateBgImage;
			DisableBackgroundImage = disableBgImage;
			DrawMiddleBackground = drawMiddleBackground;
			ImageSplit = imageSplit;
			TextColor = textColor;
			DisableTextColor = disableTextColor;
			IsSpecialButton = isSpecialbutton;
			AllowHandCursor = allowHandCursor;
		}
        #endregion

        #region "设置可用性"
        /// <summary>
        /// 设置可用性
        /// </summary>
        /// <param name="enabled">是否可用</param>
        public void SetEnabled(bool enabled)
		{
			// Drops the cache references so every state is rebuilt on the next draw.
			_newDisableBgImage = null;
			_newEnabledBgImage = null;
			_newEnabledAlternateBgImage = null;
			Enabled = enabled;
            // Redraws even when Enabled was already equal, since the Enabled setter redraws only
            // on a change.
            NeedsDisplay = true;
		}
        #endregion

        #region "设置按钮风格"
        /// <summary>
        /// 设置按钮风格
        /// </summary>
        /// <param name="drawMiddleBg">是否绘制中间可伸缩背景</param>
        /// <param name="imageSplit">图片分割类型</param>
        /// <param name="textColor">文本颜色</param>
        /// <param name="disableTextColor">不可用文本颜色</param>
        /// <param name="isSpecialbutton">是否为特殊按钮</param>
        /// <param name="enableButtonImage">可用的图片</param>
        /// <param name="disableButtonImage">禁用的图片</param>
        /// <param name="enableBgImage">可用的背景图片</param>
        /// <param name="disableBgImage">禁用的背景图片</param>
        /// <param name="enableAlternateBgImage">可用的交互背景图片</param>
        public void SetStyle(bool drawMiddleBg, string imageSplit, NSColor textColor, NSColor disableTextColor, bool isSpecialbutton, NSImage enableButtonImage, NSImage disableButtonImage, NSImage enableBgImage, NSImage disableBgImage, NSImage enableAlternateBgImage)
		{
			EnableBackgroundImage = enableBgImage;
			EnableAlternateBackgroundImage = enableAlternateBgImage;
			DisableBackgroundImage = disableBgImage;
			DrawMiddleBackground = drawMiddleBg;
			ImageSplit = imageSplit;
			TextColor = textColor;
			DisableTextColor = disableTextColor;
			IsSpecialButton = isSpecialbutton;
			DisableImage = disableButtonImage;
			Image = enableButtonImage;
		}
        #endregion

        #region "重设按钮风格"
        /// <summary>
        /// 重设按钮风格
        /// </summary>
        public void ReSetStyle(NSColor textColor,NSImage enableBgImage,NSImage enableAlternateBgImage)
		{
			TextColor = textColor;
			EnableBackgroundImage = enableBgImage;
			EnableAlternateBackgroundImage = enableAlternateBgImage;
            // Refresh disposes the old cached backgrounds, so the new source images appear on the
            // next draw.
            Refresh();
		}
        #endregion

        #region "设置动画"
        /// <summary>
        /// 设置动画
        /// </summary>
        /// <param name="lineColor">线颜色</param>
        /// <param name="indicatorLeft">指示器左偏移</param>
        /// <param name="lineWidth">线宽度</param>
        /// <param name="radius">半径</param>
        /// <param name="radian">弧度数</param>
        public void SetAnimation(NSColor lineColor,float indicatorLeft,float lineWidth,float radius,float radian)
		{
			// Sets the arc's look only; nothing moves until StartAnimation. Angle and Interval are
			// not set here, and an Interval of 0 becomes 0.02 in timerStart.
			HasAnimationStyle = true;
			
			ProgressIndicatorLeft = indicatorLeft;
			LineColor = lineColor;
			LineWidth = lineWidth;
			Radius = radius;
            Radian = radian;
        }
        #endregion
        #region "开始动画"
        /// <summary>
        /// 开始动画
        /// </summary>
        public void StartAnimation()
		{
			// The flag is set first, so a draw during start-up already includes the arc.
			_blnHasAnimation = true;
			lock (_timerLock)
			{
			// Cancels any earlier thread and timer, so restarting does not leave two timers
			// raising Value.
			if(_thdTimer != null)
			{
				_thdTimer.Cancel();
				_thdTimer = null;
			}
			if(_tmrAnimation !=null)
			{
				_tmrAnimation.Invalidate();
				_tmrAnimation = null;
			}
			}
			// Starts a new thread that calls the exported timerStart selector.
			_thdTimer = new NSThread(this,new Selector("timerStart"),null);
			_thdTimer.Start();
			
		}
        #endregion

        #region "是否正在播放动画"
        /// <summary>
        /// 是否正在播放动画
        /// </summary>
        public bool IsAnimation
        {
            get
            {
                // True from StartAnimation until StopAnimation.
                return _blnHasAnimation;
            }
        }
        #endregion

        public bool HasInitialize { get; set; }


        #region "动画开始"
        /// <summary>
        /// 动画开始
        /// </summary>
        [Foundation.Export("timerStart")]
		private void timerStart()
		{
			try
			{
				// A 0.02 s default gives 50 steps per second, so a full turn of 101 values takes
				// about 2 seconds.
				if(Interval ==0)
				{
					Interval = 0.02;
				}
				
				NSTimer timer;
				lock (_timerLock)
				{
				// Checked under the lock, so a StopAnimation that ran before this point stops the
				// thread before any timer is created.
				if (NSThread.Current.IsCancelled) return;
				// A scheduled timer attaches to the current thread's run loop, so it fires here on
				// the background thread and calls runAnimation on every tick.
				_tmrAnimation = NSTimer.CreateScheduledTimer(Interval,
				                                             this,
				                                             new Selector("runAnimation"),
				                                             null,
				                                             true);
				// Local copy, because StopAnimation may clear and dispose the field while the loop
				// runs.
				timer = _tmrAnimation;
				}
				// This runs the background thread's run loop in short steps, and the scheduled timer
				// fires runAnimation from there, until StopAnimation cancels the thread; the timer is
				// then invalidated on this thread.
				while (!NSThread.Current.IsCancelled)
					NSRunLoop.Current.RunUntil(NSDate.FromTimeIntervalSinceNow(Interval));
				// After StopAnimation has disposed the timer its Handle is zero, and Invalidate is
				// skipped.
				if (timer.Handle != IntPtr.Zero) timer.Invalidate();
            }
            catch (Exception ex)
            {
                // Errors on the timer thread are logged, and the thread ends.
                Log.Warning(ex.ToString(), "tbButton.timerStart");
            }
		}
        #endregion

        #region "停止动画"
        /// <summary>
        /// 停止动画
        /// </summary>
        public void StopAnimation()
		{
			// Cancelling _thdTimer below ends the timer thread's run loop.
			_blnHasAnimation = false;
			// Under the lock it cancels the thread, whose loop exits within one Interval, and
			// invalidates and disposes the timer so no further ticks change Value.
			lock (_timerLock)
			{
			if(_thdTimer !=null)
			{
				_thdTimer.Cancel();
				_thdTimer.Dispose();
				_thdTimer = null;
			}
			if(_tmrAnimation !=null)
			{
				_tmrAnimation.Invalidate();
				_tmrAnimation.Dispose();
				_tmrAnimation = null;
			}
			}
            // Redraws the whole button, so the arc disappears and a hidden icon and title come
            // back.
            this.NeedsDisplay = true;
		}
        #endregion

        #region "更新Value值"
        /// <summary>
        /// Exported selector that redraws only the arc strip, and only once DrawRect has computed
        /// it.
        /// </summary>
        [Foundation.Export("updateValue")]
		private void updateValue()
		{
			if(!_rtOfProgress.IsEmpty)
			{
                this.SetNeedsDisplayInRect(_rtOfProgress);
			}
		}
        #endregion

        #region "运行动画"
        /// <summary>
        /// 运行动画
        /// </summary>
        [Foundation.Export("runAnimation")]
        private void RunAnimation()
        {
            // Runs on the timer thread each Interval; the Value setter wraps 101 to 0 and posts
            // the redraw to the main thread.
            Value = Value + 1;
        }
		#endregion
        void ReleaseDesignerOutlets()
        {
        }

    }
}
