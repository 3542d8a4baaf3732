/*
 * Shows a cast-connection prompt window and reports the user's choice back through a callback. A
 * caller builds CastRequestTipEventArgs and passes it to the controller's constructor, which
 * subscribes to AirSocket events. AwakeFromNib then sets up either the request view (FirstConnect)
 * or the prompt view, and Refresh fills in the text, the buttons and the countdown for the current
 * tip type. The buttons, the title-bar close button, the countdown and a matching remote cancel
 * message all lead to onCloseWindow. That method runs once on the main thread, stops the timer and
 * the subscription, closes the window or ends the sheet, and then invokes Action. CloseWindow
 * closes the window from outside without invoking Action.
 */
using SeldeVia;
using AppKit;
using CoreGraphics;
using Foundation;
using ObjCRuntime;
using Serilog;
using System;
namespace GarroVik {
	/// <summary>
	/// Window subclass bound to the nib's window; it adds nothing over tbNSWindow.
	/// </summary>
	[Register ("CastRequestTip")]
	public class CastRequestTip : tbNSWindow {
		public CastRequestTip (IntPtr handle) : base (handle) { }

		[Export ("initWithCoder:")]
		public CastRequestTip (NSCoder coder) : base (coder) { }

		public override void AwakeFromNib () {
			base.AwakeFromNib ();
		}
	}

	/// <summary>
	/// Input to the controller and carrier of its result callback; Refresh can swap in a new
	/// instance while the same window stays open.
	/// </summary>
	public class CastRequestTipEventArgs {
		/// <summary>
		/// [isClosedByUser,responseCode,allowCastState]
		/// </summary>
		public Action<bool, ResponseCodeEnum, int> Action;

		public string Message { get; set; }
		public AirDevice Device { get; set; }
		/// <summary>
		/// When true, closing also calls EndSheet, and non-FirstConnect tips start at the 460x130
		/// content size instead of 480x150.
		/// </summary>
		public bool IsSheet { get; set; } = false;
		/// <summary>
		/// Shows btnReceiveMember with the prgDo spinner beside it, and widens the window to fit
		/// them if needed.
		/// </summary>
		public bool ShowTrialButton { get; set; } = false;
		/// <summary>
		/// Picks the attached view, the button roles and codes, the prompt text, and whether the
		/// refuse countdown runs.
		/// </summary>
		public ShowCastTipEnum ShowTipType { get; set; } = ShowCastTipEnum.FirstConnect;
	}


	[Register ("CastRequestTipController")]
	public class CastRequestTipController : NSWindowController {
		/// <summary>
		/// Alert currently shown as a sheet over this window; CloseWindow closes its window, while
		/// onCloseWindow only drops the reference.
		/// </summary>
		AirAlert _lastAlert;
		CastRequestTipEventArgs _eventArgs;
		GuidTipController _guidTip;
		/// <summary>
		/// Repeating one-second countdown used only for FirstConnect; _tmrCount counts the ticks
		/// since it was created.
		/// </summary>
		NSTimer _tmrRefused;
		int _tmrCount = 0;
		/// <summary>
		/// Starting content sizes: FirstConnect request view, sheet prompt, and window prompt; the
		/// layout methods below may enlarge them to fit text.
		/// </summary>
		readonly CGSize _requstWindowSize = new CGSize(480, 160);
		readonly CGSize _sheetWindowSize = new CGSize(460, 130);
		readonly CGSize _normalWindowSize = new CGSize(480, 150);
		int _waitTimer = 60;//等待时间，秒

		public string Identifier { get; set; } = "";

		#region 初始化

		public CastRequestTipController (IntPtr handle) : base (handle) { }

		[Export ("initWithCoder:")]
		public CastRequestTipController (NSCoder coder) : base (coder) { }

		/// <summary>
		/// Set by onCloseWindow so Action fires at most once; CloseWindow does not set it.
		/// </summary>
		bool _isClosedWindow = false;
		public bool IsClosedWindow { get { return _isClosedWindow; } }

		/// <summary>
		/// Passed as the first Action argument; it stays true unless CloseWindow was called with
		/// false.
		/// </summary>
		bool _closeMeBySelf = true;
		/// <summary>
		/// External close path: it drops the socket handler, closes any open alert sheet, stops the
		/// countdown, closes the window and ends the sheet, but does not invoke Action.
		/// </summary>
		public void CloseWindow (bool closeMeBySelf = true) {
			_closeMeBySelf = closeMeBySelf;
			airSocket.CallBack -= airSocket_CallBack;
			if (_lastAlert != null)
				_lastAlert.Alert.Window.Close ();
			_lastAlert = null;

			stopRefuseTimer ();
			Window.Close ();
			if (_eventArgs?.IsSheet == true || Window.ShowAlertMode == ShowAlertModeEnum.Sheet || Window.ShowAlertMode == ShowAlertModeEnum.RunModal) {
				NSApplication.SharedApplication.EndSheet (Window);
			}
		}

