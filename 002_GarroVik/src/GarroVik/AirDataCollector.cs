/*
 * Collects usage, push, log and device statistics and sends them to remote endpoints, mostly as
 * encrypted JSON in a query string or a POST body. A lazily created singleton owns a FIFO task
 * queue that one background worker thread drains. The public wrappers pack their arguments into
 * arrays and enqueue a handler. Each handler unpacks the array, builds the payload, makes the HTTP
 * call and returns false only to ask for a retry. Push-message stats take a second path: each
 * record becomes a row in ActionCollectDB, and once more than 20 rows exist a separate thread
 * uploads up to 100 of them and deletes the sent rows on success. Several public senders that take
 * a single object run on the caller's thread instead.
 */
using SeldeVia;
using DM2iOSClient;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Serilog;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Threading;


namespace GarroVik
{
	/// <summary>
	/// Singleton reached through Shares. The constructor is private, and the static constructor
	/// only resets the instance and creates its lock.
	/// </summary>
	public class AirDataCollector
	{
		/// <summary>
		/// Held for the whole body of DoPushStat, so two upload runs never read and delete the same
		/// stored rows at the same time.
		/// </summary>
		private readonly object pushStatLock;

		/// <summary>
		/// Worker that drains taskQueue. AddTask replaces it when it is not alive, and the worker
		/// sets it to null itself when it finds the queue empty. Both happen under the taskQueue
		/// lock.
		/// </summary>
		private Thread workThread;

		/// <summary>
		/// Pending work for the worker. The queue object also serves as the lock that guards both
		/// its contents and the workThread field.
		/// </summary>
		private Queue<AirDataCollectorTask> taskQueue;

		/// <summary>
		/// Created lazily in Shares under instanceLock. It stays null if construction threw.
		/// </summary>
		private static AirDataCollector instance;

		/// <summary>
		/// Local row store for push stats. InvokePushStatDbe fills it and DoPushStat drains it.
		/// </summary>
		private ActionCollectDB actionCollectDB;

		/// <summary>
		/// Guards the null check and creation of instance in Shares.
		/// </summary>
		private static readonly object instanceLock;

		/// <summary>
		/// Uploader thread started by StartPushStatThread. A new one is created only when this one
		/// is not alive.
		/// </summary>
		private Thread pushStatThread;

		/// <summary>
		/// Gets the shares.
		/// </summary>
		/// <value>The shares.</value>
		public static AirDataCollector Shares
		{
			get
			{
				// The null check sits inside the lock, so concurrent first callers share one
				// instance. If the constructor throws, the error is logged and null is returned.
				// Because instance is still null, the next access tries again.
				lock (AirDataCollector.instanceLock)
				{
					if (AirDataCollector.instance == null)
					{
						try
						{
							AirDataCollector.instance = new AirDataCollector();
						}
						catch (Exception ex)
						{
							Log.Warning(ex, "AirDataCollector Init Exception: ", new object[0]);
						}
					}
				}
				return AirDataCollector.instance;
			}
		}

		/// <summary>
		/// Prevents a default instance of the <see cref="GarroVik.AirDataCollector"/> class from being created.
		/// </summary>
		private AirDataCollector()
		{
			// Any exception from ActionCollectDB.GetInstance propagates out of this constructor
			// and is caught and logged in Shares.
			this.taskQueue = new Queue<AirDataCollectorTask>();
			this.actionCollectDB = ActionCollectDB.GetInstance();
			this.pushStatLock = new object();
		}

		/// <summary>
		/// Adds the task.
		/// </summary>
		/// <param name="handler">Handler.</param>
		/// <param name="objData">Object data.</param>
		public void AddTask(AirDataCollectorTaskHandler handler, object objData)
		{
			// Enqueuing and the liveness check share one lock with the worker's empty-queue check.
			// A new task is therefore either picked up by the running worker before it exits, or
			// it causes a new worker to start. The thread is named after the handler that started
			// it, although it then runs every queued task. A ThreadStateException from starting
			// the thread is ignored without logging; any other exception is logged.
			try
			{
				lock (this.taskQueue)
				{
					this.taskQueue.Enqueue(new AirDataCollectorTask(handler, objData));
					if (!this.workThread.IsALiveExt())
					{
						this.workThread = new Thread(new ThreadStart(this.WorkThread))
						{
							Name = "AidDataCollector_" + handler.Method.Name,
							IsBackground = true
						};
						this.workThread.Start();
					}
				}
			}
			catch (ThreadStateException)
			{
			}
			catch (Exception ex)
			{
				Log.Warning(ex, "AirDataCollector AddTask Exception: ", new object[0]);
			}
		}

		/// <summary>
		/// Works the thread.
		/// </summary>
		private void WorkThread()
		{
			try
			{
				// Runs tasks in FIFO order until the queue is empty. The handler contract is that
				// true means finished (sent, or input unusable) and false means try again later.
				while (true)
				{
					try
					{
						AirDataCollectorTask task;
						lock (this.taskQueue)
						{
							// The exit and the clearing of workThread happen in the same locked
							// block. AddTask therefore cannot enqueue a task after this check but
							// before the worker is marked as gone.
							if (this.taskQueue.Count == 0)
							{
								this.workThread = null;
								break;
							}
							task = this.taskQueue.Dequeue();
						}
						if (task != null)
						{
							// A retried task waits about one second before it runs again.
							// SpinUntil with a condition that is never true just waits out its
							// 1000 ms timeout on this worker, which also delays every task queued
							// behind it.
							if (task.RetryCount > 0)
							{
								SpinWait.SpinUntil(() => false, 1000);
							}
							// The handler runs outside the lock, so producers are not blocked
							// during network calls. A false result re-enqueues the task at the
							// back of the queue while RetryCount is below 10, and each failure
							// adds one. A task that keeps failing is dropped once its count
							// reaches 10. If the handler throws, the re-enqueue is skipped and the
							// task is dropped after logging.
							if (!task.Handler(task.Data) && task.RetryCount < 10)
							{
								task.RetryCount++;
								lock (this.taskQueue)
								{
									this.taskQueue.Enqueue(task);
								}
							}
						}
					}
					catch (Exception ex)
					{
						// A failure of one task is logged here, and the loop carries on with the
						// next queued task.
						Log.Warning(ex, "AirDataCollector WorkThread TaskItem Exception: ", new object[0]);
					}
				}
			}
			catch (Exception ex2)
			{
				Log.Warning(ex2, "AirDataCollector WorkThread Exception: ", new object[0]);
			}
		}

		/// <summary>
		/// Sends the push click stat.
		/// </summary>
		/// <param name="strPushID">String push I.</param>
		/// <param name="strAccountID">String account I.</param>
		/// <param name="strDeviceID">String device I.</param>
		public void SendPushClickStat(string strPushID, string strAccountID, string strDeviceID, string strType)
		{
			// Packs the four arguments into a string array in the order DoSendPushClickStat reads
			// them. The handler rejects any other length.
			this.AddTask(new AirDataCollectorTaskHandler(this.DoSendPushClickStat), new string[]
			{
			strPushID,
			strAccountID,
			strDeviceID,
			strType
			});
		}

		/// <summary>
		/// Sends the push click stat.
		/// </summary>
		/// <returns>The push click stat.</returns>
		/// <param name="objPara">Object para.</param>
		private bool DoSendPushClickStat(object objPara)
		{
			// Returns true for null or malformed input and for exceptions, so the worker does not
			// retry those. It returns false only when the server replies with Code 1 and
			// IsStatSuccess rejects the decrypted body. Any other Code leaves result at true,
			// which also means no retry.
			bool result = true;
			try
			{
				if (objPara == null)
				{
					result = true;
				}
				else
				{
					string[] array = objPara as string[];
					if (array == null || array.Length != 4)
					{
						Log.Information("SendPushClickStat paras error", new object[0]);
						result = true;
					}
					else
					{
						string pushId = array[0];
						string accountId = array[1];
						string deviceId = array[2];
						string type = array[3];
						// The record is serialized with ToSaveString, encrypted, and passed as the
						// first argument of the UrlPushCollect format string. The payload
						// therefore travels in the URL of a GET request, together with the
						// socket's session token.
						string encryptedData = AirHelper.GetEncryptString(new JsonObject
					{
						{
							"l",
							accountId
						},
						{
							"did",
							deviceId
						},
						{
							"os_version",
							Common.GetMacOSVersion()
						},
						{
							"soft_version",
							Common.GetSoftVersion()
						},
						{
							"type",
							type
						},
						{
							"_id",
							pushId
						},
						{
							"app_type",
							3.ToString()
						},
						{
							"mac",
							Common.GetMacAddress()
						},
						{
							"channel",
							Common.GetChannelID()
						}
					}.ToSaveString(), null);
						string url = string.Format(AirSetting.UrlPushCollect, encryptedData);
						ExecuteResult executeResult = WebHelper.Shares.GetString(url, AirSocket.Shares.SessionToken, 30, true);
						if (executeResult.Code == 1)
						{
							result = JSonHelper.IsStatSuccess(AirHelper.GetDecryptString(executeResult.ToString(), null));
						}
						// The GA.TrackEvent call runs after every request, whether or not the
						// server accepted it.
						GA.TrackEvent("PushStat: Main", "PushStat: Main", "", null);
					}
				}
			}
			catch (Exception ex)
			{
				Log.Warning(ex, "SendPushClickStat Exception: ", new object[0]);
				result = true;
			}
			return result;
		}

