/*
 * Holds the state of one file transfer task, upload or download, in plain properties that other
 * code reads and writes, and works out several answers from them when asked. The parameterless
 * constructor fills in defaults, and the other two constructors chain to it before they set the
 * direction and the device. FileType is worked out from the FileName extension on first need and
 * then cached, while IsValid, HasCloudInfo, CanDelete, IsRunning and GetState are recomputed from
 * Status, direction and the cloud fields on every read. SetComplete moves a task to Completed, and
 * Clear moves it back to Wait. Clear always does its reset on the main thread, posting itself
 * there when called from another thread, and Update copies a chosen set of path and progress
 * fields from another instance.
 */
using System;
using System.Collections.Generic;
using System.IO;
using AppKit;
using CoreGraphics;
using Foundation;
using Newtonsoft.Json;

namespace GarroVik
{
    /// <summary>
    /// 文件传输 file task 结构
    /// </summary>
    public class TaskInfo
    {
        /// <summary>
        /// Created in the parameterless constructor, which the other constructors chain to, so it
        /// is never null. Clear uses it only as a receiver for BeginInvokeOnMainThread, so that it
        /// can run itself again on the main thread.
        /// </summary>
        private NSObject mainThreadInvoker;

        /// <summary>
        /// 图片
        /// </summary>
        private NSImage image = null;

        /// <summary>
        /// A plain holder. The constructor sets it to null, and nothing in this class loads it or
        /// keeps it in step with ImageSize, which is stored on its own.
        /// </summary>
        public NSImage Image
        {
            get
            {
                return this.image;
            }

            set
            {
                this.image = value;
            }
        }

        private CGSize imageSize;

        public CGSize ImageSize
        {
            get
            {
                return this.imageSize;
            }

            set
            {
                this.imageSize = value;
            }
        }

        private bool isRead;

        /// <summary>
        /// 是否已经读取(针对语音)
        /// </summary>
        /// <value></value>
        public bool IsRead
        {
            get
            {
                return this.isRead;
            }

            set
            {
                this.isRead = value;
            }
        }

        private long taskIndex;

        /// <summary>
        /// 任务编号 （下载界面排序）
        /// </summary>
        public long TaskIndex
        {
            get
            {
                return this.taskIndex;
            }

            set
            {
                this.taskIndex = value;
            }
        }

        private string thumbUrl;

        /// <summary>
        /// 图片帐号
        /// </summary>
        public string Thumb_Url
        {
            get
            {
                return this.thumbUrl;
            }

            set
            {
                this.thumbUrl = value;
            }
        }

        private string downloadUrl;

        /// <summary>
        /// 图片下载URL
        /// </summary>
        public string Download_Url
        {
            get
            {
                return this.downloadUrl;
            }

            set
            {
                this.downloadUrl = value;
            }
        }

        private double duration;

        /// <summary>
        /// 文件长度
        /// </summary>
        public double Duration
        {
            get
            {
                return this.duration;
            }

            set
            {
                this.duration = value;
            }
        }

        /// <summary>
        /// The constructor sets this to None, and the FileType getter reads None as "not yet
        /// derived". Any other value is returned as it is.
        /// </summary>
        private TaskFileTypeEnum fileType;

