/*
 * Displays a mirrored device's screen in the cast window and forwards keyboard input back to the
 * device. Incoming frames are queued, capped at five, and a ThreadManager worker is started or
 * woken for them. doTransAirMirrorScreenshot handles one frame on the main thread: it compares the
 * frame's rectangle and rotation with _rtDisplay, rebuilds the canvas through setDisplayCanvas and
 * showviewScreenshot when they differ, and then shows a copy of the image. A hidden text view
 * catches keystrokes and sends them to Android devices, either as Bluetooth keyboard events or as
 * IME text over the pipe web socket. Helpers enable the toolbar buttons, map window points to
 * device coordinates and hide or show the system cursor.
 */
using System;
using SeldeVia;
using AppKit;
using CoreGraphics;
using Foundation;
using Serilog;
using Serilog.Events;
using WebSocket4Net;
using System.Windows.Forms;

namespace GarroVik
{
	public partial class CastMainController : NSWindowController, ICWindow
    {
        /// <summary>
        /// Records the frame rotation and rebuilds _rtScreenDisplay and the window frame from the
        /// frame's display rectangle, then lays out the screenshot view through
        /// setFirstScreenshotStatus. Exceptions are logged rather than thrown.
        /// </summary>
        private void setDisplayCanvas (AirMirrorScreenshotArgs e)
		{
			// AppKit views may only be touched on the main thread. The method re-runs itself there
			// synchronously, and the return stops the calling thread from running the body a
			// second time.
			if (!NSThread.IsMain) {
                InvokeOnMainThread(() => {
                    setDisplayCanvas (e);
                });
                return;
            }
			
			try {
				currentRotation = e.Rotation;
                // PC devices react only when the aspect ratio changes. For example, 1920x1080
                // gives 1.777…, so a later 1280x720 frame has the same ratio and does not resize
                // the window.
                if (_device.IsPC ())
				{
					nfloat newScale = e.DisplayRect.Width / e.DisplayRect.Height;
					if (_imageZoomScale != newScale) {
						_imageZoomScale = newScale;
						_rtScreenDisplay = e.DisplayRect;
						setWindowFrame (_rtScreenDisplay, CGSize.Empty, true, "Rotation changed", 0f, 0f, false);
						setFirstScreenshotStatus (e.IsFirst ? e : null);
					}
				} else {
					var rtScreenDisplay = e.DisplayRect;
					
					// iOS cast play follows manualRotation, and other devices follow RealRotation.
					// For Left or Right the width and height are swapped at the origin, so a
					// 1080x2340 rectangle becomes 2340x1080.
					ScreenRotationEnum rotation = _device.IsiOSCastPlay () ? manualRotation : RealRotation;
					if (rotation == ScreenRotationEnum.Left || rotation == ScreenRotationEnum.Right) {
						_rtScreenDisplay = new CGRect(0, 0, rtScreenDisplay.Height, rtScreenDisplay.Width).ToInt();
					}
					else {
						_rtScreenDisplay = rtScreenDisplay;
					}

				    setWindowFrame(_rtScreenDisplay, CGSize.Empty, true, "Rotation changed", 0f, 0f, false);
					setFirstScreenshotStatus (e.IsFirst ? e : null);
				}
			} catch (Exception ex) {
				Log.Warning(ex, "setWindowFrame");
			}
		}
		
		/// <summary>
		/// Handles one frame: updates layout state, then shows the image. When disposed is true, e
		/// is disposed in finally, so the caller must not use it afterwards. The main-thread
		/// re-invoke passes the flag along.
		/// </summary>
		private void doTransAirMirrorScreenshot (AirMirrorScreenshotArgs e, bool disposed = true)
        {
			if (!NSThread.IsMain) {
                InvokeOnMainThread(() => {
                    doTransAirMirrorScreenshot (e, disposed);
                });
                return;
            }
            try {
				// Stays true only while this frame is processed, because finally clears it even on
				// failure.
				_isTransScreenshot = true;

				bool isFirst = false;
				// Runs for a first frame or while no display size is known yet. isFirst is true
				// only when _rtDisplay was empty before, so PC devices are centred and switched to
				// full screen once, not on every rectangle change.
				if (e.IsFirst || _rtDisplay.Size.IsEmpty) {
					if (_rtDisplay.IsEmpty || !_rtDisplay.Equals (e.DisplayRect))
					{
						isFirst = _rtDisplay.IsEmpty;
						_rtDisplay = e.DisplayRect;
						_rtScreenDisplay = e.DisplayRect;
						removeviewAuth ();
						setDisplayCanvas (e);
					}
					if (isFirst && _device != null && _device.IsPC()) {
                        this.ToCenter();
                        toggleFullScreen();
                    }
				}

				// After the block above, _rtDisplay already equals e.DisplayRect, so on that path
				// only a rotation change reaches this second setDisplayCanvas call.
				if (_currentRotation != e.Rotation || !_rtDisplay.Equals (e.DisplayRect)) {
					Log.Debug ("doTransAirMirrorScreenshot->Rotation:{0},DisplayRect:{1},Device:{2},RealRotation:{3}", e.Rotation, e.DisplayRect, _device?.Info, RealRotation);
					setDisplayCanvas (e);
				}
				// Kept so that the next frame compares against this frame's rectangle.
				_rtDisplay = e.DisplayRect;
				
				// The using disposes imgTemp, which can be the args' own image, so a copy is
				// stored. The displayImageObject setter disposes the previously shown image before
				// keeping the copy.
				using (var imgTemp = getImage (e)) {
					if (imgTemp.IsValid ()) {
						displayImageObject = (NSImage)imgTemp.Copy ();
						displayImage (displayImageObject);
					} else {
						Log.Debug ("AirMirrorWindowController->newScreenshot_CallBack imgTemp Invalid");
					}
				}
			} catch (Exception ex) {
				Log.Warning(ex, "transAirMirrorScreenshot");
			} finally {
				_isTransScreenshot = false;

				if (disposed) e.Dispose ();
			}
		}
		
