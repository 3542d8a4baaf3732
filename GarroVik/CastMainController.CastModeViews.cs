/*
 * Sets up and lays out the pages of the cast window (title bar, cast-code page, share-live page,
 * USB page and AirPlay page), and starts remote-support casting and Bluetooth connection for the
 * current device. Layout code works in AppKit's bottom-up coordinates: each page measures its
 * container frame, places its first element a fixed gap below the top edge, and stacks later
 * elements downward by subtracting heights and gaps from the previous element's Y. Methods that
 * touch views from any thread re-post themselves to the main thread before doing anything else.
 * Most page setup bodies catch and log exceptions, so a failed layout leaves the page partly
 * arranged instead of crashing.
 */
using System;
using Foundation;
using AppKit;
using Serilog;
using System.Collections.Generic;
using SeldeVia;
using static SeldeVia.Common;
using CoreGraphics;
using static SeldeVia.MyBluetooth;
using System.Collections.Concurrent;

namespace GarroVik
{
	public partial class CastMainController : NSWindowController, ICWindow
	{
		#region Function		

		/// <summary>
		/// Builds the window title, icon and network-status badge for a device. When stitle is
		/// empty the title is the device name joined to the application name. The icon is the USB
		/// sign for USB play, otherwise the LAN or remote icon depending on whether Status is
		/// MyNetwork. Exceptions are logged as warnings and swallowed.
		/// </summary>
		private void setTitleView(AirDevice device, string stitle = "") {
		    // Off the main thread the call re-enters itself through BeginInvokeOnMainThread and
		    // returns, so the body only ever runs on the main thread.
		    if (!Foundation.NSThread.IsMain) {
		        BeginInvokeOnMainThread(delegate()
		        {
		            setTitleView(device, stitle);
		        });
		        return;
		    }
		    try{
		        TBTitleView view = Window.TitleView.ToObject<TBTitleView>();
		        string title = stitle.IsEmpty() ?
		            $"{device.Name} - {Common.GetApplicationName()}" : stitle;
		        view.Title = title;
		        view.MinLeftWidth = 80;
		        view.TitleImage = device.IsUsbPlay ? 
		            NSImage_Extension.LocalImage("cast_usbsign.png") : 
		            NSImage_Extension.LocalImage(
		            device.Status == AirDeviceStatus.MyNetwork ? "ic_lan.png" : "ic_remote.png");
		        view.NeedsDisplay = true;
		    
		        // The localized status string is split on '|'; part 1 is used for MyNetwork and
		        // part 2 otherwise, and with fewer than three parts the badge text falls back to
		        // empty.
		        string[] strParts = "Common_Connection_Status".LocalString().Split('|');
		    
		        lblNetworkStatus.StringValue = device.IsUsbPlay ? 
		            "Cast_Select_UsbPlay_Text".LocalString() : 
		            strParts.Length>2 ? (device.Status == AirDeviceStatus.MyNetwork ? strParts[1] : strParts[2]) : "";
		        lblNetworkStatus.BackgroundColor = ThemeColor.BlackColor;
		        lblNetworkStatus.TextColor = ThemeColor.BlackTextColor;
		        lblNetworkStatus.SizeToFit();
		    
		        // The badge is sized to the label's fitted width plus 40 and a fixed height of 30.
		        viewNetworkStatus.SetFrameSize(new CGSize(
		            lblNetworkStatus.Frame.Width + 40,
		            30
		        ));
		        CGRect srtFrame = viewNetworkStatus.Frame;
		        // Centers the label inside the badge; for example a 60-wide label in a 100-wide
		        // badge gets X = (100 - 60) / 2 = 20.
		        lblNetworkStatus.Frame = new CGRect(
		            (srtFrame.Width - lblNetworkStatus.Frame.Width) / 2,
		            (srtFrame.Height - lblNetworkStatus.Frame.Height) / 2,
		            lblNetworkStatus.Frame.Width,
		            lblNetworkStatus.Frame.Height
		        ).ToInt();
		    }
		    catch (Exception e) {
		        Log.Warning(e, "setTitleView");     
		    }
		}

