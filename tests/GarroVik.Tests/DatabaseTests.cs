using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading;
using Cloud;
using SeldeVia;
using Xunit;

namespace GarroVik.Tests
{
    /// <summary>
    /// The program's local stores: phone notifications (AirNotifyDB), server messages (AirMsgDB) and
    /// file-transfer records (AirFileTransferDB) in SQLite under the DB folder, and the analytics queue
    /// (AirActionCollectDB) in the cache folder. Each test uses device and account ids of its own.
    /// </summary>
    public class DatabaseTests
    {
        static string NewId(string prefix) => prefix + "'" + Guid.NewGuid().ToString("N");

        [Fact]
        public void APhoneNotificationIsStoredAndReadBackForItsDevice()
        {
            var deviceId = NewId("phone");
            AirNotify push(string title, long time, string from)
            {
                // As AirSocket stores a "notification" push: converted, given the sending device, then inserted.
                var json = "{\"apkid\":\"com.example.chat\",\"id\":\"msg'" + time + "\",\"title\":\"" + title + "\",\"content\":\"It's 5 o'clock\","
                    + "\"appinfo\":\"{\\\"name\\\":\\\"Chat\\\"}\",\"time\":" + time + "}";
                var notify = AirNotify.Convert(AirSocket.Shares, JsonParser.ParseString(json), "");
                notify.Device = new AirDevice { DeviceID = from };
                notify.PType = "notification";
                Assert.True(AirNotifyDB.Instance.InsertNotify(notify));
                return notify;
            }
            var older = push("Mum's message", 1700000000000, deviceId);
            var newer = push("Dad's message", 1700000600000, deviceId);
            push("Someone else's", 1700000300000, NewId("phone"));

            Assert.True(File.Exists(Path.Combine(Folder.DBFolder, "AirNotify.db")));
            var stored = AirNotifyDB.Instance.GetNotify(deviceId);
            Assert.Equal(new[] { "Dad's message", "Mum's message" }, stored.Select(n => n.Title));
            Assert.Equal(newer.PID, stored[0].PID);
            Assert.Equal("It's 5 o'clock", stored[1].Content);
            Assert.Equal("com.example.chat", stored[1].ApkID);
            Assert.Equal("msg'1700000000000", stored[1].MsgID);
            Assert.Equal("Chat", stored[1].AppName);
            Assert.Equal(older.Date.ToString("s"), stored[1].Date.ToString("s"));
            Assert.Equal(deviceId, stored[1].Device.DeviceID);

            Assert.True(AirNotifyDB.Instance.DeleteNotify(older.PID));
            Assert.Single(AirNotifyDB.Instance.GetNotify(deviceId));
            Assert.True(AirNotifyDB.Instance.RemoveAll(deviceId));
            Assert.Empty(AirNotifyDB.Instance.GetNotify(deviceId));
        }

        [Fact]
        public void AServerMessageIsStoredAndReadBackForItsAccountOldestFirst()
        {
            var accountId = NewId("account");
            AirMsgBase message(string content, DateTime date)
            {
                var msg = new AirMsgBase(null) { From = "server", PType = "ann", AccountID = accountId, Content = content };
                msg.Date = date;
                Assert.True(AirMsgDB.Instance.InsertMsg(msg));
                return msg;
            }
            message("{\"title\":\"Today's news\"}", new DateTime(2024, 5, 2, 10, 0, 0));
            message("{\"title\":\"Yesterday's news\"}", new DateTime(2024, 5, 1, 10, 0, 0));

            Assert.True(File.Exists(Path.Combine(Folder.DBFolder, "AirMsg.db")));
            var stored = AirMsgDB.Instance.GetAllMsg(accountId);
            Assert.Equal(new[] { "{\"title\":\"Yesterday's news\"}", "{\"title\":\"Today's news\"}" }, stored.Select(m => m.Content));
            Assert.Equal(new DateTime(2024, 5, 1, 10, 0, 0), stored[0].Date);
            Assert.Equal("server", stored[0].From);
            Assert.Equal("ann", stored[0].PType);

            Assert.True(AirMsgDB.Instance.DeleteMsg(stored[0].PID.ToString()));
            Assert.Single(AirMsgDB.Instance.GetAllMsg(accountId));
            Assert.True(AirMsgDB.Instance.RemoveAll(accountId));
            Assert.Empty(AirMsgDB.Instance.GetAllMsg(accountId));
        }

