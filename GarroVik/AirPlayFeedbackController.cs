/*
 * Runs a feedback dialog that collects log files on submit and uploads them to the server.
 * Matching files are ones whose names contain the device id or the "Log" prefix plus today's date.
 * On a background thread it posts a feedback record, and only if the server returns a nonzero
 * feedback id does it copy each file to a temp file and queue it for cloud transfer. AwakeFromNib
 * sets text, the icon and the button action, then lays out the window, because layout measures
 * that text. setSubmit and closeWindow move their UI work to the main thread. The window closes
 * after every submit attempt, whether or not it succeeds.
 */
using System;
using System.Threading;
using AppKit;
using CoreGraphics;
using Foundation;
using System.IO;
using System.Collections.Generic;

namespace GarroVik
{
	/// <summary>
	/// The registered name lets the Objective-C runtime and the XIB create this controller.
	/// </summary>
	[Register ("AirPlayFeedbackController")]
	public class AirPlayFeedbackController : NSWindowController
	{
		/// <summary>
		/// Set only by closeWindow, on the main thread, and read through IsClosed.
		/// </summary>
		private bool _isClosed = false;
		/// <summary>
		/// Every queued log upload gets an AirDevice built from this same constant.
		/// </summary>
		const string _cntDeviceId = "@Feedback_Tran_log";
		/// <summary>
		/// Substring searched for in log file names; only the string constructor assigns it.
		/// </summary>
		private string _deviceId = "";

		#region Constructors

		// Called when created from unmanaged code
		public AirPlayFeedbackController (IntPtr handle) : base(handle)
		{
		}

		// Called when created directly from a XIB file
		[Export ("initWithCoder:")]
		public AirPlayFeedbackController (NSCoder coder) : base(coder)
		{
		}

		/// <summary>
		/// Loads the window from the "AirPlayFeedback" nib and keeps the device id used to pick log
		/// files.
		/// </summary>
		public AirPlayFeedbackController (string deviceId) : base ("AirPlayFeedback")
		{
			_deviceId = deviceId;
		}

		#endregion

		#region Outlets

		[Outlet]
		private NSButton btnSubmit { get; set; }

		[Outlet]
		private NSImageView imgIcon { get; set; }

		[Outlet]
		private NSTextField lblMessage { get; set; }

		[Outlet]
		private NSTextField lblTitle { get; set; }

		[Outlet]
		private NSProgressIndicator prgDo { get; set; }

		#endregion

		//strongly typed window accessor
		public new AirPlayFeedback Window {
			get {
				return (AirPlayFeedback)base.Window;
			}
		}

		public override void AwakeFromNib ()
		{
			base.AwakeFromNib ();

			// An exception in any setup step is logged and swallowed, so the steps after it are
			// skipped but nib loading goes on.
			try {
				initControlTitles ();
				initControlImages ();

				initControlActions ();

				// Runs last because it sizes frames from the text that initControlTitles has
				// already set.
				initControls ();
			} catch (Exception ex) {
				Log.Warning (ex, "AirPlayFeedbackController.AwakeFromNib");
			}
		}

		void   btnClose_Activated (object sender, EventArgs e)
        {
            closeWindow();
        }

		public bool IsClosed {
			get{ return _isClosed; }
		}

		void initControls ()
        {
			//Close按钮事件
            this.Window.StandardWindowButton(NSWindowButton.CloseButton).Activated+=btnClose_Activated;
            // Width grows to fit the title plus a 20-point margin. For example, a 400-wide window
            // with a title ending at 390 becomes 410 wide.
            var windowfrace = this.Window.Frame;
            var industry = this.Window.TitleHeight();
            nfloat width = windowfrace.Width;
            nfloat height = windowfrace.Height;
            this.lblTitle.SizeToFit();
            if (this.lblTitle.Frame.Right + 20 > width)
            {
                width = lblTitle.Frame.Right + 20;
            }
            //调整提示的高度。
            var boundsErr = this.lblMessage.TextBounds(312, 1000);
            // Growth needed for the message. For example, 80 points of measured text in a 50-point
            // label adds 30 to the window height.
            nfloat errHeightDelta = boundsErr.Height - this.lblMessage.Frame.Height;
            if (errHeightDelta > 0)
            {
                height = windowfrace.Height + errHeightDelta;
            }
			// The frame height includes the title bar, but SetContentSize sets only the content
			// area, so the title height is subtracted.
			this.Window.SetContentSize(new CGSize(width, height-industry).ToInt());
            windowfrace = this.btnSubmit.Frame;
            // Pins the button 20 points from the right edge and 20 from the bottom.
            this.btnSubmit.Frame = new CGRect(width - windowfrace.Width - 20, 20, windowfrace.Width, windowfrace.Height);
            // Places the progress indicator 10 points left of the button, vertically centred on
            // it.
            this.prgDo.SetFrameOrigin(new CGPoint(btnSubmit.Frame.Left - prgDo.Frame.Width - 10, btnSubmit.Frame.Y + (btnSubmit.Frame.Height - prgDo.Frame.Height) / 2).ToInt());
            windowfrace = this.lblMessage.Frame;
            // The message sits 50 above the button's top edge, sized to its measured text plus 1.
            // The title then sits 7 above the message.
            this.lblMessage.Frame = new CGRect(windowfrace.Left, btnSubmit.Frame.Bottom + 50, windowfrace.Width, boundsErr.Height + 1).ToInt();
            windowfrace = this.lblTitle.Frame;
            this.lblTitle.Frame = new CGRect(windowfrace.Left, lblMessage.Frame.Bottom + 7, windowfrace.Width, windowfrace.Height);
        }

