/*
 * Drives this cast window's audio controls and a few other toolbar actions. The microphone can be
 * set for this window's device or, through its popup menu, for every connected casting device; the
 * speaker can be set for this device. A button handler runs on the main thread, disables its
 * button and shows a guide tip over viewScreenshot. It then hands the blocking remote request to a
 * ThreadManager worker, whose completion action re-enables the button. A result code of 1 updates
 * the device's MirrorObject state and the buttons, and other codes lead to alerts. When system
 * microphone access is not yet settled, authorizeMicroPhoneUse asks through AVCaptureDevice and
 * stores the outcome in AirConfig.Shares.MicrophoneAccessGranted before the follow-up action runs.
 */
using System;
using System.Linq;
using System.Threading;
using SeldeVia;
using AppKit;
using AVFoundation;
using CoreGraphics;
using Foundation;
using Serilog;

namespace GarroVik
{
	public partial class CastMainController : NSWindowController, ICWindow
	{
		/// <summary>
		/// Branches on the MenuKey that btnMicrophoneMore_Activated gave each item. "enable" and
		/// "disable" act on this window's device only. "enable_all" and "disable_all" first write
		/// the global AirConfig flag, then loop over every connected casting device.
		/// </summary>
		private void btnMicrophoneMoreMenuItem_Activated (object sender, EventArgs e)
		{
			// Nothing has been disabled yet at this point, so returning leaves the button state as
			// it was.
			if (!_device.MirrorObject.MicrophoneStatusIsOk) {
				showOkAlert (LocalizationExtensions.LocalString ("Cast_Microphone_Permissions_Not_Open"));
				return;
			}

			// The button stays disabled until a worker's completion action, afterAuthorize or
			// showOpenPrivacy_Microphone turns it back on.
			setbtnMicrophoneState (false);
			string key = (sender as tbNSMenuItem).MenuKey;
			if (key == "enable") {
				showGuidTip (nameof (btnMicrophoneMoreMenuItem_Activated), viewScreenshot);
				if (_isFullScreen) {
					TD.Shares.Collect (_device, AirModelKey.MainWindow, AirModelKey.ClickFullMicrophoneMenu1);					
				} else {
					TD.Shares.Collect (_device, AirModelKey.MainWindow, AirModelKey.ClickMicrophoneMenu1);					
				}

				// When the check passes, the remote change runs off the main thread and the
				// completion action re-enables the button.
				if (checkMicrophoneIsOk (false)) {
					ThreadManager.Shares.Start ("setMicrophoneThread", new ThreadStart (() => {
						setMicrophoneThread (true);
					}), new Action (() => setbtnMicrophoneState (true)));
					return;
				} else {
					// Authorizing means a system prompt is already pending, so no second one is
					// raised. Unauthorized means access was never asked for, so the prompt is
					// shown. Any other state is treated as refused, and the user is pointed to
					// privacy settings.
					switch (AirConfig.Shares.MicrophoneAccessGranted) {
						case TCC_AccessGrantedEnum.Authorizing:
							return;
						case TCC_AccessGrantedEnum.Unauthorized:
							authorizeMicroPhoneUse (allowed => {
								if (allowed) {
									setMicrophone (true);
								} else {
									showOpenPrivacy_Microphone (LocalizationExtensions.LocalString ("Microphone_Refused_Tips"));
								}
							}, true);
							break;
						default:
							showOpenPrivacy_Microphone (LocalizationExtensions.LocalString ("Microphone_Refused_Tips"));
							break;
					}
				}
			} else if (key == "disable") {
				showGuidTip (nameof (btnMicrophoneMoreMenuItem_Activated), viewScreenshot);
				if (_isFullScreen) {
					TD.Shares.Collect (_device, AirModelKey.MainWindow, AirModelKey.ClickFullMicrophoneMenu2);
				} else {
					TD.Shares.Collect (_device, AirModelKey.MainWindow, AirModelKey.ClickMicrophoneMenu2);
				}
				
				ThreadManager.Shares.Start ("setSpeaker", new ThreadStart (() => {
					setMicrophoneThread (false);
				}), new Action (() => setbtnMicrophoneState (true)));
			} else if (key == "disable_all") {
				if (_isFullScreen) {
					TD.Shares.Collect (_device, AirModelKey.MainWindow, AirModelKey.ClickFullMicrophoneMenu3);
				} else {
					TD.Shares.Collect (_device, AirModelKey.MainWindow, AirModelKey.ClickMicrophoneMenu3);
				}
				// The global flag is written before any device answers, so the next menu offers
				// "enable_all" even if some devices fail.
				AirConfig.Shares.AllowsMicrophone = false;
				ThreadManager.Shares.Start ("disable_all", new ThreadStart (() => {
					// This loop has no try/catch, so an exception from one send ends the loop for
					// the remaining devices. Only devices that are casting and connected are sent
					// the request.
					foreach (var device in airSocket.CastDevices) {
						var isCurrentDevice = device.Equals (_device);
						if (device.IsCastPlay && device.MirrorObject.Status == SeldeVia.StatusEnum.Connected) {
							if (isCurrentDevice) {
								// The tip is UI work and this runs on a worker thread, so it is
								// posted to the main thread.
								BeginInvokeOnMainThread (() => showGuidTip (nameof (btnMicrophoneMoreMenuItem_Activated), viewScreenshot));
							}
							var code = airSocket.CastClient.PipeWebSocket.SendRemoteSupportSpeakerStatus (0, device.RS_Key);
							// Once the window starts closing, the loop stops, and later devices
							// keep their previous microphone state.
							if (_isWillClose) {
								return;
							}
							if (isCurrentDevice) {
								hideNormalGuid ("MicrophoneMore.disable_all");
							}
							// Code 1 updates the local model and raises SetMicrophone. A failure
							// code is reported only for this window's device, so failures on other
							// devices pass silently.
							if (code == 1) {
								device.MirrorObject.SetMicrophone (false);
								airSocket.OnCallBack (AirMsgType.SetMicrophone, "fromWindow", device);
							} else if (device.Equals (_device)) {
								airSocket.OnCallBack (AirMsgType.SetMicrophoneDisableStatus, "fromWindow", device, "", code);
							}
						}
					}
				}), new Action (() => setbtnMicrophoneState (true)));
			} else if (key == "enable_all") {
				if (_isFullScreen) {
					TD.Shares.Collect (_device, AirModelKey.MainWindow, AirModelKey.ClickFullMicrophoneMenu4);
				} else {
					TD.Shares.Collect (_device, AirModelKey.MainWindow, AirModelKey.ClickMicrophoneMenu4);
				}
				AirConfig.Shares.AllowsMicrophone = true;
				// Devices are only changed when access is already granted. Otherwise the
				// authorization callback runs the same local function later.
				if (AirConfig.Shares.MicrophoneAccessIsOk) {
					ThreadManager.Shares.Start ("enable_all", new ThreadStart (setMicrophoneFrome_All), new Action (() => setbtnMicrophoneState (true)));
				} else {
					switch (AirConfig.Shares.MicrophoneAccessGranted) {
						case TCC_AccessGrantedEnum.Authorizing:
							break;
						case TCC_AccessGrantedEnum.Unauthorized:
							authorizeMicroPhoneUse (allowed => {
								if (allowed) {
									setMicrophoneFrome_All ();
								} else {
									showOpenPrivacy_Microphone (LocalizationExtensions.LocalString ("Microphone_Refused_Tips"));
								}
							}, true);
							break;
						default:
							showOpenPrivacy_Microphone (LocalizationExtensions.LocalString ("Microphone_Refused_Tips"));
							break;
					}
				}

				// Shared by the granted path and the authorization callback. It starts its own
				// worker, so either caller returns at once.
				void setMicrophoneFrome_All ()
				{
					ThreadManager.Shares.Start ("setMicrophoneFrome_All", new ThreadStart (() => {
						foreach (var device in airSocket.CastDevices) {
							if (device.IsCastPlay && device.MirrorObject.Status == SeldeVia.StatusEnum.Connected) {
								// Each device has its own try/catch, so one failing send is logged
								// and the loop moves on to the next device.
								try {
									var code = airSocket.CastClient.PipeWebSocket.SendRemoteSupportSpeakerStatus (1, device.RS_Key);
									if (_isWillClose) {
										return;
									}
									if (code == 1) {
										device.MirrorObject.SetMicrophone (true);
										airSocket.OnCallBack (AirMsgType.SetMicrophone, "fromWindow", device);
									} else if (device.Equals (_device)) {
										airSocket.OnCallBack (AirMsgType.SetMicrophoneDisableStatus, "fromWindow", device, "", code);
									}
								} catch (Exception ex) {
									Log.Warning (ex, "", Array.Empty<object> ());
								}
							}
						}
						// Runs after every device has been tried, whatever the individual codes
						// were.
						setbtnMicrophone (true);
					}), new Action (() => setbtnMicrophoneState (true)));
				}
			}
		}