		/// <summary>
		/// Sends the advertisement.
		/// </summary>
		/// <param name="q">The stat data.</param>
		public void SendAdvertisement(object q)
		{
			// The argument is queued unchanged. DoSendAdvertisement reads it with an as-cast to
			// string, so any non-string value is posted as null data.
			AddTask(new AirDataCollectorTaskHandler(this.DoSendAdvertisement), q);
		}

		/// <summary>
		/// Sends the advertisement.
		/// </summary>
		/// <returns>The advertisement.</returns>
		/// <param name="objPara">Object para.</param>
		private bool DoSendAdvertisement(object objPara)
		{
			// There is no try block here, so exceptions reach the worker's per-task catch, which
			// logs them and drops the task without retry. Unlike the handlers that default to
			// true, a non-1 Code or an empty response returns false and so triggers a retry.
			string urlAdvertisementStat = AirSetting.UrlAdvertisementStat;
			string data = objPara as string;
			ExecuteResult executeResult = WebHelper.Shares.PostData(urlAdvertisementStat, data, 20, 1, null);
			bool result;
			if (executeResult.Code == 1)
			{
				string response = executeResult.ToString();
				if (response.IsNotEmpty())
				{
					result = JSonHelper.IsStatSuccess(response);
					return result;
				}
			}
			result = false;
			return result;
		}

		/// <summary>
		/// Sends the control log.
		/// </summary>
		/// <param name="q">The log query.</param>
		public void SendControlLog(string q)
		{
			// Wrapped in a one-element array because DoSendControlLog reads index 0.
			AddTask(new AirDataCollectorTaskHandler(this.DoSendControlLog), new string[]
			{
			q
			});
		}

		/// <summary>
		/// Sends the control log.
		/// </summary>
		/// <returns>The control log.</returns>
		/// <param name="objPara">Object para.</param>
		private bool DoSendControlLog(object objPara)
		{
			// A non-array argument makes the as-cast yield null and the indexer throw, and the
			// worker logs that and drops the task. The query text goes in unencoded as the first
			// format argument of UrlCtrolLog.
			string q = (objPara as string[])[0];
			string url = string.Format(AirSetting.UrlCtrolLog, q);
			ExecuteResult executeResult = WebHelper.Shares.GetString(url);
			bool result;
			// Only Code 1 with a non-empty body that IsStatSuccess accepts counts as sent.
			// Anything else returns false, and the worker retries.
			if (executeResult.Code == 1)
			{
				string response = executeResult.ToString();
				if (response.IsNotEmpty())
				{
					result = JSonHelper.IsStatSuccess(response);
					return result;
				}
			}
			result = false;
			return result;
		}

		/// <summary>
		/// Sends the streaming log.
		/// </summary>
		/// <param name="q">The log query.</param>
		public void SendStreamingLog(string q)
		{
			// Same single-element packing as SendControlLog; DoSendStreamingLog reads the value
			// back from index 0.
			AddTask(new AirDataCollectorTaskHandler(this.DoSendStreamingLog), new string[]
			{
			q
			});
		}

		/// <summary>
		/// Sends the streaming log.
		/// </summary>
		/// <returns>The streaming log.</returns>
		/// <param name="objPara">Object para.</param>
		private bool DoSendStreamingLog(object objPara)
		{
			// Works like DoSendControlLog but targets UrlStreamingLog, and the same
			// drop-on-exception and retry-on-false rules apply.
			string q = (objPara as string[])[0];
			string url = string.Format(AirSetting.UrlStreamingLog, q);
			ExecuteResult executeResult = WebHelper.Shares.GetString(url);
			bool result;
			if (executeResult.Code == 1)
			{
				string response = executeResult.ToString();
				if (response.IsNotEmpty())
				{
					result = JSonHelper.IsStatSuccess(response);
					return result;
				}
			}
			result = false;
			return result;
		}

		/// <summary>
		/// Sends the airmirror stat.
		/// </summary>
		/// <param name="accoutId">The accout identifier.</param>
		/// <param name="deviceId">The device identifier.</param>
		/// <param name="deviceType">The device type.</param>
		/// <param name="startTime">The start time.</param>
		/// <param name="endTime">The end time.</param>
		/// <param name="connectTime">The connect time.</param>
		/// <param name="useTime">The use time.</param>
		/// <param name="disconnectReason">The disconnect reason.</param>
		/// <param name="totalSize">The total size.</param>
		/// <param name="totalFrame">The total frame.</param>
		/// <param name="highestRate">The highest rate.</param>
		/// <param name="forwardType">The forward type.</param>
		public void SendAirMirrorStat(string accoutId, string deviceId, string deviceType, long startTime, long endTime, long connectTime, long useTime, string disconnectReason, long totalSize, long totalFrame, long highestRate, int forwardType)
		{
			// Each number is converted with ToString so that all twelve values travel in one
			// string array. DoSendMirror-side handling in DoSendAirMirrorStat requires exactly
			// twelve entries and treats any other count as unusable.
			AddTask(new AirDataCollectorTaskHandler(this.DoSendAirMirrorStat), new string[]
			{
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
			forwardType.ToString()
			});
		}

		/// <summary>
		/// Sends the airmirror stat.
		/// </summary>
		/// <returns>The airmirror stat.</returns>
		/// <param name="objPara">Object para.</param>
		private bool DoSendAirMirrorStat(object objPara)
		{
			// Null input, wrong-length input and exceptions return true, as does a non-1 Code.
			// Only a reply that IsStatSuccess rejects leads to a retry.
			bool result = true;
			try
			{
				if (objPara == null)
				{
					result = true;
				}
				else
				{
					string[] array = objPara as string[];
					if (array == null || array.Length != 12)
					{
						Log.Information("SendAirMirrorStat paras error", new object[0]);
						result = true;
					}
					else
					{
						string text = array[0];
						string text2 = array[1];
						string text3 = array[2];
						string text4 = array[3];
						string text5 = array[4];
						string text6 = array[5];
						string text7 = array[6];
						string text8 = array[7];
						string text9 = array[8];
						string text10 = array[9];
						string text11 = array[10];
						string text12 = array[11];
						// Keys take array entries by position: l from entry 0, os_version from 1,
						// did from 2, connect_time, start_time, end_time and use_time from 3 to 6,
						// disconnect_reason from 7, total_size, total_frame and highest_rate from
						// 8 to 10, and forward_type from 11. Reordering the wrapper's array
						// changes these fields.
						JsonObject jsonObject = new JsonObject
					{
						{
							"l",
							text
						},
						{
							"did",
							text3
						},
						{
							"xid",
							Common.Unique_ID
						},
						{
							"os_version",
							text2
						},
						{
							"rs_key",
							""
						},
						{
							"connect_time",
							text4
						},
						{
							"start_time",
							text5
						},
						{
							"end_time",
							text6
						},
						{
							"use_time",
							text7
						},
						{
							"disconnect_reason",
							text8
						},
						{
							"total_size",
							text9
						},
						{
							"total_frame",
							text10
						},
						{
							"highest_rate",
							text11
						},
						{
							"lang",
							AirConfig.Shares.CurrentUILanguage
						},
						{
							"forward_type",
							text12
						}
					};
						// The single record is wrapped as {"data":[record]} and posted unencrypted
						// through PostDataForTextHtml to UrlForwardClient.
						JsonArray jsonArray = new JsonArray();
						jsonArray.Add(jsonObject);
						JsonArray c = jsonArray;
						JsonObject jsonObject2 = new JsonObject();
						jsonObject2.Add("data", c);
						string saveString = jsonObject2.ToSaveString();
						ExecuteResult executeResult = WebHelper.Shares.PostDataForTextHtml(AirSetting.UrlForwardClient, saveString, 20);
						if (executeResult.Code == 1)
						{
							string response = executeResult.ToString();
							if (response.IsNotEmpty())
							{
								result = JSonHelper.IsStatSuccess(response);
							}
						}
					}
				}
			}
			catch (Exception ex)
			{
				Log.Warning(ex, "SendPushClickStat Exception: ", new object[0]);
				result = true;
			}
			return result;
		}

