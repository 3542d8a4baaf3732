using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using SeldeVia;
using AppKit;
using AVFoundation;
using CoreGraphics;
using Foundation;
using Newtonsoft.Json.Linq;

#if USE_SERVICE
using garrovik_QServerCommon;
#endif

namespace GarroVik
{
    public partial class CastMainController : NSWindowController, ICWindow
    {
        #region  Properties

		public NSView MainView => viewMain;

        public bool IsConnecting => _isConnected || currentView == viewConnect || currentView == viewScreenshot;

		#endregion Properties
		/// <summary>
		/// set control button
		/// </summary>
		/// <param name="state">If set to <c>true</c> control is on, set state button color to blue.</param>
		/// <param name="setIsSelected">state button highlight use IsHilitedButTemporaryProperty, if true set IsSelected true</param>
		void setbtnControl(bool state, bool setIsSelected = true)
		{
			if (NSThread.IsMain is false)
			{
				BeginInvokeOnMainThread(() =>
				{
					setbtnControl(state, setIsSelected);
				});
				return;
			}

			tbSpecialButton button = btnControl as tbSpecialButton;
			button.AllowMouseDownBackground = false;
			button.AllowMouseHoverBackground = false;
			button.ImageSize = _toolButtonSize;
			button.MouseHoverImage = ResourcesHelper.GetImage("cast_ctrl_hover.png");
			button.MouseExitImage = ResourcesHelper.GetImage("cast_ctrl.png");
			button.DisabledImage = "cast_ctrl_disable.png".LocalImage();
			button.SelectedImage = ResourcesHelper.GetImage("cast_ctrl_hover.png");

			if (state is false)
			{
				button.ToolTip = "Cast_OpenControl_Tip".LocalString();
			}
			else
			{
				button.ToolTip = "Cast_CloseControl_Tip".LocalString();
            }

			if (setIsSelected)
			{
				button.IsSelected = state;
			}
			button.NeedsDisplay = true;
		}

		void setbtnPhoneSetting()
		{
			tbSpecialButton button = btnPhoneSetting as tbSpecialButton;
			button.AllowMouseDownBackground = false;
			button.AllowMouseHoverBackground = false;
			button.ImageSize = _toolButtonSize;
			button.MouseHoverImage = ResourcesHelper.GetImage("cast_ios_setting_hover.png");
			button.MouseExitImage = ResourcesHelper.GetImage("cast_ios_setting.png");
			button.DisabledImage = "cast_ios_setting_disable.png".LocalImage();
			button.ToolTip = "Setting_ControlCenterHotKey_Text".LocalString();
			setControlButtonTip(btnPhoneSetting, "Setting_ControlCenterHotKey_Text".LocalString(), "ControlCenter");
			button.NeedsDisplay = true;
		}

		void setbtnExitControlTip()
		{
			tbSpecialButton button = btnExitControlTip as tbSpecialButton;
			button.AllowMouseDownBackground = false;
			button.AllowMouseHoverBackground = false;
			button.ImageSize = _toolButtonSize;
			button.MouseHoverImage = ResourcesHelper.GetImage("cast_exitcontroltip_hover.png");
			button.MouseExitImage = ResourcesHelper.GetImage("cast_exitcontroltip.png");
			button.DisabledImage = "cast_exitcontroltip.png".LocalImage();
			button.NeedsDisplay = true;
		}

		void setbtnBack(bool isAndroid)
		{
			tbSpecialButton button = btnBack as tbSpecialButton;
			button.AllowMouseDownBackground = false;
			button.AllowMouseHoverBackground = false;
			button.ImageSize = _toolButtonSize;
			if (isAndroid)
			{
				button.MouseHoverImage = ResourcesHelper.GetImage("cast_android_back_hover.png");
				button.MouseExitImage = ResourcesHelper.GetImage("cast_android_back.png");
				button.DisabledImage = "cast_android_back_disable.png".LocalImage();
			}
			else
			{
				button.MouseHoverImage = ResourcesHelper.GetImage("cast_ios_back_hover.png");
				button.MouseExitImage = ResourcesHelper.GetImage("cast_ios_back.png");
                button.DisabledImage = "cast_ios_back_disable.png".LocalImage();
			}
            setControlButtonTip(btnBack, "Common_Back".LocalString(), "Back");
			button.NeedsDisplay = true;
		}

