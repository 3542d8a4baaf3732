/*
 * Keeps the main login token fresh, starts login on a named background thread, and sends push
 * messages to paired phones over HTTP. Text sends, wakeups and office-file notices go through
 * SendAppMessage, which builds a send_app_msg request and hands it to DoPushToPhone. DoPushToPhone
 * fills the data field (encrypted with the device's public key, with a shared key, or plain),
 * builds the URL with BuildPushUrl, posts it and retries. CheckResult and NeedRetry read the
 * server's JSON reply: 65536 makes the loop resend, possibly with a new public key, and 65538
 * raises a knockout callback. SendPushToDevice is a separate GET-based path addressed only by a
 * device id string.
 */
namespace GarroVik
{
    using System;
    using System.Text;
    using SeldeVia;
    using System.Threading;
    using Foundation;
    using Newtonsoft.Json.Linq;
    using WebSocket4Net;
    using Newtonsoft.Json;

    public partial class AirSocket : NSObject
    {
        /// <summary>
        /// Returns true without a request when the last refresh attempt was at most 30 seconds ago,
        /// unless refreshToke is set; for example LastRefreshTime 100 and now 125 gives 25 &lt;=
        /// 30, so true. Setting refreshToke skips only this check; the 20-second check inside the
        /// lock still applies.
        /// </summary>
        public bool RefreshJToken(bool refreshToke = false)
        {
            bool bRet = false;
            TokenInfo info = AirConfig.Shares.MainToken;

            //if now - last refresh token > 30, re-check
            if (!refreshToke && DateTimeHelper.CurrentUnixSeconds - info.LastRefreshTime <= 30)
            {
                return true;
            }

            // The lock lets only one refresh run at a time. A caller that waited here returns true
            // without a request if LastTokenTime is within 20 seconds of now.
            lock (refreshJTokenLock)
            {
                //if update in 20s
                if (DateTimeHelper.CurrentUnixSeconds - AirConfig.Shares.MainToken.LastTokenTime <= 20)
                {
                    return true;
                }
                // The attempt time is stamped before the request, so a failed request also holds
                // back further unforced refreshes for 30 seconds through the check at the top.
                info.LastRefreshTime = DateTimeHelper.CurrentUnixSeconds;
                
                // Format arguments 0, 1 and 2 are the refresh token, this machine's device ID and
                // the device type.
                string url = string.Format(AirSetting.UrlOfRefreshToken, info.RefreshToken, DeviceID, AirHelper.Device_Type);
                var ret = WebHelper.Shares.GetStringWithoutTry(url);
                if (ret.NoError)
                {
                    string sResult = ret.ToString();
                    if (!string.IsNullOrEmpty(sResult))
                    {
                        var objResult = JsonParser.ParseString(sResult);
                        if (objResult.ContainsKey("code"))
                        {
                            int code = objResult.GetInt("code");
                            // Only code 1 with a result object yields true. Codes 40003 and 40004
                            // raise the RefreshTokenFail knockout, and any other code just returns
                            // false.
                            switch (code)
                            {
                                case 1:
                                    {
                                        objResult = objResult.GetObject("result");
                                        if (objResult != null)
                                        {
                                            // The new token values are parsed into info and then
                                            // persisted with SaveSetting(false).
                                            info.Parse(objResult);
                                            AirConfig.Shares.SaveSetting(false);
                                            bRet = true;
                                        }
                                        break;
                                    }
                                case 40003:
                                case 40004:
                                    {
                                        OnCallbackForKnockout(KnockoutTypeEnum.RefreshTokenFail);
                                        break;
                                    }
                            }
                        }
                    }
                }
            }

            return bRet;
        }

        /// <summary>
        /// The account and password fields are overwritten before the thread check, so they change
        /// even when a login already running makes this call return at once.
        /// </summary>
        public void Login(string acct, string pwd, bool useToken, bool useThread = true)
        {
            this.txtAccount = acct;
            this.txtPassword = pwd;

            if (useThread)
            {
                if (ThreadManager.Shares.IsAlive(AirThreadName.LoginThread))
                {
                    return;
                }

                // DoLogin runs on the named LoginThread, which is what IsLogin and StopLogin look
                // up.
                ThreadManager.Shares.Add(
                    AirThreadName.LoginThread,
                    delegate
                    {
                        this.DoLogin(acct, pwd, useToken);
                    },
                    null);
            }
            else
            {
                this.DoLogin(acct, pwd, useToken);
            }
        }

