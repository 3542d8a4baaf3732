/*
 * Decodes push messages from the push WebSocket and from paired devices, and routes each one by
 * its type field to callbacks, notification storage, the pasteboard, statistics or account
 * knockout handling. Raw text enters OnJsonCallback and is parsed there. OnJsonCallbackWithMid
 * then records the latest message id and passes the message on to RecvConfig or RecvMsg, while the
 * remaining decode methods each handle one family of payloads. RestartPushListen keeps stopping,
 * waiting and restarting the listener under restartListenLock until PushConnectState becomes
 * Connected, with GetServerInterval setting the growing wait. GetPCConfig fetches two config
 * documents in sequence, and the first decides which second one is loaded.
 */
using System;
using System.Threading;
using SeldeVia;
using Foundation;
using Newtonsoft.Json;
using Serilog;
using WebSocket4Net;
using System.Collections.Concurrent;

namespace GarroVik
{
    public partial class AirSocket : NSObject
    {
        /// <summary>
        /// Only two type values cause any action, and both go to AirHelper.CheckUserInfoInThread
        /// with the matched type and false. Every other type is ignored.
        /// </summary>
        private void OnJsonDecode(JsonObject message)
        {
            // The second argument false is passed on every GetString call in this file. The result
            // is then compared with the Compare extension rather than ==.
            var ptype = message.GetString(uxtTpcnOoJBD6ty78jx.G0jgJpnNIO66g3PNpFP.TiQNarfireE(24706), false);
            if (ptype.Compare(uxtTpcnOoJBD6ty78jx.G0jgJpnNIO66g3PNpFP.TiQNarfireE(346928)) || ptype.Compare(uxtTpcnOoJBD6ty78jx.G0jgJpnNIO66g3PNpFP.TiQNarfireE(346964)))
            {
                AirHelper.CheckUserInfoInThread(ptype, false);
            }
        }

        private void OnDeviceDecode(JsonObject content, string ptype, AirDevice device)
        {
            // The full content is logged before any filtering, together with the device name or
            // null when there is no device.
            Log.Information(uxtTpcnOoJBD6ty78jx.G0jgJpnNIO66g3PNpFP.TiQNarfireE(347014), ptype, SeldeVia.JsonParser.SaveString(content), device?.Name);
            // The type must match exactly and the content must exist; only then is the server id
            // read and raised as a VDSInit callback for this device.
            if (ptype == uxtTpcnOoJBD6ty78jx.G0jgJpnNIO66g3PNpFP.TiQNarfireE(347128) && content != null)
            {
                // The same key is used for the audio play state in OnAudioDecode and for the
                // device info check in OnDevicePushDecode.
                int vds_server_id = content.GetInt(uxtTpcnOoJBD6ty78jx.G0jgJpnNIO66g3PNpFP.TiQNarfireE(59610));
                OnCallBack(AirMsgType.VDSInit, vds_server_id, device);
            }
        }

        private void OnClipboardDecode(JsonObject JsonObj)
        {
            // The check runs in two stages. The outer object's type key must match one value, and
            // then the nested object's type must match one of two others, before anything reaches
            // the pasteboard.
            if (JsonObj != null && JsonObj.GetString(uxtTpcnOoJBD6ty78jx.G0jgJpnNIO66g3PNpFP.TiQNarfireE(78), false).Compare(uxtTpcnOoJBD6ty78jx.G0jgJpnNIO66g3PNpFP.TiQNarfireE(347170)))
            {
                // If the nested object is missing, the message is dropped without logging.
                JsonObject message = JsonObj.GetObject(uxtTpcnOoJBD6ty78jx.G0jgJpnNIO66g3PNpFP.TiQNarfireE(4808));
                if (message != null)
                {
                    string ptype = message.GetString(uxtTpcnOoJBD6ty78jx.G0jgJpnNIO66g3PNpFP.TiQNarfireE(78), false);
                    if (ptype.Compare(uxtTpcnOoJBD6ty78jx.G0jgJpnNIO66g3PNpFP.TiQNarfireE(347192)) || ptype.Compare(uxtTpcnOoJBD6ty78jx.G0jgJpnNIO66g3PNpFP.TiQNarfireE(347208)))
                    {
                        string body = message.GetString(uxtTpcnOoJBD6ty78jx.G0jgJpnNIO66g3PNpFP.TiQNarfireE(47020), false);
                        // The body string read from the nested message is written to the
                        // pasteboard through the shared PasteboardWatcher.
                        PasteboardWatcher.ShareWatcher.SaveContentToPasteboard(body);
                    }
                }
            }
        }

        private void OnFindPhoneCallback(JsonObject JsonObj)
        {
        }

        private void OnAudioDecode(JsonObject JsonObj, AirDevice device)
        {
            // With the key absent nothing is raised. With it present, a value of 1 reports state 1
            // and every other value, such as 0 or 2, reports state 0.
            if (JsonObj.ContainsKey(uxtTpcnOoJBD6ty78jx.G0jgJpnNIO66g3PNpFP.TiQNarfireE(59610)))
            {
                if (JsonObj.GetInt(uxtTpcnOoJBD6ty78jx.G0jgJpnNIO66g3PNpFP.TiQNarfireE(59610)) == 1)
                {
                    OnCallBack(AirMsgType.AudioPlayState, device, "", 1);
                }
                else
                {
                    OnCallBack(AirMsgType.AudioPlayState, device, "", 0);
                }
            }
        }

