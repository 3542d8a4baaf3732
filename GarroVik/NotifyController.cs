/*
 * Shows one notification in a popup window placed at the top right of the first screen, with a
 * slide-in tool bar for actions and an inline reply mode. The four-argument constructor stores the
 * notification, owner and socket, and Initialize registers the controller with the owner under a
 * millisecond timestamp. AwakeFromNib then sets titles, wires the controls and calls
 * displayContent, which fills the labels, icon and tool buttons and arms a one-shot close timer.
 * Mouse tracking pauses that timer while the pointer is inside and marks the notification read
 * through the socket. Actions from the tool bar, the More menu or a click then close through
 * CloseWindow, which unregisters from the owner and tears the window down on the main thread.
 */
using System;
using System.Drawing;
using Foundation;
using AppKit;
using System.Threading;
using Serilog;
using SeldeVia;
using CoreGraphics;
using System.IO;
using System.Linq;

namespace GarroVik
{
	/// <summary>
	/// Controller for the "Notify" window. One instance drives one popup; the owner keeps it by
	/// Identifier so it can be found again, for example by Refresh or by the reply-mode merge in
	/// displayContent.
	/// </summary>
	[Register("NotifyController")]
	public class NotifyController : NSWindowController, IWindowController, ICWindow
	{
		/// <summary>
		/// Set once the user drags the window; nothing here clears it.
		/// </summary>
		bool _hasDidMoved;
		///<summary>是否已经移动通知窗口</summary>
		public bool HasDidMoved { get { return _hasDidMoved; } } 
		///<summary>通知窗口计时器</summary>
		NSTimer _tmrTask;
		/// <summary>
		/// Mac 客户端内核 Socket交互对象
		/// </summary>
		AirSocket _socket;
		/// <summary>
		/// Copy of _socket made just before the window closes on Send, because WhenClose clears
		/// _socket while the background reply still needs a socket.
		/// </summary>
		AirSocket _replySocket;
		/// <summary>
		/// Backing field for IsMouseEntered. Its setter compares against this value, so only real
		/// changes show or hide the tool bar and stop or restart the timer.
		/// </summary>
		bool _mouseEntered;
		/// <summary>
		/// Backing field for hasRead. Its guard makes the read callback fire only on a
		/// false-to-true change.
		/// </summary>
		bool _hasRead;
		/// <summary>
		/// True when displayContent has set up tool buttons for this notification. While it is
		/// false, mouse movement never slides the tool bar in.
		/// </summary>
		bool _hasTools;
		/// <summary>
		/// Copied from the notification's IgnoreAutoClose flag, inverted. When false, neither
		/// startTask overload arms a timer.
		/// </summary>
		bool _autoClose;
		string _identifier = "";
		/// <summary>
		/// The four keys below are stored in button Identifiers and menu item keys.
		/// btnTool_Activated and btnPopup_MenuItemClick match them first, and any other key is
		/// treated as an action key supplied by the phone.
		/// </summary>
		const string _cntDisableKey = "#@disable";
		const string _cntDismissKey = "#@dismiss";
		const string _cntReplayKey = "#@replay";
		const string _cntMoreKey = "#@more";
		/// <summary>
		/// Window width forced whenever reply mode is entered or left.
		/// </summary>
		const float _cntWinWidth = 360;
		/// <summary>
		/// Base window height. Reply mode adds 30 to the current height, and leaving reply mode
		/// restores this value.
		/// </summary>
		const float _cntWinNormalHeight = 100;
		const float _cntButtonWidth = 90;
		const float _cntWinReplayHeight = 130;
		/// <summary>
		/// True while the reply editor is open. It blocks the close timer, tool bar toggling and
		/// the Phone click paths, and displayContent uses it to merge follow-up chat messages.
		/// </summary>
		bool _isBusy;
		public bool IsBusy { get { return _isBusy; } set { _isBusy = value; } }
		NSWindowController _mainController;
		public NSWindowController MainController
		{
			get { return _mainController; }
			set { _mainController = value; }
		}
		object _airNotify;
		public object Notify
		{
			get { return _airNotify; }
			set { _airNotify = value; }
		}
		/// <summary>
		/// Millisecond Unix timestamp set in Initialize and used as the key in the owner's
		/// notify-controller list. A null or empty value reads back as "".
		/// </summary>
		public string Identifier
		{
			get
			{
				if (string.IsNullOrEmpty(_identifier))
				{
					return "";
				}
				else
				{
					return _identifier;
				}
			}
			set { _identifier = value; }
		}

		#region Outlets
		[Outlet]
		NSButton btnCancel { get; set; }

		[Outlet]
		NSButton btnClearContent { get; set; }

		[Outlet]
		tbSpecialButton btnClose { get; set; }

		[Outlet]
		NSButton btnCopy { get; set; }

		[Outlet]
		NSButton btnSend { get; set; }

		[Outlet]
		NSButton btnTool1 { get; set; }

		[Outlet]
		NSButton btnTool2 { get; set; }

		[Outlet]
		NSButton chkNotAgain { get; set; }

		[Outlet]
		NSImageView img_bg { get; set; }

		[Outlet]
		tbImageView imgIcon { get; set; }

		[Outlet]
		NSTextField lblFromDevice { get; set; }

		[Outlet]
		NSTextField lblMessage { get; set; }

		[Outlet]
		NSTextField lblTime { get; set; }

		[Outlet]
		NSTextField lblTitle { get; set; }

		[Outlet]
		NSScrollView scrViewContent { get; set; }

		[Outlet]
		NSScrollView scrViewMessage { get; set; }

		[Outlet]
		NSTextView txtContent { get; set; }

		[Outlet]
		NSTextView txtMessage { get; set; }

		[Outlet]
		NSView viewContent { get; set; }

		[Outlet]
		NSView viewTool { get; set; }

		/// <summary>
		/// Disposes each designer outlet that is still set and nulls it, so a second call does
		/// nothing.
		/// </summary>
		void ReleaseDesignerOutlets()
		{
			if (btnCopy != null)
			{
				btnCopy.Dispose();
				btnCopy = null;
			}
			if (btnCancel != null)
			{
				btnCancel.Dispose();
				btnCancel = null;
			}
			if (btnClearContent != null)
			{
				btnClearContent.Dispose();
				btnClearContent = null;
			}
			if (btnClose != null)
			{
				btnClose.Dispose();
				btnClose = null;
			}
			if (btnSend != null)
			{
				btnSend.Dispose();
				btnSend = null;
			}
			if (btnTool1 != null)
			{
				btnTool1.Dispose();
				btnTool1 = null;
			}
			if (btnTool2 != null)
			{
				btnTool2.Dispose();
				btnTool2 = null;
			}
			if (chkNotAgain != null)
			{
				chkNotAgain.Dispose();
				chkNotAgain = null;
			}
			if (img_bg != null)
			{
				img_bg.Dispose();
				img_bg = null;
			}
			if (imgIcon != null)
			{
				imgIcon.Dispose();
				imgIcon = null;
			}
			if (lblFromDevice != null)
			{
				lblFromDevice.Dispose();
				lblFromDevice = null;
			}
			if (lblMessage != null)
			{
				lblMessage.Dispose();
				lblMessage = null;
			}
			if (lblTime != null)
			{
				lblTime.Dispose();
				lblTime = null;
			}
			if (lblTitle != null)
			{
				lblTitle.Dispose();
				lblTitle = null;
			}
			if (scrViewContent != null)
			{
				scrViewContent.Dispose();
				scrViewContent = null;
			}
			if (scrViewMessage != null)
			{
				scrViewMessage.Dispose();
				scrViewMessage = null;
			}
			if (txtContent != null)
			{
				txtContent.Dispose();
				txtContent = null;
			}
			if (txtMessage != null)
			{
				txtMessage.Dispose();
				txtMessage = null;
			}
			if (viewContent != null)
			{
				viewContent.Dispose();
				viewContent = null;
			}
			if (viewTool != null)
			{
				viewTool.Dispose();
				viewTool = null;
			}
		}
		#endregion