		/// <summary>
		/// Sets the first screenshot.
		/// </summary>
		private void setFirstScreenshotStatus (AirMirrorScreenshotArgs e, bool setScreenshotView = true)
		{
			try {
                if (e != null && Window.Delegate != null) {
                    Window.Delegate.ToObject<TBWindowDelegate>().AllowsResize = true;
                }
			} catch (Exception ex) {
				Log.Warning(ex, "AirMirrorWindowController.setFirstScreenshotStatus");
			} finally {
				if (setScreenshotView) {
					showviewScreenshot (_rtScreenDisplay, RealRotation, "setFirstScreenshotStatus", true);
				}
			}
		}
		
		/// <summary>
		/// Reports whether the screenshot, scaled by screenZoomScale, fits viewMain. Title and
		/// status heights are zero here, so in full screen the available height is the view height
		/// minus 1. Trace: portrait, 1000x500, scale 0.5 gives height 500 and width 250; the result
		/// is false if viewMain is narrower than 500 or the available height is below 250.
		/// </summary>
		private bool checkScreenZoomScale (CGRect rtScreenshot, nfloat screenZoomScale)
		{
			var isPortrait = RealRotation == ScreenRotationEnum.Normal || RealRotation == ScreenRotationEnum.Flipped;
			nfloat topMenuHeightInWindow = _isFullScreen ? 1 : 0;
			nfloat statusHeight = 0;
			nfloat titleHeigt = 0;

			var scaleHeight = viewMain.Frame.Height - titleHeigt - statusHeight - topMenuHeightInWindow;
			var scaleWidth = viewMain.Frame.Width;

			nfloat height = 0f, width = 0f;

			if (!isPortrait) {
				height = rtScreenshot.Height * screenZoomScale;
				width = rtScreenshot.Width * screenZoomScale;
			} else {
				height = rtScreenshot.Width * screenZoomScale;
				width = rtScreenshot.Height * screenZoomScale;
			}

			if (scaleWidth < height || scaleHeight < width) {
				return false;
			}

			return true;
		}

