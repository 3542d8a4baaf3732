/*
 * Keeps a single, file-backed store of JSON strings, reached through GetInstance. It has the same
 * table layout and the same add, delete and save flow as AirActionCollectDB, but it uses its own
 * file path and its own lock objects. Adds and deletes go through operation under a shared lock,
 * GetCount and GetAllRow read without it, and SaveDataTable writes the DataSet back. Unlike the
 * other class, failures in the constructor and in SaveDataTable are swallowed with nothing logged,
 * and there is no GetRows.
 */
namespace GarroVik
{
	public class ActionCollectDB
	{
		private string FilePath;

		private System.Data.DataSet ds;

		private System.Data.DataTable dt;

		private static ActionCollectDB shareInstance;

		private static readonly object lockObj;

		private static readonly object gometoObj;

		public static ActionCollectDB GetInstance()
		{
			// Only the first caller to pass both null tests builds the instance; every later call
			// returns that same object.
			if (shareInstance == null)
			{
				lock (lockObj)
				{
					if (shareInstance == null)
					{
						shareInstance = new ActionCollectDB();
					}
				}
			}
			return shareInstance;
		}

		private ActionCollectDB()
		{
			global::JGHvlmaMwHbxHtC2gsP.qq5pxWaWN1aR9dE9tgZ.GBSTP54ziiW6i();
			// SaveDataTable writes back to this same path.
			FilePath = string.Concat(SeldeVia.Folder.CacheFolder, global::uxtTpcnOoJBD6ty78jx.G0jgJpnNIO66g3PNpFP.TiQNarfireE(308376));
			try
			{
				if (global::System.IO.File.Exists(FilePath))
				{
					// A read failure here is not caught separately. It jumps straight to the empty
					// catch below and skips the steps that follow.
					ds = SeldeVia.Common.Deserialize<global::System.Data.DataSet>(FilePath);
				}
				if (ds == null)
				{
					ds = new global::System.Data.DataSet();
				}
				// A saved table is kept with its rows. Otherwise the schema is built, with ids
				// starting at 1 and rising by 1 per new row.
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
					dataColumn.AutoIncrement = true;
					dataColumn.AutoIncrementSeed = 1L;
					dataColumn.AutoIncrementStep = 1L;
					dt.Columns.Add(dataColumn);
					dt.Columns.Add(global::uxtTpcnOoJBD6ty78jx.G0jgJpnNIO66g3PNpFP.TiQNarfireE(305172), global::System.Type.GetType(global::uxtTpcnOoJBD6ty78jx.G0jgJpnNIO66g3PNpFP.TiQNarfireE(110422)));
					ds.Tables.Add(dt);
				}
			}
			catch
			{
			}
		}

		public int GetCount()
		{
			return dt.Rows.Count;
		}

		public global::System.Data.DataRow[] GetAllRow()
		{
			// The result is a snapshot of live row references; rows added after the call are not
			// in it.
			int count = dt.Rows.Count;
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
				// The new row is not in the table yet and gets its id from the auto-increment
				// column; only operation adds it.
				global::System.Data.DataRow dataRow = dt.NewRow();
				dataRow[global::uxtTpcnOoJBD6ty78jx.G0jgJpnNIO66g3PNpFP.TiQNarfireE(305172)] = strJson;
				global::System.Data.DataRow[] rows = new global::System.Data.DataRow[1] { dataRow };
				operation(rows, isAdd: true);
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
			global::System.Data.DataRow[] rows = new global::System.Data.DataRow[1] { row };
			operation(rows, isAdd: false);
		}

		public void DeleteRow(global::System.Data.DataRow[] rows)
		{
			// Null or empty input is ignored before the lock is taken.
			if (rows != null && rows.Length != 0)
			{
				operation(rows, isAdd: false);
			}
		}

		private void operation(global::System.Data.DataRow[] rows, bool isAdd)
		{
			// Serializes adds and removes from different threads on dt.Rows.
			lock (gometoObj)
			{
				try
				{
					if (isAdd)
					{
						for (int i = 0; i < rows.Length; i++)
						{
							dt.Rows.Add(rows[i]);
						}
						rows = null;
					}
					else
					{
						for (int j = 0; j < rows.Length; j++)
						{
							// Rows are matched by the text of their id, not by reference, so rows row
							// from an earlier GetAllRow call still finds its live copy. The
							// backward scan stops at the first match, removing at most one row per
							// given row.
							for (int rowIndex = dt.Rows.Count - 1; rowIndex >= 0; rowIndex--)
							{
								if (dt.Rows[rowIndex][global::uxtTpcnOoJBD6ty78jx.G0jgJpnNIO66g3PNpFP.TiQNarfireE(307868)].ToString() == rows[j][global::uxtTpcnOoJBD6ty78jx.G0jgJpnNIO66g3PNpFP.TiQNarfireE(307868)].ToString())
								{
									dt.Rows.RemoveAt(rowIndex);
									break;
								}
							}
						}
						rows = null;
					}
				}
				catch (global::System.Exception e)
				{
					// A failure is logged and stops the loop, so the remaining given rows are not
					// processed.
					global::Serilog.Log.Warning(e, global::uxtTpcnOoJBD6ty78jx.G0jgJpnNIO66g3PNpFP.TiQNarfireE(308456), global::System.Array.Empty<object>());
				}
			}
		}

		public void SaveDataTable()
		{
			try
			{
				// Any failure here is ignored with no log entry, and the in-memory rows are left
				// as they are.
				SeldeVia.Common.Serialize(FilePath, ds);
			}
			catch
			{
			}
		}

		static ActionCollectDB()
		{
			// Sets up the lock objects before GetInstance or operation can use them.
			global::JGHvlmaMwHbxHtC2gsP.qq5pxWaWN1aR9dE9tgZ.GBSTP54ziiW6i();
			shareInstance = null;
			lockObj = new object();
			gometoObj = new object();
		}
	}
}
