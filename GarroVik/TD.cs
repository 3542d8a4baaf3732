/*
 * Records user operations as JSON and sends each one down two paths. Each Collect overload builds
 * one action object through getOperateActionInfo and getJsonObject. addToDB queues it for a
 * background thread that reports model, source model and value through GA.TrackEvent. It also
 * wraps the action in a "PostPCOperateData" envelope that SaveActionData stores through
 * AirActionCollectDB unless CollectClose is set. The queue and the worker thread are static and
 * shared by all callers: the worker starts on demand and ends when the queue is empty.
 * GetActionCount counts the actions inside stored envelopes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;
using SeldeVia;
using System.Collections;
using System.Threading;

namespace GarroVik
{
    class TD
    {
        private static TD _instance = null;
        private static object _locker = new object();
        /// <summary>
        /// Returns the shared instance, creating it under _locker when none exists yet.
        /// </summary>
        public static TD Shares
        {
            get
            {
                if (_instance == null)
                {
                    lock (_locker)
                    {
                        _instance = new TD();
                    }
                }
                return _instance;
            }
        }

        #region controler
        /// <summary>
        /// The worker thread draining _queueTD. It is null while no worker runs, and the worker
        /// itself resets it to null on exit.
        /// </summary>
        private static Thread _thdTask = null;
        /// <summary>
        /// Holds JArray payloads waiting for the worker. Every access in this class happens under a
        /// lock on the queue object itself.
        /// </summary>
        private static Queue _queueTD = new Queue();

        /// <summary>
        /// When true, SaveActionData stores nothing, but actions are still queued for the worker.
        /// </summary>
        public bool CollectClose = false;
        #endregion

        /// <summary>
        /// Shortcut that records AirModelKey.MainWindow as the source model.
        /// </summary>
        public void Collect(AirDeviceBase device, AirModelKey model, string value = "")
        {
            Collect(device, AirModelKey.MainWindow, model, value);
        }

        /// <summary>
        /// Shortcut without a device, so getOperateActionInfo stores "0" as the serial number.
        /// </summary>
        public void Collect(AirModelKey sourceModel, AirModelKey model, string value = "")
        {
            Collect(null, sourceModel, model, value);
        }

        /// <summary>
        /// Records a Click action with the given success code. It has the same body as the next
        /// overload, with the parameters in a different order.
        /// </summary>
        public void Collect(AirDeviceBase device, AirModelKey sourceModel, AirModelKey model, FunctionSucceed funcResult, string value = "")
        {
            JArray jaOperateActions = new JArray();
            JObject jsonOperate = getOperateActionInfo(device, sourceModel, model, ActionDataType.Click, funcResult, null, value);
            jaOperateActions.Add(jsonOperate);

            addToDB(jaOperateActions);
        }

        public void Collect(AirDeviceBase device, AirModelKey sourceModel, AirModelKey model, string value = "", FunctionSucceed funcResult = FunctionSucceed.None)
        {
            JArray jaOperateActions = new JArray();
            JObject jsonOperate = getOperateActionInfo(device, sourceModel, model, ActionDataType.Click, funcResult, null, value);
            jaOperateActions.Add(jsonOperate);

            addToDB(jaOperateActions);
        }

        /// <summary>
        /// Lets the caller choose the action type. The success code is always FunctionSucceed.None.
        /// </summary>
        public void Collect(AirDeviceBase device, ActionDataType dataType, AirModelKey sourceModel, AirModelKey model, string value = "")
        {
            JArray jaOperateActions = new JArray();
            JObject jsonOperate = getOperateActionInfo(device, sourceModel, model, dataType, FunctionSucceed.None, null, value);
            jaOperateActions.Add(jsonOperate);

            addToDB(jaOperateActions);
        }

        /// <summary>
        /// While holding the queue lock it enqueues the action and starts the worker, then builds
        /// and stores the envelope outside the lock. The envelope has the shape
        /// {"action":"PostPCOperateData","list":[{...}]} and is also logged at Verbose level.
        /// </summary>
        private void addToDB(JArray arrData)
        {
            JObject jsData = new JObject();
            jsData.Add("action", "PostPCOperateData");
            jsData.Add("list", arrData);

            lock (_queueTD)
            {
                _queueTD.Enqueue(arrData);
                // Starting the worker inside the lock matters. The worker clears _thdTask under
                // this same lock when it finds the queue empty, so an item enqueued here is either
                // taken by the running worker or triggers a new one.
                startPostData();
            }

            string value = jsData.ToString(Newtonsoft.Json.Formatting.None);
            SaveActionData(value);
            Serilog.Log.Verbose("Action -> {0}", value);
        }

        private void startPostData()
        {
            // A new worker is created only when none exists or the previous one has finished.
            if (_thdTask == null || _thdTask.IsAlive == false)
            {
                // The loop dequeues one array at a time under the lock and reports it outside the
                // lock. It is a background thread, so it does not keep the process alive at exit.
                _thdTask = new Thread(() =>
                {
                    while (true)
                    {
                        JArray arrData;
                        lock (_queueTD)
                        {
                            if (_queueTD.Count == 0)
                            {
                                _thdTask = null;
                                break;
                            }
                            arrData = _queueTD.Dequeue() as JArray;
                        }

                        // Only the first element of the array is read, and every Collect overload
                        // queues exactly one. sourceModel and model were stored as integer
                        // strings, so "5" parses back to enum value 5.
                        AirModelKey sourceModel = (AirModelKey)int.Parse(arrData[0]["sourceModel"].ToString());
                        AirModelKey model = (AirModelKey)int.Parse(arrData[0]["model"].ToString());
                        string val = arrData[0]["value"].ToString();

                        // The "-1" placeholder that getOperateActionInfo writes for an empty value
                        // is tested with Compare. On a match, null is passed instead of the text.
                        GA.TrackEvent("ClickEvent", model.ToString(), sourceModel.ToString(), val.Compare("-1") ? null : val);
                    }
                })
                { Name = "startPostData", IsBackground = true };
                _thdTask.Start();
            }
        }

        /// <summary>
        /// Copies the properties into a flat JObject with fixed key names, leaving out PhoneNumber.
        /// Reading version here triggers its lazy lookup.
        /// </summary>
        private JObject getJsonObject(AirOperateActionInfo data)
        {
            JObject joItem = new JObject();
            joItem.Add("fromtype", data.fromtype);
            joItem.Add("deviceid", data.deviceid);
            joItem.Add("sourceModel", data.sourceModel);
            joItem.Add("model", data.model);
            joItem.Add("dataType", data.dataType);
            joItem.Add("operateTime", data.operateTime);
            joItem.Add("serialnumber", data.SerialNumber);
            joItem.Add("modelIndex", data.modelIndex);
            joItem.Add("businessId", data.businessId);
            joItem.Add("userId", data.userId);
            joItem.Add("searchKey", data.searchKey);
            joItem.Add("version", data.version);
            joItem.Add("succeed", data.succeed);
            joItem.Add("errormessage", data.errormessage);
            joItem.Add("pcDeviceId", data.pcDeviceId);
            joItem.Add("value", data.value);
            return joItem;
        }

        /// <summary>
        /// Fills an AirOperateActionInfo with enum values as integer strings and the current UTC
        /// time as "yyyy-MM-dd HH:mm:ss". If any step throws, the warning is logged and the object
        /// is still serialized. Fields not yet set then keep their defaults: "0", or "" for value.
        /// </summary>
        private JObject getOperateActionInfo(AirDeviceBase device, AirModelKey sourceModel, AirModelKey model, ActionDataType dataType, FunctionSucceed Succeed = FunctionSucceed.None, string errMsg = null, string value = null)
        {
            AirOperateActionInfo data = new AirOperateActionInfo();
            try
            {
                // A null device gives serial number "0".
                string serverID = (device?.DeviceID) ?? "0";
                AirSocket asc = AirSocket.Shares;

                data.fromtype = "0";
                data.deviceid = Common.GetMacUUID();
                data.sourceModel = Convert.ToInt32(sourceModel).ToString();
                data.model = Convert.ToInt32(model).ToString();
                data.dataType = Convert.ToInt32(dataType).ToString();

                data.operateTime = DateTime.Now.ToUniversalTime().ToString("yyyy-MM-dd HH:mm:ss");

                // Keeps only the text before the first "---", so "ABC---2" becomes "ABC". An id
                // without "---" is kept whole.
                if (serverID.Contains("---"))
                {
                    serverID = serverID.Split("---")[0];
                }

                data.SerialNumber = serverID;
                data.modelIndex = "0";
                data.searchKey = "0";


                data.pcDeviceId = asc?.DeviceID ?? "0";
                data.userId = asc.User.AccountId;

                string str = ((int)Succeed).ToString();

                data.succeed = str;

                // A null or empty error message and a null or empty value are both written as
                // "-1". The worker thread maps a "-1" value back to null.
                if ((string.IsNullOrEmpty(errMsg)))
                {
                    errMsg = "-1";
                }

                data.errormessage = errMsg;

                if (string.IsNullOrEmpty(value))
                {
                    value = "-1";
                }

                data.value = value;
            }
            catch (Exception ex)
            {
                Serilog.Log.Warning(ex, "GetOperateActionInfo");
            }
            return getJsonObject(data);
        }

        public void SaveActionData(string strData)
        {
            if (CollectClose == true) return;
            AirActionCollectDB.ShareInstance.AddRow(strData);
        }

        /// <summary>
        /// Each string is expected to be a saved envelope, and the result is the sum of their
        /// "list" sizes. For example, two envelopes holding one action each give 2. A null list
        /// gives 0. Strings that parse to null or lack "list" are skipped, and exceptions are
        /// logged and skipped.
        /// </summary>
        public int GetActionCount(List<string> lstJson)
        {
            int count = 0;

            if (lstJson == null)
            {
                return count;
            }

            foreach (string js in lstJson)
            {
                try
                {
                    JsonObject data = JsonParser.ParseString(js);
                    if (data == null) continue;
                    if (!data.ContainsKey("list")) continue;
                    JsonArray list = data["list"] as JsonArray;
                    count += list.Count;
                }
                catch (Exception ex)
                {
                    Serilog.Log.Warning(ex, "GetActionCount");
                }
            }

            return count;
        }
    }

    /// <summary>
    /// Holds one operation record. Most fields default to "0", so an unset field still serializes
    /// as "0", while value defaults to "".
    /// </summary>
    public class AirOperateActionInfo
    {
        private string _value = "";
        public string value
        {
            get { return _value; }
            set { _value = value; }
        }

        private string _fromtype = "0";

        public string fromtype
        {
            get { return _fromtype; }
            set { _fromtype = value; }
        }

        private string _deviceid = "0";

        public string deviceid
        {
            get { return _deviceid; }
            set { _deviceid = value; }
        }

        private string _sourceModel = "0";

        public string sourceModel
        {
            get { return _sourceModel; }
            set { _sourceModel = value; }
        }
        private string _model = "0";

        public string model
        {
            get { return _model; }
            set { _model = value; }
        }
        private string _dataType = "0";

        public string dataType
        {
            get { return _dataType; }
            set { _dataType = value; }
        }
        private string _operateTime = "0";

        public string operateTime
        {
            get { return _operateTime; }
            set { _operateTime = value; }
        }
        private string _phoneNumber = "0";

        public string PhoneNumber
        {
            get { return _phoneNumber; }
            set { _phoneNumber = value; }
        }
        private string _serialnumber = "0";

        public string SerialNumber
        {
            get { return _serialnumber; }
            set { _serialnumber = value; }
        }
        private string _modelIndex = "0";

        public string modelIndex
        {
            get { return _modelIndex; }
            set { _modelIndex = value; }
        }

        private string _searchKey = "0";

        public string searchKey
        {
            get { return _searchKey; }
            set { _searchKey = value; }
        }

        private string _businessId = "0";

        public string businessId
        {
            get { return _businessId; }
            set { _businessId = value; }
        }

        private string _userId = "0";

        public string userId
        {
            get { return _userId; }
            set { _userId = value; }
        }

        /// <summary>
        /// Read-only and lazily cached. A non-empty Common.GetSoftVersion() result is stored on
        /// first read, while an empty or null result is looked up again on every read.
        /// </summary>
        private string _version;
        public string version
        {
            get
            {
                if (!string.IsNullOrEmpty(_version))
                {
                    return _version;
                }
                _version = Common.GetSoftVersion();
                return _version;
            }
        }

        private string _succeed = "0";

        public string succeed
        {
            get { return _succeed; }
            set { _succeed = value; }
        }
        private string _errormessage = "0";

        public string errormessage
        {
            get { return _errormessage; }
            set { _errormessage = value; }
        }
        private string _pcDeviceId = "0";

        public string pcDeviceId
        {
            get { return _pcDeviceId; }
            set { _pcDeviceId = value; }
        }
    }
}