		/// <summary>
		/// Fits the screenshot's aspect ratio into viewMain, optionally resizes the window to
		/// match, and centres the image view inside viewScreenshot. An empty rectangle returns at
		/// once, before the try, so the finally work does not run.
		/// </summary>
		private void showviewScreenshot (CGRect rtScreenshot, ScreenRotationEnum rotation, string fromMoudle = "", bool resize = false,
		                                      Action<CGRect> action = null,
                                              bool? resizeByWidth = null,
                                              bool? resizeByHeight = null)
		{
			if (rtScreenshot.IsEmpty)
			{
				return;
			}
			
			try {
				CGRect rtCanvas = CGRect.Empty;
				nfloat scaleHeight = 0, scaleWidth = 0, marginTop = 0, marginLeft = 0;
				nfloat screenshotHeight = rtScreenshot.Height;
				nfloat screenshotWidth = rtScreenshot.Width;
				
				CGRect winFrame = this.viewMain.Superview.Frame;
                // In full screen viewMain fills its superview. Windowed, it starts after the
                // toolbar width and loses the title height.
                this.viewMain.Frame = _isFullScreen ? new CGRect(CGPoint.Empty, winFrame.Size) : new CGRect(_cntToolbarWidth,0, winFrame.Width - _cntToolbarWidth, winFrame.Height - _cntTitleHeight).ToInt();
                CGRect themainFrame = this.viewMain.Frame;
                // In full screen the fit is computed against the whole screen rather than the
                // view.
                if (_isFullScreen)
                {
                    themainFrame = this.viewMain.Window.Screen.Frame;
                }

                // Rounding to four decimals keeps tiny floating-point differences from flipping
                // the width-or-height branch below.
                double screenshotScale = Math.Round((double)(screenshotWidth / screenshotHeight), 4);
				double themainScale = Math.Round((double)(themainFrame.Width / themainFrame.Height), 4);

				// resizeByHeight wins when both flags are true. Unless _isFitSize is set, each
				// branch caps the canvas at the screenshot's native size, so it is never enlarged.
				if (resizeByHeight == true)
				{
					scaleHeight = themainFrame.Height;
					if (!_isFitSize && scaleHeight > screenshotHeight) {
						scaleHeight = screenshotHeight;
					}
					scaleWidth = screenshotWidth / screenshotHeight * scaleHeight;
				}
				else if (resizeByWidth == true)
				{
					scaleWidth = themainFrame.Width;
					if (!_isFitSize && scaleWidth > screenshotWidth)
					{
						scaleWidth = screenshotWidth;
					}

					scaleHeight = screenshotHeight / screenshotWidth * scaleWidth;
				} else
				{
					// A screenshot wider in ratio than the frame is fitted to the frame's width:
					// 1920x1080 (1.7778) in 800x600 (1.3333) gives 800x450. Otherwise it is fitted
					// to height: 1080x2340 in 800x600 gives 600 high and about 276.9 wide.
					if (screenshotScale > themainScale) {
						scaleWidth = themainFrame.Width;
						if (!_isFitSize && scaleWidth > screenshotWidth)
						{
							scaleWidth = screenshotWidth;
						}

						scaleHeight = screenshotHeight / screenshotWidth * scaleWidth;
					} else {
						scaleHeight = themainFrame.Height;
						if (!_isFitSize && scaleHeight > screenshotHeight) {
							scaleHeight = screenshotHeight;
						}
						scaleWidth = screenshotWidth / screenshotHeight * scaleHeight;
					}
				}

				// Only windowed. When the canvas differs from viewMain, the window is resized to
				// the canvas and the canvas then takes viewMain's new frame, so the image fills
				// it.
				if(resize){
					if (!_isFullScreen)
					{
						if(scaleWidth != themainFrame.Width || scaleHeight != themainFrame.Height){
							CGRect scaledFrame = new CGRect (CGPoint.Empty, new CGSize (scaleWidth, scaleHeight));

							setWindowFrame (scaledFrame, CGSize.Empty, false, "showviewScreenshot", 0f, 0f, false);
							themainFrame = this.viewMain.Frame;
							scaleWidth = themainFrame.Width;
							scaleHeight = themainFrame.Height;
						}
					}
				}
				rtCanvas.Width = scaleWidth;
				rtCanvas.Height = scaleHeight;
				
				marginTop = (themainFrame.Height - rtCanvas.Height) / 2;
				marginLeft = (themainFrame.Width - rtCanvas.Width) / 2;
				
				// viewScreenshot takes the main frame's size, and the image is centred in it. A
				// 800x450 canvas in 800x600 gets marginTop 75 and marginLeft 0.
				viewScreenshot.Frame = new CGRect (CGPoint.Empty, themainFrame.Size);
                themainFrame = viewScreenshot.Frame;
				
				marginTop = (themainFrame.Height - rtCanvas.Height) / 2;
				marginLeft = (themainFrame.Width - rtCanvas.Width) / 2;
				
				displayImageView.Frame = new CGRect (marginLeft, marginTop, scaleWidth, scaleHeight).ToInt();

                // The callback receives the canvas size with a zero origin, not the centred frame.
                action?.Invoke(rtCanvas);
			} catch (Exception ex) {
				Log.Warning(ex, "showviewScreenshot");
			} finally {
				// Runs even after an exception: viewScreenshot becomes current and an active guide
				// is shown again.
				currentView = viewScreenshot;

				if (_currCtrlGuid != _cntNone) {
					showCtrlGuid (_currCtrlGuid, true, true, false);
				}
				
				if (!_isFullScreen && !_doToggleFullScreen && !_rtScreenDisplay.IsEmpty)
				{
					// Ratio of the laid-out screenshot width to the screen display width, for
					// example 1170/2340 = 0.5. It is updated only when windowed and not during a
					// full-screen toggle.
					_changedRate =  rtScreenshot.Width / _rtScreenDisplay.Width;
				}
			}
		}

		private NSView displayImageView => imgScreenshot;

		#region ICWindow
		/// <summary>
		/// _isSetWindowContentSize is true only while SetContentSize runs.
		/// </summary>
		private void setContentSize (CGSize size)
		{
			_isSetWindowContentSize = true;
			Window.SetContentSize (size);
			_isSetWindowContentSize = false;
		}
		