		/// <summary>
		/// Sends the push stat.
		/// </summary>
		/// <returns>The push stat.</returns>
		/// <param name="lstStatItems">List stat items.</param>
		public bool SendPushStat(List<JsonObject> lstStatItems)
		{
			try
			{
				// Runs on the caller's thread; DoPushStat calls it directly. The items are joined
				// into one JSON array, encrypted and upper-cased, then posted, and the reply is
				// decrypted before IsStatSuccess judges it. An empty list still posts an empty
				// array. Every failure path, including a non-1 Code or an empty reply, returns
				// false, which DoPushStat treats as keeping the rows.
				JsonArray jsonArray = new JsonArray();
				foreach (JsonObject v in lstStatItems)
				{
					jsonArray.Add(v);
				}
				string encryptString = jsonArray.ToSaveString();
				encryptString = AirHelper.GetEncryptString(encryptString, null).ToUpper();
				ExecuteResult executeResult = WebHelper.Shares.PostDataForTextHtml(AirSetting.UrlPushStat, encryptString, 20);
				if (executeResult.Code == 1)
				{
					string response = executeResult.ToString();
					if (response.IsNotEmpty())
					{
						response = AirHelper.GetDecryptString(response, null);
						return JSonHelper.IsStatSuccess(response);
					}
				}
				return false;
			}
			catch (Exception ex)
			{
				Log.Warning(ex, "SendPushStat Exception: ", new object[0]);
			}
			return false;
		}

		/// <summary>
		/// Adds the receive message push stat.
		/// </summary>
		/// <returns>The receive message push stat.</returns>
		/// <param name="dictPush">Dictionary push.</param>
		/// <param name="dictMsg">Dictionary message.</param>
		/// <param name="pushState">Push state.</param>
		/// <param name="strErrorInfo">String error information.</param>
		/// <param name="intPackageLength">Int package length.</param>
		public JsonObject AddReceiveMsgPushStat(JsonObject dictPush, JsonObject dictMsg, AirPushState pushState, string strErrorInfo, int intPackageLength)
		{
			JsonObject jsonObject = new JsonObject();
			try
			{
				// Returns null when dictPush has no message_id. Otherwise it returns the object
				// built here. That object is empty when the config gates reject this pushState,
				// and partly filled if an exception stops construction partway.
				if (!dictPush.ContainsKey("message_id"))
				{
					return null;
				}
				else
				{
					// A record is built when the catch-all flag is on, when the success flag is on
					// and the state is DecryptSuccess or RecvSuceess, or when the failure flag is
					// on and the state is DecryptFail. For example, with only
					// EnableSendFailPushStat set and state DecryptSuccess, no record is built and
					// an empty object is returned.
					if (AirConfig.Shares.EnableSendPushStat || (AirConfig.Shares.EnableSendSuccesPushStat && (pushState == AirPushState.DecryptSuccess || pushState == AirPushState.RecvSuceess)) || (AirConfig.Shares.EnableSendFailPushStat && pushState == AirPushState.DecryptFail))
					{
						int result2;
						// A missing or non-numeric msg_type leaves result2 at 0, because TryParse
						// fails on the empty fallback string.
						int.TryParse(dictMsg.ContainsKey("msg_type") ? dictMsg["msg_type"].ToString() : "", out result2);
						jsonObject.Add("user_key", AirSocket.Shares.GetPushKey());
						jsonObject.Add("did", AirSocket.Shares.DeviceID);
						jsonObject.Add("l", AirSocket.Shares.User.AccountId);
						jsonObject.Add("result", (int)pushState);
						jsonObject.Add("type", 0);
						jsonObject.Add("soft_version", Common.GetSoftVersion());
						jsonObject.Add("package_length", intPackageLength);
						jsonObject.Add("status_bit", 0);
						jsonObject.Add("error_info", strErrorInfo);
						jsonObject.Add("timestamp", DateTimeHelper.CurrentUnixSeconds);
						jsonObject.Add("xid", "");
						// Each dictMsg lookup in this record falls back to an empty string when
						// its key is absent, so a missing field never throws.
						jsonObject.Add("to_did", dictMsg.ContainsKey("to_device_id") ? dictMsg["to_device_id"].ToString() : "");
						jsonObject.Add("route", "input_route");
						jsonObject.Add("client_id", AirSocket.Shares.DeviceID);
						jsonObject.Add("message_os_type", "input_os_type");
						// message_app_version is cast to JsonNumber, so a non-numeric value
						// throws. The catch below logs it, and the remaining fields and the
						// database write are skipped.
						jsonObject.Add("message_app_version", (dictPush.ContainsKey("message_app_version") ? ((JsonNumber)dictPush["message_app_version"]).Value : 0L));
						jsonObject.Add("msg_id", dictMsg.ContainsKey("id") ? dictMsg["id"].ToString() : "");
						jsonObject.Add("table_rand_data", dictMsg.ContainsKey("table_rand_data") ? dictMsg["table_rand_data"].ToString() : "");
						jsonObject.Add("msg_type", result2);
						jsonObject.Add("msg_net_id", dictMsg.ContainsKey("msg_net_id") ? dictMsg["msg_net_id"].ToString() : "");
						// The record is stored for a later batch upload rather than sent now;
						// InvokePushStatDbe decides when to upload.
						this.InvokePushStatDbe(jsonObject.ToSaveString());
					}
				}
			}
			catch (Exception ex)
			{
				Log.Warning(ex, "AddReceiveMsgPushStat Exception: ", new object[0]);
			}
			JsonObject result = jsonObject;
			return result;
		}

		/// <summary>
		/// Adds the send message push stat.
		/// </summary>
		/// <returns>The send message push stat.</returns>
		/// <param name="dictMsg">Dictionary message.</param>
		/// <param name="dictBody">Dictionary body.</param>
		/// <param name="pushState">Push state.</param>
		/// <param name="strErrorInfo">String error information.</param>
		/// <param name="intErrorCode">Int error code.</param>
		/// <param name="strToDeviceID">String to device I.</param>
		public JObject AddSendMsgPushStat(JObject dictMsg, JObject dictBody, AirPushState pushState, string strErrorInfo, int intErrorCode, string strToDeviceID)
		{
			JObject jObject = new JObject();
			try
			{
				// The gates here are the catch-all flag, or the success flag with SendSuccess, or
				// the failure flag with SendFailed, or the pre-send flag with PreSend. When no
				// gate passes, the returned JObject is empty and nothing is stored.
				if (AirConfig.Shares.EnableSendPushStat || (AirConfig.Shares.EnableSendSuccesPushStat && pushState == AirPushState.SendSuccess) || (AirConfig.Shares.EnableSendFailPushStat && pushState == AirPushState.SendFailed) || (AirConfig.Shares.EnablePreSendSuccesPushStat && pushState == AirPushState.PreSend))
				{
					// Key lookups start from an empty-string token. TryGetValue sets the output to
					// null when a key is missing, so a missing "msg_type" gives 0.
					JToken msgTypeToken = string.Empty;
					dictMsg.TryGetValue("msg_type", out msgTypeToken);
					int result;
					int.TryParse(msgTypeToken?.ToString(), out result);
                    jObject.Add("user_key", AirSocket.Shares.GetPushKey());
                    jObject.Add("did", AirSocket.Shares.DeviceID);
                    jObject.Add("l", AirSocket.Shares.User.AccountId);
                    jObject.Add("result", (int)pushState);
                    jObject.Add("type", 0);
                    jObject.Add("soft_version", Common.GetSoftVersion());
                    // package_length is the character count of dictMsg's default ToString output.
                    // Json.NET renders that output indented, so whitespace and line breaks are
                    // counted too.
                    jObject.Add("package_length", dictMsg.ToString().Length);
                    jObject.Add("status_bit", intErrorCode);
                    jObject.Add("error_info", strErrorInfo);
                    jObject.Add("timestamp", DateTimeHelper.CurrentUnixSeconds);
                    jObject.Add("xid", "");
                    // Compared with the receive record, route is output_route, to_did carries this
                    // client's own DeviceID, and client_id carries strToDeviceID.
                    jObject.Add("to_did", AirSocket.Shares.DeviceID);
                    jObject.Add("route", "output_route");
                    jObject.Add("client_id", strToDeviceID);
                    jObject.Add("message_os_type", "input_os_type");
                    jObject.Add("message_app_version", 0);
					JToken msgIdToken = (JToken)string.Empty;
					// msg_id is looked up in dictBody, while table_rand_data and msg_net_id below
					// come from dictMsg.
					dictBody.TryGetValue("msg_id", out msgIdToken);
					jObject.Add("msg_id", msgIdToken);
					JToken tableRandDataToken = (JToken)string.Empty;
					dictMsg.TryGetValue("table_rand_data", out tableRandDataToken);
					jObject.Add("table_rand_data", tableRandDataToken);
					jObject.Add("msg_type", result);
					JToken msgNetIdToken = (JToken)string.Empty;
					dictMsg.TryGetValue("msg_net_id", out msgNetIdToken);
					jObject.Add("msg_net_id", msgNetIdToken);
					// The stored row is the JObject's default ToString text, so unlike the receive
					// path it is indented JSON.
					this.InvokePushStatDbe(jObject.ToString());
				}
			}
			catch (Exception ex)
			{
				Log.Warning(ex, "AddSendMsgPushStat Exception: ", new object[0]);
			}
			return jObject;
		}

