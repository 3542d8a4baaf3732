/*
 * Bridges one NSUrlConnection transfer to a TaskInfo for either a download or an upload, raising
 * TaskUpdate as the transfer moves on. The connection calls ReceivedResponse first, which records
 * the HTTP status and opens a fresh buffer; ReceivedData then appends to it and reports progress
 * at most once a second. FinishedLoading or FailedWithError set the final state. A download is
 * held whole in memory until FinishedLoading writes it to FilePath. Every callback catches and
 * logs its own exceptions, so a failure never propagates back into the connection.
 */
using System;
using Foundation;
using System.IO;
using SeldeVia;

namespace GarroVik
{
    public class TBUrlConnectionDelegate : NSUrlConnectionDataDelegate
    {
        private TaskInfo _task;
        /// <summary>
        /// Set when the delegate is built, so elapsed time and speed are measured from
        /// construction, not from the first byte.
        /// </summary>
        private DateTime _startTime = System.DateTime.Now;
        /// <summary>
        /// Elapsed seconds at the last progress report, used to throttle reports to about one per
        /// second.
        /// </summary>
        private double _dblSeconds;
        private NSMutableData _recvData = null;
        /// <summary>
        /// Stays 0 until ReceivedResponse runs, and FinishedLoading treats 0 as a failure because
        /// it is below 200.
        /// </summary>
        private nint _statusCode = 0;
        private NSHttpUrlResponse _response;
        public bool GatherData { get; set; }

        public event TaskActionDelegate TaskUpdate;

        public NSMutableData RecvData
        {
            get { return _recvData; }
        }

        public nint StatusCode
        {
            get { return _statusCode; }
        }

        public NSHttpUrlResponse Response
        {
            get { return _response; }
        }

        public TBUrlConnectionDelegate() { }
        public TBUrlConnectionDelegate(TaskInfo task)
        {
            _task = task;
        }

        /// <summary>
        /// Chains to the empty constructor; unlike the single-argument constructor, GatherData
        /// defaults to true here rather than false.
        /// </summary>
        public TBUrlConnectionDelegate(TaskInfo task, TaskActionDelegate taskUpdate = null, bool gatherData = true) : this()
        {
            _task = task;
            GatherData = gatherData;
            if (taskUpdate != null)
                TaskUpdate = taskUpdate;
        }

        #region download & upload
        public override void SentBodyData(NSUrlConnection connection, nint bytesWritten, nint totalBytesWritten, nint totalBytesExpectedToWrite)
        {
            try
            {
                // Stores the size of this callback's chunk (bytesWritten), not the running total.
                _task.BytesWritten = (int)bytesWritten;
                onTaskUpdate();
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "TBUrlConnectionDelegate.SentBodyData");
            }
        }

