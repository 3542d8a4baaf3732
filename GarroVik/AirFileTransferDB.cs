/*
 * Keeps a local SQLite record of file-transfer tasks behind one lazily created shared instance.
 * The constructor picks the database file, moving an older copy from the document folder into the
 * DB folder when it can, then Reload opens the shared connection and Check_DBVersion brings an
 * older schema up to 1.5 with ALTER TABLE steps. The public methods build SQL text by string
 * formatting, store several fields DES-encrypted and times as Unix milliseconds, and turn rows
 * back into TaskInfo objects through initTaskFromDataRow, which decrypts fields and maps the
 * numeric State codes. Most methods use the shared mConn, while InsertFileTransfer,
 * UpdateFileTransfer and UpdateFileTransferCommit open and close their own connection to the same
 * file. Per-device queries also keep only rows whose UID is null or equals the encrypted current
 * account id.
 */
using SeldeVia;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Data;
using Mono.Data.Sqlite;
using System.IO;

namespace GarroVik
{
    /// <summary>
    /// Dispose only closes the shared connection. The object itself stays cached in instance, so
    /// later calls through ShareInstance reach an object without an open mConn until Reload is
    /// called again.
    /// </summary>
    public class AirFileTransferDB : IDisposable
    {
        #region

        /// <summary>
        /// Assigned only inside ShareInstance and never replaced, so every caller shares one
        /// connection and one choice of database file.
        /// </summary>
        private static AirFileTransferDB instance = null;
        // Uses a syncRoot instance to lock on, rather than locking on the type itself, to avoid deadlocks. 
        private static readonly object locker = new object();

        public static AirFileTransferDB ShareInstance
        {
            get
            {
                // The lock makes sure only one thread runs the private constructor when several
                // threads touch ShareInstance for the first time at once. Reading instance after
                // the lock is enough because it is written only once.
                lock (locker)
                {
                    if (instance == null)
                    {
                        instance = new AirFileTransferDB();
                    }
                }
                return instance;
            }
        }        

        #endregion

        /// <summary>
        /// The constructor replaces this initial value before any use. It becomes the DB-folder
        /// path, or the document-folder path in the one fallback case described there.
        /// </summary>
        private string mAirFileTransferDBFile = Path.Combine(Folder.DocumentFolder, "AirFileTransfer05.db");
        private SqliteConnection mConn;
        /// <summary>
        /// Passed as both of the last two arguments to Common.EncryptDES and DecryptDES. Filters
        /// such as UID='...' compare ciphertexts, so they match only if encrypting the same text
        /// gives the same output each time.
        /// </summary>
        private readonly string mDesKey = SeldeVia.Common.DB_DES_KEY;
        /// <summary>
        /// This is the schema version the code expects. The constructor sets it, CreateDB writes it
        /// into new files, and Check_DBVersion raises older files to it.
        /// </summary>
        private Version mDbVersion;

        private AirFileTransferDB()
        {
            // The two candidate files have different names: AirFileTransfer05.db in the document
            // folder and AirFileTransfer.db in the DB folder.
            string db_DocumentPath = Path.Combine(Folder.DocumentFolder, "AirFileTransfer05.db");
            string db_DataPath = Path.Combine(Folder.DBFolder, "AirFileTransfer.db");
            mAirFileTransferDBFile = db_DataPath;

            //if document file is exist, move to data folder
            if (File.Exists(db_DocumentPath))
            {
                try
                {
                    // File.Move throws when the destination already exists. If both files are
                    // present, the catch keeps the DB-folder file in use and leaves the
                    // document-folder copy where it is.
                    File.Move(db_DocumentPath, db_DataPath);
                }
                catch (Exception)
                {
                    //if datapath is exist, don't init app 
                    //if data path file is not exist, use document folder
                    if (!File.Exists(db_DataPath))
                    {
                        // Reached only when the move failed and no DB-folder file exists. The code
                        // then keeps working on the file in the document folder.
                        mAirFileTransferDBFile = db_DocumentPath;
                    }
                }
            }
            //set db version
            mDbVersion = new Version("1.5");
            // init check folder
            Folder.CheckFolder(Folder.DBFolder);
            // The return value is not checked. If opening or upgrading fails, the instance is
            // still created, and mConn may be null or may point at an older schema.
            Reload();
        }

        public void Dispose()
        {
            // Nothing is done when the connection is not open, so in that case mConn keeps its
            // reference. Any exception from closing is swallowed.
            try
            {
                if (mConn != null && mConn.State == System.Data.ConnectionState.Open)
                {
                    mConn.Close();
                    mConn.Dispose();
                    mConn = null;
                }
            }
            catch
            { }
        }

        /// <summary>
        /// Counts non-null DeviceID values, because COUNT(column) skips NULLs. "WHERE 1=1" lets the
        /// optional clause always start with AND. Returns 0 when the query gives no table or no
        /// rows.
        /// </summary>
        public int GetFileTransferCount(string deviceId)
        {
            int iCount = 0;
            string strTemplateSQL = "SELECT COUNT(DeviceID) AS Count1 FROM [FileTransfer] {0};";

            StringBuilder sbWhereSQL = new StringBuilder("WHERE 1=1 ");
            // With an empty deviceId there is no UID or DeviceID filter at all, so rows of every
            // account and device are counted.
            if (deviceId.IsNotEmpty())
            {
                sbWhereSQL.Append(string.Format(" AND (UID is NULL or UID='{0}') AND DeviceID='{1}'",
                    encryptDES(this.UserID),
                    escapeSql(deviceId)));
            }
            DataTable dt = SqlClass.ExecuteSQL(string.Format(strTemplateSQL, sbWhereSQL.ToString()), mConn);
            if (dt != null && dt.Rows.Count > 0)
            {
                iCount = Common.GetValue<int>(dt.Rows[0]["Count1"], 0);
            }
            return iCount;
        }

        #region DES Encrypt Ex

