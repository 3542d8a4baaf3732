/*
 * Sets up the cast window's toolbar buttons and the yellow help popovers shown beside them. Most
 * setup methods cast an outlet to tbSpecialButton, switch off its mouse-down and hover backgrounds
 * so its look comes only from the hover, exit and disabled images, set a tooltip where there is
 * one, and ask for a redraw. The enable-state and microphone or voice image setters hand
 * themselves to the main thread when called from elsewhere, because AppKit controls are changed
 * there. The mouse-enter handlers call showHelpPopover, which rebuilds its popover only when the
 * tip text changes; hideHelperPopover closes it, and the AirPlay guide popover is built once and
 * then reused.
 */
using System;
using AppKit;
using CoreGraphics;
using Foundation;
using Serilog;

namespace GarroVik
{
    public partial class CastMainController : NSWindowController, ICWindow
    {
        /// <summary>
        /// Swaps the anchor button's hover, normal and disabled images and its tooltip to match the
        /// lock state. The tooltip names the opposite action: when locked it shows the unlock tip.
        /// IsSelected is set to the same state so the button keeps it.
        /// </summary>
        private void setbtnAnchor(bool state)
        {
            //state true锁 false解锁
            tbSpecialButton button = btnAnchor as tbSpecialButton;
            button.AllowMouseDownBackground = false;
            button.AllowMouseHoverBackground = false;
            button.MouseHoverImage = state ? ResourcesHelper.GetImage("cast_anchor_lock_hover.png") : ResourcesHelper.GetImage("cast_anchor_unlock_hover.png");
            button.MouseExitImage = state ? ResourcesHelper.GetImage("cast_anchor_lock.png") : ResourcesHelper.GetImage("cast_anchor_unlock.png");
            button.DisabledImage = state ? ResourcesHelper.GetImage("cast_anchor_lock_disable.png") : ResourcesHelper.GetImage("cast_anchor_unlock_disable.png");
            if (state)
                button.ToolTip = "Cast_UnlockAnchor_Tip".LocalString();
            else
                button.ToolTip = "Cast_LockAnchor_Tip".LocalString();

            button.NeedsDisplay = true;
            button.IsSelected = state;
        }

        /// <summary>
        /// Returns true only when a device is connected and the system microphone permission is
        /// Allowed. With checkMicrophone true (the default), the device's mirror object must also
        /// report its microphone status as ok. Any exception while these are read is logged as a
        /// warning and turned into false, so callers always get a plain bool.
        /// </summary>
        private bool checkMicrophoneIsOk(bool checkMicrophone = true)
        {
            // With no device the result is false, even if permission was granted.
            if (_device == null) return false;
            try
            {
                // The && short-circuits, so a bad device microphone status returns false without
                // reading the permission.
                if (checkMicrophone) return _device.MirrorObject.MicrophoneStatusIsOk && AirConfig.Shares.MicrophoneAccessGranted == TCC_AccessGrantedEnum.Allowed;
                return AirConfig.Shares.MicrophoneAccessGranted == TCC_AccessGrantedEnum.Allowed;
            }
            catch (Exception ex)
            {
                Log.Warning(ex, nameof(checkMicrophoneIsOk));
            }

            return false;
        }

        /// <summary>
        /// Enables or disables the title bar's full-screen button to match state. A title view with
        /// no full-screen button is skipped.
        /// </summary>
        private void setWindowFullscreenButtonsState(bool state)
        {
            var titleView = Window.TitleView.ToObject<TBTitleView>();
            NSButton fullscreenButton = titleView.FullScreenButton;
            if (fullscreenButton != null)
            {
                // Enabled is written only when it differs, so repeated calls with the same state
                // leave the control untouched.
                if (fullscreenButton.Enabled != state) 
                    fullscreenButton.Enabled = state;
            }
        }

        /// <summary>
        /// Gives the devices container the theme's screen background and the device table a black
        /// background.
        /// </summary>
        private void initscrDevices()
        {
            viewDevices.ToObject<WhiteView>().BackgroundColor = ThemeColor.ScreenBackgroundColor;
            tbvDevices.BackgroundColor = NSColor.Black;
        }

