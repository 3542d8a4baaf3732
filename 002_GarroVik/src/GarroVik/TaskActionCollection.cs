/*
 * Keeps a list of task actions behind IList and, beside it, progress counters for the current
 * batch of upload tasks. Add, Remove and RemoveWithKey change TotalCount through UpdateCount only
 * for tasks that are not downloads, while Insert, RemoveAt and the indexer change the list without
 * touching any counter. Refresh zeroes both counters whenever no listed task is running, so a new
 * batch counts from scratch once the last one has finished.
 */
using System;
using System.Collections.Generic;
using Serilog;
using System.Linq;
using System.Threading.Tasks;
using System.Collections;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;


namespace GarroVik
{
    public class TaskActionCollection : IList<TaskAction>
    {
        /// <summary>
        /// Lookup predicates skip null entries in this list.
        /// </summary>
        List<TaskAction> _taskActionsLocks;

        public int TotalCount
        {
            get;
            set;
        }

        public int CompletedTaskCount
        {
            get;
            set;
        }

        public bool HasFailure
        {
            get;
            set;
        }

        private bool HasRunningTask()
        {
            return _taskActionsLocks.Exists(aa => aa != null && aa.Task.IsRunning);
        }

        /// <summary>
        /// Refresh runs first so a finished batch is zeroed before this change is applied. On
        /// removal a completed task stays in TotalCount; any other task is subtracted, and one
        /// cancelled while running also comes off CompletedTaskCount. Example: with TotalCount 3,
        /// removing a waiting upload gives 2, while removing a completed one leaves 3. Only
        /// TotalCount is clamped at zero.
        /// </summary>
        private void UpdateCount(bool isAdd, TaskInfo info)
        {
            Refresh();

            if (isAdd)
            {
                TotalCount++;
            }
            else
            {
                if (info.Status != TaskStatusEnum.Completed)
                {
                    TotalCount--;

                    if (info.IsCancelRunning)
                    {
                        CompletedTaskCount--;
                    }
                }
            }

            if (TotalCount < 0)
            {
                TotalCount = 0;
            }
        }

        public void Refresh()
        {
            if (!HasRunningTask())
            {
                TotalCount = 0;
                CompletedTaskCount = 0;
            }
        }


        /// <summary>
        /// Does not check whether the task is already counted, so a second call for the same
        /// waiting task raises TotalCount again.
        /// </summary>
        public void ReSet(TaskInfo task)
        {
            if (TotalCount == 0)
            {
                HasFailure = false;
            }

            if (task.Status == TaskStatusEnum.Waiting)
            {
                TotalCount++;
            }
        }

        #region 实现IList<TaskAction>的所有方法

        public int IndexOf(TaskAction item)
        {
            return _taskActionsLocks.IndexOf(item);
        }

        public void Insert(int index, TaskAction item)
        {
            _taskActionsLocks.Insert(index, item);
        }

        public void RemoveAt(int index)
        {
            _taskActionsLocks.RemoveAt(index);
        }

        public TaskAction this[int index]
        {
            get
            {
                return _taskActionsLocks[index];
            }
            set
            {
                _taskActionsLocks[index] = value;
            }
        }

        /// <summary>
        /// HasRunningTask is checked before the item is appended, so HasFailure resets only when
        /// nothing already listed is running. Example: after a finished batch with TotalCount 5,
        /// adding an upload that is not running lets Refresh zero the counters, and TotalCount
        /// becomes 1.
        /// </summary>
        public void Add(TaskAction item)
        {
            if (!HasRunningTask())
            {
                HasFailure = false;
            }

            _taskActionsLocks.Add(item);

            if (!item.Task.IsDownload)
            {
                UpdateCount(true, item.Task);
            }
        }

        public TaskActionCollection()
        {
            _taskActionsLocks = new List<TaskAction>();
        }

        /// <summary>
        /// Refresh then sees an empty list, so both counters drop to zero.
        /// </summary>
        public void Clear()
        {
            _taskActionsLocks.Clear();
            this.Refresh();
        }

        public bool Contains(TaskAction item)
        {
            return _taskActionsLocks.Contains(item);
        }

        public bool ContainsKey(string key)
        {
            return _taskActionsLocks.Exists(aa => aa != null && aa.Task.Identify.Compare(key));
        }

        public bool ExistsStatus(TaskStatusEnum status)
        {
            return _taskActionsLocks.Exists(aa => aa != null && aa.Task.Status == status);
        }

        public bool ExistsId(int id)
        {
            return _taskActionsLocks.Exists(aa => aa != null && aa.Task.CloudID == id);
        }


        public TaskAction GetValue(string key)
        {
            return _taskActionsLocks.Find(aa => aa != null && aa.Task.Identify.Compare(key));
        }

        public void CopyTo(TaskAction[] array, int arrayIndex)
        {
            _taskActionsLocks.CopyTo(array, arrayIndex);
        }

        public bool Remove(TaskAction item)
        {
            // An upload's counts are adjusted even if the item is not in the list. Because Refresh
            // runs first, the item is still present while HasRunningTask is checked.
            if (!item.Task.IsDownload)
            {
                UpdateCount(false, item.Task);
            }
            return _taskActionsLocks.Remove(item);
        }

        /// <summary>
        /// Unlike Remove, counts change only when an entry with the key is found, and only the
        /// first match is removed.
        /// </summary>
        public bool RemoveWithKey(string key)
        {
            bool isDone = false;
            var item = _taskActionsLocks.Find(aa => aa != null && aa.Task.Identify.Compare(key));
            if (item != null)
            {
                if (!item.Task.IsDownload)
                {
                    UpdateCount(false, item.Task);
                }
                isDone = _taskActionsLocks.Remove(item);
            }
            return isDone;
        }

        public int Count
        {
            get
            {
                return _taskActionsLocks.Count;
            }
        }

        public bool IsReadOnly
        {
            get { return false; }
        }

        public IEnumerator<TaskAction> GetEnumerator()
        {
            return _taskActionsLocks.GetEnumerator();
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return _taskActionsLocks.GetEnumerator();
        }

        #endregion
    }
}