        /// <summary>
        /// Entry point for every parsed push message. It records the message id, then sends the
        /// message either to the config handler or to the message handler.
        /// </summary>
        private void OnJsonCallbackWithMid(JsonObject dic)
        {
            if (dic == null)
            {
                return;
            }

            try
            {
                // The id is stored before dispatch, so config messages and messages with no
                // payload still advance LatestPushMid.
                if (dic.ContainsKey(uxtTpcnOoJBD6ty78jx.G0jgJpnNIO66g3PNpFP.TiQNarfireE(132058)))
                {
                    latestPushMid = dic.GetLong(uxtTpcnOoJBD6ty78jx.G0jgJpnNIO66g3PNpFP.TiQNarfireE(132058));
                    // The id is kept in both the field and the shared AirConfig instance, so other
                    // code reading AirConfig.Shares sees the same value.
                    AirConfig.Shares.LatestPushMid = latestPushMid;
                }

                // The config key takes precedence. A message carrying both the config key and the
                // message key goes to RecvConfig only, because of the return.
                if (dic.ContainsKey(uxtTpcnOoJBD6ty78jx.G0jgJpnNIO66g3PNpFP.TiQNarfireE(304868)))
                {
                    RecvConfig(dic);
                    return;
                }

                if (dic.ContainsKey(uxtTpcnOoJBD6ty78jx.G0jgJpnNIO66g3PNpFP.TiQNarfireE(176)))
                {
                    RecvMsg(dic);
                }
            }
            catch (Exception exception)
            {
                // Any failure in the id read or in the handlers is logged here, so one bad message
                // does not reach the socket callback.
                Log.Warning(exception, uxtTpcnOoJBD6ty78jx.G0jgJpnNIO66g3PNpFP.TiQNarfireE(347224), Array.Empty<object>());
            }
        }

        /// <summary>
        /// Receives raw socket text. Any non-empty text counts as a successful heartbeat, even text
        /// that is then stripped to one specific value or fails to parse.
        /// </summary>
        private void OnJsonCallback(string json)
        {
            try
            {
                if (json.IsNotEmpty())
                {
                    // A fixed substring is removed from the text before it is compared and parsed.
                    json = json.Replace(uxtTpcnOoJBD6ty78jx.G0jgJpnNIO66g3PNpFP.TiQNarfireE(42224), "");
                    isHeartBeatSuccess = true;
                }

                // After stripping, text equal to this value ends processing here, so it never
                // reaches the JSON parser.
                if (json.Compare(uxtTpcnOoJBD6ty78jx.G0jgJpnNIO66g3PNpFP.TiQNarfireE(47228)))
                {
                    return;
                }

                // Parsed results that are not JSON objects, such as arrays, fail the cast and are
                // silently dropped.
                JsonObject dic = SeldeVia.JsonParser.ParseJson(json) as JsonObject;
                if (dic == null)
                {
                    return;
                }

                OnJsonCallbackWithMid(dic);
            }
            catch (Exception exception)
            {
                Log.Warning(exception, uxtTpcnOoJBD6ty78jx.G0jgJpnNIO66g3PNpFP.TiQNarfireE(347268), Array.Empty<object>());
            }
        }

        /// <summary>
        /// Maps a request header to a device id. A repeated header overwrites the earlier id, and
        /// nothing is stored while autoRegeistDic is null.
        /// </summary>
        private void NewRequestToAdd(string strheader, string strDid)
        {
            if (autoRegeistDic != null)
            {
                autoRegeistDic[strheader] = strDid;
            }
        }

        /// <summary>
        /// Signals the entry stored under this header in the dic field, which is a different object
        /// from the parameters named dic elsewhere in this file. An unknown header is ignored.
        /// </summary>
        private void CheckResetEvent(string strheader)
        {
            if (dic.ContainsKey(strheader))
            {
                dic[strheader].Set();
            }
        }

