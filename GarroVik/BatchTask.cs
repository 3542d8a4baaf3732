/*
 * Groups TaskInfo items into one batch and runs the verification handshake for that batch with the
 * target device over TCP. Each item added through Add also adds its FileSize to TotalLength.
 * SendVerifyThread may refresh the batch UI, then runs SendVerify on a background thread.
 * SendVerify connects to the device's file port and sends a length-prefixed JSON header describing
 * this machine, plus the file list when it is a request. It then reads a 4-byte reply code and
 * reports the outcome to TransferManager, keyed by Identity. Device and Socket must be set before
 * SendVerify runs, because it reads the peer address and the user fields from them.
 */
using System;
using System.Collections.Generic;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using SeldeVia;
using Newtonsoft.Json.Linq;
using Serilog;

namespace GarroVik
{
    /// <summary>
    /// One outgoing batch, keyed by Identity, whose result is reported to TransferManager under
    /// that key.
    /// </summary>
    public class BatchTask
    {
        /// <summary>
        /// Set by the constructor to the creation time in Unix milliseconds as a string; SendVerify
        /// sends it back as the numeric bid field.
        /// </summary>
        public string Identity { get; set; }

        public AirDevice Device { get; set; }

        public List<TaskInfo> Items { get; set; }

        public AirSocket Socket { get; set; }

        /// <summary>
        /// Defaults to Nearby and is sent as the header's transfer_from; each item sends its own
        /// TransferFrom in the file list.
        /// </summary>
        public AirTransferFrom TransferFrom { get; set; }

        /// <summary>
        /// Grows only through Add, so items put straight into Items are not counted here.
        /// </summary>
        public long TotalLength { get; set; }

        public int Count
        {
            get
            {
                return Items.Count;
            }
        }

        public BatchTask()
        {
            Identity = DateTimeHelper.ToUnixMilliseconds(DateTime.Now).ToString();
            Items = new List<TaskInfo>();
            TransferFrom = AirTransferFrom.Nearby;
            TotalLength = 0;
        }

        public void Add(TaskInfo task)
        {
            Items.Add(task);
            TotalLength += task.FileSize;
        }

        /// <summary>
        /// Returns the socket whether or not the connect succeeded, so callers must check Connected
        /// themselves.
        /// </summary>
        private Socket createSocket(string ipaddress, int port, int timeout)
        {
            var bufferSize = AirConfig.Shares.TransferBufferSize;
            Log.Information("BatchTask->try to connect socket (ip : {0}, port : {1})", ipaddress, port);
            var m_socketClient = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
            // Each buffer first tries 1 MiB; if the setter throws, it falls back to 30720 bytes.
            try
            {
                m_socketClient.SendBufferSize = 1048576;
            }
            catch
            {
                m_socketClient.SendBufferSize = 30720;
            }
            try
            {
                m_socketClient.ReceiveBufferSize = 1048576;
            }
            catch
            {
                m_socketClient.ReceiveBufferSize = 30720;
            }
            // Sends and receives block for at most 20 seconds, so SendVerify cannot hang forever
            // waiting on a silent peer.
            m_socketClient.ReceiveTimeout = 20 * 1000;
            m_socketClient.SendTimeout = 20 * 1000;
            m_socketClient.Blocking = true;
            try
            {
                // The callback only signals the event, so WaitOne returns at the first connect
                // outcome or after timeout milliseconds, whichever comes first.
                ManualResetEvent waitEvent = new ManualResetEvent(false);
                m_socketClient.BeginConnect(ipaddress, port, ar =>
                {
                    waitEvent.Set();
                }, null);
                waitEvent.WaitOne(timeout);
            }
            catch (Exception exp)
            {
                Log.Warning(exp, "TaskManager.TaskAction.CreateSocket");
            }
            return m_socketClient;
        }

        #region 上传任务传输
        /// <summary>
        /// The UI refresh is skipped only when both flags are false, that is, for a plain refusal.
        /// </summary>
        public void SendVerifyThread(bool request, bool allows)
        {
            if (request || allows)
            {
                TransferManager.ShareInstance.RefreshBatchTaskUI(this);
            }
            ThreadManager.Shares.Start(
                "BatchTask.SendVerifyThread",
                () => SendVerify(request, allows),
                null,
                ThreadPriority.Normal);
        }

