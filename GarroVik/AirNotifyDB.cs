/*
 * Keeps notifications and per-account blacklists in a local SQLite file, plus a DBInfo key/value
 * table that records the schema version. Instance builds a single object whose constructor moves
 * the file from the documents folder into the DB folder and calls Reload, which creates the file
 * and its tables if missing, opens the shared connection mConn and checks the stored version. Text
 * fields of notifications and blacklist entries are passed through EncryptDES, with the same
 * constant as both key and IV, before storage, and through DecryptDES when read back.
 * InsertNotify, UpdateBlacklist and InsertBlacklist open their own connection to the file, while
 * reads, deletes and DBInfo access use mConn. Dates are stored as whole seconds since
 * DateTime.MinValue.
 */
#region

using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Text;
using SeldeVia;
using Mono.Data.Sqlite;

#endregion

namespace GarroVik
{
    /// <summary>
    ///     数据库封装
    /// </summary>
    public class AirNotifyDB : IDisposable
    {
        /// <summary>
        ///     数据库文件地址
        /// </summary>
        private string mAirNotifyDbFile = Path.Combine(Folder.DocumentFolder, "AirNotify.db");

        /// <summary>
        ///     内部使用的加密常数
        /// </summary>
        private readonly string mDesKey = Common.DB_DES_KEY;

        /// <summary>
        ///     连接对象
        /// </summary>
        private SqliteConnection mConn;

        /// <summary>
        ///     数据库文件格式版本
        /// </summary>
        private Version mDbVersion;

        /// <summary>
        ///     私有构造函数
        /// </summary>
        private AirNotifyDB()
        {
            // The file used to live in the documents folder; the DB folder is now the preferred
            // location.
            var oldDbFile = Path.Combine(Folder.DocumentFolder, "AirNotify.db");
            var newDbFile = Path.Combine(Folder.DBFolder, "AirNotify.db");
            this.mAirNotifyDbFile = newDbFile;

            if (File.Exists(oldDbFile))
            {
                try
                {
                    // File.Move throws if the destination already exists or the source is locked,
                    // so a failure lands in the catch below.
                    File.Move(oldDbFile, newDbFile);
                }
                catch (Exception)
                {
                    // If the move failed and there is no file in the new place, keep using the old
                    // file. If a file already exists in the new place, it wins and the old one is
                    // left as it is.
                    if (!File.Exists(newDbFile))
                    {
                        this.mAirNotifyDbFile = oldDbFile;
                    }
                }
            }
            // Set before Reload because CreateDB writes this version and Check_DBVersion compares
            // against it.
            this.mDbVersion = new Version("0.9");
            // Runs before Reload, which may create the database file inside this folder.
            SeldeVia.Folder.CheckFolder(Folder.DBFolder);
            this.Reload();
        }

        /// <summary>
        ///     单例模式
        /// </summary>
        public static AirNotifyDB Instance
        {
            get
            {
                // Double-checked locking: the outer test avoids taking the lock once the object
                // exists, and the inner test stops two threads that both saw null from each
                // building an instance.
                if (instance == null)
                {
                    lock (locker)
                    {
                        if (instance == null)
                        {
                            instance = new AirNotifyDB();
                        }
                    }
                }
                return instance;
            }
        }

        /// <summary>
        ///     切断连接信息
        /// </summary>
        public void Dispose()
        {
            try
            {
                // Only an open connection is closed. mConn is cleared afterwards, so the singleton
                // stays usable only after Reload opens a new connection. Any error while closing
                // is swallowed.
                if ((this.mConn != null) && (this.mConn.State == ConnectionState.Open))
                {
                    this.mConn.Close();
                    this.mConn.Dispose();
                    this.mConn = null;
                }
            }
            catch
            {
            }
        }

        private void Check_DBVersion()
        {
            // Files created before DBInfo existed get the table here. CreateTable_DBInfo drops the
            // table first, so it is only called when the table is absent.
            if (!this.Check_DBInfo_Exist())
            {
                this.CreateTable_DBInfo(this.mConn);
            }
            // A missing version row reads as 0.9. That is never less than mDbVersion (also 0.9),
            // so no update runs in that case.
            if (this.Get_DBInfo_Version()
                    .CompareTo(this.mDbVersion) < 0)
            {
                // This is an UPDATE only, so it changes nothing when no version row exists yet.
                this.Update_DBInfo_Version(this.mDbVersion);
            }
        }

