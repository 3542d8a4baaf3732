/*
 * Uploads a file in parts to S3-compatible storage and then completes the multipart upload. Start
 * walks the block list in Extra, skipping parts already marked OK while counting their length
 * toward progress. It reads each remaining part from disk and sends it through ResumableBlockPut,
 * which retries Mkblock. Mkblock fetches signed headers from the server, then CallWithBinary PUTs
 * the bytes through NSUrlConnection on the main thread while the worker blocks on _waitEvent. If
 * no part failed, Mkfile posts the part numbers and ETags to finish the upload.
 */
using SeldeVia;
using Foundation;
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Xml;

namespace GarroVik.S3
{
    public class S3Client : NSObject, IClient
    {
        /// <summary>
        /// Shared with callers: progress, status and error text are written into this object.
        /// </summary>
        private TaskInfo _task;        
        /// <summary>
        /// 5 MiB per part. block_count gives 3 for a 12 MiB file, because 12 / 5 = 2.4 is rounded
        /// up.
        /// </summary>
        private const int BLOCKSIZE = 1024 * 1024 * 5;
        /// <summary>
        /// Connection for the current part, created on the main thread; Stop cancels it.
        /// </summary>
        private NSUrlConnection _conn;        
        public event TaskActionDelegate TaskUpdate;        
        public BlkputExtra Extra { get; set; }
        /// <summary>
        /// Blocks the uploading thread during each part PUT. It is reset before each request and
        /// set by the delegate handler or by Stop.
        /// </summary>
        private ManualResetEvent _waitEvent = new ManualResetEvent(false);
        public S3Client(TaskInfo task, TaskActionDelegate taskUpdate = null)
        {
            _task = task;
            Extra = _task.BlockExtra;
            TaskUpdate = taskUpdate;
        }
        /// <summary>
        /// Hex of the SHA-256 of a part's bytes, sent to the auth endpoint as the content hash.
        /// </summary>
        public static string ComputeSHA256(byte[] arrBytes)
        {
            var hasher = new SHA256Managed();
            var hashBytes = hasher.ComputeHash(arrBytes);
            return Common.ToHexString(hashBytes);
        }

        private int block_count(long fsize)
        {
            return (int)(Math.Ceiling(fsize / ((double)BLOCKSIZE)));
        }
        public void Start()
        {
            // Progress restarts at zero and is rebuilt from parts already marked OK, which lets a
            // resumed upload skip them.
            _task.CompleteBlockSize = 0;
            foreach (var blk in Extra.Blocks)
            {
                if (blk.OK)
                {
                    Log.Information("S3Client->Block {0} is already upload, total: {1}, size: {2}",blk.Index,Extra.Blocks.Length,blk.Length);
                    _task.CompleteBlockSize += blk.Length;
                    // Percent in integer math, CompletedSize * 100 / FileSize; for example, 10 MiB
                    // done of 25 MiB gives 40.
                    _task.ProgressValue = (int)(_task.CompletedSize * 100 / _task.FileSize);
                    // This overload raises TaskUpdate only when the task's IsBlockChild is set.
                    OnTaskUpdate(_task);
                }
                else
                {
                    // A task whose status is no longer Start ends the loop before the next part is
                    // read.
                    if (_task.Status != TaskStatusEnum.Start) break;
                    Log.Information("S3Client->Start to upload block {0}, total: {1}, offset: {2}, length: {3}, CompleteBlockSize: {4}",blk.Index,Extra.Blocks.Length,blk.Offset,blk.Length,_task.CompleteBlockSize);
                    // Each part is read from disk at its own offset, so only one part's bytes are
                    // held at a time.
                    byte[] buffer = new byte[blk.Length];
                    using (FileStream fs = System.IO.File.OpenRead(_task.FilePath))
                    {
                        fs.Seek(blk.Offset, SeekOrigin.Begin);
                        fs.Read(buffer, 0, (int)blk.Length);
                    }
                    var r = ResumableBlockPut(buffer, blk.Index);
                    // A part that ends without success marks the task Failed and stops the loop;
                    // the remaining parts stay not OK.
                    if (r == null||!r.OK) {
                        OnTaskUpdate(TaskStatusEnum.Failed);
                        break;
                    }
                }
            }
            // Completion is attempted only if the task is not cancelled and no part failed. A
            // zero-size file counts as 100 percent.
            if (_task.IsNotCancel && _task.Status != TaskStatusEnum.Failed)
            {
                _task.ProgressValue = _task.FileSize > 0 ? (int)(_task.CompletedSize * 100 / _task.FileSize) : 100;
                OnTaskUpdate(_task);
                bool isSuccess = Mkfile();
                OnTaskUpdate(isSuccess?TaskStatusEnum.Completed:TaskStatusEnum.Failed);
            }
        }

