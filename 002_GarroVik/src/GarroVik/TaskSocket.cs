/*
 * Serves one accepted connection that pushes tasks to this side. Each round reads a 4-byte
 * big-endian length and a UTF-8 JSON header, answers with a 4-byte reply code, then either hands
 * text, events and batch requests to the AirSocket in Socket or streams file bytes into the
 * receive folder. Start keeps looping on the same connection, so a folder arrives as a FolderStart
 * header, any number of FolderTransfer headers and a FolderEnd, all sharing the TaskInfo held in
 * info. Progress and status leave through TaskUpdate and TransferManager, and the finally block
 * marks an unfinished transfer failed and closes the client socket.
 */
#define TRACE
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using Serilog;
using System.IO;
using SeldeVia;

namespace GarroVik
{
    /// <summary>
    /// Per-connection state such as startTime and lastTime belongs to the single client socket
    /// given to the constructor and carries over between the headers read in that connection's
    /// loop.
    /// </summary>
    public class TaskSocket
    {
        /// <summary>
        /// Receiver for everything decoded after the first reply; when it is null, Start answers
        /// the header and then returns without delivering anything.
        /// </summary>
        private AirSocket socket;
        /// <summary>
        /// The accepted connection; Start both reads from it and writes reply codes to it, and
        /// CloseClient closes it when Start ends.
        /// </summary>
        private Socket clientSocket;

        public AirSocket Socket { get => socket; set => socket = value; }

        public Socket ClientSocket { get => clientSocket; }

        /// <summary>
        /// Called with the TaskInfo each time progress or status changes; it is a public field, so
        /// it may be reassigned or set to null, which NotifyTaskStateChange tolerates.
        /// </summary>
        public TaskActionDelegate TaskUpdate;
        private DateTime startTime;

        /// <summary>
        /// The constructor installs an empty handler so updates can be raised before any subscriber
        /// attaches.
        /// </summary>
        public TaskSocket(Socket client)
        {
            TaskUpdate = (a, b) => { };
            this.clientSocket = client;
        }