        /// <summary>
        /// True while the login thread is running, not once a login has succeeded.
        /// </summary>
        public bool IsLogin
        {
            get
            {
                return ThreadManager.Shares.IsAlive(AirThreadName.LoginThread);
            }
        }

        void StopLogin()
        {
            ThreadManager.Shares.Abort(AirThreadName.LoginThread, "");
        }

        /// <summary>
        /// The task is reported as Completed before the push is attempted. If the push returns
        /// false or throws, it is reported again as Failed, so a listener can see Completed
        /// followed by Failed for the same task.
        /// </summary>
        public void SendText(TaskInfo task)
        {
            bool bRet = false;
            try
            {
                task.Status = TaskStatusEnum.Completed;
                OnTextCallBack(task);

                var notice = new JObject {
                                         { "pid",           task.Pid                            },
                                         { "type",          "transfer_text"                     },
                                         { "transfer_text", task.Body                           },
                                         { "account_id",    user?.AccountId   ?? ""      },
                                         { "mobile_model",  AirHelper.Device_Type               },
                                         { "transfer_from", (int)task.TransferFrom              },
                                         { "mobile_alias",  user?.NickName    ?? ""      }
                                     };

                JObject objMakeData = new JObject { { "do_notification", "1" } };
                string sMakeData    = objMakeData.ToString();

                // The target device id and text body are registered with the config before the
                // push is sent.
                AirConfig.Shares.AddFileNotifyFilter(task.Device.DeviceID, task.Body);

                // iOS targets go through APNs with do_notification in tmp_data; other devices use
                // PushTypeEnum.None, so no push id is added to the URL. Both use an expire of 24 *
                // 3600 = 86400.
                if (task.Device.DeviceType == AirDeviceType.iOS)
                {
                    bRet = PushToPhoneWithType(task.Device, notice, "transfer_text", 24 * 3600, PushTypeEnum.Apns, sMakeData);
                }
                else
                {
                    bRet = PushToAndroid(task.Device, notice, "transfer_text", 24 * 3600);
                }
            }
            catch (Exception e)
            {
                Log.Warning(e, "AirSocket SendText Exception");
            }

            if (!bRet)
            {
                task.Status = TaskStatusEnum.Failed;
                OnTextCallBack(task);
            }

        }
        private void SendOpenOfficeFile(AirDevice device)
        {
            // This object is serialized to a string and stored as office_press_info, so the phone
            // receives it as a JSON string, not as a nested object.
            Newtonsoft.Json.Linq.JObject objData = new Newtonsoft.Json.Linq.JObject {
                                               { "computer_name",  SeldeVia.Common.GetComputerName() },
                                               { "ip_address",     SeldeVia.Common.GetIPAddress() },
                                               { "file_port",       AirFileServer.FILE_SERVER_PORT },
                                               { "account_id",     user?.AccountId  ?? ""    }
                                         };

            Newtonsoft.Json.Linq.JObject objNoticeData = new Newtonsoft.Json.Linq.JObject {
                                                { "pid",                AirCommon.CreatePid() },
                                                { "type",               "open_office_file"            },
                                                { "office_press_info",  objData.ToString() }
                                            };

            // Sent unencrypted with an expire of 0 and the result ignored.
            PushToPhone(device, objNoticeData, "open_office_file", 0, false);
        }

        private bool PushToPhoneNow(AirDevice device, Newtonsoft.Json.Linq.JObject data, string message, bool encrypt)
        {
            // Same as PushToPhone with expire fixed at 0.
            return PushToPhone(device, data, message, 0, encrypt);
        }

