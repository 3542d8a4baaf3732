/*
 * Sets up the cast main window and keeps its layout in step with full-screen mode. A window
 * delegate built here moves viewMain and viewTools from the custom title view into the bare
 * content view when full screen begins, then rebuilds the windowed layout when it ends. The same
 * code positions the floating full-screen tool panel, the device crop badge and the expand tip,
 * and styles the toolbar, full-screen and connection-mode buttons. Each Will full-screen callback
 * raises processingCount and its matching Did callback lowers it, and showFullTools brackets its
 * own work the same way. The fields _isFullScreen, _exitFullMode, _isFitSize and _isShowFullTools
 * carry state between these steps.
 */
using System;
using Foundation;
using AppKit;
using CoreAnimation;
using CoreGraphics;
using CoreLocation;
using ObjCRuntime;

using SeldeVia;

using Newtonsoft.Json;
using WebSocket4Net;
using Serilog;

namespace GarroVik
{
    public partial class CastMainController : NSWindowController, ICWindow
    {
        /// <summary>
        /// Builds the delegate that initWindow installs as window.Delegate. It wires the resize and
        /// close handlers and supplies lambdas for the full-screen life cycle and for becoming key.
        /// The custom title height is passed in so the delegate works with the same title band that
        /// the layout code reserves.
        /// </summary>
        private TBWindowDelegate initWinDelegate() {
            TBWindowDelegate delegateWindow = new TBWindowDelegate(_cntTitleHeight);
            delegateWindow.WindowDidResize += window_DidResize;
            delegateWindow.WindowWillResize += window_WillResize;
            delegateWindow.WindowWillClose += window_WillClose;
            delegateWindow.DidBecomeKeyWindow += (sender, notification) => {
                // Puts the window back at floating level when _windowLevel asks for Floating but
                // the real level has dropped. Full screen is excluded because the enter handler
                // sets the level to Normal on purpose, and refloating would undo that.
                if (_windowLevel == NSWindowLevel.Floating && Window.Level != NSWindowLevel.Floating && !_isFullScreen) {
                    Window.Level = NSWindowLevel.Floating;
                }
            };
            delegateWindow.WindowWillEnterFullScreen += (sender, notification) => {
                setCastMainWindowsLevel(NSWindowLevel.Normal);
                // Saves the visible screen frame and the current content size. The size is stored
                // under the index (int)RealRotation, so the windowed size is remembered separately
                // for each rotation.
                _currentScreenFrame = Window.Screen.VisibleFrame;
                _winSizeHistory[(int)RealRotation] = Window.ContentView.Frame.Size;
                currFullDevice = _device;
                // processingCount is raised here and lowered in WindowDidEnterFullScreen; the two
                // callbacks must stay paired or the counter drifts.
                processingCount++;
                // Records the rotation at entry and marks the window as full screen before the
                // views move, so code that runs during the transition already sees the full-screen
                // state.
                _beforeFullScreenRotation = RealRotation;
                _isFullScreen = true;
                // afterExitFullScreen records an Esc exit only when this is still -1. Code that
                // sets another value before the exit therefore suppresses that record.
                _exitFullMode = -1;
                // viewMain is detached from the title view and re-added directly to the content
                // view so it fills the screen. viewTools is only detached and is not shown in full
                // screen.
                viewMain.RemoveFromSuperview();
                viewTools.RemoveFromSuperview();
                Window.ContentView.AddSubview(viewMain);
                createHideToolsTimer();
            };
            delegateWindow.WindowDidEnterFullScreen += (sender, notification) => {
                AirConfig.Shares.IsOnFullScreenAppSpace = true;
                AirConfig.Shares.IsFullScreen = true;
                // Redraws the screenshot view for the current display rectangle and rotation now
                // that the full-screen frame is final.
                showviewScreenshot(_rtScreenDisplay, RealRotation,"WindowDidEnterFullScreen", false);
                resetFullToolButtons(isUseControl, true);
                // Expands the floating tool panel without animation inside guidSpecialView.
                // fromDelegate is true, so _isShowFullTools is recorded as true.
                showFullTools(true, true, false, true, guidSpecialView, "WindowDidEnterFullScreen");
                // Balances the increment made in WindowWillEnterFullScreen.
                processingCount--;
            };
            delegateWindow.WindowWillExitFullScreen += (sender, notification) => {
                processingCount++;
                // Clears the full-screen flags before the layout is rebuilt, so code that runs
                // during the exit animation sees windowed mode.
                AirConfig.Shares.IsFullScreen = false;
                _dsCastDevices = null;// 全屏切换屏幕，需要重新获取/处理设备列表
                currFullDevice = null;
                // Restores the windowed layout as soon as the exit starts. setFrame is false, so
                // no window frame is set here. fromDelegate is true, so viewDevices and viewTools
                // are detached first.
                afterExitFullScreen(false, true);
            };
            delegateWindow.WindowDidExitFullScreen += (sender, notification) => {
                AirConfig.Shares.IsOnFullScreenAppSpace = false;
                // The window goes back to floating level, which reverses the Normal level set on
                // entry.
                setCastMainWindowsLevel(NSWindowLevel.Floating);
                _isAutoHideTools = false;
                // Skips the screenshot redraw when the window is about to close, because there is
                // no display left to draw for.
                if (!AllowCloseWindow) {
                    CGRect rtCurrentDisplay = currScreenDisplay;
                    showviewScreenshot(rtCurrentDisplay, RealRotation, "WindowDidExitFullScreen", true);
                }
                // Clearing the saved frame to CGRect.Empty shows that no full-screen screen frame
                // is in effect any more.
                _currentScreenFrame = CGRect.Empty;
                processingCount--;
            };
            return delegateWindow;
        }