        /// <summary>
        /// Toolbar button setup used by the methods below: image size from _toolButtonSize, hover
        /// and normal images from ResourcesHelper, and disabled image from
        /// NSImage_Extension.LocalImage. This one sets no tooltip.
        /// </summary>
        private void setbtnPopupQrCode()
        {
            tbSpecialButton button = (tbSpecialButton)btnPopupQrCode;
            button.AllowMouseDownBackground = false;
            button.AllowMouseHoverBackground = false;
            button.ImageSize = _toolButtonSize;
            button.MouseHoverImage = ResourcesHelper.GetImage("cast_sqcode_hover.png");
            button.MouseExitImage = ResourcesHelper.GetImage("cast_sqcode.png");
            button.DisabledImage = NSImage_Extension.LocalImage("cast_sqcode_disable.png");
            button.NeedsDisplay = true;
        }

        /// <summary>
        /// Same setup as setbtnPopupQrCode, using the full-screen image set and no tooltip.
        /// </summary>
        private void setbtnFullScreen()
        {
            tbSpecialButton button = (tbSpecialButton)btnFullscreen;
            button.AllowMouseDownBackground = false;
            button.AllowMouseHoverBackground = false;
            button.ImageSize = _toolButtonSize;
            button.MouseHoverImage = ResourcesHelper.GetImage("cast_fullscreen_hover.png");
            button.MouseExitImage = ResourcesHelper.GetImage("cast_fullscreen.png");
            button.DisabledImage = NSImage_Extension.LocalImage("cast_fullscreen_disable.png");
            button.NeedsDisplay = true;
        }

        /// <summary>
        /// Enables or disables the microphone button and its more-button in both the windowed and
        /// full-screen toolbars as one group. A requested true becomes false unless currentView is
        /// viewScreenshot. For example, setbtnMicrophoneState(true) while another view is showing
        /// disables all four buttons.
        /// </summary>
        private void setbtnMicrophoneState(bool state)
        {
            // Off the main thread, the same call is queued with the same argument and this call
            // returns at once. The queued call passes this check and does the work, so the caller
            // sees the change later.
            if (!NSThread.IsMain)
            {
                BeginInvokeOnMainThread(() =>
                {
                    setbtnMicrophoneState(state);
                });
                return;
            }

            if (state && currentView != viewScreenshot)
            {
                state = false;
            }

            btnMicrophone.Enabled = state;
            btnMicrophoneMore.Enabled = state;
            btnFullMicrophone.Enabled = state;
            btnFullMicrophoneMore.Enabled = state;
        }

        /// <summary>
        /// Chooses the open or closed image set for btnMicrophone only. The full-screen microphone
        /// button's images are not touched here, and Enabled is left to setbtnMicrophoneState.
        /// </summary>
        private void setbtnMicrophone(bool isOpen)
        {
            if (!NSThread.IsMain)
            {
                BeginInvokeOnMainThread(() =>
                {
                    setbtnMicrophone(isOpen);
                });
                return;
            }

            tbSpecialButton button = (tbSpecialButton)btnMicrophone;
            button.AllowMouseDownBackground = false;
            button.AllowMouseHoverBackground = false;
            if (isOpen)
            {
                button.MouseHoverImage = ResourcesHelper.GetImage("cast_micophone_open_hover.png");
                button.MouseExitImage = ResourcesHelper.GetImage("cast_micophone_open.png");
                button.DisabledImage = NSImage_Extension.LocalImage("cast_micophone_open_disable.png");
            }
            else
            {
                button.MouseHoverImage = ResourcesHelper.GetImage("cast_micophone_hover.png");
                button.MouseExitImage = ResourcesHelper.GetImage("cast_micophone.png");
                button.DisabledImage = NSImage_Extension.LocalImage("cast_micophone_disable.png");
            }
            button.NeedsDisplay = true;
        }