        // 设备推送消息处理
        private void OnDevicePushDecode(JsonObject dic, AirDevice device)
        {
            // Two try levels are used. The outer one catches failures before msgType is known,
            // such as a null type value, and the inner one logs the failing msgType together with
            // the exception text.
            try
            {
                // Messages without the type key are dropped without logging.
                if (!dic.ContainsKey(uxtTpcnOoJBD6ty78jx.G0jgJpnNIO66g3PNpFP.TiQNarfireE(40706)))
                {
                    return;
                }

                string msgType = dic[uxtTpcnOoJBD6ty78jx.G0jgJpnNIO66g3PNpFP.TiQNarfireE(40706)].ToString();
                Log.Debug(uxtTpcnOoJBD6ty78jx.G0jgJpnNIO66g3PNpFP.TiQNarfireE(347314), new object[]{ msgType});
                try
                {
                    // This type only triggers a reply with PC info, and only when the sending
                    // device is known.
                    if (msgType == uxtTpcnOoJBD6ty78jx.G0jgJpnNIO66g3PNpFP.TiQNarfireE(40638))
                    {
                        if (device != null)
                        {
                            SendPCInfo(device);
                        }
                    }
                    else if (msgType == uxtTpcnOoJBD6ty78jx.G0jgJpnNIO66g3PNpFP.TiQNarfireE(340504) || msgType == uxtTpcnOoJBD6ty78jx.G0jgJpnNIO66g3PNpFP.TiQNarfireE(40890))
                    {
                        // Both of these types refresh device info with the flag false. This
                        // requires a known device and the same key that OnAudioDecode reads.
                        if (device != null && dic.ContainsKey(uxtTpcnOoJBD6ty78jx.G0jgJpnNIO66g3PNpFP.TiQNarfireE(59610)))
                        {
                            RecvDevInfo(device, dic, false, msgType);
                        }
                    }
                    else if (msgType == uxtTpcnOoJBD6ty78jx.G0jgJpnNIO66g3PNpFP.TiQNarfireE(347366))
                    {
                        // Unlike the branch above, this type passes true to RecvDevInfo and always
                        // answers with PC info for a known device, even when the info key is
                        // absent.
                        if (device != null)
                        {
                            if (dic.ContainsKey(uxtTpcnOoJBD6ty78jx.G0jgJpnNIO66g3PNpFP.TiQNarfireE(59610)))
                            {
                                RecvDevInfo(device, dic, true, msgType);
                            }

                            SendPCInfo(device);
                        }
                    }
                    else if (msgType == uxtTpcnOoJBD6ty78jx.G0jgJpnNIO66g3PNpFP.TiQNarfireE(47512))
                    {
                        // This type always causes a ChangedPwd knockout, whether or not a device
                        // is known.
                        OnCallbackForKnockout(KnockoutTypeEnum.ChangedPwd);
                    }
                    else if (msgType == uxtTpcnOoJBD6ty78jx.G0jgJpnNIO66g3PNpFP.TiQNarfireE(40566))
                    {
                        // A knockout is applied only when the message carries a MAC address that
                        // differs from this machine's own. A knockout naming the local MAC is
                        // ignored, and so is one that has no MAC key.
                        if (dic.ContainsKey(uxtTpcnOoJBD6ty78jx.G0jgJpnNIO66g3PNpFP.TiQNarfireE(39850)))
                        {
                            string localMac = SeldeVia.Common.GetMacAddress();
                            string macAdress = dic.GetString(uxtTpcnOoJBD6ty78jx.G0jgJpnNIO66g3PNpFP.TiQNarfireE(39850), false);
                            if (!localMac.Compare(macAdress))
                            {
                                int knockoutType = dic.GetInt(uxtTpcnOoJBD6ty78jx.G0jgJpnNIO66g3PNpFP.TiQNarfireE(78));
                                // Codes 1 to 4 map to specific knockout kinds. Every other code,
                                // including 0 or a missing value, falls to Normal and is logged
                                // along with the whole message.
                                switch (knockoutType)
                                {
                                    case 1:
                                        OnCallbackForKnockout(KnockoutTypeEnum.UnBind);
                                        break;
                                    case 2:
                                        OnCallbackForKnockout(KnockoutTypeEnum.ViolationsAccount);
                                        break;
                                    case 3:
                                        OnCallbackForKnockout(KnockoutTypeEnum.DeleteAccount);
                                        break;
                                    case 4:
                                        OnCallbackForKnockout(KnockoutTypeEnum.Common_knockout);
                                        break;
                                    default:
                                        OnCallbackForKnockout(KnockoutTypeEnum.Normal);
                                        Log.Information(uxtTpcnOoJBD6ty78jx.G0jgJpnNIO66g3PNpFP.TiQNarfireE(347560), new object[]
                                        {
                                            (device == null) ? "" : device.Name,
                                            dic
                                        });
                                        break;
                                }
                            }
                        }
                    }
                    else if (msgType == uxtTpcnOoJBD6ty78jx.G0jgJpnNIO66g3PNpFP.TiQNarfireE(347422))
                    {
                        // This type triggers a user info refresh and reads nothing else from the
                        // message.
                        GetUserInfo();
                    }
                    else if (msgType == uxtTpcnOoJBD6ty78jx.G0jgJpnNIO66g3PNpFP.TiQNarfireE(41048))
                    {
                        if (dic.ContainsKey(uxtTpcnOoJBD6ty78jx.G0jgJpnNIO66g3PNpFP.TiQNarfireE(176)))
                        {
                            // The text is wrapped as a Text task that is already Completed and
                            // marked as a download, using the message's id value as Pid.
                            TaskInfo info = new TaskInfo
                            {
                                Pid = dic.GetLong(uxtTpcnOoJBD6ty78jx.G0jgJpnNIO66g3PNpFP.TiQNarfireE(40696)),
                                Type = TaskTypeEnum.Text,
                                Status = TaskStatusEnum.Completed,
                                IsDownload = true
                            };
                            if (device != null)
                            {
                                info.TransferFrom = AirTransferFrom.Transfer;
                            }

                            // The task is only delivered when the device is known. Without a
                            // device it is built and then discarded.
                            if (device != null)
                            {
                                info.Device = device;
                                info.Body = dic.GetString(uxtTpcnOoJBD6ty78jx.G0jgJpnNIO66g3PNpFP.TiQNarfireE(176), false);
                                OnTextCallBack(info);
                            }
                        }
                    }
                    else if (msgType == uxtTpcnOoJBD6ty78jx.G0jgJpnNIO66g3PNpFP.TiQNarfireE(347502))
                    {
                        // Both keys are read with the indexer, so a message missing either one
                        // throws. The inner catch then logs it under this msgType.
                        string encode_method = dic[uxtTpcnOoJBD6ty78jx.G0jgJpnNIO66g3PNpFP.TiQNarfireE(347606)].ToString();
                        string frame = dic[uxtTpcnOoJBD6ty78jx.G0jgJpnNIO66g3PNpFP.TiQNarfireE(347628)].ToString();
                        // Three error codes are reported. -1620004 is used when both values equal
                        // the same looked-up value, -1620005 when only encode_method does, and
                        // -1620006 otherwise.
                        if (encode_method == uxtTpcnOoJBD6ty78jx.G0jgJpnNIO66g3PNpFP.TiQNarfireE(40514) && frame == uxtTpcnOoJBD6ty78jx.G0jgJpnNIO66g3PNpFP.TiQNarfireE(40514))
                        {
                            AirDataCollector.Shares.SendDeviceOpStat(
                                AirDeviceOpStatEnum.AirMirror,
                                false,
                                -1620004,
                                User,
                                device,
                                string.Empty,
                                device.Status == SeldeVia.AirDeviceStatus.Wan,
                                false,
                                ""
                                );
                        }
                        else if (encode_method == uxtTpcnOoJBD6ty78jx.G0jgJpnNIO66g3PNpFP.TiQNarfireE(40514))
                        {
                            AirDataCollector.Shares.SendDeviceOpStat(
                                AirDeviceOpStatEnum.AirMirror,
                                false,
                                -1620005,
                                User,
                                device,
                                string.Empty,
                                device.Status == SeldeVia.AirDeviceStatus.Wan,
                                false,
                                ""
                                );
                        }
                        else
                        {
                            AirDataCollector.Shares.SendDeviceOpStat(
                                AirDeviceOpStatEnum.AirMirror,
                                false,
                                -1620006,
                                User,
                                device,
                                string.Empty,
                                device.Status == SeldeVia.AirDeviceStatus.Wan,
                                false,
                                ""
                                );
                        }
                    }
                    else if (msgType != uxtTpcnOoJBD6ty78jx.G0jgJpnNIO66g3PNpFP.TiQNarfireE(347466))
                    {
                        Log.Information(uxtTpcnOoJBD6ty78jx.G0jgJpnNIO66g3PNpFP.TiQNarfireE(347646), new object[]
                        {
                            msgType
                        });
                    }
                }
                catch (Exception exception)
                {
                    Log.Warning(uxtTpcnOoJBD6ty78jx.G0jgJpnNIO66g3PNpFP.TiQNarfireE(347750), new object[]
                    {
                        msgType,
                        exception.ToString()
                    });
                }
            }
            catch (Exception exception)
            {
                Log.Warning(exception, uxtTpcnOoJBD6ty78jx.G0jgJpnNIO66g3PNpFP.TiQNarfireE(347862), Array.Empty<object>());
            }
        }

