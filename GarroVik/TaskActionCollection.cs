/*
 * List of TaskAction wrappers that also keeps progress counters for non-download tasks. Refresh
 * zeroes TotalCount and CompletedTaskCount whenever no contained task is running, so a new batch
 * counts from zero; Add, Remove and RemoveWithKey adjust TotalCount only when IsDownload is false.
 * HasFailure is cleared by Add when nothing runs and by ReSet when TotalCount is zero. Insert, the
 * indexer, RemoveAt and Clear change the list without adjusting counts, apart from Clear's
 * Refresh.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SeldeVia;

namespace GarroVik
{
	public class TaskActionCollection : IList<TaskAction>
	{
		private List<TaskAction> _items = new List<TaskAction>();

		public int TotalCount { get; set; }

		public int CompletedTaskCount { get; set; }

		public bool HasFailure { get; set; }

		private bool isRunning
		{
			get
			{
				// True when any non-null item's task is running; the counter resets and failure
				// clearing depend on it.
				return _items.Exists((aa) => { return aa != null && aa.Task.IsRunning; });
			}
		}

		/// <summary>
		/// Refresh runs first, so a finished batch is zeroed before counting. On removal, a task
		/// that isn't Completed comes off the total, and one with IsCancelRunning also comes off
		/// the completed count.
		/// </summary>
		private void reCalcTotalValue(bool isAdd, TaskInfo task)
		{
			Refresh();

			if (isAdd)
			{
				TotalCount ++;
			}
			else if (task.Status != TaskStatusEnum.Completed)
			{
				TotalCount --;
				if (task.IsCancelRunning)
				{
					CompletedTaskCount--;
				}
			}

			// Example: after Refresh zeroed the counters, removing a waiting task would give -1,
			// which is clamped to 0.
			if (TotalCount < 0)
			{
				TotalCount = 0;
			}
		}

		public void Refresh()
		{
			if (isRunning == false)
			{
				TotalCount = 0;
				CompletedTaskCount = 0;
			}
		}

		public void ReSet(TaskInfo task)
		{
			// A task put back in Wait is counted again.
			if (TotalCount == 0)
				HasFailure = false;
			if (task.Status == TaskStatusEnum.Wait)
			{
				TotalCount++;
			}
		}

		public int IndexOf(TaskAction item)
		{
			return _items.IndexOf(item);
		}

		public void Insert(int index, TaskAction item)
		{
			_items.Insert(index, item);
		}

		public void RemoveAt(int index)
		{
			_items.RemoveAt(index);
		}

		public TaskAction this[int index]
		{
			get
			{
				return _items[index];
			}
			set
			{
				_items[index] = value;
			}
		}

		public void Add(TaskAction item)
		{

			// While a batch runs, an earlier failure stays flagged as more items are added.
			if (isRunning == false)
				HasFailure = false;

			_items.Add(item);
			// 下载任务不计入统计
			if (item.Task.IsDownload == false)
				reCalcTotalValue(true, item.Task);
		}


		public void Clear()
		{
			_items.Clear();
			Refresh();
		}

		public bool Contains(TaskAction item)
		{
			return _items.Contains(item);
		}

		public bool ContainsKey(string key)
		{
			return _items.Exists((aa) => { return aa != null && aa.Task.Identify.Compare(key); });
		}

		public bool ExistsStatus(TaskStatusEnum status)
		{
			return _items.Exists((aa) => { return aa != null && aa.Task.Status == status; });
		}

		public bool ExistsId(int id)
		{
			return _items.Exists((aa) => { return aa != null && aa.Task.CloudID == id; });
		}

		public TaskAction GetValue(string key)
		{
			return _items.Find((aa) => { return aa != null && aa.Task.Identify.Compare(key); });
		}

		public void CopyTo(TaskAction[] array, int arrayIndex)
		{
			_items.CopyTo(array, arrayIndex);
		}

		public bool Remove(TaskAction item)
		{
			// An upload's counters are adjusted before removal, even if the item is not in the list.
			if (item.Task.IsDownload == false)
				reCalcTotalValue(false, item.Task);
			var result = _items.Remove(item);
			return result;
		}

		public bool RemoveWithKey(string key)
		{
			var result = false;
			// Unlike Remove, counters change only when a matching item is found.
			var item = _items.Find((aa) => { return aa != null && aa.Task.Identify.Compare(key); });
			if (item != null)
			{
				if (item.Task.IsDownload == false)
					reCalcTotalValue(false, item.Task);
				result = _items.Remove(item);
			}
			return result;
		}

		public int Count
		{
			get
			{
				return _items.Count;
			}
		}

		public bool IsReadOnly
		{
			get
			{
				return false;
			}
		}

		public IEnumerator<TaskAction> GetEnumerator()
		{
			return _items.GetEnumerator();
		}

		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
		{
			return _items.GetEnumerator();
		}
	}
}