		/// <summary>
		/// Replaces any running close timer with a new one-shot timer that calls CloseWindow after
		/// the given number of seconds. It does nothing while the reply editor is open, so a reply
		/// in progress is never closed by the timer.
		/// </summary>
		private void startTask(double time, string fromModule)
		{
			try
			{
				if (IsBusy)
				{
					return;
				}
				if (_tmrTask != null)
				{
					_tmrTask.Invalidate();
					_tmrTask = null;
				}
				_tmrTask = NSTimer.CreateScheduledTimer(time, (timer) =>
				{
					CloseWindow(string.Format("startTask = {0}", time));
				});
			}
			catch (Exception ex)
			{
				Log.Warning(ex, "NotifyController.startTask");
			}
		}
		/// <summary>
		/// Cancels the pending auto-close, if any. It is called on mouse enter, on entering reply
		/// mode, at the start of displayContent and from WhenClose.
		/// </summary>
		private void stopTask()
		{
			if (_tmrTask != null)
			{
				_tmrTask.Invalidate();
				_tmrTask.Dispose();
				_tmrTask = null;
			}
		}
		#region ICwindow
		public void Deactivate(ICWindowEventArgs e) { }

		public void SendAction(string actionName, params object[] args) { }

		public void Load(ICWindowEventArgs e) { }
		public void Active(ICWindowEventArgs e) { }

		public void Resize(ICWindowEventArgs e) { }

		public string Url
		{
			get;
			set;
		}
		public string Identify => "";
		/// <summary>
		/// Final teardown, reached through CloseWindow. References to the owner, the notification
		/// and the socket are dropped and the timer is stopped before the window is detached from
		/// this controller and closed.
		/// </summary>
		public void WhenClose(ICWindowEventArgs e) {
			_mainController = null;
			_airNotify = null;
			stopTask();
			_tmrTask = null;
			_socket = null;
			Window.WindowController = null;
			//通知窗口Outlet存在定义类型是 UIImageView等 需要释置,否则将导致内存异常泄露.
			Window.ReleasedWhenClosed = true;
			Window.Close();
		}

		public void Reload(ICWindowEventArgs e) {}

		public AirDevice CurrentDevice
		{
			get;
			set;
		}

		public NSView View => Window.ContentView;

		public bool ShowPushFailedView => false;

		public NSWindowController WindowController => this;

		public NSViewController ViewController => null;

		/// <summary>
		/// The checkbox is sized to its localized text and then right-aligned 40 points in from the
		/// window's right edge, at the time label's height minus 3.
		/// </summary>
		public void InitControlTitles(ICWindowEventArgs e)
		{
			btnCancel.Title = ResourcesHelper.GetString("Common_Cancel");
			btnSend.Title = ResourcesHelper.GetString("SMS_Send_Button");
			chkNotAgain.AttributedTitle = new NSAttributedString(ResourcesHelper.GetString("Common_NotAgain"), foregroundColor: ThemeColor.FromRgba(113, 113, 113, 1f));
			chkNotAgain.SizeToFit();
			chkNotAgain.SetFrameOrigin(new CGPoint(Window.Frame.Width - chkNotAgain.Frame.Width - 40, lblTime.Frame.Height - 3).ToInt());
		}
		#endregion
		/// <summary>
		/// Re-runs displayContent with a new notification. Either this replaces what is shown, or,
		/// while the reply editor is open for a chat, it appends to the conversation.
		/// </summary>
		public void Refresh(object notify) {
			displayContent(notify);
		}//消息模式，补充消息内容

		#region Constructors

		// Called when created from unmanaged code
		public NotifyController(IntPtr handle) : base(handle)
		{
			Initialize();
		}

		// Called when created directly from a XIB file
		[Export("initWithCoder:")]
		public NotifyController(NSCoder coder) : base(coder)
		{
			Initialize();
		}

		// Call to load from the XIB/NIB file
		public NotifyController() : base("Notify")
		{
			Initialize();
		}
		public NotifyController(AirNotify airNotify, NSWindowController mainController, AirSocket socket) : base("Notify")
		{
			_socket = socket;
			_mainController = mainController;
			_airNotify = airNotify;
			Initialize();
		}

		/// <summary>
		/// Runs after each constructor body, so only the four-argument constructor has
		/// _mainController set by then and registers with the owner. The other constructors only
		/// get an Identifier.
		/// </summary>
		void Initialize()
		{
			Identifier = DateTimeHelper.CurrentUnixMilliseconds.ToString();
			if (_mainController != null)
			{
				(_mainController as IMainWindow).AddNotifyController(Identifier, this);
			}
		}
		#endregion

		//strongly typed window accessor
		public new Notify Window
		{
			// Casts the base window to the XIB's Notify window class.
			get { return (Notify)base.Window; }
		}

		/// <summary>
		/// Titles are set before initControls because initControls ends by calling displayContent,
		/// which measures labels.
		/// </summary>
		public override void AwakeFromNib()
		{

			base.AwakeFromNib();
			using (var p = new NSAutoreleasePool())
			{
				InitControlTitles(ICWindowEventArgs.Empty);
				initControls();
			}
		}
		/// <summary>
		/// 关闭通知
		/// </summary>
		/// <param name="fromModule"></param>
		public void CloseWindow(string fromModule = "")
		{
			// May be called from a timer, a background callback or a UI event. Off the main thread
			// it re-posts itself, because removal from the owner and window teardown must run on
			// the main thread.
			try
			{
				if (!NSThread.IsMain)
				{
					BeginInvokeOnMainThread(() =>
					{
						CloseWindow(fromModule);
					});
					return;
				}
				// Clears reply mode first so later calls that check IsBusy are not blocked.
				IsBusy = false;
				if (_mainController != null)
				{
					(_mainController as IMainWindow).RemoveNotifyController(Identifier);
				}
				WhenClose(ICWindowEventArgs.Empty);
			}
			catch (Exception ex)
			{
				Log.Warning(ex, "NotifyController.CloseWindow");
			}
		}
		/// <summary>
		/// 设置窗口的默认显示位置及大小
		/// </summary>
		void setFrameOrigin()
		{
			// Example: with a 1440-wide screen and a 360-wide window, X is 1080. Y is the screen
			// height minus the window height, minus the menu bar thickness, minus 2, so the
			// window's top edge sits just under the menu bar.
			var screenRect = NSScreen.Screens[0].Frame;
			// Calculate the new origin for the window to upper right.
			var size = Window.Frame;
			size.X = screenRect.Width - size.Width;
			size.Y = screenRect.Height - size.Height - NSStatusBar.SystemStatusBar.Thickness - 2;
			Window.SetFrame(size, false, true);
		}
		/// <summary>
		/// 当鼠标在通知窗半透明背景区域拖拽时
		/// </summary>
		/// <param name="theEvent"></param>
		public override void MouseDragged(NSEvent theEvent)
		{
			// Records that the user moved the popup, which HasDidMoved exposes.
			_hasDidMoved = true;
			base.MouseDragged(theEvent);
		}
		public override void MouseEntered(NSEvent theEvent)
		{
			isMouseEntered(theEvent.LocationInWindow);
			base.MouseEntered(theEvent);
		}