        public override void ReceivedData(NSUrlConnection connection, NSData data)
        {
            try
            {
                // Data is buffered only for a 200 or 206 response, so an error body is never
                // appended or saved.
                if ((long)_statusCode == 200 || (long)_statusCode == 206)
                {
                    if (data != null)
                    {
                        _recvData.AppendData(data);
                    }

                    if (_task.IsDownload)
                    {
                        _task.ProgressSize = (long)_recvData.Length;
                        double _cntSeconds = DateTimeHelper.GetCostSeconds(_startTime);
                        if (_cntSeconds - _dblSeconds >= 1.0)
                        {
                            _dblSeconds = _cntSeconds;
                            // Integer percentage of the expected size, e.g. 512 bytes received of
                            // a 2048-byte FileSize gives 512*100/2048 = 25.
                            int progressValue = (int)((long)_recvData.Length * (long)100 / _task.FileSize);
                            // Average rate since construction, e.g. 2048 bytes after 2.0 seconds
                            // gives 1024 bytes per second, which is formatted and suffixed with
                            // "/s".
                            double progressiveSpeed = (double)_recvData.Length / _cntSeconds;

                            _task.ProgressValue = progressValue;
                            _task.Speed = FileHelper.FormatFileSizeForSpeed((long)progressiveSpeed) + "/s";

                            // A cancelled task still has its counters updated above, but no event
                            // is raised for it.
                            if (_task.Status != TaskStatusEnum.Cancel)
                            {
                                onTaskUpdate();
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "TBUrlConnectionDelegate.ReceivedData");
            }
        }

        public override void ReceivedResponse(NSUrlConnection connection, NSUrlResponse response)
        {
            try
            {
                NSHttpUrlResponse httpurlres = response as NSHttpUrlResponse;
                _response = httpurlres;
                _statusCode = httpurlres.StatusCode;
                // A new buffer for each response, so any data kept from an earlier response on the
                // same connection is dropped.
                _recvData = new NSMutableData();

                if (_task.IsDownload)
                {
                    if ((long)_statusCode == 200 || (long)_statusCode == 206)
                    {
                        // Content-Length is used only when the size is not already known; a header
                        // that fails to parse leaves FileSize at 0.
                        if (_task.FileSize == 0)
                        {
                            NSDictionary AllHeaders = httpurlres.AllHeaderFields;
                            if (AllHeaders.ContainsKey(new NSString("Content-Length")))
                            {
                                string strLengthAll = AllHeaders.ValueForKey(new NSString("Content-Length")).ToString();
                                long len = 0;
                                long.TryParse(strLengthAll, out len);
                                _task.FileSize = len;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "TBUrlConnectionDelegate.ReceivedResponse");
            }
        }

        public override void FailedWithError(NSUrlConnection connection, NSError error)
        {
            try
            {
                Log.Debug("TaskManager.TBUrlConnectionDelegate.FailedWithError -> {0}, url: {1}, isdownload: {2}, filename:{3} device:{4}",
                          error.LocalizedDescription, _task.Url, _task.IsDownload, _task.FileName, _task.Device != null ? _task.Device.Name : "");
                onTaskUpdate(TaskStatusEnum.Failed);
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "TBUrlConnectionDelegate.FailedWithError");
            }
        }

        public override void FinishedLoading(NSUrlConnection connection)
        {
            try
            {
                // Any status outside 2xx fails; a download must also be exactly 200 or 206.
                if ((long)_statusCode < 200 || (long)_statusCode >= 300 || (_task.IsDownload && (long)_statusCode != 200 && (long)_statusCode != 206))
                {
                    onTaskUpdate(TaskStatusEnum.Failed);
                    return;
                }
                if (_task.IsDownload)
                {
                    try
                    {
                        Folder.CreateFolder(Path.GetDirectoryName(_task.FilePath));
                        // Any existing file at FilePath is removed before the buffered data is
                        // written there.
                        _task.FilePath.DeleteFile();
                        NSError error;
                        if (!_recvData.Save(_task.FilePath, false, out error))
                        {
                            Log.Debug("TBUrlConnectionDelegate.FinishedLoading.Save -> {0}", error != null ? error.LocalizedDescription : "");
                            onTaskUpdate(TaskStatusEnum.Failed);
                            return;
                        }
                    }
                    catch (Exception ex)
                    {
                        Log.Warning(ex, "TBUrlConnectionDelegate.FinishedLoading.Save");
                        onTaskUpdate(TaskStatusEnum.Failed);
                        return;
                    }
                    if (GatherData)
                    {
                        // Reports the completed cloud download only after the file has been saved.
                        AirDataCollector.Shares.AddTask(AirSocket.Shares.ResponseCloudDownload, new object[] { _task.CloudKey, 2, _task.CloudID });
                    }
                }
                else
                {
                    // An upload is given an expiry seven days after it finishes.
                    _task.ExpireTime = DateTime.Now.AddDays(7);
                }
                // Both counters are forced to complete values before the Completed event, whatever
                // progress was last reported.
                _task.ProgressSize = _task.FileSize;
                _task.ProgressValue = 100;
                onTaskUpdate(TaskStatusEnum.Completed);
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "TBUrlConnectionDelegate.FinishedLoading");
            }
        }
        #endregion

        /// <summary>
        /// A cancelled task keeps its Cancel status, but the event is still raised so listeners see
        /// the final call.
        /// </summary>
        private void onTaskUpdate(TaskStatusEnum status)
        {
            if (_task.Status != TaskStatusEnum.Cancel)
            {
                _task.Status = status;
            }
            onTaskUpdate();
        }

        private void onTaskUpdate()
        {
            if (TaskUpdate != null)
            {
                TaskUpdate(_task, EventArgs.Empty);
            }
        }
    }
}