        private string BuildPushUrl(AirDevice device, int expire, PushTypeEnum pushType, string action, string tmpData)
        {
            // With a null device the URL targets this machine's own strDeviceID and is treated as
            // Android.
            string deviceId = this.strDeviceID;
            bool isAndriod = true;
            if (device != null)
            {
                deviceId = device.DeviceID;
                if (device.DeviceType == SeldeVia.AirDeviceType.iOS)
                {
                    isAndriod = false;
                }
            }
            
            
            // The per-device push key goes into the URL encoded and is also what PushVerify signs.
            string deviceKey   = AirHelper.GetPhonePushKey(deviceId, isAndriod);
            string sTcpPushKey = GetPushKey();
            string url1        = string.Format(AirSetting.UrlPost(user?.AccountId ?? "", out _, out _), deviceId);

            string url = string.Format(Transform.Words[160612],
                                       url1,
                                       WebHelper.Shares.UrlEncode(deviceKey),
                                       PushVerify(deviceKey),
                                       action,
                                       Transform.Words[40776],
                                       Transform.Words[39938],
                                       expire,
                                       this.strTimeSession,
                                       device?.PubKeyMd5     ?? "",
                                       WebHelper.Shares.UrlEncode(sTcpPushKey));

            // GCM and APNs append the target's push id, so device must be non-null for those
            // types. PushTypeEnum.None appends nothing.
            if (pushType == PushTypeEnum.GCM)
            {
                url = string.Format("{0}&device_gcm_id={1}&priority_type={2}", url, device.GCMID, AirSetting.PushPriority);
            }
            else if (pushType == PushTypeEnum.Apns)
            {
                url = string.Format("{0}&device_apns_id={1}&tmp_data={2}", url, device.ApnsToken, WebHelper.Shares.UrlEncode(tmpData));
            }

            return url;
        }

        /// <summary>
        /// PushToPhone时真正发送
        /// </summary>
        private bool DoPushToPhone(AirDevice device, int expire, Newtonsoft.Json.Linq.JObject request, Newtonsoft.Json.Linq.JObject payload, bool encrypt, PushTypeEnum pushType, string action, string tmpData)
        {
            // Sends request with payload in its data field and returns whether the server reply
            // passes CheckResult. Each pass of the loop below sends once. After it, up to two more
            // posts of the same URL and body are made, and push statistics are recorded at each
            // stage.
            bool isSuccess = false;
            try
            {
                int nRetry = 0;
                string data = payload.ToString();
                string device_id = (device == null ? "" : device.DeviceID);
                string device_name = (device == null ? "" : device.Name);
                string queryUrl;
                string body;
                ExecuteResult ret;
                string sRet;

                while (true)
                {
                    // nRetry starts at 0, so at most four sends happen here (nRetry 0 to 3) before
                    // returning false.
                    if (nRetry > 3)
                        return false;
                    // Public-key encryption is used only on passes 0 and 1 when encryption mode is
                    // on and the device has a key. Passes 2 and 3 fall back to the shared-key
                    // branch, so a key that keeps being rejected stops being used.
                    if (encrypt && AirConfig.Shares.IsEncryptionMode && device != null && device.PubKey.Length > 0 && nRetry < 2)
                    {
                        request["data"] = AirEncryption.ShareInstance.EncryptData(data, device.PubKey);
                        request["is_encrypt"] = Transform.Words[40496];
                        request["PubKeyMd5"] = device.PubKeyMd5;
                    }
                    else if (encrypt)
                    {
                        request["data"] = AirHelper.GetEncryptString(data, null);
                        request["is_encrypt"] = Transform.Words[39938];
                    }
                    else
                    {
                        request["is_encrypt"] = Transform.Words[40514];
                        // Unencrypted data is stored as the JSON object itself, not as its string
                        // form.
                        request["data"] = payload;
                    }

                    // The URL is rebuilt on every pass. An empty URL or an empty user ends the
                    // send with false.
                    queryUrl = BuildPushUrl(device, expire, pushType, action, tmpData);
                    if (string.IsNullOrEmpty(queryUrl))
                        return false;
                    if (Shares.User.IsEmpty)
                        return false;
                    
                    AirDataCollector.Shares.AddSendMsgPushStat(request, payload, AirPushState.PreSend, "", 0, device_id);

                    body = request.ToString();

                    ret = WebHelper.Shares.PostData(queryUrl, body, 20, 1, "http.send.msg");
                    sRet = ret.ToString();

                    if (ret.Code != 1)
                    {
                        Log.Information("http.send.msg.post.failed", ret.ReturnCode, ret.Message, device_name);
                    }
                    else
                    {
                        Log.Information("http.send.msg.post.done", sRet, device_name);
                    }

                    // Only a 65536 reply repeats the loop; any other reply, success or failure,
                    // moves on to the checks below.
                    if (!NeedRetry(device, sRet))
                    {
                        break;
                    }

                    nRetry++;
                }

                // On failure the same queryUrl and body are posted again while intResult is 1 and
                // 2, giving at most two more posts. A SendFailed stat is logged before each one. A
                // 65538 code raises the Normal knockout and returns false, both before a resend
                // and after the last one.
                int intResult = 1;
                int iAdditionalCode;
                isSuccess = CheckResult(sRet, out iAdditionalCode, $"SetStatus:{ device.Name}");
                if (!isSuccess)
                {
                    for (; intResult < 3; intResult++)
                    {
                        if (Shares.User.IsEmpty)
                            return false;
                        
                        AirDataCollector.Shares.AddSendMsgPushStat(request, payload, AirPushState.SendFailed, sRet, iAdditionalCode, device_id);

                        if (iAdditionalCode == 65538)
                        {
                            OnCallbackForKnockout(KnockoutTypeEnum.Normal);
                            return false;
                        }

                        ret  = WebHelper.Shares.PostData(queryUrl, body, 20, 1, "http.send.msg");
                        sRet = ret.ToString();

                        isSuccess = CheckResult(sRet, out iAdditionalCode, $"SetStatus:{ device.Name}");
                        if (isSuccess)
                            break;
                    }

                    if (iAdditionalCode == 65538)
                    {
                        OnCallbackForKnockout(KnockoutTypeEnum.Normal);
                        return false;
                    }
                }

                // For GCM the raw reply is appended to the device's WsRecvMsg. WakeupStatus
                // becomes the HTTP result code when the reply is empty, otherwise the code parsed
                // by CheckResult.
                if (pushType == PushTypeEnum.GCM)
                {
                    device.WsRecvMsg.AppendFormat("GcmResult[{0}]", sRet);
                    device.WakeupStatus = string.IsNullOrEmpty(sRet) ? (int)ret.Code : iAdditionalCode;

                    Log.Debug("Wakeup.status", sRet, device.Name);
                }

                // The final success or failure stat is recorded after any resends.
                if (isSuccess)
                {
                    AirDataCollector.Shares.AddSendMsgPushStat(request, payload, AirPushState.SendSuccess, sRet, iAdditionalCode, device_id);
                }
                else
                {
                    AirDataCollector.Shares.AddSendMsgPushStat(request, payload, AirPushState.SendFailed, sRet, iAdditionalCode, device_id);
                }
            }
            catch (ThreadAbortException) { }
            catch (Exception ex)
            {
                Log.Warning(ex, "Y6uYe0UISjy Exception");
            }
            return isSuccess;
        }