        public void SendVerify(bool request, bool allows)
        {
            Socket socket = null;
            try
            {
                // Connects to the device's file port with a 5000 ms connect wait.
                socket = createSocket(Device.NetOption.IPAddress, Device.NetOption.FilePort, 5000);
                if (socket.Connected)
                {
                    // request takes priority, so a request is always sent as RequestVerify, whatever
                    // allows holds.
                    var verify_status = request ? TaskVerifyType.RequestVerify : allows ? TaskVerifyType.Allows : TaskVerifyType.Refuse;
                    string account_id = string.Empty, uniqueDeviceId = string.Empty, account = string.Empty, nickName = string.Empty;
                    // These values come from the Socket property, not from the local socket just
                    // opened.
                    account_id = Socket.User.AccountId;
                    uniqueDeviceId = Socket.DeviceID;
                    account = Socket.User.Account;
                    nickName = Socket.User.NickName;
                    // Describes this machine to the peer: the account, the computer name, the
                    // local IP and the local file server port.
                    var devInfo = new JObject();
                    devInfo.Add("account_id", account_id);
                    devInfo.Add("mail", account);
                    devInfo.Add("nick_name", nickName);
                    devInfo.Add("name", Common.GetComputerName());
                    devInfo.Add("model", "Mac");
                    devInfo.Add("local_ip", Common.GetIPAddress());
                    devInfo.Add("local_port", AirFileServer.FILE_SERVER_PORT.ToInt32());

                    JObject header = new JObject();
                    header.Add("unique_device_id", uniqueDeviceId);
                    header.Add("ver", Common.GetVersionNumber());
                    header.Add("bid", Identity.ToLong());
                    header.Add("device_type", 3); // Device::TYPE_PC
                    header.Add("type", 6);// MSG_TYPE_BEFORE_RECV_FILE
                    header.Add("transfer_from", (int)TransferFrom);
                    header.Add("verify_status", (int)verify_status);
                    header.Add("device_info", devInfo);
                    // A non-request message carries only the header and its verify_status, with no
                    // file list.
                    if (request)
                    {
                        JObject body = new JObject();
                        JArray list = new JArray();
                        foreach (var item in Items)
                        {
                            JObject obj = new JObject();
                            // Items whose name contains ".DS_Store" are left out of the list but
                            // still counted in TotalLength.
                            if (!item.FileName.ContainsEx(".DS_Store", false))
                            {
                                // Uses the account id when the device's TransferFrom is Account,
                                // and the unique device id otherwise.
                                obj.Add("channel_id", (Device.TransferFrom == AirTransferFrom.Account) ? account_id : uniqueDeviceId);
                                obj.Add("device_id", uniqueDeviceId);
                                obj.Add("device_model", Common.GetComputerName());

                                obj.Add("file_name", item.FileName);
                                obj.Add("file_length", item.FileSize);
                                obj.Add("device_type", 3); // Device::TYPE_PC
                                obj.Add("transfer_from", (int)item.TransferFrom);
                                // type and is_dir carry the same 1/0 flag for directories.
                                obj.Add("type", item.IsDirectory ? 1 : 0);
                                obj.Add("is_dir", item.IsDirectory ? 1 : 0);
                                obj.Add("total_length", item.FileSize);
                                obj.Add("unique_id", item.Identify.ToLong());
                                obj.Add("verify_status", (int)verify_status);
                                list.Add(obj);
                            }
                        }
                        body.Add("list", list);
                        // The body goes in as a JSON string nested inside the header, not as a
                        // nested object.
                        header.Add("body", body.ToString());
                    }
                    var content = header.ToString();
                    // Frames the message as a 4-byte length followed by the UTF-8 JSON. Reversing
                    // the BitConverter bytes gives big-endian order on little-endian hosts; for
                    // example, a length of 300 is sent as 00 00 01 2C.
                    var chunk = Encoding.UTF8.GetBytes(content);
                    var length = chunk.Length;
                    byte[] buffer = BitConverter.GetBytes(length);
                    Array.Reverse(buffer);
                    socket.Send(buffer, 0, buffer.Length, SocketFlags.None);
                    Log.Information("BatchTask->lan verify send header length: {0} ", length);
                    socket.Send(chunk, 0, chunk.Length, SocketFlags.None);
                    Log.Debug("BatchTask->lan verify send header:{0} ", content);

                    // The reply is a single 4-byte code, reversed back from the same byte order
                    // before being read as a TaskReplyType.
                    var recvHeaderBuffer = new byte[4];
                    socket.Receive(recvHeaderBuffer, 0, recvHeaderBuffer.Length, SocketFlags.None);
                    Array.Reverse(recvHeaderBuffer);
                    TaskReplyType replyType = (TaskReplyType)BitConverter.ToInt32(recvHeaderBuffer, 0);
                    Log.Information("BatchTask->replyType: {0}, recvHeaderBuffer.Length, {1}", replyType, recvHeaderBuffer.Length);
                    // For requests, Allows starts the batch, Refused fails it and Verifying puts
                    // it on hold; any other code leaves the batch as it is.
                    if (request)
                    {
                        if (replyType == TaskReplyType.Allows)
                        {
                            TransferManager.ShareInstance.StartBatchTask(Identity);
                        }
                        else if (replyType == TaskReplyType.Refused)
                        {
                            TransferManager.ShareInstance.FailBatchTask(Identity);
                        }
                        else if (replyType == TaskReplyType.Verifying)
                        {
                            TransferManager.ShareInstance.WaitBatchTask(Identity);
                        }
                    }
                    else
                    {
                        // For allow or refuse messages, only a Cancelled reply changes anything,
                        // marking the batch as cancelled by the other side.
                        if (replyType == TaskReplyType.Cancelled)
                        {
                            TransferManager.ShareInstance.RefreshBatchTaskUI(this, TaskStatusEnum.CancelledByOther);
                        }
                    }
                }
                else
                {
                    Log.Information("BatchTask->socket connected failed.");
                    TransferManager.ShareInstance.FailBatchTask(Identity);
                }
            }
            catch (Exception exp)
            {
                // Errors during sending or receiving fail the batch, as a failed connection does.
                Log.Warning(exp, "SendVerify");
                TransferManager.ShareInstance.FailBatchTask(Identity);
            }
            finally
            {
                // The socket is closed only when it is connected; an unconnected socket is not
                // closed here.
                if (socket != null && socket.Connected)
                {
                    socket.Close();
                }
            }
        }
        #endregion

    }
}
