/*
 * Turns one received JSON header into a TaskSocketHeader. Convert first reads the common fields
 * and the optional device_info object, which convertDevice maps to an AirDevice. It then branches
 * on the type: event messages keep the raw body string, text messages parse body for a message and
 * command, and batch messages build a BatchTask of download tasks from body.list. Every other type
 * reads file fields from the top level. IsValid is set only where the expected content is found,
 * and a parse exception is logged with the partly filled header still returned.
 */
using System;
using System.Text;
using Newtonsoft.Json;
using SeldeVia;
using Serilog;

namespace GarroVik
{
    public class TaskSocketHeader
    {
        public AirDevice Device { get; set; }
        public string DeviceId { get; set; }
        public string ChannelId { get; set; }
        public string DeviceModel { get; set; }
        public AirDeviceType DeviceType { get; set; }
        public int CommandType { get; set; }
        public AirTransferFrom TransferFrom { get; set; }
        public TaskType TaskType { get; set; }
        public string Msg { get; set; }
        public string FileName { get; set; }
        public long FileLength { get; set; }
        public long TotalLength { get; set; }
        public bool IsDir { get; set; }
        public long Bid { get; set; }
        public long BatchId { get; set; }
        public int Ver { get; set; }
        public bool IsValid { get; set; }
        public TaskVerifyType VerifyStatus { get; set; }
        public BatchTask BatchTask { get; set; }
        public string EventString { get; set; }
        public bool IgnoreVerification { get; set; }

        public static TaskSocketHeader Convert(JsonObject json)
        {
            // The header is created outside the try so a partly filled header comes back even when
            // parsing throws. A null json gives all defaults with IsValid false.
            TaskSocketHeader header = new TaskSocketHeader();

            try
            {
                if (json != null)
                {
                    header.TaskType = (TaskType)json.GetInt("type");
                    header.ChannelId = json.GetString("channel_id");
                    header.DeviceId = json.GetString("unique_device_id");
                    header.DeviceType = (AirDeviceType)json.GetInt("device_type");
                    header.TransferFrom = (AirTransferFrom)json.GetInt("transfer_from");
                    // In the file branch this value is replaced by "unique_id".
                    header.Bid = json.GetLong("bid");
                    header.Ver = json.GetInt("ver");

                    if (json.ContainsKey("device_info"))
                    {
                        header.Device = convertDevice(json["device_info"]);
                        if (header.Device != null)
                        {
                            // The device ID falls back to ChannelId when unique_device_id is
                            // empty. Version, type and transfer source are copied from the header
                            // onto the device.
                            header.Device.DeviceID = LocalizationExtensions.IsEmpty(header.DeviceId) ? header.ChannelId : header.DeviceId;
                            header.Device.AppVersion = header.Ver.ToString();
                            header.Device.DeviceType = header.DeviceType;
                            header.Device.TransferFrom = header.TransferFrom;
                        }
                    }

                    // Event is not excluded from the final else below, so an event message that
                    // also carries file_name and file_length gets the file fields filled too.
                    if (header.TaskType == TaskType.Event && json.ContainsKey("body"))
                    {
                        header.IsValid = true;
                        header.EventString = json.GetString("body");
                    }

                    if (header.TaskType == TaskType.Text)
                    {
                        if (json.ContainsKey("body"))
                        {
                            // The body is read through its string form and parsed again. If that
                            // parse gives null, IsValid stays false for a text message.
                            JsonObject body = JsonParser.ParseString(json["body"].ToString());
                            if (body != null)
                            {
                                header.IsValid = true;
                                header.Msg = body.GetString("msg");
                                header.DeviceModel = body.GetString("device_model");
                                header.CommandType = body.GetInt("command_type");
                            }
                        }
                    }
                    else if (header.TaskType == TaskType.Batch)
                    {
                        // A batch message counts as valid even without a body or list, and in that
                        // case BatchTask stays null.
                        header.VerifyStatus = (TaskVerifyType)json.GetInt("verify_status");
                        header.IsValid = true;
                        if (json.ContainsKey("body"))
                        {
                            JsonObject body = JsonParser.ParseString(json["body"].ToString());
                            if (body != null && body.ContainsKey("list"))
                            {
                                JsonArray list = body["list"] as JsonArray;
                                if (list != null && list.Count > 0)
                                {
                                    BatchTask batchTask = new BatchTask();
                                    // The batch identity is the header's Bid as text, and each
                                    // task stores it as BatchIdentity to link back to the batch.
                                    batchTask.Identity = header.Bid.ToString();

                                    foreach (var x in list)
                                    {
                                        // A list entry that is not an object gives null here, so
                                        // the next line throws. The catch below logs it, and
                                        // header.BatchTask stays unset.
                                        JsonObject taskObj = x as JsonObject;
                                        TaskInfo task = new TaskInfo();
                                        task.Identify = taskObj.GetLong("unique_id").ToString();
                                        task.IsDirectory = taskObj.GetInt("is_dir") == 1;
                                        task.FileName = taskObj.GetString("file_name");
                                        task.FileSize = taskObj.GetLong("file_length");
                                        // Every batch entry becomes a download task with retries
                                        // turned off.
                                        task.IsDownload = true;
                                        task.AllowsRetry = false;
                                        task.BatchIdentity = batchTask.Identity;
                                        task.TransferFrom = header.TransferFrom;
                                        batchTask.Add(task);
                                    }
                                    header.BatchTask = batchTask;
                                }
                            }
                        }
                    }
                    else
                    {
                        // Both file_name and file_length must be present for a file-type header to
                        // count as valid.
                        if (json.ContainsKey("file_name") && json.ContainsKey("file_length"))
                        {
                            header.IsValid = true;
                            header.IsDir = json.GetInt("is_dir") == 1;
                            header.FileName = json.GetString("file_name");
                            header.FileLength = json.GetLong("file_length");
                            header.TotalLength = json.GetLong("total_length");
                            header.Bid = json.GetLong("unique_id");
                            header.VerifyStatus = (TaskVerifyType)json.GetInt("verify_status");
                            header.BatchId = json.GetLong("batch_id");
                            header.IgnoreVerification = json.GetBool("ignoreVerification");
                        }
                    }
                }
            }
            catch(Exception ex)
            {
                // Errors are logged and not rethrown, so callers should check IsValid rather than
                // expect an exception.
                Log.Warning(ex, "TaskSocketHeader.Convert");
            }

            return header;
        }

        private static AirDevice convertDevice(IJsonType json)
        {
            AirDevice device = null;

            // Anything other than a JSON object gives null, and Convert then skips the device
            // overrides.
            if (json != null && json.JsonTypeCode == JsonTypeCode.Object)
            {
                JsonObject info = json as JsonObject;
                if (info != null)
                {
                    device = new AirDevice();
                    device.AccountId = info.GetString("account_id");
                    device.Mail = info.GetString("mail");
                    device.NickName = info.GetString("nick_name");
                    device.Name = info.GetString("name");
                    device.Model = info.GetString("model");
                    device.NetOption = new AirNetOption()
                    {
                        IPAddress = info.GetString("local_ip"),
                        FilePort = info.GetInt("local_port"),

                    };
                    // A device built from a header is always marked Online.
                    device.Status = AirDeviceStatus.Online;
					
					// A nick name is derived from the mail only when the nick name is empty and a
					// mail is present.
					if (LocalizationExtensions.IsEmpty(device.NickName) && !LocalizationExtensions.IsEmpty(device.Mail))
					{
						device.NickName = AirHelper.GetNickName (device.Mail);
					}
                }
            }

            return device;
        }
    }
}