        /// <summary>
        /// Uses the same main-thread hand-off as setbtnMicrophoneState but with no view condition.
        /// All four voice buttons take the given state as is.
        /// </summary>
        private void setbtnVoiceState(bool state)
        {
            if (!NSThread.IsMain)
            {
                BeginInvokeOnMainThread(() =>
                {
                    setbtnVoiceState(state);
                });
                return;
            }

            btnVoice.Enabled = state;
            btnVoiceMore.Enabled = state;
            btnFullVoice.Enabled = state;
            btnFullVoiceMore.Enabled = state;
        }

        /// <summary>
        /// Chooses btnVoice's images from a three-way code: 0 gives the voice set, 1 the mute set
        /// and 2 the all-mute set. Any other value keeps the current images, but a redraw is still
        /// requested.
        /// </summary>
        private void setbtnVoice(int state)
        {
            if (!NSThread.IsMain)
            {
                BeginInvokeOnMainThread(() =>
                {
                    setbtnVoice(state);
                });
                return;
            }

            tbSpecialButton button = (tbSpecialButton)btnVoice;
            button.AllowMouseDownBackground = false;
            button.AllowMouseHoverBackground = false;
            if (state == 0)
            {
                button.MouseHoverImage = ResourcesHelper.GetImage("cast_voice_hover.png");
                button.MouseExitImage = ResourcesHelper.GetImage("cast_voice.png");
                button.DisabledImage = NSImage_Extension.LocalImage("cast_voice_disable.png");
            }
            else if (state == 1)
            {
                button.MouseHoverImage = ResourcesHelper.GetImage("cast_mute_hover.png");
                button.MouseExitImage = ResourcesHelper.GetImage("cast_mute.png");
                button.DisabledImage = NSImage_Extension.LocalImage("cast_mute_disable.png");
            }
            else if (state == 2)
            {
                button.MouseHoverImage = ResourcesHelper.GetImage("cast_allmute_hover.png");
                button.MouseExitImage = ResourcesHelper.GetImage("cast_allmute.png");
                button.DisabledImage = NSImage_Extension.LocalImage("cast_allmute_disable.png");
            }
            button.NeedsDisplay = true;
        }

        /// <summary>
        /// Standard toolbar setup for the settings button, with no tooltip.
        /// </summary>
        private void setbtnSetting()
        {
            tbSpecialButton button = (tbSpecialButton)btnSetting;
            button.AllowMouseDownBackground = false;
            button.AllowMouseHoverBackground = false;
            button.ImageSize = _toolButtonSize;
            button.MouseHoverImage = ResourcesHelper.GetImage("cast_setting_hover.png");
            button.MouseExitImage = ResourcesHelper.GetImage("cast_setting.png");
            button.DisabledImage = NSImage_Extension.LocalImage("cast_setting_disabel.png");
            button.NeedsDisplay = true;
        }

        /// <summary>
        /// Full-screen toolbar button using the rollpage image set. No tooltip is set here.
        /// </summary>
        private void setbtnFullTurnLeft()
        {
            tbSpecialButton button = (tbSpecialButton)btnFullTurnLeft;
            button.AllowMouseDownBackground = false;
            button.AllowMouseHoverBackground = false;
            button.ImageSize = _toolButtonSize;
            button.MouseHoverImage = ResourcesHelper.GetImage("cast_fullscreen_rollpage_hover.png");
            button.MouseExitImage = ResourcesHelper.GetImage("cast_fullscreen_rollpage.png");
            button.DisabledImage = NSImage_Extension.LocalImage("cast_fullscreen_rollpage_disable.png");
            button.NeedsDisplay = true;
        }

        /// <summary>
        /// Full-screen exit button. Unlike most siblings it also sets a localized tooltip.
        /// </summary>
        private void setbtnFullClose()
        {
            tbSpecialButton button = (tbSpecialButton)btnFullClose;
            button.AllowMouseDownBackground = false;
            button.AllowMouseHoverBackground = false;
            button.ImageSize = _toolButtonSize;
            button.MouseHoverImage = ResourcesHelper.GetImage("cast_fullscreen_exit_hover.png");
            button.MouseExitImage = ResourcesHelper.GetImage("cast_fullscreen_exit.png");
            button.DisabledImage = NSImage_Extension.LocalImage("cast_fullscreen_exit_disable.png");
            button.ToolTip = "AirMirror_FullScreen_Exit".LocalString();
            button.NeedsDisplay = true;
        }