		private void setbtnTurnLeft() {
		    // The as cast yields null if the outlet is not a tbSpecialButton, and the next
		    // assignment would then throw.
		    tbSpecialButton btn = btnTurnLeft as tbSpecialButton;
		    btn.AllowMouseDownBackground = false;
		    btn.AllowMouseHoverBackground = false;
		    btn.ImageSize = _toolButtonSize;
		    btn.MouseHoverImage = ResourcesHelper.GetImage("cast_rollpage_hover.png");
		    btn.MouseExitImage = ResourcesHelper.GetImage("cast_rollpage.png");
		    btn.DisabledImage = NSImage_Extension.LocalImage("cast_rollpage_disable.png");
		    btn.NeedsDisplay = true;
		}

		/// <summary>
		/// Replaces the OK button image with a three-part image stretched to buttonWidth, passing 8
		/// for both remaining arguments of GetThreePartImage.
		/// </summary>
		private void setbtnCtrlOk(nfloat buttonWidth) {
		    using (new NSAutoreleasePool()) {

		        // The new image is built before the old one is disposed, so the button is never
		        // left pointing at a disposed image when assignment happens; the autorelease pool
		        // drains temporaries created inside the block.
		        NSImage img = NSImage_Extension.LocalImage("cast_ctrl_guid_ok.tiff").
		            GetThreePartImage(buttonWidth, 8, 8);
		        if (btnCtrlOk.Image!=null)
		        {
		            btnCtrlOk.Image.Dispose();
		        }
		        btnCtrlOk.Image = img;
		    }
		}

		/// <summary>
		/// Starts remote-support casting: starts the mirror object with the current Unix time in
		/// milliseconds, fetches the server config and pushes it to the pipe web socket with the
		/// device's RS_Key. configResult ends as None on success, RtcGetConfigFail if fetching
		/// fails, or RtcSetConfigFail if pushing fails or anything throws. Failures are reported
		/// through airSocket.OnCallBack instead of being thrown.
		/// </summary>
		private void startCastPlay(AirDevice device) {
			AirMsgType configResult = AirMsgType.Unknown;
			try{
			    Log.Information("startConnectDevice->{0}", device.Info);
			    device.MirrorObject.Start(AirFeatureTypeEnum.RemoteSupport, true, DateTimeHelper.CurrentUnixMilliseconds);
			    bool getServerConfig = device.MirrorObject.GetServerConfig(AirFeatureTypeEnum.RemoteSupport);
			
			    if (getServerConfig) {
			        if (AirSocket.Shares.CastClient.PipeWebSocket.SetRemoteSupportConfig
			            (device.MirrorObject.ClientNode.Data, device.RS_Key)) {
						configResult = AirMsgType.None;
			        }
					else {
						configResult = AirMsgType.RtcSetConfigFail;	
					}
			    }
			    else {
					configResult = AirMsgType.RtcGetConfigFail;
			    }
				Log.Information("startConnectDevice.GetServerConfig->{0},{1}",device?.Info, configResult);
				// Success path: the _device field, not the device parameter, is registered with
				// airSocket once, then streaming starts and the microphone state is recorded.
				if (configResult == AirMsgType.None){
					if (!airSocket.ExistsCastDevice(_device)) {
						airSocket.AddCastDevice(_device);
					}
					// 如果不是安卓设备，就不可以对方识别设备类型
					if (_device.IsiOS() && _device.Origin_Model.IsEmpty()) {
			            airSocket.CastClient.PipeWebSocket.SendRemoteSupportRequestDeviceInfo(device);
					}
					device.MirrorObject.StartStream(device);
					device.MirrorObject.MicrophoneStatusIsOk = AirHelper.CheckMicrophoneState();
				} else {
					// The failure message passed to the callback is just the enum name of
					// configResult.
					airSocket.OnCallBack(configResult, device,
					                     configResult.ToString(), null);
				}
			} catch (Exception ex){
				Log.Warning(ex, "connectThread.connect");
				// Any exception is reported as RtcSetConfigFail, with the full exception text as
				// the message.
				configResult = AirMsgType.RtcSetConfigFail;
			    airSocket.OnCallBack(configResult, device,
			                         ex.ToString(), null);
			}
		}

