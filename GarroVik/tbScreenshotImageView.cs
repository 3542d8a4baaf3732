/*
 * Shows a screenshot in an AppKit image view and turns mouse, two-finger trackpad and scroll-wheel
 * input into AirMouseEventArgs raised through MouseEvent, plus click, swipe and long-press
 * gestures raised through MousePressEvent. Left and right drags run in loops that pull events from
 * the window until the button is released. Start runs a 0.2 second timer that replays buffered
 * wheel clicks as a synthetic down, move and up drag. While CanDrawGraphics is on, the current
 * image is copied as a base, and arrows, rectangles, ovals, pen strokes and text are kept as
 * ScreenshotImageDrawItem objects whose coordinates are scaled from the size they were created at
 * to the current frame. Each creation or property change appends a DrawItemHitHistory entry that
 * ReDo pops to revert it, and SaveImage composites the base copy with every item and crops the
 * result to the visible rect.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using SeldeVia;
using CoreAnimation;
using CoreGraphics;
using Foundation;
using ObjCRuntime;
using AppKit;

namespace GarroVik
{
    /// <summary>
    /// Registered with the Objective-C runtime under this name so nibs and the runtime can create
    /// the view; all three constructors end in InitializeComponent.
    /// </summary>
    [Register("tbScreenshotImageView")]
    public class tbScreenshotImageView : NSImageView
    {
        NSTrackingArea _trackingArea;
        /// <summary>
        /// Holds the two touches seen when a two-finger touch begins; slot 0 is the reference
        /// finger whose travel moves the synthetic pointer, and a null slot 0 means no two-finger
        /// gesture is in progress.
        /// </summary>
        private NSTouch[] _initialTouches = new NSTouch[2];
        /// <summary>
        /// Re-matched to the initial touches by Identity on every move, so the order in which the
        /// event lists the fingers does not matter.
        /// </summary>
        private NSTouch[] _currentTouches = new NSTouch[2];
        /// <summary>
        /// Window location at touch start; later moves and the release are reported as this point
        /// plus the reference finger's offset.
        /// </summary>
        private CGPoint _initialPoint;
        //Scroll Wheel
        private CGPoint _scrollWheelPoint;
        /// <summary>
        /// Direction of the most recent legacy wheel click, set by ScrollWheel and read by
        /// timerFired to pick the axis and sign of the synthetic drag.
        /// </summary>
        private ScreenRotationEnum _rotation;
        /// <summary>
        /// Count of legacy wheel clicks since the last timer tick; timerFired multiplies its step
        /// size by this count and then resets it to zero.
        /// </summary>
        private int _scrollCount;
        /// <summary>
        /// Repeating 0.2 second timer that exists only between Start in AirControl mode and Stop or
        /// the next Start.
        /// </summary>
        private NSTimer _fireMouseTimer;
        /// <summary>
        /// Only AirControl starts the wheel replay timer; other modes just stop any running one.
        /// </summary>
        private AirFeatureTypeEnum _mode = AirFeatureTypeEnum.AirControl;
        /// <summary>
        /// Threshold in points on each axis: a release within this distance of the press on both
        /// axes is reported as a click, not a swipe.
        /// </summary>
        private const int _minDistance = 20;

        /// <summary>
        /// Raised for every pointer event the view forwards, whether it comes from the mouse, the
        /// trackpad touches, the wheel or the timer replay.
        /// </summary>
        public event EventHandler<AirMouseEventArgs> MouseEvent;

        #region Draw

        /// <summary>
        /// Drawn shapes, created lazily through currDrawItems; the selected item is whichever entry
        /// has IsSelected set.
        /// </summary>
        List<ScreenshotImageDrawItem> _drawItems;
        AutosizingTextField _textInput;
        ScreenshotImageDrawItem _currDrawItem;
        /// <summary>
        /// Long-press timer created on left mouse down while gestures are allowed; any drag or
        /// release invalidates it, so it fires only if the button is held without moving.
        /// </summary>
        private NSTimer _tmrMousePress;
        public event EventHandler<GestureEventArgs> MousePressEvent;

        /// <summary>
        /// Undo stack read from the end by ReDo; Create entries hold only the item's Identify,
        /// Property entries also hold a clone taken before the change.
        /// </summary>
        List<DrawItemHitHistory> _lstHistorys;
        ScreenshotImageDrawItemTypeEnum _DrawItemType;
        bool _allowDrawgraphics;
        /// <summary>
        /// Copy of the image taken when drawing is enabled; SaveImage renders from this copy, not
        /// from the live Image.
        /// </summary>
        NSImage _imgScreenshot;
        public event EventHandler SelectionChanged;
        bool _AllowDragMove;
        NSImage _ImageObject;

        /// <summary>
        /// Created on first read so callers can append history entries without a null check.
        /// </summary>
        List<DrawItemHitHistory> currHistorys
        {
            get
            {
                if (_lstHistorys == null)
                {
                    _lstHistorys = new List<DrawItemHitHistory>();
                }
                return _lstHistorys;
            }
        }

        List<ScreenshotImageDrawItem> currDrawItems
        {
            get
            {
                if (_drawItems == null)
                {
                    _drawItems = new List<ScreenshotImageDrawItem>();
                }
                return _drawItems;
            }
        }

        #region Properties

        public bool AllowsMouseMoved { get; set; }

        public bool CanDrawRect { get; set; }

        private NSColor _DrawColor = ThemeColor.RedColor;

        /// <summary>
        /// The text field colour follows at once; a selected item is changed only when its colour
        /// differs, and its history entry is recorded before the assignment so the clone keeps the
        /// old colour for ReDo.
        /// </summary>
        public NSColor DrawColor
        {
            get => _DrawColor; set
            {
                if (_textInput != null)
                {
                    _textInput.TextColor = value;
                }
                _DrawColor = value;
                if (currSelectionItem != null && currSelectionItem.Color != value)
                {
                    onPropertyChanged(currSelectionItem);
                    currSelectionItem.Color = value;
                    NeedsDisplay = true;
                }
            }
        }

        /// <summary>
        /// Snapshots the item through Clone and marks the entry closed; callers must call this
        /// before changing the property, otherwise undo would restore the new value.
        /// </summary>
        private void onPropertyChanged(ScreenshotImageDrawItem drawItem)
        {
            currHistorys.Add(new DrawItemHitHistory()
            {
                Identify = drawItem.Identify,
                Type = DrawItemHistoryType.Property,
                Object = ScreenshotImageDrawItemLocalization.Clone(drawItem),
                IsClosed = true
            });
        }

        private int _DrawFontSize = 13;

        /// <summary>
        /// Restyles and resizes the open text field; the selected item is changed only if it is a
        /// Text item and its size differs, with history recorded first.
        /// </summary>
        public int DrawFontSize { get => _DrawFontSize; set
            {
                _DrawFontSize = value;
                if (isShowInputText)
                {
                    _textInput.Font = ThemeFont.SystemFontOfSize(value);
                    _textInput.Resize();
                }
                if (currSelectionItem != null && currSelectionItem.DrawType == ScreenshotImageDrawItemTypeEnum.Text)
                {
                    if (currSelectionItem.FontSize != value)
                    {
                        onPropertyChanged(currSelectionItem);
                        currSelectionItem.FontSize = value;
                        NeedsDisplay = true;
                    }
                }
            }
        }

        /// <summary>
        /// Commits any open text field before the type changes, because createDrawTextItem acts
        /// only while the current type is still Text.
        /// </summary>
        public ScreenshotImageDrawItemTypeEnum DrawGraphicsType
        {
            get => _DrawItemType; set
            {
                if (_DrawItemType != value)
                {
                    createDrawTextItem();
                    _DrawItemType = value;
                }
            }
        }

        private DrawPenWidthEnum _PenLineWidth = DrawPenWidthEnum.Mini;

        /// <summary>
        /// As with colour: store the new width, and for a selected item whose width differs, record
        /// history and then apply it and redraw.
        /// </summary>
        public DrawPenWidthEnum PenLineWidth { get => _PenLineWidth; set
            {
                _PenLineWidth = value;
                if (currSelectionItem != null && currSelectionItem.PenLineWidth != value)
                {
                    onPropertyChanged(currSelectionItem);
                    currSelectionItem.PenLineWidth = value;
                    NeedsDisplay = true;
                }
            }
        }

        public bool AllowGestures { get; set; }

        /// <summary>
        /// Turning drawing on copies the current image as the base for SaveImage; turning it off
        /// drops that copy and redraws. The cursor becomes an arrow while drawing and an open hand
        /// when drag-move is allowed and drawing is off.
        /// </summary>
        public bool CanDrawGraphics { get => _allowDrawgraphics;
            set
            {
                _allowDrawgraphics = value;
                if (value)
                {
                    _imgScreenshot = ImageObject?.Copy() as NSImage;
                }
                else
                {
                    _imgScreenshot.DisposeEx();
                    _imgScreenshot = null;
                    NeedsDisplay = true;
                }
                if (value)
                {
                    NSCursor.ArrowCursor.Set();
                }
                else
                {
                    if (CanDragMove)
                    {
                        NSCursor.OpenHandCursor.Set();
                    }
                    else
                    {
                        NSCursor.ArrowCursor.Set();
                    }
                }
            }
        }

        /// <summary>
        /// The cursor changes only when the value actually changes, so setting the same value twice
        /// does not reset a cursor set elsewhere.
        /// </summary>
        public bool CanDragMove
        {
            get => _AllowDragMove; set
            {
                if (value != _AllowDragMove)
                {
                    _AllowDragMove = value;
                    if (value)
                    {
                        NSCursor.OpenHandCursor.Set();
                    }
                    else
                    {
                        NSCursor.ArrowCursor.Set();
                    }
                }
            }
        }

        public CGSize MaxVisibleSize { get; set; }

        /// <summary>
        /// Disposes the previous Image before replacing it, so callers must not keep using an image
        /// they assigned earlier.
        /// </summary>
        public NSImage ImageObject { get => Image; set
            {
                if (Image != null)
                {
                    Image.Dispose();
                }
                Image = value;
            }
        }

        /// <summary>
        /// Releases the stored images and sets the backing field directly, so unlike the
        /// CanDrawGraphics setter it changes no cursor and requests no redraw.
        /// </summary>
        public void Clear()
        {
            if (_ImageObject != null)
            {
                _ImageObject.Dispose();
            }
            _ImageObject = null;
            if (_imgScreenshot != null)
            {
                _imgScreenshot.Dispose();
            }
            _imgScreenshot = null;
            _allowDrawgraphics = false;
        }

        /// <summary>
        /// Returns the backing field, which stays null until currDrawItems has been read once.
        /// </summary>
        public List<ScreenshotImageDrawItem> DrawItems { get { return _drawItems; } }

        #endregion

        /// <summary>
        /// Long-press delay in seconds passed to NSTimer; a value of zero or below is replaced with
        /// 3 on the next left mouse down.
        /// </summary>
        public int MousePressTimer = 1;

        #region Event

        /// <summary>
        /// Window location of the last left press used as the gesture start; it is set to Empty
        /// after a long press fires, which stops the following release from also being classified
        /// as a click or swipe.
        /// </summary>
        private CGPoint _lastLocation = CGPoint.Empty;
        private CGPoint _lastEventLocation = CGPoint.Empty;
        /// <summary>
        /// Time of the last left press; long-press and swipe durations are measured from here in
        /// milliseconds.
        /// </summary>
        private DateTime _dtStart = DateTime.UtcNow;

        #endregion

        #endregion

        /// <summary>
        /// Used when the runtime wraps an existing native instance.
        /// </summary>
        public tbScreenshotImageView(IntPtr handle) : base(handle)
        {
            InitializeComponent();
        }

        #region DoubleResolutionImage

        /// <summary>
        /// Used when the view is loaded from a nib or storyboard.
        /// </summary>
        [Export("initWithCoder:")]
        public tbScreenshotImageView(NSCoder coder) : base(coder)
        {
            InitializeComponent();
        }

        public tbScreenshotImageView()
        {
            InitializeComponent();
        }

        #endregion

        #region Public

        /// <summary>
        /// Always stops the running replay timer first, so calling Start twice never leaves two
        /// timers firing timerFired.
        /// </summary>
        public void Start(AirFeatureTypeEnum mode)
        {
            _mode = mode;

            if (_fireMouseTimer != null)
            {
                _fireMouseTimer.Invalidate();
            }

            if (_mode != AirFeatureTypeEnum.AirControl)
            {
                return;
            }

            _fireMouseTimer = NSTimer.CreateScheduledTimer(0.2, this, new Selector("timerFired"),
                null, true);
        }

        /// <summary>
        /// Also resets the cursor to an arrow, undoing an open-hand cursor set for drag-move.
        /// </summary>
        public void Stop()
        {
            if (_fireMouseTimer != null)
            {
                _fireMouseTimer.Invalidate();
            }

            _fireMouseTimer = null;
            NSCursor.ArrowCursor.Set();
        }

        #endregion

        #region Init

        /// <summary>
        /// Runs each value through its property setter, so the cursor, text field and selection
        /// logic apply to the initial state; the red set here replaces the field's initial theme
        /// red.
        /// </summary>
        private void InitializeComponent()
        {
            CanDrawGraphics = false;
            DrawColor = NSColor.Red;
            DrawGraphicsType = ScreenshotImageDrawItemTypeEnum.None;
            PenLineWidth = DrawPenWidthEnum.Mini;
        }

        #endregion

        #region Properties

        /// <summary>
        /// Built lazily to cover the current Bounds; InVisibleRect makes AppKit follow the visible
        /// rect, and MouseMoved delivers the MouseMoved calls this view forwards.
        /// </summary>
        NSTrackingArea TrackingArea
        {
            get
            {
                if (_trackingArea == null)
                {
                    _trackingArea = new NSTrackingArea(Bounds, NSTrackingAreaOptions.ActiveAlways
                        | NSTrackingAreaOptions.MouseEnteredAndExited | NSTrackingAreaOptions.MouseMoved | NSTrackingAreaOptions.InVisibleRect, this, null);
                }
                return _trackingArea;
            }
            set
            {
                _trackingArea = value;
            }
        }

        #endregion

        #region override

        /// <summary>
        /// Removes the old area before clearing the field; if the order were reversed, the getter
        /// would build a fresh area and the stale one would stay attached. Reading the property
        /// again then creates and adds one for the new bounds.
        /// </summary>
        public override void UpdateTrackingAreas()
        {
            base.UpdateTrackingAreas();
            RemoveTrackingArea(TrackingArea);
            TrackingArea = null;
            AddTrackingArea(TrackingArea);
        }

        #region selAction

        /// <summary>
        /// Central dispatcher: every handler funnels its window-coordinate location here, and the
        /// flags are copied as they are into the event arguments together with the current
        /// CanDragMove.
        /// </summary>
        void onMouseEvent(CGPoint locationPoint, MouseEventTypeEnum eventType, bool hasOtherPoint = false, bool canDoGestures = true, MouseTypeEnum mouseType = MouseTypeEnum.LeftMouse
            , bool isScrollwell = false, float scrollX = 0, float scrollY = 0, bool isMouseDragged = false, bool isInside = true)
        {
            // Drops repeated MouseMove events at the same point, but scroll events always pass so
            // each wheel delta is reported.
            if (_lastEventLocation.Equals(locationPoint) && eventType == MouseEventTypeEnum.MouseMove && !isScrollwell)
            {
                return;
            }
            _lastEventLocation = locationPoint;
            // Gesture classification needs view coordinates, so the point is converted first while
            // the raw window location is kept as the swipe end point.
            if (eventType == MouseEventTypeEnum.MouseUp && AllowGestures && canDoGestures)
            {
                CGPoint ccp = ConvertPointFromView(locationPoint, null);
                onMouseUpGestures(ccp, locationPoint);
            }
            MouseEvent?.Invoke(this, new AirMouseEventArgs(locationPoint, eventType)
            {
                HasOtherPoint = hasOtherPoint,
                MouseType = mouseType,
                IsScrollWhell = isScrollwell,
                ScrollX = scrollX,
                ScrollY = scrollY,
                IsMouseDragged = isMouseDragged,
                IsInside = isInside,
                CanDragMove = CanDragMove
            });
        }

        /// <summary>
        /// The field is built once and reused; later calls only reload its content, style and frame
        /// and show it again.
        /// </summary>
        void createInputTextField(CGPoint ptMouse, ScreenshotImageDrawItem editItem)
        {
            if (_textInput == null)
            {
                _textInput = new AutosizingTextField()
                {
                    Bordered = true,
                    FocusRingType = NSFocusRingType.None,
                };
                _textInput.Cell.LineBreakMode = NSLineBreakMode.Clipping;
                _textInput.WantsLayer = true;
                // The border colour is set only on systems newer than 10.8; the border width and
                // corner radius are applied on every system.
                if (!Common.IsLessMacOS10x08())
                {
                    _textInput.Layer.BorderColor = ThemeColor.LightBlueColor.CGColor;
                }
                _textInput.Layer.BorderWidth = 2;
                _textInput.Layer.CornerRadius = 2;
                _textInput.BackgroundColor = NSColor.Clear;
                // Escape and Tab fall through to return false so the field's default handling
                // runs; Return is consumed and becomes a newline, so the field grows instead of
                // ending editing.
                _textInput.DoCommandBySelector = (control, textView, commandSelector) =>
                {
                    try
                    {
                        switch (commandSelector.Name)
                        {
                            case "cancelOperation:":
                            case "insertTab:":
                                break;
                            case "insertNewline:":
                                _textInput.StringValue = _textInput.StringValue + "\n";
                                _textInput.Resize();
                                return true;
                            default:
                                return false;
                        }
                    }
                    catch (Exception ex)
                    {
                        Log.Warning(ex, "_textInput.DoCommandBySelector");
                    }
                    return false;
                };
            }
            // When editing an existing item, the item is flagged and attached to the field so
            // createDrawTextItem writes changes back to it instead of creating a new item.
            if (editItem != null)
            {
                editItem.IsEdit = true;
                _textInput.ObjectItem = editItem;
            }
            _textInput.StringValue = editItem == null ? "" : editItem.Text;
            _textInput.Font = ThemeFont.SystemFontOfSize(editItem == null ? DrawFontSize : editItem.FontSize);
            _textInput.TextColor = editItem == null ? DrawColor : editItem.Color;
            // Records the frame at open time; ResizeSubviewsWithOldSize divides by it to rescale
            // the field's position.
            _textInput.SuperviewFrame = Frame;
            AddSubview(_textInput);
            // A new field starts at the click point with its cell's natural size; an existing item
            // reuses its stored bounds.
            _textInput.Frame = editItem == null ? new CGRect(ptMouse, _textInput.CellSize).ToInt() : editItem.Bounds;
            _textInput.BecomeFirstResponder();
        }

        /// <summary>
        /// Reads the first selected item. The setter stores nothing: with null it only clears HitOn
        /// on the current selection, and it raises SelectionChanged with the value as sender only
        /// while drawing with a shape type other than None.
        /// </summary>
        ScreenshotImageDrawItem currSelectionItem
        {
            get
            {
                return currDrawItems.Find(aa => aa.IsSelected);
            }
            set
            {
                if (value == null)
                {
                    var falseObj = currDrawItems.Find(aa => aa.IsSelected);
                    if (falseObj != null)
                    {
                        falseObj.HitOn = ScreenshotImageAlignEnum.None;
                    }
                }
                if (CanDrawGraphics && DrawGraphicsType != ScreenshotImageDrawItemTypeEnum.None)
                {
                    SelectionChanged?.Invoke(value, EventArgs.Empty);
                }
                NeedsDisplay = true;
            }
        }

        /// <summary>
        /// Invalidates and nulls the long-press timer; safe to call when no timer exists.
        /// </summary>
        void invalidatetmrMousePress()
        {
            if (_tmrMousePress != null)
            {
                _tmrMousePress.Invalidate();
                _tmrMousePress = null;
            }
        }

        /// <summary>
        /// Moves are forwarded only when AllowsMouseMoved is set, even though the tracking area
        /// always delivers them.
        /// </summary>
        public override void MouseMoved(NSEvent theEvent)
        {
            if (AllowsMouseMoved)
            {
                CGPoint locationPoint = theEvent.LocationInWindow;
                onMouseEvent(locationPoint, MouseEventTypeEnum.MouseMove);
            }
        }

        public override void MouseExited(NSEvent theEvent)
        {
            CGPoint locationPoint = theEvent.LocationInWindow;
            onMouseEvent(locationPoint, MouseEventTypeEnum.MouseExited);
        }

        #region Mouse

        /// <summary>
        /// Sends a right-button down, then blocks in a loop that pulls only right-up and right-drag
        /// events from the window until the button is released or the view leaves its window.
        /// </summary>
        public override void RightMouseDown(NSEvent theEvent)
        {
            try
            {
                CGPoint locToWin = theEvent.LocationInWindow;
                // send down
                onMouseEvent(locToWin, MouseEventTypeEnum.MouseDown, hasOtherPoint: true, mouseType: MouseTypeEnum.RightMouse, isMouseDragged: true);

                var mouseLoop = true;
                while (mouseLoop)
                {
                    if (Window == null)
                    {
                        break;
                    }
                    // The call blocks until a matching event arrives, and other event types stay
                    // queued until the loop ends.
                    NSEvent evt = Window.NextEventMatchingMask(NSEventMask.RightMouseUp | NSEventMask.RightMouseDragged);
                    CGPoint loc = ConvertPointFromView(evt.LocationInWindow, null);

                    // IsInside tells listeners whether the pointer is still within Bounds, since
                    // dragging can carry it outside the view.
                    var IsInside = IsMouseInRect(loc, Bounds);

                    // mouse up or dragged
                    switch (evt.Type)
                    {
                        // Right-button releases pass canDoGestures false, so they never produce
                        // click or swipe gestures.
                        case NSEventType.RightMouseUp:
                            // send up
                            onMouseEvent(evt.LocationInWindow, MouseEventTypeEnum.MouseUp, hasOtherPoint: true, canDoGestures: false, mouseType: MouseTypeEnum.RightMouse, isMouseDragged: true, isInside: IsInside);
                            mouseLoop = false;
                            break;

                        case NSEventType.RightMouseDragged:
                            // send move
                            onMouseEvent(evt.LocationInWindow, MouseEventTypeEnum.MouseMove, hasOtherPoint: true, mouseType: MouseTypeEnum.RightMouse, isMouseDragged: true, isInside: IsInside);
                            break;
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "tbScreenshotImageView.MouseDown");
            }
        }

        /// <summary>
        /// Left-button counterpart of RightMouseDown: sends down, optionally arms the long-press
        /// timer, then loops on left-up and left-drag events until release.
        /// </summary>
        public override void MouseDown(NSEvent theEvent)
        {
            try
            {
                CGPoint locToWin = theEvent.LocationInWindow;
                // send down
                onMouseEvent(locToWin, MouseEventTypeEnum.MouseDown, isMouseDragged: true);
                // The down event is still sent when the view has no window, but then no tracking
                // loop runs.
                if (Window == null)
                {
                    return;
                }
                CGPoint loc = ConvertPointFromView(locToWin, null);
                var isDraged = theEvent.Type == NSEventType.LeftMouseDown;
                // For example, with MousePressTimer 1 and AllowGestures on, holding still for one
                // second raises LongClick; a drag before then cancels it.
                if (AllowGestures && isDraged)
                {
                    invalidatetmrMousePress();
                    if (MousePressTimer <= 0)
                    {
                        MousePressTimer = 3;
                    }
                    _lastLocation = theEvent.LocationInWindow;
                    _dtStart = DateTime.UtcNow;
                    _tmrMousePress = NSTimer.CreateScheduledTimer(MousePressTimer, this, new Selector("mousePress"), null, true);
                    // The tracking loop below waits for events in the event-tracking run loop
                    // mode, so the timer is added to that mode too; otherwise it could not fire
                    // while the button is held.
                    NSRunLoop.Main.AddTimer(_tmrMousePress, NSRunLoopMode.EventTracking);
                }
                var mouseLoop = true;
                while (mouseLoop)
                {
                    if (Window == null)
                    {
                        break;
                    }

                    CGPoint locationPoint = theEvent.LocationInWindow;
                    // Waits for the next left-up or left-drag event, replacing theEvent so the
                    // loop condition and switch see the new event.
                    theEvent = Window.NextEventMatchingMask(NSEventMask.LeftMouseUp | NSEventMask.LeftMouseDragged);

                    loc = ConvertPointFromView(locationPoint, null);

                    var IsInside = IsMouseInRect(loc, Bounds);
                    // mouse up or dragged

                    switch (theEvent.Type)
                    {
                        // canDoGestures is !_lastLocation.IsEmpty, so after a long press has fired
                        // and cleared the start point the release raises no further gesture.
                        case NSEventType.LeftMouseUp:
                        case NSEventType.RightMouseUp:
                            invalidatetmrMousePress();
                            // send up
                            onMouseEvent(locationPoint, MouseEventTypeEnum.MouseUp, theEvent.Type == NSEventType.RightMouseUp, !_lastLocation.IsEmpty, MouseTypeEnum.LeftMouse, isScrollwell: false, 0, 0, true, IsInside);
                            mouseLoop = false;
                            break;
                        // Any drag cancels the pending long press before the move is forwarded.
                        case NSEventType.LeftMouseDragged:
                        case NSEventType.RightMouseDragged:
                            // send move
                            invalidatetmrMousePress();
                            onMouseEvent(locationPoint, MouseEventTypeEnum.MouseMove, theEvent.Type == NSEventType.RightMouseDragged, isMouseDragged: true, isInside: true);
                            break;
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "tbScreenshotImageView.MouseDown");
            }
        }

        #region DrawItem

        /// <summary>
        /// Copies the current style settings onto the new item, sets start and end to the origin of
        /// the bounds, appends it to the list and records a Create entry so ReDo can remove it.
        /// </summary>
        ScreenshotImageDrawItem createNewDrawItem(CGRect bounds, string text = "")
        {
            ScreenshotImageDrawItem drawItem = new ScreenshotImageDrawItem(Frame.Size)
            {
                DrawType = DrawGraphicsType,
                PenLineWidth = PenLineWidth,
                Color = DrawColor,
                StartPoint = bounds.Location,
                EndPoint = bounds.Location,
                Text = text,
                FontSize = DrawFontSize,
                Bounds = bounds
            };
            currDrawItems.Add(drawItem);
            currHistorys.Add(new DrawItemHitHistory()
            {
                Identify = drawItem.Identify,
                Type = DrawItemHistoryType.Create,
            });
            return drawItem;
        }

        /// <summary>
        /// Commits the open text field: an attached item gets the field's text, frame, current
        /// colour and size and leaves edit mode, otherwise non-empty text becomes a new Text item.
        /// An empty new field is discarded. The field is hidden in all these cases.
        /// </summary>
        void createDrawTextItem()
        {
            if (DrawGraphicsType == ScreenshotImageDrawItemTypeEnum.Text)
            {
                if (_textInput?.Superview != null)
                {
                    if (_textInput?.ObjectItem != null)
                    {
                        var editItem = _textInput.ObjectItem.ToObject<ScreenshotImageDrawItem>();
                        editItem.Text = _textInput.StringValue;
                        editItem.Bounds = _textInput.Frame;
                        editItem.Color = DrawColor;
                        editItem.FontSize = DrawFontSize;
                        editItem.IsEdit = false;
                        _textInput.ObjectItem = null;
                    }
                    else if (_textInput.StringValue.IsNotEmpty())
                    {
                        createNewDrawItem(_textInput.Frame, _textInput.StringValue);
                    }
                    NeedsDisplay = true;
                    hideInputText();
                }
            }
        }

        /// <summary>
        /// Clears the text and the attached item before removing the field so its next use starts
        /// empty.
        /// </summary>
        void hideInputText()
        {
            if (_textInput != null)
            {
                _textInput.StringValue = "";
                _textInput.ObjectItem = null;
                _textInput.RemoveFromSuperview();
            }
        }

        /// <summary>
        /// Escape hides the field without committing, so the typed text or the edits to an attached
        /// item are dropped.
        /// </summary>
        public override void KeyUp(NSEvent theEvent)
        {
            if (theEvent.KeyCode == 53)
            { //esc
                hideInputText();
            }
        }

        #endregion

        #endregion
        #region Touch

        /// <summary>
        /// Starts tracking only when exactly two fingers touch; other counts are ignored, and the
        /// move and end handlers do nothing until slot 0 has been filled here.
        /// </summary>
        public override void TouchesBeganWithEvent(NSEvent theEvent)
        {
            try
            {
                var touches = theEvent.TouchesMatchingPhase(NSTouchPhase.Touching, this);

                if (touches.Count == 2)
                {
                    _initialPoint = theEvent.LocationInWindow;
                    var touchPair = touches.ToArray<NSTouch>();
                    _initialTouches[0] = touchPair[0];
                    _initialTouches[1] = touchPair[1];
                    _currentTouches[0] = _initialTouches[0];
                    _currentTouches[1] = _initialTouches[1];
                    onMouseEvent(_initialPoint, MouseEventTypeEnum.MouseDown);
                }

            }
            catch (Exception ex)
            {
                Log.Warning(ex, "TouchesBeganWithEvent");
            }
        }
        #endregion

        #region gestures
        #region ScreenShot

        /// <summary>
        /// used in savefile
        /// </summary>
        /// <param name="item"></param>
        void drawItem(ScreenshotImageDrawItem item, bool isSaveImage = false)
        {
            // Dispatches on DrawType; isSaveImage turns off the pen's selection overlay so it is
            // not baked into a saved image. None and other types draw nothing.
            switch (item.DrawType)
            {
                case ScreenshotImageDrawItemTypeEnum.Arrow:
                    drawArrow(item);
                    break;
                case ScreenshotImageDrawItemTypeEnum.Square:
                    drawRect(item);
                    break;
                case ScreenshotImageDrawItemTypeEnum.Circular:
                    drawRound(item);
                    break;
                case ScreenshotImageDrawItemTypeEnum.Pen:
                    drawPen(item, !isSaveImage);
                    break;
                case ScreenshotImageDrawItemTypeEnum.Text:
                    drawText(item);
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Position is scaled from the item's creation size, but width and height are not, so the
        /// text keeps its font size after a resize.
        /// </summary>
        void drawText(ScreenshotImageDrawItem item)
        {
            if (item.Text.IsNotEmpty())
            {
                var nsStr = new NSString(item.Text);
                CGRect recStr = item.Bounds;
                getScale(item, out float scaleX, out float scaleY);
                // The +3 and −1 point nudge is applied after scaling, for example X 50 at scale 2
                // draws at 103.
                recStr = new CGRect(recStr.X * scaleX + 3, recStr.Y * scaleY - 1, recStr.Width, recStr.Height);
                // The attribute dictionary is built on the first draw and cached on the item for
                // later draws.
                if (item.DrawTextAttrible == null)
                {
                    item.DrawTextAttrible = getTextAttrible(item);
                }
                nsStr.DrawInRect(recStr, item.DrawTextAttrible);
            }
            else
            {
                Console.WriteLine("item text is null");
            }
        }

        /// <summary>
        /// Colour and font size come from the item, while alignment and line breaking come from
        /// this view and its cell; on failure, whatever was set before the exception is returned.
        /// </summary>
        NSMutableDictionary getTextAttrible(ScreenshotImageDrawItem item)
        {
            NSMutableDictionary dic = new NSMutableDictionary();
            try
            {
                NSMutableParagraphStyle paraStyle = new NSMutableParagraphStyle()
                {
                    Alignment = this.Alignment,
                    LineBreakMode = this.Cell.LineBreakMode
                };
                dic.SetValueForKey(item.Color, NSStringAttributeKey.ForegroundColor);
                dic.SetValueForKey(paraStyle, NSStringAttributeKey.ParagraphStyle);
                dic.SetValueForKey(ThemeFont.SystemFontOfSize(item.FontSize), NSStringAttributeKey.Font);
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "ActionTextField.getTextAttrible");
            }
            return dic;
        }

        /// <summary>
        /// Strokes the item's recorded points as one rounded path, scaled to the current frame, and
        /// keeps the path on the item.
        /// </summary>
        void drawPen(ScreenshotImageDrawItem item, bool drawMinLine = true)
        {
            NSColor color = item.Color;
            CGPoint _beginP = item.StartPoint;
            int _LineWidth = (int)item.PenLineWidth;

            // A stroke with no points draws nothing and leaves any previous DrawPath in place.
            if (item.Points.Count == 0)
            {
                return;
            }
            color.Set();

            getScale(item, out float scaleX, out float scaleY);
            // Scaling works on an array copy, so the stored points stay in creation coordinates
            // and repeated draws do not compound the scale.
            var points = item.Points.ToArray();
            for (int i = 0; i < points.Length; i++)
            {
                points[i] = new CGPoint(points[i].X * scaleX, points[i].Y * scaleY);
            }

            var path = new NSBezierPath()
            {
                LineCapStyle = NSLineCapStyle.Round,
                LineJoinStyle = NSLineJoinStyle.Round,
                LineWidth = _LineWidth
            };
            path.Append(points);
            path.Stroke();
            // The previous path is disposed before the new one replaces it, so the item owns
            // exactly one path.
            if (item.DrawPath != null)
            {
                item.DrawPath.Dispose();
            }
            item.DrawPath = path;
            // A selected stroke gets a 1-point line over its centre, in OppositeColor on systems
            // newer than 10.8 and in its own colour otherwise.
            if (item.IsSelected && drawMinLine)
            {
                if (!Common.IsLessMacOS10x08())
                {
                    item.OppositeColor.Set();
                }
                else
                {
                    item.Color.Set();
                }
                var path2 = new NSBezierPath()
                {
                    LineWidth = 1
                };
                path2.Append(points);
                path2.Stroke();
                path2.Dispose();
            }
        }

        /// <summary>
        /// Runs only while drawing is enabled. Items that can be dragged are resized to the new
        /// frame, and the open text field is moved by the ratio of the new frame to the frame it
        /// was opened in.
        /// </summary>
        public override void ResizeSubviewsWithOldSize(CGSize oldSize)
        {
            base.ResizeSubviewsWithOldSize(oldSize);
            if (CanDrawGraphics)
            {
                foreach (var item in currDrawItems)
                {
                    if (item.CanDragMove)
                    {
                        ScreenshotImageDrawItemLocalization.Resize(item, Frame.Size);
                    }
                }
                // For example, a field at (100, 50) opened in a 400×300 frame, after a resize to
                // 800×600, gets scale 2 and moves to (200, 100); the frame is then recorded as the
                // new reference.
                if (isShowInputText)
                {
                    var rec = _textInput.Frame;
                    getScale(_textInput.SuperviewFrame.Size, out float scaleX, out float scaleY);
                    _textInput.SetFrameOrigin(new CGPoint(rec.X * scaleX, rec.Y * scaleY));
                    _textInput.SuperviewFrame = Frame;
                }
                NeedsDisplay = true;
            }
        }

        /// <summary>
        /// True only while the text field exists and is attached to this view.
        /// </summary>
        bool isShowInputText => _textInput != null && _textInput.Superview != null;

        /// <summary>
        /// Both position and size are scaled, and the result passes through ToInt before the oval
        /// is stroked with the item's pen width.
        /// </summary>
        void drawRound(ScreenshotImageDrawItem item)
        {
            NSColor color = item.Color;
            int _LineWidth = (int)item.PenLineWidth;
            CGRect rect = item.Bounds;

            getScale(item, out float scaleX, out float scaleY);
            rect = new CGRect(rect.X * scaleX, rect.Y * scaleY, rect.Width * scaleX, rect.Height * scaleY).ToInt();
            var path = new NSBezierPath();
            color.Set();
            path.AppendPathWithOvalInRect(rect);
            path.LineWidth = _LineWidth;
            path.Stroke();
            path.Dispose();
        }

        void drawsRect(CGRect rect, float lineWidth, NSColor lineColor, NSColor fillColor = null, bool isRect = false)
        {
            NSBezierPath bezierPath = new NSBezierPath()
            {
                LineWidth = lineWidth
            };
            if (isRect)
            {
                bezierPath.AppendPathWithRect(rect);
            }
            else
            {
                bezierPath.AppendPathWithOvalInRect(rect);
            }
            if (fillColor != null)
            {
                fillColor.Set();
                bezierPath.Fill();
            }
            if (!Common.IsLessMacOS10x08())
            {
                lineColor.GetRgb(out var red, out var green, out var blue);
                NSColor.FromDeviceRgba(red, green, blue, 0.6f).Set();
            }
            else
            {
                lineColor.Set();
            }
            bezierPath.Stroke();
            bezierPath.Dispose();
        }

        /// <summary>
        /// Same scaling as drawRound, without the ToInt step; round caps and joins soften the
        /// corners.
        /// </summary>
        void drawRect(ScreenshotImageDrawItem item)
        {
            CGRect rect = item.Bounds;
            NSColor color = item.Color;
            int _LineWidth = (int)item.PenLineWidth;

            getScale(item, out float scaleX, out float scaleY);
            rect = new CGRect(rect.X * scaleX, rect.Y * scaleY, rect.Width * scaleX, rect.Height * scaleY);
            color.Set();
            var path = new NSBezierPath()
            {
                LineCapStyle = NSLineCapStyle.Round,
                LineJoinStyle = NSLineJoinStyle.Round
            };
            path.AppendPathWithRect(rect);
            path.LineWidth = _LineWidth;
            path.Stroke();
            path.Dispose();
        }

        /// <summary>
        /// Uses the size the item was recorded at as the reference.
        /// </summary>
        void getScale(ScreenshotImageDrawItem item, out float x, out float y)
        {
            getScale(item.ScaleSize, out x, out y);
        }

        /// <summary>
        /// Ratio of the current frame to a reference size; for example a 800-wide frame and a
        /// 400-wide reference give x = 2, so X 50 is drawn at 100.
        /// </summary>
        void getScale(CGSize size, out float x, out float y)
        {
            x = (float)(Frame.Width / size.Width);
            y = (float)(Frame.Height / size.Height);
        }

        /// <summary>
        /// Builds a filled arrow outline from start to end after scaling both points; the head
        /// grows with the arrow length up to a cap.
        /// </summary>
        void drawArrow(ScreenshotImageDrawItem item)
        {
            try
            {
                CGPoint _beginP = item.StartPoint;
                CGPoint _endP = item.EndPoint;
                NSColor colo = item.Color;
                int _LineWidth = (int)item.PenLineWidth;

                colo.Set();

                getScale(item, out float scaleX, out float scaleY);

                _beginP = new CGPoint(_beginP.X * scaleX, _beginP.Y * scaleY);
                _endP = new CGPoint(_endP.X * scaleX, _endP.Y * scaleY);

                // Length of the scaled shaft; for example a start of (0,0) and an end of (60,80)
                // give len 100.
                var offsetX = (float)(_endP.X - _beginP.X);
                var offsetY = (float)(_endP.Y - _beginP.Y);
                var len = Math.Sqrt(Math.Pow(offsetX, 2) + Math.Pow(offsetY, 2));
                // A zero-length arrow draws nothing and disposes its old path.
                if (len == 0)
                {
                    if (item.DrawPath != null)
                    {
                        item.DrawPath.Dispose();
                    }
                    return;
                }
                var path = new NSBezierPath();

                path.LineCapStyle = NSLineCapStyle.Round;
                // Below 5 points only a plain line is drawn; from 5 to 10 a fixed small head is
                // used.
                if (len >= 5)
                {
                    int H = 24, L = 16, D = 20, W = 7;
                    if (len <= 10)
                    {
                        H = 4; L = 3; D = 4; W = 1;
                    }
                    else
                    {
                        // Head size grows one point per 20 of length: len 100 gives H = 6 + 5 =
                        // 11, L = 7, D = 9, W = 3; len 400 gives H 26, which is capped to 24, 16,
                        // 20, 7.
                        H = 6;
                        int hr = (int)(len / 20);
                        H += hr;
                        L = (int)(H * 0.6666666666667f);
                        D = (int)(H * 0.8333333333333f);
                        W = (int)(L * 0.4375f);
                        if (H >= 24)
                        {
                            H = 24; L = 16; D = 20; W = 7;
                        }
                    }

                    // x3 is the distance from the start back from the tip where the outer barbs
                    // sit.
                    double x3 = len - H;

                    double θ = System.Math.Atan2(offsetY, offsetX);

                    // β is the angle whose tangent is L/x3, so points at radius x3 and angle θ ± β
                    // lie on either side of the shaft; the second pass uses D and W for the
                    // narrower inner points where the head meets the shaft.
                    double β = System.Math.Atan2(L, x3);

                    var left_1 = new CGPoint((nfloat)(_beginP.X + x3 * System.Math.Cos(θ - β)), (float)(_beginP.Y + x3 * System.Math.Sin(θ - β)));
                    var right_1 = new CGPoint((nfloat)(_beginP.X + x3 * System.Math.Cos(θ + β)), (float)(_beginP.Y + x3 * System.Math.Sin(θ + β)));

                    x3 = len - D;

                    β = System.Math.Atan2(W, x3);

                    var left_2 = new CGPoint((nfloat)(_beginP.X + x3 * System.Math.Cos(θ - β)), (float)(_beginP.Y + x3 * System.Math.Sin(θ - β)));
                    var right_2 = new CGPoint((nfloat)(_beginP.X + x3 * System.Math.Cos(θ + β)), (float)(_beginP.Y + x3 * System.Math.Sin(θ + β)));

                    // The outline runs start, inner right, outer right, tip, outer left, inner
                    // left, back to start, giving a closed shape that Fill turns into a solid
                    // arrow.
                    path.MoveTo(_beginP);
                    path.LineTo(right_2);

                    path.LineTo(right_1);
                    path.LineTo(_endP);
                    path.LineTo(left_1);
                    path.LineTo(left_2);
                    path.LineTo(_beginP);
                }
                else
                {
                    path.MoveTo(_beginP);
                    path.LineTo(_endP);
                }
                // The path is both stroked and filled, and kept on the item in place of the old
                // one.
                path.LineWidth = _LineWidth;
                path.Stroke();
                path.Fill();
                if (item.DrawPath != null)
                {
                    item.DrawPath.Dispose();
                }
                item.DrawPath = path;
            }
            catch (Exception ex)
            {
                Log.Warning(ex, nameof(drawArrow));
            }
        }

        #region Button

        /// <summary>
        /// Disposes and removes all items and hides the text field; the history list is left as it
        /// is, so later ReDo entries find no matching item.
        /// </summary>
        public void ClearDraw()
        {
            if (_drawItems != null)
            {
                _drawItems.ForEach(aitem => aitem.Dispose());
                _drawItems.Clear();
            }
            _currDrawItem = null;
            hideInputText();
            NeedsDisplay = true;
        }

        /// <summary>
        /// Undoes one step: an open text field is only closed; otherwise the last history entry
        /// either removes the item it created or copies its saved snapshot back into the item and
        /// rescales it to the frame.
        /// </summary>
        public void ReDo()
        {
            if (isShowInputText)
            {
                hideInputText();
                return;
            }
            if (currHistorys.Count > 0)
            {
                var findHistory = currHistorys.Last();
                if (findHistory != null)
                {
                    if (findHistory.Type == DrawItemHistoryType.Create)
                    {
                        currDrawItems.RemoveAll(aa => aa.Identify.Compare(findHistory.Identify));
                    }
                    else
                    {
                        var findItem = currDrawItems.Find(aa => aa.Identify.Compare(findHistory.Identify));
                        if (findItem != null)
                        {
                            findItem.Copy(findHistory.Object);
                            findItem.Resize(Frame.Size);
                        }
                    }
                    // Every entry that shares the last entry's Pid is removed together, and the
                    // popped entry is disposed.
                    currHistorys.RemoveAll(aa => aa.Pid == findHistory.Pid);
                    findHistory.Dispose();
                    NeedsDisplay = true;
                }
            }
        }

        /// <summary>
        /// Returns null when drawing was never enabled or the base copy is invalid; exceptions are
        /// logged, and the result is null or whatever image had been created.
        /// </summary>
        public NSImage SaveImage()
        {
            NSImage tmpImg = null;
            try
            {
                NSImage currImg = null;
                if (_imgScreenshot == null || !_imgScreenshot.IsValid)
                {
                    return currImg;
                }
                // Pending text is committed first so it appears in the saved image; this also
                // closes the field.
                if (DrawGraphicsType == ScreenshotImageDrawItemTypeEnum.Text && isShowInputText)
                {
                    if (_textInput.StringValue.Length > 0)
                    {
                        createDrawTextItem();
                    }
                }
                // The base copy is stretched to the full Bounds size and every item is drawn over
                // it without the selection overlay.
                var original_rect = Bounds;
                currImg = new NSImage(original_rect.Size);
                if (!currImg.Size.IsEmpty)
                {
                    currImg.LockFocus();
                    _imgScreenshot.DrawInRect(new CGRect(CGPoint.Empty, original_rect.Size), new CGRect(CGPoint.Empty, _imgScreenshot.Size), NSCompositingOperation.SourceOver, 1.0f);
                    if (currDrawItems.Count > 0)
                    {
                        foreach (var item in currDrawItems)
                        {
                            drawItem(item, true);
                        }
                    }
                    currImg.UnlockFocus();
                }
                // The full render is cropped to the visible rect; for example bounds 1000×800 with
                // visible rect (0, 200, 500, 400) give a 500×400 image.
                var visibleRect = VisibleRect();
                tmpImg = new NSImage(visibleRect.Size);
                tmpImg.LockFocus();
                currImg.DrawInRect(new CGRect(CGPoint.Empty, visibleRect.Size), visibleRect
                    , NSCompositingOperation.SourceOver, 1f);
                tmpImg.UnlockFocus();
                currImg.Dispose();
            }
            catch (Exception ex)
            {
                Log.Warning(ex.ToString(), "SaveImage");
            }
            return tmpImg;
        }

        #region TouchesEvent

        /// <summary>
        /// While two fingers rest and a gesture is active, the reference finger's travel is
        /// converted to points and reported as a pointer move from the start location.
        /// </summary>
        public override void TouchesMovedWithEvent(NSEvent theEvent)
        {
            try
            {
                var touches = theEvent.TouchesMatchingPhase(NSTouchPhase.Touching, this);

                if (touches.Count == 2 && _initialTouches[0] != null)
                {
                    var touchPair = touches.ToArray<NSTouch>();
                    _currentTouches[0] = null;
                    _currentTouches[1] = null;
                    var touch = touchPair[0];
                    // Each of the two touches is placed in slot 0 if its Identity matches the
                    // initial reference finger, otherwise in slot 1.
                    if (touch.Identity.Equals(_initialTouches[0].Identity))
                    {
                        _currentTouches[0] = touch;
                    }
                    else
                    {
                        _currentTouches[1] = touch;
                    }
                    touch = touchPair[1];
                    if (touch.Identity.Equals(_initialTouches[0].Identity))
                    {
                        _currentTouches[0] = touch;
                    }
                    else
                    {
                        _currentTouches[1] = touch;
                    }

                    var offset = CGPoint.Empty;
                    // Normalized travel times device size gives points on the trackpad: moving
                    // from 0.40 to 0.50 on a 100-point-wide pad gives an X offset of 10.
                    offset.X = (_currentTouches[0].NormalizedPosition.X - _initialTouches[0].NormalizedPosition.X) * _currentTouches[0].DeviceSize.Width;
                    offset.Y = (_currentTouches[0].NormalizedPosition.Y - _initialTouches[0].NormalizedPosition.Y) * _currentTouches[0].DeviceSize.Height;

                    var newPoint = _initialPoint;
                    newPoint.X += offset.X;
                    newPoint.Y += offset.Y;
                    onMouseEvent(newPoint, MouseEventTypeEnum.MouseMove);
                }

            }
            catch (Exception ex)
            {
                Log.Warning(ex, "TouchesMovedWithEvent");
            }
        }

        /// <summary>
        /// Uses the first ended touch to compute the release point, sends MouseUp, then clears the
        /// initial touches so later moves are ignored until two fingers touch again.
        /// </summary>
        public override void TouchesEndedWithEvent(NSEvent theEvent)
        {
            try
            {
                var endedTouches = theEvent.TouchesMatchingPhase(NSTouchPhase.Ended, this).ToArray<NSTouch>();
                var touch = endedTouches[0];

                var offset = CGPoint.Empty;

                // Skips the release when no two-finger touch is in progress.
                if (_initialTouches.Length == 0 || _initialTouches[0] == null)
                {
                    return;
                }
                offset.X = (touch.NormalizedPosition.X - _initialTouches[0].NormalizedPosition.X) * touch.DeviceSize.Width;
                offset.Y = (touch.NormalizedPosition.Y - _initialTouches[0].NormalizedPosition.Y) * touch.DeviceSize.Height;

                var newPoint = _initialPoint;
                newPoint.X += offset.X;
                newPoint.Y += offset.Y;
                onMouseEvent(newPoint, MouseEventTypeEnum.MouseUp);
                _initialTouches[0] = null;
                _initialTouches[1] = null;
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "TouchesEndedWithEvent");
            }
        }

        #endregion

        #region override

        /// <summary>
        /// Phased trackpad scrolls move a synthetic pointer by the scroll deltas and report down,
        /// move and up. Momentum and legacy wheel events are reported as scroll moves; legacy wheel
        /// clicks are also counted for timerFired to replay.
        /// </summary>
        public override void ScrollWheel(NSEvent theEvent)
        {
            float deltaX = (float)theEvent.ScrollingDeltaX;
            float deltaY = (float)theEvent.ScrollingDeltaY;

            NSEventPhase phase = theEvent.Phase;
            NSEventPhase momentum = theEvent.MomentumPhase;

            //Scroll started
            CGPoint globalLocation = phase == NSEventPhase.Began
                ? theEvent.LocationInWindow
                : _scrollWheelPoint;

            // Only non-momentum phased events update _scrollWheelPoint; Began starts from the
            // cursor, later phases continue from the stored point.
            if (phase != NSEventPhase.None && momentum == NSEventPhase.None)
            {
                // Y is subtracted because positive ScrollingDeltaY moves the synthetic point
                // downward in window coordinates, where Y grows upward.
                globalLocation.X += deltaX;
                globalLocation.Y -= deltaY;

                _scrollWheelPoint = globalLocation;

                switch (phase)
                {
                    //Start
                    case NSEventPhase.Began:
                        onMouseEvent(globalLocation, MouseEventTypeEnum.MouseDown, isScrollwell: true, scrollX: deltaX, scrollY: deltaY);
                        break;
                    //Move
                    case NSEventPhase.Changed:
                        onMouseEvent(globalLocation, MouseEventTypeEnum.MouseMove, isScrollwell: true, scrollX: deltaX, scrollY: deltaY);
                        break;
                    //End
                    case NSEventPhase.Ended:
                        onMouseEvent(globalLocation, MouseEventTypeEnum.MouseUp, isScrollwell: true, scrollX: deltaX, scrollY: deltaY);
                        break;
                    default:
                        break;
                }
            }
            else
            {
                // Momentum events and legacy wheel clicks land here and are reported as moves at
                // the stored point without changing it.
                onMouseEvent(globalLocation, MouseEventTypeEnum.MouseMove, isScrollwell: true, scrollX: deltaX, scrollY: deltaY);
            }

            // A legacy wheel click has neither phase nor momentum; it sets the direction from the
            // first non-zero delta, Y before X, and moves the replay origin to the cursor.
            if (phase == NSEventPhase.None && momentum == NSEventPhase.None)
            {
                if (deltaY < 0)
                {
                    this._rotation = ScreenRotationEnum.PortraitInverted; //Down
                }
                else if (deltaY > 0)
                {
                    this._rotation = ScreenRotationEnum.Portrait;//Up
                }
                else if (deltaX < 0)
                {
                    this._rotation = ScreenRotationEnum.LandscapeInverted;//Left
                }
                else if (deltaX > 0)
                {
                    this._rotation = ScreenRotationEnum.Landscape;//Right
                }
                ++this._scrollCount;
                _scrollWheelPoint = theEvent.LocationInWindow;

                Log.Debug("{0} scrollingDeltaX={1} scrollingDeltaY={2}", theEvent.ToString(), deltaX, deltaY);
            }
        }

        /// <summary>
        /// Fires once per press: it invalidates itself, ignores a press already consumed, reports
        /// LongClick with the held time, and clears the start point so the release is not treated
        /// as a gesture.
        /// </summary>
        [Export("mousePress")]
        void onMousePress()
        {
            _tmrMousePress?.Invalidate();
            _tmrMousePress = null;
            if (_lastLocation.IsEmpty)
            {
                return;
            }
            double timer = (DateTime.UtcNow - _dtStart).TotalMilliseconds;
            onMousePressEvent(GestureTypeEnum.LongClick, _lastLocation, _lastLocation, (int)timer);
            _lastLocation = CGPoint.Empty;
        }

        /// <summary>
        /// Wraps the gesture into GestureEventArgs; clicks pass duration 0.
        /// </summary>
        void onMousePressEvent(GestureTypeEnum gestureType, CGPoint locationPoint, CGPoint endPoint, int duration = 0)
        {
            MousePressEvent?.Invoke(this, new GestureEventArgs()
            {
                GestureType = gestureType,
                StartPoint = locationPoint,
                EndPoint = endPoint,
                Duration = duration
            });
        }

        /// <summary>
        /// Classifies a left release against the press point, both in view coordinates: small
        /// travel is a click, otherwise the axis with the larger travel picks the swipe direction.
        /// </summary>
        void onMouseUpGestures(CGPoint ptMouse, CGPoint currLocation)
        {

            double timer = (DateTime.UtcNow - _dtStart).TotalMilliseconds;
            var conPos = ConvertPointFromView(_lastLocation, null);
            var offsetX = (int)(ptMouse.X - conPos.X);
            var offsetY = (int)(ptMouse.Y - conPos.Y);
            var distanceX = (int)Math.Abs(ptMouse.X - conPos.X);
            var distanceY = (int)Math.Abs(ptMouse.Y - conPos.Y);

            // For example, a press at (100,100) and a release at (110,115) is within 20 on both
            // axes and gives Click.
            if (distanceX <= _minDistance && distanceY <= _minDistance)
            {
                onMousePressEvent(GestureTypeEnum.Click, _lastLocation, _lastLocation);
                return;
            }
            // A release at (160,110) from (100,100) has X travel 60 against 10, so the positive X
            // offset gives RightScroll; a tie goes to the vertical branch.
            if (distanceX > distanceY)
            {
                if (offsetX < 0)
                {
                    onMousePressEvent(GestureTypeEnum.LeftScroll, _lastLocation, currLocation, (int)timer);
                }
                else
                {
                    onMousePressEvent(GestureTypeEnum.RightScroll, _lastLocation, currLocation, (int)timer);
                }
            }
            else
            {
                if (offsetY < 0)
                {
                    onMousePressEvent(GestureTypeEnum.DownScroll, _lastLocation, currLocation, (int)timer);
                }
                else
                {
                    onMousePressEvent(GestureTypeEnum.UpScroll, _lastLocation, currLocation, (int)timer);
                }
            }
        }

        #endregion

        #endregion

        #region Timer

        /// <summary>
        /// Guard that makes timerFired return at once if it is entered again while a replay is
        /// running.
        /// </summary>
        private bool _isFired;

        /// <summary>
        /// Turns the wheel clicks buffered since the last tick into one synthetic drag from the
        /// last cursor location, then clears the count so each click is replayed once.
        /// </summary>
        [Export("timerFired")]
        private void timerFired()
        {
            if (_isFired)
            {
                return;
            }

            var globalLocation = _scrollWheelPoint;
            var rotation = _rotation;
            var scrollCount = _scrollCount;
            // One step is 1% of the view size per buffered click.
            var scrollUnit_x = this.Bounds.Width * 0.01f;
            var scrollUnit_y = this.Bounds.Height * 0.01f;

            _isFired = true;
            this._scrollCount = 0;

            // Nothing is sent when no clicks arrived; otherwise the replay blocks the calling
            // thread with nine 10 ms spin waits, about 90 ms per tick.
            if (scrollCount > 0)
            {
                Log.Debug("Scroll Wheel -> scrollCount: {0}, origin: {1}, rotation: {2}",
                    scrollCount, globalLocation, rotation);

                var locationPoint = globalLocation;

                //Send mouse down
                onMouseEvent(locationPoint, MouseEventTypeEnum.MouseDown);

                //Scroll
                for (var i = 1; i < 10; i++)
                {
                    //Sleep
                    SpinWait.SpinUntil(() => false, 10);

                    // Example: view height 500 gives a 5-point unit; with 2 clicks in Portrait
                    // each step moves Y by −10, reaching −30, −60 and −90 at steps 3, 6 and 9.
                    switch (rotation)
                    {
                        case ScreenRotationEnum.Portrait:
                            locationPoint.Y -= scrollUnit_y * scrollCount;
                            break;
                        case ScreenRotationEnum.PortraitInverted:
                            locationPoint.Y += scrollUnit_y * scrollCount;
                            break;
                        case ScreenRotationEnum.Landscape:
                            locationPoint.X -= scrollUnit_x * scrollCount;
                            break;
                        case ScreenRotationEnum.LandscapeInverted:
                            locationPoint.X += scrollUnit_x * scrollCount;
                            break;
                    }

                    // Only every third step is sent, as moves at steps 3 and 6 and as the mouse up
                    // at step 9.
                    if (i%3 == 0)
                    {
                        //Send mouse move, mouse up at the end
                        onMouseEvent(locationPoint, i == 9 ? MouseEventTypeEnum.MouseUp : MouseEventTypeEnum.MouseMove);
                    }
                }
            }

            // Cleared at the end so the next tick can replay again.
            _isFired = false;
        }


        #endregion

        #endregion

        #endregion

        #endregion

        #endregion

        #region Old Version
        private void ReleaseDesignerOutlets()
        {
        }
        #endregion
    }
}