        /// <summary>
        /// 一下四个字段通过文件名判断
        /// </summary>
        /// <value></value>
        public TaskFileTypeEnum FileType
        {
            get
            {
                // Derivation runs only while the stored value is still None and FileName is
                // non-empty by LocalizationExtensions.IsNotEmpty. With an empty name the getter
                // returns None and tries again on a later read.
                if (this.fileType == TaskFileTypeEnum.None && LocalizationExtensions.IsNotEmpty(this.FileName))
                {
                    var fileType = TaskFileTypeEnum.File;
                    // Normalises the extension before the comparisons. For example, "Report.TXT"
                    // gives ".TXT" from Path.GetExtension, then ".txt" after ToLower, then "txt"
                    // after TrimStart. A name with several dots keeps only the last part, so
                    // "a.tar.gz" gives "gz".
                    string extension = Path.GetExtension(this.FileName).ToLower().TrimStart('.');

                    // The == checks are ordinal and case-sensitive against the lowercased
                    // extension, so a looked-up string that held an uppercase letter could never
                    // match. Any of these eight matches makes the task a Picture.
                    if (extension == uxtTpcnOoJBD6ty78jx.G0jgJpnNIO66g3PNpFP.TiQNarfireE(188738) ||
                        extension == uxtTpcnOoJBD6ty78jx.G0jgJpnNIO66g3PNpFP.TiQNarfireE(188674) ||
                        extension == uxtTpcnOoJBD6ty78jx.G0jgJpnNIO66g3PNpFP.TiQNarfireE(188664) ||
                        extension == uxtTpcnOoJBD6ty78jx.G0jgJpnNIO66g3PNpFP.TiQNarfireE(188706) ||
                        extension == uxtTpcnOoJBD6ty78jx.G0jgJpnNIO66g3PNpFP.TiQNarfireE(357278) ||
                        extension == uxtTpcnOoJBD6ty78jx.G0jgJpnNIO66g3PNpFP.TiQNarfireE(357290) ||
                        extension == uxtTpcnOoJBD6ty78jx.G0jgJpnNIO66g3PNpFP.TiQNarfireE(357300) ||
                        extension == uxtTpcnOoJBD6ty78jx.G0jgJpnNIO66g3PNpFP.TiQNarfireE(357312))
                    {
                        fileType = TaskFileTypeEnum.Picture;
                    }
                    else if (extension == uxtTpcnOoJBD6ty78jx.G0jgJpnNIO66g3PNpFP.TiQNarfireE(357322))
                    {
                        fileType = TaskFileTypeEnum.Audio;
                    }

                    // Caches the result, so a later change to FileName does not change FileType
                    // unless FileType is first set back to None.
                    this.fileType = fileType;
                }

                return this.fileType;
            }

            set
            {
                // Setting a value other than None overrides the extension check for good. Setting
                // None turns derivation on again for the next read.
                this.fileType = value;
            }
        }

        private TaskTypeEnum type;

        /// <summary>
        /// 从服务器获取下来的类型
        /// </summary>
        /// <value></value>
        public TaskTypeEnum Type
        {
            get
            {
                return this.type;
            }

            set
            {
                this.type = value;
            }
        }

        private string body;

        /// <summary>
        /// 通知中心使用应用名称与正文
        /// </summary>
        /// <value>The body.</value>
        public string Body
        {
            get
            {
                return this.body;
            }

            set
            {
                this.body = value;
            }
        }

        /// <summary>
        /// A display string, not a number. The constructor and Clear both reset it to the same
        /// looked-up string.
        /// </summary>
        private string speed;

        /// <summary>
        /// 传输速度
        /// </summary>
        public string Speed
        {
            get
            {
                return this.speed;
            }

            set
            {
                this.speed = value;
            }
        }

        private int feedbackId;

        /// <summary>
        /// PS端返回的，用于反馈操作
        /// </summary>
        /// <value>The feedback identifier.</value>
        public int FeedbackId
        {
            get
            {
                return this.feedbackId;
            }

            set
            {
                this.feedbackId = value;
            }
        }

        private int progressValue;

        /// <summary>
        /// Read in this class as a percentage: SetComplete sets it to 100 and Clear sets it to 0.
        /// Nothing here keeps it in step with ProgressSize and FileSize.
        /// </summary>
        public int ProgressValue
        {
            get
            {
                return this.progressValue;
            }

            set
            {
                this.progressValue = value;
            }
        }

        private string identify;

        /// <summary>
        /// 任务唯一标识也当下载时的emit，Android使用
        /// </summary>
        /// <value>The identify.</value>
        public string Identify
        {
            get
            {
                return this.identify;
            }

            set
            {
                this.identify = value;
            }
        }

        private string fileName;

        /// <summary>
        /// 文件与目录的名称
        /// </summary>
        /// <value>The name of the file.</value>
        public string FileName
        {
            get
            {
                return this.fileName;
            }

            set
            {
                this.fileName = value;
            }
        }

        private string filePath;

        /// <summary>
        /// 本地绝对路径，UI传输进来的要全路径
        /// </summary>
        /// <value>The full path.</value>
        public string FilePath
        {
            get
            {
                return this.filePath;
            }

            set
            {
                this.filePath = value;
            }
        }

        private long fileSize;

        /// <summary>
        /// SetComplete copies this value into ProgressSize, so it must hold the final size before a
        /// task is marked complete.
        /// </summary>
        public long FileSize
        {
            get
            {
                return this.fileSize;
            }

            set
            {
                this.fileSize = value;
            }
        }

        private long progressSize;

        /// <summary>
        /// 已传输大小，整个文件
        /// </summary>
        /// <value></value>
        public long ProgressSize
        {
            get
            {
                return this.progressSize;
            }

            set
            {
                this.progressSize = value;
            }
        }

        private long completeBlockSize;

