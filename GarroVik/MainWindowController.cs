/*
 * Runs a sign-in window: when the nib wakes, it styles the window and controls, lays out localized
 * titles, wires the input handlers, removes some local folders and loads the saved account into
 * the form. A login starts from the login button, from Return in a password field or from
 * RedoLogin. doLogin checks the inputs and picks a token or an account login, and startLogin then
 * disables the form and calls the shared AirSocket. Results come back through the socket's
 * LoginCallBack, which is moved onto the main thread. A success saves the account and closes the
 * window; a failure re-enables the form and shows a popover tip with a message and an optional
 * code. Two pieces of shared state steer this: whether AirConfig.Shares.MainToken is valid decides
 * token versus password, and btnShowPwd's ActionCode records which password field is visible.
 */
using System;
using System.IO;

using SeldeVia;

using AppKit;

using CoreGraphics;

using Foundation;

namespace GarroVik
{
	/// <summary>
	/// Main window controller
	/// </summary>
	[Register ("MainWindowController")]
	public partial class MainWindowController : NSWindowController, ICWindow
	{
		/// <summary>
		/// The air socket.
		/// </summary>
		AirSocket _airSocket;

		/// <summary>
		/// Each of the three constructors calls Initialize, so the socket handlers are attached
		/// however the controller is created: from a native handle, from a coder or from the
		/// "MainWindow" nib name.
		/// </summary>
		public MainWindowController (IntPtr handle) : base (handle)
		{
			Initialize ();
		}

		[Export ("initWithCoder:")]
		public MainWindowController (NSCoder coder) : base (coder)
		{
			Initialize ();
		}

		public MainWindowController () : base ("MainWindow")
		{
			Initialize ();
		}

		/// <summary>
		/// Initialize this instance.
		/// </summary>
		void Initialize ()
		{
			//init the window:
			_airSocket = AirSocket.Shares;//it's key location
			// Removing each handler before adding it keeps at most one subscription per handler
			// for this instance, even if Initialize runs twice.
			_airSocket.CallBack -= airSocket_CallBack;
			_airSocket.CallBack += airSocket_CallBack;
			_airSocket.LoginCallBack -= airSocket_LoginCallBack;
			_airSocket.LoginCallBack += airSocket_LoginCallBack;
		} 

		/// <summary>
		/// The window is centered here, and again on every ShowWindow.
		/// </summary>
		public override void WindowDidLoad ()
		{
			base.WindowDidLoad ();
			//To center
			this.ToCenter ();
		}

		/// <summary>
		/// Sizes a control that implements IResizeControl to its title and docks it. Off the main
		/// thread the method re-posts itself and returns. The width becomes the title width plus
		/// 10, or MinimumSize when the title is narrower, and the height is kept. Example: a title
		/// 80 wide with a minimum of 60 gives a width of 90. In a superview 300 wide with a right
		/// dock margin of 12, x = 300 - 90 - 12 = 198.
		/// </summary>
		void control_Resize (object sender, EventArgs e)
		{
			if (!NSThread.IsMain) {
				BeginInvokeOnMainThread (() => {
					control_Resize (sender, e);
				});
				return;
			}
			NSControl control = sender as NSControl;
			var resizeControl = sender as IResizeControl;
			var targetSize = CGSize.Empty;
			var oriFrame = control.Frame;
			// Only the width is compared; when MinimumSize wins, its width is used without the
			// 10-point padding.
			if (resizeControl.TitleSize.Width < resizeControl.MinimumSize.Width) {
				targetSize = resizeControl.MinimumSize;
			} else {
				targetSize = resizeControl.TitleSize;
				targetSize = new CGSize (targetSize.Width + 10, targetSize.Height);
			}
			control.SetFrameSize (new CGSize (targetSize.Width, oriFrame.Height));
			var dock = resizeControl.DockMargin;
			var superFrame = control.Superview.Frame;
			// Placement priority: to the left of RightSideControl, then the left dock margin, then
			// the right dock margin. With no side control and both margins at zero, the origin is
			// left unchanged.
			if (resizeControl.RightSideControl != null) {
				var rightSideFrame = (resizeControl.RightSideControl as NSControl).Frame;

				control.SetFrameOrigin (new CGPoint (rightSideFrame.Left - targetSize.Width - dock.Right, oriFrame.Top));
			} else if (dock.Left > 0) {
				control.SetFrameOrigin (new CGPoint (dock.Left, oriFrame.Top));
			} else if (dock.Right > 0) {
				control.SetFrameOrigin (new CGPoint (superFrame.Width - targetSize.Width - dock.Right, oriFrame.Top));
			}
			// The frame is re-read after the move so that LeftSideControl is placed against the
			// control's new left edge, separated by that neighbour's own right dock margin.
			oriFrame = control.Frame;
			if (resizeControl.LeftSideControl != null) {
				var leftSideControl = resizeControl.LeftSideControl as NSControl;
				var leftResize = leftSideControl as IResizeControl;
				leftSideControl.SetFrameOrigin (
					new CGPoint (oriFrame.Left - leftSideControl.Frame.Width - leftResize.DockMargin.Right, leftSideControl.Frame.Top));
			}
		}

		/// <summary>
		/// The window controller itself serves as ICWindow's WindowController, and there is no
		/// separate view controller.
		/// </summary>
		public NSWindowController WindowController {
			get {
				return this;
			}
		}

		public NSViewController ViewController {
			get {
				return null;
			}
		}