		/// <summary>
		/// The null-conditional makes this a no-op when no tip exists. Clearing the field means
		/// later calls do nothing.
		/// </summary>
		void hideGuidOptimize (string fromModule)
		{
            _guidOptimize?.HideTip (fromModule, null, 0);
			_guidOptimize = null;
		}

	    #endregion
	    
		/// <summary>
		/// Drops frames while the window is closing, sharing has not started, the queue field is
		/// null or no device is set. The first accepted frame also calls setRecvImage.
		/// </summary>
		private void airMirror_ScreenshotCallBack (object sender, AirMirrorScreenshotArgs e)
		{
			if (_isWillClose || !_startScreensharing || _queueOfScreenshot == null || _device == null) {
                Log.Debug ("_isWhenClose={0},_startScreensharing={1},_queueOfScreenshot={2},_device={3}", _isWillClose, _startScreensharing, _queueOfScreenshot == null ? "null" : "", _device == null ? "null" : _device.DeviceID);
				return;
			}

			try {
				if (!_recvImage) {
					setRecvImage (true, e);
				}

				// On iOS the optimisation guide is hidden once a frame arrives at the device's
				// reported resolution.
				if (_guidOptimize != null && _device.IsiOS ()) {
					if (e.ImageSize.Equals (_device.MirrorObject.DeviceResolution.Size)) {
						hideGuidOptimize (e.ImageSize.ToString ());
					}
				}

				// Once five or more frames are waiting, every queued frame is dequeued and
				// disposed before the new one is added. The queue therefore never holds more than
				// five frames, and the backlog restarts at one.
				if (queueOfScreenshot.Count >= 5) {
					AirMirrorScreenshotArgs origin = null;
					while (queueOfScreenshot.Count > 0) {
						if (queueOfScreenshot.TryDequeue (out origin)) {
							origin.Dispose ();
						}
					}
				}

				queueOfScreenshot.Enqueue (e);
				
				var threadKey = doAirMirrorScreenshotThreadKey;
				// The first frame registers the worker thread under the key. Later frames signal
				// _autoResetEvent to wake it.
				if (ThreadManager.Shares.GetItem (threadKey) == null) {
					ThreadManager.Shares.Add (threadKey, true, doAirMirrorScreenshot, null);
				} else {
					_autoResetEvent.Set ();
				}
			} catch (Exception ex) {
				Log.Warning(ex, "airMirror_ScreenshotCallBack");
			}
		}

		private void updatetbvDevices(AirMirrorScreenshotArgs e)
		{
		}
		
		private NSImage displayImageObject {
			get { return _displayImage; }
			// Disposes the previously shown image before storing the new one, so each replacement
			// frees the old frame.
			set
			{
				if (_displayImage != null) {
                    _displayImage?.DisposeEx();
					_displayImage = null;
				}

				_displayImage = value;
			}
		}

		#region button region
		/// <summary>
		/// Sets the tool buttons.
		/// </summary>
		private void setToolButtonsState(bool state, string fromModule = "")
		{
			if (!NSThread.IsMain) {
                BeginInvokeOnMainThread(() => {
                    setToolButtonsState(state, fromModule);
                });
                return;
            }
			
			btnVoice.Enabled = state && _device.IsCastPlay;
			btnMicrophone.Enabled = state && _device.IsCastPlay;
			btnVoiceMore.Enabled = state && _device.IsCastPlay;
			btnMicrophoneMore.Enabled = state && _device.IsCastPlay;
			btnTurnLeft.Enabled = state;
			btnFullscreen.Enabled = state;
			
			btnAndroidScrOff.Enabled = state;
			
			btnFullVoice.Enabled = state && _device.IsCastPlay;
			btnFullMicrophone.Enabled = state && _device.IsCastPlay;
			btnFullVoiceMore.Enabled = state && _device.IsCastPlay;
			btnFullMicrophoneMore.Enabled = state && _device.IsCastPlay;
			btnFullAndroidScrOff.Enabled = state;
			btnFullTurnLeft.Enabled = state;
			setControlButtonsState (state);
		}
		#endregion
		