        /// <summary>
        /// Runs the whole receive protocol synchronously on the calling thread and returns only
        /// when the connection's work ends, closing the socket in every case.
        /// </summary>
        public void Start()
        {
            TaskInfo info = null;
            try
            {
                // Set once per connection, not per file, so speeds for later entries of a folder
                // are averaged over the whole connection.
                startTime = DateTime.Now;
                // Seconds at the last progress notification; starting at -1 means the first chunk
                // always notifies, since any elapsed time of 0 or more is at least 1 greater.
                var lastTime = -1d;
                while (true)
                {
                    //step1.verify task header
                    byte[] bits = new byte[4];
                    clientSocket.Receive(bits, 0, 4, SocketFlags.None);
                    // BitConverter reads in host order, so reversing turns the big-endian wire
                    // length into the right value on a little-endian host: bytes 00 00 01 00
                    // become 00 01 00 00 and read as 256.
                    Array.Reverse(bits);

                    int totalSize = BitConverter.ToInt32(bits, 0);

                    // The header is JSON text: a length over 16 MB is no header and ends the request as an empty one does.
                    if (totalSize <= 0 || totalSize > 1024 * 1024 * 16)
                    {
                        Log.Information("receive data is empty or oversized:");
                        return;
                    }

                    // The loop keeps reading until totalSize bytes have arrived or a receive
                    // returns 0 or less: for a 256-byte header received as 100 then 156,
                    // receiveSize goes 100, then 256, and the loop ends.
                    int size = 0, receiveSize = 0;
                    byte[] data = new byte[totalSize];
                    while (receiveSize < totalSize)
                    {
                        Log.Information("i 接收数据 tt:{0} {1}", receiveSize, totalSize - receiveSize);
                        size = (int)clientSocket.Receive(data, receiveSize, totalSize - receiveSize, SocketFlags.None);
                        Log.Information("i 接收数据ttss:{0}", size);
                        if (size <= 0)
                        {
                            break;
                        }
                        receiveSize += size;
                    }

                    // Only a read that got no bytes at all ends here; a header cut short by the
                    // peer still goes on to decoding with its unfilled tail left as zero bytes.
                    if (receiveSize <= 0)
                    {
                        Log.Information("receive data is empty:");
                        return;
                    }

                    // Decodes the full buffer of totalSize bytes, not just receiveSize, before the
                    // JSON parse.
                    var str = Encoding.UTF8.GetString(data, 0, totalSize);
                    Array.Reverse(data);

                    Log.Debug("AirSocket Receive cmd raw:" + str);
                    // The "as" cast yields null for JSON that is not an object, which ends the
                    // request like unparsable text.
                    var json = JsonParser.ParseJson(str) as JsonObject;
                    if (json == null)
                    {
                        Log.Information("receive data invalid.");
                        return;
                    }


                    // The header is checked before any reply is sent, so an invalid header closes
                    // the connection with no reply code.
                    var header = TaskSocketHeader.Convert(json);
                    if (!header.IsValid)
                    {
                        Log.Information("Json Header is invalid.");
                        return;
                    }

                    // The device id falls back to the channel id when it is empty; for events it
                    // becomes the "network" value below.
                    string device = header.DeviceId.IsEmpty() ? header.ChannelId : header.DeviceId;

                    // fromDevice is declared null and not assigned before the switch, so the
                    // device-dependent branches below see null.
                    var fromDevice = default(AirDevice);
                    var reply = TaskReplyType.Success;
                    if (reply == TaskReplyType.Success)
                    {
                        switch (header.TaskType)
                        {
                            case TaskType.Text:
                            case TaskType.Event:
                                break;

                            case TaskType.File:
                            case TaskType.FolderStart:
                            case TaskType.FolderTransfer:
                            case TaskType.FolderEnd:
                                // A file or folder header whose bid CheckRemoveRecv reports on is
                                // answered Cancelled, and the connection ends right after that
                                // reply.
                                if (TransferManager.ShareInstance.CheckRemoveRecv(header.Bid.ToString()))
                                {
                                    reply = TaskReplyType.Cancelled;
                                    break;
                                }

                                break;

                            case TaskType.Batch:
                                if (header.VerifyStatus == TaskVerifyType.RequestVerify)
                                {
                                    reply = TaskReplyType.Verifying;
                                    // With fromDevice still null, a verify request is answered
                                    // Verifying and the Allows assignment below it is not reached.
                                    if (fromDevice == null)
                                    {
                                        break;
                                    }
                                    reply = TaskReplyType.Allows;
                                }
                                else if (header.VerifyStatus == TaskVerifyType.Allows)
                                {
                                    // A batch header marked Allows is answered Cancelled when
                                    // CheckBatchTask rejects its bid; otherwise the reply stays
                                    // Success.
                                    if (!TransferManager.ShareInstance.CheckBatchTask(header.Bid.ToString()))
                                    {
                                        reply = TaskReplyType.Cancelled;
                                    }
                                }
                                break;

                            default:
                                // An unknown task type is told Fail and the connection ends after
                                // that reply.
                                reply = TaskReplyType.Fail;
                                Log.Information("Recv unknow task type.");
                                break;
                        }
                    }

                    // The reply code goes out as a 4-byte big-endian integer, reversed the same
                    // way as the length: a code of 1 is sent as 00 00 00 01.
                    var replyData = BitConverter.GetBytes((int)reply);
                    Array.Reverse(replyData);
                    clientSocket.Send(replyData);

                    // These replies end the connection once the peer has been told; Success,
                    // Verifying and Allows carry on to delivery.
                    if (reply == TaskReplyType.Cancelled || reply == TaskReplyType.Fail || reply == TaskReplyType.DeviceNotExists)
                    {
                        return;
                    }

                    //step2.callback task info
                    if (this.Socket == null)
                    {
                        return;
                    }

                    switch (header.TaskType)
                    {
                        case TaskType.Event:
                            // The event body is parsed from its own string and given a "network"
                            // key equal to the device id, replacing a stored value that does not
                            // match.
                            var eventObj = JsonParser.ParseString(header.EventString);
                            if (eventObj != null)
                            {
                                if (eventObj.ContainsKey("network"))
                                {
                                    if (!eventObj.GetString("network", false).Compare(device))
                                    {
                                        eventObj.Remove("network");
                                        eventObj.Add("network", device);
                                    }

                                }
                                else
                                {
                                    eventObj.Add("network", device);
                                }

                                // The event is delivered wrapped under a "body" key, and the
                                // connection ends whether or not the body parsed.
                                this.Socket.RecvMsg(new JsonObject()
                                {
                                    { "body", eventObj }
                                });
                            }
                            return;

                        case TaskType.Text:
                            // Text needs no data phase, so the task is built already Completed and
                            // handed straight to the text callback.
                            info = new TaskInfo()
                            {
                                Identify = header.Bid.ToString(),
                                AllowsRetry = false,
                                IsDownload = true,
                                IsFromMainForm = true,
                                Device = fromDevice,
                                Type = TaskTypeEnum.Text,
                                Body = header.Msg,
                                Status = TaskStatusEnum.Completed,
                                TransferFrom = fromDevice == null ? AirTransferFrom.Unknow : fromDevice.TransferFrom
                            };
                            this.Socket.OnTextCallBack(info);
                            return;

                        case TaskType.Batch:
                            // The batch and each of its items get the same device and the batch
                            // gets this receiver, so later callbacks and transfers can reach them;
                            // a batch header without BatchTask skips this.
                            if (header.BatchTask != null)
                            {
                                header.BatchTask.Device = fromDevice;
                                header.BatchTask.Socket = this.Socket;
                                for (int i = 0; i < header.BatchTask.Items.Count; i++)
                                {
                                    header.BatchTask.Items[i].Device = fromDevice;
                                }

                            }

                            // Which step runs depends on the reply sent above: Verifying asks for
                            // a decision, Allows registers the batch and refreshes its view.
                            if (reply == TaskReplyType.Verifying)
                            {
                                this.Socket.OnCallBack(AirMsgType.SocketBatchTask, header.BatchTask);
                            }
                            else if (reply == TaskReplyType.Allows)
                            {
                                this.Socket.OnCallBack(AirMsgType.SocketBatchAllows, header.BatchTask);
                                TransferManager.ShareInstance.Add(header.BatchTask);
                                TransferManager.ShareInstance.RefreshBatchTaskUI(header.BatchTask);
                            }
                            else if (header.VerifyStatus == TaskVerifyType.Allows)
                            {
                                // When the reply stayed Success, an Allows header starts the batch
                                // with this bid and a Refuse header refuses it.
                                TransferManager.ShareInstance.StartBatchTask(header.Bid.ToString());
                            }
                            else if (header.VerifyStatus == TaskVerifyType.Refuse)
                            {
                                TransferManager.ShareInstance.RefuseBatchTask(header.Bid.ToString());
                            }
                            return;

                        case TaskType.File:
                        case TaskType.FolderStart:
                        case TaskType.FolderTransfer:
                        case TaskType.FolderEnd:

                            // The task is looked up first inside its batch, then among receive
                            // tasks, and is created only when neither has it.
                            var fileKey = header.Bid.ToString();
                            if (header.BatchId != 0)
                            {
                                info = TransferManager.ShareInstance.GetTaskFromBatch(header.BatchId.ToString(), fileKey);
                                // A nearby retry of a task already in the batch clears the reused
                                // TaskInfo before its data arrives again.
                                if (info != null && header.VerifyStatus == TaskVerifyType.NearbyRetry)
                                {
                                    info.Clear();
                                }
                            }

                            if (info == null)
                            {
                                info = TransferManager.ShareInstance.GetReceiveTask(fileKey);
                            }

                            if (info == null)
                            {
                                info = new TaskInfo()
                                {
                                    Identify = fileKey,
                                    AllowsRetry = false,
                                    IsDownload = true,
                                    IsFromMainForm = true,
                                    Device = fromDevice,
                                    TransferFrom = fromDevice?.TransferFrom == AirTransferFrom.Nearby ? AirTransferFrom.Nearby : fromDevice?.TransferFrom == AirTransferFrom.Friend ? AirTransferFrom.Friend : AirTransferFrom.Unknow
                                };
                                // Registering the new task lets the next header of a folder and
                                // any cancel find the same TaskInfo.
                                TransferManager.ShareInstance.AddReceiveTask(info);
                            }

                            var recvFilePath = AirConfig.Shares.ReceivedFilePath;
                            var recvFileName = header.FileName;
                            // File and FolderStart headers open a new task: they choose the local
                            // path and reset progress; FolderTransfer headers reuse the folder
                            // path set here.
                            if (header.TaskType == TaskType.File || header.TaskType == TaskType.FolderStart)
                            {
                                // The header's file name is joined to the receive folder and
                                // rejected if the result leaves it, which also fails the task.
                                var requestedPath = Path.Combine(recvFilePath, header.FileName);
                                if (!IsInsideFolder(recvFilePath, requestedPath))
                                {
                                    Log.Information("Recv file name is outside the receive folder.");
                                    UpdateTaskStatus(info, TaskStatusEnum.Failed);
                                    return;
                                }
                                // The name from FileHelper.GetFileName becomes FilePath, which
                                // FolderTransfer entries use as their root.
                                recvFileName = FileHelper.GetFileName(requestedPath);
                                info.FileName = Path.GetFileName(recvFileName);
                                info.FilePath = recvFileName;
                                info.Status = TaskStatusEnum.Start;
                                // FileSize takes TotalLength when the header gives one, otherwise
                                // the single file length: TotalLength 0 with FileLength 500 gives
                                // 500.
                                info.FileSize = header.TotalLength == 0 ? header.FileLength : header.TotalLength;

                                //new file task
                                info.ProgressSize = 0;
                                info.ProgressValue = 0;
                                info.Speed = "";
                                if (header.TaskType != TaskType.File)
                                {
                                    info.Type = TaskTypeEnum.Directory;
                                    info.IsDirectory = true;
                                }

                                // The record is written before the cancel check, so a transfer
                                // cancelled by the peer is still recorded.
                                AirFileTransferDB.ShareInstance.InsertFileTransfer(info, true);

                                // The peer cancelled before sending data, so the task is marked
                                // accordingly and the connection ends.
                                if (header.VerifyStatus == TaskVerifyType.Cancelled)
                                {
                                    UpdateTaskStatus(info, TaskStatusEnum.CancelledByOther);
                                    return;
                                }

                                NotifyTaskStateChange(info);
                            }
                            else if (header.TaskType == TaskType.FolderTransfer)
                            {
                                // A folder entry keeps its name from the first '/' onward under
                                // the folder's local path: FilePath "/recv/Photos" with name
                                // "Photos/a/b.jpg" gives "/recv/Photos/a/b.jpg".
                                recvFileName = info.FilePath + header.FileName.Substring(header.FileName.IndexOf('/'));
                                if (!IsInsideFolder(info.FilePath, recvFileName))
                                {
                                    Log.Information("Recv file name is outside the receive folder.");
                                    UpdateTaskStatus(info, TaskStatusEnum.Failed);
                                    return;
                                }
                            }

                            try
                            {
                                // A directory entry only creates the folder and reads no bytes,
                                // then the loop reads the next header.
                                if (header.IsDir)
                                {
                                    Folder.CreateFolder(recvFileName);
                                }
                                else
                                {
                                    //create new file
                                    var newPath = Path.GetDirectoryName(recvFileName);
                                    // Data is written to a random name in the target's folder and
                                    // moved into place only after a successful length check, so a
                                    // partial file never sits under the final name.
                                    var tmpPath = Path.Combine(newPath, Guid.NewGuid().ToString("N"));

                                    long writeLength = 0;
                                    // A zero-length file gets an empty temporary file and skips
                                    // the receive loop.
                                    if (header.FileLength == 0)
                                    {
                                        File.Create(tmpPath).Close();
                                    }
                                    else
                                    {
                                        // Bytes arrive in chunks of at most 300 KB until
                                        // FileLength bytes are written.
                                        byte[] recvBuffer = new byte[1024 * 300];
                                        using (FileStream fs = new FileStream(tmpPath, FileMode.Create))
                                        {
                                            do
                                            {
                                                var l = (int)clientSocket.Receive(recvBuffer, 0, recvBuffer.Length, SocketFlags.None);
                                                // A closed connection, or a Cancel or Deleted status
                                                // set on the shared TaskInfo (which TransferManager
                                                // may also hold), stops reading after the current
                                                // chunk.
                                                if (l == 0 || info.Status == TaskStatusEnum.Cancel ||
                                                    info.Status == TaskStatusEnum.Deleted)
                                                {
                                                    break;
                                                }

                                                fs.Write(recvBuffer, 0, l);
                                                writeLength += l;
                                                info.ProgressSize += (int)l;
                                                var costSeconds = DateTimeHelper.GetCostSeconds(startTime);
                                                // Progress is published at most about once a second
                                                // of connection time, tracked by lastTime.
                                                if (costSeconds - lastTime >= 1)
                                                {
                                                    lastTime = costSeconds;
                                                    // Speed is bytes so far over seconds since the
                                                    // connection started: 3,000,000 bytes after 2
                                                    // seconds gives 1,500,000 bytes per second.
                                                    var speed = info.ProgressSize / costSeconds;
                                                    // Percent uses integer arithmetic: 250 of 1000 bytes
                                                    // gives 25.
                                                    info.ProgressValue = (int)(info.ProgressSize * 100 / info.FileSize);
                                                    info.Speed = FileHelper.FormatFileSizeForSpeed((long)speed) + "/s";
                                                    NotifyTaskStateChange(info);
                                                }

                                            } while (writeLength < header.FileLength);
                                        }
                                    }

                                    // A cancelled or deleted task drops its temporary file and
                                    // returns with no file reply, so the finally block closes the
                                    // connection.
                                    if (info.Status == TaskStatusEnum.Cancel || info.Status == TaskStatusEnum.Deleted)
                                    {
                                        info.FilePath = string.Empty;
                                        tmpPath.DeleteFile();
                                        return;
                                    }

                                    // The file fails when the written length differs from
                                    // FileLength, unless the header turns verification off.
                                    reply = !header.IgnoreVerification && header.FileLength != writeLength ? TaskReplyType.Fail : TaskReplyType.Success;

                                    if (reply == TaskReplyType.Success)
                                    {
                                        // An existing file at the target path is deleted first so
                                        // the move can take its name.
                                        recvFileName.DeleteFile();
                                        File.Move(tmpPath, recvFileName);
                                    }
                                    else
                                    {
                                        info.FilePath = string.Empty;
                                        tmpPath.DeleteFile();
                                        UpdateTaskStatus(info, TaskStatusEnum.Failed);
                                    }

                                    Log.Information("Send recv file reply:{0}", reply);
                                    //send finish single file transfer
                                    var fileReplyData = BitConverter.GetBytes((int)reply);
                                    Array.Reverse(fileReplyData);
                                    clientSocket.Send(fileReplyData);
                                    if (reply != TaskReplyType.Success)
                                    {
                                        return;
                                    }
                                }

                                // Only File and FolderEnd finish the task; FolderStart and
                                // FolderTransfer fall through to break and wait for the next
                                // header.
                                if (header.TaskType == TaskType.File || header.TaskType == TaskType.FolderEnd)
                                {
                                    // A task whose completed size is below FileSize ends Failed,
                                    // unless verification is off.
                                    if (!header.IgnoreVerification && info.CompletedSize < info.FileSize)
                                    {
                                        UpdateTaskStatus(info, TaskStatusEnum.Failed);
                                    }
                                    else
                                    {
                                        UpdateTaskStatus(info, TaskStatusEnum.Completed);
                                    }
                                    return;
                                }
                            }
                            catch (Exception e)
                            {
                                // Any exception while writing fails the task and ends the
                                // connection.
                                UpdateTaskStatus(info, TaskStatusEnum.Failed);
                                Log.Warning(e, "Recv file occur error unknow.");
                                return;
                            }
                            // Leaving the switch this way sends the loop back to read the next
                            // header on the same socket.
                            break;

                        // Other task types have nothing further to deliver.
                        default:
                            return;
                    }
                }
            }
            catch (Exception e)
            {
                Log.Warning(e, "Rece Task Error:");
            }
            finally
            {
                // A task still Start or Running with fewer completed bytes than its size is marked
                // Failed, so an unexpected disconnect does not leave it looking active.
                if (info != null)
                {
                    if (info.Status == TaskStatusEnum.Start || info.Status == TaskStatusEnum.Running)
                    {
                        if (info.FileSize > 0 && info.CompletedSize < info.FileSize)
                        {
                            UpdateTaskStatus(info, TaskStatusEnum.Failed);
                        }
                    }
                }
                // The connection is closed in every case, including early returns and exceptions.
                CloseClient();
            }

        }