		/// <summary>
		/// Splits the row under viewPwd between the auto-login checkbox and the forgot button.
		/// Example: viewPwd 300 wide gives maxWidth 288 and minWidthOfSplit 138. A checkbox needing
		/// 100 and a forgot title 90 wide give a right width of 96; since 196 &lt; 288, both stay
		/// one line, 18 high. A checkbox capped at 138 and a title 170 wide give 176, and 314 ≥ 288
		/// drops the right width to 138, word-wrapped at 34 high.
		/// </summary>
		public void InitControlTitles (ICWindowEventArgs e)
		{
			try {
				using (new NSAutoreleasePool ()) {
					var titleSize = CGSize.Empty;
					nfloat leftSpace = 0;
					var maxWidth = viewPwd.Frame.Width - 12;
					var minWidthOfSplit = viewPwd.Frame.Width / 2 - 12;
					var chk_Btn = chk_AutoLogin.ToObject<tbFlatButton> ();
					
					chk_Btn.Title = ResourcesHelper.GetString ("Main_Signin_Stay_Button");
					chk_Btn.TextInterval = 22;
					chk_Btn.Cell.LineBreakMode = NSLineBreakMode.ByWordWrapping;
					// The checkbox width is its text offset plus 4, capped at half the row.
					// Hitting the cap is what switches it to word wrap at double height.
					leftSpace = chk_Btn.TextLeft + 4;
					if (leftSpace > minWidthOfSplit) {
						leftSpace = minWidthOfSplit;
					}
					chk_Btn.WordWrap = leftSpace == minWidthOfSplit;
					chk_Btn.SetFrameSize (new CGSize (leftSpace, leftSpace == minWidthOfSplit ? 34 : 18).ToInt ());

					// Both buttons use the same vertical rule: viewPwd's origin y, minus the
					// button's own height, minus 10.
					chk_Btn.SetFrameOrigin (new CGPoint (chk_Btn.Frame.Left, viewPwd.Frame.Y - chk_Btn.Frame.Height - 10).ToInt ());

					var forgot_Btn = btnForgotDetail.ToObject<tbFlatButton> ();
					forgot_Btn.Title = ResourcesHelper.GetString ("Main_Forgot_Button");
					titleSize = forgot_Btn.TitleSize;
					var rightSpace = titleSize.Width + 6;
					if (leftSpace + rightSpace < maxWidth) {
						rightSpace = rightSpace > (maxWidth - leftSpace) ? (maxWidth - leftSpace) : rightSpace;
					} else {
						rightSpace = minWidthOfSplit;
					}
					// A forgot button that gets half the row wraps, and is right-aligned so its
					// text hugs viewPwd's right edge.
					forgot_Btn.WordWrap = rightSpace >= minWidthOfSplit;
					if (forgot_Btn.WordWrap) {
						forgot_Btn.Alignment = NSTextAlignment.Right;
						forgot_Btn.Cell.LineBreakMode = NSLineBreakMode.CharWrapping;
					}

					forgot_Btn.SetFrameSize (new CGSize (rightSpace, rightSpace >= minWidthOfSplit ? 34 : 18).ToInt ());
					forgot_Btn.SetFrameOrigin (new CGPoint (viewPwd.Frame.Right - forgot_Btn.Frame.Width, viewPwd.Frame.Y - forgot_Btn.Frame.Height - 10).ToInt ());

					btnSignup.Title = "Common_Sginup".LocalString ();
					btnSignup.SizeToFit ();
					// The signup button is sized to its title and then centered horizontally in
					// viewMain.
					btnSignup.SetFrameOrigin (new CGPoint ((viewMain.Frame.Width - btnSignup.Frame.Width) / 2, btnSignup.Frame.Y).ToInt ());
					txtAccount.SetTextCellPlaceholder (ResourcesHelper.GetString ("Main_Email_Placeholder"),
					                                       ThemeColor.SilverColor, null);
					txtPwd.SetTextCellPlaceholder (ResourcesHelper.GetString ("Main_Input_Password_Placeholder"),
					                                   ThemeColor.SilverColor, null);
					txtShowPwd.SetTextCellPlaceholder (ResourcesHelper.GetString ("Main_Input_Password_Placeholder"),
					                                       ThemeColor.SilverColor, null);
				}
			} catch (Exception ex) {
				// Errors are logged and not rethrown, so controls laid out before the failure keep
				// their new sizes.
				Log.Warning (ex, "MainWindow.InitControlTitles");
			}
		}

		/// <summary>
		/// These ICWindow members take no action for this window.
		/// </summary>
		public void Deactivate (ICWindowEventArgs e)
		{
		}

		public void Load (ICWindowEventArgs e)
		{
		}

		public void Active (ICWindowEventArgs e)
		{
		}

		public void SendAction (string actionName, params object[] args)
		{
		}

		public void Resize (ICWindowEventArgs e)
		{
		}

		public string Url { get; set; }

		/// <summary>
		/// Identify is always the empty string.
		/// </summary>
		public string Identify {
			get {
				return string.Empty;
			}
		}

		public void WhenClose (ICWindowEventArgs e)
		{
		}

		public AirDevice CurrentDevice { get; set; }

		/// <summary>
		/// View resolves through the typed Window property, so it is the content view of the
		/// MainWindow instance.
		/// </summary>
		public NSView View {
			get {
				return Window.ContentView;
			}
		}

		public void Reload (ICWindowEventArgs e)
		{
		}

		/// <summary>
		/// Hides the base property with a cast; if the loaded window is not a MainWindow, reading
		/// this throws InvalidCastException.
		/// </summary>
		public new MainWindow Window {
			get { return (MainWindow)base.Window; }
		}

		/// <summary>
		/// Exposes the same window typed as NSWindow.
		/// </summary>
		public NSWindow MainWindow {
			get {
				return Window;
			}
		}

		/// <summary>
		/// Sets the state of the login.
		/// </summary>
		/// <param name="state">If set to <c>true</c> state.</param>
		void setLoginState (bool state, bool isNotAccountLogin = false)
		{
			// true means a login is in flight: every input is disabled and the login button
			// animates. false restores them. Calls from other threads are re-posted to the main
			// thread with the state only.
			if (!NSThread.IsMain) {
				BeginInvokeOnMainThread (() => {
					setLoginState (state);
				});
				return;
			}
			using (new NSAutoreleasePool ()) {
				btnLogin.Enabled = !state;
				btnForgotDetail.Enabled = !state;
				btnShowPwd.Enabled = !state;
				txtAccount.Cell.Enabled = !state;
				txtPwd.Cell.Enabled = !state;
				txtShowPwd.Cell.Enabled = !state;
				chk_AutoLogin.Enabled = !state;
				if (state) {
					// The start or stop animation call follows the enabled flags, so the button is
					// already disabled while it animates.
					btnLogin.ToObject<tbButton> ().StartAnimation ();
				} else {
					btnLogin.ToObject<tbButton> ().StopAnimation ();
				}
				btnLogin.NeedsDisplay = true;//btnLogin drawrect failed.
			}
		}

