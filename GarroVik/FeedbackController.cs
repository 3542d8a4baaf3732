/*
 * Runs the feedback window, whose form lives in a web page hosted in a WebView. The page talks to
 * the controller through handler events, and the controller replies by calling the page's PC_API
 * script function. Picked images are queued as cloud uploads with the shared TransferManager, and
 * their progress is mirrored into the page through the TaskUpdate event. Submitting happens on a
 * worker thread: it posts the form, links completed image uploads to the returned feedback id, and
 * can queue log files. The _isCloseWindow flag, set when the window closes, stops all later page
 * calls and task updates.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Foundation;
using AppKit;
using WebKit;
using Newtonsoft.Json.Linq;
using CoreGraphics;
using SeldeVia;

namespace GarroVik
{
    /// <summary>
    /// The Register attribute exposes this class to the Objective-C runtime under this name, so the
    /// nib and the initWithCoder: constructor can create it.
    /// </summary>
    [Register("FeedbackController")]
    public class FeedbackController : NSWindowController
    {
        /// <summary>
        /// Socket whose CallBack event is watched for device changes; it also supplies the
        /// signed-in user's account for the request and the page's initial email. It stays null
        /// when the window is built from a nib.
        /// </summary>
        private AirSocket _socket;

        /// <summary>
        /// Device id given to every task this window creates; FindTask lookups in
        /// feedbackFileAction use the same id.
        /// </summary>
        private const string _cntDeviceId = "@Feedback_Tran_log";
        /// <summary>
        /// Prefix of log upload identifiers; taskUpdate matches it to pick the failure key.
        /// </summary>
        private const string _cntLogFileKey = "LogFile_";
        /// <summary>
        /// Prefix of image upload identifiers; taskUpdate checks it before the log prefix.
        /// </summary>
        private const string _cntImageFileKey = "LogImage_";

        /// <summary>
        /// Set only by the WillClose handler in initControls, and never cleared, so a closed
        /// controller stays inert.
        /// </summary>
        private bool _isCloseWindow;

        [Outlet]
        private WebView webFeedback { get; set; }

        /// <summary>
        /// Disposes the web view and drops the outlet reference, so later code must not touch
        /// webFeedback.
        /// </summary>
        void ReleaseDesignerOutlets()
        {
            if (webFeedback != null)
            {
                webFeedback.Dispose();
                this.webFeedback = null;
            }
        }

        /// <summary>
        /// True while submitFeedbackThread is running; the finally block resets it even when the
        /// request throws.
        /// </summary>
        public bool IsSubmit { get; set; }

        /// <summary>
        /// Holds only image uploads, because uploadImageFile is the only place that adds to it. Log
        /// uploads are queued without being tracked here. The WillClose handler sets it to null
        /// after deleting its tasks.
        /// </summary>
        private List<TaskInfo> _lstUploadfile = new List<TaskInfo>();

        /// <summary>
        /// Height of the title bar. It defaults to 22 until AwakeFromNib measures the real value,
        /// and triggerWebviewResize adds it to the page's requested height.
        /// </summary>
        private nfloat _titleHeight = 22;

        #region Override Method
        // Called when created from unmanaged code
		public FeedbackController(IntPtr handle) : base(handle)
        {
            Initialize();
        }

        [Export("initWithCoder:")]
		public FeedbackController(NSCoder coder) : base(coder)
        {
            Initialize();
        }

        /// <summary>
        /// base("Feedback") loads the window from the nib of that name.
        /// </summary>
        public FeedbackController(AirSocket socket) : base("Feedback")
        {
            _socket = socket;
            if (_socket != null)
            {
                // Removing the handler before adding it keeps a single subscription even if the
                // same socket is wired twice.
                _socket.CallBack -= airSocket_CallBack;
                _socket.CallBack += airSocket_CallBack;
            }
            Initialize();
        }

        // Shared initialization code
        void Initialize()
        {
        }

        /// <summary>
        /// Hides the base Window with a typed view that casts it to the nib's Feedback window
        /// class.
        /// </summary>
        public new Feedback Window
        {
            get { return (Feedback)base.Window; }
        }

        public override void WindowDidLoad()
        {
            base.WindowDidLoad();
            // Centers the window once it is loaded; AwakeFromNib already set up its controls.
            this.ToCenter();
        }

        public override void AwakeFromNib()
        {
            base.AwakeFromNib();

            var frameContentView = Window.ContentView.Frame;
            var frameWindow = this.Window.Frame;

            // Title bar height is the window frame minus the content frame. For example, a 600
            // point window with 578 points of content gives 22.
            _titleHeight = frameWindow.Height - frameContentView.Height;

            using (var pool = new NSAutoreleasePool())
            {
                // The order matters. initControls adds and sizes the web view and starts loading
                // the page. Titles come next, and initControlActions adds the second WillClose
                // handler.
                this.initControls();
                this.initControlTitles();
                this.initControlActions();
            }
        }
        #endregion

        /// <summary>
        /// Shows a single-file picker for jpg, bmp, png or gif images as a sheet on this window.
        /// </summary>
        private void getUploadPic()
        {
           var nsp = new NSOpenPanel
            {
                AllowsMultipleSelection = false,
                AllowsOtherFileTypes = false,

                CanChooseDirectories = false,
                CanCreateDirectories = false,
                CanChooseFiles = true,
                ReleasedWhenClosed = true,
                AnimationBehavior = NSWindowAnimationBehavior.AlertPanel,
                AllowedFileTypes = new string[] { "jpg", "bmp", "png", "gif" },
            };

            nsp.BeginSheet(this.Window, (code) => {

                var strimgFile = string.Empty; ;
                // A response code of 1 is the panel's OK result; any other code (cancel) skips the
                // upload.
                if (code == 1)
                {
                    strimgFile = nsp.Url.Path;

                    // A file whose path is already in the upload list is not queued again. The
                    // page gets a fail tip with code -2 instead.
                    var isHas = _lstUploadfile.Any(a => a.FilePath.Compare(strimgFile));
                    if (!isHas)
                    {
                        TD.Shares.Collect(null, AirModelKey.Feedback, AirModelKey.FeedbackComfirmUploadPic, string.Empty);
                        uploadImageFile(strimgFile);
                    }
                    else
                    {
                        showFailTip(-2);
                    }
                }
                // Runs after every sheet result, including cancel.
                AirSocket.Shares.OnCallBack(AirMsgType.ShowAlert);
            });
        }

        /// <summary>
        /// 上传图片日志文件
        /// </summary>
        /// <param name="imageFile"></param>
        private void uploadImageFile(string imageFile)
        {
            // Builds a cloud upload task for the picked image. FeedbackId stays 0 because no
            // feedback exists yet. submitFeedbackThread later binds the finished upload to the
            // feedback through its CloudKey.
            var task = new TaskInfo();

            var fi = new FileInfo(imageFile);

            task.TransferFrom = AirTransferFrom.LogFile;
            task.FilePath = imageFile;
            task.FileName = Path.GetFileName(imageFile);
            task.FileSize = fi.Length;
            task.IsCloud = true;
            task.FeedbackId = 0;
            task.SizeLimit = false;
            // Identifier is the image prefix plus a 32-digit hyphen-free GUID, so it is unique per
            // pick and taskUpdate can recognise it.
            task.Identify = _cntImageFileKey + Guid.NewGuid().ToString("N");
            task.Device = new AirDevice(_cntDeviceId);

            // The task goes to the transfer manager, then into the local list, then into the page
            // as a new item. The page item then exists before any progress update refers to its
            // id.
            TransferManager.ShareInstance.Add(task);

            _lstUploadfile.Add(task);

            this.refreshWebViewContent(task, true);
        }

        /// <summary>
        /// Queues one log file for upload under an existing feedback id. A missing source file is
        /// silently skipped, and any exception is logged and swallowed so one log cannot stop the
        /// others.
        /// </summary>
        private void uploadLogFile(int feedbackId,string logFile)
        {
            try
            {
                var srcFile = logFile;
                if (File.Exists(srcFile))
                {
                    // The log is copied to a temporary file with a random name before upload. The
                    // task's FileName keeps the source file's name and its FileSize is the
                    // source's length.
                    var fn = Path.Combine(Folder.TempFolder, Guid.NewGuid().ToString("N") + ".log");
                    var fi = new FileInfo(srcFile);

                    var task = new TaskInfo();
                    File.Copy(srcFile, fn);

                    if (File.Exists(fn))
                    {
                        task.TransferFrom = AirTransferFrom.LogFile;
                        task.FilePath = fn;
                        task.FileName = Path.GetFileName(srcFile);
                        task.FileSize = fi.Length;
                        task.IsCloud = true;
                        task.FeedbackId = feedbackId;
                        task.SizeLimit = false;
                        task.Identify = _cntLogFileKey + Guid.NewGuid().ToString("N");
                        task.Device = new AirDevice(_cntDeviceId);

                        TransferManager.ShareInstance.Add(task);
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "FeedbackController.uploadLogFile");
            }
        }

        #region webview callWebScript
        /// <summary>
        /// Adds the Feedback_ prefix, so showFailTip reaches the page function
        /// Feedback_showFailTip.
        /// </summary>
        private void webFeedbackCallWebScript(string method, string json, bool clearAll)
        {
            this.webViewCallWebScript("Feedback_" + method, json, clearAll);
        }

        /// <summary>
        /// Single gateway for page calls, apart from showSuccessPage. It does nothing once the
        /// window is closing. Off the main thread, it re-posts itself to the main thread, where the
        /// closing flag is checked again.
        /// </summary>
        private void webViewCallWebScript(string method, string json, bool clearAll)
        {
            if (_isCloseWindow)
            {
                return;
            }
            if (!NSThread.IsMain)
            {
                this.BeginInvokeOnMainThread(() =>
                {
                    this.webViewCallWebScript(method, json, clearAll);
                });
                return;
            }

            // With clearAll set, the page's clear function runs before the named method.
            if (clearAll)
            {
                ((TBWebView)webFeedback).CallWebScriptMethod("PC_API", new NSObject[] { new NSString("Feedback_clearAll") });
            }

            // The method is sent only when both the method name and the JSON are non-empty. A call
            // with empty values can therefore be used just to clear.
            if (!string.IsNullOrEmpty(method) && !string.IsNullOrEmpty(json))
            {
                ((TBWebView)webFeedback).CallWebScriptMethod("PC_API", new NSObject[] { new NSString(method), new NSString(json) });
            }
        }

        /// <summary>
        /// Marshals to the main thread like webViewCallWebScript. It empties the image list, since
        /// those uploads now belong to a submitted feedback, then switches the page to its success
        /// view.
        /// </summary>
        private void showSuccessPage()
        {
            if (_isCloseWindow)
            {
                return;
            }
            if (!NSThread.IsMain)
            {
                this.BeginInvokeOnMainThread(showSuccessPage);
                return;
            }

            _lstUploadfile.Clear();

            ((TBWebView)webFeedback).CallWebScriptMethod("PC_API", new NSObject[] { new NSString("Feedback_showSuccessPage") });
        }

        /// <summary>
        /// Sends the page a compact JSON object holding only the code. For example, code -2 becomes
        /// {"code":-2}.
        /// </summary>
        private void showFailTip(int code)
        {
            var obj= new JObject();
            obj.Add("code", code);

            webFeedbackCallWebScript("showFailTip", obj.ToString(Newtonsoft.Json.Formatting.None), false);
        }
        #endregion

        #region private method
        /// <summary>
        /// Wraps one task as a single-item "list" array with the caller's "time" and "order"
        /// values. If building the item throws, the error is logged and the JSON built so far is
        /// returned, which can be just "{}".
        /// </summary>
        private string getFileTransfers(TaskInfo task, string date, int order)
        {
            var json = new JObject();
            try
            {
                var list = new JArray();
                {

                    var jsonList = new JObject();
                    jsonList.Add("id", task.Identify);
                    jsonList.Add("type", (int)task.Type);

                    jsonList.Add("name", task.FileName);
                    jsonList.Add("size", FileHelper.FormatFileSize(task.FileSize));
                    jsonList.Add("date", DateTimeHelper.ToUnixMilliseconds(task.CreateTime));
                    jsonList.Add("state", task.GetState().ToString());
                    // Downloads report from "3" when from the cloud, else "2", and to "1"; uploads
                    // are the reverse. A cloud upload made here gives from "1" and to "3".
                    jsonList.Add("from", task.IsDownload ? (task.IsCloud ? "3" : "2") : "1");
                    jsonList.Add("to", task.IsDownload ? "1" : (task.IsCloud ? "3" : "2"));
                    jsonList.Add("saveDay", DateTimeHelper.GetDayWithToDay(task.ExpireTime));

                    list.Add(jsonList);
                }
                json.Add("list", list);
                json.Add("time", date);
                json.Add("order", order);
            }
            catch (Exception ex)
            {
                Log.Warning(ex.ToString(), "getFileTransfers");
            }
            return json.ToString();
        }

        /// <summary>
        /// New tasks are added to the page as items. For existing tasks, the page gets their state,
        /// and running tasks also get their speed and progress.
        /// </summary>
        private void refreshWebViewContent(TaskInfo task, bool isNew)
        {
            string json;
            if (isNew)
            {
                // A new item always uses time "0" and order 1.
                json = getFileTransfers(task, "0", 1);

                webFeedbackCallWebScript("addFileItems", json, false);
            }
            else
            {
                JObject jsonFile = null;
                // A running task is shown as state "1". Non-text tasks also send their speed and
                // progress value.
                if (task.Status == TaskStatusEnum.Start)
                {
                    jsonFile = new JObject();
                    jsonFile.Add("id", task.Identify);
                    jsonFile.Add("state", "1");

                    webFeedbackCallWebScript("setFileState", jsonFile.ToString(),false);

                    if (task.Type != TaskTypeEnum.Text)
                    {
                        jsonFile = new JObject();
                        jsonFile.Add("id", task.Identify);
                        jsonFile.Add("speed", task.Speed);

                        webFeedbackCallWebScript("updateFileSpeed", jsonFile.ToString(), false);

                        jsonFile = new JObject();
                        jsonFile.Add("id", task.Identify);
                        jsonFile.Add("progress", task.ProgressValue);

                        webFeedbackCallWebScript("updateFileProgress", jsonFile.ToString(), false);
                    }
                }
                else
                {
                    // Other statuses send the task's own GetState string.
                    jsonFile = new JObject();
                    jsonFile.Add("id", task.Identify);
                    jsonFile.Add("state", task.GetState().ToString());

                    webFeedbackCallWebScript("setFileState", jsonFile.ToString(),false);
                }

                // A deleted task is also removed from the list and from the page after its state
                // is sent.
                if(task.Status== TaskStatusEnum.Deleted)
                {
                    this.deletetUploadImage(task.Identify);
                }
            }
            
        }

        /// <summary>
        /// 删除上传图片日志
        /// </summary>
        /// <param name="identify"></param>
        private void deletetUploadImage(string identify)
        {
            try
            {
                _lstUploadfile.RemoveAll(a => a.Identify.Compare(identify));

                var objd = new JObject();
                objd.Add("id", identify);
                objd.Add("operation", 1);

                webFeedbackCallWebScript("fileOperate", objd.ToString(), false);
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "deletetUploadImage");
            }
        }
        #endregion

        /// <summary>
        /// TaskUpdate handler from the shared TransferManager; it receives updates for every task,
        /// not only this window's. It stays subscribed after close and returns early once the flag
        /// is set.
        /// </summary>
        private void taskUpdate(TaskInfo sender, EventArgs e)
        {
            if(_isCloseWindow)
            {
                return;
            }

            Log.Debug("Identify={0},Status={1},ProgressSize={2},ProgressValue={3}", sender.Identify, sender.Status.ToString(), sender.CompletedSize,sender.ProgressValue);

            // A failed task whose identifier has the image or log prefix calls TD.Shares.Collect
            // with the matching failure key. Tasks with neither prefix skip that call but still
            // refresh the page.
            if(sender.Status == TaskStatusEnum.Failed)
            {
                var key = AirModelKey.None;
                if(sender.Identify.StartsWith(_cntImageFileKey))
                {
                    key = AirModelKey.FeedbackUploadPicFail;
                }
                else if(sender.Identify.StartsWith(_cntLogFileKey))
                {
                    key = AirModelKey.FeedbackUploadLogFail;
                }
                if(key!= AirModelKey.None)
                {
                    TD.Shares.Collect(null, AirModelKey.Feedback, key, string.Empty);
                }
            }

            this.refreshWebViewContent(sender, false);
        }

        #region Init Controls And Actions
        /// <summary>
        /// Loads the bundled Feedback.html and wires the four page events. Each handler is removed
        /// before it is added, so calling this again leaves one subscription each. Failures are
        /// logged.
        /// </summary>
        private void initWebView()
        {
            try
            {

                var htmlPath = ResourcesHelper.GetHtmlResource("Feedback.html");

                ((TBWebView)webFeedback).LoadRequest(htmlPath);

                ((TBWebView)webFeedback).TriggerPageLoadedEventHandler -= triggerPageLoaded;
                ((TBWebView)webFeedback).TriggerPageLoadedEventHandler += triggerPageLoaded;

                ((TBWebView)webFeedback).TriggerActiveHandler -= triggerActiveHandler;
                ((TBWebView)webFeedback).TriggerActiveHandler += triggerActiveHandler;

                ((TBWebView)webFeedback).TriggerNavigatingEventHandler -= triggerNavigatingEventHandler;
                ((TBWebView)webFeedback).TriggerNavigatingEventHandler += triggerNavigatingEventHandler;

                ((TBWebView)webFeedback).FireFeedbackHandler -= fireFeedbackHandler;
                ((TBWebView)webFeedback).FireFeedbackHandler += fireFeedbackHandler;
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "Feedback.initWebView");
            }
        }

        #region FireFeedbackHandler
        /// <summary>
        /// Handles item actions from the page, keyed by an "operation" string. Operation "1"
        /// deletes an image and "8" retries a transfer; other values are ignored.
        /// </summary>
        private void feedbackFileAction(JToken args)
        {
            try
            {
                var jsonString = args as JObject;

                var identity = "";
                var operation = "";

                identity = jsonString.GetValue<string>("id");
                operation = jsonString.GetValue<string>("operation");

                switch (operation)
                {
                    case "1"://delete
                        // An empty id skips the delete entirely.
                        if (!identity.IsEmpty())
                        {
                            TD.Shares.Collect(null, AirModelKey.Feedback, AirModelKey.FeedbackDeletePic, string.Empty);

                            var task = TransferManager.ShareInstance.FindTask(_cntDeviceId, identity);
                            if (task != null)
                            {
                                // When the transfer manager still has the task, it is deleted
                                // there. When it has none, the list entry and page item are
                                // removed directly.
                                TransferManager.ShareInstance.Delete(task);
                            }
                            else
                            {
                                this.deletetUploadImage(identity);
                            }
                        }
                        break;
                    // Retry applies only when the transfer manager still has a task with this id;
                    // otherwise nothing happens.
                    case "8":
                        var taskRetry = TransferManager.ShareInstance.FindTask(_cntDeviceId, identity);
                        if (taskRetry != null)
                        {
                            TD.Shares.Collect(null, AirModelKey.Feedback, AirModelKey.FeedbackRetryTransfer, string.Empty);
                            TransferManager.ShareInstance.ReSet(taskRetry);
                        }
                        break;
                }
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "feedbackFileAction");
            }
        }
        /// <summary>
        /// Runs the submit on a named background thread through ThreadManager, so the blocking HTTP
        /// posts stay off the main thread. Replies to the page reach the main thread through the
        /// marshalling in webViewCallWebScript and showSuccessPage.
        /// </summary>
        private void submitFeedback(JToken args)
        {
            ThreadStart ts = () => { submitFeedbackThread(args); };
            ThreadManager.Shares.Start("submitFeedback", ts, null, System.Threading.ThreadPriority.Normal);
        }

        /// <summary>
        /// code stays 0 unless the server reply is parsed. The finally block shows the success page
        /// only for code 1; every other path, including exceptions before parsing, shows a fail tip
        /// with the current code.
        /// </summary>
        private void submitFeedbackThread(JToken args)
        {
            int code = 0;
            try
            {
                var jsonString = args as JObject;

                var feedbackType = "0";
                var content = "";
                var email = "";
                var uploadLog = "0";//1:true,0:false
                var lang = "";

                IsSubmit = true;

                feedbackType = jsonString.GetValue<string>("feedbackType");
                content = jsonString.GetValue<string>("content");
                email = jsonString.GetValue<string>("email");
                uploadLog = jsonString.GetValue<string>("uploadLog");
                lang = jsonString.GetValue<string>("lang");

                var deviceId = jsonString.GetValue<string>("deviceId");
                var deviceName = Common.GetComputerName();

                var para = new JObject();
                var mac = Common.GetMacAddress();
                // Without a signed-in user, the MAC address is used as the account id; it is also
                // always sent as unique_id.
                para.Add("account_id", _socket.User.IsEmpty ? mac : _socket.User.AccountId);
                para.Add("os_type", "mac");
                para.Add("app_version", Common.GetSoftVersion());
                para.Add("channel", Common.GetChannelID());
                para.Add("unique_id", mac);
                para.Add("device_type", AirHelper.Device_Type);
                // uploadLog is "1" or "0" from the page. Convert.ToInt32 turns "1" into 1, and a
                // missing value (null) into 0.
                para.Add("is_upload_log", Convert.ToInt32(uploadLog));
                para.Add("ui_lang", lang);
                para.Add("email", email);
                para.Add("content", content);
                para.Add("feedback_type", feedbackType);
                para.Add("lang", NSLocale.CurrentLocale.LocaleIdentifier.ToLower());
                para.Add("device_name", deviceName);

                // The compact JSON is encrypted with AirCommon.Get_New_Key before posting; the
                // bind request below passes null as the key.
                var data = AirHelper.GetEncryptArrayForParamQ(para.ToString(Newtonsoft.Json.Formatting.None), AirCommon.Get_New_Key);

                var rrs = WebHelper.Shares.PostData(AirSetting.UrlPCFeedback, data, 20, 1, true);
                if (rrs.NoError)
                {
                    // Uses the JSON already parsed by the response when present, otherwise parses
                    // the response text.
                    var ro = rrs.JsonObject ?? JsonParser.ParseString(rrs.ToString());

                    if (ro != null)
                    {
                        code = ro.GetInt("code");

                        if (code == 1)
                        {
                            var robj = ro.GetObject("data");

                            if (robj != null)
                            {
                                // Later steps run only for a non-zero feedback id.
                                var feedbackId = robj.GetInt("feedbackid");
                                if(feedbackId != 0)
                                {
                                    if(_lstUploadfile.Count > 0)
                                    {
                                        // Only image uploads that have completed are bound. Each
                                        // becomes a key and feedback_id pair, so three finished
                                        // images give a three-element array.
                                        var tl = _lstUploadfile.FindAll(a => a.Status == TaskStatusEnum.Completed);
                                        if(tl.Any())
                                        {
                                            var tlj = new JArray();
                                            foreach (var task in tl)
                                            {
                                                var td = new JObject();
                                                td.Add("key", task.CloudKey);
                                                td.Add("feedback_id", feedbackId);
                                                tlj.Add(td);
                                            }
                                            data = AirHelper.GetEncryptArrayForParamQ(tlj.ToString(Newtonsoft.Json.Formatting.None), null);
                                            rrs = WebHelper.Shares.PostData(AirSetting.UrlFeedbackBind, data, 20, 1, true);
                                            // A failed bind throws into the catch below. Because
                                            // code is already 1 by then, the exception is only
                                            // logged and the finally block still shows the success
                                            // page.
                                            if(rrs.Code != 1)
                                            {
                                                Log.Information("FeedbackControler->submitFeedback.Bind-> Code={0},Message={1}", rrs.ReturnCode, rrs.Message);
                                                throw new Exception(rrs.Message);
                                            }

                                            ro = JsonParser.ParseString(rrs.ToString());
                                            if (ro.GetInt("code") < 1)
                                            {
                                                throw new Exception("code != 1");
                                            }
                                        }

                                    }

                                    //是否上传Log日志文件
                                    if (uploadLog.Compare("1"))
                                    {
                                        TD.Shares.Collect(null, AirModelKey.Feedback, AirModelKey.FeedbackUploadLog, string.Empty);

                                        uploadLogFile(feedbackId, Log.DefaultLogFile);

                                        var lstLogs = Directory.GetFiles(Folder.LogsFolder);
                                        if (lstLogs.Length > 0)
                                        {
                                            foreach (var log in lstLogs)
                                            {
                                                // Directory.GetFiles returns full paths, so this
                                                // ordinal prefix test compares against the full path
                                                // of each file.
                                                if (log.StartsWith(AirStreamClient.DefaultLogFile, StringComparison.Ordinal))
                                                {
                                                    uploadLogFile(feedbackId, log);
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                else
                {
                    Log.Information("FeedbackControler->sendFeedbackHandler-> Code={0},Message={1}", rrs.ReturnCode, rrs.Message);
                }
            }
            catch (Exception ex)
            {
                Log.Warning(ex.ToString(), "sendFeedbackHandler");
            }
            finally
            {
                IsSubmit = false;
                if (code != 1)
                {
                    showFailTip(code);
                }
                else
                {
                    showSuccessPage();
                }
            }
        }

        /// <summary>
        /// Entry point for page messages, dispatched on the "action" string. Empty or unknown
        /// actions are ignored, and exceptions are logged.
        /// </summary>
        private void fireFeedbackHandler(JToken args)
        {
            try
            {
                var jsonString = args as JObject;

                var action = jsonString.GetValue<string>("action");
                if (action.IsEmpty())
                {
                    return;
                }

                switch (action)
                {
                    case "feedbackFileAction":
                        {
                            feedbackFileAction(args);
                        }
                        break;
                    case "sendFeedback":
                        {
                            // TD.Shares.Collect is called before the background submit starts, so
                            // it runs even if the submit later fails.
                            TD.Shares.Collect(null, AirModelKey.Feedback, AirModelKey.FeedbackSubmit, string.Empty);

                            this.submitFeedback(args);
                        }
                        break;
                    case "triggerWebviewResize":
                        {
                            triggerWebviewResize(args);
                        }
                        break;
                    default:
                        break;
                }
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "fireFeedbackHandler");
            }

        }

        /// <summary>
        /// Resizes the window to fit the page's reported content size. Width only grows, never
        /// going below the current frame. A height of 0 is ignored, and the title bar height is
        /// added to the page height.
        /// </summary>
        private void triggerWebviewResize(JToken args)
        {
            nfloat width = 0;
            nfloat height = 0;

            nfloat top = 0;
            nfloat left = 0;

            var jsonData = args as JObject;
            var frame = this.Window.Frame;

            width = jsonData.GetValue<int>("width");
            height = jsonData.GetValue<int>("height");


            if (height == 0)
            {
                return;
            }

            height += _titleHeight;

            if (width < frame.Width)
            {
                width = frame.Width;
            }

            // AppKit frames have a bottom-left origin, so lowering the origin by the growth keeps
            // the top edge fixed. For example, origin 300 with height 500 and a requested 578
            // gives height 600 and a new origin of 200, so the top stays at 800.
            top = frame.Top - (height - frame.Height);
            left = frame.Left;

            Window.SetFrame(new CGRect(new CGPoint(left, top), new CGSize(width, height)), true, true);
        }
        #endregion

        #region TriggerActiveHandler
        /// <summary>
        /// Links the page navigates to are URL-decoded and opened through AirHelper.OpenUrl rather
        /// than inside the web view; empty strings are ignored.
        /// </summary>
        private void triggerNavigatingEventHandler(string args)
        {
            if (!args.IsEmpty())
            {
                var url = WebHelper.Shares.UrlDecode(args);
                AirHelper.OpenUrl(url, true);
            }
        }

        /// <summary>
        /// Handles page operations by code. "11" opens the image picker, "5" clears
        /// AppDelegate.Shares.Feedback, and "13" maps a clicked element to a collect key; others
        /// are ignored.
        /// </summary>
        private void triggerActiveHandler(string operation, JToken args)
        {
            var json = args as JObject;
            try
            {
                switch (operation)
                {
                    case "11":
                        TD.Shares.Collect(null, AirModelKey.Feedback, AirModelKey.FeedbackUploadPic, string.Empty);

                        getUploadPic();
                        break;
                    case "5":
                        TD.Shares.Collect(null, AirModelKey.Feedback, AirModelKey.FeedbackClose, string.Empty);
                        AppDelegate.Shares.Feedback = null;
                        break;
                    case "13":
                        {
                            //设置推荐页点击统计
                            var clickedMethod = json.GetValue<string>("event");
                            // An unmatched event leaves the key at None and the number at 0, so
                            // Collect still runs with None and an empty value.
                            AirModelKey key = AirModelKey.None;
                            int number = 0;

                            switch (clickedMethod)
                            {
                                case "click__recommend_qa_1":
                                    number = 1001;
                                    key = AirModelKey.FeedbackOtherUrl;
                                    break;
                                case "click__recommend_qa_2":
                                    number = 1002;
                                    key = AirModelKey.FeedbackOtherUrl;
                                    break;
                                case "click__recommend_qa_3":
                                    number = 1003;
                                    key = AirModelKey.FeedbackOtherUrl;
                                    break;
                                case "click__recommend_qa_4":
                                    number = 1004;
                                    key = AirModelKey.FeedbackOtherUrl;
                                    break;
                                case "click__recommend_qa_5":
                                    number = 1005;
                                    key = AirModelKey.FeedbackOtherUrl;
                                    break;
                                case "click__recommend_qa_6":
                                    number = 1006;
                                    key = AirModelKey.FeedbackOtherUrl;
                                    break;
                                case "click__success_help"://点击我已解决问题页的帮助中心
                                    key = AirModelKey.FeedbackSuccHelperUrl;
                                    break;
                                case "click__another_question"://继续反馈
                                    key = AirModelKey.FeedbackContinue;
                                    break;
                                case "click__form_help":
                                    key = AirModelKey.FeedbackHelperUrl;
                                    break;
                            }
                            // The numbered recommendation items pass their number as text. For
                            // example, click__recommend_qa_3 sends "1003" with the
                            // FeedbackOtherUrl key.
                            if (number > 0)
                            {
                                TD.Shares.Collect(null, AirModelKey.Feedback, key, number.ToString());
                            }
                            else
                            {
                                TD.Shares.Collect(null, AirModelKey.Feedback, key, string.Empty);
                            }
                        }
                        break;
                    default:
                        break;
                }
            }
            catch (Exception ex)
            {
                Log.Warning(ex.ToString(), "Feedback.triggerActiveHandler");
            }

        }
        #endregion

        #region TriggerPageLoaded
        /// <summary>
        /// Sends the page its starting environment once the Feedback module reports a load that is
        /// not its init phase. The email falls back to an empty string without a signed-in account,
        /// and the height is the web view's current height.
        /// </summary>
        private void triggerPageLoaded(PageLoadedEventArgs args)
        {
            try
            {
                if (args.Module.Compare("Feedback") && !args.IsInit)
                {
                    var json = new JObject
                    {
                        { "lang", AirConfig.Shares.LanguageOfUrl },
                        { "deviceCount", 0 },
                        { "email", _socket.User?.Account ?? "" },
                        { "height", (float)this.webFeedback.Frame.Height },
                        { "appType", 3 }
                    };

                    // Uses the unprefixed gateway because Common_initEnv is not a Feedback_
                    // function.
                    webViewCallWebScript("Common_initEnv", json.ToString(), false);
                }
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "Feedback.TriggerPageLoaded");
            }
        }
        #endregion TriggerPageLoaded

        #endregion
        /// <summary>
        /// Unsubscribes from the socket on close so a closed controller gets no more device
        /// callbacks. The separate WillClose handler in initControls does the rest of the cleanup.
        /// </summary>
        private void initControlActions()
        {
            this.Window.WillClose += (sender, e) =>
            {
                if (_socket != null)
                {
                    _socket.CallBack -= this.airSocket_CallBack;
                }
            };
        }

        private void initControlImages()
        {
        }

        private void initControlTitles()
        {
            using (var pool = new NSAutoreleasePool())
            {
                this.Window.Title = ResourcesHelper.GetString("MainMenu_Feedback");
            }
        }

        /// <summary>
        /// Read-only view of the closing flag for code outside this class.
        /// </summary>
        public bool IsCloseWindow
        {
            get { return _isCloseWindow; }
        }

        /// <summary>
        /// Adds the web view filling the content area, then starts loading the page. The WillClose
        /// handler deletes any image uploads still tracked and notifies AppDelegate. Subscribing to
        /// TaskUpdate comes last, so updates can only refresh a web view that already exists.
        /// </summary>
        private void initControls()
        {
            using (var pool = new NSAutoreleasePool())
            {
                Window.TitlebarAppearsTransparent = true;

                this.Window.StandWindowButtonHide(NSWindowButton.MiniaturizeButton);
                this.Window.StandWindowButtonHide(NSWindowButton.ZoomButton);

                this.Window.MovableByWindowBackground = true;

                this.Window.ContentView.AddSubview(this.webFeedback);

                var bounds = this.Window.ContentView.Frame;
                this.webFeedback.Frame = new CGRect(CGPoint.Empty, bounds.Size);

                initWebView();

                this.Window.WillClose += (sender, e) =>
                {
                    // Set first so that page calls and task updates caused by the deletions below
                    // return early.
                    _isCloseWindow = true;

                    try
                    {
                        if (_lstUploadfile != null && _lstUploadfile.Count > 0)
                        {
                            foreach (var task in _lstUploadfile)
                            {
                                TransferManager.ShareInstance.Delete(task);
                            }
                            _lstUploadfile = null;
                        }
                    }
                    catch (Exception ex)
                    {
                        Log.Warning(ex, "Feedback.initControls");
                    }

                    AppDelegate.Shares.CloseFeedback();
                };
            }

            TransferManager.ShareInstance.TaskUpdate -= this.taskUpdate;
            TransferManager.ShareInstance.TaskUpdate += this.taskUpdate;
        }

        private JArray getDeviceList()
        {
            var deviceList = new JArray();

            return deviceList;
        }

        /// <summary>
        /// Socket events may arrive off the main thread, so the handler re-posts itself to the main
        /// thread before touching the page. Only DeviceChanged is handled.
        /// </summary>
        private void airSocket_CallBack(object sender, AirEventArgs e)
        {
            if (!NSThread.IsMain)
            {
                this.BeginInvokeOnMainThread(() => { airSocket_CallBack(sender, e); });
                return;
            }

            switch (e.Type)
            {
                case AirMsgType.DeviceChanged:
                    {
                        var json = new JObject();
                        json.Add("deviceList", this.getDeviceList());

                        webFeedbackCallWebScript("deviceChanged", json.ToString(Newtonsoft.Json.Formatting.None), false);
                    }
                    break;
            }
        }
    }
}
