/*
 * Runs one file or text transfer task for a device on a background worker, choosing between a
 * direct TCP file push, a folder push, a text message push, and HTTP or block uploads and
 * downloads through cloud storage. Start picks the path from the task's device, type, cloud and
 * directory flags. The socket paths frame each JSON header with a four-byte big-endian length and
 * read back a four-byte reply code. The cloud paths first fetch an encrypted upload authorization,
 * then hand the transfer to an NSUrlConnection or a BlkputClient. Progress and status are written
 * onto the shared TaskInfo and announced through TaskUpdate, or for text through AirSocket
 * callbacks, and Cancel or Stop tear down whichever connection or block client is active.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.IO;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Xml;
using GarroVik;
using SeldeVia;
using AssemblyCSharp;
using Foundation;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Serilog;

namespace GarroVik {
    /// <summary>
    /// Handler shape for TaskUpdate: it receives the TaskInfo being reported, and when raised by
    /// this class the second argument is always EventArgs.Empty.
    /// </summary>
    public delegate void TaskActionDelegate( TaskInfo task, EventArgs e );

    /// <summary>
    /// Task action.
    /// </summary>
    public class TaskAction {
        /// <summary>
        /// The update event.
        /// </summary>
        public event TaskActionDelegate TaskUpdate;

        /// <summary>
        /// The task.
        /// </summary>
        TaskInfo _task;

        /// <summary>
        /// The controller.
        /// </summary>
        NSObject _controller;

        /// <summary>
        /// The conn.
        /// </summary>
        NSUrlConnection _conn;

        /// <summary>
        /// The start date.
        /// </summary>
        DateTime _startDate;

        /// <summary>
        /// The speed last date.
        /// </summary>
        double _speedLastDate = 0;

        /// <summary>
        /// Gets the task.
        /// </summary>
        /// <value>The task.</value>
        public TaskInfo Task {
            get {
                return _task;
            }
        }

        /// <summary>
        /// Gathers the data.
        /// </summary>
        public bool GatherData = true;

        /// <summary>
        /// The socket.
        /// </summary>
        public AirSocket Socket;

        /// <summary>
        /// Initializes a new instance of the <see cref="TaskAction"/> class.
        /// </summary>
        /// <param name="task">Task.</param>
        public TaskAction (TaskInfo task) {
            // The NSObject is used only as the target of BeginInvokeOnMainThread when an
            // NSUrlConnection is started.
            _controller = new NSObject ();
            // Base time for speed calculations; the upload, socket and folder paths overwrite it
            // just before bytes start moving.
            _startDate = DateTime.Now;
            // Links the task back to this action. A one-argument call picks this constructor,
            // because C# prefers the overload that needs no default argument.
            task.TaskAction = this;
            _task = task;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="GarroVik.TaskAction"/> class.
        /// </summary>
        /// <param name="task">Task.</param>
        /// <param name="taskUpdate">Task update.</param>
        public TaskAction (TaskInfo task, TaskActionDelegate taskUpdate = null) {
            // Unlike the one-argument constructor, this overload leaves task.TaskAction unset and
            // can subscribe one handler up front; a null handler leaves TaskUpdate without
            // subscribers until someone adds one.
            _controller = new NSObject ();
            _startDate = DateTime.Now;
            _task = task;
            if (taskUpdate != null)
                TaskUpdate = taskUpdate;
        }

        /// <summary>
        /// Start this instance.
        /// </summary>
        public void Start () {
            // The whole dispatch runs on a BackgroundWorker thread, so the blocking socket calls
            // and HTTP authorization requests below never run on the caller's thread.
            BackgroundWorker bw = new BackgroundWorker ();
            bw.DoWork += delegate (object sender, DoWorkEventArgs e) {
                try {
                    // Connecting is set first; the direct-file path later checks that the status
                    // is still Connecting to decide whether to send after the connect wait.
                    SetTaskStatus (TaskStatusEnum.Connecting);

                    // A task without a device fails at once; the log call uses ?. because Device
                    // is null on this branch.
                    if (_task.Device == null) {
                        Log.Information ("*******NoDevice {0}, {1} {2}", _task.FilePath, _task.Device?.Name, _task.FileName);
                        SetTaskStatus (TaskStatusEnum.Failed);
                        return;
                    }

                    // The order of checks matters: text tasks, then cloud tasks, then folders,
                    // then plain files, so a task that is both cloud and directory takes the cloud
                    // path.
                    if (_task.Type == TaskTypeEnum.Text) {
                        Log.Information ("*******ssssssssssssssss just send the task to devId[{0}] taskName[{1}]", _task.Device.Name, _task.FileName);
                        sendTextTask ();

                        return;
                    }

                    // Cloud tasks never use the device's LAN address; RemoteSupport handles the
                    // remote-support source and UploadTransfer every other source, for uploads and
                    // downloads alike.
                    if (_task.IsCloud) {
                        Log.Information ("*******zzzzzzzzzzzzzzzz the task to sendDeviceId[{0}] taskName[{1}], TransferFrom[{2}]", _task.Device.Name, _task.FileName, _task.TransferFrom);
                        if (_task.TransferFrom == AirTransferFrom.RemoteSupport)
                            RemoteSupport ();
                        else
                            UploadTransfer ();

                        return;
                    }

                    // SendDirectory opens its own connection to the device's file port and reports
                    // its own failures.
                    if (_task.IsDirectory) {
                        Log.Information ("*******cccccccccccccc the task to sendDeviceId[{0}] taskName[{1}], TransferFrom[{2}]", _task.Device.Name, _task.FileName, _task.TransferFrom);
                        SendDirectory(_task.Device);

                        return;
                    }

                    // Without a LAN address or port a direct push is impossible, so the task ends
                    // as SocketFailed rather than Failed.
                    if (_task.Device.NetOption.IsEmpty) {
                        Log.Information ("*******eeeeeeeeeeeeeeee the task to sendDeviceId[{0}] taskName[{1}], TransferFrom[{2}]", _task.Device.Name, _task.FileName, _task.TransferFrom);
                        SetTaskStatus(TaskStatusEnum.SocketFailed);
                        return;
                    }

                    Log.Information ("*******mmmmmmmmmmmmmmmmmmmmmmmmmm the task taskName[{0}] to sendDeviceId[{1}], TransferFrom[{2}]", _task.FileName, _task.Device.Name, _task.TransferFrom);
                    // ConnectSocket returns a socket object whether or not it connected, after
                    // waiting at most five seconds; Connected is what tells the two cases apart.
                    Socket socket = ConnectSocket (_task.Device.NetOption.IPAddress, _task.Device.NetOption.FilePort);

                    // If the status moved away from Connecting during the connect wait (for
                    // example Cancel set from another thread), the socket is just closed. A task
                    // flagged IsCancelled still goes through SendSocket, whose header then carries
                    // action 5 and which returns right after the header is accepted.
                    if (_task.Status == TaskStatusEnum.Connecting || _task.IsCancelled) {
                        if (socket != null && socket.Connected) {
                            Log.Information ("****** will send task after socket connected.");
                            // Restart the speed clock so time spent connecting does not lower the
                            // reported speed.
                            _startDate = DateTime.Now;

                            // The file path is passed as the entry name; for TaskType.File,
                            // SendSocket opens that path directly.
                            SendSocket (socket, _task.FilePath, TaskType.File);

                            socket.Close ();
                        } else {
                            // A failed connect triggers a device-info request through
                            // AirSocket.Shares before the task is marked SocketFailed.
                            if (_task.Device != null)
                                AirSocket.Shares.SendDevInfoRequest (_task.Device);
                            Log.Information ("*******nnnnnnnnnnnnnnnnnnnnnnn not connect the task taskName[{0}] to sendDeviceId[{1}] ip[{2}]", _task.Device.Name, _task.FileName, _task.Device.NetOption.IPAddress);
                            SetTaskStatus (TaskStatusEnum.SocketFailed);
                        }
                    } else if (socket != null && socket.Connected) {
                        socket.Close ();
                    }

                } catch (Exception ex) {
                    // Any exception from the dispatch is only logged; the task keeps whatever
                    // status was last set, which can still be Connecting.
                    Log.Warning (ex, "TaskAction.Start Error", new object[] { });
                }
            };
            // Returns at once; completion is reported only through TaskUpdate and the task's
            // Status.
            bw.RunWorkerAsync ();
        }

        /// <summary>
        /// Cancel this instance.
        /// </summary>
        public void Cancel () {
            // Cancel is recorded before the active connection or block client is torn down, so the
            // socket send loop, which polls Status before each chunk, stops on its next pass.
            SetTaskStatus (TaskStatusEnum.Cancel);
            ClearTransferCtrl ();
        }

        /// <summary>
        /// Sends a text message to the device over its file port. The task is marked Completed and
        /// reported through OnTextCallBack before any network work, then a length-prefixed JSON
        /// header carrying the text is sent and a four-byte reply code read. If no Success reply
        /// arrives, the finally block either reports a Nearby task as Failed through a second
        /// OnTextCallBack or resends the text in the background through Socket.SendText. Socket
        /// here is the AirSocket field; the lower-case socket is the TCP connection.
        /// </summary>
        void sendTextTask () {
            AirConfig.Shares.AddFileNotifyFilter (_task.Device.DeviceID, _task.Body);
            _task.Status = TaskStatusEnum.Completed;
            Socket.OnTextCallBack (_task);

            bool bGetDstDevRes = false;
            Socket socket = null;

            try {
                // ConnectSocket never returns null, so Connected alone decides whether anything is
                // sent.
                socket = ConnectSocket (_task.Device.NetOption.IPAddress, _task.Device.NetOption.FilePort);
                if (socket.Connected) {
                        string accountid = "";
                        string deviceid = "";
                        string email = "";
                        string nick_name = "";
                        accountid = Socket.User.AccountId;
                        deviceid = Socket.DeviceID;
                        email = Socket.User.Account;
                        nick_name = Socket.User.NickName; 
                        // Describes the sender, including this device's IP address and its local
                        // file server port.
                        JObject from = new JObject () { 
                            {"account_id", accountid},
                            {"email", email},
                            {"nick_name", nick_name},
                            {"computer_name", Common.GetComputerName()},
                            {"product_type", "MobileClient-iPhone"},
                            {"ip", Common.GetIPAddress()},
                            {"port", AirFileServer.FILE_SERVER_PORT.ToInt32()}
                        };

                        // body_option is serialized with ToString and embedded as a string value,
                        // so the receiver gets JSON text inside the outer JSON rather than a
                        // nested object.
                        JObject bodyOption = new JObject () { 
                            {"deviceinfo", Common.GetComputerName()},
                            {"content", _task.Body},
                            {"token_status", 0}
                        };

                        JObject info = new JObject (){ 
                            { "account_id", accountid },
                            { "dev_id", deviceid },
                            { "dev_type", 3 },
                            { "cmd_id", 4 },
                            { "transfer_from", (int)_task.TransferFrom},
                            { "info_identify", _task.Identify.ToLong()},
                            { "version", Common.GetVersionNumber() },
                            { "from", from },
                            { "body_option", bodyOption.ToString ()}
                        };
                        // info_identify carries the task's Identify converted with ToLong, and
                        // version the app version number.
                        string strInfo = info.ToString ();

                        byte[] byteData = Encoding.UTF8.GetBytes (strInfo);

                        // Frame: a four-byte length followed by the UTF-8 bytes. BitConverter
                        // yields host byte order and the reverse makes it big-endian on
                        // little-endian hosts; for 300 bytes the prefix is 00 00 01 2C.
                        int nLength = byteData.Length;
                        byte[] length = BitConverter.GetBytes (nLength);
                        Array.Reverse (length);

                        socket.Send (length, 0, length.Length, SocketFlags.None);
                        Log.Information ("***** send info length->[{0}]", nLength);

                        socket.Send (byteData, 0, byteData.Length, SocketFlags.None);
                        Log.Information ("***** send text file info->[{0}]", strInfo);

                        // The reply is a single big-endian Int32, reversed back to host order
                        // before being mapped to TaskReplyType; Receive is called once for the
                        // four bytes.
                        byte[] byteSendAck = new byte[4];
                        socket.Receive (byteSendAck, 0, byteSendAck.Length, SocketFlags.None);
                        Array.Reverse (byteSendAck);
                        TaskReplyType nSendAck = (TaskReplyType)BitConverter.ToInt32 (byteSendAck, 0);
                        Log.Information ("***** send text ack status->[{0}] ackLength[{1}]", nSendAck, byteSendAck.Length);

                        // Only an explicit Success reply counts; a failed connect or any exception
                        // leaves bGetDstDevRes false and triggers the fallback in finally.
                        bGetDstDevRes = (nSendAck == TaskReplyType.Success);
                }
            } catch (Exception ex) {
                Log.Warning (ex, "***** sendTextTask error", new object[] { });
            } finally {
                if (socket != null && socket.Connected)
                    socket.Close ();

                // The fallback runs only when AirSocket is set. The Completed status and first
                // callback already went out above, so a Nearby failure overwrites the status with
                // Failed and calls back a second time.
                if (bGetDstDevRes == false && Socket != null) {
                    if (_task.TransferFrom == AirTransferFrom.Nearby) {
                        _task.Status = TaskStatusEnum.Failed;
                        Socket.OnTextCallBack (_task);
                    } else {
                        Log.Information ("******** web multi screen:");

                        // Non-Nearby text is handed to Socket.SendText on a separate named thread
                        // from ThreadManager, so the worker does not wait for it.
                        ThreadManager.Shares.Start ("webMultiThread", delegate {
                            Socket.SendText (_task);
                        }, null, ThreadPriority.Normal);
                    }
                }
            }
        }

        /// <summary>
        /// Requests the upload authorization for a remote support file.
        /// </summary>
        /// <returns>The decrypted server response.</returns>
        string RemoteSupportUploadInfo(TaskInfo task) {
            // Builds the remote-support authorization request: a JSON description of the upload is
            // encrypted with Common.Get_Persion_Key and placed in the UrlGetSOSUploadAuth format
            // together with the account ID. The HTTP call is made only while the task status is
            // Start, which RemoteSupport sets before calling. Otherwise, on an empty response or
            // on any exception, an empty string is returned, and the caller treats anything
            // without INFO_COMPLETE equal to 1 as a failure.
            string ret = "";

            try {
                AirDevice device = task.Device;

                string authUrlFormat = AirSetting.UrlGetSOSUploadAuth;
                string accountID = Socket.User.AccountId;
                string deviceID = Socket.DeviceID.IsEmpty() ? "" : Socket.DeviceID;
                string toDeviceID = device.DeviceID;
                // Only Android devices get the Android label; every other device type is labelled
                // as iPhone.
                string dev_type = device.DeviceType == AirDeviceType.Android ? "MobileClient-Android" : "MobileClient-iPhone";
                AirTransferFrom transfer_from = task.Device.TransferFrom;

                JObject o = new JObject();

                Log.Information("***** upload file path->[{0}], to deviceName->[{1}] ", task.FilePath, device == null ? "unknown" : device.Name);
                string fileExt = Path.GetExtension(task.FileName).ToLower().TrimStart('.');

                o.Add("dev_id", deviceID);
                o.Add("account_id", accountID);
                o.Add("product_type", AirHelper.Device_Type);
                o.Add("is_block", task.IsBlock);
                o.Add("region", Socket.User.Country);
                o.Add("my_deviceid", accountID);
                o.Add("to_devname", toDeviceID);
                o.Add("to_deviceid", AirDevice.DEVICE_ID_BATCH_UPLOAD);
                o.Add("my_devname", dev_type);
                o.Add("nick_name", Socket.User.NickName);
                o.Add("transfer_from", (int)transfer_from);

                // The hash is computed once and cached on the task, so a retried remote-support
                // upload does not hash the file again.
                if (task.CloudHash.IsEmpty())
                    task.CloudHash = FileHelper.GetFileHash(task.FilePath);

                JArray files = new JArray();
                // The file name is encrypted with the same key here, and the whole object is
                // encrypted again below.
                JObject file = new JObject() {
                    { "file_ext", fileExt.IsEmpty() ? "unknown" : fileExt },
                    { "file_name", AirHelper.GetEncryptString(task.FileName, Common.Get_Persion_Key) },
                    { "hash", task.CloudHash },
                    { "file_size", task.FileSize }
                };
                files.Add(file);
                o.Add("files", files);

                // Formatting.None keeps the JSON on one line before encryption; the result fills
                // the first placeholder of the URL format and the account ID the second.
                string paramStr = AirHelper.GetEncryptString(o.ToString(Newtonsoft.Json.Formatting.None), Common.Get_Persion_Key);
                string url = string.Format(authUrlFormat, paramStr, Socket.User.AccountId);
                Log.Information("***** upload url ->[{0}]", url);

                ret = string.Empty;
                // Only a running task makes the network call; a cancelled or failed task returns
                // the empty string set just above.
                if (task.Status == TaskStatusEnum.Start) {
                    DateTime dtBegin = DateTime.Now;
                    string response = WebHelper.Shares.GetString(url, Socket.SessionToken, 60, true).ToString();
                    DateTime dtFromServer = DateTime.Now;
                    // AuthCostTime records the round trip in milliseconds; a request sent at
                    // 10.000 s and answered at 10.350 s stores 350.
                    task.AuthCostTime = ((int)(dtFromServer - dtBegin).TotalMilliseconds);

                    Log.Information ("*******HTTP/WEB Response->[{0}]", response);
                    if (string.IsNullOrEmpty (response))
                        return string.Empty;
                    ret = AirHelper.GetDecryptString (response, Common.Get_Persion_Key);
                    Log.Information ("*******HTTP/WEB Response Auth Url->[{0}]", ret);
                }
            } catch (Exception ex) {
                Log.Warning (ex, "***** UploadTransfer error", new object[] { });
            }

            return ret;
        }

        /// <summary>
        /// Prepares a multipart POST for remote support from an upload-server entry: it picks the
        /// form fields by dest_type, stores the key and token on the task, points the request at
        /// the upload URL and builds the body from the file. An unrecognised type adds no fields
        /// and leaves the URL unchanged. Exceptions, such as a missing field or a null json, are
        /// logged and leave data as it was passed in.
        /// </summary>
        void RemoteSupportMultiPartBody(JsonObject json, ref NSMutableData data, ref NSMutableUrlRequest request) {
            try {
                string dockType = json.GetString (GarroVikPro.TAG_DEST_TYPE);
                JsonObject authInfo = json.GetObject (GarroVikPro.TAG_AUTH_INFO);

                // The raw dest_type is stored before lowercasing, so CloudType keeps the server's
                // casing.
                _task.CloudType = dockType;

                // The random boundary goes both into the Content-Type header and into
                // GetPostDataFromFile, and the two must match for the server to split the parts.
                string boundary = Common.RandomBoundary ();
                request ["Content-Type"] = "multipart/form-data; boundary=" + boundary;

                NameValueCollection nv = new NameValueCollection ();

                dockType = dockType.ToLower ();

                if (dockType.Equals ("aws", StringComparison.OrdinalIgnoreCase)) {
                    string srcBody = authInfo [GarroVikPro.TAG_SRC_BODY].ToString ();
                    string authCode = authInfo [GarroVikPro.TAG_AUTH_CODE].ToString ();

                    nv.Add (GarroVikPro.TAG_SRC_BODY, srcBody);
                    // The aws branch posts only the source body and the auth code, the latter
                    // under the field name AuthCode, and sends to the UrlQiniu address from
                    // AirSetting.
                    nv.Add ("AuthCode", authCode);

                    _task.CloudKey = authCode;
                    _task.CloudToken = srcBody;

                    request.Url = NSUrl.FromString (AirSetting.UrlQiniu);
                } else if (dockType.Equals ("qiniu", StringComparison.OrdinalIgnoreCase)) {
                    string dest_down_url = authInfo [GarroVikPro.TAG_DEST_DOWN_URL].ToString ();
                    string auth_code = authInfo [GarroVikPro.TAG_AUTH_CODE].ToString ();
                    string ex_data = authInfo [GarroVikPro.TAG_EXDATA].ToString ();
                    string save_key = authInfo [GarroVikPro.TAG_SAVE_KEY].ToString ();
                    string fsizelimit = authInfo [GarroVikPro.TAG_FSIZE_LIMIT].ToString ();
                    string x_qn_meta_token = authInfo [GarroVikPro.TAG_X_QN_META_TOKEN].ToString ();
                    string accept = authInfo [GarroVikPro.TAG_ACCEPT].ToString ();
                    string token = authInfo [GarroVikPro.TAG_TOKEN].ToString ();
                    string deadline = authInfo [GarroVikPro.TAG_DEADLINE].ToString ();

                    // All eight values from authInfo are posted unchanged as form fields; the task
                    // keeps the auth code as CloudKey and the token as CloudToken.
                    nv.Add (GarroVikPro.TAG_AUTH_CODE, auth_code);
                    nv.Add (GarroVikPro.TAG_EXDATA, ex_data);
                    nv.Add (GarroVikPro.TAG_SAVE_KEY, save_key);
                    nv.Add (GarroVikPro.TAG_FSIZE_LIMIT, fsizelimit);
                    nv.Add (GarroVikPro.TAG_X_QN_META_TOKEN, x_qn_meta_token);
                    nv.Add (GarroVikPro.TAG_ACCEPT, accept);
                    nv.Add (GarroVikPro.TAG_TOKEN, token);
                    nv.Add (GarroVikPro.TAG_DEADLINE, deadline);

                    _task.CloudKey = auth_code;
                    _task.CloudToken = token;

                    request.Url = NSUrl.FromString (dest_down_url);

                } else if (dockType.Equals ("upyun", StringComparison.OrdinalIgnoreCase)) {
                    // For upyun, CloudKey holds the API URL and CloudToken the form-encoded value.
                    string wwwformencode = authInfo [GarroVikPro.TAG_WWWFORMENCODE].ToString ();
                    string url = authInfo [GarroVikPro.TAG_API_URL].ToString ();

                    nv.Add (GarroVikPro.TAG_WWWFORMENCODE, wwwformencode);

                    _task.CloudKey = url;
                    _task.CloudToken = wwwformencode;

                    request.Url = NSUrl.FromString (url);
                }

                // The file at FilePath is read into the multipart body after the form fields; if
                // no branch matched, the body still holds the file.
                data = WebHelper.Shares.GetPostDataFromFile (_task.FilePath, nv, boundary);
            } catch (Exception ex) {
                Log.Warning (ex, "***** AddMultiPartBody error", new object[] { });
            }
        }

        /// <summary>
        /// Uploads or downloads a remote support file.
        /// </summary>
        void RemoteSupport() {
            // Remote-support transfer. Downloads are a plain GET of Download_Url. Uploads fetch
            // authorization unless the task is already valid and block-based, may end at once as
            // complete, and then either start a BlkputClient for block uploads or post a multipart
            // body through NSUrlConnection; both report back through TaskClient_TaskUpdate.
            try {
                // SizeLimit is cleared for remote support.
                _task.SizeLimit = false;
                // When Country.Compare("") holds, every file is uploaded in blocks; otherwise
                // files of AWSBlockSize bytes or more are. With AWSBlockSize at 4 MB, a 4 MB file
                // is a block upload and a 3.9 MB file is not.
                if (Socket.User.Country.Compare (""))
                    _task.IsBlock = true;
                else
                    _task.IsBlock = _task.FileSize >= AirConfig.Shares.AWSBlockSize;

                NSMutableData postData = new NSMutableData ();
                NSMutableUrlRequest request = new NSMutableUrlRequest ();
                request.CachePolicy = NSUrlRequestCachePolicy.UseProtocolCachePolicy;
                // 20-second request timeout; the download branch below also switches to ignoring
                // the local cache.
                request.TimeoutInterval = 20.0;

                // Start must be set before authorization, since RemoteSupportUploadInfo only
                // contacts the server while the status is Start.
                SetTaskStatus (TaskStatusEnum.Start);

                if (_task.IsDownload) {
                    string downloadUrl = _task.Download_Url;

                    request.CachePolicy = NSUrlRequestCachePolicy.ReloadIgnoringLocalCacheData;
                    request.HttpMethod = AirSetting.HTTP_GET;
                    request.Url = NSUrl.FromString (downloadUrl);
                    Log.Information ("***** download url: [{0}]", downloadUrl);
                } else {
                    Log.Information ("**** 222222 upload file path->[{0}], to deviceName->[{1}] ", _task.FileName, _task.Device.Name);
                    request.HttpMethod = AirSetting.HTTP_POST;

                    JsonObject jObj = null;
                    JsonObject authInfo = null;

                    // A task that is already valid and block-based skips authorization and resumes
                    // with its stored cloud info; any other task asks the server again.
                    if (!_task.IsValid || !_task.IsBlock) {
                        jObj = JsonParser.ParseString(RemoteSupportUploadInfo(_task));
                        // Success requires INFO_COMPLETE equal to 1, and only the first entry of
                        // up_server_array is used.
                        if (jObj != null && jObj.GetInt(GarroVikPro.TAG_INFO_COMPLETE) == 1) {
                            var up_servers = jObj.GetArray ("up_server_array");
                            if (up_servers != null && up_servers.Count > 0) {
                                authInfo = up_servers [0] as JsonObject;

                                // The download URL, thumbnail URL and expiry come from that entry;
                                // timestamp is in seconds and is converted to local time.
                                _task.Download_Url = authInfo.GetString ("url");
                                _task.Thumb_Url = authInfo.GetString ("thumb_url");
                                _task.ExpireTime = DateTimeHelper.ToLocaltimeFromSeconds (authInfo.GetLong ("timestamp"));
                                // auth_token 0 finishes the task as complete without sending any
                                // bytes, unless it was cancelled or deleted in the meantime.
                                if (authInfo.GetInt ("auth_token") == 0 && _task.Status != TaskStatusEnum.Cancel && _task.Status != TaskStatusEnum.Deleted) {
                                    _task.SetComplete ();
                                    Update ();
                                    return;
                                }
                            }
                        } else {
                            // Missing or incomplete authorization fails the task; SetTaskStatus
                            // also raises TaskUpdate.
                            SetTaskStatus (TaskStatusEnum.Failed);
                            return;
                        }
                    }

                    // Speed is measured from here so authorization time is excluded; resetting
                    // _speedLastDate to 0 makes the first report come after one second.
                    _startDate = DateTime.Now;
                    _speedLastDate = 0;

                    // For block uploads the cloud key and token come either from an earlier
                    // attempt (IsValid already true) or from this authorization.
                    if (_task.IsBlock) {
                        //if qiniu,  post authcode and body.
                        if (!_task.IsValid && authInfo != null) {
                            // For a new qiniu block upload, src_body is base64-encoded XML parsed
                            // by SetCloudInfoFromString; for aws the auth code and source body are
                            // stored directly; any other dest_type fails the task.
                            _task.CloudType = authInfo.GetString ("dest_type");

                            switch (_task.CloudType) {
                                case "qiniu":
                                    SetCloudInfoFromString (authInfo.GetString ("src_body"));
                                    if (!_task.IsValid) {
                                        SetTaskStatus (TaskStatusEnum.Failed);
                                    }
                                    break;
                                case "aws":
                                    if (!_task.IsValid) {
                                        JsonObject up_servers = authInfo;
                                        _task.CloudKey = up_servers.GetString ("authcode");
                                        _task.CloudToken = up_servers.GetString ("src_body");
                                    }
                                    break;
                                default:
                                    SetTaskStatus (TaskStatusEnum.Failed);
                                    break;
                            }
                        }
                        // The block client reports through TaskClient_TaskUpdate; if the task is
                        // still not valid, nothing starts.
                        if (_task.IsValid) {
                            _taskClient = new BlkputClient(_task, TaskClient_TaskUpdate);
                            _taskClient.Start();
                        }
                        return;
                    }
                    // Non-block uploads pass the upload-server entry, not the whole response, as
                    // the json argument.
                    RemoteSupportMultiPartBody (authInfo, ref postData, ref request);
                    if (postData == null) {
                        _task.Status = TaskStatusEnum.Failed;
                    }
                    // Failed or Completed here means there is nothing to send; Update reports the
                    // final state and no connection is opened.
                    if (_task.Status == TaskStatusEnum.Failed || _task.Status == TaskStatusEnum.Completed) {
                        Update ();
                        return;
                    }
                    request.Body = postData;
                }
                // Re-checked so a task cancelled during authorization or body building opens no
                // connection. This delegate gets GatherData and forwards progress to
                // TaskClient_TaskUpdate.
                if (_task.Status == TaskStatusEnum.Start) {
                    TBUrlConnectionDelegate connDelegate = new TBUrlConnectionDelegate (_task, TaskClient_TaskUpdate, GatherData);
                    // Started on the main thread so the connection is scheduled on the main run
                    // loop rather than on the worker thread.
                    _controller.BeginInvokeOnMainThread (delegate {
                        _conn = NSUrlConnection.FromRequest (request, connDelegate);
                        _conn.Start ();
                    }); 
                }
            } catch (Exception ex) {
                // The exception text is appended to the task's Error log before the task is
                // failed.
                _task.Error += ex.ToString() + "\r\n";
                SetTaskStatus (TaskStatusEnum.Failed);
                Log.Warning (ex, "***** UploadTransfer error", new object[] { });
            }
        }

        /// <summary>
        /// Cloud upload or download for every source except remote support. Log files always go in
        /// blocks with no size limit; other files use blocks above the region's threshold, are
        /// checked against the user's maximum size, and need an upload authorization unless a block
        /// upload already carries cloud info. Block uploads are handed to BlkputClient and the
        /// others are posted as multipart through NSUrlConnection, both reporting through
        /// TaskClient_TaskUpdate.
        /// </summary>
        void UploadTransfer() {
            try {
                if (_task.TransferFrom == AirTransferFrom.LogFile) {
                    _task.IsBlock = true;
                    _task.SizeLimit = false;
                } else {
                    // IsBlock ends up from the region check: QiniuBlockSize when
                    // Country.Compare("") holds, AWSBlockSize otherwise, each compared with a
                    // strict greater-than.
                    _task.IsBlock = _task.FileSize > AirConfig.Shares.StartBlockSize;
                    if (Socket.User.Country.Compare (""))
                        _task.IsBlock = _task.FileSize > AirConfig.Shares.QiniuBlockSize;
                    else
                        _task.IsBlock = _task.FileSize > AirConfig.Shares.AWSBlockSize;
                }

                NSMutableData postData = new NSMutableData ();
                NSMutableUrlRequest request = new NSMutableUrlRequest ();
                request.CachePolicy = NSUrlRequestCachePolicy.UseProtocolCachePolicy;
                request.TimeoutInterval = 20.0;

                // Start has to be set before UploadTransferInfo, which only calls the server while
                // the status is Start.
                SetTaskStatus (TaskStatusEnum.Start);

                if (_task.IsDownload) {
                    // Downloads here use the task's Url, not Download_Url as in RemoteSupport.
                    string downloadUrl = _task.Url;

                    request.CachePolicy = NSUrlRequestCachePolicy.ReloadIgnoringLocalCacheData;
                    request.HttpMethod = AirSetting.HTTP_GET;
                    request.Url = NSUrl.FromString (downloadUrl);
                    Log.Debug ("***** download url: [{0}]", downloadUrl);
                } else {
                    Log.Information ("**** 222222 upload file path->[{0}], to deviceName->[{1}] ", _task.FileName, _task.Device.Name);
                    // Every upload through this path marks the task as a cloud task.
                    _task.IsCloud = true;

                    // With UserMaxFileSize at 2,000,000,000, a 2,000,000,001-byte file ends as
                    // LengthLimit; a log file, whose SizeLimit was cleared above, is never
                    // checked.
                    long maxSize = Socket.UserMaxFileSize;
                    if (_task.SizeLimit && _task.FileSize > maxSize)
                    {
                        SetTaskStatus(TaskStatusEnum.LengthLimit);
                        return;
                    }
                
                    request.HttpMethod = AirSetting.HTTP_POST;

                    JsonObject jObj = null;

                    // Block uploads that already hold cloud info skip authorization and continue
                    // with the stored values and CloudType.
                    if (!_task.HasCloudInfo || !_task.IsBlock) {
                        string uploadInfo = UploadTransferInfo(_task);
                        jObj = JsonParser.ParseString (uploadInfo);
                        // A response lacking dest_type or auth_info ends this path without
                        // sending: if the server status still reads success, the task completes
                        // with an expiry seven days from now, otherwise it fails. A cancelled or
                        // deleted task keeps its status, and Update is raised in every case.
                        if (jObj == null || !jObj.ContainsKey (GarroVikPro.TAG_DEST_TYPE) || !jObj.ContainsKey (GarroVikPro.TAG_AUTH_INFO)) {
                            if (_task.Status != TaskStatusEnum.Cancel && _task.Status != TaskStatusEnum.Deleted) {
                                if (JSonHelper.IsStatSuccess (uploadInfo)) {
                                    Log.Information ("******reset trans dialog {0}", _task.FileName);
                                    _task.SetComplete ();
                                    _task.ExpireTime = DateTime.Now.AddDays (7);
                                    _task.CloudType = jObj.GetString (GarroVikPro.TAG_DEST_TYPE);
                                    _task.CloudKey = jObj.GetString (GarroVikPro.TAG_AUTH_CODE);
                                } else {
                                    _task.Status = TaskStatusEnum.Failed;
                                }
                            }
                            Update ();
                            return;
                        }
                    }

                    _startDate = DateTime.Now;
                    _speedLastDate = 0;

                    // CloudType is refreshed only when a new authorization was fetched.
                    if (jObj != null && jObj.ContainsKey (GarroVikPro.TAG_DEST_TYPE))
                        _task.CloudType = jObj.GetString (GarroVikPro.TAG_DEST_TYPE);

                    if (_task.IsBlock) {
                        //if qiniu,  post authcode and body.
                        if (!_task.HasCloudInfo) {
                            // qiniu block uploads read bucket, key and token from the base64 XML
                            // in src_body; aws takes the auth code and source body from auth_info;
                            // any other type fails the task.
                            switch (_task.CloudType) {
                                case "qiniu":
                                    SetCloudInfoFromString (jObj.GetString ("src_body"));
                                    if (!_task.HasCloudInfo) {
                                        SetTaskStatus (TaskStatusEnum.Failed);
                                    }
                                    break;
                                case "aws":
                                    if (!_task.HasCloudInfo) {
                                        JsonObject up_server = jObj [GarroVikPro.TAG_AUTH_INFO] as JsonObject;
                                        _task.CloudKey = up_server.GetString (GarroVikPro.TAG_AUTH_CODE);
                                        _task.CloudToken = up_server.GetString (GarroVikPro.TAG_SRC_BODY);
                                    }
                                    break;
                                default:
                                    SetTaskStatus (TaskStatusEnum.Failed);
                                    break;
                            }
                        }
                        if (_task.HasCloudInfo) {
                            // The block client's progress and final status arrive in
                            // TaskClient_TaskUpdate, which also releases the client once the task
                            // ends.
                            _taskClient = new BlkputClient(_task, null);
                            _taskClient.TaskUpdate += TaskClient_TaskUpdate;
                            _taskClient.Start();
                        }
                        return;
                    }
                    // Non-block uploads build the multipart body from the full authorization
                    // response.
                    AddMultiPartBody (jObj, ref postData, ref request);
                    if (postData == null) {
                        _task.Status = TaskStatusEnum.Failed;
                    }
                    if (_task.Status == TaskStatusEnum.Failed || _task.Status == TaskStatusEnum.Completed) {
                        Update ();
                        return;
                    }
                    request.Body = postData;
                }
                // Only a task still in Start opens a connection, so a cancellation during the
                // steps above stops it here.
                if (_task.Status == TaskStatusEnum.Start) {
                    Log.Debug("******wwwwwwwwwww new connection file:{0} url:{1} isDowload:{2} mchine:{3}", 
                              _task.FileName, request.Url, _task.IsDownload, _task.Device != null ? _task.Device.Name : "");

                    // This delegate is built without GatherData, unlike the remote-support path.
                    TBUrlConnectionDelegate connDelegate = new TBUrlConnectionDelegate (_task);
                    connDelegate.TaskUpdate += TaskClient_TaskUpdate;
                    _controller.BeginInvokeOnMainThread (delegate {
                        _conn = NSUrlConnection.FromRequest (request, connDelegate);
                        _conn.Start ();
                    }); 
                }
            } catch (Exception ex) {
                _task.Error += ex.ToString() + "\r\n";
                SetTaskStatus (TaskStatusEnum.Failed);
                Log.Warning (ex, "***** UploadTransfer error", new object[] { });
            }
        }

        /// <summary>
        /// 发送文件的过程
        /// </summary>
        /// <returns><c>true</c>, if socket was sent, <c>false</c> if failed.</returns>
        /// <param name="socket0">发送地址文件信息的时候就需要用到的套接字</param>
        /// <param name="taskName">Task name.</param>
        /// <param name="task">File type.</param>
        bool SendSocket (Socket socket0, string taskName, TaskType task) {
            // Sends one entry over an open TCP connection: a length-prefixed JSON header, a
            // four-byte reply code, then for files the raw bytes and a final reply code. Returns
            // true when the header was accepted and, for files, the final reply is Success; a
            // cancelled task returns true right after the header. A single file sets Start, then
            // Completed or Failed; inside a folder only FolderStart sets Start and only FolderEnd
            // sets Completed, leaving the rest to SendDirectory.
            bool result = false;
            try {
                if (task == TaskType.File || task == TaskType.FolderStart)
                    SetTaskStatus (TaskStatusEnum.Start);

                // Folder entries are names relative to the folder's parent, and the leading
                // FileName is swapped for FilePath. FileName "Photos", FilePath "/data/Photos" and
                // entry "Photos/a.jpg" give "/data/Photos/a.jpg".
                string path = task == TaskType.File ? taskName : _task.FilePath + taskName.Substring (_task.FileName.Length);

                FileInfo fileInfo = new FileInfo (path);
                // A path that is not an existing file, such as a directory, is sent as a folder
                // entry with no body.
                bool isFolder = !fileInfo.Exists;
                string accountid = "";
                string deviceid = "";
                // Account and device IDs stay empty when AirSocket reports that it is not valid.
                if (Socket.IsValid ()) {
                    accountid = Socket.User.AccountId;
                    deviceid = Socket.DeviceID;
                }
                // account_id carries the account ID only for email transfers and the device ID
                // otherwise. file_size is the file length for files, the folder's total size for
                // FolderStart and 0 for other folders. cmd_id is the numeric TaskType, and action
                // is 5 for a cancelled task, 6 for a nearby retry and 4 otherwise.
                JObject info = new JObject (){  
                    { "account_id", _task.TransferFrom == AirTransferFrom.Email?  accountid: deviceid }, 
                    { "dev_id", deviceid },
                    { "batch_identify", _task.BatchIdentity.ToLong()},
                    { "file_name", task == TaskType.File?  fileInfo.Name: taskName },
                    { "file_size", isFolder ? (task == TaskType.FolderStart ? _task.FileSize : 0): fileInfo.Length },
                    { "dev_type", 3 },
                    { "transfer_from", (int)_task.TransferFrom},
                    { "cmd_id", (int)task },
                    { "is_folder", isFolder ? 1 : 0 },
                    { "total_size", _task.FileSize },
                    { "info_identify", _task.Identify.ToLong()},
                    { "computer_name", Common.GetComputerName()},
                    { "action", _task.IsCancelled? 5:_task.IsNearbyRetry? 6: 4 }
                };

                string jInfo = info.ToString ();
                byte[] byteInfo = Encoding.UTF8.GetBytes (jInfo);
                // Same framing as the text message: a big-endian four-byte length, then the UTF-8
                // JSON.
                int nLength = byteInfo.Length;

                byte[] length = BitConverter.GetBytes (nLength);
                Array.Reverse (length);
                socket0.Send (length, 0, length.Length, SocketFlags.None);
                Log.Information ("***** send file info length->[{0}]", nLength);
                socket0.Send (byteInfo, 0, byteInfo.Length, SocketFlags.None);
                Log.Information ("***** send file info->[{0}]", jInfo);

                //  Send info:length & file name  size  type ;, receive ack: length ack
                byte[] byteInfoAck = new byte[4];
                // Header reply: a big-endian Int32 mapped onto TaskReplyType.
                socket0.Receive (byteInfoAck, 0, byteInfoAck.Length, SocketFlags.None);
                Array.Reverse (byteInfoAck);

                TaskReplyType nInfoAck = (TaskReplyType)BitConverter.ToInt32 (byteInfoAck, 0);
                Log.Information ("***** send file info ack->[{0}] ackLength:[{1}] path:[{2}]", nInfoAck, byteInfoAck.Length, path);

                // Every non-Success reply ends this entry with false. NotEnoughSpace also sets the
                // flag SendDirectory checks to stop, Cancelled maps to CancelledByOther, which
                // SendDirectory also checks, and Verifying and NotEnoughSpace both end as
                // SocketFailed.
                if (nInfoAck != TaskReplyType.Success) {
                    if (nInfoAck == TaskReplyType.NotEnoughSpace) {
                        _task.NotEnoughSpace = true;
                        SetTaskStatus (TaskStatusEnum.SocketFailed);
                    }
                    else if (nInfoAck == TaskReplyType.Verifying)
                        SetTaskStatus (TaskStatusEnum.SocketFailed);
                    else if (nInfoAck == TaskReplyType.Cancelled)
                        SetTaskStatus (TaskStatusEnum.CancelledByOther);
                    else if (nInfoAck == TaskReplyType.NotPermissions)
                        SetTaskStatus (TaskStatusEnum.NotPermissions);
                    else if (nInfoAck == TaskReplyType.NotRemoteAccess)
                        SetTaskStatus (TaskStatusEnum.NotRemoteAccess);
                    else
                        SetTaskStatus (TaskStatusEnum.Failed);
                    return false;
                }
                result = true;

                // A cancelled task only needs its header (action 5) accepted, so no bytes follow.
                if (_task.IsCancelled)
                    return true;

                // Files only: result goes back to false until the final reply confirms the body.
                if (!isFolder) {
                    Log.Information ("******start send file[{0}]", path);
                    result = false;
                    _speedLastDate = 0;
                    long readLength = 0;
                    long sendLength = 0;
                    // Progress is measured against the task's FileSize, so inside a folder whose
                    // size SendDirectory computed, the percentage covers the whole folder.
                    long fileLength = _task.FileSize;

                    int bufferSize = AirConfig.Shares.TransferBufferSize;
                    try {
                        using (FileStream fileStream = new FileStream (path, FileMode.Open, FileAccess.Read, FileShare.Read)) {
                            // TransferBufferSize is in kilobytes; a value of 64 gives a
                            // 65,536-byte buffer.
                            byte[] buffer = new byte[bufferSize * 1024];
                            while (true) {
                                // Cancel or Deleted is polled before each chunk and abandons the
                                // send with false; the caller closes the connection.
                                if (_task.Status == TaskStatusEnum.Cancel || _task.Status == TaskStatusEnum.Deleted)
                                    return false;
                                // If Send accepted fewer bytes than were read, the stream is
                                // rewound to the first unsent byte so the next Read sends the rest
                                // again. Read 65,536 but sent 40,000: readLength becomes 40,000
                                // and reading restarts there.
                                if (sendLength != readLength && sendLength <= fileStream.Length) {
                                    readLength = sendLength;
                                    fileStream.Seek (sendLength, SeekOrigin.Begin);
                                }
                                int nRealRead = fileStream.Read (buffer, 0, buffer.Length);
                                if (nRealRead <= 0) {
                                    Log.Information ("******send file read complete->[{0}]", path);
                                    break;
                                }
                                readLength += nRealRead;
                                int nRealSend = socket0.Send (buffer, 0, nRealRead, SocketFlags.None);
                                sendLength += nRealSend;
                                _task.ProgressSize += nRealSend;
                                // Progress and speed are reported at most once per elapsed second.
                                // 5,000,000 of 20,000,000 bytes after 2.5 s gives 25 percent and
                                // 2,000,000 bytes per second.
                                double diff = DateTimeHelper.GetCostSeconds (_startDate);
                                if (diff - _speedLastDate >= 1.0) {
                                    _speedLastDate = diff;
                                    int progressValue = (int)(_task.ProgressSize * 100 / fileLength);
                                    double speedValue = _task.ProgressSize / diff;
                                    _task.ProgressValue = progressValue;
                                    _task.Speed = FileHelper.FormatFileSizeForSpeed ((long)speedValue) + "/s";
                                    // No update is raised unless IsNotCancel holds.
                                    if (_task.IsNotCancel) {
                                        Update ();
                                    }
                                }
                            }
                        }
                        // After the last byte, a final reply code confirms the whole file; a
                        // SocketException while waiting for it counts as Fail.
                        if (_task.Status != TaskStatusEnum.Cancel) {
                            try {
                                byte[] byteFileInfoAck = new byte[4];
                                socket0.Receive (byteFileInfoAck, 0, byteFileInfoAck.Length, SocketFlags.None);
                                Array.Reverse (byteFileInfoAck);
                                int nFileInfoAck = BitConverter.ToInt32 (byteFileInfoAck, 0);
                                nInfoAck = (TaskReplyType)nFileInfoAck;
                                Log.Information ("***** receive file ack->[{0}]-size->[{1}] path->[{2}]", nInfoAck, byteFileInfoAck.Length, path);
                            } catch (SocketException sE) {
                                if (socket0 != null) {
                                    Log.Information ("******SocketException socket.Connected->[{0}]", socket0.Connected);
                                }

                                // If this final receive throws, the file is not confirmed and
                                // counts as failed.
                                Log.Warning (sE, "Will show socket exception as an error", new object[] { });
                                nInfoAck = TaskReplyType.Fail;
                            }
                            result = nInfoAck == TaskReplyType.Success;
                        }
                    } catch (Exception ex) {
                        // Other errors while reading or sending are logged and leave result false,
                        // which fails a single-file task below.
                        Log.Warning (ex.ToString (),  "***** SendSocket error ");
                    }
                }

                // Single files finish here; folder entries leave status changes to SendDirectory,
                // except FolderEnd, which marks completion.
                if (!result) {
                    if (task == TaskType.File)
                        SetTaskStatus (TaskStatusEnum.Failed);
                } else {
                    if (task == TaskType.File || task == TaskType.FolderEnd)
                        SetTaskStatus (TaskStatusEnum.Completed);
                }
            } catch (Exception ex) {
                // An error outside the body loop, such as a failed header send, marks the task
                // SocketFailed.
                SetTaskStatus (TaskStatusEnum.SocketFailed);
                Log.Information ("******SendSocketError->[{0}]", _task.FilePath);
                Log.Warning (ex, "***** SendSocket error ", new object[] { });
            }
            return result;
        }

        /// <summary>
        /// Sends the directory.
        /// </summary>
        /// <param name="device">Device.</param>
        void SendDirectory (AirDevice device) {
            // Pushes a folder over one TCP connection: a FolderStart header, one FolderTransfer
            // per remaining child entry, then a FolderEnd header, stopping at the first failure.
            // Child paths and the total size are gathered only when Children is null, so a retried
            // task reuses the list it already has.
            try {
                Log.Information ("******start send dir->[{0}]", _task.FileName);

                _startDate = DateTime.Now;
                SetTaskStatus (TaskStatusEnum.Start);
                
                // Unlike the single-file path, a failed connect here marks the task as a cloud
                // task and turns off retry before failing it.
                Socket socket = ConnectSocket (device.NetOption.IPAddress, device.NetOption.FilePort);

                if (socket == null || !socket.Connected) {
                    _task.IsCloud = true;
                    _task.AllowsRetry = false;
                    SetTaskStatus (TaskStatusEnum.Failed);
                    return;
                }

                // Calculate Folder's file count, file size 
                if (_task.Children == null) {
                    // The total size returned by GetChildrenPath becomes the task's FileSize,
                    // which SendSocket uses for the FolderStart header and for progress.
                    List<string> files = new List<string> ();
                    _task.FileSize = FileHelper.GetChildrenPath (ref files, _task.FilePath);
                    _task.Children = files;
                }

                // The loop runs Count + 1 times: index 0 sends Children[0] as FolderStart, indexes
                // 1 to Count − 1 send each remaining child, and index Count sends Children[0]
                // again as FolderEnd. With three children: start (0), transfer 1, transfer 2, end
                // (0).
                for (int i = 0; i <= _task.Children.Count; i++)
                {
                    bool ret = false;
                    // Checked before each entry, so a Cancel or Failed set by SendSocket or from
                    // elsewhere stops the folder.
                    if (_task.Status == TaskStatusEnum.Cancel || _task.Status == TaskStatusEnum.Failed) {
                        Log.Information ("******SendFolder result = false");
                        break;
                    }
                    // A dropped connection leaves ret false and ends the loop through the failure
                    // branch.
                    if (socket.Connected) {
                        if (i == 0 || i == _task.Children.Count)
                            ret = SendSocket (socket, _task.Children [0], i == 0 ? TaskType.FolderStart : TaskType.FolderEnd);
                        else
                            ret = SendSocket (socket, _task.Children [i], TaskType.FolderTransfer);
                    }
                    // NotEnoughSpace and CancelledByOther keep the status SendSocket already set;
                    // any other failure overwrites it with Failed.
                    if (!ret) {
                        if (_task.NotEnoughSpace) {
                            Log.Information ("******Device2 SendDirectory false");
                            break;
                        }
                        if (_task.Status == TaskStatusEnum.CancelledByOther) {
                            break;
                        }
                        Log.Information ("******Device1 SendDirectory false");

                        SetTaskStatus (TaskStatusEnum.Failed);
                        break;
                    }
                }
                Log.Information ("******SendDirectory will close socket");
                // The one connection is closed whatever the loop's outcome.
                socket.Close ();
            } catch (Exception ex) {
                Log.Warning (ex, "***** SendDirectory error", new object[] { });
            }
        }
        
        /// <summary>
        /// Stop this instance.
        /// </summary>
        public void Stop () {
            // Unlike Cancel, the connection is torn down first and the task then ends as Failed.
            ClearTransferCtrl ();
            SetTaskStatus (TaskStatusEnum.Failed);
        }

        /// <summary>
        /// Cancels and disposes the active NSUrlConnection and stops the block client, if any;
        /// calling it again does nothing, since both fields are set to null.
        /// </summary>
        void ClearTransferCtrl () {
            if (_conn != null) {
                _conn.Cancel ();
                _conn.Dispose ();
                _conn = null;
            }

            if (_taskClient != null) {
                _taskClient.Stop();
                _taskClient = null;
            }
        }

        /// <summary>
        /// Block upload client for the current cloud upload; set by RemoteSupport or UploadTransfer
        /// and cleared by ClearTransferCtrl.
        /// </summary>
        BlkputClient _taskClient = null;

        /// <summary>
        /// Opens a blocking TCP socket to ip:port, waits at most timeoutInMilsec for BeginConnect
        /// to finish and returns the socket either way, so callers must check Connected. Buffers
        /// try 1 MB and fall back to 30 KB if the platform rejects that size, and sends and
        /// receives block for up to 20 seconds.
        /// </summary>
        Socket ConnectSocket (string ip, int port, int timeoutInMilsec = 5000) {
            int num = AirConfig.Shares.TransferBufferSize;

            Log.Information ("******connect->[{0}]-port->[{1}]", ip, port);
            Socket socket = new Socket (AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
            // 30kB - 1MB
            try {
                socket.SendBufferSize = 1024 * 1024;
            } catch(Exception ex) {
                socket.SendBufferSize = 30 * 1024;
                Log.Warning(ex.ToString(), "ConnectSocket err1");
            }
            try {
                socket.ReceiveBufferSize = 1024 * 1024;
            } catch(Exception ex) {
                socket.ReceiveBufferSize = 30 * 1024;
                Log.Warning(ex.ToString(), "ConnectSocket err2");
            }
            socket.ReceiveTimeout = 20000;
            socket.SendTimeout = 20000;
            socket.Blocking = true;

            try {
                // The callback only signals the event; the wait returns on completion or timeout
                // without ending a pending connect, so the outcome is read through
                // socket.Connected.
                ManualResetEvent waitEvent = new ManualResetEvent (false);

                socket.BeginConnect (ip, port, ar => {
                    waitEvent.Set ();
                }, null);
                waitEvent.WaitOne (timeoutInMilsec);
            } catch (Exception ex) {
                Log.Warning (ex, "***** ConnnectIP: port write error", new object[] { });
            }
            return socket;
        }

        /// <summary>
        /// Receives progress and state from TBUrlConnectionDelegate and BlkputClient. For uploads
        /// in Start, BytesWritten is added to ProgressSize, and at most once a second the
        /// percentage (including CompleteBlockSize) and the speed are recalculated; every other
        /// report, including downloads, is passed on through Update unless cancelled. A final
        /// status tears down the active connection or block client.
        /// </summary>
        void TaskClient_TaskUpdate (TaskInfo task, EventArgs e) 
        {
            if ((!_task.IsDownload) && (task.Status == TaskStatusEnum.Start) )
            {
                // ProgressSize 3,000,000 plus CompleteBlockSize 1,000,000 of FileSize 8,000,000
                // gives 50 percent.
                _task.ProgressSize += task.BytesWritten;
                double diff = DateTimeHelper.GetCostSeconds (_startDate);
                if (diff - _speedLastDate >= 1.0)
                {
                    _speedLastDate = diff;
                    _task.ProgressValue = (int)((_task.ProgressSize + _task.CompleteBlockSize) * 100 / _task.FileSize);
                    // diff is at least 1 here, because it is at least one second past
                    // _speedLastDate, which is never negative, so the cast to long never divides
                    // by zero; 3,000,000 bytes at 2.7 s divides by 2, giving 1,500,000 bytes per
                    // second.
                    _task.Speed = FileHelper.FormatFileSizeForSpeed (_task.ProgressSize / (long)diff) + "/s";
                    Update();
                }
            } else {
                if (_task.IsNotCancel)
                {
                    Update();
                }
            }
            
            // Any terminal status reported by the client releases it, so a later Cancel or Stop
            // finds nothing left to stop.
            if ((task.Status == TaskStatusEnum.Completed) ||
                (task.Status == TaskStatusEnum.Failed)||
                (task.Status == TaskStatusEnum.Cancel) ||
                (task.Status == TaskStatusEnum.Deleted))
            {
                ClearTransferCtrl();
            }
        }

        /// <summary>
        /// Status writes and the TaskUpdate event happen only while IsNotCancel holds, so once it
        /// is false, later calls change nothing and raise nothing.
        /// </summary>
        void SetTaskStatus (TaskStatusEnum status) {
            if (_task.IsNotCancel) {
                _task.Status = status;
                Update ();
            }
        }

        /// <summary>
        /// Raises the update event for the task.
        /// </summary>
        void Update () {
            // Raised synchronously on the calling thread, which may be the worker thread or a
            // connection or block-client callback thread.
            TaskUpdate?.Invoke (_task, EventArgs.Empty);
        }

        /// <summary>
        /// Decodes src_body from base64 to UTF-8 XML, then reads Bucket, DestKey and Token from the
        /// children of the document's second top-level node (index 1, for example the root element
        /// after an XML declaration). Empty input does nothing, and bad base64 or XML is logged
        /// without changing the task; the callers check the cloud info afterwards and fail the task
        /// if it is still incomplete.
        /// </summary>
        void SetCloudInfoFromString(string info) {
            if (info.IsNotEmpty()) {
                try {
                    XmlDocument doc = new XmlDocument ();
                    // No external resources are resolved while loading.
                    doc.XmlResolver = null;
                    string infoDecode = Encoding.UTF8.GetString(Convert.FromBase64String(info));
                    doc.LoadXml (infoDecode);
                    XmlNodeList nodes = doc.ChildNodes [1].ChildNodes;
                    foreach (XmlNode node in nodes) {
                        string name = node.Name;
                        string innerText = node.InnerText;
                        if (name == "Bucket") {
                            _task.CloudBucket = innerText;
                        } else if (name == "DestKey") {
                            _task.CloudKey = innerText;
                        } else if (name == "Token") {
                            _task.CloudToken = innerText;
                        }
                    }
                } catch (Exception ex) {
                    Log.Warning(ex, "ConvertStringToInfo err", new object[] { });
                }
            }
        }

        /// <summary>
        /// Requests the upload authorization for a file.
        /// </summary>
        /// <returns>The decrypted server response.</returns>
        string UploadTransferInfo(TaskInfo task) {
            // Builds the standard upload authorization request, encrypting the JSON with the
            // default key and formatting it into UrlGetUploadAuth, or UrlFeedbackAuth for log
            // files. Like RemoteSupportUploadInfo, it calls the server only while the status is
            // Start, and returns an empty string otherwise, on an empty response or on an
            // exception.
            string ret = "";

            try {
                AirDevice device = task.Device;

                // A device whose ID matches DEVICE_ID_EMAIL switches the target ID, device label
                // and transfer source to their email values.
                bool isSendOther = device.DeviceID.Compare (AirDevice.DEVICE_ID_EMAIL);
                string accountID = Socket.User.AccountId;
                string toDeviceID = isSendOther ? AirDevice.DEVICE_ID_EMAIL : device.DeviceID;
                // Friend transfers are labelled PC-WinMac; the rest are labelled Android or iPhone
                // by device type.
                string dev_type = isSendOther ? AirDevice.DEVICE_ID_EMAIL : device.TransferFrom == AirTransferFrom.Friend
                    ? "PC-WinMac"
                    : device.DeviceType == AirDeviceType.Android ? "MobileClient-Android" : "MobileClient-iPhone";
                AirTransferFrom transfer_from = isSendOther ? AirTransferFrom.Email : task.Device.TransferFrom;

                string authUrlFormat = task.TransferFrom == AirTransferFrom.LogFile ? AirSetting.UrlFeedbackAuth : AirSetting.UrlGetUploadAuth;

                JObject o = new JObject();

                Log.Information("***** upload file path->[{0}], to deviceName->[{1}] ", task.FilePath, device == null ? "unknown" : device.Name);
                string fileExt = Path.GetExtension(task.FileName).ToLower().TrimStart('.');
                o.Add("file_ext", fileExt.IsEmpty() ? "unknown" : fileExt);

                o.Add("account_id", accountID);
                o.Add("product_type", AirHelper.Device_Type);
                o.Add("is_block", task.IsBlock);

                // Log files send the plain file name, a fresh GUID in "d" format and the feedback
                // ID; other uploads send the encrypted name, the size, routing fields and a hash
                // that is computed on every call.
                if (task.TransferFrom == AirTransferFrom.LogFile) {
                    o.Add("file_name", task.FileName);
                    o.Add("upload_key", Guid.NewGuid().ToString("d"));
                    o.Add("feedback_id", task.FeedbackId);
                } else {
                    o.Add("file_name", AirHelper.GetEncryptString(task.FileName));
                    o.Add("region", Socket.User.Country);
                    o.Add("my_deviceid", accountID);
                    o.Add("to_devname", toDeviceID);
                    o.Add("file_size", task.FileSize);
                    o.Add("to_deviceid", AirDevice.DEVICE_ID_BATCH_UPLOAD);
                    o.Add("my_devname", dev_type);
                    o.Add("hash", FileHelper.GetFileHash(task.FilePath));
                    o.Add("nick_name", Socket.User.NickName);
                    o.Add("transfer_from", (int)transfer_from);
                }

                // iOS and Friend targets get dest_type_version 1 and a JSON options string; only
                // iOS adds the device's APNs push token.
                if (device.DeviceType == AirDeviceType.iOS || device.DeviceType == AirDeviceType.Friend) { 
                    o.Add("dest_type_version", 1);

                    string options = "";
                    options = JsonParser.SaveString(new JsonObject() { { "status", "show" } });

                    o.Add("dest_type_options", options);

                    if (device.DeviceType == AirDeviceType.iOS)
                        o.Add("dest_push_token", device.ApnsToken);
                }
            
                // Unlike the remote-support request, this uses the default encryption overload and
                // a URL format with a single placeholder.
                string paramStr = AirHelper.GetEncryptString(o.ToString(Newtonsoft.Json.Formatting.None));
                string url = string.Format(authUrlFormat, paramStr);
                Log.Debug("***** upload url ->[{0}]", url);

                ret = "";
                if (task.Status == TaskStatusEnum.Start) {
                    DateTime dtBegin = DateTime.Now;
                    ret = WebHelper.Shares.GetString(url, Socket.SessionToken, 60, true).ToString();
                    DateTime dtFromServer = DateTime.Now;
                    task.AuthCostTime = ((int)(dtFromServer - dtBegin).TotalMilliseconds);

                    Log.Debug ("*******HTTP/WEB Response->[{0}]", ret);
                    if (string.IsNullOrEmpty (ret))
                        return string.Empty;
                    // Decrypted with the default key, matching the encryption above.
                    ret = AirHelper.GetDecryptString (ret);
                    Log.Debug ("*******HTTP/WEB Response Auth Url->[{0}]", ret);
                }
            } catch (Exception ex) {
                Log.Warning (ex, "***** UploadTransfer error", new object[] { });
            }

            return ret;
        }

        /// <summary>
        /// Prepares the multipart POST for a non-block upload from the full authorization response,
        /// reading auth_info and dest_type from it, with the same branches as
        /// RemoteSupportMultiPartBody. An unknown dest_type adds no form fields and leaves the
        /// request URL unset, and any exception is logged with data left as it was passed in.
        /// </summary>
        void AddMultiPartBody(JsonObject json, ref NSMutableData data, ref NSMutableUrlRequest request) {
            try {
                // auth_info is cast with as, so a value of another type gives null and the first
                // field read in a branch throws into the catch.
                JsonObject authInfo = json [GarroVikPro.TAG_AUTH_INFO] as JsonObject;
                string dockType = json [GarroVikPro.TAG_DEST_TYPE].ToString ();

                // Stored before lowercasing, so CloudType keeps the server's casing.
                _task.CloudType = dockType;

                string boundary = Common.RandomBoundary ();
                // The same boundary goes into the header and the body, as multipart requires.
                request ["Content-Type"] = "multipart/form-data; boundary=" + boundary;

                NameValueCollection nv = new NameValueCollection ();

                dockType = dockType.ToLower ();

                if (dockType.Equals ("aws", StringComparison.OrdinalIgnoreCase)) {
                    string srcBody = authInfo [GarroVikPro.TAG_SRC_BODY].ToString ();
                    string authCode = authInfo [GarroVikPro.TAG_AUTH_CODE].ToString ();

                    nv.Add (GarroVikPro.TAG_SRC_BODY, srcBody);
                    nv.Add ("AuthCode", authCode);

                    _task.CloudKey = authCode;
                    _task.CloudToken = srcBody;

                    // For aws the request goes to AirSetting.UrlQiniu, not to a URL from the
                    // response.
                    request.Url = NSUrl.FromString (AirSetting.UrlQiniu);
                } else if (dockType.Equals ("qiniu", StringComparison.OrdinalIgnoreCase)) {
                    string dest_down_url = authInfo [GarroVikPro.TAG_DEST_DOWN_URL].ToString ();
                    string auth_code = authInfo [GarroVikPro.TAG_AUTH_CODE].ToString ();
                    string ex_data = authInfo [GarroVikPro.TAG_EXDATA].ToString ();
                    string save_key = authInfo [GarroVikPro.TAG_SAVE_KEY].ToString ();
                    string fsizelimit = authInfo [GarroVikPro.TAG_FSIZE_LIMIT].ToString ();
                    string x_qn_meta_token = authInfo [GarroVikPro.TAG_X_QN_META_TOKEN].ToString ();
                    string accept = authInfo [GarroVikPro.TAG_ACCEPT].ToString ();
                    string token = authInfo [GarroVikPro.TAG_TOKEN].ToString ();
                    string deadline = authInfo [GarroVikPro.TAG_DEADLINE].ToString ();

                    nv.Add (GarroVikPro.TAG_AUTH_CODE, auth_code);
                    nv.Add (GarroVikPro.TAG_EXDATA, ex_data);
                    nv.Add (GarroVikPro.TAG_SAVE_KEY, save_key);
                    nv.Add (GarroVikPro.TAG_FSIZE_LIMIT, fsizelimit);
                    nv.Add (GarroVikPro.TAG_X_QN_META_TOKEN, x_qn_meta_token);
                    nv.Add (GarroVikPro.TAG_ACCEPT, accept);
                    nv.Add (GarroVikPro.TAG_TOKEN, token);
                    nv.Add (GarroVikPro.TAG_DEADLINE, deadline);

                    _task.CloudKey = auth_code;
                    _task.CloudToken = token;

                    // qiniu posts to dest_down_url taken from the response.
                    request.Url = NSUrl.FromString (dest_down_url);

                } else if (dockType.Equals ("upyun", StringComparison.OrdinalIgnoreCase)) {
                    string wwwformencode = authInfo [GarroVikPro.TAG_WWWFORMENCODE].ToString ();
                    string url = authInfo [GarroVikPro.TAG_API_URL].ToString ();

                    nv.Add (GarroVikPro.TAG_WWWFORMENCODE, wwwformencode);

                    _task.CloudKey = url;
                    _task.CloudToken = wwwformencode;

                    request.Url = NSUrl.FromString (url);
                }

                // The file content follows the form fields in the body.
                data = WebHelper.Shares.GetPostDataFromFile (_task.FilePath, nv, boundary);
            } catch (Exception ex) {
                Log.Warning (ex, "***** AddMultiPartBody error", new object[] { });
            }
        }
    }
}
