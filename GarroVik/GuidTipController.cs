/*
 * Shows a single shared tip overlay inside whatever host view a caller passes, either as a
 * pill-shaped animated progress indicator, a text bubble, or an image card with title and
 * description. Callers go through the lazily created Shares instance. The public ShowTip overloads
 * record a millisecond id and a KeepShowing flag, then hand off to private showTip methods that
 * run on the main thread and compute frames. HideTip and RemoveTip detach the view and stop
 * timers. Resize recomputes the layout from the stored style, top offset and fill flag when the
 * host view changes size.
 */
using System;
using System.Timers;
using Foundation;
using AppKit;
using CoreGraphics;
using Serilog;

namespace GarroVik
{
    [Register("GuidTipController")]
    public class GuidTipController : NSViewController
    {
		/// <summary>
		/// Auto-close timer for the current tip; invalidated and cleared by setInvalidateTipTimer
		/// before each new show and on hide.
		/// </summary>
		NSTimer _tmrCloseTip = null;
		/// <summary>
		/// One-second countdown timer used only when a card tip shows its remaining seconds;
		/// hideTip sets it to null, which makes any pending tick return early.
		/// </summary>
		Timer _tmrDisplay = null;
		/// <summary>
		/// Top offset from the last text or progress show; zero means vertically centred, and
		/// Resize reuses it.
		/// </summary>
		float _showTop = 0;
		bool _fillSuperView = false;
		/// <summary>
		/// Id of the most recent show, taken from the current Unix time in milliseconds; hideTip
		/// compares it with the caller's pid.
		/// </summary>
		long _currPid = 0;
		/// <summary>
		/// Decides which layout Resize recomputes; Progress makes Resize do nothing.
		/// </summary>
		GuidTipStyleEnum _displayStyle = GuidTipStyleEnum.Progress;
        /// <summary>
        /// Seconds already counted by the countdown timer; reset to 0 each time a countdown starts.
        /// </summary>
        int _displayTimer = 0;
		#region Constructors

		// Called when created from unmanaged code
		public GuidTipController( IntPtr handle) : base(handle)
        {
			Initialize ();
        }
        
		// Called when created directly from a XIB file
		[Export("initWithCoder:")]
		public GuidTipController( NSCoder coder) : base(coder)
        {
			Initialize ();
        }

		// Call to load from the XIB/NIB file
		public GuidTipController() : base("GuidTip", NSBundle.MainBundle)
        {
			Initialize ();
        }

		// Shared initialization code
		void Initialize ()
        {
        }

		/// <summary>
		/// While true, both ShowTip overloads return -1 and show nothing; hideTip clears it.
		/// </summary>
		public bool KeepShowing { get; set; }

		#endregion

		//strongly typed view accessor
		public new GuidTip View
        {
			get
			{
				// Casts the base view, so the XIB root view must be a GuidTip.
				return (GuidTip)base.View;
			}
		}
		static GuidTipController _instance = null;
        static object _locker = new object();
		/// <summary>
		/// Creates the instance once under _locker so concurrent first calls share one controller;
		/// if the constructor throws, the exception is logged and null is returned, and the next
		/// call tries again.
		/// </summary>
		public static GuidTipController Shares
		{
			get
			{
				lock (_locker)
				{
					if (_instance == null)
					{
						try
						{
							_instance = new GuidTipController();
						}
						catch (Exception ex)
						{
							Log.Warning(ex, "AirSocket.Instance");
						}
					}
				}
				return _instance;
			}
		}

