/*
 * Stores app messages in a local SQLite database through one lazily created shared instance.
 * Construction settles the file path, moving a file from the documents folder into the database
 * folder. Reload then creates the file and its tables when missing, opens the long-lived
 * connection mConn and makes sure the DBInfo table records a schema version. Reads and deletes run
 * on mConn, while InsertMsg opens and closes its own connection to the same file. Message Content
 * and Tag are DES-encrypted on write and decrypted on read, and dates are kept as whole seconds
 * since DateTime.MinValue.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Text;
using SeldeVia;
using Mono.Data.Sqlite;

namespace GarroVik
{
	public class AirMsgDB:IDisposable
	{
		private SqliteConnection mConn;
		/// <summary>
		/// Schema version this code expects; written into new databases and compared with the
		/// stored version on every Reload.
		/// </summary>
		private Version mDbVersion;

		/// <summary>
		/// The first access runs the constructor, and with it Reload, so that caller pays for
		/// opening and possibly creating the database.
		/// </summary>
		public static AirMsgDB Instance
		{
			get
			{
                // Check before the lock to avoid creating a lock every time
                if (instance == null)
                {
                    // The second null test inside the lock keeps two threads that both passed the
                    // first test from each building an instance.
                    lock (locker)
                    {
                        // Double-check
                        if (instance == null)
                        {
                            instance = new AirMsgDB();
                        }
                    }
                }

                return instance;
			}
		}

		/// <summary>
		/// Overwritten in the constructor before any use; the file actually opened is chosen there.
		/// </summary>
		private string mDbFile = Path.Combine(Folder.DocumentFolder, "AirMsg999.db");
		/// <summary>
		/// Passed as both key and IV to every EncryptDES and DecryptDES call, so stored rows can
		/// only be read back with this same value.
		/// </summary>
		private readonly string mDesKey = Common.DB_DES_KEY;

		#region Constructor
		private AirMsgDB()
		{
            string docsDB = Path.Combine(Folder.DocumentFolder, "AirMsg999.db");
            string dotDB = Path.Combine(Folder.DBFolder, "AirMsg.db");

            mDbFile = dotDB;
            // No file at docsDB, or a successful move, leaves dotDB in use. A failed move keeps
            // dotDB when a file already exists there, and otherwise falls back to docsDB.
            if (File.Exists(docsDB))
            {
                try
                {
                    File.Move(docsDB, dotDB);
                }
                catch (Exception)
                {
                    if (!File.Exists(dotDB))
                    {
                        mDbFile = docsDB;
                    }
                }
            }
            // Must be set before Reload, because CreateDB writes it and Check_DBVersion compares
            // against it.
            mDbVersion = new Version("0.9");
			Folder.CheckFolder(Folder.DBFolder);
			// The result of Reload is ignored, so a failed open still yields an instance whose
			// mConn may be null.
			Reload();
		}
		#endregion

        #region IDisposable 实现

        /// <summary>
        /// Closes mConn and swallows any error. The static instance stays set, so Reload must run
        /// before the object is used again.
        /// </summary>
        public void Dispose()
        {
            try
            {
                if (mConn != null && mConn.State == ConnectionState.Open)
                    mConn.Close();
            }
            catch
            {
            }
        }
        #endregion
		#region 升级检测
		/// <summary>
		/// 检查数据库版本
		/// </summary>
		private void Check_DBVersion()
		{
			// Ensures DBInfo exists, then raises the stored version to mDbVersion when it is
			// lower. A missing version row reads as 0.9, so with mDbVersion at 0.9 no update runs.
			// Stored text that is not a valid version throws, which Reload catches.
			if(!Check_DBInfo_Exist())
			{
				CreateTable_DBInfo(mConn);
			}
			//取出数据库版本
			if(Get_DBInfo_Version().CompareTo(mDbVersion) < 0)
			{
				// Update_DBInfo only changes rows that already exist; it inserts none.
				Update_DBInfo_Version(mDbVersion);
			}
		}
		#endregion
		#region 数据库初始化管理
		
		/// <summary>
		/// 重载配置
		/// </summary>
		public bool Reload()
		{
			// Returns true only when the file exists or was created, the connection opened, and
			// the version check finished without throwing.
			bool r=false;
			try{
				// Creating the file first means a new database already has its tables and version
				// row before mConn opens it.
				if(!File.Exists(mDbFile))
				{
					CreateDB(mDbFile);
				}
				// Closing the old connection before replacing it lets Reload be called repeatedly.
				if(mConn != null && mConn.State == ConnectionState.Open)
				{
					mConn.Close();
				}

				mConn = SqlClass.CreateConnectionFromFile(mDbFile);
				Check_DBVersion();
				r = true;
			}
			catch
			{}

			return r;
		}
		/// <summary>
		/// Drops any existing DBInfo first, so calling this on a populated database discards all
		/// stored keys. Success means ExecuteNoneQuery reported no error text.
		/// </summary>
		private bool CreateTable_DBInfo(SqliteConnection conn)
		{
			string query = @"
Drop Table IF Exists [DBInfo];
CREATE TABLE [DBInfo] ( 
[keystate] INTEGER,
[value] TEXT
);
";

			try
			{
				string error = string.Empty;
				SqlClass.ExecuteNoneQuery(query, conn, null, null, out error);

				return string.IsNullOrEmpty(error);
			}
			catch
			{
				return false;
			}
		}

		private bool CreateTable_Blacklist(SqliteConnection conn)
		{
			string query = @"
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
				string error = string.Empty;
				SqlClass.ExecuteNoneQuery(query, conn, null, null, out error);

				return string.IsNullOrEmpty(error);
			}
			catch
			{
				return false;
			}
		}
		/// <summary>
		/// Drops and recreates AirMsg, losing all messages. MsgDate holds seconds since
		/// DateTime.MinValue.
		/// </summary>
		private bool CreateTable_AirMsg(SqliteConnection conn)
		{
			string query = @"
 Drop Table IF Exists [AirMsg];
 CREATE TABLE AirMsg(
 [ROWID] INTEGER PRIMARY KEY AUTOINCREMENT
,[MsgFrom] TEXT
,[PType] TEXT
,[AccountID] TEXT
,[Content] TEXT
,[Tag] TEXT
,[MsgDate] INTEGER
,[IsRead] INTEGER
)";
			try
			{
				string error = string.Empty;
				SqlClass.ExecuteNoneQuery(query, conn, null, null, out error);

				return string.IsNullOrEmpty(error);
			}
			catch
			{
				return false;
			}
		}

		/// <summary>
		/// 创建数据库
		/// </summary>
		private bool CreateDB(string path)
		{
			// The && chain stops at the first failed table, so AirMsg is not created when DBInfo
			// fails. The version insert's result does not affect r, and the temporary connection
			// is closed in finally either way.
			bool r = true;
			SqliteConnection conn = SqlClass.CreateConnectionFromFile(path);

			try
			{
				r = r && CreateTable_DBInfo(conn);
                r = r && CreateTable_AirMsg(conn);
				Insert_DBInfo_Version(mDbVersion, conn);
			}
			catch
			{
				r = false;
			}
			finally
			{
				conn.Close();
			}

			return r;
		}
		#endregion
		#region DBInfo表操作
		private bool Check_DBInfo_Exist()
		{
			string error = string.Empty;
			// Looks the table up by name in SQLite's sqlite_master catalog.
			return SqlClass.CheckExistData(@"
SELECT 
  name 
FROM 
  [sqlite_master] 
WHERE 
  type = 'table' AND 
  name = 'DBInfo' ;", mConn, out error);
		}
		private Version Get_DBInfo_Version()
		{
            Version version = new Version("0.9");
			string strValue = Get_DBInfo(DBInfoKey.key_Version);
			if(strValue.Length > 0)
			{
				version = new Version(strValue);
			}
			return version;
		}
		public string Get_DBInfo(DBInfoKey key)
		{
			string strValue = "";
			try
			{
				// key.ToString("d") gives the enum's numeric value, so keystate holds the integer,
				// not the member name. Only the first returned row is used; an empty string comes
				// back when there is no row or the query throws.
				DataTable dt = SqlClass.ExecuteSQL("Select value from [DBInfo] where keystate=" + Convert.ToInt32(key.ToString("d")) + ";", mConn);
				if(dt != null  && dt.Rows.Count > 0)
				{
					strValue = dt.Rows[0][0].ToString();
				}
			}
			catch
			{}
			return strValue;
		}

		private bool Insert_DBInfo_Version(Version ver, SqliteConnection conn)
		{
			// ToString(2) keeps major and minor only; for example, version 0.9 is stored as "0.9".
			return Insert_DBInfo(DBInfoKey.key_Version, ver.ToString(2), conn);
		}

		public bool Insert_DBInfo(DBInfoKey key, string value)
		{
			return Insert_DBInfo(key, value, null);
		}

		private bool Insert_DBInfo(DBInfoKey key, string value, SqliteConnection conn)
		{
			bool r = false;
			if(conn == null)
			{
				conn = mConn;
			}
			try
			{
				string error = string.Empty;
				// Adds a new row even when the key already exists; Get_DBInfo then reads only the
				// first match.
				SqlClass.ExecuteNoneQuery("INSERT INTO [DBInfo](keystate,value) VALUES("+Convert.ToInt32(key.ToString("d"))+",'"+SqlText(value)+"')",conn,null,null,out error);
				r = (error.Length == 0);
			}
			catch
			{}
			return r;
		}

		private bool Update_DBInfo_Version(Version ver)
		{
			return Update_DBInfo(DBInfoKey.key_Version, ver.ToString(2));
		}

		private bool Update_DBInfo(DBInfoKey key,string value)
		{
			bool r = false;
			try
			{
                string error = string.Empty;
                // Updates every row with this key; when none exists, the table is left unchanged.
                SqlClass.ExecuteNoneQuery("UPDATE [DBInfo] SET  value= '" + SqlText(value) + "' where keystate= " + Convert.ToInt32(key.ToString("d")), mConn, null, null, out error);
                r = (error.Length == 0);
			}
			catch
			{}
			return r;
		}
		#endregion
		#region 最近操作记录
		/// <summary>
		/// 插入消息
		/// </summary>
		public bool InsertMsg(AirMsgBase info)
		{
			string error=string.Empty;
			string sqlExecute = "insert into [AirMsg]({0}) values({1});\r\n";
            StringBuilder sqlField = new StringBuilder(100);
            StringBuilder sqlValues = new StringBuilder(100);
            string query = string.Empty;

            // Uses its own connection to mDbFile rather than mConn; it is closed and disposed in
            // finally.
            SqliteConnection conn = SqlClass.CreateConnectionFromFile(mDbFile);
			try
			{
                sqlField.Length = 0;
                sqlValues.Length = 0;

                // Each field and each value gets a leading comma. TrimStart later removes the
                // first one, so the two lists line up one to one.
                sqlField.Append(",MsgFrom");
                sqlValues.Append(",'" + SqlText(info.From) + "'");
                sqlField.Append(",PType");
                sqlValues.Append(",'" + SqlText(info.PType) + "'");
                sqlField.Append(",AccountID");
                sqlValues.Append(",'" + SqlText(info.AccountID) + "'");
                sqlField.Append(",Content");
                sqlValues.Append(",'" + SqlText(Common.EncryptDES(info.Content, mDesKey, mDesKey)) + "'");
                sqlField.Append(",Tag");
                // Content is always encrypted; Tag is encrypted only when not empty, and is
                // otherwise stored as an empty string.
                sqlValues.Append(",'" + (!LocalizationExtensions.IsEmpty(info.Tag) ? SqlText(Common.EncryptDES(info.Tag, mDesKey, mDesKey)) : "") + "'");
                sqlField.Append(",MsgDate");
                // Whole seconds written as quoted text; SQLite's INTEGER column affinity stores it
                // as a number.
                sqlValues.Append(",'" + GetNumberTime(info.Date) + "'");
                sqlField.Append(",IsRead");
                sqlValues.Append(",0");

                query += string.Format(sqlExecute, sqlField.ToString().TrimStart(','), sqlValues.ToString().TrimStart(','));

                SqlClass.ExecuteNoneQuery(query, conn, null, null, out error);
            }
			catch(Exception ex)
			{
                // Exceptions are logged and not rethrown; the return value is decided by the error
                // text alone.
                Log.Warning(ex, "AirMsgDB.InsertMsg");
			}
			finally
            {
				if(conn != null && conn.State == ConnectionState.Open)
				{
					conn.Close();
                    conn.Dispose();
                    conn = null;
				}
			}
            sqlField = null;
            sqlValues = null;
            if (error.Length > 0)
                return false;
            else
                return true;
		}

		public bool DeleteMsg(string strId)
		{
			bool r = false;
			try
			{
                string error = string.Empty;
                // The id is bound as a parameter, so it needs no quoting.
                string query="DELETE FROM [AirMsg] where ROWID=@id;";
                SqlClass.ExecuteNoneQuery(string.Empty + query, mConn, new SqliteParameter[] { new SqliteParameter("@id", strId) }, null, out error);
                return (error.Length == 0);
			}
			catch
			{}
			return r;
		}

	
		/// <summary>
		/// 取得全部消息
		/// </summary>
		public List<AirMsgBase> GetAllMsg(string accountId)
		{
			List<AirMsgBase> il = new List<AirMsgBase>();
			string sql = @"SELECT * FROM [AirMsg] {0} order by MsgDate;";
			// WHERE 1=1 lets the account filter be appended with AND whether or not it is used.
			StringBuilder sbWhere = new StringBuilder("WHERE 1=1 ");

            // An empty accountId returns messages for all accounts. A null one throws here, since
            // Length is read directly.
            if (accountId.Length > 0)
                sbWhere.Append(string.Format(" AND AccountID='{0}'", SqlText(accountId)));

			DataTable dt = SqlClass.ExecuteSQL(string.Format(sql, sbWhere.ToString()), mConn);
			if(dt != null && dt.Rows.Count > 0)
			{
				foreach(DataRow dr in dt.Rows)
				{
					il.Add(InitMsgFromDataRow(dr));
				}
			}

			return il;
		}

        public bool RemoveAll(string accountId)
        {
            bool r = false;
            try
            {
                string sqlExecute = string.Format("DELETE FROM [AirMsg] Where AccountID ='{0}';",SqlText(accountId));
                // True only when ExecuteNoneQuery returns a count above zero, so clearing an
                // account with no messages returns false.
                r = SqlClass.ExecuteNoneQuery(sqlExecute, mConn) > 0;
                return r;
            }
            catch (Exception)
            {

            }
            return r;
        }

        private AirMsgBase InitMsgFromDataRow(DataRow dr)
		{
			// If reading any field throws, the remaining fields stay unset, and the partly filled
			// object is still returned.
			AirMsgBase airMsgInfo= new AirMsgBase(null);
			try
			{
				airMsgInfo.PID = Common.GetValue<int>(dr["ROWID"], 0);
                airMsgInfo.PType = Common.GetValue<string>(dr["PType"], string.Empty);
                airMsgInfo.From = Common.GetValue<string>(dr["MsgFrom"], string.Empty);
				airMsgInfo.AccountID = Common.GetValue<string>(dr["AccountID"], string.Empty);
				airMsgInfo.Content = Common.DecryptDES(Common.GetValue<string>(dr["Content"],string.Empty), mDesKey, mDesKey);
				airMsgInfo.Tag = Common.DecryptDES(Common.GetValue<string>(dr["Tag"], string.Empty), mDesKey, mDesKey);
				airMsgInfo.Date = GetNormalTime(Common.GetValue<long>(dr["MsgDate"], 0));
			}
			catch
			{
			}
			return airMsgInfo;
		}

		private static string SqlText(string value)
		{
			// Doubles each single quote so the value can sit inside a '...' SQL literal; for
			// example, it's becomes it''s. Null stays null.
			return value == null ? null : value.Replace("'", "''");
		}
		#endregion
		#region 时间转换
		private long GetNumberTime(DateTime dt)
		{
			// The cast drops fractions. For example, 90.7 seconds after DateTime.MinValue is
			// stored as 90.
			return (long)dt.Subtract(DateTime.MinValue).TotalSeconds;
		}
		private DateTime GetNormalTime(long seconds) 
		{
			DateTime dt = DateTime.MinValue;
            // The result has DateTimeKind.Unspecified, whatever Kind the stored DateTime had.
            return dt.AddSeconds(seconds);
		}
		#endregion
		#region Lock for thread safe
		private static AirMsgDB instance = null;
		private static readonly object locker = new object();
		#endregion
	}
}