		/// <summary>
		/// Title and identifier strings are built in parallel, so the Nth title pairs with the Nth
		/// key. Example: with this device's microphone on and the global flag off, identifier
		/// becomes "disable||enable_all".
		/// </summary>
		private void btnMicrophoneMore_Activated (object sender, EventArgs e)
		{
			TD.Shares.Collect (_device, AirModelKey.MainWindow, AirModelKey.ClickMicrophoneMore);

			NSMenu menu = null;
			NSButton button = sender as NSButton;
			if (menu == null) {
				string title;
				string identifier;

				title = _device.MirrorObject.AllowsMicrophone ? LocalizationExtensions.LocalString ("Microphone_Mute") : LocalizationExtensions.LocalString ("Microphone_Recevie_Sound");				
				identifier = _device.MirrorObject.AllowsMicrophone ? "disable" : "enable";			

				title += "|-|" + (AirConfig.Shares.AllowsMicrophone == false ? LocalizationExtensions.LocalString ("Microphone_Recevie_All") : LocalizationExtensions.LocalString ("Microphone_Disable_Mute_All"));
				identifier += "||" + (AirConfig.Shares.AllowsMicrophone == false ? "enable_all" : "disable_all");

				menu = WinHelper.CreatePopupMenu ("btnPopup.menuitem", title, btnMicrophoneMoreMenuItem_Activated, -1, identifier);
			}
			CGPoint point = button.Frame.Location;
			// A synthetic ApplicationDefined event at the button origin, moved 5 points down,
			// exists only to place the context menu in the button's window.
			NSEvent evt = NSEvent.OtherEvent (NSEventType.ApplicationDefined, new CGPoint (point.X, point.Y - 5), (NSEventModifierMask)0L, 0.0, button.Window.WindowNumber, button.Window.GraphicsContext, 15, 0, 0);
			NSMenu.PopUpContextMenu (menu, evt, button);
		}

