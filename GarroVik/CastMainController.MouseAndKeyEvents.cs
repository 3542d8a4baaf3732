/*
 * Sends mouse and keyboard input from the mirror window to the connected phone, and wires up the
 * window's controls. Mouse events from screenshotView reach imgScreenShot_MouseEvent, which picks
 * a route by device kind: Bluetooth touches for iOS (with edge checks from checkMouseIsValid),
 * SendMouseForAndroid for Android usbplay, or VNC touch events for Android drag gestures. Key
 * events come from the local monitors installed in initControlActions and go to keyEvent. keyEvent
 * handles the unlock hotkey, turns configured hotkeys into toolbar button clicks and forwards
 * other keys to the device. IsHideCursor is shared state: an iOS mouse down sets it and the unlock
 * hotkey clears it.
 */
using System;
using System.Collections.Concurrent;
using GarroVik;
using SeldeVia;
using AppKit;
using CoreGraphics;
using CoreMedia;
using Foundation;
using Mono.Data.Sqlite;
using Newtonsoft.Json;
using Serilog;
using SuperSocket.ClientEngine;

namespace GarroVik
{
	public partial class CastMainController : NSWindowController, ICWindow
	{
		#region 控制
		/// <summary>
		/// Returns false when a move or exit lands within 15 points of an edge of displayImageView.
		/// In that case it pulls the point 100 points back inside, moves the screen cursor there
		/// and sends the matching device point through SetPoint. Example: with a view width of 800
		/// and X = 790, oX becomes -5, X becomes 700 and the event is rejected. Events other than
		/// move and exit always pass.
		/// </summary>
		bool checkMouseIsValid (AirMouseEventArgs e)
		{
			var bValid = true;
			if (e.MouseEventType == MouseEventTypeEnum.MouseMove ||
			    e.MouseEventType == MouseEventTypeEnum.MouseExited)
			{
				var pt = e.Location;
				var p2image = Window.ContentView.ConvertPointToView (pt, displayImageView);
				
				nfloat oX = 0;
				nfloat oY = 0;
				
				var sizes = displayImageView.Bounds;
				CGRect displayFrame = displayImageView.Frame;
				
				nfloat distance = 15f;
				// oX and oY only record whether an edge was hit; the later code checks just
				// whether either is non-zero, not their sign.
				if (p2image.X <= distance)
				{
					oX = 5;
				}
				if (p2image.X >= sizes.Width - distance)
				{
					oX = -5;
				}
				if (p2image.Y <= distance)
				{
					oY = 5;
				}
				if (p2image.Y >= sizes.Height - distance)
				{
					oY = -5;
				}
          
				if (p2image.X <= distance)
				{
					// Outside full screen, the left-edge reset point also adds the toolbar width.
					p2image.X = 100 + (_isFullScreen ? 0 : _cntToolbarWidth);
				}
				else if (p2image.X >= sizes.Width - distance)
				{
					p2image.X = sizes.Width - 100;
				}
				
				if (p2image.Y <= distance)
				{
					p2image.Y = 100;
				}
				else if (p2image.Y >= sizes.Height - distance)
				{
					p2image.Y = sizes.Height - 100;
				}
				
				if (oX != 0 || oY != 0)
				{
					bValid = false;
					var basePoint = displayImageView.ConvertPointToBase (p2image);
					var screenPoint = Window.ConvertBaseToScreen (basePoint);
					
					// Flips Y against the screen height to turn Cocoa's bottom-left origin into a
					// top-left one; in full screen the image frame's X offset is added as well.
					screenPoint = new CGPoint ((_isFullScreen ? displayFrame.X : 0) + screenPoint.X, Window.Screen.Frame.Height - screenPoint.Y);
					
					moveScreenCursor (screenPoint);
					
					// The device point is computed from the corrected view point, not the original
					// one, so the phone's pointer stays with the moved cursor.
					var deviceRect = converttoDeviceScreenRect (p2image, !_isFullScreen, false);
					
					_device.BluetoothDevice.SetPoint (deviceRect.Location, true);
				}
			}
			
			return bValid;
		}
		