        /// <summary>
        /// Besides the images, this passes the localized up-arrow label and the "ScrollUp" key to
        /// setControlButtonTip, which fills in the tip.
        /// </summary>
        private void setbtnUpArrow()
        {
            tbSpecialButton button = (tbSpecialButton)btnUpArrow;
            button.AllowMouseDownBackground = false;
            button.AllowMouseHoverBackground = false;
            button.ImageSize = _toolButtonSize;
            button.MouseHoverImage = ResourcesHelper.GetImage("cast_slideup_hover.png");
            button.MouseExitImage = ResourcesHelper.GetImage("cast_slideup.png");
            button.DisabledImage = NSImage_Extension.LocalImage("cast_slideup_disable.png");
            setControlButtonTip(button, "Cast_UpArrow_Text".LocalString(), "ScrollUp");
            button.NeedsDisplay = true;
        }

        /// <summary>
        /// Matches setbtnUpArrow's hover image and tip, but uses the full-screen normal and
        /// disabled images so both toolbars give the same hint.
        /// </summary>
        private void setbtnFullUpArrow()
        {
            tbSpecialButton button = (tbSpecialButton)btnFullUpArrow;
            button.AllowMouseDownBackground = false;
            button.AllowMouseHoverBackground = false;
            button.ImageSize = _toolButtonSize;
            button.MouseHoverImage = ResourcesHelper.GetImage("cast_slideup_hover.png");
            button.MouseExitImage = ResourcesHelper.GetImage("cast_slideup_fullscreen.png");
            button.DisabledImage = NSImage_Extension.LocalImage("cast_slideup_disable_fullscreen.png");
            setControlButtonTip(button, "Cast_UpArrow_Text".LocalString(), "ScrollUp");
            button.NeedsDisplay = true;
        }

        /// <summary>
        /// Down-arrow counterpart of setbtnUpArrow, passing the "ScrollDown" key to
        /// setControlButtonTip.
        /// </summary>
        private void setbtnDownArrow()
        {
            tbSpecialButton button = (tbSpecialButton)btnDownArrow;
            button.AllowMouseDownBackground = false;
            button.AllowMouseHoverBackground = false;
            button.ImageSize = _toolButtonSize;
            button.MouseHoverImage = ResourcesHelper.GetImage("cast_decline_hover.png");
            button.MouseExitImage = ResourcesHelper.GetImage("cast_decline.png");
            button.DisabledImage = NSImage_Extension.LocalImage("cast_decline_disable.png");
            setControlButtonTip(button, "Cast_DownArrow_Text".LocalString(), "ScrollDown");
            button.NeedsDisplay = true;
        }

        /// <summary>
        /// Full-screen counterpart of setbtnDownArrow: same hover image and tip, with the
        /// full-screen normal and disabled images.
        /// </summary>
        private void setbtnFullDownArrow()
        {
            tbSpecialButton button = (tbSpecialButton)btnFullDownArrow;
            button.AllowMouseDownBackground = false;
            button.AllowMouseHoverBackground = false;
            button.ImageSize = _toolButtonSize;
            button.MouseHoverImage = ResourcesHelper.GetImage("cast_decline_hover.png");
            button.MouseExitImage = ResourcesHelper.GetImage("cast_decline_fullscreen.png");
            button.DisabledImage = NSImage_Extension.LocalImage("cast_decline_disable_fullscreen.png");
            setControlButtonTip(button, "Cast_DownArrow_Text".LocalString(), "ScrollDown");
            button.NeedsDisplay = true;
        }

        /// <summary>
        /// Windowed screen-off button with the localized screen on/off tooltip.
        /// </summary>
        private void setbtnAndroidScrOff()
        {
            tbSpecialButton button = (tbSpecialButton)btnAndroidScrOff;
            button.AllowMouseDownBackground = false;
            button.AllowMouseHoverBackground = false;
            button.ImageSize = _toolButtonSize;
            button.MouseHoverImage = ResourcesHelper.GetImage("cast_screenoff_hover.png");
            button.MouseExitImage = ResourcesHelper.GetImage("cast_screenoff.png");
            button.DisabledImage = NSImage_Extension.LocalImage("cast_screenoff_disable.png");
            button.ToolTip = "Cast_AndroidScreenOnOff_Tip".LocalString();
            button.NeedsDisplay = true;
        }