		/// <summary>
		/// Order matters. initControls applies the button styles before InitControlTitles measures
		/// the titles. Handlers are wired before setAutoStartup loads the saved account, which runs
		/// last. Any exception stops the remaining steps and is logged.
		/// </summary>
		public override void AwakeFromNib ()
		{
			base.AwakeFromNib ();
			try {
				using (new NSAutoreleasePool ()) {
					initControlImages ();
					//set window title
					initControls ();
					//localize control title.
					InitControlTitles (ICWindowEventArgs.Empty);
					initControlActions ();
					setAutoStartup ();
				}  
			} catch (Exception ex) {
				Log.Warning (ex, "MainWindowController.AwakeFromNib");
			}
		}

		/// <summary>
		/// Each show re-centers the window and empties the password fields when the saved token is
		/// not valid. Focus goes to the password field if an account is already filled in,
		/// otherwise to the account field.
		/// </summary>
		public override void ShowWindow (NSObject sender)
		{
			base.ShowWindow (sender);
			this.ToCenter ();
			if (!AirConfig.Shares.MainToken.IsValid) {
				clearPwdAndAct ();
			}
			if (txtAccount.StringValue.IsNotEmpty ()) {
				txtPwd.BecomeFirstResponder ();
			} else {
				txtAccount.BecomeFirstResponder ();
			}
		}

		/// <summary>
		/// General socket events. Besides the debug log, only DeviceGetSocketAddressFaild with a
		/// message logs anything more; every other type is ignored here.
		/// </summary>
		void airSocket_CallBack (object sender, AirEventArgs e)
		{
			if (!NSThread.IsMain) {
				BeginInvokeOnMainThread (() => {
					airSocket_CallBack (sender, e);
				});
				return;
			}
			try {
				Log.Debug ("MW.airSocket_CallBack->Type:{0},Msg:{1},Err:{2}", e.Type, e.Msg, e.Error);
				using (new NSAutoreleasePool ()) {
					switch (e.Type) {
					case AirMsgType.UserLoginStart: 
						break;
					case AirMsgType.RefreshUserInfo:
						break;
					case AirMsgType.DeviceGetSocketAddressFaild:
						if (e.Msg != null) {
							Log.Debug ("DeviceGetSocketAddressFaild -> {0}", e.Msg.ToString ());
						}
						break;
					default:
						break;
					}
				}
			} catch (Exception ex) {
				Log.Warning (ex, "MainWindow.airSocket_CallBack");
			}
		}

		/// <summary>
		/// Gets the air socket.
		/// </summary>
		/// <value>The air socket.</value>
		AirSocket airSocket {
			// Falls back to the shared socket if the field was never set, which covers calls made
			// before Initialize.
			get {
				if (_airSocket == null) {
					_airSocket = AirSocket.Shares;
				}
				return _airSocket;
			}
		}

		/// <summary>
		/// Re-enables the form before closing, so the window is usable again if it is shown later.
		/// </summary>
		void socketListenSuccess ()
		{
			setLoginState (false);
			closeWindow (this, EventArgs.Empty);
		}

		/// <summary>
		/// Login results only. Failure types reach loginFail only while the socket state is None;
		/// in any other state they are ignored. UserLoginSuccess is handled in every state.
		/// </summary>
		void airSocket_LoginCallBack (object sender, AirEventArgs e)
		{
			if (!NSThread.IsMain) {
				BeginInvokeOnMainThread (() => {
					airSocket_LoginCallBack (sender, e);
				});
				return;
			}
			Log.Debug ("airSocket_LoginCallBack->{0}", e.Type);
			switch (e.Type) {
			case AirMsgType.UserLoginFailed:
			case AirMsgType.UserLoginReturnErrorCode:
			case AirMsgType.UserLoginAccountDoesnotExist:
			case AirMsgType.UserLoginPasswordIsNotCorrect:
			case AirMsgType.UserLoginTokenInvalid:
			case AirMsgType.UserLoginFailedCountNimiety:
			case AirMsgType.UserLoginMaintenance:
			case AirMsgType.UserAccountDoesNotMatch:
			case AirMsgType.UserLoginVersionIsLow:
			case AirMsgType.UnsupportTwoStepAuth:
			case AirMsgType.UserLoginNetworkInvalid:
				if (airSocket.SocketState == GarroVikStateEnum.None) {
					loginFail (e);
				}
				break;
			case AirMsgType.UserLoginSuccess:
				loginSuccess ();
				break;
			case AirMsgType.UserLoginCanNotAnalysisData:
				break;
			case AirMsgType.RefreshUserInfo:
				break;
			case AirMsgType.RefreshUserInfoFromLogin:
				break;
			case AirMsgType.DataFlowRefresh:
				break;
			default:
				break;
			}
		}

		#region ICWindow

		/// <summary>
		/// This window never shows the push-failed view.
		/// </summary>
		public bool ShowPushFailedView {
			get {
				return false;
			}
		}

		#endregion ICWindow

		/// <summary>
		/// Closes the window.
		/// </summary>
		/// <param name="sender">Sender.</param>
		/// <param name="e">E.</param>
		void closeWindow (object sender, EventArgs e)
		{
			// Also registered as the close button's action in initControls.
			Window.Close ();
		}