		// 外部强行关闭请求等待倒计时
		void stopRefuseTimer () {
			if (_tmrRefused != null) {
				_tmrRefused?.Invalidate ();
				_tmrRefused = null;
			}
		}

		/// <summary>
		/// Removing the handler before adding it keeps a single subscription on the shared
		/// AirSocket.
		/// </summary>
		public CastRequestTipController (CastRequestTipEventArgs eventArgs) : base ("CastRequestTip") {
			_eventArgs = eventArgs;
			airSocket.CallBack -= airSocket_CallBack;
			airSocket.CallBack += airSocket_CallBack;
		}

		public ShowCastTipEnum ShowTipType { get { return _eventArgs.ShowTipType; } }

		#endregion

		#region 通讯的后续处理

		/// <summary>
		/// Socket events can arrive on any thread, so the call re-enters itself on the main thread
		/// before touching UI.
		/// </summary>
		void airSocket_CallBack (object sender, AirEventArgs e) {
			if (!NSThread.IsMain) {
				BeginInvokeOnMainThread (() => airSocket_CallBack (sender, e));
				return;
			}

			// Reacts only to a cancel for the same device as this prompt (compared with
			// Equals(..., false)), and only while the FirstConnect request is shown.
			if (e.Type == AirMsgType.RtcUserCancelConnect && e.Device?.Equals (_eventArgs.Device, false) == true &&
				_eventArgs.ShowTipType == ShowCastTipEnum.FirstConnect) {
				stopRefuseTimer ();//授权界面已处理
				// The guard above already requires FirstConnect, so returnCode resolves to
				// authentication here.
				var returnCode = _eventArgs.ShowTipType == ShowCastTipEnum.FirstConnect ? ResponseCodeEnum.authentication
					: _eventArgs.ShowTipType == ShowCastTipEnum.Concurrent ? ResponseCodeEnum.concurrentConnect : ResponseCodeEnum.none;
				var alert = new AirAlert (SeldeVia.Common.GetApplicationName (), "Common_OK".LocalString (), "Cast_UserCancelConnect_Tip".LocalString ()) {
					Action = (code, showAgain) => {
						if (code == (int)NSAlertButtonReturn.First)
							onCloseWindow (returnCode, 0);
					},
				};
				showAlert (alert);
				// The alert auto-closes with its default button after
				// AirConfig.Shares.AutoCloseTimes, using the same Action path as a click.
				alert.StartAutoClose (AirConfig.Shares.AutoCloseTimes, AirAlertButtonEnum.Default);
			}
		}

		/// <summary>
		/// Remembers the alert so CloseWindow can close it, and forwards the sheet's response code
		/// to alert.OnAction.
		/// </summary>
		void showAlert (AirAlert alert) {
			if (!NSThread.IsMain) {
				BeginInvokeOnMainThread (() => showAlert (alert));
				return;
			}
			_lastAlert = alert;
			alert.Alert.BeginSheetForResponse (Window, (nint code) => {
				alert.OnAction (code, 0);
			});
		}
		AirSocket airSocket => AirSocket.Shares;
		public AirDevice Device => _eventArgs.Device;
		#endregion

		#region 显示界面
		/// <summary>
		/// Any exception in setup is logged and swallowed so base.AwakeFromNib still runs.
		/// initControls comes last because it calls Refresh, which reads the outlets set up by the
		/// earlier steps.
		/// </summary>
		public override void AwakeFromNib () {
			try {
				using (new NSAutoreleasePool ()) {
					initControlTitles ();
					initControlImages ();
					initControlActions ();
					initControls ();
				}
			}
			catch (Exception ex) {
				Log.Warning (ex, "BusinessSOSController.AwakeFromNib");
			}
			base.AwakeFromNib ();
		}

