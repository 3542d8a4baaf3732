/*
 * Runs the "connecting" sheet shown while a desktop-sharing session with one device is being set
 * up. The constructor subscribes to the shared AirSocket event stream, and airSocket_CallBack
 * keeps only events for this dialog's device. It turns status and response messages into label
 * text, a 65-second timeout, a screen-capture start or a failure report through the parent
 * CastMainController. Paths that end the dialog go through OnCloseWindow, which runs on the main
 * thread, acts once, stops the timer, unsubscribes and ends the sheet. AwakeFromNib builds the
 * window and starts in RegisterWaiting, which arms the timeout.
 */
using System;
using Foundation;
using AppKit;
using SeldeVia;
using CoreGraphics;
using Serilog;

namespace GarroVik
{
	/// <summary>
	/// 连接中 Dialog.
	/// </summary>
	[Register("ShareConnectTipController")]
	public class ShareConnectTipController : NSWindowController,ICWindow
	{
		/// <summary>
		/// The one device this dialog serves; events about other devices are dropped.
		/// </summary>
		AirDevice _device;			
		AirSocket _airSocket;
		/// <summary>
		/// Set once by OnCloseWindow; the event handler and the timeout check it so nothing runs
		/// after the dialog has closed.
		/// </summary>
		bool _isClosedWindow;
		/// <summary>
		/// The pending timeout timer, or null; a firing timer that is not this one is ignored.
		/// </summary>
		NSTimer _tmrShareConnect;
		CastMainController _parent;

		#region constructors

		// Called when created from unmanaged code
		public ShareConnectTipController(IntPtr handle) : base(handle)
		{
		}

		// Called when created directly from a XIB file
		[Export("initWithCoder:")]
		public ShareConnectTipController(NSCoder coder) : base(coder)
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="GarroVik.ShareConnectTipController"/> class.
		/// </summary>
		public ShareConnectTipController(AirDevice device,CastMainController parentWindow)
			: base("ShareConnectTip")
		{
			_device = device;
			_airSocket = AirSocket.Shares;
			_parent = parentWindow;
			// Removed again in OnCloseWindow; until the dialog closes, this handler stays attached
			// to the shared socket.
			_airSocket.CallBack += airSocket_CallBack;
		}

		#endregion

		void airSocket_CallBack (object sender, AirEventArgs e)
		{
			if (_isClosedWindow) {
				return;
			}

			// Tag naming this handler and the event type, passed along with failure reports.
			var showErrorDDLFromModule = "ShareConnectTipController.airSocket_CallBack.{0}".Format (e.Type.ToString ());

			// The socket is shared and reports events for every device, so anything not about this
			// dialog's device is ignored. A network loss may carry no device and is still handled.
			if ((e.Device == null && e.Type != AirMsgType.NetworkDisconnected)
            	|| _device == null
                || (e.Device != null && !e.Device.Equals (_device, false))) {
				return;
			}

			switch (e.Type) {
			case AirMsgType.ShareDesktopConnectStatus:
				showShareConnectStatus (e.Device.MirrorObject.Status);
				break;

			case AirMsgType.ShareDesktopResponseStatus:
				if (e.Value != null) {
					// The response code arrives in e.Value, is converted to Int16 and cast to
					// ResponseCodeEnum; a null value is skipped.
					ResponseCodeEnum status = (ResponseCodeEnum)Convert.ToInt16 (e.Value);
					setShareDesktopResponseStatus (status);
				}
				break;

			case AirMsgType.StartScreenCapture:
				startScreenCapture();
				break;

			case AirMsgType.OnScreenCapture:
				onScreenCaptureCallback (e);
				break;

			case AirMsgType.ShareDesktop_Fail:
			case AirMsgType.ShareDesktop_Stop:
				OnCloseWindow (false);
				break;

			case AirMsgType.RtcUserCancelConnect:
				if (e.Device != null && e.Device.Equals (_device, false)) {
					OnCloseWindow (false);
				}
				break;

			case AirMsgType.NetworkDisconnected:
				// A network loss reports a failure with sendCancelCmd false.
				showFail (AirConnectError.network_fail, sendCancelCmd: false, fromModule: showErrorDDLFromModule);
				break;
			}
		}