        void setControlButtonTip(NSButton button, string tip, string hotKey)
        {
            string hotKeyText = AirConfig.Shares.GetHotKeys(hotKey);
            if (hotKeyText.IsNotEmpty())
            {
                hotKeyText = AirHotKeys.GetHotKeyString(hotKeyText, false);
            }
            button.ToolTip = tip + (hotKeyText.IsNotEmpty() ? "(" + hotKeyText + ")" : "");
        }

		void setbtnHome(bool isAndroid)
		{
			tbSpecialButton button = btnHome as tbSpecialButton;
			button.AllowMouseDownBackground = false;
			button.AllowMouseHoverBackground = false;
			button.ImageSize = _toolButtonSize;
			if (isAndroid)
			{
				button.MouseHoverImage = ResourcesHelper.GetImage("cast_android_home_hover.png");
				button.MouseExitImage = ResourcesHelper.GetImage("cast_android_home.png");
				button.DisabledImage = "cast_android_home_disable.png".LocalImage();
			}
			else
			{
				button.MouseHoverImage = ResourcesHelper.GetImage("cast_ios_home_hover.png");
				button.MouseExitImage = ResourcesHelper.GetImage("cast_ios_home.png");
				button.DisabledImage = "cast_ios_home_disable.png".LocalImage();
			}
            setControlButtonTip(btnHome, "home".LocalString(), "Home");
			button.NeedsDisplay = true;
		}

		void setbtnRecent(bool isAndroid)
		{
			tbSpecialButton button = btnRecent as tbSpecialButton;
			button.AllowMouseDownBackground = false;
			button.AllowMouseHoverBackground = false;
			button.ImageSize = _toolButtonSize;
			if (isAndroid)
			{
				button.MouseHoverImage = ResourcesHelper.GetImage("cast_android_change_hover.png");
				button.MouseExitImage = ResourcesHelper.GetImage("cast_android_change.png");
				button.DisabledImage = "cast_android_change_disable.png".LocalImage();
			}
			else
			{
				button.MouseHoverImage = ResourcesHelper.GetImage("cast_ios_recent_hover.png");
				button.MouseExitImage = ResourcesHelper.GetImage("cast_ios_recent.png");
                button.DisabledImage = "cast_ios_recent_disable.png".LocalImage();
			}
            setControlButtonTip(btnRecent, "Setting_RecentHotKey_Text".LocalString(), "Recent");
			button.NeedsDisplay = true;
		}

		void setbtnNotify()
		{
			tbSpecialButton button = btnNotify as tbSpecialButton;
			button.AllowMouseDownBackground = false;
			button.AllowMouseHoverBackground = false;
			button.ImageSize = _toolButtonSize;
			button.MouseHoverImage = ResourcesHelper.GetImage("cast_ctrl_notify_hover.png");
			button.MouseExitImage = ResourcesHelper.GetImage("cast_ctrl_notify.png");
			button.DisabledImage = "cast_ctrl_notifiy_disable.png".LocalImage();
            setControlButtonTip(btnNotify, "Common_notifycenter_tips".LocalString(), "Notice");
			button.NeedsDisplay = true;
		}