        [Fact]
        public void AReceivedFileIsRecordedUpdatedCommittedAndDeleted()
        {
            var db = AirFileTransferDB.ShareInstance;
            var device = new AirDevice { DeviceID = NewId("phone") };
            // As TaskSocket records a file it starts to receive.
            var task = new TaskInfo
            {
                Identify = Guid.NewGuid().ToString("N"),
                IsDownload = true,
                Device = device,
                TransferFrom = AirTransferFrom.Nearby,
                FileName = "O'Brien's photo.jpg",
                FilePath = "/home/user/Downloads/O'Brien's photo.jpg",
                FileSize = 2048,
                Status = TaskStatusEnum.Start,
            };
            Assert.True(db.InsertFileTransfer(task, true));
            Assert.True(File.Exists(Path.Combine(Folder.DBFolder, "AirFileTransfer.db")));
            Assert.False(db.InsertFileTransfer(task)); // the same transfer is not recorded twice
            Assert.True(db.InsertFileTransfer(task, true)); // a retry replaces its record
            Assert.Equal(1, db.GetFileTransferCount(device.DeviceID));

            // As TransferManager saves the end of the transfer, and TaskCommit its report.
            task.Status = TaskStatusEnum.Completed;
            task.ProgressSize = 2048;
            Assert.True(db.UpdateFileTransfer(task));
            Assert.Contains(db.GetFileTransfersNotCommit(), t => t.Identify == task.Identify);
            Assert.True(db.UpdateFileTransferCommit(task.Identify));
            Assert.DoesNotContain(db.GetFileTransfersNotCommit(), t => t.Identify == task.Identify);

            var stored = Assert.Single(db.GetFileTransfers(device.DeviceID));
            Assert.Equal(task.Identify, stored.Identify);
            Assert.Equal(TaskStatusEnum.Completed, stored.Status);
            Assert.Equal("O'Brien's photo.jpg", stored.FileName);
            Assert.Equal(task.FilePath, stored.FilePath);
            Assert.Equal(2048, stored.FileSize);
            Assert.Equal(2048, stored.ProgressSize);
            Assert.Equal(AirTransferFrom.Nearby, stored.TransferFrom);
            Assert.True(stored.IsDownload);

            Assert.True(db.DeleteFileTransfer(task.Identify));
            Assert.Empty(db.GetFileTransfers(device.DeviceID));
        }

        static byte[] Read(Socket socket, int count)
        {
            var data = new byte[count];
            for (int got = 0, n; got < count; got += n)
                Assert.True((n = socket.Receive(data, got, count - got, SocketFlags.None)) > 0, "the connection ended early");
            return data;
        }

        // A file sent to another Mac over its file port (TransferManager → TaskAction): the receiver takes the header
        // and every byte, then the connection drops before its receipt. The record says Failed, not Completed.
        [Fact]
        public void AFileSentWhoseReceiptNeverComesIsRecordedAsFailed()
        {
            var path = Path.Combine(TestHome.Path, "Mum's letter.txt");
            var content = Encoding.UTF8.GetBytes(string.Concat(Enumerable.Repeat("Dear all, it's spring here. ", 400)));
            File.WriteAllBytes(path, content);
            var receiver = new TcpListener(IPAddress.Loopback, 0);
            receiver.Start();
            var device = new AirDevice(NewId("mac"));
            device.NetOption = new AirNetOption { IPAddress = "127.0.0.1", FilePort = ((IPEndPoint)receiver.LocalEndpoint).Port };
            var task = new TaskInfo(false, device) { FileName = Path.GetFileName(path), FilePath = path, FileSize = content.Length };
            var ended = new ManualResetEventSlim();
            TaskActionDelegate update = (t, e) => { if (t == task && !t.IsRunning) ended.Set(); };
            TransferManager.ShareInstance.TaskUpdate += update;
            try
            {
                TransferManager.ShareInstance.Add(task);
                var accepting = receiver.AcceptSocketAsync();
                Assert.True(accepting.Wait(TimeSpan.FromSeconds(20)), "the file was not sent");
                using (var peer = accepting.Result)
                {
                    peer.ReceiveTimeout = 10000;
                    var length = Read(peer, 4);
                    Array.Reverse(length);
                    Read(peer, BitConverter.ToInt32(length, 0));
                    peer.Send(new byte[] { 0, 0, 0, 1 }); // the header is taken
                    Assert.Equal(content, Read(peer, content.Length));
                    peer.LingerState = new LingerOption(true, 0); // closed with a reset: no receipt
                }
                Assert.True(ended.Wait(TimeSpan.FromSeconds(20)), "the transfer did not end");
                Assert.Equal(TaskStatusEnum.Failed, task.Status);
                Assert.Equal(TaskStatusEnum.Failed, Assert.Single(AirFileTransferDB.ShareInstance.GetFileTransfers(device.DeviceID)).Status);
            }
            finally
            {
                TransferManager.ShareInstance.TaskUpdate -= update;
                receiver.Stop();
            }
        }