		public override void MouseDown(NSEvent theEvent)
		{
			// A click on the window background is handled like a click on the notification body.
			mouseDownEvent(this, EventArgs.Empty);
		}
		/// <summary>
		/// 根据条件开始自动关闭任务(鼠标在消息窗口内,将停止关闭功能)
		/// </summary>
		/// <param name="fromModule"></param>
		void startTask(string fromModule)//：根据参数启动自动关闭任务
		{
			//如果是聊天消息或有按钮功能的通知由我来控制是否关闭，如果是其他非截获通知则由操作系统推荐是否启动窗口关闭任务
			if (_autoClose && AirConfig.Shares.CloseNotifyTime != CloseNotifyTimeEnum.Never)
			{
				startTask(CommonSetting.NotifyWindowCloseTime, fromModule);
			}
		}
		/// <summary>
		/// 消息提示窗口中是否有鼠标停留
		/// </summary>
		bool IsMouseEntered
		{
			get { return _mouseEntered; }
			// Entering stops the close timer and leaving restarts it, so the popup never closes
			// under the pointer. The tool bar follows the pointer only when tools exist and the
			// reply editor is closed.
			set
			{
				if (_mouseEntered == value) { return; }
				_mouseEntered = value;
				if (_hasTools && !IsBusy)
				{
					setviewToolState(value);
				}
				if (value)
				{
					stopTask();
				}
				else
				{
					startTask("NotifyController.IsMouseEntered");
				}
			}
		}
		/// <summary>
		/// 设置鼠标移入移除事件
		/// </summary>
		/// <param name="state"></param>
		private void setviewToolState(bool state)
		{
			// Slides the tool view in from the right. Example: with window width 360 and tool
			// width 180, shown X is 180. Hidden X is 360, just past the right edge. The background
			// image is shown or hidden together with the tool view.
			var size = viewTool.Frame.Size;
			if (state)
			{
				viewTool.SetFrameOrigin(new CGPoint(Window.Frame.Width - size.Width, 0));
			}
			else
			{
				viewTool.SetFrameOrigin(new CGPoint(Window.Frame.Width, 0));
			}
			img_bg.Hidden = !state;
			viewTool.Hidden = !state;
		}
		public override void MouseMoved(NSEvent theEvent)
		{
			base.MouseMoved(theEvent);
			// Shows the tool bar again if the pointer is already inside but the bar is hidden, for
			// example after reply mode hid viewTool, since the IsMouseEntered setter only reacts
			// to changes.
			if (_mouseEntered && viewTool.Hidden && !IsBusy && _hasTools)
			{
				setviewToolState(_mouseEntered);
			}
		}
		/// <summary>
		/// 根据鼠标点击的位置，判断通知是否已读
		/// </summary>
		/// <param name="mouseAt"></param>
		private void isMouseEntered(CGPoint mouseAt)
		{
			// The event location is converted into content-view coordinates before the hit test.
			// Entering inside the content area both marks the notification read and pauses
			// auto-close.
			var localPoint = (Window.ContentView.ConvertPointFromView(mouseAt, null));
			if (Window.ContentView.IsMouseInRect(localPoint, Window.ContentView.Bounds))
			{
				hasRead = true;
				IsMouseEntered = true;
			};
		}