        /// <summary>
        /// Handles notifications forwarded from a phone. Only one ptype is processed, and all
        /// others fall through without effect.
        /// </summary>
        private void OnPhoneNotifyDecode(JsonObject content, string ptype, AirDevice device, AirMsgBase airMsgBase, int mbox_num)
        {
            try
            {
                // A missing device is only logged. Processing continues, and the notification is
                // still stored, but no callback is raised.
                if (device == null)
                {
                    Log.Information(uxtTpcnOoJBD6ty78jx.G0jgJpnNIO66g3PNpFP.TiQNarfireE(347898), Array.Empty<object>());
                }

                if (ptype == uxtTpcnOoJBD6ty78jx.G0jgJpnNIO66g3PNpFP.TiQNarfireE(347948))
                {
                    AirNotify notify = AirNotify.Convert(this, content, "");
                    if (notify == null)
                    {
                        return;
                    }

                    // Device, From and PType are copied from the envelope before filtering, so
                    // stored records carry the sender details.
                    CopyMsgBase(airMsgBase, notify);
                    // The per-device filter only applies when the device is known. A filtered
                    // notification is neither stored nor shown.
                    bool flag = device != null && AirConfig.Shares.IsFileNotifyFiltered(device.DeviceID, notify.Content);
                    if (flag)
                    {
                        return;
                    }

                    // The notification is stored and counted before the empty check below, so
                    // blank notifications are recorded but never raised.
                    AirNotifyDB.Instance.InsertNotify(notify);
                    AirNotifyCollector.GetInstance().AddNotify(notify, mbox_num);
                    // A notification is raised only if it has a title or non-whitespace content.
                    // For example, a title of "" with content "  " is stored but not shown.
                    if (string.IsNullOrEmpty(notify.Title) && string.IsNullOrEmpty(notify.Content.Trim()))
                    {
                        return;
                    }

                    if (notify != null && device != null)
                    {
                        // The notification is marked as an unread Phone notification just before
                        // it is raised. This means the values written to the database are the ones
                        // from before these assignments.
                        notify.NotifyType = AirNotifyType.Phone;
                        notify.IsUnread = true;
                        OnCallBack(AirMsgType.SocketNotify, notify, device);
                        return;
                    }
                }
            }
            catch (Exception exception)
            {
                Log.Warning(exception, uxtTpcnOoJBD6ty78jx.G0jgJpnNIO66g3PNpFP.TiQNarfireE(347976), Array.Empty<object>());
            }
        }