        /// <summary>
        /// Always encrypted, no push type, no action.
        /// </summary>
        bool PushToAndroid(AirDevice device, Newtonsoft.Json.Linq.JObject data, string message, int expire)
        {
            return SendAppMessage(device, data, message, expire, true, PushTypeEnum.None, "", "");
        }
        /// <summary>
        /// Always encrypted; pushType and tmpData select the APNs or GCM URL extras.
        /// </summary>
        bool PushToPhoneWithType(AirDevice device, Newtonsoft.Json.Linq.JObject data, string message, int expire, PushTypeEnum pushType, string tmpData)
        {
            return SendAppMessage(device, data, message, expire, true, pushType, "", tmpData);
        }
        /// <summary>
        /// The caller chooses encryption; there is no push type and no action.
        /// </summary>
        bool PushToPhone(AirDevice device, Newtonsoft.Json.Linq.JObject data, string message, int expire, bool encrypt)
        {
            return SendAppMessage(device, data, message, expire, encrypt, PushTypeEnum.None, "", ""); ;
        }
        /// <summary>
        /// Builds the send_app_msg request with this machine's device ID as sender and msg_time as
        /// a millisecond string, then delegates to DoPushToPhone. A thread abort leaves the result
        /// false and is not logged.
        /// </summary>
        private bool SendAppMessage(AirDevice device, Newtonsoft.Json.Linq.JObject data, string message, int expire, bool encrypt, PushTypeEnum pushType, string action, string tmpData)
        {
            bool isSuccess = false;
            try
            {
                JObject request = new Newtonsoft.Json.Linq.JObject {
											{ "request_action", "send_app_msg"                   },
                                            { "device",         this.strDeviceID                 },
                                            { "msg_b",          message                          },
                                            { "mobile_version", SeldeVia.Common.GetSoftVersion() },
                                            { "msg_time",       DateTimeHelper.CurrentUnixMilliseconds.ToString() }
                                        };

                isSuccess = DoPushToPhone(device, expire, request, data, encrypt, pushType, action, tmpData);
            }
            catch (ThreadAbortException) { }
            catch (Exception ex)
            {
                Log.Warning(ex, "mYJYFOk7T5Q Exception");
            }
            return isSuccess;
        }
        bool SendAppMessageToDevice(string deviceId, JObject data, string message, int expire, string action, string tmpData)
        {
            // Unlike SendAppMessage, the device field carries the account id and msg_time is a
            // number rather than a string.
            Newtonsoft.Json.Linq.JObject request =
                new Newtonsoft.Json.Linq.JObject {
                    { "request_action",  "send_app_msg"                      },
                    { "device",          user?.AccountId    ?? ""     },
                    { "msg_b",           message                             },
                    { "mobile_version",  SeldeVia.Common.GetSoftVersion() },
                    { "msg_time",        DateTimeHelper.CurrentUnixMilliseconds }
                };

            return SendPushToDevice(deviceId, expire, request, data, true, action, tmpData);
        }