        /// <summary>
        /// 已传输大小，已经完成的块大小(不包括区块正在传输的大小)
        /// </summary>
        /// <value></value>
        public long CompleteBlockSize
        {
            get
            {
                return this.completeBlockSize;
            }

            set
            {
                this.completeBlockSize = value;
            }
        }

        /// <summary>
        /// Gets the completed size.
        /// </summary>
        /// <value>The completed size.</value>
        public long CompletedSize
        {
            // Adds the two counters. For example, ProgressSize 4000 plus CompleteBlockSize 1000
            // gives 5000. After SetComplete, CompleteBlockSize is 0 and ProgressSize equals
            // FileSize, so this returns FileSize.
            get
            {
                return this.ProgressSize + this.CompleteBlockSize;
            }
        }

        private AirDevice device;

        /// <summary>
        /// Null after the parameterless constructor and the boolean constructor, so readers must
        /// allow for null, as ToString does with ?.
        /// </summary>
        public AirDevice Device
        {
            get
            {
                return this.device;
            }

            set
            {
                this.device = value;
            }
        }

        private bool isRowSelected;

        /// <summary>
        /// 是否为选择状态
        /// </summary>
        /// <value></value>
        public bool IsRowSelected
        {
            get
            {
                return this.isRowSelected;
            }

            set
            {
                this.isRowSelected = value;
            }
        }

        private TaskStatusEnum status;

        /// <summary>
        /// 传输状态
        /// </summary>
        public TaskStatusEnum Status
        {
            get
            {
                return this.status;
            }

            set
            {
                this.status = value;
            }
        }

        private bool isCloud;

        /// <summary>
        /// 是否大文件
        /// </summary>
        public bool IsCloud
        {
            get
            {
                return this.isCloud;
            }

            set
            {
                this.isCloud = value;
            }
        }

        private TaskAction taskAction;

        public TaskAction TaskAction
        {
            get
            {
                return this.taskAction;
            }

            set
            {
                this.taskAction = value;
            }
        }

        /// <summary>
        /// The only direction flag. IsUpload is its negation, so a task is always exactly one of
        /// download or upload, and it is an upload unless set otherwise.
        /// </summary>
        private bool isDownload;

        public bool IsDownload
        {
            get
            {
                return this.isDownload;
            }

            set
            {
                this.isDownload = value;
            }
        }

        public bool IsUpload
        {
            get
            {
                return !this.IsDownload;
            }
        }

        private string url;

        /// <summary>
        /// 任务URL,用于大文件
        /// </summary>
        public string Url
        {
            get
            {
                return this.url;
            }

            set
            {
                this.url = value;
            }
        }

        private bool allowsRetry;

        /// <summary>
        /// 是否允许重启
        /// </summary>
        public bool AllowsRetry
        {
            get
            {
                return this.allowsRetry;
            }

            set
            {
                this.allowsRetry = value;
            }
        }

        /// <summary>
        /// The constructor sets it to a looked-up string, and Clear resets downloads to that same
        /// string. IsAMS, IsAmazonaws, IsValid and HasCloudInfo all branch on it.
        /// </summary>
        private string cloudType;

        /// <summary>
        /// 云存储类型
        /// </summary>
        public string CloudType
        {
            get
            {
                return this.cloudType;
            }

            set
            {
                this.cloudType = value;
            }
        }

        /// <summary>
        /// 是否阿里云传输
        /// </summary>
        public bool IsAMS
        {
            get
            {
                // Uses the same lookup call and the same argument as IsAmazonaws and the first
                // branch of HasCloudInfo, so for a given CloudType those three agree.
                if (LocalizationExtensions.Compare(this.CloudType, uxtTpcnOoJBD6ty78jx.G0jgJpnNIO66g3PNpFP.TiQNarfireE(253566)))
                {
                    return true;
                }

                return false;
            }
        }

        private string cloudToken;

        /// <summary>
        /// AWS CloudServiceStoreToken value
        /// </summary>
        public string CloudToken
        {
            get
            {
                return this.cloudToken;
            }

            set
            {
                this.cloudToken = value;
            }
        }

        private string cloudKey;

        public string CloudKey
        {
            get
            {
                return this.cloudKey;
            }

            set
            {
                this.cloudKey = value;
            }
        }

        /// <summary>
        /// An int id, unlike the string cloud fields. Neither Update nor Clear touches it, so it
        /// stays on the task across a Clear.
        /// </summary>
        private int cloudID;

        /// <summary>
        /// FS df_sid云 文件的id
        /// </summary>
        public int CloudID
        {
            get
            {
                return this.cloudID;
            }

            set
            {
                this.cloudID = value;
            }
        }

