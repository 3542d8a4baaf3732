using System;
using SeldeVia;
using System.Data;
using Mono.Data.Sqlite;

namespace GarroVik
{
    /// <summary>
    /// Parsed form of one transfer request header from a phone. Convert fills it from JSON; IsValid
    /// stays false unless the task-type branch finds the fields it needs.
    /// </summary>
    public class TaskSocketHeader
    {
        public TaskSocketHeader()
        {
            ModuleInitializer.Initialize();
        }

        #region Properties

        /// <summary>
        /// Gets or sets the device.
        /// 备注:AITool设备信息
        /// </summary>
        /// <value>The device.</value>
        public AirDevice Device { get; set; }

        /// <summary>
        /// Gets or sets the device id.
        /// 备注:设备序列号
        /// </summary>
        /// <value>The device id.</value>
        public string DeviceId { get; set; }


        /// <summary>
        /// Gets or sets the channel.
        /// 备注:设备唯一ID
        /// 
        /// Channel是传输任务的唯一标示. 无论来自网络还是USB
        /// </summary>
        /// <value>The device id.</value>
        public string ChannelId { get; set; }


        /// <summary>
        /// Gets or sets the device model.
        /// 备注:手机型号
        /// </summary>
        /// <value>The device model.</value>
        public string DeviceModel { get; set; }


        /// <summary>
        /// Gets or sets the type of the device.
        /// </summary>
        /// <value>The type of the device.</value>
        public AirDeviceType DeviceType { get; set; }


        /// <summary>
        /// Gets or sets the type of the command.
        /// 备注:0为自动下载, 1为手动(Other)
        /// </summary>
        /// <value>The type of the command.</value>
        public int CommandType { get; set; }


        /// <summary>
        /// Gets or sets the transfer from.
        /// </summary>
        /// <value>The transfer from.</value>
        public AirTransferFrom TransferFrom { get; set; }

        /// <summary>
        /// Gets or sets the type of the task.
        /// EventType 用于事件同步,此时不执行任何数据接收操作或返回数据到手机端
        /// </summary>
        /// <value>The type of the task.</value>
        public TaskType TaskType { get; set; }


        /// <summary>
        /// Gets or sets the message.
        /// </summary>
        /// <value>The message.</value>
        public String Msg { get; set; }


        /// <summary>
        /// Gets or sets the name of the file.
        /// </summary>
        /// <value>The name of the file.</value>
        public string FileName { get; set; }


        /// <summary>
        /// Gets or sets the length of the file.
        /// </summary>
        /// <value>The length of the file.</value>
        public Int64 FileLength { get; set; }


        /// <summary>
        /// Gets or sets the total length of the data to send(include zip file's length)
        /// </summary>
        /// <value>The total length of the file.</value>
        public Int64 TotalLength { get; set; }


        /// <summary>
        /// Gets or sets a value indicating whether this instance is dir.
        /// </summary>
        /// <value><c>true</c> if this instance is dir; otherwise, <c>false</c>.</value>
        public bool IsDir { get; set; }


        /// <summary>
        /// Gets or sets the bid.
        /// </summary>
        /// <value>The bid.</value>
        public Int64 Bid { get; set; }


        /// <summary>
        /// Gets or sets the batch id.
        /// Batch是批任务的唯一标示.
        /// 该标示用于区分是哪个批任务, 如果是同一批任务中的多个子任务, 会有相同的这个 BatchId
        /// </summary>
        /// <value>The batch identifier.</value>
        public Int64 BatchId { get; set; }


        /// <summary>
        /// Gets or sets the ver.
        /// 备注:手机客户端版本号
        /// </summary>
        /// <value>The ver.</value>
        public Int32 Ver { get; set; }


        /// <summary>
        /// Gets or sets a value indicating whether this instance is valid.
        /// 备注:json格式验证易环节是否通过
        /// </summary>
        /// <value><c>true</c> if this instance is valid; otherwise, <c>false</c>.</value>
        public bool IsValid { get; set; }


        /// <summary>
        /// Gets or sets the vertify status.
        /// 备注:批任务的验证状态
        /// </summary>
        /// <value>The vertify status.</value>
        public TaskVerifyType VerifyStatus { get; set; }


        /// <summary>
        /// Gets or sets the batch task.
        /// </summary>
        /// <value>The batch task.</value>
        public BatchTask BatchTask { get; set; }