		/// <summary>
		/// Sets the fail view.
		/// </summary>
		/// <param name="code"> error code</param>
		/// <param name="msgType"> message type</param>
		/// <param name="closeLastAlert"> Is close exist notify</param>
		/// <param name="sendCancelCmd"> Is send cancel cmd to device</param>
		public void SetFail(AirConnectError code, AirMsgType msgType = AirMsgType.Unknown, bool closeLastAlert = true, bool sendCancelCmd = true, string fromModule = "")
        {
			if (NSThread.IsMain is false)
			{
				BeginInvokeOnMainThread(() =>
				{
					SetFail(code, msgType, closeLastAlert, sendCancelCmd,fromModule);
				});
				return;
			}

			if (_isWillClose)
			{
                return;
            }

            _connectStatus = StatusEnum.Failure;

			if (currentView == viewFail)
			{
				Log.Information("setViewFail->{0} exists from {1}", code, fromModule);
				return;
			}

			try
			{
				int disConnectCode = (int)msgType == 0 ? -1740000 : -1740000 - (int)msgType;
				disConnectDevice(true, disConnectCode, true, false, sendCancelCmd);

				if (closeLastAlert)
				{
					lastAlert = null;
				}

				_displayImage = null;
				closeShareConnectTip();

				if (_device?.IsCastDevice ?? false)
				{
                    int timeUsed = _device?.MirrorObject.TotalFrame > 0 ? 5 : 0;
                    MCSErrorEnum status = MCSErrorEnum.None;
                    switch (msgType)
                    {
                        case AirMsgType.RtcCantRecvImage:
                            status = MCSErrorEnum.CantRecvImage;
                            break;
                        case AirMsgType.RtcDisconnected:
                        case AirMsgType.RSHeartbeartDelay:
                            status = MCSErrorEnum.RtcDisconnected;
                            break;
                        case AirMsgType.RtcDisconnectedByNetwork:
                            status = MCSErrorEnum.LinkDeviceFail;
                            break;
                        case AirMsgType.RtcIceConnectFail:
                            status = MCSErrorEnum.RtcIceConnectFail;
                            break;
                        case AirMsgType.RtcSetConfigFail:
                            status = MCSErrorEnum.RtcSetConfigFail;
                            break;
                        case AirMsgType.RtcGetConfigFail:
                            status = MCSErrorEnum.RtcGetConfigFail;
                            break;
                        case AirMsgType.RtcInvalidMqtt:
                            status = MCSErrorEnum.RtcInvalidMqtt;
                            break;
                    }
					AirDataCollector.Shares.SendUseLog(_device, timeUsed, (int)status);
				}
            }
			catch (Exception ex)
			{
				Log.Warning(ex, "setViewFail");
			}
			finally
			{
                showviewFail(code);
			}
		}

		void closeController(bool showTip)
		{
			if (NSThread.IsMain is false)
			{
				BeginInvokeOnMainThread(() =>
				{
					closeController(showTip);
				});
				return;
			}

			hideExitControlTip();

			if (_device != null)
			{
				if (_device.BluetoothDevice?.IsConnected ?? false)
				{
					IsHideCursor = false;
					_device.MirrorObject.IsAccessibilityOn = false;
					if (showTip)
					{
						showGuidInfo("Cast_RemoteControl_Close_Tip".LocalString());
					}

					if (_device.IsAndroid())
					{
						if (_device.IsCastPlay)
						{
                            sendAddOnrequest(false, null);
                        }
                        _device.BluetoothDevice = null;
					}
					else
					{
						_device.BluetoothDevice.DisConnect();
					}
				}
			}
		}

		void sendAddOnrequest(bool state, Action action = null)
		{
            string rs_key = _device.RS_Key;
            ThreadManager.Shares.Start("checkAddonStatus", ()=>
            {
                airSocket.CastClient.PipeWebSocket.SendRemoteSupportAddonRequest(state, rs_key, false);
            }, action, ThreadPriority.Normal);
        }