        /// <summary>
        /// Full-screen twin of setbtnAndroidScrOff: shared hover image and tooltip, full-screen
        /// normal and disabled images.
        /// </summary>
        private void setbtnFullAndroidScrOff()
        {
            tbSpecialButton button = (tbSpecialButton)btnFullAndroidScrOff;
            button.AllowMouseDownBackground = false;
            button.AllowMouseHoverBackground = false;
            button.ImageSize = _toolButtonSize;
            button.MouseHoverImage = ResourcesHelper.GetImage("cast_screenoff_hover.png");
            button.MouseExitImage = ResourcesHelper.GetImage("cast_screenoff_fullscreen.png");
            button.DisabledImage = NSImage_Extension.LocalImage("cast_screenoff_disable_fullscreen.png");
            button.ToolTip = "Cast_AndroidScreenOnOff_Tip".LocalString();
            button.NeedsDisplay = true;
        }

        /// <summary>
        /// Also subscribes btnFullHelp_MouseEnter to MouseEnter. Each call adds one more
        /// subscription, so the handler runs once for every time this method has been called.
        /// </summary>
        private void setbtnFullHelp()
        {
            tbSpecialButton button = (tbSpecialButton)btnFullHelp;
            button.AllowMouseDownBackground = false;
            button.AllowMouseHoverBackground = false;
            button.ImageSize = _toolButtonSize;
            button.MouseHoverImage = ResourcesHelper.GetImage("cast_question_fullscreen_hover.png");
            button.MouseExitImage = ResourcesHelper.GetImage("cast_question_fullscreen.png");
            button.DisabledImage = NSImage_Extension.LocalImage("cast_question_fullscreen_disable.png");
            button.NeedsDisplay = true;
            // The handler shows the help popover only while btnFullHelp is enabled, so disabling
            // the button also stops its popover.
            button.MouseEnter += btnFullHelp_MouseEnter;
        }

        /// <summary>
        /// Windowed twin of setbtnFullHelp. It likewise adds one MouseEnter subscription on each
        /// call.
        /// </summary>
        private void setbtnHelp()
        {
            tbSpecialButton button = (tbSpecialButton)btnHelp;
            button.AllowMouseDownBackground = false;
            button.AllowMouseHoverBackground = false;
            button.ImageSize = _toolButtonSize;
            button.MouseHoverImage = ResourcesHelper.GetImage("cast_question_hover.png");
            button.MouseExitImage = ResourcesHelper.GetImage("cast_question.png");
            button.DisabledImage = NSImage_Extension.LocalImage("cast_question_disable.png");
            button.NeedsDisplay = true;
            button.MouseEnter += btnHelp_MouseEnter;
        }

        /// <summary>
        /// isAndroid chooses between the keyboard image set (tiff files) and the assist image set.
        /// Unlike the other setup methods, this one also assigns SelectedImage, which goes with the
        /// IsSelected flag set by setbtnAssistStatus. On Android the hover and selected images are
        /// the same file.
        /// </summary>
        private void setbtnAssist(bool isAndroid)
        {
            tbSpecialButton button = (tbSpecialButton)btnAssist;
            button.AllowMouseDownBackground = false;
            button.AllowMouseHoverBackground = false;
            button.ImageSize = _toolButtonSize;
            button.MouseHoverImage = isAndroid ? NSImage_Extension.LocalImage("cast_keyboard_hover.tiff") : ResourcesHelper.GetImage("cast_assist_hover.png");
            button.MouseExitImage = isAndroid ? NSImage_Extension.LocalImage("cast_keyboard.tiff") : ResourcesHelper.GetImage("cast_assist.png");
            button.DisabledImage = isAndroid ? NSImage_Extension.LocalImage("cast_keyboard_dis.tiff") : NSImage_Extension.LocalImage("cast_assist_disable.png");
            button.SelectedImage = isAndroid ? NSImage_Extension.LocalImage("cast_keyboard_hover.tiff") : NSImage_Extension.LocalImage("cast_assist_hover.tiff");
            button.ToolTip = "Cast_SwitchIME_Tip".LocalString();
            button.NeedsDisplay = true;
        }