		#endregion
		
		/// <summary>
		/// Styles the control guide panel as an active dark blur that resizes with its superview,
		/// with white labels and an 18-point title.
		/// </summary>
		private void setviewCtrlGuid ()
		{
			var effectView = viewCtrlGuid.ToObject<NSVisualEffectView> ();
			effectView.Material = NSVisualEffectMaterial.Dark;
			effectView.BlendingMode = NSVisualEffectBlendingMode.WithinWindow;
			effectView.State = NSVisualEffectState.Active;
			effectView.AutoresizingMask = NSViewResizingMask.HeightSizable | NSViewResizingMask.WidthSizable;
			effectView.WantsLayer = true;
            
			lblCtrlGuidTitle.TextColor = ThemeColor.WhiteColor;
			lblCtrlGuidDescript.TextColor = ThemeColor.WhiteColor;
			lblCtrlGuidDescript2.TextColor = ThemeColor.WhiteColor;
			lblCtrlGuidDescript3.TextColor = ThemeColor.WhiteColor;
			lblCtrlGuidTitle.Font = ThemeFont.SystemFontOfSize (18);
			lblCtrlGuidDescript.Font = ThemeFont.SystemFontRegularThin;
			lblCtrlGuidDescript2.Font = ThemeFont.SystemFontRegularThin;
			lblCtrlGuidDescript3.Font = ThemeFont.SystemFontRegularThin;
		}

        /// <summary>
        /// Pans displayImageView inside viewScreenshot by the mouse movement since the last down or
        /// move, then clamps the new origin so the image does not leave gaps. Example: image width
        /// 1200, view width 800, origin X -350 and a drag of -100 give -450; since 450 + 800 &gt;
        /// 1200, X is clamped to 800 - 1200 = -400.
        /// </summary>
        private void movingScreenShotView(AirMouseEventArgs e)
        {
            int height = 0;
            switch (e.MouseEventType)
            {
                case MouseEventTypeEnum.MouseDown:
                    {
                        _ptLastMouseDown = e.Location;
                        break;
                    }
                case MouseEventTypeEnum.MouseMove:
                    {
                        nfloat offsetX = e.Location.X - _ptLastMouseDown.X;
                        nfloat offsetY = e.Location.Y - _ptLastMouseDown.Y;
                        CGPoint originPoint = displayImageView.Frame.Location;
                        CGSize imgSize = displayImageView.Frame.Size;
                        CGRect showFrame = viewScreenshot.Frame;
                        
                        originPoint = new CGPoint(originPoint.X + offsetX, originPoint.Y + offsetY);
                        
                        // A positive X would show a gap on the left. A wider image snaps to 0,
                        // while a narrower one keeps its current X.
                        if (originPoint.X > 0) //如果当前图片开始X坐标大于0，则重置到视图起始坐标
                        {
                            if (imgSize.Width > showFrame.Width)
                                originPoint.X = 0;
                            else
                                originPoint.X = displayImageView.Frame.Location.X;
                        }
                        if (originPoint.Y > 0 && imgSize.Height + height >= showFrame.Height)
                            originPoint.Y = 0 + height;
                        if (originPoint.Y > imgSize.Height + height) //如果当前图片开始Y坐标大于图片的高度，则重置到视图起始坐标，按Y轴递增
                            originPoint.Y = imgSize.Height + height;
                        // Stops the image's right edge from moving inside the view's right edge; a
                        // narrower image keeps its current X instead.
                        if (originPoint.X < 0 && (Math.Abs(originPoint.X) + showFrame.Width) > imgSize.Width) //如果当前图片结束X坐标小于图片当前X坐标，则重置图片开始X坐标到结束X坐标
                        {
                            if (imgSize.Width < showFrame.Width)
                                originPoint.X = displayImageView.Frame.Location.X;
                            else
                                originPoint.X = showFrame.Width - imgSize.Width;
                        }

                        if (originPoint.Y < 0 && (Math.Abs(originPoint.Y) + showFrame.Height) > imgSize.Height)
                            originPoint.Y = showFrame.Height - imgSize.Height;

                        // An image shorter than the view keeps its current Y, which overrides the
                        // Y clamps above.
                        if (imgSize.Height < showFrame.Height - height)
                            originPoint.Y = displayImageView.Frame.Location.Y;
                        // Storing the current point makes each move apply only the step since the
                        // previous event.
                        _ptLastMouseDown = e.Location;
                        displayImageView.SetFrameOrigin(originPoint);
                    }
                    break;
            }
        }