        // A connection to the file port that is no transfer (here a web request, handed on as AirFileServer hands each
        // connection): its first four bytes ("GET ") are no header length to reserve some 1.1 GB for.
        [Fact]
        public void AWebRequestOnTheFilePortIsEndedWithoutReservingItsFirstBytesAsAHeader()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            try
            {
                using var client = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
                client.Connect((IPEndPoint)listener.LocalEndpoint);
                client.Send(Encoding.ASCII.GetBytes("GET / HTTP/1.1\r\nHost: mac\r\n\r\n"));
                client.Shutdown(SocketShutdown.Send);
                var server = listener.AcceptSocket();
                server.ReceiveTimeout = 5000;
                long before = GC.GetAllocatedBytesForCurrentThread();
                TransferManager.ShareInstance.Add(new TaskSocket(server));
                Assert.InRange(GC.GetAllocatedBytesForCurrentThread() - before, 0, 1024 * 1024);
            }
            finally
            {
                listener.Stop();
            }
        }

        // A device's transfer counters (TransferManager.TaskUpdateForDevice) count its uploads only: cancelling a
        // download that waits beside a running upload leaves the upload counted.
        [Fact]
        public void CancellingAWaitingDownloadLeavesTheRunningUploadCounted()
        {
            var device = new AirDevice(NewId("phone"));
            var upload = new TaskInfo(false, device) { FileName = "Dad's notes.txt", FilePath = Path.Combine(TestHome.Path, "Dad's notes.txt"), FileSize = 10 };
            var download = new TaskInfo(true, device) { FileName = "Holiday's photo.jpg", FileSize = 2048 };
            TaskActionCollection counted = null;
            Action<TaskInfo, TaskActionCollection> update = (t, c) => counted = t == download ? c : counted;
            TransferManager.ShareInstance.TaskUpdateForDevice += update;
            try
            {
                TransferManager.ShareInstance.Add(upload);
                TransferManager.ShareInstance.Add(download);
                TransferManager.ShareInstance.Cancel(download);
                Assert.Equal(TaskStatusEnum.Cancel, download.Status);
                Assert.True(upload.IsRunning);
                Assert.Equal(1, counted.TotalCount);
            }
            finally
            {
                TransferManager.ShareInstance.TaskUpdateForDevice -= update;
                TransferManager.ShareInstance.Cancel(upload);
            }
        }

        [Fact]
        public void AnalyticsRowsOutliveARestartAndOnlyTheUploadedBatchIsDropped()
        {
            var queue = AirActionCollectDB.ShareInstance;
            queue.DeleteRow(queue.GetAllRow());
            queue.AddRow("{\"event\":\"a\"}");
            queue.AddRow("{\"event\":\"b'c\"}");
            queue.SaveDataTable();
            Assert.True(File.Exists(Path.Combine(Folder.CacheFolder, "AirAct.log.dll")));

            // The next launch loads the saved queue, records one more action, then uploads a batch.
            var next = (AirActionCollectDB)Activator.CreateInstance(typeof(AirActionCollectDB), true);
            var batch = next.GetRows(20);
            Assert.Equal(new[] { "{\"event\":\"a\"}", "{\"event\":\"b'c\"}" }, batch.Select(r => r["Json"].ToString()));
            next.AddRow("{\"event\":\"d\"}");
            next.DeleteRow(batch);

            Assert.Equal(new[] { "{\"event\":\"d\"}" }, next.GetAllRow().Select(r => r["Json"].ToString()));
        }

        // The main timer's notification statistics (AirNotifyCollector.Send): a batch the stat server did not take stays
        // and goes with the next send.
        [Fact]
        public void NotificationStatsTheServerDidNotTakeAreSentWithTheNextSend()
        {
            const string host = "stat.devicehub.example", path = "/api/json/appmsg_logs";
            var routes = (Dictionary<string, Func<Call, object>>)typeof(CloudServer).GetField("routes", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(TestCloud.Server);
            var take = routes[host + path];
            var collector = (AirNotifyCollector)Activator.CreateInstance(typeof(AirNotifyCollector), true);
            var notify = AirNotify.Convert(AirSocket.Shares, JsonParser.ParseString("{\"apkid\":\"com.example.chat\",\"id\":\"msg'1\",\"title\":\"Mum's message\",\"time\":1700000000000}"), "");
            notify.Device = new AirDevice { DeviceID = NewId("phone") };
            collector.AddNotify(notify, 1);

            TestCloud.Server.Route(host, path, call => null);
            try
            {
                collector.Send();
            }
            finally
            {
                TestCloud.Server.Route(host, path, take);
            }
            var sent = TestCloud.State.Counts.GetValueOrDefault(host + path);
            collector.Send();
            Assert.True(TestCloud.State.Counts.GetValueOrDefault(host + path) > sent, "the batch the server did not take was dropped");
        }
    }
}