        /// <summary>
        /// Empty input yields "" instead of a ciphertext. Empty fields therefore stay empty on
        /// disk, and decryptDES maps them back to "".
        /// </summary>
        private string encryptDES(string value)
        {
            string strCiphered = "";
            if (value.IsNotEmpty())
            {
                strCiphered = Common.EncryptDES(value, mDesKey, mDesKey);
            }
            return strCiphered;
        }

        #endregion

        #region DB Version Proc

        /// <summary>
        /// The stored version is read once, before the version row is changed, so every step below
        /// compares against the old version. Example: a file at 1.2 runs the 1.3, 1.4 and 1.5 steps
        /// and skips the 1.1 and 1.2 steps. A file made by CreateDB already holds 1.5 and the full
        /// schema, so it runs none.
        /// </summary>
        private void Check_DBVersion()
        {
            //check info table
            if (!Check_DBInfo_Exist())
            {
                // A freshly created DBInfo table has no version row. Get_DBInfo_Version then
                // reports 0.9, so all five column steps below run.
                CreateTable_DBInfo(mConn);
            }
            // start checking version
            Version dbVersion = Get_DBInfo_Version();
            if (dbVersion.CompareTo(mDbVersion) < 0)
            {
                // Update_DBInfo changes only an existing row for the key and does not insert one.
                // The version row is changed before the ALTER steps run.
                Update_DBInfo_Version(mDbVersion);
            }
            //1.1 add column CloudID  v2.7.0 
            if (dbVersion.CompareTo(new Version("1.1")) < 0)
            {
                update_DB_CloudID();
            }

            //1.2 add column TransferFrom  v2.9.0 
            if (dbVersion.CompareTo(new Version("1.2")) < 0)
            {
                update_DB_TransferFrom();
            }

            //1.3 add column UID  v2.11.0 
            if (dbVersion.CompareTo(new Version("1.3")) < 0)
            {
                update_DB_UserInfo();
            }

            //1.4 add column DevType
            if (dbVersion.CompareTo(new Version("1.4")) < 0)
            {
                update_DB_DevType();
            }

            //1.5 add column DownloadUrl  v3.2.0 
            if (dbVersion.CompareTo(new Version("1.5")) < 0)
            {
                // Adds six columns in one command: DownloadUrl, ThumbUrl, FileType, Duration,
                // IsRead and IsDownload. They match the last columns of CreateTable_FileTransfer.
                update_DB_DownloadUrl();
            }
        }

        #endregion

        #region DB Function

        /// <summary>
        /// Builds the file with its full schema if it is missing, then replaces the shared
        /// connection and upgrades the schema. Any exception from these steps is swallowed and
        /// gives false.
        /// </summary>
        public bool Reload()
        {
            bool bRet = false;
            try
            {
                // create new db file if not exist
                if (!File.Exists(mAirFileTransferDBFile))
                {
                    CreateDB(mAirFileTransferDBFile);
                }
                if (mConn != null && mConn.State == System.Data.ConnectionState.Open)
                {
                    // The old connection is closed before mConn is pointed at a new connection, so
                    // two shared connections are not left open at once.
                    mConn.Close();
                }
                mConn = SqlClass.CreateConnectionFromFile(mAirFileTransferDBFile);
                //check db version
                Check_DBVersion();
                bRet = true;
            }
            catch
            { }
            return bRet;
        }

        #region Create Table Functions