        /// <summary>
        /// Sends the push by GET with the whole request JSON URL-encoded into the query string, not
        /// by POST. The refresh argument is always empty here.
        /// </summary>
        bool SendPushToDevice(string deviceId, int expire, Newtonsoft.Json.Linq.JObject request, Newtonsoft.Json.Linq.JObject payload, bool encrypt, string action, string tmpData)
        {
            string data = payload.ToString();
            // Encryption here only uses the shared-key form; there is no per-device public key on
            // this path.
            if (encrypt)
            {
                request["data"]    = AirHelper.GetEncryptString(data, null);
                request["is_encrypt"] = Transform.Words[39938];
            }
            else
            {
                request["is_encrypt"] = Transform.Words[40514];
                request["data"]       = payload;
            }

            string url     = WebHelper.Shares.UrlEncode(request.ToString());
            string refresh = "";

            string sResult = string.Format(AirSetting.UrlPushToDevice, 
                                           AirSetting.UrlPostNoPrivate(deviceId),
                                           AirConfig.Shares.AppType, 
                                           deviceId,refresh,
                                           url, 
                                           expire, 
                                           PushVerify(deviceId),
                                           action);

            // tmp_data is appended only when non-empty.
            if (!string.IsNullOrEmpty(tmpData))
                sResult = string.Format("{0}&tmp_data={1}", sResult, WebHelper.Shares.UrlEncode(tmpData));

            string sRet = WebHelper.Shares.GetString(sResult, 20, "").ToString();
            Log.Information("http.send.msg.get", sRet);

            int intResult = 1;

            // Resends while the check fails and intResult < 3, so at most three GETs in all: the
            // first, then at intResult 1 and 2. For example fail, fail, fail ends with intResult 3
            // and returns false. A 65538 code raises the Normal knockout and returns false at
            // once.
            while (!CheckResult(sRet, out int additionCode, Transform.Words[179668]) && intResult < 3)
            {
                if (additionCode == 65538)
                {
                    OnCallbackForKnockout(KnockoutTypeEnum.Normal);
                    return false;
                }

                sRet = WebHelper.Shares.GetString(sResult, 20, "").ToString();
                intResult++;
            }

            // The last reply is checked again to produce the return value.
            return CheckResult(sRet, out _, Transform.Words[179668]);
        }
        bool IsSuccessResult(string result, string tag)
        {
            int code;
            // Same as CheckResult with the code discarded.
            return CheckResult(result, out code, tag);
        }
        /// <summary>
        /// Returns true when the reply's status field equals 0. The code out value is -10000 for an
        /// empty or unparseable reply, -30000 when the status field is absent, and otherwise that
        /// field's value. If anything throws, code stays -1 and the result is false.
        /// </summary>
        bool CheckResult(string result, out int code, string tag)
        {
            bool bRet = false;
            code = -1;
            try
            {
                JsonObject json = JsonParser.ParseString(result);
                if (string.IsNullOrEmpty(result) || json == null)
                {
                    code = -10000;
                    return bRet;
                }

                bRet = json.GetInt(Transform.Words[179682]) == 0;
                if (json.GetInt(Transform.Words[179692]) == 0)
                {
                    code = -20000;
                }

                if (json == null || !json.ContainsKey(Transform.Words[179682]))
                {
                    code = -30000;
                }
                else
                {
                    code = json.GetInt(Transform.Words[179682]);
                }
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "NnMYr5ZKG1e Exception");
            }