		/// <summary>
		/// Makes viewMain the content view, attaches one child view chosen by tip type, sizes the
		/// window, then fills it through Refresh.
		/// </summary>
		void initControls () {
			var sur = Window.Frame;
			var window = Window;
			window.AcceptsMouseMovedEvents = true;
			window.HasShadow = true;
			window.IsOpaque = false;
			window.Title = "";
			Window.Identifier = "requestTip";
			window.ReleasedWhenClosed = true;
			ShouldCascadeWindows = false;
			Window.StandWindowButtonHide(NSWindowButton.MiniaturizeButton);
			Window.StandWindowButtonHide(NSWindowButton.ZoomButton);
			(window.StandardWindowButton(NSWindowButton.CloseButton) as NSButton).Activated += btnClose_Activated;
			Window.ContentView = viewMain;
			switch (_eventArgs.ShowTipType) {
				case ShowCastTipEnum.FirstConnect:
					window.SetContentSize(_requstWindowSize);
					viewMain.AddSubview(viewRequest);
					// Sets y to the parent height minus the child height, which pins the child to
					// the top in AppKit's bottom-up coordinates; for example 160 − 130 = 30.
					viewRequest.SetFrameOrigin(new CGPoint(0, viewMain.Frame.Height - this.viewRequest.Frame.Height));
					break;
				default:
					window.SetContentSize(_eventArgs.IsSheet ? _sheetWindowSize : _normalWindowSize);
					viewMain.AddSubview(viewPrompt);
					viewPrompt.SetFrameOrigin(new CGPoint(0, viewMain.Frame.Height - viewPrompt.Frame.Height));
					break;
			}
			Refresh(_eventArgs);
		}

		/// <summary>
		/// Public entry to re-render with new arguments. Errors are logged, not thrown, and the
		/// view attached by initControls is not re-chosen.
		/// </summary>
		public void Refresh(CastRequestTipEventArgs eventArgs) {
			try {
				_eventArgs = eventArgs;
				initControl();
			}
			catch (Exception ex) {
				Log.Warning (ex, "Refresh");
			}
		}

		/// <summary>
		/// Sets the button roles first, then the prompt text for the tip type, then restarts the
		/// countdown for FirstConnect only.
		/// </summary>
		void initControl() {
			Window.AcceptsMouseMovedEvents = true;
			Window.MovableByWindowBackground = true;
			// Unlike setButtons, this flag holds IsValid() itself, not its negation.
			var isSocketValid = airSocket.IsValid();
			setButtons(_eventArgs.ShowTipType);

			switch (_eventArgs.ShowTipType) {
				case ShowCastTipEnum.FirstConnect:
					setlblPrompt("Cast_Auth_Label_Content".LocalString (), _eventArgs.Device?.Name??"");
					break;
				case ShowCastTipEnum.Concurrent:
					setlblPromptWhy("Cast_ConnectMaxUserCount_Prompt".LocalString (), _eventArgs.Device?.Name??"");
					break;
				case ShowCastTipEnum.FreeCastPlay:
					// Chooses among four text keys: valid and USB gives Text4, valid only gives
					// Text, USB only gives Text3, and neither gives Text2. The inserted menu label
					// depends on AllowPlayControl, and the empty replaceText means no bold device
					// name.
					if (AirConfig.Shares.AllowPlayControl) {
						if (isSocketValid)
							if (_eventArgs.Device?.IsUsbPlay == true)
								setlblPromptWhy (string.Format ("Cast_FeatureForAirPlay_Text4".LocalString (), "Cast_Buy_Menu_Cast".LocalString ()),"");
							else
								setlblPromptWhy (string.Format ("Cast_FeatureForAirPlay_Text".LocalString (), "Cast_Buy_Menu_Cast".LocalString ()), "");
						else
							if (_eventArgs.Device?.IsUsbPlay == true)
							setlblPromptWhy (string.Format ("Cast_FeatureForAirPlay_Text3".LocalString (), "Cast_Buy_Menu_Cast".LocalString ()), "");
						else
							setlblPromptWhy (string.Format ("Cast_FeatureForAirPlay_Text2".LocalString (), "Cast_Buy_Menu_Cast".LocalString ()), "");
					}
					else {
						if (isSocketValid)
							if (_eventArgs.Device?.IsUsbPlay == true)
								setlblPromptWhy (string.Format ("Cast_FeatureForAirPlay_Text4".LocalString (), "Cast_Buy_Menu_CastControl".LocalString ()),"");
							else
								setlblPromptWhy (string.Format ("Cast_FeatureForAirPlay_Text".LocalString (), "Cast_Buy_Menu_CastControl".LocalString ()), "");
						else
							if (_eventArgs.Device?.IsUsbPlay == true)
							setlblPromptWhy (string.Format ("Cast_FeatureForAirPlay_Text3".LocalString (), "Cast_Buy_Menu_CastControl".LocalString ()), "");
						else
							setlblPromptWhy (string.Format ("Cast_FeatureForAirPlay_Text2".LocalString (), "Cast_Buy_Menu_CastControl".LocalString ()), "");
					}
					break;
				case ShowCastTipEnum.FreeUser:
				case ShowCastTipEnum.NotLoginUser:
				default:
					// Passing "{0}" as format argument 0 writes a literal {0} back into the text,
					// so that placeholder survives while index 1 receives the menu label; the
					// device name goes in as replaceText.
					if (isSocketValid) {
						if (AirConfig.Shares.AllowPlayControl)
							setlblPromptWhy (string.Format ("Cast_ConnectRemote_Prompt2".LocalString (), "{0}","Cast_Buy_Menu_Cast".LocalString ()), _eventArgs.Device?.Name??"");
						else
							setlblPromptWhy (string.Format ("Cast_ConnectRemote_Prompt2".LocalString (), "{0}", "Cast_Buy_Menu_CastControl".LocalString ()), _eventArgs.Device?.Name??"");

					}
					else {
						if (AirConfig.Shares.AllowPlayControl)
							setlblPromptWhy (string.Format ("Cast_ConnectRemote_Prompt".LocalString (),"{0}", "Cast_Buy_Menu_Cast".LocalString ()), _eventArgs.Device?.Name??"");
						else
							setlblPromptWhy (string.Format ("Cast_ConnectRemote_Prompt".LocalString (), "{0}", "Cast_Buy_Menu_CastControl".LocalString ()), _eventArgs.Device?.Name??"");
					}
					break;
				// Although listed after default, NeedUpgrade matches its own case. An empty
				// Message makes setlblPromptWhy return without changing the label.
				case ShowCastTipEnum.NeedUpgrade:
					setlblPromptWhy (_eventArgs.Message, _eventArgs.Device?.Name??"");
					break;
			}

			btnAllow.SetTextColor(ThemeColor.GrayTextColor);
			// Each Refresh stops any earlier countdown; FirstConnect then starts a new one from
			// the full wait.
			stopRefuseTimer ();
			if (_eventArgs.ShowTipType == ShowCastTipEnum.FirstConnect) {
				// The stop inside the queued block also clears a timer started by an earlier
				// queued block, for example when Refresh runs twice before either block executes,
				// so only one countdown survives.
				BeginInvokeOnMainThread (() => {
					stopRefuseTimer ();
					_tmrCount = 0;
					_tmrRefused = NSTimer.CreateRepeatingScheduledTimer (1, obj => {
						if (_tmrRefused == null)
							return;
						// With _waitTimer 60, tick 0 shows (60), tick 59 shows (1), and tick 60
						// clicks Refuse, which closes with the refused code. Later ticks change
						// nothing.
						if (_tmrCount < _waitTimer)
							btnRefused.Title = "Cast_Refused_Button".LocalString () + string.Format ("({0})", (_waitTimer - _tmrCount));
						else if (_tmrCount == _waitTimer)
							btnRefused.PerformClick (btnRefused);
						_tmrCount++;
					});
				});
			}
		}