		private bool hasRead
		{
			get { return _hasRead; }
			set
			{
				// On the first change to true, the notification is flagged as read locally and the
				// socket is told with a NotifyIsRead callback. displayContent resets this flag to
				// false without a callback.
				if (_hasRead == value) { return; }
				_hasRead = value;
				if (_hasRead && _airNotify != null)
				{
					var notify = _airNotify as AirNotify;
					notify.IsUnread = false;
					_socket.OnCallBack(AirMsgType.NotifyIsRead, notify, notify.Device);
				}
			}
		}
		public override void MouseExited(NSEvent theEvent)
		{
			base.MouseExited(theEvent);
			var frame = Window.Frame;
			var curPoint = theEvent.LocationInWindow;
			var pointRect = new CGRect(curPoint, new CGSize(0, 0));
			var point = Window.ConvertRectToScreen(pointRect);

			if (!Window.ContentView.IsMouseInRect(point.Location, frame))
			{
				IsMouseEntered = false;
			}
		}
		/// <summary>
		/// 设置消息提示标签控件文本内容
		/// </summary>
		/// <param name="notify"></param>
		private void setlblMessageStringValue(AirNotify notify)
		{
			// Fixed-size mode applies when resizing is not allowed or tool buttons are present.
			// The first line is kept, and the remaining lines are joined by "~" after one newline.
			// Example: "A\nB\nC" becomes "A\nB~C", and "A\nB\n" becomes "A\nB~" and then, after
			// trimming, "A\nB".
			if (!notify.AllowResizeWindow || _hasTools)
			{
				var contents = notify.Content.Split('\n');
				var cntsource = contents[0];
				if (contents.Length > 1)
				{
					cntsource += "\n" + string.Join("~", contents.Skip(1).Take(contents.Length - 1));
				}
				if (cntsource.EndsWith("~", StringComparison.OrdinalIgnoreCase))//专对解决一个问题,如果消息内容不足,且与标题之间空的时候,自动追加~符号
				{
					cntsource = cntsource.TrimEnd('~');
				}
				lblMessage.StringValue = cntsource;
			}
			else
			{
				//原始控件大小
				var lblofSize = lblMessage.Frame;
				//原始窗口大小
				var windowofSize = Window.Frame;
				var wso = Window.Frame;

				lblMessage.Cell.LineBreakMode = NSLineBreakMode.ByWordWrapping;//自动换行

				lblMessage.StringValue = notify.Content;
				var maxHeightOfMessageLabel = (nfloat)120;
				//原始消息内容大小
				var newofSize = lblMessage.AttributedStringValue.BoundingRectWithSize(new CGSize(lblofSize.Size.Width - 5, maxHeightOfMessageLabel), NSStringDrawingOptions.TruncatesLastVisibleLine | NSStringDrawingOptions.UsesLineFragmentOrigin).Height;
				//只支持高度变动
				if (lblofSize.Height < newofSize)
				{
					var offset = newofSize - lblofSize.Height;
					windowofSize = new CGRect(new CGPoint(windowofSize.Left, windowofSize.Top - offset), new CGSize(windowofSize.Width, windowofSize.Height + offset));
				}
				else if (Window.Frame.Height > _cntWinNormalHeight && lblofSize.Height != newofSize)
				{
					var offset = lblofSize.Height - newofSize;
					var newHeight = Window.Frame.Height - offset;
					if (newHeight < _cntWinNormalHeight)
					{
						newHeight = _cntWinNormalHeight;
					}
					windowofSize = new CGRect(new CGPoint(windowofSize.Left, windowofSize.Top + (Window.Frame.Height - newHeight)), new CGSize(windowofSize.Width, newHeight));
				}
				// When the frame changed, listeners are told to restack popups, and the label is
				// placed 2 points under the title with the measured height.
				if (windowofSize.Top != wso.Top || windowofSize.Height != wso.Height)
				{
					Window.SetFrame(windowofSize, true);

					AirSocket.Shares.OnCallBack(AirMsgType.ResetNotifyWindowLocation);
					var y = lblTitle.Frame.Top - newofSize - 2;
					lblMessage.Frame = new CGRect(new CGPoint(lblofSize.Left, y), new CGSize(lblofSize.Width, newofSize));
				}
				lblMessage.Selectable = true;
			}


		}
		/// <summary>
		/// 根据通知信息进行控件信息设置
		/// </summary>
		/// <param name="notify"></param>
		private void displayContent(object notify)
		{
			try
			{
				// The timer is stopped first and re-armed at the end only for a full display. The
				// reply-mode merge returns without re-arming, because the reply editor keeps the
				// window open anyway.
				stopTask();
				var airNotify = notify as AirNotify;
				var device = airNotify.Device;
				// _airNotify is replaced after the reply-mode check. In that branch currentNotify is
				// therefore the current conversation, and its Content is extended with the new
				// Content.
				//是否已读
				this.hasRead = false;
				#region 不再提示相关UI设置
				chkNotAgain.Hidden = !airNotify.NotShowAgain;
				#endregion

				//是否回复模式
				if (IsBusy && airNotify.ChatId.IsNotEmpty() && !(airNotify.ApkID.Compare("org.telegram.messenger")))
				{
					try
					{
						var currentNotify = _airNotify as AirNotify;
						currentNotify.Content = currentNotify.Content + "\r" + airNotify.Content;
						setlblMessageStringValue(currentNotify);

						txtMessage.Value = currentNotify.Content;
						txtMessage.ScrollRangeToVisible(new NSRange(currentNotify.Content.Length - 1, 1));
					}
					catch (Exception ex)
					{
						Log.Warning(ex, "displayContent");
					}
					return;
				}
				// Full display path: from here on, the incoming notification becomes the one the
				// buttons and clicks act on.
				_airNotify = notify;
				_autoClose = !airNotify.IgnoreAutoClose;
				if (airNotify.NotifyType == AirNotifyType.Alert)//通知活动模式
				{
					if (airNotify.ActionKey.IsNotEmpty())
					{
						AirDataCollector.Shares.SendPushClickStat(airNotify.MsgID, _socket.User.AccountId, _socket.DeviceID, "1");
					}
					TD.Shares.Collect(device, ActionDataType.View, AirModelKey.PopupNotification, AirModelKey.ShowAlert);
				}
				// Tool setup for the Phone type fills btnTool1 and btnTool2. Dismiss and Disable
				// entries may be appended to airNotify.Actions, and popupMoreMenu later builds its
				// menu from that list.
				_hasTools = false;//是否启用功能条
				btnTool2.Image = null;
				//通知类型
				switch (airNotify.NotifyType)
				{
					case AirNotifyType.Phone://通知功能模式
						var preAndroid4x3 = device.IsAndroid4x3Less();
						_hasTools = airNotify.NID > 0;
						if (_hasTools)
						{
							// Cases without phone-supplied actions. Reply gets btnTool1. On newer
							// devices btnTool2 becomes More, with Dismiss and Disable added to the
							// list. On devices older than the Android check, btnTool2 is a direct
							// Disable button.
							if (airNotify.Actions.Count == 0)
							{
								if (airNotify.IsReply)
								{
									btnTool1.Identifier = _cntReplayKey;
									btnTool1.Title = ResourcesHelper.GetString("SMS_Reply_Button");
									if (preAndroid4x3)
									{
										btnTool2.Identifier = _cntDisableKey;
										btnTool2.Title = ResourcesHelper.GetString("Notify_Disable_Button");
									}
									else
									{

										btnTool2.Identifier = _cntMoreKey;
										btnTool2.Title = ResourcesHelper.GetString("Notify_More_Button");
										btnTool2.Image = CommonSetting.CombinDownIcon;
										airNotify.Actions.Add(new ActionObject(_cntDismissKey, ResourcesHelper.GetString("Notify_Dismiss_Button")));
										airNotify.Actions.Add(new ActionObject(_cntDisableKey, ResourcesHelper.GetString("Notify_Disable_Button")));
									}
								}
								else
								{
									if (preAndroid4x3)
									{
										// On the older devices without reply, Disable alone fills
										// the tool area. The button is 90 points wide and the base
										// window height tall, at the origin, and btnTool1 is
										// hidden.
										btnTool2.SetFrameSize(new CGSize(_cntButtonWidth, _cntWinNormalHeight));
										btnTool2.SetFrameOrigin(new CGPoint(0, 0));
										btnTool2.Identifier = _cntDisableKey;
										btnTool2.Title = ResourcesHelper.GetString("Notify_Disable_Button");
										btnTool1.Hidden = true;
									}
									else
									{

										btnTool1.Identifier = _cntDismissKey;
										btnTool1.Title = ResourcesHelper.GetString("Notify_Dismiss_Button");
										btnTool2.Identifier = _cntDisableKey;
										btnTool2.Title = ResourcesHelper.GetString("Notify_Disable_Button");
									}
								}
							}
							else
							{

								// Cases with phone-supplied actions. On newer devices without
								// reply, btnTool1 takes the first action, which is removed from
								// the list. Dismiss and Disable are appended except in the older
								// non-reply case.
								if (airNotify.IsReply)
								{
									btnTool1.Identifier = _cntReplayKey;
									btnTool1.Title = ResourcesHelper.GetString("SMS_Reply_Button");

									airNotify.Actions.Insert(airNotify.Actions.Count, new ActionObject(_cntDismissKey, ResourcesHelper.GetString("Notify_Dismiss_Button")));
									airNotify.Actions.Insert(airNotify.Actions.Count, new ActionObject(_cntDisableKey, ResourcesHelper.GetString("Notify_Disable_Button")));

								}
								else
								{

									if (preAndroid4x3)
									{
										btnTool1.Identifier = _cntDisableKey;
										btnTool1.Title = ResourcesHelper.GetString("Notify_Disable_Button");
									}
									else
									{

										btnTool1.Identifier = airNotify.Actions[0].Key;
										btnTool1.Title = airNotify.Actions[0].Text;
										airNotify.Actions.RemoveAt(0);

										airNotify.Actions.Insert(airNotify.Actions.Count, new ActionObject(_cntDismissKey, ResourcesHelper.GetString("Notify_Dismiss_Button")));
										airNotify.Actions.Insert(airNotify.Actions.Count, new ActionObject(_cntDisableKey, ResourcesHelper.GetString("Notify_Disable_Button")));
									}
								}


								// One remaining entry goes straight onto btnTool2; otherwise
								// btnTool2 opens the menu. Example: actions [Open, Mark] on a
								// newer device without reply gives btnTool1 = Open and a list of
								// [Mark, Dismiss, Disable], so btnTool2 is More.
								if (airNotify.Actions.Count == 1)
								{
									btnTool2.Identifier = airNotify.Actions[0].Key;
									btnTool2.Title = airNotify.Actions[0].Text;
								}
								else
								{
									btnTool2.Identifier = _cntMoreKey;
									btnTool2.Title = ResourcesHelper.GetString("Notify_More_Button");
									btnTool2.Image = CommonSetting.CombinDownIcon;
								}
							}
						}
						break;
					case AirNotifyType.FriendAdd://好友请求通知模式(类微信)
						// The tool bar is enabled whenever actions exist, but the two buttons are
						// only bound when there are exactly two actions.
						_hasTools = airNotify.Actions.Count > 0;
						if (airNotify.Actions.Count == 2)
						{
							btnTool1.Title = airNotify.Actions[0].Text;
							btnTool1.Identifier = airNotify.Actions[0].Key;

							btnTool2.Title = airNotify.Actions[1].Text;
							btnTool2.Identifier = airNotify.Actions[1].Key;
						}
						break;
				}
				//消息内容
				setlblMessageStringValue(airNotify);
				#region title
				// An empty title falls back to the app name. Chat messages then get the app name
				// and ":" in front, so a fallback title can show the app name twice.
				var title = airNotify.Title;
				if (title.IsEmpty() && airNotify.AppInfo != null)
				{
					title = airNotify.AppInfo.Name;
				}
				lblTitle.StringValue = title;
				lblTitle.Font = ThemeFont.BoldSystemFontOfSize(12);
				if (airNotify.ChatId.IsNotEmpty() && airNotify.AppInfo != null && airNotify.AppInfo.Name.IsNotEmpty())
				{
					lblTitle.StringValue = airNotify.AppInfo.Name + ":" + lblTitle.StringValue;
				}
				lblTime.StringValue = DateTimeHelper.FormatTime(airNotify.Date);
				lblTime.SizeToFit();
				if (device != null)
				{
					lblFromDevice.StringValue = "";
					if (airNotify.ShowDeviceInfo)
					{
						lblFromDevice.StringValue = $"{ResourcesHelper.GetString("Common_From")} {device.Name}";
						lblFromDevice.SizeToFit();
						// The device label goes 2 points right of the time label and is narrowed
						// so time plus device fit the title's width. Example: title 200, time 60
						// and device 170 narrow the device label to 140.
						if (lblTime.Frame.Width + lblFromDevice.Frame.Width > lblTitle.Frame.Width)
						{
							lblFromDevice.SetFrameSize(new CGSize(lblTitle.Frame.Width - lblTime.Frame.Width, lblFromDevice.Frame.Height));
						}

						lblFromDevice.SetFrameOrigin(new CGPoint(lblTime.Frame.Left + lblTime.Frame.Width + 2, lblTime.Frame.Top));
					}
					lblFromDevice.Hidden = false;
				}
				else
				{
					lblFromDevice.Hidden = true;
				}

				#endregion



				#region icon
				// A usable icon on the notification wins. Otherwise a placeholder is shown first,
				// and a cached file is tried: the chat group's IconMd5, the app's own icon file,
				// or a file named after the package id.
				if (!airNotify.Icon.Invalid())
				{
					imgIcon.Image = airNotify.Icon;
				}
				else
				{
					var imgfile = "";
					var apkid = airNotify.ApkID;
					var blnIsReplayIcon = false;

					imgIcon.Image = ResourcesHelper.GetImage("app-moren.tiff");
					//回复IconURL不为空表示是群回复模式
					blnIsReplayIcon = airNotify.ChatId.IsNotEmpty() && airNotify.AppInfo != null && airNotify.AppInfo.IconMd5.IsNotEmpty();
					if (blnIsReplayIcon)
					{
						imgfile = Path.Combine(Folder.AppImageCacheFolder, airNotify.AppInfo.IconMd5);
					}
					else
					{
						if (apkid.Compare(AirHelper.GarroVikSku))
						{
							imgfile = AirHelper.GarroVikIconFile;
						}
						else if (!string.IsNullOrEmpty(apkid))
						{
							imgfile = Path.Combine(Folder.AppImageCacheFolder, apkid);
						}
					}

					//通知icon成功展示
					if (imgfile.IsValidImageFile())
					{
						if (blnIsReplayIcon)
						{
							imgIcon.Image = ImageHelper.GetRoundImage(imgfile.GetNSImage(false), 24, NSColor.LightGray, false);
						}
						else
						{
							imgIcon.Image = imgfile.GetNSImage(false);
						}

					}
					else
					{
						//开启线程下载icon并渲染
						ThreadManager.Shares.Add("nc.dc.downai", () =>
						{
							try
							{
								_socket.DownloadAppIcon(airNotify, imgfile, new EventHandler((s, e) =>
								{
									this.BeginInvokeOnMainThread(() =>
									{
										if (File.Exists(imgfile))
										{
											try
											{
												NSImage imagetmp = null;
												if (imgfile.IsValidImageFile())
												{
													imagetmp = imgfile.GetNSImage(false);
												}
												else
												{
													imgfile.DeleteFile();
												}
												// Group chat icons are drawn round at 24 points with
												// a light gray border, for both cached and
												// downloaded files.
												if (blnIsReplayIcon)
												{
													imagetmp = ImageHelper.GetRoundImage(imagetmp, 24, NSColor.LightGray, false);
												}
												if (imagetmp != null)
												{
													imgIcon.Image = imagetmp;
												}
											}
											catch
											{

											}
										}
									});

								})); //拿到APP图标图片
							}
							catch (Exception ex)
							{
								Log.Warning(ex, "NotifiyController.DownloadAppIcon");
							}
						});
					}
				}
				#endregion

				// A setting of exactly 1 plays the message sound.
				if (AirConfig.Shares.TurnVoicePrompts == 1)
				{
					AirCommon.PlaySound(ResourcesHelper.GetFile("Sound", "Message.wav"));
				}
				if (_autoClose && AirConfig.Shares.CloseNotifyTime != CloseNotifyTimeEnum.Never)
				{
					startTask(AirConfig.Shares.CloseNotifySecond, "NotifyController.displayContent");
				}
			}
			catch (Exception ex)
			{
				Log.Warning(ex, "NotifyControler.displayContent");
			}
		}
		#region 界面控件初始化
		/// <summary>
		/// 界面控件初始化
		/// </summary>
		private void initControls()
		{
			// Configures the window as a floating status-level panel that joins every Space, stays
			// put, can sit beside full-screen apps and stays visible when the app is inactive. It
			// then wires the controls and shows the first notification.
			using (var p = new NSAutoreleasePool())
			{
				var screenRect = NSScreen.Screens[0].Frame;
				Window.InitialFirstResponder = Window.ContentView;
				#region 背景
				var win = Window; // 设置通知窗口背景色
				win.BackgroundColor = NSColor.Clear;
				win.Level = NSWindowLevel.Status;//设置通知窗口桌面最上层显示
				win.BecomesKeyOnlyIfNeeded = true;
				win.CollectionBehavior = NSWindowCollectionBehavior.CanJoinAllSpaces | NSWindowCollectionBehavior.Stationary | NSWindowCollectionBehavior.FullScreenAuxiliary;
				win.HidesOnDeactivate = false;
				var bgview = win.ContentView as BackgroundView;
				bgview.BackgroundColor = ThemeColor.PanelBackgroundColor;
				// Cascading is turned off so setFrameOrigin's top-right position is not offset by
				// other windows.
				this.ShouldCascadeWindows = false; //是否跟随上一个窗口的位置 ***

				setFrameOrigin();
				Window.UseAquaAppearnce();//使用新UI颜色
				// The reply transcript stays hidden until setReplayState switches it in for
				// lblMessage.
				scrViewMessage.Hidden = true;
				#endregion
				#region 按钮事件

				#region 关闭按钮

				btnClose.Activated += btnClose_Action;
				btnClose.MouseHoverImage = ResourcesHelper.GetImage("closed2-h.tiff");
				btnClose.MouseExitImage = ResourcesHelper.GetImage("closed2.tiff");
				btnClose.AllowMouseDownBackground = false;
				btnClearContent.Image = ResourcesHelper.GetImage("closed2-h.tiff");
				#endregion
				img_bg.Image = ResourcesHelper.GetImage("notify_bg.tiff");
				((tbSpecialButton)btnTool1).DrawLineBorder = DrawLineBorder_Enum.Left | DrawLineBorder_Enum.Right;
				((tbSpecialButton)btnTool2).DrawLineBorder = DrawLineBorder_Enum.Left;
				((tbSpecialButton)btnTool2).AllowsDrawTextCenter = false;
				btnTool1.Cell.LineBreakMode = NSLineBreakMode.TruncatingTail;
				btnTool2.Cell.LineBreakMode = NSLineBreakMode.TruncatingTail;
				((tbSpecialButton)btnCancel).DrawLineBorder = DrawLineBorder_Enum.Top;
				((tbSpecialButton)btnSend).DrawLineBorder = DrawLineBorder_Enum.Top | DrawLineBorder_Enum.Left;
				btnTool1.Activated += btnTool_Activated;
				btnTool2.Activated += btnTool_Activated;
				btnClearContent.Activated += btnClearContent_Action;
				btnCancel.Activated += btnCancel_Action;
				btnSend.Activated += btnSend_Action;
				chkNotAgain.Activated += chkNotAgain_Activated;
				#endregion
				#region textview 
				txtMessage.Editable = false;
				txtMessage.Font = ThemeFont.SystemFontSmall;
				scrViewMessage.BackgroundColor = ThemeColor.PanelBackgroundColor;
				var paragraphStyle = (NSParagraphStyle.DefaultParagraphStyle.MutableCopy() as NSMutableParagraphStyle);
				paragraphStyle.LineSpacing = 2;
				txtMessage.DefaultParagraphStyle = paragraphStyle;
				txtMessage.TextContainer.LineFragmentPadding = 6;
				((tbTextView)txtMessage).MinRowHeight = 12;
				((tbTextView)txtMessage).AllowsAutoResize = true;
				((tbTextView)txtMessage).MaxRows = 10;
				((tbTextView)txtMessage).ResizeEvent += txtMessage_ResizeEvent;

				txtContent.Font = ThemeFont.SystemFontSmall;
				((tbTextView)txtContent).MinRowHeight = 15;
				((tbTextView)txtContent).AllowsAutoResize = true;
				((tbTextView)txtContent).MaxRows = 3;
				((tbTextView)txtContent).ResizeEvent += txtContent_ResizeEvent;
				((tbTextView)txtContent).KeyEvent += txtContent_KeyDownEvent;
				#endregion

				#region 窗口打开及关闭
				// On close, the frame is animated to zero width at the right edge of the window's
				// screen, or the first screen if none is set.
				Window.WillClose += (sender, e) =>
				{
					try
					{
						if (Window != null)
						{
							var r = Window.Frame;
							screenRect = NSScreen.Screens[0].Frame;
							if (Window.Screen != null)
							{
								screenRect = Window.Screen.Frame;
							}
							r.X = screenRect.Width;
							r.Width = 0;
							Window.SetFrame(r, true, true);
						}
					}
					catch (Exception ex)
					{
						Log.Warning(ex, "NotifyController.WillClose");
					}
				};
				#endregion
				// Clicks on the message text are routed here instead of to the window's MouseDown.
				lblMessage.ToObject<ActionTextField>().Activated += lblMessage_Activated;
				displayContent(_airNotify);
			}
		}