		/// <summary>
		/// Invokes the push stat DBE.
		/// </summary>
		/// <param name="strStat">The stat row.</param>
		private void InvokePushStatDbe(string strStat)
		{
			// Each call stores one row. When the store then holds more than 20 rows, it requests
			// an upload that is not forced. For example, the 21st row brings the count to 21 and
			// starts the uploader if it is not already running. While that upload runs, later rows
			// only accumulate.
			try
			{
				this.actionCollectDB.AddRow(strStat);
				if (this.actionCollectDB.GetCount() > 20)
				{
					this.StartPushStatThread(false);
				}
			}
			catch (Exception ex)
			{
				Log.Warning(ex, "InvokePushStatDbe Exception: ", new object[0]);
			}
		}

		/// <summary>
		/// Starts the push thread.
		/// </summary>
		/// <param name="blnMustSend">If set to <c>true</c> bln must send.</param>
		public void StartPushStatThread(bool blnMustSend)
		{
			try
			{
				// A new thread is created only when the previous one is not alive, so calls made
				// during an upload do nothing. With blnMustSend set to true, DoPushStat uploads
				// even when 20 or fewer rows are stored.
				if (!this.pushStatThread.IsALiveExt())
				{
					this.pushStatThread = new Thread(new ParameterizedThreadStart(this.DoPushStat))
					{
						Name = "AirDataCollector_DoPushStat",
						IsBackground = true
					};
					this.pushStatThread.Start(blnMustSend);
				}
			}
			catch (Exception ex)
			{
				Log.Warning(ex, "AirDataCollector_DoPushStat", new object[0]);
			}
		}

		private void DoPushStat(object objMustSend)
		{
			// Receives the boxed bool from StartPushStatThread. bool.Parse of its ToString text
			// yields the same value, and null counts as false.
			bool mustSend = objMustSend != null && bool.Parse(objMustSend.ToString());
			lock(pushStatLock)
			{
				try
				{
					// The count is checked again inside the lock, because an earlier run may
					// already have uploaded the rows while this thread waited.
					if (mustSend || this.actionCollectDB.GetCount() > 20)
					{
						List<JsonObject> list = new List<JsonObject>();
						DataRow[] allRow = this.actionCollectDB.GetAllRow();
						List<DataRow> list2 = new List<DataRow>();
						foreach (DataRow dataRow in allRow)
						{
							// At most 100 rows go into one batch. A row whose value_text does not
							// parse to a JsonObject is skipped, neither sent nor deleted, and does
							// not count toward the 100. For example, with 130 parseable rows, the
							// first 100 in GetAllRow order are sent and the other 30 wait for a
							// later trigger.
							if (list.Count == 100)
							{
								break;
							}
							JsonObject jsonObject = JsonParser.ParseString(dataRow["value_text"].ToString());
							if (jsonObject != null)
							{
								list.Add(jsonObject);
								list2.Add(dataRow);
							}
						}
						// Rows are deleted only after the server accepts the batch, so a failed
						// upload keeps them for the next attempt.
						if (this.SendPushStat(list))
						{
							this.actionCollectDB.DeleteRow(list2.ToArray());
						}
					}
				}
				catch (ThreadAbortException)
				{
				}
				catch (Exception ex)
				{
					Log.Warning(ex, "PushThd WorkThread Exception: ", new object[0]);
				}
			}
		}

		/// <summary>
		/// Sends the startup stat.
		/// </summary>
		/// <returns><c>true</c>, if startup stat was sent, <c>false</c> otherwise.</returns>
		/// <param name="objInfo">Object info.</param>
		public bool SendPCStartUpStat(object objInfo)
		{
			// Runs on the caller's thread and expects an object[] of three items whose first two
			// are boxed longs. A wrong shape returns true without sending. A cast failure, such as
			// a boxed int in slot 0, is logged, and the send still happens with the values read
			// before it. When slot 0 fails, that means 0, 0 and an empty type.
			long StartUpTime = 0L;
			long UseagePeriod = 0L;
			string Type = string.Empty;
			try
			{
				object[] array = objInfo as object[];
				if (array == null || array.Length != 3)
				{
					Log.Information("SendPCStartUpStat, paras error", new object[0]);
					return true;
				}
				else
				{
					StartUpTime = (long)array[0];
					UseagePeriod = (long)array[1];
					Type = array[2].ToString();
				}
			}
			catch (Exception ex)
			{
				Log.Warning(ex, "SendPCStartUpStat Exception: ", new object[0]);
			}
			return this.SendPCStartUpStat(StartUpTime, UseagePeriod, Type);
		}

		/// <summary>
		/// Sends the startup stat.
		/// </summary>
		/// <returns><c>true</c>, if startup stat was sent, <c>false</c> otherwise.</returns>
		/// <param name="lngStartUpTime">Long start up time.</param>
		/// <param name="lngUsingDuration">Long using duration.</param>
		/// <param name="strType">String type.</param>
		public bool SendPCStartUpStat(long lngStartUpTime, long lngUsingDuration, string strType)
		{
			bool result;
			try
			{
				// lngStartUpTime is converted by DateTimeHelper.FromMilliseconds and then
				// formatted as yyyy-MM-dd HH:mm:ss for the URL.
				DateTime value = DateTimeHelper.FromMilliseconds(lngStartUpTime);
				string action;
				// action only labels the tracking call: start gives Launch, exit gives UnLaunch,
				// and any other type gives AutoExit. The raw strType is what goes into the URL.
				if (strType.Compare("start"))
				{
					action = "Launch";
				}
				else
				{
					if (strType.Compare("exit"))
					{
						action = "UnLaunch";
					}
					else
					{
						action = "AutoExit";
					}
				}
				string user_id = AirSocket.Shares.User.AccountId;
				string unique_ID = AirSocket.Shares.Unique_ID;
				// The sixteen values fill the UrlStartUpStat placeholders by position, so
				// reordering this array changes which query field each value lands in. Only the
				// user id and the channel are URL-encoded.
				string url = string.Format(AirSetting.UrlStartUpStat, new object[]
				{
				unique_ID,
				WebHelper.Shares.UrlEncode(user_id),
				AirSocket.Shares.DeviceID,
				string.Empty,
				Common.GetIPAddress(),
				"mac",
				Common.GetMacOSVersion(),
				Common.GetSoftVersion(),
				string.Empty,
				string.Empty,
				strType,
				AirHelper.Device_Type,
				WebHelper.Shares.UrlEncode(Common.GetChannelID()),
				value.ToString("yyyy-MM-dd HH:mm:ss"),
				lngUsingDuration.ToString(""),
				Common.GetMacAddress()
				});
				string response = WebHelper.Shares.GetString(url).ToString();
				GA.TrackEvent("SendPCStartUpStat", action, "", null);
				result = JSonHelper.IsStatSuccess(response);
			}
			catch (Exception ex)
			{
				Log.Warning(ex, "SendPCStartUpStat Exception: ", new object[0]);
				// Unlike the queue handlers, this overload returns false on an exception.
				result = false;
			}
			return result;
		}

		/// <summary>
		/// Sends the airmirror screenshot.
		/// </summary>
		/// <returns><c>true</c>, if airmirror screenshot was sent, <c>false</c> otherwise.</returns>
		/// <param name="json">JSON.</param>
		public bool SendAirMirrorScreenshot(object json)
		{
			// Casts the argument to string and posts it on the caller's thread. There is no try
			// block, so a non-string argument throws InvalidCastException to the caller.
			return JSonHelper.IsStatSuccess(WebHelper.Shares.PostStringForJson(AirSetting.UrlAirMirrorScreenshot, (string)json, null));
		}