        private string cloudHash;

        /// <summary>
        /// 上传用，文件的hash值
        /// </summary>
        public string CloudHash
        {
            get
            {
                return this.cloudHash;
            }

            set
            {
                this.cloudHash = value;
            }
        }

        private string cloudBucket;

        /// <summary>
        /// Gets or sets the cloud bucket.(aliyun only)
        /// </summary>
        /// <value>The cloud bucket.</value>
        public string CloudBucket
        {
            get
            {
                return this.cloudBucket;
            }

            set
            {
                this.cloudBucket = value;
            }
        }

        private DateTime createTime;

        /// <summary>
        /// 任务创建时间
        /// </summary>
        public DateTime CreateTime
        {
            get
            {
                return this.createTime;
            }

            set
            {
                this.createTime = value;
            }
        }

        private DateTime completedTime;

        /// <summary>
        /// 任务结束时间
        /// </summary>
        public DateTime CompletedTime
        {
            get
            {
                return this.completedTime;
            }

            set
            {
                this.completedTime = value;
            }
        }

        private bool isDirectory;

        public bool IsDirectory
        {
            get
            {
                return this.isDirectory;
            }

            set
            {
                this.isDirectory = value;
            }
        }

        /// <summary>
        /// Null until something assigns it, because the constructor does not create a list. Update
        /// assigns another task's list reference, so both tasks then share and change the same
        /// list.
        /// </summary>
        private List<string> children;

        /// <summary>
        /// 目录下的文件
        /// </summary>
        /// <value></value>
        public List<string> Children
        {
            get
            {
                return this.children;
            }

            set
            {
                this.children = value;
            }
        }

        private bool isFromMainForm;

        /// <summary>
        /// 是否是MainForm添加的，用于在监听 AfterAdd方法中判断
        /// 如果是实时更新MainForm界面，
        /// 如果不是（远程或FileExplorer中的下载上传）就不更新
        /// </summary>
        /// <value>The is from main form.</value>
        public bool IsFromMainForm
        {
            get
            {
                return this.isFromMainForm;
            }

            set
            {
                this.isFromMainForm = value;
            }
        }

        private int authCostTime;

        /// <summary>
        /// Gets or sets the auth cost time.
        /// </summary>
        /// <value>The auth cost time.</value>
        public int AuthCostTime
        {
            get
            {
                return this.authCostTime;
            }

            set
            {
                this.authCostTime = value;
            }
        }

        /// <summary>
        /// Defaults to seven days after construction. CanDelete compares it with DateTime.Now only
        /// for waiting cloud downloads.
        /// </summary>
        private DateTime expireTime;

        /// <summary>
        /// 失效时间
        /// </summary>
        /// <value>The expire time.</value>
        public DateTime ExpireTime
        {
            get
            {
                return this.expireTime;
            }

            set
            {
                this.expireTime = value;
            }
        }

        private bool notEnoughSpace;

        public bool NotEnoughSpace
        {
            get
            {
                return this.notEnoughSpace;
            }

            set
            {
                this.notEnoughSpace = value;
            }
        }

        private bool isBusy;

        /// <summary>
        /// Gets or sets a value indicating whether this instance is busy.
        /// </summary>
        /// <value><c>true</c> if this instance is busy; otherwise, <c>false</c>.</value>
        public bool IsBusy
        {
            get
            {
                return this.isBusy;
            }

            set
            {
                this.isBusy = value;
            }
        }

        private string batchIdentity;

        /// <summary>
        /// 批量任务标识
        /// </summary>
        /// <value>The batch task hash.</value>
        public string BatchIdentity
        {
            get
            {
                return this.batchIdentity;
            }

            set
            {
                this.batchIdentity = value;
            }
        }

        private bool isRetry;

        /// <summary>
        /// Is this task a retry task
        /// </summary>
        public bool IsRetry
        {
            get
            {
                return this.isRetry;
            }

            set
            {
                this.isRetry = value;
            }
        }

        private bool isCancelled;

        /// <summary>
        /// Gets or sets a value indicating whether this instance is cancelled.
        /// </summary>
        /// <value><c>true</c> if this instance is cancelled; otherwise, <c>false</c>.</value>
        public bool IsCancelled
        {
            get
            {
                return this.isCancelled;
            }

            set
            {
                this.isCancelled = value;
            }
        }

        private bool isCancelRunning;