		private void btnVoice_Activated (object sender, EventArgs e)
		{
			// The current value is captured at click time, so the worker sets the opposite of what
			// was shown when clicked. The string passed to Collect is "0" when the speaker is
			// currently on and "1" when it is off.
			bool allowsSpeaker = _device.MirrorObject.AllowsSpeaker;
			if (sender == btnVoice) {
				TD.Shares.Collect (_device, AirModelKey.MainWindow, AirModelKey.ClickSpeaker, allowsSpeaker?"0":"1");
			} else {
				TD.Shares.Collect (_device, AirModelKey.MainWindow, AirModelKey.ClickFullSpeaker, allowsSpeaker ? "0" : "1");
			}
			
			// When the device is not casting, nothing else happens and the button is never
			// disabled.
			if (_device.IsCastPlay) {
				setbtnVoiceState (false);
				showGuidTip (nameof (btnVoice_Activated), viewScreenshot);
				ThreadManager.Shares.Start ("setSpeaker", new ThreadStart (() => {
					setSpeaker (!allowsSpeaker);
				}), new Action (() => setbtnVoiceState (true)));
			}
		}

		/// <summary>
		/// Runs on a worker and blocks on the remote request. Codes -1, -2 and -3 each get their
		/// own alert, and any other non-1 code gets the generic sync failure. showPrompt false
		/// suppresses every alert.
		/// </summary>
		private void setSpeaker (bool isOpen, bool showPrompt = true)
		{
			int result = airSocket.CastClient.PipeWebSocket.SendRemoteSupportMicStatus (isOpen ? 1 : 0, _device.RS_Key, true);
			if (_isWillClose) {
				return;
			}
			// The guide tip is hidden whatever the result, before success or failure is handled.
			hideNormalGuid ("setSpeaker");
			if (result == 1) {
				_device.MirrorObject.SetSpeaker (isOpen);
				setbtnVoice (isOpen);
			} else if (showPrompt) {
				if (result == -1) {
					showOkAlert (LocalizationExtensions.LocalString ("Microphone_Other_Device_Disabled"));
				} else if (result == -2) {
					showOkAlert (LocalizationExtensions.LocalString ("common_microphone_sync_without_hardware"));
				} else if (result == -3) {
					showOkAlert (LocalizationExtensions.LocalString ("common_microphone_sync_unsupport"));
				} else {
					showOkAlert (LocalizationExtensions.LocalString ("Cast_Sync_Fail"));
				}
			}
		}