		/// <summary>
		/// Sends the airmirror camera.
		/// </summary>
		/// <returns><c>true</c>, if airmirror camera was sent, <c>false</c> otherwise.</returns>
		/// <param name="json">JSON.</param>
		public bool SendAirMirrorCamera(object json)
		{
			// Same pattern as the screenshot sender, posting to UrlAirMirrorCamera.
			return JSonHelper.IsStatSuccess(WebHelper.Shares.PostStringForJson(AirSetting.UrlAirMirrorCamera, (string)json, null));
		}

		/// <summary>
		/// Sends the login stat.
		/// </summary>
		/// <returns><c>true</c>, if login stat was sent, <c>false</c> otherwise.</returns>
		/// <param name="json">JSON.</param>
		public bool SendLoginStat(object json)
		{
			// Same pattern, posting to UrlLoginStat.
			return JSonHelper.IsStatSuccess(WebHelper.Shares.PostStringForJson(AirSetting.UrlLoginStat, (string)json, null));
		}

		/// <summary>
		/// Sends the use log.
		/// </summary>
		/// <returns><c>true</c>, if use log was sent, <c>false</c> otherwise.</returns>
		/// <param name="json">JSON.</param>
		public bool SendUseLog(object json)
		{
			// This overload is also the queue handler that the other SendUseLog overload enqueues.
			// An exception here reaches the worker's catch, and that task is dropped.
			return JSonHelper.IsStatSuccess(WebHelper.Shares.PostStringForJson(AirSetting.UrlUseLog, (string)json, null));
		}

		/// <summary>
		/// Sends the use log.
		/// </summary>
		/// <param name="device">Device.</param>
		/// <param name="status">Status.</param>
		/// <param name="errorCode">Error code.</param>
		public void SendUseLog(AirDeviceBase device, int status, int errorCode = 0, int sendType = 0)
		{
			try
			{
				// Builds the use-log JSON on the caller's thread and queues only its compact text,
				// so the worker just posts it. A null device gives empty ids and zeros for the
				// device-derived fields.
				AirSocket shares = AirSocket.Shares;
				string text = ((device != null) ? device.RS_Key : "");
				string accountId = shares.User.AccountId;
				string unique_ID = shares.Unique_ID;
				string text2 = ((device != null) ? device.DeviceID : "");
				int num = shares.User.IsVip ? 1 : 0;
				// Everything after the first '@' is cut off the rs key and the device id, and
				// rs_key is then limited to 32 characters. For example, "ab12@x" becomes "ab12".
				if (text.Contains("@"))
				{
					text = text.Split(new string[]
					{
					"@"
					}, StringSplitOptions.None)[0];
				}
				if (text2.Contains("@"))
				{
					text2 = text2.Split(new string[]
					{
					"@"
					}, StringSplitOptions.None)[0];
				}
				// local_lan is 3 for a LAN device, 2 when its NetOption uses Wi-Fi, 1 otherwise
				// and 0 with no device. operator and app_subtype are the device's CastType and
				// DeviceType as ints, or 0 without a device.
				JObject value = new JObject
				{
				{
					"rs_key",
					(text.Length > 32) ? text.Substring(0, 32) : text
				},
				{
					"l",
					accountId
				},
				{
					"xid",
					unique_ID
				},
				{
					"did",
					text2
				},
				{
					"status_bit",
					status
				},
				{
					"error_code",
					errorCode
				},
				{
					"from",
					""
				},
				{
					"target_id",
					shares.LocalClient?.TargetID ?? ""
				},
				{
					"app_type",
					AirHelper.Device_Type.ToInt32()
				},
				{
					"local_lan",
					(device != null) ? (device.IsLAN() ? 3 : (device.NetOption.UseWiFi ? 2 : 1)) : 0
				},
				{
					"operator",
					(device != null) ? ((int)device.CastType) : 0
				},
				{
					"is_paid",
					num
				},
				{
					"mac",
					Common.GetMacAddress()
				},
				{
					"account",
					(device != null) ? device.AccountId : ""
				},
				{
					"app_subtype",
					(device != null) ? ((int)device.DeviceType) : 0
				}
				};
				// Formatting.None gives single-line JSON. Passing Shares.SendUseLog binds the
				// delegate to the SendUseLog(object) overload.
				Shares.AddTask(new AirDataCollectorTaskHandler(Shares.SendUseLog), value.ToString(Formatting.None, new JsonConverter[0]));
			}
			catch (Exception ex)
			{
				Log.Warning(ex, "SendUseLog Exception: ", new object[0]);
			}
		}

		/// <summary>
		/// Sends the PCLogin stat.
		/// </summary>
		/// <returns><c>true</c>, if login stat was sent, <c>false</c> otherwise.</returns>
		/// <param name="objPara">Object para.</param>
		public bool SendPCLoginStat(object objPara)
		{
			// Runs on the caller's thread and needs exactly nine strings. Null input, wrong-length
			// input and exceptions return true, so a caller that treats false as a retry will not
			// resend them.
			bool result = true;
			try
			{
				if (objPara == null)
				{
					result = true;
				}
				else
				{
					string[] array = objPara as string[];
					if (array == null || array.Length != 9)
					{
						if (array == null)
						{
							Log.Information("SendPCLoginStat paras == null", new object[0]);
						}
						else
						{
							if (array.Length != 9)
							{
								Log.Information("SendPCLoginStat paras.Length != 9", new object[0]);
							}
						}
						result = true;
					}
					else
					{
						string text = array[0];
						string text2 = array[1];
						string text3 = array[2];
						string netDeviceId = array[3];
						string text4 = array[4];
						string versionName = array[5];
						string clientIP = array[6];
						string deviceModel = array[7];
						string text5 = array[8];
						// The placeholder order differs from the array order. Entries 2 and 3 come
						// first, entries 0, 1 and 4 land after the two empty strings, and entries
						// 5 to 8 come last. Only the version name is URL-encoded.
						string url = string.Format(AirSetting.UrlPCStat, new object[]
						{
						text3,
						netDeviceId,
						Common.GetIPAddress(),
						"mac",
						Common.GetMacOSVersion(),
						Common.GetSoftVersion(),
						string.Empty,
						string.Empty,
						text,
						text2,
						text4,
						AirHelper.Device_Type,
						Common.Unique_ID,
						WebHelper.Shares.UrlEncode(versionName),
						clientIP,
						deviceModel,
						text5
						});
						result = JSonHelper.IsStatSuccess(WebHelper.Shares.GetString(url).ToString());
						int action;
						// A non-numeric second entry leaves action at 0 in the tracking call.
						int.TryParse(text2, out action);
						GA.TrackEvent("SendPCLoginStat", "Login", "", action.ToString());
					}
				}
			}
			catch (Exception ex)
			{
				Log.Warning(ex, "SendLinkDeviceStat Exception: ", new object[0]);
				result = true;
			}
			return result;
		}

