/*
 * Groups the files of one outgoing transfer into a batch and negotiates it with the receiving
 * device over a short-lived TCP connection. Add collects items and sums their sizes.
 * SendVerifyThread may refresh the UI, then runs SendVerify on a named ThreadManager thread.
 * SendVerify connects to the device's file port and sends one length-prefixed JSON command whose
 * exec_type is request, allow or cancel. It then reads a four-byte reply code and reports the
 * outcome to TransferManager by the batch Identity.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Net.Sockets;
using System.Net;
using System.Threading;
using LocalizationResources;
using System.IO;
using SeldeVia;
using Newtonsoft.Json.Linq;
using Serilog;

namespace GarroVik
{
    public class BatchTask
    {
        private string _identity;
        private AirDevice _device;
        private List<TaskInfo> _items;
        private AirSocket _socket;
        private AirTransferFrom _transferFrom;
        /// <summary>
        /// Holds the sum of FileSize over the items passed to Add; assigning Items directly does
        /// not change it.
        /// </summary>
        private long _totalLength;

        public string Identity { get => _identity; set => _identity = value; }
        public AirDevice Device { get => _device; set => _device = value; }
        public List<TaskInfo> Items { get => _items; set => _items = value; }
        public AirSocket Socket { get => _socket; set => _socket = value; }
        public AirTransferFrom TransferFrom { get => _transferFrom; set => _transferFrom = value; }
        public long TotalLength { get => _totalLength; set => _totalLength = value; }
        public int Count
        {
            get
            {
                return Items.Count;
            }
        }

        public BatchTask()
        {
            // Identity is the construction time in Unix milliseconds, as a string. SendVerify
            // sends it as the numeric taskid via ToLong and passes it to TransferManager's Start,
            // Fail and Wait calls.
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
        /// Tries 1 MB send and receive buffers and falls back to 30 KB if a setter throws. The
        /// callback only signals the event and the result of WaitOne is ignored, so the socket is
        /// returned whether or not it connected within timeout milliseconds, and callers check
        /// Connected.
        /// </summary>
        private Socket Connect(string ip, int port, int timeout)
        {
            var transSize = AirConfig.Shares.TransferBufferSize;

            Log.Information(LocalizedStrings.Instance.Get("ConnectDevice"), ip, port);
            Socket socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
            try
            {
                socket.SendBufferSize = 1024 * 1024;
            }
            catch
            {
                socket.SendBufferSize = 1024 * 30;
            }
            try
            {
                socket.ReceiveBufferSize = 1024 * 1024;
            }
            catch
            {
                socket.ReceiveBufferSize = 1024 * 30;
            }
            socket.ReceiveTimeout = 20000;
            socket.SendTimeout = 20000;
            socket.Blocking = true;
            try
            {
                ManualResetEvent waitEvent = new ManualResetEvent(false);
                socket.BeginConnect(ip, port, delegate (IAsyncResult ar)
                {
                    waitEvent.Set();
                }, null);
                waitEvent.WaitOne(timeout);
            }
            catch(Exception ex)
            {
                Log.Warning(ex, LocalizedStrings.Instance.Get("BatchSocketException"));
            }
            return socket;
        }

        public void SendVerifyThread(bool request, bool allows)
        {
            // The UI is refreshed for a request or an allow; a cancel, where both flags are false,
            // goes straight to sending.
            if(request | allows)
            {
                TransferManager.ShareInstance.RefreshBatchTaskUI(this);
            }
            // SendVerify runs on its own thread so that the 5-second connect wait and the
            // 20-second socket timeouts block that thread rather than the caller's.
            ThreadManager.Shares.Start(LocalizedStrings.Instance.Get("CheckSendTask"), delegate ()
            {
                SendVerify(request, allows);
            }, null, ThreadPriority.Normal);
            
        }

        public void SendVerify(bool request, bool allows)
        {
            Socket client = null;
            try
            {
                client = Connect(Device.NetOption.IPAddress, Device.NetOption.FilePort, 5000);
                if (client.Connected)
                {
                    // request takes precedence over allows: (true, any) gives Request, (false,
                    // true) gives Allow, and (false, false) gives Cancel.
                    TaskVerifyType taskVerifyType = (request ? TaskVerifyType.Request : (allows ? TaskVerifyType.Allow : TaskVerifyType.Cancel));

                    string myUId = string.Empty;
                    string myAccId = string.Empty;
                    string myAccount = string.Empty;
                    string myAccName = string.Empty;
                    myUId = Socket.User.AccountId;
                    myAccId = Socket.DeviceID;
                    myAccount = Socket.User.Account;
                    myAccName = Socket.User.NickName;

                    JObject sender = new JObject();
                    sender.Add("uid", myUId);
                    sender.Add("account", myAccount);
                    sender.Add("name", myAccName);
                    sender.Add("computer_name", Common.GetComputerName());
                    sender.Add("account_type", "1");
                    sender.Add("ip", Common.GetIPAddress());
                    // Sends the port that AirFileServer.StartThread published, so the receiver can
                    // reach this machine's file server.
                    sender.Add("server_port", AirFileServer.FILE_SERVER_PORT.ToInt32());

                    JObject request_resp = new JObject();
                    request_resp.Add("account_id", myAccId);
                    request_resp.Add("version", Common.GetVersionNumber());
                    request_resp.Add("taskid", Identity.ToLong());
                    request_resp.Add("cmd", 3);
                    request_resp.Add("import_cmd", 6);
                    request_resp.Add("transfer_from", (int)TransferFrom);
                    request_resp.Add("exec_type", (int)taskVerifyType);
                    request_resp.Add("sender", sender);

                    // Only a request carries the file list; allow and cancel messages send the
                    // envelope alone.
                    if (request)
                    {
                        JObject files = new JObject();
                        JArray files_array = new JArray();
                        foreach (var item in Items)
                        {
                            JObject file = new JObject();

                            // Entries whose name contains the <DIR> marker are skipped and are not
                            // listed.
                            if (item.FileName.ContainsEx("<DIR>"))
                            {
                                continue;
                            }

                            // uuid is the account id when the target device's TransferFrom is
                            // International, and the device id otherwise; device_uuid is always
                            // the device id.
                            file.Add("uuid", Device.TransferFrom == AirTransferFrom.International ? myUId : myAccId);
                            file.Add("device_uuid", myAccId);
                            file.Add("sender_name", Common.GetComputerName());
                            file.Add("file_name", item.FileName);
                            file.Add("file_size", item.FileSize);
                            file.Add("cmd", 3);
                            file.Add("transfer_from", (int)item.TransferFrom);
                            file.Add("import_cmd", item.IsDirectory ? 1 : 0);
                            file.Add("is_folder", item.IsDirectory ? 1 : 0);
                            file.Add("total_size", item.FileSize);
                            file.Add("taskid", item.Identify.ToLong());
                            file.Add("exec_type", (int)taskVerifyType);

                            files_array.Add(file);
                        }
                        files.Add("num", files_array);

                        // The file list is serialized to text and stored as a string value, so the
                        // receiver gets JSON nested inside a JSON string rather than a nested
                        // object.
                        request_resp.Add("task", files.ToString());
                    }

                    string s = request_resp.ToString();
                    byte[] bytes = Encoding.UTF8.GetBytes(s);
                    int len = bytes.Length;
                    byte[] lenBytes = BitConverter.GetBytes(len);

                    // Each frame is a 4-byte length followed by the UTF-8 body. BitConverter gives
                    // host byte order, so reversing makes the length big-endian on a little-endian
                    // host; for example, a 300-byte body is prefixed with 00 00 01 2C.
                    Array.Reverse(lenBytes);
                    client.Send(lenBytes, 0, lenBytes.Length, SocketFlags.None);
                    Log.Information(LocalizedStrings.Instance.Get("SendLength"), len);
                    client.Send(bytes, 0, bytes.Length, SocketFlags.None);

                    Log.Debug(LocalizedStrings.Instance.Get("SendTaskCMDContent"), s);

                    byte[] tcpResult = new byte[4];
                    client.Receive(tcpResult, 0, tcpResult.Length, SocketFlags.None);
                    // The reply is one 4-byte integer in the same byte order, reversed back before
                    // it is cast to TaskReplyType.
                    Array.Reverse(tcpResult);
                    var taskResp = (TaskReplyType)BitConverter.ToInt32(tcpResult, 0);
                    Log.Information(LocalizedStrings.Instance.Get("ReceiveTaskCMDResult"), taskResp, tcpResult.Length);

                    // For a request, Allows starts the batch, Refuse fails it and Verifying puts
                    // it into waiting; any other code changes nothing. For an allow or cancel,
                    // only a Cancelled reply has an effect: the batch is marked as cancelled by
                    // the other side.
                    if (request)
                    {
                        if (taskResp == TaskReplyType.Allows)
                        {
                            TransferManager.ShareInstance.StartBatchTask(Identity);
                        }
                        else if (taskResp == TaskReplyType.Refuse)
                        {
                            TransferManager.ShareInstance.FailBatchTask(Identity);
                        }
                        else if (taskResp == TaskReplyType.Verifying)
                        {
                            TransferManager.ShareInstance.WaitBatchTask(Identity);
                        }
                    }
                    else
                    {
                        if (taskResp == TaskReplyType.Cancelled)
                        {
                            TransferManager.ShareInstance.RefreshBatchTaskUI(this, TaskStatusEnum.CancelledByOther);
                        }
                    }
                }
                else
                {
                    // An unconnected socket after the wait fails the whole batch, just as any
                    // exception below does.
                    Log.Information(LocalizedStrings.Instance.Get("ConnectDeviceFailed"));
                    TransferManager.ShareInstance.FailBatchTask(Identity);
                }
            }
            catch (Exception e)
            {
                Log.Warning(e, LocalizedStrings.Instance.Get("BatchSendException"));
                TransferManager.ShareInstance.FailBatchTask(Identity);
            }
            finally
            {
                if (client != null && client.Connected)
                {
                    client.Close();
                }
            }
        }
    }
}
