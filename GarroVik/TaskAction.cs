/*
 * Carries out one transfer of a TaskInfo to a device by one of three routes. Files, folders and
 * text can go over a raw TCP socket on the local network. Files can also go through a cloud
 * storage service: an authorization request comes first, then an HTTP upload or download. Start
 * runs on a background worker and picks the route from the task's type, cloud flag and device
 * network info. Every route reports through onTaskUpdate, which writes the status onto the shared
 * task and raises TaskUpdate; _startTime and _dblSeconds limit progress reports to about one per
 * second. Cloud uploads either post one multipart form through NSUrlConnection or hand off to a
 * BlkputClient, and both send progress back through conn_TaskUpdate; Cancel and Stop tear down
 * whichever of the two is live.
 */
using System;
using System.IO;
using System.Text;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.ComponentModel;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Xml;
using SeldeVia;
using Foundation;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Serilog;

namespace GarroVik
{
    /// <summary>
    /// Signature of the TaskUpdate event; handlers get the shared task object, whose Status and
    /// progress fields hold the new state, and from this class always EventArgs.Empty.
    /// </summary>
    public delegate void TaskActionDelegate(TaskInfo task, EventArgs e);

    /// <summary>
    /// One action per task: it holds the task, the live cloud connection or block client, and the
    /// progress timing used while the task runs.
    /// </summary>
    public class TaskAction
    {
        /// <summary>
        /// Used only to move NSUrlConnection creation onto the main thread through
        /// BeginInvokeOnMainThread.
        /// </summary>
        NSObject _invokeObject = new NSObject();
        /// <summary>
        /// The live single-request cloud connection; it is created on the main thread and cleared
        /// by stopTask.
        /// </summary>
        NSUrlConnection _conn = null;
        /// <summary>
        /// Reset when a transfer actually begins, so the speed excludes connect and auth time.
        /// </summary>
        DateTime _startTime = DateTime.Now;
        /// <summary>
        /// Elapsed seconds at the last progress report; a new report fires only once the elapsed
        /// time is at least one second past it.
        /// </summary>
        double _dblSeconds = 0.0;
        /// <summary>
        /// Supplies the signed-in user, own device ID and session token for headers and auth
        /// requests; most routes read it, so it must be set before Start.
        /// </summary>
        public AirSocket Socket = null;
        TaskInfo _task = null;
        /// <summary>
        /// Block-upload client for cloud uploads large enough to use blocks; it lives until
        /// stopTask stops it.
        /// </summary>
        BlkputClient _blkClient = null;
        public event TaskActionDelegate TaskUpdate = null;
        public TaskInfo Task { get { return _task; } }
       public bool GatherData=true;//为了更新文件状态 与数据库文件更改同步 暂要求进度更新不更新数据库

        /// <summary>
        /// Also stores this action on the task, so the task can reach its running action.
        /// </summary>
        public TaskAction(TaskInfo task)
        {
            task.TaskAction = this;
            _task = task;
        }

        /// <summary>
        /// Unlike the single-argument constructor, this one does not set task.TaskAction; an
        /// optional handler becomes the first TaskUpdate listener.
        /// </summary>
        public TaskAction(TaskInfo task, TaskActionDelegate taskUpdate = null)
        {
            _task = task;
            if (taskUpdate != null)
            {
                TaskUpdate = taskUpdate;
            }
        }

        /// <summary>
        /// Runs the whole transfer on a BackgroundWorker thread and returns at once; results arrive
        /// only through TaskUpdate. Routes are tried in this order: a missing device fails, then
        /// text, cloud (remote-support or normal), directory, no IP address, and finally a plain
        /// file over a socket. Exceptions escaping a route are logged and swallowed here.
        /// </summary>
        public void Start()
        {
            BackgroundWorker bg = new BackgroundWorker();
            bg.DoWork += (object sender, DoWorkEventArgs e) =>
            {
                try
                {
                    // Connecting is the status the socket path checks after its connect wait, to
                    // learn whether anything changed the task meanwhile.
                    onTaskUpdate(TaskStatusEnum.Connecting);
                    if (_task.Device == null)
                    {
                        Log.Information("TaskAction.Start->Device is null: {0}, Device={1}, File={2}",
                                _task.FilePath, "null", _task.FileName);
                        onTaskUpdate(TaskStatusEnum.Failed);
                    }
                    else if (_task.Type == TaskTypeEnum.Text)
                    {
                        Log.Information("TaskAction.Start->it's a text task.(Device={0},File={1})", _task.Device.Name, _task.FileName);
                        startTextTask();
                    }
                    else if (_task.IsCloud)
                    {
                        Log.Information("TaskAction.Start->it's a cloud task.(Device={0},File={1},TransferFrom={2})",
                                        _task.Device.Name, _task.FileName, _task.TransferFrom);
                        if (_task.TransferFrom == AirTransferFrom.RemoteSupport)
                        {
                            startRSCloudTask();
                        }
                        else
                        {
                            startCloudTask();
                        }
                    }
                    else if (_task.IsDirectory)
                    {
                        Log.Information("TaskAction.Start->it's a directory task.(Device={0},File={1},TransferFrom={2})",
                                        _task.Device.Name, _task.FileName, _task.TransferFrom);
                        startDirectoryTask(_task.Device);
                    }
                    else if (_task.Device.NetOption.IsEmpty)
                    {
                        Log.Information("TaskAction.Start->can not get ip address.(Device={0},File={1},TransferFrom={2})",
                                        _task.Device.Name, _task.FileName, _task.TransferFrom);
                        onTaskUpdate(TaskStatusEnum.SocketFailed);
                    }
                    else
                    {
                        Log.Information("TaskAction.Start->try connected socket: File={0},Device={1},TransferFrom={2}",
                                        _task.FileName, _task.Device.Name, _task.TransferFrom);
                        // Blocks for up to 5000 ms for the TCP connect; createSocket returns the
                        // socket even when the connect did not finish, so Connected is checked
                        // below.
                        Socket socket = createSocket(_task.Device.NetOption.IPAddress, _task.Device.NetOption.FilePort, 5000);
                        // Goes on only if no other status was set while connecting, or if the task
                        // was cancelled. In the cancelled case the header still goes out with
                        // verify_status 5, and startSocketTask stops after the first reply without
                        // sending file data.
                        if (_task.Status == TaskStatusEnum.Connecting || _task.IsCancelled)
                        {
                            if (socket != null && socket.Connected)
                            {
                                Log.Information("TaskAction.Start->socket connected success.");
                                // Speed is measured from here, after the connect delay.
                                _startTime = DateTime.Now;
                                startSocketTask(socket, _task.FilePath, TaskType.File);
                                socket.Close();
                            }
                            else
                            {
                                if (_task.Device != null)
                                {
                                    // After a failed connect, asks the device for fresh info
                                    // through the shared socket before reporting SocketFailed.
                                    AirSocket.Shares.SendDevInfoRequest(_task.Device);
                                }

                                Log.Information("TaskAction.Start->socket connected failed.(Device={0},Address={2},File={1})", 
                                                _task.Device.Name, _task.FileName, _task.Device.NetOption.IPAddress);

                                onTaskUpdate(TaskStatusEnum.SocketFailed);
                            }
                        }
                        else if (socket != null && socket.Connected)
                        {
                            socket.Close();
                        }
                    }
                }
                catch (Exception ex)
                {
                    Log.Warning(ex, "TaskManager.TaskAction.Start");
                }

            };
            bg.RunWorkerAsync();
        }

        /// <summary>
        /// Records Cancel first, when onTaskUpdate accepts it, so the status checks in running
        /// loops see it; then tears down any cloud connection or block client. A socket transfer
        /// has no handle here and ends when its loop sees the status.
        /// </summary>
        public void Cancel()
        {
            onTaskUpdate(TaskStatusEnum.Cancel);
                stopTask();
        }

        #region RemoteSupport Cloud Task