		void showviewFail(AirConnectError code)
		{
			try
			{
				bool isShowToWeb = _device?.IsCastDevice ?? false;
				closeController(false);
				setControlStatus(false);
				setToolButtonsState(false, "showviewFail");
				setWindowFullscreenButtonsState(false);
				if (_isFullScreen)
				{
					_exitFullMode = 1;
					toggleFullScreen();
				}

				string title = "";
				string desc = "";
				string buttonLabel1 = (_device?.IsShareDevice ?? false) ? "Common_gotit_tip".LocalString() : "Common_OK2".LocalString();
				string buttonLabel2 = "";
				string imgName = "pic_devicefailed.png";
				bool showHelpButton = false;
				Action<nint> action = null;
				switch (code)
				{
					case AirConnectError.maxConcurrent:
						imgName = "pic_popups_error.tiff";
						title = "common_client_connection_limit".LocalString();
						break;
					case AirConnectError.connectcode_error:
						imgName = "pic_popups_error.tiff";
						title = "Cast_PCcast_Error".LocalString();
						buttonLabel2 = "Common_Retry".LocalString();
						action = (nint retCode) =>
						{
							if (retCode == (int)AirAlertButtonEnum.Alternate)
							{
								string targetCode = txtInputShareCode.StringValue.Replace(" ", "").Replace("-", "");
								startShareDesktop(targetCode);
							}
						};
						break;
					case AirConnectError.refuse:
						imgName = "pic_popups_error.tiff";
						title = "Cast_PCcast_Rejected".LocalString();
						break;
					case AirConnectError.offline:
						imgName = "pic_popups_error.tiff";
						title = "Cast_PCcast_Error".LocalString();
						break;
					case AirConnectError.network_fail:
						imgName = "pic_popups_nonetwork.tiff";
						title = "Cast_PCcast_Fail".LocalString();
						break;
					case AirConnectError.localOnly:
						imgName = "pic_popups_error.tiff";
						title = "Remote_Connect_Support_Cancel".LocalString();
						break;
					case AirConnectError.fail:
					case AirConnectError.timeout:
						if (SCNetworkReachability.Shares.NetworkIsConnected)
						{
							if (isShowToWeb)
							{
								desc = "Device_Disconnected_Title".LocalString();
								title = "Device_Disconnected_Tips".LocalString();
								showHelpButton = _device != null && _device.IsAndroid() && _device.IsCastPlay;
								imgName = "cast_ptop_devicefailed_computer.tiff";
							}
							else
							{
								imgName = "pic_popups_nonetwork.tiff";
								if (code == AirConnectError.timeout)
								{
									title = "rs_connect_time_out".LocalString();
								}
								else
								{
									title = "rs_common_rsnetworkissue_tips".LocalString();
								}
							}
						}
						else
						{
							if (isShowToWeb)
							{
								imgName = "pic_brokennet.png";
							}
							else
							{
								imgName = "pic_popups_nonetwork.tiff";
							}

							desc = "common_connection_failed_title".LocalString();
							title = "rs_common_disconnect_tip".LocalString();
						}
						break;
					case AirConnectError.userCancel:
						if (isShowToWeb)
						{
							desc = "Device_Disconnected_Title".LocalString();
							title = "Device_Disconnected_Tips".LocalString();
							imgName = "cast_ptop_devicefailed_computer.tiff";
						}
						else
						{
							title = "rs_connect_support_cancel".LocalString();
							imgName = "pic_popups_error.tiff";
						}
						break;
					case AirConnectError.usbPlayFailed:
						desc = "Cast_iOSCreateCameraFail_Title".LocalString();
						title = "Cast_iOSCreateCameraFail_Prompt".LocalString();
						break;
					case AirConnectError.cameraAccessFailed:
						desc = "Cast_iOSCreateCameraFail_Title".LocalString();
						title = "Cast_CameraPermissionsDenied_Text".LocalString();
						buttonLabel1 = "Cast_ToOpen_Button".LocalString();
						imgName = "cast_cameraaccessfail.png";
						break;
					default:
						if (isShowToWeb is false)
						{
							title = "SOS_Connect_InvalidCode".LocalString();
							imgName = "pic_popups_error.tiff";
						}
						break;
				}

				if (CurrentDevice?.IsShareDevice ?? false)
				{
					AlertController alert = new AlertController("Cast_PCcast_fail_title".LocalString(), buttonLabel1, buttonLabel2, title)
					{
						Icon = imgName.IsNotEmpty() ? imgName.LocalImage() : null,
						Action = action
					};
					ShowAlert(alert);
					return;
				}
				setContentSize(new CGSize(_contentSize.Width, _contentSize.Height + (_cntTitleHeight - _titleHeight)));
				currentView = viewFail;
				var viewBounds = viewFail.Frame;
				var image = imgName.LocalImage();
				imgFailIcon.Image = image;
				imgFailIcon.SizeToFit();
				imgFailIcon.Frame = new CGRect((viewBounds.Width - image.Size.Width) / 2, imgFailIcon.Frame.Y, image.Size.Width, image.Size.Height).ToInt();

				var labelWidth = 360;
				var height = 200;
				lblFailTitle.SetAttribute(4, desc, ThemeColor.BlackTextColor, NSTextAlignment.Center, ThemeFont.SystemFontOfSizeThin(18));
				lblFailTip.SetAttribute(6, title, ThemeColor.LightBlackColor, NSTextAlignment.Center, ThemeFont.SystemFontOfSizeThin(_cntPageTitleFontSize));

				var frame = lblFailTitle.TextBounds(labelWidth, height);
				lblFailTitle.SetFrameSize(new CGSize(labelWidth, frame.Height).ToInt());
				lblFailTitle.SetFrameOrigin(new CGPoint((viewBounds.Width - lblFailTitle.Frame.Width) / 2, imgFailIcon.Frame.Y - frame.Height - _cntPageTitleFontSize).ToInt());

				frame = lblFailTip.TextBounds(labelWidth, height);
				lblFailTip.SetFrameSize(new CGSize(labelWidth, frame.Height).ToInt());
				lblFailTip.SetFrameOrigin(new CGPoint((viewBounds.Width - lblFailTip.Frame.Width) / 2, lblFailTitle.Frame.Y - frame.Height - 20).ToInt());

				btnBrokenGuid.Hidden = showHelpButton is false;
				btnBrokenGuid.SetFrameOrigin(new CGPoint((viewBounds.Width - btnBrokenGuid.Frame.Width) / 2, 20));

				if (buttonLabel1.IsEmpty())
				{
					btnRetry.Hidden = true;
				}
				else
				{
                    btnRetry.Hidden = false;
					setButtonStyle(btnRetry, 0, buttonLabel1, 120, false, (int)code);
					btnRetry.SetFrameOrigin(new CGPoint((viewBounds.Width - btnRetry.Frame.Width) / 2, lblFailTip.Frame.Y - btnRetry.Frame.Height - 26).ToInt());
				}
			}
			catch (Exception ex)
			{
				Log.Warning(ex, nameof(showviewFail));
			}
		}