		/// <summary>
		/// Runs on a named worker thread that immediately posts its work back to the main thread,
		/// so the Bluetooth calls themselves execute on the main thread. A StartService result of 0
		/// is treated as success; any other value makes the method do nothing.
		/// </summary>
		private void startBluetoothConnect() {
		    ThreadManager.Shares.Start("startBluetoothThread", () =>{
		        NSApplication.SharedApplication.BeginInvokeOnMainThread(() => {
		            if (MyBluetooth.StartService() == 0){
		                // Looks up the Bluetooth device by _device.Origin_Name; a null result
		                // sends a Fail control log with code 1109 instead.
		                BluetoothDevice device = MyBluetooth.GetBluetoothDevice(
		                    _device.Origin_Name);
		                if (device != null){
		                    // 连接设备
		                    initBThDevice(device);
		                    // The connected notification is raised only when Connect returns true;
		                    // a false return is silent.
		                    if (device.Connect()) {
		                        // 连接通知
		                        MyBluetooth.OnConnectChanged(device, new BluetoothConnectEventArgs() {
		                            Connected = true, 
		                            EventSource = "startBluetoothConnect"
		                        });
		                    }
		                }
		                else {
		                    _device?.MirrorObject.SendControlLog(
		                        ControlStatusEnum.Fail, 1109, "");
		                }
		            }
		        });
		    });
		}

		
		#endregion
		
        #region Property
		/// <summary>
		/// The window may close only while the failure page is showing or once a close is already
		/// pending.
		/// </summary>
		public bool AllowCloseWindow => currentView == viewFail || _isWillClose;
		
		/// <summary>
		/// Running requires both the screenshot page to be current and the connection status to be
		/// Ok.
		/// </summary>
		public bool IsRunning =>  currentView == viewScreenshot && 
            _connectStatus == StatusEnum.Ok;

        public StatusEnum ConnectStatus => _connectStatus;
		
        public bool IsFullScreen {
            get { return _isFullScreen; }
            // The setter always refreshes the full-screen tools with the current tool visibility,
            // even when the value does not change.
            set {
                _isFullScreen = value;
                showFullTools(_isShowFullTools, value, false, true, guidSpecialView, "IsFullScreen");
            }
        }
		
		public NSWindowLevel CastWindowLevel => _windowLevel;

		#endregion
		
		#region Public Function
		
        public void ExitFullScreen() {
			afterExitFullScreen(true, false);
        }
		
		/// <summary>
		/// Stores the fit-to-window flag, updates the fix-screen button, then redraws the
		/// screenshot view with the current display rect and rotation; like setTitleView it
		/// re-posts itself to the main thread first.
		/// </summary>
		public void SetFitSize(bool fitSizt) {
		    if (!Foundation.NSThread.IsMain) {
		        BeginInvokeOnMainThread(() => {
		            SetFitSize(fitSizt);
		        });
		        return;
		    }
			_isFitSize = fitSizt;
		    setbtnFullFixScreenState(fitSizt);
			showviewScreenshot(_rtScreenDisplay, RealRotation, "btnFixScreen_Activated");
		}
		#endregion
		
		
		#region Cast Mode

		private void settxtQrCode(string value) {
			txtQrCode.StringValue = value;
		}
		