        /// <summary>
        /// Cancels the part in flight and releases the waiting thread. It does nothing if no
        /// connection exists.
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
        /// Status changes are dropped once the task is cancelled, so a late update cannot overwrite
        /// the cancel.
        /// </summary>
        private void OnTaskUpdate(TaskStatusEnum status)
        {
            if (_task.IsNotCancel)
            {
                _task.Status = status;
                TaskUpdate?.Invoke(_task,EventArgs.Empty);
            }
        }
        /// <summary>
        /// Forwards per-part progress from the connection delegate.
        /// </summary>
        private void OnTaskUpdate(TaskInfo task)
        {
            if (_task.IsNotCancel)
            {
                if (task.IsBlockChild) {
                    TaskUpdate?.Invoke(task, EventArgs.Empty);
                }                
            }
        }
        /// <summary>
        /// Tries a part up to Extra.TryTimes times, 1 second apart. It returns the stored block
        /// once an ETag is present, returns null when the last attempt still has none, and rethrows
        /// an exception from the last attempt. A cancel breaks out and returns the block as stored,
        /// whose OK flag then decides.
        /// </summary>
        BlkputRet ResumableBlockPut(byte[] body, int blkIdex)
        {
            for (int i = 0; i < Extra.TryTimes; i++)
            {
                if (!_task.IsNotCancel) break;
                try {
                    var result = Mkblock(body, blkIdex);
                    if (result != null) {
                        // The result is recorded on the shared block, so Mkfile and later runs see
                        // the ETag.
                        Extra.Blocks[blkIdex].ETag = result.ETag;
                        Extra.Blocks[blkIdex].OK = result.OK;
                    }
                    
                }
                catch(Exception e)
                {
                    if (i == Extra.TryTimes - 1)
                        throw e;
                    else
                    {
                        // SpinUntil with an always-false condition simply waits the full 1000 ms.
                        System.Threading.SpinWait.SpinUntil(() => { return false; }, 1000);
                        continue;
                    }
                }
                if (!Extra.Blocks[blkIdex].ETag.IsEmpty())
                {
                    break;
                }
                else
                {
                    if (i == Extra.TryTimes - 1) 
                    {
                        return null;
                    }
                    else
                    {
                        System.Threading.SpinWait.SpinUntil(() => { return false; }, 1000);
                    }                        
                }
            }
            return Extra.Blocks[blkIdex];
        }
        BlkputRet Mkblock(byte[] firstChunk, int blkIdex)
        {
            // The part number sent is the zero-based index plus one, because S3 part numbers start
            // at 1. Log-file transfers use the feedback auth endpoint.
            string uploadURL = string.Format(_task.TransferFrom == AirTransferFrom.LogFile?AirSetting.UrlS3FeedbackAuthPart:AirSetting.UrlS3PartAuth, _task.CloudKey, ComputeSHA256(firstChunk),blkIdex+1,_task.CloudToken);
            // The response is JSON holding the signed header values that CallWithBinary copies
            // onto the PUT.
            string strAuth = WebHelper.Shares.GetString(uploadURL, 20).ToString();
            string strUrl = string.Format(AirSetting.UrlS3PartUpload, _task.CloudBucket, _task.CloudKey, blkIdex + 1, _task.CloudToken);
            if (strAuth.IsNotEmpty())
            {                
                string eTag = CallWithBinary(strUrl, strAuth, firstChunk);
                if (!eTag.IsEmpty())
                {
                    return new BlkputRet() { ETag = eTag,OK=true };
                }
            }
            // Null means either no auth or no ETag; ResumableBlockPut treats it as a miss and
            // retries.
            return null;           
        }
        /// <summary>
        /// Builds CompleteMultipartUpload XML listing each non-null block's part number (index + 1)
        /// and ETag. It succeeds only when the transport code and the JSON code field are both 1.
        /// </summary>
        bool Mkfile()
        {
            bool isSuccess = false;
            var userId = AirSocket.Shares.User.AccountId;
            StringWriter str = new StringWriter();
            XmlWriter xmlWriter = new XmlTextWriter(str);
            xmlWriter.WriteStartDocument();

            xmlWriter.WriteStartElement("CompleteMultipartUpload");

            for (int i = 0; i < Extra.Blocks.Length; i++)
            {                
                var blk = Extra.Blocks[i];
                if (blk != null)
                {
                    xmlWriter.WriteStartElement("Part");

                    xmlWriter.WriteStartElement("PartNumber");
                    xmlWriter.WriteString((i+1).ToString());
                    xmlWriter.WriteEndElement();

                    xmlWriter.WriteStartElement("ETag");
                    xmlWriter.WriteString(blk.ETag);
                    xmlWriter.WriteEndElement();

                    xmlWriter.WriteEndElement();
                }                
            }
            xmlWriter.WriteEndElement();

            string sendXml = str.ToString();
            string url = string.Format(_task.TransferFrom == AirTransferFrom.LogFile?AirSetting.UrlS3FeedbackComplete:AirSetting.UrlS3PartComplete, _task.CloudKey, _task.CloudToken, userId);
            var ret = WebHelper.Shares.PostDataForTextHtml(url, sendXml, 20);
            if (ret.Code == 1)
            {
                var json = JsonParser.ParseString(ret.ToString());
                isSuccess = json.GetInt("code") == 1;
            }
            else
            {
                Log.Information("S3Client.Mkfile-> Code={0},Message={1}",ret.ReturnCode,ret.Message);
            }
            
            return isSuccess;
        }

