/*
 * Holds the state of one transfer task, either a download or an upload, to a device or to cloud
 * storage, together with display fields such as the image, progress, speed and row selection. The
 * parameterless constructor sets the defaults, and the other two chain to it and then set the
 * direction and device. Derived properties compute the file category from the extension, the
 * completed byte count, whether cloud credentials are complete, whether the task may be deleted
 * and whether it is still active. Update copies progress from another instance, SetComplete marks
 * the task finished, and Clear resets it to Wait on the main thread. GetState turns the status
 * into an integer code.
 */
using System;
using System.Collections.Generic;
using AppKit;
using CoreGraphics;
using Foundation;
using Newtonsoft.Json.Linq;

namespace GarroVik
{
    public class TaskInfo
    {
        public NSImage Image { get; set; }
        public CGSize ImageSize { get; set; }

        public bool IsRead { get; set; }

        public long TaskIndex { get; set; }

        public string Thumb_Url { get; set; }

        public string Download_Url { get; set; }

        public double Duration { get; set; }

        /// <summary>
        /// None means not derived yet; the FileType getter fills it on first read.
        /// </summary>
        private TaskFileTypeEnum _fileType = TaskFileTypeEnum.None;

        public TaskFileTypeEnum FileType
        {
            get
            {
                // The value is derived once and cached, so a later change of FileName keeps the
                // old type unless FileType is reset to None. For example, "Photo.JPG" gives
                // ".JPG", then "jpg", then Picture; "notes.txt" and names without an extension
                // give File.
                if (_fileType == TaskFileTypeEnum.None && FileName.IsNotEmpty())
                {
                    var fileExt = System.IO.Path.GetExtension(FileName);
                    fileExt = fileExt.ToLower().TrimStart('.');

                    _fileType = TaskFileTypeEnum.File;
                    switch (fileExt)
                    {
                        case "bmp":
                        case "png":
                        case "jpg":
                        case "gif":
                        case "jpeg":
                        case "tif":
                        case "tiff":
                        case "jp2":
                            _fileType = TaskFileTypeEnum.Picture;
                            break;
                        case "amr":
                            _fileType = TaskFileTypeEnum.Audio;
                            break;
                    }
                }
                return _fileType;
            }
            set
            {
                _fileType = value;
            }
        }

        /// <summary>
        /// The task's kind, kept separately from the extension-based FileType; GetState checks it
        /// for Audio.
        /// </summary>
        public TaskTypeEnum Type { get; set; }
        public string Body { get; set; }

        public string Speed { get; set; }

        public int FeedbackId { get; set; }

        public int ProgressValue { get; set; }

        public string Identify { get; set; }

        public string FileName { get; set; }

        public string FilePath { get; set; }

        public long FileSize { get; set; }

        public long ProgressSize { get; set; }

        public long CompleteBlockSize { get; set; }

        /// <summary>
        /// Sums the two progress counters; for example, ProgressSize 300 and CompleteBlockSize 700
        /// give 1000.
        /// </summary>
        public long CompletedSize
        {
            get
            {
                return ProgressSize + CompleteBlockSize;
            }
        }

        public AirDevice Device { get; set; }

        /// <summary>
        /// Used by Clear to post itself onto the main thread.
        /// </summary>
        private NSObject _invokeObj = new NSObject();

        public bool IsRowSelected { get; set; }

        public TaskStatusEnum Status { get; set; }

        public bool IsCloud { get; set; }

        public TaskAction TaskAction { get; set; }

        public bool IsDownload { get; set; }

        /// <summary>
        /// Any task that is not a download counts as an upload.
        /// </summary>
        public bool IsUpload { get { return !IsDownload; } }

        public string Url { get; set; }
        public bool AllowsRetry { get; set; }

        /// <summary>
        /// 获取或设置 存储类型 （a = AMAZON）
        /// </summary>
        /// <remarks></remarks>
        public string CloudType { get; set; }

        /// <summary>
        /// True when CloudType.Compare("a") holds; the constructor's default "l" makes this false.
        /// </summary>
        public bool IsAMS
        {
            get
            {
                if (CloudType.Compare("a"))//Amazon 使用了 Bucket
                {
                    return true;
                }
                return false;
            }
        }

        public string CloudToken { get; set; }

        public string CloudKey { get; set; }

        public int CloudID { get; set; }

        public string CloudHash { get; set; }

        public string CloudBucket { get; set; }

        public DateTime CreateTime { get; set; }

        public DateTime CompletedTime { get; set; }