		void setButtonStyle(NSButton button, nfloat width, string title = "", float minWidth = 0, bool grayImage = false, int errorCode = 0)
		{
			nfloat buttonWidth = width == 0 ? button.Frame.Width : width;
			var img = errorCode == (int)AirConnectError.cameraAccessFailed ? "Button_Normal_Green.png".LocalImage() : "btn_backbg.png".LocalImage();
			var grayImg = errorCode == (int)AirConnectError.cameraAccessFailed ? "Button_Normal_Gray.png".LocalImage() : "btn_backbg_disable.png".LocalImage();
			var color = errorCode == (int)AirConnectError.cameraAccessFailed ? ThemeColor.WhiteColor : ThemeColor.BlackTextColor;

			if (title.IsNotEmpty())
			{
				button.Title = title;
				buttonWidth = button.AttributedTitle.Size.Width + 60;

				if (buttonWidth > button.Frame.Width)
				{
					buttonWidth = button.Frame.Width;
				}
			}

			if (minWidth != 0 && buttonWidth < minWidth)
			{
				buttonWidth = minWidth;
			}
			button.Image = img.GetThreePartImage(buttonWidth, 15, 15);

			button.AlternateImage = grayImg.GetThreePartImage(buttonWidth, 15, 15);
			button.SetTextColor(color);
			button.ToObject<tbHanderButton>().ActionCode = errorCode;
		}