		/// <summary>
		/// Sends the link device stat.
		/// </summary>
		/// <returns><c>true</c>, if link device stat was sent, <c>false</c> otherwise.</returns>
		/// <param name="objPara">Object para.</param>
		public bool SendLinkDeviceStat(object objPara)
		{
			// Expects thirteen strings, and entry 0 is never read. As in the other handlers, bad
			// input and exceptions return true.
			bool result = true;
			try
			{
				if (objPara == null)
				{
					result = true;
				}
				else
				{
					string[] array = objPara as string[];
					if (array == null || array.Length != 13)
					{
						Log.Information("SendLinkDeviceStat paras error", new object[0]);
						result = true;
					}
					else
					{
						string text = array[1];
						string netDeviceId = array[2];
						string text2 = array[3];
						string text3 = array[4];
						string text4 = array[5];
						string clientToken = array[6];
						string versionName = array[7];
						string text5 = array[8];
						string text6 = array[9];
						string text7 = array[10];
						string text8 = array[11];
						// is_proxy is "1" when entry 12 is empty and "0" otherwise.
						string text9 = array[12].IsEmpty() ? "1" : "0";
						JObject jobject = new JObject
					{
						{
							"l",
							text4
						},
						{
							"did",
							clientToken
						},
						{
							"client_ip",
							Common.GetIPAddress()
						},
						{
							"client_mac",
							"mac"
						},
						{
							"os_version",
							Common.GetMacOSVersion()
						},
						{
							"soft_version",
							Common.GetSoftVersion()
						},
						{
							"from",
							string.Empty
						},
						{
							"status_bit",
							string.Empty
						},
						{
							"version_name",
							versionName
						},
						{
							"result",
							text
						},
						{
							"error_code",
							netDeviceId
						},
						{
							"local_lan",
							text2
						},
						{
							"type",
							text3
						},
						{
							"app_type",
							AirHelper.Device_Type
						},
						{
							"mac",
							Common.GetMacAddress()
						},
						{
							"client_model",
							text6
						},
						{
							"isP2pConnect",
							text7
						},
						{
							"operator",
							text8
						},
						{
							"is_proxy",
							text9
						}
					};
						// proxy_failed_code, taken from entry 8, is added only when the result
						// from entry 1 does not Compare equal to "0".
						if (!text.Compare("0"))
						{
						    jobject.Add("proxy_failed_code", text5);
						}
						// The compact JSON is encrypted and posted as the request body. A non-1
						// Code leaves result at true, so no retry follows.
						string text10 = AirHelper.GetEncryptString(jobject.ToString(Formatting.None, new JsonConverter[0]), null);
						string url = string.Format(AirSetting.UrlLinkDeviceStat, new object[0]);
						ExecuteResult executeResult = WebHelper.Shares.PostDataForTextHtml(url, text10, 20);
						if (executeResult.Code == 1)
						{
							result = JSonHelper.IsStatSuccess(AirHelper.GetDecryptString(executeResult.ToString(), null));
						}
					}
				}
			}
			catch (Exception ex)
			{
				Log.Warning(ex, "SendPushClickStat Exception: ", new object[0]);
				result = true;
			}
			return result;
		}

		/// <summary>
		/// Sends the error stat.
		/// </summary>
		/// <returns><c>true</c>, if error stat was sent, <c>false</c> otherwise.</returns>
		/// <param name="objPara">Object para.</param>
		public bool SendErrorStat(object objPara)
		{
			// Nine strings. Entries 1 and 4 are read into discards and are not sent.
			bool result = true;
			try
			{
				if (objPara == null)
				{
					result = true;
				}
				else
				{
					string[] array = objPara as string[];
					if (array == null || array.Length != 9)
					{
						Log.Information("SendErrorStat paras error", new object[0]);
						result = true;
					}
					else
					{
						string text = array[0];
						_ = array[1];
						string text2 = array[2];
						string netDeviceId = array[3];
						_ = array[4];
						string text3 = array[5];
						string text4 = array[6];
						string text5 = array[7];
						string text6 = array[8];
						string softVersion = Common.GetSoftVersion();
						JObject jobject = new JObject
					{
						{
							"result",
							text3
						},
						{
							"l",
							text2
						},
						{
							"type",
							text
						},
						{
							"client_ip",
							Common.GetIPAddress()
						},
						{
							"error_code",
							text4
						},
						{
							"error_info",
							text5
						},
						{
							"local_lan",
							text6
						},
						{
							"app_type",
							AirHelper.Device_Type
						},
						{
							"did",
							netDeviceId
						},
						{
							"channel",
							Common.GetChannelID()
						},
						{
							"status_bit",
							string.Empty
						},
						{
							"os_version",
							Common.GetMacOSVersion()
						},
						{
							"soft_version",
							softVersion
						},
						{
							"timestamp",
							DateTimeHelper.CurrentUnixSeconds
						},
						{
							"XID",
							Common.Unique_ID
						}
					};
						// The encrypted JSON becomes the first argument of UrlErrorCollection and
						// is sent with GET. An empty reply leaves result at true.
						string encryptString = AirHelper.GetEncryptString(jobject.ToString(Formatting.None, new JsonConverter[0]), null);
						string url = string.Format(AirSetting.UrlErrorCollection, encryptString);
						string response = WebHelper.Shares.GetString(url).ToString();
						if (!response.IsEmpty())
						{
							response = AirHelper.GetDecryptString(response, null);
							result = JSonHelper.IsStatSuccess(response);
						}
						// The error code must be numeric. int.Parse throws on anything else, and
						// the catch logs it and returns true after the request has already gone
						// out. A number that matches no AirErrorCode member shows as the number
						// itself.
						GA.TrackEvent("SendErrorStat", ((AirErrorCode)int.Parse(text4)).ToString(), "", null);
					}
				}
			}
			catch (Exception ex)
			{
				Log.Warning(ex, "SendErrorStat Exception: ", new object[0]);
				result = true;
			}
			return result;
		}

		/// <summary>
		/// Sends the update stat.
		/// </summary>
		/// <param name="stepCode">Step code.</param>
		/// <param name="user">User.</param>
		/// <param name="strErrDesc">String err desc.</param>
		public void SendUpdateStat(UpdateSoftStatEnum stepCode, AirUser user, string strErrDesc, string softVersion = "")
		{
			// Reports an update step as a device-op stat of type SoftUpdate. It sends result "1"
			// (blnResult false), no device, and the step's enum name as the description when
			// strErrDesc is empty. blnIsUpdate is true, so the stat runs on its own thread instead
			// of the queue.
			SendDeviceOpStat(AirDeviceOpStatEnum.SoftUpdate, false, (int)stepCode, user, null, (strErrDesc.IsEmpty()) ? stepCode.ToString() : strErrDesc, false, true, softVersion);
		}

		/// <summary>
		/// Sends the device op stat.
		/// </summary>
		/// <param name="deviceOpStat">Device op stat enum.</param>
		/// <param name="blnResult">If set to <c>true</c> bln result.</param>
		/// <param name="stepCode">Step code.</param>
		/// <param name="user">User.</param>
		/// <param name="dev">Dev.</param>
		/// <param name="strErrDesc">String error desc.</param>
		/// <param name="blnIsRemote">If set to <c>true</c> bln is remote.</param>
		public void SendDeviceOpStat(AirDeviceOpStatEnum deviceOpStat, bool blnResult, int stepCode, AirUser user, AirDevice dev, string strErrDesc, bool blnIsRemote, bool blnIsUpdate = false, string softVersion = "")
		{
			// Flags become strings where "0" means true: blnResult true gives result "0", and
			// blnIsRemote true gives "0" for local_lan. Without a user, accountId defaults to "1".
			string result = blnResult ? "0" : "1";
			string str = blnIsRemote ? "0" : "1";
			string deviceId = string.Empty;
			string model = string.Empty;
			string appVersion = string.Empty;
			string sDKApiLevel = string.Empty;
			string accountId = "1";
			string account = string.Empty;
			string rooted = "unkown";
			string product = "";
			if (dev != null)
			{
				deviceId = dev.DeviceID;
				model = dev.Model;
				appVersion = dev.AppVersion;
				sDKApiLevel = dev.SDKApiLevel;
				rooted = ((int)dev.RootState).ToString();
				product = dev.Manufacturer;
			}
			if (user != null)
			{
				accountId = user.AccountId;
				account = user.Account;
			}
			// Fifteen entries. The handler needs at least thirteen and reads entries 13 and 14,
			// the soft version and the manufacturer, only when they are present. Entry 12 is the
			// fixed "unkown" text, which the handler sends as channel.
			string[] paras = new string[]
			{
				((int)deviceOpStat).ToString(),
				result,
				accountId,
				model,
				deviceId,
				account,
				stepCode.ToString(),
				strErrDesc,
				str,
				sDKApiLevel,
				appVersion,
				rooted,
				"unkown",
				softVersion,
				product
			};
			if (blnIsUpdate)
			{
				// Update stats start at once on a ThreadManager thread and are sent a single time.
				// The handler's return value is ignored there, so no retry follows. Other stats go
				// through the queue and may be retried.
				ThreadManager.Shares.Start("SendDeviceOpStat", new ThreadStart(() => this.SendDeviceOpStat((object)paras)), null, ThreadPriority.Normal);
			}
			else
			{
				AddTask(new AirDataCollectorTaskHandler(this.SendDeviceOpStat), paras);
			}
		}

