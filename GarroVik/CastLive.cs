/*
 * Shows the room details of a running livestream: its web link, room id, password, viewer count
 * and live time. The same window offers a button that copies an invitation to the clipboard.
 * CastLiveController subscribes to the shared AirSocket callback in its constructor, and it
 * refreshes the viewer and time labels on the main thread when the matching messages arrive.
 * AwakeFromNib sets up the window style, the texts and layout, the button action and the image.
 * Closing the window removes the subscription and sets WhenCloseWindow.
 */
using Foundation;
using System;
using AppKit;
using Serilog;

using SeldeVia;
using CoreGraphics;
using CoreAnimation;
using System.Drawing;

namespace GarroVik
{
	#region CastScreenSource
	#endregion CastScreenSource

	#region MirrorMode
	#endregion MirrorMode



	#region MirrorMode
	#endregion MirrorMode

	#region CastLive
	/// <summary>
	/// Window class registered under "CastLive" so the nib can create it. It adds nothing to
	/// tbNSWindow.
	/// </summary>
	[Register("CastLive")]
	public class CastLive : tbNSWindow
	{
		public CastLive(IntPtr handle) : base(handle)
		{
		}

		[Export("initWithCoder:")]
		public CastLive(NSCoder coder) : base(coder)
		{
		}
		public override void AwakeFromNib()
		{
			base.AwakeFromNib();
		}
	}
	#endregion CastLive

	#region CastLiveController
	[Register("CastLiveController")]
	public class CastLiveController : NSWindowController
	{
		/// <summary>
		/// The device whose LivingStream supplies the room id, password, viewer counts and live
		/// times shown here.
		/// </summary>
		AirDevice _device;

		AirSocket _airSocket;

		/// <summary>
		/// Set to true by window_OnWindowClose. Nothing in this class sets it back to false.
		/// </summary>
		public bool WhenCloseWindow
		{
			get;
			set;
		}

		public CastLiveController(IntPtr handle) : base(handle)
		{
		}
		[Export("initWithCoder:")]
		public CastLiveController(NSCoder coder) : base(coder)
		{
		}
		/// <summary>
		/// Loads the "CastLive" nib and subscribes to AirSocket.Shares.CallBack. The shared socket
		/// keeps a reference to this controller until window_OnWindowClose removes the handler.
		/// </summary>
		public CastLiveController(AirDevice device) : base("CastLive")
		{
			_device = device;
			_airSocket= AirSocket.Shares;
			_airSocket.CallBack += airSocket_CallBack;
		}

		/// <summary>
		/// Calls from other threads are posted to the main thread by calling this method again
		/// there. Events for another device are ignored, but events whose Device is null are still
		/// handled.
		/// </summary>
		void airSocket_CallBack(object sender, AirEventArgs e)
		{
			if (!NSThread.IsMain)
			{
				BeginInvokeOnMainThread(delegate { airSocket_CallBack(sender, e); });
				return;
			}

			if (e.Device != null && !e.Device.Equals(_device, false))
				return;
			Log.Debug("type:{1}, error:{0}", e.Error, e.Type);
			switch (e.Type)
			{
				case AirMsgType.LiveViewerChanged:
					// Shows current over maximum viewers, for example "3/10".
					lblNum.StringValue = string.Format("{0}/{1}", _device.LivingStream.CurrentViewer, _device.LivingStream.MaxViewer);
					break;
				case AirMsgType.LiveTimeChanged:
					lblTime.StringValue = string.Format("{0} / {1}", DateTimeHelper.FormatDuration(_device.LivingStream.CurrentLiveTime), DateTimeHelper.FormatHours(_device.LivingStream.MaxLiveTime));
					break;
			}
		}