		void connectAirPlay(AirDevice device)
		{
			if (device.IsUsbPlay)
			{
				return;
			}

			Log.Information("ConnectAirPlay->{0}", device?.Info);
			AppDelegate.Shares.BrightWindowFront(Window, false);
			if (_isConnected)
			{
				return;
			}

			_isConnected = true;
			onConnectDevice(device);
			airSocket.OnCallBack(AirMsgType.RtcIceConnected, device);
			ThreadManager.Shares.Start("waitReceiveImage", () =>
			{
				do
				{
					Thread.Sleep(10);
				}
				while (device.MirrorObject.TotalFrame <= 0 && !_isWillClose);
				airSocket.OnCallBack(AirMsgType.StartScreensharing, device);
			}, null, ThreadPriority.Normal);
		}

		void connectCastPlay(AirDevice device)
		{
			if (device.IsCastPlay is false)
			{
				return;
			}

			Log.Information("RemoteSupportConnect->{0}", device.Info);
			AppDelegate.Shares.BrightWindowFront(Window, false);
			if (_isConnected)
			{
				return;
			}

			_isConnected = true;
			onConnectDevice(device);
			ThreadManager.Shares.Start("RemoteSupportConnect", () =>
			{
				startCastPlay(device);
			}, () =>
			{
				_isConnected = false;
			}, ThreadPriority.Normal);
		}

		public void RemoteSupportConnect(AirDevice device)
		{
			Log.Debug("-------------- Connect {0} --------------", device?.DeviceID ?? "");
			try
			{
				closePopupMoreDevices();
				closeTrialPopover();
				AppDelegate.Shares.RemoveHistoryRequestTipWindow(device);
				if (device.IsUsbPlay)
				{
					if (device.IsiOS())
					{
						if (device.iPhoneDevice.ConnectError != kAMDError.kAMDSuccess)
						{
							showviewiPhoneAuth(device);
						}
						else
                        {
                            connectiOSUsbPlay(device);
                        }
                    }
					else if (device.IsAndroid())
					{
						connectAndroidUsbPlay(device);
					}
				}
				else if (device.IsAirPlay)
				{
					connectAirPlay(device);
				}
				else
				{
					connectCastPlay(device);
				}
			}
			catch (Exception ex)
			{
				Log.Warning(ex, nameof(RemoteSupportConnect));
			}
		}

		void closePopupMoreDevices()
		{
			try
			{
                _popupMoreDevices?.Close();
                _showHistoryMenu?.Close();
			}
			catch (Exception ex)
			{
				Log.Warning(ex, nameof(closePopupMoreDevices));
			}
		}

		void connectAndroidUsbPlay(AirDevice device)
		{
			Log.Information("connectAndroidUsbPlay->{0}", device?.Info);
			AppDelegate.Shares.BrightWindowFront(Window, false);
			if (_isConnected)
			{
				return;
			}

			_isConnected = true;
			onConnectDevice(device);
			airSocket.OnCallBack(AirMsgType.RtcIceConnected, device);
			startAndroidPlay(_device);
		}

		void startAndroidPlay(AirDevice device)
		{
			_androidUsbPlay = new AndroidUsbPlay(device);
			_androidUsbPlay.Start(AirConfig.Shares.ImageFpsAndroid, AirConfig.Shares.ImageQualityAndroid);
		}

		void connectiOSUsbPlay(AirDevice device)
		{
			Log.Information("connectiOSUsbPlay->{0}", device?.Info);
			AppDelegate.Shares.BrightWindowFront(Window, false);
			if (_isConnected)
			{
				return;
			}

			_isConnected = true;
			onConnectDevice(device);
			ThreadManager.Shares.Start(nameof(connectiOSUsbPlay), () =>
			{
				startiOSUsbPlayThread(_device);
			}, null, ThreadPriority.Normal);
        }

