/*
 * Uploads a file to cloud storage in numbered parts and then asks the server to join them. Start
 * walks the block list in Extra, skips parts already marked OK, and reads each remaining part from
 * disk. Each part goes through retryMkBlock, then mkBlock, then uploadBlock. For each part,
 * mkBlock fetches signed headers from an auth URL keyed by the part's SHA-256. uploadBlock then
 * sends a PUT through an NSUrlConnection started on the main thread, and blocks on waitEvent until
 * the connection delegate finishes or Stop wakes it. mkComplete then posts an XML list of part
 * numbers and ETags. Status and progress go out through TaskUpdate, and nothing is reported once
 * the task is cancelled.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Threading;
using SeldeVia;
using Foundation;
using Xml = System.Xml;

namespace GarroVik.S3
{
    public class S3Client : NSObject, IClient
    {
        private TaskInfo task;
        private TaskActionDelegate taskUpdate;
        /// <summary>
        /// Set on the main thread by uploadBlock and cleared by Stop; Stop acts only while a
        /// connection exists.
        /// </summary>
        private NSUrlConnection connection;
        /// <summary>
        /// Handshake between the uploading thread and either the connection callbacks or Stop.
        /// </summary>
        private ManualResetEvent waitEvent = new ManualResetEvent(false);

        public BlkputExtra Extra { get; set; }

        /// <summary>
        /// Lock-free add and remove: the CompareExchange is retried until no other thread changed
        /// the delegate between the read and the swap.
        /// </summary>
        public event TaskActionDelegate TaskUpdate
        {
            add
            {
                TaskActionDelegate taskActionDelegate = taskUpdate;
                TaskActionDelegate a;
                do
                {
                    a = taskActionDelegate;
                    TaskActionDelegate value2 = (TaskActionDelegate)Delegate.Combine(a, value);
                    taskActionDelegate = Interlocked.CompareExchange(ref taskUpdate, value2, a);
                }
                while ((object)taskActionDelegate != a);
            }
            remove
            {
                TaskActionDelegate taskActionDelegate = taskUpdate;
                TaskActionDelegate a;
                do
                {
                    a = taskActionDelegate;
                    TaskActionDelegate value2 = (TaskActionDelegate)Delegate.Remove(a, value);
                    taskActionDelegate = Interlocked.CompareExchange(ref taskUpdate, value2, a);
                }
                while ((object)taskActionDelegate != a);
            }
        }

        /// <summary>
        /// The task must already carry BlockExtra, because its Blocks array drives both Start and
        /// mkComplete.
        /// </summary>
        public S3Client(TaskInfo task, TaskActionDelegate taskUpdate = null)
        {
            this.task = task;
            Extra = this.task.BlockExtra;
            this.taskUpdate = taskUpdate;
        }

        /// <summary>
        /// Hashes a part and hex-encodes the digest with Common.ToHexString; mkBlock puts this hash
        /// into the part auth URL.
        /// </summary>
        public static string ComputeSHA256(byte[] arrBytes)
        {
            SHA256Managed sHA256Managed = new SHA256Managed();
            return Common.ToHexString(((HashAlgorithm)sHA256Managed).ComputeHash(arrBytes));
        }

        /// <summary>
        /// Parts of 5,242,880 bytes (5 × 1,048,576): for example, 12,000,000 bytes / 5,242,880 ≈
        /// 2.29, and the ceiling gives 3.
        /// </summary>
        private int getBlockCount(long fsize)
        {
            return (int)Math.Ceiling(fsize / 5.24288E+06);
        }

        public void Start()
        {
            // Reset before the walk; in the loop only parts already marked OK add their length to
            // it.
            task.CompleteBlockSize = 0L;
            BlkputRet[] blocks = Extra.Blocks;
            foreach (BlkputRet blkputRet in blocks)
            {
                if (blkputRet.OK)
                {
                    Log.Information("STREAM_PROGRESS Block exists ({0}/{1}) size: {2}", new object[3]
                    {
            blkputRet.Index,
            Extra.Blocks.Length,
            blkputRet.Length
                    });
                    task.CompleteBlockSize += blkputRet.Length;
                    // Percentage of FileSize taken from CompletedSize, for example 30 of 120 bytes
                    // gives 25.
                    task.ProgressValue = (int)(task.CompletedSize * 100 / task.FileSize);
                    fire(task);
                    continue;
                }
                // Checked only before uploading a part, so parts already done are still counted
                // after the status leaves Start. Leaving here does not mark the task failed.
                if (task.Status != TaskStatusEnum.Start)
                {
                    break;
                }
                Log.Information("STREAM_PROGRESS Block upload ({0}/{1}) offset: {2} length: {3}  task length: {4}", new object[5]
                {
          blkputRet.Index,
          Extra.Blocks.Length,
          blkputRet.Offset,
          blkputRet.Length,
          task.CompleteBlockSize
                });
                // A fresh file stream is opened for each part and read at its Offset; Length is
                // cast to int for the read.
                byte[] blockData = new byte[blkputRet.Length];
                using (FileStream fileStream = File.OpenRead(task.FilePath))
                {
                    fileStream.Seek(blkputRet.Offset, SeekOrigin.Begin);
                    fileStream.Read(blockData, 0, (int)blkputRet.Length);
                }
                BlkputRet blkputRet2 = retryMkBlock(blockData, blkputRet.Index);
                // A null or not-OK result marks the task Failed and stops the walk. An exception
                // rethrown by retryMkBlock on its last try instead leaves Start.
                if (blkputRet2 == null || !blkputRet2.OK)
                {
                    updateStatus(TaskStatusEnum.Failed);
                    break;
                }
            }
            // Completion is attempted whenever the task is not cancelled and no part failed,
            // including after the walk stopped early on a status change.
            if (task.IsNotCancel && task.Status != TaskStatusEnum.Failed)
            {
                // A zero FileSize reports 100 here instead of dividing by zero.
                task.ProgressValue = (task.FileSize > 0) ? (int)(task.CompletedSize * 100 / task.FileSize) : 100;
                fire(task);
                bool completed = mkComplete();
                updateStatus((!completed) ? TaskStatusEnum.Failed : TaskStatusEnum.Completed);
            }
        }

        /// <summary>
        /// Cancels the part being sent and sets waitEvent, so the thread blocked in uploadBlock
        /// wakes and goes on to read whatever response the delegate holds.
        /// </summary>
        public void Stop()
        {
            if (connection != null)
            {
                connection.Cancel();
                connection.Dispose();
                connection = null;
                waitEvent.Set();
            }
        }

        /// <summary>
        /// Once the task is cancelled, both the status change and the notification are skipped, so
        /// a cancelled task keeps its status.
        /// </summary>
        private void updateStatus(TaskStatusEnum status)
        {
            if (task.IsNotCancel)
            {
                task.Status = status;
                TaskActionDelegate taskActionDelegate = taskUpdate;
                if ((object)taskActionDelegate != null)
                {
                    taskActionDelegate(task, EventArgs.Empty);
                }
            }
        }

        /// <summary>
        /// Forwards only infos flagged IsBlockChild, such as the per-part ones uploadBlock builds.
        /// The fire(task) calls in Start reach listeners only if the main task carries that flag
        /// too.
        /// </summary>
        private void fire(TaskInfo info)
        {
            if (task.IsNotCancel && info.IsBlockChild && taskUpdate != null)
            {
                taskUpdate(info, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Makes up to Extra.TryTimes tries, one second apart, and stops early on cancel or once
        /// the part entry has an ETag. Returns the part entry, or null if every try ended without
        /// an ETag. An exception on the last try is rethrown.
        /// </summary>
        private BlkputRet retryMkBlock(byte[] block, int index)
        {
            for (int i = 0; i < Extra.TryTimes; i++)
            {
                if (!task.IsNotCancel)
                {
                    break;
                }
                try
                {
                    BlkputRet blkputRet = mkBlock(block, index);
                    if (blkputRet != null)
                    {
                        // The result is stored on the shared entry by index, because mkComplete
                        // later reads the ETags from Extra.Blocks.
                        Extra.Blocks[index].ETag = blkputRet.ETag;
                        Extra.Blocks[index].OK = blkputRet.OK;
                    }
                }
                catch (Exception ex)
                {
                    if (i == Extra.TryTimes - 1)
                    {
                        throw ex;
                    }
                    // SpinUntil with a condition that is always false simply waits the full 1000
                    // ms before the next try.
                    SpinWait.SpinUntil(() => false, 1000);
                    continue;
                }
                if (!string.IsNullOrEmpty(Extra.Blocks[index].ETag))
                {
                    break;
                }
                if (i == Extra.TryTimes - 1)
                {
                    return null;
                }
                SpinWait.SpinUntil(() => false, 1000);
            }
            return Extra.Blocks[index];
        }

        private BlkputRet mkBlock(byte[] block, int index)
        {
            // Part numbers are 1-based, so index 0 is sent as part 1, and log-file transfers use
            // the feedback auth URL. The reply text holds the headers that uploadBlock parses.
            string url = string.Format((task.TransferFrom == AirTransferFrom.LogFile) ? AirSetting.UrlS3FeedbackAuthPart : AirSetting.UrlS3PartAuth, task.CloudKey, ComputeSHA256(block), index + 1, task.CloudToken);
            string token = WebHelper.Shares.GetString(url, 20, "").ToString();
            string uploadUrl = string.Format(AirSetting.UrlS3PartUpload, task.CloudBucket, task.CloudKey, index + 1, task.CloudToken);
            // An empty auth reply skips the upload and returns null, which retryMkBlock treats as
            // a try without an ETag.
            if (!string.IsNullOrEmpty(token))
            {
                string etag = uploadBlock(uploadUrl, token, block);
                if (!string.IsNullOrEmpty(etag))
                {
                    BlkputRet blkputRet = new BlkputRet();
                    blkputRet.ETag = etag;
                    blkputRet.OK = true;
                    return blkputRet;
                }
            }
            return null;
        }

        /// <summary>
        /// Builds a Parts document with one Part per non-null entry, numbered by array position
        /// plus one, for example Part 1 with its ETag, and posts it. Returns true only when the
        /// post gives Code 1 and the JSON reply has ret equal to 1.
        /// </summary>
        private bool mkComplete()
        {
            bool result = false;
            string accountId = AirSocket.Shares.User.AccountId;
            StringWriter stringWriter = new StringWriter();
            Xml.XmlWriter xmlWriter = new Xml.XmlTextWriter(stringWriter);
            xmlWriter.WriteStartDocument();
            xmlWriter.WriteStartElement("Parts");
            for (int i = 0; i < Extra.Blocks.Length; i++)
            {
                BlkputRet blkputRet = Extra.Blocks[i];
                if (blkputRet != null)
                {
                    xmlWriter.WriteStartElement("Part");
                    xmlWriter.WriteStartElement("PartNumber");
                    xmlWriter.WriteString((i + 1).ToString());
                    xmlWriter.WriteEndElement();
                    xmlWriter.WriteStartElement("ETag");
                    xmlWriter.WriteString(blkputRet.ETag);
                    xmlWriter.WriteEndElement();
                    xmlWriter.WriteEndElement();
                }
            }
            xmlWriter.WriteEndElement();
            string text = stringWriter.ToString();
            string url = string.Format((task.TransferFrom == AirTransferFrom.LogFile) ? AirSetting.UrlS3FeedbackComplete : AirSetting.UrlS3PartComplete, task.CloudKey, task.CloudToken, accountId);
            ExecuteResult executeResult = WebHelper.Shares.PostDataForTextHtml(url, text, 20);
            if (executeResult.Code == 1)
            {
                result = (JsonParser.ParseString(executeResult.ToString()).GetInt("ret") == 1);
            }
            else
            {
                Log.Information("ERROR complete_pic_f:{0}; m:{1};", executeResult.ReturnCode, executeResult.Message);
            }
            return result;
        }

        private string uploadBlock(string url, string token, byte[] blkdata)
        {
            string result = string.Empty;
            try
            {
                // The auth reply is JSON; its four header values are copied onto the PUT request.
                JsonObject headers = JsonParser.ParseString(token);
                string headerValue1 = headers["header-1"].ToString();
                string authorization = headers["Authorization"].ToString();
                string headerValue2 = headers["header-2"].ToString();
                string contentType = headers["header-3"].ToString();
                long contentLength = blkdata.Length;
                NSMutableUrlRequest request = new NSMutableUrlRequest(NSUrl.FromString(url));
                request.HttpMethod = "PUT";
                request["Authorization"] = authorization;
                request["Content-Type"] = contentType;
                request["header-2"] = headerValue2;
                request["header-1"] = headerValue1;
                request["Content-Length"] = contentLength.ToString();
                request.CachePolicy = NSUrlRequestCachePolicy.UseProtocolCachePolicy;
                request.TimeoutInterval = 20.0;
                Stream stream = new MemoryStream(blkdata, 0, blkdata.Length);
                stream.Position = 0L;
                if (stream.Length == 0)
                {
                    throw new Exception("byte[] Length is 0");
                }
                NSData nSData = NSData.FromStream(stream);
                if (nSData == null)
                {
                    throw new Exception("Stream to NSData is fail!");
                }
                NSMutableData nSMutableData = new NSMutableData();
                nSMutableData.AppendData(nSData);
                request.Body = nSMutableData;
                stream.Dispose();
                nSData.Dispose();
                // Reset before the connection starts, so only this part's completion or Stop
                // releases WaitOne.
                waitEvent.Reset();
                // A child TaskInfo sized to this block lets the connection delegate report this
                // part's progress separately.
                TBUrlConnectionDelegate ucd = new TBUrlConnectionDelegate(new TaskInfo
                {
                    FileSize = contentLength,
                    IsBlockChild = true,
                    Status = TaskStatusEnum.Start,
                    Url = url
                });
                // Passes child progress on and releases the waiting thread once the child's status
                // leaves Start.
                ucd.TaskUpdate += delegate (TaskInfo p, EventArgs ev)
                {
                    fire(p);
                    if (p.Status != TaskStatusEnum.Start)
                    {
                        waitEvent.Set();
                    }
                };
                // The connection is created and started on the main thread while this thread
                // blocks in WaitOne. Start must therefore run off the main thread, or the queued
                // start would never run.
                BeginInvokeOnMainThread(delegate
                {
                    connection = NSUrlConnection.FromRequest(request, ucd);
                    connection.Start();
                });
                waitEvent.WaitOne();
                NSHttpUrlResponse response = ucd.Response;
                NSObject value;
                // The part's ETag comes from the response headers; with no response or no ETag
                // header, the result stays empty.
                if (response != null && response.AllHeaderFields.TryGetValue(new NSString("ETag"), out value))
                {
                    result = value.ToString();
                }
            }
            catch (Exception ex)
            {
                // Errors are added to task.Error and logged, not thrown, so retryMkBlock sees them
                // only as an empty ETag.
                task.Error = task.Error + ex.ToString() + "...";
                Log.Warning(ex, "Error uploadBlock", Array.Empty<object>());
            }
            return result;
        }
    }
}