		private void showOkAlert (string msg, bool isTip = false, Action action = null, string buttonText = "")
		{
			// Called from workers as well as the main thread, so it re-posts itself with the same
			// arguments.
			if (!NSThread.IsMain) {
				BeginInvokeOnMainThread (() => showOkAlert (msg, isTip, action, buttonText));
			} else {
				if (isTip) {					
					// isTip shows a non-modal guide message instead of a modal alert.
					showGuidInfo (msg, 3, _device?.IsPC () == true);
				} else {
					if (buttonText.IsEmpty ()) {
						buttonText = LocalizationExtensions.LocalString ("Common_OK");
					}
					AirAlert alert = new AirAlert (Common.App_Name, buttonText, msg) {
						Action = (code, showAgain) => {
							// The caller's action runs only for code 1000, AppKit's first-button
							// return value, and not for any other way of closing the alert.
							if (code == 1000) {
								action?.Invoke ();
							}
						}
					};
					ShowAlert (alert);
				}
			}
		}

		private void btnMicrophone_Activated (object sender, EventArgs e)
		{
			if (sender == btnMicrophone) {
				TD.Shares.Collect (_device, AirModelKey.MainWindow, AirModelKey.ClickMicrophone, _device.MirrorObject.AllowsMicrophone?"0":"1");
			} else {
				TD.Shares.Collect (_device, AirModelKey.MainWindow, AirModelKey.ClickAccountManager, _device.MirrorObject.AllowsMicrophone ? "0" : "1");
			}
			

			if (!_device.MirrorObject.MicrophoneStatusIsOk) {
				showOkAlert (LocalizationExtensions.LocalString ("Cast_Microphone_Permissions_Not_Open"));
				return;
			}
			setbtnMicrophoneState (false);
			showGuidTip (nameof (btnMicrophone_Activated), viewScreenshot);
			// Access already granted means the toggle is sent straight away. Otherwise the same
			// three-way permission switch as the popup menu applies.
			if (AirConfig.Shares.MicrophoneAccessIsOk) {
				setMicrophone (!_device.MirrorObject.AllowsMicrophone);
			} else {
				switch (AirConfig.Shares.MicrophoneAccessGranted) {
					case TCC_AccessGrantedEnum.Authorizing:
						break;
					case TCC_AccessGrantedEnum.Unauthorized:
						authorizeMicroPhoneUse (allowed => {
							if (allowed) {
								setMicrophone (!_device.MirrorObject.AllowsMicrophone);
							} else {
								showOpenPrivacy_Microphone (LocalizationExtensions.LocalString ("Microphone_Refused_Tips"));
							}
						}, true);
						break;
					default:
						showOpenPrivacy_Microphone (LocalizationExtensions.LocalString ("Microphone_Refused_Tips"));
						break;
				}
			}
		}