		/// <summary>
		/// Styles the cast-code title text, wires its "link" key to record a click and open the
		/// home URL formatted with the filtered language name, then lays out the title, QR code
		/// block and how-to button from the top of viewCastPlay downward.
		/// </summary>
		private void initviewCastPlay() {
		    try {
		        txtQrTitle.SetLinkTextForeColor(ThemeColor.GreenColor);
		        txtQrTitle.BackgroundColor = ThemeColor.ControlColor;
		        txtQrTitle.TextColor = ThemeColor.SmokeBlackColor;
		        txtQrTitle.AutomaticDataDetectionEnabled = true;
		    
		        TBTextViewDelegate textViewDelegate =
		            new TBTextViewDelegate(txtQrTitle,false);
		        textViewDelegate.CustomLinkAction += (sender, e) => {
		            if (e.CellNode.Key.Compare("link")) {
		                TD.Shares.Collect(_device, AirModelKey.MainWindow, AirModelKey.ClickGarroVikCast);
		                AirHelper.OpenUrl(
		                    string.Format(AirSetting.UrlGarroVikCastHome,
		                                  AirConfig.Shares.FilterLanguageName));
		            }
		        };
		        txtQrTitle.SetParagraphStyle(4, NSTextAlignment.Left, fontSize:_cntPageTitleFontSize);
		        txtQrTitle.CreateAttributes("Cast_Code_Label_Title".LocalString(), 0);
		    
		        CGRect srtFrame = viewCastPlay.Frame;
		        // The text view sits inside a clip view inside a scroll view, hence two Superview
		        // steps; if the cast fails the next line throws and the catch below logs it.
		        NSScrollView scrollView = txtQrTitle.Superview.Superview as NSScrollView;
		        scrollView.SetFrameSize(new CGSize(
		            srtFrame.Width - _cntGuidTextSplitWidth, 
		            scrollView.Frame.Height
		        ));
		        tbTextView textView = txtQrTitle.ToObject<tbTextView>();
		        // FitHeight must run before positioning because the origin Y below is computed
		        // from the fitted scroll view height.
		        textView.FitHeight();
		        textView.AllowsDrawInsertionPoint = false;
		        // Centered with a 3-point shift left and raised 3 points; for a 400-wide page and
		        // a split width of 80 the scroll view is 320 wide at X = (400 - 320) / 2 - 3 = 37.
		        scrollView.SetFrameOrigin(new CGPoint(
		            (srtFrame.Width - scrollView.Frame.Width) / 2 - 3,
		            srtFrame.Height - scrollView.Frame.Height - _cntTitleHeight + 3
		        ).ToInt());
		        
		        // The QR block is placed below the title text, separated by a gap equal to
		        // _cntSelectedFontSize.
		        viewQrCodeSub.SetFrameOrigin(new CGPoint(
		            (srtFrame.Width - viewQrCodeSub.Frame.Width) / 2,
		            scrollView.Frame.Y - viewQrCodeSub.Frame.Height - _cntSelectedFontSize
		        ).ToInt());
		    
		        setbtnHowtoFrameOrigin();
		    
		        WhiteView wv = viewQRCodeSub2.ToObject<WhiteView>();
		        wv.CornerRadius = 6;
		        wv.DrawOuterBorder = true;
		    
		        txtQrCode.Font = ThemeFont.MonospacedDigitSystemFontOfSize(22);
		    }
		    catch (Exception e) {
		        Log.Warning(e, "initviewCastPlay");     
		    }
		}

		#endregion



		#region Share Live Mode

		/// <summary>
		/// Decides from the share client's mirror status whether this machine is already receiving
		/// a share; Ring, RingOk, Ok and Capturing count as receiving, and the opposite is passed
		/// to showShareDesktopView. With no share client the status is Unknow, so
		/// showShareDesktopView gets true and a null client.
		/// </summary>
		private void initviewLivePlay() {
		
		    try {	    
		        StatusEnum status = airSocket.ShareClicent?.MirrorObject.Status ?? StatusEnum.Unknow;
		        bool shareToSelf = status == StatusEnum.Ring ||
		                           status == StatusEnum.RingOk ||
		                           status == StatusEnum.Ok ||
		                           status == StatusEnum.Capturing;
		        showShareDesktopView(!shareToSelf, airSocket.ShareClicent);

		        // The clear button copies the history button's frame, so both sit in the same
		        // spot.
		        setbtnClearShareCode();
		        setbtnShowShareCodeHistory();
		        setbtnShareLive();
		        settxtSharePrompt();
		        inittxtInputShareCode();
		    
		        setbtnStopShareDesktop();
		    
		        imgShareTitle.Image = NSImage_Extension.LocalImage("pic_cast_to.png");
		    
		        lblShareTime.StringValue = "";
		        lblShareTime.TextColor = ThemeColor.BlackColor;
		    
		        // btnShareLive is configured by setbtnShareLive above and then detached from the
		        // view tree here.
		        btnShareLive.RemoveFromSuperview();
		        
		        setShareCodeHistoryState();
		    }
		    catch (Exception e) {
		        Log.Warning(e, "initviewLivePlay");
		    }
		}