        /// <summary>
        /// Gets or sets the event string.
        /// 备注:保持事件类型
        /// </summary>
        /// <value>The event string.</value>
        public string EventString { get; set; }


        /// <summary>
        /// 	Gets or sets a value indicating whether [ignore verification].
        /// </summary>
        /// <value><c>true</c> if [ignore verification]; otherwise, <c>false</c>.</value>
        public bool IgnoreVerification { get; set; }

        #endregion

        #region Public Methods

        /// <summary>
        /// Convert the specified json.
        /// </summary>
        /// <returns>The convert.</returns>
        /// <param name="json">JSON.</param>
        public static TaskSocketHeader Convert(JsonObject json)
        {
            // The header is created before the try, so callers always get an instance back, even
            // for null input or a parse exception; they must check IsValid rather than null.
            TaskSocketHeader header = new TaskSocketHeader ();

            try {
                if (json == null) {
                    return header;
                }

                // TaskType is read first because every later branch depends on it. An integer with
                // no matching enum member is still cast and will fall into the file branch.
                header.TaskType = (TaskType)json.GetInt (StringDecoder.Decode (78));
                header.ChannelId = json.GetString (StringDecoder.Decode (40716));

                // 在分享中这个为null或者empty
                header.DeviceId = json.GetString (StringDecoder.Decode (350758));


                // DeviceType and TransferFrom are read before the device block because they are
                // copied onto Device below.
                header.DeviceType = (AirDeviceType)json.GetInt (StringDecoder.Decode (41128));
                header.TransferFrom = (AirTransferFrom)json.GetInt (StringDecoder.Decode (350794));

                header.Bid = json.GetLong (StringDecoder.Decode (304858));
                header.Ver = json.GetInt (StringDecoder.Decode (12));
                // 有些任务是不带土拍数据的(如 Analyzing Failed, Verifying 等)
                if (json.ContainsKey (StringDecoder.Decode (46150))) {
                    // ConvertToDevice returns null unless the value is a JSON object, so Device
                    // may stay null even when the key exists.
                    header.Device = ConvertToDevice (json [StringDecoder.Decode (46150)]);
                    if (header.Device != null) {
                        // When DeviceId is empty the ChannelId stands in as the device's ID, so a
                        // device always gets some identifier if the channel is present.
                        header.Device.DeviceID = LocalizationExtensions.IsEmpty (header.DeviceId) ? header.ChannelId : header.DeviceId;
                        header.Device.AppVersion = header.Ver + "";
                        header.Device.DeviceType = header.DeviceType;
                        header.Device.TransferFrom = header.TransferFrom;
                    }
                }


                // An Event header is valid only when it carries the event payload key. It then
                // falls through to the final else branch, which can set IsValid again if file keys
                // are present too.
                if (header.TaskType == TaskType.Event && json.ContainsKey (StringDecoder.Decode (40446)))
                {
                    header.IsValid = true;
                    header.EventString = json.GetString(StringDecoder.Decode(40446));
                }

                if (header.TaskType == TaskType.Text)
                {
                    if (json.ContainsKey (StringDecoder.Decode (40446))) {
                        // The payload is serialized back to a string and parsed again, so it works
                        // whether the phone sent it as a nested object or as a JSON string.
                        var res = JsonParser.ParseString (json [StringDecoder.Decode (40446)].ToString ());
                        if (res != null) {
                            header.IsValid = true;
                            header.Msg = res.GetString (StringDecoder.Decode (176));
                            header.DeviceModel = res.GetString (StringDecoder.Decode (41080));
                            header.CommandType = res.GetInt (StringDecoder.Decode (353920));
                        }
                }
                } else if (header.TaskType == TaskType.Batch) {
                    // Batch headers are marked valid even with no payload or an empty item list;
                    // in that case BatchTask stays null.
                    header.VerifyStatus = (TaskVerifyType)json.GetInt (StringDecoder.Decode (350824));

                    header.IsValid = true;

                    if (json.ContainsKey (StringDecoder.Decode (40446))) {
                        var res = JsonParser.ParseString (json [StringDecoder.Decode (40446)].ToString ());

                        if (res != null && res.ContainsKey (StringDecoder.Decode (263428))) {
                            var array = res [StringDecoder.Decode (263428)] as JsonArray;

                            if (array != null && array.Count > 0) {
                                // init BatchTask
                                var batchTask = new BatchTask ();
                                // Every sub-task's BatchIdentity is set from this, so all items in
                                // one batch share the header's Bid as their batch key.
                                batchTask.Identity = header.Bid + "";

                                foreach (IJsonType subT in array) {
                                    // A non-object array element makes sub null, and the next line
                                    // throws. The catch below then aborts the whole batch and
                                    // BatchTask is never assigned.
                                    var sub = subT as JsonObject;

                                    var task = new TaskInfo ();
                                    task.Identify = sub.GetLong (StringDecoder.Decode (45774)) + "";
                                    task.IsDirectory = sub.GetInt (StringDecoder.Decode (350924)) == 1;

                                    task.FileName = sub.GetString (StringDecoder.Decode (350876));

                                    task.FileSize = sub.GetLong (StringDecoder.Decode (350898));

                                    // Batch items are always treated as downloads with no retry,
                                    // whatever the phone sends.
                                    task.IsDownload = true;
                                    task.AllowsRetry = false;

                                    task.BatchIdentity = batchTask.Identity;
                                    task.TransferFrom = header.TransferFrom;

                                    batchTask.Add (task);
                                }

                                header.BatchTask = batchTask;
                            }
                    }

                    }
                } else {
                    // file    
                    if (json.ContainsKey (StringDecoder.Decode (350876)) && json.ContainsKey (StringDecoder.Decode (350898)))
                    {
                        // A file header needs both name and length keys to be valid. The other
                        // fields fall back to whatever the getters return when absent.
                        header.IsValid = true;
                        header.IsDir = json.GetInt(StringDecoder.Decode(350924)) == 1;
                        header.FileName = json.GetString(StringDecoder.Decode(350876));
                        header.FileLength = json.GetLong(StringDecoder.Decode(350898));
                        header.TotalLength = json.GetLong(StringDecoder.Decode(350940));
                        // This overwrites the Bid read earlier from a different key, so for file
                        // headers Bid comes from the per-file identifier.
                        header.Bid = json.GetLong(StringDecoder.Decode(45774));

                        header.VerifyStatus = (TaskVerifyType)json.GetInt(StringDecoder.Decode(350824));
                        header.BatchId = json.GetLong(StringDecoder.Decode(352870));
                        header.IgnoreVerification = json.GetBool(StringDecoder.Decode(358226));
                        
                    }
                }
            } catch (Exception e) {
                // Any failure is only logged. Fields set before the exception remain on the
                // returned header, so it may be partly filled.
                Log.Warning (e, StringDecoder.Decode (358266), new object[0]);
            }
            return header;
        }