		void initControlTitles ()
        {
            lblMessage.SetAttribute("Cast_AirPlay_Feedback_Descript".LocalString(), ThemeColor.BlackTextColor, ThemeFont.SystemFontRegular, NSLineBreakMode.ByWordWrapping, 4, NSTextAlignment.Left);
            lblTitle.StringValue = "Cast_AirPlay_Feedback_Title".LocalString();
			setbtnSubmit("Common_SendLogFile_Tip".LocalString());
        }

		void initControlImages ()
        {
            imgIcon.Image = NSImage_Extension.LocalImage("warn_icon.tiff");
        }

		void initControlActions ()
        {
            this.btnSubmit.Activated += btnSubmit_Activated;
        }

		void btnSubmit_Activated (object sender, EventArgs e)
        {
            // Disabling stops a second click from starting another upload; the window closes
            // afterwards, so the button is never re-enabled.
            this.btnSubmit.Enabled = false;
            string[] files = Directory.GetFiles(SeldeVia.Folder.LogsFolder);
            List<string> lstFiles = new List<string>();
            // Matches today's daily logs: "Log" followed by the date in yyyyMMdd form.
            string airPlayTime = "Log" + DateTime.Now.ToString("yyyyMMdd");
            foreach (string file in files)
            {
                string fileName = Path.GetFileName(file);
                // Ordinal, case-sensitive match. Because of the else-if, a file matching both
                // tests is added only once.
                if (fileName.IndexOf(this._deviceId, StringComparison.Ordinal) >= 0)
                {
                    lstFiles.Add(file);
                }
                else if (fileName.IndexOf(airPlayTime, StringComparison.Ordinal) >= 0)
                {
                    lstFiles.Add(file);
                }
            }
            // The network post and file copies run off the main thread; the collected list is
            // captured by the closure.
            ThreadManager.Shares.Start("feedback", () =>
            {
                this.feedback(lstFiles.ToArray());
            }, null, System.Threading.ThreadPriority.Normal);
		}

		void setbtnSubmit (string title)
        {
            var btn = this.btnSubmit.ToObject<tbButton>();
            // Sets the title, then sizes the button from the rendered title width.
            btn.Title = "Common_SendLogFile_Tip".LocalString();
            btn.SizeToFit();
            nfloat width = btn.AttributedTitle.Size.Width;
            // A width under 82 becomes 82; otherwise 10 is added. For example, 60 gives 82 and 100
            // gives 110. The height is always 28.
            if (width < 82)
            {
                width = 82;
            }
            else
            {
                width += 10;
            }
            var image = NSImage_Extension.LocalImage("Button_Normal_Green.tiff").GetThreePartImage(width, "6,6,6,6");
            btn.SetStyle( false, "6,6,6,6",  ThemeColor.WhiteColor, ThemeColor.GrayTextColor,true , image, image, image, true);
            btn.SetFrameSize(new CGSize(width, 28));
		}