		#region 鼠标事件
		
		/// <summary>
		/// Routes one mouse event to the device. It does nothing while the window is closing, when
		/// there is no device, or when accessibility is off on the mirror object. On iOS it needs a
		/// connected Bluetooth device; the two Android routes are chosen by usbplay mode or by a
		/// supported drag gesture.
		/// </summary>
		void imgScreenShot_MouseEvent (object sender, AirMouseEventArgs e)
		{
			if (_isWillClose || _device == null || !_device.MirrorObject.IsAccessibilityOn) return;

			// A set _moveScreenCursor flag swallows exactly one event and is then cleared.
			if (_moveScreenCursor)
			{
				_moveScreenCursor = false;
				return;
			}

            var ble = _device.BluetoothDevice;
			if (ble?.IsConnected != true) return;
			if (_device.IsiOS())
			{
				// Outside click mode on IsOver1340 devices, the first mouse down hides the cursor,
				// sends a clear, starts the timer and is consumed. After that, events pass only
				// while the cursor is hidden and checkMouseIsValid accepts them.
				if (!ble.MouseModeClick && ble.IsOver1340)
				{
					if (e.MouseEventType == MouseEventTypeEnum.MouseDown && !IsHideCursor)
					{
						IsHideCursor = true;
						ble.SendClear(true); //cursor clear
						ble.StartTimer();
						return;
					}
					if (!IsHideCursor || !checkMouseIsValid (e))
						return;
				}
				if (e.MouseEventType == MouseEventTypeEnum.MouseExited)
					return;
				// Click mode ignores plain hover moves; only drags and scrolls go through.
				if (ble.MouseModeClick && e.MouseEventType == MouseEventTypeEnum.MouseMove 
					&& !e.IsMouseDragged && !e.IsScrollWhell)
					return;
				var rect = converttoDeviceScreenRect (e.Location, true, false);

				// TouchPress is the default, used for moves and drags.
				var touchType = EventTouch.TouchPress;
				// A scroll on IsOver1340 devices is only taken from a move event. ScrollY is
				// forced to -127 or 127 by its sign, and zero counts as positive.
				if (e.IsScrollWhell && ble.IsOver1340)
				{
					if (e.MouseEventType == MouseEventTypeEnum.MouseMove)
						touchType = EventTouch.TouchRoll;
					else
						return;
					if (e.ScrollY < 0)
                        e.ScrollY = -127;
					else
						e.ScrollY = 127;
				}
	          
				else if (e.MouseEventType == MouseEventTypeEnum.MouseDown)
				{
					touchType = EventTouch.TouchDown;
				}
				else if (e.MouseEventType == MouseEventTypeEnum.MouseUp)
				{
					touchType = EventTouch.TouchUp;
				}
	            
				if (touchType != EventTouch.TouchRoll)
				{
					ble.SendMouse (EventButton.Left, touchType, rect.Location, rect.Size, false);
				}
               
	            
				//如果在窗口外部，清理值
				if (e.MouseEventType == MouseEventTypeEnum.MouseUp && !e.IsInside)
				{
					ble.ResetCache ();
				}
			}
			// Android usbplay
			else if (_device.IsAndroid() && _device.IsUsbPlay)
			{
				// The Android usbplay route uses the same down, up and press mapping without the
				// hide-cursor or edge handling, and sends a device point rather than a rect.
				if (e.MouseEventType == MouseEventTypeEnum.MouseExited)
					return;
				
				var touchType = EventTouch.TouchPress;
				
				if (e.MouseEventType == MouseEventTypeEnum.MouseDown)
				{
					touchType = EventTouch.TouchDown;
				}
				else if (e.MouseEventType == MouseEventTypeEnum.MouseUp)
				{
					touchType = EventTouch.TouchUp;
				}
				var pt = converttoDeviceScreenPoint (e.Location);
				ble.SendMouseForAndroid (EventButton.Left, touchType, pt);
			}
			else if (e.IsMouseDragged && 
                     _device.CastType == CastTypeEnum.Screen &&
                     _device.MirrorObject.IsSupportGesture && _device.IsAndroid())
			{
				//发送VNC事件(双指滑动类型的)
				if (e.MouseEventType == MouseEventTypeEnum.MouseMove)
				{
					// Marks a move during a drag with CrossTime = 1.
					e.CrossTime = 1;
				}

				var pt = converttoDeviceScreenPoint (e.Location);
				var resolution = _device.MirrorObject.DeviceResolution;
				// The event is rewritten in device pixels before it is sent on.
				e.Location = pt.ToInt ();
				if (e.HasOtherPoint)
				{
					// A second finger is placed at the point reflected through the screen centre.
					// Example: for a 1080x2400 resolution the centre is (540,1200), so (300,1000)
					// gives (780,1400).
					var center = new CGPoint (resolution.Width / 2, resolution.Height / 2).ToInt ();
					nfloat x = pt.X, y = pt.Y;
				
					if (x < center.X)
					{
						x = center.X + (center.X - x);
					}
					else
					{
						x = center.X - (x - center.X);
					}
					if (y < center.Y)
					{
						y = center.Y + (center.Y - y);
					}
					else
					{
						y = center.Y - (y - center.Y);
					}
					e.OtherLocation = new CGPoint (x, y);
				}
				
				_device.MirrorObject.SendVncTouchEvent (e);
			}
		}