        /// <summary>
        /// Checks that a path resolves under a folder: the root gets one trailing separator so
        /// "/recv" accepts "/recv/a.txt" but rejects "/recv2/a.txt" and "/recv" itself. An empty or
        /// null folder means the current directory, and the ordinal comparison is case-sensitive.
        /// </summary>
        private static bool IsInsideFolder(string folder, string path)
        {
            var root = Path.GetFullPath(string.IsNullOrEmpty(folder) ? "." : folder)
                .TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            var full = Path.GetFullPath(path);
            return full.StartsWith(root, StringComparison.Ordinal);
        }

        /// <summary>
        /// Closes the client only while IsAlive reports it still connected.
        /// </summary>
        void CloseClient()
        {
            if (clientSocket != null && clientSocket.IsAlive())
            {
                clientSocket.Close();
            }
        }

        /// <summary>
        /// The removal looks at the status before this update: only a task already Deleted or
        /// Completed is dropped from the receive list. A new status is applied and announced unless
        /// the task is already Cancel or Deleted, so a user's cancel or delete is never
        /// overwritten.
        /// </summary>
        void UpdateTaskStatus(TaskInfo info, TaskStatusEnum status)
        {
            if (info.Status == TaskStatusEnum.Deleted || info.Status == TaskStatusEnum.Completed)
            {
                TransferManager.ShareInstance.RemoveReceiveTask(info.Identify);
            }

            if (info.Status != TaskStatusEnum.Cancel && info.Status != TaskStatusEnum.Deleted)
            {
                info.Status = status;
                NotifyTaskStateChange(info);
            }
        }

        /// <summary>
        /// Forwards every state change to whoever subscribed to TaskUpdate, passing EventArgs.Empty
        /// as the second argument.
        /// </summary>
        void NotifyTaskStateChange(TaskInfo info)
        {

            TaskUpdate?.Invoke(info, EventArgs.Empty);
        }
    }
}