		/// <summary>
		/// Inits the controls.
		/// </summary>
		void initControls ()
		{
			// Turns the window into a borderless-looking card: an empty title, a transparent
			// background and moving by dragging the background. Only the close button is left
			// visible, and it routes to closeWindow.
			try {
				using (new NSAutoreleasePool ()) {
					var oriFrame = Window.Frame;
					//remove window title.
					var window = Window;
					window.Title = "";
					window.AcceptsMouseMovedEvents = true;
					window.HasShadow = true;
					window.IsOpaque = false;
					window.MovableByWindowBackground = true;
					window.Delegate = new TBWindowDelegate (0);
					ShouldCascadeWindows = false;
					var titleHeight = window.TitleHeight ();
					window.StandWindowButtonHide (NSWindowButton.MiniaturizeButton, null);
					window.StandWindowButtonHide (NSWindowButton.ZoomButton, null);
					window.StandWindowButtonHide (NSWindowButton.CloseButton, closeWindow);
					// viewMain is made taller by the title bar height and placed at the origin, so
					// it also covers the title bar area. The title view then draws the white
					// rounded background and the close button.
					viewMain.SetFrameSize (new CGSize (window.ContentView.Frame.Size.Width, window.ContentView.Frame.Size.Height + titleHeight));
					viewMain.SetFrameOrigin (CGPoint.Empty);
					var title = viewMain.ToObject<TBTitleView> ();
					title.BackgroundColor = ThemeColor.WhiteColor;
					title.CornerRadius = 4f;
					title.DrawLeftBar = false;
					title.DrawGarroVikLogo = false;
					title.DrawTitleBar = false;
					title.StandWindowButtons = StandWindowButtonEnum.Close;
					Window.SetTitleView (title, true);
					var grayColor = ThemeColor.GrayColor;
					viewAccount.ToObject<WhiteView> ().LineColor = grayColor;
					viewAccount.ToObject<WhiteView> ().DrawLineBorder = DrawLineBorder_Enum.Bottom;
					viewAccount.ToObject<WhiteView> ().CornerRadius = 2f;
					viewPwd.ToObject<WhiteView> ().LineColor = grayColor;
					viewPwd.ToObject<WhiteView> ().DrawLineBorder = DrawLineBorder_Enum.Bottom;
					viewPwd.ToObject<WhiteView> ().CornerRadius = 2f;
					// The login button starts disabled, with the disabled image, because the
					// password is empty at this point.
					setbtnLoginImage (true);
					btnLogin.ToObject<tbButton> ().SetAnimation (ThemeColor.GreenColor, 0, 2f, 6f, 120);
					btnLogin.ToObject<tbButton> ().WhenAnimationDonotDraw = true;
					btnLogin.ToObject<tbButton> ().SetStyle (true, "1,1,1,1", 
					                               NSColor.White, NSColor.White, true, true);
					chk_AutoLogin.ToObject<tbFlatButton> ().SetStyle (
					ThemeColor.SilverColor, 23f, 1, NSLineBreakMode.TruncatingTail);
					//btnForgotDetail set color
					btnForgotDetail.ToObject<tbFlatButton> ().SetStyle (ThemeColor.LinkUrlColor,
					                                                               ThemeColor.SilverColor,
					                                                               false, true);
					btnSignup.ToObject<tbFlatButton> ().SetStyle (ThemeColor.LinkUrlColor,
					                                                         ThemeColor.SilverColor,
					                                                         false, true);
					btnShowPwd.Hidden = true;
					txtAccount.TextColor = ThemeColor.BlackTextColor;
					txtPwd.TextColor = ThemeColor.BlackTextColor;
					// Starts in hidden-password mode, which also sets the tab order and gives
					// focus to txtPwd.
					setShowPwdStateOfSignin (false);
				}
			} catch (Exception ex) {
				Log.Warning (ex, "MainWindowController.initControls");
			}
		}

		/// <summary>
		/// Sets the state of the show pwd.
		/// </summary>
		/// <param name="state">If set to <c>true</c> state.</param>
		void setShowPwdStateOfSignin (bool state)
		{
			// Switches between the secure field (state false) and the plain field (state true).
			// The current text is copied into the field being shown, so both hold the same
			// password. The cursor is then placed at its end. ActionCode records the mode: 1 is
			// plain and 0 is hidden. doLogin reads it to choose which field to take the password
			// from.
			using (new NSAutoreleasePool ()) {
				txtShowPwd.Hidden = !state;
				txtPwd.Hidden = state;
				btnShowPwd.Image = state ? ResourcesHelper.GetImage ("openeye.png") : ResourcesHelper.GetImage ("closedeye.png");
				btnShowPwd.ToObject<tbHanderButton> ().ActionCode = state ? 1 : 0;
				if (state) {
					// The tab chain runs account, then the visible password field, then the login
					// button, so Tab never lands on the hidden field.
					txtAccount.NextKeyView = txtShowPwd;
					txtShowPwd.NextKeyView = btnLogin;
				} else {
					txtAccount.NextKeyView = txtPwd;
					txtPwd.NextKeyView = btnLogin;
				}
				//get the first responder:
				if (state) {
					txtShowPwd.StringValue = txtPwd.StringValue;
					txtShowPwd.BecomeFirstResponder ();
					if (txtShowPwd.CurrentEditor != null) {
						txtShowPwd.CurrentEditor.SelectedRange = new NSRange (txtShowPwd.StringValue.Length, 0);
					}
				} else {
					txtPwd.StringValue = txtShowPwd.StringValue;
					txtPwd.BecomeFirstResponder ();
					if (txtPwd.CurrentEditor != null) {
						txtPwd.CurrentEditor.SelectedRange = new NSRange (txtPwd.StringValue.Length, 0);
					}
				}
			}
		}

		/// <summary>
		/// Inits the control images.
		/// </summary>
		void initControlImages ()
		{
			using (new NSAutoreleasePool ()) {
				//set control image.
				imgUser.Image = NSImage_Extension.LocalImage ("ic_account.tiff");
				imgLock.Image = NSImage_Extension.LocalImage ("ic_password.tiff");
				chk_AutoLogin.Image = NSImage_Extension.LocalImage ("Check_box_b.tiff");
				chk_AutoLogin.AlternateImage = NSImage_Extension.LocalImage ("Check_box_alternate_b.tiff");
				imgLogo.Image = NSImage_Extension.LocalImage ("pic_signin_logo.tiff");
			}
		}

		/// <summary>
		/// Inits the control actions.
		/// </summary>
		void initControlActions ()
		{
			// Runs once from AwakeFromNib; each further call would add another subscription to
			// every event. Both password fields share one handler.
			using (new NSAutoreleasePool ()) {
				//set control actions
				chk_AutoLogin.Activated += chk_AutoLogin_Click;
				btnLogin.Activated += btnLogin_Click;
				btnForgotDetail.Activated += btnForgotDetail_Activated;
				btnSignup.Activated += btnSignup_Activated;
				txtPwd.ToObject<ActionSecureTextField> ().Activated += txtPwd_Activated;
				txtShowPwd.ToObject<ActionTextField> ().Activated += txtPwd_Activated;
				txtAccount.ToObject<ActionTextField> ().Activated += txtAccount_Activated;
				btnShowPwd.Activated += btnShowPwd_Activated;
			}
		}