        /// <summary>
        /// Rebuilds the windowed layout after full screen. It forces fit-size mode back on,
        /// collapses and removes the full-screen panels, and puts viewMain and viewTools back under
        /// the title view. When setFrame is true it also sizes the window to the current display
        /// and redraws the screenshot. When fromDelegate is false, viewDevices is left where it is.
        /// </summary>
        private void afterExitFullScreen(bool setFrame, bool fromDelegate) {
            _isFullScreen = false;
            // -1 means no other exit path was chosen, so the exit is logged as an Esc-key exit.
            if (_exitFullMode == -1) {
                TD.Shares.Collect(_device, AirModelKey.MainWindow, AirModelKey.ClickEscExitFullScreen);
            }
            // Full screen may have been left in fill mode. Windowed mode always starts in fit
            // mode, so the fit button images are reset along with the flag.
            if (!_isFitSize) {
                _isFitSize = true;
                setbtnFullFixScreenState(_isFitSize);
            }
            // Passing isFullScreen false takes the branch that only removes viewFullTools and
            // viewFullCrop. _isShowFullTools is cleared only when fromDelegate is true.
            showFullTools(false, false, false, fromDelegate, null, "afterExitFullScreen");
            if (fromDelegate) {
                viewDevices.RemoveFromSuperview();
                viewTools.RemoveFromSuperview();
            }
            viewMain.RemoveFromSuperview();
            NSView view = Window.TitleView;
            CGRect rect = view.Frame;
            view.AddSubview(viewMain);
            // Same layout that initWindow builds. For example, a 900×600 title view with a
            // 60-point toolbar and a 40-point title gives viewMain (60, 0, 840, 560) and viewTools
            // (0, 0, 60, 560).
            viewMain.Frame = new CGRect(new CGPoint(_cntToolbarWidth, 0), new CGSize(rect.Width - _cntToolbarWidth, rect.Height - _cntTitleHeight));
            view.AddSubview(viewTools);
            viewTools.Frame = new CGRect(CGPoint.Empty, new CGSize(_cntToolbarWidth, rect.Height - _cntTitleHeight));

            if (setFrame) {
                CGRect screenRect = currScreenDisplay;
                // CGSize.Empty is passed as the size argument, and the display rectangle is used
                // for both the frame and the screenshot redraw.
                setWindowFrame(screenRect, CGSize.Empty, false,"afterExitFullScreen");
                showviewScreenshot(screenRect, RealRotation, "afterExitFullScreen", true);
            }
        }
        /// <summary>
        /// Switches the fit/fill button between two image sets. True shows the "original" images
        /// with the scale tooltip, and false shows the "full" images with the fit tooltip.
        /// btnFullFixScreen must be a tbSpecialButton, because the as cast gives null otherwise and
        /// the next line throws.
        /// </summary>
        private void setbtnFullFixScreenState(bool state) {
            tbSpecialButton btn = btnFullFixScreen as tbSpecialButton;
            btn.AllowMouseDownBackground = false;
            btn.AllowMouseHoverBackground = false;
            btn.ImageSize = _toolButtonSize;
            if (state) {
                btn.MouseHoverImage = ResourcesHelper.GetImage("cast_fullscreen_original_hover.png");
                btn.MouseExitImage = ResourcesHelper.GetImage("cast_fullscreen_original.png");
                btn.DisabledImage = NSImage.LocalImage("cast_fullscreen_original_disable.png");
                btn.ToolTip = "rs_screenshare_scalebutton_tip".LocalString();
            } else {
                btn.MouseHoverImage = ResourcesHelper.GetImage("cast_fullscreen_full_hover.png");
                btn.MouseExitImage = ResourcesHelper.GetImage("cast_fullscreen_full.png");
                btn.DisabledImage = NSImage.LocalImage("cast_fullscreen_full_disable.png");
                btn.ToolTip = "AirMirror.Button.Fit".LocalString();
            }
            btn.NeedsDisplay = true;
        }
        /// <summary>
        /// Shows the put-away images when the full-screen panel is expanded and the expand images
        /// when it is collapsed. showFullTools calls this on every show or hide.
        /// </summary>
        private void setbtnShowToolsState(bool showTools) {
            tbSpecialButton btn = btnShowTools as tbSpecialButton;
            btn.AllowMouseDownBackground = false;
            btn.AllowMouseHoverBackground = false;
            if (showTools) {
                btn.MouseHoverImage = ResourcesHelper.GetImage("btn_putaway_hover.png");
                btn.MouseExitImage = ResourcesHelper.GetImage("btn_putaway.png");
                btn.DisabledImage = NSImage.LocalImage("btn_putaway_disable.png");
            }else {
                btn.MouseHoverImage = ResourcesHelper.GetImage("btn_expand_hover.png");
                btn.MouseExitImage = ResourcesHelper.GetImage("btn_expand.png");
                btn.DisabledImage = NSImage.LocalImage("btn_expand_disable.png");
            }
            btn.NeedsDisplay = true;
        }
        private void createHideToolsTimer() {
        }
        private void showFullToolPopupTip() {
        }
        /// <summary>
        /// Lays out the full-screen crop badge from left to right: image, then a separator 8 points
        /// after it, then the device name 8 points after the separator. The name is at most 200
        /// points wide and 22 high. The badge width is the image's left inset twice, plus the image
        /// and name widths, plus _cntSelectedFontSize. For example, left 6, image 20 and a name
        /// measuring 250 (capped to 200) give 12 + 20 + 200 + _cntSelectedFontSize.
        /// </summary>
        private void setviewFullCrop(AirDevice device) {
            lineFullCrop.ToObject<tbLine>().LineColor = ThemeColor.WhiteColor;
            CGRect rect = lineFullCrop.Frame;
            lineFullCrop.Frame = new CGRect(imgFullCrop.Frame.Left + imgFullCrop.Frame.Width + 8, rect.Y, rect.Width, rect.Height);
            lblFullDeviceName.StringValue = device.DisplayName;
            lblFullDeviceName.SizeToFit();
            rect = lblFullDeviceName.Frame;
            nfloat width = rect.Width;
            if (rect.Width > 200) {
                width = 200;
            }
            lblFullDeviceName.Frame = new CGRect(lineFullCrop.Frame.Left + 8, rect.Y, width, 22);
            rect = viewFullCrop.Frame;
            viewFullCrop.Frame = new CGRect(rect.Left, rect.Y, imgFullCrop.Frame.Left * 2 + imgFullCrop.Frame.Width + lblFullDeviceName.Frame.Width + _cntSelectedFontSize, rect.Height);
        }
        /// <summary>
        /// Shows or hides the floating full-screen tool panel. Always runs on the main thread,
        /// re-posting itself when called from another thread. Exceptions are logged and swallowed,
        /// and processingCount is lowered in finally so it stays balanced.
        /// </summary>
        private void showFullTools(bool state, bool isFullScreen, bool isAnimator = false, bool fromDelegate = true, NSView superView = null, string fromModule = "") {
            if (!NSThread.IsMain) {
                BeginInvokeOnMainThread(() => {
                    showFullTools(state, isFullScreen, isAnimator, fromDelegate, superView, fromModule);
                });
                return;
            }

            // The increment comes after the thread check, so a call re-posted to the main thread
            // counts once and not twice.
            try {
                processingCount++;

                // Only delegate-driven calls update the remembered state. Other callers can change
                // what is shown without changing _isShowFullTools.
                if (fromDelegate) {
                    _isShowFullTools = state;
                }
                // Expanding the panel hides the expand tip first, because setTipAlpha(true) sets
                // its alpha to 0.
                if(state)
                    setTipAlpha(true);
                NSView parentView = superView ?? viewMain;
                //更改折叠按钮的图片
                setbtnShowToolsState(state);
                if (!isFullScreen) {
                    viewFullTools.RemoveFromSuperview();
                    viewFullCrop.RemoveFromSuperview();
                }else {
                    // The panel is detached before it is inserted again, so each call places it
                    // fresh within parentView, ordered just above viewScreenshot.
                    viewFullTools.RemoveFromSuperview();
                    if (viewFullTools.Superview == null || viewFullTools.Superview != parentView) {
                        parentView.AddSubview(viewFullTools, NSWindowOrderingMode.Above, viewScreenshot);
                    }
                    // The crop badge is added to viewScreenshot only once and is pinned 6 points
                    // from its origin.
                    if (viewFullCrop.Superview == null) {
                        viewScreenshot.AddSubview(viewFullCrop);
                        viewFullCrop.SetFrameOrigin(new CGPoint(6, 6));
                    }
                    //让左下角的折叠按钮位置固定
                    CGRect rtSupViewFrame = parentView.Frame;
                    // The panel uses _maxToolsSize when expanded and _minToolsSize when collapsed.
                    // The x value parent width - panel width + 6 puts the right edge 6 points past
                    // the parent width for either size, so only the left edge moves. For example,
                    // in a 1440×900 parent with a 400×44 panel, the origin is (1046, 852).
                    CGSize newSize = state ? _maxToolsSize : _minToolsSize;
                    // The y value uses the panel's current height, read before the new size is
                    // applied.
                    CGPoint originalPoint = new CGPoint((rtSupViewFrame.Width - newSize.Width + 6), rtSupViewFrame.Height - viewFullTools.Frame.Height - 4);
                    if (isAnimator) {
                        // Animates through the Animator proxy over 0.4 seconds. Without animation
                        // the frame is set at once.
                        WinHelper.AnimatorView(() => {
                            viewFullTools.Animator.Frame = new CGRect(originalPoint, newSize);
                        }, 0.4f);
                    } else {
                        viewFullTools.Frame = new CGRect(originalPoint, newSize);
                    }
                    // The panel contents are relaid out after each resize in full screen.
                    resetFullTools();
                }
            }catch(Exception ex) {
                Log.Warning(ex, "showTools");
            }finally {
                processingCount--;
            }
        }
        /// <summary>
        /// Shows or hides the "expand tools" bubble. It only applies in full screen while the panel
        /// is collapsed; otherwise the tip is hidden at once and the method returns.
        /// </summary>
        private void setFullToolPopupTip(bool hidden, bool isAnimator = true) {
            if (!_isFullScreen || _isShowFullTools) {
                setTipAlpha(true);
                return;
            }
            if (!hidden) {
                // Showing the tip also records that the first full-screen tip has been shown.
                AirConfig.Shares.SetFirstShowFullScreen();
                lblFullPopTip.StringValue = "Common_Popup_Expand_Tips".LocalString();
                // Measures the localized text at 200 points wide. The bubble grows by whatever the
                // text needs beyond 20 points: a 40-point label gives height 20 and a 237×106
                // bubble.
                CGRect rtLabel = lblFullPopTip.TextBounds(200, 300);
                nfloat height = rtLabel.Height - 20;
                CGSize size = new CGSize(237, 86 + height);
                // The background is a nine-part image, so the corners keep their shape at any
                // bubble height.
                NSImage backgroundImage = NSImage.LocalImage("pic_popbg.png").GetNinePartImage(new CGRect(CGPoint.Empty, size), "l=40,t=40,r=80,b=30");
                CGRect rtWindow = viewScreenshot.Frame;
                imgFullPopTip.Image = backgroundImage;
                // The bubble sits 60 points in from the right edge of viewScreenshot, at y 135.
                imgFullPopTip.Frame = new CGRect(rtWindow.Width - size.Width - 60, 135, size.Width, size.Height);
                size = new CGSize(200, height + 20);
                // The label is centered vertically in the bubble. In the 40-point example the
                // label is 200×40 at x = width - 270 and y = 135 + (106 - 40) / 2 = 168, rounded
                // by ToInt.
                lblFullPopTip.Frame = new CGRect(rtWindow.Width - size.Width - 70, imgFullPopTip.Frame.Y + (imgFullPopTip.Frame.Height - size.Height) / 2, size.Width, size.Height).ToInt();
            }
            if (isAnimator) {
                // Fades the tip over one second. The Animator proxies in setTipAlpha animate
                // inside this context.
                WinHelper.AnimatorView(() => {
                    setTipAlpha(hidden);
                }, 1f);
            } else {
                setTipAlpha(hidden);
            }
        }
        /// <summary>
        /// Sets the label, bubble and background alphas together through their Animator proxies, so
        /// they fade when called inside an animation block: true gives 0 and false gives 1.
        /// </summary>
        private void setTipAlpha(bool hidden) {
            lblFullPopTip.Animator.AlphaValue = hidden ? 0 : 1;
            imgFullPopTip.Animator.AlphaValue = hidden ? 0 : 1;
            imgFullPopTipBg.Animator.AlphaValue = hidden ? 0 : 1;
        }
        /// <summary>
        /// Toggles the device-list button between the back images (list shown) and the next images
        /// (list hidden).
        /// </summary>
        private void setbtnShowDevices(bool isShown) {
            tbSpecialButton btn = btnShowDevices.ToObject<tbSpecialButton>();
            btn.AllowMouseDownBackground = false;
            btn.AllowMouseHoverBackground = false;
            btn.ImageSize = _toolButtonSize;
            if (isShown) {
                btn.MouseHoverImage = ResourcesHelper.GetImage("ic_back_hover.png");
                btn.MouseExitImage = ResourcesHelper.GetImage("ic_back.png");
                btn.DisabledImage = NSImage.LocalImage("ic_back_disabledisable.png");
            } else{
                btn.MouseHoverImage = ResourcesHelper.GetImage("ic_next_hover.png");
                btn.MouseExitImage = ResourcesHelper.GetImage("ic_next.png");
                btn.DisabledImage = NSImage.LocalImage("ic_next_disable.png");
            }
            btn.NeedsDisplay = true;
        }