		/// <summary>
		/// Returns the tip's id, which authorizeMicroPhoneUse later passes to hideNormalGuid so
		/// that this particular tip is hidden.
		/// </summary>
		private long showGuidTip (string fromModule, NSView subView, string tip, int showTimer = 0)
		{
			return guidNormal.ShowTip (fromModule, subView, tip, showTimer);
		}

		private void showGuidTip (string fromModule, NSView subView)
		{
			guidNormal.ShowTip (fromModule, subView);
		}

		/// <summary>
		/// On a worker, it checks the audio capture authorization. When it is not authorized, the
		/// state is set to Authorizing, so other handlers skip prompting, and the OS is asked. The
		/// answer is stored as Allowed or Not_Allowed and passed to action. An already-authorized
		/// status stores Allowed and calls action(true). The action may run off the main thread, so
		/// callers pass actions that start a worker or re-post to the main thread.
		/// </summary>
		private void authorizeMicroPhoneUse (Action<bool> action, bool isVoip)
		{
			long pid = showGuidTip ("", viewScreenshot, "", 0);
			ThreadManager.Shares.Start ("authorizeMicroPhoneUse", new ThreadStart (delegate {
				if (AVCaptureDevice.GetAuthorizationStatus (AVMediaType.Audio) != AVAuthorizationStatus.Authorized) {
					AirConfig.Shares.MicrophoneAccessGranted = TCC_AccessGrantedEnum.Authorizing;
					AVCaptureDevice.RequestAccessForMediaType (AVMediaType.Audio, delegate (bool accessGranted) {
						if (accessGranted) {
							AirConfig.Shares.MicrophoneAccessGranted = TCC_AccessGrantedEnum.Allowed;
						} else {
							AirConfig.Shares.MicrophoneAccessGranted = TCC_AccessGrantedEnum.Not_Allowed;
						}
						action?.Invoke (AirConfig.Shares.MicrophoneAccessGranted == TCC_AccessGrantedEnum.Allowed);
					});
				} else {
					AirConfig.Shares.MicrophoneAccessGranted = TCC_AccessGrantedEnum.Allowed;
					action?.Invoke (true);
				}
			}), new Action (() => {
				// Runs when the worker ends, and hides the tip opened at the start by its id.
				afterAuthorize (pid);
			}));
		}

		private void afterAuthorize (long pid)
		{
			// Hides only the tip with this id, then re-enables the microphone button.
			hideNormalGuid (nameof (afterAuthorize), null, pid);
			setbtnMicrophoneState (true);
		}

		private void hideNormalGuid (string fromModule, Action afterAction = null, long pid = 0L)
		{
			if (!NSThread.IsMain) {
				BeginInvokeOnMainThread (() => hideNormalGuid (fromModule, afterAction, pid));
			} else {
				guidNormal.HideTip (fromModule, afterAction, pid);
			}
		}

		/// <summary>
		/// After hiding, if the full-screen toolbar is still hosted in guidSpecial's view,
		/// showFullTools is reapplied with the current full-screen and toolbar state.
		/// </summary>
		private void hideSpecialGuid (string fromModule, Action afterAction = null, long pid = 0L)
		{
			if (!NSThread.IsMain) {
				BeginInvokeOnMainThread (() => hideSpecialGuid (fromModule, afterAction, pid));
			} else {
				guidSpecial.HideTip (fromModule, afterAction, pid);
				if (_isFullScreen && viewFullTools.Superview != null && viewFullTools.Superview.Equals (guidSpecial.View)) {
					showFullTools (_isShowFullTools, _isFullScreen, false, true, null, nameof (hideSpecialGuid));
				}
			}
		}