		#endregion
		
		#region 键盘事件
		/// <summary>
		/// Handles one monitored key down or key up event. It is ignored while the window is
		/// closing or inactive, and any exception is logged instead of thrown so the monitor keeps
		/// working.
		/// </summary>
		void keyEvent (NSEvent e, NSEventMask eventMask)
		{
			if (_isWillClose || !_isActivated)
			{
				Log.Debug ("CM.keyEvent->_isWhenClose={0},_isActivated={1},eventMask={2}", 
					_isWillClose, _isActivated, eventMask);
				return;
			}
			try
			{
				var keyValue = AirHotKeys.GetInputHotKey (e);
				
				if (IsHideCursor)
				{
					var unlockHotkey = AirConfig.Shares.UnlockMouseHotKey;
					// Unlocks the hidden cursor on the configured hotkey, or on Escape (key code
					// 53) when no hotkey is set. The key is consumed and goes no further.
					if (keyValue.Compare (unlockHotkey) ||
						(unlockHotkey.IsEmpty () && e.KeyCode == 53))
					{
						IsHideCursor = false;
						return;
					}
				}
				
				// Keys reach the device only when control is in use.
				if (_device != null && isUseControl)
				{
					// On key down, iOS gets the key through Bluetooth; on other devices the
					// controller becomes responder instead.
					if (Equals(eventMask, NSEventMask.KeyDown))
					{
						if (_device.IsiOS())
							_device.BluetoothDevice.SendKeyboard (EventKeyboard.Key, new BluetoothKeyboardEventArgs (e));
						else
							BecomeResponder ();
					}
					else
					{
						// On key up, configured hotkeys are checked in this order. The first match
						// clicks its toolbar button and returns, so a matched hotkey is never
						// forwarded as a key up.
						if (keyValue.IsNotEmpty ())
						{
							if (keyValue.Compare (AirConfig.Shares.BackHotKey))
							{
								btnBack.PerformClick (btnBack);
								return;
							}
							else if (keyValue.Compare (AirConfig.Shares.HomeHotKey))
							{
								btnHome.PerformClick (btnHome);
								return;
							}
							else if (keyValue.Compare (AirConfig.Shares.RecentHotKey))
							{
								btnRecent.PerformClick (btnRecent);
								return;
							}
							else if (keyValue.Compare (AirConfig.Shares.NoticeHotKey))
							{
								btnNotify.PerformClick (btnNotify);
								return;
							}
							else if (keyValue.Compare (AirConfig.Shares.ControlCenterHotKey))
							{
								btnPhoneSetting.PerformClick (btnPhoneSetting);
								return;
							}
							else if (keyValue.Compare (AirConfig.Shares.ScrollUpHotKey))
							{
								btnUpArrow.PerformClick (btnUpArrow);
								return;
							}
							else if (keyValue.Compare (AirConfig.Shares.ScrollDownHotKey))
							{
								btnDownArrow.PerformClick (btnDownArrow);
								return;
							}
						}
                        
						if (_device.IsiOS ())
							_device.BluetoothDevice.SendKeyboard (EventKeyboard.KeyUp, new BluetoothKeyboardEventArgs (e));
					}
				}
				
				// Escape leaves full screen unless it is also the unlock hotkey. This point is
				// reached only when no earlier branch returned.
				if (_isFullScreen && e.KeyCode == 53 && !keyValue.Compare (AirConfig.Shares.UnlockMouseHotKey))
				{
					toggleFullScreen ();
				}
			}
			catch (Exception ex)
			{
				Log.Warning (ex, "keyEvent");
			}
		}
		