		public override void AwakeFromNib ()
        {
            // Outlets are wired only after the nib loads, so the image, close handler and
            // visual-effect setup happen here rather than in Initialize.
            base.AwakeFromNib();
            try
			{
                imgGuidTip.Image = ResourcesHelper.GetResourceGifImage("ime_editing.gif", isTemplate:true);
				btnClose.Activated += btnClose_Activated;

                View.Material = NSVisualEffectMaterial.Dark;
                View.BlendingMode = NSVisualEffectBlendingMode.WithinWindow;
                View.State = NSVisualEffectState.Active;
				View.WantsLayer = true;
				// Only tips shown with fillSuperView keep tracking their host: the view is
				// stretched to the superview size and the layout is recomputed.
				View.Resize += delegate(object sender, EventArgs e)
				{
					if (_fillSuperView)
					{
						View.Frame = new CGRect(CGPoint.Empty, View.Superview.Frame.Size);
						Resize();
					}
				};
            }
			catch (Exception ex)
			{
                Log.Warning(ex, "GuidTipController.AwakeFromNib");
			}
        }

		private void btnClose_Activated(object sender, EventArgs e)
		{
			HideTip("btnClose_Activated");
		}

        protected override void Dispose(bool disposing)
        {
			// The base dispose runs only while the shared instance is set, and clearing it lets
			// Shares build a new controller on next access.
			if (_instance != null)
			{
                _instance = null;
				base.Dispose(disposing);
			}
        }

		public string CloneIdentifier { get; set; }

        void setInvalidateTipTimer()
		{
			if (_tmrCloseTip != null)
			{
				_tmrCloseTip.Invalidate();
				_tmrCloseTip = null;
			}
		}