        /// <summary>
        /// Start Cloud Task
        /// </summary>
        void startRSCloudTask()
        {
            // Remote-support cloud transfer. Downloads fetch Download_Url. Uploads first ask for
            // upload authorization unless a block task already holds valid cloud info, then either
            // hand off to a BlkputClient or post one multipart form. Any exception marks the task
            // Failed and appends the exception text to task.Error.
            try
            {
            // Clears the size-limit flag on the task; this path makes no size check of its own.
            _task.SizeLimit = false;
            // Users whose country compares to "cn" always use block upload; others switch to
            // blocks at or above AWSBlockSize bytes (>= here, against > in startCloudTask).
            if (Socket.User.Country.Compare("cn"))
            {
                _task.IsBlock = true;
            }
            else
            {
                _task.IsBlock = _task.FileSize >= AirConfig.Shares.AWSBlockSize;
            }
            NSMutableData requestData = new NSMutableData();
            NSMutableUrlRequest request = new NSMutableUrlRequest();
                // Downloads replace this policy with ReloadIgnoringLocalCacheData below; uploads
                // keep it.
                request.CachePolicy = 0;
            request.TimeoutInterval = 20; //set request timeout

            // Start must be set before the auth request, because getRSCloudConfig contacts the
            // server only in Start status, and the connection at the end also starts only in that
            // status.
            onTaskUpdate(TaskStatusEnum.Start);

            if (_task.IsDownload)
            {
                string url = _task.Download_Url;
                request.CachePolicy = NSUrlRequestCachePolicy.ReloadIgnoringLocalCacheData;
                request.HttpMethod = "GET";
                request.Url = NSUrl.FromString(url);
                Log.Information("TaskAction->cloud download url: {0}", url);
            }
            else
            {
                Log.Information("TaskAction->start cloud upload file={0}, device={1}", _task.FileName, _task.Device.Name);

                request.HttpMethod = "POST";
                    JsonObject jHttpResult = null;
                    JsonObject dictUploadAuth = null;
                // Auth is requested for every single-form upload. A block upload asks only when no
                // valid cloud info is stored; otherwise it reuses the stored key and token.
                if (!_task.IsValid || !_task.IsBlock)
                {
                    jHttpResult = JsonParser.ParseString(getRSCloudConfig(_task));
                    // Success needs code 1, and only the first element of the data array is used.
                    // A null parse or any other code fails the task.
                    if (jHttpResult != null && jHttpResult.GetInt("code") == 1)
                    {
                        JsonArray jArray = jHttpResult.GetArray("data");
                        if (jArray != null && jArray.Count > 0)
                        {
                            dictUploadAuth = jArray[0] as JsonObject;
                            _task.Download_Url = dictUploadAuth.GetString("download_url", false);
                            _task.Thumb_Url = dictUploadAuth.GetString("thumb_url", false);
                            // expire_time is read as seconds and converted to local time.
                            _task.ExpireTime = DateTimeHelper.ToLocaltimeFromSeconds(dictUploadAuth.GetLong("expire_time"));

                            // If the file already on cloud
                            if (dictUploadAuth.GetInt("need_upload") == 0 &&
                                _task.Status != TaskStatusEnum.Cancel &&
                                _task.Status != TaskStatusEnum.Deleted)
                            {
                                // The server reports that no upload is needed, so the task
                                // completes at once with its download and thumbnail URLs set and
                                // no data is sent.
                                _task.SetComplete();
                                onTaskUpdate();
                                return;
                            }
                        }
                    }
                    else
                    {
                        onTaskUpdate(TaskStatusEnum.Failed);
                        return;
                    }
                }

                // Start task
                _startTime = DateTime.Now;
                // Resets the once-per-second progress throttle that conn_TaskUpdate uses.
                _dblSeconds = 0.0;

                // Block upload
                if (_task.IsBlock)
                {
                    // If task isn't initialized
                    if (!_task.IsValid && dictUploadAuth != null)
                    {
                        // The cloud type and its multipart info come from the same auth entry;
                        // IsValid is checked again after filling to decide whether a client can
                        // start.
                        _task.CloudType = dictUploadAuth.GetString("cloud", false);
                        var cloudType = _task.CloudType;
                        // Amazon
                        switch (cloudType)
                        {
                            case "a":
                                // multipart_data is Base64 XML. getAmazonCloudInfo fills bucket,
                                // key and upload ID, and leaves them unset if parsing fails, which
                                // fails the task here.
                                getAmazonCloudInfo(dictUploadAuth.GetString("multipart_data", false));
                                if (!_task.IsValid)
                                {
                                    onTaskUpdate(TaskStatusEnum.Failed);
                                }

                                break;
                            case "q":
                                if (!_task.IsValid)
                                {
                                    // For this type the key and token sit inside the nested data
                                    // object, not in multipart_data.
                                    JsonObject jData = dictUploadAuth["data"] as JsonObject;
                                    _task.CloudKey = jData.GetString("key", false);
                                    _task.CloudToken = jData.GetString("token", false);
                                }
                                break;
                                
                            default:
                                // An unknown cloud type fails the task.
                                onTaskUpdate(TaskStatusEnum.Failed);
                                break;
                        }
                    }

                    // Create Client
                    if (_task.IsValid)
                    {
                        // The client reports progress and end statuses through conn_TaskUpdate,
                        // which calls stopTask once an end status arrives.
                        _blkClient = new BlkputClient(_task, conn_TaskUpdate);
                        _blkClient.Start();
                    }

                    // Block uploads return here and never reach the NSUrlConnection code below.
                    return;
                } // end block upload

                    // Fills the multipart body and request URL, and stores the cloud key and token
                    // on the task.
                    getRSSingleUploadData(dictUploadAuth, ref requestData, ref request);
                if (requestData == null)
                {
                    _task.Status = TaskStatusEnum.Failed;
                }

                // Either end status stops the attempt here with a single notification.
                if (_task.Status == TaskStatusEnum.Failed ||
                    _task.Status == TaskStatusEnum.Completed)
                {
                    onTaskUpdate();
                    return;
                }

                request.Body = requestData;
                    
            } // end upload

            // Start connecting
            if (_task.Status == TaskStatusEnum.Start)
            {
                    // The delegate reports progress and completion back through conn_TaskUpdate;
                    // GatherData is handed on to it.
                    TBUrlConnectionDelegate connDelegate = new TBUrlConnectionDelegate(_task, conn_TaskUpdate,GatherData);
                    // NSUrlConnection schedules its delegate on the run loop of the thread that
                    // starts it; the main thread has a running run loop and the BackgroundWorker
                    // thread does not.
                    _invokeObject.BeginInvokeOnMainThread(delegate 
                    {
                        _conn = NSUrlConnection.FromRequest(request, connDelegate);
                        _conn.Start();
                    });
            }
            }
            catch (Exception e)
            {
                // Appended, not replaced, so errors from several attempts build up in task.Error.
                _task.Error += e.ToString() + "\n";
                onTaskUpdate(TaskStatusEnum.Failed);
                Log.Warning(e, "TaskAction.startCloudTask");
            }
        }