		/// <summary>
		/// _doToggleFullScreen is true only for the duration of the synchronous ToggleFullScreen
		/// call.
		/// </summary>
		private void toggleFullScreen ()
		{
			_doToggleFullScreen = true;
			Window.ToggleFullScreen (null);
			_doToggleFullScreen = false;
		}
		
		#endregion
		#region 操作界面
		
		private void initControlActions ()
		{
			// Each monitor returns the event unchanged, so the app still handles the key after
			// keyEvent has seen it. The returned handles are kept in _keyDownObject and
			// _keyUpObject.
			_keyDownObject = NSEvent.AddLocalMonitorForEventsMatchingMask (NSEventMask.KeyDown,
				delegate (NSEvent theEvent)
				{
					keyEvent (theEvent, NSEventMask.KeyDown);
					return theEvent;
				});
            
			_keyUpObject = NSEvent.AddLocalMonitorForEventsMatchingMask (NSEventMask.KeyUp,
				delegate (NSEvent theEvent)
				{
					keyEvent (theEvent, NSEventMask.KeyUp);
					return theEvent;
				});
			AirConfig.Shares.PropertyChanged += airConfig_PropertyChanged;
			btnCtrlGuidDescriptLink.Activated += btnCtrlGuidDescriptLink_Activated;
			
			btnStopShareDesktop.Activated += btnStopShareDesktop_Activated;
			btnShowShareCodeHistory.Activated += btnShowShareCodeHistory_Activated;
			btnClearShareCode.Activated += btnClearShareCode_Activated;
            
			foreach (var item in new NSImageView[] { imgUsbDevice1, imgUsbDevice2, imgUsbDevice3 })
			{
				item.ToObject<ActionImageView> ().Activated += usbDevice_Activated;
			}
			// One nine-part hover image is built from viewDevice1's frame and shared by all three
			// device views, so they are assumed to be the same size.
			var viewLayerImageTools = NSImage_Extension.GetNinePartImage (
				NSImage_Extension.LocalImage ("cast_select_device_hover.png"),
				viewDevice1.Frame, "16,16,16,16"
			);
			foreach (var item in new NSView[] { viewDevice1, viewDevice2, viewDevice3 })
			{
				var deviceView = item.ToObject<WhiteView> ();
				deviceView.MLayerBackgroundImage = viewLayerImageTools;
				deviceView.MouseEnterOperate += usbDevice_MouseEnterIn;
			}
			
			btnBrokenGuid.Activated += btnBrokenGuid_Activated;
			btnGetTrialForPopoverUser.Activated += btnGetTrialForPopoverUser_Activated;
			btnGetTrial.Activated += btnGetTrial_Activated;
			btnCloseTrial.Activated += btnCloseTrial_Activated;
			btnMoreUsbDevices.Activated += btnMoreUsbDevices_Activated;
			btnSelectCastPlay.Activated += btnSelectCastPlay_Activated;
			btnSelectAirPlay.Activated += btnSelectAirPlay_Activated;
			btnSelectUsbPlay.Activated += btnSelectUsbPlay_Activated;
			btnSelectLivePlay.Activated += btnSelectLivePlay_Activated;
			
			btnExitControlTip.Activated += btnExitControlTip_Activated;
			btnCtrlGuid.Activated += btnCtrlGuid_Activated;
			btnFullHelp.Activated += btnHelp_Activated;
			btnSwitchCoordinates.Activated += btnSwitchCoordinates_Activated;
			// Normal and full-screen toolbar buttons share one handler each, so both toolbars
			// behave alike.
			btnFullSwitchCoordinates.Activated += btnSwitchCoordinates_Activated;
			btnHelp.Activated += btnHelp_Activated;
			btnAssist.Activated += btnAssist_Activated;
			btnFullAssist.Activated += btnAssist_Activated;
			btnCtrlOk.Activated += btnCtrlOk_Activated;
			btnAnchor.Activated += btnAnchor_Activated;
			chkCtrlNotShow.Activated += chkCtrlNotShow_Activated;
            
			SeldeVia.MyBluetooth.ConnectChanged += myBluetooth_ConnectChanged;
            
			screenshotView.MouseEvent += imgScreenShot_MouseEvent;
			screenshotView.MousePressEvent += imgScreenShot_MousePressEvent;
        
			btnHowto.Activated += btnHowto_Activated;

			btnLogout.Activated += btnLogout_Activated;
			btnShowDevices.Activated += btnShowDevices_Activated;
			btnSetting.Activated += btnSetting_Activated;
			btnPopupQrCode.Activated += btnPopupQrCode_Activated;
			
			btnLogin.Activated += btnLogin_Activated;
			
			btnFullFixScreen.Activated += btnFixScreen_Activated;
			btnFullClose.Activated += btnFullClose_Activated;
			
			btnAddForm.Activated += btnAddForm_Activated;
			
			btnRefreshQrImage.Activated += btnRefreshQrCode_Activated;
			btnRefreshQrCode.Activated += btnRefreshQrCode_Activated;
			btnTurnLeft.Activated += btnTurnLeft_Activated;
			btnFullTurnLeft.Activated += btnTurnLeft_Activated;
			btnFullscreen.Activated += btnFullscreen_Activated;
			btnShowTools.Activated += btnShowTools_Activated;
			btnMicrophone.Activated += btnMicrophone_Activated;
			btnFullMicrophone.Activated += btnMicrophone_Activated;
			btnMicrophoneMore.Activated += btnMicrophoneMore_Activated;
			btnVoiceMore.Activated += btnVoiceMore_Activated;
			btnFullVoiceMore.Activated += btnFullVoiceMore_Activated;
			btnFullMicrophoneMore.Activated += btnFullMicrophoneMore_Activated;
			btnVoice.Activated += btnVoice_Activated;
			btnFullVoice.Activated += btnVoice_Activated;
			imgPerson.ToObject<ActionImageView> ().Activated += imgPerson_Activated;
			btnRetry.Activated += btnRetry_Activated;
			btnVip.Activated += btnVip_Activated;
            
			btnControl.Activated += btnControl_Activated;
			btnFullControl.Activated += btnControl_Activated;
			
			btnPhoneSetting.Activated += btnPhoneSetting_Activated;
			btnFullPhoneSetting.Activated += btnPhoneSetting_Activated;
			
			btnBack.Activated += btnBack_Activated;
			btnFullBack.Activated += btnBack_Activated;
			btnHome.Activated += btnHome_Activated;
			btnFullHome.Activated += btnHome_Activated;
			btnRecent.Activated += btnRecent_Activated;
			btnFullRecent.Activated += btnRecent_Activated;
			btnNotify.Activated += btnNotify_Activated;
			btnFullNotify.Activated += btnNotify_Activated;
			
			btnUpArrow.Activated += btnUpArrow_Activated;
			btnDownArrow.Activated += btnDownArrow_Activated;
			btnFullUpArrow.Activated += btnUpArrow_Activated;
			btnAndroidScrOff.Activated += btnAndroidScrOff_Activated;
			btnFullAndroidScrOff.Activated += btnAndroidScrOff_Activated;
			btnFullDownArrow.Activated += btnDownArrow_Activated;

			// Entering either toolbar resets its own tool state.
			viewTools.ToObject<WhiteView> ().MouseEnterOperate += (sender, e) =>
			{
				resetTools ();
			};
			viewFullTools.ToObject<WhiteView> ().MouseEnterOperate += (sender, e) =>
			{
				resetFullTools ();
			};
		}
		
