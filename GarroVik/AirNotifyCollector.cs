/*
 * Stores app notification records as JSON rows in a DataSet and uploads them in batches. The
 * DataSet is loaded from a file in the application folder and saved back to it. AddNotify appends
 * a row to the table named "accountId|deviceId" for the current socket user. Send walks every
 * table, wraps up to 50 rows with this PC's identity fields, and posts them through
 * SendAppMsgStat. It removes the sent rows by RowID only when the server reports success. Rows
 * live only in memory until Save writes the file, and all adds and removals pass through
 * AddOrDeleteRow under one shared lock.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using SeldeVia;

namespace GarroVik
{
    public class AirNotifyCollector
    {
        /// <summary>
        /// Guards creation of the single instance in GetInstance.
        /// </summary>
        static readonly object locker = new object();
        /// <summary>
        /// Shared by every AddOrDeleteRow call, so adds and removals on the tables never run at the
        /// same time.
        /// </summary>
        static readonly object lockerDataTable = new object();

        /// <summary>
        /// One DataTable per "accountId|deviceId". Each table has an auto-incrementing RowID column
        /// and a Json column holding one serialized notification.
        /// </summary>
        private DataSet mDataSet;

        static AirNotifyCollector instance = null;
        /// <summary>
        /// Double-checked lazy creation. The outer test skips the lock once the instance exists,
        /// and the inner test stops two threads that both saw null from building two collectors.
        /// </summary>
        public static AirNotifyCollector GetInstance()
        {
            if (instance == null)
            {
                lock (locker)
                {
                    if (instance == null)
                    {
                        instance = new AirNotifyCollector();
                    }
                }
            }
            return instance;
        }

        /// <summary>
        /// The constructor reads the persisted DataSet from this path and Save writes it back.
        /// </summary>
        string mDBFile = Folder.AppFolder + "AirNoty.log.dll";
        /// <summary>
        /// Starts from the persisted DataSet when the file exists and deserializes to non-null. A
        /// missing file, a null result or any exception all leave an empty DataSet, so mDataSet is
        /// never null after construction.
        /// </summary>
        AirNotifyCollector()
        {
            try
            {
                if (System.IO.File.Exists(mDBFile))
                {
                    this.mDataSet = SeldeVia.Common.Deserialize<DataSet>(mDBFile);
                }
                if (this.mDataSet == null)
                {
                    this.mDataSet = new DataSet();
                }
            }
            catch
            {
                this.mDataSet = new DataSet();
            }
        }

        /// <summary>
        /// Ignores its argument, runs a full Send pass, and returns true whatever the upload
        /// outcome.
        /// </summary>
        public bool Send(object obj)
        {
            this.Send();
            return true;
        }

        public void Send()
        {
            foreach (DataTable t in mDataSet.Tables)
            {
                // Tables whose name does not split into exactly two parts are skipped. For example
                // "12|AB" gives account "12" and device "AB", while an account id containing '|'
                // gives three parts and that table is never sent.
                string[] ss = t.TableName.Split('|');
                if (ss.Length != 2)
                {
                    continue;
                }
                string accontID = ss[0];
                string pcDeviceID = ss[1];
                // Header fields describing this PC are rebuilt for each table. Here network is
                // always 0 and device_type always 3.
                JsonObject jsb = new JsonObject();
                jsb.Add("account_id", accontID);
                jsb.Add("pc_device_id", pcDeviceID);
                jsb.Add("local_ip", Common.GetIPAddress());
                jsb.Add("pc_os", "");
                jsb.Add("pc_os_version", Common.GetMacOSVersion());
                jsb.Add("network", 0);
                jsb.Add("wifi_ssid", string.Empty);
                jsb.Add("device_type", 3);
                jsb.Add("unique_id", Common.GetMacAddress());

                JsonArray jsaData = new JsonArray();
                // At most 50 rows go into one request. Rows whose Json does not parse to an object
                // are left out of the payload, but the whole rows array is later passed to
                // AddOrDeleteRow, so they are removed too after a successful post.
                DataRow[] rows = GetSendRows(t);
                foreach (DataRow row in rows)
                {
                    if (row != null)
                    {
                        JsonObject js = JsonParser.ParseString(row["Json"].ToString()) as JsonObject;
                        if (js != null)
                        {
                            jsaData.Add(js);
                        }
                    }
                }
                // A table with no parsable rows sends nothing and keeps all its rows.
                if (jsaData.Count == 0) continue;

                jsb.Add("data", jsaData);
                string strData = jsb.ToSaveString();


                // On failure the rows stay and are retried on the next Send. Rows beyond the first
                // 50 always wait for later passes.
                if (SendAppMsgStat(strData))
                {
                    AddOrDeleteRow(t, rows, false);
                }
            }
        }

        /// <summary>
        /// Returns false when the response code is not STATUS_OK, because result starts as false. It
        /// returns true only when the decrypted reply is a success and no exception is thrown.
        /// </summary>
        public bool SendAppMsgStat(string strReq)
        {
            bool result = false;
            try
            {
                // The request body is encrypted before posting, and the reply is decrypted before
                // the status check. The post is made with a timeout argument of 20.
                string postData = AirHelper.GetEncryptString(strReq);

                ExecuteResult execResult = WebHelper.Shares.PostDataForTextHtml(AirSetting.UrlAppMsgStat, postData, 20);

                if (execResult.Code == ExecuteResult.SUCCESS)
                {
                    result = JSonHelper.IsStatSuccess(AirHelper.GetDecryptString(execResult.ToString()));
                }
            }
            catch (Exception ex)
            {
                Serilog.Log.Warning(ex, "Airsocket.SendErrorStat");
                result = false;
            }

            return result;
        }

        /// <summary>
        /// Builds one notification record and appends it to the current user's and device's table,
        /// creating that table on first use. enType is stored unchanged as ptype.
        /// </summary>
        public void AddNotify(AirNotify notify, int enType)
        {
            JsonObject joItem = new JsonObject();

            int index = enType;
            joItem.Add("app", notify.ApkID);
            joItem.Add("msg_time", DateTimeHelper.ToUnixSeconds(notify.Date));
            joItem.Add("phone_sys_version", notify.Device.SDKApiLevel);
            joItem.Add("phone_app_version", notify.Device.AppVersion);
            joItem.Add("phone_modle", notify.Device.Model);
            joItem.Add("phone_device_id", notify.Device.DeviceID);
            joItem.Add("ptype", index);

            // Uses the same "accountId|deviceId" format that Send splits apart. A different user
            // or device therefore gets a separate table and a separate upload.
            string tableName = string.Format("{0}|{1}", AirSocket.Shares.User.AccountId, AirSocket.Shares.DeviceID);

            #region Find dataTable by user
            DataTable dt = null;
            // For a new table, RowID starts at 1 and steps by 1, so rows get ids 1, 2, 3 and so on
            // within that table. Send relies on these ids to delete uploaded rows.
            if (mDataSet.Tables[tableName] == null)
            {
                DataTable newTable = new DataTable();
                newTable.TableName = tableName;
                DataColumn rowID = new DataColumn("RowID");
                rowID.DataType = Type.GetType("System.Int32");
                rowID.AutoIncrement = true;
                rowID.AutoIncrementSeed = 1;
                rowID.AutoIncrementStep = 1;
                newTable.Columns.Add(rowID);

                newTable.Columns.Add("Json", Type.GetType("System.String"));

                mDataSet.Tables.Add(newTable);
            }
            #endregion

            string jsonString = JsonParser.SaveString(joItem);
            dt = mDataSet.Tables[tableName];
            // NewRow only creates a detached row with the table's schema. The row becomes part of
            // the table, and visible to Send, when AddOrDeleteRow adds it.
            DataRow row = dt.NewRow();
            row["Json"] = jsonString;

            AddOrDeleteRow(dt, new DataRow[] { row }, true);
        }

        /// <summary>
        /// Returns the first min(50, row count) rows in table order. For example, 120 rows give
        /// rows 0 to 49, 7 rows give all 7, and an empty table gives an empty array.
        /// </summary>
        public DataRow[] GetSendRows(DataTable dt)
        {
            int pageSize = 50;
            int rowCount = dt.Rows.Count;
            List<DataRow> rows = new List<DataRow>();
            for (int i = 0; i < pageSize && i < rowCount; i++)
            {
                rows.Add(dt.Rows[i]);
            }
            return rows.ToArray();
        }

        public void DeleteRow(DataRow[] rows)
        {
            if (rows == null || rows.Length == 0) return;
        }

        /// <summary>
        /// With IsAdd true, appends the rows. Otherwise, for each given row, it removes the first
        /// table row found from the end whose RowID text matches, so each given row removes at most
        /// one. Exceptions are logged and swallowed, and any adds or removals already done remain.
        /// </summary>
        void AddOrDeleteRow(DataTable dt, DataRow[] rows, bool IsAdd)
        {
            lock (lockerDataTable)
            {
                try
                {
                    if (IsAdd)
                    {
                        foreach (DataRow row in rows)
                        {
                            dt.Rows.Add(row);
                        }
                    }
                    else
                    {
                        for (int i = 0; i < rows.Length; i++)
                        {
                            for (int j = dt.Rows.Count - 1; j >= 0; j--)
                            {
                                if (dt.Rows[j]["RowID"].ToString() == rows[i]["RowID"].ToString())
                                {
                                    dt.Rows.RemoveAt(j);
                                    break;
                                }
                            }
                        }
                    }

                    rows = null;
                }
                catch (Exception ex)
                {
                    Serilog.Log.Warning(ex, "AirNotifyController.AddOrDeleteRow");
                }
            }
        }

        /// <summary>
        /// Writes the whole DataSet to mDBFile, and any failure is silently ignored.
        /// </summary>
        public void Save()
        {
            try
            {
                SeldeVia.Common.Serialize<DataSet>(mDBFile, mDataSet);

            }
            catch { }
        }

    }
}