		/// <summary>
		/// Styles the share prompt and handles two link keys: "link" opens the home URL and
		/// "web_link" opens the web cast URL, each recording a ShareDesktop click first; other keys
		/// do nothing. The body has no try block, so a layout exception propagates to
		/// initviewLivePlay's catch.
		/// </summary>
		private void settxtSharePrompt() {
		    txtSharePrompt.SetLinkTextForeColor(ThemeColor.GreenColor);
		    txtSharePrompt.BackgroundColor = ThemeColor.ControlColor;
		    txtSharePrompt.TextColor = ThemeColor.SmokeBlackColor;
		    txtSharePrompt.AutomaticDataDetectionEnabled = true;
		    
		    TBTextViewDelegate textViewDelegate = new TBTextViewDelegate(txtSharePrompt, false);
		    textViewDelegate.CustomLinkAction += (sender, e) => {
		        try{
		            AttributeNode link = e.CellNode;
		            if (link.Key.Compare("link")) {
		                TD.Shares.Collect(_device, AirModelKey.ShareDesktop,
		                                  AirModelKey.ClickGarroVikCast);
		                AirHelper.OpenUrl(
		                    string.Format(AirSetting.UrlGarroVikCastHome,
		                                  AirConfig.Shares.FilterLanguageName));
		            }
		            else if (link.Key.Compare("web_link")) {
		                TD.Shares.Collect(_device, AirModelKey.ShareDesktop,
		                                  AirModelKey.ClickGotoWebCast);
		                AirHelper.OpenUrl(AirSetting.UrlWebCast);
		            }
		        }
		        catch (Exception err) {
		            Log.Warning(err, "inittxtInitDescript.CustomLinkAction");
		        }
		    };
		    
		    txtSharePrompt.SetParagraphStyle(4, NSTextAlignment.Left, fontSize:_cntPageTitleFontSize);
		    txtSharePrompt.CreateAttributes("Cast_PCcast_Content".LocalString(), 0);
		    
		    CGRect srtFrame = viewLivePlayFirst.Frame;
		    NSScrollView scrollView = txtSharePrompt.Superview.Superview as NSScrollView;
		    scrollView.SetFrameSize(new CGSize(
		        srtFrame.Width - _cntGuidTextSplitWidth,
		        scrollView.Frame.Height
		    ));
		    tbTextView textView = txtSharePrompt.ToObject<tbTextView>();
		    textView.FitHeight();
		    textView.AllowsDrawInsertionPoint = false;
		    // Same placement rule as the cast-code title: centered minus 3 points, 3 points above
		    // the title band.
		    scrollView.SetFrameOrigin(new CGPoint(
		        (srtFrame.Width - scrollView.Frame.Width) / 2 - 3,
		        srtFrame.Height - scrollView.Frame.Height - _cntTitleHeight + 3
		    ).ToInt());


		    // The share image goes 36 points below the prompt text, horizontally centered.
		    CGRect imgShareCGRect = imgShareTitle.Frame;
		    imgShareTitle.Frame = new CGRect(
		        (srtFrame.Width - imgShareCGRect.Width) / 2,
		        scrollView.Frame.Y - 36 - imgShareCGRect.Height,
		        imgShareCGRect.Width,
		        imgShareCGRect.Height
		    ).ToInt();

		    CGRect viewShareCGRect = viewShareCodeInput.Frame;

		    // The share-code input goes 30 points below the share image, horizontally centered.
		    viewShareCodeInput.Frame = new CGRect(
		        (srtFrame.Width - viewShareCGRect.Width) / 2,
		        imgShareTitle.Frame.Y - 30 - viewShareCGRect.Height,
		        viewShareCGRect.Width,
		        viewShareCGRect.Height
		    ).ToInt();
		}

		/// <summary>
		/// Sets hover, normal and disabled images with no hover or press background, then gives the
		/// clear button the history button's frame so the two overlap.
		/// </summary>
		private void setbtnClearShareCode() {
		    tbSpecialButton btn = btnClearShareCode as tbSpecialButton;
		    btn.AllowMouseDownBackground = false;
		    btn.AllowMouseHoverBackground = false;
		    btn.MouseHoverImage = ResourcesHelper.GetImage("cast_ptop_close_hover.png");
		    btn.MouseExitImage = ResourcesHelper.GetImage("cast_ptop_close_nor.png");
		    btn.DisabledImage = NSImage_Extension.LocalImage("cast_ptop_close_dis.png");
		    btn.NeedsDisplay = true;
		    btn.Frame = btnShowShareCodeHistory.Frame;
		}

		private void setbtnShowShareCodeHistory() {
		    tbSpecialButton btn = btnShowShareCodeHistory as tbSpecialButton;
		    btn.AllowMouseDownBackground = false;
		    btn.AllowMouseHoverBackground = false;
		    btn.MouseHoverImage = ResourcesHelper.GetImage("cast_ptop_history_hover.png");
		    btn.MouseExitImage = ResourcesHelper.GetImage("cast_ptop_history_nor.png");
		    btn.DisabledImage = NSImage_Extension.LocalImage("cast_ptop_history_dis.png");
		    btn.NeedsDisplay = true;
		}