        /// <summary>
        /// Uses a fixed 26x26 image size instead of _toolButtonSize, reuses the "off" image as the
        /// disabled image, and turns on AddHandCursor, which no other button here sets.
        /// </summary>
        private void setbtnMoreUsbDevices()
        {
            tbSpecialButton button = (tbSpecialButton)btnMoreUsbDevices;
            button.AllowMouseDownBackground = false;
            button.AllowMouseHoverBackground = false;
            button.ImageSize = new CGSize(26, 26);
            button.MouseHoverImage = ResourcesHelper.GetImage("cast_button_menu_on.png");
            button.MouseExitImage = ResourcesHelper.GetImage("cast_button_menu_off.png");
            button.DisabledImage = NSImage_Extension.LocalImage("cast_button_menu_off.png");
            button.ToolTip = "Cast_MoreUsbDevices_Tip".LocalString();
            button.AddHandCursor = true;
            button.NeedsDisplay = true;
        }

        /// <summary>
        /// Keeps the windowed and full-screen assist buttons in the same selected state. This
        /// method has no main-thread check, so it depends on being called on the main thread.
        /// </summary>
        private void setbtnAssistStatus(bool isSelected)
        {
            btnAssist.ToObject<tbSpecialButton>().IsSelected = isSelected;
            btnFullAssist.ToObject<tbSpecialButton>().IsSelected = isSelected;
        }

        /// <summary>
        /// Full-screen twin of setbtnAssist. It chooses between the same two image families, using
        /// the full-screen normal and disabled variants.
        /// </summary>
        private void setbtnFullAssist(bool isAndroid)
        {
            tbSpecialButton button = (tbSpecialButton)btnFullAssist;
            button.AllowMouseDownBackground = false;
            button.AllowMouseHoverBackground = false;
            button.ImageSize = _toolButtonSize;
            button.MouseHoverImage = isAndroid ? NSImage_Extension.LocalImage("cast_keyboard_hover.tiff") : ResourcesHelper.GetImage("cast_assist_hover.png");
            button.MouseExitImage = isAndroid ? NSImage_Extension.LocalImage("cast_keyboard_fullscreen.tiff") : ResourcesHelper.GetImage("cast_assist_fullscreen.png");
            button.DisabledImage = isAndroid ? NSImage_Extension.LocalImage("cast_keyboard_disable_fullscreen.png") : NSImage_Extension.LocalImage("cast_assist_disable_fullscreen.png");
            button.SelectedImage = isAndroid ? NSImage_Extension.LocalImage("cast_keyboard_hover.tiff") : NSImage_Extension.LocalImage("cast_assist_hover.png");
            button.ToolTip = "Cast_SwitchIME_Tip".LocalString();
            button.NeedsDisplay = true;
        }

        /// <summary>
        /// When e is true and btnFullHelp is enabled, shows the calibration description from this
        /// button, anchored on its MinY edge. Otherwise it closes the shared help popover. Because
        /// the check reads btnFullHelp.Enabled, disabling the full-screen help button also turns
        /// this popover off.
        /// </summary>
        private void btnFullSwitchCoordinates_MouseEnter(object sender, bool e)
        {
            if (e && btnFullHelp.Enabled)
            {
                showHelpPopover(btnFullSwitchCoordinates, NSRectEdge.MinYEdge, "Cast_iOS16_Calibrate_Des".LocalString());
            }
            else
            {
                hideHelperPopover();
            }
        }

        /// <summary>
        /// Windowed version: the calibration description is anchored on the MaxX edge and gated on
        /// btnHelp.Enabled.
        /// </summary>
        private void btnSwitchCoordinates_MouseEnter(object sender, bool e)
        {
            if (e && btnHelp.Enabled)
            {
                showHelpPopover(btnSwitchCoordinates, NSRectEdge.MaxXEdge, "Cast_iOS16_Calibrate_Des".LocalString());
            }
            else
            {
                hideHelperPopover();
            }
        }