		/// <summary>
		/// Handles the btn signup activated event.
		/// </summary>
		/// <param name="sender">Sender.</param>
		/// <param name="e">E.</param>
		void btnSignup_Activated (object sender, EventArgs e)
		{
			// Opens the signup page with the URL language from config, after calling
			// TD.Shares.Collect with the login-window and new-user keys.
			TD.Shares.Collect (AirModelKey.LoginWindow, AirModelKey.ClickNewUser, "");
			AirHelper.OpenUrl (string.Format (AirSetting.UrlSignup, AirConfig.Shares.LanguageOfUrl), true);
		}

		/// <summary>
		/// Handles the btn show pwd activated event.
		/// </summary>
		/// <param name="sender">Sender.</param>
		/// <param name="e">E.</param>
		void btnShowPwd_Activated (object sender, EventArgs e)
		{
			// Toggle: ActionCode 0 (hidden) switches to plain, and any other value switches back
			// to hidden.
			int state = btnShowPwd.ToObject<tbHanderButton> ().ActionCode;
			setShowPwdStateOfSignin (state == 0);
		}

		/// <summary>
		/// Holds at most one tip popover. showViewTip disposes it and builds a new one on every
		/// call.
		/// </summary>
		NSPopover _popoverTip;

		/// <summary>
		/// Sizes the tip to its text, then shows it. Example: text measured within 160×145 to
		/// 120×17, with imgTip at left 8 and 16 wide, gives width 8*2 + 16 + 4 + 120 = 156 and
		/// height 17 + 30 = 47. The icon and the text are centered vertically, and the text frame
		/// gets 10 extra points of width.
		/// </summary>
		void showViewTip (NSView toView, string tipString)
		{
			try {
				//always refresh tips;
				if (_popoverTip != null) {
					_popoverTip.Dispose ();
					_popoverTip = null; 
				}
				if (_popoverTip == null) {
					var maxWidth = 160f;
					var maxHeight = 145f;
					var margin = 30f;
					txtTip.StringValue = tipString;
					txtTip.SizeToFit ();
					var targetRect = txtTip.TextBounds (maxWidth, maxHeight, 0);
					// When the measured height fits the one-line height from SizeToFit, the
					// SizeToFit width is used instead of the measured width.
					if (targetRect.Height <= txtTip.Frame.Height) {
						targetRect.Width = txtTip.Frame.Width;
					}
					var width = imgTip.Frame.Left * 2 + imgTip.Frame.Width + 4 + targetRect.Width;
					var height = targetRect.Height + margin;
					viewTip.SetFrameSize (new CGSize (width, height));
					imgTip.SetFrameOrigin (new CGPoint (imgTip.Frame.Left, (height - imgTip.Frame.Height) / 2).ToInt ());
					txtTip.Frame = new CGRect (new CGPoint (imgTip.Frame.Left + imgTip.Frame.Width + 4, (height - targetRect.Height) / 2).ToInt (), new CGSize (targetRect.Width + 10, targetRect.Height)).ToInt ();
					
					_popoverTip = new tbNSPopover ();
                 
					var vc = new NSViewController ();
					var color = ThemeColor.MainWindowWarnPopverBackgroundColor;
					viewTip.ToObject<WhiteView> ().BackgroundColor = color;
					// viewTip is placed inside a tbPopoverView that uses the same warning
					// background color, so both share one fill.
					vc.View = new tbPopoverView (viewTip.Frame, color);
					vc.View.AddSubview (viewTip);
					_popoverTip.ContentViewController = vc;
					// A transient popover closes when the user interacts outside it.
					_popoverTip.Behavior = NSPopoverBehavior.Transient;
					_popoverTip.Animates = true;
				} 
				// Anchored to the whole bounds of the target view and shown on its minimum-x
				// (left) edge.
				_popoverTip.Show (toView.Bounds, toView, NSRectEdge.MinXEdge);
			} catch (Exception ex) {
				Log.Warning (ex, "MainWindow.showViewTip");
			}
		}

		void clearToken ()
		{
			AirConfig.Shares.MainToken.Clear ();
		}

		/// <summary>
		/// Handles the txt account activated event.
		/// </summary>
		/// <param name="sender">Sender.</param>
		/// <param name="e">E.</param>
		void txtAccount_Activated (object sender, tbNSEventArgs e)
		{
			// A mouse down or key up in the account field closes an open tip. A key down clears
			// the password and the saved token and saves the settings, so a changed account cannot
			// log in with the old token.
			if (_popoverTip != null && _popoverTip.Shown) {
				if (e.EventType == EventTypeEnum.MouseDown || e.EventType == EventTypeEnum.KeyUp) {
					_popoverTip.Close ();
				}
			}
			if (e.EventType == EventTypeEnum.KeyDown) {
				setEmptyPwdOfSignin (true);
			}
		}

		/// <summary>
		/// Handles the txt pwd activated event.
		/// </summary>
		/// <param name="sender">Sender.</param>
		/// <param name="e">E.</param>
		void txtPwd_Activated (object sender, tbNSEventArgs e)
		{
			// Any key typed in a password field clears the saved token through clearToken.
			if (e.EventType == EventTypeEnum.KeyDown) {
				clearToken ();
			}
			bool isEmptyPwd = false;
			// Either password field can be the sender, so the text is read through the sender's
			// own type.
			if (sender.IsEqualOrSubclassOf<ActionSecureTextField> ()) {
				isEmptyPwd = sender.ToObject<ActionSecureTextField> ().StringValue.IsEmpty ();
			} else {
				isEmptyPwd = sender.ToObject<ActionTextField> ().StringValue.IsEmpty ();
			}
			// The show button and the login button follow whether the sender's field is empty.
			btnShowPwd.Hidden = isEmptyPwd;
			setbtnLoginImage (isEmptyPwd);
			switch (e.EventType) {
			case EventTypeEnum.EndEditing:
			case EventTypeEnum.KeyUp:
				// On end of editing or key up, the login starts only if the window's current event
				// is a key event with key code 36 or 76. Ending editing with another key does not
				// log in.
				var enent = Window.CurrentEvent ();
				if (enent != null) {
					if (enent.Type == NSEventType.KeyDown || enent.Type == NSEventType.KeyUp) {
						if (enent.KeyCode == 36 || enent.KeyCode == 76) {
							TD.Shares.Collect (AirModelKey.LoginWindow, AirModelKey.EnterLogin, "");
							doLogin ();
						}
					}
				}
				break;
			}
		}

