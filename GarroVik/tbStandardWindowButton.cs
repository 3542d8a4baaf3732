/*
 * Draws a custom window button for close, minimize, zoom or full screen. The constructor picks a
 * normal image, a hover image and an action selector for the style, plus one shared inactive
 * image. DrawRect chooses among these from Enabled, IsActivated and IsMouseEntered, and draws the
 * image centered at its natural size. On mouse entry it clears the hover flag on the title views
 * of every other tbNSWindow window. A tracking area rebuilt on each UpdateTrackingAreas delivers
 * the mouse events.
 */
using System;
using Foundation;
using AppKit;
using CoreGraphics;
using CoreAnimation;
using ObjCRuntime;

namespace GarroVik
{
	public class tbStandardWindowButton : NSButton
	{
		/// <summary>
		/// Fixed at construction and exposed read-only through ButtonStyle.
		/// </summary>
		private StandWindowButtonEnum _buttonStyle;
		private NSImage _mouseEnterImage;
		private NSImage _mouseLeaveImage;
		private NSImage _nonActivateImage;
		/// <summary>
		/// Starts false, so an enabled, unhovered button shows the inactive image until IsActivated
		/// is set.
		/// </summary>
		private bool _IsActivated = false;
		private bool _IsMouseEntered = false;
		private NSTrackingArea _trackingArea;

		public bool IsMouseEntered
		{
			// Both setters below request a redraw only when the value actually changes.
			get { return _IsMouseEntered; }
			set {
				if (_IsMouseEntered != value) {
					_IsMouseEntered = value;
					NeedsDisplay = true;
				}
			}
		}

		public StandWindowButtonEnum ButtonStyle
		{
			get { return _buttonStyle; }
		}

		public bool IsActivated
		{
			get
			{
				return _IsActivated;
			}
			set
			{
				if (_IsActivated != value)
				{
					_IsActivated = value;
					NeedsDisplay = true;
				}
			}
		}



		/// <summary>
		/// A style outside the four cases loads no hover or normal image and sets no action. An
		/// enabled, activated, unhovered button of that style then draws nothing.
		/// </summary>
		public tbStandardWindowButton(StandWindowButtonEnum buttonStyle)
		{
			this.FocusRingType = NSFocusRingType.None;
			_buttonStyle = buttonStyle;
			switch (_buttonStyle) {
			case StandWindowButtonEnum.Close:
				_mouseLeaveImage = NSImage.LocalImage ("close_button_nor.tiff");
				_mouseEnterImage = NSImage.LocalImage ("close_button_sel.tiff");
				// No Target is set, so AppKit sends this selector up the responder chain to
				// whichever responder handles it.
				this.Action = new Selector ("performClose:");
				break;
			case StandWindowButtonEnum.Minimize:
				_mouseLeaveImage = NSImage.LocalImage ("mini_button_nor.tiff");
				_mouseEnterImage = NSImage.LocalImage ("mini_button_sel.tiff");
				this.Action = new Selector ("performMiniaturize:");
				break;
			case StandWindowButtonEnum.Zoom:
				_mouseLeaveImage = NSImage.LocalImage ("zoom_button_nor.tiff");
				_mouseEnterImage = NSImage.LocalImage ("zoom_button_sel.tiff");
				this.Action = new Selector ("performZoom:");
				break;
			case StandWindowButtonEnum.FullScreen:
				_mouseLeaveImage = NSImage.LocalImage ("zoom_button_nor.tiff");
				// Full screen reuses the zoom button's normal image and has its own hover image.
				_mouseEnterImage = NSImage.LocalImage ("fullscreen_button.tiff");
				this.Action = new Selector ("toggleFullScreen:");
				break;
			}

			_nonActivateImage = NSImage.LocalImage ("button_nonactive.tiff");
		}

		/// <summary>
		/// Loads no images, so every image field is null and DrawRect draws nothing; ButtonStyle
		/// keeps the enum's default.
		/// </summary>
		public tbStandardWindowButton(IntPtr handle) : base(handle)
		{

		}

		public override void DrawRect (CGRect dirtyRect)
		{
			   using (new NSAutoreleasePool ()) {

					NSImage TheImage = null;

					// Disabled uses the inactive image. When enabled, hovering shows the hover
					// image whether or not the button is activated; otherwise an activated button
					// shows its normal image and an inactive one shows the inactive image.
					if (this.Enabled) {
						if (IsActivated) {
							if (IsMouseEntered) {
								TheImage = _mouseEnterImage;
							} else {
								TheImage = _mouseLeaveImage;
							}
						} else {
							if (IsMouseEntered) {
								TheImage = _mouseEnterImage;
							} else {
								TheImage = _nonActivateImage;
							}
						}
					} else {
						TheImage = _nonActivateImage;
					}
                   if (TheImage == null)
                       return;
                    var r = Bounds;
                    var si = TheImage.Size;

                    var fromRect = new CGRect(CGPoint.Empty, si);
                    // Centered at natural size without scaling: a 14x14 image in 20x20 bounds is
                    // drawn at (3,3).
                    var toRect = new CGRect((r.Width - si.Width) / 2, (r.Height - si.Height) / 2, si.Width, si.Height);

					// respectFlipped true keeps the image upright if the drawing context is
					// flipped.
					TheImage.Draw(toRect, fromRect, NSCompositingOperation.SourceOver, 1.0f, true, null);
			   }
		}

		public override  void MouseEntered (NSEvent theEvent)
		{
			// The base method is not called, and this button's own IsMouseEntered is not changed
			// here.
			onMouseEntered ();
		}

		private void onMouseEntered()
		{
			try {
				using (new NSAutoreleasePool ()) {
					if (Window != null) {
						// Windows equal to this button's window are skipped; any failure while
						// walking the windows is logged and ignored.
						foreach (NSWindow win in NSApplication.SharedApplication.Windows) {
							if (!win.IsEqual (Window) && win.IsEqualOrSubclassOf<tbNSWindow>()) {
								var nsWin = win.ToObject<tbNSWindow> ();
								if (nsWin.TitleView != null && nsWin.TitleView.IsEqualOrSubclassOf<tbStandWindowButtonView>()) {
									nsWin.TitleView.ToObject<tbStandWindowButtonView> ().IsMouseEntered = false;
								}
							}
						}
					}
				}
			} catch(Exception ex){
				Log.Warning (ex, "MouseEntered");
			}
		}

        public override void UpdateTrackingAreas()
        {
            base.UpdateTrackingAreas();
            // The getter creates an area if none exists, then the field is cleared so the next
            // getter call builds a fresh one over the current Bounds.
            RemoveTrackingArea(TrackingArea);
            this.TrackingArea = null;
            AddTrackingArea(TrackingArea);
        }

        private NSTrackingArea TrackingArea
        {
            get
            {
                // Created lazily; InVisibleRect keeps it matched to the visible part of the
                // button.
                if (_trackingArea == null)
                {
                    _trackingArea = new NSTrackingArea(Bounds,
                                                                     NSTrackingAreaOptions.MouseEnteredAndExited |
                                                                     NSTrackingAreaOptions.MouseMoved |
                                                                     NSTrackingAreaOptions.ActiveAlways |
                                                                     NSTrackingAreaOptions.InVisibleRect,
                                                                     this,
                                                                     null);
                }
                return _trackingArea;
            }
            set { _trackingArea = value; }
        }
	}
}