		/// <summary>
		/// Makes sure viewPrompt is attached, writes the text with the device name in bold if one
		/// is given, then sizes lblPromptWhy to the wrapped text. The window grows if the text does
		/// not fit.
		/// </summary>
		void setlblPromptWhy (string title, string replaceText) {
			if (title.IsEmpty ())
				return;
			// The prompt view may be missing when Refresh switches a FirstConnect window to
			// another tip type.
			if (viewPrompt.Superview == null) {
				viewMain.AddSubview (viewPrompt);
				viewPrompt.SetFrameOrigin (new CGPoint (0, viewMain.Frame.Height - viewPrompt.Frame.Height));
			}
			var suvFrame = lblPromptWhy.Superview.Frame;//整个父窗口
			if (replaceText.IsNotEmpty ())
				lblPromptWhy.SetAttribute (title, ThemeColor.BlackTextColor, ThemeFont.SystemFontRegular, replaceText, ThemeColor.BlackColor,
					ThemeFont.BoldSystemFontOfSize (13), NSLineBreakMode.ByWordWrapping, 4.0F, NSTextAlignment.Left);
			else
				lblPromptWhy.SetAttribute (title, ThemeColor.BlackTextColor, ThemeFont.SystemFontRegular, NSLineBreakMode.ByWordWrapping, 4.0F, NSTextAlignment.Left);
			float fMargin = 50;
			var orgFrame = lblPromptWhy.Frame;
			// Measures the wrapped height at the label's current width, capped at 500.
			var txtFrameRealSize = lblPromptWhy.TextBounds (orgFrame.Width, 500);
			// The label's top sits half the margin (25) below the parent's top: with parent height
			// 150 and text height 60, y = 150 − 60 − 25 = 65.
			lblPromptWhy.Frame = new CGRect (orgFrame.Left, suvFrame.Height - txtFrameRealSize.Height - fMargin / 2, orgFrame.Width, txtFrameRealSize.Height).ToInt ();
			// The window grows only when the text plus the 50 margin exceeds the parent: with text
			// height 120 and parent 150, the content height grows by 170 − 150 = 20.
			if (txtFrameRealSize.Height + fMargin > suvFrame.Height) {
				nfloat fHeightDef = (txtFrameRealSize.Height + fMargin) - suvFrame.Height;
				Window.SetContentSize (new CGSize (viewMain.Frame.Width, viewMain.Frame.Height + fHeightDef).ToInt ());
			}
		}