		/// <summary>
		/// Shared latch for lblMessage_Activated and mouseDownEvent. It is set on the first handled
		/// click and never cleared in this class, so each popup acts on one body click.
		/// </summary>
		private bool _isMouseDown = false;
		/// <summary>
		/// Only a mouse-down is acted on. It works like mouseDownEvent but sends actions through
		/// AppDelegate.Shares instead of the owner window, so it does not depend on
		/// _mainController.
		/// </summary>
		private void lblMessage_Activated(object sender, tbNSEventArgs e)
		{
			if (!_isMouseDown && e.EventType == EventTypeEnum.MouseDown)
			{
				_isMouseDown = true;
				lblMessage.Selectable = true;
				try
				{
					var notify = _airNotify as AirNotify;
					switch (notify.NotifyType)
					{

						case AirNotifyType.Phone://手机通知模块
							string friendUrl = AirConfig.Shares.GetApkUrl(notify.ApkID);
							// When a share URL is configured for the package it is opened;
							// otherwise the notification is opened in the mirror tool or in the
							// app's notification view. While the reply editor is open, the window
							// stays open instead of reaching CloseWindow.
							if (friendUrl.IsNotEmpty() && !IsBusy)
							{
								//进入通讯录通知分享网页
								AirHelper.OpenUrl(friendUrl);
								if (IsBusy) return;
							}
							else if (AirConfig.Shares.UseAirMirror == 1)
							{
								TD.Shares.Collect(null, AirModelKey.PopupNotification, AirModelKey.GotoAirMirrorFromNotificatin);
								AppDelegate.Shares.SendAction("Open_AirMirror", notify.Device);
								_socket.OpenNotificationThread(notify.Device, notify);
								if (IsBusy) return;
							}
							else
							{
								AppDelegate.Shares.SendAction("Open_Notify", notify);
							}
							break;
						case AirNotifyType.Transfer://文件传输通知模块
							AppDelegate.Shares.SendAction("openFileTransfer", notify.Device);
							break;
						case AirNotifyType.Alert://公告
							// Alerts with a link either start the update check for the "upgrade"
							// key or open the extra link in a browser, then close. Alerts without
							// a link open the system notice list and close through the common path
							// below.
							if (notify.LinkUrl.IsNotEmpty())
							{
								if (notify.ActionKey.IsNotEmpty())
								{
									if (notify.ActionKey.Compare("upgrade"))
									{
										AirHelper.CheckSoftUpdate(false, notify.LinkUrl, true);
									}
									else if (notify.ActionMethod.Compare("outside_browser"))
									{
										AirHelper.OpenUrl(notify.ExtraLinkUrl);
									}
								}
								else
								{
									AirHelper.OpenUrl(notify.ExtraLinkUrl);
								}
							}
							else
							{
								AppDelegate.Shares.SendAction("openSystemNotify", "");
								break;
							}

							CloseWindow("NotifyController.mouseDownEvent.3");
							return;
						case AirNotifyType.Custom:
							if (notify.LinkUrl.IsNotEmpty())
							{
								AirHelper.OpenUrl(notify.ExtraLinkUrl);
								break;
							}
							// Types not listed, and Custom notifications without a link, leave the
							// window open.
							return;
						default:
							return;
					}

				}
				catch (Exception ex)
				{
					Log.Warning(ex, "mouseDownEvent");
					return;
				}
				CloseWindow("NotifyController.mouseDownEvent");
			}
		}