		#region control
		/// <summary>
		/// Syncs the device's control and accessibility flags, logs the transition and refreshes
		/// every control button set. changed is computed before UseControl is modified. Turning
		/// control on always logs Success. Turning it off logs, shows the cursor and clears
		/// UseControl only if control was on, with useStopControl choosing the logged status.
		/// </summary>
		private void setControlStatus(bool controlStatus, bool setIsSelected = true, bool setAccessibilityOn = true, bool useStopControl = false, bool addtxtContent = false)
		{
			if (!NSThread.IsMain) {
                BeginInvokeOnMainThread(() => {
                    setControlStatus(controlStatus, setIsSelected, setAccessibilityOn, useStopControl, addtxtContent);
                });
                return;
            }
            try {
				bool changed = false;
				if (_device != null) {
					changed = controlStatus != _device.MirrorObject.UseControl;
                    if (setAccessibilityOn)
                    {
                        _device.MirrorObject.IsAccessibilityOn = controlStatus;
                    }
                    if (controlStatus) {
						_device.MirrorObject.SendControlLog (ControlStatusEnum.Success, 0, "");
						_device.MirrorObject.UseControl = true;
					} else {
						if (_device.MirrorObject.UseControl) {
							IsHideCursor = false;
							_device.MirrorObject.SendControlLog (useStopControl ? ControlStatusEnum.StopControl : ControlStatusEnum.CloseControl, 0, "");
							_device.MirrorObject.UseControl = false;
						}
					}
				}

				setControlButtonsState (controlStatus);
				setbtnControl (controlStatus, setIsSelected);
				setbtnFullControl (controlStatus, setIsSelected);
                resetToolButtons(airSocket.User?.IsVip ?? false, controlStatus);
				resetFullToolButtons (controlStatus, changed);
                setbtnAssistStatus(false);
                settxtContentState (addtxtContent);
            } catch (Exception ex) {
				Log.Warning(ex, "setControlStatus");
			}
		}

		/// <summary>
		/// When state is true, scrContent is added once inside the image view, 1 point high and
		/// fully transparent, then focus is requested on every call. Its top is 50 for cast play;
		/// otherwise it is a quarter of the device height (2400 gives 600), or half the view height
		/// when the resolution height is 0.
		/// </summary>
		private void settxtContentState (bool state)
		{
			try {
				if (state) {
					if (scrContent.Superview == null) { 
						var rtScreenshot = displayImageView.Frame;
						nfloat marginTop = _device.IsCastPlay ? 50 : ((_device.MirrorObject.DeviceResolution.Height == 0) ? rtScreenshot.Height / 2 : _device.MirrorObject.DeviceResolution.Height / 4);

						displayImageView.AddSubview (scrContent);
						scrContent.Frame = new CGRect (10, marginTop, (rtScreenshot.Width - 10), 1);
						scrContent.AlphaValue = 0;
					}
					BecomeResponder ();
				} else {
					scrContent.RemoveFromSuperview ();
				}
			} catch (Exception ex) {
				Log.Warning(ex, "settxtContentState");
			}
		}

		/// <summary>
		/// Only USB play changes tooltips. The windowed and full-screen voice and microphone
		/// buttons get the localized not-supported text.
		/// </summary>
		private void replaceButtonTip(bool isUsbPlay, bool isCastPlay, bool isAirPlay)
		{
			if (isUsbPlay) {
                btnVoice.ToolTip = "Cast_USB_nosupport".LocalString();
                btnMicrophone.ToolTip = "Cast_USB_nosupport".LocalString();

                btnFullVoice.ToolTip = "Cast_USB_nosupport".LocalString();
                btnFullMicrophone.ToolTip = "Cast_USB_nosupport".LocalString();
            }
		}

        /// <summary>
        /// txtContent is used as a tbTextView. Key, key-equivalent and flags events are hooked, and
        /// the caret is hidden. The delegate routes text changes to txtContent_TextChange and is
        /// set to not allow return and not allow menus.
        /// </summary>
        private void inittxtContent()
		{
			var txt = txtContent as tbTextView;

			txt.FlagsChangedEventHandler += txtContent_FlagsChanged;
			txt.KeyEquivalentEvent += txtContent_KeyEquivalent;
			txt.KeyEvent += txtContent_KeyEvent;
			txt.AllowsDrawInsertionPoint = false;

			var txtDelegate = new TBTextViewDelegate(txtContent, txtContent_TextChange, false);
			txtDelegate.AllowsNotReturn = true;
			txtDelegate.AllowMenus = false;
		}

		private void txtContent_FlagsChanged(object sender, NSEvent theEvent)
		{
			
		}

		/// <summary>
		/// Acts only for Android cast play with Bluetooth connected, and only when Command is the
		/// sole device-independent modifier, so Command with Shift does not match. Three key codes
		/// map to fixed strings, sent only while the device IME is on. The method always returns
		/// false.
		/// </summary>
		private bool txtContent_KeyEquivalent(object sender, NSEvent theEvent)
		{

			if (_device != null && _device.IsAndroidCastPlay()) {
				if (_device.BluetoothDevice?.IsConnected == true) {
					if ((theEvent.ModifierFlags & NSEventModifierMask.DeviceIndependentModifierFlagsMask) == NSEventModifierMask.CommandKeyMask) {
						var txt = string.Empty;
						switch (theEvent.KeyCode) {
						case 0:
							txt = "SA1";
							break;
						case 8:
							txt = "CC1";
							break;
						case 7:
							txt = "CX1";
							break;
						}

						if (txt.IsNotEmpty () && _device.MirrorObject.ImeStatusOn) {
							airSocket.CastClient.PipeWebSocket.SendRemoteSupportImeText (_device.RS_Key, txt);
						}
					}
				}
			}
			return false;
		}