        /// <summary>
        /// Returns the ETag response header, or an empty string on any error. Exceptions are
        /// appended to the task's Error text and logged rather than thrown.
        /// </summary>
        private string CallWithBinary(string strUrl, string strAuth, byte[] arrBytes)
        {
            string ret = string.Empty;
            try
            {

                // Date, x-amz-date, the content hash and Authorization must match what was signed,
                // so they are copied verbatim from the auth response.
                var objScope = JsonParser.ParseString(strAuth);
                string strX_S = objScope["Authorization"].ToString();
                string strDate = objScope["Date"].ToString();
                string strContentSha256 = objScope["x-amz-content-sha256"].ToString();
                string strXAmzDate = objScope["x-amz-date"].ToString();
                long lFileSize = arrBytes.Length;
                // this is the data
                NSMutableData post = new NSMutableData();
                NSMutableUrlRequest request = new NSMutableUrlRequest(NSUrl.FromString(strUrl));
                request.HttpMethod = "PUT";

                request["Date"] = strDate;
                request["X-amz-date"] = strXAmzDate;
                request["x-amz-content-sha256"] = strContentSha256;
                request["Authorization"] = strX_S;
                request["Content-Length"] = lFileSize.ToString();

                request.CachePolicy = NSUrlRequestCachePolicy.UseProtocolCachePolicy;
                request.TimeoutInterval = 20;

                var astream = new MemoryStream(arrBytes, 0, arrBytes.Length);
                astream.Position = 0;
                if (astream.Length == 0)
                {
                    throw new System.Exception("Stream is empty");
                }
                var data = NSData.FromStream(astream);
                if (data == null)
                {

                    throw new System.Exception("data is null");
                }
                post.AppendData(data);
                request.Body = post;
                astream.Dispose();
                data.Dispose();
                // Reset before starting, so a Set left over from a previous part cannot release
                // this wait early.
                _waitEvent.Reset();
                // A child TaskInfo tracks this part alone. Its updates flow to
                // OnTaskUpdate(TaskInfo), and any status other than Start wakes the waiting
                // thread.
                var ucd = new TBUrlConnectionDelegate(new TaskInfo() {FileSize=lFileSize,IsBlockChild=true,Status=TaskStatusEnum.Start,Url=strUrl});
                ucd.TaskUpdate += (sender, e) =>
                {
                    OnTaskUpdate(sender);
                    if (sender.Status != TaskStatusEnum.Start)
                    {
                        _waitEvent.Set();
                    }
                };
                // NSUrlConnection schedules on the run loop of the thread that starts it, so it is
                // created on the main thread while this worker blocks.
                BeginInvokeOnMainThread(()=> {
                    _conn = NSUrlConnection.FromRequest(request, ucd);
                    _conn.Start();
                });
                
                // There is no timeout; the wait ends only through the delegate handler or Stop.
                _waitEvent.WaitOne();
                var s = ucd.Response;
                if (s != null)
                {
                    // The ETag header value is returned exactly as the server sent it.
                    if (s.AllHeaderFields.TryGetValue(new NSString("ETag"), out NSObject eTag))
                    {
                        ret = eTag.ToString();
                    }
                }

            }
            catch (System.Exception e)
            {
                _task.Error += e.ToString() + "\n";
                Log.Warning(e,"S3Client.CallWithBinary");
            }
            return ret;
        }
    }
}
