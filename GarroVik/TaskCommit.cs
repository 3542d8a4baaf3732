/*
 * Sends transfer statistics for finished tasks to a reporting service, one task at a time, on a
 * single background worker. Add and AddRange push tasks onto a locked queue and start the worker
 * if it is not running. Commit then drains the queue, builds an encrypted JSON report for each
 * task, and posts it. A successful post marks the task as committed in AirFileTransferDB. _running
 * and _cancelCommit are shared between the callers and the worker, and Stop or Disopse end the
 * loop at its next dequeue.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.IO;

namespace GarroVik
{
    public class TaskCommit
    {
        private static TaskCommit _instance = null;
        /// <summary>
        /// Static, and assigned from AirSocket.Shares whenever an instance is constructed.
        /// </summary>
        private static AirSocket _socket = null;
        private static object _locker = new Object();
        private Queue<TaskInfo> _queue;
        private readonly object _queueLocker = new object();
        private bool _running = false;
        private bool _cancelCommit = false;
        /// <summary>
        /// Key passed to ThreadManager to name the worker.
        /// </summary>
        private const string _cntThreadKey = "TaskCommint.Start.Commit";
        private TaskCommit()
        {
            _socket = AirSocket.Shares;
            _queue = new Queue<TaskInfo>();
        }

        /// <summary>
        /// Lazily creates the single instance under _locker; after Disopse, the next access builds
        /// a new one.
        /// </summary>
        public static TaskCommit Shares
        {
            get
            {
                lock (_locker)
                {
                    if (_instance == null)
                    {
                        _instance = new TaskCommit();
                    }
                }
                return _instance;
            }
        }

        public void Add(TaskInfo item)
        {
			try
			{
				lock (_queueLocker)
				{
					// Duplicates already waiting in the queue are skipped, as judged by the
					// queue's Contains check on TaskInfo.
					if (!_queue.Contains(item))
					{
                        _queue.Enqueue(item);
                        // Runs inside _queueLocker, and Commit clears _running under the same
                        // lock, so a task added while the worker is exiting still starts a new
                        // worker.
                        Start();
					}
				}
			}
			catch (Exception ex)
			{
                Log.Warning(ex, "TaskManager.TaskCommit.Add");
			}
        }

        public void AddRange(List<TaskInfo> items)
        {
            foreach (TaskInfo item in items)
            {
                Add(item);
            }
        }

        private void Start()
        {
            // At most one worker runs at a time; starting again resets any earlier Stop.
            if (_running)
                return;
            _running = true;
            _cancelCommit = false;
            ThreadManager.Shares.Start(_cntThreadKey, false, Commit);
        }

        public void Disopse()
        {
            // Besides ending the worker, drops all queued tasks and the instance, so queued
            // reports are lost.
            _cancelCommit = true;
            if(_queue != null)
            {
                _queue.Clear();
                _queue = null;
            }
            _instance = null;
        }

        public void Stop()
        {
            // Only stops the worker at its next check; queued tasks stay, and the next Add
            // restarts it.
            _cancelCommit = true;
        }

        private void Commit()
        {
            // Account and country are read once for each worker run, not once per task.
            string accountID = _socket.User.AccountId;
            string country = _socket.User.Country;
            while (true)
            {
                TaskInfo task;
                lock (_queueLocker)
                {
                    // The loop ends when the queue is empty or cancellation is set, and it clears
                    // _running inside the lock before leaving.
                    if (_cancelCommit || _queue.Count == 0)
                    {
                        _running = false;
                        break;
                    }
                    task = _queue.Dequeue();
                }
				try
				{
                    // A download still in Ready state is dropped from the queue without being
                    // reported.
                    if (task.Status == TaskStatusEnum.Ready && task.IsDownload)
                    {
                        continue;
                    }

                    Log.Information("TaskCommit.Commit->{0}", task.ToString());

                    // 计算任务用时
                    long intCostTime = DateTimeHelper.ToUnixMilliseconds(task.CompletedTime)
                        - DateTimeHelper.ToUnixMilliseconds(task.CreateTime);

                    // 任务结果(状态)
                    int intTaskStatus = 0;
                    // Statuses not listed here are reported as 0; for example, Failed maps to 0.
                    switch (task.Status)
                    {
                        case TaskStatusEnum.Completed:
                            intTaskStatus = 1;
                            break;
                        case TaskStatusEnum.Cancel:
                            intTaskStatus = 2;
                            break;
                        case TaskStatusEnum.LengthLimit:
                            intTaskStatus = 4;
                            break;
                        case TaskStatusEnum.SocketFailed:
                            intTaskStatus = 5;
                            break;
                    }
                    // A cloud upload with no token is reported as 3, overriding the mapping above.
                    if (task.IsCloud && !task.IsDownload && string.IsNullOrEmpty(task.CloudToken))
                        intTaskStatus = 3;

                    string key = task.IsCloud ? task.CloudKey : string.Empty;

                    string strUrl = string.Empty;
                    string deviceType = (task.Device == null) ? "0" : ((int)(task.Device.DeviceType)).ToString();
                    string deviceID = (task.Device == null) ? "" : task.Device.DeviceID;

                    // 设置请求参数
                    JObject objParameters = new JObject();
                    objParameters.Add("account_id", JToken.FromObject(accountID));
                    objParameters.Add("key", JToken.FromObject(key));
                    objParameters.Add("filename", JToken.FromObject(task.FileName));
                    // file extension
                    objParameters.Add("filetype", JToken.FromObject(Path.GetExtension(task.FileName).ToLower().TrimStart('.')));
                    // For a download the account is the receiver with type "3" and the device is
                    // the sender; an upload swaps these roles.
                    if (task.IsDownload)
                    {
                        objParameters.Add("to", JToken.FromObject(accountID));
                        objParameters.Add("to_type", JToken.FromObject("3"));
                        objParameters.Add("from", JToken.FromObject(deviceID));
                        objParameters.Add("from_type", JToken.FromObject(deviceType));
                        objParameters.Add("downloaded_size", JToken.FromObject(task.CompletedSize));
                        objParameters.Add("download_time", JToken.FromObject(DateTimeHelper.ToUnixSeconds(task.CreateTime)));
        				strUrl = AirSetting.UrlDownloadStat;
                    }
                    else
                    {
                        objParameters.Add("to", JToken.FromObject(deviceID));
                        objParameters.Add("to_type", JToken.FromObject(deviceType));
                        objParameters.Add("from", JToken.FromObject(accountID));
                        objParameters.Add("from_type", JToken.FromObject("3"));
                        objParameters.Add("uploaded_size", JToken.FromObject(task.CompletedSize));
                        objParameters.Add("upload_time", JToken.FromObject(DateTimeHelper.ToUnixSeconds(task.CreateTime)));
                        objParameters.Add("is_block", JToken.FromObject(task.IsBlock ? "1" : "0"));
                        objParameters.Add("error_info", JToken.FromObject(task.Error));
                        objParameters.Add("path", Path.GetDirectoryName(task.FilePath));
        				strUrl = AirSetting.UrlUploadStat;
                    }
                    
                    objParameters.Add("filesize", JToken.FromObject(task.FileSize));
                    objParameters.Add("uptoken", JToken.FromObject(task.CloudToken));
                    objParameters.Add("status", JToken.FromObject(intTaskStatus));
                    objParameters.Add("cost_time", JToken.FromObject(intCostTime));
                    objParameters.Add("cloud_type", JToken.FromObject(task.CloudType));
                    objParameters.Add("conn_time", JToken.FromObject(task.AuthCostTime));
                    objParameters.Add("app_ver", JToken.FromObject(SeldeVia.Common.GetSoftVersion()));
                    objParameters.Add("transfer_type", JToken.FromObject((int)task.TransferFrom));
                    objParameters.Add("country", country);

                    // The whole JSON object is serialised without indentation and encrypted before
                    // it is posted.
                    string strReportData = AirHelper.GetEncryptString(objParameters.ToString(Formatting.None));

					string strUrls = strUrl;
					// Up to three posts, each with the 20 passed as the last argument; the loop
					// stops early only when the decrypted reply passes IsStatSuccess. A task that
					// fails all three attempts is not queued again and stays uncommitted in the
					// database.
					for (int i = 0; i < 3; i++)                      // 重试机制
					{
						ExecuteResult result = WebHelper.Shares.PostDataForTextHtml(strUrls, strReportData, 20);
						if (result.Code == 1)
						{
							if (JSonHelper.IsStatSuccess(AirHelper.GetDecryptString(result.ToString())))
							{
								// Marks the task as committed by its Identify value, and only
								// after the server confirms.
								AirFileTransferDB.ShareInstance.UpdateFileTransferCommit(task.Identify);
								break;
							}
						}
						else
						{
                            Log.Information("TaskCommit.Commit -> Code={0},Message={1}", result.ReturnCode, result.Message);
						}
					}
				}
				catch (Exception ex)
				{
                    // An exception affects only this task, and the loop moves on to the next one.
                    Log.Warning(ex, "TaskManager.TaskCommit.Commit.ex");
				}
            }
        }
    }
}