        /// <summary>
        /// Shows the general help tip beside btnHelp on its MaxX edge while e is true and the
        /// button is enabled. Otherwise it closes the popover.
        /// </summary>
        private void btnHelp_MouseEnter(object sender, bool e)
        {
            if (e && btnHelp.Enabled)
            {
                showHelpPopover(btnHelp, NSRectEdge.MaxXEdge, "Cast_Hepler_Tip".LocalString());
            }
            else
            {
                hideHelperPopover();
            }
        }

        /// <summary>
        /// Full-screen version of btnHelp_MouseEnter, anchored on the MinY edge.
        /// </summary>
        private void btnFullHelp_MouseEnter(object sender, bool e)
        {
            if (e && btnFullHelp.Enabled)
            {
                showHelpPopover(btnFullHelp, NSRectEdge.MinYEdge, "Cast_Hepler_Tip".LocalString());
            }
            else
            {
                hideHelperPopover();
            }
        }

        /// <summary>
        /// Builds the AirPlay guide popover only on the first call; later calls reuse it. This
        /// means the guide text, which includes iOSAirPlay.ServerName, is laid out only once.
        /// Transient behavior lets AppKit close the popover when the user interacts outside it.
        /// </summary>
        private void showAirPlayHelperPopver(NSView view, NSRectEdge rectEdge)
        {
            if (_popoverAirPlayHelper == null)
            {
                // Layout has to run before wrapping, because tbPopoverView is created with
                // viewAirPlayHelper.Frame as its size.
                setlblAirPlayGuid();
                imgAirPlayGuid.Image = NSImage_Extension.LocalImage("pic_airserver.tiff");

                _popoverAirPlayHelper = new tbNSPopover();
                NSViewController helperHolder = new NSViewController();
                var color = ThemeColor.LightYellowColor;
                viewAirPlayHelper.ToObject<WhiteView>().BackgroundColor = color;
                helperHolder.View = new tbPopoverView(viewAirPlayHelper.Frame, color);
                helperHolder.View.AddSubview(viewAirPlayHelper);
                _popoverAirPlayHelper.ContentViewController = helperHolder;
                _popoverAirPlayHelper.Behavior = NSPopoverBehavior.Transient;
                _popoverAirPlayHelper.Animates = true;
            }

            _popoverAirPlayHelper.Show(view, rectEdge);
        }

        /// <summary>
        /// Shares one popover among all help tips. If the requested tip differs from lblHelp's
        /// current text, the label is laid out again and the old popover is disposed, so the block
        /// below builds one sized to the new viewHelp frame. If the same tip is requested again,
        /// the existing popover is simply shown again.
        /// </summary>
        private void showHelpPopover(NSButton button, NSRectEdge rectEdge, string helpTip)
        {
            if (!helpTip.Compare(lblHelp.StringValue))
            {
                setlblHelp(helpTip);
                _popoverHelper?.Dispose();
                _popoverHelper = null;
            }

            if (_popoverHelper == null)
            {
                _popoverHelper = new tbNSPopover();
                NSViewController helperHolder = new NSViewController();
                var color = ThemeColor.LightYellowColor;
                viewHelp.ToObject<WhiteView>().BackgroundColor = color;
                // The holder view copies viewHelp.Frame at build time, which is why new text
                // forces a rebuild instead of resizing the old popover.
                helperHolder.View = new tbPopoverView(viewHelp.Frame, color);
                helperHolder.View.AddSubview(viewHelp);
                _popoverHelper.ContentViewController = helperHolder;
                _popoverHelper.Behavior = NSPopoverBehavior.Transient;
                _popoverHelper.Animates = true;
            }

            _popoverHelper.Show(button, rectEdge);
        }