		/// <summary>
		/// The image and the enabled state always change together: an empty password shows the
		/// disabled image and disables the button.
		/// </summary>
		void setbtnLoginImage (bool isEmptyPwd)
		{
			if (isEmptyPwd) {
				btnLogin.Image = NSImage_Extension.LocalImage ("ic_signin_disable.tiff");
			} else {
				btnLogin.Image = NSImage_Extension.LocalImage ("ic_signin.tiff");
			}
			btnLogin.Enabled = !isEmptyPwd;
		}

		#region --UI Action

		/// <summary>
		/// Handles the btn forgot detail activated event.
		/// </summary>
		/// <param name="sender">Sender.</param>
		/// <param name="e">E.</param>
		void btnForgotDetail_Activated (object sender, EventArgs e)
		{
			// Opens the forgot-password page formatted with the filtered language name.
			TD.Shares.Collect (AirModelKey.LoginWindow, AirModelKey.ClickForgetPwd, "");
			AirHelper.OpenUrl (string.Format (AirSetting.UrlForgetPassword, AirConfig.Shares.FilterLanguageName), true);
		}

		/// <summary>
		/// Handles the btn login click.
		/// </summary>
		/// <param name="sender">Sender.</param>
		/// <param name="e">E.</param>
		void btnLogin_Click (object sender, EventArgs e)
		{
			// Passes "1" or "0" for the checkbox state to TD.Shares.Collect, then runs the same
			// path as pressing Return.
			TD.Shares.Collect (AirModelKey.LoginWindow, AirModelKey.ClickLogin, chk_AutoLogin.State == NSCellStateValue.On ? "1" : "0");
			doLogin ();
		}

		/// <summary>
		/// Handles the chk auto login click.
		/// </summary>
		/// <param name="sender">Sender.</param>
		/// <param name="e">E.</param>
		void chk_AutoLogin_Click (object sender, EventArgs e)
		{
			// Turning auto-login on shows a warning tip at the checkbox. The flag is stored in
			// config at once; writeAccountToPlist sets it again and saves after a successful
			// login.
			TD.Shares.Collect (AirModelKey.LoginWindow, AirModelKey.ClickAutoLogin, chk_AutoLogin.State == NSCellStateValue.On ? "1" : "0");
			if (chk_AutoLogin.State == NSCellStateValue.On) {
				showViewTip (chk_AutoLogin, ResourcesHelper.GetString ("Main_Signin_Warning"));
			}
			AirConfig.Shares.AutoLogin = chk_AutoLogin.State == NSCellStateValue.On;
		}
		#endregion --UI Action

		/// <summary>
		/// Logs in again with the saved token or the entered password.
		/// </summary>
		public void RedoLogin ()
		{
			// With a valid saved token, this logs in with the account stored in config rather than
			// the text field, and shows the mask in the password field. Otherwise it logs in only
			// when both fields are non-empty, and then through the normal validation.
			try {
				string pwd = txtPwd.StringValue;
				string acct = txtAccount.StringValue;
				if (AirConfig.Shares.MainToken.IsValid) {
					setAutoTokenPwd (AirConfig.Shares.MainToken.Token);
					airSocket.LoginTpType = AirTpType.Token;
					startLogin (AirConfig.Shares.UserAccount, AirConfig.Shares.MainToken.Token, true);
				} else {
					if (pwd.IsNotEmpty () && acct.IsNotEmpty ()) {
						doLogin ();
					}
				}
			} catch (Exception ex) {
				Log.Warning (ex, "ReLogin");
			}
		}

		/// <summary>
		/// Does the login.
		/// </summary>
		public void DoLogin ()
		{
			// Public entry to the same validated login as the button.
			doLogin ();
		}

		/// <summary>
		/// Writes the account to plist.
		/// </summary>
		void writeAccountToPlist ()
		{
			// Reads both fields and hands them to the overload; any failure is logged.
			try {
				string acct = txtAccount.StringValue;
				string pwd = txtPwd.StringValue;
				writeAccountToPlist (acct, pwd);
			} catch (Exception ex) {
				Log.Warning (ex, "writeAccountToPlist");
			}
		}

		/// <summary>
		/// Writes the account to plist.
		/// </summary>
		/// <param name="acct">Acct.</param>
		/// <param name="pwd">Pwd.</param>
		void writeAccountToPlist (string acct, string pwd)
		{
			// Only UserAccount and AutoLogin are set before SaveSetting(false).
			AirConfig.Shares.UserAccount = acct;
			AirConfig.Shares.AutoLogin = chk_AutoLogin.State == NSCellStateValue.On;
			AirConfig.Shares.SaveSetting (false);
		}

		/// <summary>
		/// Loads the account info.
		/// </summary>
		/// <param name="autoLogin">If set to <c>true</c> auto login.</param>
		void loadAccountInfo (bool autoLogin)
		{
			// Fills the form from config. An empty saved account also clears the token. The
			// password field gets the mask when a token exists, but is emptied when the account or
			// token is empty or auto-login is off. Example: account and token saved with AutoLogin
			// off: the mask is written and then cleared, while the token itself stays in config.
			using (new NSAutoreleasePool ()) {
				var userName = AirConfig.Shares.UserAccount;
				var token = AirConfig.Shares.MainToken.Token;
				txtAccount.StringValue = userName;
				if (userName.IsEmpty ()) {
					AirConfig.Shares.MainToken.Clear ();
				}
				chk_AutoLogin.State = (AirConfig.Shares.AutoLogin?NSCellStateValue.On:NSCellStateValue.Off);

				setAutoTokenPwd (token);

				if (userName.IsEmpty () || token.IsEmpty ()) {
					txtPwd.StringValue = string.Empty;
					txtShowPwd.StringValue = "";
				}
				if (chk_AutoLogin.State != NSCellStateValue.On || userName.IsEmpty ()) {
					txtPwd.StringValue = string.Empty;
					txtShowPwd.StringValue = "";
				}
				if (txtAccount.StringValue.IsNotEmpty ()) {
					txtPwd.BecomeFirstResponder ();
				} else {
					txtAccount.BecomeFirstResponder ();
				}
			}
		}