        /// <summary>
        /// Builds the remote-support upload-auth request, encrypts it with the Get_Persion_Key
        /// value, sends it with the session token and returns the decrypted JSON reply. Returns an
        /// empty string when the task is not in Start status, when the reply is empty, or on any
        /// exception, which is logged.
        /// </summary>
        string getRSCloudConfig(TaskInfo task)
        {
            string jsonResult = "";
            try
            {
                AirDevice device = task.Device;
                string apiUrl = AirSetting.UrlGetSOSUploadAuth;
                string accountId = Socket.User.AccountId;
                // An empty own device ID is sent as "0".
                string fromDeviceId = (Socket.DeviceID.IsEmpty()) ? "0" : Socket.DeviceID;
                string toDeviceId = device.DeviceID;
                string toDeviceType = (device.DeviceType == AirDeviceType.Phone) ? "100" : "400";
                AirTransferFrom transferType = task.Device.TransferFrom;

                JObject jObject = new JObject();

                Log.Information("TaskAction->start using cloud:{0}/{1}", task.FilePath, device == null ? "mail" : device.Name);

                // Lowercased extension without its dot: "Report.PDF" gives "pdf", and a name with
                // no extension gives an empty string, which is sent as "garrovik" below.
                string extension = Path.GetExtension(task.FileName).ToLower().TrimStart('.');

                jObject.Add("device_id", fromDeviceId);
                jObject.Add("account_id", accountId);          //GarroVikID
                jObject.Add("device_type", AirHelper.Device_Type);
                jObject.Add("multiple_part", task.IsBlock);    // use block way to upload : true or false
                jObject.Add("country", Socket.User.Country);   

                jObject.Add("from", accountId);   
                jObject.Add("to", toDeviceId);    
                jObject.Add("from_type", "200");   
                jObject.Add("to_type", toDeviceType);    
                jObject.Add("device_model", Socket.User.NickName);   
                jObject.Add("transfer_type", (int)transferType);   

                // The file hash is computed once and kept on the task, so retries do not hash the
                // file again.
                if (task.CloudHash.IsEmpty())
                    task.CloudHash = FileHelper.GetFileHash(task.FilePath);

                JArray jArray = new JArray();
                JObject dictFile = new JObject();

                dictFile.Add("filetype", extension.IsEmpty() ? "garrovik" : extension);
                // The file name is encrypted on its own here, and again as part of the whole
                // request below.
                dictFile.Add("filename", AirHelper.GetEncryptString(task.FileName, SeldeVia.Common.Get_Persion_Key));
                dictFile.Add("hash", task.CloudHash);
                dictFile.Add("size", task.FileSize);
                jArray.Add(dictFile);

                jObject.Add("file_list", jArray);

                // Serialized without indentation, then encrypted as a whole. The encrypted text
                // and the account ID are passed as format arguments 0 and 1 of the API URL.
                string strRequestInfo = AirHelper.GetEncryptString(jObject.ToString(Newtonsoft.Json.Formatting.None), SeldeVia.Common.Get_Persion_Key);

                string strPostUrl = string.Format(apiUrl, strRequestInfo, Socket.User.AccountId);

                Log.Information("TaskAction->start get upload auth: {0}", strPostUrl);

                jsonResult = string.Empty;
                // Only a task still in Start status contacts the server; a cancelled or failed
                // task gets an empty result.
                if (task.Status == TaskStatusEnum.Start)
                {
                    var authStart= DateTime.Now;
                    string strResult =  WebHelper.Shares
                                                .GetString(strPostUrl, Socket.SessionToken)
                                                .ToString();
                    var authEnd= DateTime.Now;
                    // Round-trip time of the auth request in milliseconds, stored on the task.
                    task.AuthCostTime = (int)(authEnd - authStart).TotalMilliseconds;

                    Log.Information("TaskAction->Upload auth ret: {0}", strResult);

                    if (string.IsNullOrEmpty(strResult))
                    {
                        return string.Empty;
                    }

                    jsonResult = AirHelper.GetDecryptString(strResult, SeldeVia.Common.Get_Persion_Key);

                    Log.Information("TaskAction->Upload auth: {0}", jsonResult);
                }
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "getCloudConfig");
            }

            return jsonResult;
        }