		#endregion
		
		#region CastController
		
		/// <summary>
		/// Only the _cntBluetoothGuid action code opens the Bluetooth menu; other codes do nothing.
		/// </summary>
		void btnCtrlGuidDescriptLink_Activated (object sender, EventArgs e)
		{
			var view = sender.ToObject<tbHanderButton> ();
			int action = view.ActionCode;
			switch (action)
			{
				case _cntBluetoothGuid:
					showBlueToothMenu (view);
					break;
				default:
					break;
			}
		}
		
		
		/// <summary>
		/// Toggles the clicked button and copies its state to the matching button in the other
		/// toolbar. It then applies the setting to the Bluetooth device and clears its cache, shows
		/// the matching guide text, and saves the choice per DeviceID. Any failure is logged.
		/// </summary>
		void btnSwitchCoordinates_Activated (object sender, EventArgs e)
		{
			try
			{
				var view = sender.ToObject<tbSpecialButton> ();
				view.IsSelected = !view.IsSelected;
				
				if (view.Equals (btnSwitchCoordinates))
				{
					btnFullSwitchCoordinates.ToObject<tbSpecialButton> ().IsSelected = view.IsSelected;
				}
				else
				{
					btnSwitchCoordinates.ToObject<tbSpecialButton> ().IsSelected = view.IsSelected;
				}
				
				_device.BluetoothDevice.IsUsePlusCoordinatesOnIOS16 = view.IsSelected;
				_device.BluetoothDevice.ResetCache ();
                
				if (view.IsSelected)
				{
					showGuidInfo ("rs_gesture_content_enable".LocalString (), 
                          1, false, "Cast_iOS16_Calibrate".LocalString ());
				}
				else
				{
					showGuidInfo ("rs_gesture_content_disable".LocalString (), 
                          1, false, "Cast_iOS16_Calibrate".LocalString ());
				}
                
				AirConfig.Shares.SetUsePlusCoordinatesOnIOS16 (_device.DeviceID, view.IsSelected);
			}
			catch (Exception ex)
			{
				Log.Warning (ex, "btnSwitchCoordinates_Activated");
			}
		}
		