		/// <summary>
		/// The height from the event is added to viewContent's current height, and listeners are
		/// told to restack popups because the window layout changed.
		/// </summary>
		private void txtContent_ResizeEvent(object sender, tbNSEventArgs e)
		{
			try
			{
				viewContent.SetFrameSize(new CGSize(viewContent.Frame.Width, viewContent.Frame.Height + e.NewHeight));
				AirSocket.Shares.OnCallBack(AirMsgType.ResetNotifyWindowLocation);
			}
			catch (Exception ex)
			{
				Log.Warning(ex, "txtContent_ResizeEvent");
			}
		}

		/// <summary>
		/// Keeps the input area centered horizontally 3 points above the buttons, grows the
		/// transcript, and pins the transcript 10 points below the title.
		/// </summary>
		private void txtMessage_ResizeEvent(object sender, tbNSEventArgs e)
		{
			try
			{
				var windowSize = Window.Frame;
				viewContent.SetFrameOrigin(new CGPoint((windowSize.Width - viewContent.Frame.Width) / 2, btnCancel.Frame.Height + 3).ToInt());
				scrViewMessage.SetFrameSize(new CGSize(scrViewMessage.Frame.Width, scrViewMessage.Frame.Height + e.NewHeight));
				scrViewMessage.SetFrameOrigin(new CGPoint(scrViewMessage.Frame.X, lblTitle.Frame.Location.Y - scrViewMessage.Frame.Height - 10));
				AirSocket.Shares.OnCallBack(AirMsgType.ResetNotifyWindowLocation);
			}
			catch (Exception ex)
			{
				Log.Warning(ex, "txtMessage_ResizeEvent");
			}
		}
		private void txtContent_KeyDownEvent(object sender, tbNSEventArgs e)
		{
			// Key codes 36 and 76 with Option or Control held are left to the text view. Without
			// those modifiers they send the reply and mark the event cancelled so the text view
			// ignores it.
			if ((int)e.EventMask == (int)NSEventMask.KeyDown)
			{
				if ((e.EventArg.ModifierFlags & NSEventModifierMask.AlternateKeyMask) == NSEventModifierMask.AlternateKeyMask)
				{
					if (e.EventArg.KeyCode == 36 || e.EventArg.KeyCode == 76) { return; }
				}
				if ((e.EventArg.ModifierFlags & NSEventModifierMask.ControlKeyMask) == NSEventModifierMask.ControlKeyMask)
				{
					if (e.EventArg.KeyCode == 36 || e.EventArg.KeyCode == 76) { return; }
				}
				if (e.EventArg.KeyCode == 36 || e.EventArg.KeyCode == 76)
				{
					btnSend_Action(btnSend, EventArgs.Empty);
					e.Cancel = true;
				}
			}
		}