        /// <summary>
        /// Copies only Device, From and PType. A null envelope leaves the target unchanged and logs
        /// a warning.
        /// </summary>
        private void CopyMsgBase(AirMsgBase airMsg, IAirMsg notify)
        {
            if (airMsg != null)
            {
                notify.Device = airMsg.Device;
                notify.From = airMsg.From;
                notify.PType = airMsg.PType;
            }
            else
            {
                Log.Warning(uxtTpcnOoJBD6ty78jx.G0jgJpnNIO66g3PNpFP.TiQNarfireE(347996), new object[]
                {
                });
            }
        }

        /// <summary>
        /// airMsgBase must not be null because its PType is read first. One alert type carries a
        /// single notification in a nested object, and the other carries a list in an array.
        /// </summary>
        private void OnAlertNotifyDecode(JsonObject content, AirMsgBase airMsgBase)
        {
            string a = airMsgBase.PType;
            if (a == uxtTpcnOoJBD6ty78jx.G0jgJpnNIO66g3PNpFP.TiQNarfireE(346002))
            {
                if (content != null && content.ContainsKey(uxtTpcnOoJBD6ty78jx.G0jgJpnNIO66g3PNpFP.TiQNarfireE(4808)))
                {
                    var contentContent = content.GetObject(uxtTpcnOoJBD6ty78jx.G0jgJpnNIO66g3PNpFP.TiQNarfireE(4808));
                    AirNotify notify = AnalyseAlertNotify(contentContent, a);
                    if (notify != null)
                    {
                        // For a single alert, click statistics depend on the global Ann_Collect
                        // switch. In the list branch below they depend on each notification's own
                        // IsCollect flag.
                        if (AirConfig.Shares.Ann_Collect)
                        {
                            AirDataCollector.Shares.SendPushClickStat(notify.MsgID, User.AccountId, DeviceID, uxtTpcnOoJBD6ty78jx.G0jgJpnNIO66g3PNpFP.TiQNarfireE(39938));
                        }

                        // NeedInsertToDb is copied back to the envelope so the caller can decide
                        // whether to store the message.
                        airMsgBase.NeedInsertToDb = notify.NeedInsertToDb;
                        OnCallBack(AirMsgType.SocketNotify, notify);
                        return;
                    }
                }
            }
            else if (a == uxtTpcnOoJBD6ty78jx.G0jgJpnNIO66g3PNpFP.TiQNarfireE(46584))
            {
                if (content != null && content.ContainsKey(uxtTpcnOoJBD6ty78jx.G0jgJpnNIO66g3PNpFP.TiQNarfireE(348056)))
                {
                    var notifyContentArr = content.GetArray(uxtTpcnOoJBD6ty78jx.G0jgJpnNIO66g3PNpFP.TiQNarfireE(348056));
                    // Empty or missing arrays produce nothing. Elements that are not JSON objects
                    // reach AnalyseAlertNotify as null.
                    if (notifyContentArr != null && notifyContentArr.Count != 0)
                    {
                        foreach (IJsonType jsontype in notifyContentArr)
                        {
                            JsonObject valContent = jsontype as JsonObject;
                            AirNotify notify2 = AnalyseAlertNotify(valContent, a);
                            if (notify2 != null)
                            {
                                if (notify2.IsCollect)
                                {
                                    AirDataCollector.Shares.SendPushClickStat(notify2.MsgID, User.AccountId, DeviceID, uxtTpcnOoJBD6ty78jx.G0jgJpnNIO66g3PNpFP.TiQNarfireE(39938));
                                }

                                // Each accepted notification overwrites NeedInsertToDb, so after
                                // the loop the envelope holds the value from the last one
                                // accepted.
                                airMsgBase.NeedInsertToDb = notify2.NeedInsertToDb;
                                OnCallBack(AirMsgType.SocketNotify, notify2);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Converts an alert and then applies targeting filters for device type, beta channel, app
        /// version range, language and distribution channel. The first filter that fails returns
        /// null.
        /// </summary>
        public AirNotify AnalyseAlertNotify(JsonObject content, string alertType)
        {
            AirNotify result = null;
            try
            {
                result = AirNotify.Convert(this, content, alertType);
                result.NotifyType = AirNotifyType.Alert;
                result.ApkID = AirHelper.GarroVikSku;
                // The device-type filter passes when the field is empty, equals a wildcard value,
                // or contains a second looked-up value, ignoring case.
                if (!result.AlertDeviceType.IsEmpty() && !result.AlertDeviceType.Compare(uxtTpcnOoJBD6ty78jx.G0jgJpnNIO66g3PNpFP.TiQNarfireE(348070)) && !result.AlertDeviceType.ContainsEx(uxtTpcnOoJBD6ty78jx.G0jgJpnNIO66g3PNpFP.TiQNarfireE(348078), StringComparison.OrdinalIgnoreCase))
                {
                    return null;
                }

                // Alerts marked beta-only are dropped on builds where SeldeVia.Common.IsBeta is
                // false.
                if (result.AlertOnlyBete && !SeldeVia.Common.IsBeta)
                {
                    return null;
                }

                bool flag = true;
                bool flag2 = true;
                int num = SeldeVia.Common.GetVersionNumber();
                // A bound of 0 leaves that side of the version range open. For example, start 300,
                // end 0 and version 250 gives 250 < 300, so the alert is rejected; version 310
                // passes.
                if (result.AlertAppVerStart != 0 && num < result.AlertAppVerStart)
                {
                    flag = false;
                }

                if (result.AlertAppVerEnd != 0 && num > result.AlertAppVerEnd)
                {
                    flag2 = false;
                }

                if (!flag || !flag2)
                {
                    Log.Information(uxtTpcnOoJBD6ty78jx.G0jgJpnNIO66g3PNpFP.TiQNarfireE(348092), new object[]
                    {
                        result.AlertAppVerStart,
                        result.AlertAppVerEnd
                    });
                    return null;
                }

                // The language list passes when it is empty, equals either of two wildcard values,
                // or contains the current language wrapped on both sides by the same separator.
                // The wrapping means a language code that is only part of a longer entry does not
                // match.
                if (!result.AlertLanguage.IsEmpty() && !result.AlertLanguage.Compare(uxtTpcnOoJBD6ty78jx.G0jgJpnNIO66g3PNpFP.TiQNarfireE(348070)) && !result.AlertLanguage.Compare(uxtTpcnOoJBD6ty78jx.G0jgJpnNIO66g3PNpFP.TiQNarfireE(62660)) && !result.AlertLanguage.ContainsEx(uxtTpcnOoJBD6ty78jx.G0jgJpnNIO66g3PNpFP.TiQNarfireE(14310) + AirConfig.Shares.LanguageOfUrl + uxtTpcnOoJBD6ty78jx.G0jgJpnNIO66g3PNpFP.TiQNarfireE(14310), StringComparison.InvariantCultureIgnoreCase))
                {
                    return null;
                }

                // The channel check follows the same pattern as the language check, using the
                // channel id from SeldeVia.Common.GetChannelID.
                if (!result.AlertChannel.IsEmpty() && !result.AlertChannel.Compare(uxtTpcnOoJBD6ty78jx.G0jgJpnNIO66g3PNpFP.TiQNarfireE(348070)) && !result.AlertChannel.Compare(uxtTpcnOoJBD6ty78jx.G0jgJpnNIO66g3PNpFP.TiQNarfireE(62660)) && !result.AlertChannel.ContainsEx(uxtTpcnOoJBD6ty78jx.G0jgJpnNIO66g3PNpFP.TiQNarfireE(14310) + SeldeVia.Common.GetChannelID() + uxtTpcnOoJBD6ty78jx.G0jgJpnNIO66g3PNpFP.TiQNarfireE(14310), StringComparison.InvariantCultureIgnoreCase))
                {
                    return null;
                }
            }
            catch (Exception exception)
            {
                Log.Warning(exception, uxtTpcnOoJBD6ty78jx.G0jgJpnNIO66g3PNpFP.TiQNarfireE(348204), Array.Empty<object>());
            }
            // If an exception occurs after the conversion, the partly checked result is returned
            // rather than null.
            return result;
        }

        /// <summary>
        /// Acts only when the flag key is present and true. It resets the push and post URLs, then
        /// restarts listening on a separate managed thread.
        /// </summary>
        private void ResetPushAndPostAddress(JsonObject dic)
        {
            if (dic.ContainsKey(uxtTpcnOoJBD6ty78jx.G0jgJpnNIO66g3PNpFP.TiQNarfireE(348264)) && dic.GetBool(uxtTpcnOoJBD6ty78jx.G0jgJpnNIO66g3PNpFP.TiQNarfireE(348264)))
            {
                AirSetting.ResetPushAndPostUrl();
                ThreadManager.Shares.Start(uxtTpcnOoJBD6ty78jx.G0jgJpnNIO66g3PNpFP.TiQNarfireE(348288), new ThreadStart(RestartPushListenSilently4), null, ThreadPriority.Normal);
            }
        }

        /// <summary>
        /// Nothing is recorded when the body failed to decode. Otherwise the outcome is recorded as
        /// DecryptSuccess or DecryptFail, depending on whether the content decoded.
        /// </summary>
        private void DoDecodeLog(bool decodeBodySuccess, bool decodeContentSuccess, JsonObject message, JsonObject body, int mbox_num)
        {
            if (decodeBodySuccess)
            {
                if (decodeContentSuccess)
                {
                    AirDataCollector.Shares.AddReceiveMsgPushStat(message, body, AirPushState.DecryptSuccess, "", mbox_num);
                    return;
                }
                AirDataCollector.Shares.AddReceiveMsgPushStat(message, body, AirPushState.DecryptFail, "", mbox_num);
            }
        }

        /// <summary>
        /// Loads config in two requests. The first decides which net mode to use, and the second
        /// fetches the config for that mode and parses it into AirConfig.Shares. Returns true only
        /// when the second response decrypts to non-empty text.
        /// </summary>
        public bool GetPCConfig(object obj)
        {
            bool flag = false;
            try
            {
                // The default mode is used whenever the first request fails, cannot be decrypted
                // or lacks a usable entry. The second request is always made.
                string netMode = uxtTpcnOoJBD6ty78jx.G0jgJpnNIO66g3PNpFP.TiQNarfireE(287746);
                ExecuteResult commonConfig = WebHelper.Shares.GetCommonConfig(uxtTpcnOoJBD6ty78jx.G0jgJpnNIO66g3PNpFP.TiQNarfireE(348322));
                if (commonConfig != null && commonConfig.Code == 1)
                {
                    string config1 = AirHelper.GetDecryptString(commonConfig.Value.ToString(), AirCommon.Get_New_Key);
                    if (config1.IsNotEmpty())
                    {
                        JsonObject dec_config = SeldeVia.JsonParser.ParseString(config1);
                        if (dec_config != null && dec_config.ContainsKey(uxtTpcnOoJBD6ty78jx.G0jgJpnNIO66g3PNpFP.TiQNarfireE(4808)))
                        {
                            JsonObject temp_config = dec_config.GetObject(uxtTpcnOoJBD6ty78jx.G0jgJpnNIO66g3PNpFP.TiQNarfireE(4808));
                            if (temp_config != null)
                            {
                                // An entry keyed by the exact software version takes precedence
                                // over the general fallback entry.
                                if (temp_config.ContainsKey(SeldeVia.Common.GetSoftVersion()))
                                {
                                    netMode = temp_config.GetString(SeldeVia.Common.GetSoftVersion(), false);
                                }
                                else
                                {
                                    netMode = temp_config.GetString(uxtTpcnOoJBD6ty78jx.G0jgJpnNIO66g3PNpFP.TiQNarfireE(39850), false);
                                }
                            }
                        }
                    }
                }
                // An empty value from the lookup, for example when neither key is present, falls
                // back to the default mode.
                if (netMode.IsEmpty())
                {
                    netMode = uxtTpcnOoJBD6ty78jx.G0jgJpnNIO66g3PNpFP.TiQNarfireE(287746);
                }
                // The chosen mode is formatted into the key for the second config request.
                commonConfig = WebHelper.Shares.GetCommonConfig(string.Format(uxtTpcnOoJBD6ty78jx.G0jgJpnNIO66g3PNpFP.TiQNarfireE(348360), netMode));
                if (commonConfig != null && commonConfig.Code == 1)
                {
                    string config2 = AirHelper.GetDecryptString(commonConfig.Value.ToString(), AirCommon.Get_New_Key);
                    if (config2.IsNotEmpty())
                    {
                        AirConfig.Shares.Parse(config2);
                        flag = true;
                    }
                }
                else
                {
                    // A failed second request logs its return code and message, or nulls when
                    // there is no response at all.
                    Log.Information(uxtTpcnOoJBD6ty78jx.G0jgJpnNIO66g3PNpFP.TiQNarfireE(348398), new object[]
                    {
                        commonConfig?.ReturnCode,
                        commonConfig?.Message
                    });
                }
            }
            catch (Exception exception)
            {
                Log.Warning(exception, uxtTpcnOoJBD6ty78jx.G0jgJpnNIO66g3PNpFP.TiQNarfireE(348490), Array.Empty<object>());
            }
            return flag;
        }

        /// <summary>
        /// A call made while a reconnect is already running returns at once. Otherwise it loops
        /// until connected, or until no user with an account id is left, and reports
        /// WebSocketListenFail if it ends without a connection.
        /// </summary>
        public void RestartPushListen(bool useUrlPushBack = false, string fromModule = "")
        {
            if (PushConnectState == AirPushConnectState.ReConnecting)
            {
                Log.Information(uxtTpcnOoJBD6ty78jx.G0jgJpnNIO66g3PNpFP.TiQNarfireE(348516), PushConnectState, fromModule);
                return;
            }
            else
            {
                // The state is set before the lock is taken, so calls that arrive while the loop
                // is running are turned away by the check above instead of queuing on the lock.
                PushConnectState = AirPushConnectState.ReConnecting;
                Log.Information(uxtTpcnOoJBD6ty78jx.G0jgJpnNIO66g3PNpFP.TiQNarfireE(348626), fromModule);
                lock (restartListenLock)
                {
                    try
                    {
                        while (PushConnectState != AirPushConnectState.Connected)
                        {
                            // With no logged-in account the loop stops, and the caller gets a
                            // WebSocketListenFail callback.
                            if (user == null || user.AccountId.IsEmpty())
                            {
                                break;
                            }

                            OnCallBack(AirMsgType.PushReconnecting);
                            // StopPushListen is called with its default argument, so the
                            // ReConnecting state is kept while the socket is closed.
                            StopPushListen();
                            // pushRetryCount is not reset in this method, so the wait keeps
                            // growing across calls until other code resets it.
                            pushRetryCount++;
                            isFromReconnect = true;
                            Log.Information(uxtTpcnOoJBD6ty78jx.G0jgJpnNIO66g3PNpFP.TiQNarfireE(348700), new object[]
                            {
                                pushRetryCount,
                                fromModule
                            });
                            // The wait grows with each attempt, following GetServerInterval for
                            // the current retry count.
                            SeldeVia.Utility.WaitSeconds(GetServerInterval(pushRetryCount), uxtTpcnOoJBD6ty78jx.G0jgJpnNIO66g3PNpFP.TiQNarfireE(348804));
                            AirSetting.ResetPushAndPostUrl();
                            if (useUrlPushBack)
                            {
                                StartPushListen(true, true);
                            }
                            else
                            {
                                StartPushListen(true, false);
                            }

                            // After starting, the loop waits for pushSetting.ConnectingTimeout
                            // multiplied by 1000 before checking the state again.
                            AirWatch.StartWait(pushSetting.ConnectingTimeout * 1000, uxtTpcnOoJBD6ty78jx.G0jgJpnNIO66g3PNpFP.TiQNarfireE(344488));
                            // The failure notice is shown only on the attempt where the count
                            // equals BatchRetryCount exactly. Later attempts do not repeat it.
                            if (pushRetryCount == pushSetting.BatchRetryCount)
                            {
                                if (!AirConfig.Shares.NotShowPushFailure)
                                {
                                    AirNotify notify = new AirNotify
                                    {
                                        ApkID = AirHelper.GarroVikSku,
                                        Content = ResourcesHelper.GetString(uxtTpcnOoJBD6ty78jx.G0jgJpnNIO66g3PNpFP.TiQNarfireE(348846)),
                                        Identifier = AirHelper.CustomPushIdentifier,
                                        Date = DateTime.Now,
                                        Title = ResourcesHelper.GetString(uxtTpcnOoJBD6ty78jx.G0jgJpnNIO66g3PNpFP.TiQNarfireE(348898)),
                                        AppInfo = new AppInfo
                                        {
                                            Name = SeldeVia.Common.GetApplicationName()
                                        },
                                        NotifyType = AirNotifyType.Custom,
                                        IgnoreAutoClose = true,
                                        NotShowAgain = true
                                    };
                                    OnCallBack(AirMsgType.SocketNotify, notify);
                                }
                            }
                        }
                    }
                    catch (Exception exception)
                    {
                        Log.Warning(exception, uxtTpcnOoJBD6ty78jx.G0jgJpnNIO66g3PNpFP.TiQNarfireE(348804), Array.Empty<object>());
                    }
                }

                if (PushConnectState != AirPushConnectState.Connected)
                {
                    Log.Information(uxtTpcnOoJBD6ty78jx.G0jgJpnNIO66g3PNpFP.TiQNarfireE(348954), new object[]
                    {
                        fromModule
                    });
                    OnCallBack(AirMsgType.WebSocketListenFail);
                }
                return;
            }
        }

        public bool IsPushConnected
        {
            get
            {
                // The getter reads the backing field pushConnectState directly, while the setter writes
                // through PushConnectState.
                return pushConnectState == AirPushConnectState.Connected;
            }
            // Setting true means Connected and false means NotConnected. The ReConnecting state
            // can never be set through this property.
            set
            {
                if (value)
                {
                    PushConnectState = AirPushConnectState.Connected;
                    return;
                }
                PushConnectState = AirPushConnectState.NotConnected;
            }
        }

        /// <summary>
        /// With the default false, the connection state is left unchanged. Only passing true moves
        /// it to NotConnected before the socket is closed.
        /// </summary>
        public void StopPushListen(bool isNotConnectedState = false)
        {
            try
            {
                if (isNotConnectedState)
                {
                    PushConnectState = AirPushConnectState.NotConnected;
                }
                CloseWebSocket();
            }
            catch (Exception exception)
            {
                Log.Warning(exception, uxtTpcnOoJBD6ty78jx.G0jgJpnNIO66g3PNpFP.TiQNarfireE(349068), Array.Empty<object>());
            }
        }

        /// <summary>
        /// The socket is disposed through DisposeWebSocket along with a fixed reason string. A null
        /// socket means nothing to close.
        /// </summary>
        private void CloseWebSocket()
        {
            if (webSocket != null)
            {
                DisposeWebSocket(webSocket, uxtTpcnOoJBD6ty78jx.G0jgJpnNIO66g3PNpFP.TiQNarfireE(349104));
            }
        }

        /// <summary>
        /// Random.Next(n) returns 0 to n-1, so the sum ranges from 0 to 2n-2 and values near the
        /// middle are most likely. When n is 0, Random.Next returns 0; a negative n makes it throw.
        /// </summary>
        private int GetRandom(int maxInterval)
        {
            Random rn = new Random();
            return rn.Next(maxInterval) + rn.Next(maxInterval);
        }

        /// <summary>
        /// The result is the random jitter plus retry count times CnnInterval. For example, with
        /// CnnInterval 5 and retry count 3, this gives 15 + (0 to 8), so between 15 and 23.
        /// </summary>
        private int GetServerInterval(int everyTimeTryCount)
        {
            int maxTimeCout = pushSetting.CnnInterval;
            return GetRandom(maxTimeCout) + everyTimeTryCount * maxTimeCout;
        }

        /// <summary>
        /// This overload calls the two-argument version with 0 as its second argument.
        /// </summary>
        public bool SendDevInfoRequest(AirDevice dev)
        {
            return SendDevInfoRequest(dev, 0);
        }
    }
}