		/// <summary>
		/// The steps run in a fixed order inside an autorelease pool: window and view styling
		/// first, then texts and layout, then the button action, then the image.
		/// </summary>
		public override void AwakeFromNib()
		{
			base.AwakeFromNib();
			using (var pool = new NSAutoreleasePool())
			{
				initControls();
				initControlTitles();
				initControlActions();
				initControlImages();
			}
		}
		/// <summary>
		/// 设置控件文字
		/// </summary>
		void initControlTitles()
		{
			// Each label is sized to fit its text, then right-aligned against a column as wide as
			// the widest label plus 20. Each is also centered vertically in its superview. For
			// example, widths 60, 80 and 70 give a 100-point column, so the 60-point label goes at
			// x=40.
			lblLink.StringValue = LocalizationExtensions.LocalString("Cast_PClive_Link");
			lblLink.SizeToFit();
			lblRoom.StringValue = LocalizationExtensions.LocalString("Cast_PClive_ID");
			lblRoom.SizeToFit();
			lblPwd.StringValue = LocalizationExtensions.LocalString("Main_Password_Show");
			lblPwd.SizeToFit();
			var labels = new[] { lblLink, lblRoom, lblPwd };
			nfloat maxWidth = getMaxWidth(labels) + 20;
			foreach (var label in labels)
			{
				CGRect superFrame = label.Superview.Frame;
				label.Frame = new CGRect(maxWidth - label.Frame.Width, (superFrame.Height - label.Frame.Height) / 2, label.Frame.Width, label.Frame.Height).ToInt();
			}
			// The web link is built from the room id, and the copy button later reads it back from
			// this field.
			txtLink.StringValue = $"https://live.example/?at={_device.LivingStream.RoomId}";
			txtLink.SizeToFit();
			txtRoom.StringValue = _device.LivingStream.RoomId;
			txtRoom.SizeToFit();
			txtPwd.StringValue = _device.LivingStream.Password;
			txtPwd.SizeToFit();
			var txts = new[] { txtLink, txtRoom, txtPwd };
			// All value fields start at the same x, the label column's right edge, and are
			// centered vertically like their labels.
			nfloat x = maxWidth;
			foreach (var txt in txts)
			{
				CGRect superFrame = txt.Superview.Frame;
				txt.Frame = new CGRect(x, (superFrame.Height - txt.Frame.Height) / 2, txt.Frame.Width, txt.Frame.Height).ToInt();
			}
			lblLive.StringValue = LocalizationExtensions.LocalString("Cast_PClive_Statu_Casting");
			lblWatch.StringValue = LocalizationExtensions.LocalString("Cast_PClive_Viewers");
			// Same formats as the refresh in airSocket_CallBack, so the first display matches
			// later updates.
			lblTime.StringValue = $"{DateTimeHelper.FormatDuration(_device.LivingStream.CurrentLiveTime)} / {DateTimeHelper.FormatHours(_device.LivingStream.MaxLiveTime)}";
			lblNum.StringValue = $"{_device.LivingStream.CurrentViewer}/{_device.LivingStream.MaxViewer}";
		}

		/// <summary>
		/// Returns the largest frame width, or 0 for an empty array.
		/// </summary>
		nfloat getMaxWidth(NSView[] labels)
		{
			nfloat maxWidth = 0;
			foreach (var label in labels)
			{
				if (label.Frame.Width > maxWidth)
					maxWidth = label.Frame.Width;
			}
			return maxWidth;
		}

		void initControlActions()
		{
			btnCopy.Activated += btnCopy_Activated;
		}

		/// <summary>
		/// The localized invite text is used as a format string, filled in order with the user's
		/// nickname, the link, the room id and the password taken from the text fields. A tip on
		/// viewMain then confirms the copy.
		/// </summary>
		void btnCopy_Activated(object sender, EventArgs e)
		{
			string input = LocalizationExtensions.LocalString("Cast_PClive_Invite");
			string webLink = txtLink.StringValue;
			string roomId = txtRoom.StringValue;
			string roomPwd = txtPwd.StringValue;
			string result = string.Format(input, AirSocket.Shares.User.NickName, webLink, roomId, roomPwd);
			var pboard = NSPasteboard.GeneralPasteboard;
			// The string type is declared on the general pasteboard before the string is set for
			// that type.
			pboard.DeclareTypes(new string[] { NSPasteboard.NSStringType.ToString() }, this);
			pboard.SetStringForType(result, NSPasteboard.NSStringType.ToString());
			GuidTipController.Shares.ShowTip("btnCopy_Activated", viewMain, LocalizationExtensions.LocalString("Cast_PClive_CopySuccessful"));
		}