		#region Screen Capture

		void startScreenCapture ()
		{
			if (_device == null) {
				return;
			}
			int version = _device.AppVersion.ToInt32();
			// PC devices below version 1130 get no broadcast; instead OnScreenCapture is raised at
			// once on the shared socket for this device, and that event closes this dialog through
			// onScreenCaptureCallback. Example: a PC at 1120 takes this branch, one at 1130 does
			// not.
			if ((version < 1130) && _device.IsPC()) {
				AirSocket.Shares.OnCallBack (AirMsgType.OnScreenCapture, _device, "AirRTCDaemon.OnScreenCapturer",1);
				return;
			}
			this.BeginInvokeOnMainThread(() =>
			{
				bool isPC = _device?.IsPC() ?? false;
				// One-shot timer; when it fires, the Start broadcast goes out only if the device
				// is still in a connecting or waiting state.
				NSTimer.CreateScheduledTimer(isPC ? (version < 1130 ? 6 : 1) : 1, obj =>
				{
					var status = _device?.MirrorObject.Status;

					if (status == StatusEnum.WebRTCConnecting || status == StatusEnum.StartCastWating || status == StatusEnum.WebRTCConnectWaiting)
					{
						_device?.PipeWebSocket.SendRemoteSupportBroadcast(BroadcastEnum.Start, "", "OnScreenCapturer");
					}
				});
			});
		}

		void onScreenCaptureCallback (AirEventArgs e)
		{
			// Socket events may arrive off the main thread, so the call is re-posted there before
			// touching the timer or window.
			if (!NSThread.IsMain) {
				BeginInvokeOnMainThread (() => {
					onScreenCaptureCallback(e);
				});
				return;
			}

			stopShareConnectTimer ();
			OnCloseWindow (false);
		}

		#endregion

		AirSocket airSocket {
			get {
				// Falls back to the shared socket when the field is null, so unsubscribing still
				// reaches an instance.
				return _airSocket ?? AirSocket.Shares;
			}
		}

		#region ICWindow Members

		public void OnCloseWindow (bool closePipe = false)
		{
			if (!NSThread.IsMain) {
				BeginInvokeOnMainThread(() =>{
					OnCloseWindow(closePipe);
				});
				return;
			}

			try {

				if (_isClosedWindow) {
					return;
				}

				// Set before teardown so that repeated or nested calls, such as the one inside
				// showFail, return early.
				_isClosedWindow = true;

				// Only the close button passes true: the pipe is closed with a cancel command, the
				// daemon is stopped for the device's target and ShareDesktop_Stop is raised. The
				// handler is still subscribed here, but _isClosedWindow is already set, so it
				// ignores that event.
				if (closePipe) {
					closePipeWebsocket (true);
					if (AirRTCDaemon.Shares.IsStarted) {
						AirRTCDaemon.Shares.Stop(_device.TargetID);
					}

					_airSocket.OnCallBack(AirMsgType.ShareDesktop_Stop, CurrentDevice, "ShareConnectTipController.OnCloseWindow");
				}

				imgConnect.Animates = false;

				stopShareConnectTimer();
				airSocket.CallBack -= airSocket_CallBack;

				NSApplication.SharedApplication.EndSheet (Window);
				Window.CloseWindow ();
			}catch (Exception ex) {
				Log.Warning (ex, "OnCloseWindow");
			}
		}

		#endregion

		/// <summary>
		/// 关闭websocket.
		/// </summary>
		void closePipeWebsocket(bool sendCancelCmd)
		{
			// The cancel command is sent only while the link is still in a pre-connected state.
			// The status is reset to Unknown and the device removed from the cast list even when
			// the pipe is not open.
			if (CurrentDevice != null)
			{
				if (CurrentDevice.PipeWebSocket.IsOpened)
				{
					if (sendCancelCmd)
					{
						StatusEnum status = CurrentDevice.MirrorObject.Status;
						if (status == StatusEnum.WebRTCConnecting
						    || status == StatusEnum.StartCastWating
						    || status == StatusEnum.WebRTCConnectWaiting
						    || status == StatusEnum.RegisterWaiting)
						{
							CurrentDevice.PipeWebSocket.SendStreamStatus (RemoteSupportStreamStatus.CancelConnect);
						}
					}
					CurrentDevice.PipeWebSocket.Close("CastDesktop.closePipeWebsocket");
				}

				CurrentDevice.MirrorObject.Status = StatusEnum.Unknown;

				AirSocket.Shares.RemoveCastDevice (CurrentDevice);
			}
		}

