/*
 * Custom status-bar view that paints the status item background and a centered image. It shows
 * AlternateImage only while the button is held and the pointer is inside. MouseDown runs its own
 * tracking loop and reports a click through AirSocket.Shares on release inside. Assigning Image
 * resizes the status item to at least 32 points wide. IsDispose turns DrawRect into a no-op.
 * statusItemMenuClick handles menu commands by their MenuKey.
 */
using AppKit;
using CoreGraphics;
using Foundation;
using System;
using ObjCRuntime;

namespace GarroVik
{
    public class StatusItemView : NSView
    {
        bool _isHighlighted;
        NSImage _statusImage;  // statusItem.image
        NSImage _alternateImage; // statusItem.alternateImage
        /// <summary>
        /// Set only by the status-item constructor. When it is null, exit skips the unbind request.
        /// </summary>
        AirSocket _airSocket;

        private bool _hasDisturb;

        // 标识是否正在析构
        public bool IsDispose { get; set; }

		/// <summary>
		/// Leaves _statusItem and _airSocket null, so no background is drawn and Image assignments
		/// do not resize anything until StatusItem is set.
		/// </summary>
		public StatusItemView ()
		{
            
		}

		public StatusItemView (NSStatusItem statusItem)
        {
            _airSocket = AirSocket.Shares;
            _statusItem = statusItem;
        }

        NSStatusItem _statusItem;
        public NSStatusItem StatusItem
        {
            get
            {
                return _statusItem;
            }
            set
            {
                _statusItem = value;
            }
        }

        /// <summary>
        /// Required rect
        /// </summary>
        /// <value>The global rect.</value>
        public CGRect GlobalRect
        {
            get
            {
                CGRect ret = this.Frame;

                // Keeps the frame's size but replaces its origin with the window conversion's
                // screen origin. Without a window the origin becomes 0,0.
                var basePoint = Window == null ? CGPoint.Empty : Window.ConvertRectToScreen(ret).Location;
                ret.X = basePoint.X;
                ret.Y = basePoint.Y;
                return ret;
            }
        }

        public CGRect StatusViewRectOfScreen
        {
            get
            {
                // Needs a window; it uses the window's screen, or the first screen when the window
                // is on none.
                if (Window.Screen != null)
                {
                    return Window.Screen.Frame;
                }
                else
                {
                    return NSScreen.Screens[0].Frame;
                }
            }
        }

        public override NSDragOperation DraggingEntered(NSDraggingInfo sender)
        {
            // Highlights once per drag entry and requests a redraw only on the change.
            if (!_isHighlighted)
            {
                _isHighlighted = true;
                this.NeedsDisplay = true;
            }
            return base.DraggingEntered(sender);
        }

        bool _blnMouseDown;
        bool _blnMouseEntered;
        /// <summary>
        /// Reads true only when the button is held and the pointer is inside. The setter moves both
        /// flags together and returns early when the pressed state is unchanged, so no redundant
        /// redraw occurs.
        /// </summary>
        bool isMouseDown
        {
            get
            {
                if ((_blnMouseDown) && (_blnMouseEntered))
                {
                    return true;
                }
                return false;
            }
            set
            {
                if (_blnMouseDown == value)
                {
                    return;
                }

                _blnMouseDown = value;
                _blnMouseEntered = value;
                this.NeedsDisplay = true;
            }
        }

        bool isMouseEntered
        {
            get
            {
                return _blnMouseEntered;
            }
            set
            {
                // Redraws only on a real change, so repeated drag events inside the view cost
                // nothing.
                if (_blnMouseEntered != value)
                {
                    _blnMouseEntered = value;
                    this.NeedsDisplay = true;
                }
            }
        }

        public override void MouseDown(NSEvent theEvent)
        {
            bool blnKeepOn = true;
            bool blnIsInside = true;
            CGPoint mouseLocation = CGPoint.Empty;
            CGRect bounds = Bounds;

            // Pressing also marks the pointer as inside, so the alternate image shows immediately.
            isMouseDown = true;
            while (blnKeepOn)
            {
                if (this.Window == null)
                {
                    break;
                }

                theEvent = Window.NextEventMatchingMask((NSEventMask.LeftMouseUp | NSEventMask.LeftMouseDragged));
                mouseLocation = ConvertPointFromView(theEvent.LocationInWindow, null);
                blnIsInside = IsMouseInRect(mouseLocation, bounds);
                switch (theEvent.Type)
                {
                    case NSEventType.LeftMouseUp:
                        blnKeepOn = false;
                        isMouseDown = false;
                        if ((blnIsInside) && (!this.Hidden))
                        {
                            AirSocket.Shares.OnCallBack(AirMsgType.ClickStatusView);
                        }
                        break;
                    case NSEventType.LeftMouseDragged:
                        // Dragging out clears the inside flag, so isMouseDown reads false and the
                        // normal image returns while the button is still held; dragging back in
                        // restores the pressed image.
                        isMouseEntered = blnIsInside;
                        break;
                }
            }
        }