		/// <summary>
		/// Sends the device op stat.
		/// </summary>
		/// <returns><c>true</c>, if device op stat was sent, <c>false</c> otherwise.</returns>
		/// <param name="objPara">Object para.</param>
		public bool SendDeviceOpStat(object objPara)
		{
			// Accepts arrays of thirteen or more strings, and entries past index 14 are ignored.
			// Null or shorter input and exceptions return true.
			bool result = true;
			try
			{
				if (objPara == null)
				{
					result = true;
				}
				else
				{
					string[] array = objPara as string[];
					if (array == null || array.Length < 13)
					{
						Log.Information("SendDeviceOpStat paras error", new object[0]);
						result = true;
					}
					else
					{
						string type = array[0];
						string resultCode = array[1];
						string accountId = array[2];
						string model = array[3];
						string deviceId = array[4];
						string account = array[5];
						string errorCode = array[6];
						string errorInfo = array[7];
						string localLan = array[8];
						string sdkLevel = array[9];
						string appVersion = array[10];
						string rooted = array[11];
						string channel = array[12];
						string softVersion = string.Empty;
						string product = string.Empty;
						if (array.Length > 13)
						{
							softVersion = array[13];
						}
						if (array.Length > 14)
						{
							product = array[14];
						}
						// An empty soft version, including the case where the array has only
						// thirteen entries, falls back to Common.GetSoftVersion.
						if (softVersion.IsEmpty())
						{
							softVersion = Common.GetSoftVersion();
						}
						JObject jobject = new JObject
					{
						{
							"account",
							account
						},
						{
							"l",
							accountId
						},
						{
							"type",
							type
						},
						{
							"result",
							resultCode
						},
						{
							"client_ip",
							Common.GetIPAddress()
						},
						{
							"error_code",
							errorCode
						},
						{
							"error_info",
							errorInfo
						},
						{
							"local_lan",
							localLan
						},
						{
							"os_version",
							Common.GetMacOSVersion()
						},
						{
							"soft_version",
							softVersion
						},
						{
							"local_mac",
							Common.GetMacAddress()
						},
						{
							"app_type",
							AirHelper.Device_Type
						},
						{
							"model_name",
							model
						},
						{
							"did",
							deviceId
						},
						{
							"sdk_level",
							sdkLevel
						},
						{
							"app_version",
							appVersion
						},
						{
							"client_id",
							string.Empty
						},
						{
							"timestamp",
							DateTimeHelper.CurrentUnixSeconds
						},
						{
							"rooted",
							rooted
						},
						{
							"channel",
							channel
						},
						{
							"product",
							product
						}
					};
						// The encrypted JSON goes into the first placeholder of UrlPhoneOpStat and
						// is sent with the user's session token. An empty reply keeps result at
						// true.
						string encryptString = AirHelper.GetEncryptString(jobject.ToString(Formatting.None, new JsonConverter[0]), null);
						string sessionToken = AirSocket.Shares.User.SessionToken;
						string url = string.Format(AirSetting.UrlPhoneOpStat, encryptString);
						string response = WebHelper.Shares.GetString(url, sessionToken).ToString();
						if (!response.IsEmpty())
						{
							response = AirHelper.GetDecryptString(response, null);
							result = JSonHelper.IsStatSuccess(response);
						}
						string value;
						// The tracking label comes from the type entry: "0" gives Success, "1"
						// Failed, "-1" Cancel_Success and "-2" Cancel_Failed, and anything else is
						// used verbatim. int.Parse on the error code throws for non-numeric text,
						// which is logged and returns true.
						if (!(type == "0"))
						{
							if (type == "1")
							{
								value = "Failed";
							}
							else if (type == "-1")
							{
								value = "Cancel_Success";
							}
							else if (type == "-2")
							{
								value = "Cancel_Failed";
							}
							else
							{
								value = type;
							}
						}
						else
						{
							value = "Success";
						}
						GA.TrackEvent(string.Format("Alvenor_device_op_{0}", value), ((AirErrorCode)int.Parse(errorCode)).ToString(), "", null);
					}
				}
			}
			catch (Exception ex)
			{
				Log.Warning(ex, "SendDeviceOpStat Exception: ", new object[0]);
				result = true;
			}
			return result;
		}

		/// <summary>
		/// Sends the cloud stat enum.
		/// </summary>
		/// <param name="stepCode">Step code.</param>
		/// <param name="user">User.</param>
		/// <param name="dev">Dev.</param>
		/// <param name="strErrDesc">String err desc.</param>
		/// <param name="blnIsRemote">If set to <c>true</c> bln is remote.</param>
		public void SendAirCloudStat(AirCloudStatEnum stepCode, AirUser user, AirDevice dev, string strErrDesc, bool blnIsRemote, int fromType)
		{
			// Builds sixteen strings with type fixed at "2" and result at "0". Entry 11 is the
			// current Unix time in milliseconds and entry 14 is the user's DeviceID; the handler
			// sends these as xid and XID. Entry 13 ("unkown") is sent as channel and entry 15,
			// fromType, as route.
			string str = blnIsRemote ? "0" : "1";
			string deviceId = string.Empty;
			string model = string.Empty;
			string appVersion = string.Empty;
			string sDKApiLevel = string.Empty;
			string accountId = "1";
			string account = string.Empty;
			string rooted = "unkown";
			string deviceId2 = "";
			if (dev != null)
			{
				deviceId = dev.DeviceID;
				model = dev.Model;
				appVersion = dev.AppVersion;
				sDKApiLevel = dev.SDKApiLevel;
				rooted = ((int)dev.RootState).ToString();
			}
			if (user != null)
			{
				accountId = user.AccountId;
				account = user.Account;
				deviceId2 = user.DeviceID;
			}
			string[] objPara = new string[]
			{
				"2",
				"0",
				accountId,
				model,
				deviceId,
				account,
				((int)stepCode).ToString(),
				strErrDesc,
				str,
				sDKApiLevel,
				appVersion,
				DateTimeHelper.CurrentUnixMilliseconds.ToString(),
				rooted,
				"unkown",
				deviceId2,
				fromType.ToString()
			};
			AddTask(new AirDataCollectorTaskHandler(this.SendAirCloudStat), objPara);
		}

		/// <summary>
		/// Sends the AirCloud stat.
		/// </summary>
		/// <returns><c>true</c>, if AirCloud stat was sent, <c>false</c> otherwise.</returns>
		/// <param name="objPara">Object para.</param>
		public bool SendAirCloudStat(object objPara)
		{
			// Needs at least sixteen entries, and any beyond that are ignored. Bad input and
			// exceptions return true.
			bool result = true;
			try
			{
				if (objPara == null)
				{
					result = true;
				}
				else
				{
					string[] array = objPara as string[];
					if (array == null || array.Length < 16)
					{
						Log.Warning("SendAirCloudStat paras error", new object[0]);
						result = true;
					}
					else
					{
						string text = array[0];
						string text2 = array[1];
						string text3 = array[2];
						string text4 = array[3];
						string text5 = array[4];
						string text6 = array[5];
						string text7 = array[6];
						string text8 = array[7];
						string text9 = array[8];
						string text10 = array[9];
						string text11 = array[10];
						string text12 = array[11];
						string text13 = array[12];
						string text14 = array[13];
						string text15 = array[14];
						string text16 = array[15];
						// Serialized with ToSaveString, encrypted, and placed in the first
						// placeholder of UrlAirCloudStat.
						string encryptString = AirHelper.GetEncryptString(new JsonObject
					{
						{
							"account",
							text6
						},
						{
							"l",
							text3
						},
						{
							"type",
							text
						},
						{
							"result",
							text2
						},
						{
							"client_ip",
							Common.GetIPAddress()
						},
						{
							"error_code",
							text7
						},
						{
							"error_info",
							text8
						},
						{
							"local_lan",
							text9
						},
						{
							"os_version",
							Common.GetMacOSVersion()
						},
						{
							"soft_version",
							Common.GetSoftVersion()
						},
						{
							"local_mac",
							Common.GetMacAddress()
						},
						{
							"app_type",
							AirHelper.Device_Type
						},
						{
							"model_name",
							text4
						},
						{
							"did",
							text5
						},
						{
							"sdk_level",
							text10
						},
						{
							"app_version",
							text11
						},
						{
							"client_id",
							string.Empty
						},
						{
							"timestamp",
							DateTimeHelper.CurrentUnixSeconds
						},
						{
							"xid",
							text12
						},
						{
							"rooted",
							text13
						},
						{
							"channel",
							text14
						},
						{
							"XID",
							text15
						},
						{
							"route",
							text16
						}
					}.ToSaveString(), null);
						string url = string.Format(AirSetting.UrlAirCloudStat, encryptString);
						// Only a non-empty reply is decrypted and checked; otherwise result stays
						// true.
						string response = WebHelper.Shares.GetString(url, 30, "").ToString();
						if (response.IsNotEmpty())
						{
							response = AirHelper.GetDecryptString(response, null);
							result = JSonHelper.IsStatSuccess(response);
						}
					}
				}
			}
			catch (Exception ex)
			{
				Log.Warning(ex.ToString(), new object[]
				{
				"SendErrorStat Exception: "
				});
				result = true;
			}
			return result;
		}