        /// <summary>
        /// 是否正在取消就任务??
        /// stop && cancel do the same.
        /// is the first is cancel running(In cloud transfer situation)
        /// AirDrop will use this property to judge whether this file is uploading.
        /// </summary>
        public bool IsCancelRunning
        {
            get
            {
                return this.isCancelRunning;
            }

            set
            {
                this.isCancelRunning = value;
            }
        }

        private bool isDeleting;

        /// <summary>
        /// For Remove use in TaskManager.
        /// </summary>
        /// <value><c>true</c> if this instance is deleting; otherwise, <c>false</c>.</value>
        public bool IsDeleting
        {
            get
            {
                return this.isDeleting;
            }

            set
            {
                this.isDeleting = value;
            }
        }

        private bool isNearbyRetry;

        /// <summary>
        /// 用来判断Nearby task 是否已经被重试
        /// </summary>
        /// <value><c>true</c> if this instance is nearby retry; otherwise, <c>false</c>.</value>
        public bool IsNearbyRetry
        {
            get
            {
                return this.isNearbyRetry;
            }

            set
            {
                this.isNearbyRetry = value;
            }
        }

        private bool hasBatchVerify;

        /// <summary>
        /// 批量回复，是否需要增加校验
        /// </summary>
        /// <value><c>true</c> if this instance is nearby retry; otherwise, <c>false</c>.</value>
        public bool HasBatchVerify
        {
            get
            {
                return this.hasBatchVerify;
            }

            set
            {
                this.hasBatchVerify = value;
            }
        }

        private AirTransferFrom transferFrom;

        public AirTransferFrom TransferFrom
        {
            get
            {
                return this.transferFrom;
            }

            set
            {
                this.transferFrom = value;
            }
        }

        private bool sizeLimit;

        /// <summary>
        /// Gets or sets a value indicating whether this instance is nearby size limit.
        /// </summary>
        /// <value><c>true</c> if this instance is nearby size limit; otherwise, <c>false</c>.</value>
        public bool SizeLimit
        {
            get
            {
                return this.sizeLimit;
            }

            set
            {
                this.sizeLimit = value;
            }
        }

        private int bytesWritten;

        /// <summary>
        /// Gets or sets the bytes written.
        /// </summary>
        /// <value>The bytes written.</value>
        public int BytesWritten
        {
            get
            {
                return this.bytesWritten;
            }

            set
            {
                this.bytesWritten = value;
            }
        }

        private bool isBlockChild;

        public bool IsBlockChild
        {
            get
            {
                return this.isBlockChild;
            }

            set
            {
                this.isBlockChild = value;
            }
        }

        private bool isBlock;

        public bool IsBlock
        {
            get
            {
                return this.isBlock;
            }

            set
            {
                this.isBlock = value;
            }
        }

        private string error;

        /// <summary>
        /// 传输失败原因，传给日志
        /// </summary>
        /// <value>The error.</value>
        public string Error
        {
            get
            {
                return this.error;
            }

            set
            {
                this.error = value;
            }
        }

        private long pid;

        /// <summary>
        /// 用于区分进程
        /// </summary>
        /// <value>The pid.</value>
        public long Pid
        {
            get
            {
                return this.pid;
            }

            set
            {
                this.pid = value;
            }
        }

        private BlkputExtra blockExtra;

        /// <summary>
        /// Gets or sets a value indicating whether this instance is block.
        /// </summary>
        /// <value>The block extra.</value>
        public BlkputExtra BlockExtra
        {
            get
            {
                return this.blockExtra;
            }

            set
            {
                this.blockExtra = value;
            }
        }

        /// <summary>
        /// Gets a value indicating whether this instance is valid.
        /// AWS Config cannot be detected
        /// </summary>
        public bool IsValid
        {
            get
            {
                // AWS-type tasks also need a bucket. For example, with CloudType, CloudKey and
                // CloudToken set but CloudBucket empty, this returns false when IsAmazonaws is
                // true and true otherwise. Emptiness is judged by LocalizationExtensions.IsEmpty.
                if (this.IsAmazonaws)
                {
                    return
                        !LocalizationExtensions.IsEmpty(this.CloudType) &&
                        !LocalizationExtensions.IsEmpty(this.CloudKey) &&
                        !LocalizationExtensions.IsEmpty(this.CloudToken) &&
                        !LocalizationExtensions.IsEmpty(this.CloudBucket);
                }
                else
                {
                    return
                    !LocalizationExtensions.IsEmpty(this.CloudType) &&
                    !LocalizationExtensions.IsEmpty(this.CloudKey) &&
                    !LocalizationExtensions.IsEmpty(this.CloudToken);
                }
            }
        }