        /// <summary>
        /// Styles the tip as 12pt black, word-wrapped, left-aligned text and measures it at a width
        /// of 160 with a height limit of 1000. viewHelp is then sized to the text plus 20 in width
        /// and 24 in height, and the label is centered with an extra 3 in x. Example: text
        /// measuring 150x40 gives a 170x64 box and a label origin of (3+10, 12) = (13, 12).
        /// </summary>
        private void setlblHelp(string helpTip)
        {
            lblHelp.SetAttribute(2, helpTip, ThemeColor.BlackTextColor, NSTextAlignment.Left, ThemeFont.SystemFontOfSize(12), -1, NSLineBreakMode.ByWordWrapping, -1);
            CGRect textRect = NSView_Extension.TextBounds(lblHelp, 160, 1000);

            CGRect boxRect = new CGRect(0, 0, textRect.Width + 20, textRect.Height + 24).ToInt();
            viewHelp.Frame = boxRect;

            lblHelp.Frame = new CGRect(new CGPoint(3 + (boxRect.Width - textRect.Width) / 2, (boxRect.Height - textRect.Height) / 2), textRect.Size).ToInt();
        }

        /// <summary>
        /// Keeps viewAirPlayHelper's current width. The height becomes the text height plus the
        /// image height plus _cntGuidTextSplitWidth, with the text measured at the width minus 40.
        /// The image is centered at y 20, and the label sits 20 past the image's Bottom, centered
        /// on its measured width but 12 wider. Example: for a width of 300 and text measuring 260
        /// wide, the label x is (300-260)/2 = 20 and its width is 272.
        /// </summary>
        private void setlblAirPlayGuid()
        {
            var confrect = viewAirPlayHelper.Frame;
            lblAirPlayGuid.SetAttribute("Cast_AirPlayServer_Guid".LocalString(), ThemeColor.BlackTextColor, ThemeFont.SystemFontOfSizeThin(12), iOSAirPlay.ServerName, ThemeColor.BlackColor, ThemeFont.BoldSystemFontOfSize(12), NSLineBreakMode.ByWordWrapping, 2, NSTextAlignment.Left, 6);
            CGRect textRect = NSView_Extension.TextBounds(lblAirPlayGuid, confrect.Width - 40, 1000);
            CGRect helperFrame = new CGRect(0, 0, confrect.Width, textRect.Height + imgAirPlayGuid.Frame.Height + _cntGuidTextSplitWidth).ToInt();
            viewAirPlayHelper.Frame = helperFrame;
            imgAirPlayGuid.SetFrameOrigin(new CGPoint((helperFrame.Width - imgAirPlayGuid.Frame.Width) / 2, 20).ToInt());
            lblAirPlayGuid.Frame = new CGRect((helperFrame.Width - textRect.Width) / 2, imgAirPlayGuid.Frame.Bottom + 20, textRect.Width + 12, textRect.Height).ToInt();

        }

        /// <summary>
        /// Null-conditional because the popover exists only after the first show. The field is not
        /// cleared, so the same popover is reused next time.
        /// </summary>
        private void hideHelperPopover()
        {
            _popoverHelper?.Close();
        }

        /// <summary>
        /// Same as hideHelperPopover, for the AirPlay guide popover.
        /// </summary>
        private void hideAirPlayHelperPopover()
        {
            _popoverAirPlayHelper?.Close();
        }

        /// <summary>
        /// NSEvent.CurrentMouseLocation is in screen coordinates. ConvertPointFromView with a null
        /// view treats the point as window coordinates, and then only the screen frame's X is
        /// subtracted; Y is left as is. Example: a screen X origin of 1440 and a converted point of
        /// (1500, 30) give (60, 30) for the hit test against viewFullTools.Bounds. The adjusted
        /// point is returned through out whether or not it falls inside.
        /// </summary>
        private bool mouseInviewFullTools(out CGPoint point)
        {
            CGRect rect = Window.Screen.Frame;
            CGPoint mousePoint = NSEvent.CurrentMouseLocation;
            mousePoint = viewFullTools.ConvertPointFromView(mousePoint, null);
            mousePoint = new CGPoint(mousePoint.X - rect.X, mousePoint.Y);
            bool isInView = viewFullTools.IsMouseInRect(mousePoint, viewFullTools.Bounds);
            point = mousePoint;
            return isInView;
        }
    }
}