		/// <summary>
		/// Formats the FirstConnect prompt with the device name in bold and wraps it to the parent
		/// width minus 50 if it overflows. It then lays out the trust checkbox and centres the
		/// prompt between the checkbox and the title.
		/// </summary>
		void setlblPrompt (string title, string deviceName) {
			lblPrompt.SetAttribute (title, ThemeColor.BlackTextColor, ThemeFont.SystemFontRegular, deviceName, ThemeColor.BlackColor,
					ThemeFont.BoldSystemFontOfSize (13), NSLineBreakMode.ByWordWrapping, 2.0F, NSTextAlignment.Left);
			var orgFrame = lblPrompt.Frame;
			var suvFrame = lblPrompt.Superview.Frame;//整个父窗口
			nfloat fHeightDef = 0;
			// After SizeToFit, a width larger than the nib's width means the single line
			// overflowed, so the text is wrapped and the window grows by the added height.
			lblPrompt.SizeToFit ();
			if (lblPrompt.Frame.Width > orgFrame.Width) {
				var width = suvFrame.Width - 50;
				orgFrame = lblPrompt.Frame;
				var txtFrameRealSize = lblPrompt.TextBounds (width, 300);
				lblPrompt.SetFrameSize (new CGSize (width, txtFrameRealSize.Height));
				fHeightDef = lblPrompt.Frame.Height - orgFrame.Height;
				Window.SetContentSize (new CGSize (viewMain.Frame.Width, viewMain.Frame.Height + fHeightDef));
			}

			setchkTrust ();
			orgFrame = chkTrust.Frame;
			// Bottom is Y + Height, so this is the gap between the checkbox's upper edge and the
			// title's lower edge. With Bottom 38, title Y 118 and label height 40, the label's y
			// is 38 + (80 − 40) / 2 = 58.
			fHeightDef = lblTitle.Frame.Y - orgFrame.Bottom;
			lblPrompt.SetFrameOrigin (new CGPoint (lblPrompt.Frame.X, orgFrame.Bottom + ((fHeightDef - lblPrompt.Frame.Height) / 2)).ToInt ());

		}
		void initControlTitles () {
			lblTitle.StringValue = "Cast_Auth_Label_Title".LocalString ();
			btnReceiveMember.Title = "Cast_FreeReceviceMember_Text".LocalString ();
		}

		/// <summary>
		/// Styles the trust checkbox and grows the window when its title wraps taller than the
		/// button. It then pins the checkbox at y 18 with a height of at least 20.
		/// </summary>
		void setchkTrust () {
			chkTrust.Title = "Cast_Auth_Check_Trust".LocalString ();
			var flatButton = chkTrust.ToObject<tbFlatButton> ();
			flatButton.SetStyle (ThemeColor.LightBlackColor, 0, 1, NSLineBreakMode.ByWordWrapping);
			var txtRect = flatButton.TitleBounds;
			var heightDef = txtRect.Height - flatButton.Frame.Height;
			if (heightDef > 0) {
				// Window.Frame includes the title bar, so subtracting its height turns the frame
				// height into a content height. Frame 182, title 22 and heightDef 14 give content
				// 174, which is 14 more than 160.
				var title = Window.TitleHeight ();
				Window.SetContentSize (new CGSize (Window.Frame.Width, Window.Frame.Height + heightDef - title));
			}
			flatButton.Frame = new CGRect (flatButton.Frame.Left, 18, txtRect.Width, txtRect.Height < 20 ? 20 : txtRect.Height).ToInt ();
		}
		void initControlImages () {
			chkTrust.Image = NSImage_Extension.LocalImage ("Check_box_b.png");
			chkTrust.AlternateImage = NSImage_Extension.LocalImage ("Check_box_alternate_b.png");

			btnReceiveMember.Image = NSImage_Extension.LocalImage ("ic_free_premium.tiff");
		}

