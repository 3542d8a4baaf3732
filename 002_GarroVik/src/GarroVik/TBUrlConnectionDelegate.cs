/*
 * Tracks one HTTP transfer for a TaskInfo by handling NSUrlConnection callbacks. ReceivedResponse
 * must run before ReceivedData: it records the status code, creates a new RecvData buffer and may
 * fill in a missing FileSize from a response header. ReceivedData buffers the body only for 200 or
 * 206 and, for downloads, refreshes progress and speed at most once a second. FinishedLoading
 * checks the status, writes the buffer to FilePath for downloads or sets an expiry time otherwise,
 * and marks the task Completed; FailedWithError marks it Failed. Status changes go through
 * UpdateStatus, which never overwrites Cancel and always raises TaskUpdate; each callback catches
 * and logs its own exceptions.
 */
using System;
using Foundation;
using System.IO;
using SeldeVia;


namespace GarroVik
{
    public class TBUrlConnectionDelegate : NSUrlConnectionDataDelegate
    {
        #region 字段
        /// <summary>
        /// Set only by the overloads that take a task, and read by every callback.
        /// </summary>
        TaskInfo mTask;

        /// <summary>
        /// Start time for the speed estimate, which divides total bytes received by the seconds
        /// elapsed since this moment.
        /// </summary>
        DateTime mDateBegin;

        /// <summary>
        /// Elapsed seconds at the last progress refresh; compared with the current elapsed time to
        /// hold refreshes to one per second.
        /// </summary>
        double mSpeedTimeIntevalLast;
        #endregion

        #region 事件
        /// <summary>
        /// Raised by TaskUpdateNotify with the task as sender and EventArgs.Empty.
        /// </summary>
        public event TaskActionDelegate TaskUpdate;

        #endregion

        #region 属性

        /// <summary>
        /// 是否在下载完成后进行统计
        /// 备注:调用方可能只需要进行文件下载, 而不进行下载完成后的统计, 这种就可以生成这个的对象, 并将这个设置为 false
        /// </summary>
        /// <value><c>true</c> if gather data; otherwise, <c>false</c>.</value>
        public bool GatherData { get; set; }


        /// <summary>
        /// Gets the received data.
        /// </summary>
        /// <value>The recv data.</value>
        public NSMutableData RecvData {
            // Null until the first response arrives; each ReceivedResponse replaces it with a new
            // empty buffer.
            get;
            private set;
        }

        /// <summary>
        /// Gets the status code.
        /// </summary>
        /// <value>The status code.</value>
        public nint StatusCode {
            // Stays 0 if no response arrives, and 0 is below 200, so FinishedLoading then marks
            // the task Failed.
            get;
            private set;
        }

        /// <summary>
        /// Gets the response.
        /// </summary>
        /// <value>The response.</value>
        public NSHttpUrlResponse Response {
            // The latest response, cast to NSHttpUrlResponse.
            get;
            private set;
        }
        #endregion


        #region Public Methods

        /// <summary>
        /// GatherData keeps its default of false here, and mTask stays unset.
        /// </summary>
        public TBUrlConnectionDelegate ()
        {
            ModuleInitializer.Initialize ();

            // begin 用于估算传输速度
            mDateBegin = DateTime.Now;

            StatusCode = 0;
        }


        /// <summary>
        /// Initializes a new instance of the <see cref="TBUrlConnectionDelegate"/> class.
        /// </summary>
        /// <param name="task">Task.</param>
        public TBUrlConnectionDelegate (TaskInfo task) : this()
        {
            // begin 用于估算传输速度
            mDateBegin = DateTime.Now;

            StatusCode = 0;

            // GatherData stays false with this overload, so a finished download adds no collector
            // task.
            this.mTask = task;
        }

        /// <summary>
        /// 	Initializes a new instance of the <see cref="TBUrlConnectionDelegate"/> class.
        /// </summary>
        /// <param name="task">Task.</param>
        /// <param name="taskUpdate">Task update.</param>
        public TBUrlConnectionDelegate (TaskInfo task, TaskActionDelegate taskUpdate = null, bool gatherData = true) : this()
        {
            ModuleInitializer.Initialize ();

            this.mTask = task;
            // This overload defaults gatherData to true, unlike the one-argument overload.
            this.GatherData = gatherData;
            if (taskUpdate != null) {
                // Assignment replaces any handlers already attached.
                this.TaskUpdate = taskUpdate;
            }


        }
        #endregion


        public override void SentBodyData (NSUrlConnection connection, nint bytesWritten, nint totalBytesWritten, nint totalBytesExpectedToWrite)
        {
            try {
                
                // Stores only the size of the latest chunk, cast to int, not totalBytesWritten.
                mTask.BytesWritten = (int)bytesWritten;

                TaskUpdateNotify ();
            } catch (Exception e) {
                Log.Warning (e, StringDecoder.Decode (358318), new object[0]);
            }
        }


