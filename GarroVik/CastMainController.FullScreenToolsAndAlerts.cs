/*
 * Builds and lays out the full-screen toolbar, restyles its image buttons, swaps the main content
 * and tab selector views, runs a queue of alerts one at a time, and pushes screenshot frames into
 * the image view. resetFullToolButtons picks an ordered list of views by device kind and control
 * mode, then sizes viewFullTools and places each child left to right. Entry points that touch
 * views from any thread re-post themselves to the main thread. ShowAlert enqueues; showAlert
 * dismisses the tracked alert through the lastAlert setter, dequeues the next, and the sheet and
 * modal paths call showAlert again when they end unless _isWillClose is set.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SeldeVia;
using AppKit;
using CoreGraphics;
using Foundation;
using Serilog;

namespace GarroVik
{
	public partial class CastMainController : NSWindowController, ICWindow
	{
		#region Full Screen Functions
		/// <summary>
		/// Rebuilds the toolbar from scratch on every call. changedUseControl only travels with the
		/// main-thread re-post and has no other effect here.
		/// </summary>
		void resetFullToolButtons(bool showControl, bool changedUseControl = true)
		{
			if (!NSThread.IsMain)
			{
				BeginInvokeOnMainThread(()=> { resetFullToolButtons(showControl, changedUseControl); });
				return;
			}

			// Base group in display order. Order matters because the spacing rules below look at
			// each item's index and at the item after it.
			var btnList = new List<NSView>
			{
				btnShowTools,
				lineFull1,
				btnFullControl,
				btnFullVoice,
				btnFullMicrophone,
				btnFullTurnLeft,
				btnFullFixScreen,
			};

			// The screen-off button is added only for Android in USB play.
			if (_device.IsAndroid() && _device.IsUsbPlay)
			{
				btnList.Add(btnFullAndroidScrOff);
			}

			if (_device.IsPC())
			{
				//Remove PC ctrl and turn left buttons
				btnList.RemoveAll(aa => aa.Equals(btnFullControl));
				// PC devices drop the control and turn-left buttons. RemoveAll leaves the list
				// unchanged if either is absent.
				btnList.RemoveAll(aa => aa.Equals(btnFullTurnLeft));
			}

			// With control shown, a second separator and a navigation group follow. Android cast
			// play adds assist to that group, and iOS 16 adds the coordinate switch.
			if (showControl)
			{
				if (_device.IsAndroid())
				{
					if (_device.IsCastPlay)
					{
						btnList.AddRange(new NSView[]
						{
						lineFull2,
						btnFullBack,
						btnFullHome,
						btnFullRecent,
						btnFullNotify,
						btnFullDownArrow,
						btnFullUpArrow,
						btnFullAssist,
						});
					}
					else
					{
						btnList.AddRange(new NSView[]
						{
						lineFull2,
						btnFullBack,
						btnFullHome,
						btnFullRecent,
						btnFullNotify,
						btnFullDownArrow,
						btnFullUpArrow,
						});
					}
				}
				else if (_device.IsiOS() && _device.IsiOS16())
				{
					btnList.AddRange(new NSView[]
					{
						lineFull2,
						btnFullHome,
						btnFullRecent,
						btnFullPhoneSetting,
						btnFullNotify,
						btnFullDownArrow,
						btnFullUpArrow,
						btnFullAssist,
						btnFullSwitchCoordinates,
						btnFullHelp, 
					});
				}
				else
				{
					btnList.AddRange(new NSView[]
					{
						lineFull2,
						btnFullHome,
						btnFullRecent,
						btnFullPhoneSetting,
						btnFullNotify,
						btnFullDownArrow,
						btnFullUpArrow,
						btnFullAssist,
						btnFullHelp, 
					});
				}
			}

			// The closing separator and close button are always appended, so the list is never
			// empty and btnFullClose is always last.
			btnList.AddRange(new NSView[]
			{
				lineFull3,
				btnFullClose,
			});

			//Set viewTools' size
			var cntBtn = btnList.Count(aa => aa.IsEqualOrSubclassOf<NSButton>());
			// Width counts only items that test as NSButton. Each counts as 26 points, with
			// _cntSelectedFontSize between them and 4 points of padding on each side. With 5
			// buttons and a value of 10: 5*26 + 4*10 + 8 = 178.
			var w = (nfloat)(cntBtn * 26 + (cntBtn - 1) * _cntSelectedFontSize + 4 * 2);
			var h = (nfloat)42;
			// Old children are removed first, so buttons dropped from this list do not stay in the
			// toolbar.
			viewFullTools.ClearSubView();
			viewFullTools.SetFrameSize(new CGSize(w, h));

			var x = (nfloat)4;
			var index = 0;
			foreach (var button in btnList)
			{
				viewFullTools.AddSubview(button);
				// Each item is centred vertically in the 42-point bar from its own height. ToInt
				// snaps the frame to whole points.
				var y = (h - button.Frame.Height) / 2;
				button.Frame = new CGRect(x, y, button.Frame.Width, button.Frame.Height).ToInt();
				// The voice and microphone "more" buttons overlap the right edge of their main
				// button, by 2 and 6 points. They do not move x.
				if (button == btnFullVoice)
				{
					viewFullTools.AddSubview(btnFullVoiceMore);
					y = (h - btnFullVoiceMore.Frame.Height) / 2;
					btnFullVoiceMore.Frame = new CGRect(button.Frame.Right - 2, y, btnFullVoiceMore.Frame.Width, btnFullVoiceMore.Frame.Height).ToInt();
				}
				else if (button == btnFullMicrophone)
				{
					viewFullTools.AddSubview(btnFullMicrophoneMore);
					y = (h - btnFullMicrophoneMore.Frame.Height) / 2;
					btnFullMicrophoneMore.Frame = new CGRect(button.Frame.Right - 6, y, btnFullMicrophoneMore.Frame.Width, btnFullMicrophoneMore.Frame.Height).ToInt();
				}

				// Items that test as NSBox act as separators and advance x from its current value,
				// not from their right edge. At index 1 the step is _cntSelectedFontSize,
				// elsewhere 8. An item followed by a separator ends at Right + 4 (index 0) or
				// Right + 8. Any other item ends at Right + _cntSelectedFontSize. The last item
				// leaves x alone. Example: btnShowTools at x=4, 26 wide, is followed by lineFull1,
				// so lineFull1 goes at 34 and the next button at 34 + _cntSelectedFontSize.
				if (button.IsEqualOrSubclassOf<NSBox>())
				{
					x += index == 1 ? _cntSelectedFontSize : 8;
				}
				else if (index < btnList.Count - 1)
				{
					if (btnList[index + 1].IsEqualOrSubclassOf<NSBox>())
					{
						x = button.Frame.Right + (index == 0 ? 4 : 8);
					}
					else
					{
						x = button.Frame.Right + _cntSelectedFontSize;
					}
				}
				index++;
			}

			// When the toolbar is shown and attached, it is pinned near the top-right of its
			// superview: x = superWidth - toolsWidth + 6, y = superHeight - 42 - 4. Then
			// resetFullTools runs.
			_maxToolsSize = viewFullTools.Frame.Size;
			if (_isShowFullTools && viewFullTools.Superview != null)
			{
				var superSize = viewFullTools.Superview.Frame;
				var viewFullToolsOrigin = new CGPoint(superSize.Width - _maxToolsSize.Width + 6, superSize.Height - viewFullTools.Frame.Height - 4);
				viewFullTools.Frame = new CGRect(viewFullToolsOrigin, _maxToolsSize).ToInt();

				resetFullTools();
			}

			btnList.Clear();
		}

		/// <summary>
		/// Restyles the control toggle. With setIsSelected false, only images and tooltip change
		/// and the current selection is kept.
		/// </summary>
		void setbtnFullControl(bool state, bool setIsSelected = true)
		{
			if (!NSThread.IsMain)
			{
				BeginInvokeOnMainThread(()=> { setbtnFullControl(state, setIsSelected); });
				return;
			}

			// The outlet must be a tbSpecialButton, since the as cast gives null for any other
			// type.
			var button = btnFullControl as tbSpecialButton;
			button.AllowMouseDownBackground = false;
			button.AllowMouseHoverBackground = false;
			button.ImageSize = _toolButtonSize;
			button.MouseHoverImage = ResourcesHelper.GetImage("cast_fullscreen_control_hover.png");
			button.MouseExitImage = ResourcesHelper.GetImage("cast_fullscreen_control.png");
			button.DisabledImage = "cast_fullscreen_control_disable.png".LocalImage();
			button.SelectedImage = "cast_fullscreen_control_hover.png".LocalImage();
			button.ToolTip = "AirMirror_FullScreen_Exit".LocalString();
			// btnFullControl is the same object as button, so one of these two tooltips replaces
			// the one assigned just above.
			if (state)
			{
				btnFullControl.ToolTip = "Cast_CloseControl_Tip".LocalString();
			}
			else
			{
				btnFullControl.ToolTip = "Cast_OpenControl_Tip".LocalString();
			}

			if (setIsSelected)
			{
				button.IsSelected = state;
			}

			button.NeedsDisplay = true;
		}

		/// <summary>
		/// Has no main-thread check, so callers must already be on the main thread, as AppKit
		/// requires for view changes. The same holds for the other setters without a re-post.
		/// </summary>
		void setbtnFullBack(bool isAndroid)
		{
			var button = btnFullBack as tbSpecialButton;
			button.AllowMouseDownBackground = false;
			button.AllowMouseHoverBackground = false;
			button.ImageSize = _toolButtonSize;
			// Android and iOS use separate image sets. The tooltip is the same for both.
			if (isAndroid)
			{
				button.MouseHoverImage = ResourcesHelper.GetImage("cast_android_back_hover.png");
				button.MouseExitImage = ResourcesHelper.GetImage("cast_fullscreen_android_back.png");
				button.DisabledImage = "cast_fullscreen_android_back_disable.png".LocalImage();
			}
			else
			{
				button.MouseHoverImage = ResourcesHelper.GetImage("cast_ios_back_hover.png");
				button.MouseExitImage = ResourcesHelper.GetImage("cast_fullscreen_back.png");
				button.DisabledImage = "cast_fullscreen_back_disable.png".LocalImage();
			}
			setControlButtonTip(btnFullBack, "Common_Back".LocalString(), "Back");
			button.NeedsDisplay = true;
		}

		void setbtnFullHome(bool isAndroid)
		{
			var button = btnFullHome as tbSpecialButton;
			button.AllowMouseDownBackground = false;
			button.AllowMouseHoverBackground = false;
			button.ImageSize = _toolButtonSize;
			// Picks the home image set by platform, as setbtnFullBack does.
			if (isAndroid)
			{
				button.MouseHoverImage = ResourcesHelper.GetImage("cast_android_home_hover.png");
				button.MouseExitImage = ResourcesHelper.GetImage("cast_fullscreen_android_home.png");
				button.DisabledImage = "cast_fullscreen_android_home_disable.png".LocalImage();
			}
			else
			{
				button.MouseHoverImage = ResourcesHelper.GetImage("cast_ios_home_hover.png");
				button.MouseExitImage = ResourcesHelper.GetImage("cast_fullscreen_home.png");
				button.DisabledImage = "cast_fullscreen_home_disable.png".LocalImage();
			}
			setControlButtonTip(btnFullHome, "home".LocalString(), "Home");
			button.NeedsDisplay = true;
		}

		void setbtnFullRecent(bool isAndroid)
		{
			var button = btnFullRecent as tbSpecialButton;
			button.AllowMouseDownBackground = false;
			button.AllowMouseHoverBackground = false;
			button.ImageSize = _toolButtonSize;
			// Android uses the "change" images. iOS uses a recent-apps hover image over the plain
			// change image.
			if (isAndroid)
			{
				button.MouseHoverImage = ResourcesHelper.GetImage("cast_android_change_hover.png");
				button.MouseExitImage = ResourcesHelper.GetImage("cast_fullscreen_android_change.png");
				button.DisabledImage = "cast_fullscreen_android_change_disable.png".LocalImage();
			}
			else
			{
				button.MouseHoverImage = ResourcesHelper.GetImage("cast_ios_recent_hover.png");
				button.MouseExitImage = ResourcesHelper.GetImage("cast_fullscreen_change.png");
				button.DisabledImage = "cast_fullscreen_change_disable.png".LocalImage();
			}
			setControlButtonTip(btnFullRecent, "Setting_RecentHotKey_Text".LocalString(), "Recent");
			button.NeedsDisplay = true;
		}

		/// <summary>
		/// Not platform-specific, since only the iOS control group in resetFullToolButtons includes
		/// this button.
		/// </summary>
		void setbtnFullPhoneSetting()
		{
			var button = btnFullPhoneSetting as tbSpecialButton;
			button.AllowMouseDownBackground = false;
			button.AllowMouseHoverBackground = false;
			button.ImageSize = _toolButtonSize;
			button.MouseHoverImage = ResourcesHelper.GetImage("cast_ios_setting_hover.tiff");
			button.MouseExitImage = ResourcesHelper.GetImage("cast_fullscreen_controlcenter.tiff");
			button.DisabledImage = "cast_fullscreen_controlcenter_disable.tiff".LocalImage();
			button.ToolTip = "AirMirror_FullScreen_Exit".LocalString();
			setControlButtonTip(btnFullPhoneSetting, "Setting_ControlCenterHotKey_Text".LocalString(), "ControlCenter");
			button.NeedsDisplay = true;
		}

		/// <summary>
		/// Shared by both platforms. The hover image comes from the control-bar set, not the
		/// full-screen one.
		/// </summary>
		void setbtnFullNotify()
		{
			var button = btnFullNotify as tbSpecialButton;
			button.AllowMouseDownBackground = false;
			button.AllowMouseHoverBackground = false;
			button.ImageSize = _toolButtonSize;
			button.MouseHoverImage = ResourcesHelper.GetImage("cast_ctrl_notify_hover.png");
			button.MouseExitImage = ResourcesHelper.GetImage("cast_fullscreen_notify.png");
			button.DisabledImage = "cast_fullscreen_notify_disable.png".LocalImage();
			setControlButtonTip(btnFullNotify, "Common_notifycenter_tips".LocalString(), "Notice");
			button.NeedsDisplay = true;
		}

		/// <summary>
		/// state selects one of three image sets: 0 voice, 1 mute, 2 all-mute. Any other value
		/// leaves the images unchanged but still marks the button for redraw.
		/// </summary>
		void setbtnFullVoice(int state)
		{
			if (!NSThread.IsMain)
			{
				BeginInvokeOnMainThread(()=> { setbtnFullVoice(state); });
				return;
			}

			var button = btnFullVoice as tbSpecialButton;
			button.AllowMouseDownBackground = false;
			button.AllowMouseHoverBackground = false;
			button.ImageSize = _toolButtonSize;
			if (state == 0)
			{
				button.MouseHoverImage = ResourcesHelper.GetImage("cast_fullscreen_voice_hover.png");
				button.MouseExitImage = ResourcesHelper.GetImage("cast_fullscreen_voice.png");
				button.DisabledImage = "cast_fullscreen_voice_disable.png".LocalImage();
			}
			else if (state == 1)
			{
				button.MouseHoverImage = ResourcesHelper.GetImage("cast_fullscreen_mute_mute.png");
				button.MouseExitImage = ResourcesHelper.GetImage("cast_fullscreen_mute.png");
				button.DisabledImage = "cast_fullscreen_mute_disable.png".LocalImage();
			}
			else if (state == 2)
			{
				button.MouseHoverImage = ResourcesHelper.GetImage("cast_fullscreen_allmute_hover.png");
				button.MouseExitImage = ResourcesHelper.GetImage("cast_fullscreen_allmute.png");
				button.DisabledImage = "cast_fullscreen_allmute_disable.png".LocalImage();
			}
			button.NeedsDisplay = true;
		}

		/// <summary>
		/// Picks the open or closed image set. Re-posts itself because it may be called from any
		/// thread.
		/// </summary>
		void setbtnFullMicrophone(bool isOpen)
		{
			if (!NSThread.IsMain)
			{
				BeginInvokeOnMainThread(()=> { setbtnFullMicrophone(isOpen); });
				return;
			}

			var button = btnFullMicrophone as tbSpecialButton;
			button.AllowMouseDownBackground = false;
			button.AllowMouseHoverBackground = false;
			button.ImageSize = _toolButtonSize;
			if (isOpen)
			{
				button.MouseHoverImage = ResourcesHelper.GetImage("cast_fullscreen_microphone_open_hover.png");
				button.MouseExitImage = ResourcesHelper.GetImage("cast_fullscreen_microphone_open.png");
				button.DisabledImage = "cast_fullscreen_microphone_open_disable.png".LocalImage();
			}
			else
			{
				button.MouseHoverImage = ResourcesHelper.GetImage("cast_fullscreen_microphone_close_hover.png");
				button.MouseExitImage = ResourcesHelper.GetImage("cast_fullscreen_microphone_close.png");
				button.DisabledImage = "cast_fullscreen_microphone_close_disable.png".LocalImage();
			}
			button.NeedsDisplay = true;
		}

		/// <summary>
		/// Styles the add-window button with the same flags as the toolbar buttons. It has no
		/// main-thread check.
		/// </summary>
		void setbtnAddForm()
		{
			var button = btnAddForm as tbSpecialButton;
			button.AllowMouseDownBackground = false;
			button.AllowMouseHoverBackground = false;
			button.ImageSize = _toolButtonSize;
			button.MouseHoverImage = ResourcesHelper.GetImage("cast_add_win_hover.png");
			button.MouseExitImage = ResourcesHelper.GetImage("cast_add_win.png");
			button.DisabledImage = "cast_add_win_disable.png".LocalImage();
			button.NeedsDisplay = true;
		}
		#endregion Full Screen Functions

		#region Window views and selector
		/// <summary>
		/// The setter acts only when the view changes. It removes the old view, fills viewMain with
		/// the new one, and sets the background, connect animation and resize permission to match.
		/// </summary>
		NSView currentView
		{
			get
			{
				return _currView;
			}
			set
			{
				if (_currView != value)
				{
					if (_currView != null)
					{
						_currView.RemoveFromSuperview();
					}

					_currView = value;
					viewMain.AddSubview(value);
					// The frame is set after AddSubview, so the view takes viewMain's size as it
					// is at switch time.
					value.Frame = new CGRect(CGPoint.Empty, viewMain.Frame.Size);

					if (value == viewScreenshot)
					{
						viewMain.ToObject<WhiteView>().BackgroundColor = ThemeColor.ScreenBackgroundColor;
					}
					else
					{
						viewMain.ToObject<WhiteView>().BackgroundColor = ThemeColor.WhiteColor;
					}

					// The connect GIF is loaded once, on the first switch to viewConnect, and
					// reused after that.
					if (value == viewConnect && imgLink.Image == null)
					{
						imgLink.Image = ResourcesHelper.GetResourceGifImage("gif_connect_2.gif", true);
					}
					// Animation runs only while viewConnect is current, so it stops as soon as any
					// other view replaces it.
					imgLink.Animates = value == viewConnect;

					viewMain.NeedsDisplay = true;

					// Switching to any view other than viewScreenshot turns resizing off. This
					// setter never turns it back on.
					if (value != viewScreenshot)
					{
						if (Window.Delegate != null)
						{
							Window.Delegate.ToObject<TBWindowDelegate>().AllowsResize = false;
						}
					}
				}
			}
		}

		/// <summary>
		/// Marks all four tab buttons unselected and leaves their layout unchanged.
		/// </summary>
		void setSelectTabButton()
		{
			setbtnSelectCastPlay(false);
			setbtnSelectAirPlay(false);
			setbtnSelectUsbPlay(false);
			setbtnSelectLivePlay(false);
		}

		/// <summary>
		/// Sets each tab's selected state from its flag, with a second argument of false. Then it
		/// lays the four tabs in a row.
		/// </summary>
		void setSelectTabButton(bool isCastPlay, bool isAirPlay, bool isUsbPlay, bool isLivePlay)
		{

			imgAirPlaySelecterGuid.Animates = isAirPlay;
			setbtnSelectCastPlay(isCastPlay,false);
			setbtnSelectAirPlay(isAirPlay,false);
			setbtnSelectUsbPlay(isUsbPlay,false);
			setbtnSelectLivePlay(isLivePlay,false);

			// The row starts at x = _cntSelectedFontSize and keeps the cast button's current Y.
			// Each tab is 24 high, as wide as its ContentWidth, and 6 apart. With a start of 10
			// and widths 60 and 50, cast spans 10–70 and AirPlay starts at 76.
			var startX = (nfloat)_cntSelectedFontSize;
			var buttonHeight = (nfloat)24;
			var spaceX = (nfloat)6;

			var y = btnSelectCastPlay.Frame.Y;

			btnSelectCastPlay.ToObject<tbSpecialButton>().Frame = new CGRect(startX, btnSelectCastPlay.Frame.Y, btnSelectCastPlay.ToObject<tbSpecialButton>().ContentWidth, buttonHeight).ToInt();
			btnSelectAirPlay.ToObject<tbSpecialButton>().Frame = new CGRect(btnSelectCastPlay.Frame.Right + spaceX, y, btnSelectAirPlay.ToObject<tbSpecialButton>().ContentWidth, buttonHeight).ToInt();
			btnSelectUsbPlay.ToObject<tbSpecialButton>().Frame = new CGRect(btnSelectAirPlay.Frame.Right + spaceX, y, btnSelectUsbPlay.ToObject<tbSpecialButton>().ContentWidth, buttonHeight).ToInt();
			btnSelectLivePlay.ToObject<tbSpecialButton>().Frame = new CGRect(btnSelectUsbPlay.Frame.Right + spaceX, y, btnSelectLivePlay.ToObject<tbSpecialButton>().ContentWidth, buttonHeight).ToInt();
		}

		/// <summary>
		/// Unlike currentView, this setter has no equality check, so assigning the same view again
		/// re-adds it and re-runs the tab layout.
		/// </summary>
		NSView currentSelecter
		{
			get
			{
				return _currSelecter;
			}
			set
			{
				using (var pool = new NSAutoreleasePool())
				{ 
					if (_currSelecter != null)
					{
						_currSelecter.RemoveFromSuperview();
					}

					viewSelecterSub.AddSubview(value);
					value.Frame = new CGRect(CGPoint.Empty, viewSelecterSub.Frame.Size);
					_currSelecter = value;

					var isCast = (value == viewCastPlay);
					var isAir = (value == viewAirPlay);
					var isUsb = (value == viewUsbPlay);
					var isLive = (value == viewLivePlay);

					setSelectTabButton(isCast, isAir, isUsb, isLive);

					// Each tab's init runs once, the first time it is selected; its bit in
					// _displaySelecter records that. The live tab uses the ShareCast flag. A view
					// matching none of the four leaves every tab unselected and runs no init.
					if (isCast)
					{
						if ((_displaySelecter & AirDisplaySelecter.CastPlay) != AirDisplaySelecter.CastPlay)
						{
							initviewCastPlay();
						}
						_displaySelecter |= AirDisplaySelecter.CastPlay;
					}
					else if (isAir)
					{
						if ((_displaySelecter & AirDisplaySelecter.AirPlay) != AirDisplaySelecter.AirPlay)
						{
							initviewAirPlay();
						}
						_displaySelecter |= AirDisplaySelecter.AirPlay;
					}
					else if (isUsb)
					{
						if ((_displaySelecter & AirDisplaySelecter.UsbPlay) != AirDisplaySelecter.UsbPlay)
						{
							initviewUsbPlay();
						}
						_displaySelecter |= AirDisplaySelecter.UsbPlay;
					}
					else if (isLive)
					{
						if ((_displaySelecter & AirDisplaySelecter.ShareCast) != AirDisplaySelecter.ShareCast)
						{
							initviewLivePlay();
						}
						_displaySelecter |= AirDisplaySelecter.ShareCast;
					}
				};
			}
		}
		#endregion

		#region Navigation Event
		/// <summary>
		/// While a session runs on a cast device, closing asks for confirmation first. Share
		/// devices are minimised instead of closed. Everything else closes directly, passing
		/// whether the connection is up.
		/// </summary>
		void btnClose_Activated(object sender, EventArgs e)
		{
			if (IsRunning)
			{
				if (_device?.IsCastDevice ?? false)
				{
					// Cast devices not running skip the alert and fall through to the share check
					// and the direct close.
					TD.Shares.Collect(_device, AirModelKey.MainWindow, AirModelKey.ClickCloseWindow);
					var showFree = AppDelegate.Shares.AllowsGetTrial;
					// The free-receive button text is empty when AllowsGetTrial is false.
					var alert = new AlertController(
						Common.GetApplicationName(),
						"Common_Cancel".LocalString(),
						"Common_OK".LocalString(),
						showFree ? "Cast_FreeReceviceMember_Text".LocalString() : "",
						"rs_alert_leave_chat".LocalString())
					{
						IsWarn = true,
						Action = (code) =>
						{
							// Alternate confirms leaving: it logs, sends a use log and closes the
							// window. Other opens the trial page and keeps the window open. Any
							// other code counts as cancel.
							if (code == (int)AirAlertButtonEnum.Alternate)
							{
								TD.Shares.Collect(_device, AirModelKey.MainWindow, AirModelKey.ClickExitChatOk);
								AirDataCollector.Shares.SendUseLog(_device, 4, 0, 0);
								CloseWindow(false, true, true, false);
							}
							else if (code == (int)AirAlertButtonEnum.Other)
							{
								AirHelper.GoWebGetTrial(AirPayFromType.Applytrial, (int)AirSource.MainControllerButton);
								TD.Shares.Collect(_device, AirModelKey.MainWindow, AirModelKey.ClickExitCastFreeReceive);
							}
							else
							{
								TD.Shares.Collect(_device, AirModelKey.MainWindow, AirModelKey.ClickExitChatCancel);
							}
						},
						Configuration = (code, title) =>
						{
							// Only the Other button gets a custom view. null is returned for every
							// other button.
							if (code == (int)AirAlertButtonEnum.Other)
							{
								return getFreeReceviceMemberButton(title);
							}
							return null;
						}
					};
					ShowAlert(alert);
					return;
				}
			}

			if (_device?.IsShareDevice ?? false)
			{
				Window.Miniaturize(null);
				return;
			}

			// The first argument tells CloseWindow whether the device is connected at this moment.
			CloseWindow(_connectStatus == StatusEnum.Connected, true, false, false);
		}
		#endregion

		#region Alert events
		/// <summary>
		/// Shows the alert.
		/// </summary>
		/// <param name="alert">Alert.</param>
		public void ShowAlert(object alert)
		{
			// Callers on any thread are re-posted to the main thread, so the queue is only touched
			// there. An alert enqueued while a sheet is attached waits until that sheet finishes.
			if (!NSThread.IsMain)
			{
				BeginInvokeOnMainThread(()=>
				{
					ShowAlert(alert);
				});
				return;
			}
			queueAlert.Enqueue(alert);
			showAlert();
		}

		/// <summary>
		/// Created on first use. showAlert reads _qAlert directly, so a queue that was never
		/// created counts as empty.
		/// </summary>
		Queue<object> queueAlert
		{
			get
			{
				if (_qAlert == null)
				{
					_qAlert = new Queue<object>();
				}
				return _qAlert;
			}
		}

		void showAlert()
		{
			try
			{
				// Assigning null dismisses whatever alert was tracked before (see the lastAlert
				// setter). It runs after the attached-sheet check, so a sheet still on screen is
				// kept, yet an empty queue still clears the previous alert.
				if (Window?.AttachedSheet != null)
				{
					return;
				}

				lastAlert = null;

				// Re-checks the queue and window. With no window, queued alerts stay where they
				// are.
				if (_qAlert == null || _qAlert.Count == 0 || Window == null || Window?.AttachedSheet != null)
				{
					return;
				}

				using (var pool = new NSAutoreleasePool())
				{
					// The alert being shown becomes lastAlert, so the next showAlert call or
					// assignment dismisses it.
					var alert = queueAlert.Dequeue();

					lastAlert = alert;
					if (alert.GetType().IsEqualOrSubclassOf<AirAlert>())
					{
						var airAlert = alert.ToObject<AirAlert>();

						airAlert.Alert.BeginSheetForResponse(Window, code =>
						{
							// The suppression checkbox state goes to OnAction as 1 or 0. It stays
							// 0 when no checkbox is shown.
							nint suppressed = 0;
							if (airAlert.Alert.ShowsSuppressionButton)
							{
								suppressed = airAlert.Alert.SuppressionButton.State == NSCellStateValue.On ? 1 : 0;
							}
							airAlert.OnAction(code, suppressed);

							// Orders the alert window out after the action so the sheet does not
							// linger while the handler finishes.
							if (airAlert.Alert.Window != null || airAlert.Alert.Window != null)
							{
								airAlert.Alert.Window?.OrderOut(null);
							}

							// When a sheet finishes, the next queued alert is shown, unless the
							// window is about to close. The sheet ends only after this handler
							// returns, so the next alert is shown on a later turn.
							if (!_isWillClose)
							{
								BeginInvokeOnMainThread(showAlert);
								return;
							}
						});
					}
					else if (alert.GetType().IsEqualOrSubclassOf<NSWindowController>())
					{
						// Window controllers are shown in the mode their tbNSWindow asks for. A
						// window that resolves to null defaults to a modal sheet.
						var sheet = alert as NSWindowController;
						var window = sheet?.Window.ToObject<tbNSWindow>();

						var showType = window != null ? window.ShowAlertMode : ShowAlertModeEnum.BeginSheetModal;
						if (showType == ShowAlertModeEnum.RunModal)
						{
							//RunModal in other thread will be frozen at the next time that run sheet.
							NSApplication.SharedApplication.RunModalForWindow(window);

							// RunModalForWindow blocks until the modal session stops, so the queue
							// then advances on the same turn.
							if (!_isWillClose)
							{
								showAlert();
								return;
							}
						}
						else if (showType == ShowAlertModeEnum.ShowWindow)
						{
							sheet.ToCenter(Window);
							sheet.ShowWindow(null);
						}
						else
						{
							// When the sheet ends, its window is ordered out and the queue
							// advances unless the window is closing.
							NSApplication.SharedApplication.BeginSheet(sheet.Window, Window, () =>
							{
								sheet.Window?.OrderOut(null);
								if (!_isWillClose)
								{
									showAlert();
									return;
								}
							});
						}
					}
				}
			}
			catch (Exception ex)
			{
				// Failures are logged, not rethrown. Remaining alerts stay queued until the next
				// showAlert call.
				Log.Warning(ex, "showAlert");
			}
		}
		/// <summary>
		/// Assigning any value, null included, first dismisses the alert tracked now and then
		/// stores the new one.
		/// </summary>
		object lastAlert
		{
			get
			{
				return _lastAlert;
			}
			set
			{
				if (_lastAlert != null)
				{
					try
					{
						// An AirAlert is dismissed by clicking its default cancel button, which
						// goes through its normal handler. If there is no such button, its window
						// is closed.
						if (_lastAlert.GetType().IsEqualOrSubclassOf<AirAlert>())
						{
							var tbAlert = _lastAlert.ToObject<AirAlert>();
							if (tbAlert != null)
							{
								if (tbAlert.DefaultCancelButton != null)
								{
									tbAlert.DefaultCancelButton.PerformClick(tbAlert.DefaultCancelButton);
								}
								else
								{
									tbAlert.Alert.Window.Close();
								}
							}
						}
						else if (_lastAlert.GetType().IsEqualOrSubclassOf<CastRequestTipController>())
						{
							var casttip = _lastAlert.ToObject<CastRequestTipController>();
							if (casttip != null)
							{
								casttip.CloseWindow(false);
							}
						}
						else if (_lastAlert.GetType().IsEqualOrSubclassOf<NSWindowController>())
						{
							var windowController = _lastAlert.ToObject<NSWindowController>();
							if (windowController != null)
							{
								NSApplication.SharedApplication.EndSheet(windowController.Window);
							}
						}
					}
					catch (Exception ex)
					{
						Log.Warning(ex, "lastAlert");
					}

					// The old reference is cleared even when dismissal throws, so a failed
					// dismissal is not retried.
					_lastAlert = null;
				}

				_lastAlert = value;
			}
		}
		#endregion

		#region Screenshot
		/// <summary>
		/// Backed by the shared AirConfig, so this value is shared across controllers rather than
		/// held per window.
		/// </summary>
		AirDevice currFullDevice
		{
			get
			{
				return AirConfig.Shares.CurrentFullScreenDevice;
			}
			set
			{
				AirConfig.Shares.CurrentFullScreenDevice = value;
			}
		}

		void displayImage(NSImage imageObject)
		{ 
			// Frames that arrive while the window is hidden are dropped.
			if (!Window.IsVisible)
			{
				return;
			}

			// iOS devices use the manual rotation; others use the rotation the device reports. An
			// unrotated frame is copied, and any other angle goes through getRotateImage.
			var screenRotation = _device.IsiOS() ? manualRotation : RealRotation;
			// The pool drains temporary objects made while copying or rotating each frame.
			using (var pool = new NSAutoreleasePool())
			{
				var cpyImageObject = screenRotation == ScreenRotationEnum._0 ? imageObject.Copy() as NSImage : getRotateImage(imageObject, screenRotation, "displayImage");
				screenshotView.ImageObject = cpyImageObject;
			}
		}

		/// <summary>
		/// Builds attributes for left-aligned, clipped single-run text. If a step throws, the
		/// dictionary is returned with whatever was set before the failure.
		/// </summary>
		NSMutableDictionary getTextAttrible(NSFont font, NSObject textColor)
		{
			var innerTextAttributes = new NSMutableDictionary();
			try
			{
				var paragraphstyle = new NSMutableParagraphStyle
				{
					Alignment = NSTextAlignment.Left,
					LineBreakMode = NSLineBreakMode.Clipping
				};


				innerTextAttributes.SetValueForKey(textColor, NSAttributedString.ForegroundColorAttributeName);
				innerTextAttributes.SetValueForKey(paragraphstyle, NSAttributedString.ParagraphStyleAttributeName);
				innerTextAttributes.SetValueForKey(font, NSAttributedString.FontAttributeName);

			}
			catch (Exception ex)
			{
				Log.Warning(ex, "tbButton.getTextAttrible");
			}
			return innerTextAttributes;
		}

		/// <summary>
		/// Caches the typed view of imgScreenshot after the first lookup, so later frames skip the
		/// cast.
		/// </summary>
		private tbScreenshotImageView screenshotView
		{
			get
			{
				if (_screenshotImageView == null)
				{
					_screenshotImageView = imgScreenshot.ToObject<tbScreenshotImageView>();
				}

				return _screenshotImageView;
			}

		}
		#endregion
	}
}