        /// <summary>
        /// Builds a multipart/form-data POST for a single-request upload. It reads the cloud type
        /// and nested data from the auth entry, adds the form fields for that type, sets the URL,
        /// records key and token on the task, and finally packs the file and fields into data. An
        /// exception is logged and leaves data and the request as far as they had been filled.
        /// </summary>
        void getRSSingleUploadData(JsonObject dictUploadAuth, 
                                   ref NSMutableData data,
                                   ref NSMutableUrlRequest request)
        {
            try
            {
                string cloud = dictUploadAuth.GetString("cloud", false);
                JsonObject dictData = dictUploadAuth.GetObject("data");

                _task.CloudType = cloud;
                // A new random boundary for each request; the same value goes into the header here
                // and into the body built at the end, so the two must stay paired.
                string boundary = SeldeVia.Common.RandomBoundary();
                request["Content-Type"] = "multipart/form-data; boundary=" + boundary;
                NameValueCollection formFields = new NameValueCollection();

                cloud = cloud.ToLower();
                // Sends token and x:key as form fields; the URL is the fixed AirSetting.UrlQiniu,
                // not one taken from the reply.
                if (cloud.Equals("q", StringComparison.OrdinalIgnoreCase))
                {
                    string token = dictData["token"].ToString();
                    string key = dictData["key"].ToString();

                    formFields.Add("token", token);
                    formFields.Add("x:key", key);
                    _task.CloudKey = key;
                    _task.CloudToken = token;
                    request.Url = NSUrl.FromString(AirSetting.UrlQiniu);
                }
                else if (cloud.Equals("a", StringComparison.OrdinalIgnoreCase))
                {
                    // Fill post variables
                    string url = dictData["form_action"].ToString();
                    // Each value is copied into a form field of the same meaning below;
                    // form_action becomes the request URL and the signature is stored as the
                    // task's cloud token.
                    string key = dictData["key"].ToString();
                    string acl = dictData["acl"].ToString();
                    string x_amz_credential = dictData["x_amz_credential"].ToString();
                    string x_amz_algorithm = dictData["x_amz_algorithm"].ToString();
                    string x_amz_date = dictData["x_amz_date"].ToString();
                    string policy = dictData["policy"].ToString();
                    string x_amz_signature = dictData["x_amz_signature"].ToString();
                    string success_action_redirect = dictData["success_action_redirect"].ToString();

                    formFields.Add("key", key);
                    formFields.Add("acl", acl);
                    formFields.Add("X-Amz-Credential", x_amz_credential);
                    formFields.Add("X-Amz-Algorithm", x_amz_algorithm);
                    formFields.Add("X-Amz-Date", x_amz_date);
                    formFields.Add("Policy", policy);
                    formFields.Add("X-Amz-Signature", x_amz_signature);
                    formFields.Add("success_action_redirect", success_action_redirect);
                    _task.CloudKey = key;
                    _task.CloudToken = x_amz_signature;
                    request.Url = NSUrl.FromString(url); 
                }
                else if (cloud.Equals("t", StringComparison.OrdinalIgnoreCase))
                {
                    // Here the form action URL also serves as the stored cloud key.
                    string token = dictData["token"].ToString();
                    string form_action = dictData["form_action"].ToString();

                    formFields.Add("token", token);
                    _task.CloudKey = form_action;
                    _task.CloudToken = token;
                    request.Url = NSUrl.FromString(form_action);
                }

                // A cloud type outside the three branches falls through with an empty form and no
                // URL set on the request.
                data = WebHelper.Shares.GetPostDataFromFile(_task.FilePath, formFields, boundary);
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "getSingleUploadData");
            }
        }

        #endregion

        /// <summary>
        /// Start Cloud Task
        /// </summary>
        void startCloudTask()
        {
            // Normal cloud transfer, built like startRSCloudTask with a different auth call and
            // reply shape. The reply is one object with cloud and data keys, a file size limit
            // applies, and HasCloudInfo decides whether a block upload can resume. Exceptions mark
            // the task Failed and append to task.Error.
            try
            {
                long maxFileSize = Socket.UserMaxFileSize;
                // Log file uploads always use blocks and skip the size limit.
                if (_task.TransferFrom == AirTransferFrom.LogFile)
                {
                    _task.IsBlock = true;
                    _task.SizeLimit = false;
                }
                else
                {
                    // The country branch below replaces this value, so the threshold in effect is
                    // QiniuBlockSize or AWSBlockSize.
                    _task.IsBlock = _task.FileSize > AirConfig.Shares.StartBlockSize;
                    if (Socket.User.Country.Compare("cn"))
                    {
                        // Strictly greater: a file of exactly QiniuBlockSize bytes goes as a
                        // single form upload.
                        _task.IsBlock = _task.FileSize > AirConfig.Shares.QiniuBlockSize;
                    }
                    else
                    {
                         _task.IsBlock = _task.FileSize > AirConfig.Shares.AWSBlockSize;
                    }
                }
                NSMutableData requestData = new NSMutableData();
                NSMutableUrlRequest request = new NSMutableUrlRequest();
                request.CachePolicy = 0;
                request.TimeoutInterval = 20; //set request timeout

                onTaskUpdate(TaskStatusEnum.Start);

                if (_task.IsDownload)
                {
                    string url = _task.Url;
                    request.CachePolicy = NSUrlRequestCachePolicy.ReloadIgnoringLocalCacheData;
                    request.HttpMethod = "GET";
                    request.Url = NSUrl.FromString(url);
                    Log.Debug("TaskAction->cloud download url: {0}", url);
                }
                else
                {
                    Log.Information("TaskAction->start cloud upload file={0}, device={1}", _task.FileName, _task.Device.Name);

                    _task.IsCloud = true;
                    // Fails with LengthLimit when the size limit is on and the file is larger than
                    // UserMaxFileSize; a file exactly at the limit passes.
                    if (_task.SizeLimit && _task.FileSize > maxFileSize)
                    {
                        onTaskUpdate(TaskStatusEnum.LengthLimit);
                        return;
                    }
                    request.HttpMethod = "POST";
                    JsonObject dictUploadAuth = null;
                    // Auth is skipped only for block uploads that already hold cloud info.
                    if (!_task.HasCloudInfo || !_task.IsBlock)
                    {
                        string jsonResult = getCloudConfig(_task);
                        dictUploadAuth = JsonParser.ParseString(jsonResult);
                        // A reply without cloud or data is not always an error: if
                        // JSonHelper.IsStatSuccess accepts the raw reply, the file is taken as
                        // already on the server.
                        if (dictUploadAuth == null ||
                        !dictUploadAuth.ContainsKey("cloud") || 
                        !dictUploadAuth.ContainsKey("data"))
                        {
                            // A Cancel or Deleted status is kept; only the notification below is
                            // sent.
                            if(_task.Status!=TaskStatusEnum.Cancel&&_task.Status!=TaskStatusEnum.Deleted){
                                if(JSonHelper.IsStatSuccess(jsonResult))
                                {
                                    Log.Information("TaskAction->the file already exists on cloud: {0}", _task.FileName);
                                    _task.SetComplete();
                                    // The expiry here is a fixed seven days from now, not a value
                                    // from the server.
                                    _task.ExpireTime = DateTime.Now.AddDays(7);
                                    _task.CloudType = dictUploadAuth.GetString("cloud", false);
                                    _task.CloudKey = dictUploadAuth.GetString("key", false);
                                }
                                else
                                {
                                    _task.Status = TaskStatusEnum.Failed;
                                }
                            }
                            onTaskUpdate();
                            return;
                        }
                    }

                    // Start task
                    _startTime = DateTime.Now;
                    _dblSeconds = 0.0;

                    // Records the cloud type before the block check; a resumed block upload has no
                    // auth reply and keeps its stored CloudType.
                    if (dictUploadAuth != null && dictUploadAuth.ContainsKey("cloud"))
                        _task.CloudType = dictUploadAuth.GetString("cloud", false);

                    // Block upload
                    if (_task.IsBlock)
                    {
                        // If task isn't initialized
                        if (!_task.HasCloudInfo)
                        {
                            string cloudType = _task.CloudType;
                            // Amazon
                            switch (cloudType)
                            {
                                case "a":
                                    // dictUploadAuth is set here: a task without cloud info always
                                    // went through the auth request above, which returns on a bad
                                    // reply.
                                    getAmazonCloudInfo(dictUploadAuth.GetString("multipart_data", false));
                                    if (!_task.HasCloudInfo)
                                    {
                                        onTaskUpdate(TaskStatusEnum.Failed);
                                    }

                                    break;
                                case "q":
                                    if (!_task.HasCloudInfo)
                                    {
                                        JsonObject jData = dictUploadAuth["data"] as JsonObject;
                                        _task.CloudKey = jData.GetString("key", false);
                                        _task.CloudToken = jData.GetString("token", false);
                                    }
                                    break;

                                default:
                                    onTaskUpdate(TaskStatusEnum.Failed);
                                    break;
                            }
                        }

                        // Create Client
                        if (_task.HasCloudInfo)
                        {
                            // Here the handler is attached through the TaskUpdate event instead of
                            // being passed to the constructor.
                            _blkClient = new BlkputClient(_task);
                            _blkClient.TaskUpdate += conn_TaskUpdate;
                            _blkClient.Start();
                        }

                        return;
                    } // end block upload

                    // dictUploadAuth is set here as well, because single-form uploads always take
                    // the auth branch above and return if it fails.
                    getSingleUploadData(dictUploadAuth, ref requestData, ref request);
                    if (requestData == null)
                    {
                        _task.Status = TaskStatusEnum.Failed;
                    }

                    if (_task.Status == TaskStatusEnum.Failed ||
                        _task.Status == TaskStatusEnum.Completed)
                    {
                        onTaskUpdate();
                        return;
                    }

                    request.Body = requestData;
                    
                } // end upload

                // Start connecting
                if (_task.Status == TaskStatusEnum.Start)
                {
                    Log.Debug("TaskAction.startCloudTask->filename:{0},url:{1},isdownload:{2},device:{3}", _task.FileName,request.Url,
                        _task.IsDownload, (_task.Device!=null)?_task.Device.Name:"");
                    // Unlike the remote-support path, GatherData is not passed and the handler is
                    // attached through the event.
                    TBUrlConnectionDelegate connDelegate = new TBUrlConnectionDelegate(_task);
                    connDelegate.TaskUpdate += conn_TaskUpdate;

                    // Created and started on the main thread, for the run-loop reason given in
                    // startRSCloudTask.
                    _invokeObject.BeginInvokeOnMainThread(delegate 
                    {
                        _conn = NSUrlConnection.FromRequest(request, connDelegate);
                        _conn.Start();
                    });
                }
            }
            catch (Exception e)
            {
                _task.Error += e.ToString() + "\n";
                onTaskUpdate(TaskStatusEnum.Failed);
                Log.Warning(e, "TaskAction.startCloudTask");
            }
        }

        /// <summary>
        /// Socket transfer file task
        /// </summary>
        bool startSocketTask(Socket client, string path, TaskType type)
        {
            // Sends one item over a socket that is already connected: a length-prefixed JSON
            // header, a 4-byte reply, and for real files the file bytes followed by a second
            // 4-byte confirmation. It is called once for a single file, and once per folder entry
            // by startDirectoryTask on a shared socket. Returns true only when the receiver
            // accepted the item; for File and FolderEnd it also sets the final status.
            bool isSuccess = false;

            try
            {
                // Start is announced once per transfer, for a single file or at the folder-start
                // entry, not for each file inside a folder.
                if (type == TaskType.File || type == TaskType.FolderStart)
                {
                    onTaskUpdate(TaskStatusEnum.Start);
                }

                // Folder entries are paths that begin with the folder name, and that prefix is
                // replaced by the folder's full path. FilePath "/data/Photos", FileName "Photos"
                // and entry "Photos/a.jpg" give "/data/Photos/a.jpg".
                string fullpath = (type == TaskType.File)
                                  ? path
                                  : _task.FilePath + path.Substring(_task.FileName.Length);

                FileInfo file = new FileInfo(fullpath);

                // Any path that is not an existing file counts as a directory; only the header is
                // sent for it, with no bytes.
                bool isDirectory = !file.Exists;
                string accountId = string.Empty;
                string friendDeviceId = string.Empty;

                // Start transfer
                if (Socket.IsValid())
                {
                    accountId = Socket.User.AccountId;
                    friendDeviceId = Socket.DeviceID;
                }

                JObject deviceInfo = new JObject();
                deviceInfo.Add("channel_id", _task.TransferFrom == AirTransferFrom.Email ? accountId : friendDeviceId); // 对方账户ID，比如邮件、好友、Kiosk、nearby等，都是发送方ID
                deviceInfo.Add("device_id", friendDeviceId);        // 这个需要我们自己产生的亲友设备ID
                deviceInfo.Add("batch_id", _task.BatchIdentity.ToLong()); // 批量传输ID UUID
                deviceInfo.Add("file_name", (type == TaskType.File ? file.Name : path));
                // The folder-start entry announces the total folder size, other directory entries
                // send 0, and files send their own length.
                deviceInfo.Add("file_length", isDirectory ? (type == TaskType.FolderStart ? _task.FileSize : 0) : file.Length); // 传输文件大小
                deviceInfo.Add("device_type", 3);
                deviceInfo.Add("transfer_from", (int)_task.TransferFrom);     // 对方设备来源  TransFrom
                deviceInfo.Add("type", (int)type);         // 类型的标志（文件夹开始传输、文件夹里文件开始传输，文件夹里文件传输结束，文件夹传输完毕，单个文件开始传输，单个文件传输结束）
                deviceInfo.Add("is_dir", isDirectory ? 1 : 0);     // 是否是文件夹
                deviceInfo.Add("total_length", _task.FileSize);    // 目前是所有传输文件的大小多单个文件大小
                deviceInfo.Add("unique_id", _task.Identify.ToLong());    // 任何文件的Identify ID 数值16位，与parent_id  = 0 合起来，区分数据。IDENTIFY字段包括，每一个文件都有流水号（包括父子文件）直传中，不包含顶层文件夹。LessPC，需要送过来。
                deviceInfo.Add("device_model", SeldeVia.Common.GetComputerName()); 
                deviceInfo.Add("verify_status", _task.IsCancelled ? 5 : _task.IsNearbyRetry ? 6 : 4);
                // 5. 取消， 6. retry, 4. First

                string jsonString = deviceInfo.ToString(); 
                // Framing is a 4-byte length followed by the UTF-8 JSON. BitConverter gives host
                // byte order, and the reverse makes it big-endian on little-endian hosts, so a
                // 300-byte header goes out as 00 00 01 2C.
                byte[] buffer = Encoding.UTF8.GetBytes(jsonString);
                int headerLength = buffer.Length;
                byte[] bytesHeaderLen = System.BitConverter.GetBytes(headerLength);
                Array.Reverse(bytesHeaderLen);
                client.Send(bytesHeaderLen, 0, bytesHeaderLen.Length, SocketFlags.None);
                Log.Information("TaskAction->lan upload send header length: {0} after", headerLength);
                client.Send(buffer, 0, buffer.Length, SocketFlags.None);
                Log.Information("TaskAction->lan upload send header:{0} after", jsonString);

                // Receive header.   2 for SUCCESS, 3 for TRANSFERING, 4 for INVALID, 5 for NOTENOUGH
                byte[] recvHeaderBuffer = new byte[4];
                // Reads one 4-byte big-endian status code, reversed again to decode it. It blocks
                // up to the 20-second receive timeout set in createSocket; a timeout throws and
                // ends in the SocketFailed catch below.
                client.Receive(recvHeaderBuffer, 0, recvHeaderBuffer.Length, SocketFlags.None);
                Array.Reverse(recvHeaderBuffer);
                TaskReplyType replyType = (TaskReplyType)System.BitConverter.ToInt32(recvHeaderBuffer, 0);
                Log.Information("TaskAction->replyType: {0}, recvHeaderBuffer.Length: {1} task: {2}", replyType, recvHeaderBuffer.Length, fullpath);
                // Each refusal maps to its own task status and none is retried here;
                // NotEnoughSpace also sets the task flag that makes startDirectoryTask stop.
                if (replyType != TaskReplyType.Success)
                {
                    // Not enough space, Don't need retry
                    if (replyType == TaskReplyType.NotEnoughSpace)
                    {
                        _task.NotEnoughSpace = true;
                        onTaskUpdate(TaskStatusEnum.SocketFailed);
                    }
                    else if (replyType == TaskReplyType.Verifying)
                    {
                        onTaskUpdate(TaskStatusEnum.SocketFailed);
                    }
                    else if (replyType == TaskReplyType.Cancelled)
                    {
                        onTaskUpdate(TaskStatusEnum.CancelledByOther);
                    }
                    else if (replyType == TaskReplyType.NotPermissions)
                    {
                        onTaskUpdate(TaskStatusEnum.NotPermissions);
                    }
                    else if (replyType == TaskReplyType.NotRemoteAccess)
                    {
                        onTaskUpdate(TaskStatusEnum.NotRemoteAccess);
                    }
                    else
                    {
                        onTaskUpdate(TaskStatusEnum.Failed);
                    }
                    return false;
                }

                // The receiver accepted the header; for a cancelled task or a directory entry that
                // is the whole exchange.
                isSuccess = true;

                // Cancel
                if (_task.IsCancelled)
                {
                    // The header's verify_status already told the receiver about the cancel, so no
                    // data follows.
                    return true;
                }

                if (!isDirectory)
                {
                    Log.Information("TaskAction->lan upload start send file:{0} ", fullpath);
                    isSuccess = false;
                    _dblSeconds = 0.0;

                    long sentLength = 0;
                    long gotLength = 0;
                    // Progress is measured against the task's FileSize, which for folders is the
                    // total of all children. ProgressSize keeps growing across files, so folder
                    // progress is for the whole folder.
                    long totalLength = _task.FileSize;
                    int bufferSize = AirConfig.Shares.TransferBufferSize;
                    try
                    {
                        using (FileStream fsRead = new FileStream(fullpath, FileMode.Open, FileAccess.Read, FileShare.Read))
                        {
                            // TransferBufferSize counts kilobytes: a value of 64 gives a
                            // 65536-byte buffer.
                            byte[] fileBuffer = new byte[1024 * bufferSize];
                            while (true)
                            {
                                // Checked before each chunk; Cancel or Deleted aborts without
                                // reading the final confirmation.
                                if (_task.Status == TaskStatusEnum.Cancel || _task.Status == TaskStatusEnum.Deleted)
                                    return false;
    
                                // Resume break point
                                if (gotLength != sentLength && gotLength <= fsRead.Length)
                                {
                                    sentLength = gotLength;
                                    fsRead.Seek(gotLength, SeekOrigin.Begin);
                                }
    
                                int read = fsRead.Read(fileBuffer, 0, fileBuffer.Length);
                                if (read <= 0)
                                {
                                    Log.Information("TaskAction.startSocketTask->file stream read {0} count = 0", fullpath);
                                    break;
                                }
    
                                // ProgressSize advances by the bytes actually sent, not the bytes
                                // read.
                                sentLength += read;
                                int sent = client.Send(fileBuffer, 0, read, SocketFlags.None);
                                gotLength += sent;
                                _task.ProgressSize += sent;
    
                                double costSeconds = DateTimeHelper.GetCostSeconds(_startTime);
                                // At most one progress report per elapsed second. With 52428800 of
                                // 209715200 bytes sent the value is 25, and after 10 s the speed
                                // is 5242880 bytes per second before formatting.
                                if (costSeconds - _dblSeconds >= 1)
                                {
                                    _dblSeconds = costSeconds;
                                    int progressValue = (int)(_task.ProgressSize * 100 / totalLength); // progress value
                                    double progressSpeed = _task.ProgressSize / costSeconds; // progress speed
                                    _task.ProgressValue = progressValue;
                                    _task.Speed = FileHelper.FormatFileSizeForSpeed((long)progressSpeed) + "/s";
                                    if (_task.IsNotCancel)
                                    {
                                        onTaskUpdate();
                                    }
                                }
                            }
                        }
                        // Skipped for a cancelled task, which leaves isSuccess false.
                        if (_task.Status != TaskStatusEnum.Cancel)
                        {
                            try
                            {
                                // Receive header.   2 for SUCCESS, 5 for UNAUTHORIZED
                                byte[] arrRecv = new byte[4];
                                client.Receive(arrRecv, 0, arrRecv.Length, SocketFlags.None);
                                Array.Reverse(arrRecv);
                                replyType = (TaskReplyType)System.BitConverter.ToInt32(arrRecv, 0);
                                Log.Information("TaskAction->replyType: {0}, arrRecv.Length: {1}, file: {2}", replyType, arrRecv.Length, fullpath);
                            }
                            catch (SocketException e)
                            {
                                if (client != null)
                                    Log.Information("TaskAction.startSocketTask.Receive.Receipt error -> Connected = {0}", client.Connected);
                                Log.Warning(e, "TaskAction.startSocketTask.Receipt");
                                replyType = TaskReplyType.Fail;
                            }
                            // A file counts as sent only if the receiver confirms with a second
                            // reply after the data. A receive error counts as a failure.
                            isSuccess = (replyType == TaskReplyType.Success);
                        }
                    }
                    catch (Exception e)
                    {
                        // File or socket errors during the send end here with isSuccess false,
                        // which the code below turns into Failed for a single file.
                        Log.Warning(e.ToString(), "TaskAction.startSocketTask");
                    }
                } // If the task is file

                // Folder entries report no status of their own; startDirectoryTask decides from
                // the return value.
                if (isSuccess == false)
                {
                    if (type == TaskType.File)
                    {
                        onTaskUpdate(TaskStatusEnum.Failed);
                    }
                }
                else if (type == TaskType.File || type == TaskType.FolderEnd)
                {
                    // A successful FolderEnd marks the whole folder Completed.
                    onTaskUpdate(TaskStatusEnum.Completed);
                }
            }
            catch (Exception e)
            {
                // Errors outside the file-send block, such as in the header exchange, report
                // SocketFailed; the method returns whatever isSuccess held at that point.
                onTaskUpdate(TaskStatusEnum.SocketFailed);
                Log.Information("TaskAction.startSocketTask-> send file {0} fail", _task.FilePath);
                Log.Warning(e, "TaskAction.startSocketTask");
            }

            return isSuccess;
        }

        /// <summary>
        /// Sends a text message to the device as one header over a new socket and reads one reply.
        /// The task is marked Completed and passed to Socket.OnTextCallBack before sending. On
        /// failure, Nearby tasks are passed again as Failed, and all others go to Socket.SendText
        /// on a separate thread.
        /// </summary>
        void startTextTask()
        {
            AirConfig.Shares.AddFileNotifyFilter(_task.Device.DeviceID, _task.Body);
            _task.Status = TaskStatusEnum.Completed;
            Socket.OnTextCallBack(_task);

            bool isSuccess = false;


            Socket socket = null;
            try
            {
                socket = createSocket(_task.Device.NetOption.IPAddress, _task.Device.NetOption.FilePort, 5000);
                // createSocket returns the socket even when it is not connected; an unconnected
                // socket goes straight to the failure handling in finally.
                if (socket.Connected)
                {
                    string accountId = string.Empty;
                    string friendDeviceId = string.Empty;
                    var mail = string.Empty;
                    var nickName = string.Empty;

                    accountId = Socket.User.AccountId;
                    friendDeviceId = Socket.DeviceID;
                    mail=Socket.User.Account;
                    nickName = Socket.User.NickName;
                    // Sender details, nested in the header as device_info.
                    JObject loginUser = new JObject();
                    loginUser.Add("account_id", accountId);
                    loginUser.Add("mail", mail);
                    loginUser.Add("nick_name", nickName);
                    loginUser.Add("name", SeldeVia.Common.GetComputerName());
                    loginUser.Add("model", "Mac");
                    loginUser.Add("local_ip", SeldeVia.Common.GetIPAddress());
                    loginUser.Add("local_port", AirFileServer.FILE_SERVER_PORT.ToInt32());

                    JObject deviceInfo = new JObject();
                    deviceInfo.Add("channel_id", accountId);        // 自己的账户ID， SeldeVia.User.UserID
                    deviceInfo.Add("unique_device_id", friendDeviceId);    // Socket Connected后 Friend.DeviceID   HostID 可以先传个参考值
                    deviceInfo.Add("device_type", 3);
                    deviceInfo.Add("type", 4);  //Text
                    deviceInfo.Add("transfer_from", (int)_task.TransferFrom);  // transferType发送的  TransFrom 目前发送端
                    deviceInfo.Add("bid", _task.Identify.ToLong());  // 任何文件的Identify ID 数值16位，与parent_id   
                    deviceInfo.Add("ver", SeldeVia.Common.GetVersionNumber());
                    deviceInfo.Add("device_info", loginUser);
                    JObject body = new JObject();
                    body.Add("device_model", SeldeVia.Common.GetComputerName());
                    body.Add("msg", _task.Body);
                    body.Add("command_type", 0);
                    // The body is embedded as a JSON string, not as a nested object, so the
                    // receiver must parse it a second time.
                    deviceInfo.Add("body", body.ToString());

                    string jsonString = deviceInfo.ToString(); 
                    byte[] buffer = Encoding.UTF8.GetBytes(jsonString);
                    int headerLength = buffer.Length;
                    byte[] bytesHeaderLen = System.BitConverter.GetBytes(headerLength);
                    // Same framing as file headers: a big-endian 4-byte length, then the UTF-8
                    // JSON.
                    Array.Reverse(bytesHeaderLen);
                    socket.Send(bytesHeaderLen, 0, bytesHeaderLen.Length, SocketFlags.None);
                    Log.Information("TaskAction->lan text send header length: {0} ", headerLength);
                    socket.Send(buffer, 0, buffer.Length, SocketFlags.None);
                    Log.Information("TaskAction->lan text send header: {0} ", jsonString);

                    byte[] recvHeaderBuffer = new byte[4];
                    socket.Receive(recvHeaderBuffer, 0, recvHeaderBuffer.Length, SocketFlags.None);
                    Array.Reverse(recvHeaderBuffer);
                    TaskReplyType replyType = (TaskReplyType)System.BitConverter.ToInt32(recvHeaderBuffer, 0);
                    Log.Information("TaskAction->replyType: {0}, recvHeaderBuffer.Length: {1}", replyType, recvHeaderBuffer.Length);
                    // Only a Success reply counts; no further data follows for text.
                    isSuccess = (replyType == TaskReplyType.Success);
                }
            }
            catch (Exception e)
            {
                Log.Warning(e, "startTextSocket");
            }
            finally
            {
                if (socket != null && socket.Connected)
                {
                    socket.Close();
                }
                // Runs after every outcome, exceptions included, so a failed send always gets its
                // fallback when Socket is set.
                if (!isSuccess && Socket != null)
                {
                    if (_task.TransferFrom == AirTransferFrom.Nearby)
                    {
                        _task.Status = TaskStatusEnum.Failed;
                        Socket.OnTextCallBack(_task);
                    }
                    else
                    {
                        Log.Information("TaskAction.startTextTask->text task send failed, will send text with push");
                        // The fallback runs on its own thread, so this worker does not wait for
                        // it.
                        ThreadManager.Shares.Start("TaskAction.startTextTask", () =>
                            {
                                Socket.SendText(_task);
                            });
                    }
                }
            }
        }

        /// <summary>
        /// Sends a folder over one socket as a series of entries: folder start, one entry per
        /// child, then folder end, stopping at the first failure. Child paths and the total size
        /// are computed on first use and kept on the task, so a retry reuses them.
        /// </summary>
        void startDirectoryTask(AirDevice dev)
        {
            try
            {
                Log.Information("TaskAction.startDirectoryTask->try connected socket: {0}", _task.FileName);
                // Start task
                _startTime = DateTime.Now;
                onTaskUpdate(TaskStatusEnum.Start);
                Socket socket = createSocket(dev.NetOption.IPAddress, dev.NetOption.FilePort, 5000);
                // On connect failure the task is flagged as cloud, with retries disallowed, before
                // it fails.
                if (socket == null || !socket.Connected)
                {
                        _task.IsCloud = true;
                        _task.AllowsRetry = false;
                        onTaskUpdate(TaskStatusEnum.Failed);
                    return;
                }

                if (_task.Children == null)
                {
                    List<string> children = new List<string>();
                    // GetChildrenPath fills the list and returns the total size, which becomes the
                    // task's FileSize and the base for progress.
                    _task.FileSize = FileHelper.GetChildrenPath(ref children, _task.FilePath, null);
                    _task.Children = children;
                }

                // Runs Count + 1 times. With children [c0, c1, c2], i=0 sends c0 as FolderStart,
                // i=1 and i=2 send c1 and c2 as FolderTransfer, and i=3 sends c0 again as
                // FolderEnd.
                for (int i = 0; i <= _task.Children.Count; i++)
                {
                    bool isSuccess = false;
                    // Stops between entries once the task is cancelled or has already failed.
                    if (_task.Status == TaskStatusEnum.Cancel || _task.Status == TaskStatusEnum.Failed)
                    {
                        Log.Information("TaskAction.startDirectoryTask -> the directory task is terminated");
                        break;
                    }
                    // A dropped connection leaves isSuccess false and ends the loop as a failure.
                    if(socket.Connected)
                    {
                        if (i == 0 || i == _task.Children.Count)
                        {
                            isSuccess = startSocketTask(socket, _task.Children[0], (i == 0 ? TaskType.FolderStart : TaskType.FolderEnd));
                        }
                        else
                        {
                            isSuccess = startSocketTask(socket, _task.Children[i], TaskType.FolderTransfer);
                        } 
                    }
                    if (isSuccess == false)
                    {
                        // NotEnoughSpace and CancelledByOther already carry their own status from
                        // startSocketTask, so Failed does not overwrite them.
                        if (_task.NotEnoughSpace)
                        {
                            Log.Information("TaskAction.startDirectoryTask->the device not enough space.");
                            break;
                        }

                        if (_task.Status == TaskStatusEnum.CancelledByOther)
                            break;
                        
                        Log.Information("TaskAction.startDirectoryTask -> the directory task is failed");
                        onTaskUpdate(TaskStatusEnum.Failed);
                        break;
                    }
                }
                Log.Information("TaskAction.startDirectoryTask->sent directory end");
                socket.Close();
            }
            catch (Exception e)
            {
                Log.Warning(e, "TaskAction.startDirectoryTask");
            }
        }

        /// <summary>
        /// Reverse order to Cancel: tears down first, then reports Failed if onTaskUpdate accepts
        /// it.
        /// </summary>
        public void Stop()
        {
            stopTask();
            onTaskUpdate(TaskStatusEnum.Failed);
        }


        // =========================== Private Functions ===========================
        #region - Private Methods -

        private void stopTask()
        {
            // Each handle is stopped and then nulled, so a later call, for example from Cancel and
            // then conn_TaskUpdate, finds nothing left to stop. Socket transfers are not stopped
            // here.
            if (_conn != null)
            {
                // Cancel comes before Dispose, so the connection stops sending delegate callbacks
                // before its native object is released.
                _conn.Cancel();
                _conn.Dispose();
                _conn = null;
            }
            if (_blkClient != null)
            {
                _blkClient.Stop();
                _blkClient = null;
            }
        }

        /// <summary>
        /// Creates an IPv4 TCP socket with 1 MiB send and receive buffers (30720 bytes if the
        /// platform refuses), blocking mode and 20-second send and receive timeouts. It then starts
        /// an asynchronous connect and waits at most timeout milliseconds. The socket is returned
        /// whether or not the connect finished or succeeded, so callers check Connected.
        /// </summary>
        private Socket createSocket(string ipaddress, int port, int timeout)
        {
            int sizeSend = AirConfig.Shares.TransferBufferSize;
            Log.Information("TaskAction->try to connect socket (ip : {0}, port : {1})", ipaddress, port);
            Socket socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
            try
            {
                socket.SendBufferSize = 1048576; // 1024 * 1024
            }
            catch (Exception e)
            {
                socket.SendBufferSize = 30720;
                Log.Warning(e.ToString(), "createSocket.SendBufferSize");
            }
            try
            {
                socket.ReceiveBufferSize = 1048576; // 1024 * 1024
            }
            catch (Exception le)
            {
                socket.ReceiveBufferSize = 30720;
                Log.Warning(le.ToString(), "createSocket.ReceiveBufferSize");
            }

            socket.ReceiveTimeout = 20000;
            socket.SendTimeout = 20000;
            socket.Blocking = true;

            try
            {
                ManualResetEvent waitEvent = new ManualResetEvent(false);
                // The callback only wakes the waiting thread; success or failure is read later
                // from socket.Connected.
                socket.BeginConnect(ipaddress, port, (IAsyncResult ar) =>
                    {
                        waitEvent.Set();
                    }, null);
                // If the timeout runs out first, the method returns while the connect may still be
                // in progress.
                waitEvent.WaitOne(timeout);
            }
            catch (Exception e)
            {
                Log.Warning(e, "TaskManager.TaskAction.CreateSocket");
            }

            return socket;
        }

        /// <summary>
        /// Shared handler for events from TBUrlConnectionDelegate and BlkputClient. During an
        /// upload in Start status, each event's BytesWritten is added to ProgressSize and progress
        /// is recomputed at most once per second; other events are passed on while the task is not
        /// cancelled. Any end status in the event tears down the connection and block client.
        /// </summary>
        private void conn_TaskUpdate(TaskInfo task, EventArgs e)
        {
            if (_task.IsDownload == false && task.Status == TaskStatusEnum.Start)
            {
                _task.ProgressSize += task.BytesWritten;
                double costTime = DateTimeHelper.GetCostSeconds(_startTime);
                if (costTime - _dblSeconds >= 1)
                {
                    _dblSeconds = costTime;
                    // Counts bytes from blocks finished earlier (CompleteBlockSize) plus bytes
                    // sent in this run: 30 MB earlier and 20 MB now, of 100 MB, gives 50.
                    _task.ProgressValue = (int)((_task.ProgressSize + _task.CompleteBlockSize) * 100 / (_task.FileSize));
                    // Speed uses only this run's bytes. costTime is at least 1 here, because the
                    // throttle needs a one-second gap from _dblSeconds, which starts at 0, so the
                    // long division never divides by zero.
                    _task.Speed = FileHelper.FormatFileSizeForSpeed(_task.ProgressSize / (long)costTime) + "/s";
                    onTaskUpdate();
                }
            }
            else if (_task.IsNotCancel)
            {
                onTaskUpdate();
            }
            // Checked on every event after it is passed on, so listeners see the final status
            // before teardown.
            if (task.Status == TaskStatusEnum.Completed ||
                task.Status == TaskStatusEnum.Failed ||
                task.Status == TaskStatusEnum.Cancel ||
                task.Status == TaskStatusEnum.Deleted)
            {
                stopTask();
            }
        }


        /// <summary>
        /// Writes the status and raises the event only while _task.IsNotCancel holds; otherwise the
        /// call does nothing.
        /// </summary>
        private void onTaskUpdate(TaskStatusEnum status)
        {
            if (_task.IsNotCancel)
            {
                _task.Status = status;
                onTaskUpdate();
            }
        }

        /// <summary>
        /// Raises TaskUpdate on the calling thread with no marshalling, so handlers may run on the
        /// worker thread or the main thread.
        /// </summary>
        private void onTaskUpdate()
        {
            if (TaskUpdate != null)
                TaskUpdate(_task, EventArgs.Empty);
        }

        /// <summary>
        /// Decodes Base64 into UTF-8 XML and copies the Bucket, Key and UploadId children of the
        /// second top-level node into CloudBucket, CloudKey and CloudToken. Other elements are
        /// ignored, and an empty input does nothing. A decode or parse error is logged and leaves
        /// the task fields unchanged, which callers detect by checking the task again.
        /// </summary>
        private void getAmazonCloudInfo(string strInfo)
        {
            if (strInfo.IsNotEmpty())
            {
                try
                {
                    XmlDocument doc = new XmlDocument();
                    doc.LoadXml(Encoding.UTF8.GetString(Convert.FromBase64String(strInfo)));
                    // Index 1 skips the first top-level node, such as an XML declaration.
                    XmlNodeList nodeList = doc.ChildNodes[1].ChildNodes;
                    foreach (XmlNode node in nodeList)
                    {
                        string key = node.Name;
                        string value = node.InnerText;
                        switch (key)
                        {
                            case "Bucket":
                                _task.CloudBucket = value;
                                break;
                            case "Key":
                                _task.CloudKey = value;
                                break;
                            case "UploadId":
                                _task.CloudToken = value;
                                break;
                        }
                    }
                }
                catch (Exception e)
                {
                    Log.Warning(e, "getAmazonCloudInfo");
                }
            }
        }
        

        /// <summary>
        /// Builds the normal upload-auth request, encrypts it, puts it into the auth URL and, while
        /// the task is in Start status, fetches and decrypts the reply. Log file uploads go to the
        /// feedback URL with a plain file name, a random key and the feedback ID. Other uploads
        /// send an encrypted name, the file hash, and sender and receiver details. Returns an empty
        /// string when not in Start status, on an empty reply, or on any exception.
        /// </summary>
        string getCloudConfig(TaskInfo task)
        {
            string jsonResult = "";
            try
            {
                AirDevice device = task.Device;
                // A device whose ID compares to "fc.email" is treated as mail: the target device
                // ID and type are sent as "-1" and the transfer type as Email.
                bool isMail = device.DeviceID.Compare("fc.email");
                string accountId = Socket.User.AccountId;
                string toDeviceId = isMail ? "-1" : device.DeviceID;
                // Friend devices are sent with type "000"; all others are typed by their device
                // type.
                string toDeviceType = isMail ? "-1" : device.TransferFrom == AirTransferFrom.Friend ? "000"
                                                      : (device.DeviceType == AirDeviceType.Phone) ? "100" : "400";
                AirTransferFrom transferType = isMail ? AirTransferFrom.Email : task.Device.TransferFrom;
                string apiUrl = (task.TransferFrom == AirTransferFrom.LogFile) ? AirSetting.UrlFeedbackAuth
                    : AirSetting.UrlGetUploadAuth;

                JObject jObject = new JObject();

                Log.Information("TaskAction->start using cloud:{0}/{1}", task.FilePath, device == null ? "mail" : device.Name);

                string extension = Path.GetExtension(task.FileName).ToLower().TrimStart('.');
                jObject.Add("filetype", extension.IsEmpty() ? "garrovik" : extension);
                jObject.Add("account_id", accountId);
                jObject.Add("device_type", AirHelper.Device_Type);
                jObject.Add("multiple_part", task.IsBlock);    // use block way to upload : true or false

                // Log file only
                if (task.TransferFrom == AirTransferFrom.LogFile)
                {
                    jObject.Add("filename", task.FileName); ;
                    // A new random key for each request, written as 32 hex digits with no hyphens
                    // by format "N".
                    jObject.Add("key", Guid.NewGuid().ToString("N"));
                    jObject.Add("feedback_id", task.FeedbackId);
                }
                // Normal send file
                else
                {
                    jObject.Add("filename", AirHelper.GetEncryptString(task.FileName));
                    jObject.Add("country", Socket.User.Country);   
                    jObject.Add("from", accountId);   
                    jObject.Add("to", toDeviceId);    
                    jObject.Add("size", task.FileSize);
                    jObject.Add("from_type", "200");   
                    jObject.Add("to_type", toDeviceType);    
                    // The hash is computed again on every call here, unlike the cached CloudHash
                    // in the remote-support path.
                    jObject.Add("hash", FileHelper.GetFileHash(task.FilePath));
                    jObject.Add("device_model", Socket.User.NickName);   
                    jObject.Add("transfer_type", (int)transferType);   
                }

                // APN necessary params
                if (device.DeviceType == AirDeviceType.iPhone || device.DeviceType == AirDeviceType.iPad)
                {
                    // iPhone and iPad receivers get push-notification fields; only iPhones also
                    // get the device token.
                    jObject.Add("isapn", 1);  
                    string apnmsg = string.Empty;
                    JsonObject apnObject = new JsonObject();
                    apnObject.Add("loc-key", "APNs_New_File");

                    apnmsg = JsonParser.SaveString(apnObject);
                    jObject.Add("apnmsg", apnmsg);

                    if (device.DeviceType == AirDeviceType.iPhone)
                        jObject.Add("apn_id", device.ApnsToken);
                }
                // The whole request is encrypted as one string and passed as format argument 0 of
                // the auth URL.
                string postBody = AirHelper.GetEncryptString(jObject.ToString(Newtonsoft.Json.Formatting.None));

                string strPostUrl = string.Format(apiUrl, postBody);

                Log.Debug("TaskAction->start get upload auth: {0}", strPostUrl);
                jsonResult = string.Empty;
                if (task.Status == TaskStatusEnum.Start)
                {
                    
                    var authStart= DateTime.Now;
                   string strResult =  WebHelper.Shares
                                          .GetString(strPostUrl, Socket.SessionToken)
                        .ToString();
                    var authEnd= DateTime.Now;
                    task.AuthCostTime = (int)(authEnd - authStart).TotalMilliseconds;

                    Log.Debug("TaskAction->Upload auth ret: {0}", strResult);

                    if (string.IsNullOrEmpty(strResult))
                    {
                        return string.Empty; 
                    }

                    jsonResult = AirHelper.GetDecryptString(strResult);
                    
                    Log.Debug("TaskAction->Upload auth: {0}", jsonResult);
                }
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "getCloudConfig");
            }

            return jsonResult;
        }

       
        /// <summary>
        /// Builds the same form as getRSSingleUploadData, but reads cloud and data through the
        /// indexer, so a reply without them throws and is logged. On any exception, data keeps the
        /// value the caller passed in.
        /// </summary>
        private void getSingleUploadData(JsonObject dictUploadAuth, ref NSMutableData data, ref NSMutableUrlRequest request)
        {
            try
            {
                JsonObject dictData = dictUploadAuth["data"] as JsonObject;

                string cloud = dictUploadAuth["cloud"].ToString();
                _task.CloudType = cloud;
                string boundary = SeldeVia.Common.RandomBoundary();
                request["Content-Type"] = "multipart/form-data; boundary=" + boundary;
                NameValueCollection formFields = new NameValueCollection();

                cloud = cloud.ToLower();
                if (cloud.Equals("q", StringComparison.OrdinalIgnoreCase))
                {
                    // Fill post variables
                    string token = dictData["token"].ToString();
                    string key = dictData["key"].ToString();

                    formFields.Add("token", token);
                    formFields.Add("x:key", key);
                    _task.CloudKey = key;
                    _task.CloudToken = token;
                    request.Url = NSUrl.FromString(AirSetting.UrlQiniu);
                }
                else if (cloud.Equals("a", StringComparison.OrdinalIgnoreCase))
                {
                    // Fill post variables
                    string url = dictData["form_action"].ToString();
                    string key = dictData["key"].ToString();
                    string acl = dictData["acl"].ToString();
                    string x_amz_credential = dictData["x_amz_credential"].ToString();
                    string x_amz_algorithm = dictData["x_amz_algorithm"].ToString();
                    string x_amz_date = dictData["x_amz_date"].ToString();
                    string policy = dictData["policy"].ToString();
                    string x_amz_signature = dictData["x_amz_signature"].ToString();
                    string success_action_redirect = dictData["success_action_redirect"].ToString();

                    formFields.Add("key", key);
                    formFields.Add("acl", acl);
                    formFields.Add("X-Amz-Credential", x_amz_credential);
                    formFields.Add("X-Amz-Algorithm", x_amz_algorithm);
                    formFields.Add("X-Amz-Date", x_amz_date);
                    formFields.Add("Policy", policy);
                    formFields.Add("X-Amz-Signature", x_amz_signature);
                    formFields.Add("success_action_redirect", success_action_redirect);
                    _task.CloudKey = key;
                    _task.CloudToken = x_amz_signature;
                    request.Url = NSUrl.FromString(url);
                }
                else if (cloud.Equals("t", StringComparison.OrdinalIgnoreCase))
                {
                    string token = dictData["token"].ToString();
                    string form_action = dictData["form_action"].ToString();
                    formFields.Add("token", token);
                    _task.CloudKey = form_action;
                    _task.CloudToken = token;
                    request.Url = NSUrl.FromString(form_action);
                }
                // Packs the file contents and form fields into one multipart body, using the same
                // boundary as the Content-Type header.
                data = WebHelper.Shares.GetPostDataFromFile(_task.FilePath, formFields, boundary);
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "getSingleUploadData");
            }
        }



        #endregion

    }
}