		/// <summary>
		/// Handles the text and progress forms: an empty tip shows the animated gif in a 90x32
		/// pill, any other text shows a bubble sized to the label.
		/// </summary>
		void showTip(string fromModule, NSView subView, 
                     string tip = "", int showTimer = 0, Action action = null, 
					 float showTop = 0, bool inModalPanel = false, bool actionAfterTimer = false)
		{
			// Calls from background threads are re-posted to the main thread with the same
			// arguments, because AppKit views must be changed there.
			if (!NSThread.IsMain)
			{
				BeginInvokeOnMainThread(() =>
				{
					showTip(fromModule, subView, tip, showTimer, action, showTop, inModalPanel, actionAfterTimer);
				});

				return;
			}
            setInvalidateTipTimer();
			_showTop = showTop;
            // The controller owns one view, so it is detached from any previous host before being
            // added to subView.
            View.RemoveFromSuperview();
            subView.AddSubview(View);
			lblGuidDescription.Hidden = true;
			// An empty tip selects progress mode; Tag 1 marks the image as the progress gif, and
			// card tips reset it to 0.
			bool isGif = tip.IsEmpty();
			imgGuidTip.Tag = isGif ? 1 : 0;
			imgGuidTip.Animates = isGif;
			imgGuidTip.SetFrameSize(new CGSize(40, 16));
			float height = 32f;
			// With no showTop the bubble is centred vertically, for example a 200-high host gives
			// (200 - 32) / 2 = 84.
			float top = showTop > 0 ? showTop : (float)(subView.Frame.Height - height) / 2;
            // A fixed top keeps the tip pinned to its bottom margin, while a centred tip gets
            // flexible margins on all four sides so it stays centred when the host resizes.
            if (showTop > 0)
			{
				View.AutoresizingMask = NSViewResizingMask.MaxYMargin | NSViewResizingMask.MaxXMargin | NSViewResizingMask.MinXMargin;
			}
			else {
                View.AutoresizingMask = NSViewResizingMask.MaxYMargin | NSViewResizingMask.MinYMargin | NSViewResizingMask.MinXMargin | NSViewResizingMask.MaxXMargin;
			}
			if (isGif)
			{
				_displayStyle = GuidTipStyleEnum.Progress;
				View.SetFrameSize(new CGSize(90, height));
                View.SetFrameOrigin(new CGPoint((subView.Frame.Width - View.Frame.Width) / 2, top).ToInt());
                imgGuidTip.Image = ResourcesHelper.GetResourceGifImage("ime_editing.gif", isTemplate: true);
				imgGuidTip.SetFrameOrigin(new CGPoint((View.Frame.Width - imgGuidTip.Frame.Width) / 2, (View.Frame.Height - imgGuidTip.Frame.Height) / 2).ToInt());
			}
			else {
               
                _displayStyle = GuidTipStyleEnum.Text;

                lblGuidTip.StringValue = tip;
				lblGuidTip.Alignment = NSTextAlignment.Center;
				lblGuidTip.SizeToFit();
				// View.Superview is subView at this point, so text wider than the host minus 40 is
				// wrapped.
				var maxWidth = (float)View.Superview.Frame.Width - 40;
				if (lblGuidTip.AttributedStringValue.Size.Width > maxWidth)
				{
					var size = lblGuidTip.TextBounds(maxWidth, 300, 10f);
					// The wrapped text height plus 24 points of padding becomes the bubble height,
					// for example 40 gives 64, and the top is recomputed with that height.
					height = (float)size.Height  + 8 + 16;
					top = showTop > 0 ? showTop : (float)(subView.Frame.Height - height) / 2;
					lblGuidTip.SetFrameSize(new CGSize(size.Width, size.Height).ToInt());
					lblGuidTip.Alignment = NSTextAlignment.Left;
				}
				var lblSize = lblGuidTip.Frame;
				// Ten points of padding on each side of the label, with the label width truncated
				// to a whole number first.
				nfloat width = (int)lblSize.Width + 20;
				nfloat left = 0;
                left = (subView.Frame.Width - width) / 2;
                View.Frame = new CGRect( left, top, width, height).ToInt();
				left = (width - lblSize.Width) / 2;
				top = (float)(height - lblSize.Height) / 2 + 1;//补偿效果，视觉上会向上偏移一些
                lblGuidTip.SetFrameOrigin(new CGPoint(left, top).ToInt());
			}
			// Short bubbles become a full pill (32 high gives radius 16); taller wrapped bubbles
			// use radius 6.
			View.Layer.CornerRadius = height > 32 ? 6 : height / 2;
            lblGuidTip.Hidden = isGif;
            imgGuidTip.Hidden = !isGif;
			
			if (showTimer > 0)
			{
				// The timer hides the tip after showTimer seconds; with actionAfterTimer the
				// action runs only after the hide.
				_tmrCloseTip = NSTimer.CreateScheduledTimer(showTimer, a =>
				{
                    HideTip("_tmrCloseTip");

					if (actionAfterTimer)
					{
						action?.Invoke();
					}
				});
                // Also registering the timer for the modal-panel run loop mode lets it fire while
                // a modal panel is running.
                NSRunLoop.Current.AddTimer(_tmrCloseTip, NSRunLoopMode.ModalPanel);
			}

			// Without actionAfterTimer the action runs straight after layout; off the main thread
			// that happens in the re-posted call, not the first one.
			if (!actionAfterTimer)
			{
				action?.Invoke();
			}
		}

		/// <summary>
		/// Returns the new tip id to pass to HideTip later, or -1 when a sticky tip is still
		/// showing.
		/// </summary>
		public long ShowTip(string fromModule, NSView subView, 
		                    string tip = "", int showTimer = 0, Action action = null, 
		                    float showTop = 0, bool inModalPanel = false, bool actionAfterTimer = false)
		{
			if (KeepShowing)
			{
				return -1;
			}
			_currPid = DateTimeHelper.CurrentUnixMilliseconds;
			_fillSuperView = false;
			// Only a text tip with no timer is sticky; progress and timed tips can be replaced by
			// the next ShowTip.
			KeepShowing = tip.IsNotEmpty() && showTimer == 0;
			showTip(fromModule, subView, tip, showTimer, action, showTop, inModalPanel, actionAfterTimer);
			return _currPid;
		}
		public void RelpaceGuidDescription(string description)
		{
			lblGuidDescription.StringValue = description;
		}