		#region private methods

		/// <summary>
		/// 设置共享代码
		/// </summary>
		void setlblLink(string text,string replaceText)
		{
			//配对码内容
			NSFont systemFont = ThemeFont.SystemFontOfSize(13);

			// A non-empty replaceText gives two-colour text, as with the connecting message plus
			// the device's display name; otherwise the whole text is black.
			if (replaceText.IsNotEmpty())
			{
				lblLink.SetAttribute(text, ThemeColor.SmokeBlackColor, systemFont, replaceText, ThemeColor.BlackTextColor, systemFont, NSLineBreakMode.ByWordWrapping,4, NSTextAlignment.Left, -1f);
			}else{
				lblLink.SetAttribute(text, ThemeColor.BlackTextColor, systemFont, NSLineBreakMode.ByWordWrapping, 4, NSTextAlignment.Left, -1f);
			}

			lblLink.SizeToFit ();

			CGRect textRect = lblLink.Frame;
			CGRect superFrame = lblLink.Superview.Frame;

			// Width cap for the label. Wider text is measured again at 348 wide with a height
			// limit of 300, then centred vertically in the superview. Example: superview 100 high,
			// text 40 high, y = (100 - 40) / 2 = 30.
			int maxWidth = 348;


			if (textRect.Width > maxWidth) {
				textRect = lblLink.TextBounds ((float)maxWidth, 300f);
				textRect.Width = maxWidth;
			}
			CGRect frame = lblLink.Frame;
			lblLink.Frame = new CGRect(frame.Left,(superFrame.Height - textRect.Height)/2, textRect.Width,textRect.Height).ToInt ();
		}

		void setShareDesktopResponseStatus(ResponseCodeEnum status)
		{

			if (!NSThread.IsMain) {
				BeginInvokeOnMainThread(() =>{
					setShareDesktopResponseStatus(status);
				});
				return;
			}

			var showErrorDDLFromModule = "setShareDesktopResponseStatus->"+ status.ToString ();

			switch (status) {

			case ResponseCodeEnum.open:
				// An accepted request stores the device's target ID, name and device ID and shows
				// the connecting message with its display name.
				AirConfig.Shares.WriteShareCode(CurrentDevice.TargetID ,CurrentDevice.Name, CurrentDevice.DeviceID);
                setlblLink("Cast_Message_Connecting".LocalString(), CurrentDevice.DisplayName);
				break;

			case ResponseCodeEnum.none:
			// No response and a timeout both report a refusal, as does occupied below.
			case ResponseCodeEnum.timedout:
				showFail (AirConnectError.refuse, sendCancelCmd: false, fromModule: showErrorDDLFromModule);
				break;

			case ResponseCodeEnum.localOnly:

				showFail (AirConnectError.localOnly, sendCancelCmd: false, fromModule: showErrorDDLFromModule);
				break;
			case ResponseCodeEnum.maxConcurrent:

				showFail (AirConnectError.maxConcurrent, sendCancelCmd: false, fromModule: showErrorDDLFromModule);
				break;

			case ResponseCodeEnum.occupied:

				showFail (AirConnectError.refuse, sendCancelCmd: false, fromModule: showErrorDDLFromModule);
				break;

			}
		}

		/// <summary>
		/// 展示错误/失败
		/// </summary>
		/// <param name="code">Code.</param>
		void showFail(AirConnectError code,AirMsgType msgType = AirMsgType.Unknown,bool closeLastAlert = true,bool sendCancelCmd  = true,string fromModule = "")
		{
			OnCloseWindow(false);
			_parent.SetFail(code,msgType,closeLastAlert,sendCancelCmd,fromModule);
			airSocket.OnCallBack(AirMsgType.ShareDesktop_Fail, CurrentDevice);
		}

