using System;
using System.IO;
using System.Data;

namespace GarroVik
{
    /// <summary>
    /// 动作采集数据集类,单例
    /// </summary>
    public class AirActionCollectDB
    {
        private static AirActionCollectDB instance = null;
        private static readonly object locker = new object();
        private static readonly object lockerDataTable = new object();
        /// <summary>
        /// 获取单例
        /// </summary>
        public static AirActionCollectDB ShareInstance
        {
            // Double-checked locking: the outer check avoids taking the lock once the instance
            // exists, and the inner check stops two threads from both constructing it.
            get
            {
                if (instance == null)
                {
                    lock (locker)
                    {
                        if (instance == null)
                        {
                            instance = new AirActionCollectDB();
                        }
                    }
                }
                return instance;
            }
        }
        /// <summary>
        /// 数据保存文件
        /// </summary>
        private string mDBFile = SeldeVia.Folder.CacheFolder + "/AirAct.log.dll";
        /// <summary>
        /// 数据集
        /// </summary>
        private DataSet mDataSet;
        /// <summary>
        /// 数据表
        /// </summary>
        private DataTable mDataTable;
        private AirActionCollectDB()
        {
            try
            {
                // Restores the rows saved by SaveDataTable. If the file is missing or deserializes
                // to null, the code falls back to an empty DataSet.
                if (File.Exists(mDBFile))
                {
                    mDataSet = SeldeVia.Common.Deserialize<DataSet>(mDBFile);
                }
                if (mDataSet == null)
                    mDataSet = new DataSet();
                if (mDataSet.Tables["WebOperateInfo"] != null)
                {
                    mDataTable = mDataSet.Tables["WebOperateInfo"];
                }
                else
                {
                    mDataTable = new DataTable();
                    mDataTable.TableName = "WebOperateInfo";
                    // RowID auto-increments from 1 in steps of 1 and is the only key DeleteRow
                    // matches on. The Json column holds the record payload.
                    DataColumn dc = new DataColumn("RowID");
                    dc.DataType = Type.GetType("System.Int32");
                    dc.AutoIncrement = true;
                    dc.AutoIncrementSeed = 1;
                    dc.AutoIncrementStep = 1;
                    mDataTable.Columns.Add(dc);
                    mDataTable.Columns.Add("Json", Type.GetType("System.String"));
                    mDataSet.Tables.Add(mDataTable);
                }
            }
            catch (Exception e)
            {
                Log.Warning(e, "AirActionCollectDB");
            }
        }
        /// <summary>
        /// 获取数据数量
        /// </summary>
        /// <returns>返回数据记录总数</returns>
        public int GetCount()
        {
            return mDataTable.Rows.Count;
        }
        /// <summary>
        /// 获取所有记录
        /// </summary>
        /// <returns>返回所有记录</returns>
        public DataRow[] GetAllRow()
        {
            // Reads run without lockerDataTable, so a concurrent add or delete can change
            // Rows.Count during the copy.
            int count = mDataTable.Rows.Count;
            DataRow[] drArray = new DataRow[count];
            for (int i = 0; i < count; i++)
            {
                drArray[i] = mDataTable.Rows[i];
            }
            return drArray;
        }
        /// <summary>
        /// 获取指定数量记录
        /// </summary>
        /// <param name="rowCount">需要获取的记录数量</param>
        public DataRow[] GetRows(int rowCount)
        {
            // Takes the first min(rowCount, total) rows in table order. For example, with 10 rows,
            // GetRows(3) returns rows 0 to 2. Zero or a negative count throws when the array is
            // created.
            int count = mDataTable.Rows.Count > rowCount ? rowCount : mDataTable.Rows.Count;
            DataRow[] drArray = new DataRow[count];
            for (int i = 0; i < count; i++)
            {
                drArray[i] = mDataTable.Rows[i];
            }
            return drArray;
        }
        /// <summary>
        /// 添加一条新记录
        /// </summary>
        /// <param name="strJson">新记录</param>
        public void AddRow(string strJson)
        {
            try
            {
                DataRow dr = mDataTable.NewRow();
                dr["Json"] = strJson;

                DataRow[] drArray = new DataRow[1];
                drArray[0] = dr;

                this.AddOrDeleteRow(drArray, true);
            }
            catch (Exception e)
            {
                Log.Warning(e, "AddRow");
            }
        }
        /// <summary>
        /// 删除一行记录
        /// </summary>
        /// <param name="row">待删除记录</param>
        public void DeleteRow(DataRow row)
        {
            if (row == null)
                return;
            DataRow[] drArray = new DataRow[1];
            drArray[0] = row;

            this.AddOrDeleteRow(drArray, false);
        }
        /// <summary>
        /// 删除指定记录
        /// </summary>
        /// <param name="rows">待删除记录集</param>
        public void DeleteRow(DataRow[] rows)
        {
            if (rows == null || rows.Length == 0)
                return;
            this.AddOrDeleteRow(rows, false);
        }
        /// <summary>
        /// 添加或删除记录
        /// </summary>
        private void AddOrDeleteRow(DataRow[] rows, bool IsAdd)
        {
            lock (lockerDataTable)
            {
                try
                {
                    if (IsAdd)
                    {
                        foreach (DataRow dr in rows)
                        {
                            mDataTable.Rows.Add(dr);
                        }
                    }
                    else
                    {
                        for (int i = 0; i < rows.Length; i++)
                        {
                            // Matching is done by the RowID string, so rows from GetRows or other
                            // copies with the same ID are still removed. The scan goes backwards
                            // and stops at the first match, removing at most one row per input.
                            for (int j = mDataTable.Rows.Count - 1; j >= 0; j--)
                            {
                                if (mDataTable.Rows[j]["RowID"].ToString() == rows[i]["RowID"].ToString())
                                {
                                    mDataTable.Rows.RemoveAt(j);
                                    break;
                                }
                            }
                        }
                    }
                    rows = null;
                }
                catch (Exception ex)
                {
                    Log.Warning(ex, "AirActionCollectDB.AddOrDeleteRow");
                }
            }
        }
        /// <summary>
        /// 将数据集保存到文件
        /// </summary>
        public void SaveDataTable()
        {
            try
            {
                SeldeVia.Common.Serialize<DataSet>(mDBFile, mDataSet);
            }
            catch (Exception e)
            {
                Log.Warning(e, "SaveDataTable");
            }
        }
    }
}
