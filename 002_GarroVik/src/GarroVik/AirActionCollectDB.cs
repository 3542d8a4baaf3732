/*
 * Keeps a single, file-backed store of JSON strings in a DataTable inside a DataSet that is loaded
 * from the cache folder. ShareInstance creates the instance on first use. Its constructor either
 * reloads the saved DataSet or builds a fresh table with an auto-incrementing id column and a
 * column for the JSON. AddRow and both DeleteRow overloads change rows through operation, which
 * holds a shared lock; GetCount, GetAllRow and GetRows read without it. Changes stay in memory
 * until SaveDataTable hands the whole DataSet back to the same file path.
 */
namespace GarroVik
{
	public class AirActionCollectDB
	{
		private string FilePath;

		private System.Data.DataSet ds;

		private System.Data.DataTable dt;

		private static AirActionCollectDB shareInstance;

		private static readonly object lockObj;

		private static readonly object gometoObj;

		public static AirActionCollectDB ShareInstance
		{
			get
			{
				// Double-checked locking: the outer test skips the lock once the instance exists,
				// and the inner test stops two threads that both passed the outer test from each
				// building an instance.
				if (shareInstance == null)
				{
					lock (lockObj)
					{
						if (shareInstance == null)
						{
							shareInstance = new AirActionCollectDB();
						}
					}
				}
				return shareInstance;
			}
		}

		private AirActionCollectDB()
		{
			global::JGHvlmaMwHbxHtC2gsP.qq5pxWaWN1aR9dE9tgZ.GBSTP54ziiW6i();
			// SaveDataTable later writes to this same path.
			FilePath = string.Concat(SeldeVia.Folder.CacheFolder, global::uxtTpcnOoJBD6ty78jx.G0jgJpnNIO66g3PNpFP.TiQNarfireE(308488));
			try
			{
				if (global::System.IO.File.Exists(FilePath))
				{
					// A file that cannot be read is logged and dropped, which leaves ds null, so
					// the next step starts an empty DataSet.
					try
					{
						ds = SeldeVia.Common.Deserialize<global::System.Data.DataSet>(FilePath);
					}
					catch (global::System.Exception ex)
					{
						global::Serilog.Log.Warning(ex, global::uxtTpcnOoJBD6ty78jx.G0jgJpnNIO66g3PNpFP.TiQNarfireE(308522), global::System.Array.Empty<object>());
					}
				}
				if (ds == null)
				{
					ds = new global::System.Data.DataSet();
				}
				// A table found in the saved file is reused with all its rows; the schema below is
				// built only when none is found.
				if (ds.Tables[global::uxtTpcnOoJBD6ty78jx.G0jgJpnNIO66g3PNpFP.TiQNarfireE(308408)] != null)
				{
					dt = ds.Tables[global::uxtTpcnOoJBD6ty78jx.G0jgJpnNIO66g3PNpFP.TiQNarfireE(308408)];
				}
				else
				{
					dt = new global::System.Data.DataTable();
					dt.TableName = global::uxtTpcnOoJBD6ty78jx.G0jgJpnNIO66g3PNpFP.TiQNarfireE(308408);
					global::System.Data.DataColumn dataColumn = new global::System.Data.DataColumn(global::uxtTpcnOoJBD6ty78jx.G0jgJpnNIO66g3PNpFP.TiQNarfireE(307868));
					dataColumn.DataType = global::System.Type.GetType(global::uxtTpcnOoJBD6ty78jx.G0jgJpnNIO66g3PNpFP.TiQNarfireE(257986));
					// Ids start at 1 and rise by 1 per new row, so the first three rows added to a
					// fresh table get 1, 2 and 3. Deletion matches rows on this id.
					dataColumn.AutoIncrement = true;
					dataColumn.AutoIncrementSeed = 1L;
					dataColumn.AutoIncrementStep = 1L;
					dt.Columns.Add(dataColumn);
					dt.Columns.Add(global::uxtTpcnOoJBD6ty78jx.G0jgJpnNIO66g3PNpFP.TiQNarfireE(305172), global::System.Type.GetType(global::uxtTpcnOoJBD6ty78jx.G0jgJpnNIO66g3PNpFP.TiQNarfireE(110422)));
					ds.Tables.Add(dt);
				}
			}
			catch (global::System.Exception e)
			{
				// Any other failure during setup is logged, and construction still completes.
				global::Serilog.Log.Warning(e, global::uxtTpcnOoJBD6ty78jx.G0jgJpnNIO66g3PNpFP.TiQNarfireE(308522), global::System.Array.Empty<object>());
			}
		}

		public int GetCount()
		{
			return dt.Rows.Count;
		}