        /// <summary>
        /// Handles hover over the title image: true means the pointer entered and false means it
        /// left. The network status popover is built on the first hover and reused after that.
        /// Hovering again while it is shown does nothing. Transient behavior also lets AppKit close
        /// it on outside clicks. Errors are logged and not rethrown.
        /// </summary>
        private void titleView_MouseEnterTitleImage(object sender, bool e) {
            try {
                if (e) {
                    if (_popoverNetworkStatus?.Shown ?? false) {
                        return;
                    }
                    TBTitleView titleView = (sender as TBTitleView);

                    if (_popoverNetworkStatus == null) {
                        _popoverNetworkStatus = new tbNSPopover();
                        NSViewController viewController = new NSViewController();
                        NSColor color = ThemeColor.LightYellowColor;
                        // The content view and the popover view share one color, so the popover
                        // arrow matches the content.
                        viewNetworkStatus.ToObject<WhiteView>().BackgroundColor = color;
                        viewController.View = new tbPopoverView(viewNetworkStatus.Frame, color);
                        viewController.View.AddSubview(viewNetworkStatus);
                        _popoverNetworkStatus.ContentViewController = viewController;
                        _popoverNetworkStatus.Behavior = NSPopoverBehavior.Transient;
                        _popoverNetworkStatus.Animates = true;
                    }
                    // The popover is anchored to the title image rectangle on the title view's
                    // MinY edge.
                    _popoverNetworkStatus.Show(titleView.TitleImageRect, titleView, NSRectEdge.MinYEdge);
                } else {
                    _popoverNetworkStatus?.Close();
                }
            }catch(Exception ex) {
                Log.Warning(ex, "titleView_MouseEnterTitleImage");
            }
        }
        /// <summary>
        /// Gives an assist button a white background with hover and press fills, an image inset by
        /// _cntPageTitleFontSize, and an 8-point gap before the title. The button must be a
        /// tbSpecialButton, because every line casts it.
        /// </summary>
        private void setbtnAssist(NSButton button, string imageName, string title) {
            (button as tbSpecialButton).AllowMouseDownBackground = true;
            (button as tbSpecialButton).MousePressBackgroundColor = ThemeColor.FromRgba(226, 229, 232);
            (button as tbSpecialButton).AllowMouseHoverBackground = true;
            (button as tbSpecialButton).MouseHoverBackgroundColor = ThemeColor.FromRgba(243, 243, 243);
            (button as tbSpecialButton).NormalBackgroundColor = ThemeColor.WhiteColor;
            (button as tbSpecialButton).AllowDrawBackground = true;
            (button as tbSpecialButton).ImageLeft = _cntPageTitleFontSize;
            (button as tbSpecialButton).Image = NSImage.LocalImage(imageName);
            (button as tbSpecialButton).Title = title;
            (button as tbSpecialButton).NormalTextColor = ThemeColor.BlackTextColor;
            (button as tbSpecialButton).MouseHoverTextColor = ThemeColor.BlackTextColor;
            (button as tbSpecialButton).Font = ThemeFont.SystemFontOfSize(_cntNormalFontSize);
            (button as tbSpecialButton).ImageTextSplitWidth = 8;
            (button as tbSpecialButton).TextTopAdjust = -2;
            (button as tbSpecialButton).NeedsDisplay = true;
        }
        /// <summary>
        /// isInitial applies the fixed images, title and colors once. Every call sets the selection
        /// look: a selected button uses the selected font size and a TextTopAdjust of 2, and an
        /// unselected one uses the normal size and 1. The three selectors below follow the same
        /// pattern.
        /// </summary>
        private void setbtnSelectCastPlay(bool isSelected, bool isInitial = false) {
            tbSpecialButton btn = btnSelectCastPlay as tbSpecialButton;
            if (isInitial) {
                btn.AllowMouseDownBackground = false;
                btn.AllowMouseHoverBackground = false;
                btn.AddHandCursor = true;
                btn.MouseHoverImage = ResourcesHelper.GetImage("cast_wireless_hover.png");
                btn.MouseExitImage = ResourcesHelper.GetImage("cast_wireless.png");
                btn.DisabledImage = NSImage.LocalImage("cast_wireless.png");
                btn.SelectedImage = NSImage.LocalImage("cast_wireless_selected.png");
                btn.Title = "Cast_Select_CastPlay_Text".LocalString();
                btn.NormalTextColor = ThemeColor.SmokeBlackColor;
                btn.SelectedTextColor = ThemeColor.GreenColor;
                btn.MouseHoverTextColor = ThemeColor.BlackTextColor;
                btn.ImageTextSplitWidth = 5;
            }
            btn.Font = isSelected ? ThemeFont.SystemFontOfSize(_cntSelectedFontSize) : ThemeFont.SystemFontOfSize(_cntNormalFontSize);
            btn.TextTopAdjust = isSelected ? 2 : 1;
            btn.IsSelected = isSelected;
            btn.NeedsDisplay = true;
        }
        /// <summary>
        /// Same pattern as setbtnSelectCastPlay, with the AirPlay images and title.
        /// </summary>
        private void setbtnSelectAirPlay(bool isSelected, bool isInitial = false) {
            tbSpecialButton btn = btnSelectAirPlay as tbSpecialButton;
            if (isInitial) {
                btn.AllowMouseDownBackground = false;
                btn.AllowMouseHoverBackground = false;
                btn.AddHandCursor = true;
                btn.MouseHoverImage = ResourcesHelper.GetImage("cast_airplay_hover.png");
                btn.MouseExitImage = ResourcesHelper.GetImage("cast_airplay.png");
                btn.DisabledImage = NSImage.LocalImage("cast_airplay.png");
                btn.SelectedImage = NSImage.LocalImage("cast_airplay_selected.png");
                btn.Title = "Cast_Select_AirPlay_Text".LocalString();
                btn.NormalTextColor = ThemeColor.SmokeBlackColor;
                btn.SelectedTextColor = ThemeColor.GreenColor;
                btn.MouseHoverTextColor = ThemeColor.BlackTextColor;
                btn.ImageTextSplitWidth = 5;
            }
            btn.Font = isSelected ? ThemeFont.SystemFontOfSize(_cntSelectedFontSize) : ThemeFont.SystemFontOfSize(_cntNormalFontSize);
            btn.TextTopAdjust = isSelected ? 2 : 1;
            btn.IsSelected = isSelected;
            btn.NeedsDisplay = true;
        }
        /// <summary>
        /// Same pattern, with the cast-to images and the PC cast title.
        /// </summary>
        private void setbtnSelectLivePlay(bool isSelected, bool isInitial = false) {
            tbSpecialButton btn = btnSelectLivePlay as tbSpecialButton;
            if (isInitial) {
                btn.AllowMouseDownBackground = false;
                btn.AllowMouseHoverBackground = false;
                btn.AddHandCursor = true;
                btn.MouseHoverImage = ResourcesHelper.GetImage("cast_castto_hover.png");
                btn.MouseExitImage = ResourcesHelper.GetImage("cast_castto.png");
                btn.DisabledImage = NSImage.LocalImage("cast_castto.png");
                btn.SelectedImage = NSImage.LocalImage("cast_castto_selected.png");
                btn.Title = "Cast_PCcast_Btn".LocalString();
                btn.NormalTextColor = ThemeColor.SmokeBlackColor;
                btn.SelectedTextColor = ThemeColor.GreenColor;
                btn.MouseHoverTextColor = ThemeColor.BlackTextColor;
                btn.ImageTextSplitWidth = 5;
            }
            btn.Font = isSelected ? ThemeFont.SystemFontOfSize(_cntSelectedFontSize) : ThemeFont.SystemFontOfSize(_cntNormalFontSize);
            btn.TextTopAdjust = isSelected ? 2 : 1;
            btn.IsSelected = isSelected;
            btn.NeedsDisplay = true;
        }
        /// <summary>
        /// Same pattern, with the USB images and title.
        /// </summary>
        private void setbtnSelectUsbPlay(bool isSelected, bool isInitial = false) {
            tbSpecialButton btn = btnSelectUsbPlay as tbSpecialButton;
            if (isInitial) {
                btn.AllowMouseDownBackground = false;
                btn.AllowMouseHoverBackground = false;
                btn.AddHandCursor = true;
                btn.MouseHoverImage = ResourcesHelper.GetImage("cast_usb_hover.png");
                btn.MouseExitImage = ResourcesHelper.GetImage("cast_usb.png");
                btn.DisabledImage = NSImage.LocalImage("cast_usb.png");
                btn.SelectedImage = NSImage.LocalImage("cast_usb_selected.png");
                btn.Title = "Cast_Tab_USB".LocalString();
                btn.NormalTextColor = ThemeColor.SmokeBlackColor;
                btn.SelectedTextColor = ThemeColor.GreenColor;
                btn.MouseHoverTextColor = ThemeColor.BlackTextColor;
                btn.ImageTextSplitWidth = 5;
            }
            btn.Font = isSelected ? ThemeFont.SystemFontOfSize(_cntSelectedFontSize) : ThemeFont.SystemFontOfSize(_cntNormalFontSize);
            btn.TextTopAdjust = isSelected ? 2 : 1;
            btn.IsSelected = isSelected;
            btn.NeedsDisplay = true;
        }
        /// <summary>
        /// Applies colors, fonts and images to the window's controls and puts each button in its
        /// starting state. It then picks the initial view and connection selector, and starts the
        /// microphone and network checks.
        /// </summary>
        private void initControls() {
            viewFullTools.ToObject<WhiteView>().CornerRadius = 4;
            viewFullTools.ToObject<WhiteView>().BackgroundColor = ThemeColor.TipBackgroundColor;
            viewFullCrop.ToObject<WhiteView>().CornerRadius = 4;
            viewFullCrop.ToObject<WhiteView>().BackgroundColor = ThemeColor.TipBackgroundColor.ColorWithAlphaComponent(0.4f);
            chkCtrlNotShow.Font = ThemeFont.SystemFontOfSize(12);
            lblFailTitle.TextColor = ThemeColor.BlackTextColor;
            lblFailTip.TextColor = ThemeColor.LightBlackColor;
            lblConnectTip.TextColor = ThemeColor.BlackTextColor;
            lblFullDeviceName.TextColor = ThemeColor.WhiteColor;
            lineFull1.ToObject<tbLine>().LineColor = ThemeColor.WhiteColor;
            lineFull2.ToObject<tbLine>().LineColor = ThemeColor.WhiteColor;
            lineFull3.ToObject<tbLine>().LineColor = ThemeColor.WhiteColor;
            lblUsbDevice1.TextColor = ThemeColor.GrayTextColor;
            lblUsbDevice2.TextColor = ThemeColor.GrayTextColor;
            lblUsbDevice3.TextColor = ThemeColor.GrayTextColor;
            lblUserState.TextColor = ThemeColor.GrayTextColor;
            lblUserName.TextColor = ThemeColor.BlackTextColor;
            lblMail.TextColor = ThemeColor.GrayTextColor;
            lblMail.Font = ThemeFont.SystemFontRegular;
            lblUserAcctType.TextColor = ThemeColor.GrayTextColor;
            imgPerson.ToObject<ActionImageView>().AllowAddHandCursor = true;
            btnExitControlTip.Hidden = true;
            // Full-screen buttons start in the windowed state.
            setWindowFullscreenButtonsState(false);
            inittxtContent();
            showExitControlTip(true);
            setSelectTabButton();
            setbtnAddForm(false);
            setbtnDownArrow();
            setbtnAndroidScrOff();
            setbtnUpArrow();
            setbtnExitControlTip();
            setbtnHelp();
            setviewCtrlGuid();
            setbtnLogout();
            setbtnHowto();
            // The panel button starts from the remembered _isShowFullTools value, so it matches
            // the panel state.
            setbtnShowToolsState(_isShowFullTools);
            setbtnVoice(false);
            setbtnTurnLeft();
            setbtnVip();
            setbtnAddForm();
            setbtnSetting();
            setbtnMicrophone(false);
            setbtnSwitchCoordinates();
            setbtnPhoneSetting();
            setbtnNotify();
            // The anchor button shows as on whenever the window level is anything other than
            // Normal.
            setbtnAnchor(_windowLevel != NSWindowLevel.Normal);
            setbtnFullMicrophone(false);
            setbtnFullNotify();
            setbtnFullDownArrow();
            setbtnFullAndroidScrOff();
            setbtnFullUpArrow();
            setbtnFullHelp();
            setbtnFullTurnLeft();
            setbtnFullClose();
            setbtnFullPhoneSetting();
            setbtnFullFixScreenState(_isFitSize);
            setbtnFullSwitchCoordinates();
            // The QR code field first shows the empty share code. A real code is requested only
            // when _refreshQrCode is set.
            settxtQrCode(_cntEmptyShareCode);
            if (_refreshQrCode) {
                getShareCode(false);//获取分享码
            }
            // With no signed-in user the tool buttons are set up as non-VIP.
            resetToolButtons(airSocket.User?.IsVip ?? false);
            setToolButtonsState(false, "initControls");
            setControlStatus(false, true, true, false, false);
            currentView = viewInit;
            // Restores the selector for the last connection mode. An unknown value leaves
            // currentSelecter as it was.
            switch((AirDisplaySelecter)AirConfig.Shares.LastConnectMode) {
                case AirDisplaySelecter.AirPlay:
                    currentSelecter = viewAirPlay;
                    break;
                case AirDisplaySelecter.UsbPlay:
                    currentSelecter = viewUsbPlay;
                    break;
                case AirDisplaySelecter.CastPlay:
                    currentSelecter = viewCastPlay;
                    break;
                case AirDisplaySelecter.ShareCast:
                    currentSelecter = viewLivePlay;
                    break;
                default:
                    break;
            }
            // 弹框以是否勾选状态作为弹框依据外加当前权限状态为辅，点击投屏后是否弹框以授权流程为准
            if(AirConfig.Shares.MicrophoneAccessGranted == TCC_AccessGrantedEnum.Init) {
                // The state moves from Init to Unauthorized before the request, so the automatic
                // first-run request happens only once.
                AirConfig.Shares.MicrophoneAccessGranted = TCC_AccessGrantedEnum.Unauthorized;
                authorizeMicroPhoneUse(null, true);
            }
            // If the network is already down, the disconnected UI is applied at once and does not
            // wait for a reachability change.
            if (!SCNetworkReachability.Shares.NetworkIsConnected) {
                networkDisconnected();
            }
        }
        /// <summary>
        /// Creates the window delegate and configures the borderless-style window. It then builds
        /// the custom title view that hosts the close, minimize and full-screen buttons, the anchor
        /// button, viewMain and viewTools.
        /// </summary>
        private void initWindow() {
            // The launch time is stored in Unix milliseconds.
            _runTimestamp = DateTimeHelper.CurrentUnixMilliseconds;
            CGRect rtSubview = CGRect.Empty;
            NSWindow window = Window;
            TBWindowDelegate delegateWindow = initWinDelegate();
            _titleHeight = window.TitleHeight();

            window.AcceptsMouseMovedEvents = true;
            window.HasShadow = true;
            window.IsOpaque = false;
            window.MovableByWindowBackground = true;
            window.Delegate = delegateWindow;
            Window.Identifier = "castmain";
            window.Level = _windowLevel;
            // The window is released when closed.
            window.ReleasedWhenClosed = true;
            Window.Title = "";
            Window.Restorable = false;

            // Adds the gap between the custom title height and the system title height so the
            // content area keeps _contentSize. For example, 600 + (40 - 28) = 612.
            setContentSize(new CGSize(_contentSize.Width, _contentSize.Height + (_cntTitleHeight - _titleHeight)).ToInt());
            // The delegate's minimum size is the frame right after sizing, so the window cannot
            // shrink below its initial size.
            delegateWindow.MiniSize = window.Frame.Size;
            delegateWindow.AllowZoom = false;
            // Cascading is turned off so ToCenter decides the position.
            ShouldCascadeWindows = false;
            this.ToCenter();
            //创建标题栏
            string subTitle = "";
            string titleImageName = "";
            rtSubview = Window.Frame;
            // The title view covers the content height plus the custom title band. Close, Minimize
            // and FullScreen are the only standard buttons it draws.
            TBTitleView titleView = new TBTitleView(new CGSize(rtSubview.Width, _contentSize.Height + _cntTitleHeight), _cntTitleHeight, StandWindowButtonEnum.Close | StandWindowButtonEnum.Minimize | StandWindowButtonEnum.FullScreen) {
                BackgroundColor = ThemeColor.BackgroundColor,
                CornerRadius = 4,
                DrawLeftBar = false,
                DrawTitleBar = false,
                Title = "",
                TitleColor = ThemeColor.BlackTextColor,
                TitleFont = ThemeFont.SystemFontOfSize(14),
                DrawGarroVikLogo = false,
                TitleSplitHeight = 0,
                TitleImage = titleImageName.IsEmpty() ? null : NSImage.LocalImage(titleImageName),
                SubTitle = subTitle,
                TitleTopOffset = 1,
            };
            titleView.ButtonRect = titleView.NormalButtonRect;
            // The title view is installed first, and the buttons are wired and views added to it
            // afterwards.
            Window.SetTitleView(titleView, true);
            titleView.StandWindowButtonAction(StandWindowButtonEnum.Close, btnClose_Activated);
            titleView.StandWindowButtonAction(StandWindowButtonEnum.Minimize, btnMiniaturize_Activated);
            titleView.StandWindowButtonAction(StandWindowButtonEnum.FullScreen, btnFullscreen_Activated);
            titleView.MouseEnterTitleImage += titleView_MouseEnterTitleImage;
            titleView.AddSubview(btnAnchor);
            // Centers the anchor button vertically in the title band and uses the same gap as its
            // right margin. A 40-point band with a 24-point button gives a gap of 8, with origin y
            // = content height + 8.
            nfloat y = (_cntTitleHeight - btnAnchor.Frame.Height) / 2;
            btnAnchor.SetFrameOrigin(new CGPoint(titleView.Frame.Width - btnAnchor.Frame.Width - y, _contentSize.Height + y).ToInt());
            CGRect rect = titleView.Frame;
            titleView.AddSubview(viewMain);
            // The content area sits under the title band: viewMain starts after the toolbar
            // column, and viewTools takes the column at x 0. afterExitFullScreen rebuilds the same
            // layout.
            viewMain.Frame = new CGRect(new CGPoint(_cntToolbarWidth, 0), new CGSize(rect.Width - _cntToolbarWidth, rect.Height - _cntTitleHeight));
            titleView.AddSubview(viewTools);
            viewTools.Frame = new CGRect(CGPoint.Empty, new CGSize(_cntToolbarWidth, rect.Height - _cntTitleHeight));
            // The toolbar draws only a right border, which separates it from viewMain.
            viewTools.ToObject<WhiteView>().DrawLineBorder = DrawLineBorder_Enum.Right;
        }
    }
}