        public DateTime ExpireTime { get; set; }

        public bool IsDirectory { get; set; }

        public List<string> Children { get; set; }

        public bool IsFromMainForm { get; set; }

        public int AuthCostTime { get; set; }
        public bool IsCancelled { get; set; }
        public bool IsCancelRunning { get; set; }

        public bool IsDeleting { get; set; }

        public bool IsNearbyRetry { get; set; }
        public bool HasBatchVerify { get; set; }
        public AirTransferFrom TransferFrom { get; set; }

        public bool SizeLimit { get; set; }

        public int BytesWritten { get; set; }

        public bool IsBlockChild { get; set; }

        public bool IsBlock { get; set; }

        public string Error { get; set; }

        public long Pid { get; set; }

        public BlkputExtra BlockExtra { get; set; }

        /// <summary>
        /// Requires a non-empty type, key and token, plus a bucket when IsAmazonaws is true.
        /// </summary>
        public bool IsValid
        {
            get
            {
                if (IsAmazonaws)
                {
                    return !CloudType.IsEmpty() && !CloudKey.IsEmpty() && !CloudToken.IsEmpty() && !CloudBucket.IsEmpty();
                }
                return !CloudType.IsEmpty() && !CloudKey.IsEmpty() && !CloudToken.IsEmpty();
            }
        }

        /// <summary>
        /// The same test as IsAMS.
        /// </summary>
        public bool IsAmazonaws
        {
            get
            {
                return CloudType.Compare("a");
            }
        }

        /// <summary>
        /// Device is empty when the task has none, as after the parameterless or single-argument
        /// constructor.
        /// </summary>
        public override string ToString()
        {
            return string.Format("Device={3};FileName={2};Status={0};CompletedTime={1}", Status, CompletedTime, FileName, Device?.Name);
        }

        /// <summary>
        /// True for end states, and also for cloud downloads still waiting once ExpireTime has
        /// passed, which by default is seven days after construction.
        /// </summary>
        public bool CanDelete
        {
            get
            {
                return Status == TaskStatusEnum.Completed || Status == TaskStatusEnum.Failed || Status == TaskStatusEnum.Cancel || Status == TaskStatusEnum.CancelledByOther || Status == TaskStatusEnum.Refused ||
                (IsDownload && IsCloud && Status == TaskStatusEnum.Wait && ExpireTime < DateTime.Now);
            }
        }

        /// <summary>
        /// Applies the same credential rule as IsValid.
        /// </summary>
        public bool HasCloudInfo
        {
            get
            {
                if (CloudType.Compare("a"))
                {
                    return !CloudType.IsEmpty() && !CloudKey.IsEmpty() && !CloudToken.IsEmpty() && !CloudBucket.IsEmpty();
                }
                return !CloudType.IsEmpty() && !CloudKey.IsEmpty() && !CloudToken.IsEmpty();
            }
        }

        /// <summary>
        /// False once the status is Cancel or Deleted, or once IsCancelled is set, even while the
        /// status is still active.
        /// </summary>
        public bool IsNotCancel
        {
            get
            {
                return Status != TaskStatusEnum.Cancel && Status != TaskStatusEnum.Deleted && !IsCancelled;
            }
        }

        /// <summary>
        /// SocketFailed still counts as running, along with Wait, Connecting and Start.
        /// </summary>
        public bool IsRunning
        {
            get
            {
                return (Status == TaskStatusEnum.Wait || Status == TaskStatusEnum.Connecting || Status == TaskStatusEnum.Start || Status == TaskStatusEnum.SocketFailed);
            }
        }

        /// <summary>
        /// Chains to the parameterless constructor for the defaults, so Device stays null.
        /// </summary>
        public TaskInfo(bool isDownload)
            : this()
        {
            IsDownload = isDownload;
        }

        public TaskInfo(bool isDownload, AirDevice device)
            : this()
        {
            IsDownload = isDownload;
            Device = device;
        }

