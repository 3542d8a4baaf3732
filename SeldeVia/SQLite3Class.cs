/*
 * Static helpers over a Mono.Data.Sqlite connection, under the System.Data.SQLite type names. They
 * open a connection from a connection string or a file path, run queries into a DataTable or a
 * reader, run non-query commands, and replace single quotes in SQL text. No helper closes the
 * caller's connection after use. Failures are caught rather than thrown, and are reported as the
 * exception text in errMsg together with a null, empty or -1 result. ExecuteSQL reads through
 * ExecuteReader and copies the rows into a new table, and CheckExistData builds on ExecuteSQL.
 */
using System;
using System.Data;
using SQLiteCommand = Mono.Data.Sqlite.SqliteCommand;
using SQLiteConnection = Mono.Data.Sqlite.SqliteConnection;
using SQLiteDataReader = Mono.Data.Sqlite.SqliteDataReader;
using SQLiteParameter = Mono.Data.Sqlite.SqliteParameter;

namespace SeldeVia
{
    /// <summary>
    /// Same helpers as SqlClass, under the names of the System.Data.SQLite types.
    /// </summary>
    public sealed class SQLite3Class
    {
        /// <summary>
        /// 把输入的SQL语句中的单引号修改成双引号
        /// </summary>
        /// <param name="sql">需要进行修改的SQL语句</param>
        /// <returns>返回不包含单引号的SQL语句</returns>
        public static String FormateSqlString(String sql)
        {
            if (String.IsNullOrEmpty(sql))
            {
                return "";
            }
            else
            {
                // Every single quote becomes a double quote, e.g. name='a' becomes name="a".
                return sql.Replace("\'", "\"");
            }
        }
        /// <summary>
        /// 执行指定的SQL语句，判断是否存在记录
        /// </summary>
        /// <param name="sql"></param>
        /// <param name="conn"></param>
        /// <param name="errMsg"></param>
        /// <returns></returns>
        public static Boolean CheckExistData(String sql, SQLiteConnection conn, ref String errMsg)
        {
            // True only when the query returns at least one row; a failed query leaves the table
            // without rows, so it gives false with errMsg set.
            DataTable dataTable = ExecuteSQL(sql, conn, ref errMsg);
            if (dataTable == null || dataTable.Rows.Count <= 0)
            {
                return false;
            }
            else
            {
                return true;
            }
        }
        /// <summary>
        /// 根据SQL语句返回数据集信息
        /// </summary>
        /// <param name="sql"></param>
        /// <param name="conn"></param>
        /// <returns></returns>
        public static DataTable ExecuteSQL(String sql, SQLiteConnection conn)
        {
            // errMsg is discarded here, so a failed query shows up only as an empty or partly
            // filled table.
            String errMsg = String.Empty;
            return ExecuteSQL(sql, conn, ref errMsg);
        }

        /// <summary>
        /// 根据SQL语句返回数据集信息
        /// </summary>
        /// <param name="sql"></param>
        /// <param name="conn"></param>
        /// <param name="errMsg"></param>
        /// <returns></returns>
        public static DataTable ExecuteSQL(String sql, SQLiteConnection conn, ref String errMsg)
        {
            // Always returns a table, never null: on error it is empty or partly filled, and
            // errMsg holds the error.
            DataTable Result = new DataTable("ASSYS70_SQLITE");
            try
            {
                // A null reader means ExecuteReader failed and set errMsg; the table is then
                // returned with no columns.
                SQLiteDataReader dReader = ExecuteReader(sql, conn, ref errMsg);
                if (dReader != null)
                {
                    int len = dReader.FieldCount;
                    //获取DataReader对象的行集元数据，列名和类型
                    for (int i = 0; i < len; i++)
                    {
                        // Columns take the reader's names and CLR types, so each row value fits
                        // its column.
                        Result.Columns.Add(dReader.GetName(i), dReader.GetFieldType(i));
                    }
                    // BeginLoadData turns off notifications, index upkeep and constraint checks
                    // while rows are added, and EndLoadData turns them back on.
                    Result.BeginLoadData();
                    //装载行
                    object[] vals = new object[len];
                    // One buffer is reused for every row; Rows.Add copies the values into a new
                    // DataRow, so reusing the buffer leaves earlier rows intact.
                    while (dReader.Read())
                    {
                        for (int j = 0; j < len; j++)
                        {
                            vals[j] = dReader[j];
                        }
                        Result.Rows.Add(vals);
                    }
                    Result.EndLoadData();
                    dReader.Close();
                    dReader.Dispose();
                }
            }
            catch (Exception ex)
            {
                // Errors go to the console and to errMsg.
                Console.WriteLine(ex.ToString());
                errMsg = ex.ToString();
            }
            return Result;
        }
        /// <summary>
        /// 打开一个数据库服务的连接
        /// </summary>
        /// <param name="connectionString"></param>
        /// <returns>成功返回一个打开的SQL数据库连接对象，否则返回NULL</returns>
        public static SQLiteConnection CreateConnection(String connectionString)
        {
            // Returns an open connection, or null when construction or Open throws. The exception
            // is printed to the console, and a connection found open is closed, with any error
            // from Close ignored.
            SQLiteConnection conn = null;
            try
            {
                conn = new SQLiteConnection(connectionString);
                conn.Open();
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.ToString());
                try
                {
                    if (conn != null && conn.State == ConnectionState.Open)
                    {
                        conn.Close();
                    }
                }
                catch
                {
                }
                conn = null;
            }
            return conn;
        }