        void statusItemMenuClick(object sender, EventArgs e)
        {
            // The sender must be a tbNSMenuItem; any other sender makes the cast null and the
            // MenuKey access throws. Keys other than the two below do nothing.
            var key = (sender as tbNSMenuItem).MenuKey;
            switch (key)
            {
                case "changeaccount":
                    AirSocket.Shares.OnCallbackForSwitchAccount();
                    return;                            
                case "exit":
                    if (_airSocket != null)
                    {
                        // Sends the unbind request before quitting; the session token is null when
                        // no user is set.
                        _airSocket.SendUnbindPC(_airSocket.DeviceID
                                                , _airSocket.User?.SessionToken
                                                , AirConfig.Shares.MainToken.Token);
                    }
                    AppDelegate.Shares.ExitApp();
                    break;
            }

        }

        private NSMutableDictionary getNotifyTextAttrible(NSColor textColor, NSFont font)
        {
            var textAttr = new NSMutableDictionary();
            // Center alignment is applied together with the given color and font in one attribute
            // dictionary.
            var paragraphStyle = new NSMutableParagraphStyle()
            {
                Alignment = NSTextAlignment.Center
            };
            textAttr.SetValueForKey(textColor, NSAttributedString.ForegroundColorAttributeName);
            textAttr.SetValueForKey(font, NSAttributedString.FontAttributeName);
            textAttr.SetValueForKey(paragraphStyle, NSAttributedString.ParagraphStyleAttributeName);
            return textAttr;
        }

        #region NSView Related

        public override void DrawRect(CGRect dirtyRect)
        {
            try
            {
                // Once the view is flagged as being torn down, drawing stops and only a log line
                // is written.
                if (IsDispose)
                {
                    Log.Information("StatusItemView->status bar is dispose");
                    return;
                }

                // 画菜单栏背景
                base.DrawRect(dirtyRect);

                // 只需要菜单栏不为空，系统会自动画背景
                _statusItem?.DrawStatusBarBackground(dirtyRect, isMouseDown);

                
                // A null image throws here, and the catch below logs it as a warning.
                var img = isMouseDown ? this.AlternateImage : this.Image;
                CGSize imgSize = img.Size;
                CGRect bounds = Bounds;
                // Rounds to whole points, e.g. bounds 32x22 with an 18x18 image gives x = 7 and y
                // = 2.
                float x = (float)Math.Round((bounds.Width - imgSize.Width) / 2);
                float y = (float)Math.Round((bounds.Height - imgSize.Height) / 2);
                var imgRect = new CGPoint(x, y).ToInt();
                if (img.IsValid)
                {
                    // An empty source rectangle draws the whole image at full opacity over the
                    // background.
                    img.Draw(imgRect, CGRect.Empty, NSCompositingOperation.SourceOver, 1.0f);
                }
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "StatusItemView.DrawRect");
            }
        }

		#endregion

		// Image
		public NSImage Image
        {
            get
            {
                return _statusImage;
            }
            set
            {
                if (_statusImage != value)
                {
                    _statusImage = value;
                    // Redraws only when the normal image is the one currently visible.
                    this.NeedsDisplay = !isMouseDown;

                    if (_statusImage != null && _statusItem != null)
                    {
						// Sets a minimum status item length, e.g. a 20-point-wide image gives
						// length 32, a 40-point-wide one gives 40.
						if (_statusImage.Size.Width < 32)
						{
                            _statusItem.Length = 32;
						}
						else
						{
							_statusItem.Length = _statusImage.Size.Width;
						}
                    }
                }
            }
        }

        // AlternateImage sets
        public NSImage AlternateImage
        {
            get
            {
                return _alternateImage;
            }
            set
            {
                if (_alternateImage != value)
                {
                    _alternateImage = value;
                    // Redraws only when the alternate image is the one currently visible.
                    this.NeedsDisplay = isMouseDown;
                }
            }
        }

        // IsHighlighed
        public bool IsHighlighted
        {
            get
            {
                return _isHighlighted;
            }
            set
            {
                if (_isHighlighted != value)
                {
                    _isHighlighted = value;
                    this.NeedsDisplay = true;
                }
            }
        }

        // 设置是否被高亮
        public void setHighlighted(bool highlighted)
        {
            // Unlike IsHighlighted, always requests a redraw even if the value is unchanged.
            _isHighlighted = highlighted;
            this.NeedsDisplay = true;
        }

        // HasDisturb
        public bool HasDisturb
        {
            set
            {
                // Write-only; every assignment stores the flag and forces a redraw.
                _hasDisturb = value;
                this.NeedsDisplay = true;
            }
        }
    }
}