		/// <summary>
		/// 开始计时器，60s超时，连接失败
		/// </summary>
		void startShareConnectTimer()
		{
			int seconds = 65; //60+5

			// Any earlier timer is invalidated first, so only one timeout is pending at a time.
			stopShareConnectTimer();
			_tmrShareConnect = NSTimer.CreateScheduledTimer(seconds, (obj) =>
			{
				if (_isClosedWindow || CurrentDevice == null || _tmrShareConnect == null) {
					return;
				}

				// A timer that has been replaced by a newer one does nothing when it fires.
				if (!obj.Equals(_tmrShareConnect)) {
					return;
				}

				// After 65 seconds a failure is reported only if the link never got past these
				// states, WebRTCConnectWaiting included. Because sendCancelCmd is true here, the
				// parent is asked to send a cancel command.
				var status = CurrentDevice?.MirrorObject.Status;

				// A timeout counts as a failure only if the link never got past the waiting
				// states, WebRTCConnectWaiting included.
				if (status == StatusEnum.WebRTCConnecting
				    || status == StatusEnum.WebRTCConnectWaiting
				    || status == StatusEnum.StartCastWating
				    || status == StatusEnum.RegisterWaiting) {
					showFail(AirConnectError.timeout, AirMsgType.Unknown, true, true, "startShareConnectTimer");
				}

				stopShareConnectTimer();
			});
		}

		/// <summary>
		/// 关闭计时器
		/// </summary>
		void stopShareConnectTimer()
		{
			if (_tmrShareConnect != null) {
				_tmrShareConnect.Invalidate();
				_tmrShareConnect = null;
			}
		}

		#endregion

		/// <summary>
		/// 展示共享屏幕连接状态
		/// </summary>
		/// <param name="status">Status.</param>
		void showShareConnectStatus(StatusEnum status)
		{
			if (!NSThread.IsMain) {
				BeginInvokeOnMainThread(() =>{
					showShareConnectStatus(status);
				});
				return;
			}

			// Only StartCastWating and RegisterWaiting set new text; the other states leave the
			// label as it is.
			string strLblTxt = "";
			var showErrorDDLFromModule = "showShareConnectStatus->"+ status.ToString ();
			Log.Debug("showConnectStatus->{0}", status); 
			switch(status)
			{

			case StatusEnum.StartCastWating:
				strLblTxt = "Cast_PCcast_Waiting".LocalString ();
				break;

			case StatusEnum.RegisterWaiting:
				// Re-entering RegisterWaiting restarts the 65-second timeout.
				startShareConnectTimer();
				strLblTxt = "Common_connect_to_server".LocalString ();
				break;

			case StatusEnum.NetWorkError:
				showFail (AirConnectError.network_fail, AirMsgType.RtcNetworkFail, true, true, showErrorDDLFromModule);
				break;

			case StatusEnum.WebRTCConnect:
				// Once connected, the device is handed to the daemon to link WebRTC; the dialog
				// stays open until a later event closes it.
				AirRTCDaemon.Shares.LinkWebRTC (CurrentDevice);
				break;
			}

			if (strLblTxt.IsNotEmpty()) {
				setlblLink(strLblTxt, "");
			}
		}

		#region Override Methods

		public override void AwakeFromNib()
		{
			base.AwakeFromNib();

			// A local autorelease pool drains the native objects made during setup.
			using(new NSAutoreleasePool())
			{
				initControls();
				//初始化UI控件事
				initControlActions();
			}
		}

		#endregion

		#region Properties

		public new ShareConnectTip Window
		{
			// Hides the base property, casting the window to ShareConnectTip.
			get { return (ShareConnectTip)base.Window; }
		}

		public AirDevice CurrentDevice
		{
			get{
				return _device;
			}
		}
		#endregion
		#region CWindow Members

		/// <summary>
		/// Interface members; the getter-only ones are never assigned in this class.
		/// </summary>
		public string Url { get; set; }
		public string Identify{ get; }
		public NSView View { get; }
		public bool ShowPushFailedView { get; set; }
		public NSWindowController WindowController { get; }
		public NSViewController ViewController { get; }
		#endregion

