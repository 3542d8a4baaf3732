/*
 * Keeps messages in a SQLite file through one shared instance. The constructor picks the database
 * path, moving an older file from the document folder into the DB folder. Reload then creates the
 * file with its DBInfo and msgs tables if it is missing, opens the shared connection and brings
 * the stored version up to the code's version. InsertMsg opens a fresh connection on each call,
 * while reads, deletes and version bookkeeping go through the shared _db. Message content and
 * non-empty tags are DES-encrypted before storage and decrypted when rows are read back, and dates
 * are stored as whole seconds counted from DateTime.MinValue.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Text;
using Mono.Data.Sqlite;
using SeldeVia;

namespace GarroVik
{
    public class AirMsgDB : IDisposable
    {
        /// <summary>
        /// Final path in use: the DB-folder location, or the old document-folder location if moving
        /// the file there failed and nothing exists at the new place.
        /// </summary>
        private string _DB_Path;
        private SqliteConnection _db;
        /// <summary>
        /// Version the code expects; _Create_DB writes it into a new file and CheckDBVersion raises
        /// an older stored value to it.
        /// </summary>
        private Version _db_version;
        /// <summary>
        /// Passed as both the key and the IV argument to every EncryptDES and DecryptDES call, so
        /// stored rows can only be read back with the same value.
        /// </summary>
        private readonly string _DES_KEY;

        static AirMsgDB _instance = null;
        static readonly object padlock = new object();
        /// <summary>
        /// Double-checked locking: the outer test skips the lock once an instance exists, and the
        /// inner test stops two threads that both saw null from building two instances. The first
        /// access runs the constructor, which calls Reload and opens the database.
        /// </summary>
        public static AirMsgDB Instance
        {
            get
            {
                if (_instance == null)
                {
                    lock (padlock)
                    {
                        if (_instance == null)
                        {
                            _instance = new AirMsgDB();
                        }
                    }
                }
                return _instance;
            }
        }

        private AirMsgDB()
        {
            _DB_Path = Path.Combine(Folder.DocumentFolder, "message.db");
            this._DES_KEY = Common.DB_DES_KEY;
            String before = Path.Combine(Folder.DocumentFolder, "message.db");
            String after = Path.Combine(Folder.DBFolder, "message.db");
            // The second assignment wins, so the DB folder is the default target; the fallback
            // below can switch back.
            _DB_Path = after;
            if (File.Exists(before))
            {
                try
                {
                    // If the move throws, for example because a file already sits at the target,
                    // the new path is kept only when a file exists there; otherwise the old file
                    // stays in use where it is.
                    File.Move(before, after);
                }
                catch (Exception)
                {
                    if (!File.Exists(after))
                        _DB_Path = before;
                }
            }
            _db_version = new Version("0.0.0.1");
            Folder.CheckFolder(Folder.DBFolder);
            Reload();
        }

        /// <summary>
        /// Only the shared connection is closed, and errors are swallowed; the static instance
        /// stays set, so later Instance calls return this object and need Reload to reopen.
        /// </summary>
        public void Dispose()
        {
            try
            {
                if (_db != null && _db.State == ConnectionState.Open)
                {
                    _db.Close();
                }
            }
            catch
            {
            }
        }

        #region [DB Func]
        // 检查版本: 1. 检查db数据表是否存在; 2. 检查db数据版本好;
        private void CheckDBVersion()
        {
            // 1. 检查db数据表是否存在;
            if (!_CheckTableExist())
            {
                // The query matches any table, not DBInfo by name, so this branch is for a file
                // that reports no tables.
                _Create_TableInfo(_db);
            }

            // 2. 检查db数据版本号;
            Version dbver = _Get_DBVersion();
            if (dbver.CompareTo(_db_version) < 0)
            {
                // 更新数据库版本号
                _UpdateDBVersion(_db_version);
            }
        }

        /// <summary>
        /// 重新加载数据库
        /// </summary>
        /// <returns>false：失败；true：成功</returns>
        public Boolean Reload()
        {
            // Any exception leaves bRet false; _db may then be closed, unchanged or newly opened
            // depending on which step failed.
            Boolean bRet = false;
            try
            {
                // 1. 检查数据库是否存在
                if (!File.Exists(_DB_Path))
                {// 创建数据库文件 和 表 并 插入 版本号
                    _Create_DB(_DB_Path);
                }
                // 2. 检查并重新建立连接;
                if (_db != null && _db.State == ConnectionState.Open)
                {
                    // The old handle is closed before being replaced, so a reload does not leave
                    // two open connections to the file.
                    _db.Close();
                }
                _db = SqlClass.CreateConnectionFromFile(this._DB_Path);
                // 3. 检查数据库版本信息
                CheckDBVersion();
                // 4. 返回 true: 成功；  false: 失败
                bRet = true;
            }
            catch
            {
            }
            return bRet;
        }

        // 创建 DBInfo 表
        private Boolean _Create_TableInfo(SqliteConnection conn)
        {
            // Key is the unique primary key, so a second insert for the same key fails; changing a
            // value goes through _UpdateDBInfo instead.
            String sql = "CREATE TABLE [DBInfo] ([Key] INT NOT NULL UNIQUE, [value] VARCHAR, PRIMARY KEY ([Key]))";
            try
            {
                string errMsg = string.Empty;
                SqlClass.ExecuteNoneQuery(sql, conn, null, null, out errMsg);

                // Success is judged only by an empty errMsg; an exception also counts as failure.
                return string.IsNullOrEmpty(errMsg);
            }
            catch
            {
                return false;
            }
        }

        // 创建 device messages 表
        private Boolean _Create_TableDevMsgs(SqliteConnection conn)
        {
            // Column names are bracketed because FROM is an SQL keyword; DATE holds the seconds
            // produced by DateTimeToTimestamp.
            String sql = "CREATE TABLE [msgs]" +
                "(" +
                "[Id]  INTEGER PRIMARY KEY AUTOINCREMENT," +
                "[PTYPE]  TEXT," +
                "[FROM]	  TEXT," +
                "[ACCOUNT]	  TEXT," +
                "[CONTENT]     TEXT," +
                "[TAG] TEXT," +
                "[DATE] INTEGER" +
                ");";
            try
            {
                string errMsg = string.Empty;
                SqlClass.ExecuteNoneQuery(sql, conn, null, null, out errMsg);

                return string.IsNullOrEmpty(errMsg);
            }
            catch
            {
                return false;
            }
        }

        // 创建 数据库 及 表
        private Boolean _Create_DB(String fileName)
        {
            Boolean bRet = true;
            SqliteConnection conn = SqlClass.CreateConnectionFromFile(fileName);
            try
            {
                // The && short-circuits: if DBInfo creation fails, the msgs table is not
                // attempted, but the version insert below still runs and its result is ignored.
                bRet = bRet && _Create_TableInfo(conn);
                bRet = bRet && _Create_TableDevMsgs(conn);

                // 插入相关版本号等信息
                _Insert_DBVersion(this._db_version, conn);
            }
            catch
            {
                bRet = false;
            }
            finally
            {
                // This temporary connection is always closed; Reload opens the shared one only
                // after creation.
                conn.Close();
            }
            return bRet;
        }

        // 判断数据表是否存在
        private Boolean _CheckTableExist()
        {
            string errMsg = string.Empty;
            return SqlClass.CheckExistData("SELECT name FROM SQLITE_MASTER WHERE TYPE = 'table'", _db, out errMsg);
        }

        // 读取 【数据库版本号】
        private Version _Get_DBVersion()
        {
            Version ver = new Version("0.0.0.1");
            String sVersion = Get_DBInfo(DBInfoKey.key_Version);
            if (sVersion.Length > 0)
            {
                ver = new Version(sVersion);
            }
            return ver;
        }

        public String Get_DBInfo(DBInfoKey key)
        {
            String str = "";
            try
            {
                // ToString("D") yields the enum's numeric value; SQLite applies the INT column's
                // affinity to the quoted literal, so it still matches the integer key.
                DataTable dt = SqlClass.ExecuteSQL(String.Format("select value from DBInfo where Key = '{0}'", Convert.ToInt32(key.ToString("D"))), _db);
                if (dt != null && dt.Rows.Count > 0)
                {
                    // Only the first column of the first row is read.
                    str = dt.Rows[0][0].ToString();
                }
            }
            catch
            {
            }
            return str;
        }

        // 插入动作
        private Boolean _Insert_DBVersion(Version ver, SqliteConnection conn)
        {
            return _Insert_DBInfo(DBInfoKey.key_Version, ver.ToString(2), conn);
        }

        public Boolean Insert_DBInfo(DBInfoKey key, String value)
        {
            return _Insert_DBInfo(key, value, null);
        }

        private Boolean _Insert_DBInfo(DBInfoKey key, String value, SqliteConnection conn)
        {
            Boolean bRet = false;
            // A null conn means the shared _db; _Create_DB passes its own connection because _db
            // is not open yet at that point.
            conn = conn ?? _db;

            try
            {
                string errMsg = string.Empty;
                SqlClass.ExecuteNoneQuery(String.Format("insert into DBInfo (Key, value) values ({0}, '{1}')", Convert.ToInt32(key.ToString("D")), _Escape(value)), conn, null, null, out errMsg);

                bRet = (errMsg.Length > 0 ? false : true);
            }
            catch
            {
            }
            return bRet;
        }

        // 更新动作
        private Boolean _UpdateDBVersion(Version ver)
        {
            return _UpdateDBInfo(DBInfoKey.key_Version, ver.ToString(2));
        }

        private Boolean _UpdateDBInfo(DBInfoKey key, String value)
        {
            Boolean bRet = false;
            try
            {
                string errMsg = string.Empty;
                SqlClass.ExecuteNoneQuery(String.Format("Update DBInfo Set value = '{0}' where Key = {1}", _Escape(value), Convert.ToInt32(key.ToString("D"))), _db, null, null, out errMsg);

                bRet = (errMsg.Length > 0 ? false : true);
            }
            catch
            {
            }
            return bRet;
        }

        // 转义 SQL 字符串中的单引号
        private static String _Escape(String value)
        {
            // Doubles single quotes so a value can sit inside a '...' literal; null passes through
            // and, once concatenated between quotes, becomes an empty literal.
            return value == null ? null : value.Replace("'", "''");
        }
        #endregion

        #region [插入]
        /// <summary>
        /// Writes one row through its own connection, which is closed afterwards; the result
        /// depends only on errMsg from the insert.
        /// </summary>
        public Boolean InsertMsg(AirMsgBase info)
        {
            string errMsg = string.Empty;
            String sql = "insert into msgs ({0}) values ({1})";
            StringBuilder strField = new StringBuilder(100);
            StringBuilder strValue = new StringBuilder(100);
            string strSql = string.Empty;

            SqliteConnection lite_Con = SqlClass.CreateConnectionFromFile(_DB_Path);
            try
            {
                strField.Length = 0;
                strValue.Length = 0;

                strField.Append("[FROM]");
                strValue.Append("'" + _Escape(info.From) + "'");

                strField.Append(",PTYPE");
                strValue.Append("'" + _Escape(info.PType) + "'");

                strField.Append(",ACCOUNT");
                strValue.Append("'" + _Escape(info.AccountID) + "'");

                strField.Append(",CONTENT");
                // Content is escaped after encryption, since the encrypted text is what goes into
                // the quoted literal.
                strValue.Append("'" + _Escape(Common.EncryptDES(info.Content, _DES_KEY, _DES_KEY)) + "'");

                strField.Append(",TAG");
                // An empty tag is stored as '' without encryption; _ReadMsg still passes that ''
                // to DecryptDES.
                strValue.Append("'" + ((!info.Tag.IsEmpty()) ? _Escape(Common.EncryptDES(info.Tag, _DES_KEY, _DES_KEY)) : "") + "'");

                strField.Append(",DATE");
                // The seconds value is quoted, and the INTEGER column's affinity stores it as a
                // number; a date one day after DateTime.MinValue gives 86400.
                strValue.Append("'" + DateTimeToTimestamp(info.Date) + "'");

                strSql += string.Format(sql, strField.ToString().TrimStart(','), strValue.ToString().TrimStart(','));
                SqlClass.ExecuteNoneQuery(strSql, lite_Con, null, null, out errMsg);
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "SQL error");
            }
            // Closed and disposed only if still open.
            if (lite_Con != null && lite_Con.State == ConnectionState.Open)
            {
                lite_Con.Close();
                lite_Con.Dispose();
                lite_Con = null;
            }
            strField = null;
            strValue = null;
            return errMsg.Length == 0 ? true : false;
        }
        #endregion

        public Boolean DeleteMsg(String strId)
        {
            Boolean bRet = false;
            try
            {
                string errMsg = string.Empty;
                String sql = "Delete from msgs where Id = {0}";
                long id;
                // A non-numeric id returns false without touching the database, and the parsed
                // long keeps the WHERE clause numeric.
                if (!long.TryParse(strId, out id))
                {
                    return bRet;
                }
                SqlClass.ExecuteNoneQuery(string.Empty + string.Format(sql, id), _db, null, null, out errMsg);

                return errMsg.Length == 0 ? true : false;
            }
            catch
            {
            }
            return bRet;
        }

        public List<AirMsgBase> GetAllMsg(String accountId)
        {
            List<AirMsgBase> list = new List<AirMsgBase>();

            String sql = "SELECT * FROM [msgs]{0}";
            // The leading newline separates the optional WHERE clause from the table name; an
            // empty accountId returns every row, and accountId must not be null since its Length
            // is read.
            StringBuilder strCombin = new StringBuilder("\n");
            if (accountId.Length > 0)
            {
                strCombin.Append(string.Format(" WHERE ACCOUNT = '{0}'", _Escape(accountId)));
            }
            // Uses the shared connection with no try block, so failures reach the caller.
            DataTable dt = SqlClass.ExecuteSQL(string.Format(sql, strCombin.ToString()), _db);
            if (dt != null && dt.Rows.Count > 0)
            {
                foreach (DataRow row in dt.Rows)
                {
                    list.Add(_ReadMsg(row));
                }
            }
            return list;
        }

        public bool RemoveAll(string accountId)
        {
            bool ret = false;
            try
            {
                string sql = string.Format(" delete from msgs where ACCOUNT = '{0}'", _Escape(accountId));
                // True only when at least one row was deleted; an account with no messages gives
                // false.
                ret = SqlClass.ExecuteNoneQuery(sql, _db) > 0;
            }
            catch (Exception)
            { }
            return ret;
        }

        #region [将DataRow解析到 AirMsgBase结构体内]
        private AirMsgBase _ReadMsg(DataRow dr)
        {
            // If any field throws, the fields read before it keep their values and the later ones
            // stay at their defaults; the partial object is still returned.
            AirMsgBase info = new AirMsgBase(null);
            try
            {
                info.PID = Common.GetValue<int>(dr["Id"], 0);
                info.PType = Common.GetValue<string>(dr["PTYPE"], string.Empty);
                info.From = Common.GetValue<string>(dr["FROM"], string.Empty);
                info.AccountID = Common.GetValue<string>(dr["ACCOUNT"], string.Empty);
                info.Content = Common.DecryptDES(Common.GetValue<string>(dr["CONTENT"], string.Empty), _DES_KEY, _DES_KEY);
                info.Tag = Common.DecryptDES(Common.GetValue<string>(dr["TAG"], string.Empty), _DES_KEY, _DES_KEY);
                info.Date = TimestampToDatetime(Common.GetValue<Int64>(dr["DATE"], 0));
            }
            catch
            {
            }
            return info;
        }
        #endregion

        #region [DateTime <---> Timestamp转化]
        private Int64 DateTimeToTimestamp(DateTime dt)
        {
            // Fractional seconds are cut off by the cast, so 1.9 seconds past a whole second store
            // as 1, and the DateTime's Kind is not recorded.
            return (Int64)(dt - DateTime.MinValue).TotalSeconds;
        }

        private DateTime TimestampToDatetime(Int64 ts)
        {
            DateTime dt = DateTime.MinValue;
            // Inverse of DateTimeToTimestamp; the stored value 0 maps back to DateTime.MinValue.
            return dt.AddSeconds((Int64)ts);
        }
        #endregion
    }
}
