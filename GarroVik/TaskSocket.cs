/*
 * Receives one request from a peer on an accepted socket. It reads a big-endian, length-prefixed
 * UTF-8 JSON header, checks it, and answers with a 4-byte big-endian status code before branching
 * on the task type. Text and event headers go to the owning AirSocket, and batch headers drive the
 * TransferManager's verify, allow and refuse steps. File and folder headers stream their payload
 * into a temp file inside the receive folder, rename it and send a second status code; folder
 * entries keep reading further headers on the same connection. Progress and final status leave
 * through TaskUpdate, and the socket is closed when Start returns.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using SeldeVia;
using System.Net.Sockets;
using System.IO;

namespace GarroVik
{
	public class TaskSocket
	{
		/// <summary>
		/// Starts as a no-op handler, so raising it before a subscriber is attached does nothing;
		/// it receives every progress and status change of the current task.
		/// </summary>
		public TaskActionDelegate TaskUpdate = new TaskActionDelegate((task, arg) => { });

		private Socket _client;						        // 传输 socket
		/// <summary>
		/// Receives the text, batch and event callbacks; when it is null the request ends right
		/// after the first status reply.
		/// </summary>
		public AirSocket Socket { get; set; }		        // 主 AirSocket
		public Socket ClientSocket { get { return _client; } }

        /// <summary>
        /// Set once per Start and shared by every chunk and entry on the connection, so the
        /// reported speed is an average over the whole connection rather than the current file.
        /// </summary>
        private DateTime _startTime; //简单算法算下速度

		/// <summary>
		/// Only stores the accepted socket; nothing is read until Start is called.
		/// </summary>
		public TaskSocket(Socket client)
		{
			_client = client;
		}

		/// <summary>
		/// Blocks the calling thread until the request ends and always closes the socket before
		/// returning.
		/// </summary>
		public void Start()
		{
            // Declared outside the try so the check after the loop can still mark an unfinished
            // transfer as failed after an exception.
            TaskInfo task = null;
            try
            {
                // Starting at -1 makes the first chunk always publish progress: a chunk at 0.2 s
                // gives 0.2 - (-1) = 1.2 ≥ 1.0, and the next update then waits until 1.2 s.
                double _dblSeconds = -1;
                _startTime = DateTime.Now;
                // Each pass handles one header; only the continue at the end of the file and
                // folder case loops back, and every other path leaves with break.
                while (true)
                {
                    /* GET HEADER */
                    byte[] arrHeaderLength = new byte[4];
                    _client.Receive(arrHeaderLength, 0, 4, SocketFlags.None);
                    // The peer sends lengths big-endian, and reversing before BitConverter reads
                    // them correctly on a little-endian host: bytes 00 00 01 00 become 256.
                    Array.Reverse(arrHeaderLength);
                    int intHeaderLength = BitConverter.ToInt32(arrHeaderLength, 0);
                    // The header is JSON text: a length over 16 MB is no header and ends the request as an empty one does.
                    if (intHeaderLength <= 0 || intHeaderLength > 1024 * 1024 * 16)
                    {
                        Log.Information("TaskSocket.Start -> Empty or oversized Request!");
                        break;
                    }

                    int intHeaderReadLenth = 0;
                    int intHeaderCurrentLength = 0;
                    byte[] arrHeader = new byte[intHeaderLength];

                    // Receive may return fewer bytes than requested, so reading repeats until the
                    // whole header has arrived.
                    while (intHeaderCurrentLength < intHeaderLength)
                    {
                        Log.Information("TaskSocket->socket reader == intHeaderCurrentLength : {0}, intHeaderLength : {1}",
                            intHeaderCurrentLength, intHeaderLength - intHeaderCurrentLength);

                        intHeaderReadLenth = _client.Receive(arrHeader, intHeaderCurrentLength, intHeaderLength - intHeaderCurrentLength, SocketFlags.None);
                        // A return of zero means the peer closed the connection; the short-read
                        // check below then ends the request.
                        if (intHeaderReadLenth <= 0)
                            break;

                        Log.Information("TaskSocket->socket reader == intHeaderReadLength : {0}", intHeaderReadLenth);
                        
                        intHeaderCurrentLength += intHeaderReadLenth;
                    }
                    if (intHeaderCurrentLength < intHeaderLength)
                    {
                        Log.Information("TaskSocket->Empty Header!");
                        break;
                    }

                    string strHeader = Encoding.UTF8.GetString(arrHeader, 0, intHeaderLength);
                    Array.Reverse(arrHeader);

                    Log.Debug("TaskSocket->" + strHeader);
                    JsonObject header = JsonParser.ParseJson(strHeader) as JsonObject;
                    if (header == null)
                    {
                        Log.Information("TaskSocket->Header format error");
                        break;
                    }
                    // Maps the parsed JSON onto typed fields; IsValid decides whether the header
                    // is usable at all.
                    TaskSocketHeader taskHeaderData = TaskSocketHeader.Convert(header);
                    if (!taskHeaderData.IsValid)
                    {
                        Log.Information("TaskSocket->Header broken");
                        break;
                    }

                    // Falls back to ChannelId when DeviceId is empty; the result is used only to
                    // stamp the deviceid of event messages.
                    string deviceID = taskHeaderData.DeviceId.IsEmpty() ? taskHeaderData.ChannelId : taskHeaderData.DeviceId;

                    AirDevice device = null;

                    TaskReplyType reponseType = TaskReplyType.Success;

                    // 校验串文件类型
                    switch (taskHeaderData.TaskType)
                    {
                        case TaskType.Text:
                        case TaskType.Event:
                            break;
                        case TaskType.File:
                        case TaskType.FolderStart:
                        case TaskType.FolderTransfer:
                        case TaskType.FolderEnd:
                            // When CheckRemoveRecv reports this id, the peer is told Cancelled and
                            // the request ends after that reply.
                            if (TransferManager.ShareInstance.CheckRemoveRecv(taskHeaderData.Bid.ToString()))
                            {
                                reponseType = TaskReplyType.Cancelled;
                            }
                            break;

                        // 批量任务：校验是否允许传输
                        case TaskType.Batch:
                            // A RequestVerify header is answered Verifying unless a device is
                            // known, in which case it is answered Allows; an Allows header is
                            // answered Cancelled when the manager no longer knows the batch, and
                            // any other verify status keeps Success.
                            if (taskHeaderData.VerifyStatus == TaskVerifyType.RequestVerify)
                            {
                                reponseType = TaskReplyType.Verifying;
                                if (device == null)
                                {
                                    break;
                                }
                                reponseType = TaskReplyType.Allows;
                            }
                            else if (taskHeaderData.VerifyStatus == TaskVerifyType.Allows)
                            {
                                if (!TransferManager.ShareInstance.CheckBatchTask(taskHeaderData.Bid.ToString()))
                                {                                    
                                    reponseType = TaskReplyType.Cancelled;
                                }
                            }
                            break;
                        default:
                            reponseType = TaskReplyType.Fail;
                            Log.Information("TaskSocket->socket header err");
                            break;
                    }

                    // 响应客户端
                    byte[] arrDataReponse = BitConverter.GetBytes((int)reponseType);
                    Array.Reverse(arrDataReponse);
                    _client.Send(arrDataReponse);

                    // The peer always receives the code first; these three codes then end the
                    // request with no further reads.
                    if (reponseType == TaskReplyType.Cancelled
                        || reponseType == TaskReplyType.Fail
                        || reponseType == TaskReplyType.DeviceNotExists)
                        break;

					if (Socket == null)
						break;

                    switch (taskHeaderData.TaskType)
                    {
                        case TaskType.Text:
                            // A text message is complete on arrival, since its body travels inside
                            // the header.
                            task = new TaskInfo()
                            {
                                Identify = taskHeaderData.Bid.ToString(),
                                AllowsRetry = false,
                                IsDownload = true,
                                IsFromMainForm = true,
                                Device = device,
                                Type = TaskTypeEnum.Text,
                                Body = taskHeaderData.Msg,
                                Status = TaskStatusEnum.Completed,
                                TransferFrom = device == null ? AirTransferFrom.Unknow : device.TransferFrom
                            };
                            Socket.OnTextCallBack(task);
                            break;
                        case TaskType.Batch:
                            // Device and socket are attached to the batch and to each item before
                            // any callback or manager call sees them.
                            if (taskHeaderData.BatchTask != null)
                            {
                                taskHeaderData.BatchTask.Device = device;
                                taskHeaderData.BatchTask.Socket = Socket;
                                for (int i = 0; i < taskHeaderData.BatchTask.Items.Count; i++)
                                {
                                    taskHeaderData.BatchTask.Items[i].Device = device;
                                }
                            }

                            // Verifying hands the batch up for a decision, while Allows registers
                            // it and refreshes its UI; otherwise a peer-sent Allows starts the
                            // batch and a Refuse drops it.
                            if (reponseType == TaskReplyType.Verifying)
                            {
                                Socket.OnCallBack(AirMsgType.SocketBatchTask, taskHeaderData.BatchTask);
                            }
                            else if (reponseType == TaskReplyType.Allows)
                            {
                                Socket.OnCallBack(AirMsgType.SocketBatchAllows, taskHeaderData.BatchTask);
                                TransferManager.ShareInstance.Add(taskHeaderData.BatchTask);
                                TransferManager.ShareInstance.RefreshBatchTaskUI(taskHeaderData.BatchTask);
                            }
                            else if (taskHeaderData.VerifyStatus == TaskVerifyType.Allows)
                            {
                                TransferManager.ShareInstance.StartBatchTask(taskHeaderData.Bid.ToString());
                            }
                            else if (taskHeaderData.VerifyStatus == TaskVerifyType.Refuse)
                            {
                                TransferManager.ShareInstance.RefuseBatchTask(taskHeaderData.Bid.ToString());
                            }
                            break;
                        case TaskType.File:
                        case TaskType.FolderStart:
                        case TaskType.FolderTransfer:
                        case TaskType.FolderEnd:
                            string taskID = taskHeaderData.Bid.ToString();
                            // A nonzero BatchId marks a child of a batch; a NearbyRetry clears the
                            // existing child so its progress starts over.
                            if (taskHeaderData.BatchId != 0)
                            {
                                // Batch Task Child:
                                task = TransferManager.ShareInstance.GetTaskFromBatch(taskHeaderData.BatchId.ToString(), taskID);
                                if (task != null && taskHeaderData.VerifyStatus == TaskVerifyType.NearbyRetry)
                                {
                                    task.Clear();
                                }
                            }
                            // Without a batch child, an existing receive task is reused; otherwise
                            // a new one is created and registered so cancellation and later folder
                            // headers can find it.
                            if (task == null)
                            {
                                task = TransferManager.ShareInstance.GetReceiveTask(taskID);
                            }
                            if (task == null)
                            {
                                task = new TaskInfo()
                                {
                                    Identify = taskID,
                                    AllowsRetry = false,
                                    IsDownload = true,
                                    IsFromMainForm = true,      // 接收端
                                    Device = device,
                                    TransferFrom = device == null ? AirTransferFrom.Unknow :
                                                   device.TransferFrom == AirTransferFrom.Nearby ? AirTransferFrom.Nearby :
                                                   device.TransferFrom == AirTransferFrom.Friend ? AirTransferFrom.Friend :
                                                   AirTransferFrom.Unknow
                                };
                                TransferManager.ShareInstance.AddReceiveTask(task);
                            }
                            string intentFolder = AirConfig.Shares.ReceivedFilePath;
                            string path = taskHeaderData.FileName;
                            // Only File and FolderStart choose a new target under the receive
                            // folder; the resolved name must stay inside that folder or the task
                            // fails without any payload being read.
                            if (taskHeaderData.TaskType == TaskType.File || taskHeaderData.TaskType == TaskType.FolderStart)
                            {
                                path = FileHelper.GetFileName(Path.Combine(intentFolder, taskHeaderData.FileName));
                                if (!IsInsideFolder(intentFolder, path))
                                {
                                    Log.Information("TaskSocket->File name outside receive folder: {0}", taskHeaderData.FileName);
                                    OnTaskUpdate(task, TaskStatusEnum.Failed);
                                    break;
                                }
                                task.FileName = Path.GetFileName(path);
                                task.FilePath = path;
                                task.Status = TaskStatusEnum.Start;
                                // For folders TotalLength covers the whole tree, so progress spans
                                // every entry; a single file has TotalLength 0 and uses
                                // FileLength.
                                task.FileSize = taskHeaderData.TotalLength == 0L ? taskHeaderData.FileLength : taskHeaderData.TotalLength;
                                task.ProgressSize = 0;
                                task.ProgressValue = 0;
                                task.Speed = "";

                                if (taskHeaderData.TaskType != TaskType.File)
                                {
                                    task.Type = TaskTypeEnum.Directory;
                                    task.IsDirectory = true;
                                }

                                // 插数据库UI显示（after file path checking）
                                AirFileTransferDB.ShareInstance.InsertFileTransfer(task, true);

                                // A header marked Cancelled records the task as cancelled by the
                                // peer and ends the request without receiving data.
                                if (taskHeaderData.VerifyStatus == TaskVerifyType.Cancelled)
                                {
                                    OnTaskUpdate(task, TaskStatusEnum.CancelledByOther);
                                    break;
                                }
                                else
                                {
                                    OnTaskUpdate(task);
                                }
                            }
                            else if (taskHeaderData.TaskType == TaskType.FolderTransfer)
                            {
                                // The entry keeps the part of FileName from its first '/' and
                                // appends it to the folder's path: "C:\Recv\Photos" plus
                                // "Photos/a/b.jpg" gives "C:\Recv\Photos/a/b.jpg". A name with no
                                // '/' makes Substring throw, and the outer catch ends the request.
                                path = task.FilePath + taskHeaderData.FileName.Substring(taskHeaderData.FileName.IndexOf('/'));
                                if (!IsInsideFolder(task.FilePath, path))
                                {
                                    Log.Information("TaskSocket->File name outside receive folder: {0}", taskHeaderData.FileName);
                                    OnTaskUpdate(task, TaskStatusEnum.Failed);
                                    break;
                                }
                            }

                            try
                            {
                                // A directory entry carries no payload bytes; only the folder is
                                // created.
                                if (taskHeaderData.IsDir)
                                {
                                    Folder.CreateFolder(path);
                                }
                                else
                                {
                                    string folder = Path.GetDirectoryName(path);
                                    // Data is written to a randomly named file in the target
                                    // folder, so a partial download never overwrites the target.
                                    string tempFilePath = Path.Combine(folder, Guid.NewGuid().ToString("N"));

                                    long lenFetched = 0;
                                    if (taskHeaderData.FileLength == 0)
                                    {
                                        // A zero-length file is created empty without calling
                                        // Receive, so the peer must send no payload for it.
                                        File.Create(tempFilePath).Close();
                                    }
                                    else
                                    {
                                        byte[] arrDataFetch = new byte[1024 * 300];
                                        using (var fileOutputStream = new FileStream(tempFilePath, FileMode.Create))
                                        {
                                            do
                                            {
                                                // 实际读取的字节数
                                                int intFetchDataLength = _client.Receive(arrDataFetch, 0, arrDataFetch.Length, SocketFlags.None);
                                                // Stops when the peer closes the connection or when
                                                // the task is cancelled or deleted elsewhere; Status
                                                // is checked after every chunk.
                                                if (intFetchDataLength == 0 || task.Status == TaskStatusEnum.Cancel || task.Status == TaskStatusEnum.Deleted)
                                                    break;

                                                fileOutputStream.Write(arrDataFetch, 0, intFetchDataLength);
                                                lenFetched += intFetchDataLength;
                                                task.ProgressSize += intFetchDataLength;

                                                double _cntSeconds = DateTimeHelper.GetCostSeconds(_startTime);
                                                // Limits updates to about one per second, whatever
                                                // the chunk rate.
                                                if (_cntSeconds - _dblSeconds >= 1.0)
                                                {
                                                    _dblSeconds = _cntSeconds;
                                                    // Example: 5,000,000 bytes after 10 s gives 500,000
                                                    // B/s, and with FileSize 20,000,000 the percent is
                                                    // 5,000,000 × 100 / 20,000,000 = 25.
                                                    double val = (double)(task.ProgressSize) / _cntSeconds;
                                                    task.ProgressValue = (int)(task.ProgressSize * (long)100 / (long)task.FileSize);
                                                    task.Speed = FileHelper.FormatFileSizeForSpeed((long)val) + "/s";
                                                    OnTaskUpdate(task);
                                                }
                                            }
                                            while (lenFetched < taskHeaderData.FileLength);
                                        }
                                    }
                                    // After a cancel or delete the temp file is discarded and no
                                    // second reply is sent.
                                    if (task.Status == TaskStatusEnum.Cancel || task.Status == TaskStatusEnum.Deleted)
                                    {
                                        task.FilePath = string.Empty;
                                        tempFilePath.DeleteFile();
                                        break;
                                    }
                                    // rename
                                    bool isSuccess;
                                    bool isBreak = false;
                                    // The file is kept only when the received byte count equals
                                    // FileLength or verification is ignored; an existing file at
                                    // the target is deleted first so the move can succeed.
                                    if (taskHeaderData.IgnoreVerification || taskHeaderData.FileLength == lenFetched)
                                    {
                                        path.DeleteFile();
                                        File.Move(tempFilePath, path);
                                    }
                                    else
                                    {
                                        task.FilePath = string.Empty;
                                        tempFilePath.DeleteFile();
                                        // 校验失败
                                        OnTaskUpdate(task, TaskStatusEnum.Failed);
                                        isBreak = true;
                                    }
                                    // This second reply tells the peer whether the entry was kept,
                                    // after which a failed entry ends the request.
                                    isSuccess = taskHeaderData.IgnoreVerification || taskHeaderData.FileLength == lenFetched;
                                    reponseType = isSuccess ? TaskReplyType.Success : TaskReplyType.Fail;

                                    Log.Information("TaskSocket->socket file response: {0}", reponseType);

                                    byte[] arrDataReply = BitConverter.GetBytes((int)reponseType);
                                    Array.Reverse(arrDataReply);
                                    _client.Send(arrDataReply);

                                    if (isBreak)
                                    {
                                        break;
                                    }
                                }

                                // File and FolderEnd close the task: it is completed when
                                // verification is ignored or CompletedSize has reached FileSize,
                                // and failed otherwise.
                                if (taskHeaderData.TaskType == TaskType.File
                                    || taskHeaderData.TaskType == TaskType.FolderEnd)
                                {
                                    if (taskHeaderData.IgnoreVerification || task.CompletedSize >= task.FileSize)
                                    {
                                        OnTaskUpdate(task, TaskStatusEnum.Completed);
                                    }
                                    else
                                    {
                                        OnTaskUpdate(task, TaskStatusEnum.Failed);
                                    }
                                    break;
                                }
                            }
                            catch (Exception ex)
                            {
                                // Any I/O or file error during this entry fails the task and ends
                                // the request.
                                OnTaskUpdate(task, TaskStatusEnum.Failed);
                                Log.Warning(ex, "TaskSocket.Start.Recv");
                                break;
                            }
                            // FolderStart and FolderTransfer return to the top of the loop to read
                            // the next header on the same connection.
                            continue;
                        case TaskType.Event:
                            // Forces the event's deviceid to the id taken from the header, then
                            // wraps the event under "msg" for RecvMsg; an unparsable event string
                            // is dropped.
                            JsonObject json = JsonParser.ParseString(taskHeaderData.EventString);
                            if (json != null)
                            {
                                if (json.ContainsKey("deviceid"))
                                {
                                    if (json.GetString("deviceid", false).Compare(deviceID) == false)
                                    {
                                        json.Remove("deviceid");
                                        json.Add("deviceid", deviceID);
                                    }
                                }
                                else
                                {
                                    json.Add("deviceid", deviceID);
                                }

                                JsonObject msg = new JsonObject()
                                {
                                    {  "msg", json }
                                };

                                Socket.RecvMsg(msg);
                            }
                            break;
                        default:
                            break;
                    }
                    // Text, batch, event and unknown types handle exactly one header per
                    // connection.
                    break;
                }

            }
            catch (Exception ex)
			{
                Log.Warning(ex, "TaskSocket.Start");
            }
			// Whatever the exit path, a task still in Start or Ready with a known size and missing
			// bytes is marked failed.
			if (task != null)
			{
				if (task.Status == TaskStatusEnum.Start || task.Status == TaskStatusEnum.Ready)
				{
					if (task.FileSize > 0 && task.CompletedSize < task.FileSize)
					{
						OnTaskUpdate(task, TaskStatusEnum.Failed);
					}
				}
			}
            // Reached on every path, because every exception inside the loop is caught above.
            closeClient();
        }

        /// <summary>
        /// Resolves both paths to absolute form and appends a separator to the root so that
        /// "C:\Recv" does not match "C:\Received\x"; an empty base means the current directory, and
        /// the comparison is ordinal and so case-sensitive.
        /// </summary>
        private static bool IsInsideFolder(string baseFolder, string path)
        {
            string root = Path.GetFullPath(string.IsNullOrEmpty(baseFolder) ? "." : baseFolder)
                .TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            string full = Path.GetFullPath(path);
            return full.StartsWith(root, StringComparison.Ordinal);
        }

        private void closeClient()
        {
            if (_client != null && _client.IsAlive())
            {
                _client.Close();
            }
        }

        /// <summary>
        /// Removal from the receive registry depends on the status before this call, so setting
        /// Completed on a Start task does not remove it here; a Cancel or Deleted status is never
        /// overwritten and raises no event.
        /// </summary>
        private void OnTaskUpdate(TaskInfo task, TaskStatusEnum status)
        {
            if (task.Status == TaskStatusEnum.Deleted || task.Status == TaskStatusEnum.Completed)
            {
                TransferManager.ShareInstance.RemoveReceiveTask(task.Identify);
            }
            // 如果任务状态是 取消/删除，则不更改状态
            if (task.Status != TaskStatusEnum.Cancel && task.Status != TaskStatusEnum.Deleted)
            {
                task.Status = status;
                OnTaskUpdate(task);
            }
        }

        /// <summary>
        /// Raises TaskUpdate with empty event arguments; the ?. skips the call when the delegate
        /// has been set to null.
        /// </summary>
        private void OnTaskUpdate(TaskInfo task)
        {
            TaskUpdate?.Invoke(task, EventArgs.Empty);
        }
    }
}