		/// <summary>
		/// 调整 通知窗口回复模式状态
		/// </summary>
		/// <param name="state"></param>
		private void setReplayState(bool state)
		{
			// True opens the reply editor: the timer stops, the transcript is filled, and the
			// window moves down 30 points and grows 30 points so Cancel and Send can sit along its
			// bottom. False restores the base height, keeping the upper edge fixed (example:
			// height 130 means Y rises 30), and moves both buttons below the visible area.
			try
			{
				var notify = _airNotify as AirNotify;
				var frame = Window.Frame;
				// IsBusy is set before the branch so that leaving reply mode clears it before
				// startTask runs; startTask(double) returns early while IsBusy is true.
				IsBusy = state;
				btnCancel.Hidden = !state;
				btnSend.Hidden = !state;
				viewContent.Hidden = !state;
				lblFromDevice.Hidden = state;
				lblTime.Hidden = state;
				viewContent.Hidden = !state;
				btnCancel.Hidden = !state;
				btnSend.Hidden = !state;
				img_bg.Hidden = true;
				viewTool.Hidden = true;
				if (state)
				{
					stopTask();
					txtMessage.Value = "";
					txtMessage.Value = notify.Content;
					frame = Window.Frame;
					frame.Y = frame.Y - 30;
					frame.Width = _cntWinWidth;
					frame.Height += 30;
					Window.SetFrame(frame, true, true);
					btnCancel.SetFrameOrigin(new CGPoint(0, 0));
					btnSend.SetFrameOrigin(new CGPoint(btnCancel.Frame.Width, 0));
				}
				else
				{
					startTask("NotifyController.setReplayState");
					txtMessage.Value = "";
					frame.Y = frame.Y + (frame.Height - _cntWinNormalHeight);
					frame.Width = _cntWinWidth;
					frame.Height = _cntWinNormalHeight;
					Window.SetFrame(frame, true, true);
					btnCancel.SetFrameOrigin(new CGPoint(0, -1 * btnCancel.Frame.Height));
					btnSend.SetFrameOrigin(new CGPoint(btnCancel.Frame.Width, -2 * btnSend.Frame.Height));
				}
				viewContent.SetFrameOrigin(new CGPoint((frame.Width - viewContent.Frame.Width) / 2, btnCancel.Frame.Height + 3).ToInt());
				lblMessage.Hidden = state;
				scrViewMessage.Hidden = !state;
				// Listeners are told to restack popups because the height changed. In reply mode
				// the window is brought to the front with keyboard focus in the input box.
				AirSocket.Shares.OnCallBack(AirMsgType.ResetNotifyWindowLocation);
				if (state)
				{
					Window.MakeKeyAndOrderFront(null);
					Window.MakeFirstResponder(txtContent);
				}
			}

			catch (Exception ex)
			{
				Log.Warning(ex, "NotifyController.setReplayState");
			}
		}

		/// <summary>
		/// Empty input sends nothing. The notification and text are captured in locals, and
		/// _replySocket is set, before CloseWindow clears _airNotify and _socket; the reply then
		/// runs on a worker thread after the window has closed.
		/// </summary>
		private void btnSend_Action(object sender, EventArgs e)
		{
			var notify = _airNotify as AirNotify;
			var strtext = txtContent.Value;
			if (strtext.IsEmpty())
			{
				return;
			}
			TD.Shares.Collect(null, AirModelKey.PopupNotification, AirModelKey.SendReply);
			_replySocket = _socket;
			ThreadManager.Shares.Start("NotifyController.replyAction", () => replyAction(notify, strtext), null, ThreadPriority.Normal);
			CloseWindow("NotifyController.btnSend_Action");
		}
		/// <summary>
		/// 回复操作
		/// </summary>
		/// <param name="airNotify"></param>
		/// <param name="replyText"></param>
		private void replyAction(AirNotify airNotify, string replyText)
		{
			//Click replay successfully
			var replied = _replySocket.ClickReply(airNotify.Device, airNotify, replyText);
			if (!replied)
			{
				try
				{
					var title = SeldeVia.Common.GetApplicationName();
					var content = string.Format(ResourcesHelper.GetString("Notify_Reply_Fail_Text"), airNotify.Title, replyText);
					if (airNotify.AppInfo != null && airNotify.AppInfo.Name.IsNotEmpty())
					{
						title = airNotify.AppInfo.Name;
					}
					_replySocket.CreateCustomNotify(airNotify.Device, content, title);
				}
				catch (Exception ex)
				{
					Log.Warning(ex, "btnSend_Action");
				}
			}
			if (replied)
			{
				TD.Shares.Collect(null, AirModelKey.PopupNotification, AirModelKey.SendReplyStatus, FunctionSucceed.Succeed, getBehaviorAction(airNotify, _cntReplayKey));
			}
		}
		/// <summary>
		/// 取消回复
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void btnCancel_Action(object sender, EventArgs e)
		{
			// Discards the draft and returns to the normal layout, which also re-arms auto-close.
			txtContent.Value = "";
			setReplayState(false);
		}
		/// <summary>
		/// 清除回复消息内容
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void btnClearContent_Action(object sender, EventArgs e)
		{
			txtContent.Value = "";
		}
		/// <summary>
		/// 功能条操作
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void btnTool_Activated(object sender, EventArgs e)
		{
			// A button with no Identifier does nothing, for example a tool button left unbound
			// when a FriendAdd notification has other than two actions.
			var btn = sender as NSButton;
			if (btn.Identifier.IsEmpty()) { return; }
			var notify = _airNotify as AirNotify;
			var key = btn.Identifier;
			//回复
			switch (key)
			{
				case _cntReplayKey:
					TD.Shares.Collect(null, AirModelKey.PopupNotification, AirModelKey.NotifyAction, getBehaviorAction(notify, key));
					setReplayState(true);
					break;
				//更多
				case _cntMoreKey:
					popupMoreMenu(btn);
					break;
				case _cntDisableKey:
					disableApk(notify);
					break;
				//清除通知
				case _cntDismissKey:
					TD.Shares.Collect(null, AirModelKey.PopupNotification, AirModelKey.NotifyDismissAction, key);
					_socket.ClearSingleNotificationThread(notify.Device, notify);
					break;
				default:
					// Unknown keys are phone-supplied actions. They are only forwarded,
					// URL-encoded, for Phone notifications; for other types the window just
					// closes.
					if (notify.NotifyType == AirNotifyType.Phone)
					{
						TD.Shares.Collect(null, AirModelKey.PopupNotification, AirModelKey.NotifyAction, getBehaviorAction(notify, key));
						_socket.ClickActionThread(notify.Device, notify, WebHelper.Shares.UrlEncode(key));
					}
					break;
			}
			// Reply and More keep the window open because they lead to the editor or the menu;
			// every other key closes it.
			if (!(key == _cntMoreKey || key == _cntReplayKey))
			{
				CloseWindow("NotifyController.btnTool_Activated");
			}
		}

		private void chkNotAgain_Activated(object sender, EventArgs e)
		{
			var state = chkNotAgain.State == NSCellStateValue.On;
			// Only a global setting changes; the current popup stays open.
			AirConfig.Shares.NotShowPushFailure = state;
		}