		/// <summary>
		/// Finds the first open dock window whose current device equals airSocket.ShareClicent and
		/// stops it, passing this window; if none matches, nothing happens.
		/// </summary>
		void btnStopShareDesktop_Activated (object sender, EventArgs e)
		{
			NSWindow stopWindow = null;
			foreach (NSWindow item in AppDelegate.Shares.Windows)
			{
				if (item.Identifier.Compare ("dock"))
				{
					var ctrl = item.WindowController.ToObject<DockWindowController> ();
					if (ctrl != null && !ctrl.WindowIsClosed)
					{
						if (ctrl.CurrentDevice.Equals (airSocket.ShareClicent, false))
						{
							stopWindow = item;
							break;
						}
					}
				}
			}
			if (stopWindow != null)
				stopWindow.WindowController.ToObject<DockWindowController> ().StopAction (Window);
		}
        
		/// <summary>
		/// Does nothing while a desktop share is running. Otherwise it clears the input, resets the
		/// history state to 0 and focuses the field.
		/// </summary>
		void btnClearShareCode_Activated (object sender, EventArgs e)
		{
			if (isShareDesktop)
				return;

			TD.Shares.Collect(null, AirModelKey.ShareDesktop, AirModelKey.ClickClearShareCode, "", FunctionSucceed.None);
			clearInputShareCode ();

			setShareCodeHistoryState (0);
			txtInputShareCode.BecomeFirstResponder ();
		}
        