		/// <summary>
		/// Sizes the button to its title width plus 14, using green for both colors passed to
		/// SetStyle.
		/// </summary>
		private void setbtnShareLive() {
		    tbFlatButton btn = btnShareLive.ToObject<tbFlatButton>();
		    btn.Title = "Cast_PClive_Btn".LocalString();
		    CGSize size = btn.TitleSize;
		    btn.SetFrameSize(new CGSize(size.Width + 14, btn.Frame.Height).ToInt());
		    NSColor foreColor = ThemeColor.GreenColor;
		    btn.Font = ThemeFont.SystemFontOfSizeThin(_cntNormalFontSize);
		    btn.SetStyle(foreColor, foreColor, false, false, true);
		}
		
		#endregion



		#region UsbPlay

		/// <summary>
		/// Lays out the USB page top-down: title 24 points below the top, device label 24 below the
		/// title and aligned to its left edge, device strip at full width 12 below, how-to text 24
		/// below the strip. It then fills the strip through loadUsbDevices; a link with key "link"
		/// opens the Android USB guide.
		/// </summary>
		private void initviewUsbPlay() {
			try{
				CGRect srtFrame = viewUsbPlay.Frame;
				nfloat guidWidth = srtFrame.Width - _cntGuidTextSplitWidth - 10;
				imgUSBPlay.Image = NSImage_Extension.LocalImage("cast_usb_guid.png");
				string title = "Cast_UsbPlay_Title".LocalString();
				lblUSBPlayTitle.SetAttribute(4, title, ThemeColor.SmokeBlackColor, NSTextAlignment.Left,
				                             ThemeFont.SystemFontOfSizeThin(_cntPageTitleFontSize));
				
				lblUsbDevices.TextColor = ThemeColor.SmokeBlackColor;
				lblUsbDevices.StringValue = "Cast_Available_Devices_Text".LocalString();

				txtUsbHowto.SetLinkTextForeColor(ThemeColor.LinkUrlColor);
				txtUsbHowto.BackgroundColor = ThemeColor.ControlColor;
				txtUsbHowto.TextColor = ThemeColor.GrayTextColor;
				txtUsbHowto.AutomaticDataDetectionEnabled = true;
				
				TBTextViewDelegate textViewDelegate = new TBTextViewDelegate(txtUsbHowto, false);
				textViewDelegate.CustomLinkAction += (sender, e) => {
					if (e.CellNode.Key.Compare("link")) {
					    TD.Shares.Collect(_device, AirModelKey.MainWindow,
					                      AirModelKey.ClickAndroidUsbPlayGuid);
					    AppDelegate.Shares.ShowAndroidUsbGuid(Window);
					}
				};
				
				txtUsbHowto.SetParagraphStyle(4, NSTextAlignment.Left, fontSize:_cntNormalFontSize);
				setbtnMoreUsbDevices();
				txtUsbHowto.CreateAttributes("Cast_Usb_Howto_Guid_Text".LocalString(), 0);

			    // Height is measured at guidWidth, 10 points narrower than the frame width given
			    // to the label, with 1000 as the height limit.
			    var titleSize = lblUSBPlayTitle.TextBounds(guidWidth, 1000, 0);
				lblUSBPlayTitle.SetFrameSize(new CGSize(
					srtFrame.Width - _cntGuidTextSplitWidth, titleSize.Height).ToInt());
				lblUSBPlayTitle.SetFrameOrigin(new CGPoint(
					(srtFrame.Width - lblUSBPlayTitle.Frame.Width) / 2,
				     srtFrame.Height - titleSize.Height - 24
					).ToInt());

				lblUsbDevices.SizeToFit();
				lblUsbDevices.SetFrameOrigin(new CGPoint(
					lblUSBPlayTitle.Frame.Left, 
				    lblUSBPlayTitle.Frame.Y - lblUsbDevices.Frame.Height - 24
				).ToInt());

				viewUsbDevices.Frame = new CGRect(
					0, 
				    lblUsbDevices.Frame.Y - viewUsbDevices.Frame.Height - 12,
				    srtFrame.Width,
				    viewUsbDevices.Frame.Height
				).ToInt();

				NSScrollView scrollView = txtUsbHowto.Superview.Superview as NSScrollView;
				scrollView.SetFrameSize(new CGSize(
					srtFrame.Width - _cntGuidTextSplitWidth, 
					scrollView.Frame.Height
				));
				tbTextView textView = txtUsbHowto.ToObject<tbTextView>();
				textView.FitHeight();
				textView.AllowsDrawInsertionPoint = false;
				scrollView.SetFrameOrigin(new CGPoint(
					(srtFrame.Width - scrollView.Frame.Width) / 2 - 3,
				    viewUsbDevices.Frame.Y - scrollView.Frame.Height - 24
					).ToInt());
				
				loadUsbDevices();
			}
			catch (Exception e){
				Log.Warning(e, "initviewUsbPlay");
			}
		}

    
		/// <summary>
		/// Rebuilds the device strip from AppDelegate.Shares.UsbDevices on the main thread, after
		/// closing the more-devices popup. All three slots are first detached; the first min(count,
		/// _cntMaxDevices) devices then get an Apple or Android icon, name, tooltip and
		/// TargetObject and are re-added to the strip.
		/// </summary>
		private void loadUsbDevices() {
			if (!Foundation.NSThread.IsMain) {
				BeginInvokeOnMainThread(() => {
				    loadUsbDevices();
				});
				return;
			}
			closePopupMoreDevices();
			try{
				bool hideMoreButton = true;
				List<AirDevice> lstUsbDevice = AppDelegate.Shares.UsbDevices;
				CGRect srtFrame = viewUsbDevices.Frame;
				List<NSView> lstView = new List<NSView>() {
					viewDevice1, viewDevice2, viewDevice3
				};
				foreach (NSView view in lstView) {
				    view.RemoveFromSuperview();
				}
				int usbDeviceCount = lstUsbDevice.Count;
				// With an empty list no slot is re-added, the more button stays hidden and the USB
				// guide image is shown.
				if (usbDeviceCount>0){
					List<NSImageView> lstImgView = new List<NSImageView>() {
						imgUsbDevice1, imgUsbDevice2,imgUsbDevice3
					};
					List<NSTextField> lstTxtView = new List<NSTextField>() {
						lblUsbDevice1, lblUsbDevice2, lblUsbDevice3
					};
					nfloat viewsWidth = 0;
					int deviceCount = usbDeviceCount>_cntMaxDevices ? _cntMaxDevices : usbDeviceCount;
					for (int i = 0; i < deviceCount; i++) {
						AirDevice device = lstUsbDevice[i];
						ActionImageView imgView = lstImgView[i].ToObject<ActionImageView>();
						if (AirDevice_Extensions.IsiOS(device)) {
							imgView.Image = NSImage_Extension.LocalImage("cast_apple_icon.tiff");
						}
						else {
							imgView.Image = NSImage_Extension.LocalImage("cast_android_icon.tiff");
						}
						imgView.AllowAddHandCursor = true;
						imgView.TargetObject = device;
						imgView.ToolTip = device.Name;
						lstTxtView[i].StringValue = device.Name;
						lstTxtView[i].ToolTip = device.Name;

						viewsWidth += lstView[i].Frame.Width + 4; // 每个设备栏中间间距难4
						lstView[i].RemoveFromSuperview();
						viewUsbDevices.AddSubview(lstView[i]);
					}
					// When devices overflow the strip starts at X = 24 and the more button is
					// shown; otherwise the row is centered, e.g. two 100-wide slots give
					// viewsWidth 208, so in a 400-wide strip fX = 96 and the second slot lands at
					// 200.
					nfloat fX = usbDeviceCount>_cntMaxDevices ? 24 : (viewUsbDevices.Frame.Width-viewsWidth) / 2;
					// Every slot is vertically centered using viewDevice1's height.
					nfloat fY = (srtFrame.Height - viewDevice1.Frame.Height) / 2;
					for (int i = 0; i < deviceCount; i++) {
						lstView[i].SetFrameOrigin(new CGPoint(fX, fY).ToInt());
						fX += lstView[i].Frame.Width + 4;
					}

					hideMoreButton = usbDeviceCount <= _cntMaxDevices;
					// Clearing these lists only drops the local references; the views stay in the
					// strip.
					lstImgView.Clear();
					lstTxtView.Clear();
				}
				
				// The guide image is shown only when there are no USB devices.
				imgUSBPlay.Hidden = usbDeviceCount != 0;
				btnMoreUsbDevices.Hidden = hideMoreButton;
				lstView.Clear();
			}
			catch (Exception e) {
				Log.Warning(e, "loadUsbDevices");
			}
		}
        #endregion


