/*
 * Uploads a task's file to Qiniu in resumable blocks. Start walks Extra.Blocks, skips blocks
 * already marked OK, reads each remaining block from FilePath and sends it through
 * ResumableBlockPut, which retries Mkblock until the server's CRC32 matches the local one. If no
 * block failed and the task is not cancelled, Mkfile posts the joined block contexts to assemble
 * the file. Each HTTP call goes through CallWithBinary, which starts an NSUrlConnection on the
 * main thread and blocks the calling thread on _waitEvent until ul sees the request end or Stop
 * cancels it.
 */
using Newtonsoft.Json;
using Serilog;
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using Foundation;

namespace GarroVik.Qiniu
{
    public class QiniuClient : NSObject, IClient
    {
        const int blockBits = 22;
        const int blockMashk = (1 << blockBits) - 1;
        const int BLOCKSIZE = 1 << blockBits;
        /// <summary>
        /// Base address for both the mkblk and mkfile requests.
        /// </summary>
        const string UP_HOST = @"https://up.qbox.me";

        public event TaskActionDelegate TaskUpdate;

        TaskInfo _task;
        /// <summary>
        /// Connection in flight, created on the main thread in CallWithBinary and cleared by Stop.
        /// </summary>
        NSUrlConnection _conn;
        /// <summary>
        /// Holds the uploading thread inside CallWithBinary until ul or Stop sets it; it is reset
        /// before each request.
        /// </summary>
        ManualResetEvent _waitEvent = new ManualResetEvent(false);

        public BlkputExtra Extra { get; set; }

        /// <summary>
        /// Authorization header value: "UpToken " followed by the task's CloudToken, or an empty
        /// string when there is no task.
        /// </summary>
        public string GetUpToken
        {
            get
            {
                if (_task != null)
                {
                    return @"UpToken " + _task.CloudToken;
                }
                return string.Empty;
            }
        }

        public QiniuClient(TaskInfo task, TaskActionDelegate taskUpdate = null)
        {
            _task = task;
            Extra = _task.BlockExtra;
            TaskUpdate = taskUpdate;
        }

        private int block_count(long fsize)
        {
            return (int)((fsize + blockMashk) >> blockBits);
        }

        public void Start()
        {
            // Recounted from zero on each Start, so blocks already marked OK are added exactly
            // once.
            _task.CompleteBlockSize = 0;
            foreach (var item in Extra.Blocks)
            {
                // An uploaded block only adds to progress; setting IsBlockChild lets
                // onTaskUpdate(TaskInfo) pass the update on.
                if (item.OK)
                {
                    Log.Information("QiniuClient->Block {0} is already upload, total: {1}, size: {2}", item.Index, Extra.Blocks.Length, item.Length);
                    _task.CompleteBlockSize += item.Length;
                    _task.IsBlockChild = true;
                    _task.ProgressValue = (int)(_task.CompletedSize * 100 / _task.FileSize);
                    onTaskUpdate(_task);
                    continue;
                }

                // This check comes after the OK-block skip, so finished blocks are still counted,
                // but any status other than Start stops new uploads.
                if (_task.Status != TaskStatusEnum.Start)
                {
                    break;
                }

                Log.Information("QiniuClient->Start to upload block {0}, total: {1}, offset: {2}, length: {3}, CompleteBlockSize: {4}", item.Index, Extra.Blocks.Length, item.Offset, item.Length, _task.CompleteBlockSize);
                var ibody = new byte[item.Length];
                using (var fs = File.OpenRead(_task.FilePath))
                {
                    fs.Seek(item.Offset, SeekOrigin.Begin);
                    fs.Read(ibody, 0, (int)item.Length);
                    fs.Close();
                }

                var blk = ResumableBlockPut(ibody, item.Index, (int)item.Length);

                // A null or non-OK block marks the task Failed and stops the loop, so later blocks
                // are not tried.
                if (blk == null || !blk.OK)
                {
                    onTaskUpdate(TaskStatusEnum.Failed);
                    break;
                }
            }

            if (_task.IsNotCancel && _task.Status != TaskStatusEnum.Failed)
            {
                // A FileSize of 0 reports 100 rather than dividing; for example, CompletedSize
                // 3145728 of FileSize 6291456 gives 50.
                _task.ProgressValue = _task.FileSize > 0 ? (int)(_task.CompletedSize * 100 / _task.FileSize) : 100;
                onTaskUpdate(_task);
                // Only an OK mkfile reply marks the task Completed; anything else marks it Failed.
                var ret = Mkfile(_task.CloudKey, _task.FileSize);
                if (ret != null && ret.OK)
                {
                    onTaskUpdate(TaskStatusEnum.Completed);
                    return;
                }
                onTaskUpdate(TaskStatusEnum.Failed);
            }
        }