        /// <summary>
        ///     重新加载数据库文件
        /// </summary>
        public bool Reload()
        {
            bool blnRet = false;
            try
            {
                // A new file gets all tables and a version row before it is opened below.
                if (!File.Exists(this.mAirNotifyDbFile))
                {
                    this.CreateDB(this.mAirNotifyDbFile);
                }
                // Releases the previous shared connection before it is replaced, so Reload can be
                // called repeatedly.
                if ((this.mConn != null) && (this.mConn.State == ConnectionState.Open))
                {
                    this.mConn.Close();
                }
                this.mConn = SqlClass.CreateConnectionFromFile(this.mAirNotifyDbFile);
                this.Check_DBVersion();
                // Reached only if no step threw. The bool results of table creation and the
                // version update are not checked, so true means "no exception", not "schema
                // verified".
                blnRet = true;
            }
            catch
            {
            }
            return blnRet;
        }

        #region 创建数据表

        /// <summary>
        ///     创建DbInfo数据表
        /// </summary>
        private bool CreateTable_DBInfo(SqliteConnection conn)
        {
            // Drops any existing DBInfo first, so calling this on a populated file erases its
            // rows. keystate holds the numeric value of a DBInfoKey.
            string strRetMsg = string.Empty;
            string strSQL = @"
Drop Table IF Exists [DBInfo];
CREATE TABLE [DBInfo] ( 
[keystate] INTEGER,
[value] TEXT
);
";
            try
            {
                SqlClass.ExecuteNoneQuery(strSQL, conn, null, null, out strRetMsg);
                // Success is judged by SqlClass leaving the error message empty; an exception also
                // yields false.
                return string.IsNullOrEmpty(strRetMsg);
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        ///     创建Blacklist数据表
        /// </summary>
        private bool CreateTable_Blacklist(SqliteConnection conn)
        {
            string strRetMsg = string.Empty;
            // Each row ties an account (AccID) to an application (ApkID) with a title and a
            // numeric State. ApkID and Title are stored encrypted by the writers below.
            string strSQL = @"
 Drop Table IF Exists [Blacklist];
 CREATE TABLE [Blacklist](
 [ROWID] INTEGER PRIMARY KEY AUTOINCREMENT
,[AccID] TEXT
,[ApkID] TEXT
,[Title] TEXT
,[State] INTEGER
)";
            try
            {
                SqlClass.ExecuteNoneQuery(strSQL, conn, null, null, out strRetMsg);
                return string.IsNullOrEmpty(strRetMsg);
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        ///     创建AirNotify数据表
        /// </summary>
        private bool CreateTable_AirNotify(SqliteConnection conn)
        {
            string strRetMsg = string.Empty;
            // ApkID, Title, Content and AppInfo hold encrypted text. MsgDate holds seconds from
            // GetNumberTime, and IsRead starts at 0.
            string strSQL = @"
 Drop Table IF Exists [AirNotify];
 CREATE TABLE AirNotify(
 [ROWID] INTEGER PRIMARY KEY AUTOINCREMENT
,[ApkID] TEXT
,[Title] TEXT
,[Content] TEXT
,[MsgID] TEXT
,[MsgDate] INTEGER
,[MsgFrom] TEXT
,[PType] TEXT
,[AppInfo] TEXT
,[IsRead] INTEGER
)";
            try
            {
                SqlClass.ExecuteNoneQuery(strSQL, conn, null, null, out strRetMsg);
                return string.IsNullOrEmpty(strRetMsg);
            }
            catch
            {
                return false;
            }
        }

        private bool CreateDB(string path)
        {
            // Uses its own connection because Reload calls this before mConn is assigned for the
            // new file.
            bool blnRet = true;
            SqliteConnection conn = SqlClass.CreateConnectionFromFile(path);
            try
            {
                //创建数据表
                blnRet = blnRet && this.CreateTable_DBInfo(conn);
                // The && short-circuits, so once one table fails the later tables are not created
                // and the result stays false.
                blnRet = blnRet && this.CreateTable_AirNotify(conn);
                blnRet = blnRet && this.CreateTable_Blacklist(conn);
                // The version row is written whether or not the tables succeeded, and its result
                // does not affect the return value.
                this.Insert_DBInfo_Version(this.mDbVersion, conn);
            }
            catch
            {
                blnRet = false;
            }
            finally
            {
                // Closing here lets Reload then open the shared connection on the finished file.
                conn.Close();
            }
            return blnRet;
        }

        #endregion

        #region 关于版本信息

        private bool Check_DBInfo_Exist()
        {
            string tableName = string.Empty;
            string strSQL = @"
SELECT 
  name 
FROM 
  [sqlite_master] 
WHERE 
  type = 'table' AND 
  name = 'DBInfo' ;";
            // True when sqlite_master lists a table named DBInfo. The returned name itself is not
            // used.
            return SqlClass.CheckExistData(strSQL, this.mConn, out tableName);
        }

        private Version Get_DBInfo_Version()
        {
            // 0.9 is the default when no version has been stored.
            Version objRet = new Version("0.9");
            string tmp = this.Get_DBInfo(DBInfoKey.key_Version);
            if (tmp.Length > 0)
            {
                // A malformed stored string makes the Version constructor throw. Nothing here
                // catches it, so during Reload it makes Reload return false.
                objRet = new Version(tmp);
            }
            return objRet;
        }

        public string Get_DBInfo(DBInfoKey key)
        {
            string result = "";
            try
            {
                // ToString("d") gives the enum's underlying number as text, for example "1" for a
                // member whose value is 1, which is then matched against keystate.
                string strSQL = "Select value from [DBInfo] where keystate=" + Convert.ToInt32(key.ToString("d")) +
                                ";";
                DataTable dtInfo = SqlClass.ExecuteSQL(strSQL, this.mConn);
                if (dtInfo != null)
                {
                    if (dtInfo.Rows.Count > 0)
                    {
                        // Only the first matching row is read. An empty string means no row was
                        // found or the query failed.
                        result = dtInfo.Rows[0][0].ToString();
                    }
                }
            }
            catch
            {
            }
            return result;
        }

        private bool Insert_DBInfo_Version(Version ver, SqliteConnection conn)
        {
            // ToString(2) keeps major and minor only, so 0.9 is stored as "0.9".
            return this.Insert_DBInfo(DBInfoKey.key_Version, ver.ToString(2), conn);
        }

        public bool Insert_DBInfo(DBInfoKey key, string value)
        {
            // Passing null makes the private overload use the shared connection mConn.
            return this.Insert_DBInfo(key, value, null);
        }

        /// <summary>
        /// The conn parameter lets CreateDB write through the connection it is still holding. A
        /// null value means mConn.
        /// </summary>
        private bool Insert_DBInfo(DBInfoKey key, string value, SqliteConnection conn)
        {
            bool result = false;
            if (conn == null)
            {
                conn = this.mConn;
            }
            try
            {
                string errInfo = string.Empty;
                // A plain INSERT: calling it again for the same key adds a second row, and
                // Get_DBInfo reads only the first row returned.
                string strSQL = string.Format("INSERT INTO [DBInfo](keystate,value) VALUES({0},'{1}')",
                    Convert.ToInt32(key.ToString("d")), SqlText(value));
                SqlClass.ExecuteNoneQuery(strSQL, conn, null, null, out errInfo);
                result = errInfo.Length == 0;
            }
            catch
            {
            }
            return result;
        }

        private bool Update_DBInfo_Version(Version ver)
        {
            return this.Update_DBInfo(DBInfoKey.key_Version, ver.ToString(2));
        }

        private bool Update_DBInfo(DBInfoKey key, string value)
        {
            bool result = false;
            try
            {
                string errInfo = string.Empty;
                // The value is quote-escaped by SqlText; the key is written as its enum number.
                string strSQL = string.Format("UPDATE [DBInfo] SET  value= '{0}' where keystate= {1}", SqlText(value),
                    Convert.ToInt32(key.ToString("d")));
                SqlClass.ExecuteNoneQuery(strSQL, this.mConn, null, null, out errInfo);
                result = errInfo.Length == 0;
            }
            catch
            {
            }
            return result;
        }

        #endregion

        #region Notify的增删改查

        /// <summary>
        ///     添加一个通知
        /// </summary>
        public bool InsertNotify(AirNotify info)
        {
            string errinfo = string.Empty;
            string str = @"insert into [AirNotify]({0}) values({1});
";
            StringBuilder strfld = new StringBuilder(100);
            StringBuilder strVals = new StringBuilder(100);
            string strSql = string.Empty;
            // A fresh connection to the file is used for the insert instead of mConn. It is closed
            // after the try block.
            SqliteConnection conn = SqlClass.CreateConnectionFromFile(this.mAirNotifyDbFile);
            try
            {
                strfld.Length = 0;
                strVals.Length = 0;
                //应用程序包
                strfld.Append(",ApkID");
                // EncryptDES is called with the same constant as key and IV, and DecryptDES in
                // InitTaskFromDataRow reverses it the same way.
                strVals.Append(",'" + Common.EncryptDES(info.ApkID, this.mDesKey, this.mDesKey) + "'");
                //标题
                strfld.Append(",Title");
                strVals.Append(",'" + Common.EncryptDES(info.Title, this.mDesKey, this.mDesKey) + "'");
                //内容
                strfld.Append(",Content");
                strVals.Append(",'" + Common.EncryptDES(info.Content, this.mDesKey, this.mDesKey) + "'");
                //消息唯一识别码
                strfld.Append(",MsgID");
                strVals.Append(",'" + SqlText(info.MsgID) + "'");
                //发出通知时间
                strfld.Append(",MsgDate");
                // The seconds value is quoted, but the column's INTEGER affinity makes SQLite
                // store numeric text as an integer, so ordering by MsgDate stays numeric.
                strVals.Append(",'" + this.GetNumberTime(info.Date) + "'");
                //来自设备码
                strfld.Append(",MsgFrom");
                strVals.Append(",'" + SqlText(info.Device.DeviceID) + "'");
                //数据包类型
                strfld.Append(",PType");
                strVals.Append(",'" + SqlText(info.PType) + "'");
                //应用程序信息
                strfld.Append(",AppInfo");
                // AppInfo is serialised with ToString before encryption. Reading rebuilds it
                // through ConvertAppInfo.
                strVals.Append(",'" + Common.EncryptDES(info.AppInfo.ToString(), this.mDesKey, this.mDesKey) + "'");
                //bool isRead
                strfld.Append(",IsRead");
                // New notifications are always stored as unread.
                strVals.Append(",0");

                // Every field and value was appended with a leading comma, and TrimStart removes
                // only the first, so ",ApkID,Title" becomes "ApkID,Title".
                strSql += string.Format(str, strfld.ToString()
                    .TrimStart(','), strVals.ToString()
                    .TrimStart(','));
                // Only when a row was written is the new ROWID looked up and stored back into the
                // caller's object. The lookup goes through mConn, not this connection.
                if (SqlClass.ExecuteNoneQuery(strSql, conn, null, null, out errinfo) > 0)
                {
                    info.PID = this.GetLastInsertNotifyId(info.Title, info.Content);
                }
            }
            catch (Exception ex)
            {
                // Exceptions are logged and do not change errinfo, so the result below reflects
                // only the message reported by ExecuteNoneQuery.
                Log.Warning(ex, "AirNotifyDB.InsertNotify");
            }
            if ((conn != null) && (conn.State == ConnectionState.Open))
            {
                conn.Close();
                conn.Dispose();
                conn = null;
            }
            strfld = null;
            strVals = null;
            // False only when SqlClass reported an error message. A caught exception before that
            // point still returns true.
            if (errinfo.Length != 0)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        ///     获取最后插入的数据的ID
        /// </summary>
        private string GetLastInsertNotifyId(string title, string content)
        {
            string strRetID = string.Empty;
            // Title and content are encrypted again and compared with the stored text. This finds
            // the row only if EncryptDES gives the same output for the same input under the fixed
            // key and IV.
            DataTable dt = SqlClass.ExecuteSQL(
                string.Format(
                    "SELECT ROWID FROM [AirNotify] where Title='{0}' and Content='{1}' order by MsgDate desc limit 1;",
                    SeldeVia.Common.EncryptDES(title, this.mDesKey, this.mDesKey),
                    SeldeVia.Common.EncryptDES(content, this.mDesKey, this.mDesKey)), this.mConn);
            if (dt != null)
            {
                if (dt.Rows.Count > 0)
                {
                    strRetID = SeldeVia.Common.GetValue(dt.Rows[0]["ROWID"], string.Empty);
                }
            }
            return strRetID;
        }

        /// <summary>
        ///     彻底删除一个
        /// </summary>
        public bool DeleteNotify(string strId)
        {
            bool result = false;
            try
            {
                string errinfo = string.Empty;
                string strSql = string.Empty;
                string str = "DELETE FROM [AirNotify] where ROWID=@id;";
                strSql += str;
                // The id is bound as a parameter rather than built into the SQL text.
                SqliteParameter[] parameters = new SqliteParameter[] { new SqliteParameter("@id", strId) };
                SqlClass.ExecuteNoneQuery(strSql, this.mConn, parameters, null, out errinfo);
                // True when no error is reported, including when no row had that ROWID.
                result = errinfo.Length == 0;
            }
            catch
            {
            }
            return result;
        }

        /// <summary>
        ///     获取所有通知
        /// </summary>
        public List<AirNotify> GetNotify(string deviceid)
        {
            List<AirNotify> result = new List<AirNotify>();
            string str = "SELECT * FROM [AirNotify] {0} order by MsgDate desc;";
            // "1=1" gives a valid WHERE clause, so the optional device filter can always be
            // appended with AND.
            StringBuilder strWhere = new StringBuilder(@"WHERE 1=1 ");
            // An empty id returns notifications from every device. A null id throws here, because
            // nothing in this method catches it.
            if (deviceid.Length > 0)
            {
                strWhere.Append(string.Format(" AND MsgFrom='{0}'", SqlText(deviceid)));
            }
            DataTable dt = SqlClass.ExecuteSQL(string.Format(str, strWhere.ToString()), this.mConn);
            if (dt != null)
            {
                if (dt.Rows.Count > 0)
                {
                    foreach (DataRow dr in dt.Rows)
                    {
                        // With no device given, each row gets its own AirDevice holding only the
                        // MsgFrom id.
                        result.Add(this.InitTaskFromDataRow(dr, null));
                    }
                }
            }
            return result;
        }

        /// <summary>
        ///     获取黑名单
        /// </summary>
        public Dictionary<string, AirNotify> GetBlacklistFromLocal(string accID, int state)
        {
            Dictionary<string, AirNotify> dict = new Dictionary<string, AirNotify>();
            try
            {
                // Only the account id is escaped. State is an int and goes in as a number, so only
                // rows with exactly that state are returned.
                DataTable dt =
                    SqlClass.ExecuteSQL(string.Format("SELECT * FROM [Blacklist] Where AccID = '{0}' And (State = {1});", accID.Replace("'", "''"), state), this.mConn);
                if (dt != null)
                {
                    if (dt.Rows.Count > 0)
                    {
                        foreach (DataRow dr in dt.Rows)
                        {
                            string apkid = SeldeVia.Common.GetValue(dr["ApkID"], "");
                            string title = SeldeVia.Common.GetValue(dr["Title"], "");
                            int st = SeldeVia.Common.GetValue(dr["State"], 0);

                            // Rows without a stored ApkID are skipped before decryption.
                            if (string.IsNullOrEmpty(apkid))
                            {
                                continue;
                            }
                            apkid = SeldeVia.Common.DecryptDES(apkid, this.mDesKey, this.mDesKey);
                            title = SeldeVia.Common.DecryptDES(title, this.mDesKey, this.mDesKey);

                            AirNotify item = new AirNotify(apkid, title, null, true, st);
                            // Keyed by the decrypted ApkID, so when two rows share one, the first
                            // row read is kept.
                            if (!dict.ContainsKey(apkid))
                            {
                                dict.Add(apkid, item);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // On any failure, whatever had been collected so far is returned, possibly an
                // empty dictionary.
                Log.Warning(ex, "AirNotifyDB.GetBlacklistFromLocal");
            }
            return dict;
        }

        public Dictionary<string, AirNotify> GetBlacklistFromLocal(string accID)
        {
            Dictionary<string, AirNotify> dict = new Dictionary<string, AirNotify>();
            try
            {
                DataTable dt =
                    SqlClass.ExecuteSQL(
                        string.Format(
                            "SELECT * FROM [Blacklist] Where AccID = '{0}' And (State = 0 Or State = 1);",
                            accID.Replace("'", "''")), this.mConn);
                if (dt != null)
                {
                    if (dt.Rows.Count > 0)
                    {
                        foreach (DataRow dr in dt.Rows)
                        {
                            string apkid = SeldeVia.Common.GetValue(dr["ApkID"], "");
                            string title = SeldeVia.Common.GetValue(dr["Title"], "");

                            if (string.IsNullOrEmpty(apkid))
                            {
                                continue;
                            }
                            apkid = SeldeVia.Common.DecryptDES(apkid, this.mDesKey, this.mDesKey);
                            title = SeldeVia.Common.DecryptDES(title, this.mDesKey, this.mDesKey);

                            AirNotify item = new AirNotify(apkid, title, null, true);
                            if (!dict.ContainsKey(apkid))
                            {
                                dict.Add(apkid, item);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "AirNotifyDB.GetBlacklistFromLocal");
            }
            return dict;
        }

        /// <summary>
        ///     删除所有内容
        /// </summary>
        public bool RemoveAll(string deviceId)
        {
            bool result = false;
            try
            {
                // Uses the overload that returns the affected row count, so the result is false
                // when the device had no notifications as well as on error.
                result =
                    SqlClass.ExecuteNoneQuery(
                        string.Format("DELETE FROM [AirNotify] Where MsgFrom ='{0}';", SqlText(deviceId)),
                        this.mConn) > 0;
            }
            catch (Exception)
            {
            }
            return result;
        }

        /// <summary>
        ///     更新黑名单
        /// </summary>
        public bool UpdateBlacklist(List<AirNotify> blackList, string accid, int state)
        {
            string errinfo = string.Empty;
            SqliteConnection conn = SqlClass.CreateConnectionFromFile(this.mAirNotifyDbFile);
            try
            {
                // Replaces the account's entries for one state: the old rows are deleted first,
                // then the list is inserted on the same private connection.
                string strSql = string.Format("delete from [Blacklist] where AccID = '{0}' And State = {1};\r\n", accid.Replace("'","''"), state);
                SqlClass.ExecuteNoneQuery(strSql, conn, null, null, out errinfo);

                // An empty list leaves the account with no rows for this state.
                if (blackList.Count > 0)
                {
                    string str =
                        "insert into [Blacklist](AccID,ApkID,Title,State) values('{0}','{1}','{2}',{3});\r\n";
                    string strVals = "";
                    foreach (AirNotify info in blackList)
                    {
                        if (string.IsNullOrEmpty(info.ApkID))
                        {
                            continue;
                        }
                        // All INSERT statements are concatenated and sent in one call. Here the
                        // encrypted text is also quote-escaped, and entries without an ApkID are
                        // skipped.
                        strVals += string.Format(str, accid.Replace("'", "''"), Common.EncryptDES(info.ApkID, this.mDesKey, this.mDesKey).Replace("'", "''"), Common.EncryptDES(info.Title, this.mDesKey, this.mDesKey).Replace("'", "''"), state);
                    }
                    if (!string.IsNullOrEmpty(strVals))
                    {
                        // This reuses errinfo, so the delete's message is overwritten whenever an
                        // insert runs.
                        SqlClass.ExecuteNoneQuery(strVals, conn, null, null, out errinfo);
                    }
                }
            }
            catch
            {
            }
            if ((conn != null) && (conn.State == ConnectionState.Open))
            {
                conn.Close();
                conn.Dispose();
                conn = null;
            }
            // The result reflects only the last statement sent: the insert batch if there was one,
            // otherwise the delete.
            if (errinfo.Length != 0)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        ///     更新黑名单
        /// </summary>
        public bool UpdateBlacklist(List<AirNotify> blackList, string accid)
        {
            string errinfo = string.Empty;
            SqliteConnection conn = SqlClass.CreateConnectionFromFile(this.mAirNotifyDbFile);
            try
            {
                // The same replace-by-delete-then-insert as above, with the state fixed at 0.
                string strSql = string.Format("delete from [Blacklist] where AccID = '{0}' And State = 0;\r\n", accid.Replace("'", "''"));
                SqlClass.ExecuteNoneQuery(strSql, conn, null, null, out errinfo);

                string str =
                    "insert into [Blacklist](AccID,ApkID,Title,State) values('{0}','{1}','{2}',{3});\r\n";
                string strVals = "";
                foreach (AirNotify info in blackList)
                {
                    if (string.IsNullOrEmpty(info.ApkID))
                    {
                        continue;
                    }
                    strVals += string.Format(str, accid.Replace("'", "''"), Common.EncryptDES(info.ApkID, this.mDesKey, this.mDesKey).Replace("'", "''"), Common.EncryptDES(info.Title, this.mDesKey, this.mDesKey).Replace("'", "''"), 0);
                }
                // Called even when every entry was skipped and strVals is empty. Its message
                // replaces the delete's message in errinfo.
                SqlClass.ExecuteNoneQuery(strVals, conn, null, null, out errinfo);
            }
            catch
            {
            }
            if ((conn != null) && (conn.State == ConnectionState.Open))
            {
                conn.Close();
                conn.Dispose();
                conn = null;
            }
            if (errinfo.Length != 0)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        ///     写入电脑端的黑名单信息
        /// </summary>
        public bool InsertBlacklist(string apkId, string title)
        {
            // Rows written here get State 0 and no AccID, so AccID stays NULL. The AccID = '...'
            // filters in GetBlacklistFromLocal and the UpdateBlacklist deletes never match NULL.
            string errinfo = string.Empty;
            string str = @"insert into [Blacklist]({0}) values({1});
";
            StringBuilder strfld = new StringBuilder(100);
            StringBuilder strVals = new StringBuilder(100);
            string strSql = string.Empty;
            SqliteConnection conn = SqlClass.CreateConnectionFromFile(this.mAirNotifyDbFile);
            try
            {
                strfld.Length = 0;
                strVals.Length = 0;
                //应用程序包
                strfld.Append(",ApkID");
                strVals.Append(",'" + Common.EncryptDES(apkId, this.mDesKey, this.mDesKey) + "'");
                //标题
                strfld.Append(",Title");
                strVals.Append(",'" + Common.EncryptDES(title, this.mDesKey, this.mDesKey) + "'");
                //状态
                strfld.Append(",State");
                strVals.Append(",0");

                strSql += string.Format(str, strfld.ToString()
                    .TrimStart(','), strVals.ToString()
                    .TrimStart(','));
                // The outcome comes only from errinfo; a caught exception still returns true.
                SqlClass.ExecuteNoneQuery(strSql, conn, null, null, out errinfo);
            }
            catch
            {
            }
            if ((conn != null) && (conn.State == ConnectionState.Open))
            {
                conn.Close();
                conn.Dispose();
                conn = null;
            }
            strfld = null;
            strVals = null;
            if (errinfo.Length != 0)
            {
                return false;
            }
            return true;
        }

        public List<AirNotify> GetNotify(AirDevice device)
        {
            List<AirNotify> result = new List<AirNotify>();
            string str = "SELECT * FROM [AirNotify] {0} order by MsgDate desc;";
            StringBuilder strWhere = new StringBuilder(@"WHERE 1=1 ");
            // device must not be null. An empty DeviceID returns notifications from all devices.
            if (device.DeviceID.Length > 0)
            {
                strWhere.Append(string.Format(" AND MsgFrom='{0}'", SqlText(device.DeviceID)));
            }
            DataTable dt = SqlClass.ExecuteSQL(string.Format(str, strWhere.ToString()), this.mConn);
            if (dt != null)
            {
                if (dt.Rows.Count > 0)
                {
                    foreach (DataRow dr in dt.Rows)
                    {
                        // Every returned item references this same device object, whatever its
                        // row's MsgFrom.
                        result.Add(this.InitTaskFromDataRow(dr, device));
                    }
                }
            }
            return result;
        }

        /// <summary>
        ///     从表格的DataRow初始化一条Task
        /// </summary>
        private AirNotify InitTaskFromDataRow(DataRow dr, AirDevice device)
        {
            // Created before the try, so a row that fails part-way still yields an object with the
            // fields filled so far.
            AirNotify objRet = new AirNotify();

            try
            {
                // "0" stands in when the row has no ROWID value.
                objRet.PID = SeldeVia.Common.GetValue(dr["ROWID"], "0");
                objRet.ApkID = SeldeVia.Common.DecryptDES(SeldeVia.Common.GetValue(dr["ApkID"], string.Empty), this.mDesKey,
                    this.mDesKey);
                objRet.Title = SeldeVia.Common.DecryptDES(SeldeVia.Common.GetValue(dr["Title"], string.Empty), this.mDesKey,
                    this.mDesKey);
                objRet.Content = SeldeVia.Common.DecryptDES(SeldeVia.Common.GetValue(dr["Content"], string.Empty), this.mDesKey,
                    this.mDesKey);
                objRet.MsgID = SeldeVia.Common.GetValue(dr["MsgID"], string.Empty);
                // GetNormalTime reverses GetNumberTime. Sub-second parts were already dropped when
                // the value was stored.
                objRet.Date = this.GetNormalTime(SeldeVia.Common.GetValue(dr["MsgDate"], (long) 0));
                string appInfo = SeldeVia.Common.DecryptDES(SeldeVia.Common.GetValue(dr["AppInfo"], string.Empty), this.mDesKey,
                    this.mDesKey);
                // An empty AppInfo leaves the object's AppInfo as the default constructor set it.
                if (!string.IsNullOrEmpty(appInfo))
                {
                    objRet.ConvertAppInfo(appInfo);
                }
                // A device supplied by the caller takes precedence over the stored MsgFrom id.
                objRet.Device = device ?? new AirDevice {DeviceID = SeldeVia.Common.GetValue(dr["MsgFrom"], string.Empty)};
                objRet.PType = SeldeVia.Common.GetValue(dr["PType"], string.Empty);
            }
            catch
            {
            }
            return objRet;
        }

        /// <summary>
        ///     获取时间距离0001年1月1日的秒数
        /// </summary>
        private long GetNumberTime(DateTime dt)
        {
            // For example, 0001-01-02 00:00:00 gives 86400. The cast drops fractional seconds.
            // Present-day dates give about 6.4e10, well within a long. DateTime.Kind is not taken
            // into account.
            return (long) dt.Subtract(DateTime.MinValue)
                .TotalSeconds;
        }

        private DateTime GetNormalTime(long seconds)
        {
            DateTime r = DateTime.MinValue;
            // Adding the stored seconds back onto DateTime.MinValue rebuilds the value written by
            // GetNumberTime, to the whole second.
            return r.AddSeconds(seconds);
        }

        /// <summary>
        ///     转义SQL字符串中的单引号
        /// </summary>
        private static string SqlText(string value)
        {
            // Null becomes an empty string, and each single quote is doubled so that, for example,
            // O'Neil becomes O''Neil inside a quoted SQL literal.
            return (value ?? string.Empty).Replace("'", "''");
        }

        #endregion

        #region 私有成员

        /// <summary>
        ///     单例静态声明
        /// </summary>
        private static AirNotifyDB instance = null;

        /// <summary>
        ///     单例锁
        /// </summary>
        private static readonly object locker = new object();

        #endregion
    }
}