		/// <summary>
		/// Logins the success.
		/// </summary>
		void loginSuccess ()
		{
			// Saves the account before closing, so the next launch can prefill it.
			writeAccountToPlist ();
			socketListenSuccess ();
		}

		/// <summary>
		/// Logins the fail.
		/// </summary>
		/// <param name="e">E.</param>
		void loginFail (AirEventArgs e)
		{
			// Builds a failure message and shows it as a tip, or as an alert sheet for
			// maintenance.
			Log.Debug ("loginFail->{0}", e.Type);
			// When the app was started at login, the window is brought forward one second later
			// through the exported showKeyWindow selector.
			if (AirConfig.Shares.IsLaunchAtLogin) {
				PerformSelector (new ObjCRuntime.Selector ("showKeyWindow"), null, 1f);
			}
			var msg = string.Empty;
			var errorCode = string.Empty;
			var showView = true;

			NSView showOnView = imgUser;
			// An AirSignIn message supplies its Code. Any other message is parsed as an integer
			// and used only if non-zero. Example: "503" gives "503", while "abc" parses to 0 and
			// adds no code.
			if (e.Msg != null) {
				if (e.Msg.GetType () == typeof(AirSignIn)) {
					errorCode = (e.Msg as AirSignIn).Code;
				} else {
					int tp = 0;
					int.TryParse (e.Msg.ToString (), out tp);
					if (tp != 0) {
						errorCode = tp.ToString ();
					}
				}
			}
			// The failure type is recorded on the socket before any UI changes.
			airSocket.SocketLastState = e.Type;
			switch (e.Type) {
			case AirMsgType.UserAccountDoesNotMatch:
				AirConfig.Shares.MainToken.Clear ();
				break;
			case AirMsgType.UserLoginMaintenance:
				// Maintenance shows an alert sheet with the server's message instead of a tip.
				showView = false;
				AirAlert alert = new AirAlert (string.Empty, ResourcesHelper.GetString ("Common_OK"), e.Msg.ToString ());
				alert.Alert.BeginSheetForResponse (Window, null);
				break;
			case AirMsgType.UserLoginFailedCountNimiety:
				msg = ResourcesHelper.GetString ("Main_Signin_Fail_Later");
				// The too-many-attempts tip points at the login button; every other tip points at
				// the account icon.
				showOnView = btnLogin;
				break;
			case AirMsgType.UserLoginTokenInvalid:
				setEmptyPwdOfSignin (true);
				msg = string.Format (ResourcesHelper.GetString ("Main_Signin_Expire"));
				break;
			case AirMsgType.UserLoginAccountDoesnotExist:
			case AirMsgType.UserLoginPasswordIsNotCorrect:
				msg = ResourcesHelper.GetString ("Main_Signin_AccountOrPassword_Error");
				txtPwd.BecomeFirstResponder ();
				break;
			case AirMsgType.WebSocketListenFail:
				// This type gets a fixed code regardless of what the message contained.
				errorCode = (-1210003).ToString ();
				break;
			case AirMsgType.UserLoginNetworkInvalid:
				msg = ResourcesHelper.GetString ("Common_Network_disconnection");
				break;
			default:
				// Any other failure clears the password and the saved token, and uses the event's
				// ErrorCode when it is non-zero.
				setEmptyPwdOfSignin (true);
				if (e.ErrorCode != 0) {
					errorCode = e.ErrorCode.ToString ();
				}
				break;
			}
			// Without a specific message, the generic failure text is used. A code is appended in
			// parentheses, for example "…(503)".
			if (msg.IsEmpty ()) {
				msg = ResourcesHelper.GetString ("Main_Signin_Fail"); //login fail!
			}
			if (!errorCode.IsEmpty ()) {
				msg += string.Format ("({0})", errorCode);
			}
			// The form is re-enabled before the tip is shown, so the user can retry at once.
			setLoginState (false);
			if (showView) {
				Window.MakeKeyAndOrderFront (null);
				showViewTip (showOnView, msg);
			}
		}

		/// <summary>
		/// Sets the token.
		/// </summary>
		/// <param name="token">Token.</param>
		void setAutoTokenPwd (string token)
		{
			// A non-empty token fills the secure field with a fixed mask, so the field is not
			// empty and login is enabled. The show button is hidden while the mask is there. An
			// empty token empties the field and disables login.
			using (new NSAutoreleasePool ()) {
				if (token.IsNotEmpty ()) {
					txtPwd.StringValue = "********"; //special string.
				} else {
					txtPwd.StringValue = string.Empty;
				}
				if (token.IsNotEmpty ()) {
					btnShowPwd.Hidden = true;
				}
				setbtnLoginImage (token.IsEmpty ());
			}
		}

		/// <summary>
		/// Removes the download folder if it exists. Directory.Delete without the recursive flag
		/// throws on a non-empty folder, and the empty catch ignores that. It then removes the
		/// update folder with /bin/rm -R and loads the saved account into the form.
		/// </summary>
		void setAutoStartup ()
		{
			try {
				//clean local defaultpath, change to User Document.
				if (Directory.Exists (Folder.UserDownloadFolder)) {
					Directory.Delete (Folder.UserDownloadFolder);
				}
			} catch {
			}
			try {
				//clean remove updatefolder
				AirHelper.DoTask ("/bin/rm", "-R", SeldeVia.Folder.UpdateFolder);
			} catch (Exception ex) {
				Log.Warning (ex, "setAutoStartup");
			}
			loadAccountInfo (AirConfig.Shares.AutoLogin);
		}

		/// <summary>
		/// Exported under this name so PerformSelector in loginFail can call it. It activates the
		/// app, shows the window as key and resets IsLaunchAtLogin, so later failures do not
		/// schedule it again.
		/// </summary>
		[Export ("showKeyWindow")]
		void showKeyWindow ()
		{
			NSApplication.SharedApplication.ActivateIgnoringOtherApps (true);
			//check if not show;
			Window.IsVisible = true;
			//then show.
			Window.MakeKeyAndOrderFront (AppDelegate.Shares);
			AirConfig.Shares.IsLaunchAtLogin = false;
		}