        public bool IsAmazonaws
        {
            get
            {
                // The lookup call and argument are the same as in IsAMS, so IsAmazonaws and IsAMS
                // return the same value for any CloudType.
                return LocalizationExtensions.Compare(this.CloudType, uxtTpcnOoJBD6ty78jx.G0jgJpnNIO66g3PNpFP.TiQNarfireE(253566));
            }
        }

        public override string ToString()
        {
            // Formats Status, CompletedTime, FileName and the device name with a looked-up format
            // string. When Device is null, Device?.Name passes null, which string.Format writes as
            // an empty string, so this does not throw for a task without a device.
            return
                string.Format(
                    uxtTpcnOoJBD6ty78jx.G0jgJpnNIO66g3PNpFP.TiQNarfireE(357332),
                    this.Status,
                    this.CompletedTime,
                    this.FileName,
                    this.Device?.Name);
        }

        /// <summary>
        /// Gets a value indicating whether this instance can delete.
        /// cancelled by other don't record in db
        /// </summary>
        /// <value><c>true</c> if this instance can delete; otherwise, <c>false</c>.</value>
        public bool CanDelete
        {
            get
            {
                // The first five statuses allow deletion on their own. A waiting cloud download
                // also qualifies once ExpireTime is past, so with the constructor default it
                // becomes deletable seven days after it was created. A waiting upload or a
                // non-cloud download in Wait never qualifies.
                return
                    this.Status == TaskStatusEnum.Completed ||
                    this.Status == TaskStatusEnum.Failed ||
                    this.Status == TaskStatusEnum.Cancel ||
                    this.Status == TaskStatusEnum.CancelledByOther ||
                    this.Status == TaskStatusEnum.Refused ||
                    (this.IsDownload && this.IsCloud && this.Status == TaskStatusEnum.Wait && this.ExpireTime < DateTime.Now);
            }
        }

        /// <summary>
        /// Gets a value indicating whether this instance has cloud info.
        /// </summary>
        /// <value><c>true</c> if this instance has cloud info; otherwise, <c>false</c>.</value>
        public bool HasCloudInfo
        {
            get
            {
                // Same checks as IsValid, but it compares CloudType directly instead of going
                // through IsAmazonaws. Because the lookup is the same, both properties give equal
                // results for the same field values.
                if (LocalizationExtensions.Compare(this.CloudType, uxtTpcnOoJBD6ty78jx.G0jgJpnNIO66g3PNpFP.TiQNarfireE(253566)))
                {
                    return
                        !LocalizationExtensions.IsEmpty(this.CloudType) &&
                        !LocalizationExtensions.IsEmpty(this.CloudKey) &&
                        !LocalizationExtensions.IsEmpty(this.CloudToken) &&
                        !LocalizationExtensions.IsEmpty(this.CloudBucket);
                }
                else
                {
                    return
                    !LocalizationExtensions.IsEmpty(this.CloudType) &&
                    !LocalizationExtensions.IsEmpty(this.CloudKey) &&
                    !LocalizationExtensions.IsEmpty(this.CloudToken);
                }
            }
        }

        /// <summary>
        /// Gets a value indicating whether this instance is not cancel.
        /// </summary>
        /// <value><c>true</c> if this instance is not cancel; otherwise, <c>false</c>.</value>
        public bool IsNotCancel
        {
            get
            {
                // All three conditions must hold. A task whose IsCancelled flag is set counts as
                // cancelled even while Status is still Start or Wait.
                return this.Status != TaskStatusEnum.Cancel && this.Status != TaskStatusEnum.Deleted && !this.IsCancelled;
            }
        }