		private void showOpenPrivacy_Microphone (string msg)
		{
			if (!NSThread.IsMain) {
				BeginInvokeOnMainThread (() => showOpenPrivacy_Microphone (msg));
			} else {
				// This ends a refused-permission path, so the button is re-enabled and the guide
				// hidden before the alert shows. Code 1000 opens the microphone privacy settings.
				AirAlert alert = new AirAlert (Common.GetApplicationName (), LocalizationExtensions.LocalString ("Common_OK"), LocalizationExtensions.LocalString ("Common_Cancel"), msg, AirAlertButtonEnum.Alternate) {
					Action = (code, showAgain) => {
						if (code == 1000) {
							AirHelper.OpenPrivacy_Microphone ();
						}
					}
				};
				setbtnMicrophoneState(true);
				hideNormalGuid("showOpenPrivacy_Microphone");
				ShowAlert (alert);
			}
		}

		private void showOpenPrivacy_Camera (string msg, Action action)
		{
			if (!NSThread.IsMain) {
				BeginInvokeOnMainThread (() => showOpenPrivacy_Camera (msg, action));
			} else {
				AirAlert alert = new AirAlert (Common.GetApplicationName (), LocalizationExtensions.LocalString ("Common_OK"), LocalizationExtensions.LocalString ("Common_Cancel"), msg, AirAlertButtonEnum.Alternate) {
					Action = (code, showAgain) => {
						if (code == 1000) {
							AirHelper.OpenPrivacy_Camera ();
						}
						// Unlike the microphone variant, action runs whichever way the alert is
						// closed.
						action?.Invoke ();
					}
				};
				ShowAlert (alert);
			}
		}

		private void setMicrophone (bool isOpen, bool showPrompt = true)
		{
			// The completion action re-enables the microphone button whatever the result.
			ThreadManager.Shares.Start ("setSpeaker", new ThreadStart (() => {
				setMicrophoneThread (isOpen, showPrompt);
			}), new Action (() => setbtnMicrophoneState (true)));
		}

		/// <summary>
		/// Blocks on the remote request. Success updates the model and both the normal and
		/// full-screen microphone buttons, and every failure code gets the same generic alert.
		/// </summary>
		private void setMicrophoneThread (bool isOpen, bool showPrompt = true)
		{
			var code = airSocket.CastClient.PipeWebSocket.SendRemoteSupportSpeakerStatus (isOpen ? 1 : 0, _device.RS_Key);
			if (_isWillClose) {
				return;
			}
			hideNormalGuid ("setMicrophoneThread");
			if (code == 1) {
				_device.MirrorObject.SetMicrophone (isOpen);
				setbtnMicrophone (isOpen);
				setbtnFullMicrophone (isOpen);
			} else if (showPrompt) {
				showOkAlert (LocalizationExtensions.LocalString ("Cast_Sync_Fail"));
			}
		}

		private void btnShowTools_Activated (object sender, EventArgs e)
		{
			bool showTools = !_isShowFullTools;
			showFullTools (showTools, _isFullScreen, true, true, guidSpecialView, nameof (btnShowTools_Activated));
			// The popup tip appears only when the toolbar is being hidden and that tip has not
			// been shown before.
			if (!showTools && !_isShowFullToolTip) {
				showFullToolPopupTip ();
			}
		}

		private void btnMiniaturize_Activated (object sender, EventArgs e)
		{
			_isActivated = false;
			// The window level is dropped to Normal before miniaturizing, and _isActivated is
			// cleared.
			Window.Level = NSWindowLevel.Normal;
			Window.Miniaturize (null);
		}

		private void btnFullscreen_Activated (object sender, EventArgs e)
		{
			Window.Level = NSWindowLevel.Normal;
			TD.Shares.Collect (_device, AirModelKey.MainWindow, AirModelKey.ClickFullScreen);
			// The level change and the Collect call happen on every click, but full screen toggles
			// only after an image has been received and the screenshot view is current.
			if (!recvImage || currentView != viewScreenshot) {
				return;
			}
			toggleFullScreen ();
			btnFullscreen.ToObject<tbSpecialButton> ().Reset ();
		}

