/*
 * Uploads a local file to a remote storage service block by block, then asks the service to join
 * the blocks into one file. Start walks the block list held in Extra. Blocks already marked OK
 * only add to the progress. The rest are read from the file and sent by TryProvisionBlock, which
 * retries BlockPut until the returned CRC32 matches a local checksum. FinishUpload then posts the
 * block contexts in order, and every HTTP call goes through CallWithBinary. CallWithBinary starts
 * the connection on the main thread and blocks the calling thread on mreUpload until a status
 * change or Stop releases it, so Start must not run on the main thread.
 */
using SeldeVia;
using Foundation;
using Newtonsoft.Json;
using Serilog;
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;

namespace GarroVik.Qiniu
{
    public class QiniuClient : NSObject, IClient {

        /// <summary>
        /// Raised with the task concerned on progress and status changes; OnTaskUpdate and
        /// SetTaskStatus stop raising it once mTask.IsNotCancel is false.
        /// </summary>
        public event TaskActionDelegate TaskUpdate;

        /// <summary>
        /// The task being uploaded: its CloudToken, FilePath, FileSize and CloudKey drive the
        /// requests, and its progress, Status and Error are written back here.
        /// </summary>
        private TaskInfo mTask;

        /// <summary>
        /// Connection of the request in flight; it is assigned on the main thread inside
        /// CallWithBinary and cleared by Stop.
        /// </summary>
        private NSUrlConnection connection;

        /// <summary>
        /// Gate between the waiting upload thread and the connection: CallWithBinary resets it and
        /// waits on it, and Ucd_TaskUpdate or Stop set it.
        /// </summary>
        private ManualResetEvent mreUpload;

        /// <summary>
        /// Block state taken from the task in the constructor; TryProvisionBlock writes each
        /// block's result into Blocks, and FinishUpload reads their Ctx values back in array order.
        /// </summary>
        private BlkputExtra extra;
        public BlkputExtra Extra
        {
            get { return extra; }
            set { extra = value; }
        }

        /// <summary>
        /// Value for the Authorization header of every request; it is empty when no task is set.
        /// </summary>
        public string GetUpToken
        {
            get
            {
                if (mTask != null)
                {
                    return "UpToken " + mTask.CloudToken;
                }
                else
                {
                    return string.Empty;
                }
            }
        }

        /// <summary>
        /// task must not be null, because BlockExtra is read from it at once; the event starts with
        /// at most the one handler passed in.
        /// </summary>
        public QiniuClient(TaskInfo task, TaskActionDelegate taskUpdate = null)
        {
            mreUpload = new ManualResetEvent(false);
            mTask = task;
            Extra = mTask.BlockExtra;
            this.TaskUpdate = taskUpdate;
        }

        private int BlockCount(long size)
        {
            return (int)((size + ((1 << 22) - 1)) >> 22);
        }