        /// <summary>
        /// Gets a value indicating whether this instance is running.
        /// use for Task need add in list
        /// </summary>
        /// <value><c>true</c> if this instance is running; otherwise, <c>false</c>.</value>
        public bool IsRunning
        {
            get
            {
                // SocketFailed counts as running together with Wait, Connecting and Start, so a
                // task whose socket failed stays in this group. Completed, Failed, Cancel and
                // every other status return false.
                return this.Status == TaskStatusEnum.Wait || this.Status == TaskStatusEnum.Connecting || this.Status == TaskStatusEnum.Start || this.Status == TaskStatusEnum.SocketFailed;
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="TaskInfo"/> class.
        /// </summary>
        /// <param name="isDownload">If set to <c>true</c> is download.</param>
        public TaskInfo(bool isDownload) : this()
        {
            // this() has already run, so this overwrites the default direction. The rest of the
            // defaults stay as the parameterless constructor set them.
            this.IsDownload = isDownload;
        }

        /// <summary>
        /// Initializes a new instance of the
        /// <see cref="TaskInfo"/> class.
        /// </summary>
        /// <param name="isDownload">If set to <c>true</c> is download.</param>
        /// <param name="device">Device.</param>
        public TaskInfo(bool isDownload, AirDevice device) : this()
        {
            // Device is set after this(), which sets it to null, so the argument is the value that
            // remains.
            this.IsDownload = isDownload;
            this.Device = device;
        }

        public TaskInfo()
        {
            // Runs for every constructor. It gives each task its own invoker and sets fileType to
            // None so that FileType will derive a value from the name.
            mainThreadInvoker = new NSObject();
            // Writes the field and not the property, because the property getter treats None as
            // "derive from FileName" and the setter would give the same result anyway.
            this.fileType = TaskFileTypeEnum.None;
            this.FeedbackId = 0;
            this.Speed = uxtTpcnOoJBD6ty78jx.G0jgJpnNIO66g3PNpFP.TiQNarfireE(357440);
            this.FileName = string.Empty;
            this.FilePath = string.Empty;
            this.Image = null;
            this.ProgressValue = 0;
            this.Status = TaskStatusEnum.Wait;
            this.IsRowSelected = false;
            this.FileSize = 0;
            this.Device = null;
            this.Url = string.Empty;
            this.Type = TaskTypeEnum.File;
            // Both times come from one clock read through CreateTime, so a new task starts with
            // CompletedTime equal to CreateTime. ExpireTime reads the clock again.
            this.CreateTime = DateTime.Now;
            this.CompletedTime = this.CreateTime;
            this.ExpireTime = DateTime.Now.AddDays(7);
            this.Body = string.Empty;
            // New tasks allow retries and start in Wait. Clear also returns a task to Wait but
            // does not reset AllowsRetry.
            this.AllowsRetry = true;
            this.ProgressSize = 0;
            this.CompleteBlockSize = 0;
            this.CloudType = uxtTpcnOoJBD6ty78jx.G0jgJpnNIO66g3PNpFP.TiQNarfireE(257670);
            this.CloudToken = string.Empty;
            this.CloudKey = string.Empty;
            this.CloudBucket = string.Empty;
            // Identify is the string form of the same DateTimeHelper.CurrentPid value that goes
            // into Pid. The empty-string concatenation only turns the number into a string.
            this.Identify = DateTimeHelper.CurrentPid + string.Empty;
            this.Pid = DateTimeHelper.CurrentPid;
            this.IsCancelled = false;
            this.IsNearbyRetry = false;
            this.BatchIdentity = string.Empty;
            this.HasBatchVerify = false;
            this.TransferFrom = AirTransferFrom.Unknow;
            // Size limiting starts on for every new task. The download and upload constructors
            // leave it unchanged.
            this.SizeLimit = true;
            this.BlockExtra = null;
            this.Error = string.Empty;
        }

        /// <summary>
        /// Copy the specified task from origin task.
        /// </summary>
        /// <param name="task">Task.</param>
        public void Update(TaskInfo task)
        {
            // Copies only these nine fields. Status, Device, direction, the cloud fields,
            // CompleteBlockSize and the flags keep this task's own values, so Status must be
            // updated separately when needed.
            this.FilePath = task.FilePath;
            this.FileName = task.FileName;
            this.FileSize = task.FileSize;
            this.CompletedTime = task.CompletedTime;
            // Assigns the list reference, not a copy, so later changes to the list through either
            // task show in both.
            this.Children = task.Children;
            this.ProgressSize = task.ProgressSize;
            this.ProgressValue = task.ProgressValue;
            this.Speed = task.Speed;
            this.Url = task.Url;
        }

        /// <summary>
        /// Sets the complete.
        /// </summary>
        public void SetComplete()
        {
            // Forces the finished state whatever the progress was. For example, with FileSize
            // 5000, ProgressSize 4200 and CompleteBlockSize 300, the task ends with ProgressSize
            // 5000, CompleteBlockSize 0 and ProgressValue 100, so CompletedSize equals FileSize.
            this.ProgressValue = 100;
            this.CompleteBlockSize = 0;
            this.ProgressSize = this.FileSize;
            // Status is set last, after the progress fields already show completion, so code that
            // reacts to Completed reads finished sizes.
            this.Status = TaskStatusEnum.Completed;
        }

        /// <summary>
        /// 清空
        /// </summary>
        public void Clear()
        {
            // The reset must run on the main thread. From any other thread the method posts itself
            // there and returns at once, so the caller may still see the old values right after
            // the call.
            if (!NSThread.IsMain)
            {
                // BeginInvokeOnMainThread queues the call and does not wait. The queued call
                // passes the NSThread.IsMain check and runs the reset below.
                mainThreadInvoker.BeginInvokeOnMainThread(this.Clear);
                return;
            }

            // Resets error, busy flag, speed text, progress and the space flag. CompleteBlockSize
            // is not reset here, so CompletedSize can stay above zero after a Clear.
            this.Error = string.Empty;
            this.IsBusy = false;
            this.Speed = uxtTpcnOoJBD6ty78jx.G0jgJpnNIO66g3PNpFP.TiQNarfireE(357440);
            this.ProgressSize = 0;
            this.ProgressValue = 0;
            this.NotEnoughSpace = false;

            // Only downloads lose their cloud type, token and key. CloudBucket and CloudID are
            // kept. Uploads keep all cloud fields, so IsValid and HasCloudInfo can still be true
            // for them after a Clear.
            if (this.IsDownload)
            {
                this.CloudType = uxtTpcnOoJBD6ty78jx.G0jgJpnNIO66g3PNpFP.TiQNarfireE(257670);
                this.CloudToken = string.Empty;
                this.CloudKey = string.Empty;
            }

            // CompletedTime moves to the moment of the reset, not to a completion. ExpireTime is
            // not changed, so CanDelete still uses the original expiry.
            this.CompletedTime = DateTime.Now;
            this.Status = TaskStatusEnum.Wait;
        }

        /// <summary>
        /// Sends data for state.
        /// 
        /// zero - [Downloading...] - downing
        /// 1 - [Preparing...] - started
        /// 2 - [Wrong] - failed
        /// 3 - [Completed] - offline or finished
        /// 4 - [Refreshing...] - actived and waitding socket connect
        /// five - [Cancelled] - cancel
        /// 6 - [Offline, etc] - offline, watting connect
        /// 7 - [No Java] - android no java
        /// 8 - [Wait, etc] - waitting to connect and do this
        /// 9 - [Refused] - android refused
        /// 10 - [Deleted] - deleted
        /// 11 - [Cancelled] - cancelled by other(a transmission id)
        /// 12 - [Playing] - playing(video/voice)
        /// 13 - [Play] - play(undown voice message)
        /// </summary>
        /// <returns>mState</returns>
        public int GetState()
        {
            // Holds 0 for any status that has no case below, Deleted among them.
            int mState = 0;
            switch (this.Status)
            {
                case TaskStatusEnum.Wait:
                    // A waiting audio task reports 1, the same as Start, whatever its direction.
                    if (this.Type == TaskTypeEnum.Audio)
                    {
                        mState = 1;
                    }
                    else
                    {
                        // Other waiting tasks report 8 only when they are cloud downloads. For
                        // example, a waiting cloud upload reports 6, and so does a waiting
                        // non-cloud download.
                        mState = this.IsDownload && this.IsCloud ? 8 : 6;
                    }

                    break;
                case TaskStatusEnum.Start:
                    mState = 1;
                    break;
                case TaskStatusEnum.Completed:
                    // A finished audio download that has not been read reports 13. Once IsRead is
                    // true, and for any upload, it reports 3.
                    if (this.Type == TaskTypeEnum.Audio && !this.IsRead && this.IsDownload)
                    {
                        mState = 13;
                    }
                    else
                    {
                        mState = 3;
                    }

                    break;
                // Three different statuses share state 2, so GetState alone cannot tell a failed
                // transfer from a permission or remote-access refusal.
                case TaskStatusEnum.Failed:
                case TaskStatusEnum.NotPermissions:
                case TaskStatusEnum.NotRemoteAccess:
                    mState = 2;
                    break;
                case TaskStatusEnum.Cancel:
                    mState = 5;
                    break;
                // Connecting, SocketFailed and LengthLimit all report 4.
                case TaskStatusEnum.Connecting:
                case TaskStatusEnum.SocketFailed:
                case TaskStatusEnum.LengthLimit:
                    mState = 4;
                    break;
                // Refused, CancelledByOther and Playing each map to their own value, as the
                // summary above lists.
                case TaskStatusEnum.Refused:
                    mState = 9;
                    break;
                case TaskStatusEnum.CancelledByOther:
                    mState = 11;
                    break;
                case TaskStatusEnum.Playing:
                    mState = 12;
                    break;
            }

            // Always a value from the cases above, or 0. The switch has no default branch that
            // throws.
            return mState;
        }
    }
}