        void startiOSUsbPlayThread(AirDevice device)
        {
            if (Common.IsLessMacOS10x14())
            {
                startCaptureSession(device);
            }
            else
            {
                //请求摄像头授权
                if (AVCaptureDevice.GetAuthorizationStatus(AVAuthorizationMediaType.Video) != AVAuthorizationStatus.Authorized)
                {
                    // Request permission to use the video camera
                    AVCaptureDevice.RequestAccessForMediaType(AVMediaType.Video, accessGranted =>
                    {
                        if (accessGranted)
                        {
                            startCaptureSession(device);
                        }
                        else
                        {
                            SetFail(AirConnectError.cameraAccessFailed, AirMsgType.CameraAccessPermissionDenied, false, true, nameof(startiOSUsbPlayThread));
                        }
                    });
                }
                else
                {
                    startCaptureSession(device);
                }
            }
            _isConnected = false;
        }

		void startCaptureSession(AirDevice device)
		{
			Log.Write("startCaptureSession->{0},{1}", device.Info, device.iPhoneDevice.DeviceRef);
			airSocket.OnCallBack(AirMsgType.RtcIceConnected, device);

			_captureSession = new tbCaptureSession(device, AirConfig.Shares.ImagePreset, AirConfig.Shares.ImageQuality);
            if (_captureSession.CreateDevice(device.DeviceID, (list) =>
            {
                foreach (var process in list)
                {
                    process.Kill();
                }
            }))
            {
                if (_captureSession is null || _captureSession.IsStopped || _isDisconnect)
                {
                    return;
                }
                _captureSession.Start((image) =>
                {
                });
            }
            else
            {
                SetFail(AirConnectError.usbPlayFailed, AirMsgType.UsbCreateiOSFail, true);
                tbCaptureSetting.ShellTccutilResetCamera(Common.GetAppSKU());
            }
		}

		void onConnectDevice(AirDevice device)
		{
			bool isAndroid = device.IsAndroid();
			bool isPC = device.IsPC();
			_device = device;
			_connectStatus = StatusEnum.connected;
			if (device.IsPC())
			{
				resetToolButtons(airSocket.User?.IsVip ?? false, false);
				resetFullToolButtons(false, true);
            }
            if (device.IsUsbPlay)
            {
                device.HasUsbPlay = true;
            }
            device.MirrorObject.DisplayWindow = this;
			device.MirrorObject.Status = StatusEnum.connected;
			setAirMirrorCallback(device, true);
			setviewFullCrop(device);
			setTitleView(device);
			setbtnBack(isAndroid);
			setbtnHome(isAndroid);
			setbtnRecent(isAndroid);
			setbtnAssist(isAndroid);
			setbtnFullAssist(isAndroid);
			setbtnFullBack(isAndroid);
			setbtnFullHome(isAndroid);
			setbtnFullRecent(isAndroid);


			setlblLink("Cast_Message_Connecting".LocalString(), device.DisplayName);
			setConnectCastState(isPC);
			currentView = viewConnect;
		}

		void setAirMirrorCallback(AirDevice device, bool addCallback)
		{
			AirMirror mirror = device.MirrorObject;
			if (mirror != null)
			{
				mirror.ScreenshotCallBack -= airMirror_ScreenshotCallBack;
				mirror.OrientationChanged -= airMirror_OrientationChanged;
				mirror.DisplayResolutionChanged -= airMirror_DisplayResolutionChanged;

				if (addCallback)
				{
					mirror.OrientationChanged += airMirror_OrientationChanged;
					mirror.ScreenshotCallBack += airMirror_ScreenshotCallBack;
					mirror.DisplayResolutionChanged += airMirror_DisplayResolutionChanged;
				}
			}
		}
	}
}