		/// <summary>
		/// Card form: the tip stays sticky only when showTimer is 0, and the returned id works the
		/// same way as in the text overload.
		/// </summary>
		public long ShowTip(NSView subView, GuidTextStyle title, GuidTextStyle descripton,
							string imageName, CGSize displaySize, CGSize imageSize,
							int cornerRadius = 6, int showTimer = 0, Action action = null, NSColor backgroundColor = null,
							GuidTipStyleEnum style = GuidTipStyleEnum.ImageTitleDescription, bool showDisplayTimer = false,
							bool fillSuperView = false, NSView belowView = null)
		{
			if (KeepShowing)
			{
				return -1;
			}
			_fillSuperView = false;
			_currPid = DateTimeHelper.CurrentUnixMilliseconds;
			KeepShowing = showTimer == 0;
			showTip(subView, title, descripton, imageName, displaySize, imageSize, cornerRadius,
					showTimer, action, backgroundColor, style, showDisplayTimer, fillSuperView, belowView);
            return _currPid;
		}
		/// <summary>
		/// Lays out a card holding an image, an optional title and an optional description,
		/// widening or wrapping the text to fit displaySize and the host frame, then centring the
		/// card in subView.
		/// </summary>
		void showTip(NSView subView, GuidTextStyle title, GuidTextStyle descripton,
		                     string imageName, CGSize displaySize, CGSize imageSize,
		                     int cornerRadius = 6, int showTimer = 0, Action action = null, NSColor backgroundColor = null,
		                     GuidTipStyleEnum displayStyle = GuidTipStyleEnum.ImageTitleDescription, bool showDisplayTimer = false,
		                     bool fillSuperView = false, NSView belowView = null)
		{
			if (!NSThread.IsMain)
			{
				BeginInvokeOnMainThread(() =>
				{
					showTip(subView, title, descripton,
							imageName, displaySize, imageSize, cornerRadius,
					        showTimer, action, backgroundColor, displayStyle, showDisplayTimer, fillSuperView, belowView);
				});

				return;
			}
			CGRect frame = subView.Frame;
            setInvalidateTipTimer();
            if (View.Superview != null)
			{
				View.RemoveFromSuperview();
			}
			// With belowView the tip is inserted below that sibling in z-order instead of on top.
			if (belowView != null)
			{
				subView.AddSubview(View, NSWindowOrderingMode.Below, belowView);
			}
			else {
				subView.AddSubview(View);
			}
			_fillSuperView = fillSuperView;
			_displayStyle = displayStyle;
			if (fillSuperView)
			{
				// A filling tip takes the whole host size, gets no rounded corners, and is later
				// kept in sync by the Resize handler.
				displaySize = frame.Size;
			}

            lblGuidTip.Hidden = title.IsEmpty;
			nfloat titleHeight = 0;
			nfloat descriptionHeight = 0;
			if (!title.IsEmpty)
			{
				lblGuidTip.SetAttribute(6, title.Text??"", title.Color, NSTextAlignment.Center, ThemeFont.SystemFontOfSize(title.Size));
                lblGuidTip.SizeToFit();
                // The title widens the card, which is then clamped to the host. For example, a
                // 250-wide title on a 200 card gives 270; in a 260-wide host that becomes 240; the
                // title is still wider than that, so it is wrapped at 220.
                if (lblGuidTip.Frame.Width > displaySize.Width)
				{
					displaySize = new CGSize(lblGuidTip.Frame.Width + 20, displaySize.Height);
				}
                if (displaySize.Width > frame.Width)
				{
					displaySize.Width = frame.Width - 20; 
				}
				if (lblGuidTip.Frame.Width > displaySize.Width)
				{
					var width = (float)displaySize.Width - 20;
					var size = lblGuidTip.TextBounds(width, displaySize.Height);
					lblGuidTip.SetFrameSize(new CGSize(width, size.Height));
				}
				// Twenty points of spacing are added to each visible text block's height when
				// stacking.
				titleHeight = lblGuidTip.Frame.Height + 20;
			}
            lblGuidDescription.Hidden = descripton.IsEmpty;
			if (!descripton.IsEmpty)
			{
				lblGuidDescription.SetAttribute(6, descripton.Text, descripton.Color, descripton.TextAlignment, ThemeFont.SystemFontOfSize(descripton.Size));
				lblGuidDescription.SizeToFit();
				if (lblGuidDescription.Frame.Width > displaySize.Width)
				{
					var width = (float)displaySize.Width - 10;
					var size = lblGuidDescription.TextBounds(width, displaySize.Height);
					lblGuidDescription.SetFrameSize(new CGSize(width, size.Height));
				}
				descriptionHeight = lblGuidDescription.Frame.Height + 20;
			}

			imgGuidTip.Tag = 0;
			// Any name containing ".gif" is loaded with the animated-gif loader and animates;
			// others load as static images.
			imgGuidTip.Animates = imageName.Contains(".gif");
			imgGuidTip.Image = imageName.Contains(".gif") ? imageName.LocalGifImage() : imageName.LocalImage();

			imgGuidTip.SetFrameSize(imageSize);
			imgGuidTip.Hidden = false;
			View.Layer.CornerRadius = fillSuperView ? 0 : cornerRadius;
            var conentHeight = titleHeight + imageSize.Height + descriptionHeight;
			// If the content plus 20 points overflows, the card grows taller and keeps its aspect
			// ratio. For example, a 200x100 card with 150 of content becomes 170 high and 340
			// wide, with the width clamped to the host width minus 20.
			if (conentHeight + 20 > displaySize.Height)
			{
                var ratio = displaySize.Width / displaySize.Height;
				var height = conentHeight + 20;
				var width = height * ratio;
				if (width > frame.Width)
				{
					width = frame.Width - 20;
				}
				displaySize = new CGSize(width, height);
			}
			// The card is centred in the host frame, then top is reused as the start offset of the
			// content inside the card.
			var left = (frame.Width - displaySize.Width) / 2;
			var top = (frame.Height - displaySize.Height) / 2;
            View.Frame = new CGRect(left, top, displaySize.Width, displaySize.Height).ToInt();
			top = (displaySize.Height - conentHeight) / 2;
			// The description is re-wrapped to the final card width minus 20, so its height and
			// the stacking start are recomputed before it is placed first.
			if (!descripton.IsEmpty)
			{
				CGRect descripitonFrame = lblGuidDescription.Frame;
				var width = (float)displaySize.Width - 20;
				var size = lblGuidDescription.TextBounds(width, displaySize.Height);
                lblGuidDescription.SetFrameSize(new CGSize(width, size.Height));
				descripitonFrame = lblGuidDescription.Frame;
				descriptionHeight = descripitonFrame.Height + 20;
				top = descriptionHeight + titleHeight + imageSize.Height;
				top = (displaySize.Height - top) / 2;
				left = (displaySize.Width - descripitonFrame.Width) / 2;
                lblGuidDescription.SetFrameOrigin(new CGPoint(left, top).ToInt());
				top += descriptionHeight;
			}
            // The style is a flag set, so these checks test bits; when ImageTitleDescription
            // matches, the TitleImageDescription branch is not tried.
            if ((displayStyle & GuidTipStyleEnum.ImageTitleDescription) == GuidTipStyleEnum.ImageTitleDescription)
			{
				if (!title.IsEmpty)
				{
					left = (displaySize.Width - lblGuidTip.Frame.Width) / 2;
					lblGuidTip.SetFrameOrigin(new CGPoint(left, top).ToInt());
					top += titleHeight;
				}
				left = (displaySize.Width - imageSize.Width) / 2;
				imgGuidTip.SetFrameOrigin(new CGPoint(left, top).ToInt());
			}
            else if ((displayStyle & GuidTipStyleEnum.TitleImageDescription) == GuidTipStyleEnum.TitleImageDescription)
			{
				//先描述后图片
				left = (displaySize.Width - imageSize.Width) / 2;
				imgGuidTip.SetFrameOrigin(new CGPoint(left, top).ToInt());
				// The image comes first here, then 20 points of spacing before the title.
				top = top + imageSize.Height + 20;
				if (!title.IsEmpty)
				{
					left = (displaySize.Width - lblGuidTip.Frame.Width) / 2;
					lblGuidTip.SetFrameOrigin(new CGPoint(left, top).ToInt());
				}
			}
			// The close button is added to the card only for the Close flag, 10 points in from the
			// card's maximum x and y corner, and removed otherwise.
			if ((displayStyle & GuidTipStyleEnum.Close) == GuidTipStyleEnum.Close)
			{
				btnClose.Image = "tabitem_close_down.tiff".LocalImage();
                View.AddSubview(btnClose);
				var size = View.Frame;
				btnClose.SetFrameOrigin(new CGPoint(size.Width - btnClose.Frame.Width - 10, size.Height - btnClose.Frame.Height - 10));
			}
			else {
				
				btnClose.RemoveFromSuperview();
			}
			if (showTimer > 0)
			{
				if (showDisplayTimer)
				{
					_displayTimer = 0;
					// AutoReset is off and the timer is restarted only after each redraw, so ticks
					// never overlap.
					_tmrDisplay = new Timer() { Interval = 1000, AutoReset = false };
					_tmrDisplay.Elapsed += (sender, e) =>
					{
                        if (_tmrDisplay == null)
                        {
                            return;
                        }
						_displayTimer++;
						// Each tick redraws the card with the remaining seconds on a new line
						// under the description. For showTimer 5 that shows 4, 3, 2, 1, 0, then
						// runs the action on the main thread. The copied style keeps only color,
						// text and size.
						GuidTextStyle ds = new GuidTextStyle()
						{
							Color = descripton.Color,
							Text = descripton.Text + "\n" + (showTimer - _displayTimer).ToString(),
							Size = descripton.Size
						};
						// The redraw passes showTimer 0 so it starts no new timer; fillSuperView
						// and belowView are not passed, so they take their defaults.
						showTip(subView, title, ds, imageName, displaySize, imageSize, cornerRadius,
						        showTimer: 0, backgroundColor: backgroundColor, displayStyle: displayStyle);

						if (_displayTimer < showTimer)
						{
							_tmrDisplay?.Start();
						}
						else {
							BeginInvokeOnMainThread(() => action?.Invoke());
						}
					};
					_tmrDisplay?.Start();
				}
				else
				{
					// Without a visible countdown, an NSTimer hides the tip and then runs the
					// action, and it is scheduled only in the current run loop's default mode.
					_tmrCloseTip = NSTimer.CreateScheduledTimer(showTimer, a =>
					{
                        HideTip("_tmrCloseTip");
						action?.Invoke();
					});
				}
			}
		}