        public void Start()
        {
            // Progress is rebuilt from zero on each run, so blocks finished in an earlier run are
            // counted once again in the loop below.
            mTask.CompleteBlockSize = 0;
            foreach (BlkputRet r in Extra.Blocks)
                if (r.OK)
                {//已存在
                    Log.Information("Block {Index}/{Count} already finish size:{Size}", r.Index, Extra.Blocks.Length, r.Length);
                    mTask.CompleteBlockSize += r.Length;
                    mTask.IsBlockChild = true;
                    // Integer percent, e.g. CompletedSize 4194304 of FileSize 10485760 gives
                    // 419430400 / 10485760 = 40.
                    mTask.ProgressValue = (int)(mTask.CompletedSize * 100 / mTask.FileSize);
                    OnTaskUpdate(mTask);             
                } else {
                    // Sending stops at the first pending block reached once the task is no longer
                    // in Start status.
                    if(mTask.Status != TaskStatusEnum.Start)
                        break;
                    Log.Information("Block {Index}/{Count} offset:{Offset} length:{Length} complete block size:{CompleteBlockSize}", r.Index, Extra.Blocks.Length, r.Offset, r.Length, mTask.CompleteBlockSize);
                    BlkputRet ret;
                    // The whole block is held in memory and read from its recorded offset; the
                    // file is reopened for each block.
                    byte[] data = new byte[r.Length];
                    using (var fs = System.IO.File.OpenRead(mTask.FilePath))
                    {
                        fs.Seek(r.Offset, System.IO.SeekOrigin.Begin);
                        fs.Read(data, 0, (int)r.Length);
                        fs.Close();
                    }
                    // r.Index is the slot in Extra.Blocks that TryProvisionBlock fills with the
                    // reply.
                    ret = TryProvisionBlock(data, r.Index, (int)r.Length);
                    // A block that still fails after its retries marks the task Failed, and that
                    // status skips the finishing request below.
                    if (ret == null || !ret.OK){
                        SetTaskStatus(TaskStatusEnum.Failed);
                        break;
                    }
                }
            if (mTask.IsNotCancel && mTask.Status != TaskStatusEnum.Failed)
            {//非取消
                // A zero-byte file reports 100 instead of dividing by zero.
                mTask.ProgressValue = mTask.FileSize > 0 ? (int)(mTask.CompletedSize * 100 / mTask.FileSize) : 100;
                OnTaskUpdate(mTask);
                // The file is joined only now, from the Ctx of every block.
                CallRet ret = FinishUpload(mTask.CloudKey, mTask.FileSize);
                if (ret != null && ret.OK)
                {
                    SetTaskStatus(TaskStatusEnum.Completed);
                } else {
                    SetTaskStatus(TaskStatusEnum.Failed);
                }
            } 
        }

        /// <summary>
        /// Cancels the request in flight and releases the thread waiting in CallWithBinary, which
        /// then builds its result from whatever the delegate holds. With no open connection it does
        /// nothing.
        /// </summary>
        public void Stop()
        {
            if(connection != null) {
                connection.Cancel();
                connection.Dispose();
                connection = null;
                mreUpload.Set();
            }
        }