		/// <summary>
		/// Assigns text, style and ActionCode to the two buttons by tip type, lays out the optional
		/// trial button and spinner, and widens the window if the buttons need more room.
		/// </summary>
		void setButtons (ShowCastTipEnum showType) {
			// This flag holds the negation of IsValid(): when IsValid() is false, the allow button
			// reads sign-in and returns login; otherwise it reads got-it and returns gotIt.
			var isSocketValid = !airSocket.IsValid ();
			var isGreenButton = showType == ShowCastTipEnum.FreeCastPlay || showType == ShowCastTipEnum.FreeUser || showType == ShowCastTipEnum.NotLoginUser
				|| showType == ShowCastTipEnum.NeedUpgrade;
			var allowReturn = showType == ShowCastTipEnum.FirstConnect ? ResponseCodeEnum.allowConnectRemoteDevice :
				(isSocketValid ? ResponseCodeEnum.login : ResponseCodeEnum.gotIt);//当前未登陆，提示登陆,否则提示"知道了"
			// Outside FirstConnect, the green tip types turn Refuse into an upgrade button; any
			// other type (such as Concurrent) gets got-it text with the none code.
			var refusedReturn = showType == ShowCastTipEnum.FirstConnect ? ResponseCodeEnum.refusedConnect :
				(isGreenButton ? ResponseCodeEnum.upgrade : ResponseCodeEnum.none);
			var allowButton = showType == ShowCastTipEnum.FirstConnect ? "Cast_Allow_Button".LocalString () :
			                       isSocketValid ? "Common_signin".LocalString () : "Common_gotit_tip".LocalString ();
			// The initial (60) suffix matches the title that the first countdown tick writes.
			var refusedButton = showType == ShowCastTipEnum.FirstConnect ? "Cast_Refused_Button".LocalString () + string.Format ("({0})", _waitTimer) :
				isGreenButton ? "Transfer_Upgrade_Button".LocalString () : "Common_gotit_tip".LocalString ();
			var allow = btnAllow.ToObject<tbButton> ();
			var refused = btnRefused.ToObject<tbButton> ();
			nfloat windowWidth = 0;
			CGRect rect;
			// Concurrent keeps only the refused button as a single green button; allow is removed
			// from the view.
			if (showType == ShowCastTipEnum.Concurrent) {
				btnAllow.RemoveFromSuperview ();
				refused.ToGreenStyle (refusedButton, viewMain.Frame.Width, 14, 28, 20, (int)refusedReturn, 76, 0);
				windowWidth = refused.Frame.Width + 20;
			}
			else {
				if (isGreenButton) {
					allow.ToGrayStyle (allowButton, viewMain.Frame.Width, 14, 28, 20, (int)allowReturn, 76, 0);
					// The second button is placed relative to allow.Frame.Left, so allow must be
					// styled first.
					refused.ToGreenStyle (refusedButton, allow.Frame.Left, 14, 28, 12, (int)refusedReturn, 76, 0);
				}
				else {
					allow.ToGreenStyle (allowButton, viewMain.Frame.Width, 14, 28, 20, (int)allowReturn, 76, 0);
					refused.ToGrayStyle (refusedButton, allow.Frame.Left, 14, 28, 12, (int)refusedReturn, 76, 0);
				}
				windowWidth = allow.Frame.Width + refused.Frame.Width + 20;//20=最左边的marign
			}

			btnReceiveMember.Hidden = !_eventArgs.ShowTrialButton;
			// The trial button gets its title width plus 30, a height of 20, and is centred
			// vertically on btnRefused. The spinner sits 6 points to its right, and windowWidth
			// adds both widths plus 26.
			if (_eventArgs.ShowTrialButton) {
				var btnHeight = 20;
				btnReceiveMember.SizeToFit ();
				btnReceiveMember.SetFrameSize (new CGSize (btnReceiveMember.AttributedTitle.Size.Width + 30, btnHeight));
				btnReceiveMember.SetFrameOrigin ((new CGPoint (20, (btnRefused.Frame.Height - btnHeight) / 2 + btnRefused.Frame.Y)).ToInt ());
				btnReceiveMember.SetTextColor (ThemeColor.LightBlueColor);
				rect = btnReceiveMember.Frame;
				prgDo.SetFrameOrigin ((new CGPoint (rect.Right + 6, prgDo.Frame.Y)).ToInt ());
				windowWidth += rect.Width + 26 + prgDo.Frame.Width;
			}

			// The window width is only increased here, never reduced.
			if (windowWidth > Window.ContentView.Frame.Width)
				Window.SetContentSize (new CGSize (windowWidth, Window.ContentView.Frame.Height).ToInt ());
		}

