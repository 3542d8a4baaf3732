/*
 * Keeps file-transfer tasks in a local SQLite database and converts between table rows and
 * TaskInfo objects. A single lazily created instance picks the database path, creates the file and
 * tables when they are missing, opens a shared connection and brings the schema up to date through
 * Reload, which the constructor calls before any query can run. Reads, deletes and schema steps
 * use that shared connection, while insert and update calls open their own connection to the same
 * file and close it afterwards. File names, paths, URLs, body and the user code are DES-encrypted
 * on write and decrypted in Row2Task, and rows are scoped to an account by comparing the encrypted
 * account id stored in ucode.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Text;
using SeldeVia;
using Mono.Data.Sqlite;
using AirSocket;

namespace GarroVik
{
    /// <summary>
    /// Implements IDisposable only to release the shared connection; Dispose does not clear
    /// mInstance, so the same object is handed out afterwards and needs Reload before it can query
    /// again.
    /// </summary>
    public class AirFileTransferDB : IDisposable
    {

        /// <summary>
        /// Every connection this class opens, shared or per call, is created on this path, so it
        /// must be settled before Reload runs.
        /// </summary>
        string mDBPath;
        /// <summary>
        /// Replaced on each Reload and used by the queries, deletes, db_info access and migration
        /// steps; Dispose sets it to null, and it stays null until Reload opens a new one.
        /// </summary>
        SqliteConnection mConnection;
        /// <summary>
        /// Version written into db_info when a new database file is created, and the value
        /// UpdateDBVersion writes in Check_XXX when the stored version is lower.
        /// </summary>
        Version mCureenDBStructVersion;
        /// <summary>
        /// Passed as both key and IV to every EncryptDES and DecryptDES call here, so stored values
        /// can only be read back with the same constant.
        /// </summary>
        readonly string mDBDesKey = Common.DB_DES_KEY;


        #region Constructor

        /// <summary>
        /// Holds the single instance; mLocker below serialises its creation.
        /// </summary>
        static AirFileTransferDB mInstance = null;
        private static readonly object mLocker = new object();
        public static AirFileTransferDB ShareInstance
        {
            get
            {
                // The lock lets concurrent first calls construct only one instance, and because
                // the constructor runs inside it, the initial Reload has finished before any
                // caller gets the object.
                lock (mLocker)
                {
                    if ((mInstance == null))
                    {
                        mInstance = new AirFileTransferDB();
                    }
                }
                return mInstance;
            }
        }
        private AirFileTransferDB()
        {
            mDBPath = Path.Combine(Folder.DocumentFolder, "garrovik_transfer.s3db");

            // dbPath is the document-folder location; a database file found there is moved into
            // the DB folder below.
            string dbPath = Path.Combine(Folder.DocumentFolder, "garrovik_transfer.s3db");

            // The DB folder is the preferred location and becomes mDBPath unless the move fails.
            mDBPath = Path.Combine(Folder.DBFolder, "garrovik_transfer.s3db");
            if (File.Exists(dbPath))
            {
                try
                {
                    // Moving rather than copying leaves a single file, so once it succeeds later
                    // runs find nothing at dbPath and skip this block.
                    File.Move(dbPath, mDBPath);
                }
                catch (Exception)
                {
                    // When the move throws and nothing exists at the DB-folder path, the class
                    // keeps using the file in the document folder instead of creating a new empty
                    // database.
                    if (! File.Exists(mDBPath))
                    {
                        mDBPath = dbPath;

                    }
                }
            }


            mCureenDBStructVersion = new Version("1.6.4");

            //DB Folder Make
            Folder.CheckFolder(Folder.DBFolder);

            // Reload creates the file and tables if needed, opens the shared connection and runs
            // the schema steps; its boolean result is not checked here.
            Reload();
        }

        #endregion

        /// <summary>
        /// Closes and disposes the shared connection only when it is open, and swallows any error,
        /// so calling Dispose twice or on a closed connection does nothing.
        /// </summary>
        public void Dispose()
        {
            try
            {
                if (mConnection != null && mConnection.State == ConnectionState.Open)
                {
                    mConnection.Close();
                    mConnection.Dispose();
                    mConnection = null;
                }

            }
            catch
            {

            }
        }

        /// <summary>
        /// Counts stored tasks on the shared connection; the result is 0 when the query returns no
        /// table or no rows.
        /// </summary>
        public int GetFileTransferCount(string deviceId)
        {
            int retValue = 0;

            string strCommandText = "SELECT COUNT(*) FROM transfer_info WHERE {0}";

            StringBuilder idSb = new StringBuilder("1=1");
            // With an empty deviceId no filter is added, so the count covers every row regardless
            // of user; otherwise a row must match both the encrypted current user code and the
            // escaped device id.
            if (deviceId.IsNotEmpty())
            {
                idSb.Append(string.Format(" AND ucode = '{0}' AND device_id = '{1}'", EncryptStr(CurrentUserId), SqlClass.ReplaceSqlStr(deviceId)));
            }
            // The 1=1 seed lets the optional clause start with AND; for a device A1 the statement
            // becomes SELECT COUNT(*) FROM transfer_info WHERE 1=1 AND ucode = 'encrypted id' AND
            // device_id = 'A1'.
            DataTable dt = SqlClass.ExecuteSQL(string.Format(strCommandText, idSb.ToString()), mConnection);

            if (dt != null && dt.Rows.Count > 0)
            {
                // COUNT(*) yields one row with one column, read as int with 0 as the fallback
                // value.
                retValue = Common.GetValue<int>(dt.Rows[0][0], 0);
            }

            return retValue;
        }

        /// <summary>
        /// Empty input returns an empty string without calling EncryptDES. Queries that filter on
        /// ucode compare ciphertext, so they rely on EncryptDES giving the same output for the same
        /// account id.
        /// </summary>
        string EncryptStr(string str)
        {
            string retStr = "";

            if (str.IsNotEmpty())
            {
                retStr = Common.EncryptDES(str, mDBDesKey, mDBDesKey);
            }

            return retStr;
        }

        /// <summary>
        /// Runs on every Reload: makes sure transfer_info exists on the open file, then reads the
        /// stored schema version and applies the upgrade steps that version is missing.
        /// </summary>
        private void Check_XXX()
        {
            //check connection
            if (!IsExistsTable_transfer_info())
            {
                // Runs on the shared connection, so an existing file that lacks transfer_info gets
                // the full current column list here.
                CreateTable_transfer_info(mConnection);
            }

            //1. Database Version
            Version currentDBStructVersion = Get_CurrentDBVersion();

            //2. Update DB Struct 
            if (currentDBStructVersion.CompareTo(mCureenDBStructVersion) < 0)
            {
                // currentDBStructVersion was read before this update, so the checks below still
                // compare against the version that was on disk.
                UpdateDBVersion(mCureenDBStructVersion);
            }
            // Each step runs when the stored version is below that step's version, in this order;
            // a stored 1.7.3 skips the 1.6.5 and 1.7.3 steps and runs the 1.7.4 and 1.7.5 steps.
            if (currentDBStructVersion.CompareTo(new Version("1.6.5")) < 0)
            {
                ExecSQL_UpdateDBStruct_1_6_5();
            }
            if (currentDBStructVersion.CompareTo(new Version("1.7.3")) < 0)
            {
                ExecSQL_UpdateDBStruct_1_7_3();
            }
            if (currentDBStructVersion.CompareTo(new Version("1.7.4")) < 0)
            {
                ExecSQL_UpdateDBStruct_1_7_4();
            }
            if (currentDBStructVersion.CompareTo(new Version("1.7.5")) < 0)
            {
                ExecSQL_UpdateDBStruct_1_7_5();
            }
            if (currentDBStructVersion.CompareTo(new Version("1.6.4")) < 0)
            {
                ExecSQL_UpdateDBStruct_1_8_2();
            }

        }

        /// <summary>
        /// Returns true only when file creation, opening the connection and all schema steps finish
        /// without throwing; any exception is swallowed and reported as false.
        /// </summary>
        public bool Reload()
        {
            bool retValue = false;
            try
            {
                //DB File
                if (!File.Exists(mDBPath))
                {
                    // A missing file gets all tables and its version row through a short-lived
                    // connection of its own before the shared one is opened.
                    CreateEmptyDB(mDBPath);
                }

                //Reset 
                if (mConnection != null && mConnection.State == ConnectionState.Open)
                {
                    // The previous shared connection is closed before the field is replaced, so it
                    // does not stay open beside the new one.
                    mConnection.Close();
                }

                //Open Connection
                mConnection = SqlClass.CreateConnectionFromFile(mDBPath);

                //Another Need Check
                Check_XXX();

                retValue = true;
            }
            catch
            {

            }
            return retValue;
        }

        /// <summary>
        /// Creates transfer_info with every column the upgrade steps add, so a new database already
        /// has the latest layout. Returns true only when SqlClass leaves the error text empty; an
        /// exception returns false.
        /// </summary>
        bool CreateTable_transfer_info(SqliteConnection con)
        {
            string commandText = @"CREATE TABLE IF NOT EXISTS transfer_info (
file_name TEXT,
file_path TEXT,
stime INTEGER,
file_size INTEGER,
progress_size INTEGER,
Device_id TEXT,
type INTEGER,
identity TEXT,
filelist TEXT,
completed_time INTEGER,
is_download INTEGER,
cloud_type TEXT,
cloud_key TEXT,
cloud_token TEXT,
auth_cost_time INTEGER,
is_read INTEGER,
case_id INTEGER,
ucode TEXT,
ip TEXT,
dev_type INTEGER,
is_cloud INTEGER,
body TEXT,
cur_size INTEGER NOT NULL DEFAULT 0,
status INTEGER NOT NULL DEFAULT 0,
completed_size INTEGER NOT NULL DEFAULT 0,
expire_time INTEGER NOT NULL DEFAULT 0,
cloud_id INTEGER NOT NULL DEFAULT 0,
transfer_from INTEGER NOT NULL DEFAULT 0,
fsType INT NOT NULL DEFAULT 0,
duration INT NOT NULL DEFAULT 0,
url TEXT,
thumb_url TEXT,
cloud_status INTEGER NOT NULL DEFAULT 0,
hostId INTEGER DEFAULT 0,
hostSessionType INTEGER DEFAULT 0,
sourceCaseId INTEGER DEFAULT 0,
sourceHostSessionType INTEGER DEFAULT 0,
targetCaseId INTEGER DEFAULT 0,
state INTEGER NOT NULL DEFAULT 0,
check_status INTEGER NOT NULL DEFAULT 0)";

            try
            {
                string strError = string.Empty;

                SqlClass.ExecuteNoneQuery(commandText, con, null, null, ref strError);

                return string.IsNullOrEmpty(strError);
            }
            catch
            {
                return false;
            }

        }

        /// <summary>
        /// Creates the two-column vlan_info table; the 1.7.5 step runs the same statement for files
        /// that were created without it.
        /// </summary>
        bool CreateTable_vlan_info(SqliteConnection con)
        {
            string commandText = @"CREATE TABLE IF NOT EXISTS vlan_info (ip TEXT,last_time INTEGER)";

            try
            {
                string strError = string.Empty;

                SqlClass.ExecuteNoneQuery(commandText, con, null, null, ref strError);

                return string.IsNullOrEmpty(strError);
            }
            catch
            {
                return false;
            }

        }

        /// <summary>
        /// Builds a new database through its own connection: both data tables, db_info, and a
        /// version row holding mCureenDBStructVersion.
        /// </summary>
        bool CreateEmptyDB(string strDBPath)
        {
            bool retValue = true;

            //make connection
            SqliteConnection con = SqlClass.CreateConnectionFromFile(strDBPath);

            try
            {
                // The && chain skips each later table step once one has failed, but db_info and
                // the version row are written either way.
                retValue = retValue && CreateTable_transfer_info(con);
                retValue = retValue && CreateTable_vlan_info(con);
                SqlClass.ExecuteNoneQuery("CREATE TABLE IF NOT EXISTS db_info (infokey INTEGER, infovalue TEXT)", con);
                // The connection is passed explicitly because this runs from Reload before the
                // shared connection is opened on this file.
                SetDBVersion(mCureenDBStructVersion, con);
            }
            catch
            {
                retValue = false;
            }
            finally
            {
                // The connection is closed whether creation succeeded or threw; Reload then opens
                // the shared one on the same path.
                con.Close();
            }

            return retValue;
        }

        /// <summary>
        /// Looks the table name up in sqlite_master on the shared connection; true when a row comes
        /// back.
        /// </summary>
        bool IsExistsTable_transfer_info()
        {
            string strError = string.Empty;
            return SqlClass.CheckExistData("SELECT name FROM sqlite_master WHERE type = 'table' AND name = 'transfer_info'", mConnection, ref strError);
        }

        /// <summary>
        /// An empty or missing version in db_info is treated as 1.6.4, so the 1.6.5 through 1.7.5
        /// steps all run; a malformed stored string makes the Version constructor throw, which
        /// reaches the catch in Reload.
        /// </summary>
        Version Get_CurrentDBVersion()
        {
            //default
            Version retValue = new Version("1.6.4");

            string strVersion = Get_DBInfo(DBInfoKey.key_Version);
            if (strVersion.Length > 0)
            {
                retValue = new Version(strVersion);
            }

            return retValue;

        }

        /// <summary>
        /// key.ToString("d") renders the enum as its decimal number, which Convert.ToInt32 turns
        /// back into an int for the WHERE clause. Column 1 of the first row, infovalue, is
        /// returned; no row or any exception yields an empty string.
        /// </summary>
        public string Get_DBInfo(DBInfoKey key)
        {

            string strValue = "";
            try
            {
                string sql = string.Format("select * from db_info where infokey = {0}", Convert.ToInt32(key.ToString("d")));

                DataTable dt = SqlClass.ExecuteSQL(sql, mConnection);
                if (dt != null && dt.Rows.Count > 0)
                {
                    strValue = dt.Rows[0][1].ToString();
                }

            }
            catch
            {

            }

            return strValue;
        }

        /// <summary>
        /// Writes the version through the given connection so it can be called from CreateEmptyDB.
        /// </summary>
        private bool SetDBVersion(Version ver, SqliteConnection con)
        {
            return Insert_DBInfo(DBInfoKey.key_Version, ver.ToString(), con);
        }

        /// <summary>
        /// Public overload that writes through the shared connection.
        /// </summary>
        public bool Insert_DBInfo(DBInfoKey key, string value)
        {
            return Insert_DBInfo(key, value, null);
        }

        /// <summary>
        /// A null con means the shared connection. db_info has no unique key, so this always adds a
        /// row; inserting a key twice leaves two rows and Get_DBInfo returns the first one the
        /// query yields. Success means the error text stayed empty; an exception returns false.
        /// </summary>
        private bool Insert_DBInfo(DBInfoKey key, string value, SqliteConnection con)
        {
            bool retValue = false;

            if (con == null)
            {
                con = mConnection;
            }

            try
            {
                string strError = string.Empty;

                string strInsert = string.Format("insert into db_info (infokey,infovalue) values ({0},'{1}')", Convert.ToInt32(key.ToString("d")), value);

                SqlClass.ExecuteNoneQuery(strInsert, con, null, null, ref strError);

                retValue = (strError.Length <= 0 ? true : false);

            }
            catch
            {

            }
            return retValue;
        }

        /// <summary>
        /// Overwrites the stored version in place rather than adding a row.
        /// </summary>
        private bool UpdateDBVersion(Version ver)
        {
            return Update_DBInfo(DBInfoKey.key_Version, ver.ToString());
        }

        /// <summary>
        /// Rewrites infovalue for every row with this key; when no such row exists the UPDATE
        /// changes nothing and still returns true, because no error text is produced.
        /// </summary>
        bool Update_DBInfo(DBInfoKey key, string value)
        {
            bool retValue = false;
            try
            {
                string strError = string.Empty;

                string strUpdate = string.Format("update db_info set infovalue = '{0}' where infokey = {1}", value, Convert.ToInt32(key.ToString("d")));

                SqlClass.ExecuteNoneQuery(strUpdate, mConnection, null, null, ref strError);

                retValue = (strError.Length <= 0 ? true : false);

            }
            catch
            {

            }

            return retValue;
        }

        /// <summary>
        /// Each upgrade step adds one column, or for 1.7.5 the vlan_info table, on the shared
        /// connection; they pass no error string and return nothing, so Check_XXX cannot tell
        /// whether a step succeeded.
        /// </summary>
        void ExecSQL_UpdateDBStruct_1_6_5()
        {
            SqlClass.ExecuteNoneQuery("ALTER TABLE transfer_info ADD fsType INT NOT NULL DEFAULT 0", mConnection);
        }

        void ExecSQL_UpdateDBStruct_1_7_3()
        {
            SqlClass.ExecuteNoneQuery("ALTER TABLE transfer_info ADD duration INT NOT NULL DEFAULT 0", mConnection);
        }

        void ExecSQL_UpdateDBStruct_1_7_4()
        {
            SqlClass.ExecuteNoneQuery("ALTER TABLE transfer_info ADD cloud_status INTEGER NOT NULL DEFAULT 0", mConnection);
        }

        void ExecSQL_UpdateDBStruct_1_7_5()
        {
            SqlClass.ExecuteNoneQuery("CREATE TABLE IF NOT EXISTS vlan_info (ip TEXT,last_time INTEGER)", mConnection);
        }

        /// <summary>
        /// Adds sourceCaseId without NOT NULL, matching its definition in
        /// CreateTable_transfer_info.
        /// </summary>
        void ExecSQL_UpdateDBStruct_1_8_2()
        {
            SqlClass.ExecuteNoneQuery("ALTER TABLE transfer_info ADD sourceCaseId INTEGER DEFAULT 0", mConnection);
        }


        /// <summary>
        /// Insert File Transfer
        /// </summary>
        /// <param name="task">File Task</param>
        /// <param name="removeOldData">true remove data</param>
        /// <returns>true Success false failed</returns>
        public bool InsertFileTransfer(TaskInfo task, bool removeOldData = false)
        {
            string commandText = "";
            string strError = string.Empty;

            //log
            Console.WriteLine("Add Task, CaseId: {0}", task.Identify);


            //check data exist if do not replace
            if (removeOldData == false)
            {
                // Without removeOldData an existing row with the same case_id stops the insert and
                // returns false, leaving the stored task unchanged.
                commandText = string.Format("SELECT case_id FROM transfer_info WHERE case_id = '{0}'", SqlText(task.Identify));
                DataTable dt = SqlClass.ExecuteSQL(commandText, mConnection);

                if (dt != null && dt.Rows.Count > 0)
                { return false; }
            }

            //con
            SqliteConnection con = SqlClass.CreateConnectionFromFile(mDBPath);

            // sbOne collects the column list and sbTwo the matching values; they are appended in
            // pairs so that positions line up.
            StringBuilder sbOne = new StringBuilder(100);
            StringBuilder sbTwo = new StringBuilder(100);

            string commandTextInsert = string.Empty;
            if (removeOldData == true)
            {
                //Del
                commandText = string.Format("DELETE FROM transfer_info WHERE case_id = '{0}';", SqlText(task.Identify));
                // The DELETE and the INSERT are sent as one command text separated by a semicolon.
                commandText = commandText + "insert or replace into transfer_info ({0}) values ({1})";
            }
            else
            {
                commandText = "insert or replace into transfer_info ({0}) values ({1})";
            }

            try
            {
                sbOne.Length = 0;
                sbTwo.Length = 0;

                //identity
                sbOne.Append(", case_id");
                // Every value is wrapped in quotes, numbers included; SQLite type affinity stores
                // numeric text in INTEGER columns as integers, so reads return numbers.
                sbTwo.Append(", '" + SqlText(task.Identify) + "'");

                //2. file type
                sbOne.Append(", type");
                sbTwo.Append(", '" + ((int)task.Type) + "'");

                //5. body
                sbOne.Append(", body");
                // body goes through Common.EncryptDES directly, while the other text fields use
                // EncryptStr, which skips encryption for empty input.
                sbTwo.Append(", '" + Common.EncryptDES(task.Body, mDBDesKey, mDBDesKey) + "'");

                //4. file name
                sbOne.Append(", file_name");
                sbTwo.Append(", '" + EncryptStr(task.FileName) + "'");

                //status
                sbOne.Append(", status");
                // status here and state further down both receive GetState(); Row2Task reads only
                // state.
                sbTwo.Append(", '" + task.GetState() + "'");

                //6. CreateTime
                sbOne.Append(", stime");
                // Times are stored as Unix milliseconds and turned back into local DateTime values
                // by Millimseconds2DateTime when rows are read.
                sbTwo.Append(", '" + DateTime2Millimseconds(task.CreateTime) + "'");

                //7. CompletedTime
                sbOne.Append(", completed_time");
                sbTwo.Append(", '" + DateTime2Millimseconds(task.CompletedTime) + "'");

                //8. file path
                sbOne.Append(", file_path");
                sbTwo.Append(", '" + EncryptStr(task.FilePath) + "'");

                //9. URL
                sbOne.Append(", url");
                sbTwo.Append(", '" + EncryptStr(task.Url) + "'");

                //10. Cloud
                sbOne.Append(", is_cloud");
                sbTwo.Append(", '" + (task.IsCloud ? 1 : 0) + "'");

                //15. CloudType
                sbOne.Append(", cloud_type");
                // Cloud type, key and token are escaped but not encrypted, and Row2Task reads them
                // back as plain text.
                sbTwo.Append(", '" + SqlText(task.CloudType) + "'");
                //16. CloudKey
                sbOne.Append(", cloud_key");
                sbTwo.Append(", '" + SqlText(task.CloudKey) + "'");
                //17. CloudToken
                sbOne.Append(", cloud_token");
                sbTwo.Append(", '" + SqlText(task.CloudToken) + "'");

                //3. file size
                sbOne.Append(", file_size");
                sbTwo.Append(", '" + task.FileSize + "'");

                //5. progress size
                sbOne.Append(", progress_size");
                // A new row always starts with progress_size and, below, check_status at 0.
                sbTwo.Append(", '" + 0 + "'");

                //6. sender ID
                sbOne.Append(", Device_id");
                // task.Device is dereferenced here, so a null device throws inside the try and the
                // row is not written.
                sbTwo.Append(", '" + SqlText(task.Device.DeviceID) + "'");

                //7. state
                sbOne.Append(", state");
                sbTwo.Append(", '" + task.GetState() + "'");

                //8. check status
                sbOne.Append(", check_status");
                sbTwo.Append(", '" + 0 + "'");

                //11. is read
                sbOne.Append(", is_read");
                sbTwo.Append(", '" + (task.IsRead ? "1" : "0") + "'");

                //12. expire_time
                sbOne.Append(", expire_time");
                sbTwo.Append(", '" + DateTime2Millimseconds(task.ExpireTime) + "'");

                //case_id
                sbOne.Append(", cloud_id");
                sbTwo.Append(", '" + task.CloudID + "'");

                //13. transferFrom
                sbOne.Append(", transfer_from");
                sbTwo.Append(", '" + ((int)task.TransferFrom) + "'");
                //13. ucode
                sbOne.Append(", ucode");
                // ucode ties the row to the current account and matches the encrypted-id filters
                // in the query methods.
                sbTwo.Append(", '" + EncryptStr(CurrentUserId) + "'");
                //13. ip
                sbOne.Append(", ip");
                // The ip column holds the numeric device type; Row2Task reads it back as
                // DeviceType when it builds a device for the row.
                sbTwo.Append(", '" + ((int)task.Device.DeviceType) + "'");
                //14. downlaod url
                sbOne.Append(", url");
                sbTwo.Append(", '" + EncryptStr(task.Download_Url) + "'");
                //14. thumb url
                sbOne.Append(", thumb_url");
                sbTwo.Append(", '" + EncryptStr(task.Thumb_Url) + "'");
                //file type
                sbOne.Append(", fsType");
                sbTwo.Append(", '" + ((int)task.FileType) + "'");

                //8. Duration
                sbOne.Append(", duration");
                sbTwo.Append(", '" + task.Duration + "'");

                sbOne.Append(", is_download");
                sbTwo.Append(", '" + (task.IsDownload ? "1" : "0") + "'");

                // TrimStart(',') drops the leading comma of each list; for example ", case_id,
                // type" becomes " case_id, type", and the values list is trimmed the same way
                // before both fill the {0} and {1} placeholders.
                commandTextInsert += string.Format(commandText, sbOne.ToString().TrimStart(','), sbTwo.ToString().TrimStart(','));
                SqlClass.ExecuteNoneQuery(commandTextInsert, con, null, null, ref strError);
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "Insert File Transfer");
            }
            finally
            {
                if (strError.IsNotEmpty())
                {
                    Log.Warning(strError, "Insert File Transfer");
                }
            }

            // The per-call connection is closed and disposed only when it is still open.
            if (con != null && con.State == ConnectionState.Open)
            {
                con.Close();
                con.Dispose();
                con = null;
            }

            sbOne = null;
            sbTwo = null;

            // The result depends only on the error text from ExecuteNoneQuery.
            if (strError.Length > 0)
            { return false; }

            return true;
        }


        /// <summary>
        /// Update File Transfer
        /// </summary>
        /// <param name="taskInfo">Task Info</param>
        /// <returns>true success false failed</returns>
        public bool UpdateFileTransfer(TaskInfo taskInfo)
        {
            string strError = string.Empty;

            //condb
            SqliteConnection con = SqlClass.CreateConnectionFromFile(mDBPath);

            try
            {
                string commandText = "UPDATE transfer_info SET {0} WHERE case_id = '{1}'";

                StringBuilder sbOne = new StringBuilder(100);

                //9. State
                sbOne.Length = 0;
                // State, completion time and completed_size are always written; completed_size is
                // the column Row2Task loads into ProgressSize.
                sbOne.Append(string.Format(" state = '{0}', completed_time = '{1}', completed_size = '{2}'",
                    taskInfo.GetState().ToString(),
                    DateTime2Millimseconds(taskInfo.CompletedTime).ToString(),
                    taskInfo.CompletedSize.ToString()));

                //Cloud
                if (taskInfo.IsCloud)
                {
                    // Cloud columns are rewritten only for cloud tasks, so other rows keep their
                    // stored cloud fields.
                    sbOne.Append(string.Format(", is_download = '{0}', cloud_type = '{1}', cloud_key = '{2}', cloud_token = '{3}'",
                        taskInfo.IsDownload ? 1 : 0, SqlText(taskInfo.CloudType), SqlText(taskInfo.CloudKey), SqlText(taskInfo.CloudToken)));
                }

                sbOne.Append(string.Format(", auth_cost_time = '{0}'", taskInfo.AuthCostTime));

                sbOne.Append(string.Format(", is_read = '{0}'", (taskInfo.IsRead ? 1 : 0)));

                // expire_time changes only for a completed cloud task that is not a download.
                if (taskInfo.IsCloud && !taskInfo.IsDownload && taskInfo.Status == TaskStatusEnum.Completed)
                {
                    sbOne.Append(string.Format(", expire_time = '{0}'", DateTime2Millimseconds(taskInfo.ExpireTime)));
                }

                // The SET list starts with a space rather than a comma, so no trimming is needed;
                // the WHERE clause matches the escaped case_id.
                SqlClass.ExecuteNoneQuery(string.Format(commandText, sbOne.ToString(), SqlClass.ReplaceSqlStr(taskInfo.Identify)), con, null, null, ref strError);

            }
            catch (Exception ex)
            {
                Log.Warning(ex, "Update Single File Transfer");
            }
            finally
            {
                // Closing happens in finally, so the per-call connection is released even after an
                // exception.
                if (con != null && con.State == ConnectionState.Open)
                {
                    con.Close();
                    con.Dispose();
                    con = null;
                }

                if (strError.IsNotEmpty())
                {
                    Log.Warning(strError, "Update Single File Transfer Error");
                }
            }

            if (strError.Length > 0)
            { return false; }
            return true;

        }

        /// <summary>
        /// Update File Transfer For Commit
        /// </summary>
        /// <param name="identity">identity</param>
        /// <returns>true success false failed</returns>
        public bool UpdateFileTransferCommit(string identity)
        {
            string strError = string.Empty;

            //condb
            SqliteConnection con = SqlClass.CreateConnectionFromFile(mDBPath);

            try
            {
                // Marks the row as read by setting is_read to 1; when no row matches the case_id
                // nothing changes and the call still returns true, because no error text is
                // produced.
                string commandText = "UPDATE transfer_info SET is_read = 1 WHERE case_id = '{0}'";

                SqlClass.ExecuteNoneQuery(string.Format(commandText, SQLite3Class.ReplaceSqlStr(identity)), con, null, null, ref strError);

            }
            catch (Exception ex)
            {
                Log.Warning(ex, "Update Commit File Transfer");
            }
            finally
            {
                if (con != null && con.State == ConnectionState.Open)
                {
                    con.Close();
                    con.Dispose();
                    con = null;
                }

                if (strError.IsNotEmpty())
                {
                    Log.Warning(strError, "Update Commit File Transfer Error");
                }
            }

            if (strError.Length > 0)
            { return false; }
            return true;

        }

        /// <summary>
        /// Returns true when a matching row exists on the shared connection; cloudId is compared
        /// with case_id, not with cloud_id.
        /// </summary>
        public bool ExistsCloudID(string deviceId, string cloudId)
        {
            //command text
            string commandText = "SELECT case_id FROM transfer_info WHERE {0}";

            //1. query string
            StringBuilder sbReturnQuery = new StringBuilder("1=1");
            // Both ids must be non-empty to filter; otherwise the statement is only WHERE 1=1 and
            // the result is true whenever the table holds any row.
            if (deviceId.Length > 0 && cloudId.Length > 0)
            {
                sbReturnQuery.Append(String.Format(" AND ucode='{0}' AND device_id='{1}' AND case_id='{2}'"
                    , Common.EncryptDES(CurrentUserId, mDBDesKey, mDBDesKey)
                    , SqlClass.ReplaceSqlStr(deviceId), SqlClass.ReplaceSqlStr(cloudId)));
            }

            //select
            DataTable dt = SqlClass.ExecuteSQL(string.Format(commandText, sbReturnQuery.ToString()), mConnection);

            return (dt != null && dt.Rows.Count > 0);
        }



        /// <summary>
        /// Delete File Trasnfer
        /// </summary>
        /// <param name="identity">identity</param>
        /// <returns></returns>
        public bool DeleteFileTransfer(string identity)
        {
            // Removes the row with this case_id through the shared connection; no ucode filter is
            // applied, so it matches rows of any account.
            string strError = string.Empty;

            try
            {
                string commandText = "DELETE FROM transfer_info WHERE case_id = '{0}'";

                SqlClass.ExecuteNoneQuery(string.Format(commandText, SQLite3Class.ReplaceSqlStr(identity)), mConnection, null, null, ref strError);
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "Delete File Transfer");
            }
            finally
            {
                if (strError.IsNotEmpty())
                {
                    Log.Warning(strError, "Dlete File Transfer Error");
                }
            }

            if (strError.Length > 0)
            { return false; }

            return true;
        }

        /// <summary>
        /// Read on each access, so the ucode filters follow whichever account AirSocket.Shares.User
        /// reports at the time of the call.
        /// </summary>
        string CurrentUserId
        {
            get
            {
                return AirSocket.Shares.User.AccountId;
            }
        }

        /// <summary>
        /// Clear File Trasnfers of a device
        /// </summary>
        /// <param name="strDeviceId">device id</param>
        /// <returns></returns>
        public bool ClearFileTransfer(string strDeviceId)
        {
            string strError = string.Empty;

            try
            {
                string commandText = "DELETE FROM transfer_info WHERE {0}";

                StringBuilder strBuilder = new StringBuilder(100);
                strBuilder.Length = 0;
                // Limits the delete to rows whose ucode is the current encrypted account id and
                // whose Device_id is the escaped device id.
                strBuilder.Append("ucode='" + Common.EncryptDES(CurrentUserId, mDBDesKey, mDBDesKey) + "' AND Device_id= '" + SQLite3Class.ReplaceSqlStr(strDeviceId) + "'");

                SqlClass.ExecuteNoneQuery(string.Format(commandText, strBuilder.ToString()), mConnection, null, null, ref strError);

            }
            catch (Exception ex)
            {
                Log.Warning(ex, "Clear File Transfer");
            }
            finally
            {
                if (strError.IsNotEmpty())
                {
                    Log.Warning(strError, "Clear File Transfer Error");
                }
            }

            if (strError.Length > 0)
            { return false; }

            return true;
        }



        /// <summary>
        /// Get File Transfers
        /// </summary>
        /// <returns>file transfer list</returns>
        public List<TaskInfo> GetFileTransfers(string deviceid)
        {
            //init
            List<TaskInfo> retValue = new List<TaskInfo>();

            string commandText = "SELECT * FROM transfer_info WHERE {0}";

            StringBuilder sbReturnQuery = new StringBuilder("1=1");

            // An empty deviceid returns every stored task for all users; a non-empty one limits
            // rows to the current user and that device.
            if (deviceid.Length > 0)
            {
                sbReturnQuery.Append(String.Format(" AND ucode = '{0}' AND device_id='{1}'"
                    , Common.EncryptDES(CurrentUserId, mDBDesKey, mDBDesKey), SqlClass.ReplaceSqlStr(deviceid)));
            }

            DataTable dt = SqlClass.ExecuteSQL(string.Format(commandText, sbReturnQuery.ToString()), mConnection);

            if (dt != null && dt.Rows.Count > 0)
            {
                foreach (DataRow row in dt.Rows)
                {
                    // A null device makes Row2Task build a separate AirDevice for each row from
                    // its Device_id and ip columns.
                    retValue.Add(Row2Task(row, null));
                }
            }

            return retValue;

        }

        public List<TaskInfo> GetNearbyFileTransfers()
        {
            List<TaskInfo> retValue = new List<TaskInfo>();

            string commandText = "SELECT * FROM transfer_info WHERE {0}";

            // Selects completed file tasks whose transfer_from is 1; SQLite column names are
            // case-insensitive, so TYPE, STATUS and TRANSFER_FROM match the lower-case schema. The
            // filter reads status, not state, and has no ucode condition.
            StringBuilder sbReturnQuery = new StringBuilder(string.Format("TYPE={0} AND STATUS={1} AND TRANSFER_FROM={2}", (int)TaskTypeEnum.File, (int)TaskStatusEnum.Completed, 1));

            DataTable dt = SqlClass.ExecuteSQL(string.Format(commandText, sbReturnQuery.ToString()), mConnection);

            if (dt != null && dt.Rows.Count > 0)
            {
                foreach (DataRow row in dt.Rows)
                {
                    retValue.Add(Row2Task(row, null));
                }
            }

            return retValue;
        }

        public bool DeleteNearbyTransfers( )
        {
            // Uses the same predicate as GetNearbyFileTransfers, so it removes exactly the rows
            // that method returns.
            String commandText = string.Format("DELETE FROM transfer_info WHERE TYPE={0} AND STATUS={1} AND TRANSFER_FROM={2}", (int)TaskTypeEnum.File, (int)TaskStatusEnum.Completed, 1);
            string strError = string.Empty;

            SqlClass.ExecuteNoneQuery(commandText, mConnection, null, null, ref strError);
            return string.IsNullOrEmpty(strError);
        }

        public List<TaskInfo> GetFileTransfersWithDate(AirDevice device, string date, int limit, long minTaskIndex)
        {
            //init
            List<TaskInfo> retValue = new List<TaskInfo>();

            // Newest rows come first, so LIMIT keeps the most recent limit tasks at or before
            // date.
            string commandText = "SELECT * FROM transfer_info WHERE {0} ORDER BY stime DESC LIMIT {1}";

            StringBuilder sbReturnQuery = new StringBuilder("1=1");
            if (device.DeviceID.Length > 0)
            {
                sbReturnQuery.Append(String.Format(" AND ucode = '{0}' AND device_id='{1}'"
                    , Common.EncryptDES(CurrentUserId, mDBDesKey, mDBDesKey), SqlClass.ReplaceSqlStr(device.DeviceID)));
            }

            if (!string.IsNullOrEmpty(date))
            {
                // stime holds Unix milliseconds, so date is compared with that number; SQLite
                // applies the INTEGER affinity of stime to the quoted text before comparing.
                sbReturnQuery.Append(string.Format(" AND stime <= '{0}'", SqlClass.ReplaceSqlStr(date)));
            }

            DataTable dt = SqlClass.ExecuteSQL(string.Format(commandText, sbReturnQuery.ToString(), limit), mConnection);

            if (dt != null && dt.Rows.Count > 0)
            {
                int count = 1;
                foreach (DataRow row in dt.Rows)
                {
                    TaskInfo task = Row2Task(row, device);
                    // Indexes count down from minTaskIndex in query order; with minTaskIndex 100
                    // and three rows, newest to oldest get 99, 98 and 97.
                    task.TaskIndex = minTaskIndex - count;
                    retValue.Add(task);

                    count += 1;
                }
            }
            // Reversing puts the page in oldest-to-newest order, so in the example the indexes
            // read 97, 98, 99 and stay below the page that started at 100.
            retValue.Reverse();
            return retValue;
        }

        public List<TaskInfo> GetFileTransfers(AirDevice device)
        {
            //init
            List<TaskInfo> retValue = new List<TaskInfo>();

            string commandText = "SELECT * FROM transfer_info WHERE {0} ORDER BY stime asc";

            StringBuilder sbReturnQuery = new StringBuilder("1=1");
            if (device.DeviceID.Length > 0)
            {
                sbReturnQuery.Append(String.Format(" AND ucode = '{0}' AND device_id='{1}'"
                    , Common.EncryptDES(CurrentUserId, mDBDesKey, mDBDesKey), SqlClass.ReplaceSqlStr(device.DeviceID)));
            }

            DataTable dt = SqlClass.ExecuteSQL(string.Format(commandText, sbReturnQuery.ToString()), mConnection);

            if (dt != null && dt.Rows.Count > 0)
            {
                foreach (DataRow row in dt.Rows)
                {
                    // Every task in the list shares the device object passed in.
                    retValue.Add(Row2Task(row, device));
                }
            }

            return retValue;
        }


        /// <summary>
        /// get the file tansfer which are not commited yet
        /// </summary>
        /// <returns></returns>
        public List<TaskInfo> GetFileTransfersNotCommit()
        {
            List<TaskInfo> taskInfoList = new List<TaskInfo>();

            // Returns only the current user's rows whose state equals the Completed enum value,
            // converted with a null device.
            DataTable dt = SqlClass.ExecuteSQL(string.Format("SELECT * FROM transfer_info WHERE ucode = '{0}' AND state = {1}", Common.EncryptDES(CurrentUserId, mDBDesKey, mDBDesKey), (int)TaskStatusEnum.Completed), mConnection);

            if (dt != null && dt.Rows.Count > 0)
            {
                foreach (DataRow row in dt.Rows)
                {
                    taskInfoList.Add(Row2Task(row, null));
                }
            }

            return taskInfoList;
        }


        /// <summary>
        /// repair the file transfer sttate
        /// </summary>
        /// <returns></returns>
        public bool RepairFileTransferState()
        {
            bool retValue = false;

            string strErr = string.Empty;

            // Rows whose state holds the Completed or Connecting enum value are set to state 2,
            // which Row2Task maps to Failed, and their completion time, check status and auth time
            // are reset to 0. The filter has no ucode, so rows of every user are changed. Returns
            // true when no error text comes back.
            string strSQL = string.Format("UPDATE transfer_info SET state = 2, completed_time = 0, check_status = 0, auth_cost_time = 0 WHERE state in ({0}, {1})", (int)TaskStatusEnum.Completed, (int)TaskStatusEnum.Connecting);

            SqlClass.ExecuteNoneQuery(strSQL
                , mConnection, null, null, ref strErr);

            if (strErr.Length <= 0)
            {
                retValue = true;
            }

            return retValue;

        }


        #region common

        /// <summary>
        /// A null value becomes an empty string before escaping, so optional task fields always
        /// produce a quoted value.
        /// </summary>
        private string SqlText(string value)
        {
            return SqlClass.ReplaceSqlStr(value ?? string.Empty);
        }

        /// <summary>
        /// Empty input returns an empty string without calling DecryptDES.
        /// </summary>
        string DecryptStr(string str)
        {
            string retStr = "";

            if (str.IsNotEmpty())
            {
                retStr = Common.DecryptDES(str, mDBDesKey, mDBDesKey);
            }

            return retStr;
        }

        /// <summary>
        /// Builds a TaskInfo from one transfer_info row, decrypting the fields that were encrypted
        /// on insert and turning the stored state number into a status. A passed device is attached
        /// as is; without one, a device is built from the row.
        /// </summary>
        TaskInfo Row2Task(DataRow dr, AirDevice device)
        {
            TaskInfo retValue = new TaskInfo();

            // All reads sit in one try, so an exception stops filling fields, is logged, and the
            // partly filled task is still returned.
            try
            {
                //1. identity
                retValue.Identify = LocalizationExtensions.GetValue<string>(dr["case_id"], "");

                //2. file type
                retValue.Type = (TaskTypeEnum)Common.GetValue<int>(dr["type"], 0);

                //4. file name
                retValue.FileName = DecryptStr(Common.GetValue<string>(dr["file_name"], ""));

                //5. body
                retValue.Body = DecryptStr(Common.GetValue<string>(dr["body"], ""));

                //6. create time
                retValue.CreateTime = Millimseconds2DateTime(Common.GetValue<long>(dr["stime"], 0)); ;
                //7. completed time
                retValue.CompletedTime = Millimseconds2DateTime(Common.GetValue<long>(dr["completed_time"], 0));

                //8. file path
                retValue.FilePath = DecryptStr(Common.GetValue<string>(dr["file_path"], ""));

                //9. URL
                retValue.Url = DecryptStr(Common.GetValue<string>(dr["url"], ""));

                //3. file size
                retValue.FileSize = Common.GetValue<long>(dr["file_size"], 0);

                //5. progress size
                retValue.ProgressSize = Common.GetValue<long>(dr["completed_size"], 0);

                //15. CloudType
                retValue.CloudType = Common.GetValue<string>(dr["cloud_type"], "");
                //16. CloudKey
                retValue.CloudKey = Common.GetValue<string>(dr["cloud_key"], "");
                //17. CloudToken
                retValue.CloudToken = Common.GetValue<string>(dr["cloud_token"], "");

                //12. expire_time
                retValue.ExpireTime = Millimseconds2DateTime(Common.GetValue<long>(dr["expire_time"], 0)); ;

                //case_id
                retValue.CloudID = Common.GetValue<int>(dr["cloud_id"], 0);

                //13. transferFrom
                retValue.TransferFrom = (AirTransferFrom)Common.GetValue<int>(dr["transfer_from"], -1);

                //14. download url
                retValue.Download_Url = DecryptStr(Common.GetValue<string>(dr["url"], ""));

                //15. dthumb url
                retValue.Thumb_Url = DecryptStr(Common.GetValue<string>(dr["thumb_url"], ""));

                //16. file type
                retValue.FileType = (TaskFileTypeEnum)Common.GetValue<int>(dr["fsType"], 0);

                //17. duration
                retValue.Duration = Common.GetValue<int>(dr["duration"], 0);

                //18. is read
                retValue.IsRead = Common.GetValue<int>(dr["is_read"], 0) == 1 ? true : false;


                //10. Cloud
                int intIsCloud = Common.GetValue<int>(dr["is_cloud"], 0);
                retValue.IsCloud = (intIsCloud == 1);

                // An is_download value of 3 also marks the task as cloud, even when is_cloud is 0.
                int intIsDownload = Common.GetValue<int>(dr["is_download"], 0);
                if (intIsDownload == 3)
                {
                    retValue.IsCloud = true;

                    if (!string.IsNullOrEmpty(retValue.Url))
                    {
                        retValue.IsDownload = true;
                    }
                }
                else
                {
                    retValue.IsDownload = (intIsDownload == 1);
                }

                retValue.IsDownload = (Common.GetValue<int>(dr["is_download"], 0) == 1);

                //9. state
                TaskStatusEnum stateEum = TaskStatusEnum.Wait;
                // Stored state numbers map to TaskStatusEnum by the cases below; values without a
                // case, such as 0, 7 or 10, keep the Wait default. Codes 8, 12 and 13 also set
                // IsDownload or IsRead, overriding what the is_download and is_read columns gave.
                int iState = Common.GetValue<int>(dr["state"], 0);
                switch (iState)
                {
                    case 1:
                        stateEum = TaskStatusEnum.Start;
                        break;
                    case 2:
                        stateEum = TaskStatusEnum.Failed;
                        break;
                    case 3:
                        stateEum = TaskStatusEnum.Completed;
                        break;
                    case 4:
                        stateEum = TaskStatusEnum.Connecting;
                        break;
                    case 5:
                        stateEum = TaskStatusEnum.Cancel;
                        break;
                    case 6:
                        stateEum = TaskStatusEnum.Wait;
                        break;
                    case 8:
                        stateEum = TaskStatusEnum.Wait;
                        retValue.IsDownload = true;
                        break;
                    case 9:
                        stateEum = TaskStatusEnum.Refused;
                        break;
                    case 11:
                        stateEum = TaskStatusEnum.CancelledByOther;
                        break;
                    case 12:
                        stateEum = TaskStatusEnum.Completed;
                        retValue.IsRead = true;
                        break;
                    case 13:
                        stateEum = TaskStatusEnum.Completed;
                        retValue.IsRead = false;
                        break;
                }

                // Only Completed and Cancel pass through; every other status, including Start,
                // Connecting and Wait, becomes Failed. For example state 4 maps to Connecting and
                // ends as Failed, while 12 ends as Completed with IsRead true.
                switch (stateEum)
                {
                    case TaskStatusEnum.Completed:
                        break;
                    case TaskStatusEnum.Cancel:
                        break;
                    default:
                        stateEum = TaskStatusEnum.Failed;
                        break;
                }

                retValue.Status = stateEum;

                // Directory tasks are flagged, and AllowsRetry is true only when they are not
                // cloud tasks.
                if (retValue.Type == TaskTypeEnum.Directory)
                {
                    retValue.IsDirectory = true;
                    retValue.AllowsRetry = !retValue.IsCloud;
                }

                // When no device is supplied, a new AirDevice is built from the row's Device_id,
                // an empty name and the ip column cast to AirDeviceType.
                device = device ?? new AirDevice()
                {
                    DeviceID = Common.GetValue<string>(dr["Device_id"], string.Empty),
                    Name = "",
                    DeviceType = (AirDeviceType)Common.GetValue<int>(dr["ip"], 0)
                };
                retValue.Device = device;
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "Convert data row To Task Info.");
            }

            return retValue;
        }

        /// <summary>
        /// Date Time to millimseconds
        /// </summary>
        /// <param name="dt">date</param>
        /// <returns>millimseconds</returns>
        private long DateTime2Millimseconds(DateTime dt)
        {
            // Used for every time column written here: stime, completed_time and expire_time.
            return DateTimeHelper.ToUnixMilliseconds(dt);
        }

        /// <summary>
        /// millimseconds  To Date Time
        /// </summary>
        /// <param name="msTime">millimseconds</param>
        /// <returns>data</returns>
        private DateTime Millimseconds2DateTime(long msTime)
        {
            // ToLocalTime converts the helper's result to the machine's local zone before it
            // reaches TaskInfo.
            return DateTimeHelper.FromMilliseconds(msTime).ToLocalTime();
        }
        #endregion
    }
}