		void initControlImages()
		{
			imgLive.Image = NSImage_Extension.LocalImage("cast_share_live.tiff");
		}

		/// <summary>
		/// Makes the window borderless-looking and movable by its background, with a fixed 560x390
		/// content size. Only the close button stays, and it is wired to btnClose_Activated.
		/// viewMain is made as tall as the content plus the title bar, so its white rounded
		/// background also covers the title area. The link, room and password rows get top, no, and
		/// bottom rounded corners, so they read as one block.
		/// </summary>
		void initControls()
		{
			CGRect frame = Window.Frame;
			NSWindow window = Window;
			var titleHeight = window.TitleHeight();

			window.AcceptsMouseMovedEvents = true;
			window.HasShadow = true;
			window.IsOpaque = false;
			window.MovableByWindowBackground = true;
			window.Delegate = new TBWindowDelegate(0);//设置windows delegate
			window.Title = string.Empty;
			Window.Identifier = "shareDesktop";
			window.ReleasedWhenClosed = true;//是否在关闭窗口时释放
			Window.SetContentSize(new CGSize(560, 390.0f));
			ShouldCascadeWindows = false;

			window.StandWindowButtonHide(NSWindowButton.MiniaturizeButton);
			window.StandWindowButtonHide(NSWindowButton.ZoomButton);
			window.StandWindowButtonHide(NSWindowButton.CloseButton, btnClose_Activated);

			//窗口背景
			viewMain.SetFrameSize(new CGSize(window.ContentView.Frame.Size.Width, window.ContentView.Frame.Size.Height + titleHeight));
			viewMain.SetFrameOrigin(new CGPoint(0, 0));
			var tView = viewMain.ToObject<TBTitleView>();
			tView.BackgroundColor = ThemeColor.WhiteColor;
			tView.CornerRadius = 4;
			tView.DrawLeftBar = false;
			tView.DrawGarroVikLogo = false;
			tView.DrawTitleBar = false;
			tView.StandWindowButtons = StandWindowButtonEnum.Close;
			Window.SetTitleView(tView);

			Window.OnWindowClose += window_OnWindowClose;

			var wLink = viewLink.ToObject<WhiteView>();
			wLink.BackgroundColor = ThemeColor.ControlColor;
			wLink.DrawCorner = DrawCorner_Enum.Top;

			viewRoom.ToObject<WhiteView>().BackgroundColor = ThemeColor.ControlColor;

			var wview = viewPwd.ToObject<WhiteView>();
			wview.BackgroundColor = ThemeColor.ControlColor;
			wview.DrawCorner = DrawCorner_Enum.Bottom;

			lblTime.TextColor = ThemeColor.GreenColor;
			lblNum.TextColor = ThemeColor.GreenColor;

			setbtnCopy();
		}

		void setbtnCopy()
		{
			btnCopy.ToObject<tbButton>().ToGreenStyle(LocalizationExtensions.LocalString("Cast_PClive_Copy"));
			btnCopy.Image = NSImage_Extension.LocalImage("cast_live_copy.tiff");
		}

		/// <summary>
		/// Closes the window through the CloseWindow extension.
		/// </summary>
		void btnClose_Activated(object sender, EventArgs e)
		{
			Window.CloseWindow();
		}

		/// <summary>
		/// Removes the AirSocket handler added in the constructor, so the socket no longer calls
		/// into this controller, and records that the window was closed.
		/// </summary>
		void window_OnWindowClose(object sender, EventArgs e)
		{
			if (_airSocket != null)
			{
				_airSocket.CallBack -= airSocket_CallBack;
			}

			WhenCloseWindow = true;
		}