		/// <summary>
		/// Created on first use and then reused for later tips.
		/// </summary>
		GuidTipController guidTip {
			get {
				if (_guidTip == null)
					_guidTip = new GuidTipController ();
				return _guidTip;
			}
		}

		/// <summary>
		/// 设置提示文本
		/// </summary>
		void setlblTip (string text, NSColor textColor) {
			// Called from the background trial thread, so it re-enters on the main thread and does
			// nothing once the window is gone.
			if (!NSThread.IsMain) {
				BeginInvokeOnMainThread (() => setlblTip (text, textColor));
				return;
			}

			if (Window == null)
				return;
			guidTip.ShowTip ("setlblTip", viewPrompt, text, 3);
		}

		/// <summary>
		/// WillClose removes the socket handler, so any close path stops socket callbacks,
		/// including ones that skip onCloseWindow.
		/// </summary>
		void initControlActions () {
			btnAllow.Activated += btnAllow_Activated;
			btnRefused.Activated += btnRefused_Activated;
			btnReceiveMember.Activated += btnReceiveMember_Activated;
			Window.WillClose += (sender, e) => {
				airSocket.CallBack -= airSocket_CallBack;
			};
		}
		#endregion
		/// <summary>
		/// Shows the spinner and runs GetApplyTrial through ThreadManager, then shows a tip for the
		/// result. Unless the result is −1, it closes with none three seconds later.
		/// </summary>
		void doGetApplyTrial() {
			setReceviceState(true, true);
			ThreadManager.Shares.Start ("startRecevice", () => {
				var obj = airSocket.GetApplyTrial();
				// Results other than −1, 0 or 1 show no tip but still schedule the close.
				switch (obj) {
					case -1:
						setlblTip("Cast_Recevice_Fail_Text".LocalString(), ThemeColor.RedColor);
						break;
					case 1:
						setlblTip("Cast_Recevice_Succ_Text".LocalString(), ThemeColor.BlueColor);
						break;
					case 0:
						setlblTip("Cast_Recevice_Fail_Text2".LocalString(), ThemeColor.BlueColor);
						break;
				}
				if (obj != -1) {
					BeginInvokeOnMainThread (() => {
						NSTimer.CreateScheduledTimer (3, timer => {
							onCloseWindow (ResponseCodeEnum.none, 0);
						});
					});
				}
			}, () => {
				// This second delegate to Start turns the spinner off and re-enables the trial
				// button.
				setReceviceState(false, false);
			});
		}


		/// <summary>
		/// The trial button closes right away with getTrial rather than applying here.
		/// </summary>
		void btnReceiveMember_Activated (object sender, EventArgs e) {
			onCloseWindow (ResponseCodeEnum.getTrial, 0);
		}

		/// <summary>
		/// When state is true it disables the trial button and shows and animates the spinner; when
		/// false it reverses this. setTip hides lblTip.
		/// </summary>
		void setReceviceState(bool state, bool setTip) {
			if (!NSThread.IsMain) {
				BeginInvokeOnMainThread (() => setReceviceState (state, setTip));
				return;
			}
			if(setTip)
				lblTip.Hidden = true;
			btnReceiveMember.Enabled = !state;
			prgDo.Hidden = !state;
			if (state)
				prgDo.StartAnimation (null);
			else
				prgDo.StopAnimation (null);
		}

		/// <summary>
		/// Returns whatever code setButtons stored in the button's ActionCode for the current tip
		/// type.
		/// </summary>
		void btnRefused_Activated (object sender, EventArgs e) {
			var code = (ResponseCodeEnum)btnRefused.ToObject<tbButton> ().ActionCode;
			onCloseWindow(code,0);
		}

		void btnAllow_Activated (object sender, EventArgs e) {
			// The trust checkbox becomes the allowCastState argument: 1 when checked, 0 otherwise.
			var chk = chkTrust.State == NSCellStateValue.On ? 1 : 0;
			var code = (ResponseCodeEnum)btnAllow.ToObject<tbButton> ().ActionCode;
			onCloseWindow(code,chk);
		}