        /// <summary>
        /// Status changes are dropped once the task is cancelled, so a cancel is never overwritten
        /// by Failed or Completed.
        /// </summary>
        private void SetTaskStatus(TaskStatusEnum status)
        {
            if (mTask.IsNotCancel) {
                mTask.Status = status;
                TaskUpdate?.Invoke(mTask, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Only tasks with IsBlockChild set reach listeners; Start sets it on the main task when it
        /// finds a finished block, and CallWithBinary sets it per request from the content type.
        /// </summary>
        private void OnTaskUpdate(TaskInfo task)
        {
            if (mTask.IsNotCancel && task.IsBlockChild && TaskUpdate != null) {
                TaskUpdate(task, EventArgs.Empty);
            }
        }

        #region HttpAction+
        /// <summary>
        /// Sends one block up to Extra.TryTimes times, waiting one second between tries. It returns
        /// the block's entry in Extra.Blocks once the CRC32 reported by the server equals the one
        /// computed here over the first writtenSize bytes. A mismatch on the last try returns null,
        /// and an exception on the last try is rethrown. A zero TryTimes, or a cancel before
        /// sending, returns the entry unchanged, and Start then judges it by its OK flag.
        /// </summary>
        private BlkputRet TryProvisionBlock(byte[] workBlock, int ctxIdx, int writtenSize)
        {       
            uint checksum = CRC32.CheckSumBytes(workBlock, writtenSize);

            for (int retry = 0; retry < Extra.TryTimes; retry++)
            {
                if(!mTask.IsNotCancel)
                    break;
                try
                {
                    BlkputRet putRet = BlockPut(workBlock, writtenSize);
                    if (putRet != null) {
                        // The reply is copied into the existing entry rather than replacing it, so
                        // its Index, Offset and Length stay as they were.
                        Extra.Blocks[ctxIdx].Ctx = putRet.Ctx;
                        Extra.Blocks[ctxIdx].Crc32 = putRet.Crc32;
                        Extra.Blocks[ctxIdx].CheckSum = putRet.CheckSum;
                        Extra.Blocks[ctxIdx].OK = putRet.OK;
                    }
                }
                catch (Exception ex)
                {
                    if (retry == Extra.TryTimes - 1)
                    {
                        throw ex;
                    }
                    // SpinUntil with a condition that never holds simply waits out its one-second
                    // timeout.
                    SpinWait.SpinUntil(() => false, 1000);
                    continue;
                }

                // A null reply leaves the old Crc32 in place, so this comparison then decides on
                // the stored value.
                if (Extra.Blocks[ctxIdx] != null && checksum == Extra.Blocks[ctxIdx].Crc32)
                {
                    break;
                }

                // A mismatch on the last try gives null, which Start treats as a failed block.
                if (retry == Extra.TryTimes - 1)
                {
                    return null;
                }
                SpinWait.SpinUntil(() => false, 1000);
            }
            return Extra.Blocks[ctxIdx];
        }

        /// <summary>
        /// Posts the block bytes to the bput endpoint with the size in the path, and reads ctx,
        /// checksum and crc32 from the JSON reply. A field missing from the reply keeps its
        /// default. A non-OK reply returns null, which makes the caller retry.
        /// </summary>
        private BlkputRet BlockPut(byte[] block, int size)
        {
            string url = string.Format("{0}/bput/{1}", QiniuSetting.UPLOAD_AREA, size);
            CallRet ret = CallWithBinary(url, "application/octet-stream", new MemoryStream(block, 0, size), size);
            if (ret.OK)
            {
                BlkputRet blkputRet = new BlkputRet();
                var blkputRetDict = JsonConvert.DeserializeObject<Dictionary<string, object>>(ret.Response);
                object value;
                if (blkputRetDict.TryGetValue("ctx", out value))
                {
                    blkputRet.Ctx = (string)value;
                }
                if (blkputRetDict.TryGetValue("checksum", out value))
                {
                    blkputRet.CheckSum = (string)value;
                }
                if (blkputRetDict.TryGetValue("crc32", out value))
                {
                    // Json.NET puts integers into an object dictionary as long, so the value is
                    // converted rather than cast.
                    blkputRet.Crc32 = Convert.ToUInt32(value);
                }
                blkputRet.OK = true;
                return blkputRet;
            }
            return null;
        }

        /// <summary>
        /// Builds the mkfile path from the file size, then adds the key, MIME type, custom meta and
        /// callback parameters when they are present, each value passed through Base64URLSafe. A
        /// null key adds no key segment.
        /// </summary>
        private CallRet FinishUpload(string key, long fSize)
        { 
            StringBuilder requestURI = new StringBuilder();
            requestURI.AppendFormat("{0}/mkfile/{1}", QiniuSetting.UPLOAD_AREA, fSize);
            if (key != null)
            {
                requestURI.AppendFormat("/key/{0}", Base64URLSafe.ToBase64URLSafe(key));
            }
            if (!string.IsNullOrEmpty(Extra.MimeType))
            {
                requestURI.AppendFormat("/mimeType/{0}", Base64URLSafe.ToBase64URLSafe(Extra.MimeType));
            }
            if (!string.IsNullOrEmpty(Extra.CustomMeta))
            {
                requestURI.AppendFormat("/meta/{0}", Base64URLSafe.ToBase64URLSafe(Extra.CustomMeta));
            }
            if (Extra.CallbackParams != null && Extra.CallbackParams.Count > 0)
            {
                StringBuilder callbackParamsToString = new StringBuilder();
                foreach (string k in Extra.CallbackParams.Keys)
                {
                    // Callback keys go into the path as given; only their values are encoded.
                    callbackParamsToString.AppendFormat("/{0}/{1}", k, Base64URLSafe.ToBase64URLSafe(Extra.CallbackParams[k]));
                }
                requestURI.Append(callbackParamsToString);
            }
            int blockCnt = Extra.Blocks.Length;
            using (Stream body = new MemoryStream())
            {
                for (int i = 0; i < blockCnt; i++)
                {
                    // Contexts are written in array order as ASCII, with a separator byte between
                    // neighbours and none after the last, so three blocks give three contexts and
                    // two separators.
                    byte[] ctx = Encoding.ASCII.GetBytes(Extra.Blocks[i].Ctx);
                    body.Write(ctx, 0, ctx.Length);
                    if (i != blockCnt - 1)
                    {
                        body.WriteByte(44);
                    }
                }
                // Rewound after writing; CallWithBinary also sets Position to 0 before it copies
                // the bytes.
                body.Seek(0, SeekOrigin.Begin);
                return CallWithBinary(requestURI.ToString(), "text/plain", body, body.Length);
            }
        }

        /// <summary>
        /// Posts body with the upload token, then waits until the delegate reports a status other
        /// than Start or Stop cancels. Any exception is appended to the task's Error and returned
        /// as a BadRequest CallRet, so callers get a result rather than an exception.
        /// </summary>
        public CallRet CallWithBinary(string url, string contentType, Stream body, long length)
        {
            try {
                NSMutableData data = new NSMutableData();

                var request = new NSMutableUrlRequest(NSUrl.FromString(url));
                request.HttpMethod = "POST";
                request["Content-Type"] = contentType;
                request["Content-Length"] = length.ToString();
                request["Authorization"] = GetUpToken;
                request.CachePolicy = NSUrlRequestCachePolicy.UseProtocolCachePolicy;
                // NSMutableUrlRequest takes its timeout in seconds, so each request gets 20
                // seconds.
                request.TimeoutInterval = 20;

                body.Position = 0;
                var nsData = NSData.FromStream(body);

                if (nsData == null)
                {
                    throw new Exception("Http Post request OpenOutputStream write body exception");
                }

                data.AppendData(nsData);
                request.Body = data;
                // body is disposed once its bytes have been copied into the request, so a caller
                // cannot read the stream again after this call.
                body.Dispose();
                nsData.Dispose();

                // Reset before the connection starts, so a Set left over from an earlier request
                // or from Stop does not let WaitOne return at once.
                mreUpload.Reset();

                // A separate TaskInfo tracks this one request: its FileSize is the body length,
                // and its IsBlockChild decides whether OnTaskUpdate forwards its progress.
                var ucd = new TBUrlConnectionDelegate(new TaskInfo()
                {
                    FileSize = length,
                    IsBlockChild = LocalizationExtensions.Compare(contentType, "application/octet-stream"),
                    Status = TaskStatusEnum.Start,
                    Url = url
                });
                ucd.TaskUpdate += Ucd_TaskUpdate;

                // The connection is created and started on the main thread; the delegate raises
                // its TaskUpdate into Ucd_TaskUpdate.
                this.BeginInvokeOnMainThread(() =>
                {      
                    //Start UploadTask
                    connection = NSUrlConnection.FromRequest(request, ucd);
                    connection.Start();
                });
                // Blocks this thread with no timeout; only Ucd_TaskUpdate or Stop release it.
                mreUpload.WaitOne();

                // When RecvData is null, for example after Stop, the response text is empty.
                return new CallRet((HttpStatusCode)(int)ucd.StatusCode, ucd.RecvData != null ? ucd.RecvData.ToString() : "");
            } catch (Exception ex) {
                mTask.Error += ex.ToString() + "\r\n";
                Log.Warning(ex, $"QiniuClient CallWithBinary");
                return new CallRet(HttpStatusCode.BadRequest, ex);
            }
        }

        /// <summary>
        /// Passes request progress on, and wakes the thread waiting in CallWithBinary once the
        /// request's task leaves Start status.
        /// </summary>
        private void Ucd_TaskUpdate (TaskInfo task, EventArgs e)
        {
            OnTaskUpdate(task);
            if (task.Status != TaskStatusEnum.Start)
                mreUpload.Set();
        }
        #endregion
    }
}