        /// <summary>
        /// Acts only on key-down while the text view is empty, so special keys are forwarded only
        /// when no typed text is pending. Escape gets no IME text and can only go out as a
        /// Bluetooth key. The two delete codes send different strings.
        /// </summary>
        private void txtContent_KeyEvent (object sender, tbNSEventArgs e)
		{
            var txt = txtContent.Value;
            if (e.EventMask == NSEventMask.KeyDown && txt.Length == 0)
            {
                var isShiftKeyPressed = (e.EventArg.ModifierFlags & NSEventModifierMask.ShiftKeyMask) == NSEventModifierMask.ShiftKeyMask;
                var keyCode = Keys.None;
                var imeText = "";
                switch (e.EventArg.KeyCode)
                {
                    case 36:
                    case 0x4C: //小键盘Enter
                        keyCode = Keys.Enter;
                        imeText = "A\n";
                        break;
                    case 51: //已转换delete
					case 117: //脚下fn + delete
                        keyCode = Keys.Back;
                        imeText = e.EventArg.KeyCode == 51 ? "B1" : "D1";
                        break;
                    case 53: //已转换 Escape
                        keyCode = Keys.Escape;
                        break;
                    case 115: //Home
                        keyCode = Keys.Home;
                        imeText = "MH1";
                        break;
					case 119: //End
                        keyCode = Keys.End;
                        imeText = "ME1";
                        break;
                    case 123: //快捷方向键
                        keyCode = Keys.Left;
                        imeText = "ML1";
                        break;
                    case 124:
                        keyCode = Keys.Right;
                        imeText = "MR1";
                        break;
                    case 125:
                        keyCode = Keys.Down;
                        imeText = "MD1";
                        break;
                    case 126:
                        keyCode = Keys.Up;
                        imeText = "MU1";
                        break;
                }
                // USB play sends the mapped key over the Bluetooth keyboard, and Shift+Enter goes
                // as the text "\r\n" instead. Cast play sends the IME string only when it is
                // non-empty and the IME is on.
                if (_device.BluetoothDevice?.IsConnected == true && _device.IsAndroid())
                {
                    if (_device.IsUsbPlay)
                    {
                        if (keyCode != Keys.None)
                        {
                            if (keyCode == Keys.Enter && isShiftKeyPressed)
                            {
                                _device.BluetoothDevice.SendKeyboard(EventKeyboard.Down, new BluetoothKeyboardEventArgs("\r\n"));
                            }
                            else
                            {
                                _device.BluetoothDevice.SendKeyboard(EventKeyboard.Down, new BluetoothKeyboardEventArgs(keyCode) { Shift = isShiftKeyPressed });
                            }
                        }
                    }
                    else if(_device.IsCastPlay && imeText.IsNotEmpty() && _device.MirrorObject.ImeStatusOn)
                    {
                        airSocket.CastClient.PipeWebSocket.SendRemoteSupportImeText(_device.RS_Key, imeText);
                    }
                }
            }
		}

		/// <summary>
		/// Clears the text view, then forwards what was typed. Clearing keeps the view empty, which
		/// txtContent_KeyEvent requires before it forwards special keys. USB play sends the raw
		/// text; otherwise "A" is prefixed, so "h" goes out as "Ah". Nothing is sent without a
		/// connected Bluetooth device.
		/// </summary>
		private void txtContent_TextChange (object sender, EventArgs e)
		{
			try {
				var txt = txtContent.Value;
				if (txt.Length > 0 && _device != null && _device.IsAndroid ()) {
					if (_device.BluetoothDevice?.IsConnected == true) {
						txtContent.Value = "";

						var sendText = _device.IsUsbPlay ? txt : "A" + txt;
						if (_device.IsUsbPlay) {
							_device.BluetoothDevice.SendKeyboard (EventKeyboard.Down, new BluetoothKeyboardEventArgs (sendText));
						}
						else {
							if (_device.MirrorObject.ImeStatusOn && _device.IsCastPlay) {
								airSocket.CastClient.PipeWebSocket.SendRemoteSupportImeText (_device.RS_Key, sendText);
							}
						}
					}
				}
			} catch (Exception ex) {
				Log.Warning (ex, "txtContent_TextChange");
			}
		}