        public static SQLiteConnection CreateConnectionFromFile(String dbFile)
        {
            // The path is wrapped in double quotes inside the connection string, so a path with
            // spaces stays one value.
            return CreateConnection("data source=\"" + dbFile + "\"");
        }
        /// <summary>
        /// 将SQL语句中的单引号转换成双引号
        /// </summary>
        /// <param name="sql">待检查的SQL语句</param>
        public static String ReplaceSqlStr(String sql)
        {
            // Same behaviour as FormateSqlString: null or empty input gives String.Empty, and
            // otherwise each single quote becomes a double quote.
            if (String.IsNullOrEmpty(sql))
            {
                return String.Empty;
            }
            else
            {
                return sql.Replace("\'", "\"");
            }
        }
        /// <summary>
        /// 根据SQL语句从一个DB文件返回一个DataReader
        /// </summary>
        /// <param name="sql"></param>
        /// <param name="conn"></param>
        /// <param name="errMsg"></param>
        /// <returns>成功返回DataReader对象，否则返回NULL</returns>
        public static SQLiteDataReader ExecuteReader(String sql, SQLiteConnection conn, ref String errMsg)
        {
            // The command is disposed in finally even on success, while the returned reader stays
            // open and the caller must close it. errMsg is written only on failure, and then null
            // is returned.
            SQLiteCommand comm = null;
            SQLiteDataReader dReader = null;
            try
            {
                comm = conn.CreateCommand();
                comm.CommandText = sql;
                dReader = comm.ExecuteReader();
            }
            catch (Exception ex)
            {
                errMsg = ex.ToString();
                dReader = null;
            }
            finally
            {
                if (comm != null)
                {
                    comm.Dispose();
                }
            }
            return dReader;
        }
        /// <summary>
        /// 根据指定的SQL语句进行数据库的更新、插入、删除操作
        /// </summary>
        /// <param name="sql"></param>
        /// <param name="conn"></param>
        /// <returns></returns>
        public static int ExecuteNoneQuery(String sql, SQLiteConnection conn)
        {
            // errMsg is discarded, so -1 is the caller's only sign of failure.
            string errMsg = string.Empty;
            return ExecuteNoneQuery(sql, conn, null, null, ref errMsg);
        }

        /// <summary>
        /// 根据指定的SQL语句进行数据库的更新、插入、删除操作（错误回滚）
        /// </summary>
        /// <param name="sql"></param>
        /// <param name="conn"></param>
        /// <param name="paras"></param>
        /// <param name="transaction"></param>
        /// <param name="errMsg"></param>
        /// <returns></returns>
        public static int ExecuteNoneQuery(String sql, SQLiteConnection conn, SQLiteParameter[] paras, IDbTransaction transaction, ref String errMsg)
        {
            //使用SQL语句修改数据，通过execute()返回结果,所以需要使用命令对象SQLiteCommand
            int count = 0;
            // Returns the affected-row count from ExecuteNonQuery, or -1 on any error with errMsg
            // set; null or empty paras adds no parameters.
            SQLiteCommand comm = null;
            try
            {
                comm = conn.CreateCommand();
                comm.CommandText = sql;
                if (paras != null && paras.Length > 0)
                {
                    foreach (SQLiteParameter para in paras)
                    {
                        comm.Parameters.Add(para);
                    }
                }
                // The transaction is assigned through IDbCommand because this overload takes the
                // interface type.
                if (transaction != null)
                {
                    ((IDbCommand)comm).Transaction = transaction;
                }

                count = comm.ExecuteNonQuery();
            }
            catch (Exception ex)
            {
                count = -1;
                errMsg = ex.ToString();
            }
            finally
            {
                if (comm != null)
                {
                    comm.Dispose();
                }
            }
            return count;
        }
    }
}