            return bRet;
        }

        /// <summary>
        /// Returns true only when the reply's status field is 65536. If the reply also carries the
        /// key field, the device's PubKey is replaced, so the next DoPushToPhone pass encrypts with
        /// it while nRetry is below 2. A reply that fails to parse gives false.
        /// </summary>
        bool NeedRetry(AirDevice device, string result)
        {
            bool bRet = false;
            try
            {
                JsonObject json = JsonParser.ParseString(result);
                if (json.GetInt(Transform.Words[179682]) == 65536)
                {
                    bRet = true;
                    if (json.ContainsKey(Transform.Words[179782]))
                    {
                        device.PubKey = json.GetString(Transform.Words[179782], false);
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "NnMYr5ZKG1e Exception");
            }

            return bRet;
        }

        //Unbind
        /// <summary>
        /// 发送解绑
        /// </summary>
        public bool SendUnbindPC(string deviceId, string sessionToken, string jtoken)
        {
            // The device id and jtoken go into the URL, and the session token is passed to the
            // GET. The result is true only when the request's Code is 1.
            string urlUnbindPC = string.Format(AirSetting.UrlUnbindPC, deviceId, jtoken);

            var ret = WebHelper.Shares.GetStringWithoutTry(urlUnbindPC, sessionToken);
            return ret.Code == 1;
        }

        /// <summary>
        /// 发送唤醒请求
        /// </summary>
        public bool SendWakeupCmd(AirDevice dev, int intExpire, string fromWhere = "")
        {
            // With no user nothing is sent and true is returned, so the caller sees success.
            if (this.user == null)
            {
                return true;
            }

            Log.Information("send.noti.wake.send.cmd", dev.Name, fromWhere);

            // The "Wakeup_" prefix marks the pid of wakeup notices.
            string strPid = string.Format("Wakeup_{0}", AirCommon.CreatePid());

            Newtonsoft.Json.Linq.JObject objNoticeData = new Newtonsoft.Json.Linq.JObject {
                                           { "wakeup", 1 },
                                           { "pid",    strPid },
                                           { "device", this.strDeviceID }
                                       };
            // Sent unencrypted as GCM with action "wakeup". DoPushToPhone therefore records the
            // reply and WakeupStatus on dev, which must be non-null.
            return SendAppMessage(dev, objNoticeData, "wakeup", intExpire, false, PushTypeEnum.GCM, "wakeup", "");
        }

        /// <summary>
        /// 登录前检查本机是否可以试用
        /// </summary>
        /// <returns></returns>
        public int LocalCanGetTrial()
        {
            // Returns -1 when the HTTP request fails, lefttime when the reply has code 1 and
            // errorcode 0, and 0 for any other reply.
            int iRet = 0;

            JObject objReqData = new JObject {
                                             {"token", ""},
                                             {"unique_id",Common.Unique_ID },
                                             {"dev_id",Common.GetMacAddress() },
                                             {"language",AirConfig.Shares.CurrentUILanguage },
                                         };

            Log.Debug("http.cantrial.post.data", objReqData.ToString(Formatting.None));

            // The compact request JSON is encrypted with Common.Get_Persion_Key and placed in the
            // URL as a single argument.
            string encryptData = AirHelper.GetEncryptString(objReqData.ToString(Formatting.None), Common.Get_Persion_Key);
            string sUrl = string.Format(AirSetting.UrlCanTrial, encryptData);
            var ret = WebHelper.Shares.GetString(sUrl);
            if (ret.Code == 1)
            {
                string httpResult = ret.ToString();
                Log.Debug("http.cantrial.result", httpResult);

                if (!string.IsNullOrEmpty(httpResult))
                {
                    JsonObject json = JsonParser.ParseString(httpResult);
                    if ( (json != null) && (json.GetInt("code") == 1) )
                    {
                        JsonObject objResult = json.GetObject("result");
                        if ( objResult != null && objResult.GetInt("errorcode") == 0 )
                        {
                            iRet = objResult.GetInt("lefttime");
                        }
                    }
                }
            }
            else
            {
                iRet = -1;
            }

            return iRet;
        }
    }
}