		/// <summary>
		/// 屏蔽应用消息通知
		/// </summary>
		/// <param name="notify"></param>
		private void disableApk(AirNotify notify)
		{
			try
			{
				TD.Shares.Collect(null, AirModelKey.PopupNotification, AirModelKey.NotifyBlockAction, _cntDisableKey);
				var appDelegate = (NSApplication.SharedApplication.Delegate as AppDelegate);
				// Asks the app delegate to block notifications from this package on the source
				// device, passing "1" along with the device and the notification.
				appDelegate.SendAction("disable", notify.ApkID, "1", notify.Device, notify);
			}
			catch (Exception ex)
			{
				Log.Warning(ex, "disableApk");
			}
		}
		/// <summary>
		/// 弹出其他功能条菜单
		/// </summary>
		/// <param name="sender"></param>
		private void popupMoreMenu(NSButton sender)
		{
			// Menu texts and keys are joined with "|" in the same order, so each item's key is
			// taken from the same entry of notify.Actions as its text.
			NSMenu m = null;
			if (m == null)
			{
				var notify = _airNotify as AirNotify;

				string popupMenuItems = "";
				string popupMenuItemsActions = "";
				var arrays = notify.Actions.Select(aa => aa.Key).ToList();
				var texts = notify.Actions.Select(aa => aa.Text).ToList();
				popupMenuItems = String.Join("|", texts);
				popupMenuItemsActions = String.Join("|", arrays);
				m = WinHelper.CreatePopupMenu("btnPopup.menuitem", popupMenuItems, btnPopup_MenuItemClick, -1, popupMenuItemsActions);
			}
			var location = sender.Superview.Frame.Location;
			var size = sender.Window.Frame.Size;
			// Moves the menu left so its right edge lines up with the window's right edge.
			// Example: window 360, tool view X 180 and menu 200 give 180 - (200 - 180) = 160.
			location.X = location.X - (m.Size.Width - (size.Width - location.X));
			NSEvent evtDown = NSEvent.OtherEvent(NSEventType.ApplicationDefined, new CGPoint(location.X, location.Y - 5), 0, 0, sender.Window.WindowNumber, sender.Window.GraphicsContext, (short)15, 0, 0);
			NSMenu.PopUpContextMenu(m, evtDown, sender);
		}

		private void btnPopup_MenuItemClick(object sender, EventArgs e)
		{
			var notify = _airNotify as AirNotify;
			// Same key handling as btnTool_Activated, except that any other key is forwarded
			// whatever the notification type, and every choice closes the window.
			var key = (sender as tbNSMenuItem).MenuKey;
			switch (key)
			{
				case _cntDisableKey:
					disableApk(notify);
					break;
				//清除通知
				case _cntDismissKey:
					TD.Shares.Collect(null, AirModelKey.PopupNotification, AirModelKey.NotifyDismissAction, key);
					_socket.ClearSingleNotificationThread(notify.Device, notify);
					break;
				default:
					var actiondata = getBehaviorAction(notify, key);
					TD.Shares.Collect(null, AirModelKey.PopupNotification, AirModelKey.NotifyAction, actiondata);
					_socket.ClickActionThread(notify.Device, notify, WebHelper.Shares.UrlEncode(key));
					break;
			}
			CloseWindow("NotifyController.btnPopup_MenuItemClick");
		}
		/// <summary>
		/// 获取事件相关业务数据
		/// </summary>
		/// <returns></returns>
		private string getBehaviorAction(AirNotify notify, string action)
		{
			// Builds a JSON object with "sku" and "action" for statistics. On failure it returns
			// "".
			var data = "";
			try
			{
				var joAction = new JsonObject();
				joAction.Add("sku", notify.ApkID);
				joAction.Add("action", action);
				data = JsonParser.SaveString(joAction);
			}
			catch (Exception ex)
			{
				Log.Warning(ex, "getBehaviorAction");
			}
			return data;
		}
		#endregion

		#region 常规事件

		private void btnClose_Action(object sender, EventArgs e)
		{
			// FriendAdd closes and all other types are counted separately, and alerts marked
			// IsCollect also report the close to the push statistics service.
			try
			{
				var notify = _airNotify as AirNotify;
				if (notify != null && notify.NotifyType == AirNotifyType.FriendAdd)
				{
					TD.Shares.Collect(null, AirModelKey.PopupNotification, AirModelKey.CloseFriendVerify);
				}
				else
				{
					if (notify.NotifyType == AirNotifyType.Alert && notify.IsCollect)
					{
						AirDataCollector.Shares.SendPushClickStat(notify.MsgID, _socket.User.AccountId, _socket.DeviceID, "5");
					}
					TD.Shares.Collect(null, AirModelKey.PopupNotification, AirModelKey.CloseNotification);
				}
			}
			catch (Exception ex)
			{
				Log.Warning(ex, "btnClose_Action");
			}
			// Closing by the button counts as reading, so the read callback fires before teardown
			// if it has not already.
			hasRead = true;
			CloseWindow("NotifyController.btnClose_Action");
		}
		/// <summary>
		/// 点击事件/区分了是否自定义事件
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		void mouseDownEvent(object sender, EventArgs e)
		{
			// Body click handler. Actions go through the owner window when it implements ICWindow;
			// without an owner, most paths return without closing. Alerts always close, and Custom
			// notifications run their callback first if they have one, otherwise open their link.
			if (!_isMouseDown)
			{
				_isMouseDown = true;
				lblMessage.Selectable = true;
				try
				{
					var notify = _airNotify as AirNotify;
					ICWindow mw = _mainController as ICWindow;
					switch (notify.NotifyType)
					{
						case AirNotifyType.Phone://手机通知模块
							string friendUrl = AirConfig.Shares.GetApkUrl(notify.ApkID);
							if (friendUrl.IsNotEmpty() && !IsBusy)
							{
								//进入通讯录通知分享网页
								AirHelper.OpenUrl(friendUrl);
								if (IsBusy) return;
							}
							else if (AirConfig.Shares.UseAirMirror == 1)
							{
								TD.Shares.Collect(null, AirModelKey.PopupNotification, AirModelKey.GotoAirMirrorFromNotificatin);
								if (mw != null)
								{
									mw.SendAction("Open_AirMirror", notify.Device);
								}
								_socket.OpenNotificationThread(notify.Device, notify);
								if (IsBusy) return;
							}
							else if (mw != null)
							{
								mw.SendAction("Open_Notify", notify);
							}
							else
							{
								return;
							}
							break;
						case AirNotifyType.Transfer://文件传输通知模块
							if (mw != null)
							{
								mw.SendAction("openFileTransfer", notify.Device);
								break;
							}
							return;
						case AirNotifyType.Alert://公告
							if (notify.LinkUrl.IsNotEmpty())
							{
								if (notify.ActionKey.IsNotEmpty())
								{
									if (notify.ActionKey.Compare("upgrade"))
									{
										AirHelper.CheckSoftUpdate(false, notify.LinkUrl, true);
									}
									else if (notify.ActionMethod.Compare("outside_browser"))
									{
										AirHelper.OpenUrl(notify.ExtraLinkUrl);
									}
								}
								else
								{
									AirHelper.OpenUrl(notify.ExtraLinkUrl);
								}
							}
							else if (mw != null)
							{
								mw.SendAction("openSystemNotify", "");
								break;
							}
							// Reached after a linked alert has been handled, or when no owner is
							// present, so alerts always close here.
							CloseWindow("NotifyController.mouseDownEvent.3");
							return;
						case AirNotifyType.FriendResult:
							if (mw != null)
							{
								mw.SendAction("openSystemNotify", "");
								break;
							}
							return;
						case AirNotifyType.Custom:
							if (notify.Action != null)
							{
								notify.Action();
								break;
							}
							if (notify.LinkUrl.IsNotEmpty())
							{
								AirHelper.OpenUrl(notify.ExtraLinkUrl);
								break;
							}

							return;
						default:
							return;
					}
				}
				catch (Exception ex)
				{
					Log.Warning(ex, "mouseDownEvent");
					return;
				}
				// Common exit for handled clicks; paths that returned early leave the window open.
				CloseWindow("NotifyController.mouseDownEvent");
			}
		}
		#endregion

	}
}