		void uploadLogFile (int feedbackId, string logFile)
        {
            //保存日志文件
            try
            {
                //上传文件
                string filePath = logFile;
                //复制到temp文件
                if (File.Exists(filePath))
                {
                    // Uploads a temp copy with a unique name instead of the live log. The original
                    // file's name and length are still reported in the task.
                    string tempFile = Path.Combine(SeldeVia.Folder.TempFolder, Guid.NewGuid().ToString("N") + ".log");
                    FileInfo logInfo = new FileInfo(filePath);
                    TaskInfo taskInfo = new TaskInfo();
                    File.Copy(filePath, tempFile);
                    // A task is queued only if the copy exists. Exceptions are caught per file, so
                    // one failed file does not stop the others.
                    if (File.Exists(tempFile))
                    {
                        taskInfo.TransferFrom = AirTransferFrom.LogFile;
                        taskInfo.FilePath = tempFile;
                        taskInfo.FileName = Path.GetFileName(filePath);
                        taskInfo.FileSize = logInfo.Length;
                        taskInfo.IsCloud = true;
                        taskInfo.FeedbackId = feedbackId;
                        taskInfo.SizeLimit = false;
                        taskInfo.Identify = "AirPlayLog" + Guid.NewGuid().ToString("N");
                        taskInfo.Device = new AirDevice(AirPlayFeedbackController._cntDeviceId);
                        TransferManager.ShareInstance.Add(taskInfo);
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "FeedbackController.uploadLogFile");
            }
        }

        void setSubmit(bool state)
        {
            // Re-posts itself to the main thread and returns at once, so the indicator updates
            // after the caller moves on.
            if (!NSThread.IsMain)
            {
                this.BeginInvokeOnMainThread(() =>
                {
                    this.setSubmit(state);
                });
                return;
            }
            this.prgDo.Hidden = !state;
            if (state)
            {
                this.prgDo.StartAnimation(null);
            }
            else
            {
                this.prgDo.StopAnimation(null);
            }
        }

		void feedback(string[] logFiles)
        {
			// Called on the background thread, so setSubmit dispatches to the main thread.
			setSubmit(true);

            try
            {
                string random_id = SeldeVia.Common.Unique_ID;
                // The unique id stands in for the account id when there is no signed-in user.
                string accountId = AirSocket.Shares.User?.AccountId ?? random_id;


                Newtonsoft.Json.Linq.JObject jObj = new Newtonsoft.Json.Linq.JObject();
                jObj.Add("account_id", accountId);
                jObj.Add("os_type", "mac");
                jObj.Add("app_version", SeldeVia.Common.GetSoftVersion());
                jObj.Add("channel", SeldeVia.Common.GetChannelID());
                jObj.Add("unique_id", random_id);
                jObj.Add("device_type", AirHelper.Device_Type);
                jObj.Add("is_upload_log", Convert.ToInt32(1));
                jObj.Add("ui_lang", AirConfig.Shares.CurrentUILanguage);
                jObj.Add("email", AirSocket.Shares.User?.Account ?? "AirPlay@support.example");
                jObj.Add("content", "AirPlay Feedback");
                jObj.Add("feedback_type", "0");
                jObj.Add("lang", NSLocale.CurrentLocale.LocaleIdentifier.ToLower());
                jObj.Add("device_name", SeldeVia.Common.GetComputerName());
                // The JSON is serialized without indentation and encrypted before posting.
                byte[] postData = AirHelper.GetEncryptArrayForParamQ(jObj.ToString(Newtonsoft.Json.Formatting.None), AirCommon.Get_New_Key);
                ExecuteResult result = WebHelper.Shares.PostData(AirSetting.UrlPCFeedback, postData, 20, 1, true);
                if (result.NoError)
                {
                    SeldeVia.JsonObject json = result.JsonObject ?? SeldeVia.JsonParser.ParseString(result.ToString());
                    // Logs are uploaded only when the response code is 1 and "data" holds a
                    // nonzero "feedbackid". In any other case nothing is uploaded.
                    if (json != null && json.GetInt("code") == 1)
                    {
                        SeldeVia.JsonObject data = json.GetObject("data");
                        if (data != null)
                        {
                            int feedbackId = data.GetInt("feedbackid");
                            if (feedbackId != 0)
                            {
                                foreach(var logInfo in logFiles)
                                {
                                    this.uploadLogFile(feedbackId, logInfo);
                                }
                            }
                        }
                    }
                }
            }
            catch(Exception ex)
            {
                Log.Warning(ex, "AirPlayFeedbackController.feedback");
            }
            finally
            {
                // The finally block stops the progress indicator and closes the window whether the
                // post succeeded, failed or threw.
                this.setSubmit(false);
                closeWindow();
            }
        }

		void closeWindow ()
        {
            if (!NSThread.IsMain)
            {
                // Calls from other threads are queued, so _isClosed becomes true only when the
                // main thread runs this.
                this.BeginInvokeOnMainThread(closeWindow);
                return;
            }
            _isClosed = true;
            // Has AppKit release the window when it closes.
            this.Window.ReleasedWhenClosed = true;
            this.Window.Close();
		}

		void ReleaseDesignerOutlets ()
		{
			// The null checks make repeated calls harmless; each outlet is disposed once and then
			// cleared.
			if (btnSubmit != null) {
				btnSubmit.Dispose ();
				btnSubmit = null;
			}

			if (imgIcon != null) {
				imgIcon.Dispose ();
				imgIcon = null;
			}

			if (lblMessage != null) {
				lblMessage.Dispose ();
				lblMessage = null;
			}

			if (lblTitle != null) {
				lblTitle.Dispose ();
				lblTitle = null;
			}

			if (prgDo != null) {
				prgDo.Dispose ();
				prgDo = null;
			}
		}
	}
}