		private void btnAddForm_Activated (object sender, EventArgs e)
		{
			TD.Shares.Collect (_device, AirModelKey.MainWindow, AirModelKey.AddWindow);
			AppDelegate.Shares.ShowCastMainWindow (false);
		}

		private void setConnectCastState (bool isPCCast)
		{
			
		}

		private void initControlsImage ()
		{
			btnFullVoiceMore.Image = NSImage_Extension.LocalImage ("ic_pulldown.png");
			btnFullMicrophoneMore.Image = NSImage_Extension.LocalImage ("ic_pulldown.png");
			btnRefreshQrImage.Image = NSImage_Extension.LocalImage ("btn_refresh_Qrcode.png");
			imgFullCrop.Image = NSImage_Extension.LocalImage ("ic_full_garrovikcast_logo.png");
			imgInitLine.Image = NSImage_Extension.LocalImage ("cast_line.png");
			imgExitControlInfo.Image = NSImage_Extension.LocalImage ("cast_exitcontroltip_info.tiff");
			// These background image views are taken out of the view tree instead of being given
			// images.
			imgBg1.RemoveFromSuperview ();
			imgLinkCodebg.RemoveFromSuperview ();
			imgLinkcodePopupBg.RemoveFromSuperview ();
			imgHead.Image = NSImage_Extension.LocalImage ("cast_headlogo.png");
			btnVoiceMore.Image = NSImage_Extension.LocalImage ("ic_pulldown.png");
			btnMicrophoneMore.Image = NSImage_Extension.LocalImage ("ic_pulldown.png");
			imgUserPrivilege.Image = NSImage_Extension.LocalImage ("ic_premium.png");
			imgToolPrivilege.Image = NSImage_Extension.LocalImage ("ic_premium_mini.png");
			imgQRCodeBg.Image = NSImage_Extension.LocalImage ("pic_QRcode_bg.tiff");
		}

		private void setlblConnectTip (string text, string replaceText = "")
		{
			// With replaceText, that part is styled in BlackTextColor against SmokeBlackColor for
			// the rest. Otherwise the whole text is BlackTextColor.
			if (replaceText.IsNotEmpty ()) {
				lblConnectTip.SetAttribute (text, ThemeColor.SmokeBlackColor, ThemeFont.SystemFontOfSize (_cntPageTitleFontSize), replaceText, ThemeColor.BlackTextColor,
						ThemeFont.SystemFontOfSize (_cntPageTitleFontSize), NSLineBreakMode.ByWordWrapping, 4f, NSTextAlignment.Center, -1f);
			} else {
				lblConnectTip.SetAttribute (text, ThemeColor.BlackTextColor, ThemeFont.SystemFontOfSize (_cntPageTitleFontSize), NSLineBreakMode.ByWordWrapping, 4f, NSTextAlignment.Center, -1f, 0f);
			}
			lblConnectTip.SizeToFit ();
			CGSize tipSize;
			var initSize = viewInit.Frame.Size;
			// A label wider than 320 is wrapped into 320x150 bounds. A narrower one keeps its
			// width on an 18-point line.
			if (lblConnectTip.Frame.Width > 320) {
				tipSize = lblConnectTip.TextBounds (320, 150, 0).Size;
			} else {
				tipSize = new CGSize (lblConnectTip.Frame.Width, 18);
			}
			// The label and icon are centered as a group, with the label 20 points right of the
			// icon. Example: viewInit width 600, label 200, icon 16 gives x = (600 - 216) / 2 + 20
			// = 212, and the icon sits at 192, vertically centered on the label.
			var x = (initSize.Width - (tipSize.Width + imgConnectTip.Frame.Width)) / 2 + 20;
			var tipOrigin = new CGPoint (x, lblConnectTip.Frame.Y).ToInt ();
			lblConnectTip.Frame = new CGRect (tipOrigin, tipSize);
			imgConnectTip.SetFrameOrigin (new CGPoint (tipOrigin.X - 20, tipOrigin.Y + (tipSize.Height - imgConnectTip.Frame.Height) / 2).ToInt ());
		}