        /// <summary>
        /// Converts to device.
        /// </summary>
        /// <returns>The device.</returns>
        /// <param name="jsonDev">Json dev.</param>
        private static AirDevice ConvertToDevice(IJsonType jsonDev)
        {
            // Returns null for a null or non-object value; callers must handle a missing device.
            AirDevice dev = null;

            if (jsonDev != null && jsonDev.JsonTypeCode == JsonTypeCode.Object) {

                var result = jsonDev as JsonObject;

                if (result != null) {
                    dev = new AirDevice ();

                    dev.AccountId = result.GetString (StringDecoder.Decode (42092));
                    dev.Mail = result.GetString (StringDecoder.Decode (46078));
                    dev.NickName = result.GetString (StringDecoder.Decode (68886));
                    dev.Name = result.GetString (StringDecoder.Decode (24706));
                    dev.Model = result.GetString (StringDecoder.Decode (5454));


                    dev.NetOption = new AirNetOption {
                        IPAddress = result.GetString (StringDecoder.Decode (45796)),
                        FilePort = result.GetInt (StringDecoder.Decode (45816))
                    };
                    // Devices parsed from a header are always marked as LAN devices.
                    dev.Status = AirDeviceStatus.Lan;

                    // A nickname is derived from the mail only when the nickname is empty and a
                    // mail is present.
                    if (LocalizationExtensions.IsEmpty (dev.NickName) && !LocalizationExtensions.IsEmpty (dev.Mail)) {
                        dev.NickName = AirHelper.GetNickName (dev.Mail);
                    }
                   
                }
            }


            return dev;
        }


        #endregion
    }
}