        #region AirPlay

        /// <summary>
        /// Lays out the AirPlay page: title 24 points below the top at X = 30, description 24
        /// points above the top edge of the AirPlay service text, and the guide GIF stretched to
        /// fill the space between them with 24-point gaps.
        /// </summary>
        private void initviewAirPlay() {
		    try {
		        // Fills the service text for the current AirPlay status before layout, since the
		        // description position depends on that text's scroll view.
		        settxtAirPlayService(iOSAirPlay.Status, true);
		        
		        CGRect srtFrame = viewAirPlay.Frame;
		        nfloat guidWidth = srtFrame.Width - _cntGuidTextSplitWidth - 10;
		        imgAirPlaySelecterGuid.Image = NSImage_Extension.LocalGifImage("gif_air_guide", true);
		        string title = "Cast_AirPlay_Title".LocalString();
			    lblAirPlayTitle.SetAttribute(4, title, ThemeColor.SmokeBlackColor, NSTextAlignment.Left,
			                                 ThemeFont.SystemFontOfSizeThin(_cntPageTitleFontSize));
			    var titleSize = lblAirPlayTitle.TextBounds(guidWidth, 1000, 0);
			    nfloat picLeft = 0;
			    nfloat titleTop = 0;
			    nfloat titleWidth = 0;
			    nfloat titleHeight = 0;
			    nfloat intervalGap = 24;
			    titleTop = srtFrame.Height - titleSize.Height - intervalGap;
			    picLeft = 30;
			    titleWidth = srtFrame.Width - _cntGuidTextSplitWidth;
			    titleHeight = titleSize.Height;
			    lblAirPlayTitle.Frame = new CGRect(picLeft, titleTop, titleWidth, titleHeight).ToInt();
			
			    // 说明文字
			    title = "Cast_AirPlay_Tip".LocalString();
			    // The tip text is formatted with the AirPlay server name as the first placeholder
			    // and "Mac" as the second.
			    title = string.Format(title, iOSAirPlay.ServerName, "Mac");
			    lblAirPlayDescription.SetAttribute(4, title, ThemeColor.SmokeBlackColor, NSTextAlignment.Left,
			                                       ThemeFont.SystemFontOfSizeThin(_cntPageTitleFontSize));

				NSScrollView svAirPlayService = txtAirPlayService.Superview.Superview as NSScrollView;
				titleSize = lblAirPlayDescription.TextBounds(guidWidth, 1000, 0);
			    picLeft = 30;
			    // Frame.Bottom here is Y + Height, which is the top edge in bottom-up coordinates,
			    // so the description sits above the service text.
			    titleTop = svAirPlayService.Frame.Bottom + intervalGap;
			    titleWidth = srtFrame.Width - _cntGuidTextSplitWidth;
			    titleHeight = titleSize.Height;
			    lblAirPlayDescription.Frame = new CGRect(picLeft, titleTop, titleWidth, titleHeight).ToInt();
			
			    // Fills the gap between description and title; with title Y 500 and description
			    // top 200 the image height is 500 - 200 - 48 = 252 and its Y is 500 - 252 - 24 =
			    // 224.
			    titleHeight = lblAirPlayTitle.Frame.Y - lblAirPlayDescription.Frame.Bottom - intervalGap * 2;
			    picLeft = (srtFrame.Width - imgAirPlaySelecterGuid.Frame.Width) / 2;
			    titleTop = lblAirPlayTitle.Frame.Y - titleHeight - intervalGap;
			    titleWidth = imgAirPlaySelecterGuid.Frame.Width;
			    imgAirPlaySelecterGuid.Frame = new CGRect(
			        picLeft, titleTop, titleWidth, titleHeight
			    ).ToInt();
		    }
		    catch (Exception e) {
		        Log.Warning(e, "initviewAirPlay");
		    }
        }
        #endregion

    }
}