		/// <summary>
		/// Sends the AirIME stat.
		/// </summary>
		/// <param name="strType">String type.</param>
		/// <param name="blnResult">If set to <c>true</c> bln result.</param>
		/// <param name="user">User.</param>
		/// <param name="dev">Dev.</param>
		/// <param name="blnIsRemote">If set to <c>true</c> bln is remote.</param>
		/// <param name="strStartId">String start id.</param>
		/// <param name="strDuration">String duration.</param>
		public void SendAirIMEStat(string strType, bool blnResult, AirUser user, AirDevice dev, bool blnIsRemote, string strStartId, string strDuration)
		{
			// Thirteen strings in the order the handler reads them. Unlike the device-op array,
			// there is no step code or description, and the start id and duration come last.
			string result = blnResult ? "0" : "1";
			string str = blnIsRemote ? "0" : "1";
			string deviceId = string.Empty;
			string model = string.Empty;
			string appVersion = string.Empty;
			string sDKApiLevel = string.Empty;
			string accountId = "1";
			string account = string.Empty;
			string rooted = "unkown";
			if (dev != null)
			{
				deviceId = dev.DeviceID;
				model = dev.Model;
				appVersion = dev.AppVersion;
				sDKApiLevel = dev.SDKApiLevel;
				rooted = ((int)dev.RootState).ToString();
			}
			if (user != null)
			{
				accountId = user.AccountId;
				account = user.Account;
			}
			string[] objPara = new string[]
			{
				strType,
				result,
				accountId,
				model,
				deviceId,
				account,
				str,
				sDKApiLevel,
				appVersion,
				rooted,
				"unkown",
				strStartId,
				strDuration
			};
			AddTask(new AirDataCollectorTaskHandler(this.SendAirIMEStat), objPara);
		}

		/// <summary>
		/// Sends the AirIME stat.
		/// </summary>
		/// <returns><c>true</c>, if AirIME stat was sent, <c>false</c> otherwise.</returns>
		/// <param name="objPara">Object para.</param>
		public bool SendAirIMEStat(object objPara)
		{
			// Requires exactly thirteen entries. XID is filled from the socket's DeviceID at send
			// time, not from the queued data.
			bool result = true;
			try
			{
				if (objPara == null)
				{
					result = true;
				}
				else
				{
					string[] array = objPara as string[];
					if (array == null || array.Length != 13)
					{
						Log.Information("SendAirIMEStat paras error", new object[0]);
						result = true;
					}
					else
					{
						string type = array[0];
						string resultCode = array[1];
						string accountId = array[2];
						string model = array[3];
						string deviceId = array[4];
						string account = array[5];
						string localLan = array[6];
						string sdkLevel = array[7];
						string appVersion = array[8];
						string rooted = array[9];
						string channel = array[10];
						string startId = array[11];
						string duration = array[12];
						string encryptString = AirHelper.GetEncryptString(new JObject
					{
						{
							"XID",
							AirSocket.Shares.DeviceID
						},
						{
							"account",
							account
						},
						{
							"l",
							accountId
						},
						{
							"type",
							type
						},
						{
							"result",
							resultCode
						},
						{
							"client_ip",
							Common.GetIPAddress()
						},
						{
							"local_lan",
							localLan
						},
						{
							"os_version",
							Common.GetMacOSVersion()
						},
						{
							"soft_version",
							Common.GetSoftVersion()
						},
						{
							"local_mac",
							Common.GetMacAddress()
						},
						{
							"app_type",
							AirHelper.Device_Type
						},
						{
							"model_name",
							model
						},
						{
							"did",
							deviceId
						},
						{
							"sdk_level",
							sdkLevel
						},
						{
							"app_version",
							appVersion
						},
						{
							"timestamp",
							DateTimeHelper.CurrentUnixSeconds
						},
						{
							"rooted",
							rooted
						},
						{
							"channel",
							channel
						},
						{
							"start_id",
							startId
						},
						{
							"duration",
							duration
						}
					}.ToString(Formatting.None, new JsonConverter[0]), null);
						// The encrypted JSON goes into the placeholder of UrlAirIMEStat and is
						// sent with the session token that is current when the worker runs.
						string sessionToken = AirSocket.Shares.User.SessionToken;
						string url = string.Format(AirSetting.UrlAirIMEStat, encryptString);
						string response = WebHelper.Shares.GetString(url, sessionToken).ToString();
						if (!response.IsEmpty())
						{
							response = AirHelper.GetDecryptString(response, null);
							result = JSonHelper.IsStatSuccess(response);
						}
					}
				}
			}
			catch (Exception ex)
			{
				Log.Warning(ex, "SendAirIMEStat Exception: ", new object[0]);
				result = true;
			}
			return result;
		}

		/// <summary>
		/// Sends the PCLog stat.
		/// </summary>
		/// <param name="strContent">String content.</param>
		/// <param name="strAccountID">String account I.</param>
		/// <param name="strDeviceID">String device I.</param>
		/// <param name="model">Model.</param>
		/// <param name="level">Level.</param>
		/// <param name="strFunctionName">String function name.</param>
		/// <param name="lngEventTime">Long event time.</param>
		public void SendPCLogStat(string strContent, string strAccountID, string strDeviceID, AirModelKey model, AirLogLevel level, string strFunctionName, long lngEventTime)
		{
			// Packs into an object[] so the enum values and the long keep their runtime types. The
			// handler casts entries 3 and 4 to int and entry 6 to long, so the event time must
			// arrive as a boxed long.
			object[] objPara = new object[]
			{
			strContent,
			strAccountID,
			strDeviceID,
			model,
			level,
			strFunctionName,
			lngEventTime
			};
			this.AddTask(new AirDataCollectorTaskHandler(this.DoSendPCLogStat), objPara);
		}

		/// <summary>
		/// Sends the PCLog stat.
		/// </summary>
		/// <returns><c>true</c>, if PCLog stat was sent, <c>false</c> otherwise.</returns>
		/// <param name="objPara">Object para.</param>
		private bool DoSendPCLogStat(object objPara)
		{
			// Exactly seven entries are required. Bad input, cast failures and other exceptions
			// return true.
			bool result = true;
			try
			{
				if (objPara == null)
				{
					result = true;
				}
				else
				{
					object[] array = objPara as object[];
					if (array == null || array.Length != 7)
					{
						Log.Information("SendPCLogStat paras error", new object[0]);
						result = true;
					}
					else
					{
						string text = array[0].ToString();
						string text2 = array[1].ToString();
						string text3 = array[2].ToString();
						int modelKey = (int)array[3];
						int num = (int)array[4];
						string text4 = array[5].ToString();
						long num2 = (long)array[6];
						// An event time of 0 is replaced with the current Unix time in seconds.
						if (num2 == 0L)
						{
							num2 = DateTimeHelper.CurrentUnixSeconds;
						}
						// A single record inside a JSON array, with app_type fixed at 3 and the
						// model key under status_bit. The array is encrypted and posted as the
						// body to UrlLog.
						JsonArray jsonArray = new JsonArray();
						jsonArray.Add(new JsonObject
					{
						{
							"l",
							text2
						},
						{
							"did",
							text3
						},
						{
							"os_version",
							Common.GetMacOSVersion()
						},
						{
							"soft_version",
							Common.GetSoftVersion()
						},
						{
							"content",
							text
						},
						{
							"status_bit",
							modelKey
						},
						{
							"app_type",
							3
						},
						{
							"mac",
							Common.GetMacAddress()
						},
						{
							"timestamp",
							num2
						},
						{
							"level",
							num
						},
						{
							"func_name",
							text4
						}
					});
						string encryptString = AirHelper.GetEncryptString(jsonArray.ToSaveString(), null);
						string urlLog = AirSetting.UrlLog;
						ExecuteResult executeResult = WebHelper.Shares.PostDataForTextHtml(urlLog, encryptString, 20);
						if (executeResult.Code == 1)
						{
							result = JSonHelper.IsStatSuccess(AirHelper.GetDecryptString(executeResult.ToString(), null));
							// Only after the server confirms the upload is the local log file in
							// Folder.DocumentFolder deleted.
							if (result)
							{
								Path.Combine(Folder.DocumentFolder, "garrovik-pc-log").DeleteFile();
							}
						}
					}
				}
			}
			catch (Exception ex)
			{
				Log.Warning(ex, "SendPushClickStat Exception: ", new object[0]);
				result = true;
			}
			return result;
		}

		/// <summary>
		/// Runs once before the type is first used, creating the lock that Shares needs before any
		/// instance exists.
		/// </summary>
		static AirDataCollector()
		{
            instance = null;
            instanceLock = new object();
        }
	}
}
