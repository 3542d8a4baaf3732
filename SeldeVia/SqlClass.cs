/*
 * Static SQLite helpers over Mono.Data.Sqlite that offer the operations of SQLite3Class plus a
 * DataSet query. They fill tables and data sets through SqliteDataAdapter instead of copying from
 * a reader. Failures are caught and signalled by a null result or -1, with the exception text in
 * errMsg. CheckExistData and the overloads without errMsg all pass through the full overloads, and
 * no helper closes the caller's connection after use.
 */
using System;
using Mono.Data.Sqlite;
using System.Data;

namespace SeldeVia
{
    /// <summary>
    /// 自定义通用SQLite数据库接口类
    /// </summary>
    public class SqlClass
    {
        /// <summary>
        /// 将SQL语句中的单引号转换成双引号
        /// </summary>
        /// <param name="sql">待检查的SQL语句</param>
        public static String ReplaceSqlStr(String sql)
        {
            // Null or empty input gives string.Empty; otherwise each single quote becomes a double
            // quote.
            if (string.IsNullOrEmpty(sql))
            {
                return string.Empty;
            }
            else
            {
                return sql.Replace("\'", "\"");
            }         
        }

        /// <summary>
        /// 通过一个制定的SQLite数据库文件或者固化到代码中的路径来打开并获得一个数据库连接对象
        /// </summary>
        /// <param name="dbFile">相对于应用目录的数据库文件路径</param>
        /// <returns>成功则返回打开成功的数据库连接对象，否则返回NULL</returns>
        public static SqliteConnection CreateConnectionFromFile(String dbFile)
        {
            // The path is wrapped in double quotes inside the connection string, so a path with
            // spaces stays one value; a null result from CreateConnection means opening failed.
            return CreateConnection("data source=\"" + dbFile + "\"");
        }

        /// <summary>
        /// 把输入的SQL语句中的单引号修改成双引号
        /// </summary>
        /// <param name="sql">需要进行修改的SQL语句</param>
        /// <returns>返回不包含单引号的SQL语句</returns>
        public static String FormateSqlString(String sql)
        {
            // Null or empty input gives an empty string; otherwise this matches ReplaceSqlStr.
            if (string.IsNullOrEmpty(sql))
            {
                return "";
            }
            else
            {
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
        public static Boolean CheckExistData(String sql, SqliteConnection conn, out String errMsg)
        {
            // errMsg is set first because an out parameter must be assigned before it is passed on
            // by ref. A failed query returns a null table, which gives false.
            errMsg = string.Empty;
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
        /// 根据SQL语句返回数据集
        /// </summary>
        /// <param name="sql"></param>
        /// <param name="conn"></param>
        /// <returns></returns>
        public static DataTable ExecuteSQL(String sql, SqliteConnection conn)
        {
            // errMsg is discarded, so a null table is the caller's only sign of failure.
            string errMsg = string.Empty;
            return ExecuteSQL(sql, conn, ref errMsg);
        }

        /// <summary>
        /// 根据SQL语句从一个DB文件返回数据集信息
        /// </summary>
        /// <param name="sql"></param>
        /// <param name="conn"></param>
        /// <param name="errMsg"></param>
        /// <returns></returns>
        public static DataTable ExecuteSQL(String sql, SqliteConnection conn, ref String errMsg)
        {
            // Unlike SQLite3Class.ExecuteSQL, a failure here returns null rather than an empty
            // table. Fill opens conn itself if it is closed and closes it again afterwards, and it
            // leaves an already open connection open.
            SqliteDataAdapter adapter = null;
            DataTable dTable = new DataTable("ASSYS70_SQLITE");

            try
            {
                adapter = new SqliteDataAdapter(sql, conn);
                adapter.Fill(dTable);
            }
            catch (Exception ex)
            {
                errMsg = ex.ToString();
                dTable = null;
            }
            finally
            {
                if (adapter != null)
                {
                    adapter.Dispose();
                }
            }
            return dTable;
        }

        /// <summary>
        /// 根据SQL语句返回数据集
        /// </summary>
        /// <param name="sql"></param>
        /// <param name="conn"></param>
        /// <returns></returns>
        public static DataSet ExecuteSqls(String sql, SqliteConnection conn)
        {
            // errMsg is discarded, so a null DataSet is the only sign of failure.
            string errMsg = string.Empty;
            return ExecuteSqls(sql, conn, ref errMsg);
        }

        /// <summary>
        /// 根据SQL语句从一个DB文件返回数据集信息
        /// </summary>
        /// <param name="sql"></param>
        /// <param name="conn"></param>
        /// <param name="errMsg"></param>
        /// <returns></returns>
        public static DataSet ExecuteSqls(String sql, SqliteConnection conn, ref String errMsg)
        {
            // Fill adds one table per result set, so SQL with several SELECT statements yields
            // several tables; on any error the whole DataSet is null rather than partly filled.
            SqliteDataAdapter adapter = null;
            DataSet dSet = new DataSet();

            try
            {
                adapter = new SqliteDataAdapter(sql, conn);
                adapter.Fill(dSet);
            }
            catch (Exception ex)
            {
                errMsg = ex.ToString();
                dSet = null;
            }
            finally
            {
                if (adapter != null)
                {
                    adapter.Dispose();
                }
            }
            return dSet;
        }

        /// <summary>
        /// 打开一个数据库连接
        /// </summary>
        /// <param name="connectionString"></param>
        /// <returns>成功返回一个打开成功的SQLConnection对象,否则返回NULL</returns>
        public static SqliteConnection CreateConnection(String connectionString)
        {
            // Same as SQLite3Class.CreateConnection except that the exception is not printed; null
            // means the connection string was rejected or Open failed.
            SqliteConnection conn = null;

            try
            {
                conn = new SqliteConnection(connectionString);
                conn.Open();
            }
            catch
            {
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

        /// <summary>
        /// 根据SQL语句从一个DB文件返回一个DataReader
        /// 读取对应的正文内容的语句
        /// </summary>
        /// <param name="sql"></param>
        /// <param name="conn"></param>
        /// <param name="errMsg"></param>
        /// <returns></returns>
        public static IDataReader ExecuteReader(String sql, SqliteConnection conn, ref String errMsg)
        {
            // Returns the reader as IDataReader. The command is disposed in finally while the
            // reader stays open for the caller to close. errMsg is written only on failure, and
            // then null is returned.
            SqliteCommand comm = null;
            IDataReader dReader = null;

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
        public static int ExecuteNoneQuery(String sql, SqliteConnection conn)
        {
            // errMsg is discarded, so -1 is the caller's only sign of failure.
            string errMsg = string.Empty;
            return ExecuteNoneQuery(sql, conn, null, null, out errMsg);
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
        public static int ExecuteNoneQuery(String sql, SqliteConnection conn, SqliteParameter[] paras, SqliteTransaction transaction, out String errMsg)
        {
            // errMsg is cleared first, so it is empty after success; on failure count becomes -1
            // and errMsg holds the exception text.
            errMsg = string.Empty;
            int count = 0;
            SqliteCommand comm = null;
            try
            {
                comm = conn.CreateCommand();
                comm.CommandText = sql;
                // Parameters are added in array order, and a null or empty array adds none.
                if (paras != null && paras.Length > 0)
                {
                    foreach (SqliteParameter para in paras)
                    {
                        comm.Parameters.Add(para);
                    }
                }
                // Typed as SqliteTransaction, so it is assigned directly without the cast
                // SQLite3Class needs.
                if (transaction != null)
                {
                    comm.Transaction = transaction;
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