		public global::System.Data.DataRow[] GetAllRow()
		{
			// The array is a snapshot of row references: rows added later are not in it, but each
			// element is the live row object.
			int count = dt.Rows.Count;
			global::System.Data.DataRow[] rows = new global::System.Data.DataRow[count];
			for (int i = 0; i < count; i++)
			{
				rows[i] = dt.Rows[i];
			}
			return rows;
		}

		public global::System.Data.DataRow[] GetRows(int rowCount)
		{
			// Takes the first rowCount rows, or all of them when fewer exist. With 10 rows and
			// rowCount 3 it returns rows 0 to 2; with 2 rows and rowCount 5 it returns both. A
			// negative rowCount gives a negative array size and throws.
			int count = ((dt.Rows.Count > rowCount) ? rowCount : dt.Rows.Count);
			global::System.Data.DataRow[] rows = new global::System.Data.DataRow[count];
			for (int i = 0; i < count; i++)
			{
				rows[i] = dt.Rows[i];
			}
			return rows;
		}

		public void AddRow(string strJson)
		{
			try
			{
				// NewRow gives a row with this table's columns that is not yet in it. The id comes
				// from the auto-increment column, and the row joins the table only inside
				// operation.
				global::System.Data.DataRow dataRow = dt.NewRow();
				dataRow[global::uxtTpcnOoJBD6ty78jx.G0jgJpnNIO66g3PNpFP.TiQNarfireE(305172)] = strJson;
				global::System.Data.DataRow[] a = new global::System.Data.DataRow[1] { dataRow };
				operation(a, isAdd: true);
			}
			catch (global::System.Exception e)
			{
				global::Serilog.Log.Warning(e, global::uxtTpcnOoJBD6ty78jx.G0jgJpnNIO66g3PNpFP.TiQNarfireE(308440), global::System.Array.Empty<object>());
			}
		}

		public void DeleteRow(global::System.Data.DataRow row)
		{
			if (row == null)
			{
				return;
			}
			global::System.Data.DataRow[] a = new global::System.Data.DataRow[1] { row };
			operation(a, isAdd: false);
		}

		public void DeleteRow(global::System.Data.DataRow[] rows)
		{
			// Null or empty input does nothing, so operation never gets an empty array from here.
			if (rows != null && rows.Length != 0)
			{
				operation(rows, isAdd: false);
			}
		}

		private void operation(global::System.Data.DataRow[] a, bool isAdd)
		{
			// The shared lock stops two threads from changing dt.Rows at the same time through
			// AddRow or DeleteRow.
			lock (gometoObj)
			{
				try
				{
					if (isAdd)
					{
						for (int i = 0; i < a.Length; i++)
						{
							dt.Rows.Add(a[i]);
						}
						a = null;
					}
					else
					{
						// Each given row removes at most one table row; a given row whose id is no
						// longer in the table removes nothing.
						for (int j = 0; j < a.Length; j++)
						{
							// Scanning from the end keeps indexes below rowIndex valid after RemoveAt.
							// With rows 1, 2 and 3 and a row with id 2 given, index 1 is removed
							// and the scan ends.
							for (int rowIndex = dt.Rows.Count - 1; rowIndex >= 0; rowIndex--)
							{
								if (dt.Rows[rowIndex][global::uxtTpcnOoJBD6ty78jx.G0jgJpnNIO66g3PNpFP.TiQNarfireE(307868)].ToString() == a[j][global::uxtTpcnOoJBD6ty78jx.G0jgJpnNIO66g3PNpFP.TiQNarfireE(307868)].ToString())
								{
									dt.Rows.RemoveAt(rowIndex);
									break;
								}
							}
						}
						a = null;
					}
				}
				catch (global::System.Exception e)
				{
					// A failure is logged and ends the call, so rows after the failing one are
					// neither added nor removed.
					global::Serilog.Log.Warning(e, global::uxtTpcnOoJBD6ty78jx.G0jgJpnNIO66g3PNpFP.TiQNarfireE(308562), global::System.Array.Empty<object>());
				}
			}
		}

		public void SaveDataTable()
		{
			try
			{
				// Passes the whole DataSet, not only changed rows, and does so without taking the
				// lock that operation uses.
				SeldeVia.Common.Serialize(FilePath, ds);
			}
			catch (global::System.Exception e)
			{
				global::Serilog.Log.Warning(e, global::uxtTpcnOoJBD6ty78jx.G0jgJpnNIO66g3PNpFP.TiQNarfireE(308632), global::System.Array.Empty<object>());
			}
		}

		static AirActionCollectDB()
		{
			// Creates both lock objects before ShareInstance or operation can use them.
			global::JGHvlmaMwHbxHtC2gsP.qq5pxWaWN1aR9dE9tgZ.GBSTP54ziiW6i();
			shareInstance = null;
			lockObj = new object();
			gometoObj = new object();
		}
	}
}
