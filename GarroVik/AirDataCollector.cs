/*
 * Collects usage and push statistics and delivers them to web endpoints through two channels. Most
 * public Send methods pack their arguments into an array and call AddTask. AddTask queues a
 * handler and data pair and starts a background worker that drains the queue, waiting about a
 * second before each repeated attempt and re-queueing a task whose handler returns false until its
 * retry counter reaches MAX_RETYR. Push send and receive records take a second path: they are
 * stored as JSON rows in ActionCollectDB, and once more than PUSH_STAT_SEND_COUNT rows exist, a
 * separate thread uploads up to 100 of them in one encrypted post. Because a handler asks for a
 * retry only by returning false, most handlers return true for malformed input or caught
 * exceptions, which drops those tasks.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using System.Threading;
using System.Xml;
using SeldeVia;
using Newtonsoft.Json.Linq;
using Serilog;

namespace GarroVik

{
    /// <summary>
    /// 数据统计类
    /// </summary>
    public class AirDataCollector
    {
        /// <summary>
        /// 最大重试
        /// </summary>
        private const int MAX_RETYR = 10;
        /// <summary>
        /// 每20条发一次
        /// </summary>
        private const int PUSH_STAT_SEND_COUNT = 20;
        /// <summary>
        /// 线程处理统计
        /// </summary>
        private Thread mCommonDataCollectThread;
        /// <summary>
        /// PC类型
        /// </summary>
        private const string _cntPCType = "mac";
        /// <summary>
        /// 要发送的数据集合
        /// </summary>
        private readonly Queue<AirDataCollectorCommonTask> mTasks = new Queue<AirDataCollectorCommonTask>();
        /// <summary>
        /// 任务队列锁
        /// </summary>
        private readonly object mTaskLocker = new object();
        /// <summary>
        /// 统计数据库
        /// </summary>
        private readonly ActionCollectDB mPushStatDB = ActionCollectDB.GetInstance();

        /// <summary>
        /// The single instance handed out by Shares. It stays null if construction throws, and in
        /// that case every later read of Shares tries to construct it again.
        /// </summary>
        private static AirDataCollector mInstance;
        private static object mInstanceLocker = new object();

        /// <summary>
        /// 统计单例
        /// </summary>
        public static AirDataCollector Shares
        {
            get
            {
                // The lock makes concurrent first reads of Shares build only one instance;
                // mInstanceLocker is used for nothing else.
                lock (mInstanceLocker)
                {
                    if (mInstance == null)
                    {
                        try
                        {
                            // Construction also runs the field initializers, including
                            // ActionCollectDB.GetInstance(), so a failure there is caught and
                            // logged here rather than thrown to the caller.
                            mInstance = new AirDataCollector();
                        }
                        catch (Exception ex)
                        {
                            Log.Warning(ex, "AirSocket.GetInstance()");
                        }
                    }
                }

                // Returns null when construction failed, so a read of Shares is not guaranteed to
                // yield an instance.
                return mInstance;
            }
        }

        /// <summary>
        /// Private, so the Shares property is the only way to obtain an instance.
        /// </summary>
        private AirDataCollector()
        {
        }

        /// <summary>
        /// Held for the whole of BatchSendPushStat, so two batch threads cannot read, send and
        /// delete the same stat rows at the same time.
        /// </summary>
        private readonly object mAddLocker = new object();

        /// <summary>
        /// 添加要发送的统计
        /// </summary>
        /// <param name="handler"></param>
        /// <param name="objData"></param>
        public void AddTask(AirDataCollectorTaskHandler handler, object objData = null)
        {
            try
            {
                // Enqueueing and the liveness check both happen under mTaskLocker, the same lock
                // the worker holds when it finds the queue empty and clears
                // mCommonDataCollectThread. A task added just as the worker is exiting is
                // therefore either dequeued by that worker or makes AddTask start a new one.
                lock (mTaskLocker)
                {
                    mTasks.Enqueue(new AirDataCollectorCommonTask(handler, objData));

                    if (!mCommonDataCollectThread.IsALiveExt())
                    {
                        // The thread is named after the handler of the task that caused it to
                        // start, but it goes on to process every task in the queue, whatever its
                        // handler.
                        mCommonDataCollectThread = new Thread(ThreadSendCommonData)
                        {
                            Name = "AirDataCollector.AddTask." + handler.Method.Name,
                            IsBackground = true
                        };

                        // As a background thread, the worker does not keep the process alive, so
                        // tasks still queued when the process exits are never sent.
                        mCommonDataCollectThread.Start();
                    }
                }
            }
            catch (ThreadStateException)
            {
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "AirDataCollector.AddTask");
            }
        }

        /// <summary>
        /// 统一处理要发送的数据
        /// </summary>
        private void ThreadSendCommonData()
        {
            // Worker loop: it dequeues one task at a time under the lock, runs the handler outside
            // the lock so AddTask is not blocked during network calls, and re-queues failures. It
            // exits when the queue is empty.
            try
            {
                // The only normal way out of this loop is the break taken when the queue is empty.
                // Handler exceptions are caught inside, so they do not end the loop.
                while (true)
                {
                    try
                    {
                        AirDataCollectorCommonTask obj;
                        lock (mTaskLocker)
                        {
                            if (mTasks.Count == 0)
                            {
                                // Clearing the field while the lock is still held is what lets the
                                // next AddTask see that no worker is running and start a new one.
                                mCommonDataCollectThread = null;
                                break;
                            }
                            obj = mTasks.Dequeue();
                        }

                        if (obj != null)
                        {
                            // SpinWait.SpinUntil with a condition that never becomes true waits
                            // out its whole 1000 ms timeout. Each retried task is therefore
                            // delayed about a second, and because this runs on the single worker,
                            // every task behind it waits too.
                            if (obj.CurrentRetry > 0)
                            {
                                SpinWait.SpinUntil(() =>
                                {
                                    return false;
                                }, 1000);
                            }
                            
                            // The handler's result is the whole retry protocol: false asks for
                            // another attempt, and true means finished, including input the
                            // handler rejected.
                            bool blnIsSucess = obj.Handler(obj.Data);
                            // Worked example: a task whose counter is 9 fails, becomes 10 and is
                            // queued again; when it fails at 10 the condition is false and the
                            // task is discarded.
                            if (!blnIsSucess && obj.CurrentRetry < MAX_RETYR)
                            {
                                obj.CurrentRetry += 1;
                                lock (mTaskLocker)
                                {
                                    // The task goes to the back of the queue, so tasks that are
                                    // already waiting run before the retry.
                                    mTasks.Enqueue(obj);
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // An exception thrown by a handler is logged here, and the task is not
                        // re-queued, so it is dropped whatever its retry count.
                        Log.Warning(ex, "AirDataCollector.SendCommonDataInnner");
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "AirDataCollector.SendCommonDataOuter");
            }
        }

        /// <summary>
        /// PC发送推送点击统计
        /// </summary>
        /// <param name="strPushID"></param>
        /// <param name="strAccountID"></param>
        /// <param name="strDeviceID"></param>
        public void SendPushClickStat(string strPushID, string strAccountID, string strDeviceID, string strType)
        {
            // Packs exactly four strings, in the order the private overload reads them, and queues
            // them for the worker.
            AddTask(SendPushClickStat, new[] { strPushID, strAccountID, strDeviceID, strType });
        }

        /// <summary>
        /// Queue handler for a push click. It builds a JSON object, encrypts it into the query of
        /// AirSetting.UrlPushCollect and sends a GET with the socket session token. It returns
        /// false only when the request succeeds and the decrypted reply is not judged a success.
        /// </summary>
        private bool SendPushClickStat(object objPara)
        {
            bool blnResult = true;

            try
            {
                // Null data cannot be sent; returning true keeps the worker from retrying it.
                if (objPara == null)
                {
                    blnResult = true;
                    return blnResult;
                }

                string[] paras = objPara as string[];
                // Anything other than a four-string array is logged and dropped by returning true.
                if (paras == null || paras.Length != 4)
                {
                    Log.Information("SendPushClickStat -> paras error!");
                    blnResult = true;
                    return blnResult;
                }
                string strPushID = paras[0];
                string strAccountID = paras[1];
                string strDeviceID = paras[2];
                string strType = paras[3];

                JsonObject objectValues = new JsonObject();
                objectValues.Add("account_id", strAccountID);
                objectValues.Add("device_id", strDeviceID);
                objectValues.Add("os_version", SeldeVia.Common.GetMacOSVersion());
                objectValues.Add("app_version", SeldeVia.Common.GetSoftVersion());
                objectValues.Add("type", strType);
                objectValues.Add("push_id", strPushID);
                // device_type is sent here as the string "3", while SendPCLogStat sends the number
                // 3.
                objectValues.Add("device_type", 3.ToString());
                objectValues.Add("unique_id", SeldeVia.Common.GetMacAddress());
                objectValues.Add("channel", SeldeVia.Common.GetChannelID());

                // The JSON is serialized, encrypted by AirHelper and placed into the URL format
                // string, so the whole payload travels in the GET query.
                string strPara = AirHelper.GetEncryptString(objectValues.ToSaveString());
                string strRequestUrl = string.Format(AirSetting.UrlPushCollect, strPara);
                ExecuteResult result = WebHelper.Shares.GetString(strRequestUrl, AirSocket.Shares.SessionToken);
                // Only a successful request replaces the default true. A failed request leaves
                // blnResult true, so the worker does not retry it.
                if (result.Code == ExecuteResult.SUCCESS)
                {
                    blnResult = JSonHelper.IsStatSuccess(AirHelper.GetDecryptString(result.ToString()));
                }

                // This runs after the request whether or not the request succeeded.
                GA.TrackEvent("SendPushClickStat", "SendPushClickStat");
            }
            catch (Exception ex)
            {
                // On any exception the task counts as done, so it is not retried.
                Log.Warning(ex, "Airsocket.SendPCStat");
                blnResult = true;
            }

            return blnResult;
        }

        /// <summary>
        /// 发送控制统计
        /// </summary>
        /// <param name="q"></param>
        public void SendControlLog(string q)
        {
            // Wraps the single string in an array because the queue handler reads element 0.
            AddTask(sendControlLog, new[] { q });
        }

        /// <summary>
        /// Queue handler that puts the string into AirSetting.UrlCtrolLog as given, without
        /// encoding, and sends a plain GET. Unlike the encrypted handlers, it returns false both
        /// for a failed request and for an empty response, so both cases are retried up to the
        /// limit.
        /// </summary>
        private bool sendControlLog(object objPara)
        {
            string strLog = (objPara as string[])[0];
            string strRequestUrl = string.Format(AirSetting.UrlCtrolLog, strLog);
            ExecuteResult result = WebHelper.Shares.GetString(strRequestUrl);
            if (result.Code == ExecuteResult.SUCCESS)
            {
                string content = result.ToString();
                if (content.IsNotEmpty())
                {
                    return JSonHelper.IsStatSuccess(content);
                }
            }
            return false;
        }

        /// <summary>
        /// 发送streaming统计
        /// </summary>
        /// <param name="q"></param>
        public void SendStreamingLog(string q)
        {
            // Wraps the string in a one-element array for the queue handler below.
            AddTask(SendStreamingLog, new[] { q });
        }

        /// <summary>
        /// Works the same way as sendControlLog but with AirSetting.UrlStreamingLog. A failed
        /// request, an empty reply or a negative reply all return false and trigger a retry.
        /// </summary>
        private bool SendStreamingLog(object objPara)
        {
            string strLog = (objPara as string[])[0];
            string strRequestUrl = string.Format(AirSetting.UrlStreamingLog, strLog);
            ExecuteResult result = WebHelper.Shares.GetString(strRequestUrl);
            if (result.Code == ExecuteResult.SUCCESS)
            {
                string content = result.ToString();
                if (content.IsNotEmpty())
                {
                    return JSonHelper.IsStatSuccess(content);
                }
            }
            return false;
        }

        /// <summary>
        /// 发送AirMirror统计
        /// </summary>
        /// <param name="accoutId"></param>
        /// <param name="deviceId"></param>
        /// <param name="deviceType"></param>
        /// <param name="startTime"></param>
        /// <param name="endTime"></param>
        /// <param name="connectTime"></param>
        /// <param name="useTime"></param>
        /// <param name="disconnectReason"></param>
        /// <param name="totalSize"></param>
        /// <param name="totalFrame"></param>
        /// <param name="highestRate"></param>
        /// <param name="forwardType"></param>
        public void SendAirMirrorStat(string accoutId, string deviceId, string deviceType, long startTime, long endTime,
            long connectTime, long useTime, string disconnectReason, long totalSize, long totalFrame, long highestRate, int forwardType)
        {
            // The twelve values are turned into strings in the exact order the handler reads them,
            // and the handler rejects any other count. The numeric values use ToString with the
            // current culture.
            AddTask(SendAirMirrorStat, new[] {
                accoutId,
                deviceId,
                deviceType,
               startTime.ToString(),
                endTime.ToString(),
                connectTime.ToString(),
                useTime.ToString(),
                disconnectReason,
                totalSize.ToString(),
                totalFrame.ToString(),
                highestRate.ToString(),
                forwardType.ToString(),

            });
        }

        /// <summary>
        /// Queue handler for mirroring session statistics. It posts the record as plain JSON,
        /// without encryption, to AirSetting.UrlForwardClient.
        /// </summary>
        private bool SendAirMirrorStat(object objPara)
        {
            bool blnResult = true;
            try
            {
                if (objPara == null)
                {
                    blnResult = true;
                    return blnResult;
                }
                string[] paras = objPara as string[];
                // A null value or wrong count returns true, which drops the task without retry.
                if (paras == null || paras.Length != 12)
                {
                    Log.Information("SendAirMirrorStat -> paras error!");
                    blnResult = true;
                    return blnResult;
                }
                string accoutId = paras[0];
                string deviceId = paras[1];
                string deviceType = paras[2];
                string startTime = paras[3];
                string endTime = paras[4];
                string connectTime = paras[5];
                string useTime = paras[6];
                string disconnectReason = paras[7];
                string totalSize = paras[8];
                string totalFrame = paras[9];
                string highestRate = paras[10];
                string strForwardType = paras[11];

                JsonObject objt = new JsonObject();
                objt.Add("account_id", accoutId);
                objt.Add("device_type", deviceType);
                objt.Add("unique_id", Common.Unique_ID);
                objt.Add("device_id", deviceId);
                // node_device_id is always sent as an empty string.
                objt.Add("node_device_id", "");
                objt.Add("start_time", startTime);
                objt.Add("end_time", endTime);
                objt.Add("connect_time", connectTime);
                objt.Add("use_time", useTime);

                objt.Add("disconnect_reason", disconnectReason);
                objt.Add("all_size", totalSize);
                objt.Add("all_frame", totalFrame);
                objt.Add("highest_rate", highestRate);
                objt.Add("country", AirConfig.Shares.CurrentUILanguage);
                objt.Add("forward_type", strForwardType);


                // The single record is wrapped as {"list":[record]}, a one-element list.
                JsonArray list = new JsonArray();
                list.Add(objt);


                JsonObject objtT = new JsonObject();
                objtT.Add("list", list);
                string strJson = objtT.ToSaveString();

                // A retry happens only when the reply is non-empty and JSonHelper rejects it. A
                // failed request or an empty reply falls through to return true.
                ExecuteResult result = WebHelper.Shares.PostDataForTextHtml(AirSetting.UrlForwardClient, strJson, PUSH_STAT_SEND_COUNT);
                if (result.Code == ExecuteResult.SUCCESS)
                {
                    string content = result.ToString();
                    if (content.IsNotEmpty())
                    {
                        return JSonHelper.IsStatSuccess(content);
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "Airsocket.SendPCStat");
                blnResult = true;
            }
            return blnResult;
        }

        /// <summary>
        /// 推线统计发送
        /// </summary>
        /// <param name="lstStatItems"></param>
        public bool SendPushStat(List<JsonObject> lstStatItems)
        {
            // Called directly by BatchSendPushStat rather than through the task queue. Its false
            // result tells the batch to keep the rows.
            try
            {
                JsonArray statItems = new JsonArray();
                foreach (var item in lstStatItems)
                {
                    statItems.Add(item);
                }

                string strJson = statItems.ToSaveString();
                // The JSON array is encrypted and then upper-cased before it is posted.
                strJson = AirHelper.GetEncryptString(strJson).ToUpper();
                ExecuteResult result = WebHelper.Shares.PostDataForTextHtml(AirSetting.UrlPushStat, strJson, PUSH_STAT_SEND_COUNT);
                if (result.Code == ExecuteResult.SUCCESS)
                {
                    string content = result.ToString();
                    if (content.IsNotEmpty())
                    {
                        // The reply is decrypted before JSonHelper judges it; a non-empty reply is
                        // expected to be encrypted.
                        content = AirHelper.GetDecryptString(content);
                        return JSonHelper.IsStatSuccess(content);
                    }
                }
                // Any failed request or empty reply returns false, so BatchSendPushStat keeps
                // every row of the batch for a later run.
                return false;
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "AirDataCollector.SendPushStat");
            }


            return false;
        }

        /// <summary>
        /// 添加接受消息统计
        /// </summary>
        /// <param name="dictPush"></param>
        /// <param name="dictMsg"></param>
        public JsonObject AddReceiveMsgPushStat(JsonObject dictPush, JsonObject dictMsg, AirPushState pushState,
            string strErrorInfo, int intPackageLength)
        {
            // Builds and stores a statistic record for a received push message. It returns null
            // when dictPush has no "msg" key and an empty object when the configuration flags
            // exclude this state. Otherwise it returns the filled record, which has also been
            // written to the stat database.
            JsonObject dString = new JsonObject();
            try
            {
                if (!dictPush.ContainsKey("msg"))
                {
                    return null;
                }

                // The record is stored when EnableSendPushStat is on, or when the success flag is
                // on and the state is DecryptSuccess or RecvSuceess, or when the failure flag is
                // on and the state is DecryptFail.
                if (AirConfig.Shares.EnableSendPushStat || (AirConfig.Shares.EnableSendSuccesPushStat &&
                      ((pushState == AirPushState.DecryptSuccess || pushState == AirPushState.RecvSuceess))
                     || (AirConfig.Shares.EnableSendFailPushStat && pushState == AirPushState.DecryptFail)))
                {
                    int intetype;
                    // A missing etype leads to int.TryParse on an empty string, which fails and
                    // leaves intetype at 0. A non-numeric etype also gives 0.
                    int.TryParse(dictMsg.ContainsKey("etype") ? dictMsg["etype"].ToString() : "", out intetype);

                    dString.Add("key", AirSocket.Shares.GetPushKey());
                    dString.Add("device_id", AirSocket.Shares.DeviceID);
                    dString.Add("account_id", AirSocket.Shares.User.AccountId);
                    dString.Add("event_type", (int)pushState);
                    // network, err_code and wifi_ssid are always sent as 0, 0 and an empty string
                    // for received messages.
                    dString.Add("network", 0);
                    dString.Add("app_ver", SeldeVia.Common.GetSoftVersion());
                    dString.Add("package_size", intPackageLength);
                    dString.Add("err_code", 0);
                    dString.Add("err_info", strErrorInfo);
                    dString.Add("event_time", DateTimeHelper.CurrentUnixSeconds);
                    dString.Add("wifi_ssid", "");
                    dString.Add("from", dictMsg.ContainsKey("deviceid") ? dictMsg["deviceid"].ToString() : "");
                    dString.Add("from_type", "phone");
                    dString.Add("to", AirSocket.Shares.DeviceID);
                    dString.Add("to_type", _cntPCType);
                    // When present, mid is taken as a JsonNumber and cast to long; when absent, 0
                    // is used.
                    dString.Add("mid", dictPush.ContainsKey("mid") ? (long)(dictPush["mid"] as JsonNumber).Value : 0L);
                    dString.Add("pub_key", dictMsg.ContainsKey("pkey") ? dictMsg["pkey"].ToString() : "");
                    dString.Add("bid", dictMsg.ContainsKey("bid") ? dictMsg["bid"].ToString() : "");
                    dString.Add("etype", intetype);
                    dString.Add("ptype", dictMsg.ContainsKey("ptype") ? dictMsg["ptype"].ToString() : "");
                    // The serialized record is stored as one row, which may start a batch upload
                    // once the row count goes above PUSH_STAT_SEND_COUNT.
                    AddToStatDB(dString.ToSaveString());
                }

            }
            catch (Exception ex)
            {
                Log.Warning(ex, "AirDataCollector.AddReceiveMsgPushStat");
            }

            // If an exception is thrown partway through, it is logged and the partly filled object
            // is returned and not stored.
            return dString;
        }

        /// <summary>
        /// 添加发送统计
        /// </summary>
        public JObject AddSendMsgPushStat(JObject dictMsg, JObject dictBody, AirPushState pushState,
            string strErrorInfo, int intErrorCode, string strToDeviceID)
        {
            // Builds and stores a statistic record for an outgoing push message, in the same row
            // format as AddReceiveMsgPushStat but with from and to reversed and the caller's error
            // code. It returns an empty JObject when no flag selects this state.
            JObject dString = new JObject();
            try
            {
                // Three states can be recorded: SendSuccess, SendFailed and PreSend, each with its
                // own flag. EnableSendPushStat records every state.
                if (AirConfig.Shares.EnableSendPushStat || (AirConfig.Shares.EnableSendSuccesPushStat && (pushState == AirPushState.SendSuccess))
                 || (AirConfig.Shares.EnableSendFailPushStat && (pushState == AirPushState.SendFailed))
                 || (AirConfig.Shares.EnablePreSendSuccesPushStat && (pushState == AirPushState.PreSend)))
                {
                    JToken etype = string.Empty;
                    // TryGetValue overwrites the initial empty string with null when the key is
                    // missing. That is why the next read uses etype?.ToString(); int.TryParse on
                    // null fails and gives 0.
                    dictMsg.TryGetValue("etype", out etype);
                    int intetype;
                    int.TryParse(etype?.ToString(), out intetype);

                    dString.Add("key", AirSocket.Shares.GetPushKey());
                    dString.Add("device_id", AirSocket.Shares.DeviceID);
                    dString.Add("account_id", AirSocket.Shares.User.AccountId);
                    dString.Add("event_type", (int)pushState);
                    dString.Add("network", 0);
                    dString.Add("app_ver", SeldeVia.Common.GetSoftVersion());
                    // package_size is the character length of JObject.ToString(), which uses
                    // indented formatting, so whitespace counts toward the size.
                    dString.Add("package_size", dictMsg.ToString().Length);
                    dString.Add("err_code", intErrorCode);
                    dString.Add("err_info", strErrorInfo);
                    dString.Add("event_time", DateTimeHelper.CurrentUnixSeconds);
                    dString.Add("wifi_ssid", "");
                    dString.Add("from", AirSocket.Shares.DeviceID);
                    dString.Add("from_type", "pc");
                    dString.Add("to", strToDeviceID);
                    dString.Add("to_type", "phone");
                    // An outgoing message always records mid as 0.
                    dString.Add("mid", 0);
                    JToken strpub_key = string.Empty;
                    // pub_key is read from dictBody, while bid, etype and ptype come from dictMsg.
                    // If a key is missing, TryGetValue leaves null in the variable.
                    dictBody.TryGetValue("pub_key", out strpub_key);
                    dString.Add("pub_key", strpub_key);
                    JToken strbid = string.Empty;
                    dictMsg.TryGetValue("bid", out strbid);
                    dString.Add("bid", strbid);
                    dString.Add("etype", intetype);

                    JToken ptype = string.Empty;
                    dictMsg.TryGetValue("ptype", out ptype);
                    dString.Add("ptype", ptype);
                    // The record is stored with JObject.ToString(), which is indented text, and
                    // the batch parser reads it back from the Json column.
                    AddToStatDB(dString.ToString());
                }

            }
            catch (Exception ex)
            {
                Log.Warning(ex, "AirDataCollector.AddSendMsgPushStat");
            }
            return dString;
        }

        /// <summary>
        /// Appends one serialized stat record and starts a batch upload when the stored count
        /// exceeds PUSH_STAT_SEND_COUNT.
        /// </summary>
        private void AddToStatDB(string strJson)
        {
            try
            {
                //保存推送内容
                mPushStatDB.AddRow(strJson);

                // The threshold is strictly greater than 20, so adding the 21st stored row is the
                // first event that starts a batch.
                if (mPushStatDB.GetCount() > PUSH_STAT_SEND_COUNT)
                {
                    StartPushStatThread(false);
                }
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "AirDataCollector.AddToStatDB");
            }
        }

        /// <summary>
        /// The batch upload thread, replaced only when the previous one is no longer alive.
        /// </summary>
        private Thread mPushStaThread;

        /// <summary>
        /// 启动批量发送推送统计线程
        /// </summary>
        /// <param name="blnMustSend"></param>
        public void StartPushStatThread(bool blnMustSend)
        {
            try
            {
                // A new batch thread starts only if the previous one has finished. A request made
                // while a batch is running does nothing, even when blnMustSend is true.
                if (!mPushStaThread.IsALiveExt())
                {

                    mPushStaThread = new Thread(BatchSendPushStat);
                    mPushStaThread.Name = "AirDataCollector.StartPushStatThread";
                    mPushStaThread.IsBackground = true;
                    // The flag is passed as the thread's start parameter, boxed as object, and
                    // BatchSendPushStat parses it back.
                    mPushStaThread.Start(blnMustSend);
                }
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "AirDataCollector.StartPushStatThread");
            }
        }
        /// <summary>
        /// 发送批量统计
        /// </summary>
        /// <param name="objIsSend"></param>
        private void BatchSendPushStat(object objIsSend)
        {
            // The boxed bool gives "True" or "False" from ToString, and bool.Parse accepts both; a
            // null parameter means no forced send.
            bool blnIsSend = objIsSend == null ? false : bool.Parse(objIsSend.ToString());

            lock (mAddLocker)
            {
                try
                {
                    // A forced call sends whatever is stored, even a few rows. Otherwise the count
                    // is checked again because rows may have been removed since the thread was
                    // started.
                    if (blnIsSend || mPushStatDB.GetCount() > PUSH_STAT_SEND_COUNT)
                    {
                        List<JsonObject> stats = new List<JsonObject>();
                        DataRow[] lstRows = mPushStatDB.GetAllRow();
                        List<DataRow> lstRowSuccess = new List<DataRow>();

                        foreach (DataRow row in lstRows)
                        {
                            // At most 100 records go into one request. For example, with 250
                            // stored rows this run sends 100 and the other 150 wait for the next
                            // trigger, because each run makes only one request.
                            if (stats.Count == 100)
                            {
                                break;
                            }

                            // A row whose Json column does not parse is skipped. It is not added
                            // to lstRowSuccess, so it is never deleted by this method.
                            JsonObject dict = JsonParser.ParseString(row["Json"].ToString());

                            if (dict != null)
                            {
                                stats.Add(dict);
                                lstRowSuccess.Add(row);
                            }
                        }

                        // All collected records, possibly none, go in one request; SendPushStat
                        // catches its own exceptions and returns false.
                        bool blnIsSendSuccess = SendPushStat(stats);

                        // Only the rows that were actually sent are deleted, and only after the
                        // server confirms success. On failure every row stays in the database.
                        if (blnIsSendSuccess)
                        {
                            //删除成功发送的数据
                            mPushStatDB.DeleteRow(lstRowSuccess.ToArray());
                        }
                    }
                }
                catch (ThreadAbortException)
                {
                }
                catch (Exception ex)
                {
                    Log.Warning(ex, "AirDataCollector.BatchSendPushStat");
                }
            }
        }

        /// <summary>
        /// 发送PC启动统计
        /// </summary>
        /// <returns></returns>
        public bool SendPCStartUpStat(object objInfo)
        {
            // These defaults are what the typed overload receives if reading the array throws.
            long lngStartUpTime = 0, lngUsingDuration = 0;
            string strType = string.Empty;

            try
            {
                var info = objInfo as object[];
                // The array must have exactly three items; any other shape is logged and returns
                // true, which drops the task if it came from the queue.
                if (info == null || info.Length != 3)
                {
                    Log.Information("SendPCStartUpStat -> para count error");
                    return true;
                }
                // The casts unbox, so items 0 and 1 must be boxed long values. A boxed int makes
                // this throw InvalidCastException.
                lngStartUpTime = (long)info[0];
                lngUsingDuration = (long)info[1];
                strType = info[2].ToString();
            }
            catch (Exception ex)
            {
                // After a cast exception is logged, the code does not return; it still calls the
                // overload with whatever was read before the failure.
                Log.Warning(ex, "SendPCStartUpStat_object");
            }

            // The typed overload's result is returned as is, so a false result from it leads to a
            // retry when this method runs as a queue handler.
            return SendPCStartUpStat(lngStartUpTime, lngUsingDuration, strType);
        }

        /// <summary>
        /// 统计PC启动情况
        /// </summary>
        /// <param name="lngStartUpTime"></param>
        /// <param name="lngUsingDuration"></param>
        /// <param name="strType"></param>
        public bool SendPCStartUpStat(long lngStartUpTime, long lngUsingDuration, string strType)
        {
            try
            {
                // lngStartUpTime is read as milliseconds and converted to a DateTime for the URL.
                DateTime dt_launch = DateTimeHelper.FromMilliseconds(lngStartUpTime);
                // Type "1" and "2" map to their own labels and every other value maps to the third
                // label. The label is used only for the event call below, while the raw strType
                // goes into the URL.
                string strStartWay = strType.Compare("1") ? "manual start" : strType.Compare("2") ? "start automatically" : "are still in the running the next day";
                string strAccountID = AirSocket.Shares.User.AccountId;
                string strUID = AirSocket.Shares.Unique_ID;
                // Only the account id and channel are URL-encoded. The launch time format puts a
                // literal %20 between date and time, so the space already arrives encoded in the
                // URL.
                string strRequestUrl = string.Format(AirSetting.UrlStartUpStat, strUID, WebHelper.Shares.UrlEncode(strAccountID), AirSocket.Shares.DeviceID, string.Empty, SeldeVia.Common.GetIPAddress(), _cntPCType,
                   SeldeVia.Common.GetMacOSVersion(), SeldeVia.Common.GetSoftVersion(), string.Empty, string.Empty, strType, AirHelper.Device_Type,
                   WebHelper.Shares.UrlEncode(SeldeVia.Common.GetChannelID()), dt_launch.ToString("yyyy-MM-dd'%'20HH:mm:ss"), lngUsingDuration.ToString(), SeldeVia.Common.GetMacAddress());
                // The result is converted to text even when the request did not succeed, and
                // JSonHelper then judges that text.
                string strContent = WebHelper.Shares.GetString(strRequestUrl).ToString();
                GA.TrackEvent("SendPCStartUpStat", strStartWay);
                return JSonHelper.IsStatSuccess(strContent);
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "AirDataCollector.SendPCStartUpStat");
            }

            // Unlike most handlers, an exception here returns false, which causes a retry when the
            // call comes from the queue.
            return false;
        }

        /// <summary>
        /// 发送airmirror截图统计
        /// </summary>
        /// <param name="json"></param>
        /// <returns></returns>
        public bool SendAirMirrorScreenshot(object json)
        {
            // Its signature (object in, bool out) lets it serve as a queue handler. The data must
            // be a string, since the direct cast throws for any other type.
            return JSonHelper.IsStatSuccess(WebHelper.Shares.PostStringForJson(AirSetting.UrlAirMirrorScreenshot, (string)json, "SendAirMirrorScreenshot"));
        }

        /// <summary>
        /// 发送相机拍照统计
        /// </summary>
        /// <param name="json"></param>
        /// <returns></returns>
        public bool SendAirMirrorCamera(object json)
        {
            // Same shape as SendAirMirrorScreenshot, with AirSetting.UrlAirMirrorCamera as the
            // target.
            return JSonHelper.IsStatSuccess(WebHelper.Shares.PostStringForJson(AirSetting.UrlAirMirrorCamera, (string)json, "SendAirMirrorCamera"));
        }

        /// <summary>
        /// 发送登录统计
        /// </summary>
        /// <param name="json"></param>
        /// <returns></returns>
        public bool SendLoginStat(object json)
        {
            // Same shape again, posting the given JSON string to AirSetting.UrlLoginStat.
            return JSonHelper.IsStatSuccess(WebHelper.Shares.PostStringForJson(AirSetting.UrlLoginStat, (string)json, "SendLoginStat"));
        }

        /// <summary>
        /// 发送使用统计
        /// </summary>
        /// <param name="json"></param>
        /// <returns></returns>
        public bool SendUseLog(object json)
        {
            // Queue handler used by the SendUseLog overload below. It posts the compact JSON
            // string it receives to AirSetting.UrlUseLog.
            return JSonHelper.IsStatSuccess(WebHelper.Shares.PostStringForJson(AirSetting.UrlUseLog, (string)json, "SendUseLog"));
        }

        /// <summary>
        /// 发生纯在统计使用记录
        /// </summary>
        /// <param name="device"></param>
        /// <param name="status"></param>
        /// <param name="errorCode"></param>
        /// <param name="sendType"></param>
        public void SendUseLog(AirDeviceBase device, int status, int errorCode = 0, int sendType = 0)
        {
            // Builds a use-log record from the device and the current socket user, then queues it
            // through the string handler. A null device gives empty strings and zero codes for the
            // device fields.
            try
            {
                var socket = AirSocket.Shares;
                var castKey = device != null ? device.RS_Key : "";
                var accountId = socket.User.AccountId;
                var uniqueID = socket.Unique_ID;
                var targetId = device != null ? device.DeviceID : "";
                var vip = socket.User.IsVip ? 1 : 0;

                // Only the text before the first "---" is kept, so "abc---x" becomes "abc"; a
                // value without the separator is left unchanged.
                if (castKey.Contains("---"))
                {
                    castKey = castKey.Split(new string[] { "---" }, StringSplitOptions.None)[0];
                }

                if (targetId.Contains("---"))
                {
                    targetId = targetId.Split(new string[] { "---" }, StringSplitOptions.None)[0];
                }

                // cast_key is cut to its first 32 characters. network is 3 for a LAN device, 2 for
                // Wi-Fi, 1 otherwise and 0 with no device. The MAC address property is named with
                // the _cntPCType value, "mac".
                JObject data = new JObject();
                //投屏的key 
                data.Add("cast_key", castKey.Length > 32 ? castKey.Substring(0, 32) : castKey);
                //账户id
                data.Add("account_id", accountId);
                //本机的unique_id
                data.Add("unique_id", uniqueID);
                //目标设备的unique_id
                data.Add("target_unique_id", targetId);
                //状态
                data.Add("status", status);
                //错误码
                data.Add("error_code", errorCode);
                //错误信息
                data.Add("error_msg", "");
                //投屏码
                data.Add("share_code", (socket.CastClient?.TargetID ?? ""));
                //设备类型
                data.Add("device_type", AirHelper.Device_Type.ToInt32());
                //网络  1 其他，2 wifi，3局域网
                data.Add("network", device != null ? (device.IsLAN() ? 3 : (device.NetOption.UseWiFi ? 2 : 1)) : 0);
                //连接方式
                data.Add("connect_type", device != null ? (int)device.CastType : 0);
                //自己是否vip
                data.Add("is_vip", vip);
                //自己的mac地址
                data.Add(_cntPCType, SeldeVia.Common.GetMacAddress());
                //对方账户id
                data.Add("phone_account_id", device != null ? device.AccountId : "");
                //对方设备类型
                data.Add("phone_device_type", device != null ? (int)device.DeviceType : 0);

                // The record is serialized without indentation and queued on the Shares instance,
                // so the string overload of SendUseLog runs later on the worker thread.
                Shares.AddTask(Shares.SendUseLog, data.ToString(Newtonsoft.Json.Formatting.None));
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "SendUseLog");
            }
        }


        /// <summary>
        /// 发送PC登录信息统计
        /// </summary>
        public bool SendPCLoginStat(object objPara)
        {
            // Queue handler for login statistics. It reads nine strings in a fixed order and sends
            // them in the query of AirSetting.UrlPCStat.
            bool blnResult = true;
            try
            {
                if (objPara == null)
                {
                    blnResult = true;
                    return blnResult;
                }
                string[] paras = objPara as string[];

                if (paras == null || paras.Length != 9)
                {
                    // The two log messages tell a null value apart from a wrong count; both cases
                    // return true and are not retried.
                    if (paras == null)
                    {
                        Log.Information("SendPCLoginStat -> paras error! is null");
                    }
                    else if (paras.Length != 9)
                    {
                        Log.Information("SendPCLoginStat -> paras error! length error");
                    }

                    blnResult = true;
                    return blnResult;
                }

                string email = paras[0];
                string account_id = paras[1];
                string strStatus = paras[2];
                string device_id = paras[3];
                string client_err_desc = paras[4];
                string server_err_desc = paras[5];
                string strStepCode = paras[6];
                string connect_time = paras[7];
                string client_version = paras[8];

                // Of the caller-supplied values, only server_err_desc is URL-encoded; email,
                // account id and the other strings go into the format as given.
                string strRequestUrl = string.Format(AirSetting.UrlPCStat, strStatus, device_id, SeldeVia.Common.GetIPAddress(), _cntPCType,
                        SeldeVia.Common.GetMacOSVersion(), SeldeVia.Common.GetSoftVersion(), string.Empty, string.Empty,
                      email, account_id,
                        client_err_desc, AirHelper.Device_Type, SeldeVia.Common.Unique_ID,
                        WebHelper.Shares.UrlEncode(server_err_desc),
                      strStepCode, connect_time, client_version);

                // The response is judged as plain text, with no decryption, unlike the encrypted
                // handlers.
                string strResult = WebHelper.Shares.GetString(strRequestUrl).ToString();
                blnResult = JSonHelper.IsStatSuccess(strResult);
                // A non-numeric account id leaves accountId at 0, which is the value passed to the
                // event call.
                int.TryParse(account_id, out int accountId);
                GA.TrackEvent("SendPCLoginStat", "LoginStat", "", accountId.ToString());
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "Airsocket.SendPCLoginStat");
                // An exception counts as done, so the login stat is not retried.
                blnResult = true;
            }

            return blnResult;
        }



        /// <summary>
        /// 连接与断开连接统计发送
        /// </summary>
        /// <param name="objPara"></param>
        /// <returns></returns>
        public bool SendLinkDeviceStat(object objPara)
        {
            // Queue handler for connect and disconnect statistics. It expects exactly 13 strings
            // and posts an encrypted JSON body to AirSetting.UrlLinkDeviceStat.
            bool blnResult = true;
            try
            {
                if (objPara == null)
                {
                    blnResult = true;
                    return blnResult;
                }
                string[] paras = objPara as string[];
                if (paras == null || paras.Length != 13)
                {
                    Log.Information("SendLinkDeviceStat -> paras error!");
                    blnResult = true;
                    return blnResult;
                }
                // Fields are read from indices 1 to 12; element 0 does not appear in the payload.
                string status = paras[1];
                string connect_time = paras[2];
                string is_remote = paras[3];
                string data = paras[4];
                string account_id = paras[5];
                string device_id = paras[6];
                string type = paras[7];
                string wsStr = paras[8];
                string auto_connect_type = paras[9];
                string wake_state = paras[10];
                string strToDeviceId = paras[11];
                // has_gcm is "0" when element 12 is empty and "1" otherwise, so the value itself
                // is not sent.
                string strHasGcm = paras[12].IsEmpty() ? "0" : "1";

                JObject json = new JObject();

                json.Add("account_id", account_id);
                json.Add("device_id", device_id);
                json.Add("local_ip", SeldeVia.Common.GetIPAddress());
                json.Add("os", _cntPCType);
                json.Add("os_version", SeldeVia.Common.GetMacOSVersion());
                json.Add("app_version", SeldeVia.Common.GetSoftVersion());
                json.Add("network", string.Empty);
                json.Add("wifi_ssid", string.Empty);
                json.Add("type", type);
                json.Add("status", status);
                json.Add("connect_time", connect_time);
                json.Add("is_remote", is_remote);
                json.Add("data", data);
                json.Add("device_type", AirHelper.Device_Type);
                json.Add("unique_id", SeldeVia.Common.GetMacAddress());
                json.Add("auto_connect_type", auto_connect_type);//第一次连接还是断开在重连
                json.Add("wakeup_state", wake_state);//1是唤醒，0是不唤醒
                json.Add("to_device_id", strToDeviceId);//对端服务端ID
                json.Add("has_gcm", strHasGcm);//是否有gcm

                // ws_str is added only when status is anything other than "1".
                if (!status.Compare("1"))
                {
                    json.Add("ws_str", wsStr);//websocket服务器
                }

                // The body is compact JSON encrypted by AirHelper. A failed request leaves the
                // result at true, while a successful one is judged on the decrypted reply.
                string strJson = AirHelper.GetEncryptString(json.ToString(Newtonsoft.Json.Formatting.None));
                string strUrl = string.Format(AirSetting.UrlLinkDeviceStat);
                ExecuteResult result = WebHelper.Shares.PostDataForTextHtml(strUrl, strJson, PUSH_STAT_SEND_COUNT);
                if (result.Code == ExecuteResult.SUCCESS)
                {
                    blnResult = JSonHelper.IsStatSuccess(AirHelper.GetDecryptString(result.ToString()));
                }
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "Airsocket.SendPCStat");
                blnResult = true;
            }

            return blnResult;
        }

        /// <summary>
        /// 错误统计发送
        /// </summary>
        /// <param name="objPara"></param>
        /// <returns></returns>
        public bool SendErrorStat(object objPara)
        {
            // Queue handler for error statistics. It needs exactly nine strings but reads only
            // indices 0, 2, 3 and 5 to 8.
            bool blnResult = true;
            try
            {
                if (objPara == null)
                {
                    blnResult = true;
                    return blnResult;
                }
                string[] paras = objPara as string[];
                if (paras == null || paras.Length != 9)
                {
                    Log.Information("SendErrorStat -> paras error!");
                    blnResult = true;
                    return blnResult;
                }

                string type = paras[0];
                string account_id = paras[2];
                string device_id = paras[3];
                string email = paras[5];
                string error_code = paras[6];
                string client_err_desc = paras[7];
                string server_err_desc = paras[8];
                string client_version = SeldeVia.Common.GetSoftVersion();

                JObject json = new JObject();

                json.Add("mail", email);
                json.Add("account_id", account_id);
                json.Add("type", type);
                json.Add("local_ip", SeldeVia.Common.GetIPAddress());
                json.Add("error_code", error_code);
                json.Add("client_err_desc", client_err_desc);
                json.Add("server_err_desc", server_err_desc);
                json.Add("device_type", AirHelper.Device_Type);
                json.Add("device_id", device_id);
                json.Add("channel", SeldeVia.Common.GetChannelID());
                json.Add("network", string.Empty);
                json.Add("os_version", SeldeVia.Common.GetMacOSVersion());
                json.Add("app_version", client_version);
                json.Add("event_time", DateTimeHelper.CurrentUnixSeconds);
                json.Add("unique_id", SeldeVia.Common.Unique_ID);
                string strJson = AirHelper.GetEncryptString(json.ToString(Newtonsoft.Json.Formatting.None));
                // The encrypted JSON goes into the URL format, so the payload travels as part of a
                // GET query.
                string strUrl = string.Format(AirSetting.UrlErrorCollection, strJson);
                string strResult = WebHelper.Shares.GetString(strUrl).ToString();
                // An empty response leaves the result at true, so it is not retried.
                if (!strResult.IsEmpty())
                {
                    strResult = AirHelper.GetDecryptString(strResult);
                    blnResult = JSonHelper.IsStatSuccess(strResult);
                }
                // int.Parse runs after the request has been sent. A non-numeric error_code throws
                // here, is logged, and the method returns true.
                GA.TrackEvent("ErrorStat", ((AirErrorCode)int.Parse(error_code)).ToString());
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "Airsocket.SendErrorStat");
                blnResult = true;
            }

            return blnResult;
        }

        /// <summary>
        /// 更新统计
        /// </summary>
        /// <param name="stepCode"></param>
        /// <param name="user"></param>
        /// <param name="strErrDesc"></param>
        public void SendUpdateStat(UpdateSoftStatEnum stepCode, AirUser user, string strErrDesc, string softVersion = "")
        {
            // An update statistic is a device-op statistic of type SoftUpdate with result false,
            // no device and not remote. An empty description falls back to the enum name, and
            // blnIsUpdate makes it bypass the queue.
            SendDeviceOpStat(AirDeviceOpStatEnum.SoftUpdate, false, (int)stepCode, user, null,
                strErrDesc.IsEmpty() ? stepCode.ToString() : strErrDesc, false, true, softVersion);
        }

        /// <summary>
        /// 发送设备操作统计
        /// </summary>
        /// <param name="deviceOpStat"></param>
        /// <param name="blnResult"></param>
        /// <param name="stepCode"></param>
        /// <param name="user"></param>
        /// <param name="dev"></param>
        /// <param name="strErrDesc"></param>
        public void SendDeviceOpStat(AirDeviceOpStatEnum deviceOpStat, bool blnResult, int stepCode, AirUser user,
            AirDevice dev, string strErrDesc, bool blnIsRemote, bool blnIsUpdate = false, string softVersion = "")
        {
            // The defaults ("0" account, "-1" root and vnc) are what get sent when the user or
            // device is null.
            string status = blnResult ? "1" : "0";
            string is_remote = blnIsRemote ? "1" : "0";
            string device_id = string.Empty;
            string phone_model = string.Empty;
            string phone_app_version = string.Empty;
            string sdk_api_level = string.Empty;
            string account_id = "0";
            string email = string.Empty;
            string is_root = "-1";
            string vnc_type = "-1";
            string manufacturer = "";
            if (dev != null)
            {
                device_id = dev.DeviceID;
                phone_model = dev.Model;
                phone_app_version = dev.AppVersion;
                sdk_api_level = dev.SDKApiLevel;
                is_root = ((int)(dev.RootState)).ToString();
                manufacturer = dev.Manufacturer;
            }
            if (user != null)
            {
                account_id = user.AccountId;
                email = user.Account;
            }
            // The 15-element order must match the indices SendDeviceOpStat(object) reads: the 13
            // required values first, then the optional software version and manufacturer.
            string[] paras = new[]
            {
                   ((int)deviceOpStat).ToString(), status, account_id, phone_model, device_id,
                    email, stepCode.ToString(),
                    strErrDesc, is_remote, sdk_api_level, phone_app_version, is_root, vnc_type, softVersion, manufacturer
            };

            // Update statistics run at once on a thread from ThreadManager instead of going
            // through the queue, so they get a single attempt with no one-second retries.
            if (blnIsUpdate)
            {
                ThreadManager.Shares.Start("AirSocket.SendDeviceOpStat", () =>
                {
                    SendDeviceOpStat(paras);
                });
                return;
            }


            // Every other device-op statistic goes through the worker queue, where a false result
            // leads to retries.
            AddTask(this.SendDeviceOpStat, paras);
        }

        /// <summary>
        /// 发送设备操作统计
        /// </summary>
        /// <param name="objPara"></param>
        /// <returns></returns>
        public bool SendDeviceOpStat(object objPara)
        {

            // Queue handler for device operation statistics. It accepts 13 to 15 strings and sends
            // encrypted JSON in the query of AirSetting.UrlPhoneOpStat with the user's session
            // token.
            bool blnResult = true;
            try
            {
                if (objPara == null)
                {
                    blnResult = true;
                    return blnResult;
                }
                string[] paras = objPara as string[];
                // At least 13 elements are required; elements 13 and 14 are optional and default
                // to empty.
                if (paras == null || paras.Length < 13)
                {
                    Log.Information("SendDeviceOpStat -> paras error!");
                    blnResult = true;
                    return blnResult;
                }
                string type = paras[0];
                string status = paras[1];
                string account_id = paras[2];
                string phone_model = paras[3];
                string phone_device_id = paras[4];
                string email = paras[5];
                string step_code = paras[6];
                string err_desc = paras[7];
                string is_remote = paras[8];
                string sdk_api_level = paras[9];
                string phone_app_version = paras[10];
                string is_root = paras[11];
                string vnc_type = paras[12];
                string pc_app_version = "";
                string manufacturer = "";
                if (paras.Length > 13)
                {
                    pc_app_version = paras[13];
                }

                if (paras.Length > 14)
                {
                    manufacturer = paras[14];
                }

                // An empty software version, whether missing or passed as empty, is replaced with
                // the running software version.
                if (pc_app_version.IsEmpty())
                {
                    pc_app_version = SeldeVia.Common.GetSoftVersion();
                }

                JObject json = new JObject();
                json.Add("mail", email);
                json.Add("account_id", account_id);
                json.Add("type", type);
                json.Add("status", status);
                json.Add("local_ip", SeldeVia.Common.GetIPAddress());
                json.Add("step_code", step_code);
                json.Add("err_desc", err_desc);
                json.Add("is_remote", is_remote);
                json.Add("pc_os_version", SeldeVia.Common.GetMacOSVersion());
                json.Add("pc_app_version", pc_app_version);
                json.Add("pc_mac", SeldeVia.Common.GetMacAddress());
                json.Add("device_type", AirHelper.Device_Type);
                json.Add("phone_model", phone_model);
                json.Add("phone_device_id", phone_device_id);
                json.Add("phone_os_version", sdk_api_level);
                json.Add("phone_app_version", phone_app_version);
                json.Add("addon_version", string.Empty);
                json.Add("event_time", DateTimeHelper.CurrentUnixSeconds);
                json.Add("is_root", is_root);
                json.Add("vnc_type", vnc_type);
                json.Add("manu", manufacturer);

                string strJson = AirHelper.GetEncryptString(json.ToString(Newtonsoft.Json.Formatting.None));
                // The token comes from AirSocket.Shares.User, while SendPushClickStat uses
                // AirSocket.Shares.SessionToken.
                string sessionToken = AirSocket.Shares.User.SessionToken;
                string strUrl = string.Format(AirSetting.UrlPhoneOpStat, strJson);
                string strResult = WebHelper.Shares.GetString(strUrl, sessionToken).ToString();

                if (!strResult.IsEmpty())
                {
                    strResult = AirHelper.GetDecryptString(strResult);
                    blnResult = JSonHelper.IsStatSuccess(strResult);
                }

                string Key = type;
                // Type codes 1, 2, 4, 5 and 8 get readable names; any other type keeps its numeric
                // string in the event name.
                switch (type)
                {
                    case "1":
                        Key = "AirMirror";
                        break;
                    case "2":
                        Key = "SMS";
                        break;
                    case "4":
                        Key = "Mail";
                        break;
                    case "5":
                        Key = "SoftUpdate";
                        break;
                    case "8":
                        Key = "AirIME";
                        break;
                }
                // A non-numeric step_code throws in int.Parse after the request was sent; the
                // catch then returns true.
                GA.TrackEvent($"DeviceOpStat-{Key}", ((AirErrorCode)int.Parse(step_code)).ToString());
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "Airsocket.SendDeviceOpStat");
                blnResult = true;
            }

            return blnResult;
        }



        /// <summary>
        /// 发送Air Cloud统计
        /// </summary>
        /// <param name="stepCode"></param>
        /// <param name="user"></param>
        /// <param name="dev"></param>
        /// <param name="strErrDesc"></param>
        /// <param name="blnIsRemote"></param>
        /// <param name="fromType"></param>
        public void SendAirCloudStat(AirCloudStatEnum stepCode, AirUser user, AirDevice dev, string strErrDesc, bool blnIsRemote, int fromType)
        {
            // Builds a 16-element array with type fixed at "10" and status at "1". Element 11
            // holds the current Unix time in milliseconds; the user's DeviceID goes in element 14
            // and fromType in element 15.
            string is_remote = blnIsRemote ? "1" : "0";
            string device_id = string.Empty;
            string phone_model = string.Empty;
            string phone_app_version = string.Empty;
            string sdk_api_level = string.Empty;
            string account_id = "0";
            string email = string.Empty;
            string is_root = "-1";
            string vnc_type = "-1";
            string pc_device_id = "";
            if (dev != null)
            {
                device_id = dev.DeviceID;
                phone_model = dev.Model;
                phone_app_version = dev.AppVersion;
                sdk_api_level = dev.SDKApiLevel;
                is_root = ((int)(dev.RootState)).ToString();
            }
            if (user != null)
            {
                account_id = user.AccountId;
                email = user.Account;
                pc_device_id = user.DeviceID;
            }

            string[] paras = new[]
            {
                "10", "1", account_id, phone_model, device_id, email, ((int)stepCode).ToString(),
                strErrDesc, is_remote, sdk_api_level, phone_app_version,
                DateTimeHelper.CurrentUnixMilliseconds.ToString(), is_root, vnc_type, pc_device_id, fromType.ToString()};

            // Queued like most statistics, so a false result from the handler leads to retries.
            AddTask(this.SendAirCloudStat, paras);
        }



        /// <summary>
        /// 发送Air Cloud统计
        /// </summary>
        /// <param name="objPara"></param>
        /// <returns></returns>
        public bool SendAirCloudStat(object objPara)
        {
            // Queue handler for cloud statistics. It posts encrypted JSON in the query of
            // AirSetting.UrlAirCloudStat.
            bool blnResult = true;
            try
            {
                if (objPara == null)
                {
                    blnResult = true;
                    return blnResult;
                }
                string[] paras = objPara as string[];
                if (paras == null || paras.Length < 15)
                {
                    Log.Warning("SendPCStat paras error!");
                    blnResult = true;
                    return blnResult;
                }
                string type = paras[0];
                string status = paras[1];
                string account_id = paras[2];
                string phone_model = paras[3];
                string phone_device_id = paras[4];
                string email = paras[5];
                string step_code = paras[6];
                string err_desc = paras[7];
                string is_remote = paras[8];
                string sdk_api_level = paras[9];
                string phone_app_version = paras[10];
                string event_time = paras[11];
                string is_root = paras[12];
                string vnc_type = paras[13];
                string strPcDeviceId = paras[14];
                string strFromType = paras[15];

                JsonObject test = new JsonObject();
                test.Add("mail", email);
                test.Add("account_id", account_id);
                test.Add("type", type);
                test.Add("status", status);
                test.Add("local_ip", SeldeVia.Common.GetIPAddress());
                test.Add("step_code", step_code);
                test.Add("desc", err_desc);
                test.Add("is_remote", is_remote);
                test.Add("pc_os_version", SeldeVia.Common.GetMacOSVersion());
                test.Add("pc_app_version", SeldeVia.Common.GetSoftVersion());
                test.Add("pc_mac", SeldeVia.Common.GetMacAddress());
                test.Add("device_type", AirHelper.Device_Type);
                test.Add("phone_model", phone_model);
                test.Add("phone_device_id", phone_device_id);
                test.Add("phone_os_version", sdk_api_level);
                test.Add("phone_app_version", phone_app_version);
                test.Add("addon_version", string.Empty);
                test.Add("event_time", DateTimeHelper.CurrentUnixSeconds);
                // unique_id is filled from element 11, which the builder sets to the current time
                // in milliseconds, while event_time uses the current time in seconds.
                test.Add("unique_id", event_time);
                test.Add("is_root", is_root);
                test.Add("vnc_type", vnc_type);
                test.Add("pc_device_id", strPcDeviceId);
                test.Add("from_type", strFromType);//统计来源

                string strJson = AirHelper.GetEncryptString(test.ToSaveString());
                string strUrl = string.Format(AirSetting.UrlAirCloudStat, strJson);
                // The second argument here is the number 30 instead of a session token as in the
                // other GET calls.
                string strResult = WebHelper.Shares.GetString(strUrl, 30).ToString();
                if (strResult.IsNotEmpty())
                {
                    strResult = AirHelper.GetDecryptString(strResult);
                    blnResult = JSonHelper.IsStatSuccess(strResult);
                }
            }
            catch (Exception ex)
            {
                Log.Warning(ex.ToString(), "Airsocket.SendErrorStat");
                blnResult = true;
            }

            return blnResult;
        }

        /// <summary>
        /// 发送airime统计
        /// </summary>
        /// <param name="strType"></param>
        /// <param name="blnResult"></param>
        /// <param name="user"></param>
        /// <param name="dev"></param>
        /// <param name="blnIsRemote"></param>
        /// <param name="strStartId"></param>
        /// <param name="strDuration"></param>
        public void SendAirIMEStat(string strType, bool blnResult, AirUser user, AirDevice dev,
            bool blnIsRemote, string strStartId, string strDuration)
        {
            // Same defaults for a null user or device as SendDeviceOpStat, but with no step code;
            // a start id and duration are passed instead.
            string status = blnResult ? "1" : "0";
            string is_remote = blnIsRemote ? "1" : "0";
            string device_id = string.Empty;
            string phone_model = string.Empty;
            string phone_app_version = string.Empty;
            string sdk_api_level = string.Empty;
            string account_id = "0";
            string email = string.Empty;
            string is_root = "-1";
            string vnc_type = "-1";
            if (dev != null)
            {
                device_id = dev.DeviceID;
                phone_model = dev.Model;
                phone_app_version = dev.AppVersion;
                sdk_api_level = dev.SDKApiLevel;
                is_root = ((int)(dev.RootState)).ToString();
            }
            if (user != null)
            {
                account_id = user.AccountId;
                email = user.Account;
            }




            // The 13 elements are in a different order from the device-op array (is_remote at
            // index 6), matching only what SendAirIMEStat(object) reads.
            string[] paras = new[]
            {
                strType, status, account_id, phone_model,
                device_id, email,is_remote,
                sdk_api_level, phone_app_version,is_root,
                vnc_type,strStartId,strDuration,
               };

            AddTask(SendAirIMEStat, paras);
        }

        /// <summary>
        /// 发送Air IME统计
        /// </summary>
        /// <param name="objPara"></param>
        /// <returns></returns>
        public bool SendAirIMEStat(object objPara)
        {
            bool blnResult = true;
            try
            {
                if (objPara == null)
                {
                    blnResult = true;
                    return blnResult;
                }
                string[] paras = objPara as string[];
                // Exactly 13 elements are required; anything else is logged and dropped by
                // returning true.
                if (paras == null || paras.Length != 13)
                {
                    Log.Information("SendAirIMEStat -> paras error!");
                    blnResult = true;
                    return blnResult;
                }
                string type = paras[0];
                string status = paras[1];
                string account_id = paras[2];
                string phone_model = paras[3];
                string phone_device_id = paras[4];
                string email = paras[5];
                string is_remote = paras[6];
                string sdk_api_level = paras[7];
                string phone_app_version = paras[8];
                string is_root = paras[9];
                string vnc_type = paras[10];
                string start_id = paras[11];
                string duration = paras[12];


                JObject json = new JObject();
                // pc_device_id comes from the socket at send time, not from the queued array.
                json.Add("pc_device_id", AirSocket.Shares.DeviceID);
                json.Add("mail", email);
                json.Add("account_id", account_id);
                json.Add("type", type);
                json.Add("status", status);
                json.Add("local_ip", SeldeVia.Common.GetIPAddress());
                json.Add("is_remote", is_remote);
                json.Add("pc_os_version", SeldeVia.Common.GetMacOSVersion());
                json.Add("pc_app_version", SeldeVia.Common.GetSoftVersion());
                json.Add("pc_mac", SeldeVia.Common.GetMacAddress());
                json.Add("device_type", AirHelper.Device_Type);
                json.Add("phone_model", phone_model);
                json.Add("phone_device_id", phone_device_id);
                json.Add("phone_os_version", sdk_api_level);
                json.Add("phone_app_version", phone_app_version);
                json.Add("event_time", DateTimeHelper.CurrentUnixSeconds);
                json.Add("is_root", is_root);
                json.Add("vnc_type", vnc_type);
                json.Add("start_id", start_id);
                json.Add("duration", duration);

                string strJson = AirHelper.GetEncryptString(json.ToString(Newtonsoft.Json.Formatting.None));

                string sessionToken = AirSocket.Shares.User.SessionToken;
                string strUrl = string.Format(AirSetting.UrlAirIMEStat, strJson);
                string strResult = WebHelper.Shares.GetString(strUrl, sessionToken).ToString();

                if (!strResult.IsEmpty())
                {
                    strResult = AirHelper.GetDecryptString(strResult);
                    blnResult = JSonHelper.IsStatSuccess(strResult);
                }

            }
            catch (Exception ex)
            {
                Log.Warning(ex, "Airsocket.SendAirIMEStat");
                blnResult = true;
            }

            return blnResult;
        }

        /// <summary>
        /// 发送日志统计
        /// </summary>
        /// <param name="strContent"></param>
        /// <param name="strAccountID"></param>
        /// <param name="strDeviceID"></param>
        /// <param name="model"></param>
        /// <param name="level"></param>
        /// <param name="strFunctionName"></param>
        /// <param name="lngEventTime"></param>
        public void SendPCLogStat(string strContent, string strAccountID,string strDeviceID, AirModelKey model,AirLogLevel level, string strFunctionName, long lngEventTime)
        {
            // The enums are stored as boxed int and the time as boxed long; the handler unboxes
            // these exact types.
            object[] paras = new object[7];
            paras[0] = strContent;
            paras[1] = strAccountID;
            paras[2] = strDeviceID;
            paras[3] = (int)model;
            paras[4] = (int)level;
            paras[5] = strFunctionName;
            paras[6] = lngEventTime;
            AddTask(SendPCLogStat, paras);
        }

        /// <summary>
        /// 发送PC端日志统计
        /// </summary>
        /// <param name="objPara"></param>
        /// <returns></returns>
        private bool SendPCLogStat(object objPara)
        {
            bool blnResult = true;
            try
            {
                if (objPara == null)
                {
                    blnResult = true;
                    return blnResult;
                }
                var paras = objPara as object[];
                if (paras == null || paras.Length != 7)
                {
                    Log.Information("SendPCLogStat -> paras error!");
                    blnResult = true;
                    return blnResult;
                }
                var strContent = paras[0].ToString();
                var strAccountID = paras[1].ToString();
                var strDeviceID = paras[2].ToString();
                // These unboxing casts need exactly int and long. An array built elsewhere with
                // other numeric types throws, and the catch returns true.
                int intModel = (int)paras[3];
                int intLevvel = (int)paras[4];
                var strFunctionName = paras[5].ToString();
                long lngEventTime = (long)paras[6];
                // A zero event time is replaced with the current Unix time in seconds, taken when
                // the task runs rather than when it was queued.
                if (lngEventTime == 0)
                {
                    lngEventTime = DateTimeHelper.CurrentUnixSeconds;
                }

                JsonObject objt = new JsonObject();
                objt.Add("account_id", strAccountID);
                objt.Add("device_id", strDeviceID);
                objt.Add("os", SeldeVia.Common.GetMacOSVersion());
                objt.Add("app_version", SeldeVia.Common.GetSoftVersion());
                objt.Add("content", strContent);
                objt.Add("model", intModel);
                // device_type is the number 3 here, while SendPushClickStat sends the string "3".
                objt.Add("device_type", 3);
                objt.Add("unique_id", SeldeVia.Common.GetMacAddress());
                objt.Add("event_time", lngEventTime);
                objt.Add("level", intLevvel);
                objt.Add("function_name", strFunctionName);

                JsonArray records = new JsonArray();
                records.Add(objt);

                // The single record is sent as a one-element encrypted JSON array.
                string strJson = AirHelper.GetEncryptString(records.ToSaveString());

                string strUrl = AirSetting.UrlLog;
                // A failed post leaves blnResult at true, so log statistics are not retried.
                ExecuteResult result = WebHelper.Shares.PostDataForTextHtml(strUrl, strJson, PUSH_STAT_SEND_COUNT);
                if (result.Code == ExecuteResult.SUCCESS)
                {
                    blnResult = JSonHelper.IsStatSuccess(AirHelper.GetDecryptString(result.ToString()));

                    if (blnResult)
                    {
                        // After a confirmed send, the Crashed.dat file under Folder.DocumentFolder
                        // is deleted.
                        System.IO.Path.Combine(Folder.DocumentFolder, "Crashed.dat").DeleteFile();
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "Airsocket.SendPCStat");
                blnResult = true;
            }

            return blnResult;
        }

    }
}