        /// <summary>
        /// Setting _waitEvent lets the blocked CallWithBinary return; with no open connection this
        /// does nothing.
        /// </summary>
        public void Stop()
        {
            if (_conn != null)
            {
                _conn.Cancel();
                _conn.Dispose();
                _conn = null;
                _waitEvent.Set();
            }
        }

        /// <summary>
        /// Status changes and notifications happen only while the task is not cancelled.
        /// </summary>
        private void onTaskUpdate(TaskStatusEnum status)
        {
            if (_task.IsNotCancel)
            {
                _task.Status = status;
                TaskUpdate?.Invoke(_task, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Forwards progress only when the passed task has IsBlockChild set, the shared task is not
        /// cancelled and a handler exists.
        /// </summary>
        private void onTaskUpdate(TaskInfo task)
        {
            if (_task.IsNotCancel && task.IsBlockChild && TaskUpdate != null)
            {
                TaskUpdate.Invoke(task, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Makes up to Extra.TryTimes attempts and writes each reply into Extra.Blocks[blkIdex].
        /// Returns that entry on a CRC match, null when the last attempt still mismatches, and the
        /// entry unchanged if TryTimes is 0.
        /// </summary>
        private BlkputRet ResumableBlockPut(byte[] body, int blkIdex, int blkSize)
        {
            var crc = System.IO.Hashing.Crc32.HashToUInt32(new ReadOnlySpan<byte>(body, 0, blkSize));
            for (int tryTime = 0; tryTime < Extra.TryTimes; tryTime++)
            {
                // A cancelled task stops retrying without sending another request.
                if (!_task.IsNotCancel)
                {
                    break;
                }

                try
                {
                    var ret = Mkblock(body, blkSize);
                    if (ret != null)
                    {
                        Extra.Blocks[blkIdex].Ctx = ret.Ctx;
                        Extra.Blocks[blkIdex].Crc32 = ret.Crc32;
                        Extra.Blocks[blkIdex].CheckSum = ret.CheckSum;
                        Extra.Blocks[blkIdex].OK = ret.OK;
                    }
                }
                catch (Exception ex)
                {
                    // An exception on the final attempt propagates to Start; an earlier one waits
                    // about one second and retries.
                    if (tryTime == Extra.TryTimes - 1)
                    {
                        throw ex;
                    }
                    // The condition is never true, so this waits the full 1000 ms.
                    SpinWait.SpinUntil(() => false, 1000);
                    continue;
                }

                // A matching CRC32 is the only early exit; a mismatch or a null Mkblock result
                // goes on to the next attempt.
                if (Extra.Blocks[blkIdex] != null && crc == Extra.Blocks[blkIdex].Crc32)
                    break;

                if (tryTime == Extra.TryTimes - 1)
                {
                    return null;
                }
                SpinWait.SpinUntil(() => false, 1000);
            }
            return Extra.Blocks[blkIdex];
        }

        /// <summary>
        /// POSTs one block to /mkblk/{blkSize}, for example /mkblk/4194304, and reads ctx, checksum
        /// and crc32 from the JSON reply; returns null when the call is not OK.
        /// </summary>
        private BlkputRet Mkblock(byte[] firstChunk, int blkSize)
        {
            string url = string.Format("{0}/mkblk/{1}", UP_HOST, blkSize);
            var ms = new MemoryStream(firstChunk, 0, blkSize);
            var ret = CallWithBinary(url, "application/octet-stream", ms, blkSize);
            if (ret.OK)
            {
                var b = new BlkputRet();
                var d = JsonConvert.DeserializeObject<Dictionary<string, object>>(ret.Response);
                object v;
                if (d.TryGetValue("ctx", out v))
                {
                    b.Ctx = (string)v;
                }
                if (d.TryGetValue("checksum", out v))
                {
                    b.CheckSum = (string)v;
                }
                if (d.TryGetValue("crc32", out v))
                {
                    b.Crc32 = Convert.ToUInt32(v);
                }
                b.OK = true;

                return b;
            }
            return null;
        }

        /// <summary>
        /// Appends optional base64 URL-safe key, mimeType, meta and callback segments to
        /// /mkfile/{fsize}; a null key or an empty MimeType or CustomMeta is left out.
        /// </summary>
        private CallRet Mkfile(string key, long fsize)
        {
            var sb = new StringBuilder();
            sb.AppendFormat("{0}/mkfile/{1}", UP_HOST, fsize);
            if (key != null)
                sb.AppendFormat("/key/{0}", Base64URLSafe.ToBase64URLSafe(key));
            if (!string.IsNullOrEmpty(Extra.MimeType))
                sb.AppendFormat("/mimeType/{0}", Base64URLSafe.ToBase64URLSafe(Extra.MimeType));
            if (!string.IsNullOrEmpty(Extra.CustomMeta))
                sb.AppendFormat("/meta/{0}", Base64URLSafe.ToBase64URLSafe(Extra.CustomMeta));
            if (Extra.CallbackParams != null && Extra.CallbackParams.Count > 0)
            {
                var paramSb = new StringBuilder();
                foreach (string k in Extra.CallbackParams.Keys)
                {
                    paramSb.AppendFormat("/{0}/{1}", k, Base64URLSafe.ToBase64URLSafe(Extra.CallbackParams[k]));
                }
                sb.Append(paramSb.ToString());
            }

            // Contexts are joined in Extra.Blocks order, so contexts a, b and c give the body
            // "a,b,c" with no trailing comma.
            var blkCount = Extra.Blocks.Length;
            using (Stream buffer = new MemoryStream())
            {
                for (int i = 0; i < blkCount; i++)
                {
                    var body = Encoding.ASCII.GetBytes(Extra.Blocks[i].Ctx);
                    buffer.Write(body, 0, body.Length);
                    if (i != blkCount - 1)
                    {
                        buffer.WriteByte(0x2c);//,
                    }
                }
                buffer.Seek(0, SeekOrigin.Begin);

                return CallWithBinary(sb.ToString(), "text/plain", buffer, buffer.Length);
            }
        }

        /// <summary>
        /// Must run off the main thread: the request is started there while WaitOne blocks the
        /// caller, so calling it from the main thread would wait forever. Exceptions come back as a
        /// BadRequest CallRet.
        /// </summary>
        public CallRet CallWithBinary(string url, string contentType, Stream body, long length)
        {
            try
            {
                var data = new NSMutableData();
                var request = new NSMutableUrlRequest(NSUrl.FromString(url));
                request.HttpMethod = "POST";
                request["Content-Type"] = contentType;
                request["Content-Length"] = length + "";
                request["Authorization"] = this.GetUpToken;
                request.CachePolicy = NSUrlRequestCachePolicy.UseProtocolCachePolicy;
                request.TimeoutInterval = 20;

                body.Position = 0;
                var d = NSData.FromStream(body);
                if (d == null)
                {
                    throw new Exception("data is null");
                }
                data.AppendData(d);
                request.Body = data;
                // Disposes the caller's stream, so that stream cannot be reused after this call.
                body.Dispose();
                d.Dispose();

                // Reset first, so that a Set left from the previous request cannot end this wait
                // at once.
                _waitEvent.Reset();

                // A separate TaskInfo tracks just this request; its IsBlockChild comes from
                // comparing contentType with octet-stream, which decides whether ul's progress
                // passes onTaskUpdate(TaskInfo).
                var ucd = new TBUrlConnectionDelegate(new TaskInfo
                {
                    FileSize = length,
                    IsBlockChild = LocalizationExtensions.Compare(contentType, "application/octet-stream"),
                    Status = TaskStatusEnum.Start,
                    Url = url
                });
                ucd.TaskUpdate += ul;

                BeginInvokeOnMainThread(() =>//避免子线程调用导致的崩溃
                {
                    _conn = NSUrlConnection.FromRequest(request, ucd);
                    _conn.Start();
                });
                // Waits with no limit; only ul seeing a non-Start status or a call to Stop
                // releases it.
                _waitEvent.WaitOne();
                return new CallRet((HttpStatusCode)(int)ucd.StatusCode, ucd.RecvData != null ? ucd.RecvData.ToString() : "");
            }
            catch (Exception ex)
            {
                // Each failure's text is appended to the task's Error on a line of its own.
                _task.Error += ex.ToString() + "\n";
                Log.Warning(ex, "Qiniu.CallWithBinary");
                return new CallRet(HttpStatusCode.BadRequest, ex);
            }
        }

        /// <summary>
        /// Forwards the request's progress and releases _waitEvent once its status leaves Start.
        /// </summary>
        private void ul(TaskInfo sender, EventArgs e)
        {
            onTaskUpdate(sender);
            if (sender.Status != TaskStatusEnum.Start)
            {
                _waitEvent.Set();
            }
        }
    }
}