		//strongly typed window accessor
		public new CastLive Window
		{
			// Casts the base window to CastLive, which holds only when the nib's window is of that
			// class.
			get { return (CastLive)base.Window; }
		}
		#region IBOutlets
		[Outlet]
		private NSImageView imgLive { get; set; }

		[Outlet]
		private NSButton btnCopy { get; set; }

		[Outlet]
		private NSTextField lblLink { get; set; }

		[Outlet]
		private NSTextField lblLive { get; set; }

		[Outlet]
		private NSTextField lblNum { get; set; }

		[Outlet]
		private NSTextField lblPwd { get; set; }

		[Outlet]
		private NSTextField lblRoom { get; set; }

		[Outlet]
		private NSTextField lblTime { get; set; }

		[Outlet]
		private NSTextField lblWatch { get; set; }

		[Outlet]
		private NSTextField txtLink { get; set; }

		[Outlet]
		private NSTextField txtPwd { get; set; }

		[Outlet]
		private NSTextField txtRoom { get; set; }

		[Outlet]
		private NSView viewLink { get; set; }

		[Outlet]
		private NSView viewMain { get; set; }

		[Outlet]
		private NSView viewPwd { get; set; }

		[Outlet]
		private NSView viewRoom { get; set; }

		/// <summary>
		/// Disposes each outlet that is still set and clears it to null. Because of the null
		/// checks, calling it again does nothing.
		/// </summary>
		private void ReleaseDesignerOutlets()
		{
			if (imgLive != null)
			{
				imgLive.Dispose();
				imgLive = null;
			}

			if (btnCopy != null)
			{
				btnCopy.Dispose();
				btnCopy = null;
			}

			if (lblLink != null)
			{
				lblLink.Dispose();
				lblLink = null;
			}

			if (lblLive != null)
			{
				lblLive.Dispose();
				lblLive = null;
			}

			if (lblNum != null)
			{
				lblNum.Dispose();
				lblNum = null;
			}

			if (lblPwd != null)
			{
				lblPwd.Dispose();
				lblPwd = null;
			}

			if (lblRoom != null)
			{
				lblRoom.Dispose();
				lblRoom = null;
			}

			if (lblTime != null)
			{
				lblTime.Dispose();
				lblTime = null;
			}

			if (lblWatch != null)
			{
				lblWatch.Dispose();
				lblWatch = null;
			}

			if (txtLink != null)
			{
				txtLink.Dispose();
				txtLink = null;
			}

			if (txtPwd != null)
			{
				txtPwd.Dispose();
				txtPwd = null;
			}

			if (txtRoom != null)
			{
				txtRoom.Dispose();
				txtRoom = null;
			}

			if (viewLink != null)
			{
				viewLink.Dispose();
				viewLink = null;
			}

			if (viewMain != null)
			{
				viewMain.Dispose();
				viewMain = null;
			}

			if (viewPwd != null)
			{
				viewPwd.Dispose();
				viewPwd = null;
			}

			if (viewRoom != null)
			{
				viewRoom.Dispose();
				viewRoom = null;
			}
		}
		#endregion
	}
	#endregion

	#region ShareConnectView
	#endregion ShareConnectView

	#region ShareConnectViewController
	#endregion ShareConnectViewController

	#region ShareConnectTip
	/// <summary>
	/// Window class registered under "ShareConnectTip" for nib loading. It adds nothing to
	/// tbNSWindow.
	/// </summary>
	[Register("ShareConnectTip")]
	public class ShareConnectTip : tbNSWindow
	{
		public ShareConnectTip(IntPtr handle) : base(handle)
		{
		}

		[Export("initWithCoder:")]
		public ShareConnectTip(NSCoder coder) : base(coder)
		{
		}
		public override void AwakeFromNib()
		{
			base.AwakeFromNib();
		}
	}
	#endregion ShareConnectTip
}
