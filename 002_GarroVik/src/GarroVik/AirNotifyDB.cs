/*
 * Keeps notifications and a per-account block list in a local SQLite file, with app ids, titles,
 * contents and app info passed through Common.EncryptDES on write and Common.DecryptDES on read. A
 * single lazily created instance owns a long-lived connection opened by Reload, which first builds
 * the file and its three tables when the file is missing, then runs Init to make sure the DBInfo
 * table and its version row exist. Reads, deletes and the DBInfo writes use that shared
 * connection. InsertNotify, InsertBlacklist and both UpdateBlacklist overloads open their own
 * connection on the same file and close it afterwards. Most methods swallow exceptions and report
 * failure as false, an empty string or an empty collection.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Text;
using SeldeVia;
using Mono.Data.Sqlite;


namespace GarroVik
{
    public class AirNotifyDB : IDisposable
    {
        /// <summary>
        /// Database path. The constructor points it at the DBFolder copy, and falls back to the
        /// DocumentFolder copy only when moving that copy fails and no DBFolder copy exists.
        /// </summary>
        private string strFileName;

        /// <summary>
        ///     資料庫連結
        /// </summary>
        private SqliteConnection _objDBcon;

        /// <summary>
        ///     DB 版本號，如果有資料結構異動就必須更新下面變數
        /// </summary>
        private Version _dbVersion;


        /// <summary>
        /// Passed as both the key and the IV argument to every EncryptDES and DecryptDES call, so
        /// stored values read back only with the same Common.DB_DES_KEY.
        /// </summary>
        private readonly string AirDB_SECURITY_KEY;
        /// <summary>
        /// volatile so a thread that reads a non-null reference outside the lock also sees the
        /// fields the constructor set.
        /// </summary>
        private static volatile AirNotifyDB _Instance = null;
        private static readonly object syncRoot = new object();

        public static AirNotifyDB Instance
        {
            get
            {
                if (_Instance == null)
                {
                    // Double-checked locking: the second null test inside the lock stops two
                    // threads that both passed the first test from each building an instance.
                    lock (syncRoot)
                    {
                        if (_Instance == null)
                            _Instance = new AirNotifyDB();
                    }
                }

                return _Instance;
            }
        }

        private AirNotifyDB()
        {
            // Overwritten a few lines below. The final path is decided by the move logic that
            // follows.
            strFileName = Path.Combine(Folder.DocumentFolder, "DB.sqlite");
            AirDB_SECURITY_KEY = Common.DB_DES_KEY;
            var strOldfile = Path.Combine(Folder.DocumentFolder, "DB.sqlite");
            var strNewfile = Path.Combine(Folder.DBFolder, "DB.sqlite");
            strFileName = strNewfile;

            // Moves a database file left in DocumentFolder into DBFolder, so existing data is kept
            // under the new path.
            if (File.Exists(strOldfile))
                try
                {
                    File.Move(strOldfile, strNewfile);
                }
                catch (Exception)
                {
                    // If the move threw and nothing arrived at the new path, keep using the old
                    // file rather than starting an empty database.
                    if (!File.Exists(strNewfile)) strFileName = strOldfile;
                }

            // Target schema version. CreateDB seeds it into a new file and Init compares the
            // stored version against it.
            _dbVersion = new Version("1.3.65");
            Folder.CheckFolder(Folder.DBFolder);
            // Opens the shared connection. A failure here is swallowed by Reload and leaves
            // _objDBcon null for later calls.
            Reload();
        }

        /// <summary>
        ///     釋放資料庫
        /// </summary>
        public void Dispose()
        {
            try
            {
                // Only an open connection is closed and cleared. A connection in any other state
                // keeps its reference.
                if (_objDBcon != null && _objDBcon.State == ConnectionState.Open)
                {
                    _objDBcon.Close();
                    _objDBcon.Dispose();
                    _objDBcon = null;
                }
            }
            catch
            {
                // Ignored
            }
        }

        private void Init()
        {
            // Only DBInfo is recreated here. NotifyInfo and NotifyBlackList are created only by
            // CreateDB when the file does not exist.
            if (!DataTableExists()) CreateTable_DBInfo(_objDBcon);

            // Runs after the table check, so GetDBVersion always has a DBInfo table to query.
            if (GetDBVersion().CompareTo(_dbVersion) < 0) UpdateDBVersion(_dbVersion);
        }

        public bool Reload()
        {
            var result = false;
            try
            {
                // A missing file gets the full schema through CreateDB, which uses and closes its
                // own connection before the shared one is opened.
                if (!File.Exists(strFileName)) CreateDB(strFileName);

                // Closes the previous shared connection before replacing it, so repeated Reload
                // calls leave no open connection behind.
                if (_objDBcon != null && _objDBcon.State == ConnectionState.Open) _objDBcon.Close();
                _objDBcon = SqlClass.CreateConnectionFromFile(strFileName);
                Init();
                result = true;
            }
            catch
            {
                // Ignored
            }

            // True only when every step up to Init finished without throwing.
            return result;
        }

        private bool CreateTable_DBInfo(SqliteConnection objDB)
        {
            // Key holds the numeric value of a DBInfoKey. Nothing stops several rows from sharing
            // one key, which is why Get_DBInfo reads the row with the highest ID.
            var sql
                = "CREATE TABLE IF NOT EXISTS [DBInfo] ([ID] Integer not null  primary key AUTOINCREMENT,[Key] Integer not null  default 0 ,[Value] Text  null);";

            try
            {
                var szErrMsg = string.Empty;
                SqlClass.ExecuteNoneQuery(sql, objDB, null, null, ref szErrMsg);
                // Success means ExecuteNoneQuery left no error message, whether or not a table was
                // actually created.
                return string.IsNullOrEmpty(szErrMsg);
            }
            catch
            {
                return false;
            }
        }

        private bool CreateTable_Notify(SqliteConnection objDB)
        {
            // The unique MsgID lets InsertNotify's INSERT OR IGNORE skip a message already stored.
            // Date holds whole seconds, as produced by DateTimeToSqlBitInt.
            var sql
                = "CREATE TABLE IF NOT EXISTS [NotifyInfo] ([ID] Integer not null  primary key autoincrement,[PID]  Text  null,[DeviceID] Text null, [PType] Text null,[AppID]  Text not null,[AppInfo]  Text not null  ,[Title] Text  not null ,[Content]  Text  null  default 'NULL' ,[Date]  BigInt not null default 0,[MsgID] Text null unique );";

            try
            {
                var szErrMsg = string.Empty;
                SqlClass.ExecuteNoneQuery(sql, objDB, null, null, ref szErrMsg);
                return string.IsNullOrEmpty(szErrMsg);
            }
            catch
            {
                return false;
            }
        }

        private bool CreateTable_BlackList(SqliteConnection objDB)
        {
            // Apart from ID, the table declares no unique column. The UpdateBlacklist overloads
            // keep rows from piling up by deleting an account's rows before inserting.
            var sql
                = "CREATE TABLE IF NOT EXISTS [NotifyBlackList] ([ID] Integer not null  primary key autoincrement,[AccID] Text  null,[AppID] Text null,[Title] Text null, [State] Integer default 0);";

            try
            {
                var szErrMsg = string.Empty;
                SqlClass.ExecuteNoneQuery(sql, objDB, null, null, ref szErrMsg);
                return string.IsNullOrEmpty(szErrMsg);
            }
            catch
            {
                return false;
            }
        }

        private bool CreateDB(string FileName)
        {
            var result = true;
            // Separate connection on the new file. The finally block closes it whatever happens.
            var objDb = SqlClass.CreateConnectionFromFile(FileName);

            try
            {
                // The && chain skips the remaining tables once one fails. The result still reports
                // that failure.
                result = result && CreateTable_DBInfo(objDb);
                result = result && CreateTable_Notify(objDb);
                result = result && CreateTable_BlackList(objDb);
                // Seeds the version row. Its result is not folded into the return value.
                InsertDBVersion(_dbVersion, objDb);
            }
            catch
            {
                result = false;
            }
            finally
            {
                objDb.Close();
            }

            return result;
        }

        private bool DataTableExists()
        {
            var strErrorMsg = string.Empty;
            // Asks sqlite_master whether a table named DBInfo exists.
            return SqlClass.CheckExistData("SELECT 1 FROM sqlite_master Where type='table' and name='DBInfo'", _objDBcon,
                ref strErrorMsg);
        }

        /// <summary>
        ///     取得目前DB 版本
        /// </summary>
        private Version GetDBVersion()
        {
            // Used as the version when no version row is stored. A stored value that Version
            // cannot parse throws, and that exception reaches Reload's catch.
            var dbVersion = new Version("1.3.65");
            var Value = Get_DBInfo(DBInfoKey.key_Version);
            // Get_DBInfo returns an empty string rather than null, so the Length test is safe on a
            // miss.
            if (Value.Length > 0) dbVersion = new Version(Value);

            return dbVersion;
        }

        public string Get_DBInfo(DBInfoKey key)
        {
            var result = "";

            try
            {
                // ToString("d") gives the enum's numeric value as text, which Convert.ToInt32
                // turns back into the integer stored in Key. Ordering by ID DESC with Limit 0,1
                // picks the newest row.
                var Table = SqlClass.ExecuteSQL(
                    string.Format("SELECT Value FROM DBInfo where Key = {0} Order by ID DESC Limit 0,1 ",
                        Convert.ToInt32(key.ToString("d"))),
                    _objDBcon);

                // Returns the first column of that row as text. No row, or any exception, leaves
                // the empty string.
                if (Table != null && Table.Rows.Count > 0) result = Table.Rows[0][0].ToString();
            }
            catch
            {
                // Ignored
            }

            return result;
        }

        private bool InsertDBVersion(Version newVersion, SqliteConnection _objDBcon)
        {
            // ToString(2) keeps only major and minor, so a Version of "1.3.65" is stored as "1.3".
            return Insert_DBInfo(DBInfoKey.key_Version, newVersion.ToString(2), _objDBcon);
        }

        public bool Insert_DBInfo(DBInfoKey key, string value)
        {
            return Insert_DBInfo(key, value, null);
        }

        private bool Insert_DBInfo(DBInfoKey pKey, string pVersion, SqliteConnection DBObj)
        {
            var result = false;
            // A null connection falls back to the shared one. The public overload always passes
            // null, while CreateDB passes its own connection before the shared one exists.
            if (DBObj == null) DBObj = _objDBcon;
            try
            {
                var sql = string.Empty;
                // The value is quoted and its single quotes are doubled by SqlEscape. The key is
                // an integer, so it goes in unquoted.
                sql = string.Format(
                    "INSERT INTO [DBInfo] ([Key],[Value]) Values ({0},'{1}') ",
                    Convert.ToInt32(pKey.ToString("d")), SqlEscape(pVersion));

                var errorMsg = string.Empty;
                SqlClass.ExecuteNoneQuery(sql, DBObj, null, null, ref errorMsg);
                result = errorMsg.Length == 0 ? true : false;
            }
            catch
            {
                // Ignored
            }

            return result;
        }

        private bool UpdateDBVersion(Version newVersion)
        {
            return Update_DBInfo(DBInfoKey.key_Version, newVersion.ToString(2));
        }

        private bool Update_DBInfo(DBInfoKey key, string Version)
        {
            var result = false;
            try
            {
                var sql = string.Empty;
                // Changes every DBInfo row with this key, not only the newest one.
                sql = string.Format("Update [DBInfo] set Value ={0} where Key = {1} ",
                    Version, Convert.ToInt32(key.ToString("d")));
                var errorMsg = string.Empty;
                SqlClass.ExecuteNoneQuery(sql, _objDBcon, null, null, ref errorMsg);
                result = errorMsg.Length == 0 ? true : false;
            }
            catch
            {
                // Ignored
            }

            return result;
        }

        /// <summary>
        ///     新增 Notify
        /// </summary>
        public bool InsertNotify(AirNotify info)
        {
            var sqlErrMsg = string.Empty;
            // Column names and values are built in two lists. Each entry starts with a comma, and
            // TrimStart strips the first one before formatting.
            var sqlHead
                = "INSERT OR IGNORE INTO [NotifyInfo] ( {0} ) VALUES ({1});";
            var sqlkey = new StringBuilder(100);
            var sqlValue = new StringBuilder(100);
            var sql = string.Empty;

            var sqlconn = SqlClass.CreateConnectionFromFile(strFileName);
            try
            {
                sqlkey.Length = 0;
                sqlValue.Length = 0;
                sqlkey.Append(",AppID");
                // AppID, Title, Content and AppInfo are stored encrypted. MsgID, DeviceID, PType
                // and PID are stored as plain escaped text.
                sqlValue.Append(",'" + Common.EncryptDES(info.ApkID, AirDB_SECURITY_KEY, AirDB_SECURITY_KEY) + "'");
                sqlkey.Append(",Title");
                sqlValue.Append(",'" + Common.EncryptDES(info.Title, AirDB_SECURITY_KEY, AirDB_SECURITY_KEY) + "'");
                sqlkey.Append(",Content");
                sqlValue.Append(",'" + Common.EncryptDES(info.Content, AirDB_SECURITY_KEY, AirDB_SECURITY_KEY) + "'");
                sqlkey.Append(",MsgID");
                sqlValue.Append(",'" + SqlEscape(info.MsgID) + "'");
                sqlkey.Append(",Date");
                // Date is stored as whole seconds since DateTime's zero value.
                sqlValue.Append(",'" + DateTimeToSqlBitInt(info.Date) + "'");
                sqlkey.Append(",DeviceID");
                sqlValue.Append(",'" + SqlEscape(info.Device.DeviceID) + "'");
                sqlkey.Append(",PType");
                sqlValue.Append(",'" + SqlEscape(info.PType) + "'");
                sqlkey.Append(",AppInfo");
                sqlValue.Append(",'" + Common.EncryptDES(info.AppInfo.ToString(), AirDB_SECURITY_KEY, AirDB_SECURITY_KEY) +
                                "'");
                sqlkey.Append(",PID");
                sqlValue.Append(",'" + SqlEscape(info.PID) + "'");
                sql += string.Format(sqlHead, sqlkey.ToString().TrimStart(','), sqlValue.ToString().TrimStart(','));

                // Because of INSERT OR IGNORE, a repeated MsgID inserts nothing and reports 0
                // rows, so PID is refreshed only for a newly stored row.
                if (SqlClass.ExecuteNoneQuery(sql, sqlconn, null, null, ref sqlErrMsg) > 0)
                    info.PID = GetPID(info.Title, info.Content);
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "InsertNotify");
            }

            // The private connection is closed here instead of in a finally block. Exceptions are
            // already caught above, so this line is still reached after a failure.
            if (sqlconn != null && sqlconn.State == ConnectionState.Open)
            {
                sqlconn.Close();
                sqlconn.Dispose();
                sqlconn = null;
            }

            sqlkey = null;
            sqlValue = null;


            // Success means no SQL error message. A notification ignored as a duplicate still
            // counts as success.
            if (sqlErrMsg.Length == 0)
                return true;
            return false;
        }

        private string GetPID(string title, string content)
        {
            var PID = string.Empty;
            // Matching the encrypted title and content relies on EncryptDES returning the same
            // text for the same input. Date DESC picks the most recent match.
            var dt = SqlClass.ExecuteSQL(
                string.Format("Select PID From NotifyInfo where Title='{0}' and Content ='{1}' Order by Date DESC Limit 0,1 ",
                    Common.EncryptDES(title, AirDB_SECURITY_KEY, AirDB_SECURITY_KEY),
                    Common.EncryptDES(content, AirDB_SECURITY_KEY, AirDB_SECURITY_KEY)), _objDBcon);
            if (dt != null && dt.Rows.Count > 0) PID = Common.GetValue(dt.Rows[0]["PID"], string.Empty);
            return PID;
        }

        /// <summary>
        ///     刪除 結果
        /// </summary>
        public bool DeleteNotify(string strId)
        {
            var result = false;
            try
            {
                var sqlErrMsg = string.Empty;
                var sql = string.Empty;
                // The id is passed as the @ID parameter rather than pasted into the SQL text.
                var strSqlHead = "DELETE FROM NotifyInfo  WHERE PID={0} ";

                sql += string.Format(strSqlHead, "@ID");

                SqlClass.ExecuteNoneQuery(sql, _objDBcon, new[] { new SqliteParameter("@ID", strId) }, null,
                    ref sqlErrMsg);
                // Returns from inside the try. The false in result is reached only when an
                // exception is thrown.
                return sqlErrMsg.Length == 0 ? true : false;
            }
            catch
            {
                // Ignored
            }

            return result;
        }

        public List<AirNotify> GetNotify(string deviceid)
        {
            var Notifys = new List<AirNotify>();
            var sql = "SELECT * FROM [NotifyInfo] {0} ORDER BY [Date] DESC";
            // "Where 1=1" lets the optional device filter be appended with a plain And. An empty
            // deviceid therefore returns every notification.
            var strWhere = new StringBuilder("Where 1=1 ");

            if (deviceid.Length > 0) strWhere.Append(string.Format(" And DeviceID= '{0}'", SqlEscape(deviceid)));

            // Newest first. Each row is decrypted by ConvertDrTonotify, with its device built from
            // the stored DeviceID.
            var Table = SqlClass.ExecuteSQL(string.Format(sql, strWhere.ToString()), _objDBcon);
            if (Table != null && Table.Rows.Count > 0)
                foreach (DataRow dr in Table.Rows)
                    Notifys.Add(ConvertDrTonotify(dr));

            return Notifys;
        }

        public Dictionary<string, AirNotify> GetBlacklistFromLocal(string accID, int state)
        {
            var dicNotify = new Dictionary<string, AirNotify>();
            try
            {
                // Only rows for this account with exactly this State are read. The account id has
                // its quotes doubled before being pasted in.
                var Table = SqlClass.ExecuteSQL(
                    string.Format("Select AppID,Title,State from [NotifyBlackList] where AccID = '{0}' And State = {1} ",
                        accID.Replace("'", "''"), state), _objDBcon);

                if (Table != null && Table.Rows.Count > 0)
                    foreach (DataRow dr in Table.Rows)
                    {
                        var apkdId = Common.GetValue(dr["AppID"], "");
                        var apkTitle = Common.GetValue(dr["Title"], "");
                        var intState = Common.GetValue(dr["State"], 0);
                        // Rows with an empty AppID are skipped. Decryption happens only for rows
                        // that are kept.
                        if (!string.IsNullOrEmpty(apkdId))
                        {
                            apkdId = Common.DecryptDES(apkdId, AirDB_SECURITY_KEY, AirDB_SECURITY_KEY);
                            apkTitle = Common.DecryptDES(apkTitle, AirDB_SECURITY_KEY, AirDB_SECURITY_KEY);
                            var info = new AirNotify(apkdId, apkTitle, null, true, intState);

                            // Keyed by the decrypted AppID. When two rows share an app, the first
                            // row returned wins.
                            if (!dicNotify.ContainsKey(apkdId))
                                dicNotify.Add(apkdId, info);
                        }
                    }
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "");
            }

            return dicNotify;
        }

        public Dictionary<string, AirNotify> GetBlacklistFromLocal(string accID)
        {
            var dicNotify = new Dictionary<string, AirNotify>();
            try
            {
                // Same as the overload above, but with no State filter and without passing State
                // into AirNotify.
                var Table = SqlClass.ExecuteSQL(
                    string.Format("Select AppID,Title from [NotifyBlackList] where AccID = '{0}' ", accID.Replace("'", "''")),
                    _objDBcon);
                if (Table != null && Table.Rows.Count > 0)
                    foreach (DataRow dr in Table.Rows)
                    {
                        var apkdId = Common.GetValue(dr["AppID"], "");
                        var apkTitle = Common.GetValue(dr["Title"], "");
                        if (!string.IsNullOrEmpty(apkdId))
                        {
                            apkdId = Common.DecryptDES(apkdId, AirDB_SECURITY_KEY, AirDB_SECURITY_KEY);
                            apkTitle = Common.DecryptDES(apkTitle, AirDB_SECURITY_KEY, AirDB_SECURITY_KEY);
                            var info = new AirNotify(apkdId, apkTitle, null, true);

                            if (!dicNotify.ContainsKey(apkdId))
                                dicNotify.Add(apkdId, info);
                        }
                    }
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "");
            }

            return dicNotify;
        }

        public bool RemoveAll(string deviceId)
        {
            var result = false;

            try
            {
                // True only when at least one row for that device was deleted. An empty match or
                // an error both give false.
                result = SqlClass.ExecuteNoneQuery(
                             string.Format("Delete From [NotifyInfo] where DeviceID = '{0}' ", SqlEscape(deviceId)), _objDBcon) > 0;
            }
            catch (Exception)
            {
            }

            return result;
        }

        public bool UpdateBlacklist(List<AirNotify> blackList, string accid, int state)
        {
            var sqlErrMsg = string.Empty;
            SqliteConnection _objDB = SqlClass.CreateConnectionFromFile(strFileName);
            try
            {
                // Clears only this account's rows with the given State before writing the new
                // list, so the list replaces them.
                SqlClass.ExecuteNoneQuery(
                    string.Format("Delete From [NotifyBlackList] where AccID = '{0}' And State = {1} ",
                        accid.Replace("'", "''"), state), _objDB, null, null, ref sqlErrMsg);
                if (blackList.Count > 0)
                {
                    var sqlHead = "INSERT OR IGNORE INTO [NotifyBlackList] (AccId,AppID,Title,State) VALUES ('{0}','{1}','{2}',{3});";
                    var strNotify = "";
                    // Entries with an empty ApkID are skipped. Each remaining entry becomes its
                    // own INSERT, all concatenated and sent in a single ExecuteNoneQuery call.
                    foreach (var info in blackList)
                        if (!string.IsNullOrEmpty(info.ApkID))
                            strNotify += string.Format(sqlHead, accid.Replace("'", "''"),
                                Common.EncryptDES(info.ApkID, AirDB_SECURITY_KEY, AirDB_SECURITY_KEY).Replace("'", "''"),
                                Common.EncryptDES(info.Title, AirDB_SECURITY_KEY, AirDB_SECURITY_KEY).Replace("'", "''"), state);
                    // An all-skipped list sends no insert, leaving the account's rows for this
                    // state deleted.
                    if (!string.IsNullOrEmpty(strNotify))
                        SqlClass.ExecuteNoneQuery(strNotify, _objDB, null, null, ref sqlErrMsg);
                }
            }
            catch
            {
            }

            if (_objDB != null && _objDB.State == ConnectionState.Open)
            {
                _objDB.Close();
                _objDB.Dispose();
                _objDB = null;
            }

            // sqlErrMsg is shared by the delete and the insert. It is the only thing checked, so
            // exceptions swallowed above still return true.
            if (sqlErrMsg.Length == 0)
                return true;
            return false;
        }

        public bool UpdateBlacklist(List<AirNotify> blackList, string accid)
        {
            var sqlErrMsg = string.Empty;
            SqliteConnection _objDB = SqlClass.CreateConnectionFromFile(strFileName);
            try
            {
                // Deletes every row for the account, whatever its State, before inserting.
                SqlClass.ExecuteNoneQuery(string.Format("Delete From [NotifyBlackList] where AccID = '{0}' ", accid.Replace("'", "''")),
                    _objDB, null, null, ref sqlErrMsg);
                // Every row written by this overload gets State 0.
                var sqlHead = "INSERT OR IGNORE INTO [NotifyBlackList] (AccId,AppID,Title,State) VALUES ('{0}','{1}','{2}',{3});";
                var strNotify = "";
                foreach (var info in blackList)
                    if (!string.IsNullOrEmpty(info.ApkID))
                        strNotify += string.Format(sqlHead, accid.Replace("'", "''"),
                            Common.EncryptDES(info.ApkID, AirDB_SECURITY_KEY, AirDB_SECURITY_KEY).Replace("'", "''"),
                            Common.EncryptDES(info.Title, AirDB_SECURITY_KEY, AirDB_SECURITY_KEY).Replace("'", "''"), 0);
                SqlClass.ExecuteNoneQuery(strNotify, _objDB, null, null, ref sqlErrMsg);
            }
            catch
            {
                // Ignored
            }

            if (_objDB != null && _objDB.State == ConnectionState.Open)
            {
                _objDB.Close();
                _objDB.Dispose();
                _objDB = null;
            }

            if (sqlErrMsg.Length == 0)
                return true;
            return false;
        }

        public bool InsertBlacklist(string apkId, string title)
        {
            var sqlErrMsg = string.Empty;
            var sqlHead
                = "INSERT OR IGNORE INTO [NotifyBlackList] ( {0} ) VALUES ({1});";
            var sqlkey = new StringBuilder(100);
            var sqlValue = new StringBuilder(100);
            var sql = string.Empty;

            // Rows added here carry no AccID, so the account filters in GetBlacklistFromLocal do
            // not match them.
            var sqlconn = SqlClass.CreateConnectionFromFile(strFileName);

            try
            {
                sqlkey.Length = 0;
                sqlValue.Length = 0;
                sqlkey.Append(",AppID");
                sqlValue.Append(",'" + Common.EncryptDES(apkId, AirDB_SECURITY_KEY, AirDB_SECURITY_KEY) + "'");
                sqlkey.Append(",Title");
                sqlValue.Append(",'" + Common.EncryptDES(title, AirDB_SECURITY_KEY, AirDB_SECURITY_KEY) + "'");
                sqlkey.Append(",State");
                // State is written as the integer 0.
                sqlValue.Append(",0");

                sql += string.Format(sqlHead, sqlkey.ToString().TrimStart(','), sqlValue.ToString().TrimStart(','));

                SqlClass.ExecuteNoneQuery(sql, sqlconn, null, null, ref sqlErrMsg);
            }
            catch
            {
                // Ignored
            }

            if (sqlconn != null && sqlconn.State == ConnectionState.Open)
            {
                sqlconn.Close();
                sqlconn.Dispose();
                sqlconn = null;
            }

            sqlkey = null;
            sqlValue = null;

            if (sqlErrMsg.Length == 0)
                return true;
            return false;
        }

        /// <summary>
        ///     取得 Notify
        /// </summary>
        public List<AirNotify> GetNotify(AirDevice device)
        {
            var Notifys = new List<AirNotify>();
            var sql = "SELECT * FROM [NotifyInfo] {0} ORDER BY [Date] DESC";
            var strWhere = new StringBuilder("Where 1=1 ");

            // Same filtering as the string overload. Each returned notification points to the same
            // device object that was passed in.
            if (device.DeviceID.Length > 0)
                strWhere.Append(string.Format(" And DeviceID= '{0}'", SqlEscape(device.DeviceID)));

            var Table = SqlClass.ExecuteSQL(string.Format(sql, strWhere.ToString()), _objDBcon);
            if (Table != null && Table.Rows.Count > 0)
                foreach (DataRow dr in Table.Rows)
                    Notifys.Add(ConvertDrTonotify(dr, device));

            return Notifys;
        }

        private AirNotify ConvertDrTonotify(DataRow value, AirDevice device = null)
        {
            // Fields are filled in order. An exception partway through returns the object with
            // only the fields set before it.
            var Notify = new AirNotify();

            try
            {
                Notify.PID = Common.GetValue(value["PID"], "");
                Notify.ApkID = Common.DecryptDES(Common.GetValue(value["AppID"], string.Empty), AirDB_SECURITY_KEY,
                    AirDB_SECURITY_KEY);
                Notify.Title = Common.DecryptDES(Common.GetValue(value["Title"], string.Empty), AirDB_SECURITY_KEY,
                    AirDB_SECURITY_KEY);
                Notify.Content = Common.DecryptDES(Common.GetValue(value["Content"], string.Empty), AirDB_SECURITY_KEY,
                    AirDB_SECURITY_KEY);
                Notify.MsgID = Common.GetValue(value["MsgID"], "");
                Notify.Date = SqlBitIntToDateTime(Common.GetValue(value["Date"], (long)0));
                var appinfoStr = Common.DecryptDES(Common.GetValue(value["AppInfo"], string.Empty), AirDB_SECURITY_KEY,
                    AirDB_SECURITY_KEY);
                // AppInfo is parsed only when decryption gives a non-empty string.
                if (!string.IsNullOrEmpty(appinfoStr)) Notify.ConvertAppInfo(appinfoStr);

                // With no device supplied, a new AirDevice is built that carries only the stored
                // DeviceID.
                var devices = device == null
                    ? new AirDevice { DeviceID = Common.GetValue(value["DeviceID"], string.Empty) }
                    : device;
                Notify.Device = devices;
                Notify.PType = Common.GetValue(value["PType"], string.Empty);
            }
            catch
            {
            }

            return Notify;
        }

        private long DateTimeToSqlBitInt(DateTime datetime)
        {
            // Seconds since DateTime's zero value, with the fraction truncated by the cast. For
            // example, 1.5 days past that value becomes 129600.
            return (long)datetime.Subtract(new DateTime()).TotalSeconds;
        }

        private DateTime SqlBitIntToDateTime(long bitTime)
        {
            // Reverses DateTimeToSqlBitInt by adding the stored seconds to DateTime's zero value.
            var datetime = new DateTime();
            return datetime.AddSeconds(bitTime);
        }

        private static string SqlEscape(string value)
        {
            // Null becomes an empty string, and each single quote is doubled, so it's becomes
            // it''s.
            return value == null ? string.Empty : value.Replace("'", "''");
        }
    }
}