		/// <summary>
		/// Runs on the main thread and mirrors one state across windowed and full-screen control
		/// buttons. When enabling for iOS, the coordinate-switch selection is restored per device
		/// ID from AirConfig.
		/// </summary>
		private void setControlButtonsState (bool state)
		{
			if (!NSThread.IsMain) {
                BeginInvokeOnMainThread(() => {
                    setControlButtonsState (state);
                });
                return;
            }
			
			btnBack.Enabled = state;
			btnHome.Enabled = state;
			btnRecent.Enabled = state;
			btnNotify.Enabled = state;
			btnPhoneSetting.Enabled = state;
			btnHelp.Enabled = state;
			btnUpArrow.Enabled = state;
			btnDownArrow.Enabled = state;
			btnAssist.Enabled = state;
			btnSwitchCoordinates.Enabled = state;
			
			btnFullBack.Enabled = state;
			btnFullHome.Enabled = state;
			btnFullRecent.Enabled = state;
			btnFullNotify.Enabled = state;
			btnFullPhoneSetting.Enabled = state;
			btnFullHelp.Enabled = state;
			btnFullUpArrow.Enabled = state;
			btnFullDownArrow.Enabled = state;
			btnFullAssist.Enabled = state;
			btnFullSwitchCoordinates.Enabled = state;

            if (state && _device != null && _device.IsiOS())
            {
				btnSwitchCoordinates.ToObject<tbSpecialButton>().IsSelected = AirConfig.Shares.GetUsePlusCoordinatesOnIOS16(_device.DeviceID);
				btnFullSwitchCoordinates.ToObject<tbSpecialButton>().IsSelected = AirConfig.Shares.GetUsePlusCoordinatesOnIOS16(_device.DeviceID);
            }
        }
		
		#endregion
        
		/// <summary>
		/// Prefers the args' own image. Otherwise it wraps the CGImage at the display rectangle's
		/// size. Callers dispose the result.
		/// </summary>
		private NSImage getImage(AirMirrorScreenshotArgs e)
		{
			var image = e.Image;
			if (image == null)
			{
				image = new NSImage(e.CGImage, e.DisplayRect.Size);
			}

			return image;
		}

        /// <summary>
        /// Uses two colours when replaceText is given. After sizing to fit, a label wider than its
        /// superview minus _cntGuidTextSplitWidth is re-measured at that width with 300 as the
        /// height bound, and its width is forced to it. The label is centred horizontally, with its
        /// Y set to imgLink's Y minus the label height minus 10.
        /// </summary>
        private void setlblLink(string text, string replaceText)
		{
			if (replaceText.IsNotEmpty ()) {
                lblLink.SetAttribute(text, ThemeColor.SmokeBlackColor, ThemeFont.SystemFontOfSize(_cntPageTitleFontSize),
                    replaceText, ThemeColor.BlackTextColor, ThemeFont.SystemFontOfSize(_cntPageTitleFontSize),
                    lineBreakMode: NSLineBreakMode.ByWordWrapping, textAlignment: NSTextAlignment.Center);
			} else {
                lblLink.SetAttribute(text, ThemeColor.BlackTextColor, ThemeFont.SystemFontOfSize(_cntPageTitleFontSize),
                    lineBreakMode: NSLineBreakMode.ByWordWrapping, textAlignment: NSTextAlignment.Center);
			}
			lblLink.SizeToFit ();

			var rtTxt = lblLink.Frame;
			var rtSuperView = lblLink.Superview.Frame;
			nfloat maxWidth = rtSuperView.Width - _cntGuidTextSplitWidth;
			if (rtTxt.Width > maxWidth) {
				rtTxt = lblLink.TextBounds(maxWidth, 300);

				rtTxt.Width = maxWidth;
			}

			lblLink.Frame = new CGRect ((rtSuperView.Width - rtTxt.Width) / 2, imgLink.Frame.Y - rtTxt.Height - 10, rtTxt.Width, rtTxt.Height).ToInt();
		}

        /// <summary>
        /// Unsubscribes the socket, Bluetooth and config handlers only when _isClosedWindow is set.
        /// Otherwise the subscriptions stay.
        /// </summary>
        void window_WillClose(object sender, NSNotification notification)
		{
            if (!_isClosedWindow) return;
            if (_socket != null)
            {
                _socket.CallBack -= airSocket_CallBack;
            }
			MyBluetooth.ConnectChanged -= myBluetooth_ConnectChanged;
			AirConfig.Shares.PropertyChanged -= airConfig_PropertyChanged;
		}