		/// <summary>
		/// Builds the history menu on first use: one item hosting the history view. Later calls
		/// reuse it and only reload the saved share codes before showing it.
		/// </summary>
		void btnShowShareCodeHistory_Activated (object sender, EventArgs e)
		{
			if (isShareDesktop)
				return;
			
			TD.Shares.Collect (null, AirModelKey.ShareDesktop, AirModelKey.ClickShareHistory, "", FunctionSucceed.None);
			var button = sender.ToObject<NSButton> ();
			if (_showHistoryMenu == null)
			{
				var delegateObj = new tbNSMenuDelegate ();
				delegateObj.DidClose += (s1, e1) =>
				{
					// On close, the history view's marks are updated if the menu still has its
					// item.
					if ((s1 as NSMenu).Items.Length != 0)
					{
						var historyView = _showHistoryMenu.Items [0].View.ToObject<CastShareHistory> ();
						if (historyView != null)
							historyView.Controller.UpdateMark (true);
					}
				};
				
				_showHistoryMenu = new NSMenu () { Delegate = delegateObj };
				var item = new NSMenuItem ();
				var ctrl = new CastShareHistoryController (
					           (obj, code) =>
					           {
                                   // The callback closes the menu first. Code 1 clears every saved
                                   // share code; code 0 with a non-empty code fills the field with
                                   // the dash-formatted code and starts sharing with it.
                                   if (_showHistoryMenu != null)
                                       _showHistoryMenu.Close();
						           if (code == 1)
						           {
							           AirConfig.Shares.ClearShareCode ();
							           setShareCodeHistoryState (0);
						           }
						           else if (code == 0 && obj != null && obj.ShareCode.IsNotEmpty ())
						           {
							           txtInputShareCode.StringValue = AirHelper.FormatShareCode (obj.ShareCode, "-");
							           startShareDesktop (obj.ShareCode);
						           }
					           }
				           );
				item.View = ctrl.View;
				_showHistoryMenu.AddItem (item);
			}
			var view = _showHistoryMenu.Items [0].View;
			view.ToObject<CastShareHistory> ().Controller.ReloadData (AirConfig.Shares.GetShareCodes ());
			var frame = view.Frame;
			var sframe = button.Superview.Frame;
			// Centres the menu horizontally on the button's superview, shifted right by 23, and
			// places it 5 points below the superview's Y. The point is rounded to integers.
			var pt = new CGPoint (sframe.Left + sframe.Width / 2 - frame.Width / 2 + 23, sframe.Y - 5).ToInt ();
			// A synthetic application-defined event carries that position and the button's window,
			// which PopUpContextMenu needs to place the menu.
			var mouseEvent = NSEvent.OtherEvent (NSEventType.ApplicationDefined, pt, 0, 0,
				                 button.Window.WindowNumber, button.Window.GraphicsContext, 15, 0, 0);
			NSMenu.PopUpContextMenu (_showHistoryMenu, mouseEvent, btnShowShareCodeHistory);
		}
        
		/// <summary>
		/// Empties the share code input without touching the saved history.
		/// </summary>
		void clearInputShareCode ()
		{
			txtInputShareCode.StringValue = "";
		}

		#endregion
	}
}