		#region Event Handlers

		/// <summary>
		/// 初始化UI控件事件
		/// </summary>
		void initControlActions()
		{
			//关闭按钮

			btnClose.Activated += btnClose_Activated;
		}

		void btnClose_Activated(object sender, EventArgs e)
		{
			// Passes true so a user close also cancels the remote session and stops the daemon.
			OnCloseWindow (true);
		}

		#endregion

		#region Init Controls

		/// <summary>
		/// 初始化控件
		/// </summary>
		void initControls()
		{
			CGRect frame = Window.Frame;
			var window = this.Window;
			// The content is made 132 minus the title height tall, and viewMain is then sized back
			// up by titleHeight, giving a 480 by 132 view over the whole frame.
			float titleHeight = (float)window.TitleHeight();
			window.AcceptsMouseMovedEvents = true;
			window.HasShadow = true;
			window.IsOpaque = false;
			window.MovableByWindowBackground = false;
			window.Delegate = new TBWindowDelegate(0);
			window.Title = "";
			Window.Identifier = "shareDesktop";
			// Closing the window releases it.
			window.ReleasedWhenClosed = true;
            Window.SetContentSize(new CoreGraphics.CGSize(480, 132 - titleHeight));
			Window.BackgroundColor = NSColor.Clear;
			ShouldCascadeWindows = false;

			window.StandWindowButtonHide (NSWindowButton.CloseButton);
			window.StandWindowButtonHide (NSWindowButton.MiniaturizeButton);
			window.StandWindowButtonHide (NSWindowButton.ZoomButton);

			viewMain.SetFrameSize (new CGSize(window.ContentView.Frame.Size.Width, window.ContentView.Frame.Size.Height + titleHeight));
            viewMain.SetFrameOrigin(CoreGraphics.CGPoint.Empty);
			var titleView = viewMain.ToObject<TBTitleView> ();
			titleView.BackgroundColor = ThemeColor.WhiteColor;
			titleView.CornerRadius = 4f;
			titleView.DrawLeftBar = false;
			titleView.DrawGarroVikLogo = false;
			titleView.DrawTitleBar = false;
			titleView.StandWindowButtons = StandWindowButtonEnum.None;
			Window.SetTitleView (titleView);

			btnClose.Image = NSImage_Extension.LocalImage ("btn_rename_delete.png");
			imgConnect.Image = ResourcesHelper.GetResourceGifImage("gif_connect_2");
			imgConnect.Animates = true;
			// Starts in RegisterWaiting, which sets the label and arms the timeout.
			showShareConnectStatus(StatusEnum.RegisterWaiting);
		}

		/// <summary>
		/// These ICWindow members are empty here.
		/// </summary>
		public void InitControlTitles(ICWindowEventArgs e)
		{

		}

		public void Resize(ICWindowEventArgs e)
		{

		}

		public void Reload(ICWindowEventArgs e)
		{
			
		}

		public void WhenClose(ICWindowEventArgs e)
        {

		}

		public void Active(ICWindowEventArgs e)
		{

		}

		public void Deactivate(ICWindowEventArgs e)
		{

		}

		//窗口第一次显示

		public void Load(ICWindowEventArgs e)
		{

		}

		public void SendAction(string actionName,params object[] args)
		{
		}

		#endregion

		#region Designer Elements

		[Outlet]
		AppKit.NSButton btnClose { get; set; }

		[Outlet]
		AppKit.NSImageView imgConnect { get; set; }

		[Outlet]
		AppKit.NSTextField lblLink { get; set; }

		[Outlet]
		AppKit.NSView viewMain { get; set; }


		/// <summary>
		/// Disposes the four outlets and clears them, so later access sees null.
		/// </summary>
		void ReleaseDesignerOutlets ()
		{
			if (imgConnect != null) {
				imgConnect.Dispose ();
				imgConnect = null;
			}

			if (lblLink != null) {
				lblLink.Dispose ();
				lblLink = null;
			}

			if (viewMain != null) {
				viewMain.Dispose ();
				viewMain = null;
			}

			if (btnClose != null) {
				btnClose.Dispose();
				btnClose = null;
			}
		}
		#endregion
	}
}
