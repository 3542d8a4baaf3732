/*
 * Sends transfer statistics for finished tasks to a stat endpoint on a background thread. A single
 * shared instance, created on first access to Shares, holds a queue of TaskInfo items; Add
 * enqueues an item and starts a worker through ThreadManager if none is active. The worker drains
 * the queue, builds one JSON report per task with fields chosen by transfer direction, encrypts
 * it, posts it up to three times, and marks the task committed in AirFileTransferDB once the
 * server accepts it. _queueLock guards both the queue and the running flag, so an item added just
 * as the worker decides to exit is never left without a worker.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Serilog;

namespace GarroVik
{
    public class TaskCommit
    {
        /// <summary>
        /// Lazily created singleton; Disopse sets it back to null so the next Shares access builds
        /// a fresh instance.
        /// </summary>
        static TaskCommit _task = null;
        static AirSocket _socket = null;
        private static object _lock = new object();
        Queue<TaskInfo> _commitQueue;
        private readonly object _queueLock = new object();

        /// <summary>
        /// _stop asks the worker to leave at its next queue check; _running records whether a
        /// worker is active and is read and written only under _queueLock.
        /// </summary>
        bool _stop = false;
        bool _running = false;

        private TaskCommit() 
        {
            _socket = AirSocket.Shares;

            _commitQueue = new Queue<TaskInfo>();
        }

        /// <summary>
        /// _lock serializes the null check, so concurrent first calls create one instance.
        /// </summary>
        public static TaskCommit Shares
        {
            get
            {
                lock (_lock)
                {
                    if (_task == null)
                        _task = new TaskCommit();
                }
                return _task;
            }
        }

        /// <summary>
        /// Queue.Contains keeps an item that is still waiting from being queued twice, but one
        /// already dequeued can be queued again. After Disopse the queue is null, and the exception
        /// that follows is caught and logged here.
        /// </summary>
        public void Add(TaskInfo item)
        {
            try
            {
                lock (_queueLock)
                {
                    if (!_commitQueue.Contains(item))
                    {
                        _commitQueue.Enqueue(item);
                        this.StartCommitThread();
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "add commit task failed");
            }
        }

        public void AddRange(List<TaskInfo> items)
        {
            foreach (var item in items)
            {
                this.Add(item);
            }
        }

        /// <summary>
        /// Called only while _queueLock is held. Starting clears _stop, so an earlier Stop does not
        /// keep a new worker from running.
        /// </summary>
        private void StartCommitThread()
        {
            if (_running)
            {
                return;
            }

            _running = true;
            _stop = false;

            ThreadManager.Shares.Start("CommitTaskThread", false,
                                     new ThreadStart(this.ProcessCommit), null);
        }

        /// <summary>
        /// The worker also exits on a null queue, so it stops at its next check; reports still
        /// queued are discarded, not sent.
        /// </summary>
        public void Disopse()
        {
            _stop = true;
            lock (_queueLock)
            {
                if (_commitQueue != null)
                {
                    _commitQueue.Clear();
                    _commitQueue = null;
                }
            }

            _task = null;
        }

        /// <summary>
        /// Leaves queued items in place; they are processed only once a later Add starts a new
        /// worker, which clears this flag.
        /// </summary>
        public void Stop()
        {
            _stop = true;
        }

        private void ProcessCommit()
        {
            // Account and country are read once per worker run, so a change to the user takes
            // effect with the next worker.
            string accountid = _socket.User.AccountId;
            string country = _socket.User.Country;

            // The loop ends when the queue is empty. A later Add starts a new thread because this
            // one has marked itself not running.
            while (true)
            {
                TaskInfo task;
                lock (_queueLock)
                {
                    if (_stop || _commitQueue == null || _commitQueue.Count == 0)
                    {
                        _running = false;
                        break;
                    }
                    task = _commitQueue.Dequeue();
                }

                try
                {
                    // Downloads still in the Waiting state are dropped without a report and are
                    // not queued again.
                    if (task.Status == TaskStatusEnum.Waiting
                        && task.IsDownload)
                        continue;

                    Log.Information("Commit Task:{0}", task.ToString());
                    // Elapsed milliseconds between creation and completion; for example, created
                    // at Unix milliseconds 1000 and completed at 3500 gives 2500.
                    long consumeTime = DateTimeHelper.ToUnixMilliseconds(task.CompletedTime) - DateTimeHelper.ToUnixMilliseconds(task.CreateTime);
                    int state = 0;
                    // Statuses not listed here, such as a waiting upload, report state 0.
                    switch (task.Status)
                    {
                        case TaskStatusEnum.Completed:
                            state = 1;
                            break;
                        case TaskStatusEnum.Cancel:
                            state = 2;
                            break;
                        case TaskStatusEnum.LengthLimit:
                            state = 4;
                            break;
                        case TaskStatusEnum.SocketFailed:
                            state = 5;
                            break;
                    }

                    // This check follows the switch, so a cloud upload with no token reports 3
                    // whatever its status.
                    if (task.IsCloud
                        && !task.IsDownload
                        && string.IsNullOrEmpty(task.CloudToken))
                    {
                        state = 3;
                    }

                    string cloudId = task.IsCloud ? task.CloudKey : string.Empty;
                    string urlStat = string.Empty;
                    // Without a device, the type is "0" and the id is empty.
                    string device_type = (task.Device == null ? "0" : ((int)task.Device.DeviceType).ToString());
                    string device_id = task.Device == null ? "" : task.Device.DeviceID;


                    JObject root = new JObject();
                    root.Add("accountid", JToken.FromObject(accountid));
                    root.Add("cloudId", JToken.FromObject(cloudId));
                    root.Add("filename", JToken.FromObject(task.FileName));
                    // Example: "Report.PDF" gives ".PDF", then "pdf"; a name with no extension
                    // gives an empty string.
                    root.Add("extension", JToken.FromObject(Path.GetExtension(task.FileName).ToLower().TrimStart('.')));
                    // The two directions swap roles: a download puts the account in to_user_id and
                    // the task's device id in device_id, while an upload puts the device id in
                    // to_user_id and the account in device_id; only uploads carry is_block, error
                    // and download_path.
                    if (task.IsDownload)
                    {
                        root.Add("to_user_id", JToken.FromObject(accountid));
                        root.Add("device_type", JToken.FromObject(3.ToString()));
                        root.Add("device_id", JToken.FromObject(device_id));
                        root.Add("device_model", JToken.FromObject(device_type));
                        root.Add("transfer_size", JToken.FromObject(task.CompletedSize));
                        root.Add("start_time", JToken.FromObject(DateTimeHelper.ToUnixSeconds(task.CreateTime)));

                        urlStat = AirSetting.UrlDownloadStat;
                    }
                    else
                    {
                        root.Add("to_user_id", JToken.FromObject(device_id));
                        root.Add("to_device_type", JToken.FromObject(device_type));
                        root.Add("device_id", JToken.FromObject(accountid));
                        root.Add("device_type", JToken.FromObject(3.ToString()));
                        root.Add("transfer_size", JToken.FromObject(task.CompletedSize));
                        root.Add("start_time", JToken.FromObject(DateTimeHelper.ToUnixSeconds(task.CreateTime)));
                        root.Add("is_block", JToken.FromObject(task.IsBlock ? "1" : "0"));
                        root.Add("error", JToken.FromObject(task.Error));
                        root.Add("download_path", Path.GetDirectoryName(task.FilePath));

                        urlStat = AirSetting.UrlUploadStat;
                    }
                    root.Add("filesize", JToken.FromObject(task.FileSize));
                    root.Add("caller_token", JToken.FromObject(task.CloudToken ?? string.Empty));
                    root.Add("state", JToken.FromObject(state));
                    root.Add("consume_time", JToken.FromObject(consumeTime));
                    root.Add("type", JToken.FromObject(task.CloudType));
                    root.Add("auth_cost", JToken.FromObject(task.AuthCostTime));
                    root.Add("version", JToken.FromObject(SeldeVia.Common.GetSoftVersion()));
                    root.Add("from_source", JToken.FromObject((int)task.TransferFrom));
                    root.Add("country", country);


                    // The compact JSON is encrypted before posting, and a reply with Code 1 is
                    // decrypted with the matching AirHelper call.
                    var jsonData = AirHelper.GetEncryptString(root.ToString(Formatting.None));


                    // Each attempt posts the same payload; a reply with Code 1 that IsStatSuccess
                    // rejects is retried without a log entry. After three failed attempts the task
                    // is not queued again and the database is not updated.
                    for (int i = 0; i < 3; i++)
                    {
                        string url = urlStat;

                        var result = WebHelper.Shares.PostDataForTextHtml(url, jsonData, 20);

                        if (result.Code == 1)
                        {
                            // success
                            string json = AirHelper.GetDecryptString(result.ToString());
                            bool isSuccess = JSonHelper.IsStatSuccess(json);
                            if (isSuccess)
                            {
                                AirFileTransferDB.ShareInstance.UpdateFileTransferCommit(task.Identify);
                                break;
                            }
                        }
                        else
                        {
                            Log.Information("send report failed:{0}--{1}", result.ReturnCode, result.Message);
                        }
                    }
                }
                catch (Exception ex)
                {
                    // An exception ends work on this task only; the loop moves on to the next
                    // queued item.
                    Log.Warning(ex, "process download failed");
                }
            }
        }
    }
}