        /// <summary>
        /// Drops any existing DBInfo table first, so every stored key is lost. keystate holds the
        /// integer value of a DBInfoKey. Success means ExecuteNoneQuery reported no error text.
        /// </summary>
        private bool CreateTable_DBInfo(SqliteConnection conn)
        {
            string sql = @"
Drop Table IF Exists [DBInfo];
CREATE TABLE [DBInfo] ( 
[keystate] INTEGER,
[value] TEXT
);
";
            try
            {
                string ex = string.Empty;
                SqlClass.ExecuteNoneQuery(sql, conn, null, null, out ex);
                return string.IsNullOrEmpty(ex);
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Creates the current full schema, including every column that the update_DB_* steps add.
        /// A new file therefore starts at version 1.5. It also drops any existing FileTransfer
        /// table, with all its rows.
        /// </summary>
        private bool CreateTable_FileTransfer(SqliteConnection conn)
        {
            string sql = @"
 Drop Table IF Exists [FileTransfer];
 CREATE TABLE FileTransfer(
 [ROWID] INTEGER PRIMARY KEY AUTOINCREMENT
,[Identity] TEXT
,[Type] INTEGER DEFAULT 0
,[Name] TEXT
,[Body] TEXT
,[State] INTEGER DEFAULT 0
,[Create_Time] INTEGER
,[Completed_Time] INTEGER
,[Save_Path] TEXT
,[Url] TEXT
,[Resource_Size] INTEGER DEFAULT 0
,[Receive_Size] INTEGER DEFAULT 0
,[DeviceID] TEXT
,[From] INTEGER DEFAULT 0
,[IsCloud] INTEGER DEFAULT 0
,[CloudType] TEXT
,[CloudKey] TEXT
,[CloudToken] TEXT
,[Commit] INTEGER DEFAULT 0
,[AuthCostTime] INTEGER DEFAULT 0
,[Expire_Time] INTEGER DEFAULT 0
,[CloudID] INTEGER DEFAULT 0
,[TransferFrom] INTEGER DEFAULT 2
,[UID] TEXT
,[DevType] INTEGER DEFAULT 0
,[DownloadUrl] TEXT
,[ThumbUrl] TEXT
,[FileType] INTEGER DEFAULT 0
,[Duration] INTEGER DEFAULT 0
,[IsRead] INTEGER DEFAULT 0
,[IsDownload] INTEGER DEFAULT 0
)";
            try
            {
                string ex = string.Empty;
                SqlClass.ExecuteNoneQuery(sql, conn, null, null, out ex);
                return string.IsNullOrEmpty(ex);
            }
            catch
            {
                return false;
            }
        }

        #endregion

        /// <summary>
        /// Works on its own connection to the given path and closes it in finally. Because of the
        /// &amp;&amp; chain, FileTransfer is not created when DBInfo fails. The version row is
        /// inserted either way, and its result does not affect bRet.
        /// </summary>
        private bool CreateDB(string path)
        {
            bool bRet = true;
            SqliteConnection conn = SqlClass.CreateConnectionFromFile(path);
            try
            {
                bRet = bRet && CreateTable_DBInfo(conn);
                bRet = bRet && CreateTable_FileTransfer(conn);

                //set version
                Insert_DBInfo_Version(mDbVersion, conn);
            }
            catch
            {
                bRet = false;
            }
            finally
            {
                conn.Close();
            }
            return bRet;
        }

        /// <summary>
        /// sqlite_master lists the schema objects of the database. A row for a table named DBInfo
        /// means the table exists.
        /// </summary>
        private bool Check_DBInfo_Exist()
        {
            string ex = string.Empty;
            bool bRet = SqlClass.CheckExistData(@"
SELECT 
  name 
FROM 
  [sqlite_master] 
WHERE 
  type = 'table' AND 
  name = 'DBInfo' ;", mConn, out ex);
            return bRet;
        }

        /// <summary>
        /// 0.9 stands for "no version row" and is below every step in Check_DBVersion. Text that is
        /// not a valid version makes new Version throw, and Reload's catch turns that into false.
        /// </summary>
        private Version Get_DBInfo_Version()
        {
            Version dbVersion = new Version("0.9");
            string ver = Get_DBInfo(DBInfoKey.key_Version);
            if (ver.Length > 0)
            {
                dbVersion = new Version(ver);
            }
            return dbVersion;
        }

        /// <summary>
        /// key.ToString("d") gives the enum's underlying number as text, for example "0", which is
        /// then used as keystate. The method returns "" when there is no row or on any error.
        /// </summary>
        public string Get_DBInfo(DBInfoKey key)
        {
            string strReturn = "";
            try
            {
                DataTable dt = SqlClass.ExecuteSQL(string.Format("Select value from [DBInfo] where keystate={0};", Convert.ToInt32(key.ToString("d"))), mConn);
                if (dt != null && dt.Rows.Count > 0)
                {
                    strReturn = dt.Rows[0][0].ToString();
                }
            }
            catch
            { }
            return strReturn;
        }

        private bool Insert_DBInfo_Version(Version ver, SqliteConnection conn)
        {
            // ToString(2) keeps only the major and minor parts, for example "1.5", which is the
            // form Get_DBInfo_Version parses back.
            return Insert_DBInfo(DBInfoKey.key_Version, ver.ToString(2), conn);
        }

        public bool Insert_DBInfo(DBInfoKey key, string value)
        {
            // Passing null makes the private overload use the shared mConn.
            return Insert_DBInfo(key, value, null);
        }

        /// <summary>
        /// The table has no unique constraint, so this always adds a row and never replaces one.
        /// With duplicate keys, Get_DBInfo returns whichever row the query yields first.
        /// </summary>
        private bool Insert_DBInfo(DBInfoKey key, string value, SqliteConnection conn)
        {
            bool bRet = false;
            if (conn == null)
            {
                conn = mConn;
            }
            try
            {
                string ex = string.Empty;
                SqlClass.ExecuteNoneQuery(string.Format("INSERT INTO [DBInfo](keystate,value) VALUES({0},'{1}')", Convert.ToInt32(key.ToString("d")), value)
                    , conn, null, null, out ex);
                bRet = ex.Length == 0 ? true : false;
            }
            catch { }
            return bRet;
        }

        private bool Update_DBInfo_Version(Version ver)
        {
            return Update_DBInfo(DBInfoKey.key_Version, ver.ToString(2));
        }

        /// <summary>
        /// Changes every row with this key. When no row matches, nothing changes and the method
        /// still returns true.
        /// </summary>
        private bool Update_DBInfo(DBInfoKey key, string value)
        {
            bool bRet = false;
            try
            {
                string ex = string.Empty;
                SqlClass.ExecuteNoneQuery(string.Format("UPDATE [DBInfo] SET  value= '{0}' where keystate= {1}", value, Convert.ToInt32(key.ToString("d")))
                   , mConn, null, null, out ex);
                bRet = ex.Length == 0 ? true : false;
            }
            catch { }
            return bRet;
        }

        private void update_DB_CloudID()
        {
            // The update_DB_* helpers use the two-argument ExecuteNoneQuery on the shared
            // connection and report no result. Check_DBVersion calls each one only when the stored
            // version is below its step.
            SqlClass.ExecuteNoneQuery("ALTER TABLE [FileTransfer] ADD COLUMN CloudID INTEGER DEFAULT 0;", mConn);
        }
        private void update_DB_TransferFrom()
        {
            SqlClass.ExecuteNoneQuery("ALTER TABLE [FileTransfer] ADD COLUMN TransferFrom INTEGER DEFAULT 2;", mConn);
        }
        private void update_DB_UserInfo()
        {
            SqlClass.ExecuteNoneQuery("ALTER TABLE [FileTransfer] ADD COLUMN UID TEXT;", mConn);
        }
        private void update_DB_DevType()
        {
            SqlClass.ExecuteNoneQuery("ALTER TABLE [FileTransfer] ADD COLUMN DevType INTEGER DEFAULT 0;", mConn);
        }
        private void update_DB_DownloadUrl()
        {
            SqlClass.ExecuteNoneQuery("ALTER TABLE [FileTransfer] ADD COLUMN DownloadUrl Text;ALTER TABLE [FileTransfer] ADD COLUMN ThumbUrl Text;ALTER TABLE [FileTransfer] ADD COLUMN FileType INTEGER DEFAULT 0;ALTER TABLE[FileTransfer] ADD COLUMN Duration INTEGER DEFAULT 0;ALTER TABLE[FileTransfer] ADD COLUMN IsRead INTEGER DEFAULT 0;ALTER TABLE[FileTransfer] ADD COLUMN IsDownload INTEGER DEFAULT 0;", mConn);
        }

        #endregion

        #region FileTransfer Functions


        /// <summary>
        /// Without removeOldData, an existing row with the same Identity makes the method return
        /// false and write nothing. With removeOldData, a DELETE is placed before the INSERT in one
        /// command, so the new row replaces the old one. The write runs on a separate connection,
        /// opened here and closed before the method returns.
        /// </summary>
        public bool InsertFileTransfer(TaskInfo task, bool removeOldData = false)
        {
            string detectSql = "";
            string ex = string.Empty;
            Console.WriteLine("InsertFileTransfer task {0}", task.Identify);
            if (!removeOldData)
            {
                detectSql = string.Format("select * from [FileTransfer] where Identity='{0}';", escapeSql(task.Identify));
                DataTable sqlTable = SqlClass.ExecuteSQL(detectSql, mConn);
                if (sqlTable != null && sqlTable.Rows.Count > 0)
                {
                    return false;
                }
            }

            SqliteConnection conn = SqlClass.CreateConnectionFromFile(mAirFileTransferDBFile);
            StringBuilder sbFieldValue = new StringBuilder(100);
            StringBuilder sbFieldName = new StringBuilder(100);
            string strInsertSQL = string.Empty;
            if (removeOldData)
            {
                detectSql = string.Format("delete from [FileTransfer] where Identity='{0}';", escapeSql(task.Identify)) + "insert into [FileTransfer]({0}) values({1});\r\n";
            }
            else
            {
                detectSql = "insert into [FileTransfer]({0}) values({1});\r\n";
            }
            try
            {
                //field name
                sbFieldValue.Length = 0;
                sbFieldName.Length = 0;
                sbFieldName.Append(",Identity"); sbFieldValue.Append(",'" + escapeSql(task.Identify) + "'");
                sbFieldName.Append(",Type"); sbFieldValue.Append(",'" + (int)task.Type + "'");
                // Calls Common.EncryptDES directly rather than the encryptDES wrapper, so an empty
                // Body does not get the empty-string shortcut.
                sbFieldName.Append(",Body"); sbFieldValue.Append(",'" + Common.EncryptDES(task.Body, mDesKey, mDesKey) + "'");
                sbFieldName.Append(",Name"); sbFieldValue.Append(",'" + encryptDES(task.FileName) + "'");
                // GetState() is the numeric code that initTaskFromDataRow's switch later maps back
                // to a TaskStatusEnum.
                sbFieldName.Append(",State"); sbFieldValue.Append(",'" + task.GetState() + "'");
                sbFieldName.Append(",Create_Time"); sbFieldValue.Append(",'" + GetNumberTime(task.CreateTime) + "'");
                sbFieldName.Append(",Completed_Time"); sbFieldValue.Append(",'" + GetNumberTime(task.CompletedTime) + "'");
                sbFieldName.Append(",Save_Path"); sbFieldValue.Append(",'" + encryptDES(task.FilePath) + "'");
                sbFieldName.Append(",Url"); sbFieldValue.Append(",'" + encryptDES(task.Url) + "'");
                sbFieldName.Append(",IsCloud"); sbFieldValue.Append(",'" + (task.IsCloud ? 1 : 0) + "'");
                sbFieldName.Append(",CloudType"); sbFieldValue.Append(",'" + escapeSql(task.CloudType) + "'");
                sbFieldName.Append(",CloudKey"); sbFieldValue.Append(",'" + escapeSql(task.CloudKey) + "'");
                sbFieldName.Append(",CloudToken"); sbFieldValue.Append(",'" + escapeSql(task.CloudToken) + "'");
                sbFieldName.Append(",Resource_Size"); sbFieldValue.Append(",'" + task.FileSize + "'");
                // Receive_Size always starts at 0. UpdateFileTransfer later writes CompletedSize
                // into it.
                sbFieldName.Append(",Receive_Size"); sbFieldValue.Append(",'" + 0 + "'");
                sbFieldName.Append(",DeviceID"); sbFieldValue.Append(",'" + escapeSql(task.Device.DeviceID) + "'");
                // The From code is 3 for cloud tasks, 2 for downloads that are not cloud tasks,
                // and 1 otherwise. Example: IsCloud false and IsDownload true gives 2. From and
                // Commit are SQL keywords, which is why they are quoted.
                sbFieldName.Append(",'From'"); sbFieldValue.Append(",'" + (task.IsCloud ? 3 : task.IsDownload ? 2 : 1) + "'");
                sbFieldName.Append(",'Commit'"); sbFieldValue.Append(",'" + 0 + "'");
                sbFieldName.Append(",'AuthCostTime'"); sbFieldValue.Append(",'" + 0 + "'");
                sbFieldName.Append(",'Expire_Time'"); sbFieldValue.Append(",'" + GetNumberTime(task.ExpireTime) + "'");
                sbFieldName.Append(",CloudID"); sbFieldValue.Append(",'" + task.CloudID + "'");
                sbFieldName.Append(",TransferFrom"); sbFieldValue.Append(",'" + (int)task.TransferFrom + "'");
                // Stamps the row with the encrypted current account id. This is the value that the
                // UID filters in the query methods match.
                sbFieldName.Append(",'UID'"); sbFieldValue.Append(",'" + encryptDES(this.UserID) + "'");
                sbFieldName.Append(",DevType"); sbFieldValue.Append(",'" + (int)task.Device.DeviceType + "'");
                sbFieldName.Append(",DownloadUrl"); sbFieldValue.Append(",'" + encryptDES(task.Download_Url) + "'");
                sbFieldName.Append(",ThumbUrl"); sbFieldValue.Append(",'" + encryptDES(task.Thumb_Url) + "'");
                sbFieldName.Append(",FileType"); sbFieldValue.Append(",'" + (int)task.FileType + "'");
                sbFieldName.Append(",Duration"); sbFieldValue.Append(",'" + task.Duration + "'");
                sbFieldName.Append(",IsRead"); sbFieldValue.Append(",'" + (task.IsRead ? "1" : "0") + "'");
                sbFieldName.Append(",IsDownload"); sbFieldValue.Append(",'" + (task.IsDownload ? "1" : "0") + "'");

                strInsertSQL += string.Format(detectSql, sbFieldName.ToString().TrimStart(','), sbFieldValue.ToString().TrimStart(','));
                SqlClass.ExecuteNoneQuery(strInsertSQL, conn, null, null, out ex);
            }
            catch (Exception e)
            {
                Log.Warning(e, "AirHelper.AirFileTransferDB.InsertFileTransfer");
            }
            finally
            {
                if (ex.IsNotEmpty())
                {
                    Log.Warning(ex, "AirFileTransferDB.InserFileTransfer");
                }
            }
            // The private connection is closed after the try block, on both the success path and
            // the exception path.
            if (conn != null && conn.State == ConnectionState.Open)
            {
                conn.Close();
                conn.Dispose();
                conn = null;
            }
            sbFieldName = null;
            sbFieldValue = null;
            // Success means ExecuteNoneQuery gave back no error text.
            return ex.Length == 0 ? true : false;
        }

        /// <summary>
        /// Always writes State, Completed_Time, Receive_Size, AuthCostTime and IsRead for the row
        /// whose Identity matches. Cloud fields and Expire_Time are written only when the
        /// conditions below hold. No matching row changes nothing and still returns true.
        /// </summary>
        public bool UpdateFileTransfer(TaskInfo taskInfo)
        {
            string ex = string.Empty;
            SqliteConnection conn = SqlClass.CreateConnectionFromFile(mAirFileTransferDBFile);
            try
            {
                string sql = "update [FileTransfer] set {0} where Identity='{1}';\r\n";
                StringBuilder sb = new StringBuilder(100);
                sb.Length = 0;
                sb.Append(string.Format("State='{0}', Completed_Time='{1}', Receive_Size='{2}'"
                                    , taskInfo.GetState().ToString()
                                    , GetNumberTime(taskInfo.CompletedTime).ToString()
                                    , taskInfo.CompletedSize.ToString()));

                if (taskInfo.IsCloud)
                {
                    // This branch runs only for cloud tasks, so IsCloud is always written as '1'
                    // here. A task that is not a cloud task never clears the stored flag.
                    sb.Append(string.Format(", IsCloud='{0}', CloudType='{1}', CloudKey='{2}', CloudToken='{3}'"
                                        , taskInfo.IsCloud ? "1" : "0"
                                        , escapeSql(taskInfo.CloudType)
                                        , escapeSql(taskInfo.CloudKey)
                                        , escapeSql(taskInfo.CloudToken)));
                }

                sb.Append(string.Format(", AuthCostTime='{0}'", taskInfo.AuthCostTime));
                sb.Append(string.Format(", IsRead='{0}'", taskInfo.IsRead ? "1" : "0"));

                // Expire_Time is refreshed only for completed cloud tasks that are not downloads.
                // Example: a cloud upload that reaches Completed gets its ExpireTime stored.
                if (taskInfo.IsCloud && !taskInfo.IsDownload && taskInfo.Status == TaskStatusEnum.Completed)
                {
                    sb.Append(string.Format(", Expire_Time='{0}'", GetNumberTime(taskInfo.ExpireTime)));
                }
                SqlClass.ExecuteNoneQuery(string.Format(sql, sb.ToString(), SqlClass.ReplaceSqlStr(taskInfo.Identify)), conn, null, null, out ex);
            }
            catch (Exception e)
            {
                Log.Warning(e, "Airhelper.AirFileTransferDB.UpdateFileTransfer");
            }
            finally
            {
                if (conn != null && conn.State == System.Data.ConnectionState.Open)
                {
                    conn.Close();
                    conn.Dispose();
                    conn = null;
                }
                if (ex.IsNotEmpty())
                {
                    Log.Warning(ex, "AirFileTransferDB.InserFileTransfer");
                }
            }
            return ex.Length == 0 ? true : false;
        }

        public bool UpdateFileTransferCommit(string identity)
        {
            string ex = string.Empty;
            SqliteConnection conn = SqlClass.CreateConnectionFromFile(mAirFileTransferDBFile);
            try
            {
                // Setting Commit to 1 removes the row from the results of
                // GetFileTransfersNotCommit.
                SqlClass.ExecuteNoneQuery(string.Format("update [FileTransfer] set 'Commit'=1 where Identity='{0}';\r\n", SQLite3Class.ReplaceSqlStr(identity)), conn, null, null, out ex);
            }
            catch (Exception e)
            {
                Log.Warning(e, "AirHelper.AirFileTransferDB.UpdateFileTransferCommit");
            }
            finally
            {
                if (conn != null && conn.State == System.Data.ConnectionState.Open)
                {
                    conn.Close();
                    conn.Dispose();
                    conn = null;
                }
                if (ex.IsNotEmpty())
                {
                    Log.Warning(ex, "AirFileTransferDB.UpdateFileTransferCommit");
                }
            }
            return ex.Length == 0 ? true : false;
        }

        /// <summary>
        /// Used only as an existence test; the selected columns and the ordering do not affect the
        /// result.
        /// </summary>
        public bool ExistsCloudID(string deviceId, string cloudId)
        {
            string strTemplateSQL = "SELECT * FROM [FileTransfer] {0} order by Create_Time desc;";
            StringBuilder sbWhereSQL = new StringBuilder("WHERE 1=1 ");
            // If either id is empty, no filter is added and the query becomes "WHERE 1=1". The
            // method then returns true whenever the table has any row at all.
            if (deviceId.Length > 0 && cloudId.Length > 0)
            {
                sbWhereSQL.Append(string.Format(" AND (UID is NULL or UID='{0}') AND DeviceID='{1}' AND CloudID='{2}'", Common.EncryptDES(this.UserID, mDesKey, mDesKey), escapeSql(deviceId), escapeSql(cloudId)));
            }
            DataTable dt = SqlClass.ExecuteSQL(string.Format(strTemplateSQL, sbWhereSQL.ToString()), mConn);
            return (dt != null && dt.Rows.Count > 0);
        }

        public bool DeleteFileTransfer(string identity)
        {
            string ex = string.Empty;
            try
            {
                // Deletes by Identity alone, with no UID or device filter, using the shared
                // connection.
                SqlClass.ExecuteNoneQuery(string.Format("delete from [FileTransfer] where Identity='{0}';\r\n", SQLite3Class.ReplaceSqlStr(identity)), mConn, null, null, out ex);
            }
            catch (Exception e)
            {
                Log.Warning(e, "AirHelper.AirFileTransferDB.DeleteFileTransfer");
            }
            finally
            {
                if (ex.IsNotEmpty())
                {
                    Log.Warning(ex, "AirFileTransferDB.DeleteFileTransfer");
                }
            }
            return ex.Length == 0 ? true : false;
        }

        private string UserID
        {
            get
            {
                
                    // Read again on every call, so the filters always use the account signed in at
                    // that moment.
                    return AirSocket.Shares.User.AccountId;
            }
        }

        public bool ClearFileTransfer(string strDeviceId)
        {
            string ex = string.Empty;
            try
            {
                // Deletes the current account's rows for this device in states 2, 3, 5, 9 and 11,
                // which the reader maps to Failed, Completed, Cancel, Refused and
                // CancelledByOther. Rows in states 12 and 13 (completed, read or unread) and all
                // other states are kept.
                SqlClass.ExecuteNoneQuery(string.Format(
                "delete from [FileTransfer] where (UID is NULL or UID='{0}') AND DeviceID='{1}' and (State=2 or State=3 or State=5 or State=9 or State=11);\r\n"
, Common.EncryptDES(this.UserID, mDesKey, mDesKey)
, SQLite3Class.ReplaceSqlStr(strDeviceId)), mConn, null, null, out ex);
            }
            catch (Exception e)
            {
                Log.Warning(e, "AirHelper.AirFileTransferDB.ClearFileTransfer");
            }
            finally
            {
                if (ex.IsNotEmpty())
                {
                    Log.Warning(ex, "AirFileTransferDB.ClearFileTransfer");
                }
            }
            return ex.Length == 0 ? true : false;
        }

        /// <summary>
        /// Returns newest first. Passing null as the device makes initTaskFromDataRow build a
        /// placeholder device from each row's DeviceID and DevType. An empty deviceid returns rows
        /// of every account.
        /// </summary>
        public List<TaskInfo> GetFileTransfers(string deviceid)
        {
            List<TaskInfo> tasks = new List<TaskInfo>();
            string strTemplateSQL = "SELECT * FROM [FileTransfer] {0} order by Create_Time desc;";
            StringBuilder sbWhereSQL = new StringBuilder("WHERE 1=1 ");
            if (deviceid.Length > 0)
            {
                sbWhereSQL.Append(string.Format(" AND (UID is NULL or UID='{0}') AND DeviceID='{1}'", Common.EncryptDES(UserID, mDesKey, mDesKey), escapeSql(deviceid)));
            }
            DataTable sqlTable = SqlClass.ExecuteSQL(string.Format(strTemplateSQL, sbWhereSQL.ToString()), mConn);
            if (sqlTable != null && sqlTable.Rows.Count > 0)
            {
                foreach (DataRow dr in sqlTable.Rows)
                {
                    tasks.Add(initTaskFromDataRow(dr, null));
                }
            }
            return tasks;
        }

        public List<TaskInfo> GetNearbyFileTransfers()
        {
            List<TaskInfo> tasks = new List<TaskInfo>();
            string strTemplateSQL = "SELECT * FROM [FileTransfer] {0} order by Create_Time desc;";
            // Selects completed (State=3) image and video tasks from the Nearby source whose From
            // code is 2, which InsertFileTransfer writes for downloads that are not cloud tasks.
            // There is no UID filter.
            StringBuilder sbWhereSQL = new StringBuilder(string.Format(@"WHERE (Type={0} OR Type={1}) And TransferFrom={2} And State=3 And [From]=2"
                    , (int)TaskTypeEnum.Image
                    , (int)TaskTypeEnum.Video
                    , (int)AirTransferFrom.Nearby));
            DataTable sqlTable = SqlClass.ExecuteSQL(string.Format(strTemplateSQL, sbWhereSQL.ToString()), mConn);
            if (sqlTable != null && sqlTable.Rows.Count > 0)
            {
                foreach (DataRow dr in sqlTable.Rows)
                {
                    tasks.Add(initTaskFromDataRow(dr, null));
                }
            }
            return tasks;
        }

        public bool DeleteNearbyTransfers()
        {
            // Uses the same condition as GetNearbyFileTransfers, so it deletes exactly the rows
            // that method lists.
            string strTemplateSQL = $@"DELETE FROM [FileTransfer] WHERE (Type={(int)TaskTypeEnum.Image} OR Type={(int)TaskTypeEnum.Video}) And TransferFrom={(int)AirTransferFrom.Nearby} And State=3 And [From]=2";

            string ex = string.Empty;
            SqlClass.ExecuteNoneQuery(strTemplateSQL, mConn, null, null, out ex);
            return string.IsNullOrEmpty(ex);
        }

        /// <summary>
        /// Reads one page of history for a device. It takes the newest `limit` rows created before
        /// `date`, numbers them downward from minTaskIndex, and then reverses the list so it runs
        /// oldest first with rising indexes.
        /// </summary>
        public List<TaskInfo> GetFileTransfersWithDate(AirDevice device, string date, int limit, long minTaskIndex)
        {
            List<TaskInfo> tasks = new List<TaskInfo>();
            string strTemplateSQL = "SELECT * FROM [FileTransfer] {0} order by Create_Time desc limit {1};";
            StringBuilder sbWhereSQL = new StringBuilder("WHERE 1=1 ");
            if (device.DeviceID.Length > 0)
            {
                sbWhereSQL.Append(string.Format(" AND (UID is NULL or UID='{0}') AND DeviceID='{1}'"
                    , Common.EncryptDES(UserID, mDesKey, mDesKey)
                    , escapeSql(device.DeviceID)));
            }
            if (!string.IsNullOrEmpty(date))
            {
                // Create_Time holds Unix milliseconds, so date should be a millisecond count as
                // text. SQLite compares it as a number because the column has INTEGER affinity.
                // Passing the Create_Time of the oldest row already loaded gives the rows just
                // older than it.
                sbWhereSQL.Append(string.Format(" AND Create_Time<'{0}'", escapeSql(date)));
            }
            DataTable sqlTable = SqlClass.ExecuteSQL(string.Format(strTemplateSQL, sbWhereSQL.ToString(), limit), mConn);
            if (sqlTable != null && sqlTable.Rows.Count > 0)
            {
                int index = 1;
                foreach (DataRow dr in sqlTable.Rows)
                {
                    TaskInfo task = initTaskFromDataRow(dr, device);
                    // Example: with minTaskIndex 100 and three rows read newest first, the indexes
                    // are 99, 98 and 97. After the Reverse call they are in the order 97, 98, 99.
                    task.TaskIndex = minTaskIndex - index;
                    tasks.Add(task);
                    index++;
                }
            }
            tasks.Reverse();
            return tasks;
        }

        /// <summary>
        /// Unlike the string overload, this returns rows oldest first, and every task shares the
        /// same AirDevice object that was passed in.
        /// </summary>
        public List<TaskInfo> GetFileTransfers(AirDevice device)
        {
            List<TaskInfo> tasks = new List<TaskInfo>();
            string strTemplateSQL = "SELECT * FROM [FileTransfer] {0} order by Create_Time asc;";
            StringBuilder sbWhereSQL = new StringBuilder("WHERE 1=1 ");
            if (device.DeviceID.Length > 0)
            {
                sbWhereSQL.Append(string.Format(" AND (UID is NULL or UID='{0}') AND DeviceID='{1}'", Common.EncryptDES(this.UserID, mDesKey, mDesKey), escapeSql(device.DeviceID)));
            }
            DataTable sqlTable = SqlClass.ExecuteSQL(string.Format(strTemplateSQL, sbWhereSQL.ToString()), mConn);
            if (sqlTable != null && sqlTable.Rows.Count > 0)
            {
                foreach (DataRow dr in sqlTable.Rows)
                {
                    tasks.Add(initTaskFromDataRow(dr, device));
                }
            }
            return tasks;
        }

        public List<TaskInfo> GetFileTransfersNotCommit()
        {
            List<TaskInfo> tasks = new List<TaskInfo>();
            // Returns the current account's Type=1 rows that have not yet been marked by
            // UpdateFileTransferCommit, from every device, newest first. Commit is quoted because
            // it is a keyword.
            string strTemplateSQL = string.Format("SELECT * FROM [FileTransfer] where (UID is NULL or UID='{0}') and \"Commit\"=0 and Type=1 order by Create_Time desc;", Common.EncryptDES(this.UserID, mDesKey, mDesKey));
            DataTable sqlTable = SqlClass.ExecuteSQL(strTemplateSQL, mConn);
            if (sqlTable != null && sqlTable.Rows.Count > 0)
            {
                foreach (DataRow dr in sqlTable.Rows)
                {
                    tasks.Add(initTaskFromDataRow(dr, null));
                }
            }
            return tasks;
        }

        public bool RepairFileTransferState()
        {
            // Rewrites states 0, 1, 4 and 6 to 2. The reader maps those codes to Wait, Start,
            // Connecting and Wait, and would load them as Failed anyway, so the update stores what
            // the reader already shows. Code 8 is left unchanged.
            string ex = string.Empty;
            //填补以前的Bug(状态不会自动结束),重写载入Table，强制结束掉所有的转填状态
            SqlClass.ExecuteNoneQuery(@"update [FileTransfer] set State=2 where State=0 or State=1 or State=4 or State=6;", mConn, null, null, out ex);
            return ex.Length == 0 ? true : false;
        }

        #region DES Decrypt Ex

        /// <summary>
        /// The counterpart of encryptDES: an empty value returns "" without calling DecryptDES.
        /// </summary>
        private string decryptDES(string value)
        {
            string strCiphered = "";
            if (value.IsNotEmpty())
            {
                strCiphered = Common.DecryptDES(value, mDesKey, mDesKey);
            }
            return strCiphered;
        }

        #endregion

        #endregion

        #region DataRow Util

        /// <summary>
        /// Turns one FileTransfer row into a TaskInfo. Encrypted columns are decrypted, while the
        /// cloud fields, which are only quote-escaped on insert, are read as they are. If any step
        /// throws, the warning is logged and the partly filled task is still returned; fields after
        /// the failing step keep their defaults and Device may stay unset.
        /// </summary>
        private TaskInfo initTaskFromDataRow(DataRow dr, AirDevice device)
        {
            TaskInfo taskInfo = new TaskInfo();
            try
            {
                taskInfo.Identify = LocalizationExtensions.GetValue<string>(dr["Identity"], "");
                taskInfo.Type = (TaskTypeEnum)Common.GetValue<int>(dr["Type"], 0);
                taskInfo.FileName = decryptDES(Common.GetValue<string>(dr["Name"], ""));
                taskInfo.Body = decryptDES(Common.GetValue<string>(dr["Body"], ""));
                taskInfo.CreateTime = GetNormalTime(Common.GetValue<long>(dr["Create_Time"], 0));
                taskInfo.CompletedTime = GetNormalTime(Common.GetValue<long>(dr["Completed_Time"], 0));
                taskInfo.FilePath = decryptDES(Common.GetValue<string>(dr["Save_Path"], ""));
                taskInfo.Url = decryptDES(Common.GetValue<string>(dr["Url"], ""));
                taskInfo.FileSize = Common.GetValue<long>(dr["Resource_Size"], 0);
                taskInfo.ProgressSize = Common.GetValue<long>(dr["Receive_Size"], 0);
                taskInfo.CloudType = Common.GetValue<string>(dr["CloudType"], "");
                taskInfo.CloudKey = Common.GetValue<string>(dr["CloudKey"], "");
                taskInfo.CloudToken = Common.GetValue<string>(dr["CloudToken"], "");
                taskInfo.ExpireTime = GetNormalTime(Common.GetValue<long>(dr["Expire_Time"], 0));
                taskInfo.CloudID = Common.GetValue<int>(dr["CloudID"], 0);
                // A NULL TransferFrom becomes -1, a value that differs from the column default of
                // 2 used when the row was inserted.
                taskInfo.TransferFrom = (AirTransferFrom)Common.GetValue<int>(dr["TransferFrom"], -1);

                taskInfo.Download_Url = decryptDES(Common.GetValue<string>(dr["DownloadUrl"], ""));
                taskInfo.Thumb_Url = decryptDES(Common.GetValue<string>(dr["ThumbUrl"], ""));
                taskInfo.FileType = (TaskFileTypeEnum)Common.GetValue<int>(dr["FileType"], 0);
                taskInfo.Duration = Common.GetValue<int>(dr["Duration"], 0);
                taskInfo.IsRead = (Common.GetValue<int>(dr["IsRead"], 0)) == 1 ? true : false;

                //check is Cloud Task
                int isCloud = Common.GetValue<int>(dr["IsCloud"], 0);
                taskInfo.IsCloud = isCloud == 1;

                int from = Common.GetValue<int>(dr["From"], 0);
                if (from == 3)
                {
                    // From code 3 marks a cloud task even when the IsCloud column holds 0.
                    taskInfo.IsCloud = true;
                    if (!string.IsNullOrEmpty(taskInfo.Url))
                        taskInfo.IsDownload = true;
                }
                else
                {
                    taskInfo.IsDownload = from == 1;
                }
                // IsDownload ends up as the IsDownload column value, except that state 8 below
                // sets it to true.
                taskInfo.IsDownload = Common.GetValue<int>(dr["IsDownload"], 0) ==1;

                TaskStatusEnum status = TaskStatusEnum.Wait;
                int state = Common.GetValue<int>(dr["State"], 0);
                // Codes not listed (0, 7, 10 and any others) keep the Wait default. Codes 12 and
                // 13 set IsRead as well, overriding the IsRead column.
                switch (state)
                {
                    case 1:
                        status = TaskStatusEnum.Start;
                        break;
                    case 2:
                        status = TaskStatusEnum.Failed;
                        break;
                    case 3:
                        status = TaskStatusEnum.Completed;
                        break;
                    case 4:
                        status = TaskStatusEnum.Connecting;
                        break;
                    case 5:
                        status = TaskStatusEnum.Cancel;
                        break;
                    case 6:
                        status = TaskStatusEnum.Wait;
                        break;
                    case 8:
                        status = TaskStatusEnum.Wait;
                        taskInfo.IsDownload = true;
                        break;
                    case 9:
                        status = TaskStatusEnum.Refused;
                        break;
                    case 11:
                        status = TaskStatusEnum.CancelledByOther;
                        break;
                    case 12:
                        status = TaskStatusEnum.Completed;
                        taskInfo.IsRead = true;
                        break;
                    case 13:
                        status = TaskStatusEnum.Completed;
                        taskInfo.IsRead = false;
                        break;
                }
                // tasks that neither completed nor were cancelled are treated as failed
                if (status != TaskStatusEnum.Completed && status != TaskStatusEnum.Cancel)
                {
                    // Example: state 9 maps to Refused and then becomes Failed. Only Completed
                    // (codes 3, 12 and 13) and Cancel (code 5) survive this step.
                    status = TaskStatusEnum.Failed;
                }
                taskInfo.Status = status;
                if (taskInfo.Type == TaskTypeEnum.Directory)
                {
                    taskInfo.IsDirectory = true;
                    // Directory tasks allow retry only when they are not cloud tasks.
                    taskInfo.AllowsRetry = !taskInfo.IsCloud;
                }
                // Without a device argument, each row gets its own placeholder device carrying the
                // stored DeviceID and DevType and the name "UnKnow".
                if (device == null)
                {
                    string deviceid = Common.GetValue<string>(dr["DeviceID"], string.Empty);
                    device = new AirDevice();
                    device.DeviceID = deviceid;
                    device.Name = "UnKnow";
                    device.DeviceType = (AirDeviceType)SeldeVia.Common.GetValue<int>(dr["DevType"], 0);
                }
                taskInfo.Device = device;
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "AirHelper.AirFileTransferDB.InitTaskFromDataRow.ex");
            }
            return taskInfo;
        }

        #endregion

        #region Misc methods

        private long GetNumberTime(DateTime dt)
        {
            // Converts to Unix milliseconds, the form used for Create_Time, Completed_Time and
            // Expire_Time.
            return DateTimeHelper.ToUnixMilliseconds(dt);
        }

        private DateTime GetNormalTime(long seconds)
        {
            // Treats the stored number as milliseconds, matching GetNumberTime, and returns the
            // time converted to local time.
            return DateTimeHelper.FromMilliseconds(seconds).ToLocalTime();
        }

        private static string escapeSql(string value)
        {
            // Doubles each single quote so the value can sit inside a '...' SQL literal; for
            // example, O'Neil becomes O''Neil. Null stays null, which the string concatenation and
            // string.Format calls above turn into empty text.
            return value == null ? null : value.Replace("'", "''");
        }

        #endregion
    }
}