		/// <summary>
		/// Single exit that reports a result. It re-enters on the main thread, ignores repeat
		/// calls, stops the countdown and socket handler, closes the window, and invokes Action
		/// last.
		/// </summary>
		void onCloseWindow (ResponseCodeEnum code, int allowCode) {
			if (!NSThread.IsMain) {
				BeginInvokeOnMainThread(() => onCloseWindow(code, allowCode));
				return;
			}
			if (_isClosedWindow)
				return;
			_isClosedWindow = true;
			if (code == ResponseCodeEnum.login)
				TD.Shares.Collect (null, AirModelKey.Other, AirModelKey.ClickLoginFromPopupWindow,"");
			_tmrRefused?.Invalidate ();
			_tmrRefused = null;
			airSocket.CallBack -= airSocket_CallBack;
			_lastAlert = null;

			Window.Close ();
			// Sheet or modal windows also need EndSheet so the parent leaves its sheet or modal
			// state.
			if (_eventArgs.IsSheet || Window.ShowAlertMode == ShowAlertModeEnum.Sheet || Window.ShowAlertMode == ShowAlertModeEnum.RunModal) {
				NSApplication.SharedApplication.EndSheet (Window);
			}
			_eventArgs.Action?.Invoke (_closeMeBySelf, code, allowCode);
		}


		void btnClose_Activated (object sender, EventArgs e) {
			// The close button maps to refusedConnect for FirstConnect, concurrentConnect for
			// Concurrent, and close for every other type.
			var code = _eventArgs.ShowTipType == ShowCastTipEnum.FirstConnect ? ResponseCodeEnum.refusedConnect : (_eventArgs.ShowTipType == ShowCastTipEnum.Concurrent ? ResponseCodeEnum.concurrentConnect : ResponseCodeEnum.close);
			onCloseWindow (code, 0);
		}

		/// <summary>
		/// Typed access to the nib window; the cast fails if the nib's window is not a
		/// CastRequestTip.
		/// </summary>
		new public CastRequestTip Window {
			get { return (CastRequestTip)base.Window; }
		}

		/// <summary>
		/// Outlets are connected from the nib and are available from AwakeFromNib on.
		/// </summary>
		[Outlet]
		NSButton btnAllow { get; set; }

		[Outlet]
		NSButton btnReceiveMember { get; set; }

		[Outlet]
		NSButton btnRefused { get; set; }

		[Outlet]
		NSButton chkTrust { get; set; }

		[Outlet]
		NSImageView imgIcon { get; set; }

		[Outlet]
		NSTextField lblPrompt { get; set; }

		[Outlet]
		NSTextField lblPromptWhy { get; set; }

		[Outlet]
		NSTextField lblTip { get; set; }

		[Outlet]
		NSTextField lblTitle { get; set; }

		[Outlet]
		NSProgressIndicator prgDo { get; set; }

		[Outlet]
		NSView viewMain { get; set; }

		[Outlet]
		NSView viewPrompt { get; set; }

		[Outlet]
		NSView viewRequest { get; set; }

		/// <summary>
		/// Disposes each connected outlet and nulls it so it is not used after release.
		/// </summary>
		void ReleaseDesignerOutlets () {
			if (imgIcon != null) {
				imgIcon.Dispose ();
				imgIcon = null;
			}

			if (btnAllow != null) {
				btnAllow.Dispose ();
				btnAllow = null;
			}

			if (btnReceiveMember != null) {
				btnReceiveMember.Dispose ();
				btnReceiveMember = null;
			}

			if (btnRefused != null) {
				btnRefused.Dispose ();
				btnRefused = null;
			}

			if (chkTrust != null) {
				chkTrust.Dispose ();
				chkTrust = null;
			}

			if (lblPrompt != null) {
				lblPrompt.Dispose ();
				lblPrompt = null;
			}

			if (lblPromptWhy != null) {
				lblPromptWhy.Dispose ();
				lblPromptWhy = null;
			}

			if (lblTip != null) {
				lblTip.Dispose ();
				lblTip = null;
			}

			if (lblTitle != null) {
				lblTitle.Dispose ();
				lblTitle = null;
			}

			if (prgDo != null) {
				prgDo.Dispose ();
				prgDo = null;
			}

			if (viewMain != null) {
				viewMain.Dispose ();
				viewMain = null;
			}

			if (viewPrompt != null) {
				viewPrompt.Dispose ();
				viewPrompt = null;
			}

			if (viewRequest != null) {
				viewRequest.Dispose ();
				viewRequest = null;
			}
		}
	}

	/// <summary>
	/// Window subclass registered for a nib; it adds nothing over tbNSWindow.
	/// </summary>
	[Register("CastGuide")]
	public class CastGuide : tbNSWindow {
		public CastGuide(IntPtr handle) : base (handle) {
		}

		[Export("initWithCoder:")]
		public CastGuide(NSCoder coder) : base (coder) {
		}

		public override void AwakeFromNib () {
			base.AwakeFromNib();
		}

	}
}