		public void Resize()
        {
			// Progress pills have a fixed size, and a tip with no host has nothing to fit, so both
			// return unchanged.
			if (_displayStyle == GuidTipStyleEnum.Progress)
			{
				return;
			}
            var superView = View.Superview;
			if (superView == null)
			{
				return;
			}
			// Repeats the text sizing from showTip against the current host and the stored top
			// offset.
			if (_displayStyle == GuidTipStyleEnum.Text)
			{
				var height = 32f;
                var top = _showTop > 0 ? _showTop : (float)(superView.Frame.Height - View.Frame.Height) / 2;
				lblGuidTip.Alignment = NSTextAlignment.Center;
				lblGuidTip.SizeToFit();
				var maxWidth = (float)View.Superview.Frame.Width - 40;
				var size = lblGuidTip.AttributedStringValue.Size;
				if (size.Width > maxWidth)
				{
					var sizeToFit = lblGuidTip.TextBounds(maxWidth, 300, 10f);
					height = (float)sizeToFit.Height  + 8 + 16;
                    top = _showTop > 0 ? _showTop : (float)(superView.Frame.Height - height) / 2;
					lblGuidTip.SetFrameSize(new CGSize(sizeToFit.Width, sizeToFit.Height).ToInt());
					lblGuidTip.Alignment = NSTextAlignment.Left;
				}
				var lblSize = lblGuidTip.Frame;
				nfloat width = (int)lblSize.Width + 20;
				nfloat left = 0;
				left = (superView.Frame.Width - width) / 2;
                View.Frame = new CGRect(left, top, width, height).ToInt();
				left = (width - lblSize.Width) / 2;
                top = (float)(height - lblSize.Height) / 2 + 1;//补偿效果，视觉上会向上偏移一些
				lblGuidTip.SetFrameOrigin(new CGPoint(left, top).ToInt());
				View.Layer.CornerRadius = height > 32 ? 6 : height / 2;
			}
            else {

                // Card relayout starts from the host size for filling tips and from the current
                // frame otherwise, and uses 8-point text spacing instead of the 20 used by
                // showTip.
                var displaySize = _fillSuperView ? superView.Frame.Size : View.Frame.Size;
				nfloat titleHeight = 0;
				nfloat descriptionHeight = 0;
				CGRect frame = superView.Frame;

				if (lblGuidTip.StringValue.IsNotEmpty())
				{
					lblGuidTip.SizeToFit();
					if (lblGuidTip.Frame.Width > displaySize.Width)
					{
						displaySize = new CGSize(lblGuidTip.Frame.Width + 20, displaySize.Height);
					}
					if (displaySize.Width > frame.Width)
					{
						displaySize.Width = frame.Width - 20;
					}
					if (lblGuidTip.Frame.Width > displaySize.Width)
					{
						var width = (float)displaySize.Width - 20;
						var size = lblGuidTip.TextBounds(width, displaySize.Height);
						lblGuidTip.SetFrameSize(new CGSize(width, size.Height));
					}
					titleHeight = lblGuidTip.Frame.Height + 8;
				}
				if (lblGuidDescription.StringValue.IsNotEmpty())
				{
					lblGuidDescription.SizeToFit();
					if (lblGuidDescription.Frame.Width > displaySize.Width)
					{
						var width = (float)displaySize.Width - 20;
						var size = lblGuidDescription.TextBounds(width, displaySize.Height);
						lblGuidDescription.SetFrameSize(new CGSize(width, size.Height));
					}
					descriptionHeight = lblGuidDescription.Frame.Height + 8;
				}
				var left = (frame.Width - displaySize.Width) / 2;
				var top = (frame.Height - displaySize.Height) / 2;
				var iconSize = imgGuidTip.Frame.Size;
                View.Frame = new CGRect(left, top, displaySize.Width, displaySize.Height).ToInt();
				var conentHeight = titleHeight + iconSize.Height + descriptionHeight;
				// The taller size is applied after View.Frame was set, so it only shifts where the
				// children start.
				if (conentHeight > displaySize.Height)
				{
					displaySize = new CGSize(displaySize.Width, conentHeight + 40);
				}
				top = (displaySize.Height - conentHeight) / 2;
				if ((_displayStyle & GuidTipStyleEnum.ImageTitleDescription) == GuidTipStyleEnum.ImageTitleDescription)
				{
					if (descriptionHeight > 0)
					{
						left = (displaySize.Width - lblGuidDescription.Frame.Width) / 2;
						lblGuidDescription.SetFrameOrigin(new CGPoint(left, top).ToInt());
						top += descriptionHeight;
					}
					if (titleHeight > 0)
					{
						left = (displaySize.Width - lblGuidTip.Frame.Width) / 2;
						lblGuidTip.SetFrameOrigin(new CGPoint(left, top).ToInt());
						top += titleHeight;
					}
					left = (displaySize.Width - iconSize.Width) / 2;
					imgGuidTip.SetFrameOrigin(new CGPoint(left, top).ToInt());
				}
				else if ((_displayStyle & GuidTipStyleEnum.TitleImageDescription) == GuidTipStyleEnum.TitleImageDescription)
				{
					if (descriptionHeight > 0)
					{
						left = (displaySize.Width - lblGuidDescription.Frame.Width) / 2;
						lblGuidDescription.SetFrameOrigin(new CGPoint(left, top).ToInt());
						top += descriptionHeight;
					}
					left = (displaySize.Width - iconSize.Width) / 2;
					imgGuidTip.SetFrameOrigin(new CGPoint(left, top).ToInt());
					//先描述后图片
					top = top + iconSize.Height + 8;
					if (titleHeight > 0)
					{
						left = (displaySize.Width - lblGuidTip.Frame.Width) / 2;
						lblGuidTip.SetFrameOrigin(new CGPoint(left, top).ToInt());
					}
				}
			}
		}
		/// <summary>
		/// Returns the current tip id only when pid is -1, and 0 otherwise.
		/// </summary>
		public long HideTip(string fromModule, Action action = null, long pid = 0)
		{
			long tmp_pid = 0;
			if (pid == -1)
			{
				tmp_pid = _currPid;
			}
			hideTip(fromModule, action, pid);
			return tmp_pid;
		}
		void hideTip(string fromModule, Action action = null, long pid = 0)
		{
			if (!NSThread.IsMain)
            {
                BeginInvokeOnMainThread(() =>
                    {
                        HideTip(fromModule , action, pid);
                    });
                return;
            }
			// A pid of 0 always hides; otherwise the hide takes effect only when pid is not older
			// than the latest show, so a caller holding the id of an earlier tip does not remove a
			// newer one.
			if (pid == 0 || pid >= _currPid)
			{
				if (_tmrDisplay != null)
				{
					_tmrDisplay.Stop();
					_tmrDisplay = null;
				}
				KeepShowing = false;
				setInvalidateTipTimer();
				View.RemoveFromSuperview();
                // The action runs only when the tip was actually hidden.
                action?.Invoke();
			}
        }
        /// <summary>
        /// Detaches the view and stops the close timer without the pid check, and without clearing
        /// KeepShowing or stopping the countdown timer.
        /// </summary>
        public void RemoveTip()
		{
			if (!NSThread.IsMain)
			{
				BeginInvokeOnMainThread(RemoveTip);
				return;
			}
			setInvalidateTipTimer();
            View.RemoveFromSuperview();    
        }

		[Outlet]
		NSButton btnClose { get; set; }

		[Outlet]
		NSImageView imgGuidTip { get; set; }

		[Outlet]
		NSImageView imgGuidTipBg { get; set; }

		[Outlet]
		NSTextField lblGuidDescription { get; set; }

		[Outlet]
		NSTextField lblGuidTip { get; set; }

		/// <summary>
		/// Disposes each outlet and sets it to null, so later access sees null rather than a
		/// disposed object.
		/// </summary>
		void ReleaseDesignerOutlets()
		{
			if (imgGuidTip != null)
			{
				imgGuidTip.Dispose();
				imgGuidTip = null;
			}

			if (imgGuidTipBg != null)
			{
				imgGuidTipBg.Dispose();
				imgGuidTipBg = null;
			}

			if (lblGuidDescription != null)
			{
				lblGuidDescription.Dispose();
				lblGuidDescription = null;
			}

			if (lblGuidTip != null)
			{
				lblGuidTip.Dispose();
				lblGuidTip = null;
			}

			if (btnClose != null)
			{
				btnClose.Dispose();
				btnClose = null;
			}
		}
    }
}