		#region 操作
		/// <summary>
		/// Converts a window point to image-view coordinates, then scales it to the device
		/// resolution according to RealRotation. Normal, view 400x800, device 1080x2160, point
		/// (100,200) gives (270,1620). Any other rotation value returns (0,0).
		/// </summary>
		private CGPoint converttoDeviceScreenPoint (CGPoint locationPoint)
		{
			var viewPoint = displayImageView.ConvertPointFromView (locationPoint, null);
			var devicePoint = CGPoint.Empty;
			
			var displayRect = displayImageView.Frame;
			var ratation = RealRotation;
			var deviceWidth = _device.MirrorObject.DeviceResolution.Width;
			var deviceHeight = _device.MirrorObject.DeviceResolution.Height;
			switch (ratation) {
			case ScreenRotationEnum.Normal:
				devicePoint.X = deviceWidth * (viewPoint.X / displayRect.Width);
				devicePoint.Y = deviceHeight - deviceHeight * (viewPoint.Y / displayRect.Height);
				
				break;
			case ScreenRotationEnum.Right:
				devicePoint.X = deviceWidth * (viewPoint.Y / displayRect.Height);
				devicePoint.Y = deviceHeight * (viewPoint.X / displayRect.Width);
				break;
			case ScreenRotationEnum.Flipped:
				devicePoint.X = deviceWidth - deviceWidth * (viewPoint.X / displayRect.Width);
				devicePoint.Y = deviceHeight * (viewPoint.Y / displayRect.Height);
				break;
			case ScreenRotationEnum.Left:
				devicePoint.X = deviceWidth - deviceWidth * (viewPoint.Y / displayRect.Height);
				devicePoint.Y = deviceHeight - deviceHeight * (viewPoint.X / displayRect.Width);
				break;
			}
			
			return devicePoint;
		}

	    /// <summary>
	    /// Android returns the device resolution unchanged. Otherwise the result's size is the
	    /// image view's size, swapped for Left or Right per manualRotation, and its origin is the
	    /// point in that frame with Y measured from the top. Right, view 800x400, point (100,50):
	    /// size 400x800, origin (50,700), then Y becomes 800-700, giving (50,100,400,800).
	    /// </summary>
	    private CGRect converttoDeviceScreenRect(CGPoint locationPoint, bool convertPoint = true, bool isAndroid = false)
	    {
	        if (isAndroid)
	        {
                return _device.MirrorObject.DeviceResolution;
	        }
	        var imagePoint = convertPoint ? displayImageView.ConvertPointFromView(locationPoint, null) : locationPoint;
	        var dpSize = displayImageView.Frame.Size;
	        var ratation = this.manualRotation;

	        var dpWidth = dpSize.Width;
	        var dpHeight = dpSize.Height;

	        var origin = CGPoint.Empty;

	        switch (ratation)
	        {
	            case ScreenRotationEnum.Normal:
	                origin = imagePoint;
	                break;
	            case ScreenRotationEnum.Right:
	                dpWidth = dpSize.Height;
	                dpHeight = dpSize.Width;

	                origin.X = imagePoint.Y;
	                origin.Y = dpHeight - imagePoint.X;
	                break;
	            case ScreenRotationEnum.Flipped:
	                origin.X = dpWidth - imagePoint.X;
	                origin.Y = dpHeight - imagePoint.Y;
	                break;
	            case ScreenRotationEnum.Left:
	                dpWidth = dpSize.Height;
	                dpHeight = dpSize.Width;

	                origin.X = dpWidth - imagePoint.Y;
	                origin.Y = imagePoint.X;
	                break;
	        }

	        dpSize = new CGSize(dpWidth, dpHeight);
	        origin = new CGPoint(origin.X, dpSize.Height - origin.Y);
	        return new CGRect(origin, dpSize).ToInt();
	    }

        /// <summary>
        /// Raises _moveScreenCursor before moving the system cursor on the main display. Nothing
        /// here clears the flag.
        /// </summary>
        private void moveScreenCursor(CGPoint point)
        {
            _moveScreenCursor = true;
            CGDisplay.MoveCursor(CGDisplay.MainDisplayID, point);
        }

	    /// <summary>
	    /// Acts only on a real change, so each hide is paired with one show. Hiding shows the
	    /// exit-control tip and turns on mouse-move tracking in the image view. Showing reverses
	    /// both.
	    /// </summary>
	    public bool IsHideCursor
	    {
	        set
	        {
	            if (_hideCursor != value)
	            {
	                _hideCursor = value;
	                if (value)
	                {
	                    showExitControlTip(false);
	                }
	                else
	                {
                        hideExitControlTip();
	                }

	                if (displayImageView != null)
	                {
	                    displayImageView.ToObject<tbScreenshotImageView>().AllowsMouseMoved = value;
	                }

	                if (value)
	                {
	                    CGDisplay.HideCursor(CGDisplay.MainDisplayID);
	                }
	                else
	                {
	                    CGDisplay.ShowCursor(CGDisplay.MainDisplayID);
	                }
	            }
	        }
	        get { return _hideCursor; }
        }

	    #endregion
	}
}