        public override void ReceivedData (NSUrlConnection connection, NSData data)
        {
            try {

                // Data is kept only for 200 and 206. Other statuses leave RecvData empty, and
                // FinishedLoading marks a download with them Failed.
                if (StatusCode == 200 || StatusCode == 206) {

                    //只有下载文件的时候才加这些文件信息到内存中
                    if (data != null) {
                        // The whole body is kept in memory until FinishedLoading saves it.
                        RecvData.AppendData (data);
                    }                    


                    // !!!!! 这个条件分支中所有的分类判断都是用来统计的, 与App自身的载入数据无关	!!!!!!

                    if (mTask.IsDownload) {
                        // 下载

                        mTask.ProgressSize = (long)RecvData.Length;

                        // For example, if cost is 3.5 and the last refresh was at 2.4, okSeconds
                        // is 1.1 and progress is refreshed.
                        double cost = DateTimeHelper.GetCostSeconds (mDateBegin);

                        double okSeconds = cost - mSpeedTimeIntevalLast;

                        // 每 1 秒才刷新一次	
                        if (okSeconds >= 1) {

                            // Recording the refresh time here restarts the one-second window.
                            mSpeedTimeIntevalLast = cost;

                            // 进度 的百分比
                            int pre = mTask.FileSize > 0 ? (int)(((long)RecvData.Length) * 100 / mTask.FileSize) : 0;
                            // 进度 的数值	(0 MB/s)
                            double speedValue = (double)RecvData.Length / cost;

                            // For example, 2,500,000 bytes of a 10,000,000-byte file gives 25;
                            // after 2.5 seconds the speed is 1,000,000 bytes per second before
                            // formatting.
                            mTask.ProgressValue = pre;
                            mTask.Speed = FileHelper.FormatFileSizeForSpeed ((long)speedValue) + "/s";

                            // A cancelled task still buffers data but raises no progress
                            // notifications.
                            if (mTask.Status != TaskStatusEnum.Cancel) {
                                TaskUpdateNotify ();
                            }
                        }

                    }
                }

            } catch (Exception e) {
                Log.Warning (e, StringDecoder.Decode (358394), new object[0]);
            }
        }



        public override void ReceivedResponse (NSUrlConnection connection, NSUrlResponse response)
        {
            try {
                NSHttpUrlResponse httpRes = response as NSHttpUrlResponse;

                this.Response = httpRes;
                this.StatusCode = httpRes.StatusCode;

                // A new buffer for each response means a later response discards the bytes
                // received after an earlier one.
                this.RecvData = new NSMutableData ();

                if (mTask.IsDownload) {

                    if (StatusCode == 200 || StatusCode == 206) {

                        // The header is used only when the caller gave no size; TryParse leaves 0
                        // for a value it can't parse.
                        if (mTask.FileSize == 0) {
                            
                            var resHeaders = httpRes.AllHeaderFields;
                            if (resHeaders.ContainsKey (new NSString (StringDecoder.Decode (337890)))) {
                                var clen = resHeaders.ValueForKey (new NSString (StringDecoder.Decode (337890))).ToString ();
                                long _clen = 0;
                                long.TryParse (clen, out _clen);
                                mTask.FileSize = _clen;
                            }
                        }
                    }
                }

            } catch (Exception e) {
                Log.Warning (e, StringDecoder.Decode (358470), new object[0]);
            }
        }


        public override void FailedWithError (NSUrlConnection connection, NSError error)
        {
            try {
                Log.Debug (StringDecoder.Decode (358554),
                    error.LocalizedDescription,
                    mTask.Url,
                    mTask.IsDownload,
                    mTask.FileName,
                    mTask.Device != null ? mTask.Device.Name : ""
                );

                // Notifies through UpdateStatus even if the task was cancelled, but leaves the
                // Cancel status in place.
                UpdateStatus (TaskStatusEnum.Failed);
            } catch (Exception e) {
                Log.Warning (e, StringDecoder.Decode (358778), new object[0]);
            }
        }




        public override void FinishedLoading (NSUrlConnection connection)
        {
            try {
                // Any non-2xx status, and for a download any status but 200 or 206, counts as
                // failure here.
                if (this.StatusCode < 200 || this.StatusCode >= 300 || (mTask.IsDownload && StatusCode != 200 && StatusCode != 206)) {
                    // For example, 304 always fails, and 204 fails for a download but completes a
                    // non-download.
                    UpdateStatus (TaskStatusEnum.Failed);
                    return;
                }


                if (mTask.IsDownload) {

                    try {
                        // Create the folder and delete any old file first, so Save writes a fresh
                        // file. A save failure is logged and the task is marked Failed.
                        Folder.CreateFolder (Path.GetDirectoryName (mTask.FilePath));
                        // The old file is removed first, and Save is called with atomically set to
                        // false, so the new file is written in place.
                        LocalizationExtensions.DeleteFile (mTask.FilePath);

                        NSError error;
                        if (!RecvData.Save (mTask.FilePath, false, out error)) {
                            UpdateStatus (TaskStatusEnum.Failed);
                            return;
                        }

                    } catch (Exception e) {
                        Log.Warning (e, StringDecoder.Decode (358860), new object[0]);
                        UpdateStatus (TaskStatusEnum.Failed);
                        return;
                    }

                    // Only downloads that were saved successfully reach this point.
                    if (this.GatherData) {
                        // 下载

                        AirDataCollector.Shares.AddTask (AirSocket.Shares.ResponseCloudDownload, new object[] {
                            mTask.CloudKey,
                            (int)TransferType.Cloud_Download,
                            mTask.CloudID
                        });
                    }
                } else {
                    // 浏览时下载完成

                    // 设置过期时间
                    mTask.ExpireTime = DateTime.Now.AddDays (7);
                }

                // FileSize can still be 0 if neither the caller nor the header supplied it.
                mTask.ProgressSize = mTask.FileSize;
                mTask.ProgressValue = 100;
                UpdateStatus (TaskStatusEnum.Completed);
            } catch (Exception e) {
                Log.Warning (e, StringDecoder.Decode (358952), new object[0]);
            }
        }

        #region Private Methods
        void UpdateStatus (TaskStatusEnum status)
        {
            // Cancel can't be overwritten, yet listeners are still notified.
            if (mTask.Status != TaskStatusEnum.Cancel) {
                mTask.Status = status;
            }
            TaskUpdateNotify ();
        }

        void TaskUpdateNotify ()
        {
            if (this.TaskUpdate != null) {
                this.TaskUpdate (mTask, System.EventArgs.Empty);			
            }
        }
        #endregion


    }
}