        /// <summary>
        /// Identify and Pid both come from DateTimeHelper.CurrentPid, with Identify as its string
        /// form; BatchTask sends it back as unique_id. CompletedTime starts equal to CreateTime.
        /// </summary>
        public TaskInfo()
        {
            FeedbackId = 0;
            Speed = "0KB/s";
            FileName = string.Empty;
            FilePath = string.Empty;
            Image = null;
            ProgressValue = 0;
            Status = TaskStatusEnum.Wait;
            IsRowSelected = false;
            FileSize = 0;
            Device = null;
            Url = string.Empty;
            Type = TaskTypeEnum.File;
            CreateTime = DateTime.Now;
            CompletedTime = CreateTime;
            ExpireTime = DateTime.Now.AddDays(7.0);
            Body = string.Empty;
            AllowsRetry = true;
            ProgressSize = 0;
            CompleteBlockSize = 0;
            CloudType = "l";
            CloudToken = string.Empty;
            CloudKey = string.Empty;
            CloudBucket = string.Empty;
            Identify = DateTimeHelper.CurrentPid.ToString();
            Pid = DateTimeHelper.CurrentPid;
            IsCancelled = false;
            IsNearbyRetry = false;
            BatchIdentity = string.Empty;
            HasBatchVerify = false;
            TransferFrom = AirTransferFrom.Unknow;
            SizeLimit = true;

            BlockExtra = null;
            Error = string.Empty;
        }

        /// <summary>
        /// Copies the path, name, size, completion time, children, progress and URL; Status, the
        /// cloud fields, Device and CompleteBlockSize stay as they were. Children is assigned by
        /// reference, so both tasks then share one list.
        /// </summary>
        public void Update(TaskInfo task)
        {
            FilePath = task.FilePath;
            FileName = task.FileName;
            FileSize = task.FileSize;
            CompletedTime = task.CompletedTime;

            Children = task.Children;
            ProgressSize = task.ProgressSize;
            ProgressValue = task.ProgressValue;
            Speed = task.Speed;
            Url = task.Url;
        }

        /// <summary>
        /// Zeroing CompleteBlockSize while setting ProgressSize to FileSize makes CompletedSize
        /// equal FileSize; for example, a 5000-byte file reads 5000.
        /// </summary>
        public void SetComplete()
        {
            ProgressValue = 100;
            CompleteBlockSize = 0;
            ProgressSize = FileSize;
            Status = TaskStatusEnum.Completed;
        }

        public void Clear()
        {
            // Off the main thread, the call reposts itself and returns at once, so the reset
            // happens later and asynchronously.
            if (!NSThread.IsMain)
            {
                _invokeObj.BeginInvokeOnMainThread(Clear);
                return;
            }
            Error = String.Empty;
            IsBusy = false;
            Speed = "0KB/s";
            ProgressSize = 0;
            ProgressValue = 0;
            NotEnoughSpace = false;
            // Cloud credentials are cleared only for downloads; FileSize and CompleteBlockSize are
            // kept for every task.
            if (IsDownload)
            {
                CloudType = "l";
                CloudToken = string.Empty;
                CloudKey = string.Empty;
            }
            CompletedTime = DateTime.Now;
            Status = TaskStatusEnum.Wait;
        }

        public bool NotEnoughSpace { get; set; }

        public bool IsBusy { get; set; }

        public string BatchIdentity { get; set; }

        public bool IsRetry { get; set; }

        /// <summary>
        /// Statuses not listed here return 0. For example, a Wait upload gives 6, a Wait cloud
        /// download gives 8, and a Wait audio task gives 1, the same code as Start.
        /// </summary>
        public int GetState()
        {
            int state = 0;
            switch (Status)
            {
                case TaskStatusEnum.Wait:
                    if (Type == TaskTypeEnum.Audio)
                    {
                        state = 1;
                    }
                    else
                    {
                        state = IsDownload && IsCloud ? 8 : 6;
                    }
                    break;
                case TaskStatusEnum.Start:
                    state = 1;
                    break;
                case TaskStatusEnum.Completed:
                    // Only an audio download that has not been read yet gets 13; every other
                    // completed task gets 3.
                    if (Type == TaskTypeEnum.Audio && !IsRead && IsDownload)
                    {
                        state = 13;
                    }
                    else
                    {
                        state = 3;
                    }
                    break;
                case TaskStatusEnum.Failed:
                case TaskStatusEnum.NotPermissions:
                case TaskStatusEnum.NotRemoteAccess:
                    state = 2;
                    break;
                case TaskStatusEnum.Cancel:
                    state = 5;
                    break;
                case TaskStatusEnum.Connecting:
                case TaskStatusEnum.SocketFailed:
                case TaskStatusEnum.LengthLimit:
                    state = 4;
                    break;
                case TaskStatusEnum.Refused:
                    state = 9;
                    break;
                case TaskStatusEnum.CancelledByOther:
                    state = 11;
                    break;
                case TaskStatusEnum.Playing:
                    state = 12;
                    break;
                default:
                    break;
            }
            return state;
        }
    }
}