		private void inittbvDevices (AirDevice currDevice)
		{
			// The existing delegate is reused when there is one, and a new one is attached only
			// when the table has none.
			var tableDelegate = tbvDevices.Delegate?.ToObject<tbTableViewDelegateForCastDevice> ();
			if (tableDelegate == null) {
				tableDelegate = new tbTableViewDelegateForCastDevice (tbvDevices, tbvDevices_SelectedDidChanged);
			}
			// IsInitial is held true while the data is reloaded and the first row selected, and
			// cleared at the end.
			tableDelegate.IsInitial = true;
			if (tbvDevices.Delegate == null) {
				tbvDevices.Delegate = tableDelegate;
			}
			// Lists only devices that are connected and are cast devices, taken from a fresh
			// snapshot on each call.
			_dsCastDevices = new TBTableViewDataSourceFoCastDevice () {
				Items = airSocket.CastDevices.Where (aa => aa.MirrorObject.Status == SeldeVia.StatusEnum.Connected && aa.IsCastDevice).ToList ()
			};
			tbvDevices.DataSource = _dsCastDevices;
			tbvDevices.ReloadData ();
			tbvDevices.AllowsEmptySelection = false;
			// Selects the row of currFullDevice. When it is not in the list, no row is selected
			// here.
			var index = _dsCastDevices.Items.FindIndex (aa => aa.Equals (currFullDevice, false));
			if (index != -1) {
				tbvDevices.SelectRow (index, false);
			}
			tableDelegate.IsInitial = false;
		}

		private void tbvDevices_SelectedDidChanged (object sender, ShouldSelectRowEventArg e)
		{
			if (_dsCastDevices == null) {
				return;
			}
			try {
				// The matching decrement sits in finally, so the count stays balanced even when an
				// index or cast throws.
				processingCount++;
				var device = _dsCastDevices.Items [e.NewSelectedRow];
				if (device != null && !device.Equals (currFullDevice, false)) {
					// A previous full-screen device other than this window's own has its window
					// leave full screen before the switch.
					if (currFullDevice != null && !currFullDevice.Equals (_device, false)) {
						currFullDevice.MirrorObject.DisplayWindow.ToObject<CastMainController> ().ExitFullScreen ();
					}
					currFullDevice = device;
					var castWindow = device.MirrorObject.DisplayWindow.ToObject<CastMainController> ();
					var view = castWindow.MainView;
					// The selected device's MainView is hosted in this window below viewDevices,
					// filling the window, and that device's controller is marked full screen with
					// this window's fit setting.
					Window.ContentView.AddSubview (view, NSWindowOrderingMode.Below, viewDevices);
					view.Frame = new CGRect (CGPoint.Empty, Window.Frame.Size);
					castWindow.IsFullScreen = true;
					castWindow.SetFitSize (_isFitSize);
				}
			} catch (Exception ex) {
				Log.Warning (ex, "", Array.Empty<object> ());
			} finally {
				processingCount--;
			}
		}

		private void setviewDevices (bool state, bool addView)
		{

		}

		private void setCastMainWindowsLevel (NSWindowLevel windowLevel)
		{
			foreach (NSWindow window in AppDelegate.Shares.Windows) {
				// Only windows whose identifier matches "castmain" are changed.
				if (!window.Identifier.IsEmpty () && window.Identifier.Compare ("castmain")) {
					CastMainController castMainControl = window.WindowController.ToObject<CastMainController> ();
					// A Floating request raises only windows whose controller's CastWindowLevel is
					// Floating, and the rest are set to Normal. Any other level is applied to
					// every such window.
					if (windowLevel == NSWindowLevel.Floating) {
						if (castMainControl.CastWindowLevel == NSWindowLevel.Floating) {
							window.Level = windowLevel;
						} else {
							window.Level = NSWindowLevel.Normal;
						}
					} else {
						window.Level = windowLevel;
					}
				}
			}
		}
	}
}