		/// <summary>
		/// Gets the substring.
		/// </summary>
		/// <returns>The substring.</returns>
		/// <param name="source">Source.</param>
		/// <param name="key1">Key1.</param>
		/// <param name="key2">Key2.</param>
		string getSubstring (string source, string key1, string key2)
		{
			// Returns the text between key1 and key2, or everything after key1 when key2 is empty.
			// Example: "a=1;b" with "a=" and ";" gives Substring(2, 1) = "1". A missing key1, or
			// key2 not found after index 0, gives the empty string. key2 is searched from the
			// start of the string.
			string result = string.Empty;
			int startPos = source.IndexOf (key1);
			if (startPos >= 0) {
				if (key2.Length > 0) {
					int endPos = source.IndexOf (key2);
					if (endPos > 0) {
						result = source.Substring (startPos + key1.Length, (endPos - (startPos + key1.Length)));
					}
				} else {
					result = source.Substring (startPos + key1.Length);
				}
			}
			return result;
		}

		/// <summary>
		/// Sets the state of the empty pwd.
		/// </summary>
		/// <param name="clearPwd">If set to <c>true</c> clear pwd.</param>
		void setEmptyPwdOfSignin (bool clearPwd = false)
		{
			// With false, only the login button is disabled. With true, the fields are also
			// cleared, the token is cleared and the settings are saved.
			setbtnLoginImage (clearPwd);
			if (clearPwd) {
				clearPwdAndAct ();
				AirConfig.Shares.MainToken.Clear ();
				AirConfig.Shares.SaveSetting (false);
			}
		}

		/// <summary>
		/// Clears the pwd and act.
		/// </summary>
		void clearPwdAndAct ()
		{
			// Hides the show button and disables login, because both password fields are now
			// empty.
			txtPwd.StringValue = string.Empty;
			txtShowPwd.StringValue = "";
			btnShowPwd.Hidden = true;
			btnLogin.Enabled = false;
		}

		// changes:password need contain :number & not number & can not have Chinese
		bool passwordIsvalid (string pwd)
		{
			// >=8 !number &number !zh
			char[] pwdBit = pwd.ToCharArray ();
			// Requires at least 8 characters, at least one character Char.IsNumber accepts, at
			// least one it rejects, and none in U+4E00–U+9FA5. Examples: "abcdefg1" passes, while
			// "12345678" and "abcdefgh" fail.
			bool passwordIsvalid = false;
			bool havenumber = false;
			if (pwd.Length < 8) {
				return false;
			}
			for (int i = 0; i < pwdBit.Length; i++) {
				if (!Char.IsNumber (pwdBit [i])) {
					passwordIsvalid = true;
				} else {
					havenumber = true;
				}
			}
			System.Text.RegularExpressions.Regex RegCHZN = new System.Text.RegularExpressions.Regex (@"[\u4e00-\u9fa5]");
			if (RegCHZN.IsMatch (pwd)) {
				passwordIsvalid = false;
			}

			bool result = havenumber && passwordIsvalid;
			return result;
		}

		/// <summary>
		/// Sets the state of the signin.
		/// </summary>
		void setSigninState ()
		{
			// Focuses the account field when it is empty, otherwise the password field.
			if (string.IsNullOrEmpty (txtAccount.StringValue)) {
				txtAccount.BecomeFirstResponder ();
			} else {
				txtPwd.BecomeFirstResponder ();
			}
		}

		/// <summary>
		/// Starts the login.
		/// </summary>
		/// <param name="acct">Acct.</param>
		/// <param name="pwd">Pwd.</param>
		/// <param name="useToken">If set to <c>true</c> use token.</param>
		void startLogin (string acct, string pwd, bool useToken, bool userTimer = false)
		{
			// Does nothing when either value is empty, so the form stays enabled. Otherwise it
			// raises UserLoginStart on the socket and locks the form. With userTimer it waits one
			// second on a one-shot timer before calling Login.
			var stracct = acct;
			var strpwd = pwd;
			if (stracct.Length > 0 && strpwd.Length > 0) {
				airSocket.OnCallBack (AirMsgType.UserLoginStart);
				setLoginState (true);
				if (userTimer) {
					NSTimer.CreateScheduledTimer (1f, (obj) => {
						airSocket.Login (stracct, strpwd, useToken, true);
					});
				} else {
					airSocket.Login (stracct, strpwd, useToken, true);
				}
			}
		}

		void doLogin ()
		{
			// Checks run in order: empty account, empty password, then email format. Each failure
			// shows a tip at the relevant icon and throws, so control jumps to the catch, which
			// only logs it.
			try {
				string pwd = string.Empty;
				string acct = string.Empty;
				acct = txtAccount.StringValue.Trim ();
				if (string.IsNullOrEmpty (acct)) {
					showViewTip (imgUser, ResourcesHelper.GetString ("Main_Signup_Email_Empty"));
					throw new Exception (ResourcesHelper.GetString ("Main_Signup_Email_Empty"));
				}
				// The password comes from whichever field is visible, as recorded by btnShowPwd's
				// ActionCode.
				pwd = btnShowPwd.ToObject<tbHanderButton> ().ActionCode == 0 ? txtPwd.StringValue : txtShowPwd.StringValue;
				if (string.IsNullOrEmpty (pwd)) {
					showViewTip (imgLock, ResourcesHelper.GetString ("Main_pleace_input_Password"));
					throw new Exception (ResourcesHelper.GetString ("Main_pleace_input_Password"));
				} else if (!Common.MailIsValid (acct)) {
					showViewTip (imgUser, ResourcesHelper.GetString ("Main_InvalidEmail"));
					throw new Exception (ResourcesHelper.GetString ("Main_Signup_Email_Empty"));
				} else {//goto do the login.
					// A valid saved token wins: it is sent with the typed account, and the typed
					// password is ignored. Otherwise the trimmed account and the raw password are
					// sent as an account login.
					if (AirConfig.Shares.MainToken.IsValid) {
						airSocket.LoginTpType = AirTpType.Token;
						startLogin (acct, AirConfig.Shares.MainToken.Token, true);
					} else {
						airSocket.LoginTpType = AirTpType.Account;
						startLogin (acct, pwd, false);
					}
				}
			} catch (Exception ex) {
				Log.Warning (ex, "doLogin");
			}
		}
	}
}
